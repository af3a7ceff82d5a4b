// Stand-in for Volo.Abp.EventBus (not served here). The message broker is a server we do not have:
// each published event is written to the log, its type name and its JSON.
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.EventBus.Distributed
{
    public interface IDistributedEventBus
    {
        Task PublishAsync<TEvent>(TEvent eventData);
    }

    public class LoggingDistributedEventBus : IDistributedEventBus, ISingletonDependency
    {
        private readonly ILogger<LoggingDistributedEventBus> _logger;

        public LoggingDistributedEventBus(ILogger<LoggingDistributedEventBus> logger)
        {
            _logger = logger;
        }

        public Task PublishAsync<TEvent>(TEvent eventData)
        {
            _logger.LogInformation("Published {EventType}: {EventJson}", typeof(TEvent).FullName, JsonSerializer.Serialize(eventData));
            return Task.CompletedTask;
        }
    }
}
