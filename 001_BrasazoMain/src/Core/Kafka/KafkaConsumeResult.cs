using Confluent.Kafka;

namespace Brasazo.Core.Kafka
{
    /// <summary>
    /// One message as the listener hands it on; Commit() commits it for the consumer group.
    /// </summary>
    public class KafkaConsumeResult
    {
        private readonly IConsumer<string, string> consumer;
        private readonly ConsumeResult<string, string> result;

        public KafkaConsumeResult(IConsumer<string, string> consumer, ConsumeResult<string, string> result)
        {
            this.consumer = consumer;
            this.result = result;
        }

        public long Offset
        {
            get { return result.Offset.Value; }
        }

        public string Key
        {
            get { return result.Message.Key; }
        }

        public string Message
        {
            get { return result.Message.Value; }
        }

        public void Commit()
        {
            consumer.Commit(result);
        }
    }
}
