/*
 * Exercises the contract, purchase-in and modification-request procedures end to end against the
 * class's fixture database, asserting both the strings they return and the rows they leave in the
 * tables. Each test works on its own contract numbers (CT1 to CT9) on top of parts that the
 * constructor seeds once, so the tests share tables but not documents. Saves go through
 * SaveContract and SaveRequest with Rowset's Doc and Row builders; reads go through the
 * components' Get methods and through direct SQL via Val and Num. Tests that need approval insert
 * an asyflow row and delete it in finally, so other tests' saves of that funcno find no flow.
 */
using System;
using System.Linq;
using System.Xml;
using renrato.Components.SG;
using Xunit;
using static renrato.Tests.Rowset;

namespace renrato.Tests
{
    /// <summary>Contracts (Vasgppout), their purchase-in documents (Vasgpin) and contract modification
    /// requests (Vasgppoutmodreq), called as their callers call them.</summary>
    public class ContractTests : IClassFixture<DbFixture>
    {
        /// <summary>
        /// Shared by all tests of this class through IClassFixture, so rows written by one test
        /// stay visible to the others.
        /// </summary>
        private readonly DbFixture db;

        /// <summary>
        /// xUnit builds a new instance for each test, so the seed is guarded by a count of P1: the
        /// first instance inserts the unit, four parts and P1's two-line BOM, and later instances
        /// find P1 and skip the inserts.
        /// </summary>
        public ContractTests(DbFixture db)
        {
            this.db = db;
            // Parts P1 (BOM: 2 x C1, 0.5 x C2) and P2 (no BOM), once for the class's database.
            if (Convert.ToInt32(db.Scalar("select count(*) from abaseapart where seapartno='P1'")) == 0)
                db.Exec("insert abaunit(unitno,unitdesc) values('PCS',N'pieces');" + string.Concat(
                    new[] { "P1','frame", "P2','wheel", "C1','tube", "C2','paint" }.Select(p =>
                        "insert abaseapart(seapartno,seapartdesc,seaunit) values('" + p + "','PCS');")) +
                    "insert asgbomh(partno,remark) values('P1',N'frame bom');" +
                    "insert asgbomi(partno,sortno,cpartno,sqty,srate,qty,unit,oprice) values('P1',1,'C1',2,0,2,'PCS',1.5);" +
                    "insert asgbomi(partno,sortno,cpartno,sqty,srate,qty,unit,oprice) values('P1',2,'C2',0.5,0,0.5,'PCS',4)");
        }

        /// <summary>
        /// Builds one new contract line in unit PCS at price 2 with tax rate 0.05; osum is 2 × qty,
        /// so qty "10" gives "20" and qty "3" gives "6", which together make the outsum 26 that
        /// SaveContract sends.
        /// </summary>
        private static string Line(string sortno, string partno, string qty)
        {
            return Row(new[] { "editmode", "1", "sortno", sortno, "partno", partno, "qty", qty, "unit", "PCS",
                "oprice", "2", "osum", (2 * double.Parse(qty)).ToString(), "taxrate", "0.05" });
        }

        /// <summary>Saves contract ctno; a new one with lines P1 x 10 (sortno 1) and P2 x 3 (sortno 2).</summary>
        private string SaveContract(string ctno, string editmode = "1", params string[] lines)
        {
            // On a new contract any lines passed in are replaced by the two standard lines; on a
            // change (editmode 2) only the given lines are sent, and with none the head alone is
            // saved again.
            if (editmode == "1") lines = new[] { Line("1", "P1", "10"), Line("2", "P2", "3") };
            // The remark contains an apostrophe, which the round-trip test reads back unchanged;
            // outsum 26 matches the two standard lines.
            return Vasgppout.SaveItem(Doc(Row(new[] { "editmode", editmode, "ctno", ctno, "dodt", "2024-03-01T00:00:00",
                "duedt", "2024-06-30", "vendno", "V1", "outsum", "26", "subsum", "0", "subdate", "", "excrate", "1",
                "remark", "O'Neil", "createby", "u1", "lasteditby", "u1" }, lines)), db.DBStr);
        }

        /// <summary>
        /// Raw scalar, so a bit column compares against true or false and a missing row shows as
        /// null.
        /// </summary>
        private object Val(string sql) { return db.Scalar(sql); }

