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
-- == stock and master-data queries ==
-- 商品主档
create table bd_inventoryinfo (
  invcode nvarchar(50),
  invname nvarchar(200),
  invspec nvarchar(200),
  unitcode nvarchar(20),
  package decimal(18,4),
  zpnum decimal(18,4),
  ownercode nvarchar(50),
  bigcategory nvarchar(50),
  midcategory nvarchar(50),
  smallcategory nvarchar(50),
  invshortname nvarchar(100),
  pym nvarchar(100),
  rprice decimal(18,4),
  inprice decimal(18,4),
  createdate varchar(10),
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
  vdef5 nvarchar(100),
  qualitydaynum int,
  drawingno nvarchar(100),
  volume decimal(18,4),
  inventorygroup nvarchar(100)
);

-- 商品物流属性(按仓库)
create table BD_INVENTORY_PROPERTY (
  id int identity(1,1),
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
  isgreenhouse nvarchar(1),
  storagetype_cc varchar(10),
  abcdefinition varchar(1),
  minfloor int,
  maxfloor int,
  isexcess nvarchar(1),
  excessnum decimal(18,4),
  isbig nvarchar(100),
  safenum decimal(18,4),
  ownercode nvarchar(20),
  minnum decimal(18,4),
  maxnum decimal(18,4),
  issample nvarchar(100),
  samplenum decimal(18,4),
  unqualifiedrate decimal(18,4),
  isovercharge nvarchar(100),
  overchargenum decimal(18,4)
);

-- 计量单位
create table bd_unitinfo (
  unitcode nvarchar(20),
  unitname nvarchar(50),
  ID int identity(1,1)
);

-- 周转工具
create table BD_TOOLINFO (
  toolcode nvarchar(50),
  toolname nvarchar(100),
  ID int identity(1,1)
);

-- ERP仓库
create table bd_erpstoreinfo (
  erp_corp nvarchar(50),
  erp_warehouseid nvarchar(50),
  erp_warehousename nvarchar(100),
  IsTH varchar(1),
  ID int identity(1,1),
  iszlfl nvarchar(100)
);

-- 库位
create table bd_storageinfo (
  warehousecode nvarchar(50),
  storagecode nvarchar(50),
  freezestatus nvarchar(1),
  ownercode nvarchar(50),
  storagename nvarchar(100),
  storagetype varchar(2),
  picktype varchar(2),
  bindtype varchar(1),
  bindcode nvarchar(50),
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
  modifytime datetime,
  ID int identity(1,1),
  shortname nvarchar(20),
  isflag nvarchar(100),
  areatypecode nvarchar(1)
);

-- 库存
create table wh_stock (
  id int identity(1,1),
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
  num decimal(18,4) default 0,
  tasknum decimal(18,4) default 0,
  Containertype nvarchar(50),
  ContainerCnt nvarchar(50),
  erp_warehouseid nvarchar(50),
  freezestatus nvarchar(1) default '0',
  storagetype varchar(2),
  inbatch nvarchar(50),
  package decimal(18,4),
  qualitydaynum int,
  custcode nvarchar(50),
  ripeness nvarchar(50),
  month nvarchar(100)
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
  erp_warehouseid nvarchar(50),
  groupcode nvarchar(20),
  toolcode nvarchar(20),
  StockID int,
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

-- 组套(BOM)
create table bd_bom (
  BomCode nvarchar(50),
  Invcode_f nvarchar(50),
  ownercode nvarchar(50),
  ID int identity(1,1)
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
  id int identity(1,1),
  warehousecode nvarchar(50),
  mergecode nvarchar(50),
  invcode nvarchar(50),
  num decimal(18,4),
  status nvarchar(1),
  BomCode_receipt nvarchar(50),
  palletcode nvarchar(50),
  warestatus nvarchar(1),
  erp_warehouseid nvarchar(100),
  ordertype nvarchar(100),
  storagecode nvarchar(50),
  iscross nvarchar(2),
  operatorcode nvarchar(50),
  dodate varchar(10),
  barcode nvarchar(100),
  ordernum decimal(18,4),
  expirydate nvarchar(100),
  producedate nvarchar(100),
  producenum nvarchar(100),
  ownercode nvarchar(100),
  erp_corp nvarchar(100),
  receipttype nvarchar(100),
  dotime nvarchar(100),
  inbatch nvarchar(100),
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
create view v_Receipt_Status0 as select * from wh_receipt where status = '0';

create function dbo.getinvname(@invcode nvarchar(50)) returns nvarchar(200) as
begin return (select top 1 invname from bd_inventoryinfo where invcode = @invcode) end;
create function dbo.getpackage(@invcode nvarchar(50)) returns decimal(18,4) as
begin return (isnull((select top 1 package from bd_inventoryinfo where invcode = @invcode), 1)) end;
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
-- == HTTP gateways and warehouse dashboards ==
-- 仓库 (看板 flag 0)
create table bd_warehouseinfo (
  warehousecode nvarchar(20),
  warehousename nvarchar(100),
  ID int identity(1,1)
);

-- 看板 search_board.ashx: 今日数据(1) 库位利用率(2) 预警数据(3) 库存盘点(4A/4B) 动碰库存(5) 零级包装(6/7)
-- 出库及时率(8) 出入完成率(9) 库存动态(10) 周/月拣货量(11/12)
create table board_warehouseinfo (
  warehousecode nvarchar(20),
  storecnt int,
  areacnt int,
  invcnt int,
  allpack int
);
create table board_storerate (
  warehousecode nvarchar(20),
  hlall int,
  hluse int,
  gball int,
  gbuse int,
  ddall int,
  dduse int
);
create table board_stocklist (
  warehousecode nvarchar(20),
  warehousename nvarchar(100),
  areaname nvarchar(100),
  value decimal(18,2),
  MaxNum decimal(18,2),
  MinNum decimal(18,2),
  addtime datetime
);
create table board_checkstock (
  warehousecode nvarchar(20),
  checkyear int,
  checkmonth int,
  monthdiff_invcode int,
  monthall_invcode int,
  jddiff_invcode int,
  jdall_invcode int
);
-- 某年某月(季度时为季度首月)的盘点差异品项数与盘点品项数; @warehousecode 为空时全部仓库
create function dbo.board_checkstock_month(@warehousecode nvarchar(20), @year int, @month int)
returns table as return (
  select * from board_checkstock
  where (@warehousecode = '' or warehousecode = @warehousecode) and checkyear = @year and checkmonth = @month
);
create table board_dzstocklist (
  warehousecode nvarchar(20),
  warehousename nvarchar(100),
  invname nvarchar(200),
  num decimal(18,2),
  dzday int
);
create table board_dzinfo (
  warehousecode nvarchar(20),
  warehouename nvarchar(100),
  rate decimal(18,2)
);
create table board_dzlist (
  warehousecode nvarchar(20),
  qssku int,
  qsqty int,
  ybsku int,
  ybqty int
);
create table board_outstockrate (
  warehousecode nvarchar(20),
  warehousename nvarchar(100),
  finishcnt int,
  ordercnt int
);
create table board_inoutrate (
  warehousecode nvarchar(20),
  outfinishcnt int,
  outordercnt int,
  infinishcnt int,
  inordercnt int
);
create table board_stockreport (
  warehousecode nvarchar(20),
  todaynum int,
  monthnum int,
  lastweeknum int,
  todaysku int,
  monthsku int,
  lastweeksku int
);
-- 周/月拣货量图表: 每仓库按 seq 四行图表数据(第一列); 全部仓库时 warehousecode 为空
create table board_task (
  info nvarchar(max),
  period nvarchar(10),
  warehousecode nvarchar(20),
  seq int
);
create function dbo.getTask_week(@warehousecode nvarchar(20))
returns table as return (
  select top 4 * from board_task where period = 'week' and warehousecode = @warehousecode order by seq
);
create function dbo.getTask_month(@warehousecode nvarchar(20))
returns table as return (
  select top 4 * from board_task where period = 'month' and warehousecode = @warehousecode order by seq
);

-- 看板 search_board_humtury.ashx: 温湿度设备(1) 明细(2) 预警(3, board_stocklist) 异常率(4)
create table board_humturyinfo (
  warehousecode nvarchar(20),
  allcnt int,
  onlinecnt int,
  offlinecnt int
);
create table board_humturyinfo_detail (
  title nvarchar(100),
  wdinfo nvarchar(50),
  sdinfo nvarchar(50),
  maxtemp nvarchar(50),
  mintemp nvarchar(50),
  maxhumi nvarchar(50),
  minhumi nvarchar(50),
  warehousecode nvarchar(20)
);
create table board_humitureRate (
  warehousecode nvarchar(20),
  daycnt int,
  dayall int,
  monthcnt int,
  monthall int
);

-- == query templates (WMSQueryTemplet.GetSysQuery) ==
-- 查询模板主表: 每个菜单(MenuID)的模板(TempletID)
create table Sys_Query (
  MenuID nvarchar(50),
  TempletID nvarchar(50),
  TempletName nvarchar(100),
  MenuName nvarchar(100),
  Remark nvarchar(500),
  DBNo nvarchar(20),
  TableName nvarchar(max),
  FromCondition nvarchar(max),
  WhereCondition nvarchar(max),
  GroupByCondition nvarchar(max),
  HavingCondition nvarchar(max),
  QueryType nvarchar(20),
  TableNameDet nvarchar(max),
  FromConditionDet nvarchar(max),
  WhereConditionDet nvarchar(max),
  GroupByConditionDet nvarchar(max),
  HavingConditionDet nvarchar(max),
  LinkCondition nvarchar(max),
  LinkConditionDet nvarchar(max),
  AfterAdd nvarchar(max),
  AfterAdd_Detail nvarchar(max),
  AddMan nvarchar(50),
  AddTime datetime,
  UpdateCheck nvarchar(max),
  IsDistinct int,
  IsDistinctDet int,
  IsBoard int,
  Inverval int,
  FontSize int,
  AllowUpdate int,
  AllowRowCnt int,
  canInsert int,
  canUpdate int,
  canDelete int,
  MulModify int
);
-- 主表(Sys_QueryDe)与子表(Sys_QueryDetail)的列; 操作员自己的列设置在 *_User
create table Sys_QueryDe (
  Flwid int identity(1,1) primary key,
  MenuID nvarchar(50),
  TempletID nvarchar(50),
  serial int,
  TableName nvarchar(100),
  ColName nvarchar(200),
  CustomCol nvarchar(max),
  ConditionRefer nvarchar(50),
  ColRemark nvarchar(100),
  QueryCol nvarchar(200),
  IsQueryCondition int,
  ColWidth int,
  IsNumber int,
  IsEmptyAble int,
  IsVisible int,
  IsGroupBy int,
  IsHaving int,
  DisplayOrders int,
  IsFuzzy int,
  CanMulSelect int,
  QueryType nvarchar(20),
  QueryTypeNo nvarchar(50),
  SortOrder int,
  SortType nvarchar(10),
  QueryReference nvarchar(max),
  IsNeedSum int,
  IsReturnCol int,
  ParamFlag int,
  SelectorID nvarchar(50),
  SelectorTempletID nvarchar(50),
  IsSubTotal int,
  WhereFlag int,
  CustomSum nvarchar(max),
  WhereOrder int
);
create table Sys_QueryDetail (
  Flwid int identity(1,1) primary key,
  MenuID nvarchar(50),
  TempletID nvarchar(50),
  serial int,
  TableName nvarchar(100),
  ColName nvarchar(200),
  CustomCol nvarchar(max),
  ConditionRefer nvarchar(50),
  ColRemark nvarchar(100),
  QueryCol nvarchar(200),
  IsQueryCondition int,
  ColWidth int,
  IsNumber int,
  IsEmptyAble int,
  IsVisible int,
  IsGroupBy int,
  IsHaving int,
  DisplayOrders int,
  IsFuzzy int,
  QueryType nvarchar(20),
  QueryTypeNo nvarchar(50),
  SortOrder int,
  SortType nvarchar(10),
  QueryReference nvarchar(max),
  IsNeedSum int,
  IsPageSum int,
  IsReturnCol int,
  IsSubTotal int,
  CustomSum nvarchar(max),
  RoundTo int
);
create table Sys_QueryDe_User (
  MenuID nvarchar(50),
  TempletID nvarchar(50),
  serial int,
  operatorCode nvarchar(50),
  ColRemark nvarchar(100),
  ColWidth int,
  SortOrder int,
  SortType nvarchar(10),
  IsVisible int,
  DisplayOrders int
);
create table Sys_QueryDetail_User (
  MenuID nvarchar(50),
  TempletID nvarchar(50),
  serial int,
  operatorCode nvarchar(50),
  ColRemark nvarchar(100),
  ColWidth int,
  SortOrder int,
  SortType nvarchar(10),
  IsVisible int,
  DisplayOrders int
);
-- 列标题的多语言(此处为列标题本身)
create function dbo.GetColRemark_Language(@menuid nvarchar(50), @templetid nvarchar(50), @colremark nvarchar(100), @tablename nvarchar(50), @serial int)
returns nvarchar(max) as begin return (@colremark) end;
create table Sys_QueryAdd (
  MenuID nvarchar(50),
  TempletID nvarchar(50),
  ColName nvarchar(200),
  ColRemark nvarchar(100),
  DisplayOrders int
);
create table Sys_QueryAdd_Detail (
  MenuID nvarchar(50),
  TempletID nvarchar(50),
  ColName nvarchar(200),
  ColRemark nvarchar(100),
  DisplayOrders int
);
-- 颜色筛选: 列值满足条件时显示为 Color
create table Sys_QueryDe_Filter (
  MenuID nvarchar(50),
  TempletID nvarchar(50),
  ColNameFilter nvarchar(200),
  Condition1 nvarchar(10),
  Value1 nvarchar(100),
  IsNumber1 nvarchar(1),
  LinkCondition nvarchar(10),
  Condition2 nvarchar(10),
  Value2 nvarchar(100),
  IsNumber2 nvarchar(1),
  Color nvarchar(50)
);
create table Sys_QueryDetail_Filter (
  MenuID nvarchar(50),
  TempletID nvarchar(50),
  ColNameFilter nvarchar(200),
  Condition1 nvarchar(10),
  Value1 nvarchar(100),
  IsNumber1 nvarchar(1),
  LinkCondition nvarchar(10),
  Condition2 nvarchar(10),
  Value2 nvarchar(100),
  IsNumber2 nvarchar(1),
  Color nvarchar(50)
);
create table Sys_QueryDe_Button (
  Flwid int identity(1,1) primary key,
  MenuID nvarchar(50),
  TempletID nvarchar(50),
  ButtonParm nvarchar(max),
  serial int
);
create table Sys_QueryDe_DelCheck (
  MenuID nvarchar(50),
  TempletID nvarchar(50),
  CheckSQL nvarchar(max)
);
create table Sys_QueryDe_Print (
  Flwid int identity(1,1) primary key,
  MenuID nvarchar(50),
  TempletID nvarchar(50),
  PrintFile nvarchar(200),
  PrimaryKey nvarchar(200),
  IPrintCount int,
  AfterPrint nvarchar(max),
  PageHeight int,
  PageWidth int,
  LeftMargin int,
  RightMargin int,
  TopMargin int,
  BottomMargin int,
  PageCount int,
  AutoFill int,
  IsMultiPrint int
);
create table Sys_QueryDe_PrintInfo (
  MenuID nvarchar(50),
  TempletID nvarchar(50)
);
-- 语言
create table sys_language (
  lanauageID nvarchar(20),
  lanauageName nvarchar(50),
  ID int identity(1,1),
  isflag nvarchar(10)
);
-- == 移库与转货主 (stock moves, owner transfer) ==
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
  ownercode nvarchar(50),
  ownername nvarchar(100),
  bd_status varchar(1),
  ID int identity(1,1),
  ownerno nvarchar(100),
  paperpickflag nvarchar(100),
  bdstatus nvarchar(100)
);

-- 区域
create table BD_AREAINFO (
  warehousecode nvarchar(50),
  areacode nvarchar(50),
  areaname nvarchar(100),
  pickroute varchar(1),
  uporder int,
  ID int identity(1,1),
  onepick nvarchar(1),
  shortname nvarchar(20),
  areatype nvarchar(100),
  erp_warehouseid nvarchar(100),
  areatypecode nvarchar(100),
  downorder nvarchar(100),
  areashortname nvarchar(100)
);

-- 库位
-- ERP 账套仓库与 WMS 区域的对应
create table BD_ERPSTORETOAREA (
  warehousecode nvarchar(50),
  areacode nvarchar(50),
  erp_corp nvarchar(50),
  erp_warehouseid nvarchar(50),
  ID int identity(1,1),
  erp_warehousename nvarchar(100),
  areaname nvarchar(100)
);

-- ERP 仓库
-- 托盘
create table BD_PALLETINFO (
  palletcode nvarchar(50),
  usestatus varchar(1),
  ID int identity(1,1),
  warehousecode nvarchar(20),
  releaseman nvarchar(100),
  releasetime nvarchar(100)
);

-- 计量单位
-- 商品
-- 条码
create table bd_barcodeinfo (
  barcode nvarchar(100),
  invcode nvarchar(50),
  ID int identity(1,1),
  isyl nvarchar(100)
);

-- 商品在仓库的物流属性
-- 物流分类
create table BD_LOGICLASS_CATEGORY (
  warehousecode nvarchar(50),
  categorycode nvarchar(50),
  classcode nvarchar(50),
  ID int identity(1,1)
);
create table bd_logiclass_invcode (
  warehousecode nvarchar(50),
  invcode nvarchar(50),
  classcode nvarchar(50),
  ID int identity(1,1)
);

-- 系统默认值(状态描述)
create table sys_default (
  defaultid varchar(10),
  DefaultValue nvarchar(50),
  Defaultdesc nvarchar(100)
);

-- 库存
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
  ripeness nvarchar(50),
  erp_warehouseid nvarchar(50)
);

