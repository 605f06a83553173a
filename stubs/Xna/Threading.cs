// Stand-in for the XNA build's public Microsoft.Xna.Framework.Threading (MonoGame's class of that
// name is internal). The XNA build had to be told which threads load content; MonoGame hands the
// graphics work of any thread to the UI thread by itself, so there is nothing to set up here.
namespace Microsoft.Xna.Framework
{
	public static class Threading
	{
		public enum Type
		{
			Loading,
			Other
		}

		public static void SetThreadType(Type type)
		{
		}
	}
}
