// Stand-in for Microsoft SQL Server: T-SQL built-in functions (CONVERT, DATEADD, '+', LIKE,
// case-insensitive collation ...) registered as SQLite functions on every connection.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

/// <summary>
/// Registers T-SQL-style scalar functions, a NOCASE collation that ignores trailing spaces and a
/// LIKE matcher on a SQLite connection. Each registered lambda receives its arguments with DBNull
/// turned into null, and a null result goes back to SQLite as DBNull. The shared helpers Str, L, D
/// and Dt convert SQLite values and throw SqlError with SQL Server error numbers when input is bad.
/// </summary>
public static class Funcs
{
    static readonly CultureInfo CI = CultureInfo.InvariantCulture;
    static object N(object o) => o is DBNull ? null : o;
    static readonly Regex DtRx = new(@"^\d{4}-\d{2}-\d{2}[ T]\d{2}:\d{2}(:\d{2}(\.\d+)?)?$", RegexOptions.Compiled);
    public static bool LooksDt(string s) => DtRx.IsMatch(s);

    static void F(SqliteConnection c, string name, Func<object[], object> f, bool det = true) =>
        c.CreateFunction<object>(name, args => f(args.Select(N).ToArray()) ?? DBNull.Value, det);

    public static int CompareCI(string a, string b) =>
        string.Compare(a.TrimEnd(' '), b.TrimEnd(' '), StringComparison.OrdinalIgnoreCase);

    public static void Register(SqliteConnection c)
    {
        c.CreateCollation("NOCASE", CompareCI);
        F(c, "getdate", a => Fmt.Dt(DateTime.Now), false);
        F(c, "getutcdate", a => Fmt.Dt(DateTime.UtcNow), false);
        F(c, "newid", a => Guid.NewGuid().ToString().ToUpperInvariant(), false);
        F(c, "tplus", a => Plus(a[0], a[1]));
        F(c, "tlen", a => a[0] == null ? null : (long)Str(a[0]).TrimEnd(' ').Length);
        F(c, "tleft", a => a[0] == null || a[1] == null ? null : Str(a[0])[..(int)Math.Clamp(L(a[1]), 0, Str(a[0]).Length)]);
        F(c, "tright", a => { if (a[0] == null || a[1] == null) return null; var s = Str(a[0]); int n = (int)Math.Clamp(L(a[1]), 0, s.Length); return s[(s.Length - n)..]; });
        F(c, "charindex", a =>
        {
            if (a[0] == null || a[1] == null) return null;
            int st = a.Length > 2 && a[2] != null ? Math.Max(0, (int)L(a[2]) - 1) : 0; var s = Str(a[1]);
            if (st > s.Length) return 0L;
            return (long)s.IndexOf(Str(a[0]), st, StringComparison.OrdinalIgnoreCase) + 1;
        });
        F(c, "tupper", a => a[0] == null ? null : Str(a[0]).ToUpperInvariant());
        F(c, "tlower", a => a[0] == null ? null : Str(a[0]).ToLowerInvariant());
        F(c, "tceiling", a => a[0] == null ? null : a[0] is long ? a[0] : Math.Ceiling(D(a[0])));
        F(c, "tfloor", a => a[0] == null ? null : a[0] is long ? a[0] : Math.Floor(D(a[0])));
        F(c, "tpower", a => a[0] == null || a[1] == null ? null : Math.Pow(D(a[0]), D(a[1])));
        F(c, "tsquare", a => a[0] == null ? null : D(a[0]) * D(a[0]));
        F(c, "tsqrt", a => a[0] == null ? null : Math.Sqrt(D(a[0])));
        F(c, "tspace", a => a[0] == null ? null : new string(' ', (int)L(a[0])));
        F(c, "treplicate", a => a[0] == null || a[1] == null ? null : string.Concat(Enumerable.Repeat(Str(a[0]), (int)Math.Max(0, L(a[1])))));
        F(c, "treverse", a => a[0] == null ? null : new string(Str(a[0]).Reverse().ToArray()));
        // STR here only pads on the left, so a number wider than the requested length comes back
        // whole, while SQL Server's STR returns asterisks when the number does not fit.
        F(c, "tstr", a => a[0] == null ? null : D(a[0]).ToString("F" + (a.Length > 2 ? L(a[2]) : 0), CI).PadLeft(a.Length > 1 ? (int)L(a[1]) : 10));
        F(c, "tstuff", a =>
        {
            if (a[0] == null) return null; var s = Str(a[0]); int st = (int)L(a[1]) - 1, len = (int)L(a[2]);
            if (st < 0 || st > s.Length) return null;
            return s[..st] + Str(a[3] ?? "") + s[Math.Min(s.Length, st + len)..];
        });
        // Only text that parses as a double counts as numeric here, so a string such as '$5' gives
        // 0, while SQL Server's ISNUMERIC also returns 1 for values with currency symbols.
        F(c, "isnumeric", a => a[0] is long || a[0] is double || (a[0] is string s && double.TryParse(s, NumberStyles.Float, CI, out _)) ? 1L : 0L);
        F(c, "tquotename", a => a[0] == null ? null : "[" + Str(a[0]).Replace("]", "]]") + "]");
        F(c, "tobjname", a => a[0] == null ? null : Str(a[0]).Split('.')[^1].Trim('[', ']'));
        F(c, "tisdate", a => a[0] != null && Fmt.TryDate(a[0], out _) ? 1L : 0L);
        F(c, "year", a => a[0] == null ? null : (long)Dt(a[0]).Year);
        F(c, "month", a => a[0] == null ? null : (long)Dt(a[0]).Month);
        F(c, "day", a => a[0] == null ? null : (long)Dt(a[0]).Day);
        F(c, "teomonth", a => { if (a[0] == null) return null; var d = Dt(a[0]).Date; if (a.Length > 1) d = d.AddMonths((int)L(a[1])); return Fmt.Dt(new DateTime(d.Year, d.Month, DateTime.DaysInMonth(d.Year, d.Month))); });
        F(c, "tdateadd", a => a[1] == null || a[2] == null ? null : Fmt.Dt(DateAdd(Str(a[0]), L(a[1]), Dt(a[2]))));
        F(c, "tdatediff", a => a[1] == null || a[2] == null ? null : DateDiff(Str(a[0]), Dt(a[1]), Dt(a[2])));
        F(c, "tdatepart", a => a[1] == null ? null : DatePart(Str(a[0]), Dt(a[1])));
        F(c, "tdatename", a => a[1] == null ? null : Str(a[0]) switch
        {
            "month" or "mm" or "m" => Dt(a[1]).ToString("MMMM", CI),
            "weekday" or "dw" => Dt(a[1]).DayOfWeek.ToString(),
            _ => DatePart(Str(a[0]), Dt(a[1])).ToString()
        });
        F(c, "tconvert", a => Convert(Str(a[0]), a[1], a.Length > 2 && a[2] != null ? L(a[2]) : -1));
        F(c, "tsplitjson", a =>
        {
            if (a[0] == null) return "[]";
            var del = Str(a[1] ?? ",");
            var parts = del.Length == 0 ? new[] { Str(a[0]) } : Str(a[0]).Split(del);
            return System.Text.Json.JsonSerializer.Serialize(parts);
        });
        F(c, "like", a => a[0] == null || a[1] == null ? null : Like(Str(a[0]), Str(a[1]), a.Length > 2 ? Str(a[2]) : null) ? 1L : 0L);
    }

