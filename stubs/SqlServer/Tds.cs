// Stand-in for Microsoft SQL Server: the TDS 7.4 wire format (packets, tokens, typed values)
// that Mono's System.Data.SqlClient speaks: reading requests and parameters, writing results.
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

/// <summary>One result column as sent in COLMETADATA. Kind: i=int, I=bigint, b=bit, d=decimal,
/// m=money, f=float, t=datetime, D=date, s=nvarchar, x=varbinary, g=uniqueidentifier.</summary>
public class Col
{
    public string Name = "", BaseTable, BaseColumn;
    public char Kind = 's';
    public int Len = -1; // char/byte length for s/x, -1 = max
    public byte Prec = 38, Scale;
    public bool Nullable = true, Identity, Key, Expression;
}

public class TdsStream
{
    readonly NetworkStream s;
    public int PacketSize = 4096;
    public TdsStream(NetworkStream s) { this.s = s; }

    void ReadExact(byte[] b, int n)
    {
        int o = 0;
        while (o < n) { int r = s.Read(b, o, n - o); if (r <= 0) throw new EndOfStreamException(); o += r; }
    }

    /// <summary>Reads one whole message (all packets up to EOM).</summary>
    public (byte type, byte status, byte[] data) ReadMessage()
    {
        var ms = new MemoryStream(); var h = new byte[8]; byte type = 0, status0 = 0; bool first = true;
        while (true)
        {
            ReadExact(h, 8);
            int len = (h[2] << 8) | h[3];
            var body = new byte[len - 8]; ReadExact(body, body.Length);
            if (first) { type = h[0]; status0 = h[1]; first = false; }
            ms.Write(body);
            if ((h[1] & 1) != 0) break;
        }
        return (type, status0, ms.ToArray());
    }

    public void Send(byte type, byte[] data)
    {
        int max = PacketSize - 8, off = 0; byte id = 1;
        do
        {
            int n = Math.Min(max, data.Length - off);
            var p = new byte[n + 8];
            p[0] = type; p[1] = (byte)(off + n >= data.Length ? 1 : 0);
            p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8); p[6] = id++;
            Array.Copy(data, off, p, 8, n);
            s.Write(p); off += n;
        } while (off < data.Length);
    }
}

/// <summary>Little-endian reader over a request payload.</summary>
public class TdsReader
{
    public byte[] B; public int P;
    public TdsReader(byte[] b, int p = 0) { B = b; P = p; }
    public byte U8() => B[P++];
    public ushort U16() { var v = BitConverter.ToUInt16(B, P); P += 2; return v; }
    public int I32() { var v = BitConverter.ToInt32(B, P); P += 4; return v; }
    public uint U32() { var v = BitConverter.ToUInt32(B, P); P += 4; return v; }
    public long I64() { var v = BitConverter.ToInt64(B, P); P += 8; return v; }
    public byte[] Bytes(int n) { var r = new byte[n]; Array.Copy(B, P, r, 0, n); P += n; return r; }
    public string UStr(int chars) { var r = Encoding.Unicode.GetString(B, P, chars * 2); P += chars * 2; return r; }
    public string BVarChar() => UStr(U8());
    public bool End => P >= B.Length;

    /// <summary>Skips ALL_HEADERS, returning the transaction descriptor if present.</summary>
    public long AllHeaders()
    {
        int start = P; int total = I32(); long desc = 0;
        while (P < start + total)
        {
            int hs = P; int hl = I32(); int ht = U16();
            if (ht == 2) desc = I64();
            P = hs + hl;
        }
        P = start + total; return desc;
    }

    byte[] Plp()
    {
        ulong total = (ulong)I64();
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        while (true) { int n = I32(); if (n == 0) break; ms.Write(B, P, n); P += n; }
        return ms.ToArray();
    }