-- 待上架 (上架校验读)
create table WH_INSTOCK (
  ID int identity(1,1),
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
  status varchar(1),
  wh_check_diff_flwid int,
  storagetype nvarchar(10),
  num decimal(18,4),
  dodate nvarchar(10),
  qualitydaynum int,
  receipttype nvarchar(1),
  checkcyflag nvarchar(1),
  erp_corp nvarchar(20),
  erp_warehouseid nvarchar(20),
  inbatch nvarchar(50),
  ordertype nvarchar(100),
  receiptid decimal(18,4),
  mergecode nvarchar(100),
  realnum decimal(18,4),
  operatorcode nvarchar(100),
  bdotime nvarchar(100),
  edotime nvarchar(100),
  realstoragecode nvarchar(100),
  tmppalletcode nvarchar(100),
  receiptdate nvarchar(100),
  receipttime nvarchar(100)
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
  udockstatus varchar(1),
  bhtype nvarchar(1)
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
  y_ordercode nvarchar(50),
  receiptcount int,
  sendtime varchar(20),
  doman nvarchar(50),
  confirmdate varchar(10),
  confirmtime varchar(10)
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
  expirydate varchar(10),
  num decimal(18,4)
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

create function dbo.getdefaultdesc(@value nvarchar(50), @defaultid varchar(10), @language varchar(10)) returns nvarchar(100) as begin return (select Defaultdesc from sys_default where defaultid = @defaultid and DefaultValue = @value) end;
create function dbo.GetERPStoreName_f(@erp_corp nvarchar(50), @erp_warehouseid nvarchar(50)) returns nvarchar(100) as begin return (select top 1 erp_warehousename from bd_erpstoreinfo where erp_corp = @erp_corp and erp_warehouseid = @erp_warehouseid) end;

insert into sys_default(defaultid,DefaultValue,Defaultdesc) values('00000074','0','未开始');
insert into sys_default(defaultid,DefaultValue,Defaultdesc) values('00000074','1','扫描中');
insert into sys_default(defaultid,DefaultValue,Defaultdesc) values('00000074','2','已确认');
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Public_WarehouseCodeNotEmpty','zh_cn','仓库号不能为空');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Public_OrderTypeIsNotEmpty','zh_cn','单据类型不能为空');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Public_clNotFound','zh_cn','未设定策略{0},请检查');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Public_WarehouseNoCL','zh_cn','仓库{0}未设定策略,请检查');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Public_NoERPtoArea','zh_cn','仓库{0}货主{1}区域{2}未维护ERP库区对应关系');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_OwnerNotEmpty','zh_cn','货主不能为空');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_MoveTaskError1','zh_cn','原ERP仓库与原区域不能同时为空');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_MoveTaskError2','zh_cn','目标ERP仓库与目标区域不能同时为空');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_MoveTaskIsCancel','zh_cn','该移库任务已取消或已开始作业,不能取消');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_GetTaskGroupNo','zh_cn','获取任务组号失败');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Sys_MoveTaskStart_NoLock','zh_cn','缺少移库补货任务汇总控制状态(sm_hzlock 06),请检查');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Sys_IsRunning','zh_cn','后台正在汇总,请稍后再试');

create function dbo.getdatetime(@type varchar(10)) returns varchar(19) as begin return (case @type when 'date' then convert(varchar(10),getdate(),120) when 'time' then convert(varchar(8),getdate(),108) else convert(varchar(19),getdate(),120) end) end;
-- == 出库: 任务启动/回滚/回收/出库单/差异 ==
-- 汇总控制锁: lockcode 01 任务启动, 02 出库回收, 03 生成出库单, 07 播种启动, 08 播种回收, 09 差异, 11 播种出库单, 13 任务回滚
-- 业务策略 (strategycode -> strategytype)
create table bd_customerinfo (
  ID int identity(1,1),
  custcode nvarchar(50),
  custname nvarchar(200),
  pym nvarchar(200),
  type nvarchar(100),
  platcode nvarchar(100),
  ownercode nvarchar(100),
  fdeptproperty nvarchar(100)
);

create table bd_billtype_b (
  ID int identity(1,1),
  billid nvarchar(20),
  billname nvarchar(50),
  billtype nvarchar(10),
  fhflag nvarchar(1),
  isflag nvarchar(1),
  NoPoint_producenum nvarchar(1),
  onereceipt nvarchar(1),
  ordertype nvarchar(100),
  auditflag nvarchar(100),
  iszlfl nvarchar(100),
  ISZZCX nvarchar(100),
  isfhcy nvarchar(100),
  ctrflag nvarchar(100),
  isproducenum nvarchar(100),
  autoloadnum nvarchar(100),
  isbased nvarchar(100),
  ischeckproducenumrule nvarchar(100),
  isonereceipt nvarchar(100)
);

create table so_order_h (
  ID int identity(1,1),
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
  fqtime nvarchar(10),
  carcode nvarchar(50),
  deptno nvarchar(50),
  zrzxcode nvarchar(50),
  incarflag nvarchar(1),
  incarman nvarchar(50),
  incardate nvarchar(10),
  incartime nvarchar(10),
  prearrivaldate nvarchar(100),
  receiptdate nvarchar(100),
  receipttime nvarchar(100),
  hzdate nvarchar(100),
  hztime nvarchar(100),
  ostatus nvarchar(100),
  printstatus nvarchar(100),
  iprintcount int,
  erp_corp nvarchar(100),
  erp_warehouseid nvarchar(100),
  erp_ordercode nvarchar(100),
  erp_coopordercode nvarchar(100),
  sendflag nvarchar(100),
  shortstatus nvarchar(100),
  outtype nvarchar(100),
  pmt_order nvarchar(100),
  deliveryname nvarchar(100),
  driver nvarchar(100),
  drivertel nvarchar(100),
  y_ordercode nvarchar(100),
  custname_new nvarchar(100),
  city_new nvarchar(100),
  Express nvarchar(100),
  receiver nvarchar(100),
  phone nvarchar(100),
  address nvarchar(500),
  province nvarchar(100),
  city nvarchar(100),
  area nvarchar(100),
  dshdcode nvarchar(100),
  IsReFlag nvarchar(100),
  IsFromERP nvarchar(100),
  hz_date nvarchar(100),
  hz_time nvarchar(100),
  orderstatus nvarchar(100),
  hzstatus nvarchar(1),
  hzman nvarchar(50)
);

