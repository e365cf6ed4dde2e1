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

-- == 出库: 订单接收、订单取消 (J03, J04) ==

-- 汇总控制锁 (SetLock/GetLock, lockcode '12' 订单接收, '14' 订单取消, ...)
create table sm_hzlock (
  ID int identity(1,1) primary key,
  lockcode nvarchar(100), lockname nvarchar(100), status nvarchar(100), warehousecode nvarchar(100)
);

-- 仓库策略 (GetSm_StrategyInfo*): strategycode 策略编号, strategytype 策略值
create table sm_strategyinfo (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), ownercode nvarchar(100), strategycode nvarchar(100), strategytype nvarchar(100)
);

-- 出库订单接收(ERP下发原单)
create table so_order_h_receive (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), ordercode nvarchar(100), custcode nvarchar(100), billtype nvarchar(100),
  orderdate nvarchar(100), ordertime nvarchar(100), prearrivaldate nvarchar(100), receiptdate nvarchar(100),
  receipttime nvarchar(100), hzdate nvarchar(100), hztime nvarchar(100), isurgent nvarchar(100),
  applicantcode nvarchar(100), applicantname nvarchar(100), auditorcode nvarchar(100), auditorname nvarchar(100),
  makercode nvarchar(100), makername nvarchar(100), hstatus nvarchar(100), ostatus nvarchar(100),
  printstatus nvarchar(100), iprintcount int, ustatus nvarchar(100), REMARK nvarchar(500),
  ownercode nvarchar(100), erp_corp nvarchar(100), erp_warehouseid nvarchar(100), erp_ordercode nvarchar(100),
  erp_coopordercode nvarchar(100), shopid nvarchar(100), sendflag nvarchar(100), erp_orderID nvarchar(100),
  hz_token nvarchar(100), hz_date nvarchar(100), hz_time nvarchar(100), hz_man nvarchar(100),
  gather_waveno nvarchar(100), closeman nvarchar(100), closedate nvarchar(100), closetime nvarchar(100),
  shortstatus nvarchar(100), sflag nvarchar(100), mtype nvarchar(100), hdcode nvarchar(100),
  outtype nvarchar(100), platcode nvarchar(100), ispay nvarchar(100), isgetself nvarchar(100),
  isFromDS nvarchar(100), fqtime nvarchar(100), sendname nvarchar(100), pmt_order nvarchar(100),
  fqman nvarchar(100), audittime nvarchar(100), fqcode nvarchar(100), fqdate nvarchar(100),
  deliverycode nvarchar(100), deptno nvarchar(100), type nvarchar(100), Ownercode_in nvarchar(100),
  erp_warehouseid_in nvarchar(100), supplierCode nvarchar(100), custname nvarchar(100),
  remark_receive nvarchar(500), BusinessType nvarchar(100), province nvarchar(100), city nvarchar(100),
  area nvarchar(100), street nvarchar(100), address nvarchar(500), receiver nvarchar(100), phone nvarchar(100),
  FBillTypeID nvarchar(100), sendflag_cancel nvarchar(100), sendtime_cancel nvarchar(100), money decimal(18,4),
  sendflag_in nvarchar(100), FTransferBizType nvarchar(100), senddate nvarchar(100), sendtime nvarchar(100),
  sender nvarchar(100), senderphone nvarchar(100), auditman nvarchar(100), auditdate nvarchar(100),
  auditman_fan nvarchar(100), auditdate_fan nvarchar(100), audittime_fan nvarchar(100), printtype nvarchar(100),
  carcode nvarchar(100), driver nvarchar(100), drivertel nvarchar(100), hzstatus nvarchar(100),
  y_erp_corp nvarchar(100), ydDate nvarchar(100), ydTime nvarchar(100), ydMan nvarchar(100),
  groupcode nvarchar(100), y_billtype nvarchar(100), y_ordercode nvarchar(100), custname_new nvarchar(100),
  city_new nvarchar(100), Express nvarchar(100), E_PalletForm nvarchar(100), deliveryname nvarchar(100)
);

-- 出库订单接收明细
create table so_order_b_receive (
  ID int identity(1,1) primary key,
  ordercode nvarchar(100), invcode nvarchar(100), invname nvarchar(100), unitcode nvarchar(100),
  rprice decimal(18,4), ordernum decimal(18,4), nmoney decimal(18,4), producenum nvarchar(100),
  storagecode nvarchar(100), erp_orderbid nvarchar(100), erp_corp nvarchar(100), erp_warehouseid nvarchar(100),
  hdcodeb_ID int, p_shop_id nvarchar(100), p_product_id nvarchar(100), clflag nvarchar(100),
  ini_ID nvarchar(100), bproducedate nvarchar(100), eproducedate nvarchar(100), subordercode nvarchar(100),
  pmt_order nvarchar(100), cost_freight decimal(18,4), nprice decimal(18,4), taxrate decimal(18,4),
  taxprice decimal(18,4), yunitcode nvarchar(100), yordernum decimal(18,4), expirydate nvarchar(100),
  invspec nvarchar(100), barcode nvarchar(100), erp_warehousename_in nvarchar(100),
  erp_warehouseid_in nvarchar(100), erp_corp_in nvarchar(100), bomcode_so nvarchar(100), F_invcode nvarchar(100),
  pushnum decimal(18,4), y_erp_corp nvarchar(100), y_erp_warehouseid nvarchar(100), y_producedate nvarchar(100),
  y_expirydate nvarchar(100), producedate nvarchar(100), orderbid_pre nvarchar(100),
  producenum_pre nvarchar(100), outnum decimal(18,4), shortnum decimal(18,4), fhnum decimal(18,4),
  producenum_in nvarchar(100), producenum_Pro nvarchar(100), producenum_supplier nvarchar(100),
  FIsFree nvarchar(100), IsReceipt nvarchar(100)
);

