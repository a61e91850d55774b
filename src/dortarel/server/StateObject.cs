using System.Net.Sockets;

namespace dortarel.server
{
    // State object for reading client data asynchronously
    class StateObject
    {
        // Client  socket.
        public Socket workSocket = null;
        // Size of receive buffer.
        public const int BufferSize = 1024 * 512;
        // Receive buffer.
        public byte[] buffer = new byte[BufferSize];
        //Toplam kaç byte geldi
        public int totalBytesRead = 0;
        //Basit Monitor
        public ServerMonitorEvent serverEvent;
        //Remaining Byte Count
        public int getRemainingBufferSize()
        {
            // Free space left in the fixed 512 KB buffer; it reaches 0 once totalBytesRead equals
            // BufferSize.
            return BufferSize - totalBytesRead;
        }
    }
}
