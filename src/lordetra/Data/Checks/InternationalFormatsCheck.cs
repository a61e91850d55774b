/*
 * Checks that the current culture matches the expected formats: comma decimal, dot date, colon
 * time and dot group separators by default. It also checks that a fixed date prints in
 * day.month.year order with 24-hour time. The expected separators are static, so the setters
 * change them for all instances and later checks. A failure returns false, and `getMessage` then
 * explains it.
 */
using System;
using System.Globalization;

namespace lordetra.Data.Checks
{
    public class InternationalFormatsCheck : IValidityCheck
    {
        private static string validDecimalSeparator = ",";
        private static string validDateSeperator = ".";
        private static string validTimeSeperator = ":";
        private static string validGroupSeperator = ".";

        private string message;

        /// <summary>
        /// Static, so the new value applies process-wide to every later `IsValid` call.
        /// </summary>
        public static void setValidDecimalSeperator(string p) {
            validDecimalSeparator = p;
        }

        public static void setValidDateSeperator(string p)
        {
            validDateSeperator = p;
        }

        public static void setValidTimeSeperator(string p)
        {
            validTimeSeperator = p;
        }


        public static void setValidGroupSeperator(string p)
        {
            validGroupSeperator = p;
        }

        public bool IsValid() {
            // Set before any test, so each separator mismatch returns false carrying this general
            // text with the current culture's name.
            message = "Uluslararası seçenekleriniz doğru ayarlanmamış. Lütfen Türkçe/Türkiye olarak ayarlayınız.\n" +
                "Geçerli Seçenek : " + System.Globalization.CultureInfo.CurrentCulture.NativeName;
            if (!validDateSeperator.Equals(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator)) return false;
            if (!validTimeSeperator.Equals(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator)) return false;
            if (!validDecimalSeparator.Equals(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)) return false;
            if (!validGroupSeperator.Equals(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator)) return false;
            // `ToString()` uses the current culture's short date and long time patterns. It must
            // give `22.10.2009 23:59:01`, or the two-digit-year form. A culture with 12-hour time
            // or month-first order produces another string, and the message is replaced with one
            // that shows the wrong output.
            DateTime d = new DateTime(2009, 10, 22, 23, 59, 1);

            String tenTwelveAMpmFullDate = "22.10.2009 23:59:01";
            String tenTwelveAMpmFullDate2 = "22.10.09 23:59:01";

            if (!d.ToString().Equals(tenTwelveAMpmFullDate) && !d.ToString().Equals(tenTwelveAMpmFullDate2)) {
                message = tenTwelveAMpmFullDate + " hatalı bir şekilde " + d.ToString() + " olarak formatlanıyor. Lütfen bölge ve dil seçeneklerinden düzeltiniz.";
                return false;
            }

            return true;

            

        }

        public string getMessage()
        {
            return message;
        }

        /// <summary>
        /// This check never produces a warning, only a failure message.
        /// </summary>
        public string getWarning()
        {
            return null;
        }

    }
}
