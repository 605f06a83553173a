/*
 * Cutscene cast member that also exposes its GameObject2d.
 */
namespace CalteRia.Cutscenes
{
	public interface ICutsceneCastWithGameObject : ICutsceneCast
	{
		GameObject2d GameObject
		{
			get;
		}
	}
}
