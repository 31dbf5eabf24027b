using Brasazo.Main.Properties;
using System;
using System.IO;

namespace Brasazo.Core.Util
{
    /// <summary>
    /// Addresses of the program's server, and the cache folders of the browsers' request contexts.
    /// </summary>
    public class GarmetiaUtil
    {
        private static readonly string CacheRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BrasazoApp", "cache");

        /// <summary>
        /// The server address from the settings (the local one in DevMode) followed by path.
        /// </summary>
        public static string url(string path)
        {
            string serverUrl = Settings.Default.DevMode ? Settings.Default.GarmetiaServiceUrlLocal : Settings.Default.GarmetiaServiceUrl;
            return serverUrl + path;
        }

        /// <summary>
        /// The host name of an absolute URL; empty for anything else.
        /// </summary>
        public static string getDomain(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) ? uri.Host : "";
        }

        /// <summary>
        /// The cache of one web account of a user, so each account keeps its own login state.
        /// </summary>
        public static string cachePath(string userId, string webAccountId)
        {
            return Path.Combine(CacheRoot, userId, webAccountId);
        }

        /// <summary>
        /// A folder not used before, so that jobs share no login state.
        /// </summary>
        public static string newCachePath()
        {
            return Path.Combine(CacheRoot, "temp", Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// The user's own cache, also where files for upload are downloaded.
        /// </summary>
        public static string defaultUserCachePath(string userId)
        {
            return Path.Combine(CacheRoot, userId, "default");
        }
    }
}
