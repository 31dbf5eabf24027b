/*
 * Answers every file-chooser request from the page with the fixed path list given to the
 * constructor, so an upload input gets those files and no dialog is shown.
 */
using CefSharp;
using System.Collections.Generic;

namespace Brasazo.Main.Handler
{

    /// <summary>
    /// 文件上传回调
    /// </summary>
    public class DistributeFileDialogHandler : IDialogHandler
    {
        private List<string> filePathList = null;
        public DistributeFileDialogHandler(List<string> filePathList)
        {
            this.filePathList = filePathList;
        }

        public bool OnFileDialog(IWebBrowser chromiumWebBrowser, IBrowser browser, CefFileDialogMode mode, CefFileDialogFlags flags, string title, string defaultFilePath, List<string> acceptFilters, int selectedAcceptFilter, IFileDialogCallback callback)
        {
            // Keeps the page's selected filter index; returning true tells CefSharp the dialog is
            // handled.
            callback.Continue(selectedAcceptFilter,filePathList);
            return true;
        }
    }
}
