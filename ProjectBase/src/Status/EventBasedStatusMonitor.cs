namespace ProjectBase.Status
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Reads a status from a named system event: set means the given status, reset means another.
    /// The monitor that creates the event creates it set. The action for the status runs on its own
    /// task with a token that is cancelled when the event is reset, before the other action runs.
    /// </summary>
    public class EventBasedStatusMonitor : IStatusMonitor
    {
        private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(200);

        private readonly EventWaitHandle _event;
        private readonly CancellationTokenSource _disposed = new CancellationTokenSource();
        private Thread _thread;

        public EventBasedStatusMonitor(string eventName, Status status)
        {
            bool createdNew;
            _event = new EventWaitHandle(true, EventResetMode.ManualReset, eventName, out createdNew);
        }

        public void Start(Action<CancellationToken> onStatus, Action<CancellationToken> onOtherStatus)
        {
            _thread = new Thread(() => Watch(onStatus, onOtherStatus)) { IsBackground = true, Name = "EventBasedStatusMonitor" };
            _thread.Start();
        }

        public void Dispose()
        {
            _disposed.Cancel();
            if (_thread != null && _thread != Thread.CurrentThread)
            {
                _thread.Join();
            }

            _event.Dispose();
        }

        private void Watch(Action<CancellationToken> onStatus, Action<CancellationToken> onOtherStatus)
        {
            bool? wasSet = null;
            CancellationTokenSource current = null;
            Task running = null;
            while (!_disposed.IsCancellationRequested)
            {
                bool isSet = _event.WaitOne(0);
                if (isSet != wasSet)
                {
                    if (isSet)
                    {
                        current = CancellationTokenSource.CreateLinkedTokenSource(_disposed.Token);
                        CancellationToken token = current.Token;
                        running = Task.Run(() => onStatus(token));
                    }
                    else if (wasSet.HasValue)
                    {
                        current.Cancel();
                        try
                        {
                            running.Wait();
                        }
                        catch (AggregateException)
                        {
                        }

                        onOtherStatus(_disposed.Token);
                    }

                    wasSet = isSet;
                }

                _disposed.Token.WaitHandle.WaitOne(PollInterval);
            }

            if (current != null)
            {
                current.Cancel();
            }
        }
    }
}
