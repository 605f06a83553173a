// Stand-in for the FMOD core API types that the first commit's src/FMOD files and the engine's
// audio code name (RESULT, GUID, StringWrapper, FMOD.System, ...). No native FMOD library is used
// and no sound is made; see Studio.cs for the Studio system that keeps the audio state.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FMOD
{
	public enum RESULT
	{
		OK,
		ERR_FILE_BAD,
		ERR_FILE_NOTFOUND,
		ERR_INVALID_HANDLE,
		ERR_INVALID_PARAM,
		ERR_NOTREADY,
		ERR_EVENT_NOTFOUND
	}

	public enum OUTPUTTYPE
	{
		AUTODETECT,
		NOSOUND
	}

	[Flags]
	public enum INITFLAGS : uint
	{
		NORMAL = 0x00000000
	}

	public struct GUID
	{
		public int Data1;
		public int Data2;
		public int Data3;
		public int Data4;
	}

	/// <summary>A pointer to a null-terminated UTF-8 string, as FMOD hands strings out.</summary>
	public struct StringWrapper
	{
		IntPtr nativeUtf8Ptr;

		internal StringWrapper(IntPtr ptr)
		{
			nativeUtf8Ptr = ptr;
		}

		public static implicit operator string(StringWrapper wrapper)
		{
			return wrapper.nativeUtf8Ptr == IntPtr.Zero ? "" : Marshal.PtrToStringUTF8(wrapper.nativeUtf8Ptr);
		}

		/// <summary>Strings live as long as the process, as the bank data they come from would.</summary>
		internal static StringWrapper Intern(string value)
		{
			lock (_interned)
			{
				if (!_interned.TryGetValue(value, out IntPtr ptr))
				{
					ptr = Marshal.StringToCoTaskMemUTF8(value);
					_interned[value] = ptr;
				}
				return new StringWrapper(ptr);
			}
		}

		static readonly Dictionary<string, IntPtr> _interned = new Dictionary<string, IntPtr>();
	}

	public delegate RESULT FILE_OPEN_CALLBACK(IntPtr name, ref uint filesize, ref IntPtr handle, IntPtr userdata);
	public delegate RESULT FILE_CLOSE_CALLBACK(IntPtr handle, IntPtr userdata);
	public delegate RESULT FILE_READ_CALLBACK(IntPtr handle, IntPtr buffer, uint sizebytes, ref uint bytesread, IntPtr userdata);
	public delegate RESULT FILE_SEEK_CALLBACK(IntPtr handle, uint pos, IntPtr userdata);

	/// <summary>Maps the IntPtr handles that FMOD structs carry to the objects behind them.</summary>
	internal static class Handles
	{
		static readonly Dictionary<IntPtr, object> _objects = new Dictionary<IntPtr, object>();
		static long _next;

		public static IntPtr Add(object obj)
		{
			lock (_objects)
			{
				IntPtr handle = new IntPtr(++_next);
				_objects[handle] = obj;
				return handle;
			}
		}

		public static T Get<T>(IntPtr handle) where T : class
		{
			lock (_objects)
			{
				return _objects.TryGetValue(handle, out object obj) ? obj as T : null;
			}
		}
	}

	/// <summary>The core system: only its output type is set by the engine.</summary>
	public struct System
	{
		internal class State
		{
			public OUTPUTTYPE Output = OUTPUTTYPE.AUTODETECT;
		}

		public IntPtr handle;

		public System(IntPtr ptr)
		{
			handle = ptr;
		}

		public RESULT setOutput(OUTPUTTYPE output)
		{
			State state = Handles.Get<State>(handle);
			if (state == null)
				return RESULT.ERR_INVALID_HANDLE;
			state.Output = output;
			return RESULT.OK;
		}
	}
}
