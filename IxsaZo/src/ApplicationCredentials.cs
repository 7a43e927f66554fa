/*
 * Exposes the current member session's identity and keys as static properties; each yields null
 * when there is no session or no member.
 */
using System.Net.Http;
using System.Net.Http.Headers;


namespace IxsaZo
{
    public static class ApplicationCredentials
    {
        public static long? MemberID => IxsaZoApplication.Instance.MemberSession?.Member?.Id;
        public static string SessionKey => IxsaZoApplication.Instance.MemberSession?.Key;
        public static string ApiKey => IxsaZoApplication.Instance.MemberSession?.Member?.ApiKey;
        public static string AudioToken => IxsaZoApplication.Instance.MemberSession?.AudioToken;
    }
}
