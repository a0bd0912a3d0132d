/*
 * Loads and saves transfer documents held as one header row in asgtranh with item rows in
 * asgtrani, passing data to and from callers as rowset XML. GetItem reads the header and its items
 * and merges them into one XML string; SaveItem walks the header and nested item rows of an
 * incoming document and applies inserts, updates or deletes on one command that it commits or
 * rolls back. FlowConfirm moves each item's quantity into or out of asgpini.sendqty and is called
 * by SaveItem on that same command. Whether a save marks the header done or instead queues an
 * asyalert row depends on common.DataTools.IsNoByFlow for Funcno.
 */
namespace renrato.Components.SG
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Xml;

    public class Vasgtran
    {
        /// <summary>
        /// Function code passed to IsNoByFlow, GetNextFlow and VasyDoFlow; the SQL in SaveItem
        /// repeats the literal 'SG_REF_TRAN' for asyalert rows, so the two must be changed
        /// together.
        /// </summary>
        private const string Funcno = "SG_REF_TRAN";

        /// <summary>
        /// Uses the caller's command, so its update joins whatever transaction SaveItem later
        /// commits or rolls back; it overwrites CommandText, so the caller must set its own text
        /// again afterwards. Returns "" on success and "error" on any exception, and callers test
        /// only the first two characters for "er".
        /// </summary>
        public static string FlowConfirm(string TranNO, byte doType, SqlCommand command)
        {
            try
            {
                new DataSet();
                SqlDataAdapter adapter = new SqlDataAdapter(command);
                // doType 1 adds each item's qty to sendqty of the asgpini row matching ctno,
                // partno and sortno = osortno; any other value subtracts it, undoing an earlier
                // add. A transfer with no items matches nothing and still returns "".
                if (doType == 1)
                {
                    command.CommandText = " update asgpini set sendqty=sendqty+f.qty " +
                        " from (select ctno,partno,qty,osortno from asgtrani where tranno='" + TranNO + "') f " +
                        " where asgpini.ctno=f.ctno and asgpini.partno=f.partno and asgpini.sortno=f.osortno ";
                    command.ExecuteNonQuery();
                }
                else
                {
                    command.CommandText = " update asgpini set sendqty=sendqty-f.qty " +
                        " from (select ctno,partno,qty,osortno from asgtrani where tranno='" + TranNO + "') f " +
                        " where asgpini.ctno=f.ctno and asgpini.partno=f.partno and asgpini.sortno=f.osortno ";
                    command.ExecuteNonQuery();
                }
                return "";
            }
            catch
            {
                return "error";
            }
        }

        /// <summary>
        /// Returns "" when any step fails, and the command is ended on both paths.
        /// </summary>
        public static string GetItem(string TranNO, string DBStr)
        {
            DataSet ds = new DataSet();
            DataSet itemSet = new DataSet();
            string sqlTxt = "";
            SqlCommand command = com.midarex.elvavan.DataAccessLayer.SqlHelper.GetCommand1(DBStr);
            try
            {
                SqlDataAdapter adapter = new SqlDataAdapter();
                command.CommandType = CommandType.Text;
                // The parameter stays on the command, so the second query reuses @tranno without
                // adding it again.
                command.Parameters.AddWithValue("@tranno", TranNO);
                sqlTxt = "select * from asgtranhlist_v where tranno=@tranno";
                command.CommandText = sqlTxt;
                adapter.SelectCommand = command;
                // The header set is filled first and the items second; AddChildNodes2 takes them
                // in that order.
                adapter.Fill(ds);
                sqlTxt = "select a.* from asgtrani_v a " +
                    " where a.tranno=@tranno order by a.sortno";
                command.CommandText = sqlTxt;
                adapter.Fill(itemSet);
                com.midarex.elvavan.DataAccessLayer.SqlHelper.EndCommand(command);
                return common.ConvertXml.AddChildNodes2(ds, itemSet);
            }
            catch
            {
                com.midarex.elvavan.DataAccessLayer.SqlHelper.EndCommand(command);
                return "";
            }
        }

        /// <summary>
        /// Returns "ok:" plus the transfer number on success, or one of the codes "10", "20", "30"
        /// or "40" after a rollback.
        /// </summary>
        public static string SaveItem(XmlDocument TmpXmlDocument, string DBStr)
        {
            bool needFlow = false;
            SqlCommand myTransaction = com.midarex.elvavan.DataAccessLayer.SqlHelper.GetTranCommand1(DBStr);
            string errorCode = "";
            try
            {
                // Doubling every single quote in the raw XML and reparsing means each attribute
                // read below already carries doubled quotes, which the SQL strings are built from
                // by concatenation.
                string xml = TmpXmlDocument.InnerXml.Replace("'", "''");
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                System.Xml.XmlNamespaceManager nsmgr = common.ConvertXml.getNamespaceManager_rsz(doc.NameTable);
                // The first z:row under rs:data is the header; nested z:row elements inside it are
                // items.
                XmlElement master = (XmlElement)doc.SelectSingleNode("//rs:data/z:row", nsmgr);
                // With no nested item row, the header stands in as child, so the header insert and
                // update take ctno from the header itself.
                XmlElement child = (XmlElement)doc.SelectSingleNode("//rs:data/z:row/z:row", nsmgr) ?? master;
                string tranNO = "";
                string editmode = "";
                DateTime dodt;
                // A blank tranno means a new number is drawn from the sequence, dated by dodt.
                if (master.GetAttribute("tranno").Trim().Length == 0)
                {
                    // Missing or unparseable dodt falls back to the current time; otherwise only
                    // its first 10 characters are converted, e.g. "2020-01-05T08:00" becomes that
                    // date at midnight.
                    if (master.GetAttribute("dodt").Length == 0)
                    {
                        dodt = System.DateTime.Now;
                    }
                    else
                    {
                        if (!common.TypeCheck.IsDate(master.GetAttribute("dodt")))
                        {
                            dodt = System.DateTime.Now;
                        }
                        else
                        {
                            dodt = Convert.ToDateTime(common.TypeCheck.SubString(master.GetAttribute("dodt"), 0, 10));
                        }
                    }
                    // Only an empty dodt is written back, so the header insert below stores the
                    // date the number was drawn for.
                    if (master.GetAttribute("dodt").Length == 0) master.SetAttribute("dodt", dodt.ToString("yyyy-MM-dd"));
                    SY.VasySeqNo seqNo = new SY.VasySeqNo();
                    tranNO = seqNo.NextSeqno("tranno", dodt, myTransaction);
                }
                else
                {
                    tranNO = master.GetAttribute("tranno");
                }
                XmlElement header = master;
                common.VasyAlert alert = new common.VasyAlert();
                alert.setDBStr = DBStr;
                editmode = master.GetAttribute("editmode");
                // For updates and deletes the flow check runs before any row is changed, so it
                // sees the stored header as it was.
                if (editmode != "1")
                {
                    needFlow = !common.DataTools.IsNoByFlow(Funcno, DBStr, "tranno='" + tranNO + "'", "asgtranh", myTransaction);
                }
                switch (master.GetAttribute("editmode"))
                {
                    case "1":
                        {
                            myTransaction.CommandText = " insert asgtranh(tranno,ctno,vendno,dodt,doby,beianno,duedt,transport,transportdesc,carryno,tradeno,taxrate,licno,tranfrom,tranto,bargainno,carriage,keepprice,incidentprice,qty,packtpno,tweight,netweight,containerno,note,usage,remark,createby,lasteditby,curcode,excrate) " +
                                " values('" + tranNO + "',N'" + child.GetAttribute("ctno") + "',N'" + master.GetAttribute("vendno") + "',N'" + common.TypeCheck.SubString(master.GetAttribute("dodt"), 0, 10) + "',N'" + master.GetAttribute("doby") + "',N'" + master.GetAttribute("beianno") + "',N'" + common.TypeCheck.SubString(master.GetAttribute("duedt"), 0, 10) + "',N'" + master.GetAttribute("transport") + "',N'" + master.GetAttribute("transportdesc") + "',N'" + master.GetAttribute("carryno") + "',N'" + master.GetAttribute("tradeno") + "',N'" + master.GetAttribute("taxrate") + "',N'" + master.GetAttribute("licno") + "',N'" + master.GetAttribute("tranfrom") + "',N'" + master.GetAttribute("tranto") + "',N'" + master.GetAttribute("bargainno") + "'," + Convert.ToDouble(master.GetAttribute("carriage")) + "," + Convert.ToDouble(master.GetAttribute("keepprice")) + "," + Convert.ToDouble(master.GetAttribute("incidentprice")) + "," + Convert.ToDouble(master.GetAttribute("qty")) + ",N'" + master.GetAttribute("packtpno") + "'," + Convert.ToDouble(master.GetAttribute("tweight")) + "," + Convert.ToDouble(master.GetAttribute("netweight")) + ",N'" + master.GetAttribute("containerno") + "',N'" + master.GetAttribute("note") + "',N'" + master.GetAttribute("usage") + "',N'" + master.GetAttribute("remark") + "',N'" + master.GetAttribute("createby") + "',N'" + master.GetAttribute("lasteditby") + "','" + master.GetAttribute("curcode") + "'," + Convert.ToDouble(master.GetAttribute("excrate")) + ")";
                            myTransaction.ExecuteNonQuery();
                            break;
                        }
                    case "2":
                        // Read as: when needFlow is false, first subtract the stored item
                        // quantities from sendqty, and throw if that returns "error". When
                        // needFlow is true, FlowConfirm is not called at all because of
                        // short-circuit evaluation.
                        if (!(needFlow || !(common.TypeCheck.SubString(FlowConfirm(tranNO, 0, myTransaction), 0, 2) == "er")))
                        {
                            throw new Exception();
                        }
                        myTransaction.CommandText = "update asgtranh set ctno=N'" + child.GetAttribute("ctno") + "',vendno=N'" + master.GetAttribute("vendno") + "',dodt=N'" + common.TypeCheck.SubString(master.GetAttribute("dodt"), 0, 10) + "',doby=N'" + master.GetAttribute("doby") + "',beianno=N'" + master.GetAttribute("beianno") + "',duedt=N'" + common.TypeCheck.SubString(master.GetAttribute("duedt"), 0, 10) + "',transport=N'" + master.GetAttribute("transport") + "',transportdesc=N'" + master.GetAttribute("transportdesc") + "',carryno=N'" + master.GetAttribute("carryno") + "',tradeno=N'" + master.GetAttribute("tradeno") + "',taxrate=N'" + master.GetAttribute("taxrate") + "',licno=N'" + master.GetAttribute("licno") + "',tranfrom=N'" + master.GetAttribute("tranfrom") + "',tranto=N'" + master.GetAttribute("tranto") + "',bargainno=N'" + master.GetAttribute("bargainno") + "',carriage=" + Convert.ToDouble(master.GetAttribute("carriage")) + ",keepprice=" + Convert.ToDouble(master.GetAttribute("keepprice")) + ",incidentprice=" + Convert.ToDouble(master.GetAttribute("incidentprice")) + ", qty=" + Convert.ToDouble(master.GetAttribute("qty")) + ",packtpno=N'" + master.GetAttribute("packtpno") + "',tweight=" + Convert.ToDouble(master.GetAttribute("tweight")) + ",netweight=" + Convert.ToDouble(master.GetAttribute("netweight")) + ",containerno=N'" + master.GetAttribute("containerno") + "',note=N'" + master.GetAttribute("note") + "',usage=N'" + master.GetAttribute("usage") + "',remark=N'" + master.GetAttribute("remark") + "',createby=N'" + master.GetAttribute("createby") + "',lasteditby =N'" + master.GetAttribute("lasteditby") + "',curcode='" + master.GetAttribute("curcode") + "',excrate=" + Convert.ToDouble(master.GetAttribute("excrate")) + " where tranno=N'" + master.GetAttribute("tranno") + "' ";
                        myTransaction.ExecuteNonQuery();
                        break;

                    case "3":
                        {
                            if (!(needFlow || !(common.TypeCheck.SubString(FlowConfirm(tranNO, 0, myTransaction), 0, 2) == "er")))
                            {
                                throw new Exception();
                            }
                            // Pending alerts, the header and all its items go in one batch;
                            // sendqty was already reduced just above when needFlow was false.
                            myTransaction.CommandText = "delete asyalert where funcno=N'SG_REF_TRAN' and refno=N'" + tranNO + "';delete asgtranh where tranno=N'" + master.GetAttribute("tranno") + "';delete asgtrani where tranno=N'" + master.GetAttribute("tranno") + "'";
                            myTransaction.ExecuteNonQuery();
                            break;
                        }
                }
                // A deleted header skips item processing, since its items were removed in the
                // batch above.
                if (editmode != "3")
                {
                    XmlNodeList list = doc.SelectNodes("//rs:data/z:row/z:row", nsmgr);
                    for (int i = 0; i < list.Count; i++)
                    {
                        XmlElement item = (XmlElement)list[i];
                        // Item editmode 0 changes only sortno, 1 inserts under tranNO, 2 rewrites
                        // the row and 3 deletes it, each matched by seqno except inserts; any
                        // other value leaves the item untouched.
                        switch (item.GetAttribute("editmode"))
                        {
                            case "0":
                                myTransaction.CommandText = "update asgtrani set sortno=" + Convert.ToDouble(item.GetAttribute("sortno")) + " where seqno=N'" + item.GetAttribute("seqno") + "'";
                                myTransaction.ExecuteNonQuery();
                                break;

                            case "1":
                                {
                                    myTransaction.CommandText = "insert asgtrani(tranno,ctno,partno,sortno,qty,unit,oprice,osum,taxrate,ocountry,osortno)values( '" + tranNO + "',N'" + item.GetAttribute("ctno") + "',N'" + item.GetAttribute("partno") + "',N'" + item.GetAttribute("sortno") + "',N'" + Convert.ToDouble(item.GetAttribute("qty")) + "',N'" + item.GetAttribute("unit") + "'," + Convert.ToDouble(item.GetAttribute("oprice")) + "," + Convert.ToDouble(item.GetAttribute("osum")) + ",N'" + Convert.ToDouble(item.GetAttribute("taxrate")) + "',N'" + item.GetAttribute("ocountry") + "',N'" + item.GetAttribute("osortno") + "')";
                                    myTransaction.ExecuteNonQuery();
                                    break;
                                }
                            case "2":
                                myTransaction.CommandText = "update asgtrani set sortno=" + Convert.ToDouble(item.GetAttribute("sortno")) + ",ctno=N'" + item.GetAttribute("ctno") + "',partno=N'" + item.GetAttribute("partno") + "',qty=" + Convert.ToDouble(item.GetAttribute("qty")) + ",unit=N'" + item.GetAttribute("unit") + "',oprice=" + Convert.ToDouble(item.GetAttribute("oprice")) + ",osum=" + Convert.ToDouble(item.GetAttribute("osum")) + ",taxrate=" + Convert.ToDouble(item.GetAttribute("taxrate")) + ",ocountry=N'" + item.GetAttribute("ocountry") + "',osortno=N'" + item.GetAttribute("osortno") + "' where seqno=N'" + item.GetAttribute("seqno") + "'";
                                myTransaction.ExecuteNonQuery();
                                break;

                            case "3":
                                myTransaction.CommandText = "delete asgtrani where seqno=N'" + item.GetAttribute("seqno") + "'";
                                myTransaction.ExecuteNonQuery();
                                break;
                        }
                    }
                }
                // Runs after the items are written so that the flow check and FlowConfirm see the
                // new item rows.
                switch (editmode)
                {
                    case "1":
                        {
                            // The check is repeated after the insert because the header row now
                            // exists.
                            needFlow = !common.DataTools.IsNoByFlow(Funcno, DBStr, "tranno='" + tranNO + "'", "asgtranh", myTransaction);
                            if (!needFlow)
                            {
                                // Without a flow the header is marked dook=1 and item quantities
                                // are added to sendqty at once; a failure there rolls back the
                                // whole save.
                                myTransaction.CommandText = "update asgtranh set dook=1 where tranno=N'" + tranNO + "'";
                                myTransaction.ExecuteNonQuery();
                                if (common.TypeCheck.SubString(FlowConfirm(tranNO, 1, myTransaction), 0, 2) == "er")
                                {
                                    throw new Exception();
                                }
                            }
                            else
                            {
                                // With a flow, any existing alert for this number is replaced by
                                // one whose dotype comes from GetNextFlow and whose remark is the
                                // "addno" config string.
                                myTransaction.CommandText = "delete asyalert where funcno=N'SG_REF_TRAN' and refno=N'" + tranNO + "';insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark)values('" + tranNO + "',N'SG_REF_TRAN',N'tranno',N'" + alert.GetNextFlow(myTransaction, Funcno, "m") + "',N'" + header.GetAttribute("createby") + "',N'" + header.GetAttribute("createby") + "',N'" + common.ERPConfig.GetString("addno") + "')";
                                myTransaction.ExecuteNonQuery();
                            }
                            break;
                        }
                    case "2":
                        {
                            needFlow = !common.DataTools.IsNoByFlow(Funcno, DBStr, "tranno='" + tranNO + "'", "asgtranh", myTransaction);
                            if (!needFlow)
                            {
                                // Same as the insert path, but an alert left from an earlier save
                                // is removed before the header is marked done, and quantities
                                // subtracted above are added back from the edited items.
                                myTransaction.CommandText = "delete asyalert where funcno=N'SG_REF_TRAN' and refno=N'" + tranNO + "';update asgtranh set dook=1 where tranno=N'" + tranNO + "'";
                                myTransaction.ExecuteNonQuery();
                                if (common.TypeCheck.SubString(FlowConfirm(tranNO, 1, myTransaction), 0, 2) == "er")
                                {
                                    throw new Exception();
                                }
                            }
                            else
                            {
                                // The remark here is lasteditby followed by the "modifyno" config
                                // string.
                                myTransaction.CommandText = "delete asyalert where funcno=N'SG_REF_TRAN' and refno=N'" + tranNO + "';insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark)values('" + tranNO + "',N'SG_REF_TRAN',N'tranno',N'" + alert.GetNextFlow(myTransaction, Funcno, "m") + "',N'" + header.GetAttribute("createby") + "',N'" + header.GetAttribute("createby") + "',N'" + header.GetAttribute("lasteditby") + common.ERPConfig.GetString("modifyno") + "')";
                                myTransaction.ExecuteNonQuery();
                            }
                            break;
                        }
                }
                com.midarex.elvavan.DataAccessLayer.SqlHelper.SqlCommit(myTransaction);
                // DoWithFlow runs only after the commit, outside the command's transaction, with
                // the original editmode.
                SY.VasyDoFlow flow = new SY.VasyDoFlow(Funcno, DBStr, "asgtranh", "tranno", tranNO, "m", editmode);
                flow.DoWithFlow();
                return ("ok:" + tranNO);
            }
            catch (Exception exception)
            {
                com.midarex.elvavan.DataAccessLayer.SqlHelper.SqlRollback(myTransaction);
                errorCode = "10";
                // Each later match overrides an earlier one, so a message containing both
                // "datetime" and "float" gives "40". IndexOf must return more than 0, so a term at
                // the very start of the message is not counted and the result stays "10".
                if (exception.Message.IndexOf("datetime") > 0)
                {
                    errorCode = "20";
                }
                if (exception.Message.IndexOf("column name") > 0)
                {
                    errorCode = "30";
                }
                if (exception.Message.IndexOf("float") > 0)
                {
                    errorCode = "40";
                }
                return errorCode;
            }
        }
    }
}
