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

-- == 盘点 (J22 stock-check tasks and settlement, J23 RF counting) ==
create table sm_hzlock (
  id int identity(1,1) primary key,
  lockcode nvarchar(10),
  lockname nvarchar(50),
  status nvarchar(2),
  warehousecode nvarchar(20)
);

create table sm_strategyinfo (
  id int identity(1,1) primary key,
  warehousecode nvarchar(20),
  ownercode nvarchar(50),
  strategycode nvarchar(20),
  strategytype nvarchar(50)
);

create table wh_operation_Order (
  ID int identity(1,1) primary key,
  OrderCode nvarchar(max),
  OrderType nvarchar(50),
  OperationType nvarchar(100),
  DoMan nvarchar(50),
  DoDate nvarchar(10),
  DoTime nvarchar(12),
  warehousecode nvarchar(20)
);

create table Sys_UserInfo (
  operatorcode nvarchar(50),
  operatorname nvarchar(50)
);

create table bd_ownerinfo (
  ownercode nvarchar(50),
  ownername nvarchar(100),
  bd_status nvarchar(2)
);

create table BD_TOOLINFO (
  toolcode nvarchar(20),
  toolname nvarchar(50)
);

create table bd_unitinfo (
  unitcode nvarchar(20),
  unitname nvarchar(50)
);

create table bd_areainfo (
  warehousecode nvarchar(20),
  areacode nvarchar(20),
  areaname nvarchar(50),
  shortname nvarchar(50),
  pickroute nvarchar(2)
);

create table bd_storageinfo (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  storagecode nvarchar(50),
  shortname nvarchar(50),
  areacode nvarchar(20),
  toolcode nvarchar(20),
  storagetype nvarchar(10),
  storagetype_cc nvarchar(10),
  ownercode nvarchar(50),
  bindtype nvarchar(10),
  bindcode nvarchar(50),
  palletnum int,
  goodsnum int,
  ispiece nvarchar(2),
  freezestatus nvarchar(2),
  freezetype nvarchar(2),
  freezeoperator nvarchar(50)
);

create table bd_erpstoretoarea (
  warehousecode nvarchar(20),
  areacode nvarchar(20),
  erp_corp nvarchar(50),
  erp_warehouseid nvarchar(50)
);

create table bd_inventoryinfo (
  invcode nvarchar(50),
  invname nvarchar(100),
  ownercode nvarchar(50),
  smallcategory nvarchar(50),
  unitcode nvarchar(20),
  package decimal(18,4),
  qualitydaynum int,
  drawingno nvarchar(50)
);

create table bd_barcodeinfo (
  barcode nvarchar(50),
  invcode nvarchar(50)
);

create table bd_inventory_property (
  warehousecode nvarchar(20),
  invcode nvarchar(50),
  storagetype_cc nvarchar(10),
  minfloor int,
  maxfloor int,
  ctrstatus nvarchar(2),
  qualitydaynum int
);

create table BD_LOGICLASS_CATEGORY (
  warehousecode nvarchar(20),
  categorycode nvarchar(50),
  classcode nvarchar(50)
);

create table bd_logiclass_invcode (
  warehousecode nvarchar(20),
  invcode nvarchar(50),
  classcode nvarchar(50)
);

create table wh_stock (
  ID int identity(1,1) primary key,
  ownercode nvarchar(50),
  warehousecode nvarchar(20),
  areacode nvarchar(20),
  storagecode nvarchar(50),
  palletcode nvarchar(50),
  storagetype nvarchar(10),
  inbatch nvarchar(20),
  invcode nvarchar(50),
  num decimal(18,4),
  tasknum decimal(18,4),
  package decimal(18,4),
  qualitydaynum int,
  producedate nvarchar(10),
  expirydate nvarchar(10),
  producenum nvarchar(50),
  producenum_in nvarchar(50),
  producenum_Pro nvarchar(50),
  producenum_supplier nvarchar(50),
  freezestatus nvarchar(2),
  custcode nvarchar(50),
  erp_warehouseid nvarchar(50),
  month nvarchar(10)
);

