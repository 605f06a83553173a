namespace CalteRia.Graphics.Playfield
{
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using System.ComponentModel;
    using Microsoft.Xna.Framework;
    using CalteRia.Attributes;
    using CalteRia.Graphics.Animations;
    using CalteRia.Helper;
    using CalteRia.Scene;
    using CalteRia.Utilities;

    /// <summary>
    /// Interface for a tileset, which defines each unique visual of a tile within the level.
    /// </summary>
    public class Tileset
    {
        public Tileset(TilesetInfo info)
        {
            Info = info;
            TileAnimations = new List<TileAnimation>();
            foreach (TileAnimationInfo tileAnimationInfo in info.TileAnimations)
            {
                TileAnimations.Add(new TileAnimation(tileAnimationInfo));
            }

            InitAnimationsByTilesLookup();
        }

        #region Properties

        public TilesetInfo Info { get; }
        public List<TileAnimation> TileAnimations { get; }

        /// <summary>
        /// New style lookup by tile indexed. First element is reserved for tileset index 0 which just equates to an
        /// invalid. Also, this list is index directly, so tileset index 0 gets passed as-is in so it lands at array
        /// index 0 which as we said earlier is invalid, and tileset index 1 would be at array index 1.
        /// </summary>
        public int[] AnimationsByTiles => _animationsByTiles;
        public const int TILE_ANIMATION_ID_INVALID = int.MinValue; // -2147483648

        #endregion // Properties


        #region Initialization Methods

        private void InitAnimationsByTilesLookup()
        {
            var tileAnimationInfos = Info.TileAnimations;
            
            if (tileAnimationInfos.Count > 0)
            {
                var tileRows = Info.TileRows;
                var tileColumns = Info.TileColumns;
                var totalTiles = tileRows * tileColumns;

                // One extra slot so tile index 0 stays the invalid entry and tile N lands at array
                // index N; e.g. a 128x64 image with 8-pixel tiles gives 16x8 = 128 tiles and a
                // 129-entry array.
                _animationsByTiles = new int[totalTiles + 1];
                // Every slot starts invalid, so only tiles covered by an animation's footprint map
                // to an animation index.
                for (var i = 0; i < _animationsByTiles.Length; ++i)
                    _animationsByTiles[i] = TILE_ANIMATION_ID_INVALID;

                // We will merge across a TileAnimationInfo's TileIndex and Size
                // For each Size.X and Size.Y up until (Size.X * Size.Y), calculate the x and y offset into the tileset,
                // and then store that index into the byTiles lookup...
                for (var infoIndex = 0; infoIndex < tileAnimationInfos.Count; ++infoIndex)
                {
                    TileAnimationInfo info = tileAnimationInfos[infoIndex];
                    // The offset is the column and row of the animation's top-left tile; its Size
                    // then spans a rectangle of tiles to the right and down.
                    var offset = Info.GetTileOffset(info.TileIndex);
                    
                    for (var y = 0; y < info.Size.Y; ++y)
                    {
                        for (var x = 0; x < info.Size.X; ++x)
                        {
                            // Row-major index into the tileset, e.g. with 16 columns, offset (3,2)
                            // and x=1, y=0 gives 2*16+4 = 36.
                            var byTilesIndex = (offset.Y + y) * tileColumns + (offset.X + x);
                            // Shift by one to match the reserved invalid slot at index 0.
                            byTilesIndex = byTilesIndex + 1;
                            // Stores the position in TileAnimations, so a later animation covering
                            // the same tile replaces an earlier one.
                            _animationsByTiles[byTilesIndex] = infoIndex;
                        }
                    }
                }
            }
            else
            {
                // With no animations the lookup is empty, so callers must bounds-check before
                // indexing it.
                _animationsByTiles = new int[0];
            }
        }
        #endregion // Initialization Methods


        #region Methods

        /// <summary>
        /// Called when the playfield resets an object.
        /// </summary>
        public void Reset()
        {
            foreach (var tileAnimation in TileAnimations)
            {
                tileAnimation.Reset();
            }
        }

        /// <summary>
        /// Invoked every update tick.
        /// </summary>
        /// <param name="deltaTime">Delta time in seconds</param>
        public void Tick(float deltaTime)
        {
            foreach (var tileAnimation in TileAnimations)
            {
                tileAnimation.Tick(deltaTime);
            }
        }
        #endregion // Methods


        #region Private vars
        private int[] _animationsByTiles;
        #endregion // Private vars
    }

    /// <summary>
    /// Defines a tileset based on a texture.
    /// </summary>
    [SyrirenSerializable]
    public class TilesetInfo
    {
        public TilesetInfo()
        {
            TileAnimations = new List<TileAnimationInfo>();
        }

        #region Properties

        /// <summary>
        /// Size in pixels of each tile within the tileset, used for both pixel width and height
        /// </summary>
        [Description("Size in pixels of each tile within the tileset, used for both pixel width and height")]
        public int TileSize { get; set; } = 8;

        /// <summary>
        /// Filename of tileset texture
        /// </summary>
        [TexturePath("Level\\Tileset")]
        [Description("Filename of tileset texture")]
        public string ImagePath { get; set; }

        [Browsable(false)]
        public List<TileAnimationInfo> TileAnimations { get; set; }

        [Browsable(false)]
        public int[] Collisions { get; set; } 

        [Browsable(false)]
        public int ImageWidth { get; set; }

        [Browsable(false)]
        public int ImageHeight { get; set; }

        [XmlIgnore]
        [Browsable(false)]
        public int TileColumns
        {
            get
            {
                // A zero or negative tile size yields no columns instead of dividing by zero.
                if (TileSize <= 0)
                    return 0;
                return ImageWidth / TileSize;
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public int TileRows
        {
            get
            {
                if (TileSize <= 0)
                    return 0;
                return ImageHeight / TileSize;
            }
        }
        #endregion // Properties
        
        #region Methods
        public Point GetTileOffset(int tileIndex)
        {
            // With no columns the whole index is treated as a column on row 0, so the modulo below
            // never divides by zero.
            if (TileColumns <= 0)
                return new Point(tileIndex, 0);
            // E.g. 16 columns and tile index 37 give column 5, row 2.
            return new Point(tileIndex % TileColumns, tileIndex / TileColumns);
        }

        #endregion // Methods
    }
}
