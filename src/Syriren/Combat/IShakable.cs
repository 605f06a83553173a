/*
 * Timed shake contract taking duration, frequency and amplitude, with a call to stop it.
 */
namespace Syriren.Combat
{
    public interface IShakable
    {
        bool IsShaking { get; }

        #region Methods

        void StartShake(float duration, float frequency, float amplitude);

        void StopShake();

        #endregion

    }
}
