/*
 * Native-layout data for an audio output state event, converted into the public info struct by
 * Get. Helper resolves the pointer fields into the client-data object, the product user id and the
 * room name string. The status enum is copied across unchanged.
 */
using System;
using System.Runtime.InteropServices;
#pragma warning disable 1591

namespace Epic.OnlineServices.RTCAudio
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct AudioOutputStateCallbackInfoInternal : ICallbackInfoInternal, IGettable<AudioOutputStateCallbackInfo>
	{
		/// <summary>
		/// Field order and types must stay as declared, because native memory is read in this exact
		/// sequence.
		/// </summary>
		private IntPtr m_ClientData;
		private IntPtr m_LocalUserId;
		private IntPtr m_RoomName;
		private RTCAudioOutputStatus m_Status;
		public IntPtr ClientDataPointer => m_ClientData;

		public void Get(out AudioOutputStateCallbackInfo other)
		{
			other = default(AudioOutputStateCallbackInfo);
			object clientData;
			Helper.Get(m_ClientData, out clientData);
			other.ClientData = clientData;
			ProductUserId localUserId;
			Helper.Get<ProductUserId>(m_LocalUserId, out localUserId);
			other.LocalUserId = localUserId;
			Utf8String roomName;
			Helper.Get(m_RoomName, out roomName);
			other.RoomName = roomName;
			other.Status = m_Status;
		}
	}
}
