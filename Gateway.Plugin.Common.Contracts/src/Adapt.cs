/*
 * Converts between add-in pipeline contracts and views. An object that lives in this AppDomain and
 * is already exactly the adapter type is returned unchanged. Anything else, including a remoting
 * proxy, is wrapped in a new adapter built by reflection.
 */
using System.AddIn.Contract;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.Remoting;
using System;

namespace Gateway.Plugin.Common.Contracts
{
    public static class Adapt
    {
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public static TView ToView<TContract, TView, TAdapter>(this TContract contract)
            where TContract : IContract
            where TAdapter : class, TView
        {
            // Exact type match only, so a subclass of TAdapter gets wrapped again.
            if (!RemotingServices.IsObjectOutOfAppDomain(contract) &&
                contract.GetType().Equals(typeof(TAdapter)))
                return contract as TAdapter;
            // TAdapter needs a public constructor whose single parameter is exactly TContract.
            var ctor = typeof(TAdapter).GetConstructor(new[] { typeof(TContract) });
            return ctor.Invoke(new object[] { contract }) as TAdapter;
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public static TContract ToContract<TView, TContract, TAdapter>(this TView view)
            where TContract : IContract
            where TAdapter : class, TContract
        {
            // Same rules as ToView, with the roles of view and contract swapped.
            if (!RemotingServices.IsObjectOutOfAppDomain(view) &&
                view.GetType().Equals(typeof(TAdapter)))
                return view as TAdapter;
            var ctor = typeof(TAdapter).GetConstructor(new[] { typeof(TView) });
            return ctor.Invoke(new object[] { view }) as TAdapter;
        }
    }
}
