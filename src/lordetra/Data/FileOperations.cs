/*
 * Reads and writes whole text files, and resolves the application directory, caching it after the
 * first lookup.
 */
using System;
using System.IO;
using System.Reflection;

namespace lordetra.Data
{
    public class FileOperations
    {
        internal static string readStringFromFile(string fileName)
        {
            // File.OpenText reads the file as UTF-8.
            StreamReader rd = File.OpenText(fileName);
            string retval = rd.ReadToEnd();
            rd.Close();
            return retval;
        }

        static string applicationDir = null;

        public static string getApplicationDir()
        {
            
            // Computed once and kept in the static field; the value ends with a directory
            // separator.
            if (string.IsNullOrEmpty(applicationDir))
            {
                Assembly Asm = Assembly.GetExecutingAssembly();

                applicationDir = Path.GetDirectoryName(Asm.GetModules()[0].FullyQualifiedName);
                if (!applicationDir.EndsWith("" + Path.DirectorySeparatorChar))
                {
                    applicationDir += Path.DirectorySeparatorChar;
                }
            }
            return applicationDir;
        }

        public static void writeStringToFile(string fileName, string p)
        {
            // Creates the file, or truncates an existing one. The finally block closes it even
            // when writing throws, which flushes the text.
            StreamWriter wr = File.CreateText(fileName);

            try
            {
                wr.Write(p);
            }
            finally
            {
                wr.Close();
            }
        }
    }
}
