using System;
using Gateway.WorkflowService;
using ProjectBase.Configuration;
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
        public void ExecuteResumeAndCancelReachTheAgentWithKeyAndParameters()
        {
            using (var client = CreateClient())
            {
                client.Execute("<start id=\"1\" />", "k1");
                client.Resume("<approved>yes</approved>", "k1", "Approve");
                client.Cancel("<reason>done</reason>", "k1");
            }
            Assert.Equal("Execute k1 <start id=\"1\" />", _agent.NextCall());
            Assert.Equal("Approve k1 <approved>yes</approved>", _agent.NextCall());
            Assert.Equal("Cancel k1 <reason>done</reason>", _agent.NextCall());
        }

        [Fact]
        public void ResumeWithDictionarySendsItsEntries()
        {
            using (var client = CreateClient())
            {
                client.Execute("<start />", "k2");
                client.Resume(new Dictionary { { "File", "a.txt" } }, "k2", "FileArrived");
            }
            _agent.NextCall();
            Assert.Equal("FileArrived k2 <Dictionary><Item Key=\"File\">a.txt</Item></Dictionary>", _agent.NextCall());
        }

        [Fact]
        public void SameKeyTwiceIsDuplicatedInstanceKey()
        {
            using (var client = CreateClient())
            {
                client.Execute("<start />", "k3");
                var exception = Assert.Throws<DuplicatedInstanceKeyException>(() => client.Execute("<start />", "k3"));
                Assert.Equal("k3", exception.InstanceKey);
            }
        }

        [Fact]
        public void ResumeOrCancelOfUnknownKeyIsInstanceNotFound()
        {
            using (var client = CreateClient())
            {
                Assert.Equal("nope", Assert.Throws<InstanceNotFoundException>(() => client.Resume("<a />", "nope", "Approve")).InstanceKey);
                Assert.Equal("nope", Assert.Throws<InstanceNotFoundException>(() => client.Cancel("<a />", "nope")).InstanceKey);
            }
        }

        [Fact]
        public void NothingListeningIsUnreachableService()
        {
            var service = new WorkflowService.WorkflowService();
            Assert.Throws<UnreachableServiceException>(() => service.CreateClient(new Uri(string.Format("http://localhost:{0}/", AgentProcess.FreePort()))));
            using (var client = CreateClient())
            {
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
            Assert.Equal("Execute k5 <ok />", _agent.NextCall());
        }
    }
}
