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

-- == 补货 / 计费 / 绩效 (J24 J25 J26) ==
-- 汇总控制锁 (HzTemplet.SetLock/GetLock): 每仓库每个 lockcode 一行, status Y 正在汇总 / N 空闲
create table sm_hzlock (
  id int identity(1,1) primary key,
  lockcode nvarchar(10),
  lockname nvarchar(100),
  status nvarchar(1),
  warehousecode nvarchar(20)
);

-- 仓库策略 (ownercode 空为仓库默认)
create table sm_strategyinfo (
  id int identity(1,1) primary key,
  warehousecode nvarchar(20),
  ownercode nvarchar(20),
  strategycode nvarchar(10),
  strategytype nvarchar(20)
);

create table bd_ownerinfo (
  ownercode nvarchar(20),
  ownerno nvarchar(20),
  ownername nvarchar(100),
  bd_status nvarchar(1),
  bdstatus nvarchar(1)
);

create table bd_inventoryinfo (
  invcode nvarchar(50),
  invname nvarchar(200),
  unitcode nvarchar(20),
  package decimal(18,4),
  smallcategory nvarchar(50),
  weight decimal(18,4),
  volume decimal(18,4)
);

-- 商品物流属性 (每仓库)
create table bd_inventory_property (
  warehousecode nvarchar(20),
  invcode nvarchar(50),
  ownercode nvarchar(20),
  minnum decimal(18,4),
  maxnum decimal(18,4),
  abcdefinition nvarchar(10),
  storagetype_cc nvarchar(10),
  qualitydaynum int,
  ctrstatus nvarchar(1),
  ctrdate nvarchar(1),
  Isproducenum_in nvarchar(1),
  Isproducenum_Pro nvarchar(1),
  Isproducenum_supplier nvarchar(1),
  minfloor int,
  maxfloor int
);

create table bd_logiclass_invcode (
  warehousecode nvarchar(20),
  invcode nvarchar(50),
  classcode nvarchar(20)
);

create table bd_logiclass_category (
  warehousecode nvarchar(20),
  categorycode nvarchar(50),
  classcode nvarchar(20)
);

-- 库位: replenishstatus 1 存储位 / 2 拣货(补货)位
create table bd_storageinfo (
  warehousecode nvarchar(20),
  storagecode nvarchar(30),
  areacode nvarchar(20),
  toolcode nvarchar(20),
  ownercode nvarchar(20),
  replenishstatus nvarchar(1),
  freezestatus nvarchar(1),
  ispiece nvarchar(1),
  picktype nvarchar(1),
  areatypecode nvarchar(1),
  bindtype nvarchar(1),
  bindcode nvarchar(50),
  abcdefinition nvarchar(10),
  storagetype nvarchar(10),
  storagetype_cc nvarchar(10),
  palletnum int,
  goodsnum int
);

-- ERP 仓库(货主)对应的库区
create table bd_erpstoretoarea (
  warehousecode nvarchar(20),
  erp_corp nvarchar(20),
  erp_warehouseid nvarchar(20),
  erp_warehousename nvarchar(100),
  areacode nvarchar(20),
  areaname nvarchar(100)
);

create table wh_stock (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  ownercode nvarchar(20),
  erp_warehouseid nvarchar(20),
  areacode nvarchar(20),
  storagecode nvarchar(30),
  palletcode nvarchar(30),
  invcode nvarchar(50),
  num decimal(18,4),
  tasknum decimal(18,4) default 0,
  package decimal(18,4),
  freezestatus nvarchar(1) default '0',
  storagetype nvarchar(10),
  producedate varchar(10),
  expirydate varchar(10),
  producenum nvarchar(50),
  producenum_in nvarchar(50),
  producenum_Pro nvarchar(50),
  producenum_supplier nvarchar(50),
  inbatch nvarchar(50),
  qualitydaynum int,
  custcode nvarchar(20),
  containertype nvarchar(20),
  containercnt decimal(18,4),
  ripeness nvarchar(20)
);

