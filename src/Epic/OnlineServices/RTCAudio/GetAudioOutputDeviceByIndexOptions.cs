/*
 * Holds the index of the output device to fetch.
 */
#pragma warning disable 1591

namespace Epic.OnlineServices.RTCAudio
{
	public struct GetAudioOutputDeviceByIndexOptions
	{
		public uint DeviceInfoIndex { get; set; }
	}
}
