// Stand-in for the CDS shared library's tracing: a trace source per module and class, written
// through System.Diagnostics.Trace under a TraceSwitch named after the module.
using System;
using System.Diagnostics;

namespace SWConfigDataSharedLib.Tracing
{
    public enum TraceModules
    {
        CDS,
        Configuration
    }

    public class STraceInfo
    {
        private readonly string prefix;

        public STraceInfo(TraceModules module, Type type)
        {
            this.prefix = module + " " + type.Name;
            this.TraceSwitch = new TraceSwitch(module.ToString(), module + " tracing", "Warning");
        }

        public TraceSwitch TraceSwitch { get; }

        public void Trace(string message) => this.Write(TraceLevel.Info, null, message, null);

        public void Trace(string method, string format, params object[] args) => this.Write(TraceLevel.Info, method, format, args);

        public void TraceInfo(string message) => this.Write(TraceLevel.Info, null, message, null);

        public void TraceInfo(string method, string format, params object[] args) => this.Write(TraceLevel.Info, method, format, args);

        public void TraceVerbose(string message) => this.Write(TraceLevel.Verbose, null, message, null);

        public void TraceVerbose(string method, string format, params object[] args) => this.Write(TraceLevel.Verbose, method, format, args);

        public void TraceWarning(string message) => this.Write(TraceLevel.Warning, null, message, null);

        public void TraceWarning(string method, string format, params object[] args) => this.Write(TraceLevel.Warning, method, format, args);

        public void TraceError(string message) => this.Write(TraceLevel.Error, null, message, null);

        public void TraceError(string method, string format, params object[] args) => this.Write(TraceLevel.Error, method, format, args);

        public void TraceException(Exception exception) => this.TraceException(TraceLevel.Error, exception, false);

        public void TraceException(Exception exception, bool withStackTrace) => this.TraceException(TraceLevel.Error, exception, withStackTrace);

        public void TraceException(TraceLevel level, Exception exception, bool withStackTrace)
        {
            this.Write(level, null, withStackTrace ? exception.ToString() : exception.GetType().Name + ": " + exception.Message, null);
        }

        internal void Write(TraceLevel level, string method, string format, object[] args)
        {
            if (this.TraceSwitch.Level < level)
            {
                return;
            }
            var text = args == null || args.Length == 0 ? format : string.Format(format, args);
            System.Diagnostics.Trace.WriteLine(string.Format("{0:u} {1} {2}{3}: {4}", DateTime.Now, level, this.prefix,
                method == null ? string.Empty : "." + method, text));
        }
    }
}
