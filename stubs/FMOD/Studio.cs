// Stand-in for the FMOD Studio API (System, Bank, Bus, EventDescription, EventInstance) that the
// engine's audio code calls. It makes no sound: it keeps the state the engine reads back (loaded
// banks, instances, playback state, timeline position, volume, pause, parameters, user data, bus
// volumes) and fires the event callbacks from update(), as FMOD does.
//
// An FMOD bank file is binary data that only the native library reads. This stand-in reads a
// bank file as plain text instead, one declaration a line ('#' starts a comment):
//   parameter <name> <minimum> <maximum> <default>   global before the first event, else the event's
//   event <path> <length in ms> <oneshot|loop>
//   marker <name> <position in ms>                   a timeline marker of the last event
// A bus path "bus:/" holds every event; "bus:/X" holds the events under "event:/X".
using global::System;
using global::System.Collections.Generic;
using global::System.Diagnostics;
using global::System.Globalization;
using global::System.IO;
using global::System.Linq;
using global::System.Runtime.InteropServices;

namespace FMOD.Studio
{
	[Flags]
	public enum EVENT_CALLBACK_TYPE : uint
	{
		CREATED = 0x00000001,
		DESTROYED = 0x00000002,
		STARTING = 0x00000004,
		STARTED = 0x00000008,
		RESTARTED = 0x00000010,
		STOPPED = 0x00000020,
		START_FAILED = 0x00000040,
		TIMELINE_MARKER = 0x00000800,
		ALL = 0xFFFFFFFF
	}

	internal class EventData
	{
		public string Path;
		public int LengthMs;
		public bool OneShot;
		public List<PARAMETER_DESCRIPTION> Parameters = new List<PARAMETER_DESCRIPTION>();
		public List<KeyValuePair<string, int>> Markers = new List<KeyValuePair<string, int>>();
		public IntPtr Handle;
		public SystemData System;
	}

	internal class InstanceData
	{
		public EventData Event;
		public IntPtr Handle;
		public PLAYBACK_STATE State = PLAYBACK_STATE.STOPPED;
		public bool StopCallbackPending;
		public double PositionMs;
		public float Volume = 1f;
		public bool Paused;
		public IntPtr UserData;
		public EVENT_CALLBACK Callback;
		public EVENT_CALLBACK_TYPE CallbackMask;
		public Dictionary<PARAMETER_ID, float> Parameters = new Dictionary<PARAMETER_ID, float>();
	}

	internal class SystemData
	{
		public bool Initialized;
		public IntPtr CoreSystem;
		public List<PARAMETER_DESCRIPTION> GlobalParameters = new List<PARAMETER_DESCRIPTION>();
		public Dictionary<PARAMETER_ID, float> GlobalValues = new Dictionary<PARAMETER_ID, float>();
		public List<InstanceData> Instances = new List<InstanceData>();
		public Dictionary<string, IntPtr> Buses = new Dictionary<string, IntPtr>(StringComparer.OrdinalIgnoreCase);
		public Stopwatch Clock = new Stopwatch();
		public uint NextParameterId;
	}

	internal class BankData
	{
		public List<EventData> Events = new List<EventData>();
	}

	internal class BusData
	{
		public SystemData System;
		public string Path;
		public float Volume = 1f;
	}

	public struct System
	{
		public IntPtr handle;

		public System(IntPtr ptr)
		{
			handle = ptr;
		}

		SystemData Data { get { return Handles.Get<SystemData>(handle); } }

		public static RESULT create(out System system)
		{
			var data = new SystemData();
			data.CoreSystem = Handles.Add(new FMOD.System.State());
			system = new System(Handles.Add(data));
			return RESULT.OK;
		}

		public RESULT getCoreSystem(out FMOD.System coreSystem)
		{
			SystemData data = Data;
			coreSystem = new FMOD.System(data == null ? IntPtr.Zero : data.CoreSystem);
			return data == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
		}

		public RESULT initialize(int maxChannels, INITFLAGS studioFlags, FMOD.INITFLAGS flags, IntPtr extraDriverData)
		{
			// maxChannels, the flags and extraDriverData are ignored here.
			SystemData data = Data;
			if (data == null)
				return RESULT.ERR_INVALID_HANDLE;
			data.Initialized = true;
			data.Clock.Start();
			return RESULT.OK;
		}

