/*
 * Defines the logging contract. LogEventType ranks four severities, and ILog gives each severity a
 * plain, a formatted and an exception-carrying overload. ILogListener receives events tagged with
 * the logger name, severity and message, and ILoggingService hands out loggers keyed by type or
 * name while letting listeners attach and detach.
 */
using System;

namespace OggVorbis
{
    public enum LogEventType
    {
        Debug,
        Info,
        Warn,
        Error
    }

    public interface ILog
    {
        void Debug(string message);
        void Debug(string fmt, params object[] vars);
        /// <summary>
        /// The exception overloads take the exception first, ahead of the format string and its
        /// arguments.
        /// </summary>
        void Debug(Exception e, string fmt, params object[] vars);
        void Info(string message);
        void Info(string fmt, params object[] vars);
        void Info(Exception e, string fmt, params object[] vars);
        void Warn(string message);
        void Warn(string fmt, params object[] vars);
        void Warn(Exception e, string fmt, params object[] vars);
        void Error(string message);
        void Error(string fmt, params object[] vars);
        void Error(Exception e, string fmt, params object[] vars);
    }

    public interface ILogListener
    {
        void Event(string logger, LogEventType type, string message);
    }

    public interface ILoggingService
    {
        ILog GetLogger(Type type);
        ILog GetLogger(string name);
        void AttachListener(ILogListener listener);
        void DetachListener(ILogListener listener);
    }
}
