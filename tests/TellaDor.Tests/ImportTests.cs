/*
 * Drives the import paths of CInputData against each test's fresh database and checks the rows
 * they leave: exb title blocks with parts lists, cxp process plans with their cards, XML product
 * trees, card templates made by AddCard and a product copied from cappman.mdb. The Exb and Cxp
 * constants are sectioned tag=value texts written in GB2312, and tests cut or replace text in them
 * to get bad or quoted variants. Ids are sixteen-digit numbers counting up from 1000000000000001
 * in each fresh database, so tests can assert them exactly.
 */
using System.Data;
using System.IO;
using Xunit;

namespace TellaDor.Tests
{
    public class ImportTests : DbTest
    {
        /// <summary>
        /// Title block A100 over a parts list of two rows, A100-1 and GB5782; each row ends with
        /// its own item-end marker, and the second has the non-numeric quantity 八.
        /// </summary>
        const string Exb = """
            [**开始标题栏内容**]
            代号=A100
            名称=减速器
            材料=HT200
            [**结束标题栏内容**]
            [**开始明细表内容**]
            代号=A100-1
            名称=箱体
            数量=1
            [**结束明细表子项内容**]
            代号=GB5782
            名称=螺栓
            规格=M8x30
            数量=八
            [**结束明细表子项内容**]
            [**结束明细表内容**]
            """;

        /// <summary>
        /// Process plan for part A100-1 of product A100: a process card with operations 10 and 20,
        /// and an operation card for operation 10 with one tool, T01. Sections nest, each closed by
        /// its own end marker.
        /// </summary>
        const string Cxp = """
            [**开始公共信息**]
            产品代号=A100
            产品名称=减速器
            零件代号=A100-1
            零件名称=箱体
            [**结束公共信息**]
            [**开始工艺规程信息**]
            工艺规程名称=机加工艺
            [**开始工艺卡片信息**]
            卡片模板名称=机加工过程卡
            卡片名称=过程卡
            [**开始工艺描述信息**]
            [**结束工艺描述信息**]
            [**开始工艺明细信息**]
            工序号=10
            工序名称=铣
            [**结束工序内容**]
            工序号=20
            工序名称=钻
            [**结束工序内容**]
            [**结束工艺明细信息**]
            [**开始工序卡片信息**]
            卡片模板名称=机加工序卡
            卡片名称=工序卡10
            [**开始工序卡片描述信息**]
            工序号=10
            [**结束工序卡片描述信息**]
            [**开始工序卡片明细信息**]
            [**结束工步内容**]
            [**结束工序卡片明细信息**]
            [**开始刀具信息**]
            编号=T01
            名称=立铣刀
            规格=D10
            [**结束刀具明细信息**]
            [**结束刀具信息**]
            [**结束工序卡片信息**]
            [**结束工艺卡片信息**]
            [**结束工艺规程信息**]
            """;

        /// <summary>
        /// A missing file gives 0 with gErrorCode 1 and is not created, which is why the host
        /// writes an empty file before connecting.
        /// </summary>
        [Fact]
        public void ConnectToDbOpensAnExistingFileOnly()
        {
            CInputData other = new CInputData();
            Assert.Equal(0, other.ConnectToDb("Provider=Microsoft.Jet.OLEDB.4.0; Data source= " + Path.Combine(this.Dir, "none.mdb")));
            Assert.Equal(1, other.gErrorCode);
            Assert.False(File.Exists(Path.Combine(this.Dir, "none.mdb")));
        }