		public RESULT loadBankFile(string filename, LOAD_BANK_FLAGS flags, out Bank bank)
		{
			bank = new Bank();
			SystemData data = Data;
			if (data == null || !data.Initialized)
				return RESULT.ERR_NOTREADY;
			if (!File.Exists(filename))
				return RESULT.ERR_FILE_NOTFOUND;

			// Loading a file again adds its events and global parameters a second time, each with
			// new ids; FMOD refuses a bank that is already loaded with ERR_EVENT_ALREADY_LOADED.
			var bankData = new BankData();
			EventData current = null;
			foreach (string rawLine in File.ReadAllLines(filename))
			{
				string line = rawLine.Split('#')[0].Trim();
				if (line.Length == 0)
					continue;
				string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				try
				{
					switch (words[0])
					{
						case "event":
							current = new EventData { System = data, Path = words[1], LengthMs = int.Parse(words[2], CultureInfo.InvariantCulture), OneShot = words[3] == "oneshot" };
							current.Handle = Handles.Add(current);
							bankData.Events.Add(current);
							break;
						case "parameter":
							var description = new PARAMETER_DESCRIPTION
							{
								name = StringWrapper.Intern(words[1]),
								id = new PARAMETER_ID { data1 = ++data.NextParameterId },
								minimum = float.Parse(words[2], CultureInfo.InvariantCulture),
								maximum = float.Parse(words[3], CultureInfo.InvariantCulture),
								defaultvalue = float.Parse(words[4], CultureInfo.InvariantCulture),
							};
							if (current == null)
							{
								description.flags = PARAMETER_FLAGS.GLOBAL;
								data.GlobalParameters.Add(description);
								data.GlobalValues[description.id] = description.defaultvalue;
							}
							else
							{
								current.Parameters.Add(description);
							}
							break;
						case "marker":
							current.Markers.Add(new KeyValuePair<string, int>(words[1], int.Parse(words[2], CultureInfo.InvariantCulture)));
							break;
						default:
							return RESULT.ERR_FILE_BAD;
					}
				}
				catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException || ex is NullReferenceException)
				{
					return RESULT.ERR_FILE_BAD;
				}
			}

			bank = new Bank(Handles.Add(bankData));
			return RESULT.OK;
		}

		public RESULT getParameterDescriptionCount(out int count)
		{
			SystemData data = Data;
			count = data == null ? 0 : data.GlobalParameters.Count;
			return data == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
		}

		public RESULT getParameterDescriptionList(out PARAMETER_DESCRIPTION[] array)
		{
			SystemData data = Data;
			array = data == null ? new PARAMETER_DESCRIPTION[0] : data.GlobalParameters.ToArray();
			return data == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
		}

		public RESULT setParameterByID(PARAMETER_ID id, float value, bool ignoreseekspeed = false)
		{
			SystemData data = Data;
			if (data == null)
				return RESULT.ERR_INVALID_HANDLE;
			if (!data.GlobalValues.ContainsKey(id))
				return RESULT.ERR_INVALID_PARAM;
			PARAMETER_DESCRIPTION description = data.GlobalParameters.First(p => p.id.Equals(id));
			data.GlobalValues[id] = Math.Clamp(value, description.minimum, description.maximum);
			return RESULT.OK;
		}

		public RESULT getParameterByID(PARAMETER_ID id, out float value)
		{
			SystemData data = Data;
			value = 0;
			if (data == null)
				return RESULT.ERR_INVALID_HANDLE;
			return data.GlobalValues.TryGetValue(id, out value) ? RESULT.OK : RESULT.ERR_INVALID_PARAM;
		}

		public RESULT getBus(string path, out Bus bus)
		{
			bus = new Bus();
			SystemData data = Data;
			if (data == null)
				return RESULT.ERR_INVALID_HANDLE;
			if (!path.StartsWith("bus:/", StringComparison.OrdinalIgnoreCase))
				return RESULT.ERR_EVENT_NOTFOUND;
			// Any path under bus:/ gives a bus, made on first request; FMOD returns
			// ERR_EVENT_NOTFOUND for a bus no loaded bank holds.
			if (!data.Buses.TryGetValue(path, out IntPtr handle))
			{
				handle = Handles.Add(new BusData { System = data, Path = path });
				data.Buses[path] = handle;
			}
			bus = new Bus(handle);
			return RESULT.OK;
		}

