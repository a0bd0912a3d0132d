using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using com.midarex.elvavan.DataAccessLayer;


namespace renrato.Components.SG
{
	public class Vasgpd
	{
		public Vasgpd()
		{
		}
	
		public static string GetItem(string seapartno,string DBStr)
		{	
			string strSql="";
			try
			{
				strSql ="select * from asgpd_v where seapartno=@seapartno";
				DataSet ds=SqlHelper.ExecuteDataset(DBStr, CommandType.Text, strSql, new SqlParameter[] { new SqlParameter("@seapartno", seapartno) });
				return renrato.Components.common.ConvertXml.NodesToAttributes2(ds);
			}
			catch 
			{
				return "";
			}
		}

		public static string SaveItem(XmlDocument TmpXmlDocument,string DBStr)
		{
			XmlElement l;
	
			string RtnStr="";
			string seapartno="";
			string sql="";	
			SqlCommand command=SqlHelper.GetCommand1(DBStr);
			try
			{
				sql= TmpXmlDocument.InnerXml.Replace("'","''");
				XmlDocument xmldoc=new XmlDocument();
				xmldoc.LoadXml(sql);						
				XmlNamespaceManager nsmgr=renrato.Components.common.ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);					

				l=(XmlElement)xmldoc.SelectSingleNode("//rs:data/z:row",nsmgr);
				seapartno=l.GetAttribute("seapartno");
				switch(l.GetAttribute("editmode"))
				{
					case "1":
						if (CheckValue(command,"abaseapart","seapartno='"+seapartno +"'")!="none")
						 {
								SqlHelper.EndCommand(command);
								return "10";
						 }

						command.CommandText = "insert into abaseapart(seapartno,g_type,g_code,parents_no,level_l,g_code_t,seapartdesc,eseapartdesc,sizes,seaunit,unit1,unit1rate,unit2,unit2rate,packunit,packunitrate,weight,seaprice,seacurcode,countryno,seatax,remark1,remark2,createby,lasteditby)"+
							" values('"+seapartno+"','"+l.GetAttribute("g_type") +"','"+l.GetAttribute("g_code") +"','"+l.GetAttribute("parents_no") +"','"+l.GetAttribute("level_l") +"','"+l.GetAttribute("g_code_t") +"',N'"+l.GetAttribute("seapartdesc") +"','"+l.GetAttribute("eseapartdesc") +"',N'"+l.GetAttribute("sizes") +"','"+l.GetAttribute("seaunit") +
							"','"+l.GetAttribute("unit1") +" "+"', '"+l.GetAttribute("unit1rate") +"','"+l.GetAttribute("unit2") +"','"+l.GetAttribute("unit2rate") +"','"+l.GetAttribute("packunit") +"','"+l.GetAttribute("packunitrate") +"','"+l.GetAttribute("weight") +"','"+l.GetAttribute("seaprice") +"','"+
							l.GetAttribute("seacurcode") +"','"+l.GetAttribute("countryno") +"','"+l.GetAttribute("seatax") +"',N'"+l.GetAttribute("remark1") +"',N'"+l.GetAttribute("remark2") +"','"+l.GetAttribute("createby") +"','"+l.GetAttribute("lasteditby") +"')";
						command.ExecuteNonQuery();			
						break;
					case "2":
						command.CommandText="update abaseapart set g_type='"+l.GetAttribute("g_type") +"',g_code='"+l.GetAttribute("g_code") +"',"+
							" parents_no='"+l.GetAttribute("parents_no") +"',"+
							"  level_l='"+l.GetAttribute("level_l") +"',"+
							"  g_code_t='"+l.GetAttribute("g_code_t") +"',"+
							" seapartdesc=N'"+l.GetAttribute("seapartdesc") +"',"+
							" eseapartdesc='"+l.GetAttribute("eseapartdesc") +"',"+
							" sizes=N'"+l.GetAttribute("sizes") +"',"+
							" seaunit='"+l.GetAttribute("seaunit") +"',"+
							"unit1='"+l.GetAttribute("unit1") +"',"+
							" unit1rate=@unit1rate,"+
							"  unit2='"+l.GetAttribute("unit2") +"',"+
							" unit2rate=@unit2rate,"+
							"packunit='"+l.GetAttribute("packunit") +"',"+
							"packunitrate=@packunitrate,"+
							"weight='"+l.GetAttribute("weight") +"',"+
							"seaprice='"+l.GetAttribute("seaprice") +"',"+
							" seacurcode='"+l.GetAttribute("seacurcode") +"',"+
							"countryno='"+l.GetAttribute("countryno") +"',"+
							"  seatax='"+l.GetAttribute("seatax") +"',"+
							"remark1=N'"+l.GetAttribute("remark1") +"',"+
							"remark2=N'"+l.GetAttribute("remark2") +"',"+
							"lasteditby='"+l.GetAttribute("lasteditby") +"'"+
							"  where seapartno='"+seapartno+"'";
						command.Parameters.AddWithValue("@unit1rate", l.GetAttribute("unit1rate"));
						command.Parameters.AddWithValue("@unit2rate", l.GetAttribute("unit2rate"));
						command.Parameters.AddWithValue("@packunitrate", l.GetAttribute("packunitrate"));
						command.ExecuteNonQuery();			
						break;
					case "3":
						command.CommandText = "delete abaseapart where seapartno='"+seapartno+"'";
						command.ExecuteNonQuery();			
						break;
				}	
						
				SqlHelper.EndCommand(command);		
				return ("ok"+seapartno);
			}
			catch
			{
				SqlHelper.EndCommand(command);
				return ("20");
			}		
		
		}

		public static string CheckValue(SqlCommand command,string Table,string strCON)
		{
			string sql="";
			try
			{
				sql="select count(*) from " +Table+ " where " + strCON;
				command.CommandText=sql;
				int recordnum=(int)command.ExecuteScalar();
				if(recordnum<=0)
					return ("none");
				else if (recordnum>1)
					return ("more");
				else
					return ("one");
				
			}
			catch
			{
				return ("");
			}	
		}
	}
}
