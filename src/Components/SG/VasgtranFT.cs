/*
 * Reads and saves a two-level record: a header row in asgtranfth and its item rows in asgtranfti,
 * both keyed by ftno. GetItem runs two parameterized queries on one command, the header from the
 * asgtranftList_v view and the items joined to part and unit names, and merges the two DataSets
 * into one XML string through ConvertXml.AddChildNodes2. SaveItem takes a document whose first
 * rs:data/z:row is the header and whose nested z:row elements are items, and applies each row's
 * editmode on one command that is committed at the end or rolled back on any exception. After the
 * rows it either sets dook=1 on the header or writes an asyalert row, commits, and then hands the
 * record to VasyDoFlow. Both methods report failure through their return string instead of
 * throwing.
 */
using System;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;
using renrato.Components.SY;

namespace renrato.Components.SG
{
    /// <summary>
    /// Summary description for VasgtranFT.
    /// </summary>
    public class VasgtranFT
    {
        /// <summary>
        /// Function code passed to DataTools.IsNoByFlow, VasyAlert.GetNextFlow and VasyDoFlow; the
        /// asyalert SQL below repeats the same text as a literal instead of reading this constant,
        /// so the two must change together.
        /// </summary>
        private const string Funcno = "SG_REF_TRANFT";

        public static string GetItem(string Ftno, string DBStr)
        {
            //获取发倒料单
            DataSet ds = new DataSet();
            DataSet ds2 = new DataSet();
            string sqlstr = "";

            SqlCommand xCmd = SqlHelper.GetCommand1(DBStr);
            try
            {
                SqlDataAdapter thisAdapter = new SqlDataAdapter();
                xCmd.CommandType = CommandType.Text;
                // Both queries share this one @ftno parameter, which is why only CommandText
                // changes between them; a null Ftno is sent as an empty string and matches no
                // rows.
                xCmd.Parameters.AddWithValue("@ftno", Ftno ?? "");
                #region 发倒料单头
                sqlstr = "select * from asgtranftList_v where ftno=@ftno";
                xCmd.CommandText = sqlstr;
                thisAdapter.SelectCommand = xCmd;
                thisAdapter.Fill(ds);
                #endregion
                #region 发倒料单身
                sqlstr = "select a.*,b.seapartdesc as partdesc,c.unitdesc from asgtranfti a left outer join abaseapart b on a.partno=b.seapartno " +
                         "left outer join abaunit c on b.seaunit=c.unitno where ftno=@ftno order by sortno";
                xCmd.CommandText = sqlstr;
                // The adapter still holds xCmd as its SelectCommand, so this second Fill runs the
                // item query with the same @ftno value, with items ordered by sortno.
                thisAdapter.Fill(ds2);
                #endregion

                SqlHelper.EndCommand(xCmd);
                return ConvertXml.AddChildNodes2(ds, ds2);
            }
            catch
            {
                // Any exception ends the command and gives an empty string instead of XML.
                SqlHelper.EndCommand(xCmd);
                return "";
            }
        }

