/*
 * Reads and writes one row of the abglicensedocu table keyed by lidocuno. GetItem fetches the row
 * with a parameterized query and converts it to XML through ConvertXml.NodesToAttributes2.
 * SaveItem takes the first rs:data/z:row of the posted document, inserts, updates or deletes by
 * its editmode, and returns "ok" with the key or "10".
 */
using System;
using System.Xml;
using System.Data.SqlClient;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;

namespace renrato.Components.SG
{
    /// <summary>
    /// Summary description for Verplidocu.
    /// </summary>
    public class Verplidocu
    {
        /// <summary>
        /// Both methods are static, so no instance is needed to use them.
        /// </summary>
        public Verplidocu()
        {
        }


        /// <summary>
        /// A null lidocuno is sent as an empty string; any exception gives an empty string instead
        /// of XML.
        /// </summary>
        public static string GetItem(string lidocuno, string DBStr)
        {
            string sqlstr = "";

            try
            {
                sqlstr = "select * from abglicensedocu where lidocuno=@lidocuno";
                System.Data.DataSet ds = SqlHelper.ExecuteDataset(DBStr, System.Data.CommandType.Text, sqlstr,
                    new SqlParameter[] { new SqlParameter("@lidocuno", lidocuno ?? "") });
                return ConvertXml.NodesToAttributes2(ds);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Runs a single statement on a plain command from GetCommand1, with no commit or rollback
        /// around it.
        /// </summary>
        public static string SaveItem(XmlDocument TmpXmlDocument, string DBStr)
        {
            #region 提单文件档增改删
            XmlElement myelement;
            string lidocuno = "";
            string tmpxml = "";
            string xCmdStr = "";

            SqlCommand xCmd = SqlHelper.GetCommand1(DBStr);

            try
            {
                // Single quotes are doubled before parsing so attribute values fit inside the SQL
                // '...' literals.
                tmpxml = TmpXmlDocument.InnerXml.Replace("'", "''");
                XmlDocument myXmlDocument = new XmlDocument();
                myXmlDocument.LoadXml(tmpxml);
                XmlNamespaceManager myNamespaceManager = ConvertXml.getNamespaceManager_rsz(myXmlDocument.NameTable);
                myelement = (XmlElement)myXmlDocument.SelectSingleNode("//rs:data/z:row", myNamespaceManager);

                lidocuno = myelement.GetAttribute("lidocuno");


                // editmode "1" inserts, "2" rewrites only lidocudesc and lasteditby with
                // lasteditdt from getdate(), "3" deletes; any other value runs nothing yet still
                // returns "ok".
                switch (myelement.GetAttribute("editmode"))
                {
                    #region 增加
                    case "1":
                        xCmdStr = "insert abglicensedocu(lidocuno,lidocudesc,createby,lasteditby) values('"
                            + myelement.GetAttribute("lidocuno") + "',N'"
                            + myelement.GetAttribute("lidocudesc") + "',N'"
                            + myelement.GetAttribute("createby") + "',N'"
                            + myelement.GetAttribute("lasteditby") + "')";
                        xCmd.CommandText = xCmdStr;
                        xCmd.ExecuteNonQuery();
                        break;
                    #endregion
                    #region 修改
                    case "2":
                        xCmdStr = "update abglicensedocu set lidocudesc=N'" + myelement.GetAttribute("lidocudesc")
                            + "',lasteditby=N'" + myelement.GetAttribute("lasteditby")
                            + "',lasteditdt=getdate() where lidocuno=N'" + myelement.GetAttribute("lidocuno") + "'";
                        xCmd.CommandText = xCmdStr;
                        xCmd.ExecuteNonQuery();
                        break;
                    #endregion
                    #region 删除
                    case "3":
                        xCmdStr = "delete abglicensedocu where lidocuno=N'" + myelement.GetAttribute("lidocuno") + "'";
                        xCmd.CommandText = xCmdStr;
                        xCmd.ExecuteNonQuery();
                        break;
                    #endregion

                }
                #endregion
                SqlHelper.EndCommand(xCmd);
                // lidocuno still holds doubled quotes from the escaping, so they are halved for
                // the reply: a'b comes back as "oka'b".
                return "ok" + lidocuno.Replace("''", "'");
            }
            catch
            {
                // Any failure, including a missing row element, ends the command and returns "10".
                SqlHelper.EndCommand(xCmd);
                return "10";
            }
        }


    }
}
