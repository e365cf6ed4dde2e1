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
  ID int identity(1,1) primary key,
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
  dpsstatus nvarchar(1),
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
