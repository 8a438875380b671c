// Stand-in for the CDS shared library's trace helpers.
using System;
using System.Diagnostics;

namespace SWConfigDataSharedLib.Tracing
{
    public static class STrace
    {
        /// <summary>
        /// Writes every line of a text block (e.g. a tool's output) at the given level.
        /// </summary>
        public static void WriteBlock(STraceInfo trace, TraceLevel level, string block)
        {
            foreach (var line in (block ?? string.Empty).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                trace.Write(level, null, line, null);
            }
        }

        public static string GetCurrentMethodName()
        {
            return new StackFrame(1).GetMethod().Name;
        }
    }
}
