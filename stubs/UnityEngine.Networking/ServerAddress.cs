// Stand-in for the Unity engine's networking: the setting that points every server address the game names at this
// machine. Rule: the address is the environment variable GAME_SERVER (host:port, default 127.0.0.1:8642); every
// http/https URL the game requests (WWW, UnityWebRequest) has its scheme, host and port replaced by
// http://<GAME_SERVER>, its path and query kept, so no run or test calls the hosts or fixed IPs named in src/.
// The stand-in server stubs/Server listens there. URLs of other schemes are left as they are (and fail).
namespace UnityEngine.Networking
{
    public static class ServerAddress
    {
        public const string Setting = "GAME_SERVER";
        public const string Default = "127.0.0.1:8642";

        /// <summary>
        /// host:port of the game's servers on this machine
        /// </summary>
        public static string Current
        {
            get
            {
                var address = System.Environment.GetEnvironmentVariable(Setting);
                return string.IsNullOrEmpty(address) ? Default : address.Trim();
            }
        }

        /// <summary>
        /// http(s)://any.host:port/path?query -> http://GAME_SERVER/path?query
        /// </summary>
        public static string Redirect(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }

            var trimmed = url.Trim();
            int schemeEnd = trimmed.IndexOf("://", System.StringComparison.Ordinal);
            if (schemeEnd < 0)
            {
                return url;
            }

            var scheme = trimmed.Substring(0, schemeEnd).ToLowerInvariant();
            if (scheme != "http" && scheme != "https")
            {
                return url;
            }

            int rest = trimmed.IndexOfAny(new[] { '/', '?', '#' }, schemeEnd + 3);
            var pathAndQuery = rest < 0 ? "/" : trimmed.Substring(rest);
            if (pathAndQuery[0] != '/')
            {
                pathAndQuery = "/" + pathAndQuery;
            }
            return "http://" + Current + pathAndQuery;
        }
    }
}