        /// <summary>
        /// The title item and the parts list are stored under the same id, and the three ItemEnCode
        /// rows are A100 and its two parts.
        /// </summary>
        [Fact]
        public void ExbImportStoresTitleBlockAndPartsListAndReusesIds()
        {
            string file = this.Write("a100.exb.txt", Exb);
            Assert.Equal(1, this.Data.InitForExb());
            string id = this.Data.InputExbData(file, file, 1);

            Assert.Equal("1000000000000001", id);
            Assert.Equal(0, this.Data.gErrorCode);
            DataRow desc = this.Query("select * from ItemDesc").Rows[0];
            Assert.Equal(id, desc["PaperId"]);
            Assert.Equal("减速器", desc["Name"]);
            Assert.Equal("HT200", desc["Material"]);
            DataTable detl = this.Query("select * from ItemDetl where ItemId='" + id + "' order by ChildId");
            Assert.Equal(2, detl.Rows.Count);
            Assert.Equal("箱体", detl.Rows[0]["Name"]);
            Assert.Equal(1.0, detl.Rows[0]["Quantity"]);
            Assert.Equal(0.0, detl.Rows[1]["Quantity"]);   // 非数字的数量存为0
            Assert.Equal(1L, detl.Rows[1]["ItemSort"]);     // GB开头为标准件
            Assert.Equal(3, this.Count("ItemEnCode"));
            Assert.Equal(1, this.Count("ItemFile", "ItemId='" + id + "'"));

            // 再次导入: 编号不变, 不重复
            Assert.Equal(id, this.Data.InputExbData(file, file, 1));
            Assert.Equal(3, this.Count("ItemEnCode"));
            Assert.Equal(2, this.Count("ItemDetl"));
            Assert.Equal(1, this.Count("ItemDesc"));
        }

        [Fact]
        public void ExbValuesWithQuotesAndGroupedNumbersAreStored()
        {
            // Apostrophes in two names and the grouped quantity 1,000 test quoting and number
            // parsing; the quantity is stored as 1000.0.
            string file = this.Write("q.exb.txt", Exb.Replace("名称=减速器", "名称=O'Neil减速器").Replace("名称=箱体", "名称=O'Ring座").Replace("数量=1", "数量=1,000"));
            this.Data.InitForExb();

            string id = this.Data.InputExbData(file, file, 1);

            Assert.Equal("1000000000000001", id);
            Assert.Equal("O'Neil减速器", this.Query("select Name from ItemDesc").Rows[0]["Name"]);
            // The WHERE is literal SQL text, so the apostrophe is doubled here.
            Assert.Equal(1000.0, this.Query("select Quantity from ItemDetl where Name='O''Ring座'").Rows[0]["Quantity"]);
            Assert.Equal(2, this.Count("ItemDetl"));
        }

        [Fact]
        public void ExbWithAnEmptyFirstEncodeAttributeFindsItsItem()
        {
            // 标题栏的编码字段: 规格在代号之前, 输入中没有规格
            this.Exec("DELETE FROM FldMap WHERE DescName='标题栏' AND FldName='Code'");
            // Reinserting Code puts it after Spec, both with EnCode 2, so the first encode value
            // read for A100 is empty.
            this.Exec("UPDATE FldMap SET EnCode=2 WHERE DescName='标题栏' AND FldName='Spec'");
            this.Exec("INSERT INTO FldMap(TabName,FldName,MapName,RefName,Type,DescName,OrderNo,EnCode) VALUES('ItemDesc','Code','代号','代号',0,'标题栏',1,2)");
            string file = this.Write("a100.exb.txt", Exb);
            this.Data.InitForExb();

            Assert.Equal("1000000000000001", this.Data.InputExbData(file, file, 1));
            // The second import must find the item stored by the first despite that empty value,
            // returning the same id without error.
            Assert.Equal("1000000000000001", this.Data.InputExbData(file, file, 1));
            Assert.Equal(0, this.Data.gErrorCode);
        }

