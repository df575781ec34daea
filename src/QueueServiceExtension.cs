using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Synergy.Core.QueueService
{
    public static class QueueServiceExtension
    {
        /// <summary>
        /// Call once at startup; the settings are read a single time and shared.
        /// </summary>
        public static void AddQueueService(this IServiceCollection services
, IConfiguration configuration)
        {
            //Read Configuration here from appsettings
            var queueConfig = configuration.GetSection("QueueConfiguration").Get<QueueConfiguration>();
            // If the section is missing, queueConfig is null and AddSingleton throws
            // ArgumentNullException.
            services.AddSingleton<QueueConfiguration>(queueConfig);

            // Transient is cheap here because the service holds only settings.
            services.AddTransient<IQueueService, ActiveMQService>();
        }
    }
}