-- 出库订单(订单池)
create table so_order_h (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), ordercode nvarchar(100), custcode nvarchar(100), billtype nvarchar(100),
  orderdate nvarchar(100), ordertime nvarchar(100), prearrivaldate nvarchar(100), receiptdate nvarchar(100),
  receipttime nvarchar(100), hzdate nvarchar(100), hztime nvarchar(100), isurgent nvarchar(100),
  applicantcode nvarchar(100), applicantname nvarchar(100), auditorcode nvarchar(100), auditorname nvarchar(100),
  makercode nvarchar(100), makername nvarchar(100), hstatus nvarchar(100), ostatus nvarchar(100),
  printstatus nvarchar(100), iprintcount int, ustatus nvarchar(100), REMARK nvarchar(500),
  ownercode nvarchar(100), erp_corp nvarchar(100), erp_warehouseid nvarchar(100), erp_ordercode nvarchar(100),
  erp_coopordercode nvarchar(100), shopid nvarchar(100), sendflag nvarchar(100), erp_orderID nvarchar(100),
  shortstatus nvarchar(100), mtype nvarchar(100), ispay nvarchar(100), isgetself nvarchar(100),
  isFromDS nvarchar(100), outtype nvarchar(100), platcode nvarchar(100), pmt_order nvarchar(100),
  deliverycode nvarchar(100), deliveryname nvarchar(100), driver nvarchar(100), carcode nvarchar(100),
  drivertel nvarchar(100), y_ordercode nvarchar(100), custname_new nvarchar(100), city_new nvarchar(100),
  Express nvarchar(100), receiver nvarchar(100), phone nvarchar(100), address nvarchar(500),
  o_ordercode nvarchar(100), ordertype nvarchar(100), E_PalletForm nvarchar(100), province nvarchar(100),
  city nvarchar(100), area nvarchar(100), hdcode nvarchar(100), dshdcode nvarchar(100), IsReFlag nvarchar(100),
  IsFromERP nvarchar(100), fqman nvarchar(100), fqdate nvarchar(100), fqtime nvarchar(100),
  gather_waveno nvarchar(100), hz_date nvarchar(100), hz_time nvarchar(100)
);

-- 出库订单明细
create table so_order_b (
  ID int identity(1,1) primary key,
  ordercode nvarchar(100), invcode nvarchar(100), invname nvarchar(100), unitcode nvarchar(100),
  rprice decimal(18,4), ordernum decimal(18,4), nmoney decimal(18,4), producenum nvarchar(100),
  storagecode nvarchar(100), erp_orderbid nvarchar(100), erp_corp nvarchar(100), erp_warehouseid nvarchar(100),
  outnum decimal(18,4), shortnum decimal(18,4), fhnum decimal(18,4), hdcodeb_ID int, p_shop_id nvarchar(100),
  p_product_id nvarchar(100), clflag nvarchar(100), ini_ID nvarchar(100), bproducedate nvarchar(100),
  eproducedate nvarchar(100), producedate nvarchar(100), expirydate nvarchar(100), orderbid_pre nvarchar(100),
  producenum_pre nvarchar(100), producenum_in nvarchar(100), producenum_Pro nvarchar(100),
  producenum_supplier nvarchar(100), receiveid nvarchar(100), FIsFree nvarchar(100), bomcode_so nvarchar(100),
  F_invcode nvarchar(100)
);

-- 订单状态跟踪
create table so_order_finish (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), ordercode nvarchar(100), status nvarchar(100), remark nvarchar(500),
  deliveryCode nvarchar(100), deliveryName nvarchar(100), AddDate nvarchar(100)
);

-- 订单操作记录 (GetOrderOpationSQL)
create table wh_operation_Order (
  ID int identity(1,1) primary key,
  OrderCode nvarchar(100), OrderType nvarchar(100), OperationType nvarchar(100), DoMan nvarchar(100),
  DoDate nvarchar(100), DoTime nvarchar(100), warehousecode nvarchar(100)
);

-- 单据类型: billtype 'S'/'T' 出库类, billid 单据类型编号
create table bd_billtype_b (
  ID int identity(1,1) primary key,
  billtype nvarchar(100), billid nvarchar(100), billname nvarchar(100), ordertype nvarchar(100),
  auditflag nvarchar(100), isflag nvarchar(100), iszlfl nvarchar(100), ISZZCX nvarchar(100),
  isfhcy nvarchar(100), ctrflag nvarchar(100)
);

-- 客商
create table bd_customerinfo (
  ID int identity(1,1) primary key,
  custcode nvarchar(100), custname nvarchar(100), type nvarchar(100), platcode nvarchar(100)
);

-- 货主
create table bd_ownerinfo (
  ID int identity(1,1) primary key,
  ownercode nvarchar(100), ownerno nvarchar(100), ownername nvarchar(100), paperpickflag nvarchar(100),
  bdstatus nvarchar(100)
);

-- 仓库
create table bd_warehouseinfo (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), warehousename nvarchar(100)
);

-- 商品主档
create table bd_inventoryinfo (
  invcode nvarchar(100), invname nvarchar(100), invspec nvarchar(100), unitcode nvarchar(100),
  package decimal(18,4), bigcategory nvarchar(100), smallcategory nvarchar(100), drawingno nvarchar(100)
);

-- 商品物流属性
create table bd_inventory_property (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), invcode nvarchar(100), isbig nvarchar(100), storagetype_cc nvarchar(100),
  minfloor int, maxfloor int, ctrstatus nvarchar(100), qualitydaynum decimal(18,4), InvType nvarchar(100),
  safenum decimal(18,4), ispiece nvarchar(100)
);

-- ERP账套、ERP库区与WMS库区对应
create table bd_erpstoretoarea (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), erp_corp nvarchar(100), erp_warehouseid nvarchar(100), areacode nvarchar(100)
);

-- ERP仓库
create table bd_erpstoreinfo (
  ID int identity(1,1) primary key,
  erp_corp nvarchar(100), erp_warehouseid nvarchar(100), erp_warehousename nvarchar(100), iszlfl nvarchar(100)
);

-- T+1品类
create table sm_category_t (
  ID int identity(1,1) primary key,
  categorycode nvarchar(100)
);

-- 客户规律性配送日
create table bd_groupweek (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), custcode nvarchar(100), daynum int, groupcode nvarchar(100)
);

-- ERP订单取消请求 (flag 'N'/空 待处理, 'Y' 已处理)
create table impl_so_order_cancle (
  ID int identity(1,1) primary key,
  ordercode nvarchar(100), doman nvarchar(100), flag nvarchar(100), dodate nvarchar(100), dotime nvarchar(100),
  erp_corp nvarchar(100)
);

-- 合单(波次)
create table so_orderpool_h (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), hdcode nvarchar(100), ustatus nvarchar(100), mtype nvarchar(100),
  outtype nvarchar(100), gather_waveno nvarchar(100), custcode nvarchar(100), billtype nvarchar(100),
  isurgent nvarchar(100), shopid nvarchar(100), groupcode nvarchar(100), platcode nvarchar(100),
  deliverycode nvarchar(100), carcode nvarchar(100), driver nvarchar(100), Express nvarchar(100),
  E_PalletForm nvarchar(100), tmswaveno nvarchar(100), analyseflag nvarchar(100), cdate nvarchar(100),
  ctime nvarchar(100), hz_date nvarchar(100), hz_time nvarchar(100), bhstatus nvarchar(100),
  sjflag nvarchar(100)
);

