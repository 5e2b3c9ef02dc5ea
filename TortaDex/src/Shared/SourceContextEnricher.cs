using Serilog.Core;
using Serilog.Events;

namespace Shared.Services;

/// <summary>
/// Adds ClassName, the short class name of SourceContext, to each event.
/// </summary>
public sealed class SourceContextEnricher : ILogEventEnricher
{
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        if (logEvent.Properties.TryGetValue("SourceContext", out var value) && value is ScalarValue { Value: string sourceContext })
        {
            logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty("ClassName", sourceContext[(sourceContext.LastIndexOf('.') + 1)..]));
        }
    }
}
