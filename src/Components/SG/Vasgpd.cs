/*
 * Reads and maintains part records in abaseapart, one part per seapartno. GetItem returns the view
 * row as attribute XML. SaveItem binds one XML row and inserts, updates or deletes it according to
 * its editmode, using CheckValue to refuse duplicate inserts.
 */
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
	
		/// <summary>
		/// Returns an empty string if the query or the conversion fails.
		/// </summary>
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
			SqlCommand command=SqlHelper.GetCommand1(DBStr);
			try
			{
				XmlNamespaceManager nsmgr=renrato.Components.common.ConvertXml.getNamespaceManager_rsz(TmpXmlDocument.NameTable);

				l=(XmlElement)TmpXmlDocument.SelectSingleNode("//rs:data/z:row",nsmgr);
				seapartno=l.GetAttribute("seapartno");
				command.Parameters.AddWithValue("@seapartno", seapartno);
				// A missing attribute binds as an empty string, because GetAttribute returns ""
				// for absent attributes.
				foreach (string field in new string[] { "g_type", "g_code", "parents_no", "level_l", "g_code_t", "seapartdesc", "eseapartdesc", "sizes", "seaunit", "unit1", "unit1rate", "unit2", "unit2rate", "packunit", "packunitrate", "weight", "seaprice", "seacurcode", "countryno", "seatax", "remark1", "remark2", "createby", "lasteditby" })
					command.Parameters.AddWithValue("@" + field, l.GetAttribute(field));
				switch(l.GetAttribute("editmode"))
				{
					case "1":
						// An insert is refused with "10" when any row already has this number.
						// CheckValue overwrites CommandText, so the insert sets its own text
						// afterwards.
						if (CheckValue(command,"abaseapart","seapartno=@seapartno")!="none")
						 {
								SqlHelper.EndCommand(command);
								return "10";
						 }

						command.CommandText = "insert into abaseapart(seapartno,g_type,g_code,parents_no,level_l,g_code_t,seapartdesc,eseapartdesc,sizes,seaunit,unit1,unit1rate,unit2,unit2rate,packunit,packunitrate,weight,seaprice,seacurcode,countryno,seatax,remark1,remark2,createby,lasteditby)"+
							" values(@seapartno,@g_type,@g_code,@parents_no,@level_l,@g_code_t,@seapartdesc,@eseapartdesc,@sizes,@seaunit,@unit1,@unit1rate,@unit2,@unit2rate,@packunit,@packunitrate,@weight,@seaprice,@seacurcode,@countryno,@seatax,@remark1,@remark2,@createby,@lasteditby)";
						command.ExecuteNonQuery();			
						break;
					case "2":
						// createby is not updated, so the original creator is kept.
						command.CommandText="update abaseapart set g_type=@g_type,g_code=@g_code,parents_no=@parents_no,level_l=@level_l,g_code_t=@g_code_t,seapartdesc=@seapartdesc,"+
							"eseapartdesc=@eseapartdesc,sizes=@sizes,seaunit=@seaunit,unit1=@unit1,unit1rate=@unit1rate,unit2=@unit2,unit2rate=@unit2rate,packunit=@packunit,"+
							"packunitrate=@packunitrate,weight=@weight,seaprice=@seaprice,seacurcode=@seacurcode,countryno=@countryno,seatax=@seatax,remark1=@remark1,remark2=@remark2,"+
							"lasteditby=@lasteditby where seapartno=@seapartno";
						command.ExecuteNonQuery();			
						break;
					case "3":
						command.CommandText = "delete abaseapart where seapartno=@seapartno";
						command.ExecuteNonQuery();			
						break;
				}	
						
				SqlHelper.EndCommand(command);		
				// On success the reply is "ok" directly followed by the number. An unknown
				// editmode runs no statement but still reports ok, and any exception gives "20".
				return ("ok"+seapartno);
			}
			catch
			{
				SqlHelper.EndCommand(command);
				return ("20");
			}		
		
		}

		/// <summary>
		/// Counts the rows in Table that match strCON, which is pasted into the SQL as text, so its
		/// parameters must already be on the command. The result is "none" for zero, "one" for
		/// exactly one and "more" otherwise, and errors are rethrown to the caller.
		/// </summary>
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
				throw;
			}	
		}
	}
}