        /// <summary>
        /// Converts counts, decimals and quantities to double for Assert.Equal against numeric
        /// literals; a query with no row gives null, which converts to 0.
        /// </summary>
        private double Num(string sql) { return Convert.ToDouble(db.Scalar(sql)); }

        /// <summary>
        /// Seqno values are read back wrapped in braces; GetBOM, GetoldBOM and the oseqno attribute
        /// get them bare, while a contract-line delete row passes the braced value unchanged.
        /// </summary>
        private static string Bare(string seqno) { return seqno.Trim('{', '}'); }

        /// <summary>
        /// A new contract with no SG_CT_OP flow is done at once and opens BOM rows for P1 only,
        /// scaled by the line quantity: C1 is 10 × 2 = 20, and P2, which has no BOM, adds nothing,
        /// so there are 2 rows and no alert.
        /// </summary>
        [Fact]
        public void Vasgppout_SaveOpensBomWithoutFlowAndAlertsWithFlow()
        {
            Assert.Equal("ok:CT1", SaveContract("CT1"));
            Assert.Equal(true, Val("select dook from asgppouth where ctno='CT1'"));
            Assert.Equal(2, Num("select count(*) from asgppoutibom where ctno='CT1'"));
            Assert.Equal(20, Num("select qty from asgppoutibom where ctno='CT1' and partno='C1'"));
            Assert.Equal(0, Num("select count(*) from asyalert where refno='CT1'"));
            // A second save opens no line twice.
            Assert.Equal("ok:CT1", SaveContract("CT1", "2"));
            Assert.Equal(2, Num("select count(*) from asgppoutibom where ctno='CT1'"));

            // A one-step manual flow with an empty condition makes the next contract wait: dook
            // stays false and exactly one CHK alert is raised for its number. The finally removes
            // the flow even when an assertion fails.
            db.Exec("insert asyflow(funcno,flowtype,sortno,dotype,flowcon) values('SG_CT_OP','m',1,'CHK','')");
            try
            {
                Assert.Equal("ok:CT2", SaveContract("CT2"));
                Assert.Equal(false, Val("select dook from asgppouth where ctno='CT2'"));
                Assert.Equal("CHK", Val("select dotype from asyalert where funcno='SG_CT_OP' and refno='CT2'"));
                Assert.Equal(1, Num("select count(*) from asyalert where refno='CT2'"));
            }
            finally { db.Exec("delete asyflow where funcno='SG_CT_OP'"); }
        }

