namespace Brasazo.Core.Kafka
{
    /// <summary>
    /// One topic partition to listen to.
    /// </summary>
    public class KafkaSubscriber
    {
        public string Topic { get; set; }
        public int Partition { get; set; }
    }
}
