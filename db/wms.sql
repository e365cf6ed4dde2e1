-- WMSService database, in SQL Server's dialect as the service is deployed. Loaded through SQL
-- Server's stand-in (stubs/sqlserver) by scripts/start.sh into a fresh database. No demo data:
-- each test inserts the rows it needs.

-- 操作日志 (InLog)
create table wh_OperationLog (
  ID int identity(1,1) primary key,
  OperationType nvarchar(500),
  ErrMsg nvarchar(max),
  OperatorCode nvarchar(50),
  DoDate varchar(10),
  DoTime varchar(12)
);

-- 提示信息 (GetPointInfo)
create table Sys_SysPoints (
  ID int identity(1,1) primary key,
  PointTitle nvarchar(100),
  PointLanguage nvarchar(20),
  pointinfo nvarchar(500)
);

-- 系统授权类型 (checkLogin_R_N)
create table sys_sysinfo_type (
  SysType nvarchar(50),
  SysValue nvarchar(100)
);

-- == stock and master-data queries (J29) ==
-- 商品主档
create table bd_inventoryinfo (
  invcode nvarchar(50) primary key,
  invname nvarchar(200),
  invspec nvarchar(200),
  unitcode nvarchar(20),
  package decimal(18,4),
  zpnum decimal(18,4)
);

-- 商品物流属性(按仓库)
create table BD_INVENTORY_PROPERTY (
  id int identity(1,1) primary key,
  warehousecode nvarchar(50),
  invcode nvarchar(50),
  isreceiptrate nvarchar(1),
  receiptrate decimal(18,4),
  isbackrate nvarchar(1),
  backrate decimal(18,4),
  qualitydaynum int,
  ctrstatus nvarchar(10),
  ispiece nvarchar(1),
  isUniqueCode nvarchar(1),
  invtype nvarchar(10),
  ctrdate nvarchar(10),
  IsProducenum_In nvarchar(1),
  Isproducenum_Pro nvarchar(1),
  Isproducenum_supplier nvarchar(1),
  isgreenhouse nvarchar(1)
);

-- 计量单位
create table bd_unitinfo (
  unitcode nvarchar(20) primary key,
  unitname nvarchar(50)
);

-- 周转工具
create table BD_TOOLINFO (
  toolcode nvarchar(50) primary key,
  toolname nvarchar(100)
);

-- ERP仓库
create table bd_erpstoreinfo (
  erp_corp nvarchar(50),
  erp_warehouseid nvarchar(50),
  erp_warehousename nvarchar(100)
);

-- 库位
create table bd_storageinfo (
  warehousecode nvarchar(50),
  storagecode nvarchar(50),
  freezestatus nvarchar(1)
);

-- 库存
create table wh_stock (
  id int identity(1,1) primary key,
  warehousecode nvarchar(50),
  ownercode nvarchar(50),
  areacode nvarchar(50),
  storagecode nvarchar(50),
  palletcode nvarchar(50),
  invcode nvarchar(50),
  producedate nvarchar(10),
  expirydate nvarchar(10),
  producenum nvarchar(50),
  producenum_in nvarchar(50),
  producenum_Pro nvarchar(50),
  producenum_supplier nvarchar(50),
  num decimal(18,4),
  tasknum decimal(18,4),
  Containertype nvarchar(50),
  containercnt decimal(18,4),
  erp_warehouseid nvarchar(50),
  freezestatus nvarchar(1)
);

-- 盘点明细 (importStock)
create table WH_STOCK_CHECKVOUCH (
  id int identity(1,1) primary key,
  warehousecode nvarchar(50),
  ownercode nvarchar(50),
  ordercode nvarchar(50),
  dodate nvarchar(10),
  areacode nvarchar(50),
  storagecode nvarchar(50),
  palletcode nvarchar(50),
  BARCODE nvarchar(100),
  INVCODE nvarchar(50),
  producedate nvarchar(10),
  expirydate nvarchar(10),
  producenum nvarchar(50),
  num decimal(18,4),
  doman nvarchar(50),
  dotime nvarchar(12),
  status nvarchar(1),
  producenum_in nvarchar(50),
  producenum_Pro nvarchar(50),
  producenum_supplier nvarchar(50),
  erp_warehouseid nvarchar(50)
);

-- 组套(BOM)
create table bd_bom (
  BomCode nvarchar(50) primary key,
  Invcode_f nvarchar(50),
  ownercode nvarchar(50)
);
create table bd_BomChild (
  id int identity(1,1) primary key,
  BomCode nvarchar(50),
  Invcode_c nvarchar(50),
  Num decimal(18,4)
);
create view v_BomInfo as
  select a.BomCode, a.Invcode_f, b.Invcode_c, b.Num from bd_bom a, bd_BomChild b where a.BomCode = b.BomCode;

-- 组盘(收货)
create table wh_receipt (
  id int identity(1,1) primary key,
  warehousecode nvarchar(50),
  mergecode nvarchar(50),
  invcode nvarchar(50),
  num decimal(18,4),
  status nvarchar(1),
  BomCode_receipt nvarchar(50)
);
create view v_Receipt_Status0 as select * from wh_receipt where status = '0';

create function dbo.getinvname(@invcode nvarchar(50)) returns nvarchar(200) as
begin return (select top 1 invname from bd_inventoryinfo where invcode = @invcode) end;
create function dbo.getpackage(@invcode nvarchar(50)) returns decimal(18,4) as
begin return (select top 1 package from bd_inventoryinfo where invcode = @invcode) end;
create function dbo.GetInvZpNum(@invcode nvarchar(50)) returns decimal(18,4) as
begin return (select top 1 zpnum from bd_inventoryinfo where invcode = @invcode) end;
create function dbo.getunitname(@unitcode nvarchar(20)) returns nvarchar(50) as
begin return (select top 1 unitname from bd_unitinfo where unitcode = @unitcode) end;
create function dbo.gettransfertool(@toolcode nvarchar(50)) returns nvarchar(100) as
begin return (select top 1 toolname from BD_TOOLINFO where toolcode = @toolcode) end;
create function dbo.GetErpWarehouseIDName_new(@erp_warehouseid nvarchar(50), @warehousecode nvarchar(50), @erp_corp nvarchar(50)) returns nvarchar(100) as
begin return (select top 1 erp_warehousename from bd_erpstoreinfo where erp_warehouseid = @erp_warehouseid and erp_corp = @erp_corp) end;
create function dbo.getisgreenhouse(@invcode nvarchar(50), @warehousecode nvarchar(50)) returns nvarchar(1) as
begin return (select top 1 isnull(isgreenhouse, 'N') from BD_INVENTORY_PROPERTY where invcode = @invcode and warehousecode = @warehousecode) end;
