using System.Data.SqlClient;

namespace renrato.Components.common
{
    /// <summary>The steps of the approval flows (asyflow) behind the alerts (asyalert).</summary>
    public class VasyAlert
    {
        protected string DBStr = "";

        public VasyAlert() {}

        public string setDBStr
        {
            set { DBStr = value; }
        }

        /// <summary>The dotype of the first step (lowest sortno) of funcno's flow of flowType; "" when there is none.</summary>
        public string GetNextFlow(SqlCommand cmd, string funcno, string flowType)
        {
            SqlCommand c = cmd.Clone();
            c.CommandType = System.Data.CommandType.Text;
            c.Parameters.Clear();
            c.CommandText = "select top 1 dotype from asyflow where funcno=@funcno and flowtype=@flowtype order by sortno";
            c.Parameters.AddWithValue("@funcno", funcno);
            c.Parameters.AddWithValue("@flowtype", flowType);
            object o = c.ExecuteScalar();
            return o == null ? "" : o.ToString();
        }
    }
}