create table wh_stock_changeinfo (
  ID int identity(1,1) primary key,
  stockID int,
  ownercode nvarchar(50),
  warehousecode nvarchar(20),
  storagecode nvarchar(50),
  palletcode nvarchar(50),
  storagetype nvarchar(10),
  inbatch nvarchar(20),
  invcode nvarchar(50),
  ynum decimal(18,4),
  ytasknum decimal(18,4),
  cnum decimal(18,4),
  producedate nvarchar(10),
  expirydate nvarchar(10),
  producenum nvarchar(50),
  producenum_in nvarchar(50),
  producenum_pro nvarchar(50),
  producenum_supplier nvarchar(50),
  ordercode nvarchar(50),
  type nvarchar(4),
  DODATE nvarchar(10),
  dotime nvarchar(12),
  erp_warehouseid nvarchar(50)
);

create table wh_instock (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  ownercode nvarchar(50),
  storagecode nvarchar(50),
  invcode nvarchar(50),
  producedate nvarchar(10),
  expirydate nvarchar(10),
  producenum nvarchar(50),
  producenum_in nvarchar(50),
  producenum_Pro nvarchar(50),
  producenum_supplier nvarchar(50),
  erp_warehouseid nvarchar(50),
  num decimal(18,4),
  status nvarchar(2)
);

create table wh_receipt (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  storagecode nvarchar(50),
  erp_warehouseid nvarchar(50),
  iscross nvarchar(2),
  status nvarchar(2)
);

create table WH_TASK_MOVEGOODS (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  nStorageCode nvarchar(50),
  invcode nvarchar(50),
  produceNum nvarchar(50),
  expiryDate nvarchar(10),
  producenum_in nvarchar(50),
  producenum_Pro nvarchar(50),
  producenum_supplier nvarchar(50),
  status nvarchar(2)
);

create table QC_order_h (
  ID int identity(1,1) primary key,
  StockID int,
  status nvarchar(2)
);

create table wh_stockcheck_ordercode (
  warehousecode nvarchar(20),
  ordercode nvarchar(50),
  orderdate nvarchar(10)
);

create table wh_stockcheck_ordercode_js (
  warehousecode nvarchar(20),
  ordercode nvarchar(50),
  orderdate nvarchar(10)
);

create table wh_stockcheckdock_ordercode (
  warehousecode nvarchar(20),
  ordercode nvarchar(50),
  orderdate nvarchar(10)
);

create table wh_stock_checktask (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  ownercode nvarchar(50),
  orderdate nvarchar(10),
  ordertime nvarchar(10),
  groupcode nvarchar(20),
  toolcode nvarchar(20),
  areacode nvarchar(20),
  storagecode nvarchar(50),
  palletcode nvarchar(50),
  status nvarchar(2),
  billtype nvarchar(2),
  ordercode nvarchar(50),
  makercode nvarchar(50),
  operatorcode nvarchar(50),
  invcode nvarchar(50),
  erp_warehouseid nvarchar(50),
  CheckType nvarchar(2)
);

create table wh_stock_checkvouch (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  ownercode nvarchar(50),
  ordercode nvarchar(50),
  groupcode nvarchar(20),
  areacode nvarchar(20),
  toolcode nvarchar(20),
  storagecode nvarchar(50),
  palletcode nvarchar(50),
  barcode nvarchar(50),
  INVCODE nvarchar(50),
  producedate nvarchar(10),
  expirydate nvarchar(10),
  producenum nvarchar(50),
  producenum_in nvarchar(50),
  producenum_Pro nvarchar(50),
  producenum_supplier nvarchar(50),
  num decimal(18,4),
  StockID int,
  erp_warehouseid nvarchar(50),
  doman nvarchar(50),
  dodate nvarchar(10),
  dotime nvarchar(12),
  status nvarchar(2),
  YNum decimal(18,4),
  Y_palletcode nvarchar(50),
  Y_producedate nvarchar(10),
  Y_expirydate nvarchar(10),
  Y_producenum nvarchar(50),
  Y_producenum_in nvarchar(50),
  Y_producenum_Pro nvarchar(50),
  Y_producenum_supplier nvarchar(50),
  Y_erp_warehouseid nvarchar(50)
);

