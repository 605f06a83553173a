/*
 * Holds the local user and room name used to register a participant-updated notification.
 */
#pragma warning disable 1591

namespace Epic.OnlineServices.RTCAudio
{
	public struct AddNotifyParticipantUpdatedOptions
	{
		public ProductUserId LocalUserId { get; set; }

		public Utf8String RoomName { get; set; }
	}
}
