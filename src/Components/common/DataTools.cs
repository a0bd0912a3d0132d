using System.Data;
using System.Data.SqlClient;

namespace renrato.Components.common
{
    public class DataTools
    {
        /// <summary>
        /// True when no step of funcno's approval flow (asyflow) applies to the record "table where strcon".
        /// A step with an empty flowcon applies to every record; otherwise the record must meet flowcon.
        /// Runs on cmd's connection and transaction; cmd itself is left as it was.
        /// </summary>
        public static bool IsNoByFlow(string funcno, string DBStr, string strcon, string table, SqlCommand cmd)
        {
            SqlCommand c = cmd.Clone();
            c.CommandType = CommandType.Text;
            c.CommandText = "select flowcon from asyflow where funcno=@flowfuncno order by sortno";
            c.Parameters.AddWithValue("@flowfuncno", funcno);
            DataTable flows = new DataTable();
            new SqlDataAdapter(c).Fill(flows);
            foreach (DataRow row in flows.Rows)
            {
                string flowcon = row[0] == System.DBNull.Value ? "" : ((string)row[0]).Trim();
                if (flowcon == "") return false;
                c.CommandText = "select count(*) from " + table + " where (" + strcon + ") and (" + flowcon + ")";
                if ((int)c.ExecuteScalar() > 0) return false;
            }
            return true;
        }
    }
}
