/*
 * Native-layout input device record that Get converts into the public InputDeviceInformation.
 * Helper turns the integer default-device flag into a bool and both string pointers into
 * Utf8String values. The API version field is part of the layout but is not copied out.
 */
using System;
using System.Runtime.InteropServices;
#pragma warning disable 1591

namespace Epic.OnlineServices.RTCAudio
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct InputDeviceInformationInternal : IGettable<InputDeviceInformation>
	{
		private int m_ApiVersion;
		private int m_DefaultDevice;
		private IntPtr m_DeviceId;
		private IntPtr m_DeviceName;

		public void Get(out InputDeviceInformation other)
		{
			other = default(InputDeviceInformation);
			bool defaultDevice;
			Helper.Get(m_DefaultDevice, out defaultDevice);
			other.DefaultDevice = defaultDevice;
			Utf8String deviceId;
			Helper.Get(m_DeviceId, out deviceId);
			other.DeviceId = deviceId;
			Utf8String deviceName;
			Helper.Get(m_DeviceName, out deviceName);
			other.DeviceName = deviceName;
		}
	}
}