-- 补货需求: status 0 待生成 / P 生成中 / 1 已生成
create table wh_replenish_incode (
  ID int identity(1,1) primary key,
  warehouseCode nvarchar(20),
  ownerCode nvarchar(20),
  invCode nvarchar(50),
  producenum nvarchar(50),
  storagecode nvarchar(30),
  hztime datetime,
  status nvarchar(1),
  bproducedate varchar(10),
  eproducedate varchar(10),
  rate decimal(18,4),
  ctrtype nvarchar(1),
  producenum_in nvarchar(50),
  producenum_Pro nvarchar(50),
  producenum_supplier nvarchar(50),
  leftnum decimal(18,4),
  erp_warehouseid nvarchar(20),
  areacode nvarchar(20)
);

-- 移库/补货任务: status 3 完成 / X 取消
create table wh_task_movegoods (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  ownercode nvarchar(20),
  taskdate varchar(10),
  tasktime varchar(10),
  yareacode nvarchar(20),
  nareacode nvarchar(20),
  invcode nvarchar(50),
  ystoragecode nvarchar(30),
  ypalletcode nvarchar(30),
  nstoragecode nvarchar(30),
  npalletcode nvarchar(30),
  tasknum decimal(18,4),
  realnum decimal(18,4),
  uprealnum decimal(18,4),
  billtype nvarchar(2),
  status nvarchar(1),
  producedate varchar(10),
  expirydate varchar(10),
  producenum nvarchar(50),
  makercode nvarchar(50),
  stockID nvarchar(20),
  ytoolcode nvarchar(20),
  ntoolcode nvarchar(20),
  y_erp_corp nvarchar(20),
  y_erp_warehouseid nvarchar(20),
  n_erp_corp nvarchar(20),
  n_erp_warehouseid nvarchar(20),
  udockstatus nvarchar(1),
  producenum_in nvarchar(50),
  producenum_pro nvarchar(50),
  producenum_supplier nvarchar(50),
  bhtype nvarchar(1),
  downman nvarchar(50),
  downdate varchar(10),
  upman nvarchar(50),
  up_date varchar(10)
);
create table wh_task_movegoods_backup (
  ID int,
  warehousecode nvarchar(20),
  ownercode nvarchar(20),
  taskdate varchar(10),
  tasktime varchar(10),
  yareacode nvarchar(20),
  nareacode nvarchar(20),
  invcode nvarchar(50),
  ystoragecode nvarchar(30),
  ypalletcode nvarchar(30),
  nstoragecode nvarchar(30),
  npalletcode nvarchar(30),
  tasknum decimal(18,4),
  realnum decimal(18,4),
  uprealnum decimal(18,4),
  billtype nvarchar(2),
  status nvarchar(1),
  producedate varchar(10),
  expirydate varchar(10),
  producenum nvarchar(50),
  makercode nvarchar(50),
  stockID nvarchar(20),
  ytoolcode nvarchar(20),
  ntoolcode nvarchar(20),
  y_erp_corp nvarchar(20),
  y_erp_warehouseid nvarchar(20),
  n_erp_corp nvarchar(20),
  n_erp_warehouseid nvarchar(20),
  udockstatus nvarchar(1),
  producenum_in nvarchar(50),
  producenum_pro nvarchar(50),
  producenum_supplier nvarchar(50),
  bhtype nvarchar(1),
  downman nvarchar(50),
  downdate varchar(10),
  upman nvarchar(50),
  up_date varchar(10)
);

-- 上架: status 0 未完成; receipttype 0 下架通知 / 1 上架
create table wh_instock (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  ownercode nvarchar(20),
  erp_warehouseid nvarchar(20),
  invcode nvarchar(50),
  storagecode nvarchar(30),
  status nvarchar(1),
  receipttype nvarchar(1),
  dodate varchar(10)
);
create table wh_instock_backup (
  ID int,
  warehousecode nvarchar(20),
  ownercode nvarchar(20),
  erp_warehouseid nvarchar(20),
  invcode nvarchar(50),
  storagecode nvarchar(30),
  status nvarchar(1),
  receipttype nvarchar(1),
  dodate varchar(10)
);
create table wh_instock_detail (id int, operatorcode nvarchar(50));

