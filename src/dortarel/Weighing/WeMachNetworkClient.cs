/*
 * Declares a class whose only member is a TcpClient field.
 */
using System.Net.Sockets;
using System.Windows.Forms;

namespace dortarel.Weighing
{
    class WeMachNetworkClient
    {
        TcpClient tClient;
    }

}
