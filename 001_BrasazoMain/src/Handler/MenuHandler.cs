/*
 * Replaces Chromium's native context menu with a WPF ContextMenu built on the browser control's
 * dispatcher thread. OnBeforeContextMenu stores the control that the menu's commands later act on,
 * RunContextMenu builds and opens the menu, and OnContextMenuDismissed detaches it. Back, Forward
 * and Reload call the control directly, Copy and Paste run a script in the main frame, and the
 * toolbox items call into tabWindow, which must be set before a menu opens.
 */
using CefSharp;
using CefSharp.Wpf;
using Brasazo.Core.Async;
using Brasazo.Core.Entity;
using Brasazo.Main.View;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace Brasazo.Main.Handler
{
    public class MenuHandler : IContextMenuHandler
    {

        public System.Windows.Window mainWindow { get; set; }
        /// <summary>
        /// The visibility of its toolbox splitter decides which toolbox item is added. It is read
        /// without a null check.
        /// </summary>
        public UcBrowserWindow tabWindow { get; set; }

        /// <summary>
        /// Set by OnBeforeContextMenu and OnContextMenuDismissed, so the command methods act on
        /// whichever browser last raised a menu event.
        /// </summary>
        private IWebBrowser browser;

        void IContextMenuHandler.OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
            this.browser = browserControl;
        }

        bool IContextMenuHandler.OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
        {
            // Returning true marks every command as handled, so Chromium runs none of its built-in
            // commands.
            return true;
        }

        void IContextMenuHandler.OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame)
        {
            this.browser = browserControl;

            ChromiumWebBrowser chromiumWebBrowser = ((ChromiumWebBrowser)browserControl);

            // CEF raises this callback off the WPF UI thread, so ContextMenu is cleared through
            // the control's Dispatcher once CEF reports the menu dismissed.
            chromiumWebBrowser.Dispatcher.Invoke(
                () =>
                {
                    chromiumWebBrowser.ContextMenu = null;
                });
        }

        bool IContextMenuHandler.RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
        {
            ChromiumWebBrowser chromiumWebBrowser = (ChromiumWebBrowser)browserControl;

            // WPF elements must be built on the control's UI thread. Invoke blocks until the menu
            // is set, and returning true tells CEF this handler shows the menu and will answer
            // through the callback.
            chromiumWebBrowser.Dispatcher.Invoke(
                () =>
                {
                    ContextMenu menu = new ContextMenu
                    {
                        IsOpen = true
                    };

                    // Declared null first so the lambda can unsubscribe itself. Closing the menu
                    // cancels the CEF callback unless it is already disposed, which ends CEF's
                    // pending menu request.
                    RoutedEventHandler handler = null;
                    handler = (s, e) =>
                    {
                        menu.Closed -= handler;
                        if (!callback.IsDisposed)
                        {
                            callback.Cancel();
                        }

                    };

                    menu.Closed += handler;

                    // Back and Forward are enabled only when the control's history allows that
                    // step.
                    menu.Items.Add(new MenuItem() { Header = "返回", Command = new CustomCommand(this.Back), IsEnabled = chromiumWebBrowser.CanGoBack });
                    menu.Items.Add(new MenuItem() { Header = "前进", Command = new CustomCommand(this.Forward), IsEnabled = chromiumWebBrowser.CanGoForward });
                    menu.Items.Add(new MenuItem() { Header = "刷新", Command = new CustomCommand(this.Reload) });
                    menu.Items.Add(new MenuItem() { Header = "复制", Command = new CustomCommand(this.Copy) });
                    menu.Items.Add(new MenuItem() { Header = "粘贴", Command = new CustomCommand(this.Paste) });
                    menu.Items.Add(new MenuItem() { Header = "下载", Command = new CustomCommand(this.DownloadImages) });
                    menu.Items.Add(new MenuItem() { Header = "收藏内容", Command = new CustomCommand(this.SavePage) });

                    // A Collapsed splitter adds the open item, which calls SwitchToolbox, and a
                    // Visible one adds the close item; a Hidden splitter adds neither.
                    if (this.tabWindow.toolboxSplitter.Visibility == Visibility.Collapsed)
                    {
                        menu.Items.Add(new MenuItem() { Header = "打开工具栏(F4)", Command = new CustomCommand(this.OpenToolbox) });
                    } else if (this.tabWindow.toolboxSplitter.Visibility == Visibility.Visible)
                    {
                        menu.Items.Add(new MenuItem() { Header = "关闭工具栏(F4)", Command = new CustomCommand(this.CloseToolbox) });
                    }
                    chromiumWebBrowser.ContextMenu = menu;
                });
            return true;
        }

        private void Copy()
        {
            String script = @"
(function () {
    CefSharp.BindObjectAsync('mainFrame').then(function(){
        mainFrame.SendCopy();
    });
})();
";

            browser.GetBrowser().MainFrame.EvaluateScriptAsync(script, "about:blank", 1, null).Wait();
        }

        private void Paste()
        {
            String script = @"
(function () {
    CefSharp.BindObjectAsync('mainFrame').then(function(){
        mainFrame.SendPaste();
    });
})();
";

            browser.GetBrowser().MainFrame.EvaluateScriptAsync(script, "about:blank", 1, null).Wait();
        }

        private void SavePage()
        {
        }

        private void CollectUrl()
        {

        }

        private void CollectWebsite()
        {

        }

        private void Reload()
        {
            // browser is null until a menu event has occurred, and in that case nothing happens.
            if (browser != null)
            {
                browser.Reload();
            }
        }

        private void Forward()
        {
            if (browser != null && browser.CanGoForward)
            {
                browser.Forward();
            }
        }

        private void Back()
        {
            if (browser != null && browser.CanGoBack)
            {
                browser.Back();
            }
        }

        private void DownloadImages()
        {
        }

        private void DownloadVideos()
        {
        }

        private void OpenToolbox()
        {
            tabWindow.SwitchToolbox();
        }

        private void CloseToolbox()
        {
            tabWindow.CloseToolbox();
        }

        
        private void MinWindow()
        {
            mainWindow.Dispatcher.Invoke(() =>
            {
                mainWindow.WindowState = System.Windows.WindowState.Minimized;
            });
        }

        private static IEnumerable<Tuple<string, CefMenuCommand>> GetMenuItems(IMenuModel model)
        {
            List<Tuple<string, CefMenuCommand>> items = new List<Tuple<string, CefMenuCommand>>();
            for (int i = 0; i < model.Count; i++)
            {
                var label = model.GetLabelAt(i);
                var commandId = model.GetCommandIdAt(i);

                items.Add(new Tuple<string, CefMenuCommand>(label, commandId));
            }

            return items;
        }


    }
}
