/*
 * Holds a tileset's image path, environment type and tile descriptions, and picks tiles from them.
 * GetRandomTileProbability draws a probability level, and FindTile uses that level as an upper
 * bound when choosing among tiles of the wanted category and placement that fit a maximum size.
 * Ties are broken at random, and each result is kept in previousBestTile, which the next call
 * compares against. When nothing fits, FindTile falls back to the first croppable tile of that
 * category and placement.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using CalteRia.Helper;
using CalteRia.Attributes;

namespace CalteRia.Graphics.Playfield
{
	public class MetaTilesetInfo
	{
		#region Constants
		private const double CHANCE_RARE = 0.05;
		private const double CHANCE_SOMETIMES = 0.2;
		private const double CHANCE_OFTEN = 0.4;
		#endregion

        /// <summary>
        /// File path for tileset image
        /// </summary>
        [Description("Filename of tileset texture")]
        [FilePath("2d\\Level\\Tileset", "png (.png)|*.png")]
        public string ImagePath
        {
            get;
            set;
        }

        /// <summary>
        /// List of meta tile information
        /// </summary>
        [Browsable(false)]
		public List<MetaTileInfo> Tiles
        {
            get;
            set;
        }

        /// <summary>
        /// Sets the type of the environment.
        /// </summary>
        /// <value>The type of the environment.</value>
        public Scene.EnvironmentTypes EnvironmentType
        {
            get;
            set;
        }

        public MetaTilesetInfo()
        {
			Tiles = new List<MetaTileInfo>();
        }

		#region Static Helpers
		public static MetaTileInfo.TileProbability GetRandomTileProbability()
		{
			double val = SyrirenMath.GetRandom();

			// The bands are stacked: below 0.05 gives Rarely, below 0.25 Sometimes, below 0.65
			// Often, and anything else Normal. For example, 0.3 minus 0.05 minus 0.2 leaves 0.05,
			// which is under 0.4, so the result is Often.
			if(val < CHANCE_RARE)
			{
				return MetaTileInfo.TileProbability.Rarely;
			}
			else if(val - CHANCE_RARE < CHANCE_SOMETIMES)
			{
				return MetaTileInfo.TileProbability.Sometimes;
			}
			else if((val - CHANCE_RARE - CHANCE_SOMETIMES) < CHANCE_OFTEN)
			{
				return MetaTileInfo.TileProbability.Often;
			}

			return MetaTileInfo.TileProbability.Normal;
		}
		#endregion

        /// <summary>
        /// Finds the tile by category, placement and probability.
        /// </summary>
        /// <returns>The tile.</returns>
		/// <param name="category">The category associated with the tile.</param>
		/// <param name="placement">The placement of the tile.</param>
		/// <param name="probability">The given tiles probability.</param>
		/// <param name="maxSize">The maximum size of the tile.</param>
		public MetaTileInfo FindTile(MetaTileInfo.TileCategory category, MetaTileInfo.TilePlacement placement, MetaTileInfo.TileProbability probability, Vector2 maxSize)
        {
			MetaTileInfo bestMatchingTile = null;

			if(category != MetaTileInfo.TileCategory.Count && placement != MetaTileInfo.TilePlacement.Count)
			{
				int bestMatchingTilesCount = 0;

				foreach(MetaTileInfo tileInfo in Tiles)
				{
					// A candidate must match category and placement exactly, fit within maxSize on
					// both axes, and have a probability level no higher than the one requested.
					if(category == tileInfo.Category && placement == tileInfo.Placement && probability >= tileInfo.Probability
							&& tileInfo.Size.X <= maxSize.X && tileInfo.Size.Y <= maxSize.Y)
				   {
						// A candidate becomes the best when its probability level is higher, or,
						// for PlayfieldBox, when it is wider or equally wide and taller. For
						// example, box candidates of 2x1 then 2x2 leave 2x2 as best. The tie count
						// then restarts at 1.
						if (bestMatchingTile == null ||
                            (category == MetaTileInfo.TileCategory.PlayfieldBox &&
                             (tileInfo.Size.X > bestMatchingTile.Size.X || 
                              (tileInfo.Size.X == bestMatchingTile.Size.X && tileInfo.Size.Y > bestMatchingTile.Size.Y))) ||
	                          tileInfo.Probability > bestMatchingTile.Probability)
						{
							bestMatchingTile = tileInfo;
							bestMatchingTilesCount = 1;
						}
						else if (bestMatchingTile != null &&
                             (category != MetaTileInfo.TileCategory.PlayfieldBox || 
                              (category == MetaTileInfo.TileCategory.PlayfieldBox && 
							tileInfo.Size.X == bestMatchingTile.Size.X && 
							tileInfo.Size.Y == bestMatchingTile.Size.Y)) &&
                             tileInfo.Probability == bestMatchingTile.Probability)
						{
							//we might be more lucky here and found a part that is exactly the size we are looking for
							bestMatchingTilesCount++;
						}
				   }
				}

				if(bestMatchingTilesCount > 1)
				{
					bool done;
					int bestMatchingProbabilityCount = 0;

					
					// Each pass picks the rndNo-th qualifying tile and repeats while that pick
					// equals the tile returned by the previous call. From the second pass on,
					// tiles with a lower probability level than the current pick also qualify,
					// which widens the choice.
					do 
					{
						done = false;
						int rndNo = SyrirenMath.GetRandom(0, bestMatchingTilesCount - 1);

						foreach(MetaTileInfo tileInfo in Tiles)
						{
							if(bestMatchingTile != null && category == tileInfo.Category && placement == tileInfo.Placement
								&& tileInfo.Size.X <= maxSize.X && tileInfo.Size.Y <= maxSize.Y
								&& (category != MetaTileInfo.TileCategory.PlayfieldBox || 
                                    (category == MetaTileInfo.TileCategory.PlayfieldBox && 
									tileInfo.Size.X == bestMatchingTile.Size.X && 
										tileInfo.Size.Y == bestMatchingTile.Size.Y)) && 
								(tileInfo.Probability == bestMatchingTile.Probability ||
									(bestMatchingProbabilityCount > 0 && tileInfo.Probability <= bestMatchingTile.Probability)
								))
							{
								// rndNo counts down over the qualifying tiles, and the tile
								// reached when it is at or below zero is taken.
								if(rndNo <= 0)
								{
									bestMatchingTile = tileInfo;
									
									if(bestMatchingTile == previousBestTile)
									{
										done = true;
									}
									
									break;
								}
								
								--rndNo;
							}
						}

						++bestMatchingProbabilityCount;
					}
					while(done);
				}

				// With no fitting tile, the first croppable tile of the right category and
				// placement is used regardless of its size or probability.
				if(bestMatchingTile == null)
				{
					foreach(MetaTileInfo tileInfo in Tiles)
					{
						if(category == tileInfo.Category && placement == tileInfo.Placement)
						{
							if(tileInfo.IsCroppableTileType() && bestMatchingTile == null)
							{
								bestMatchingTile = tileInfo;
							}
						}
					}
				}
			}
			else
			{
				// A Count category or placement returns null at once and leaves previousBestTile
				// unchanged.
				return null;
			}

			// Stored even when null, so the next call's repeat check compares against this result.
			previousBestTile = bestMatchingTile;
			
			return bestMatchingTile;
		}
		
		//runtime vars
		MetaTileInfo previousBestTile = null;
    }
}
