/*
 * Runs the program's KafkaConsumer against an in-process mock cluster created by the librdkafka
 * setting "test.mock.num.brokers". The test reads the broker address from the cluster metadata and
 * produces two keyed messages to partition 0. A first consumer in group1, with auto commit off,
 * commits only k1. A second consumer in the same group must then start at k2, which shows that the
 * manual commit was stored.
 */
using Brasazo.Core.Kafka;
using Confluent.Kafka;
using System;
using System.Collections.Concurrent;
using System.Linq;
using Xunit;

namespace Brasazo.Tests
{
    public class KafkaConsumerTests
    {
        [Fact]
        public void ListenAsync_DeliversInOrder_AndACommittedMessageIsNotDeliveredAgain()
        {
            var producerConfig = new ProducerConfig();
            producerConfig.Set("test.mock.num.brokers", "1");
            // The mock cluster lives in this producer's handle, so every step must run before the
            // using block disposes it.
            using (var producer = new ProducerBuilder<string, string>(producerConfig).Build())
            {
                string servers;
                // The admin client shares the producer's handle, so it sees the mock brokers and
                // can list their host:port pairs.
                using (var admin = new DependentAdminClientBuilder(producer.Handle).Build())
                {
                    servers = string.Join(",", admin.GetMetadata(TimeSpan.FromSeconds(10)).Brokers.Select(b => $"{b.Host}:{b.Port}"));
                }
                var partition = new TopicPartition("distribute.jobs", 0);
                producer.ProduceAsync(partition, new Message<string, string> { Key = "k1", Value = "{\"jobId\":\"1\"}" }).Wait();
                producer.ProduceAsync(partition, new Message<string, string> { Key = "k2", Value = "{\"jobId\":\"2\"}" }).Wait();
                var subscribers = new[] { new KafkaSubscriber() { Topic = "distribute.jobs", Partition = 0 } };

                var received = new BlockingCollection<Tuple<long, string, string>>();
                // ListenAsync's task is awaited before reading. The test then waits on the
                // BlockingCollection with a timeout instead of assuming delivery has finished.
                new KafkaConsumer("group1", new[] { servers }) { EnableAutoCommit = false }.ListenAsync(subscribers, result =>
                {
                    if (result.Key == "k1")
                    {
                        result.Commit();
                    }
                    received.Add(Tuple.Create(result.Offset, result.Key, result.Message));
                }).Wait();

                Assert.True(received.TryTake(out var first, 30000));
                Assert.True(received.TryTake(out var second, 30000));
                Assert.Equal(Tuple.Create(0L, "k1", "{\"jobId\":\"1\"}"), first);
                Assert.Equal(Tuple.Create(1L, "k2", "{\"jobId\":\"2\"}"), second);

                var again = new BlockingCollection<string>();
                new KafkaConsumer("group1", new[] { servers }) { EnableAutoCommit = false }.ListenAsync(subscribers, result => again.Add(result.Key)).Wait();
                Assert.True(again.TryTake(out var key, 30000));
                // The committed offset after k1 is 1, so the new consumer in group1 resumes at
                // offset 1, which is k2.
                Assert.Equal("k2", key);
            }
        }
    }
}
