namespace Gateway.Publication.HostViews
{
    /// <summary>
    /// What a publisher is told about an agent.
    /// </summary>
    public interface IAgentInfo
    {
        string JobRootEndpoint { get; }

        string StatusUrl { get; }

        string AgentName { get; }

        string AgentVersion { get; }

        string Uuid { get; }

        string SessionId { get; }

        string SerialNumber { get; }
    }
}