create table so_order_b (
  ID int identity(1,1),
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
  producenum_supplier nvarchar(50),
  FIsFree nvarchar(10),
  FDiscountRate decimal(18,4),
  FTaxNetPrice decimal(18,4),
  projectid nvarchar(50),
  requirdate nvarchar(10),
  nmoney decimal(18,4),
  producenum nvarchar(100),
  storagecode nvarchar(100),
  shortnum decimal(18,4),
  fhnum decimal(18,4),
  p_shop_id nvarchar(100),
  p_product_id nvarchar(100),
  clflag nvarchar(100),
  ini_ID nvarchar(100),
  bproducedate nvarchar(100),
  eproducedate nvarchar(100),
  producedate nvarchar(100),
  expirydate nvarchar(100),
  orderbid_pre nvarchar(100),
  producenum_pre nvarchar(100),
  receiveid nvarchar(100),
  bomcode_so nvarchar(100),
  F_invcode nvarchar(100)
);

create table so_order_h_receive (
  ID int identity(1,1) primary key,
  ordercode nvarchar(50),
  warehousecode nvarchar(20),
  ustatus nvarchar(1),
  custcode nvarchar(100),
  billtype nvarchar(100),
  orderdate nvarchar(100),
  ordertime nvarchar(100),
  prearrivaldate nvarchar(100),
  receiptdate nvarchar(100),
  receipttime nvarchar(100),
  hzdate nvarchar(100),
  hztime nvarchar(100),
  isurgent nvarchar(100),
  applicantcode nvarchar(100),
  applicantname nvarchar(100),
  auditorcode nvarchar(100),
  auditorname nvarchar(100),
  makercode nvarchar(100),
  makername nvarchar(100),
  hstatus nvarchar(100),
  ostatus nvarchar(100),
  printstatus nvarchar(100),
  iprintcount int,
  REMARK nvarchar(500),
  ownercode nvarchar(100),
  erp_corp nvarchar(100),
  erp_warehouseid nvarchar(100),
  erp_ordercode nvarchar(100),
  erp_coopordercode nvarchar(100),
  shopid nvarchar(100),
  sendflag nvarchar(100),
  erp_orderID nvarchar(100),
  hz_token nvarchar(100),
  hz_date nvarchar(100),
  hz_time nvarchar(100),
  hz_man nvarchar(100),
  gather_waveno nvarchar(100),
  closeman nvarchar(100),
  closedate nvarchar(100),
  closetime nvarchar(100),
  shortstatus nvarchar(100),
  sflag nvarchar(100),
  mtype nvarchar(100),
  hdcode nvarchar(100),
  outtype nvarchar(100),
  platcode nvarchar(100),
  ispay nvarchar(100),
  isgetself nvarchar(100),
  isFromDS nvarchar(100),
  fqtime nvarchar(100),
  sendname nvarchar(100),
  pmt_order nvarchar(100),
  fqman nvarchar(100),
  audittime nvarchar(100),
  fqcode nvarchar(100),
  fqdate nvarchar(100),
  deliverycode nvarchar(100),
  deptno nvarchar(100),
  type nvarchar(100),
  Ownercode_in nvarchar(100),
  erp_warehouseid_in nvarchar(100),
  supplierCode nvarchar(100),
  custname nvarchar(100),
  remark_receive nvarchar(500),
  BusinessType nvarchar(100),
  province nvarchar(100),
  city nvarchar(100),
  area nvarchar(100),
  street nvarchar(100),
  address nvarchar(500),
  receiver nvarchar(100),
  phone nvarchar(100),
  FBillTypeID nvarchar(100),
  sendflag_cancel nvarchar(100),
  sendtime_cancel nvarchar(100),
  money decimal(18,4),
  sendflag_in nvarchar(100),
  FTransferBizType nvarchar(100),
  senddate nvarchar(100),
  sendtime nvarchar(100),
  sender nvarchar(100),
  senderphone nvarchar(100),
  auditman nvarchar(100),
  auditdate nvarchar(100),
  auditman_fan nvarchar(100),
  auditdate_fan nvarchar(100),
  audittime_fan nvarchar(100),
  printtype nvarchar(100),
  carcode nvarchar(100),
  driver nvarchar(100),
  drivertel nvarchar(100),
  hzstatus nvarchar(100),
  y_erp_corp nvarchar(100),
  ydDate nvarchar(100),
  ydTime nvarchar(100),
  ydMan nvarchar(100),
  groupcode nvarchar(100),
  y_billtype nvarchar(100),
  y_ordercode nvarchar(100),
  custname_new nvarchar(100),
  city_new nvarchar(100),
  Express nvarchar(100),
  E_PalletForm nvarchar(100),
  deliveryname nvarchar(100)
);

create table impl_so_order_cancle (
  ID int identity(1,1) primary key,
  ordercode nvarchar(50),
  flag nvarchar(1),
  doman nvarchar(50),
  dodate nvarchar(100),
  dotime nvarchar(100),
  erp_corp nvarchar(100)
);

create table so_orderpool_h (
  ID int identity(1,1),
  hdcode nvarchar(50),
  warehousecode nvarchar(20),
  ownercode nvarchar(20),
  gather_waveno nvarchar(50),
  ustatus nvarchar(1),
  CyFlag nvarchar(1),
  mtype nvarchar(100),
  outtype nvarchar(100),
  custcode nvarchar(100),
  billtype nvarchar(100),
  isurgent nvarchar(100),
  shopid nvarchar(100),
  groupcode nvarchar(100),
  platcode nvarchar(100),
  deliverycode nvarchar(100),
  carcode nvarchar(100),
  driver nvarchar(100),
  Express nvarchar(100),
  E_PalletForm nvarchar(100),
  tmswaveno nvarchar(100),
  analyseflag nvarchar(100),
  cdate nvarchar(100),
  ctime nvarchar(100),
  hz_date nvarchar(100),
  hz_time nvarchar(100),
  bhstatus nvarchar(100),
  sjflag nvarchar(100)
);

create table so_orderpool_b (
  ID int identity(1,1) primary key,
  hdcode nvarchar(50),
  orderbid int,
  invcode nvarchar(50),
  ordernum decimal(18,4),
  picknum decimal(18,4),
  shortnum decimal(18,4),
  sjflag nvarchar(10),
  invname nvarchar(100),
  storagecode nvarchar(100),
  producenum nvarchar(100),
  erp_corp nvarchar(100),
  erp_warehouseid nvarchar(100),
  bproducedate nvarchar(100),
  eproducedate nvarchar(100),
  clflag nvarchar(100),
  producedate nvarchar(100),
  expirydate nvarchar(100),
  producenum_pre nvarchar(100),
  producenum_in nvarchar(100),
  producenum_Pro nvarchar(100),
  producenum_supplier nvarchar(100)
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
  confirmtime nvarchar(20),
  erp_corp nvarchar(20)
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
  producenum_supplier nvarchar(50),
  hzstatus nvarchar(100)
);

-- 播种任务
create table wh_pickbz_h (
  ID int identity(1,1),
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
  picktime nvarchar(10),
  dpsstatus nvarchar(1),
  bzman nvarchar(50),
  confirmdate nvarchar(10),
  confirmtime nvarchar(20),
  producenum_in nvarchar(50),
  producenum_Pro nvarchar(50),
  producenum_supplier nvarchar(50),
  bzdate varchar(10)
);

create table wh_pickbz_b (
  ID int identity(1,1),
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
  palletcode nvarchar(50),
  bzman nvarchar(50),
  cyflag nvarchar(1),
  producenum_in nvarchar(50),
  producenum_Pro nvarchar(50),
  producenum_supplier nvarchar(50),
  fhman nvarchar(50),
  fhdate varchar(10),
  bzdate varchar(10),
  upnum decimal(18,4),
  producedate nvarchar(100),
  expirydate nvarchar(100),
  producenum nvarchar(100)
);

create table bd_bzwareinfo (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(20),
  bzwarecode nvarchar(20),
  status nvarchar(1)
);

-- 复核任务
create table WH_RECHECKTASK (
  id int identity(1,1),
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
  groupno nvarchar(10),
  fhman nvarchar(50),
  fhtcode nvarchar(10),
  fhdate nvarchar(10),
  fhtime nvarchar(10)
);

-- 上架任务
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
  zrzxcode nvarchar(50),
  InCarFlag nvarchar(100),
  sendflag nvarchar(100)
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

-- 拼音码: 平台无拼音表时取原文
create function dbo.fn_GetPy(@s nvarchar(4000)) returns nvarchar(4000) as begin return (@s) end;
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Sys_ZGRWHZ_NoLock','zh_cn','缺少出库任务启动的汇总控制状态sm_hzlock--01,请检查');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Sys_BZTaskStart_NoLock','zh_cn','缺少播种任务启动的汇总控制状态sm_hzlock--07,请检查');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Sys_RoolBackLockNotExist','zh_cn','缺少任务回滚的汇总控制状态sm_hzlock--13,请检查');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Sys_BZCKHSNoExist','zh_cn','缺少播种出库回收的汇总控制状态sm_hzlock--08,请检查');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_HasStartingTask','zh_cn','有已启动的任务不能撤销,请刷新页面,重新操作');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_TaskStatusNotRight','zh_cn','任务状态不合理,请刷新页面,重新操作');

