/*
 * Adapts the host's ProjectBase logging to the HostViews logging interfaces used by the plug-in
 * pipeline. LoggerFactoryAdapter asks the wrapped factory for a named logger and wraps it in a
 * LoggerAdapter. LoggerAdapter forwards every level, format overload and enabled flag to that
 * logger unchanged. ViewToContractLoggerFactory and ViewToContractLogger can then carry these
 * views across to add-ins.
 */
using Gateway.Plugin.Common.HostViews;
using ProjectBase.Tools.Logging.Wrapper;

namespace Gateway.Plugin.Common.ViewAdapters
{
    /// <summary>
    /// Presents the host's logger factory as the view that travels to the plug-ins.
    /// </summary>
    public class LoggerFactoryAdapter : ILoggerFactoryView
    {
        /// <summary>
        /// The ProjectBase factory being exposed; GetLogger calls it every time.
        /// </summary>
        private readonly ILoggerFactory _loggerFactory;

        public LoggerFactoryAdapter(ILoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory;
        }

        public ILoggerView GetLogger(string name)
        {
            // A new LoggerAdapter is built on each call, so two calls with the same name give
            // distinct adapter objects even if the factory returns the same logger.
            return new LoggerAdapter(_loggerFactory.GetLogger(name));
        }
    }

    /// <summary>
    /// Presents one of the host's loggers as a logger view.
    /// </summary>
    public class LoggerAdapter : ILoggerView
    {
        /// <summary>
        /// Every member of this adapter forwards to this logger and to nothing else.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// There is no null check, so a null logger shows up only when a log method is first
        /// called.
        /// </summary>
        public LoggerAdapter(ILogger logger)
        {
            _logger = logger;
        }

        public void LogDebug(string message)
        {
            _logger.LogDebug(message);
        }

        public void LogDebugFormat(string format, object arg0)
        {
            // arg0 is passed through untouched, and the wrapped logger decides how to format it.
            _logger.LogDebugFormat(format, arg0);
        }

        public void LogDebugFormat(string format, object arg0, object arg1)
        {
            _logger.LogDebugFormat(format, arg0, arg1);
        }

        public void LogDebugFormat(string format, params object[] args)
        {
            _logger.LogDebugFormat(format, args);
        }

        public void LogError(string message)
        {
            _logger.LogError(message);
        }

        public void LogErrorFormat(string format, object arg0)
        {
            _logger.LogErrorFormat(format, arg0);
        }

        public void LogErrorFormat(string format, object arg0, object arg1)
        {
            _logger.LogErrorFormat(format, arg0, arg1);
        }

        public void LogErrorFormat(string format, params object[] args)
        {
            _logger.LogErrorFormat(format, args);
        }

        public void LogFatal(string message)
        {
            _logger.LogFatal(message);
        }

        public void LogFatalFormat(string format, object arg0)
        {
            _logger.LogFatalFormat(format, arg0);
        }

        public void LogFatalFormat(string format, object arg0, object arg1)
        {
            _logger.LogFatalFormat(format, arg0, arg1);
        }

        public void LogFatalFormat(string format, params object[] args)
        {
            _logger.LogFatalFormat(format, args);
        }

        public void LogInfo(string message)
        {
            _logger.LogInfo(message);
        }

        public void LogInfoFormat(string format, object arg0)
        {
            _logger.LogInfoFormat(format, arg0);
        }

        public void LogInfoFormat(string format, object arg0, object arg1)
        {
            _logger.LogInfoFormat(format, arg0, arg1);
        }

        public void LogInfoFormat(string format, params object[] args)
        {
            _logger.LogInfoFormat(format, args);
        }

        public void LogWarn(string message)
        {
            _logger.LogWarn(message);
        }

        public void LogWarnFormat(string format, object arg0)
        {
            _logger.LogWarnFormat(format, arg0);
        }

        public void LogWarnFormat(string format, object arg0, object arg1)
        {
            _logger.LogWarnFormat(format, arg0, arg1);
        }

        public void LogWarnFormat(string format, params object[] args)
        {
            _logger.LogWarnFormat(format, args);
        }

        /// <summary>
        /// Each flag asks the wrapped logger on every read; nothing is cached.
        /// </summary>
        public bool IsDebugEnabled
        {
            get { return _logger.IsDebugEnabled; }
        }

        public bool IsInfoEnabled
        {
            get { return _logger.IsInfoEnabled; }
        }

        public bool IsWarnEnabled
        {
            get { return _logger.IsWarnEnabled; }
        }

        public bool IsErrorEnabled
        {
            get { return _logger.IsErrorEnabled; }
        }

        public bool IsFatalEnabled
        {
            get { return _logger.IsFatalEnabled; }
        }
    }
}
