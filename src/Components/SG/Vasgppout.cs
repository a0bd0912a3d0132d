/*
 * Loads and saves one record made of a header (asgppouth), its line rows (asgppouti) and per-line
 * BOM rows (asgppOutiBom), and converts a record into an inbound document through a stored
 * procedure. The read methods run two queries over one command and return the two result sets
 * merged by ConvertXml.AddChildNodes2. The save methods take a recordset-style XML document with a
 * header z:row and nested z:row children, each carrying an editmode attribute. Each save runs on
 * one transactional command: rows are written, approval alert rows are maintained, and then the
 * whole transaction is committed or rolled back.
 */
using System;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using renrato.Components.common;
using renrato.Components.SY;
using com.midarex.elvavan.DataAccessLayer;
namespace renrato.Components.SG
{
	// asgppout
	public class Vasgppout
	{
		/// <summary>
		/// Flow function code for this record type; the SQL text below repeats the same value as
		/// the literal 'SG_CT_OP' when filtering or inserting asyalert rows.
		/// </summary>
		private const string Funcno="SG_CT_OP";
		public Vasgppout() {}
		public static string GetItem(string ctno,string DBStr)
		{
			// The first set receives the header row and the second receives its line rows, so that
			// AddChildNodes2 can merge them into one result.
			DataSet ds = new DataSet();
			DataSet ds1 = new DataSet();
			string sqlText="";
			SqlCommand command=SqlHelper.GetCommand1(DBStr);
			try
			{
				SqlDataAdapter myDA = new SqlDataAdapter();
				command.CommandType=CommandType.Text;
				// A null number is sent as an empty string. The same @ctno parameter stays on the
				// command and also serves the second query.
				command.Parameters.Add("@ctno",SqlDbType.VarChar).Value=ctno ?? "";
				sqlText="select * from asgppouth_v where ctno=@ctno";
				command.CommandText=sqlText;
				myDA.SelectCommand=command;
				myDA.Fill(ds);

				// The left joins keep a line even when its part or unit has no match, leaving
				// partdesc or unitdesc null. Lines are returned in sortno order.
				sqlText="select a.*,b.seapartdesc as partdesc,c.unitdesc from asgppouti a left outer join abaseapart b on a.partno=b.seapartno left outer join abaunit c on a.unit=c.unitno where ctno=@ctno order by a.sortno";
				command.CommandText=sqlText;
				myDA.Fill(ds1);

				SqlHelper.EndCommand(command);
				return ConvertXml.AddChildNodes2(ds,ds1);
			}
			catch
			{
				SqlHelper.EndCommand(command);
				// Any failure in either query, or in the merge, returns an empty string rather
				// than throwing.
				return "";
			}
		}

