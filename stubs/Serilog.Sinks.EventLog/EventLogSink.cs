// Stand-in for the Serilog event log sink package: WriteTo.EventLog(source, logName) writes each
// event through System.Diagnostics.EventLog under the given source, creating the source in the
// given log when it does not exist yet.
using System;
using System.Diagnostics;
using System.IO;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Debugging;
using Serilog.Events;
using Serilog.Formatting;
using Serilog.Formatting.Display;

namespace Serilog
{
    public static class LoggerConfigurationEventLogExtensions
    {
        private const string DefaultOutputTemplate = "{Message}{NewLine}{Exception}";

        public static LoggerConfiguration EventLog(
            this LoggerSinkConfiguration loggerConfiguration,
            string source,
            string logName = null,
            string outputTemplate = DefaultOutputTemplate,
            LogEventLevel restrictedToMinimumLevel = LevelAlias.Minimum)
        {
            if (loggerConfiguration == null)
            {
                throw new ArgumentNullException(nameof(loggerConfiguration));
            }

            return loggerConfiguration.Sink(new EventLogSink(source, logName ?? "Application", new MessageTemplateTextFormatter(outputTemplate)), restrictedToMinimumLevel);
        }
    }

    internal sealed class EventLogSink : ILogEventSink
    {
        // An event log entry holds at most 31839 characters.
        private const int MaximumMessageLength = 31839;

        private readonly ITextFormatter formatter;
        private readonly string logName;
        private readonly string source;
        private bool sourceChecked;

        public EventLogSink(string source, string logName, ITextFormatter formatter)
        {
            this.source = source ?? throw new ArgumentNullException(nameof(source));
            this.logName = logName;
            this.formatter = formatter;
        }

        public void Emit(LogEvent logEvent)
        {
            var writer = new StringWriter();
            this.formatter.Format(logEvent, writer);
            var message = writer.ToString();
            if (message.Length > MaximumMessageLength)
            {
                message = message.Substring(0, MaximumMessageLength);
            }

            try
            {
                if (!this.sourceChecked)
                {
                    if (!System.Diagnostics.EventLog.SourceExists(this.source))
                    {
                        System.Diagnostics.EventLog.CreateEventSource(this.source, this.logName);
                    }

                    this.sourceChecked = true;
                }

                // This stub writes every entry with event ID 0. The real sink by default derives
                // the event ID from a hash of the message template.
                System.Diagnostics.EventLog.WriteEntry(this.source, message, ToEntryType(logEvent.Level));
            }
            catch (Exception ex)
            {
                SelfLog.WriteLine("Writing to event log {0} as source {1} failed: {2}", this.logName, this.source, ex);
            }
        }

        private static EventLogEntryType ToEntryType(LogEventLevel level)
        {
            switch (level)
            {
                case LogEventLevel.Error:
                case LogEventLevel.Fatal:
                    return EventLogEntryType.Error;
                case LogEventLevel.Warning:
                    return EventLogEntryType.Warning;
                default:
                    return EventLogEntryType.Information;
            }
        }
    }
}
