/*
 * Routes each resource request of a browser to a new MyAuthResourceRequestHandler that shares the
 * session setting given here, so token headers are decided per request by domain.
 */
using CefSharp;
using CefSharp.Handler;
using Brasazo.Core.Entity;
using Brasazo.Core.Util;

namespace Brasazo.Main.Handler
{
    public class MyMainRequestHandler : RequestHandler
    {

        private RequestSessionSetting sessionSetting = null;


        public MyMainRequestHandler()
        {
            
        }


        public MyMainRequestHandler(RequestSessionSetting sessionSetting)
        {
            this.sessionSetting = sessionSetting;
        }

        protected override IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {
            // A null sessionSetting from the parameterless constructor is passed on, which gives
            // handlers that add no header.
            return new MyAuthResourceRequestHandler(sessionSetting);
        }
    }
}
