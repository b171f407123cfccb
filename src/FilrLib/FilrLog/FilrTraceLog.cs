/*
 * Each logger keeps its class name and writes one Trace line per call, prefixed by the level and
 * that name.
 */
using System.Diagnostics;

namespace FilrLog
{
    /// <summary>
    /// Writes the log of one class to System.Diagnostics.Trace.
    /// </summary>
    internal class FilrTraceLog : IFilrLog
    {
        private readonly string name;

        public FilrTraceLog(string name)
        {
            this.name = name;
        }

        public void Debug(string format, params object[] args)
        {
            Write("DEBUG", format, args);
        }

        public void Info(string format, params object[] args)
        {
            Write("INFO", format, args);
        }

        public void Error(string format, params object[] args)
        {
            Write("ERROR", format, args);
        }

        private void Write(string level, string format, object[] args)
        {
            // The format is applied only when arguments are given, so Debug("{x}") writes {x} as
            // it is instead of throwing FormatException.
            string message = (args == null || args.Length == 0) ? format : string.Format(format, args);
            Trace.WriteLine(level + " " + name + ": " + message);
        }
    }
}
