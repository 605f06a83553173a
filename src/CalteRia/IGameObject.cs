/*
 * Anything that can hand back its GameObject2d.
 */
namespace CalteRia
{
	public interface IGameObject
	{
		GameObject2d GameObject
		{
			get;
		}
	}
}
