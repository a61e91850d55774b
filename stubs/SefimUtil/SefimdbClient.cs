// Stand-in for SefimUtil.SefimdbClient, the in-house client of the program's own socket server
// (dortarel/server/SefimServer, port 50001). The peer is in this repository, so the client is
// real: it sends "JSON" + the UTF-8 request {"methodName", "p1", "p2"} + the end-of-data bytes
// {222,221,219,220,225}, reads the answer up to those bytes and returns it as text.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SefimUtil
{
    public class SefimdbClient
    {
        static readonly byte[] EndOfData = { 222, 221, 219, 220, 225 };
        readonly string host;
        readonly int port;

        public SefimdbClient(string host, int port)
        {
            this.host = host;
            this.port = port;
        }

        public int TimeoutMs { get; set; } = 60000;

        /// <summary>Calls method with p1 = the JSON value json and p2 = table.</summary>
        public string send(string method, string json, string table)
        {
            return Call("{\"methodName\":" + Quote(method) + ",\"p1\":" + (string.IsNullOrEmpty(json) ? "null" : json) + ",\"p2\":" + Quote(table) + "}");
        }

        /// <summary>Calls method with p1 = arg.</summary>
        public string send(string method, string arg)
        {
            return Call("{\"methodName\":" + Quote(method) + ",\"p1\":" + Quote(arg) + "}");
        }

        string Call(string request)
        {
            using (var client = new TcpClient())
            {
                client.ReceiveTimeout = TimeoutMs;
                client.SendTimeout = TimeoutMs;
                client.Connect(host, port);
                var stream = client.GetStream();
                var body = Encoding.UTF8.GetBytes(request);
                var mark = Encoding.UTF8.GetBytes("JSON");
                var buf = new byte[mark.Length + body.Length + EndOfData.Length];
                Buffer.BlockCopy(mark, 0, buf, 0, mark.Length);
                Buffer.BlockCopy(body, 0, buf, mark.Length, body.Length);
                Buffer.BlockCopy(EndOfData, 0, buf, mark.Length + body.Length, EndOfData.Length);
                stream.Write(buf, 0, buf.Length);
                stream.Flush();

                var answer = new MemoryStream();
                var chunk = new byte[8192];
                while (true)
                {
                    int n = stream.Read(chunk, 0, chunk.Length);
                    if (n <= 0) break;
                    answer.Write(chunk, 0, n);
                    if (EndsWithEof(answer)) break;
                }
                var bytes = answer.ToArray();
                int len = EndsWithEof(answer) ? bytes.Length - EndOfData.Length : bytes.Length;
                return Encoding.UTF8.GetString(bytes, 0, len);
            }
        }

        static bool EndsWithEof(MemoryStream ms)
        {
            if (ms.Length < EndOfData.Length) return false;
            var b = ms.GetBuffer();
            long start = ms.Length - EndOfData.Length;
            for (int i = 0; i < EndOfData.Length; i++) if (b[start + i] != EndOfData[i]) return false;
            return true;
        }

        static string Quote(string s)
        {
            if (s == null) return "null";
            var sb = new StringBuilder("\"");
            foreach (var c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c);
                        break;
                }
            }
            return sb.Append('"').ToString();
        }
    }
}
