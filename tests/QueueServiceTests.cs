/*
 * Checks the queue service through the same registration a program uses: items come back in order
 * sent, a null item is refused, a message that does not fit is consumed and returned as null,
 * deletion drops pending items, and a malformed broker address fails in different ways per call.
 * Each test builds its own provider from in-memory settings and uses its own queue name, since
 * queues are keyed by name and a shared name could leak items between tests.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using Xunit;

namespace Synergy.Core.QueueService.Tests
{
    /// <summary>
    /// Each test gets its IQueueService as a program does, from settings, and uses its own queue.
    /// </summary>
    public class QueueServiceTests
    {
        /// <summary>
        /// The default address is well formed; only the last test passes a malformed one, to reach
        /// the failure paths.
        /// </summary>
        private static IQueueService CreateQueueService(string brokerUri = "tcp://localhost:61616")
        {
            var configuration = new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string>
                {
                    ["QueueConfiguration:BrokerUri"] = brokerUri,
                    ["QueueConfiguration:UserName"] = "admin",
                    ["QueueConfiguration:Password"] = "admin"
                })
                .Build();

            var services = new ServiceCollection();
            services.AddLogging();
            services.AddQueueService(configuration);
            return services.BuildServiceProvider().GetRequiredService<IQueueService>();
        }

        [Fact]
        public void SendThenRecieve_ReturnsItemsInOrderSent()
        {
            var queueService = CreateQueueService();

            Assert.True(queueService.Send("orders", new QueueItem<int> { Id = "1", Message = 10 }));
            Assert.True(queueService.Send("orders", new QueueItem<int> { Id = "2", Message = 20 }));

            // One FIFO queue per name: the first item sent is the first received, so first holds
            // ("1", 10) and second holds ("2", 20).
            var first = queueService.Recieve<QueueItem<int>>("orders");
            var second = queueService.Recieve<QueueItem<int>>("orders");
            Assert.Equal(("1", 10), (first.Id, first.Message));
            Assert.Equal(("2", 20), (second.Id, second.Message));
        }

        [Fact]
        public void Send_NullItem_ReturnsFalse()
        {
            Assert.False(CreateQueueService().Send<QueueItem<string>>("nulls", null));
        }

        [Fact]
        public void Recieve_JsonThatDoesNotFit_ReturnsDefaultAndConsumesMessage()
        {
            var queueService = CreateQueueService();
            // A bare string cannot be read as a QueueItem, so the first Recieve yields null yet
            // still removes it; the second then gets item 2 rather than the string again.
            queueService.Send("mixed", "not an item");
            queueService.Send("mixed", new QueueItem<string> { Id = "2", Message = "fits" });

            Assert.Null(queueService.Recieve<QueueItem<string>>("mixed"));
            Assert.Equal("2", queueService.Recieve<QueueItem<string>>("mixed").Id);
        }

        [Fact]
        public void DeleteQueue_DropsPendingItems()
        {
            var queueService = CreateQueueService();
            queueService.Send("deleted", new QueueItem<string> { Id = "1", Message = "dropped" });

            // Deleting the name drops item 1, so after the later Send recreates the queue, Recieve
            // returns item 2.
            Assert.True(queueService.DeleteQueue("deleted"));

            queueService.Send("deleted", new QueueItem<string> { Id = "2", Message = "kept" });
            Assert.Equal("2", queueService.Recieve<QueueItem<string>>("deleted").Id);
        }

        [Fact]
        public void MalformedBrokerUri_SendAndRecieveFailQuietly_DeleteQueueThrows()
        {
            // "not a uri" fails Uri parsing; Send and Recieve are expected to absorb that error
            // and return false and null, while DeleteQueue lets the UriFormatException through.
            var queueService = CreateQueueService("not a uri");

            Assert.False(queueService.Send("broken", new QueueItem<string> { Id = "1", Message = "lost" }));
            Assert.Null(queueService.Recieve<QueueItem<string>>("broken"));
            Assert.Throws<UriFormatException>(() => queueService.DeleteQueue("broken"));
        }
    }
}
