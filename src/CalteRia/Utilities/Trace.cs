/*
 * Trace output hooks whose calls, arguments included, are removed from any build where TRACE is
 * undefined.
 */
using System.Diagnostics;

namespace CalteRia.Utilities
{
    public static class Trace
	{
        [Conditional("TRACE")]
        public static void WriteLine(string message)
		{
            WriteLine(message, null);
        }

        [Conditional("TRACE")]
        public static void WriteLine(string message, params object[] param)
		{
		}
	}
}
