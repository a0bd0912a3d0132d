/*
 * Drives the master-data save and get methods with rowset XML posted as a page would, and checks
 * the answers. A save answers "ok" plus the key on success and "10" when refused; the BOM save
 * puts a colon after "ok". Catalogue, district and licence document share AddChangeDelete's
 * insert, update and delete cycle. Equipment and part tests add joined unit and country
 * descriptions, refusal of duplicates, and keys with apostrophes. The BOM test saves a head with
 * nested line rows, then changes or deletes lines by the seqno read back, on parts first saved
 * through Vasgpd.
 */
using System;
using System.Linq;
using System.Xml;
using renrato.Components.SG;
using Xunit;
using static renrato.Tests.Rowset;

namespace renrato.Tests
{
    /// <summary>Master data components (catalogue, district, licence document, equipment, part, BOM),
    /// called as their callers call them: rowset XML with editmode in, rowset XML out.</summary>
    public class MasterDataTests : IClassFixture<DbFixture>
    {
        /// <summary>
        /// A single fixture instance is shared by all tests of the class, so each test uses its own
        /// part numbers.
        /// </summary>
        private readonly DbFixture db;

        public MasterDataTests(DbFixture db)
        {
            this.db = db;
        }

        /// <summary>Add, change and delete one record, reading it back after each.</summary>
        private static void AddChangeDelete(Func<XmlDocument, string> save, Func<string, string> get,
            string key, string no, string field)
        {
            // The apostrophe in the value checks that the posted text is stored and read back
            // unchanged; Row escapes it only for XML.
            Assert.Equal("ok" + no, save(Doc(Row(new[] { "editmode", "1", key, no, field, "first O'Neil", "createby", "u1", "lasteditby", "u1" }))));
            // Top selects top-level rows only, so Single fails unless the get returns exactly the
            // one record.
            XmlElement r = Rows(get(no), Top).Single();
            Assert.Equal("first O'Neil", r.GetAttribute(field));
            Assert.Equal("u1", r.GetAttribute("createby"));

            // The update posts only the key, the field and lasteditby.
            Assert.Equal("ok" + no, save(Doc(Row(new[] { "editmode", "2", key, no, field, "second", "lasteditby", "u2" }))));
            r = Rows(get(no), Top).Single();
            Assert.Equal("second", r.GetAttribute(field));
            Assert.Equal("u2", r.GetAttribute("lasteditby"));

            // The delete posts only the key; Empty then proves that no top row is left.
            Assert.Equal("ok" + no, save(Doc(Row(new[] { "editmode", "3", key, no }))));
            Assert.Empty(Rows(get(no), Top));
        }

        [Fact]
        public void Verpcatalog_AddsChangesDeletes()
        {
            AddChangeDelete(d => Verpcatalog.SaveItem(d, db.DBStr), no => Verpcatalog.GetItem(no, db.DBStr),
                "catalogno", "HS07", "catalogdesc");
        }

        [Fact]
        public void Verpdistrict_AddsChangesDeletes()
        {
            AddChangeDelete(d => Verpdistrict.SaveItem(d, db.DBStr), no => Verpdistrict.GetItem(no, db.DBStr),
                "distno", "D01", "distdesc");
        }

        [Fact]
        public void Verplidocu_AddsChangesDeletes()
        {
            AddChangeDelete(d => Verplidocu.SaveItem(d, db.DBStr), no => Verplidocu.GetItem(no, db.DBStr),
                "lidocuno", "L01", "lidocudesc");
        }

