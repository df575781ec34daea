/*
 * Holds the broker URI and credentials bound from configuration.
 */
namespace Synergy.Core.QueueService
{
    public class QueueConfiguration
    {
        public string BrokerUri { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
