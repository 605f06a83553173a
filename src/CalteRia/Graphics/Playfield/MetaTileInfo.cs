/*
 * Describes one tileset tile by its name, index, size, category, placement and probability, with
 * the three enums written to JSON as names instead of numbers. IsCroppableTileType marks the tiles
 * that MetaTilesetInfo.FindTile may fall back to when no tile of a suitable size and probability
 * exists.
 */
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel;

namespace CalteRia.Graphics.Playfield
{
	public class MetaTileInfo
	{
		#region Properties
		public string Name
        {
            get;
            set;
        }

		public int TileIndex
        {
            get;
            set;
        }

        public Vector2 Size
        {
            get;
            set;
        }

		/// <summary>
        /// Category of MetaTileInfo
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public TileCategory Category
        {
            get;
            set;
        }

        /// <summary>
        /// Placement of MetaTileInfo
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public TilePlacement Placement
        {
            get;
            set;
        }

        /// <summary>
        /// Probability of tile
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public TileProbability Probability
        {
            get;
            set;
        }
		#endregion

		#region Enums
		public enum TileCategory
		{
			Uncategorized,
			PlayfieldBox,
			PlayfieldWall,
			PlayfieldFallthrough,
			BackgroundWall,
			Scenery,

			/// <summary>
			/// Count gives the number of real values and is hidden from property grids. FindTile
			/// treats a Count category or placement as no valid request.
			/// </summary>
			[Browsable(false)]
			Count
		}
        
		public enum TilePlacement
        {
            Default,
            Inner,
            InnerRight,

            TopLeft,
			TopMid,
			TopInnerRight,
			TopRight,

			SideTop,
			SideMid,
			SideBottom,

			BottomLeft,
			BottomMid,
			BottomInnerRight,
			BottomRight,

			[Browsable(false)]
			Count
        }
        
		/// <summary>
		/// The declared order matters because FindTile compares these values numerically: Normal is
		/// lowest and Rarely highest.
		/// </summary>
		public enum TileProbability
        {
            Normal,
            Often,
            Sometimes,
            Rarely,
            
			[Browsable(false)]
			Count
        }
		#endregion

		#region Ctor
		public MetaTileInfo()
		{
		}
		#endregion

		/// <summary>
		/// Returns true only for box, wall or scenery tiles whose placement is Default or Inner.
		/// For example, a PlayfieldWall with TopLeft placement gives false.
		/// </summary>
		public bool IsCroppableTileType()
		{
			switch(Category)
			{
				case TileCategory.PlayfieldBox:
				case TileCategory.PlayfieldWall:
				case TileCategory.Scenery:
					switch(Placement)
					{
						case TilePlacement.Default:
						case TilePlacement.Inner:
							return true;
					}

					break;
			}

			return false;
		}
	}
}
