/*
 * Gives each GamePriority a render priority by array lookup, plus constants for spacing
 * game-object layers and their sublayers.
 */
namespace Syriren {
	public static class GameRenderPriority {
		private static readonly float[] PRIORITY_INFO = new float[(int)GamePriority.Count];

		public enum GamePriority {
			Deco,
			AboveDeco,
			FX,

			Rings,

			Platforms,
			BreakableObject,

			Pickups,

			Enemies,
			EnemyBarrier,
			EnemyProjectile,

			Player1,
			Player2,
			Player3,
			Player4,
			PlayerProjectile,

			/// <summary>
			/// Count must stay last, since it sizes PRIORITY_INFO.
			/// </summary>
			Count
		}

		public static float GetRenderPriority(this GamePriority priority) {
			return PRIORITY_INFO[(int)priority];
		}

        public const float GAMEOBJECTLAYER_SIZE = 0.00625f;
        /// <summary>
        /// 0.00625 / 16 gives 0.000390625 per sublayer.
        /// </summary>
        public const float GAMEOBJECTSUBLAYER_SIZE = GAMEOBJECTLAYER_SIZE / GAMEOBJECTSUBLAYER_COUNT;

        public const float GAMEOBJECTSUBLAYER_COUNT = 16;
    }
}
