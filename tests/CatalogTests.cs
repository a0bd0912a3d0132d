/*
 * Tests the catalogue and component-type save and read calls against one DbFixture database that
 * all facts of the class share, so rows from earlier facts stay. Each fact writes its own
 * catalogue, chapter, goods and type codes, checks the status string a save returns ("ok:" or "ok"
 * plus the key, or "10"), and reads the rows back through the same calls. Checks over every goods
 * row (GetIItem with "") therefore assert only the numbering, never a count.
 */
using System.Linq;
using System.Xml;
using renrato.Components.SG;
using Xunit;
using static renrato.Tests.Rowset;

namespace renrato.Tests
{
    /// <summary>The catalogue (Vabgcatalog) and the component types (Vabgcomptype), as their pages call them.</summary>
    public class CatalogTests : IClassFixture<DbFixture>
    {
        private readonly DbFixture db;
        public CatalogTests(DbFixture db) { this.db = db; }

        /// <summary>
        /// Saves one goods row and requires "ok:"; the facts pass 1 to add, 2 to change and 3 to
        /// delete. The name is always "goods " plus the code, which the name bounds in
        /// SelectionKeepsToItsRanges rely on.
        /// </summary>
        private void Goods(string editmode, string code_t, string pk_seq = "")
        {
            Assert.Equal("ok:", Vabgcatalog.SaveIItem(Doc(Row("editmode=" + editmode + ";pk_seq=" + pk_seq + ";code_t=" + code_t + ";g_name=goods " + code_t + ";low_rate=0.5;createby=u;lasteditby=u")), db.DBStr));
        }

        [Fact]
        public void CatalogueWithChaptersRoundTripsAndChapterDeleteTakesItsGoods()
        {
            // The chapters ride as rows nested in the catalogue row, so one save writes both;
            // success answers "ok:" followed by the catalogue number.
            Assert.Equal("ok:HS01", Vabgcatalog.SaveItem(Doc(Row("editmode=1;catalogno=HS01;catalogshort=LA;catalogdesc=Live animals;createby=u;lasteditby=u",
                Row("editmode=1;code_t=0101;code_name=Horses;createby=u;lasteditby=u") + Row("editmode=1;code_t=0102;code_name=Bovine;createby=u;lasteditby=u"))), db.DBStr));
            XmlElement[] rows = Rows(Vabgcatalog.GetItem("HS01", db.DBStr));
            Assert.Equal("Live animals", rows[0].GetAttribute("catalogdesc"));
            // The chapter order is not asserted, so the codes are sorted before comparing.
            Assert.Equal(new[] { "0101", "0102" }, rows.Skip(1).Select(r => r.GetAttribute("code_t")).OrderBy(c => c));

            Goods("1", "010110");
            Goods("1", "010210");
            // One save edits the header and deletes chapter 0102; the checks after it show that
            // goods 010210 under that chapter went too, while 010110 under 0101 stayed.
            Assert.Equal("ok:HS01", Vabgcatalog.SaveItem(Doc(Row("editmode=2;catalogno=HS01;catalogshort=LA;catalogdesc=Animals;lasteditby=u",
                Row("editmode=3;code_t=0102"))), db.DBStr));
            rows = Rows(Vabgcatalog.GetItem("HS01", db.DBStr));
            Assert.Equal("Animals", rows[0].GetAttribute("catalogdesc"));
            Assert.Equal(new[] { "0101" }, rows.Skip(1).Select(r => r.GetAttribute("code_t")));
            Assert.Empty(Rows(Vabgcatalog.GetIItem("0102", db.DBStr)));
            Assert.Single(Rows(Vabgcatalog.GetIItem("0101", db.DBStr)));
        }

        [Fact]
        public void GoodsLinesAreRenumberedFromTwoOnEveryInsertAndDelete()
        {
            Goods("1", "030110");
            Goods("1", "030120");
            Goods("1", "030130");
            XmlElement[] rows = Rows(Vabgcatalog.GetIItem("0301", db.DBStr));
            Assert.Equal("0.5", rows[0].GetAttribute("low_rate"));
            // The smallest pk_seq of this chapter's three goods, which the delete below uses to
            // remove 030110.
            string first = rows.Min(r => int.Parse(r.GetAttribute("pk_seq"))).ToString();
            // Whatever other facts left in the shared database, the lowest goods number is 2.
            Assert.Equal("2", Rows(Vabgcatalog.GetIItem("", db.DBStr)).Select(r => r.GetAttribute("pk_seq")).OrderBy(p => int.Parse(p)).First());

            Goods("3", "030110", first);
            rows = Rows(Vabgcatalog.GetIItem("0301", db.DBStr));
            Assert.Equal(new[] { "030120", "030130" }, rows.Select(r => r.GetAttribute("code_t")).OrderBy(c => c));
            int[] all = Rows(Vabgcatalog.GetIItem("", db.DBStr)).Select(r => int.Parse(r.GetAttribute("pk_seq"))).OrderBy(p => p).ToArray();
            // After the delete the numbers run from 2 without gaps: with five goods in all they
            // must be 2, 3, 4, 5, 6.
            Assert.Equal(Enumerable.Range(2, all.Length), all);

            // A batch matches every row on the pk_seq the client read, not on numbers its own delete changed.
            rows = Rows(Vabgcatalog.GetIItem("0301", db.DBStr)).OrderBy(r => r.GetAttribute("code_t")).ToArray();
            // Sorted by code, rows[0] is 030120 and rows[1] is 030130; the delete of 030120
            // renumbers the goods, yet the edit with the old number of 030130 must still reach
            // 030130, leaving only "030130:changed".
            Assert.Equal("ok:", Vabgcatalog.SaveIItem(Doc(Row("editmode=3;pk_seq=" + rows[0].GetAttribute("pk_seq")) +
                Row("editmode=2;pk_seq=" + rows[1].GetAttribute("pk_seq") + ";code_t=030130;g_name=changed;createby=u;lasteditby=u")), db.DBStr));
            Assert.Equal(new[] { "030130:changed" }, Rows(Vabgcatalog.GetIItem("0301", db.DBStr)).Select(r => r.GetAttribute("code_t") + ":" + r.GetAttribute("g_name")));
        }

