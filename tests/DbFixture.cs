using System;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using SqlServerStandIn;

namespace renrato.Tests
{
    /// <summary>
    /// A new database for a test class: the SQL Server stand-in on a free 127.0.0.1 port with a new
    /// file, and db/schema.sql loaded into it through SqlClient.
    /// </summary>
    public class DbFixture : IDisposable
    {
        public readonly string DBStr;
        private readonly TdsServer server;
        private readonly string file = Path.Combine(Path.GetTempPath(), "sgtest-" + Guid.NewGuid().ToString("N") + ".db");

        public DbFixture()
        {
            server = TdsServer.Start(0, file);
            DBStr = "Data Source=127.0.0.1," + server.Port + ";Initial Catalog=erp;User ID=sa;Password=sa";
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "db", "schema.sql"))) dir = Path.GetDirectoryName(dir);
            string schema = File.ReadAllText(Path.Combine(dir, "db", "schema.sql"));
            foreach (string batch in Regex.Split(schema, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                if (batch.Trim().Length > 0) Exec(batch);
        }

        /// <summary>Runs T-SQL and returns the rows it touched.</summary>
        public int Exec(string sql)
        {
            using (SqlConnection conn = new SqlConnection(DBStr))
            {
                conn.Open();
                return new SqlCommand(sql, conn).ExecuteNonQuery();
            }
        }

        /// <summary>The first column of the first row of a query, null when there is no row.</summary>
        public object Scalar(string sql)
        {
            using (SqlConnection conn = new SqlConnection(DBStr))
            {
                conn.Open();
                return new SqlCommand(sql, conn).ExecuteScalar();
            }
        }

        public void Dispose()
        {
            SqlConnection.ClearAllPools();
            server.Dispose();
            foreach (string f in new[] { file, file + "-wal", file + "-shm" })
                if (File.Exists(f)) File.Delete(f);
        }
    }
}
