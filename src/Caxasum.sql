-- Caxasum.mdb: tables that CInputData reads and writes, with the field maps of the imports.
-- Ids are text. Run through the OleDb stand-in (stubs/) on a new, empty database file.

CREATE TABLE ItemEnCode (ItemId NVARCHAR(16) PRIMARY KEY, ProdCode NVARCHAR(50), Code NVARCHAR(50), Name NVARCHAR(50), Spec NVARCHAR(50), Material NVARCHAR(50), Flag INT);
CREATE TABLE ItemDesc (PaperId NVARCHAR(16), ProdCode NVARCHAR(50), Code NVARCHAR(50), Name NVARCHAR(50), Spec NVARCHAR(50), Material NVARCHAR(50), NewFlag INT DEFAULT 1);
CREATE TABLE ItemDetl (ItemId NVARCHAR(16), ChildId NVARCHAR(16), ProdCode NVARCHAR(50), ItemType INT, ItemSort INT, Code NVARCHAR(50), Name NVARCHAR(50), Spec NVARCHAR(50), Material NVARCHAR(50), Quantity FLOAT, NewFlag INT DEFAULT 1, PFlag INT DEFAULT 0);
CREATE TABLE ItemFile (ItemId NVARCHAR(16), ReguId NVARCHAR(16), FullPathFileName NVARCHAR(255), FileName NVARCHAR(255), FileType INT, NewFlag INT DEFAULT 1);
CREATE TABLE FldMap (TabName NVARCHAR(50), FldName NVARCHAR(50), MapName NVARCHAR(50), RefName NVARCHAR(50), Type INT DEFAULT 0, DescName NVARCHAR(50), OrderNo INT, AliasFlag INT DEFAULT 0, DelFlag INT DEFAULT 0, EnCode INT DEFAULT 0);
CREATE TABLE FldTab (TabName NVARCHAR(50), FldName NVARCHAR(50), Type INT, Length INT);

CREATE TABLE ReguDesc (ReguId NVARCHAR(16) PRIMARY KEY, Name NVARCHAR(50));
CREATE TABLE ItemReguEnCode (Id NVARCHAR(16) PRIMARY KEY, ItemId NVARCHAR(16), ReguId NVARCHAR(16), ItemDocId NVARCHAR(16), FileName NVARCHAR(255));
CREATE TABLE ItemRegu (ReguNo NVARCHAR(16), ItemId NVARCHAR(16), ReguId NVARCHAR(16), ItemDocId NVARCHAR(16), FileName NVARCHAR(255), ProdCode NVARCHAR(50), ProdName NVARCHAR(50), PartCode NVARCHAR(50), PartName NVARCHAR(50));
CREATE TABLE ItemCard (ReguNo NVARCHAR(16), CardId NVARCHAR(16), CardName NVARCHAR(50));
CREATE TABLE CardEnCode (CardId NVARCHAR(16) PRIMARY KEY, Name NVARCHAR(50), DescTab NVARCHAR(16), DetlTab NVARCHAR(16));
CREATE TABLE CardDesc (CardId NVARCHAR(16) PRIMARY KEY, Name NVARCHAR(50), CardType INT, DescTab NVARCHAR(16), DetlTab NVARCHAR(16));
CREATE TABLE CardRela (ReguNo NVARCHAR(16), CardName NVARCHAR(50), SubCardName NVARCHAR(50), CardId NVARCHAR(16), SubCardId NVARCHAR(16), SerialNo NVARCHAR(6));
CREATE TABLE TabShip (ReguId NVARCHAR(16), Tab1 NVARCHAR(50), ConnectString NVARCHAR(255), Tab2 NVARCHAR(50));

CREATE TABLE CadBom (ItemId NVARCHAR(16));
CREATE TABLE ItemRpt (ItemId NVARCHAR(16));
CREATE TABLE RptDesc (RptId NVARCHAR(16) PRIMARY KEY, DescTab NVARCHAR(16), DetlTab NVARCHAR(16));

