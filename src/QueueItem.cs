/*
 * Pairs a string Id with a typed message payload.
 */
namespace Synergy.Core.QueueService
{
    public class QueueItem<TData> 
    {
        public string Id { get; set; }
        public TData Message { get; set; }
    }
}
