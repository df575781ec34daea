/*
 * Defines sending, receiving and deleting named queues with generic item types.
 */
namespace Synergy.Core.QueueService
{
    public interface IQueueService
    {
        bool Send<T>(string queueName, T queueItem);

        T Recieve<T>(string queueName);

        bool DeleteQueue(string queueName);
    }
}
