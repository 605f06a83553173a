/*
 * Anything taking part in a cutscene exposes its CutsceneCast.
 */
namespace CalteRia.Cutscenes
{
	public interface ICutsceneCast
	{
		CutsceneCast Cast
		{
			get;
		}
	}
}