-- == RF 拣选/播种/按单拣选/复核集货 ==
create table Sys_UserInfo (
  ID int identity(1,1),
  operatorcode nvarchar(50),
  operatorname nvarchar(50),
  flag nvarchar(10)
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

-- 商品物流属性
-- 库存变动记录 (GetStockChangeSQL)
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
  StockID int,
  bomcode_so nvarchar(100),
  f_invcode nvarchar(100),
  ztnum decimal(18,4)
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

create function dbo.getusername_f(@operatorcode nvarchar(50)) returns nvarchar(50) as begin return ((select top 1 operatorname from Sys_UserInfo where operatorcode = @operatorcode)) end;
create function dbo.getcustomername_f(@custcode nvarchar(50)) returns nvarchar(200) as begin return ((select top 1 custname from bd_customerinfo where custcode = @custcode)) end;
create function dbo.GetCustNameImpl(@warehousecode nvarchar(20), @ordercode nvarchar(50)) returns nvarchar(200) as begin return ((select top 1 b.custname from so_order_h a, bd_customerinfo b where a.custcode = b.custcode and a.warehousecode = @warehousecode and a.ordercode = @ordercode)) end;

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
-- == 出库: 订单接收、订单取消 ==
-- 汇总控制锁 (SetLock/GetLock, lockcode '12' 订单接收, '14' 订单取消, ...)
-- 仓库策略 (GetSm_StrategyInfo*): strategycode 策略编号, strategytype 策略值
-- 出库订单接收(ERP下发原单)
-- 出库订单接收明细
create table so_order_b_receive (
  ID int identity(1,1) primary key,
  ordercode nvarchar(100),
  invcode nvarchar(100),
  invname nvarchar(100),
  unitcode nvarchar(100),
  rprice decimal(18,4),
  ordernum decimal(18,4),
  nmoney decimal(18,4),
  producenum nvarchar(100),
  storagecode nvarchar(100),
  erp_orderbid nvarchar(100),
  erp_corp nvarchar(100),
  erp_warehouseid nvarchar(100),
  hdcodeb_ID int,
  p_shop_id nvarchar(100),
  p_product_id nvarchar(100),
  clflag nvarchar(100),
  ini_ID nvarchar(100),
  bproducedate nvarchar(100),
  eproducedate nvarchar(100),
  subordercode nvarchar(100),
  pmt_order nvarchar(100),
  cost_freight decimal(18,4),
  nprice decimal(18,4),
  taxrate decimal(18,4),
  taxprice decimal(18,4),
  yunitcode nvarchar(100),
  yordernum decimal(18,4),
  expirydate nvarchar(100),
  invspec nvarchar(100),
  barcode nvarchar(100),
  erp_warehousename_in nvarchar(100),
  erp_warehouseid_in nvarchar(100),
  erp_corp_in nvarchar(100),
  bomcode_so nvarchar(100),
  F_invcode nvarchar(100),
  pushnum decimal(18,4),
  y_erp_corp nvarchar(100),
  y_erp_warehouseid nvarchar(100),
  y_producedate nvarchar(100),
  y_expirydate nvarchar(100),
  producedate nvarchar(100),
  orderbid_pre nvarchar(100),
  producenum_pre nvarchar(100),
  outnum decimal(18,4),
  shortnum decimal(18,4),
  fhnum decimal(18,4),
  producenum_in nvarchar(100),
  producenum_Pro nvarchar(100),
  producenum_supplier nvarchar(100),
  FIsFree nvarchar(100),
  IsReceipt nvarchar(100)
);

-- 出库订单(订单池)
-- 出库订单明细
-- 订单状态跟踪
-- 订单操作记录 (GetOrderOpationSQL)
-- 单据类型: billtype 'S'/'T' 出库类, billid 单据类型编号
-- 客商
-- 货主
-- 仓库
-- 商品主档
-- 商品物流属性
-- ERP账套、ERP库区与WMS库区对应
-- ERP仓库
-- T+1品类
create table sm_category_t (
  ID int identity(1,1) primary key,
  categorycode nvarchar(100)
);

-- 客户规律性配送日
create table bd_groupweek (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  custcode nvarchar(100),
  daynum int,
  groupcode nvarchar(100)
);

-- ERP订单取消请求 (flag 'N'/空 待处理, 'Y' 已处理)
-- 合单(波次)
-- 出库单
-- 出库单明细
-- 订单撤销记录
create table so_order_cancelLog (
  ID int identity(1,1) primary key,
  ordercode nvarchar(100),
  CancelMan nvarchar(100),
  CancelDate nvarchar(100),
  CancelTime nvarchar(100),
  sendflag nvarchar(100),
  billtype nvarchar(100),
  erp_orderid nvarchar(100)
);

-- 拣货任务
-- 拣货任务明细
create table wh_short_pick_detail (
  ID int identity(1,1) primary key,
  ordercode nvarchar(100),
  invcode nvarchar(100),
  num decimal(18,4)
);

-- 拣货任务(临时)
create table wh_short_pick_tmp (
  ID int identity(1,1) primary key,
  ordercode nvarchar(100),
  invcode nvarchar(100),
  num decimal(18,4)
);

-- 拣货唯一码
create table wh_short_pick_uniquecode (
  ID int identity(1,1) primary key,
  WarehouseCode nvarchar(100),
  PickID nvarchar(100),
  MergeCode nvarchar(100),
  PalletCode nvarchar(100),
  InvCode nvarchar(100),
  UniqueCode nvarchar(100),
  ProduceDate nvarchar(100),
  ExpiryDate nvarchar(100),
  PickMan nvarchar(100),
  PickDate nvarchar(100),
  PickTime nvarchar(100),
  f_invcode nvarchar(100),
  status nvarchar(100),
  deliverycode nvarchar(100),
  orderbid nvarchar(100),
  binddate nvarchar(100),
  bindtime nvarchar(100),
  bindman nvarchar(100)
);

-- 撤销出库单退回的库存
create table wh_instock_CancelFinal (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  ordercode nvarchar(100),
  storagecode nvarchar(100),
  storagetype nvarchar(100),
  invcode nvarchar(100),
  num decimal(18,4),
  inbatch nvarchar(100),
  Status nvarchar(100),
  producenum nvarchar(100),
  producedate nvarchar(100),
  expirydate nvarchar(100),
  ordertype nvarchar(100),
  ownercode nvarchar(100),
  Cydate nvarchar(100),
  Cytime nvarchar(100),
  erp_corp nvarchar(100),
  erp_warehouseid nvarchar(100),
  BomCode_InStock nvarchar(100),
  F_invcode_InStock nvarchar(100),
  erp_orderbid nvarchar(100),
  orderbid nvarchar(100),
  custcode nvarchar(100),
  ztnum decimal(18,4),
  operatorcode nvarchar(100)
);

-- 撤销出库单退回的唯一码
create table wh_instock_CancelFinal_UniqueCode (
  ID int identity(1,1) primary key,
  WarehouseCode nvarchar(100),
  PickID nvarchar(100),
  MergeCode nvarchar(100),
  PalletCode nvarchar(100),
  InvCode nvarchar(100),
  UniqueCode nvarchar(100),
  ProduceDate nvarchar(100),
  ExpiryDate nvarchar(100),
  PickMan nvarchar(100),
  PickDate nvarchar(100),
  PickTime nvarchar(100),
  f_invcode nvarchar(100),
  status nvarchar(100),
  deliverycode nvarchar(100),
  orderbid nvarchar(100),
  binddate nvarchar(100),
  bindtime nvarchar(100),
  bindman nvarchar(100)
);

-- 出库装箱
create table wh_InBox_So (
  ID int identity(1,1) primary key,
  ordercode nvarchar(100),
  invcode nvarchar(100),
  num decimal(18,4)
);

-- 出库订单再次发货记录
create table wh_SoOrder_PushLog (
  ID int identity(1,1) primary key,
  o_ordercode nvarchar(100),
  y_ordercode nvarchar(100),
  PushOrder nvarchar(100),
  PushMan nvarchar(100),
  PushDate nvarchar(100),
  PushTime nvarchar(100)
);

-- 入库订单
create table po_order_h (
  ID int identity(1,1),
  warehousecode nvarchar(100),
  ownercode nvarchar(100),
  ordercode nvarchar(100),
  custcode nvarchar(100),
  custname nvarchar(100),
  billtype nvarchar(100),
  orderdate nvarchar(100),
  ordertime nvarchar(100),
  prearrivaldate nvarchar(100),
  orderstatus nvarchar(100),
  makercode nvarchar(100),
  makername nvarchar(100),
  erp_corp nvarchar(100),
  erp_warehouseid nvarchar(100),
  isback nvarchar(100),
  ispay nvarchar(100),
  orderType nvarchar(100),
  tmsflag nvarchar(100),
  deliverycode nvarchar(100),
  erp_orderid nvarchar(100),
  auditorcode nvarchar(100),
  auditorname nvarchar(100),
  erp_ordercode nvarchar(100),
  printstatus nvarchar(100),
  iprintcount int,
  receiptcount decimal(18,4),
  isFromDS nvarchar(100),
  remark nvarchar(500),
  qhstatus nvarchar(100),
  fordercount decimal(18,4),
  receivetdate nvarchar(100),
  receivettime nvarchar(100),
  filename nvarchar(100),
  tmswaveno nvarchar(100),
  carcode nvarchar(50),
  driver nvarchar(50)
);

-- 入库订单明细
create table po_order_b (
  ID int identity(1,1),
  ordercode nvarchar(100),
  invcode nvarchar(100),
  invname nvarchar(100),
  unitcode nvarchar(100),
  invspec nvarchar(100),
  inprice decimal(18,4),
  ordernum decimal(18,4),
  ordernum_r decimal(18,4),
  nmoney decimal(18,4),
  producenum nvarchar(100),
  expirydate nvarchar(100),
  producedate nvarchar(100),
  producenum_in nvarchar(100),
  producenum_Pro nvarchar(100),
  producenum_supplier nvarchar(100),
  erp_order_bid nvarchar(100),
  receiveid nvarchar(100),
  fproductno nvarchar(100),
  minproducedate nvarchar(100),
  samplestatus nvarchar(100),
  taxprice decimal(18,4),
  taxrate decimal(18,4),
  filename nvarchar(100),
  storenum decimal(18,4),
  def nvarchar(100),
  invshortname nvarchar(100),
  bomcode_b nvarchar(100)
);

-- 商品名称、规格

create function dbo.getinvspec(@invcode nvarchar(100)) returns nvarchar(100) as begin
  return (select top 1 invspec from bd_inventoryinfo where invcode = @invcode) end;
-- 客户的装车月台
create function dbo.GetCust_loadordernew(@custcode nvarchar(100), @warehousecode nvarchar(100)) returns nvarchar(100) as begin
  return (select top 1 platcode from bd_customerinfo where custcode = @custcode) end;
-- 出库单据类型对应的订单类型
create function dbo.getOrderType_SO(@billtype nvarchar(100)) returns nvarchar(100) as begin
  return (select top 1 ordertype from bd_billtype_b where billid = @billtype and billtype in ('S','T')) end;
-- 仓库名称
create function dbo.getwarehousename_f(@warehousecode nvarchar(100)) returns nvarchar(100) as begin
  return (select top 1 warehousename from bd_warehouseinfo where warehousecode = @warehousecode) end;
-- 提示信息 (订单接收、出库任务汇总)
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Sys_DDJS_NoLock','zh_cn','缺少订单接收的汇总控制状态sm_hzlock--12,请检查');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Sys_RKDDJS_NoLock','zh_cn','缺少入库订单接收的汇总控制状态sm_hzlock,请检查');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Sys_DDJS_QueryLockError','zh_cn','查询汇总控制状态出错,sql语句:{0} 原因:{1}');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Sys_OrderAnalysis_NoLock','zh_cn','缺少订单分析的汇总控制状态sm_hzlock,请检查');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Sys_BZTaskHZ_NoLock','zh_cn','缺少播种任务汇总的汇总控制状态sm_hzlock,请检查');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Public_OrderCodeNotEmpty','zh_cn','单号不能为空');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Public_NoData','zh_cn','没有需要汇总的数据');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Public_InvNotExist','zh_cn','商品{0}不存在');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_InvPropertyNotExist','zh_cn','商品{0}未维护物流属性');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Public_OwnerToAreaNotExist','zh_cn','货主{0}与ERP库区{1}未维护对应库区');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Public_AreaInfoNotAll','zh_cn','库区{0}信息不完整');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Public_CustFHKNotexist','zh_cn','客户{0}未维护发货口');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Public_CustPSLXNotexist','zh_cn','客户{0}未维护配送路线');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Public_OrderTypeIsCYCK','zh_cn','单据类型{0}不允许差异出库,库存不足不能汇总');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Public_OrderTypeIsDateNotExist','zh_cn','单据类型的出库日期控制未维护');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Public_NoBLArea','zh_cn','没有补零库区');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Public_NoBLStorage','zh_cn','没有补零库位');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Public_NoBZstorage','zh_cn','没有播种库位');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_BLStorageNotZero','zh_cn','补零库位不为空');

-- BOM: 父件 invcode_f, 子件 invcode_c 与用量 num

-- 每个父件最新的 BOM
create view v_Bom_MaxID_InvcodeF as
  select a.bomcode, a.invcode_f Invcode_F from bd_bom a where a.ID = (select max(ID) from bd_bom where invcode_f = a.invcode_f);

-- 入库订单接收(ERP下发原单)
create table po_order_h_receive (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  ownercode nvarchar(100),
  ordercode nvarchar(100),
  orderdate nvarchar(100),
  ordertime nvarchar(100),
  custcode nvarchar(100),
  custname nvarchar(100),
  billtype nvarchar(100),
  orderstatus nvarchar(100),
  makercode nvarchar(100),
  makername nvarchar(100),
  erp_corp nvarchar(100),
  erp_warehouseid nvarchar(100),
  erp_orderID nvarchar(100),
  printstatus nvarchar(100),
  iprintcount int,
  receiptcount decimal(18,4),
  ordertype nvarchar(100),
  fordercount decimal(18,4),
  remark nvarchar(500),
  deliverycode nvarchar(100),
  hz_date nvarchar(100),
  hz_time nvarchar(100),
  remark_receive nvarchar(500)
);