    /// <summary>Reads TYPE_INFO and a value of an RPC parameter; returns a SQLite-ready value.</summary>
    public object TypedValue(out string sqlType)
    {
        byte t = U8(); sqlType = "nvarchar";
        switch (t)
        {
            case 0x1F: sqlType = "null"; return null;
            case 0x30: sqlType = "tinyint"; return (long)U8();
            case 0x34: sqlType = "smallint"; return (long)(short)U16();
            case 0x38: sqlType = "int"; return (long)I32();
            case 0x7F: sqlType = "bigint"; return I64();
            case 0x32: sqlType = "bit"; return (long)U8();
            case 0x3E: sqlType = "float"; { var v = BitConverter.ToDouble(B, P); P += 8; return v; }
            case 0x3B: sqlType = "real"; { var v = BitConverter.ToSingle(B, P); P += 4; return (double)v; }
            case 0x3D: sqlType = "datetime"; return Fmt.Dt(Fmt.ReadDateTime(this, 8));
            case 0x3A: sqlType = "datetime"; return Fmt.Dt(Fmt.ReadDateTime(this, 4));
            // Money and smallmoney parameters are returned as double rather than as an exact
            // decimal, while SQL Server keeps money exact to four decimal places.
            case 0x3C: sqlType = "money"; return (double)Fmt.ReadMoney(this, 8);
            case 0x7A: sqlType = "money"; return (double)Fmt.ReadMoney(this, 4);
            case 0x26: { U8(); int n = U8(); sqlType = n == 8 ? "bigint" : "int"; if (n == 0) return null;
                    return n switch { 1 => (long)U8(), 2 => (long)(short)U16(), 4 => (long)I32(), _ => I64() }; }
            case 0x68: { U8(); sqlType = "bit"; int n = U8(); return n == 0 ? null : (long)(U8() != 0 ? 1 : 0); }
            case 0x6D: { U8(); sqlType = "float"; int n = U8(); if (n == 0) return null;
                    if (n == 4) { var f = BitConverter.ToSingle(B, P); P += 4; return (double)f; }
                    var d = BitConverter.ToDouble(B, P); P += 8; return d; }
            case 0x6E: { U8(); sqlType = "money"; int n = U8(); return n == 0 ? null : (double)Fmt.ReadMoney(this, n); }
            case 0x6F: { U8(); sqlType = "datetime"; int n = U8(); return n == 0 ? null : Fmt.Dt(Fmt.ReadDateTime(this, n)); }
            case 0x6A: case 0x6C:
                {
                    U8(); U8(); int scale = U8(); sqlType = "decimal"; int n = U8(); if (n == 0) return null;
                    int sign = U8(); var mag = new byte[16]; Array.Copy(B, P, mag, 0, n - 1); P += n - 1;
                    var bi = new System.Numerics.BigInteger(mag, isUnsigned: true);
                    decimal v = (decimal)bi / (decimal)Math.Pow(10, scale); if (sign == 0) v = -v;
                    // Decimal and numeric parameters are returned as double, so digits past double
                    // precision are lost, whereas SQL Server keeps the exact decimal value.
                    return (double)v;
                }
            case 0x24: { U8(); sqlType = "uniqueidentifier"; int n = U8(); return n == 0 ? null : new Guid(Bytes(16)).ToString().ToUpperInvariant(); }
            case 0x28: { sqlType = "date"; int n = U8(); if (n == 0) return null; return Fmt.Dt(Fmt.ReadDate(this)); }
            case 0x29: case 0x2A: case 0x2B:
                {
                    int scale = U8(); int n = U8(); sqlType = t == 0x29 ? "time" : "datetime2"; if (n == 0) return null;
                    int tl = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                    var tb = new byte[8]; Array.Copy(B, P, tb, 0, tl); P += tl;
                    long ticks = BitConverter.ToInt64(tb, 0) * (long)Math.Pow(10, 7 - scale);
                    // Time parameters become a string with milliseconds only, so digits below a
                    // millisecond are dropped, while SQL Server keeps up to seven fractional
                    // digits.
                    if (t == 0x29) return TimeSpan.FromTicks(ticks).ToString(@"hh\:mm\:ss\.fff");
                    var dt = Fmt.ReadDate(this).AddTicks(ticks);
                    // The two offset bytes of a datetimeoffset parameter are skipped, so the value
                    // loses its offset, which SQL Server retains. Datetime2 values are also cut to
                    // milliseconds by the format string.
                    if (t == 0x2B) P += 2;
                    return Fmt.Dt(dt);
                }
            case 0xE7: case 0xA7: case 0xEF: case 0xAF: case 0xA5: case 0xAD:
                {
                    int max = U16(); bool text = t != 0xA5 && t != 0xAD; bool uni = t == 0xE7 || t == 0xEF;
                    if (text) P += 5;
                    sqlType = text ? (uni ? "nvarchar" : "varchar") : "varbinary";
                    byte[] data;
                    if (max == 0xFFFF) data = Plp();
                    else { int n = U16(); data = n == 0xFFFF ? null : Bytes(n); }
                    if (data == null) return null;
                    if (!text) return data;
                    // The collation bytes skipped above are ignored, and varchar text is always
                    // decoded as Latin-1, whereas SQL Server decodes it by the code page of the
                    // collation that was sent.
                    return uni ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
                }
            case 0x63: case 0x23: case 0x22:
                {
                    I32(); if (t != 0x22) P += 5;
                    sqlType = t == 0x22 ? "image" : "ntext";
                    int n = I32(); if (n == -1) return null; var data = Bytes(n);
                    return t == 0x22 ? data : t == 0x63 ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
                }
            // Any other type byte, such as xml or a table-valued parameter, is refused with error
            // 8016 here, though SQL Server accepts these types.
            default: throw new SqlError(8016, $"The incoming tabular data stream (TDS) remote procedure call (RPC) protocol stream is incorrect. Parameter type 0x{t:X2} is not supported.");
        }
    }
}