-- 出库单
create table so_final_h (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), ordercode nvarchar(100), billcode nvarchar(100), status nvarchar(100),
  InCarFlag nvarchar(100), sendflag nvarchar(100), billtype nvarchar(100)
);

-- 出库单明细
create table so_final_b (
  ID int identity(1,1) primary key,
  ordercode nvarchar(100), billcode nvarchar(100), invcode nvarchar(100), ordernum decimal(18,4),
  realnum decimal(18,4)
);

-- 订单撤销记录
create table so_order_cancelLog (
  ID int identity(1,1) primary key,
  ordercode nvarchar(100), CancelMan nvarchar(100), CancelDate nvarchar(100), CancelTime nvarchar(100),
  sendflag nvarchar(100), billtype nvarchar(100), erp_orderid nvarchar(100)
);

-- 拣货任务
create table wh_short_pick (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), ordercode nvarchar(100), storagecode nvarchar(100), invcode nvarchar(100),
  num decimal(18,4), producenum nvarchar(100), producedate nvarchar(100), expirydate nvarchar(100),
  billtype nvarchar(100), erp_corp nvarchar(100), erp_warehouseid nvarchar(100), bomcode_so nvarchar(100),
  f_invcode nvarchar(100), erp_orderbid nvarchar(100), orderbid nvarchar(100), custcode nvarchar(100),
  ztnum decimal(18,4)
);

-- 拣货任务明细
create table wh_short_pick_detail (
  ID int identity(1,1) primary key,
  ordercode nvarchar(100), invcode nvarchar(100), num decimal(18,4)
);

-- 拣货任务(临时)
create table wh_short_pick_tmp (
  ID int identity(1,1) primary key,
  ordercode nvarchar(100), invcode nvarchar(100), num decimal(18,4)
);

-- 拣货唯一码
create table wh_short_pick_uniquecode (
  ID int identity(1,1) primary key,
  WarehouseCode nvarchar(100), PickID nvarchar(100), MergeCode nvarchar(100), PalletCode nvarchar(100),
  InvCode nvarchar(100), UniqueCode nvarchar(100), ProduceDate nvarchar(100), ExpiryDate nvarchar(100),
  PickMan nvarchar(100), PickDate nvarchar(100), PickTime nvarchar(100), f_invcode nvarchar(100),
  status nvarchar(100), deliverycode nvarchar(100), orderbid nvarchar(100), binddate nvarchar(100),
  bindtime nvarchar(100), bindman nvarchar(100)
);

-- 撤销出库单退回的库存
create table wh_instock_CancelFinal (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), ordercode nvarchar(100), storagecode nvarchar(100), storagetype nvarchar(100),
  invcode nvarchar(100), num decimal(18,4), inbatch nvarchar(100), Status nvarchar(100),
  producenum nvarchar(100), producedate nvarchar(100), expirydate nvarchar(100), ordertype nvarchar(100),
  ownercode nvarchar(100), Cydate nvarchar(100), Cytime nvarchar(100), erp_corp nvarchar(100),
  erp_warehouseid nvarchar(100), BomCode_InStock nvarchar(100), F_invcode_InStock nvarchar(100),
  erp_orderbid nvarchar(100), orderbid nvarchar(100), custcode nvarchar(100), ztnum decimal(18,4),
  operatorcode nvarchar(100)
);

-- 撤销出库单退回的唯一码
create table wh_instock_CancelFinal_UniqueCode (
  ID int identity(1,1) primary key,
  WarehouseCode nvarchar(100), PickID nvarchar(100), MergeCode nvarchar(100), PalletCode nvarchar(100),
  InvCode nvarchar(100), UniqueCode nvarchar(100), ProduceDate nvarchar(100), ExpiryDate nvarchar(100),
  PickMan nvarchar(100), PickDate nvarchar(100), PickTime nvarchar(100), f_invcode nvarchar(100),
  status nvarchar(100), deliverycode nvarchar(100), orderbid nvarchar(100), binddate nvarchar(100),
  bindtime nvarchar(100), bindman nvarchar(100)
);

-- 出库装箱
create table wh_InBox_So (
  ID int identity(1,1) primary key,
  ordercode nvarchar(100), invcode nvarchar(100), num decimal(18,4)
);

-- 出库订单再次发货记录
create table wh_SoOrder_PushLog (
  ID int identity(1,1) primary key,
  o_ordercode nvarchar(100), y_ordercode nvarchar(100), PushOrder nvarchar(100), PushMan nvarchar(100),
  PushDate nvarchar(100), PushTime nvarchar(100)
);

-- 入库订单
create table po_order_h (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), ownercode nvarchar(100), ordercode nvarchar(100), custcode nvarchar(100),
  custname nvarchar(100), billtype nvarchar(100), orderdate nvarchar(100), ordertime nvarchar(100),
  prearrivaldate nvarchar(100), orderstatus nvarchar(100), makercode nvarchar(100), makername nvarchar(100),
  erp_corp nvarchar(100), erp_warehouseid nvarchar(100), isback nvarchar(100), ispay nvarchar(100),
  orderType nvarchar(100), tmsflag nvarchar(100), deliverycode nvarchar(100), erp_orderid nvarchar(100),
  auditorcode nvarchar(100), auditorname nvarchar(100), erp_ordercode nvarchar(100), printstatus nvarchar(100),
  iprintcount int, receiptcount decimal(18,4), isFromDS nvarchar(100), remark nvarchar(500),
  qhstatus nvarchar(100), fordercount decimal(18,4), receivetdate nvarchar(100), receivettime nvarchar(100),
  filename nvarchar(100)
);

-- 入库订单明细
create table po_order_b (
  ID int identity(1,1) primary key,
  ordercode nvarchar(100), invcode nvarchar(100), invname nvarchar(100), unitcode nvarchar(100),
  invspec nvarchar(100), inprice decimal(18,4), ordernum decimal(18,4), ordernum_r decimal(18,4),
  nmoney decimal(18,4), producenum nvarchar(100), expirydate nvarchar(100), producedate nvarchar(100),
  producenum_in nvarchar(100), producenum_Pro nvarchar(100), producenum_supplier nvarchar(100),
  erp_order_bid nvarchar(100), receiveid nvarchar(100), fproductno nvarchar(100), minproducedate nvarchar(100),
  samplestatus nvarchar(100), taxprice decimal(18,4), taxrate decimal(18,4), filename nvarchar(100)
);

