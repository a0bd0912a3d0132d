/*
 * Loads, deletes and saves one purchase invoice, kept as a header row in asgpInh and item rows in
 * asgpIni, and trades it with callers as XML strings. GetItem reads header and items and merges
 * them into one XML document. SaveItem takes an XML header row with nested item rows and applies
 * the editmode changes in one transaction shared through RunSql, then posts or clears the invoice
 * sum on asgppouth through FlowConfirm. Every method reports its outcome as a string, such as
 * "ok", an empty string or a numeric error code, and does not throw.
 */
using System;
using System.Data;
using System.Xml;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;
using renrato.Components.SY;
using System.Data.SqlClient;

namespace renrato.Components.SG
{
	/// <summary>
	///  进货发票类
	/// </summary>
	public class Vasgpin
	{
		/// <summary>
		/// Passed to DataTools.IsNoByFlow and VasyDoFlow; several SQL statements below also
		/// hard-code 'SG_CT_IP', so changing this value means changing those literals too.
		/// </summary>
		const string Funcno = "SG_CT_IP"; //进货发票

		public Vasgpin()
		{
		}
		#region 装载单据，返回XML字符串
		/// <summary>
		/// Runs two queries on one command: the header from view asgpinh_v, then the items ordered
		/// by sortno. Returns an empty string on any failure, so callers cannot tell a failed load
		/// from an error in the conversion.
		/// </summary>
		public static string GetItem(string ctno,string DBStr)
		{
			System.Data.DataSet sourtDataSet1 = new System.Data.DataSet();
			System.Data.DataSet DataSet2 = new System.Data.DataSet();

			string strSQL = "";
			System.Data.SqlClient.SqlCommand command = SqlHelper.GetCommand1(DBStr);

			try
			{
				System.Data.SqlClient.SqlDataAdapter adapter = new SqlDataAdapter();
				command.CommandType = CommandType.Text;
				// Bound once and reused by both queries, because only CommandText changes between
				// the two fills.
				command.Parameters.AddWithValue("@ctno",ctno ?? "");

				strSQL = "select * from asgpinh_v where ctno=@ctno";
				command.CommandText = strSQL;
				adapter.SelectCommand = command;
				adapter.Fill(sourtDataSet1);

				// The outer joins keep item rows that have no matching part or unit; such rows get
				// null partdesc or unitdesc.
				strSQL ="select a.*,b.seapartdesc as partdesc,c.unitdesc from asgpIni a left outer join abaseapart b on a.partno=b.seapartno left outer join abaunit c on a.unit=c.unitno where ctno=@ctno order by a.sortno";
				command.CommandText = strSQL;
				adapter.Fill(DataSet2);

				SqlHelper.EndCommand(command);

				System.Xml.XmlDocument x = ConvertXml.AddChildNodes(sourtDataSet1, DataSet2);
				return x.InnerXml;
			}
			catch
			{
				SqlHelper.EndCommand(command);
			
				return "";
			}
			

			
		}
		#endregion

		#region 删除单据，根据编号删除
		/// <summary>
		/// Deletes the header and items and resets tranok on asgppouth in one batch inside a
		/// transaction, returning "ok" or, after a rollback, an empty string. Unlike editmode 3 in
		/// SaveItem, it does not check asgtranh or asgbackh and does not touch asyalert, asgpInhist
		/// or the flow.
		/// </summary>
		public static string DelHead(string ctno,string DBStr)
		{
			System.Data.SqlClient.SqlCommand command = SqlHelper.GetTranCommand1(DBStr);
		
			try
			{
				command.Parameters.AddWithValue("@ctno",ctno ?? "");
				command.CommandText ="delete from asgpInh where ctno=@ctno;delete from asgpIni where ctno=@ctno;update asgppouth set tranok=0 where ctno=@ctno";
				command.ExecuteNonQuery();
				SqlHelper.SqlCommit(command);
                return "ok";
			}
			catch
			{
				SqlHelper.SqlRollback(command);
                return "";
			}
		}
		#endregion

