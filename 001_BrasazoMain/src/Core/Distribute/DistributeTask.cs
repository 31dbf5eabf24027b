using Newtonsoft.Json.Linq;

namespace Brasazo.Core.Distribute
{
    /// <summary>
    /// One publishing job as it runs: the job read from the server, the Kafka offset it came with,
    /// and the result and log lines gathered for the report.
    /// </summary>
    public class DistributeTask
    {
        public string JobId { get; set; }
        public JObject JobInfo { get; set; }
        public JObject ExecuteResult { get; set; } = new JObject();
        public JArray JobLogs { get; set; } = new JArray();
        public long Offset { get; set; }
        public int Status { get; set; }
        public bool Fin { get; set; }
    }
}
