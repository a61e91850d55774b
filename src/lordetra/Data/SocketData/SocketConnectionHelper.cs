/*
 * Sends a method name and its arguments to a server over TCP and returns the deserialized reply.
 * The request is serialized, followed by the end-of-data marker and written; the reply is then
 * read into a reused buffer until the marker arrives. The connected socket is kept across calls.
 * On any failure the socket is closed and a retry counter decides whether to resend automatically,
 * ask the user through the error view, or rethrow.
 */
using System;
using System.Net;
using System.Net.Sockets;
using lordetra.Data.Searializer;

namespace lordetra.Data.SocketData
{
    public class SocketConnectionHelper
    {
        /// <summary>
        /// 4,194,304 bytes, that is 4 MiB; a whole reply plus its marker has to fit in
        /// returnBuffer, which each request overwrites.
        /// </summary>
        private const int MAX_BUFFER_SIZE = 4194304;
        private byte[] returnBuffer = new byte[MAX_BUFFER_SIZE];

        public const int SERVER_PORT = 50001;
        public const int SIMPLE_HTTP_SERVER_ANDROIDCLIENTINSTALLER = 81;

        private string hostAddress;
        /// <summary>
        /// Budget of automatic retries; canRetry adds one or two per failure depending on the error
        /// code.
        /// </summary>
        private static int MAX_RETRY_COUNT = 10;

        public lordetra.View.IDataOperationErrorView errorView;

        private IPAddress hostIP = null;

        public Socket tempSocket = null;

        public SocketConnectionHelper(string hostAdr)
        {
            hostAddress = hostAdr;
        }

        public Object sendRequest(String mName, params Object[] args)
        {
            SocketRequest request = new SocketRequest();

            request.Arguments = args;
            request.MethodName = mName;

            // beginProc and endProc bracket the whole exchange, every retry included, since
            // retries happen inside the inner call.
            errorView.beginProc();

            try
            {
                return sendRequest(request);
            }
            finally
            {
                errorView.endProc();
            }
        }

        public Object sendRequest(SocketRequest request)
        {
            // A fresh counter per top-level request, so retries spent on one request leave the
            // next request's budget untouched.
            int retryCount = 0;
            try
            {
                return sendRequest(request, ref retryCount);
            }
            finally
            {
                errorView.HideWindow();
            }
        }

        private void nulifySocket()
        {
            try
            {
                // Errors from closing an already broken socket are ignored; the field is cleared
                // either way so createSocket reconnects.
                tempSocket.Close();
            }
            catch (Exception)
            {
            }
            tempSocket = null;
        }

        private bool canRetry(Exception exp, ref int retryCount, SocketRequest request)
        {
            // Only the four listed socket error codes retry without asking. Example: with a limit
            // of 10, a code that adds 2 allows five automatic retries, because after the fifth the
            // counter is 10 and this check fails; a code that adds 1 allows ten.
            if (retryCount < MAX_RETRY_COUNT)
            {
                if (exp is SocketException)
                {
                    int errorCode = (exp as SocketException).ErrorCode;
                    if (errorCode == 10065)
                    {
                        errorView.printLog(i18n.i18n.t("Bağlanıyor...({0})", new object[] { request.MethodName }), i18n.i18n.t("Sunucuya networkte ulaşılamıyor. Kod:{0}", new object[] { errorCode.ToString() }));
                        retryCount++;
                        return true;
                    }
                    else if (errorCode == 10060)
                    {
                        errorView.printLog(i18n.i18n.t("Bağlanıyor...({0})", new object[] { request.MethodName }), i18n.i18n.t("Sunucu yanit vermiyor. Kod: {0}", new object[] { errorCode.ToString() }));
                        retryCount += 2;
                        return true;
                    }
                    else if (errorCode == 10061)
                    {
                        errorView.printLog(i18n.i18n.t("Bağlanıyor...({0})", new object[] { request.MethodName }), i18n.i18n.t("Sunucu yanit vermiyor. Kod: {0}", new object[] { errorCode.ToString() }));
                        retryCount++;
                        return true;
                    }
                    else if (errorCode == 10054)
                    {
                        errorView.printLog(i18n.i18n.t("Bağlanıyor...({0})", new object[] { request.MethodName }), i18n.i18n.t("SefimDB'ye baglanamiyor. Kod:{0}", new object[] { errorCode.ToString() }));
                        retryCount++;
                        return true;
                    }
                }
            }

            // Without an error view there is no one to ask, so anything not retried automatically
            // is rethrown.
            if (errorView != null)
            {
                errorView.HideWindow();
                string failureMessage = hostAddress + " ile bağlantı gerçekleşemedi. Hata:" + exp.Message;
                if (exp is SocketException)
                    failureMessage = "Soket hatası:" + exp.Message + " Kod:" + (exp as SocketException).ErrorCode.ToString();

                failureMessage += "(" + request.MethodName + ")";

                // A yes restarts the automatic budget from zero; a no makes the caller rethrow.
                bool retry = errorView.queryRetry(failureMessage, exp.StackTrace);
                if (retry)
                    retryCount = 0;
                else
                    retryCount = MAX_RETRY_COUNT;
                return retry;
            }
            else
                return false;
        }

