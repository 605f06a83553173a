namespace Microsoft.Xna.Framework.Utilities
{
	/// <summary>
	/// A generic interface for logging.
	/// Allows logging errors and info without hard-coding a specific logging
	/// library.
	/// </summary>
	public interface ILogger
	{
		/// <summary>
		/// Each call takes a format string plus its arguments, e.g. Info("{0} ms", 16).
		/// </summary>
		void Trace(string format, params object[] args);
		void Info(string format, params object[] args);
		void Debug(string format, params object[] args);
		void Warn(string format, params object[] args);
		void Error(string format, params object[] args);
	}
}