-- 商品名称、规格
create function dbo.getinvname(@invcode nvarchar(100)) returns nvarchar(100) as begin
  return (select top 1 invname from bd_inventoryinfo where invcode = @invcode) end;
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
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values
  ('Sys_DDJS_NoLock','zh_cn','缺少订单接收的汇总控制状态sm_hzlock--12,请检查'),
  ('Sys_RKDDJS_NoLock','zh_cn','缺少入库订单接收的汇总控制状态sm_hzlock,请检查'),
  ('Sys_DDJS_QueryLockError','zh_cn','查询汇总控制状态出错,sql语句:{0} 原因:{1}'),
  ('Sys_IsRunning','zh_cn','后台正在汇总,请稍后再试'),
  ('Sys_OrderAnalysis_NoLock','zh_cn','缺少订单分析的汇总控制状态sm_hzlock,请检查'),
  ('Sys_ZGRWHZ_NoLock','zh_cn','缺少摘果任务汇总的汇总控制状态sm_hzlock,请检查'),
  ('Sys_BZTaskHZ_NoLock','zh_cn','缺少播种任务汇总的汇总控制状态sm_hzlock,请检查'),
  ('Public_WarehouseCodeNotEmpty','zh_cn','仓库编码不能为空'),
  ('Public_OrderCodeNotEmpty','zh_cn','单号不能为空'),
  ('Public_NoData','zh_cn','没有需要汇总的数据'),
  ('Public_clNotFound','zh_cn','未设定策略{0},请检查'),
  ('Public_WarehouseNoCL','zh_cn','仓库{0}未设定策略,请检查'),
  ('Public_InvNotExist','zh_cn','商品{0}不存在'),
  ('Business_InvPropertyNotExist','zh_cn','商品{0}未维护物流属性'),
  ('Public_OwnerToAreaNotExist','zh_cn','货主{0}与ERP库区{1}未维护对应库区'),
  ('Public_AreaInfoNotAll','zh_cn','库区{0}信息不完整'),
  ('Public_CustFHKNotexist','zh_cn','客户{0}未维护发货口'),
  ('Public_CustPSLXNotexist','zh_cn','客户{0}未维护配送路线'),
  ('Public_OrderTypeIsCYCK','zh_cn','单据类型{0}不允许差异出库,库存不足不能汇总'),
  ('Public_OrderTypeIsDateNotExist','zh_cn','单据类型的出库日期控制未维护'),
  ('Public_NoBLArea','zh_cn','没有补零库区'),
  ('Public_NoBLStorage','zh_cn','没有补零库位'),
  ('Public_NoBZstorage','zh_cn','没有播种库位'),
  ('Business_BLStorageNotZero','zh_cn','补零库位不为空');
-- BOM: 父件 invcode_f, 子件 invcode_c 与用量 num
create table bd_bom (
  ID int identity(1,1) primary key,
  bomcode nvarchar(100), ownercode nvarchar(100), invcode_f nvarchar(100)
);
create table bd_BomChild (
  ID int identity(1,1) primary key,
  bomcode nvarchar(100), invcode_c nvarchar(100), num decimal(18,4)
);
create view v_bominfo as
  select a.bomcode BomCode, a.ownercode, a.invcode_f Invcode_f, b.invcode_c Invcode_c, b.num from bd_bom a, bd_BomChild b where a.bomcode = b.bomcode;
-- 每个父件最新的 BOM
create view v_Bom_MaxID_InvcodeF as
  select a.bomcode, a.invcode_f Invcode_F from bd_bom a where a.ID = (select max(ID) from bd_bom where invcode_f = a.invcode_f);
create function dbo.trim(@s nvarchar(100)) returns nvarchar(100) as begin
  return (ltrim(rtrim(@s))) end;
-- 入库订单接收(ERP下发原单)
create table po_order_h_receive (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), ownercode nvarchar(100), ordercode nvarchar(100), orderdate nvarchar(100),
  ordertime nvarchar(100), custcode nvarchar(100), custname nvarchar(100), billtype nvarchar(100),
  orderstatus nvarchar(100), makercode nvarchar(100), makername nvarchar(100), erp_corp nvarchar(100),
  erp_warehouseid nvarchar(100), erp_orderID nvarchar(100), printstatus nvarchar(100), iprintcount int,
  receiptcount decimal(18,4), ordertype nvarchar(100), fordercount decimal(18,4), remark nvarchar(500),
  deliverycode nvarchar(100), hz_date nvarchar(100), hz_time nvarchar(100), remark_receive nvarchar(500)
);

-- 入库订单接收明细
create table po_order_b_receive (
  ID int identity(1,1) primary key,
  ordercode nvarchar(100), invcode nvarchar(100), invname nvarchar(100), unitcode nvarchar(100),
  invspec nvarchar(100), inprice decimal(18,4), ordernum decimal(18,4), producenum nvarchar(100),
  producedate nvarchar(100), expirydate nvarchar(100), samplestatus nvarchar(100), erp_order_bid nvarchar(100),
  minproducedate nvarchar(100), taxprice decimal(18,4), taxrate decimal(18,4), fproductno nvarchar(100),
  producenum_in nvarchar(100), producenum_Pro nvarchar(100), producenum_supplier nvarchar(100)
);

-- 入库订单接收(SAP文件下发, filename 为文件名)
create table po_order_h_sap (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), ownercode nvarchar(100), ordercode nvarchar(100), orderdate nvarchar(100),
  ordertime nvarchar(100), custcode nvarchar(100), custname nvarchar(100), billtype nvarchar(100),
  orderstatus nvarchar(100), makercode nvarchar(100), makername nvarchar(100), erp_corp nvarchar(100),
  erp_warehouseid nvarchar(100), erp_orderID nvarchar(100), printstatus nvarchar(100), iprintcount int,
  receiptcount decimal(18,4), ordertype nvarchar(100), fordercount decimal(18,4), remark nvarchar(500),
  deliverycode nvarchar(100), hz_date nvarchar(100), hz_time nvarchar(100), remark_receive nvarchar(500),
  factory nvarchar(100), filename nvarchar(100)
);

