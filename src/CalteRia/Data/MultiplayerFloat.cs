using CalteRia.Attributes;
using CalteRia.Player;
using System;

namespace CalteRia.Data
{
	/// <summary>
	/// Holds one float per player count. Its length is MaxPlayers, read from
	/// EngineSettings.Singleton at construction.
	/// </summary>
	[SyrirenSerializable]
	public class MultiplayerFloat : ICloneable
	{
		private float[] _values = new float[EngineSettings.Singleton.MaxPlayers];

		public float[] Values
		{
			get { return _values; }
			set {
				// Null or empty input keeps the current values. A shorter array repeats its last
				// entry, e.g. {1.5} with MaxPlayers 4 gives four 1.5s, and extra entries are
				// dropped.
				if (value != null && value.Length > 0) {
					// Signed comparison to avoid source # > target # from counting down from the end of target
					// That could lead to an address that is effectively MaxPlayers - (maxPlayers + 1) (e.g. -3)
					for (int i = 0; i < _values.Length; i++) {
						_values[i] = value[Math.Min(i, value.Length - 1)];
					}
				}
			}
		}

		public MultiplayerFloat()
		{

		}

		public MultiplayerFloat(params float[] values)
		{
			Values = values;
		}

		public object Clone()
		{
			MultiplayerFloat copy = (MultiplayerFloat)MemberwiseClone();
			copy._values = (float[])_values?.Clone();
			return copy;
		}

		public override string ToString()
		{
			string result = "";
			for (int i = 0; i < _values.Length; i++) {
				result += (result.Length > 0 ? ", " : "") + i + ": " + _values[i];
			}
			return result;
		}

		/// <summary>
		/// Zero players reads the one-player value.
		/// </summary>
		public float Get() => Get(Math.Max(1, PlayerManager.Singleton.GetPlayerCount()));

		public float Get(int numPlayers)
		{
			// Returns 0 for a null array or a count outside 1..MaxPlayers.
			if (_values != null && numPlayers >= 1 && numPlayers <= _values.Length)
			{
				return _values[numPlayers - 1];
			}

			return 0;
		}

		/// <summary>
		/// Counts outside 1..MaxPlayers are ignored.
		/// </summary>
		public void Set(int numPlayers, float value)
		{
			if (numPlayers >= 1 && numPlayers <= _values.Length)
			{
				_values[numPlayers - 1] = value;
			}
		}

		// With(x, y) is like "WithX(y)", this returns a new copy with the value changed.
		public MultiplayerFloat With(int numPlayers, float value)
		{
			float[] clone = (float[])_values.Clone();
			if (numPlayers >= 1 && numPlayers <= _values.Length)
			{
				clone[numPlayers - 1] = value;
			}

			return new MultiplayerFloat(clone);
		}
    }
}
