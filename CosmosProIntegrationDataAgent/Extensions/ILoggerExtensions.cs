/*
 * Adds a Serilog shortcut that tags log events with a SourceContext string.
 */
using Serilog;

namespace CosmosProIntegrationDataAgent.Extensions
{
    public static class ILoggerExtensions
    {
        public static ILogger ForContext(this ILogger logger, string context) => logger.ForContext("SourceContext", context);
    }
}
