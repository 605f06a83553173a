/*
 * Describes a match rule as a name, a comparison, and either an int or a string value; the
 * constructor that is not used sets the other value to 0 or "".
 */
namespace CalteRia.Networking
{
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
      Comparion = comparion;

      Value = 0;
    }

    /// <summary>
    /// True only for a non-empty StringValue, so a rule built with an empty string behaves as an
    /// int rule.
    /// </summary>
    public bool IsStringRule 
    {
      get { return !string.IsNullOrEmpty(StringValue); }
    } 
  }
}
