/*
 * Internal callback contract that receives a Trigger at setup and whenever a GameObject2d changes
 * it.
 */
using CalteRia.Serializer;

namespace CalteRia.Gameplay
{
	internal interface ITriggerListener
	{
		#region Methods

		void OnTriggerSetup(Trigger trigger);

		void OnTriggerChange(Trigger trigger, GameObject2d activator);

		#endregion
	}
}
