namespace ProjectBase.Status
{
    using System;
    using System.Threading;

    public enum Status
    {
        Offline,
        Online
    }

    /// <summary>
    /// Watches a status and calls one action when it is reached and another when it is left.
    /// </summary>
    public interface IStatusMonitor : IDisposable
    {
        void Start(Action<CancellationToken> onStatus, Action<CancellationToken> onOtherStatus);
    }
}
