/*
 * Drives the shipping, transfer, return, weighing-note and surplus carry-over procedures against
 * the class's fixture database, checking both the strings they return and the rows they leave. The
 * shipping order, transfer and return share one theory, in which KindOf supplies each type's
 * procedures, tables, flow funcno, number prefix and the sign with which it moves sendqty on the
 * line it names. Documents are built with Rowset's Doc and Row from key=value strings and are
 * numbered by the save as a prefix, the date as yymmdd and four digits. Flow and NoFlow add and
 * remove a one-step approval around the cases that must wait.
 */
using System;
using System.Linq;
using System.Xml;
using renrato.Components.SG;
using Xunit;
using static renrato.Tests.Rowset;

namespace renrato.Tests
{
    /// <summary>
    /// Shipping, transfer and return documents (Vasgout, Vasgtran, Vasgback), weighing notes (VasgoutFT,
    /// VasgtranFT) and the surplus carry-over (Vasgsurpluscarry), called as their pages call them.
    /// </summary>
    public class DocumentTests : IClassFixture<DbFixture>
    {
        private readonly DbFixture db;
        /// <summary>
        /// Num is Day written as yymmdd, the middle part of every number returned for a document
        /// dated Day, as in ok:PO240506 followed by four digits.
        /// </summary>
        private const string Day = "2024-05-06", Num = "240506";

        public DocumentTests(DbFixture db)
        {
            this.db = db;
            // Seeded once per fixture database: later test instances find P1 and skip the inserts.
            if (Convert.ToInt32(db.Scalar("select count(*) from abaseapart where seapartno='P1'")) == 0)
                db.Exec("insert abaunit(unitno,unitdesc) values('KG','kilogram');insert abaunit(unitno,unitdesc) values('PC','piece');" +
                    "insert abgcountry(countryno,countrydesc) values('CN','China');" +
                    "insert abaseapart(seapartno,seapartdesc,seaunit) values('P1','copper wire','KG');" +
                    "insert abaseapart(seapartno,seapartdesc,seaunit) values('P2','plastic shell','PC')");
        }

        /// <summary>
        /// Named Num1 because a method cannot share the name of the Num constant in the same class.
        /// </summary>
        private double Num1(string sql) { return Convert.ToDouble(db.Scalar(sql)); }
        /// <summary>
        /// sql is a table name with its where clause; "select count(*) from" is prefixed here.
        /// </summary>
        private int Count(string sql) { return Convert.ToInt32(db.Scalar("select count(*) from " + sql)); }
        /// <summary>
        /// A one-step manual flow (sortno 1, dotype CHK) with an empty condition; under it, the
        /// tests below expect each new document of that funcno to wait.
        /// </summary>
        private void Flow(string funcno) { db.Exec("insert asyflow(funcno,flowtype,sortno,dotype,flowcon) values('" + funcno + "','m',1,'CHK','')"); }
        private void NoFlow(string funcno) { db.Exec("delete asyflow where funcno='" + funcno + "'"); }

        /// <summary>What differs between the shipping order, the transfer and the return.</summary>
        private class Kind
        {
            /// <summary>
            /// The type's save and read procedures, each taking the connection string as its last
            /// argument.
            /// </summary>
            public Func<XmlDocument, string, string> Save;
            public Func<string, string, string> Get;
            /// <summary>
            /// Key is the number column, and Head and Lines are the type's tables. Target holds the
            /// sendqty the document moves: contract lines for shipping, purchase-in lines for
            /// transfer and return. Funcno is the flow that holds it, Prefix starts its numbers,
            /// and Party and Country are the head and line columns that differ by type.
            /// </summary>
            public string Key, Head, Lines, Target, Funcno, Prefix, Party, Country;
            /// <summary>
            /// +1 where the document adds to sendqty (shipping, transfer), -1 where it takes it
            /// back (return).
            /// </summary>
            public int Sign;
        }