		public static string SaveItem(XmlDocument TmpXmlDocument,string DBStr)
		{
			// Set true when the flow check says the record still needs approval. It decides
			// whether the header is marked dook=1 or an alert row is written.
			bool lock1=false;
			XmlElement oXmlElement,oXmlElement1;
			XmlNodeList oXmlNodeList;
			string sqlText="";
			string innerxml="";
			string editmode="";
			string ctno="";
			// Every statement below shares this transactional command, so the commit near the end
			// or the rollback in the catch covers all of them.
			SqlCommand command=SqlHelper.GetTranCommand1(DBStr);
			try
			{
				// Every apostrophe in the incoming XML is doubled before parsing. The attribute
				// values are then already quote-doubled when they are concatenated into the SQL
				// literals below.
				innerxml =TmpXmlDocument.InnerXml.Replace("'","''");
				XmlDocument xmldoc=new XmlDocument();
				xmldoc.LoadXml(innerxml);
				XmlNamespaceManager nsmgr=ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);
				// The first data row is the header. Its ctno keys every line, BOM and alert
				// statement.
				oXmlElement=(XmlElement)xmldoc.SelectSingleNode("//rs:data/z:row",nsmgr);
				ctno=oXmlElement.GetAttribute("ctno");
				// Keeps the header element, because oXmlElement is reused for line rows and the
				// alert inserts later need the header's createby and lasteditby.
				oXmlElement1=oXmlElement;

				VasyAlert oVasyAlert=new VasyAlert();
				oVasyAlert.setDBStr=DBStr;
				editmode=oXmlElement.GetAttribute("editmode");
				if (editmode!="1") lock1=!DataTools.IsNoByFlow(Funcno,DBStr,"ctno='"+ctno+"'","asgppouth",command);
				// Header editmode: 1 inserts, 2 updates and 3 deletes. Any other value leaves the
				// header untouched and only the line rows are processed.
				switch (oXmlElement.GetAttribute("editmode"))
				{
					case "1":
						command.CommandText="insert asgppouth"+
							"(ctno,dodt,duedt,company1,company2,vendno,ctno1,ctno2,ctno3,seagate1,"+
							"seagate2,seagate3,seagate4,seagate5,sign,fromaddr,tradeno,levytypeno,style3,doby,"+
							"outsum,subsum,subno,subdate,remark,createby,lasteditby,ptno,curcode,excrate)"+
							"values('"+ctno+"','"+
							TypeCheck.SubString(oXmlElement.GetAttribute("dodt"),0,10)+"','"+
							TypeCheck.SubString(oXmlElement.GetAttribute("duedt"),0,10)+"','"+
							oXmlElement.GetAttribute("company1")+"','"+
							oXmlElement.GetAttribute("company2")+"','"+
							oXmlElement.GetAttribute("vendno")+"','"+
							oXmlElement.GetAttribute("ctno1")+"','"+
							oXmlElement.GetAttribute("ctno2")+"','"+
							oXmlElement.GetAttribute("ctno3")+"','"+
							oXmlElement.GetAttribute("seagate1")+"','"+
							oXmlElement.GetAttribute("seagate2")+"','"+
							oXmlElement.GetAttribute("seagate3")+"','"+
							oXmlElement.GetAttribute("seagate4")+"','"+
							oXmlElement.GetAttribute("seagate5")+"','"+
							oXmlElement.GetAttribute("sign")+"','"+
							oXmlElement.GetAttribute("fromaddr")+"','"+
							oXmlElement.GetAttribute("tradeno")+"','"+
							oXmlElement.GetAttribute("levytypeno")+"','"+
							oXmlElement.GetAttribute("style3")+"','"+
							oXmlElement.GetAttribute("doby")+"',"+
							Convert.ToDouble(oXmlElement.GetAttribute("outsum"))+","+
							Convert.ToDouble(oXmlElement.GetAttribute("subsum"))+",'"+
							oXmlElement.GetAttribute("subno")+"','"+
							TypeCheck.SubString(oXmlElement.GetAttribute("subdate"),0,10)+"', N'"+
							oXmlElement.GetAttribute("remark")+"','"+
							oXmlElement.GetAttribute("createby")+"','"+
							oXmlElement.GetAttribute("lasteditby")+"','"+
							oXmlElement.GetAttribute("ptno")+"','"+
							oXmlElement.GetAttribute("curcode")+"',"+
							Convert.ToDouble(oXmlElement.GetAttribute("excrate"))+")";
						command.ExecuteNonQuery();
						break;

					case "2":
						// Overwrites every editable header column and stamps lasteditdt with the
						// server time. createby is left unchanged.
						command.CommandText="update asgppouth set "+
							"dodt='"+TypeCheck.SubString(oXmlElement.GetAttribute("dodt"),0,10)+"',"+
							"duedt='"+TypeCheck.SubString(oXmlElement.GetAttribute("duedt"),0,10)+"',"+
							"company1='"+oXmlElement.GetAttribute("company1")+"',"+
							"company2='"+oXmlElement.GetAttribute("company2")+"',"+
							"vendno='"+oXmlElement.GetAttribute("vendno")+"',"+
							"ctno1='"+oXmlElement.GetAttribute("ctno1")+"',"+
							"ctno2='"+oXmlElement.GetAttribute("ctno2")+"',"+
							"ctno3='"+oXmlElement.GetAttribute("ctno3")+"',"+
							"seagate1='"+oXmlElement.GetAttribute("seagate1")+"',"+
							"seagate2='"+oXmlElement.GetAttribute("seagate2")+"',"+
							"seagate3='"+oXmlElement.GetAttribute("seagate3")+"',"+
							"seagate4='"+oXmlElement.GetAttribute("seagate4")+"',"+
							"seagate5='"+oXmlElement.GetAttribute("seagate5")+"',"+
							"ptno='"+oXmlElement.GetAttribute("ptno")+"',"+
							"sign='"+oXmlElement.GetAttribute("sign")+"',"+
							"fromaddr='"+oXmlElement.GetAttribute("fromaddr")+"',"+
							"tradeno='"+oXmlElement.GetAttribute("tradeno")+"',"+
							"levytypeno='"+oXmlElement.GetAttribute("levytypeno")+"',"+
							"style3='"+oXmlElement.GetAttribute("style3")+"',"+
							"doby='"+oXmlElement.GetAttribute("doby")+"',"+
							"outsum="+Convert.ToDouble(oXmlElement.GetAttribute("outsum"))+","+
							"subsum="+Convert.ToDouble(oXmlElement.GetAttribute("subsum"))+", "+
							"subno='"+oXmlElement.GetAttribute("subno")+"',"+
							"subdate='"+TypeCheck.SubString(oXmlElement.GetAttribute("subdate"),0,10)+"',"+							
							"remark=N'"+oXmlElement.GetAttribute("remark")+"',"+
							"lasteditby='"+oXmlElement.GetAttribute("lasteditby")+"',"+
							"lasteditdt=getdate() ,"+
							"curcode='"+oXmlElement.GetAttribute("curcode")+"',"+
							"excrate="+Convert.ToDouble(oXmlElement.GetAttribute("excrate"))+
							" where ctno='"+ctno+"'";
						command.ExecuteNonQuery();
						break;

					case "3":
						// Removes the record's pending alerts, BOM rows, header, lines and history
						// rows in one batch. Line processing is then skipped for this mode.
						command.CommandText="delete asyalert where refno='"+oXmlElement.GetAttribute("ctno")+
							"' and funcno='SG_CT_OP';delete from asgppoutibom where ctno='"+
							oXmlElement.GetAttribute("ctno")+"';delete asgppouth where ctno='"+
							oXmlElement.GetAttribute("ctno")+"';delete asgppouti where ctno='"+
							oXmlElement.GetAttribute("ctno")+"';delete asgppouthist where ctno='"+
							oXmlElement.GetAttribute("ctno")+"'";
						command.ExecuteNonQuery();
						break;
				}

				if (editmode!="3")
				{
					// Child z:row elements are line rows. Each one carries its own editmode,
					// independent of the header's.
					oXmlNodeList=xmldoc.SelectNodes("//rs:data/z:row/z:row",nsmgr);
					for (int i=0;i<oXmlNodeList.Count;i++)
					{
						oXmlElement=(XmlElement)oXmlNodeList[i];
						switch (oXmlElement.GetAttribute("editmode"))
						{
							// Mode 0 only re-sorts an existing line by seqno. Parameters are
							// cleared before and after so no stale parameter is left on the shared
							// command.
							case "0":
								command.Parameters.Clear();
								command.Parameters.Add("@sortno",SqlDbType.VarChar).Value=oXmlElement.GetAttribute("sortno");
								command.CommandText="update asgppouti set sortno=@sortno"+
									" where seqno='"+oXmlElement.GetAttribute("seqno")+"'";
								command.ExecuteNonQuery();
								command.Parameters.Clear();
								break;

							case "1":
								// New lines always take the header's ctno, not any ctno attribute
								// on the child row.
								command.CommandText="insert asgppouti"+
									"(ctno,partno,sortno,qty,unit,oprice,osum,taxrate)"+
									"values( '"+ctno+"','"+
									oXmlElement.GetAttribute("partno")+"','"+
									oXmlElement.GetAttribute("sortno")+"','"+
									Convert.ToDouble(oXmlElement.GetAttribute("qty"))+"','"+
									oXmlElement.GetAttribute("unit")+"',"+
									Convert.ToDouble(oXmlElement.GetAttribute("oprice"))+","+
									Convert.ToDouble(oXmlElement.GetAttribute("osum"))+",'"+
									Convert.ToDouble(oXmlElement.GetAttribute("taxrate"))+"')";
								command.ExecuteNonQuery();
								break;

							case "2":
								command.Parameters.Clear();
								command.Parameters.Add("@sortno",SqlDbType.VarChar).Value=oXmlElement.GetAttribute("sortno");
								command.CommandText="update asgppouti set sortno=@sortno"+
									",partno='"+oXmlElement.GetAttribute("partno")+
									"',qty='"+Convert.ToDouble(oXmlElement.GetAttribute("qty"))+"',unit='"+oXmlElement.GetAttribute("unit")+
									"',oprice="+Convert.ToDouble(oXmlElement.GetAttribute("oprice"))+
									",osum="+Convert.ToDouble(oXmlElement.GetAttribute("osum"))+
									",taxrate="+Convert.ToDouble(oXmlElement.GetAttribute("taxrate"))+
									" where seqno='"+oXmlElement.GetAttribute("seqno")+"'";
								command.ExecuteNonQuery();
								command.Parameters.Clear();
								break;
							
							case "3":
								// BOM rows store their parent line key without braces. For
								// example, a BOM row with oseqno X is matched by a line whose
								// seqno attribute is {X}. The BOM rows are deleted before the line
								// itself.
								command.CommandText="delete asgppoutibom where '{'+oseqno+'}'='"+oXmlElement.GetAttribute("seqno")+
									"';delete asgppouti where seqno='"+
									oXmlElement.GetAttribute("seqno")+"'";
								command.ExecuteNonQuery();
								break;
						}
					}
				}




				// After all rows are written, the flow check is repeated for inserts. With no
				// approval needed, the header is confirmed with dook=1; otherwise the next flow
				// step is queued as a new alert row.
				if (editmode=="1" )
				{
					lock1=!DataTools.IsNoByFlow(Funcno,DBStr,"ctno='"+ctno+"'","asgppouth",command);
					if (!lock1)
					{
						command.CommandText="update asgppouth set dook=1 where ctno='"+ctno+"'";
						command.ExecuteNonQuery();
					}
					else
					{
						command.CommandText="delete asyalert where funcno=N'SG_CT_OP' and refno=N'"+ctno+"';insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark)values('"+ctno+"',N'SG_CT_OP',N'ctno',N'" +
							oVasyAlert.GetNextFlow(command,Funcno,"m")+"',N'"+oXmlElement1.GetAttribute("createby")+"',N'"+oXmlElement1.GetAttribute("createby")+"',N'"+ERPConfig.GetString("addno")+"')";
						command.ExecuteNonQuery();
					}
				}
				// Edits follow the same path, but a confirmed edit also clears any stale alert.
				// The alert remark is lasteditby followed by the configured "modifyno" text.
				if (editmode=="2" )
				{
					lock1=!DataTools.IsNoByFlow(Funcno,DBStr,"ctno='"+ctno+"'","asgppouth",command);
					if (!lock1)
					{
						command.CommandText="delete asyalert where funcno=N'SG_CT_OP' and refno=N'"+ctno+
							"';update asgppouth set dook=1 where ctno='"+ctno+"'";
						command.ExecuteNonQuery();
					}
					else
					{
						command.CommandText="delete asyalert where funcno=N'SG_CT_OP' and refno=N'"+ctno+"';insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark)values('"+ctno+"',N'SG_CT_OP',N'ctno',N'" +
							oVasyAlert.GetNextFlow(command,Funcno,"m")+"',N'"+oXmlElement1.GetAttribute("createby")+"',N'"+oXmlElement1.GetAttribute("createby")+"',N'"+
							oXmlElement1.GetAttribute("lasteditby")+ERPConfig.GetString("modifyno")+"')";
						command.ExecuteNonQuery();
					}
				}

				// Regenerates the BOM inside the same transaction for inserts and edits, so a
				// failure there also undoes the row changes.
				if (editmode!="3") DoOpenBOM(ctno,1,command);

				SqlHelper.SqlCommit(command);
				// The flow step runs only after the commit, so its outcome cannot roll back the
				// saved record.
				VasyDoFlow flow=new VasyDoFlow(Funcno,DBStr,"asgppouth","ctno",ctno,"m",editmode);
				flow.DoWithFlow();
				return ("ok:"+ctno);
			}
			catch (System.Exception error)
			{
				SqlHelper.SqlRollback(command);
				// Error codes: 10 by default, 20 for "datetime", 30 for "column name" and 40 for
				// "float" when found past the first character of the message. The later checks
				// override the earlier ones, so "float" wins when several match.
				sqlText="10";
				if (error.Message.IndexOf("datetime")>0) sqlText="20";
				if (error.Message.IndexOf("column name")>0) sqlText="30";
				if (error.Message.IndexOf("float")>0) sqlText="40";
				return sqlText;
			}
		}