        [Fact]
        public void Vasgequip_SavesReadsBackAndRefusesDuplicateEqno()
        {
            // The unit row lets GetItem return unitdesc "set" for unitno SET.
            db.Exec("insert abaunit(unitno,unitdesc) values('SET',N'set')");
            // netweight is posted empty, and the save still has to answer ok.
            string[] eq = { "eqid", "A1", "eqno", "EQ1", "eqdesc", "press", "price", "1200.5", "unitno", "SET",
                "currno", "USD", "netweight", "", "limitedyr", "5", "createby", "u1", "lasteditby", "u1" };
            Assert.Equal("okEQ1", Vasgequip.SaveItem(Doc(Row(new[] { "editmode", "1" }.Concat(eq).ToArray())), db.DBStr));
            XmlElement r = Rows(Vasgequip.GetItem("EQ1", db.DBStr), Top).Single();
            Assert.Equal("press", r.GetAttribute("eqdesc"));
            Assert.Equal("USD", r.GetAttribute("currno"));
            Assert.Equal("1200.5", r.GetAttribute("price"));
            Assert.Equal("set", r.GetAttribute("unitdesc"));

            // A second record with the same eqno is refused and leaves the first as it was.
            Assert.Equal("10", Vasgequip.SaveItem(Doc(Row(new[] { "editmode", "1", "eqno", "EQ1", "eqdesc", "other" })), db.DBStr));
            // The refused duplicate did not overwrite the first record's eqdesc.
            Assert.Equal("press", Rows(Vasgequip.GetItem("EQ1", db.DBStr), Top).Single().GetAttribute("eqdesc"));

            // The row read back, changed and posted again, saves (currno round trip).
            r.SetAttribute("editmode", "2");
            r.SetAttribute("currno", "EUR");
            Assert.Equal("okEQ1", Vasgequip.SaveItem(Doc(r.OuterXml), db.DBStr));
            Assert.Equal("EUR", Rows(Vasgequip.GetItem("EQ1", db.DBStr), Top).Single().GetAttribute("currno"));

            Assert.Equal("okEQ1", Vasgequip.SaveItem(Doc(Row(new[] { "editmode", "3", "eqno", "EQ1" })), db.DBStr));
            Assert.Empty(Rows(Vasgequip.GetItem("EQ1", db.DBStr), Top));
            // A key and text that both contain apostrophes go through insert and come back
            // unchanged.
            Assert.Equal("okEQ'2", Vasgequip.SaveItem(Doc(Row(new[] { "editmode", "1", "eqno", "EQ'2", "eqdesc", "O'Neil's press" })), db.DBStr));
            Assert.Equal("O'Neil's press", Rows(Vasgequip.GetItem("EQ'2", db.DBStr), Top).Single().GetAttribute("eqdesc"));
        }

        /// <summary>
        /// Name and value pairs for one sea part; the empty unit2rate, packunitrate and seatax are
        /// among the values the save must accept.
        /// </summary>
        private static string[] Part(string no, string desc)
        {
            return new[] { "seapartno", no, "g_type", "M", "seapartdesc", desc, "eseapartdesc", "steel " + no,
                "seaunit", "KG", "unit1", "PCS", "unit1rate", "0.5", "unit2rate", "", "packunitrate", "",
                "weight", "2", "seaprice", "3.25", "countryno", "TW", "seatax", "", "createby", "u1", "lasteditby", "u1" };
        }

        private void SavePart(string no, string desc)
        {
            // Asserts the answer is ok plus the part number, so a test fails here if its parts
            // could not be saved.
            Assert.Equal("ok" + no, Vasgpd.SaveItem(Doc(Row(new[] { "editmode", "1" }.Concat(Part(no, desc)).ToArray())), db.DBStr));
        }

        [Fact]
        public void Vasgpd_SavesSeaPartReadsBackAndRefusesDuplicate()
        {
            // The unit and country rows give GetItem the joined seaunitdesc and countrydesc.
            db.Exec("insert abaunit(unitno,unitdesc) values('KG',N'kilogram')");
            db.Exec("insert abgcountry(countryno,countrydesc) values('TW',N'Taiwan')");
            SavePart("SP-1", "plate");
            XmlElement r = Rows(Vasgpd.GetItem("SP-1", db.DBStr), Top).Single();
            Assert.Equal("plate", r.GetAttribute("seapartdesc"));
            Assert.Equal("0.5", r.GetAttribute("unit1rate"));
            Assert.Equal("3.25", r.GetAttribute("seaprice"));
            Assert.Equal("kilogram", r.GetAttribute("seaunitdesc"));
            Assert.Equal("Taiwan", r.GetAttribute("countrydesc"));

            // A second insert of SP-1 is refused with "10" and leaves "plate" in place.
            Assert.Equal("10", Vasgpd.SaveItem(Doc(Row(new[] { "editmode", "1" }.Concat(Part("SP-1", "copy")).ToArray())), db.DBStr));
            Assert.Equal("plate", Rows(Vasgpd.GetItem("SP-1", db.DBStr), Top).Single().GetAttribute("seapartdesc"));

            // Update: the rates go as string parameters into float columns.
            r.SetAttribute("editmode", "2");
            r.SetAttribute("seapartdesc", "thick plate");
            r.SetAttribute("unit1rate", "2.5");
            Assert.Equal("okSP-1", Vasgpd.SaveItem(Doc(r.OuterXml), db.DBStr));
            r = Rows(Vasgpd.GetItem("SP-1", db.DBStr), Top).Single();
            Assert.Equal("thick plate", r.GetAttribute("seapartdesc"));
            Assert.Equal("2.5", r.GetAttribute("unit1rate"));

            Assert.Equal("okSP-1", Vasgpd.SaveItem(Doc(Row(new[] { "editmode", "3", "seapartno", "SP-1" })), db.DBStr));
            Assert.Empty(Rows(Vasgpd.GetItem("SP-1", db.DBStr), Top));
            SavePart("SP'2", "O'Neil's plate");
            Assert.Equal("O'Neil's plate", Rows(Vasgpd.GetItem("SP'2", db.DBStr), Top).Single().GetAttribute("seapartdesc"));
        }

