/*
 * Exercises VaInstant against the database fixture. Criteria records are saved by editmode and
 * read back. SetItemRpt builds report lines from purchase-in headers and lines that fall inside
 * each category's ranges. Users are saved and checked, the DES helpers round trip, and cushions
 * are numbered, read back and fed into the report. Every call posts rowset XML built by Row and
 * Doc and parses the answer with Rows. The report test runs SetItemRpt before GetRpt, and the
 * cushion test needs report lines from SetItemRpt before SaveItemXML can copy them.
 */
using System.Linq;
using System.Xml;
using renrato.Components.SG;
using renrato.Components.common;
using Xunit;
using static renrato.Tests.Rowset;

namespace renrato.Tests
{
    /// <summary>The instant stock report, its users and the cushions (VaInstant), as their callers call them.</summary>
    public class InstantTests : IClassFixture<DbFixture>
    {
        /// <summary>
        /// One instance is shared by every test in the class through xUnit's IClassFixture, so the
        /// tests keep to their own refnos, parts and users (R1 to R7, Q1 to Q3, Z1 to Z2, U1, U2
        /// and U7).
        /// </summary>
        private readonly DbFixture db;
        public InstantTests(DbFixture db) { this.db = db; }

        /// <summary>
        /// Wraps the "name=value;..." pairs in one top-level z:row and returns SaveItem's answer,
        /// which on success is "ok:" followed by the refno.
        /// </summary>
        private string Save(string attrs) { return VaInstant.SaveItem(Doc(Row(attrs)), db.DBStr); }

        /// <summary>
        /// Rows with the default XPath matches every z:row, so SingleOrDefault gives null once the
        /// refno is deleted and throws if Getitem answers more than one row.
        /// </summary>
        private XmlElement Criteria(string refno) { return Rows(VaInstant.Getitem(refno, db.DBStr)).SingleOrDefault(); }

        [Fact]
        public void CriteriaRoundTripWithDatesCutToTenCharacters()
        {
            // Inserts with editmode 1, filling several categories; the date values carry times
            // that the saved criteria drop.
            Assert.Equal("ok:R1", Save("editmode=1;refno=R1;fpartno1=A1;tpartno1=A9;fseapartno8=P1;tseapartno8=P2;vendno8=V1;fctno7=C1;tctno7=C9;" +
                "fstoreno3=S1;storetype=T;fdate1=2024-01-02T08:30:00;tdate8=2024-03-04;lockdate5=2024-02-02T23:59:59;remark=it's;" +
                "times=3;pagetime=1.5;isred=True;iflock=False;createby=u1;lasteditby=u1"));
            XmlElement r = Criteria("R1");
            Assert.Equal("A9", r.GetAttribute("tpartno1"));
            Assert.Equal("V1", r.GetAttribute("vendno8"));
            Assert.Equal("C9", r.GetAttribute("tctno7"));
            Assert.Equal("S1", r.GetAttribute("fstoreno3"));
            // fdate1 was posted with 08:30:00 and comes back at midnight, because only its first
            // ten characters, 2024-01-02, are kept.
            Assert.Equal("2024-01-02T00:00:00", r.GetAttribute("fdate1"));
            Assert.Equal("2024-03-04T00:00:00", r.GetAttribute("tdate8"));
            Assert.Equal("2024-02-02T00:00:00", r.GetAttribute("lockdate5"));
            // tdate1 was never posted and reads back as 1900-01-01, the value an unset date has.
            Assert.Equal("1900-01-01T00:00:00", r.GetAttribute("tdate1"));
            Assert.Equal("it's", r.GetAttribute("remark"));
            Assert.Equal("1.5", r.GetAttribute("pagetime"));
            Assert.Equal("True", r.GetAttribute("isred"));

            Assert.Equal("ok:R1", Save("editmode=2;refno=R1;fpartno1=B1;fdate1=2025-05-06T10:00:00;iflock=True;isred=False;lasteditby=u2"));
            r = Criteria("R1");
            Assert.Equal("B1", r.GetAttribute("fpartno1"));
            // tpartno1 was left out of the update and is now empty, so an update writes the whole
            // record from the posted row rather than merging it.
            Assert.Equal("", r.GetAttribute("tpartno1"));
            Assert.Equal("2025-05-06T00:00:00", r.GetAttribute("fdate1"));
            Assert.Equal("True", r.GetAttribute("iflock"));
            Assert.Equal("u2", r.GetAttribute("lasteditby"));
            // createby was also left out but keeps u1, so an update does not touch it, unlike
            // lasteditby.
            Assert.Equal("u1", r.GetAttribute("createby"));

            // The delete (editmode 3) needs only the refno and still answers ok:R1.
            Assert.Equal("ok:R1", Save("editmode=3;refno=R1"));
            Assert.Null(Criteria("R1"));
        }

