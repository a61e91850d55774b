// Stand-in for Microsoft SQL Server: T-SQL tokenizer, statement splitter (IF/ELSE, BEGIN..END,
// TRY/CATCH) and the rewriting of the T-SQL forms the project uses into SQLite SQL.
using System.Text;

namespace SqlServerStandIn;

/// <summary>K: w=word, q=quoted identifier, s=string, n=number, v=variable, p=punctuation, g=group (parens).</summary>
public class Node
{
    public char K; public string T; public List<Node> G;
    public Node(char k, string t) { K = k; T = t; }
    public static Node Group(List<Node> g) => new Node('g', "(") { G = g };
    public bool Is(string w) => (K == 'w') && string.Equals(T, w, StringComparison.OrdinalIgnoreCase);
    public bool IsP(string p) => K == 'p' && T == p;
    public string U => T.ToUpperInvariant();
    public bool IsName => K == 'w' || K == 'q';
    public override string ToString() => Sql.Emit(new List<Node> { this });
}

public abstract class Stmt { }
public class SimpleStmt : Stmt { public List<Node> N; }
public class IfStmt : Stmt { public List<Node> Cond; public Stmt Then, Else; }
public class WhileStmt : Stmt { public List<Node> Cond; public Stmt Body; }
public class BlockStmt : Stmt { public List<Stmt> Body = new(); }
public class TryStmt : Stmt { public BlockStmt Try, Catch; }

