/*
 * Adds two properties to each Serilog event so that log lines can match the IpPbx trace layout:
 * the level as a fixed seven-character word and the managed thread id padded to four digits.
 * WithIpPbxContext registers the private enricher on a logger configuration, and Serilog then
 * calls Enrich for every event it writes.
 */
using System.Threading;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Beldanix.Utility
{
    /// <summary>
    /// Serilog enrichment with the properties of the IpPbx trace line: the level as the traces spell
    /// it ({IpPbxLogLevel}) and the managed thread id ({IpPbxThreadId}).
    /// </summary>
    public static class IpPbxLoggerEnrichment
    {
        public static LoggerConfiguration WithIpPbxContext(this LoggerEnrichmentConfiguration enrichmentConfiguration)
        {
            return enrichmentConfiguration.With(new IpPbxContextEnricher());
        }

        private sealed class IpPbxContextEnricher : ILogEventEnricher
        {
            public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
            {
                // AddPropertyIfAbsent keeps any value the event already carries under this name.
                logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("IpPbxLogLevel", ToTraceLevel(logEvent.Level)));
                // "D4" pads to at least four digits: id 7 gives "0007", while ids above 9999 come
                // out longer.
                logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("IpPbxThreadId", Thread.CurrentThread.ManagedThreadId.ToString("D4")));
            }

            private static string ToTraceLevel(LogEventLevel level)
            {
                switch (level)
                {
                    case LogEventLevel.Verbose:
                        return "Verbose";
                    case LogEventLevel.Debug:
                        return "Debug  ";
                    case LogEventLevel.Information:
                        return "Info   ";
                    case LogEventLevel.Warning:
                        return "Warning";
                    // Error and Fatal both reach this branch, so a Fatal event is also written as
                    // "Error  ".
                    default:
                        return "Error  ";
                }
            }
        }
    }
}