        /// <summary>
        /// GetItem returns the head row with its lines nested as child rows in sortno order, each
        /// carrying the part description joined from abaseapart; the first line's seqno is kept to
        /// reach its BOM.
        /// </summary>
        [Fact]
        public void Vasgppout_ItemAndBomRoundTrip()
        {
            Assert.Equal("ok:CT3", SaveContract("CT3"));
            string item = Vasgppout.GetItem("CT3", db.DBStr);
            Assert.Equal("O'Neil", Rows(item, Top).Single().GetAttribute("remark"));
            XmlElement[] lines = Rows(item, "//z:row/z:row");
            Assert.Equal(new[] { "P1", "P2" }, lines.Select(l => l.GetAttribute("partno")));
            Assert.Equal("frame", lines[0].GetAttribute("partdesc"));
            string p1 = lines[0].GetAttribute("seqno");

            string bom = Vasgppout.GetBOM(Bare(p1), db.DBStr);
            Assert.Equal("P1", Rows(bom, Top).Single().GetAttribute("partno"));
            XmlElement[] b = Rows(bom, "//z:row/z:row");
            Assert.Equal(new[] { "C1", "C2" }, b.Select(r => r.GetAttribute("partno")));

            // Change C1, delete C2, add a row for P2.
            string[] c1 = { "editmode", "2", "seqno", b[0].GetAttribute("seqno"), "ctno", "CT3", "sortno", "1",
                "sqty", "3", "srate", "0.1", "qty", "30", "unit", "PCS", "oprice", "1.5", "remark", "" };
            // SaveBOM takes a head row naming the contract and the bare seqno of its line, then
            // one child row per change: editmode 2 rewrites C1 to qty 30, 3 deletes C2 by seqno
            // and 1 adds P2 at qty 10, leaving C1:30 and P2:10.
            Assert.Equal("ok", Vasgppout.SaveBOM(Doc(Row(new[] { "ctno", "CT3", "oseqno", Bare(p1) },
                Row(c1), Row(new[] { "editmode", "3", "seqno", b[1].GetAttribute("seqno") }),
                Row(new[] { "editmode", "1", "partno", "P2", "sortno", "3", "sqty", "1", "srate", "0", "qty", "10",
                    "unit", "PCS", "oprice", "7", "remark", "spare" }))), db.DBStr));
            b = Rows(Vasgppout.GetBOM(Bare(p1), db.DBStr), "//z:row/z:row");
            Assert.Equal(new[] { "C1:30", "P2:10" }, b.Select(r => r.GetAttribute("partno") + ":" + r.GetAttribute("qty")));
            // A row that fails leaves the whole save undone.
            Assert.Equal("40", Vasgppout.SaveBOM(Doc(Row(new[] { "ctno", "CT3", "oseqno", Bare(p1) },
                Row(new[] { "editmode", "3", "seqno", b[0].GetAttribute("seqno") }),
                Row(new[] { "editmode", "1", "partno", "C1", "sortno", "9", "sqty", "x", "srate", "0", "qty", "1", "oprice", "1" }))), db.DBStr));
            // The non-numeric sqty makes SaveBOM answer "40", and both rows are still there
            // because the delete sent before the failing insert is rolled back with it.
            Assert.Equal(2, Rows(Vasgppout.GetBOM(Bare(p1), db.DBStr), "//z:row/z:row").Length);

            // Deleting the contract line takes its BOM rows with it.
            Assert.Equal("ok:CT3", SaveContract("CT3", "2", Row(new[] { "editmode", "3", "seqno", p1 })));
            // Only P2's line remains, and no BOM rows are left, since P2 has no BOM of its own and
            // the P2 row added above belonged to P1's line.
            Assert.Equal(0, Num("select count(*) from asgppoutibom where ctno='CT3'"));
            Assert.Equal(1, Num("select count(*) from asgppouti where ctno='CT3'"));
        }

        /// <summary>
        /// TranToIn copies a contract into a purchase-in once: the first call answers "ok", sets
        /// tranok and creates a done head with the vendor and both lines, and the 26 total is
        /// copied into the contract's insum. A second call answers "no" and adds no lines, and an
        /// unknown contract gives an empty string.
        /// </summary>
        [Fact]
        public void Vasgppout_TranToInMakesThePurchaseInOnce()
        {
            Assert.Equal("ok:CT4", SaveContract("CT4"));
            Assert.Equal("ok", Vasgppout.TranToIn("CT4", db.DBStr));
            Assert.Equal(true, Val("select tranok from asgppouth where ctno='CT4'"));
            Assert.Equal(true, Val("select dook from asgpinh where ctno='CT4'"));
            Assert.Equal("V1", Val("select vendno from asgpinh where ctno='CT4'"));
            Assert.Equal(2, Num("select count(*) from asgpini where ctno='CT4'"));
            Assert.Equal(26, Num("select insum from asgppouth where ctno='CT4'"));
            Assert.Equal("no", Vasgppout.TranToIn("CT4", db.DBStr));
            Assert.Equal(2, Num("select count(*) from asgpini where ctno='CT4'"));
            Assert.Equal("", Vasgppout.TranToIn("NOSUCH", db.DBStr));

            Assert.Equal("ok:CT5", SaveContract("CT5"));
            // Saved for the quoted-number case below; its result is not asserted.
            SaveContract("O'CT5");
            // The doubled quotes store the condition vendno='V1', which this contract matches, so
            // the purchase-in waits: its head is not done, the alert's refby is SYSTEMTRAN, and
            // insum is not copied back, staying 0.
            db.Exec("insert asyflow(funcno,flowtype,sortno,dotype,flowcon) values('SG_CT_IP','m',1,'CHK','vendno=''V1''')");
            try
            {
                Assert.Equal("ok", Vasgppout.TranToIn("CT5", db.DBStr));
                Assert.Equal(false, Val("select dook from asgpinh where ctno='CT5'"));
                Assert.Equal("SYSTEMTRAN", Val("select refby from asyalert where funcno='SG_CT_IP' and refno='CT5'"));
                Assert.Equal(0, Num("select insum from asgppouth where ctno='CT5'"));
                // The flow's condition is checked on a contract number with a quote in it too.
                Assert.Equal("ok", Vasgppout.TranToIn("O'CT5", db.DBStr));
                // The quote is doubled to look up the contract number O'CT5 in SQL.
                Assert.Equal(false, Val("select dook from asgpinh where ctno='O''CT5'"));
            }
            finally { db.Exec("delete asyflow where funcno='SG_CT_IP'"); }
        }