		/// <summary>Advances every playing instance by the real time since the last update and fires its callbacks.</summary>
		public RESULT update()
		{
			SystemData data = Data;
			if (data == null || !data.Initialized)
				return RESULT.ERR_NOTREADY;

			double elapsedMs = data.Clock.Elapsed.TotalMilliseconds;
			data.Clock.Restart();

			foreach (InstanceData instance in data.Instances.ToArray())
			{
				if (instance.State == PLAYBACK_STATE.STOPPING)
				{
					instance.State = PLAYBACK_STATE.STOPPED;
					instance.StopCallbackPending = true;
				}
				else if (instance.State == PLAYBACK_STATE.PLAYING && !instance.Paused)
				{
					Advance(instance, elapsedMs);
				}

				if (instance.StopCallbackPending)
				{
					instance.StopCallbackPending = false;
					Fire(instance, EVENT_CALLBACK_TYPE.STOPPED, IntPtr.Zero);
				}
			}
			return RESULT.OK;
		}

		static void Advance(InstanceData instance, double elapsedMs)
		{
			EventData ev = instance.Event;
			double from = instance.PositionMs;
			double to = from + elapsedMs;

			if (ev.LengthMs > 0 && to >= ev.LengthMs && !ev.OneShot)
			{
				FireMarkers(instance, from, ev.LengthMs);
				from = 0;
				to %= ev.LengthMs;
			}
			else if (ev.OneShot && to >= ev.LengthMs)
			{
				FireMarkers(instance, from, ev.LengthMs);
				instance.PositionMs = ev.LengthMs;
				instance.State = PLAYBACK_STATE.STOPPED;
				instance.StopCallbackPending = true;
				return;
			}

			FireMarkers(instance, from, to);
			instance.PositionMs = to;
		}

