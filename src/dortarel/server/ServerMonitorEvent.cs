/*
 * Stores one server log entry and turns it into a console line. The message and error constructors
 * stamp the current time. The start-time constructor is for requests: the client, method and end
 * time are set on the properties afterwards.
 */
using System;

namespace dortarel.server
{
    /// <summary>
    /// One entry of the server log: a message, an error, or a request with its client, method
    /// and times.
    /// </summary>
    public class ServerMonitorEvent
    {
        public ServerMonitorEvent(DateTime startTime)
        {
            StartTime = startTime;
        }

        public ServerMonitorEvent(string message)
        {
            Message = message;
            StartTime = DateTime.Now;
        }

        /// <summary>
        /// The exception's own text becomes the message.
        /// </summary>
        public ServerMonitorEvent(Exception error) : this(error, error.Message)
        {
        }

        public ServerMonitorEvent(Exception error, string message) : this(message)
        {
            Error = error;
        }

        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string ClientName { get; set; }
        public string MethodName { get; set; }
        public string Message { get; set; }
        public Exception Error { get; set; }

        public override string ToString()
        {
            // A set MethodName marks a request line. Its duration is cut to whole milliseconds:
            // start 12:00:00.000 and end 12:00:00.2507 give "250 ms".
            if (MethodName != null)
                return string.Format("{0:HH:mm:ss} {1} {2} {3} ms", StartTime, ClientName, MethodName, (long)(EndTime - StartTime).TotalMilliseconds);
            return string.Format("{0:HH:mm:ss} {1}", StartTime, Message);
        }
    }
}
