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

-- == 出库: 任务启动/回滚/回收/出库单/差异 (J06-J10) ==
-- 汇总控制锁: lockcode 01 任务启动, 02 出库回收, 03 生成出库单, 07 播种启动, 08 播种回收, 09 差异, 11 播种出库单, 13 任务回滚
create table SM_HZLOCK (
  id int identity(1,1) primary key,
  lockcode nvarchar(10),
  lockname nvarchar(50),
  status nvarchar(1),
  warehousecode nvarchar(20)
);

-- 业务策略 (strategycode -> strategytype)
create table sm_strategyinfo (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  ownercode nvarchar(20),
  strategycode nvarchar(10),
  strategytype nvarchar(50)
);

create table BD_AREAINFO (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  areacode nvarchar(20),
  areaname nvarchar(50),
  onepick nvarchar(1),
  pickroute nvarchar(1)
);

create table BD_STORAGEINFO (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  storagecode nvarchar(30),
  areacode nvarchar(20),
  ownercode nvarchar(20),
  storagetype nvarchar(10),
  storagetype_cc nvarchar(10),
  outtype nvarchar(1),
  ispiece nvarchar(1),
  bindtype nvarchar(10),
  bindcode nvarchar(30),
  freezestatus nvarchar(1),
  palletnum int,
  goodsnum int,
  replenishstatus nvarchar(1)
);

create table bd_inventoryinfo (
  invcode nvarchar(50),
  invname nvarchar(200),
  unitcode nvarchar(20),
  package decimal(18,4),
  smallcategory nvarchar(20),
  qualitydaynum int,
  barcode nvarchar(50),
  pym nvarchar(200)
);

create table bd_customerinfo (
  ID int identity(1,1) primary key,
  custcode nvarchar(50),
  custname nvarchar(200),
  pym nvarchar(200)
);

create table bd_palletinfo (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  palletcode nvarchar(50),
  usestatus nvarchar(1)
);

create table bd_billtype_b (
  ID int identity(1,1) primary key,
  billid nvarchar(20),
  billname nvarchar(50),
  billtype nvarchar(10),
  fhflag nvarchar(1)
);

create table wh_stock (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  ownercode nvarchar(20),
  storagecode nvarchar(30),
  invcode nvarchar(50),
  palletcode nvarchar(50),
  num decimal(18,4),
  tasknum decimal(18,4),
  producenum nvarchar(50),
  producedate nvarchar(10),
  expirydate nvarchar(10),
  inbatch nvarchar(50),
  freezestatus nvarchar(1),
  erp_warehouseid nvarchar(20),
  producenum_in nvarchar(50),
  producenum_Pro nvarchar(50),
  producenum_supplier nvarchar(50)
);

create table so_order_h (
  ID int identity(1,1) primary key,
  ordercode nvarchar(50),
  warehousecode nvarchar(20),
  ownercode nvarchar(20),
  hdcode nvarchar(50),
  hstatus nvarchar(1),
  ustatus nvarchar(1),
  custcode nvarchar(50),
  custgroupcode nvarchar(50),
  billtype nvarchar(20),
  shopid nvarchar(50),
  orderdate nvarchar(10),
  ordertime nvarchar(10),
  isurgent nvarchar(1),
  ispay nvarchar(1),
  isgetself nvarchar(1),
  mtype nvarchar(10),
  deliverycode nvarchar(50),
  applicantcode nvarchar(50),
  applicantname nvarchar(50),
  auditorcode nvarchar(50),
  auditorname nvarchar(50),
  makercode nvarchar(50),
  makername nvarchar(50),
  isFromDS nvarchar(1),
  remark nvarchar(500),
  erp_orderID nvarchar(50),
  platcode nvarchar(50),
  gather_waveno nvarchar(50),
  ordertype nvarchar(10),
  o_ordercode nvarchar(50),
  tmswaveno nvarchar(50),
  E_PalletForm nvarchar(50),
  fqman nvarchar(50),
  fqdate nvarchar(10),
  fqtime nvarchar(10)
);

