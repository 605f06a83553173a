/*
 * Relationship kinds, from None at zero through Implicit at five.
 */
namespace Discord
{
    public enum RelationshipType
    {
        None = 0,
        Friend = 1,
        Blocked = 2,
        PendingIncoming = 3,
        PendingOutgoing = 4,
        Implicit = 5,
    }
}
