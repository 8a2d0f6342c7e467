// Stands in for a remote workflow agent: a SOAP workflow service on another machine.
using System;
using System.Linq;
using System.Threading;

namespace WorkflowAgent
{
    /// <summary>
    /// Usage: WorkflowAgent.exe port [resumeOperation...]. Serves until the process is ended (Ctrl+C).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("Usage: WorkflowAgent.exe <port> [resumeOperation...]");
                return 1;
            }
            new Agent(port, args.Skip(1), Console.Out).Start();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
