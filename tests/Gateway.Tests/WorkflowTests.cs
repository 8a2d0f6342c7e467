/*
 * Checks the errors a workflow client raises against an AgentProcess that xUnit creates afresh for
 * each test. An unknown instance key yields InstanceNotFoundException and a stopped agent yields
 * UnreachableServiceException. Malformed XML parameters throw ArgumentException without reaching
 * the agent.
 */
using System;
using Gateway.WorkflowService;
using Xunit;

namespace Gateway.Tests
{
    public class WorkflowTests : IDisposable
    {
        private readonly AgentProcess _agent = new AgentProcess("Approve", "FileArrived");

        public void Dispose()
        {
            _agent.Dispose();
        }

        private IWorkflowClient CreateClient()
        {
            return new WorkflowService.WorkflowService().CreateClient(_agent.Url);
        }

        [Fact]
        public void ResumeOfUnknownKeyIsInstanceNotFound()
        {
            using (var client = CreateClient())
            {
                Assert.Equal("nope", Assert.Throws<InstanceNotFoundException>(() => client.Resume("<a />", "nope", "Approve")).InstanceKey);
            }
        }

        [Fact]
        public void NothingListeningIsUnreachableService()
        {
            using (var client = CreateClient())
            {
                // Disposing the agent before the call leaves nothing at its URL; the class Dispose
                // then disposes it a second time.
                _agent.Dispose();
                Assert.Throws<UnreachableServiceException>(() => client.Execute("<start />", "k4"));
            }
        }

        [Fact]
        public void MalformedParametersAreRejectedBeforeSending()
        {
            using (var client = CreateClient())
            {
                Assert.Throws<ArgumentException>(() => client.Execute("<start>", "k5"));
                Assert.Throws<ArgumentException>(() => client.Resume("", "k5", "Approve"));
                client.Execute("<ok />", "k5");
            }
            // The next recorded call is the valid execute, so neither rejected call reached the
            // agent.
            Assert.Equal("Execute k5 <ok />", _agent.NextCall());
        }
    }
}
