namespace Epic.OnlineServices.KWS
{
	/// <summary>
	/// Managed form of one permission, filled in by PermissionStatusInternal.Get.
	/// </summary>
	public struct PermissionStatus
	{
		/// <summary>
		/// Name of Permission
		/// </summary>
		public Utf8String Name { get; set; }

		/// <summary>
		/// Status of this permission
		/// </summary>
		public KWSPermissionStatus Status { get; set; }
	}
}