        /// <summary>
        /// The first import numbers A100 as ...01, A100-1 as ...02 and GB5782 as ...03. The second
        /// file's title is A100-1, so it reuses ...02, the parts-list row for it under A100 becomes
        /// ItemType 2, and its own child A100-1-1 gets ...04.
        /// </summary>
        [Fact]
        public void ExbOfAListedPartReusesItsIdAndMarksItAnAssembly()
        {
            this.Data.InitForExb();
            string file = this.Write("a100.exb.txt", Exb);
            this.Data.InputExbData(file, file, 1);
            string sub = this.Write("a100-1.exb.txt", """
                [**开始标题栏内容**]
                代号=A100-1
                [**结束标题栏内容**]
                [**开始明细表内容**]
                代号=A100-1-1
                名称=箱盖
                [**结束明细表子项内容**]
                [**结束明细表内容**]
                """);

            string id = this.Data.InputExbData(sub, sub, 1);

            Assert.Equal("1000000000000002", id);
            Assert.Equal(2L, this.Query("select ItemType from ItemDetl where ChildId='" + id + "'").Rows[0]["ItemType"]);
            Assert.Equal("1000000000000004", this.Query("select ChildId from ItemDetl where ItemId='" + id + "'").Rows[0]["ChildId"]);
        }

        [Fact]
        public void ExbPartsListBeforeTitleBlockIsError501()
        {
            // Starting at the parts list leaves no title block for the list to hang under: empty
            // result, gErrorCode 501 and no ItemDetl rows.
            string file = this.Write("bad.exb.txt", Exb.Substring(Exb.IndexOf("[**开始明细表内容**]")));
            this.Data.InitForExb();

            Assert.Equal("", this.Data.InputExbData(file, file, 1));
            Assert.Equal(501, this.Data.gErrorCode);
            Assert.Equal(0, this.Count("ItemDetl"));
        }

        /// <summary>
        /// Both card templates named in Cxp are absent from the fresh database. The checks follow
        /// the plan into ItemRegu, the process card into ItemCard and 101H, operation 10 into 102S
        /// and 102T, the tool into 刀具明细 and the operation card into CardRela.
        /// </summary>
        [Fact]
        public void CxpImportWithNewTemplatesStoresCardsAndReplacesThemOnReimport()
        {
            string file = this.Write("a100-1.cxp.txt", Cxp);
            Assert.Equal(1, this.Data.InitForCxp());
            string id = this.Data.InputCxpData(file, file, 2);

            DataRow regu = this.Query("select * from ItemRegu").Rows[0];
            Assert.Equal(id, regu["ItemId"]);
            Assert.Equal("箱体", regu["PartName"]);
            // The parent of the part's ItemDetl row leads to product code A100, so the cxp import
            // places A100-1 under A100.
            Assert.Equal("A100", this.Data.GetProdCode(this.Query("select ItemId from ItemDetl where ChildId='" + id + "'").Rows[0]["ItemId"].ToString()));
            string reguNo = regu["ReguNo"].ToString();
            Assert.Equal(1, this.Count("ItemCard", "ReguNo='" + reguNo + "' and CardName='过程卡'"));
            Assert.Equal(1, this.Count("101H", "ReguNo='" + reguNo + "'"));
            Assert.Equal(1, this.Count("102S", "SerialNo='10'"));
            Assert.Equal(1, this.Count("102T", "SerialNo='10'"));
            Assert.Equal(1, this.Count("刀具明细", "SerialNo='10' and Name='立铣刀'"));
            Assert.Equal(1, this.Count("CardRela", "SubCardName='工序卡10' and SerialNo='10'"));
            // TabShip links the operation-card table 102S to 101R, the table the process-card
            // operation rows go into.
            Assert.Equal(1, this.Count("TabShip", "Tab1='[102S]' and Tab2='[101R]'"));

            // 模板设计增加工艺明细字段后, 工艺明细行被存入; 再次导入时替换
            this.Exec("ALTER TABLE [101R] ADD OpName NVARCHAR(50)");
            this.Exec("INSERT INTO FldMap(TabName,FldName,MapName,Type,DescName) VALUES('101R','OpName','工序名称',0,'101R')");
            // Three imports in all, yet the counts below equal one import's rows: two operations
            // in 101R and one row each in 102S, 刀具明细 and ItemRegu.
            this.Data.InputCxpData(file, file, 2);
            Assert.Equal(id, this.Data.InputCxpData(file, file, 2));
            Assert.Equal(2, this.Count("101R", "ReguNo='" + reguNo + "'"));
            // SNo holds operation number 10 as 000010, zero-padded to six digits.
            Assert.Equal("000010", this.Query("select SNo from [101R] where OpName='铣'").Rows[0]["SNo"]);
            Assert.Equal(1, this.Count("102S"));
            Assert.Equal(1, this.Count("刀具明细"));
            Assert.Equal(1, this.Count("ItemRegu"));
            Assert.Equal(2, this.Count("CardDesc"));
        }