        /// <summary>
        /// Any name other than "out" or "tran" gives the return.
        /// </summary>
        private static Kind KindOf(string name)
        {
            switch (name)
            {
                case "out": return new Kind { Save = Vasgout.SaveItem, Get = Vasgout.GetItem, Key = "outno", Head = "asgouth", Lines = "asgouti", Target = "asgppouti", Funcno = "SG_REF_PO", Prefix = "PO", Party = "custno", Country = "tocountry", Sign = 1 };
                case "tran": return new Kind { Save = Vasgtran.SaveItem, Get = Vasgtran.GetItem, Key = "tranno", Head = "asgtranh", Lines = "asgtrani", Target = "asgpini", Funcno = "SG_REF_TRAN", Prefix = "TR", Party = "vendno", Country = "ocountry", Sign = 1 };
                default: return new Kind { Save = Vasgback.SaveItem, Get = Vasgback.GetItem, Key = "backno", Head = "asgbackh", Lines = "asgbacki", Target = "asgpini", Funcno = "SG_REF_BT", Prefix = "BT", Party = "vendno", Country = "ocountry", Sign = -1 };
            }
        }

        /// <summary>
        /// A new document with one line of 30 on the contract's line 2 is numbered and done, and moves the
        /// line's sendqty (shipping and transfer add, return takes back); its delete undoes that. Under a
        /// flow it waits (dook=0, one alert) and leaves sendqty alone. A bad date gives 20.
        /// </summary>
        [Theory]
        [InlineData("out")]
        [InlineData("tran")]
        [InlineData("back")]
        public void DocumentMovesSendqtyOnlyWhenDone(string name)
        {
            Kind k = KindOf(name);
            string ct = "CT-" + name;
            db.Exec("insert " + k.Target + "(ctno,partno,sortno,qty,unit,sendqty) values('" + ct + "','P1',1,100,'KG',50);" +
                "insert " + k.Target + "(ctno,partno,sortno,qty,unit,sendqty) values('" + ct + "','P1',2,100,'KG',50)");
            // Saves a new document dated dodt with one line of 30, leaving the number key empty
            // for the save to assign.
            Func<string, string> save = dodt => k.Save(Doc(Row("editmode=1;" + k.Key + "=;dodt=" + dodt + ";duedt=" + Day + ";" + k.Party +
                "=C1;doby=u;createby=u;lasteditby=u;curcode=USD;excrate=1;carriage=0;keepprice=0;incidentprice=0;qty=30;tweight=0;netweight=0",
                Row("editmode=1;ctno=" + ct + ";partno=P1;sortno=1;qty=30;unit=KG;oprice=2;osum=60;taxrate=0;" + k.Country + "=CN;osortno=2"))), db.DBStr);
            Func<int, double> sendqty = s => Num1("select sendqty from " + k.Target + " where ctno='" + ct + "' and sortno=" + s);
            string where = " where " + k.Key + "=";

            string rt = save(Day);
            Assert.Matches("^ok:" + k.Prefix + Num + "\\d{4}$", rt);
            string no = rt.Substring(3);
            Assert.True((bool)db.Scalar("select dook from " + k.Head + where + "'" + no + "'"));
            Assert.Equal(ct, db.Scalar("select ctno from " + k.Head + where + "'" + no + "'"));
            Assert.Equal(50 + 30 * k.Sign, sendqty(2));
            Assert.Equal(50, sendqty(1));
            // GetItem returns the head and then its one line, which carries the part's
            // description.
            XmlElement[] rows = Rows(k.Get(no, db.DBStr));
            Assert.Equal(2, rows.Length);
            Assert.Equal("copper wire", rows[1].GetAttribute("partdesc"));

            // A delete with editmode 3 and only the key returns sendqty to 50 and leaves no head
            // or line rows.
            Assert.Equal("ok:" + no, k.Save(Doc(Row("editmode=3;" + k.Key + "=" + no)), db.DBStr));
            Assert.Equal(50, sendqty(2));
            Assert.Equal(0, Count(k.Head + where + "'" + no + "'") + Count(k.Lines + where + "'" + no + "'"));

            Flow(k.Funcno);
            try
            {
                // Under the flow the new document waits: it is not done, it has one alert whose
                // refcreateby is the createby value u, and sendqty stays 50.
                no = save(Day).Substring(3);
                Assert.False((bool)db.Scalar("select dook from " + k.Head + where + "'" + no + "'"));
                Assert.Equal(1, Count("asyalert where funcno='" + k.Funcno + "' and refno='" + no + "'"));
                Assert.Equal("u", db.Scalar("select refcreateby from asyalert where refno='" + no + "'"));
                Assert.Equal(50, sendqty(2));
            }
            finally { NoFlow(k.Funcno); }

            // An impossible date is refused with "20".
            Assert.Equal("20", save("2024-13-45"));
        }

