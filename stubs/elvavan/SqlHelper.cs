// Replacement of the outside library com.midarex.elvavan (its data-access helper), which can't be had here.
// Only the members that the project calls, doing the work on System.Data.SqlClient.
using System.Data;
using System.Data.SqlClient;

namespace com.midarex.elvavan.DataAccessLayer
{
    public static class SqlHelper
    {
        /// <summary>A command on a newly opened connection, with no transaction.</summary>
        public static SqlCommand GetCommand1(string connStr)
        {
            SqlConnection conn = new SqlConnection(connStr);
            conn.Open();
            SqlCommand cmd = conn.CreateCommand();
            cmd.CommandType = CommandType.Text;
            return cmd;
        }

        /// <summary>A command on a newly opened connection inside a new transaction.</summary>
        public static SqlCommand GetTranCommand1(string connStr)
        {
            SqlCommand cmd = GetCommand1(connStr);
            cmd.Transaction = cmd.Connection.BeginTransaction();
            return cmd;
        }

        /// <summary>Closes the command's connection.</summary>
        public static void EndCommand(SqlCommand cmd)
        {
            if (cmd == null) return;
            if (cmd.Connection != null) cmd.Connection.Close();
            cmd.Dispose();
        }

        /// <summary>Commits the command's transaction and closes its connection.</summary>
        public static void SqlCommit(SqlCommand cmd)
        {
            if (cmd.Transaction != null && cmd.Transaction.Connection != null) cmd.Transaction.Commit();
            EndCommand(cmd);
        }

        /// <summary>Rolls back the command's transaction, if it is still open, and closes its connection.</summary>
        public static void SqlRollback(SqlCommand cmd)
        {
            if (cmd == null) return;
            if (cmd.Transaction != null && cmd.Transaction.Connection != null
                && cmd.Connection != null && cmd.Connection.State == ConnectionState.Open)
                cmd.Transaction.Rollback();
            EndCommand(cmd);
        }

        public static DataSet ExecuteDataset(string connStr, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            SqlCommand cmd = GetCommand1(connStr);
            try
            {
                cmd.CommandType = commandType;
                cmd.CommandText = commandText;
                if (commandParameters != null)
                    foreach (SqlParameter p in commandParameters) cmd.Parameters.Add(p);
                DataSet ds = new DataSet();
                new SqlDataAdapter(cmd).Fill(ds);
                cmd.Parameters.Clear();
                return ds;
            }
            finally
            {
                EndCommand(cmd);
            }
        }

        /// <summary>Runs a stored procedure with the values given by position (exec name @p0,@p1,...).</summary>
        public static DataSet ExecuteDataset(string connStr, string spName, params object[] parameterValues)
        {
            SqlParameter[] ps = new SqlParameter[parameterValues == null ? 0 : parameterValues.Length];
            string[] names = new string[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                names[i] = "@p" + i;
                ps[i] = new SqlParameter(names[i], parameterValues[i] ?? System.DBNull.Value);
            }
            return ExecuteDataset(connStr, CommandType.Text, "exec " + spName + " " + string.Join(",", names), ps);
        }
    }
}
