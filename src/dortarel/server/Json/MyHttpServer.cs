/*
 * Serves one fixed file over HTTP: every GET, whatever its URL, reads the file whole into memory
 * and writes response headers followed by its raw bytes, while POST requests get no response.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace dortarel.server.Json
{
    public class MyHttpServer : HttpServer
    {
        #region Constructors

        public MyHttpServer(IPAddress addr, int port) : base(addr, port)
        {
        }

        #endregion Constructors
        #region Methods

        protected void DownloadFile(HttpProcessor p, string FilePath)
        {
            // Takes the text after the last backslash, so a path ending in \Mobile\Sefim.apk gives
            // Sefim.apk; with no backslash, -1 + 1 = 0 keeps the whole path.
            string FileName = FilePath.Substring(FilePath.LastIndexOf('\\') + 1);

            byte[] bytes;
            using (FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                int numBytes = (int)fs.Length;
                bytes = new byte[numBytes];
                fs.Read(bytes, 0, numBytes);
            }

            p.outputStreamWriter.Write("HTTP/1.0 200 OK\r\n");
            p.outputStreamWriter.Write("Accept-Ranges: bytes\r\n");
            p.outputStreamWriter.Write("Content-Length: " + bytes.Length.ToString() + "\r\n");
            p.outputStreamWriter.Write("Connection: close\r\n");
            p.outputStreamWriter.Write("Content-Type: application/vnd.android.package-archive\r\n");
            p.outputStreamWriter.Write("Content-Disposition: attachment; filename=" + FileName + "\r\n");
            p.outputStreamWriter.Write("Cache-Control: no-cache\r\n");
            p.outputStreamWriter.Write("Pragma: no-cache\r\n");
            p.outputStreamWriter.Write("Expires: 0\r\n");
            p.outputStreamWriter.Write("\r\n");
            // Flush sends the buffered header text before the body goes straight to outputStream;
            // without it the bytes could arrive ahead of the headers.
            p.outputStreamWriter.Flush();
            p.outputStream.Write(bytes, 0, bytes.Length);
        }

        public override void handleGETRequest(HttpProcessor p)
        {
            Console.WriteLine("request: {0}", p.http_url);
            // The URL is only logged; the file sent never depends on it.
            DownloadFile(p, lordetra.Data.DataService.getAppDir() + "Mobile\\Sefim.apk");
        }

        public override void handlePOSTRequest(HttpProcessor p, StreamReader inputData)
        {
        }

        #endregion Methods
    }
}
