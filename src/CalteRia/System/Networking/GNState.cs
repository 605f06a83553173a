/*
 * Three-step state numbered in order: waiting 0, ready 1, done 2.
 */
namespace CalteRia.System.Networking
{
	public enum GNState
	{
		waiting,
		ready,
		done
	}
}
