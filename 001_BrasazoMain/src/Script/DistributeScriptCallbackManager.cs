/*
 * Serves page scripts running a content-publishing job: besides job data and logging, it prepares
 * local files for the page's file inputs. PrepareImageUpload and PrepareFileUpload turn a JSON
 * list of URLs into cached file paths, downloading any that are missing, then install a
 * DistributeFileDialogHandler so the browser's next file dialog is answered with those paths.
 * SubmitJobInfo merges the page's result into JobTask.ExecuteResult, adds script identity and
 * logs, submits it and tells the actions to continue.
 */
using CefSharp;
using CefSharp.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using Brasazo.Core.Common;
using Brasazo.Core.Conf;
using Brasazo.Core.Distribute;
using Brasazo.Core.Entity;
using Brasazo.Core.Util;
using Brasazo.Main.Delegate;
using Brasazo.Main.Handler;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Brasazo.Main.Script
{
    class DistributeScriptCallbackManager : ScriptCallbackManager
    {
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public Core.Distribute.DistributeTask JobTask { get; set; }

        private DistributeActions distributeActions;

        public DistributeScriptCallbackManager(CefSharp.Wpf.ChromiumWebBrowser webBrowser, Core.Distribute.DistributeTask jobTask, DistributeActions distributeActions) : base(webBrowser)
        {
            this.JobTask = jobTask;
            this.distributeActions = distributeActions;
        }

        public string JobInfo()
        {
            return JsonConvert.SerializeObject(JobTask.JobInfo);
        }

        public string ImageList()
        {
           return (string)JobTask.JobInfo["imageList"];
        }

        public string VideoList()
        {
            return (string)JobTask.JobInfo["videoList"];
        }

        /// <summary>
        /// Reads the job's own imageList; PrepareFileUpload takes its list from the script instead.
        /// </summary>
        public string PrepareImageUpload()
        {
            List<string> filePathList = new List<string>();

            string imageList = (string)JobTask.JobInfo["imageList"];
            if (string.IsNullOrEmpty(imageList))
            {
                log.Error("图片上传忽略处理！imageList={0}", imageList);
                // An empty or absent list returns code 400 while the message still reads "Ok", and
                // the dialog handler is left unchanged.
                return JsonConvert.SerializeObject(new { code = 400, message = "Ok" });
            }

            JArray imageArray = JsonConvert.DeserializeObject<JArray>(imageList);
            if (imageArray.Count == 0)
            {
                log.Error("图片上传忽略处理！imageList={0}", imageList);
                return JsonConvert.SerializeObject(new { code = 400, message = "Ok" });
            }

            //通过图片地址
            string cachePath = GarmetiaUtil.defaultUserCachePath(GlobalConf.accountSetting.UserInfo == null ? "" : GlobalConf.accountSetting.UserInfo.UserId);
            // Every element must be an object; a non-object element throws InvalidCastException,
            // and a missing url throws inside GetFileName.
            foreach (JObject imageObj in imageArray)
            {
                string imageUrl = (string)imageObj["url"];
                string fileName = GetFileName(imageUrl);
                // The name is the URL's last path segment, kept in a folder of that URL's own, so
                // two URLs ending in the same name share no cache file.
                string urlCachePath = UrlCachePath(cachePath, imageUrl);
                string imageCachePath = $"{urlCachePath}/{fileName}";

                // A name that leaves the cache folder, such as "..\x.jpg", fails the check and is
                // downloaded instead; the path the download returns is used, not the built one.
                if(!IsInsideFolder(urlCachePath, imageCachePath) || !File.Exists(imageCachePath))
                {   //如果本地不存在，那么就重新下载
                    imageCachePath = HttpClientUtil.DownloadImageToCache(imageUrl, urlCachePath, 15 * 1000);
                    if (string.IsNullOrEmpty(imageCachePath))
                    {
                        log.Error("文件下载失败！url={0}, 保存路径={1}, 返回路径={2}", imageUrl, urlCachePath, imageCachePath);
                        // A failed item is only logged and skipped; the method still reports 200
                        // even if no path remains.
                        continue;
                    }
                }
                filePathList.Add(imageCachePath);//添加待上传的文件
            }

            //注册处理文件上传的handler
            webBrowser.DialogHandler = new DistributeFileDialogHandler(filePathList);

            // The handler set just above replaces any earlier one, so only the latest prepare
            // call's paths are offered.
            return JsonConvert.SerializeObject(new { code = 200, message = "Ok"});
        }

        public string PrepareFileUpload( string fileList)
        {
            List<string> filePathList = new List<string>();

            if (string.IsNullOrEmpty(fileList))
            {
                log.Error("文件上传忽略处理！fileList={0}", fileList);
                return JsonConvert.SerializeObject(new { code = 400, message = "Ok" });
            }
            JArray videoArray = JsonConvert.DeserializeObject<JArray>(fileList);
            if (videoArray.Count == 0)
            {
                log.Error("视频上传忽略处理！fileList={0}", fileList);
                return JsonConvert.SerializeObject(new { code = 400, message = "Ok" });
            }

            //通过图片地址
            string cachePath = GarmetiaUtil.defaultUserCachePath(GlobalConf.accountSetting.UserInfo == null ? "" : GlobalConf.accountSetting.UserInfo.UserId);
            // Same steps as the image loop, but through DownloadFileToCache with a longer timeout
            // argument.
            foreach (JObject videoObj in videoArray)
            {
                string videoUrl = (string)videoObj["url"];
                string fileName = GetFileName(videoUrl);
                string urlCachePath = UrlCachePath(cachePath, videoUrl);
                string videoCachePath = $"{urlCachePath}/{fileName}";

                if (!IsInsideFolder(urlCachePath, videoCachePath) || !File.Exists(videoCachePath))
                {   //如果本地不存在，那么就重新下载
                    videoCachePath = HttpClientUtil.DownloadFileToCache(videoUrl, urlCachePath, 30 * 60 * 1000);
                    if (string.IsNullOrEmpty(videoCachePath))
                    {
                        log.Error("文件下载失败！url={0}, 保存路径={1}, 返回路径={2}", videoUrl, urlCachePath, videoCachePath);
                        continue;
                    }
                }
                filePathList.Add(videoCachePath);//添加待上传的文件
            }

            //注册处理文件上传的handler
            webBrowser.DialogHandler = new DistributeFileDialogHandler(filePathList);

            return JsonConvert.SerializeObject(new { code = 200, message = "Ok" });
        }

        public void SubmitJobInfo( string jobData, IJavascriptCallback javascriptCallback)
        {
            Task.Factory.StartNew(async () =>
            {
                using (javascriptCallback)
                {
                    string resultStr;
                    try
                    {
                        JObject jobInfo = JsonConvert.DeserializeObject<JObject>(jobData);
                        JobTask.ExecuteResult.Merge(jobInfo);

                        string state = (string)jobInfo["state"];
                        string message = (string)jobInfo["message"];

                        // Copied after the merge, so scriptId and scriptVersionNum sent by the page
                        // are overwritten.
                        string scriptId = (string)JobTask.JobInfo["scriptId"];
                        string scriptVersionNum = (string)JobTask.JobInfo["scriptVersionNum"];
                        JobTask.ExecuteResult["scriptId"] = scriptId;
                        JobTask.ExecuteResult["scriptVersionNum"] = scriptVersionNum;

                        JobTask.ExecuteResult["jobLogs"] = JobTask.JobLogs;

                        // Submission comes before _ActionContinue, and the script gets 200 only after
                        // both return.
                        distributeActions._SubmitJobTask(state, message, JobTask.ExecuteResult);
                        distributeActions._ActionContinue();

                        resultStr = JsonConvert.SerializeObject(new
                        {
                            code = 200,
                            message = "Ok"
                        });
                    }
                    catch (Exception ex)
                    {
                        // The script is told of the failure, so it can report the job again.
                        log.Error(ex, "提交job信息失败！job={0}", JobTask.JobId);
                        resultStr = JsonConvert.SerializeObject(new { code = 500, message = ex.Message });
                    }
                    // The window's timeout report passes no callback.
                    if (javascriptCallback != null)
                    {
                        await javascriptCallback.ExecuteAsync(resultStr);
                    }
                }
            });
        }

        public void UpdateJobInfo( string jobData)
        {
            JObject jobInfo = JsonConvert.DeserializeObject<JObject>(jobData);
            JobTask.ExecuteResult.Merge(jobInfo);
        }

        /// <summary>
        /// Unlike the account-registration Log this runs synchronously; the entry format is the
        /// same.
        /// </summary>
        public void Log( string message, string type = "info")
        {
            DateTime log_dt = DateTime.Now;
            string datetime = $"{log_dt.ToLongTimeString()}.{log_dt.Millisecond}";
            JobTask.JobLogs.Add($"{datetime} [{type}]{message}\n");
            distributeActions._ShowLogMessage(type, message);
        }

        public void ActionContinue()
        {
             distributeActions._ActionContinue();
        }

        /// <summary>
        /// Normalizes both paths and appends a separator to the base so a sibling folder cannot
        /// pass: with base "C:\cache", "C:\cache2\a.jpg" fails because the prefix is "C:\cache\".
        /// Paths that cannot be resolved count as outside; an empty base means the current
        /// directory.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            try
            {
                string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The cache folder of one URL, named by the SHA-1 of the whole URL.
        /// </summary>
        private static string UrlCachePath(string cachePath, string url)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                return Path.Combine(cachePath, BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(url))).Replace("-", ""));
            }
        }

        private string GetFileName(string url)
        {
            if (url.IndexOf("?") > 0)
            {
                url = url.Substring(0, url.IndexOf("?"));
            }
            Regex reg = new Regex(@"/[^/]*$");
            Match match = reg.Match(url);
            if (match.Success)
                return match.Value.Substring(1);
            return "";
        }
    }
}
