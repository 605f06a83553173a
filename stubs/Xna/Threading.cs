// Stand-in for the XNA build's public Microsoft.Xna.Framework.Threading (MonoGame's class of that
// name is internal). MonoGame already hands graphics work from loading threads to the UI thread
// itself, so naming a thread's kind only records it for that thread.
using System;

namespace Microsoft.Xna.Framework
{
	public static class Threading
	{
		public enum Type
		{
			Loading,
			Other
		}

		[ThreadStatic]
		static Type _currentThreadType;

		public static void SetThreadType(Type type)
		{
			_currentThreadType = type;
		}
	}
}
