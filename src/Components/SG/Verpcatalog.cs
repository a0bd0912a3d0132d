/*
 * Reads and writes one row of the abgcatalog table keyed by catalogno. GetItem fetches the row
 * with a parameterized query and turns the DataSet into XML through ConvertXml.NodesToAttributes2.
 * SaveItem takes the first rs:data/z:row of the posted document, inserts, updates or deletes by
 * its editmode, and reports "ok" with the key or "10" on any failure.
 */
using System;
using System.Xml;
using System.Data.SqlClient;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;

namespace renrato.Components.SG
{
    /// <summary>
    /// Summary description for Verpcatalog.
    /// </summary>
    public class Verpcatalog
    {
        /// <summary>
        /// Both methods are static, so no instance is needed to use them.
        /// </summary>
        public Verpcatalog()
        {
        }


        /// <summary>
        /// A null catalogno is sent as an empty string; any exception gives an empty string instead
        /// of XML.
        /// </summary>
        public static string GetItem(string catalogno, string DBStr)
        {
            string sqlstr = "";

            try
            {
                sqlstr = "select * from abgcatalog where catalogno=@catalogno";
                System.Data.DataSet ds = SqlHelper.ExecuteDataset(DBStr, System.Data.CommandType.Text, sqlstr,
                    new SqlParameter[] { new SqlParameter("@catalogno", catalogno ?? "") });
                return ConvertXml.NodesToAttributes2(ds);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Runs one statement on a plain command from GetCommand1 with no commit or rollback, so
        /// each save is a single insert, update or delete.
        /// </summary>
        public static string SaveItem(XmlDocument TmpXmlDocument, string DBStr)
        {
            #region 生产目录档增改删
            XmlElement myelement;
            string catalogno = "";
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

                catalogno = myelement.GetAttribute("catalogno");


                // editmode "1" inserts, "2" rewrites catalogshort, catalogdesc and lasteditby and
                // sets lasteditdt with getdate(), "3" deletes; any other value runs nothing yet
                // still returns "ok".
                switch (myelement.GetAttribute("editmode"))
                {
                    #region 增加
                    case "1":
                        xCmdStr = "insert abgcatalog(catalogno,catalogshort,catalogdesc,createby,lasteditby) values('"
                            + myelement.GetAttribute("catalogno") + "',N'"
                            + myelement.GetAttribute("catalogshort") + "',N'"
                            + myelement.GetAttribute("catalogdesc") + "',N'"
                            + myelement.GetAttribute("createby") + "',N'"
                            + myelement.GetAttribute("lasteditby") + "')";
                        xCmd.CommandText = xCmdStr;
                        xCmd.ExecuteNonQuery();
                        break;
                    #endregion
                    #region 修改
                    case "2":
                        xCmdStr = "update abgcatalog set catalogshort=N'" + myelement.GetAttribute("catalogshort")
                            + "',catalogdesc=N'" + myelement.GetAttribute("catalogdesc")
                            + "',lasteditby=N'" + myelement.GetAttribute("lasteditby")
                            + "',lasteditdt=getdate() where catalogno=N'" + myelement.GetAttribute("catalogno") + "'";
                        xCmd.CommandText = xCmdStr;
                        xCmd.ExecuteNonQuery();
                        break;
                    #endregion
                    #region 删除
                    case "3":
                        xCmdStr = "delete abgcatalog where catalogno=N'" + myelement.GetAttribute("catalogno") + "'";
                        xCmd.CommandText = xCmdStr;
                        xCmd.ExecuteNonQuery();
                        break;
                    #endregion

                }
                #endregion
                SqlHelper.EndCommand(xCmd);
                // catalogno still holds the doubled quotes from the escaping, so they are halved
                // for the reply: a key a'b went to SQL as a''b and comes back as "oka'b", with no
                // separator after "ok".
                return "ok" + catalogno.Replace("''", "'");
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