create table wh_stock_checkdifference (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  ownercode nvarchar(50),
  yownercode nvarchar(50),
  ordercode nvarchar(50),
  purdate nvarchar(10),
  areacode nvarchar(20),
  storagecode nvarchar(50),
  ypalletcode nvarchar(50),
  palletcode nvarchar(50),
  yinvcode nvarchar(50),
  invcode nvarchar(50),
  yproducedate nvarchar(10),
  producedate nvarchar(10),
  yexpirydate nvarchar(10),
  expirydate nvarchar(10),
  yproducenum nvarchar(50),
  producenum nvarchar(50),
  yproducenum_in nvarchar(50),
  producenum_in nvarchar(50),
  yproducenum_pro nvarchar(50),
  producenum_pro nvarchar(50),
  yproducenum_supplier nvarchar(50),
  producenum_supplier nvarchar(50),
  ynum decimal(18,4),
  num decimal(18,4),
  cynum decimal(18,4),
  cytype nvarchar(2),
  doman nvarchar(50),
  erp_corp nvarchar(50),
  erp_warehouseid nvarchar(50),
  Y_erp_warehouseid nvarchar(50),
  StockID int
);

create table wh_stock_checkdifference_tmp (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  ownercode nvarchar(50),
  yownercode nvarchar(50),
  ordercode nvarchar(50),
  areacode nvarchar(20),
  storagecode nvarchar(50),
  ypalletcode nvarchar(50),
  palletcode nvarchar(50),
  barcode nvarchar(50),
  yinvcode nvarchar(50),
  invcode nvarchar(50),
  yproducedate nvarchar(10),
  producedate nvarchar(10),
  yexpirydate nvarchar(10),
  expirydate nvarchar(10),
  yproducenum nvarchar(50),
  producenum nvarchar(50),
  yproducenum_in nvarchar(50),
  producenum_in nvarchar(50),
  yproducenum_Pro nvarchar(50),
  producenum_Pro nvarchar(50),
  yproducenum_supplier nvarchar(50),
  producenum_supplier nvarchar(50),
  ynum decimal(18,4),
  num decimal(18,4),
  cynum decimal(18,4),
  cytype nvarchar(2),
  doman nvarchar(50),
  erp_warehouseid nvarchar(50),
  Y_erp_warehouseid nvarchar(50)
);

create table wh_stock_checkbak (
  id int,
  ordercode nvarchar(50),
  bakdate nvarchar(10),
  baktime nvarchar(12),
  ownercode nvarchar(50),
  warehousecode nvarchar(20),
  areacode nvarchar(20),
  storagecode nvarchar(50),
  palletcode nvarchar(50),
  storagetype nvarchar(10),
  inbatch nvarchar(20),
  invcode nvarchar(50),
  num decimal(18,4),
  tasknum decimal(18,4),
  package decimal(18,4),
  qualitydaynum int,
  producedate nvarchar(10),
  expirydate nvarchar(10),
  producenum nvarchar(50),
  freezestatus nvarchar(2),
  custcode nvarchar(50),
  producenum_in nvarchar(50),
  producenum_Pro nvarchar(50),
  producenum_supplier nvarchar(50),
  erp_warehouseid nvarchar(50),
  month nvarchar(10),
  backtype nvarchar(100),
  backman nvarchar(20),
  backdate nvarchar(10),
  backtime nvarchar(10)
);

create table wh_stock_checkbill_h (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  ownercode nvarchar(50),
  areacode nvarchar(20),
  ordercode nvarchar(50),
  orderdate nvarchar(10),
  ordertime nvarchar(10),
  applicantcode nvarchar(50),
  approvalcode nvarchar(50),
  auditorcode nvarchar(50),
  printstatus nvarchar(2),
  iprintcount int,
  status nvarchar(2),
  hstatus nvarchar(2)
);

create table wh_stock_checkbill_b (
  ID int identity(1,1) primary key,
  ordercode nvarchar(50),
  storagecode nvarchar(50),
  palletcode nvarchar(50),
  invcode nvarchar(50),
  yproducenum nvarchar(50),
  producenum nvarchar(50),
  yproducedate nvarchar(10),
  producedate nvarchar(10),
  yexpirydate nvarchar(10),
  expirydate nvarchar(10),
  yproducenum_in nvarchar(50),
  producenum_in nvarchar(50),
  yproducenum_pro nvarchar(50),
  producenum_pro nvarchar(50),
  yproducenum_supplier nvarchar(50),
  producenum_supplier nvarchar(50),
  ynum decimal(18,4),
  num decimal(18,4),
  cynum decimal(18,4),
  erp_corp nvarchar(50),
  erp_warehouseid nvarchar(50)
);

create table wh_stock_checkdock_h (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  ownercode nvarchar(50),
  billcode nvarchar(50),
  ordercode nvarchar(50),
  erp_corp nvarchar(50),
  erp_warehouseid nvarchar(50),
  billdate nvarchar(10),
  billtime nvarchar(12),
  status nvarchar(2),
  doman nvarchar(50),
  dockstatus nvarchar(2),
  dockstatus_red nvarchar(2)
);

