// Stand-in for the pipeline types of System.AddIn (System.AddIn.Pipeline; absent under Mono).
using System.AddIn.Contract;
using System.Collections.Generic;

namespace System.AddIn
{
    /// <summary>
    /// Marks an add-in class; the store finds it under an add-in folder.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddInAttribute : Attribute
    {
        public AddInAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

namespace System.AddIn.Pipeline
{
    /// <summary>Marks a contract found in the pipeline's Contracts folder.</summary>
    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class AddInContractAttribute : Attribute { }

    /// <summary>Marks an add-in view found in the pipeline's AddInViews folder.</summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public sealed class AddInBaseAttribute : Attribute { }

    /// <summary>Marks an add-in-side adapter found in the pipeline's AddInSideAdapters folder.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddInAdapterAttribute : Attribute { }

    /// <summary>Marks a host-side adapter found in the pipeline's HostSideAdapters folder.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class HostAdapterAttribute : Attribute { }

    /// <summary>
    /// Base of the contract implementations: hands out lifetime tokens and takes them back.
    /// </summary>
    public class ContractBase : IContract
    {
        private readonly HashSet<int> _tokens = new HashSet<int>();
        private int _lastToken;

        public int AcquireLifetimeToken()
        {
            lock (_tokens)
            {
                _tokens.Add(++_lastToken);
                return _lastToken;
            }
        }

        public void RevokeLifetimeToken(int token)
        {
            lock (_tokens)
            {
                if (!_tokens.Remove(token))
                {
                    throw new InvalidOperationException("The lifetime token is not held on this contract.");
                }
            }
        }
    }

    /// <summary>
    /// Holds a lifetime token of a contract until disposed.
    /// </summary>
    public class ContractHandle : IDisposable
    {
        private IContract _contract;
        private readonly int _token;

        public ContractHandle(IContract contract)
        {
            _contract = contract;
            _token = contract.AcquireLifetimeToken();
        }

        public void Dispose()
        {
            if (_contract != null)
            {
                _contract.RevokeLifetimeToken(_token);
                _contract = null;
            }
        }
    }
}
