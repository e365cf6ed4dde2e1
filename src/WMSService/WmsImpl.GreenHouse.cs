/*
 * Runs as part of the WmsImpl web service. It copies an existing warehouse document under a newly
 * allocated number, looks up which ERP warehouses a storage location maps to, checks stocktaking
 * tasks, and handles greenhouse picking receipts and their put-away. Nearly every method returns a
 * string array: element 0 is a status ("0" success, "1" nothing found or rejected, "-1" failure)
 * and element 1 is a message or value. _QueryData results follow the same pattern, with the status
 * in cell [0,0], the error text in [0,1] and data rows starting at row 1. For put-away, a client
 * first lists a pallet's pending rows with GetInStockInfo_GreenHouse, then calls
 * CommitInStock_GreenHouse, which validates and in one transaction moves receipt rows from status
 * '1' to 't' to '2' while writing stock and summary records.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Web;
using System.Web.Services;
using WMSService.Tools;
using WmsTools.OrderStatus;
using WMSService.HZ;
using RF.ReceiptStorage;


namespace WMSService
{
    public partial class WmsImpl : WebService
    {
        #region 公共方法

        /// <summary>
        /// Copies the document whose ordercode is Key into a new document of the same kind. Type
        /// picks both the number series passed to GetFinalBillCode and the header/body tables to
        /// copy. In each table some columns are overridden: the new ordercode, a reset status, the
        /// current database date and time, and zeroed progress quantities. Type is compared
        /// case-insensitively, so "s" and "S" both copy an outbound order.
        /// </summary>
        [WebMethod]
        public string[] GetCopyStr(string warehousecode, string Type, string Key, string userID, string DBNo)
        {
            string[] strarray = new string[2];
            string sql = string.Empty;
            string strCodeType = string.Empty;
            string strYCode = string.Empty;

            // Maps the one-letter type to the code-series key. For example, "S" gives "CKC", so
            // GetFinalBillCode calls dbo.GetFinalBillCode('CKC', warehousecode).
            if (Type.ToUpper() == "S")//出库单

            {
                strCodeType = "CKC";

            }

            else if (Type.ToUpper() == "O")//采购出库

            {
                strCodeType = "OKC";

            }
            else if (Type.ToUpper() == "R")//采购入库

            {
                strCodeType = "RKC";

            }

            else if (Type.ToUpper() == "T")//生产入库

            {
                strCodeType = "TKC";

            }
            else if (Type.ToUpper() == "D")//货主调整单

            {
                strCodeType = "DBC";

            }
            else
            {
                // Any other letter stops here with status "1", before any number is allocated.
                strarray[0] = "1";
                strarray[1] = "单据类型不存在";
                return strarray;
            }


            // The new number is allocated and recorded in wh_pool_orderCode before any copying
            // starts. ta[1] holds the number only when ta[0] is "0"; otherwise ta is returned
            // unchanged.
            string[] ta = GetFinalBillCode(warehousecode, strCodeType, userID, DBNo);
            if (ta[0] != "0")
            {
                return ta;
            }
            strYCode = ta[1];
            DBTools tools = new DBTools();

            List<String> sqllist = new List<string>();
            List<TableCopyClass> tablelist = new List<TableCopyClass>();
            TableCopyClass tablecopyclass = new TableCopyClass();
            List<Copy_ColInfo> Copy_colinfolist1 = new List<Copy_ColInfo>();
            List<Copy_ColInfo> Copy_colinfolist2 = new List<Copy_ColInfo>();
            // This second chain of branches repeats the letters checked above. Because unknown
            // letters have already returned, exactly one branch runs here.
            if (Type.ToUpper() == "O")//采购出库

            {
                // GetCopy_ColInfo is given literal values, while GetCopy_ColInfo_Function is given
                // SQL expressions such as dbo.getdatetime('date'), or a column name such as
                // ordernum, which keeps the source quantity.
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo("ordercode", strYCode, "="));
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo("ustatus", "1", "="));
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo_Function("orderdate", "dbo.getdatetime('date')", "="));
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo_Function("ordertime", "dbo.getdatetime('time')", "="));
                // In this branch y_ordercode receives the new number, whereas the "S" branch
                // stores the source number Key.
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo("y_ordercode", strYCode, "="));
                // The filter is an " and ..." fragment that selects the source rows by Key, which
                // is escaped through SqlValue.
                tablecopyclass = tools.GetTableSql("so_order_h_receive", " and ordercode='" + SqlValue(Key) + "'", "", Copy_colinfolist1);
                tablelist.Add(tablecopyclass);
                Copy_colinfolist2.Add(tools.GetCopy_ColInfo("ordercode", strYCode, "="));
                Copy_colinfolist2.Add(tools.GetCopy_ColInfo_Function("ordernum", "ordernum", "="));
                Copy_colinfolist2.Add(tools.GetCopy_ColInfo_Function("outnum", "0", "="));
                tablecopyclass = tools.GetTableSql("so_order_b_receive", " and ordercode='" + SqlValue(Key) + "'", "", Copy_colinfolist2);
                tablelist.Add(tablecopyclass);
            }
            else if (Type.ToUpper() == "S")//出库单

            {
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo("ordercode", strYCode, "="));
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo("ustatus", "1", "="));
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo_Function("orderdate", "dbo.getdatetime('date')", "="));
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo_Function("ordertime", "dbo.getdatetime('time')", "="));
                // In the outbound copy, y_ordercode keeps the source order number, and IsFromERP
                // and hdcode are overridden on the new header.
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo("y_ordercode", Key, "="));
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo("IsFromERP", "Y", "="));
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo("hdcode", "null", "="));
                tablecopyclass = tools.GetTableSql("so_order_h", " and ordercode='" + SqlValue(Key) + "'", "", Copy_colinfolist1);
                tablelist.Add(tablecopyclass);
                Copy_colinfolist2.Add(tools.GetCopy_ColInfo("ordercode", strYCode, "="));
                Copy_colinfolist2.Add(tools.GetCopy_ColInfo_Function("ordernum", "ordernum", "="));
                Copy_colinfolist2.Add(tools.GetCopy_ColInfo_Function("outnum", "0", "="));
                // hdcodeb_id on the copied body rows is set to an empty string.
                Copy_colinfolist2.Add(tools.GetCopy_ColInfo("hdcodeb_id", "", "="));
                tablecopyclass = tools.GetTableSql("so_order_b", " and ordercode='" + SqlValue(Key) + "'", "", Copy_colinfolist2);
                tablelist.Add(tablecopyclass);
            }
            else if (Type.ToUpper() == "R")//采购入库

            {

                // Purchase receipts reset orderstatus to "1", receiptcount to 0 and transport
                // fields such as carcode and driver. The body's storenum becomes 0 and
                // samplestatus becomes "N".
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo("ordercode", strYCode, "="));
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo("orderstatus", "1", "="));
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo_Function("orderdate", "dbo.getdatetime('date')", "="));
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo_Function("ordertime", "dbo.getdatetime('time')", "="));
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo("tmswaveno", "null", "="));
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo("carcode", "null", "="));
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo("driver", "null", "="));
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo("sendflag", "null", "="));
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo("receiptcount", "0", "="));
                tablecopyclass = tools.GetTableSql("po_order_h", " and ordercode='" + SqlValue(Key) + "'", "", Copy_colinfolist1);
                tablelist.Add(tablecopyclass);
                Copy_colinfolist2.Add(tools.GetCopy_ColInfo("ordercode", strYCode, "="));
                Copy_colinfolist2.Add(tools.GetCopy_ColInfo_Function("ordernum", "ordernum", "="));
                Copy_colinfolist2.Add(tools.GetCopy_ColInfo_Function("storenum", "0", "="));
                Copy_colinfolist2.Add(tools.GetCopy_ColInfo("def", "", "="));
                Copy_colinfolist2.Add(tools.GetCopy_ColInfo("samplestatus", "N", "="));
                tablecopyclass = tools.GetTableSql("po_order_b", " and ordercode='" + SqlValue(Key) + "'", "", Copy_colinfolist2);
                tablelist.Add(tablecopyclass);

            }
            else if (Type.ToUpper() == "T")//生产入库

            {

                // The production-receipt branch copies the same po_order_h/po_order_b pair as "R"
                // but overrides fewer header columns. The transport fields are left as they were
                // in the source.
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo("ordercode", strYCode, "="));
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo("orderstatus", "1", "="));
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo_Function("orderdate", "dbo.getdatetime('date')", "="));
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo_Function("ordertime", "dbo.getdatetime('time')", "="));
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo("receiptcount", "0", "="));
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo("sendflag", "null", "="));
                tablecopyclass = tools.GetTableSql("po_order_h", " and ordercode='" + SqlValue(Key) + "'", "", Copy_colinfolist1);
                tablelist.Add(tablecopyclass);
                Copy_colinfolist2.Add(tools.GetCopy_ColInfo("ordercode", strYCode, "="));
                Copy_colinfolist2.Add(tools.GetCopy_ColInfo_Function("ordernum", "ordernum", "="));
                Copy_colinfolist2.Add(tools.GetCopy_ColInfo_Function("storenum", "0", "="));
                Copy_colinfolist2.Add(tools.GetCopy_ColInfo("def", "", "="));
                Copy_colinfolist2.Add(tools.GetCopy_ColInfo("samplestatus", "N", "="));
                tablecopyclass = tools.GetTableSql("po_order_b", " and ordercode='" + SqlValue(Key) + "'", "", Copy_colinfolist2);
                tablelist.Add(tablecopyclass);

            }
            else if (Type.ToUpper() == "D")//货主调整单
            {

                // The owner-adjustment copy resets Status, the send and confirm fields and doman
                // on so_transowner_h. On the body it resets realnum to 0.
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo("ordercode", strYCode, "="));
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo("Status", "1", "="));
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo_Function("orderdate", "dbo.getdatetime('date')", "="));
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo_Function("ordertime", "dbo.getdatetime('time')", "="));
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo("receiptcount", "0", "="));
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo("sendflag", "null", "="));
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo("sendtime", "null", "="));
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo("doman", "null", "="));
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo("confirmdate", "null", "="));
                Copy_colinfolist1.Add(tools.GetCopy_ColInfo("confirmtime", "null", "="));

                tablecopyclass = tools.GetTableSql("so_transowner_h", " and ordercode='" + SqlValue(Key) + "'", "", Copy_colinfolist1);
                tablelist.Add(tablecopyclass);
                Copy_colinfolist2.Add(tools.GetCopy_ColInfo("ordercode", strYCode, "="));
                Copy_colinfolist2.Add(tools.GetCopy_ColInfo("realnum", "0", "="));
                tablecopyclass = tools.GetTableSql("so_transowner_b", " and ordercode='" + SqlValue(Key) + "'", "", Copy_colinfolist2);
                tablelist.Add(tablecopyclass);
            }

            // CopyTable_Mul builds the SQL but does not run it. Element 0 is its status and
            // elements 1..n are the generated statements.
            string[] list = tools.CopyTable_Mul(tablelist, userID, DBNo, false);
            if (list[0] == "0")
            {
                // The loop starts at 1 to skip the status element.
                for (int i = 1; i < list.Length; i++)
                {
                    sqllist.Add(list[i]);
                }
            }
            else
            {
                return list;
            }

            if (sqllist.Count > 0)
            {
                // All generated statements run together through ExecSQLS. On failure the database
                // error is only logged, and the caller receives the generic "操作失败".
                strarray = ExecSQLS(sqllist.ToArray(), DBNo);
                if (strarray[0] != "0")
                {
                    InLog("复制数据失败", "错误信息:" + strarray[1], userID, DBNo);
                    strarray[1] = "操作失败";
                }
                return strarray;
            }
            else
            {
                // Reached when CopyTable_Mul reported success but produced no statements, for
                // example when no rows match Key.
                strarray[0] = "-1";
                strarray[1] = "复制失败，没有可复制的数据";
                return strarray;
            }
        }


        /// <summary>
        /// 获得最后单号
        /// </summary>
        /// <param name="warehousecode"></param>
        /// <param name="type"></param>
        /// <param name="userID"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        [WebMethod]
        public string[] GetFinalBillCode(string warehousecode, string type, string userID, string DBNo)
        {
            // Gets the next number for series type and warehouse from the database function
            // dbo.GetFinalBillCode. It then records that number in wh_pool_orderCode with the
            // current database date and time. It returns ["0", number] only when both steps
            // succeed; every failure returns "-1" with a fixed message and logs the detail.
            string[] result = new string[2];
            string sql = string.Empty;
            string[,] strarr;
            string[] ta;

            sql = "select dbo.GetFinalBillCode('" + SqlValue(type) + "','" + SqlValue(warehousecode) + "')";
            strarr = _QueryData(sql, DBNo);
            // The number is read from data row 1, column 0.
            if (strarr[0, 0] == "0")
            {
                sql = "insert into  wh_pool_orderCode(ordercode,ordertype,orderdate,warehousecode,ordertime)" +
                    "   values('" + strarr[1, 0] + "','" + SqlValue(type) + "',dbo.getdatetime('date'),'" + SqlValue(warehousecode) + "',dbo.getdatetime('time'))";
                // If this insert fails, the number read above is not returned, even though the
                // function produced it.
                ta = ExecSQL(sql, DBNo);
                if (ta[0] != "0")
                {
                    result[0] = "-1";
                    result[1] = "获取最大单号失败";
                    InLog("GetFinalBillCode失败", "错误信息:" + ta[1] + "\r\nsql语句:" + sql, userID, DBNo);
                }
                else
                {
                    result[0] = "0";
                    result[1] = strarr[1, 0];
                }
            }
            else
            {
                result[0] = "-1";
                result[1] = "获取最大单号失败";
                // strarr[0,1] carries the query error text that is logged along with the SQL.
                InLog("GetFinalBillCode失败", "错误信息:" + strarr[0, 1] + "\r\nsql语句:" + sql, userID, DBNo);
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Packs an error type and message into a new ErrorMessage without checking either value.
        /// </summary>
        public ErrorMessage GetErrorMessage(string ErrType, string ErrMsg)
        {
            ErrorMessage tempErrorMessage = new ErrorMessage();
            tempErrorMessage.ErrType = ErrType;
            tempErrorMessage.ErrMsg = ErrMsg;
            return tempErrorMessage;
        }

        [WebMethod]
        public string[][] getErpStore_StorageCode(string warehouseCode, string StorageCode, string userID, string DBNo)
        {
            // Lists the ERP warehouses mapped to the areas that contain StorageCode. Each row
            // holds the name from dbo.GetERPStoreName_f and then erp_warehouseid twice. The ERP
            // corp filter comes from the ownercode of the top 1 wh_Stock row at that location. If
            // the location holds no stock, the subquery yields no value and the comparison matches
            // no rows.
            string[][] strarray = null;
            string sql = "select distinct dbo.GetERPStoreName_f(erp_Corp,erp_warehouseid),erp_warehouseid,erp_warehouseid from BD_ERPSTORETOAREA" +
                        " where warehousecode = '" + SqlValue(warehouseCode) + "' and erp_corp = (select top 1 ownercode from wh_Stock where storagecode='" + SqlValue(StorageCode) + "') and areacode in (select areacode from bd_storageinfo where storagecode='" + SqlValue(StorageCode) + "')";
            // The result comes straight from QueryData without any status handling here.
            strarray = QueryData(sql, DBNo);
            return strarray;
        }

        [WebMethod]
        public string[][] getErpStore_StorageCode_TaskMoveGoods(string warehouseCode, string StorageCode, string ownercode, string userID, string DBNo)
        {
            // Same lookup as getErpStore_StorageCode, except that the ERP corp is the ownercode
            // supplied by the caller instead of being read from current stock at the location.
            string[][] strarray = null;
            string sql = "select distinct dbo.GetERPStoreName_f(erp_Corp,erp_warehouseid),erp_warehouseid,erp_warehouseid from BD_ERPSTORETOAREA" +
                        " where warehousecode = '" + SqlValue(warehouseCode) + "' and erp_corp ='" + SqlValue(ownercode) + "' and areacode in (select areacode from bd_storageinfo where storagecode='" + SqlValue(StorageCode) + "')";
            strarray = QueryData(sql, DBNo);
            return strarray;
        }

        [WebMethod]
        public string[] CheckPDDetail(string warehousecode, string storagecode, string ordercode, string userID, string DBNo)
        {
            // First checks wh_stock_checkvouch for rows of this order with status '0'. If any
            // exist, it returns ["1", ""] at once. Otherwise it performs the same owner and
            // ERP-warehouse lookup as GetErpStore_Storagecode_CheckTask.
            string[] result = new string[2];
            string sql = "select id from wh_stock_checkvouch where ordercode='" + SqlValue(ordercode) + "' and status ='0'";
            string[,] strarr = _QueryData(sql, DBNo);
            if (strarr[0, 0] == "0")
            {
                // The message is empty here, so callers must rely on the status "1" alone.
                result[0] = "1";
                result[1] = "";
            }
            else if (strarr[0, 0] == "1")
            {
                // Each row gives the owner from dbo.getstorageowner_CheckTask and the ERP
                // warehouse id from dbo.GetStockErpWarehouseID. Only the first row is read.
                sql = "select dbo.getstorageowner_CheckTask(storagecode,ordercode),dbo.GetStockErpWarehouseID(storagecode) from wh_stock_checktask where ordercode='" + SqlValue(ordercode) + "'";
                // An empty storagecode leaves the filter at order level, so the first task row of
                // the whole order supplies the values.
                if (storagecode != string.Empty)
                {
                    sql = sql + " and storagecode='" + SqlValue(storagecode) + "'";
                }
                strarr = _QueryData(sql, DBNo);
                if (strarr[0, 0] == "0")
                {
                    // Success widens the result to three elements: status, owner, ERP warehouse
                    // id. Failure paths keep two elements, so callers should check element 0
                    // before reading element 2.
                    result = new string[3];
                    result[0] = "0";
                    result[1] = strarr[1, 0];
                    result[2] = strarr[1, 1];
                }
                else if (strarr[0, 0] == "1")
                {
                    // A task with no matching rows still counts as success, with an empty owner
                    // and warehouse id.
                    result = new string[3];
                    result[0] = "0";
                    result[1] = "";
                    result[2] = "";
                }
                else
                {
                    result[0] = "-1";
                    result[1] = "获取库位货主、仓库信息失败";
                    InLog("获取当前盘点库位的货主、ERP仓库失败", "错误信息:" + strarr[0, 1] + "\r\nsql语句:" + sql, userID, DBNo);
                }
            }
            else
            {
                result[0] = "-1";
                result[1] = "检测盘点明细失败";
                InLog("检测是否有盘点明细失败", "错误信息:" + strarr[0, 1] + "\r\nsql语句:" + sql, userID, DBNo);
            }

            return result;
        }


        [WebMethod]
        public string[] GetErpStore_Storagecode_CheckTask(string warehousecode, string storagecode, string ordercode, string userID, string DBNo)
        {
            // Returns ["0", owner, ERP warehouse id] from the first matching stocktaking task row,
            // or ["0", "", ""] when no row matches. On query failure it returns a two-element "-1"
            // result and logs the SQL.
            string[] result = new string[2];
            string sql = string.Empty;
            sql = "select dbo.getstorageowner_CheckTask(storagecode,ordercode),dbo.GetStockErpWarehouseID(storagecode) from wh_stock_checktask where ordercode='" + SqlValue(ordercode) + "'";
            // With storagecode empty, no location filter is added and any task row of the order
            // may be used.
            if (storagecode != string.Empty)
            {
                sql = sql + " and storagecode='" + SqlValue(storagecode) + "'";
            }
            string[,] strarr = _QueryData(sql, DBNo);
            if (strarr[0, 0] == "0")
            {
                result = new string[3];
                result[0] = "0";
                result[1] = strarr[1, 0];
                result[2] = strarr[1, 1];
            }
            else if (strarr[0, 0] == "1")
            {
                result = new string[3];
                result[0] = "0";
                result[1] = "";
                result[2] = "";
            }
            else
            {
                result[0] = "-1";
                result[1] = "获取库位货主、仓库信息失败";
                InLog("获取当前盘点库位的货主、ERP仓库失败", "错误信息:" + strarr[0, 1] + "\r\nsql语句:" + sql, userID, DBNo);
            }
            return result;
        }


        [WebMethod]
        public  string[] GetInvInfo_KSHF(string warehouseCode, string invCode, string DBNo)
        {
            // Delegates to ReceiptFunction.GetInvInfo_SYLEVO with the same warehouse, item and
            // database arguments.
            ReceiptFunction tempReceiptFunction = new ReceiptFunction();
            return tempReceiptFunction.GetInvInfo_SYLEVO(warehouseCode, invCode, DBNo);
        }

        /// <summary>
        /// 温室大棚采摘入库提交
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="palletcode"></param>
        /// <param name="invCode"></param>
        /// <param name="produceDate"></param>
        /// <param name="produceNum"></param>
        /// <param name="expiryDate"></param>
        /// <param name="cl057"></param>
        /// <param name="num"></param>
        /// <param name="operatorCode"></param>
        /// <param name="qualityDayNum"></param>
        /// <param name="DBNo"></param>
        /// <param name="Language"></param>
        /// <returns></returns>
        [WebMethod]
        public string[] CommitReceipt_GreenHouse(string warehouseCode, string palletcode, string invCode, string produceDate, string produceNum, string expiryDate, string cl057, string num, string operatorCode,
            string qualityDayNum, string DBNo, string Language, string producenum_in, string producenum_pro, string producenum_sp, string inventorygroup, string containertype)
        {
            // Passes all arguments unchanged to ReceiptFunction.CommitReceipt_GreenHouse and
            // returns its result as is.
            ReceiptFunction tempReceiptFunction = new ReceiptFunction();
            return tempReceiptFunction.CommitReceipt_GreenHouse(warehouseCode, palletcode, invCode, produceDate, produceNum, expiryDate, cl057, num, operatorCode, qualityDayNum, DBNo, Language,
                                                                                                                                    producenum_in, producenum_pro, producenum_sp, inventorygroup, containertype);
        }



        [WebMethod]
        public string[][] GetInStockInfo_GreenHouse(string warehouseCode, string palletcode, string userID, string DBNo)
        {
            // Lists the pallet's pending put-away receipt rows: status '1' and bill type A or C.
            // Each row holds the production number, item name, quantity, transfer-tool name,
            // container count and ERP warehouse name. The status row is kept at index 0 when the
            // result is converted to a jagged array.
            string strSql = string.Empty;

            // Quantities are cast to float so that the text returned to the client is numeric.
            strSql = "select producenum,dbo.getinvname(invcode),cast(num as float),dbo.gettransfertool(Containertype),cast(containercnt as float),dbo.GetErpWarehouseIDName_new(erp_warehouseid,warehousecode,ownercode) " +
                            " from wh_receipt  where status='1' and billtype in ('A','C') and palletcode='" + SqlValue(palletcode) + "' and warehousecode='" + SqlValue(warehouseCode) + "'";
            string[,] strarr = _QueryData(strSql, DBNo);
            if (strarr[0, 0] == "0")
            {
                return StringArrayToArray(strarr);
            }
            else if (strarr[0, 0] == "1")
            {
                // With no rows, the status "1" row is returned with a readable message put into
                // its message cell.
                strarr[0, 1] = "该托盘没有待上架信息";
                return StringArrayToArray(strarr);
            }
            else
            {
                // The database error is saved before its cell is overwritten with the user-facing
                // text, so the log still shows the real cause.
                string errMsg = strarr[0, 1];
                strarr[0, 1] = "查询待上架任务失败";
                InLog("温室采摘入库，根据托盘获取待上架失败", "错误信息:" + errMsg + "\r\nsql语句:" + strSql, userID, DBNo);
                return StringArrayToArray(strarr);
            }
        }

        [WebMethod]
        public string[] CommitInStock_GreenHouse(string warehouseCode, string palletcode, string storagecode, string erp_warehousename, string userID, string DBNo)
        {
            // Puts a pallet's pending greenhouse receipt away at storagecode. Three checks run
            // first, and each can return early without writing anything: a pending row exists, the
            // location's area is mapped to the receipt's ERP warehouse, and CheckInStock accepts
            // the item and quantity. Only then do all writes run in one transaction. "0" is
            // returned only after the commit.
            string[] resultStr = new string[2];
            string strSql = string.Empty;
            string erp_corp = string.Empty;
            string erp_warehouseid = string.Empty;
            string expirydate = string.Empty;
            string producedate = string.Empty;
            string producenum = string.Empty;
            string producenum_in = string.Empty;
            string producenum_pro = string.Empty;
            string producenum_supplier = string.Empty;
            string inv_code = string.Empty;
            string num = string.Empty;
            string mxid = string.Empty;


            string[,] strarr;
            string[] tempStrArray;
            HzTemplet tempHzTemplet = new HzTemplet();
            #region 检查该托盘是否有待上架信息
            // Values are read from the first matching row only. The later updates and inserts act
            // on every pending row of the pallet. isnull turns missing dates and production
            // numbers into empty strings.
            strSql = "select erp_warehouseid,ownercode,isnull(expirydate,''),isnull(producedate,''),isnull(producenum,''),isnull(producenum_in,''),isnull(producenum_pro,''),isnull(producenum_supplier,'')," +
                        "invcode,num,id from wh_receipt where palletcode='" + SqlValue(palletcode) + "' and status='1' and billtype in ('A','C') and warehousecode='" + SqlValue(warehouseCode) + "'";
            strarr = _QueryData(strSql, DBNo);
            if (strarr[0, 0] == "1")
            {
                resultStr[0] = "1";
                resultStr[1] = "该托盘没有待上架信息，请扫描其他托盘";
                return resultStr;
            }
            else if (strarr[0, 0] == "-1")
            {
                resultStr[0] = "-1";
                resultStr[1] = "提交失败";
                InLog("采摘入库，检测托盘是否有待上架信息失败", "错误信息:" + strarr[0, 1] + "\r\nsql语句：" + strSql, userID, DBNo);
                return resultStr;
            }
            else
            {
                // Column order in the select: index 0 is erp_warehouseid and index 1 is ownercode,
                // which serves as the ERP corp.
                erp_corp = strarr[1, 1].ToString();
                erp_warehouseid = strarr[1, 0].ToString();
                expirydate = strarr[1, 2].ToString();
                producedate = strarr[1, 3].ToString();
                producenum = strarr[1, 4].ToString();
                producenum_in = strarr[1, 5].ToString();
                producenum_pro = strarr[1, 6].ToString();
                producenum_supplier = strarr[1, 7].ToString();
                inv_code = strarr[1, 8].ToString();
                num = strarr[1, 9].ToString();
                mxid = strarr[1, 10].ToString();
            }
            #endregion

            #region 检测库区与库位绑定关系
            // The location's area must appear in bd_erpstoretoarea for this corp, ERP warehouse
            // and warehouse. erp_warehousename is used only to build the rejection message.
            strSql = "select id from bd_erpstoretoarea where erp_corp='" + SqlValue(erp_corp) + "' and erp_warehouseid='" + SqlValue(erp_warehouseid) + "' and warehousecode='" + SqlValue(warehouseCode) + "' and areacode in (select areacode from bd_storageinfo " +
                        "where storagecode='" + SqlValue(storagecode) + "' and warehousecode='" + SqlValue(warehouseCode) + "')";
            strarr = _QueryData(strSql, DBNo);
            if (strarr[0, 0] == "1")
            {
                resultStr[0] = "1";
                resultStr[1] = "库位【" + storagecode + "】不属于库区【" + erp_warehousename + "】";
                return resultStr;
            }
            else if (strarr[0, 0] == "-1")
            {
                resultStr[0] = "-1";
                resultStr[1] = "提交失败";
                InLog("采摘入库，检测库位与ERP库区是否有对应关系失败", "错误信息:" + strarr[0, 1] + "\r\nsql语句：" + strSql, userID, DBNo);
                return resultStr;
            }
            #endregion

            #region 检测托盘序列号是否存在，以及是否绑定了物料。绑定了物料待上架物料和绑定的物料必须是同一个物料

            // storagecode is passed twice and num is passed as both quantities. decimal.Parse runs
            // outside the try block, so a non-numeric num throws to the caller instead of
            // producing a status array.
            tempStrArray = CheckInStock(warehouseCode, erp_corp, erp_warehouseid, storagecode, storagecode, "", inv_code, decimal.Parse(num), decimal.Parse(num), producenum, expirydate, "receipttype", DBNo, "zh_cn"
                                                                               , producenum_in, producenum_pro, producenum_supplier, "");
            // A rejection from CheckInStock is returned as status "1" with its own message.
            if (tempStrArray[0] != "0")
            {
                resultStr[0] = "1";
                resultStr[1] = tempStrArray[1];
                return resultStr;
            }
            #endregion


            OdbcConnEx tempTransaction = null;
            OdbcConnection tempOdbcConnection = null;
            // A null connection returns "-1" without logging.
            tempOdbcConnection = OpenConnection(DBNo);
            if (tempOdbcConnection == null)
            {
                resultStr[0] = "-1";
                resultStr[1] = "提交失败";
                return resultStr;
            }
            using (tempOdbcConnection)
            {
                if (tempOdbcConnection != null)
                {
                    tempOdbcConnection.Open();
                    // OdbcConnEx carries the transaction. Every statement below goes through it,
                    // so either all of them commit together at the end or the catch rolls them
                    // back.
                    using (tempTransaction = new OdbcConnEx(tempOdbcConnection))
                    {
                        try
                        {
                            #region 更新入库单状态
                            // Marks the pending rows with the intermediate status 't' and stamps
                            // the location, operator and date. The following inserts find these
                            // rows by status 't' plus location, operator and pallet, so this
                            // update must run first.
                            strSql = "update wh_receipt set storagecode='" + SqlValue(storagecode) + "',status='t',warestatus='t',InStockMan='" + SqlValue(userID) +
                                        "',InStockDate=dbo.getdatetime('date'),InStockTime=dbo.getdatetime('time') where palletcode='" + SqlValue(palletcode) + "' and status='1' and billtype in ('A','C') and warehousecode='" + SqlValue(warehouseCode) + "'";
                            tempTransaction.commandText = strSql;
                            tempTransaction.ExecuteScalar();
                            #endregion

                            #region 生成库存
                            // Creates one stock row per marked receipt row. tasknum and package
                            // are 0 and freezestatus is '0'. Storage type, area and shelf life are
                            // taken from database functions on the location and item.
                            strSql = "insert into wh_stock(ownercode,warehousecode,storagecode,storagetype,inbatch,invcode,num,tasknum,package,qualitydaynum,produceDate,expirydate,producenum,freezestatus,areacode,erp_warehouseid,producenum_in, producenum_pro,producenum_supplier,containertype,containercnt,ripeness,palletcode) " +
                                            "select ownercode,warehousecode,storagecode,dbo.GetStorageType_New(storagecode),inbatch,invcode,num,0,0,dbo.Getqualityday(invcode),producedate,expirydate,producenum,'0', dbo.GetAreaCodeByStorageCode(storagecode,warehousecode),erp_warehouseid," +
                                            "producenum_in, producenum_pro,producenum_supplier,containertype,containercnt,ripeness,palletcode from wh_receipt where status='t' and warestatus='t' " +
                                            "and storagecode='" + SqlValue(storagecode) + "' and InStockMan='" + SqlValue(userID) + "' and Palletcode='" + SqlValue(palletcode) + "' and warehousecode='" + SqlValue(warehouseCode) + "'";
                            tempTransaction.commandText = strSql;
                            tempTransaction.ExecuteScalar();

                            // The highest matching stock id is taken as the row just inserted.
                            // commandText is set directly here without changing strSql, so a
                            // failure at this point logs the previous insert statement.
                            tempTransaction.commandText = "select max(ID) from wh_stock where palletcode='" + SqlValue(palletcode) + "' and storagecode='" + SqlValue(storagecode) +
                                     "' and warehousecode='" + SqlValue(warehouseCode) + "' and invcode='" + SqlValue(inv_code) + "'";
                            // Builds a stock-change record that links receipt id mxid to the new
                            // stock id, with quantity num.
                            strSql = pf.GetStockChangeSQL(decimal.Parse(num), mxid, tempTransaction.GetFirstValue(), ClsStatus.TaskBillType.receiptStorage, "1");
                            tempTransaction.commandText = strSql;
                            tempTransaction.ExecuteScalar();

                            #endregion

                            #region 生成入库汇总单据
                            // Writes one po_final_h header per marked receipt row. Both billcode
                            // and ordercode take the receipt's mergecode, and the maker is the
                            // operator.
                            strSql = "insert into po_final_h(billcode,  ordercode, warehouseCode,  orderdate, billdate, billtime,custCode,  billtype,  status, printstatus, iprintcount,ownerCode,erp_corp,erp_warehouseid,dockstatus,erp_orderID,makercode,makername,ordertype,isback,zrzxcode)" +
                                           " select  mergecode,mergecode,warehousecode,dbo.getdatetime('date'),dbo.getdatetime('date'),dbo.getdatetime('time'),'',billtype,'1','N',0,ownercode,ownercode,erp_warehouseid,'N','',InStockMan,dbo.getusername_f(InStockMan),ordertype,'N',isnull(zrzxcode,'')  from wh_receipt " +
                                            "where  status='t' and warestatus='t' and storagecode='" + SqlValue(storagecode) + "' and InStockMan='" + SqlValue(userID) + "' and Palletcode='" + SqlValue(palletcode) + "' and warehousecode='" + SqlValue(warehouseCode) + "'";
                            tempTransaction.commandText = strSql;
                            tempTransaction.ExecuteScalar();

                            // The inner join with bd_inventoryinfo supplies name, spec, unit and
                            // price. A receipt row whose item is missing there gets no detail
                            // line. mxid and orderbID both hold the receipt row id.
                            strSql = "insert into po_final_b (billcode,  invCode,  invname,  invspec, unitcode, producenum,  expirydate,producedate, inprice, num,mxid,orderbID,producenum_in,producenum_pro,producenum_supplier,containertype,containercnt,ripeness,deptno,yinvcode) " +
                                          "select a.mergecode,a.invcode,b.invname,b.invspec,b.unitcode,a.producenum,a.expirydate,a.producedate,b.inprice,a.num,a.id,a.ID,a.producenum_in,a.producenum_pro,a.producenum_supplier,containertype,containercnt,ripeness,a.deptno,a.yinvcode from wh_receipt a,bd_inventoryinfo b where a.invcode=b.invcode " +
                                        "and a.status='t' and a.warestatus='t' and a.storagecode='" + SqlValue(storagecode) + "' and a.InStockMan='" + SqlValue(userID) + "' and a.Palletcode='" + SqlValue(palletcode) + "' and a.warehousecode='" + SqlValue(warehouseCode) + "'";
                            tempTransaction.commandText = strSql;
                            tempTransaction.ExecuteScalar();

                            // Moves the marked rows from 't' to the final status '2'. This
                            // finishes the update begun at the start of the transaction, so no
                            // rows stay in 't' after a commit.
                            strSql = "update wh_receipt set status='2',warestatus='2' where palletcode='" + SqlValue(palletcode) + "' and status='t' and warestatus='t' and storagecode='" + SqlValue(storagecode) +
                                     "' and InStockMan='" + SqlValue(userID) + "' and warehousecode='" + SqlValue(warehouseCode) + "'";
                            tempTransaction.commandText = strSql;
                            tempTransaction.ExecuteScalar();
                            #endregion
                            tempTransaction.Commit();
                        }
                        catch (Exception tempe)
                        {
                            // The rollback discards the status changes and inserts. The log
                            // records the failing code row from the stack trace, the exception
                            // message and the last SQL stored in strSql.
                            tempTransaction.Rollback();
                            resultStr[0] = "-1";
                            resultStr[1] = "提交失败";
                            string logMsg = "温室采摘入库提交失败,抛出异常";
                            InLog(logMsg, tempHzTemplet.getErrorRowNow(tempe.StackTrace, FileName) +
                                                            "\r\n 错误信息:" + tempe.Message + "\r\nsql语句:" + strSql, userID, DBNo);
                            return resultStr;
                        }
                    }
                }
            }
            // Reached only when the transaction committed without an exception.
            resultStr[0] = "0";
            resultStr[1] = "提交成功";
            return resultStr;
        }
    }
}
