/*
 * Reads and writes catalog rows (abgcatalog), their session rows (abgsession) and complex rows
 * (abgcomplex), and exchanges data with callers as XML strings. No foreign key ties these tables
 * together; they are linked by code prefixes. A session's code_t begins with the two characters
 * taken from the end of the catalog number, and a complex row belongs to a session through the
 * first four characters of code_t. The Save methods read rs:data/z:row elements whose editmode
 * attribute selects the action: 1 inserts, 2 updates and 3 deletes. They run every change on one
 * command from GetTranCommand1 and commit it through SqlCommit at the end, or roll it back with
 * SqlRollback on any exception. Reads return "" on failure, saves return "10", and successful
 * saves return a string starting with "ok:".
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Xml;
using com.midarex.elvavan;
using renrato.Components.common;
using com.midarex.elvavan.DataAccessLayer;
namespace renrato.Components.SG
{
	/// <summary>
	/// Every member is static and the constructor does nothing, so an instance carries no state and
	/// each call gets its own command from SqlHelper.
	/// </summary>
	public class Vabgcatalog
	{
		public Vabgcatalog()
		{
			
		}

        public static string GetItem(string catalogno, string DBStr)
        {
            DataSet ds = new DataSet();
            DataSet ds2 = new DataSet();
            string strSQL = "";
            // One command runs both queries, and its parameters are not cleared between them, so
            // @catalogno is still attached when the second query runs; that query reads only
            // @catalogprefix.
            SqlCommand cmd = SqlHelper.GetCommand1(DBStr);
            try
            {
                SqlDataAdapter adapter = new SqlDataAdapter();
                cmd.CommandType = CommandType.Text;
                strSQL = "select * from abgcatalog where catalogno=@catalogno";
                cmd.Parameters.AddWithValue("@catalogno", catalogno);
                cmd.CommandText = strSQL;
                adapter.SelectCommand = cmd;
                adapter.Fill(ds);

                strSQL = "select * from abgsession where left(code_t,2)=@catalogprefix";
                // The prefix is the two characters at offset catalogno.Length - 2. For "A0512"
                // that is offset 3, giving "12", which matches sessions whose code_t starts with
                // "12". A null catalogno throws here, and the catch returns "".
                cmd.Parameters.AddWithValue("@catalogprefix", TypeCheck.SubString(catalogno, catalogno.Length - 2, 2));
                cmd.CommandText = strSQL;
                adapter.Fill(ds2);
                SqlHelper.EndCommand(cmd);
                // ConvertXml.AddChildNodes2 receives the catalog set and the session set and
                // builds the returned XML string from both.
                return ConvertXml.AddChildNodes2(ds, ds2);
            }
            catch
            {
                // The command is released on the failure path as well before "" is returned.
                SqlHelper.EndCommand(cmd);
                return "";
            }
        }

        public static string SaveItem(XmlDocument TmpXmlDocument, String DBStr)
        {
            XmlElement TmpEle;
            XmlNodeList TmpNodeList;
            string TmpStr = "";
            string catalogno="";
            SqlCommand cmd = SqlHelper.GetTranCommand1(DBStr);
            try
            {
                // The caller's document is reparsed from its InnerXml, so the selections below run
                // on a separate copy.
                TmpStr = TmpXmlDocument.InnerXml;
                XmlDocument xTmpXmlDocument = new XmlDocument();
                xTmpXmlDocument.LoadXml(TmpStr);
                // The manager resolves the rs and z prefixes that the XPath queries below rely on.
                XmlNamespaceManager xnm = ConvertXml.getNamespaceManager_rsz(xTmpXmlDocument.NameTable);
                
                // The first z:row directly under rs:data is taken as the catalog. If there is
                // none, TmpEle is null, the next line throws, and the save rolls back and returns
                // "10".
                TmpEle = (XmlElement)xTmpXmlDocument.SelectSingleNode("//rs:data/z:row", xnm);
                catalogno = TmpEle.GetAttribute("catalogno");

                // Any other editmode, including a missing one that reads as "", leaves the catalog
                // row alone, but the nested session rows are still processed.
                switch (TmpEle.GetAttribute("editmode"))
                {
                    case "1":
                        cmd.Parameters.Clear();
                        cmd.CommandText = "insert abgcatalog(catalogno,catalogshort,catalogdesc,createby,lasteditby) values(@catalogno,@catalogshort,@catalogdesc,@createby,@lasteditby)";
                        cmd.Parameters.AddWithValue("@catalogno", TmpEle.GetAttribute("catalogno"));
                        cmd.Parameters.AddWithValue("@catalogshort", TmpEle.GetAttribute("catalogshort"));
                        cmd.Parameters.AddWithValue("@catalogdesc", TmpEle.GetAttribute("catalogdesc"));
                        cmd.Parameters.AddWithValue("@createby", TmpEle.GetAttribute("createby"));
                        cmd.Parameters.AddWithValue("@lasteditby", TmpEle.GetAttribute("lasteditby"));
                        cmd.ExecuteNonQuery();
                        break;
                    case "2":
                        cmd.Parameters.Clear();
                        // catalogno is only the match key and is never changed here; lasteditdt is
                        // stamped by the server clock.
                        cmd.CommandText = "update abgcatalog set catalogshort=@catalogshort,catalogdesc=@catalogdesc,lasteditby=@lasteditby,lasteditdt=getdate() where catalogno=@catalogno";
                        cmd.Parameters.AddWithValue("@catalogshort", TmpEle.GetAttribute("catalogshort"));
                        cmd.Parameters.AddWithValue("@catalogdesc", TmpEle.GetAttribute("catalogdesc"));
                        cmd.Parameters.AddWithValue("@lasteditby", TmpEle.GetAttribute("lasteditby"));
                        cmd.Parameters.AddWithValue("@catalogno", TmpEle.GetAttribute("catalogno"));
                        cmd.ExecuteNonQuery();
                        break;
                    case "3":
                        cmd.Parameters.Clear();
                        // Deleting a catalog also removes, in the same batch, every session and
                        // complex row sharing its two-character prefix. Catalog "A0512" removes
                        // every abgsession and abgcomplex row whose code_t starts with "12".
                        cmd.CommandText = "delete abgcatalog where catalogno=@catalogno;delete abgsession where left(code_t,2)=@catalogprefix;delete abgcomplex where left(code_t,2)=@catalogprefix";
                        cmd.Parameters.AddWithValue("@catalogno", TmpEle.GetAttribute("catalogno"));
                        cmd.Parameters.AddWithValue("@catalogprefix", TypeCheck.SubString(TmpEle.GetAttribute("catalogno"), TmpEle.GetAttribute("catalogno").Length - 2, 2));
                        cmd.ExecuteNonQuery();
                        // This path commits and returns at once, so session rows nested in the
                        // same document are never looked at.
                        SqlHelper.SqlCommit(cmd);
                        return "ok:" + catalogno;
                }
                
                #region 循环体
                // Session rows are z:row elements nested inside a z:row, that is, children of the
                // catalog row, and they are handled in document order.
                TmpNodeList = xTmpXmlDocument.SelectNodes("//z:row/z:row", xnm);

                for (int i = 0; i < TmpNodeList.Count; i++)
                {
                    TmpEle = (XmlElement)TmpNodeList[i];
                    // A session row whose editmode is not 1, 2 or 3 matches no case and is
                    // skipped.
                    switch (TmpEle.GetAttribute("editmode"))
                    {
                        case "1":
                            cmd.Parameters.Clear();
                            cmd.CommandText = "insert abgsession(code_t,code_name,createby,lasteditby) values(@code_t,@code_name,@createby,@lasteditby)";
                            cmd.Parameters.AddWithValue("@code_t", TmpEle.GetAttribute("code_t"));
                            cmd.Parameters.AddWithValue("@code_name", TmpEle.GetAttribute("code_name"));
                            cmd.Parameters.AddWithValue("@createby", TmpEle.GetAttribute("createby"));
                            cmd.Parameters.AddWithValue("@lasteditby", TmpEle.GetAttribute("lasteditby"));
                            cmd.ExecuteNonQuery();
                            break;
                        case "2":
                            cmd.Parameters.Clear();
                            // Sessions are matched on code_t, which this update cannot change.
                            cmd.CommandText = "update abgsession set code_name=@code_name,lasteditby=@lasteditby,lasteditdt=getdate() where code_t=@code_t";
                            cmd.Parameters.AddWithValue("@code_name", TmpEle.GetAttribute("code_name"));
                            cmd.Parameters.AddWithValue("@lasteditby", TmpEle.GetAttribute("lasteditby"));
                            cmd.Parameters.AddWithValue("@code_t", TmpEle.GetAttribute("code_t"));
                            cmd.ExecuteNonQuery();
                            break;
                        case "3":
                            cmd.Parameters.Clear();
                            // Deleting a session also removes the complex rows under its first
                            // four characters. Session "1203" removes complex rows whose code_t
                            // starts with "1203", such as "120301".
                            cmd.CommandText = "delete abgsession where code_t=@code_t;delete abgcomplex where left(code_t,4)=@codeprefix";
                            cmd.Parameters.AddWithValue("@code_t", TmpEle.GetAttribute("code_t"));
                            cmd.Parameters.AddWithValue("@codeprefix", TypeCheck.SubString(TmpEle.GetAttribute("code_t"), 0, 4));
                            cmd.ExecuteNonQuery();
                            break;
                    
                    }
                }
                #endregion
                // The single commit covers the catalog change and all session changes, so a
                // failure in any session row also undoes the catalog insert or update.
                SqlHelper.SqlCommit(cmd);
                return "ok:"+catalogno;
            }
            catch
            {
                SqlHelper.SqlRollback(cmd);
                // "10" is the failure result of both Save methods, as opposed to the "ok:" prefix.
                return "10";
            }
        }

        public static string GetIItem(string code_t, string DBStr)
        {
            string strSQL = "";
            try
            {
                // The argument is a LIKE prefix, so any % or _ it contains acts as a wildcard.
                strSQL = "select * from abgcomplex where code_t like @code_t + '%'" ;
                // A null code_t becomes "", so the pattern is "%" and every row with a non-null
                // code_t is returned.
                DataSet ds = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, strSQL, new SqlParameter("@code_t", code_t ?? ""));
                return ConvertXml.NodesToAttributes2(ds);
            }
            catch
            {
                return "";
            }
        }

        public static string SaveIItem(XmlDocument TmpXmlDocument, String DBStr)
        {
            string code_s="";
            string g_name="";
            string low_rate="";
            string high_rate="";
            string out_rate="";
            string reg_rate="";
            string tax_rate="";
            string other_rate="";
            string note_s="";
            string control_ma="";
            XmlElement TmpEle;
            XmlNodeList TmpNodeList;
            string TmpStr = "";
            // Inserts and deletes set this flag, but updates do not, because an update keeps both
            // the row count and the existing pk_seq values.
            bool renumber = false;

            SqlCommand cmd = SqlHelper.GetTranCommand1(DBStr);
            try
            {
                TmpStr = TmpXmlDocument.InnerXml;
                XmlDocument xTmpXmlDocument = new XmlDocument();
                xTmpXmlDocument.LoadXml(TmpStr);
                XmlNamespaceManager xnm = ConvertXml.getNamespaceManager_rsz(xTmpXmlDocument.NameTable);
                // Only z:row elements directly under rs:data are read here. Each one is a single
                // abgcomplex row, applied in document order.
                TmpNodeList = xTmpXmlDocument.SelectNodes("//rs:data/z:row", xnm);
                for (int i = 0; i < TmpNodeList.Count; i++)
                {
                    TmpEle = (XmlElement)TmpNodeList[i];
                    if (TmpEle.GetAttribute("code_s") == null)
                        code_s = "";
                    else
                        code_s = TmpEle.GetAttribute("code_s");
                    if (TmpEle.GetAttribute("g_name") == null)
                        g_name = "";
                    else
                        g_name = TmpEle.GetAttribute("g_name");
                    if (TmpEle.GetAttribute("low_rate") == null)
                        low_rate = "0";
                    else
                        low_rate = TmpEle.GetAttribute("low_rate");
                    if (TmpEle.GetAttribute("high_rate") == null)
                        high_rate = "0";
                    else
                        high_rate = TmpEle.GetAttribute("high_rate");
                    if (TmpEle.GetAttribute("out_rate") == null)
                        out_rate = "0";
                    else
                        out_rate = TmpEle.GetAttribute("out_rate");
                    if (TmpEle.GetAttribute("reg_rate") == null)
                        reg_rate = "0";
                    else
                        reg_rate = TmpEle.GetAttribute("reg_rate");
                    if (TmpEle.GetAttribute("tax_rate") == null)
                        tax_rate = "0";
                    else
                        tax_rate = TmpEle.GetAttribute("tax_rate");
                    if (TmpEle.GetAttribute("other_rate") == null)
                        other_rate = "0";
                    else
                        other_rate = TmpEle.GetAttribute("other_rate");
                    if (TmpEle.GetAttribute("note_s") == null)
                        note_s = "";
                    else
                        note_s = TmpEle.GetAttribute("note_s");
                    if (TmpEle.GetAttribute("control_ma") == null)
                        control_ma = "";
                    else
                        control_ma = TmpEle.GetAttribute("control_ma");
                    // The rates are bound as strings, which leaves any conversion to the server. A
                    // conversion error there throws and rolls back the whole batch.
                    switch (TmpEle.GetAttribute("editmode"))
                    {
                        case "1":
                            cmd.Parameters.Clear();
                            // pk_seq is inserted as 0; the renumbering after the batch gives it its
                            // number.
                            cmd.CommandText = "insert abgcomplex(pK_seq,code_t,code_s,g_name,low_rate,high_rate,out_rate,reg_rate,tax_rate,other_rate,note_s,control_ma,createby,lasteditby) values(0,@code_t,@code_s,@g_name,@low_rate,@high_rate,@out_rate,@reg_rate,@tax_rate,@other_rate,@note_s,@control_ma,@createby,@lasteditby)";
                            renumber = true;
                            cmd.Parameters.AddWithValue("@code_t", TmpEle.GetAttribute("code_t"));
                            cmd.Parameters.AddWithValue("@code_s", code_s);
                            cmd.Parameters.AddWithValue("@g_name", g_name);
                            cmd.Parameters.AddWithValue("@low_rate", low_rate);
                            cmd.Parameters.AddWithValue("@high_rate", high_rate);
                            cmd.Parameters.AddWithValue("@out_rate", out_rate);
                            cmd.Parameters.AddWithValue("@reg_rate", reg_rate);
                            cmd.Parameters.AddWithValue("@tax_rate", tax_rate);
                            cmd.Parameters.AddWithValue("@other_rate", other_rate);
                            cmd.Parameters.AddWithValue("@note_s", note_s);
                            cmd.Parameters.AddWithValue("@control_ma", control_ma);
                            cmd.Parameters.AddWithValue("@createby", TmpEle.GetAttribute("createby"));
                            cmd.Parameters.AddWithValue("@lasteditby", TmpEle.GetAttribute("lasteditby"));
                            cmd.ExecuteNonQuery();
                            break;
                        case "2":
                            cmd.Parameters.Clear();
                            // The row is found by pk_seq, and code_t is rewritten too, so an
                            // update can move a row under a different session prefix.
                            cmd.CommandText = "update abgcomplex set code_t=@code_t ,code_s=@code_s ,g_name=@g_name,low_rate=@low_rate,high_rate=@high_rate,out_rate=@out_rate, reg_rate=@reg_rate,tax_rate=@tax_rate,other_rate=@other_rate,note_s=@note_s,control_ma=@control_ma,lasteditby=@lasteditby,lasteditdt=getdate()  where pk_seq=@pk_seq";
                            cmd.Parameters.AddWithValue("@code_t", TmpEle.GetAttribute("code_t"));
                            cmd.Parameters.AddWithValue("@code_s", code_s);
                            cmd.Parameters.AddWithValue("@g_name", g_name);
                            cmd.Parameters.AddWithValue("@low_rate", low_rate);
                            cmd.Parameters.AddWithValue("@high_rate", high_rate);
                            cmd.Parameters.AddWithValue("@out_rate", out_rate);
                            cmd.Parameters.AddWithValue("@reg_rate", reg_rate);
                            cmd.Parameters.AddWithValue("@tax_rate", tax_rate);
                            cmd.Parameters.AddWithValue("@other_rate", other_rate);
                            cmd.Parameters.AddWithValue("@note_s", note_s);
                            cmd.Parameters.AddWithValue("@control_ma", control_ma);
                            cmd.Parameters.AddWithValue("@lasteditby", TmpEle.GetAttribute("lasteditby"));
                            // The renumbering runs only after the loop, so every pk_seq in one
                            // batch refers to the numbering as it stood before this call.
                            cmd.Parameters.AddWithValue("@pk_seq", TmpEle.GetAttribute("pk_seq"));
                            cmd.ExecuteNonQuery();
                            break;
                        case "3":
                            cmd.Parameters.Clear();
                            cmd.CommandText = "delete abgcomplex where pk_seq=@pk_seq";
                            renumber = true;
                            cmd.Parameters.AddWithValue("@pk_seq", TmpEle.GetAttribute("pk_seq"));
                            cmd.ExecuteNonQuery();
                            break;
                    }
                }
                if (renumber)
                {
                    // Once every row of the batch has been matched on the pk_seq the client read,
                    // every row in abgcomplex is renumbered from 2 upward (@ddd starts at 1 and is
                    // bumped before each assignment), so the rows close up into 2, 3, 4 and so on.
                    cmd.Parameters.Clear();
                    // No ORDER BY is given, so rows take numbers in whatever order the server
                    // updates them. A pk_seq read before the save can name a different row
                    // afterwards. For example, with rows 2, 3 and 4, deleting 3 leaves 2 and 4,
                    // which become 2 and 3.
                    cmd.CommandText = "declare @ddd numeric ;set @ddd=1; UPDATE  abgcomplex  SET @ddd=pk_seq=@ddd+1 ";
                    cmd.ExecuteNonQuery();
                }
                // The renumbering falls inside the same commit, so if it fails the inserts and
                // deletes are rolled back with it.
                SqlHelper.SqlCommit(cmd);
                // Unlike SaveItem, no key follows "ok:".
                return "ok:";
            }
            catch
            {
                SqlHelper.SqlRollback(cmd);
                return "10";
            }
        }

        public static string GetselItem(string fcatalogno, string tcatalogno,string fpcode_t,string tpcode_t, string fcode_t, string tcode_t, string fcode_name,string tcode_name,string DBStr)
        {
            try
            {
                // The eight values reach ExecuteDataset in this order, so reordering the method's
                // parameters or this call changes which value fills which slot of
                // asgcatalogsel_sp.
                DataSet ds = SqlHelper.ExecuteDataset(DBStr, "asgcatalogsel_sp", fcatalogno, tcatalogno, fpcode_t, tpcode_t, fcode_t, tcode_t, fcode_name, tcode_name);
                return ConvertXml.NodesToAttributes2(ds);
            }
            catch
            {
                // Any failure, including one raised by the stored procedure, returns "", the same
                // as the other reads.
                return "";
            }
        }
    }
}
