/*
 * Wraps a client callback, its workflow instance key and a required criteria dictionary, and runs
 * the callback on a task with a time limit. Invoke returns true only when the callback finishes in
 * time and returns true. Timeouts and exceptions are logged and give false. Dispose drops the
 * callback.
 */
using System;
using Gateway.Plugin.Common.HostViews;

namespace Gateway.Listening.HostViews
{
    public class Event : IDisposable
    {
        private readonly ILoggerFactoryView _loggerFactory;
        private Func<IDictionaryView, string, bool> _callback;
        private readonly string _workflowInstanceKey;

        public IDictionaryView Criteria { get; private set; }

        public Event(ILoggerFactoryView loggerFactory, Func<IDictionaryView, string, bool> callback, string workflowInstanceKey, IDictionaryView criteria)
        {
            if (criteria == null)
            {
                throw new ArgumentNullException("criteria");
            }

            Criteria = criteria;

            _loggerFactory = loggerFactory;
            _callback = callback;
            _workflowInstanceKey = workflowInstanceKey;
        }

        public bool Invoke(IDictionaryView results, int timeoutInMilliseconds = 30000)
        {
            try
            {
                string jobId;
                Criteria.TryGetValue("JobId", out jobId);

                var handled = false;
                // The lambda writes handled from the worker thread, and it is read only after Wait
                // has returned.
                var task = System.Threading.Tasks.Task.Factory.StartNew(() => handled = _callback.Invoke(results, _workflowInstanceKey));
                
                // Wait returns false once the limit passes (30000 ms by default). The task itself
                // keeps running.
                var completed = task.Wait(timeoutInMilliseconds);
                if (!completed)
                {
                    _loggerFactory.GetLogger(typeof(Event).ToString()).LogErrorFormat("Client callback timeout. workflowInstanceKey : {0}", _workflowInstanceKey);
                }

                // A late true after a timeout is still ignored, because completed is false.
                return completed && handled;
            }
            catch (Exception ex)
            {
                // Wait wraps an exception thrown by the callback in an AggregateException, so it
                // lands here. After Dispose, the null callback also fails this way.
                _loggerFactory.GetLogger(typeof(Event).ToString()).LogErrorFormat("Client callback threw exception. It should not happen because client should handle exception and return false if retry is needed. workflowInstanceKey : {0} exception : {1}", _workflowInstanceKey, ex);
                return false;
            }
        }

        public void Dispose()
        {
            _callback = null;
        }
    }
}