public static class Sql
{
    public static List<string> SplitGo(string text)
    {
        var res = new List<string>(); var sb = new StringBuilder();
        foreach (var line in text.Split('\n'))
        {
            // A line reading GO followed by a repeat count, such as GO 2, is kept as statement
            // text here, while sqlcmd and SQL Server Management Studio run the preceding batch
            // that many times.
            if (line.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase)) { res.Add(sb.ToString()); sb.Clear(); }
            else sb.Append(line).Append('\n');
        }
        res.Add(sb.ToString());
        return res.Where(s => s.Trim().Length > 0).ToList();
    }

    public static List<Node> Tokenize(string s)
    {
        var root = new List<Node>(); var stack = new Stack<List<Node>>(); var cur = root; int i = 0;
        while (i < s.Length)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < s.Length && s[i + 1] == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < s.Length && s[i + 1] == '*')
            {
                int depth = 0;
                do
                {
                    if (i + 1 < s.Length && s[i] == '/' && s[i + 1] == '*') { depth++; i += 2; }
                    else if (i + 1 < s.Length && s[i] == '*' && s[i + 1] == '/') { depth--; i += 2; }
                    else i++;
                } while (depth > 0 && i < s.Length);
                continue;
            }
            if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < s.Length && s[i + 1] == '\''))
            {
                if (c != '\'') i++;
                var sb = new StringBuilder(); i++;
                while (true)
                {
                    if (i >= s.Length) throw new SqlError(105, "Unclosed quotation mark after the character string '" + sb + "'.");
                    if (s[i] == '\'') { if (i + 1 < s.Length && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; }
                    sb.Append(s[i++]);
                }
                cur.Add(new Node('s', sb.ToString())); continue;
            }
            if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"'; var sb = new StringBuilder(); i++;
                while (true)
                {
                    if (i >= s.Length) throw new SqlError(105, "Unclosed quotation mark after the character string '" + sb + "'.");
                    if (s[i] == close) { if (i + 1 < s.Length && s[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; }
                    sb.Append(s[i++]);
                }
                cur.Add(new Node('q', sb.ToString())); continue;
            }
            if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
            {
                int st = i;
                if (c == '0' && i + 1 < s.Length && (s[i + 1] == 'x' || s[i + 1] == 'X'))
                {
                    i += 2; while (i < s.Length && Uri.IsHexDigit(s[i])) i++;
                    cur.Add(new Node('n', "X'" + s.Substring(st + 2, i - st - 2) + "'")); continue;
                }
                while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < s.Length && (s[i] == 'e' || s[i] == 'E') && i + 1 < s.Length && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+'))
                { i += 2; while (i < s.Length && char.IsDigit(s[i])) i++; }
                cur.Add(new Node('n', s[st..i])); continue;
            }
            if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
            {
                int st = i; i++;
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                var w = s[st..i];
                if (c == '@') cur.Add(new Node('v', w.ToLowerInvariant()));
                else if (c == '#') cur.Add(new Node('q', w));
                else cur.Add(new Node('w', w));
                continue;
            }
            if (c == '(') { stack.Push(cur); var g = new List<Node>(); cur.Add(Node.Group(g)); cur = g; i++; continue; }
            if (c == ')')
            {
                if (stack.Count == 0) throw new SqlError(102, "Incorrect syntax near ')'.");
                cur = stack.Pop(); i++; continue;
            }
            string[] ops = { "<>", "!=", ">=", "<=", "!<", "!>", "||", "+=", "-=", "*=", "/=" };
            var op = ops.FirstOrDefault(o => string.CompareOrdinal(s, i, o, 0, 2) == 0);
            if (op != null) { cur.Add(new Node('p', op == "!=" ? "<>" : op)); i += 2; continue; }
            cur.Add(new Node('p', c.ToString())); i++;
        }
        if (stack.Count > 0) throw new SqlError(102, "Incorrect syntax near '('.");
        return root;
    }

    public static string Emit(List<Node> l)
    {
        var sb = new StringBuilder();
        foreach (var n in l)
        {
            if (sb.Length > 0) sb.Append(' ');
            switch (n.K)
            {
                case 'q': sb.Append('"').Append(n.T.Replace("\"", "\"\"")).Append('"'); break;
                case 's': sb.Append('\'').Append(n.T.Replace("'", "''")).Append('\''); break;
                case 'g': sb.Append('(').Append(Emit(n.G)).Append(')'); break;
                default: sb.Append(n.T); break;
            }
        }
        return sb.ToString();
    }

    // ---------------- statement splitting ----------------
    static readonly HashSet<string> StartKw = new(StringComparer.OrdinalIgnoreCase)
    { "SELECT","INSERT","UPDATE","DELETE","CREATE","ALTER","DROP","DECLARE","SET","IF","BEGIN","EXEC","EXECUTE","PRINT",
      "RETURN","RAISERROR","TRUNCATE","WITH","USE","COMMIT","ROLLBACK","WHILE","THROW","BREAK","CONTINUE","SAVE","MERGE" };

    public class Parser
    {
        readonly List<Node> t; int p;
        public Parser(List<Node> toks) { t = toks; }
        Node Cur => p < t.Count ? t[p] : null;
        Node Peek(int k) => p + k < t.Count ? t[p + k] : null;

        public List<Stmt> ParseAll()
        {
            var l = new List<Stmt>();
            while (true) { while (Cur != null && Cur.IsP(";")) p++; if (Cur == null) break; l.Add(ParseStmt()); }
            return l;
        }

        Stmt ParseStmt()
        {
            while (Cur != null && Cur.IsP(";")) p++;
            var c = Cur;
            if (c == null) throw new SqlError(102, "Incorrect syntax near the end of the batch.");
            if (c.Is("IF"))
            {
                p++; var cond = Until();
                var st = new IfStmt { Cond = cond, Then = ParseStmt() };
                int save = p; while (Cur != null && Cur.IsP(";")) p++;
                if (Cur != null && Cur.Is("ELSE")) { p++; st.Else = ParseStmt(); } else p = save;
                return st;
            }
            if (c.Is("WHILE")) { p++; var cond = Until(); return new WhileStmt { Cond = cond, Body = ParseStmt() }; }
            if (c.Is("BEGIN") && !(Peek(1) != null && (Peek(1).Is("TRAN") || Peek(1).Is("TRANSACTION") || Peek(1).Is("DISTRIBUTED"))))
            {
                if (Peek(1) != null && Peek(1).Is("TRY"))
                {
                    p += 2; var tb = Block("TRY");
                    if (!(Cur != null && Cur.Is("BEGIN") && Peek(1) != null && Peek(1).Is("CATCH"))) throw new SqlError(102, "Incorrect syntax: BEGIN CATCH expected.");
                    p += 2; var cb = Block("CATCH");
                    return new TryStmt { Try = tb, Catch = cb };
                }
                p++; return Block(null);
            }
            return new SimpleStmt { N = Simple() };
        }

        BlockStmt Block(string kind)
        {
            var b = new BlockStmt();
            while (true)
            {
                while (Cur != null && Cur.IsP(";")) p++;
                if (Cur == null) throw new SqlError(102, "Incorrect syntax near the end of the batch: END expected.");
                if (Cur.Is("END")) { p++; if (kind != null && Cur != null && Cur.Is(kind)) p++; return b; }
                b.Body.Add(ParseStmt());
            }
        }

        List<Node> Until()
        {
            var l = new List<Node>();
            while (Cur != null && !(Cur.K == 'w' && StartKw.Contains(Cur.T))) l.Add(t[p++]);
            return l;
        }

        List<Node> Simple()
        {
            var l = new List<Node> { t[p++] };
            string f = l[0].U; string f2 = Cur?.U ?? "";
            if ((f == "CREATE" || f == "ALTER") && (f2 == "FUNCTION" || f2 == "PROCEDURE" || f2 == "PROC" || f2 == "TRIGGER"
                || (f2 == "OR" && Peek(1) != null && Peek(1).Is("ALTER"))))
            { while (Cur != null) l.Add(t[p++]); return l; }
            int caseDepth = 0; bool sawSet = false, sawSelect = f == "SELECT", sawValues = false;
            while (Cur != null)
            {
                var c = Cur; var prev = l[^1];
                if (c.IsP(";")) break;
                if (c.K == 'w')
                {
                    string u = c.U;
                    if (u == "CASE") caseDepth++;
                    else if (u == "END") { if (caseDepth == 0) break; caseDepth--; }
                    else if (u == "ELSE" && caseDepth == 0) break;
                    else if (u == "VALUES") sawValues = true;
                    else if (StartKw.Contains(u) && !Continues(u, f, prev, ref sawSet, ref sawSelect, sawValues)) break;
                    else if ((u == "INSERT" || u == "UPDATE") && f == "WITH") { f = u; sawSelect = false; } // WITH ... INSERT INTO t (..) SELECT: the SELECT is the insert's; WITH ... UPDATE t SET
                }
                l.Add(t[p++]);
            }
            return l;
        }

        bool Continues(string u, string f, Node prev, ref bool sawSet, ref bool sawSelect, bool sawValues)
        {
            if (prev.Is("ON") || prev.Is("DELETE") || prev.Is("UPDATE")) return true;
            switch (u)
            {
                case "SELECT":
                    if (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT") || prev.Is("AS")) { sawSelect = true; return true; }
                    if ((f == "INSERT" && !sawSelect && !sawValues) || (f == "WITH" && !sawSelect)) { sawSelect = true; return true; }
                    return false;
                case "SET":
                    if (f == "UPDATE" && !sawSet) { sawSet = true; return true; }
                    return f == "ALTER";
                case "INSERT": case "UPDATE": case "DELETE": case "MERGE":
                    if (f == "WITH" && !sawSelect) { sawSelect = true; return true; }
                    return false;
                case "WITH": return Cur != null && (Peek(1)?.K == 'g' || Peek(1)?.Is("TIES") == true || Peek(1)?.Is("CHECK") == true || Peek(1)?.Is("NOCHECK") == true);
                case "DROP": return f == "ALTER";
                case "IF": return f == "DROP" && Peek(1)?.Is("EXISTS") == true;
                case "EXEC": case "EXECUTE": return f == "INSERT" && !sawSelect && !sawValues;
                default: return false;
            }
        }
    }

    public static List<List<Node>> SplitTop(List<Node> l, string sep = ",")
    {
        var res = new List<List<Node>> { new() };
        foreach (var n in l) { if (n.IsP(sep)) res.Add(new()); else res[^1].Add(n); }
        return res;
    }

    public static List<Node> Join(List<List<Node>> parts)
    {
        var r = new List<Node>();
        for (int i = 0; i < parts.Count; i++) { if (i > 0) r.Add(new Node('p', ",")); r.AddRange(parts[i]); }
        return r;
    }

    public static List<Node> Clone(List<Node> l) =>
        l.Select(n => n.K == 'g' ? Node.Group(Clone(n.G)) : new Node(n.K, n.T)).ToList();
}

