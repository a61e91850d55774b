namespace lordetra.Data.SocketData
{
    /// <summary>
    /// A server-side failure sent back to the client in place of the result. It travels through
    /// BinarySerializer, so it has a parameterless constructor and settable properties.
    /// </summary>
    public class RemoteError
    {
        public RemoteError()
        {
        }

        public RemoteError(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
    }
}
