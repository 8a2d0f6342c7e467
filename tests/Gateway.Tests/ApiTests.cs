using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Gateway.DependencyInjection;
using Gateway.Host;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Gateway.Tests
{
    /// <summary>
    /// The real Host over the real Container, on a free loopback port, with the built pipeline and
    /// stand-in add-ins beside the tests, the test database and a stand-in agent.
    /// </summary>
    public sealed class GatewayFixture : IDisposable
    {
        /// <summary>
        /// A field initializer, so the agent is running before the constructor builds the host.
        /// Approve and FileArrived are the resume operations the tests reach through /notify and a
        /// fired event; any other name would get no WSDL operation at the agent.
        /// </summary>
        public readonly AgentProcess Agent = new AgentProcess("Approve", "FileArrived");
        public readonly string Plugins = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins");
        public readonly Uri Url;
        private readonly Container _container;
        private readonly Host.Host _host;

        public GatewayFixture()
        {
            int port = AgentProcess.FreePort();
            Url = new Uri(string.Format("http://localhost:{0}/", port));
            _container = new Container(new ContainerSettings(port, Url, new Uri(Url, "/agents"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pipeline"), Plugins));
            _host = new Host.Host(_container, typeof(RegistrationService.Service).Assembly, typeof(RoutingService.Service).Assembly,
                typeof(ListeningService.Service).Assembly, typeof(ReportingService.Service).Assembly);
            _host.Init();
            // Url.ToString() keeps the trailing slash, giving the same root that Call resolves
            // paths against.
            _host.Start(Url.ToString());
        }

        /// <summary>
        /// Tears down in reverse order of creation: the host is stopped and disposed before the
        /// container it was built on, and the agent process goes last.
        /// </summary>
        public void Dispose()
        {
            _host.Stop();
            _host.Dispose();
            _container.Dispose();
            Agent.Dispose();
        }
    }

    [Collection("Database")]
    public class ApiTests : IClassFixture<GatewayFixture>
    {
        private readonly GatewayFixture _gateway;

        public ApiTests(GatewayFixture gateway)
        {
            _gateway = gateway;
        }

        /// <summary>
        /// Resolves path against root, and writes a JSON body only when one is given. A
        /// WebException that carries a response (a 4xx or 5xx answer) is turned back into that
        /// response so its status and body can be checked. One without a response, such as a
        /// refused connection, still propagates. An empty body gives a null token, as for the 204
        /// of DELETE /events.
        /// </summary>
        public static Tuple<HttpStatusCode, JToken> Call(Uri root, string method, string path, object body = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(new Uri(root, path));
            request.Method = method;
            if (body != null)
            {
                request.ContentType = "application/json";
                var bytes = Encoding.UTF8.GetBytes(JToken.FromObject(body).ToString());
                using (var stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                response = (HttpWebResponse)e.Response;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                var text = reader.ReadToEnd();
                return Tuple.Create(response.StatusCode, text.Length == 0 ? null : JToken.Parse(text));
            }
        }

        private Tuple<HttpStatusCode, JToken> Call(string method, string path, object body = null)
        {
            return Call(_gateway.Url, method, path, body);
        }

        private string RegisterAgent(string name, Uri rootUrl)
        {
            // Version is a fixed "1.2", which the lifecycle test reads back; the answer's Id is
            // what every later /agents/{id} call uses.
            var answer = Call("POST", "/agents", new { RootUrl = rootUrl.ToString(), Name = name, Version = "1.2" });
            Assert.Equal(HttpStatusCode.OK, answer.Item1);
            return (string)answer.Item2["Id"];
        }

        private string Published(string id)
        {
            // The file the FilePublisher add-in keeps for an agent: it exists while the agent is
            // up and is gone once the agent is set down.
            return Path.Combine(_gateway.Plugins, "FilePublisher", "Published", id + ".txt");
        }

        /// <summary>
        /// Polls every 50 ms for up to 10 seconds, then asserts once more. A condition that becomes
        /// true just at the deadline still passes, and one that never does fails the test.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            var until = DateTime.UtcNow.AddSeconds(10);
            while (!condition() && DateTime.UtcNow < until)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        [Fact]
        public void AgentIsRegisteredListedFetchedSetDownAndDeleted()
        {
            // Names are unique per test because the database is emptied only once per collection,
            // so rows from earlier tests stay.
            var name = "agent-" + Guid.NewGuid().ToString("N");
            var id = RegisterAgent(name, _gateway.Agent.Url);
            Assert.Contains("AgentName=" + name, File.ReadAllText(Published(id)));

            var all = Call("GET", "/agents").Item2;
            Assert.Contains(all, a => (string)a["Id"] == id && (bool)a["IsUp"]);
            var one = Call("GET", "/agents/" + id).Item2;
            Assert.Equal(name, (string)one["Name"]);
            Assert.Equal("1.2", (string)one["Version"]);
            Assert.Equal(_gateway.Agent.Url.ToString(), (string)one["RootUrl"]);

            // Setting IsUp to false both changes the stored flag and removes the published file,
            // as the next two asserts check.
            Assert.Equal(HttpStatusCode.OK, Call("POST", "/agents/" + id, new { IsUp = false }).Item1);
            Assert.False((bool)Call("GET", "/agents/" + id).Item2["IsUp"]);
            Assert.False(File.Exists(Published(id)));

            Assert.Equal(HttpStatusCode.OK, Call("DELETE", "/agents/" + id).Item1);
            var missing = Call("GET", "/agents/" + id);
            // A deleted agent answers 500 with a message, not 404.
            Assert.Equal(HttpStatusCode.InternalServerError, missing.Item1);
            Assert.Equal("No agent could be found with the provided parameter.", (string)missing.Item2["ResponseStatus"]["Message"]);
        }

        [Fact]
        public void ExecuteNotifyAndCancelReachTheAgentAndWorkflowFaultsBecomeHttpErrors()
        {
            var name = "agent-" + Guid.NewGuid().ToString("N");
            RegisterAgent(name, _gateway.Agent.Url);
            var routing = new { AgentName = name };
            var key = Guid.NewGuid().ToString("N");

            Assert.Equal(HttpStatusCode.OK, Call("POST", "/execute", new { RoutingInfo = routing, Message = "<start id=\"1\" />", WorkflowInstanceKey = key }).Item1);
            // The agent prints operation, key and parameters; the Message XML is expected exactly
            // as sent, e.g. "Execute 3f2a... <start id="1" />".
            Assert.Equal("Execute " + key + " <start id=\"1\" />", _gateway.Agent.NextCall());
            Assert.Equal(HttpStatusCode.OK, Call("POST", "/notify", new { RoutingInfo = routing, EventName = "Approve", Message = "<ok />", WorkflowInstanceKey = key }).Item1);
            Assert.Equal("Approve " + key + " <ok />", _gateway.Agent.NextCall());

            // The same key again makes the agent answer with an instance-key-collision fault,
            // which the gateway turns into 409 with ErrorCode "Duplicated instance key".
            var duplicated = Call("POST", "/execute", new { RoutingInfo = routing, Message = "<start />", WorkflowInstanceKey = key });
            Assert.Equal(HttpStatusCode.Conflict, duplicated.Item1);
            Assert.Equal("Duplicated instance key", (string)duplicated.Item2["ResponseStatus"]["ErrorCode"]);
            // Takes the agent's line for the faulted call, so the next NextCall reads the Cancel
            // that follows.
            _gateway.Agent.NextCall();

            Assert.Equal(HttpStatusCode.OK, Call("POST", "/cancel", new { RoutingInfo = routing, Message = "<why />", WorkflowInstanceKey = key }).Item1);
            Assert.Equal("Cancel " + key + " <why />", _gateway.Agent.NextCall());

            // The first Cancel removed the key at the agent, so this one gets an
            // instance-not-found fault: 404 with no stack trace in the body.
            var unknown = Call("POST", "/cancel", new { RoutingInfo = routing, Message = "<why />", WorkflowInstanceKey = key });
            Assert.Equal(HttpStatusCode.NotFound, unknown.Item1);
            Assert.Equal("Instance not found", (string)unknown.Item2["ResponseStatus"]["ErrorCode"]);
            Assert.Null((string)unknown.Item2["ResponseStatus"]["StackTrace"]);
            _gateway.Agent.NextCall();

            // No agent is registered under this name, so nothing reaches the agent and no line is
            // taken from it.
            var noAgent = Call("POST", "/execute", new { RoutingInfo = new { AgentName = "nobody-" + key }, Message = "<start />", WorkflowInstanceKey = key });
            Assert.Equal(HttpStatusCode.InternalServerError, noAgent.Item1);
            Assert.StartsWith("There no agent with the provided name 'nobody-" + key + "'.", (string)noAgent.Item2["ResponseStatus"]["Message"]);

            var deadName = "dead-" + key;
            // Registered at a free port on which nothing listens, so the gateway's SOAP call
            // cannot connect and the answer is 503.
            RegisterAgent(deadName, new Uri(string.Format("http://localhost:{0}/", AgentProcess.FreePort())));
            var dead = Call("POST", "/execute", new { RoutingInfo = new { AgentName = deadName }, Message = "<start />", WorkflowInstanceKey = key });
            Assert.Equal(HttpStatusCode.ServiceUnavailable, dead.Item1);
            Assert.Equal("Unreachable service", (string)dead.Item2["ResponseStatus"]["ErrorCode"]);
        }

        [Fact]
        public void ListenersAreListedAndFetchedByName()
        {
            var listeners = Call("GET", "/listeners").Item2;
            // $..Name matches Name at any depth, so the test holds whatever shape the listener
            // list has.
            Assert.Contains(listeners.SelectTokens("$..Name"), n => (string)n == "FileListener");
            var listener = Call("GET", "/listeners/FileListener");
            Assert.Equal(HttpStatusCode.OK, listener.Item1);
            Assert.Equal("FileListener", (string)listener.Item2["Name"]);
        }

        [Fact]
        public void EventIsRegisteredListedFiredAndDeleted()
        {
            var name = "agent-" + Guid.NewGuid().ToString("N");
            RegisterAgent(name, _gateway.Agent.Url);
            var key = Guid.NewGuid().ToString("N");
            // Starts the instance first; without it the agent would fault the later FileArrived
            // with instance-not-found.
            Call("POST", "/execute", new { RoutingInfo = new { AgentName = name }, Message = "<start />", WorkflowInstanceKey = key });
            _gateway.Agent.NextCall();

            var file = Path.Combine(Path.GetTempPath(), key + ".txt");
            var created = Call("POST", "/events", new { ListenerName = "FileListener", Criteria = new { File = file }, WorkflowInstanceKey = key, CallbackUrl = _gateway.Agent.Url.ToString(), CallbackOperation = "FileArrived" });
            Assert.Equal(HttpStatusCode.OK, created.Item1);
            // Watches a file that is never written, so this event must still be listed after the
            // first one fires.
            var kept = Call("POST", "/events", new { ListenerName = "FileListener", Criteria = new { File = file + ".never" }, WorkflowInstanceKey = key + "-2", CallbackUrl = _gateway.Agent.Url.ToString(), CallbackOperation = "FileArrived" });
            Func<JToken> events = () => Call("GET", "/events").Item2;
            Assert.Contains(events(), e => (string)e["WorkflowInstanceKey"] == key && (string)e["Criteria"]["File"] == file);

            File.WriteAllText(file, "arrived");
            try
            {
                // Writing the file fires the first event: the agent gets FileArrived with the file
                // path and its content, and the fired event is then removed from the list.
                Assert.Equal("FileArrived " + key + " <Dictionary><Item Key=\"File\">" + file + "</Item><Item Key=\"Content\">arrived</Item></Dictionary>", _gateway.Agent.NextCall());
                WaitFor(() => !events().Any(e => (string)e["WorkflowInstanceKey"] == key));
            }
            finally
            {
                // Runs even when an assert above fails, so no watched file is left in the temp
                // folder.
                File.Delete(file);
            }

            var keptId = (string)events().First(e => (string)e["WorkflowInstanceKey"] == key + "-2")["Id"];
            // DELETE answers 204 with no body, which Call returns as a null token.
            Assert.Equal(HttpStatusCode.NoContent, Call("DELETE", "/events/" + keptId).Item1);
            Assert.DoesNotContain(events(), e => (string)e["Id"] == keptId);
        }

        [Fact]
        public void ReportReachesTheReporter()
        {
            var info = Guid.NewGuid().ToString("N");
            Assert.Equal(HttpStatusCode.OK, Call("POST", "/report", new { AgentName = "reporting-agent", Info = new { progress = info } }).Item1);
            var reports = Path.Combine(_gateway.Plugins, "FileReporter", "Reports", "reports.txt");
            // The reporter writes asynchronously, so the test waits for the file to contain this
            // run's unique info. Single then requires exactly one line carrying it.
            WaitFor(() => File.Exists(reports) && File.ReadAllText(reports).Contains(info));
            Assert.Contains("reporting-agent", File.ReadLines(reports).Single(l => l.Contains(info)));
        }
    }
}
