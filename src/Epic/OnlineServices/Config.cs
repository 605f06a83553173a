using System.Runtime.InteropServices;

namespace Epic.OnlineServices
{
	/// <summary>
	/// Configuration options for FFI interop calls
	/// </summary>
	public static class Config
	{
		/// <summary>
		/// The dll containing the FFI functions that the P/Invoke layer calls into
		/// </summary>
		public const string LibraryName = "EOSSDK-Win64-Shipping.dll";
		/// <summary>
		/// Cdecl means the caller cleans up the stack after each call.
		/// </summary>
		public const CallingConvention LibraryCallingConvention = CallingConvention.Cdecl;
	}
}
