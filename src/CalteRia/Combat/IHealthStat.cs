/*
 * Exposes settable current, minimum and maximum HP as integers.
 */
namespace CalteRia.Combat
{
	public interface IHealthStat
	{
		int HP { get; set; }
		int MinHP { get; set; }
		int MaxHP { get; set; }
	}
}
