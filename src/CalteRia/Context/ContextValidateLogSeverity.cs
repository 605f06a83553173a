/*
 * Three severities for validation log messages; Info is zero, the default.
 */
namespace CalteRia.Context
{
	public enum ContextValidateLogSeverity
	{
		Info,
		Warning,
		Error
	}
}