public class SqlError : Exception
{
    public int Number; public byte Class;
    public SqlError(int number, string msg, byte cls = 16) : base(msg) { Number = number; Class = cls; }
}

public static class Fmt
{
    static readonly DateTime Base1900 = new DateTime(1900, 1, 1);
    public const string DtFormat = "yyyy-MM-dd HH:mm:ss.fff";
    public static string Dt(DateTime d) => d.ToString(DtFormat, System.Globalization.CultureInfo.InvariantCulture);

    public static DateTime ReadDateTime(TdsReader r, int n)
    {
        if (n == 4) { int days4 = r.U16(); int mins = r.U16(); return Base1900.AddDays(days4).AddMinutes(mins); }
        int days = r.I32(); uint ticks = r.U32();
        return Base1900.AddDays(days).AddMilliseconds(Math.Round(ticks * 10 / 3.0));
    }
    public static DateTime ReadDate(TdsReader r)
    {
        int d = r.U8() | (r.U8() << 8) | (r.U8() << 16);
        return new DateTime(1, 1, 1).AddDays(d);
    }
    public static decimal ReadMoney(TdsReader r, int n)
    {
        if (n == 4) return r.I32() / 10000m;
        long hi = (uint)r.I32(); long lo = r.U32();
        return ((hi << 32) | lo) / 10000m;
    }

    public static bool TryDate(object v, out DateTime d)
    {
        d = default;
        if (v is string s)
            return DateTime.TryParse(s.Replace('T', ' '), System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AllowWhiteSpaces, out d);
        if (v is double f) { d = Base1900.AddDays(f); return true; }
        if (v is long l) { d = Base1900.AddDays(l); return true; }
        return false;
    }
}