create table wh_stock_checkdock_b (
  ID int identity(1,1) primary key,
  billcode nvarchar(50),
  invcode nvarchar(50),
  producedate nvarchar(10),
  expirydate nvarchar(10),
  producenum nvarchar(50),
  producenum_in nvarchar(50),
  producenum_Pro nvarchar(50),
  producenum_supplier nvarchar(50),
  cynum decimal(18,4),
  ynum decimal(18,4),
  num decimal(18,4)
);

create table wh_stock_checkdock_b_daltetec (
  ID int identity(1,1) primary key,
  billcode nvarchar(50),
  invcode nvarchar(50),
  producedate nvarchar(10),
  expirydate nvarchar(10),
  producenum nvarchar(50),
  producenum_in nvarchar(50),
  producenum_Pro nvarchar(50),
  producenum_supplier nvarchar(50),
  cynum decimal(18,4),
  ynum decimal(18,4),
  num decimal(18,4)
);

create table wh_stock_checktask_bom (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  ownercode nvarchar(50),
  orderdate nvarchar(10),
  ordertime nvarchar(10),
  groupcode nvarchar(20),
  toolcode nvarchar(20),
  areacode nvarchar(20),
  storagecode nvarchar(50),
  palletcode nvarchar(50),
  status nvarchar(2),
  billtype nvarchar(2),
  ordercode nvarchar(50),
  makercode nvarchar(50),
  operatorcode nvarchar(50),
  invcode nvarchar(50),
  erp_warehouseid nvarchar(50)
);

create table wh_stock_checkvouch_bom (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  ownercode nvarchar(50),
  ordercode nvarchar(50),
  groupcode nvarchar(20),
  areacode nvarchar(20),
  storagecode nvarchar(50),
  palletcode nvarchar(50),
  barcode nvarchar(50),
  invcode nvarchar(50),
  producedate nvarchar(10),
  expirydate nvarchar(10),
  producenum nvarchar(50),
  num decimal(18,4),
  num_init decimal(18,4),
  producedate_init nvarchar(10),
  expirydate_init nvarchar(10),
  producenum_init nvarchar(50),
  stockid int,
  erp_warehouseid nvarchar(50),
  doman nvarchar(50),
  dodate nvarchar(10),
  dotime nvarchar(12),
  status nvarchar(2)
);

create table wh_stock_checktask_bom_bom (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  ordercode nvarchar(50),
  storagecode nvarchar(50),
  status nvarchar(2)
);

create table wh_stock_checkvouch_bom_bom (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  ownercode nvarchar(50),
  ordercode nvarchar(50),
  areacode nvarchar(20),
  storagecode nvarchar(50),
  palletcode nvarchar(50),
  barcode nvarchar(50),
  invcode nvarchar(50),
  producedate nvarchar(10),
  expirydate nvarchar(10),
  producenum nvarchar(50),
  num decimal(18,4),
  stockid int,
  doman nvarchar(50),
  dodate nvarchar(10),
  dotime nvarchar(12),
  bomcode nvarchar(50),
  invcode_f nvarchar(50),
  erp_warehouseid nvarchar(50),
  checktype nvarchar(10),
  deptcode nvarchar(50),
  status nvarchar(2)
);

create table wh_stock_checkdifference_bom (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  ownercode nvarchar(50),
  ordercode nvarchar(50),
  areacode nvarchar(20),
  storagecode nvarchar(50),
  palletcode nvarchar(50),
  barcode nvarchar(50),
  invcode nvarchar(50),
  producedate nvarchar(10),
  expirydate nvarchar(10),
  producenum nvarchar(50),
  producenum_in nvarchar(50),
  producenum_Pro nvarchar(50),
  producenum_supplier nvarchar(50),
  stocknum decimal(18,4),
  stockid nvarchar(50),
  N_num decimal(18,4),
  Cy_num decimal(18,4),
  doman nvarchar(50),
  dodate nvarchar(10),
  dotime nvarchar(12),
  bomcode nvarchar(50),
  invcode_f nvarchar(50),
  erp_warehouseid nvarchar(50),
  hzman nvarchar(50),
  hzdate nvarchar(10),
  hztime nvarchar(12),
  QRMan nvarchar(50),
  QRDate nvarchar(10),
  QRTime nvarchar(12),
  status nvarchar(2),
  checktype nvarchar(10),
  deptcode nvarchar(50),
  remark nvarchar(200)
);

