/*
 * Exposes toolbox operations to page scripts in the CefSharp browser, handing each to
 * ToolboxActions or ToolboxService and replying through the page's JavaScript callback. Callback
 * methods run on a background task, build an anonymous result with code, msg and usually data,
 * serialize it with Json.NET, execute the callback once and then dispose it. The collection calls
 * pass the account token from GlobalConf.accountSetting, so a signed-in account is expected before
 * they are used.
 */
using CefSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using NLog;
using Brasazo.Core.Common;
using Brasazo.Core.Conf;
using Brasazo.Core.Distribute;
using Brasazo.Core.Entity;
using Brasazo.Core.Service;
using Brasazo.Main.Delegate;
using Brasazo.Main.Handler;
using System;
using System.Threading.Tasks;

namespace Brasazo.Main.Script
{
    class ToolboxScriptCallbackManager : ScriptCallbackManager
    {
        /// <summary>
        /// Supplied by the host; every method below routes its work through it.
        /// </summary>
        public ToolboxActions toolboxActions;

        public ToolboxScriptCallbackManager(CefSharp.Wpf.ChromiumWebBrowser webBrowser, ToolboxActions toolboxActions) : base(webBrowser)
        {
            this.toolboxActions = toolboxActions;
        }

        public void OpenTab(  string url, IJavascriptCallback javascriptCallback)
        {
            // Work runs on a thread-pool task so the page call returns at once; the result reaches
            // the script only through the callback.
            Task.Factory.StartNew(async () =>
            {
                // The using block disposes the callback after it has run, so each callback is
                // answered at most once.
                using (javascriptCallback)
                {
                    // The reply is 200 whatever the tab does, since nothing from _NewTab is
                    // checked.
                    toolboxActions._NewTab(url, RequestSessionSetting.DefaultSetting);

                    var result = new
                    {
                        code = 200,
                        msg = "Ok",
                    };
                    var msg = JsonConvert.SerializeObject(result);
                    await javascriptCallback.ExecuteAsync(msg);
                }
            });
        }

        public void ExeUserInfo( IJavascriptCallback javascriptCallback)
        {
            Task.Factory.StartNew(async () =>
            {
                using (javascriptCallback)
                {
                    // Serializes to an empty JSON object, so the script always receives "{}".
                    var result = new
                    {
                    };
                    var resultStr = JsonConvert.SerializeObject(result);
                    await javascriptCallback.ExecuteAsync(resultStr);
                }
            });
        }

        public void CloseToolbox()
        {
            Task.Factory.StartNew(async () =>
            {
                toolboxActions._CloseToolbox();
            });
        }

        public void GetWebsiteInfo( string paramData, IJavascriptCallback javascriptCallback)
        {
            Task.Factory.StartNew(async () =>
            {
                using (javascriptCallback)
                {
                    // paramData is handed on unparsed; the returned JObject becomes the reply's
                    // data.
                    JObject data = toolboxActions._GetWebsiteInfo(paramData);
                    var result = new
                    {
                        code = 200,
                        msg = "Ok",
                        data = data,
                    };
                    var msg = JsonConvert.SerializeObject(result);
                    await javascriptCallback.ExecuteAsync(msg);
                }
            });
        }

        /// <summary>
        /// Looks up the state for the URL returned by _GetMainUrl and relays the service's own
        /// code, message and data rather than a fixed 200.
        /// </summary>
        public void GetCollectState( IJavascriptCallback javascriptCallback)
        {
            Task.Factory.StartNew(async () =>
            {
                using (javascriptCallback)
                {
                    //获取当前网站采集状态
                    BaseResponse<JObject> resp = ToolboxService.GetCollectState((toolboxActions._GetMainUrl()), GlobalConf.accountSetting.Token);
                    //通知
                    var result = new
                    {
                        code = resp.Code,
                        msg = resp.Message,
                        data = resp.Data,
                    };
                    var msg = JsonConvert.SerializeObject(result);
                    await javascriptCallback.ExecuteAsync(msg);
                }
            });
        }

        /// <summary>
        /// paramData must be a JSON object string; the parsed object goes to the service unchanged
        /// with the token, and the service's code, message and data are passed back.
        /// </summary>
        public void CollectWebsite(  string paramData, IJavascriptCallback javascriptCallback)
        {
            Task.Factory.StartNew(async () =>
            {
                using (javascriptCallback)
                {
                    //采集或者取消当前网站
                    JObject formData = JsonConvert.DeserializeObject<JObject>(paramData);
                    BaseResponse<JObject> resp = ToolboxService.CollectWebsite(formData, GlobalConf.accountSetting.Token);
                    var result = new
                    {
                        code = resp.Code,
                        msg = resp.Message,
                        data = resp.Data,
                    };
                    var msg = JsonConvert.SerializeObject(result);
                    await javascriptCallback.ExecuteAsync(msg);
                }
            });
        }
    }
}
