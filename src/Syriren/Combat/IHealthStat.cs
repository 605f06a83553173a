/*
 * Current, minimum and maximum hit points, each readable and settable.
 */
namespace Syriren.Combat
{
    public interface IHealthStat
    {
        int HP { get; set; }

        int MinHP { get; set; }

        int MaxHP { get; set; }
    }
}
