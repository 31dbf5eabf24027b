/*
 * Declares delegate types for the calls between the script layer and the windows hosting it;
 * several match calls made in the managers here, such as NewTabDelegate for _NewTab(url, setting),
 * GetMainUrl for _GetMainUrl and SubmitJobTaskDelegate for _SubmitJobTask(state, message,
 * executeInfo). The class holds no state and has no members besides these nested types.
 */
using System.Collections.Generic;

namespace Brasazo.Main.Script
{
    public class ScriptDelegateHelper
    {
        public delegate void ActionContinueDelegate();

        public delegate void ActionHaltDelegate();

        public delegate void AddWebAccountHandlerDelegate(Core.Entity.WebAccountLoginDto accountLoginInfo, CefSharp.IJavascriptCallback javascriptCallback);

        public delegate void CloseToolboxDelegate();

        public delegate void ExitTaskDelegate(bool success);

        /// <summary>
        /// Carries the CefSharp download item together with its before-download callback, which is
        /// what decides where a download is saved before it continues.
        /// </summary>
        public delegate void FolderBrowserDialogDelegate(CefSharp.DownloadItem downloadItem, CefSharp.IBeforeDownloadCallback callback);

        public delegate string GetMainUrl();

        /// <summary>
        /// Takes the script's parameter text unparsed and returns the JObject that the toolbox
        /// sends back as data.
        /// </summary>
        public delegate Newtonsoft.Json.Linq.JObject GetWebsiteInfo(string paramData);

        public delegate void MainBrowserTitleChangeDelegate(string title);

        public delegate void MainBrowserUrlChangeDelegate(string url);

        public delegate void MainTabTitleUrlSettingDelegate(string title, string url);

        public delegate void ManualConfirmDelegate();

        public delegate void NewTabDelegate(string url, Core.Entity.RequestSessionSetting sessionSetting);

        public delegate void ReleaseWorkerWindowDelegate(long workerNo, bool releaseInstance);

        public delegate void ScheduleDistributeTaskDelegate(List<Core.Distribute.DistributeTask> taskList);

        public delegate void ShowLogMessageDelegate(string type, string message);

        public delegate void ShowNotificationDelegate(int type, string title, string content);

        public delegate void ShowProcessingMessageDelegate(string message);

        public delegate void StartNewWorkerWindowDelegate(Core.Distribute.DistributeTask distributeTask);

        public delegate void StartOpenAccountDelegate(Core.Entity.WebAccountLoginDto accountLoginInfo);

        /// <summary>
        /// state and message are the strings read from the job JSON; executeInfo is the job's
        /// merged result object.
        /// </summary>
        public delegate void SubmitJobTaskDelegate(string state, string message, Newtonsoft.Json.Linq.JObject executeInfo);

        public delegate void SwitchDevModeDelegate();

        public delegate void SwitchToolboxDelegate();

        public delegate void TryLoginDelegate(string paramData, CefSharp.IJavascriptCallback javascriptCallback);

        public delegate void UpdateLoginUserInfoDelegate(Core.Entity.UserInfo userInfo);

        public delegate void UpdateTitleDelegate(string title, string url);
    }
}