-- 入库订单接收明细(SAP)
create table po_order_b_sap (
  ID int identity(1,1) primary key,
  ordercode nvarchar(100), invcode nvarchar(100), invname nvarchar(100), unitcode nvarchar(100),
  invspec nvarchar(100), inprice decimal(18,4), ordernum decimal(18,4), producenum nvarchar(100),
  producedate nvarchar(100), expirydate nvarchar(100), samplestatus nvarchar(100), erp_order_bid nvarchar(100),
  minproducedate nvarchar(100), taxprice decimal(18,4), taxrate decimal(18,4), fproductno nvarchar(100),
  filename nvarchar(100)
);

-- 出库订单接收(SAP文件下发)
create table so_order_h_sap (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), ordercode nvarchar(100), custcode nvarchar(100), billtype nvarchar(100),
  orderdate nvarchar(100), ordertime nvarchar(100), prearrivaldate nvarchar(100), receiptdate nvarchar(100),
  receipttime nvarchar(100), hzdate nvarchar(100), hztime nvarchar(100), isurgent nvarchar(100),
  applicantcode nvarchar(100), applicantname nvarchar(100), auditorcode nvarchar(100), auditorname nvarchar(100),
  makercode nvarchar(100), makername nvarchar(100), hstatus nvarchar(100), ostatus nvarchar(100),
  printstatus nvarchar(100), iprintcount int, ustatus nvarchar(100), REMARK nvarchar(500),
  ownercode nvarchar(100), erp_corp nvarchar(100), erp_warehouseid nvarchar(100), erp_ordercode nvarchar(100),
  erp_coopordercode nvarchar(100), shopid nvarchar(100), sendflag nvarchar(100), erp_orderID nvarchar(100),
  hz_token nvarchar(100), hz_date nvarchar(100), hz_time nvarchar(100), hz_man nvarchar(100),
  gather_waveno nvarchar(100), closeman nvarchar(100), closedate nvarchar(100), closetime nvarchar(100),
  shortstatus nvarchar(100), sflag nvarchar(100), mtype nvarchar(100), hdcode nvarchar(100),
  outtype nvarchar(100), platcode nvarchar(100), ispay nvarchar(100), isgetself nvarchar(100),
  isFromDS nvarchar(100), fqtime nvarchar(100), sendname nvarchar(100), pmt_order nvarchar(100),
  fqman nvarchar(100), audittime nvarchar(100), fqcode nvarchar(100), fqdate nvarchar(100),
  deliverycode nvarchar(100), deptno nvarchar(100), type nvarchar(100), Ownercode_in nvarchar(100),
  erp_warehouseid_in nvarchar(100), supplierCode nvarchar(100), custname nvarchar(100),
  remark_receive nvarchar(500), BusinessType nvarchar(100), province nvarchar(100), city nvarchar(100),
  area nvarchar(100), street nvarchar(100), address nvarchar(500), receiver nvarchar(100), phone nvarchar(100),
  FBillTypeID nvarchar(100), sendflag_cancel nvarchar(100), sendtime_cancel nvarchar(100), money decimal(18,4),
  sendflag_in nvarchar(100), FTransferBizType nvarchar(100), senddate nvarchar(100), sendtime nvarchar(100),
  sender nvarchar(100), senderphone nvarchar(100), auditman nvarchar(100), auditdate nvarchar(100),
  auditman_fan nvarchar(100), auditdate_fan nvarchar(100), audittime_fan nvarchar(100), printtype nvarchar(100),
  carcode nvarchar(100), driver nvarchar(100), drivertel nvarchar(100), hzstatus nvarchar(100),
  y_erp_corp nvarchar(100), ydDate nvarchar(100), ydTime nvarchar(100), ydMan nvarchar(100),
  groupcode nvarchar(100), y_billtype nvarchar(100), y_ordercode nvarchar(100), custname_new nvarchar(100),
  city_new nvarchar(100), Express nvarchar(100), E_PalletForm nvarchar(100), filename nvarchar(100)
);

-- 出库订单接收明细(SAP)
create table so_order_b_sap (
  ID int identity(1,1) primary key,
  ordercode nvarchar(100), invcode nvarchar(100), invname nvarchar(100), unitcode nvarchar(100),
  rprice decimal(18,4), ordernum decimal(18,4), nmoney decimal(18,4), producenum nvarchar(100),
  storagecode nvarchar(100), erp_orderbid nvarchar(100), erp_corp nvarchar(100), erp_warehouseid nvarchar(100),
  hdcodeb_ID int, p_shop_id nvarchar(100), p_product_id nvarchar(100), clflag nvarchar(100),
  ini_ID nvarchar(100), bproducedate nvarchar(100), eproducedate nvarchar(100), subordercode nvarchar(100),
  pmt_order nvarchar(100), cost_freight decimal(18,4), nprice decimal(18,4), taxrate decimal(18,4),
  taxprice decimal(18,4), yunitcode nvarchar(100), yordernum decimal(18,4), expirydate nvarchar(100),
  invspec nvarchar(100), barcode nvarchar(100), erp_warehousename_in nvarchar(100),
  erp_warehouseid_in nvarchar(100), erp_corp_in nvarchar(100), bomcode_so nvarchar(100), F_invcode nvarchar(100),
  pushnum decimal(18,4), y_erp_corp nvarchar(100), y_erp_warehouseid nvarchar(100), y_producedate nvarchar(100),
  y_expirydate nvarchar(100), producedate nvarchar(100), orderbid_pre nvarchar(100),
  producenum_pre nvarchar(100), outnum decimal(18,4), shortnum decimal(18,4), fhnum decimal(18,4),
  producenum_in nvarchar(100), producenum_Pro nvarchar(100), producenum_supplier nvarchar(100),
  FIsFree nvarchar(100), IsReceipt nvarchar(100), filename nvarchar(100)
);

-- 出库订单(SAP 预处理)
create table so_order_h_pre (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), ordercode nvarchar(100), custcode nvarchar(100), billtype nvarchar(100),
  orderdate nvarchar(100), ordertime nvarchar(100), prearrivaldate nvarchar(100), receiptdate nvarchar(100),
  receipttime nvarchar(100), hzdate nvarchar(100), hztime nvarchar(100), isurgent nvarchar(100),
  applicantcode nvarchar(100), applicantname nvarchar(100), auditorcode nvarchar(100), auditorname nvarchar(100),
  makercode nvarchar(100), makername nvarchar(100), hstatus nvarchar(100), ostatus nvarchar(100),
  printstatus nvarchar(100), iprintcount int, ustatus nvarchar(100), REMARK nvarchar(500),
  ownercode nvarchar(100), erp_corp nvarchar(100), erp_warehouseid nvarchar(100), erp_ordercode nvarchar(100),
  erp_coopordercode nvarchar(100), shopid nvarchar(100), erp_orderID nvarchar(100), shortstatus nvarchar(100),
  mtype nvarchar(100), ispay nvarchar(100), isgetself nvarchar(100), isFromDS nvarchar(100),
  outtype nvarchar(100), platcode nvarchar(100), pmt_order nvarchar(100), deliverycode nvarchar(100),
  driver nvarchar(100), carcode nvarchar(100), drivertel nvarchar(100), custname_new nvarchar(100),
  city_new nvarchar(100), y_ordercode nvarchar(100), filename nvarchar(100), address nvarchar(500),
  receiver nvarchar(100), phone nvarchar(100)
);

