/*
 * Debug-only failure reporting; calls, including argument evaluation, compile away wherever DEBUG
 * is undefined.
 */
using System.Diagnostics;

namespace CalteRia.Utilities
{
    public static class Fail
	{
        [Conditional("DEBUG")]
        public static void Throw(string message)
		{
            Throw(message, null);
        }

        [Conditional("DEBUG")]
        public static void Throw(string message, params object[] param)
		{
		}

	}
}