create function dbo.getinvname(@invcode nvarchar(50)) returns nvarchar(200) as
begin return (select top 1 invname from bd_inventoryinfo where invcode = @invcode) end;
-- 整件包装数, 未维护按 1
create function dbo.getpackage(@invcode nvarchar(50)) returns decimal(18,4) as
begin return (isnull((select top 1 package from bd_inventoryinfo where invcode = @invcode), 1)) end;
create function dbo.getownername(@ownercode nvarchar(20)) returns nvarchar(100) as
begin return (select top 1 ownername from bd_ownerinfo where ownercode = @ownercode) end;
create function dbo.geterpstorename(@erp_warehouseid nvarchar(20)) returns nvarchar(100) as
begin return (select top 1 erp_warehousename from bd_erpstoretoarea where erp_warehouseid = @erp_warehouseid) end;
create function dbo.GetErpWarehouseIDName_new(@erp_warehouseid nvarchar(20), @warehousecode nvarchar(20), @erp_corp nvarchar(20)) returns nvarchar(100) as
begin return (select top 1 erp_warehousename from bd_erpstoretoarea where erp_warehouseid = @erp_warehouseid and warehousecode = @warehousecode and erp_corp = @erp_corp) end;
create function dbo.getAreaShortName(@warehousecode nvarchar(20), @areacode nvarchar(20)) returns nvarchar(100) as
begin return (select top 1 areaname from bd_erpstoretoarea where warehousecode = @warehousecode and areacode = @areacode) end;
create function dbo.trim(@s nvarchar(max)) returns nvarchar(max) as
begin return (ltrim(rtrim(@s))) end;
-- 'date' yyyy-mm-dd, 'time' hh:mi:ss, 'datetime' yyyy-mm-dd hh:mi:ss
create function dbo.getdatetime(@type nvarchar(10)) returns varchar(19) as
begin return (case @type when 'date' then convert(varchar(10), getdate(), 120) when 'time' then convert(varchar(8), getdate(), 108) else convert(varchar(19), getdate(), 120) end) end;
-- 库位的 库位类型|货主 (盘点刷新; 调用方按 '|' 拆开)
create function dbo.getstorageowner(@storagecode nvarchar(50), @ordercode nvarchar(50)) returns nvarchar(100) as
begin return (isnull((select top 1 b.storagetype + '|' + a.ownercode from wh_stock a, bd_storageinfo b where a.storagecode = b.storagecode and a.storagecode = @storagecode), '')) end;

