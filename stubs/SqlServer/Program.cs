// Stand-in for SQL Server, which cannot be had here: the command line.
//   mono SqlServer.exe --port N --db FILE [--schema FILE]
// A new database file gets the schema file loaded (batches split on GO lines); then it serves until killed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn;

public static class Program
{
    public static int Main(string[] args)
    {
        int port = 0;
        string db = null, schema = null;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--port": port = int.Parse(args[i + 1]); break;
                case "--db": db = args[i + 1]; break;
                case "--schema": schema = args[i + 1]; break;
                default: return Usage();
            }
        }
        if (db == null || args.Length % 2 != 0) return Usage();
        if (schema != null && !File.Exists(db))
        {
            string error;
            try { error = LoadSchema(db, schema); }
            catch (Exception e) { error = schema + ": " + e.Message; }
            if (error != null)
            {
                Console.Error.WriteLine(error);
                try { File.Delete(db); } catch { } // so that the next start loads it again
                return 1;
            }
        }
        TdsServer server;
        try { server = TdsServer.Start(port, db); }
        catch (SocketException e) { Console.Error.WriteLine("cannot listen: " + e.Message); return 1; }
        Console.WriteLine("listening on 127.0.0.1:" + server.Port);
        Console.Out.Flush();
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    static int Usage()
    {
        Console.Error.WriteLine("usage: mono SqlServer.exe --port N --db FILE [--schema FILE]");
        return 1;
    }

    /// <summary>Runs the schema file batch by batch in one engine session; returns the first error, or null.</summary>
    static string LoadSchema(string db, string schema)
    {
        var lines = new List<string>(File.ReadAllLines(schema)) { "GO" };
        var batch = new StringBuilder();
        int start = 1;
        using (var session = new EngineSession(db))
        {
            for (int i = 0; i < lines.Count; i++)
            {
                if (!lines[i].Trim().Equals("GO", StringComparison.OrdinalIgnoreCase)) { batch.AppendLine(lines[i]); continue; }
                string sql = batch.ToString();
                batch.Clear();
                if (sql.Trim().Length > 0)
                {
                    string error;
                    try { error = session.ExecuteBatch(sql, new List<SqlParam>())?.Error?.Message; }
                    catch (Exception e) { error = e.Message; }
                    if (error != null) return schema + ": the batch at line " + start + " failed: " + error;
                }
                start = i + 2;
            }
        }
        return null;
    }
}
