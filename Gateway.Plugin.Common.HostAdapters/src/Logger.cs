/*
 * Host-side adapters that expose the host's logging views as contracts an add-in can call. The
 * factory adapter hands out a logger contract for each requested name. The logger adapter forwards
 * each level's message, format overloads and enabled flags to the wrapped ILoggerView. Format
 * arguments arrive as strings and go to the view's object-typed overloads, so the formatting
 * itself happens in the view.
 */
using System.AddIn.Pipeline;
using Gateway.Plugin.Common.Contracts;
using Gateway.Plugin.Common.HostViews;

namespace Gateway.Plugin.Common.HostAdapters
{
    /// <summary>
    /// Hands the host's logger across the boundary as a contract; the add-in side has already
    /// turned the format arguments into strings.
    /// </summary>
    public class ViewToContractLogger : ContractBase, ILogger
    {
        private readonly ILoggerView _view;

        /// <summary>
        /// There is no null check, so a null view makes each later call throw
        /// NullReferenceException.
        /// </summary>
        public ViewToContractLogger(ILoggerView view)
        {
            _view = view;
        }

        public void LogDebug(string message)
        {
            _view.LogDebug(message);
        }

        /// <summary>
        /// The string argument binds to the view's single-object overload, which keeps the
        /// one-argument path.
        /// </summary>
        public void LogDebugFormat(string format, string arg0)
        {
            _view.LogDebugFormat(format, arg0);
        }

        public void LogDebugFormat(string format, string arg0, string arg1)
        {
            _view.LogDebugFormat(format, arg0, arg1);
        }

        /// <summary>
        /// A string[] converts to object[] by reference, so the array goes on as the params array
        /// itself rather than being wrapped as one element; three strings reach the view as three
        /// arguments.
        /// </summary>
        public void LogDebugFormat(string format, params string[] args)
        {
            _view.LogDebugFormat(format, args);
        }

        public void LogError(string message)
        {
            _view.LogError(message);
        }

        public void LogErrorFormat(string format, string arg0)
        {
            _view.LogErrorFormat(format, arg0);
        }

        public void LogErrorFormat(string format, string arg0, string arg1)
        {
            _view.LogErrorFormat(format, arg0, arg1);
        }

        public void LogErrorFormat(string format, params string[] args)
        {
            _view.LogErrorFormat(format, args);
        }

        public void LogFatal(string message)
        {
            _view.LogFatal(message);
        }

        public void LogFatalFormat(string format, string arg0)
        {
            _view.LogFatalFormat(format, arg0);
        }

        public void LogFatalFormat(string format, string arg0, string arg1)
        {
            _view.LogFatalFormat(format, arg0, arg1);
        }

        public void LogFatalFormat(string format, params string[] args)
        {
            _view.LogFatalFormat(format, args);
        }

        public void LogInfo(string message)
        {
            _view.LogInfo(message);
        }

        public void LogInfoFormat(string format, string arg0)
        {
            _view.LogInfoFormat(format, arg0);
        }

        public void LogInfoFormat(string format, string arg0, string arg1)
        {
            _view.LogInfoFormat(format, arg0, arg1);
        }

        public void LogInfoFormat(string format, params string[] args)
        {
            _view.LogInfoFormat(format, args);
        }

        public void LogWarn(string message)
        {
            _view.LogWarn(message);
        }

        public void LogWarnFormat(string format, string arg0)
        {
            _view.LogWarnFormat(format, arg0);
        }

        public void LogWarnFormat(string format, string arg0, string arg1)
        {
            _view.LogWarnFormat(format, arg0, arg1);
        }

        public void LogWarnFormat(string format, params string[] args)
        {
            _view.LogWarnFormat(format, args);
        }

        /// <summary>
        /// Nothing is cached here, so each access returns the view's current answer.
        /// </summary>
        public bool IsDebugEnabled
        {
            get { return _view.IsDebugEnabled; }
        }

        public bool IsInfoEnabled
        {
            get { return _view.IsInfoEnabled; }
        }

        public bool IsWarnEnabled
        {
            get { return _view.IsWarnEnabled; }
        }

        public bool IsErrorEnabled
        {
            get { return _view.IsErrorEnabled; }
        }

        public bool IsFatalEnabled
        {
            get { return _view.IsFatalEnabled; }
        }
    }

    /// <summary>
    /// Hands the host's logger factory across the boundary as a contract.
    /// </summary>
    public class ViewToContractLoggerFactory : ContractBase, ILoggerFactory
    {
        private readonly ILoggerFactoryView _view;

        /// <summary>
        /// Only GetLogger by name is offered, matching the single member of the factory view.
        /// </summary>
        public ViewToContractLoggerFactory(ILoggerFactoryView view)
        {
            _view = view;
        }

        public ILogger GetLogger(string name)
        {
            // The logger view is passed to ToContract, whose type arguments name
            // ViewToContractLogger as the adapter. A null from GetLogger still reaches ToContract,
            // because an extension method call on null is made normally.
            return _view.GetLogger(name).ToContract<ILoggerView, ILogger, ViewToContractLogger>();
        }
    }
}
