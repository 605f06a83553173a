/*
 * Network game types Private, Friends and Public, with Count equal to 3.
 */
namespace CalteRia.System.Networking
{
    public enum NetworkGameType
    {
        Private,
        Friends,
        Public,
        Count
    }
}
