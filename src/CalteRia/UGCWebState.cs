/*
 * Where user-generated content is reached: offline, through a web API, or through Steam.
 */
namespace CalteRia
{
    public enum UGCWebState
    {
        Offline,
        WebAPI,
        Steam
    }
}