        /// <summary>
        /// Reads a purchase-in: the single top row is its head, and its element children are the
        /// lines in document order, returned so that callers can edit them in place.
        /// </summary>
        private XmlElement[] InItem(string ctno, out XmlElement head)
        {
            head = Rows(Vasgpin.GetItem(ctno, db.DBStr), Top).Single();
            return head.ChildNodes.Cast<XmlElement>().ToArray();
        }

        /// <summary>
        /// Purchase-in changes are sent back as the edited head XML itself, with the lines nested
        /// inside, and only the head and the second line are marked editmode 2. Without a flow the
        /// save is done, the new insum 31 is copied to the contract, and the second line reads
        /// price 3 and sum 9 (3 × 3).
        /// </summary>
        [Fact]
        public void Vasgpin_SaveItemChangesPricesAndFlowConfirmCopiesInsum()
        {
            Assert.Equal("ok:CT6", SaveContract("CT6"));
            Assert.Equal("ok", Vasgppout.TranToIn("CT6", db.DBStr));
            XmlElement head;
            XmlElement[] lines = InItem("CT6", out head);
            Assert.Equal("26", head.GetAttribute("insum"));
            Assert.Equal(new[] { "P1:10", "P2:3" }, lines.Select(l => l.GetAttribute("partno") + ":" + l.GetAttribute("qty")));

            head.SetAttribute("editmode", "2");
            head.SetAttribute("insum", "31");
            lines[1].SetAttribute("editmode", "2");
            lines[1].SetAttribute("oprice", "3");
            lines[1].SetAttribute("osum", "9");
            Assert.Equal("ok:CT6", Vasgpin.SaveItem(Doc(head.OuterXml), db.DBStr));
            lines = InItem("CT6", out head);
            Assert.Equal("3:9", lines[1].GetAttribute("oprice") + ":" + lines[1].GetAttribute("osum"));
            Assert.Equal("True", head.GetAttribute("dook"));
            Assert.Equal(31, Num("select insum from asgppouth where ctno='CT6'"));

            // Under an SG_CT_IP flow the same kind of save stores insum 40 on the purchase-in but
            // leaves it not done, so the contract keeps 31 and a CHK alert is raised.
            db.Exec("insert asyflow(funcno,flowtype,sortno,dotype,flowcon) values('SG_CT_IP','m',1,'CHK','')");
            try
            {
                // head is the copy read back after the first save, so editmode has to be set
                // again.
                head.SetAttribute("editmode", "2");
                head.SetAttribute("insum", "40");
                Assert.Equal("ok:CT6", Vasgpin.SaveItem(Doc(head.OuterXml), db.DBStr));
                Assert.Equal(false, Val("select dook from asgpinh where ctno='CT6'"));
                Assert.Equal(40, Num("select insum from asgpinh where ctno='CT6'"));
                Assert.Equal(31, Num("select insum from asgppouth where ctno='CT6'"));
                Assert.Equal("CHK", Val("select dotype from asyalert where funcno='SG_CT_IP' and refno='CT6'"));
            }
            finally { db.Exec("delete asyflow where funcno='SG_CT_IP'"); }
        }

