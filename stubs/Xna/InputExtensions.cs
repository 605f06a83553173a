// Stand-in for two input extensions of the XNA build that MonoGame lacks:
// Keyboard.GetKeyFromScancodeEXT and GamePad.GetGUIDEXT.
using System;
using SDL2;

namespace Microsoft.Xna.Framework.Input
{
	public static class InputExtensions
	{
		extension(Keyboard)
		{
			/// <summary>MonoGame's Keys already follow the keyboard layout, so the key maps to itself.</summary>
			public static Keys GetKeyFromScancodeEXT(Keys key)
			{
				return key;
			}
		}

		extension(GamePad)
		{
			/// <summary>
			/// The pad's vendor and product ids as 8 hex digits, each id little-endian (a Sony
			/// 054C:05C4 pad gives "4c05c405"), or "" when no pad sits at that index.
			/// </summary>
			public static string GetGUIDEXT<T>(T index) where T : struct, Enum
			{
				int device = Convert.ToInt32(index);
				if (device < 0 || device >= SDL.SDL_NumJoysticks())
					return "";

				ushort vendor = SDL.SDL_JoystickGetDeviceVendor(device);
				ushort product = SDL.SDL_JoystickGetDeviceProduct(device);
				return $"{vendor & 0xFF:x2}{vendor >> 8:x2}{product & 0xFF:x2}{product >> 8:x2}";
			}
		}
	}
}