        /// <summary>
        /// Builds one BOM line: seqno is empty for new lines and holds the read-back seqno for
        /// changes and deletes, and each line's own editmode decides what happens to it.
        /// </summary>
        private static string Line(string mode, string sortno, string cpartno, string qty, string seqno = "")
        {
            return Row(new[] { "editmode", mode, "seqno", seqno, "compid", "C", "sortno", sortno, "cpartno", cpartno,
                "sqty", qty, "srate", "0.1", "qty", qty, "unit", "KG", "oprice", "4", "remark", "line " + sortno });
        }

        [Fact]
        public void Vasgbomxml_SavesBomWithLinesReadsBackAndRefusesEmptyPartno()
        {
            SavePart("BM-P", "frame");
            SavePart("BM-C1", "tube");
            SavePart("BM-C2", "bolt");

            // The lines are posted in sortno order 2 then 1, so the read-back order comes from the
            // saved sortno.
            string head = Row(new[] { "editmode", "1", "partno", "BM-P", "remark", "r", "totprice", "12.5", "createby", "u1", "lasteditby", "u1" },
                Line("1", "2", "BM-C2", "3"), Line("1", "1", "BM-C1", "1.5"));
            Assert.Equal("ok:BM-P", Vasgbomxml.SaveasgXML(Doc(head), db.DBStr));

            string xml = Vasgbomxml.GetasgitemXML("BM-P", db.DBStr);
            XmlElement h = Rows(xml, Top).Single();
            Assert.Equal("frame", h.GetAttribute("partdesc"));
            Assert.Equal("12.5", h.GetAttribute("totprice"));
            // Line rows come back nested inside the head row.
            XmlElement[] lines = Rows(xml, "//z:row/z:row");
            // Lines come back by sortno, BM-C1 before BM-C2, each with its part's description.
            Assert.Equal(new[] { "BM-C1", "BM-C2" }, lines.Select(l => l.GetAttribute("cpartno")));
            Assert.Equal(new[] { "tube", "bolt" }, lines.Select(l => l.GetAttribute("partdesc")));
            Assert.Equal("1.5", lines[0].GetAttribute("qty"));

            // Change the head and one line, delete the other, by the seqno read back.
            head = Row(new[] { "editmode", "2", "partno", "BM-P", "remark", "r2", "totprice", "7", "lasteditby", "u2" },
                Line("2", "1", "BM-C1", "6", lines[0].GetAttribute("seqno")), Line("3", "2", "BM-C2", "3", lines[1].GetAttribute("seqno")));
            // Line editmode 2 sets BM-C1's qty to 6, and line editmode 3 removes BM-C2; the head's
            // totprice becomes 7.
            Assert.Equal("ok:BM-P", Vasgbomxml.SaveasgXML(Doc(head), db.DBStr));
            xml = Vasgbomxml.GetasgitemXML("BM-P", db.DBStr);
            Assert.Equal("7", Rows(xml, Top).Single().GetAttribute("totprice"));
            Assert.Equal("6", Rows(xml, "//z:row/z:row").Single().GetAttribute("qty"));

            // An empty partno is refused, and nothing of it is saved.
            head = Row(new[] { "editmode", "1", "partno", "", "totprice", "1" }, Line("1", "1", "BM-C1", "1"));
            Assert.Equal("10", Vasgbomxml.SaveasgXML(Doc(head), db.DBStr));
            // asgbomi is counted directly, so the check also covers the line being left out.
            Assert.Equal(0, db.Scalar("select count(*) from asgbomi where partno=''"));

            // Deleting the head deletes its lines.
            Assert.Equal("ok:BM-P", Vasgbomxml.SaveasgXML(Doc(Row(new[] { "editmode", "3", "partno", "BM-P" })), db.DBStr));
            Assert.Empty(Rows(Vasgbomxml.GetasgitemXML("BM-P", db.DBStr), Top));
            // The line table is counted directly, since the get has nothing to return once the
            // head is gone.
            Assert.Equal(0, db.Scalar("select count(*) from asgbomi where partno='BM-P'"));
        }

        [Fact]
        public void GetpartnoXML_FindsPartsByPrefix()
        {
            SavePart("PX-10", "nut");
            SavePart("PX-11", "washer");
            SavePart("QPX-1", "other");
            // QPX-1 contains PX- but does not start with it, so only PX-10 and PX-11 match.
            XmlElement[] found = Rows(Vasgbomxml.GetpartnoXML("PX-", db.DBStr), Top);
            Assert.Equal(new[] { "PX-10", "PX-11" }, found.Select(r => r.GetAttribute("seapartno")).OrderBy(s => s));
            Assert.Equal("washer", found.Single(r => r.GetAttribute("seapartno") == "PX-11").GetAttribute("seapartdesc"));
        }
    }
}
