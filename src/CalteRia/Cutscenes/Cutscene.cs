using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using CalteRia.Audio;
using CalteRia.Scene;

namespace CalteRia.Cutscenes
{
    /// <summary>A cutscene: its casts and its actions, played in order by a CutscenePlayer.</summary>
    public class Cutscene
    {
        public List<CutsceneCast> Casting { get; set; } = new List<CutsceneCast>();
        public List<CutsceneAction> Actions { get; set; } = new List<CutsceneAction>();

        /// <summary>Added to where every cast is drawn (a shake of the whole cutscene).</summary>
        [Newtonsoft.Json.JsonIgnore]
        public Vector2 RenderOffset { get; set; }

        /// <summary>The looping sounds the cutscene started, stopped when it ends.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public HashSet<int> LoopingSounds { get; } = new HashSet<int>();

        public CutsceneCast GetCastInstance(Guid id)
        {
            return Casting.FirstOrDefault(c => c.ID == id);
        }

        public string CastNameForId(Guid id)
        {
            return GetCastInstance(id)?.Name ?? "";
        }

        /// <summary>Makes sure the pool manager holds at least size objects of that file.</summary>
        public void AddGameObjectPool(string path, int size)
        {
            GameObjectPoolManager.Singleton.AddPool(path, size, false);
        }

        public void StopLoopingSounds()
        {
            foreach (int sound in LoopingSounds)
                AudioManagerBase.Singleton.StopSound(sound, true);
            LoopingSounds.Clear();
        }
    }
}
