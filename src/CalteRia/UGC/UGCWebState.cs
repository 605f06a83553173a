/*
 * UGC web states: offline, a web API, or Steam, numbered zero to two.
 */
namespace CalteRia.UGC
{
    public enum UGCWebState
    {
        Offline,
        WebAPI,
        Steam
    }
}
