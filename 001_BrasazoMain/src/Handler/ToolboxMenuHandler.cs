/*
 * Replaces Chromium's native context menu with a WPF ContextMenu offering Back, Forward, Reload,
 * Copy and Paste. OnBeforeContextMenu records the browser control the commands later act on,
 * RunContextMenu builds and opens the menu on the control's dispatcher thread, and
 * OnContextMenuDismissed detaches it. Unlike MenuHandler, it adds no download, save or toolbox
 * items.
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

namespace Brasazo.Main.Handler
{
    public class ToolboxMenuHandler : IContextMenuHandler
    {
        public System.Windows.Window mainWindow { get; set; }
        public UcBrowserWindow tabWindow { get; set; }
        /// <summary>
        /// Holds the last control to raise OnBeforeContextMenu or OnContextMenuDismissed. Copy and
        /// Paste use it without a null check, so they rely on that order of calls.
        /// </summary>
        private IWebBrowser browser;

        void IContextMenuHandler.OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
            this.browser = browserControl;
        }

        bool IContextMenuHandler.OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
        {
            // True reports every command as handled, so Chromium runs none of its built-in
            // commands.
            return true;
        }

        void IContextMenuHandler.OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame)
        {
            this.browser = browserControl;
            ChromiumWebBrowser chromiumWebBrowser = (ChromiumWebBrowser)browserControl;
            // The callback arrives off the WPF UI thread, so ContextMenu is cleared through the
            // Dispatcher after CEF reports the menu is gone.
            chromiumWebBrowser.Dispatcher.Invoke(
               () =>
               {
                   chromiumWebBrowser.ContextMenu = null;
               });
        }

        bool IContextMenuHandler.RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
        {
            ChromiumWebBrowser chromiumWebBrowser = (ChromiumWebBrowser)browserControl;

            // Invoke blocks until the menu is built on the UI thread. Returning true below tells
            // CEF this handler displays the menu and will answer through the callback.
            chromiumWebBrowser.Dispatcher.Invoke(
               () =>
               {
                   ContextMenu menu = new ContextMenu
                   {
                       IsOpen = true
                   };
                   

                   // Declared null first so the lambda can unsubscribe itself. Closing the menu
                   // cancels the CEF callback while it is still live, which ends the pending
                   // native menu request.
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

            // As in Copy, but this calls SendPaste.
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
            // browser stays null until a menu event has occurred, and in that case Reload does
            // nothing.
            if (browser != null)
            {
                browser.Reload();
            }
        }

        private void Forward()
        {
            // The guards make Forward do nothing when there is no browser or no later history
            // entry; Back below works the same way.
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
