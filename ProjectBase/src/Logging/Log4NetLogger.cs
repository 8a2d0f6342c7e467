/*
 * Implements the logging contracts on log4net. The factory wraps an ILog taken from LogManager in
 * a Log4NetLogger, and every ILogger member calls the matching ILog member. Levels, appenders and
 * filtering therefore come entirely from the log4net configuration.
 */
namespace ProjectBase.Tools.Logging.Wrapper
{
    using System;
    using log4net;

    /// <summary>
    /// Hands each call on to a log4net logger.
    /// </summary>
    public class Log4NetLogger : ILogger
    {
        private readonly ILog _log;

        public Log4NetLogger(ILog log)
        {
            _log = log;
        }

        /// <summary>
        /// Each flag is read from the ILog on every access; none is stored here.
        /// </summary>
        public bool IsDebugEnabled { get { return _log.IsDebugEnabled; } }
        public bool IsInfoEnabled { get { return _log.IsInfoEnabled; } }
        public bool IsWarnEnabled { get { return _log.IsWarnEnabled; } }
        public bool IsErrorEnabled { get { return _log.IsErrorEnabled; } }
        public bool IsFatalEnabled { get { return _log.IsFatalEnabled; } }

        public void LogDebug(object message) { _log.Debug(message); }
        /// <summary>
        /// The arguments are passed on unformatted, so log4net formats the message only when the
        /// level is enabled.
        /// </summary>
        public void LogDebugFormat(string format, params object[] args) { _log.DebugFormat(format, args); }
        public void LogInfo(object message) { _log.Info(message); }
        public void LogInfoFormat(string format, params object[] args) { _log.InfoFormat(format, args); }
        public void LogWarn(object message) { _log.Warn(message); }
        public void LogWarnFormat(string format, params object[] args) { _log.WarnFormat(format, args); }
        public void LogError(object message) { _log.Error(message); }
        public void LogErrorFormat(string format, params object[] args) { _log.ErrorFormat(format, args); }
        public void LogFatal(object message) { _log.Fatal(message); }
        public void LogFatalFormat(string format, params object[] args) { _log.FatalFormat(format, args); }
    }

    /// <summary>
    /// Loggers backed by log4net.
    /// </summary>
    public class Log4NetLoggerFactory : ILoggerFactory
    {
        public ILogger GetLogger(Type type)
        {
            // log4net names this logger after the type's full name.
            return new Log4NetLogger(LogManager.GetLogger(type));
        }

        public ILogger GetLogger(string name)
        {
            // A named logger is looked up in the log4net repository of this assembly, so every
            // caller's names share that repository.
            return new Log4NetLogger(LogManager.GetLogger(typeof(Log4NetLoggerFactory).Assembly, name));
        }
    }
}
