/*
 * HttpServer listens on a fixed address and port in a blocking accept loop and starts a new thread
 * running HttpProcessor.process for each connection. Subclasses supply the GET and POST handling.
 * SimpleHttpServerStarter holds one static MyHttpServer, runs its listen loop on a background
 * thread and keeps the monitor both classes log through. setMonitor has to be called before start,
 * because listen logs through getMonitor as soon as it begins.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using i18n;

namespace dortarel.server.Json
{
    public abstract class HttpServer
    {

        protected int port;
        TcpListener listener;
        /// <summary>
        /// The accept loop checks this flag. stop clears it before closing the listener, so the
        /// exception from the interrupted AcceptTcpClient is logged as a shutdown message rather
        /// than as an error.
        /// </summary>
        bool is_active = true;
        IPAddress addr;

        public HttpServer(IPAddress ipaddr, int port)
        {
            this.port = port;
            this.addr = ipaddr;
        }

        public void listen()
        {
            listener = new TcpListener(addr, port);
            listener.Start();
            SimpleHttpServerStarter.getMonitor().printLog(new ServerMonitorEvent(i18n.i18n.t("Şefim Android kurmak için, browser ile bu adrese giriniz")+" : http://" + addr.ToString() + ":" + port.ToString()));
            while (is_active)
            {
                try
                {
                    // This blocks until a client connects. Each client is then handled on its own
                    // thread, so a slow request does not stall accepting.
                    TcpClient s = listener.AcceptTcpClient();
                    HttpProcessor processor = new HttpProcessor(s, this);

                    System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(processor.process));
                  
                    thread.Start();
                    System.Threading.Thread.Sleep(1);
                }
                catch (Exception ex)
                {
                    if (is_active)
                    {
                        SimpleHttpServerStarter.getMonitor().printLog(new ServerMonitorEvent(ex));
                    }
                    else
                    {
                        SimpleHttpServerStarter.getMonitor().printLog(new ServerMonitorEvent(i18n.i18n.t("Server kapanirken oluşan hata dikkate alınmadı:{0}", new object[] { ex.Message })));
                    }
                }
            }
        }

        internal void stop()
        {
            // The flag must be cleared before the socket is closed so the catch block in listen
            // sees the shutdown.
            is_active = false;
            listener.Server.Close();
            listener.Stop();
            
        }

        public abstract void handleGETRequest(HttpProcessor p);
        public abstract void handlePOSTRequest(HttpProcessor p, StreamReader inputData);
    }


    public class SimpleHttpServerStarter
    {
        private static HttpServer httpServer;
        private static System.Threading.Thread thread;


        private static IServerMonitor monitor;

        /// <summary>
        /// Always returns 0, and replaces any earlier static server and thread references.
        /// </summary>
        public static int start(IPAddress ipaddr, int port)
        {
            httpServer = new MyHttpServer(ipaddr, port);
            thread = new System.Threading.Thread(new System.Threading.ThreadStart(httpServer.listen));
            // A background thread does not keep the process alive after the foreground threads
            // exit.
            thread.IsBackground = true;
            thread.Start();
            return 0;
        }

        internal static void setMonitor(IServerMonitor m)
        {
            monitor = m;
            
        }


        internal static IServerMonitor getMonitor()
        {
            return monitor;
        }

        internal static void stop()
        {
           // Waits at most one second for the listen thread, then stops the listener and logs.
           thread.Join(1000);
           httpServer.stop();
           monitor.printLog(new ServerMonitorEvent("Server stopped."));
        }
    }
}
