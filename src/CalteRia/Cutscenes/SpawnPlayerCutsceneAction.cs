using CalteRia.Scene;
using System;
using System.ComponentModel;

using Vg2dMatrix = Microsoft.Xna.Framework.Matrix;
using Vg2dPoint = Microsoft.Xna.Framework.Vector2;
using CalteRia.Player;
using CalteRia.Attributes;
using CalteRia.Helper;

namespace CalteRia.Cutscenes
{
    [DisplayName("Spawn Player")]
    public class SpawnPlayerCutsceneAction : BasicSpawnGameObjectCutsceneAction
    {
        protected override string SpawnDescription
        {
            get
            {
                return "Player '" + CastName + "'";
            }
        }


        /// <summary>
        /// Spawns only when needed: a player cast that already resolves to a player is left as it
        /// is.
        /// </summary>
        protected override void Spawn(CutsceneCast cast, Microsoft.Xna.Framework.Vector3 spawnPosition)
        {
            // before we start, make sure we would want to spawn some player here.
            // so, if there is a reference to a player cast,
            // resolve and move him to the position of the cast
            Scene2d scene = Scene2d.Active;
            if (scene == null)
            {
                return;
            }

            PlayerCast playerCast = cast as PlayerCast;
            if (playerCast != null)
            {
                PlayerInfo playerInfo = playerCast.FindPlayerInfo();
                // Resolving first avoids spawning a duplicate. The second resolve links the cast
                // to the player just spawned.
                if (!playerCast.ResolvePlayer() && playerInfo != null)
                {
                    scene.SpawnPlayer(playerInfo, true, spawnPosition);
                    playerCast.ResolvePlayer();
                }
            }
            else if (cast == null && SpawnTargetCastID == Guid.Empty)
            {
                scene.SpawnPlayers(true, Microsoft.Xna.Framework.Vector3.Zero);
            }
        }

    }
}
