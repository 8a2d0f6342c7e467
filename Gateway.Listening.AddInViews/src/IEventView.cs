using Gateway.Plugin.Common.AddInViews;

namespace Gateway.Listening.AddInViews
{
    /// <summary>
    /// Add-in side view of a registered event.
    /// </summary>
    public interface IEventView
    {
        IDictionaryView Criteria { get; }

        /// <summary>
        /// Returns true when the host handled the event, false when it must be invoked again.
        /// </summary>
        bool Invoke(IDictionaryView results, int timeoutInMilliseconds = 30000);
    }
}