		// 生成BOM
		public static string DoOpenBOM(string ctno,byte openbom,string DBStr)
		{			
			// Stand-alone variant: it opens its own transaction, returns "ok" on commit and
			// "error" after a rollback.
			SqlCommand command=SqlHelper.GetTranCommand1(DBStr);
			try
			{
				DoOpenBOM(ctno,openbom,command);
				SqlHelper.SqlCommit(command);
				return "ok";
			}
			catch
			{
				SqlHelper.SqlRollback(command);
				return "error";
			}
		}

		/// <summary>
		/// Runs asgppoutiBOM_SP on the caller's command and leaves commit or rollback to the
		/// caller. It restores an empty parameter list and the Text command type, so callers can
		/// keep issuing text statements afterwards.
		/// </summary>
		public static void DoOpenBOM(string ctno,byte openbom,SqlCommand command)
		{
			command.Parameters.Clear();
			command.CommandType=CommandType.StoredProcedure;
			command.CommandText="asgppoutiBOM_SP";
			command.Parameters.Add("@ctno",SqlDbType.VarChar,30).Value=ctno;
			command.Parameters.Add("@openbom",SqlDbType.TinyInt).Value=openbom;
			command.ExecuteNonQuery();
			command.Parameters.Clear();
			command.CommandType=CommandType.Text;
		}




