using System;
using System.Data.SqlClient;

namespace renrato.Components.SY
{
    /// <summary>Document numbers drawn from asyseqno.</summary>
    public class VasySeqNo
    {
        private string DBStr = "";

        public VasySeqNo() {}

        public string setDBStr
        {
            set { DBStr = value; }
        }

        /// <summary>
        /// The next number of seqtype inside cmd's transaction: the seqtype's prefix, yyMMdd of date and
        /// a four-digit counter that starts at 0001 each day.
        /// </summary>
        public string NextSeqno(string seqtype, DateTime date, SqlCommand cmd)
        {
            SqlCommand c = cmd.Clone();
            c.CommandType = System.Data.CommandType.Text;
            c.Parameters.Clear();
            c.CommandText = "update asyseqno set seqdate=@seqdate,seqno=0 where seqtype=@seqtype and seqdate<>@seqdate;" +
                "update asyseqno set seqno=seqno+1 where seqtype=@seqtype;" +
                "select prefix,seqno from asyseqno where seqtype=@seqtype";
            c.Parameters.AddWithValue("@seqtype", seqtype);
            c.Parameters.AddWithValue("@seqdate", date.ToString("yyMMdd"));
            using (SqlDataReader r = c.ExecuteReader())
            {
                r.Read();
                return r.GetString(0) + date.ToString("yyMMdd") + Convert.ToInt32(r.GetValue(1)).ToString("0000");
            }
        }
    }
}