/// <summary>Rewrites one T-SQL statement (token tree) into SQLite SQL.</summary>
public class Rewriter
{
    readonly Session s;
    public Rewriter(Session s) { this.s = s; }

    static readonly HashSet<string> Hints = new(StringComparer.OrdinalIgnoreCase)
    { "NOLOCK","ROWLOCK","UPDLOCK","HOLDLOCK","READPAST","READUNCOMMITTED","READCOMMITTED","TABLOCK","TABLOCKX","PAGLOCK","XLOCK","NOWAIT","SERIALIZABLE","REPEATABLEREAD","INDEX","FORCESEEK" };

    public static readonly Dictionary<string, string> Rename = new(StringComparer.OrdinalIgnoreCase)
    {
        ["ISNULL"] = "ifnull", ["SUBSTRING"] = "substr", ["LEFT"] = "tleft", ["RIGHT"] = "tright", ["LEN"] = "tlen",
        ["SCOPE_IDENTITY"] = "last_insert_rowid", ["COUNT_BIG"] = "count", ["CEILING"] = "tceiling", ["FLOOR"] = "tfloor",
        ["UPPER"] = "tupper", ["LOWER"] = "tlower", ["GETUTCDATE"] = "getutcdate", ["SYSDATETIME"] = "getdate", ["CURRENT_TIMESTAMP"] = "getdate",
        ["LTRIM"] = "ltrim", ["RTRIM"] = "rtrim", ["SPACE"] = "tspace", ["REPLICATE"] = "treplicate", ["STR"] = "tstr",
        ["ISNUMERIC"] = "isnumeric", ["POWER"] = "tpower", ["SQUARE"] = "tsquare", ["SQRT"] = "tsqrt", ["STUFF"] = "tstuff", ["REVERSE"] = "treverse",
        ["EOMONTH"] = "teomonth", ["ISDATE"] = "tisdate", ["QUOTENAME"] = "tquotename",
    };

