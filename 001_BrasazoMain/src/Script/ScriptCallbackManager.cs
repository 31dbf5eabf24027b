/*
 * The "mainFrame" object of a browser tab, and the base of the job script managers. It keeps the
 * browser it serves and the host's delegates, gives the browser's cookies to a job's report in the
 * form that ResumeCookie reads back, and serves the copy and paste of the context menus.
 */
using CefSharp;
using CefSharp.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using static Brasazo.Main.Script.ScriptDelegateHelper;

namespace Brasazo.Main.Script
{
    public class ScriptCallbackManager
    {
        protected ChromiumWebBrowser webBrowser;
        protected NewTabDelegate _NewTab;
        protected UpdateLoginUserInfoDelegate _UpdateLoginUserInfo;
        public AddWebAccountHandlerDelegate _AddWebAccountHandler;
        public StartOpenAccountDelegate _StartOpenAccount;

        public ScriptCallbackManager(ChromiumWebBrowser webBrowser)
        {
            this.webBrowser = webBrowser;
        }

        public ScriptCallbackManager(ChromiumWebBrowser webBrowser, NewTabDelegate newTab, UpdateLoginUserInfoDelegate updateLoginUserInfo) : this(webBrowser)
        {
            this._NewTab = newTab;
            this._UpdateLoginUserInfo = updateLoginUserInfo;
        }

        /// <summary>
        /// The browser's cookies as a JSON array of Domain, Path, Name, Value, HttpOnly, Secure,
        /// Creation, LastAccess and Expires; each character of Value is written as a \uXXXX group.
        /// </summary>
        public string GetCookieData(ChromiumWebBrowser webBrowser)
        {
            JArray cookieArray = new JArray();
            foreach (Cookie cookie in webBrowser.GetCookieManager().VisitAllCookiesAsync().Result)
            {
                cookieArray.Add(new JObject()
                {
                    ["Domain"] = cookie.Domain,
                    ["Path"] = cookie.Path,
                    ["Name"] = cookie.Name,
                    ["Value"] = string.Concat(cookie.Value.Select(c => $"\\u{(int)c:x4}")),
                    ["HttpOnly"] = cookie.HttpOnly ? "true" : "false",
                    ["Secure"] = cookie.Secure ? "true" : "false",
                    ["Creation"] = cookie.Creation.ToString(),
                    ["LastAccess"] = cookie.LastAccess.ToString(),
                    ["Expires"] = cookie.Expires.HasValue ? cookie.Expires.Value.ToString() : "",
                });
            }
            return cookieArray.ToString(Formatting.None);
        }

        public void SendCopy()
        {
            webBrowser.GetBrowser().FocusedFrame.Copy();
        }

        public void SendPaste()
        {
            webBrowser.GetBrowser().FocusedFrame.Paste();
        }
    }
}
