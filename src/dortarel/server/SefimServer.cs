/*
 * Runs a TCP request server on port 50001 of an IPv4 address, and also starts an HTTP server on
 * port 81 through SimpleHttpServerStarter. A background thread in listen posts one asynchronous
 * accept at a time and waits on allDone until acceptCallback signals. Each connection is read into
 * a StateObject buffer until SocketUtil reports the end-of-data flag. The request is then handled
 * either as UTF-8 JSON text prefixed by "JSON", passed to SqlData.json, or as a binary
 * SocketRequest run through SocketRequestInvoker. Replies end with the same flag, and each
 * request's timing and method name are logged to the monitor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using lordetra.Data;
using lordetra.Data.SocketData;
using lordetra.Data.Searializer;
using dortarel.server.Json;


namespace dortarel.server
{
    public class SefimServer
    {
        /// <summary>
        /// Static, so every SefimServer instance shares this accept signal.
        /// </summary>
        public static ManualResetEvent allDone = new ManualResetEvent(false);
        
        private static SefimServer instance;
        IServerMonitor monitor;
        SqlData service;
        
        bool serverActive;
        Thread listenerThread;
        IPAddress listeningIp;
        static byte[] jsonMark = Encoding.UTF8.GetBytes("JSON");

        public SefimServer(SqlData service, IPAddress listeningIp, IServerMonitor monitor)
        {
            this.listeningIp = listeningIp;
            this.monitor = monitor;
            // ClientCounter.monitor is static, so the most recently constructed server's monitor
            // receives its logs.
            ClientCounter.monitor = monitor;
            this.service = service;
            listenerThread = new Thread(listen);
            listenerThread.IsBackground = true;
        }

        /// <summary>
        /// Each completed receive adds its byte count to the state's running total, and a zero-byte
        /// read means the peer stopped sending.
        /// </summary>
        public void ReadCallback(IAsyncResult ar)
        {
            StateObject state = (StateObject)ar.AsyncState;
            Socket handler = state.workSocket;

            try
            {
                int bytesRead = handler.EndReceive(ar);
                state.totalBytesRead += bytesRead;
                if (SocketUtil.hasEndOfDataFlag(state.buffer, state.totalBytesRead))
                {
                    StateObject state2 = new StateObject();
                    state2.workSocket = handler;
                    state2.serverEvent = new ServerMonitorEvent(DateTime.Now);

                    state.serverEvent.StartTime = DateTime.Now;
                    // The next request on the same socket is read into a fresh state2 before this
                    // one is served, so one connection can carry many requests.
                    if (bytesRead > 0)
                        handler.BeginReceive(state2.buffer, 0, 524288, 0, new AsyncCallback(ReadCallback), state2);
                    
                    string methodName = "";
                    
                    if (isJSONrequest(state.buffer))
                    {
                        
                        Exception err = null;
                        try
                        {
                           // A failure here does not stop the request. The exception is passed to
                           // service.json by reference, and whatever err holds afterwards is
                           // logged.
                           ClientCounter.tryToConnectClient(handler);
                        }
                        catch (Exception e)
                        {
                            err = e;
                        }

                        // The JSON text lies between the mark and the end flag. For "JSON{}"
                        // followed by an F-byte flag, totalBytesRead is 6 + F and the count is 6 +
                        // F - 4 - F = 2, giving "{}".
                        string retVal = service.json(System.Text.Encoding.UTF8.GetString(state.buffer, jsonMark.Length, state.totalBytesRead - jsonMark.Length - SocketUtil.END_OF_DATA_FLAG.Length), ref methodName, ref err);
                        handler.Send(SocketUtil.addEOF(Encoding.UTF8.GetBytes(retVal)));
                        methodName = "JSON:" + methodName;
                        if(err != null) monitor.printLog(new ServerMonitorEvent(err));
                    }
                    else
                    {
                        int srlindex = 0;
                        SocketRequest req = (SocketRequest)BinarySerializer.deserialize(state.buffer, ref srlindex);

                        Object rr;

                        rr = invokeDotNetClientRequest(req, handler);

                        // Failures inside invokeDotNetClientRequest come back as a RemoteError
                        // value, so the client receives them as an ordinary serialized reply.
                        byte[] send = SocketUtil.addEOF(BinarySerializer.serialize(rr));
                        handler.Send(send);
                        methodName = req.MethodName;
                    }

                    state.serverEvent.EndTime = DateTime.Now;
                    state.serverEvent.ClientName = handler.RemoteEndPoint.ToString();
                    state.serverEvent.MethodName = methodName;
                    monitor.printLog(state.serverEvent);
                    if (bytesRead == 0)
                        handler.Close();

                }
                else
                {
                    // Without the flag the request is incomplete, so reading continues in the same
                    // buffer at offset totalBytesRead. A zero-byte read here closes the socket and
                    // discards the partial request.
                    if (bytesRead > 0)
                    handler.BeginReceive(state.buffer, state.totalBytesRead, state.getRemainingBufferSize(), 0, new AsyncCallback(ReadCallback), state);
                    else
                    handler.Close();
                }
            }
            catch (ObjectDisposedException e)
            {
                monitor.printLog(new ServerMonitorEvent(e.Message));
            }
            catch (SocketException e)
            {
                monitor.printLog(new ServerMonitorEvent("SocketException: " + e.Message + " Error Code: " + e.ErrorCode.ToString()));
                handler.Close();
            }
            catch (Exception e)
            {
                monitor.printLog(new ServerMonitorEvent(e));
            }
        }

        /// <summary>
        /// A request counts as JSON exactly when its first bytes equal the UTF-8 bytes of "JSON",
        /// so a binary request must not begin with them.
        /// </summary>
        private bool isJSONrequest(Byte[] p)
        {
            if (p.Length < jsonMark.Length)
                return false;

            for (int i = 0; i < jsonMark.Length; i++)
            {
                if (jsonMark[i] != p[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Exceptions from ClientCounter or from the invoked method are logged and returned as a
        /// RemoteError. Reflection wraps the method's own exception in TargetInvocationException,
        /// which is why InnerException's message is appended after " &gt;&gt;&gt; ".
        /// </summary>
        private object invokeDotNetClientRequest(SocketRequest req, Socket client)
        {
            try
            {
                ClientCounter.tryToConnectClient(client);
                object rr = SocketRequestInvoker.Invoke(service, req);
                return rr;
            }
            catch (Exception e)
            {
                string msg = "HATA:"+req.MethodName + " MSG:" + e.Message;
                if (e.InnerException != null) msg += " >>> " + e.InnerException.Message;
                monitor.printLog(new ServerMonitorEvent(e, msg));
                
                return new RemoteError(msg);
            }
        }

        /// <summary>
        /// While serverActive is false the accept is left unfinished. This happens when stop closes
        /// the listener; stop's own allDone.Set has already released the listen loop.
        /// </summary>
        public void acceptCallback(IAsyncResult ar)
        {
            if (serverActive == false)
                return;

            // Signalling before EndAccept lets listen post the next accept at once, even if this
            // one fails.
            allDone.Set();
            Socket listener = (Socket)ar.AsyncState;
            Socket handler;
            try
            {
                handler = listener.EndAccept(ar);
            }
            catch (Exception e)
            {
                monitor.printLog(new ServerMonitorEvent(e));
                return;
            }
            StateObject state = new StateObject();
            state.workSocket = handler;
            state.serverEvent = new ServerMonitorEvent(DateTime.Now);
            
            try
            {
                handler.BeginReceive(state.buffer, 0, 524288, 0, new AsyncCallback(ReadCallback), state);
            }
            catch (Exception e)
            {
                monitor.printLog(new ServerMonitorEvent(e));
                handler.Close();
            }
        }

        public void listen()
        {
            monitor.printLog(new ServerMonitorEvent(i18n.i18n.t("Server dinleme soketlerini açıyor...")));
            monitor.printLog(new ServerMonitorEvent("IP:" + listeningIp.ToString()));
            monitor.printLog(new ServerMonitorEvent("Port:" + 50001.ToString()));
            IPEndPoint localEndPoint = new IPEndPoint(listeningIp, 50001);
            Socket listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {

                listener.Bind(localEndPoint);
                listener.Listen(100);
                monitor.printLog(new ServerMonitorEvent(i18n.i18n.t("Dinliyor.")));
                // Each pass resets allDone, posts one accept and blocks until acceptCallback or
                // stop sets the event. After stop clears serverActive, the loop ends and the
                // listening socket is closed.
                while (serverActive)
                {
                    allDone.Reset();
                    listener.BeginAccept(new AsyncCallback(acceptCallback), listener);
                    allDone.WaitOne();
                }
                monitor.printLog(new ServerMonitorEvent(i18n.i18n.t("Sunucu kapanıyor...")));
                listener.Close();

                monitor.printLog(new ServerMonitorEvent(i18n.i18n.t("Sunucu kapandı")));
            }
            catch (Exception ex)
            {
                monitor.printLog(new ServerMonitorEvent(ex));
            }
        }

        public void start()
        {
            serverActive = true;
            monitor.printLog(new ServerMonitorEvent(i18n.i18n.t("Server başlatılıyor...")));
            // A Thread cannot be started twice, so a restart after stop needs a new background
            // thread.
            if (listenerThread.ThreadState != ThreadState.Unstarted)
            {
                listenerThread = new Thread(listen);
                listenerThread.IsBackground = true;
            }
            listenerThread.Start();
            SimpleHttpServerStarter.setMonitor(monitor);
            SimpleHttpServerStarter.start(listeningIp,81);

        }

        public static IPAddress[] getServerAdresses()
        {
            IPHostEntry addresses = Dns.GetHostEntry(Dns.GetHostName());
            List<IPAddress> addresses2=new List<IPAddress>();
            foreach (IPAddress ipaddress in addresses.AddressList)
            {
                // Only IPv4 addresses are returned, matching the InterNetwork socket that listen
                // creates.
                if (ipaddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) addresses2.Add(ipaddress);
            }
            return addresses2.ToArray();
        }

        public void stop()
        {
            // serverActive is cleared before allDone is set so that the released listen loop sees
            // false and exits. The join waits at most one second, and the cache is cleared after a
            // further half-second pause.
            ClientCounter.clear();
            SimpleHttpServerStarter.stop();
            this.serverActive = false;
            allDone.Set();
            if(listenerThread.IsAlive)listenerThread.Join(1000);

            Thread.Sleep(500);
            clearCache();
        }

        private void clearCache()
        {
            CacheManager.clear();
            monitor.printLog(new ServerMonitorEvent(i18n.i18n.t("Veri ara belleği temizlendi.")));
        }

        public bool IsActive()
        {
            return serverActive;
        }

        /// <summary>
        /// Requests dispatched after this call use the new SqlData, since the field is read as each
        /// one is handled.
        /// </summary>
        public void setConnection(SqlData sqlData)
        {
            service = sqlData;
        }
    }
}
