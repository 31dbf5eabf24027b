/*
 * Drives one browser through a queued publishing job and reports back through the
 * DistributeActions callbacks. The constructor reads the job's setting, routines, scripts and
 * saved cookies from JobInfo, and gives the browser its own request context. Once the browser is
 * initialized, the saved cookies are set against the job's initUrl. Each finished main-frame load
 * starts a three-second one-shot timer. The timer runs the actions of the first routine whose URL
 * pattern matches, one after another, with each step gated by a ManualResetEvent. Page scripts
 * release those gates through the "mainFrame" object, and a shared CancellationTokenSource stops
 * the loop on a new load, on submission or on error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using CefSharp;
using CefSharp.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using Brasazo.Core.Conf;
using Brasazo.Core.Distribute;
using Brasazo.Core.Service;
using Brasazo.Core.Util;
using Brasazo.Main.Handler;
using Brasazo.Main.Script;
using Brasazo.Main.Delegate;

namespace Brasazo.Main.View
{
    /// <summary>
    /// A ChromiumWebBrowser bound to one DistributeTask; it runs that task's scripted routine on
    /// each loaded page.
    /// </summary>
    public class DistributeChromiumWebBrowser : ChromiumWebBrowser
    {
        /// <summary>
        /// Sink for log lines, title updates, notifications and job commits; InitScriptManager also
        /// stores this browser's callbacks in it.
        /// </summary>
        private DistributeActions distributeActions;
        private static Logger log = LogManager.GetCurrentClassLogger();

        public DistributeChromiumWebBrowser() { }
        /// <summary>
        /// All four JobInfo fields are JSON held as strings; a missing setting or routines field
        /// makes deserialization fail here and the browser is not built.
        /// </summary>
        public DistributeChromiumWebBrowser(DistributeTask jobTask, DistributeActions distributeActions)
        {

            JobTask = jobTask;
            this.distributeActions = distributeActions;

            string jobSetting = (string)JobTask.JobInfo["setting"];
            string jobRoutines = (string)JobTask.JobInfo["routines"];
            string jobScriptText = (string)JobTask.JobInfo["script"];
            string cookieData = (string)JobTask.JobInfo["stoken"];

            // The setting is parsed here only to read initUrl, the URL the restored cookies are
            // set against.
            JObject jsonSetting = JsonConvert.DeserializeObject<JObject>(jobSetting);
            String url = (String)jsonSetting["initUrl"];


            // Session cookies and preferences are not persisted, and each browser gets a fresh
            // cache path, so jobs do not share login state.
            RequestContextSettings requestContextSettings = new RequestContextSettings();
            requestContextSettings.PersistSessionCookies = false;
            requestContextSettings.PersistUserPreferences = false;
            requestContextSettings.CachePath = GarmetiaUtil.newCachePath();
            RequestContext = new RequestContext(requestContextSettings);
            LifeSpanHandler = new NewTabPageHandler(null, null);
            LoadHandler = new MyLoadHandler();


            JobFinished = false;

            this.FrameLoadStart += WebBrowser_FrameLoadStart;
            this.FrameLoadEnd += WebBrowser_FrameLoadEnd;
            JobSetting = JsonConvert.DeserializeObject<JObject>(jobSetting);
            JobRoutines = JsonConvert.DeserializeObject<JArray>(jobRoutines);
            JobId = JobTask.JobId;
            JobInfo = JobTask.JobInfo;
            // Forwards each page title change with the current address so the tab header can
            // follow the page.
            this.TitleChanged += (object sender, DependencyPropertyChangedEventArgs args) =>
            {
                string title = args.NewValue.ToString();
                distributeActions._UpdateTitle(title, WebBrowser.Address);
            };
            JobScript = parseScript(jobScriptText);
            // Cookies can only be set once the browser exists, so restoring waits for
            // initialization and is skipped when no stoken was saved.
            this.IsBrowserInitializedChanged += (object sender, DependencyPropertyChangedEventArgs args) =>
            {
                if (this.IsBrowserInitialized && !string.IsNullOrEmpty(cookieData))
                {
                    log.Debug("distributeJob 恢复 cookie");
                    this.ResumeCookie(this.GetCookieManager(), url, cookieData);
                }
            };
        }

        /// <summary>
        /// Reports the new address with an empty title; the TitleChanged handler fills the title in
        /// later. A browser built without actions, as DistributeTaskWindow builds it, reports nothing.
        /// </summary>
        protected override void OnAddressChanged(string oldValue, string newValue)
        {
            base.OnAddressChanged(oldValue, newValue);
            distributeActions?._UpdateTitle("", newValue);
        }

        /// <summary>
        /// Keyed by action step: the gate event that lets the next step start, and that step's
        /// timeout in seconds.
        /// </summary>
        private Dictionary<int, System.Threading.ManualResetEvent> ActionResetEventDict = new Dictionary<int, System.Threading.ManualResetEvent>();
        private Dictionary<int, int> ActionTimeoutDict = new Dictionary<int, int>();
        /// <summary>
        /// Replaced on every main-frame load; cancelling it stops the action loop that is still
        /// running for the previous page.
        /// </summary>
        private System.Threading.CancellationTokenSource cancellationTokenSource = new System.Threading.CancellationTokenSource();

        /// <summary>
        /// Must be called before page scripts can report back: it routes submit and continue
        /// callbacks to this browser and exposes them to JavaScript as "mainFrame".
        /// </summary>
        public void InitScriptManager()
        {
            distributeActions._SubmitJobTask = SubmitJobTask;
            distributeActions._ActionContinue = ActionContinue;
            var jsScriptObject = new DistributeScriptCallbackManager(this, JobTask, distributeActions);
            // Keeps the .NET member names as they are, so scripts call them with their original
            // casing.
            var options = new BindingOptions { CamelCaseJavascriptNames = false };
            this.JavascriptObjectRepository.Register("mainFrame", jsScriptObject, isAsync: true, options: options);
        }
        #region 处理任务配置脚本事件
        /// <summary>
        /// Cancels first, so the loop runs no more actions after the job's result is committed.
        /// </summary>
        public void SubmitJobTask(string state, string message, JObject executeInfo)
        {
            cancellationTokenSource.Cancel();
            distributeActions._CommitJobTask(state, message, executeInfo);

        }

        async void WebBrowser_FrameLoadStart(object sender, FrameLoadStartEventArgs e)
        {

        }

        string actionUrl;
        System.Timers.Timer actionTimer;
        /// <summary>
        /// Only main-frame loads start actions. A newer load stops the pending timer and cancels
        /// the running loop before scheduling its own run.
        /// </summary>
        async void WebBrowser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {

            log.Debug("distributeJob FrameLoadEnd； IsMain={0}, url={1}", e.Frame.IsMain, e.Url);
            if (!e.Frame.IsMain)
            {
                return;
            }
            actionUrl = e.Url;
            distributeActions._ShowLogMessage("info", string.Format("FrameLoadEnd， Url={0}", actionUrl));
            DistributeChromiumWebBrowser distributeWebBrowser = (DistributeChromiumWebBrowser)sender;
            // Awaiting the page source makes sure the page can be read before the timer is armed.
            await distributeWebBrowser.GetSourceAsync();
            if (actionTimer != null)
            {
                log.Debug("停止 actionUrl={0}", actionUrl);
                actionTimer.Enabled = false;
                actionTimer.Close();

                cancellationTokenSource.Cancel();
            }
            // A new source per load, so cancelling an earlier load's run does not affect this one.
            this.cancellationTokenSource = new System.Threading.CancellationTokenSource();
            log.Debug("创建Timer, actionUrl={0}", actionUrl);
            actionTimer = new Timer();
            // Fires once, three seconds after the load, on a thread-pool thread; ExecuteActions
            // therefore blocks that thread and not the UI.
            actionTimer.AutoReset = false;
            actionTimer.Interval = 3 * 1000;
            actionTimer.Elapsed += (sender1, e1) =>
            {
                log.Debug("启动Timer执行, actionUrl={0}", actionUrl);
                actionTimer.Enabled = false;
                // Reads the field when the timer fires, which gives the source created for this
                // load unless a later load has replaced it.
                ExecuteActions(distributeWebBrowser, this.cancellationTokenSource);
            };
            actionTimer.Enabled = true;
        }

        /// <summary>
        /// Runs the actions in order. Before step n starts, it waits on step n-1's event for at
        /// most that step's timeout plus one second. ActionContinue sets the event for an early
        /// release. Any exception cancels the run and saves the job with state "91".
        /// </summary>
        private void ExecuteActions(DistributeChromiumWebBrowser distributeWebBrowser, System.Threading.CancellationTokenSource cancellationTokenSource)
        {
            try
            {
                string url = actionUrl;
                // Only routines registered for "FrameLoadEnd" are considered, and the first whose
                // url regex matches the current URL wins.
                JArray actions = this.getActions("FrameLoadEnd", url, distributeWebBrowser.JobRoutines);
                distributeActions._ShowLogMessage("info", string.Format("开始执行Actions[{0}]， url={1}", actions.Count, url));
                // A page with no matching actions marks the task finished.
                if (actions.Count == 0)
                {
                    this.JobTask.Fin = true;
                    return;
                }
                int isTest = (int)distributeWebBrowser.JobInfo["isTest"];
                string lastActionId = "[]";
                int step = 0;
                foreach (JToken action in actions)
                {
                    string logText = "";
                    string type = (string)action["type"];
                    string scriptId = (string)action["script"];
                    // A missing timeout counts as 1 second, so the next step waits at most 2
                    // seconds for this one.
                    int timeout = action["timeout"] == null ? 1 : (int)action["timeout"];
                    string currentActionId = string.Format("[{0}]{1}/{2}, timeout={3}s", step, type, string.IsNullOrEmpty(scriptId) ? "wait" : scriptId, timeout);
                    // Example: step 1 after a step 0 with timeout 5 blocks for up to (1 + 5) *
                    // 1000 = 6000 ms. It goes on when the event is set or the time runs out,
                    // whichever comes first.
                    if (step > 0 && !cancellationTokenSource.IsCancellationRequested)
                    {
                        logText = string.Format("准备执行{0}，等待上一Action{1}执行完成", currentActionId, lastActionId);
                        log.Debug(logText);
                        distributeActions._ShowLogMessage("info", logText);
                        System.Threading.WaitHandle.WaitAll(new System.Threading.WaitHandle[] { ActionResetEventDict[ActionWaitStep] }, (1 + ActionTimeoutDict[ActionWaitStep]) * 1000);
                    }
                    // Checked after the wait and before the shared step state below is written, so
                    // a submit or new page load during the wait stops the loop before the next
                    // action runs and leaves the newer run's steps alone.
                    if (cancellationTokenSource.IsCancellationRequested)
                    {
                        logText = string.Format("job[{0}]已结束，不继续执行后续action！offset={1}, status={2}", distributeWebBrowser.JobId, JobTask.Offset, JobTask.Status);
                        distributeActions._ShowLogMessage("info", logText);
                        log.Debug(logText);
                        break;
                    }
                    ActionTimeoutDict[step] = timeout;
                    // A new unset event per step; ActionContinue later sets the one at
                    // ActionWaitStep.
                    ActionResetEventDict[step] = new System.Threading.ManualResetEvent(false);
                    // From here on, ActionContinue releases this step's event.
                    ActionWaitStep = step;
                    logText = string.Format("开始执行{0}", currentActionId);
                    distributeActions._ShowLogMessage("info", logText);
                    log.Debug(logText);
                    lastActionId = currentActionId;
                    step++;
                    if (string.IsNullOrEmpty(type))
                    {
                        log.Error("continue, 执行action, type={0}", type);
                        continue;
                    }
                    else if (string.Equals(type, "wait"))
                    {
                        // A wait action sleeps for its timeout and then releases its own gate, so
                        // the next step starts without delay; a run cancelled meanwhile releases
                        // nothing, as the gate now belongs to a newer run.
                        System.Threading.Thread.Sleep(timeout * 1000);
                        if (!cancellationTokenSource.IsCancellationRequested)
                        {
                            this.ActionContinue();
                        }
                    }
                    else if (string.Equals(type, "exec"))
                    {
                        string testScriptId = (string)action["testScript"];
                        // Test jobs (isTest == 1) run the action's testScript instead, when it
                        // names one.
                        if (isTest == 1 && !string.IsNullOrEmpty(testScriptId))
                        {
                            scriptId = testScriptId;
                        }
                        if (!distributeWebBrowser.JobScript.ContainsKey(scriptId))
                        {
                            log.Error("continue, 执行action, scriptId 不存在={0}", scriptId);
                            continue;
                        }
                        string executeScript = distributeWebBrowser.JobScript[scriptId];
                        log.Debug("执行脚本 [{0}]", scriptId);
                        // The script runs in the main frame and the thread blocks until it
                        // completes; a script error is thrown and ends the whole run in the catch
                        // below.
                        var task = distributeWebBrowser.GetBrowser().MainFrame.EvaluateScriptAsync(executeScript);
                        task.Wait();
                        if (task.IsCompleted && !task.Result.Success)
                        {
                            throw new Exception(task.Result.Message);
                        }
                        // Adds a log entry for each executed script to the job's result.
                        this.JobTask.ExecuteResult.Merge(JObject.FromObject(new
                        {
                            log = new[]{new
                                {
                                    type= task.IsFaulted || !task.Result.Success ? "danger":"info",
                                    message=string.Format("execute script {0} , Success={1}, Result={2}", scriptId, task.Result.Success, task.Result.Message),
                                    time=DateTime.Now.ToShortTimeString(),
                                }}
                        }));
                        log.Debug("action {0} task IsCompleted={1}, IsFaulted={2}, IsCanceled={3}, Status={4}, Result.Message={5}, Result.Success={6}  ",
                            scriptId, task.IsCompleted, task.IsFaulted, task.IsCanceled, task.Status, task.Result.Message, task.Result.Success);
                    }
                    else
                    {
                        log.Error("执行action, 未识别的类型，type={0}", type);
                        continue;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "处理脚本异常");

                // Stops any later step, then reports the failure; an error while reporting is only
                // logged.
                cancellationTokenSource.Cancel();
                try
                {
                    ContentDistributeService.SaveDistributeJob(JobTask.JobId, "91", ex.Message, new JObject(), GlobalConf.accountSetting.Token);
                    distributeActions._ShowNotification(2, "错误！", ex.Message);
                }
                catch (Exception e2)
                {
                    log.Error(e2, "更新job状态失败！job=" + JobTask.JobId);
                }
            }

        }

        /// <summary>
        /// Each saved cookie is a JSON object with Domain, Path, Name and Value, and optional
        /// HttpOnly, Secure and time fields. Each set call is awaited in turn, so all cookies are
        /// in place before the method returns.
        /// </summary>
        private void ResumeCookie(ICookieManager cookieManager, String url, String cookieData)
        {
            JArray cookieDataObject = JsonConvert.DeserializeObject<JArray>(cookieData);
            foreach (JToken item in cookieDataObject)
            {
                CefSharp.Cookie cookie = new Cookie()
                {
                    Domain = item["Domain"].ToString(),
                    Path = item["Path"].ToString(),
                    Name = item["Name"].ToString(),
                    Value = UnicodeToString(item["Value"].ToString()),
                    HttpOnly = item["HttpOnly"] != null && "true".Equals(item["HttpOnly"].ToString()),
                    Secure = item["Secure"] != null && "true".Equals(item["Secure"].ToString())
                };
                // The time fields are parsed with DateTime.Parse in the current culture, and empty
                // values are skipped.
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
                cookieManager.SetCookieAsync(url, cookie).Wait();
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
                string dst = "";
                string src = srcText;
                int len = srcText.Length / 6;
                for (int i = 0; i <= len - 1; i++)
                {
                    string str = src.Substring(0, 6).Substring(2);
                    src = src.Substring(6);
                    byte[] bytes = new byte[2];
                    // Example "0041": bytes[1] = 0x00 and bytes[0] = 0x41, the little-endian order
                    // Encoding.Unicode expects, so the result is "A".
                    bytes[1] = byte.Parse(str.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    bytes[0] = byte.Parse(str.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                    dst += Encoding.Unicode.GetString(bytes);
                }
                return dst;
            }
            catch (Exception)
            {
                return srcText;
            }
        }
        /// <summary>
        /// Returns the first match, so routine order sets the priority; an empty array means
        /// nothing to run.
        /// </summary>
        private JArray getActions(String eventName, String url, JArray routines)
        {
            foreach (JToken routine in routines)
            {
                String urlRegex = (String)routine["url"];
                if (string.Equals((string)routine["eventName"], eventName) && System.Text.RegularExpressions.Regex.IsMatch(url, urlRegex))
                {
                    return (JArray)routine["actions"];
                }
            }
            return new JArray();
        }

        private int ActionWaitStep = 0;
        /// <summary>
        /// Called by wait actions and by page scripts through the registered object; it releases
        /// whichever step most recently started.
        /// </summary>
        private void ActionContinue()
        {
            distributeActions._ShowLogMessage("info", string.Format("释放step[{0}]", ActionWaitStep));
            ActionResetEventDict[ActionWaitStep].Set();
        }
        /// <summary>
        /// Builds a name-to-script map from a JSON array. Entries without a name are skipped and a
        /// repeated name keeps the last script. A parse error is logged and returns the entries
        /// read so far.
        /// </summary>
        private IDictionary<string, string> parseScript(string scriptText)
        {
            IDictionary<string, string> scriptDict = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(scriptText))
            {
                return scriptDict;
            }
            try
            {
                JArray jArray = JsonConvert.DeserializeObject<JArray>(scriptText);
                foreach (JToken item in jArray)
                {
                    var name = (string)item["name"];
                    var value = (string)item["script"];
                    if (!string.IsNullOrEmpty(name))
                    {
                        scriptDict[name] = value;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            return scriptDict;
        }

        #endregion


        public DistributeTask JobTask { get; set; }
        public String JobId { get; set; }
        public JObject JobInfo { get; set; }
        public JObject JobSetting { get; set; }
        public JArray JobRoutines { get; set; }
        public IDictionary<string, string> JobScript { get; set; }

        public bool JobFinished { get; set; }
        /// <summary>
        /// The gate of the action that runs now; a page script's continue sets it.
        /// </summary>
        public System.Threading.ManualResetEvent ActionContinueEvent { get; set; }
    }


}
