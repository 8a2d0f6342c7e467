/*
 * Contract for one persisted listener wait: its identity, criteria and instance key, plus register
 * and unregister.
 */
using System;
using ProjectBase.Configuration;

namespace Gateway.Business.Listening
{
    public interface IEventBu
    {
        Guid Id { get; }

        string ListenerName { get; }

        Dictionary Criteria { get; }

        string WorkflowInstanceKey { get; }

        void Register();

        void UnRegister();
    }
}
