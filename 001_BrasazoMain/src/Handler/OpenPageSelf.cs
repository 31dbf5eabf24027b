/*
 * Keeps navigation in a single browser. Any popup or new-window request is logged at debug level,
 * cancelled, and its target URL is loaded into the browser that asked for it.
 */
using CefSharp;
using CefSharp.Wpf;
using NLog;

namespace Brasazo.Main.Handler
{
    class OpenPageSelf : ILifeSpanHandler
    {
        private static NLog.Logger log = LogManager.GetCurrentClassLogger();

        public bool DoClose(IWebBrowser browserControl, IBrowser browser)
        {
            // False lets CEF go ahead with the normal close.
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
            ChromiumWebBrowser webBrowser = (ChromiumWebBrowser)browserControl;
            webBrowser.Load(targetUrl);
            // True stops CEF from creating the popup, and newBrowser is null because no browser is
            // provided.
            return true; 
        }
    }
}