    public List<Node> Rewrite(List<Node> l, bool top = true)
    {
        l = Apply(l);
        // 1. names, hints, function expansion at this level
        var r = new List<Node>();
        for (int i = 0; i < l.Count; i++)
        {
            var n = l[i]; Node nx = i + 1 < l.Count ? l[i + 1] : null, nx2 = i + 2 < l.Count ? l[i + 2] : null;
            // WITH (NOLOCK) table hints
            if (n.Is("WITH") && nx?.K == 'g' && nx.G.Count > 0 && nx.G[0].K == 'w' && Hints.Contains(nx.G[0].T)) { i++; continue; }
            // Table hints are dropped, whether written as WITH (...) or as a bare group after a
            // table name as here, so the locks SQL Server would take for them are not taken and
            // the statement runs under SQLite's own locking.
            if (n.K == 'g' && n.G.Count == 1 && n.G[0].K == 'w' && Hints.Contains(n.G[0].T) && r.Count > 0 && r[^1].IsName) continue;
            // multi-part names
            if (n.IsName && nx != null && nx.IsP("."))
            {
                // server.db.dbo.t through a linked server (sp_addlinkedserver): the database on this server
                if (nx2 != null && nx2.IsName && i + 6 < l.Count && l[i + 3].IsP(".") && l[i + 4].Is("dbo") && l[i + 5].IsP(".") && l[i + 6].IsName)
                {
                    // A four-part name through a linked server reads the named database on this
                    // same server, whereas SQL Server sends the query to the remote server.
                    if (!Session.LinkedServerExists(n.T)) throw new SqlError(7202, $"Could not find server '{n.T}' in sys.servers. Verify that the correct server name was specified. If necessary, execute the stored procedure sp_addlinkedserver to add the server to sys.servers.");
                    r.Add(s.DbRef(nx2.T, l[i + 6].T)); i += 6; continue;
                }
                // db..t / db.dbo.t / dbo.t / sys.x / INFORMATION_SCHEMA.x
                if (nx2 != null && nx2.IsP(".") && i + 3 < l.Count && l[i + 3].IsName)
                { r.Add(s.DbRef(n.T, l[i + 3].T)); i += 3; continue; }
                if (nx2 != null && nx2.IsName && i + 3 < l.Count && l[i + 3].IsP(".") && i + 4 < l.Count && l[i + 4].IsName
                    && (nx2.T.Equals("dbo", StringComparison.OrdinalIgnoreCase) || nx2.T.Equals("sys", StringComparison.OrdinalIgnoreCase))
                    && !(i + 5 < l.Count && l[i + 5].IsP(".")))
                { r.Add(s.DbRef(n.T, (nx2.T.Equals("sys", StringComparison.OrdinalIgnoreCase) ? "sys." : "") + l[i + 4].T)); i += 4; continue; }
                if (n.T.Equals("dbo", StringComparison.OrdinalIgnoreCase) && nx2 != null && nx2.IsName) { i++; continue; }
                if ((n.T.Equals("sys", StringComparison.OrdinalIgnoreCase) || n.T.Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase)) && nx2 != null && nx2.IsName)
                {
                    if (nx2.T.Equals("databases", StringComparison.OrdinalIgnoreCase)) s.RefreshSysDatabases();
                    r.Add(new Node('q', n.T.ToLowerInvariant() + "." + nx2.T.ToLowerInvariant())); i += 2; continue;
                }
            }
            if (n.IsP(".") && r.Count > 0 && r[^1].IsP(".")) { continue; }
            if (n.K == 'w' && n.T.Equals("sysdatabases", StringComparison.OrdinalIgnoreCase)) { s.RefreshSysDatabases(); r.Add(new Node('q', "sysdatabases")); continue; }
            // user functions: name(args)
            if (n.IsName && nx?.K == 'g' && s.Functions.TryGetValue(n.T, out var fn) && !(r.Count > 0 && r[^1].IsP(".")))
            {
                var args = Sql.SplitTop(nx.G);
                i++;
                if (fn.TableCol != null)
                {
                    // table-valued split: json_each over the string, column renamed by alias references
                    int di = args.Count > 1 && args[0].Count == 1 && args[0][0].K == 's' ? 0 : 1;
                    var str = args[1 - di]; var del = args.Count > 1 ? args[di] : new List<Node> { new Node('s', ",") };
                    var call = new List<Node> { new Node('w', "json_each"), Node.Group(new List<Node> { new Node('w', "tsplitjson"),
                        Node.Group(Sql.Join(new List<List<Node>> { str, del })) }) };
                    if (r.Count >= 2 && r[^1].Is("APPLY") && (r[^2].Is("CROSS") || r[^2].Is("OUTER")))
                    { bool outer = r[^2].Is("OUTER"); r.RemoveRange(r.Count - 2, 2); r.Add(new Node('w', outer ? "LEFT JOIN" : "JOIN")); }
                    r.AddRange(call);
                    int j = i + 1; if (j < l.Count && l[j].Is("AS")) j++;
                    if (j < l.Count && l[j].IsName) s.SplitAliases[l[j].T] = fn.TableCol;
                    continue;
                }
                var body = Sql.Tokenize(fn.Body);
                body = Subst(body, fn.Params, args);
                r.Add(Node.Group(body)); continue;
            }
            r.Add(n);
        }
        // alias.col references of split functions
        if (s.SplitAliases.Count > 0)
            for (int i = 0; i + 2 < r.Count; i++)
                if (r[i].IsName && r[i + 1].IsP(".") && r[i + 2].IsName && s.SplitAliases.TryGetValue(r[i].T, out var col)
                    && r[i + 2].T.Equals(col, StringComparison.OrdinalIgnoreCase))
                    r[i + 2] = new Node('w', "value");