create table so_order_b (
  ID int identity(1,1) primary key,
  ordercode nvarchar(50),
  invcode nvarchar(50),
  invname nvarchar(200),
  unitcode nvarchar(20),
  rprice decimal(18,4),
  ordernum decimal(18,4),
  outnum decimal(18,4),
  erp_corp nvarchar(20),
  erp_warehouseid nvarchar(20),
  erp_orderbID nvarchar(50),
  hdcodeb_ID int,
  producenum_in nvarchar(50),
  producenum_Pro nvarchar(50),
  producenum_supplier nvarchar(50)
);

create table so_order_h_receive (
  ID int identity(1,1) primary key,
  ordercode nvarchar(50),
  warehousecode nvarchar(20),
  ustatus nvarchar(1)
);

create table impl_so_order_cancle (
  ID int identity(1,1) primary key,
  ordercode nvarchar(50),
  flag nvarchar(1),
  doman nvarchar(50)
);

create table so_orderpool_h (
  ID int identity(1,1) primary key,
  hdcode nvarchar(50),
  warehousecode nvarchar(20),
  ownercode nvarchar(20),
  gather_waveno nvarchar(50),
  ustatus nvarchar(1)
);

create table so_orderpool_b (
  ID int identity(1,1) primary key,
  hdcode nvarchar(50),
  orderbid int,
  invcode nvarchar(50),
  ordernum decimal(18,4),
  picknum decimal(18,4),
  shortnum decimal(18,4),
  sjflag nvarchar(10)
);

-- 拣货任务 (任务汇总生成 taskstatus m; 启动 0; 拣货中 1/2; 已拣 3; 已复核 4; 已回写 5)
create table wh_pick (
  ID int identity(1,1) primary key,
  gather_waveno nvarchar(50),
  pickcode nvarchar(50),
  yordercode nvarchar(50),
  hzdate nvarchar(10),
  hztime nvarchar(10),
  custCode nvarchar(50),
  custgroupcode nvarchar(50),
  warehouseCode nvarchar(20),
  ownerCode nvarchar(20),
  toolcode nvarchar(20),
  cktype nvarchar(10),
  billtype nvarchar(20),
  mtype nvarchar(10),
  outtype nvarchar(1),
  areacode nvarchar(20),
  storagecode nvarchar(30),
  palletcode nvarchar(50),
  tpalletcode nvarchar(50),
  invCode nvarchar(50),
  producenum nvarchar(50),
  producedate nvarchar(10),
  expirydate nvarchar(10),
  inbatch nvarchar(50),
  producenum_in nvarchar(50),
  producenum_Pro nvarchar(50),
  producenum_supplier nvarchar(50),
  erp_warehouseid nvarchar(20),
  stockID int,
  orderbID int,
  sordrbid int,
  tasknum decimal(18,4),
  taskpack decimal(18,4),
  picknum decimal(18,4),
  fhnum decimal(18,4) default 0,
  taskstatus nvarchar(1),
  fhtaskstatus nvarchar(1) default 'N',
  cyflag nvarchar(1),
  dpsstatus nvarchar(1) default 'N',
  clflag nvarchar(1),
  sflag nvarchar(1),
  shopid nvarchar(50),
  isurgent nvarchar(1),
  platcode nvarchar(50),
  deliverycode nvarchar(50),
  outtracecode nvarchar(50),
  start_waveno nvarchar(20),
  tstart_waveno nvarchar(10),
  startman nvarchar(50),
  startdate nvarchar(10),
  starttime nvarchar(10),
  groupno nvarchar(10),
  orderno nvarchar(10),
  pickman nvarchar(50),
  pickdate nvarchar(10),
  picktime nvarchar(10),
  confirmtime nvarchar(20)
);

create table wh_pick_short (
  ID int identity(1,1) primary key,
  ownerCode nvarchar(20),
  warehouseCode nvarchar(20),
  pickcode nvarchar(50),
  hzdate nvarchar(10),
  hztime nvarchar(10),
  custCode nvarchar(50),
  custgroupcode nvarchar(50),
  invCode nvarchar(50),
  invname nvarchar(200),
  unitcode nvarchar(20),
  shortnum decimal(18,4),
  billtype nvarchar(20),
  ordernum decimal(18,4),
  producenum nvarchar(50),
  shopid nvarchar(50),
  gather_waveno nvarchar(50),
  erp_warehouseid nvarchar(20),
  mtype nvarchar(10),
  bproducedate nvarchar(10),
  eproducedate nvarchar(10),
  producenum_in nvarchar(50),
  producenum_Pro nvarchar(50),
  producenum_supplier nvarchar(50)
);

