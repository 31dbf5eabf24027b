/*
 * Hosts two Chromium browsers in one WPF tab: a main browser for the tab's page, and a toolbox
 * browser in a side column that is either 300 wide or collapsed. InitAccountMain wires the main
 * browser's handlers and registers a "mainFrame" script object. It also restores saved cookies
 * once the browser is initialized and tracks the main-frame URL. InitTool wires the toolbox, whose
 * "toolbox" script callbacks call back into this control to close itself, read page info or get
 * the current URL. The static toolboxState is shared by every tab, so each toggle first re-reads
 * it from this tab's column width, and UI changes go through Dispatcher.BeginInvoke.
 */
using CefSharp;
using Newtonsoft.Json;
using Brasazo.Core.Entity;
using Brasazo.Core.Util;
using Brasazo.Main.Delegate;
using Brasazo.Main.Handler;
using Brasazo.Main.Script;
using System;
using System.Windows;
using System.Windows.Controls;
using Brasazo.Main.Properties;
using Newtonsoft.Json.Linq;
using static Brasazo.Main.Script.ScriptDelegateHelper;

namespace Brasazo.Main.View
{
    /// <summary>
    /// UcBrowserWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UcBrowserWindow : UserControl
    {
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        public long TabNo { get; set; }

        /// <summary>
        /// Starts at the toolbox index page; SwitchToolbox(channel, url) replaces it, and the
        /// parameterless SwitchToolbox loads it only into a hidden, not yet initialized toolbox.
        /// </summary>
        private string toolboxUrl = GarmetiaUtil.url("/toolbox/index");
        /// <summary>
        /// Static, so it carries the last toolbox state from one tab to the next; the constructor
        /// uses it to open a new tab's toolbox column.
        /// </summary>
        public static bool toolboxState = false;           //工具箱开闭状态

        /// <summary>
        /// These delegates must be assigned before InitAccountMain and InitTool run: those methods
        /// copy the current values into the script managers, so later assignments do not reach
        /// them.
        /// </summary>
        public MainBrowserTitleChangeDelegate _MainTabTitleSetting;
        public MainBrowserUrlChangeDelegate _MainTabUrlSetting;
        public NewTabDelegate _NewTab;
        public UpdateLoginUserInfoDelegate _UpdateLoginUserInfo;
        public AddWebAccountHandlerDelegate _AddWebAccountHandler;
        public StartOpenAccountDelegate _StartOpenAccount;
        private WebAccountLoginDto accountInfo;
        private RequestSessionSetting sessionSetting;

        /// <summary>
        /// Set to the initial URL, then replaced on each main-frame load start; GetMainUrl returns
        /// it.
        /// </summary>
        private string addressUrl;
        /// <summary>
        /// Starts at 0 and is compared with the incoming channel in SwitchToolbox to choose between
        /// toggling and opening.
        /// </summary>
        private int toolboxChannel;          //工具箱channel
        private Window parentWindow;

        public UcBrowserWindow()
        {

        }


        public UcBrowserWindow(string initUrl, RequestSessionSetting requestSessionSetting)
        {
            InitializeComponent();
            addressUrl = initUrl;
            sessionSetting = requestSessionSetting;
            // A tab created while toolboxState is true starts with the toolbox column at 300 and
            // the splitter visible; otherwise both are hidden.
            this.toolColumn.Width = toolboxState ? new GridLength(300) : new GridLength(0);
            this.toolboxSplitter.Visibility = toolboxState ? Visibility.Visible : Visibility.Collapsed;
        }


        /// <summary>
        /// 初始化主页面
        /// </summary>
        public void InitAccountMain(string initUrl)
        {
            this.addressUrl = initUrl;
            // Session cookies and preferences are not persisted, and the cache path comes from
            // this tab's session setting, so tabs with different CachePath values keep separate
            // stores.
            RequestContextSettings rcs = new RequestContextSettings()
            {
                PersistSessionCookies = false,   //是否保留cookie
                PersistUserPreferences = false,
                CachePath = this.sessionSetting.CachePath,
            };

            // Popups go through NewTab, which chooses the session setting from the target URL.
            this.mainBrowser.LifeSpanHandler = new NewTabPageHandler(NewTab, this.sessionSetting);
            this.mainBrowser.LoadHandler = new MyLoadHandler();
            this.mainBrowser.RequestHandler = new MyMainRequestHandler(this.sessionSetting);
            this.mainBrowser.DownloadHandler = new MyDownLoadFileHandler();
            // With CamelCaseJavascriptNames off, scripts see the .NET member names unchanged.
            BindingOptions bindingOptions = new BindingOptions { CamelCaseJavascriptNames = false };
            var scriptCallbackManager = new ScriptCallbackManager(this.mainBrowser, NewTab, this._UpdateLoginUserInfo);
            scriptCallbackManager._AddWebAccountHandler = this._AddWebAccountHandler;
            scriptCallbackManager._StartOpenAccount = this._StartOpenAccount;
            // Registered as async, so page scripts calling mainFrame methods receive promises.
            this.mainBrowser.JavascriptObjectRepository.Register("mainFrame", scriptCallbackManager, isAsync: true, bindingOptions);
            // Each title change reports both the title and the browser's current address; only the
            // title delegate is null-checked, so _MainTabUrlSetting must be set before the first
            // title change.
            this.mainBrowser.TitleChanged += delegate (object o, DependencyPropertyChangedEventArgs args)
             {
                 this.Dispatcher.BeginInvoke(new Action(() =>
                 {
                     string value = args.NewValue.ToString();
                     _MainTabTitleSetting?.Invoke(value);
                     this._MainTabUrlSetting(this.mainBrowser.WebBrowser.Address);
                 }), null);
             };
            this.mainBrowser.IsBrowserInitializedChanged += (object sender, DependencyPropertyChangedEventArgs args) =>
            {
                // Cookies are restored once, against the initUrl argument, and only when the
                // session setting holds non-empty cookie data.
                if (this.mainBrowser.IsBrowserInitialized && !String.IsNullOrEmpty(this.sessionSetting.CookieData))
                {
                    this.ResumeCookie(this.mainBrowser.GetCookieManager(null), initUrl, this.sessionSetting.CookieData);
                }
            };
            this.mainBrowser.FrameLoadStart += delegate (object s, FrameLoadStartEventArgs ex)
            {
                log.Debug("FrameLoadStart； url={0}", ex.Url);
                // Only main-frame loads update addressUrl; iframe loads are logged and ignored.
                if (ex.Frame.IsMain)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.addressUrl = ex.Url;
                    }), null);
                }
            };
            this.mainBrowser.FrameLoadEnd += delegate (object s, FrameLoadEndEventArgs ex)
            {
                log.Debug("FrameLoadEnd； url={0}", ex.Url);
            };

            // Assigned before Address below; CefSharp accepts a RequestContext only before the
            // browser is created.
            this.mainBrowser.RequestContext = new RequestContext(rcs);




            // The context menu handler receives both the parent window and this tab.
            var handler = new MenuHandler();
            handler.mainWindow = this.parentWindow;
            handler.tabWindow = this;
            this.mainBrowser.MenuHandler = handler;
            this.mainBrowser.Address = this.addressUrl;


            // Reloads the toolbox only if it is already initialized; otherwise nothing happens
            // here.
            this.RefreshToolbox();

        }

        /// <summary>
        /// 初始化工具箱
        /// </summary>
        public void InitTool()
        {
            //返回一个新的缓存实例，使用指定CachePath的缓存目录必须是全局唯一的。 
            RequestContextSettings rcs = new RequestContextSettings()
            {
                PersistSessionCookies = false,   //是否保留cookie
                PersistUserPreferences = false,
                CachePath = RequestSessionSetting.GarmetiaUserSetting.CachePath,
            };



            this.toolBrowser.LifeSpanHandler = new OpenPageSelf();
            this.toolBrowser.LoadHandler = new MyLoadHandler();
            this.toolBrowser.RequestHandler = new MyMainRequestHandler(RequestSessionSetting.GarmetiaUserSetting);
            BindingOptions bindingOptions = new BindingOptions { CamelCaseJavascriptNames = false };

            // The toolbox callbacks bind _NewTab as it is now, plus this tab's CloseToolbox,
            // GetWebsiteInfo and GetMainUrl.
            var toolscript = new ToolboxScriptCallbackManager(this.toolBrowser, new ToolboxActions() { _NewTab = this._NewTab,
                _CloseToolbox = this.CloseToolbox, _GetWebsiteInfo = this.GetWebsiteInfo, _GetMainUrl = this.GetMainUrl });
            toolscript._AddWebAccountHandler = this._AddWebAccountHandler;
            toolscript._StartOpenAccount = this._StartOpenAccount;
            this.toolBrowser.JavascriptObjectRepository.Register("toolbox", toolscript, isAsync: true, bindingOptions);
            this.toolBrowser.FrameLoadStart += delegate (object s, FrameLoadStartEventArgs ex)
            {
                log.Debug("FrameLoadStart； url={0}", ex.Url);
                if (ex.Frame.IsMain)
                {
                    // The dispatched action is empty; only the log line has an effect.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                    }), null);
                }
            };

            var handler = new ToolboxMenuHandler();
            handler.mainWindow = parentWindow;
            handler.tabWindow = this;
            this.toolBrowser.MenuHandler = handler;
            // Always loads the toolbox index here, whatever toolboxUrl holds.
            this.toolBrowser.Address = GarmetiaUtil.url("/toolbox/index");
        }

        /// <summary>
        /// 刷新工具箱信息（登录时需调用）
        /// </summary>
        public void RefreshToolbox()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (this.toolBrowser.IsBrowserInitialized)
                {
                    // Passing false does not ignore the cache, so cached resources may be reused.
                    this.toolBrowser.Reload(false);
                }

            }), null);

        }





        /// <summary>
        /// 切换工具箱状态
        /// </summary>
        /// <param name="channel">平台：TAOBAO,TMALL,alibaba/1688,JD,OWN_FORMAL,OWN_FORMAL,AMAZON,EBAY,SHOPIFY,YAHOO,Walmart等</param>
        /// <param name="url">页面路径</param>
        public void SwitchToolbox(int channel, string url)
        {
            // Stored at once, before the queued UI work runs.
            this.toolboxUrl = url;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Re-read from this tab's column, because another tab may have changed the shared
                // static value.
                toolboxState = this.toolColumn.Width.Value > 0;   //以本标签页的工具箱为准
                var currToolChannel = this.toolboxChannel;       //当前工具频道
                this.toolboxChannel = channel;

                // Example: if the channel was 3 and 3 is passed while the toolbox is closed, the
                // URL loads and the width goes 0 to 300; passing 3 again closes it, 300 to 0,
                // without loading.
                if (this.toolboxChannel == currToolChannel)       //频道相同，直接开关工具箱
                {
                    if (!toolboxState)
                    {
                        this.toolBrowser.Address = toolboxUrl;
                    }

                    this.toolColumn.Width = new GridLength(toolboxState ? 0 : 300);
                    this.toolboxSplitter.Visibility = toolboxState ? Visibility.Collapsed : Visibility.Visible;
                    toolboxState = !toolboxState;
                }
                else         //频道不同，直接打开
                {
                    // On a new channel the URL always loads and the toolbox ends up open; this
                    // branch never closes it.
                    this.toolBrowser.Address = toolboxUrl;
                    if (!toolboxState)
                    {
                        this.toolColumn.Width = new GridLength(300);
                        this.toolboxSplitter.Visibility = Visibility.Visible;
                    }

                    toolboxState = true;
                }

            }), null);
        }

        /// <summary>
        /// 切换工具箱状态
        /// </summary>
        public void SwitchToolbox()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                toolboxState = this.toolColumn.Width.Value > 0;   //以本标签页的工具箱为准
                // Loads toolboxUrl only when opening a toolbox that was never initialized; an
                // initialized toolbox keeps its current page.
                if (!toolboxState && !this.toolBrowser.IsBrowserInitialized)
                {
                    this.toolBrowser.Address = toolboxUrl;
                }

                this.toolColumn.Width = new GridLength(toolboxState ? 0 : 300);
                this.toolboxSplitter.Visibility = toolboxState ? Visibility.Collapsed : Visibility.Visible;
                toolboxState = !toolboxState;

            }), null);
        }





        /// <summary>
        /// 关闭工具箱
        /// </summary>
        public void CloseToolbox()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.toolColumn.Width = new GridLength(0);
                // Hidden here rather than Collapsed, so the splitter keeps its layout space.
                this.toolboxSplitter.Visibility = Visibility.Hidden;
                toolboxState = false;

            }), null);
        }

        /// <summary>
        /// 获取网址信息
        /// </summary>
        public JObject GetWebsiteInfo(string paramData)
        {
            // The script reads the title, page URL and the meta description and keywords, matching
            // names case-insensitively; when several meta tags match, the last one wins.
            string jsStr = @"
(function () {
    var keywords = '';
    var description = '';
    document.head.querySelectorAll('meta').forEach(function(elem){        
        if (elem.name && elem.name.toLowerCase() == 'description'){
            description = elem.content;
        }
        else if (elem.name && elem.name.toLowerCase() == 'keywords'){
            keywords = elem.content;
        }
    });
    var result = {title:document.title, mainUrl:location.href, metaKeywords:keywords, metaDescription: description};
    return JSON.stringify(result);
})();
";
            var task = this.mainBrowser.GetBrowser().MainFrame.EvaluateScriptAsync(jsStr);
            // Blocks the calling thread until the script finishes in the page.
            task.Wait();
            var returnObj = new JObject();


            // A failed script or page error gives an empty object with none of the keys below.
            if (task.IsFaulted || !task.Result.Success)
            {
                return new JObject();
            }

            JObject obj = JsonConvert.DeserializeObject<JObject>(task.Result.Result as String);
            // avatar and website are always empty strings; the page title becomes name.
            returnObj["avatar"] = "";
            returnObj["name"] = (String)obj["title"];
            returnObj["mainUrl"] = (String)obj["mainUrl"];
            returnObj["website"] = "";
            returnObj["metaKeywords"] = (String)obj["metaKeywords"];
            returnObj["metaDescription"] = (String)obj["metaDescription"];
            return returnObj;
        }

        public void Load(string url)
        {
            // addressUrl changes later, when the main frame's load start fires.
            this.mainBrowser.Address = url;
        }
        /// <summary>
        /// 前进
        /// </summary>
        public void Forward()
        {
            // Does nothing when there is no forward history; Back below behaves the same way.
            if (this.mainBrowser.CanGoForward)
            {
                this.mainBrowser.Forward();
            }
        }

        /// <summary>
        /// 后退
        /// </summary>
        public void Back()
        {
            if (this.mainBrowser.CanGoBack)
            {
                this.mainBrowser.Back();
            }
        }
        /// <summary>
        /// 刷新
        /// </summary>
        public void Reload()
        {
            this.mainBrowser.Reload();
        }



        /// <summary>
        /// 获取当前网页标题
        /// </summary>
        public String GetMainTitle()
        {
            return this.mainBrowser.Title;
        }


        /// <summary>
        /// 获取当前网页url
        /// </summary>
        public String GetMainUrl()
        {
            // Returns the URL from the last main-frame load start, or the initial URL before any
            // load.
            return this.addressUrl;
        }

        private void UcBrowserWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        public void Dispose()
        {
            // Queued on the dispatcher; the IsDisposed checks make repeated calls harmless.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!this.mainBrowser.IsDisposed)
                {
                    this.mainBrowser.Dispose();
                }
                if (!this.toolBrowser.IsDisposed)
                {
                    this.toolBrowser.Dispose();
                }
            }), null);
        }


 

        private void ResumeCookie(ICookieManager cookieManager, string url, string cookieData)
        {
            // cookieData is a JSON array of objects. Domain, Path, Name and Value must be present,
            // or ToString on the missing token throws.
            var array = JsonConvert.DeserializeObject<JArray>(cookieData);
            foreach (var item in array)
            {
                var cookie = new Cookie()
                {
                    Domain = item["Domain"].ToString(),
                    Path = item["Path"].ToString(),
                    Name = item["Name"].ToString(),
                    Value = UnicodeToString(item["Value"].ToString()),
                    HttpOnly = item["HttpOnly"] != null && "true".Equals(item["HttpOnly"].ToString()),
                    Secure = item["Secure"] != null && "true".Equals(item["Secure"].ToString()),

                };
                // Creation, LastAccess and Expires are parsed with DateTime.Parse under the
                // current culture; absent or blank values keep their defaults.
                if (item["Creation"] != null && !string.IsNullOrWhiteSpace(item["Creation"].ToString()))
                {
                    cookie.Creation = DateTime.Parse(item["Creation"].ToString());
                }
                if (item["LastAccess"] != null && !string.IsNullOrWhiteSpace(item["LastAccess"].ToString()))
                {
                    cookie.LastAccess = DateTime.Parse(item["LastAccess"].ToString());
                }
                if (item["Expires"] != null && !string.IsNullOrWhiteSpace(item["Expires"].ToString()))
                {
                    cookie.Expires = DateTime.Parse(item["Expires"].ToString());
                }
                // Each cookie is set for url and awaited before the next, so cookies are written
                // in array order.
                cookieManager.SetCookieAsync(url, cookie).Wait();

            }

        }
        /// <summary>
        /// 打开新标签页
        /// </summary>
        private void NewTab(string url, RequestSessionSetting requestSessionSetting)
        {
            // DevMode chooses between the local and the regular service URL as the base.
            string garmetiaServerUrl = Settings.Default.DevMode ? Settings.Default.GarmetiaServiceUrlLocal : Settings.Default.GarmetiaServiceUrl;
            // Any URL not starting with "http" (https included) is treated as relative: "a/b"
            // becomes base + "/a/b".
            if (!url.StartsWith("http"))
            {
                url = garmetiaServerUrl + "/" + url;
            }
            // Service URLs open with the shared GarmetiaUserSetting session; all other URLs open
            // with this tab's session.
            if (url.StartsWith(garmetiaServerUrl))
            {
                this._NewTab(url, RequestSessionSetting.GarmetiaUserSetting);
            }
            else
            {
                this._NewTab(url, this.sessionSetting);
            }
        }
        public static string UnicodeToString(string srcText)
        {
            try
            {
                // Only a value made wholly of \uXXXX groups is decoded; any other passes through.
                if (!System.Text.RegularExpressions.Regex.IsMatch(srcText, @"^(\\u[0-9a-fA-F]{4})*$"))
                {
                    return srcText;
                }
                var dst = "";
                var src = srcText;
                var len = src.Length / 6;
                for (var i = 0; i <= len - 1; i++)
                {
                    // Substring(2) drops the leading backslash and u, leaving four hex digits.
                    var chr = src.Substring(0, 6).Substring(2);
                    src = src.Substring(6);
                    var bytes = new byte[2];
                    bytes[1] = byte.Parse(chr.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    bytes[0] = byte.Parse(chr.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                    dst += System.Text.Encoding.Unicode.GetString(bytes);
                }
                return dst;
            }
            catch (Exception)
            {
                // Any parse failure returns the input unchanged.
                return srcText;
            }
        }


    }


}
