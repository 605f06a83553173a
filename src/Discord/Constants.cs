/*
 * Holds the native library name for the SDK's interop declarations.
 */
namespace Discord
{
    internal static class Constants
    {
        public const string DllName = "discord_game_sdk";
    }
}