-- 播种任务
create table wh_pickbz_h (
  ID int identity(1,1) primary key,
  gather_waveno nvarchar(50),
  pickcode nvarchar(50),
  hzdate nvarchar(10),
  hztime nvarchar(10),
  warehouseCode nvarchar(20),
  ownerCode nvarchar(20),
  toolcode nvarchar(20),
  areacode nvarchar(20),
  storagecode nvarchar(30),
  palletcode nvarchar(50),
  tpalletcode nvarchar(50),
  invCode nvarchar(50),
  producenum nvarchar(50),
  producedate nvarchar(10),
  expirydate nvarchar(10),
  inbatch nvarchar(50),
  erp_warehouseid nvarchar(20),
  stockID int,
  hdcodeb_ID int,
  tasknum decimal(18,4),
  taskpack decimal(18,4),
  picknum decimal(18,4),
  fhnum decimal(18,4),
  taskstatus nvarchar(1),
  outtype nvarchar(1),
  mtype nvarchar(10),
  clflag nvarchar(1),
  cyflag nvarchar(1),
  startman nvarchar(50),
  startdate nvarchar(10),
  starttime nvarchar(10),
  groupno nvarchar(10),
  orderno nvarchar(10),
  pickman nvarchar(50),
  pickdate nvarchar(10),
  picktime nvarchar(10)
);

create table wh_pickbz_b (
  ID int identity(1,1) primary key,
  pickcode nvarchar(50),
  ordercode nvarchar(50),
  warehousecode nvarchar(20),
  invcode nvarchar(50),
  ordernum decimal(18,4),
  outnum decimal(18,4),
  shortnum decimal(18,4),
  fhnum decimal(18,4),
  hdcodeb_id int,
  orderbID int,
  erp_corp nvarchar(20),
  erp_warehouseid nvarchar(20),
  price decimal(18,4),
  picktype nvarchar(10),
  hzdate nvarchar(10),
  hztime nvarchar(10),
  clflag nvarchar(1),
  mtype nvarchar(10),
  outtype nvarchar(1),
  bztype nvarchar(1),
  bzwareno nvarchar(20),
  orderstatus nvarchar(1),
  palletcode nvarchar(50)
);

create table bd_bzwareinfo (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  bzwarecode nvarchar(20),
  status nvarchar(1)
);

-- 复核任务
create table WH_RECHECKTASK (
  id int identity(1,1) primary key,
  warehouseCode nvarchar(20),
  ownercode nvarchar(20),
  pickcode nvarchar(50),
  pickdate nvarchar(10),
  custCode nvarchar(50),
  palletcode nvarchar(50),
  invCode nvarchar(50),
  producenum nvarchar(50),
  producedate nvarchar(10),
  expirydate nvarchar(10),
  producenum_in nvarchar(50),
  producenum_Pro nvarchar(50),
  producenum_supplier nvarchar(50),
  tasknum decimal(18,4),
  picknum decimal(18,4),
  fhnum decimal(18,4),
  status nvarchar(1),
  fhtype nvarchar(10),
  billtype nvarchar(20),
  platcode nvarchar(50),
  groupno nvarchar(10)
);

create table wh_receipt (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  palletcode nvarchar(50),
  status nvarchar(1),
  warestatus nvarchar(1)
);

create table wh_task_movegoods (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  tpalletcode nvarchar(50),
  status nvarchar(1)
);

-- 上架任务
create table WH_INSTOCK (
  ID int identity(1,1) primary key,
  wh_check_diff_flwid int,
  warehouseCode nvarchar(20),
  ownerCode nvarchar(20),
  storagecode nvarchar(30),
  storagetype nvarchar(10),
  invCode nvarchar(50),
  num decimal(18,4),
  dodate nvarchar(10),
  Status nvarchar(1),
  producenum nvarchar(50),
  producedate nvarchar(10),
  expirydate nvarchar(10),
  qualitydaynum int,
  receipttype nvarchar(1),
  palletcode nvarchar(50),
  checkcyflag nvarchar(1),
  erp_corp nvarchar(20),
  erp_warehouseid nvarchar(20),
  inbatch nvarchar(50),
  producenum_in nvarchar(50),
  producenum_Pro nvarchar(50),
  producenum_supplier nvarchar(50)
);