-- 出库订单明细(SAP 预处理)
create table so_order_b_pre (
  ID int identity(1,1) primary key,
  ordercode nvarchar(100), invcode nvarchar(100), invname nvarchar(100), unitcode nvarchar(100),
  rprice decimal(18,4), ordernum decimal(18,4), nmoney decimal(18,4), storagecode nvarchar(100),
  erp_orderbid nvarchar(100), erp_corp nvarchar(100), erp_warehouseid nvarchar(100), outnum decimal(18,4),
  shortnum decimal(18,4), fhnum decimal(18,4), hdcodeb_ID int, p_shop_id nvarchar(100),
  p_product_id nvarchar(100), clflag nvarchar(100), ini_ID nvarchar(100), bproducedate nvarchar(100),
  eproducedate nvarchar(100), BomCode_So nvarchar(100), F_invcode nvarchar(100), producenum nvarchar(100),
  producedate nvarchar(100), expirydate nvarchar(100)
);

-- 货主转移单
create table so_transowner_h (
  ID int identity(1,1) primary key,
  Ordercode nvarchar(100), Warehousecode nvarchar(100), Ownercode nvarchar(100), Erp_warehouseid nvarchar(100),
  Ownercode_in nvarchar(100), Erp_warehouseid_in nvarchar(100), Orderdate nvarchar(100), Ordertime nvarchar(100),
  Receiptdate nvarchar(100), Receipttime nvarchar(100), Status nvarchar(100), sendflag nvarchar(100),
  plandate nvarchar(100), filename nvarchar(100), y_ordercode nvarchar(100)
);

-- 货主转移单明细
create table so_transowner_b (
  ID int identity(1,1) primary key,
  Ordercode nvarchar(100), invcode nvarchar(100), ordernum decimal(18,4), realnum decimal(18,4),
  erp_warehouseid nvarchar(100), erp_warehouseid_in nvarchar(100), erp_corp nvarchar(100),
  erp_warehousename_in nvarchar(100), erp_corp_in nvarchar(100), erp_corpname_in nvarchar(100),
  ninvcode nvarchar(100), producenum nvarchar(100), producedate nvarchar(100), expirydate nvarchar(100)
);

-- 接单时间阈值
create table sm_ordertime (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), ordertime nvarchar(100), num int
);

-- 服务器日期('date')或时间('time')
create function dbo.getdatetime(@type nvarchar(10)) returns nvarchar(20) as begin
  return (case when @type = 'date' then convert(varchar(10), getdate(), 23) else convert(varchar(8), getdate(), 108) end) end;
-- 商品的对应编码、计量单位
create function dbo.GetInvcodeDy_New(@invcode nvarchar(100)) returns nvarchar(100) as begin
  return (@invcode) end;
create function dbo.GetUnitCode(@invcode nvarchar(100)) returns nvarchar(100) as begin
  return (select top 1 unitcode from bd_inventoryinfo where invcode = @invcode) end;
insert into Sys_SysPoints(PointTitle,PointLanguage,pointinfo) values ('Public_JDQZNoExist','zh_cn','仓库未维护接单时间阈值');
-- 库位
create table bd_storageinfo (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), storagecode nvarchar(100), storagename nvarchar(100), ownercode nvarchar(100),
  areacode nvarchar(100), storagetype nvarchar(100), storagetype_cc nvarchar(100), ispiece nvarchar(100),
  bindtype nvarchar(100), bindcode nvarchar(100), freezestatus nvarchar(100), palletnum int, goodsnum int,
  replenishstatus nvarchar(100), isflag nvarchar(100), toolcode nvarchar(100), picktype nvarchar(100),
  outtype nvarchar(100), freezetype nvarchar(100)
);

-- 库位的库位类型
create function dbo.getStorageTypeByStorageCode(@storagecode nvarchar(100)) returns nvarchar(100) as begin
  return (select top 1 storagetype from bd_storageinfo where storagecode = @storagecode) end;
-- 订单是否允许差异出库(单据类型的 isfhcy)
create function dbo.GetIsFHCY(@ordercode nvarchar(100)) returns nvarchar(10) as begin
  return (select top 1 isnull(b.isfhcy,'N') from so_order_h a, bd_billtype_b b where a.ordercode = @ordercode and b.billid = a.billtype and b.billtype in ('S','T')) end;
-- 操作员
create table Sys_UserInfo (
  ID int identity(1,1) primary key,
  operatorcode nvarchar(100), operatorname nvarchar(100), flag nvarchar(10)
);
-- 操作员姓名
create function dbo.getusername_F(@operatorcode nvarchar(100)) returns nvarchar(100) as begin
  return (select top 1 operatorname from Sys_UserInfo where operatorcode = @operatorcode) end;
-- 再次发货的新单号: 原单号-序号
create function dbo.getSO_PushOrderCode(@o_ordercode nvarchar(100)) returns nvarchar(100) as begin
  return (@o_ordercode + '-' + cast((select count(*) from so_order_h where o_ordercode = @o_ordercode) as nvarchar(10))) end;

-- == 出库: 订单分析、任务汇总 (J05) ==

-- 合单明细
create table so_orderpool_b (
  ID int identity(1,1) primary key,
  hdcode nvarchar(100), orderbid nvarchar(100), invcode nvarchar(100), invname nvarchar(100),
  ordernum decimal(18,4), picknum decimal(18,4), storagecode nvarchar(100), producenum nvarchar(100),
  erp_corp nvarchar(100), erp_warehouseid nvarchar(100), bproducedate nvarchar(100), eproducedate nvarchar(100),
  clflag nvarchar(100), producedate nvarchar(100), expirydate nvarchar(100), producenum_pre nvarchar(100),
  producenum_in nvarchar(100), producenum_Pro nvarchar(100), producenum_supplier nvarchar(100),
  sjflag nvarchar(100), shortnum decimal(18,4)
);