        [Fact]
        public void CxpValuesWithQuotesAreStored()
        {
            // Apostrophes in the part name, the operation card name and the tool name.
            string file = this.Write("q.cxp.txt", Cxp.Replace("零件名称=箱体", "零件名称=O'Ring座").Replace("卡片名称=工序卡10", "卡片名称=工序卡'10").Replace("名称=立铣刀", "名称=D'立铣刀"));
            this.Data.InitForCxp();

            string id = this.Data.InputCxpData(file, file, 2);

            Assert.NotEqual("", id);
            Assert.Equal("O'Ring座", this.Query("select PartName from ItemRegu where ItemId='" + id + "'").Rows[0]["PartName"]);
            Assert.Equal(1, this.Count("刀具明细", "Name='D''立铣刀'"));
            Assert.Equal(1, this.Count("CardRela", "SubCardName='工序卡''10'"));
        }

        [Fact]
        public void CxpWithoutPartCodeIsError602()
        {
            string exb = this.Write("a100.exb.txt", Exb);
            this.Data.InitForExb();
            Assert.NotEqual("", this.Data.InputExbData(exb, exb, 1));
            // The exb import puts A100 and A100-1 in the database first. The cxp is then cut to
            // its common info and plan header with the part code removed, giving gErrorCode 602,
            // an empty result and no ItemRegu row.
            string file = this.Write("bad.cxp.txt", Cxp.Substring(0, Cxp.IndexOf("[**开始工艺卡片信息**]")).Replace("零件代号=A100-1", "") + "[**结束工艺规程信息**]");
            this.Data.InitForCxp();

            Assert.Equal("", this.Data.InputCxpData(file, file, 2));
            Assert.Equal(602, this.Data.gErrorCode);
            Assert.Equal(0, this.Count("ItemRegu"));
        }

        /// <summary>
        /// AddCard runs with no Init call before it. The number in the table names counts cards,
        /// 101 then 102, and the kind picks the letters: kind 2 gives 101S and 101T, kind 1 gives
        /// 102H.
        /// </summary>
        [Fact]
        public void AddCardCreatesATemplateOnceRightAfterConnecting()
        {
            string id = this.Data.AddCard("检验卡", 2);

            Assert.Equal("1000000000000001", id);
            DataRow card = this.Query("select * from CardDesc").Rows[0];
            Assert.Equal("101S", card["DescTab"]);
            Assert.Equal("101T", card["DetlTab"]);
            Assert.Equal(1, this.Count("FldMap", "DescName='101S' and FldName='SerialNo'"));
            this.Exec("INSERT INTO [101T](ReguNo,SerialNo,RowNo) VALUES('1','10',1)");
            // Id in the new detail table is filled by the database, starting at 1.
            Assert.Equal(1L, this.Query("select Id from [101T]").Rows[0]["Id"]);

            // The same name again returns the existing id and adds no CardDesc row.
            Assert.Equal(id, this.Data.AddCard("检验卡", 2));
            Assert.Equal(1, this.Count("CardDesc"));
            Assert.Equal("1000000000000002", this.Data.AddCard("过程卡", 1));
            Assert.Equal("102H", this.Query("select DescTab from CardDesc where Name='过程卡'").Rows[0]["DescTab"]);
        }