-- 入库订单接收明细
create table po_order_b_receive (
  ID int identity(1,1) primary key,
  ordercode nvarchar(100),
  invcode nvarchar(100),
  invname nvarchar(100),
  unitcode nvarchar(100),
  invspec nvarchar(100),
  inprice decimal(18,4),
  ordernum decimal(18,4),
  producenum nvarchar(100),
  producedate nvarchar(100),
  expirydate nvarchar(100),
  samplestatus nvarchar(100),
  erp_order_bid nvarchar(100),
  minproducedate nvarchar(100),
  taxprice decimal(18,4),
  taxrate decimal(18,4),
  fproductno nvarchar(100),
  producenum_in nvarchar(100),
  producenum_Pro nvarchar(100),
  producenum_supplier nvarchar(100)
);

-- 入库订单接收(SAP文件下发, filename 为文件名)
create table po_order_h_sap (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  ownercode nvarchar(100),
  ordercode nvarchar(100),
  orderdate nvarchar(100),
  ordertime nvarchar(100),
  custcode nvarchar(100),
  custname nvarchar(100),
  billtype nvarchar(100),
  orderstatus nvarchar(100),
  makercode nvarchar(100),
  makername nvarchar(100),
  erp_corp nvarchar(100),
  erp_warehouseid nvarchar(100),
  erp_orderID nvarchar(100),
  printstatus nvarchar(100),
  iprintcount int,
  receiptcount decimal(18,4),
  ordertype nvarchar(100),
  fordercount decimal(18,4),
  remark nvarchar(500),
  deliverycode nvarchar(100),
  hz_date nvarchar(100),
  hz_time nvarchar(100),
  remark_receive nvarchar(500),
  factory nvarchar(100),
  filename nvarchar(100)
);

-- 入库订单接收明细(SAP)
create table po_order_b_sap (
  ID int identity(1,1) primary key,
  ordercode nvarchar(100),
  invcode nvarchar(100),
  invname nvarchar(100),
  unitcode nvarchar(100),
  invspec nvarchar(100),
  inprice decimal(18,4),
  ordernum decimal(18,4),
  producenum nvarchar(100),
  producedate nvarchar(100),
  expirydate nvarchar(100),
  samplestatus nvarchar(100),
  erp_order_bid nvarchar(100),
  minproducedate nvarchar(100),
  taxprice decimal(18,4),
  taxrate decimal(18,4),
  fproductno nvarchar(100),
  filename nvarchar(100)
);

-- 出库订单接收(SAP文件下发)
create table so_order_h_sap (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  ordercode nvarchar(100),
  custcode nvarchar(100),
  billtype nvarchar(100),
  orderdate nvarchar(100),
  ordertime nvarchar(100),
  prearrivaldate nvarchar(100),
  receiptdate nvarchar(100),
  receipttime nvarchar(100),
  hzdate nvarchar(100),
  hztime nvarchar(100),
  isurgent nvarchar(100),
  applicantcode nvarchar(100),
  applicantname nvarchar(100),
  auditorcode nvarchar(100),
  auditorname nvarchar(100),
  makercode nvarchar(100),
  makername nvarchar(100),
  hstatus nvarchar(100),
  ostatus nvarchar(100),
  printstatus nvarchar(100),
  iprintcount int,
  ustatus nvarchar(100),
  REMARK nvarchar(500),
  ownercode nvarchar(100),
  erp_corp nvarchar(100),
  erp_warehouseid nvarchar(100),
  erp_ordercode nvarchar(100),
  erp_coopordercode nvarchar(100),
  shopid nvarchar(100),
  sendflag nvarchar(100),
  erp_orderID nvarchar(100),
  hz_token nvarchar(100),
  hz_date nvarchar(100),
  hz_time nvarchar(100),
  hz_man nvarchar(100),
  gather_waveno nvarchar(100),
  closeman nvarchar(100),
  closedate nvarchar(100),
  closetime nvarchar(100),
  shortstatus nvarchar(100),
  sflag nvarchar(100),
  mtype nvarchar(100),
  hdcode nvarchar(100),
  outtype nvarchar(100),
  platcode nvarchar(100),
  ispay nvarchar(100),
  isgetself nvarchar(100),
  isFromDS nvarchar(100),
  fqtime nvarchar(100),
  sendname nvarchar(100),
  pmt_order nvarchar(100),
  fqman nvarchar(100),
  audittime nvarchar(100),
  fqcode nvarchar(100),
  fqdate nvarchar(100),
  deliverycode nvarchar(100),
  deptno nvarchar(100),
  type nvarchar(100),
  Ownercode_in nvarchar(100),
  erp_warehouseid_in nvarchar(100),
  supplierCode nvarchar(100),
  custname nvarchar(100),
  remark_receive nvarchar(500),
  BusinessType nvarchar(100),
  province nvarchar(100),
  city nvarchar(100),
  area nvarchar(100),
  street nvarchar(100),
  address nvarchar(500),
  receiver nvarchar(100),
  phone nvarchar(100),
  FBillTypeID nvarchar(100),
  sendflag_cancel nvarchar(100),
  sendtime_cancel nvarchar(100),
  money decimal(18,4),
  sendflag_in nvarchar(100),
  FTransferBizType nvarchar(100),
  senddate nvarchar(100),
  sendtime nvarchar(100),
  sender nvarchar(100),
  senderphone nvarchar(100),
  auditman nvarchar(100),
  auditdate nvarchar(100),
  auditman_fan nvarchar(100),
  auditdate_fan nvarchar(100),
  audittime_fan nvarchar(100),
  printtype nvarchar(100),
  carcode nvarchar(100),
  driver nvarchar(100),
  drivertel nvarchar(100),
  hzstatus nvarchar(100),
  y_erp_corp nvarchar(100),
  ydDate nvarchar(100),
  ydTime nvarchar(100),
  ydMan nvarchar(100),
  groupcode nvarchar(100),
  y_billtype nvarchar(100),
  y_ordercode nvarchar(100),
  custname_new nvarchar(100),
  city_new nvarchar(100),
  Express nvarchar(100),
  E_PalletForm nvarchar(100),
  filename nvarchar(100)
);

-- 出库订单接收明细(SAP)
create table so_order_b_sap (
  ID int identity(1,1) primary key,
  ordercode nvarchar(100),
  invcode nvarchar(100),
  invname nvarchar(100),
  unitcode nvarchar(100),
  rprice decimal(18,4),
  ordernum decimal(18,4),
  nmoney decimal(18,4),
  producenum nvarchar(100),
  storagecode nvarchar(100),
  erp_orderbid nvarchar(100),
  erp_corp nvarchar(100),
  erp_warehouseid nvarchar(100),
  hdcodeb_ID int,
  p_shop_id nvarchar(100),
  p_product_id nvarchar(100),
  clflag nvarchar(100),
  ini_ID nvarchar(100),
  bproducedate nvarchar(100),
  eproducedate nvarchar(100),
  subordercode nvarchar(100),
  pmt_order nvarchar(100),
  cost_freight decimal(18,4),
  nprice decimal(18,4),
  taxrate decimal(18,4),
  taxprice decimal(18,4),
  yunitcode nvarchar(100),
  yordernum decimal(18,4),
  expirydate nvarchar(100),
  invspec nvarchar(100),
  barcode nvarchar(100),
  erp_warehousename_in nvarchar(100),
  erp_warehouseid_in nvarchar(100),
  erp_corp_in nvarchar(100),
  bomcode_so nvarchar(100),
  F_invcode nvarchar(100),
  pushnum decimal(18,4),
  y_erp_corp nvarchar(100),
  y_erp_warehouseid nvarchar(100),
  y_producedate nvarchar(100),
  y_expirydate nvarchar(100),
  producedate nvarchar(100),
  orderbid_pre nvarchar(100),
  producenum_pre nvarchar(100),
  outnum decimal(18,4),
  shortnum decimal(18,4),
  fhnum decimal(18,4),
  producenum_in nvarchar(100),
  producenum_Pro nvarchar(100),
  producenum_supplier nvarchar(100),
  FIsFree nvarchar(100),
  IsReceipt nvarchar(100),
  filename nvarchar(100)
);

-- 出库订单(SAP 预处理)
create table so_order_h_pre (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  ordercode nvarchar(100),
  custcode nvarchar(100),
  billtype nvarchar(100),
  orderdate nvarchar(100),
  ordertime nvarchar(100),
  prearrivaldate nvarchar(100),
  receiptdate nvarchar(100),
  receipttime nvarchar(100),
  hzdate nvarchar(100),
  hztime nvarchar(100),
  isurgent nvarchar(100),
  applicantcode nvarchar(100),
  applicantname nvarchar(100),
  auditorcode nvarchar(100),
  auditorname nvarchar(100),
  makercode nvarchar(100),
  makername nvarchar(100),
  hstatus nvarchar(100),
  ostatus nvarchar(100),
  printstatus nvarchar(100),
  iprintcount int,
  ustatus nvarchar(100),
  REMARK nvarchar(500),
  ownercode nvarchar(100),
  erp_corp nvarchar(100),
  erp_warehouseid nvarchar(100),
  erp_ordercode nvarchar(100),
  erp_coopordercode nvarchar(100),
  shopid nvarchar(100),
  erp_orderID nvarchar(100),
  shortstatus nvarchar(100),
  mtype nvarchar(100),
  ispay nvarchar(100),
  isgetself nvarchar(100),
  isFromDS nvarchar(100),
  outtype nvarchar(100),
  platcode nvarchar(100),
  pmt_order nvarchar(100),
  deliverycode nvarchar(100),
  driver nvarchar(100),
  carcode nvarchar(100),
  drivertel nvarchar(100),
  custname_new nvarchar(100),
  city_new nvarchar(100),
  y_ordercode nvarchar(100),
  filename nvarchar(100),
  address nvarchar(500),
  receiver nvarchar(100),
  phone nvarchar(100)
);

-- 出库订单明细(SAP 预处理)
create table so_order_b_pre (
  ID int identity(1,1) primary key,
  ordercode nvarchar(100),
  invcode nvarchar(100),
  invname nvarchar(100),
  unitcode nvarchar(100),
  rprice decimal(18,4),
  ordernum decimal(18,4),
  nmoney decimal(18,4),
  storagecode nvarchar(100),
  erp_orderbid nvarchar(100),
  erp_corp nvarchar(100),
  erp_warehouseid nvarchar(100),
  outnum decimal(18,4),
  shortnum decimal(18,4),
  fhnum decimal(18,4),
  hdcodeb_ID int,
  p_shop_id nvarchar(100),
  p_product_id nvarchar(100),
  clflag nvarchar(100),
  ini_ID nvarchar(100),
  bproducedate nvarchar(100),
  eproducedate nvarchar(100),
  BomCode_So nvarchar(100),
  F_invcode nvarchar(100),
  producenum nvarchar(100),
  producedate nvarchar(100),
  expirydate nvarchar(100)
);

-- 货主转移单
-- 货主转移单明细
-- 接单时间阈值
create table sm_ordertime (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  ordertime nvarchar(100),
  num int
);

-- 服务器日期('date')或时间('time')

-- 商品的对应编码、计量单位
create function dbo.GetInvcodeDy_New(@invcode nvarchar(100)) returns nvarchar(100) as begin
  return (@invcode) end;
create function dbo.GetUnitCode(@invcode nvarchar(100)) returns nvarchar(100) as begin
  return (select top 1 unitcode from bd_inventoryinfo where invcode = @invcode) end;
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Public_JDQZNoExist','zh_cn','仓库未维护接单时间阈值');

-- 库位

-- 库位的库位类型
create function dbo.getStorageTypeByStorageCode(@storagecode nvarchar(100)) returns nvarchar(100) as begin
  return (select top 1 storagetype from bd_storageinfo where storagecode = @storagecode) end;
-- 订单是否允许差异出库(单据类型的 isfhcy)
create function dbo.GetIsFHCY(@ordercode nvarchar(100)) returns nvarchar(10) as begin
  return (select top 1 isnull(b.isfhcy,'N') from so_order_h a, bd_billtype_b b where a.ordercode = @ordercode and b.billid = a.billtype and b.billtype in ('S','T')) end;
-- 操作员

-- 操作员姓名