create table wh_stock_checkdock_h_bom (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  ownercode nvarchar(50),
  billcode nvarchar(50),
  erp_corp nvarchar(50),
  erp_warehouseid nvarchar(50),
  billdate nvarchar(10),
  billtime nvarchar(12),
  doman nvarchar(50),
  dockstatus nvarchar(2),
  dockstatus_red nvarchar(2),
  checktype nvarchar(10),
  deptcode nvarchar(50)
);

create table wh_stock_checkdock_b_bom (
  ID int identity(1,1) primary key,
  billcode nvarchar(50),
  invcode nvarchar(50),
  cynum decimal(18,4),
  stocknum decimal(18,4),
  pdnum decimal(18,4)
);

create table v_BomInfo (
  BomCode nvarchar(50),
  Invcode_f nvarchar(50),
  Invcode_c nvarchar(50),
  Num decimal(18,4)
);

create table v_stock_invsum (
  warehousecode nvarchar(20),
  ownercode nvarchar(50),
  erp_warehouseid nvarchar(50),
  invcode nvarchar(50),
  Num decimal(18,4)
);

create function dbo.getdatetime(@type nvarchar(10)) returns nvarchar(20) as
begin
  return (case when @type = 'date' then convert(varchar(10), getdate(), 120) else convert(varchar(8), getdate(), 108) end)
end;
create function dbo.trim(@s nvarchar(max)) returns nvarchar(max) as begin return (ltrim(rtrim(@s))) end;
create function dbo.getinvname(@invcode nvarchar(50)) returns nvarchar(100) as
begin return ((select top 1 invname from bd_inventoryinfo where invcode = @invcode)) end;
create function dbo.getpackage(@invcode nvarchar(50)) returns decimal(18,4) as
begin return (isnull((select top 1 package from bd_inventoryinfo where invcode = @invcode), 1)) end;
create function dbo.GetUnitNameByInvCode(@invcode nvarchar(50)) returns nvarchar(50) as
begin return ((select top 1 u.unitname from bd_inventoryinfo i, bd_unitinfo u where i.unitcode = u.unitcode and i.invcode = @invcode)) end;
create function dbo.GetInvCtrstatus(@warehousecode nvarchar(20), @invcode nvarchar(50)) returns nvarchar(2) as
begin return (isnull((select top 1 ctrstatus from bd_inventory_property where warehousecode = @warehousecode and invcode = @invcode), 'N')) end;
create function dbo.getpname(@operatorcode nvarchar(50)) returns nvarchar(50) as
begin return ((select top 1 operatorname from Sys_UserInfo where operatorcode = @operatorcode)) end;
create function dbo.getusername(@operatorcode nvarchar(50)) returns nvarchar(50) as
begin return ((select top 1 operatorname from Sys_UserInfo where operatorcode = @operatorcode)) end;
create function dbo.getownername_f(@ownercode nvarchar(50)) returns nvarchar(100) as
begin return ((select top 1 ownername from bd_ownerinfo where ownercode = @ownercode)) end;
create function dbo.GetToolName(@toolcode nvarchar(20)) returns nvarchar(50) as
begin return ((select top 1 toolname from BD_TOOLINFO where toolcode = @toolcode)) end;
create function dbo.getareaname(@areacode nvarchar(20), @warehousecode nvarchar(20)) returns nvarchar(50) as
begin return ((select top 1 areaname from bd_areainfo where areacode = @areacode and warehousecode = @warehousecode)) end;
create function dbo.getareaname_f(@areacode nvarchar(20), @warehousecode nvarchar(20)) returns nvarchar(50) as
begin return ((select top 1 areaname from bd_areainfo where areacode = @areacode and warehousecode = @warehousecode)) end;
create function dbo.getAreaShortName(@warehousecode nvarchar(20), @areacode nvarchar(20)) returns nvarchar(50) as
begin return ((select top 1 shortname from bd_areainfo where areacode = @areacode and warehousecode = @warehousecode)) end;
create function dbo.getstorageshortname(@storagecode nvarchar(50)) returns nvarchar(50) as
begin return ((select top 1 isnull(shortname, storagecode) from bd_storageinfo where storagecode = @storagecode)) end;
create function dbo.GetStorageType_StorageCode(@storagecode nvarchar(50)) returns nvarchar(10) as
begin return ((select top 1 storagetype from bd_storageinfo where storagecode = @storagecode)) end;
create function dbo.getstoragetype_new(@storagecode nvarchar(50)) returns nvarchar(10) as
begin return ((select top 1 storagetype from bd_storageinfo where storagecode = @storagecode)) end;
create function dbo.GetStockErpWarehouseID(@storagecode nvarchar(50)) returns nvarchar(50) as
begin return ((select top 1 erp_warehouseid from wh_stock where storagecode = @storagecode)) end;
create function dbo.getstorageowner(@storagecode nvarchar(50), @ordercode nvarchar(50)) returns nvarchar(100) as
begin return (isnull((select top 1 b.storagetype + '|' + a.ownercode from wh_stock a, bd_storageinfo b where a.storagecode = b.storagecode and a.storagecode = @storagecode), '')) end;
create function dbo.getstorageowner_CheckTask(@storagecode nvarchar(50), @ordercode nvarchar(50)) returns nvarchar(50) as
begin return (isnull((select top 1 ownercode from wh_stock_checkvouch where storagecode = @storagecode and ordercode = @ordercode and status <> 'X'), (select top 1 ownercode from wh_stock where storagecode = @storagecode))) end;

