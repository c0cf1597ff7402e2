// The stand-in for the product's background service and its update server, run as a console program:
//   mono ServiceStub.exe [--address net.tcp://localhost:8733/wfc] [--data FILE] [--log FILE]
//                        [--update http://localhost:8734/]
// Activation always refuses. See ProxyService and UpdateServer for what they do.
using System;
using System.IO;
using System.Threading;

namespace WindowsFirewallControl.ServiceStub
{
    /// <summary>
    /// Starts the stand-in and serves until Ctrl+C. The data file (rules and settings, JSON) and
    /// the connection log file default to ServiceStub.json and connections.log beside the program;
    /// the update server serves the folder update beside the program.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string address = StubHost.DefaultAddress;
            string dataFile = Path.Combine(folder, "ServiceStub.json");
            string logFile = Path.Combine(folder, "connections.log");
            string update = UpdateServer.DefaultPrefix;

            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--address" when value != null:
                        address = value;
                        i++;
                        break;
                    case "--data" when value != null:
                        dataFile = Path.GetFullPath(value);
                        i++;
                        break;
                    case "--log" when value != null:
                        logFile = Path.GetFullPath(value);
                        i++;
                        break;
                    case "--update" when value != null:
                        update = value;
                        i++;
                        break;
                    default:
                        Console.Error.WriteLine("Usage: ServiceStub.exe [--address URL] [--data FILE] [--log FILE] [--update URL-PREFIX]");
                        return 2;
                }
            }

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };

            using (new StubHost(address, dataFile, logFile))
            using (new UpdateServer(update, Path.Combine(folder, "update")))
            {
                Console.WriteLine("Service stand-in serving on " + address);
                Console.WriteLine("Update stand-in serving on " + update);
                Console.WriteLine("Data file: " + dataFile);
                Console.WriteLine("Connection log: " + logFile);
                stop.WaitOne();
            }
            return 0;
        }
    }
}
