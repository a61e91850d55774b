// Stand-in for Microsoft SQL Server: runs one T-SQL statement (SET/DECLARE/USE/transactions,
// CREATE DATABASE/TABLE/FUNCTION ..., DML, SELECT) on SQLite and writes its results as TDS tokens.
using System.Data;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public partial class Session
{
    static bool W(List<Node> l, int i, string word) => i < l.Count && l[i].Is(word);

    void Simple(List<Node> t)
    {
        SplitAliases.Clear();
        // "(SELECT ...) ORDER BY ..." runs as a SELECT over the parenthesised query.
        if (t[0].K == 'g' && t[0].G.Count > 0 && t[0].G[0].Is("SELECT"))
        {
            var sel = new List<Node> { new Node('w', "SELECT"), new Node('p', "*"), new Node('w', "FROM"), t[0], new Node('w', "q_") };
            sel.AddRange(t.GetRange(1, t.Count - 1));
            t = sel;
        }
        string f = t[0].U;
        switch (f)
        {
            case "SET":
                if (t.Count > 1 && t[1].K == 'v')
                {
                    if (t.Count < 4 || !(t[2].IsP("=") || t[2].T.Length == 2 && t[2].T[1] == '=')) throw new SqlError(102, "Incorrect syntax near '" + t[1].T + "'.");
                    var expr = t.GetRange(3, t.Count - 3);
                    if (t[2].T != "=") { expr.Insert(0, new Node('p', t[2].T[..1])); expr.Insert(0, t[1]); }
                    var sel = new List<Node> { new Node('w', "SELECT") }; sel.AddRange(expr);
                    Vars[t[1].T] = Scalar(sel);
                    return;
                }
                if (t.Count > 2)
                {
                    bool on = t[^1].Is("ON");
                    switch (t[1].U)
                    {
                        case "NOCOUNT": noCount = on; break;
                        case "FMTONLY": fmtOnly = on; break;
                        case "NO_BROWSETABLE": browse = on; break;
                    }
                }
                return;
            case "DECLARE":
                foreach (var d in Sql.SplitTop(t.GetRange(1, t.Count - 1)))
                {
                    if (d.Count == 0 || d[0].K != 'v') throw new SqlError(102, "Incorrect syntax near 'DECLARE'.");
                    // A table variable is refused here with error 50000, while SQL Server declares
                    // it and lets the batch use it like a table.
                    if (d.Any(x => x.Is("TABLE"))) throw new SqlError(50000, "Table variables are not supported by this server.");
                    int eq = d.FindIndex(x => x.IsP("="));
                    Vars[d[0].T] = null;
                    if (eq > 0) { var sel = new List<Node> { new Node('w', "SELECT") }; sel.AddRange(d.GetRange(eq + 1, d.Count - eq - 1)); Vars[d[0].T] = Scalar(sel); }
                }
                return;
            case "USE":
                {
                    if (TranCount > 0) throw new SqlError(3906, "USE is not allowed inside a transaction in this server.");
                    string old = Db; OpenDb(t[1].T);
                    w.EnvChange(1, Db, old); w.Error(5701, $"Changed database context to '{Db}'.", 0, true);
                    return;
                }
            case "BEGIN":
                // BEGIN DISTRIBUTED TRANSACTION is refused here; SQL Server starts a transaction
                // coordinated across servers.
                if (W(t, 1, "DISTRIBUTED")) throw new SqlError(8522, "Distributed transactions are not supported.");
                Begin(t.Count > 2 ? t[2].T : ""); Done(0, 0, false); return;
            case "COMMIT": Commit(); Done(0, 0, false); return;
            case "ROLLBACK": Rollback(t.Count > 2 ? t[2].T : ""); Done(0, 0, false); return;
            case "SAVE": Save(t.Count > 2 ? t[2].T : ""); return;
            // PRINT sends nothing to the client here, while SQL Server sends its text as an
            // informational message.
            case "PRINT": return;
            case "RETURN": throw new ReturnSignal();
            case "RAISERROR":
                {
                    var args = Sql.SplitTop(t[1].K == 'g' ? t[1].G : t.GetRange(1, t.Count - 1));
                    var sel = new List<Node> { new Node('w', "SELECT") }; sel.AddRange(args[0]);
                    // The first argument is evaluated as a value and sent as the text. A numeric
                    // first argument is therefore not looked up as a message id, as SQL Server
                    // does. Substitution arguments are dropped, so %s and %d placeholders stay as
                    // written, where SQL Server fills them in.
                    var msg = Funcs.Str(Scalar(sel)) ?? "";
                    int sev = args.Count > 1 && int.TryParse(Sql.Emit(args[1]), out var sv) ? sv : 16;
                    if (sev <= 10) { w.Error(50000, msg, (byte)sev, true); return; }
                    // A severity above 16 is lowered to 16 here, while SQL Server reports the
                    // severity given.
                    throw new SqlError(50000, msg, (byte)Math.Min(sev, 16));
                }
            case "THROW":
                {
                    var args = Sql.SplitTop(t.GetRange(1, t.Count - 1));
                    // THROW without arguments raises error 50000 with the stored message text. SQL
                    // Server instead re-raises the caught error with its own number and severity.
                    if (args.Count < 2) throw new SqlError(50000, Vars.TryGetValue("@@error_message", out var m) ? m as string : "Error.");
                    var sel = new List<Node> { new Node('w', "SELECT") }; sel.AddRange(args[1]);
                    throw new SqlError(int.TryParse(Sql.Emit(args[0]), out var num) ? num : 50000, Funcs.Str(Scalar(sel)));
                }
            case "EXEC": case "EXECUTE":
                if (t.Count > 1 && t[1].K == 'g')
                {
                    var sel = new List<Node> { new Node('w', "SELECT") }; sel.AddRange(t[1].G);
                    var sql = Funcs.Str(Scalar(sel)) ?? "";
                    foreach (var st in new Sql.Parser(Sql.Tokenize(sql)).ParseAll()) Run(st);
                    return;
                }
                if (LinkedServerProc(t)) return;
                // Stored procedures other than the four linked-server ones give error 2812 here,
                // and that includes system ones such as sp_executesql; SQL Server runs them.
                throw new SqlError(2812, $"Could not find stored procedure '{(t.Count > 1 ? t[1].T : "")}'.");
            case "CREATE": case "ALTER": Create(t); return;
            case "DROP": Drop(t); return;
            case "TRUNCATE":
                // TRUNCATE TABLE runs as a DELETE, so identity values keep counting on from the
                // last one, whereas SQL Server's TRUNCATE resets the identity seed.
                Query(Sql.Emit(new Rewriter(this).Rewrite(new List<Node> { new Node('w', "DELETE"), new Node('w', "FROM"), t[2] })), 0xC4);
                return;
            case "SELECT": SelectStmt(t); return;
            case "INSERT": case "DELETE": case "UPDATE": Dml(t); return;
            case "WITH": Query(Sql.Emit(new Rewriter(this).Rewrite(t)), t.Any(x => x.Is("INSERT")) ? 0xC3 : t.Any(x => x.Is("UPDATE")) ? 0xC5 : t.Any(x => x.Is("DELETE")) ? 0xC4 : 0xC1); return;
            // MERGE is refused here; SQL Server runs it.
            case "MERGE": throw new SqlError(50000, "MERGE is not supported by this server.");
            default: throw new SqlError(102, $"Incorrect syntax near '{t[0].T}'.");
        }
    }

    /// <summary>
    /// EXEC [master.dbo.]sp_addlinkedserver / sp_dropserver / sp_addlinkedsrvlogin / sp_serveroption
    /// with @name=value arguments. A linked server is recorded in master's sysservers with its data
    /// source; four-part names through it reach the databases of this server (the data source is
    /// kept, not dialled). Logins and options need only the server to be there.
    /// </summary>
    bool LinkedServerProc(List<Node> t)
    {
        int a = 1;
        while (a + 1 < t.Count && t[a + 1].IsP(".")) a += 2;
        if (a >= t.Count || !t[a].IsName) return false;
        string proc = t[a].T.ToLowerInvariant();
        if (proc != "sp_addlinkedserver" && proc != "sp_dropserver" && proc != "sp_addlinkedsrvlogin" && proc != "sp_serveroption") return false;
        var args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        foreach (var arg in Sql.SplitTop(t.GetRange(a + 1, t.Count - a - 1)))
        {
            if (arg.Count < 3 || arg[0].K != 'v' || !arg[1].IsP("=")) throw new SqlError(102, $"Incorrect syntax near '{proc}'.");
            var sel = new List<Node> { new Node('w', "SELECT") }; sel.AddRange(arg.GetRange(2, arg.Count - 2));
            args[arg[0].T.TrimStart('@')] = Scalar(sel);
        }
        string server = Funcs.Str(args.GetValueOrDefault(proc == "sp_addlinkedsrvlogin" ? "rmtsrvname" : "server")) ?? "";
        bool exists = LinkedServerExists(server);
        if (proc == "sp_addlinkedserver")
        {
            if (exists) throw new SqlError(15028, $"The server '{server}' already exists.");
            Master(c =>
            {
                using var cmd = c.CreateCommand();
                cmd.CommandText = "INSERT INTO sysservers(srvname, datasource) VALUES ($n, $d)";
                cmd.Parameters.AddWithValue("$n", server); cmd.Parameters.AddWithValue("$d", Funcs.Str(args.GetValueOrDefault("datasrc")) ?? server);
                return cmd.ExecuteNonQuery();
            });
            return true;
        }
        if (!exists) throw new SqlError(15015, $"The server '{server}' does not exist. Use sp_helpserver to show available servers.");
        if (proc == "sp_dropserver")
            Master(c =>
            {
                using var cmd = c.CreateCommand();
                cmd.CommandText = "DELETE FROM sysservers WHERE srvname = $n"; cmd.Parameters.AddWithValue("$n", server);
                return cmd.ExecuteNonQuery();
            });
        return true;
    }

    public static bool LinkedServerExists(string server) => Master(c =>
    {
        using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT count(*) FROM sysservers WHERE srvname = $n"; cmd.Parameters.AddWithValue("$n", server);
        return (long)cmd.ExecuteScalar() > 0;
    });

    void SelectStmt(List<Node> t)
    {
        // SELECT @v = expr, ... [FROM ...]
        if (t.Count > 2 && t[1].K == 'v' && t[2].IsP("="))
        {
            int from = t.FindIndex(x => x.Is("FROM") || x.Is("WHERE") || x.Is("ORDER") || x.Is("GROUP"));
            var items = Sql.SplitTop(t.GetRange(1, (from < 0 ? t.Count : from) - 1));
            var names = new List<string>(); var exprs = new List<List<Node>>();
            foreach (var it in items)
            {
                if (it.Count < 3 || it[0].K != 'v' || !it[1].IsP("=")) throw new SqlError(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.");
                names.Add(it[0].T); exprs.Add(it.GetRange(2, it.Count - 2));
            }
            var sel = new List<Node> { t[0] }; sel.AddRange(Sql.Join(exprs)); if (from >= 0) sel.AddRange(t.GetRange(from, t.Count - from));
            SplitAliases.Clear();
            using var cmd = Cmd(Sql.Emit(new Rewriter(this).Rewrite(sel)));
            using var r = cmd.ExecuteReader();
            long n = 0;
            while (r.Read()) { n++; for (int i = 0; i < names.Count; i++) Vars[names[i]] = r.IsDBNull(i) ? null : r.GetValue(i); }
            LastRowCount = n;
            return;
        }
        // SELECT ... INTO t FROM ...
        int into = t.FindIndex(x => x.Is("INTO"));
        if (into > 0)
        {
            var name = t[into + 1];
            var rest = new List<Node>(t); rest.RemoveRange(into, 2);
            bool temp = name.T.StartsWith("#");
            var sql = $"CREATE {(temp ? "TEMP " : "")}TABLE {Sql.Emit(new List<Node> { new Node('q', name.T) })} AS " + Sql.Emit(new Rewriter(this).Rewrite(rest));
            using (var cmd = Cmd(sql)) cmd.ExecuteNonQuery();
            using (var c2 = Conn.CreateCommand()) { c2.CommandText = "SELECT changes()"; }
            Done(0xC1, CountRows(name.T), true);
            return;
        }
        Query(Sql.Emit(new Rewriter(this).Rewrite(t)), 0xC1);
    }

    long CountRows(string table)
    {
        using var cmd = Conn.CreateCommand(); cmd.CommandText = $"SELECT count(*) FROM \"{table.Replace("\"", "\"\"")}\"";
        return (long)cmd.ExecuteScalar();
    }

    void Dml(List<Node> t0)
    {
        var t = new List<Node>(t0);
        string f = t[0].U;
        if (f == "INSERT" && !W(t, 1, "INTO")) t.Insert(1, new Node('w', "INTO"));
        if (f == "DELETE" && !W(t, 1, "FROM")) t.Insert(1, new Node('w', "FROM"));
        // TOP in an INSERT, UPDATE or DELETE is refused here, though SQL Server accepts it.
        if (W(t, 1, "TOP") || W(t, 2, "TOP")) throw new SqlError(50000, "UPDATE/DELETE TOP is not supported by this server.");
        // OUTPUT INSERTED.x / DELETED.x -> RETURNING x
        int o = t.FindIndex(x => x.Is("OUTPUT"));
        List<Node> ret = null;
        if (o > 0)
        {
            int e = o + 1;
            while (e < t.Count && !(t[e].Is("VALUES") || t[e].Is("SELECT") || t[e].Is("WHERE") || t[e].Is("FROM") || t[e].Is("DEFAULT") || t[e].Is("INTO"))) e++;
            // OUTPUT ... INTO is refused here; SQL Server writes the output rows into the named
            // table.
            if (W(t, e, "INTO")) throw new SqlError(50000, "OUTPUT INTO is not supported by this server.");
            ret = new List<Node>();
            var items = t.GetRange(o + 1, e - o - 1);
            for (int i = 0; i < items.Count; i++)
            {
                // The INSERTED. and DELETED. prefixes are dropped and the list becomes a RETURNING
                // clause, which gives a row's values after the change. In an UPDATE, DELETED.x
                // therefore yields the new value, while SQL Server gives the old one.
                if ((items[i].Is("INSERTED") || items[i].Is("DELETED")) && i + 1 < items.Count && items[i + 1].IsP(".")) { i++; continue; }
                ret.Add(items[i]);
            }
            t.RemoveRange(o, e - o);
        }
        // UPDATE alias SET ... FROM table alias ... : not supported by SQLite in this form
        if (f == "UPDATE")
        {
            int set = t.FindIndex(x => x.Is("SET")), from = t.FindIndex(x => x.Is("FROM"));
            if (set == 2 && from > set && t[1].IsName)
            {
                // UPDATE X SET ... FROM ... -> when X is an alias defined in FROM, rename target to its table
                for (int i = from + 1; i + 1 < t.Count; i++)
                    if (t[i].IsName && (t[i + 1].Is(t[1].T) || (t[i + 1].Is("AS") && i + 2 < t.Count && t[i + 2].Is(t[1].T))) && !t[i].Is(t[1].T))
                        throw new SqlError(50000, "UPDATE with an aliased FROM target is not supported by this server.");
            }
        }
        var rw = new Rewriter(this).Rewrite(t);
        if (ret != null) { rw.Add(new Node('w', "RETURNING")); rw.AddRange(new Rewriter(this).Rewrite(ret, false)); }
        Query(Sql.Emit(rw), f == "INSERT" ? 0xC3 : f == "DELETE" ? 0xC4 : 0xC5);
    }

    void Done(int curCmd, long count, bool hasCount)
    {
        int st = 0x01 | (hasCount && !noCount ? 0x10 : 0);
        w.Done(DoneTok, st, curCmd, hasCount && !noCount ? count : 0);
    }

    // ---------------------------------------------------------------- DDL
    void Create(List<Node> t)
    {
        bool alter = t[0].Is("ALTER");
        int k = 1;
        if (W(t, 1, "OR") && W(t, 2, "ALTER")) { k = 3; alter = true; }
        var kind = t.Count > k ? t[k].U : "";
        if (kind == "UNIQUE" || kind == "CLUSTERED" || kind == "NONCLUSTERED") kind = "INDEX";
        switch (kind)
        {
            case "DATABASE":
                // ALTER DATABASE is accepted and ignored here, while SQL Server applies the
                // setting.
                if (alter) return; // ALTER DATABASE ... SET ...: nothing to do
                {
                    string name = t[k + 1].T;
                    if (DbPath(name) != null) throw new SqlError(1801, $"Database '{name}' already exists. Choose a different database name.");
                    CreateDbFile(name); Done(0, 0, false); return;
                }
            case "TABLE":
                if (alter) { AlterTable(t); return; }
                CreateTable(t); return;
            case "VIEW":
                {
                    int asI = t.FindIndex(x => x.Is("AS"));
                    var name = Name(t, k + 1, out _);
                    if (alter) Exec($"DROP VIEW IF EXISTS \"{name}\"");
                    var head = $"CREATE VIEW \"{name}\" ";
                    if (t[asI - 1].K == 'g') head += Sql.Emit(new List<Node> { t[asI - 1] }) + " ";
                    var body = new Rewriter(this).Rewrite(t.GetRange(asI + 1, t.Count - asI - 1));
                    Query(head + "AS " + Sql.Emit(body), 0); return;
                }
            case "INDEX":
                {
                    bool unique = t.Any(x => x.Is("UNIQUE"));
                    int ix = t.FindIndex(x => x.Is("INDEX")), on = t.FindIndex(x => x.Is("ON"));
                    var table = Name(t, on + 1, out int after);
                    var cols = t[after];
                    var sql = $"CREATE {(unique ? "UNIQUE " : "")}INDEX \"{table}_{t[ix + 1].T}\" ON \"{table}\" {Sql.Emit(new List<Node> { cols })}";
                    int wh = t.FindIndex(x => x.Is("WHERE"));
                    if (wh > 0) { int e = wh + 1; while (e < t.Count && !t[e].Is("WITH") && !t[e].Is("ON")) e++; sql += " " + Sql.Emit(new Rewriter(this).Rewrite(t.GetRange(wh, e - wh))); }
                    Query(sql, 0); return;
                }
            case "FUNCTION": CreateFunction(t, k + 1, alter); return;
            // CREATE or ALTER of a schema, statistics, login or user is accepted and creates
            // nothing here, while SQL Server creates the object.
            case "SCHEMA": case "STATISTICS": case "LOGIN": case "USER": return;
            // Other kinds, such as PROCEDURE, PROC and TRIGGER, are refused with error 50000; SQL
            // Server creates them.
            default: throw new SqlError(50000, $"CREATE/ALTER {kind} is not supported by this server.");
        }
    }

    /// <summary>Reads [db].[dbo].name / dbo.name / name starting at i; returns the last part.</summary>
    static string Name(List<Node> t, int i, out int after)
    {
        string n = t[i].T; i++;
        while (i + 1 < t.Count && t[i].IsP(".")) { i++; if (t[i].IsP(".")) continue; n = t[i].T; i++; }
        after = i; return n;
    }

    static readonly Regex TypeRx = new(@"^(n?varchar|n?char|n?text|varbinary|binary|image|xml|sysname|decimal|numeric|money|smallmoney)$", RegexOptions.IgnoreCase);

    /// <summary>Column definition: name type [constraints] → SQLite, keeping the T-SQL type name.</summary>
    List<Node> ColumnDef(List<Node> d, out bool identity, bool forAlter = false)
    {
        identity = d.Any(x => x.Is("IDENTITY"));
        var o = new List<Node> { new Node('q', d[0].T) };
        int i = 1;
        bool text = false;
        if (i < d.Count && d[i].IsName && !d[i].Is("AS"))
        {
            var ty = d[i].T.ToLowerInvariant(); i++;
            while (i < d.Count && d[i].IsP(".")) { i++; ty = d[i].T.ToLowerInvariant(); i++; }
            string args = "";
            if (i < d.Count && d[i].K == 'g') { args = Sql.Emit(d[i].G).Replace(" ", "").ToLowerInvariant().Replace("max", "-1"); i++; }
            text = Regex.IsMatch(ty, "char|text|xml|sysname");
            if (identity) o.Add(new Node('w', "INTEGER PRIMARY KEY AUTOINCREMENT"));
            else if (ty is "decimal" or "numeric" or "money" or "smallmoney") o.Add(new Node('w', ty + " real" + (args != "" ? "(" + args + ")" : "")));
            else o.Add(new Node('w', ty + (args != "" ? "(" + args + ")" : "")));
        }
        bool collate = false;
        for (; i < d.Count; i++)
        {
            var n = d[i];
            if (n.Is("IDENTITY")) { if (i + 1 < d.Count && d[i + 1].K == 'g') i++; continue; }
            if (n.Is("CLUSTERED") || n.Is("NONCLUSTERED") || n.Is("ROWGUIDCOL") || n.Is("SPARSE") || n.Is("FILESTREAM")) continue;
            if (n.Is("ON") && i + 1 < d.Count && (d[i + 1].Is("PRIMARY") || d[i + 1].K == 'q')) { i++; continue; }
            if (n.Is("WITH") && i + 1 < d.Count && d[i + 1].K == 'g') { i++; continue; }
            if (identity && (n.Is("PRIMARY") || n.Is("KEY") || n.Is("NOT") || n.Is("NULL") || n.Is("ASC") || n.Is("DESC"))) continue;
            // Any named collation becomes NOCASE, so a case-sensitive SQL Server collation
            // compares case-insensitively here.
            if (n.Is("COLLATE")) { o.Add(n); o.Add(new Node('w', "NOCASE")); i++; collate = true; continue; }
            if (n.Is("DEFAULT"))
            {
                o.Add(n);
                if (i + 2 < d.Count && d[i + 1].K == 'w' && d[i + 2].K == 'g') { o.Add(Node.Group(new List<Node> { d[i + 1], d[i + 2] })); i += 2; }
                else if (i + 1 < d.Count && d[i + 1].K != 'g' && !(d[i + 1].K == 'n' || d[i + 1].K == 's' || d[i + 1].Is("NULL"))) { o.Add(Node.Group(new List<Node> { d[i + 1] })); i++; }
                continue;
            }
            if (forAlter && (n.Is("PRIMARY") || n.Is("UNIQUE"))) continue;
            o.Add(n);
        }
        // NOCASE in SQLite folds only ASCII letters. Unlike a case-insensitive SQL Server
        // collation, letters such as Ç and ç or Ş and ş still compare as different.
        if (text && !collate) { o.Insert(2, new Node('w', "COLLATE NOCASE")); }
        return o;
    }

    static string FixDefaults(string sql) =>
        Regex.Replace(sql, @"\bgetdate\s*\(\s*\)", "strftime('%Y-%m-%d %H:%M:%f','now','localtime')", RegexOptions.IgnoreCase);

    void CreateTable(List<Node> t)
    {
        var name = Name(t, 2, out int after);
        if (after >= t.Count || t[after].K != 'g') throw new SqlError(102, $"Incorrect syntax near '{name}'.");
        var defs = Sql.SplitTop(t[after].G).Where(x => x.Count > 0).ToList();
        var cols = new List<List<Node>>(); string identCol = null;
        var cons = new List<List<Node>>();
        foreach (var d in defs)
        {
            int c0 = d[0].Is("CONSTRAINT") ? 2 : 0;
            if (c0 < d.Count && (d[c0].Is("PRIMARY") || d[c0].Is("UNIQUE") || d[c0].Is("FOREIGN") || d[c0].Is("CHECK") || d[c0].Is("INDEX")))
            { cons.Add(d); continue; }
            cols.Add(ColumnDef(d, out bool id));
            if (id) identCol = d[0].T;
        }
        var outCons = new List<List<Node>>();
        foreach (var d in cons)
        {
            var c = d.Where(x => !x.Is("CLUSTERED") && !x.Is("NONCLUSTERED")).ToList();
            int on = c.FindIndex(x => x.Is("ON")); if (on > 0 && !c.Any(x => x.Is("REFERENCES"))) c = c.Take(on).ToList();
            int wi = c.FindIndex(x => x.Is("WITH")); if (wi > 0) c.RemoveRange(wi, 2);
            int pk = c.FindIndex(x => x.Is("PRIMARY"));
            if (c.FindIndex(x => x.Is("INDEX")) >= 0) continue;
            if (pk >= 0 && identCol != null)
            {
                var g = c[pk + 2].G.Where(x => x.IsName).ToList();
                if (g.Count == 1 && g[0].T.Equals(identCol, StringComparison.OrdinalIgnoreCase)) continue;
                c[pk] = new Node('w', "UNIQUE"); c.RemoveAt(pk + 1);
            }
            outCons.Add(new Rewriter(this).Rewrite(c, false));
        }
        bool temp = name.StartsWith("#");
        var all = cols.Select(x => new Rewriter(this).Rewrite(x, false)).Concat(outCons).ToList();
        // db.dbo.table / db..table of another database: the table is made in that database
        string db = t.Count > 5 && t[3].IsP(".") && (t[4].IsP(".") || t[5].IsP(".")) ? t[2].T : null;
        string into = db != null && !temp && !db.Equals(Db, StringComparison.OrdinalIgnoreCase) ? Attach(db) + "." : "";
        var sql = $"CREATE {(temp ? "TEMP " : "")}TABLE {into}\"{name}\" (" + Sql.Emit(Sql.Join(all)) + ")";
        Query(FixDefaults(sql), 0);
    }

    void AlterTable(List<Node> t)
    {
        var name = Name(t, 2, out int i);
        if (W(t, i, "WITH")) i += 2; // WITH CHECK / NOCHECK
        // WITH CHECK or NOCHECK CONSTRAINT is accepted and ignored here, whereas SQL Server
        // enables or disables the constraint.
        if (W(t, i, "CHECK") || W(t, i, "NOCHECK")) { return; }
        if (W(t, i, "ALTER") || W(t, i, "DROP") && W(t, i + 1, "CONSTRAINT")) return; // type changes/constraints: nothing to do for SQLite
        if (W(t, i, "ADD"))
        {
            var defs = Sql.SplitTop(t.GetRange(i + 1, t.Count - i - 1));
            foreach (var d0 in defs)
            {
                var d = d0;
                if (d.Count == 0) continue;
                // Constraints and defaults added this way are skipped, so they are never enforced
                // here, unlike in SQL Server.
                if (d[0].Is("CONSTRAINT") || d[0].Is("PRIMARY") || d[0].Is("FOREIGN") || d[0].Is("UNIQUE") || d[0].Is("CHECK") || d[0].Is("DEFAULT")) continue;
                if (d[0].Is("COLUMN")) d = d.Skip(1).ToList();
                var cd = ColumnDef(d, out bool id, true);
                // Adding an IDENTITY column is refused here, while SQL Server adds it and numbers
                // the existing rows.
                if (id) throw new SqlError(50000, "Adding an IDENTITY column is not supported by this server.");
                var sql = FixDefaults($"ALTER TABLE \"{name}\" ADD COLUMN " + Sql.Emit(new Rewriter(this).Rewrite(cd, false)));
                // SQLite's ADD COLUMN takes only a constant default, so a getdate() or newid()
                // default is removed. The added column then has no default at all, whereas SQL
                // Server applies it to later inserts.
                if (sql.Contains("strftime(") || sql.Contains("newid")) sql = Regex.Replace(sql, @"DEFAULT \(.*\)", "");
                // With no default, NOT NULL is removed and the new column accepts NULL. SQL Server
                // keeps NOT NULL and refuses the ALTER when the table already has rows.
                if (Regex.IsMatch(sql, @"NOT NULL", RegexOptions.IgnoreCase) && !sql.Contains("DEFAULT", StringComparison.OrdinalIgnoreCase)) sql = Regex.Replace(sql, "NOT NULL", "", RegexOptions.IgnoreCase);
                try { Query(sql, 0, quiet: true); }
                catch (SqlError e) when (e.Message.Contains("duplicate column")) { throw new SqlError(2705, $"Column names in each table must be unique. Column name '{d[0].T}' in table '{name}' is specified more than once."); }
            }
            Done(0, 0, false); return;
        }
        if (W(t, i, "DROP"))
        {
            foreach (var d in Sql.SplitTop(t.GetRange(i + 1, t.Count - i - 1)))
            {
                var c = d.Where(x => !x.Is("COLUMN")).ToList();
                if (c.Count == 0) continue;
                Query($"ALTER TABLE \"{name}\" DROP COLUMN \"{c[^1].T}\"", 0, quiet: true);
            }
            Done(0, 0, false); return;
        }
        throw new SqlError(102, $"Incorrect syntax near '{name}'.");
    }

    void Drop(List<Node> t)
    {
        var kind = t.Count > 1 ? t[1].U : "";
        int i = 2; bool ifExists = false;
        if (W(t, 2, "IF") && W(t, 3, "EXISTS")) { ifExists = true; i = 4; }
        switch (kind)
        {
            case "DATABASE":
                {
                    var p = DbPath(t[i].T);
                    if (p == null) { if (ifExists) return; throw new SqlError(3701, $"Cannot drop the database '{t[i].T}', because it does not exist or you do not have permission."); }
                    if (p.Equals(Conn.DataSource)) throw new SqlError(3702, $"Cannot drop database \"{t[i].T}\" because it is currently in use.");
                    Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
                    File.Delete(p); File.Delete(p + "-wal"); File.Delete(p + "-shm");
                    return;
                }
            case "FUNCTION":
                {
                    var n = Name(t, i, out _);
                    if (!Functions.ContainsKey(n)) { if (ifExists) return; throw new SqlError(3701, $"Cannot drop the function '{n}', because it does not exist or you do not have permission."); }
                    using var cmd = Conn.CreateCommand(); cmd.CommandText = "DELETE FROM __functions WHERE name = $n COLLATE NOCASE";
                    cmd.Parameters.AddWithValue("$n", n); cmd.ExecuteNonQuery(); LoadFunctions(); return;
                }
            case "TABLE": case "VIEW":
                {
                    foreach (var part in Sql.SplitTop(t.GetRange(i, t.Count - i)))
                    {
                        var n = Name(part, 0, out _);
                        var sql = $"DROP {kind} {(ifExists ? "IF EXISTS " : "")}{(n.StartsWith("#") ? "temp." : "")}\"{n}\"";
                        try { Query(sql, 0, quiet: true); }
                        catch (SqlError) when (!ifExists) { throw new SqlError(3701, $"Cannot drop the {kind.ToLowerInvariant()} '{n}', because it does not exist or you do not have permission."); }
                    }
                    Done(0, 0, false); return;
                }
            case "INDEX":
                {
                    // DROP INDEX ix ON t / DROP INDEX t.ix
                    string ix, table;
                    int on = t.FindIndex(x => x.Is("ON"));
                    if (on > 0) { ix = t[i].T; table = Name(t, on + 1, out _); }
                    else { table = t[i].T; ix = t[i + 2].T; }
                    Query($"DROP INDEX {(ifExists ? "IF EXISTS " : "")}\"{table}_{ix}\"", 0); return;
                }
            // DROP PROCEDURE, TRIGGER or STATISTICS never drops anything here. With IF EXISTS it
            // does nothing; without it, error 3701 reports the object as missing, where SQL Server
            // would drop it.
            case "PROCEDURE": case "PROC": case "TRIGGER": case "STATISTICS": if (ifExists) return; break;
        }
        throw new SqlError(3701, $"Cannot drop the {kind.ToLowerInvariant()} '{(t.Count > i ? t[i].T : "")}', because it does not exist or you do not have permission.");
    }

    void CreateFunction(List<Node> t, int i, bool alter)
    {
        var name = Name(t, i, out i);
        if (!alter && Functions.ContainsKey(name)) throw new SqlError(2714, $"There is already an object named '{name}' in the database.");
        var fn = new UserFunc { Name = name };
        if (t[i].K != 'g') throw new SqlError(102, $"Incorrect syntax near '{name}'.");
        foreach (var p in Sql.SplitTop(t[i].G)) if (p.Count > 0) fn.Params.Add(p[0].T);
        i++;
        if (!W(t, i, "RETURNS")) throw new SqlError(102, "Incorrect syntax near 'RETURNS'.");
        i++;
        int asI = t.FindIndex(i, x => x.Is("AS"));
        if (t[i].K == 'v' && W(t, i + 1, "TABLE"))
        {
            // multi-statement table function: the project's split-string function
            var cols = Sql.SplitTop(t[i + 2].G);
            fn.TableCol = cols[0][0].T;
            if (!name.Contains("split", StringComparison.OrdinalIgnoreCase))
                throw new SqlError(50000, "Multi-statement table-valued functions other than a string split are not supported by this server.");
        }
        else if (W(t, i, "TABLE"))
        {
            var body = t.GetRange(asI + 1, t.Count - asI - 1);
            if (body.Count > 0 && body[0].Is("RETURN")) body.RemoveAt(0);
            if (body.Count == 1 && body[0].K == 'g') body = body[0].G;
            fn.Body = Sql.Emit(body);
            // an inline string split (the schema's SplitString) runs as the split above; its column is the last "AS name FROM"
            int f = body.FindLastIndex(x => x.Is("FROM"));
            if (name.Contains("split", StringComparison.OrdinalIgnoreCase) && f >= 2 && body[f - 2].Is("AS")) fn.TableCol = body[f - 1].T;
        }
        else
        {
            var body = t.GetRange(asI + 1, t.Count - asI - 1);
            var stmts = new Sql.Parser(body).ParseAll();
            var list = stmts.Count == 1 && stmts[0] is BlockStmt b ? b.Body : stmts;
            var vars = new Dictionary<string, List<Node>>();
            List<Node> Sub(List<Node> l) => l.SelectMany(n => n.K == 'v' && vars.ContainsKey(n.T) ? new List<Node> { Node.Group(Sql.Clone(vars[n.T])) }
                : new List<Node> { n.K == 'g' ? Node.Group(Sub(n.G)) : n }).ToList();
            List<Node> result = null;
            foreach (var st in list)
            {
                // Scalar function bodies may hold only DECLARE, SET, SELECT @v = and RETURN. SQL
                // Server also allows IF, WHILE and other statements, which are refused here.
                if (st is not SimpleStmt s) throw new SqlError(50000, "Only simple scalar functions (DECLARE/SET/SELECT/RETURN) are supported by this server.");
                var n = s.N;
                if (n[0].Is("DECLARE"))
                    foreach (var d in Sql.SplitTop(n.Skip(1).ToList()))
                    { int eq = d.FindIndex(x => x.IsP("=")); vars[d[0].T] = eq > 0 ? Sub(d.Skip(eq + 1).ToList()) : new List<Node> { new Node('w', "NULL") }; }
                else if (n[0].Is("SET") && n.Count > 3 && n[1].K == 'v') vars[n[1].T] = Sub(n.Skip(3).ToList());
                else if (n[0].Is("SELECT") && n.Count > 3 && n[1].K == 'v' && n[2].IsP("="))
                {
                    var q = new List<Node> { new Node('w', "SELECT") }; q.AddRange(n.Skip(3)); vars[n[1].T] = Sub(q);
                }
                else if (n[0].Is("RETURN")) { result = Sub(n.Skip(1).ToList()); break; }
                else throw new SqlError(50000, "Only simple scalar functions (DECLARE/SET/SELECT/RETURN) are supported by this server.");
            }
            if (result == null) throw new SqlError(455, "The last statement included within a function must be a return statement.");
            fn.Body = Sql.Emit(result);
        }
        Exec("CREATE TABLE IF NOT EXISTS __functions(name TEXT PRIMARY KEY COLLATE NOCASE, params TEXT, body TEXT, tablecol TEXT)");
        using var cmd = Conn.CreateCommand();
        cmd.CommandText = "INSERT OR REPLACE INTO __functions VALUES ($n, $p, $b, $t)";
        cmd.Parameters.AddWithValue("$n", name); cmd.Parameters.AddWithValue("$p", string.Join(",", fn.Params));
        cmd.Parameters.AddWithValue("$b", (object)fn.Body ?? DBNull.Value); cmd.Parameters.AddWithValue("$t", (object)fn.TableCol ?? DBNull.Value);
        cmd.ExecuteNonQuery();
        LoadFunctions();
        Done(0, 0, false);
    }

    // ---------------------------------------------------------------- running SQL and sending results
    public static SqlError Map(SqliteException e)
    {
        var m = e.Message; Match x;
        string msg = Regex.Replace(m, @"^SQLite Error \d+: '(.*)'\.?$", "$1", RegexOptions.Singleline);
        if ((x = Regex.Match(msg, @"no such table: (?:\w+\.)?(.+)$")).Success) return new SqlError(208, $"Invalid object name '{x.Groups[1].Value}'.");
        if ((x = Regex.Match(msg, @"no such column: (.+)$")).Success) return new SqlError(207, $"Invalid column name '{x.Groups[1].Value}'.");
        if ((x = Regex.Match(msg, @"UNIQUE constraint failed: (\w+)\.")).Success) return new SqlError(2627, $"Violation of PRIMARY KEY or UNIQUE KEY constraint. Cannot insert duplicate key in object 'dbo.{x.Groups[1].Value}'. ({msg})", 14);
        if ((x = Regex.Match(msg, @"NOT NULL constraint failed: (\w+)\.(\w+)")).Success) return new SqlError(515, $"Cannot insert the value NULL into column '{x.Groups[2].Value}', table 'dbo.{x.Groups[1].Value}'; column does not allow nulls. INSERT fails.");
        if ((x = Regex.Match(msg, @"(?:table|view|index) (.+) already exists")).Success) return new SqlError(2714, $"There is already an object named '{x.Groups[1].Value.Trim('"')}' in the database.");
        if ((x = Regex.Match(msg, @"duplicate column name: (.+)$")).Success) return new SqlError(2705, $"Column names in each table must be unique. Column name '{x.Groups[1].Value}' is specified more than once.");
        if ((x = Regex.Match(msg, @"no such function: (.+)$")).Success) return new SqlError(195, $"'{x.Groups[1].Value}' is not a recognized built-in function name.");
        if ((x = Regex.Match(msg, @"near ""(.*)"": syntax error")).Success) return new SqlError(102, $"Incorrect syntax near '{x.Groups[1].Value}'.", 15);
        if (msg.Contains("FOREIGN KEY constraint failed")) return new SqlError(547, "The statement conflicted with a FOREIGN KEY constraint.");
        if ((x = Regex.Match(msg, @"Must add values for the following parameters: (@\w+)")).Success) return new SqlError(137, $"Must declare the scalar variable \"{x.Groups[1].Value}\".", 15);
        if (msg.Contains("database is locked")) return new SqlError(1222, "Lock request time out period exceeded.");
        return new SqlError(50000, msg);
    }

    void Query(string sql, int curCmd, bool quiet = false)
    {
        if (fmtOnly && curCmd != 0xC1 && curCmd != 0) { Done(curCmd, 0, false); return; }
        try
        {
            using var cmd = Cmd(sql);
            using var r = cmd.ExecuteReader();
            if (r.FieldCount > 0)
            {
                var rows = new List<object[]>();
                while (r.Read()) { var v = new object[r.FieldCount]; r.GetValues(v); rows.Add(v); }
                var cols = Columns(r, rows);
                w.ColMetadata(cols, browse);
                if (browse) KeyInfo(cols);
                if (!fmtOnly) foreach (var row in rows) w.Row(cols, row);
                r.Close();
                LastRowCount = curCmd == 0xC1 ? rows.Count : Math.Max(r.RecordsAffected, 0);
                Done(curCmd == 0 ? 0xC1 : curCmd, LastRowCount, true);
                return;
            }
            r.Close();
            LastRowCount = Math.Max(r.RecordsAffected, 0);
            if (!quiet) Done(curCmd, LastRowCount, curCmd != 0);
        }
        catch (SqliteException e) { if (Trace) Console.Error.WriteLine("SQL: " + sql); throw Map(e); }
        catch (InvalidCastException e) { throw new SqlError(245, "Conversion failed: " + e.Message); }
        catch (FormatException e) { throw new SqlError(245, "Conversion failed: " + e.Message); }
        catch (OverflowException e) { throw new SqlError(8115, "Arithmetic overflow error: " + e.Message); }
    }

    void KeyInfo(List<Col> cols)
    {
        var tables = cols.Where(c => c.BaseTable != null).Select(c => c.BaseTable).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        w.Token(0xA4, x => { foreach (var tn in tables) { x.U8(1); x.UsVarChar(tn); } });
        w.Token(0xA5, x =>
        {
            for (int i = 0; i < cols.Count; i++)
            {
                var c = cols[i];
                int tn = c.BaseTable == null ? 0 : tables.FindIndex(y => y.Equals(c.BaseTable, StringComparison.OrdinalIgnoreCase)) + 1;
                bool diff = c.BaseColumn != null && c.BaseColumn != c.Name;
                x.U8(i + 1); x.U8(tn); x.U8((tn == 0 ? 0x04 : 0) | (c.Key ? 0x08 : 0) | (diff ? 0x20 : 0));
                if (diff) x.BVarChar(c.BaseColumn);
            }
        });
    }

    static readonly Regex DeclRx = new(@"^\s*([a-z_0-9]+)(?:\s+[a-z]+)*\s*(?:\(\s*(-?\d+)\s*(?:,\s*(\d+)\s*)?\))?", RegexOptions.IgnoreCase);

    List<Col> Columns(SqliteDataReader r, List<object[]> rows)
    {
        DataTable schema = null;
        try { schema = r.GetSchemaTable(); } catch { }
        var cols = new List<Col>();
        for (int i = 0; i < r.FieldCount; i++)
        {
            var c = new Col { Name = r.GetName(i) };
            string decl = null;
            if (schema != null)
            {
                var sr = schema.Rows[i];
                decl = sr["DataTypeName"] as string;
                var bt = sr["BaseTableName"] as string;
                if (!string.IsNullOrEmpty(bt))
                {
                    decl = DeclType(sr["BaseSchemaName"] as string, bt, sr["BaseColumnName"] as string) ?? decl;
                    c.BaseTable = bt; c.BaseColumn = sr["BaseColumnName"] as string;
                    c.Key = sr["IsKey"] is true; c.Identity = sr["IsAutoIncrement"] is true;
                    c.Nullable = !(sr["AllowDBNull"] is false) && !c.Identity;
                    // an outer join gives NULL in a NOT NULL column of its other table
                    if (rows.Any(x => x[i] == null || x[i] is DBNull)) c.Nullable = true;
                    if (c.Identity) c.Key = true;
                }
                else { c.Expression = true; decl = null; }
            }
            // An unaliased expression such as a+b keeps its text as the column name here, while
            // SQL Server sends an empty name for any unaliased expression. Only names with a
            // bracket, a space or a leading quote are blanked.
            if (c.Expression && (c.Name.Contains('(') || c.Name.Contains(' ') || c.Name.StartsWith("'"))) c.Name = "";
            TypeOf(c, decl, rows, i);
            cols.Add(c);
        }
        return cols;
    }

    readonly Dictionary<string, string> declCache = new(StringComparer.OrdinalIgnoreCase);
    string DeclType(string schema, string table, string col)
    {
        if (string.IsNullOrEmpty(schema)) schema = "main";
        var key = schema + "\u0001" + table + "\u0001" + col;
        if (declCache.TryGetValue(key, out var d)) return d;
        using var cmd = Conn.CreateCommand();
        cmd.CommandText = "SELECT type FROM pragma_table_info($t, $s) WHERE name = $c";
        cmd.Parameters.AddWithValue("$t", table); cmd.Parameters.AddWithValue("$s", schema); cmd.Parameters.AddWithValue("$c", col ?? "");
        d = cmd.ExecuteScalar() as string;
        if (declCache.Count > 2000) declCache.Clear();
        return declCache[key] = d;
    }

    static void TypeOf(Col c, string decl, List<object[]> rows, int i)
    {
        var m = decl == null ? null : DeclRx.Match(decl.ToLowerInvariant());
        if (m != null && m.Success)
        {
            string ty = m.Groups[1].Value; int a1 = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : -2, a2 = m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0;
            switch (ty)
            {
                case "int": case "integer": case "smallint": case "tinyint": c.Kind = 'i'; if (!Fits(rows, i)) c.Kind = 'I'; return;
                case "bigint": c.Kind = 'I'; return;
                case "bit": c.Kind = 'b'; return;
                case "decimal": case "numeric": c.Kind = 'd'; c.Prec = (byte)(a1 > 0 ? a1 : 18); c.Scale = (byte)a2; return;
                case "money": case "smallmoney": c.Kind = 'm'; return;
                case "float": case "real": case "double": c.Kind = 'f'; return;
                case "datetime": case "smalldatetime": case "datetime2": case "datetimeoffset": c.Kind = 't'; return;
                case "date": c.Kind = 'D'; return;
                case "uniqueidentifier": c.Kind = 'g'; return;
                case "varbinary": case "binary": case "image": case "blob": case "timestamp": case "rowversion": c.Kind = 'x'; c.Len = a1 > 0 ? a1 : a1 == -2 && ty != "image" && ty != "blob" ? 1 : -1; return;
                case "char": case "nchar": case "varchar": case "nvarchar": case "sysname": c.Kind = 's'; c.Len = a1 > 0 ? a1 : a1 == -2 ? (ty == "sysname" ? 128 : 1) : -1; return;
                // A time column is sent as a string here, where SQL Server sends the time type.
                case "text": case "ntext": case "xml": case "time": case "clob": c.Kind = 's'; c.Len = -1; return;
            }
        }
        // from the values
        bool anyL = false, anyD = false, anyS = false, anyB = false, allDt = true; int scale = 0, maxLen = 0;
        foreach (var row in rows)
        {
            switch (row[i])
            {
                case long: anyL = true; break;
                case double d:
                    anyD = true;
                    var dec = (decimal)d; int sc = (decimal.GetBits(dec)[3] >> 16) & 0xFF; scale = Math.Max(scale, Math.Min(sc, 10)); break;
                case string s: anyS = true; maxLen = Math.Max(maxLen, s.Length); if (allDt && !Funcs.LooksDt(s)) allDt = false; break;
                case byte[] b: anyB = true; maxLen = Math.Max(maxLen, b.Length); break;
            }
        }
        if (anyS || (anyB && (anyL || anyD)))
        {
            if (allDt && !anyL && !anyD && !anyB) { c.Kind = 't'; return; }
            c.Kind = 's'; c.Len = maxLen <= 4000 ? 4000 : -1; return;
        }
        if (anyB) { c.Kind = 'x'; c.Len = maxLen <= 8000 ? 8000 : -1; return; }
        if (anyD) { c.Kind = 'd'; c.Prec = 38; c.Scale = (byte)scale; return; }
        c.Kind = Fits(rows, i) ? 'i' : 'I';
    }

    static bool Fits(List<object[]> rows, int i) => rows.All(r => r[i] is not long l || (l >= int.MinValue && l <= int.MaxValue));
}