        public IPAddress getHostIP()
        {
            // Resolution happens once. A literal address is parsed directly, otherwise the first
            // address DNS returns is used, and the result is cached in hostIP for later connects.
            if (string.IsNullOrEmpty(hostAddress))
                throw new ApplicationException("Sunucu belli değil.");

            if (hostIP == null)
            {
                try
                {
                    hostIP = IPAddress.Parse(hostAddress);
                }
                catch (Exception)
                {
                }

                try
                {
                    if (hostIP == null)
                        hostIP = Dns.Resolve(hostAddress).AddressList[0];
                }
                catch (Exception e)
                {
                    throw new ApplicationException("Sunucu IPsi elde edilemedi.", e);
                }
            }
            return hostIP;
        }

        private Socket createSocket()
        {
            if (tempSocket != null)
            {
                return tempSocket;
            }
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            EndPoint remoteEP = new IPEndPoint(getHostIP(), SERVER_PORT);
            IAsyncResult asyncResult = socket.BeginConnect(remoteEP, null, null);
            // Waits at most 5000 ms for the connect. On timeout the socket is closed and an
            // ApplicationException is thrown; not being a SocketException, it goes to the user
            // prompt in canRetry.
            bool success = asyncResult.AsyncWaitHandle.WaitOne(5000, false);
            if (!success)
            {
                socket.Close();
                throw new ApplicationException("Bağlantı zaman aşımına uğradı.");
            }
            try
            {
                // EndConnect raises any connect error; the socket is closed and the same exception
                // rethrown so canRetry can inspect its code.
                socket.EndConnect(asyncResult);
            }
            catch (Exception)
            {
                socket.Close();
                throw;
            }
            tempSocket = socket;
            return socket;
        }

        private Object sendRequest(SocketRequest request, ref int retryCount)
        {
            try
            {
                Socket socket = createSocket();

                byte[] response = SocketUtil.addEOF(BinarySerializer.serialize(request));
                SocketUtil.socket_Write(socket, response, 0, response.Length);
                // Reads until the end-of-data marker is seen. The byte count is not needed,
                // because deserialization stops at the end of the serialized value and leaves the
                // marker unread.
                SocketUtil.socket_Read(socket, returnBuffer, 0, returnBuffer.Length);

                int start = 0;
                Object result = BinarySerializer.deserialize(returnBuffer, ref start);
                // A RemoteError reply is raised here, so it also passes through canRetry and, not
                // being a SocketException, reaches the user prompt.
                if (result is RemoteError)
                    throw new SefException((result as RemoteError).Message);
                
                return result;
            }
            catch (Exception exp)
            {
                if (canRetry(exp, ref retryCount, request))
                {
                    // The failed socket is dropped so createSocket opens a new connection; each
                    // retry is a nested call sharing the same counter.
                    nulifySocket();
                    return sendRequest(request, ref retryCount);
                }
                else
                    throw exp;
            }
        }
    }
}
