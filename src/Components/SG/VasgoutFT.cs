/*
 * Reads and saves a document that links weighing records to an offsetting account, made of one
 * header row and its line rows, stored in asgOutfth and asgOutfti. GetItem loads the header and
 * its lines with one command and merges them into a single XML string. SaveItem works inside one
 * transaction command. It assigns a number when the header has none, then applies the header's
 * editmode (1 insert, 2 update, 3 delete) and each line's own editmode. It then either approves
 * the document or queues an alert, depending on the flow check. After the commit it hands the
 * result to VasyDoFlow.
 */
using System;
using System.Web;
using System.Xml;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;

namespace renrato.Components.SG
{
	/// <summary>
	/// 过磅单转冲账单
	/// </summary>
	public class VasgoutFT
	{
		/// <summary>
		/// Function key passed to every flow check, next-flow lookup and VasyDoFlow. The alert SQL
		/// below repeats the same literal inline, so both must change together.
		/// </summary>
		private const string Funcno = "SG_REF_TRANFT";

		public VasgoutFT()
		{
		}

		/// <summary>
		/// 读取过磅转冲账数据
		/// </summary>
		/// <param name="Ftno">冲账号</param>
		/// <param name="DBStr">帐套</param>
		/// <returns>合并的XML格式数据集</returns>
		public static string  GetItem (string Ftno, string DBStr )
		{
			DataSet ds = new DataSet();
			DataSet dtl = new DataSet();
			string sql="";
			// A single command and its @ftno parameter serve both queries. The header goes into ds
			// and the lines, sorted by sortno, into dtl, and AddChildNodes2 nests the lines under
			// the header. Any failure returns an empty string instead of throwing, and the command
			// is ended on both paths.
			SqlCommand cmd=SqlHelper.GetCommand1(DBStr);			
			try
			{ 
				SqlDataAdapter da = new SqlDataAdapter();
				cmd.CommandType=CommandType.Text;
				cmd.Parameters.AddWithValue("@ftno", Ftno);
				sql="select * from asgOutftList_v where ftno=@ftno";
				cmd.CommandText=sql;
				da.SelectCommand=cmd;
				da.Fill(ds);
				sql="select a.*,b.seapartdesc as partdesc,c.unitdesc from asgOutfti a left outer join abaseapart b on a.partno=b.seapartno left outer join abaunit c on b.seaunit=c.unitno where ftno=@ftno order by sortno";
				cmd.CommandText=sql;
				da.Fill(dtl);
				SqlHelper.EndCommand(cmd);
				return ConvertXml.AddChildNodes2(ds,dtl);
			}
			catch
			{
				SqlHelper.EndCommand(cmd);
				return "";
			}
		}
		/// <summary>
		/// 保存过磅转冲账数据
		/// </summary>
		/// <param name="TmpXmlDocument">表头表尾合并的XML文档</param>
		/// <param name="DBStr">帐套</param>
		/// <returns>保存成功后的保存号/错误代码 (10 --保存单遇到错误; 20 --日期格式出错;30 --字段为空;40 --数字输入错误)</returns>
		public static string  SaveItem( XmlDocument TmpXmlDocument, string DBStr)
		{
			DateTime dodt;
			bool isAlert=false;
			XmlElement Top;
			XmlElement fti;
			XmlElement l;
			XmlNodeList nodes;		
			string RtnStr="";	
			string sql="";
			string editmode="";						
			string Ftno="";

			// The sequence number, flow checks and all writes run through this transaction
			// command, so nothing is kept until SqlCommit below.
			SqlCommand command=SqlHelper.GetTranCommand1(DBStr);
			try
			{
				// The input is reloaded into a fresh document so that setting dodt below does not
				// change the caller's document.
				sql= TmpXmlDocument.InnerXml;
				XmlDocument xmldoc=new XmlDocument();
				xmldoc.LoadXml(sql);						
				XmlNamespaceManager nsmgr=ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);					
				//取得表头
				Top=(XmlElement)xmldoc.SelectSingleNode("//rs:data/z:row",nsmgr);
				//取得表尾
				fti=(XmlElement)xmldoc.SelectSingleNode("//rs:data/z:row/z:row",nsmgr);				
				if(Top.GetAttribute("ftno").Trim().Length==0) //冲账单号为空
				{
					// A missing or unparseable date falls back to today. Otherwise only the first
					// ten characters are parsed, so a time part is dropped.
					if(Top.GetAttribute("dodt").Length == 0)
						dodt = DateTime.Now;
					else if(!TypeCheck.IsDate(Top.GetAttribute("dodt")))
						dodt = DateTime.Now;
					else 
						dodt = Convert.ToDateTime(TypeCheck.SubString(Top.GetAttribute("dodt"),0,10));
					// Only a missing date is written back, and @dodt below is bound from this
					// attribute. An invalid date text is left as it was.
					if(Top.GetAttribute("dodt").Length == 0) Top.SetAttribute("dodt", dodt.ToString("yyyy-MM-dd"));
					renrato.Components.SY.VasySeqNo vasyseqno = new renrato.Components.SY.VasySeqNo();
					Ftno =vasyseqno.NextSeqno("ftno",dodt, command);					
				}
				else Ftno=Top.GetAttribute("ftno") ;

				l=Top;
				// Header parameters are added once and shared by every later statement, including
				// the line inserts that use @ftno.
				command.Parameters.AddWithValue("@ftno", Ftno);
				command.Parameters.AddWithValue("@dodt", TypeCheck.SubString(Top.GetAttribute("dodt"),0,10));
				foreach (string field in new string[] { "custno", "doby", "remark", "createby", "lasteditby" })
					command.Parameters.AddWithValue("@" + field, Top.GetAttribute(field));
				command.Parameters.AddWithValue("@modifyremark", l.GetAttribute("lasteditby")+ERPConfig.GetString("modifyno"));
				renrato.Components.common.VasyAlert alert=new renrato.Components.common.VasyAlert();
				alert.setDBStr = DBStr;
				editmode=Top.GetAttribute("editmode");
				if(editmode!="1")  //存在提醒
					isAlert = !DataTools.IsNoByFlow(Funcno,DBStr,"ftno=@ftno","asgOutfth",command);
				
				//表头数据
				switch(Top.GetAttribute("editmode"))
				{
					case "1":
						command.CommandText = "insert asgOutfth(ftno,custno,dodt,doby,remark,createby,lasteditby) "+
							" values(@ftno,@custno,@dodt,@doby,@remark,@createby,@lasteditby)";
						command.ExecuteNonQuery();
						break;
					case "2":
						command.CommandText = "update asgOutfth set custno=@custno,dodt=@dodt,doby=@doby"+
							",remark=@remark,lasteditby =@lasteditby,lasteditdt=getdate() where ftno=@ftno ";
						command.ExecuteNonQuery(); 
						break;
					case "3":
						
						// Deleting removes the pending alerts, the header and all its lines
						// together. The line loop below is then skipped.
						command.CommandText = "delete asyalert where funcno=N'SG_REF_TRANFT' and refno=@ftno;"+
							"delete asgOutfth where ftno=@ftno;"+
							"delete asgOutfti where ftno=@ftno";
						command.ExecuteNonQuery();
						break;
				}
						
				//表身数据
				if(editmode!="3")
				{
					nodes=xmldoc.SelectNodes("//rs:data/z:row/z:row",nsmgr);
					string[] lineFields = { "seqno", "partno", "sortno", "remark" };
					for(int i=0;i<nodes.Count;i++)					
					{
						fti=(XmlElement)nodes[i];
						foreach (string field in lineFields)
							command.Parameters.AddWithValue("@i" + field, fti.GetAttribute(field));
						switch(fti.GetAttribute("editmode"))
						{
							case "0":
							{
								// Every line statement identifies its row by seqno alone. Line
								// editmode 0 only rewrites the sort order.
								command.CommandText = "update asgOutfti set sortno=@isortno where seqno=@iseqno";
								command.ExecuteNonQuery();
								break;						
							}
							case "1":
								command.CommandText = "insert asgOutfti(ftno,partno,sortno,qty,oprice,remark)"+
									"values(@ftno,@ipartno,@isortno,N'"+Convert.ToDouble(fti.GetAttribute("qty"))+
									"',"+Convert.ToDouble(fti.GetAttribute("oprice"))+",@iremark)";
								command.ExecuteNonQuery();
								break;
							case "2":
							{
								command.CommandText = "update asgOutfti set sortno=@isortno"+
									",partno=@ipartno,qty="+Convert.ToDouble(fti.GetAttribute("qty"))+
									",oprice="+Convert.ToDouble(fti.GetAttribute("oprice"))+
									",remark=@iremark "+
									" where seqno=@iseqno";
								command.ExecuteNonQuery();
								break;
							}
							case "3":
								command.CommandText ="delete asgOutfti where seqno=@iseqno";
								command.ExecuteNonQuery();	
								break;
						}
						// The per-line parameters are removed after each row so that the next row
						// can add the same names again.
						foreach (string field in lineFields)
							command.Parameters.RemoveAt("@i" + field);
					}
				}
												
				//提醒
				switch(editmode)
				{
					case "1":  //增
						// The flow is checked again after the lines are written. With no
						// precondition the document is approved at once by setting dook=1.
						// Otherwise any old alert is replaced by one row holding the next flow
						// step.
						isAlert = !DataTools.IsNoByFlow(Funcno,DBStr,"ftno=@ftno","asgOutfth",command);
						if(!isAlert)  //没有设置前置条件.直接审核
						{
							command.CommandText = "update asgOutfth set dook=1 where ftno=@ftno";
							command.ExecuteNonQuery();
						}
						else
						{
							command.CommandText = "delete asyalert where funcno=N'SG_REF_TRANFT' and refno=@ftno;"+
								"insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark) "+
								" values(@ftno,N'SG_REF_TRANFT',N'ftno',N'"+ alert.GetNextFlow(command,Funcno,"m")+"',@createby,@createby,N'"+
								ERPConfig.GetString("addno") +"')";
							command.ExecuteNonQuery();
						}		
						break;
					case "2":
						isAlert = !DataTools.IsNoByFlow(Funcno,DBStr,"ftno=@ftno","asgOutfth",command);
						if(!isAlert)  
						{
							// An update that now needs no approval also clears any alert left from
							// an earlier save.
							command.CommandText = "delete asyalert where funcno=N'SG_REF_TRANFT' and refno=@ftno;"+
								"update asgOutfth set dook=1 where ftno=@ftno";
							command.ExecuteNonQuery();
						}
						else
						{
							command.CommandText = "delete asyalert where funcno=N'SG_REF_TRANFT' and refno=@ftno;"+
								"insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark) "+
								" values(@ftno,N'SG_REF_TRANFT',N'ftno',N'"+ alert.GetNextFlow(command,Funcno,"m")+"',@createby,@createby,@modifyremark)";
							command.ExecuteNonQuery();
						}
				
						break;
				}	
				// The commit happens before VasyDoFlow runs. VasyDoFlow gets the final number and
				// the editmode, and success returns "ok:" followed by the number.
				SqlHelper.SqlCommit(command);
				renrato.Components.SY.VasyDoFlow doflow=new renrato.Components.SY.VasyDoFlow (Funcno,DBStr,"asgOutfth","ftno",Ftno,"m",editmode);
				doflow.DoWithFlow();

				return ("ok:"+Ftno);
			}
			catch(Exception e)
			{
				// Codes are picked by message text in order, and a later match overrides an
				// earlier one. A message containing both "datetime" and "float" gives "40".
				// IndexOf>0 ignores a match at position 0, and when nothing matches the code stays
				// "10".
				SqlHelper.SqlRollback(command);
				RtnStr="10";
				if(e.Message.IndexOf("datetime")>0)  RtnStr = "20";   //值转换日期小时出错,日期格式不对 
				if(e.Message.IndexOf("column name")>0) RtnStr = "30"; //字段名 包含资讯不详
				if(e.Message.IndexOf("float")>0) RtnStr = "40"; //值转float或numer类型出错,数字不对 
				return (RtnStr) ;
			}
		}
	}
}