		// 料件结构
		public static string GetBOM(string Seqno,string DBStr)
		{
			DataSet ds = new DataSet();
			DataSet ds1 = new DataSet();
			string sqlText="";
			SqlCommand command=SqlHelper.GetCommand1(DBStr);
			try
			{
				SqlDataAdapter myDA = new SqlDataAdapter();
				command.CommandType=CommandType.Text;
				command.Parameters.Add("@seqno",SqlDbType.VarChar).Value=Seqno ?? "";
				// Looks up the BOM list for the part on the given line. If no line matches, the
				// set is empty; if the subquery yields several rows, SQL Server raises an error
				// and the catch returns "".
				sqlText="select * from asgbomlist_v where partno=(select partno from asgppouti where seqno=@seqno)";
				command.CommandText=sqlText;
				myDA.SelectCommand=command;
				myDA.Fill(ds);

				// Unlike the line query, this uses an inner join to abaseapart, so BOM rows whose
				// part has no match there are omitted.
				sqlText="SELECT a.*, b.seapartdesc AS partdesc,c.unitdesc FROM asgppOutiBom a INNER JOIN abaseapart b ON a.partno = b.seapartno left outer join abaunit c on a.unit=c.unitno where oseqno=@seqno order by sortno";
				command.CommandText=sqlText;
				myDA.Fill(ds1);

				SqlHelper.EndCommand(command);
				return ConvertXml.AddChildNodes2(ds,ds1);
			}
			catch
			{
				SqlHelper.EndCommand(command);
				return "";
			}
		}

