/*
 * Strips the --noTraceFile switch from the arguments and configures Serilog accordingly. It then
 * builds the engine and parser and returns the parser's exit code.
 */
using ImTools;
using Beldanix.Utility;
using Serilog;
using Serilog.Events;
using Serilog.Filters;
using System;

namespace Beldanix.Cli
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var filteredargs = args.Remove("--noTraceFile");
            // Must run before the parser is created, which captures the logger at construction. A
            // shorter filtered array means the switch was present.
            InitLogging(args.Length != filteredargs.Length);

            // The engine is disposed only after Parse returns, and Parse blocks until the handler
            // completes.
            using var engine = new CommandlineEngine();
            var parser = new CommandlineParser(engine);
            return parser.Parse(filteredargs);
        }

        private static void InitLogging(bool noTraceFile = false)
        {
            var productName = Properties.Settings.Default.ProductName;
            var cfg = new LoggerConfiguration()
                .ReadFrom.AppSettings()
                .Enrich.WithIpPbxContext()
                .WriteTo.Console(restrictedToMinimumLevel: LogEventLevel.Verbose, outputTemplate: "{Timestamp:dd HH:mm:ss.fff} {IpPbxLogLevel} {IpPbxThreadId} {SourceContext} {Message}{NewLine}{Exception}")
                .WriteTo.Logger(lc => lc
                    .Filter.ByIncludingOnly(Matching.WithProperty("EventLog"))
                    .WriteTo.EventLog("BELDANIX", productName));

            // The file sink is added from the "filelogger" settings unless the switch was given.
            Log.Logger = noTraceFile
                ? cfg.CreateLogger()
                : cfg.ReadFrom.AppSettings("filelogger")
                     .CreateLogger();
        }
    }
}
