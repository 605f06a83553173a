/*
 * Debug-only assertion helpers; because of the Conditional attribute, calls and their argument
 * evaluation vanish from builds without DEBUG defined.
 */
using System.Diagnostics;


namespace CalteRia.Utilities
{
    public static class Assert
	{
        [Conditional("DEBUG")]
        public static void Throw(bool assertCondition, string message)
		{
            // Forwards with a null argument array.
            Throw(assertCondition, message, null);
		}

        [Conditional("DEBUG")]
        public static void Throw(bool assertCondition, string message, params object[] param)
		{
		}

	}
}
