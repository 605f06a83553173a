/*
 * Timed freeze contract: StartFreeze takes a duration and an optional force flag; StopFreeze ends
 * it.
 */
namespace Syriren.Combat
{
    public interface IFreezable
    {
        bool IsFrozen { get; }

        #region Methods

        bool StartFreeze(float duration, bool forced = false);

        void StopFreeze();

        #endregion

    }
}
