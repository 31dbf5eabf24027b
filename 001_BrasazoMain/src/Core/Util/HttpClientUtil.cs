using Brasazo.Core.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Brasazo.Core.Util
{
    public class HttpClientUtil
    {
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public static string DownloadImageToCache(string url, string cacheFolder, int timeout)
        {
            return DownloadFileToCache(url, cacheFolder, timeout);
        }

        /// <summary>
        /// Saves the URL's content into cacheFolder under the last segment of its path, the query
        /// left out, and returns that file's path; on failure logs, removes what was written and
        /// returns "".
        /// </summary>
        public static string DownloadFileToCache(string url, string cacheFolder, int timeout)
        {
            string filePath = null;
            try
            {
                filePath = Path.Combine(cacheFolder, Path.GetFileName(new Uri(url).AbsolutePath));
                Directory.CreateDirectory(cacheFolder);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = timeout;
                request.ReadWriteTimeout = timeout;
                using (WebResponse response = request.GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = File.Create(filePath))
                {
                    input.CopyTo(output);
                }
                return filePath;
            }
            catch (Exception ex)
            {
                log.Error(ex, "下载失败！url={0}, 保存路径={1}", url, filePath);
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                return "";
            }
        }

        /// <summary>
        /// POSTs body as JSON to the server's path with the header "token", and reads the answer. A
        /// request that fails answers Code -1 with the reason as Message.
        /// </summary>
        public static BaseResponse<JObject> PostJson(string path, object body, string token)
        {
            string url = GarmetiaUtil.url(path);
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/json;charset=UTF-8";
                request.Headers["token"] = token ?? "";
                byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    return JsonConvert.DeserializeObject<BaseResponse<JObject>>(reader.ReadToEnd());
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "请求失败！url={0}", url);
                return new BaseResponse<JObject>() { Code = -1, Message = ex.Message };
            }
        }
    }
}