        [Fact]
        public void ReportTotalsThePurchaseInLinesInsideTheRangesOfEachCategory()
        {
            // K1 is dated 2024-02-01 for vendor V1 and holds Q1 twice (5 and 7) and Q3 11. K2 is
            // dated 2024-06-01 for V2 and holds Q2 13 and Q1 17. K3 is dated 2024-02-15 for V2 and
            // holds Q1 19.
            db.Exec("insert abaseapart(seapartno,seapartdesc) values('Q1','part 1'); insert abaseapart(seapartno,seapartdesc) values('Q2','part 2');" +
                "insert abaseapart(seapartno,seapartdesc) values('Q3','part 3');" +
                "insert asgpinh(ctno,dodt,vendno) values('K1','2024-02-01','V1'); insert asgpinh(ctno,dodt,vendno) values('K2','2024-06-01','V2');" +
                "insert asgpini(ctno,partno,qty) values('K1','Q1',5); insert asgpini(ctno,partno,qty) values('K1','Q1',7);" +
                "insert asgpini(ctno,partno,qty) values('K1','Q3',11); insert asgpini(ctno,partno,qty) values('K2','Q2',13);" +
                "insert asgpini(ctno,partno,qty) values('K2','Q1',17); insert asgpinh(ctno,dodt,vendno) values('K3','2024-02-15','V2');" +
                "insert asgpini(ctno,partno,qty) values('K3','Q1',19)");
            // Category 1: sea parts Q1..Q2 of vendor V1, end date moved by SetItemRpt; 7: contract K1;
            // 8: sea parts from Q2 of vendor V2 with no end date (SetItemRpt leaves tdate8).
            const string crit = "fseapartno1=Q1;tseapartno1=Q2;vendno1=V1;fdate1=2024-01-01;tdate1=2024-01-15;fctno7=K1;tctno7=K1;fseapartno8=Q2;vendno8=V2;";
            // R2 and R3 share the criteria and differ only in iflock, which decides whether
            // SetItemRpt may move the category-1 end date.
            Assert.Equal("ok:R2", Save("editmode=1;refno=R2;" + crit + "iflock=False"));
            Assert.Equal("ok:R3", Save("editmode=1;refno=R3;" + crit + "iflock=True"));

            // Flattens GetRpt's rows to seapartno/instant=weight3:seapartdesc and sorts them, so
            // the check does not depend on row order; instant holds the category number.
            string Totals(string refno) => string.Join(" ", Rows(VaInstant.GetRpt(refno, db.DBStr))
                .Select(r => r.GetAttribute("seapartno") + "/" + r.GetAttribute("instant") + "=" + r.GetAttribute("weight3") + ":" + r.GetAttribute("seapartdesc"))
                .OrderBy(s => s));
            VaInstant.SetItemRpt("R2", "2024-03-31", db.DBStr);
            VaInstant.SetItemRpt("R2", "2024-01-20", db.DBStr); // run again: rebuilt, K1 (2024-02-01) drops out of 1 and 7
            // Category 8 has neither an end date nor an upper part bound, so K2's Q2 13 counts at
            // any run date. The Q1 lines of K2 and K3 fall below the range start Q2.
            Assert.Equal("Q2/8=13:part 2", Totals("R2"));
            VaInstant.SetItemRpt("R2", "2024-03-31", db.DBStr);
            VaInstant.SetItemRpt("R3", "2024-03-31", db.DBStr);

            // The run date 2024-03-31 lands in tdate7, although only the contract range was posted
            // for category 7.
            Assert.Equal("2024-03-31T00:00:00", Criteria("R2").GetAttribute("tdate7"));
            Assert.Equal("1900-01-01T00:00:00", Criteria("R2").GetAttribute("tdate8"));
            // R3 is locked, so its tdate1 keeps the posted 2024-01-15.
            Assert.Equal("2024-01-15T00:00:00", Criteria("R3").GetAttribute("tdate1"));
            // For R2 at 2024-03-31, category 1 takes V1's K1 lines of Q1, 5+7=12; Q3 lies outside
            // Q1..Q2. Category 7 takes all of K1: Q1 12 and Q3 11. Category 8 takes K2's Q2 13.
            // Lines of one part and category are summed into one row.
            Assert.Equal("Q1/1=12:part 1 Q1/7=12:part 1 Q2/8=13:part 2 Q3/7=11:part 3", Totals("R2"));
            // Locked criteria keep tdate1 (before K1's date), so category 1 finds nothing.
            Assert.Equal("Q1/7=12:part 1 Q2/8=13:part 2 Q3/7=11:part 3", Totals("R3"));
        }