        /// <summary>
        /// Returns "ok:" followed by the record number on success, or one of the codes "10", "20",
        /// "30" or "40" after a rollback. The header row's editmode decides the header action,
        /// whether items are processed and which approval step follows; each item row carries its
        /// own editmode.
        /// </summary>
        public static string SaveItem(XmlDocument TmpXmlDocument, string DBStr)
        {
            bool Ishavenoflow = false;

            XmlElement myelement, Hmyelement, currNode;
            XmlNodeList myelements;
            string mycode = "";
            string myxml = "";
            string editmode = "";
            string ftno = "";
            DateTime dodt;

            SqlCommand xCmd = SqlHelper.GetTranCommand1(DBStr);

            try
            {
                // Every single quote in the incoming XML is doubled before parsing, so attribute
                // values can sit inside the '...' literals of the SQL built below: a value a'b
                // reaches SQL as 'a''b'.
                myxml = TmpXmlDocument.InnerXml.Replace("'", "''");
                XmlDocument myXmlDocument = new XmlDocument();
                myXmlDocument.LoadXml(myxml);
                XmlNamespaceManager myNamespaceManager = ConvertXml.getNamespaceManager_rsz(myXmlDocument.NameTable);
                // Only the first top-level row is taken as the header; if there is none, myelement
                // is null and the next GetAttribute call throws, which lands in the rollback path.
                myelement = (XmlElement)myXmlDocument.SelectSingleNode("//rs:data/z:row", myNamespaceManager);
                Hmyelement = (XmlElement)myXmlDocument.SelectSingleNode("//rs:data/z:row/z:row", myNamespaceManager);

                //获取新编号
                if (myelement.GetAttribute("ftno").Trim().Length == 0)
                {
                    // When the header has no ftno, a new number is drawn from VasySeqNo for the
                    // key "ftno" and dated by dodt: an empty or non-date dodt falls back to the
                    // current time, otherwise only its first ten characters are parsed, so any
                    // time part is dropped.
                    if (myelement.GetAttribute("dodt").Length == 0) dodt = System.DateTime.Now;
                    else if (!TypeCheck.IsDate(myelement.GetAttribute("dodt"))) dodt = System.DateTime.Now;
                    else dodt = Convert.ToDateTime(TypeCheck.SubString(myelement.GetAttribute("dodt"), 0, 10));
                    // Only an empty dodt is written back, as yyyy-MM-dd, so the header insert has
                    // a date; a non-empty value that failed the date check is left as it was.
                    if (myelement.GetAttribute("dodt").Length == 0) myelement.SetAttribute("dodt", dodt.ToString("yyyy-MM-dd"));
                    VasySeqNo myseqclass = new VasySeqNo();
                    ftno = myseqclass.NextSeqno("ftno", dodt, xCmd);

                }
                else
                {
                    ftno = myelement.GetAttribute("ftno");
                }

                //获取本次操作类型和最新职工号;
                currNode = myelement;

                VasyAlert myalert = new VasyAlert();
                myalert.setDBStr = DBStr;

                // editmode is read once from the header here; currNode keeps the header because
                // myelement is reused for each item row below, and the approval step reads
                // createby and lasteditby from currNode.
                editmode = myelement.GetAttribute("editmode");

                #region 表头
                if (editmode != "1")
                {
                    Ishavenoflow = !DataTools.IsNoByFlow(Funcno, DBStr, "ftno='" + ftno + "'", "asgtranfth", xCmd);
                }

                // Header actions: "1" inserts under the possibly new ftno, "2" updates by the
                // row's own ftno attribute, "3" removes the alerts, header and items in one batch;
                // any other value leaves the header alone but still processes items.
                switch (myelement.GetAttribute("editmode"))
                {
                    case "1":
                        xCmd.CommandText = "insert asgtranfth(ftno,vendno,dodt,doby,remark,createby,lasteditby)  values('"
                            + ftno + "',N'"
                            + myelement.GetAttribute("vendno") + "',N'"
                            + TypeCheck.SubString(myelement.GetAttribute("dodt"), 0, 10) + "',N'"
                            + myelement.GetAttribute("doby") + "',N'"
                            + myelement.GetAttribute("remark") + "',N'"
                            + myelement.GetAttribute("createby") + "',N'"
                            + myelement.GetAttribute("lasteditby") + "')";

                        xCmd.ExecuteNonQuery();
                        break;
                    case "2":
                        xCmd.CommandText = "update asgtranfth set vendno=N'" + myelement.GetAttribute("vendno")
                            + "',dodt=N'" + TypeCheck.SubString(myelement.GetAttribute("dodt"), 0, 10)
                            + "',doby=N'" + myelement.GetAttribute("doby")
                            + "',remark=N'" + myelement.GetAttribute("remark")
                            + "',lasteditby =N'" + myelement.GetAttribute("lasteditby") + "',lasteditdt=getdate() "
                            + "where ftno=N'" + myelement.GetAttribute("ftno") + "' ";
                        xCmd.ExecuteNonQuery();

                        break;
                    case "3":
                        // The asyalert rows for this number go first, so no alert is left pointing
                        // at the deleted header.
                        xCmd.CommandText = "delete asyalert where funcno=N'SG_REF_TRANFT' and refno=N'" + ftno
                            + "';delete asgtranfth where ftno=N'" + myelement.GetAttribute("ftno")
                            + "';delete asgtranfti where ftno=N'" + myelement.GetAttribute("ftno") + "'";
                        xCmd.ExecuteNonQuery();
                        break;
                }
                #endregion
                #region 表身
                // Items are skipped on delete because the header branch already removed every
                // asgtranfti row for this ftno.
                if (editmode != "3")
                {
                    myelements = myXmlDocument.SelectNodes("//rs:data/z:row/z:row", myNamespaceManager);

                    for (int i = 0; i < myelements.Count; i++)
                    {
                        myelement = (XmlElement)myelements[i];

                        switch (myelement.GetAttribute("editmode"))
                        {
                            // Item editmode "0" changes only sortno, "1" inserts under the
                            // header's ftno, "2" rewrites the item and "3" deletes it; "0", "2"
                            // and "3" address the item by seqno alone, and other values are
                            // ignored.
                            case "0":
                                xCmd.CommandText = "update asgtranfti set sortno=N'"
                                    + myelement.GetAttribute("sortno") + "' where seqno=N'"
                                    + myelement.GetAttribute("seqno") + "'";
                                xCmd.ExecuteNonQuery();
                                break;
                            case "1":
                                xCmd.CommandText = "insert asgtranfti(ftno,partno,sortno,qty,oprice,remark)"
                                    + "values( '"
                                    + ftno + "',N'"
                                    + myelement.GetAttribute("partno") + "',N'"
                                    + myelement.GetAttribute("sortno") + "',N'"
                                    + Convert.ToDouble(myelement.GetAttribute("qty")) + "',"
                                    + Convert.ToDouble(myelement.GetAttribute("oprice")) + ",N'"
                                    + myelement.GetAttribute("remark") + "')";
                                xCmd.ExecuteNonQuery();
                                break;
                            case "2":
                                xCmd.CommandText = "update asgtranfti set sortno=N'" + myelement.GetAttribute("sortno")
                                    + "',partno=N'" + myelement.GetAttribute("partno") + "',qty="
                                    + Convert.ToDouble(myelement.GetAttribute("qty")) + ",oprice="
                                    + Convert.ToDouble(myelement.GetAttribute("oprice")) + ",remark=N'"
                                    + myelement.GetAttribute("remark") + "' where seqno=N'"
                                    + myelement.GetAttribute("seqno") + "'";
                                xCmd.ExecuteNonQuery();
                                break;
                            case "3":
                                xCmd.CommandText = "delete asgtranfti where seqno=N'" + myelement.GetAttribute("seqno") + "'";
                                xCmd.ExecuteNonQuery();
                                break;
                        }
                    }
                }
                #endregion



                //保存时提交申请
                switch (editmode)
                {
                    // After a header insert the flow check runs on this record: with no flow, dook
                    // is set to 1; otherwise any old alert for ftno is replaced by one whose
                    // dotype comes from GetNextFlow, with createby as both refby and refcreateby
                    // and the configured "addno" text as remark.
                    case "1":
                        //增加项目提交时产生IsNoflow，如果no
                        //不是的话产生下一流程警讯
                        Ishavenoflow = !DataTools.IsNoByFlow(Funcno, DBStr, "ftno='" + ftno + "'", "asgtranfth", xCmd);
                        // Ishavenoflow is false exactly when IsNoByFlow returned true for this
                        // ftno.
                        if (Ishavenoflow == false)
                        {
                            xCmd.CommandText = "update asgtranfth set dook=1 where ftno=N'" + ftno + "'";
                            xCmd.ExecuteNonQuery();
                        }
                        else
                        {
                            xCmd.CommandText = "delete asyalert where funcno=N'SG_REF_TRANFT' and refno=N'" + ftno
                                + "';insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark)"
                                + "values('"
                                + ftno + "',N'SG_REF_TRANFT',N'ftno',N'"
                                + myalert.GetNextFlow(xCmd, Funcno, "m") + "',N'"
                                + currNode.GetAttribute("createby") + "',N'"
                                + currNode.GetAttribute("createby") + "',N'"
                                + ERPConfig.GetString("addno") + "')";

                            xCmd.ExecuteNonQuery();
                        }
                        break;
                    // An edit follows the same rule, but the no-flow branch also clears any
                    // pending alert before setting dook, and the alert remark is lasteditby
                    // followed directly by the "modifyno" text with no separator.
                    case "2":
                        Ishavenoflow = !DataTools.IsNoByFlow(Funcno, DBStr, "ftno='" + ftno + "'", "asgtranfth", xCmd);
                        if (Ishavenoflow == false)
                        {
                            xCmd.CommandText = "delete asyalert where funcno=N'SG_REF_TRANFT' and refno=N'" + ftno
                                + "';update asgtranfth set dook=1 where ftno=N'" + ftno + "'";
                            xCmd.ExecuteNonQuery();
                        }
                        else
                        {

                            xCmd.CommandText = "delete asyalert where funcno=N'SG_REF_TRANFT' and refno=N'" + ftno
                                + "';insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark)"
                                + "values('"
                                + ftno + "',N'SG_REF_TRANFT',N'ftno',N'"
                                + myalert.GetNextFlow(xCmd, Funcno, "m") + "',N'"
                                + currNode.GetAttribute("createby") + "',N'"
                                + currNode.GetAttribute("createby") + "',N'"
                                + currNode.GetAttribute("lasteditby")
                                + ERPConfig.GetString("modifyno") + "')";

                            xCmd.ExecuteNonQuery();
                        }
                        break;
                }
                // The commit comes before VasyDoFlow, which is given DBStr instead of xCmd along
                // with the editmode, so it also runs for deletes.
                SqlHelper.SqlCommit(xCmd);
                VasyDoFlow myflowclass = new VasyDoFlow(Funcno, DBStr, "asgtranfth", "ftno",
                    ftno, "m", editmode);
                myflowclass.DoWithFlow();
                return "ok:" + ftno;
            }
            catch (Exception ex)
            {
                // Every failure rolls back; the code starts at "10" and is replaced by "20", "30"
                // or "40" when the message contains datetime, column name or float. Later tests
                // win, so a message naming both datetime and float gives "40", and because the
                // tests use > 0 a match at the very start of the message is not counted.
                SqlHelper.SqlRollback(xCmd);
                myxml = "10";
                //数据库的日期时间出错
                if (ex.Message.IndexOf("datetime") > 0) myxml = "20";
                //数据库的字段名出错
                if (ex.Message.IndexOf("column name") > 0) myxml = "30";
                if (ex.Message.IndexOf("float") > 0) myxml = "40";
                return myxml;
            }
        }
    }
}