        /// <summary>
        /// A purchase-in delete (editmode 3 with only ctno) is refused with "50" while a transfer
        /// head or a return head names the contract, and the lines and the contract's insum are
        /// left as they were.
        /// </summary>
        [Fact]
        public void Vasgpin_DeleteRefusedWhileTransferOrReturnNamesContract()
        {
            Assert.Equal("ok:CT7", SaveContract("CT7"));
            Assert.Equal("ok", Vasgppout.TranToIn("CT7", db.DBStr));
            XmlDocument del = Doc(Row(new[] { "editmode", "3", "ctno", "CT7" }));
            db.Exec("insert asgtranh(tranno,ctno) values('TR1','CT7')");
            Assert.Equal("50", Vasgpin.SaveItem(del, db.DBStr));
            db.Exec("delete asgtranh where tranno='TR1';insert asgbackh(backno,ctno) values('BT1','CT7')");
            Assert.Equal("50", Vasgpin.SaveItem(del, db.DBStr));
            Assert.Equal(2, Num("select count(*) from asgpini where ctno='CT7'"));
            Assert.Equal(26, Num("select insum from asgppouth where ctno='CT7'"));

            db.Exec("delete asgbackh where backno='BT1'");
            // With neither left the delete succeeds: the head is gone, so Val finds no row and
            // returns null, the contract's tranok is cleared and its insum is reset to 0.
            Assert.Equal("ok:CT7", Vasgpin.SaveItem(del, db.DBStr));
            Assert.Null(Val("select ctno from asgpinh where ctno='CT7'"));
            Assert.Equal(false, Val("select tranok from asgppouth where ctno='CT7'"));
            Assert.Equal(0, Num("select insum from asgppouth where ctno='CT7'"));

            // Deleted, the contract can be transferred again; DelHead removes it once more.
            Assert.Equal("ok", Vasgppout.TranToIn("CT7", db.DBStr));
            Assert.Equal("ok", Vasgpin.DelHead("CT7", db.DBStr));
            Assert.Equal(0, Num("select count(*) from asgpini where ctno='CT7'"));
            Assert.Equal(false, Val("select tranok from asgppouth where ctno='CT7'"));
        }

        /// <summary>
        /// Builds a modification request head for contract ctno dated 2024-04-02; a new request
        /// sent with an empty smodreqno is numbered by the save, as in ok:MR240402 followed by its
        /// suffix.
        /// </summary>
        private string SaveRequest(string ctno, string editmode, string smodreqno, params string[] lines)
        {
            return Vasgppoutmodreq.SaveItem(Doc(Row(new[] { "editmode", editmode, "smodreqno", smodreqno, "ctno", ctno,
                "dodt", "2024-04-02", "doby", "u1", "remark", "more", "createby", "u1", "lasteditby", "u1" }, lines)), db.DBStr);
        }

        /// <summary>
        /// A request line aimed at contract line osortno, with sortno set to the same value; with
        /// editmode 1, an osortno that exists replaces that line and an unused one adds a line, as
        /// the two request tests show.
        /// </summary>
        private static string ReqLine(string editmode, string osortno, string partno, string qty, string seqno = "")
        {
            return Row(new[] { "editmode", editmode, "seqno", seqno, "sortno", osortno, "osortno", osortno,
                "partno", partno, "qty", qty, "unit", "PCS", "oprice", "2", "osum", "0", "taxrate", "0" });
        }

        /// <summary>
        /// Summarises the contract's current lines from GetppItem as space-separated
        /// sortno:partno:qty, such as "1:P1:10 2:P2:3" for a fresh contract.
        /// </summary>
        private string Lines(string ctno)
        {
            return string.Join(" ", Rows(Vasgppoutmodreq.GetppItem(ctno, db.DBStr), Top)
                .Select(r => r.GetAttribute("sortno") + ":" + r.GetAttribute("partno") + ":" + r.GetAttribute("qty")));
        }

