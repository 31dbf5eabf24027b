/*
 * Sends each download to the current user's Downloads folder under the server-suggested file name,
 * and still shows the save dialog so the user can change the path.
 */
using CefSharp;
using System;
using System.Security.Principal;

namespace Brasazo.Main.Handler
{
    public class MyDownLoadFileHandler : IDownloadHandler
    {

        public void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, CefSharp.DownloadItem downloadItem, IBeforeDownloadCallback callback)
        {
            if (!callback.IsDisposed)
            {
                // The IsDisposed check skips callbacks that are already gone, and using disposes
                // the callback after Continue.
                using (callback)
                {
                    string username = Environment.UserName;
                    string downloadPath = "C:\\Users\\"+ username  + "\\Downloads\\" + downloadItem.SuggestedFileName;
                    callback.Continue(downloadPath, showDialog: true);
                }
            }
        }

        public void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback)
        {
            downloadItem.IsCancelled = false;
        }

    }
}