-- 出库预处理明细 (回收回写) 与出库单
create table so_order_preprocess_b (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  ownercode nvarchar(20),
  ordercode nvarchar(50),
  invcode nvarchar(50),
  invname nvarchar(200),
  unitcode nvarchar(20),
  realnum decimal(18,4),
  rprice decimal(18,4),
  nmoney decimal(18,2),
  producenum nvarchar(50),
  producedate nvarchar(10),
  expirydate nvarchar(10),
  erp_corp nvarchar(20),
  erp_warehouseid nvarchar(20),
  orderbID int,
  erp_orderbID nvarchar(50),
  outtracecode nvarchar(50),
  producenum_in nvarchar(50),
  producenum_Pro nvarchar(50),
  producenum_supplier nvarchar(50)
);

create table SO_FINAL_H (
  ID int identity(1,1) primary key,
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
  isfromerp nvarchar(1)
);

create table SO_FINAL_B (
  ID int identity(1,1) primary key,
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
  producenum_supplier nvarchar(50)
);

create table so_final_ordercode (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  ordercode nvarchar(50),
  orderdate nvarchar(10)
);

create table so_final_ordercode_BZ (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  ordercode nvarchar(50),
  orderdate nvarchar(10)
);

create table so_order_finish (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  ordercode nvarchar(50),
  status nvarchar(1),
  remark nvarchar(200),
  deliveryCode nvarchar(50),
  deliveryName nvarchar(50),
  AddDate datetime
);

-- 订单操作记录 (GetOrderOpationSQL)
create table wh_operation_Order (
  ID int identity(1,1) primary key,
  OrderCode nvarchar(50),
  OrderType nvarchar(50),
  OperationType nvarchar(100),
  DoMan nvarchar(50),
  DoDate nvarchar(10),
  DoTime nvarchar(12),
  warehousecode nvarchar(20)
);

-- 差异
create table wh_diff (
  ID int identity(1,1) primary key,
  rwflwid nvarchar(20),
  rwtype nvarchar(1),
  warehousecode nvarchar(20),
  ownercode nvarchar(20),
  storagecode nvarchar(30),
  invcode nvarchar(50),
  num decimal(18,4),
  producenum nvarchar(50),
  producedate nvarchar(10),
  expirydate nvarchar(10),
  producenum_in nvarchar(50),
  producenum_Pro nvarchar(50),
  producenum_supplier nvarchar(50),
  erp_warehouseid nvarchar(20),
  inbatch nvarchar(50),
  DODATE nvarchar(10),
  DOTIME nvarchar(10),
  STAT nvarchar(1),
  zrman nvarchar(50)
);

create table bd_diff_palletinfo (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  palletcode nvarchar(50)
);

create function dbo.trim(@s nvarchar(4000)) returns nvarchar(4000) as begin return (ltrim(rtrim(@s))) end;
create function dbo.getinvname(@invcode nvarchar(50)) returns nvarchar(200) as begin return ((select top 1 invname from bd_inventoryinfo where invcode = @invcode)) end;
-- 拼音码: 平台无拼音表时取原文
create function dbo.fn_GetPy(@s nvarchar(4000)) returns nvarchar(4000) as begin return (@s) end;

