// Stand-in for SQL Server, which cannot be had here: the TDS front end. It speaks the part of TDS 7.4 that
// Mono's System.Data.SqlClient uses (wire layouts: shared/tds-notes.md) and hands each request to the
// T-SQL engine (EngineSession), one engine session per client connection.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn;

/// <summary>Listens on 127.0.0.1 and serves each client connection on a thread of its own.</summary>
public sealed class TdsServer : IDisposable
{
    readonly TcpListener listener;
    readonly string dbFile;
    readonly List<Socket> clients = new List<Socket>();
    readonly List<Thread> threads = new List<Thread>();
    volatile bool stopped;

    public int Port { get; }

    TdsServer(int port, string dbFile)
    {
        this.dbFile = dbFile;
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    /// <summary>Starts listening on 127.0.0.1:port (0 picks a free port, see Port).</summary>
    public static TdsServer Start(int port, string dbFile)
    {
        var server = new TdsServer(port, dbFile);
        new Thread(server.AcceptLoop) { IsBackground = true }.Start();
        return server;
    }

    void AcceptLoop()
    {
        while (!stopped)
        {
            Socket s;
            try { s = listener.AcceptSocket(); } catch { break; }
            s.NoDelay = true;
            var t = new Thread(() => Serve(s)) { IsBackground = true };
            lock (clients)
            {
                if (stopped) { s.Close(); break; }
                clients.Add(s); threads.Add(t);
            }
            t.Start();
        }
    }

    void Serve(Socket s)
    {
        try { using (var c = new TdsConnection(new NetworkStream(s), dbFile)) c.Run(); }
        catch (Exception e) when (!(e is IOException || e is SocketException || e is ObjectDisposedException))
        { Console.Error.WriteLine("tds: " + e); }
        catch { } // the client went away
        finally
        {
            lock (clients) { clients.Remove(s); threads.Remove(Thread.CurrentThread); }
            s.Close();
        }
    }

    /// <summary>Stops listening, closes the client sockets and waits a little for their sessions to end.</summary>
    public void Stop()
    {
        Thread[] running;
        lock (clients)
        {
            if (stopped) return;
            stopped = true;
            listener.Stop();
            foreach (var s in clients) try { s.Close(); } catch { }
            running = threads.ToArray();
        }
        foreach (var t in running) t.Join(2000);
    }

    public void Dispose() => Stop();
}

/// <summary>A parameter's TYPE_INFO (fixed-length types are kept as their nullable counterparts).</summary>
sealed class TypeInfo
{
    public byte Type, Prec, Scale;
    public int Len; // the length byte, the maximum length (0xFFFF = PLP) or the fixed length
    public bool Fixed; // sent without a length before the value
    public byte[] Coll;
    public TypeInfo(byte type, int len, byte[] coll = null) { Type = type; Len = len; Coll = coll; }
}

/// <summary>One client connection: reads requests, runs them on the engine, writes the replies.</summary>
sealed class TdsConnection : IDisposable
{
    static readonly byte[] Coll = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
    static readonly byte[] None = new byte[0];
    static readonly byte[] PreloginReply = { 0, 0, 0x1a, 0, 6, 1, 0, 0x20, 0, 1, 2, 0, 0x21, 0, 1, 3, 0, 0x22, 0, 0,
        4, 0, 0x22, 0, 1, 0xff, 0x0f, 0, 0x07, 0xd0, 0, 0, 2, 0, 0 };
    static readonly Encoding Ansi = Encoding.GetEncoding(1252);
    static readonly DateTime Epoch = new DateTime(1900, 1, 1);
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static long lastTxDesc;

    readonly Stream net;
    readonly string dbFile;
    readonly MemoryStream ms = new MemoryStream();
    readonly BinaryWriter w;
    EngineSession session;
    long txDesc;
    byte[] req;
    int pos;

    public TdsConnection(Stream net, string dbFile) { this.net = net; this.dbFile = dbFile; w = new BinaryWriter(ms); }

    public void Dispose() { session?.Dispose(); net.Dispose(); }

