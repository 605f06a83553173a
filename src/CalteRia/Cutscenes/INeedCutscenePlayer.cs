/*
 * Marks objects holding a settable reference to a CutscenePlayer.
 */
namespace CalteRia.Cutscenes
{
	public interface INeedCutscenePlayer
	{
		CutscenePlayer CutscenePlayer { get; set; }
	}
}
