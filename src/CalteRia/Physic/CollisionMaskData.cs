/*
 * Defines per-direction speed adjustments and two tile lookup tables: one of PlayfieldFlag masks
 * and one of SpeedModifer values. Both tables have 32 entries in matching order, so one index
 * picks a flag mask and a speed modifier together. For example, index 10 pairs MODIFY_SPEED |
 * FLOOR with a modifier that adds -60 left and right and zeroes the up and down multipliers.
 */
namespace CalteRia.Physic
{
	/// <summary>
	/// Holds an additive and a multiplicative term for each of the four directions, plus a Solid
	/// flag.
	/// </summary>
	public struct SpeedModifer
	{
		public bool Solid;
		public float AddUp;
		public float AddDown;
		public float AddLeft;
		public float AddRight;
		public float MultUp;
		public float MultDown;
		public float MultLeft;
		public float MultRight;

		/// <summary>
		/// The defaults leave speed unchanged (adds of 0, multipliers of 1, solid set), so a call
		/// with no arguments equals Pass.
		/// </summary>
		public SpeedModifer(
			float au = 0f, float ad = 0f, float al = 0f, float ar = 0f,
			float mu = 1f, float md = 1f, float ml = 1f, float mr = 1f, bool solid = true)
		{
			AddUp = au; AddDown = ad; AddLeft = al; AddRight = ar;
			MultUp = mu; MultDown = md; MultLeft = ml; MultRight = mr;
			Solid = solid;
		}

		/// <summary>
		/// Stop zeroes every multiplier. Because these presets are structs, the tables below store
		/// copies taken when they are initialized.
		/// </summary>
		public static SpeedModifer Stop = new SpeedModifer(0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, true);
		public static SpeedModifer Pass = new SpeedModifer(0f, 0f, 0f, 0f, 1f, 1f, 1f, 1f, true);
	}

	public static class CollisionMaskData
	{
		/// <summary>
		/// Several entries combine flags with OR, such as index 8 (PLAYER, AI and FALLTHRU).
		/// Indices 7, 15, 17, 20, 23 and 25 to 31 hold NONE.
		/// </summary>
		public static readonly PlayfieldFlag[] TILE_COLLISION_MASK =
		{
			PlayfieldFlag.PHYSICALS, PlayfieldFlag.PHYSICALS, PlayfieldFlag.AI,
			PlayfieldFlag.FLOOR, PlayfieldFlag.WALL,
			PlayfieldFlag.DIAGONAL_TL_BR, PlayfieldFlag.DIAGONAL_TR_BL,
			PlayfieldFlag.NONE,

			PlayfieldFlag.PLAYER | PlayfieldFlag.AI | PlayfieldFlag.FALLTHRU,
			PlayfieldFlag.QUICKSAND,

			PlayfieldFlag.MODIFY_SPEED | PlayfieldFlag.FLOOR,
			PlayfieldFlag.MODIFY_SPEED | PlayfieldFlag.FLOOR,
			PlayfieldFlag.PIT,
			PlayfieldFlag.DIAGONAL_TL_BR, PlayfieldFlag.DIAGONAL_TR_BL,
			PlayfieldFlag.NONE,

			PlayfieldFlag.PLAYER | PlayfieldFlag.AI | PlayfieldFlag.MODIFY_SPEED | PlayfieldFlag.WALL,
			PlayfieldFlag.NONE,
			PlayfieldFlag.MODIFY_SPEED | PlayfieldFlag.FLOOR,
			PlayfieldFlag.MODIFY_SPEED | PlayfieldFlag.FLOOR,
			PlayfieldFlag.NONE,
			PlayfieldFlag.DIAGONAL_TL_BR, PlayfieldFlag.DIAGONAL_TR_BL,
			PlayfieldFlag.NONE,

			PlayfieldFlag.PLAYER | PlayfieldFlag.AI | PlayfieldFlag.HALF_TILE | PlayfieldFlag.WALL,
			PlayfieldFlag.NONE, PlayfieldFlag.NONE, PlayfieldFlag.NONE, PlayfieldFlag.NONE, PlayfieldFlag.NONE, PlayfieldFlag.NONE,
			PlayfieldFlag.NONE
		};

		/// <summary>
		/// Only the entries marked MODIFY_SPEED | FLOOR (indices 10, 11, 18 and 19) and index 12
		/// (PIT, whose down multiplier is -1) differ from Stop.
		/// </summary>
		public static readonly SpeedModifer[] TILE_SPEED_MODIFIERS =
		{
			SpeedModifer.Stop, SpeedModifer.Stop, SpeedModifer.Stop,
			SpeedModifer.Stop, SpeedModifer.Stop,
			SpeedModifer.Stop, SpeedModifer.Stop,
			SpeedModifer.Stop,

			SpeedModifer.Stop,
			SpeedModifer.Stop,

			new SpeedModifer(au: 0f, ad: 0f, al: -60f, ar: -60f, mu: 0f, md: 0f),
			new SpeedModifer(au: 0f, ad: 0f, al: 60f, ar: 60f, mu: 0f, md: 0f),
			new SpeedModifer(au: 0f, ad: 0f, al: 0f, ar: 0f, mu: 1f, md: -1f, ml: 1f, mr: 1f),
			SpeedModifer.Stop, SpeedModifer.Stop, SpeedModifer.Stop,

			SpeedModifer.Stop,
			SpeedModifer.Stop,

			new SpeedModifer(42.4f, 42.4f, -42.4f, -42.4f),
			new SpeedModifer(-42.4f, -42.4f, 42.4f, 42.4f),
			SpeedModifer.Stop, SpeedModifer.Stop, SpeedModifer.Stop,
			SpeedModifer.Stop,

			SpeedModifer.Stop, SpeedModifer.Stop, SpeedModifer.Stop,
			SpeedModifer.Stop, SpeedModifer.Stop, SpeedModifer.Stop,
			SpeedModifer.Stop, SpeedModifer.Stop
		};
	}
}
