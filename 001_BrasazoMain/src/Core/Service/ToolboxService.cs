using Brasazo.Core.Common;
using Brasazo.Core.Util;
using Newtonsoft.Json.Linq;

namespace Brasazo.Core.Service
{
    /// <summary>
    /// The toolbox's questions to the server about the website open in a tab.
    /// </summary>
    public class ToolboxService
    {
        public static BaseResponse<JObject> GetCollectState(string url, string token)
        {
            return HttpClientUtil.PostJson("/api/toolbox/collect/state", new { url }, token);
        }

        public static BaseResponse<JObject> CollectWebsite(JObject formData, string token)
        {
            return HttpClientUtil.PostJson("/api/toolbox/collect/website", formData, token);
        }
    }
}
