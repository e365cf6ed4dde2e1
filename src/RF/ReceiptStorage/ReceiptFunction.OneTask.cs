/*
 * Quick receipt, confirmation and final-bill generation for warehouse inbound orders grouped under
 * a merge code, plus a kit (BOM) receipt summary. CommitReceiptOne validates the target location
 * and order, then writes a WH_RECEIPT row and adds to or creates the matching WH_STOCK row.
 * ConfirmReceiptOneTask and ConfirmDifferenceOne move the orders to Receipted, or record per-item
 * difference remarks first. CreatePoFinalHand then turns the merge's open receipts into
 * po_final_h/po_final_b bills inside one transaction and marks the orders Finish. Every method
 * returns a two-slot string array where slot 0 is a status code ("0" success, "1" business
 * refusal, "-1" system error) and slot 1 is a message or payload.
 */
namespace RF.ReceiptStorage
{
    #region using
    using System;
    using System.Web;
    using System.Net.Sockets;
    using System.Data.Odbc;
    using System.Data.OleDb;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows.Forms;
	using Newtonsoft.Json;
    #endregion

    public partial class ReceiptFunction
    {
        #region 收货操作
        /// <summary>
        ///  单页面(快速)收货
        /// </summary>
public string[] CommitReceiptOne(string warehouseCode, string palletCode, string receiptType, string mergeCode, string invCode, string produceDate, string produceNum, string expiryDate, string orderType, string cl057, int num, string customerCode, string overchargeNum, string orderNum, string erp_Corp, string erp_warehouseId, string barCode, string storageCode, string package, string qualityDayNum, string operatorCode, string DBNo, string Language,string producenum_in,string producenum_Pro, string producenum_supplier)
        {
            // Callers read slot 0 as the status code; on the success path slot 1 is never assigned
            // and stays null.
            string[] result = new string[2];//0为返回结果1为接收值

            #region 检测
            string erpstorageCode = "";//ERP库区
            string Houtai_storageCode = "";//后台库区
            string outid = "";
            string storageType = "";
            // Succeeds only if the location exists in this warehouse and its area is mapped to the
            // given ERP company and ERP warehouse. The query-result convention used throughout is:
            // cell [0,0] is "0" for rows found, "1" for no rows, "-1" for an error with the
            // message in [0,1], and data rows start at index 1.
            string SQLStr = "select top 1 storagecode,a.areacode,erp_warehouseid,storagetype from bd_storageinfo a,bd_erpstoretoarea b where a.warehousecode = b.warehousecode and a.areacode = b.areacode and storagecode ='" + SqlText(storageCode) + "' and b.erp_corp='" + SqlText(erp_Corp) + "' and b.erp_warehouseid='" + SqlText(erp_warehouseId) + "' and a.warehousecode ='" + SqlText(warehouseCode) + "'";
            string[,] SQLResult = api._QueryData(SQLStr, DBNo);
            // No rows means the location's area is not mapped to the order's ERP warehouse, so
            // this is a business refusal rather than a system error.
            if (SQLResult[0, 0] == "1")
            {

                result[0] = "1";
                result[1] = ht.GetPointInfo("Business_StorageERPNotSameToOrder", Language, DBNo);//库位与ERP不一致
                return result;

            }
            else if (SQLResult[0, 0] == "-1")
            {
                result[0] = "-1";
                ht.InLog("ReceiptFunction.CommitReceiptOne,快速收货提交，寻找库位失败", SQLResult[0, 1], operatorCode, DBNo);
                result[1] = ht.AlertFail(); //"提交收货失败，请联系管理员";
                return result;
            }
            else
            {
                erpstorageCode = SQLResult[1, 0];
                Houtai_storageCode = SQLResult[1, 1];
                // The parameter is overwritten with the database value. It cannot differ because
                // it was part of the filter, but later inserts use this copy.
                erp_warehouseId = SQLResult[1, 2];
                // The area code feeds WH_STOCK.areacode, and the storage type is copied onto a
                // newly created stock row.
                storageType = SQLResult[1, 3];
            }
            //控制这个物料存储的库位是否合法
            string[] checkStockResult = api.CheckInStock(warehouseCode, erp_Corp, erp_warehouseId, storageCode, storageCode, "", invCode, num, num, produceNum, expiryDate,"receiptone",api.g_System, Language,producenum_in,producenum_Pro,producenum_supplier, "");
            // Any non-"0" answer from the stock check is passed back to the caller as a "1"
            // refusal, carrying the check's own message.
            if (checkStockResult[0] != "0")
            {
                result[0] = "1";
                result[1] = checkStockResult[1];
                return result;
            }
            string stockID = "";
            // Stock rows are matched on location, item, production date, expiry date and batch. An
            // empty stockID after this block means no such row exists, and a new one is inserted
            // later.
            SQLStr = "select id from wh_stock where warehousecode  = '" + SqlText(warehouseCode) + "'  and storagecode  = '" + SqlText(erpstorageCode) + "' and invcode= '" + SqlText(invCode) + "' and producedate ='" + SqlText(produceDate) + "' and expirydate = '" + SqlText(expiryDate) + "' and producenum ='" + SqlText(produceNum) + "'";
            SQLResult = api._QueryData(SQLStr, DBNo);
            if (SQLResult[0, 0] == "-1")
            {
                result[0] = "-1";
                ht.InLog("ReceiptFunction.CommitReceiptOne,快速收货提交，寻找库存失败", SQLResult[0, 1], operatorCode, DBNo);
                result[1] = ht.AlertFail();//"提交收货失败，请联系管理员";
                return result;
            }
            else if (SQLResult[0, 0] != "1")
            {
                // Only the first matching row's id is kept, so additional receipts accumulate on
                // that one row.
                stockID = SQLResult[1, 0];
            }
            string billtype = string.Empty;
            string ordertypeCHeck = string.Empty;
            SQLStr = "select billtype,ordertype from  po_order_h where ordercode =(select ordercode from wh_mergebill where mergecode='" + SqlText(mergeCode) + "')";
            string[,] checkResult = api._QueryData(SQLStr, DBNo);
            if (checkResult[0, 0] == "0")
            {
                billtype = checkResult[1, 0];
                // The order type passed in by the caller is replaced by the type stored on the
                // order header, so the receipt row always carries the header's value.
                orderType = checkResult[1, 1];
            }
            else if (checkResult[0, 0] == "1")
            {
                result[0] = "1";
                // The merge code is inserted into a localized message template at {0}.
                result[1] = string.Format(ht.GetPointInfo("Business_MergeCodeNotExists", Language, DBNo), mergeCode); //"合单号:{0}在系统中找不到，请检查"
                return result;
            }
            else
            {
                result[0] = "-1";
                ht.InLog("ReceiptFunction.CommitReceiptOne,快速收货提交，根据合单单号获取入库订单的billtype失败", checkResult[0, 1], operatorCode, DBNo);
                result[1] = ht.AlertFail(); //"提交收货失败，请联系管理员";
                return result;
            }

            try
            {
                using (OdbcConnection conn = api.OpenConnection(DBNo))
                {
                    // When OpenConnection returns null, the whole block is skipped and the method
                    // returns an array whose two slots are both null.
                    if (conn != null)
                    {
                        conn.Open();
                        using (WMSService.OdbcConnEx cmd = new WMSService.OdbcConnEx(conn))
                        {
                            try
                            {

                                string receiveID = "";
                                // The receipt is written with status '1', which CreatePoFinalHand
                                // later selects as open, and with an empty pallet code. Date
                                // styles 23, 108 and 120 give yyyy-mm-dd, hh:mi:ss, and the first
                                // ten characters of yyyy-mm-dd hh:mi:ss, so inbatch is the date.
                                // num and orderNum are spliced in unquoted as numeric literals.
                                cmd.commandText = " insert into WH_RECEIPT(warehousecode,mergecode,palletcode,barcode,invcode,num,ordernum,expirydate,producedate,producenum,operatorcode,status, ordertype,ownercode,warestatus,erp_warehouseid,erp_corp,receipttype,dodate,dotime,inbatch,storagecode,iscross,billtype) values ('" + SqlText(warehouseCode) + "','" + SqlText(mergeCode) + "','','" + SqlText(barCode) + "','" + SqlText(invCode) + "'," + num + "," + orderNum + ",'" + SqlText(expiryDate) + "','" + SqlText(produceDate) + "','" + SqlText(produceNum) + "','" + SqlText(operatorCode) + "','1','" + SqlText(orderType) + "','" + SqlText(erp_Corp) + "','2','" + SqlText(erp_warehouseId) + "','" + SqlText(erp_Corp) + "','1',convert(varchar(10),getdate(),23),convert(varchar(10),getdate(),108),convert(varchar(10),getdate(),120),'" + SqlText(erpstorageCode) + "','Y','" + SqlText(billtype) + "')";
                                cmd.ExecuteScalar();
                                cmd.commandText = "select @@identity";
                                // @@identity returns the last identity generated on this
                                // connection. It must be read right after the insert, before the
                                // stock insert produces another identity.
                                receiveID = cmd.GetFirstValue();
                                if (stockID == "")
                                {
                                    // A new stock row starts with tasknum 0 and freezestatus '0'.
                                    // package and qualityDayNum are spliced in unquoted, so they
                                    // must be numeric text.
                                    cmd.commandText = "insert into WH_STOCK(ownercode,warehousecode,storagecode,palletcode,storagetype,inbatch,invcode,num,tasknum,package,qualitydaynum,producedate,expirydate,producenum,freezestatus,areacode)values( '" + SqlText(erp_Corp) + "','" + SqlText(warehouseCode) + "','" + SqlText(erpstorageCode) + "','','" + SqlText(storageType) + "',convert(varchar(10),getdate(),120),'" + SqlText(invCode.Trim()) + "'," + num + ",0," + package + "," + qualityDayNum + ",'" + SqlText(produceDate) + "','" + SqlText(expiryDate) + "','" + SqlText(produceNum) + "','0','" + SqlText(Houtai_storageCode) + "') ";
                                    cmd.ExecuteScalar();
                                    cmd.commandText = "select @@identity";
                                    outid = cmd.GetFirstValue();
                                    // The snapshot links the receipt id to the new stock id. The
                                    // final "1" flags a newly created stock row, while the update
                                    // branch passes "0".
                                    cmd.commandText = pf.GetStockChangeSQL(num, receiveID, outid, WmsTools.OrderStatus.ClsStatus.TaskBillType.receiptStorage, "1");//记录快照
                                    cmd.ExecuteScalar();


                                }
                                else
                                {
                                    // Stock is incremented in place; for example, an existing num
                                    // of 40 plus a receipt of 10 gives 50.
                                    cmd.commandText = "update wh_stock set num = num+ " + num + " where id =" + stockID + "";

                                    cmd.ExecuteScalar();
                                    cmd.commandText = pf.GetStockChangeSQL(num, receiveID, stockID, WmsTools.OrderStatus.ClsStatus.TaskBillType.receiptStorage, "0");//记录快照
                                    cmd.ExecuteScalar();

                                }
                                result[0] = "0";
                                // Both the receipt insert and the stock change are committed
                                // together. Any exception before this point rolls both back in the
                                // catch block.
                                cmd.Commit();
                            }
                            catch (Exception e)
                            {
                                cmd.Rollback();
                                result[0] = "-1";
                                ht.InLog("检测托盘信息失败,抛出异常", ht.getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message, operatorCode, DBNo);
                                result[1] = ht.AlertFail();//"系统错误无法读取托盘信息";
                                return result;
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // The outer handler catches failures raised outside the inner try, such as opening
                // the connection.
                result[0] = "-1";
                ht.InLog("检测托盘信息失败,抛出异常", ht.getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, operatorCode, DBNo);
                result[1] = ht.AlertFail();
                return result;
            }
            #endregion
            return result;
        }



        /// <summary>
        /// 快速收货确认任务
        /// </summary>
        public string[] ConfirmReceiptOneTask(string warehouseCode, string mergeCode, string operatorCode, string DBNo)
        {
            string[] result = new string[2];
            // Any non-"0" status from the order check is returned unchanged, before any difference
            // check runs.
            result = CheckOrderStatus(warehouseCode,mergeCode, operatorCode, DBNo);
            if (result[0] != "0")
            {
                return result;
            }

            List<Dictionary<string, object>> getOrderReceiptinfoRes = GetOrderReceiptInfo(warehouseCode, mergeCode, DBNo);
            if (getOrderReceiptinfoRes != null)
            {
                // Only the first element of the info list is examined, and its errNO decides the
                // branch.
                string errNO = pf.GetDictionaryValue(getOrderReceiptinfoRes[0], "errNO");
                string errMsg = pf.GetDictionaryValue(getOrderReceiptinfoRes[0], "errMsg");
                if (errNO == "0")
                {

                    // "A" tells the caller there are receiving differences to resolve, so the
                    // order status is not updated on this path.
                    result[0] = "A";
                    // Loads the distinct difference remarks configured for the warehouse so the
                    // caller can offer them as choices.
                    string[,] getSaveRes = api._QueryData("select distinct remark from BD_RECEIVINGDIFFERENCE where warehousecode = '" + warehouseCode + "'", DBNo);
                    if (getSaveRes[0, 0] == "0")
                    {
                        // The array is resized to the result's row count, and slot 0, which
                        // corresponds to the header row, holds "A". For example, three remarks
                        // produce ["A", r1, r2, r3]. If the query finds no rows, the original
                        // two-slot array is returned with slot 0 set to "A".
                        result = new string[getSaveRes.GetLength(0)];
                        result[0] = "A";
                        for (int t = 1; t < getSaveRes.GetLength(0); t++)
                        {
                            result[t] = getSaveRes[t, 0];
                        }
                    }
                    return result;

                }
                else if (errNO == "-1")
                {
                    result[0] = errNO;
                    result[1] = errMsg;
                    return result;
                }
            }

            //更新订单的状态
            string ConfirmRes = " update PO_ORDER_H set orderstatus = '" + WmsTools.OrderStatus.ClsStatus.PoOrderStatus.Receipted + "',receiptcount = isnull(receiptcount,0) + 1 from PO_ORDER_H a Where exists (select ordercode from WH_MERGEBILL where warehousecode = a.warehousecode  and mergecode = '" + SqlText(mergeCode) + "' and ordercode = a.ordercode) and orderstatus = '" + WmsTools.OrderStatus.ClsStatus.PoOrderStatus.Confirmed + "'";
            // This runs when the info list is null or errNO is neither "0" nor "-1". Only orders
            // of the merge that are still Confirmed move to Receipted, and receiptcount increases
            // by one.
            result = api.ExecSQL(ConfirmRes, DBNo);
            return result;
        }


        /// <summary>
        /// Applies caller-chosen difference remarks to order lines and then continues with
        /// ConfirmReceiptTask, whose result is returned as is.
        /// </summary>
        public string[] ConfirmDifferenceOne(string warehouseCode, string mergeCode, string json, string operatorCode, string DBNo)
        {
            string[] result = new string[2];

            List<string> sqlList = new List<string>();
            // The JSON must be an array of objects with string values under "remark" and
            // "invCode". Deserialization runs before the try block, so malformed JSON throws to
            // the caller instead of yielding "-1".
            List<Dictionary<string, string>> paraMap = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(json);
            try
            {
                foreach (Dictionary<string, string> map in paraMap)
                {
                    // Each entry sets the def column on every line with that item code across all
                    // orders of the merge. Duplicate item codes in the JSON produce repeated
                    // updates, and the last one in the list wins.
                    string sql = "update PO_ORDER_B set def = '" + SqlText(map["remark"]) + "' Where invcode = '" + SqlText(map["invCode"]) + "' and ordercode in  (select ordercode from WH_MERGEBILL where warehousecode = '" + SqlText(warehouseCode) + "' and mergecode = '" + SqlText(mergeCode) + "')";
                    sqlList.Add(sql);
                }
                // All updates are sent as one batch. A non-"0" result stops the method before the
                // task confirmation runs.
                result = api.ExecSQLS(sqlList.ToArray(), DBNo);
                if (result[0] != "0")
                {
                    return result;
                }
                return ConfirmReceiptTask(warehouseCode,mergeCode, operatorCode, DBNo);
            }
            catch (Exception e)
            {
                result[0] = "-1";
                // A missing "remark" or "invCode" key throws inside the loop and ends up here with
                // a generic retry message.
                result[1] = "提交出错,请重试";
                ht.InLog("检测托盘信息失败,抛出异常", ht.getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message, operatorCode, DBNo);

            }
            return result;
        }

        /// <summary>
        /// 生成入库单并结束收货任务
        /// </summary>
        public string[] CreatePoFinalHand(string warehouseCode, string mergeCode, string operatorCode, string DBNo)
        {
            string[] result = new string[2];
            string orderCode = string.Empty;
            string custCode = string.Empty;
            // Only the first order row of the merge is used, so when a merge holds several orders
            // the bill header references the first one and its customer.
            string getOrderSql = "select orderCode,(select custcode from po_order_h where warehousecode = a.warehousecode and ordercode = a.ordercode) from wh_mergebill a where warehousecode = '" + SqlText(warehouseCode) + "' and mergecode = '" + SqlText(mergeCode) + "'";
            string[,] getOrdernRes = api._QueryData(getOrderSql, DBNo);
            if (getOrdernRes[0, 0] == "0")
            {
                orderCode = getOrdernRes[1, 0];
                custCode = getOrdernRes[1, 1];
            }
            else if (getOrdernRes[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "没有可确认的订单信息";
                return result;

            }
            else if (getOrdernRes[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "校验订单信息出错,请重试" + getOrdernRes[0, 1];
                return result;
            }

            // Status '-' is included so that receipts left in the intermediate state are still
            // counted as open.
            string getSqlCheckPoFinalRes = "select invcode from wh_receipt where warehousecode = '" + SqlText(warehouseCode) + "' and mergecode = '" + SqlText(mergeCode) + "' and status in ('1','-')";
            string[,] poFinalRes = api._QueryData(getSqlCheckPoFinalRes, DBNo);
            if (poFinalRes[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "没有可确认的组盘明细";
                return result;
            }
            else if (poFinalRes[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "校验组盘信息出错,请重试" + poFinalRes[0, 1];
                return result;
            }

            using (OdbcConnection conn = api.OpenConnection(DBNo))
            {
                if (conn != null)
                {
                    conn.Open();
                    using (WMSService.OdbcConnEx cmd = new WMSService.OdbcConnEx(conn))
                    {
                        try
                        {

                            // Every statement below runs in this transaction; each exit path
                            // either rolls back or commits.
                            cmd.BeginTraction();

                            // Open receipts are first moved to '-' so that the grouping queries
                            // and the final update act on exactly this set, even if new status '1'
                            // rows arrive meanwhile.
                            cmd.commandText = "update wh_receipt set status='-' where warehouseCode='" + SqlText(warehouseCode) + "' and status='1' and  mergecode ='" + SqlText(mergeCode) + "'    ";
                            cmd.ExecuteScalar();


                            string getSupplierSql = "select distinct erp_corp,erp_warehouseid from  wh_receipt where warehousecode = '" + SqlText(warehouseCode) + "' and mergecode = '" + SqlText(mergeCode) + "' and status='-'";
                            // A null list indicates the query failed, while an empty list means
                            // nothing is left to summarize.
                            List<Hashtable> getSupplierInfoList = cmd.QueryData(getSupplierSql);
                            if (getSupplierInfoList == null)
                            {
                                cmd.Rollback();
                                conn.Close();
                                result[0] = "1";
                                result[1] = "汇总出错,请查看日志文件";
                                return result;
                            }
                            else if (getSupplierInfoList.Count == 0)
                            {
                                cmd.Rollback();
                                conn.Close();
                                // With nothing to summarize, the status marks are rolled back and
                                // success is still reported.
                                result[0] = "0";
                                result[1] = "汇总成功";

                                return result;
                            }

                            // One final bill is created for each distinct pair of ERP company and
                            // ERP warehouse among the marked receipts.
                            foreach (Hashtable getSupplierInfoHas in getSupplierInfoList)
                            {


                                //开始汇总商品信息
                                string erp_corp = pf.IfNull(getSupplierInfoHas["erp_corp"]);
                                string erp_warehouseid = pf.IfNull(getSupplierInfoHas["erp_warehouseid"]);

                                // Quantities are summed per item, production date, expiry date and
                                // batch. For example, two receipts of 10 and 5 for the same item
                                // and batch become one bill line with num 15.
                                string getInvInfoSql = "select distinct invcode,erp_corp,erp_warehouseid,producedate,expirydate,producenum,sum(num) AS num from wh_receipt where warehousecode = '" + SqlText(warehouseCode) + "' and mergeCode = '" + SqlText(mergeCode) + "' and status='-' and erp_corp = '" + SqlText(erp_corp) + "' and erp_warehouseid = '" + SqlText(erp_warehouseid) + "' group by invcode,expirydate,producenum,erp_corp,erp_warehouseid,producedate";
                                List<Hashtable> getInvInfoSqlRes = cmd.QueryData(getInvInfoSql);
                                if (getInvInfoSqlRes == null)
                                {
                                    cmd.Rollback(); conn.Close();
                                    result[0] = "1";
                                    result[1] = "汇总出错,请查看日志文件";
                                    return result;
                                }
                                else if (getInvInfoSqlRes.Count == 0)
                                {
                                    cmd.Rollback(); conn.Close();
                                    result[0] = "0";
                                    result[1] = "汇总成功";

                                    return result;
                                }

                                // The counter ensures the header is inserted only once per group,
                                // before that group's first line.
                                int i = 0;//单头标识
                                // A fresh bill code is requested for each group. If that fails,
                                // the whole transaction, including earlier groups, is rolled back.
                                string[] saltRes = api.GetFinalBillCode(warehouseCode, "FRK", operatorCode, DBNo);
                                if (saltRes[0] != "0")
                                {
                                    cmd.Rollback();
                                    conn.Close();
                                    result[0] = "-1";
                                    result[1] = "确认失败:" + saltRes[1];
                                    return result;
                                }
                                foreach (Hashtable getInvInfoHas in getInvInfoSqlRes)
                                {
                                    string invcode = pf.IfNull(getInvInfoHas["invcode"]);
                                    string num = pf.IfNull(getInvInfoHas["num"]);
                                    string producedate = pf.IfNull(getInvInfoHas["producedate"]);
                                    string expirydate = pf.IfNull(getInvInfoHas["expirydate"]);
                                    string producenum = pf.IfNull(getInvInfoHas["producenum"]);


                                    if (i == 0)
                                    {
                                        // Placeholders {3} to {5} are not used in the template
                                        // because those date columns come from getdate(). erp_corp
                                        // fills both ownerCode and erp_corp, the bill type and
                                        // status are "1", the print status is "N", and the print
                                        // count is "0".
                                        cmd.commandText = string.Format
                                        (
                                            "insert into po_final_h(billcode,  ordercode, warehouseCode,  orderdate, billdate, billtime,custCode,  billtype,  status, printstatus, iprintcount,ownerCode,erp_corp,erp_warehouseid,dockstatus,erp_orderID,isFromDS,makercode) values ('{0}', '{1}', '{2}',convert(varchar(10),getdate(),23), convert(varchar(10),getdate(),23), convert(varchar(10),getdate(),108), '{6}', '{7}', '{8}', '{9}', '{10}', '{11}', '{12}', '{13}', '{14}', '{15}', '{16}','{17}')",
                                            saltRes[1], orderCode, warehouseCode, string.Empty, string.Empty, string.Empty, custCode, "1", "1", "N", "0", erp_corp, erp_corp, erp_warehouseid, "N", string.Empty, "N",operatorCode
                                        );
                                        cmd.ExecuteScalar();
                                    }

                                    ++i;

                                    // Name, spec and unit come from database functions on the item
                                    // code, so placeholders {2} to {4} are unused. The price is
                                    // written as 0.
                                    cmd.commandText = string.Format
                                    (
                                        "insert into po_final_b (billcode,  invCode,  invname,  invspec, unitcode, producenum,  expirydate,producedate, inprice, num,erp_order_bid)  values ('{0}', '{1}', dbo.getinvname('" + invcode + "'), dbo.getinvspec('" + invcode + "'), dbo.getunitcode('" + invcode + "'), '{5}', '{6}', '{7}', '{8}', '{9}', '{10}')",
                                        saltRes[1], invcode, string.Empty, string.Empty, string.Empty, producenum, expirydate, producedate, 0, num, string.Empty
                                    );
                                    cmd.ExecuteScalar();

                                }
                            }



                            // After the bills are written, the marked receipts become status '2',
                            // which removes them from later open-receipt checks.
                            cmd.commandText = "update wh_receipt set status='2' where warehousecode = '" + SqlText(warehouseCode) + "' and mergecode = '" + SqlText(mergeCode) + "' and status='-' ";
                            cmd.ExecuteScalar();

                            //更新订单的状态
                            cmd.commandText = " update PO_ORDER_H set orderstatus = '" + WmsTools.OrderStatus.ClsStatus.PoOrderStatus.Finish + "',receiptcount = isnull(receiptcount,0) + 1 from PO_ORDER_H a Where exists (select ordercode from WH_MERGEBILL where warehousecode = a.warehousecode  and mergecode = '" + SqlText(mergeCode) + "' and ordercode = a.ordercode) and orderstatus = '" + WmsTools.OrderStatus.ClsStatus.PoOrderStatus.Confirmed + "'";
                            cmd.ExecuteScalar();
                            cmd.Commit();
                            result[0] = "0";
                            result[1] = "确认成功";
                        }
                        catch (Exception e)
                        {
                            // The rollback also reverts the '-' marks, leaving the receipts open
                            // for a retry.
                            cmd.Rollback(); conn.Close();
                            result[0] = "-1";
                            result[1] = "确认失败";
                            ht.InLog("检测托盘信息失败,抛出异常", ht.getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message, operatorCode, DBNo);
                            return result;
                        }
                    }
                }
            }
            // Reached after a commit, or when OpenConnection returned null, in which case both
            // slots are null.
            return result;

        }
        #endregion

        #region 组套自动组盘
        /// <summary>
        /// 组套自动组盘
        /// </summary>
        /// <param name="warehousecode"></param>
        /// <param name="userID"></param>
        /// <param name="mergecode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetZTinfo(string warehousecode, string userID, string mergecode, string DBNo)
        {
            // Builds, for each kit item received under a merge code, a JSON card listing its
            // components with their received quantities. It also computes how many complete kits
            // the receipts could form.
            string[] result = new string[2];
            WMSService.HZ.HzTemplet mm = new WMSService.HZ.HzTemplet();
            // Maps each parent (kit) item code to the number of complete kits the received
            // components allow.
            Dictionary<string, decimal> dic = new Dictionary<string, decimal>();
            List<Dictionary<string, object>> cellList = new List<Dictionary<string, object>>();
            Dictionary<string, object> cellInfo = null;
            string sql = string.Empty;
            #region 库存查询
            // For each kit, this divides each component's received total by its quantity per kit,
            // floors the result, and takes the minimum. For example, a kit needing 2 of A and 3 of
            // B, with 7 A and 10 B received, gives min(3, 3) = 3. A component with nothing
            // received gives 0.
            sql = "select  a.Invcode_f,min(floor(isnull(b.num,0)/isnull(a.Num,0))) from "
                + "   v_BomInfo a "
                + "  left join  "
                + "   (select  bomcode_receipt,invcode,sum(isnull(num,0)) as num from  v_Receipt_Status0 where mergecode='" + SqlText(mergecode) + "' group by invcode,bomcode_receipt) b "
                + "  on  b.BomCode_receipt=a.BomCode and a.Invcode_c=b.invcode "
                + "  group by a.Invcode_f";
            string[,] sqlQuery = api._QueryData(sql, DBNo);
            if (sqlQuery[0, 0] == "0")
            {
                for (int i = 1; i < sqlQuery.GetLongLength(0); i++)
                {
                    // GROUP BY yields one row per parent, so Add does not see duplicate keys here.
                    dic.Add(sqlQuery[i, 0], decimal.Parse(sqlQuery[i, 1]));
                }
            }
            else
            {
                if (sqlQuery[0, 0] == "1")
                {
                    result[0] = "1";
                    result[1] = "未查询到组套商品对应的收货信息";
                    return result;
                }
                else
                {
                    result[0] = "-1";
                    result[1] = "查询组套商品收货信息失败，请检查";
                    // Query failures are also written to the order operation log. If that write
                    // fails too, both error texts are appended to the message.
                    sql = mm.GetOrderOpationSQL(mergecode, "组套订单组盘信息确认", "查询组套商品收货信息失败", userID, warehousecode);
                    string[] execResult = api.ExecSQL(sql, DBNo);
                    if (execResult[0] != "0")
                    {
                        result[0] = "-1";
                        result[1] = result[1] + "  记录系统错误信息失败,本次错误信息为:" + sqlQuery[0, 1] + " 记录错误信息失败的错误为:" + execResult[1];
                    }
                    return result;
                }
            }
            #endregion

            #region 计算应收数量和差异
            // The same join, row by row: parent code and name, component code and name, quantity
            // per kit, and received quantity. Ordering by parent then component keeps each kit's
            // rows contiguous, which the grouping loop below relies on.
            sql = "select  a.Invcode_f,dbo.GetInvName(a.Invcode_f) as name1,Invcode_c as  lbl1,dbo.GetInvName(Invcode_c) as txt1,cast(isnull(a.num,0) as float) ,cast(isnull(b.num,0) as float) "
                  + " from "
                  + "   v_BomInfo a "
                  + "left join  "
                  + " (select  bomcode_receipt,invcode,sum(isnull(num,0)) as num from  v_Receipt_Status0 where mergecode='" + SqlText(mergecode) + "' group by invcode,bomcode_receipt) b "
                  + "on  b.BomCode_receipt=a.BomCode and a.Invcode_c=b.invcode "
                  + "order by a.Invcode_f, a.Invcode_c";
            string[,] queryRes = api._QueryData(sql, DBNo);
            if (queryRes[0, 0] == "0")
            {
                #region 分析数据并转换
                string bomCodef = string.Empty;
                string invCodef = string.Empty;
                string invName1 = string.Empty;
                string invCode = string.Empty;
                string invName = string.Empty;
                decimal need = new decimal(0);
                decimal have = new decimal(0);
                decimal pirScale = new decimal(0);     //匹配到的比例数字 分母
                int cellIndex = 1;
                for (int i = 1; i < queryRes.GetLongLength(0); i++)
                {
                    invCodef = queryRes[i, 0];
                    invName1 = queryRes[i, 1];
                    invCode = queryRes[i, 2];
                    invName = queryRes[i, 3];
                    need = decimal.Parse(queryRes[i, 4]);
                    have = decimal.Parse(queryRes[i, 5]);
                    pirScale = dic[invCodef];
                    // A change of parent code closes the previous card and starts a new one, with
                    // component numbering reset to 1.
                    if (bomCodef == string.Empty || bomCodef != invCodef)
                    {
                        if (cellInfo != null)
                        {
                            cellList.Add(cellInfo);
                        }

                        bomCodef = invCodef;
                        cellIndex = 1;

                        cellInfo = new Dictionary<string, object>();
                    }
                    else
                    {
                        //添加物料种类名
                        cellInfo["title"] = invName1;
                    }
                    // Components are stored under numbered keys lbl1/txt1/num1, lbl2/txt2/num2 and
                    // so on. The num value is the received quantity, not the quantity needed.
                    cellInfo.Add("lbl" + cellIndex, invCode);
                    cellInfo.Add("txt" + cellIndex, invName);
                    cellInfo.Add("num" + cellIndex, have);
                    cellIndex++;

                    // The last row closes the final card, since no later parent change will flush
                    // it. For example, rows P1/A, P1/B and P2/C produce two cards: P1 with
                    // components 1 and 2, and P2 with component 1.
                    if (i == queryRes.GetLongLength(0) - 1)
                    {
                        cellList.Add(cellInfo);
                    }
                }
                #endregion
            }
            else
            {
                if (queryRes[0, 0] == "1")
                {
                    result[0] = "1";
                    result[1] = "没有查询到待确认的组盘信息，请检查";
                    return result;
                }
                else
                {
                    result[0] = "-1";
                    result[1] = "查询到待确认的组盘信息失败";
                    sql = mm.GetOrderOpationSQL(mergecode, "组套订单组盘信息确认", "查询到待确认的组盘信息失败", userID, warehousecode);
                    string[] execResult = api.ExecSQL(sql, DBNo);
                    if (execResult[0] != "0")
                    {
                        result[0] = "-1";
                        result[1] = result[1] + "  记录系统错误信息失败,本次错误信息为:" + queryRes[0, 1] + " 记录错误信息失败的错误为:" + execResult[1];
                    }
                    return result;
                }
            }
            #endregion
            result[0] = "0";
            // The list of cards is serialized as a JSON array of objects and returned in slot 1
            // with status "0".
            string value=JsonConvert.SerializeObject(cellList);
            result[1] = value;
            return result;
        }
        #endregion
    }
}
