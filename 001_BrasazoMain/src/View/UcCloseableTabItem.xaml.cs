/*
 * Builds a tab whose header shows a shortened title and a close button. Closing disposes a hosted
 * UcBrowserWindow and removes the tab from its parent TabControl. Title changes from other threads
 * are marshalled through the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CefSharp;

namespace Brasazo.Main.View
{
    public partial class CloseableTabItem : TabItem
    {
        public CloseableTabItem() : this("New tab")
        {
        }

        public CloseableTabItem(string title) : this(title, SortWay.NotSort)
        {
        }

        public CloseableTabItem(string title, SortWay sortWay)
        {
            // Requires a "TabItemStyle" resource in the application resources; if it is absent,
            // the cast yields null and the default style is used.
            this.Style = Application.Current.Resources["TabItemStyle"] as Style;

            ctih = createCloseableTabItemHeader();

            ctih.Title = title;
            this.Header = ctih;
        }

        /// <summary>
        /// Can be called from any thread; the header is updated later on the UI thread.
        /// </summary>
        public void TabTitleSetting(string title)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ctih.Title = title;
            }));
        }

        private CloseableTabItemHeader createCloseableTabItemHeader()
        {
            CloseableTabItemHeader ctih = new CloseableTabItemHeader();
            ctih.btnClose.Click += new RoutedEventHandler(btnClose_Click);
            return ctih;
        }

        /// <summary>
        /// The tab closes only when no TabItemClosing handler is attached; with one attached, a
        /// click does nothing here.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            if (TabItemClosing != null)
            {
                return;
            }
            TabControl tc = (this.GetParentObject<TabControl>(this));
            int i = tc.SelectedIndex;

            // Disposes the hosted browser window before the tab is removed.
            if (this.Content is UcBrowserWindow)
            {
                (this.Content as UcBrowserWindow).Dispose();
            }

            // Selects the tab to the left; closing the first tab gives index -1, which in WPF
            // means no selection.
            tc.SelectedIndex = i - 1;
            this.GetParentObject<TabControl>(this).Items.Remove(this);
        }

        /// <summary>
        /// Walks up the visual tree and returns the nearest ancestor of type T, or null if there is
        /// none.
        /// </summary>
        public T GetParentObject<T>(DependencyObject obj) where T : FrameworkElement
        {
            DependencyObject parent = VisualTreeHelper.GetParent(obj);

            while (parent != null)
            {
                if (parent is T)
                {
                    return (T)parent;
                }
                parent = VisualTreeHelper.GetParent(parent);
            }
            return null;
        }

        private CloseableTabItemHeader ctih;
        public event RoutedEventHandler TabItemClosing;
        public delegate void CloseButtonDelegate(Object sender, RoutedEventArgs e);
    }

    public partial class CloseableTabItemHeader : UserControl
    {
        private string _title;

        public CloseableTabItemHeader()
        {
            InitializeComponent();
        }

        public CloseableTabItemHeader(string title)
        {
            InitializeComponent();
            this.Title = title;
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                this._title = value;

                // Whitespace or null titles are stored but leave the label and tooltip unchanged.
                // Longer titles show their first 10 characters, with the full text in the tooltip.
                string showTitle = value;
                if (!string.IsNullOrWhiteSpace(showTitle))
                {
                    this.lblTitle.ToolTip = this._title;
                    if (showTitle.Length > 10)
                    {
                        showTitle = showTitle.Substring(0, 10);
                    }
                    this.lblTitle.Text = showTitle;
                }

            }
        }
    }
}
