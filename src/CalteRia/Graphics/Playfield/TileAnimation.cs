/*
 * Advances a looping tile animation frame by frame from elapsed time, using the settings in a
 * TileAnimationInfo. TileAnimation keeps only the current frame and leftover time and reads Info
 * on each Tick, so changes to the info take effect on the next tick. TileAnimationInfo clamps its
 * values to be non-negative and derives TilesPerRow from FrameCount and Size.X.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;

namespace CalteRia.Graphics.Playfield
{
    public class TileAnimation
    {
        public TileAnimation(TileAnimationInfo info)
        {
            this.Info = info;
            this.Reset();
        }

        public TileAnimationInfo Info { get; }
        public int CurrentFrame { get; private set; }
        public float CurrentDelay { get; private set; }

        public void Reset()
        {
            this.CurrentDelay = 0;
            this.CurrentFrame = 0;
        }

        public void Tick(float deltaTime)
        {
            // Leftover time carries over between ticks, and a large step can advance several
            // frames. For example, a Delay of 0.06 and a step of 0.15 advance two frames and leave
            // 0.03.
            this.CurrentDelay += deltaTime;

            // The Delay guard stops an endless loop at zero delay, and the FrameCount guard
            // prevents a modulo by zero at zero frames; the frame wraps to 0 after the last one.
            while(this.Info.Delay > 0 && this.Info.FrameCount > 0 && this.CurrentDelay >= this.Info.Delay)
            {
                this.CurrentDelay -= this.Info.Delay;
                this.CurrentFrame = (this.CurrentFrame + 1) % this.Info.FrameCount;
            }
        }
    }

    public class TileAnimationInfo
    {
        int tileIndex;
        Point size;
        int frameCount;
        float delay;

        public TileAnimationInfo()
        {
            // The defaults show one frame for 60 ms. FrameCount is set while Size is still zero,
            // so TilesPerRow stays 0 until FrameCount is assigned again after Size.
            this.FrameCount = 1;
            this.Delay = 60.0f / 1000.0f;
        }
        
        [Description("Name of the animation")]
        public string Name { get; set; }

        [Description("Starting tile for the animation")]
        public int TileIndex
        {
            get
            {
                return tileIndex;
            }
            set
            {
                tileIndex = Math.Max(value, 0);
            }
        }

        [Description("Size of the tile animation")]
        public Point Size
        {
            get
            {
                return size;
            }
            set
            {
                size = new Point(Math.Max(value.X, 0), Math.Max(value.Y, 0));
            }
        }

        [Description("Number of frames in the tile animation")]
        public int FrameCount
        {
            get
            {
                return frameCount;
            }
            set
            {
                frameCount = Math.Max(value, 0);
                // TilesPerRow is recomputed only here, from the Size.X in place at that moment.
                // For example, Size.X 2 and FrameCount 4 give 8.
                TilesPerRow = frameCount * Size.X;
            }
        }

        [Description("Delay in seconds for each frame of the animation")]
        public float Delay
        {
            get
            {
                return delay;
            }
            set
            {
                delay = Math.Max(value, 0);
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public int TilesPerRow { get; private set; }
    }
}
