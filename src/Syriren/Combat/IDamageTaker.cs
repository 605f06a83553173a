/*
 * Object that can be hurt and healed, adding HP ratio, death and invulnerability state to the HP
 * bounds of IHealthStat.
 */
namespace Syriren.Combat
{
    public interface IDamageTaker : IHealthStat
    {
        float HPRatio { get; }

        bool IsDead { get; }

        bool InvulnerableOnHurt { get; set; }

        bool IsInvulnerable { get; }

        bool CanBeHurt { get; set; }

        bool Hurt(int damage);

        void HurtDirect(int damage);

        bool Heal(int amount);
    }
}
