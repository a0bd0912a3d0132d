/*
 * Reads and saves a header-and-lines record keyed by scarryno, plus a second level of rows hanging
 * off each line, through SQL commands obtained from SqlHelper. The two read methods run two
 * parameterized selects on one command, one for parent rows and one for child rows, and pass both
 * DataSets to ConvertXml.AddChildNodes2 to build XML; any failure returns an empty string. The two
 * save methods take rs:data/z:row XML and apply each row by its editmode inside one transaction,
 * returning "ok:" or, after a rollback, a numeric error code. Around the writes, FlowConfirm runs
 * a stored procedure with doType 0 before changes and 1 after. When that procedure reports
 * success, FlowConfirm refreshes contract sums through UpdateContractInSum.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using com.midarex.elvavan.DataAccessLayer;
using System.Xml;
using System.Xml.Schema;
using renrato.Components;
using renrato.Components.SY;
using renrato.Components.common;

namespace renrato.Components.SG
{
    /// <summary>
    /// Holds only static members, and the constructor below is empty, so nothing is kept between
    /// calls.
    /// </summary>
    public class Vasgsurpluscarry
    {
        /// <summary>
        /// Function key passed to every flow check, to VasyAlert.GetNextFlow and to VasyDoFlow; the
        /// alert SQL below spells the same value as a literal, so both must change together.
        /// </summary>
        private const string Funcno = "SG_REF_CARRY";

        public Vasgsurpluscarry()
        {
        }

        /// <summary>
        /// Loads one record by scarryno as nested XML: header rows from asgsurpluscarrylist_v, and
        /// its lines with part, unit and country descriptions ordered by sortno.
        /// </summary>
        public static string GetItem(string scarryno, string DBStr)
        {
            System.Data.DataSet ds, ds1;
            ds = new DataSet();
            ds1 = new DataSet();
            string strSQL = "";
            SqlCommand command = SqlHelper.GetCommand1(DBStr);
            try
            {
                SqlDataAdapter da = new SqlDataAdapter();
                command.CommandType = CommandType.Text;
                // The ?? sends a null key as an empty string, which matches only a record whose
                // scarryno is empty.
                command.Parameters.AddWithValue("@scarryno", scarryno ?? "");
                strSQL = "select * from asgsurpluscarrylist_v where scarryno=@scarryno";
                command.CommandText = strSQL;
                da.SelectCommand = command;
                // The same adapter and command, with @scarryno still attached, serve the second
                // query once CommandText is replaced.
                da.Fill(ds);
                strSQL = "select a.*,b.seapartdesc as partdesc,c.unitdesc,ocountrydesc=d.countrydesc from asgsurpluscarryi a "
                        + "left outer join abaseapart b on a.partno=b.seapartno left outer join abaunit c on a.unit=c.unitno "
                        + " left outer join abgcountry d on a.ocountry=d.countryno "
                        + "where a.scarryno=@scarryno order by sortno";
                command.CommandText = strSQL;
                // Lines go into a separate DataSet so AddChildNodes2 receives parent rows and
                // child rows apart.
                da.Fill(ds1);
                SqlHelper.EndCommand(command);
                return ConvertXml.AddChildNodes2(ds, ds1); ;
            }
            catch
            {
                // Any exception is swallowed here: the command is ended and an empty string is
                // returned.
                SqlHelper.EndCommand(command);
                return "";
            }
        }

        /// <summary>
        /// Saves one header and its lines in a single transaction, in this order: the header by
        /// editmode, the lines, the alert or flow confirmation, the commit and then VasyDoFlow. It
        /// returns "ok:" plus the key, or 10, 20, 30 or 40 after a rollback.
        /// </summary>
        public static string SaveItem(System.Xml.XmlDocument TmpXmlDocument, string DBStr)
        {
            System.DateTime dodt;
            VasySeqNo TmpVasySeqNo;
            bool FlowLast = false;
            XmlElement row1;
            XmlElement row2;
            XmlElement currow;
            XmlNodeList rowchild;
            string ErrorStr = "";
            string sql = "";
            string doby = "";
            string scarryno = "";
            SqlCommand command = SqlHelper.GetTranCommand1(DBStr);

            try
            {
                sql = TmpXmlDocument.InnerXml.Replace("'", "''");
                System.Xml.XmlDocument TmpXmlDocument1 = new System.Xml.XmlDocument();
                TmpXmlDocument1.LoadXml(sql);
                System.Xml.XmlNamespaceManager nsmgr = ConvertXml.getNamespaceManager_rsz(TmpXmlDocument1.NameTable);
                // row1 is the first z:row under rs:data and is treated as the header. If the XML
                // has no z:row, row1 is null and the next GetAttribute throws, ending in code 10.
                row1 = (XmlElement)TmpXmlDocument1.SelectSingleNode("//rs:data/z:row", nsmgr);
                // row2 is the first nested z:row; without lines it falls back to row1, so ctno is
                // then read from the header row itself.
                row2 = (XmlElement)TmpXmlDocument1.SelectSingleNode("//rs:data/z:row/z:row", nsmgr) ?? row1;
                //要修改的订单号
                if (row1.GetAttribute("scarryno").Trim().Length == 0)
                {
                    // The date comes from the dodt attribute in three cases: empty gives now, text
                    // that fails TypeCheck.IsDate gives now, and otherwise its first ten
                    // characters are converted.
                    if (row1.GetAttribute("dodt").Length == 0)
                        dodt = DateTime.Now;
                    else
                        if (!TypeCheck.IsDate(row1.GetAttribute("dodt")))
                            dodt = DateTime.Now;
                        else
                            dodt = Convert.ToDateTime(TypeCheck.SubString(row1.GetAttribute("dodt"), 0, 10));
                    // Only an empty dodt attribute is written back as yyyy-MM-dd, and the header
                    // insert below reads that attribute, not the dodt variable.
                    if (row1.GetAttribute("dodt").Length == 0) row1.SetAttribute("dodt", dodt.ToString("yyyy-MM-dd"));
                    TmpVasySeqNo = new VasySeqNo();
                    // A new key is drawn only when scarryno is blank, using the transaction
                    // command.
                    scarryno = TmpVasySeqNo.NextSeqno("scarryno", dodt, command);
                }
                else
                {
                    // An existing key is taken as given; the update and delete statements below
                    // read the attribute again rather than this variable.
                    scarryno = row1.GetAttribute("scarryno");
                }
                VasyAlert TmpVasyAlert = new VasyAlert();
                TmpVasyAlert.setDBStr = DBStr;
                // doby holds the header's editmode (1, 2 or 3), not its doby attribute; it drives
                // the line loop and the after-save step.
                doby = row1.GetAttribute("editmode");
                if (doby != "1")
                {
                    // A new record has no header row yet, so the flow state is only looked up for
                    // other modes. FlowLast is the negation of DataTools.IsNoByFlow for this key
                    // on asgsurpluscarryh.
                    FlowLast = !DataTools.IsNoByFlow(Funcno, DBStr, "scarryno='" + scarryno + "'", "asgsurpluscarryh", command);
                }
                switch (row1.GetAttribute("editmode"))
                {
                    case "1":   //新增
                        //录入
                        command.CommandText = "insert asgsurpluscarryh(scarryno,dodt,doby,remark,createby,lasteditby,ctno) "
                            + "values('" + scarryno + "',N'" + TypeCheck.SubString(row1.GetAttribute("dodt"), 0, 10) + "',N'"
                            + row1.GetAttribute("doby") + "',N'"
                            + row1.GetAttribute("remark") + "',N'"
                            + row1.GetAttribute("createby") + "',N'"
                            + row1.GetAttribute("lasteditby") + "',N'"
                            + row2.GetAttribute("ctno") + "')";
                        command.ExecuteNonQuery();
                        break;
                    case "2":   //修改
                        // With FlowLast false, FlowConfirm with doType 0 runs before the header
                        // changes. A result starting with "er", which includes FlowConfirm's own
                        // "error", throws a plain Exception that the catch maps to code 10.
                        if (!FlowLast)
                            if (TypeCheck.SubString(FlowConfirm(scarryno, 0, command), 0, 2).Equals("er"))
                                throw new Exception();
                        command.CommandText = "update asgsurpluscarryh set  dodt=N'" + TypeCheck.SubString(row1.GetAttribute("dodt"), 0, 10) + "'"
                            + ",doby=N'" + row1.GetAttribute("doby")
                            + "',remark=N'" + row1.GetAttribute("remark")
                            + "',lasteditby =N'" + row1.GetAttribute("lasteditby")
                            + "',ctno =N'" + row2.GetAttribute("ctno")
                            + "',lasteditdt=getdate()  where scarryno=N'" + row1.GetAttribute("scarryno") + "' ";
                        command.ExecuteNonQuery();
                        break;
                    case "3":   //删除
                        if (!FlowLast)
                            if (TypeCheck.SubString(FlowConfirm(scarryno, 0, command), 0, 2).Equals("er"))
                                throw new Exception();
                        // One batch removes this record's alerts and every row keyed by scarryno
                        // in the header, history, line and second-level tables, all inside the
                        // transaction.
                        command.CommandText = "delete asyalert where funcno=N'SG_REF_CARRY' and refno=N'" + scarryno + "' "
                            + ";delete asgsurpluscarryh where scarryno=N'" + row1.GetAttribute("scarryno") + "' "
                            + ";delete asgsurpluscarryhist where scarryno=N'" + row1.GetAttribute("scarryno") + "' "
                            + ";delete asgsurpluscarryi where scarryno=N'" + row1.GetAttribute("scarryno") + "' "
                            + ";delete asgsurpluscarryii where scarryno=N'" + row1.GetAttribute("scarryno") + "' ;";
                        command.ExecuteNonQuery();
                        break;
                }
                // Lines are skipped for a deleted header because their rows were already removed
                // above.
                if (doby != "3")
                {
                    rowchild = TmpXmlDocument1.SelectNodes("//rs:data/z:row/z:row", nsmgr);
                    //子文件
                    for (int i = 0; i < rowchild.Count; i++)
                    {
                        // Each nested row follows its own editmode. Mode 0 rewrites only sortno, 1
                        // inserts under the header's key (the new one when just drawn), 2 rewrites
                        // by seqno, and 3 deletes. Any other value is ignored.
                        currow = (XmlElement)rowchild[i];
                        switch (currow.GetAttribute("editmode"))
                        {
                            case "0":
                                command.CommandText = "update asgsurpluscarryi set sortno=" + Convert.ToDouble(currow.GetAttribute("sortno"))
                                    + " where seqno='" + currow.GetAttribute("seqno") + "'";
                                command.ExecuteNonQuery();
                                break;
                            case "1":
                                command.CommandText = "insert asgsurpluscarryi("
                                    + "scarryno,ctno,partno,sortno,qty,unit,oprice,osum,taxrate,ocountry,osortno)"
                                    + "values( '"
                                    + scarryno + "',N'"
                                    + currow.GetAttribute("ctno") + "',N'"
                                    + currow.GetAttribute("partno") + "',N'"
                                    + currow.GetAttribute("sortno") + "',N'"
                                    + Convert.ToDouble(currow.GetAttribute("qty")) + "',N'"
                                    + currow.GetAttribute("unit") + "',"
                                    + Convert.ToDouble(currow.GetAttribute("oprice")) + ","
                                    + Convert.ToDouble(currow.GetAttribute("osum")) + ",N'"
                                    + Convert.ToDouble(currow.GetAttribute("taxrate")) + "',N'"
                                    + currow.GetAttribute("ocountry") + "',N'"
                                    + currow.GetAttribute("osortno") + "')";
                                command.ExecuteNonQuery();
                                break;
                            case "2":
                                command.CommandText = "update asgsurpluscarryi set "
                                    + "sortno=" + Convert.ToDouble(currow.GetAttribute("sortno"))
                                    + ",ctno=N'" + currow.GetAttribute("ctno")
                                    + "',partno=N'" + currow.GetAttribute("partno")
                                    + "',qty=" + Convert.ToDouble(currow.GetAttribute("qty"))
                                    + ",unit=N'" + currow.GetAttribute("unit")
                                    + "',oprice=" + Convert.ToDouble(currow.GetAttribute("oprice"))
                                    + ",osum=" + Convert.ToDouble(currow.GetAttribute("osum"))
                                    + ",taxrate=" + Convert.ToDouble(currow.GetAttribute("taxrate"))
                                    + ",ocountry=N'" + currow.GetAttribute("ocountry")
                                    + "',osortno=N'" + currow.GetAttribute("osortno")
                                    + "' where seqno='" + currow.GetAttribute("seqno") + "'";
                                command.ExecuteNonQuery();
                                break;
                            case "3":
                                // The two deletes run as one batch; second-level rows are found by
                                // oseqno equal to the deleted line's seqno.
                                command.CommandText = "delete asgsurpluscarryi where seqno=N'" + currow.GetAttribute("seqno") + "'"
                                    + "delete asgsurpluscarryii where oseqno=N'" + currow.GetAttribute("seqno") + "'";
                                command.ExecuteNonQuery();
                                break;
                        }
                    }
                }
                // The flow state is read again after the writes so that a header inserted above is
                // visible to IsNoByFlow; mode 3 has no step here.
                switch (doby)
                {
                    case "1":
                        FlowLast = !DataTools.IsNoByFlow(Funcno, DBStr, "scarryno='" + scarryno + "'", "asgsurpluscarryh", command);
                        if (!FlowLast)
                        {
                            // With FlowLast false, the header is marked dook=1 before FlowConfirm
                            // runs with doType 1, and an "er" result aborts the save.
                            command.CommandText = "update asgsurpluscarryh set dook=1 where scarryno=N'" + scarryno + "'";
                            command.ExecuteNonQuery();
                            if (TypeCheck.SubString(FlowConfirm(scarryno, 1, command), 0, 2).Equals("er"))
                                throw new Exception();
                        }
                        else
                        {
                            // Otherwise any alert for this key is replaced by one whose dotype
                            // comes from GetNextFlow. Its refby and refcreateby are both createby,
                            // and its remark is the configured addno text.
                            command.CommandText = "delete asyalert where funcno=N'SG_REF_CARRY' and refno=N'" + scarryno
                                + "';insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark)"
                                + "values('" + scarryno + "',"
                                + "N'SG_REF_CARRY',"
                                + "N'scarryno',"
                                + "N'" + TmpVasyAlert.GetNextFlow(command, Funcno, "m") + "',"
                                + "N'" + row1.GetAttribute("createby") + "',"
                                + "N'" + row1.GetAttribute("createby") + "',"
                                + "N'" + ERPConfig.GetString("addno") + "')";
                            command.ExecuteNonQuery();
                        }
                        break;
                    case "2":
                        FlowLast = !DataTools.IsNoByFlow(Funcno, DBStr, "scarryno='" + scarryno + "'", "asgsurpluscarryh", command);
                        if (!FlowLast)
                        {
                            // The modify branch also clears this record's alerts before marking
                            // dook and confirming.
                            command.CommandText = "delete asyalert where funcno=N'SG_REF_CARRY' and refno=N'" + scarryno
                                + "';update asgsurpluscarryh set dook=1 where scarryno=N'" + scarryno + "'";
                            command.ExecuteNonQuery();
                            if (TypeCheck.SubString(FlowConfirm(scarryno, 1, command), 0, 2).Equals("er"))
                                throw new Exception();
                        }
                        else
                        {
                            // The modify alert's remark is lasteditby followed directly by the
                            // configured modifyno text, with no separator.
                            command.CommandText = "delete asyalert where funcno=N'SG_REF_CARRY' and refno=N'" + scarryno
                            + "';insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark)"
                            + "values('" + scarryno + "',"
                            + "N'SG_REF_CARRY',"
                            + "N'scarryno',"
                            + "N'" + TmpVasyAlert.GetNextFlow(command, Funcno, "m") + "',"
                            + "N'" + row1.GetAttribute("createby") + "',"
                            + "N'" + row1.GetAttribute("createby") + "',"
                            + "N'" + row1.GetAttribute("lasteditby")
                            + ERPConfig.GetString("modifyno") + "')";
                            command.ExecuteNonQuery();
                        }
                        break;
                }
                // The commit comes before VasyDoFlow. VasyDoFlow is given DBStr, the table, the
                // key and the mode rather than the transaction command.
                SqlHelper.SqlCommit(command);
                VasyDoFlow TmpVasyDoFlow = new VasyDoFlow(Funcno, DBStr, "asgsurpluscarryh", "scarryno", scarryno, "m", doby);
                TmpVasyDoFlow.DoWithFlow();
                // The returned key is the freshly drawn number when a header was inserted.
                return "ok:" + scarryno;
            }
            catch (Exception e)
            {
                // Later checks override earlier ones, and IndexOf > 0 ignores a match at position
                // 0. A message containing both datetime and float yields 40; one containing none
                // of the three words yields 10.
                SqlHelper.SqlRollback(command);
                ErrorStr = "10";
                if (e.Message.IndexOf("datetime") > 0)
                    ErrorStr = "20";
                if (e.Message.IndexOf("column name") > 0)
                    ErrorStr = "30";
                if (e.Message.IndexOf("float") > 0)
                    ErrorStr = "40";
                return ErrorStr;
            }
        }//--------------------------------------------------------------------
        /// <summary>
        /// Loads one line together with its second-level rows, in the same nested XML form that
        /// GetItem produces.
        /// </summary>
        public static string GetJuniorItem(string oseqno, string DBStr)
        {
            System.Data.DataSet ds, ds1;
            ds = new DataSet();
            ds1 = new DataSet();
            string strSQL = "";
            SqlCommand command = SqlHelper.GetCommand1(DBStr);
            try
            {
                SqlDataAdapter da = new SqlDataAdapter();
                command.CommandType = CommandType.Text;
                command.Parameters.AddWithValue("@oseqno", oseqno ?? "");
                // The line is matched when its seqno, converted to text and wrapped in braces,
                // equals @oseqno, so seqno text ABC is requested as {ABC}.
                strSQL = "select a.*,b.seapartdesc as partdesc from asgsurpluscarryi a "
                    + "left outer join abaseapart b on a.partno=b.seapartno "
                    + "where '{'+convert(varchar(40), a.seqno)+'}' = @oseqno";
                command.CommandText = strSQL;
                da.SelectCommand = command;
                da.Fill(ds);
                // Second-level rows are matched on oseqno directly against that same braced value
                // and ordered by sortno.
                strSQL = "select a.*,b.seapartdesc as partdesc,c.unitdesc,ocountrydesc=d.countrydesc from asgsurpluscarryii a "
                        + "left outer join abaseapart b on a.partno=b.seapartno left outer join abaunit c on a.unit=c.unitno "
                        + " left outer join abgcountry d on a.ocountry=d.countryno "
                        + "where a.oseqno=@oseqno order by sortno";
                command.CommandText = strSQL;
                da.Fill(ds1);
                SqlHelper.EndCommand(command);
                return ConvertXml.AddChildNodes2(ds, ds1); ;
            }
            catch
            {
                // As in GetItem, any exception ends the command and returns an empty string.
                SqlHelper.EndCommand(command);
                return "";
            }
        }

        /// <summary>
        /// Applies the nested z:rows to asgsurpluscarryii in one transaction, between FlowConfirm
        /// calls when FlowLast is false.
        /// </summary>
        public static string SaveJuniorItem(System.Xml.XmlDocument TmpXmlDocument, string DBStr)
        {
            XmlElement row2;
            XmlNodeList rowchild;
            string ErrorStr = "";
            string sql = "";
            string scarryno = "";
            bool FlowLast = false;
            SqlCommand command = SqlHelper.GetTranCommand1(DBStr);

            try
            {

                sql = TmpXmlDocument.InnerXml.Replace("'", "''");
                System.Xml.XmlDocument TmpXmlDocument1 = new System.Xml.XmlDocument();
                TmpXmlDocument1.LoadXml(sql);
                System.Xml.XmlNamespaceManager nsmgr = ConvertXml.getNamespaceManager_rsz(TmpXmlDocument1.NameTable);
                rowchild = TmpXmlDocument1.SelectNodes("//rs:data/z:row/z:row", nsmgr);
                //子文件
                if (rowchild.Count > 0)
                {
                    row2 = (XmlElement)rowchild[0];
                    scarryno = row2.GetAttribute("scarryno");
                    VasyAlert TmpVasyAlert = new VasyAlert();
                    TmpVasyAlert.setDBStr = DBStr;
                    FlowLast = !DataTools.IsNoByFlow(Funcno, DBStr, "scarryno='" + scarryno + "'", "asgsurpluscarryh", command);
                    if (!FlowLast)
                    {
                        if (TypeCheck.SubString(FlowConfirm(scarryno, 0, command), 0, 2).Equals("er"))
                            throw new Exception();
                    }
                }
                for (int i = 0; i < rowchild.Count; i++)
                {
                    // The modes match SaveItem's line loop, with three differences: each insert
                    // uses its own scarryno and oseqno attributes, osortno and inqty must be
                    // numeric, and a delete removes only the one row.
                    row2 = (XmlElement)rowchild[i];
                    switch (row2.GetAttribute("editmode"))
                    {
                        case "0":
                            command.CommandText = "update asgsurpluscarryii set sortno=" + Convert.ToDouble(row2.GetAttribute("sortno"))
                                + " where seqno='" + row2.GetAttribute("seqno") + "'";
                            command.ExecuteNonQuery();
                            break;
                        case "1":
                            command.CommandText = "insert asgsurpluscarryii("
                                + "scarryno,ctno,partno,sortno,qty,unit,oprice,osum,taxrate,ocountry,osortno,inqty,oseqno)"
                                + "values( '"
                                + row2.GetAttribute("scarryno") + "',N'"
                                + row2.GetAttribute("ctno") + "',N'"
                                + row2.GetAttribute("partno") + "',N'"
                                + row2.GetAttribute("sortno") + "',N'"
                                + Convert.ToDouble(row2.GetAttribute("qty")) + "',N'"
                                + row2.GetAttribute("unit") + "',"
                                + Convert.ToDouble(row2.GetAttribute("oprice")) + ","
                                + Convert.ToDouble(row2.GetAttribute("osum")) + ",N'"
                                + Convert.ToDouble(row2.GetAttribute("taxrate")) + "',N'"
                                + row2.GetAttribute("ocountry") + "',"
                                + Convert.ToDouble(row2.GetAttribute("osortno")) + ","
                                + Convert.ToDouble(row2.GetAttribute("inqty")) + ",N'"
                                + row2.GetAttribute("oseqno") + "')";
                            command.ExecuteNonQuery();
                            break;
                        case "2":
                            command.CommandText = "update asgsurpluscarryii set "
                                + "sortno=" + Convert.ToDouble(row2.GetAttribute("sortno"))
                                + ",ctno=N'" + row2.GetAttribute("ctno")
                                + "',partno=N'" + row2.GetAttribute("partno")
                                + "',qty=" + Convert.ToDouble(row2.GetAttribute("qty"))
                                + ",unit=N'" + row2.GetAttribute("unit")
                                + "',oprice=" + Convert.ToDouble(row2.GetAttribute("oprice"))
                                + ",osum=" + Convert.ToDouble(row2.GetAttribute("osum"))
                                + ",taxrate=" + Convert.ToDouble(row2.GetAttribute("taxrate"))
                                + ",ocountry=N'" + row2.GetAttribute("ocountry")
                                + "',osortno=" + Convert.ToDouble(row2.GetAttribute("osortno"))
                                + ",inqty=" + Convert.ToDouble(row2.GetAttribute("inqty"))
                                + " where seqno='" + row2.GetAttribute("seqno") + "'";
                            command.ExecuteNonQuery();
                            break;
                        case "3":
                            command.CommandText = "delete asgsurpluscarryii where seqno=N'" + row2.GetAttribute("seqno") + "'";
                            command.ExecuteNonQuery();
                            break;
                    }
                }
                // The closing FlowConfirm with doType 1 runs only when the opening one did, that
                // is, rows exist and FlowLast is false.
                if (rowchild.Count > 0 && !FlowLast)
                {
                    if (TypeCheck.SubString(FlowConfirm(scarryno, 1, command), 0, 2).Equals("er"))
                        throw new Exception();
                }
                SqlHelper.SqlCommit(command);
                // Unlike SaveItem, no key is appended, and no alert or VasyDoFlow step follows.
                return "ok:";
            }
            catch (Exception e)
            {
                // Error codes map exactly as in SaveItem: 10 by default, overridden by 20, 30 or
                // 40.
                SqlHelper.SqlRollback(command);
                ErrorStr = "10";
                if (e.Message.IndexOf("datetime") > 0)
                    ErrorStr = "20";
                if (e.Message.IndexOf("column name") > 0)
                    ErrorStr = "30";
                if (e.Message.IndexOf("float") > 0)
                    ErrorStr = "40";
                return ErrorStr;
            }
        }
        public static string FlowConfirm(string scarryno, byte doType, SqlCommand command)
        {
            bool FlowLast = false;
            string ctno = "";
            try
            {
                // Clearing removes parameters left on the shared command before the three
                // procedure parameters are added.
                command.Parameters.Clear();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "asgsurpluscarryflowconfirm_sp";
                command.Parameters.Add("@scarryno", SqlDbType.VarChar, 30).Value = scarryno;
                command.Parameters.Add("@dotype", SqlDbType.TinyInt).Value = doType;
                command.Parameters.Add("@returnvalue", SqlDbType.NVarChar, 200);
                command.Parameters["@returnvalue"].Direction = ParameterDirection.Output;
                command.ExecuteNonQuery();
                if (command.Parameters["@returnvalue"].Value.ToString() == "")
                {
                    command.CommandType = CommandType.Text;
                    System.Data.DataSet ds = new DataSet();
                    // The adapter shares the command, so each CommandText change retargets it; the
                    // procedure parameters stay attached while these text queries run.
                    SqlDataAdapter da = new SqlDataAdapter(command);
                    command.CommandText = "select distinct ctno from asgsurpluscarryi where scarryno='" + scarryno + "'";
                    da.Fill(ds);
                    // Each distinct ctno on the lines gets its insum refreshed only when the
                    // negated IsNoByFlow for SG_CT_IP on asgpinh is false. The ctno has its quotes
                    // doubled for that filter.
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        ctno = ds.Tables[0].Rows[i][0].ToString();
                        FlowLast = !DataTools.IsNoByFlow("SG_CT_IP", command.Connection.ConnectionString, "ctno='" + ctno.Replace("'", "''") + "'", "asgpinh", command);
                        if (!FlowLast)
                        {
                            UpdateContractInSum(ctno, command);
                        }
                    }
                    command.CommandText = "select distinct ctno from asgsurpluscarryii where scarryno='" + scarryno + "'";
                    // A fresh DataSet is needed, because filling the old one would append these
                    // rows to Tables[0] after the first query's rows and the loop would revisit
                    // those contract numbers.
                    ds = new DataSet();
                    da.Fill(ds);
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        ctno = ds.Tables[0].Rows[i][0].ToString();
                        FlowLast = !DataTools.IsNoByFlow("SG_CT_IP", command.Connection.ConnectionString, "ctno='" + ctno.Replace("'", "''") + "'", "asgpinh", command);
                        if (!FlowLast)
                        {
                            UpdateContractInSum(ctno, command);
                        }
                    }
                    return "";
                }
                else
                    return command.Parameters["@returnvalue"].Value.ToString();
            }
            catch
            {
                return "error";
            }
        }

        private static void UpdateContractInSum(string ctno, SqlCommand command)
        {
            command.CommandType = CommandType.Text;
            command.CommandText = "update asgppouth  set asgppouth.insum=asgpinh.insum from asgpinh "
                + "where asgppouth.ctno=asgpinh.ctno and asgppouth.ctno=@ctno";
            command.Parameters.AddWithValue("@ctno", ctno);
            try
            {
                command.ExecuteNonQuery();
            }
            finally
            {
                command.Parameters.RemoveAt("@ctno");
            }
        }
    }
}