        /// <summary>A weighing note of two lines is numbered, done without a flow and waiting under one,
        /// and reads back with the parts' descriptions and units.</summary>
        [Theory]
        [InlineData("out")]
        [InlineData("tran")]
        public void WeighingNoteSavesTwoLinesAndReadsThemBack(string name)
        {
            bool outft = name == "out";
            string head = outft ? "asgOutfth" : "asgtranfth";
            // The cast gives the conditional expression a delegate type, since two method groups
            // on their own have none.
            Func<XmlDocument, string, string> save = outft ? (Func<XmlDocument, string, string>)VasgoutFT.SaveItem : VasgtranFT.SaveItem;
            // A new note with lines P1 × 12.5 and P2 × 4; an out note names a customer, a tran
            // note a vendor.
            Func<string> saveNew = () => save(Doc(Row("editmode=1;ftno=;dodt=" + Day + ";" + (outft ? "custno" : "vendno") + "=C1;doby=u;remark=r;createby=u;lasteditby=u",
                Row("editmode=1;partno=P1;sortno=1;qty=12.5;oprice=3;remark=a") + Row("editmode=1;partno=P2;sortno=2;qty=4;oprice=1;remark=b"))), db.DBStr);

            string rt = saveNew();
            Assert.Matches("^ok:FT" + Num + "\\d{4}$", rt);
            string no = rt.Substring(3);
            Assert.True((bool)db.Scalar("select dook from " + head + " where ftno='" + no + "'"));
            // Three rows: the head with its ftno, then the two lines with the part's description,
            // the description of its unit (KG, PC) and qty as saved.
            XmlElement[] rows = Rows(outft ? VasgoutFT.GetItem(no, db.DBStr) : VasgtranFT.GetItem(no, db.DBStr));
            Assert.Equal(3, rows.Length);
            Assert.Equal(no, rows[0].GetAttribute("ftno"));
            Assert.Equal(new[] { "copper wire|kilogram|12.5", "plastic shell|piece|4" },
                rows.Skip(1).Select(r => r.GetAttribute("partdesc") + "|" + r.GetAttribute("unitdesc") + "|" + r.GetAttribute("qty")));

            // In this theory both kinds of note are held by the SG_REF_TRANFT flow.
            Flow("SG_REF_TRANFT");
            try
            {
                no = saveNew().Substring(3);
                Assert.False((bool)db.Scalar("select dook from " + head + " where ftno='" + no + "'"));
                Assert.Equal(1, Count("asyalert where funcno='SG_REF_TRANFT' and refno='" + no + "'"));
            }
            finally { NoFlow("SG_REF_TRANFT"); }

            // A new note without a date is numbered and dated today.
            no = save(Doc(Row("editmode=1;ftno=;dodt=;remark=it's;createby=u;lasteditby=u")), db.DBStr).Substring(3);
            // A blank dodt is stored as today's date with no time part, and the remark's
            // apostrophe reads back unchanged.
            Assert.Equal(DateTime.Today, db.Scalar("select dodt from " + head + " where ftno='" + no + "'"));
            Assert.Equal("it's", db.Scalar("select remark from " + head + " where ftno='" + no + "'"));
        }

