using renrato.Components.common;
using com.midarex.elvavan.DataAccessLayer;

namespace renrato.Components.SY
{
    /// <summary>Runs after a save's commit: a record whose approval flow applies is not done (dook=0).</summary>
    public class VasyDoFlow
    {
        private string funcno, DBStr, table, keyfld, keyvalue;

        public VasyDoFlow(string funcno, string DBStr, string table, string keyfld, string keyvalue, string flowtype, string editmode)
        {
            this.funcno = funcno; this.DBStr = DBStr; this.table = table; this.keyfld = keyfld;
            this.keyvalue = keyvalue;
        }

        /// <summary>
        /// The save is committed already: a failing flow step does not fail it (its dook and alert were
        /// set inside the save's transaction), so nothing is thrown from here.
        /// </summary>
        public void DoWithFlow()
        {
            System.Data.SqlClient.SqlCommand cmd = null;
            try
            {
                cmd = SqlHelper.GetCommand1(DBStr);
                cmd.Parameters.AddWithValue("@keyvalue", keyvalue);
                string strcon = keyfld + "=@keyvalue";
                cmd.CommandText = "select count(*) from " + table + " where " + strcon;
                if ((int)cmd.ExecuteScalar() > 0 && !DataTools.IsNoByFlow(funcno, DBStr, strcon, table, cmd))
                {
                    cmd.CommandText = "update " + table + " set dook=0 where " + strcon;
                    cmd.ExecuteNonQuery();
                }
            }
            catch
            {
            }
            finally
            {
                SqlHelper.EndCommand(cmd);
            }
        }
    }
}
