/*
 * Holds the local user and room name used to register an audio output state notification.
 */
#pragma warning disable 1591

namespace Epic.OnlineServices.RTCAudio
{
	public struct AddNotifyAudioOutputStateOptions
	{
		public ProductUserId LocalUserId { get; set; }

		public Utf8String RoomName { get; set; }
	}
}
