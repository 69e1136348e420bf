/*
 * Checks the maintenance calls of CInputData on each test's fresh database by seeding rows with
 * plain SQL, calling once and counting what is left. Every call but GetProdCode returns 1 on
 * success; ClearDatabase returns 0 and keeps the data when one of its deletes fails.
 */
using Xunit;

namespace TellaDor.Tests
{
    public class MaintenanceTests : DbTest
    {
        [Fact]
        public void UpdateItemTypeMarksListedAssemblies()
        {
            // Tree 0 → A → B and C, and B → D, all with ItemType 3. A and B have children, so
            // their two rows become 2 while C and D do not.
            this.Exec("INSERT INTO ItemDetl(ItemId,ChildId,ItemType) VALUES('0','A',3),('A','B',3),('A','C',3),('B','D',3)");

            Assert.Equal(1, this.Data.UpdateItemType());

            Assert.Equal(2, this.Count("ItemDetl", "ItemType=2"));
            Assert.Equal(1, this.Count("ItemDetl", "ItemType=2 and ChildId='B'"));
        }

        [Fact]
        public void ClearNewFlagClearsItemsAndFiles()
        {
            this.Exec("INSERT INTO ItemDetl(ItemId,ChildId) VALUES('0','A')");
            this.Exec("INSERT INTO ItemDesc(PaperId) VALUES('A')");
            this.Exec("INSERT INTO ItemFile(ItemId) VALUES('A')");

            Assert.Equal(1, this.Data.ClearNewFlag());

            Assert.Equal(0, this.Count("ItemDetl", "NewFlag<>0") + this.Count("ItemDesc", "NewFlag<>0") + this.Count("ItemFile", "NewFlag<>0"));
        }

        [Fact]
        public void GetProdCodeReadsTheTopItem()
        {
            this.Exec("INSERT INTO ItemDetl(ItemId,ChildId,Code) VALUES('0','A','A100'),('A','B','A100-1')");

            // A sits under '0', so its own code is returned; B sits under A and gives an empty
            // string.
            Assert.Equal("A100", this.Data.GetProdCode("A"));
            Assert.Equal("", this.Data.GetProdCode("B"));
        }

        [Fact]
        public void DataMarkIsInsertedAndDeleted()
        {
            // The mark is one ItemDetl row, ItemId '1' with PFlag 1 and NewFlag 0; deleting it
            // leaves the table empty.
            Assert.Equal(1, this.Data.InsertDataMark());
            Assert.Equal(1, this.Count("ItemDetl", "ItemId='1' and PFlag=1 and NewFlag=0"));

            Assert.Equal(1, this.Data.DeleteDataMark());
            Assert.Equal(0, this.Count("ItemDetl"));
        }

        [Fact]
        public void ClearDatabaseEmptiesDataCardAndReportTables()
        {
            this.Data.AddCard("工序卡", 2);
            this.Exec("INSERT INTO [101S](ReguNo,SerialNo) VALUES('1','10')");
            this.Exec("INSERT INTO ItemDesc(PaperId) VALUES('A')");
            this.Exec("INSERT INTO 刀具明细(ReguNo) VALUES('1')");
            this.Exec("CREATE TABLE R1D(X INT); CREATE TABLE R1T(X INT); CREATE TABLE R2D(X INT); CREATE TABLE R2T(X INT)");
            this.Exec("INSERT INTO R1T VALUES(1); INSERT INTO R2T VALUES(1)");
            // Only report R1, whose RptId has the sixteen-digit form, has its detail table
            // emptied; R2T keeps its row, and CardDesc keeps the template AddCard made.
            this.Exec("INSERT INTO RptDesc(RptId,DescTab,DetlTab) VALUES('1000000000000001','R1D','R1T'),('1','R2D','R2T')");

            Assert.Equal(1, this.Data.ClearDatabase());

            Assert.Equal(0, this.Count("101S") + this.Count("ItemDesc") + this.Count("刀具明细") + this.Count("R1T"));
            Assert.Equal(1, this.Count("R2T"));
            Assert.Equal(1, this.Count("CardDesc"));
        }

        [Fact]
        public void ClearDatabaseRollsBackWhenATableIsMissing()
        {
            this.Exec("INSERT INTO ItemDesc(PaperId) VALUES('A')");
            // With 工装明细 gone, one delete fails; the result is 0 and the ItemDesc row is still
            // there, so the whole clear is rolled back.
            this.Exec("DROP TABLE 工装明细");

            Assert.Equal(0, this.Data.ClearDatabase());

            Assert.Equal(1, this.Count("ItemDesc"));
        }
    }
}
