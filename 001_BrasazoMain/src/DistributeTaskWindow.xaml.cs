/*
 * Runs content-distribution jobs one after another in an embedded Chromium browser, driven by
 * messages on a per-user Kafka topic. Each message's job id is looked up through
 * ContentDistributeService. Jobs that are finished, cancelled or missing credentials or scripts
 * are committed and skipped; the rest are posted to the UI thread, where DistributeJob builds a
 * fresh browser with its own request context, restores the job's cookies and loads its start URL.
 * On each main-frame load, routines whose URL pattern matches run their exec and wait actions. An
 * AutoResetEvent gate and jobStatus, keyed by Kafka offset, hold each message until the previous
 * job reports, is skipped or fails, or three minutes pass.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using CefSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using Brasazo.Core.Distribute;
using Brasazo.Core.Entity;
using Brasazo.Core.Util;
using System.Text.RegularExpressions;
using CefSharp.Wpf;
using Brasazo.Core.Conf;
using Brasazo.Main.Script;
using Brasazo.Core.Service;
using Brasazo.Core.Kafka;
using Brasazo.Main.Delegate;
using Brasazo.Main.Handler;
using Brasazo.Main.Properties;
using Brasazo.Main.View;
using System.Collections.Concurrent;

namespace Brasazo.Main
{
    /// <summary>
    /// Interaction logic for DistributeTaskWindow.xaml
    /// </summary>
    public partial class DistributeTaskWindow
    {
        private static Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Job id of the message being handled. The catch block reports failure under this id, so
        /// it may still be null there.
        /// </summary>
        private string jobId;
        /// <summary>
        /// Kafka offset of the last message let through the gate. When the next message arrives it
        /// still names the previous job, and DistributeJob uses it when rejecting a job.
        /// </summary>
        private long offset = 0;
        /// <summary>
        /// Handed to each job's DistributeActions, and called when a message fails, if a handler is
        /// attached.
        /// </summary>
        public ScriptDelegateHelper.ShowNotificationDelegate _ShowNotification;
        /// <summary>
        /// Callback object of the most recent job, exposed to page scripts as mainFrame; each
        /// DistributeJob replaces it.
        /// </summary>
        private DistributeScriptCallbackManager scriptCallbackManager;
        /// <summary>
        /// Gate for messages. It starts signaled so the first message passes at once, and each Set
        /// lets exactly one waiting message through.
        /// </summary>
        private AutoResetEvent autoResetEvent = new AutoResetEvent(true);
        /// <summary>
        /// False while a job waits or runs; true once it has finished, been skipped, failed or been
        /// timed out. The routine and action loops poll it to stop early.
        /// </summary>
        private Dictionary<long, bool> jobStatus = new Dictionary<long, bool>();
        public DistributeTaskWindow(AccountSetting accountSetting)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Subscribes to the user's topic and handles every message inside the callback; called
        /// once when the window loads.
        /// </summary>
        private void InitializeKafka()
        {
            // The whole setting is passed as a single server entry.
            string[] servers = new string[] { Settings.Default.KafkaServers };
            string groupId = "group1";
            // The topic includes the user id, so each user receives only their own jobs.
            string topic = $"garmetia.distribute.webaccount.{GlobalConf.accountSetting.UserInfo.UserId}";

            // With auto-commit off, offsets are stored only by the explicit result.Commit calls
            // below.
            var consumer = new KafkaConsumer(groupId, servers)
            {
                EnableAutoCommit = false
            };

            // Only partition 0 of the topic is read.
            var subscribers = new[]
            {
                new KafkaSubscriber()
                {
                    Topic = topic,
                    Partition = 0
                }
            };

            consumer.ListenAsync(subscribers, result =>
            {
                try
                {
                    // The pending entry exists from here on, even while the message is still held
                    // at the gate.
                    jobStatus[result.Offset] = false;
                    log.Debug($"等待处理消息, Offset={result.Offset}, Key={result.Key}, lastOffset={offset}, Message={result.Message}");
                    autoResetEvent.WaitOne(1000 * 3 * 60); //3分钟还没有释放，那么强制自行
                    log.Debug($"开始处理消息, Offset={result.Offset}, Key={result.Key}, lastOffset={offset}, lastOffsetStatus={(jobStatus.ContainsKey(offset) ? jobStatus[offset] : true)}");
                    // offset still names the previous message here. For example, if offset 41 is
                    // still false when 42 passes the gate after three minutes, job 41 is reported
                    // as timed out.
                    if (jobStatus.ContainsKey(offset) && jobStatus[offset] == false && scriptCallbackManager != null)
                    {
                        // Finished from now on: its routine loop stops, and its late report no
                        // longer opens the gate that the next job holds.
                        jobStatus[offset] = true;
                        scriptCallbackManager.SubmitJobInfo(JsonConvert.SerializeObject(new
                        {
                            state = "91",
                            message = "处理超时"
                        }), null);
                    }
                    // From here offset names the current job.
                    offset = result.Offset;

                    // Cleared first, so a message that fails before its job id is read marks no
                    // earlier job as failed.
                    jobId = null;
                    // Text that is not a JSON object throws into the catch block.
                    var json = JsonConvert.DeserializeObject<JObject>(result.Message);
                    jobId = (string)json["jobId"];
                    //获取job
                    var jobResponse = ContentDistributeService.StartDistributeJob(jobId, GlobalConf.accountSetting.Token);
                    // A failed lookup commits the message, marks its offset finished and reopens
                    // the gate so the next message can run. The other skip paths below end the
                    // same way.
                    if (jobResponse.Code != 200)
                    {
                        log.Error($"获取job信息失败!Offset={result.Offset}, jobId={jobId}, code={jobResponse.Code}, message={jobResponse.Message}");
                        result.Commit();
                        jobStatus[result.Offset] = true;
                        autoResetEvent.Set();
                        return;
                    }
                    var jobInfo = jobResponse.Data;
                    // The offset travels with the job data, so the browser and DistributeTask keep
                    // this job's offset after the field moves on.
                    jobInfo["offset"] = offset;
                    int jobState = (int)jobInfo["state"];
                    int jobIsCancel = (int)jobInfo["isCancel"];
                    // 90 and 91 count as end states (91 is also what this class writes on
                    // failure), and isCancel 1 means cancelled.
                    if (jobState == 90 || jobState == 91 || jobIsCancel == 1)
                    {
                        log.Info($"job已处理或已取消，忽略处理，Offset={result.Offset}, jobId={jobId}, state={jobState}, isCancel={jobIsCancel}");
                        result.Commit();
                        jobStatus[result.Offset] = true;
                        autoResetEvent.Set();
                        return;
                    }
                    string webAccountId = (string)jobInfo["webAccountId"];
                    string cookieData = (string)jobInfo["stoken"];
                    string jobSetting = (string)jobInfo["setting"];
                    string jobRoutines = (string)jobInfo["routines"];

                    // The script field is not checked here: an empty one yields an empty script
                    // map, and every exec action is then skipped.
                    if (string.IsNullOrEmpty(cookieData) || string.IsNullOrEmpty(jobSetting) || string.IsNullOrEmpty(jobRoutines))
                    {
                        log.Error("没有凭据或脚本，忽略处理！Offset={0}, jobId={1},", result.Offset, jobId);
                        result.Commit();
                        jobStatus[result.Offset] = true;
                        autoResetEvent.Set();
                        return;
                    }
                    // Posted without waiting. The gate stays closed until the job calls
                    // ReleaseMutex or the three-minute wait runs out, while the message itself is
                    // committed right after posting.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        DistributeJob(jobId, webAccountId, cookieData, jobInfo);
                        log.Debug("task finished1, Offset={0}, Key={1}", result.Offset, result.Key);
                    }));
                    log.Debug("task finished2, Offset={0}, Key={1}", result.Offset, result.Key);
                }
                catch (Exception ex)
                {
                    // Nested so that a failing status update still reopens the gate below.
                    try
                    {
                        ContentDistributeService.SaveDistributeJob(jobId, "91", ex.Message, new JObject(), GlobalConf.accountSetting.Token);
                    }
                    catch (Exception e1)
                    {
                        log.Error(e1, $"更新job状态失败！job={jobId}");
                    }
                    jobStatus[result.Offset] = true;
                    autoResetEvent.Set();
                    log.Error(ex, "处理kafka message 异常");
                    _ShowNotification?.Invoke(0, "", "");
                }
                log.Debug("commit message, Offset={0}, Key={1}", result.Offset, result.Key);
                // Reached after a job is posted or after the catch block; the skip paths committed
                // before returning.
                result.Commit();
            }).Wait();
        }

        /// <summary>
        /// Called with a job's own offset by its submit action, and by DistributeJob when a job has
        /// no start URL.
        /// </summary>
        public void ReleaseMutex(long offset)
        {
            log.Debug($"处理结束, offset={offset}");
            // A job already finished (reported as timed out, or submitted before) no longer holds
            // the gate, so releasing it again would let a later message through early.
            if (jobStatus.TryGetValue(offset, out bool finished) && finished)
            {
                return;
            }
            jobStatus[offset] = true;
            autoResetEvent.Set();
        }
        /// <summary>
        /// Runs on the UI thread, building a new browser for one job and wiring the callbacks
        /// through which the page reports back.
        /// </summary>
        private void DistributeJob(string jobId, string webAccountId, string cookieData, JObject jobInfo)
        {
            string jobSetting = (string)jobInfo["setting"];
            string jobRoutines = (string)jobInfo["routines"];
            string jobScript = (string)jobInfo["script"];
            JObject jsonSetting = JsonConvert.DeserializeObject<JObject>(jobSetting);
            string url = (string)jsonSetting["initUrl"];
            // Without initUrl the job is saved as state 91 and the gate reopens, because no page
            // load would ever report it.
            if (string.IsNullOrEmpty(url))
            {
                log.Error("url 未设置， url={0}", url);
                var response = ContentDistributeService.SaveDistributeJob(jobId, "91", "设置错误！", new JObject(), GlobalConf.accountSetting.Token);
                if (response.Code != 200)
                {
                    log.Error("更新job状态失败", response.Message);
                }
                // The field still names this job unless the gate has already timed out and moved
                // on.
                ReleaseMutex(offset);
                return;
            }

            // The previous job's browser and its request context are released before the next
            // job's are built.
            var previousContext = webBrowser.RequestContext;
            webBrowser.Dispose();
            previousContext?.Dispose();
            // JobScript maps script names to bodies, and exec actions look up scripts only through
            // it.
            webBrowser = new DistributeChromiumWebBrowser()
            {
                JobSetting = JsonConvert.DeserializeObject<JObject>(jobSetting),
                JobRoutines = JsonConvert.DeserializeObject<JArray>(jobRoutines),
                JobId = jobId,
                JobInfo = jobInfo,
                JobScript = parseScript(jobScript)
            };

            // Session cookies and preferences are not persisted, and the cache path is split by
            // user and web account, so each account's storage stays apart.
            var settings = new RequestContextSettings
            {
                PersistSessionCookies = false,
                PersistUserPreferences = false,
                CachePath = GarmetiaUtil.cachePath(GlobalConf.accountSetting.UserInfo.UserId, webAccountId)
            };
            webBrowser.RequestContext = new RequestContext(settings);
            webBrowser.LoadHandler = new MyLoadHandler();
            // The event fires on every change of the initialized flag, so cookies are restored
            // only on the change to initialized.
            webBrowser.IsBrowserInitializedChanged += (sender, args) =>
            {
                if (webBrowser.IsBrowserInitialized && !string.IsNullOrEmpty(cookieData))
                {
                    log.Debug("distributeJob 恢复 cookie");
                    ResumeCookie(webBrowser.GetCookieManager(), url, cookieData);
                }
            };

            // Bound member names keep their declared casing in JavaScript.
            var bindingOptions = new BindingOptions
            {
                CamelCaseJavascriptNames = false
            };
            // The job's own task and browser are captured, so a late report still reaches its job.
            var jobTask = new DistributeTask() { JobId = jobId, JobInfo = jobInfo, Offset = (long)jobInfo["offset"] };
            var jobBrowser = (DistributeChromiumWebBrowser)webBrowser;
            // Submitting saves the job state and then frees the gate for this job's offset.
            // Continuing signals whichever event the latest timed exec action installed on this
            // job's browser.
            var distributeActions = new DistributeActions()
            {
                _SubmitJobTask = (state, message, executeInfo) =>
                {
                    var saveResponse = ContentDistributeService.SaveDistributeJob(jobTask.JobId, state, message, executeInfo, GlobalConf.accountSetting.Token);
                    if (saveResponse.Code != 200)
                    {
                        log.Error("更新job状态失败！job={0}, message={1}", jobTask.JobId, saveResponse.Message);
                    }
                    ReleaseMutex(jobTask.Offset);
                },
                _ActionContinue = () => jobBrowser.ActionContinueEvent?.Set(),
                _ShowLogMessage = (type, message) => log.Info($"[{type}]{message}"),
                _ShowNotification = _ShowNotification
            };
            scriptCallbackManager = new DistributeScriptCallbackManager(webBrowser, jobTask, distributeActions);
            // Registered before the address is set, so the first loaded page can already bind
            // mainFrame.
            webBrowser.JavascriptObjectRepository.Register("mainFrame", scriptCallbackManager, true, bindingOptions);
            webBrowser.FrameLoadStart += WebBrowser_FrameLoadStart;
            webBrowser.FrameLoadEnd += WebBrowser_FrameLoadEnd;
            // The panel holds only the current job's browser.
            mainPanel.Children.Clear();
            mainPanel.Children.Add(webBrowser);

            // Setting the address starts navigation; each main-frame FrameLoadEnd then drives the
            // routines.
            webBrowser.Address = url;
        }

        
        private async void WebBrowser_FrameLoadStart(object sender, FrameLoadStartEventArgs e)
        {
        }

        /// <summary>
        /// Replays the matching routines after every main-frame load; loads of sub-frames are
        /// ignored.
        /// </summary>
        private async void WebBrowser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            log.Debug("distributeJob FrameLoadEnd； IsMain={0}, url={1}", e.Frame.IsMain, e.Url);
            if (!e.Frame.IsMain)
                return;
            var url = e.Url;

            //获取document
            var documentContent = await webBrowser.GetSourceAsync();
            var browser = (DistributeChromiumWebBrowser)webBrowser;
            // Read from the browser's job data rather than the shared field, which may already
            // name a later message.
            long offset = (long)browser.JobInfo["offset"];
            int isTest = (int)browser.JobInfo["isTest"];
            for (int k = 0; k < browser.JobRoutines.Count; k++)
            {
                // A job finished or timed out between loads runs no further routines.
                if (jobStatus[offset])
                {
                    log.Debug($"job[{browser.JobId}]已结束，不继续执行后续routine！offset={offset}, status={jobStatus[offset]}");
                    break;
                }
                var routine = browser.JobRoutines[k];
                var routineUrl = (string)routine["url"];
                var eventName = (string)routine["eventName"];
                var actions = (JArray)routine["actions"];

                // Only routines bound to FrameLoadEnd that have at least one action are run.
                if (!string.Equals(eventName, "FrameLoadEnd") || actions == null || actions.Count == 0)
                {
                    log.Debug("continue，eventName={0}, actions.count={1}", eventName, actions?.Count ?? 0);
                    continue;
                }
                // Unless routineUrl is anchored, the pattern may match anywhere in the loaded URL.
                if (!Regex.IsMatch(url, routineUrl))
                {
                    log.Debug($"url 不匹配，FrameLoadEnd忽略处理，url={url}, test={routineUrl}");
                    continue;
                }
                log.Debug($"FrameLoadEnd，url 进入匹配处理，url={url}, test={routineUrl}， 准备执行actions");

                // Slot 0 holds the event of the newest timed exec action and slot 1 the one before
                // it; maxWaitSecsArray holds their timeouts in the same slots.
                ManualResetEvent[] resetEvents = new ManualResetEvent[2];

                int[] maxWaitSecsArray = new int[2];
                for (int i = 0; i < actions.Count; i++)
                {
                    // Before each action the loop waits for both remembered events, or for the one
                    // that exists. The wait returns after the timeout whether or not they were
                    // signaled, and a signaled event lets every later wait pass at once.
                    if (resetEvents[1] != null)
                    {
                        // Example: action A with timeout 30, then B with timeout 10. Before B, the
                        // loop waits only for A, up to 30 s. Before the next action it waits for B
                        // and A together, up to max(10, 30) = 30 s in total.
                        int maxWaitSecs = maxWaitSecsArray[0] > maxWaitSecsArray[1] ? maxWaitSecsArray[0] : maxWaitSecsArray[1];
                        log.Debug($"wait all start [0] [1], max wait {maxWaitSecs}s");
                        WaitHandle.WaitAll(resetEvents, maxWaitSecs * 1000);
                        log.Debug("wait all end [0] [1]");
                    }
                    else if (resetEvents[0] != null)
                    {
                        log.Debug("wait all start [0], max wait {0}s", maxWaitSecsArray[0]);
                        WaitHandle.WaitAll(new ManualResetEvent[] { resetEvents[0] }, maxWaitSecsArray[0] * 1000);
                        log.Debug("wait all end [0]");
                    }
                    // Checked after the waits, so a job that ended or timed out meanwhile runs no
                    // further action.
                    if (jobStatus[offset])
                    {
                        log.Debug($"job[{browser.JobId}]已结束，不继续执行后续action！offset={offset}, status={jobStatus[offset]}");
                        break;
                    }

                    var action = actions[i];
                    string actionType = (string)action["type"];
                    // An action with no type is logged and skipped.
                    if (string.IsNullOrEmpty(actionType))
                    {
                        log.Error("continue, 执行action, type={0}", actionType);
                        continue;
                    }
                    if (string.Equals(actionType, "exec"))
                    {
                        var script = (string)action["script"];
                        //是否测试模式
                        var testScript = (string)action["testScript"];
                        // In test mode (isTest 1) an action's testScript name, if present,
                        // replaces its script name.
                        if (isTest == 1 && !string.IsNullOrEmpty(testScript))
                        {
                            script = testScript;
                        }
                        // An unknown name, or any name when the job had no scripts, skips the
                        // action.
                        if (!browser.JobScript.ContainsKey(script))
                        {
                            log.Error("continue, 执行action, scriptId 不存在={0}", script);
                            continue;
                        }
                        // A timed action shifts the older event to slot 1 and drops the one before
                        // it. The new event goes on the browser, so the page's continue callback
                        // signals it.
                        if (action["timeout"] != null)
                        {
                            int maxWaitSecs = (int)action["timeout"];
                            maxWaitSecsArray[1] = maxWaitSecsArray[0];
                            maxWaitSecsArray[0] = maxWaitSecs;
                            ManualResetEvent resetEvent = new ManualResetEvent(false);
                            resetEvents[1] = resetEvents[0];
                            resetEvents[0] = resetEvent;
                            browser.ActionContinueEvent = resetEvent;
                        }
                        string executeScript = browser.JobScript[script];
                        log.Debug("执行脚本 [{0}] \n {1}", script, executeScript);
                        // The thread is blocked until the script evaluation completes.
                        var task = browser.GetBrowser().MainFrame.EvaluateScriptAsync(executeScript);
                        task.Wait();
                        // Each script's outcome is reported as a tip: danger if the evaluation
                        // faulted or was unsuccessful, info otherwise.
                        scriptCallbackManager.UpdateJobInfo(JsonConvert.SerializeObject(new
                        {
                            tips = new[]
                            {
                                new
                                {
                                    level = task.IsFaulted || (!task.Result.Success) ? "danger" : "info",
                                    text = $"execute script {script} , Success={task.Result.Success}, Result={task.Result.Message}",
                                    time = DateTime.Now.ToShortTimeString()
                                }
                            }
                        }));
                        log.Debug("action {0} task IsCompleted={1}, IsFaulted={2}, IsCanceled={3}, Status={4}, Result.Message={5}, Result.Success={6}  ",
                            script, task.IsCompleted, task.IsFaulted, task.IsCanceled, task.Status, task.Result.Message, task.Result.Success);
                    }
                    else if (string.Equals(actionType, "wait"))
                    {
                        // A wait action blocks the thread for its time in seconds.
                        Thread.Sleep((int)action["time"] * 1000);
                    }
                    else
                    {
                        log.Error("执行action, 未识别的类型，type={0}", actionType);
                    }
                }
            }
        }

        /// <summary>
        /// 恢复cookie到chrome
        /// </summary>
        /// <param name="cookieManager"></param>
        /// <param name="url"></param>
        /// <param name="cookieData"></param>
        private void ResumeCookie(ICookieManager cookieManager, string url, string cookieData)
        {
            // cookieData is a JSON array of cookie objects with Domain, Path, Name and Value
            // fields, plus optional flags and dates.
            var jsonCookies = JArray.Parse(cookieData);
            foreach (var cookieJson in jsonCookies)
            {
                var cookie = new Cookie();
                cookie.Domain = cookieJson["Domain"].ToString();
                cookie.Path = cookieJson["Path"].ToString();
                cookie.Name = cookieJson["Name"].ToString();
                // Values are stored as Unicode escape text and set decoded.
                cookie.Value = UnicodeToString(cookieJson["Value"].ToString());
                // A flag is set only when its text equals "true" exactly; any other value leaves
                // it false.
                cookie.HttpOnly = cookieJson["HttpOnly"] != null && "true".Equals(cookieJson["HttpOnly"].ToString());
                cookie.Secure = cookieJson["Secure"] != null && "true".Equals(cookieJson["Secure"].ToString());

                // Dates that are present and not blank are parsed with the current culture; the
                // others keep the Cookie defaults.
                if (cookieJson["Creation"] != null && !string.IsNullOrWhiteSpace(cookieJson["Creation"].ToString()))
                {
                    cookie.Creation = DateTime.Parse(cookieJson["Creation"].ToString());
                }
                if (cookieJson["LastAccess"] != null && !string.IsNullOrWhiteSpace(cookieJson["LastAccess"].ToString()))
                {
                    cookie.LastAccess = DateTime.Parse(cookieJson["LastAccess"].ToString());
                }
                if (cookieJson["Expires"] != null && !string.IsNullOrWhiteSpace(cookieJson["Expires"].ToString()))
                {
                    cookie.Expires = DateTime.Parse(cookieJson["Expires"].ToString());
                }
                // Each cookie is set for the job's start URL, blocking until the cookie manager
                // finishes.
                cookieManager.SetCookieAsync(url, cookie).Wait();
            }
        }
        /// <summary>
        /// 解析脚本
        /// </summary>
        /// <param name="scriptText"></param>
        /// <returns></returns>
        private IDictionary<string, string> parseScript(string scriptText)
        {
            // Maps each script name to its body.
            IDictionary<string, string> map = new Dictionary<string, string>();
            // No script text gives an empty map.
            if (string.IsNullOrEmpty(scriptText))
            {
                return map;
            }
            try
            {
                JArray scriptJsonArray = JsonConvert.DeserializeObject<JArray>(scriptText);
                foreach (var scriptJson in scriptJsonArray)
                {
                    string scriptName = (string)scriptJson["name"];
                    string scriptBody = (string)scriptJson["script"];
                    if (string.IsNullOrEmpty(scriptName))
                    {
                        continue;
                    }
                    // A later entry with the same name overwrites an earlier one, and its body may
                    // be null.
                    map[scriptName] = scriptBody;
                }
            }
            catch (Exception e)
            {
                // On malformed text the entries read before the error are kept.
                log.Error(e);
            }
            return map;
        }

        /// <summary>
        /// Starting the consumer here is what begins job processing.
        /// </summary>
        private void DistributeTaskWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            InitializeKafka();
        }

        /// <summary>
        /// Runs the text of TextTestScript in the current browser's main frame, blocking until it
        /// finishes, then shows the result.
        /// </summary>
        private void ButtonTest_OnClick(object sender, RoutedEventArgs e)
        {
            var task = webBrowser.GetBrowser().MainFrame.EvaluateScriptAsync(TextTestScript.Text);
            task.Wait();
            log.Debug("action task IsCompleted={0}, IsFaulted={1}, IsCanceled={2}, Status={3}, Result.Message={4}, Result.Success={5}  ",
                                    task.IsCompleted, task.IsFaulted, task.IsCanceled, task.Status, task.Result.Message, task.Result.Success);
            TextTestResult.Text = $"脚本调用结束，success：{task.Result.Success}, message={task.Result.Message}, result={task.Result.Result}";
        }

        /// <summary>
        /// F12 opens developer tools for the current job's browser.
        /// </summary>
        private void DistributeTaskWindow_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F12)
            {
                webBrowser.ShowDevTools();
            }
        }

        /// <summary>
        /// Appends the current job's execute result, as JSON, to the test output.
        /// </summary>
        private void ButtonShowJobInfo_OnClick(object sender, RoutedEventArgs e)
        {
            TextTestResult.Text = TextTestResult.Text + "\n" + JsonConvert.SerializeObject(scriptCallbackManager.JobTask.ExecuteResult);
        }

        /// <summary>
        /// Unicode转字符串
        /// </summary>
        /// <param name="srcText">要转换的Unicode编码</param>
        /// <returns>转换后的字符串</returns>
        public static string UnicodeToString(string srcText)
        {
            try
            {
                // Only a value made wholly of \uXXXX groups is decoded; any other passes through.
                if (!Regex.IsMatch(srcText, @"^(\\u[0-9a-fA-F]{4})*$"))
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
                    bytes[1] = byte.Parse(str.Substring(0, 2), NumberStyles.HexNumber);
                    bytes[0] = byte.Parse(str.Substring(2, 2), NumberStyles.HexNumber);
                    dst += Encoding.Unicode.GetString(bytes);
                }
                return dst;
            }
            catch (Exception)
            {
                // Parse errors return the input unchanged; a null input also lands here and
                // returns null.
                return srcText;
            }
        }
    }
}
