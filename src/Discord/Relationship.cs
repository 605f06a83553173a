/*
 * Pairs another user and their presence with the kind of relationship.
 */
namespace Discord
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    public struct Relationship
    {
        public RelationshipType Type;
        public User User;
        public Presence Presence;
    }
}
