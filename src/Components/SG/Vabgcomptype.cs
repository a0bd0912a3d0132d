/*
 * Reads and writes rows of table abgcomptype for the item and save pages. GetItem selects one
 * component type, or all of them, and returns rowset XML built by ConvertXml. SaveItem takes the
 * first z:row of a posted rowset document and inserts, updates or deletes the type according to
 * its editmode attribute. Both methods take the connection string as an argument and report
 * failure through their return values instead of throwing.
 */
using System;
using System.Xml;
using System.Data.SqlClient;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;

namespace renrato.Components.SG
{
    /// <summary>
    /// Component types (abgcomptype).
    /// </summary>
    public class Vabgcomptype
    {
        public Vabgcomptype()
        {
        }

        /// <summary>The component type of cotpno, or every one when cotpno is empty, as rowset XML; "" on failure.</summary>
        public static string GetItem(string cotpno, string DBStr)
        {
            try
            {
                // The @cotpno='' test makes an empty code match every row: cotpno "" lists all
                // types in code order, while "A1" lists only rows whose code is A1.
                string sqlstr = "select * from abgcomptype where cotpno=@cotpno or @cotpno='' order by cotpno";
                System.Data.DataSet ds = SqlHelper.ExecuteDataset(DBStr, System.Data.CommandType.Text, sqlstr,
                    new SqlParameter[] { new SqlParameter("@cotpno", cotpno ?? "") });
                return ConvertXml.NodesToAttributes2(ds);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>Adds (editmode 1), changes (2) or deletes (3) the component type of the first row.</summary>
        public static string SaveItem(XmlDocument TmpXmlDocument, string DBStr)
        {
            XmlElement myelement;
            string cotpno = "";
            // The command is created before the try, so both the success path and the failure path
            // can pass it to SqlHelper.EndCommand.
            SqlCommand xCmd = SqlHelper.GetCommand1(DBStr);

            try
            {
                XmlNamespaceManager myNamespaceManager = ConvertXml.getNamespaceManager_rsz(TmpXmlDocument.NameTable);
                // Only the first z:row is used. If the document has no such row, myelement is null
                // and the next line throws, which makes the method return "10".
                myelement = (XmlElement)TmpXmlDocument.SelectSingleNode("//rs:data/z:row", myNamespaceManager);
                // XmlElement.GetAttribute gives "" for a missing attribute, so absent fields are
                // stored as empty strings, not NULL.
                cotpno = myelement.GetAttribute("cotpno");
                xCmd.Parameters.AddWithValue("@cotpno", cotpno);
                xCmd.Parameters.AddWithValue("@cotpdesc", myelement.GetAttribute("cotpdesc"));
                xCmd.Parameters.AddWithValue("@createby", myelement.GetAttribute("createby"));
                xCmd.Parameters.AddWithValue("@lasteditby", myelement.GetAttribute("lasteditby"));

                // An editmode other than 1, 2 or 3 runs no statement but still returns "ok" plus
                // the code.
                switch (myelement.GetAttribute("editmode"))
                {
                    case "1":
                        xCmd.CommandText = "insert abgcomptype(cotpno,cotpdesc,createby,lasteditby) values(@cotpno,@cotpdesc,@createby,@lasteditby)";
                        xCmd.ExecuteNonQuery();
                        break;
                    case "2":
                        // The update never touches createby, and it stamps lasteditdt with the
                        // database server's clock.
                        xCmd.CommandText = "update abgcomptype set cotpdesc=@cotpdesc,lasteditby=@lasteditby,lasteditdt=getdate() where cotpno=@cotpno";
                        xCmd.ExecuteNonQuery();
                        break;
                    case "3":
                        xCmd.CommandText = "delete abgcomptype where cotpno=@cotpno";
                        xCmd.ExecuteNonQuery();
                        break;
                }
                SqlHelper.EndCommand(xCmd);
                // On success the result is "ok" followed by the code, for example "okA1"; any
                // exception gives "10".
                return "ok" + cotpno;
            }
            catch
            {
                SqlHelper.EndCommand(xCmd);
                return "10";
            }
        }
    }
}