-- 合单单号流水
create table so_orderpool_ordercode (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), ordercode nvarchar(100), orderdate nvarchar(100)
);

-- 播种合单
create table so_orderpoolbz_h (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), hdcode nvarchar(100), cdate nvarchar(100), ctime nvarchar(100),
  ustatus nvarchar(100), outtype nvarchar(100), mtype nvarchar(100), gather_waveno nvarchar(100),
  hz_date nvarchar(100), hz_time nvarchar(100), bhstatus nvarchar(100), sjflag nvarchar(100)
);

-- 播种合单明细
create table so_orderpoolbz_b (
  ID int identity(1,1) primary key,
  hdcode nvarchar(100), invcode nvarchar(100), ordernum decimal(18,4), picknum decimal(18,4),
  clflag nvarchar(100), erp_corp nvarchar(100), erp_warehouseid nvarchar(100), sjflag nvarchar(100),
  shortnum decimal(18,4)
);

-- 播种合单单号流水
create table so_orderpoolbz_ordercode (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), ordercode nvarchar(100), orderdate nvarchar(100)
);

-- 波次号流水
create table so_gather_waveno (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), wavecode nvarchar(100), dodate nvarchar(100)
);

-- 客户组(配送线路)
create table bd_group (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), groupcode nvarchar(100), platcode nvarchar(100)
);

-- 客户组的客户
create table bd_grouptocust (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), groupcode nvarchar(100), custcode nvarchar(100)
);

-- 库存
create table wh_stock (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), ownercode nvarchar(100), storagecode nvarchar(100), storagetype nvarchar(100),
  areacode nvarchar(100), palletcode nvarchar(100), invcode nvarchar(100), num decimal(18,4),
  tasknum decimal(18,4), package decimal(18,4), qualitydaynum decimal(18,4), inbatch nvarchar(100),
  producedate nvarchar(100), expirydate nvarchar(100), producenum nvarchar(100), producenum_in nvarchar(100),
  producenum_Pro nvarchar(100), producenum_supplier nvarchar(100), erp_warehouseid nvarchar(100),
  custcode nvarchar(100), freezestatus nvarchar(100), month nvarchar(100)
);

-- 拣货任务(摘果)
create table wh_pick (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), ownercode nvarchar(100), pickcode nvarchar(100), yordercode nvarchar(100),
  orderbid nvarchar(100), sordrbid nvarchar(100), stockid nvarchar(100), storagecode nvarchar(100),
  areacode nvarchar(100), palletcode nvarchar(100), invcode nvarchar(100), tasknum decimal(18,4),
  picknum decimal(18,4), taskpack nvarchar(100), taskstatus nvarchar(100), toolcode nvarchar(100),
  inbatch nvarchar(100), producedate nvarchar(100), expirydate nvarchar(100), producenum nvarchar(100),
  producenum_in nvarchar(100), producenum_Pro nvarchar(100), producenum_supplier nvarchar(100),
  erp_warehouseid nvarchar(100), custcode nvarchar(100), custgroupcode nvarchar(100), shopid nvarchar(100),
  billtype nvarchar(100), isurgent nvarchar(100), mtype nvarchar(100), outtype nvarchar(100),
  clflag nvarchar(100), cktype nvarchar(100), sflag nvarchar(100), platcode nvarchar(100),
  deliverycode nvarchar(100), gather_waveno nvarchar(100), hzdate nvarchar(100), hztime nvarchar(100),
  start_waveno nvarchar(100), tstart_waveno nvarchar(100), startdate nvarchar(100), starttime nvarchar(100),
  startman nvarchar(100), groupno nvarchar(100), orderno nvarchar(100), dpsstatus nvarchar(100)
);

-- 拣货缺货
create table wh_pick_short (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), ownercode nvarchar(100), pickcode nvarchar(100), invcode nvarchar(100),
  invname nvarchar(100), unitcode nvarchar(100), ordernum decimal(18,4), shortnum decimal(18,4),
  producenum nvarchar(100), bproducedate nvarchar(100), eproducedate nvarchar(100), producenum_in nvarchar(100),
  producenum_Pro nvarchar(100), producenum_supplier nvarchar(100), erp_warehouseid nvarchar(100),
  custcode nvarchar(100), custgroupcode nvarchar(100), shopid nvarchar(100), billtype nvarchar(100),
  mtype nvarchar(100), gather_waveno nvarchar(100), hzdate nvarchar(100), hztime nvarchar(100),
  hzstatus nvarchar(100)
);

-- 待补货商品
create table wh_replenish_incode (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), ownercode nvarchar(100), invcode nvarchar(100), storagecode nvarchar(100),
  leftnum decimal(18,4), rate decimal(18,4), status nvarchar(100), ctrtype nvarchar(100),
  bproducedate nvarchar(100), eproducedate nvarchar(100), producenum nvarchar(100), producenum_in nvarchar(100),
  producenum_Pro nvarchar(100), producenum_supplier nvarchar(100), erp_warehouseid nvarchar(100),
  hztime datetime, areacode nvarchar(100)
);




-- 预订库存: flag 'Y' 有效, 至 enddate
create table bd_bookstock (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), custcode nvarchar(100), invcode nvarchar(100), num decimal(18,4),
  flag nvarchar(10), enddate datetime, ownercode nvarchar(100)
);

-- 库区
create table bd_areainfo (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), areacode nvarchar(100), areaname nvarchar(100), areatype nvarchar(100),
  ownercode nvarchar(100), erp_warehouseid nvarchar(100), areatypecode nvarchar(100), downorder nvarchar(100),
  onepick nvarchar(100), pickroute nvarchar(100)
);


-- 移库任务
create table wh_task_movegoods (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), groupno nvarchar(100), invcode nvarchar(100), tasknum decimal(18,4),
  status nvarchar(100), billtype nvarchar(100), n_erp_warehouseid nvarchar(100)
);

-- 收货
create table wh_receipt (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), invcode nvarchar(100), num decimal(18,4), erp_warehouseid nvarchar(100),
  warestatus nvarchar(100), ordertype nvarchar(100)
);

-- 待上架
create table wh_instock (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), invcode nvarchar(100), num decimal(18,4), erp_warehouseid nvarchar(100),
  status nvarchar(100), ordertype nvarchar(100)
);