insert into Sys_SysPoints (PointTitle, PointLanguage, pointinfo) values ('Public_WarehouseCodeNotEmpty', 'zh_cn', '仓库编码不能为空');
insert into Sys_SysPoints (PointTitle, PointLanguage, pointinfo) values ('Public_WarehouseNoCL', 'zh_cn', '仓库{0}未设定策略,请检查');
insert into Sys_SysPoints (PointTitle, PointLanguage, pointinfo) values ('Public_clNotFound', 'zh_cn', '未设定策略({0}),请检查');
insert into Sys_SysPoints (PointTitle, PointLanguage, pointinfo) values ('Sys_IsRunning', 'zh_cn', '后台正在汇总,请稍后再试');
insert into Sys_SysPoints (PointTitle, PointLanguage, pointinfo) values ('Sys_ZGRWHZ_NoLock', 'zh_cn', '缺少出库任务启动的汇总控制状态sm_hzlock--01,请检查');
insert into Sys_SysPoints (PointTitle, PointLanguage, pointinfo) values ('Sys_BZTaskStart_NoLock', 'zh_cn', '缺少播种任务启动的汇总控制状态sm_hzlock--07,请检查');
insert into Sys_SysPoints (PointTitle, PointLanguage, pointinfo) values ('Sys_RoolBackLockNotExist', 'zh_cn', '缺少任务回滚的汇总控制状态sm_hzlock--13,请检查');
insert into Sys_SysPoints (PointTitle, PointLanguage, pointinfo) values ('Sys_BZCKHSNoExist', 'zh_cn', '缺少播种出库回收的汇总控制状态sm_hzlock--08,请检查');
insert into Sys_SysPoints (PointTitle, PointLanguage, pointinfo) values ('Business_HasStartingTask', 'zh_cn', '有已启动的任务不能撤销,请刷新页面,重新操作');
insert into Sys_SysPoints (PointTitle, PointLanguage, pointinfo) values ('Business_TaskStatusNotRight', 'zh_cn', '任务状态不合理,请刷新页面,重新操作');

-- == RF 拣选/播种/按单拣选/复核集货 (J11-J14) ==
alter table so_order_h add carcode nvarchar(50), deptno nvarchar(50), zrzxcode nvarchar(50), incarflag nvarchar(1), incarman nvarchar(50), incardate nvarchar(10), incartime nvarchar(10);
alter table so_order_b add FIsFree nvarchar(10), FDiscountRate decimal(18,4), FTaxNetPrice decimal(18,4), projectid nvarchar(50), requirdate nvarchar(10);
alter table so_orderpool_h add CyFlag nvarchar(1);
alter table SO_FINAL_H add deptno nvarchar(50), zrzxcode nvarchar(50);
alter table SO_FINAL_B add mxid int, FDiscountRate decimal(18,4), FTaxNetPrice decimal(18,4), projectid nvarchar(50), requirdate nvarchar(10);
alter table bd_billtype_b add isflag nvarchar(1), NoPoint_producenum nvarchar(1), onereceipt nvarchar(1);
alter table bd_inventoryinfo add invspec nvarchar(100), ownercode nvarchar(20);
alter table BD_AREAINFO add shortname nvarchar(20);
alter table BD_STORAGEINFO add shortname nvarchar(20);
alter table wh_stock add storagetype nvarchar(10), custcode nvarchar(50), ContainerType nvarchar(20), ContainerCnt decimal(18,4), ripeness nvarchar(20);
alter table WH_RECHECKTASK add fhman nvarchar(50), fhtcode nvarchar(10), fhdate nvarchar(10), fhtime nvarchar(10);
alter table wh_pickbz_h add dpsstatus nvarchar(1), bzman nvarchar(50), confirmdate nvarchar(10), confirmtime nvarchar(20), producenum_in nvarchar(50), producenum_Pro nvarchar(50), producenum_supplier nvarchar(50);
alter table wh_pickbz_b add bzman nvarchar(50), cyflag nvarchar(1), producenum_in nvarchar(50), producenum_Pro nvarchar(50), producenum_supplier nvarchar(50);

create table Sys_UserInfo (
  ID int identity(1,1) primary key,
  operatorcode nvarchar(50),
  operatorname nvarchar(50)
);

create table bd_unitinfo (
  ID int identity(1,1) primary key,
  unitcode nvarchar(20),
  unitname nvarchar(50)
);

create table BD_TOOLINFO (
  ID int identity(1,1) primary key,
  toolcode nvarchar(20),
  toolname nvarchar(50)
);

-- 拣选区域权限 (cl054)
create table sm_pickarea (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  staffcode nvarchar(50),
  areacode nvarchar(20),
  ustatus nvarchar(1),
  isspecial nvarchar(1)
);

create table bd_barcodeinfo (
  ID int identity(1,1) primary key,
  invcode nvarchar(50),
  barcode nvarchar(100)
);

-- 商品物流属性
create table BD_INVENTORY_PROPERTY (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  invcode nvarchar(50),
  ispiece nvarchar(1),
  isexcess nvarchar(1),
  excessnum decimal(18,4),
  ctrstatus nvarchar(1),
  ctrdate nvarchar(1),
  Isproducenum_in nvarchar(1),
  Isproducenum_Pro nvarchar(1),
  Isproducenum_supplier nvarchar(1),
  storagetype_cc nvarchar(10),
  minfloor int,
  maxfloor int,
  qualitydaynum int
);

