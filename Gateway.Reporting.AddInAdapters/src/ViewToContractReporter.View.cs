namespace Gateway.Reporting.AddInAdapters
{
    /// <summary>
    /// The other part of the adapter: the contract it implements and the plug-in's view it wraps.
    /// </summary>
    internal partial class ViewToContractReporter : Gateway.Reporting.Contracts.IReporter
    {
        private readonly AddInViews.IReporterView _view;
    }
}
