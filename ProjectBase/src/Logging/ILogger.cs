/*
 * Logging contracts that keep callers free of the library behind them. ILoggerFactory hands out an
 * ILogger per type or per name. Each ILogger has an enabled flag, a plain call and a format call
 * for every level from Debug to Fatal.
 */
namespace ProjectBase.Tools.Logging.Wrapper
{
    using System;

    /// <summary>
    /// A logger of one type or name.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// A caller can test these flags before building a costly message.
        /// </summary>
        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsFatalEnabled { get; }

        void LogDebug(object message);
        void LogDebugFormat(string format, params object[] args);
        void LogInfo(object message);
        void LogInfoFormat(string format, params object[] args);
        void LogWarn(object message);
        void LogWarnFormat(string format, params object[] args);
        void LogError(object message);
        void LogErrorFormat(string format, params object[] args);
        void LogFatal(object message);
        void LogFatalFormat(string format, params object[] args);
    }

    /// <summary>
    /// Gives loggers by type or by name.
    /// </summary>
    public interface ILoggerFactory
    {
        ILogger GetLogger(Type type);
        ILogger GetLogger(string name);
    }
}
