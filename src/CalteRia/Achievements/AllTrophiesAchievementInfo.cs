/*
 * Defines an achievement type whose base constructor always receives true along with its id.
 */
namespace CalteRia.Achievements
{
	public class AllTrophiesAchievementInfo : AchievementInfo
	{
		public AllTrophiesAchievementInfo(string id)
			: base(id, true)
		{ }
	}
}
