namespace Gateway.Plugin.Common.HostViews
{
    /// <summary>
    /// Hands out loggers by name.
    /// </summary>
    public interface ILoggerFactoryView
    {
        ILoggerView GetLogger(string name);
    }
}