-- 计费合同
create table bd_owner_contract_h (
  Contractcode nvarchar(30),
  ownercode nvarchar(20),
  flag nvarchar(1)
);
-- 计费规则: IsLevel 1 阶梯 (level..Upper)
create table bd_owner_contract_b (
  id int identity(1,1) primary key,
  Contractcode nvarchar(30),
  expensecode nvarchar(10),
  basiscode nvarchar(10),
  itemcode nvarchar(10),
  categoryCode nvarchar(20),
  deliveryarea nvarchar(20),
  rate decimal(18,4),
  fixednum decimal(18,4),
  feetype nvarchar(10),
  IsLevel nvarchar(1),
  level decimal(18,4),
  Upper decimal(18,4),
  LevelType nvarchar(1)
);
-- 计费项目 -> 计费字段 (数量 num 的乘数: 1 件数, weight 重量, volume 体积 ...)
create table bd_FeeBasis (
  basiscode nvarchar(10),
  basisname nvarchar(50),
  FeeColumn nvarchar(50)
);
create function dbo.getFeeColumn(@basiscode nvarchar(10)) returns nvarchar(50) as
begin return (select top 1 FeeColumn from bd_FeeBasis where basiscode = @basiscode) end;
-- 计费取数语句: IsStock 0 订单业务 / 1 存储; sqlstr 为 select, 其列对应 bd_FeeInfo_Detail 的插入列
create table bd_GetOperationSql (
  id int identity(1,1) primary key,
  sqlstr nvarchar(max),
  IsStock nvarchar(1),
  isflag nvarchar(1)
);
create table bd_OrderTypeToFeeItem (
  ordertype nvarchar(10),
  billtype nvarchar(10),
  billname nvarchar(50),
  ExpenseCode nvarchar(10),
  FeeItem nvarchar(10)
);
create function dbo.GetbillName(@billtype nvarchar(10), @ordertype nvarchar(10)) returns nvarchar(50) as
begin return (select top 1 billname from bd_OrderTypeToFeeItem where billtype = @billtype and ordertype = @ordertype) end;
create table bd_customerinfo (
  custcode nvarchar(20),
  custname nvarchar(100)
);
create function dbo.getcustomername(@custcode nvarchar(20)) returns nvarchar(100) as
begin return (select top 1 custname from bd_customerinfo where custcode = @custcode) end;
create table bd_FeeInfo_Detail (
  id int identity(1,1) primary key,
  JSOrderCode nvarchar(30),
  warehousecode nvarchar(20),
  ownercode nvarchar(20),
  ordercode nvarchar(50),
  billcode nvarchar(50),
  billdate varchar(10),
  ordertype nvarchar(10),
  billtype nvarchar(10),
  Catolorycode_Fee nvarchar(20),
  invcode nvarchar(50),
  expirydate varchar(10),
  producedate varchar(10),
  producenum nvarchar(50),
  producenum_in nvarchar(50),
  producenum_pro nvarchar(50),
  producenum_supplier nvarchar(50),
  num decimal(18,4),
  packnum decimal(18,4),
  weight decimal(18,4),
  volume decimal(18,4),
  final_bid nvarchar(50),
  deliveryarea nvarchar(20),
  IsDelivery nvarchar(1),
  custcode nvarchar(20)
);
create table bd_owner_perdaytotal (
  id int identity(1,1) primary key,
  hdate varchar(10),
  warehousecode nvarchar(20),
  ownercode nvarchar(20),
  Contractcode nvarchar(30),
  Expensecode nvarchar(10),
  itemcode nvarchar(10),
  basiscode nvarchar(10),
  num decimal(18,4),
  yr int,
  mth int,
  dt varchar(10),
  Catolorycode nvarchar(20),
  ordercode nvarchar(50),
  billcode nvarchar(50),
  invcode nvarchar(50),
  producenum nvarchar(50),
  expirydate varchar(10),
  producedate varchar(10),
  producenum_in nvarchar(50),
  producenum_pro nvarchar(50),
  producenum_supplier nvarchar(50),
  feetype nvarchar(10),
  fixednum decimal(18,4),
  rate decimal(18,4),
  money decimal(18,4),
  billbid nvarchar(50),
  deliveryarea nvarchar(20),
  JSOrderCode nvarchar(30),
  billname nvarchar(50),
  IsLevel nvarchar(1),
  Level decimal(18,4),
  Upper decimal(18,4),
  LevelType nvarchar(1)
);
create table bd_owner_extotal (
  id int identity(1,1) primary key,
  Hdate varchar(10),
  feecode nvarchar(30),
  Warehousecode nvarchar(20),
  Ownercode nvarchar(20),
  Contractcode nvarchar(30),
  Catolorycode nvarchar(20),
  yr int,
  mth int,
  ExpenseCode nvarchar(10),
  Itemcode nvarchar(10),
  basisCode nvarchar(10),
  totalamt decimal(18,4),
  totalcount decimal(18,4),
  rate decimal(18,4),
  checkflag nvarchar(1),
  dt varchar(10),
  deliveryarea nvarchar(20)
);
create table bd_owner_extotal_h (
  id int identity(1,1) primary key,
  Hdate varchar(10),
  feecode nvarchar(30),
  Warehousecode nvarchar(20),
  Ownercode nvarchar(20),
  Contractcode nvarchar(30),
  yr int,
  mth int,
  totalamt decimal(18,4),
  checkflag nvarchar(1),
  htime varchar(8),
  hman nvarchar(50)
);
-- 结算单号
create table fee_code (
  warehousecode nvarchar(20),
  ordercode nvarchar(30),
  orderdate varchar(10)
);
create table wh_operation_Order (
  ID int identity(1,1) primary key,
  OrderCode nvarchar(max),
  OrderType nvarchar(50),
  OperationType nvarchar(50),
  DoMan nvarchar(50),
  DoDate varchar(10),
  DoTime varchar(12),
  warehousecode nvarchar(20)
);

