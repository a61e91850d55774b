/*
 * Holds the method name and arguments of one call. BinarySerializer writes it through its public
 * properties, with the arguments as an object array.
 */
using System;

namespace lordetra.Data.SocketData
{
    [Serializable]
    public class SocketRequest
    {
        private object[] arguments;

        public object[] Arguments
        {
            get { return arguments; }
            set { arguments = value; }
        }

        private string methodName;

        public string MethodName
        {
            get { return methodName; }
            set { methodName = value; }
        }
    }
}
