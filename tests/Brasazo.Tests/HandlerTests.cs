/*
 * Drives the program's request, file dialog and download handlers by calling them with null
 * browser objects, the way the browser would. Small fakes record what the handlers hand back. The
 * request handler tests check that the auth resource handler adds a token header only when the
 * URL's host belongs to the session's domain, and that the signed-in token comes from GlobalConf,
 * which is shared static state. The dialog and download tests check what reaches each callback's
 * Continue and whether the callback is disposed.
 */
using Brasazo.Core.Conf;
using Brasazo.Core.Entity;
using Brasazo.Core.Util;
using Brasazo.Main.Handler;
using CefSharp;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Xunit;

namespace Brasazo.Tests
{
    public class HandlerTests
    {
        /// <summary>
        /// Headers starts as an empty collection, so a handler can add to it in place and TokenSent
        /// can read the header back from the same object.
        /// </summary>
        private class Request : IRequest
        {
            public string Url { get; set; }
            public NameValueCollection Headers { get; set; } = new NameValueCollection();
        }

        /// <summary>
        /// SelectedAcceptFilter starts at -1 and FilePaths at null, so a Continue call that never
        /// happens stays visible.
        /// </summary>
        private class FileDialogCallback : IFileDialogCallback
        {
            public List<string> FilePaths;
            public int SelectedAcceptFilter = -1;

            public void Continue(int selectedAcceptFilter, List<string> filePaths)
            {
                SelectedAcceptFilter = selectedAcceptFilter;
                FilePaths = filePaths;
            }
        }

        /// <summary>
        /// IsDisposed is settable so that a test can hand the handler a callback that is already
        /// disposed. Dispose sets it to true.
        /// </summary>
        private class DownloadCallback : IBeforeDownloadCallback
        {
            public bool IsDisposed { get; set; }
            public string DownloadPath;
            public bool ShowDialog;

            public void Continue(string downloadPath, bool showDialog)
            {
                DownloadPath = downloadPath;
                ShowDialog = showDialog;
            }

            public void Dispose()
            {
                IsDisposed = true;
            }
        }

        /// <summary>Runs a request through the handler as the browser does and returns its token header.</summary>
        private static string TokenSent(MyMainRequestHandler handler, string url)
        {
            bool disableDefaultHandling = false;
            var request = new Request() { Url = url };
            // Goes through IRequestHandler as the browser does. The arguments true and false mark
            // the request as a navigation and not a download.
            IResourceRequestHandler resourceHandler = ((IRequestHandler)handler).GetResourceRequestHandler(null, null, null, request, true, false, "", ref disableDefaultHandling);
            // Every case, including a missing token or a foreign host, must get the auth resource
            // handler and a Continue result. Whether the header is added is decided per request
            // inside that handler.
            Assert.IsType<MyAuthResourceRequestHandler>(resourceHandler);
            Assert.Equal(CefReturnValue.Continue, resourceHandler.OnBeforeResourceLoad(null, null, null, request, null));
            // NameValueCollection gives null for a missing key, which is what the cases that
            // expect no token compare against.
            return request.Headers["token"];
        }

        [Theory]
        [InlineData("https://SHOP.example.com/item/1", "tk", "shop.example.com", "tk")]
        [InlineData("https://other.example.com/", "tk", "shop.example.com", null)]
        [InlineData("https://shop.example.com/", null, "shop.example.com", null)]
        [InlineData("about:blank", "tk", "shop.example.com", null)]
        public void RequestHandler_AddsTheTokenOnlyForTheSessionsDomain(string url, string token, string domain, string expected)
        {
            Assert.Equal(expected, TokenSent(new MyMainRequestHandler(new RequestSessionSetting() { Token = token, Domain = domain }), url));
        }

        [Fact]
        public void RequestHandler_SendsTheSignedInTokenToTheProgramsServerOnly()
        {
            // With no session setting, the handler sends no token even to the program's own server
            // URL.
            Assert.Null(TokenSent(new MyMainRequestHandler(), GarmetiaUtil.url("/toolbox/index")));
            // The token is set only for this block and cleared in finally, so a failing assert
            // cannot leak it into other tests.
            GlobalConf.accountSetting.Token = "signed-in";
            try
            {
                Assert.Equal("signed-in", TokenSent(new MyMainRequestHandler(RequestSessionSetting.GarmetiaUserSetting), GarmetiaUtil.url("/toolbox/index")));
                // The same URL gets nothing under DefaultSetting, so the signed-in token goes out
                // only with GarmetiaUserSetting.
                Assert.Null(TokenSent(new MyMainRequestHandler(RequestSessionSetting.DefaultSetting), GarmetiaUtil.url("/toolbox/index")));
            }
            finally
            {
                GlobalConf.accountSetting.Token = null;
            }
        }

        [Fact]
        public void FileDialogHandler_AnswersWithThePreparedFiles()
        {
            var files = new List<string> { "/cache/a.jpg", "/cache/b.jpg" };
            var callback = new FileDialogCallback();
            // Returning true tells the browser the dialog is handled. The accept filter index 2
            // passes through unchanged, and Assert.Same checks that the prepared list itself, not
            // a copy, reaches Continue.
            bool handled = new DistributeFileDialogHandler(files).OnFileDialog(null, null, CefFileDialogMode.OpenMultiple, CefFileDialogFlags.None, "", "", new List<string>(), 2, callback);
            Assert.True(handled);
            Assert.Equal(2, callback.SelectedAcceptFilter);
            Assert.Same(files, callback.FilePaths);
        }

        [Fact]
        public void DownloadHandler_SendsTheFileToDownloads_WithTheDialogShown()
        {
            var callback = new DownloadCallback();
            new MyDownLoadFileHandler().OnBeforeDownload(null, null, new DownloadItem() { SuggestedFileName = "report.xlsx" }, callback);
            // The handler places the suggested name in the current user's Downloads folder, asks
            // for the save dialog, and then disposes the callback.
            Assert.Equal("C:\\Users\\" + Environment.UserName + "\\Downloads\\report.xlsx", callback.DownloadPath);
            Assert.True(callback.ShowDialog);
            Assert.True(callback.IsDisposed);

            var disposed = new DownloadCallback() { IsDisposed = true };
            new MyDownLoadFileHandler().OnBeforeDownload(null, null, new DownloadItem() { SuggestedFileName = "report.xlsx" }, disposed);
            // An already disposed callback must not get Continue, so DownloadPath stays null.
            Assert.Null(disposed.DownloadPath);
        }
    }
}