-- 再次发货的新单号: 原单号-序号
create function dbo.getSO_PushOrderCode(@o_ordercode nvarchar(100)) returns nvarchar(100) as begin
  return (@o_ordercode + '-' + cast((select count(*) from so_order_h where o_ordercode = @o_ordercode) as nvarchar(10))) end;

-- == 出库: 订单分析、任务汇总 ==
-- 合单明细
-- 合单单号流水
create table so_orderpool_ordercode (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  ordercode nvarchar(100),
  orderdate nvarchar(100)
);

-- 播种合单
create table so_orderpoolbz_h (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  hdcode nvarchar(100),
  cdate nvarchar(100),
  ctime nvarchar(100),
  ustatus nvarchar(100),
  outtype nvarchar(100),
  mtype nvarchar(100),
  gather_waveno nvarchar(100),
  hz_date nvarchar(100),
  hz_time nvarchar(100),
  bhstatus nvarchar(100),
  sjflag nvarchar(100)
);

-- 播种合单明细
create table so_orderpoolbz_b (
  ID int identity(1,1) primary key,
  hdcode nvarchar(100),
  invcode nvarchar(100),
  ordernum decimal(18,4),
  picknum decimal(18,4),
  clflag nvarchar(100),
  erp_corp nvarchar(100),
  erp_warehouseid nvarchar(100),
  sjflag nvarchar(100),
  shortnum decimal(18,4)
);

-- 播种合单单号流水
create table so_orderpoolbz_ordercode (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  ordercode nvarchar(100),
  orderdate nvarchar(100)
);

-- 波次号流水
create table so_gather_waveno (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  wavecode nvarchar(100),
  dodate nvarchar(100)
);

-- 客户组(配送线路)
create table bd_group (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  groupcode nvarchar(100),
  platcode nvarchar(100)
);

-- 客户组的客户
create table bd_grouptocust (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  groupcode nvarchar(100),
  custcode nvarchar(100)
);

-- 库存
-- 拣货任务(摘果)
-- 拣货缺货
-- 待补货商品
create table wh_replenish_incode (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  ownercode nvarchar(100),
  invcode nvarchar(100),
  storagecode nvarchar(100),
  leftnum decimal(18,4),
  rate decimal(18,4),
  status nvarchar(100),
  ctrtype nvarchar(100),
  bproducedate nvarchar(100),
  eproducedate nvarchar(100),
  producenum nvarchar(100),
  producenum_in nvarchar(100),
  producenum_Pro nvarchar(100),
  producenum_supplier nvarchar(100),
  erp_warehouseid nvarchar(100),
  hztime datetime,
  areacode nvarchar(100)
);

-- 预订库存: flag 'Y' 有效, 至 enddate
create table bd_bookstock (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  custcode nvarchar(100),
  invcode nvarchar(100),
  num decimal(18,4),
  flag nvarchar(10),
  enddate datetime,
  ownercode nvarchar(100)
);

-- 库区

-- 移库任务

-- 收货

-- 待上架

-- 单号中最后一个分隔符之后的序号(没有分隔符为 0)
create function dbo.GetLastOrderCnt(@sep nvarchar(10), @code nvarchar(100)) returns int as begin
  return (case when charindex(@sep, @code) = 0 then 0 else cast(right(@code, charindex(@sep, reverse(@code)) - 1) as int) end) end;
-- 商品码盘规则: 每层箱数 Ti, 层数 Hi
create table bd_inventoryinfo_zp (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  invcode nvarchar(100),
  Ti decimal(18,4),
  Hi decimal(18,4)
);
-- 商品一托的数量(码盘 Ti*Hi, 未维护为 0)
create function dbo.getzpnum(@invcode nvarchar(100)) returns decimal(18,4) as begin
  return (isnull((select top 1 Ti * Hi from bd_inventoryinfo_zp where invcode = @invcode), 0)) end;
-- 物流分类: 按品类、按商品

-- 货主名称、ERP库区名称、库区简称
create function dbo.getownername(@ownercode nvarchar(100)) returns nvarchar(100) as begin
  return (select top 1 ownername from bd_ownerinfo where ownercode = @ownercode) end;
create function dbo.geterpstorename(@erp_warehouseid nvarchar(100)) returns nvarchar(100) as begin
  return (select top 1 erp_warehousename from bd_erpstoreinfo where erp_warehouseid = @erp_warehouseid) end;

-- 启用的语言
-- 定时任务汇总: TempletID 模板, ButtonFunc 执行的方法, ButtonParm 参数(storeNo: 仓库, owner: 各货主, 其余原样)
create table Sys_HzConfig (
  ID int identity(1,1) primary key,
  TempletID nvarchar(100),
  ButtonFunc nvarchar(100),
  ButtonParm nvarchar(500),
  ButtonText nvarchar(100),
  isshow nvarchar(10)
);
-- 定时任务汇总日志
create table wh_TimmingSummary_Log (
  ID int identity(1,1) primary key,
  TempletID nvarchar(100),
  ButtonText nvarchar(100),
  LanguageID nvarchar(20),
  ErrorNo nvarchar(10),
  ErrorMsg nvarchar(max),
  ErrDate nvarchar(10),
  ErrTime nvarchar(12),
  OwnerCode nvarchar(100),
  WarehouseCode nvarchar(100),
  LogTitle nvarchar(100)
);
-- 汇总按钮的文字
create function dbo.GetSummaryButtonText_Language(@language nvarchar(20), @templetid nvarchar(100)) returns nvarchar(100) as begin
  return (select top 1 ButtonText from Sys_HzConfig where TempletID = @templetid) end;
-- 出库订单预处理明细(按商品汇总)
create table so_order_preprocess (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  ownercode nvarchar(100),
  ordercode nvarchar(100),
  hzdate nvarchar(100),
  hztime nvarchar(100),
  prearrivaldate nvarchar(100),
  custcode nvarchar(100),
  invcode nvarchar(100),
  invname nvarchar(100),
  unitcode nvarchar(100),
  ordernum decimal(18,4),
  realnum decimal(18,4),
  storagecode nvarchar(100),
  producenum nvarchar(100),
  billtype nvarchar(100),
  hstatus nvarchar(100),
  detailstatus nvarchar(100),
  outorderstatus nvarchar(100),
  remark nvarchar(500),
  orderbid nvarchar(100),
  erp_corp nvarchar(100),
  erp_warehouseid nvarchar(100),
  isurgent nvarchar(100),
  shopid nvarchar(100),
  rprice decimal(18,4),
  nmoney decimal(18,4),
  erp_orderbid nvarchar(100),
  gather_waveno nvarchar(100),
  pickcode nvarchar(100)
);

-- 待补货商品(临时)
create table wh_replenish_incodetmp (
  ID int identity(1,1) primary key,
  invcode nvarchar(100)
);

-- 播种拣货任务
-- 播种任务的订单明细
-- 播种拣货缺货
create table wh_pickbz_short (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  ownercode nvarchar(100),
  pickcode nvarchar(100),
  hdcodeb_id int,
  invcode nvarchar(100),
  unitcode nvarchar(100),
  ordernum decimal(18,4),
  shortnum decimal(18,4),
  erp_warehouseid nvarchar(100),
  clflag nvarchar(100),
  mtype nvarchar(100),
  outtype nvarchar(100),
  hzdate nvarchar(100),
  hztime nvarchar(100),
  invname nvarchar(100),
  hzstatus nvarchar(100)
);

-- 拣货单
create table wh_pick_h (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  pickcode nvarchar(100),
  taskstatus nvarchar(100),
  gather_waveno nvarchar(100)
);
-- == 盘点 (stock-check tasks and settlement, RF counting) ==
create table QC_order_h (
  ID int identity(1,1) primary key,
  StockID int,
  status nvarchar(2),
  warehousecode nvarchar(20),
  ordercode nvarchar(50),
  orderdate varchar(10),
  ordertime varchar(10),
  makercode nvarchar(50),
  billtype nvarchar(1),
  erp_corp nvarchar(20),
  erp_warehouseid nvarchar(20),
  storagecode nvarchar(30),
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
  dockstatus_red nvarchar(2),
  DsSendflag nvarchar(1)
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
  status nvarchar(2),
  checktype nvarchar(10),
  deptcode nvarchar(50),
  toolcode nvarchar(20),
  bomcode nvarchar(50),
  invcode_f nvarchar(50)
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

create table v_stock_invsum (
  warehousecode nvarchar(20),
  ownercode nvarchar(50),
  erp_warehouseid nvarchar(50),
  invcode nvarchar(50),
  Num decimal(18,4)
);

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
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Sys_CheckTask_NoLock','zh_cn','未找到盘点任务汇总锁');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_CheckTaskIsDone','zh_cn','盘点任务已完成,不能取消');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_CheckTaskStatus3','zh_cn','盘点任务已完成,不能重盘');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_CheckTask_Re_ImNo','zh_cn','即时盘点任务不能重盘');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_CheckTask_Re_TaskIsNotExists','zh_cn','盘点任务不存在');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_CheckTaskStatusNot2','zh_cn','盘点任务未全部盘完,不能重盘');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDNoStock','zh_cn','盘点单未完成,不能生成盘点对账单');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDNoDetail','zh_cn','盘点单没有已盘点的明细');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDTaskIsDone','zh_cn','盘点任务未全部完成或已汇总');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_YStockNumLessThanZero','zh_cn','库位{0}商品{1}(生产日期{2},有效期{3},批号{4})调整后库存小于0');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_YOwnerDifferentNOwner','zh_cn','库位货主{0}与盘点货主{1}不一致');

-- == 补货 / 计费 / 绩效 ==
-- 汇总控制锁 (HzTemplet.SetLock/GetLock): 每仓库每个 lockcode 一行, status Y 正在汇总 / N 空闲
-- 仓库策略 (ownercode 空为仓库默认)
-- 商品物流属性 (每仓库)
-- 库位: replenishstatus 1 存储位 / 2 拣货(补货)位
-- ERP 仓库(货主)对应的库区
-- 补货需求: status 0 待生成 / P 生成中 / 1 已生成
-- 移库/补货任务: status 3 完成 / X 取消

-- 上架: status 0 未完成; receipttype 0 下架通知 / 1 上架
create table wh_instock_detail (
  id int,
  operatorcode nvarchar(50),
  storagecode nvarchar(100),
  invcode nvarchar(100),
  num decimal(18,4),
  dodate nvarchar(100),
  dotime nvarchar(100)
);

-- 整件包装数, 未维护按 1
-- 'date' yyyy-mm-dd, 'time' hh:mi:ss, 'datetime' yyyy-mm-dd hh:mi:ss
-- 库位的 库位类型|货主 (盘点刷新; 调用方按 '|' 拆开)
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

-- 绩效 (hz_jixiao): 各作业表及其 _backup, 按操作员汇总到 sm_performance




create table wh_rechecktask_backup (
  id int,
  fhman nvarchar(50),
  fhdate varchar(10)
);

-- 计费重量/体积 (每件)
create function dbo.GetWeight_chargetype(@invcode nvarchar(50)) returns decimal(18,4) as
begin return (select top 1 isnull(weight, 0) from bd_inventoryinfo where invcode = @invcode) end;
create function dbo.GetVolume_chargetype(@invcode nvarchar(50)) returns decimal(18,4) as
begin return (select top 1 isnull(volume, 0) from bd_inventoryinfo where invcode = @invcode) end;
create table sm_performance_tmp (
  warehousecode nvarchar(20),
  yr int,
  mth int,
  pno nvarchar(50),
  d_sample float,
  d_receipt float,
  d_instock float,
  d_backreceipt float,
  d_backinstock float,
  d_packpick float,
  d_bulkpick float,
  d_packfh float,
  d_bulkfh float,
  d_shortpick float,
  d_bz float,
  d_secpick float,
  d_packcheck float,
  d_bulkcheck float,
  d_movestockdown float,
  d_movestockup float,
  d_packpickweight float,
  d_packpickvolume float,
  d_secpickweight float,
  d_movestockdownweight float,
  d_movestockdownvolume float,
  d_movestockupweight float,
  d_movestockupvolume float
);
create table sm_performance (
  id int identity(1,1) primary key,
  warehousecode nvarchar(20),
  yr int,
  mth int,
  pno nvarchar(50),
  d_sample float,
  d_receipt float,
  d_instock float,
  d_backreceipt float,
  d_backinstock float,
  d_packpick float,
  d_bulkpick float,
  d_packfh float,
  d_bulkfh float,
  d_shortpick float,
  d_bz float,
  d_secpick float,
  d_packcheck float,
  d_bulkcheck float,
  d_movestockdown float,
  d_movestockup float,
  d_packpickweight float,
  d_packpickvolume float,
  d_secpickweight float,
  d_movestockdownweight float,
  d_movestockdownvolume float,
  d_movestockupweight float,
  d_movestockupvolume float,
  hzdate varchar(10),
  hztime varchar(10),
  doman nvarchar(50)
);
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Sys_WorkHZ_NoLock','zh_cn','缺少汇总控制状态sm_hzlock,请检查');

