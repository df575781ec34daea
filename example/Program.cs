/*
 * Builds configuration from appsettings.json in the app's base directory, registers console
 * logging and the queue service, then resolves IQueueService and runs one pass on a single queue:
 * two sends, two receives, a send of null and a deletion. Every call happens inside the using
 * block because the provider, and whatever it created, is disposed when the block ends.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;

namespace Synergy.Core.QueueService.Example
{
    /// <summary>
    /// Uses the library as a caller does: registers it from appsettings.json, then sends,
    /// receives and deletes on one queue.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // AddJsonFile is not marked optional, so Build throws if appsettings.json was not
            // copied to the output folder.
            var configuration = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json")
                .Build();

            var services = new ServiceCollection();
            services.AddLogging(builder => builder.AddConsole());
            services.AddQueueService(configuration);

            using (var provider = services.BuildServiceProvider())
            {
                var queueService = provider.GetRequiredService<IQueueService>();
                var queueName = "example.queue";

                Console.WriteLine("Send 1: " + queueService.Send(queueName, new QueueItem<string> { Id = "1", Message = "first" }));
                Console.WriteLine("Send 2: " + queueService.Send(queueName, new QueueItem<string> { Id = "2", Message = "second" }));

                // Two receives match the two sends above, so items 1 and 2 come back in the order
                // sent, as the tests check.
                for (var i = 0; i < 2; i++)
                {
                    var item = queueService.Recieve<QueueItem<string>>(queueName);
                    Console.WriteLine("Recieve: " + item.Id + " " + item.Message);
                }

                // A null item shows the failure path; the tests expect false here rather than an
                // exception.
                Console.WriteLine("Send null: " + queueService.Send<QueueItem<string>>(queueName, null));
                Console.WriteLine("DeleteQueue: " + queueService.DeleteQueue(queueName));
            }
        }
    }
}
