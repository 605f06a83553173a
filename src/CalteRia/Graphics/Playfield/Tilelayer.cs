/*
 * Holds a rectangular grid of tiles and draws the part the camera sees. Each tile ID picks a cell
 * of a tileset texture: IDs start at 1, and 0 means an empty cell. The layer also converts between
 * screen, layer-pixel and tile coordinates and answers editor and gameplay queries: copying and
 * pasting tiles, collision tests and ray casts. Every conversion goes through GetLayerOffset,
 * which combines the camera parallax ratio with the accumulated "super parallax" scroll, so
 * Render, SetTiles, GetTiles and RayCast all agree on where a tile is. The texture is loaded by
 * the TilesetFilename setter or by Init. After Init, changing TileSize remaps the stored IDs. The
 * nested reader/writer saves settings and tiles in a versioned binary format.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using System.IO;
using System.Linq;

using CalteRia.Attributes;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Helper;
using CalteRia.Physic;
using CalteRia.Scene;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CalteRia.Graphics.Playfield
{
    /// <summary>
    /// A layer that is also its own only sub-layer, as SubLayers shows, so the playfield can treat
    /// it either way.
    /// </summary>
    public class TileLayer : Layer, ISubLayer
    {
        /// <summary>
        /// Pixel width of the tileset that the stored tile IDs were laid out against.
        /// ReformatTileset reads it as the old width and then replaces it with the new one.
        /// </summary>
        private int _tilesetWidth = 0;
        /// <summary>
        /// Size of one tile in source pixels of the tileset texture. GetTileRect and the per-row
        /// tile counts use it.
        /// </summary>
        protected int _tileSize = 8;
        /// <summary>
        /// Backing value for TilesetFilename. Assigning the property, not this field, is what loads
        /// the texture.
        /// </summary>
        protected string _tilesetFilename = "";

        /// <summary>
        /// Name looked up under Level\Tileset\Info\ to build the Tileset (animation data). In
        /// editor mode it is filled from the texture filename.
        /// </summary>
        [Browsable(false)]
        public string TilesetInfoPath { get; private set; } = "";

        /// <summary>
        /// Index 0 is the main tileset. RenderTiles picks a texture from this list by each tile's
        /// TextureID.
        /// </summary>
        protected List<ReloadableTexture> _tilesetTextures = new List<ReloadableTexture>();
        /// <summary>
        /// Size of one tile on screen, in layer pixels. Every coordinate conversion, collision test
        /// and bounds calculation divides or multiplies by this, not by _tileSize.
        /// </summary>
        protected int _tileScale = 8;
        /// <summary>
        /// Rows first: _tilemap[y][x]. Width reads the length of row 0, so all rows are expected to
        /// have the same length.
        /// </summary>
        Tile[][] _tilemap;
        private bool _initalized = false;

        /// <summary>
        /// Filled only in editor mode by UpdateOptimization, with one entry per tile in the
        /// texture: either the tile index itself or 0 in its place.
        /// </summary>
        private List<int> _optimizedTileIndexes = new List<int>();

        /* Super Parallax */
        public Vector2 SuperParallaxSpeed { get; set; } = Vector2.Zero;
        /// <summary>
        /// Scroll accumulated in Tick and wrapped in PostTick. GetLayerOffset adds it only on axes
        /// whose SuperParallaxSpeed is non-zero.
        /// </summary>
        private Vector2 _superParallaxPosition = Vector2.Zero;

        #region Editor fields
        [Category("Tile Layer"), Description("Rendering priority used to draw this layer.")]
        public RenderPriorityID Priority { get; set; } = new RenderPriorityID("Background");
        #endregion
        /// <summary>
        /// Starts as a 1x1 map holding one empty tile, so Width, Height and rendering work before
        /// anything is loaded.
        /// </summary>
        public TileLayer() : this(true)
        {
            ColorTint = Color.White;
        }

        /// <summary>
        /// Passing false leaves _tilemap null. The caller must then assign TileMap before using
        /// Width, Height or rendering.
        /// </summary>
        public TileLayer(bool isNew)
        {
            if (isNew)
            {
                _tilemap = new Tile[1][];
                _tilemap[0] = new Tile[1];
                _tilemap[0][0] = new Tile(0);
            }
        }

        /// <summary>
        /// Copies the grid dimensions but fills every cell with an empty tile. The tile sizes are
        /// copied before TilesetFilename is assigned, so the setter's load and optimization pass
        /// run with the copied tile size.
        /// </summary>
        public TileLayer(TileLayer originalLayer)
        {
            _tilemap = new Tile[originalLayer.TileMap.Length][];
            for (int i = 0; i < originalLayer.TileMap.Length; i++)
            {
                _tilemap[i] = new Tile[originalLayer.TileMap[i].Length];
                for (int j = 0; j < originalLayer.TileMap[i].Length; j++)
                {
                    _tilemap[i][j] = new Tile(0);
                }
            }
            _tileSize = originalLayer.TileSize;
            _tileScale = originalLayer.TileScale;
            TilesetFilename = originalLayer.TilesetFilename;
        }

        [XmlIgnore, Browsable(false)]
        public bool IsInitalized
        {
            get { return _initalized; }
        }

        [Category("Tile Options"), Description("Filename of tileset texture"), TexturePath(@"Level\Tileset")]
        public string TilesetFilename
        {
            get { return _tilesetFilename; }
            set
            {
                _tilesetFilename = value;
                // Loading happens only when the content manager accepts the filename and a context
                // exists. Otherwise just the name is stored, and Init loads it later.
                if (SyrirenContentManager.ShouldLoadFile(value, ".zxnb", ".png", true))
                {
                    ContextManager cm = ContextManager.Singleton;
                    if (cm != null)
                    {
                        if (_tilesetFilename != "")
                        {
                            // Replaces the main texture in place when one is already loaded, so
                            // entries at higher indexes used by other TextureIDs keep their
                            // positions.
                            if(_tilesetTextures.Count > 0)
                            {
                                _tilesetTextures[0] = cm.LoadContent<ReloadableTexture>(_tilesetFilename);
                            }
                            else
                            {
                                _tilesetTextures.Add(cm.LoadContent<ReloadableTexture>(_tilesetFilename));
                            }

                            // Editor only: keeps a CPU copy of all texture pixels for
                            // IsTileTransparent. The info path is forced from the new filename, so
                            // the animation data follows the texture that was chosen.
                            if(cm.EditorMode)
                            {
                                _optimizedTilesetData = new Color[_tilesetTextures[0].Texture.Width * _tilesetTextures[0].Texture.Height];
                                _tilesetTextures[0].Texture.GetData(_optimizedTilesetData);
                                UpdateTilesetInfoPath(true);
                                if (!string.IsNullOrEmpty(TilesetInfoPath))
                                {
                                    TilesetInfo tilesetInfo = cm.LoadContent<TilesetInfo>("Level\\Tileset\\Info\\" + TilesetInfoPath);
                                    this.Tileset = new Tileset(tilesetInfo);
                                }
                            }

                            // Runs after the pixel copy and Tileset are set, because the
                            // transparency and animation checks inside it read both.
                            UpdateOptimization();

                            int origTilesetTexWidth = _tilesetTextures[0] != null ? _tilesetTextures[0].Texture.Width : 0;
                            if (origTilesetTexWidth != 0)
                            {
                                if (_tilesetTextures[0].Texture.Width != origTilesetTexWidth)
                                {
                                    ReformatTileset(origTilesetTexWidth);
                                }
                            }
                        }
                    }
                }
            }
        }

        #region Editor Fields
        /// <summary>
        /// Only used by editor to optimze render by removing fully transparent tiles.
        /// </summary>
        private Color[] _optimizedTilesetData;

        /// <summary>
        /// Texture tile indexes that are visible in the editor.
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public List<int> OptimizedTileIndexes
        {
            get { return _optimizedTileIndexes; }
        }

        [XmlIgnore, Browsable(false)]
        public Tileset Tileset { get; private set; }

        private Rectangle[] _tileRect;
        #endregion

        [Category("Tile Options"), Description("Size of tiles in tile set")]
        public int TileSize
        {
            get { return _tileSize; }
            set
            {
                // The IDs are remapped only once the layer is initialized. During loading, Read
                // sets TileSize before Init, so the IDs read from the file stay untouched.
                if (_tileSize != value)
                {
                    int origTileSize = _tileSize;
                    _tileSize = value;

                    if(_tilesetTextures.Count > 0 && _initalized)
                    {
                        if(_tilesetWidth == 0)
                        {
                            _tilesetWidth = _tilesetTextures[0].Texture.Width;
                        }
                        // Scales the recorded width by the size ratio so that width / new TileSize
                        // still gives the old number of tiles per row. Example: 64 px at tile size
                        // 8 is 8 per row. At size 16 the recorded width becomes 128, and 128/16 is
                        // still 8. ReformatTileset then maps to 64/16 = 4 per row.
                        _tilesetWidth = (int)(_tilesetWidth * ((float)_tileSize / origTileSize));
                        ReformatTileset(_tilesetTextures[0].Texture.Width);
                    }

                    // Called on every change, because the number of tiles in the texture depends
                    // on the tile size.
                    UpdateOptimization(); 
                }
            }
        }

        [Category("Tile Options"), Description("Size of tiles when drawn on screen")]
        public int TileScale
        {
            get { return _tileScale; }
            set { _tileScale = value; }
        }

        [Browsable(false)]
        public int TilesetWidth { get => _tilesetWidth; set => _tilesetWidth = value; }

        [Browsable(false)]
        public Tile[][] TileMap { get => _tilemap; set => _tilemap = value; }

        [Browsable(false), XmlIgnore]
        public override Type ContentType
        {
            get { return typeof(TileLayerReadWriter); }
        }

        [Browsable(false), XmlIgnore]
        public override IEnumerable<ISubLayer> SubLayers
        {
            // Yields only this layer.
            get { yield return this; }
        }

        [Browsable(false), XmlIgnore]
        public Texture2D TilesetTexture
        {
            get
            {
                // Returns null when nothing is loaded. Callers such as GetTileRect and
                // IsTileTransparent use that null to return an empty or default result.
                if (_tilesetTextures.Count <= 0)
                {
                    return null;
                }
                return _tilesetTextures[0].Texture;
            }
        }

        [Browsable(false), XmlIgnore]
        public List<ReloadableTexture> TilesetTextures
        {
            get { return _tilesetTextures; }
        }

        [Browsable(false), XmlIgnore]
        public Color ColorTint { get; set; }

        [Browsable(false), XmlIgnore]
        public int Width
        {
            get
            {
                // With no rows the width is 0. Otherwise it is the length of the first row.
                if (_tilemap.Length == 0)
                {
                    return 0;
                }
                return _tilemap[0].Length;
            }
        }

        [Browsable(false), XmlIgnore]
        public int Height
        {
            get { return _tilemap.Length; }
        }

        [Browsable(false), XmlIgnore]
        public bool FullOpacity { get; set; }

        [Category("Tile Options"), Description("Size of playfield in tiles"), XmlIgnore]
        public Vector2 Size
        {
            get { return new Vector2(Width, Height); }
            set
            {
                // Resizing keeps each tile that lies inside both the old and new bounds, as the
                // same object. New cells get empty tiles and cells outside are dropped. Fractions
                // are truncated: a size of (4.7, 2) gives 4 columns and 2 rows.
                if (value.X != Width || value.Y != Height)
                {
                    Tile[][] oldTiles = TileMap;
                    _tilemap = new Tile[(int)value.Y][];
                    for (int y = 0; y < (int)value.Y; y++)
                    {
                        _tilemap[y] = new Tile[(int)value.X];
                        for (int x = 0; x < (int)value.X; x++)
                        {
                            _tilemap[y][x] = y < oldTiles.Length && x < oldTiles[y].Length ? oldTiles[y][x] : new Tile(0);
                        }
                    }
                }
            }
        }

        [Category("Tile Layer"), Description("Whether or not to use this layer to auto-generate the collision layer."), Browsable(true)]
        public bool AutoGenerateCollisions { get; set; }

        /// <summary>
        /// Loads the main texture only if the setter has not already done so. Setting _initalized
        /// at the end is what lets later TileSize changes remap IDs.
        /// </summary>
        public override void Init()
        {
            base.Init();
            ContextManager cm = ContextManager.Singleton;
            if (_tilesetTextures.Count == 0)
            {
                if (cm != null)
                {
                    if (!string.IsNullOrEmpty(_tilesetFilename))
                    {
                        _tilesetTextures.Add(cm.LoadContent<ReloadableTexture>(_tilesetFilename));
                    }
                }
            }


            // Not forced here, so an info path that was already read from a file is kept. In
            // editor mode an empty one is derived from the filename.
            UpdateTilesetInfoPath();
            if (!string.IsNullOrEmpty(TilesetInfoPath))
            {
                TilesetInfo tilesetInfo = cm.LoadContent<TilesetInfo>(@"Level\Tileset\Info\" + TilesetInfoPath);
                this.Tileset = new Tileset(tilesetInfo);
            }

            _initalized = true;
        }

        public override void Reset()
        {
            base.Reset();
            // Restarts the scroll so that a reset scene draws from the unscrolled position.
            _superParallaxPosition = Vector2.Zero;
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            // The speed is in layer pixels per unit of deltaTime. The position grows without bound
            // until PostTick wraps it.
            _superParallaxPosition += SuperParallaxSpeed * deltaTime;
        }

        public override void PostTick(float deltaTime)
        {
            base.PostTick(deltaTime);

            // Wraps the scroll by the layer's pixel size, but only on a moving axis. Example: 20
            // tiles × 8 = 160, so 170 becomes 10. The C# % keeps the sign, so -170 becomes -10.
            if(SuperParallaxSpeed.X != 0f)
            {
                _superParallaxPosition.X %= Width * TileScale;
            }

            if (SuperParallaxSpeed.Y != 0f)
            {
                _superParallaxPosition.Y %= Height * TileScale;
            }
        }

        public override void Uninit()
        {
            base.Uninit();
            // Frees the editor's pixel copy, which the TilesetFilename setter filled.
            _optimizedTilesetData = null;
        }

        private void UpdateTilesetInfoPath(bool forced = false)
        {
            if (ContextManager.Singleton.EditorMode)
            {
                // Without forced, an existing non-empty path is kept. With forced, a filename
                // ending in "name.png" makes the path "name".
                if(forced || TilesetInfoPath == "")
                {
                    string name = Path.GetFileNameWithoutExtension(TilesetFilename);
                    TilesetInfoPath = name;
                }
            }
        }

        private void ReformatTileset(int newTilesetWidth)
        {
            // Does nothing without a texture. Otherwise every non-empty tile keeps its column and
            // row in the tileset grid while the number of tiles per row changes. Example: 8 per
            // row growing to 16 per row, TileID 10 (index 9) is at column 1, row 1, and becomes 1
            // + 16×1 + 1 = 18.
            if (TilesetTexture != null)
            {
                int oldTileRow = _tilesetWidth / TileSize;
                int newTileRow = newTilesetWidth / TileSize;

                for (int y = 0; y < Height; y++)
                {
                    for (int x = 0; x < Width; x++)
                    {
                        // IDs are 1-based, so subtracting 1 gives the grid index. Empty tiles (0)
                        // become -1 and are skipped.
                        int tileID = TileMap[y][x].TileID - 1;
                        if (tileID >= 0)
                        {
                            int oldTileX = tileID % oldTileRow;
                            int oldTileY = tileID / oldTileRow;
                            TileMap[y][x].TileID = oldTileX + (newTileRow * oldTileY) + 1;
                        }
                    }
                }

                // Records the new width so that a later call uses it as the old layout.
                _tilesetWidth = newTilesetWidth;
            }
        }

        /// <summary>
        /// Editor only. The list is cleared first, and it is left empty when no texture is loaded.
        /// </summary>
        private void UpdateOptimization()
        {
            if (ContextManager.Singleton.EditorMode)
            {
                _optimizedTileIndexes.Clear();
                if (_tilesetTextures.Count > 0)
                {
                    // Counts only whole tiles. Example: a 68x40 texture with tile size 8 has 8 × 5
                    // = 40 tiles.
                    int totalTiles = (_tilesetTextures[0].Texture.Width / TileSize) * (_tilesetTextures[0].Texture.Height / TileSize);
                    for (int i = 0; i < totalTiles; i++)
                    {
                        bool addOptimized = false;

                        if (IsTileTransparent(i) && GetTileAnimationID(i) >= 0)
                        {
                            addOptimized = true;
                        }

                        // A tile that meets the test is stored as 0 in its slot. Otherwise its own
                        // index is stored, so the list always has one entry per tile.
                        _optimizedTileIndexes.Add(addOptimized ? 0 : i);
                    }
                }
            }
        }

        /// <summary>
        /// Scrolls the layer so that a ratio of 0 shows its top/left edge and a ratio of 1 shows
        /// its bottom/right edge. Example: 40 tiles × 8 = 320 px wide, camera 320 px at zoom 2 sees
        /// 160 px. A ratio of 0.25 gives 0.25 × (320 − 160) = 40. Without a camera the offset is
        /// zero and the scroll is not added.
        /// </summary>
        public Vector2 GetLayerOffset(Vector2 layerPosRatio)
        {
            Vector2 layerOffset = Vector2.Zero;
            GameCamera2d cam = Scene2d.Active.CurrentCamera;
            if(cam != null)
            {
                // The visible area in layer pixels shrinks as the zoom grows.
                Vector2 camResolution = cam.Size / cam.Zoom;
                Vector2 layerSize = (Size * TileScale) - camResolution;
                layerOffset = layerPosRatio * layerSize;

                if(SuperParallaxSpeed.X != 0f)
                {
                    layerOffset.X += _superParallaxPosition.X;
                }

                if (SuperParallaxSpeed.Y != 0f)
                {
                    layerOffset.Y += _superParallaxPosition.Y;
                }
            }
            return layerOffset;
        }

        public override float GetRenderPriority()
        {
            // Both priority queries return the same value from the editor-selected Priority.
            return Priority.GetRenderPriority();
        }

        public override float GetRenderFlatPriority()
        {
            return Priority.GetRenderPriority();
        }

        public override void Render()
        {
            base.Render();
            if (Scene2d.Active == null)
                return;

            if (ShouldRender())
            {
                // Falls back to the full screen when the scene has no cameras. Otherwise the
                // zoomed camera view is used.
                Vector2 extraSpace = Renderer.Singleton.ScreenSize;

                if (Scene2d.Active.GameCameras.Count > 0)
                {
                    extraSpace = Scene2d.Active.CurrentCamera.Size / Scene2d.Active.CurrentCamera.Zoom;
                }

                Vector2 posRatio = Scene2d.Active.Playfield.GetMainLayerPosRatio(Scene2d.Active.CurrentCamera);
                Vector2 layerOffset = GetLayerOffset(posRatio);
                // The position is truncated so that tiles land on whole pixels.
                Vector2 camPos = SyrirenMath.Truncate(Scene2d.Active.CurrentCamera.Position2D);

                // Floor, not a cast, so a negative offset gives the tile to the left. Example:
                // -3/8 gives -1, not 0.
                int tileStartX = (int)Math.Floor(layerOffset.X / TileScale);
                int tileStartY = (int)Math.Floor(layerOffset.Y / TileScale);

                //If we are parallaxing (speed != Zero), then we don't limit the render to the layer size,
                //we will do tiling in that case.

                if (SuperParallaxSpeed.X == 0f)
                {
                    tileStartX = (int)SyrirenMath.Clamp(tileStartX, 0, Size.X);
                }

                if (SuperParallaxSpeed.Y == 0f)
                {
                    tileStartY = (int)SyrirenMath.Clamp(tileStartY, 0, Size.Y);
                }

                // One extra tile covers a column or row that is only partly visible. Example: a
                // view of 160 px with scale 8 draws 20 + 1 = 21 columns.
                int tileEndX = tileStartX + (int)Math.Ceiling(extraSpace.X / TileScale) + 1;
                int tileEndY = tileStartY + (int)Math.Ceiling(extraSpace.Y / TileScale) + 1;

                // In the editor, layers not marked FullOpacity are drawn half-transparent grey so
                // the layer being edited stands out.
                if (ContextManager.Singleton.EditorMode && !FullOpacity)
                {
                    // The draw origin is the camera position minus the layer offset. RenderTiles
                    // then shifts by the first tile drawn, not from tile 0.
                    RenderTiles(_tilemap, SyrirenMath.Truncate(camPos - layerOffset), tileStartX, tileStartY, tileEndX, tileEndY, new Color(128, 128, 128, 128), 1f, GetRenderPriority());
                }
                else
                {
                    RenderTiles(_tilemap, SyrirenMath.Truncate(camPos - layerOffset), tileStartX, tileStartY, tileEndX, tileEndY, ColorTint, 1f, GetRenderPriority());
                }
            }
        }

        /// <summary>
        /// Draws the whole grid at normal scale, in white, at priority 0.
        /// </summary>
        public void RenderTiles(Tile[][] tiles, Vector2 pos)
        {
            RenderTiles(tiles, pos, 1f);
        }

        public void RenderTiles(Tile[][] tiles, Vector2 pos, float scale)
        {
            if (tiles != null)
            {
                // Reads tiles[0], so a non-null but empty array is expected to have at least one
                // row.
                RenderTiles(tiles, pos, 0, 0, tiles[0].Length, tiles.Length, Color.White, scale, 0f);
            }
        }

        /// <summary>
        /// The start and end are tile indexes, with the end excluded. Cells whose ID is 0 are
        /// skipped, but the pen still moves past them, so later tiles stay on their grid positions.
        /// </summary>
        public void RenderTiles(Tile[][] tiles, Vector2 destPos, int tileStartX, int tileStartY, int tileEndX, int tileEndY, Color color, float scale, float priority)
        {
            if (_tilesetTextures.Count > 0)
            {
                if (tiles != null)
                {
                    if (tiles.Length > 0 && tiles[0].Length > 0)
                    {
                        Vector2 screenDest = new Vector2((int)destPos.X, (int)destPos.Y);

                        // Offset of the first drawn tile from the origin. It is computed before
                        // the start index is wrapped, so wrapping changes which tiles are drawn
                        // but not where they appear.
                        Vector2 tileOffset = new Vector2(tileStartX, tileStartY) * TileScale;

                        Renderer renderer = Renderer.Singleton;
                        Vector2 tileSizeWithScale = new Vector2(TileScale, TileScale) * scale;

                        // When the layer wraps, the start is moved into 0..width-1 and the span is
                        // kept, so the end can pass the last column. The modulo on each row makes
                        // it repeat. Example: width 10, start -3, span 5 becomes columns 7 to 11,
                        // drawn as 7, 8, 9, 0, 1.
                        if (SuperParallaxSpeed.X != 0f)
                        {
                            int tileSpread = tileEndX - tileStartX;
                            tileStartX = SyrirenMath.PositiveModulo(tileStartX, tiles[0].Length);
                            tileEndX = tileStartX + tileSpread;
                        }
                        else
                        {
                            // Without wrapping, the end is capped at the grid width. An end of 0
                            // stays 0, so nothing is drawn.
                            tileEndX = Math.Min(tileEndX, tileEndX != 0 ? tiles[0].Length : 0);
                        }

                        if (SuperParallaxSpeed.Y != 0f)
                        {
                            int tileSpread = tileEndY - tileStartY;
                            tileStartY = SyrirenMath.PositiveModulo(tileStartY, tiles.Length);
                            tileEndY = tileStartY + tileSpread;
                        }
                        else
                        {
                            tileEndY = Math.Min(tileEndY, tiles.Length);
                        }

                        for (int y = tileStartY; y < tileEndY; y++)
                        {
                            // The modulo only matters when wrapping. Otherwise y is already within
                            // the grid.
                            Tile[] row = tiles[y % tiles.Length];
                            for (int x = tileStartX; x < tileEndX; x++)
                            {
                                Tile currTile = row[x % row.Length];
                                int id = currTile.TileID;
                                if (id != 0)
                                {
                                    // The raw ID is looked up in the animation table. An animated
                                    // tile is then moved forward by the current frame times the
                                    // animation's Size.X, which selects that frame's cell.
                                    int animID = GetTileAnimationID(id);
                                    if (this.Tileset != null && animID >= 0)
                                    {
                                        TileAnimation anim = this.Tileset.TileAnimations[animID];
                                        id += (anim.CurrentFrame * anim.Info.Size.X);
                                    }
                                    Rectangle tileRect = GetTileRect(id);
                                    // Each tile picks its texture by its own TextureID, while the
                                    // rectangle is computed from the main texture's layout.
                                    renderer.DrawTexture(_tilesetTextures[currTile.TextureID].Texture, tileRect, screenDest + tileOffset, Vector2.Zero, 0f, scale, currTile.Effect, color, priority);
                                }
                                // Moves by the on-screen tile size, not by the source size, then
                                // goes back to the row start for the next row.
                                screenDest.X += tileSizeWithScale.X;
                            }
                            screenDest.X = destPos.X;
                            screenDest.Y += tileSizeWithScale.Y;
                        }
                    }
                }
            }
        }

        public override void RenderDebug()
        {
            DebugSettings db = DebugSettings.Singleton;
            // Base debug drawing appears only while the playfield debug setting is on.
            if (db.Playfield.Enabled)
            {
                base.RenderDebug();
            }
        }

        /// <summary>
        /// Without a texture every tile counts as transparent. Animated tiles never count as
        /// transparent. Any pixel with alpha above 0 makes the tile visible.
        /// </summary>
        public bool IsTileTransparent(int tileID)
        {
            if (TilesetTexture != null)
            {
                if(GetTileAnimationID(tileID) >= 0)
                {
                    return false;
                }

                Texture2D texture = TilesetTexture;
                int tileSize = TileSize;
                Rectangle tileRect = GetTileRect(tileID);

                for (int x = 0; x < tileRect.Width; x++)
                {
                    for (int y = 0; y < tileRect.Height; y++)
                    {
                        // Row-major index into the full texture pixel copy. This needs
                        // _optimizedTilesetData, which only the editor-mode setter fills.
                        int pixelIndex = ((tileRect.Y + y) * texture.Width) + (tileRect.X + x);
                        Color c = _optimizedTilesetData[pixelIndex];

                        if (c.A > 0)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the animation index stored for this ID, or int.MinValue when there is no Tileset
        /// or the ID is out of range. Callers treat any value of 0 or more as animated.
        /// </summary>
        public int GetTileAnimationID(int tileID)
        {
            if (this.Tileset != null)
            {
                int[] animsByTiles = this.Tileset.AnimationsByTiles;

                if (tileID < 0 || tileID >= animsByTiles.Length)
                {
                    return int.MinValue;
                }

                return animsByTiles[tileID];
            }

            return int.MinValue;
        }

        public Rectangle GetTileRect(int tileID)
        {
            // Converts the 1-based ID to a grid index. ID 0 (empty) goes negative and falls
            // through to Rectangle.Empty.
            tileID -= 1;
            if (tileID >= 0)
            {
                if (TilesetTexture != null)
                {
                    if (_tileRect == null)
                    {
                        // The editor computes each rectangle fresh and returns without caching, so
                        // tile size changes while editing take effect at once.
                        if (ContextManager.Singleton.EditorMode)
                        {
                            int tileRowSize = _tilesetTextures[0].Texture.Width / _tileSize;
                            // Example: a texture 64 px wide with tile size 8 has 8 tiles per row.
                            // ID 10 is index 9, at column 1 and row 1, giving (8, 8, 8, 8).
                            return new Rectangle((tileID % tileRowSize) * _tileSize, (tileID / tileRowSize) * _tileSize, _tileSize, _tileSize);
                        }
                        else
                        {
                            // Outside the editor, the rectangle of every tile is built once in
                            // row-major order and reused on later calls.
                            int tileRowSize = _tilesetTextures[0].Texture.Width / _tileSize;
                            int tileColumnSize = _tilesetTextures[0].Texture.Height / _tileSize;
                            int totalTiles = tileRowSize * tileColumnSize;
                            _tileRect = new Rectangle[totalTiles];
                            for (int i = 0; i < totalTiles; i++)
                            {
                                _tileRect[i] = new Rectangle((i % tileRowSize) * _tileSize, (i / tileRowSize) * _tileSize, _tileSize, _tileSize);
                            }
                        }
                    }

                    // IDs past the last whole tile of the texture give an empty rectangle instead
                    // of an index error.
                    if(tileID >= _tileRect.Length)
                    {
                        return Rectangle.Empty;
                    }

                    return _tileRect[tileID];
                }
            }

            return Rectangle.Empty;
        }

        /// <summary>
        /// Pastes a block with its top-left at the tile under screenPos. Each pasted tile is a
        /// clone, so the source array is not shared. Empty source cells overwrite only when
        /// forceEmptyTiles is set. Cells past the right or bottom edge are skipped.
        /// </summary>
        public void SetTiles(Vector2 screenPos, Tile[][] tiles, bool forceEmptyTiles, Vector2 screenPosRatio)
        {
            Vector2 startTile = ConvertCoordToTile(screenPos, screenPosRatio, true);
            Vector2 t = startTile;
            for (int y = 0; y < tiles.Length; y++)
            {
                for (int x = 0; x < tiles[y].Length; x++)
                {
                    if ((tiles[y][x].TileID != 0 || forceEmptyTiles) && t.X < Width && t.Y < Height)
                    {
                        _tilemap[(int)t.Y][(int)t.X] = (Tile)tiles[y][x].Clone();
                    }
                    t.X++;
                }
                t.X = startTile.X;
                t.Y++;
            }
        }

        public void SetTiles(Vector2 screenPos, Tile[][] tiles, bool forceEmptyTiles, Vector2 screenPosRatio, out Tile[][] retTiles)
        {
            // Also returns what each pasted cell held before, as new tiles carrying only ID and
            // Effect. Loops stop at the layer edge, so returned rows past the bottom stay null,
            // and entries past the right edge are null too.
            retTiles = new Tile[tiles.Length][];
            Vector2 startTile = ConvertCoordToTile(screenPos, screenPosRatio, true);
            Vector2 t = startTile;
            for (int y = 0; y < tiles.Length && t.Y < Height; y++)
            {
                retTiles[y] = new Tile[tiles[y].Length];
                for (int x = 0; x < tiles[y].Length && t.X < Width; x++)
                {
                    // Records the old cell even when the source is empty and nothing is written,
                    // so the returned block matches the pasted area.
                    retTiles[y][x] = new Tile(_tilemap[(int)t.Y][(int)t.X].TileID);
                    retTiles[y][x].Effect = _tilemap[(int)t.Y][(int)t.X].Effect;
                    if (tiles[y][x].TileID != 0 || forceEmptyTiles)
                    {
                        _tilemap[(int)t.Y][(int)t.X] = (Tile)tiles[y][x].Clone();
                    }
                    t.X++;
                }
                t.X = startTile.X;
                t.Y++;
            }
        }

        public void SetTilesId(Rectangle rect, int tileid)
        {
            // With directLink, the returned tiles are the map's own objects, so setting TileID on
            // them changes the layer. A rect outside the layer returns null, and nothing changes.
            Tile[][] tiles = GetTiles(rect, true);
            if (tiles != null)
            {
                for (int y = 0; y < tiles.Length; y++)
                {
                    for (int x = 0; x < tiles[y].Length; x++)
                    {
                        tiles[y][x].TileID = tileid;
                    }
                }
            }
        }

        public Vector2 GetSelectionCorner(Rectangle selectionRect)
        {
            // Rounds the corner down to a multiple of the tile scale. Example: X 21 with scale 8
            // gives 16.
            return new Vector2(selectionRect.X - selectionRect.X % _tileScale, selectionRect.Y - selectionRect.Y % _tileScale);
        }

        /// <summary>
        /// Returns the selection in tile units. Its size is the difference between the tiles under
        /// the two corners, without adding one. Example: X 0 to 20 with scale 8 gives tiles 0 and
        /// 2, so the width is 2.
        /// </summary>
        public Rectangle GetSelectionRect(Rectangle selectionRect, Vector2 screenPosRatio)
        {
            Vector2 tileSelectionPos = ConvertCoordToTile(new Vector2(selectionRect.X, selectionRect.Y), screenPosRatio, true);
            Vector2 tileSelectionBr = ConvertCoordToTile(new Vector2(selectionRect.Right, selectionRect.Bottom), screenPosRatio, true) - tileSelectionPos;

            return new Rectangle((int)tileSelectionPos.X, (int)tileSelectionPos.Y, (int)tileSelectionBr.X, (int)tileSelectionBr.Y);
        }

        /// <summary>
        /// The rect is in layer pixels, with the layer at the origin, and no camera or parallax
        /// offset is applied. Tiles from floor(start) up to ceil(end), end excluded, are tested.
        /// Example: X 10, width 12, scale 8 tests columns 1 and 2. False when there is no overlap
        /// or no texture.
        /// </summary>
        public bool HasCollidableTileOfType(PlayfieldFlag mask, Rectangle rect)
        {
            Rectangle layerRect = new Rectangle();
            layerRect.Width = Width * _tileScale;
            layerRect.Height = Height * _tileScale;

            if(layerRect.Intersects(rect))
            {
                Vector2 start = Vector2.Zero;
                Vector2 end = Vector2.Zero;

                start.X = (float)Math.Floor((float)rect.X / _tileScale);
                start.X = MathHelper.Clamp(start.X, 0, Width - 1);
                start.Y = (float)Math.Floor((float)rect.Y / _tileScale);
                start.Y = MathHelper.Clamp(start.Y, 0, Height - 1);

                end.X = (float)Math.Ceiling((float)(rect.X + rect.Width) / _tileScale);
                end.X = MathHelper.Clamp(end.X, 0, Width);
                end.Y = (float)Math.Ceiling((float)(rect.Y + rect.Height) / _tileScale);
                end.Y = MathHelper.Clamp(end.Y, 0, Height);

                if (_tilesetTextures.Count > 0)
                {
                    //look in tiles that were specified
                    for (int y = 0; y < end.Y - start.Y; y++)
                    {
                        for (int x = 0; x < end.X - start.X; x++)
                        {
                            if (_tilemap[(int)start.Y + y][(int)start.X + x].CollidableWithTile(mask))
                            {
                                return true;
                            }
                        }
                    }
                }
            }       

            return false;
        }

        public Tile[][] GetTiles(Rectangle rect, bool directLink)
        {
            return GetTiles(rect, directLink, Vector2.Zero, false);
        }

        /// <summary>
        /// Gives the block of tiles covered by a selection rect. The rect is first moved by the
        /// layer offset, minus the camera position when offsetByCamera is set. directLink returns
        /// the map's own tile objects. Otherwise it returns copies holding only ID and Effect. Null
        /// when there is no overlap or no texture.
        /// </summary>
        public Tile[][] GetTiles(Rectangle selectionRect, bool directLink, Vector2 screenPosRatio, bool offsetByCamera)
        {
            Rectangle layerRect = new Rectangle();
            layerRect.Width = Width * _tileScale;
            layerRect.Height = Height * _tileScale;

            Vector2 camP = Scene2d.Active.CurrentCamera != null && offsetByCamera ? Scene2d.Active.CurrentCamera.Position2D : Vector2.Zero;
            Vector2 layerOffset = GetLayerOffset(screenPosRatio) - camP;

            selectionRect.X += (int)layerOffset.X;
            selectionRect.Y += (int)layerOffset.Y;

            Vector2 start = Vector2.Zero;
            Vector2 end = Vector2.Zero;

            if (layerRect.Intersects(selectionRect))
            {
                start.X = (float)Math.Floor((float)selectionRect.X / _tileScale);
                start.X = MathHelper.Clamp(start.X, 0, Width - 1);
                start.Y = (float)Math.Floor((float)selectionRect.Y / _tileScale);
                start.Y = MathHelper.Clamp(start.Y, 0, Height - 1);

                // The end is rounded up and excluded, so a rect that touches part of a tile
                // includes it. Example: X 10 to 22 with scale 8 gives columns 1 and 2.
                end.X = (float)Math.Ceiling((float)(selectionRect.X + selectionRect.Width) / _tileScale);
                end.X = MathHelper.Clamp(end.X, 0, Width);
                end.Y = (float)Math.Ceiling((float)(selectionRect.Y + selectionRect.Height) / _tileScale);
                end.Y = MathHelper.Clamp(end.Y, 0, Height);

                if (_tilesetTextures.Count > 0)
                {
                    //Put tiles that were specfied in a different array and return it
                    int newWidth = (int)(end.X - start.X);
                    Tile[][] newTiles = new Tile[(int)(end.Y - start.Y)][];
                    for (int y = 0; y < end.Y - start.Y; y++)
                    {
                        newTiles[y] = new Tile[newWidth];
                        for (int x = 0; x < end.X - start.X; x++)
                        {
                            if(directLink)
                            {
                                newTiles[y][x] = _tilemap[(int)start.Y + y][(int)start.X + x];
                            }
                            else
                            {
                                newTiles[y][x] = new Tile(_tilemap[(int)start.Y + y][(int)start.X + x].TileID);
                                newTiles[y][x].Effect = _tilemap[(int)start.Y + y][(int)start.X + x].Effect;
                            }
                        }
                    }

                    return newTiles;
                }
            }

            return null;
        }

        /// <summary>
        /// Scans a box of tiles starting at the tile under ray.Start and stepping toward the ray's
        /// direction on each axis. It reports whether any tile was hit. The intersection starts at
        /// ray.End and is updated per axis whenever a hit is nearer on that axis, so X and Y can
        /// come from different tiles.
        /// </summary>
        public bool RayCast(RayCastInfo ray, out Vector2 intersection)
        {
            intersection = ray.End;
            bool hitSomething = false;

            Scene2d scene = Scene2d.Active;
            Playfield playfield = scene.Playfield;
            GameCamera2d cam = scene.CurrentCamera;
            Vector2 dir = ray.End - ray.Start;
            Vector2 posRatio = playfield.GetMainLayerPosRatio(cam);
            Vector2 discretePos = ConvertCoordToTile(ray.Start, posRatio, true);
            // The box size is the ray length in tiles, rounded up, plus one, and capped at the
            // layer size. Example: dir (20, -5) at scale 8 gives 4 columns and 2 rows. An axis
            // with zero length gets 1, so only the start column or row is scanned.
            Vector2 maxTile = dir / TileScale;

            maxTile.X = SyrirenMath.Clamp((float)Math.Ceiling(Math.Abs(maxTile.X)) + 1, 0, Width);
            maxTile.Y = SyrirenMath.Clamp((float)Math.Ceiling(Math.Abs(maxTile.Y)) + 1, 0, Height);

            int directionX = Math.Sign(dir.X);
            int directionY = Math.Sign(dir.Y);

            Vector2 closestDirection = ray.Start - intersection;
            Vector2 halfSize = Vector2.One * _tileSize / 2;
            for (int yi = 0; yi < maxTile.Y; yi++)
            {
                int tileY = (int)discretePos.Y + (yi * directionY);
                for (int xi = 0; xi < maxTile.X; xi++)
                {
                    int tileX = (int)discretePos.X + (xi * directionX);
                    if(tileX >= 0 && tileX < Width && tileY >= 0 && tileY < Height)
                    { 
                        Tile currTile = TileMap[tileY][tileX];

                        Vector2 tilePos = new Vector2(tileX * TileScale, tileY * TileScale);
                        Vector2 isecTmp;
                        // With TestZ set, tiles whose height-map value at the tile centre is below
                        // TestZ are skipped.
                        if (ray.TestZ != null)
                        {
                            //Get the height map, and see if this is the top tile
                            Vector2 pos2 = tilePos + halfSize;
                            float height = playfield.GetHeightAtPos(pos2).Height;
                            if (height < ray.TestZ)
                            {
                                continue;
                            }
                        }
                        if (currTile.TestCollision(ray, tilePos, TileScale, out isecTmp))
                        {
                            hitSomething = true;

                            float C_x = ray.Start.X - isecTmp.X;
                            // Only hits nearer than the current best on that axis update it. The
                            // best starts at the full ray length, so hits beyond ray.End never
                            // replace it.
                            if (Math.Abs(C_x) < Math.Abs(closestDirection.X))
                            {
                                intersection.X = isecTmp.X;
                                closestDirection.X = C_x;
                            }

                            float C_y = ray.Start.Y - isecTmp.Y;
                            if(Math.Abs(C_y) < Math.Abs(closestDirection.Y))
                            {
                                intersection.Y = isecTmp.Y;
                                closestDirection.Y = C_y;
                            }
                        }
                    }
                }
            }

            return hitSomething;
        }

        /// <summary>
        /// Takes tile coordinates, not pixels. Returns null outside the grid.
        /// </summary>
        private Tile GetTileAtCoordPos(Vector2 pos)
        {
            if (pos.Y < 0 || pos.Y >= TileMap.Length || pos.X < 0 || pos.X >= TileMap[(int)pos.Y].Length)
            {
                return null;
            }

            return TileMap[(int)pos.Y][(int)pos.X];
        }

        /// <summary>
        /// Clears only the ID. The tile object and its Effect stay in place. The position is
        /// converted with the main layer's parallax ratio and the camera.
        /// </summary>
        public void RemoveTile(Vector2 screenPos)
        {
            Vector2 posRatio = Scene2d.Active.Playfield.GetMainLayerPosRatio(Scene2d.Active.CurrentCamera);
            Vector2 tilePos = ConvertCoordToTile(screenPos, posRatio, true);
            if (tilePos.X < Width && tilePos.Y < Height)
            {
                _tilemap[(int)tilePos.Y][(int)tilePos.X].TileID = 0;
            }
        }

        /// <summary>
        /// Tests raw layer pixels against the layer size, without any camera or parallax offset.
        /// </summary>
        public bool IsPositionInsideLayer(Vector2 screenPos)
        {
            return screenPos.X >= 0 && screenPos.Y >= 0 &&
                    (screenPos.Y < Height * this.TileScale) &&
                    (screenPos.X < Width * this.TileScale);
        }

        public Rectangle GetLayerRect()
        {
            return new Rectangle(0, 0, Width * TileScale, Height * TileScale);
        }

        public Vector2 ClampTilePosition(Vector2 tilePosition)
        {
            Vector2 p = tilePosition;
            p.X = SyrirenMath.Clamp(p.X, 0, Width - 1);
            p.Y = SyrirenMath.Clamp(p.Y, 0, Height - 1);
            return p;
        }

        public Tile GetTileAtPosition(Vector2 screenPos, bool isOffsetByCamera)
        {
            // The bounds check uses the raw position, while the lookup below applies the layer and
            // camera offset, so both must hold for a tile to come back.
            if (!IsPositionInsideLayer(screenPos)) return null;

            Vector2 posRatio = Scene2d.Active.Playfield.GetMainLayerPosRatio(Scene2d.Active.CurrentCamera);
            Vector2 tilePos = ConvertCoordToTile(screenPos, posRatio, isOffsetByCamera);

            if (tilePos.X >= 0 && tilePos.Y >= 0 &&
                tilePos.Y < _tilemap.Length && tilePos.X < _tilemap[(int)tilePos.Y].Length)
            {
                return _tilemap[(int)tilePos.Y][(int)tilePos.X];
            }

            return null;
        }

        /// <summary>
        /// Gives the pixel rectangle of a tile. A HALF_TILE keeps only half its height: the lower
        /// half normally, the upper half when flipped vertically. Example: scale 8, tile (2, 3)
        /// gives (16, 24, 8, 8), or (16, 28, 8, 4) as an unflipped half tile.
        /// </summary>
        public Rectangle GetTileBounds(int x, int y)
        {
            Rectangle rect = new Rectangle(x * TileScale, y * TileScale, TileScale, TileScale);

            Tile tile = GetTileAtCoordPos(new Vector2(x, y));
            if(tile != null)
            {
                if((tile.Mask & PlayfieldFlag.HALF_TILE) != 0)
                {
                    rect.Height /= 2;
                    if((tile.Effect & SpriteEffects.FlipVertically) == 0)
                    {
                        rect.Y += rect.Height;
                    }
                }
            }

            return rect;
        }

        public Vector2 ConvertCoordToTile(Vector2 screenPos, Vector2 screenPosRatio, bool isOffsetByCamera)
        {
            // for 50% right, (0.5 * (100 - 10)) => 45 ( 50% - 5 pixels for zoomed camera )
            Vector2 finalCameraOffset = GetLayerOffset(screenPosRatio);
            // Subtracting the camera position turns a screen position into a layer position.
            if (Scene2d.Active.CurrentCamera != null && isOffsetByCamera)
            {
                finalCameraOffset -= Scene2d.Active.CurrentCamera.Position2D;
            }

            // Negative screen coordinates are clamped to 0 before the offset is added.
            if (screenPos.X < 0) screenPos.X = 0;
            if (screenPos.Y < 0) screenPos.Y = 0;

            Vector2 pointToCheck = screenPos + finalCameraOffset;
            // Example: screen (100, 30), offset (45, 0), scale 8 gives (145, 30)/8, which floors
            // to tile (18, 3).
            Vector2 tilePoint = new Vector2((float)Math.Floor((float)pointToCheck.X / TileScale), (float)Math.Floor((float)pointToCheck.Y / TileScale));

            // Only the upper side is clamped, to the last column and row. This happens only when
            // the grid has columns.
            if (Width > 0)
            {
                if (tilePoint.X >= Width)
                {
                    tilePoint.X = Width - 1;
                }

                if (tilePoint.Y >= Height)
                {
                    tilePoint.Y = Height - 1;
                }
            }

            return tilePoint;
        }

        /// <summary>
        /// The inverse of ConvertCoordToTile, but it returns the centre of the tile. Example: tile
        /// (18, 3), scale 8, offset (45, 0) gives (148, 28) − (45, 0) = (103, 28).
        /// </summary>
        public Vector2 ConvertTileToCoord(Vector2 tilePos, Vector2 screenPosRatio, bool offsetByCamera)
        {
            // for 50% right, (0.5 * (100 - 10)) => 45 ( 50% - 5 pixels for zoomed camera )
            Vector2 finalCameraOffset = GetLayerOffset(screenPosRatio);
            if (Scene2d.Active.CurrentCamera != null && offsetByCamera)
            {
                finalCameraOffset -= Scene2d.Active.CurrentCamera.Position2D;
            }

            if (tilePos.X < 0) tilePos.X = 0;
            if (tilePos.Y < 0) tilePos.Y = 0;

            int tileScale = TileScale;
            Vector2 tilePoint = new Vector2 { X = tilePos.X * tileScale + tileScale / 2, Y = tilePos.Y * tileScale + tileScale / 2 };
            return tilePoint - finalCameraOffset;
        }

        /// <summary>
        /// Rounds X and Y to the nearest multiple of the collision layer's tile scale. A remainder
        /// of exactly half rounds down. Example: scale 8, 13 becomes 16 and 12 becomes 8. The
        /// remainder is taken from the integer part, so 13.7 becomes 16.7.
        /// </summary>
        public static Vector3 SnapToTile(Vector3 pos)
        {
            int tileSize = Scene2d.Active.Playfield.CollisionLayer.TileScale;
            int x = (int)pos.X % tileSize;
            pos.X = (pos.X) - (x <= tileSize / 2 ? x : x - tileSize);

            x = (int)pos.Y % tileSize;
            pos.Y = (pos.Y) - (x <= tileSize / 2 ? x : x - tileSize);
            return pos;
        }

        public static Rectangle SnapRectToTile(Vector3 position, Rectangle rect)
        {
            return SnapRectToTile(position, rect, SnapMode.FullTile, SnapMode.FullTile);
        }

        /// <summary>
        /// Snaps the rect's world position (position plus rect offset) and its size to the grid.
        /// None uses a step of 1, which changes nothing. HalfTile halves the step. Example: scale
        /// 16 as half tile is 8. Position X 100 with Left 5 gives 105 % 8 = 1, so X becomes 4.
        /// Width 13 gives 13 % 8 = 5, which rounds up to 16.
        /// </summary>
        public static Rectangle SnapRectToTile(Vector3 position, Rectangle rect, SnapMode horizontal, SnapMode vertical)
        {
            int hSnap = horizontal == SnapMode.None ? 1 : Scene2d.Active.Playfield.CollisionLayer.TileScale;
            if(horizontal == SnapMode.HalfTile) { hSnap /= 2; }
            int vSnap = vertical == SnapMode.None ? 1 : Scene2d.Active.Playfield.CollisionLayer.TileScale;
            if (vertical == SnapMode.HalfTile) { vSnap /= 2; }

            int x = ((int)position.X + rect.Left) % hSnap;
            rect.X = (rect.X) - (x <= hSnap / 2 ? x : x - hSnap);

            x = ((int)position.Y + rect.Y) % vSnap;
            rect.Y = (rect.Y) - (x <= vSnap / 2 ? x : x - vSnap);

            x = rect.Height % vSnap;
            rect.Height = rect.Height - (x <= vSnap / 2 ? x : -x + vSnap);

            x = rect.Width % hSnap;
            rect.Width = rect.Width - (x <= hSnap / 2 ? x : -x + hSnap);

            return rect;
        }

        public enum SnapMode { None, HalfTile, FullTile }

        public class TileLayerReadWriter : Layer.LayerReadWriter
        {
            /// <summary>
            /// Written into every file. Read uses the stored value to skip fields that the file's
            /// version lacks.
            /// </summary>
            private int CURRENT_VERSION = 3;

            /// <summary>
            /// Byte width of each stored tile ID. Its numeric value is written as one byte before
            /// the tiles.
            /// </summary>
            private enum IDType { IDByte, IDInt16, IDInt32 }

            public TileLayerReadWriter()
            {
            }

            /// <summary>
            /// Picks the smallest type that fits the largest ID. Example: IDs up to 255 use bytes,
            /// up to 32767 use Int16, and above that Int32. A later smaller ID never lowers the
            /// choice.
            /// </summary>
            private IDType GetTileIDSize(TileLayer layer)
            {
                IDType idType = IDType.IDByte;
                for (int i = 0; i < layer.TileMap.Length; i++)
                {
                    for (int j = 0; j < layer.TileMap[i].Length; j++)
                    {
                        if (layer.TileMap[i][j].TileID > Int16.MaxValue)
                        {
                            idType = IDType.IDInt32;
                        }
                        else if (layer.TileMap[i][j].TileID > Byte.MaxValue && idType < IDType.IDInt16)
                        {
                            idType = IDType.IDInt16;
                        }
                    }
                }

                return idType;
            }

            public override void Read(BinaryReader reader, ref object obj)
            {
                if (obj == null)
                {
                    // A new layer starts as 1x1. Its grid is replaced further down.
                    obj = new TileLayer();
                }
                base.Read(reader, ref obj);
                TileLayer layer = (TileLayer)obj;
                
                int savedVersion = reader.ReadInt16();

                // The order must match Write exactly. TileSize is assigned before TilesetFilename,
                // so the setter's texture load and optimization run with the stored tile size. In
                // editor mode that setter also replaces TilesetInfoPath.
                layer.TilesetWidth = reader.ReadInt16();
                layer.TileSize = reader.ReadInt16();
                layer.TileScale = reader.ReadInt16();
                layer.TilesetInfoPath = reader.ReadString();

                layer.TilesetFilename = reader.ReadString();

                // Version 1 added AutoGenerateCollisions, version 2 the parallax speed and version
                // 3 the priority ID. Older files keep the defaults.
                if(savedVersion >= 1)
                {
                    layer.AutoGenerateCollisions = reader.ReadBoolean();
                }

                if(savedVersion >= 2)
                {
                    layer.SuperParallaxSpeed = NetworkHelper.ReadVector2(reader);
                }
                if(savedVersion >= 3)
                {
                    layer.Priority.ID = reader.ReadString();
                }

                // The width is read before the height, as Write stores them. The rows are then
                // rebuilt from scratch.
                int x = reader.ReadInt16();
                int y = reader.ReadInt16();
                IDType idType = (IDType)reader.ReadByte();
                layer.TileMap = new Tile[y][];
                for (int i = 0; i < y; i++)
                {
                    layer.TileMap[i] = new Tile[x];
                    for (int j = 0; j < x; j++)
                    {
                        Tile tile = null;
                        switch(idType)
                        {
                            case IDType.IDByte:
                                tile = new Tile(reader.ReadByte());
                                break;
                            case IDType.IDInt16:
                                tile = new Tile(reader.ReadInt16());
                                break;
                            case IDType.IDInt32:
                                tile = new Tile(reader.ReadInt32());
                                break;
                        }

                        // Each tile is followed by its flip effect as one byte.
                        tile.Effect = (SpriteEffects)reader.ReadByte();
                        layer.TileMap[i][j] = tile;
                    }
                }
            }

            public override void Write(BinaryWriter writer, object obj, bool writeType)
            {
                TileLayer layer = (TileLayer)obj;
                base.Write(writer, layer, writeType);

                int savedVersion = CURRENT_VERSION;
                // Each file is written in the current format, with all fields that Read gates by
                // version.
                writer.Write((Int16)savedVersion);

                writer.Write((Int16)layer.TilesetWidth);
                writer.Write((Int16)layer.TileSize);
                writer.Write((Int16)layer.TileScale);
                writer.Write(layer.TilesetInfoPath);

                writer.Write(layer.TilesetFilename);

                writer.Write(layer.AutoGenerateCollisions);

                NetworkHelper.Write(writer, layer.SuperParallaxSpeed);
                writer.Write(layer.Priority.ID);

                // Dimensions, tile sizes and TilesetWidth are each stored as Int16.
                writer.Write((Int16)layer.Width);
                writer.Write((Int16)layer.Height);

                IDType idType = GetTileIDSize(layer);
                // Every tile in the file uses the same ID width, chosen across the whole map.
                writer.Write((byte)idType);
                for (int i = 0; i < layer.TileMap.Length; i++)
                {
                    for (int j = 0; j < layer.TileMap[i].Length; j++)
                    {
                        switch(idType)
                        {
                            case IDType.IDByte:
                                writer.Write((byte)layer.TileMap[i][j].TileID);
                                break;
                            case IDType.IDInt16:
                                writer.Write((Int16)layer.TileMap[i][j].TileID);
                                break;
                            case IDType.IDInt32:
                                writer.Write(layer.TileMap[i][j].TileID);
                                break;
                        }
                        writer.Write((byte)layer.TileMap[i][j].Effect);
                    }
                }
            }
        }
    }
}
