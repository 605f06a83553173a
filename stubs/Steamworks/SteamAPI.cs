// Stand-in for the Steamworks.NET API (namespace Steamworks): the members the engine calls. It
// answers as a running Steam client with one local user. Results of asynchronous calls
// (SteamAPICall_t) and callbacks are queued and handed out by SteamAPI.RunCallbacks, as the real
// client does. Leaderboards are kept in memory as the calls set them. The cloud files and the
// achievements are kept on disk as the client keeps them, in a folder of the stand-in's own under the
// user's data folder (SteamStandIn/<app id>), read back at Init and written as they change. Every
// ownership question answers "not owned" unless a test's own call grants it.
using System;
using System.Collections.Generic;
using System.IO;

namespace Steamworks
{
	public static class SteamAPI
	{
		static readonly object _lock = new object();
		static readonly Queue<KeyValuePair<SteamAPICall_t, object>> _pendingResults = new Queue<KeyValuePair<SteamAPICall_t, object>>();
		static readonly Queue<object> _pendingCallbacks = new Queue<object>();
		static readonly Dictionary<SteamAPICall_t, ICallResultTarget> _waiting = new Dictionary<SteamAPICall_t, ICallResultTarget>();
		static readonly List<ICallbackTarget> _listeners = new List<ICallbackTarget>();
		static ulong _nextCall;

		/// <summary>The folder of the app's cloud files and achievements, under the user's data folder.</summary>
		internal static string DataFolder { get; private set; }

		/// <summary>Starts as a client does: with the cloud files and achievements it kept on disk.</summary>
		public static bool Init()
		{
			DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "SteamStandIn", SteamUtils.GetAppID().m_AppId.ToString());
			SteamRemoteStorage.Load();
			SteamUserStats.LoadAchievements();
			return true;
		}

		public static void Shutdown()
		{
		}

		public static bool IsSteamRunning()
		{
			return true;
		}

		/// <summary>Hands every finished call result to its CallResult and every callback to its listeners.</summary>
		public static void RunCallbacks()
		{
			while (true)
			{
				KeyValuePair<SteamAPICall_t, object> result;
				ICallResultTarget target = null;
				lock (_lock)
				{
					if (_pendingResults.Count == 0)
						break;
					result = _pendingResults.Dequeue();
					if (_waiting.TryGetValue(result.Key, out target))
						_waiting.Remove(result.Key);
				}
				target?.Deliver(result.Value);
			}

			while (true)
			{
				object callback;
				ICallbackTarget[] listeners;
				lock (_lock)
				{
					if (_pendingCallbacks.Count == 0)
						break;
					callback = _pendingCallbacks.Dequeue();
					listeners = _listeners.ToArray();
				}
				foreach (ICallbackTarget listener in listeners)
					listener.Deliver(callback);
			}
		}

		internal static SteamAPICall_t Complete(object result)
		{
			return Complete(call => result);
		}

		/// <summary>Queues the result that makeResult builds for the new call's handle.</summary>
		internal static SteamAPICall_t Complete(Func<SteamAPICall_t, object> makeResult)
		{
			lock (_lock)
			{
				var call = new SteamAPICall_t(++_nextCall);
				_pendingResults.Enqueue(new KeyValuePair<SteamAPICall_t, object>(call, makeResult(call)));
				return call;
			}
		}

		internal static void Post(object callback)
		{
			lock (_lock)
			{
				_pendingCallbacks.Enqueue(callback);
			}
		}

		internal static void Wait(SteamAPICall_t call, ICallResultTarget target)
		{
			lock (_lock)
			{
				_waiting[call] = target;
			}
		}

		internal static void Listen(ICallbackTarget target, bool listen)
		{
			lock (_lock)
			{
				if (listen)
					_listeners.Add(target);
				else
					_listeners.Remove(target);
			}
		}
	}

	internal interface ICallResultTarget
	{
		void Deliver(object result);
	}

	internal interface ICallbackTarget
	{
		void Deliver(object callback);
	}

	public sealed class CallResult<T> : ICallResultTarget
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);

		APIDispatchDelegate _handler;

		public static CallResult<T> Create(APIDispatchDelegate func = null)
		{
			return new CallResult<T> { _handler = func };
		}

		public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
		{
			if (func != null)
				_handler = func;
			SteamAPI.Wait(hAPICall, this);
		}

		void ICallResultTarget.Deliver(object result)
		{
			_handler?.Invoke((T)result, false);
		}
	}

	public sealed class Callback<T> : ICallbackTarget
	{
		public delegate void DispatchDelegate(T param);

		DispatchDelegate _handler;

		public static Callback<T> Create(DispatchDelegate func)
		{
			var callback = new Callback<T> { _handler = func };
			SteamAPI.Listen(callback, true);
			return callback;
		}

		public void Unregister()
		{
			SteamAPI.Listen(this, false);
		}

		void ICallbackTarget.Deliver(object callback)
		{
			if (callback is T value)
				_handler(value);
		}
	}
}
