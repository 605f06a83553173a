// Stand-in for MonoGame's video playback, which the DesktopGL build does not implement (its
// VideoPlayer throws NotImplementedException). A video here has no picture: the player stops as soon
// as it is asked to play, so a video context goes straight on to what follows it. These types take
// the place of MonoGame's own in this program (same names and namespace, compiler warning CS0436).
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
	/// <summary>A video asset (read from content like any other asset); it carries nothing to show.</summary>
	public sealed class Video
	{
	}

	public sealed class VideoPlayer : IDisposable
	{
		public MediaState State { get; private set; } = MediaState.Stopped;

		public float Volume { get; set; } = 1f;

		public bool IsMuted { get; set; }

		/// <summary>The video ends at once: there is no decoder on this platform.</summary>
		public void Play(Video video)
		{
			State = MediaState.Stopped;
		}

		public void Stop()
		{
			State = MediaState.Stopped;
		}

		/// <summary>Only asked for while playing, which this player never is.</summary>
		public Texture2D GetTexture()
		{
			return null;
		}

		public void Dispose()
		{
		}
	}
}
