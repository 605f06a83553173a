using Microsoft.Xna.Framework;
using CalteRia.Attributes;
using CalteRia.Graphics.Shaders;

namespace CalteRia.Effects
{
    /// <summary>A tinted flash that an ITintedFlashFX plays: its mode, colour and length.</summary>
    [SyrirenSerializable]
    public class TintedFlashAnimation
    {
        public TintedFlashMode Mode { get; set; }
        public Color Color { get; set; } = Color.White;
        public float Duration { get; set; }
    }
}