-- 绩效 (hz_jixiao): 各作业表及其 _backup, 按操作员汇总到 sm_performance
create table wh_receipt (id int identity(1,1) primary key, operatorcode nvarchar(50), dodate varchar(10));
create table wh_receipt_backup (id int, operatorcode nvarchar(50), dodate varchar(10));
create table wh_pick (id int identity(1,1) primary key, invcode nvarchar(50), picknum decimal(18,4), pickman nvarchar(50), pickdate varchar(10), clflag nvarchar(1));
create table wh_pick_backup (id int, invcode nvarchar(50), picknum decimal(18,4), pickman nvarchar(50), pickdate varchar(10), clflag nvarchar(1));
create table wh_pickbz_h (id int identity(1,1) primary key, invcode nvarchar(50), picknum decimal(18,4), pickman nvarchar(50), pickdate varchar(10), bzman nvarchar(50), bzdate varchar(10), clflag nvarchar(1));
create table wh_pickbz_h_backup (id int, invcode nvarchar(50), picknum decimal(18,4), pickman nvarchar(50), pickdate varchar(10), bzman nvarchar(50), bzdate varchar(10), clflag nvarchar(1));
create table wh_pickbz_b (id int identity(1,1) primary key, fhman nvarchar(50), fhdate varchar(10), bzman nvarchar(50), bzdate varchar(10), clflag nvarchar(1));
create table wh_pickbz_b_backup (id int, fhman nvarchar(50), fhdate varchar(10), bzman nvarchar(50), bzdate varchar(10), clflag nvarchar(1));
create table wh_pickbz_detail (id int identity(1,1) primary key, bzman nvarchar(50), bzdate varchar(10));
create table wh_rechecktask (id int identity(1,1) primary key, fhman nvarchar(50), fhdate varchar(10));
create table wh_rechecktask_backup (id int, fhman nvarchar(50), fhdate varchar(10));
create table wh_short_pick (id int identity(1,1) primary key, doman nvarchar(50), dodate varchar(10));
create table wh_stock_checkvouch (id int identity(1,1) primary key, ordercode nvarchar(50), stockid int, status nvarchar(1), doman nvarchar(50), dodate varchar(10));
create table wh_stock_checkvouch_backup (id int, ordercode nvarchar(50), stockid int, status nvarchar(1), doman nvarchar(50), dodate varchar(10));
-- 计费重量/体积 (每件)
create function dbo.GetWeight_chargetype(@invcode nvarchar(50)) returns decimal(18,4) as
begin return (select top 1 isnull(weight, 0) from bd_inventoryinfo where invcode = @invcode) end;
create function dbo.GetVolume_chargetype(@invcode nvarchar(50)) returns decimal(18,4) as
begin return (select top 1 isnull(volume, 0) from bd_inventoryinfo where invcode = @invcode) end;
create table sm_performance_tmp (
  warehousecode nvarchar(20), yr int, mth int, pno nvarchar(50),
  d_sample float, d_receipt float, d_instock float, d_backreceipt float, d_backinstock float,
  d_packpick float, d_bulkpick float, d_packfh float, d_bulkfh float, d_shortpick float, d_bz float,
  d_secpick float, d_packcheck float, d_bulkcheck float, d_movestockdown float, d_movestockup float,
  d_packpickweight float, d_packpickvolume float, d_secpickweight float, d_movestockdownweight float,
  d_movestockdownvolume float, d_movestockupweight float, d_movestockupvolume float
);
create table sm_performance (
  id int identity(1,1) primary key,
  warehousecode nvarchar(20), yr int, mth int, pno nvarchar(50),
  d_sample float, d_receipt float, d_instock float, d_backreceipt float, d_backinstock float,
  d_packpick float, d_bulkpick float, d_packfh float, d_bulkfh float, d_shortpick float, d_bz float,
  d_secpick float, d_packcheck float, d_bulkcheck float, d_movestockdown float, d_movestockup float,
  d_packpickweight float, d_packpickvolume float, d_secpickweight float, d_movestockdownweight float,
  d_movestockdownvolume float, d_movestockupweight float, d_movestockupvolume float,
  hzdate varchar(10), hztime varchar(10), doman nvarchar(50)
);

insert into Sys_SysPoints (PointTitle, PointLanguage, pointinfo) values ('Public_WarehouseNoCL', 'zh_cn', '仓库{0}未设定策略,请检查');
insert into Sys_SysPoints (PointTitle, PointLanguage, pointinfo) values ('Public_WarehouseCodeNotEmpty', 'zh_cn', '仓库号不能为空');
insert into Sys_SysPoints (PointTitle, PointLanguage, pointinfo) values ('Sys_WorkHZ_NoLock', 'zh_cn', '缺少汇总控制状态sm_hzlock,请检查');
insert into Sys_SysPoints (PointTitle, PointLanguage, pointinfo) values ('Sys_IsRunning', 'zh_cn', '后台正在汇总,请稍后再试');