        [Fact]
        public void UsersAreSavedReadAndCheckedByDisplay()
        {
            // Only U1 gets an lname in asyuser, so U2 reads back with an empty username.
            db.Exec("insert asyuser(userno,lname) values('U1','Ann')");
            // SaveUser takes a head row with editmode and refno, plus one child row per user;
            // display=1 marks a user as shown.
            Assert.Equal("ok:R4", VaInstant.SaveUser(Doc(Row("editmode=1;refno=R4",
                Row("sortno=1;userno=U1;display=1;lasteditby=me") + Row("sortno=2;userno=U2;display=0;lasteditby=me"))), db.DBStr));
            // The first row of GetUser's answer is the head carrying the refno; the user rows
            // follow it.
            XmlElement[] rows = Rows(VaInstant.GetUser("R4", db.DBStr));
            Assert.Equal("R4", rows[0].GetAttribute("refno"));
            Assert.Equal("U1:Ann U2:", string.Join(" ", rows.Skip(1).OrderBy(r => r.GetAttribute("sortno")).Select(r => r.GetAttribute("userno") + ":" + r.GetAttribute("username"))));
            // CheckUser answers "one" for a user saved with display 1 under that refno; a hidden
            // user and an unknown refno both give "none".
            Assert.Equal("one", VaInstant.CheckUser("R4", "U1", db.DBStr));
            Assert.Equal("none", VaInstant.CheckUser("R4", "U2", db.DBStr));
            Assert.Equal("none", VaInstant.CheckUser("R5", "U1", db.DBStr));
            // A user without display is saved as not shown.
            Assert.Equal("ok:R7", VaInstant.SaveUser(Doc(Row("editmode=1;refno=R7", Row("sortno=1;userno=U1;lasteditby=me"))), db.DBStr));
            Assert.Equal("none", VaInstant.CheckUser("R7", "U1", db.DBStr));

            // A save replaces the refno's users; editmode 3 removes them.
            Assert.Equal("ok:R4", VaInstant.SaveUser(Doc(Row("editmode=2;refno=R4", Row("sortno=1;userno=U2;display=1;lasteditby=me"))), db.DBStr));
            // U1 is gone after the editmode 2 save, so the save drops the refno's old user rows
            // before inserting the posted ones.
            Assert.Equal("none", VaInstant.CheckUser("R4", "U1", db.DBStr));
            Assert.Equal("one", VaInstant.CheckUser("R4", "U2", db.DBStr));
            // The delete carries a child row, yet GetUser then returns no rows at all, head
            // included.
            Assert.Equal("ok:R4", VaInstant.SaveUser(Doc(Row("editmode=3;refno=R4", Row("sortno=1;userno=U2;display=1;lasteditby=me"))), db.DBStr));
            Assert.Empty(Rows(VaInstant.GetUser("R4", db.DBStr)));
        }

