/*
 * Lock status with three values, where JustUnlocked is kept apart from Unlocked.
 */
namespace CalteRia
{
    public enum LockState
    {
        Locked,
        Unlocked,
        JustUnlocked
    }
}
