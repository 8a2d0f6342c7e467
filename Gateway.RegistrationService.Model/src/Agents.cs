/*
 * Plain data shapes for agent registration: request and response classes carry the values passed
 * in and out of each register, update and delete call, while Agent holds the full record keyed by
 * a Guid.
 */
using System;

namespace Gateway.RegistrationService.Model
{
    public class Agents
    {

    }

    public class Agent
    {
        public Guid Id { get; set; }
        public string StatusUrl { get; set;}
        public string RootUrl { get; set;}
        public string Name { get; set;}
        public string Version { get; set; }
        public bool IsUp { get; set; }
    }

    public class AgentId
    {
        public Guid Id { get; set; }
    }

    public class RegisterAgentResponse
    {
        public Guid Id { get; set; }
    }

    public class DeleteAgentRequest
    {
        public Guid Id { get; set; }
    }

    public class UpdateAgentRequest
    {
        public Guid Id { get; set; }
        public bool IsUp { get; set; }
    }
    public class UpdateAgentResponse
    { }

    public class DeleteAgentResponse{}

    /// <summary>
    /// Holds no Id or IsUp, so those Agent fields are not supplied by the caller.
    /// </summary>
    public class RegisterAgentRequest
    {
        public string RootUrl { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
    }
}
