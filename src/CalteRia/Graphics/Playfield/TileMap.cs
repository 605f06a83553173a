using System.Collections.Generic;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

using CalteRia;
using CalteRia.Context;

namespace CalteRia.Graphics.Playfield
{
    /// <summary>
    /// Holds the tiles of a map, either as a grid or indexed by position.
    /// </summary>
	public class TileMap
    {
        /// <summary>
        /// Width of map.
        /// </summary>
        public short Width { get; private set; }

        /// <summary>
        /// Height of map.
        /// </summary>
        public short Height { get; private set; }

        private Dictionary<int, Tile> mTileIndexed;
		private Tile[,] mTileFill;

        /// <summary>
        /// Initializes a new instance of the <see cref="TileMap"/> class.
        /// </summary>
        /// <param name="tilemap">Tile array.</param>
		public TileMap(List<List<Tile>> tilemap)
        {
			// The outer list is columns (x) and the inner list is rows (y). Every column must be
			// at least as long as the first, and an empty outer list throws.
			this.Width = (short)tilemap.Count;
			this.Height = (short)tilemap[0].Count;

			this.mTileFill = new Tile[Width, Height];

			for (short x = 0; x < this.Width; x++)
			{
				for (short y = 0; y < this.Height; y++)
				{
					this.mTileFill[x, y] = tilemap[x][y];
				}
			}
			
			int sparseCount = 0;

			int gridTileCount = Width * Height;

			if (sparseCount > gridTileCount / 2)
			{
				this.mTileIndexed = new Dictionary<int, Tile>();

				for (short x = 0; x < this.Width; x++)
				{
				    for (short y = 0; y < this.Height; y++)
				    {
						if (this.mTileFill[x, y].tileID != 0)
						{
							// Packs x into the high 16 bits and y into the low bits. For example,
							// x=3 and y=5 give 196613. The indexer must use the same packing.
							int idx = (x << 16) + y;
							this.mTileIndexed.Add(idx, this.mTileFill[x, y]);
						}
				    }
				}

				this.mTileFill = null; // reset the og grid list
			}
        }

        /// <summary>
        /// Returned for any position missing from the indexed form.
        /// </summary>
        private static Tile EmptyTile = new Tile() { textureID = 0, tileID = 0, effect = SpriteEffects.None };

        /// <summary>
        /// Returns tile at given position. Default: 'empty/transparent' tile.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public Tile this[short x, short y]
        {
            get
            {
				if(mTileIndexed != null)
				{
                	Tile tile = EmptyTile;

					int idx = (x << 16) + y;
					
					if(!this.mTileIndexed.TryGetValue(idx, out tile))
					{
						return EmptyTile;
					}

					return tile;
				}

                return mTileFill[x, y];
            }
        }

    }
}
