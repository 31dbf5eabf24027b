// Stand-in for CefSharp's WPF browser control: a plain Control that keeps its address, title,
// handlers, request context, cookies and registered script objects, and raises its change events.
// It renders no page and runs no script; it counts as initialized once WPF has loaded it.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : Control, IWebBrowser, IDisposable
    {
        public static readonly DependencyProperty AddressProperty = DependencyProperty.Register(nameof(Address), typeof(string), typeof(ChromiumWebBrowser),
            new PropertyMetadata(null, (d, e) => ((ChromiumWebBrowser)d).OnAddressChanged((string)e.OldValue, (string)e.NewValue)));

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(ChromiumWebBrowser),
            new PropertyMetadata(null, (d, e) => ((ChromiumWebBrowser)d).TitleChanged?.Invoke(d, e)));

        public static readonly DependencyProperty IsBrowserInitializedProperty = DependencyProperty.Register(nameof(IsBrowserInitialized), typeof(bool), typeof(ChromiumWebBrowser),
            new PropertyMetadata(false, (d, e) => ((ChromiumWebBrowser)d).IsBrowserInitializedChanged?.Invoke(d, e)));

        /// <summary>
        /// One in-memory store per control, whatever RequestContext is set; in CefSharp, browsers
        /// sharing a request context share its cookies.
        /// </summary>
        private readonly ICookieManager cookieManager = new MemoryCookieManager();
        private readonly EmptyFrame frame = new EmptyFrame();

        public ChromiumWebBrowser()
        {
            Loaded += (sender, args) => SetValue(IsBrowserInitializedProperty, true);
        }

        public event DependencyPropertyChangedEventHandler TitleChanged;
        public event DependencyPropertyChangedEventHandler IsBrowserInitializedChanged;
        /// <summary>
        /// FrameLoadStart and FrameLoadEnd are never raised here, while CefSharp raises them for
        /// each frame it loads.
        /// </summary>
        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        public string Title => (string)GetValue(TitleProperty);
        public bool IsBrowserInitialized => (bool)GetValue(IsBrowserInitializedProperty);
        public IWebBrowser WebBrowser => this;
        public bool IsDisposed { get; private set; }
        public bool CanGoBack => false;
        public bool CanGoForward => false;

        public ILifeSpanHandler LifeSpanHandler { get; set; }
        public ILoadHandler LoadHandler { get; set; }
        public IRequestHandler RequestHandler { get; set; }
        public IDownloadHandler DownloadHandler { get; set; }
        public IDialogHandler DialogHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public RequestContext RequestContext { get; set; }
        public JavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();

        protected virtual void OnAddressChanged(string oldValue, string newValue)
        {
        }

        public void Load(string url)
        {
            // Only stores the address; CefSharp also navigates to it.
            Address = url;
        }

        public void Back()
        {
        }

        public void Forward()
        {
        }

        public void Reload(bool ignoreCache = false)
        {
        }

        public void ShowDevTools()
        {
        }

        public void ExecuteScriptAsync(string script)
        {
            frame.EvaluateScriptAsync(script);
        }

        public IBrowser GetBrowser()
        {
            return frame;
        }

        public Task<string> GetSourceAsync()
        {
            // Always empty; CefSharp returns the page's HTML.
            return Task.FromResult(string.Empty);
        }

        public ICookieManager GetCookieManager(object callback = null)
        {
            return cookieManager;
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
