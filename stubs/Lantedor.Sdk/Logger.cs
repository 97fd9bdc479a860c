// Stand-in for the Lantedor SDK: the logger, which writes each line with its level to the console.
using System;

namespace Lantedor.Sdk.Diagnostics.Logging.Core
{
    public class Logger
    {
        private readonly string m_source;

        private Logger(string source)
        {
            m_source = source;
        }

        public static Logger CreateInstanceLogger(object instance)
        {
            return new Logger(instance.GetType().Name);
        }

        public void TraceDebug(string message) => Write("Debug", message);

        public void TraceDebug(string format, params object[] args) => Write("Debug", string.Format(format, args));

        public void TraceInformation(string message) => Write("Information", message);

        public void TraceWarning(string message) => Write("Warning", message);

        public void TraceError(string message) => Write("Error", message);

        public void TraceError(Exception exception, string message) => Write("Error", message + " " + exception);

        public void TraceFatal(string message) => Write("Fatal", message);

        private void Write(string level, string message)
        {
            Console.WriteLine("[" + level + "] " + m_source + ": " + message);
        }
    }
}
