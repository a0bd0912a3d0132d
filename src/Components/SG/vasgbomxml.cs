/*
 * Reads and saves a bill of materials for a part: a header in asgbomh and component rows in
 * asgbomi, both keyed by partno, exchanged as rowset XML in which nested z:row elements are the
 * components. GetasgitemXML merges the header view and the component rows, with part and unit
 * descriptions, into one XML string. SaveasgXML writes the header and then the components in one
 * transaction. GetpartnoXML lists parts by number prefix.
 */
namespace renrato.Components.SG {

	using System;
	using System.Data;
	using System.Data.SqlClient;
	using com.midarex.elvavan.DataAccessLayer;
	using System.Xml;
	using renrato.Components.common;

	public class Vasgbomxml{
		public Vasgbomxml(){
		}
		/// <summary>
		/// A null partno is sent as an empty string, and any exception returns an empty string
		/// after ending the command.
		/// </summary>
		public static string GetasgitemXML(string partno,String DBStr){
			DataSet ds=new DataSet();
			DataSet dsi=new DataSet();
			string sqlstr="";
			SqlCommand ocmd=com.midarex.elvavan.DataAccessLayer.SqlHelper.GetCommand1( DBStr);
			try{
				#region 表头
				SqlDataAdapter adp=new SqlDataAdapter();
				ocmd.CommandType=CommandType.Text;
				ocmd.Parameters.AddWithValue("@partno",partno==null?"":partno);
				sqlstr="select * from asgbomlist_v where partno=@partno";
				ocmd.CommandText=sqlstr;
				adp.SelectCommand=ocmd;
				adp.Fill(ds);
				// The inner join drops components whose cpartno has no abaseapart row, while the
				// left join keeps components that have no matching unit.
				sqlstr="SELECT a.*, b.seapartdesc AS partdesc,c.unitdesc as unitdesc FROM asgbomi a INNER JOIN abaseapart b ON a.cpartno = b.seapartno"+
					" left JOIN abaunit c on a.unit=c.unitno where partno=@partno order by sortno";
				ocmd.CommandText=sqlstr;
				adp.Fill(dsi);
				com.midarex.elvavan.DataAccessLayer.SqlHelper.EndCommand(ocmd);
				#endregion
				return ConvertXml.AddChildNodes2(ds,dsi);
			}
			catch{com.midarex.elvavan.DataAccessLayer.SqlHelper.EndCommand(ocmd);return "";}
		}
		
