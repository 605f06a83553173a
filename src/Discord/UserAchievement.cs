/*
 * Per-user achievement progress as a byte percentage, with the unlock time kept as text.
 */
namespace Discord
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    public struct UserAchievement
    {
        public long UserId;
        public long AchievementId;
        public byte PercentComplete;
        /// <summary>
        /// 64-character inline buffer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string UnlockedAt;
    }
}
