/*
 * Implements ILoadHandler with every callback empty, so loading-state changes, frame load start
 * and end, and load errors reach this handler and are ignored. Attaching it to a browser adds no
 * behaviour on page loads.
 */
using CefSharp;
using NLog;

namespace Brasazo.Main.Handler
{
    class MyLoadHandler : ILoadHandler
    {
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public void OnLoadingStateChange(IWebBrowser chromiumWebBrowser, LoadingStateChangedEventArgs loadingStateChangedArgs)
        {
        }

        public void OnFrameLoadStart(IWebBrowser chromiumWebBrowser, FrameLoadStartEventArgs frameLoadStartArgs)
        {
        }

        public void OnFrameLoadEnd(IWebBrowser chromiumWebBrowser, FrameLoadEndEventArgs frameLoadEndArgs)
        {
        }

        public void OnLoadError(IWebBrowser chromiumWebBrowser, LoadErrorEventArgs loadErrorArgs)
        {
        }
    }
}
