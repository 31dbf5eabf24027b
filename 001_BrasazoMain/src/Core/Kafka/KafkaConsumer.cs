using Confluent.Kafka;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Brasazo.Core.Kafka
{
    /// <summary>
    /// Listens to topic partitions for a consumer group. A partition starts at the group's
    /// committed offset, or at its beginning when the group has none.
    /// </summary>
    public class KafkaConsumer
    {
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        private readonly string groupId;
        private readonly string[] servers;

        public bool EnableAutoCommit { get; set; } = true;

        public KafkaConsumer(string groupId, string[] servers)
        {
            this.groupId = groupId;
            this.servers = servers;
        }

        /// <summary>
        /// The task ends once listening has started; the messages then reach the callback on one
        /// background thread, one at a time and in order. An exception from the callback is logged
        /// and the next message follows.
        /// </summary>
        public Task ListenAsync(IEnumerable<KafkaSubscriber> subscribers, Action<KafkaConsumeResult> callback)
        {
            return Task.Run(() =>
            {
                ConsumerConfig config = new ConsumerConfig()
                {
                    BootstrapServers = string.Join(",", servers),
                    GroupId = groupId,
                    EnableAutoCommit = EnableAutoCommit,
                    AutoOffsetReset = AutoOffsetReset.Earliest,
                };
                IConsumer<string, string> consumer = new ConsumerBuilder<string, string>(config).Build();
                consumer.Assign(subscribers.Select(s => new TopicPartition(s.Topic, s.Partition)));
                new Thread(() => Listen(consumer, callback)) { IsBackground = true }.Start();
            });
        }

        private void Listen(IConsumer<string, string> consumer, Action<KafkaConsumeResult> callback)
        {
            while (true)
            {
                try
                {
                    callback(new KafkaConsumeResult(consumer, consumer.Consume()));
                }
                catch (Exception ex)
                {
                    log.Error(ex, "kafka 消息处理异常");
                }
            }
        }
    }
}
