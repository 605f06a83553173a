using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CalteRia.Graphics;

namespace CalteRia.Damage
{
    /// <summary>
    /// The damage numbers shown over the scene for each player: each rises and fades over its
    /// lifetime. The scene ticks, resets and draws it per camera.
    /// </summary>
    public class DamageDisplay
    {
        private const float LIFETIME = 1f;
        private const float RISE_SPEED = 24f;

        private static DamageDisplay _singleton;
        public static DamageDisplay Singleton => _singleton ?? (_singleton = new DamageDisplay());

        private class Entry
        {
            public int PlayerID;
            public string Text;
            public Vector2 Position;
            public float Time;
        }

        private readonly List<Entry> _entries = new List<Entry>();

        public void Reset()
        {
            _entries.Clear();
        }

        public void Tick(float deltaTime)
        {
            for (int i = _entries.Count - 1; i >= 0; i--)
            {
                _entries[i].Time += deltaTime;
                _entries[i].Position.Y -= RISE_SPEED * deltaTime;
                if (_entries[i].Time >= LIFETIME)
                    _entries.RemoveAt(i);
            }
        }

        /// <summary>Draws the numbers of that player.</summary>
        public void Render(int playerID)
        {
            foreach (Entry entry in _entries)
            {
                if (entry.PlayerID != playerID)
                    continue;
                float alpha = 1f - entry.Time / LIFETIME;
                Renderer.Singleton.DrawTextAligned(Renderer.Singleton.DebugFontID, entry.Position, entry.Text, Color.White * alpha, Color.Black * alpha, Renderer.Alignment.Centered);
            }
        }
    }
}
