/*
 * Loads and saves a document keyed by backno that has one header row in asgbackh and line rows in
 * asgbacki, exchanged as rowset XML in which nested z:row elements under the header z:row are the
 * lines. GetItem reads the header view and the line view into two DataSets and merges them into
 * one XML string. SaveItem works on one transaction command: it numbers new documents, writes the
 * header for its editmode and applies each line's own editmode. It then either confirms the
 * document through FlowConfirm or queues an asyalert row, commits, and passes the result to
 * VasyDoFlow. FlowConfirm moves line quantities into or out of asgpini.sendqty, and SaveItem calls
 * it both before changing stored lines and after writing them.
 */
namespace renrato.Components.SG {
	using System;
	using System.Text;
	using System.Data;
	using System.Data.OleDb;
	using System.Data.SqlClient;
	using com.midarex.elvavan.DataAccessLayer;
	using System.Xml;
	using renrato.Components.common;
	using renrato.Components.SY;
	
	public class Vasgback{
		public Vasgback() {
		}
		/// <summary>
		/// Key for asyalert rows and flow lookups; the SQL in SaveItem also spells out the same
		/// literal, so both have to change together.
		/// </summary>
		const string Funcno="SG_REF_BT";
		#region  取得单据内容
		public static string GetItem(string backno,String DBStr){
			DataSet ds=new DataSet();
			DataSet dsi=new DataSet();
			string sqlstr="";
			SqlCommand ocmd=com.midarex.elvavan.DataAccessLayer.SqlHelper.GetCommand1( DBStr);
				try{
				#region 表头
				SqlDataAdapter adp=new SqlDataAdapter();
				ocmd.CommandType= CommandType.Text;
				ocmd.Parameters.AddWithValue("@backno",backno==null?"":backno);
				sqlstr="select * from asgbackhlist_v where backno=@backno";
				ocmd.CommandText=sqlstr;
				adp.SelectCommand=ocmd;
				adp.Fill(ds);
				// Reuses the @backno parameter added above and returns the lines ordered by
				// sortno, so the XML children come out in display order.
				sqlstr="select a.*  from asgbacki_v a  where a.backno=@backno order by a.sortno";
				ocmd.CommandText=sqlstr;
				adp.Fill(dsi);
				com.midarex.elvavan.DataAccessLayer.SqlHelper.EndCommand(ocmd);
				#endregion
				return ConvertXml.AddChildNodes2(ds,dsi);
				}	
			catch{com.midarex.elvavan.DataAccessLayer.SqlHelper.EndCommand(ocmd);return "";}
		}
		#endregion
		#region 保存
		/// <summary>
		/// Returns "ok:" plus the document number on success; any exception rolls back everything
		/// and returns an error code instead.
		/// </summary>
		public static string SaveItem(System.Xml.XmlDocument TmpXmlDocument,String DBStr){
			DateTime optDate;
			Boolean bok=false;
			XmlElement xeRoot,xeHead,xeNew;
			XmlNodeList nodelist;
			string ret = "",backno,doType,xscbackstr="";
			SqlCommand command = com.midarex.elvavan.DataAccessLayer.SqlHelper.GetTranCommand1( DBStr);
			try{
				// Doubles every single quote in the whole XML before it is parsed again, so
				// attribute values read from newdoc can be pasted into the quoted SQL literals
				// below; for example a value a'b becomes a''b.
				string allsql=TmpXmlDocument.InnerXml.Replace("'","''");
				System.Xml.XmlDocument newdoc=new System.Xml.XmlDocument();
				newdoc.LoadXml(allsql);
				XmlNamespaceManager nsmanager=ConvertXml.getNamespaceManager_rsz(newdoc.NameTable);
				xeRoot=(XmlElement)newdoc.SelectSingleNode("//rs:data/z:row",nsmanager);
				// Takes the first line row when one exists and falls back to the header otherwise;
				// only the header's ctno is read from it, so a new or edited header gets the ctno
				// of its first line.
				xeHead=(XmlElement)newdoc.SelectSingleNode("//rs:data/z:row/z:row",nsmanager) ?? xeRoot;
				// A blank backno means a new document. Its date is the first 10 characters of dodt
				// when that parses, else today, and VasySeqNo issues the number for that date
				// through the transaction command.
				if(xeRoot.GetAttribute("backno").Trim().Length==0){
					if(xeRoot.GetAttribute("dodt").Length == 0)
						optDate = System.DateTime.Now;
					else{
						if(TypeCheck.IsDate(xeRoot.GetAttribute("dodt")) == false)
							optDate = System.DateTime.Now;
						else
							optDate = System.Convert.ToDateTime(TypeCheck.SubString(xeRoot.GetAttribute("dodt"),0,10));
					}
					// Only an empty dodt is filled in. A non-empty but unparsable dodt stays as it
					// is and is still written by the SQL below, while the number was issued for
					// today's date.
					if (xeRoot.GetAttribute("dodt").Length == 0) xeRoot.SetAttribute("dodt", optDate.ToString("yyyy-MM-dd"));
					VasySeqNo newid = new VasySeqNo();
					backno = newid.NextSeqno("backno",optDate,command);
				}
				else
					backno=xeRoot.GetAttribute("backno");
				
				// Keeps the header element, because xeRoot is reassigned to each line in the loop
				// below and the alert inserts at the end read createby and lasteditby from the
				// header.
				xeNew = xeRoot; 
				VasyAlert myobj=new VasyAlert();
				myobj.setDBStr=DBStr;
				doType=xeRoot.GetAttribute("editmode").ToString();
				// For edit and delete, bok is computed against the stored document before anything
				// changes. For insert it is computed only after the lines are written, in the
				// second switch.
				if(doType != "1")
					bok=!DataTools.IsNoByFlow(Funcno,DBStr,"backno='"+backno+"'","asgbackh",command);
				switch(xeRoot.GetAttribute("editmode").ToString()){
					case "1" :
						command.CommandText="insert asgbackh(backno,ctno,vendno,dodt,doby,beianno,duedt,transport,transportdesc,carryno,tradeno,taxrate,licno,tranfrom,tranto,bargainno,carriage,keepprice,incidentprice,qty,packtpno,tweight,netweight,containerno,note,usage,remark,createby,lasteditby,curcode,excrate) "+
							" values('"+
							backno + "',N'" +
							xeHead.GetAttribute("ctno") + "',N'" +
							xeRoot.GetAttribute("vendno") + "',N'" +
							TypeCheck.SubString(xeRoot.GetAttribute("dodt"),0,10) +"',N'" +
							xeRoot.GetAttribute("doby") +"',N'" +
							xeRoot.GetAttribute("beianno") + "',N'" +
							TypeCheck.SubString(xeRoot.GetAttribute("duedt"),0,10) + "',N'" +
							xeRoot.GetAttribute("transport") + "',N'" +
							xeRoot.GetAttribute("transportdesc") +"',N'" +
							xeRoot.GetAttribute("carryno") +"',N'" +
							xeRoot.GetAttribute("tradeno") +"',N'" +
							xeRoot.GetAttribute("taxrate") + "',N'" +
							xeRoot.GetAttribute("licno") + "',N'" +
							xeRoot.GetAttribute("tranfrom") + "',N'" +
							xeRoot.GetAttribute("tranto") + "',N'" +
							xeRoot.GetAttribute("bargainno") + "'," +
							Convert.ToDouble(xeRoot.GetAttribute("carriage")) + "," +
							Convert.ToDouble(xeRoot.GetAttribute("keepprice")) + "," +
							Convert.ToDouble(xeRoot.GetAttribute("incidentprice")) + "," +
							Convert.ToDouble(xeRoot.GetAttribute("qty")) + ",N'" +
							xeRoot.GetAttribute("packtpno") + "'," +
							Convert.ToDouble(xeRoot.GetAttribute("tweight")) + "," +
							Convert.ToDouble(xeRoot.GetAttribute("netweight")) + ",N'" +
							xeRoot.GetAttribute("containerno") + "',N'" +
							xeRoot.GetAttribute("note") + "',N'" +
							xeRoot.GetAttribute("usage") + "',N'" +
							xeRoot.GetAttribute("remark") + "',N'" +
							xeRoot.GetAttribute("createby") + "',N'" +
							xeRoot.GetAttribute("lasteditby") + "','" +
							xeRoot.GetAttribute("curcode") + "'," +
							Convert.ToDouble(xeRoot.GetAttribute("excrate"))+")";
						command.ExecuteNonQuery();
						break;
					case "2":
						//修改状态 
						if(bok==false && TypeCheck.SubString(FlowConfirm(backno,0,command),0,2).Equals("er" ))
							throw new Exception();
						command.CommandText="update asgbackh set "+
							"ctno=N'" + xeHead.GetAttribute("ctno") + "',"+
							"vendno=N'" + xeRoot.GetAttribute("vendno") + "',"+
							"dodt=N'" + TypeCheck.SubString(xeRoot.GetAttribute("dodt"),0,10) +"',"+
							"doby=N'" + xeRoot.GetAttribute("doby") +"',"+
							"beianno=N'" + xeRoot.GetAttribute("beianno") + "',"+
							"duedt=N'" + TypeCheck.SubString(xeRoot.GetAttribute("duedt"),0,10) + "',"+
							"transport=N'" + xeRoot.GetAttribute("transport") + "',"+
							"transportdesc=N'" + xeRoot.GetAttribute("transportdesc") +"',"+
							"carryno=N'" + xeRoot.GetAttribute("carryno") +"',"+
							"tradeno=N'" + xeRoot.GetAttribute("tradeno") +"',"+
							"taxrate=N'" + xeRoot.GetAttribute("taxrate") + "',"+
							"licno=N'" + xeRoot.GetAttribute("licno") + "',"+
							"tranfrom=N'" + xeRoot.GetAttribute("tranfrom") + "',"+
							"tranto=N'" + xeRoot.GetAttribute("tranto") + "',"+
							"bargainno=N'" + xeRoot.GetAttribute("bargainno") + "',"+
							"carriage=" + Convert.ToDouble(xeRoot.GetAttribute("carriage")) + ","+
							"keepprice=" + Convert.ToDouble(xeRoot.GetAttribute("keepprice")) + ","+
							"incidentprice=" + Convert.ToDouble(xeRoot.GetAttribute("incidentprice")) + ", "+
							"qty=" + Convert.ToDouble(xeRoot.GetAttribute("qty")) + ","+
							"packtpno=N'" + xeRoot.GetAttribute("packtpno") + "',"+
							"tweight=" + Convert.ToDouble(xeRoot.GetAttribute("tweight")) + ","+
							"netweight=" + Convert.ToDouble(xeRoot.GetAttribute("netweight")) + ","+
							"containerno=N'" + xeRoot.GetAttribute("containerno") + "',"+
							"note=N'" + xeRoot.GetAttribute("note") + "',"+
							"usage=N'" + xeRoot.GetAttribute("usage") + "',"+
							"remark=N'" + xeRoot.GetAttribute("remark") + "',"+
							"createby=N'" + xeRoot.GetAttribute("createby") + "',"+
							"lasteditby =N'" + xeRoot.GetAttribute("lasteditby") + "',"+
							"curcode='" + xeRoot.GetAttribute("curcode") + "',"+
							"excrate=" + Convert.ToDouble(xeRoot.GetAttribute("excrate")) + 
							" where backno=N'" + xeRoot.GetAttribute("backno")+"' ";
						command.ExecuteNonQuery();
						break;
					case "3":
						if(bok==false && TypeCheck.SubString(FlowConfirm(backno,0,command),0,2).Equals("er" ))
							throw new Exception();
						// FlowConfirm above reads the asgbacki rows, so it has to run before this
						// batch removes the alert, the header and the lines. Delete mode then
						// skips the line loop.
						command.CommandText="delete asyalert where funcno=N'SG_REF_BT' and refno=N'"+backno+"';"+
							"delete asgbackh where backno=N'" + xeRoot.GetAttribute("backno") + "';"+
							"delete asgbacki where backno=N'" + xeRoot.GetAttribute("backno") + "'";
						command.ExecuteNonQuery();
						break;
				}
		
				//取值增加，修改
				if(doType != "3"){
					// Every line carries its own editmode. A line with any value other than 0 to 3
					// is left untouched.
					nodelist=newdoc.SelectNodes("//rs:data/z:row/z:row",nsmanager);
					for(int i=0; i<nodelist.Count; i ++){
						xeRoot=(XmlElement)nodelist[i];
						switch(xeRoot.GetAttribute("editmode").ToString()){
							// Mode 0 only rewrites sortno, which keeps the stored order in step
							// with lines that were moved but not edited.
							case "0":
								command.CommandText="update asgbacki set sortno=" + Convert.ToDouble(xeRoot.GetAttribute("sortno")) + " where seqno=N'" + xeRoot.GetAttribute("seqno") + "'";
								command.ExecuteNonQuery();
								break;
							case "1":
								// New lines use the local backno rather than an attribute, so
								// lines of a newly numbered document are tied to the generated
								// number.
								command.CommandText="insert asgbacki(backno,ctno,partno,sortno,qty,unit,oprice,osum,taxrate,ocountry,osortno)" +
									"values( '" +
									backno + "',N'" +
									xeRoot.GetAttribute("ctno") + "',N'" +
									xeRoot.GetAttribute("partno") + "',N'" +
									xeRoot.GetAttribute("sortno") + "',N'" +
									Convert.ToDouble(xeRoot.GetAttribute("qty")) + "',N'" +
									xeRoot.GetAttribute("unit") + "'," +
									Convert.ToDouble(xeRoot.GetAttribute("oprice")) + "," +
									Convert.ToDouble(xeRoot.GetAttribute("osum")) + ",N'" +
									Convert.ToDouble(xeRoot.GetAttribute("taxrate")) + "',N'" +
									xeRoot.GetAttribute("ocountry") + "',N'"+
									xeRoot.GetAttribute("osortno") + "')";
								command.ExecuteNonQuery();
								break;
							case "2":
								command.CommandText="update asgbacki set sortno=" + Convert.ToDouble(xeRoot.GetAttribute("sortno")) + ",ctno=N'" + xeRoot.GetAttribute("ctno") + "',partno=N'" + xeRoot.GetAttribute("partno") + "',"+
									"qty=" + Convert.ToDouble(xeRoot.GetAttribute("qty")) + ",unit=N'" + xeRoot.GetAttribute("unit") + "',oprice=" + Convert.ToDouble(xeRoot.GetAttribute("oprice")) + ","+
									"osum=" + Convert.ToDouble(xeRoot.GetAttribute("osum")) + ",taxrate=" +Convert.ToDouble(xeRoot.GetAttribute("taxrate")) + ",ocountry=N'"+ xeRoot.GetAttribute("ocountry") + "',"+
									"osortno=N'"+ xeRoot.GetAttribute("osortno") + "' where seqno=N'" + xeRoot.GetAttribute("seqno") + "'";
								command.ExecuteNonQuery();
								break;
							case "3":
								command.CommandText="delete asgbacki where seqno=N'" + xeRoot.GetAttribute("seqno") + "'";
								command.ExecuteNonQuery();
								break;
						}
					}
				}
				//确认和修改
				switch(doType){
					case "1" :
						bok= !DataTools.IsNoByFlow(Funcno,DBStr,"backno='"+backno+"'","asgbackh",command);
						if(bok==false){
							command.CommandText="update asgbackh set dook=1 where backno=N'"+backno+"'";
							command.ExecuteNonQuery();
							if(TypeCheck.SubString(FlowConfirm(backno,1,command),0,2).Equals("er" ))
								throw new Exception();
						} 
						else{
							command.CommandText="delete asyalert where funcno=N'SG_REF_BT' and refno=N'"+backno+"';"+
								"insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark)"+
								"values('"+backno+"',N'"+Funcno+"',N'backno',N'"+myobj.GetNextFlow(command,Funcno,"m")+"',N'"+xeNew.GetAttribute("createby")+"',N'"+
								xeNew.GetAttribute("createby")+"',N'"+ERPConfig.GetString("addno")+"')";
							command.ExecuteNonQuery();
						}
						break;
					case "2":
						bok= !DataTools.IsNoByFlow(Funcno,DBStr,"backno='"+backno+"'","asgbackh",command);
						if(bok==false){
							command.CommandText="delete asyalert where funcno=N'SG_REF_BT' and refno=N'"+backno+"';"+
								"update asgbackh set dook=1 where backno=N'"+backno+"'";
							command.ExecuteNonQuery();
							if(TypeCheck.SubString(FlowConfirm(backno,1,command),0,2).Equals("er" ))
								throw new Exception();
						} 
						else{
							command.CommandText="delete asyalert where funcno=N'SG_REF_BT' and refno=N'"+backno+"';"+
								"insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark)"+
								"values('"+backno+"',N'"+Funcno+"',N'backno',N'"+myobj.GetNextFlow(command,Funcno,"m")+"',N'"+xeNew.GetAttribute("createby")+"',N'"+
								xeNew.GetAttribute("createby")+"',N'"+
								xeNew.GetAttribute("lasteditby")+ERPConfig.GetString("modifyno")+"')";
							command.ExecuteNonQuery();
						}
						break;
				}
				// VasyDoFlow is built after the commit and gets DBStr, not the transaction
				// command.
				SqlHelper.SqlCommit(command);
				VasyDoFlow MyDoFlow=new VasyDoFlow(Funcno,DBStr,"asgbackh","backno",backno,"m",doType);
				MyDoFlow.DoWithFlow();
				return "ok:"+backno;
			}
			catch(Exception er){
				SqlHelper.SqlRollback(command);
				// Maps the exception message to a code: "10" by default, "20" for datetime, "30"
				// for column name and "40" for float. Later checks override earlier ones, so a
				// message that contains both "datetime" and "float" yields "40".
				ret="10";
				if(er.Message.IndexOf("datetime")>0)ret="20";
				if(er.Message.IndexOf("column name")>0)ret="30";
				if(er.Message.IndexOf("float")>0)ret="40";
				return ret;
			}	
		}
		#endregion
		/// <summary>
		/// Runs on the caller's command and therefore inside its transaction, and it overwrites
		/// CommandText. It matches asgpini rows on ctno, partno, and sortno equal to the line's
		/// osortno. doType 1 subtracts and any other value adds back. For example, line qty 5
		/// against sendqty 20 gives 15 on confirm and 20 again on reversal.
		/// </summary>
		public static string FlowConfirm(string backno,byte doType,SqlCommand command)
		{
			
			try{
				DataSet myds=new DataSet();
				SqlDataAdapter adp=new SqlDataAdapter(command);
				if(doType==1){
					command.CommandText=" update asgpini set sendqty=sendqty-f.qty " +
						" from (select ctno,partno,qty,osortno from asgbacki where backno='"+backno+"') f "+
						" where asgpini.ctno=f.ctno and asgpini.partno=f.partno and asgpini.sortno=f.osortno ";//审核要扣减
					command.ExecuteNonQuery();
				}
				else{
					command.CommandText=" update asgpini set sendqty=sendqty+f.qty " +
						" from (select ctno,partno,qty,osortno from asgbacki where backno='"+backno+"') f "+
						" where asgpini.ctno=f.ctno and asgpini.partno=f.partno and asgpini.sortno=f.osortno ";//反审核要加回去
					command.ExecuteNonQuery();
				}
				// Callers test only the first two characters, so "" means success and "error"
				// starts with the "er" that aborts SaveItem.
				return "";
			}
			catch{return "error";}
		}
	
	}
}
