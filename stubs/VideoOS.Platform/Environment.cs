// Stand-in for the VMS SDK environment (not the real SDK). The "management server" is a site
// folder: http://localhost means the folder named by VIDEOOS_SITE, a file: address that folder.
using System;
using System.IO;
using System.Net;

namespace VideoOS.Platform.SDK
{
    public static class Environment
    {
        internal static Uri ServerUri;

        public static void Initialize()
        {
        }

        public static void AddServer(Uri uri, NetworkCredential credential, bool masterOnly)
        {
            ServerUri = uri;
        }

        /// <summary>Throws as an unreachable server would when the site folder does not exist.</summary>
        public static void Login(Uri uri, bool masterOnly)
        {
            string folder = uri.IsFile ? uri.LocalPath : uri.IsLoopback ? System.Environment.GetEnvironmentVariable("VIDEOOS_SITE") : null;
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                throw new WebException("Unable to connect to the management server at " + uri, WebExceptionStatus.ConnectFailure);
            Configuration.Instance.Load(folder);
        }

        public static void RemoveAllServers()
        {
            Configuration.Instance.Load(null);
        }
    }
}

namespace VideoOS.Platform.SDK.Media
{
    public static class Environment
    {
        public static void Initialize()
        {
        }
    }
}
