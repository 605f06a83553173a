namespace CalteRia.GameObject
{
	/// <summary>
	/// Objects that implement ICameraBlockWaveObject can be blocked by a
	/// wave, within the ICameraBlockTrigger interface. It's also able to
	/// determine whether it's in active territory when it's inactive.
	/// </summary>
	public interface ICameraBlockWaveObject : IGameObject
	{
		/// <summary>
		/// Both members are read-only, so other objects can check them without changing the object.
		/// </summary>
		bool CanBlockCameraWhenInactive { get; }
		bool IsBlockingWaveCompletion { get; }
	}
}
