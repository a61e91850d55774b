/*
 * Converts loosely typed column values to bool or decimal, mapping null and DBNull to false or 0.
 */
using System;

namespace lordetra.Data
{
    public class DataConverter
    {
        internal static bool toBool(object p)
        {
            if (p == null)
                return false;

            if (p is DBNull)
                return false;

            if (p is bool)
                return (bool)p;

            // Only "1" and the exact text "True" count as true; "true" or "yes" give false.
            if ("1".Equals(p.ToString()))
                return true;

            if (bool.TrueString.Equals(p.ToString()))
                return true;

            return false;
        }

        internal static decimal toFloat(object p)
        {
            if (p == null)
                return 0.0m;

            if (p is DBNull)
                return 0.0m;

            if (p is decimal)
                return (decimal)p;

            // Non-decimal values go through their text, so an int 3 becomes 3m and unparseable
            // text becomes 0.
            return DataService.decimal_TryParse(p.ToString(), 0.0m);
        }
    }
}
