/*
 * Lock states: locked, unlocked and just unlocked, numbered zero to two.
 */
namespace CalteRia.Save
{
    public enum LockState
    {
        Locked,
        Unlocked,
        JustUnlocked
    }
}