CREATE TABLE 刀具明细 (ReguNo NVARCHAR(16), SerialNo NVARCHAR(6), RowNo INT, Code NVARCHAR(50), Name NVARCHAR(50), Spec NVARCHAR(50));
CREATE TABLE 夹具明细 (ReguNo NVARCHAR(16), SerialNo NVARCHAR(6), RowNo INT, Code NVARCHAR(50), Name NVARCHAR(50), Spec NVARCHAR(50));
CREATE TABLE 量具明细 (ReguNo NVARCHAR(16), SerialNo NVARCHAR(6), RowNo INT, Code NVARCHAR(50), Name NVARCHAR(50), Spec NVARCHAR(50));
CREATE TABLE 辅料明细 (ReguNo NVARCHAR(16), SerialNo NVARCHAR(6), RowNo INT, Code NVARCHAR(50), Name NVARCHAR(50), Spec NVARCHAR(50));
CREATE TABLE 工装明细 (ReguNo NVARCHAR(16), SerialNo NVARCHAR(6), RowNo INT, Code NVARCHAR(50), Name NVARCHAR(50), Spec NVARCHAR(50));

-- 字段映射: 输入文件中的标签 (MapName) 对应的数据库字段; EnCode=2 的字段用于匹配编号
INSERT INTO FldMap (TabName, FldName, MapName, RefName, Type, DescName, OrderNo, EnCode) VALUES
('ItemDesc', 'Code', '代号', '代号', 0, '标题栏', 1, 2),
('ItemDesc', 'Name', '名称', '名称', 0, '标题栏', 2, 0),
('ItemDesc', 'Spec', '规格', '规格', 0, '标题栏', 3, 0),
('ItemDesc', 'Material', '材料', '材料', 0, '标题栏', 4, 0),
('ItemDetl', 'Code', '代号', '代号', 0, '明细表', 1, 2),
('ItemDetl', 'Name', '名称', '名称', 0, '明细表', 2, 2),
('ItemDetl', 'Spec', '规格', '规格', 0, '明细表', 3, 0),
('ItemDetl', 'Material', '材料', '材料', 0, '明细表', 4, 0),
('ItemDetl', 'Quantity', '数量', '数量', 1, '明细表', 5, 0),
('ItemRegu', 'ProdCode', '产品代号', '产品代号', 0, '公共信息', 1, 0),
('ItemRegu', 'ProdName', '产品名称', '产品名称', 0, '公共信息', 2, 0),
('ItemRegu', 'PartCode', '零件代号', '零件代号', 0, '公共信息', 3, 0),
('ItemRegu', 'PartName', '零件名称', '零件名称', 0, '公共信息', 4, 0),
('刀具明细', 'Code', '编号', '编号', 0, '刀具明细', 1, 0),
('刀具明细', 'Name', '名称', '名称', 0, '刀具明细', 2, 0),
('刀具明细', 'Spec', '规格', '规格', 0, '刀具明细', 3, 0),
('夹具明细', 'Code', '编号', '编号', 0, '夹具明细', 1, 0),
('夹具明细', 'Name', '名称', '名称', 0, '夹具明细', 2, 0),
('夹具明细', 'Spec', '规格', '规格', 0, '夹具明细', 3, 0),
('量具明细', 'Code', '编号', '编号', 0, '量具明细', 1, 0),
('量具明细', 'Name', '名称', '名称', 0, '量具明细', 2, 0),
('量具明细', 'Spec', '规格', '规格', 0, '量具明细', 3, 0),
('辅料明细', 'Code', '编号', '编号', 0, '辅料明细', 1, 0),
('辅料明细', 'Name', '名称', '名称', 0, '辅料明细', 2, 0),
('辅料明细', 'Spec', '规格', '规格', 0, '辅料明细', 3, 0),
('工装明细', 'Code', '编号', '编号', 0, '工装明细', 1, 0),
('工装明细', 'Name', '名称', '名称', 0, '工装明细', 2, 0),
('工装明细', 'Spec', '规格', '规格', 0, '工装明细', 3, 0);
