/*
 * Reads and writes one district row keyed by distno. GetItem reads from the asgdistrict_v view
 * with a parameterized query and converts the DataSet to XML through
 * ConvertXml.NodesToAttributes2, while SaveItem writes to the abgdistrict table. The save takes
 * the first rs:data/z:row of the posted document and inserts, updates or deletes by its editmode.
 */
using System;
using System.Xml;
using System.Data.SqlClient;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;

namespace renrato.Components.SG
{
    /// <summary>
    /// Summary description for Verpdistrict.
    /// </summary>
    public class Verpdistrict
    {
        /// <summary>
        /// Both methods are static, so no instance is needed to use them.
        /// </summary>
        public Verpdistrict()
        {
        }


        /// <summary>
        /// A null distno is sent as an empty string; any exception gives an empty string instead of
        /// XML.
        /// </summary>
        public static string GetItem(string distno, string DBStr)
        {
            string sqlstr = "";

            try
            {
                sqlstr = "select * from asgdistrict_v where distno=@distno";
                System.Data.DataSet ds = SqlHelper.ExecuteDataset(DBStr, System.Data.CommandType.Text, sqlstr,
                    new SqlParameter[] { new SqlParameter("@distno", distno ?? "") });
                return ConvertXml.NodesToAttributes2(ds);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Runs a single statement on a plain command from GetCommand1 with no commit or rollback,
        /// and returns "ok" with the key or "10" on any failure.
        /// </summary>
        public static string SaveItem(XmlDocument TmpXmlDocument, string DBStr)
        {
            #region 区域档增改删
            XmlElement myelement;
            string distno = "";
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

                distno = myelement.GetAttribute("distno");


                // editmode "1" inserts, "2" rewrites distdesc, disttpno and lasteditby with
                // lasteditdt from getdate(), "3" deletes; any other value runs nothing yet still
                // returns "ok".
                switch (myelement.GetAttribute("editmode"))
                {
                    #region 增加
                    case "1":
                        xCmdStr = "insert abgdistrict(distno,distdesc,disttpno,createby,lasteditby) values('"
                            + myelement.GetAttribute("distno") + "',N'"
                            + myelement.GetAttribute("distdesc") + "',N'"
                            + myelement.GetAttribute("disttpno") + "',N'"
                            + myelement.GetAttribute("createby") + "',N'"
                            + myelement.GetAttribute("lasteditby") + "')";
                        xCmd.CommandText = xCmdStr;
                        xCmd.ExecuteNonQuery();
                        break;
                    #endregion
                    #region 修改
                    case "2":
                        xCmdStr = "update abgdistrict set distdesc=N'" + myelement.GetAttribute("distdesc")
                            + "',disttpno=N'" + myelement.GetAttribute("disttpno")
                            + "',lasteditby=N'" + myelement.GetAttribute("lasteditby")
                            + "',lasteditdt=getdate() where distno=N'" + myelement.GetAttribute("distno") + "'";
                        xCmd.CommandText = xCmdStr;
                        xCmd.ExecuteNonQuery();
                        break;
                    #endregion
                    #region 删除
                    case "3":
                        xCmdStr = "delete abgdistrict where distno=N'" + myelement.GetAttribute("distno") + "'";
                        xCmd.CommandText = xCmdStr;
                        xCmd.ExecuteNonQuery();
                        break;
                    #endregion

                }
                #endregion
                SqlHelper.EndCommand(xCmd);
                // distno still holds doubled quotes from the escaping, so they are halved for the
                // reply: a key a'b was sent as a''b and comes back as "oka'b".
                return "ok" + distno.Replace("''", "'");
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