		static void FireMarkers(InstanceData instance, double fromMs, double toMs)
		{
			foreach (var marker in instance.Event.Markers)
			{
				if (marker.Value >= fromMs && marker.Value < toMs)
				{
					var properties = new TIMELINE_MARKER_PROPERTIES { name = StringWrapper.Intern(marker.Key), position = marker.Value };
					IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf<TIMELINE_MARKER_PROPERTIES>());
					try
					{
						Marshal.StructureToPtr(properties, ptr, false);
						Fire(instance, EVENT_CALLBACK_TYPE.TIMELINE_MARKER, ptr);
					}
					finally
					{
						Marshal.FreeHGlobal(ptr);
					}
				}
			}
		}

		static void Fire(InstanceData instance, EVENT_CALLBACK_TYPE type, IntPtr parameters)
		{
			if (instance.Callback != null && (instance.CallbackMask & type) != 0)
				instance.Callback(type, instance.Handle, parameters);
		}
	}

	public struct Bank
	{
		public IntPtr handle;

		public Bank(IntPtr ptr)
		{
			handle = ptr;
		}

		public RESULT getEventList(out EventDescription[] array)
		{
			BankData data = Handles.Get<BankData>(handle);
			array = data == null ? new EventDescription[0] : data.Events.Select(e => new EventDescription(e.Handle)).ToArray();
			return data == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
		}
	}

	public struct Bus
	{
		public IntPtr handle;

		public Bus(IntPtr ptr)
		{
			handle = ptr;
		}

		public RESULT setVolume(float volume)
		{
			BusData data = Handles.Get<BusData>(handle);
			if (data == null)
				return RESULT.ERR_INVALID_HANDLE;
			data.Volume = volume;
			return RESULT.OK;
		}

		public RESULT stopAllEvents(STOP_MODE mode)
		{
			BusData data = Handles.Get<BusData>(handle);
			if (data == null)
				return RESULT.ERR_INVALID_HANDLE;
			string prefix = "event:/" + data.Path.Substring("bus:/".Length);
			foreach (InstanceData instance in data.System.Instances)
			{
				if (instance.Event.Path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
					new EventInstance(instance.Handle).stop(mode);
			}
			return RESULT.OK;
		}
	}

	public struct EventDescription
	{
		public IntPtr handle;

		public EventDescription(IntPtr ptr)
		{
			handle = ptr;
		}

		EventData Data { get { return Handles.Get<EventData>(handle); } }

		RESULT Read<T>(Func<EventData, T> read, out T value)
		{
			EventData data = Data;
			value = data == null ? default : read(data);
			return data == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
		}

		public RESULT createInstance(out EventInstance instance)
		{
			EventData data = Data;
			instance = new EventInstance();
			if (data == null)
				return RESULT.ERR_INVALID_HANDLE;
			var instanceData = new InstanceData { Event = data };
			foreach (PARAMETER_DESCRIPTION parameter in data.Parameters)
				instanceData.Parameters[parameter.id] = parameter.defaultvalue;
			instanceData.Handle = Handles.Add(instanceData);
			data.System.Instances.Add(instanceData);
			instance = new EventInstance(instanceData.Handle);
			return RESULT.OK;
		}

		public RESULT getPath(out string path)
		{
			return Read(d => d.Path, out path);
		}

		public RESULT isOneshot(out bool oneshot)
		{
			return Read(d => d.OneShot, out oneshot);
		}

		public RESULT getParameterDescriptionCount(out int count)
		{
			return Read(d => d.Parameters.Count, out count);
		}

		public RESULT getParameterDescriptionByIndex(int index, out PARAMETER_DESCRIPTION parameter)
		{
			EventData data = Data;
			parameter = new PARAMETER_DESCRIPTION();
			if (data == null)
				return RESULT.ERR_INVALID_HANDLE;
			if (index < 0 || index >= data.Parameters.Count)
				return RESULT.ERR_INVALID_PARAM;
			parameter = data.Parameters[index];
			return RESULT.OK;
		}

		public RESULT getLength(out int length)
		{
			return Read(d => d.LengthMs, out length);
		}
	}

	public struct EventInstance
	{
		public IntPtr handle;

		public EventInstance(IntPtr ptr)
		{
			handle = ptr;
		}

		InstanceData Data { get { return Handles.Get<InstanceData>(handle); } }

		RESULT Read<T>(Func<InstanceData, T> read, out T value)
		{
			InstanceData data = Data;
			value = data == null ? default : read(data);
			return data == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
		}

		RESULT Change(Action<InstanceData> change)
		{
			InstanceData data = Data;
			if (data == null)
				return RESULT.ERR_INVALID_HANDLE;
			change(data);
			return RESULT.OK;
		}

		public RESULT start()
		{
			InstanceData data = Data;
			if (data == null)
				return RESULT.ERR_INVALID_HANDLE;
			// Fires no STARTING, STARTED or RESTARTED callback, even when restarting a playing
			// instance from zero; FMOD fires them.
			data.State = PLAYBACK_STATE.PLAYING;
			data.PositionMs = 0;
			return RESULT.OK;
		}

		public RESULT stop(STOP_MODE mode)
		{
			InstanceData data = Data;
			if (data == null)
				return RESULT.ERR_INVALID_HANDLE;
			if (data.State == PLAYBACK_STATE.STOPPED)
				return RESULT.OK;
			if (mode == STOP_MODE.ALLOWFADEOUT)
			{
				data.State = PLAYBACK_STATE.STOPPING;
			}
			else
			{
				data.State = PLAYBACK_STATE.STOPPED;
				data.StopCallbackPending = true;
			}
			return RESULT.OK;
		}

		public RESULT getPlaybackState(out PLAYBACK_STATE state)
		{
			return Read(d => d.State, out state);
		}

		public RESULT getVolume(out float volume)
		{
			return Read(d => d.Volume, out volume);
		}

		public RESULT setVolume(float volume)
		{
			return Change(d => d.Volume = volume);
		}

		public RESULT getPaused(out bool paused)
		{
			return Read(d => d.Paused, out paused);
		}

		public RESULT setPaused(bool paused)
		{
			return Change(d => d.Paused = paused);
		}

		public RESULT getTimelinePosition(out int position)
		{
			return Read(d => (int)d.PositionMs, out position);
		}

		public RESULT setUserData(IntPtr userdata)
		{
			return Change(d => d.UserData = userdata);
		}

		public RESULT getUserData(out IntPtr userdata)
		{
			return Read(d => d.UserData, out userdata);
		}

		public RESULT setCallback(EVENT_CALLBACK callback, EVENT_CALLBACK_TYPE callbackmask = EVENT_CALLBACK_TYPE.ALL)
		{
			InstanceData data = Data;
			if (data == null)
				return RESULT.ERR_INVALID_HANDLE;
			data.Callback = callback;
			data.CallbackMask = callbackmask;
			return RESULT.OK;
		}

		public RESULT setParameterByID(PARAMETER_ID id, float value, bool ignoreseekspeed = false)
		{
			InstanceData data = Data;
			if (data == null)
				return RESULT.ERR_INVALID_HANDLE;
			if (!data.Parameters.ContainsKey(id))
				return RESULT.ERR_INVALID_PARAM;
			PARAMETER_DESCRIPTION description = data.Event.Parameters.First(p => p.id.Equals(id));
			data.Parameters[id] = Math.Clamp(value, description.minimum, description.maximum);
			return RESULT.OK;
		}

		public RESULT getParameterByID(PARAMETER_ID id, out float value)
		{
			InstanceData data = Data;
			value = 0;
			if (data == null)
				return RESULT.ERR_INVALID_HANDLE;
			return data.Parameters.TryGetValue(id, out value) ? RESULT.OK : RESULT.ERR_INVALID_PARAM;
		}
	}
}