		public static string SaveBOM(XmlDocument TmpXmlDocument,string DBStr)
		{
			XmlElement oXmlElement;
			XmlNodeList oXmlNodeList;
			string sqlText="";
			string innerxml="";
			string seqno="";
			string ctno = "";

			// Parsing happens before the try block, so a malformed document throws to the caller
			// instead of returning an error code.
			innerxml =TmpXmlDocument.InnerXml.Replace("'","''");
			XmlDocument xmldoc=new XmlDocument();
			xmldoc.LoadXml(innerxml);
			SqlCommand command=SqlHelper.GetTranCommand1(DBStr);
			try
			{
				XmlNamespaceManager nsmgr=ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);
				oXmlElement=(XmlElement)xmldoc.SelectSingleNode("//rs:data/z:row",nsmgr);
				ctno=oXmlElement.GetAttribute("ctno");
				// The header supplies the parent line key (oseqno) and ctno given to every
				// inserted BOM row.
				seqno=oXmlElement.GetAttribute("oseqno");
				oXmlNodeList=xmldoc.SelectNodes("//rs:data/z:row/z:row",nsmgr);
				for (int i=0;i<oXmlNodeList.Count;i++)
				{
					oXmlElement=(XmlElement)oXmlNodeList[i];
					switch (oXmlElement.GetAttribute("editmode"))
					{
						case "0":
							command.Parameters.Clear();
							command.Parameters.Add("@sortno",SqlDbType.VarChar).Value=oXmlElement.GetAttribute("sortno");
							command.CommandText="update asgppOutiBom set sortno=@sortno"+
								" where seqno='"+oXmlElement.GetAttribute("seqno")+"'";

							command.ExecuteNonQuery();
							command.Parameters.Clear();
							break;

						case "1":
							command.Parameters.Clear();
							// The numeric values are sent as VarChar parameters and converted by
							// the server on insert. A bad value fails there and is caught below as
							// an error code.
							command.Parameters.Add("@sqty",SqlDbType.VarChar).Value=oXmlElement.GetAttribute("sqty");
							command.Parameters.Add("@srate",SqlDbType.VarChar).Value=oXmlElement.GetAttribute("srate");
							command.Parameters.Add("@qty",SqlDbType.VarChar).Value=oXmlElement.GetAttribute("qty");
							command.Parameters.Add("@oprice",SqlDbType.VarChar).Value=oXmlElement.GetAttribute("oprice");
							command.CommandText="insert asgppOutiBom"+
								"(partno,sortno,sqty,srate,qty,unit,oprice,remark,oseqno,ctno) "+
								"values('"+
								oXmlElement.GetAttribute("partno")+"','"+oXmlElement.GetAttribute("sortno")+
								"',@sqty,@srate,@qty,'"+
								oXmlElement.GetAttribute("unit")+"',@oprice,N'"+oXmlElement.GetAttribute("remark")+"','"+
								seqno+"','"+
								ctno+"')";
							command.ExecuteNonQuery();
							command.Parameters.Clear();
							break;

						case "2":
							command.Parameters.Clear();
							command.Parameters.Add("@sqty",SqlDbType.VarChar).Value=oXmlElement.GetAttribute("sqty");
							command.Parameters.Add("@srate",SqlDbType.VarChar).Value=oXmlElement.GetAttribute("srate");
							command.Parameters.Add("@qty",SqlDbType.VarChar).Value=oXmlElement.GetAttribute("qty");
							command.Parameters.Add("@oprice",SqlDbType.VarChar).Value=oXmlElement.GetAttribute("oprice");
							// The update takes ctno from the child row itself, whereas inserts use
							// the header's ctno.
							command.CommandText="update asgppOutiBom set sortno='"+oXmlElement.GetAttribute("sortno")+
								"',ctno='"+oXmlElement.GetAttribute("ctno")+
								"',sqty=@sqty"+
								",srate=@srate"+
								",qty=@qty"+
								",unit='"+oXmlElement.GetAttribute("unit")+
								"',oprice=@oprice"+
								",remark=N'"+oXmlElement.GetAttribute("remark")+
								"' where seqno='"+oXmlElement.GetAttribute("seqno")+"'";
							command.ExecuteNonQuery();
							command.Parameters.Clear();
							break;
						
						case "3":
							command.CommandText="delete asgppOutiBom where seqno='"+
								oXmlElement.GetAttribute("seqno")+"'";
							command.ExecuteNonQuery();
							break;
					}
				}

				SqlHelper.SqlCommit(command);
				return ("ok");
			}
			catch (System.Exception error)
			{
				SqlHelper.SqlRollback(command);
				// Same error-code mapping as SaveItem: 10 by default, then 20, 30 or 40, with the
				// last match winning.
				sqlText="10";
				if (error.Message.IndexOf("datetime")>0) sqlText="20";
				if (error.Message.IndexOf("column name")>0) sqlText="30";
				if (error.Message.IndexOf("float")>0) sqlText="40";
				return sqlText;
			}
		}




		// 转自制采购入库
		public static string TranToIn(string ctno,string DBStr)
		{
			bool lock1=false;
			string errorInfo="";
			SqlCommand command=SqlHelper.GetTranCommand1(DBStr);
			try
			{
				command.Parameters.Clear();
				command.CommandType=CommandType.StoredProcedure;
				command.CommandText="Asgtrantoin_sp";	
				command.Parameters.Add("@ctno",SqlDbType.VarChar,20).Value=ctno;
				// Receives the procedure's RETURN value. 0 continues the conversion, 1 rolls back
				// and returns "no", and any other value rolls back and returns "".
				command.Parameters.Add("@returnvalue",SqlDbType.Int);
				command.Parameters["@returnvalue"].Direction=ParameterDirection.ReturnValue;
				command.ExecuteNonQuery();
				// The @ctno and @returnvalue parameters stay on the command here, so the flow
				// check below sees a condition text that refers to @ctno while that parameter is
				// still attached.
				command.CommandType=CommandType.Text;

				if (command.Parameters["@returnvalue"].Value.ToString()=="0")
				{		
					// 确认		
					lock1=!DataTools.IsNoByFlow("SG_CT_IP",DBStr,"ctno=@ctno","asgpinh",command);
					if (!lock1)
					{
						// Confirms the new inbound document inside this transaction. A non-empty
						// message from it aborts and is returned to the caller as-is.
						errorInfo=Vasgpin.FlowConfirm(ctno,1,command);
						if (errorInfo!="")
						{
							SqlHelper.SqlRollback(command);
							return errorInfo;
						}

						command.Parameters.Clear();
						command.Parameters.Add("@ctno",SqlDbType.VarChar).Value=ctno;
						command.CommandText="update asgpinh set dook=1 where ctno=@ctno";
						command.ExecuteNonQuery();
					}
					else
					{
						VasyAlert oVasyAlert=new VasyAlert();
						oVasyAlert.setDBStr=DBStr;
						command.CommandText="delete asyalert where funcno=N'SG_CT_IP' and refno=@ctno"+
							";insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark)values(@ctno,N'SG_CT_IP',N'ctno',N'" +
							oVasyAlert.GetNextFlow(command,"SG_CT_IP","m")+"',N'SYSTEMTRAN',N'SYSTEMTRAN',N'"+ERPConfig.GetString("addno")+"')";
						command.Parameters.Clear();
						command.Parameters.Add("@ctno",SqlDbType.VarChar).Value=ctno;
						command.ExecuteNonQuery();
					}

					SqlHelper.SqlCommit(command);
					return "ok"; 
				}
				else if (command.Parameters["@returnvalue"].Value.ToString()=="1") 
				{
					SqlHelper.SqlRollback(command);
					return "no"; 
				}
				else
				{
					SqlHelper.SqlRollback(command);
					return "";
				}
			}
			catch
			{
				SqlHelper.SqlRollback(command);
				// Any exception, including one from the flow or alert helpers, rolls back and
				// returns an empty string, the same value as an unknown procedure result.
				return "";
			}
		}

	}
}
