// Stand-in for the Discord GameSDK core (the Discord class, ActivityManager, Result,
// ResultException) beside the first commit's src/Discord types. There is no Discord client here:
// creation needs CreateFlags.NoRequireDiscord, and an activity update is kept in memory and
// answered on the next RunCallbacks.
using System;
using System.Collections.Generic;

namespace Discord
{
	public enum Result
	{
		Ok = 0,
		InternalError,
		NotRunning
	}

	public class ResultException : Exception
	{
		public readonly Result Result;

		public ResultException(Result result) : base(result.ToString())
		{
			Result = result;
		}
	}

	public class Discord : IDisposable
	{
		readonly Queue<Action> _pendingCallbacks = new Queue<Action>();
		readonly ActivityManager _activityManager;
		bool _disposed;

		public Discord(long clientId, ulong flags)
		{
			if ((flags & (ulong)CreateFlags.NoRequireDiscord) == 0)
				throw new ResultException(Result.NotRunning);
			_activityManager = new ActivityManager(_pendingCallbacks);
		}

		public ActivityManager GetActivityManager()
		{
			return _activityManager;
		}

		public void RunCallbacks()
		{
			if (_disposed)
				throw new ResultException(Result.InternalError);
			while (_pendingCallbacks.Count > 0)
				_pendingCallbacks.Dequeue()();
		}

		public void Dispose()
		{
			_disposed = true;
			_pendingCallbacks.Clear();
		}
	}

	public class ActivityManager
	{
		public delegate void UpdateActivityHandler(Result result);

		readonly Queue<Action> _pendingCallbacks;

		internal ActivityManager(Queue<Action> pendingCallbacks)
		{
			_pendingCallbacks = pendingCallbacks;
		}

		public Activity CurrentActivity { get; private set; }

		public void UpdateActivity(Activity activity, UpdateActivityHandler callback)
		{
			CurrentActivity = activity;
			_pendingCallbacks.Enqueue(() => callback(Result.Ok));
		}
	}
}
