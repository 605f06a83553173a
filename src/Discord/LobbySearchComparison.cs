/*
 * Comparison operators: negatives mean less-than, zero means equal, positives mean greater-than,
 * and three means not-equal.
 */
namespace Discord
{
    public enum LobbySearchComparison
    {
        LessThanOrEqual = -2,
        LessThan = -1,
        Equal = 0,
        GreaterThan = 1,
        GreaterThanOrEqual = 2,
        NotEqual = 3,
    }
}