        [Fact]
        public void Vasgppoutmodreq_AppliesArchivesAndTakesBack()
        {
            Assert.Equal("ok:CT8", SaveContract("CT8"));
            Assert.Equal("ok", Vasgppout.TranToIn("CT8", db.DBStr));
            string no = SaveRequest("CT8", "1", "", ReqLine("1", "1", "P1", "4"), ReqLine("1", "3", "P2", "7"));
            Assert.StartsWith("ok:MR240402", no);
            // Drops the "ok:" prefix to keep the bare request number.
            no = no.Substring(3);
            Assert.Equal(true, Val("select dook from asgppoutmodreqh where smodreqno='" + no + "'"));
            Assert.Equal("1:P1:4 2:P2:3 3:P2:7", Lines("CT8"));
            Assert.Equal(8, Num("select qty from asgppoutibom where ctno='CT8' and partno='C1'"));

            // The first application archived the contract as it stood before: the old head, lines
            // P1 × 10 and P2 × 3, the old purchase-in with insum 26 and two lines, and P1's old
            // BOM of C1 20 (10 × 2) and C2 5 (10 × 0.5).
            string old = Vasgppoutmodreq.GetloldoutItem("CT8", db.DBStr);
            Assert.Equal("V1", Rows(old, Top).Single().GetAttribute("vendno"));
            XmlElement[] ol = Rows(old, "//z:row/z:row");
            Assert.Equal(new[] { "P1:10", "P2:3" }, ol.Select(l => l.GetAttribute("partno") + ":" + l.GetAttribute("qty")));
            string oldin = Vasgppoutmodreq.GetloldinItem("CT8", db.DBStr);
            Assert.Equal("26", Rows(oldin, Top).Single().GetAttribute("insum"));
            Assert.Equal(2, Rows(oldin, "//z:row/z:row").Length);
            string oldbom = Vasgppoutmodreq.GetoldBOM(Bare(ol[0].GetAttribute("seqno")), db.DBStr);
            Assert.Equal("P1", Rows(oldbom, Top).Single().GetAttribute("partno"));
            Assert.Equal(new[] { "C1:20", "C2:5" }, Rows(oldbom, "//z:row/z:row").Select(r => r.GetAttribute("partno") + ":" + r.GetAttribute("qty")));

            // A change takes the request back and applies it again: the archive keeps the first contract.
            string l1 = Rows(Vasgppoutmodreq.GetItem(no, db.DBStr), "//z:row/z:row").First(r => r.GetAttribute("osortno") == "1").GetAttribute("seqno");
            Assert.Equal("ok:" + no, SaveRequest("CT8", "2", no, ReqLine("2", "1", "P1", "6", l1)));
            Assert.Equal("1:P1:6 2:P2:3 3:P2:7", Lines("CT8"));
            Assert.Equal(12, Num("select qty from asgppoutibom where ctno='CT8' and partno='C1'"));
            Assert.Equal("10", Rows(Vasgppoutmodreq.GetloldoutItem("CT8", db.DBStr), "//z:row/z:row")[0].GetAttribute("qty"));

            // Deleting the request puts the contract back as it was and drops the archive.
            Assert.Equal("ok:" + no, SaveRequest("CT8", "3", no));
            Assert.Equal("1:P1:10 2:P2:3", Lines("CT8"));
            Assert.Equal(20, Num("select qty from asgppoutibom where ctno='CT8' and partno='C1'"));
            Assert.Equal(2, Num("select count(*) from asgppoutibom where ctno='CT8'"));
            Assert.Empty(Rows(Vasgppoutmodreq.GetloldoutItem("CT8", db.DBStr), Top));
        }

        [Fact]
        public void Vasgppoutmodreq_WaitsForFlowAndDeloldoutHeadClearsArchive()
        {
            Assert.Equal("ok:CT9", SaveContract("CT9"));
            db.Exec("insert asyflow(funcno,flowtype,sortno,dotype,flowcon) values('SG_CT_MODREQ','m',1,'CHK','')");
            string no;
            try
            {
                // The waiting request stays in the database; the request saved after the flow is
                // removed is a separate one.
                no = SaveRequest("CT9", "1", "", ReqLine("1", "2", "P1", "5")).Substring(3);
                Assert.Equal(false, Val("select dook from asgppoutmodreqh where smodreqno='" + no + "'"));
                Assert.Equal("CHK", Val("select dotype from asyalert where funcno='SG_CT_MODREQ' and refno='" + no + "'"));
                Assert.Equal("1:P1:10 2:P2:3", Lines("CT9"));
                Assert.Empty(Rows(Vasgppoutmodreq.GetloldoutItem("CT9", db.DBStr), Top));
            }
            finally { db.Exec("delete asyflow where funcno='SG_CT_MODREQ'"); }

            no = SaveRequest("CT9", "1", "", ReqLine("1", "2", "P1", "5")).Substring(3);
            Assert.Equal("1:P1:10 2:P1:5", Lines("CT9"));
            Assert.Single(Rows(Vasgppoutmodreq.GetloldoutItem("CT9", db.DBStr), Top));
            Assert.Equal("ok", Vasgppoutmodreq.DeloldoutHead("CT9", db.DBStr));
            Assert.Empty(Rows(Vasgppoutmodreq.GetloldoutItem("CT9", db.DBStr), Top));
            Assert.Equal(0, Num("select count(*) from asgppoutibomstory where ctno='CT9'"));
            Assert.Equal("1:P1:10 2:P1:5", Lines("CT9"));
        }
    }
}
