/*
 * Compares the device clock with the server's date. The server value is parsed with a fixed format
 * under the invariant culture. When the two differ by three minutes or more, it writes the server
 * time into both the local and system clocks through native calls. `IsValid` returns true whether
 * or not parsing or fetching fails. A failure is kept only as a warning for `getWarning`, and
 * `getMessage` has no text.
 */
using System;
using System.Globalization;
using lordetra.Log;

namespace lordetra.Data.Checks
{
    public class DateTimeCheck : IValidityCheck
    { 
        private string warning = null;
        
        private DateTime initialHostDate;

        /// <summary>
        /// Field order matches the Win32 `SYSTEMTIME` layout. `dayOfWeek` and `milliseconds` stay 0
        /// when filled below.
        /// </summary>
        public struct SYSTEMTIME
        {
            public short year;
            public short month;
            public short dayOfWeek;
            public short day;
            public short hour;
            public short minute;
            public short second;
            public short milliseconds;
        }

        /// <summary>
        /// The two imports resolve from different system libraries. Each call below is wrapped
        /// separately, so a failure to load one does not stop the other from being tried.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "SetLocalTime", SetLastError = true)]
        private static extern bool SetLocalTime(ref SYSTEMTIME s);

        [System.Runtime.InteropServices.DllImport("kernel32 ", EntryPoint = "SetSystemTime", SetLastError = true)]
        private static extern bool SetSystemTime(ref SYSTEMTIME systemTime);

        public bool IsValid()
        {
            try
            {
                warning = null;
                initialHostDate =DateTime.ParseExact( DataService.get().getServerDate2(), DataService.DATETIMEFORMATFORSERILALIZATION, CultureInfo.InvariantCulture);
                DateTime dev = DateTime.Now;
                // The absolute difference works in either direction. For example, server 12:00
                // against device 12:02:59 is 2.98 minutes and is left alone, while 12:03:00
                // reaches 3 and triggers the fix.
                if (Math.Abs((initialHostDate - dev).TotalMinutes) >= 3)
                {
                    fixLocalTime();
                }
                return true;
            }
            catch (Exception e)
            {
                // The check still passes, so a server or parse failure never blocks startup. The
                // message is exposed only through `getWarning`.
                warning = e.Message;
                return true;
            }
        }

        public string getMessage()
        {
            
            return null;
        }

        private void fixLocalTime()
        {

            // Converts the server time to UTC using the device's current time zone before copying
            // each field into the struct.
            DateTime odt = TimeZone.CurrentTimeZone.ToUniversalTime(initialHostDate);
            SYSTEMTIME newSystemTime = new SYSTEMTIME();
            newSystemTime.day =(short) odt.Day ;
            newSystemTime.month = (short)odt.Month;
            newSystemTime.year = (short)odt.Year;
            newSystemTime.hour = (short)odt.Hour;
            newSystemTime.minute = (short)odt.Minute;
            newSystemTime.second = (short)odt.Second;

            try
            {                
                SetLocalTime(ref newSystemTime);
            }
            catch (Exception)
            {
            }

            try
            {               
                SetSystemTime(ref newSystemTime);
            }
            catch (Exception)
            {

            }
        }
        public string getWarning()
        {
            return warning;
        }

    }
}
