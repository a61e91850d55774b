/*
 * Static hub for the data layer. It holds the SqlData instance that set() installs and get()
 * returns, and it reads local settings through a lazily created RegistryLocalSettings provider,
 * caching a few of them in static fields on first use. Most other members are lenient converters
 * that return a default instead of throwing, quoting helpers that turn strings into single-quoted
 * literals, and small file, version and JSON utilities. get() throws until set() has been called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using dortarel.server;
using System.Reflection;
using lordetra.Log;
using System.Globalization;
using Newtonsoft.Json;
using lordetra.Model;

namespace lordetra.Data
{
    public static class DataService
    {
        public static string serverName;
        private static SqlData instance;
        private static ILocalSettingsProvider localSettingsProvider;

        public static string DATETIMEFORMATFORSERILALIZATION = "yyyyMMddHHmmss";
        public static int BILL_STATE_PENDING = 0;
        public static int BILL_STATE_CLOSED = 1;
        public static int BILL_TYPE_NORMAL = 0;
        public static int BILL_TYPE_SUB = 1;
        public static int PAKET_TYPE_TRENDYOL = 1;
        public static int PAKET_TYPE_GETIR = 2;
        public static int PAKET_TYPE_MIGROS = 3;
        public static int PAKET_TYPE_YEMEKSEPETI = 4;

        public static int BILL_TYPE_PHONE_ORDER = 2;

        public static SqlData get()
        {
            // Thrown whenever set() has not run yet or was given null.
            if (instance == null)
                throw new SefException("Data service set edilmemiş.");
            return instance;
        }

        public static int? ROUNDMONEY;

        internal static int getROUNDMONEY()
        {
            // Read once from "RoundingLevel" (default "4"); later changes to the setting are
            // ignored unless ROUNDMONEY is reset to null. int.Parse throws on non-numeric text.
            if (ROUNDMONEY == null)
            {
                string roundMoney = DataService.getLocalSettings().getValue("RoundingLevel", "4");
                ROUNDMONEY = int.Parse(roundMoney);
            }

            return ROUNDMONEY.Value;
        }

        internal static bool IsStringMatches(string pattern, string searchString)
        {
            // Leading and trailing asterisks act as wildcards: "*ab*" tests contains, "*ab"
            // ends-with and "ab*" starts-with. A pattern with no asterisk needs an exact,
            // case-sensitive match. A lone "*" trims to "" and so matches everything.
            if (pattern.StartsWith("*"))
            {
                if (pattern.EndsWith("*"))
                    return searchString.Contains(pattern.Trim(new char[] { '*' }));
                return searchString.EndsWith(pattern.Trim(new char[] { '*' }));
            }
            else
            {
                if (pattern.EndsWith("*"))
                    return searchString.StartsWith(pattern.Trim(new char[] { '*' }));
            }

            return searchString.Equals(pattern);
        }

        public static decimal StringToDecimal(string p)
        {
            return decimal_TryParse(p, 0.0m);
        }

        internal static int getCfgInt(string key, int defv)
        {
            string v = System.Configuration.ConfigurationManager.AppSettings[key];
            // A missing key gives null, which getInt turns into defv.
            return getInt(v, defv);
        }

        public static int StringToInt(string p)
        {
            return int_TryParse(p, 0);
        }

        public static int _getCfgInt(string key, int defv)
        {
            return getCfgInt(key, defv);
        }

        public static bool StringToBool(string p)
        {
            return bool_TryParse(p, false);
        }



        private static bool bool_TryParse(string str, bool defaultValue)
        {
            try
            {
                // Convert.ToBoolean accepts "True" or "False" in any case; other text throws and
                // yields defaultValue.
                return Convert.ToBoolean(str);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public static ILocalSettingsProvider getLocalSettings()
        {
            if (localSettingsProvider == null)
            {
                // Created on first use and reused afterwards.
                localSettingsProvider = new RegistryLocalSettings();
            }

            return localSettingsProvider;
        }

        public static string Format(decimal p)
        {
            return p.ToString(getFormat());
        }

        private static string format = null;
        /// <summary>
        /// Turkish culture with user overrides honored, used by StringToDateTime and
        /// ConvertToString. Format and the other converters use the thread's current culture
        /// instead.
        /// </summary>
        private static IFormatProvider culture = new CultureInfo("tr-TR", true);

        private static string getFormat()
        {
            if (format == null)
            {
                // Cached after the first call and defaulting to two decimals, so 3m formats as
                // "3.00" with the current culture's separator.
                format = getLocalSettings().getValue("MoneyFormat", "0.00");
            }

            return format;
        }

        public static int int_TryParse(string str, int defaultValue)
        {
            try
            {
                // Text like "2.5" or "abc" throws and returns defaultValue. A null string returns
                // 0, because Convert.ToInt32 maps null to 0.
                return Convert.ToInt32(str);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        private static bool? fixDecimalErrors;

        public static decimal decimal_TryParse(string str, decimal defaultValue)
        {
            try
            {
                if (fixDecimalErrors == null)
                {
                    // The feature flag is read once and kept for the life of the process.
                    fixDecimalErrors = lordetra.Model.FeatureManager.getInstance().getFixDecimalErrors();
                }

                if (fixDecimalErrors.Value && str.Contains("."))
                {
                    // Makes "." mean the decimal point whatever the culture: under tr-TR, "12.5"
                    // becomes "12,5" and parses as 12.5.
                    str = str.Replace(".", System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                }

                return Convert.ToDecimal(str);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }


        internal static void copyDataTable(DataTable target, DataTable src, string[] excludedCols)
        {
            List<string> excl=new List<string> (excludedCols);

            foreach (DataRow row in src.Rows)
            {
                DataRow newrow = target.NewRow();
                foreach (DataColumn col in target.Columns)
                {
                    if (excl.Contains(col.ColumnName))
                        continue;
                    // Every non-excluded target column must exist in src, or the indexer throws.
                    newrow[col] = row[col.ColumnName];
                }
                target.Rows.Add(newrow);
            }
        }

        public static DateTime StringToDateTime(string tarih)
        {
            try
            {
                return DateTime.Parse(tarih, culture);
            }
            catch (Exception)
            {
                // Unparseable text gives DateTime.MinValue rather than an exception.
                return DateTime.MinValue;
            }
        }

        public static string ConvertToString(DateTime dateTime)
        {
            return dateTime.ToString(culture);
        }

        public static string FormatQty(decimal d)
        {
            // Up to four decimals, with trailing zeros dropped: 2.50m gives "2.5" and 3m gives
            // "3".
            return d.ToString("0.####");
        }

        public static string qs(string val)
        {
            if (val == null)
                return val;

            string retval = "";
            for (int i = 0; i < val.Length; i++)
            {

                retval += val[i].ToString();
                // Each single quote is doubled and the result is wrapped in quotes, so it's
                // becomes 'it''s'. Null passes through unquoted.
                if ("'".Contains(val[i]))
                    retval += val[i].ToString();
            }
            retval = "'" + retval + "'";
            return retval;
        }

        public static string qsReservation(string val)
        {
            if (val == null)
                return val;

            string retval = "";
            for (int i = 0; i < val.Length; i++)
            {
                // A "-" directly followed by "_" is dropped when at least one more character comes
                // after the "_".
                if (i + 2 < val.Length && val[i] == '-' && val[i + 1] == '_')
                {
                    continue;
                }

                retval += val[i].ToString();
                if ("'".Contains(val[i]))
                    retval += val[i].ToString();
            }
            retval = "'" + retval + "'";
            // After quoting, each "-" becomes "[-]" and all underscores are removed. If the whole
            // quoted result is under 10 characters, parentheses are stripped too. Example: "ab-_c"
            // gives 'abc', 5 characters long.
            retval = retval.Replace("-", "[-]");
            retval = retval.Replace("_", "");


            if (retval.Length < 10)
            {
                retval = retval.Replace("(", "");
                retval = retval.Replace(")", "");
            }
            return retval;
        }


        internal static void logerror(Exception ex)
        {
            try
            {
                // Appends one timestamped line to error_log.txt, resolved against the current
                // directory. Any failure while logging is ignored.
                string line = DateTime.Now.ToString() + " - " + ex.Message;
                System.IO.StreamWriter sw = System.IO.File.AppendText("error_log.txt");
                sw.WriteLine(line);
                sw.Close();
            }
            catch (Exception)
            {
            }
        }

        public static void set(SqlData service)
        {
            instance = service;
        }

        internal static DataRow addRow(DataTable dataTable, DataRow dataRow)
        {
            DataRow row = dataTable.NewRow();

            string colName;
            for (int i = 0; i < dataTable.Columns.Count; i++)
            {
                colName = dataTable.Columns[i].ColumnName;
                // Only columns present in both tables are copied, matched by name; other columns
                // keep the new row's defaults.
                if (dataRow.Table.Columns.IndexOf(colName) != -1)
                    row[colName] = dataRow[colName];
            }
            dataTable.Rows.Add(row);
            return row;
        }

        public static string getAppDir()
        {
            Assembly Asm = Assembly.GetExecutingAssembly();

            // Directory of the executing assembly's first module, always ending in a separator.
            // Unlike FileOperations.getApplicationDir, the result is not cached.
            string appdir = Path.GetDirectoryName(Asm.GetModules()[0].FullyQualifiedName);
            if (!appdir.EndsWith("" + Path.DirectorySeparatorChar))
            {
                appdir += Path.DirectorySeparatorChar;
            }
            return appdir;
        }

        public static decimal getDecimal(object p, decimal defaultValue)
        {
            if (p == null)
                return defaultValue;
            if (p is decimal)
                return (decimal)p;

            // DBNull's text is empty, so it falls back to defaultValue like any unparseable value.
            return decimal_TryParse(p.ToString(), defaultValue);

        }

        public static int getInt(object p, int defaultValue)
        {
            if (p == null)
                return defaultValue;
            if (p is int)
                return (int)p;
            // Boxed int and short are unboxed directly. Anything else goes through its text, so a
            // long 5 gives 5 and a decimal 2.5 gives defaultValue.
            if (p is Int16)
                return (Int16)p;

            return int_TryParse(p.ToString(), defaultValue);

        }

        public static DateTime getDateTime(object p, DateTime defaultValue)
        {
            if (p == null)
                return defaultValue;

            if (p is DateTime)
                return (DateTime)p;

            try
            {
                // Parsed with the current culture, not the tr-TR field. DBNull or bad text returns
                // defaultValue.
                return DateTime.Parse(p.ToString());
            }
            catch (Exception)
            {

            }
            return defaultValue;
        }

        internal static string getCfgStr(string key, string def)
        {
            string v = System.Configuration.ConfigurationManager.AppSettings[key];
            return v == null ? def : v;


        }

        public static decimal getDecimal(object o)
        {
            return getDecimal(o, 0);
        }

        public static string getString(object p)
        {
            if (p == null)
                return "";
            if (p is string)
                return (string)p;
            if (p is DBNull)
                return "";
            return p.ToString();
        }

        public static bool getBoolean(object p)
        {
            if (p == null)
                return false;
            if (p is bool)
                return (bool)p;
            if (p is DBNull)
                return false;

            string v = p.ToString();
            // "1" and "True" are true; any other value, including lowercase "true", is false.
            if ("1".Equals(v))
                return true;
            if ("0".Equals(v))
                return false;
            if (bool.TrueString.Equals(v))
                return true;
            if (bool.FalseString.Equals(v))
                return false;

            return false;
        }


        public static string FormatObject(object p)
        {
            return DataService.Format(DataService.getDecimal(p));
        }


        public static string getVer()
        {
            try
            {
                string tempVersion = typeof(DataService).Assembly.GetName().Version.ToString();
                // Keeps only the last component of the assembly version, so a version a.b.c.d
                // gives "Ver d".
                return "Ver " + tempVersion.Substring(tempVersion.LastIndexOf(".") + 1);
            }
            catch (Exception)
            {
                return "Ver err";
            }
        }

        internal static string formatInvariant(decimal rate)
        {
            // Always uses "." as the decimal separator, whatever the thread culture.
            return rate.ToString(CultureInfo.InvariantCulture.NumberFormat);
        }

        public static object fromJson(object v, Type type)
        {

            try
            {
                // v is turned into text first. A parse failure is logged and yields null.
                return JsonConvert.DeserializeObject("" + v, type);
            }
            catch (Exception ex)
            {
                LogManager.log(ex);
            }
            return null;
        }

        internal static string toJson(object obs)
        {
            return JsonConvert.SerializeObject(obs);
        }

        internal static decimal parseInvariant(string p, decimal defaultVal)
        {
            try
            {
                // Expects "." as the decimal separator; on failure defaultVal is returned.
                return decimal.Parse(p,CultureInfo.InvariantCulture.NumberFormat);
            }
            catch (Exception)
            {
                return defaultVal;
            }
        }
    }
}
