/*
 * Starts a timed shake with a given frequency and amplitude, or stops it.
 */
namespace CalteRia.Combat
{
	public interface IShakable
	{
		bool IsShaking { get; }

		void StartShake(float duration, float frequency, float amplitude);
		void StopShake();
	}
}
