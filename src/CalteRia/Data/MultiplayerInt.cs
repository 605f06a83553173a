using CalteRia.Attributes;
using CalteRia.Player;
using System;

namespace CalteRia.Data
{
	/// <summary>
	/// Holds one int per player count. The array length is fixed at MaxPlayers when an instance is
	/// built, so EngineSettings.Singleton must already exist.
	/// </summary>
	[SyrirenSerializable]
	public class MultiplayerInt : ICloneable
	{
		private int[] _values = new int[EngineSettings.Singleton.MaxPlayers];
		
		public int[] Values
		{
			get { return _values; }
			set {
				// Null or empty input keeps the current values. Input is copied into the existing
				// array: a shorter array repeats its last entry and a longer one is cut. With
				// MaxPlayers 4, {3, 5} gives {3, 5, 5, 5}.
				if (value != null && value.Length > 0) {
					// Signed comparison to avoid source # > target # from counting down from the end of target
					// That could lead to an address that is effectively MaxPlayers - (maxPlayers + 1) (e.g. -3)
					for (int i = 0; i < _values.Length; i++) {
						_values[i] = value[Math.Min(i, value.Length - 1)];
					}
				}
			}
		}
		
		public MultiplayerInt()
		{

		}

		public MultiplayerInt(params int[] values)
		{
			Values = values;
		}
		
		public object Clone()
		{
			MultiplayerInt clone = (MultiplayerInt)MemberwiseClone();
			clone._values = (int[])_values.Clone();
			return clone;
		}

		/// <summary>
		/// Indexes shown are zero-based, so "0: 3" is the one-player value.
		/// </summary>
		public override string ToString()
		{
			string result = "";
			for (int i = 0; i < _values.Length; i++) {
				result += (result.Length > 0 ? ", " : "") + i + ": " + _values[i];
			}
			return result;
		}

		/// <summary>
		/// A player count of zero reads the one-player value.
		/// </summary>
		public int Get() => Get(Math.Max(1, PlayerManager.Singleton.GetPlayerCount()));

		/// <summary>
		/// numPlayers is 1-based. Outside 1..MaxPlayers this returns 0.
		/// </summary>
		public int Get(int numPlayers)
		{
			if (numPlayers >= 1 && numPlayers <= _values.Length)
			{
				return _values[numPlayers - 1];
			}

			return 0;
		}

		public void Set(int numPlayers, int value)
		{
			if (numPlayers >= 1 && numPlayers <= _values.Length)
			{
				_values[numPlayers - 1] = value;
			}
		}

		// With(x, y) is like "WithX(y)", this returns a new copy with the value changed.
		public MultiplayerInt With(int numPlayers, int value)
		{
			int[] clone = (int[])_values.Clone();
			// An out-of-range count returns an unchanged copy.
			if (numPlayers >= 1 && numPlayers <= _values.Length)
			{
				clone[numPlayers - 1] = value;
			}

			return new MultiplayerInt(clone);
		}
    }
}
