/*
 * Lets an object be frozen for a duration, with an optional forced start, and stopped again.
 */
namespace CalteRia.Combat
{
	public interface IFreezable
	{
		bool IsFrozen { get; }

		bool StartFreeze(float duration, bool forced = false);
		void StopFreeze();
	}
}
