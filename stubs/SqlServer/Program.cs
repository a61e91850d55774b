// Stand-in for Microsoft SQL Server: a TCP server speaking the part of TDS 7.4 that Mono's
// System.Data.SqlClient uses, running the statements on SQLite (one file per database in --dir).
// Start: dotnet SqlServer.dll --port 1433 --dir DATA [--script DB FILE]
// (--script runs the T-SQL file FILE into database DB, creating it, when DB was not there at the
// start; several files for one database run in their order)
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public static class Program
{
    public static string Dir = "data";
    public static int Main(string[] args)
    {
        int port = 1433;
        var scripts = new List<(string, string)>();
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--port") port = int.Parse(args[++i]);
            else if (args[i] == "--dir") Dir = args[++i];
            else if (args[i] == "--script" && i + 2 < args.Length) { scripts.Add((args[i + 1], args[i + 2])); i += 2; }
        }
        Dir = Path.GetFullPath(Dir);
        Directory.CreateDirectory(Dir);
        var existing = scripts.Select(x => x.Item1).Where(db => Session.DbPath(db) != null).ToHashSet(StringComparer.OrdinalIgnoreCase);
        Session.CreateDbFile("master");
        foreach (var (db, file) in scripts) if (!existing.Contains(db)) Session.RunScript(db, File.ReadAllText(file));
        // Listens only on the loopback address, so clients on other machines cannot connect,
        // unlike SQL Server, which can listen on any address it is configured for.
        var l = new TcpListener(IPAddress.Loopback, port);
        l.Start();
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}, data in {Dir}");
        while (true)
        {
            var c = l.AcceptTcpClient();
            var s = new Session(c);
            new Thread(s.Run) { IsBackground = true }.Start();
        }
    }
}

public class UserFunc { public string Name, Body, TableCol; public List<string> Params = new(); }
class ReturnSignal : Exception { }

public partial class Session
{
    static int spidSeq = 50; static long txSeq = 0;
    readonly TcpClient client; TdsStream io;
    public SqliteConnection Conn; public string Db = "master", LoginDb = "master";
    public int Spid = Interlocked.Increment(ref spidSeq);
    public int TranCount; long txId; public long LastRowCount;
    bool noCount, fmtOnly, browse;
    public Dictionary<string, object> Vars = new();
    Dictionary<string, object> rpcParams = new();
    public Dictionary<string, UserFunc> Functions = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, string> SplitAliases = new(StringComparer.OrdinalIgnoreCase);
    HashSet<string> attached = new(StringComparer.OrdinalIgnoreCase);
    TdsWriter w; bool inRpc; int pendingPacketSize;

    static readonly bool Trace = Environment.GetEnvironmentVariable("SQLSTANDIN_TRACE") == "1";
    public Session(TcpClient c) { client = c; }

    public static string DbPath(string name)
    {
        var f = Directory.GetFiles(Program.Dir, "*.db").FirstOrDefault(p => Path.GetFileNameWithoutExtension(p).Equals(name, StringComparison.OrdinalIgnoreCase));
        return f;
    }

    /// <summary>Runs a script (batches split on GO) into the database, creating it if needed.</summary>
    public static void RunScript(string db, string text)
    {
        CreateDbFile(db);
        var s = new Session(null);
        s.OpenDb(db); s.w = new TdsWriter();
        s.Batch(text, false);
        if (s.failed) Console.Error.WriteLine($"--script {db}: {s.lastError}");
    }