		/// <summary>
		/// Returns "ok:" plus partno, or an error code: "10" for an empty partno, which rolls back
		/// before anything is written, and "10" to "40" from the exception message. As in the other
		/// save, quotes are doubled before reparsing so values fit inside SQL literals.
		/// </summary>
		public static string SaveasgXML(System.Xml.XmlDocument TmpXmlDocument,String DBStr){
			XmlElement xeRoot;
			XmlNodeList nodelist;
			string ret = "",partno="",allsql="";
			SqlCommand command1= com.midarex.elvavan.DataAccessLayer.SqlHelper.GetTranCommand1( DBStr);
			try{
				allsql=TmpXmlDocument.InnerXml.Replace("'","''");
				System.Xml.XmlDocument newdoc=new System.Xml.XmlDocument();
				newdoc.LoadXml(allsql);
				XmlNamespaceManager nsmanager=ConvertXml.getNamespaceManager_rsz(newdoc.NameTable);
				xeRoot=(XmlElement)newdoc.SelectSingleNode("//rs:data/z:row",nsmanager);
				partno=xeRoot.GetAttribute("partno");				
				if(partno==""){
					SqlHelper.SqlRollback(command1);
					return "10";
				}
				switch(xeRoot.GetAttribute("editmode").ToString()){
					case "1" :
						command1.CommandText="insert asgbomh(partno,createby,createdt,lasteditby,lasteditdt,remark,totprice)"+
							" values('"+
							xeRoot.GetAttribute("partno") + "',N'" +
							xeRoot.GetAttribute("createby") + "',getdate(),N'" +
							xeRoot.GetAttribute("lasteditby") +"',getdate(),N'" +
							xeRoot.GetAttribute("remark")+"'," +
							Convert.ToDouble(xeRoot.GetAttribute("totprice")).ToString()+
							")";
						command1.ExecuteNonQuery();
						break;
					case "2":
						//修改状态 
						command1.CommandText="update asgbomh set lasteditby=N'" + xeRoot.GetAttribute("lasteditby") + "',"+
							"lasteditdt=getdate(),remark=N'" + xeRoot.GetAttribute("remark") + "',"+
							"totprice=" + Convert.ToDouble(xeRoot.GetAttribute("totprice"))+
							" where partno='" + xeRoot.GetAttribute("partno") + "'";
						command1.ExecuteNonQuery();
						break;
					// Deleting commits and returns at once and never reaches the component loop.
					// The batch removes the components together with their header.
					case "3":
						command1.CommandText="delete asgbomh where partno=N'" + xeRoot.GetAttribute("partno") +
							"';delete asgbomi where partno=N'" + xeRoot.GetAttribute("partno")+"'";
						command1.ExecuteNonQuery();
						SqlHelper.SqlCommit(command1);
						return "ok:"+partno;
				}
		
				//取值增加，修改
				nodelist=newdoc.SelectNodes("//z:row/z:row",nsmanager);
				for(int i=0; i<nodelist.Count; i ++){
					xeRoot=(XmlElement)nodelist[i];
					switch(xeRoot.GetAttribute("editmode").ToString()){
						case "1":
							command1.CommandText="insert asgbomi(compid,partno,sortno,cpartno,sqty,srate,qty,unit,oprice,remark) "+
								"values('" +
								xeRoot.GetAttribute("compid") + "','" +
								partno + "','" +
								xeRoot.GetAttribute("sortno") + "','" +
								xeRoot.GetAttribute("cpartno") + "'," +
								Convert.ToDouble(xeRoot.GetAttribute("sqty")).ToString() + "," +
								Convert.ToDouble(xeRoot.GetAttribute("srate")).ToString() + "," +
								Convert.ToDouble(xeRoot.GetAttribute("qty")).ToString() + ",'" +
								xeRoot.GetAttribute("unit") + "'," +
								Convert.ToDouble(xeRoot.GetAttribute("oprice")).ToString() + ",N'"+
								xeRoot.GetAttribute("remark") + "')";
							command1.ExecuteNonQuery();
							break;
						case "2":
							command1.CommandText="update asgbomi set "+
								"compid='" + xeRoot.GetAttribute("compid") + "',"+
								"sortno='" + xeRoot.GetAttribute("sortno") + "',"+
								"cpartno='" + xeRoot.GetAttribute("cpartno") + "',"+
								"sqty=" + Convert.ToDouble(xeRoot.GetAttribute("sqty")).ToString() + ","+
								"srate=" + Convert.ToDouble(xeRoot.GetAttribute("srate")).ToString() + ","+
								"qty=" + Convert.ToDouble(xeRoot.GetAttribute("qty")).ToString() + ","+
								"unit='" + xeRoot.GetAttribute("unit") + "',"+
								"oprice=" + Convert.ToDouble(xeRoot.GetAttribute("oprice")).ToString() + ","+
								"remark=N'" + xeRoot.GetAttribute("remark") + "' "+
								"where seqno='" + xeRoot.GetAttribute("seqno") + "'";
							command1.ExecuteNonQuery();
							break;
						case "3":
							command1.CommandText="delete asgbomi where seqno=N'" + xeRoot.GetAttribute("seqno") + "'";
							command1.ExecuteNonQuery();
							break;
					}
				}
				//确认和修改
				SqlHelper.SqlCommit(command1);
				return "ok:"+partno;
			}
			catch(Exception er){
				SqlHelper.SqlRollback(command1);
				ret="10";
				if(er.Message.IndexOf("datetime")>0)ret="20";
				if(er.Message.IndexOf("column name")>0)ret="30";
				if(er.Message.IndexOf("float")>0)ret="40";
				return ret;
			}	
		}	
		/// <summary>
		/// Appends % so that partno acts as a prefix for LIKE; a null partno becomes "%" and
		/// matches every part. Any exception returns an empty string.
		/// </summary>
		public static string GetpartnoXML(string partno,string DBStr){
			string sqlstr="";
			try{
				sqlstr="select * from asgpd_v  where seapartno like @partno";
				DataSet ds=SqlHelper.ExecuteDataset(DBStr, CommandType.Text, sqlstr, new SqlParameter[]{new SqlParameter("@partno",partno+"%")});
				return ConvertXml.NodesToAttributes2(ds);
			}
			catch{return "";}
		}
	}
}
