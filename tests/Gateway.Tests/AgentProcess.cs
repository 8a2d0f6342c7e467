using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Gateway.Tests
{
    /// <summary>
    /// Runs the stand-in workflow agent (WorkflowAgent.exe beside the tests) on a free loopback port
    /// and hands out the lines it prints; the process is killed on Dispose.
    /// </summary>
    public sealed class AgentProcess : IDisposable
    {
        private readonly Process _process;
        private readonly BlockingCollection<string> _lines = new BlockingCollection<string>();
        private bool _disposed;

        public AgentProcess(params string[] resumeOperations)
        {
            var port = FreePort();
            Url = new Uri(string.Format("http://localhost:{0}/", port));
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WorkflowAgent.exe");
            var arguments = string.Format("{0} {1}", port, string.Join(" ", resumeOperations));
            var onMono = Type.GetType("Mono.Runtime") != null;
            _process = Process.Start(new ProcessStartInfo(onMono ? "mono" : exe, onMono ? "\"" + exe + "\" " + arguments : arguments)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            });
            _process.OutputDataReceived += (s, e) => { if (e.Data != null) _lines.Add(e.Data); };
            _process.BeginOutputReadLine();
            var first = NextLine();
            if (first == null || !first.StartsWith("Listening"))
            {
                if (!_process.HasExited)
                    _process.Kill();
                var message = "The workflow agent did not start: " + first + _process.StandardError.ReadToEnd();
                _process.Dispose();
                throw new InvalidOperationException(message);
            }
        }

        public Uri Url { get; private set; }

        /// <summary>
        /// The next line the agent printed, waiting up to 10 seconds; null when none came.
        /// </summary>
        public string NextLine()
        {
            string line;
            return _lines.TryTake(out line, 10000) ? line : null;
        }

        /// <summary>
        /// The next operation the agent received, past its WSDL downloads.
        /// </summary>
        public string NextCall()
        {
            var line = NextLine();
            return line != null && line.StartsWith("GET ") ? NextCall() : line;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            if (!_process.HasExited)
                _process.Kill();
            _process.WaitForExit();
            _process.Dispose();
        }
    }
}
