/*
 * Severity levels; Error is one and the rest follow implicitly, so Debug is four.
 */
namespace Discord
{
    public enum LogLevel
    {
        Error = 1,
        Warn,
        Info,
        Debug,
    }
}