        // 2. recurse into groups (function args, subqueries)
        for (int i = 0; i < r.Count; i++)
            if (r[i].K == 'g') r[i] = Node.Group(Rewrite(r[i].G, false));

        // CASE ... THEN <int> ELSE SUM(..)/AVG(..): SQL Server types the CASE as the aggregate, so the
        // literal is given as a decimal
        for (int i = 0; i + 3 < r.Count; i++)
            if (r[i].Is("THEN") && r[i + 1].K == 'n' && !r[i + 1].T.Contains('.') && r[i + 2].Is("ELSE") && (r[i + 3].Is("SUM") || r[i + 3].Is("AVG")))
                r[i + 1] = new Node('n', r[i + 1].T + ".0");

        // 3. functions, variables
        var o = new List<Node>();
        for (int i = 0; i < r.Count; i++)
        {
            var n = r[i]; Node nx = i + 1 < r.Count ? r[i + 1] : null;
            if (n.K == 'v' && n.T.StartsWith("@@"))
            {
                switch (n.T)
                {
                    case "@@identity": o.Add(new Node('w', "last_insert_rowid")); o.Add(Node.Group(new())); break;
                    case "@@rowcount": o.Add(new Node('n', s.LastRowCount.ToString())); break;
                    case "@@trancount": o.Add(new Node('n', s.TranCount.ToString())); break;
                    case "@@spid": o.Add(new Node('n', s.Spid.ToString())); break;
                    // @@ERROR is always 0 in this stub, unlike SQL Server, which gives the number
                    // of the error raised by the last statement.
                    case "@@error": o.Add(new Node('n', "0")); break;
                    case "@@version": o.Add(new Node('s', "Microsoft SQL Server 2019 (SQLite stand-in)")); break;
                    case "@@servername": o.Add(new Node('s', "SQLSTANDIN")); break;
                    // Any other @@ function, such as @@FETCH_STATUS or @@LANGUAGE, is refused with
                    // error 137 here, while SQL Server returns a value for them.
                    default: throw new SqlError(137, $"Must declare the scalar variable \"{n.T}\".");
                }
                continue;
            }
            if (n.K == 'w' && nx?.K == 'g' && !(o.Count > 0 && o[^1].IsP(".")))
            {
                string u = n.U; var args = Sql.SplitTop(nx.G);
                // ISNULL(SUM(x), 0) has the type of the SUM (decimal for the money columns it is used on),
                // also when there are no rows: the 0 is given as a real so an empty sum is not an int
                if (u == "ISNULL" && args.Count == 2 && args[0].Count == 2 && args[0][0].Is("SUM") && args[1].Count == 1 && args[1][0].K == 'n' && args[1][0].T == "0")
                    args[1][0].T = "0.0";
                // ISNULL(x, '0') = 1: SQL Server turns the text into a number to compare it; SQLite finds text and number unequal
                if (u == "ISNULL" && i + 3 < r.Count && r[i + 2].IsP("=") && r[i + 3].K == 'n')
                { o.Add(new Node('w', "CAST")); o.Add(Node.Group(new List<Node> { new Node('w', "ifnull"), nx, new Node('w', "AS"), new Node('w', "NUMERIC") })); i++; continue; }
                if (Rename.TryGetValue(u, out var nn)) { o.Add(new Node('w', nn)); o.Add(nx); i++; continue; }
                if (u == "DATEADD" || u == "DATEDIFF" || u == "DATEPART" || u == "DATENAME")
                {
                    if (args[0].Count == 1 && args[0][0].K == 'w') args[0][0] = new Node('s', args[0][0].T.ToLowerInvariant());
                    o.Add(new Node('w', "t" + u.ToLowerInvariant())); o.Add(Node.Group(Sql.Join(args))); i++; continue;
                }
                if (u == "CONVERT" || u == "TRY_CONVERT")
                {
                    var typ = new Node('s', Sql.Emit(args[0]).Replace(" ", "").ToLowerInvariant()); args[0] = new List<Node> { typ };
                    // CONVERT(varchar, d, 23) = @datetime: SQL Server compares as dates, so the
                    // parameter is given the same style
                    if (args.Count == 3 && Sql.Emit(args[2]).Trim() == "23" && i + 3 < r.Count && r[i + 2].IsP("=") && r[i + 3].K == 'v')
                        r[i + 3] = Node.Group(new List<Node> { new Node('w', "tconvert"), Node.Group(new List<Node> { typ, new Node('p', ","), r[i + 3], new Node('p', ","), new Node('n', "23") }) });
                    o.Add(new Node('w', "tconvert")); o.Add(Node.Group(Sql.Join(args))); i++; continue;
                }
                if (u == "CAST" || u == "TRY_CAST")
                {
                    int k = nx.G.FindLastIndex(x => x.Is("AS"));
                    if (k < 0) throw new SqlError(102, "Incorrect syntax near 'CAST'.");
                    var typ = new Node('s', Sql.Emit(nx.G.GetRange(k + 1, nx.G.Count - k - 1)).Replace(" ", "").ToLowerInvariant());
                    var a = new List<Node> { typ, new Node('p', ",") }; a.AddRange(nx.G.GetRange(0, k));
                    o.Add(new Node('w', "tconvert")); o.Add(Node.Group(a)); i++; continue;
                }
                if (u == "OBJECT_ID" && !(args[0].Count == 1 && args[0][0].K == 's'))
                {
                    // a computed name: the object of that name (schema and brackets dropped) in sys.objects
                    o.AddRange(Sql.Tokenize("(SELECT object_id FROM \"sys.objects\" WHERE name = tobjname(" + Sql.Emit(args[0]) + "))")); i++; continue;
                }
                if (u == "OBJECT_NAME")
                {
                    o.AddRange(Sql.Tokenize("(SELECT name FROM \"sys.objects\" WHERE object_id = (" + Sql.Emit(args[0]) + "))")); i++; continue;
                }
                if (u == "OBJECTPROPERTY")
                {
                    // Only the IsPrimaryKey property is answered and any other is refused with an
                    // error, while SQL Server's OBJECTPROPERTY accepts many other properties.
                    if (args.Count != 2 || !(args[1].Count == 1 && args[1][0].K == 's' && args[1][0].T.Equals("IsPrimaryKey", StringComparison.OrdinalIgnoreCase)))
                        throw new SqlError(50000, "OBJECTPROPERTY supports only 'IsPrimaryKey' on this server.");
                    o.AddRange(Sql.Tokenize("(SELECT CASE type WHEN 'PK' THEN 1 ELSE 0 END FROM \"sys.objects\" WHERE object_id = (" + Sql.Emit(args[0]) + "))")); i++; continue;
                }
                if (u == "OBJECT_ID")
                {
                    var name = args[0].Count == 1 && args[0][0].K == 's' ? args[0][0].T : null;
                    var id = name == null ? null : s.ObjectId(name);
                    o.Add(id == null ? new Node('w', "NULL") : new Node('n', id.ToString())); i++; continue;
                }
                // DB_NAME ignores its argument and always names the session's current database,
                // while SQL Server returns the name of the database whose id is passed.
                if (u == "DB_NAME") { o.Add(new Node('s', s.Db)); i++; continue; }
                if (u == "IDENT_CURRENT")
                {
                    var q = Sql.Tokenize($"(select seq from sqlite_sequence where name = {Sql.Emit(args[0])} collate nocase)");
                    o.AddRange(q); i++; continue;
                }
            }
            o.Add(n);
        }

