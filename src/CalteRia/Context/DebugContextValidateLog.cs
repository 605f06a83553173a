/*
 * Validation log that writes each message to NLog at the matching severity. Each line is prefixed
 * with a summary of the source object and a file and line taken from a new stack trace. Clearing
 * and assert handling do nothing.
 */
using System.Diagnostics;
using NLog;

namespace CalteRia.Context
{
    public class DebugContextValidateLog : IContextValidateLog
    {
        static NLog.Logger _log = LogManager.GetCurrentClassLogger();

        public void ClearMessages()
        {
        }

        public void HandleAssert(bool condition, string message)
        {
        }

        public void AddMessage(ContextValidateLogSeverity severity, string message, object sourceObject, int? callLevel = null, string lineInfo = null)
        {
            StackTrace stackTrace = new StackTrace(true);

            // With no call level, frame 1 is used, which is the method that called AddMessage. The
            // output looks like "Warning: Crate(7) / Level.cs(40): text".
            string formattedMessage = string.Format("{0}: {1} / {2}: {3}", severity, ContextValidator.GetObjectSummary(sourceObject), ContextValidator.GetLineInfo(stackTrace, callLevel.GetValueOrDefault(1)), message);
            // Any other severity value logs nothing.
            switch (severity)
            {
                case ContextValidateLogSeverity.Info:
                    _log.Info(formattedMessage);
                    break;
                case ContextValidateLogSeverity.Warning:
                    _log.Warn(formattedMessage);
                    break;
                case ContextValidateLogSeverity.Error:
                    _log.Error(formattedMessage);
                    break;
            }
        }
    }
}
