/*
 * Tests the program's service helpers against an HttpListener that plays the program's server.
 * ServeOnce starts the listener and, on a pool task, answers exactly one request with a chosen
 * status and body. It returns that request's path and query, token header and body. Each test
 * calls ServeOnce first, then makes the blocking service call, then awaits the task to inspect
 * what was sent. Between tests, Dispose closes the listener so the next instance can take the
 * port.
 */
using Brasazo.Core.Common;
using Brasazo.Core.Service;
using Brasazo.Core.Util;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Brasazo.Tests
{
    /// <summary>
    /// The program's server is an HttpListener at the address that the shipped settings name
    /// (http://localhost:8084); one test at a time uses it.
    /// </summary>
    public class ServerTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public ServerTests()
        {
            // The prefix is only registered here. The listener starts in ServeOnce, so a test that
            // never calls ServeOnce has nothing listening on the port.
            listener.Prefixes.Add("http://localhost:8084/");
        }

        public void Dispose()
        {
            // xUnit builds a new instance for each test and disposes it afterwards, so closing
            // here frees the port for the next test.
            listener.Close();
        }

        /// <summary>Answers the next request; the task gives its path, token header and body.</summary>
        private Task<string[]> ServeOnce(int status, string answer)
        {
            // A test calls this twice. The second Start finds the listener already started and
            // returns without change.
            listener.Start();
            return Task.Run(() =>
            {
                // GetContext blocks the pool thread until the call under test connects, which is
                // why ServeOnce is called before the service method.
                HttpListenerContext context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                byte[] data = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
                // The token slot is null when the request carried no token header.
                return new[] { context.Request.Url.PathAndQuery, context.Request.Headers["token"], body };
            });
        }

        [Fact]
        public async Task ContentDistributeService_StartsAndSavesAJob_WithTheToken()
        {
            var seen = ServeOnce(200, "{\"Code\":200,\"Message\":\"ok\",\"Data\":{\"jobId\":\"7\",\"state\":10}}");
            BaseResponse<JObject> started = ContentDistributeService.StartDistributeJob("7", "tk");
            string[] request = await seen;
            // The service posts to "/api/distribute/job/start" with "tk" in the token header and
            // the job id in a JSON body.
            Assert.Equal(new[] { "/api/distribute/job/start", "tk" }, new[] { request[0], request[1] });
            Assert.Equal("7", (string)JObject.Parse(request[2])["jobId"]);
            Assert.Equal(200, started.Code);
            Assert.Equal("ok", started.Message);
            Assert.Equal(10, (int)started.Data["state"]);

            seen = ServeOnce(200, "{\"Code\":200,\"Message\":\"saved\"}");
            // The state "90", the message and the nested executeResult object must all arrive
            // unchanged in the saved body.
            BaseResponse<JObject> saved = ContentDistributeService.SaveDistributeJob("7", "90", "done", new JObject { ["url"] = "https://a.example/1" }, "tk");
            request = await seen;
            JObject body = JObject.Parse(request[2]);
            Assert.Equal(new[] { "/api/distribute/job/save", "tk" }, new[] { request[0], request[1] });
            Assert.Equal(new[] { "7", "90", "done", "https://a.example/1" },
                new[] { (string)body["jobId"], (string)body["state"], (string)body["message"], (string)body["executeResult"]["url"] });
            Assert.Equal("saved", saved.Message);
        }

        [Fact]
        public void ContentDistributeService_WithNoServer_AnswersNotOkWithTheReason()
        {
            // No ServeOnce runs, so the connection fails. The service must turn that into a
            // response with a Code other than 200 and a non-empty Message, not an exception.
            BaseResponse<JObject> response = ContentDistributeService.SaveDistributeJob("7", "91", "处理超时", new JObject(), "tk");
            Assert.NotEqual(200, response.Code);
            Assert.False(string.IsNullOrEmpty(response.Message));
        }

        [Fact]
        public async Task ToolboxService_RelaysTheServersCodeMessageAndData()
        {
            // The HTTP status is 200 but the body's Code is 401. The service must relay the body's
            // code, message and data, not the HTTP status.
            var seen = ServeOnce(200, "{\"Code\":401,\"Message\":\"未登录\",\"Data\":{\"collected\":false}}");
            BaseResponse<JObject> state = ToolboxService.GetCollectState("https://shop.example/", "tk");
            string[] request = await seen;
            Assert.Equal(new[] { "/api/toolbox/collect/state", "tk", "https://shop.example/" },
                new[] { request[0], request[1], (string)JObject.Parse(request[2])["url"] });
            Assert.Equal(401, state.Code);
            Assert.Equal("未登录", state.Message);
            Assert.False((bool)state.Data["collected"]);

            seen = ServeOnce(200, "{\"Code\":200,\"Message\":\"ok\",\"Data\":{\"collected\":true}}");
            BaseResponse<JObject> collected = ToolboxService.CollectWebsite(new JObject { ["mainUrl"] = "https://shop.example/" }, "tk");
            request = await seen;
            Assert.Equal("/api/toolbox/collect/website", request[0]);
            Assert.Equal("https://shop.example/", (string)JObject.Parse(request[2])["mainUrl"]);
            Assert.True((bool)collected.Data["collected"]);
        }

        [Fact]
        public async Task HttpClientUtil_SavesUnderTheLastPathSegment_AndAFailedDownloadLeavesNothing()
        {
            // A fresh folder under the temp path keeps runs apart. It is deleted at the end.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var seen = ServeOnce(200, "image-bytes");
            // The file name is the last path segment without the query, so "/files/a.jpg?x=1" is
            // saved as "a.jpg" in the folder.
            string saved = HttpClientUtil.DownloadImageToCache("http://localhost:8084/files/a.jpg?x=1", folder, 5000);
            await seen;
            Assert.Equal(Path.Combine(folder, "a.jpg"), saved);
            Assert.Equal("image-bytes", File.ReadAllText(saved));

            seen = ServeOnce(404, "missing");
            // A 404 answer makes the download return an empty string, and no "b.mp4" is left in
            // the folder.
            Assert.Equal("", HttpClientUtil.DownloadFileToCache("http://localhost:8084/files/b.mp4", folder, 5000));
            await seen;
            Assert.False(File.Exists(Path.Combine(folder, "b.mp4")));
            Directory.Delete(folder, true);
        }
    }
}
