/*
 * Declares the native EOS_Initialize entry point for Android, which takes its initialization
 * options by reference.
 */
using Epic.OnlineServices.Platform;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices
{
	public static class AndroidBindings
	{
		[DllImport(Config.LibraryName, EntryPoint = "EOS_Initialize")]
        unsafe internal static extern Result EOS_Initialize(ref AndroidInitializeOptionsInternal options);
	}
}