-- == 备份 / 表复制 / 质检 ==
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
  ContainerCnt nvarchar(50),
  ripeness nvarchar(20),
  hzdate varchar(20)
);

-- 库存变动流水 (PrivateFunc.GetStockChangeSQL)
-- 数据字典: defaultid 下 DefaultValue 的描述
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
-- 货主调整单 (GetCopyStr 'D')
-- 质检: billtype 0 等级检验(待检申请) / 1 成品检验; status 0 待检 / 1 完成
create table QC_order_b (
  id int identity(1,1) primary key,
  ordercode nvarchar(50),
  producenum nvarchar(50),
  Y_invcode nvarchar(50),
  A_invcode nvarchar(50),
  N_invcode nvarchar(50),
  num decimal(18,4),
  containertype nvarchar(20),
  ContainerCnt nvarchar(50),
  erp_corp nvarchar(20),
  erp_warehouseid nvarchar(20),
  StockID int
);
-- 上传的图片: 访问地址 (PDAUpLoadUrl + img_o/ 或 img_m/) 与服务器上的文件
create table sys_UpLoadFile (
  id int identity(1,1),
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
  UpWaveNo nvarchar(10),
  producenum nvarchar(100),
  receiptid decimal(18,4),
  invcode nvarchar(100),
  FileName_New nvarchar(200)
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
  ContainerCnt nvarchar(50),
  doman nvarchar(50),
  dodate varchar(10),
  dotime varchar(10),
  createman nvarchar(50),
  createdate varchar(10),
  createtime varchar(10),
  N_ContainerType nvarchar(20),
  N_ContainerCnt nvarchar(50),
  remark nvarchar(500)
);
-- 等级分组: 同组商品为同一货品的不同等级
create table bd_inventorygroup_dy (
  groupcode nvarchar(20),
  invcode nvarchar(50)
);

create function dbo.FormatStorageCode_Full(@storagecode nvarchar(30)) returns nvarchar(30) as
begin return (@storagecode) end;
create function dbo.getMainUnit(@invcode nvarchar(50), @warehousecode nvarchar(20)) returns nvarchar(20) as
begin return (select top 1 unitcode from bd_inventoryinfo where invcode = @invcode) end;

-- == 收货、入库单、上架、箱码扫描 ==
-- 入库订单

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
alter table wh_receipt add default '' for palletcode;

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

-- 收货差异原因
create table bd_receivingdifference (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100),
  remark nvarchar(500)
);
-- 托盘

-- 商品

-- 待上架与库存

alter table WH_INSTOCK add default '' for palletcode;

alter table wh_stock add default '' for palletcode;
-- 库区

-- 分步式收货(@filetype Y)与快速收货能否同用: @istodo 1 通用; 否则单号已有快速收货记录(直接写成状态1)时为 N
create function dbo.CheckReceiptType(@mergecode nvarchar(100), @filetype nvarchar(10), @istodo nvarchar(10)) returns nvarchar(1) as begin return (case when @istodo = '1' or not exists (select 1 from wh_receipt where mergecode = @mergecode and status = '1' and isnull(confirmman, '') = '') then 'Y' else 'N' end) end;
-- 移库补货任务 (上架校检读)
alter table WH_TASK_MOVEGOODS add default '' for tpalletcode;
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_RealNumBiggerThanOrderNum','zh_cn','实收数量大于订单数量,请检查');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_OrderIsNotExistInv','zh_cn','订单中不存在该商品,请检查');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_StorageERPNotSameToOrder','zh_cn','库位所属ERP仓库与订单不一致,请检查');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_MergeCodeNotExists','zh_cn','合单号:{0}在系统中找不到,请检查');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_SubmitSuccess','zh_cn','提交成功');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Public_UnqualifiedReasonNotExist','zh_cn','仓库{0}未维护不合格原因,请检查');

-- 单据类型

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
alter table wh_pick add default '' for tpalletcode;
alter table WH_RECHECKTASK add default '' for palletcode;
alter table wh_pickbz_h add default '' for tpalletcode;
alter table wh_pickbz_b add default '' for palletcode;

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

-- 组装拆卸入库: 单据类型的 iszzcx
create function dbo.getIsZZCX(@ordertype nvarchar(100), @billtype nvarchar(100)) returns nvarchar(1) as begin return (select isnull(max(iszzcx), 'N') from bd_billtype_b where billtype = @ordertype and billid = @billtype) end;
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
-- 出库订单 (复核读写)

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
create function dbo.getCustIssample(@custcode nvarchar(100), @warehousecode nvarchar(100)) returns nvarchar(10) as begin return (select isnull(max(issample), '0') from bd_customer_property where custcode = @custcode and warehousecode = @warehousecode) end;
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

-- 唯一码的生产日期
create function dbo.getSNproducedate(@sn nvarchar(100)) returns nvarchar(100) as begin return (select max(producedate) from wh_pool_UniqueCode where uniquecode = @sn) end;
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_MergeCodeNotEmpty','zh_cn','合单号不能为空');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_InvCodeNotEmpty','zh_cn','商品编码不能为空');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDA_ScannerNotEmpty','zh_cn','扫描人不能为空');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDA_PalletCodeNotEmpty','zh_cn','托盘号不能为空');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDA_UniqueCodeScanError','zh_cn','唯一码扫描错误,请检查');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDA_ScanInv','zh_cn','请扫描商品唯一码');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDA_ScanInvNotRight','zh_cn','扫描的商品与当前商品不符');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDA_UniqueCodeNotInBox','zh_cn','该唯一码未装箱');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDA_UniqueStatusIsNotInStock','zh_cn','唯一码状态为【{0}】,不能收货');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDA_UniqueCodeIsInStock','zh_cn','该唯一码已入库');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDA_ScanRepeated','zh_cn','重复扫描');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDA_UinqueCodeIsUsed','zh_cn','该唯一码已被使用');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDA_UniqueCodeisScanToOtherPeople','zh_cn','该唯一码已被其他人扫描');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDA_UinqueCodeToInvCodeNotBaseInfo','zh_cn','唯一码对应的商品{0}没有主档信息');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDA_UinqueCodeToInvPropertyNotBaseInfo','zh_cn','唯一码对应的商品{0}没有物流属性');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDA_UinqueCodeToBarcodeNotBaseInfo','zh_cn','唯一码对应的商品{0}没有条码信息');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDA_BoxNoIsMulProduceDate','zh_cn','箱码{0}中的商品生产日期不一致');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDA_BoxNoNoInv','zh_cn','箱码{0}中没有商品');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDA_BoxNoNoExist','zh_cn','箱码不存在{0}');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDA_BoxNoNotAgreementToInv','zh_cn','箱码{0}中的数量{1}与商品包装{2}不符');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDA_InvIsNotExist','zh_cn','商品不存在{0}');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDA_GetUniqueCodeProduceDate','zh_cn','获取唯一码{0}的生产日期失败');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDA_GetUniqueCodeExprity','zh_cn','获取唯一码{0}的失效日期失败');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDA_ScanNumLessThan0','zh_cn','扫描数量必须大于0');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDA_ProduceDateNotLess','zh_cn','生产日期不能早于{0}');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDA_UniqueRuleNotEmpty','zh_cn','未维护唯一码解析规则');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDA_UniqueLengthEx','zh_cn','唯一码长度不符合解析规则');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDA_UniqueNotExist','zh_cn','唯一码{0}不存在');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDA_BoxNoIsUsed','zh_cn','该箱号已被使用');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDA_OtherPeopleScan','zh_cn','该唯一码正被其他人扫描');

insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values('Business_PDA_UniqueCodeInOtherBox','zh_cn','该唯一码已装入其他包装箱');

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
-- 商品的主计量单位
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
create function dbo.Getqualityday(@invcode nvarchar(100)) returns decimal(18,4) as begin return (select max(qualitydaynum) from bd_inventoryinfo where invcode = @invcode) end;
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
create function dbo.getstoragearea(@storagecode nvarchar(100)) returns nvarchar(100) as begin return (select max(areacode) from bd_storageinfo where storagecode = @storagecode) end;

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
create function dbo.getInvGroup(@invcode nvarchar(100)) returns nvarchar(100) as begin return (select max(inventorygroup) from bd_inventoryinfo where invcode = @invcode) end;

-- == 标签补打、PDA 下拉列表 ==
-- 成品类别 (GetCategory_CP): 类别编码与名称
create table bd_category_CP (
  categorycode nvarchar(50),
  categoryname nvarchar(100)
);
create function dbo.getcategoryname(@categorycode nvarchar(50)) returns nvarchar(100) as begin return (select top 1 categoryname from bd_category_CP where categorycode = @categorycode) end;
-- ERP入库业务类型 (GetErpReceiptType_2096)
create table bd_ReceiptType_ERP (
  TypeCode nvarchar(50),
  TypeName nvarchar(100)
);
-- 原料来源 (GetErpYLLY_2096)
create table bd_YLLY (
  Code nvarchar(50),
  Name nvarchar(100)
);
-- 原料标准 (GetErpYLBZ_2096)
create table bd_YLBZ (
  Code nvarchar(50),
  Name nvarchar(100)
);
-- 商品包装 (GetInvPack): 主单位(数量1, 主包装 Y) 与整件(件, 数量为商品的包装数, 包装数大于1时); 包装按商品维护, 不分仓库
create function dbo.getInvPackList(@invcode nvarchar(50), @warehousecode nvarchar(50)) returns @t table (unitname nvarchar(50), num float, IsMain nvarchar(1)) as
begin
  insert into @t select dbo.getunitname(unitcode), 1, 'Y' from bd_inventoryinfo where invcode = @invcode
  union all select '件', cast(package as float), 'N' from bd_inventoryinfo where invcode = @invcode and package > 1
  return
end;
-- 商品包装, 不分仓库 (GetInvPack_NoStore)
create function dbo.getInvPackList_NoStore(@invcode nvarchar(50)) returns @t table (unitname nvarchar(50), num float, IsMain nvarchar(1)) as
begin
  insert into @t select unitname, num, IsMain from dbo.getInvPackList(@invcode, '')
  return
