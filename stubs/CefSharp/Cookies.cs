// Stand-in for CefSharp: request contexts and a cookie manager that keeps its cookies in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CefSharp
{
    public class Cookie
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Domain { get; set; }
        public string Path { get; set; }
        public bool Secure { get; set; }
        public bool HttpOnly { get; set; }
        public DateTime Creation { get; set; }
        public DateTime LastAccess { get; set; }
        public DateTime? Expires { get; set; }
    }

    public interface ICookieManager
    {
        Task<bool> SetCookieAsync(string url, Cookie cookie);
        Task<List<Cookie>> VisitAllCookiesAsync();
    }

    internal class MemoryCookieManager : ICookieManager
    {
        private readonly List<Cookie> cookies = new List<Cookie>();

        /// <summary>
        /// Ignores url and always reports success; CefSharp checks the cookie against url and
        /// returns false when it cannot be set.
        /// </summary>
        public Task<bool> SetCookieAsync(string url, Cookie cookie)
        {
            lock (cookies)
            {
                cookies.RemoveAll(c => c.Name == cookie.Name && c.Domain == cookie.Domain && c.Path == cookie.Path);
                cookies.Add(cookie);
            }
            return Task.FromResult(true);
        }

        public Task<List<Cookie>> VisitAllCookiesAsync()
        {
            lock (cookies)
            {
                // Expired cookies are listed too, which Chromium would have dropped.
                return Task.FromResult(cookies.ToList());
            }
        }
    }

    public class RequestContextSettings
    {
        public bool PersistSessionCookies { get; set; }
        public bool PersistUserPreferences { get; set; }
        public string CachePath { get; set; }
    }

    public class RequestContext : IDisposable
    {
        public RequestContext(RequestContextSettings settings)
        {
            Settings = settings;
        }

        public RequestContextSettings Settings { get; }

        public void Dispose()
        {
        }
    }
}