    public void Run()
    {
        while (ReadMessage(out int type, out int status))
        {
            // Reset-connection here only rolls back the engine session's open transaction and
            // clears the descriptor; SQL Server also resets the rest of the session state, such as
            // temporary tables and SET options.
            if ((status & 0x08) != 0 && session != null) { session.Rollback(); txDesc = 0; } // reset-connection
            if (session == null && type != 0x12 && type != 0x10) return;
            ms.SetLength(0);
            try
            {
                switch (type)
                {
                    case 0x12: w.Write(PreloginReply); break;
                    case 0x10: if (!Login()) { Send(); return; } break;
                    case 0x01: SkipHeaders(); Batch(Encoding.Unicode.GetString(req, pos, req.Length - pos)); break;
                    case 0x03: Rpc(); break;
                    case 0x0E: Tm(); break;
                    // An attention (cancel) message lands here and ends the connection, where SQL
                    // Server answers it with a DONE token carrying the attention bit.
                    default: return;
                }
            }
            catch (Exception e)
            {
                ms.SetLength(0);
                Error(AsTSql(e).Number, e.Message, "", 16);
                Done(type == 0x03 ? 0xFE : 0xFD, 2, 0, 0);
            }
            Send();
        }
    }

    // ---- packets ----

    bool ReadMessage(out int type, out int status)
    {
        type = status = -1;
        var m = new MemoryStream();
        var hdr = new byte[8];
        do
        {
            if (!ReadFull(hdr) || (hdr[2] << 8 | hdr[3]) < 8) return false;
            if (type < 0) { type = hdr[0]; status = hdr[1]; }
            var body = new byte[(hdr[2] << 8 | hdr[3]) - 8];
            if (!ReadFull(body)) return false;
            m.Write(body, 0, body.Length);
        } while ((hdr[1] & 0x01) == 0); // until the last packet
        req = m.ToArray();
        pos = 0;
        return true;
    }

    bool ReadFull(byte[] b)
    {
        for (int n = 0, k; n < b.Length; n += k)
            if ((k = net.Read(b, n, b.Length - n)) <= 0) return false;
        return true;
    }

    void Send()
    {
        byte[] data = ms.GetBuffer();
        int total = (int)ms.Length, off = 0, id = 1;
        do
        {
            int n = Math.Min(8000 - 8, total - off);
            var p = new byte[n + 8];
            p[0] = 0x04; p[1] = (byte)(off + n == total ? 1 : 0); p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8); p[6] = (byte)id++;
            Buffer.BlockCopy(data, off, p, 8, n);
            net.Write(p, 0, p.Length);
            off += n;
        } while (off < total);
        net.Flush();
    }

    // ---- requests ----

    bool Login()
    {
        // Only the database name is read from the LOGIN7 record; user name and password are never
        // checked, so any login succeeds once the engine session opens, unlike SQL Server, which
        // authenticates.
        int off = BitConverter.ToUInt16(req, 68), cnt = BitConverter.ToUInt16(req, 70);
        string db = cnt > 0 ? Encoding.Unicode.GetString(req, off, cnt * 2) : "master";
        try { session = new EngineSession(dbFile); }
        catch (Exception e)
        {
            Error(18456, "Login failed: " + e.Message, "", 14);
            Done(0xFD, 2, 0, 0);
            return false;
        }
        // The requested database is echoed back as current, yet every session works on the one
        // database file; SQL Server refuses a login to a database it does not have.
        EnvChange(1, db, "master");
        EnvChange(7, Coll, None);
        int start = Begin(0xAD); // LOGINACK: interface, TDS 7.4 (big-endian), program name, version 15.0.2000
        w.Write(new byte[] { 1, 0x74, 0, 0, 4 });
        BVarChar("Microsoft SQL Server");
        w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
        End(start);
        EnvChange(4, "8000", "4096");
        Done(0xFD, 0, 0, 0);
        return true;
    }

    void Batch(string sql) => WriteResults(Exec(() => session.ExecuteBatch(sql, new List<SqlParam>())), false, "");