end;
-- 扫描模式 (GetScanType)
create table bd_ScanType (
  TypeCode nvarchar(10),
  TypeName nvarchar(50),
  remark nvarchar(200)
);
-- 各业务可用的扫描模式: operation 0 收货 1 发货 2 客订退货 3 盘点 (0~4); IsDefault Y 为默认
create table bd_ScanType_Config (
  operation nvarchar(10),
  ScanType nvarchar(10),
  IsDefault nvarchar(1)
);
-- 成熟度 (Get_ripeness_KeyValue)
create table bd_ripeness (
  ripenesscode nvarchar(50),
  ripenessname nvarchar(100)
);
-- 原料标签的打印指令(CPCL) (GetPrintString_YL)
create function dbo.GetCPCL_YL(@warehousecode nvarchar(50), @ordercode nvarchar(50), @invcode nvarchar(50), @invname nvarchar(200), @custname nvarchar(200), @producenum nvarchar(50), @invspec nvarchar(200), @unitname nvarchar(50), @num nvarchar(50), @number nvarchar(50), @id nvarchar(50), @userID nvarchar(50)) returns nvarchar(max) as begin return ('! 0 200 200 400 1
TEXT 55 0 20 20 品名:' + @invname + '
TEXT 55 0 20 50 编码:' + @invcode + '
TEXT 55 0 20 80 规格:' + @invspec + '
TEXT 55 0 20 110 供应商:' + @custname + '
TEXT 55 0 20 140 单号:' + @ordercode + '
TEXT 55 0 20 170 数量:' + @num + @unitname + ' 件数:' + @number + '
TEXT 55 0 20 200 批次:' + @producenum + '
BARCODE 128 1 1 60 20 240 ' + @producenum + '
PRINT
') end;
-- 成品(包装生产)标签的打印指令(CPCL) (GetPrintString_CP)
create function dbo.GetCPCL_CP(@warehousecode nvarchar(50), @invcode nvarchar(50), @invname nvarchar(200), @custname nvarchar(200), @producenum nvarchar(50), @invspec nvarchar(200), @unitname nvarchar(50), @num nvarchar(50), @userID nvarchar(50)) returns nvarchar(max) as begin return ('! 0 200 200 340 1
TEXT 55 0 20 20 品名:' + @invname + '
TEXT 55 0 20 50 编码:' + @invcode + '
TEXT 55 0 20 80 规格:' + @invspec + '
TEXT 55 0 20 110 客户:' + @custname + '
TEXT 55 0 20 140 数量:' + @num + @unitname + '
TEXT 55 0 20 170 批次:' + @producenum + '
BARCODE 128 1 1 60 20 210 ' + @producenum + '
PRINT
') end;
-- == 移库与组套/按库存盘点 ==
-- 周转工具名称 (wh_stock.containertype 存工具编码; 同 gettransfertool)
create function dbo.getTransferToolName(@toolcode nvarchar(50)) returns nvarchar(100) as
begin return (dbo.gettransfertool(@toolcode)) end;
-- 商品(按仓库)的保质期天数、效期管控(ctrdate)与三种批号管控标志 (GetCheckVouchInvcodeInfo, GetVouchDetail_Bom)
create function dbo.GetQualityDayNum(@warehousecode nvarchar(50), @invcode nvarchar(50)) returns int as
begin return (select top 1 qualitydaynum from bd_inventory_property where warehousecode = @warehousecode and invcode = @invcode) end;
create function dbo.GetInvCtrDate(@warehousecode nvarchar(50), @invcode nvarchar(50)) returns nvarchar(10) as
begin return (isnull((select top 1 ctrdate from bd_inventory_property where warehousecode = @warehousecode and invcode = @invcode), 'N')) end;
create function dbo.GetIsproducenum_in_property(@warehousecode nvarchar(50), @invcode nvarchar(50)) returns nvarchar(1) as
begin return (isnull((select top 1 IsProducenum_In from bd_inventory_property where warehousecode = @warehousecode and invcode = @invcode), 'N')) end;
create function dbo.GetIsproducenum_Pro_property(@warehousecode nvarchar(50), @invcode nvarchar(50)) returns nvarchar(1) as
begin return (isnull((select top 1 Isproducenum_Pro from bd_inventory_property where warehousecode = @warehousecode and invcode = @invcode), 'N')) end;
create function dbo.GetIsproducenum_supplier_property(@warehousecode nvarchar(50), @invcode nvarchar(50)) returns nvarchar(1) as
begin return (isnull((select top 1 Isproducenum_supplier from bd_inventory_property where warehousecode = @warehousecode and invcode = @invcode), 'N')) end;
-- 开放盘点卡片显示的日期/批号: 商品管控该项('Y')时原值, 否则空 (日期随 ctrstatus, 批号随 ctrdate, 其余随各自标志; 见 GetVouchDetail_Open 的列序)
create function dbo.getIsDate(@warehousecode nvarchar(50), @invcode nvarchar(50), @date nvarchar(10)) returns nvarchar(10) as
begin return (case when dbo.GetInvCtrstatus(@warehousecode, @invcode) = 'Y' then @date else '' end) end;
create function dbo.getIsProducenum(@warehousecode nvarchar(50), @invcode nvarchar(50), @producenum nvarchar(50)) returns nvarchar(50) as
begin return (case when dbo.GetInvCtrDate(@warehousecode, @invcode) = 'Y' then @producenum else '' end) end;
create function dbo.getIsProducenum_in(@warehousecode nvarchar(50), @invcode nvarchar(50), @producenum nvarchar(50)) returns nvarchar(50) as
begin return (case when dbo.GetIsproducenum_in_property(@warehousecode, @invcode) = 'Y' then @producenum else '' end) end;
create function dbo.getIsProducenum_Pro(@warehousecode nvarchar(50), @invcode nvarchar(50), @producenum nvarchar(50)) returns nvarchar(50) as
begin return (case when dbo.GetIsproducenum_Pro_property(@warehousecode, @invcode) = 'Y' then @producenum else '' end) end;
create function dbo.getIsProducenum_supplier(@warehousecode nvarchar(50), @invcode nvarchar(50), @producenum nvarchar(50)) returns nvarchar(50) as
begin return (case when dbo.GetIsproducenum_supplier_property(@warehousecode, @invcode) = 'Y' then @producenum else '' end) end;
-- 组套成品的组件编码 (GetCheckVouchInvcodeInfo: 扫码只认该套装的组件)
create function dbo.GetInvcodeChild(@invcode nvarchar(50))
returns table as return (
  select Invcode_c as invcode from v_BomInfo where Invcode_f = @invcode
);

-- == 合单退货收货 ==
-- 商品的物流分类 (GetOrderInvInfo_TH_Union)
create function dbo.Getlogiclass(@invcode nvarchar(50)) returns nvarchar(50) as begin return (select top 1 classcode from bd_logiclass_invcode where invcode = @invcode) end;
-- 商品的收货比例 (GetOrderInvInfo_TH_Union)
create function dbo.GetInvReceipt(@invcode nvarchar(50)) returns decimal(18,4) as begin return (select top 1 receiptrate from BD_INVENTORY_PROPERTY where invcode = @invcode) end;
-- 合单退货某商品尚未收货的数量: 订单未入库数 - 未汇总的收货数 (ConfirmReceiptTask_THUnion)
create function dbo.getPoOrderSchedule_invcode_TH(@warehousecode nvarchar(50), @mergecode nvarchar(50), @invcode nvarchar(50)) returns decimal(18,4) as begin return ((select isnull(sum(b.ordernum - isnull(b.storenum,0)),0) from po_order_h a, po_order_b b where a.ordercode = b.ordercode and a.warehousecode = @warehousecode and b.invcode = @invcode and a.ordercode in (select ordercode from wh_mergebill where mergecode = @mergecode)) - (select isnull(sum(num),0) from wh_receipt where warehousecode = @warehousecode and mergecode = @mergecode and invcode = @invcode and status <> '2')) end;
-- ERP仓库是否退货仓 (CheckStorageCode_TH)
create function dbo.getIsTH(@erp_corp nvarchar(50), @erp_warehouseid nvarchar(50)) returns nvarchar(1) as begin return (select isnull(max(IsTH), 'N') from bd_erpstoreinfo where erp_corp = @erp_corp and erp_warehouseid = @erp_warehouseid) end;

-- == B2C 复核、发货 ==
-- 电子面单类型 (GetFHInfo_B2C)
create table bd_epalletform (
  palletformcode nvarchar(50),
  palletformname nvarchar(100)
);
-- 快递公司 (GetFHInfo_B2C)
create table bd_express (
  expresscode nvarchar(50),
  expressname nvarchar(100)
);
-- 电子面单类型名称
create function dbo.getEPalletName(@palletform nvarchar(50)) returns nvarchar(100) as begin return (select top 1 palletformname from bd_epalletform where palletformcode = @palletform) end;
-- 快递公司名称
create function dbo.getdeliveryname(@express nvarchar(50)) returns nvarchar(100) as begin return (select top 1 expressname from bd_express where expresscode = @express) end;
-- 快递单号对应的出库订单 (CommitReCheck_B2C)
create table wh_deliveryExpress (
  warehousecode nvarchar(20),
  ordercode nvarchar(50),
  LogisticCode nvarchar(50)
);
-- B2C已复核(或拦截 X)的订单 (CommitReCheck_B2C, B2C_FHCY)
create table WH_RECHECKTASK_B2C_Order (
  id int identity(1,1),
  pickcode nvarchar(50),
  ordercode nvarchar(50),
  status nvarchar(1),
  dodate nvarchar(10),
  dotime nvarchar(10),
  doman nvarchar(50)
);

-- 播种位数量 (create_orderpool, 播种订单)
create table bd_bzwarenum (
  warehousecode nvarchar(20),
  num int
);
-- 订单配送 (backup_info 按订单归档)
create table so_order_delivery (
  ordercode nvarchar(50)
);
-- 夜间归档 (backup_info): 各 _backup 表与其在用表同列同序 (insert .. select *); union all 使 SQL Server 不带过 identity
select * into wh_pick_backup from wh_pick where 1=0 union all select * from wh_pick where 1=0;
select * into wh_pick_short_backup from wh_pick_short where 1=0 union all select * from wh_pick_short where 1=0;
select * into so_orderpool_b_backup from so_orderpool_b where 1=0 union all select * from so_orderpool_b where 1=0;
select * into so_orderpool_h_backup from so_orderpool_h where 1=0 union all select * from so_orderpool_h where 1=0;
select * into wh_pickbz_b_backup from wh_pickbz_b where 1=0 union all select * from wh_pickbz_b where 1=0;
select * into wh_pickbz_h_backup from wh_pickbz_h where 1=0 union all select * from wh_pickbz_h where 1=0;
select * into wh_pickbz_short_backup from wh_pickbz_short where 1=0 union all select * from wh_pickbz_short where 1=0;
select * into so_orderpoolbz_b_backup from so_orderpoolbz_b where 1=0 union all select * from so_orderpoolbz_b where 1=0;
select * into so_orderpoolbz_h_backup from so_orderpoolbz_h where 1=0 union all select * from so_orderpoolbz_h where 1=0;
select * into so_order_preprocess_b_backup from so_order_preprocess_b where 1=0 union all select * from so_order_preprocess_b where 1=0;
select * into so_order_delivery_backup from so_order_delivery where 1=0 union all select * from so_order_delivery where 1=0;
select * into so_order_b_backup from so_order_b where 1=0 union all select * from so_order_b where 1=0;
select * into so_order_h_backup from so_order_h where 1=0 union all select * from so_order_h where 1=0;
select * into so_final_b_backup from so_final_b where 1=0 union all select * from so_final_b where 1=0;
select * into so_final_h_backup from so_final_h where 1=0 union all select * from so_final_h where 1=0;
select * into wh_task_movegoods_backup from wh_task_movegoods where 1=0 union all select * from wh_task_movegoods where 1=0;
select * into wh_stock_checkvouch_backup from wh_stock_checkvouch where 1=0 union all select * from wh_stock_checkvouch where 1=0;
select * into wh_stock_checkdifference_backup from wh_stock_checkdifference where 1=0 union all select * from wh_stock_checkdifference where 1=0;
select * into wh_stock_checkbill_b_backup from wh_stock_checkbill_b where 1=0 union all select * from wh_stock_checkbill_b where 1=0;
select * into wh_stock_checkbill_h_backup from wh_stock_checkbill_h where 1=0 union all select * from wh_stock_checkbill_h where 1=0;
select * into wh_stock_checkdock_b_backup from wh_stock_checkdock_b where 1=0 union all select * from wh_stock_checkdock_b where 1=0;
select * into wh_stock_checkdock_h_backup from wh_stock_checkdock_h where 1=0 union all select * from wh_stock_checkdock_h where 1=0;
select * into wh_stock_checktask_backup from wh_stock_checktask where 1=0 union all select * from wh_stock_checktask where 1=0;
select * into wh_instock_backup from wh_instock where 1=0 union all select * from wh_instock where 1=0;
select * into wh_receipt_backup from wh_receipt where 1=0 union all select * from wh_receipt where 1=0;
