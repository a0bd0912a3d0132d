// T-SQL engine of the SQL Server stand-in, part 2: a session on the SQLite file that runs batches and
// stored procedures (kept as text in table tsql_procs and interpreted when called).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class EngineSession : IDisposable
    {
        sealed class Var { public string Kind; public object Value; }

        sealed class Frame
        {
            public readonly Dictionary<string, Var> Vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
            public readonly BatchResult R = new BatchResult();
            public int? Ret;
        }

        sealed class ProcParam { public string Name, Kind; public int DefS = -1, DefE; public bool Output; }

        readonly SqliteConnection cn;
        string verb = "INSERT"; // the DML statement running, for error 515's wording

        public EngineSession(string dbFile)
        {
            TSql.Register();
            // Mono sets the journal mode named here (default Delete) on every open.
            cn = new SqliteConnection("Data Source=" + dbFile + ";Journal Mode=WAL;Default Timeout=10");
            cn.Open();
            Run("PRAGMA busy_timeout=10000; CREATE TABLE IF NOT EXISTS tsql_procs(name TEXT COLLATE NOCASE PRIMARY KEY, body TEXT NOT NULL)");
        }

        public bool InTransaction { get; private set; }

        public void BeginTransaction()
        {
            // A second begin is ignored here, so a single Commit ends everything. SQL Server
            // counts nested BEGIN TRANSACTION in @@TRANCOUNT and commits only at the outermost
            // COMMIT.
            if (InTransaction) return;
            // BEGIN IMMEDIATE takes SQLite's database-wide write lock at once, so other sessions
            // wait, up to the busy timeout, even on unrelated tables. SQL Server locks only what
            // each statement touches.
            try { Run("BEGIN IMMEDIATE"); } catch (SqliteException e) { throw Map(e); }
            InTransaction = true;
        }

        public void Commit()
        {
            if (!InTransaction) return;
            InTransaction = false;
            try { Run("COMMIT"); } catch (SqliteException e) { throw Map(e); }
        }

        public void Rollback()
        {
            if (!InTransaction) return;
            InTransaction = false;
            try { Run("ROLLBACK"); } catch (SqliteException) { } // SQLite may have rolled back already
        }

        public void Dispose()
        {
            Rollback();
            cn.Dispose();
        }

        public BatchResult ExecuteBatch(string sql, IList<SqlParam> parameters)
        {
            var f = new Frame();
            parameters = parameters ?? new SqlParam[0];
            Guard(f, () =>
            {
                foreach (var p in parameters)
                    f.Vars[p.Name.TrimStart('@')] = new Var { Kind = TSql.KindOf(p.Value), Value = TSql.ToDb(p.Value) };
                var t = TSql.Lex(sql);
                if (TSql.At(t, 0).Is("CREATE") && (TSql.At(t, 1).Is("PROC") || TSql.At(t, 1).Is("PROCEDURE"))) CreateProcedure(sql, t);
                else if (TSql.At(t, 0).Is("EXEC") || TSql.At(t, 0).Is("EXECUTE"))
                {
                    // EXEC name value, value, ...: the procedure with its values by position.
                    var r = ExecuteProcedure(TSql.At(t, 1).T, TSql.Split(t, 2, t.Count)
                        .Select(a => new SqlParam { Value = Eval(f, t, a[0], a[1]) }).ToList());
                    f.R.Items.AddRange(r.Items);
                    if (r.Error != null) throw r.Error;
                }
                else RunAll(TSql.Parse(t), f);
                foreach (var p in parameters.Where(p => p.IsOutput))
                {
                    var v = f.Vars[p.Name.TrimStart('@')];
                    f.R.Outputs[p.Name] = TSql.FromDb(v.Kind, v.Value);
                }
            });
            return f.R;
        }

        public BatchResult ExecuteProcedure(string name, IList<SqlParam> parameters)
        {
            var f = new Frame();
            Guard(f, () =>
            {
                var text = Query("SELECT body FROM tsql_procs WHERE name=@n", name) as string;
                if (text == null) throw new TSqlException(2812, "Could not find stored procedure '" + name + "'.");
                var t = TSql.Lex(text);
                List<ProcParam> ps;
                var body = TSql.Parse(t, ProcHeader(t, out ps));
                var outs = new List<ProcParam>();
                int pos = 0;
                foreach (var p in parameters ?? new SqlParam[0])
                {
                    // Positional and named arguments may be mixed in any order in this stub. SQL
                    // Server rejects a positional value that follows a named one (error 119).
                    var d = p.Name == "" ? (pos < ps.Count ? ps[pos++] : null)
                        : ps.Find(q => q.Name.Equals(p.Name.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
                    if (d == null)
                        throw p.Name == "" ? new TSqlException(8144, "Procedure or function " + name + " has too many arguments specified.")
                            : new TSqlException(8145, p.Name + " is not a parameter for procedure " + name + ".");
                    Assign(f.Vars[d.Name] = new Var { Kind = d.Kind }, TSql.ToDb(p.Value));
                    // An argument marked output whose parameter is not declared OUTPUT is silently
                    // left out of Outputs here, whereas SQL Server fails the call with error 8162.
                    if (p.IsOutput && d.Output) outs.Add(d);
                }
                foreach (var d in ps.Where(d => !f.Vars.ContainsKey(d.Name)))
                {
                    if (d.DefS < 0)
                        throw new TSqlException(201, "Procedure or function '" + name + "' expects parameter '@" + d.Name + "', which was not supplied.");
                    Assign(f.Vars[d.Name] = new Var { Kind = d.Kind }, Eval(f, t, d.DefS, d.DefE));
                }
                RunAll(body, f);
                f.R.ReturnStatus = f.Ret ?? 0;
                foreach (var d in outs) f.R.Outputs["@" + d.Name] = TSql.FromDb(d.Kind, f.Vars[d.Name].Value);
            });
            return f.R;
        }

        void Guard(Frame f, Action a)
        {
            try { a(); }
            catch (TSqlException e) { f.R.Error = e; }
            catch (SqliteException e) { f.R.Error = Map(e); }
            catch (Exception e) { f.R.Error = new TSqlException(50000, e.Message); }
        }

        // Runs statements; true when a RETURN ended them.
        bool RunAll(List<Stmt> list, Frame f)
        {
            foreach (var s in list) if (Exec(s, f)) return true;
            return false;
        }

        bool Exec(Stmt s, Frame f)
        {
            var t = s.T;
            switch (s.Kind)
            {
                case "BLOCK": return RunAll(s.Body, f);
                case "IF":
                    bool yes = Convert.ToInt64(Eval(f, t, 0, t.Count, "CASE WHEN ", " THEN 1 ELSE 0 END")) == 1;
                    return yes ? Exec(s.Then, f) : s.Else != null && Exec(s.Else, f);
                case "RETURN": f.Ret = t.Count > 1 ? Convert.ToInt32(Eval(f, t, 1, t.Count)) : 0; return true;
                case "DECLARE": Declare(t, f); return false;
                case "SET": Set(t, f); return false;
                case "SELECT": Select(t, f); return false;
                case "CREATE": Create(t); return false;
                default: f.R.Items.Add(Dml(t, f)); return false;
            }
        }

        void Declare(List<Tok> t, Frame f)
        {
            foreach (var r in TSql.Split(t, 1, t.Count))
            {
                int i = r[0];
                if (t[i].K != TK.Var) throw TSql.Syntax(t[i].ToString());
                var v = f.Vars[t[i].T.Substring(1)] = new Var { Kind = TSql.Kind(t, i + 1) };
                int j = TSql.TypeEnd(t, i + 1);
                if (j < r[1] && !t[j].Is("=")) throw TSql.Syntax(t[j].ToString());
                if (j < r[1]) Assign(v, Eval(f, t, j + 1, r[1]));
            }
        }

        void Set(List<Tok> t, Frame f)
        {
            // NOCOUNT and other ON/OFF options are ignored, so row counts are still reported.
            // Under SET NOCOUNT ON, SQL Server stops sending them.
            if (t.Count == 3 && t[1].K == TK.Word && (t[2].Is("ON") || t[2].Is("OFF"))) return; // SET NOCOUNT ON and the like
            if (TSql.At(t, 1).K != TK.Var || !TSql.At(t, 2).Is("=")) throw TSql.Syntax(TSql.At(t, 1).ToString());
            Assign(GetVar(f, t[1].T), Eval(f, t, 3, t.Count));
        }

        void Select(List<Tok> t, Frame f)
        {
            var tr = Tr(t, f);
            int ls = TSql.ListStart(t, 0);
            if (TSql.At(t, ls).K == TK.Var && TSql.At(t, ls + 1).Is("="))
            {
                // SELECT @v=expr, ... [FROM ...]: assign from the first row
                int from = TSql.FindTop(t, ls, t.Count, "FROM");
                var vars = new List<Var>();
                var exprs = new List<string>();
                foreach (var r in TSql.Split(t, ls, from))
                {
                    if (t[r[0]].K != TK.Var || !TSql.At(t, r[0] + 1).Is("=")) throw TSql.Syntax(t[r[0]].ToString());
                    vars.Add(GetVar(f, t[r[0]].T));
                    exprs.Add(tr.Tr(r[0] + 2, r[1]));
                }
                using (var c = Cmd("SELECT " + string.Join(",", exprs) + " " + tr.Tr(from, t.Count), tr, f))
                using (var rd = c.ExecuteReader())
                    if (rd.Read())
                        for (int i = 0; i < vars.Count; i++)
                            Assign(vars[i], rd.IsDBNull(i) ? null : TSql.ToDb(ReadValue(rd, i, DeclType(rd.GetDataTypeName(i)))));
                return;
            }
            using (var c = Cmd(tr.Tr(0, t.Count), tr, f))
            using (var rd = c.ExecuteReader())
                f.R.Items.Add(ReadSet(rd));
        }

        int Dml(List<Tok> t, Frame f)
        {
            verb = t[0].T.ToUpperInvariant();
            var tr = Tr(t, f);
            if (verb == "UPDATE") return Update(t, f, tr);
            int i = TSql.At(t, 1).Is(verb == "INSERT" ? "INTO" : "FROM") ? 2 : 1;
            if (i >= t.Count) throw TSql.Syntax(t[t.Count - 1].ToString());
            using (var c = Cmd((verb == "INSERT" ? "INSERT INTO " : "DELETE FROM ") + tr.Tr(i, t.Count), tr, f))
                return c.ExecuteNonQuery();
        }

        // UPDATE t SET [t.]col=expr, ... [FROM ...] [WHERE ...]; SET @v=col=expr numbers the rows one by one.
        int Update(List<Tok> t, Frame f, Translator tr)
        {
            string table = TSql.At(t, 1).T;
            if (!TSql.At(t, 2).Is("SET")) throw TSql.Syntax(TSql.At(t, 2).ToString());
            int rest = TSql.FindTop(t, 3, t.Count, "FROM", "WHERE");
            var sets = new List<string>();
            string rowVar = null, rowCol = null;
            foreach (var r in TSql.Split(t, 3, rest))
            {
                int p = r[0];
                if (t[p].K == TK.Var && TSql.At(t, p + 1).Is("=")) { rowVar = t[p].T; p += 2; }
                if (TSql.At(t, p + 1).Is(".")) p += 2;
                if (!TSql.At(t, p + 1).Is("=")) throw TSql.Syntax(TSql.At(t, p + 1).ToString());
                if (rowVar != null && rowCol == null) rowCol = t[p].T;
                sets.Add(t[p].T + "=" + tr.Tr(p + 2, r[1]));
            }
            string set = "UPDATE " + table + " SET " + string.Join(",", sets), tail = tr.Tr(rest, t.Count);
            if (rowVar == null)
                using (var c = Cmd(set + " " + tail, tr, f)) return c.ExecuteNonQuery();

            var v = GetVar(f, rowVar);
            var ids = new List<long>();
            using (var c = Cmd("SELECT rowid FROM " + table + " " + tail + " ORDER BY rowid", tr, f))
            using (var rd = c.ExecuteReader())
                while (rd.Read()) ids.Add(rd.GetInt64(0));
            Run("SAVEPOINT tsql_rows");
            try
            {
                foreach (long id in ids)
                {
                    using (var c = Cmd(set + " WHERE rowid=" + id, tr, f)) c.ExecuteNonQuery();
                    using (var c = cn.CreateCommand())
                    {
                        c.CommandText = "SELECT " + rowCol + " FROM " + table + " WHERE rowid=" + id;
                        Assign(v, TSql.ToDb(c.ExecuteScalar()));
                    }
                }
                Run("RELEASE tsql_rows");
            }
            catch
            {
                Run("ROLLBACK TO tsql_rows; RELEASE tsql_rows");
                throw;
            }
            return ids.Count;
        }

        // ---- DDL ----

        void Create(List<Tok> t)
        {
            var tr = Tr(t, null);
            string name = TSql.At(t, 2).T;
            if (t[1].Is("VIEW") && TSql.At(t, 3).Is("AS")) Run("CREATE VIEW " + name + " AS " + tr.Tr(4, t.Count));
            else if (t[1].Is("TABLE")) CreateTable(t, name);
            else throw TSql.Syntax(t[1].ToString());
        }

        // Columns get the declared types int, bit, float, datetime, uniqueidentifier (COLLATE GUID) or nvarchar
        // (COLLATE NOCASE). Triggers convert what is stored into typed columns, or fail as SQL Server does.
        void CreateTable(List<Tok> t, string name)
        {
            int close = TSql.Match(t, 3);
            var defs = new List<string>();
            var typed = new List<string[]>(); // column, kind
            foreach (var r in TSql.Split(t, 4, close))
            {
                var sb = new StringBuilder();
                int i = r[0];
                if (!t[i].Is("CONSTRAINT") && !t[i].Is("PRIMARY") && !t[i].Is("UNIQUE"))
                {
                    string col = t[i].T, k = TSql.Kind(t, i + 1);
                    sb.Append(col + " " + TSql.Decl(k) + (k == "s" ? " COLLATE NOCASE" : k == "g" ? " COLLATE GUID" : ""));
                    if (k != "s") typed.Add(new[] { col, k });
                    i = TSql.TypeEnd(t, i + 1);
                }
                var rest = new List<Tok>();
                for (; i < r[1]; i++)
                {
                    // Constraint names are not kept in this stub. SQL Server keeps them and
                    // reports them in its error messages.
                    if (t[i].Is("CONSTRAINT")) i++; // constraint names are dropped
                    else if (t[i].Is("CLUSTERED") || t[i].Is("NONCLUSTERED")) { }
                    else if (t[i].Is("DEFAULT"))
                    {
                        int j = i + 1;
                        if (TSql.At(t, j).Is("-")) j++;
                        if (TSql.At(t, j).Is("(")) j = TSql.Match(t, j);
                        else if (TSql.At(t, j + 1).Is("(")) j = TSql.Match(t, j + 1);
                        rest.Add(t[i]);
                        rest.Add(new Tok { K = TK.Sym, T = "(" });
                        rest.AddRange(t.GetRange(i + 1, j - i));
                        rest.Add(new Tok { K = TK.Sym, T = ")" });
                        i = j;
                    }
                    else rest.Add(t[i]);
                }
                sb.Append(" " + Tr(rest, null).Tr(0, rest.Count));
                defs.Add(sb.ToString());
            }
            var sql = new StringBuilder("CREATE TABLE " + name + "(" + string.Join(", ", defs) + ");");
            if (typed.Count > 0)
            {
                var body = new StringBuilder();
                foreach (var c in typed)
                    body.Append("SELECT RAISE(ABORT,'tsql:" + c[1] + "') WHERE NEW." + c[0] + " IS NOT NULL AND tsconv('" + c[1] + "',NEW." + c[0] + ") IS NULL;");
                body.Append("UPDATE " + name + " SET " + string.Join(",", typed.Select(c => c[0] + "=tsconv('" + c[1] + "'," + c[0] + ")"))
                    + " WHERE rowid=NEW.rowid AND (" + string.Join(" OR ", typed.Select(c => c[0] + " COLLATE BINARY IS NOT tsconv('" + c[1] + "'," + c[0] + ")")) + ");");
                sql.Append("CREATE TRIGGER " + name + "_tsql_ins AFTER INSERT ON " + name + " BEGIN " + body + " END;");
                sql.Append("CREATE TRIGGER " + name + "_tsql_upd AFTER UPDATE OF " + string.Join(",", typed.Select(c => c[0]))
                    + " ON " + name + " BEGIN " + body + " END;");
            }
            Run("SAVEPOINT tsql_ddl");
            try { Run(sql.ToString()); Run("RELEASE tsql_ddl"); }
            catch { Run("ROLLBACK TO tsql_ddl; RELEASE tsql_ddl"); throw; }
        }

        void CreateProcedure(string sql, List<Tok> t)
        {
            List<ProcParam> ps;
            TSql.Parse(t, ProcHeader(t, out ps)); // fails on syntax now, as SQL Server would
            if (Query("SELECT 1 FROM tsql_procs WHERE name=@n", t[2].T) != null)
                throw new TSqlException(2714, "There is already an object named '" + t[2].T + "' in the database.");
            using (var c = cn.CreateCommand())
            {
                c.CommandText = "INSERT INTO tsql_procs(name, body) VALUES(@n, @b)";
                c.Parameters.Add(new SqliteParameter("@n", t[2].T));
                c.Parameters.Add(new SqliteParameter("@b", sql));
                c.ExecuteNonQuery();
            }
        }

        // CREATE PROC[EDURE] name [(] @p type [= default] [OUTPUT], ... [)] AS body: returns where the body starts.
        static int ProcHeader(List<Tok> t, out List<ProcParam> ps)
        {
            ps = new List<ProcParam>();
            if (TSql.At(t, 2).K != TK.Word) throw TSql.Syntax(TSql.At(t, 2).ToString());
            int s = TSql.At(t, 3).Is("(") ? 4 : 3, a = TSql.FindTop(t, s, t.Count, "AS");
            if (a == t.Count) throw TSql.Syntax(t[t.Count - 1].ToString());
            foreach (var r in TSql.Split(t, s, s == 4 && t[a - 1].Is(")") ? a - 1 : a))
            {
                int i = r[0], e = r[1];
                if (t[i].K != TK.Var) throw TSql.Syntax(t[i].ToString());
                var p = new ProcParam { Name = t[i].T.Substring(1), Kind = TSql.Kind(t, i + 1) };
                if (t[e - 1].Is("OUTPUT") || t[e - 1].Is("OUT")) { p.Output = true; e--; }
                int j = TSql.TypeEnd(t, i + 1);
                if (j < e && !t[j].Is("=")) throw TSql.Syntax(t[j].ToString());
                if (j < e) { p.DefS = j + 1; p.DefE = e; }
                ps.Add(p);
            }
            return a + 1;
        }

        // ---- helpers ----

        object Eval(Frame f, List<Tok> t, int s, int e, string pre = "", string post = "")
        {
            var tr = Tr(t, f);
            using (var c = Cmd("SELECT " + pre + tr.Tr(s, e) + post, tr, f)) return TSql.ToDb(c.ExecuteScalar());
        }

        Translator Tr(List<Tok> t, Frame f)
        {
            Var v = null;
            var names = new HashSet<string>(t.Where(x => x.K == TK.Word).Select(x => x.T), StringComparer.OrdinalIgnoreCase);
            return new Translator(t, col => IsTextColumn(col, names), n => f != null && f.Vars.TryGetValue(n.TrimStart('@'), out v) && v.Kind == "s");
        }

        static Var GetVar(Frame f, string name)
        {
            Var v;
            if (!f.Vars.TryGetValue(name.TrimStart('@'), out v)) throw new TSqlException(137, "Must declare the scalar variable \"" + name + "\".");
            return v;
        }

        static void Assign(Var v, object value)
        {
            bool ok;
            var c = TSql.Conv(v.Kind, value, out ok);
            if (!ok) throw TSql.ConvError(v.Kind, value);
            v.Value = c;
        }

        SqliteCommand Cmd(string sql, Translator tr, Frame f)
        {
            var c = cn.CreateCommand();
            c.CommandText = sql;
            foreach (var n in tr.Used) c.Parameters.Add(new SqliteParameter("@" + n, GetVar(f, "@" + n).Value ?? DBNull.Value));
            return c;
        }

        void Run(string sql)
        {
            using (var c = cn.CreateCommand()) { c.CommandText = sql; c.ExecuteNonQuery(); }
        }

        // Is col a text column (nvarchar or uniqueidentifier) of a table or view that the statement names? For '+'
        // meaning concatenation.
        bool IsTextColumn(string col, HashSet<string> names)
        {
            using (var c = cn.CreateCommand())
            {
                c.CommandText = "SELECT m.name FROM sqlite_master m, pragma_table_info(m.name) p WHERE m.type IN ('table','view')"
                    + " AND p.name=@n AND p.type IN ('nvarchar','uniqueidentifier')";
                c.Parameters.Add(new SqliteParameter("@n", col));
                using (var r = c.ExecuteReader())
                    while (r.Read()) if (names.Contains(r.GetString(0))) return true;
            }
            return false;
        }

        object Query(string sql, string n)
        {
            using (var c = cn.CreateCommand())
            {
                c.CommandText = sql;
                c.Parameters.Add(new SqliteParameter("@n", n));
                return TSql.ToDb(c.ExecuteScalar());
            }
        }

        static readonly string[] DeclTypes = { "int", "float", "bit", "datetime", "uniqueidentifier", "nvarchar" };
        static string DeclType(string d) => DeclTypes.FirstOrDefault(n => n.Equals(d, StringComparison.OrdinalIgnoreCase));

        static object ReadValue(SqliteDataReader r, int i, string type)
        {
            switch (type)
            {
                case "int": return r.GetInt64(i);
                case "float": return r.GetDouble(i);
                case "bit": return Convert.ToBoolean(r.GetValue(i));
                case "datetime": return r.GetDateTime(i);
                case "uniqueidentifier": return r.GetGuid(i);
                case "nvarchar": return Convert.ToString(r.GetValue(i), TSql.Inv);
            }
            return r.GetValue(i); // an expression: long, double, string or byte[]
        }

        // Types come from the declared types (through views too); for expressions from the values.
        static ResultSet ReadSet(SqliteDataReader r)
        {
            var rs = new ResultSet();
            int n = r.FieldCount;
            var types = new string[n];
            for (int i = 0; i < n; i++)
            {
                string name = r.GetName(i);
                rs.Names.Add(Regex.IsMatch(name, @"^[A-Za-z_#][\w#$@]*$") ? name : ""); // an unnamed expression has no name
                types[i] = DeclType(r.GetDataTypeName(i));
            }
            while (r.Read())
            {
                var row = new object[n];
                for (int i = 0; i < n; i++) row[i] = r.IsDBNull(i) ? null : ReadValue(r, i, types[i]);
                rs.Rows.Add(row);
            }
            for (int i = 0; i < n; i++)
            {
                var vals = rs.Rows.Select(row => row[i]).Where(v => v != null).ToList();
                string ty = types[i] ?? (vals.Any(v => !(v is long) && !(v is double)) || vals.Count == 0 ? "nvarchar"
                    : vals.Any(v => v is double) ? "float" : "int");
                // An expression column's type is guessed from the values returned: integers give
                // int (bigint only when a value is out of int range), any double gives float, and
                // anything else, or no rows at all, gives nvarchar. SQL Server types an expression
                // from its operands, even when no rows come back.
                if (ty == "int" && vals.Any(v => (long)v < int.MinValue || (long)v > int.MaxValue)) ty = "bigint";
                foreach (var row in rs.Rows)
                    if (row[i] != null)
                        row[i] = ty == "int" ? Convert.ToInt32(row[i]) : ty == "float" ? Convert.ToDouble(row[i])
                            : ty == "nvarchar" ? Convert.ToString(row[i], TSql.Inv) : row[i];
                rs.Types.Add(ty);
            }
            return rs;
        }

        // SQLite's errors worded as SQL Server words them ({0} the verb, {1} and {2} the groups).
        static readonly (string Re, int Number, string Text)[] Errors =
        {
            (@"no such column: (?:\S+\.)?(\S+)", 207, "Invalid column name '{1}'."),
            (@"has no column named (\S+)", 207, "Invalid column name '{1}'."),
            (@"no such (?:table|view): (?:main\.)?(\S+)", 208, "Invalid object name '{1}'."),
            (@"UNIQUE constraint failed: (\w+)\.", 2627, "Violation of PRIMARY KEY constraint 'PK_{1}'. Cannot insert duplicate key in object 'dbo.{1}'."),
            (@"NOT NULL constraint failed: (\w+)\.(\w+)", 515, "Cannot insert the value NULL into column '{2}', table '{1}'; column does not allow nulls. {0} fails."),
            (@"ambiguous column name: (?:\S+\.)?(\S+)", 209, "Ambiguous column name '{1}'."),
            ("near \"(.*?)\": syntax error", 102, "Incorrect syntax near '{1}'."),
            (@"no such function: (\w+)", 195, "'{1}' is not a recognized built-in function name."),
            (@"(?:table|view) (\w+) already exists", 2714, "There is already an object named '{1}' in the database."),
            ("database is locked", 1222, "Lock request time out period exceeded."),
        };

        TSqlException Map(SqliteException e)
        {
            var x = Regex.Match(e.Message, @"tsql:(\w+)");
            if (x.Success) return TSql.ConvError(x.Groups[1].Value, TSql.LastBad);
            // Any UNIQUE failure is worded here as a PRIMARY KEY violation of PK_ plus the table
            // name. SQL Server names the constraint that actually failed, and says UNIQUE KEY for
            // a unique constraint.
            foreach (var r in Errors)
                if ((x = Regex.Match(e.Message, r.Re)).Success)
                    return new TSqlException(r.Number, string.Format(r.Text, verb, x.Groups[1].Value, x.Groups[2].Value));
            // Unmatched SQLite errors become number 50000 with SQLite's own wording. SQL Server
            // uses 50000 for user-raised errors, not for its engine errors.
            return new TSqlException(50000, e.Message.Replace("SQLite error", "").Trim());
        }
    }
}
