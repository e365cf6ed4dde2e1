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

-- == 移库与转货主 (J20 stock moves, J21 owner transfer) ==
-- 汇总控制锁 (lockcode 06: 移库补货任务汇总/启动)
create table SM_HZLOCK (
  ID int identity(1,1) primary key,
  lockcode varchar(10),
  lockname nvarchar(100),
  status varchar(1),
  warehousecode nvarchar(50)
);

-- 策略 (strategycode -> strategytype; ownercode 为空时为仓库默认策略)
create table sm_strategyinfo (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(50),
  ownercode nvarchar(50),
  strategycode varchar(10),
  strategytype nvarchar(50)
);

-- 货主
create table bd_ownerinfo (
  ownercode nvarchar(50) primary key,
  ownername nvarchar(100),
  bd_status varchar(1)
);

-- 区域
create table BD_AREAINFO (
  warehousecode nvarchar(50),
  areacode nvarchar(50),
  areaname nvarchar(100),
  pickroute varchar(1),
  uporder int
);

-- 库位
create table BD_STORAGEINFO (
  warehousecode nvarchar(50),
  ownercode nvarchar(50),
  storagecode nvarchar(50),
  storagename nvarchar(100),
  storagetype varchar(2),
  picktype varchar(2),
  bindtype varchar(1),
  bindcode nvarchar(50),
  freezestatus varchar(1),
  freezetype varchar(2),
  freezeoperator nvarchar(50),
  freezetime datetime,
  storagetype_cc varchar(10),
  ispiece varchar(1),
  areacode nvarchar(50),
  lenth decimal(18,4),
  width decimal(18,4),
  heigth decimal(18,4),
  replenishstatus varchar(1),
  abcdefinition varchar(1),
  emreplenishstatus varchar(1),
  palletnum int,
  goodsnum int,
  uporder int,
  toolcode nvarchar(50),
  outtype varchar(2),
  DPScode nvarchar(50),
  addman nvarchar(50),
  addtime datetime,
  modifyman nvarchar(50),
  modifytime datetime
);

-- ERP 账套仓库与 WMS 区域的对应
create table BD_ERPSTORETOAREA (
  warehousecode nvarchar(50),
  areacode nvarchar(50),
  erp_corp nvarchar(50),
  erp_warehouseid nvarchar(50)
);

-- ERP 仓库
create table bd_erpstoreinfo (
  erp_corp nvarchar(50),
  erp_warehouseid nvarchar(50),
  erp_warehousename nvarchar(100),
  IsTH varchar(1)
);

-- 托盘
create table BD_PALLETINFO (
  palletcode nvarchar(50) primary key,
  usestatus varchar(1)
);

-- 计量单位
create table bd_unitinfo (
  unitcode nvarchar(50) primary key,
  unitname nvarchar(50)
);

-- 商品
create table BD_INVENTORYINFO (
  invcode nvarchar(50) primary key,
  ownercode nvarchar(50),
  bigcategory nvarchar(50),
  midcategory nvarchar(50),
  smallcategory nvarchar(50),
  invshortname nvarchar(100),
  invname nvarchar(200),
  pym nvarchar(100),
  unitcode nvarchar(50),
  invspec nvarchar(100),
  rprice decimal(18,4),
  inprice decimal(18,4),
  createdate varchar(10),
  package decimal(18,4),
  taxrate decimal(18,4),
  receivedate varchar(10),
  lenth decimal(18,4),
  width decimal(18,4),
  height decimal(18,4),
  weight decimal(18,4),
  vdef1 nvarchar(100),
  vdef2 nvarchar(100),
  vdef3 nvarchar(100),
  vdef4 nvarchar(100),
  vdef5 nvarchar(100)
);

-- 条码
create table bd_barcodeinfo (
  barcode nvarchar(100),
  invcode nvarchar(50)
);