        [Fact]
        public void XmlProductImportBuildsTheTree()
        {
            // Written with the default UTF-8, not GB2312 like the text inputs.
            string file = Path.Combine(this.Dir, "a100.xml");
            File.WriteAllText(file, """
                <PRODUCT>
                  <PARTLIST><代号>A100</代号><名称>减速器</名称><规格/><材料/><装配代号/></PARTLIST>
                  <PARTLIST><代号>A100-1</代号><名称>箱体</名称><规格/><材料>HT200</材料><装配代号>A100</装配代号></PARTLIST>
                  <PARTLIST><代号>A100-2</代号><名称>轴</名称><规格/><材料>45</材料><装配代号>A100</装配代号></PARTLIST>
                </PRODUCT>
                """);
            Assert.Equal(1, this.Data.InitForXMLProduct());

            Assert.Equal(1, this.Data.InputXMLProduct(file));
            // A second import leaves the same tree: one root row under ItemId '0' and its two
            // parts, three ItemDetl rows in all.
            Assert.Equal(1, this.Data.InputXMLProduct(file));

            // The parts hang under the product through their 装配代号 value A100; the product, whose
            // 装配代号 is empty, sits under '0'.
            string root = this.Query("select ChildId from ItemDetl where ItemId='0'").Rows[0]["ChildId"].ToString();
            Assert.Equal("减速器", this.Query("select Name from ItemEnCode where ItemId='" + root + "'").Rows[0]["Name"]);
            Assert.Equal(2, this.Count("ItemDetl", "ItemId='" + root + "'"));
            Assert.Equal(1, this.Count("ItemDetl", "ItemId='" + root + "' and Name='箱体' and Material='HT200'"));
            Assert.Equal(3, this.Count("ItemDetl"));
        }

        [Fact]
        public void XmlProductValuesWithQuotesAreStored()
        {
            string file = Path.Combine(this.Dir, "q.xml");
            File.WriteAllText(file, """
                <PRODUCT>
                  <PARTLIST><代号>A100</代号><名称>减速器</名称><规格/><材料/><装配代号/></PARTLIST>
                  <PARTLIST><代号>A100-1</代号><名称>O'Ring座</名称><规格/><材料/><装配代号>A100</装配代号></PARTLIST>
                </PRODUCT>
                """);
            this.Data.InitForXMLProduct();

            Assert.Equal(1, this.Data.InputXMLProduct(file));

            Assert.Equal(1, this.Count("ItemDetl", "Name='O''Ring座'"));
        }

        [Fact]
        public void CappManProductIsCopiedThenRenumbered()
        {
            this.MakeDb("cappman");
            // The three-part name attaches cappman.mdb from the test folder, made by MakeDb with
            // the same schema; its rows use P: ids.
            this.Exec("Insert into cappman.dbo.itemdetl(ItemId,ChildId,Code,Name,ItemType) VALUES('0','P:1','P1','泵',0)");
            this.Exec("Insert into cappman.dbo.itemdetl(ItemId,ChildId,Code,Name,ItemType) VALUES('P:1','P:1-1','P1-1','泵体',3)");
            this.Data.InitForExb();

            // The copy brings both rows over with their P: ids. UpdateCappManProd then gives them
            // new sixteen-digit ids starting at ...01, records P1 as the product code and leaves
            // no P: id.
            this.Data.InputCappManProd();
            Assert.Equal(2, this.Count("ItemDetl"));
            this.Data.UpdateCappManProd("0");

            Assert.Equal("P1", this.Data.gProdCode);
            string root = this.Query("select ChildId from ItemDetl where ItemId='0'").Rows[0]["ChildId"].ToString();
            Assert.Equal("1000000000000001", root);
            Assert.Equal("泵体", this.Query("select Name from ItemDetl where ItemId='" + root + "'").Rows[0]["Name"]);
            Assert.Equal(1, this.Count("ItemEnCode", "Code='P1-1' and ProdCode='P1'"));
            Assert.Equal(0, this.Count("ItemDetl", "ChildId like 'P:%' or ItemId like 'P:%'"));
        }
    }
}