        // 4. TOP n -> LIMIT n
        for (int i = 0; i < o.Count; i++)
        {
            if (!o[i].Is("SELECT")) continue;
            int j = i + 1;
            if (j < o.Count && (o[j].Is("DISTINCT") || o[j].Is("ALL"))) j++;
            if (j >= o.Count || !o[j].Is("TOP")) continue;
            var lim = o[j + 1]; int del = 2;
            if (j + 2 < o.Count && o[j + 2].Is("PERCENT"))
            {
                // TOP n PERCENT is accepted only for 100, where it is simply removed, while SQL
                // Server returns the given share of the rows for any percentage.
                if (lim.ToString().Trim('(', ')', ' ') != "100") throw new SqlError(102, "TOP PERCENT is not supported.");
                o.RemoveRange(j, 3); continue;
            }
            // WITH TIES is removed and only the plain LIMIT is kept, so rows tied with the last
            // one are cut off, while SQL Server would also return them.
            if (j + 3 < o.Count && o[j + 2].Is("WITH") && o[j + 3].Is("TIES")) del = 4;
            o.RemoveRange(j, del);
            int end = j;
            int depth = 0;
            while (end < o.Count && !(depth == 0 && (o[end].Is("UNION") || o[end].Is("EXCEPT") || o[end].Is("INTERSECT") || o[end].Is("OPTION") || o[end].Is("FOR")))) end++;
            var ins = new List<Node> { new Node('w', "LIMIT"), lim.K == 'g' ? lim : lim };
            o.InsertRange(end, ins);
        }

