/*
 * A persistent, ordered send queue served by one worker thread. Post stores the item through the
 * notification service and then queues it. The worker peeks at the head and sends it, and takes it
 * off the queue only after the stored copy is removed. An item sent but not yet removed can
 * therefore be sent again. Start must run before anything is sent; it reloads the queue from the
 * store. Storing and removing are retried until they succeed, a handler sets Skip, or Stop is
 * called.
 */
namespace ProjectBase.Notification
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using ProjectBase.Logging;
    using ProjectBase.Tools.Logging.Wrapper;

    /// <summary>
    /// A persistent send queue: Post stores an item under the sender's name, a worker sends the
    /// items in order and removes each once sent; a failed send is tried again later.
    /// </summary>
    public abstract class NotificationSender<TNotification, TService>
        where TService : INotificationService
    {
        private static readonly ILogger Logger = LoggerHelper.GetLogger(typeof(NotificationSender<TNotification, TService>));

        /// <summary>
        /// How long the worker waits before it tries a failed operation again.
        /// </summary>
        private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(1);

        private readonly TService _service;
        private readonly string _name;
        /// <summary>
        /// Guarded by its own lock. It is also the monitor the worker waits on, pulsed by Post and
        /// Stop.
        /// </summary>
        private readonly Queue<INotification> _queue = new Queue<INotification>();
        private Thread _worker;
        /// <summary>
        /// Volatile, so the worker and the retry loops see Stop without taking the lock.
        /// </summary>
        private volatile bool _stopped;

        protected NotificationSender(TService service, string name)
        {
            _service = service;
            _name = name;
        }

        public event EventHandler<CRUDOperationNotificationFailedEventArgs> CRUDOperationNotificationFailed;

        public void Post(TNotification item)
        {
            // The item is stored before it is queued, so a later Start finds it even if it was
            // never sent.
            INotification notification = _service.CreateNotification(_name);
            notification.NotificationObject = item;
            TryOperation(() => _service.SaveNotification(notification));
            // Pulse wakes the worker if it is waiting on an empty queue.
            lock (_queue)
            {
                _queue.Enqueue(notification);
                Monitor.Pulse(_queue);
            }
        }

        /// <summary>
        /// Queues what is stored under the sender's name, posted items included, then starts the worker.
        /// </summary>
        public void Start()
        {
            _stopped = false;
            // The store is read outside the lock. The queue is replaced, not appended to, so items
            // posted before Start are not queued twice: they are in the store too.
            IEnumerable<INotification> stored = _service.GetNotifications(_name);
            lock (_queue)
            {
                _queue.Clear();
                foreach (INotification notification in stored)
                {
                    _queue.Enqueue(notification);
                }
            }

            // A background thread, so it does not keep the process alive.
            _worker = new Thread(Run) { IsBackground = true, Name = "NotificationSender " + _name };
            _worker.Start();
        }

        public void Stop()
        {
            _stopped = true;
            lock (_queue)
            {
                // PulseAll wakes the worker from an empty-queue wait or a retry delay, so it sees
                // the stop.
                Monitor.PulseAll(_queue);
            }

            // Join would never return if Stop ran on the worker itself, for example from
            // SendNotification or a failure handler.
            if (_worker != null && _worker != Thread.CurrentThread)
            {
                _worker.Join();
            }
        }

        protected abstract void SendNotification(TNotification notification);

        private void Run()
        {
            while (!_stopped)
            {
                INotification notification;
                lock (_queue)
                {
                    // The loop covers wake-ups that find the queue still empty.
                    while (_queue.Count == 0 && !_stopped)
                    {
                        Monitor.Wait(_queue);
                    }

                    if (_stopped)
                    {
                        return;
                    }

                    // Peek, not Dequeue: the item stays at the head until it is sent and removed,
                    // so a failure retries the same item and order is kept.
                    notification = _queue.Peek();
                }

                try
                {
                    // Sending happens outside the lock, so Post can still queue while a send is
                    // slow.
                    SendNotification((TNotification)notification.NotificationObject);
                }
                catch (Exception e)
                {
                    // Failed sends do not raise CRUDOperationNotificationFailed. They are logged
                    // and retried after RetryDelay, with no limit.
                    Logger.LogWarnFormat("Sending notification of '{0}' failed, it will be tried again: {1}", _name, e.Message);
                    Wait();
                    continue;
                }

                // If this removal is skipped or cut short by Stop, the item stays stored and is
                // sent again after the next Start.
                TryOperation(() => _service.RemoveNotification(notification));
                lock (_queue)
                {
                    _queue.Dequeue();
                }
            }
        }

        /// <summary>
        /// Runs on the caller's thread for Post and on the worker for removals, so the failure
        /// event can be raised on either.
        /// </summary>
        private void TryOperation(Action operation)
        {
            while (true)
            {
                try
                {
                    operation();
                    return;
                }
                catch (Exception e)
                {
                    var args = new CRUDOperationNotificationFailedEventArgs(e);
                    EventHandler<CRUDOperationNotificationFailedEventArgs> handler = CRUDOperationNotificationFailed;
                    if (handler != null)
                    {
                        handler(this, args);
                    }

                    // Skip abandons only this operation. A stop also ends the retrying, so Stop's
                    // Join is not held up by a store that keeps failing.
                    if (args.Skip || _stopped)
                    {
                        return;
                    }

                    Wait();
                }
            }
        }

        private void Wait()
        {
            lock (_queue)
            {
                // Waiting on the queue's monitor lets Stop's PulseAll, or a Post's Pulse, end the
                // delay early.
                if (!_stopped)
                {
                    Monitor.Wait(_queue, RetryDelay);
                }
            }
        }
    }
}
