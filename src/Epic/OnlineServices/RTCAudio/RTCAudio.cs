/*
 * Turns native RTC audio completion data into managed info structs for updates to receiving state,
 * receiving volume and sending volume. Each Internal struct mirrors native memory field for field
 * and exposes ClientDataPointer for the generic callback helper. Its Get copies the result code
 * and volume directly and resolves every pointer field through Helper.Get into a client-data
 * object, user ids or a room name.
 */
namespace Epic.OnlineServices.RTCAudio
{
	internal struct UpdateReceivingCallbackInfoInternal : ICallbackInfoInternal, IGettable<UpdateReceivingCallbackInfo>
	{
		private Result m_ResultCode;
		private System.IntPtr m_ClientData;
		private System.IntPtr m_LocalUserId;
		private System.IntPtr m_RoomName;
		private System.IntPtr m_ParticipantId;
		/// <summary>
		/// Stored as an int to match the native field; Get converts it to bool through Helper.Get.
		/// </summary>
		private int m_AudioEnabled;

		public System.IntPtr ClientDataPointer
		{
			get
			{
				return m_ClientData;
			}
		}

		public void Get(out UpdateReceivingCallbackInfo other)
		{
			other = default(UpdateReceivingCallbackInfo);
			other.ResultCode = m_ResultCode;
			object clientData;
			Helper.Get(m_ClientData, out clientData);
			other.ClientData = clientData;
			ProductUserId localUserId;
			// Local user and participant are separate pointers, and each is resolved on its own
			// into a ProductUserId.
			Helper.Get<ProductUserId>(m_LocalUserId, out localUserId);
			other.LocalUserId = localUserId;
			Utf8String roomName;
			Helper.Get(m_RoomName, out roomName);
			other.RoomName = roomName;
			ProductUserId participantId;
			Helper.Get<ProductUserId>(m_ParticipantId, out participantId);
			other.ParticipantId = participantId;
			bool audioEnabled;
			Helper.Get(m_AudioEnabled, out audioEnabled);
			other.AudioEnabled = audioEnabled;
		}
	}

	internal struct UpdateReceivingVolumeCallbackInfoInternal : ICallbackInfoInternal, IGettable<UpdateReceivingVolumeCallbackInfo>
	{
		private Result m_ResultCode;
		private System.IntPtr m_ClientData;
		private System.IntPtr m_LocalUserId;
		private System.IntPtr m_RoomName;
		/// <summary>
		/// A plain float, copied as is in Get with no conversion or range check.
		/// </summary>
		private float m_Volume;

		public System.IntPtr ClientDataPointer
		{
			get
			{
				return m_ClientData;
			}
		}

		public void Get(out UpdateReceivingVolumeCallbackInfo other)
		{
			other = default(UpdateReceivingVolumeCallbackInfo);
			other.ResultCode = m_ResultCode;
			object clientData;
			Helper.Get(m_ClientData, out clientData);
			other.ClientData = clientData;
			ProductUserId localUserId;
			Helper.Get<ProductUserId>(m_LocalUserId, out localUserId);
			other.LocalUserId = localUserId;
			Utf8String roomName;
			Helper.Get(m_RoomName, out roomName);
			other.RoomName = roomName;
			other.Volume = m_Volume;
		}
	}

	internal struct UpdateSendingVolumeCallbackInfoInternal : ICallbackInfoInternal, IGettable<UpdateSendingVolumeCallbackInfo>
	{
		private Result m_ResultCode;
		private System.IntPtr m_ClientData;
		private System.IntPtr m_LocalUserId;
		private System.IntPtr m_RoomName;
		/// <summary>
		/// Same layout as the receiving-volume struct; the two differ only in which public info
		/// type Get fills.
		/// </summary>
		private float m_Volume;

		public System.IntPtr ClientDataPointer
		{
			get
			{
				return m_ClientData;
			}
		}

		public void Get(out UpdateSendingVolumeCallbackInfo other)
		{
			other = default(UpdateSendingVolumeCallbackInfo);
			other.ResultCode = m_ResultCode;
			object clientData;
			Helper.Get(m_ClientData, out clientData);
			other.ClientData = clientData;
			ProductUserId localUserId;
			Helper.Get<ProductUserId>(m_LocalUserId, out localUserId);
			other.LocalUserId = localUserId;
			Utf8String roomName;
			Helper.Get(m_RoomName, out roomName);
			other.RoomName = roomName;
			other.Volume = m_Volume;
		}
	}
}