        // 5. string/number '+'
        o = Plus(o);
        return o;
    }

    /// <summary>CROSS/OUTER APPLY (SELECT e AS n ... FROM ...) alias: each reference to alias.n (or n)
    /// becomes the correlated scalar subquery (SELECT e FROM ...). A subquery of rows (no TOP, no
    /// aggregate) from one table, (SELECT e AS n ... FROM t [s] [WHERE c]) alias, becomes
    /// [LEFT] JOIN t AS alias ON (c), s.x read as alias.x, and alias.n (or n) as e.</summary>
    List<Node> Apply(List<Node> l)
    {
        for (int i = 0; i + 2 < l.Count; i++)
        {
            if (!((l[i].Is("CROSS") || l[i].Is("OUTER")) && l[i + 1].Is("APPLY") && l[i + 2].K == 'g' && l[i + 2].G.Count > 0 && l[i + 2].G[0].Is("SELECT"))) continue;
            var g = l[i + 2].G; int end = i + 3; string alias = null;
            if (end < l.Count && l[end].Is("AS")) end++;
            if (end < l.Count && l[end].IsName && !Stop.Contains(l[end].T)) { alias = l[end].T; end++; }
            int from = g.FindIndex(x => x.Is("FROM"));
            int st = 1; var head = new List<Node> { g[0] };
            if (st < g.Count && g[st].Is("TOP")) { head.Add(g[st]); head.Add(g[st + 1]); st += 2; }
            var rest = from < 0 ? new List<Node>() : g.GetRange(from, g.Count - from);
            int wh = g.FindIndex(x => x.Is("WHERE"));
            var src = from < 0 ? new List<Node>() : g.GetRange(from + 1, (wh < 0 ? g.Count : wh) - from - 1);
            bool rows = alias != null && st == 1 && !g[1].Is("DISTINCT") && src.Count > 0 && src[0].IsName
                && (src.Count == 1 || (src.Count == 2 && src[1].IsName && !Stop.Contains(src[1].T)) || (src.Count == 3 && src[1].Is("AS") && src[2].IsName))
                && !g.Take(from).Any(x => x.K == 'w' && Aggregates.Contains(x.T)) && !g.Skip(wh + 1).Any(x => x.Is("GROUP") || x.Is("ORDER"));
            string inner = rows ? src[^1].T : null;
            var map = new Dictionary<string, List<Node>>(StringComparer.OrdinalIgnoreCase);
            foreach (var it in Sql.SplitTop(g.GetRange(st, (from < 0 ? g.Count : from) - st)))
            {
                if (it.Count == 0) continue;
                string name; List<Node> e;
                if (it.Count >= 3 && it[^2].Is("AS")) { name = it[^1].T; e = it.Take(it.Count - 2).ToList(); }
                else if (it.Count >= 2 && it[^1].IsName && !it[^2].IsP(".")) { name = it[^1].T; e = it.Take(it.Count - 1).ToList(); }
                else { name = it[^1].T; e = it; }
                if (rows) { if (!(e[^1].T.Equals(name, StringComparison.OrdinalIgnoreCase) && (e.Count == 1 || (e.Count == 3 && e[0].Is(inner))))) map[name] = Qualify(e, inner, alias); continue; }
                // SELECT * inside CROSS or OUTER APPLY is refused here, while SQL Server allows
                // it.
                if (e.Count == 1 && e[0].IsP("*")) throw new SqlError(50000, "CROSS APPLY with SELECT * is not supported by this server.");
                var q = new List<Node>(head); q.AddRange(e); q.AddRange(rest);
                map[name] = q;
            }
            var o = l.Take(i).ToList();
            if (rows)
                o.AddRange(new List<Node> { new Node('w', l[i].Is("OUTER") ? "LEFT JOIN" : "JOIN"), src[0], new Node('w', "AS"), l[end - 1], new Node('w', "ON"),
                    Node.Group(wh < 0 ? new List<Node> { new Node('n', "1") } : Qualify(g.GetRange(wh + 1, g.Count - wh - 1), inner, alias)) });
            o.AddRange(l.Skip(end));
            return Apply(Refs(o, alias, map, true));
        }
        return l;
    }

    static readonly HashSet<string> Aggregates = new(StringComparer.OrdinalIgnoreCase) { "SUM", "COUNT", "COUNT_BIG", "AVG", "MIN", "MAX" };

    /// <summary>from.x read as to.x.</summary>
    static List<Node> Qualify(List<Node> l, string from, string to) =>
        l.Select((n, k) => n.K == 'g' ? Node.Group(Qualify(n.G, from, to))
            : n.IsName && n.T.Equals(from, StringComparison.OrdinalIgnoreCase) && k + 1 < l.Count && l[k + 1].IsP(".") && !(k > 0 && l[k - 1].IsP(".")) ? new Node('q', to) : n).ToList();

    static List<Node> Refs(List<Node> l, string alias, Dictionary<string, List<Node>> map, bool top)
    {
        var o = new List<Node>();
        for (int i = 0; i < l.Count; i++)
        {
            var n = l[i];
            if (n.K == 'g') { o.Add(Node.Group(Refs(n.G, alias, map, false))); continue; }
            List<Node> q = null; int skip = 0;
            if (alias != null && n.IsName && n.T.Equals(alias, StringComparison.OrdinalIgnoreCase) && i + 2 < l.Count && l[i + 1].IsP(".") && map.TryGetValue(l[i + 2].T, out q)) skip = 2;
            else if (n.IsName && map.TryGetValue(n.T, out q) && !(i > 0 && l[i - 1].IsP(".")) && !(i + 1 < l.Count && (l[i + 1].IsP(".") || l[i + 1].K == 'g')) && !(i > 0 && (l[i - 1].Is("AS") || l[i - 1].K == 'g' || l[i - 1].K == 's' || l[i - 1].K == 'n' || l[i - 1].K == 'q' || (l[i - 1].K == 'w' && !Stop.Contains(l[i - 1].T))))) skip = 0;
            else q = null;
            if (q == null) { o.Add(n); continue; }
            string name = l[i + skip].T;
            o.Add(Node.Group(Sql.Clone(q)));
            bool item = o.Count > 1 && (o[^2].IsP(",") || o[^2].Is("SELECT") || o[^2].Is("DISTINCT")) && (i + skip + 1 >= l.Count || l[i + skip + 1].IsP(",") || l[i + skip + 1].Is("FROM"));
            if (item) { o.Add(new Node('w', "AS")); o.Add(new Node('q', name)); }
            i += skip;
        }
        return o;
    }

    static List<Node> Subst(List<Node> body, List<string> pars, List<List<Node>> args)
    {
        var r = new List<Node>();
        foreach (var n in body)
        {
            if (n.K == 'v') { int k = pars.IndexOf(n.T); if (k >= 0 && k < args.Count) { r.Add(Node.Group(Sql.Clone(args[k]))); continue; } }
            r.Add(n.K == 'g' ? Node.Group(Subst(n.G, pars, args)) : n);
        }
        return r;
    }

    // ---------- '+' -> tplus(a,b) (string concat or numeric add decided at run time) ----------
    static readonly HashSet<string> Stop = new(StringComparer.OrdinalIgnoreCase)
    { "SELECT","FROM","WHERE","AS","WHEN","THEN","ELSE","END","ON","AND","OR","NOT","LIKE","IN","IS","BETWEEN","ORDER","GROUP","BY","HAVING",
      "JOIN","LEFT","RIGHT","INNER","OUTER","CROSS","UNION","ALL","SET","VALUES","INTO","LIMIT","ESCAPE","CASE","DESC","ASC","OVER","DISTINCT",
      "EXISTS","COLLATE","RETURNING","OFFSET","PARTITION","NULLS","INSERT","UPDATE","DELETE","DEFAULT","WITH","EXCEPT","INTERSECT","APPLY","USING","NATURAL","RECURSIVE" };

    static bool Operand(Node n) => n.K != 'p' && !(n.K == 'w' && Stop.Contains(n.T)) || (n.K == 'w' && n.Is("CASE"));

    int Term(List<Node> l, int i)
    {
        // returns index after the term, or -1
        if (i >= l.Count) return -1;
        if (l[i].IsP("-") || l[i].IsP("~") || (l[i].IsP("+"))) { int k = Term(l, i + 1); return k; }
        int j;
        if (l[i].Is("CASE"))
        {
            int d = 0; j = i;
            for (; j < l.Count; j++) { if (l[j].Is("CASE")) d++; else if (l[j].Is("END") && --d == 0) break; }
            if (j >= l.Count) return -1; j++;
        }
        else if (!Operand(l[i])) return -1;
        else
        {
            j = i + 1;
            while (j + 1 < l.Count && l[j].IsP(".") && l[j + 1].K != 'p') j += 2;
            if (j < l.Count && l[j].K == 'g' && l[i].K == 'w') j++;
            if (j < l.Count && l[j].Is("OVER") && j + 1 < l.Count && l[j + 1].K == 'g') j += 2;
        }
        if (j + 1 < l.Count && (l[j].IsP("*") || l[j].IsP("/") || l[j].IsP("%")))
        {
            int k = Term(l, j + 1); return k < 0 ? j : k;
        }
        return j;
    }

    List<Node> Plus(List<Node> l)
    {
        if (!l.Any(n => n.IsP("+"))) return l;
        var o = new List<Node>(); int i = 0;
        while (i < l.Count)
        {
            bool start = o.Count == 0 || o[^1].K == 'p' || (o[^1].K == 'w' && Stop.Contains(o[^1].T) && !o[^1].Is("END"));
            int e = start ? Term(l, i) : -1;
            if (e < 0 || e >= l.Count || !(l[e].IsP("+") || l[e].IsP("-"))) { o.Add(l[i]); i++; continue; }
            // chain
            var acc = l.GetRange(i, e - i); bool any = false;
            int k = e;
            while (k < l.Count && (l[k].IsP("+") || l[k].IsP("-")))
            {
                int e2 = Term(l, k + 1); if (e2 < 0) break;
                var rhs = l.GetRange(k + 1, e2 - k - 1);
                if (l[k].IsP("+"))
                {
                    any = true;
                    acc = new List<Node> { new Node('w', "tplus"), Node.Group(Sql.Join(new List<List<Node>> { acc, rhs })) };
                }
                else { var g = new List<Node>(acc) { new Node('p', "-") }; g.AddRange(rhs); acc = new List<Node> { Node.Group(g) }; }
                k = e2;
            }
            if (!any) { o.AddRange(l.GetRange(i, k - i)); i = k; continue; }
            o.AddRange(acc); i = k;
        }
        return o;
    }
}
