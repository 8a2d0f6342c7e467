/*
 * Runs the gateway host end to end and in process. The first test saves an agent and a
 * file-listener event to the shared database. It then copies the built host into a temp folder
 * with its port and connection string rewritten, runs it under mono, and reads its console output
 * to see it restore that work and shut down on SIGINT. The second test starts GatewayService
 * directly and toggles the named status event to switch its HTTP routes off and on.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using Gateway.Core;
using Gateway.Data;
using Gateway.Host;
using ProjectBase.Configuration;
using ProjectBase.Utils;
using Topshelf;
using Xunit;

namespace Gateway.Tests
{
    /// <summary>
    /// Tests in the "Database" collection share one DatabaseFixture and never run in parallel with
    /// each other.
    /// </summary>
    [Collection("Database")]
    public class HostTests
    {
        private readonly IUnitOfWorkFactory _factory;

        public HostTests(DatabaseFixture database)
        {
            _factory = database.Factory;
        }

        /// <summary>
        /// Probes GET /agents with a two-second timeout; true only for 200, while a WebException
        /// (refused connection, timeout or error status) counts as not answering.
        /// </summary>
        private static bool Answers(Uri root)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(new Uri(root, "/agents"));
                request.Timeout = 2000;
                using (var response = (HttpWebResponse)request.GetResponse())
                    return response.StatusCode == HttpStatusCode.OK;
            }
            catch (WebException)
            {
                return false;
            }
        }

        /// <summary>
        /// Polls every 100 ms until the condition holds or the deadline passes, then asserts one
        /// final evaluation.
        /// </summary>
        private static void WaitFor(Func<bool> condition, int seconds = 60)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition() && DateTime.UtcNow < until)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        /// <summary>
        /// File.Copy does not overwrite, so the target must not already hold these files; the fresh
        /// GUID-named folder ensures that.
        /// </summary>
        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (var folder in Directory.GetDirectories(from))
                Copy(folder, Path.Combine(to, Path.GetFileName(folder)));
        }

        [Fact]
        public void GatewayHostStartsRestoresStoredWorkAndStopsOnInterrupt()
        {
            // The GUID key makes the agent name, workflow key and temp folder unique, so leftovers
            // from other runs never match the assertions.
            var key = Guid.NewGuid().ToString("N");
            var agent = Agent.Create("stored-" + key, "2.0", new Uri("http://localhost:9/"));
            agent.IsUp = true;
            var evt = Event.Create();
            evt.ListenerName = "FileListener";
            evt.WorkflowInstanceKey = key;
            evt.CallbackUrl = "http://localhost:9/";
            evt.CallbackOperation = "FileArrived";
            evt.Criteria = new XmlHelper<Dictionary>().Serialize(new Dictionary { { "File", "/nonexistent/" + key } }, false);
            using (var uow = _factory.Create())
            {
                uow.AgentRepository.Save(agent);
                uow.EventRepository.Save(evt);
                uow.Commit();
            }

            // Trimming the trailing slash makes GetDirectoryName drop the last folder of the
            // output path; the loop then walks up to the folder holding Directory.Build.props.
            var root = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'));
            while (!File.Exists(Path.Combine(root, "Directory.Build.props")))
                root = Path.GetDirectoryName(root);
            var dir = Path.Combine(Path.GetTempPath(), "gateway-" + key);
            Copy(Path.Combine(root, "Gateway.Host", "bin", "Debug"), dir);
            var port = AgentProcess.FreePort();
            var configFile = Path.Combine(dir, "Gateway.Host.exe.config");
            var config = XDocument.Load(configFile);
            // Single throws if the setting is missing or repeated; the host gets a free port and
            // the test's own connection string, so it reads the rows saved above.
            config.Descendants("add").Single(a => (string)a.Attribute("key") == "GatewayServicePort").SetAttributeValue("value", port);
            config.Descendants("add").Single(a => (string)a.Attribute("name") == "GatewayContext")
                .SetAttributeValue("connectionString", ConfigurationManager.ConnectionStrings["GatewayContext"].ConnectionString);
            config.Save(configFile);

            var log = new ConcurrentQueue<string>();
            var process = Process.Start(new ProcessStartInfo("mono", "Gateway.Host.exe") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true });
            // Output lines arrive on another thread, hence the concurrent queue; a null Data marks
            // the end of the stream.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) log.Enqueue(e.Data); };
            process.BeginOutputReadLine();
            try
            {
                var url = new Uri(string.Format("http://localhost:{0}/", port));
                WaitFor(() => log.Any(l => l.Contains("Host is now listening on " + url)));
                Assert.True(Answers(url));
                // The FilePublisher plug-in's file named after the agent's ID must carry the
                // stored agent's name, showing agents were restored from the database at startup.
                Assert.Contains("AgentName=stored-" + key, File.ReadAllText(Path.Combine(dir, "Plugins", "FilePublisher", "Published", agent.ID + ".txt")));
                WaitFor(() => log.Any(l => l.Contains("FileListener registered '" + key + "'")));

                // SIGINT must make the host log its shutdown, exit within 60 seconds and stop
                // answering.
                Process.Start("kill", "-INT " + process.Id).WaitForExit();
                Assert.True(process.WaitForExit(60000));
                Assert.Contains(log, l => l.Contains("Disabling service"));
                Assert.Contains(log, l => l.Contains("stopped."));
                Assert.False(Answers(url));
            }
            finally
            {
                // Kills a host left running by a failed assertion so the temp folder can be
                // deleted.
                if (!process.HasExited)
                    process.Kill();
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// A no-op HostControl lets GatewayService start and stop without a Topshelf host.
        /// </summary>
        private class Control : HostControl
        {
            public void Stop()
            {
            }

            public void RequestAdditionalTime(TimeSpan timeRemaining)
            {
            }
        }

        [Fact]
        public void StatusEventTurnsTheRoutesOffAndOn()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var url = new Uri(string.Format("http://localhost:{0}/", ConfigurationManager.AppSettings["GatewayServicePort"]));
            var service = new GatewayService("status test");
            var control = new Control();
            service.Start(control);
            try
            {
                WaitFor(() => Answers(url));
                // OpenExisting throws if the service has not created the event under the
                // configured name; Reset must take the routes down and Set bring them back.
                using (var status = EventWaitHandle.OpenExisting(ConfigurationManager.AppSettings["EventStatusName"]))
                {
                    status.Reset();
                    WaitFor(() => !Answers(url));
                    status.Set();
                    WaitFor(() => Answers(url));
                }
            }
            finally
            {
                // Stop runs even when a wait above fails; ErrorOccurred is checked only after Stop
                // returns.
                Assert.True(service.Stop(control));
            }
            Assert.False(service.ErrorOccurred);
        }
    }
}
