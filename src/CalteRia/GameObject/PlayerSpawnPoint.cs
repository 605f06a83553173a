/*
 * Marks a spawn location for a player; outside editor mode, a point left with a negative
 * PlayerIndex is given an index during Init.
 */
using CalteRia.Attributes;
using CalteRia.Context;
using CalteRia.Scene;
using CalteRia.Types;
using System.ComponentModel;

namespace CalteRia.GameObject
{
    public class PlayerSpawnPoint : GameObject2d
    {
        public int PlayerIndex { get; set; } = -1;

        public override string GetEditorTexture()
        {
            return "Editor\\Objects\\Spawn";
        }

        public override void Init()
        {
            base.Init();
            if (PlayerIndex < 0 && !ContextManager.Singleton.EditorMode)
            {
                var spawnPointsList = Scene2d.Active.GetGameObjectsOfType<PlayerSpawnPoint>();
                int prio = 0;
                // Picks the lowest index that no spawn point in the scene holds; with indices 0
                // and 2 taken, it settles on 1. Points initialised later find this index taken and
                // skip it.
                while (PlayerIndex < 0)
                {
                    bool unique = true;
                    foreach (var s in spawnPointsList)
                    {
                        if ((s as PlayerSpawnPoint).PlayerIndex == prio)
                        {
                            unique = false;
                        }
                    }

                    if (unique)
                        PlayerIndex = prio;
                    prio++;
                }
                
            }
        }
    }
}
