/*
 * Fans each log line out to every registered output, after prefixing time, process id, process
 * name and the calling method.
 */
using System;
using System.Collections.Generic;

namespace lordetra.Log
{
    public class LogManager
    {
        static List<ILogOutput> outputs = new List<ILogOutput>();

        static bool addTime = true;

        static int nProcessID = System.Diagnostics.Process.GetCurrentProcess().Id;
        static String processName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;

        public static void log(String p)
        {
            String methodName = "";
            try
            {
                var stackTrace = new System.Diagnostics.StackTrace();
                // Frame 1 is the direct caller, so text logged through the formatting or exception
                // overloads reports LogManager.log as its method.
                var methodInfo = stackTrace.GetFrame(1).GetMethod();
                methodName = methodInfo.ReflectedType.Name + "." + methodInfo.Name;
            } catch (Exception)
            {

            }

            // Yields lines such as "14:05:09.123\t[4120][app][Form1.Load]\tmessage".
            if (addTime) p = DateTime.Now.ToString("HH:mm:ss.fff") + "\t[" + nProcessID + "][" + processName + "][" + methodName + "]\t" + p;

            foreach (ILogOutput o in outputs)
            {
                o.log(p);
            }
        }

        public static void log(String p, params String[] args)
        {
            log(String.Format(p, args));
        }

        public static void register(ILogOutput o)
        {
            outputs.Add(o);
        }

        public static void log(Exception ex)
        {
            log(ex.Message + "\n" + ex.StackTrace);
        }
    }
}