-- 库存变动记录 (GetStockChangeSQL)
create table wh_stock_changeinfo (
  ID int identity(1,1) primary key,
  stockID int,
  ownercode nvarchar(20),
  warehousecode nvarchar(20),
  storagecode nvarchar(30),
  palletcode nvarchar(50),
  storagetype nvarchar(10),
  inbatch nvarchar(50),
  invcode nvarchar(50),
  ynum decimal(18,4),
  cnum decimal(18,4),
  producedate nvarchar(10),
  expirydate nvarchar(10),
  producenum nvarchar(50),
  custcode nvarchar(50),
  ordercode nvarchar(50),
  type nvarchar(10),
  DODATE nvarchar(10),
  dotime nvarchar(10),
  ytasknum decimal(18,4),
  producenum_in nvarchar(50),
  producenum_pro nvarchar(50),
  producenum_supplier nvarchar(50),
  ContainerType nvarchar(20),
  ContainerCnt decimal(18,4),
  ripeness nvarchar(20)
);

-- 复核任务占用
create table WH_RECHECKTASK_OCCUPY (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  groupno nvarchar(10),
  fhman nvarchar(50)
);

-- 播种明细记录
create table wh_pickbz_detail (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  pickcode nvarchar(50),
  groupno nvarchar(10),
  tpalletcode nvarchar(50),
  invcode nvarchar(50),
  bznum decimal(18,4),
  bzman nvarchar(50),
  bzwareno nvarchar(20),
  bzdate nvarchar(10),
  bztime nvarchar(10)
);

-- 按单直接拣选记录
create table wh_short_pick (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  ordercode nvarchar(50),
  orderbID int,
  erp_orderbid nvarchar(50),
  invcode nvarchar(50),
  num decimal(18,4),
  producedate nvarchar(10),
  expirydate nvarchar(10),
  producenum nvarchar(50),
  producenum_in nvarchar(50),
  producenum_pro nvarchar(50),
  producenum_supplier nvarchar(50),
  erp_corp nvarchar(20),
  erp_warehouseid nvarchar(20),
  flag nvarchar(1),
  doman nvarchar(50),
  dodate nvarchar(10),
  dotime nvarchar(10),
  storagecode nvarchar(30),
  areacode nvarchar(20),
  billtype nvarchar(20),
  custcode nvarchar(50),
  DelStockPoint nvarchar(1),
  StockID int
);

-- 单号记录 (GetFinalBillCode)
create table wh_pool_orderCode (
  ID int identity(1,1) primary key,
  ordercode nvarchar(50),
  ordertype nvarchar(10),
  orderdate nvarchar(10),
  ordertime nvarchar(10),
  warehousecode nvarchar(20)
);

-- 集货: 发货口、集货格、包裹绑定
create table bd_outplatform (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  platcode nvarchar(20),
  platname nvarchar(50)
);

create table bd_outplatcellinfo (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  platcode nvarchar(20),
  cellno nvarchar(20)
);

create table wh_BoxInfo_boxid (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  ordercode nvarchar(50),
  boxcode nvarchar(50),
  platcode nvarchar(20),
  cellno nvarchar(20),
  ustatus nvarchar(1),
  jhman nvarchar(50),
  jhdate nvarchar(10),
  jhtime nvarchar(10)
);

