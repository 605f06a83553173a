/*
 * Carries only the caller's client data for a device-change event and reports no result code.
 */
#pragma warning disable 1591

namespace Epic.OnlineServices.RTCAudio
{
	public struct AudioDevicesChangedCallbackInfo : ICallbackInfo
	{
		public object ClientData { get; set; }

		public object GetClientData()
		{
			return ClientData;
		}

		public Result? GetResultCode()
		{
			return null;
		}
	}
}
