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
-- == HTTP gateways and warehouse dashboards (J30, J31) ==
-- 仓库 (看板 flag 0)
create table bd_warehouseinfo (
  warehousecode nvarchar(20),
  warehousename nvarchar(100)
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
  hlall int, hluse int,
  gball int, gbuse int,
  ddall int, dduse int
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
  qssku int, qsqty int,
  ybsku int, ybqty int
);
create table board_outstockrate (
  warehousecode nvarchar(20),
  warehousename nvarchar(100),
  finishcnt int,
  ordercnt int
);
create table board_inoutrate (
  warehousecode nvarchar(20),
  outfinishcnt int, outordercnt int,
  infinishcnt int, inordercnt int
);
create table board_stockreport (
  warehousecode nvarchar(20),
  todaynum int, monthnum int, lastweeknum int,
  todaysku int, monthsku int, lastweeksku int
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
  daycnt int, dayall int,
  monthcnt int, monthall int
);

-- == query templates (J32, WMSQueryTemplet.GetSysQuery) ==
-- 查询模板主表: 每个菜单(MenuID)的模板(TempletID)
create table Sys_Query (
  MenuID nvarchar(50), TempletID nvarchar(50),
  TempletName nvarchar(100), MenuName nvarchar(100), Remark nvarchar(500), DBNo nvarchar(20),
  TableName nvarchar(max), FromCondition nvarchar(max), WhereCondition nvarchar(max),
  GroupByCondition nvarchar(max), HavingCondition nvarchar(max), QueryType nvarchar(20),
  TableNameDet nvarchar(max), FromConditionDet nvarchar(max), WhereConditionDet nvarchar(max),
  GroupByConditionDet nvarchar(max), HavingConditionDet nvarchar(max),
  LinkCondition nvarchar(max), LinkConditionDet nvarchar(max), AfterAdd nvarchar(max), AfterAdd_Detail nvarchar(max),
  AddMan nvarchar(50), AddTime datetime, UpdateCheck nvarchar(max),
  IsDistinct int, IsDistinctDet int, IsBoard int, Inverval int, FontSize int,
  AllowUpdate int, AllowRowCnt int, canInsert int, canUpdate int, canDelete int, MulModify int
);
-- 主表(Sys_QueryDe)与子表(Sys_QueryDetail)的列; 操作员自己的列设置在 *_User
create table Sys_QueryDe (
  Flwid int identity(1,1) primary key, MenuID nvarchar(50), TempletID nvarchar(50), serial int,
  TableName nvarchar(100), ColName nvarchar(200), CustomCol nvarchar(max), ConditionRefer nvarchar(50),
  ColRemark nvarchar(100), QueryCol nvarchar(200), IsQueryCondition int, ColWidth int, IsNumber int,
  IsEmptyAble int, IsVisible int, IsGroupBy int, IsHaving int, DisplayOrders int, IsFuzzy int,
  CanMulSelect int, QueryType nvarchar(20), QueryTypeNo nvarchar(50), SortOrder int, SortType nvarchar(10),
  QueryReference nvarchar(max), IsNeedSum int, IsReturnCol int, ParamFlag int, SelectorID nvarchar(50),
  SelectorTempletID nvarchar(50), IsSubTotal int, WhereFlag int, CustomSum nvarchar(max), WhereOrder int
);
create table Sys_QueryDetail (
  Flwid int identity(1,1) primary key, MenuID nvarchar(50), TempletID nvarchar(50), serial int,
  TableName nvarchar(100), ColName nvarchar(200), CustomCol nvarchar(max), ConditionRefer nvarchar(50),
  ColRemark nvarchar(100), QueryCol nvarchar(200), IsQueryCondition int, ColWidth int, IsNumber int,
  IsEmptyAble int, IsVisible int, IsGroupBy int, IsHaving int, DisplayOrders int, IsFuzzy int,
  QueryType nvarchar(20), QueryTypeNo nvarchar(50), SortOrder int, SortType nvarchar(10),
  QueryReference nvarchar(max), IsNeedSum int, IsPageSum int, IsReturnCol int, IsSubTotal int,
  CustomSum nvarchar(max), RoundTo int
);
create table Sys_QueryDe_User (
  MenuID nvarchar(50), TempletID nvarchar(50), serial int, operatorCode nvarchar(50),
  ColRemark nvarchar(100), ColWidth int, SortOrder int, SortType nvarchar(10), IsVisible int, DisplayOrders int
);
create table Sys_QueryDetail_User (
  MenuID nvarchar(50), TempletID nvarchar(50), serial int, operatorCode nvarchar(50),
  ColRemark nvarchar(100), ColWidth int, SortOrder int, SortType nvarchar(10), IsVisible int, DisplayOrders int
);
-- 列标题的多语言(此处为列标题本身)
create function dbo.GetColRemark_Language(@menuid nvarchar(50), @templetid nvarchar(50), @colremark nvarchar(100), @tablename nvarchar(50), @serial int)
returns nvarchar(max) as begin return (@colremark) end;
create table Sys_QueryAdd (MenuID nvarchar(50), TempletID nvarchar(50), ColName nvarchar(200), ColRemark nvarchar(100), DisplayOrders int);
create table Sys_QueryAdd_Detail (MenuID nvarchar(50), TempletID nvarchar(50), ColName nvarchar(200), ColRemark nvarchar(100), DisplayOrders int);
-- 颜色筛选: 列值满足条件时显示为 Color
create table Sys_QueryDe_Filter (
  MenuID nvarchar(50), TempletID nvarchar(50), ColNameFilter nvarchar(200),
  Condition1 nvarchar(10), Value1 nvarchar(100), IsNumber1 nvarchar(1), LinkCondition nvarchar(10),
  Condition2 nvarchar(10), Value2 nvarchar(100), IsNumber2 nvarchar(1), Color nvarchar(50)
);
create table Sys_QueryDetail_Filter (
  MenuID nvarchar(50), TempletID nvarchar(50), ColNameFilter nvarchar(200),
  Condition1 nvarchar(10), Value1 nvarchar(100), IsNumber1 nvarchar(1), LinkCondition nvarchar(10),
  Condition2 nvarchar(10), Value2 nvarchar(100), IsNumber2 nvarchar(1), Color nvarchar(50)
);
create table Sys_QueryDe_Button (Flwid int identity(1,1) primary key, MenuID nvarchar(50), TempletID nvarchar(50), ButtonParm nvarchar(max), serial int);
create table Sys_QueryDe_DelCheck (MenuID nvarchar(50), TempletID nvarchar(50), CheckSQL nvarchar(max));
create table Sys_QueryDe_Print (
  Flwid int identity(1,1) primary key, MenuID nvarchar(50), TempletID nvarchar(50), PrintFile nvarchar(200),
  PrimaryKey nvarchar(200), IPrintCount int, AfterPrint nvarchar(max), PageHeight int, PageWidth int,
  LeftMargin int, RightMargin int, TopMargin int, BottomMargin int, PageCount int, AutoFill int, IsMultiPrint int
);
create table Sys_QueryDe_PrintInfo (MenuID nvarchar(50), TempletID nvarchar(50));
-- 语言
create table sys_language (lanauageID nvarchar(20), lanauageName nvarchar(50));