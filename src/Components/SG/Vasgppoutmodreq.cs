/*
 * Reads and saves modification requests, which are stored as a head row in asgppoutmodreqh with
 * item rows in asgppoutmodreqi, and reads or clears history tables keyed by ctno. The read methods
 * fill DataSets through a command from SqlHelper and pass the head and child sets to ConvertXml,
 * returning its XML string, or an empty string on any exception. SaveItem applies the editmode of
 * each row in an rs:data/z:row document inside one transaction, updates alert rows or calls
 * FlowConfirm, then commits and runs VasyDoFlow. FlowConfirm reuses the caller's transactional
 * command to run a stored procedure and, on success, sets it back to text commands.
 */
using System;
using System.Text;
using com.midarex.elvavan.DataAccessLayer;
using System.Data;
using System.Xml;
using System.Data.SqlClient;
using renrato.Components.common;
using renrato.Components.SY;
namespace renrato.Components.SG 
{
    /// <summary>
    /// Every member except the constructor is static, so callers pass the connection string in on
    /// each call and nothing is shared between calls.
    /// </summary>
    public class Vasgppoutmodreq
    {
        /// <summary>
        /// Function key passed to the flow and alert helpers; the SQL text below embeds the same
        /// value as an N'' literal.
        /// </summary>
        private const string Funcno = "SG_CT_MODREQ";
        public Vasgppoutmodreq()
        { 
        }
        /// <summary>
        /// Prepares text for the hand-built where clauses passed to DataTools.IsNoByFlow and
        /// VasyDoFlow by doubling each single quote, e.g. a'b becomes a''b. A null value becomes an
        /// empty string.
        /// </summary>
        private static string QuoteLiteral(string value)
        {
            return (value ?? "").Replace("'", "''");
        }
        public static string GetItem(string smodreqno, string DBStr)
        {
            DataSet TmpDatasetHead = new DataSet();
            DataSet TmpDatasetChild = new DataSet();
            string sqlstr = "";
            SqlCommand command = SqlHelper.GetCommand1(DBStr);
            try
            {
                SqlDataAdapter command1 = new SqlDataAdapter();
                command.CommandType = CommandType.Text;                 //head
                // A null number is sent as an empty string, which matches no row in an ordinary
                // key column, so the result has empty head and child sets rather than an error.
                command.Parameters.AddWithValue("@smodreqno", smodreqno ?? "");
                sqlstr = "select * from asgppoutmodreqlist_v where smodreqno=@smodreqno";
                command.CommandText = sqlstr;
                command1.SelectCommand = command;
                command1.Fill(TmpDatasetHead);
                
               // Child rows carry display text from left joins, so an item with no matching part,
               // unit or country still appears, with a null description. Rows are ordered by
               // sortno.
               sqlstr = @"select a.*,b.seapartdesc as partdesc,c.unitdesc,ocountrydesc=d.countrydesc from asgppoutmodreqi a 
                        left outer join abaseapart b on a.partno=b.seapartno left outer join abaunit c on a.unit=c.unitno
                        left outer join abgcountry d on a.ocountry=d.countryno where a.smodreqno=@smodreqno order by sortno";          //child
                command.CommandText = sqlstr;
                command1.Fill(TmpDatasetChild);
                // The command is ended on both the success path and the failure path, because
                // there is no finally block here.
                SqlHelper.EndCommand(command);
                return ConvertXml.AddChildNodes2(TmpDatasetHead, TmpDatasetChild);
            }
            catch
            {
                SqlHelper.EndCommand(command);
                return "";
            }
        }
        /// <summary>
        /// Returns the items of one ctno from asgppouti as flat XML, where columns become
        /// attributes, so the caller can pick items for a request. Returns an empty string if the
        /// query or the conversion throws.
        /// </summary>
        public static string GetppItem(string ctno, string DBStr)
        {
            
            string sqlstr = "";
            try
            {
                

            // The inner join to asgppouth drops items whose ctno has no head row.
            sqlstr = @"select a.*,b.seapartdesc as partdesc,c.unitdesc from asgppouti a left outer join abaseapart b 
                    on a.partno=b.seapartno
                    left outer join abaunit c on a.unit=c.unitno inner join asgppouth ah on a.ctno=ah.ctno where a.ctno=@ctno order by a.sortno";
            DataSet TmpDataset= SqlHelper.ExecuteDataset(DBStr, CommandType.Text, sqlstr, new SqlParameter[] { new SqlParameter("@ctno", ctno ?? "") });
            
                
                return ConvertXml.NodesToAttributes2(TmpDataset);
            }
            catch
            {
                
                return "";
            }
        }
        /// <summary>
        /// Saves a request and its items from the client's recordset XML in one transaction. It
        /// returns "ok:" plus the request number on success. On failure it rolls back and returns
        /// an error code.
        /// </summary>
        public static string SaveItem(XmlDocument TmpXmlDocument, string DBStr)
        {
            bool bflow = false;
            XmlElement tmphead, tmphead1;
            XmlNodeList tmpxmlnodelist;
            string errstr = "";
            string strxml;
            string editmode = "";//editmode=1：新增；2：修改；3：删除
            string vseqno = "";//流水号
            DateTime flowdate;
            // Every statement in this method, including the numbering, the flow checks and
            // FlowConfirm, runs on this single transactional command. All of them therefore commit
            // or roll back together.
            SqlCommand sqlstr = SqlHelper.GetTranCommand1(DBStr);
            try
            {
                // The XML is reparsed into a separate document, so the caller's document is never
                // changed, including the dodt that may be filled in below.
                XmlDocument TmpXmlDocument0 = new XmlDocument();
                strxml = TmpXmlDocument.InnerXml;
                TmpXmlDocument0.LoadXml(strxml);

                XmlNamespaceManager manager = ConvertXml.getNamespaceManager_rsz(TmpXmlDocument0.NameTable);
                // Only the first z:row is read as the head. If no such row exists the cast yields
                // null, the next line throws, and the catch returns "10".
                tmphead = (XmlElement)TmpXmlDocument0.SelectSingleNode("//rs:data/z:row", manager);//取得第一个节点
                // A blank number marks a new request, and a number is taken inside the transaction
                // so that it rolls back with the rest. Any non-blank number is used as given.
                if (tmphead.GetAttribute("smodreqno").Trim().Length == 0)
                {
                    // A missing or unparsable dodt falls back to the current time for numbering
                    // (a missing one is saved as today too); only the first ten characters are
                    // used, e.g. "2020-05-01 08:30" becomes "2020-05-01".
                    if (tmphead.GetAttribute("dodt").Length == 0)
                        flowdate = System.DateTime.Now;
                    else if (TypeCheck.IsDate(tmphead.GetAttribute("dodt")) == false)
                        flowdate = System.DateTime.Now;
                    else
                        flowdate = Convert.ToDateTime(TypeCheck.SubString(tmphead.GetAttribute("dodt"), 0, 10));
                    if (tmphead.GetAttribute("dodt").Length == 0) tmphead.SetAttribute("dodt", flowdate.ToString("yyyy-MM-dd"));
                    VasySeqNo TmpVasySeqNo = new VasySeqNo();
                    vseqno = TmpVasySeqNo.NextSeqno("smodreqno",flowdate ,sqlstr );
                }
                else
                    vseqno = tmphead.GetAttribute("smodreqno");

                // Keeps a reference to the head row, because tmphead is reused for each item row
                // in the loop below.
                tmphead1 = tmphead;

                VasyAlert TmpVasyAlert = new VasyAlert();
                TmpVasyAlert.setDBStr = DBStr;

                editmode = tmphead.GetAttribute("editmode");
                // For an existing request, bflow becomes true when IsNoByFlow reports false for
                // this number. Only when bflow is false is FlowConfirm with type 0 run before the
                // head is changed or deleted.
                if (editmode != "1")
                    bflow = !DataTools.IsNoByFlow(Funcno, DBStr, "smodreqno='" + QuoteLiteral(vseqno) + "'", "asgppoutmodreqh", sqlstr);
                // An editmode other than 1, 2 or 3 leaves the head untouched but still processes
                // the item rows and the final commit.
                switch (tmphead.GetAttribute("editmode"))
                {
                    case "1":         //新增
                        sqlstr.Parameters.Clear();
                        sqlstr.Parameters.AddWithValue("@smodreqno", vseqno);
                        // Only the first ten characters of dodt are stored, e.g. "2020-05-01
                        // 08:30" is stored as "2020-05-01".
                        sqlstr.Parameters.AddWithValue("@dodt", TypeCheck.SubString(tmphead.GetAttribute("dodt"), 0, 10));
                        sqlstr.Parameters.AddWithValue("@doby", tmphead.GetAttribute("doby"));
                        sqlstr.Parameters.AddWithValue("@remark", tmphead.GetAttribute("remark"));
                        sqlstr.Parameters.AddWithValue("@createby", tmphead.GetAttribute("createby"));
                        sqlstr.Parameters.AddWithValue("@lasteditby", tmphead.GetAttribute("lasteditby"));
                        sqlstr.Parameters.AddWithValue("@ctno", tmphead.GetAttribute("ctno"));
                        sqlstr.CommandText = "insert asgppoutmodreqh(smodreqno,dodt,doby,remark,createby,lasteditby,ctno) values(@smodreqno,@dodt,@doby,@remark,@createby,@lasteditby,@ctno)";
                        sqlstr.ExecuteNonQuery();
                        sqlstr.Parameters.Clear();
                        break;
                    case "2":         //修改
                        // A result beginning with "er" means the stored procedure failed. The bare
                        // exception thrown here carries none of the keywords checked in the catch,
                        // so the save returns "10".
                        if (bflow == false)
                            if (TypeCheck.SubString(FlowConfirm(vseqno, 0, sqlstr), 0, 2).Equals("er"))
                            {
                                throw new Exception();
                            }
                        sqlstr.Parameters.Clear();
                        sqlstr.Parameters.AddWithValue("@dodt", TypeCheck.SubString(tmphead.GetAttribute("dodt"), 0, 10));
                        sqlstr.Parameters.AddWithValue("@doby", tmphead.GetAttribute("doby"));
                        sqlstr.Parameters.AddWithValue("@remark", tmphead.GetAttribute("remark"));
                        sqlstr.Parameters.AddWithValue("@lasteditby", tmphead.GetAttribute("lasteditby"));
                        sqlstr.Parameters.AddWithValue("@ctno", tmphead.GetAttribute("ctno"));
                        // The update is keyed by the head's own smodreqno attribute, which for an
                        // existing request is also the value held in vseqno.
                        sqlstr.Parameters.AddWithValue("@smodreqno", tmphead.GetAttribute("smodreqno"));
                        sqlstr.CommandText = "update asgppoutmodreqh set  dodt=@dodt,doby=@doby,remark=@remark,lasteditby =@lasteditby,ctno =@ctno"
                            + ",lasteditdt=getdate()  where smodreqno=@smodreqno ";//查询条件
                        sqlstr.ExecuteNonQuery();
                        sqlstr.Parameters.Clear();
                        break;
                    // Deleting removes the alert, head, history and item rows in one batch,
                    // commits, and returns early, so nested item rows in the document are ignored.
                    case "3":         //删除
                        if (bflow == false)
                            if (TypeCheck.SubString(FlowConfirm(vseqno, 0, sqlstr), 0, 2).Equals("er"))
                            {
                                throw new Exception();
                            }
                        sqlstr.Parameters.Clear();
                        sqlstr.Parameters.AddWithValue("@refno", vseqno);
                        sqlstr.Parameters.AddWithValue("@smodreqno", tmphead.GetAttribute("smodreqno"));
                        sqlstr.CommandText = "delete asyalert where funcno=N'" + "SG_CT_MODREQ" + "' and refno=@refno ;"
                           + "delete asgppoutmodreqh where smodreqno=@smodreqno"
                           + " ;delete asgppoutmodreqhist where smodreqno=@smodreqno"
                           + " ;delete asgppoutmodreqi where smodreqno=@smodreqno ;";
                        sqlstr.ExecuteNonQuery();
                        sqlstr.Parameters.Clear();
                        SqlHelper.SqlCommit(sqlstr);
                        // The flow step runs only after the commit, so it sees the deleted rows.
                        VasyDoFlow TmpDelFlow = new VasyDoFlow(Funcno, DBStr, "asgppoutmodreqh", "smodreqno", QuoteLiteral(vseqno), "m", editmode);
                        TmpDelFlow.DoWithFlow();
                        return "ok:" + vseqno;
                    default: break;

                }

                //child
                tmpxmlnodelist = TmpXmlDocument0.SelectNodes("//rs:data/z:row/z:row", manager);          //取得所有子节点

                for (int tmpi = 0; tmpi < tmpxmlnodelist.Count; tmpi++)
                {
                    tmphead = (XmlElement)tmpxmlnodelist[tmpi];
                    switch (tmphead.GetAttribute("editmode"))
                    {
                        // New items always take vseqno, so items sent with a brand-new head are
                        // linked to the number just generated.
                        case "1":         //新增
                            sqlstr.Parameters.Clear();
                            sqlstr.Parameters.AddWithValue("@smodreqno", vseqno);
                            sqlstr.Parameters.AddWithValue("@ctno", tmphead.GetAttribute("ctno"));
                            sqlstr.Parameters.AddWithValue("@partno", tmphead.GetAttribute("partno"));
                            sqlstr.Parameters.AddWithValue("@sortno", tmphead.GetAttribute("sortno"));
                            sqlstr.Parameters.AddWithValue("@qty", Convert.ToDouble(tmphead.GetAttribute("qty")));
                            sqlstr.Parameters.AddWithValue("@unit", tmphead.GetAttribute("unit"));
                            sqlstr.Parameters.AddWithValue("@oprice", Convert.ToDouble(tmphead.GetAttribute("oprice")));
                            sqlstr.Parameters.AddWithValue("@osum", Convert.ToDouble(tmphead.GetAttribute("osum")));
                            sqlstr.Parameters.AddWithValue("@taxrate", Convert.ToDouble(tmphead.GetAttribute("taxrate")));
                            sqlstr.Parameters.AddWithValue("@osortno", tmphead.GetAttribute("osortno"));
                            sqlstr.CommandText = "insert asgppoutmodreqi(smodreqno,ctno,partno,sortno,qty,unit,oprice,osum,taxrate,osortno)values( "
                            + "@smodreqno,@ctno,@partno,@sortno,@qty,@unit,@oprice,@osum,@taxrate,@osortno)";
                            sqlstr.ExecuteNonQuery();
                            sqlstr.Parameters.Clear();
                            break;
                        // Changed and deleted items are located by their seqno attribute.
                        case "2":         //修改
                            sqlstr.Parameters.Clear();
                            sqlstr.Parameters.AddWithValue("@sortno", tmphead.GetAttribute("sortno"));
                            sqlstr.Parameters.AddWithValue("@ctno", tmphead.GetAttribute("ctno"));
                            sqlstr.Parameters.AddWithValue("@partno", tmphead.GetAttribute("partno"));
                            sqlstr.Parameters.AddWithValue("@qty", Convert.ToDouble(tmphead.GetAttribute("qty")));
                            sqlstr.Parameters.AddWithValue("@unit", tmphead.GetAttribute("unit"));
                            sqlstr.Parameters.AddWithValue("@oprice", Convert.ToDouble(tmphead.GetAttribute("oprice")));
                            sqlstr.Parameters.AddWithValue("@osum", Convert.ToDouble(tmphead.GetAttribute("osum")));
                            sqlstr.Parameters.AddWithValue("@taxrate", Convert.ToDouble(tmphead.GetAttribute("taxrate")));
                            sqlstr.Parameters.AddWithValue("@osortno", tmphead.GetAttribute("osortno"));
                            sqlstr.Parameters.AddWithValue("@seqno", tmphead.GetAttribute("seqno"));
                            sqlstr.CommandText = "update asgppoutmodreqi set sortno=@sortno,ctno=@ctno,partno=@partno,qty=@qty,unit=@unit,"
                            + "oprice=@oprice,osum=@osum,taxrate=@taxrate,osortno=@osortno where seqno=@seqno";

                            sqlstr.ExecuteNonQuery();
                            sqlstr.Parameters.Clear();
                            break;
                        case "3":         //删除
                            sqlstr.Parameters.Clear();
                            sqlstr.Parameters.AddWithValue("@seqno", tmphead.GetAttribute("seqno"));
                            sqlstr.CommandText = "delete asgppoutmodreqi where seqno=@seqno";
                            sqlstr.ExecuteNonQuery();
                            sqlstr.Parameters.Clear();
                            break;
                        default: break;

                    }

                }
                // Flow handling runs after the items are written, so IsNoByFlow is asked again for
                // modes 1 and 2 and can now see the new or edited head inside the transaction.
                switch (editmode)
                {
                    case "1":
                        bflow = !DataTools.IsNoByFlow(Funcno, DBStr, "smodreqno='" + QuoteLiteral(vseqno) + "'", "asgppoutmodreqh", sqlstr);
                        // With bflow false, the request is marked done with dook=1 and FlowConfirm
                        // runs with type 1. A failure there throws and rolls back everything
                        // written so far.
                        if (bflow == false)
                        {
                            sqlstr.Parameters.Clear();
                            sqlstr.Parameters.AddWithValue("@smodreqno", vseqno);
                            sqlstr.CommandText = "update asgppoutmodreqh set dook=1 where smodreqno=@smodreqno";
                            sqlstr.ExecuteNonQuery();
                            sqlstr.Parameters.Clear();
                            if (TypeCheck.SubString(FlowConfirm(vseqno, 1, sqlstr), 0, 2).Equals("er"))
                            {
                                throw new Exception();
                            }
                        }
                        else
                        {
                            // With bflow true, the existing alert for this request is replaced by
                            // one addressed to the head's createby for the next flow step returned
                            // by GetNextFlow. The remark is the configured "addno" text.
                            string nextflow = TmpVasyAlert.GetNextFlow(sqlstr, Funcno, "m");
                            sqlstr.Parameters.Clear();
                            sqlstr.Parameters.AddWithValue("@refno", vseqno);
                            sqlstr.Parameters.AddWithValue("@dotype", nextflow);
                            sqlstr.Parameters.AddWithValue("@refby", tmphead1.GetAttribute("createby"));
                            sqlstr.Parameters.AddWithValue("@refcreateby", tmphead1.GetAttribute("createby"));
                            sqlstr.Parameters.AddWithValue("@remark", ERPConfig.GetString("addno"));
                            sqlstr.CommandText = "delete asyalert where funcno=N'" + "SG_CT_MODREQ" + "' and refno=@refno"
                                 + ";insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark)values("
                                 + "@refno,N'SG_CT_MODREQ',N'smodreqno',@dotype,@refby,@refcreateby,@remark)";
                            sqlstr.ExecuteNonQuery();
                            sqlstr.Parameters.Clear();
                        }

                        break;
                    case "2":
                        bflow = !DataTools.IsNoByFlow(Funcno, DBStr, "smodreqno='" + QuoteLiteral(vseqno) + "'", "asgppoutmodreqh", sqlstr);
                        // Same as the new-request branch, except that any alert still pending for
                        // this request is removed before it is marked done.
                        if (bflow == false)
                        {
                            sqlstr.Parameters.Clear();
                            sqlstr.Parameters.AddWithValue("@smodreqno", vseqno);
                            sqlstr.CommandText ="delete asyalert where funcno=N'" + "SG_CT_MODREQ" + "' and refno=@smodreqno;"
                             + "update asgppoutmodreqh set dook=1 where smodreqno=@smodreqno";
                            sqlstr.ExecuteNonQuery();
                            sqlstr.Parameters.Clear();
                            if (TypeCheck.SubString(FlowConfirm(vseqno, 1, sqlstr), 0, 2).Equals("er"))
                            {
                                throw new Exception();
                            }
                        }
                        else
                        {
                            string nextflow = TmpVasyAlert.GetNextFlow(sqlstr, Funcno, "m");
                            sqlstr.Parameters.Clear();
                            sqlstr.Parameters.AddWithValue("@refno", vseqno);
                            sqlstr.Parameters.AddWithValue("@dotype", nextflow);
                            sqlstr.Parameters.AddWithValue("@refby", tmphead1.GetAttribute("createby"));
                            sqlstr.Parameters.AddWithValue("@refcreateby", tmphead1.GetAttribute("createby"));
                            // The remark for a changed request starts with the head's lasteditby,
                            // followed by the configured "modifyno" text.
                            sqlstr.Parameters.AddWithValue("@remark", tmphead1.GetAttribute("lasteditby") + ERPConfig.GetString("modifyno"));
                            sqlstr.CommandText = "delete asyalert where funcno=N'" + "SG_CT_MODREQ" + "' and refno=@refno"
                                 + ";insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark)values("
                                 + "@refno,N'SG_CT_MODREQ',N'smodreqno',@dotype,@refby,@refcreateby,@remark)";
                            sqlstr.ExecuteNonQuery();
                            sqlstr.Parameters.Clear();
                        }
                        break;
                    default: break;

                }
                // Nothing is visible to other connections until this commit. The VasyDoFlow step
                // that follows uses DBStr rather than the transaction command.
                SqlHelper.SqlCommit(sqlstr);
                VasyDoFlow TmpDoFlow = new VasyDoFlow(Funcno, DBStr, "asgppoutmodreqh", "smodreqno", QuoteLiteral(vseqno), "m", editmode);
                TmpDoFlow.DoWithFlow();
                return "ok:" + vseqno;
            }
            catch (Exception e)
            {
                // Error codes are chosen from the exception message: "10" by default, "20" for
                // "datetime", "30" for "column name" and "40" for "float". Later checks win, so a
                // message containing both "datetime" and "float" gives "40". IndexOf > 0 ignores a
                // keyword found only at position 0.
                SqlHelper.SqlRollback(sqlstr);
                errstr = "10";
                if (e.Message.IndexOf("datetime") > 0)
                    errstr = "20";
                if (e.Message.IndexOf("column name") > 0)
                    errstr = "30";
                if (e.Message.IndexOf("float") > 0)
                    errstr = "40";
                return errstr;
            }

        }
        /// <summary>
        /// Runs asgppoutmodreq_sp for one request on the caller's command, so it joins the caller's
        /// transaction. doType is sent as text, e.g. 0 becomes "0" and 1 becomes "1". Returns an
        /// empty string on success and "error" on any exception, which callers detect by its first
        /// two letters.
        /// </summary>
        public static string FlowConfirm(string smodreqno, byte doType, SqlCommand command)
        {
            try
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "asgppoutmodreq_sp";
                // Clearing first drops any parameters left over from the caller's previous
                // statement, since the stored procedure must receive only these two.
                command.Parameters.Clear();
                command.Parameters.Add("@smodreqno", SqlDbType.VarChar, 40).Value = smodreqno;
                command.Parameters.Add("@dotype", SqlDbType.VarChar, 50).Value = Convert.ToString(doType);
                command.ExecuteNonQuery();
                command.Parameters.Clear();
                // Switching back to text matters because callers go on to run plain SQL on the
                // same command.
                command.CommandType = CommandType.Text;
                return "";
            }
            catch
            {
                return "error";
            }
        }
        /// <summary>
        /// Loads the history copy of a ctno, with the head from asgppoutoldh_v and items from
        /// asgppoutistory, as head-plus-children XML. It uses the same shared-command pattern as
        /// GetItem and returns an empty string on failure.
        /// </summary>
        public static string GetloldoutItem(string ctno, string DBStr)
        {
            DataSet TmpDatasetHead = new DataSet();
            DataSet TmpDatasetChild = new DataSet();
            string sqlstr = "";
            SqlCommand command = SqlHelper.GetCommand1(DBStr);
            try
            {
                SqlDataAdapter command1 = new SqlDataAdapter();
                command.CommandType = CommandType.Text;                 //head
                command.Parameters.AddWithValue("@ctno", ctno ?? "");
                sqlstr = "select * from asgppoutoldh_v where ctno=@ctno";
                command.CommandText = sqlstr;
                command1.SelectCommand = command;
                command1.Fill(TmpDatasetHead);

                // The unqualified ctno in the where clause is resolved by SQL Server. If more than
                // one joined table had a ctno column the query would fail, and the method would
                // return an empty string.
                sqlstr = @"select a.*,b.seapartdesc as partdesc,c.unitdesc from asgppoutistory a left outer join abaseapart b 
                    on a.partno=b.seapartno
                    left outer join abaunit c on a.unit=c.unitno where ctno=@ctno order by a.sortno";          //child
                command.CommandText = sqlstr;
                command1.Fill(TmpDatasetChild);
                SqlHelper.EndCommand(command);
                return ConvertXml.AddChildNodes2(TmpDatasetHead, TmpDatasetChild);
            }
            catch
            {
                SqlHelper.EndCommand(command);
                return "";
            }
        }
        /// <summary>
        /// Removes every history row for a ctno across the inbound, outbound and BOM history tables
        /// in one transaction. It returns "ok", or the exception message after a rollback.
        /// </summary>
        public static string DeloldoutHead(string ctno, string DBStr)
        {
            SqlCommand sqlstr = SqlHelper.GetTranCommand1(DBStr);
            try
            {
                sqlstr.Parameters.AddWithValue("@ctno", ctno ?? "");
                sqlstr.CommandText = @"delete from asgpInhstory where ctno=@ctno;delete from asgpInistory where ctno=@ctno;delete asgppouthstory where ctno=@ctno;delete asgppoutistory where ctno=@ctno;delete asgppoutibomstory where ctno=@ctno";              
                sqlstr.ExecuteNonQuery();
                SqlHelper.SqlCommit(sqlstr);
                return "ok";
            }
            catch (Exception e)
            {
                SqlHelper.SqlRollback(sqlstr);
                return e.Message;
            }
        }
        /// <summary>
        /// Inbound counterpart of GetloldoutItem, reading asgpinoldh_v for the head and
        /// asgpInistory for the items of one ctno.
        /// </summary>
        public static string GetloldinItem(string ctno, string DBStr)
        {
            DataSet TmpDatasetHead = new DataSet();
            DataSet TmpDatasetChild = new DataSet();
            string sqlstr = "";
            SqlCommand command = SqlHelper.GetCommand1(DBStr);
            try
            {
                SqlDataAdapter command1 = new SqlDataAdapter();
                command.CommandType = CommandType.Text;                 //head
                command.Parameters.AddWithValue("@ctno", ctno ?? "");
                sqlstr = "select * from asgpinoldh_v where ctno=@ctno";
                command.CommandText = sqlstr;
                command1.SelectCommand = command;
                command1.Fill(TmpDatasetHead);

                sqlstr = @"select a.*,b.seapartdesc as partdesc,c.unitdesc from asgpInistory a left outer join abaseapart b 
                    on a.partno=b.seapartno
                    left outer join abaunit c on a.unit=c.unitno where ctno=@ctno order by a.sortno";          //child
                command.CommandText = sqlstr;
                command1.Fill(TmpDatasetChild);
                SqlHelper.EndCommand(command);
                return ConvertXml.AddChildNodes2(TmpDatasetHead, TmpDatasetChild);
            }
            catch
            {
                SqlHelper.EndCommand(command);
                return "";
            }
        }
        /// <summary>
        /// Loads the BOM history for one history item: the head rows come from asgbomlist_v for
        /// that item's part, and the child rows come from asgppOutiBomstory linked by oseqno.
        /// </summary>
        public static string GetoldBOM(string Seqno, string DBStr)
        {

            DataSet TmpDatasetHead = new DataSet();
            DataSet TmpDatasetChild = new DataSet();
            string sqlstr = "";
            SqlCommand command = SqlHelper.GetCommand1(DBStr);
            try
            {
                SqlDataAdapter command1 = new SqlDataAdapter();
                command.CommandType = CommandType.Text;                 //head
                command.Parameters.AddWithValue("@seqno", Seqno ?? "");
                // The subquery must yield at most one partno. If several history rows share the
                // seqno, SQL Server raises an error and the method returns an empty string. If
                // none match, the head set is empty.
                sqlstr = @"select * from asgbomlist_v where partno=(select partno from asgppoutistory where seqno=@seqno)";
                command.CommandText = sqlstr;
                command1.SelectCommand = command;
                command1.Fill(TmpDatasetHead);

                // The inner join keeps only BOM rows whose part exists in abaseapart, while a
                // missing unit still leaves the row in place.
                sqlstr = @"SELECT a.*, b.seapartdesc AS partdesc,c.unitdesc FROM asgppOutiBomstory a INNER JOIN abaseapart b ON a.partno = b.seapartno left outer join abaunit c on a.unit=c.unitno where oseqno=@seqno order by sortno";          //child

                command.CommandText = sqlstr;
                command1.Fill(TmpDatasetChild);
                return ConvertXml.AddChildNodes2(TmpDatasetHead, TmpDatasetChild);
            }
            catch
            {
                return "";
            }
            finally
            {
                // Ending the command in finally covers both the return of the XML and the
                // empty-string return after a failure.
                SqlHelper.EndCommand(command);
            }
        }
    }
}
