/*
 * Declares the native EOS_Auth_Login entry point for iOS, which reports its completion through the
 * delegate passed in.
 */
using Epic.OnlineServices.Auth;
using Epic.OnlineServices.Platform;
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices
{
	public static class IOSBindings
	{
		/// <summary>
		/// Options are passed by reference, and clientData is passed through as a raw pointer.
		/// </summary>
		[DllImport(Config.LibraryName, EntryPoint = "EOS_Auth_Login")]
		unsafe internal static extern void EOS_Auth_Login(IntPtr handle, ref IOSLoginOptionsInternal options, IntPtr clientData, OnLoginCallbackInternal completionDelegate);
    }
}
