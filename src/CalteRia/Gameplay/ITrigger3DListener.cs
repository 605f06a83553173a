/*
 * Callback contract that receives a Trigger3D at setup and again when a GameObject2d activates it.
 */
using CalteRia.Serializer;

namespace CalteRia.Gameplay
{
	public interface ITrigger3DListener
	{
		#region Methods

		void OnTriggerSetup(Trigger3D trigger);

		void OnTriggered(Trigger3D trigger, GameObject2d activator);

		#endregion
	}
}
