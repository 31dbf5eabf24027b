using Brasazo.Core.Common;
using Brasazo.Core.Util;
using Newtonsoft.Json.Linq;

namespace Brasazo.Core.Service
{
    /// <summary>
    /// The server's side of a publishing job: fetching it to start, and saving its outcome.
    /// </summary>
    public class ContentDistributeService
    {
        public static BaseResponse<JObject> StartDistributeJob(string jobId, string token)
        {
            return HttpClientUtil.PostJson("/api/distribute/job/start", new { jobId }, token);
        }

        public static BaseResponse<JObject> SaveDistributeJob(string jobId, string state, string message, JObject executeResult, string token)
        {
            return HttpClientUtil.PostJson("/api/distribute/job/save", new { jobId, state, message, executeResult }, token);
        }
    }
}
