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

-- == 收货、入库单、上架、箱码扫描 (J15-J19) ==
-- 策略 (GetSm_StrategyInfoNew_Only)
create table sm_strategyinfo (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  ownercode nvarchar(100),
  strategycode nvarchar(100),
  strategytype nvarchar(100)
);
-- 每日库存备份 (CheckStockEveryDay)
create table wh_stock_everyday (
  ID int identity(1,1) primary key,
  hzdate nvarchar(100)
);
-- 入库订单
create table po_order_h (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  ordercode nvarchar(100),
  ordertype nvarchar(100),
  billtype nvarchar(100),
  orderstatus nvarchar(100),
  custcode nvarchar(100),
  ownercode nvarchar(100),
  erp_corp nvarchar(100),
  erp_warehouseid nvarchar(100),
  erp_orderid nvarchar(100),
  receiptcount int,
  fordercount int,
  orderdate nvarchar(100),
  makercode nvarchar(100),
  prearrivaldate nvarchar(100),
  isfromds nvarchar(100),
  makername nvarchar(100),
  auditorcode nvarchar(100),
  auditorname nvarchar(100),
  isback nvarchar(100),
  tmswaveno nvarchar(100),
  qhstatus nvarchar(100)
);
create table po_order_b (
  ID int identity(1,1) primary key,
  ordercode nvarchar(100),
  invcode nvarchar(100),
  ordernum decimal(18,4),
  storenum decimal(18,4),
  def nvarchar(100),
  samplestatus nvarchar(100),
  producedate nvarchar(100),
  producenum nvarchar(100),
  expirydate nvarchar(100),
  erp_order_bid nvarchar(100),
  unitcode nvarchar(100),
  inprice decimal(18,4),
  invname nvarchar(100),
  invshortname nvarchar(100),
  invspec nvarchar(100),
  bomcode_b nvarchar(100)
);
-- 汇总单与订单
create table wh_mergebill (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  mergecode nvarchar(100),
  ordercode nvarchar(100),
  ordertype nvarchar(100),
  operatorcode nvarchar(100)
);
-- 收货组盘
create table wh_receipt (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  mergecode nvarchar(100),
  palletcode nvarchar(100) default '',
  barcode nvarchar(100),
  invcode nvarchar(100),
  num decimal(18,4),
  ordernum decimal(18,4),
  expirydate nvarchar(100),
  producedate nvarchar(100),
  producenum nvarchar(100),
  operatorcode nvarchar(100),
  status nvarchar(100),
  ordertype nvarchar(100),
  ownercode nvarchar(100),
  warestatus nvarchar(100),
  erp_warehouseid nvarchar(100),
  erp_corp nvarchar(100),
  receipttype nvarchar(100),
  dodate nvarchar(100),
  dotime nvarchar(100),
  inbatch nvarchar(100),
  storagecode nvarchar(100),
  iscross nvarchar(100),
  billtype nvarchar(100),
  orderbid decimal(18,4),
  producenum_in nvarchar(100),
  producenum_pro nvarchar(100),
  producenum_supplier nvarchar(100),
  confirmman nvarchar(100),
  confirmdate nvarchar(100),
  confirmtime nvarchar(100),
  instockman nvarchar(100),
  instockdate nvarchar(100),
  instocktime nvarchar(100),
  bomcode_receipt nvarchar(100),
  tmppalletcode nvarchar(100),
  ordercode nvarchar(100),
  deptno nvarchar(100),
  zrzxcode nvarchar(100),
  custcode_out nvarchar(100),
  isgreenhouse nvarchar(100),
  boxrule decimal(18,4),
  boxcnt decimal(18,4),
  erpreceipttype nvarchar(100),
  ylly nvarchar(100),
  ylbz nvarchar(100),
  ylpc nvarchar(100),
  zjflag nvarchar(100),
  containertype nvarchar(100),
  containercnt decimal(18,4),
  ripeness nvarchar(100),
  yinvcode nvarchar(100),
  inventorygroup nvarchar(100),
  unionflag nvarchar(100)
);
create table wh_receipt_backup (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  mergecode nvarchar(100),
  invcode nvarchar(100),
  num decimal(18,4),
  orderbid decimal(18,4)
);
create table wh_receipt_uniquecode (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  mergecode nvarchar(100),
  receiptid decimal(18,4),
  palletcode nvarchar(100),
  invcode nvarchar(100),
  invsn nvarchar(100),
  boxsn nvarchar(100),
  producedate nvarchar(100),
  scanman nvarchar(100),
  scandate nvarchar(100),
  scantime nvarchar(100),
  status nvarchar(100),
  iscross nvarchar(100)
);
create table wh_inbox (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  invcode nvarchar(100),
  invsn nvarchar(100),
  boxsn nvarchar(100),
  zxtype nvarchar(100),
  producedate nvarchar(100),
  status nvarchar(100),
  scanman nvarchar(100),
  scandate nvarchar(100),
  scantime nvarchar(100)
);
create table sys_uploadfile (
  ID int identity(1,1) primary key,
  ordercode nvarchar(100),
  filenames nvarchar(100),
  filepath_o nvarchar(100),
  filepath_m nvarchar(100),
  filepath_real_o nvarchar(100),
  filepath_real_m nvarchar(100),
  warehousecode nvarchar(100),
  producenum nvarchar(100),
  receiptid decimal(18,4),
  invcode nvarchar(100),
  upwaveno nvarchar(100),
  uploadman nvarchar(100),
  uploaddate nvarchar(100),
  uploadtime nvarchar(100)
);
-- 收货差异原因
create table bd_receivingdifference (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  remark nvarchar(500)
);
-- 库位、库区与ERP仓库
create table bd_storageinfo (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  storagecode nvarchar(100),
  areacode nvarchar(100),
  storagetype nvarchar(100),
  storagetype_cc nvarchar(100),
  ownercode nvarchar(100),
  ispiece nvarchar(100),
  bindtype nvarchar(100),
  bindcode nvarchar(100),
  freezestatus nvarchar(100),
  palletnum int,
  goodsnum int,
  uporder int,
  abcdefinition nvarchar(100),
  picktype nvarchar(100)
);
create table bd_erpstoretoarea (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  areacode nvarchar(100),
  erp_corp nvarchar(100),
  erp_warehouseid nvarchar(100)
);
-- 托盘
create table bd_palletinfo (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  palletcode nvarchar(100),
  usestatus nvarchar(100),
  releaseman nvarchar(100),
  releasetime nvarchar(100)
);
-- 商品
create table bd_inventoryinfo (
  ID int identity(1,1) primary key,
  invcode nvarchar(100),
  invname nvarchar(100),
  invspec nvarchar(100),
  unitcode nvarchar(100),
  package decimal(18,4),
  smallcategory nvarchar(100),
  barcode nvarchar(100),
  qualitydaynum decimal(18,4),
  inprice decimal(18,4),
  inventorygroup nvarchar(100)
);
create table bd_inventory_property (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  invcode nvarchar(100),
  ctrstatus nvarchar(100),
  ctrdate nvarchar(100),
  receiptrate nvarchar(100),
  storagetype_cc nvarchar(100),
  minfloor int,
  maxfloor int,
  qualitydaynum decimal(18,4),
  isproducenum_in nvarchar(100),
  isproducenum_pro nvarchar(100),
  isproducenum_supplier nvarchar(100),
  issample nvarchar(100),
  samplenum decimal(18,4),
  unqualifiedrate decimal(18,4),
  isovercharge nvarchar(100),
  overchargenum decimal(18,4),
  isuniquecode nvarchar(100),
  abcdefinition nvarchar(100),
  isgreenhouse nvarchar(100)
);
-- 待上架与库存
create table wh_instock (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  receiptid decimal(18,4),
  mergecode nvarchar(100),
  palletcode nvarchar(100) default '',
  storagecode nvarchar(100),
  storagetype nvarchar(100),
  invcode nvarchar(100),
  num decimal(18,4),
  realnum decimal(18,4),
  inbatch nvarchar(100),
  ownercode nvarchar(100),
  erp_corp nvarchar(100),
  erp_warehouseid nvarchar(100),
  receipttype nvarchar(100),
  producedate nvarchar(100),
  producenum nvarchar(100),
  expirydate nvarchar(100),
  qualitydaynum decimal(18,4),
  producenum_in nvarchar(100),
  producenum_pro nvarchar(100),
  producenum_supplier nvarchar(100),
  status nvarchar(100),
  operatorcode nvarchar(100),
  dodate nvarchar(100),
  bdotime nvarchar(100),
  edotime nvarchar(100),
  realstoragecode nvarchar(100),
  tmppalletcode nvarchar(100),
  checkcyflag nvarchar(100),
  receiptdate nvarchar(100),
  receipttime nvarchar(100),
  wh_check_diff_flwid nvarchar(100),
  ordertype nvarchar(100)
);
create table wh_instock_detail (
  id int,
  storagecode nvarchar(100),
  invcode nvarchar(100),
  num decimal(18,4),
  operatorcode nvarchar(100),
  dodate nvarchar(100),
  dotime nvarchar(100)
);
create table wh_stock (
  ID int identity(1,1) primary key,
  ownercode nvarchar(100),
  warehousecode nvarchar(100),
  storagecode nvarchar(100),
  palletcode nvarchar(100) default '',
  storagetype nvarchar(100),
  areacode nvarchar(100),
  inbatch nvarchar(100),
  invcode nvarchar(100),
  num decimal(18,4),
  tasknum decimal(18,4),
  package decimal(18,4),
  qualitydaynum decimal(18,4),
  producedate nvarchar(100),
  expirydate nvarchar(100),
  producenum nvarchar(100),
  freezestatus nvarchar(100),
  erp_warehouseid nvarchar(100),
  producenum_in nvarchar(100),
  producenum_pro nvarchar(100),
  producenum_supplier nvarchar(100),
  custcode nvarchar(100),
  containertype nvarchar(100),
  containercnt decimal(18,4),
  ripeness nvarchar(100)
);
create table bd_unitinfo (
  ID int identity(1,1) primary key,
  unitcode nvarchar(100),
  unitname nvarchar(100)
);
-- 库区
create table bd_areainfo (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  areacode nvarchar(100),
  areaname nvarchar(100),
  areashortname nvarchar(100),
  uporder int
);
-- 当前日期/时间: 'date' yyyy-mm-dd, 'time' hh:mi:ss
create function dbo.getdatetime(@type nvarchar(10)) returns nvarchar(20) as begin return (case when @type = 'date' then convert(varchar(10), getdate(), 23) else convert(varchar(8), getdate(), 108) end) end;
create function dbo.getpackage(@invcode nvarchar(100)) returns decimal(18,4) as begin return (select isnull(max(package), 1) from bd_inventoryinfo where invcode = @invcode) end;
create function dbo.getinvname(@invcode nvarchar(100)) returns nvarchar(100) as begin return (select max(invname) from bd_inventoryinfo where invcode = @invcode) end;
create function dbo.getunitname(@unitcode nvarchar(100)) returns nvarchar(100) as begin return (select isnull(max(unitname), @unitcode) from bd_unitinfo where unitcode = @unitcode) end;
create function dbo.getareaname(@areacode nvarchar(100), @warehousecode nvarchar(100)) returns nvarchar(100) as begin return (select max(areaname) from bd_areainfo where areacode = @areacode and warehousecode = @warehousecode) end;
create function dbo.getareashortname(@warehousecode nvarchar(100), @areacode nvarchar(100)) returns nvarchar(100) as begin return (select max(areashortname) from bd_areainfo where areacode = @areacode and warehousecode = @warehousecode) end;
create function dbo.GetStorageType_New(@storagecode nvarchar(100)) returns nvarchar(100) as begin return (select max(storagetype) from bd_storageinfo where storagecode = @storagecode) end;
-- 分步式收货(@filetype Y)与快速收货能否同用: @istodo 1 通用; 否则单号已有快速收货记录(直接写成状态1)时为 N
create function dbo.CheckReceiptType(@mergecode nvarchar(100), @filetype nvarchar(10), @istodo nvarchar(10)) returns nvarchar(1) as begin return (case when @istodo = '1' or not exists (select 1 from wh_receipt where mergecode = @mergecode and status = '1' and isnull(confirmman, '') = '') then 'Y' else 'N' end) end;
-- 货主
create table bd_ownerinfo (
  ID int identity(1,1) primary key,
  ownercode nvarchar(100),
  ownername nvarchar(100),
  bd_status nvarchar(100)
);
-- 盘点单 (上架校检读)
create table wh_stock_checkvouch (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  storagecode nvarchar(100),
  erp_warehouseid nvarchar(100),
  num decimal(18,4),
  status nvarchar(100)
);
-- 移库补货任务 (上架校检读)
create table wh_task_movegoods (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  invcode nvarchar(100),
  nstoragecode nvarchar(100),
  npalletcode nvarchar(100),
  status nvarchar(100),
  producenum nvarchar(100),
  expirydate nvarchar(100),
  producenum_in nvarchar(100),
  producenum_pro nvarchar(100),
  producenum_supplier nvarchar(100),
  tpalletcode nvarchar(100) default ''
);
-- 物流分类
create table bd_logiclass_category (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  categorycode nvarchar(100),
  classcode nvarchar(100)
);
create table bd_logiclass_invcode (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  invcode nvarchar(100),
  classcode nvarchar(100)
);
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_RealNumBiggerThanOrderNum','zh_cn','实收数量大于订单数量,请检查');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_OrderIsNotExistInv','zh_cn','订单中不存在该商品,请检查');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_StorageERPNotSameToOrder','zh_cn','库位所属ERP仓库与订单不一致,请检查');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_MergeCodeNotExists','zh_cn','合单号:{0}在系统中找不到,请检查');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_SubmitSuccess','zh_cn','提交成功');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Public_UnqualifiedReasonNotExist','zh_cn','仓库{0}未维护不合格原因,请检查');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Public_clNotFound','zh_cn','策略{0}未设定,请检查');
-- 库存变更记账 (GetStockChangeSQL)
create table wh_stock_changeinfo (
  ID int identity(1,1) primary key,
  stockid int,
  ownercode nvarchar(100),
  warehousecode nvarchar(100),
  storagecode nvarchar(100),
  palletcode nvarchar(100),
  storagetype nvarchar(100),
  inbatch nvarchar(100),
  invcode nvarchar(100),
  ynum decimal(18,4),
  cnum decimal(18,4),
  producedate nvarchar(100),
  expirydate nvarchar(100),
  producenum nvarchar(100),
  custcode nvarchar(100),
  ordercode nvarchar(100),
  type nvarchar(100),
  dodate nvarchar(100),
  dotime nvarchar(100),
  ytasknum decimal(18,4),
  producenum_in nvarchar(100),
  producenum_pro nvarchar(100),
  producenum_supplier nvarchar(100),
  containertype nvarchar(100),
  containercnt decimal(18,4),
  ripeness nvarchar(100)
);
-- 汇总控制锁
create table sm_hzlock (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  lockcode nvarchar(100),
  status nvarchar(100)
);
-- 单据类型
create table bd_billtype_b (
  ID int identity(1,1) primary key,
  billtype nvarchar(100),
  billid nvarchar(100),
  billname nvarchar(100),
  isproducenum nvarchar(100),
  iszzcx nvarchar(100),
  autoloadnum nvarchar(100),
  isbased nvarchar(100),
  ischeckproducenumrule nvarchar(100),
  isflag nvarchar(100),
  isonereceipt nvarchar(100)
);
-- 收货分组、入库单及其临时表 (generation_po_final)
create table wh_receipt_group (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  ownercode nvarchar(100),
  mergecode nvarchar(100),
  invcode nvarchar(100),
  num decimal(18,4),
  surnum decimal(18,4),
  producenum nvarchar(100),
  expirydate nvarchar(100),
  producedate nvarchar(100),
  ordercode nvarchar(100),
  ordertype nvarchar(100),
  erp_warehouseid nvarchar(100),
  bomcode_group nvarchar(100),
  orderbid decimal(18,4),
  producenum_in nvarchar(100),
  producenum_pro nvarchar(100),
  producenum_supplier nvarchar(100)
);
create table po_final_h_tmp (
  ID int identity(1,1) primary key,
  ownercode nvarchar(100),
  warehousecode nvarchar(100),
  mergecode nvarchar(100),
  billcode nvarchar(100),
  ordercode nvarchar(100),
  billdate nvarchar(100),
  prearrivaldate nvarchar(100),
  orderdate nvarchar(100),
  custcode nvarchar(100),
  status nvarchar(100),
  printstatus nvarchar(100),
  iprintcount decimal(18,4),
  billtype nvarchar(100),
  erp_orderid nvarchar(100),
  isfromds nvarchar(100),
  makercode nvarchar(100),
  makername nvarchar(100),
  auditorcode nvarchar(100),
  auditorname nvarchar(100),
  ordertype nvarchar(100),
  isback nvarchar(100)
);
create table po_final_b_tmp (
  ID int identity(1,1) primary key,
  mergecode nvarchar(100),
  ordercode nvarchar(100),
  invcode nvarchar(100),
  invname nvarchar(100),
  unitcode nvarchar(100),
  num decimal(18,4),
  inprice decimal(18,4),
  nmoney decimal(18,4),
  producenum nvarchar(100),
  producedate nvarchar(100),
  expirydate nvarchar(100),
  invshortname nvarchar(100),
  invspec nvarchar(100),
  erp_order_bid nvarchar(100),
  mxid nvarchar(100),
  bomcode_final nvarchar(100),
  producenum_in nvarchar(100),
  producenum_pro nvarchar(100),
  producenum_supplier nvarchar(100),
  orderbid decimal(18,4)
);
create table po_final_h (
  ID int identity(1,1) primary key,
  billcode nvarchar(100),
  ordercode nvarchar(100),
  warehousecode nvarchar(100),
  orderdate nvarchar(100),
  billdate nvarchar(100),
  billtime nvarchar(100),
  custcode nvarchar(100),
  billtype nvarchar(100),
  status nvarchar(100),
  printstatus nvarchar(100),
  iprintcount decimal(18,4),
  ownercode nvarchar(100),
  erp_corp nvarchar(100),
  erp_warehouseid nvarchar(100),
  dockstatus nvarchar(100),
  erp_orderid nvarchar(100),
  isfromds nvarchar(100),
  makercode nvarchar(100),
  makername nvarchar(100),
  auditorcode nvarchar(100),
  auditorname nvarchar(100),
  ordertype nvarchar(100),
  isback nvarchar(100),
  isfromerp nvarchar(100),
  zrzxcode nvarchar(100),
  erpreceipttype nvarchar(100)
);
create table po_final_b (
  ID int identity(1,1) primary key,
  billcode nvarchar(100),
  invcode nvarchar(100),
  invname nvarchar(100),
  invspec nvarchar(100),
  unitcode nvarchar(100),
  producenum nvarchar(100),
  expirydate nvarchar(100),
  producedate nvarchar(100),
  inprice decimal(18,4),
  num decimal(18,4),
  erp_order_bid nvarchar(100),
  mxid nvarchar(100),
  bomcode_final nvarchar(100),
  orderbid decimal(18,4),
  producenum_in nvarchar(100),
  producenum_pro nvarchar(100),
  producenum_supplier nvarchar(100),
  containertype nvarchar(100),
  containercnt decimal(18,4),
  ripeness nvarchar(100),
  deptno nvarchar(100),
  yinvcode nvarchar(100),
  ylly nvarchar(100),
  ylbz nvarchar(100),
  ylpc nvarchar(100)
);
-- 单据操作记录
create table wh_operation_order (
  ID int identity(1,1) primary key,
  ordercode nvarchar(100),
  ordertype nvarchar(100),
  operationtype nvarchar(100),
  doman nvarchar(100),
  dodate nvarchar(100),
  dotime nvarchar(100),
  warehousecode nvarchar(100)
);
create function dbo.trim(@s nvarchar(4000)) returns nvarchar(4000) as begin return (ltrim(rtrim(@s))) end;
-- 入库单是否按批次分单: 单据类型的 isproducenum
create function dbo.GetFinal_IsProduceNum(@ordertype nvarchar(100), @billtype nvarchar(100)) returns nvarchar(1) as begin return (select isnull(max(isproducenum), 'N') from bd_billtype_b where billtype = @ordertype and billid = @billtype) end;
-- 订单是否收完: 每行入库数量不小于订单数量时为 1
create function dbo.CheckPoOrderDone(@ordercode nvarchar(100)) returns nvarchar(1) as begin return (case when exists (select 1 from po_order_b where ordercode = @ordercode and isnull(storenum, 0) < isnull(ordernum, 0)) then '0' else '1' end) end;
-- 删除的收货组盘与待上架 (DeleteReceipt_One)
create table wh_receipt_delbak (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  mergecode nvarchar(100),
  palletcode nvarchar(100),
  barcode nvarchar(100),
  invcode nvarchar(100),
  num decimal(18,4),
  expirydate nvarchar(100),
  producedate nvarchar(100),
  inbatch nvarchar(100),
  dodate nvarchar(100),
  dotime nvarchar(100),
  operatorcode nvarchar(100),
  status nvarchar(100),
  ordertype nvarchar(100),
  producenum nvarchar(100),
  ownercode nvarchar(100),
  warestatus nvarchar(100),
  ordercode nvarchar(100),
  tmppalletcode nvarchar(100),
  erp_warehouseid nvarchar(100),
  erp_corp nvarchar(100),
  receipttype nvarchar(100),
  ordernum decimal(18,4),
  iscross nvarchar(100),
  storagecode nvarchar(100),
  delman nvarchar(100),
  deldate nvarchar(100),
  deltime nvarchar(100)
);
create table wh_instock_delbak (
  ID int identity(1,1) primary key,
  receiptid decimal(18,4),
  warehousecode nvarchar(100),
  palletcode nvarchar(100),
  storagecode nvarchar(100),
  realstoragecode nvarchar(100),
  storagetype nvarchar(100),
  invcode nvarchar(100),
  num decimal(18,4),
  realnum decimal(18,4),
  mergecode nvarchar(100),
  inbatch nvarchar(100),
  dodate nvarchar(100),
  bdotime nvarchar(100),
  edotime nvarchar(100),
  operatorcode nvarchar(100),
  status nvarchar(100),
  producenum nvarchar(100),
  producedate nvarchar(100),
  expirydate nvarchar(100),
  qualitydaynum decimal(18,4),
  ordertype nvarchar(100),
  ownercode nvarchar(100),
  tmppalletcode nvarchar(100),
  checkcyflag nvarchar(100),
  receiptdate nvarchar(100),
  receipttime nvarchar(100),
  wh_check_diff_flwid nvarchar(100),
  receipttype nvarchar(100),
  erp_corp nvarchar(100),
  erp_warehouseid nvarchar(100),
  delman nvarchar(100),
  deldate nvarchar(100),
  deltime nvarchar(100)
);
-- 拣货、复核任务 (释放托盘时读)
create table wh_pick (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  tpalletcode nvarchar(100) default '',
  taskstatus nvarchar(100)
);
create table wh_rechecktask (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  palletcode nvarchar(100) default '',
  status nvarchar(100)
);
create table wh_pickbz_h (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  tpalletcode nvarchar(100) default '',
  taskstatus nvarchar(100)
);
create table wh_pickbz_b (
  ID int identity(1,1) primary key,
  palletcode nvarchar(100) default '',
  orderstatus nvarchar(100),
  warehousecode nvarchar(100),
  ordercode nvarchar(100),
  invcode nvarchar(100),
  outnum decimal(18,4),
  upnum decimal(18,4),
  erp_corp nvarchar(100),
  erp_warehouseid nvarchar(100),
  producedate nvarchar(100),
  expirydate nvarchar(100),
  producenum nvarchar(100)
);
-- 抽检
create table wh_sample (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  ordercode nvarchar(100),
  ordertype nvarchar(100),
  custcode nvarchar(100),
  invcode nvarchar(100),
  ordernum decimal(18,4),
  samplenum decimal(18,4),
  unqualifiednum decimal(18,4),
  sampleresult nvarchar(100),
  remark nvarchar(500),
  operatorcode nvarchar(100),
  sampledate nvarchar(100),
  sampletime nvarchar(100)
);
create table bd_sampleremark (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  remark nvarchar(500)
);
-- 客户/供应商
create table bd_customerinfo (
  ID int identity(1,1) primary key,
  custcode nvarchar(100),
  custname nvarchar(100),
  type nvarchar(100),
  ownercode nvarchar(100),
  fdeptproperty nvarchar(100)
);
-- 组装拆卸入库: 单据类型的 iszzcx
create function dbo.getIsZZCX(@ordertype nvarchar(100), @billtype nvarchar(100)) returns nvarchar(1) as begin return (select isnull(max(iszzcx), 'N') from bd_billtype_b where billtype = @ordertype and billid = @billtype) end;
create function dbo.GetbillName(@billtype nvarchar(100), @ordertype nvarchar(100)) returns nvarchar(100) as begin return (select max(billname) from bd_billtype_b where billid = @billtype and billtype = @ordertype) end;
create function dbo.getcustomername_f(@custcode nvarchar(100)) returns nvarchar(100) as begin return (select max(custname) from bd_customerinfo where custcode = @custcode) end;
-- 收货是否校验批号规则: 单据类型的 ischeckproducenumrule
create function dbo.getProducenumCheckRule(@ordertype nvarchar(100), @billtype nvarchar(100)) returns nvarchar(1) as begin return (select isnull(max(ischeckproducenumrule), 'N') from bd_billtype_b where billtype = @ordertype and billid = @billtype) end;
-- 已备份的入库单 (CheckDelHistory)
create table po_final_h_backup (
  ID int identity(1,1) primary key,
  billcode nvarchar(100),
  warehousecode nvarchar(100)
);
create table po_final_b_backup (
  ID int identity(1,1) primary key,
  billcode nvarchar(100),
  invcode nvarchar(100),
  producedate nvarchar(100),
  num decimal(18,4)
);
-- 单号池 (GetFinalBillCode)
create table wh_pool_ordercode (
  ID int identity(1,1) primary key,
  ordercode nvarchar(100),
  ordertype nvarchar(100),
  orderdate nvarchar(100),
  warehousecode nvarchar(100),
  ordertime nvarchar(100)
);
-- 出库订单 (复核读写)
create table so_order_h (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  ordercode nvarchar(100),
  ustatus nvarchar(100),
  orderstatus nvarchar(100)
);
-- 下一个单号: 类型 + 日期 + 当日第几个(4位)
create function dbo.GetFinalBillCode(@type nvarchar(20), @warehousecode nvarchar(100)) returns nvarchar(50) as begin return (@type + convert(varchar(8), getdate(), 112) + right('0000' + cast((select count(*) + 1 from wh_pool_ordercode where ordertype = @type and warehousecode = @warehousecode and orderdate = convert(varchar(10), getdate(), 23)) as varchar(10)), 4)) end;
-- 操作员
create table sys_userinfo (
  ID int identity(1,1) primary key,
  operatorcode nvarchar(100),
  operatorname nvarchar(100),
  flag nvarchar(100)
);
-- 客户物流属性
create table bd_customer_property (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  custcode nvarchar(100),
  issample nvarchar(100),
  mtype nvarchar(100)
);
-- 2096 批号登记
create table wh_producenuminfo_2096 (
  ID int identity(1,1) primary key,
  producenum nvarchar(100),
  custcode nvarchar(100),
  ordercode nvarchar(100),
  isnoorder nvarchar(100),
  addman nvarchar(100),
  adddate nvarchar(100),
  addtime nvarchar(100)
);
create function dbo.getusername(@operatorcode nvarchar(100)) returns nvarchar(100) as begin return (select max(operatorname) from Sys_UserInfo where operatorcode = @operatorcode) end;
create function dbo.getCustIssample(@custcode nvarchar(100), @warehousecode nvarchar(100)) returns nvarchar(10) as begin return (select isnull(max(issample), '0') from bd_customer_property where custcode = @custcode and warehousecode = @warehousecode) end;
-- ERP 仓库
create table bd_erpstoreinfo (
  ID int identity(1,1) primary key,
  erp_corp nvarchar(100),
  erp_warehouseid nvarchar(100),
  erp_warehousename nvarchar(100),
  isth nvarchar(100)
);
create function dbo.GetERPStoreName_f(@erp_corp nvarchar(100), @erp_warehouseid nvarchar(100)) returns nvarchar(100) as begin return (select max(erp_warehousename) from bd_erpstoreinfo where erp_corp = @erp_corp and erp_warehouseid = @erp_warehouseid) end;
-- 差异回库上架明细
create table wh_pickbz_b_detail (
  id int,
  storagecode nvarchar(100),
  invcode nvarchar(100),
  num decimal(18,4),
  operatorcode nvarchar(100),
  dodate nvarchar(100),
  dotime nvarchar(100)
);
create function dbo.GetOwnerName_f(@ownercode nvarchar(100)) returns nvarchar(100) as begin return (select max(ownername) from bd_ownerinfo where ownercode = @ownercode) end;
-- 唯一码解析规则: typecode 5 总长(startbit), 3 码类型, 0 商品, 1 生产日期, 2 流水号, 4 产线 (startbit 起点, endbit 长度)
create table sm_inventory_analysis (
  ID int identity(1,1) primary key,
  typecode nvarchar(100),
  startbit int,
  endbit int
);
create table bd_prasuniquecode_rule (
  ID int identity(1,1) primary key,
  uniquetype nvarchar(100),
  part1_length int,
  part2_length int,
  part3_length int,
  part4_length int,
  part5_length int,
  part6_length int,
  part7_length int,
  part8_length int,
  part9_length int,
  part10_length int
);
-- 唯一码池
create table wh_pool_uniquecode (
  ID int identity(1,1) primary key,
  uniquecode nvarchar(100),
  ordertype nvarchar(100),
  invcode nvarchar(100),
  producedate nvarchar(100),
  isline nvarchar(100)
);
-- 商品条码
create table bd_barcodeinfo (
  ID int identity(1,1) primary key,
  invcode nvarchar(100),
  barcode nvarchar(100),
  isyl nvarchar(100)
);
-- 唯一码的生产日期
create function dbo.getSNproducedate(@sn nvarchar(100)) returns nvarchar(100) as begin return (select max(producedate) from wh_pool_UniqueCode where uniquecode = @sn) end;
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_MergeCodeNotEmpty','zh_cn','合单号不能为空');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_InvCodeNotEmpty','zh_cn','商品编码不能为空');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_PDA_ScannerNotEmpty','zh_cn','扫描人不能为空');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_PDA_PalletCodeNotEmpty','zh_cn','托盘号不能为空');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_PDA_UniqueCodeScanError','zh_cn','唯一码扫描错误,请检查');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_PDA_ScanInv','zh_cn','请扫描商品唯一码');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_PDA_ScanInvNotRight','zh_cn','扫描的商品与当前商品不符');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_PDA_UniqueCodeNotInBox','zh_cn','该唯一码未装箱');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_PDA_UniqueStatusIsNotInStock','zh_cn','唯一码状态为【{0}】,不能收货');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_PDA_UniqueCodeIsInStock','zh_cn','该唯一码已入库');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_PDA_ScanRepeated','zh_cn','重复扫描');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_PDA_UinqueCodeIsUsed','zh_cn','该唯一码已被使用');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_PDA_UniqueCodeisScanToOtherPeople','zh_cn','该唯一码已被其他人扫描');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_PDA_UinqueCodeToInvCodeNotBaseInfo','zh_cn','唯一码对应的商品{0}没有主档信息');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_PDA_UinqueCodeToInvPropertyNotBaseInfo','zh_cn','唯一码对应的商品{0}没有物流属性');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_PDA_UinqueCodeToBarcodeNotBaseInfo','zh_cn','唯一码对应的商品{0}没有条码信息');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_PDA_BoxNoIsMulProduceDate','zh_cn','箱码{0}中的商品生产日期不一致');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_PDA_BoxNoNoInv','zh_cn','箱码{0}中没有商品');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_PDA_BoxNoNoExist','zh_cn','箱码不存在{0}');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_PDA_BoxNoNotAgreementToInv','zh_cn','箱码{0}中的数量{1}与商品包装{2}不符');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_PDA_InvIsNotExist','zh_cn','商品不存在{0}');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_PDA_GetUniqueCodeProduceDate','zh_cn','获取唯一码{0}的生产日期失败');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_PDA_GetUniqueCodeExprity','zh_cn','获取唯一码{0}的失效日期失败');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_PDA_ScanNumLessThan0','zh_cn','扫描数量必须大于0');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_PDA_ProduceDateNotLess','zh_cn','生产日期不能早于{0}');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_PDA_UniqueRuleNotEmpty','zh_cn','未维护唯一码解析规则');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_PDA_UniqueLengthEx','zh_cn','唯一码长度不符合解析规则');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_PDA_UniqueNotExist','zh_cn','唯一码{0}不存在');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_PDA_BoxNoIsUsed','zh_cn','该箱号已被使用');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_PDA_OtherPeopleScan','zh_cn','该唯一码正被其他人扫描');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Business_PDA_UniqueCodeInOtherBox','zh_cn','该唯一码已装入其他包装箱');
-- 商品ABC定义 (Apply_Property)
create table abc_byhand (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  invcode nvarchar(100),
  abctype nvarchar(100)
);
create table abc_apply_log (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  invcode nvarchar(100),
  invname nvarchar(100),
  abctype nvarchar(100),
  doman nvarchar(100),
  dodate nvarchar(100),
  dotime nvarchar(100)
);
-- 新的入库批次: RK + 日期 + 当日第几个批次(4位); 结果码 0
create procedure dbo.CreateUnCode_RK @invcode nvarchar(50), @operatorcode nvarchar(50), @result_errno int output, @result varchar(4096) output as begin set @result_errno = 0 set @result = 'RK' + convert(varchar(8), getdate(), 112) + right('0000' + cast((select count(distinct producenum) + 1 from wh_receipt where producenum like 'RK' + convert(varchar(8), getdate(), 112) + '%') as varchar(10)), 4) end;
create procedure dbo.CreateUnCode_RK_ZJ @invcode nvarchar(50), @custcode nvarchar(50), @operatorcode nvarchar(50), @result_errno int output, @result varchar(4096) output as begin set @result_errno = 0 set @result = 'RK' + convert(varchar(8), getdate(), 112) + right('0000' + cast((select count(distinct producenum) + 1 from wh_receipt where producenum like 'RK' + convert(varchar(8), getdate(), 112) + '%') as varchar(10)), 4) end;
create procedure dbo.CreateUnCode_RK_2096 @invcode nvarchar(50), @custcode nvarchar(50), @ordercode nvarchar(50), @operatorcode nvarchar(50), @dhdate nvarchar(20), @result_errno int output, @result varchar(4096) output as begin set @result_errno = 0 set @result = 'RK' + convert(varchar(8), getdate(), 112) + right('0000' + cast((select count(distinct producenum) + 1 from wh_receipt where producenum like 'RK' + convert(varchar(8), getdate(), 112) + '%') as varchar(10)), 4) end;
create function dbo.getinvspec(@invcode nvarchar(100)) returns nvarchar(100) as begin return (select max(invspec) from bd_inventoryinfo where invcode = @invcode) end;
-- 商品的主计量单位
create function dbo.getmainunit(@invcode nvarchar(100), @warehousecode nvarchar(100)) returns nvarchar(100) as begin return (select max(unitcode) from bd_inventoryinfo where invcode = @invcode) end;
create function dbo.GetInvUnitName(@invcode nvarchar(100)) returns nvarchar(100) as begin return (select max(b.unitname) from bd_inventoryinfo a, bd_unitinfo b where a.unitcode = b.unitcode and a.invcode = @invcode) end;
-- 货主 ERP 仓库对应库区的第一个库位
create function dbo.GetDefaultStoragecode(@ownercode nvarchar(100), @erp_warehouseid nvarchar(100), @warehousecode nvarchar(100)) returns nvarchar(100) as begin return (select min(a.storagecode) from bd_storageinfo a, bd_erpstoretoarea b where a.warehousecode = b.warehousecode and a.areacode = b.areacode and b.erp_corp = @ownercode and b.erp_warehouseid = @erp_warehouseid and a.warehousecode = @warehousecode) end;
-- 责任中心
create table bd_zrzx (
  ID int identity(1,1) primary key,
  ownercode nvarchar(100),
  code nvarchar(100),
  name nvarchar(100)
);
create function dbo.GetErpWarehouseIDName_new(@erp_warehouseid nvarchar(100), @warehousecode nvarchar(100), @erp_corp nvarchar(100)) returns nvarchar(100) as begin return (select max(erp_warehousename) from bd_erpstoreinfo where erp_corp = @erp_corp and erp_warehouseid = @erp_warehouseid) end;
create function dbo.getusername_f(@operatorcode nvarchar(100)) returns nvarchar(100) as begin return (select max(operatorname) from Sys_UserInfo where operatorcode = @operatorcode) end;
create function dbo.getisgreenhouse(@invcode nvarchar(50), @warehousecode nvarchar(50)) returns nvarchar(1) as begin return (select top 1 isnull(isgreenhouse, 'N') from BD_INVENTORY_PROPERTY where invcode = @invcode and warehousecode = @warehousecode) end;
-- 周转工具
create table BD_TOOLINFO (
  toolcode nvarchar(50) primary key,
  toolname nvarchar(100)
);
create function dbo.gettransfertool(@toolcode nvarchar(50)) returns nvarchar(100) as begin return (select top 1 toolname from BD_TOOLINFO where toolcode = @toolcode) end;
create function dbo.Getqualityday(@invcode nvarchar(100)) returns decimal(18,4) as begin return (select max(qualitydaynum) from bd_inventoryinfo where invcode = @invcode) end;
create function dbo.GetAreaCodeByStorageCode(@storagecode nvarchar(100), @warehousecode nvarchar(100)) returns nvarchar(100) as begin return (select max(areacode) from bd_storageinfo where storagecode = @storagecode and warehousecode = @warehousecode) end;
-- 默认值描述
create table sys_default (
  defaultid varchar(10),
  DefaultValue nvarchar(50),
  Defaultdesc nvarchar(100)
);
create function dbo.getdefaultdesc(@value nvarchar(50), @defaultid varchar(10), @language varchar(10)) returns nvarchar(100) as begin return (select Defaultdesc from sys_default where defaultid = @defaultid and DefaultValue = @value) end;
-- 温室组盘状态
insert into sys_default(defaultid,DefaultValue,Defaultdesc) values('00000115','0','待称重');
insert into sys_default(defaultid,DefaultValue,Defaultdesc) values('00000115','1','已称重');
insert into sys_default(defaultid,DefaultValue,Defaultdesc) values('00000115','2','已上架');
-- 温室合托记录
create table wh_palletunion_b (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  mainpalletcode nvarchar(100),
  childpalletcode nvarchar(100),
  dodate nvarchar(100),
  dotime nvarchar(100),
  doman nvarchar(100)
);
create function dbo.getinvoverchargenum(@invcode nvarchar(100), @warehousecode nvarchar(100)) returns decimal(18,4) as begin return (select isnull(max(overchargenum), 0) from bd_inventory_property where invcode = @invcode and warehousecode = @warehousecode) end;
create function dbo.GetStorageType_StorageCode(@storagecode nvarchar(100)) returns nvarchar(100) as begin return (select max(storagetype) from bd_storageinfo where storagecode = @storagecode) end;
create function dbo.getstoragearea(@storagecode nvarchar(100)) returns nvarchar(100) as begin return (select max(areacode) from bd_storageinfo where storagecode = @storagecode) end;
-- 转货主/调拨单 (调拨明细删除、待调拨数量、上架前查单)
create table so_transowner_h (
  ID int identity(1,1) primary key,
  ordercode nvarchar(50),
  warehousecode nvarchar(50),
  ownercode nvarchar(50),
  erp_warehouseid nvarchar(50),
  ownercode_in nvarchar(50),
  erp_warehouseid_in nvarchar(50),
  orderdate varchar(10),
  ordertime varchar(10),
  receiptdate varchar(10),
  receipttime varchar(10),
  status varchar(1),
  sendflag varchar(1),
  plandate varchar(10),
  filename nvarchar(200),
  y_ordercode nvarchar(50)
);
create table so_transowner_b (
  ID int identity(1,1) primary key,
  ordercode nvarchar(50),
  invcode nvarchar(50),
  ninvcode nvarchar(50),
  ordernum decimal(18,4),
  realnum decimal(18,4) default 0,
  erp_corp nvarchar(50),
  erp_warehouseid nvarchar(50),
  erp_corp_in nvarchar(50),
  erp_corpname_in nvarchar(100),
  erp_warehouseid_in nvarchar(50),
  erp_warehousename_in nvarchar(100),
  producenum nvarchar(50),
  producedate varchar(10),
  expirydate varchar(10)
);
create table wh_transowner_detail (
  id int,
  Fid nvarchar(50),
  ordercode nvarchar(50),
  warehousecode nvarchar(50),
  stockid int,
  invcode nvarchar(50),
  num decimal(18,4),
  nstoragecode nvarchar(50),
  npalletcode nvarchar(50),
  erp_corp_in nvarchar(50),
  erp_warehouseid_in nvarchar(50),
  operatorcode nvarchar(50),
  dodate varchar(10),
  dotime varchar(10)
);
insert into sys_default(defaultid,DefaultValue,Defaultdesc) values('00000074','0','未开始');
insert into sys_default(defaultid,DefaultValue,Defaultdesc) values('00000074','1','扫描中');
insert into sys_default(defaultid,DefaultValue,Defaultdesc) values('00000074','2','已确认');
-- 出库单 (无单领料 Commit_NoOrder)
create table SO_FINAL_H (
  ID int identity(1,1),
  billcode nvarchar(50),
  warehousecode nvarchar(20),
  ownercode nvarchar(20),
  shopid nvarchar(50),
  custcode nvarchar(50),
  ordercode nvarchar(50),
  billtype nvarchar(20),
  billdate nvarchar(10),
  billtime nvarchar(10),
  orderdate nvarchar(10),
  ordertime nvarchar(10),
  isurgent nvarchar(1),
  printstatus nvarchar(1),
  dockstatus nvarchar(1),
  status nvarchar(1),
  applicantcode nvarchar(50),
  applicantname nvarchar(50),
  auditorcode nvarchar(50),
  auditorname nvarchar(50),
  makercode nvarchar(50),
  makername nvarchar(50),
  mtype nvarchar(10),
  ispay nvarchar(1),
  isgetself nvarchar(1),
  isFromDS nvarchar(1),
  remark nvarchar(500),
  erp_orderID nvarchar(50),
  platcode nvarchar(50),
  gather_waveno nvarchar(50),
  hdcode nvarchar(50),
  ordertype nvarchar(10),
  o_ordercode nvarchar(50),
  tmswaveno nvarchar(50),
  E_PalletForm nvarchar(50),
  isfromerp nvarchar(1),
  deptno nvarchar(50),
  zrzxcode nvarchar(50)
);
create table SO_FINAL_B (
  ID int identity(1,1),
  billcode nvarchar(50),
  ordercode nvarchar(50),
  invcode nvarchar(50),
  invname nvarchar(200),
  unitcode nvarchar(20),
  producenum nvarchar(50),
  producedate nvarchar(10),
  expirydate nvarchar(10),
  rprice decimal(18,4),
  ordernum decimal(18,4),
  realnum decimal(18,4),
  nmoney decimal(18,2),
  erp_corp nvarchar(20),
  erp_warehouseid nvarchar(20),
  erp_orderbID nvarchar(50),
  outtracecode nvarchar(50),
  producenum_in nvarchar(50),
  producenum_Pro nvarchar(50),
  producenum_supplier nvarchar(50),
  mxid int,
  FDiscountRate decimal(18,4),
  FTaxNetPrice decimal(18,4),
  projectid nvarchar(50),
  requirdate nvarchar(10),
  inventorygroup nvarchar(50),
  yinvcode nvarchar(50)
);
-- 无单领料
create table wh_pick_noorder (
  ID int identity(1,1) primary key,
  ordercode nvarchar(100),
  warehousecode nvarchar(100),
  ownercode nvarchar(100),
  erp_warehouseid nvarchar(100),
  status nvarchar(100),
  invcode nvarchar(100),
  num decimal(18,4),
  producedate nvarchar(100),
  expirydate nvarchar(100),
  producenum nvarchar(100),
  producenum_in nvarchar(100),
  producenum_pro nvarchar(100),
  producenum_supplier nvarchar(100),
  stockid int,
  dodate nvarchar(100),
  dotime nvarchar(100),
  doman nvarchar(100),
  containertype nvarchar(100),
  containercnt decimal(18,4),
  deptno nvarchar(100),
  zrzxcode nvarchar(100),
  yinvcode nvarchar(100)
);
create function dbo.GetUnitCode(@invcode nvarchar(100)) returns nvarchar(100) as begin return (select max(unitcode) from bd_inventoryinfo where invcode = @invcode) end;
create function dbo.getInvGroup(@invcode nvarchar(100)) returns nvarchar(100) as begin return (select max(inventorygroup) from bd_inventoryinfo where invcode = @invcode) end;