    public static string Str(object o) => o switch
    {
        null => null, string s => s, double d => d.ToString("0.############", CI), byte[] b => Encoding.UTF8.GetString(b),
        _ => System.Convert.ToString(o, CI)
    };
    static long L(object o) => o switch
    {
        long l => l, double d => (long)d,
        string s => long.TryParse(s.Trim(), NumberStyles.Integer, CI, out var v) ? v : throw new SqlError(245, $"Conversion failed when converting the nvarchar value '{s}' to data type int."),
        _ => 0
    };
    static double D(object o) => o switch
    {
        long l => l, double d => d,
        string s => double.TryParse(s.Trim(), NumberStyles.Float, CI, out var v) ? v : throw new SqlError(8114, $"Error converting data type nvarchar to numeric."),
        _ => 0
    };
    static DateTime Dt(object o) => Fmt.TryDate(o, out var d) ? d : throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");

    static object Plus(object a, object b)
    {
        if (a == null || b == null) return null;
        if (a is string sa && b is string sb) return sa + sb;
        if (a is string s1 && LooksDt(s1) && b is not string) return Fmt.Dt(Dt(s1).AddDays(D(b)));
        if (b is string s2 && LooksDt(s2) && a is not string) return Fmt.Dt(Dt(s2).AddDays(D(a)));
        if (a is byte[] ba && b is byte[] bb) return ba.Concat(bb).ToArray();
        a = Num(a); b = Num(b);
        if (a is long la && b is long lb) return la + lb;
        return D(a) + D(b);
    }
    static object Num(object o)
    {
        if (o is not string s) return o;
        s = s.Trim();
        if (long.TryParse(s, NumberStyles.Integer, CI, out var l)) return l;
        if (double.TryParse(s, NumberStyles.Float, CI, out var d)) return d;
        throw new SqlError(245, $"Conversion failed when converting the nvarchar value '{s}' to data type int.");
    }