create function dbo.getdatetime(@type nvarchar(10)) returns nvarchar(10) as begin return (case when @type = 'date' then convert(varchar(10), getdate(), 120) else convert(varchar(10), getdate(), 108) end) end;
create function dbo.getpackage(@invcode nvarchar(50)) returns decimal(18,4) as begin return (isnull((select top 1 package from bd_inventoryinfo where invcode = @invcode), 1)) end;
create function dbo.getusername_f(@operatorcode nvarchar(50)) returns nvarchar(50) as begin return ((select top 1 operatorname from Sys_UserInfo where operatorcode = @operatorcode)) end;
create function dbo.getcustomername_f(@custcode nvarchar(50)) returns nvarchar(200) as begin return ((select top 1 custname from bd_customerinfo where custcode = @custcode)) end;
create function dbo.GetCustNameImpl(@warehousecode nvarchar(20), @ordercode nvarchar(50)) returns nvarchar(200) as begin return ((select top 1 b.custname from so_order_h a, bd_customerinfo b where a.custcode = b.custcode and a.warehousecode = @warehousecode and a.ordercode = @ordercode)) end;
create function dbo.getunitname(@unitcode nvarchar(20)) returns nvarchar(50) as begin return ((select top 1 unitname from bd_unitinfo where unitcode = @unitcode)) end;
create function dbo.getAreaShortName(@warehousecode nvarchar(20), @areacode nvarchar(20)) returns nvarchar(20) as begin return ((select top 1 shortname from BD_AREAINFO where warehousecode = @warehousecode and areacode = @areacode)) end;
create function dbo.GetStorageShortName(@storagecode nvarchar(30)) returns nvarchar(20) as begin return ((select top 1 shortname from BD_STORAGEINFO where storagecode = @storagecode)) end;
create function dbo.GetAreaCodeByStorageCode(@storagecode nvarchar(30), @warehousecode nvarchar(20)) returns nvarchar(20) as begin return ((select top 1 areacode from BD_STORAGEINFO where storagecode = @storagecode and warehousecode = @warehousecode)) end;
create function dbo.GetPlatCodeName(@warehousecode nvarchar(20), @platcode nvarchar(20)) returns nvarchar(50) as begin return ((select top 1 platname from bd_outplatform where warehousecode = @warehousecode and platcode = @platcode)) end;
create function dbo.getOneReceipt(@ordertype nvarchar(10), @billtype nvarchar(20)) returns nvarchar(1) as begin return (isnull((select top 1 onereceipt from bd_billtype_b where billtype = @ordertype and billid = @billtype), 'N')) end;
-- 件数显示: 整件数 + '件' + 零头
create function dbo.getjian(@num float, @package float) returns nvarchar(50) as begin return (cast(cast(floor(@num / @package) as int) as varchar(20)) + '件' + cast(@num - floor(@num / @package) * @package as varchar(20))) end;
-- 播种可用数: 拣选单该商品已拣数 - 已播数
create function dbo.GetKyNumByInvCode_BZ(@warehousecode nvarchar(20), @pickcode nvarchar(50), @invcode nvarchar(50), @hdcodeb_ID int) returns decimal(18,4) as begin return (isnull((select sum(picknum) from wh_pickbz_h where warehousecode = @warehousecode and pickcode = @pickcode and invcode = @invcode), 0) - isnull((select sum(outnum) from wh_pickbz_b where warehousecode = @warehousecode and pickcode = @pickcode and invcode = @invcode), 0)) end;
-- 播种剩余数: 拣选单已拣数 - 已播数
create function dbo.GetBzLeftNumByPickCode_BZ(@warehousecode nvarchar(20), @pickcode nvarchar(50)) returns int as begin return (cast(isnull((select sum(picknum) from wh_pickbz_h where warehousecode = @warehousecode and pickcode = @pickcode), 0) - isnull((select sum(outnum) from wh_pickbz_b where warehousecode = @warehousecode and pickcode = @pickcode), 0) as int)) end;
-- 订单是否允许差异出库 (订单池 CyFlag)
create function dbo.GetOrderCY(@ordercode nvarchar(50)) returns nvarchar(1) as begin return (isnull((select top 1 CyFlag from so_orderpool_h where hdcode in (select hdcode from so_order_h where ordercode = @ordercode)), 'N')) end;
-- 出库单号: 类型 + 仓库 + 日期 + 当日序号
create function dbo.GetFinalBillCode(@type nvarchar(10), @warehousecode nvarchar(20)) returns nvarchar(50) as begin return (@type + @warehousecode + convert(varchar(8), getdate(), 112) + right('0000' + cast((select count(*) + 1 from wh_pool_orderCode where ordertype = @type and warehousecode = @warehousecode and orderdate = convert(varchar(10), getdate(), 120)) as varchar(10)), 4)) end;
-- 货主条码解析: 返回 (flag, 条码@$@到期日yyyyMMdd@$@批号); 无货主解析规则时条码原样返回
create function dbo.getOwner_analyzing(@ownercode nvarchar(50), @barcode nvarchar(200)) returns table as return (select '0' as flag, @barcode + '@$@@$@' as info);
