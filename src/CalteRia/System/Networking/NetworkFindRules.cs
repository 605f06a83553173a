/*
 * Describes one filter for a game search: a named rule compared, by the given comparison, against
 * either an integer or a string value.
 */
namespace CalteRia.System.Networking
{
	/// <summary>
	/// Used to pass to NetworkManagerBase.FindGames
	/// </summary>
	public struct NetworkFindRules
	{
		public string RuleName;
		public int Value;
		public string StringValue;

		public NetworkFindComparion Comparion;
		public NetworkFindRules(string name, int value, NetworkFindComparion comparion)
		{
			RuleName = name;
			Value = value;
			Comparion = comparion;
			StringValue = "";
		}

		public NetworkFindRules(string name, string value, NetworkFindComparion comparion)
		{
			RuleName = name;
			StringValue = value;
			Value = 0;
			Comparion = comparion;
		}

		/// <summary>
		/// A rule built with the string constructor but given a null or empty value counts as an
		/// integer rule with Value 0.
		/// </summary>
		public bool IsStringRule
		{
			get
			{
				return string.IsNullOrEmpty(StringValue) == false;
			}
		}
	}
}