    static DateTime DateAdd(string u, long n, DateTime d) => u switch
    {
        "year" or "yy" or "yyyy" => d.AddYears((int)n),
        "quarter" or "qq" or "q" => d.AddMonths((int)n * 3),
        "month" or "mm" or "m" => d.AddMonths((int)n),
        "day" or "dd" or "d" or "dayofyear" or "dy" or "y" or "weekday" or "dw" or "w" => d.AddDays(n),
        "week" or "wk" or "ww" => d.AddDays(7 * n),
        "hour" or "hh" => d.AddHours(n),
        "minute" or "mi" or "n" => d.AddMinutes(n),
        "second" or "ss" or "s" => d.AddSeconds(n),
        "millisecond" or "ms" => d.AddMilliseconds(n),
        _ => throw new SqlError(155, $"'{u}' is not a recognized dateadd option.")
    };

    static long DateDiff(string u, DateTime a, DateTime b)
    {
        static long Floor(DateTime x, long unit) => x.Ticks / unit;
        return u switch
        {
            "year" or "yy" or "yyyy" => b.Year - a.Year,
            "quarter" or "qq" or "q" => (b.Year - a.Year) * 4 + (b.Month - 1) / 3 - (a.Month - 1) / 3,
            "month" or "mm" or "m" => (b.Year - a.Year) * 12 + b.Month - a.Month,
            "day" or "dd" or "d" or "dayofyear" or "dy" or "y" => (b.Date - a.Date).Days,
            "week" or "wk" or "ww" => (b.Date.AddDays(-(int)b.DayOfWeek) - a.Date.AddDays(-(int)a.DayOfWeek)).Days / 7,
            "hour" or "hh" => Floor(b, TimeSpan.TicksPerHour) - Floor(a, TimeSpan.TicksPerHour),
            "minute" or "mi" or "n" => Floor(b, TimeSpan.TicksPerMinute) - Floor(a, TimeSpan.TicksPerMinute),
            "second" or "ss" or "s" => Floor(b, TimeSpan.TicksPerSecond) - Floor(a, TimeSpan.TicksPerSecond),
            "millisecond" or "ms" => Floor(b, TimeSpan.TicksPerMillisecond) - Floor(a, TimeSpan.TicksPerMillisecond),
            _ => throw new SqlError(155, $"'{u}' is not a recognized datediff option.")
        };
    }

    static long DatePart(string u, DateTime d) => u switch
    {
        "year" or "yy" or "yyyy" => d.Year,
        "quarter" or "qq" or "q" => (d.Month - 1) / 3 + 1,
        "month" or "mm" or "m" => d.Month,
        "dayofyear" or "dy" or "y" => d.DayOfYear,
        "day" or "dd" or "d" => d.Day,
        "week" or "wk" or "ww" => (d.DayOfYear + (int)new DateTime(d.Year, 1, 1).DayOfWeek - 1) / 7 + 1,
        "weekday" or "dw" or "w" => (int)d.DayOfWeek + 1,
        "hour" or "hh" => d.Hour,
        "minute" or "mi" or "n" => d.Minute,
        "second" or "ss" or "s" => d.Second,
        "millisecond" or "ms" => d.Millisecond,
        _ => throw new SqlError(155, $"'{u}' is not a recognized datepart option.")
    };

    static readonly Dictionary<long, string> Styles = new()
    {
        [0] = "MMM d yyyy h:mmtt", [100] = "MMM d yyyy h:mmtt", [1] = "MM/dd/yy", [101] = "MM/dd/yyyy", [2] = "yy.MM.dd", [102] = "yyyy.MM.dd",
        [3] = "dd/MM/yy", [103] = "dd/MM/yyyy", [4] = "dd.MM.yy", [104] = "dd.MM.yyyy", [5] = "dd-MM-yy", [105] = "dd-MM-yyyy",
        [6] = "dd MMM yy", [106] = "dd MMM yyyy", [8] = "HH:mm:ss", [108] = "HH:mm:ss", [10] = "MM-dd-yy", [110] = "MM-dd-yyyy",
        [11] = "yy/MM/dd", [111] = "yyyy/MM/dd", [12] = "yyMMdd", [112] = "yyyyMMdd", [114] = "HH:mm:ss:fff",
        [20] = "yyyy-MM-dd HH:mm:ss", [120] = "yyyy-MM-dd HH:mm:ss", [21] = "yyyy-MM-dd HH:mm:ss.fff", [121] = "yyyy-MM-dd HH:mm:ss.fff",
        [23] = "yyyy-MM-dd", [126] = "yyyy-MM-ddTHH:mm:ss.fff", [127] = "yyyy-MM-ddTHH:mm:ss.fff",
    };

