// Stand-in for the SDL2-CS binding (namespace SDL2): the few SDL functions the engine calls, bound
// to the real libSDL2 that MonoGame DesktopGL already loads (its own binding is internal).
using System;
using System.Runtime.InteropServices;

namespace SDL2
{
	public static unsafe class SDL
	{
		static readonly IntPtr _library = LoadLibrary();

		static IntPtr LoadLibrary()
		{
			string[] names = OperatingSystem.IsWindows() ? new[] { "SDL2.dll" }
				: OperatingSystem.IsMacOS() ? new[] { "libSDL2-2.0.0.dylib", "libSDL2.dylib" }
				: new[] { "libSDL2-2.0.so.0", "libSDL2.so" };
			foreach (string name in names)
			{
				if (NativeLibrary.TryLoad(name, typeof(SDL).Assembly, null, out IntPtr handle))
					return handle;
			}
			throw new DllNotFoundException("libSDL2 could not be loaded (tried " + string.Join(", ", names) + ")");
		}

		static IntPtr Export(string name)
		{
			return NativeLibrary.GetExport(_library, name);
		}

		public static string SDL_GetPlatform()
		{
			return Marshal.PtrToStringUTF8(((delegate* unmanaged[Cdecl]<IntPtr>)Export("SDL_GetPlatform"))());
		}

		/// <summary>The window that has the mouse focus, or IntPtr.Zero when none of ours has it.</summary>
		public static IntPtr SDL_GetMouseFocus()
		{
			return ((delegate* unmanaged[Cdecl]<IntPtr>)Export("SDL_GetMouseFocus"))();
		}

		public static int SDL_NumJoysticks()
		{
			return ((delegate* unmanaged[Cdecl]<int>)Export("SDL_NumJoysticks"))();
		}

		public static ushort SDL_JoystickGetDeviceVendor(int deviceIndex)
		{
			return ((delegate* unmanaged[Cdecl]<int, ushort>)Export("SDL_JoystickGetDeviceVendor"))(deviceIndex);
		}

		public static ushort SDL_JoystickGetDeviceProduct(int deviceIndex)
		{
			return ((delegate* unmanaged[Cdecl]<int, ushort>)Export("SDL_JoystickGetDeviceProduct"))(deviceIndex);
		}
	}
}
