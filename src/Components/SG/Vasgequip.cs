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
				System.Data.DataSet lds=SqlHelper.ExecuteDataset(DBStr,System.Data.CommandType.Text,strsql,new SqlParameter[] { new SqlParameter("@eqno", eqno ?? "") });
				return ConvertXml.NodesToAttributes2(lds);
			}
			catch
			{
				return "";
			}
		}
		
		//Save
		public static string SaveItem(System.Xml.XmlDocument TmpXmlDocument,string DBStr)
		{
			XmlNamespaceManager nsmgr;
			XmlElement root;
			string strxml,rtstr="",eqno="";
			SqlCommand command=SqlHelper.GetCommand1(DBStr);

            #region 编辑

            try
			{
				strxml=TmpXmlDocument.InnerXml.Replace("'","''");
				XmlDocument xmldoc=new XmlDocument();
				xmldoc.LoadXml(strxml);
				nsmgr=ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);
				root=(XmlElement)xmldoc.SelectSingleNode("//rs:data/z:row",nsmgr);//编辑节点
				eqno=root.GetAttribute("eqno");


                switch (root.GetAttribute("editmode"))
                {
                    case "1":
                        if (CheckValue(command, "abgequipment", "eqno=N'" + eqno + "'") != "none")
                        {
                            SqlHelper.EndCommand(command);
                            return "10";
                        }
                        command.CommandText = "insert into abgequipment(eqid,eqno,hsno,eqdesc,sizes,price,unitno,curno,unitno1,unitno2,netweight,GrossWeight,USEDTO,limitedyr,limitedcon,countryno,reqtax,ietax,remark,createby, lasteditby) "
                        + "values('" + root.GetAttribute("eqid") + "',N'" + eqno + "',N'" + root.GetAttribute("hsno") + "',N'" + root.GetAttribute("eqdesc") + "',N'" + root.GetAttribute("sizes") + "',N'" + root.GetAttribute("price") + "',N'" + root.GetAttribute("unitno") + "',N'" + root.GetAttribute("currno") + "','"
                        + root.GetAttribute("unitno1") + "',N'" + root.GetAttribute("unitno2") + "',N'" + root.GetAttribute("netweight") + "',N'" + root.GetAttribute("GrossWeight") + "',N'" + root.GetAttribute("USEDTO") + "',N'" + root.GetAttribute("limitedyr") + "',N'" + root.GetAttribute("limitedcon") + "',N'"
                        + root.GetAttribute("countryno") + "',N'" + root.GetAttribute("reqtax") + "',N'" + root.GetAttribute("ietax") + "',N'" + root.GetAttribute("remark") + "',N'" + root.GetAttribute("createby") + "',N'" + root.GetAttribute("lasteditby") + "')";
                        command.ExecuteNonQuery();
                        break;

                    #region 修改

                    case "2":
                        command.CommandText = "update abgequipment set eqid=N'" + root.GetAttribute("eqid")
                        + "',hsno=N'" + root.GetAttribute("hsno") + "',eqdesc=N'" + root.GetAttribute("eqdesc")
                        + "',sizes=N'" + root.GetAttribute("sizes")
                        + "',price=N'" + root.GetAttribute("price")
                        + "',unitno=N'" + root.GetAttribute("unitno")
                        + "',curno=N'" + root.GetAttribute("currno")
                        + "',unitno1=N'" + root.GetAttribute("unitno1")
                        + "', unitno2=N'" + root.GetAttribute("unitno2")
                        + "',netweight=N'" + root.GetAttribute("netweight")
                        + "',GrossWeight=N'" + root.GetAttribute("GrossWeight")
                        + "',USEDTO=N'" + root.GetAttribute("USEDTO")
                        + "',limitedyr=N'" + root.GetAttribute("limitedyr")
                        + "',limitedcon=N'" + root.GetAttribute("limitedcon")
                        + "',countryno=N'" + root.GetAttribute("countryno")
                        + "',reqtax=N'" + root.GetAttribute("reqtax")
                        + "',ietax=N'" + root.GetAttribute("ietax")
                        + "',remark=N'" + root.GetAttribute("remark")
                        + "',lasteditby=N'" + root.GetAttribute("lasteditby")
                        + "',lasteditdt=getdate() where eqno=N'" + eqno + "'";
                        command.ExecuteNonQuery();
                        break;

                    #endregion

                    #region 刪除
                    case "3":
                        command.CommandText = "delete abgequipment where eqno=N'" + eqno + "'";
                        command.ExecuteNonQuery();
                        break;

                    #endregion 刪除
				}

                SqlHelper.EndCommand(command);
                return rtstr = "ok" + eqno;
			}
			catch
			{
				SqlHelper.EndCommand(command);
                return rtstr = "20";
            }

            #endregion 編輯
        }
		#endregion 單筆操作

        #region 自用函數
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
                return "";
            }
        }

		#endregion fold
	}
}
