/*
 * Read-only state of a cutscene controller, reporting playback, cutscene lock, camera takeover and
 * player KO pausing.
 */
namespace CalteRia.Cutscenes
{
	public interface ICutsceneController : IGameObject
	{
		bool IsPlaying { get; }
		bool CanSendCutsceneLock { get; }

		bool TakeoverCamera { get; }

		bool MovesCameraOnStart { get; }
        bool IsPausingPlayerKO { get; }
	}
}