		#region 保存单据
		public static string SaveItem(XmlDocument TmpXmlDocument,string DBStr)
		{
			bool dookyn=false;
			XmlElement xe;
			XmlNodeList xeli;
			string errString="";
			string warnString="";
			string EditMode="";
			string EditNo="";
			System.Data.SqlClient.SqlCommand command = SqlHelper.GetTranCommand1(DBStr);

			try
			{
				// Works on a new XmlDocument loaded from the caller's markup, so the selections
				// below run against this copy.
				warnString=TmpXmlDocument.InnerXml;
				System.Xml.XmlDocument xmldoc=new XmlDocument();
				xmldoc.LoadXml(warnString);
				XmlNamespaceManager namespaceManager = ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);			
				// The first z:row under rs:data is the header. If it is missing, xe is null and
				// the next call throws, which ends in the catch block with code "10".
				xe=(XmlElement)xmldoc.SelectSingleNode("//rs:data/z:row",namespaceManager);
				EditNo=xe.GetAttribute("ctno");
				// Doubles the quotes because this value is spliced into filter text for IsNoByFlow
				// and VasyDoFlow; for example O'B becomes O''B.
				string ctnoLiteral=EditNo.Replace("'","''");
				XmlElement xehead=xe;
				VasyAlert vasyalert=new VasyAlert();
				vasyalert.setDBStr=DBStr;
				EditMode=xe.GetAttribute("editmode");
				// For editmodes other than 1, dookyn is the negation of IsNoByFlow, taken before
				// anything is written. Modes 2 and 3 call FlowConfirm only when dookyn is false.
				if(EditMode!="1")
					dookyn=!DataTools.IsNoByFlow(Funcno,DBStr,"ctno='"+ctnoLiteral+"'","asgpinh",command);
				switch(xe.GetAttribute("editmode"))
				{
					case "1":
						break;
					case "2":
						if(!dookyn)
						{
							// With doType 0, FlowConfirm sets asgppouth.insum to 0 before the
							// header changes. The second switch below may post it again with
							// doType 1.
							errString=FlowConfirm(EditNo,0,command);
							if(errString!="")
							{
								SqlHelper.SqlRollback(command);
								return errString;
							}
						}
						RunSql(command,"update asgpInh set company1=@company1,company2=@company2,ctno1=@ctno1,ctno2=@ctno2,ctno3=@ctno3,curcode=@curcode,excrate=@excrate,doby=@doby,dodt=@dodt,duedt=@duedt,fromaddr=@fromaddr,insum=@insum,lasteditby=@lasteditby,lasteditdt=getdate(),levytypeno=@levytypeno,ptno=@ptno,remark=@remark,seagate1=@seagate1,seagate2=@seagate2,seagate3=@seagate3,seagate4=@seagate4,seagate5=@seagate5,sign=@sign,style3=@style3,subdate=@subdate,subno=@subno,subsum=@subsum,tradeno=@tradeno,vendno=@vendno  where ctno=@ctno",false,
							"@company1",xe.GetAttribute("company1"),
							"@company2",xe.GetAttribute("company2"),
							"@ctno1",xe.GetAttribute("ctno1"),
							"@ctno2",xe.GetAttribute("ctno2"),
							"@ctno3",xe.GetAttribute("ctno3"),
							"@curcode",xe.GetAttribute("curcode"),
							"@excrate",Convert.ToDouble(xe.GetAttribute("excrate")),
							"@doby",xe.GetAttribute("doby"),
							"@dodt",TypeCheck.SubString(xe.GetAttribute("dodt"),0,10),
							"@duedt",TypeCheck.SubString(xe.GetAttribute("duedt"),0,10),
							"@fromaddr",xe.GetAttribute("fromaddr"),
							"@insum",Convert.ToDouble(xe.GetAttribute("insum")),
							"@lasteditby",xe.GetAttribute("lasteditby"),
							"@levytypeno",xe.GetAttribute("levytypeno"),
							"@ptno",xe.GetAttribute("ptno"),
							"@remark",xe.GetAttribute("remark"),
							"@seagate1",xe.GetAttribute("seagate1"),
							"@seagate2",xe.GetAttribute("seagate2"),
							"@seagate3",xe.GetAttribute("seagate3"),
							"@seagate4",xe.GetAttribute("seagate4"),
							"@seagate5",xe.GetAttribute("seagate5"),
							"@sign",xe.GetAttribute("sign"),
							"@style3",xe.GetAttribute("style3"),
							"@subdate",TypeCheck.SubString(xe.GetAttribute("subdate"),0,10),
							"@subno",xe.GetAttribute("subno"),
							"@subsum",Convert.ToDouble(xe.GetAttribute("subsum")),
							"@tradeno",xe.GetAttribute("tradeno"),
							"@vendno",xe.GetAttribute("vendno"),
							"@ctno",EditNo);
						
						break;
					case "3":
						if(!dookyn)
						{
							errString=FlowConfirm(EditNo,0,command);
							if(errString!="")
							{
								SqlHelper.SqlRollback(command);
								return errString;
							}
						}
						// ExecuteScalar returns null when no row matches. Any row in asgtranh or
						// asgbackh with this ctno blocks the delete with code "50".
						Object Result=RunSql(command,"select top 1 ctno from asgtranh where ctno=@ctno",true,"@ctno",xe.GetAttribute("ctno"));
		
						if( Result!=null)
						{
							SqlHelper.SqlRollback(command);
							errString="50";
							return errString;
						}
					
						Result=RunSql(command,"select top 1 ctno from asgbackh where ctno=@ctno",true,"@ctno",xe.GetAttribute("ctno"));

						if( Result!=null)
						{
							SqlHelper.SqlRollback(command);
							errString="50";
							return errString;
						}

						// Removes the alert, header, items and history, and reopens asgppouth. It
						// then commits and runs the flow after the commit, so the flow is outside
						// the transaction, and it returns at once, skipping the item loop and the
						// second switch.
						RunSql(command,"delete asyalert where refno=@ctno and funcno='SG_CT_IP';delete from asgpInh where ctno=@ctno;delete from asgpIni where ctno=@ctno;delete from asgpInhist where ctno=@ctno;update asgppouth set tranok=0 where ctno=@ctno",false,"@ctno",xe.GetAttribute("ctno"));
						SqlHelper.SqlCommit(command);
						VasyDoFlow DeleteFlow=new VasyDoFlow(Funcno,DBStr,"asgpinh","ctno",ctnoLiteral,"m",EditMode);
						DeleteFlow.DoWithFlow();
						return "ok:"+EditNo+"";
				}//end of switch

				// Nested rows are items. Only editmode 2 writes, updating the price, sum and tax
				// rate of the row with that seqno; every other mode does nothing here.
				xeli=xmldoc.SelectNodes("//rs:data/z:row/z:row",namespaceManager);
				for( int I=0;I<xeli.Count;I++)
				{
					xe=(XmlElement)xeli[I];
					switch(xe.GetAttribute("editmode"))
					{
						case"0":
							break;
						case"1":
							break;
						case"2":
							RunSql(command,"update asgpini set oprice=@oprice,osum=@osum,taxrate=@taxrate where seqno=@seqno",false,
								"@oprice",Convert.ToDouble(xe.GetAttribute("oprice")),
								"@osum",Convert.ToDouble(xe.GetAttribute("osum")),
								"@taxrate",Convert.ToDouble(xe.GetAttribute("taxrate")),
								"@seqno",xe.GetAttribute("seqno"));
							break;
						case "3":
							break;
						
									
					}//end of switch
			
				}//end of for(..)

				// IsNoByFlow is checked again after the item updates. When dookyn is false, dook
				// is set to 1 and FlowConfirm with doType 1 copies the header insum to asgppouth.
				// Otherwise the alert row is replaced by one for the step returned by GetNextFlow.
				// Mode 2 prefixes its remark with lasteditby.
				switch(EditMode)
				{
					case "1":
						dookyn=!DataTools.IsNoByFlow(Funcno,DBStr,"ctno='"+ctnoLiteral+"'","asgpinh",command);
						if(!dookyn)
						{
							RunSql(command,"update asgpinh set dook=1 where ctno=@ctno",false,"@ctno",EditNo);
							errString=FlowConfirm(EditNo,1,command);
							if(errString!="")
							{
								SqlHelper.SqlRollback(command);
								return errString;
							}
						}
						else
						{
							string nextFlow=vasyalert.GetNextFlow(command,Funcno,"m");
							RunSql(command,"delete asyalert where funcno=N'SG_CT_IP' and refno=@ctno;insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark)values(@ctno,N'SG_CT_IP',N'ctno',@dotype,@createby,@createby,@remark)",false,
								"@ctno",EditNo,
								"@dotype",nextFlow,
								"@createby",xehead.GetAttribute("createby"),
								"@remark",ERPConfig.GetString("addno"));
						}
						break;
					case "2":
						dookyn=!DataTools.IsNoByFlow(Funcno,DBStr,"ctno='"+ctnoLiteral+"'","asgpinh",command);
						if(!dookyn)
						{
							RunSql(command,"delete asyalert where funcno=N'SG_CT_IP' and refno=@ctno;update asgpinh set dook=1 where ctno=@ctno",false,"@ctno",EditNo);
							errString=FlowConfirm(EditNo,1,command);
							if(errString!="")
							{
								SqlHelper.SqlRollback(command);
								return errString;
							}
						}
						else
						{
							string nextFlow=vasyalert.GetNextFlow(command,Funcno,"m");
							RunSql(command,"delete asyalert where funcno=N'SG_CT_IP' and refno=@ctno;insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark)values(@ctno,N'SG_CT_IP',N'ctno',@dotype,@createby,@createby,@remark)",false,
								"@ctno",EditNo,
								"@dotype",nextFlow,
								"@createby",xehead.GetAttribute("createby"),
								"@remark",xehead.GetAttribute("lasteditby")+""+ERPConfig.GetString("modifyno"));
						}
						break;
				}	
				
				// Commits first and then runs VasyDoFlow, so a flow failure reaches the catch
				// block after the data is already committed.
				SqlHelper.SqlCommit(command);
				VasyDoFlow VasyDoFlow1=new VasyDoFlow(Funcno,DBStr,"asgpinh","ctno",ctnoLiteral,"m",EditMode);
				VasyDoFlow1.DoWithFlow();
				return "ok:"+EditNo+"";
			}
			catch(Exception E)
			{
				SqlHelper.SqlRollback(command);
				// Later checks override earlier ones; for example, a message containing both
				// "datetime" and "float" yields "40". IndexOf > 0 ignores a match at position 0.
				errString="10";
				if(E.Message.IndexOf("datetime")>0)errString="20";
				if(E.Message.IndexOf("column name")>0)errString="30";
				if(E.Message.IndexOf("float")>0)errString="40";

				return errString;

			}

			
		}
		#endregion

