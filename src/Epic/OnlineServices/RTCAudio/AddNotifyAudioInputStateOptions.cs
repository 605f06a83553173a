/*
 * Holds the local user and room name used to register an audio input state notification.
 */
#pragma warning disable 1591

namespace Epic.OnlineServices.RTCAudio
{
	public struct AddNotifyAudioInputStateOptions
	{
		public ProductUserId LocalUserId { get; set; }

		public Utf8String RoomName { get; set; }
	}
}
