/*
 * Extends IHealthStat with damage and healing calls; Hurt and Heal return a bool, while HurtDirect
 * returns nothing.
 */
namespace CalteRia.Combat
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