        /// <summary>
        /// Saves a carry-over head dated Day; for editmode 3 no line is sent, otherwise one carried
        /// line of P1, qty 10 at 10 (osum 100), from contract ct, osortno 1.
        /// </summary>
        private string Carry(string ct, string scarryno = "", string editmode = "1")
        {
            return Vasgsurpluscarry.SaveItem(Doc(Row("editmode=" + editmode + ";scarryno=" + scarryno + ";dodt=" + Day + ";doby=u;remark=r;createby=u;lasteditby=u",
                editmode == "3" ? "" : Row("editmode=1;ctno=" + ct + ";partno=P1;sortno=1;qty=10;unit=KG;oprice=10;osum=100;taxrate=0;ocountry=CN;osortno=1"))), db.DBStr);
        }

        private string Junior(string scarryno, string oseqno, string ct)
        {
            return Vasgsurpluscarry.SaveJuniorItem(Doc(Row("scarryno=" + scarryno, Row("editmode=1;scarryno=" + scarryno + ";oseqno=" + oseqno + ";ctno=" + ct +
                ";partno=P1;sortno=1;qty=10;unit=KG;oprice=10;osum=100;taxrate=0;ocountry=CN;osortno=3;inqty=8"))), db.DBStr);
        }

        /// <summary>"insum of the head, qty and osum of line 1 (3 for CB)" of a contract's purchase-in,
        /// and the insum copied to the contract.</summary>
        private string Pin(string ct)
        {
            // CB's purchase-in line is sortno 3; the other contracts use sortno 1.
            int s = ct == "CB" ? 3 : 1;
            return Num1("select insum from asgpinh where ctno='" + ct + "'") + "/" + Num1("select qty from asgpini where ctno='" + ct + "' and sortno=" + s) + "/" +
                Num1("select osum from asgpini where ctno='" + ct + "' and sortno=" + s) + "/" + Num1("select insum from asgppouth where ctno='" + ct + "'");
        }

