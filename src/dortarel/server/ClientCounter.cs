using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace dortarel.server
{
    /// <summary>
    /// The set of client addresses the server has answered since it started. A client is known by
    /// its IP address, so a reconnect from a new port is the same client.
    /// </summary>
    public class ClientCounter
    {
        public static IServerMonitor monitor;

        private static readonly HashSet<string> clients = new HashSet<string>();

        /// <summary>
        /// Called before every request. An address not seen before is added and reported to the
        /// monitor with the new client count.
        /// </summary>
        public static void tryToConnectClient(Socket client)
        {
            IPEndPoint endPoint = client.RemoteEndPoint as IPEndPoint;
            string address = endPoint != null ? endPoint.Address.ToString() : "" + client.RemoteEndPoint;
            int count;
            lock (clients)
            {
                if (!clients.Add(address))
                    return;
                count = clients.Count;
            }
            if (monitor != null)
                monitor.printLog(new ServerMonitorEvent(i18n.i18n.t("Yeni istemci bağlandı: {0} (toplam {1})", address, count)));
        }

        public static void clear()
        {
            lock (clients)
            {
                clients.Clear();
            }
        }
    }
}
