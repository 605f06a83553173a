/*
 * Holds the index of the output device whose information should be copied.
 */
#pragma warning disable 1591

namespace Epic.OnlineServices.RTCAudio
{
	public struct CopyOutputDeviceInformationByIndexOptions
	{
		public uint DeviceIndex { get; set; }
	}
}
