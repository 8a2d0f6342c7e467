using System;

namespace Gateway.Plugin.Common.AddInViews
{
    /// <summary>
    /// Hands out loggers by name or by type.
    /// </summary>
    public interface ILoggerFactoryView
    {
        ILoggerView GetLogger(string name);

        ILoggerView GetLogger(Type type);
    }
}
