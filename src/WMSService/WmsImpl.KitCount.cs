/*
 * Web methods for a warehouse service that push a follow-up outbound order and run stock-count
 * (check) tasks: creating and releasing tasks, recording counted lines, marking a location empty
 * and confirming a group's count. They also hand difference summaries, cancellations, recounts and
 * move tasks on to other classes. Most methods build SQL text with SqlText-quoted values and run
 * it through _QueryData, ExecSQL or ExecSQLS against the database picked by DBNo. The code reads a
 * query result's cell [0,0] as "0" (rows found, data from row 1), "1" (no rows) or "-1" (error,
 * message in [0,1]). Most methods return a two-slot array of status code and message.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Xml.Serialization.Configuration;

using RF;
using RF.ReceiptStorage;

namespace WMSService
{
    public partial class WmsImpl : System.Web.Services.WebService
    {
        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' SQL literal, e.g. O'Neil
        /// becomes O''Neil. A null input returns null, and C# string concatenation turns that null
        /// into nothing, so the SQL ends up with ''.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Creates a new outbound order holding only the quantities not yet shipped on orderCode.
        /// It runs three checks, then two inserts in one ExecSQLS call. Returns "1" with a message
        /// when a business check fails and "-1" when a query fails. Otherwise it returns ExecSQLS's
        /// own result, with slot 1 replaced by a generic message if that result is not "0".
        /// </summary>
        [WebMethod]
        public string[] PushSoOrder(string warehouseCode, string orderCode, string operatorCode, string DBNo)
        {
            string[] RetStr = new string[2];
            // A pushed order stores its source code in y_ordercode (the header insert below copies
            // ordercode into it), so any hit here means this order was already pushed once; the
            // first hit's code goes into the message.
            string strSQL = "select ordercode from so_order_h where y_ordercode='" + SqlText(orderCode) + "'";

            string[,] result = _QueryData(strSQL, DBNo);
            // Here "0" means a row was found, which blocks the push; "1" (none found) falls
            // through to the next check.
            if (result[0, 0] == "0")
            {
                RetStr[0] = "1";
                RetStr[1] = "该单号已经下推单据:" + result[1, 0] + ",请检查";
                return RetStr;
            }
            else if (result[0, 0] == "-1")
            {
                RetStr[0] = "-1";
                RetStr[1] = "校验单据下推信息失败,请重试";
                this.InLog("出库订单:" + orderCode + "下推", result[0, 1], operatorCode, DBNo);
                return RetStr;
            }

            // The push is only allowed while the source header has ustatus '2' or 'L'; the message
            // names these as partly shipped or zeroed.
            strSQL = "select ordercode from so_order_h where ordercode='" + SqlText(orderCode) + "' and ustatus in ('2','L')";

            result = _QueryData(strSQL, DBNo);
            // The meaning is inverted compared with the first check: finding no qualifying header
            // is the failure case.
            if (result[0, 0] == "1")
            {
                RetStr[0] = "1";
                RetStr[1] = "该单号尚未【部分出库】或【划零】，无法下推,请检查";
                return RetStr;
            }
            else if (result[0, 0] == "-1")
            {
                RetStr[0] = "-1";
                RetStr[1] = "校验单据出库信息失败,请重试";
                this.InLog("出库单:" + orderCode + "查询", result[0, 1], operatorCode, DBNo);
                return RetStr;
            }

            // Looks for at least one line whose ordered quantity exceeds its shipped quantity,
            // with a null outnum counted as 0. For example, ordernum 10 with outnum 10 does not
            // match, while 10 with outnum 6 or null does.
            strSQL = "select ordercode from so_order_b where ordercode='" + SqlText(orderCode) + "' and ordernum - isnull(outnum,0) >0";

            result = _QueryData(strSQL, DBNo);
            // No line with a remaining quantity means there is nothing to push, so the method
            // stops before any insert.
            if (result[0, 0] == "1")
            {
                RetStr[0] = "1";
                RetStr[1] = "该单号无出库差异，无法下推,请检查";
                return RetStr;
            }
            else if (result[0, 0] == "-1")
            {
                RetStr[0] = "-1";
                RetStr[1] = "校验单据出库差异信息失败,请重试";
                this.InLog("出库差异信息:" + orderCode + "查询", result[0, 1], operatorCode, DBNo);
                return RetStr;
            }

            List<string> SQLList = new List<string>();
            // Copies the header row from so_order_h_receive into a new header whose ordercode is
            // the trimmed source code plus '-1'. Order, receipt and entry date and time come from
            // dbo.getdatetime, the maker is the operator, ustatus is '1', the hz date and time
            // fields are blanked and y_ordercode keeps the source code.
            strSQL = "insert into so_order_h_receive (warehousecode,ordercode,custcode,billtype,orderdate,ordertime,prearrivaldate,receiptdate,receipttime,hzdate,hztime,isurgent,applicantcode,applicantname,auditorcode,auditorname,makercode,makername,hstatus,ostatus,printstatus,iprintcount,ustatus,REMARK,ownercode,erp_corp,erp_warehouseid,erp_ordercode,erp_coopordercode,shopid,sendflag,erp_orderID,hz_token,hz_date,hz_time,hz_man,gather_waveno,closeman,closedate,closetime,shortstatus,sflag,mtype,hdcode,outtype,platcode,ispay,isgetself,isFromDS,fqtime,sendname,pmt_order,fqman,audittime,fqcode,fqdate,deliverycode,deptno,type,Ownercode_in,erp_warehouseid_in,supplierCode,custname,remark_receive,BusinessType,province,city,area,street,address,receiver,phone,FBillTypeID,sendflag_cancel,sendtime_cancel,money,sendflag_in,FTransferBizType,senddate,sendtime,sender,senderphone,auditman,auditdate,auditman_fan,auditdate_fan,audittime_fan,printtype,carcode,driver,drivertel,hzstatus,y_erp_corp,ydDate,ydTime,ydMan,groupcode,y_billtype,y_ordercode,custname_new,city_new)         \r\n              select warehousecode,dbo.trim(ordercode) + '-1',custcode,billtype,dbo.getdatetime('date'),dbo.getdatetime('time'),prearrivaldate,dbo.getdatetime('date'),dbo.getdatetime('time'),'' hzdate,'' hztime,isurgent,applicantcode,applicantname,auditorcode,auditorname,'" + SqlText(operatorCode) + "',dbo.getusername_F('" + SqlText(operatorCode) + "'),hstatus,ostatus,printstatus,iprintcount,'1',REMARK,ownercode,erp_corp,erp_warehouseid,erp_ordercode,erp_coopordercode,shopid,sendflag,erp_orderID,hz_token,'' hz_date,'' hz_time,hz_man,gather_waveno,closeman,closedate,closetime,shortstatus,sflag,mtype,hdcode,outtype,platcode,ispay,isgetself,isFromDS,fqtime,sendname,pmt_order,fqman,audittime,fqcode,fqdate,deliverycode,deptno,type,Ownercode_in,erp_warehouseid_in,supplierCode,custname,remark_receive,BusinessType,province,city,area,street,address,receiver,phone,FBillTypeID,sendflag_cancel,sendtime_cancel,money,sendflag_in,FTransferBizType,senddate,sendtime,sender,senderphone,auditman,auditdate,auditman_fan,auditdate_fan,audittime_fan,printtype,carcode,driver,drivertel,hzstatus,y_erp_corp,ydDate,ydTime,ydMan,groupcode,y_billtype,ordercode,custname_new,city_new from so_order_h_receive where ordercode = '" + SqlText(orderCode) + "'";

            SQLList.Add(strSQL);

            // Copies detail lines into the '-1' order, keeping only receive lines whose ID is the
            // ini_ID of a so_order_b line with quantity still open. ordernum is replaced by that
            // open amount, matched on ordercode, erp_orderbid and invcode. For example, ordernum
            // 10 and outnum 6 give 4, and 10 with a null outnum gives 10.
            strSQL = " insert into so_order_b_receive (ordercode,invcode,invname,unitcode,rprice,ordernum,nmoney,producenum,storagecode,erp_orderbid,erp_corp,erp_warehouseid,hdcodeb_ID,p_shop_id,p_product_id,clflag,ini_ID,bproducedate,eproducedate,subordercode,pmt_order,cost_freight,nprice,taxrate,taxprice,yunitcode,yordernum,expirydate,invspec,barcode,erp_warehousename_in,erp_warehouseid_in,erp_corp_in,bomcode_so,F_invcode,pushnum,y_erp_corp,y_erp_warehouseid,y_producedate,y_expirydate,producedate,orderbid_pre,producenum_pre) \r\n              select dbo.trim(ordercode) + '-1',invcode,invname,unitcode,rprice,(select ordernum - isnull(outnum,0) from so_order_b where ordercode = so_order_b_receive.ordercode and erp_orderbid = so_order_b_receive.erp_orderbid and invcode = so_order_b_receive.invcode),nmoney,producenum,storagecode,erp_orderbid,erp_corp,erp_warehouseid,hdcodeb_ID,p_shop_id,p_product_id,clflag,ini_ID,bproducedate,eproducedate,subordercode,pmt_order,cost_freight,nprice,taxrate,taxprice,yunitcode,yordernum,expirydate,invspec,barcode,erp_warehousename_in,erp_warehouseid_in,erp_corp_in,bomcode_so,F_invcode,pushnum,y_erp_corp,y_erp_warehouseid,y_producedate,y_expirydate,producedate,orderbid_pre,producenum_pre from so_order_b_receive where ordercode = '" + SqlText(orderCode) + "' and ID in (select ini_ID from so_order_b where ordercode = so_order_b_receive.ordercode and ordernum - isnull(outnum,0) > 0)";

            SQLList.Add(strSQL);

            // Both inserts are passed together in one ExecSQLS call, header first and lines
            // second.
            RetStr = this.ExecSQLS(SQLList.ToArray(), DBNo);
            // The raw database error is only written to the log through InLog; the caller receives
            // a generic retry message and ExecSQLS's status code.
            if (RetStr[0] != "0")
            {
                this.InLog("下推出库订单", RetStr[1], operatorCode, DBNo);
                RetStr[1] = "下推出错,请重试";
            }

            return RetStr;
        }

        #region 盘点任务创建接口
        /// <summary>
        /// Creates a fresh CheckTaskFunction for each call and passes its result through
        /// StringArrayToArray, so the web method can return a jagged string[][].
        /// </summary>
        [WebMethod]
        public string[][] GetOccupyCheckTask_Bom(string warehouseCode, string areaCode, string toolCode, string orderDate, string operatorCode, string DBNo)
        {
            CheckTaskFunction RteCheck = new CheckTaskFunction();
            return StringArrayToArray(RteCheck.GetOccupyCheckTask_Bom(warehouseCode, areaCode, toolCode, orderDate, operatorCode, DBNo));
        }

        /// <summary>
        /// Same delegation pattern as GetOccupyCheckTask_Bom, using the same six inputs.
        /// </summary>
        [WebMethod]
        public string[][] GetNewCheckTask_Bom(string warehouseCode, string areaCode, string toolCode, string orderDate, string operatorCode, string DBNo)
        {
            CheckTaskFunction RteCheck = new CheckTaskFunction();
            return StringArrayToArray(RteCheck.GetNewCheckTask_Bom(warehouseCode, areaCode, toolCode, orderDate, operatorCode, DBNo));
        }

        /// <summary>
        /// Returns CheckTaskFunction's array unchanged.
        /// </summary>
        [WebMethod]
        public string[] ReleaseCheckTask_Bom(string warehouseCode, string groupCode, string DBNo)
        {
            CheckTaskFunction RteCheck = new CheckTaskFunction();
            return RteCheck.ReleaseCheckTask_Bom(warehouseCode, groupCode, DBNo);
        }

        /// <summary>
        /// Not a web method. Returns the check lines of one order, location and group whose status
        /// is '0' or '1', as the raw _QueryData grid with the status flag in cell [0,0].
        /// </summary>
        public string[,] GetVouchDetail_Bom(string warehouseCode, string OrderCode, string storageCode, string groupCode, string operatorCode, string DBNo)
        {
            string strSQL;

            // Status '0' is shown as not yet counted and '1' as counted; any other value is shown
            // as-is. Column 10 is a count of the lines in the same order, location and group that
            // are still '0', repeated on every row. num is cast to float before it is returned.
            strSQL = "select id, dbo.getinvname(invcode), dbo.getinvspec(invcode), dbo.GetUnitName(dbo.GetUnitCode(invcode)), case when status='0' then '未盘点' when status='1' then '已盘点' else status end, producedate, expirydate, dbo.Getqualityday(invcode),cast(num as float),dbo.GetInvCtrstatus(warehousecode,invcode),(select count(*) from wh_stock_checkvouch_bom where warehousecode =a.warehousecode and ordercode = a.ordercode and storagecode=a.storagecode and groupCode=a.groupCode and status='0' ),(select top 1 drawingno from bd_inventoryinfo where invcode=a.invcode),dbo.GetQualityDayNum(warehousecode,invcode) as QualityDayNum,producenum from wh_stock_checkvouch_bom a where warehousecode='" + SqlText(warehouseCode) + "' and ordercode='" + SqlText(OrderCode) + "' and storagecode='" + SqlText(storageCode) + "' and groupcode ='" + SqlText(groupCode) + "' and status in ('0','1')";

            return this._QueryData(strSQL, DBNo);
        }

        /// <summary>
        /// 获取盘点明细
        /// </summary>
        [WebMethod]
        public string[] GetCheckTaskDetail_Bom(string warehouseCode, string groupCode, string DBNo)
        {
            CheckTaskFunction RteCheck = new CheckTaskFunction();
            return RteCheck.GetCheckTaskDetail_Bom(warehouseCode, groupCode, DBNo);
        }

        /// <summary>
        /// Saves one counted line: it checks that the line exists, then overwrites quantity,
        /// production date, expiry, batch and who/when, and marks it status '1'. A failed existence
        /// query returns "-1" without logging, while a failed update is logged first.
        /// </summary>
        [WebMethod]
        public string[] UpdateVouch_Bom(string warehouseCode, string orderCode, string ID, string num, string produceDate, string expiryDate, string produceNum, string groupCode, string operatorCode, string DBNo)
        {
            string[] RetStr = new string[2];
            string strSQL;

            // The row is identified by warehouse, order and ID together, so an ID from another
            // order gives "1" (not found).
            strSQL = "select id from wh_stock_checkvouch_bom where warehousecode ='" + SqlText(warehouseCode) + "' and ordercode='" + SqlText(orderCode) + "' and id='" + SqlText(ID) + "'";
            string[,] result = _QueryData(strSQL, DBNo);
            if (result[0, 0] == "1")
            {
                RetStr[0] = "1";
                RetStr[1] = "盘点明细不存在,请检查";
                return RetStr;
            }
            else if (result[0, 0] == "-1")
            {
                RetStr[0] = "-1";
                RetStr[1] = "校验盘点明细失败,请重试";
                return RetStr;
            }

            // num is written as a quoted string, and the same warehouse, order and ID filter as
            // the check above limits which row changes.
            strSQL = "update wh_stock_checkvouch_bom set num='" + SqlText(num) + "',producedate='" + SqlText(produceDate) + "',expirydate='" + SqlText(expiryDate) + "',producenum='" + SqlText(produceNum) + "',status='1',doman='" + SqlText(operatorCode) + "',dodate=dbo.getdatetime('date'),dotime=dbo.getdatetime('time') where warehousecode ='" + SqlText(warehouseCode) + "' and ordercode='" + SqlText(orderCode) + "' and id='" + SqlText(ID) + "'";

            // On success the method returns ExecSQL's array as-is, so the caller sees ExecSQL's
            // own slot 0 and slot 1.
            RetStr = this.ExecSQL(strSQL, DBNo);
            if (RetStr[0] != "0")
            {
                this.InLog("盘点明细保存", RetStr[1], operatorCode, DBNo);
                RetStr[0] = "-1";
                RetStr[1] = "保存失败,请重试";
                return RetStr;
            }

            return RetStr;
        }

        /// <summary>
        /// Resolves a scanned barcode to an item and returns a twelve-slot array. On one match,
        /// slot 0 is "0" and slots 1–11 are the eleven item columns; "A" means the barcode matched
        /// several items, "1" means no item and "-1" means a query error. If a status is none of
        /// these, slot 0 is left null.
        /// </summary>
        public string[] GetCheckVouchInvcodeInfo(string warehouseCode, string barCode, string invCode, string DBNo)
        {
            string[] RetStr = new string[12];
            RF.PubFunction PubFunc = new RF.PubFunction();
            string InvCodeFilter = string.Empty;
            // A non-empty invCode limits matches to the items returned by dbo.GetInvcodeChild for
            // it. The same filter is applied both to the barcode lookup and to the item query
            // below.
            if (invCode != string.Empty)
            {
                InvCodeFilter = InvCodeFilter + " and invcode in (select invcode from dbo.GetInvcodeChild('" + SqlText(invCode) + "'))";
            }
            // The grid from GetInvcodeByBarcode has a header row plus one row per matching item.
            string[,] result = PubFunc.GetInvcodeByBarcode(barCode, InvCodeFilter, DBNo);
            if (result[0, 0] == "0")
            {
                // Exactly two rows means a header and one item. Three or more means the barcode
                // matched several items and goes to the "A" branch.
                if (result.GetLength(0) == 2)          //单码
                {
                    // Reads the matched item's name, unit, spec, package (cast to float) and the
                    // per-warehouse control, quality-day, control-date and three batch-property
                    // flags for that warehouse. Only the first result row is copied out.
                    string strSQL = "select top 50 invcode,dbo.getinvname(invcode),dbo.GetUnitNameByInvCode(invcode),invspec,cast(dbo.getpackage(invcode) as float) as package,dbo.GetInvCtrstatus('" + SqlText(warehouseCode) + "',invcode),dbo.Getqualitydaynum('" + SqlText(warehouseCode) + "',invcode),dbo.GetInvCtrDate('" + SqlText(warehouseCode) + "',invcode),dbo.GetIsproducenum_in_property('" + SqlText(warehouseCode) + "',invcode),dbo.GetIsproducenum_Pro_property('" + SqlText(warehouseCode) + "',invcode),dbo.GetIsproducenum_supplier_property('" + SqlText(warehouseCode) + "',invcode) from bd_inventoryinfo where invcode = '" + SqlText(result[1, 0]) + "'";
                    if (invCode != string.Empty)
                    {
                        strSQL = strSQL + " and invcode in (select invcode from dbo.GetInvcodeChild('" + SqlText(invCode) + "'))";
                    }
                    string[,] result1 = this._QueryData(strSQL, DBNo);

                    // Result columns 0–10 map in order to slots 1–11 of the return array.
                    if (result1[0, 0] == "0")
                    {
                        RetStr[0] = "0";
                        RetStr[1] = result1[1, 0];
                        RetStr[2] = result1[1, 1];
                        RetStr[3] = result1[1, 2];
                        RetStr[4] = result1[1, 3];
                        RetStr[5] = result1[1, 4];
                        RetStr[6] = result1[1, 5];
                        RetStr[7] = result1[1, 6];
                        RetStr[8] = result1[1, 7];
                        RetStr[9] = result1[1, 8];
                        RetStr[10] = result1[1, 9];
                        RetStr[11] = result1[1, 10];
                    }
                    else
                        if (result1[0, 0] == "1")
                        {
                            RetStr[0] = "1";
                            RetStr[1] = "条码无对应商品编码,请检查";
                        }
                        else
                            if (result1[0, 0] == "-1")
                            {
                                RetStr[0] = "-1";
                                RetStr[1] = result1[0, 1];
                            }
                }
                else        //重码返回码集
                {
                    // On a duplicate barcode, only cell [1,0] of the barcode result is passed
                    // back, tagged with "A".
                    RetStr[0] = "A";
                    RetStr[1] = result[1, 0];
                }
            }
            else
                if (result[0, 0] == "1")
                {
                    RetStr[0] = "1";
                    RetStr[1] = "条码无对应商品编码,请检查";
                }
                else
                    if (result[0, 0] == "-1")
                    {
                        RetStr[0] = "-1";
                        RetStr[1] = result[0, 1];
                    }

            return RetStr;
        }

        /// <summary>
        /// Entry point for adding a counted item at a location. A zero quantity first marks every
        /// still-open line of that location and order as counted with num 0. The method then always
        /// goes on to InsertCheckVouch_Bom, passing the same quantity.
        /// </summary>
        public string[] CommitVouchAdd(string warehouseCode, string orderCode, string ownerCode, string erp_warehouseid, string storageCode, string storageType, string areaCode, string toolCode, string palletCode, string invCode, decimal num, string produceDate, string expiryDate, string produceNum, string groupCode, string operatorCode, string DBNo)
        {
            string[] RetStr = new string[2];
            string strSQL = string.Empty;
            //确认无货
            if (num == 0)
            {
                string detailChecked = WmsTools.OrderStatus.ClsStatus.CheckVouckStatusNew.detailChecked;
                List<string> SQLList = new List<string>();
                // This update has no item, pallet or group filter: every line with status '0' for
                // this warehouse, location and order is set to status '1' with quantity 0.
                strSQL = "update WH_STOCK_CHECKVOUCH_Bom set status='1',num=0 where warehousecode = '" + SqlText(warehouseCode) + "' and storagecode = '" + SqlText(storageCode) + "' and ordercode = '" + SqlText(orderCode) + "' and status = '0'";

                SQLList.Add(strSQL);

                // Only this single statement is executed, through ExecSQL; an error aborts with
                // "-1" and the database message appended.
                RetStr = this.ExecSQL(strSQL, DBNo);
                if (RetStr[0] != "0")
                {
                    RetStr[0] = "-1";
                    RetStr[1] = "确认无货出错,请重试" + RetStr[1];
                    return RetStr;
                }
            }

            // The arguments are passed by position and follow InsertCheckVouch_Bom's order
            // (produceDate, produceNum, expiryDate), not this method's order. invCode is passed
            // twice, so the real item code stored equals the item code.
            return InsertCheckVouch_Bom(warehouseCode, orderCode, ownerCode, erp_warehouseid, storageCode, storageType, palletCode, invCode, produceDate, produceNum, expiryDate, num, areaCode, toolCode, invCode, operatorCode, groupCode, DBNo);
        }

        //提交盘点明细
        public string[] InsertCheckVouch_Bom(string warehouseCode, string orderCode, string ownerCode, string erp_warehouseid, string storageCode, string storageType, string palletCode, string invCode, string produceDate, string produceNum, string expiryDate, decimal num, string areaCode, string toolCode, string invCodeReal, string operatorCode, string groupCode, string DBNo)
        {
            // Inserts one new check line after a series of checks, each of which returns "1" with
            // a message on failure: the owner must not clash; the location's item or batch mix is
            // checked according to storageType; the order must exist; the BOM is looked up; and no
            // identical open line may already exist. Query errors here also return "1", not "-1".
            string strSQL = string.Empty;
            string[] RetStr = new string[2];
            // The new line is inserted with this group status constant as its status value.
            string groupChecked = WmsTools.OrderStatus.ClsStatus.CheckVouckStatusNew.groupChecked;
            //检查明细是否存在其他货主
            strSQL = "select top 1 ownercode from  WH_STOCK_CHECKVOUCH_Bom where warehousecode = '" + SqlText(warehouseCode) + "' and storagecode = '" + SqlText(storageCode) + "' and ordercode = '" + SqlText(orderCode) + "' and status = '0' and ownercode<>'" + SqlText(ownerCode) + "'";
            // Any open line on the same location and order with a different owner blocks the
            // insert, so a location holds only one owner's open lines.
            string[,] result = _QueryData(strSQL, DBNo);
            if (result[0, 0] == "0")
            {
                RetStr[0] = "1";
                RetStr[1] = "该库位已有其他货主的盘点明细，若需要更改货主，请先删除已盘点明细";
                return RetStr;
            }

            #region 如果盘点类型是 单品 ，则校验该单上是否存在非该商品的其他设置为该属性的明细
            strSQL = "select top 1 invcode from WH_STOCK_CHECKVOUCH_Bom where warehousecode = '" + SqlText(warehouseCode) + "' and storagecode = '" + SqlText(storageCode) + "' and ordercode = '" + SqlText(orderCode) + "' and status = '0'";
            // type01 blocks any other item, or the same item with a different production date,
            // expiry or batch, at the location. Null columns compare as '', so a null date matches
            // an empty produceDate.
            if (storageType == WmsTools.OrderStatus.ClsStatus.StorageType.type01)
            {
                strSQL = strSQL + " and ((invcode != '" + SqlText(invCode) + "') or ((invcode = '" + SqlText(invCode) + "') and (isnull(producedate,'') != '" + SqlText(produceDate) + "' or  isnull(expirydate,'') != '" + SqlText(expiryDate) + "' or  isnull(producenum,'') != '" + SqlText(produceNum) + "')))";
            }
            else if (storageType == WmsTools.OrderStatus.ClsStatus.StorageType.type02)
            {
                // type02 applies the type01 rule only to lines on the same pallet, so different
                // pallets at one location may hold different items.
                strSQL = strSQL + " and palletCode = '" + SqlText(palletCode) + "' and ((invcode != '" + SqlText(invCode) + "') or ((invcode = '" + SqlText(invCode) + "') and (isnull(producedate,'') != '" + SqlText(produceDate) + "' or  isnull(expirydate,'') != '" + SqlText(expiryDate) + "' or  isnull(producenum,'') != '" + SqlText(produceNum) + "')))";
            }
            else if (storageType == WmsTools.OrderStatus.ClsStatus.StorageType.type04)
            {
                // type04 only blocks the same item with a different batch or dates; other items
                // may share the location.
                strSQL = strSQL + " and ((invcode = '" + SqlText(invCode) + "') and (isnull(producedate,'') != '" + SqlText(produceDate) + "' or  isnull(expirydate,'') != '" + SqlText(expiryDate) + "' or  isnull(producenum,'') != '" + SqlText(produceNum) + "'))";
            }

            // type05 skips the mix check completely. Any storageType other than 01, 02, 04 or 05
            // runs the base query with no extra filter, so any open line at the location blocks
            // the insert, and the error message stays empty.
            if (storageType == WmsTools.OrderStatus.ClsStatus.StorageType.type05)
            {
                //散货盘点，单库位可盘点单品和非单品的货品
            }
            else
            {
                result = this._QueryData(strSQL, DBNo);
                if (result[0, 0] == "0")
                {
                    string strErrMsg = string.Empty;
                    if (storageType == WmsTools.OrderStatus.ClsStatus.StorageType.type01)
                    {
                        strErrMsg = "该库位存在其他商品或该商品的其他批号效期的盘点明细,请删除后再重试";
                    }
                    else if (storageType == WmsTools.OrderStatus.ClsStatus.StorageType.type02)
                    {
                        strErrMsg = "该库位该托盘存在其他商品或该商品的其他批号效期的盘点明细,请删除后再重试";
                    }
                    else if (storageType == WmsTools.OrderStatus.ClsStatus.StorageType.type04)
                    {
                        strErrMsg = "该库位存在该商品的其他批号效期的盘点明细,请删除后再重试";
                    }

                    // The message is chosen by storageType; an unlisted type gives an empty
                    // message with status "1".
                    RetStr[0] = "1";
                    RetStr[1] = strErrMsg;
                    return RetStr;
                }
                else
                    if (result[0, 0] == "-1")
                    {
                        RetStr[0] = "1";
                        RetStr[1] = "校验盘点明细出错,请重试";
                        return RetStr;
                    }
            }
            #endregion

            string CheckType = string.Empty;
            string DeptCode = string.Empty;
            // Check type and department are copied from the first line already in this order, so
            // an order with no lines at all is reported as not existing.
            strSQL = "select checktype,deptcode from WH_STOCK_CHECKVOUCH_Bom where ordercode='" + SqlText(orderCode) + "' and warehousecode = '" + SqlText(warehouseCode) + "'";
            result = this._QueryData(strSQL, DBNo);
            // "1" and "-1" are both turned into status "1", each with its own message.
            if (result[0, 0] == "0")
            {
                CheckType = result[1, 0];
                DeptCode = result[1, 1];
            }
            else
                if (result[0, 0] == "1")
                {
                    RetStr[0] = "1";
                    RetStr[1] = "盘点单号" + orderCode + "不存在，请检查";
                    return RetStr;
                }
                else
                {
                    RetStr[0] = "1";
                    RetStr[1] = "查询部门信息失败,请重试";
                    return RetStr;
                }

            #region 查询BomCode及Invcode_f
            string Bomcode = string.Empty;
            string Invcode_f = string.Empty;
            // Looks up the parent item and BOM code for invCode as a child item. No match leaves
            // both values empty and the insert goes ahead; only a query error stops here.
            strSQL = "select BomCode,Invcode_f from v_BomInfo where Invcode_c='" + SqlText(invCode) + "' ";
            result = this._QueryData(strSQL, DBNo);
            if (result[0, 0] == "0")
            {
                Bomcode = result[1, 0];
                Invcode_f = result[1, 1];
            }
            else if (result[0, 0] == "-1")
            {
                RetStr[0] = "1";
                RetStr[1] = "查询Bom信息失败,请重试";
                return RetStr;
            }
            #endregion

            // An exact duplicate is an open line with the same item, location, pallet, production
            // date, expiry and batch; null columns are compared as ''.
            strSQL = " select id from WH_STOCK_CHECKVOUCH_Bom where warehousecode = '" + SqlText(warehouseCode) + "' and invcode = '" + SqlText(invCode) + "' and storagecode = '" + SqlText(storageCode) + "' and isnull(palletcode,'') = '" + SqlText(palletCode) + "' and isnull(producedate,'') = '" + SqlText(produceDate) + "' and  isnull(expirydate,'') = '" + SqlText(expiryDate) + "' and  isnull(producenum,'') = '" + SqlText(produceNum) + "' and status = '0'";
            result = this._QueryData(strSQL, DBNo);
            // A duplicate is rejected only when the result grid has more than two cells; a "1"
            // result builds the insert below.
            if (result[0, 0] == "0")
            {
                if (result.Length > 2)
                {
                    RetStr[0] = "1";
                    RetStr[1] = "该单品相同批号效期的盘点明细已存在,请直接修改数量";
                    return RetStr;
                }
            }
            else
                if (result[0, 0] == "1")
                {
                    // Dates come from SQL Server getdate(), with style 23 (yyyy-mm-dd) and style
                    // 108 (hh:mi:ss). invCodeReal fills both barcode and invcode. num is
                    // concatenated unquoted as a numeric literal, e.g. 12.5 gives ,12.5,.
                    strSQL = " insert into  WH_STOCK_CHECKVOUCH_Bom(warehousecode"
                                                               + ",ownercode"
                                                               + ",ordercode"
                                                               + ",dodate"
                                                               + ",areacode"
                                                               + ",toolcode"
                                                               + ",storagecode"
                                                               + ",palletcode"
                                                               + ",barcode"
                                                               + ",invcode"
                                                               + ",producedate"
                                                               + ",expirydate"
                                                               + ",producenum"
                                                               + ",num"
                                                               + ",doman"
                                                               + ",dotime"
                                                               + ",status"
                                                               + ",groupcode"
                                                               + ",erp_warehouseid"
                                                               + ",checktype"
                                                               + ",deptcode"
                                                               + ",bomcode"
                                                               + ",invcode_f"
                                                               + ") Values ('"
                                                               + SqlText(warehouseCode)
                                                               + "','" + SqlText(ownerCode)
                                                               + "','" + SqlText(orderCode)
                                                               + "',convert(varchar(10),getdate(),23)"
                                                               + ",'" + SqlText(areaCode)
                                                               + "','" + SqlText(toolCode)
                                                               + "','" + SqlText(storageCode)
                                                               + "','" + SqlText(palletCode)
                                                               + "','" + SqlText(invCodeReal)
                                                               + "','" + SqlText(invCodeReal)
                                                               + "','" + SqlText(produceDate)
                                                               + "','" + SqlText(expiryDate)
                                                               + "','" + SqlText(produceNum)
                                                               + "'," + num
                                                               + ",'" + SqlText(operatorCode)
                                                               + "',convert(varchar(8),getdate(),108)"
                                                               + ",'" + groupChecked + "'"
                                                               + ",'" + SqlText(groupCode)
                                                               + "','" + SqlText(erp_warehouseid)
                                                               + "','" + SqlText(CheckType)
                                                               + "','" + SqlText(DeptCode)
                                                               + "','" + SqlText(Bomcode)
                                                               + "','" + SqlText(Invcode_f)
                                                               + "')";
                }
                else
                    if (result[0, 0] == "-1")
                    {
                        RetStr[0] = "1";
                        RetStr[1] = "校检盘点信息失败,请重试";
                        return RetStr;
                    }

            // Whatever strSQL holds at this point is executed. A failure is reported as "1"
            // without logging.
            string[] ret = this.ExecSQL(strSQL, DBNo);
            if (ret[0] != "0")
            {
                RetStr[0] = "1";
                RetStr[1] = "提交盘点信息出错,请重试";
                return RetStr;
            }

            // On success only slot 0 is set to "0"; slot 1 stays null.
            RetStr[0] = "0";
            return RetStr;
        }

        /// <summary>
        /// 该库位盘点无货_RF
        /// </summary>
        [WebMethod]
        public string[] CommitZero_Bom(string warehouseCode, string orderCode, string storageCode, string groupCode, string operatorCode, string DBNo)
        {
            string[] RetStr = new string[2];
            string strSQL;

            // Any line at this location, order and group with a status other than '0' or '1' means
            // it has already been confirmed, which blocks marking the location empty.
            strSQL = "select status from WH_STOCK_CHECKVouch_Bom where ordercode='" + SqlText(orderCode) + "' and groupcode='" + SqlText(groupCode) + "' and storagecode='" + SqlText(storageCode) + "' and warehousecode='" + SqlText(warehouseCode) + "' and status not in ('0','1')";
            string[,] result = this._QueryData(strSQL, DBNo);
            if (result[0, 0] == "0")
            {
                RetStr[0] = "1";
                RetStr[1] = "该库位存在已确认的盘点明细,无法盘成无货,请检查";
                return RetStr;
            }
            else
                if (result[0, 0] == "-1")
                {
                    RetStr[0] = "-1";
                    this.InLog("划零信息查询", result[0, 1], operatorCode, DBNo);
                    RetStr[1] = "校验盘点明细出错,请检查";
                    return RetStr;
                }

            // Sets every line of this order, group and location to status '1' with quantity 0,
            // stamping the operator and date/time.
            strSQL = "update WH_STOCK_CHECKVouch_Bom set status='1',num=0,doman='" + SqlText(operatorCode) + "',dodate=dbo.getdatetime('date'),dotime=dbo.getdatetime('time') where ordercode='" + SqlText(orderCode) + "' and groupcode='" + SqlText(groupCode) + "' and storagecode='" + SqlText(storageCode) + "' and warehousecode='" + SqlText(warehouseCode) + "'";
            RetStr = this.ExecSQL(strSQL, DBNo);
            if (RetStr[0] != "0")
            {
                RetStr[0] = "-1";
                this.InLog("提交无货", RetStr[1], operatorCode, DBNo);
                RetStr[1] = "提交失败,请重试";
                return RetStr;
            }

            RetStr[0] = "0";
            return RetStr;
        }

        /// <summary>
        /// Final confirmation for a group. It refuses if any of the group's lines is still '0',
        /// then submits two updates in one ExecSQLS call and reports "0" or "1", appending the
        /// database message on failure.
        /// </summary>
        public string[] ConfirmCheckTaskFinal_Bom(string warehouseCode, string groupCode, string operatorCode, string DBNo)
        {
            List<string> SQLList = new List<string>();
            string[] RetStr = new string[2];
            string strSQL;

            // Lines are limited to orders that have a WH_STOCK_CHECKTASK_Bom row for this
            // warehouse and group, and to lines that carry the group code themselves.
            strSQL = "select id from WH_STOCK_CHECKVOUCH_Bom where warehousecode = '" + SqlText(warehouseCode) + "' and ordercode in (select ordercode from WH_STOCK_CHECKTASK_Bom where warehousecode = WH_STOCK_CHECKVOUCH_Bom.warehousecode and groupcode='" + SqlText(groupCode) + "') and status = '0' and groupcode ='" + SqlText(groupCode) + "'";
            string[,] result = _QueryData(strSQL, DBNo);
            if (result[0, 0] == "0")
            {
                RetStr[0] = "1";
                RetStr[1] = "存在未盘点的明细,请检查";
                return RetStr;
            }
            else
                if (result[0, 0] == "-1")
                {
                    RetStr[0] = "1";
                    RetStr[1] = "校验盘点明细出错,请重试";
                    this.InLog("校验盘点明细", result[0, 1], operatorCode, DBNo);
                    return RetStr;
                }

            strSQL = "update WH_STOCK_CHECKVOUCH_Bom set status = '1' where warehousecode = '" + SqlText(warehouseCode) + "' and ordercode in (select ordercode from WH_STOCK_CHECKTASK_Bom where warehousecode = WH_STOCK_CHECKVOUCH_Bom.warehousecode and groupcode='" + SqlText(groupCode) + "') and status = '1' and groupcode ='" + SqlText(groupCode) + "'";
            SQLList.Add(strSQL);

            // Moves the group's check tasks from status '1' to '2'; tasks in any other status are
            // left alone.
            strSQL = "update WH_STOCK_CHECKTASK_Bom set status = '2' where warehousecode = '" + SqlText(warehouseCode) + "' and groupcode='" + SqlText(groupCode) + "' and status = '1'";
            SQLList.Add(strSQL);

            // Both updates are passed together, vouch lines first and tasks second.
            string[] ret = this.ExecSQLS(SQLList.ToArray(), DBNo);
            if (ret[0] == "0")
            {
                RetStr[0] = "0";
                RetStr[1] = "确认成功";
                return RetStr;
            }
            else
            {
                RetStr[0] = "1";
                RetStr[1] = "确认失败,请重试!" + ret[1];
            }

            return RetStr;
        }
        #endregion

        #region 盘点单中转到关账转其他接口
        /// <summary>
        /// 盘点差异汇总(生成关账单) 
        /// </summary>
        /// <param name="p_warehousecode">仓库编码</param>
        /// <param name="p_ordercode">单号</param>
        /// <param name="p_makercode">关账人</param>
        /// <param name="remark">备注</param>
        [WebMethod]
        public string[] CheckDifference_SH(string p_warehousecode, string p_ordercode, string p_makercode, string remark, string DBNo,string Language)
        {
            string[] RetStr = new string[2];
            // Creates a new create_checkdifference for each call and returns CyHZ_New's array
            // unchanged, including the Language value.
            HZ.盘点.盘点差异汇总.create_checkdifference newcheckfifference = new HZ.盘点.盘点差异汇总.create_checkdifference();
            RetStr = newcheckfifference.CyHZ_New(p_warehousecode, p_ordercode, p_makercode, remark, DBNo,Language);
            return RetStr;
        }
        #endregion

        #region 盘差汇总单
        /// <summary>
        /// 盘差汇总单确认 按盘差处理 生成调整入库/调整出库单
        /// </summary>
        /// <param name="warehousecode">仓库</param>
        /// <param name="ordercode">盘差汇总单</param>
        /// <param name="userID">当前登录用户工号</param>
        /// <param name="DBNo">数据库标识</param>
        [WebMethod]
        public string[] Confirm_CY(string warehousecode, string ordercode, string userID, string DBNo) 
        {
            string[] RetStr = new string[2];
            // Delegates to a new create_checkbill and returns its Confirm_CY result as-is.
            HZ.盘点.盘点单汇总.create_checkbill com = new HZ.盘点.盘点单汇总.create_checkbill();
            RetStr = com.Confirm_CY(warehousecode, ordercode, userID, DBNo);
            return RetStr;
        }
        #endregion

        #region 盘点单中转其他接口
        /// <summary>
        /// 盘差汇总单撤销 
        /// </summary>
        /// <param name="warehousecode">仓库编码</param>
        /// <param name="ordercode">单号</param>
        /// <param name="p_makercode">关账人</param>
        [WebMethod]
        public string[] ReCheck_ZTCY(string warehousecode, string ordercode, string vouchID, string p_makercode, string DBNo)
        {
            string[] RetStr = new string[2];
            // Uses the same class as CheckDifference_SH but calls ZTCY_ReCheck, which adds vouchID
            // and has no Language value.
            HZ.盘点.盘点差异汇总.create_checkdifference newcheckfifference = new HZ.盘点.盘点差异汇总.create_checkdifference();
            RetStr = newcheckfifference.ZTCY_ReCheck(warehousecode, ordercode, vouchID, p_makercode, DBNo);
            return RetStr;
        }
        #endregion

        #region 盘点任务撤销接口
        /// <summary>
        /// 取消盘点任务 
        /// </summary>
        /// <param name="p_warehousecode">仓库编码</param>
        /// <param name="p_ordercode">单号</param>
        /// <param name="p_makercode">关账人</param>
        /// <param name="userID">工号</param>
        [WebMethod]
        public string[] Cancel_CheckTask_SH(string p_warehousecode, string p_ordercode, string p_makercode, string userID, string DBNo,string Language)
        { 
            string[] RetStr = new string[2];
            // Delegates to cancel_checktask.DoHZ_SH, passing both p_makercode and userID.
            HZ.盘点.盘点其他处理.cancel_checktask newcancelcheck = new HZ.盘点.盘点其他处理.cancel_checktask();
            RetStr = newcancelcheck.DoHZ_SH(p_warehousecode, p_ordercode, p_makercode, userID, DBNo,Language);
            return RetStr;
        }
        #endregion
        #region 复盘功能  ReadZone
        /// <summary>
        /// 复盘任务
        /// </summary>
        /// <param name="p_warehousecode">仓库编码</param>
        /// <param name="p_ordercode">盘点单单号</param>
        /// <param name="p_storagecode">库位编码</param>
        /// <param name="userID">制单人员工号</param>
        /// <param name="DBNo">库标识</param>
        [WebMethod]
        public string[] Re_CheckVouch_SH(string p_warehousecode, string p_ordercode, string p_storagecode, string DBNo, string userID, string Language)
        {
            string[] RetStr = new string[2];
            // The delegate's parameter order puts userID before DBNo, the reverse of this method's
            // own signature, so the arguments are reordered here.
            HZ.盘点.盘点其他处理.re_checkvouch newrecheck = new HZ.盘点.盘点其他处理.re_checkvouch();
            RetStr = newrecheck.DoHZ_SH(p_warehousecode, p_ordercode, p_storagecode, userID, DBNo, Language);
            return RetStr; 
        }
        #endregion
        #region  创建移库任务api_RF  接口
        /// <summary>
        /// 移库单生成移库任务（仓库货品价值归属转移用） 
        /// </summary>
        [WebMethod]
        public string[] CreateMoveTask_ErpwarehouseID(
                                                      string warehouseCode
                                                    , string ownerCode
                                                    , string invCode
                                                    , string ystoragecode
                                                    , string ypalletcode
                                                    , string nstoragecode
                                                    , string npalletcode
                                                    , decimal tasknum
                                                    , decimal realnum
                                                    , string makercode
                                                    , string produceDate
                                                    , string expiryDate
                                                    , string produceNum
                                                    , string nstorecodeType
                                                    , string package
                                                    , string qualityDayNum
                                                    , string DBNo
                                                    , string erp_warehouseid
                                                    , string producenum_in
                                                    , string producenum_Pro
                                                    , string producenum_supplier
                                                    , string erp_warehouseid_up)
        {
            // Passes all twenty-two arguments, in the same order, to a new create_movetask and
            // returns its result directly.
            HZ.移库.create_movetask move = new HZ.移库.create_movetask();
            return move.CreateMoveTask_ErpwarehouseID(
                                                      warehouseCode
                                                    , ownerCode
                                                    , invCode
                                                    , ystoragecode
                                                    , ypalletcode
                                                    , nstoragecode
                                                    , npalletcode
                                                    , tasknum
                                                    , realnum
                                                    , makercode
                                                    , produceDate
                                                    , expiryDate
                                                    , produceNum
                                                    , nstorecodeType
                                                    , package
                                                    , qualityDayNum
                                                    , DBNo
                                                    , erp_warehouseid
                                                    , producenum_in
                                                    , producenum_Pro
                                                    , producenum_supplier
                                                    , erp_warehouseid_up
                                                    );
        }

        #endregion
    }
}
