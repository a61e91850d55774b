/*
 * Writes log lines to one text file, opening and closing it for each line; a null or empty file
 * name turns every call into a no-op. getLogFileNameFor builds a per-day path under the
 * application's Logs folder.
 */
using System;
using System.IO;
using lordetra.Data;

namespace lordetra.Log
{
    public class TextLog : ILogOutput
    {
        String fileName = null;

        public TextLog(String fileName)
        {
            this.fileName = fileName;

            if (String.IsNullOrEmpty(this.fileName)) return;

            // A missing file is created with one blank line, so later appends find it in place.
            if (!File.Exists(fileName))
            {
                StreamWriter sw = File.CreateText(fileName);
                try
                {
                    sw.WriteLine();
                }
                finally
                {
                    sw.Close();
                }
            }
        }

        /// <summary>
        /// Synchronized locks on this instance, so concurrent callers do not interleave writes to
        /// the file.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void log(string p)
        {
            if (String.IsNullOrEmpty(fileName)) return;

            // Write failures are swallowed, so logging can never throw into the caller.
            try
            {
                StreamWriter sw = File.AppendText(fileName);

                try
                {
                    sw.WriteLine(p);
                }
                finally
                {
                    sw.Close();
                }
            }catch(Exception)
            {
                
            }            
        }

        public static string getLogFileNameFor(String directory)
        {
            String f = FileOperations.getApplicationDir();
            if (!f.EndsWith("" + Path.DirectorySeparatorChar))
            {
                f = f + Path.DirectorySeparatorChar;
            }

            f = f + "Logs\\";

            // Returns null when the Logs folder does not exist, which the constructor treats as
            // logging switched off.
            if (!Directory.Exists(f)) return null;

            f = f + directory+"\\";
            if (!Directory.Exists(f)) Directory.CreateDirectory(f);

            // The file is named after the current date, e.g. Logs\{directory}\yyyy-MM-dd.log.
            f = f+DateTime.Now.ToString("yyyy-MM-dd") + ".log";

            return f;
        }
    }
}
