/*
 * Camera block trigger that reports whether any of its waves contains a given object.
 */
namespace CalteRia.Gameplay
{
	public interface ICameraBlockTrigger : IGameObject
	{
		bool ContainsObjectInAnyWave(GameObject2d gameObject2D);
	}
}
