/*
 * Holds the index of the input device to fetch.
 */
#pragma warning disable 1591

namespace Epic.OnlineServices.RTCAudio
{
	public struct GetAudioInputDeviceByIndexOptions
	{
		public uint DeviceInfoIndex { get; set; }
	}
}
