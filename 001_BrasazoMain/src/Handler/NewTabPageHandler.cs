/*
 * Intercepts popups and new-window requests so that CEF never creates a separate browser window.
 * When a NewTab delegate was given, the target URL and this handler's session setting go to it, so
 * a new tab can open with the same session. Otherwise the current browser navigates to the URL.
 */
using CefSharp;
using CefSharp.Wpf;
using NLog;
using Brasazo.Core.Entity;
using Brasazo.Main.Script;
using System.Windows.Threading;

namespace Brasazo.Main.Handler
{
    class NewTabPageHandler : ILifeSpanHandler
    {
        public ScriptDelegateHelper.NewTabDelegate NewTab;
        private RequestSessionSetting sessionSetting = null;

        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public NewTabPageHandler(ScriptDelegateHelper.NewTabDelegate NewTab, RequestSessionSetting sessionSetting)
        {
            this.NewTab = NewTab;
            this.sessionSetting = sessionSetting;
        }

        /// <summary>
        /// Returning false lets the browser close normally.
        /// </summary>
        public bool DoClose(IWebBrowser browserControl, IBrowser browser)
        {
            return false;
        }

        public void OnAfterCreated(IWebBrowser browserControl, IBrowser browser)
        {
        }

        public void OnBeforeClose(IWebBrowser browserControl, IBrowser browser)
        {
        }

        public bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            log.Debug("OpenPageSelf, url={0}", targetUrl);
            newBrowser = null;
            // With no delegate, the popup URL replaces the current page, as in OpenPageSelf.
            if(NewTab == null)
            {
                ChromiumWebBrowser webBrowser = (ChromiumWebBrowser)browserControl;
                webBrowser.Load(targetUrl);
            }else
            {
                NewTab?.Invoke(targetUrl, sessionSetting);
            }
            
            // Returning true cancels CEF's own popup, and newBrowser stays null because no browser
            // is hosted here.
            return true;
        }
    }
}