        [Fact]
        public void SelectionKeepsToItsRanges()
        {
            Vabgcatalog.SaveItem(Doc(Row("editmode=1;catalogno=HS05;catalogdesc=Animal products;createby=u;lasteditby=u",
                Row("editmode=1;code_t=0501;code_name=Hair;createby=u;lasteditby=u") + Row("editmode=1;code_t=0502;code_name=Bristles;createby=u;lasteditby=u"))), db.DBStr);
            Vabgcatalog.SaveItem(Doc(Row("editmode=1;catalogno=HS06;catalogdesc=Plants;createby=u;lasteditby=u")), db.DBStr);
            Goods("1", "050110");
            Goods("1", "050120");
            Goods("1", "050210");

            // Four from/to pairs in the order these calls use them: catalogue, chapter, goods
            // code, goods name; the rows carry the catalogno of their catalogue.
            XmlElement[] rows = Rows(Vabgcatalog.GetselItem("HS05", "HS06", "0501", "0501", "", "050110", "", "", db.DBStr));
            Assert.Equal(new[] { "050110" }, rows.Select(r => r.GetAttribute("code_t")));
            Assert.Equal("HS05", rows[0].GetAttribute("catalogno"));

            // Null bounds are accepted as well as empty strings; HS06 has no chapters, yet its
            // catalogue row still comes back once.
            rows = Rows(Vabgcatalog.GetselItem("HS06", "HS06", null, null, null, null, null, null, db.DBStr));
            Assert.Equal("HS06", rows.Single().GetAttribute("catalogno"));
            Assert.Equal(2, Rows(Vabgcatalog.GetselItem("", "", "", "", "", "", "goods 0501", "", db.DBStr)).Length);
            Assert.Equal(new[] { "050110" }, Rows(Vabgcatalog.GetselItem("", "", "", "", "", "", "goods 0501", "goods 050110", db.DBStr)).Select(r => r.GetAttribute("code_t")));
        }

        [Fact]
        public void FailedSaveReturns10AndLeavesNothingOfItsBatch()
        {
            // The same chapter code twice in one batch fails the save with "10", and neither the
            // catalogue nor the first chapter remains; the abgsession count is read straight from
            // the table to prove it.
            Assert.Equal("10", Vabgcatalog.SaveItem(Doc(Row("editmode=1;catalogno=HS09;catalogdesc=x;createby=u;lasteditby=u",
                Row("editmode=1;code_t=0901;code_name=a;createby=u;lasteditby=u") + Row("editmode=1;code_t=0901;code_name=b;createby=u;lasteditby=u"))), db.DBStr));
            Assert.Empty(Rows(Vabgcatalog.GetItem("HS09", db.DBStr)));
            Assert.Equal(0, db.Scalar("select count(*) from abgsession where code_t='0901'"));
        }

        [Fact]
        public void ComponentTypesAreAddedEditedAndDeleted()
        {
            Assert.Equal("okCT1", Vabgcomptype.SaveItem(Doc(Row("editmode=1;cotpno=CT1;cotpdesc=Frame;createby=u;lasteditby=u")), db.DBStr));
            Vabgcomptype.SaveItem(Doc(Row("editmode=1;cotpno=CT2;cotpdesc=Wheel;createby=u;lasteditby=u")), db.DBStr);
            // Adding a type number that already exists answers "10"; success answers "ok" plus the
            // number with no colon, unlike the catalogue's "ok:".
            Assert.Equal("10", Vabgcomptype.SaveItem(Doc(Row("editmode=1;cotpno=CT1;cotpdesc=again;createby=u;lasteditby=u")), db.DBStr));
            Assert.Equal("okCT1", Vabgcomptype.SaveItem(Doc(Row("editmode=2;cotpno=CT1;cotpdesc=Steel frame;lasteditby=v")), db.DBStr));
            Assert.Equal("Steel frame", Rows(Vabgcomptype.GetItem("CT1", db.DBStr)).Single().GetAttribute("cotpdesc"));
            Assert.Equal(2, Rows(Vabgcomptype.GetItem("", db.DBStr)).Length);
            Vabgcomptype.SaveItem(Doc(Row("editmode=3;cotpno=CT1")), db.DBStr);
            // After the delete of CT1, GetItem with null lists every type, as "" does above.
            Assert.Equal(new[] { "CT2" }, Rows(Vabgcomptype.GetItem(null, db.DBStr)).Select(r => r.GetAttribute("cotpno")));
        }
    }
}