-- 盘点差异: 每个成品(invcode_f)的组件盘点数与库存数之差的最小值 (CheckDifference_SH 检测齐套)
create function dbo.getPDCY(@ordercode nvarchar(50)) returns @t table (invcode_f nvarchar(50), mincynum decimal(18,4)) as
begin
  insert into @t select a.invcode_f, min(a.num - isnull(b.num, 0)) from wh_stock_checkvouch_bom_bom a left join wh_stock b on a.stockid = b.id
  where a.ordercode = @ordercode and isnull(a.invcode_f, '') <> '' group by a.invcode_f
  return
end;

insert into Sys_SysPoints (PointTitle, PointLanguage, pointinfo) values ('Public_WarehouseNoCL', 'zh_cn', '仓库{0}没有设定策略');
insert into Sys_SysPoints (PointTitle, PointLanguage, pointinfo) values ('Sys_CheckTask_NoLock', 'zh_cn', '未找到盘点任务汇总锁');
insert into Sys_SysPoints (PointTitle, PointLanguage, pointinfo) values ('Sys_IsRunning', 'zh_cn', '汇总正在运行中,请稍后再试');
insert into Sys_SysPoints (PointTitle, PointLanguage, pointinfo) values ('Business_CheckTaskIsDone', 'zh_cn', '盘点任务已完成,不能取消');
insert into Sys_SysPoints (PointTitle, PointLanguage, pointinfo) values ('Business_CheckTaskStatus3', 'zh_cn', '盘点任务已完成,不能重盘');
insert into Sys_SysPoints (PointTitle, PointLanguage, pointinfo) values ('Business_CheckTask_Re_ImNo', 'zh_cn', '即时盘点任务不能重盘');
insert into Sys_SysPoints (PointTitle, PointLanguage, pointinfo) values ('Business_CheckTask_Re_TaskIsNotExists', 'zh_cn', '盘点任务不存在');
insert into Sys_SysPoints (PointTitle, PointLanguage, pointinfo) values ('Business_CheckTaskStatusNot2', 'zh_cn', '盘点任务未全部盘完,不能重盘');
insert into Sys_SysPoints (PointTitle, PointLanguage, pointinfo) values ('Business_PDNoStock', 'zh_cn', '盘点单未完成,不能生成盘点对账单');
insert into Sys_SysPoints (PointTitle, PointLanguage, pointinfo) values ('Business_PDNoDetail', 'zh_cn', '盘点单没有已盘点的明细');
insert into Sys_SysPoints (PointTitle, PointLanguage, pointinfo) values ('Business_PDTaskIsDone', 'zh_cn', '盘点任务未全部完成或已汇总');
insert into Sys_SysPoints (PointTitle, PointLanguage, pointinfo) values ('Business_YStockNumLessThanZero', 'zh_cn', '库位{0}商品{1}(生产日期{2},有效期{3},批号{4})调整后库存小于0');
insert into Sys_SysPoints (PointTitle, PointLanguage, pointinfo) values ('Business_YOwnerDifferentNOwner', 'zh_cn', '库位货主{0}与盘点货主{1}不一致');
