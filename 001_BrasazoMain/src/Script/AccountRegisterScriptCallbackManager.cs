/*
 * Serves page scripts driving an account-registration job: it gives them the job description,
 * collects their log lines and results in the DistributeTask, and hands the final result to
 * AccountRegisterActions. Results build up in JobTask.ExecuteResult through UpdateJobInfo and
 * SubmitJobInfo; at submission the logs, website identity and the browser's cookie data are
 * written over whatever the page supplied. ManualSubmitJobInfo submits the same structure without
 * any page data.
 */
using CefSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using Brasazo.Core.Conf;
using Brasazo.Core.Distribute;
using Brasazo.Core.Entity;
using Brasazo.Core.Service;
using Brasazo.Core.Util;
using Brasazo.Main.Delegate;
using Brasazo.Main.Handler;
using System;
using System.Threading.Tasks;

namespace Brasazo.Main.Script
{
    class AccountRegisterScriptCallbackManager : ScriptCallbackManager
    {
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public Core.Distribute.DistributeTask JobTask { get; set; }

        private AccountRegisterActions accountRegisterActions;
        private WebAccountLoginDto webAccountLoginInfo;

        public AccountRegisterScriptCallbackManager(CefSharp.Wpf.ChromiumWebBrowser webBrowser, WebAccountLoginDto webAccountLoginInfo, Core.Distribute.DistributeTask jobTask, AccountRegisterActions accountRegisterActions) : base(webBrowser)
        {
            this.JobTask = jobTask;
            this.webAccountLoginInfo = webAccountLoginInfo;
            this.accountRegisterActions = accountRegisterActions;
        }

        public string JobInfo()
        {
            return JsonConvert.SerializeObject(JobTask.JobInfo);
        }

        public string ImageList()
        {
             // Returns the stored imageList value as text, JSON that the script parses itself.
             return (string)JobTask.JobInfo["imageList"];
        }

        public void ShowProcessingMessage(  string message)
        {
            Task.Factory.StartNew(async () =>
            {
                accountRegisterActions._ShowProcessingMessage(message);
            });
        }

        public void Log( string message, string type = "info")
        {
            Task.Factory.StartNew(async () =>
            {
                DateTime log_dt = DateTime.Now;
                // Milliseconds are not zero-padded: 14:03:07 with 5 ms becomes "14:03:07.5", with
                // 50 ms "14:03:07.50".
                string datetime = $"{log_dt.ToLongTimeString()}.{log_dt.Millisecond}";
                // Entries accumulate in JobLogs and are copied into the result as jobLogs on
                // submission. Calls in quick succession run on several threads, so each add
                // holds the list.
                lock (JobTask.JobLogs)
                {
                    JobTask.JobLogs.Add($"{datetime} [{type}]{message}\n");
                }

                accountRegisterActions._ShowLogMessage(type, message);
            });
        }

        public void SubmitJobInfo( string data, IJavascriptCallback javascriptCallback)
        {
            Task.Factory.StartNew(async () =>
            {
                using (javascriptCallback)
                {
                    try
                    {
                        // The job's setting value must be a JSON object string; it is parsed again on
                        // every call to read cookieDomain.
                        JObject jobSetting = JsonConvert.DeserializeObject<JObject>((string)JobTask.JobInfo["setting"]);
                        JObject jobInfo = JsonConvert.DeserializeObject<JObject>(data);
                        // Merging before the fixed keys below are written means the page cannot
                        // override jobLogs, websiteId, websiteName, cookieDomain or cookieData.
                        JobTask.ExecuteResult.Merge(jobInfo);

                        string state = (string)jobInfo["state"];
                        string message = (string)jobInfo["message"];

                        JobTask.ExecuteResult["jobLogs"] = JobTask.JobLogs;

                        string cookieDomain = (string)jobSetting["cookieDomain"];
                        string cookieData = GetCookieData(webBrowser);
                        // Interpolation stores the id as a string.
                        JobTask.ExecuteResult["websiteId"] = $"{webAccountLoginInfo.WebsiteId}";
                        JobTask.ExecuteResult["websiteName"] = webAccountLoginInfo.WebsiteName;
                        JobTask.ExecuteResult["cookieDomain"] = cookieDomain;
                        JobTask.ExecuteResult["cookieData"] = cookieData;

                        // The page's callback is only disposed, never executed, so the script gets no
                        // reply from this method.
                        accountRegisterActions._SubmitJobTask(state, message, JobTask.ExecuteResult);
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex, "提交job信息失败！job={0}", JobTask.JobId);
                    }
                }
            });
        }

        public void ManualSubmitJobInfo()
        {
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    JObject jobSetting = JsonConvert.DeserializeObject<JObject>((string)JobTask.JobInfo["setting"]);

                    // The state code is fixed; unlike SubmitJobInfo no page data is merged and no
                    // website id or name is added, while isManual marks the result.
                    string state = "90";
                    string message = "手动添加";

                    JobTask.ExecuteResult["jobLogs"] = JobTask.JobLogs;
                    JobTask.ExecuteResult["isManual"] = "1";

                    string cookieDomain = (string)jobSetting["cookieDomain"];
                    string cookieData = GetCookieData(webBrowser);
                    JobTask.ExecuteResult["cookieDomain"] = cookieDomain;
                    JobTask.ExecuteResult["cookieData"] = cookieData;

                    accountRegisterActions._SubmitJobTask(state, message, JobTask.ExecuteResult);
                }
                catch (Exception ex)
                {
                    log.Error(ex, "提交job信息失败！job={0}", JobTask.JobId);
                }
            });
        }

        public void UpdateJobInfo( string jobData)
        {
            // Runs synchronously on the calling thread and only merges; nothing is submitted until
            // SubmitJobInfo or ManualSubmitJobInfo.
            JObject jobInfo = JsonConvert.DeserializeObject<JObject>(jobData);
            JobTask.ExecuteResult.Merge(jobInfo);
        }

        /// <summary>
        /// These three pass straight to the actions without a background task.
        /// </summary>
        public void ActionContinue()
        {
            accountRegisterActions._ActionContinue();
        }

        public void ActionHalt()
        {
            accountRegisterActions._ActionHalt();
        }

        public void ManualConfirm()
        {
            accountRegisterActions._ManualConfirm();
        }
    }
}
