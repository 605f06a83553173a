/*
 * Collects validation messages with severity and source object, also accepts assert conditions,
 * and can be cleared.
 */
namespace CalteRia.Context
{
	public interface IContextValidateLog
	{
		void ClearMessages();
		void HandleAssert(bool condition, string message);
		void AddMessage(
			ContextValidateLogSeverity severity, string message,
			object sourceObject, int? callLevel = null, string lineinfo = null
			);
	}
}