        [Fact]
        public void DesDecryptGivesBackWhatDesEncryptHid()
        {
            // The text includes non-ASCII characters, so the round trip covers more than
            // single-byte text.
            const string text = "refno R1 / 用户 U1";
            string hidden = VaInstant.DesEncrypt(text);
            // Only that the text changes and comes back is checked, not the form of the hidden
            // text.
            Assert.NotEqual(text, hidden);
            Assert.Equal(text, VaInstant.DesDecrypt(hidden));
        }

        [Fact]
        public void CushionIsNumberedReadBackAndCopiedIntoTheReport()
        {
            // Z1 and Z2 have no description; K9 is dated 2024-02-01 for V9 and buys Z1 5 and Z2 6.
            db.Exec("insert asyuser(userno,lname) values('U7','Eve'); insert abaseapart(seapartno) values('Z1'); insert abaseapart(seapartno) values('Z2');" +
                "insert asgpinh(ctno,dodt,vendno) values('K9','2024-02-01','V9'); insert asgpini(ctno,partno,qty) values('K9','Z1',5);" +
                "insert asgpini(ctno,partno,qty) values('K9','Z2',6)");
            // R6 puts Z1..Z2 in category 1 with no vendor or dates, and contract K9 in category 7.
            Assert.Equal("ok:R6", Save("editmode=1;refno=R6;fseapartno1=Z1;tseapartno1=Z2;fctno7=K9;tctno7=K9;iflock=False"));
            // A run date that is not a real date makes SetItemRpt throw.
            Assert.ThrowsAny<System.Exception>(() => VaInstant.SetItemRpt("R6", "2024-13-45", db.DBStr));
            VaInstant.SetItemRpt("R6", "2024-12-31", db.DBStr);
            // An empty cushno with a where-clause fragment makes GetitemXML return a refno's
            // report lines instead of a cushion.
            XmlElement[] lines = Rows(VaInstant.GetitemXML("", " and a.refno='R6'", db.DBStr));
            Assert.Equal("Z1/1 Z2/1", string.Join(" ", lines.Select(l => l.GetAttribute("seapartno") + "/" + l.GetAttribute("instant")))); // not category 7
            // Builds a cushion line from a report line: it carries the line's seqno, orefno, part,
            // category and dodt, with a new weight3 and lock flag.
            string Child(XmlElement l, string sortno, string weight, string iflock) => Row("editmode=1;sortno=" + sortno + ";seqno=" + l.GetAttribute("seqno") + ";orefno=" + l.GetAttribute("orefno") +
                ";seapartno=" + l.GetAttribute("seapartno") + ";Instant=" + l.GetAttribute("instant") + ";dodt=" + l.GetAttribute("dodt") +
                ";weight3=" + weight + ";iflock=" + iflock + ";createby=U7;lasteditby=U7");

            // Without a flow: done at once, no alert.
            string ok = VaInstant.SaveItemXML(Doc(Row("editmode=1;cushno=;dodt=2024-05-06;doby=U7;remark=r;createby=U7;lasteditby=U7",
                Child(lines[0], "1", "9", "True") + Child(lines[1], "2", "1", "False"))), db.DBStr);
            // The cushno was posted empty, so the number is built from the head's dodt. For
            // 2024-05-06 it is CU, then 240506, then the count 0001; the next cushion on that day
            // gets 0002.
            Assert.Equal("ok:CU2405060001", ok);
            Assert.Equal(true, db.Scalar("select dook from asgInstantCushh where cushno='CU2405060001'"));
            Assert.Equal(0, db.Scalar("select count(*) from asyalert where refno='CU2405060001'"));
            // The answer holds the head plus one row per cushion line, three rows in all. The head
            // carries lname Eve of U7, and its dodt is cut to midnight.
            XmlElement[] cush = Rows(VaInstant.GetitemXML("CU2405060001", "", db.DBStr));
            Assert.Equal("Eve", cush[0].GetAttribute("lname"));
            Assert.Equal("2024-05-06T00:00:00", cush[0].GetAttribute("dodt"));
            // The cushion line keeps the report line's seqno as oseqno. Its lockdate holds K9's
            // 2024-02-01, which was posted as the line's dodt.
            Assert.Equal(lines[0].GetAttribute("seqno"), cush[1].GetAttribute("oseqno"));
            Assert.Equal("R6/9/True/2024-02-01T00:00:00", cush[1].GetAttribute("orefno") + "/" + cush[1].GetAttribute("weight3") + "/" +
                cush[1].GetAttribute("iflock") + "/" + cush[1].GetAttribute("lockdate"));
            Assert.Equal(3, cush.Length);

            // Only the locked line's weight goes into the report.
            Assert.Equal("ok", VaInstant.Setcushno("CU2405060001", "U8", db.DBStr));
            lines = Rows(VaInstant.GetitemXML("", " and a.refno='R6'", db.DBStr));
            // The locked Z1 line takes weight 9, with the cushion number as remark and U8 as
            // lasteditby. The unlocked Z2 line keeps K9's 6 and stays without remark or editor.
            Assert.Equal("9/True/CU2405060001/U8 6/False//", string.Join(" ", lines.Select(l => l.GetAttribute("weight3") + "/" +
                l.GetAttribute("iflock") + "/" + l.GetAttribute("remark") + "/" + l.GetAttribute("lasteditby"))));

            // With a flow: not done, one alert with the flow's first step, kept single on a modify that deletes a line.
            db.Exec("insert asyflow(funcno,flowtype,sortno,dotype,flowcon) values('SG_SH_CUSHION','m',1,'CHK','')");
            // The finally removes the flow row even if an assertion fails, so the rebuild below
            // runs without a flow.
            try
            {
                ok = VaInstant.SaveItemXML(Doc(Row("editmode=1;cushno=;dodt=2024-05-06;doby=U7;createby=U7;lasteditby=U7",
                    Child(lines[1], "", "2", "True"))), db.DBStr); // a line with no sortno
                Assert.Equal("ok:CU2405060002", ok);
                string no = ok.Substring(3);
                Assert.Equal(false, db.Scalar("select dook from asgInstantCushh where cushno='" + no + "'"));
                string line = Rows(VaInstant.GetitemXML(no, "", db.DBStr))[1].GetAttribute("seqno");
                // The modify's child row has editmode 3 and the line's seqno, which deletes that
                // line; the answer is the same ok and cushion number.
                Assert.Equal(ok, VaInstant.SaveItemXML(Doc(Row("editmode=2;cushno=" + no + ";dodt=2024-05-07;doby=U7;createby=U7;lasteditby=U8",
                    Row("editmode=3;seqno=" + line))), db.DBStr));
                Assert.Equal(1, db.Scalar("select count(*) from asyalert where funcno='SG_SH_CUSHION' and refno='" + no + "'"));
                // The alert's remark is the modifying user U8 followed by the text configured
                // under modifyno.
                Assert.Equal("U8" + ERPConfig.GetString("modifyno"), db.Scalar("select remark from asyalert where refno='" + no + "'"));
                Assert.Equal("CHK", db.Scalar("select dotype from asyalert where refno='" + no + "'"));
            }
            finally { db.Exec("delete asyflow where funcno='SG_SH_CUSHION'"); }

            // Building the report again keeps the locked line and its cushion weight, once.
            VaInstant.SetItemRpt("R6", "2024-12-31", db.DBStr);
            // Z1 keeps 9 from the locked cushion line, and Z2 returns to K9's quantity 6; each
            // part appears once after the rebuild.
            Assert.Equal("Z1=9 Z2=6", string.Join(" ", Rows(VaInstant.GetitemXML("", " and a.refno='R6'", db.DBStr)).Select(l => l.GetAttribute("seapartno") + "=" + l.GetAttribute("weight3"))));
        }
    }
}