/// <summary>Builds a response token stream.</summary>
public class TdsWriter
{
    public MemoryStream M = new();
    public void U8(int v) => M.WriteByte((byte)v);
    public void U16(int v) { U8(v); U8(v >> 8); }
    public void I32(int v) => M.Write(BitConverter.GetBytes(v));
    public void I64(long v) => M.Write(BitConverter.GetBytes(v));
    public void Raw(byte[] b) => M.Write(b);
    public void BVarChar(string s) { U8(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { U16(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
    /// <summary>
    /// Every nvarchar column is described with this one fixed collation, whatever collation the
    /// column or database would have in SQL Server.
    /// </summary>
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    // token with a 2-byte length prefix
    public void Token(byte tok, Action<TdsWriter> body)
    {
        var w = new TdsWriter(); body(w); var b = w.M.ToArray();
        U8(tok); U16(b.Length); Raw(b);
    }

    public void EnvChange(int type, string nv, string ov) =>
        Token(0xE3, w => { w.U8(type); w.BVarChar(nv); w.BVarChar(ov); });
    public void EnvChangeBytes(int type, byte[] nv, byte[] ov) =>
        Token(0xE3, w => { w.U8(type); w.U8(nv.Length); w.Raw(nv); w.U8(ov.Length); w.Raw(ov); });

    public void Done(byte tok, int status, int curCmd, long count)
    { U8(tok); U16(status); U16(curCmd); I64(count); }

    public void Error(int number, string msg, byte cls, bool info = false) =>
        Token(info ? (byte)0xAB : (byte)0xAA, w =>
        {
            w.I32(number); w.U8(1); w.U8(cls);
            w.UsVarChar(msg.Length > 4000 ? msg[..4000] : msg); w.BVarChar("SQLSTANDIN"); w.BVarChar(""); w.I32(1);
        });

    public void ColMetadata(List<Col> cols, bool browse)
    {
        U8(0x81); U16(cols.Count);
        foreach (var c in cols)
        {
            I32(0);
            int upd = c.Identity || c.Expression || c.BaseTable == null ? 0 : 2;
            int flags = (c.Nullable ? 1 : 0) | (upd << 2) | (c.Identity ? 0x10 : 0) | (browse && c.Expression ? 0x20 : 0);
            U16(flags);
            if (Fixed(c)) { U8(c.Kind switch { 'i' => 0x38, 'I' => 0x7F, 'b' => 0x32, 'f' => 0x3E, 'm' => 0x3C, _ => 0x3D }); BVarChar(c.Name); continue; }
            switch (c.Kind)
            {
                case 'i': U8(0x26); U8(4); break;
                case 'I': U8(0x26); U8(8); break;
                case 'b': U8(0x68); U8(1); break;
                case 'f': U8(0x6D); U8(8); break;
                case 'm': U8(0x6E); U8(8); break;
                case 't': U8(0x6F); U8(8); break;
                case 'D': U8(0x28); break;
                case 'g': U8(0x24); U8(16); break;
                case 'd': U8(0x6A); U8(DecLen(c.Prec)); U8(c.Prec); U8(c.Scale); break;
                case 'x': U8(0xA5); U16(c.Len < 0 || c.Len > 8000 ? 0xFFFF : c.Len); break;
                default: U8(0xE7); U16(c.Len < 0 || c.Len > 4000 ? 0xFFFF : c.Len * 2); Raw(Collation); break;
            }
            BVarChar(c.Name);
        }
    }

    // NOT NULL int/bigint/bit/float/money/datetime go as fixed-length types (no length byte), as SQL Server sends them
    static bool Fixed(Col c) => !c.Nullable && "iIbfmt".Contains(c.Kind);
    static int DecLen(int p) => p <= 9 ? 5 : p <= 19 ? 9 : p <= 28 ? 13 : 17;

    void Plp(byte[] b)
    {
        I64(b.Length);
        if (b.Length > 0) { I32(b.Length); Raw(b); }
        I32(0);
    }

    public void Row(List<Col> cols, object[] vals)
    {
        U8(0xD1);
        for (int i = 0; i < cols.Count; i++) Value(cols[i], vals[i]);
    }

    void Value(Col c, object v)
    {
        bool plp = (c.Kind == 's' && (c.Len < 0 || c.Len > 4000)) || (c.Kind == 'x' && (c.Len < 0 || c.Len > 8000));
        if ((v == null || v is DBNull) && Fixed(c)) throw new SqlError(515, $"Column '{c.Name}' does not allow nulls but a NULL was found.");
        if (v == null || v is DBNull)
        {
            if (plp) I64(-1);
            else if (c.Kind == 's' || c.Kind == 'x') U16(0xFFFF);
            else U8(0);
            return;
        }
        var ci = System.Globalization.CultureInfo.InvariantCulture;
        if (Fixed(c))
        {
            var t = new TdsWriter(); t.Value(new Col { Kind = c.Kind }, v);
            var b = t.M.ToArray(); M.Write(b, 1, b.Length - 1); return;
        }
        switch (c.Kind)
        {
            case 'i': U8(4); I32((int)Convert.ToInt64(v, ci)); break;
            case 'I': U8(8); I64(Convert.ToInt64(v, ci)); break;
            case 'b': U8(1); U8(ToBool(v) ? 1 : 0); break;
            case 'f': U8(8); M.Write(BitConverter.GetBytes(Convert.ToDouble(v, ci))); break;
            case 'm':
                {
                    long m = (long)Math.Round(ToDec(v) * 10000m);
                    U8(8); I32((int)(m >> 32)); I32((int)(m & 0xFFFFFFFF)); break;
                }
            case 't':
                {
                    if (!Fmt.TryDate(v, out var d)) throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
                    var b = new DateTime(1900, 1, 1); var days = (d.Date - b).Days;
                    U8(8); I32(days); I32((int)Math.Round((d - d.Date).TotalMilliseconds * 0.3)); break;
                }
            case 'D':
                {
                    if (!Fmt.TryDate(v, out var d)) throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
                    int days = (d.Date - DateTime.MinValue).Days; U8(3); U8(days); U8(days >> 8); U8(days >> 16); break;
                }
            case 'g':
                {
                    Guid g = v is byte[] gb && gb.Length == 16 ? new Guid(gb) : Guid.Parse(Convert.ToString(v, ci));
                    U8(16); Raw(g.ToByteArray()); break;
                }
            case 'd':
                {
                    decimal d = Math.Round(ToDec(v), c.Scale, MidpointRounding.AwayFromZero);
                    var bi = new System.Numerics.BigInteger(Math.Abs(d) * (decimal)Math.Pow(10, c.Scale));
                    int len = DecLen(c.Prec); var mag = new byte[len - 1];
                    var bb = bi.ToByteArray(isUnsigned: true); Array.Copy(bb, mag, Math.Min(bb.Length, mag.Length));
                    U8(len); U8(d < 0 ? 0 : 1); Raw(mag); break;
                }
            case 'x':
                {
                    byte[] b = v as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(v, ci));
                    if (plp) Plp(b); else { if (b.Length > c.Len) b = b[..c.Len]; U16(b.Length); Raw(b); }
                    break;
                }
            default:
                {
                    string s = v is byte[] xb ? Convert.ToHexString(xb) : v is double dd ? dd.ToString("R", ci) : Convert.ToString(v, ci);
                    if (!plp && s.Length > c.Len) s = s[..c.Len];
                    var b = Encoding.Unicode.GetBytes(s);
                    if (plp) Plp(b); else { U16(b.Length); Raw(b); }
                    break;
                }
        }
    }

    public static bool ToBool(object v) => v switch
    {
        long l => l != 0, double d => d != 0,
        string s => s.Equals("true", StringComparison.OrdinalIgnoreCase) || (long.TryParse(s, out var l2) && l2 != 0),
        _ => false
    };

    public static decimal ToDec(object v)
    {
        var ci = System.Globalization.CultureInfo.InvariantCulture;
        if (v is double d) return (decimal)d;
        if (v is long l) return l;
        if (v is string s && decimal.TryParse(s, System.Globalization.NumberStyles.Float, ci, out var r)) return r;
        throw new SqlError(8114, $"Error converting data type nvarchar to numeric.");
    }
}
