using System.IO;
using System.Net;
using System.Text;

namespace Brasazo.UpdateAgent
{
    /// <summary>
    /// The agent's requests to the server. Failures throw, so the caller's catch reports them.
    /// </summary>
    public class HttpClientUtil
    {
        /// <summary>
        /// POSTs the JSON body and returns the answer's text.
        /// </summary>
        public static string DoPost(string url, string body)
        {
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/json;charset=UTF-8";
                return client.UploadString(url, body);
            }
        }

        /// <summary>
        /// Saves the URL's content at filePath, each wait on the server bounded by timeout (ms).
        /// </summary>
        public static void DownloadFileToCache(string url, string filePath, int timeout)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = timeout;
            request.ReadWriteTimeout = timeout;
            using (WebResponse response = request.GetResponse())
            using (Stream input = response.GetResponseStream())
            using (FileStream output = File.Create(filePath))
            {
                input.CopyTo(output);
            }
        }
    }
}
