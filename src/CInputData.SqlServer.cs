/*
 * Imports exported design data, read from GB2312 text files, into a SQL Server database over one
 * shared connection. Callers first open the connection with ConnectToDb and load field maps with
 * InitForExb or InitForCxp. They then call InputExbData or InputCxpData, each of which runs inside
 * one transaction and dispatches on marker lines. Section handlers share the StreamReader,
 * consuming lines until their own end marker, so the dispatcher resumes just after each section.
 * Values collect in CDHash field maps and are written by INSERT or UPDATE statements built from
 * the flagged items; numeric ids are looked up or taken as one more than a table's current
 * maximum. Most failures set gErrorCode and return an empty string instead of throwing.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;


namespace TellaDor
{
    /// <summary>
    /// AutoDual exposes the public fields and methods to COM clients through a dual interface, so
    /// renaming, removing or reordering public members changes the interface those clients bind to.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class CInputData
    {
        /// <summary>
        /// Created and opened by ConnectToDb; every database method goes through this connection,
        /// so ConnectToDb must succeed before any of them is called.
        /// </summary>
        public SqlConnection Cn;
        /// <summary>
        /// Shared command that InputExbData, InputCxpData and UpdateCappManProd replace; during an
        /// import it is bound to the import transaction, so the private helpers that reuse it run
        /// their statements inside that transaction. It is null until one of those three methods
        /// assigns it.
        /// </summary>
        private SqlCommand cmd;
        /// <summary>
        /// The open import file; each section handler keeps reading from it where the dispatcher
        /// stopped and returns after its end marker, so the dispatcher's loop continues just past
        /// the section.
        /// </summary>
        private StreamReader txtReader;
        /// <summary>
        /// Product code written into ItemDesc, ItemDetl and ItemEnCode rows and used to scope
        /// ItemEnCode lookups; GenSydatoSumEnCode returns an empty id while it is empty.
        /// </summary>
        public string gProdCode = "";
        /// <summary>
        /// Key for DocAttrib rows and for ItemRegu and ItemReguEnCode rows; InputExbData replaces
        /// an empty value with "#", while the cxp path uses it as given.
        /// </summary>
        public string gDocItemId = "";
        /// <summary>
        /// When non-empty, InputHeaderData updates this ItemDesc row instead of generating an id,
        /// and InputCxpRegu passes it to InputCommonDesc as the paper id; both import paths store
        /// the id they resolve back here.
        /// </summary>
        public string gPaperId = "";
        /// <summary>
        /// When 1, InputExbData runs even without gProdCode: the header's Code becomes the product
        /// code and the header item is linked as a top-level row under item "0".
        /// </summary>
        public int gProdAssembPaper = 0;
        /// <summary>
        /// Selects the id scheme: 0 makes header and detail ids numeric ItemEnCode ids, any other
        /// value makes composite text ids. GenCxpPaperId short-circuits only on exactly 1, so other
        /// non-zero values use its numeric lookup path while headers and details stay composite.
        /// </summary>
        public int gEnCode = 1;
        /// <summary>
        /// When 1, importing a header deletes all of its existing ItemDetl children; otherwise only
        /// children with PFlag=1 are deleted before the detail section is read.
        /// </summary>
        public int gClearDetl = 0;
        /// <summary>
        /// Cleared at the start of each InputExbData call and set to 1 by the first detail row
        /// InputDetlData writes, so callers can tell whether any detail row was imported.
        /// </summary>
        public int gInputDetl = 0;
        public int gVersion = 1;
        /// <summary>
        /// Last failure code; it starts at -1 and is only ever assigned on failure, so a later
        /// successful call leaves an earlier code in place.
        /// </summary>
        public int gErrorCode = -1;

        /// <summary>
        /// Header, DetlTab and CommonInfo are field maps built from FldMap rows by GetInputInfo;
        /// they are cleared with Init and refilled for each section or row.
        /// </summary>
        private CDHash Header;
        private CDHash DetlTab;
        private CDHash CommonInfo;
        /// <summary>
        /// Field names whose FldMap EnCode is 2; GenSydatoSumEnCode matches ItemEnCode rows on
        /// these fields. The lists are filled by InitForExb and never cleared, so a second
        /// InitForExb call appends the names again.
        /// </summary>
        private ArrayList DetlEnCodeAttrib = new ArrayList();
        private ArrayList HeaderEnCodeAttrib = new ArrayList();


        /// <summary>
        /// Row counter for the current detail section: set to 1 at its start and incremented after
        /// each row InputDetlData writes, so a value above 1 at the end means at least one child
        /// row was written.
        /// </summary>
        private int gNh = 0;
        /// <summary>
        /// 1 when the current Code is longer than two characters and starts with "GB" in any letter
        /// case, else 0. The id generators set it, and InputDetlData writes it to
        /// ItemDetl.ItemSort, so it must be computed before the insert.
        /// </summary>
        private int gItemSort = 0;
        /// <summary>
        /// Id of the header item of the current exb import; InputExbData clears it, InputExbHeader
        /// sets it, and the detail section refuses to run while it is empty.
        /// </summary>
        private string gItemId = "";
        /// <summary>
        /// Set to 1 once a route row in the current InputCxpRouteInfo section has a serial number;
        /// after that, sub-card rows with a serial number also record a TabShip link to gTabP.
        /// </summary>
        private int gExistSerial = 0;
        /// <summary>
        /// File name part of the cxp path, written to ItemRegu and ItemReguEnCode and used to look
        /// up ItemReguEnCode when gDocItemId is empty.
        /// </summary>
        private string gFileName = "";

        private string gReguName = "";
        private string gReguId = "";
        private string gCardId = "";
        private string gCardName = "";
        private string gReguNo = "";
        /// <summary>
        /// Serial number taken from the latest sub-card description section; sub-card detail rows,
        /// tool rows and the CardRela link use it.
        /// </summary>
        private string gSerialNo = "";
        /// <summary>
        /// Description and detail table names of the current card. AddCard fills them only when the
        /// card already exists in CardDesc; InputCxpCard and InputCxpSubCard clear them at their
        /// start.
        /// </summary>
        private string gTableDesc = "";
        private string gTableDetl = "";
        
        /// <summary>
        /// Detail table of the latest process card (template type 1); sub-card rows are linked to
        /// it in TabShip because gTableDetl is overwritten once a sub-card section starts.
        /// </summary>
        private string gTabP="";

        public CInputData()
        {

        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL string literal, for
        /// example a'b becomes a''b; null becomes an empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        //*****of Public Function InitForExb
        public int InitForExb()
        {
            // Loads the header and detail field maps and the lists of encoding fields for exb
            // imports. The loaders catch their own errors, so a failed query shows up as a null
            // map or a shorter list rather than a return of 0.
            try
            {
                Header = GetInputInfo("标题栏");
                DetlTab = GetInputInfo("明细表");
                GetHeaderEnCodeAttrib();
                GetDetlEnCodeAttrib();
                return 1;

            }
            catch
            {
                gErrorCode = 11;
                return 0;
            }

        }


        //*****of Public Function InitForCxp
        public int InitForCxp()
        {
            // Loads the common-information field map needed by InputCxpCommon and InputCommonDesc;
            // GetInputInfo returns null instead of throwing, so a failed query still returns 1
            // here with CommonInfo null.
            try
            {
                CommonInfo = GetInputInfo("公共信息");
                return 1;
            }
            catch
            {
                gErrorCode = 12;
                return 0;
            }

        }

        //*****of Public Function  ConnectToDb                      
        public int ConnectToDb(string ConectServer, string ConectDatabase, string ConectUser, string ConectPwd)
        {
            // The builder escapes each value into the connection string, so a server or password
            // containing ";" cannot add extra keywords; null arguments become empty values.
            Cn = new SqlConnection();
            SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder();
            csb.DataSource = ConectServer ?? "";
            csb.InitialCatalog = ConectDatabase ?? "";
            csb.UserID = ConectUser ?? "";
            csb.Password = ConectPwd ?? "";
            // With PersistSecurityInfo false, the password is removed from Cn.ConnectionString
            // once the connection opens.
            csb.PersistSecurityInfo = false;
            Cn.ConnectionString = csb.ConnectionString;
            try
            {
                Cn.Open();
                return 1;
            }
            catch
            {
                gErrorCode = 1;
                return 0;
            }
        }
        //*****of Public Function DisConnect
        public void DisConnect()
        {
            // Requires a prior ConnectToDb call, since Cn is created there.
            Cn.Close();
        }

        //*****of Public Function InputCappManProd               
        public void InputCappManProd()
        {
            SqlCommand sm;
            sm = Cn.CreateCommand();
            // Copies every row of itemdetl in the cappman database into this database's ItemDetl;
            // select * requires both tables to have the same column order and types. It runs on
            // its own command with no transaction, so it fails if called during an import.
            sm.CommandText = "Insert into ItemDetl select * from cappman.dbo.itemdetl";
            sm.ExecuteNonQuery();
        }

        //*****of Public Function UpdateCappManProd               
        public void UpdateCappManProd(string ProdId)
        {
            // Recursively renumbers the product tree below ProdId. For each child row it loads
            // Name, Code, Spec and Material into DetlTab, asks GenSydatoSumEnCode(1) for a numeric
            // id, rewrites every ItemId and ChildId equal to the old id, and then descends into
            // that child. It runs without a transaction, and an empty or non-numeric ItemType
            // throws out of the method.
            int itemType = 0;
            string Oldltemid;
            string Newltemid;
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            cmd = Cn.CreateCommand();
            // The rows are copied into the DataSet before any update runs, so renaming ids during
            // the loop does not disturb the rows being walked.
            cmd.CommandText = "select *  from itemdetl   where itemid = '" + SqlText(ProdId) + "'";
            da.SelectCommand = cmd;
            da.Fill(ds, "ItemDetl");
            foreach (DataRow drow0 in ds.Tables["ItemDetl"].Rows)
            {
                Oldltemid = drow0["ChildId"].ToString();
                if (!drow0.IsNull("Name"))
                {
                    DetlTab.SetFldValue("Name", drow0["Name"].ToString());
                }
                if (!drow0.IsNull("Code"))
                {
                    DetlTab.SetFldValue("Code", drow0["Code"].ToString());
                }
                if (!drow0.IsNull("Spec"))
                {
                    DetlTab.SetFldValue("Spec", drow0["Spec"].ToString());
                }
                if (!drow0.IsNull("Material"))
                {
                    DetlTab.SetFldValue("Material", drow0["Material"].ToString());
                }
                itemType = int.Parse(drow0["ItemType"].ToString());
                // For the top-level call the product code comes from the row before the id is
                // generated, because GenSydatoSumEnCode returns an empty id while gProdCode is
                // empty.
                if (ProdId == "0") gProdCode = drow0["Code"].ToString();
                Newltemid = GenSydatoSumEnCode(1);
                // Both updates are needed: the first renames the row where this item is a child,
                // and the second renames its own children's parent key. The recursive call then
                // finds those children under the new id; for example, rows under "P:A:1" are found
                // under the new numeric id.
                cmd.CommandText = "Update ItemDetl Set ChildId='" + SqlText(Newltemid) + "' where ChildId='" + SqlText(Oldltemid) + "'";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "Update ItemDetl Set ItemId='" + SqlText(Newltemid) + "' where ItemId='" + SqlText(Oldltemid) + "'";
                cmd.ExecuteNonQuery();
                // Clears the detail map so fields from this row do not carry into the next row's
                // id lookup.
                DetlTab.Init();
                // ItemType 3 rows are not expanded; every other type is treated as able to have
                // children.
                if (itemType != 3)
                {
                    UpdateCappManProd(Newltemid);
                }
            }
        }
        //******of Public Function InputExbData
        public string InputExbData(string txtFilename)
        {
            gInputDetl = 0;
            // With no product code and no assembly-paper flag, nothing is read and an empty id is
            // returned without touching the database.
            if (gProdCode == "" && gProdAssembPaper == 0)
            {
                return "";
            }
            if (gDocItemId == "") gDocItemId = "#";

            // The connection must be open, and only one transaction may be active on it, so
            // imports cannot overlap on one object.
            SqlTransaction tran = Cn.BeginTransaction();
            string strTemp = "";
            try
            {
                // A fresh command bound to the transaction is needed because SQL Server rejects
                // commands without a transaction while the connection has one open.
                cmd = Cn.CreateCommand();
                cmd.Transaction = tran;
                gItemId = "";
                // The file is decoded as GB2312; lines are matched whole and exactly against the
                // marker strings, so spaces around a marker make it an ordinary line.
                txtReader = new StreamReader(txtFilename, Encoding.GetEncoding("gb2312"));
                while ((strTemp = txtReader.ReadLine()) != null)
                {
                    switch (strTemp)
                    {
                        case "[**开始标题栏内容**]":
                            InputExbHeader();
                            break;
                        case "[**开始明细表内容**]":
                            InputExbDetlTab();
                            break;
                        default:
                            break;
                    }

                }
                // Section handlers catch their own exceptions and return empty strings, so the
                // statements that did succeed are committed. Only failures outside them, such as
                // opening the file, reach the rollback below.
                tran.Commit();
                txtReader.Close();
                return gItemId;
            }
            catch
            {
                tran.Rollback();
                if (txtReader != null) txtReader.Close();
                return "";
            }
        }

        //*****of Private Function InputExbHeader
        private string InputExbHeader()
        {
            // Reads key=value lines for the header until its end marker, keeping each non-empty
            // value in Header and in DocAttrib. At the end marker it writes the ItemDesc row,
            // clears old children and, for assembly papers, registers the item as a top-level
            // part.
            string strTemp = "";
            string attrName = "";
            string attrValue = "";
            int IStart = -1;


            try
            {
                // Deletes the document's existing attributes first, so re-importing the same
                // document replaces its attribute rows instead of doubling them.
                cmd.CommandText = "Delete from DocAttrib  where itemid='" + SqlText(gDocItemId) + "'";
                cmd.ExecuteNonQuery();
                Header.Init();
                while ((strTemp = txtReader.ReadLine()) != null)
                {
                    if (strTemp == "[**结束标题栏内容**]")
                    {
                        // For an assembly paper the header's own Code becomes the product code
                        // before InputHeaderData runs, since id generation and the ItemDesc insert
                        // use gProdCode.
                        if (gProdAssembPaper == 1) gProdCode = Header.GetValue("Code");
                        gItemId = InputHeaderData();
                        // Storing the id in gPaperId makes a later header section, or a later
                        // InputExbData call on this object, update this same ItemDesc row unless
                        // the caller clears gPaperId.
                        gPaperId = gItemId;
                        if (gItemId != "")
                        {
                            if (gClearDetl == 1)
                            {
                                cmd.CommandText = "delete from itemdetl where itemid='" + SqlText(gItemId) + "'";
                            }
                            else
                            {
                                cmd.CommandText = "delete from itemdetl where itemid='" + SqlText(gItemId) + "' and PFlag=1";
                            }
                            cmd.ExecuteNonQuery();
                            if (gProdAssembPaper == 1)
                                AddPartToDb("0", gItemId, Header.GetValue("Name"), gProdCode, gProdCode);
                        }
                        return gItemId;
                    }
                    else if (strTemp == "") { }
                    else
                    {
                        attrName = "";
                        attrValue = "";
                        // Only lines whose first "=" is after position 0 are used; the value is
                        // everything after the first "=", so "Name=A=B" gives Name with value
                        // "A=B", unlike SplitString, which would give "A".
                        IStart = strTemp.IndexOf("=");
                        if (IStart > 0)
                        {
                            attrName = strTemp.Substring(0, IStart);
                            attrValue = strTemp.Substring(IStart + 1, strTemp.Length - IStart - 1);
                            if (attrValue != "")
                            {
                                Header.SetValue(attrName, attrValue);
                                AddDocAttrib(gDocItemId, attrName, attrValue);
                            }

                        }
                    }
                }
            }
            catch
            {
                gErrorCode = 101;
                return "";
            }

            // Reached only if the file ends before the header's end marker; no ItemDesc row is
            // written in that case.
            return gItemId;
        }

        //*****of Private Function InputExbDetlTab
        private string InputExbDetlTab()
        {
            // Reads detail rows until the section end marker, writing one ItemDetl row per row end
            // marker through InputDetlData. It requires a header to have been imported earlier in
            // the same file, and returns the last child id written.
            string sourceTemp = "";
            string strTemp = "";
            string attrName = "";
            string attrValue = "";
            int IStart = -1;
            if (gItemId == "")
            {
                gErrorCode = 103;
                return sourceTemp;
            }
            gNh = 1;
            DetlTab.Init();


            try
            {
                while ((strTemp = txtReader.ReadLine()) != null)
                {
                    if (strTemp == "[**结束明细表内容**]")
                    {
                        // If any child row was written, the row where this item is itself a child,
                        // if typed 3, is changed to type 2, matching what UpdateItemType does for
                        // the whole table.
                        if (gNh > 1)
                        {
                            cmd.CommandText = "Update itemdetl Set ItemType=2 where  ChildId='" + SqlText(gItemId) + "' and ItemType=3";
                            cmd.ExecuteNonQuery();
                        }
                        return sourceTemp;
                    }
                    else if (strTemp == "[**结束明细表子项内容**]")
                    {
                        sourceTemp = InputDetlData(gItemId, gNh);
                        // Each row starts from a cleared map so values from the previous row are
                        // not written again.
                        DetlTab.Init();
                    }
                    else if (strTemp == "") { }
                    else
                    {
                        attrName = "";
                        attrValue = "";
                        IStart = strTemp.IndexOf("=");
                        if (IStart > 0)
                        {
                            attrName = strTemp.Substring(0, IStart);
                            attrValue = strTemp.Substring(IStart + 1, strTemp.Length - IStart - 1);
                            if (attrValue != "")
                                DetlTab.SetValue(attrName, attrValue);
                        }
                    }
                }
            }
            catch
            {
                gErrorCode = 102;
                return "";
            }
            return sourceTemp;
        }

        private int GetHeaderEnCodeAttrib()
        {
            SqlCommand cmd1;
            SqlDataReader dr1;
            try
            {
                cmd1 = Cn.CreateCommand();
                // Field names marked with EnCode 2 for the header; GenSydatoSumEnCode uses them,
                // in the order read, to build its match conditions.
                cmd1.CommandText = "select distinct  FldName from FldMap  where DescName='标题栏' and EnCode=2";
                dr1 = cmd1.ExecuteReader();
                while (dr1.Read())
                {
                    HeaderEnCodeAttrib.Add(dr1["FldName"].ToString());
                }
                dr1.Close();
                return 1;
            }
            catch
            {
                return 0;
            }

        }

        private int GetDetlEnCodeAttrib()
        {
            SqlCommand cmd1;
            SqlDataReader dr1;
            try
            {
                cmd1 = Cn.CreateCommand();
                cmd1.CommandText = "select distinct  FldName from FldMap  where DescName='明细表' and EnCode=2";
                dr1 = cmd1.ExecuteReader();
                while (dr1.Read())
                {
                    DetlEnCodeAttrib.Add(dr1["FldName"].ToString());
                }
                dr1.Close();
                return 1;
            }
            catch
            {
                return 0;
            }

        }

        public int UpdateItemType()
        {
            SqlCommand cmd1;
            try
            {
                cmd1 = Cn.CreateCommand();
                // Gives type 2 to every type-3 row whose child id also appears as a parent id,
                // meaning it has children of its own.
                cmd1.CommandText = "update ItemDetl  Set ItemType=2 where ItemType=3 and ChildId in(select itemid from itemdetl) ";
                cmd1.ExecuteNonQuery();
                return 1;
            }
            catch
            {
                return 0;
            }

        }

        public string GetProdCode(string ItemId)
        {
            SqlCommand cmd2;
            SqlDataReader dr2;
            string ProdCode = "";
            try
            {
                cmd2 = Cn.CreateCommand();
                // Finds the Code of the top-level row (parent "0") that has this item as its
                // child; if several match, the last row read wins, and no match gives an empty
                // string.
                cmd2.CommandText = "select Code from ItemDetl  where ItemId='0' and ChildId='" + SqlText(ItemId) + "'";
                dr2 = cmd2.ExecuteReader();
                while (dr2.Read())
                {
                    ProdCode = dr2["Code"].ToString();
                }
                dr2.Close();
                return ProdCode;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Finds or creates the numeric ItemEnCode id for the current header (flag 0) or detail row
        /// (flag 1). It builds a SELECT that matches on the encoding fields, takes the first match,
        /// and otherwise inserts a row with one more than the largest existing ItemId. On an
        /// existing detail match it also refreshes Flag and the non-empty descriptive fields.
        /// </summary>
        private string GenSydatoSumEnCode(int flag)
        {
            if (gProdCode == "") return "";
            //标题栏flag=0,明细表flag=1   
            string PaperId = "";
            string strTemp = "";
            string strField = "";
            string strFldContent = "";
            string aCode = "";
            string aName = "";
            string aSpec = "";
            string aMaterial = "";
            int i = 0;
            int nCount = 0;
            long tPaperId = 0;
            SqlDataReader dr3;
            try
            {
                gItemSort = 0;
                if (flag == 0)
                {
                    aCode = Header.GetValue("Code");
                }
                else
                {
                    aCode = DetlTab.GetValue("Code");
                }

                // Codes longer than two characters starting with GB in any case set gItemSort; a
                // code of exactly "GB" does not.
                if (aCode != "" && aCode.Length > 2)
                {
                    if (aCode.Substring(0, 2).ToUpper() == "GB")
                    {
                        gItemSort = 1;
                    }
                }

                if (gItemSort == 1)
                {
                    // GB-prefixed codes are matched against rows of every product, not just
                    // gProdCode, so one id is shared across products; other codes only match rows
                    // of the current product.
                    strTemp = "SELECT ItemId from itemencode where ProdCode<>''";
                }
                else
                {
                    strTemp = "SELECT ItemId from itemencode where ProdCode='" + SqlText(gProdCode) + "'";
                }
                if (flag == 0)
                {
                    // The index-0 entry opens "(((" and each later entry adds " and (...)"; the
                    // text appended after the loop closes the first group with the Flag test and
                    // adds the Code-only alternative. The statement parses only when the index-0
                    // entry contributes a condition, and a parse error ends in the catch with an
                    // empty id.
                    for (i = 0; i < HeaderEnCodeAttrib.Count; i++)
                    {
                        strField = HeaderEnCodeAttrib[i].ToString();
                        strFldContent = Header.GetValue(strField);
                        if (strField == "Code")
                        {
                            if (i == 0)
                            {
                                strTemp = strTemp + " and " + "(((" + strField + "='" + SqlText(strFldContent) + "')";
                            }
                            else
                            {
                                strTemp = strTemp + " and " + "(" + strField + "='" + SqlText(strFldContent) + "')";
                            }
                        }
                        else
                        {
                            // Non-Code fields only add a condition when the current value is
                            // non-empty, and stored rows with a null or empty value still match;
                            // an empty current value places no limit at all.
                            if (strFldContent != "")
                            {
                                if (i == 0)
                                {
                                    strTemp = strTemp + " and " + "(((" + strField + " is null" + " Or " + strField + " ='' Or " + strField + "='" + SqlText(strFldContent) + "')";
                                }
                                else
                                {
                                    strTemp = strTemp + " and " + "(" + strField + " is null" + " Or " + strField + " ='' Or " + strField + "='" + SqlText(strFldContent) + "')";
                                }
                            }
                        }
                    }
                    strFldContent = Header.GetValue("Code");
                    // Example with fields [Code, Name], Code X1, Name N and product P:
                    // ProdCode='P' and (((Code='X1') and (Name is null Or Name ='' Or Name='N')
                    // and Flag=0) Or (Code='X1' and Flag<>0)). Rows of the same kind must match
                    // every field, while rows of the other kind match on Code alone.
                    strTemp = strTemp + " and Flag=0) Or (Code='" + SqlText(strFldContent) + "' and Flag<>0))";
                }
                else
                {
                    for (i = 0; i < DetlEnCodeAttrib.Count; i++)
                    {
                        strField = DetlEnCodeAttrib[i].ToString();
                        strFldContent = DetlTab.GetValue(strField);
                        // On detail rows both Code and Name must match exactly, even when empty,
                        // while other fields use the looser test below.
                        if (strField == "Code" || strField == "Name")
                        {
                            if (i == 0)
                            {
                                strTemp = strTemp + " and " + "(((" + strField + "='" + SqlText(strFldContent) + "')";
                            }
                            else
                            {
                                strTemp = strTemp + " and " + "(" + strField + "='" + SqlText(strFldContent) + "')";
                            }
                        }
                        else
                        {
                            if (strFldContent != "")
                            {
                                if (i == 0)
                                {
                                    strTemp = strTemp + " and " + "(((" + strField + " is null" + " Or " + strField + " ='' Or " + strField + "='" + SqlText(strFldContent) + "')";
                                }
                                else
                                {
                                    strTemp = strTemp + " and " + "(" + strField + " is null" + " Or " + strField + " ='' Or " + strField + "='" + SqlText(strFldContent) + "')";
                                }
                            }
                        }
                    }
                    strFldContent = DetlTab.GetValue("Code");
                    strTemp = strTemp + " and Flag=1) Or (Code='" + SqlText(strFldContent) + "' and Flag<>1))";
                }
                if (flag == 0)
                {
                    strFldContent = Header.GetValue("Code");
                    aName = Header.GetValue("Name");
                    aSpec = Header.GetValue("Spec");
                    aMaterial = Header.GetValue("Material");
                }
                else
                {
                    strFldContent = DetlTab.GetValue("Code");
                    aName = DetlTab.GetValue("Name");
                    aSpec = DetlTab.GetValue("Spec");
                    aMaterial = DetlTab.GetValue("Material");
                }
                cmd.CommandText = strTemp;
                // Only the first matching row is used. The reader must be closed before the next
                // statement, because this connection does not enable MARS and allows one open
                // reader at a time.
                dr3 = cmd.ExecuteReader();
                if (dr3.Read())
                {
                    PaperId = dr3["ItemId"].ToString();
                    nCount = 1;
                }
                dr3.Close();
                if (nCount == 0)//ItemId不存在                              
                {
                    //PaperId赋值
                    cmd.CommandText = "SELECT MAX(ItemId) FROM  ItemEnCode";
                    dr3 = cmd.ExecuteReader();
                    // MAX over the text column is lexical, so the +1 rule relies on all ids having
                    // the same digit count; with 16-digit ids, 1000000000000009 becomes
                    // 1000000000000010. A non-numeric ItemId makes long.Parse throw, ending in the
                    // catch with an empty id.
                    if (dr3.Read() && !dr3.IsDBNull(0))
                    {
                        tPaperId = long.Parse(dr3.GetString(0)) + 1;
                        PaperId = tPaperId.ToString().Trim();
                    }
                    else
                    {
                        // Seed id used when ItemEnCode has no rows.
                        PaperId = "1000000000000001";
                    }
                    dr3.Close();

                    strTemp = "Insert Into ItemEnCode(ItemId,ProdCode,Code,Name,Spec,Material,Flag)";
                    strTemp = strTemp + "   VALUES('" + SqlText(PaperId) + "','" + SqlText(gProdCode) + "','"
                        + SqlText(strFldContent) + "','" + SqlText(aName) + "','"
                        + SqlText(aSpec) + "','" + SqlText(aMaterial) + "',"
                        + flag
                        + ")";
                    cmd.CommandText = strTemp;
                    cmd.ExecuteNonQuery();
                }
                else if (flag == 1)//ItemId存在
                {
                    // Reached only for detail rows that matched an existing id: the row is marked
                    // Flag 1 and only non-empty fields overwrite stored ones. A matched header id
                    // is returned without changes.
                    strTemp = "Update ItemEnCode set Flag=" + flag;
                    if (strFldContent != "")
                    {
                        strTemp = strTemp + ", Code='" + SqlText(strFldContent) + "'";

                    }
                    if (aName != "")
                    {
                        strTemp = strTemp + ", Name='" + SqlText(aName) + "'";

                    }
                    if (aSpec != "")
                    {
                        strTemp = strTemp + ", Spec='" + SqlText(aSpec) + "'";

                    }
                    if (aMaterial != "")
                    {
                        strTemp = strTemp + ", Material='" + SqlText(aMaterial) + "'";

                    }
                    strTemp = strTemp + "  where ItemId='" + SqlText(PaperId) + "'";
                    cmd.CommandText = strTemp;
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
        /// Builds a readable composite id without touching the database: the product code, then the
        /// code (with name and spec in parentheses for GB codes) or ":###" plus the name, then the
        /// version. For product P1, code GB70, name Bolt, spec M6 and version 1 the id is
        /// "P1:GB70(BoltM6):1"; for code A-01 it is "P1:A-01:1".
        /// </summary>
        private string GenSydatoCappManEnCode(int flag)
        {
            string ItemId = "";
            string aCode = "";
            string aName = "";
            string aSpec = "";
            string aMaterial = "";
            gItemSort = 0;
            try
            {
                ItemId = gProdCode;
                if (flag == 0)
                {
                    aCode = Header.GetValue("Code");
                    aName = Header.GetValue("Name");
                    aSpec = Header.GetValue("Spec");
                    aMaterial = Header.GetValue("Material");
                }
                else
                {
                    aCode = DetlTab.GetValue("Code");
                    aName = DetlTab.GetValue("Name");
                    aSpec = DetlTab.GetValue("Spec");
                    aMaterial = DetlTab.GetValue("Material");
                }
                if (aCode != "")
                {
                    ItemId = ItemId + ":" + aCode;
                    if (aCode.Length > 2)
                    {
                        if (aCode.Substring(0, 2).ToUpper() == "GB")
                        {
                            ItemId = ItemId + "(" + aName + aSpec + ")";
                            gItemSort = 1;
                        }
                    }
                }
                else
                {
                    // Without a code the name alone identifies the item, so two code-less items
                    // with the same name get the same id.
                    ItemId = ItemId + ":###" + aName;
                }
                ItemId = ItemId + ":" + gVersion;
                return ItemId;
            }
            catch
            {
                return "";
            }
        }

        //生成工艺规程中卡片的ItemId
        private string GenCxpPaperId(string ProdCode, string PartCode, string PartName)
        {
            string PaperId = "";
            string strTemp = "";
            string strFldContent = "";
            int flag = 2;
            int nCount = 0;
            long tPaperId = 0;
            SqlDataReader dr4;
            // With gEnCode 1, card paper ids take the readable form ProdCode:PartCode:1 and no
            // ItemEnCode row is written. This matches the version-1 form of
            // GenSydatoCappManEnCode only when gVersion is 1.
            if (gEnCode == 1)
            {
                PaperId = ProdCode + ":" + PartCode + ":1";
                return PaperId;
            }
            try
            {
                // Looks first for a row matching product, part code and, when given, part name,
                // then falls back to product and code alone, so a renamed part keeps its existing
                // id.
                strTemp = "SELECT ItemId from itemencode where ProdCode='" + SqlText(ProdCode) + "' and Code='" + SqlText(PartCode) + "'";

                if (PartName != "")
                {
                    strFldContent = "  and  Name='" + SqlText(PartName) + "'";
                    strTemp = strTemp + strFldContent;
                }
                cmd.CommandText = strTemp;
                dr4 = cmd.ExecuteReader();
                if (dr4.Read())
                {
                    PaperId = dr4["ItemId"].ToString();
                    nCount = 1;
                }
                dr4.Close();
                if (nCount == 0 && PartName != "")
                {
                    strTemp = "SELECT ItemId from itemencode where ProdCode='" + SqlText(ProdCode) + "' and Code='" + SqlText(PartCode) + "'";
                    cmd.CommandText = strTemp;
                    dr4 = cmd.ExecuteReader();
                    if (dr4.Read())
                    {
                        PaperId = dr4["ItemId"].ToString();
                        nCount = 1;
                    }
                    dr4.Close();
                }
                if (nCount == 0)//不存在
                {
                    //PaperId赋值
                    cmd.CommandText = "SELECT MAX(ItemId) FROM  ItemEnCode";
                    dr4 = cmd.ExecuteReader();
                    if (dr4.Read() && !dr4.IsDBNull(0))
                    {
                        tPaperId = long.Parse(dr4.GetString(0)) + 1;
                        PaperId = tPaperId.ToString().Trim();
                    }
                    else
                    {
                        PaperId = "1000000000000001";
                    }
                    dr4.Close();

                    // New card-paper ids are stored with Flag 2, separate from the 0 and 1 used by
                    // GenSydatoSumEnCode.
                    strTemp = "Insert Into ItemEnCode(ItemId,ProdCode,Code,Name,Flag";
                    strFldContent = "   VALUES('" + SqlText(PaperId) + "','" + SqlText(ProdCode) + "','"
                        + SqlText(PartCode) + "','" + SqlText(PartName) + "',"
                        + flag
                        ;
                    strTemp = strTemp + ")";
                    strFldContent = strFldContent + ")";
                    strTemp = strTemp + strFldContent;
                    cmd.CommandText = strTemp;
                    cmd.ExecuteNonQuery();
                }

                return PaperId;
            }
            catch
            {
                return "";
            }
        }


        //生成产品文件中规程的ItemId
        private string GenCxpReguNo(string PaperId, string ReguId)
        {
            // Finds or creates the numeric ItemReguEnCode id for one procedure of one paper within
            // one source. The source is the cxp file name when gDocItemId is empty and gDocItemId
            // otherwise, while a new row stores both values.
            string ReguNo = "";
            string strTemp = "";
            string strFldContent = "";
            int nCount = 0;
            long tReguNo = 0;
            SqlDataReader dr5;
            try
            {
                strTemp = "SELECT Id from itemreguencode where ItemId='" + SqlText(PaperId) + "' and ReguId='" + SqlText(ReguId) + "'";
                if (gDocItemId == "")
                    strTemp = strTemp + " and FileName='" + SqlText(gFileName) + "'";
                else
                    strTemp = strTemp + " and ItemDocId='" + SqlText(gDocItemId) + "'";
                cmd.CommandText = strTemp;
                dr5 = cmd.ExecuteReader();
                if (dr5.Read())
                {
                    ReguNo = dr5["Id"].ToString();
                    nCount = 1;
                }
                dr5.Close();
                if (nCount == 0)//ItemId不存在
                {
                    // New ids follow the same lexical MAX-plus-one rule and seed as ItemEnCode
                    // ids.
                    cmd.CommandText = "SELECT MAX(Id) FROM  ItemReguEnCode";
                    dr5 = cmd.ExecuteReader();
                    if (dr5.Read() && !dr5.IsDBNull(0))
                    {
                        tReguNo = long.Parse(dr5.GetString(0)) + 1;
                        ReguNo = tReguNo.ToString().Trim();
                    }
                    else
                    {
                        ReguNo = "1000000000000001";
                    }
                    dr5.Close();
                    strTemp = "Insert Into ItemReguEnCode(Id,ItemId,ReguId,ItemDocId,FileName";
                    strFldContent = "   VALUES('" 
                        + SqlText(ReguNo) + "','"
                        + SqlText(PaperId) + "','" 
                        + SqlText(ReguId) + "','"
                        + SqlText(gDocItemId) + "','"
                        + SqlText(gFileName) + "'";                        
                    strTemp = strTemp + ")";
                    strFldContent = strFldContent + ")";
                    strTemp = strTemp + strFldContent;
                    cmd.CommandText = strTemp;
                    cmd.ExecuteNonQuery();
                }
                return ReguNo;
            }
            catch
            {
                return "";
            }
        }

         //生成规程名称的ReguId
        private string GenCxpReguId(string ReguName)
        {
            // Returns the ReguDesc id for a procedure name, inserting the name with the next id
            // when it is not yet present, so each distinct name gets one id.
            string ReguId = "";
            string strTemp = "";
            string strFldContent = "";
            int nCount = 0;
            long tReguId = 0;
            SqlDataReader dr5;
            try
            {
                strTemp = "SELECT ReguId from ReguDesc where Name='" + SqlText(ReguName) + "'";
                cmd.CommandText = strTemp;
                dr5 = cmd.ExecuteReader();
                if (dr5.Read())
                {
                    ReguId = dr5["ReguId"].ToString();
                    nCount = 1;
                }
                dr5.Close();
                if (nCount == 0)//ItemId不存在
                {
                    cmd.CommandText = "SELECT MAX(ReguId) FROM  ReguDesc";
                    dr5 = cmd.ExecuteReader();
                    if (dr5.Read() && !dr5.IsDBNull(0))
                    {
                        tReguId = long.Parse(dr5.GetString(0)) + 1;
                        ReguId =tReguId.ToString().Trim();
                    }
                    else
                    {
                        ReguId = "1000000000000001";
                    }
                    dr5.Close();
                    strTemp = "Insert Into ReguDesc(ReguId,Name";
                    strFldContent = "   VALUES('" + SqlText(ReguId) + "','" + SqlText(ReguName) + "'";
                    strTemp = strTemp + ")";
                    strFldContent = strFldContent + ")";
                    strTemp = strTemp + strFldContent;
                    cmd.CommandText = strTemp;
                    cmd.ExecuteNonQuery();
                }
                return ReguId;
            }
            catch
            {
                return "";
            }
        }

        //将Card添加到ItemCard中
        private string GenCxpCardNo(string ReguNo, string CardId, string CardName)
        {
            string strTemp = "";
            string strFldContent = "";
            int nCount = 0;
            SqlDataReader dr6;

            try
            {
                // Inserts the ItemCard link only when no row with the same procedure, card id and
                // card name exists, so repeated card lines add no duplicates. It returns ReguNo
                // whether or not a row was added, and an empty string on error.
                strTemp = "SELECT ReguNo from itemcard where ReguNo='" + SqlText(ReguNo) + "' and CardId='" + SqlText(CardId) + "'";
                strTemp = strTemp + " and CardName='" + SqlText(CardName) +"'";
                cmd.CommandText = strTemp;
                dr6 = cmd.ExecuteReader();
                if (dr6.Read())
                {
                    nCount = 1;
                }
                dr6.Close();
                if (nCount == 0)//ItemId不存在
                {
                    strTemp = "Insert Into ItemCard(ReguNo,CardId,CardName)";
                    strFldContent = "   VALUES('" + SqlText(ReguNo) + "','" + SqlText(CardId) + "','" + SqlText(CardName) + "')";                        
                    strTemp = strTemp + strFldContent;
                    cmd.CommandText = strTemp;
                    cmd.ExecuteNonQuery();
                }
                return ReguNo;
            }
            catch
            {
                return "";
            }
        }


        //生成SubCard的Id
        private string GenCardId(string Name, int CardType, out string DescTab, out string DetlTab)
        {
            // Finds or creates the CardEnCode row for a template name and returns its id, with the
            // table names through the out parameters. The out parameter DetlTab hides the DetlTab
            // field inside this method, so every DetlTab here is the string.
            string CardId = "";
            string strTemp = "";
            string strFldContent = "";
            int nCount = 0;
            long tCardId = 0;
            DescTab = "";
            DetlTab = "";
            SqlDataReader dr7;
            try
            {
                strTemp = "SELECT * from CardEnCode where Name='" + SqlText(Name) + "'";
                cmd.CommandText = strTemp;
                dr7 = cmd.ExecuteReader();
                if (dr7.Read())
                {
                    CardId = dr7["CardId"].ToString();
                    DescTab = dr7["DescTab"].ToString();
                    DetlTab = dr7["DetlTab"].ToString();
                    nCount = 1;
                }
                dr7.Close();
                if (nCount == 0)//ItemId不存在
                {
                    // A new template takes one more than the largest CardId and one more than the
                    // largest stored table base; an empty table seeds the id and base 101. The
                    // base is stored unsuffixed, so the next MAX still works.
                    cmd.CommandText = "SELECT MAX(CardId),MAX(DetlTab) FROM  CardEnCode";
                    dr7 = cmd.ExecuteReader();
                    if (dr7.Read() && !dr7.IsDBNull(0))
                    {
                        tCardId = long.Parse(dr7.GetString(0)) + 1;
                        CardId = tCardId.ToString().Trim();
                        tCardId = long.Parse(dr7.GetString(1)) + 1;
                        DetlTab = tCardId.ToString().Trim();
                    }
                    else
                    {
                        CardId = "1000000000000001";
                        DetlTab = "101";
                    }
                    dr7.Close();
                    DescTab = DetlTab;
                    strTemp = "Insert Into CardEnCode(CardId,Name,DescTab,DetlTab)";
                    strFldContent = "   VALUES('" + SqlText(CardId) + "','" + SqlText(Name) + "','" + SqlText(DescTab) + "','" + SqlText(DetlTab) + "')";
                    strTemp = strTemp + strFldContent;
                    cmd.CommandText = strTemp;
                    cmd.ExecuteNonQuery();
                }
                // The suffix depends only on CardType, so base 101 yields 101H and 101R for type 1
                // and 101S and 101T for type 2; the same name used with both types shares one
                // base.
                if (CardType == 1)
                {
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

        //***of Public Function AddCard
        public string AddCard(string CardName, int CardType)
        {
            // Returns the id of the template named CardName, creating it on first use with its
            // CardDesc row, a SerialNo field mapping and two new tables whose columns match what
            // the import methods insert. Any failure returns "-1".
            string CardId = "";
            string DescName, DetlName;
            string strSql;
            SqlDataReader dr7;
            try
            {
                gTableDesc = "";
                gTableDetl = "";
                cmd.CommandText = "select * from CardDesc where Name='" + SqlText(CardName) + "'";
                dr7 = cmd.ExecuteReader();
                if (dr7.Read())
                {
                    CardId = dr7["CardId"].ToString();
                    gTableDesc = dr7["DescTab"].ToString();
                    gTableDetl = dr7["DetlTab"].ToString();
                    dr7.Close();
                    return CardId;   //卡片已经存在，直接返回卡片的Id
                }
                dr7.Close();
                // For a new template, gTableDesc and gTableDetl stay empty here; only CardDesc
                // records the new table names, so they are set by a later AddCard call for the
                // same name.
                CardId = GenCardId(CardName, CardType, out DescName, out DetlName);
            }
            catch
            {
                return "-1";            //程序出错
            }
            string sFldName = "SerialNo";
            string sFldCNName = @"工序号";
            // SQL Server runs CREATE TABLE inside the import transaction, so a rollback also
            // removes the tables created here.
            try
            {
                ///   建立CardDesc数据库
                cmd.CommandText = "INSERT INTO  CardDesc(CardId,Name,CardType,DescTab,DetlTab)" +
                                          "   VALUES('" + SqlText(CardId) + "','" + SqlText(CardName) + "'," + CardType + ",'"
                                          + SqlText(DescName) + "','" + SqlText(DetlName) + "')";
                cmd.ExecuteNonQuery();
                // Process cards (type 1) get a description table keyed by ReguNo alone and a
                // detail table with ReguNo, RowNo, SerialNo and SNo, matching InputCxpProcessDesc
                // and InputCxpCardRouteDetl. Other types get tables keyed by ReguNo and SerialNo,
                // matching InputCxpSubCardDescData and InputCxpRouteDetl.
                if (CardType == 1)//若果是工艺卡片
                {
                    ///   建立CardFldMap数据库
                    cmd.CommandText = "INSERT INTO FldMap(TabName,FldName,MapName,RefName,Type,DescName,OrderNo,AliasFlag,DelFlag) "
                        + " VALUES(" + "'"
                                            + SqlText(DetlName) + "',"
                                            + "'" + sFldName + "',"
                                            + "'" + sFldCNName + "',"
                                            + "'" + sFldCNName + "',"
                                            + 0 + ",'"
                                            + SqlText(DetlName) + "',"
                                            + 1 + ","
                                            + 0 + ","
                                            + 100 + ")";
                    cmd.ExecuteNonQuery();
                     ///   建立CardFldTab数据库
                    cmd.CommandText = "INSERT INTO FldTab(TabName,FldName,Type,Length)" + " VALUES(" + "'" + SqlText(DetlName) + "','"
                               + sFldName + "',"
                               + 0 + ","
                               + 6
                               + ")";
                    cmd.ExecuteNonQuery();
                    // The primary key on ReguNo allows one description row per procedure, so
                    // re-importing depends on ClearReguData removing the old row first.
                    strSql = "CREATE TABLE [" + DescName + "](ReguNo NVARCHAR(16) PRIMARY KEY)";
                    cmd.CommandText = strSql;
                    cmd.ExecuteNonQuery();
                    // SerialNo is NVARCHAR(6), matching the length 6 recorded in FldTab just
                    // above, so longer serial numbers fail on insert.
                    strSql = "CREATE TABLE ["
                        + DetlName
                        + "](Id  INT IDENTITY (1, 1) PRIMARY KEY, "
                        + "ReguNo NVARCHAR(16)   NOT NULL  ,"
                        + "RowNo INT   NOT NULL ,"
                        + "SerialNo NVARCHAR(6)   NOT NULL  ,"
                        + "SNo NVARCHAR(6)   NOT NULL )";
                    cmd.CommandText = strSql;
                    cmd.ExecuteNonQuery();
                }
                else                                      //若果是工序卡片
                {
                     ///   建立CardFldMap数据库
                    cmd.CommandText = "INSERT INTO FldMap(TabName,FldName,MapName,RefName,Type,DescName,OrderNo,AliasFlag,DelFlag) "
                        + " VALUES(" + "'"
                                            + SqlText(DescName) + "',"
                                            + "'" + sFldName + "',"
                                            + "'" + sFldCNName + "',"
                                            + "'" + sFldCNName + "',"
                                            + 0 + ",'"
                                            + SqlText(DescName) + "',"
                                            + 1 + ","
                                            + 0 + ","
                                            + 100 + ")";
                    cmd.ExecuteNonQuery();
                     ///   建立CardFldTab数据库
                    cmd.CommandText = "INSERT INTO FldTab(TabName,FldName,Type,Length)" + " VALUES(" + "'" + SqlText(DescName) + "','"
                               + sFldName + "',"
                               + 0 + ","
                               + 6
                               + ")";
                    cmd.ExecuteNonQuery();
                    strSql = "CREATE TABLE ["
                        + DescName
                        + "](Id  INT IDENTITY (1, 1) PRIMARY KEY, "
                        + "ReguNo NVARCHAR(16)   NOT NULL ,"
                        + "SerialNo NVARCHAR(6)   NOT NULL )";
                    cmd.CommandText = strSql;
                    cmd.ExecuteNonQuery();
                    strSql = "CREATE TABLE ["
                        + DetlName
                        + "](Id  INT IDENTITY (1, 1) PRIMARY KEY, "
                        + "ReguNo NVARCHAR(16)   NOT NULL ,"
                        + "SerialNo NVARCHAR(6)  NOT NULL ,"
                        + "RowNo INT   NOT NULL )";
                    cmd.CommandText = strSql;
                    cmd.ExecuteNonQuery();
                }

                return CardId;
            }
            catch
            {
                return "-1"; //程序出错
            }
        }

        //***of Private Function GetInputInfo
        private CDHash GetInputInfo(string sCon)
        {
            // Builds a field map from every FldMap row whose DescName equals sCon. It uses its own
            // command with no transaction, so it can only run outside an import; a non-numeric
            // Type or any query error yields null.
            SqlCommand cmd1;
            SqlDataReader dr1;
            CDHash Hash = new CDHash();
            try
            {
                cmd1 = Cn.CreateCommand();
                cmd1.CommandText = "select distinct  d.TabName,d.FldName,d.MapName,d.Type from FldMap d where d.DescName='" + SqlText(sCon) + "'";
                dr1 = cmd1.ExecuteReader();
                while (dr1.Read())
                {
                    Hash.Add(dr1["TabName"].ToString(), dr1["FldName"].ToString(), dr1["MapName"].ToString(), int.Parse(dr1["Type"].ToString()));
                }
                dr1.Close();
                return Hash;
            }
            catch
            {
                return null;
            }

        }

        private CDHash GetCxpInputInfo(string sCon)
        {
            SqlDataReader dr1;
            CDHash Hash = new CDHash();
            try
            {
                // Same lookup as GetInputInfo, but on the shared command so it runs inside the cxp
                // import transaction, which SQL Server requires for commands on a connection with
                // an open transaction.
                cmd.CommandText = "select distinct  d.TabName,d.FldName,d.MapName,d.Type from FldMap d where d.DescName='" + SqlText(sCon) + "'";
                dr1 = cmd.ExecuteReader();
                while (dr1.Read())
                {
                    Hash.Add(dr1["TabName"].ToString(), dr1["FldName"].ToString(), dr1["MapName"].ToString(), int.Parse(dr1["Type"].ToString()));
                }
                dr1.Close();
                return Hash;
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// 将一个字符串沿=分离成一个字符串数组
        /// </summary>
        /// <param name="strText">要分离的字符串</param>
        /// <returns>沿=分离后的数组</returns>
        private string[] SplitString(string strText)
        {
            string[] subStr;
            char[] splitChar = { '=' };
            // At most three parts: "a=b=c=d" gives "a", "b" and "c=d". Callers use only parts 0
            // and 1, so a value stops at its second "=", and a line without "=" gives one part and
            // is skipped.
            subStr = strText.Split(splitChar, 3);
            return subStr;
        }

        //*****of Private Function AddDocAttrib
        private int AddDocAttrib(string ItemId, string Name, string Value)
        {
            try
            {
                // Returns 0 on failure, which InputExbHeader ignores, so a failed attribute insert
                // does not stop the header import.
                cmd.CommandText = "Insert Into DocAttrib(ItemId,AttName,AttValue)" +
                                                        "   VALUES('" + SqlText(ItemId) + "','"
                                                        + SqlText(Name) + "','"
                                                        + SqlText(Value) + "')";
                cmd.ExecuteNonQuery();
                return 1;
            }
            catch
            {
                return 0;
            }
        }

        //****of Private Function AddPartToDb
        private int AddPartToDb(string ItemId, string ChildId, string Name, string Code, string ProdCode)
        {
            // Adds a part row under ItemId, or only renames it when a row with that child id
            // already exists under any parent. Parent "0" marks a top-level product with ItemType
            // 0; other parents give ItemType 3. Rows inserted here carry PFlag=1, which is what
            // InputExbHeader deletes when gClearDetl is not 1.
            SqlDataReader dr;
            int itemType = 3;
            int nCount;
            if (ItemId == "0")
            {
                itemType = 0;
            }
            try
            {
                // nCount works as "not found": it starts at 1 and is cleared when any row already
                // has this child id.
                nCount = 1;
                cmd.CommandText = "select * from itemdetl where childid='" + SqlText(ChildId) + "'";
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    nCount = 0;
                }
                dr.Close();
                if (nCount == 1)
                {
                    cmd.CommandText = "Insert Into itemdetl(ItemId,childId,Name,Code,ProdCode,ItemType,PFlag)" +
                                                        "   VALUES('"
                                                        + SqlText(ItemId) + "', '"
                                                        + SqlText(ChildId) + "','"
                                                        + SqlText(Name) + "','"
                                                        + SqlText(Code) + "','"
                                                        + SqlText(ProdCode) + "',"
                                                        + itemType + ",1)";
                    cmd.ExecuteNonQuery();

                }
                else if (Name != "")
                {
                    cmd.CommandText = "update itemdetl set Name='" + SqlText(Name) + "' where childid='" + SqlText(ChildId) + "'";
                    cmd.ExecuteNonQuery();
                }
                return 1;
            }
            catch
            {
                return 0;
            }
        }

        //*****of Private Function AddCardRela
        private int AddCardRela(string ReguNo, string CardName, string SubCardName, string CardId, string SubCardId,
        string SerialNo)
        {
            // No CardRela link is written for a sub-card whose description gave no serial number.
            if (SerialNo == "") return 0;
            try
            {
                cmd.CommandText = "Insert Into CardRela(ReguNo,CardName,SubCardName,CardId,SubCardId,SerialNo)" +
                                                        "   VALUES('"
                                                        + SqlText(ReguNo) + "', '"
                                                        + SqlText(CardName) + "','"
                                                        + SqlText(SubCardName) + "','"
                                                        + SqlText(CardId) + "','"
                                                        + SqlText(SubCardId) + "','"
                                                        + SqlText(SerialNo) + "')"
                                                        ;
                cmd.ExecuteNonQuery();
                return 1;
            }
            catch
            {
                return 0;
            }

        }

        //*****of Private Function AddCardConnect
        private int AddCardConnect(string Tab1, string Tab2)
        {
            string strFldConnect = "";
            SqlDataReader dr;
            if (Tab1 == "" || Tab2 == "") return 0;
            // Names are bracketed before both the lookup and the insert, so stored pairs are
            // always compared in bracketed form.
            Tab1 = "[" + Tab1 + "]";
            Tab2 = "[" + Tab2 + "]";
            try
            {
                cmd.CommandText = "select * from TabShip where ReguId='" + SqlText(gReguId) + "' and Tab1='" + SqlText(Tab1) + "' and Tab2='" + SqlText(Tab2) + "'";
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    dr.Close();
                    return 0;
                }
                dr.Close();
                // The stored join condition links two tables on SerialNo, such as
                // [102T].SerialNo=[101R].SerialNo; a pair is recorded only once per gReguId.
                strFldConnect = Tab1 + ".SerialNo=" + Tab2 + ".SerialNo";
                cmd.CommandText = "Insert Into TabShip(ReguId,Tab1,ConnectString,Tab2)" +
                                                        "   VALUES('"
                                                        + SqlText(gReguId) + "','"
                                                        + SqlText(Tab1) + "', '"
                                                        + SqlText(strFldConnect) + "','"
                                                        + SqlText(Tab2) + "')"
                                                        ;
                cmd.ExecuteNonQuery();
                return 1;
            }
            catch
            {
                return 0;
            }
        }

        //*****of Public Function ClearDatabase
        public int ClearDatabase()
        {
            // Empties all item, procedure, card and tool data: the fixed tables first, then every
            // table named in CardDesc and in RptDesc except the report with the listed id. It uses
            // its own command without a transaction, so it cannot run during an import; the first
            // failing statement stops it and leaves earlier deletes done.
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            SqlCommand cmd1;
            string DescTab, DetlTab;
            try
            {
                cmd1 = Cn.CreateCommand();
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
                cmd1.CommandText = "select distinct b.DescTab,b.DetlTab from CardDesc b ";
                da.SelectCommand = cmd1;
                da.Fill(ds, "ReguData");
                foreach (DataRow drow in ds.Tables["ReguData"].Rows)
                {
                    DescTab = drow["DescTab"].ToString();
                    DetlTab = drow["DetlTab"].ToString();
                    cmd1.CommandText = "delete from  [" + DescTab + "] ";
                    cmd1.ExecuteNonQuery();
                    cmd1.CommandText = "delete from  [" + DetlTab + "] ";
                    cmd1.ExecuteNonQuery();

                }
                // Both fills use the same DataSet under different table names, so the report loop
                // sees only RptDesc rows.
                cmd1.CommandText = "select distinct b.DescTab,b.DetlTab from RptDesc b where b.rptid<>'" + (long)1000000000000000 + "'";
                da.SelectCommand = cmd1;
                da.Fill(ds, "RptData");
                foreach (DataRow drow in ds.Tables["RptData"].Rows)
                {
                    DescTab = drow["DescTab"].ToString();
                    DetlTab = drow["DetlTab"].ToString();
                    cmd1.CommandText = "delete from  [" + DescTab + "] ";
                    cmd1.ExecuteNonQuery();
                    cmd1.CommandText = "delete from  [" + DetlTab + "] ";
                    cmd1.ExecuteNonQuery();

                }
                return 1;
            }
            catch
            {
                return 0;
            }

        }

        //*****of Private Function ClearReguData
        private int ClearReguData(string ReguNo)
        {
            // Removes everything stored for one procedure before it is re-imported: rows in each
            // card and sub-card table linked to it, its tool rows, and its ItemCard and CardRela
            // links. Links are deleted last because the table lookups above read them.
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            string DescTab, DetlTab;
            try
            {
                DescTab = "";
                DetlTab = "";
                cmd.CommandText = "select distinct b.DescTab,b.DetlTab from CardRela a,CardDesc b  where a.SubCardId=b.CardId and a.ReguNo='" + SqlText(ReguNo) + "'";
                da.SelectCommand = cmd;
                da.Fill(ds, "ReguData");
                foreach (DataRow drow in ds.Tables["ReguData"].Rows)
                {
                    DescTab = drow["DescTab"].ToString();
                    DetlTab = drow["DetlTab"].ToString();
                    cmd.CommandText = "delete from  [" + DescTab + "]  where ReguNo='" + SqlText(ReguNo) + "'";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "delete from  [" + DetlTab + "]  where ReguNo='" + SqlText(ReguNo) + "'";
                    cmd.ExecuteNonQuery();
                }
                cmd.CommandText = "select distinct b.DescTab,b.DetlTab from ItemCard a,CardDesc b  where a.CardId=b.CardId and a.ReguNo='" + SqlText(ReguNo) + "'";
                da.SelectCommand = cmd;
                // Filling the existing ReguData table again appends rows, so this loop also
                // revisits the sub-card tables from the first query; those deletes find nothing
                // left.
                da.Fill(ds, "ReguData");
                foreach (DataRow drow in ds.Tables["ReguData"].Rows)
                {
                    DescTab = drow["DescTab"].ToString();
                    DetlTab = drow["DetlTab"].ToString();
                    cmd.CommandText = "delete from  [" + DescTab + "]  where ReguNo='" + SqlText(ReguNo) + "'";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "delete from  [" + DetlTab + "]  where ReguNo='" + SqlText(ReguNo) + "'";
                    cmd.ExecuteNonQuery();
                }

                cmd.CommandText = "Delete From 刀具明细 Where ReguNo='" + SqlText(ReguNo) + "'";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "Delete From 夹具明细 Where ReguNo='" + SqlText(ReguNo) + "'";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "Delete From 量具明细 Where ReguNo='" + SqlText(ReguNo) + "'";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "Delete From 辅料明细 Where ReguNo='" + SqlText(ReguNo) + "'";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "Delete From 工装明细 Where ReguNo='" + SqlText(ReguNo) + "'";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "Delete From ItemCard Where ReguNo='" + SqlText(ReguNo) + "'";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "Delete From CardRela Where ReguNo='" + SqlText(ReguNo) + "'";
                cmd.ExecuteNonQuery();
                return 1;
            }
            catch
            {
                return 0;
            }
        }

        //**of Private Function IsNumeric
        private bool IsNumeric(string value)
        {
            try
            {
                // Parsed with the current culture; an empty string or text such as "abc" is false,
                // so callers write 0 in its place, while "12.5" passes and is written unquoted.
                double.Parse(value);
                return true;
            }
            catch
            {
                return false;
            }
        }

        //*****of Private Function InputHeaderData
        private string InputHeaderData()
        {
            // Writes the Header map to ItemDesc and returns the paper id, or an empty string when
            // no id can be made. A preset gPaperId is updated without checking that its row
            // exists, so a missing row is not created.
            string strTemp = "";
            string strFldContent = "";
            string PaperId = "";
            int i = 0;
            int nCount = 0;
            int IfExist = 0;
            try
            {
                if (gPaperId == "")
                {
                    if (gEnCode == 0)
                    {
                        PaperId = GenSydatoSumEnCode(0);
                    }
                    else
                    {
                        PaperId = GenSydatoCappManEnCode(0);
                    }
                    // An empty generated id, for example from an empty gProdCode under numeric
                    // encoding, stops the header write.
                    if (PaperId == "") return PaperId;
                    strTemp = "select * from ItemDesc where PaperId='" + SqlText(PaperId) + "'";
                    cmd.CommandText = strTemp;
                    SqlDataReader dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        IfExist = 1;
                    }
                    dr.Close();
                }
                else
                {
                    PaperId = gPaperId;
                    IfExist = 2;
                }
                if (IfExist > 0)
                {
                    strTemp = "Update Itemdesc Set ";
                    nCount = 0;
                    // Only items with a non-zero flag are written; field types 1 and 2 are numeric
                    // and go unquoted, other types are quoted. For example, F1 = "A1" of type 0
                    // and F2 = "x" of type 1 give: Update Itemdesc Set F1='A1', F2=0 where
                    // PaperId= '…'.
                    for (i = 0; i < Header.mCol.Count; i++)
                    {
                        CDItem item = (CDItem)Header.mCol[i];
                        if (item.flag != 0)
                        {
                            nCount++;
                            if (nCount == 1)
                            {
                                strTemp = strTemp + item.FldName + "=";
                            }
                            else
                            {
                                strTemp = strTemp + ", " + item.FldName + "=";
                            }
                            if (item.nType == 1 || item.nType == 2)
                            {
                                if (IsNumeric(item.Value))
                                {
                                    strTemp += item.Value;
                                }
                                else
                                {
                                    strTemp += "0";
                                }
                            }
                            else
                            {
                                strTemp = strTemp + "'" + SqlText(item.Value) + "'";
                            }
                        }
                    }
                    strTemp = strTemp + " where PaperId= '" + SqlText(PaperId) + "'";
                    // With no flagged items the UPDATE would have an empty SET list, so it is
                    // skipped.
                    if (nCount > 0)
                    {
                        cmd.CommandText = strTemp;
                        cmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    strTemp = "INSERT INTO Itemdesc( PaperId,ProdCode ";
                    // PaperId and ProdCode are always the first columns; the insert runs only when
                    // some header field is flagged, so an empty header creates no ItemDesc row.
                    strFldContent = "  VALUES('" + SqlText(PaperId) + "','" + SqlText(gProdCode) + "'";
                    nCount = 0;
                    for (i = 0; i < Header.mCol.Count; i++)
                    {
                        CDItem item = (CDItem)Header.mCol[i];
                        if (item.flag != 0)
                        {
                            nCount++;
                            strTemp = strTemp + "," + item.FldName;
                            if (item.nType == 1 || item.nType == 2)
                            {
                                if (IsNumeric(item.Value))
                                {
                                    strFldContent = strFldContent + "," + item.Value;
                                }
                                else
                                {
                                    strFldContent += ",0";
                                }
                            }
                            else
                            {
                                strFldContent = strFldContent + ",'" + SqlText(item.Value) + "'";
                            }
                        }
                    }
                    strTemp = strTemp + ")";
                    strFldContent = strFldContent + ")";
                    strTemp = strTemp + strFldContent;
                    if (nCount > 0)
                    {
                        cmd.CommandText = strTemp;
                        cmd.ExecuteNonQuery();
                    }
                }
                return PaperId;
            }
            catch
            {
                return "";
            }
        }

        //*****of Private Function InputDetlData
        private string InputDetlData(string ItemId, int Nh)
        {
            // Writes the DetlTab map as one child row of ItemId, using an id from the selected
            // scheme. It inserts or updates the ItemDetl row for that parent and child, then
            // advances gNh. The Nh argument is passed in, but the counter used is gNh.
            string strTemp = "";
            string strFldContent = "";
            string ChildId = "";
            int i = 0;
            int nCount = 0;
            int IfExist = 0;
            SqlDataReader dr;
            try
            {
                if (gEnCode == 0)
                {
                    ChildId = GenSydatoSumEnCode(1);
                }
                else
                {
                    ChildId = GenSydatoCappManEnCode(1);
                }
                if (ChildId == "") return ChildId;
                // The existence check is per parent and child pair, so the same part under two
                // parents gives two rows.
                strTemp = "select * from ItemDetl where ItemId='" + SqlText(ItemId) + "' and ChildId='" + SqlText(ChildId) + "'";
                cmd.CommandText = strTemp;
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    IfExist = 1;
                }
                dr.Close();
                if (IfExist > 0)
                {
                    strTemp = "Update Itemdetl Set ";
                    nCount = 0;
                    for (i = 0; i < DetlTab.mCol.Count; i++)
                    {
                        CDItem item = (CDItem)DetlTab.mCol[i];
                        if (item.flag != 0)
                        {
                            nCount++;
                            if (nCount == 1)
                            {
                                strTemp = strTemp + item.FldName + "=";
                            }
                            else
                            {
                                strTemp = strTemp + ", " + item.FldName + "=";
                            }
                            if (item.nType == 1 || item.nType == 2)
                            {
                                if (IsNumeric(item.Value))
                                {
                                    strTemp += item.Value;
                                }
                                else
                                {
                                    strTemp += "0";
                                }
                            }
                            else
                            {
                                strTemp = strTemp + "'" + SqlText(item.Value) + "'";
                            }
                        }
                    }
                    strTemp = strTemp + " where ItemId='" + SqlText(ItemId) + "' and ChildId='" + SqlText(ChildId) + "'";
                    if (nCount > 0)
                    {
                        cmd.CommandText = strTemp;
                        cmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    strTemp = "INSERT INTO Itemdetl( ItemId , ChildId,ProdCode,ItemSort  ";
                    // ItemSort comes from gItemSort, which the id generator just above has set for
                    // this row's code, so these two steps must stay in this order.
                    strFldContent = "  VALUES('" + SqlText(ItemId) + "','" + SqlText(ChildId) + "','" + SqlText(gProdCode) + "'," + gItemSort;
                    nCount = 0;
                    for (i = 0; i < DetlTab.mCol.Count; i++)
                    {
                        CDItem item = (CDItem)DetlTab.mCol[i];
                        if (item.flag != 0)
                        {
                            nCount++;
                            strTemp = strTemp + "," + item.FldName;
                            if (item.nType == 1 || item.nType == 2)
                            {
                                if (IsNumeric(item.Value))
                                {
                                    strFldContent = strFldContent + "," + item.Value;
                                }
                                else
                                {
                                    strFldContent += ",0";
                                }
                            }
                            else
                            {
                                strFldContent = strFldContent + ",'" + SqlText(item.Value) + "'";
                            }
                        }
                    }
                    strTemp = strTemp + ")";
                    strFldContent = strFldContent + ")";
                    strTemp = strTemp + strFldContent;
                    // Unlike the header, this insert runs even with no flagged fields, writing
                    // just the key columns.
                    cmd.CommandText = strTemp;
                    cmd.ExecuteNonQuery();
                }
                // Reached only when every statement succeeded, so failed rows do not advance the
                // row counter or set gInputDetl.
                gNh++;
                gInputDetl = 1;
                return ChildId;
            }
            catch
            {
                return "";
            }
        }

        //*****of Public Function InputCxpData
        public string InputCxpData(string txtFilename, string cxpFilename)
        {
            // Keeps the text after the last backslash: "C:\a\b.cxp" gives "b.cxp", and a path
            // without a backslash is kept whole. A null argument throws before any transaction
            // starts.
            gFileName = cxpFilename.Substring(cxpFilename.LastIndexOf(@"\") + 1, cxpFilename.Length - cxpFilename.LastIndexOf(@"\") - 1);

            SqlTransaction tran = Cn.BeginTransaction();
            string strTemp = "";
            try
            {
                cmd = Cn.CreateCommand();
                cmd.Transaction = tran;
                // InitForCxp must have run first, since the common section writes into CommonInfo.
                txtReader = new StreamReader(txtFilename, Encoding.GetEncoding("gb2312"));
                while ((strTemp = txtReader.ReadLine()) != null)
                {
                    switch (strTemp)
                    {
                        case "[**开始公共信息**]":
                            InputCxpCommon();
                            break;
                        case "[**开始工艺规程信息**]":
                            InputCxpRegu();
                            break;
                        default:
                            break;
                    }

                }
                tran.Commit();
                txtReader.Close();
                // The cxp handlers do not assign gItemId, so the value returned is the one
                // InputExbData last left there, or empty.
                return gItemId;
            }
            catch
            {
                tran.Rollback();
                if (txtReader != null) txtReader.Close();
                return "";
            }
        }

        //************** of Private Function InputCxpCommon
        private string InputCxpCommon()
        {
            string[] spLine;
            string strTemp = "";
            try
            {
                // Clears earlier values and then stores each key=value line; returns "1" at the
                // end marker, or "0" if the file ends first.
                CommonInfo.Init();
                while ((strTemp = txtReader.ReadLine()) != null)
                {
                    if (strTemp == "[**结束公共信息**]") return "1";
                    else if (strTemp == "") { }
                    else
                    {
                        spLine = SplitString(strTemp);
                        if (spLine.Length > 1)
                        {
                            CommonInfo.SetValue(spLine[0], spLine[1]);
                        }
                    }
                }
                return "0";
            }
            catch
            {
                gErrorCode = 1001;
                return "";
            }
        }

        //******of Private Function InputCxpRegu
        private string InputCxpRegu()
        {
            // Reads one procedure section, dispatching nested card sections to InputCxpCard. The
            // procedure-name line must come before its cards, because the card sections need
            // gReguNo and stop with error 1007 while it is empty.
            gReguName = "";
            gReguNo = "";

            string[] spLine;
            string strTemp = "";
            try
            {
                while ((strTemp = txtReader.ReadLine()) != null)
                {
                    if (strTemp == "[**开始工艺卡片信息**]") InputCxpCard();
                    else if (strTemp == "[**结束工艺规程信息**]") return "1";
                    else if (strTemp == "") { }
                    else
                    {
                        spLine = SplitString(strTemp);
                        if (spLine.Length > 1)
                        {
                            if (spLine[0] == "工艺规程名称")
                            {
                                gReguName = spLine[1];
                                // Registers the procedure and its paper, then clears that
                                // procedure's earlier card and tool rows, so importing the same
                                // file again replaces data instead of adding to it.
                                gReguNo = InputCommonDesc(gPaperId, gDocItemId, gReguName);
                                if (gReguNo != "")
                                {
                                    ClearReguData(gReguNo);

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

        //******of Private Function InputCxpCard
        private string InputCxpCard()
        {
            // Reads one process card. The template-name line must come before the card-name line
            // and the description and route sections, because they use gCardId and the table names
            // AddCard sets.
            gCardName = "";
            gCardId = "";
            gTableDesc = "";
            gTableDetl = "";

            string sourceTemp = "";
            string[] spLine;
            string strTemp = "";
            try
            {
                while ((strTemp = txtReader.ReadLine()) != null)
                {
                    if (strTemp == "[**开始工艺描述信息**]") InputCxpProcessInfo();
                    else if (strTemp == "[**开始工艺明细信息**]") InputCxpRouteInfo();
                    else if (strTemp == "[**开始工序卡片信息**]") InputCxpSubCard();
                    else if (strTemp == "[**结束工艺卡片信息**]") return "1";
                    else if (strTemp == "") { }
                    else
                    {
                        spLine = SplitString(strTemp);
                        if (spLine.Length > 1)
                        {
                            if (spLine[0] == "卡片模板名称")
                            {
                                sourceTemp = spLine[1];
                                gCardId = AddCard(sourceTemp, 1);
                                // Keeps the process card's detail table, because a sub-card
                                // section later overwrites gTableDetl and TabShip links must still
                                // point here.
                                gTabP = gTableDetl;

                            }
                            else if (spLine[0] == "卡片名称")
                            {
                                gCardName = spLine[1];
                                GenCxpCardNo(gReguNo, gCardId, gCardName);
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

        //***of Private Function InputCxpSubCard
        private string InputCxpSubCard()
        {
            // Reads one sub-card: marker lines dispatch to the description, detail and tool
            // readers, and key=value lines set the template and card names. It clears the table
            // names the enclosing card set, so the card's description and route sections must come
            // before any sub-card.
            gSerialNo = "";
            gTableDesc = "";
            gTableDetl = "";

            string sourceTemp = "";
            string SubCardName = "";
            string SubCardId = "";
            string[] spLine;
            string strTemp = "";
            try
            {
                while ((strTemp = txtReader.ReadLine()) != null)
                {

                    // Each reader returns after its own end marker, leaving strTemp at the start
                    // marker; marker lines contain no "=", so they pass through the name switch
                    // below without effect.
                    switch (strTemp)
                    {
                        case "[**开始工序卡片描述信息**]": InputCxpSubCardDesc(); break;
                        // Sub-card detail rows end with their own row marker; the tool sections go
                        // to fixed tables with one end marker per section and another per row.
                        case "[**开始工序卡片明细信息**]": InputCxpSubCardDetl(gTableDetl, "[**结束工序卡片明细信息**]", "[**结束工步内容**]");
                            break;
                        case "[**开始刀具信息**]": InputCxpSubCardDetl("刀具明细", "[**结束刀具信息**]", "[**结束刀具明细信息**]"); break;
                        case "[**开始夹具信息**]": InputCxpSubCardDetl("夹具明细", "[**结束夹具信息**]", "[**结束夹具明细信息**]"); break;
                        case "[**开始量具信息**]": InputCxpSubCardDetl("量具明细", "[**结束量具信息**]", "[**结束量具明细信息**]"); break;
                        case "[**开始工装信息**]": InputCxpSubCardDetl("工装明细", "[**结束工装信息**]", "[**结束工装明细信息**]"); break;
                        case "[**开始辅料信息**]": InputCxpSubCardDetl("辅料明细", "[**结束辅料信息**]", "[**结束辅料明细信息**]"); break;
                        case "[**结束工序卡片信息**]":
                            // The link uses the serial number from this sub-card's description
                            // section and the enclosing card's name and id.
                            AddCardRela(gReguNo, gCardName, SubCardName, gCardId, SubCardId, gSerialNo);
                            return "1";
                        default: break;
                    }

                    if (strTemp == "") { continue; }
                    spLine = SplitString(strTemp);
                    if (spLine.Length > 1)
                    {
                        switch (spLine[0])
                        {
                            case "卡片模板名称":
                                sourceTemp = spLine[1];
                                // Creating or finding the template also sets gTableDesc and
                                // gTableDetl, which the description and detail readers need, so
                                // this line must precede those sections.
                                SubCardId = AddCard(sourceTemp, 2);
                                break;
                            case "卡片名称":
                                SubCardName = spLine[1];
                                break;
                            default: break;
                        }
                    }
                }
            }
            catch
            {
                return "";
            }
            return "0";
        }

        //****of Private Function InputCxpSubCardDesc
        private string InputCxpSubCardDesc()
        {
            if (gReguNo == "")
            {
                gErrorCode = 1007;
                return "";
            }
            // A null map from a failed lookup, such as an empty gTableDesc for a newly created
            // template, makes SetValue throw and ends in the catch with error 1008.
            CDHash DescHash = GetCxpInputInfo(gTableDesc);
            string[] spLine;
            string strTemp = "";
            try
            {
                while ((strTemp = txtReader.ReadLine()) != null)
                {
                    if (strTemp == "[**结束工序卡片描述信息**]")
                    {
                        // The description's SerialNo becomes the key for this sub-card's detail
                        // and tool rows and for its CardRela link.
                        gSerialNo = DescHash.GetValue("SerialNo");
                        InputCxpSubCardDescData(gReguNo, gSerialNo, gTableDesc, DescHash);
                        return "1";
                    }
                    else if (strTemp == "") { }
                    else
                    {
                        spLine = SplitString(strTemp);
                        if (spLine.Length > 1)
                        {
                            DescHash.SetValue(spLine[0], spLine[1]);

                        }
                    }
                }
                return "0";
            }
            catch
            {
                gErrorCode = 1008;
                return "";
            }
        }

        //********of Private Function InputCxpProcessInfo
        private string InputCxpProcessInfo()
        {
            if (gReguNo == "")
            {
                gErrorCode = 1007;
                return "";
            }
            // Reads the process card's description fields and writes them as one row keyed by
            // ReguNo.
            CDHash DescHash = GetCxpInputInfo(gTableDesc);
            string[] spLine;
            string strTemp = "";
            try
            {
                while ((strTemp = txtReader.ReadLine()) != null)
                {
                    if (strTemp == "[**结束工艺描述信息**]")
                    {
                        InputCxpProcessDesc(gReguNo, DescHash);
                        return "1";
                    }
                    else if (strTemp == "") { }
                    else
                    {
                        spLine = SplitString(strTemp);
                        if (spLine.Length > 1)
                        {
                            DescHash.SetValue(spLine[0], spLine[1]);

                        }
                    }
                }
                return "0";
            }
            catch
            {
                gErrorCode = 1008;
                return "";
            }
        }

        //**of Private Function InputCxpRouteInfo
        private string InputCxpRouteInfo()
        {
            // Reads the process card's route rows until the section end marker, inserting one row
            // per row end marker.
            if (gReguNo == "")
            {
                gErrorCode = 1007;
                return "";
            }
            gExistSerial = 0;

            int RowNo = 0;
            string strSerialNo = "";
            // SNo carries the latest non-empty serial number forward: rows with serials 10, empty
            // and 20 store SNo 10, 10 and 20, and rows before any serial store "#".
            string strSNo = "#";
            CDHash DetlHash = GetCxpInputInfo(gTableDetl);
            string[] spLine;
            string strTemp = "";
            try
            {
                while ((strTemp = txtReader.ReadLine()) != null)
                {
                    if (strTemp == "[**结束工艺明细信息**]")
                    {
                        return "1";
                    }
                    else if (strTemp == "[**结束工序内容**]")
                    {
                        strSerialNo = DetlHash.GetValue("SerialNo");
                        if (strSerialNo != "")
                        {
                            strSNo = strSerialNo;
                            gExistSerial = 1;
                        }
                        // RowNo counts from 1 within this section, giving each row its position.
                        RowNo++;
                        InputCxpCardRouteDetl(gReguNo, strSerialNo, strSNo, RowNo, gTableDetl, DetlHash);
                        // Clearing after each row keeps one row's values out of the next.
                        DetlHash.Init();
                    }
                    else if (strTemp != "")
                    {
                        spLine = SplitString(strTemp);
                        if (spLine.Length > 1)
                        {
                            DetlHash.SetValue(spLine[0], spLine[1]);

                        }
                    }

                }
                return "0";
            }
            catch
            {
                gErrorCode = 1008;
                return "";
            }
        }

        //****of Private Function InputCxpSubCardDetl
        private string InputCxpSubCardDetl(string TabName, string EndDesc, string SubEndDesc)
        {
            if (gReguNo == "")
            {
                gErrorCode = 1007;
                return "";
            }
            // Row numbers restart at 1 for each section. Every row is keyed by gSerialNo, so the
            // sub-card's description section must come before its detail and tool sections.
            int Nh = 0;
            CDHash DetlHash = GetCxpInputInfo(TabName);
            string[] spLine;
            string strTemp = "";
            try
            {
                while ((strTemp = txtReader.ReadLine()) != null)
                {
                    if (strTemp == EndDesc)
                    {
                        return "1";
                    }
                    else if (strTemp == SubEndDesc)
                    {
                        Nh++;
                        InputCxpRouteDetl(gReguNo, gSerialNo, Nh, TabName, DetlHash);
                        DetlHash.Init();
                    }
                    else if (strTemp != "")
                    {
                        spLine = SplitString(strTemp);
                        if (spLine.Length > 1)
                        {
                            DetlHash.SetValue(spLine[0], spLine[1]);

                        }
                    }

                }
                return "0";
            }
            catch
            {
                gErrorCode = 1008;
                return "";
            }
        }


        //** of Private Function InputCommonDesc
        private string InputCommonDesc(string sPaperId, string sDocId, string ReguName)
        {
            // Resolves the paper id and the procedure ids for one procedure, makes sure the
            // product and part exist in ItemDetl, and inserts or updates its ItemRegu row from
            // CommonInfo. It returns the ReguNo, or an empty string with gErrorCode from 1002 to
            // 1006 when a step fails.
            if (ReguName == "")
            {
                gErrorCode = 1002;
                return "";
            }
            string ProdCode = CommonInfo.GetValue("ProdCode");
            string ProdName = CommonInfo.GetValue("ProdName");
            string PartCode = CommonInfo.GetValue("PartCode");
            string PartName = CommonInfo.GetValue("PartName");
            string strTemp = "";
            string strFldContent = "";
            string ItemId = "";
            int i = 0;
            int nCount = 0;
            int IfDetlExist = 0;
            gReguId = "";

            try
            {
                if (sPaperId == "")
                {
                    ProdCode = CommonInfo.GetValue("ProdCode");
                    if (ProdCode == "")
                    {
                        // The product code falls back to gProdCode only when a paper id must be
                        // generated; with a given paper id it stays as read from CommonInfo.
                        ProdCode = gProdCode;
                    }
                    PartCode = CommonInfo.GetValue("PartCode");
                    if (ProdCode == "" || PartCode == "")
                    {
                        gErrorCode = 1003;
                        return "";
                    }
                    ItemId = GenCxpPaperId(ProdCode, PartCode, PartName);
                    if (ItemId == "")
                    {
                        gErrorCode = 1004;
                        return "";
                    }
                }
                else
                {
                    ItemId = sPaperId;
                }
                // The id stays in gPaperId, so later procedures in the same file, and later
                // imports on this object, reuse it instead of deriving one from CommonInfo.
                gPaperId = ItemId;
                //产生规程代号ReguId
                gReguId = GenCxpReguId(ReguName);
                if (gReguId == "")
                {
                    gErrorCode = 1005;
                    return "";
                }
                //产生规程代号ReguNo
                gReguNo = GenCxpReguNo(ItemId, gReguId);
                if (gReguNo == "")
                {
                    gErrorCode = 1006;
                    return "";
                }
                //向基本数据表中添加产品及零部件ItemId
                strFldContent = GenCxpPaperId(ProdCode, ProdCode, ProdName);
                // With gEnCode 1, product P1 and part A2, the product gets id "P1:P1:1" as a
                // top-level row and the part "P1:A2:1" is added beneath it; a part whose code
                // equals the product code is not added twice.
                AddPartToDb("0", strFldContent, ProdName, ProdCode, ProdCode);
                if (PartCode != ProdCode)
                {
                    AddPartToDb(strFldContent, ItemId, PartName, PartCode, ProdCode);
                }
                //向ItemRegu中插入工艺规程
                strTemp = "select * from ItemRegu where ReguNo='" + SqlText(gReguNo) + "'";

                cmd.CommandText = strTemp;
                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    IfDetlExist = 1;
                }
                dr.Close();
                if (IfDetlExist > 0)
                {
                    // FileName is always set, so the UPDATE is valid even when no CommonInfo field
                    // is flagged.
                    strTemp = "Update ItemRegu Set FileName='" + SqlText(gFileName) + "'";

                    nCount = 0;
                    i = 0;
                    for (; i < CommonInfo.mCol.Count; i++)
                    {
                        CDItem item = (CDItem)CommonInfo.mCol[i];
                        if (item.flag != 0)
                        {
                            nCount++;

                            strTemp = strTemp + ", " + item.FldName + "=";
                            if (item.nType == 1 || item.nType == 2)
                            {
                                if (IsNumeric(item.Value))
                                {
                                    strTemp += item.Value;
                                }
                                else
                                {
                                    strTemp += "0";
                                }
                            }
                            else
                            {
                                strTemp = strTemp + "'" + SqlText(item.Value) + "'";
                            }
                        }
                    }
                    strTemp = strTemp
                    + " where ReguNo='" + SqlText(gReguNo) + "'";
                    cmd.CommandText = strTemp;
                    cmd.ExecuteNonQuery();
                }

                else
                {
                    strTemp = "INSERT INTO ItemRegu(ReguNo, ItemId , ReguId,ItemDocId,FileName  ";

                    strFldContent = "  VALUES('"
                        + SqlText(gReguNo) + "','"
                        + SqlText(ItemId) + "','"
                        + SqlText(gReguId) + "','"
                        + SqlText(gDocItemId) + "','"
                        + SqlText(gFileName) + "'";
                    nCount = 0;
                    i = 0;
                    for (; i < CommonInfo.mCol.Count; i++)
                    {
                        CDItem item = (CDItem)CommonInfo.mCol[i];
                        if (item.flag != 0)
                        {
                            nCount++;
                            strTemp = strTemp + "," + item.FldName;

                            if (item.nType == 1 || item.nType == 2)
                            {
                                if (IsNumeric(item.Value))
                                {
                                    strFldContent = strFldContent + "," + item.Value;
                                }
                                else
                                {
                                    strFldContent += ",0";
                                }
                            }
                            else
                            {
                                strFldContent = strFldContent + ",'" + SqlText(item.Value) + "'";
                            }

                        }
                    }
                    strTemp = strTemp + ")";
                    strFldContent = strFldContent + ")";
                    strTemp = strTemp + strFldContent;
                    cmd.CommandText = strTemp;
                    cmd.ExecuteNonQuery();
                }
                return gReguNo;
            }


            catch
            {
                return "";
            }
        }

        //***of Private Function InputCxpProcessDesc
        private string InputCxpProcessDesc(string ReguNo, CDHash hash)
        {
            // Inserts the process card's description row; it does nothing while gTableDesc is
            // empty, as it is after AddCard creates a new template.
            if (gTableDesc == "")
            {
                return "";
            }
            string strTemp = "";
            string strFldContent = "";

            int i = 0;
            int nCount = 0;
            try
            {
                strTemp = "INSERT INTO [" + gTableDesc + "]( ReguNo  ";

                strFldContent = "  VALUES('" + SqlText(ReguNo) + "'";
                nCount = 0;
                i = 0;
                for (; i < hash.mCol.Count; i++)
                {
                    CDItem item = (CDItem)hash.mCol[i];

                    if (item.flag != 0)
                    {
                        nCount++;
                        strTemp = strTemp + "," + item.FldName;

                        if (item.nType == 1 || item.nType == 2)
                        {
                            if (IsNumeric(item.Value))
                            {
                                strFldContent = strFldContent + "," + item.Value;
                            }
                            else
                            {
                                strFldContent += ",0";
                            }
                        }
                        else
                        {
                            strFldContent = strFldContent + ",'" + SqlText(item.Value) + "'";
                        }
                    }
                }
                strTemp = strTemp + ")";
                strFldContent = strFldContent + ")";
                strTemp = strTemp + strFldContent;
                cmd.CommandText = strTemp;
                cmd.ExecuteNonQuery();
                return "1";
            }
            catch
            {
                return "";
            }

        }

        //***of Private Function InputCxpCardRouteDetl
        private string InputCxpCardRouteDetl(string ReguNo, string SerialNo, string SNo, int RowNo, string TabName, CDHash hash)
        {
            // Inserts one route row into the process card's detail table with its serial number,
            // carried-forward SNo and row number.
            if (TabName == "")
            {
                return "";
            }
            string strTemp = "";
            string strFldContent = "";
            int i = 0;
            int nCount = 0;
            try
            {
                strTemp = "INSERT INTO [" + TabName + "]( ReguNo,SerialNo,SNo,RowNo  ";
                strFldContent = "  VALUES('" + SqlText(ReguNo) + "','" + SqlText(SerialNo) + "','" + SqlText(SNo) + "'," + RowNo;
                nCount = 0;
                i = 0;
                for (; i < hash.mCol.Count; i++)
                {
                    CDItem item = (CDItem)hash.mCol[i];

                    // SerialNo is skipped in the map because it is already passed as a key column,
                    // and SQL Server rejects an insert that lists a column twice.
                    if (item.flag != 0 && item.FldName != "SerialNo")
                    {
                        nCount++;
                        strTemp = strTemp + "," + item.FldName;

                        if (item.nType == 1 || item.nType == 2)
                        {
                            if (IsNumeric(item.Value))
                            {
                                strFldContent = strFldContent + "," + item.Value;
                            }
                            else
                            {
                                strFldContent += ",0";
                            }
                        }
                        else
                        {
                            strFldContent = strFldContent + ",'" + SqlText(item.Value) + "'";
                        }
                    }
                }
                strTemp = strTemp + ")";
                strFldContent = strFldContent + ")";
                strTemp = strTemp + strFldContent;
                cmd.CommandText = strTemp;
                cmd.ExecuteNonQuery();
                return "1";
            }
            catch
            {
                return "";
            }
        }

        //***of Private Function InputCxpRouteDetl
        private string InputCxpRouteDetl(string ReguNo, string SerialNo, int RowNo, string TabName, CDHash hash)
        {
            // Inserts one sub-card detail or tool row, keyed by procedure, serial number and row
            // number.
            if (TabName == "")
            {
                return "";
            }
            string strTemp = "";
            string strFldContent = "";
            int i = 0;
            int nCount = 0;
            try
            {
                strTemp = "INSERT INTO [" + TabName + "]( ReguNo,SerialNo,RowNo  ";
                strFldContent = "  VALUES('" + SqlText(ReguNo) + "','" + SqlText(SerialNo) + "'," + RowNo;
                nCount = 0;
                i = 0;
                for (; i < hash.mCol.Count; i++)
                {
                    CDItem item = (CDItem)hash.mCol[i];

                    if (item.flag != 0 && item.FldName != "SerialNo")
                    {
                        nCount++;
                        strTemp = strTemp + "," + item.FldName;

                        if (item.nType == 1 || item.nType == 2)
                        {
                            if (IsNumeric(item.Value))
                            {
                                strFldContent = strFldContent + "," + item.Value;
                            }
                            else
                            {
                                strFldContent += ",0";
                            }
                        }
                        else
                        {
                            strFldContent = strFldContent + ",'" + SqlText(item.Value) + "'";
                        }
                    }
                }
                strTemp = strTemp + ")";
                strFldContent = strFldContent + ")";
                strTemp = strTemp + strFldContent;
                cmd.CommandText = strTemp;
                cmd.ExecuteNonQuery();
                // When the route section had serial numbers, this table is linked to the process
                // card's detail table on SerialNo, so tool tables are linked too.
                if (gExistSerial == 1 && SerialNo != "") AddCardConnect(TabName, gTabP);
                return "1";
            }
            catch
            {
                return "";
            }
        }

        //***of Private Function InputCxpSubCardDescData
        private string InputCxpSubCardDescData(string ReguNo, string SerialNo, string TabName, CDHash hash)
        {
            // Inserts the sub-card's description row and, as for detail rows, links its table to
            // the process card's detail table when both carry serial numbers.
            if (TabName == "")
            {
                return "";
            }
            string strTemp = "";
            string strFldContent = "";
            int i = 0;
            int nCount = 0;
            try
            {
                strTemp = "INSERT INTO [" + TabName + "]( ReguNo,SerialNo  ";
                strFldContent = "  VALUES('" + SqlText(ReguNo) + "','" + SqlText(SerialNo) + "'";
                nCount = 0;
                i = 0;
                for (; i < hash.mCol.Count; i++)
                {
                    CDItem item = (CDItem)hash.mCol[i];
                    if (item.flag != 0 && item.FldName != "SerialNo")
                    {
                        nCount++;
                        strTemp = strTemp + "," + item.FldName;

                        if (item.nType == 1 || item.nType == 2)
                        {
                            if (IsNumeric(item.Value))
                            {
                                strFldContent = strFldContent + "," + item.Value;
                            }
                            else
                            {
                                strFldContent += ",0";
                            }
                        }
                        else
                        {
                            strFldContent = strFldContent + ",'" + SqlText(item.Value) + "'";
                        }
                    }
                }
                strTemp = strTemp + ")";
                strFldContent = strFldContent + ")";
                strTemp = strTemp + strFldContent;
                cmd.CommandText = strTemp;
                cmd.ExecuteNonQuery();
                if (gExistSerial == 1 && SerialNo != "") AddCardConnect(TabName, gTabP);
                return "1";
            }
            catch
            {
                return "";
            }
        }
    }
}
