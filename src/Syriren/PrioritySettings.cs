/*
 * Maps each Priority to a render priority by table lookup.
 */
namespace Syriren {
	public static class PrioritySettings {
		/// <summary>
		/// Holds one value per Priority in declaration order. Unset and UnderEverything both get 1,
		/// then the values drop by 1/8 down to -0.125 for OverEverything.
		/// </summary>
		private static readonly float[] RENDER_PRIORITY =
			new float[(int)Priority.Count] { 
				 1,
				8/8f, 
				7/8f,
				6/8f, 
				5/8f, 
				4/8f, 
				3/8f,
				2/8f,
				1/8f,
				0/8f,
				-1/8f,
		};

		public enum Priority {
			Unset = 0,
			UnderEverything,
			UnderSceneryLayer,
			UnderBackgroundLayer,
			UnderFallthroughLayer,
			BottomMost,
			Bottom,
			Default,
			Top,
			TopMost,
			OverEverything,
			
			Count
		}

		public static float GetRenderPriority(this Priority priority) {
			return RENDER_PRIORITY[(int)priority];
		}

		public const float RENDER_PRIORITY_RANGE = 0.1f;
	}
}