-- 商品在仓库的物流属性
create table BD_INVENTORY_PROPERTY (
  warehousecode nvarchar(50),
  invcode nvarchar(50),
  storagetype_cc varchar(10),
  abcdefinition varchar(1),
  minfloor int,
  maxfloor int,
  ctrstatus varchar(1),
  ctrdate varchar(1),
  qualitydaynum int,
  ispiece varchar(1),
  Isproducenum_in varchar(1),
  Isproducenum_Pro varchar(1),
  Isproducenum_supplier varchar(1)
);

-- 物流分类
create table BD_LOGICLASS_CATEGORY (
  warehousecode nvarchar(50),
  categorycode nvarchar(50),
  classcode nvarchar(50)
);
create table bd_logiclass_invcode (
  warehousecode nvarchar(50),
  invcode nvarchar(50),
  classcode nvarchar(50)
);

-- 系统默认值(状态描述)
create table sys_default (
  defaultid varchar(10),
  DefaultValue nvarchar(50),
  Defaultdesc nvarchar(100)
);

-- 库存
create table WH_STOCK (
  ID int identity(1,1) primary key,
  ownercode nvarchar(50),
  warehousecode nvarchar(50),
  storagecode nvarchar(50),
  palletcode nvarchar(50),
  storagetype varchar(2),
  inbatch nvarchar(50),
  invcode nvarchar(50),
  num decimal(18,4) default 0,
  tasknum decimal(18,4) default 0,
  package decimal(18,4),
  qualitydaynum int,
  producedate varchar(10),
  expirydate varchar(10),
  producenum nvarchar(50),
  custcode nvarchar(50),
  freezestatus varchar(1),
  areacode nvarchar(50),
  erp_warehouseid nvarchar(50),
  producenum_in nvarchar(50),
  producenum_pro nvarchar(50),
  producenum_supplier nvarchar(50),
  ContainerType nvarchar(50),
  ContainerCnt nvarchar(50),
  ripeness nvarchar(50)
);

-- 库存变化
create table wh_stock_changeinfo (
  ID int identity(1,1) primary key,
  stockID int,
  ownercode nvarchar(50),
  warehousecode nvarchar(50),
  storagecode nvarchar(50),
  palletcode nvarchar(50),
  storagetype varchar(2),
  inbatch nvarchar(50),
  invcode nvarchar(50),
  ynum decimal(18,4),
  cnum decimal(18,4),
  producedate varchar(10),
  expirydate varchar(10),
  producenum nvarchar(50),
  custcode nvarchar(50),
  ordercode nvarchar(50),
  type varchar(10),
  DODATE varchar(10),
  dotime varchar(10),
  ytasknum decimal(18,4),
  producenum_in nvarchar(50),
  producenum_pro nvarchar(50),
  producenum_supplier nvarchar(50),
  ContainerType nvarchar(50),
  ContainerCnt nvarchar(50),
  ripeness nvarchar(50)
);

-- 待上架 (上架校验读)
create table WH_INSTOCK (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(50),
  ownercode nvarchar(50),
  storagecode nvarchar(50),
  palletcode nvarchar(50),
  invcode nvarchar(50),
  producenum nvarchar(50),
  expirydate varchar(10),
  producedate varchar(10),
  producenum_in nvarchar(50),
  producenum_pro nvarchar(50),
  producenum_supplier nvarchar(50),
  status varchar(1)
);

