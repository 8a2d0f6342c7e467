namespace Gateway.Data
{
    using System;

    /// <summary>
    /// Disposable, so callers should scope each unit of work, e.g. with a using block, and call
    /// Commit before disposing.
    /// </summary>
    public interface IUnitOfWork : IDisposable
    {
        #region Data access

        /// <summary>
        /// Gets the event repository.
        /// </summary>
        /// <value>
        /// The event repository.
        /// </value>
        IEventRepository EventRepository { get; }

        IAgentRepository AgentRepository { get; }

        INotificationRepository NotificationRepository { get; }

        #endregion

        /// <summary>
        /// Push the changes to the persistance layer.
        /// </summary>
        void Commit();
    }
}
