/*
 * Maps each tile ID of a tileset to the declared index of the animation covering it, or -2 if none
 * does, using one int array per ANIMATIONS entry. InitAnimationLookup builds these arrays once: it
 * sorts a copy of each list and uses BinarySearch to pick each tile's candidate animation.
 * GetTileAnimPos runs it before every lookup.
 */
namespace Syriren.Game.Data {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using CalteRia.Graphics.Playfield.TileLayer;
	using Tileset05 = Syriren.Data.TileAnimData.Tileset05TileAnimData;

	static public class TileLayerAnimationSettings {

		public static readonly TileAnimInfo[][] ANIMATIONS = new TileAnimInfo[][] {
			Tileset05.ANIMATIONS,
		};

		static int[][] animInfos;

		/// <summary>
		/// Returns the last index in [lowerBound, upperBound] whose start is at or below val, or
		/// lowerBound if none is, so the list must be ordered by start. With starts 0, 10, 20, 30
		/// and val 25, the range narrows to (2,3) and the result is 2.
		/// </summary>
		static int BinarySearch(this List<TileAnimInfo> tiles, int val, int lowerBound, int upperBound) {
			int count = upperBound - lowerBound;
			int mid = lowerBound + (count / 2);
			if (count == 0) {
				return lowerBound;
			} else if (count == 1) {
				return val >= tiles[upperBound].start ? upperBound : lowerBound;
			} else if (tiles[upperBound].start == val) {
				return upperBound;
			} else if (tiles[lowerBound].start == val) {
				return lowerBound;
			} else if (val > tiles[mid].start) {
				return BinarySearch(tiles, val, mid, upperBound);
			} else {
				return BinarySearch(tiles, val, lowerBound, mid);
			}
		}

		static public void InitAnimationLookup() {
			if (animInfos == null) {
				animInfos = new int[ANIMATIONS.Length][];
				Dictionary<TileAnimInfo, int> insertOrder = new Dictionary<TileAnimInfo, int>();
				List<TileAnimInfo>[] sortedAnimations = new List<TileAnimInfo>[ANIMATIONS.Length];
				for (int i = 0; i < sortedAnimations.Length; i++) {
					sortedAnimations[i] = ANIMATIONS[i].ToList();
					for (int j = 0; j < sortedAnimations[i].Count; j++) {
						// Indexes are recorded before sorting. Add throws if an equal TileAnimInfo
						// is already a key in this dictionary, which all tilesets share.
						insertOrder.Add(sortedAnimations[i][j], j);
					}
					sortedAnimations[i].Sort();
					TileAnimInfo last = sortedAnimations[i].Last();
					// Starts 10 (count 4) and 20 (count 2) give 22 entries. Tile 12 gets the first
					// animation's index, and tiles 5 and 16 get -2.
					int maxTileID = last.start + last.count;
					animInfos[i] = new int[maxTileID];
					for (int j = 0; j < animInfos[i].Length; j++) {
						int result = -2;
						if (i >= 0 && j >= sortedAnimations[i][0].start) {
							int bestMatch = BinarySearch(sortedAnimations[i], j, 0, sortedAnimations[i].Count - 1);
							TileAnimInfo info = sortedAnimations[i][bestMatch];
							if (j >= info.start && j < info.start + info.count) {
								result = insertOrder[info];
							}
						}
						animInfos[i][j] = result;
					}
				}
			}
		}

		static public int GetTileAnimPos(int tileAnimationId, int tileID) {
			InitAnimationLookup();
			// Bad tileset or tile IDs return -2, the same as a tile with no animation.
			if (tileAnimationId < 0 || tileAnimationId >= animInfos.GetLength(0)) {
				return -2;
			}
			int[] animInfo = animInfos[tileAnimationId];
			if (tileID < 0 || tileID >= animInfo.Length) {
				return -2;
			}
			return animInfo[tileID];
		}
	}
}
