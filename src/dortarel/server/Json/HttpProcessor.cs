/*
 * Serves a single accepted TCP connection. process logs the remote endpoint and wraps the socket
 * stream in a BufferedStream for reading and a StreamWriter for writing. It then parses the
 * request line and hands the processor to the owning HttpServer's handleGETRequest, whatever the
 * method. Any exception during parsing or handling is printed and answered with a 404 status.
 * Afterwards the writer is flushed and the socket closed. Handlers read http_method, http_url,
 * httpHeaders and outputStreamWriter from this object, and readHeaders fills httpHeaders when
 * called.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Collections;
using i18n;

namespace dortarel.server.Json
{
    public class HttpProcessor
    {
        public TcpClient socket;
        public HttpServer srv;

        private Stream inputStream;
        public Stream outputStream;
        public StreamWriter outputStreamWriter;

        public String http_method;
        public String http_url;
        public String http_protocol_versionstring;
        public Hashtable httpHeaders = new Hashtable();


        const int BUF_SIZE = 4096;

        public HttpProcessor(TcpClient s, HttpServer srv)
        {

            this.socket = s;
            this.srv = srv;
        }


        /// <summary>
        /// Reads one byte at a time up to LF and drops CR, so both CRLF and bare LF endings work.
        /// Each byte becomes one char, so a multi-byte UTF-8 character arrives as separate chars.
        /// At end of stream it returns the text read so far, possibly "", and never null.
        /// </summary>
        private string streamReadLine(Stream inputStream)
        {
            int next_char;
            string data = "";
            while (true)
            {
                next_char = inputStream.ReadByte();
                if (next_char == '\n') { break; }
                if (next_char == '\r') { continue; }
                if (next_char == -1) { break; };
                data += Convert.ToChar(next_char);
            }
            return data;
        }
        public void process()
        {






            SimpleHttpServerStarter.getMonitor().printLog(new ServerMonitorEvent(i18n.i18n.t("{0} adresine Şefim Android gönderiliyor.", new object[] { socket.Client.RemoteEndPoint.ToString() })));
            // we can't use a StreamReader for input, because it buffers up extra data on us inside it's
            // "processed" view of the world, and we want the data raw after the headers
            inputStream = new BufferedStream(socket.GetStream());

            // we probably shouldn't be using a streamwriter for all output from handlers either
            outputStream = socket.GetStream();
            // The writer buffers output, so nothing reaches the client until the Flush after
            // handling.
            outputStreamWriter = new StreamWriter(outputStream);
            try
            {
                // The request line must be parsed first, because the handler relies on http_method
                // and http_url.
                parseRequest();
                handleGETRequest();
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception: " + e.ToString());
                writeFailure();
            }

            // Flushing before Close is required, or buffered response text would be lost when the
            // socket closes.
            outputStreamWriter.Flush();
            inputStream = null; outputStream = null;
            socket.Close();
        }

        public void parseRequest()
        {
            String request = streamReadLine(inputStream);
            string[] tokens = request.Split(' ');
            // The line must have exactly three space-separated parts. "GET /x HTTP/1.1" gives GET,
            // /x and HTTP/1.1. An empty line at end of stream gives one part, throws, and leads to
            // a 404.
            if (tokens.Length != 3)
            {
                throw new Exception("invalid http request line");
            }
            http_method = tokens[0].ToUpper();
            http_url = tokens[1];
            http_protocol_versionstring = tokens[2];

            Console.WriteLine("starting: " + request);
        }

        public void readHeaders()
        {
            Console.WriteLine("readHeaders()");
            String line;
            // streamReadLine never returns null, so the loop ends only on an empty line, which
            // includes end of stream.
            while ((line = streamReadLine(inputStream)) != null)
            {
                if (line.Equals(""))
                {
                    Console.WriteLine("got headers");
                    return;
                }

                // Only the first colon separates name from value, so "X-Key:  a:b" gives the name
                // "X-Key" and the value "a:b". A repeated header name overwrites the earlier value
                // in httpHeaders.
                int separator = line.IndexOf(':');
                if (separator == -1)
                {
                    throw new Exception("invalid http header line: " + line);
                }
                String name = line.Substring(0, separator);
                int pos = separator + 1;
                while ((pos < line.Length) && (line[pos] == ' '))
                {
                    pos++; // strip any spaces
                }

                String value = line.Substring(pos, line.Length - pos);
                Console.WriteLine("header: {0}:{1}", name, value);
                httpHeaders[name] = value;
            }
        }

        public void handleGETRequest()
        {
            srv.handleGETRequest(this);
        }


        /// <summary>
        /// Writes the status line and headers with bare LF line endings. The handler then writes
        /// the body to the same writer.
        /// </summary>
        public void writeSuccess()
        {
            outputStreamWriter.Write("HTTP/1.0 200 OK\n");
            outputStreamWriter.Write("Content-Type: text/html\n");
            outputStreamWriter.Write("Connection: close\n");
            outputStreamWriter.Write("\n");
        }

        /// <summary>
        /// Sends only a 404 status line and an empty header block, with no body.
        /// </summary>
        public void writeFailure()
        {
            outputStreamWriter.Write("HTTP/1.0 404 File not found\n");
            outputStreamWriter.Write("Connection: close\n");
            outputStreamWriter.Write("\n");
        }
    }
}