    /// <summary>CONVERT(type, x, style) / CAST(x AS type).</summary>
    public static object Convert(string type, object x, long style)
    {
        if (x == null) return null;
        var m = Regex.Match(type, @"^([a-z_0-9]+)(?:\((-?\d+|max)(?:,(\d+))?\))?$");
        if (!m.Success) throw new SqlError(243, $"Type {type} is not a defined system type.");
        string b = m.Groups[1].Value; string a1 = m.Groups[2].Value, a2 = m.Groups[3].Value;
        switch (b)
        {
            case "int": case "bigint": case "smallint": case "tinyint":
                if (x is double d) return (long)Math.Truncate(d);
                if (x is string s && !long.TryParse(s.Trim(), out _))
                {
                    if (double.TryParse(s.Trim(), NumberStyles.Float, CI, out var dd) && s.Contains('.')) throw new SqlError(245, $"Conversion failed when converting the varchar value '{s}' to data type {b}.");
                    throw new SqlError(245, $"Conversion failed when converting the nvarchar value '{s}' to data type {b}.");
                }
                return L(x);
            case "bit": return TdsWriter.ToBool(x) ? 1L : 0L;
            case "decimal": case "numeric":
                return Math.Round(D(x), a2 == "" ? 0 : int.Parse(a2), MidpointRounding.AwayFromZero);
            case "money": case "smallmoney": return Math.Round(D(x), 4, MidpointRounding.AwayFromZero);
            case "float": case "real": return D(x);
            case "date": return Fmt.Dt(Dt(x).Date);
            case "datetime": case "datetime2": case "smalldatetime": case "datetimeoffset":
                if (x is string ds && style > 0 && Styles.TryGetValue(style, out var sf) &&
                    DateTime.TryParseExact(ds.Trim(), sf, CI, DateTimeStyles.None, out var pd)) return Fmt.Dt(pd);
                return Fmt.Dt(Dt(x));
            // The value is cut to three fractional digits here, while SQL Server's time type
            // defaults to seven.
            case "time": return Dt(x).ToString("HH:mm:ss.fff", CI);
            case "uniqueidentifier": return Guid.Parse(Str(x)).ToString().ToUpperInvariant();
            case "varbinary": case "binary": case "image": return x is byte[] ? x : Encoding.UTF8.GetBytes(Str(x));
            case "varchar": case "nvarchar": case "char": case "nchar": case "text": case "ntext": case "sysname":
                {
                    string str;
                    if (x is string xs && style >= 0 && LooksDt(xs) && Styles.TryGetValue(style, out var f)) str = Dt(xs).ToString(f, CI);
                    else str = Str(x);
                    int n = a1 == "" ? 30 : a1 == "max" || a1 == "-1" ? int.MaxValue : int.Parse(a1);
                    if (str.Length > n) str = str[..n];
                    if ((b == "char" || b == "nchar") && a1 != "") str = str.PadRight(n);
                    return str;
                }
            default: throw new SqlError(243, $"Type {type} is not a defined system type.");
        }
    }

    static readonly Dictionary<string, Regex> LikeCache = new();
    public static bool Like(string pat, string s, string esc)
    {
        string key = pat + "\u0001" + esc; Regex rx;
        lock (LikeCache)
        {
            if (!LikeCache.TryGetValue(key, out rx))
            {
                var sb = new StringBuilder("^");
                for (int i = 0; i < pat.Length; i++)
                {
                    char c = pat[i];
                    if (esc != null && esc.Length > 0 && c == esc[0] && i + 1 < pat.Length) { sb.Append(Regex.Escape(pat[++i].ToString())); continue; }
                    if (c == '%') sb.Append(".*");
                    else if (c == '_') sb.Append('.');
                    else if (c == '[' && pat.IndexOf(']', i + 1) > i + 1)
                    {
                        int j = pat.IndexOf(']', i + 1); var cls = pat.Substring(i + 1, j - i - 1);
                        sb.Append('[').Append(cls.StartsWith("^") ? "^" + cls[1..].Replace("\\", "\\\\") : cls.Replace("\\", "\\\\")).Append(']'); i = j;
                    }
                    else sb.Append(Regex.Escape(c.ToString()));
                }
                sb.Append("$");
                rx = new Regex(sb.ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
                if (LikeCache.Count > 5000) LikeCache.Clear();
                LikeCache[key] = rx;
            }
        }
        return rx.IsMatch(s);
    }
}