-- == 备份 / 表复制 / 质检 (J27 J28) ==
-- 每日库存快照: wh_stock 的列加汇总日期
create table wh_stock_everyday (
  ID int,
  warehousecode nvarchar(20),
  ownercode nvarchar(20),
  erp_warehouseid nvarchar(20),
  areacode nvarchar(20),
  storagecode nvarchar(30),
  palletcode nvarchar(30),
  invcode nvarchar(50),
  num decimal(18,4),
  tasknum decimal(18,4),
  package decimal(18,4),
  freezestatus nvarchar(1),
  storagetype nvarchar(10),
  producedate varchar(10),
  expirydate varchar(10),
  producenum nvarchar(50),
  producenum_in nvarchar(50),
  producenum_Pro nvarchar(50),
  producenum_supplier nvarchar(50),
  inbatch nvarchar(50),
  qualitydaynum int,
  custcode nvarchar(20),
  containertype nvarchar(20),
  containercnt decimal(18,4),
  ripeness nvarchar(20),
  hzdate varchar(20)
);

-- 库存变动流水 (PrivateFunc.GetStockChangeSQL)
create table wh_stock_changeinfo (
  ID int identity(1,1) primary key,
  stockID int,
  ownercode nvarchar(20),
  warehousecode nvarchar(20),
  storagecode nvarchar(30),
  palletcode nvarchar(30),
  storagetype nvarchar(10),
  inbatch nvarchar(50),
  invcode nvarchar(50),
  ynum decimal(18,4),
  cnum decimal(18,4),
  producedate varchar(10),
  expirydate varchar(10),
  producenum nvarchar(50),
  custcode nvarchar(20),
  ordercode nvarchar(50),
  type nvarchar(10),
  DODATE varchar(10),
  dotime varchar(10),
  ytasknum decimal(18,4),
  producenum_in nvarchar(50),
  producenum_pro nvarchar(50),
  producenum_supplier nvarchar(50),
  ContainerType nvarchar(20),
  ContainerCnt decimal(18,4),
  ripeness nvarchar(20)
);

-- 数据字典: defaultid 下 DefaultValue 的描述
create table sys_default (
  defaultid nvarchar(20),
  DefaultValue nvarchar(50),
  Defaultdesc nvarchar(100)
);
create function dbo.getdefaultdesc(@value nvarchar(50), @defaultid nvarchar(20), @language nvarchar(20)) returns nvarchar(100) as
begin return (select top 1 Defaultdesc from sys_default where defaultid = @defaultid and DefaultValue = @value) end;

-- 数据备份设置 (DataBackUp, GetBackSql): 每行把 MainTable 超过 SaveDay 天的数据备份到 Childtable
create table sys_DataConfig (
  id int identity(1,1) primary key,
  operationtype nvarchar(20),
  GroupOrder int,
  OperationOrder int,
  status nvarchar(1),
  MainTable nvarchar(100),
  Childtable nvarchar(100),
  SaveDay nvarchar(10),
  DateColumn nvarchar(50),
  IsDelete nvarchar(1),
  MainTable_Sql nvarchar(1000),
  MainTable_Link nvarchar(100),
  MainTable_LinkColumn nvarchar(50),
  LinkTable_Column nvarchar(50),
  LinkTable_DateColumn nvarchar(50),
  remark nvarchar(200),
  LinkTable_Sql nvarchar(1000)
);

-- 单号池 (GetFinalBillCode): 类型 + 仓库 + yyyymmdd + 当天序号4位
create table wh_pool_orderCode (
  ID int identity(1,1) primary key,
  ordercode nvarchar(50),
  ordertype nvarchar(10),
  orderdate varchar(10),
  warehousecode nvarchar(20),
  ordertime varchar(10)
);
create function dbo.GetFinalBillCode(@type nvarchar(10), @warehousecode nvarchar(20)) returns nvarchar(50) as
begin return (@type + @warehousecode + convert(varchar(8), getdate(), 112) + right('0000' + cast((select count(*) + 1 from wh_pool_orderCode where ordertype = @type and warehousecode = @warehousecode and orderdate = convert(varchar(10), getdate(), 120)) as varchar(10)), 4)) end;

