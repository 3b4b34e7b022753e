// Stand-in for ServiceStack.Logging (not served here): a logger that writes each line, with its level and type, through System.Diagnostics.Trace.
using System;
using System.Diagnostics;

namespace ServiceStack.Logging
{
    public interface ILog
    {
        bool IsDebugEnabled { get; }
        void Debug(object message);
        void Debug(object message, Exception exception);
        void DebugFormat(string format, params object[] args);
        void Info(object message);
        void Warn(object message);
        void Warn(object message, Exception exception);
        void WarnFormat(string format, params object[] args);
        void Error(object message);
        void Error(object message, Exception exception);
        void ErrorFormat(string format, params object[] args);
    }

    public static class LogManager
    {
        public static ILog GetLogger(Type type)
        {
            return new TraceLogger(type);
        }
    }

    internal class TraceLogger : ILog
    {
        private readonly string _typeName;

        public TraceLogger(Type type)
        {
            _typeName = type == null ? "" : type.FullName;
        }

        public bool IsDebugEnabled
        {
            get { return true; }
        }

        public void Debug(object message) { Write("DEBUG", message, null); }
        public void Debug(object message, Exception exception) { Write("DEBUG", message, exception); }
        public void DebugFormat(string format, params object[] args) { Write("DEBUG", string.Format(format, args), null); }
        public void Info(object message) { Write("INFO", message, null); }
        public void Warn(object message) { Write("WARN", message, null); }
        public void Warn(object message, Exception exception) { Write("WARN", message, exception); }
        public void WarnFormat(string format, params object[] args) { Write("WARN", string.Format(format, args), null); }
        public void Error(object message) { Write("ERROR", message, null); }
        public void Error(object message, Exception exception) { Write("ERROR", message, exception); }
        public void ErrorFormat(string format, params object[] args) { Write("ERROR", string.Format(format, args), null); }

        private void Write(string level, object message, Exception exception)
        {
            var line = string.Format("{0:u} {1} {2}: {3}", DateTime.UtcNow, level, _typeName, message);
            if (exception != null)
                line += Environment.NewLine + exception;
            Trace.WriteLine(line);
        }
    }
}
