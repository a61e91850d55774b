/*
 * Blocking read and write helpers for the request socket, plus the marker that frames each
 * message. Writing loops until every byte is sent; reading loops until the bytes received end with
 * the marker. Both loops wait with Socket.Select and retry after a short sleep on transient socket
 * errors. Each throws a timeout SocketException once its overall time limit passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace lordetra.Data.SocketData
{
    public class SocketUtil
    {
        private static int receiveTimeout = 5000;
        private static int sendTimeout = 5000;
        /// <summary>
        /// Inside this class the nested enum is used instead of System.Net.Sockets.SocketError,
        /// giving the raw codes compared below.
        /// </summary>
        private enum SocketError
        {
            NoBufferSpaceAvailable = 10055,
            TimedOut = 10060,
            WouldBlock = 10035,
            IOPending = 997,
        };

        public static int socket_Read(Socket socket, byte[] buffer, int offset, int size)
        {
            int start = Environment.TickCount;
            int received = 0;
            do
            {
                List<Socket> isock = new List<Socket>(new Socket[] { socket });
                // Select takes microseconds, so 5000 * 1000 + 1 waits about five seconds. The
                // elapsed-time check counts from the start of the whole read, not this pass, so a
                // reply that keeps trickling in still times out after 5000 ms.
                Socket.Select(isock, null, null, receiveTimeout * 1000 + 1);
                if (Environment.TickCount > start + receiveTimeout)
                    throw new SocketException(10060);

                try
                {
                    // Appends after the bytes already received, asking for at most the space left
                    // in the buffer.
                    received += socket.Receive(buffer, offset + received, size - received, SocketFlags.None);
                }
                catch (SocketException e)
                {
                    if (e.ErrorCode == (int)SocketError.WouldBlock ||
                        e.ErrorCode == (int)SocketError.IOPending ||
                        e.ErrorCode == (int)SocketError.NoBufferSpaceAvailable)
                    {
                        Thread.Sleep(30);
                    }
                    else
                        throw;
                }
            } while (received < END_OF_DATA_FLAG.Length || !hasEndOfDataFlag(buffer, offset + received));

            return received;
        }

        public static byte[] END_OF_DATA_FLAG = new byte[] { (byte)222, (byte)221, (byte)219, (byte)220, (byte)225 };

        public static byte[] addEOF(byte[] buff)
        {
            byte[] temp = new byte[buff.Length + END_OF_DATA_FLAG.Length];
            Array.Copy(buff, temp, buff.Length);
            Array.Copy(END_OF_DATA_FLAG, 0, temp, buff.Length, END_OF_DATA_FLAG.Length);
            return temp;
        }

        public static bool hasEndOfDataFlag(byte[] returnBuffer, int endOfBuffer)
        {
            // Checks whether the bytes just before endOfBuffer equal the marker, comparing from
            // the end backwards. Example: with endOfBuffer 12 it compares bytes 7 to 11 with
            // marker bytes 0 to 4.
            if (endOfBuffer < END_OF_DATA_FLAG.Length)
                return false;

            for (int i = END_OF_DATA_FLAG.Length - 1; i >= 0; i--)
            {
                endOfBuffer--;
                if (returnBuffer[endOfBuffer] != END_OF_DATA_FLAG[i])
                    return false;
            }

            return true;
        }

        public static void socket_Write(Socket socket, byte[] buffer, int offset, int size)
        {
            int start = Environment.TickCount;
            int sent = 0;
            do
            {
                List<Socket> isock = new List<Socket>(new Socket[] { socket });
                Socket.Select(null, isock, null, sendTimeout * 1000 + 1);
                // Same overall 5000 ms deadline as socket_Read, measured from the start of the
                // whole write.
                if (Environment.TickCount > start + sendTimeout)
                    throw new SocketException(10060);

                try
                {
                    sent += socket.Send(buffer, offset + sent, size - sent, SocketFlags.None);
                }
                catch (SocketException e)
                {
                    if (e.ErrorCode == (int)SocketError.WouldBlock ||
                        e.ErrorCode == (int)SocketError.IOPending ||
                        e.ErrorCode == (int)SocketError.NoBufferSpaceAvailable)
                    {
                        Thread.Sleep(30);
                    }
                    else
                        throw;
                }

            } while (sent < size);
        }
    }
}
