using System.Diagnostics;
using NLog;

namespace CalteRia.Profiler
{
    /// <summary>Times a stretch of work (a context load) and logs how long it took.</summary>
    public class TimeProfiler
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();
        private static TimeProfiler _singleton;
        public static TimeProfiler Singleton => _singleton ?? (_singleton = new TimeProfiler());

        private readonly Stopwatch _watch = new Stopwatch();

        /// <summary>The length of the last stretch timed.</summary>
        public double LastMilliseconds { get; private set; }

        public void Start()
        {
            _watch.Restart();
        }

        public void Stop()
        {
            _watch.Stop();
            LastMilliseconds = _watch.Elapsed.TotalMilliseconds;
            _log.Info("Timed {0:0.0} ms", LastMilliseconds);
        }
    }
}
