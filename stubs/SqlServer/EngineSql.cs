// T-SQL engine of the SQL Server stand-in, part 1: reading T-SQL (tokens, statements), turning it into
// SQLite SQL, and converting values the way SQL Server converts them into typed columns and variables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Reads T-SQL into tokens and keyword-led statement trees, translates token ranges into SQLite
    /// SQL, and converts values between .NET, SQLite storage and a small set of column kinds. Lex
    /// feeds Parse, and Translator then rewrites ranges, routing CONVERT through the tsconv SQLite
    /// function. When tsconv cannot convert a value, it records that value in LastBad for ConvError
    /// to report. Register adds tsconv and the GUID collation to SQLite only once per process.
    /// </summary>
    enum TK { Word, Var, Str, Num, Sym }

    sealed class Tok
    {
        public TK K;
        public string T; // for Str the value without quotes
        public bool Is(string s) => (K == TK.Word || K == TK.Sym) && string.Equals(T, s, StringComparison.OrdinalIgnoreCase);
        public override string ToString() => K == TK.Str ? "'" + T.Replace("'", "''") + "'" : T;
    }

    // A statement. Kind is its first keyword, BLOCK for BEGIN...END; T its tokens (for IF the condition).
    sealed class Stmt
    {
        public string Kind;
        public List<Tok> T;
        public Stmt Then, Else;
        public List<Stmt> Body;
    }

    static class TSql
    {
        public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        static readonly Tok End = new Tok { K = TK.Sym, T = "" };

        public static TSqlException Syntax(string near) => new TSqlException(102, "Incorrect syntax near '" + near + "'.");
        public static Tok At(List<Tok> t, int i) => i >= 0 && i < t.Count ? t[i] : End;

        /// <summary>
        /// Bracketed and double-quoted identifiers and 0x binary literals have no token form here,
        /// unlike SQL Server. An unclosed block comment silently runs to the end of the text here,
        /// where SQL Server raises a missing end comment mark error.
        /// </summary>
        static readonly Regex Token = new Regex(@"\s+|--[^\n]*|/\*.*?(\*/|$)|[Nn]?'(?<s>([^']|'')*)'|(?<u>'.*)|(?<w>[\p{L}_#][\w#@$]*)"
            + @"|(?<v>@[\w#@$]*)|(?<n>(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?)|(?<o><>|!=|>=|<=|.)", RegexOptions.Singleline);

        static readonly (string Group, TK Kind)[] Kinds = { ("s", TK.Str), ("w", TK.Word), ("v", TK.Var), ("n", TK.Num), ("o", TK.Sym) };

        public static List<Tok> Lex(string s)
        {
            var r = new List<Tok>();
            for (var m = Token.Match(s); m.Success; m = m.NextMatch())
            {
                if (m.Groups["u"].Success) throw new TSqlException(105, "Unclosed quotation mark after the character string '" + m.Value.Substring(1) + "'.");
                foreach (var k in Kinds)
                    if (m.Groups[k.Group].Success)
                    {
                        r.Add(new Tok { K = k.Kind, T = k.Kind == TK.Str ? m.Groups["s"].Value.Replace("''", "'") : m.Value });
                        break;
                    }
            }
            return r;
        }

        // ---- statements ----

        static readonly HashSet<string> Starts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "SET", "IF", "ELSE", "BEGIN", "END", "RETURN", "CREATE" };

        public static List<Stmt> Parse(List<Tok> t, int i = 0)
        {
            var r = new List<Stmt>();
            for (; ; )
            {
                while (At(t, i).Is(";")) i++;
                if (i >= t.Count) return r;
                r.Add(ParseStmt(t, ref i));
            }
        }

        static Stmt ParseStmt(List<Tok> t, ref int i)
        {
            var x = At(t, i);
            string k = x.K == TK.Word && Starts.Contains(x.T) ? x.T.ToUpperInvariant() : null;
            // Statements beginning with any word outside Starts, such as WHILE, EXEC or DROP, give
            // error 102 here, although SQL Server runs them.
            if (k == null || k == "ELSE" || k == "END") throw Syntax(x.ToString());
            if (k == "BEGIN")
            {
                var body = new List<Stmt>();
                for (i++; ; )
                {
                    while (At(t, i).Is(";")) i++;
                    if (i >= t.Count) throw Syntax("BEGIN");
                    if (t[i].Is("END")) { i++; return new Stmt { Kind = "BLOCK", Body = body }; }
                    body.Add(ParseStmt(t, ref i));
                }
            }
            int s = i;
            if (k == "IF")
            {
                i = NextStart(t, s + 1, k);
                if (i == s + 1) throw Syntax("IF");
                var st = new Stmt { Kind = k, T = t.GetRange(s + 1, i - s - 1) };
                st.Then = ParseStmt(t, ref i);
                int j = i;
                while (At(t, j).Is(";")) j++;
                if (At(t, j).Is("ELSE")) { i = j + 1; st.Else = ParseStmt(t, ref i); }
                return st;
            }
            if (k == "CREATE") i = At(t, i + 1).Is("TABLE") ? Match(t, FindTop(t, i, t.Count, "(")) + 1 : t.Count;
            else i = NextStart(t, i + 1, k);
            return new Stmt { Kind = k, T = t.GetRange(s, i - s) };
        }

        // Where the statement begun before i ends: at ';' or a statement keyword at parenthesis depth 0
        // (the SET of an UPDATE and the SELECT of an INSERT ... SELECT belong to their statement).
        static int NextStart(List<Tok> t, int i, string kind)
        {
            bool set = false, values = false, select = false;
            for (; i < t.Count; i++)
            {
                var x = t[i];
                if (x.Is("(")) { i = Match(t, i); continue; }
                if (x.Is(";")) return i;
                if (x.Is("VALUES")) values = true;
                if (x.K != TK.Word || !Starts.Contains(x.T)) continue;
                if (kind == "UPDATE" && x.Is("SET") && !set) { set = true; continue; }
                if (kind == "INSERT" && x.Is("SELECT") && !values && !select) { select = true; continue; }
                return i;
            }
            return i;
        }

        public static int Match(List<Tok> t, int open)
        {
            if (!At(t, open).Is("(")) throw Syntax(At(t, open).ToString());
            for (int d = 0, i = open; i < t.Count; i++)
            {
                if (t[i].Is("(")) d++;
                else if (t[i].Is(")") && --d == 0) return i;
            }
            throw Syntax("(");
        }

        // The first token in [s,e) outside parentheses that is one of words; e if none.
        public static int FindTop(List<Tok> t, int s, int e, params string[] words)
        {
            for (int i = s; i < e; i++)
            {
                foreach (var w in words) if (t[i].Is(w)) return i;
                if (t[i].Is("(")) i = Match(t, i);
            }
            return e;
        }

        // [s,e) split at commas outside parentheses, as {start, end} pairs.
        public static List<int[]> Split(List<Tok> t, int s, int e)
        {
            var r = new List<int[]>();
            if (s >= e) return r;
            for (int i = s, b = s; ; i++)
            {
                if (i == e || t[i].Is(",")) { r.Add(new[] { b, i }); b = i + 1; if (i == e) return r; }
                else if (t[i].Is("(")) i = Match(t, i);
            }
        }

        // Index after SELECT [DISTINCT] [TOP n|TOP (n)].
        public static int ListStart(List<Tok> t, int i)
        {
            i++;
            if (At(t, i).Is("DISTINCT")) i++;
            if (At(t, i).Is("TOP")) i = At(t, i + 1).Is("(") ? Match(t, i + 1) + 1 : i + 2;
            return i;
        }

        // ---- types: a kind is i (integers), b (bit), f or f<scale> (float, numeric), d (datetime), g (uniqueidentifier), s (text) ----

        public static int TypeEnd(List<Tok> t, int i) => At(t, i + 1).Is("(") ? Match(t, i + 1) + 1 : i + 1;

        public static string Kind(List<Tok> t, int i)
        {
            switch (At(t, i).T.ToLowerInvariant())
            {
                // All integer types share one kind with no range check. A value too large for
                // tinyint, smallint or int is therefore stored here, where SQL Server raises an
                // arithmetic overflow error.
                case "int": case "smallint": case "tinyint": case "bigint": return "i";
                case "bit": return "b";
                case "float": case "real": return "f";
                case "money": case "smallmoney": return "f4";
                case "numeric": case "decimal": return "f" + (At(t, i + 3).Is(",") ? At(t, i + 4).T : "0");
                // date and smalldatetime share the datetime kind, so they keep their time and
                // milliseconds here. SQL Server drops the time part of a date and rounds
                // smalldatetime to the minute.
                case "datetime": case "smalldatetime": case "date": return "d";
                case "uniqueidentifier": return "g";
                case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext": case "sysname": return "s";
            }
            throw new TSqlException(2715, "Cannot find data type " + At(t, i) + ".");
        }

        // The SQLite declared type of a kind (what result sets report).
        public static string Decl(string k) =>
            k[0] == 'i' ? "int" : k[0] == 'b' ? "bit" : k[0] == 'f' ? "float" : k[0] == 'd' ? "datetime" : k[0] == 'g' ? "uniqueidentifier" : "nvarchar";

        public static string KindOf(object v) =>
            v is bool ? "b" : v is DateTime ? "d" : v is Guid ? "g" : v is double || v is float || v is decimal ? "f"
            : v is byte || v is short || v is int || v is long ? "i" : "s";

        /// <summary>
        /// Only year-first forms are accepted. Month-first or month-name strings that SQL Server
        /// reads under us_english fail conversion here.
        /// </summary>
        static readonly string[] DateFormats = BuildDateFormats();
        static string[] BuildDateFormats()
        {
            var r = new List<string> { "yyyyMMdd" };
            foreach (var d in new[] { "yyyy-M-d", "yyyy/M/d" })
                foreach (var tm in new[] { "", " H:m", " H:m:s", " H:m:s.FFFFFFF", "TH:m:s", "TH:m:s.FFFFFFF" }) r.Add(d + tm);
            return r.ToArray();
        }

        // A .NET value as SQLite holds it: null, long, double, string (dates as yyyy-MM-dd HH:mm:ss.fff,
        // GUIDs upper case without braces) or byte[].
        public static object ToDb(object v)
        {
            if (v == null || v is DBNull) return null;
            if (v is string || v is long || v is double || v is byte[]) return v;
            if (v is bool) return (bool)v ? 1L : 0L;
            if (v is DateTime) return ((DateTime)v).ToString(DateFormat, Inv);
            if (v is Guid) return ((Guid)v).ToString("D").ToUpperInvariant();
            if (v is float || v is decimal) return Convert.ToDouble(v, Inv);
            if (v is IConvertible) return Convert.ToInt64(v, Inv);
            return v.ToString();
        }

        // A SQLite value of kind k as the client gets it.
        public static object FromDb(string k, object v)
        {
            if (v == null) return null;
            switch (k[0])
            {
                // Client values follow the kind, not the declared column type. Integers come back
                // as int when they fit and as long otherwise, whereas SqlClient returns byte,
                // short, int or long according to the column type.
                case 'i': long l = Convert.ToInt64(v, Inv); return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                case 'f': return Convert.ToDouble(v, Inv);
                case 'b': return Convert.ToInt64(v, Inv) != 0;
                case 'd': return DateTime.ParseExact((string)v, DateFormat, Inv);
                case 'g': return Guid.Parse((string)v);
            }
            return v as string ?? Convert.ToString(v, Inv);
        }

        // The value that SQL Server stores when v goes into a column or variable of kind k; ok=false when
        // it cannot convert. Never throws (it runs inside SQLite callbacks).
        public static object Conv(string k, object v, out bool ok)
        {
            ok = true;
            try
            {
                if (v == null || v is DBNull) return null;
                string s = (v as string)?.Trim();
                switch (k[0])
                {
                    case 'i':
                    case 'b':
                        if (v is long && k[0] == 'i') return v;
                        double n = 0;
                        long l;
                        if (s == null) n = Convert.ToDouble(v, Inv);
                        else if (k[0] == 'b' && s.Equals("true", StringComparison.OrdinalIgnoreCase)) n = 1;
                        else if (k[0] == 'b' && s.Equals("false", StringComparison.OrdinalIgnoreCase)) n = 0;
                        else if (s != "")
                        {
                            if (!long.TryParse(s, NumberStyles.Integer, Inv, out l)) break;
                            if (k[0] == 'i') return l;
                            n = l;
                        }
                        return k[0] == 'b' ? (n != 0 ? 1L : 0L) : (long)Math.Truncate(n);
                    case 'f':
                        double d = 0;
                        if (s == null) d = Convert.ToDouble(v, Inv);
                        else if (s != "" && !double.TryParse(s, NumberStyles.Float, Inv, out d)) break;
                        return k.Length > 1 ? Math.Round(d, Math.Min(15, int.Parse(k.Substring(1), Inv)), MidpointRounding.AwayFromZero) : d;
                    case 'd':
                        s = s ?? Convert.ToString(v, Inv);
                        if (s == "") return "1900-01-01 00:00:00.000";
                        DateTime dt;
                        if (!DateTime.TryParseExact(s, DateFormats, Inv, DateTimeStyles.None, out dt)) break;
                        return dt.ToString(DateFormat, Inv);
                    case 'g':
                        Guid g;
                        if (s == null || !Guid.TryParse(s, out g)) break;
                        return g.ToString("D").ToUpperInvariant();
                    default:
                        return v is double ? ((double)v).ToString("R", Inv) : s != null ? (string)v : Convert.ToString(v, Inv);
                }
            }
            catch (Exception) { }
            ok = false;
            return null;
        }

        public static TSqlException ConvError(string k, object bad)
        {
            switch (k[0])
            {
                case 'd': return new TSqlException(241, "Conversion failed when converting datetime from character string.");
                // Numeric and decimal targets also get this float message here, whereas SQL Server
                // reports a conversion to numeric.
                case 'f': return new TSqlException(8114, "Error converting data type nvarchar to float.");
                case 'g': return new TSqlException(8169, "Conversion failed when converting from a character string to uniqueidentifier.");
            }
            return new TSqlException(245, "Conversion failed when converting the nvarchar value '" + Convert.ToString(bad, Inv)
                + "' to data type " + (k[0] == 'b' ? "bit" : "int") + ".");
        }

        // The last value tsconv() could not convert on this thread (for the error message).
        [ThreadStatic] public static object LastBad;

        static bool registered;
        public static void Register()
        {
            lock (Starts)
            {
                if (registered) return;
                SqliteFunction.RegisterFunction(typeof(TsConvFunction));
                SqliteFunction.RegisterFunction(typeof(GuidCollation));
                registered = true;
            }
        }
    }

    // tsconv(kind, value): the value converted as into a column of that kind; NULL when it cannot convert.
    [SqliteFunction(Name = "tsconv", Arguments = 2, FuncType = FunctionType.Scalar)]
    sealed class TsConvFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            bool ok;
            var r = TSql.Conv(args[0] as string ?? "s", args[1], out ok);
            if (!ok) TSql.LastBad = args[1];
            return r;
        }
    }

    // Collation of uniqueidentifier columns: braces and case do not count.
    [SqliteFunction(Name = "GUID", FuncType = FunctionType.Collation)]
    sealed class GuidCollation : SqliteFunction
    {
        /// <summary>
        /// Values are ordered here as plain case-insensitive text. SQL Server instead orders
        /// uniqueidentifier values by their byte groups, last group first.
        /// </summary>
        public override int Compare(string a, string b) =>
            string.Compare((a ?? "").Trim().Trim('{', '}'), (b ?? "").Trim().Trim('{', '}'), StringComparison.OrdinalIgnoreCase);
    }

    // Turns a token range of T-SQL (an expression, a query, a statement tail) into SQLite SQL.
    sealed class Translator
    {
        const string GetDate = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";
        // '+' on strings: the empty string with COLLATE makes comparisons with the result case-insensitive
        const string ConcatOp = "||''COLLATE NOCASE||";
        const string NewId = "(hex(randomblob(4))||'-'||hex(randomblob(2))||'-'||hex(randomblob(2))||'-'||hex(randomblob(2))||'-'||hex(randomblob(6)))";

        // The variables referenced, lower case without '@'.
        public readonly HashSet<string> Used = new HashSet<string>();
        readonly List<Tok> t;
        readonly Func<string, bool> isTextColumn, isTextVariable;

        public Translator(List<Tok> tokens, Func<string, bool> isTextColumn, Func<string, bool> isTextVariable)
        {
            t = tokens;
            this.isTextColumn = isTextColumn;
            this.isTextVariable = isTextVariable;
        }

        public string Tr(int[] r) => Tr(r[0], r[1]);

        public string Tr(int s, int e)
        {
            var sb = new StringBuilder();
            string limit = null, alias = null;
            bool list = false, itemStart = false; // inside a select list / at the start of one of its items
            for (int i = s; i < e; i++)
            {
                var x = t[i];
                if (list)
                {
                    bool end = x.Is(",") || x.Is("FROM") || x.Is("WHERE") || x.Is("ORDER") || x.Is("GROUP");
                    if (end && alias != null) { Add(sb, "AS"); Add(sb, alias); alias = null; }
                    if (end) list = itemStart = x.Is(",");
                    else if (itemStart)
                    {
                        itemStart = false;
                        if (x.K == TK.Word && i + 1 < e && t[i + 1].Is("=")) { alias = x.T; i++; continue; } // alias=expr
                    }
                }
                if (x.Is("SELECT"))
                {
                    Add(sb, "SELECT");
                    if (TSql.At(t, i + 1).Is("DISTINCT")) Add(sb, t[++i].T);
                    if (TSql.At(t, i + 1).Is("TOP"))
                    {
                        i += 2;
                        int j = TSql.At(t, i).Is("(") ? TSql.Match(t, i) : i;
                        limit = j > i ? Tr(i + 1, j) : Tr(i, i + 1);
                        i = j;
                    }
                    list = itemStart = true;
                }
                else if (x.Is("(")) { int j = TSql.Match(t, i); Add(sb, "(" + Tr(i + 1, j) + ")"); i = j; }
                else if (x.K == TK.Word && i + 1 < e && t[i + 1].Is("(")) i = Call(sb, i);
                else if (x.Is("+")) Add(sb, Concat(i) ? ConcatOp : "+");
                else if (x.K == TK.Var) { string n = x.T.Substring(1).ToLowerInvariant(); Used.Add(n); Add(sb, "@" + n); }
                else Add(sb, x.ToString());
            }
            if (alias != null) { Add(sb, "AS"); Add(sb, alias); }
            if (limit != null) { Add(sb, "LIMIT"); Add(sb, limit); }
            return sb.ToString();
        }

        int Call(StringBuilder sb, int i)
        {
            int j = TSql.Match(t, i + 1);
            var a = TSql.Split(t, i + 2, j);
            string f = t[i].T.ToLowerInvariant(), r;
            if (f == "getdate" && a.Count == 0) r = GetDate;
            else if (f == "newid" && a.Count == 0) r = NewId;
            else if (f == "isnull" && a.Count == 2) r = "ifnull(" + Tr(a[0]) + "," + Tr(a[1]) + ")";
            else if (f == "left" && a.Count == 2) r = "substr(" + Tr(a[0]) + ",1," + Tr(a[1]) + ")";
            else if (f == "convert" && a.Count >= 2)
            {
                string k = TSql.Kind(t, a[0][0]);
                r = k == "s" ? "(CAST(" + Tr(a[1]) + " AS TEXT) COLLATE NOCASE)" : "tsconv('" + k + "'," + Tr(a[1]) + ")";
            }
            else r = t[i].T + "(" + Tr(i + 2, j) + ")";
            Add(sb, r);
            return j;
        }

        // '+' at i concatenates when a string literal, a string function or a text column is next to it,
        // or when text variables are on both sides.
        bool Concat(int i)
        {
            Tok l = TSql.At(t, i - 1), r = TSql.At(t, i + 1);
            return IsText(i - 1, true) || IsText(i + 1, false)
                || l.K == TK.Var && r.K == TK.Var && isTextVariable(l.T) && isTextVariable(r.T);
        }

        // Is the operand ending at k (left of a '+') or starting at k (right of it) text?
        bool IsText(int k, bool left)
        {
            var x = TSql.At(t, k);
            if (x.K == TK.Str) return true;
            if (left && x.Is(")"))
            {
                int d = 0, o = k;
                for (; o >= 0; o--) { if (t[o].Is(")")) d++; else if (t[o].Is("(") && --d == 0) break; }
                return o > 0 && t[o - 1].K == TK.Word && TextFunction(o - 1);
            }
            if (x.K != TK.Word) return false;
            if (!left && TSql.At(t, k + 1).Is("(")) return TextFunction(k);
            if (!left && TSql.At(t, k + 1).Is(".")) x = TSql.At(t, k + 2);
            return isTextColumn(x.T);
        }

        bool TextFunction(int k)
        {
            switch (t[k].T.ToLowerInvariant())
            {
                case "left": case "substring": case "upper": case "lower": case "ltrim": case "rtrim": case "replace": return true;
                case "convert": return TSql.Kind(t, k + 2) == "s";
                case "isnull":
                    for (int m = k + 2, j = TSql.Match(t, k + 1); m < j; m++) if (t[m].K == TK.Str) return true;
                    return false;
            }
            return false;
        }

        static void Add(StringBuilder sb, string s)
        {
            if (sb.Length > 0 && s.Length > 0)
            {
                char p = sb[sb.Length - 1], c = s[0];
                if (p != '.' && p != '(' && c != '.' && c != ',' && c != ')') sb.Append(' ');
            }
            sb.Append(s);
        }
    }
}