    public static void CreateDbFile(string name)
    {
        if (DbPath(name) != null) return;
        if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.Length == 0) throw new SqlError(102, $"Incorrect syntax near '{name}'.");
        using var c = new SqliteConnection($"Data Source={Path.Combine(Program.Dir, name + ".db")};Pooling=False");
        c.Open();
        using var cmd = c.CreateCommand(); cmd.CommandText = "PRAGMA journal_mode=WAL"; cmd.ExecuteNonQuery();
        DbIds();
    }

    static readonly object masterLock = new();

    /// <summary>Runs f on master's own tables: the database ids (kept, as SQL Server keeps them,
    /// when other databases come and go) and the linked servers (sysservers).</summary>
    public static T Master<T>(Func<SqliteConnection, T> f)
    {
        lock (masterLock)
        {
            using var c = new SqliteConnection($"Data Source={Path.Combine(Program.Dir, "master.db")};Pooling=False;Default Timeout=30");
            c.Open();
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = "CREATE TABLE IF NOT EXISTS __dbids(name TEXT COLLATE NOCASE PRIMARY KEY, dbid INTEGER);" +
                    "CREATE TABLE IF NOT EXISTS sysservers(srvid INTEGER PRIMARY KEY AUTOINCREMENT, srvname TEXT COLLATE NOCASE, datasource TEXT)";
                cmd.ExecuteNonQuery();
            }
            return f(c);
        }
    }

    /// <summary>Database ids by name; a database file seen for the first time gets the next id
    /// (master is 1).</summary>
    public static Dictionary<string, long> DbIds() => Master(c =>
    {
        using var cmd = c.CreateCommand();
        foreach (var f in Directory.GetFiles(Program.Dir, "*.db").OrderBy(x => Path.GetFileNameWithoutExtension(x) == "master" ? "" : x))
        {
            cmd.CommandText = "INSERT OR IGNORE INTO __dbids SELECT $n, ifnull(max(dbid), 0) + 1 FROM __dbids";
            cmd.Parameters.Clear(); cmd.Parameters.AddWithValue("$n", Path.GetFileNameWithoutExtension(f)); cmd.ExecuteNonQuery();
        }
        cmd.CommandText = "SELECT name, dbid FROM __dbids"; cmd.Parameters.Clear();
        var ids = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
        using var r = cmd.ExecuteReader();
        while (r.Read()) ids[r.GetString(0)] = r.GetInt64(1);
        return ids;
    });

    void OpenDb(string name)
    {
        var path = DbPath(name) ?? throw new SqlError(911, $"Database '{name}' does not exist. Make sure that the name is entered correctly.");
        var c = new SqliteConnection($"Data Source={path};Pooling=False;Default Timeout=30");
        c.Open();
        Funcs.Register(c);
        c.CreateFunction("db_id", () => DbIds()[Path.GetFileNameWithoutExtension(path)]);
        Conn?.Dispose(); Conn = c; attached.Clear();
        Db = Path.GetFileNameWithoutExtension(path);
        Exec("CREATE TEMP TABLE sysdatabases(name TEXT COLLATE NOCASE, dbid INTEGER, filename TEXT, crdate TEXT, is_broker_enabled BIT DEFAULT 1)");
        // Each catalog view here holds only a few columns, built from SQLite's own schema tables,
        // and puts every object in schema 1, unlike SQL Server's catalog views, which carry many
        // more columns and real schema ids.
        foreach (var v in new[] {
            "\"sys.databases\" AS SELECT name, dbid AS database_id, crdate AS create_date, is_broker_enabled FROM temp.sysdatabases",
            "\"sys.tables\" AS SELECT name, rowid AS object_id, 'U' AS type, 1 AS schema_id FROM main.sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%' AND name NOT LIKE '\\_\\_%' ESCAPE '\\'",
            "\"sys.views\" AS SELECT name, rowid AS object_id, 'V' AS type, 1 AS schema_id FROM main.sqlite_master WHERE type='view'",
            "\"sys.objects\" AS SELECT name, rowid AS object_id, CASE type WHEN 'view' THEN 'V' ELSE 'U' END AS type, CASE type WHEN 'view' THEN 'VIEW' ELSE 'USER_TABLE' END AS type_desc, 1 AS schema_id FROM main.sqlite_master WHERE type IN ('table','view')" +
                " UNION ALL SELECT 'PK_' || m.name, m.rowid + 2000000, 'PK', 'PRIMARY_KEY_CONSTRAINT', 1 FROM main.sqlite_master m WHERE m.type = 'table' AND EXISTS (SELECT 1 FROM pragma_table_info(m.name) p WHERE p.pk > 0)",
            "\"information_schema.key_column_usage\" AS SELECT '" + Db + "' AS CONSTRAINT_CATALOG, 'dbo' AS CONSTRAINT_SCHEMA, 'PK_' || m.name AS CONSTRAINT_NAME, '" + Db + "' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, m.name AS TABLE_NAME, p.name AS COLUMN_NAME, p.pk AS ORDINAL_POSITION FROM main.sqlite_master m, pragma_table_info(m.name) p WHERE m.type = 'table' AND p.pk > 0",
            "\"sys.columns\" AS SELECT m.rowid AS object_id, p.name AS name, p.cid + 1 AS column_id, CASE p.\"notnull\" WHEN 1 THEN 0 ELSE 1 END AS is_nullable FROM main.sqlite_master m, pragma_table_info(m.name) p WHERE m.type IN ('table','view')",
            "\"sys.indexes\" AS SELECT name, (SELECT t.rowid FROM main.sqlite_master t WHERE t.name = m.tbl_name) AS object_id FROM main.sqlite_master m WHERE type='index'",
            "sysobjects AS SELECT name, rowid AS id, CASE type WHEN 'view' THEN 'V' ELSE 'U' END AS xtype, CASE type WHEN 'view' THEN 'V' ELSE 'U' END AS type FROM main.sqlite_master WHERE type IN ('table','view')",
            "syscolumns AS SELECT m.rowid AS id, p.name AS name, p.cid + 1 AS colid FROM main.sqlite_master m, pragma_table_info(m.name) p WHERE m.type IN ('table','view')",
            "\"information_schema.tables\" AS SELECT '" + Db + "' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME, CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE FROM main.sqlite_master WHERE type IN ('table','view') AND name NOT LIKE 'sqlite_%'",
            "\"information_schema.columns\" AS SELECT '" + Db + "' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, m.name AS TABLE_NAME, p.name AS COLUMN_NAME, p.cid + 1 AS ORDINAL_POSITION, p.dflt_value AS COLUMN_DEFAULT, CASE p.\"notnull\" WHEN 1 THEN 'NO' ELSE 'YES' END AS IS_NULLABLE, lower(p.type) AS DATA_TYPE FROM main.sqlite_master m, pragma_table_info(m.name) p WHERE m.type IN ('table','view')",
        }) Exec("CREATE TEMP VIEW " + v);
        LoadFunctions();
    }

    void LoadFunctions()
    {
        Functions.Clear();
        if (!Exists("main", "__functions")) return;
        using var cmd = Conn.CreateCommand(); cmd.CommandText = "SELECT name, params, body, tablecol FROM __functions";
        using var r = cmd.ExecuteReader();
        while (r.Read())
            Functions[r.GetString(0)] = new UserFunc
            {
                Name = r.GetString(0), Params = r.GetString(1).Split(',', StringSplitOptions.RemoveEmptyEntries).ToList(),
                Body = r.IsDBNull(2) ? "" : r.GetString(2), TableCol = r.IsDBNull(3) ? null : r.GetString(3)
            };
    }

    bool Exists(string schema, string name)
    {
        using var cmd = Conn.CreateCommand();
        cmd.CommandText = $"SELECT count(*) FROM {schema}.sqlite_master WHERE name = $n COLLATE NOCASE";
        cmd.Parameters.AddWithValue("$n", name);
        return (long)cmd.ExecuteScalar() > 0;
    }

    public void Exec(string sql)
    {
        using var cmd = Conn.CreateCommand(); cmd.CommandText = sql; cmd.ExecuteNonQuery();
    }

    public void RefreshSysDatabases()
    {
        Exec("DELETE FROM temp.sysdatabases");
        var ids = DbIds();
        foreach (var f in Directory.GetFiles(Program.Dir, "*.db").OrderBy(x => Path.GetFileNameWithoutExtension(x) == "master" ? "" : x))
        {
            using var cmd = Conn.CreateCommand();
            cmd.CommandText = "INSERT INTO temp.sysdatabases (name, dbid, filename, crdate) VALUES ($n, $i, $f, $c)";
            cmd.Parameters.AddWithValue("$n", Path.GetFileNameWithoutExtension(f)); cmd.Parameters.AddWithValue("$i", ids[Path.GetFileNameWithoutExtension(f)]);
            cmd.Parameters.AddWithValue("$f", f); cmd.Parameters.AddWithValue("$c", Fmt.Dt(File.GetCreationTime(f)));
            cmd.ExecuteNonQuery();
        }
    }

    public long? ObjectId(string name)
    {
        var parts = name.Replace("[", "").Replace("]", "").Split('.');
        var n = parts[^1];
        string schema = n.StartsWith("#") ? "temp" : "main";
        if (parts.Length >= 3 && parts[0].Length > 0 && !parts[0].Equals(Db, StringComparison.OrdinalIgnoreCase) && !parts[0].Equals("tempdb", StringComparison.OrdinalIgnoreCase))
        {
            if (DbPath(parts[0]) == null) return null;
            schema = Attach(parts[0]);
        }
        using var cmd = Conn.CreateCommand();
        cmd.CommandText = $"SELECT rowid FROM {schema}.sqlite_master WHERE name = $n COLLATE NOCASE AND type IN ('table','view')";
        cmd.Parameters.AddWithValue("$n", n);
        var r = cmd.ExecuteScalar();
        if (r is long l) return l;
        if (schema == "main" && Functions.ContainsKey(n))
        {
            cmd.CommandText = "SELECT rowid + 1000000 FROM __functions WHERE name = $n COLLATE NOCASE";
            return (long)cmd.ExecuteScalar();
        }
        return null;
    }

    string Attach(string db)
    {
        var path = DbPath(db) ?? throw new SqlError(911, $"Database '{db}' does not exist. Make sure that the name is entered correctly.");
        var alias = Path.GetFileNameWithoutExtension(path);
        if (!attached.Contains(alias))
        {
            using var cmd = Conn.CreateCommand(); cmd.CommandText = "ATTACH DATABASE $p AS \"" + alias + "\"";
            cmd.Parameters.AddWithValue("$p", path); cmd.ExecuteNonQuery();
            attached.Add(alias);
        }
        return "\"" + alias + "\"";
    }

    /// <summary>db..table or db.dbo.table</summary>
    public Node DbRef(string db, string table)
    {
        if (db.Equals("tempdb", StringComparison.OrdinalIgnoreCase)) return new Node('q', table);
        if (table.Equals("sysdatabases", StringComparison.OrdinalIgnoreCase) || table.Equals("sys.databases", StringComparison.OrdinalIgnoreCase))
        { RefreshSysDatabases(); return new Node('q', table.ToLowerInvariant()); }
        if (table.StartsWith("sys.", StringComparison.OrdinalIgnoreCase) && db.Equals(Db, StringComparison.OrdinalIgnoreCase)) return new Node('q', table.ToLowerInvariant());
        if (db.Equals(Db, StringComparison.OrdinalIgnoreCase)) return new Node('q', table);
        return new Node('w', Attach(db) + ".\"" + table.Replace("\"", "\"\"") + "\"");
    }

    // ---------------------------------------------------------------- protocol
    public void Run()
    {
        try
        {
            using var ns = client.GetStream();
            io = new TdsStream(ns);
            while (true)
            {
                var (type, status, data) = io.ReadMessage();
                w = new TdsWriter();
                try
                {
                    if ((status & 0x18) != 0 && type != 0x10 && type != 0x12) ResetConnection((status & 0x10) != 0);
                    switch (type)
                    {
                        case 0x12: PreLogin(); break;
                        case 0x10: if (!Login(data)) { io.Send(4, w.M.ToArray()); return; } break;
                        case 0x01: { var r = new TdsReader(data); r.AllHeaders(); Batch(Encoding.Unicode.GetString(data, r.P, data.Length - r.P), false); break; }
                        case 0x03: Rpc(data); break;
                        case 0x0E: Tm(data); break;
                        case 0x06: w.Done(0xFD, 0x20, 0, 0); break;
                        default: w.Error(4002, $"The incoming tabular data stream (TDS) protocol stream is incorrect (packet type {type}).", 16); w.Done(0xFD, 2, 0, 0); break;
                    }
                }
                catch (SqlError e) { w.Error(e.Number, e.Message, e.Class); w.Done(0xFD, 2, 0, 0); }
                if (Trace) Console.Error.WriteLine($"<- {type:X2} {Convert.ToHexString(data)}\n-> {Convert.ToHexString(w.M.ToArray())}");
                io.Send(4, w.M.ToArray());
                if (pendingPacketSize > 0) { io.PacketSize = pendingPacketSize; pendingPacketSize = 0; }
            }
        }
        catch (EndOfStreamException) { }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine($"session {Spid}: {e}"); }
        finally
        {
            try { if (TranCount > 0) Exec("ROLLBACK"); } catch { }
            Conn?.Dispose(); client.Dispose();
        }
    }

    void ResetConnection(bool keepTran)
    {
        if (TranCount > 0 && !keepTran) { try { Exec("ROLLBACK"); } catch { } TranCount = 0; }
        if (TranCount == 0) OpenDb(LoginDb);
        Vars.Clear(); noCount = fmtOnly = browse = false;
        w.Token(0xE3, x => { x.U8(18); x.U8(0); x.U8(0); });
    }

    void PreLogin()
    {
        // options: VERSION, ENCRYPTION (NOT_SUP), INSTOPT, THREADID, MARS
        var opts = new (byte id, byte[] data)[] {
            (0, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, Array.Empty<byte>()), (4, new byte[] { 0 }) };
        // The prelogin reply sets the encryption option to not supported, so no TLS handshake
        // follows and everything goes over the socket in the clear, unlike SQL Server, which
        // offers encrypted connections.
        var ms = new MemoryStream(); int off = opts.Length * 5 + 1;
        foreach (var (id, d) in opts) { ms.WriteByte(id); ms.WriteByte((byte)(off >> 8)); ms.WriteByte((byte)off); ms.WriteByte((byte)(d.Length >> 8)); ms.WriteByte((byte)d.Length); off += d.Length; }
        ms.WriteByte(0xFF);
        foreach (var (_, d) in opts) ms.Write(d);
        w.Raw(ms.ToArray());
    }

    bool Login(byte[] d)
    {
        var r = new TdsReader(d);
        int packetSize = BitConverter.ToInt32(d, 8);
        string Field(int at) { int off = BitConverter.ToUInt16(d, at), len = BitConverter.ToUInt16(d, at + 2); return Encoding.Unicode.GetString(d, off, len * 2); }
        string db = Field(68);
        if (db == "") db = "master";
        // Neither the user name nor the password in the login record is checked: whether the
        // requested database opens is the only thing that decides success, unlike SQL Server,
        // which authenticates every login.
        try { OpenDb(db); }
        catch (SqlError)
        {
            w.Error(4060, $"Cannot open database \"{db}\" requested by the login. The login failed.", 11);
            w.Error(18456, $"Login failed for user '{Field(40)}'.", 14);
            w.Done(0xFD, 2, 0, 0); return false;
        }
        LoginDb = Db;
        w.EnvChange(1, Db, "master");
        w.Error(5701, $"Changed database context to '{Db}'.", 0, true);
        w.EnvChangeBytes(7, TdsWriter.Collation, Array.Empty<byte>());
        w.EnvChange(2, "us_english", "");
        w.Token(0xAD, x => { x.U8(1); x.Raw(new byte[] { 0x74, 0, 0, 4 }); x.BVarChar("Microsoft SQL Server"); x.Raw(new byte[] { 15, 0, 0x07, 0xD0 }); });
        if (packetSize < 512 || packetSize > 32767) packetSize = 4096;
        w.EnvChange(4, packetSize.ToString(), "4096");
        w.Done(0xFD, 0, 0, 0);
        pendingPacketSize = packetSize;
        return true;
    }

    void Rpc(byte[] data)
    {
        var r = new TdsReader(data); r.AllHeaders();
        while (!r.End)
        {
            int nl = r.U16(); string name; int procId = 0;
            if (nl == 0xFFFF) { procId = r.U16(); name = procId == 10 ? "sp_executesql" : "#" + procId; }
            else name = r.UStr(nl);
            r.U16();
            var ps = new List<(string name, object val, string type)>();
            while (!r.End && r.B[r.P] != 0x80 && r.B[r.P] != 0xFF && r.B[r.P] != 0xFE)
            {
                var pn = r.BVarChar(); r.U8();
                var v = r.TypedValue(out var t);
                ps.Add((pn.ToLowerInvariant(), v, t));
            }
            if (!r.End) r.U8();
            inRpc = true;
            try
            {
                if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || name.EndsWith(".sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    rpcParams = new();
                    var decl = ps.Count > 1 ? ps[1].val as string ?? "" : "";
                    var declNames = Regex.Matches(decl, @"@\w+").Select(m => m.Value.ToLowerInvariant()).ToList();
                    for (int i = 2; i < ps.Count; i++)
                        rpcParams[ps[i].name != "" ? ps[i].name : (i - 2 < declNames.Count ? declNames[i - 2] : "@p" + i)] = ps[i].val;
                    Batch(ps.Count > 0 ? ps[0].val as string ?? "" : "", true);
                }
                else
                {
                    // Only sp_executesql is run, whether it is named or sent by id 10; every other
                    // procedure call, including SQL Server's system procedures, fails here with
                    // error 2812.
                    w.Error(2812, $"Could not find stored procedure '{name}'.", 16);
                    w.Done(0xFE, 2, 0xE0, 0);
                }
            }
            finally { inRpc = false; rpcParams = new(); }
        }
    }

    void Tm(byte[] data)
    {
        var r = new TdsReader(data); r.AllHeaders();
        int req = r.U16();
        switch (req)
        {
            case 5: r.U8(); Begin(r.End ? "" : r.BVarChar()); break;
            case 7: { r.BVarChar(); int fl = r.End ? 0 : r.U8(); Commit(true); if ((fl & 1) != 0) Begin(""); break; }
            case 8: { var n = r.BVarChar(); int fl = r.End ? 0 : r.U8(); Rollback(n); if ((fl & 1) != 0) Begin(""); break; }
            case 9: Save(r.BVarChar()); break;
            // Only begin, commit, rollback and save requests are handled; any other request, such
            // as enlisting in a distributed transaction, fails with error 8522, unlike SQL Server,
            // which can take part in distributed transactions.
            default: throw new SqlError(8522, "Distributed transactions are not supported.");
        }
        w.Done(0xFD, 0, 0, 0);
    }

    HashSet<string> savepoints = new(StringComparer.OrdinalIgnoreCase); string tranName = "";
    void Begin(string name)
    {
        if (TranCount++ > 0) return;
        Exec("BEGIN"); txId = Interlocked.Increment(ref txSeq); savepoints.Clear(); tranName = name ?? "";
        w.EnvChangeBytes(8, BitConverter.GetBytes(txId), Array.Empty<byte>());
    }
    void Commit(bool all = false)
    {
        if (TranCount == 0) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        if (all) TranCount = 1;
        if (--TranCount > 0) return;
        Exec("COMMIT");
        w.EnvChangeBytes(9, Array.Empty<byte>(), BitConverter.GetBytes(txId));
    }
    void Rollback(string name)
    {
        if (TranCount == 0) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        if (!string.IsNullOrEmpty(name) && savepoints.Contains(name) && !name.Equals(tranName, StringComparison.OrdinalIgnoreCase))
        { Exec($"ROLLBACK TO \"{name}\""); return; }
        Exec("ROLLBACK"); TranCount = 0;
        w.EnvChangeBytes(10, Array.Empty<byte>(), BitConverter.GetBytes(txId));
    }
    void Save(string name)
    {
        if (TranCount == 0) throw new SqlError(628, "Cannot issue SAVE TRANSACTION when there is no active transaction.");
        Exec($"SAVEPOINT \"{name}\""); savepoints.Add(name);
    }

    // ---------------------------------------------------------------- batches
    byte DoneTok => inRpc ? (byte)0xFF : (byte)0xFD;
    bool failed;

    void Batch(string text, bool rpc)
    {
        failed = false; declCache.Clear();
        if (Broker(text, rpc)) return;
        try
        {
            foreach (var part in rpc ? new List<string> { text } : Sql.SplitGo(text))
            {
                List<Stmt> stmts;
                try { stmts = new Sql.Parser(Sql.Tokenize(part)).ParseAll(); }
                catch (SqlError e) { Err(e); continue; }
                try { foreach (var st in stmts) Run(st); }
                catch (SqlError e) { Err(e); }
                catch (ReturnSignal) { }
            }
        }
        finally
        {
            if (rpc) { w.U8(0x79); w.I32(0); w.Done(0xFE, failed ? 2 : 0, 0xE0, 0); }
            else w.Done(0xFD, failed ? 2 : 0, 0, 0);
        }
    }

    string lastError;
    void Err(SqlError e)
    {
        failed = true; lastError = e.Message;
        w.Error(e.Number, e.Message, e.Class);
        w.Done(DoneTok, 0x03, 0, 0);
    }

    static readonly HashSet<int> StatementLevel = new() { 2627, 2601, 515, 547, 245, 8114, 241, 8152, 3701, 2714, 1913, 2705, 4902 };

    void Run(Stmt st)
    {
        switch (st)
        {
            case BlockStmt b: foreach (var x in b.Body) Run(x); break;
            case IfStmt i: if (Cond(i.Cond)) Run(i.Then); else if (i.Else != null) Run(i.Else); break;
            case WhileStmt wh:
                // A WHILE loop is stopped with error 50000 once its body has run more than 100000
                // times, a limit SQL Server does not have.
                for (int n = 0; Cond(wh.Cond); n++) { if (n > 100000) throw new SqlError(50000, "WHILE loop limit reached."); Run(wh.Body); }
                break;
            case TryStmt t:
                try { Run(t.Try); }
                catch (SqlError e) { Vars["@@error_message"] = e.Message; Run(t.Catch); }
                break;
            case SimpleStmt s:
                try { Simple(s.N); }
                catch (SqlError e) when (StatementLevel.Contains(e.Number)) { Err(e); }
                break;
        }
    }

    bool Cond(List<Node> cond)
    {
        var sql = new List<Node> { new Node('w', "SELECT"), new Node('w', "CASE"), new Node('w', "WHEN") };
        sql.AddRange(cond); sql.AddRange(Sql.Tokenize("THEN 1 ELSE 0 END"));
        var v = Scalar(sql);
        return v is long l && l == 1;
    }

    object Scalar(List<Node> selectTokens)
    {
        SplitAliases.Clear();
        var sql = Sql.Emit(new Rewriter(this).Rewrite(selectTokens));
        using var cmd = Cmd(sql);
        using var r = cmd.ExecuteReader();
        return r.Read() ? (r.IsDBNull(0) ? null : r.GetValue(0)) : null;
    }

    SqliteCommand Cmd(string sql)
    {
        var cmd = Conn.CreateCommand(); cmd.CommandText = sql;
        foreach (var kv in rpcParams) if (sql.Contains(kv.Key, StringComparison.Ordinal)) cmd.Parameters.AddWithValue(kv.Key, kv.Value ?? DBNull.Value);
        foreach (var kv in Vars) if (!kv.Key.StartsWith("@@") && !rpcParams.ContainsKey(kv.Key) && sql.Contains(kv.Key, StringComparison.Ordinal)) cmd.Parameters.AddWithValue(kv.Key, kv.Value ?? DBNull.Value);
        return cmd;
    }
}