		#region 采购发票单据审核流程
		/// <summary>
		/// Runs on the caller's command and transaction and never commits or rolls back itself.
		/// doType 1 copies insum from asgpinh onto the matching asgppouth row, and any other value
		/// sets it to 0. On error it returns "er:flowerror", and SaveItem then rolls back.
		/// </summary>
		public static string FlowConfirm(string ctno,byte doType,System.Data.SqlClient.SqlCommand command)
		{
			
			try
			{
				if(doType==1)
				{
					RunSql(command,"update asgppouth  set asgppouth.insum=asgpinh.insum from asgpinh where asgppouth.ctno=asgpinh.ctno and asgppouth.ctno=@ctno",false,"@ctno",ctno);
				}
				else
				{
					RunSql(command,"update asgppouth  set asgppouth.insum=0  where  asgppouth.ctno=@ctno",false,"@ctno",ctno);

				}
				return "";
							
			}
			catch
			{
				return "er:flowerror";
			}
			
		}
		#endregion

		private static object RunSql(System.Data.SqlClient.SqlCommand command,string sql,bool scalar,params object[] args)
		{
			command.Parameters.Clear();
			command.CommandText=sql;
			for(int i=0;i+1<args.Length;i+=2)
				command.Parameters.AddWithValue((string)args[i],args[i+1] ?? DBNull.Value);
			try
			{
				return scalar ? command.ExecuteScalar() : command.ExecuteNonQuery();
			}
			finally
			{
				command.Parameters.Clear();
			}
		}
	}
}
