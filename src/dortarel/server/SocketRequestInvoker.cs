/*
 * Finds a public method on the service by the request's method name and invokes it with the
 * request's arguments. It holds a lock on the service so that calls into one service object run
 * one at a time.
 */
using System;
using lordetra.Data.SocketData;

namespace dortarel.server
{
    public class SocketRequestInvoker
    {
        public static object Invoke(SqlData service, SocketRequest req)
        {
            // GetMethod sees only public methods and throws AmbiguousMatchException when the name
            // is overloaded.
            System.Reflection.MethodInfo mi = service.GetType().GetMethod(req.MethodName);
            if (mi == null)throw new ApplicationException(req.MethodName + " isminde bir method yok.");
                object s;
                lock(service){
                s = mi.Invoke(service, req.Arguments);
                }
            return s;
        }
    }
}
