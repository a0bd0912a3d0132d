/*
 * Loads and saves shipping orders, which are made of an asgouth header and asgouti lines. GetItem
 * reads the header and its lines and nests them into one XML string. SaveItem applies a posted XML
 * document inside one transaction: it saves the header first, then each line according to its own
 * editmode, then either marks the order done and updates contract sent quantities, or queues an
 * approval alert, depending on the flow check. After the commit it runs VasyDoFlow. FlowConfirm
 * adds or subtracts this order's line quantities from asgppouti.sendqty using the caller's
 * command, and SaveItem calls it both before and after the lines change.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Text;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;
using renrato.Components.SY;

namespace renrato.Components.SG
{
	/// <summary>
	/// 出貨單
	/// </summary>
	public class Vasgout
	{
		public Vasgout()
		{
		}

		#region 单笔操作
		//得到一条记录
        private const string Funcno = "SG_REF_PO";
		 public static string  GetItem(string OutNO,string DBStr)
		{
			DataSet lds=new DataSet();
			DataSet lds1=new DataSet();

			string strsql="";
			SqlCommand command=SqlHelper.GetCommand1(DBStr);
			 try
			{
				SqlDataAdapter tSQLDAP = new SqlDataAdapter();

				command.CommandType=System.Data.CommandType.Text;
				// A single command and its one @outno parameter serve both queries.
				command.Parameters.AddWithValue("@outno", OutNO ?? "");
				strsql="select * from asgouthlist_v where outno=@outno";
                command.CommandText = strsql;
				// The adapter's SelectCommand is this same command object, so changing CommandText
				// before the second Fill makes that Fill load the lines. Header rows go into lds
				// and lines, ordered by sortno, go into lds1. AddChildNodes2 then combines the
				// two.
				tSQLDAP.SelectCommand=command;
				tSQLDAP.Fill(lds);

				strsql="select a.* from asgouti_v a where a.outno=@outno order by a.sortno";
                command.CommandText = strsql;
				tSQLDAP.Fill(lds1);
				
				SqlHelper.EndCommand(command);
				return ConvertXml.AddChildNodes2(lds,lds1);
			}
			catch
			{
                SqlHelper.EndCommand(command);
				// Any failure returns an empty string after the command is released.
				return "";
			}
		}
		
		//Save
		public static string SaveItem(System.Xml.XmlDocument TmpXmlDocument,string DBStr)
		{			
			DateTime nowdate;
			bool flowsign=false;
			XmlNamespaceManager nsmgr;
			XmlElement root,tmpnode,tmpnode1,tmpnode2;//tmpnode为表头，tmpnode2为表身，tmpnode1为合同
			XmlNodeList xnlchange;
			
			string strxml,rtstr="",editmode="",rtstr1,outno="";
			// This command carries a transaction. Every statement up to SqlCommit runs in it, and
			// the catch block rolls it back.
			SqlCommand command=SqlHelper.GetTranCommand1(DBStr);

            #region 修改執行

            try
			{
				// Every single quote in the document is doubled and the XML is reloaded, because
				// attribute values are later concatenated into quoted SQL literals. For example,
				// O'Neil is written into the SQL as O''Neil. Callers should pass raw text, since
				// already-doubled quotes would be doubled again.
				strxml=TmpXmlDocument.InnerXml.Replace("'","''");
				XmlDocument xmldoc=new XmlDocument();
				xmldoc.LoadXml(strxml);
				nsmgr=ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);
				root=(XmlElement)xmldoc.SelectSingleNode("//rs:data/z:row",nsmgr);//表头节点
				// tmpnode1 is the first line row and is used only to supply the header's ctno.
				// When the order has no lines, it falls back to the header row itself.
				tmpnode1=(XmlElement)xmldoc.SelectSingleNode("//rs:data/z:row/z:row",nsmgr) ?? root;//合同节点
			
				// A blank outno means a new order. The numbering date comes from the first 10
				// characters of dodt if that is a valid date, and from the current time otherwise.
				// An empty dodt is filled in as yyyy-MM-dd so the insert stores it, while a
				// non-empty invalid dodt is kept as posted.
				if(root.GetAttribute("outno").Trim().Length==0)
				{					
					if(root.GetAttribute("dodt").Length == 0)         
						nowdate=System.DateTime.Now;
					else if(!TypeCheck.IsDate(root.GetAttribute("dodt")))
						nowdate=System.DateTime.Now;
					else
						nowdate=Convert.ToDateTime(TypeCheck.SubString(root.GetAttribute("dodt"),0,10));
					
					if (root.GetAttribute("dodt").Length == 0) root.SetAttribute("dodt", nowdate.ToString("yyyy-MM-dd"));
					VasySeqNo tmpseqno=new VasySeqNo();
					// The new number is drawn through the transactional command, keyed by "outno"
					// and nowdate.
					outno=tmpseqno.NextSeqno("outno",nowdate,command);
				}
				else
					outno=root.GetAttribute("outno");
				tmpnode=root;

                //↓↓↓eip专用↓↓↓

                renrato.Components.common.VasyAlert alert = new common.VasyAlert();
                alert.setDBStr = DBStr;

                //↑↑↑eip专用↑↑↑

                //↓↓↓flow专用↓↓↓

                editmode = root.GetAttribute("editmode");
                // For edits and deletes, flowsign is read before anything changes. It is true when
                // IsNoByFlow reports false for this outno.
                if (!(editmode == "1"))
                    flowsign = !DataTools.IsNoByFlow(Funcno, DBStr, "outno='" + outno + "'", "asgouth", command);

                //↑↑↑flow专用↑↑↑

                switch (root.GetAttribute("editmode"))
                {
                    case "1":
                        command.CommandText = "insert asgouth(outno,ctno,custno,dodt,doby,beianno,duedt,"
                        + "transport,transportdesc,carryno,tradeno,payment,licno,tranfrom,tranto,bargainno,"
                        + "carriage,keepprice,incidentprice,qty,packtpno,tweight,netweight,containerno,note,pdfactory,"
                        + "remark,createby,lasteditby,curcode,excrate)  values('"
                        + outno + "',N'" + tmpnode1.GetAttribute("ctno") + "',N'" + tmpnode.GetAttribute("custno") + "',N'" + TypeCheck.SubString(tmpnode.GetAttribute("dodt"), 0, 10) + "',N'" + tmpnode.GetAttribute("doby")
                         + "',N'" + tmpnode.GetAttribute("beianno") + "',N'" + TypeCheck.SubString(tmpnode.GetAttribute("duedt"), 0, 10) + "',N'" + tmpnode.GetAttribute("transport")
                          + "',N'" + tmpnode.GetAttribute("transportdesc") + "',N'" + tmpnode.GetAttribute("carryno")
                           + "',N'" + tmpnode.GetAttribute("tradeno") + "',N'" + tmpnode.GetAttribute("payment") + "',N'" + tmpnode.GetAttribute("licno")
                          + "',N'" + tmpnode.GetAttribute("tranfrom") + "',N'" + tmpnode.GetAttribute("tranto") + "',N'" + tmpnode.GetAttribute("bargainno")
                          + "'," + Convert.ToDouble(tmpnode.GetAttribute("carriage")) + "," + Convert.ToDouble(tmpnode.GetAttribute("keepprice"))
                          + "," + Convert.ToDouble(tmpnode.GetAttribute("incidentprice")) + "," + Convert.ToDouble(tmpnode.GetAttribute("qty")) + ",N'" + tmpnode.GetAttribute("packtpno")
                           + "'," + Convert.ToDouble(tmpnode.GetAttribute("tweight")) + "," + Convert.ToDouble(tmpnode.GetAttribute("netweight")) + ",N'" + tmpnode.GetAttribute("containerno")
                           + "',N'" + tmpnode.GetAttribute("note") + "',N'" + tmpnode.GetAttribute("pdfactory")
                           + "',N'" + tmpnode.GetAttribute("remark") + "',N'" + tmpnode.GetAttribute("createby") + "',N'" + tmpnode.GetAttribute("lasteditby")
                           + "','" + tmpnode.GetAttribute("curcode") + "'," + Convert.ToDouble(tmpnode.GetAttribute("excrate")) + ")";
                        command.ExecuteNonQuery();
                        break;

                    #region 修改

                    case "2":
                        // When not under flow, the lines' current quantities are first subtracted
                        // from sendqty. They are added back after the lines are saved, so the net
                        // change equals the new quantities minus the old ones. A FlowConfirm
                        // result starting with "er" aborts the save through the catch block.
                        if ((!flowsign) && (TypeCheck.SubString(
                            FlowConfirm(outno, 0, command), 0, 2).Equals("er")))
                            throw new Exception();

                        // The WHERE clause takes outno from the header attribute, while the SET
                        // values come from tmpnode, except ctno, which comes from tmpnode1.
                        command.CommandText = "update asgouth set ctno=N'" + tmpnode1.GetAttribute("ctno") + "',custno=N'" + tmpnode.GetAttribute("custno")
                            + "',dodt=N'" + TypeCheck.SubString(tmpnode.GetAttribute("dodt"), 0, 10) + "',doby=N'" + tmpnode.GetAttribute("doby")
                            + "',beianno=N'" + tmpnode.GetAttribute("beianno") + "',duedt=N'" + TypeCheck.SubString(tmpnode.GetAttribute("duedt"), 0, 10) + "',transport=N'" + tmpnode.GetAttribute("transport")
                              + "',transportdesc=N'" + tmpnode.GetAttribute("transportdesc") + "',carryno=N'" + tmpnode.GetAttribute("carryno") + "',tradeno=N'" + tmpnode.GetAttribute("tradeno")
                               + "',payment=N'" + tmpnode.GetAttribute("payment") + "',licno=N'" + tmpnode.GetAttribute("licno") + "',tranfrom=N'" + tmpnode.GetAttribute("tranfrom")
                              + "',tranto=N'" + tmpnode.GetAttribute("tranto") + "',bargainno=N'" + tmpnode.GetAttribute("bargainno")
                              + "',carriage=" + Convert.ToDouble(tmpnode.GetAttribute("carriage")) + ",keepprice=" + Convert.ToDouble(tmpnode.GetAttribute("keepprice")) + ",incidentprice=" + Convert.ToDouble(tmpnode.GetAttribute("incidentprice")) + ", qty=" + Convert.ToDouble(tmpnode.GetAttribute("qty"))
                               + ",packtpno=N'" + tmpnode.GetAttribute("packtpno") + "',tweight=" + Convert.ToDouble(tmpnode.GetAttribute("tweight")) + ",netweight=" + Convert.ToDouble(tmpnode.GetAttribute("netweight"))
                               + ",containerno=N'" + tmpnode.GetAttribute("containerno") + "',note=N'" + tmpnode.GetAttribute("note") + "',pdfactory=N'" + tmpnode.GetAttribute("pdfactory")
                               + "',remark=N'" + tmpnode.GetAttribute("remark") + "',createby=N'" + tmpnode.GetAttribute("createby") + "',lasteditby =N'" + tmpnode.GetAttribute("lasteditby")

                               + "',curcode='" + tmpnode.GetAttribute("curcode") + "',excrate=" + Convert.ToDouble(tmpnode.GetAttribute("excrate"))


                               + " where outno=N'" + tmpnode.GetAttribute("outno") + "' ";
                        command.ExecuteNonQuery();

                        break;

                    #endregion

                    #region 刪除

                    case "3":
                        if ((!flowsign) && (TypeCheck.SubString(
                            FlowConfirm(outno, 0, command), 0, 2).Equals("er")))
                            throw new Exception();

                        // One batch removes this order's alert rows, its header and all its lines.
                        // The line loop below is skipped for mode 3.
                        command.CommandText = "delete asyalert where funcno=N'SG_REF_PO' and refno=N'" + outno + "';delete asgouth where outno=N'" + tmpnode.GetAttribute("outno") + "';delete asgouti where outno=N'" + tmpnode.GetAttribute("outno") + "'";
                        command.ExecuteNonQuery();
                        break;

                    #endregion
                }

                #region 表身

                // Every nested row is handled in document order, each according to its own
                // editmode attribute. Values outside 0 to 3 are ignored.
                xnlchange = xmldoc.SelectNodes("//rs:data/z:row/z:row", nsmgr);
                if (editmode != "3")
                for (int i = 0; i < xnlchange.Count; i++)
                {
                    tmpnode2 = (XmlElement)xnlchange[i];
                    switch (tmpnode2.GetAttribute("editmode"))
                    {
                        // Mode "0" only reorders a line and changes nothing but sortno.
                        case "0":
                            command.CommandText = "update asgouti set sortno=" + Convert.ToDouble(tmpnode2.GetAttribute("sortno")) + " where seqno=N'" + tmpnode2.GetAttribute("seqno") + "'";
                            command.ExecuteNonQuery();
                            break;

                        case "1":
                            // A new line takes outno from the header, so lines posted together
                            // with a new order are attached to the generated number. qty and
                            // taxrate are written as quoted text.
                            command.CommandText = "insert asgouti(outno,ctno,partno,sortno,qty,unit,oprice,osum,taxrate,tocountry,osortno)values( '"
                            + outno + "',N'" + tmpnode2.GetAttribute("ctno") + "',N'" + tmpnode2.GetAttribute("partno") + "',N'" + tmpnode2.GetAttribute("sortno")
                            + "',N'" + Convert.ToDouble(tmpnode2.GetAttribute("qty")) + "',N'" + tmpnode2.GetAttribute("unit") + "'," + Convert.ToDouble(tmpnode2.GetAttribute("oprice"))
                            + "," + Convert.ToDouble(tmpnode2.GetAttribute("osum")) + ",N'" + Convert.ToDouble(tmpnode2.GetAttribute("taxrate")) + "',N'" + tmpnode2.GetAttribute("tocountry")
                            + "',N'" + tmpnode2.GetAttribute("osortno") + "')";
                            command.ExecuteNonQuery();
                            break;

                        case "2":
                            // Existing lines are matched by seqno, not by outno.
                            command.CommandText = "update asgouti set sortno=" + Convert.ToDouble(tmpnode2.GetAttribute("sortno"))
                                + ",ctno=N'" + tmpnode2.GetAttribute("ctno") + "',partno=N'" + tmpnode2.GetAttribute("partno")
                                + "',qty=" + Convert.ToDouble(tmpnode2.GetAttribute("qty")) + ",unit=N'" + tmpnode2.GetAttribute("unit")
                                + "',oprice=" + Convert.ToDouble(tmpnode2.GetAttribute("oprice")) + ",osum=" + Convert.ToDouble(tmpnode2.GetAttribute("osum"))
                                + ",taxrate=" + Convert.ToDouble(tmpnode2.GetAttribute("taxrate")) + ",tocountry=N'" + tmpnode2.GetAttribute("tocountry")
                                + "',osortno=N'" + tmpnode2.GetAttribute("osortno")
                                + "' where seqno=N'" + tmpnode2.GetAttribute("seqno") + "'";
                            command.ExecuteNonQuery();
                            break;

                        case "3":
                            command.CommandText = "delete asgouti where seqno=N'" + tmpnode2.GetAttribute("seqno") + "'";
                            command.ExecuteNonQuery();
                            break;
                    }
                }

                #endregion

                // This second pass runs after the lines are saved, so FlowConfirm and the alert
                // see the final set of lines.
                switch (editmode)
                {
                    case "1":

                        #region 新增

                        //2009.03.04非選單作業是否需要開流程分開處理
                        flowsign = !DataTools.IsNoByFlow(Funcno, DBStr, "outno='" + outno + "'", "asgouth", command);

                        if (!flowsign)
                        {
                            // With no flow, the order is marked dook=1 and its quantities are
                            // added to sendqty.
                            command.CommandText = "update asgouth set dook=1 where outno=N'" + outno + "'";
                            command.ExecuteNonQuery();

                            //OutFlow:2009.03.03直接出貨改變得出貨數量
                            if (TypeCheck.SubString(FlowConfirm(outno, 1, command), 0, 2).Equals("er"))
                                throw new Exception();

                        }
                        else
                        {
                            // Under flow, any alert rows for this order are replaced by a single
                            // row. Its dotype is the step returned by GetNextFlow, refby and
                            // refcreateby are both the header's createby, and remark is the
                            // configured addno text.
                            command.CommandText = "delete asyalert where funcno=N'SG_REF_PO' and refno=N'" + outno + "';insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark)values('"
                                + outno + "',N'SG_REF_PO',N'outno',N'"
                                + alert.GetNextFlow(command, Funcno, "m")
                                + "',N'" + tmpnode.GetAttribute("createby") + "',N'" + tmpnode.GetAttribute("createby")
                                + "',N'" + ERPConfig.GetString("addno") + "')";
                            command.ExecuteNonQuery();
                        }

                        #endregion

                        break;

                    case "2":

                        #region 修改

                        //2009.03.04非選單作業是否需要開流程分開處理
                        flowsign = !DataTools.IsNoByFlow(Funcno, DBStr, "outno='" + outno + "'", "asgouth", command);

                        if (!flowsign)
                        {
                            // With no flow, an edit clears pending alerts, marks the order done,
                            // and adds the edited quantities back. For example, if sendqty was 10
                            // and a line of 5 is edited to 8, the first FlowConfirm call makes it
                            // 5 and this one makes it 13.
                            command.CommandText = "delete asyalert where funcno=N'SG_REF_PO' and refno=N'" + outno + "';update asgouth set dook=1 where outno=N'" + outno + "'";
                            command.ExecuteNonQuery();

                            //OutFlow:2009.03.03直接出貨改變得出貨數量
                            if (TypeCheck.SubString(FlowConfirm(outno, 1, command), 0, 2).Equals("er"))
                                throw new Exception();

                        }
                        else
                        {
                            // The remark for an edit is lasteditby followed directly by the
                            // configured modifyno text.
                            command.CommandText = "delete asyalert where funcno=N'SG_REF_PO' and refno=N'" + outno + "';insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark)values('"
                                + outno + "',N'SG_REF_PO',N'outno',N'"
                                + alert.GetNextFlow(command, Funcno, "m")
                                + "',N'" + tmpnode.GetAttribute("createby") + "',N'" + tmpnode.GetAttribute("createby")
                                + "',N'" + tmpnode.GetAttribute("lasteditby") + ERPConfig.GetString("modifyno") + "')";
                            command.ExecuteNonQuery();
                        }

                        #endregion

                        break;
                }

                // The transaction is committed before VasyDoFlow runs. VasyDoFlow receives DBStr
                // rather than this command.
                SqlHelper.SqlCommit(command);

                VasyDoFlow tmp = new VasyDoFlow(Funcno, DBStr, "asgouth",
                    "outno", outno, "m", editmode);
                tmp.DoWithFlow();
                // On success the result is "ok:" followed by the order number, which may be newly
                // generated.
                rtstr = "ok:" + outno;
			}
			catch(Exception ex)
			{
				SqlHelper.SqlRollback(command);
                rtstr1 = "10";
                // The exception text selects the code: "datetime" gives 20, "column name" gives 30
                // and "float" gives 40, with later checks winning, and anything else gives 10.
                // Because the test is IndexOf > 0, a match at the very start of the message is not
                // counted.
                if (ex.Message.IndexOf("datetime") > 0)
					rtstr1 = "20";

                if (ex.Message.IndexOf("column name") > 0)
                    rtstr1 = "30";

                if (ex.Message.IndexOf("float") > 0)
                    rtstr1 = "40";
                return rtstr1;
			}

            #endregion 修改執行

            return rtstr;

			
        }

        /// <summary>
        /// With doType 1, adds each asgouti quantity of OutNO to the asgppouti row that matches on
        /// ctno, partno, and sortno equal to osortno. Any other doType subtracts instead. The
        /// statement runs on the caller's command, inside its transaction, and overwrites
        /// CommandText. The method returns an empty string on success or "error" on failure, and
        /// callers test only its first two letters.
        /// </summary>
        public static string FlowConfirm(string OutNO, byte doType, SqlCommand command)
        {
            try
            {
                DataSet lds = new DataSet();
                SqlDataAdapter lsda = new SqlDataAdapter(command);

                if (doType == 1)//doType="1(有出貨內容)"
                {
                    command.CommandText = " update asgppouti set sendqty=sendqty+f.qty "
                        + " from (select ctno,partno,qty,osortno from asgouti where outno='" + OutNO + "') f "
                        + " where asgppouti.ctno=f.ctno and asgppouti.partno=f.partno and asgppouti.sortno=f.osortno ";
                    command.ExecuteNonQuery();
                }
                else
                {
                    command.CommandText = " update asgppouti set sendqty=sendqty-f.qty "
                        + " from (select ctno,partno,qty,osortno from asgouti where outno='" + OutNO + "') f "
                        + " where asgppouti.ctno=f.ctno and asgppouti.partno=f.partno and asgppouti.sortno=f.osortno ";
                    command.ExecuteNonQuery();


                }
                return "";

            }
            catch
            {
                return "error";
            }

        }

		#endregion fold
	}
}
