using System;
using System.Net;
using System.Threading;
using lordetra.Data;
using lordetra.Printing;

namespace dortarel.server
{
    /// <summary>
    /// The server program (App.exe server): SefimServer on the address of the local setting
    /// ServerIP (else the machine's first IPv4 address), every ServerMonitorEvent printed on the
    /// console, and the print queue printed once a second.
    /// </summary>
    public class ServerConsole : IServerMonitor
    {
        public void printLog(ServerMonitorEvent e)
        {
            Console.WriteLine(e);
        }

        public void setMaxProgress(int p)
        {
        }

        public void setProgress(int p)
        {
        }

        public static void run()
        {
            SqlData service = DataService.get();
            string ip = DataService.getLocalSettings().getValue("ServerIP", "");
            IPAddress address = ip == "" ? SefimServer.getServerAdresses()[0] : IPAddress.Parse(ip);
            ServerConsole monitor = new ServerConsole();
            new SefimServer(service, address, monitor).start();
            while (true)
            {
                try
                {
                    // The server's requests run under the same lock, one at a time on the one connection.
                    lock (service)
                        PrintJobRunner.printWaitingJobs();
                }
                catch (Exception e)
                {
                    monitor.printLog(new ServerMonitorEvent(e));
                }
                Thread.Sleep(1000);
            }
        }
    }
}
