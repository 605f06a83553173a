/*
 * A Preload call plus a Preloaded flag for objects loaded ahead of use.
 */
namespace CalteRia
{
	public interface IPreloadable
	{
		bool Preloaded { get; }

		void Preload();
	}
}
