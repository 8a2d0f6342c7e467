/*
 * Presents logger and logger-factory contracts as add-in views on the receiving side of the
 * boundary. ContractToViewLoggerFactory asks its contract for a logger by name and wraps the
 * result with ContractToViewLogger, which forwards each log call and level check. Format arguments
 * are turned into strings before they cross: each object becomes its ToString text, or an empty
 * string when null, so the contract receives only strings. Both adapters hold a ContractHandle for
 * as long as they live.
 */
using System;
using Gateway.Plugin.Common.AddInViews;
using Gateway.Plugin.Common.Contracts;
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using Gateway.Plugin.Common.AddInAdapters;


namespace Gateway.Plugin.Common.AddInAdapters
{
    public class ContractToViewLogger : ILoggerView
    {
        Contracts.ILogger _contract;
        /// <summary>
        /// Kept in a field so the handle, and the lifetime token it holds on the contract, stay
        /// alive with this adapter. Nothing reads it.
        /// </summary>
        ContractHandle _handle;
        public ContractToViewLogger(Contracts.ILogger contract)
        {
            _contract = contract;
            _handle = new ContractHandle(_contract);
        }

        #region ILogger Members

        public void LogDebug(string message)
        {
            _contract.LogDebug(message);
        }

        public void LogDebugFormat(string format, object arg0)
        {
            // Only the argument is converted, and the format string goes over unchanged, so the
            // formatting itself happens on the contract side using the converted text.
            _contract.LogDebugFormat(format, ObjectToStringSafe(arg0));
        }

        public void LogDebugFormat(string format, object arg0, object arg1)
        {
            _contract.LogDebugFormat(format, ObjectToStringSafe(arg0), ObjectToStringSafe(arg1));
        }

        /// <summary>
        /// Also chosen for three or more arguments. An explicit null array passes through as null
        /// rather than as an empty array.
        /// </summary>
        public void LogDebugFormat(string format, params object[] args)
        {
            _contract.LogDebugFormat(format, ObjectsToStringsSafe(args));
        }

        public void LogError(string message)
        {
            _contract.LogError(message);
        }

        public void LogErrorFormat(string format, object arg0)
        {
            _contract.LogErrorFormat(format, ObjectToStringSafe(arg0));
        }

        public void LogErrorFormat(string format, object arg0, object arg1)
        {
            _contract.LogErrorFormat(format, ObjectToStringSafe(arg0), ObjectToStringSafe(arg1));
        }

        public void LogErrorFormat(string format, params object[] args)
        {
            _contract.LogErrorFormat(format, ObjectsToStringsSafe(args));
        }

        public void LogFatal(string message)
        {
            _contract.LogFatal(message);
        }

        public void LogFatalFormat(string format, object arg0)
        {
            _contract.LogFatalFormat(format, ObjectToStringSafe(arg0));
        }

        public void LogFatalFormat(string format, object arg0, object arg1)
        {
            _contract.LogFatalFormat(format, ObjectToStringSafe(arg0), ObjectToStringSafe(arg1));
        }

        public void LogFatalFormat(string format, params object[] args)
        {
            _contract.LogFatalFormat(format, ObjectsToStringsSafe(args));
        }

        public void LogInfo(string message)
        {
            _contract.LogInfo(message);
        }

        public void LogInfoFormat(string format, object arg0)
        {
            _contract.LogInfoFormat(format, ObjectToStringSafe(arg0));
        }

        public void LogInfoFormat(string format, object arg0, object arg1)
        {
            _contract.LogInfoFormat(format, ObjectToStringSafe(arg0), ObjectToStringSafe(arg1));
        }

        public void LogInfoFormat(string format, params object[] args)
        {
            _contract.LogInfoFormat(format, ObjectsToStringsSafe(args));
        }

        public void LogWarn(string message)
        {
            _contract.LogWarn(message);
        }

        public void LogWarnFormat(string format, object arg0)
        {
            _contract.LogWarnFormat(format, ObjectToStringSafe(arg0));
        }

        public void LogWarnFormat(string format, object arg0, object arg1)
        {
            _contract.LogWarnFormat(format, ObjectToStringSafe(arg0), ObjectToStringSafe(arg1));
        }

        public void LogWarnFormat(string format, params object[] args)
        {
            _contract.LogWarnFormat(format, ObjectsToStringsSafe(args));
        }

        /// <summary>
        /// Level checks are read from the contract on every access and not cached, so a level
        /// change on that side shows up at once.
        /// </summary>
        public bool IsDebugEnabled
        {
            get { return _contract.IsDebugEnabled; }
        }

        public bool IsInfoEnabled
        {
            get { return _contract.IsInfoEnabled; }
        }

        public bool IsWarnEnabled
        {
            get { return _contract.IsWarnEnabled; }
        }

        public bool IsErrorEnabled
        {
            get { return _contract.IsErrorEnabled; }
        }

        public bool IsFatalEnabled
        {
            get { return _contract.IsFatalEnabled; }
        }

        /// <summary>
        /// For example, 42 becomes "42", and null becomes "" rather than the text "null". A
        /// ToString that throws propagates out of the log call.
        /// </summary>
        private static string ObjectToStringSafe(object obj)
        {
            if (obj == null)
            {
                return String.Empty;
            }
            else
            {
                return obj.ToString();
            }
        }

        /// <summary>
        /// Maps element by element, keeping length and order: {1, null, "x"} becomes {"1", "",
        /// "x"}. A null array returns null, so the contract sees the same absence.
        /// </summary>
        private static string[] ObjectsToStringsSafe(object[] objs)
        {
            if (objs == null)
            {
                return null;
            }
            else
            {
                string[] strs = new string[objs.Length];
                for (int i = 0; i < strs.Length; i++)
                {
                    strs[i] = ObjectToStringSafe(objs[i]);
                }
                return strs;
            }
        }

        #endregion
    }
    public class ContractToViewLoggerFactory : ILoggerFactoryView
    {
        Contracts.ILoggerFactory _contract;
        /// <summary>
        /// Holds the lifetime token on the factory contract for as long as this view exists.
        /// </summary>
        ContractHandle _handle;
        public ContractToViewLoggerFactory(Contracts.ILoggerFactory contract)
        {
            _contract = contract;
            _handle = new ContractHandle(_contract);
        }

        #region ILoggerFactory Members

        public ILoggerView GetLogger(string name)
        {
            // Asks the contract for a logger and turns it into a view with the ToView extension,
            // using ContractToViewLogger as the adapter type.
            return _contract.GetLogger(name).ToView<Contracts.ILogger, ILoggerView, ContractToViewLogger>();
        }

        public ILoggerView GetLogger(Type type)
        {
            // The type is sent as its ToString text, which for a class is its namespace-qualified
            // name, so this matches the string overload given that full name. A null type throws
            // NullReferenceException here.
            return _contract.GetLogger(type.ToString()).ToView<Contracts.ILogger, ILoggerView, ContractToViewLogger>();
        }

        #endregion
    }
}