-- 移库补货任务 (status: m 待启动, 0 已启动, 1 已领取, 2 已下架, 3 已完成, X 已取消)
create table WH_TASK_MOVEGOODS (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(50),
  ownercode nvarchar(50),
  taskdate varchar(10),
  tasktime varchar(10),
  groupno nvarchar(20),
  orderno nvarchar(20),
  billtype varchar(2),
  status varchar(1),
  invcode nvarchar(50),
  yareacode nvarchar(50),
  ystoragecode nvarchar(50),
  ypalletcode nvarchar(50),
  nareacode nvarchar(50),
  nstoragecode nvarchar(50),
  npalletcode nvarchar(50),
  tpalletcode nvarchar(50),
  ytoolcode nvarchar(50),
  ntoolcode nvarchar(50),
  tasknum decimal(18,4),
  realnum decimal(18,4),
  uprealnum decimal(18,4),
  stockID int,
  producedate varchar(10),
  expirydate varchar(10),
  producenum nvarchar(50),
  producenum_in nvarchar(50),
  producenum_pro nvarchar(50),
  producenum_supplier nvarchar(50),
  ContainerType nvarchar(50),
  ContainerCnt nvarchar(50),
  ripeness nvarchar(50),
  makercode nvarchar(50),
  startman nvarchar(50),
  starttime datetime,
  downman nvarchar(50),
  downdate varchar(10),
  downtime varchar(10),
  upman nvarchar(50),
  up_date varchar(20),
  uptime varchar(10),
  cancleman nvarchar(50),
  cancletime datetime,
  y_erp_corp nvarchar(50),
  y_erp_warehouseid nvarchar(50),
  n_erp_corp nvarchar(50),
  n_erp_warehouseid nvarchar(50),
  ddockstatus varchar(1),
  udockstatus varchar(1)
);

-- 转货主单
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
-- 转货主已扫未确认明细 (id 为 so_transowner_b.ID)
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

create function dbo.getpackage(@invcode nvarchar(50)) returns decimal(18,4) as begin return (select isnull(package,1) from BD_INVENTORYINFO where invcode = @invcode) end;
create function dbo.getunitname(@unitcode nvarchar(50)) returns nvarchar(50) as begin return (select unitname from bd_unitinfo where unitcode = @unitcode) end;
create function dbo.getdefaultdesc(@value nvarchar(50), @defaultid varchar(10), @language varchar(10)) returns nvarchar(100) as begin return (select Defaultdesc from sys_default where defaultid = @defaultid and DefaultValue = @value) end;
create function dbo.GetERPStoreName_f(@erp_corp nvarchar(50), @erp_warehouseid nvarchar(50)) returns nvarchar(100) as begin return (select top 1 erp_warehousename from bd_erpstoreinfo where erp_corp = @erp_corp and erp_warehouseid = @erp_warehouseid) end;

insert into sys_default(defaultid,DefaultValue,Defaultdesc) values('00000074','0','未开始');
insert into sys_default(defaultid,DefaultValue,Defaultdesc) values('00000074','1','扫描中');
insert into sys_default(defaultid,DefaultValue,Defaultdesc) values('00000074','2','已确认');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Public_WarehouseCodeNotEmpty','zh_cn','仓库编码不能为空');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Public_OrderTypeIsNotEmpty','zh_cn','单据类型不能为空');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Public_clNotFound','zh_cn','未找到策略{0},请检查');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Public_WarehouseNoCL','zh_cn','仓库{0}未设定策略,请检查');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Public_NoERPtoArea','zh_cn','仓库{0}货主{1}区域{2}未维护ERP库区对应关系');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_OwnerNotEmpty','zh_cn','货主不能为空');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_MoveTaskError1','zh_cn','原ERP仓库与原区域不能同时为空');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_MoveTaskError2','zh_cn','目标ERP仓库与目标区域不能同时为空');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_MoveTaskIsCancel','zh_cn','该移库任务已取消或已开始作业,不能取消');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_GetTaskGroupNo','zh_cn','获取任务组号失败');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Sys_MoveTaskStart_NoLock','zh_cn','缺少移库补货任务汇总控制状态(sm_hzlock 06),请检查');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Sys_IsRunning','zh_cn','后台正在汇总,请稍后再试');
create function dbo.getdatetime(@type varchar(10)) returns varchar(10) as begin return (case when @type = 'date' then convert(varchar(10),getdate(),120) else convert(varchar(8),getdate(),108) end) end;
