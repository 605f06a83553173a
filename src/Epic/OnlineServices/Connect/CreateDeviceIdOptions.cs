namespace Epic.OnlineServices.Connect
{
	/// <summary>
	/// Input parameters for the <see cref="ConnectInterface.CreateDeviceId" /> function.
	/// </summary>
	public struct CreateDeviceIdOptions
	{
		/// <summary>
		/// An optional string to indicate the model of the device being registered. This value will be added to the created account's metadata.
		/// </summary>
		/// <remarks>
		/// Recommended (but not required) to have a <see cref="Epic.OnlineServices.Utf8String" /> containing non-identifiable device model metadata for easier debugging.
		///
		/// Example: "PlayStation 5"
		/// </remarks>
		public Utf8String DeviceModel { get; set; }
	}
}
