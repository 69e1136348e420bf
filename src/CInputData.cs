/*
 * Imports engineering data into an OLE DB database from GB2312 text exports, and from XML part
 * lists. The text files are split into sections by bracketed marker lines, and fields are given as
 * name=value lines. Field names are turned into table columns through FldMap-driven CDHash maps.
 * Each part, process plan and card is given a stable id: the code looks for a matching row in an
 * encode table and, if none matches, inserts a new row with MAX+1. One StreamReader and one
 * OleDbCommand are shared by all the nested section parsers, and ids pass between them through the
 * g* fields. The expected order is ConnectToDb, then InitForExb, InitForCxp or InitForXMLProduct,
 * then the matching Input method. Failures are caught and reported through return values and
 * gErrorCode rather than thrown.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Data;
using System.Data.OleDb;
using System.IO;

namespace TellaDor
{
    /// <summary>
    /// AutoDual exposes the public members to COM clients through a dual interface, so the public
    /// g* fields below can be set and read directly by such clients.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class CInputData 
    {
        /// <summary>
        /// A static default Jet connection string whose data source is a relative file name.
        /// ConnectToDb takes its connection string as an argument and does not read this field.
        /// </summary>
        public static string gConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0; Data source= Caxasum.mdb";

        /// <summary>
        /// Connection created and opened by ConnectToDb. Every database method in the class goes
        /// through it, so it must be open before any Init or Input call.
        /// </summary>
        public OleDbConnection Cn;

		//添加值
		private OleDbCommand cmd;
        //添加变量
        public string gProdCode = "";
        /// <summary>
        /// Value stored in the ItemDocId columns. InputExbData turns an empty value into "#".
        /// GenCxpReguNo matches on FileName when this is empty and on ItemDocId otherwise.
        /// </summary>
        public string gDocItemId = "";
        /// <summary>
        /// Id of the last imported item. It is the EXB header id after InputExbData, and the
        /// PaperId assigned by InputCommonDesc after InputCxpData, which returns it.
        /// </summary>
        public string gPaperId = "";
        /// <summary>
        /// Selects how InputCommonDesc assigns a CXP PaperId. 0 keys it on product code, part code
        /// and name, and falls back to gProdCode when the file has no ProdCode. Any other value
        /// keys it on the part code alone, with "#" as the product.
        /// </summary>
        public int gCappDataAndPartRela = 0;
        /// <summary>
        /// When 1, InputCommonDesc also writes the product-to-part rows into ItemDetl through
        /// AddPartToDb.
        /// </summary>
        public int gGenProductTree = 1;
        /// <summary>
        /// When 1, an EXB header's Code becomes gProdCode, and the header is added as a root row
        /// (ItemId "0") in ItemDetl.
        /// </summary>
        public int gProdAssembPaper = 0;
        /// <summary>
        /// When 1, GenCxpPaperId skips the database and builds the id as ProdCode:PartCode:1.
        /// </summary>
        public int gEnCode = 0;
        /// <summary>
        /// 1 deletes all ItemDetl rows under an EXB header before its details are read. Any other
        /// value deletes only the rows with PFlag=1.
        /// </summary>
        public int gClearDetl = 1;
        /// <summary>
        /// Reset to 0 at the start of each EXB import, and set to 1 once InputDetlData inserts a
        /// detail row.
        /// </summary>
        public int gInputDetl = 0;
        /// <summary>
        /// Version suffix appended by GenSydatoCappManEnCode.
        /// </summary>
        public int gVersion = 1;
        /// <summary>
        /// Last error code. 1 means the connection failed, 11/12 an Init failed, 101/102 EXB
        /// header/detail parsing failed, 501/502 an EXB id could not be made, 601/602 a CXP plan or
        /// part id is missing, 1001/1008 CXP parsing failed. InputExbData and InputCxpData reset it
        /// to 0.
        /// </summary>
        public int gErrorCode = 0;
        /// <summary>
        /// Incremented in a finally block, so it counts every EXB or CXP import attempt, including
        /// failed ones.
        /// </summary>
        public int gFileCount = 0;

        /// <summary>
        /// Detail field names marked EnCode=2 in FldMap. They become the match conditions for
        /// detail items in GenSydatoSumEnCode.
        /// </summary>
        private System.Collections.ArrayList DetlEnCodeAttrib = new System.Collections.ArrayList();
        /// <summary>
        /// Header field names marked EnCode=2 in FldMap, used the same way for header items. Each
        /// load appends, so calling InitForExb again repeats entries in the lookup query.
        /// </summary>
        private System.Collections.ArrayList HeaderEnCodeAttrib = new System.Collections.ArrayList();

        //读取txt
        private StreamReader txtReader;

        //读取标题栏等
        private CDHash Header;
        /// <summary>
        /// Field map for one EXB detail item. InputExbDetlTab resets it after each item.
        /// InitForXMLProduct replaces it with the XML column map.
        /// </summary>
        private CDHash DetlTab;
        /// <summary>
        /// Field map for the CXP common-information section. InputCommonDesc reads ProdCode,
        /// ProdName, PartCode and PartName from it.
        /// </summary>
        private CDHash CommonInfo;

        /// <summary>
        /// Row counter for EXB details. It starts at 1 in InputExbDetlTab and rises by one per
        /// inserted item, so a value above 1 means at least one child was stored.
        /// </summary>
        private int gNh = 0;
        /// <summary>
        /// Written to ItemDetl.ItemSort. GenSydatoSumEnCode sets it to 1 when the code starts with
        /// "GB" (in either case) and to 0 otherwise; the XML import uses -1.
        /// </summary>
        private int gItemSort = 0;
        /// <summary>
        /// Id of the current EXB header, set when the header section ends. The detail section
        /// refuses to run (error 501) while it is empty.
        /// </summary>
        private string gItemId="";
        /// <summary>
        /// Set to 1 by InputCxpRouteInfo once an operation with a SerialNo is read. It makes the
        /// sub-card inserts record SerialNo joins through AddCardConnect. Only InputCxpRouteInfo
        /// clears it.
        /// </summary>
        private int gExistSerial = 0;
        /// <summary>
        /// Passed to AddDataFile with the full path and bare file name of the file being imported.
        /// </summary>
        private int gFileType = 0;
        /// <summary>
        /// Full path of the imported file. gFileName (the next field) is the part after the last
        /// backslash.
        /// </summary>
        private string gFullPathFileName = "";
        private string gFileName = "";

        /// <summary>
        /// State of the CXP process plan being read. gReguId is the plan-type id keyed by name, and
        /// gReguNo is the id of this plan instance. Every card handler requires gReguNo, and the
        /// card fields hold the current process card.
        /// </summary>
        private string gReguName = "";
        private string gReguId = "";
        private string gCardId = "";
        private string gCardName = "";
        private string gReguNo = "";
        private string gSerialNo = "";
        
        /// <summary>
        /// Desc/detail table names of the card being read, set by AddCard. InputCxpSubCard clears
        /// them, so the values seen by a parser depend on which template line came last.
        /// </summary>
        private string gTableDesc = "";
        private string gTableDetl = "";
        /// <summary>
        /// Detail table of the current process card, kept so that sub-card and tool rows can be
        /// joined to it by SerialNo.
        /// </summary>
        private string gTabP = "";
        /// <summary>
        /// PARTLIST column holding the parent assembly code, taken from the AssemblyCode column of
        /// the XML config.
        /// </summary>
        private string gAssemblyCodeMap = "";

		//*************************************************************
		//应用EXB文件函数
		public CInputData()
		{
            //注册GB2312等代码页编码
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		}
        /// <summary>
        /// Loads the header and detail field maps and their encode attribute lists for EXB import.
        /// Returns 1 or 0 and sets error 11 on failure.
        /// </summary>
        public int InitForExb()
        {
            try
            {
                Header = this.GetInputInfo("标题栏");
                DetlTab = this.GetInputInfo("明细表");
                // GetInputInfo returns null only when the query throws. An empty FldMap still
                // yields an empty map, which passes this check.
                if (Header == null || DetlTab == null)
                {
                    gErrorCode = 11;
                    return 0;
                }
                // The return values of these loads are not checked. A failed load leaves the list
                // as it was, and InitForExb still returns 1.
                this.GetHeaderEnCodeAttrib();
                this.GetDetlEnCodeAttrib();
                return 1;
            }
            catch
            {
                gErrorCode = 11;
                return 0;
            }
        }
        /// <summary>
        /// Loads the common-information map needed by InputCommonDesc. Returns 1, or 0 with error
        /// 12.
        /// </summary>
        public int InitForCxp()
        {
            try
            {
                CommonInfo = this.GetInputInfo("公共信息");
                if (CommonInfo == null)
                {
                    gErrorCode = 12;
                    return 0;
                }
                return 1;
            }
            catch
            {
                gErrorCode = 12;
                return 0;
            }
        }
 
 		//连接数据库
		public int ConnectToDb(string ConnectionString)
		{
           
            // Each call replaces Cn with a new connection; the previous one is not closed here.
            Cn = new OleDbConnection();
			Cn.ConnectionString = ConnectionString;
            try
            {
                Cn.Open();
                // The shared command is bound to the new connection. The Input methods later
                // replace it with a fresh command from Cn.
                this.cmd = Cn.CreateCommand();
                return 1;
            }
            catch
            {
                 gErrorCode = 1;
                return 0;
            }
		}

		//断开连接
		public void DisConnect()
		{
			// Requires that ConnectToDb has created Cn.
			Cn.Close();
		}
        //导入CAPPMAN的数据
        public void InputCappManProd()
        {
            // Appends every row of cappman.dbo.itemdetl to ItemDetl. There is no try/catch, so
            // database errors reach the caller.
            OleDbCommand cmd = this.Cn.CreateCommand();
            cmd.CommandText = "Insert into ItemDetl select * from cappman.dbo.itemdetl";
            cmd.ExecuteNonQuery();
      
        }
         //修改CAPPMAN的数据
        public void UpdateCappManProd(string ProdId)
        {
            // Walks an ItemDetl tree from ProdId downward and re-keys each child. The child's
            // Name/Code/Spec/Material are loaded into DetlTab, a new id is taken from
            // GenSydatoSumEnCode(1), and both ChildId and ItemId references are renamed. It then
            // recurses into the new id unless the row's ItemType is 3. Needs InitForExb to have
            // run, so that DetlTab and the detail encode list exist.
            int nItemType=0;
            string tempProdId = "";
            string newProdId = "";
            OleDbDataAdapter da = new OleDbDataAdapter();
            DataSet localDs = new DataSet();
            cmd = Cn.CreateCommand();
            cmd.CommandText = "select *  from itemdetl   where itemid = '" + ProdId + "'";
            da.SelectCommand = cmd;


            // All rows are loaded before the loop, so the UPDATEs below cannot change the set
            // being iterated.
            da.Fill(localDs, "ItemDetl");
            foreach (DataRow localRow in localDs.Tables["ItemDetl"].Rows)
            {
                tempProdId = localRow["ChildId"].ToString();
                if (!localRow.IsNull("Name"))
                    this.DetlTab.SetFldValue("Name", localRow["Name"].ToString());
                if (!localRow.IsNull("Code"))
                    this.DetlTab.SetFldValue("Code", localRow["Code"].ToString());
                if (!localRow.IsNull("Spec"))
                    this.DetlTab.SetFldValue("Spec", localRow["Spec"].ToString());
                if (!localRow.IsNull("Material"))
                    this.DetlTab.SetFldValue("Material", localRow["Material"].ToString());

                // Throws if ItemType is null or not an integer. The method has no catch, so the
                // error ends the whole walk.
                nItemType = int.Parse(localRow["ItemType"].ToString());
                
                //修改父图号
                if (ProdId == "0")
                    this.gProdCode = localRow["Code"].ToString();

                //修改子图号
                newProdId = GenSydatoSumEnCode(1);

                // Renaming ChildId first and then ItemId moves both the link from the parent and
                // the child's own sub-rows to the new id. The recursive call then finds those
                // sub-rows under newProdId.
                cmd.CommandText = "Update ItemDetl Set ChildId='" + newProdId + "' where ChildId='" + tempProdId + "'";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "Update ItemDetl Set ItemId='" + newProdId + "' where ItemId='" + tempProdId + "'";
                cmd.ExecuteNonQuery();
                //初始化新的零件信息
                this.DetlTab.Init();

                // ItemType 3 marks a part with no children, so recursion stops there. Types 0 and
                // 2 are walked further.
                if (nItemType != 3)
                    this.UpdateCappManProd(newProdId);
            }
        }
        //读取预制零件输入的数据
         //传入文件名,读入数据
        public string InputExbData(string txtFilename, string exbFilename,int FileType)
		{
            // Imports one EXB export. The caller passes the text dump in txtFilename, and
            // exbFilename is only recorded in ItemFile. Each header or detail start marker hands
            // the shared reader to a section parser, which reads up to its own end marker, after
            // which this loop resumes. Returns the header item id, or "" on an unexpected
            // exception.
            string DataStr = "";
            try
            {

                this.gErrorCode = 0;

                this.gInputDetl = 0;

                // InputExbData stores "#" instead of an empty doc id, so GenCxpReguNo in a later
                // CXP import matches by ItemDocId rather than by file name.
                if (gDocItemId == "")
                    this.gDocItemId = "#";

                this.gFileType = FileType;
                this.gFullPathFileName = exbFilename;
                // Takes the part after the last backslash. For example, "C:\a\b.exb" has its last
                // backslash at index 4, so Substring(5, 10-4-1) gives "b.exb". With no backslash,
                // LastIndexOf returns -1 and the whole string is kept.
                this.gFileName = exbFilename.Substring(exbFilename.LastIndexOf("\\") + 1, exbFilename.Length - exbFilename.LastIndexOf("\\") - 1);
                DataStr = "";

                //打开数据库连接
                cmd = Cn.CreateCommand();

                //打开文本文件
                this.gItemId="";
                // Encoding "gb2312" resolves only because the constructor registers the code-pages
                // provider.
                this.txtReader = new StreamReader(txtFilename, System.Text.Encoding.GetEncoding("gb2312"));
                while ((DataStr = this.txtReader.ReadLine()) != null)
                {
                    // Lines outside any section are ignored. A detail section before any header
                    // fails in InputExbDetlTab with error 501, because gItemId was just cleared.
                    switch (DataStr)
                    {
                        case "[**开始标题栏内容**]":
                            this.InputExbHeader();
                            break;
                        case "[**开始明细表内容**]":
                            this.InputExbDetlTab();
                            break;
                        default:
                            break;
                    }
                }
                this.txtReader.Close();
                // Section parsers catch their own errors, so a file can return an id here while
                // gErrorCode holds a section error.
                return this.gItemId;
            }
            catch
            {
                // The reader is closed on both paths. It is only null if no file was ever opened
                // by this instance.
                if (this.txtReader != null)
                    this.txtReader.Close();
               return "";
            }
            finally
            {
                // Runs whether the import succeeded or not.
                this.gFileCount++;
            }
        }


        //处理标题栏输入
        private string InputExbHeader()
        {
            // Reads name=value lines into Header until the header end marker, then stores the
            // header. It assigns gItemId and gPaperId, records the file, clears old detail rows
            // and adds the optional root row. Returns the header id, or "" with error 101 if
            // something throws.
            string MapName = "";
            string Value="";
            string FileLine = "";
            int Pos = -1;
 
            try
            {
                // Init runs before the first line so that no values from a previous header carry
                // over.
                this.Header.Init();
                //循环直至遇到终止符
                while ((FileLine = this.txtReader.ReadLine()) != null)
                {
                    // At the header end marker, the header is stored and its id assigned.
                    if (FileLine == "[**结束标题栏内容**]")
                    {
                        // gProdCode must be set before InputHeaderData, because it is written to
                        // ItemDesc.ProdCode and ItemEnCode.ProdCode.
                        if (this.gProdAssembPaper == 1)
                            this.gProdCode = this.Header.GetValue("Code");

                        this.gItemId = this.InputHeaderData();
                        this.gPaperId = this.gItemId;
                        if (this.gItemId != "")
                        {
                            // Called with an empty ReguId, which AddDataFile stores as "#".
                            this.AddDataFile(this.gItemId, "", this.gFileName, this.gFullPathFileName, this.gFileType);
                            //删除已导入的明细数据
                            if (this.gClearDetl == 1)
                                this.cmd.CommandText = "delete from itemdetl where itemid='" + this.gItemId + "'";
                            else
                                this.cmd.CommandText = "delete from itemdetl where itemid='" + this.gItemId + "' and PFlag=1";
                            // This DELETE runs before the detail section, so re-importing a file
                            // replaces its children rather than duplicating them. With gClearDetl
                            // not 1, only rows with PFlag=1 are removed.
                            this.cmd.ExecuteNonQuery();

                            // Adds the header as a child of "0", with its Code as both Code and
                            // ProdCode. AddPartToDb does not insert it again if it already appears
                            // as a child anywhere.
                            if (this.gProdAssembPaper == 1)
                                this.AddPartToDb("0", this.gItemId, this.Header.GetValue("Name"), this.gProdCode, this.gProdCode);
                        }
                        return gItemId;
                    }
                    else if (FileLine != "")
                    {
                        //分解字符串
                        MapName = "";
                        Value="";
                        // Pos > 0 requires a non-empty name. Lines without '=' or starting with
                        // '=' are skipped. Everything after the first '=' is kept, so "A=B=C"
                        // stores "B=C" under "A", and empty values are not stored.
                        Pos = FileLine.IndexOf("=");
                        if (Pos > 0)
                        {
                            MapName = FileLine.Substring(0, Pos);
                            Value = FileLine.Substring(Pos + 1, FileLine.Length - Pos - 1);
                            if (Value != "")
                                this.Header.SetValue(MapName, Value);

                        }
                    }
                }
            }
            catch
            {
                this.gErrorCode = 101;
                return "";
            }

			// Reached when the file ends without a header end marker. The id is then whatever
			// gItemId already held, "" on a fresh import.
			return gItemId;
           
           
            
		}

		//明细表输入函数
		private string InputExbDetlTab()
		{
			// Reads detail items until the detail end marker, storing one ItemDetl row under
			// gItemId at each item end marker. Returns the id of the last stored item, "" on a
			// missing header (error 501) or on exception (error 102).
			string TempItemId="";
			string FileLine= "";
            string MapName = "";
            string Value = "";
            int Pos = -1;
            // The detail section can only attach items to a header that has already been stored.
            if (this.gItemId == "")
            {
                this.gErrorCode = 501;
                return TempItemId;
            }
            // Starts the row counter. InputDetlData adds one only after a successful insert.
            this.gNh = 1;
            this.DetlTab.Init();
            try
            {
                //循环直至遇到终止符
                while ((FileLine = this.txtReader.ReadLine()) != null)
                {
                    if (FileLine == "[**结束明细表内容**]")
                    {
                        // gNh > 1 means at least one child was inserted. Rows that list this
                        // header as a child with ItemType 3 then become type 2. Example: header X
                        // is stored as a child elsewhere with type 3; after two details, gNh is 3
                        // and those rows become type 2.
                        if (this.gNh > 1)
                        {
                            //修改装配件类型
                            this.cmd.CommandText = "Update itemdetl Set ItemType=2 where  ChildId='" + this.gItemId + "' and ItemType=3";
                            this.cmd.ExecuteNonQuery();

                        }
                        return TempItemId;
                    }
                    else if (FileLine == "[**结束明细表子项内容**]")
                    {
                        // The map is cleared after every item, whether or not InputDetlData
                        // succeeded, so fields never leak from one item into the next.
                        TempItemId = this.InputDetlData(this.gItemId, this.gNh);
                        this.DetlTab.Init();
                    }

                    else if (FileLine != "")
                    {
                        //分解字符串
                        MapName = "";
                        Value = "";
                        Pos = FileLine.IndexOf("=");
                        if (Pos > 0)
                        {
                            MapName = FileLine.Substring(0, Pos);
                            Value = FileLine.Substring(Pos + 1, FileLine.Length - Pos - 1);
                            if (Value != "")
                                this.DetlTab.SetValue(MapName, Value);

                        }
                    }
                }
            }
            catch
            {
                this.gErrorCode = 102;
                return "";
            }

			return TempItemId;

		}

        //建立编码列表
        private int GetHeaderEnCodeAttrib()
        {
            // Fills HeaderEnCodeAttrib from FldMap. Returns 1, or 0 on any error, with the list
            // possibly partly filled.
            try
            {
                OleDbCommand cmd1 = this.Cn.CreateCommand();
     
                cmd1.CommandText = "select distinct  FldName from FldMap  where DescName='标题栏' and EnCode=2";
                OleDbDataReader dr1 = cmd1.ExecuteReader();
                while (dr1.Read())
                    this.HeaderEnCodeAttrib.Add(dr1["FldName"].ToString());
                dr1.Close();
                return 1;

            }
            catch
            {
                return 0;
            }

        }

        /// <summary>
        /// Same as GetHeaderEnCodeAttrib, but for detail fields, filling DetlEnCodeAttrib.
        /// </summary>
        private int GetDetlEnCodeAttrib()
        {
            try
            {
                OleDbCommand cmd1 = this.Cn.CreateCommand();
                cmd1.CommandText = "select distinct  FldName from FldMap  where DescName='明细表' and EnCode=2";
                OleDbDataReader dr1 = cmd1.ExecuteReader();
                while (dr1.Read())
                    this.DetlEnCodeAttrib.Add(dr1["FldName"].ToString());
                dr1.Close();
                return 1;

            }
            catch
            {
                return 0;
            }
        }
        //修改前台显示的装配件
        public int UpdateItemType()
        {
            try
            {
                OleDbCommand cmd1 = this.Cn.CreateCommand();
                // Any ItemType 3 row whose ChildId also appears as an ItemId (so it has children)
                // becomes type 2. Example: rows (A,B,3) and (B,C,3) make B a parent, so (A,B)
                // becomes type 2, while (B,C) keeps type 3 unless C has children.
                cmd1.CommandText = "update ItemDetl  Set ItemType=2 where ItemType=3 and ChildId in(select itemid from itemdetl) ";
                cmd1.ExecuteNonQuery();
                return 1;
            }
            catch
            {
                return 0;
            }
        }
        //保存文件
        private int AddDataFile(string ItemId,string ReguId,string FileName,string FullPathFileName,int FileType)
        {
            // Replaces the ItemFile row for (ItemId, ReguId, FileName) with one holding the full
            // path and file type. An empty ReguId is stored as "#". Returns 1 or 0.
            string sql = "";
            string sql1 = "";
            int nReturn;
            try
            {
                if (ReguId == "")
                    ReguId = "#";
                // Placeholders are positional. The DELETE has one ("?" for FileName), so the
                // parameters are cleared first to leave only that value.
                this.cmd.Parameters.Clear();
                sql1 = "Delete from itemfile where ItemId='" + ItemId + "' and ReguId='"+ReguId+"' and FileName="+this.AddParam(FileName);
                cmd.CommandText = sql1;
                cmd.ExecuteNonQuery();
                this.cmd.Parameters.Clear();
                // The INSERT has two placeholders, full path then file name, matching the order of
                // the AddParam calls.
                sql1 = "Insert Into ItemFile(ItemId,ReguId,FullPathFileName,FileName,FileType";
                sql = ""
                    + "   VALUES('" + ItemId + "','" + ReguId + "'," + this.AddParam(FullPathFileName) + "," + this.AddParam(FileName) + "," + FileType;
                sql1 += ")";
                sql += ")";
                sql1 += sql;
                cmd.CommandText = sql1;
                cmd.ExecuteNonQuery();
                nReturn = 1;
            }
            catch
            {
                nReturn = 0;
            }
            return nReturn;
        }
        //清除重复数据
        public int ClearNewFlag()
        {

            try
            {
                OleDbCommand cmd1 = this.Cn.CreateCommand();
                // Sets NewFlag to 0 in all three tables. After this, AddPartToDb sets NewFlag=1 on
                // any existing (parent, child) row it meets again, marking rows seen in the next
                // import.
                cmd1.CommandText = "UPDATE  ItemDetl Set NewFlag=0";
                cmd1.ExecuteNonQuery();
                cmd1.CommandText = "UPDATE  ItemDesc Set NewFlag=0";
                cmd1.ExecuteNonQuery();
                cmd1.CommandText = "UPDATE  ItemFile Set NewFlag=0";
                cmd1.ExecuteNonQuery();
                return 1;

            }
            catch
            {
                return 0;
            }

        }
        
        //得到输入的父图号
        public string GetProdCode(string ItemId)
        {
            string ProdCode="";
            string sql = "";
 
            try
            {
                OleDbCommand cmd1 = this.Cn.CreateCommand();
                // Returns the Code of the root row (ItemId '0') whose child is ItemId. If several
                // rows match, the last one read wins; "" if none match or the query fails.
                sql = "select Code from ItemDetl  where ItemId='0' and ChildId='" + ItemId + "'";
                cmd1.CommandText = sql;
                OleDbDataReader dr1 = cmd1.ExecuteReader();
                while (dr1.Read())
                    ProdCode = dr1["Code"].ToString();
                dr1.Close();
                return ProdCode;

            }
            catch
            {
                return "";
            }

        }
        //得到EXB生成编码
        private string GenSydatoSumEnCode(int flag)
        {
            // Finds or creates the ItemEnCode id for the current EXB header (flag 0) or detail
            // item (flag 1). The query matches rows of the same flag on every encode attribute, or
            // rows of another flag on Code alone; the first row read wins. With no match, a new
            // row is inserted with id MAX(ItemId)+1; a matched detail row gets its non-empty
            // values updated. Also sets gItemSort. Returns "" if the key fields are empty or
            // anything throws.
            string sItemId = "";
            string sql = "";
            string sql1 = "";
            string FldName = "";
            string FldValue = "";
            string Code = "";
            string Name = "";
            string Spec = "";
            string Material = "";
            string TempV = "";
            int i;
            int nCount = 0;
            long nItemId = 0;
            OleDbDataReader dr;

            try
            {
                //得到ItemSort
                this.gItemSort = 0;
                if (flag == 0)
                    TempV = this.Header.GetValue("Code");
                else
                    TempV = this.DetlTab.GetValue("Code");
                // The length check keeps Substring in range. Example: "GB5782" sets gItemSort=1,
                // while "GB" alone (length 2) leaves it 0.
                if (TempV != "" && TempV.Length > 2)
                {
                    if (TempV.Substring(0, 2).ToUpper() == "GB")
                    {
                        this.gItemSort = 1;

                    }
                }

                this.cmd.Parameters.Clear();
                // "2>1" is always true, so every condition can be appended with a leading " and ".
                sql = ""
                    + "SELECT ItemId from itemencode where 2>1 ";
                if (flag == 0)
                {

                    // At i == 0 every branch opens three parentheses. They are closed by the Flag
                    // clause after the loop, which wraps the attribute test and the Flag test as
                    // the first OR branch.
                    for (i = 0; i < this.HeaderEnCodeAttrib.Count; i++)
                    {
                        FldName = this.HeaderEnCodeAttrib[i].ToString();
                        FldValue = this.Header.GetValue(FldName);
                        // Code must match exactly. Other attributes also match rows where the
                        // stored value is null or empty, so a blank stored Spec accepts any
                        // incoming Spec.
                        if (FldName == "Code")
                        {
                            if (i == 0)
                                sql += " and (((" + FldName + "=" + this.AddParam(FldValue) + ")";
                            else
                                sql += " and (" + FldName + "=" + this.AddParam(FldValue) + ")";

                        }
                        else
                        {
                            // An empty incoming value adds no condition, so the attribute is
                            // ignored; at i == 0 a "1=1" term still opens the parentheses.
                            if (FldValue != "")
                            {
                                if (i == 0)
                                    sql += " and (((" + FldName + " is null Or " + FldName + " ='' Or " + FldName + "=" + this.AddParam(FldValue) + ")";
                                else
                                    sql += " and (" + FldName + " is null Or " + FldName + " ='' Or " + FldName + "=" + this.AddParam(FldValue) + ")";

                            }
                            else if (i == 0)
                                sql += " and (((1=1)";
                        }
                    }
                    TempV = this.Header.GetValue("Code");
                    // Example with attributes Code and Spec, where Spec is "M8": "where 2>1 and
                    // (((Code=?) and (Spec is null Or Spec ='' Or Spec=?) and Flag=0) Or (Code=?
                    // and Flag<>0))". The three parameters are added in that order. The second
                    // branch reuses ids already given to detail (1) or CXP (2) rows with the same
                    // code.
                    sql += " and Flag=0) Or (Code=" + this.AddParam(TempV) + " and Flag<>0))";
                }
                else
                {
                    for (i = 0; i < this.DetlEnCodeAttrib.Count; i++)
                    {
                        FldName = this.DetlEnCodeAttrib[i].ToString();
                        FldValue = this.DetlTab.GetValue(FldName);
                        if (FldName == "Code" || FldName=="Name")
                        {
                            if (i == 0)
                                sql += " and (((" + FldName + "=" + this.AddParam(FldValue) + ")";
                            else
                                sql += " and (" + FldName + "=" + this.AddParam(FldValue) + ")";
                        }
                        else
                        {
                            if (FldValue != "")
                            {
                                if (i == 0)
                                    sql += " and (((" + FldName + " is null Or " + FldName + " ='' Or " + FldName + "=" + this.AddParam(FldValue) + ")";
                                else
                                    sql += " and (" + FldName + " is null Or " + FldName + " ='' Or " + FldName + "=" + this.AddParam(FldValue) + ")";

                            }
                            else if (i == 0)
                                sql += " and (((1=1)";
                        }
                    }
                    TempV = this.DetlTab.GetValue("Code");
                    // Detail mirror of the header clause: same-kind rows have Flag=1, and header
                    // or CXP rows are matched by Code alone.
                    sql += " and Flag=1) Or (Code=" + this.AddParam(TempV) + " and Flag<>1))";
                }

                //查找用以判断的字符串
                if (flag == 0)
                {
                    Code = this.Header.GetValue("Code");
                    Name = this.Header.GetValue("Name");
                    Spec = this.Header.GetValue("Spec");
                    Material = this.Header.GetValue("Material");
                    // A header needs a Code. The parameters already added are dropped when the
                    // next statement clears them.
                    if (Code == "")
                        return "";
                }
                else
                {
                    Code = this.DetlTab.GetValue("Code");
                    Name = this.DetlTab.GetValue("Name");
                    Spec = this.DetlTab.GetValue("Spec");
                    Material = this.DetlTab.GetValue("Material");
                    // A detail item is skipped only when Code, Name and Material are all empty, so
                    // a nameless, codeless item with just a Spec is not encoded.
                    if (Code == "" && Name == "" && Material == "")
                        return "";
                }
                //按照算法查找
                cmd.CommandText = sql;
                dr = cmd.ExecuteReader();
                // Only the first row is used. If several rows match, the row returned depends on
                // the database's order.
                if (dr.Read())
                {
                    sItemId = dr["ItemId"].ToString();
                    nCount = 1;
                }
                dr.Close();

                //如果没有此记录，则生成新的记录
                this.cmd.Parameters.Clear();
                if (nCount == 0)
                {
                    //得到新的编号
                    cmd.CommandText = "SELECT MAX(ItemId) FROM  ItemEnCode";
                    dr = cmd.ExecuteReader();
                    if (dr.Read() && !dr.IsDBNull(0))
                    {
                        // Ids are 16-digit numeric strings. Example: MAX "1000000000000041"
                        // becomes 1000000000000042. GetString requires the column to be text, and
                        // "1000000000000001" is used when the table is empty.
                        nItemId = (long.Parse(dr.GetString(0)) + 1);
                        sItemId = nItemId.ToString().Trim();
                    }
                    else
                    {
                        sItemId = "1000000000000001";
                    }
                    dr.Close();

                    //插入新的信息
                    sql = ""
                        + "Insert Into ItemEnCode(ItemId,ProdCode,Code,Name,Spec,Material,Flag)";
                    // The Flag column stores the kind (0 header, 1 detail), so later lookups can
                    // tell same-kind rows from others.
                    sql1 = ""
                        + "   VALUES('" + sItemId + "'," + this.AddParam(this.gProdCode) + "," + this.AddParam(Code) + "," + this.AddParam(Name) + "," + this.AddParam(Spec) + "," + this.AddParam(Material) + "," + flag + ")";
                    sql += sql1;
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();

                }
                else if(flag==1)
                {
                    // Only detail matches are refreshed. Flag is set to 1 and only non-empty
                    // values overwrite stored ones; header matches are returned unchanged.
                    sql = "Update ItemEnCode set Flag="+flag;
                    if (Code != "")
                        sql += ", Code=" + this.AddParam(Code);
                    if (Name != "")
                        sql += ", Name=" + this.AddParam(Name);
                    if (Spec != "")
                        sql += ", Spec=" + this.AddParam(Spec);
                    if (Material != "")
                        sql += ", Material=" + this.AddParam(Material);
                    sql += "  where ItemId='" + sItemId+"'";
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
                return sItemId;

            }
            catch
            {
                return "";
            }
          
        }
        //得到CAPPMAN文件编码
        private string GenSydatoCappManEnCode(int flag)
        {
            // Builds a text id from gProdCode, Code and gVersion without touching the database. It
            // sets gItemSort like GenSydatoSumEnCode, and returns "" only if something throws.
            string sItemId = "";
            string Name = "";
            string Code = "";
            string Spec = "";
            string Material = "";

            this.gItemSort = 0;
            //查找CAPPMAN的零件编号名称
            try
            {
                sItemId = this.gProdCode;
                if (flag == 0)
                {
                    Code = this.Header.GetValue("Code");
                    Name = this.Header.GetValue("Name");
                    Spec = this.Header.GetValue("Spec");
                    Material = this.Header.GetValue("Material");
                }
                else
                {
                    Code = this.DetlTab.GetValue("Code");
                    Name = this.DetlTab.GetValue("Name");
                    Spec = this.DetlTab.GetValue("Spec");
                    Material = this.DetlTab.GetValue("Material");
                }
                //生成零件编号
                if (Code != "")
                {
                    // Example: gProdCode "P1", Code "GB5782", Name "Bolt", Spec "M8" and gVersion
                    // 1 give "P1:GB5782(BoltM8):1" with gItemSort=1. Code "A12" gives "P1:A12:1".
                    sItemId = sItemId + ":" + Code;
                    if (Code.Length > 2)
                    {
                        if (Code.Substring(0, 2).ToUpper() == "GB")
                        {
                            sItemId = sItemId + "(" + Name + Spec + ")";
                            //得到ItemSort
                            this.gItemSort = 1;

                        }
                    }
                }
                else
                {
                    // Without a Code, the name is used after a "###" marker. Example: Name
                    // "Washer" gives "P1:###Washer:1".
                    sItemId = sItemId + ":###" + Name;
                }
                //附加版本
                sItemId = sItemId + ":" + this.gVersion;
                return sItemId;

            }
            catch
            {
                return "";
            }

        }

        /// <summary>
        /// Finds or creates the ItemEnCode id of a CXP part. It matches by Code, adding Name when a
        /// product is given, then falls back to ProdCode plus Code. Only when both fail is a new
        /// row added with Flag 2. The lookups do not filter on Flag, so a part already encoded by
        /// an EXB import keeps that id. Returns "" on error.
        /// </summary>
        private string GenCxpPaperId(string ProdCode, string PartCode, string PartName)
        {
            string PaperId = "";
            string sql = "";
            string sql1 = "";
            int flag = 2;
            int nCount = 0;
            long nItemId = 0;
             
            // With gEnCode 1, no database lookup is made. Example: ("P1","A12",…) gives
            // "P1:A12:1".
            if (this.gEnCode == 1)
            {
                PaperId = ProdCode + ":" + PartCode + ":1";
                return PaperId;
            }
            try
            {
                this.cmd.Parameters.Clear();
                // ProdCode "#" is the product-independent mode from InputCommonDesc, and the match
                // uses the code alone.
                if (ProdCode == "#")
                    sql = ""
                        + "SELECT ItemId from itemencode where  Code=" + this.AddParam(PartCode);
                else
                {

                    sql = ""
                        + "SELECT ItemId from itemencode where  Code=" + this.AddParam(PartCode);
                     if (PartName != "")
                         sql = sql+"  and  Name=" + this.AddParam(PartName);

                }
                //按照算法查找
                cmd.CommandText = sql;
                OleDbDataReader dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    PaperId = dr["ItemId"].ToString();
                    nCount = 1;
                }
                dr.Close();
                // The fallback runs only when a name was given, that is, when the name made the
                // first query too strict. A code-only query that failed would fail again.
                if (nCount == 0 && PartName != "")
                {
                    this.cmd.Parameters.Clear();
                    sql = "SELECT ItemId from itemencode where ProdCode=" + this.AddParam(ProdCode) + " and Code=" + this.AddParam(PartCode);
                    cmd.CommandText = sql;
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        PaperId = dr["ItemId"].ToString();
                        nCount = 1;
                    }
                    dr.Close();
                }

                //如果没有此记录，则生成新的记录
                this.cmd.Parameters.Clear();
                if (nCount == 0)
                {
                    //得到新的编号
                    cmd.CommandText = "SELECT MAX(ItemId) FROM  ItemEnCode";
                    dr = cmd.ExecuteReader();
                    if (dr.Read() && !dr.IsDBNull(0))
                    {
                        nItemId = (long.Parse(dr.GetString(0)) + 1);
                        PaperId = nItemId.ToString().Trim();
                    }
                    else
                    {
                        PaperId = "1000000000000001";
                    }
                    dr.Close();

                    //插入新的信息
                    sql = ""
                        + "Insert Into ItemEnCode(ItemId,ProdCode,Code,Name,Flag";
                    // flag is 2 here, distinguishing CXP rows from EXB header (0) and detail (1)
                    // rows in GenSydatoSumEnCode's Flag tests.
                    sql1 = ""
                        + "   VALUES('" + PaperId + "'," + this.AddParam(ProdCode) + "," + this.AddParam(PartCode) + "," + this.AddParam(PartName) + "," + flag;

                    sql += ")";
                    sql1 += ")";
                    sql += sql1;
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
              
                return PaperId;

            }
            catch
            {
                return "";
            }

        }
        /// <summary>
        /// Finds or creates the ItemReguEnCode id of one process plan instance, keyed by part id
        /// and plan type plus either file name or doc id. Re-importing the same file or document
        /// therefore reuses the same ReguNo. Returns "" on error.
        /// </summary>
        private string GenCxpReguNo(string PaperId, string ReguId)
        {
            string ReguNo = "";
            string sql = "";
            string sql1 = "";
 
            int nCount = 0;
            long nItemId = 0;
            
            try
            {
                this.cmd.Parameters.Clear();
                sql = "SELECT Id from itemreguencode where ItemId='" + PaperId + "' and ReguId='" + ReguId + "'";
                // An empty gDocItemId keys the plan instance on the file name. Otherwise the
                // document id is used, so different files of one document share a ReguNo.
                if (this.gDocItemId == "")
                    sql += " and FileName=" + this.AddParam(this.gFileName);
                else
                    sql += " and ItemDocId='" + this.gDocItemId + "'";
                //按照算法查找
                cmd.CommandText = sql;
                OleDbDataReader dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    ReguNo = dr["Id"].ToString();
                    nCount = 1;
                }
                dr.Close();

                //如果没有此记录，则生成新的记录
                if (nCount == 0)
                {
                    //得到新的编号
                    cmd.CommandText = "SELECT MAX(Id) FROM  ItemReguEnCode";
                    // New ids follow the MAX+1 rule of the other encode tables; the insert stores
                    // both ItemDocId and FileName.
                    dr = cmd.ExecuteReader();
                    if (dr.Read() && !dr.IsDBNull(0))
                    {
                        nItemId = (long.Parse(dr.GetString(0)) + 1);
                        ReguNo = nItemId.ToString().Trim();
                    }
                    else
                    {
                        ReguNo = "1000000000000001";
                    }
                    dr.Close();

                    //插入新的信息
                    this.cmd.Parameters.Clear();
                    sql = ""
                        + "Insert Into ItemReguEnCode(Id,ItemId,ReguId,ItemDocId,FileName";
                    sql1 = ""
                        + "   VALUES('" + ReguNo + "','" + PaperId + "','" + ReguId + "','" + this.gDocItemId + "'," + this.AddParam(this.gFileName);

                    sql += ")";
                    sql1 += ")";
                    sql += sql1;
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }

                return ReguNo;

            }
            catch
            {
                return "";
            }

        }
        /// <summary>
        /// Maps a plan-type name to its ReguDesc id, creating the row with the next MAX+1 id if the
        /// name is new. Returns "" on error.
        /// </summary>
        private string GenCxpReguId(string ReguName)
        {
            string ReguId = "";
            string sql = "";
            string sql1 = "";

            int nCount = 0;
            long nItemId = 0;

            try
            {
                this.cmd.Parameters.Clear();
                sql = "SELECT ReguId from ReguDesc where Name=" + this.AddParam(ReguName);
                //按照算法查找
                cmd.CommandText = sql;
                OleDbDataReader dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    ReguId = dr["ReguId"].ToString();
                    nCount = 1;
                }
                dr.Close();

                //如果没有此记录，则生成新的记录
                if (nCount == 0)
                {
                    //得到新的编号
                    cmd.CommandText = "SELECT MAX(ReguId) FROM  ReguDesc";
                    dr = cmd.ExecuteReader();
                    if (dr.Read() && !dr.IsDBNull(0))
                    {
                        nItemId = (long.Parse(dr.GetString(0)) + 1);
                        ReguId = nItemId.ToString().Trim();
                    }
                    else
                    {
                        ReguId = "1000000000000001";
                    }
                    dr.Close();

                    //插入新的信息
                    this.cmd.Parameters.Clear();
                    sql = ""
                        + "Insert Into ReguDesc(ReguId,Name";
                    sql1 = ""
                        + "   VALUES('" + ReguId + "'," + this.AddParam(ReguName);
                    sql += ")";
                    sql1 += ")";
                    sql += sql1;
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }

                return ReguId;

            }
            catch
            {
                return "";
            }

        }

        /// <summary>
        /// Adds an ItemCard row linking ReguNo to (CardId, CardName) unless an identical row
        /// exists. ClearReguData deletes these rows per ReguNo before a re-import.
        /// </summary>
        private string GenCxpCardNo(string ReguNo, string CardId, string CardName)
        {
            string sql = "";
            string sql1 = "";

            int nCount = 0;
            //检查此工艺规程的工艺卡
            try
            {
                this.cmd.Parameters.Clear();
                sql = "SELECT ReguNo from itemcard where ReguNo='" + ReguNo + "' and CardId='"+CardId+"'";
                sql += " and CardName=" + this.AddParam(CardName);

                //按照算法查找
                cmd.CommandText = sql;
                OleDbDataReader dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    nCount = 1;
                }
                dr.Close();

                if (nCount == 0)
                {
                    this.cmd.Parameters.Clear();
                    sql = "Insert Into ItemCard(ReguNo,CardId,CardName)";
                    sql1 =   "   VALUES('" + ReguNo + "','" + CardId + "',"+this.AddParam(CardName)+")";
                    sql += sql1;
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
   
                // Returns the ReguNo it was given on success, "" on failure; InputCxpCard ignores
                // the result.
                return ReguNo;
            }
            catch
            {
                return "";
            }

        }


        //生成工艺卡片的编号
        private string GenCardId(string Name, int CardType,out string DescTab,out string DetlTab)
        {
            // Finds or creates the CardEnCode row for a card template name and returns its CardId.
            // DescTab and DetlTab come out as the real table names: the stored numeric base plus a
            // suffix chosen by CardType. Returns "" on error.
            string CardId = "";
            string sql = "";
            string sql1 = "";

            int nCount = 0;
            long nItemId = 0;
            //检查此工艺规程的工艺卡
            DescTab = "";
            DetlTab = "";
            try
            {
                this.cmd.Parameters.Clear();
                // A found row supplies both CardId and the numeric base. Its DescTab value is
                // replaced by the suffix step below.
                sql = "SELECT * from CardEnCode where Name=" + this.AddParam(Name);
                


                //按照算法查找
                cmd.CommandText = sql;
                OleDbDataReader dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    CardId = dr["CardId"].ToString();
                    DescTab = dr["DescTab"].ToString();
                    DetlTab = dr["DetlTab"].ToString();
                    nCount = 1;
                }
                dr.Close();

                //如果没有此记录，则生成新的记录
                if (nCount == 0)
                {
                    //得到新的编号
                    cmd.CommandText = "SELECT MAX(CardId),MAX(DetlTab) FROM  CardEnCode";
                    // New CardId and table base are each MAX+1 of their columns. Example:
                    // MAX(DetlTab) "105" gives base "106"; an empty table gives base "101".
                    // GetString(1) throws if DetlTab is null while CardId is not.
                    dr = cmd.ExecuteReader();
                    if (dr.Read() && !dr.IsDBNull(0))
                    {
                        nItemId = (long.Parse(dr.GetString(0)) + 1);
                        CardId = nItemId.ToString().Trim();
                        nItemId = (long.Parse(dr.GetString(1)) + 1);
                        DetlTab = nItemId.ToString().Trim();
                    }
                    else
                    {
                        CardId = "1000000000000001";
                        DetlTab = "101";
                    }
                    dr.Close();
                    // CardEnCode stores the unsuffixed base in both columns, which keeps
                    // MAX(DetlTab) numeric.
                    DescTab = DetlTab;


                    //插入新的工艺卡记录
                    this.cmd.Parameters.Clear();
                    sql = "Insert Into CardEnCode(CardId,Name,DescTab,DetlTab)";
                    sql1 = "   VALUES('" + CardId + "'," + this.AddParam(Name) + ",'" + DescTab + "','"+DetlTab+"')";
                    sql += sql1;
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
                //处理表名
                if (CardType == 1)
                {
                    // CardType 1 (process card) gives e.g. "106H"/"106R"; any other type gives
                    // "106S"/"106T". AddCard creates the tables under these names.
                    DescTab = DetlTab + "H";
                    DetlTab = DetlTab + "R";
                }
                else
                {
                    DescTab = DetlTab + "S";
                    DetlTab = DetlTab + "T";
                }

                return CardId;
            }
            catch
            {
                return "";
            }


        }
        /// <summary>
        /// Returns the CardId for a template name and sets gTableDesc/gTableDetl to its tables. For
        /// a new template it also registers the card, maps SerialNo in FldMap/FldTab and creates
        /// both tables. Returns "-1" on failure.
        /// </summary>
        public string AddCard(string CardName,int CardType)
        {
            string CardId = "";
            string DescTab = "";
            string DetlTab = "";

            string FldName="";
            string MapName = "";
            //检查是否存在
            gTableDesc = "";
            gTableDetl = "";
            
            try
            {
                this.cmd.Parameters.Clear();
                // A template already in CardDesc is reused as it is: no tables are created and the
                // stored table names are used.
                this.cmd.CommandText = "select * from CardDesc where Name="+this.AddParam(CardName);
                OleDbDataReader dr = this.cmd.ExecuteReader();
                if (dr.Read())
                {
                    CardId=dr["CardId"].ToString();
                    gTableDesc=dr["DescTab"].ToString();
                    gTableDetl=dr["DetlTab"].ToString();
                    dr.Close();
                    return CardId;
                    
                }
                dr.Close();
                //产生新的的工艺卡
                CardId = this.GenCardId(CardName, CardType, out DescTab, out DetlTab);
                // New card: the names come from GenCardId and are published before the tables
                // exist, so on a later failure the g* names point at tables that may be missing.
                gTableDesc = DescTab;
                gTableDetl = DetlTab;
            }
            catch
            {
                return "-1";
            }

            //修改工序卡数据表结构
            FldName = "SerialNo";
            // MapName is the label the text file uses for the operation number. Registering it in
            // FldMap lets GetCxpInputInfo map it to SerialNo.
            MapName = "工序号";
            try
            {
                //写入新的ID
                this.cmd.Parameters.Clear();
                // Once this row exists, the next AddCard for the same name takes the early-return
                // path above.
                this.cmd.CommandText = "INSERT INTO  CardDesc(CardId,Name,CardType,DescTab,DetlTab)"
                    + "   VALUES('" + CardId + "'," + this.AddParam(CardName) + "," + CardType + ",'" + DescTab + "','" + DetlTab + "')";
                this.cmd.ExecuteNonQuery();
                if (CardType == 1)
                {
                    // For a process card, SerialNo belongs to the detail table, because each
                    // operation row carries its own number. DescName equals the table name, which
                    // is how GetCxpInputInfo finds these mappings.
                    this.cmd.CommandText = "INSERT INTO FldMap(TabName,FldName,MapName,RefName,Type,DescName,OrderNo,AliasFlag,DelFlag)"
                        + "  VALUES('" + DetlTab + "','" + FldName + "','" + MapName + "','" + MapName + "',0,'" + DetlTab + "',1,0,100)";
                    this.cmd.ExecuteNonQuery();
                    this.cmd.CommandText = "INSERT INTO FldTab(TabName,FldName,Type,Length)"
                         + "  VALUES('" + DetlTab + "','" + FldName + "',0,6)";
                    this.cmd.ExecuteNonQuery();

                    // ReguNo is the primary key, so the process-card description holds at most one
                    // row per plan.
                    this.cmd.CommandText = "CREATE TABLE [" + DescTab + "](ReguNo NVARCHAR(16) PRIMARY KEY)";
                    this.cmd.ExecuteNonQuery();

                    // These columns match InputCxpCardRouteDetl's insert of ReguNo, SerialNo, SNo
                    // and RowNo. Mapped fields are added as further columns by unshown FldTab
                    // processing, if any.
                    this.cmd.CommandText = "CREATE TABLE [" + DetlTab + "](Id  INT IDENTITY (1, 1) PRIMARY KEY, ReguNo NVARCHAR(16)   NOT NULL  ,RowNo INT   NOT NULL ,SerialNo NVARCHAR(6)   NOT NULL  ,SNo NVARCHAR(6)   NOT NULL )"; 
                    this.cmd.ExecuteNonQuery();

                    
                }
                else
                {
                    // For a sub card (operation card), SerialNo is mapped on the description
                    // table, since one card describes one operation.
                    this.cmd.CommandText = "INSERT INTO FldMap(TabName,FldName,MapName,RefName,Type,DescName,OrderNo,AliasFlag,DelFlag)"
                        + "  VALUES('" + DescTab + "','" + FldName + "','" + MapName + "','" + MapName + "',0,'" + DescTab + "',1,0,100)";
                    this.cmd.ExecuteNonQuery();
                    this.cmd.CommandText = "INSERT INTO FldTab(TabName,FldName,Type,Length)"
                         + "  VALUES('" + DescTab + "','" + FldName + "',0,6)";
                    this.cmd.ExecuteNonQuery();

                    // There is no key on ReguNo here, so a plan can hold one description row per
                    // operation; InputCxpSubCardDescData fills ReguNo and SerialNo.
                    this.cmd.CommandText = "CREATE TABLE [" + DescTab + "](Id  INT IDENTITY (1, 1) PRIMARY KEY, ReguNo NVARCHAR(16)   NOT NULL ,SerialNo NVARCHAR(6)   NOT NULL )";
                    this.cmd.ExecuteNonQuery();

                    this.cmd.CommandText = "CREATE TABLE [" + DetlTab + "](Id  INT IDENTITY (1, 1) PRIMARY KEY, ReguNo NVARCHAR(16)   NOT NULL ,SerialNo NVARCHAR(6)  NOT NULL ,RowNo INT   NOT NULL )"; 
                    this.cmd.ExecuteNonQuery();

                }
                return CardId;
            }
            catch
            {
                return "-1";
            }


        }

        //得到输入映射关系
        private CDHash GetInputInfo(string DescName)
        {

            // Builds a field map from every FldMap row whose DescName is DescName. Returns an
            // empty map if there are no rows, and null if the query fails or a Type value is not
            // an integer.
            CDHash hash = new CDHash();
            try
            {
                OleDbCommand cmd1 = this.Cn.CreateCommand();

                cmd1.CommandText = "select distinct  d.TabName,d.FldName,d.MapName,d.Type from FldMap d where d.DescName='" + DescName + "'";

                OleDbDataReader dr1 = cmd1.ExecuteReader();
                // Each row adds (TabName, FldName, MapName, Type). Type 1 or 2 later makes the
                // insert builders convert the value to a number.
                while (dr1.Read())
                    hash.Add(dr1["TabName"].ToString(), dr1["FldName"].ToString(), dr1["MapName"].ToString(), int.Parse(dr1["Type"].ToString()));
                dr1.Close();
                return hash;

            }
            catch
            {
                return null;
            }
        }
        //得到输入映射关系
        private CDHash GetCxpInputInfo(string DescName)
        {
            // Same as GetInputInfo, but it runs on the shared command, so it needs the command set
            // up by InputCxpData. A null result makes the caller's first hash access throw, which
            // its catch reports as error 1008.
            CDHash hash = new CDHash();
            try
            {
                cmd.CommandText = "select distinct  d.TabName,d.FldName,d.MapName,d.Type from FldMap d where d.DescName='" + DescName + "'";

                OleDbDataReader dr1 = cmd.ExecuteReader();
                while (dr1.Read())
                    hash.Add(dr1["TabName"].ToString(), dr1["FldName"].ToString(), dr1["MapName"].ToString(), int.Parse(dr1["Type"].ToString()));
                dr1.Close();
                return hash;

            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Splits into at most three parts, and callers use the first two. Example: "A=B=C" gives
        /// ["A","B","C"], so the value is "B". This is unlike EXB parsing, which keeps "B=C".
        /// </summary>
        private string[] SplitString(string strText)
        {
            
            string[] myStr= strText.Split(new char[] { '=' }, 3);
            return myStr;
        }
        /// <summary>
        /// Inserts one DocAttrib row with all values written into the SQL text. Returns 1 or 0.
        /// </summary>
        private int AddDocAttrib(string ItemId,string Name,string Value)
        {
                
            try
            {
                this.cmd.CommandText = "Insert Into DocAttrib(ItemId,AttName,AttValue)"
                           + "   VALUES('" + ItemId + "','" + Name + "','" + Value + "')";
                this.cmd.ExecuteNonQuery();
                return 1;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Inserts a fixed row with every key "1", type 3, NewFlag 0 and PFlag 1. DeleteDataMark
        /// removes every row whose ItemId is '1'.
        /// </summary>
        public int InsertDataMark()
        {
            try
            {
                //数据库
                OleDbCommand cmd1 = this.Cn.CreateCommand();
                cmd1.CommandText = "Insert Into itemdetl(ItemId,childId,Name,Code,ProdCode,ItemType,NewFlag,PFlag)"
                           + "   VALUES('1', '1','1','1','1',3,0,1)";
                cmd1.ExecuteNonQuery();
                return 1;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Counterpart of InsertDataMark. It deletes by ItemId '1' only, so any other row using
        /// that ItemId is removed as well.
        /// </summary>
        public int DeleteDataMark()
        {
            try
            {
                //删除数据
                OleDbCommand cmd1 = this.Cn.CreateCommand();
                cmd1.CommandText = "Delete From itemdetl  Where ItemId='1'";
                cmd1.ExecuteNonQuery();
                return 1;
            }
            catch
            {
                return 0;
            }

        }
        /// <summary>
        /// Adds the link (ItemId → ChildId) to ItemDetl, with PFlag 1, type 0 for a root ("0") and
        /// type 3 otherwise. If the child is already present it only sets NewFlag=1 on that exact
        /// pair. Returns 1 or 0.
        /// </summary>
        private int AddPartToDb(string ItemId, string ChildId, string Name, string Code, string ProdCode)
        {
            OleDbDataReader dr1;
            //Item类型
            int nItemType = 3;
            if (ItemId == "0")
                nItemType = 0;
            try
            {
                //检查子项有没有在此工艺规程中出现
                int Flag = 1;

                // The existence test looks at ChildId alone. A part already listed under any
                // parent is therefore not inserted under a second parent, and the update below
                // then finds no row for the new pair.
                this.cmd.CommandText = "select * from itemdetl where childid='" + ChildId +"'";
                dr1 = cmd.ExecuteReader();
                if (dr1.Read())
                {
                    Flag = 0;
                }
                dr1.Close();

                if (Flag == 1)
                {
                    this.cmd.Parameters.Clear();
                    this.cmd.CommandText = "Insert Into itemdetl(ItemId,childId,Name,Code,ProdCode,ItemType,PFlag)"
                    + "   VALUES('" + ItemId + "', '" + ChildId + "'," + this.AddParam(Name) + "," + this.AddParam(Code) + "," + this.AddParam(ProdCode) + "," + nItemType + ",1)";
                    this.cmd.ExecuteNonQuery();
                }
                else
                {
                    // Marks a link seen again in this import; ClearNewFlag resets these marks.
                    this.cmd.CommandText = "update itemdetl set NewFlag=1  where ItemId='"+ ItemId + "' and  childid='" + ChildId +"'";
                    this.cmd.ExecuteNonQuery();

                }
                return 1;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Links a process card to one of its operation cards. Nothing is written without a serial
        /// number, since that number is what joins the two.
        /// </summary>
        private int AddCardRela(string ReguNo, string CardName, string SubCardName, string CardId, string SubCardId, string SerialNo)
        {
            if (SerialNo == "")
                return 0;

            try
            {
                this.cmd.Parameters.Clear();
                this.cmd.CommandText = "Insert Into CardRela(ReguNo,CardName,SubCardName,CardId,SubCardId,SerialNo)"
                + "   VALUES('" + ReguNo + "', " + this.AddParam(CardName) + "," + this.AddParam(SubCardName) + ",'" + CardId + "','" + SubCardId + "'," + this.AddParam(SerialNo) + ")";
                this.cmd.ExecuteNonQuery();
                return 1;
            }
            catch
            {
                return 0;
            }
        }
        //写入联接字段
        private int AddCardConnect(string Tab1,string Tab2)
        {
            // Records in TabShip, once per (gReguId, Tab1, Tab2), that two card tables join on
            // SerialNo. Returns 1 when inserted, 0 when a name is empty, the pair exists or an
            // error occurs.
            if (Tab1 == "" || Tab2 == "")
                return 0;
            string strText = "";
            Tab1 = "[" + Tab1 + "]";
            Tab2 = "[" + Tab2 + "]";
            try
            {
                this.cmd.CommandText = "select * from TabShip where ReguId='" + this.gReguId + "' and Tab1='" + Tab1 + "' and Tab2='" + Tab2 + "'";
                OleDbDataReader dr1 = cmd.ExecuteReader();
                if (dr1.Read())
                {
                    dr1.Close();
                    return 0;
                }
                dr1.Close();

                // Example: Tab1 "107T" and Tab2 "106R" give the condition
                // "[107T].SerialNo=[106R].SerialNo". The bracketed names are also what the
                // duplicate check compares.
                strText = Tab1 + ".SerialNo=" + Tab2 + ".SerialNo";

                this.cmd.CommandText = "Insert Into TabShip(ReguId,Tab1,ConnectString,Tab2)"
                + "   VALUES('" + this.gReguId + "','" +Tab1 + "', '" + strText + "','" + Tab2 + "')";
                this.cmd.ExecuteNonQuery();
                
                return 1;
            }
            catch
            {
                return 0;
            }

        }
        //清空数据库
        public int ClearDatabase()
        {
            //删除数据
            OleDbDataAdapter da = new OleDbDataAdapter();
            DataSet localDs = new DataSet();
            OleDbCommand cmd1;
            // Every statement below runs inside this one transaction, so on any failure the catch
            // rolls back and no table is left partly cleared.
            OleDbTransaction loTransaction = Cn.BeginTransaction();
            string DescTab="";
            string DetlTab="";

            try
            {
                cmd1 = this.Cn.CreateCommand();
                // A command on a connection with a pending transaction must be enlisted in it; the
                // adapter below reuses this command and so is enlisted as well.
                cmd1.Transaction = loTransaction;
                cmd1.CommandText = "Delete From ItemDesc ";
                cmd1.ExecuteNonQuery();
                cmd1.CommandText = "Delete From ItemDetl ";
                cmd1.ExecuteNonQuery();
                cmd1.CommandText = "Delete From CadBom ";
                cmd1.ExecuteNonQuery();
                cmd1.CommandText = "Delete From ItemRegu ";
                cmd1.ExecuteNonQuery();
                cmd1.CommandText = "Delete From ItemRpt ";
                cmd1.ExecuteNonQuery();

                cmd1.CommandText = "Delete From ItemCard ";
                cmd1.ExecuteNonQuery();


                cmd1.CommandText = "Delete From ItemFile ";
                cmd1.ExecuteNonQuery();

                cmd1.CommandText = "Delete From CardRela ";
                cmd1.ExecuteNonQuery();

                cmd1.CommandText = "Delete From TabShip ";
                cmd1.ExecuteNonQuery();

 

                cmd1.CommandText = "Delete From 刀具明细 ";
                cmd1.ExecuteNonQuery();

                cmd1.CommandText = "Delete From 夹具明细 ";
                cmd1.ExecuteNonQuery();
                cmd1.CommandText = "Delete From 量具明细 ";
                cmd1.ExecuteNonQuery();
                cmd1.CommandText = "Delete From 辅料明细 ";
                cmd1.ExecuteNonQuery();
                cmd1.CommandText = "Delete From 工装明细 ";
                cmd1.ExecuteNonQuery();

                DescTab = "";
                DetlTab = "";


                // Card tables are created per template, so their names are read from CardDesc and
                // each table is emptied in turn. The tables themselves stay.
                cmd1.CommandText = "select distinct b.DescTab,b.DetlTab from CardDesc b ";
                da.SelectCommand = cmd1;
                da.Fill(localDs, "ReguData");
                foreach (DataRow localRow in localDs.Tables["ReguData"].Rows)
                {
                    DescTab = localRow["DescTab"].ToString();
                    DetlTab = localRow["DetlTab"].ToString();
                    cmd1.CommandText = "delete from  [" + DescTab + "] ";
                    cmd1.ExecuteNonQuery();
                    cmd1.CommandText = "delete from  [" + DetlTab + "] ";
                    cmd1.ExecuteNonQuery();

                }

                //清空报表数据
                cmd1.CommandText = "select distinct b.DescTab,b.DetlTab from RptDesc b where Len(b.rptid)=16";
                // Report tables are taken from RptDesc rows whose rptid is exactly 16 characters
                // long, and emptied the same way.
                da.SelectCommand = cmd1;
                da.Fill(localDs, "RptData");
                foreach (DataRow localRow in localDs.Tables["RptData"].Rows)
                {
                    DescTab = localRow["DescTab"].ToString();
                    DetlTab = localRow["DetlTab"].ToString();
                    cmd1.CommandText = "delete from  [" + DescTab + "] ";
                    cmd1.ExecuteNonQuery();
                    cmd1.CommandText = "delete from  [" + DetlTab + "] ";
                    cmd1.ExecuteNonQuery();

                }

                // Commit is reached only after every delete above has succeeded.
                loTransaction.Commit();
                return 1;
            }
            catch
            {
                loTransaction.Rollback();
                return 0;
            }
        }

        //清空工艺规程数据
        private int ClearReguData(string ReguNo)
        {
            // Deletes all stored rows of one plan instance: both tables of each sub card and
            // process card, the fixed tool tables, and its ItemCard and CardRela rows. This runs
            // without a transaction, so a failure part way leaves the earlier deletes done and
            // returns 0.
            OleDbDataAdapter da = new OleDbDataAdapter();
            DataSet localDs = new DataSet();
            string DescTab;
            string DetlTab;

            try
            {
                DescTab = "";
                DetlTab = "";
                //刪除工艺文件卡
                this.cmd.CommandText = "select distinct b.DescTab,b.DetlTab from CardRela a,CardDesc b  where a.SubCardId=b.CardId and a.ReguNo='" + ReguNo + "'";
                da.SelectCommand = cmd;
                da.Fill(localDs, "ReguData");
                foreach (DataRow localRow in localDs.Tables["ReguData"].Rows)
                {
                    DescTab = localRow["DescTab"].ToString();
                    DetlTab = localRow["DetlTab"].ToString();
                    cmd.CommandText = "delete from  [" + DescTab + "]  where ReguNo='" + ReguNo + "'";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "delete from  [" + DetlTab + "]  where ReguNo='" + ReguNo + "'";
                    cmd.ExecuteNonQuery();

                }
                // This Fill appends to the same ReguData table. The loop therefore also revisits
                // the sub-card tables; the repeated deletes find nothing left.
                this.cmd.CommandText = "select distinct b.DescTab,b.DetlTab from ItemCard a,CardDesc b  where a.CardId=b.CardId and a.ReguNo='" + ReguNo + "'";
                da.SelectCommand = cmd;
                da.Fill(localDs, "ReguData");
                foreach (DataRow localRow in localDs.Tables["ReguData"].Rows)
                {
                    DescTab = localRow["DescTab"].ToString();
                    DetlTab = localRow["DetlTab"].ToString();
                    cmd.CommandText = "delete from  [" + DescTab + "]  where ReguNo='" + ReguNo + "'";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "delete from  [" + DetlTab + "]  where ReguNo='" + ReguNo + "'";
                    cmd.ExecuteNonQuery();

                }

                // The five fixed detail tables filled by InputCxpSubCardDetl are cleared by ReguNo
                // too.
                this.cmd.CommandText = "Delete From 刀具明细 Where ReguNo='" + ReguNo + "'";
                this.cmd.ExecuteNonQuery();

                this.cmd.CommandText = "Delete From 夹具明细 Where ReguNo='" + ReguNo + "'";
                this.cmd.ExecuteNonQuery();
                this.cmd.CommandText = "Delete From 量具明细 Where ReguNo='" + ReguNo + "'";
                this.cmd.ExecuteNonQuery();
                this.cmd.CommandText = "Delete From 辅料明细 Where ReguNo='" + ReguNo + "'";
                this.cmd.ExecuteNonQuery();
                this.cmd.CommandText = "Delete From 工装明细 Where ReguNo='" + ReguNo + "'";
                this.cmd.ExecuteNonQuery();

                this.cmd.CommandText = "Delete From ItemCard Where ReguNo='" + ReguNo + "'";
                this.cmd.ExecuteNonQuery();

                this.cmd.CommandText = "Delete From CardRela Where ReguNo='" + ReguNo + "'";
                this.cmd.ExecuteNonQuery();

                return 1;
            }
            catch
            {
                return 0;
            }

        }

        //添加参数, 返回它在SQL中的标记
        private string AddParam(object Value)
        {
            // OleDb placeholders are positional ("?"), so each value must be added in the same
            // order as its "?" appears in the SQL. Every builder clears the parameters before
            // starting a statement.
            this.cmd.Parameters.AddWithValue("?", Value);
            return "?";
        }

        //判断字符串是否为数字类型
        private bool IsNumeric(string value)
        {
            // Uses double.Parse with the current culture, the same call the insert builders use
            // afterwards, so a value accepted here converts there.
            try
            {
                double.Parse(value);
                return true;
            }
            catch
            {
                return false;
            }
        }

		//标题栏输入函数
		private string InputHeaderData()
		{
			// Gets the header id, deletes its old ItemDesc row and inserts a new one from the
			// header fields. It returns the id, "" with error 501 when no id could be made, or ""
			// on exception.
			string TempItemId="";
			string tempStr = "";
			string tempStr1 = "";
			int nCount = 0;
            int i;
            CDItem item;
            System.Collections.ArrayList fldNameAry = new System.Collections.ArrayList();
            //生成程序Excel编号
            try
            {
                // A header without a Code gets "" here.
                TempItemId = this.GenSydatoSumEnCode(0);
                if (TempItemId == "")
                {
                    this.gErrorCode = 501;
                    return TempItemId;
                }
                //删除记录
                tempStr = "Delete from ItemDesc where PaperId='" + TempItemId + "'";
                // This DELETE runs even if the INSERT below is skipped, so a header with no mapped
                // values leaves no ItemDesc row.
                this.cmd.CommandText = tempStr;
                this.cmd.ExecuteNonQuery();

                //生成新记录
                this.cmd.Parameters.Clear();
                tempStr = "INSERT INTO Itemdesc( PaperId,ProdCode ";
                // gProdCode is the first parameter, matching ProdCode as the first column after
                // PaperId.
                tempStr1 = "  VALUES('" + TempItemId + "'," + this.AddParam(this.gProdCode);
                nCount = 0;
                for (i = 0; i < this.Header.mCol.Count; i++)
                {
                    item = (CDItem)this.Header.mCol[i];
                    // Only items with a non-zero flag are written.
                    if (item.flag != 0)
                    {
                        // When several map items share a column, the first in mCol order supplies
                        // the value and later ones are skipped, which keeps the column list free
                        // of duplicates.
                        if (fldNameAry.Contains(item.FldName) == false)
                        {
                            //记录字段名
                            fldNameAry.Add(item.FldName);
                            nCount++;
                            tempStr += "," + item.FldName;
                            // Types 1 and 2 are numeric columns: a parsable value is sent as a
                            // double, anything else as a literal 0. Example: "12.5" becomes 12.5,
                            // and "abc" or "" becomes 0.
                            if (item.nType == 1 || item.nType == 2)
                            {
                                if (this.IsNumeric(item.Value))
                                    tempStr1 += "," + this.AddParam(double.Parse(item.Value));
                                else
                                    tempStr1 += ",0";
                            }
                            else
                                tempStr1 += "," + this.AddParam(item.Value);
                        }
                    }
                }
                tempStr += ")";
                tempStr1 += ")";
                tempStr += tempStr1;
                // Only runs when at least one field was added.
                if (nCount > 0)
                {
                    this.cmd.CommandText = tempStr;
                    this.cmd.ExecuteNonQuery();
                }
                return TempItemId;
            }
            catch
            {
                return "";
            }
        }

		//明细表输入函数
		private string InputDetlData(string ItemId,int Nh)
		{
			// Gets the detail item's id, replaces its ItemDetl row under ItemId (type 3, current
			// gItemSort) and advances gNh. Returns the child id, "" with error 502 when no id
			// could be made, or "" on exception.
			string TempDetlId="";
			string tempStr = "";
			string tempStr1 = "";
			System.Collections.ArrayList fldNameAry = new System.Collections.ArrayList();

			int nCount = 0;
			int i;
            CDItem item;
			try
			{
				TempDetlId=this.GenSydatoSumEnCode(1);
                if (TempDetlId == "")
                {
                    this.gErrorCode = 502;                    
                    return TempDetlId;
                }
   
                //删除记录
                tempStr = "Delete from ItemDetl where ItemId='" + ItemId+"' and ChildId='"+TempDetlId+"'";
                // Deleting the exact (parent, child) pair first makes a repeated item in one file,
                // or a re-import, replace the row instead of adding a second.
                this.cmd.CommandText = tempStr;
                this.cmd.ExecuteNonQuery();

                //生成新记录
                this.cmd.Parameters.Clear();
                // gItemSort is read after GenSydatoSumEnCode has set it for this item.
                tempStr = "INSERT INTO Itemdetl( ItemId , ChildId,ProdCode,ItemType,ItemSort  ";
				tempStr1 = "  VALUES('" + ItemId + "','"
					+ TempDetlId + "'," +this.AddParam(this.gProdCode) + ",3,"+this.gItemSort;
				nCount = 0;
				for(i = 0;i<this.DetlTab.mCol.Count; i++)
				{
					item=(CDItem)this.DetlTab.mCol[i];
					if(item.flag != 0)
					{
                        //判断字段是否重复
                        if (fldNameAry.Contains(item.FldName) == false)
                        {
                            //记录字段名
                            fldNameAry.Add(item.FldName);
                            nCount++;
                            tempStr += "," + item.FldName;
                            if (item.nType == 1 || item.nType == 2)
                            {
                                if (this.IsNumeric(item.Value))
                                    tempStr1 += "," + this.AddParam(double.Parse(item.Value));
                                else
                                    tempStr1 += ",0";
                            }
                            else
                                tempStr1 += "," + this.AddParam(item.Value);
                        }
					}
                   
				}

				tempStr += ")";
				tempStr1 += ")";
				tempStr += tempStr1;
				// Unlike the header, the row is inserted even with no mapped fields, since the
				// link itself is the data.
				this.cmd.CommandText = tempStr;
				this.cmd.ExecuteNonQuery();
                // The counters are updated only after a successful insert, so InputExbDetlTab's
                // gNh > 1 test means a row was stored.
                this.gNh = this.gNh + 1;
                this.gInputDetl = 1;
				return TempDetlId;
			}
			catch
			{
                return "";
            }
		}

         //传入文件名,读入数据
        public string InputCxpData(string txtFilename, string cxpFilename,int FileType)
		{
            // Imports one CXP process-document text dump. The common section fills CommonInfo, and
            // the plan section writes the plan and its cards. Returns gPaperId, set by
            // InputCommonDesc, or "" on an unexpected exception. Needs ConnectToDb and InitForCxp
            // first.
            string DataStr = "";

            try
            {
                this.gErrorCode = 0;

                this.gFileType = FileType;
                this.gFullPathFileName = cxpFilename;
                // Same file-name extraction as InputExbData; "D:\x\p.cxp" gives "p.cxp".
                this.gFileName = cxpFilename.Substring(cxpFilename.LastIndexOf("\\") + 1, cxpFilename.Length - cxpFilename.LastIndexOf("\\") - 1);
 
                //打开数据库连接
                this.cmd = Cn.CreateCommand();

                //打开文本文件
                this.gPaperId = "";
                // GB2312 reading relies on the code-pages provider registered in the constructor.
                this.txtReader = new StreamReader(txtFilename, System.Text.Encoding.GetEncoding("gb2312"));
                while ((DataStr = this.txtReader.ReadLine()) != null)
                {
                    // The common section has to come before the plan section, because the plan's
                    // name line reads CommonInfo in InputCommonDesc.
                    switch (DataStr)
                    {
                        case "[**开始公共信息**]":
                            this.InputCxpCommon();
                            break;
                        case "[**开始工艺规程信息**]":
                            this.InputCxpRegu();
                            break;
                        default:
                            break;
                    }
                }
                this.txtReader.Close();
                return this.gPaperId;
            }
            catch
            {
                if (this.txtReader != null)
                    this.txtReader.Close();
                return "";
            }
            finally
            {
                // Counts the attempt whether or not it succeeded.
                this.gFileCount++;
            }
        }

        //处理公共输入信息
        private string InputCxpCommon()
        {
            // Reads name=value lines into CommonInfo until the common end marker. Returns "1" at
            // the marker, "0" at end of file, or "" with error 1001 on exception.
            string FileLine = "";
            string[] myStr;
            //循环直至遇到终止符
            try
            {
                // Clears values left from the previous file before new ones are read.
                this.CommonInfo.Init();
                while ((FileLine = this.txtReader.ReadLine()) != null)
                {
                    if (FileLine == "[**结束公共信息**]")
                    {
                        return "1";
                    }

                    else if (FileLine != "")
                    {
                        //分解字符串
                        myStr = this.SplitString(FileLine);
                        // Lines without '=' give a single part and are skipped.
                        if (myStr.Length > 1)
                        {
                            this.CommonInfo.SetValue(myStr[0], myStr[1]);
                        }

                    }
                }
                return "0";
            }
            catch
            {
                this.gErrorCode = 1001;
                return "";
            }

		}

        //处理工艺规程输入
        private string InputCxpRegu()
        {
            // Reads one process plan. The name line creates the plan records, and each card start
            // marker hands the reader to InputCxpCard. Returns "1" at the end marker, "0" at end
            // of file, or "" on exception.
            string FileLine = "";
            string[] myStr;

            this.gReguName = "";
            this.gReguNo = "";

            //循环直至遇到终止符
            try
            {
                while ((FileLine = this.txtReader.ReadLine()) != null)
                {
                    // A card section before the name line runs with gReguNo empty, so its handlers
                    // stop with error 601.
                    if (FileLine == "[**开始工艺卡片信息**]")
                    {
                        this.InputCxpCard();
                    }
                    else if (FileLine == "[**结束工艺规程信息**]")
                    {
                        return "1";
                    }
                    else if (FileLine != "")
                    {
                        //分解字符串
                        myStr = this.SplitString(FileLine);
                        if (myStr.Length > 1)
                        {
                            if (myStr[0] == "工艺规程名称")
                            {
                                this.gReguName = myStr[1];
                                // InputCommonDesc assigns gPaperId, gReguId and gReguNo and writes
                                // ItemRegu. The ReguNo it returns is the same for a re-import of
                                // the same file or document.
                                this.gReguNo = this.InputCommonDesc(this.gPaperId, this.gDocItemId, this.gReguName);

                                // The old card data of this plan is deleted before the cards are
                                // read, so a re-import replaces rows instead of appending them.
                                if (this.gReguNo != "")
                                {
                                    //删除原有数据记录
                                    this.ClearReguData(this.gReguNo);
                                }
                            }
                        }

                    }
                }
                return "0";
            }
            catch
            {
                return "";
            }

		}

        //处理工艺卡片信息
        private string InputCxpCard()
        {
            // Reads one process card. The template line creates or finds the card tables, the name
            // line records ItemCard, and the nested sections fill the tables. Returns "1" at the
            // end marker, "0" at end of file, or "" on exception.
            this.gCardName = "";
            this.gCardId = "";
            this.gTableDesc = "";
            this.gTableDetl = "";
            string TempName = "";
            string[] myStr;
            string FileLine = "";
            //循环直至遇到终止符
            try
            {
                while ((FileLine = this.txtReader.ReadLine()) != null)
                {
                    // The description and detail sections use gTableDesc/gTableDetl, so they must
                    // follow the template line. They must also come before any sub card, which
                    // replaces those names.
                    if (FileLine == "[**开始工艺描述信息**]")
                    {
                        this.InputCxpProcessInfo();
                    }
                    else if (FileLine == "[**开始工艺明细信息**]")
                    {

                        this.InputCxpRouteInfo();
                    }
                    else if (FileLine == "[**开始工序卡片信息**]")
                    {
                        this.InputCxpSubCard();
                    }

                    else if (FileLine == "[**结束工艺卡片信息**]")
                    {
                        return "1";
                    }
                    else if (FileLine != "")
                    {
                        //分解字符串
                        myStr = this.SplitString(FileLine);
                        if (myStr.Length > 1)
                        {
                            if (myStr[0] == "卡片模板名称")
                            {
                                TempName = myStr[1];
                                // Process cards are type 1, whose tables get the H/R suffixes.
                                this.gCardId = this.AddCard(TempName,1);
                                // The process card's detail table is kept so that sub-card rows
                                // can later be joined to it.
                                gTabP = this.gTableDetl;
                                
                            }
                            else if (myStr[0] == "卡片名称")
                            {
                                // Uses the CardId from the template line, so that line must come
                                // first.
                                this.gCardName = myStr[1];
                                this.GenCxpCardNo(this.gReguNo,this.gCardId,this.gCardName);
                            }
                        }

                    }
                }
                return "0";
            }
            catch
            {
                return "";
            }

        }

        private string InputCxpSubCard()
        {
            // Reads one operation card. Its template line switches gTableDesc/gTableDetl to the
            // sub card's tables, the description gives gSerialNo, and the detail and tool sections
            // add rows. At the end marker the card is linked to its process card. Returns "1", "0"
            // at end of file, or "" on exception.
            this.gSerialNo = "";
            this.gTableDesc = "";
            this.gTableDetl = "";
            string SubCardId = "";
            string CardName = "";
            string TempName = "";
            string[] myStr;
            string FileLine = "";
            //循环直至遇到终止符
            try
            {
                while ((FileLine = this.txtReader.ReadLine()) != null)
                {
                    // Each start marker hands the reader to a parser that reads up to the given
                    // end markers. The second marker ends each row, the first ends the section.
                    switch (FileLine)
                    {
                        case "[**开始工序卡片描述信息**]":
                            this.InputCxpSubCardDesc();
                            break;

                        case "[**开始工序卡片明细信息**]":
                            // gTableDetl here is the sub card's detail table, set when this card's
                            // template line was read.
                            this.InputCxpSubCardDetl(this.gTableDetl, "[**结束工序卡片明细信息**]", "[**结束工步内容**]");                                
                            break;

                        case "[**开始刀具信息**]":
                            // The tool, fixture, gauge, tooling and auxiliary sections go to fixed
                            // tables of those names, not to per-template tables.
                            this.InputCxpSubCardDetl( "刀具明细", "[**结束刀具信息**]","[**结束刀具明细信息**]" );
                            break;
                        case "[**开始夹具信息**]":
                            this.InputCxpSubCardDetl("夹具明细", "[**结束夹具信息**]", "[**结束夹具明细信息**]");
                                
                            break;
                        case "[**开始量具信息**]":
                            this.InputCxpSubCardDetl("量具明细", "[**结束量具信息**]", "[**结束量具明细信息**]");
                                
                            break;
                        case "[**开始工装信息**]":
                            this.InputCxpSubCardDetl("工装明细", "[**结束工装信息**]", "[**结束工装明细信息**]");
                            break;
                        case "[**开始辅料信息**]":
                            this.InputCxpSubCardDetl("辅料明细", "[**结束辅料信息**]", "[**结束辅料明细信息**]");
                            break;

                        case "[**结束工序卡片信息**]":
                            // The link is written only if the description supplied a serial number
                            // (see AddCardRela).
                            this.AddCardRela(this.gReguNo, this.gCardName, CardName, this.gCardId, SubCardId, this.gSerialNo);
                            return "1";
                             
                        default:
                            break;
                    }
                    // Marker lines also reach this split, but they contain no '=' and are skipped.
                    if (FileLine != "")
                    {
                        //分解字符串
                        myStr = this.SplitString(FileLine);
                        if (myStr.Length > 1)
                        {
                            if (myStr[0] == "卡片模板名称")
                            {
                                TempName = myStr[1];
                                // Operation cards are type 2, whose tables get the S/T suffixes.
                                SubCardId = this.AddCard(TempName,2);
                                

                            }
                            else if (myStr[0] == "卡片名称")
                            {
                                CardName = myStr[1];
                                
                            }
                        }

                    }
                }
                return "0";
            }
            catch
            {
                return "";
            }

        }

        //处理工艺规程描述输入
        private string InputCxpSubCardDesc()
        {
            // Reads the operation card description into a map of the sub card's description table.
            // At the end marker it takes SerialNo from the map and stores the row. Returns "1",
            // "0" at end of file, "" with 601 without a plan, or "" with 1008 on exception.
            if (this.gReguNo == "")
            {
                this.gErrorCode = 601;                    
                return "";
            }

            // The map comes from the FldMap rows that AddCard registered under this table name.
            CDHash hash = this.GetCxpInputInfo(this.gTableDesc);
            string FileLine = "";
            string[] myStr;

            try
            {
                while ((FileLine = this.txtReader.ReadLine()) != null)
                {
                    if (FileLine == "[**结束工序卡片描述信息**]")
                    {
                        // gSerialNo is set here, so the detail and tool sections of the same card
                        // must come after the description to get this number.
                        this.gSerialNo = hash.GetValue("SerialNo");

                        this.InputCxpSubCardDescData(this.gReguNo, this.gSerialNo, this.gTableDesc, hash);
                        return "1";
                    }
                    else if (FileLine != "")
                    {
                        //分解字符串
                        myStr = this.SplitString(FileLine);
                        if (myStr.Length > 1)
                        {
                            hash.SetValue(myStr[0], myStr[1]);
                        }

                    }
                }
                return "0";
            }
            catch
            {
                this.gErrorCode = 1008;                    
                return "";
            }
        }

        //处理工艺描述信息输入
        private string InputCxpProcessInfo()
        {
            // Reads the process card description into a map of gTableDesc and stores it at the end
            // marker through InputCxpProcessDesc. Returns like InputCxpSubCardDesc.
            if (this.gReguNo == "")
            {
                this.gErrorCode = 601;
                return "";
            }

            // gTableDesc is the process card's description table only while no sub card has been
            // read in this card.
            CDHash hash = this.GetCxpInputInfo(this.gTableDesc);
            string FileLine = "";
            string[] myStr;

            //循环直至遇到终止符
            try
            {
                while ((FileLine = this.txtReader.ReadLine()) != null)
                {
                    if (FileLine == "[**结束工艺描述信息**]")
                    {
                        this.InputCxpProcessDesc(this.gReguNo, hash);
                        return "1";
                    }
                    else if (FileLine != "")
                    {
                        //分解字符串
                        myStr = this.SplitString(FileLine);
                        if (myStr.Length > 1)
                        {
                            hash.SetValue(myStr[0], myStr[1]);
                        }

                    }
                }
                return "0";
            }
            catch
            {

                this.gErrorCode = 1008;                    
                return "";
            }

        }

        //处理工艺明细信息输入
        private string InputCxpRouteInfo()
        {
            // Reads process-card operation rows. Each end-of-operation marker stores one row in
            // gTableDetl with its serial number, a zero-padded sort key and a 1-based row number,
            // then clears the map. Returns "1", "0" at end of file, "" with 601 without a plan, or
            // "" with 1008 on exception.
            if (this.gReguNo == "")
            {
                this.gErrorCode = 601;
                return "";
            }

            this.gExistSerial = 0;
            int i = 0;
            string TempV = "";
            // An operation without a SerialNo keeps the previous SNo, or "#" before the first
            // numbered operation.
            string sNo = "#";
            CDHash hash = this.GetCxpInputInfo(this.gTableDetl);
            string FileLine = "";
            string[] myStr;


            //循环直至遇到终止符
            try
            {
                while ((FileLine = this.txtReader.ReadLine()) != null)
                {
                    if (FileLine == "[**结束工艺明细信息**]")
                    {
                   
                        return "1";
                    }
        
                    else if (FileLine == "[**结束工序内容**]")
                    {
                        // Example: operations with SerialNo "5" and "10" give SNo "000005" and
                        // "000010", so text sorting on SNo follows the numbers, and RowNo 1 and 2.
                        TempV = hash.GetValue("SerialNo");
                        if (TempV != "")
                        {
                            sNo = this.GenSNo(TempV);
                            this.gExistSerial = 1;
                        }

                        // RowNo counts every stored block, numbered or not.
                        i++;
                        this.InputCxpCardRouteDetl(this.gReguNo, TempV, sNo, i, this.gTableDetl, hash);

                        // The map is cleared after each row so that values do not carry into the
                        // next operation.
                        hash.Init();
                    }
                    else if (FileLine != "")
                    {
                        //分解字符串
                        myStr = this.SplitString(FileLine);
                        if (myStr.Length > 1)
                        {
                            hash.SetValue(myStr[0], myStr[1]);
                        }

                    }
                }
                return "0";
            }
            catch
            {
                this.gErrorCode = 1008;                    
                return "";
            }

        }

        /// <summary>
        /// Left-pads with zeros to six characters. Example: "12" gives "000012". A value of six or
        /// more characters is returned unchanged.
        /// </summary>
        private string GenSNo(string SerialNo)
        {
            string sSerialNo = "";
            int mLen = SerialNo.Length;
            int i = 6-mLen;
            for (int j = 0; j < i; j++)
                sSerialNo += "0";
            sSerialNo += SerialNo;
            return sSerialNo;
        }


        //处理工艺明细信息输入
        private string InputCxpSubCardDetl(string TabName,string EndDesc,string SubEndDesc)
        {
            // Reads rows for one detail table, either the sub card's own table or a fixed tool
            // table. Each row end marker stores a row numbered from 1 with the current gSerialNo,
            // and the section end marker returns "1". Returns "0" at end of file, "" with 601
            // without a plan, or "" with 1008 on exception.
            if (this.gReguNo == "")
            {
                this.gErrorCode = 601;
                return "";
            }
            int i=0;
            // For fixed tables, the map comes from FldMap rows whose DescName is the fixed table
            // name.
            CDHash hash = this.GetCxpInputInfo(TabName);
            string FileLine = "";
            string[] myStr;

            try
            {
                while ((FileLine = this.txtReader.ReadLine()) != null)
                {
                    if (FileLine == EndDesc)
                    {

                        return "1";
                    }
                    else if (FileLine == SubEndDesc)
                    {
                        // Rows are numbered within this section only.
                        i++;
                        this.InputCxpRouteDetl(this.gReguNo, this.gSerialNo, i, TabName, hash);
                        hash.Init();
                    }
                    else if (FileLine != "")
                    {
                        //分解字符串
                        myStr = this.SplitString(FileLine);
                        if (myStr.Length > 1)
                        {
                            hash.SetValue(myStr[0], myStr[1]);
                        }

                    }
                }
                return "0";
            }
            catch
            {
                this.gErrorCode = 1008;                    
                return "";
            }

        }

  

        //输入公共描述信息
        private string InputCommonDesc(string sPaperId, string sDocId, string ReguName)
        {
            // Creates the records of one process plan from CommonInfo: part id (PaperId),
            // plan-type id, plan-instance id, optional product tree, ItemFile and ItemRegu. Sets
            // gPaperId, gReguId and gReguNo and returns gReguNo, or "" with 601/602 (or on
            // exception).
            if (ReguName == "")
            {
                this.gErrorCode = 601;                    
                return "";
            }

            // ProdCode, PartCode and PartName are re-read or defaulted below; ProdName is used
            // only for the product tree.
            string ProdCode = this.CommonInfo.GetValue("ProdCode");
            string ProdName = this.CommonInfo.GetValue("ProdName");
            string PartCode = this.CommonInfo.GetValue("PartCode");
            string PartName = this.CommonInfo.GetValue("PartName");
            
            string tempStr = "";
            string tempStr1 = "";
            string ParentPaperId = "";
            string PaperId="";

            int nCount = 0;
            int i;
            CDItem item;
            System.Collections.ArrayList fldNameAry = new System.Collections.ArrayList();
            // Cleared first, so gReguId is never left from a previous plan after an early return.
            this.gReguId = "";
            try
            {
                //关联CappData和产品的装配关系
                if (this.gCappDataAndPartRela == 0)
                {
                    // With the relation mode 0, a file without ProdCode uses the session's
                    // gProdCode as its product.
                    ProdCode = this.CommonInfo.GetValue("ProdCode");
                    if (ProdCode == "")
                        ProdCode = this.gProdCode;
                    PartCode = this.CommonInfo.GetValue("PartCode");
                    if (PartCode == "")
                    {
                        this.gErrorCode = 602;
                        return "";
                    }
                    //得到此PaperId,PaperId在此分配
                    PaperId = this.GenCxpPaperId(ProdCode, PartCode, PartName);
                }
                else
                {
                    // In code-only mode the part id depends only on PartCode, via the "#" branch
                    // of GenCxpPaperId.
                    PartCode = this.CommonInfo.GetValue("PartCode");
                    if (PartCode == "")
                    {
                        this.gErrorCode = 602;
                        return "";
                    }
                    //得到此PaperId,PaperId在此分配
                    PaperId = this.GenCxpPaperId("#", PartCode, "");
            
                }
                if (PaperId == "")
                {
                    this.gErrorCode = 602;
                    return "";
                }

                // Set before the plan ids, so the card handlers and InputCxpData's return see it
                // even if a later step fails.
                this.gPaperId = PaperId;

                //得到ReguId,ReguId在工艺规程标准中固定。
                this.gReguId = this.GenCxpReguId(ReguName);
                // ReguId is shared by every plan with the same name; ReguNo below is unique per
                // part, plan type and file or document.
                if (this.gReguId == "")
                {
                    this.gErrorCode = 601;                    
                    return "";
                }

                //得到ReguNo,ReguNo在每个工艺规程赋值中唯一
                this.gReguNo = this.GenCxpReguNo(PaperId, this.gReguId);
                // GenCxpReguNo reads gDocItemId and gFileName, so both must already describe the
                // current file.
                if (this.gReguNo == "")
                {
                    this.gErrorCode = 601;                    
                    return "";
                }

                //关联CappData和产品的装配关系
                if ( this.gGenProductTree == 1)
                {
                    // The product gets its own ItemEnCode id, using its code as both product and
                    // part code in mode 0, and the code alone otherwise.
                    if (this.gCappDataAndPartRela == 0)
                        //得到父亲的PaperId,ParentPaperId在此分配
                        ParentPaperId = this.GenCxpPaperId(ProdCode, ProdCode, ProdName);
                    else
                        //得到父亲的PaperId,ParentPaperId在此分配
                        if (ProdCode != "")
                            ParentPaperId = this.GenCxpPaperId("#", ProdCode, "");

                    // The product row is added only when a product code is known; the root link
                    // uses "0" as parent.
                    if (ParentPaperId != "" && ProdCode != "")
                    {
                        this.AddPartToDb("0", ParentPaperId, ProdName, ProdCode, ProdCode);
                        // If the part is the product itself, no self-link is written.
                        if (PartCode != ProdCode)
                            this.AddPartToDb(ParentPaperId, PaperId, PartName, PartCode, ProdCode);

                    }

                }



                //删除记录
                tempStr = "Delete from ItemRegu where ReguNo='" + this.gReguNo + "'";
                // Replaces the plan row so that a re-import keeps one ItemRegu row per ReguNo.
                cmd.CommandText = tempStr;
                cmd.ExecuteNonQuery();

                // The ItemFile row is keyed by part and plan type, not by ReguNo.
                this.AddDataFile(PaperId, this.gReguId,this.gFileName,this.gFullPathFileName,this.gFileType);
                
                //生成新记录
                this.cmd.Parameters.Clear();
                tempStr = "INSERT INTO ItemRegu(ReguNo, ItemId , ReguId,ItemDocId,FileName  ";
                // The fixed columns are followed by one column per flagged CommonInfo field, using
                // the same dedupe and numeric rules as InputHeaderData.
                tempStr1 = "  VALUES('" + this.gReguNo + "','" + PaperId + "','" + this.gReguId + "','" + this.gDocItemId + "'," + this.AddParam(this.gFileName);
                nCount = 0;
                for (i = 0; i < this.CommonInfo.mCol.Count; i++)
                {
                    item = (CDItem)this.CommonInfo.mCol[i];
                    if (item.flag != 0)
                    {
                        //判断字段是否重复
                        if (fldNameAry.Contains(item.FldName) == false)
                        {
                            //记录字段名
                            fldNameAry.Add(item.FldName);
                            nCount++;
                            tempStr += "," + item.FldName;
                            if (item.nType == 1 || item.nType == 2)
                            {
                                if (this.IsNumeric(item.Value))
                                    tempStr1 += "," + this.AddParam(double.Parse(item.Value));
                                else
                                    tempStr1 += ",0";
                            }
                            else
                                tempStr1 += "," + this.AddParam(item.Value);
                        }
                    }
                }
                tempStr += ")";
                tempStr1 += ")";
                tempStr += tempStr1;
                // The row is inserted even when no common field is flagged.
                cmd.CommandText = tempStr;
                cmd.ExecuteNonQuery();

                return this.gReguNo;
            }
            catch
            {
                
                return "";
            }
        }

		//输入工艺规程描述信息
		private string InputCxpProcessDesc(string ReguNo,CDHash hash)
		{
			// Stores the process card description row (ReguNo plus flagged fields) in gTableDesc,
			// not in a table passed as a parameter. Returns "" without a table name or on error.
			if(this.gTableDesc == "")	{
                return "";
			}
			string tempStr = "";
			string tempStr1 = "";

			int nCount = 0;
			int i;
            CDItem item;
            System.Collections.ArrayList fldNameAry = new System.Collections.ArrayList();
            try
            {
                this.cmd.Parameters.Clear();
                // The process description table has ReguNo as its key, so a second description for
                // the same plan in one import fails here; ClearReguData removes the old row before
                // a re-import.
                tempStr = "INSERT INTO [" + this.gTableDesc + "]( ReguNo  ";
                tempStr1 = "  VALUES('" + ReguNo + "'";
                nCount = 0;
                for (i = 0; i < hash.mCol.Count; i++)
                {
                    item = (CDItem)hash.mCol[i];
                    if (item.flag != 0)
                    {
                        //判断字段是否重复
                        if (fldNameAry.Contains(item.FldName) == false)
                        {
                            //记录字段名
                            fldNameAry.Add(item.FldName);
                            nCount++;
                            tempStr += "," + item.FldName;
                            if (item.nType == 1 || item.nType == 2)
                            {
                                if (this.IsNumeric(item.Value))
                                    tempStr1 += "," + this.AddParam(double.Parse(item.Value));
                                else
                                    tempStr1 += ",0";
                            }
                            else
                                tempStr1 += "," + this.AddParam(item.Value);
                        }
                    }
                }
                tempStr += ")";
                tempStr1 += ")";
                tempStr += tempStr1;
                cmd.CommandText = tempStr;
                cmd.ExecuteNonQuery();
                return "1";
            }
            catch
            {
                return "";
            }

        }
        //输入工艺卡片描述信息
        private string InputCxpCardRouteDetl(string ReguNo,string SerialNo,string SNo,int RowNo,string TabName,CDHash hash)
        {
            // Stores one process-card operation row in TabName. Returns "1", "" without a table
            // name, or "" on error.
            if (TabName == "")
            {
                return "";
            }
            string tempStr = "";
            string tempStr1 = "";

            int nCount = 0;
            int i;
            CDItem item;
            System.Collections.ArrayList fldNameAry = new System.Collections.ArrayList();
            try
            {
                this.cmd.Parameters.Clear();
                // The placeholders are SerialNo then SNo; ReguNo and RowNo are written into the
                // SQL text.
                tempStr = "INSERT INTO [" + TabName + "]( ReguNo,SerialNo,SNo,RowNo  ";
                tempStr1 = "  VALUES('" + ReguNo + "'," + this.AddParam(SerialNo) + "," + this.AddParam(SNo) + "," + RowNo;
                nCount = 0;
                for (i = 0; i < hash.mCol.Count; i++)
                {
                    // SerialNo is skipped here because it is already passed as a fixed column, and
                    // listing it twice would repeat a column.
                    item = (CDItem)hash.mCol[i];
                    //要排除工艺卡片中的序号对应
                    if (item.flag != 0 && item.FldName != "SerialNo")
                    {
                        //判断字段是否重复
                        if (fldNameAry.Contains(item.FldName) == false)
                        {
                            //记录字段名
                            fldNameAry.Add(item.FldName);
                            nCount++;
                            tempStr += "," + item.FldName;
                            if (item.nType == 1 || item.nType == 2)
                            {
                                if (this.IsNumeric(item.Value))
                                    tempStr1 += "," + this.AddParam(double.Parse(item.Value));
                                else
                                    tempStr1 += ",0";
                            }
                            else
                                tempStr1 += "," + this.AddParam(item.Value);
                        }
                    }
                }
                tempStr += ")";
                tempStr1 += ")";
                tempStr += tempStr1;
                // A block whose only value is its SerialNo adds no field, so no row is stored.
                if (nCount > 0)
                {
                    cmd.CommandText = tempStr;
                    cmd.ExecuteNonQuery();
                }

                return "1";
            }
            catch
            {
                return "";
            }

        }
        //输入工艺卡片描述信息
        private string InputCxpRouteDetl(string ReguNo, string SerialNo, int RowNo, string TabName, CDHash hash)
        {
            // Stores one row of a sub-card or tool table, and records its SerialNo join to the
            // process card's detail table. Returns "1", "" without a table name, or "" on error.
            if (TabName == "")
            {
                return "";
            }
            string tempStr = "";
            string tempStr1 = "";

            int nCount = 0;
            int i;
            CDItem item;
            System.Collections.ArrayList fldNameAry = new System.Collections.ArrayList();
            try
            {
                this.cmd.Parameters.Clear();
                // Unlike the process-card rows, these rows have no SNo column, and they are
                // inserted even when no field is mapped.
                tempStr = "INSERT INTO [" + TabName + "]( ReguNo,SerialNo,RowNo  ";
                tempStr1 = "  VALUES('" + ReguNo + "'," + this.AddParam(SerialNo) + "," + RowNo;
                nCount = 0;
                for (i = 0; i < hash.mCol.Count; i++)
                {
                    item = (CDItem)hash.mCol[i];
                    if (item.flag != 0 && item.FldName != "SerialNo")
                    {
                        //判断字段是否重复
                        if (fldNameAry.Contains(item.FldName) == false)
                        {
                            //记录字段名
                            fldNameAry.Add(item.FldName);
                            nCount++;
                            tempStr += "," + item.FldName;
                            if (item.nType == 1 || item.nType == 2)
                            {
                                if (this.IsNumeric(item.Value))
                                    tempStr1 += "," + this.AddParam(double.Parse(item.Value));
                                else
                                    tempStr1 += ",0";
                            }
                            else
                                tempStr1 += "," + this.AddParam(item.Value);
                        }
                    }
                }
                tempStr += ")";
                tempStr1 += ")";
                tempStr += tempStr1;
                cmd.CommandText = tempStr;
                cmd.ExecuteNonQuery();

                
                // A join is recorded only when the process card had numbered operations and this
                // row has a number. AddCardConnect itself skips pairs already stored for this plan
                // type.
                if(this.gExistSerial == 1 && SerialNo !="")
                    this.AddCardConnect(TabName,this.gTabP);

                return "1";
            }
            catch
            {
                return "";
            }

        }

        //输入工艺卡片描述信息
        private string InputCxpSubCardDescData(string ReguNo, string SerialNo,string TabName, CDHash hash)
        {
            // Stores the operation card description row, with SerialNo as a fixed column, and
            // records the same SerialNo join as InputCxpRouteDetl.
            if (TabName == "")
            {
                return "";
            }
            string tempStr = "";
            string tempStr1 = "";

            int nCount = 0;
            int i;
            CDItem item;
            System.Collections.ArrayList fldNameAry = new System.Collections.ArrayList();
            try
            {
                this.cmd.Parameters.Clear();
                tempStr = "INSERT INTO [" + TabName + "]( ReguNo,SerialNo  ";
                tempStr1 = "  VALUES('" + ReguNo + "'," + this.AddParam(SerialNo);
                nCount = 0;
                for (i = 0; i < hash.mCol.Count; i++)
                {
                    item = (CDItem)hash.mCol[i];
                    if (item.flag != 0 && item.FldName != "SerialNo")
                    {
                        //判断字段是否重复
                        if (fldNameAry.Contains(item.FldName) == false)
                        {
                            //记录字段名
                            fldNameAry.Add(item.FldName);
                            nCount++;
                            tempStr += "," + item.FldName;
                            if (item.nType == 1 || item.nType == 2)
                            {
                                if (this.IsNumeric(item.Value))
                                    tempStr1 += "," + this.AddParam(double.Parse(item.Value));
                                else
                                    tempStr1 += ",0";
                            }
                            else
                                tempStr1 += "," + this.AddParam(item.Value);
                        }
                    }
                }
                tempStr += ")";
                tempStr1 += ")";
                tempStr += tempStr1;
                cmd.CommandText = tempStr;
                cmd.ExecuteNonQuery();

                // Joins the sub-card description table to the process card detail table gTabP.
                if (this.gExistSerial == 1 && SerialNo != "")
                    this.AddCardConnect(TabName, this.gTabP);

                return "1";
            }
            catch
            {
                return "";
            }

        }


        /// <summary>
        /// Loads the column map for XML import from SydatoPartConfig.XML in the application base
        /// directory. Returns 1 or 0.
        /// </summary>
        public int InitForXMLProduct()
        {
            string TabName;
            string FldName;
            string MapName;

            System.Data.DataSet ds;

            // The path is relative to the application base directory, not to the current
            // directory.
            string strFile = AppDomain.CurrentDomain.BaseDirectory + "SydatoPartConfig.XML";
            
            DataRow dr;

            try
            {
                // DetlTab is replaced, so the EXB detail map is gone until InitForExb runs again.
                this.DetlTab = new CDHash();
                TabName = "ItemDetl";
                FldName = "";
                MapName = "";
                this.gAssemblyCodeMap = "";
                ds = new System.Data.DataSet();
                ds.ReadXml(strFile);
                // Only the first PARTCONFIG row is read: each column name is an ItemDetl field and
                // its value is the PARTLIST column that holds it.
                dr = ds.Tables["PARTCONFIG"].Rows[0];

               foreach (System.Data.DataColumn dc in ds.Tables["PARTCONFIG"].Columns)
               {
                   FldName = dc.ColumnName;
                   MapName = dr[FldName].ToString().Trim();
                   // AssemblyCode is kept apart because it names the parent link, not a stored
                   // column.
                   if (FldName == "AssemblyCode")
                   {
                       this.gAssemblyCodeMap = MapName;
                   }
                   else
                       DetlTab.Add(TabName, FldName, MapName, 0);

                }
                return 1;

            }
            catch
            {
                return 0;
            }
        }
        
        /// <summary>
        /// Imports PARTLIST rows from an XML file as ItemDetl links. The parent id comes from the
        /// assembly code ("0" when blank) and the child id from code, name, spec and material, both
        /// through GetItemId. Returns 1 on success or when no Code column is mapped, 2 when no
        /// assembly column is mapped, and -1 on any exception.
        /// </summary>
        public int InputXMLProduct(string xmlFileName)
        {
            try
            {
                OleDbDataReader dr1;
                string tempStr = "";
                System.Data.DataSet ds = new System.Data.DataSet();
                ds.ReadXml(xmlFileName);
                string sql = "";
                string sql1 = "";
                string sql2 = "";

                string TempV = "";

                string Code = "";
                string Name = "";
                string Spec = "";
                string Material = "";


                string CodeField = "";
                string NameField = "";
                string SpecField = "";
                string MaterialField = "";

                string AssemblyCode = "";

                string ChildId = "";
                CDItem item;

                // Every id created here is scoped to the product "#", both in GetItemId's lookup
                // and in ProdCode.
                this.gProdCode = "#";
                this.gItemSort = -1;

                sql = "INSERT INTO Itemdetl( ItemId , ChildId,ProdCode,ItemType,ItemSort  ";

                // The column list follows mCol order; the VALUES loop below walks mCol in the same
                // order, so values line up with columns.
                for (int i = 0; i < this.DetlTab.mCol.Count; i++)
                {
                    item = (CDItem)this.DetlTab.mCol[i];
                    if (item.FldName == "Code")
                        CodeField = item.MapName;
                    else if (item.FldName == "Name")
                        NameField = item.MapName;
                    else if (item.FldName == "Spec")
                        SpecField = item.MapName;
                    else if (item.FldName == "Material")
                        MaterialField = item.MapName;
                    sql += "," + item.FldName;

                }
                sql += ")";


                //如果没有零件编号返回
                if (CodeField == "")
                    return 1;
                // Both checks come before any database work, so the returns 1 and 2 write nothing.
                if (this.gAssemblyCodeMap == "")
                    return 2;

   
                // A fresh command, since the parameter handling below relies on this.cmd.
                this.cmd = this.Cn.CreateCommand();

                //循环处理每一条记录
                foreach (DataRow drPart in ds.Tables["PARTLIST"].Rows)
				{
                    // Rows without a code are skipped entirely.
                    if (!drPart.IsNull(CodeField))
                    {
                        Code = drPart[CodeField].ToString().Trim();
                        // Name, Spec and Material are read without a mapping check. If one is not
                        // in the config, its column name is "", the indexer throws, and the whole
                        // import returns -1.
                        Name = drPart[NameField].ToString().Trim();
                        Spec = drPart[SpecField].ToString().Trim();
                        Material = drPart[MaterialField].ToString().Trim();

                        if (drPart.IsNull(this.gAssemblyCodeMap))
                        {
                            AssemblyCode = "";
                        }
                        else
                        {
                            // A non-null but blank assembly code also makes the row top level
                            // ("0").
                            AssemblyCode = drPart[this.gAssemblyCodeMap].ToString().Trim();
                        }
                        if (AssemblyCode == "")
                            TempV = "0";
                        else
                            TempV = this.GetItemId(AssemblyCode, "", "", "");
                        // An assembly referenced by code alone gets an id from a code-only match,
                        // so every row naming the same assembly code gets the same parent id.
                        ChildId = this.GetItemId(Code, Name, Spec, Material);
                        if (TempV != "" && ChildId != "")
                        {
                            // An existing (parent, child) pair is left untouched, so re-importing
                            // the same XML adds no duplicates.
                            tempStr = "SELECT ItemId from itemdetl where ItemId='" + TempV + "' and ChildId='" + ChildId + "'";
                            //按照算法查找
                            cmd.CommandText = tempStr;
                            dr1 = cmd.ExecuteReader();
                            if (dr1.Read())
                            {
                                dr1.Close();
                            }
                            else
                            {
                                dr1.Close();
                                this.cmd.Parameters.Clear();
                                // The parent id is written into the text before the loop below
                                // reuses TempV for cell values.
                                sql1 = "  VALUES('" + TempV + "','" + ChildId + "','" + this.gProdCode + "',3," + this.gItemSort;
                                for (int i = 0; i < this.DetlTab.mCol.Count; i++)
                                {
                                    // Every mapped column gets a parameter in mCol order, trimmed
                                    // as text; numeric types are not converted here.
                                    item = (CDItem)this.DetlTab.mCol[i];
                                    if (drPart.IsNull(CodeField))
                                        TempV = "";
                                    else
                                        TempV = drPart[item.MapName].ToString().Trim();
                                    sql1 += "," + this.AddParam(TempV);

                                }

                                sql1 += ")";
                                sql2 = sql + sql1;
                                cmd.CommandText = sql2;
                                cmd.ExecuteNonQuery();
                            }

                        }

                    }
                }
                // Returns 1 even if some rows were skipped because an id could not be made.
                return 1;

            }
            catch
            {
                return -1;
            }

        }
        //生成编码
        private string GetItemId(string Code, string Name, string Spec, string Material)
        {
            // Finds or creates an ItemEnCode id under gProdCode, matched by the non-empty Code,
            // Name, Material and Spec. New rows get Flag 1. Returns "" when Code, Name and
            // Material are all empty, or on error.
            string sItemId = "";
            string sql = "";
            string sql1 = "";

            int nCount = 0;
            long nItemId = 0;
            int flag=1;
            int Flag =0;
            

            //检查是否存在满足条件的记录
            try
            {
                this.cmd.Parameters.Clear();
                // gProdCode is written into the SQL text and then scopes both the lookup and the
                // insert.
                sql = "SELECT ItemId from itemencode where ProdCode='" + this.gProdCode + "'";
                if (Code != "")
                {

                    sql += " and ";
                    sql += "  Code=" + this.AddParam(Code);
                    Flag = 1;
                }

                if (Name != "")
                {

                    sql += " and ";
                    sql += "  Name=" + this.AddParam(Name);
                    Flag = 1;
                }
                // With Material but no Code or Name, empty Code and Name are required as well.
                // Example: ("", "", "", "Steel") matches Code='' and Name='' and Material='Steel'.
                if (Material != "")
                {
                    if (Flag == 0)
                    {
                        sql += " and ";
                        sql += "  Code=" + this.AddParam(Code);
                        sql += " and ";
                        sql += "  Name=" + this.AddParam(Name);
                    }
                    sql += " and ";
                    sql += "  Material=" + this.AddParam(Material);
                    Flag = 1;
                }
                // Spec alone is not enough to identify a part: ("", "", "M8", "") returns ""
                // before the query.
                if (Flag == 0)
                    return "";
                // Spec is added only after that test, so it narrows a match but never starts one.
                if (Spec != "")
                {
                    sql += " and ";
                    sql += "  Spec=" + this.AddParam(Spec);
                    Flag = 1;

                }
               
                //按照算法查找
                cmd.CommandText = sql;
                OleDbDataReader dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    sItemId = dr["ItemId"].ToString();
                    nCount = 1;
                }
                dr.Close();
                //如果没有此记录，则生成新的记录
                if (nCount == 0)
                {
                    //得到新的编号
                    cmd.CommandText = "SELECT MAX(ItemId) FROM  ItemEnCode";
                    // New ids follow the same MAX+1 / "1000000000000001" rule as the other encode
                    // methods.
                    dr = cmd.ExecuteReader();
                    if (dr.Read() && !dr.IsDBNull(0))
                    {
                        nItemId = (long.Parse(dr.GetString(0)) + 1);
                        sItemId = nItemId.ToString().Trim();
                    }
                    else
                    {
                        sItemId = "1000000000000001";
                    }
                    dr.Close();

                    //插入新的信息
                    this.cmd.Parameters.Clear();
                    sql = ""
                        + "Insert Into ItemEnCode(ItemId,ProdCode,Code,Name,Spec,Material,Flag)";
                    // Stores all four values, empty ones included, so a later code-only lookup
                    // with Name "" can match a row created here.
                    sql1 = ""
                        + "   VALUES('" + sItemId + "','" + this.gProdCode + "'," + this.AddParam(Code) + "," + this.AddParam(Name) + "," + this.AddParam(Spec) + "," + this.AddParam(Material) + "," + flag + ")";
                    sql += sql1;
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }

                return sItemId;
            }
            catch
            {
                return "";
            }

        }
    }

    
}
