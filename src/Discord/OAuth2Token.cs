/*
 * An access token, its scopes and its expiry, passed by value.
 */
namespace Discord
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    public struct OAuth2Token
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string AccessToken;

        /// <summary>
        /// Scopes use a larger 1024-character inline buffer than the token's 128.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)] public string Scopes;

        public long Expires;
    }
}
