/*
 * Adds a token header to outgoing requests whose domain matches the session setting, leaves other
 * requests untouched, and then continues with the default processing.
 */
using CefSharp;
using CefSharp.Handler;
using Brasazo.Core.Entity;
using Brasazo.Core.Util;
using System;
using System.Collections.Specialized;

namespace Brasazo.Main.Handler
{
    public class MyAuthResourceRequestHandler : ResourceRequestHandler
    {

        /// <summary>
        /// Null when built with the parameterless constructor, and then no header is ever added.
        /// </summary>
        private RequestSessionSetting sessionSetting = null;


        public MyAuthResourceRequestHandler()
        {
            
        }

        public MyAuthResourceRequestHandler(RequestSessionSetting sessionSetting)
        {
            this.sessionSetting = sessionSetting;
        }

        protected override CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback) {

            string url = request.Url;

            // Needs a non-empty Token, and GarmetiaUtil.getDomain of the URL must equal Domain
            // ignoring case, so EXAMPLE.com matches example.com.
            if (sessionSetting != null && !String.IsNullOrEmpty(sessionSetting.Token) 
                && String.Equals(GarmetiaUtil.getDomain(url), sessionSetting.Domain, StringComparison.OrdinalIgnoreCase))
            {
                NameValueCollection headers = request.Headers;
                headers["token"] = sessionSetting.Token;
                // The edited collection is written back through the Headers setter so the change
                // reaches the request.
                request.Headers = headers;
            }

            return base.OnBeforeResourceLoad(chromiumWebBrowser, browser, frame, request, callback);
        }
    }
}
