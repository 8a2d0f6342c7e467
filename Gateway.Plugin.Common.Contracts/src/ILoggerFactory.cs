using System.AddIn.Contract;
using System.AddIn.Pipeline;

namespace Gateway.Plugin.Common.Contracts
{
    /// <summary>
    ///   Exposes logging functions, the first such function is to get a <see cref = "ILogger" />.
    /// </summary>
    [AddInContract]
    public interface ILoggerFactory : IContract
    {
        /// <summary>
        ///   Gets the logger with the specified name.
        /// </summary>
        /// <returns>The logger with the specified name.</returns>
        ILogger GetLogger(string name);
    }
}