-- 货主调整单 (GetCopyStr 'D')
create table so_transowner_h (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  ordercode nvarchar(50),
  Status nvarchar(1),
  orderdate varchar(10),
  ordertime varchar(10),
  receiptcount int,
  sendflag nvarchar(1),
  sendtime varchar(20),
  doman nvarchar(50),
  confirmdate varchar(10),
  confirmtime varchar(10)
);
create table so_transowner_b (
  ID int identity(1,1) primary key,
  ordercode nvarchar(50),
  invcode nvarchar(50),
  num decimal(18,4),
  realnum decimal(18,4)
);

-- 质检: billtype 0 等级检验(待检申请) / 1 成品检验; status 0 待检 / 1 完成
create table QC_order_h (
  id int identity(1,1) primary key,
  warehousecode nvarchar(20),
  ordercode nvarchar(50),
  orderdate varchar(10),
  ordertime varchar(10),
  makercode nvarchar(50),
  status nvarchar(1),
  billtype nvarchar(1),
  erp_corp nvarchar(20),
  erp_warehouseid nvarchar(20),
  storagecode nvarchar(30),
  StockID int,
  invcode nvarchar(50),
  producenum nvarchar(50),
  num decimal(18,4),
  remark nvarchar(500),
  QCremark nvarchar(500),
  QCMan nvarchar(50),
  QCDate varchar(10),
  QCTime varchar(10),
  zrzxcode nvarchar(20),
  deptno nvarchar(20)
);
create table QC_order_b (
  id int identity(1,1) primary key,
  ordercode nvarchar(50),
  producenum nvarchar(50),
  Y_invcode nvarchar(50),
  A_invcode nvarchar(50),
  N_invcode nvarchar(50),
  num decimal(18,4),
  containertype nvarchar(20),
  containercnt decimal(18,4),
  erp_corp nvarchar(20),
  erp_warehouseid nvarchar(20),
  StockID int
);
-- 上传的图片: 访问地址 (PDAUpLoadUrl + img_o/ 或 img_m/) 与服务器上的文件
create table sys_UpLoadFile (
  id int identity(1,1) primary key,
  warehousecode nvarchar(20),
  ordercode nvarchar(50),
  FilePath_O nvarchar(500),
  FilePath_M nvarchar(500),
  FilePath_Real_O nvarchar(500),
  FilePath_Real_M nvarchar(500),
  FileNames nvarchar(200),
  UpLoadMan nvarchar(50),
  UpLoadDate varchar(10),
  UpLoadTime varchar(10),
  UpWaveNo nvarchar(10)
);
-- 等级/成熟度转换记录
create table wh_invinfochangelog (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  producenum nvarchar(50),
  Y_invcode nvarchar(50),
  N_invcode nvarchar(50),
  Y_ripeness nvarchar(20),
  N_ripeness nvarchar(20),
  billtype nvarchar(1),
  status nvarchar(1),
  num decimal(18,4),
  containertype nvarchar(20),
  containercnt decimal(18,4),
  doman nvarchar(50),
  dodate varchar(10),
  dotime varchar(10),
  createman nvarchar(50),
  createdate varchar(10),
  createtime varchar(10)
);
-- 等级分组: 同组商品为同一货品的不同等级
create table bd_inventorygroup_dy (
  groupcode nvarchar(20),
  invcode nvarchar(50)
);
alter table bd_inventory_property add isgreenhouse nvarchar(1);
create function dbo.getisgreenhouse(@invcode nvarchar(50), @warehousecode nvarchar(20)) returns nvarchar(1) as
begin return (isnull((select top 1 isgreenhouse from bd_inventory_property where invcode = @invcode and warehousecode = @warehousecode), 'N')) end;
create function dbo.FormatStorageCode_Full(@storagecode nvarchar(30)) returns nvarchar(30) as
begin return (@storagecode) end;
create function dbo.getMainUnit(@invcode nvarchar(50), @warehousecode nvarchar(20)) returns nvarchar(20) as
begin return (select top 1 unitcode from bd_inventoryinfo where invcode = @invcode) end;
insert into Sys_SysPoints (PointTitle, PointLanguage, pointinfo) values ('Public_clNotFound', 'zh_cn', '策略{0}未设定,请检查');