-- 单号中最后一个分隔符之后的序号(没有分隔符为 0)
create function dbo.GetLastOrderCnt(@sep nvarchar(10), @code nvarchar(100)) returns int as begin
  return (case when charindex(@sep, @code) = 0 then 0 else cast(right(@code, charindex(@sep, reverse(@code)) - 1) as int) end) end;
-- 商品码盘规则: 每层箱数 Ti, 层数 Hi
create table bd_inventoryinfo_zp (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), invcode nvarchar(100), Ti decimal(18,4), Hi decimal(18,4)
);
-- 商品一托的数量(码盘 Ti*Hi, 未维护为 0)
create function dbo.getzpnum(@invcode nvarchar(100)) returns decimal(18,4) as begin
  return (isnull((select top 1 Ti * Hi from bd_inventoryinfo_zp where invcode = @invcode), 0)) end;
-- 物流分类: 按品类、按商品
create table BD_LOGICLASS_CATEGORY (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), categorycode nvarchar(100), classcode nvarchar(100)
);
create table bd_logiclass_invcode (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), invcode nvarchar(100), classcode nvarchar(100)
);
-- 货主名称、ERP库区名称、库区简称
create function dbo.getownername(@ownercode nvarchar(100)) returns nvarchar(100) as begin
  return (select top 1 ownername from bd_ownerinfo where ownercode = @ownercode) end;
create function dbo.geterpstorename(@erp_warehouseid nvarchar(100)) returns nvarchar(100) as begin
  return (select top 1 erp_warehousename from bd_erpstoreinfo where erp_warehouseid = @erp_warehouseid) end;
create function dbo.getAreaShortName(@warehousecode nvarchar(100), @areacode nvarchar(100)) returns nvarchar(100) as begin
  return (select top 1 areaname from bd_areainfo where warehousecode = @warehousecode and areacode = @areacode) end;
-- 启用的语言
create table sys_language (
  ID int identity(1,1) primary key,
  lanauageID nvarchar(20), lanauageName nvarchar(100), isflag nvarchar(10)
);
-- 定时任务汇总: TempletID 模板, ButtonFunc 执行的方法, ButtonParm 参数(storeNo: 仓库, owner: 各货主, 其余原样)
create table Sys_HzConfig (
  ID int identity(1,1) primary key,
  TempletID nvarchar(100), ButtonFunc nvarchar(100), ButtonParm nvarchar(500), ButtonText nvarchar(100),
  isshow nvarchar(10)
);
-- 定时任务汇总日志
create table wh_TimmingSummary_Log (
  ID int identity(1,1) primary key,
  TempletID nvarchar(100), ButtonText nvarchar(100), LanguageID nvarchar(20), ErrorNo nvarchar(10),
  ErrorMsg nvarchar(max), ErrDate nvarchar(10), ErrTime nvarchar(12), OwnerCode nvarchar(100),
  WarehouseCode nvarchar(100), LogTitle nvarchar(100)
);
-- 汇总按钮的文字
create function dbo.GetSummaryButtonText_Language(@language nvarchar(20), @templetid nvarchar(100)) returns nvarchar(100) as begin
  return (select top 1 ButtonText from Sys_HzConfig where TempletID = @templetid) end;
-- 出库订单预处理明细(按商品汇总)
create table so_order_preprocess (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), ownercode nvarchar(100), ordercode nvarchar(100), hzdate nvarchar(100),
  hztime nvarchar(100), prearrivaldate nvarchar(100), custcode nvarchar(100), invcode nvarchar(100),
  invname nvarchar(100), unitcode nvarchar(100), ordernum decimal(18,4), realnum decimal(18,4),
  storagecode nvarchar(100), producenum nvarchar(100), billtype nvarchar(100), hstatus nvarchar(100),
  detailstatus nvarchar(100), outorderstatus nvarchar(100), remark nvarchar(500), orderbid nvarchar(100),
  erp_corp nvarchar(100), erp_warehouseid nvarchar(100), isurgent nvarchar(100), shopid nvarchar(100),
  rprice decimal(18,4), nmoney decimal(18,4), erp_orderbid nvarchar(100), gather_waveno nvarchar(100),
  pickcode nvarchar(100)
);

-- 待补货商品(临时)
create table wh_replenish_incodetmp (
  ID int identity(1,1) primary key,
  invcode nvarchar(100)
);

-- 播种拣货任务
create table wh_pickbz_h (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), ownercode nvarchar(100), pickcode nvarchar(100), hdcodeb_id int,
  stockid nvarchar(100), storagecode nvarchar(100), areacode nvarchar(100), palletcode nvarchar(100),
  invcode nvarchar(100), tasknum decimal(18,4), picknum decimal(18,4), taskpack nvarchar(100),
  taskstatus nvarchar(100), toolcode nvarchar(100), inbatch nvarchar(100), producedate nvarchar(100),
  expirydate nvarchar(100), producenum nvarchar(100), producenum_Pro nvarchar(100),
  producenum_supplier nvarchar(100), erp_warehouseid nvarchar(100), clflag nvarchar(100), mtype nvarchar(100),
  outtype nvarchar(100), gather_waveno nvarchar(100), hzdate nvarchar(100), hztime nvarchar(100),
  producenum_in nvarchar(100)
);

-- 播种任务的订单明细
create table wh_pickbz_b (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), pickcode nvarchar(100), ordercode nvarchar(100), invcode nvarchar(100),
  ordernum decimal(18,4), outnum decimal(18,4), shortnum decimal(18,4), fhnum decimal(18,4), hdcodeb_id int,
  erp_corp nvarchar(100), erp_warehouseid nvarchar(100), price decimal(18,4), orderbid nvarchar(100),
  picktype nvarchar(100), clflag nvarchar(100), mtype nvarchar(100), outtype nvarchar(100), hzdate nvarchar(100),
  hztime nvarchar(100), orderstatus nvarchar(100)
);

-- 播种拣货缺货
create table wh_pickbz_short (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), ownercode nvarchar(100), pickcode nvarchar(100), hdcodeb_id int,
  invcode nvarchar(100), unitcode nvarchar(100), ordernum decimal(18,4), shortnum decimal(18,4),
  erp_warehouseid nvarchar(100), clflag nvarchar(100), mtype nvarchar(100), outtype nvarchar(100),
  hzdate nvarchar(100), hztime nvarchar(100), invname nvarchar(100), hzstatus nvarchar(100)
);

-- 拣货单
create table wh_pick_h (
  ID int identity(1,1) primary key,
  warehousecode nvarchar(100), pickcode nvarchar(100), taskstatus nvarchar(100), gather_waveno nvarchar(100)
);