        /// <summary>
        /// A carry-over from contract CA with a lower line into CB, saved without a flow: the procedure
        /// takes the carried line (qty 10, osum 100) out of CA's purchase-in and puts it (inqty 8, osum 100)
        /// into CB's, and the contracts' insum follow; re-saving the lower lines does not count twice and
        /// deleting the carry-over gives it all back. A contract without purchase-in stops the save. Under
        /// a flow nothing moves.
        /// </summary>
        [Fact]
        public void SurplusCarryMovesPurchaseInBetweenContracts()
        {
            foreach (string ct in new[] { "CA", "CB", "CZ" })
                db.Exec("insert asgppouth(ctno,insum) values('" + ct + "',0)");
            db.Exec("insert asgpinh(ctno,insum) values('CA',1000);insert asgpinh(ctno,insum) values('CB',500);" +
                "insert asgpini(ctno,partno,sortno,qty,unit,oprice,osum) values('CA','P1',1,100,'KG',10,1000);" +
                "insert asgpini(ctno,partno,sortno,qty,unit,oprice,osum) values('CB','P1',3,50,'KG',10,500)");

            string rt = Carry("CA");
            Assert.Matches("^ok:SC" + Num + "\\d{4}$", rt);
            string no = rt.Substring(3);
            Assert.True((bool)db.Scalar("select dook from asgsurpluscarryh where scarryno='" + no + "'"));
            // Carrying 10 (osum 100) out of CA leaves insum 1000 − 100 = 900, qty 100 − 10 = 90
            // and osum 900, and the contract's insum follows to 900.
            Assert.Equal("900/90/900/900", Pin("CA"));
            XmlElement[] rows = Rows(Vasgsurpluscarry.GetItem(no, db.DBStr));
            Assert.Equal(2, rows.Length);
            Assert.Equal("CA", rows[0].GetAttribute("ctno"));
            Assert.Equal("copper wire|kilogram|China", rows[1].GetAttribute("partdesc") + "|" + rows[1].GetAttribute("unitdesc") + "|" + rows[1].GetAttribute("ocountrydesc"));
            string oseqno = rows[1].GetAttribute("seqno");

            // The lower-line save answers "ok:" with no number. CB gains inqty 8 and osum 100,
            // giving 500 + 100 = 600 and 50 + 8 = 58, while CA is not moved a second time.
            Assert.Equal("ok:", Junior(no, oseqno, "CB"));
            Assert.Equal("900/90/900/900", Pin("CA"));
            Assert.Equal("600/58/600/600", Pin("CB"));
            rows = Rows(Vasgsurpluscarry.GetJuniorItem(oseqno, db.DBStr));
            Assert.Equal(oseqno, rows[0].GetAttribute("seqno"));
            Assert.Equal("CB|8|copper wire", rows[1].GetAttribute("ctno") + "|" + rows[1].GetAttribute("inqty") + "|" + rows[1].GetAttribute("partdesc"));

            // Deleting the carried line takes its lower lines with it.
            Assert.Equal("ok:", Vasgsurpluscarry.SaveItem(Doc(Row("editmode=2;scarryno=" + no + ";dodt=" + Day + ";doby=u;remark=r;lasteditby=u",
                Row("editmode=3;seqno=" + oseqno + ";ctno=CA"))), db.DBStr).Substring(0, 3));
            // Only the "ok:" prefix of the answer above is checked; removing the carried line puts
            // CB back at 500/50/500/500 and drops its lower lines.
            Assert.Equal("500/50/500/500", Pin("CB"));
            Assert.Equal(0, Count("asgsurpluscarryii where scarryno='" + no + "'"));
            // Deleting the whole carry-over returns CA to 1000/100/1000/1000.
            Assert.Equal("ok:" + no, Carry("", no, "3"));
            Assert.Equal("1000/100/1000/1000", Pin("CA"));
            Assert.Equal("500/50/500/500", Pin("CB"));
            Assert.Equal(0, Count("asgsurpluscarryi where scarryno='" + no + "'") + Count("asgsurpluscarryii where scarryno='" + no + "'"));

            // CZ has no purchase-in, so the save stops with "10", and, as checked below, no head
            // is left naming CZ.
            Assert.Equal("10", Carry("CZ"));

            // A head without lines is saved and changed on its own.
            no = Vasgsurpluscarry.SaveItem(Doc(Row("editmode=1;scarryno=;dodt=" + Day + ";doby=u;remark=r;createby=u;lasteditby=u;ctno=CA")), db.DBStr).Substring(3);
            // A head-only document carries ctno on the head itself; the change rewrites the remark
            // to r2 and keeps CA.
            Assert.Equal("ok:" + no, Vasgsurpluscarry.SaveItem(Doc(Row("editmode=2;scarryno=" + no + ";dodt=" + Day + ";doby=u;remark=r2;lasteditby=u;ctno=CA")), db.DBStr));
            Assert.Equal("r2/CA", db.Scalar("select remark from asgsurpluscarryh where scarryno='" + no + "'") + "/" + db.Scalar("select ctno from asgsurpluscarryh where scarryno='" + no + "'"));
            Assert.Equal(0, Count("asgsurpluscarryh where ctno='CZ'"));

            Flow("SG_REF_CARRY");
            try
            {
                // Under SG_REF_CARRY the carry-over and its lower line are saved and the head
                // waits with one alert, while CA and CB keep their starting values.
                no = Carry("CA").Substring(3);
                Assert.False((bool)db.Scalar("select dook from asgsurpluscarryh where scarryno='" + no + "'"));
                Assert.Equal(1, Count("asyalert where funcno='SG_REF_CARRY' and refno='" + no + "'"));
                oseqno = Rows(Vasgsurpluscarry.GetItem(no, db.DBStr))[1].GetAttribute("seqno");
                Assert.Equal("ok:", Junior(no, oseqno, "CB"));
                Assert.Equal("1000/100/1000/1000", Pin("CA"));
                Assert.Equal("500/50/500/500", Pin("CB"));
            }
            finally { NoFlow("SG_REF_CARRY"); }
        }
    }
}