    void Rpc()
    {
        SkipHeaders();
        int n = U16();
        string proc = null;
        // Only procedure id 10, sp_executesql, is accepted by id; SQL Server also takes the other
        // special procedure ids, such as sp_prepare and sp_execute.
        if (n == 0xFFFF) { int id = U16(); if (id != 10) throw new NotSupportedException("procedure id " + id + " is not supported"); }
        else proc = Encoding.Unicode.GetString(Bytes(n * 2));
        U16(); // option flags
        var ps = new List<SqlParam>();
        var types = new List<TypeInfo>();
        while (pos < req.Length)
        {
            var p = new SqlParam { Name = Encoding.Unicode.GetString(Bytes(U8() * 2)) };
            p.IsOutput = (U8() & 0x01) != 0;
            var t = ReadTypeInfo();
            p.Value = ReadValue(t);
            ps.Add(p); types.Add(t);
        }
        BatchResult r;
        if (proc == null) // sp_executesql: statement, declarations, then the named parameters
            r = Exec(() => session.ExecuteBatch(ps.Count > 0 ? Convert.ToString(ps[0].Value) : "", ps.GetRange(Math.Min(2, ps.Count), Math.Max(0, ps.Count - 2))));
        else
        {
            string name = proc.Replace("[", "").Replace("]", "");
            if (name.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase)) name = name.Substring(4);
            r = Exec(() => session.ExecuteProcedure(name, ps));
        }
        WriteResults(r, true, proc ?? "");
        if (r.ReturnStatus.HasValue) { U8w(0x79); w.Write(r.ReturnStatus.Value); }
        for (int i = 0; i < ps.Count; i++)
        {
            if (!ps[i].IsOutput) continue;
            object v = null;
            r.Outputs?.TryGetValue(ps[i].Name, out v);
            var t = types[i];
            if (t.Type == 0x63 || t.Type == 0x23) t = new TypeInfo(t.Type == 0x63 ? (byte)0xE7 : (byte)0xA7, 0xFFFF, t.Coll);
            U8w(0xAC); U16w(i); BVarChar(ps[i].Name); U8w(1); w.Write(0); U16w(1); // RETURNVALUE
            WriteTypeInfo(t);
            WriteValue(t, v);
        }
        Done(0xFE, r.Error != null ? 2 : 0, 0, 0);
    }

    void Tm()
    {
        SkipHeaders();
        int kind = U16(); // errors go to Run, which answers ERROR + DONE
        if (kind == 5) // BEGIN
        {
            session.BeginTransaction();
            txDesc = Interlocked.Increment(ref lastTxDesc);
            EnvChange(8, BitConverter.GetBytes(txDesc), None);
        }
        else if (kind == 7 || kind == 8) // COMMIT, ROLLBACK
        {
            if (kind == 7) session.Commit(); else session.Rollback();
            if (txDesc != 0) EnvChange(kind == 7 ? 9 : 10, None, BitConverter.GetBytes(txDesc));
            txDesc = 0;
        }
        else throw new NotSupportedException("transaction request " + kind + " is not supported");
        Done(0xFD, 0, 0, 0);
    }

    static BatchResult Exec(Func<BatchResult> run)
    {
        try { return run() ?? new BatchResult(); }
        catch (Exception e) { return new BatchResult { Error = AsTSql(e) }; }
    }

    static TSqlException AsTSql(Exception e) => e as TSqlException ?? new TSqlException(50000, e.Message);

    // ---- replies ----

    /// <summary>Result sets and row counts as DONE (batch) or DONEINPROC (RPC) tokens, then the error if any.</summary>
    void WriteResults(BatchResult r, bool rpc, string proc)
    {
        int tok = rpc ? 0xFF : 0xFD, count = r.Items.Count;
        for (int i = 0; i < count; i++)
        {
            int more = rpc || r.Error != null || i < count - 1 ? 0x01 : 0;
            if (r.Items[i] is ResultSet rs)
            {
                WriteResultSet(rs);
                Done(tok, 0x10 | more, 0xC1, rs.Rows.Count);
            }
            else Done(tok, 0x10 | more, 0xC5, Convert.ToInt64(r.Items[i], Inv));
        }
        if (r.Error != null) Error(r.Error.Number, r.Error.Message, proc, 16);
        if (!rpc && (r.Error != null || count == 0)) Done(0xFD, r.Error != null ? 2 : 0, 0, 0);
    }

    void WriteResultSet(ResultSet rs)
    {
        int n = rs.Names.Count;
        if (n == 0) return;
        var types = new TypeInfo[n];
        U8w(0x81); U16w(n); // COLMETADATA
        for (int c = 0; c < n; c++)
        {
            types[c] = ColumnType(c < rs.Types.Count ? rs.Types[c] : "", rs, c);
            w.Write(0); U16w(1); // user type, nullable
            WriteTypeInfo(types[c]);
            BVarChar(rs.Names[c]);
        }
        foreach (var row in rs.Rows)
        {
            U8w(0xD1);
            for (int c = 0; c < n; c++) WriteValue(types[c], c < row.Length ? row[c] : null);
        }
    }

    /// <summary>
    /// Only six type names keep their own wire type; every other column, decimals included, is sent
    /// as nvarchar text, while SQL Server sends each column in its declared type.
    /// </summary>
    static TypeInfo ColumnType(string type, ResultSet rs, int c)
    {
        switch ((type ?? "").ToLowerInvariant())
        {
            case "int": return new TypeInfo(0x26, 4);
            case "bigint": return new TypeInfo(0x26, 8);
            case "float": return new TypeInfo(0x6D, 8);
            case "bit": return new TypeInfo(0x68, 1);
            case "datetime": return new TypeInfo(0x6F, 8);
            case "uniqueidentifier": return new TypeInfo(0x24, 16);
            default:
                bool plp = rs.Rows.Exists(r => c < r.Length && r[c] != null && Str(r[c]).Length > 4000);
                return new TypeInfo(0xE7, plp ? 0xFFFF : 8000, Coll);
        }
    }

    void Error(int number, string msg, string proc, int cls)
    {
        int start = Begin(0xAA);
        w.Write(number); U8w(1); U8w(cls);
        U16w(msg.Length); w.Write(Encoding.Unicode.GetBytes(msg));
        // The line number is always 1 and the server name is the machine name; SQL Server reports
        // the line of the failing statement.
        BVarChar(Environment.MachineName); BVarChar(proc); w.Write(1);
        End(start);
    }

    void Done(int tok, int status, int curcmd, long rows) { U8w(tok); U16w(status); U16w(curcmd); w.Write(rows); }

    void EnvChange(int type, string now, string old) { int s = Begin(0xE3); U8w(type); BVarChar(now); BVarChar(old); End(s); }

    void EnvChange(int type, byte[] now, byte[] old)
    {
        int s = Begin(0xE3); U8w(type); U8w(now.Length); w.Write(now); U8w(old.Length); w.Write(old); End(s);
    }

    int Begin(int token) { U8w(token); U16w(0); return (int)ms.Position; }

    void End(int start)
    {
        int len = (int)ms.Position - start;
        var b = ms.GetBuffer();
        b[start - 2] = (byte)len; b[start - 1] = (byte)(len >> 8);
    }

    void U8w(int v) => w.Write((byte)v);
    void U16w(int v) => w.Write((ushort)v);
    void BVarChar(string s) { s = s ?? ""; if (s.Length > 255) s = s.Substring(0, 255); U8w(s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

    // ---- parameter and column types and values ----

    TypeInfo ReadTypeInfo()
    {
        byte type = U8();
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24: return new TypeInfo(type, U8());
            case 0x6C: case 0x6A: return new TypeInfo(type, U8()) { Prec = U8(), Scale = U8() };
            case 0x2A: return new TypeInfo(type, 0) { Scale = U8() };
            case 0xE7: case 0xA7: case 0xEF: case 0xAF: return new TypeInfo(type, U16(), Bytes(5));
            case 0xA5: return new TypeInfo(type, U16());
            case 0x63: case 0x23: return new TypeInfo(type, (int)U32(), Bytes(5));
            case 0x30: return new TypeInfo(0x26, 1) { Fixed = true };
            case 0x34: return new TypeInfo(0x26, 2) { Fixed = true };
            case 0x38: return new TypeInfo(0x26, 4) { Fixed = true };
            case 0x7F: return new TypeInfo(0x26, 8) { Fixed = true };
            case 0x32: return new TypeInfo(0x68, 1) { Fixed = true };
            case 0x3E: return new TypeInfo(0x6D, 8) { Fixed = true };
            case 0x3D: return new TypeInfo(0x6F, 8) { Fixed = true };
            default: throw new NotSupportedException("parameter type 0x" + type.ToString("X2") + " is not supported");
        }
    }

    object ReadValue(TypeInfo t)
    {
        byte[] b;
        switch (t.Type)
        {
            case 0xE7: case 0xA7: case 0xEF: case 0xAF: case 0xA5: case 0x63: case 0x23:
                if (t.Type == 0x63 || t.Type == 0x23) { uint len = U32(); b = len == uint.MaxValue ? null : Bytes((int)len); }
                else if (t.Len == 0xFFFF) b = ReadPlp();
                else { int len = U16(); b = len == 0xFFFF ? null : Bytes(len); }
                if (b == null || t.Type == 0xA5) return b;
                return (t.Type == 0xE7 || t.Type == 0xEF || t.Type == 0x63 ? Encoding.Unicode : Ansi).GetString(b);
        }
        int n = t.Fixed ? t.Len : U8();
        if (n == 0) return null;
        b = Bytes(n);
        switch (t.Type)
        {
            case 0x26: return n == 1 ? b[0] : n == 2 ? BitConverter.ToInt16(b, 0) : n == 4 ? BitConverter.ToInt32(b, 0) : (object)BitConverter.ToInt64(b, 0);
            case 0x68: return b[0] != 0;
            case 0x6D: return n == 4 ? BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
            case 0x24: return new Guid(b);
            case 0x6F:
                if (n == 4) return Epoch.AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2));
                return Epoch.AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds((int)(BitConverter.ToUInt32(b, 4) / 0.3 + 0.5));
            case 0x2A:
                long time = 0;
                for (int i = n - 4; i >= 0; i--) time = time * 256 + b[i];
                int days = b[n - 3] | b[n - 2] << 8 | b[n - 1] << 16;
                return new DateTime(days * TimeSpan.TicksPerDay + time * Pow10(7 - t.Scale));
            default: // 0x6C, 0x6A: sign, then the magnitude little-endian
                var m = new byte[16];
                Array.Copy(b, 1, m, 0, Math.Min(16, n - 1));
                // Magnitudes needing more than 96 bits are rejected, though SQL Server's numeric
                // holds up to 38 digits.
                if (BitConverter.ToUInt32(m, 12) != 0) throw new OverflowException("numeric parameter out of range");
                return new decimal(BitConverter.ToInt32(m, 0), BitConverter.ToInt32(m, 4), BitConverter.ToInt32(m, 8), b[0] == 0, t.Scale);
        }
    }

    void WriteTypeInfo(TypeInfo t)
    {
        U8w(t.Type);
        switch (t.Type)
        {
            case 0x6C: case 0x6A: U8w(t.Len); U8w(t.Prec); U8w(t.Scale); break;
            case 0x2A: U8w(t.Scale); break;
            case 0xE7: case 0xA7: case 0xEF: case 0xAF: U16w(t.Len); w.Write(t.Coll ?? Coll); break;
            case 0xA5: U16w(t.Len); break;
            default: U8w(t.Len); break;
        }
    }

    void WriteValue(TypeInfo t, object v)
    {
        switch (t.Type)
        {
            case 0xE7: case 0xA7: case 0xEF: case 0xAF: case 0xA5:
                byte[] b = v == null ? null : v as byte[] ?? (t.Type == 0xA7 || t.Type == 0xAF ? Ansi : Encoding.Unicode).GetBytes(Str(v));
                if (t.Len == 0xFFFF) // PLP: total length, one chunk, terminator
                {
                    if (b == null) { w.Write(ulong.MaxValue); return; }
                    w.Write((ulong)b.Length);
                    if (b.Length > 0) { w.Write(b.Length); w.Write(b); }
                    w.Write(0);
                    return;
                }
                if (b == null) { U16w(0xFFFF); return; }
                int len = Math.Min(b.Length, t.Len);
                U16w(len); w.Write(b, 0, len);
                return;
        }
        if (v == null) { U8w(0); return; }
        switch (t.Type)
        {
            case 0x26:
                long x = Convert.ToInt64(v, Inv);
                U8w(t.Len);
                for (int i = 0; i < t.Len; i++) U8w((int)(x >> 8 * i));
                break;
            case 0x68: U8w(1); U8w(Convert.ToBoolean(v, Inv) ? 1 : 0); break;
            case 0x6D:
                U8w(t.Len);
                if (t.Len == 4) w.Write(Convert.ToSingle(v, Inv)); else w.Write(Convert.ToDouble(v, Inv));
                break;
            case 0x24: U8w(16); w.Write(v is Guid g ? g.ToByteArray() : Guid.Parse(Str(v)).ToByteArray()); break;
            case 0x6F:
                var d = Convert.ToDateTime(v, Inv);
                int days = (d.Date - Epoch).Days;
                if (t.Len == 4) { U8w(4); U16w(days); U16w((int)d.TimeOfDay.TotalMinutes); break; }
                long ticks = (long)(d.TimeOfDay.Ticks / 10000.0 * 0.3 + 0.5);
                if (ticks >= 300L * 86400) { days++; ticks = 0; }
                U8w(8); w.Write(days); w.Write((uint)ticks);
                break;
            case 0x2A:
                var dt = Convert.ToDateTime(v, Inv);
                int tlen = t.Scale <= 2 ? 3 : t.Scale <= 4 ? 4 : 5;
                long time = dt.TimeOfDay.Ticks / Pow10(7 - t.Scale);
                U8w(tlen + 3);
                for (int i = 0; i < tlen; i++) U8w((int)(time >> 8 * i));
                int dd = (int)(dt.Date.Ticks / TimeSpan.TicksPerDay);
                U8w(dd); U8w(dd >> 8); U8w(dd >> 16);
                break;
            default: // 0x6C, 0x6A
                decimal m = Math.Round(Convert.ToDecimal(v, Inv), Math.Min((int)t.Scale, 28));
                U8w(t.Len); U8w(m < 0 ? 0 : 1);
                m = Math.Abs(m);
                for (int i = 0; i < t.Scale; i++) m *= 10;
                int[] bits = decimal.GetBits(decimal.Truncate(m));
                var mag = new byte[16];
                for (int i = 0; i < 3; i++) BitConverter.GetBytes(bits[i]).CopyTo(mag, 4 * i);
                w.Write(mag, 0, t.Len - 1);
                break;
        }
    }

    static string Str(object v) => v as string ?? (v is IFormattable f ? f.ToString(null, Inv) : v.ToString());

    static long Pow10(int n) => (long)Math.Pow(10, n);

    // ---- reading the request ----

    void SkipHeaders() { int total = (int)U32(); pos = total >= 4 && total <= req.Length ? total : 0; } // ALL_HEADERS

    byte[] ReadPlp()
    {
        ulong total = U64();
        if (total == ulong.MaxValue) return null;
        var m = new MemoryStream();
        for (int n; (n = (int)U32()) != 0; ) m.Write(Bytes(n), 0, n);
        return m.ToArray();
    }

    byte[] Bytes(int n)
    {
        if (n < 0 || pos + n > req.Length) throw new InvalidDataException("request ends early");
        var b = new byte[n];
        Buffer.BlockCopy(req, pos, b, 0, n);
        pos += n;
        return b;
    }

    byte U8() => Bytes(1)[0];
    int U16() => BitConverter.ToUInt16(Bytes(2), 0);
    uint U32() => BitConverter.ToUInt32(Bytes(4), 0);
    ulong U64() => BitConverter.ToUInt64(Bytes(8), 0);
}
