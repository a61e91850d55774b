/*
 * Declares the Windows spooler functions from winspool.drv. SendBytesToPrinter calls them in a
 * fixed order: open the printer, start a document with data type "RAW", start one page, write the
 * bytes, end the page, end the document, then close the printer. An end call runs only when its
 * matching start succeeded. Success is judged only by how many bytes the spooler reports as
 * written.
 */
using System;
using System.Runtime.InteropServices;

namespace dortarel.Printing
{
    /// <summary>
    /// Sends raw bytes (printer commands included) to a Windows printer queue through the
    /// spooler, bypassing the printer driver's rendering.
    /// </summary>
    public class RawPrinterHelper
    {
        /// <summary>
        /// Sequential Unicode layout matches the field order of DOC_INFO_1 and the wide-character
        /// entry points.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class DOCINFO
        {
            public string pDocName;
            /// <summary>
            /// Left null so the job goes to the printer's own port.
            /// </summary>
            public string pOutputFile;
            public string pDataType;
        }

        /// <summary>
        /// A null defaults pointer opens the printer with its default settings.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "OpenPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool OpenPrinter(string printerName, out IntPtr hPrinter, IntPtr pd);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "StartDocPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool StartDocPrinter(IntPtr hPrinter, int level, [In] DOCINFO di);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool WritePrinter(IntPtr hPrinter, byte[] bytes, int count, out int written);

        /// <summary>
        /// Returns false when the printer cannot be opened or does not take the whole buffer.
        /// </summary>
        public static bool SendBytesToPrinter(string docName, string printerName, byte[] bytes, int count)
        {
            IntPtr hPrinter;
            if (!OpenPrinter(printerName.Normalize(), out hPrinter, IntPtr.Zero))
                return false;
            // Stays 0 when the document or page fails to start. The result is then false, except
            // when count is 0.
            int written = 0;
            try
            {
                DOCINFO di = new DOCINFO { pDocName = docName, pDataType = "RAW" };
                if (StartDocPrinter(hPrinter, 1, di))
                {
                    if (StartPagePrinter(hPrinter))
                    {
                        // The return value is ignored; the byte count decides the result. Asking
                        // for 512 bytes with 256 written returns false.
                        WritePrinter(hPrinter, bytes, count, out written);
                        EndPagePrinter(hPrinter);
                    }
                    // Runs only when StartDocPrinter succeeded, just as EndPagePrinter needs a
                    // started page.
                    EndDocPrinter(hPrinter);
                }
            }
            finally
            {
                // Releases the handle even when a call above throws.
                ClosePrinter(hPrinter);
            }
            return written == count;
        }
    }
}
