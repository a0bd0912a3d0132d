/*
 * Reads and writes the asgInstanth record and its asgInstanthuser user list, and the cushion
 * documents made of an asgInstantCushh header and asgInstantCushi lines. Read methods run SQL
 * through SqlHelper.ExecuteDataset and return the rows as XML text built by ConvertXml. Save
 * methods take an XML document whose first z:row, in the rs/z namespaces from
 * getNamespaceManager_rsz, carries an editmode of "1" to insert, "2" to update or "3" to delete;
 * nested z:row elements carry line rows, each with its own editmode. Each write runs all its
 * statements on one command from SqlHelper.GetTranCommand1 and then commits, or rolls back when
 * anything throws. Two DES helpers turn text into Base64 ciphertext and back.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Xml;

using renrato.Components.common;

using com.midarex.elvavan.DataAccessLayer;
using renrato.Components.SY;
using renrato.Components.BS;

namespace renrato.Components.SG
{
	/// <summary>
	/// Summary description for VaInstant.
	/// </summary>
	public class VaInstant
	{
		/// <summary>
		/// Passed as the function number to DataTools.IsNoByFlow and AsyAlert.GetNextFlow in
		/// SaveItemXML. The alert SQL there writes the same text as a literal, so a change here
		/// must also be made in those strings.
		/// </summary>
		protected const string Funcno = "SG_SH_CUSHION";

		/// <summary>
		/// Holds no state; every other member is static and needs no instance.
		/// </summary>
		public VaInstant()
		{
		}

		#region SG_SH_INSTANT 25009

		/// <summary>
		/// Returns every asgInstanth row with the given refno as XML. A null refno is bound as an
		/// empty string, so the query runs and matches rows whose refno is empty. On failure the
		/// exception message comes back in place of XML, so callers can only tell the two apart by
		/// the content.
		/// </summary>
		public static string Getitem(string refno,string dbstr)
		{
			try
			{
				DataSet lDs;
				String lsSql = "select * from asgInstanth where refno=@refno";
				// The refno is bound as a parameter. Its text goes to the server as a value and is
				// never spliced into the SQL.
				lDs = SqlHelper.ExecuteDataset(dbstr, CommandType.Text, lsSql, new SqlParameter[] { new SqlParameter("@refno", refno ?? "") });
				return ConvertXml.NodesToAttributes2(lDs);

			}
			catch ( Exception Ex )
			{
				return Ex.Message;
			}
		}

		/// <summary>
		/// Inserts, updates or deletes one asgInstanth row, chosen by the editmode of the first
		/// rs:data/z:row. All values are spliced into literal SQL text, which is why quotes are
		/// doubled first. It returns "ok:" plus the refno after commit, or the exception message
		/// after rollback.
		/// </summary>
		public static string SaveItem(XmlDocument xmldoc,string dbstr)
		{
		
            string sql="";
            // These slots hold the lock, from and to date attributes of the eight numbered groups
            // after each is cut to at most 10 characters. Attributes that are absent stay empty.
            string lockdate1="";
            string lockdate2="";
            string lockdate3="";
            string lockdate4="";
            string lockdate5="";
            string lockdate6="";
            string lockdate7="";
            string lockdate8="";

            string fdate1="";
            string fdate2="";
            string fdate3="";
            string fdate4="";
            string fdate5="";
            string fdate6="";
            string fdate7="";
            string fdate8="";

            string tdate1="";
            string tdate2="";
            string tdate3="";
            string tdate4="";
            string tdate5="";
            string tdate6="";
            string tdate7="";
            string tdate8="";

            string refno="";

			// Replace Single Quote with 2 Single Quotes
			SqlCommand lCmd = SqlHelper.GetTranCommand1(dbstr);
			try
			{
               

				// Doubles every single quote in the whole XML text and reloads it, so each
				// attribute read below already has its quotes doubled for the quoted SQL literals.
				// A remark of O'Neil becomes O''Neil, which the server stores as O'Neil. The
				// caller's xmldoc is replaced in place by this reload.
				System.Text.StringBuilder lSb = new System.Text.StringBuilder(xmldoc.InnerXml);
				lSb.Replace("'","''");
				xmldoc.LoadXml(lSb.ToString());                 
								
				XmlElement oNode;                
				XmlNamespaceManager ns=ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable);			
				// When no row matches the path, oNode is null and the first GetAttribute throws.
				// The catch then rolls back and returns the exception message.
				oNode=(XmlElement)xmldoc.SelectSingleNode("//xml/rs:data/z:row",ns);

                // A value longer than 10 characters keeps only its first 10. A 19-character value
                // in the form yyyy-MM-ddTHH:mm:ss becomes yyyy-MM-dd. Shorter or empty values pass
                // unchanged, since GetAttribute returns an empty string for a missing attribute.
                if(oNode.GetAttribute("lockdate1").Length>10)
                lockdate1=oNode.GetAttribute("lockdate1").Substring(0,10);
                else
                lockdate1=oNode.GetAttribute("lockdate1");

                if(oNode.GetAttribute("lockdate2").Length>10)
                lockdate2=oNode.GetAttribute("lockdate2").Substring(0,10);
                else
                lockdate2=oNode.GetAttribute("lockdate2");

               if(oNode.GetAttribute("lockdate3").Length>10)
                lockdate3=oNode.GetAttribute("lockdate3").Substring(0,10);
                else
                lockdate3=oNode.GetAttribute("lockdate3");

                if(oNode.GetAttribute("lockdate4").Length>10)
                lockdate4=oNode.GetAttribute("lockdate4").Substring(0,10);
                else
                lockdate4=oNode.GetAttribute("lockdate4");

               if(oNode.GetAttribute("lockdate5").Length>10)
                lockdate5=oNode.GetAttribute("lockdate5").Substring(0,10);
                else
                lockdate5=oNode.GetAttribute("lockdate5");

                if(oNode.GetAttribute("lockdate6").Length>10)
                lockdate6=oNode.GetAttribute("lockdate6").Substring(0,10);
                else
                lockdate6=oNode.GetAttribute("lockdate6");

                if(oNode.GetAttribute("lockdate7").Length>10)
                lockdate7=oNode.GetAttribute("lockdate7").Substring(0,10);
                else
                lockdate7=oNode.GetAttribute("lockdate7");

                if(oNode.GetAttribute("lockdate8").Length>10)
                lockdate8=oNode.GetAttribute("lockdate8").Substring(0,10);
                else
                lockdate8=oNode.GetAttribute("lockdate8");


                // The fdate attributes follow the same 10-character cut as the lock dates.
                if(oNode.GetAttribute("fdate1").Length>10)
                fdate1=oNode.GetAttribute("fdate1").Substring(0,10);
                else
                fdate1=oNode.GetAttribute("fdate1");

                if(oNode.GetAttribute("fdate2").Length>10)
                fdate2=oNode.GetAttribute("fdate2").Substring(0,10);
                else
                fdate2=oNode.GetAttribute("fdate2");

                if(oNode.GetAttribute("fdate3").Length>10)
                fdate3=oNode.GetAttribute("fdate3").Substring(0,10);
                else
                fdate3=oNode.GetAttribute("fdate3");

                if(oNode.GetAttribute("fdate4").Length>10)
                fdate4=oNode.GetAttribute("fdate4").Substring(0,10);
                else
                fdate4=oNode.GetAttribute("fdate4");

                if(oNode.GetAttribute("fdate5").Length>10)
                fdate5=oNode.GetAttribute("fdate5").Substring(0,10);
                else
                fdate5=oNode.GetAttribute("fdate5");

                if(oNode.GetAttribute("fdate6").Length>10)
                fdate6=oNode.GetAttribute("fdate6").Substring(0,10);
                else
                fdate6=oNode.GetAttribute("fdate6");

                if(oNode.GetAttribute("fdate7").Length>10)
                fdate7=oNode.GetAttribute("fdate7").Substring(0,10);
                else
                fdate7=oNode.GetAttribute("fdate7");

                if(oNode.GetAttribute("fdate8").Length>10)
                fdate8=oNode.GetAttribute("fdate8").Substring(0,10);
                else
                fdate8=oNode.GetAttribute("fdate8");


                // The tdate attributes follow the same cut as well.
                if(oNode.GetAttribute("tdate1").Length>10)
                tdate1=oNode.GetAttribute("tdate1").Substring(0,10);
                else
                tdate1=oNode.GetAttribute("tdate1");

                if(oNode.GetAttribute("tdate2").Length>10)
                tdate2=oNode.GetAttribute("tdate2").Substring(0,10);
                else
                tdate2=oNode.GetAttribute("tdate2");

                if(oNode.GetAttribute("tdate3").Length>10)
                tdate3=oNode.GetAttribute("tdate3").Substring(0,10);
                else
                tdate3=oNode.GetAttribute("tdate3");

                if(oNode.GetAttribute("tdate4").Length>10)
                tdate4=oNode.GetAttribute("tdate4").Substring(0,10);
                else
                tdate4=oNode.GetAttribute("tdate4");

                if(oNode.GetAttribute("tdate5").Length>10)
                tdate5=oNode.GetAttribute("tdate5").Substring(0,10);
                else
                tdate5=oNode.GetAttribute("tdate5");

                if(oNode.GetAttribute("tdate6").Length>10)
                tdate6=oNode.GetAttribute("tdate6").Substring(0,10);
                else
                tdate6=oNode.GetAttribute("tdate6");

                if(oNode.GetAttribute("tdate7").Length>10)
                tdate7=oNode.GetAttribute("tdate7").Substring(0,10);
                else
                tdate7=oNode.GetAttribute("tdate7");

                if(oNode.GetAttribute("tdate8").Length>10)
                tdate8=oNode.GetAttribute("tdate8").Substring(0,10);
                else
                tdate8=oNode.GetAttribute("tdate8");

                // This refno is only used in the "ok:" result. The SQL statements read the
                // attribute again.
                refno=oNode.GetAttribute("refno");

				// Any editmode other than "1", "2" or "3", including a missing one, runs no
				// statement here. The method still commits and returns "ok:" with the refno.
				switch ( oNode.GetAttribute("editmode") )
				{
					case "1":
                      
						sql = "insert into asgInstanth(" +
                                "refno," +
                                "fpartno1," +
                                "tpartno1," +
                                "fseapartno1," +
                                "tseapartno1," +
                                "lockdate1," +
                                "fdate1," +
                                "tdate1," +
                                "vendno1," +
                                "fpartno2," +
                                "tpartno2," +
                                "fseapartno2," +
                                "tseapartno2," +
                                "lockdate2," +
                                "fdate2," +
                                "tdate2," +
                                "vendno2," +
                                "fpartno3," +
                                "tpartno3," +
                                "fseapartno3," +
                                "tseapartno3," +
                                "lockdate3," +
                                "fdate3," +
                                "tdate3," +
                                "vendno3," +
                                "fstoreno3," +
                                "tstoreno3," +
                                "storetype," +
                                "fpartno4," +
                                "tpartno4," +
                                "fseapartno4," +
                                "tseapartno4," +
                                "lockdate4," +
                                "fdate4," +
                                "tdate4," +
                                "vendno4," +
                                "fpartno5," +
                                "tpartno5," +
                                "fseapartno5," +
                                "tseapartno5," +
                                "lockdate5," +
                                "fdate5," +
                                "tdate5," +
                                "vendno5," +
                                "fpartno6," +
                                "tpartno6," +
                                "fseapartno6," +
                                "tseapartno6," +
                                "lockdate6," +
                                "fdate6," +
                                "tdate6," +
                                "vendno6," +
                                "fseapartno7," +
                                "tseapartno7," +
                                "lockdate7," +
                                "fdate7," +
                                "tdate7," +
                                "fctno7," +
                                "tctno7," +
                                "fseapartno8," +
                                "tseapartno8," +
                                "lockdate8," +
                                "fdate8," +
                                "tdate8," +
                                "vendno8," +
                                "remark,"+
                                "createby,"+
                                "lasteditby,"+
                                "times,"+
                                "pagetime,"+
                                "isgreen,"+
                                "isblue,"+
                                "isyellow,"+
                                "isred," +
                                "iflock,iftranvend" +
                            ") values('" +
                            oNode.GetAttribute("refno") + "','" +
                            oNode.GetAttribute("fpartno1") + "','" +
                            oNode.GetAttribute("tpartno1") + "','" +
                            oNode.GetAttribute("fseapartno1") + "','" +
                            oNode.GetAttribute("tseapartno1") + "','" +
                            lockdate1 + "','" +
                            fdate1 + "','" +
                            tdate1 + "','" +
                            oNode.GetAttribute("vendno1") + "','" +
                            oNode.GetAttribute("fpartno2") + "','" +
                            oNode.GetAttribute("tpartno2") + "','" +
                            oNode.GetAttribute("fseapartno2") + "','" +
                            oNode.GetAttribute("tseapartno2") + "','" +
                            lockdate2 + "','" +
                            fdate2 + "','" +
                            tdate2 + "','" +
                            oNode.GetAttribute("vendno2") + "','" +
                            oNode.GetAttribute("fpartno3") + "','" +
                            oNode.GetAttribute("tpartno3") + "','" +
                            oNode.GetAttribute("fseapartno3") + "','" +
                            oNode.GetAttribute("tseapartno3") + "','" +
                            lockdate3 + "','" +
                            fdate3 + "','" +
                            tdate3 + "','" +
                            oNode.GetAttribute("vendno3") + "','" +
                            oNode.GetAttribute("fstoreno3") + "','" +
                            oNode.GetAttribute("tstoreno3") + "','" +
                            oNode.GetAttribute("storetype") + "','" +
                            oNode.GetAttribute("fpartno4") + "','" +
                            oNode.GetAttribute("tpartno4") + "','" +
                            oNode.GetAttribute("fseapartno4") + "','" +
                            oNode.GetAttribute("tseapartno4") + "','" +
                            lockdate4 + "','" +
                            fdate4 + "','" +
                            tdate4 + "','" +
                            oNode.GetAttribute("vendno4") + "','" +
                            oNode.GetAttribute("fpartno5") + "','" +
                            oNode.GetAttribute("tpartno5") + "','" +
                            oNode.GetAttribute("fseapartno5") + "','" +
                            oNode.GetAttribute("tseapartno5") + "','" +
                            lockdate5 + "','" +
                            fdate5 + "','" +
                            tdate5 + "','" +
                            oNode.GetAttribute("vendno5") + "','" +
                            oNode.GetAttribute("fpartno6") + "','" +
                            oNode.GetAttribute("tpartno6") + "','" +
                            oNode.GetAttribute("fseapartno6") + "','" +
                            oNode.GetAttribute("tseapartno6") + "','" +
                            lockdate6 + "','" +
                            fdate6 + "','" +
                            tdate6 + "','" +
                            oNode.GetAttribute("vendno6") + "','" +
                            oNode.GetAttribute("fseapartno7") + "','" +
                            oNode.GetAttribute("tseapartno7") + "','" +
                            lockdate7 + "','" +
                            fdate7 + "','" +
                            tdate7 + "','" +
                            oNode.GetAttribute("fctno7") + "','" +
                            oNode.GetAttribute("tctno7") + "','" +
                            oNode.GetAttribute("fseapartno8") + "','" +
                            oNode.GetAttribute("tseapartno8") + "','" +
                            lockdate8 + "','" +
                            fdate8 + "','" +
                            tdate8 + "','" +
                            oNode.GetAttribute("vendno8") + "',N'" +
                            oNode.GetAttribute("remark") + "',N'" +
                            oNode.GetAttribute("createby") + "',N'" +
                            oNode.GetAttribute("lasteditby") + "'," +
                            TypeCheck.ToDouble(oNode.GetAttribute("times")) + "," +
                            TypeCheck.ToDouble(oNode.GetAttribute("pagetime")) + ",'" +
                            oNode.GetAttribute("isgreen") + "','" +
                            oNode.GetAttribute("isblue") + "','" +
                            oNode.GetAttribute("isyellow") + "','" +
                            oNode.GetAttribute("isred") + "','" +
                            oNode.GetAttribute("iflock") + "','" +
                            oNode.GetAttribute("iftranvend") + "'" +
                            ")";

						// This runs inside the open transaction. Nothing is visible to other
						// connections until the commit after the switch.
						lCmd.CommandText = sql;
						lCmd.ExecuteNonQuery();			
                        
						break;

					case "2":
						// This sets the same columns as the insert except refno and createby, and
						// stamps lasteditdt with the server's getdate(). The where clause matches
						// on refno alone, so every asgInstanth row with that refno is overwritten.
						sql = "update asgInstanth set " +
                                "fpartno1 = '" + oNode.GetAttribute("fpartno1") + "'," +
                                "tpartno1 = '" + oNode.GetAttribute("tpartno1") + "'," +
                                "fseapartno1 = '" + oNode.GetAttribute("fseapartno1") + "'," +
                                "tseapartno1 = '" + oNode.GetAttribute("tseapartno1") + "'," +
                                "lockdate1 = '" + lockdate1 + "'," +
                                "fdate1 = '" + fdate1 + "'," +
                                "tdate1 = '" + tdate1 + "'," +
                                "vendno1 = '" + oNode.GetAttribute("vendno1") + "'," +
                                "fpartno2 = '" + oNode.GetAttribute("fpartno2") + "'," +
                                "tpartno2 = '" + oNode.GetAttribute("tpartno2") + "'," +
                                "fseapartno2 = '" + oNode.GetAttribute("fseapartno2") + "'," +
                                "tseapartno2 = '" + oNode.GetAttribute("tseapartno2") + "'," +
                                "lockdate2 = '" + lockdate2 + "'," +
                                "fdate2 = '" + fdate2 + "'," +
                                "tdate2 = '" + tdate2 + "'," +
                                "vendno2 = '" + oNode.GetAttribute("vendno2") + "'," +
                                "fpartno3 = '" + oNode.GetAttribute("fpartno3") + "'," +
                                "tpartno3 = '" + oNode.GetAttribute("tpartno3") + "'," +
                                "fseapartno3 = '" + oNode.GetAttribute("fseapartno3") + "'," +
                                "tseapartno3 = '" + oNode.GetAttribute("tseapartno3") + "'," +
                                "lockdate3 = '" + lockdate3 + "'," +
                                "fdate3 = '" + fdate3 + "'," +
                                "tdate3 = '" + tdate3 + "'," +
                                "vendno3 = '" + oNode.GetAttribute("vendno3") + "'," +
                                "fstoreno3 = '" + oNode.GetAttribute("fstoreno3") + "'," +
                                "tstoreno3 = '" + oNode.GetAttribute("tstoreno3") + "'," +
                                "storetype = '" + oNode.GetAttribute("storetype") + "'," +
                                "fpartno4 = '" + oNode.GetAttribute("fpartno4") + "'," +
                                "tpartno4 = '" + oNode.GetAttribute("tpartno4") + "'," +
                                "fseapartno4 = '" + oNode.GetAttribute("fseapartno4") + "'," +
                                "tseapartno4 = '" + oNode.GetAttribute("tseapartno4") + "'," +
                                "lockdate4 = '" + lockdate4 + "'," +
                                "fdate4 = '" + fdate4 + "'," +
                                "tdate4 = '" + tdate4 + "'," +
                                "vendno4 = '" + oNode.GetAttribute("vendno4") + "'," +
                                "fpartno5 = '" + oNode.GetAttribute("fpartno5") + "'," +
                                "tpartno5 = '" + oNode.GetAttribute("tpartno5") + "'," +
                                "fseapartno5 = '" + oNode.GetAttribute("fseapartno5") + "'," +
                                "tseapartno5 = '" + oNode.GetAttribute("tseapartno5") + "'," +
                                "lockdate5 = '" + lockdate5 + "'," +
                                "fdate5 = '" + fdate5 + "'," +
                                "tdate5 = '" + tdate5 + "'," +
                                "vendno5 = '" + oNode.GetAttribute("vendno5") + "'," +
                                "fpartno6 = '" + oNode.GetAttribute("fpartno6") + "'," +
                                "tpartno6 = '" + oNode.GetAttribute("tpartno6") + "'," +
                                "fseapartno6 = '" + oNode.GetAttribute("fseapartno6") + "'," +
                                "tseapartno6 = '" + oNode.GetAttribute("tseapartno6") + "'," +
                                "lockdate6 = '" + lockdate6 + "'," +
                                "fdate6 = '" + fdate6 + "'," +
                                "tdate6 = '" + tdate6 + "'," +
                                "vendno6 = '" + oNode.GetAttribute("vendno6") + "'," +
                                "fseapartno7 = '" + oNode.GetAttribute("fseapartno7") + "'," +
                                "tseapartno7 = '" + oNode.GetAttribute("tseapartno7") + "'," +
                                "lockdate7 = '" + lockdate7 + "'," +
                                "fdate7 = '" + fdate7 + "'," +
                                "tdate7 = '" + tdate7 + "'," +
                                "fctno7 = '" + oNode.GetAttribute("fctno7") + "'," +
                                "tctno7 = '" + oNode.GetAttribute("tctno7") + "'," +
                                "fseapartno8 = '" + oNode.GetAttribute("fseapartno8") + "'," +
                                "tseapartno8 = '" + oNode.GetAttribute("tseapartno8") + "'," +
                                "lockdate8 = '" + lockdate8 + "'," +
                                "fdate8 = '" + fdate8 + "'," +
                                "tdate8 = '" + tdate8 + "'," +
                                "vendno8 = '" + oNode.GetAttribute("vendno8") + "'," +
                                "remark = N'" + oNode.GetAttribute("remark") + "'," +
                                "lasteditby = '" + oNode.GetAttribute("lasteditby") + "'," +
                                "lasteditdt=getdate()," +
                                "times=" + TypeCheck.ToDouble(oNode.GetAttribute("times")) + "," +
                                "pagetime=" + TypeCheck.ToDouble(oNode.GetAttribute("pagetime")) + "," +
                                "isgreen='" + oNode.GetAttribute("isgreen") + "'," +
                                "isblue='" + oNode.GetAttribute("isblue") + "'," +
                                "isyellow='" + oNode.GetAttribute("isyellow") + "'," +
                                "isred='" + oNode.GetAttribute("isred") + "'," +
                                "iflock='" + oNode.GetAttribute("iflock") + "'," +
                                "iftranvend='" + oNode.GetAttribute("iftranvend") + "'" +
                                " where refno='" + oNode.GetAttribute("refno") + "'";

						lCmd.CommandText = sql;
						lCmd.ExecuteNonQuery();
						break;

					case "3":
						// Only the asgInstanth rows with this refno are deleted. The user list in
						// asgInstanthuser is not touched here.
						lCmd.CommandText = "delete asgInstanth where refno='"+oNode.GetAttribute("refno")+"'";
						lCmd.ExecuteNonQuery();
						break;
				}

       
                

				// The commit comes after whichever branch ran, so a failure in any statement above
				// skips it and reaches the rollback.
				SqlHelper.SqlCommit(lCmd);
                return "ok:"+refno;                
			}

			catch ( Exception Ex )
			{
				// The rollback undoes the partial work. The exception message is returned in place
				// of an "ok:" result, so callers must check for that prefix.
				SqlHelper.SqlRollback(lCmd);
				return Ex.Message;
			}
		}


        /// <summary>
        /// Returns the asginstanttype rows for a refno with the matching abaseapart description,
        /// ordered by seapartno. Because of the inner join, rows whose seapartno has no abaseapart
        /// entry are left out. Errors return the exception message.
        /// </summary>
        public static string GetRpt(string refno, string dbstr)
        {
            try
            {
                DataSet lDs;
                String lsSql = "select a.*,b.seapartdesc from asginstanttype a INNER JOIN abaseapart b ON a.seapartno=b.seapartno where a.refno=@refno order by a.seapartno";
                lDs = SqlHelper.ExecuteDataset(dbstr, CommandType.Text, lsSql, new SqlParameter[] { new SqlParameter("@refno", refno ?? "") });
                return ConvertXml.NodesToAttributes2(lDs);

            }
            catch (Exception Ex)
            {
                return Ex.Message;
            }
        }


        /// <summary>
        /// Sets tdate1 through tdate7 of the refno's asgInstanth rows to tdate, then runs
        /// asgInstantmain_sp for that refno. Both steps share one transaction, so they commit
        /// together or roll back together. Unlike the other writers, this one rethrows the failure
        /// to the caller after the rollback. tdate8 is not included in the update.
        /// </summary>
        public static void SetItemRpt(string refno, string tdate,string dbstr)
        {
            SqlCommand lCmd = SqlHelper.GetTranCommand1(dbstr);

            try
            {
                // Rows with iflock equal to 1 keep their dates. Rows where iflock is NULL also
                // keep them, because NULL<>1 is not true in SQL.
                lCmd.CommandText = "update asgInstanth set tdate1=@tdate , tdate2=@tdate , tdate3=@tdate , "
                                                         + "tdate4=@tdate , tdate5=@tdate , tdate6=@tdate , "
                                                         + "tdate7=@tdate" 
                                                         + " where refno=@refno"
                                                         + " and iflock<>1";
                lCmd.Parameters.AddWithValue("@tdate", tdate ?? "");
                lCmd.Parameters.AddWithValue("@refno", refno ?? "");
                lCmd.ExecuteNonQuery();
                // The same command object is reused for the procedure call. Clearing it stops
                // @tdate and @refno from being sent to a procedure that does not declare them.
                lCmd.Parameters.Clear();
                lCmd.CommandType = CommandType.StoredProcedure;
                lCmd.CommandText = "asgInstantmain_sp";
                // The 20-character size means a longer refno reaches the procedure cut to its
                // first 20 characters. Unlike the update above, a null refno is not replaced by an
                // empty string here.
                lCmd.Parameters.Add("@refno1",System.Data.SqlDbType.VarChar,20).Value=refno;
                lCmd.Parameters.Add("@ifrun",SqlDbType.VarChar,2).Value="";
                // The procedure call gets a 300-second command timeout.
                lCmd.CommandTimeout = 300;
                lCmd.ExecuteNonQuery();
                // The command is reset to plain text with no parameters before the commit, leaving
                // it as the helper handed it out.
                lCmd.CommandType = CommandType.Text;
                lCmd.Parameters.Clear();
                SqlHelper.SqlCommit(lCmd);
            }
            catch
            {
                SqlHelper.SqlRollback(lCmd);
                throw;
            }

        }

        /// <summary>
        /// Returns the asgInstanthuser entries of a refno as XML. The first query returns at most
        /// one row carrying the refno, and the second returns every user row with asyuser.lname as
        /// username. Because of the left join, users with no asyuser match still appear, with a
        /// null username. Any failure returns the text "error".
        /// </summary>
        public static string GetUser(string refno, string DBStr)
        {
            XmlDocument lXmldoc = new XmlDocument();
            try
            {
                DataSet ds, ds1;
                string sql1 = "select top 1 refno from asgInstanthuser where refno=@refno";
                ds = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, sql1, new SqlParameter[] { new SqlParameter("@refno", refno ?? "") });


                sql1 = "select a.*,b.lname as username from asgInstanthuser a left outer join asyuser b on a.userno=b.userno  where refno=@refno";
                ds1 = SqlHelper.ExecuteDataset(DBStr, CommandType.Text, sql1, new SqlParameter[] { new SqlParameter("@refno", refno ?? "") });

                // The one-row set and the user rows are combined by ConvertXml.AddChildNodes into
                // the document returned here. Both datasets are then disposed.
                lXmldoc = ConvertXml.AddChildNodes(ds, ds1);
                ds.Dispose();
                ds1.Dispose();
                return lXmldoc.InnerXml;
            }
            catch
            {

                return "error";
            }
        }
        /// <summary>
        /// Replaces the whole user list of a refno. It deletes every asgInstanthuser row for the
        /// refno, then re-inserts one row per nested z:row unless editmode is "3", in which case
        /// the list is left empty. Values here are bound as parameters, so no quote doubling is
        /// done. It returns "ok:" plus the refno, or "10" on any failure after rolling back.
        /// </summary>
        public static string SaveUser(XmlDocument lDom, string DBStr)
        {
            XmlElement oNode;
            string refno = "";
            SqlCommand lCmd = SqlHelper.GetTranCommand1(DBStr);
            try
            {

                lCmd.CommandType = CommandType.Text;
                XmlNamespaceManager ns = ConvertXml.getNamespaceManager_rsz(lDom.NameTable);
                // "//z:row" gives the first z:row in document order, which is the outer row
                // holding refno and editmode. Its nested rows are selected separately below.
                oNode = (XmlElement)lDom.SelectSingleNode("//z:row", ns);
                refno = oNode.GetAttribute("refno");
                lCmd.Parameters.AddWithValue("@refno", refno);
                // Deleting first makes the save a full replacement. A user missing from the
                // submitted list is removed even when editmode is "1" or "2".
                lCmd.CommandText = "delete asgInstanthuser where refno=@refno";
                lCmd.ExecuteNonQuery();
                // These are the child rows nested one level inside a z:row. An outer row with no
                // children leaves the list empty after the delete.
                XmlNodeList root = lDom.SelectNodes("//z:row/z:row", ns);
                if (oNode.GetAttribute("editmode") != "3")
                {
                    for (int i = 0; i < root.Count; i++)
                    {
                        oNode = (XmlElement)root[i];
                        lCmd.CommandText = "insert asgInstanthuser(refno,sortno,userno,display,lasteditby)" +
                                    "values(@refno,@sortno,@userno,@display,@lasteditby)";
                        // Parameters are cleared on each pass so that each insert carries exactly
                        // one set of the five names. That is why @refno, first added for the
                        // delete, is added again here.
                        lCmd.Parameters.Clear();
                        lCmd.Parameters.AddWithValue("@refno", refno);
                        lCmd.Parameters.AddWithValue("@sortno", oNode.GetAttribute("sortno"));
                        lCmd.Parameters.AddWithValue("@userno", oNode.GetAttribute("userno"));
                        lCmd.Parameters.AddWithValue("@display", oNode.GetAttribute("display"));
                        lCmd.Parameters.AddWithValue("@lasteditby", oNode.GetAttribute("lasteditby"));
                        lCmd.ExecuteNonQuery();
                    }
                }
                SqlHelper.SqlCommit(lCmd);
                return "ok:" + refno;
            }
            catch (Exception e)
            {
                SqlHelper.SqlRollback(lCmd);
                string s = e.Message;
                return "10";
            }

        }
        /// <summary>
        /// Reports whether the user may see the refno. It returns "one" when at least one
        /// asgInstanthuser row has this refno and userno with display=1, "none" when no row
        /// matches, and "error" on failure. ExecuteScalar returns null only when the query gives no
        /// rows. EndCommand is called on every path.
        /// </summary>
        public static string CheckUser(string refno, string userno, string DBStr)
        {
            SqlCommand lCmd = SqlHelper.GetCommand1(DBStr);
            try
            {
                lCmd.CommandText = "select * from asgInstanthuser where refno=@refno and userno=@userno and display=1";
                lCmd.Parameters.AddWithValue("@refno", refno ?? "");
                lCmd.Parameters.AddWithValue("@userno", userno ?? "");
                if (lCmd.ExecuteScalar() == null)
                {
                    SqlHelper.EndCommand(lCmd);
                    return "none";
                }
                else
                {
                    SqlHelper.EndCommand(lCmd);
                    return "one";
                }
            }
            catch
            {
                SqlHelper.EndCommand(lCmd);
                return "error";
            }
        }
        /// <summary>
        /// Encrypts the UTF-8 bytes of strText with DES under a key and IV fixed in the code, and
        /// returns the ciphertext as Base64. DESCryptoServiceProvider defaults to CBC mode with
        /// PKCS7 padding. DesDecrypt must use the same key string and IV to reverse it. Any
        /// exception, such as a null strText, returns its message in place of ciphertext.
        /// </summary>
        public static string DesEncrypt(string strText)
        {
            string str;
            str = "CHANGEME";
            byte[] Keys = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            try
            {
                // PadLeft(8) brings a key string shorter than 8 characters up to 8 with leading
                // spaces, the size of a DES key in bytes. A key string whose UTF-8 form is longer
                // than 8 bytes makes CreateEncryptor throw, which the catch returns as a message.
                byte[] rgbKey = System.Text.Encoding.UTF8.GetBytes(str.PadLeft(8));
                DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
                byte[] inputByteArray = System.Text.Encoding.UTF8.GetBytes(strText);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, DES.CreateEncryptor(rgbKey, Keys), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                // The stream is flushed with FlushFinalBlock before ms.ToArray so the last padded
                // block is included in the output.
                return Convert.ToBase64String(ms.ToArray());
            }
            catch (System.Exception Ex)
            {
                return Ex.Message;
            }
        }
        /// <summary>
        /// Reverses DesEncrypt. It Base64-decodes the text, decrypts with the same key string and
        /// IV, and reads the result as UTF-8. Text that is not valid Base64, or that was not made
        /// with the same key, throws, and the message is returned as if it were the plain text.
        /// </summary>
        public static string DesDecrypt(string strText)
        {
            try
            {
                string str = "CHANGEME";
                byte[] Keys = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                byte[] inputByteArray = new Byte[strText.Length];
                byte[] rgbKey = System.Text.Encoding.UTF8.GetBytes(str.PadLeft(8));
                DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
                inputByteArray = Convert.FromBase64String(strText);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, DES.CreateDecryptor(rgbKey, Keys), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                System.Text.Encoding encoding = System.Text.Encoding.UTF8;
                return encoding.GetString(ms.ToArray());
            }

            catch (System.Exception Ex)
            {
                return Ex.Message;
            }
        }


        /// <summary>
        /// Has two modes. With a blank cushno it lists asgInstantmaini rows whose Instant is not
        /// '7', copying refno into an orefno column and ordering by seapartno then instant. With a
        /// cushno it returns that cushion header, with the doby user's name as lname (empty when
        /// there is none), together with its lines ordered by sortno. A null cushno throws at Trim,
        /// and the message is returned.
        /// </summary>
        public static string GetitemXML(string cushno, string strCON, string dbstr)
        {
            string s = "";
            DataSet ds = new DataSet();
            DataSet ds1 = new DataSet();
            try
            {
                if (cushno.Trim() == "")
                {
                    // strCON is appended right after the Instant condition, so it must be empty or
                    // begin with a connective such as "and". It is joined into the SQL text as
                    // given, with no parameter.
                    string sq = "select *,orefno=a.refno from asgInstantmaini a where Instant<>'7' " + strCON + " order by a.seapartno,a.instant";
                    ds = SqlHelper.ExecuteDataset(dbstr, CommandType.Text, sq);
                    s = ConvertXml.NodesToAttributes2(ds);
                }
                else
                {
                    ds = SqlHelper.ExecuteDataset(dbstr, CommandType.Text, "select a.*,lname=isnull(b.lname,'') from asgInstantCushh a left outer join asyuser b on a.doby=b.userno where a.cushno=@cushno", new SqlParameter[] { new SqlParameter("@cushno", cushno) });
                    ds1 = SqlHelper.ExecuteDataset(dbstr, CommandType.Text, "select * from asgInstantCushi where cushno=@cushno order by sortno", new SqlParameter[] { new SqlParameter("@cushno", cushno) });
                    // The header and line datasets are joined into one XML string by
                    // ConvertXml.AddChildNodes2.
                    s = ConvertXml.AddChildNodes2(ds, ds1);
                }
                return s;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        /// <summary>
        /// Saves a cushion document in one transaction. It writes the asgInstantCushh header by the
        /// outer editmode, then each asgInstantCushi line by its own editmode, then updates the
        /// approval state for editmode "1" or "2". It returns "ok:" plus the cushion number, or the
        /// exception message after rollback.
        /// </summary>
        public static string SaveItemXML(XmlDocument xmldoc, string dbstr)
        {
            XmlElement oNode, oMaterNode;
            string lasteditby = "", sGeno;
            System.DateTime date;
            date = new DateTime();
            string s;
            // As in SaveItem, every single quote in the XML is doubled before any attribute is
            // read, because most values below are spliced into quoted SQL literals.
            xmldoc.LoadXml(xmldoc.InnerXml.Replace("'", "''"));
            bool bControl;
            // The number generator is given the command below when it is called. That way a new
            // cushion number is drawn inside the same transaction as the rows that use it.
            VasySeqNo fun = new VasySeqNo();
            fun.setDBStr = dbstr;
            SqlCommand lCmd = SqlHelper.GetTranCommand1(dbstr);
            try
            {


                oNode = (XmlElement)xmldoc.SelectSingleNode("//xml/rs:data/z:row", ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable));
                lasteditby = oNode.GetAttribute("lasteditby");
                AsyAlert al = new AsyAlert();
                al.setDBStr = dbstr;
                oMaterNode = oNode;
                // A blank cushno means a new document, so a number is drawn whatever the editmode.
                // The date used for numbering is dodt when it is a valid date, else today. When
                // dodt is empty, today's date is written back as yyyy-MM-dd so the header insert
                // stores it. A non-empty dodt that is not a date is kept as it is in the row.
                if (oNode.GetAttribute("cushno").Trim().Length == 0)
                {
                    if (!TypeCheck.IsDate(oNode.GetAttribute("dodt")))
                        date = DateTime.Today;
                    else
                        date = Convert.ToDateTime(oNode.GetAttribute("dodt"));
                    if (oNode.GetAttribute("dodt").Length == 0) oNode.SetAttribute("dodt", date.ToString("yyyy-MM-dd"));
                    sGeno = fun.NextSeqno("CUSHION", date, lCmd);
                }
                else
                    sGeno = oNode.GetAttribute("cushno");

                // Any other editmode, or none, leaves the header untouched, but the lines below
                // are still processed.
                switch (oNode.GetAttribute("editmode"))
                {
                    case "1":

                        lCmd.CommandText = "insert asgInstantCushh(" +
                        "cushno," +
                        "dodt," +
                        "doby," +
                        "remark," +
                        "createby," +
                        "lasteditby" +
                        ") values(" +
                        "N'" + sGeno + "'" +
                        ",N'" + oNode.GetAttribute("dodt") + "'" +
                        ",N'" + oNode.GetAttribute("doby") + "'" +
                        ",N'" + oNode.GetAttribute("remark") + "'" +
                        ",N'" + oNode.GetAttribute("createby") + "'" +
                        ",N'" + oNode.GetAttribute("lasteditby") + "'" +
                        ")";
                        lCmd.ExecuteNonQuery();
                        break;
                    case "2":

                        lCmd.CommandText = "update asgInstantCushh set " +
                        "dodt=N'" + oNode.GetAttribute("dodt") + "'" +
                        ",doby=N'" + oNode.GetAttribute("doby") + "'" +
                        ",remark=N'" + oNode.GetAttribute("remark") + "'" +
                        ",lasteditby=N'" + oNode.GetAttribute("lasteditby") + "'" +
                        ",lasteditdt=getdate()" +
                        " where cushno='" + sGeno + "'";
                        lCmd.ExecuteNonQuery();
                        break;
                    // Deleting removes the header, all its lines and its asgInstantCushhist rows
                    // under the same number. Child rows in the XML are still processed afterwards.
                    case "3":
                        lCmd.CommandText = "delete asgInstantCushh where cushno='" + sGeno + "'";
                        lCmd.ExecuteNonQuery();
                        lCmd.CommandText = "delete asgInstantCushi where cushno='" + sGeno + "'";
                        lCmd.ExecuteNonQuery();
                        lCmd.CommandText = "delete asgInstantCushhist where cushno='" + sGeno + "'";
                        lCmd.ExecuteNonQuery();

                        break;
                }

                // Each nested row is handled by its own editmode, independent of the header's.
                // Rows with no matching editmode are skipped.
                XmlNodeList nList = xmldoc.SelectNodes("//z:row/z:row", ConvertXml.getNamespaceManager_rsz(xmldoc.NameTable));
                for (int i = 0; i < nList.Count; i++)
                {
                    oNode = (XmlElement)nList[i];

                    switch (oNode.GetAttribute("editmode"))
                    {
                        case "1":
                            // oseqno takes the child's seqno through TypeCheck.ChkSeqno, and
                            // lockdate takes the first 10 characters of the child's dodt. iflock
                            // goes through Convert.ToBoolean, which accepts only true/false text
                            // in any case. An empty or "1" value throws FormatException and rolls
                            // back the whole save. "true" is stored as 1.
                            lCmd.CommandText = "insert asgInstantCushi (" +
                                "cushno,seapartno,seapartdesc,sortno,orefno,oseqno,lockdate,weight3,vendno,vendname,unitdesc,curdesc,remark,Instant,createby,lasteditby,iflock) values (" +
                                "'" + sGeno + "'" +
                                ",'" + oNode.GetAttribute("seapartno") + "'" +
                                ",N'" + oNode.GetAttribute("seapartdesc") + "'" +
                                ",@sortno," +
                                "'" + oNode.GetAttribute("orefno") + "'" +
                                ",'" + TypeCheck.ChkSeqno(oNode.GetAttribute("seqno")) + "'" +
                                ",'" + TypeCheck.SubString(oNode.GetAttribute("dodt"), 0, 10) + "'" +
                                "," + TypeCheck.ToDouble(oNode.GetAttribute("weight3")) + "" +
                                ",'" + oNode.GetAttribute("vendno") + "'" +
                                ",N'" + oNode.GetAttribute("vendname") + "'" +
                                ",N'" + oNode.GetAttribute("unitdesc") + "'" +
                                ",N'" + oNode.GetAttribute("curdesc") + "'" +
                                ",N'" + oNode.GetAttribute("remark") + "'" +
                                ",'" + oNode.GetAttribute("Instant") + "'" +
                                ",'" + oNode.GetAttribute("createby") + "'" +
                                ",'" + oNode.GetAttribute("lasteditby") + "'" +
                                "," + Convert.ToInt16(Convert.ToBoolean(oNode.GetAttribute("iflock"))) +
                                ")";
                            s = lCmd.CommandText;
                            // Only sortno is bound as a parameter. Parameters are cleared before
                            // and after so no leftover @sortno rides along on later statements
                            // that share this command.
                            lCmd.Parameters.Clear();
                            lCmd.Parameters.AddWithValue("@sortno", oNode.GetAttribute("sortno"));
                            lCmd.ExecuteNonQuery();
                            lCmd.Parameters.Clear();
                            break;
                        case "2":

                            // A line is matched by its own seqno, not by cushno. Only weight3,
                            // remark, iflock and the edit stamp change.
                            lCmd.CommandText = "update asgInstantCushi set " +
                                "weight3=" + TypeCheck.ToDouble(oNode.GetAttribute("weight3")) + "" +
                                ",remark=N'" + oNode.GetAttribute("remark") + "'" +
                                ",lasteditby=N'" + oNode.GetAttribute("lasteditby") + "'" +
                                ",iflock=" + Convert.ToInt16(Convert.ToBoolean(oNode.GetAttribute("iflock"))) +
                                ",lasteditdt=getdate()" +
                                " where seqno='" + oNode.GetAttribute("seqno") + "'";
                            s = lCmd.CommandText;
                            lCmd.ExecuteNonQuery();
                            break;
                        case "3":
                            lCmd.CommandText = "delete asgInstantCushi where seqno='" + oNode.GetAttribute("seqno") + "'";
                            lCmd.ExecuteNonQuery();
                            break;
                    }

                }



                // The approval step follows the header's editmode. A delete ("3") or any other
                // value leaves asyalert and dook untouched.
                switch (oMaterNode.GetAttribute("editmode"))
                {
                    case "1":
                        // When DataTools.IsNoByFlow returns true for this cushion, the header is
                        // marked dook=1 with no alert. Otherwise an alert row is queued for the
                        // step given by AsyAlert.GetNextFlow.
                        bControl = DataTools.IsNoByFlow(Funcno, dbstr, "cushno='" + sGeno + "'", "asgInstantCushh", lCmd);
                        if (bControl)
                        {
                            lCmd.CommandText = "update asgInstantCushh set dook=1 where cushno='" + sGeno + "'";
                            lCmd.ExecuteNonQuery();
                        }
                        else
                        {
                            // The old SG_SH_CUSHION alert for this number is removed before the
                            // insert. After this branch the cushion has the single alert row
                            // inserted next.
                            lCmd.CommandText = "delete asyalert where funcno='SG_SH_CUSHION' and refno='" + sGeno + "'";
                            lCmd.ExecuteNonQuery();

                            // On insert, both refby and refcreateby are the outer row's
                            // lasteditby, and the remark is the configured "addno" text.
                            lCmd.CommandText = "insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark)" +
                                "values(N'" + sGeno +
                                "',N'SG_SH_CUSHION','cushno',N'" + al.GetNextFlow(lCmd, Funcno, "m") + "',N'" + lasteditby + "',N'" +
                                lasteditby + "',N'" + ERPConfig.GetString("addno") + "')";
                            lCmd.ExecuteNonQuery();
                        }
                        break;

                    case "2":
                        bControl = DataTools.IsNoByFlow(Funcno, dbstr, "cushno='" + sGeno + "'", "asgInstantCushh", lCmd);
                        if (bControl)
                        {
                            // Two statements run as one batch separated by a semicolon. An update
                            // that now passes the check also drops any earlier pending alert.
                            lCmd.CommandText = "delete asyalert where funcno='SG_SH_CUSHION' and refno='" + sGeno + "';update asgInstantCushh set dook=1 where cushno='" + sGeno + "'";
                            lCmd.ExecuteNonQuery();
                        }
                        else
                        {
                            lCmd.CommandText = "delete asyalert where funcno='SG_SH_CUSHION' and refno='" + sGeno + "'";
                            lCmd.ExecuteNonQuery();

                            // On update, refcreateby comes from the outer row's createby. The
                            // remark is lasteditby followed directly by the configured "modifyno"
                            // text, with no separator.
                            lCmd.CommandText = "insert asyalert(refno,funcno,reffld,dotype,refby,refcreateby,remark)" +
                                "values(N'" + sGeno +
                                "',N'SG_SH_CUSHION','cushno',N'" + al.GetNextFlow(lCmd, Funcno, "m") + "',N'" + oMaterNode.GetAttribute("lasteditby") + "',N'" +
                                oMaterNode.GetAttribute("createby") + "',N'" + oMaterNode.GetAttribute("lasteditby") +
                                ERPConfig.GetString("modifyno") + "')";
                            lCmd.ExecuteNonQuery();
                        }
                        break;
                }

                // The commit covers the number draw, header, lines and alert work together. Any
                // exception above skips it and rolls all of them back.
                SqlHelper.SqlCommit(lCmd);
                return "ok:" + sGeno;
            }
            catch (Exception e)
            {
                SqlHelper.SqlRollback(lCmd);
                return e.Message;
            }
        }

        /// <summary>
        /// Copies locked cushion line values back into asgInstantmaini. Each row whose seqno equals
        /// a line's oseqno, where the line has iflock&lt;&gt;0, gets that line's weight3 and
        /// iflock. The row is also stamped with the user and time, and its remark is set to the
        /// cushion number. It returns "ok", or the exception message after rollback.
        /// </summary>
        public static string Setcushno(string cushno, string userNo, string dbstr)
        {
            SqlCommand lCmd = SqlHelper.GetTranCommand1(dbstr);
            try
            {
                // For example, a line of cushion C with oseqno 42, iflock 1 and weight3 5 sets the
                // asgInstantmaini row with seqno 42 to weight3 5, iflock 1 and remark C. Lines
                // with iflock 0 change nothing.
                lCmd.CommandText = "UPDATE asgInstantmaini SET asgInstantmaini.weight3=b.weight3,asgInstantmaini.iflock=b.iflock,asgInstantmaini.lasteditby=@userno"
                             + ",asgInstantmaini.lasteditdt=getdate(),asgInstantmaini.remark=@cushno"
                            + " FROM asgInstantCushi b WHERE asgInstantmaini.seqno=b.oseqno and b.iflock<>0 and b.cushno=@cushno";
                lCmd.Parameters.AddWithValue("@userno", userNo ?? "");
                lCmd.Parameters.AddWithValue("@cushno", cushno ?? "");
                lCmd.ExecuteNonQuery();
                lCmd.Parameters.Clear();

                // The single update is committed on its own transaction. A failure rolls it back
                // so no asgInstantmaini row is left half-updated.
                SqlHelper.SqlCommit(lCmd);
                return "ok";
            }
            catch (Exception e)
            {
                SqlHelper.SqlRollback(lCmd);
                return e.Message;
            }
        }
		#endregion////////////////////////////////////////////////////////////////ps

	}
}
