/*
 * Reads and writes single equipment master records keyed by eqno. GetItem queries the asgequip_v
 * view and returns the row as an XML string. SaveItem reads one z:row element from a posted XML
 * document and, depending on its editmode attribute, inserts, updates or deletes the matching
 * abgequipment row. Before an insert, SaveItem hands its command to CheckValue, which reuses the
 * parameters already bound on that command to count existing rows. Both methods report outcomes as
 * short status strings and never throw.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.common;
using renrato.Components.SY;

namespace renrato.Components.SG
{
	/// <summary>
	/// 設備主檔
	/// </summary>
	public class Vasgequip
	{
		public Vasgequip()
		{
		}

		#region 单笔操作

		//得到一条记录
		public static string  GetItem(string eqno,string DBStr)
		{
			string strsql="";
			try
			{
				strsql="select * from asgequip_v where eqno=@eqno";
				// eqno is bound as a parameter, and a null eqno is sent as an empty string.
				System.Data.DataSet lds=SqlHelper.ExecuteDataset(DBStr,System.Data.CommandType.Text,strsql,new SqlParameter[] { new SqlParameter("@eqno", eqno ?? "") });
				return ConvertXml.NodesToAttributes2(lds);
			}
			catch
			{
				// Any exception, whether from the query or the XML conversion, is reported as an
				// empty string.
				return "";
			}
		}
		
		//Save
		public static string SaveItem(System.Xml.XmlDocument TmpXmlDocument,string DBStr)
		{
			XmlNamespaceManager nsmgr;
			XmlElement root;
			string rtstr="",eqno="";
			SqlCommand command=SqlHelper.GetCommand1(DBStr);

            #region 编辑

            try
			{
				nsmgr=ConvertXml.getNamespaceManager_rsz(TmpXmlDocument.NameTable);
				// Only the first matching row is used. If the document has none, root is null and
				// the next line throws, which ends in "20".
				root=(XmlElement)TmpXmlDocument.SelectSingleNode("//rs:data/z:row",nsmgr);//编辑节点
				eqno=root.GetAttribute("eqno");
				command.Parameters.AddWithValue("@eqno", eqno);
				// Every field is bound before the edit mode is checked. GetAttribute returns an
				// empty string for a missing attribute, so each parameter always exists. The
				// @currno parameter is written to column curno.
				foreach (string field in new string[] { "eqid", "hsno", "eqdesc", "sizes", "price", "unitno", "currno", "unitno1", "unitno2", "netweight", "GrossWeight", "USEDTO", "limitedyr", "limitedcon", "countryno", "reqtax", "ietax", "remark", "createby", "lasteditby" })
					command.Parameters.AddWithValue("@" + field, root.GetAttribute(field));


                switch (root.GetAttribute("editmode"))
                {
                    case "1":
                        // CheckValue replaces CommandText with a count query that uses the bound
                        // @eqno, so the insert text has to be set after this call. Any count other
                        // than zero returns "10" and inserts nothing.
                        if (CheckValue(command, "abgequipment", "eqno=@eqno") != "none")
                        {
                            SqlHelper.EndCommand(command);
                            return "10";
                        }
                        command.CommandText = "insert into abgequipment(eqid,eqno,hsno,eqdesc,sizes,price,unitno,curno,unitno1,unitno2,netweight,GrossWeight,USEDTO,limitedyr,limitedcon,countryno,reqtax,ietax,remark,createby, lasteditby) "
                        + "values(@eqid,@eqno,@hsno,@eqdesc,@sizes,@price,@unitno,@currno,@unitno1,@unitno2,@netweight,@GrossWeight,@USEDTO,@limitedyr,@limitedcon,@countryno,@reqtax,@ietax,@remark,@createby,@lasteditby)";
                        command.ExecuteNonQuery();
                        break;

                    #region 修改

                    case "2":
                        // Besides the posted fields, the update stamps lasteditdt with the
                        // server's current time. createby and eqno are left unchanged.
                        command.CommandText = "update abgequipment set eqid=@eqid,hsno=@hsno,eqdesc=@eqdesc,sizes=@sizes,price=@price,unitno=@unitno,curno=@currno,unitno1=@unitno1,"
                        + "unitno2=@unitno2,netweight=@netweight,GrossWeight=@GrossWeight,USEDTO=@USEDTO,limitedyr=@limitedyr,limitedcon=@limitedcon,countryno=@countryno,"
                        + "reqtax=@reqtax,ietax=@ietax,remark=@remark,lasteditby=@lasteditby,lasteditdt=getdate() where eqno=@eqno";
                        command.ExecuteNonQuery();
                        break;

                    #endregion

                    #region 刪除
                    case "3":
                        command.CommandText = "delete abgequipment where eqno=@eqno";
                        command.ExecuteNonQuery();
                        break;

                    #endregion 刪除
				}

                // An editmode other than 1, 2 or 3 runs no statement but still returns "ok"
                // followed directly by eqno, with no separator.
                SqlHelper.EndCommand(command);
                return rtstr = "ok" + eqno;
			}
			catch
			{
				SqlHelper.EndCommand(command);
                // Any exception during the edit is reported as "20".
                return rtstr = "20";
            }

            #endregion 編輯
        }
		#endregion 單筆操作

        #region 自用函數
        /// <summary>
        /// Builds "select count(*) from Table where strCON" on the caller's command, so any
        /// parameter named in strCON must already be bound. It returns "none" for zero, "one" for
        /// exactly one and "more" for anything above one. Exceptions propagate, and CommandText is
        /// left holding the count query.
        /// </summary>
        public static string CheckValue(SqlCommand command, string Table, string strCON)
        {
            string strSQL = "";

            try
            {
                strSQL = "select count(*) from " + Table + " where " + strCON;
                command.CommandText = strSQL;
                Int32 rtstr = (Int32)command.ExecuteScalar();
                if (rtstr <= 0)
                    return "none";
                else if (rtstr > 1)
                    return "more";
                else
                    return "one";
            }
            catch
            {
                throw;
            }
        }

		#endregion fold
	}
}
