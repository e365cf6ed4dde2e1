/*
 * Records goods receipts for a merge code, whether by pallet or as returned goods put straight
 * into a storage location, and then confirms the orders behind that merge code. Every method
 * returns a string array whose first element is a result code: "0" for success, "1" for a business
 * rejection and "-1" for a failure, with "A" and "E" coming from some steps. The query results
 * read here carry their status in [0,0], an error text in [0,1] and data from row 1 on.
 * CommitReceipt_FB first runs all of its checks and only then executes its queued SQL statements
 * as one batch. ConfirmReceiptTask_FB requires CheckOrderStatus_FB to pass, and its "A" reply
 * leads to ConfirmDifference_FB, which stores the chosen remarks and then runs the confirmation
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WmsTools.OrderStatus;
using System.Data.Odbc;
using System.Globalization;
using Newtonsoft.Json;
using WMSService;
using WMSService.HZ;
using WmsTools;

namespace RF.ReceiptStorage
{
    //收货功能调用类
    public partial class ReceiptFunction
    {
        #region 单个商品

        /// <summary>
        /// 单个托盘单个商品
        /// </summary>
        /// <param name="warehouseCode">仓库</param>
        /// <param name="receiptType">收货类型</param>
        /// <param name="mergeCode">单号</param>
        /// <param name="invCode">商品编码</param>
        /// <param name="num">数量</param>
        /// <param name="customerCode">Z3供应商</param>
        /// <param name="overchargeNum">超收数量</param>
        /// <param name="orderNum">订单数量</param>
        /// <param name="erp_Corp">货主</param>
        /// <param name="erp_warehouseId">仓库</param>
        /// <param name="barCode">条码</param>
        /// <param name="operatorCode">操作人</param>
        /// <param name="BomCode">BOM类型</param>
        /// <param name="DBNo">订单库位</param>
        /// <param name="Language">语种</param>
        /// <returns>执行结果</returns>
        public string[] CommitReceipt_FB(string warehouseCode, string palletCode, string receiptType, string mergeCode, string invCode, string produceDate, string produceNum, string expiryDate, string orderType, string cl057, string num, string customerCode, string overchargeNum, string orderNum, string erp_Corp, string erp_warehouseId, string barCode, string operatorCode, string SN, string SNType, string ID, string DBNo, string Language, string BomCode,string producenum_in,string producenum_pro,string producenum_sp)
        {
            // Three slots, because on success index 2 carries the strategy 074 value back to the
            // caller.
            string[] res = new string[3];
            string backUpMergeCode = string.Empty;
            // Collects every write so that nothing reaches the database until all checks have
            // passed; the list is executed in order by one ExecSQLS call at the end.
            List<string> _Sqls = new List<string>();
            // Daily stock check gate; any result other than "0" is handed back unchanged.
            string[] chk = api.CheckStockEveryDay(warehouseCode, operatorCode, DBNo);
            if (chk[0] != "0")
            {
                return chk;
            }
            res = CheckPalletcodeStatus(warehouseCode, palletCode, receiptType, mergeCode, invCode, produceNum, expiryDate, DBNo, false);
            // "E" is not a rejection: res[1] then holds a SQL statement, which is queued here and
            // runs in the same batch as the receipt writes.
            if (res[0] == "E")
            {
                _Sqls.Add(res[1]);
            }
            else if (res[0] != "0")
            {
                return res;
            }

            #region 获取CL098分步式收货和快速收货控制
            string CL098 = string.Empty;
            // A "-1" reply aborts; a "1" reply is treated as the strategy not being set and
            // defaults to "1"; any other reply supplies the value in [1].
            string[] CL098str = api.GetSm_StrategyInfoNew_Only(warehouseCode, "098", DBNo, Language);
            if (CL098str[0] == "-1")
            {
                res[0] = "-1";
                res[1] = "获取策略098失败";
                api.InLog("获取策略098失败", CL098str[1] + " 服务方法名:GetSm_StrategyInfoNew_Only", operatorCode, DBNo);
                return res;
            }
            else
            {
                if (CL098str[0] == "1")
                {
                    CL098 = "1";
                }
                else
                {
                    CL098 = CL098str[1];
                }
            }
            string sql = string.Empty;
            // The database function receives the merge code, 'N' and the strategy 098 value; a
            // returned 'N' ends pallet receipt for this merge code before anything is queued.
            sql = "select dbo.CheckReceiptType('" + SqlText(mergeCode) + "','N','" + SqlText(CL098) + "')";
            string[,] GetReceiptType = api._QueryData(sql, DBNo);
            if (GetReceiptType[0, 0] == "0")
            {
                if (GetReceiptType[1, 0] == "N")
                {
                    res[0] = "0";
                    res[1] = "当前单号存在【快速收货】记录，无法使用【收货组盘】功能，请使用【快速收货】进行作业";
                    return res;
                }
            }
            else
            {
                res[0] = "-1";
                res[1] = "提交失败";
                api.InLog("检测CL098分步式收货和快速收货控制失败", "服务方法名:GetSm_StrategyInfoNew_Only\r\n错误信息:" + GetReceiptType[0, 1] + "\r\nsql语句: " + sql, operatorCode, DBNo);
                return res;
            }
            #endregion


            #region 获取CL074是否启用序列号
            string CL074 = string.Empty;
            // Strategy 074 follows the same pattern as 098, but its value is used only in res[2]
            // of the success reply.
            string[] CL074str = api.GetSm_StrategyInfoNew_Only(warehouseCode, "074", DBNo, Language);
            if (CL074str[0] == "-1")
            {
                res[0] = "-1";
                res[1] = "获取策略074失败";
                api.InLog("获取策略074失败", CL074str[1] + " 服务方法名:GetSm_StrategyInfoNew_Only", operatorCode, DBNo);
                return res;
            }
            else
            {
                if (CL074str[0] == "1")
                {
                    CL074 = "1";
                }
                else
                {
                    CL074 = CL074str[1];
                }
            }


            #endregion

            // Any result other than "0" from the pallet-versus-item check ends the commit.
            res = CheckPalletReceipt(warehouseCode, palletCode, invCode, produceDate, expiryDate, produceNum, receiptType, orderType, DBNo);
            if (res[0] != "0")
            {
                return res;
            }

            // orderType is still the caller's value at this point; it is replaced by the order
            // header's value further down.
            if (orderType == "C")
            {
                // An empty cl057 counts as "1", so the history check runs unless the caller passes
                // some other value.
                if (cl057 == "")
                {
                    cl057 = "1";
                }
                if (cl057 == "1")
                {
                    // decimal.Parse throws on a non-numeric num, and this method catches nothing,
                    // so such an exception leaves the method.
                    res = CheckDelHistory(warehouseCode, invCode, produceDate, decimal.Parse(num), customerCode, DBNo);
                    // Only "1", "A" and "-1" stop the commit; every other code continues.
                    if (res[0] == "1" || res[0] == "A" || res[0] == "-1")
                    {
                        return res;
                    }
                }
                
            }
            // Adds the quantities already received in WH_RECEIPT and WH_RECEIPT_backup for the
            // same merge code, item and order line (orderbid = b.id), and also reads the header's
            // billtype and ordertype.
            sql = "select ((select cast(isnull(sum(num),0) as float) from WH_RECEIPT Where warehousecode = a.warehouseCode and mergecode = '" + SqlText(mergeCode) + "' and invcode = b.invcode and orderbid = b.id)"
+ "+(select cast(isnull(sum(num),0) as float) from WH_RECEIPT_backup Where warehousecode = a.warehouseCode and mergecode = '" + SqlText(mergeCode) + "' and invcode = b.invcode and orderbid = b.id)) receiptnum,a.billtype,a.ordertype from PO_ORDER_H a,PO_ORDER_B b where a.ordercode = b.ordercode "
                + "and b.invcode = '" + SqlText(invCode) + "' and a.warehousecode = '" + SqlText(warehouseCode) + "' and a.ordercode in (select ordercode from WH_MERGEBILL Where mergecode = '" + SqlText(mergeCode) + "')";
            // With an ID the lookup is narrowed to that single order line; the same ID is later
            // written as orderbid.
            if (ID != string.Empty)
            {
                sql += " and b.ID = " + SqlNumber(ID);
            }
            
            string[,] chk1 = api._QueryData(sql, DBNo);
            if (chk1[0, 0] == "0")
            {
                // Over-receipt check. For example, with orderNum 100, overchargeNum 5 and 90
                // already received, num 20 gives 110 > 105 and is rejected, while num 15 gives
                // 105, which is not greater, and passes.
                if ((decimal.Parse(num) + decimal.Parse(chk1[1, 0])) > (decimal.Parse(overchargeNum) + decimal.Parse(orderNum)))
                {
                    res[0] = "1";
                    res[1] = ht.GetPointInfo("Business_RealNumBiggerThanOrderNum", Language, DBNo);
                    return res;
                }
                // backUpMergeCode actually holds column 1, the header billtype, which the insert
                // writes into WH_RECEIPT.billtype; orderType becomes the header's ordertype for
                // the row lookup and for the insert.
                backUpMergeCode = chk1[1, 1];
                orderType = chk1[1, 2];
            }
            else
            {
                // The code treats status "1" as no order line for this item in the merge code.
                if (chk1[0, 0] == "1")
                {
                    res[0] = "1";
                    res[1] = ht.GetPointInfo("Business_OrderIsNotExistInv", Language, DBNo);
                    return res;
                }
                else
                {
                    res[0] = "-1";
                    ht.InLog("ReceiptFunction.CommitReceipt,组盘收货提交，校验商品数量失败", chk1[0, 1] + " sql语句" + sql, operatorCode, DBNo);
                    res[1] = ht.AlertFail();
                    return res;
                }
            }
            string sn_type = "";
            // SNType selects the wh_inbox column that SN is matched against: "9" selects BoxSN and
            // "6" selects InvSN. The chosen name is concatenated into the serial-copy SQL.
            if (SNType == "9")
            {
                sn_type = "BoxSN";
            }
            else if (SNType == "6")
            {
                sn_type = "InvSN";
            }

            // Looks for an open row to add to: same pallet, item, operator, batch fields (null
            // compared as empty), order type, ERP warehouse and order line (orderbid null when ID
            // is empty), with status '0' or '1' and warestatus '1'. Repeated scans of the same
            // item therefore pile up in one row.
            sql = " select id from WH_RECEIPT Where warehousecode = '" + SqlText(warehouseCode) + "' and mergecode = '" + SqlText(mergeCode) + "' and palletcode = '" + SqlText(palletCode) + "' "
                + "and invcode = '" + SqlText(invCode) + "' and operatorcode='" + SqlText(operatorCode) + "' and isnull(producedate,'') = '" + SqlText(produceDate) + "'"
                + "and isnull(expirydate,'') = '" + SqlText(expiryDate) + "' and isnull(producenum,'') = '" + SqlText(produceNum) + "' and ordertype = '" + SqlText(orderType) + "' and erp_warehouseid='" + SqlText(erp_warehouseId) + "'"
                    + " and status in('0','1') and warestatus ='1' and " + (ID == string.Empty ? "orderbid is null" : "orderbid = " + SqlNumber(ID));
            string[,] chk2 = api._QueryData(sql, DBNo);
            if (chk2[0, 0] == "0")
            {
                // Found: the new quantity is added to that row's num rather than a second row
                // being created.
                sql = "update WH_RECEIPT set num = num + " + SqlNumber(num) + " Where id = " + chk2[1, 0];//更新组盘商品信息
                _Sqls.Add(sql);
                if (SNType != "")
                {
                    // Copies the box and item serials of every wh_inbox row that matches SN, tied
                    // directly to the receipt id just found.
                    sql = "insert into  wh_receipt_UniqueCode(ReceiptID,WarehouseCode,MergeCode,InvCode,BoxSN,InvSN,ProduceDate,Status,ScanMan,ScanDate,ScanTime,PalletCode) "+
                        "select " + chk2[1, 0] + ",'" + SqlText(warehouseCode) + "','" + SqlText(mergeCode) + "','" + SqlText(invCode) + "',BoxSN,invsn,'" + SqlText(produceDate) + "','0','" + SqlText(operatorCode) + "',convert(varchar(10),getdate(),120),convert(varchar(8),getdate(),114),'" + SqlText(palletCode) + "' "
                            + "from wh_inbox  where " + sn_type + "='" + SqlText(SN) + "'";
                    _Sqls.Add(sql);
                }
            }
            else if (chk2[0, 0] == "1")
            {
                string Status = WmsTools.OrderStatus.ClsStatus.ReceiptStatus.receipting;//收货状态
                string AllocateStatus = WmsTools.OrderStatus.ClsStatus.AllocateStatus.unAllocated;// 未分配
                // New row: both ownercode and erp_corp take erp_Corp, warestatus takes the
                // unallocated status, billtype takes the header billtype, and orderbid is NULL
                // when there is no ID. dodate uses style 23 (yyyy-mm-dd), dotime style 108
                // (hh:mi:ss), and inbatch style 120 cut to 10 characters, which is the date.
                sql = " insert into WH_RECEIPT(warehousecode,mergecode,palletcode,barcode,invcode,num,ordernum,expirydate,producedate,producenum,operatorcode,status, ordertype,ownercode,warestatus,erp_warehouseid,erp_corp,receipttype,dodate,dotime,inbatch,billtype,BomCode_receipt,orderbid,producenum_in,producenum_pro,producenum_supplier) values"
                + " ('" + SqlText(warehouseCode) + "','" + SqlText(mergeCode) + "','" + SqlText(palletCode) + "','" + SqlText(barCode) + "','" + SqlText(invCode) + "'," + SqlNumber(num) + "," + SqlNumber(orderNum) + ",'" + SqlText(expiryDate) + "','" + SqlText(produceDate) + "','" + SqlText(produceNum) + "','" + SqlText(operatorCode) + "',"
                + "'" + Status + "','" + SqlText(orderType) + "','" + SqlText(erp_Corp) + "','" + AllocateStatus + "','" + SqlText(erp_warehouseId) + "','" + SqlText(erp_Corp) + "','" + SqlText(receiptType) + "',convert(varchar(10),getdate(),23),convert(varchar(10),getdate(),108),convert(varchar(10),getdate(),120),'" + SqlText(backUpMergeCode) + "','" + SqlText(BomCode) + "'," + (ID == string.Empty ? "NULL" : SqlNumber(ID)) + ",'" + SqlText(producenum_in) + "','" + SqlText(producenum_pro) + "','" + SqlText(producenum_sp) + "')";
                _Sqls.Add(sql);

                if (SNType != "")
                {
                    // The serials are inserted without ReceiptID because the new receipt's id only
                    // exists once the batch has run.
                    sql = "insert into wh_receipt_UniqueCode(WarehouseCode,MergeCode,InvCode,BoxSN,InvSN,ProduceDate,Status,ScanMan,ScanDate,ScanTime,PalletCode) "+
                    "select '" + SqlText(warehouseCode) + "','" + SqlText(mergeCode) + "','" + SqlText(invCode) + "',BoxSN,invsn,'" + SqlText(produceDate) + "','0','" + SqlText(operatorCode) + "',convert(varchar(10),getdate(),120),convert(varchar(8),getdate(),114),'" + SqlText(palletCode) + "' "
                    + "from wh_inbox  where " + sn_type + "='" + SqlText(SN) + "'";
                    _Sqls.Add(sql);
                    // Fills ReceiptID afterwards by matching merge code, item, operator and
                    // scanman, warehouse, producedate and pallet, restricted to receipt rows with
                    // status '0'. It has to stay after the WH_RECEIPT insert in the list.
                    sql = "update wh_receipt_UniqueCode set ReceiptID=WH_RECEIPT.ID from WH_RECEIPT where wh_receipt_UniqueCode.mergecode=WH_RECEIPT.mergecode and wh_receipt_UniqueCode.invcode=WH_RECEIPT.invcode "
                    +"and  WH_RECEIPT.operatorcode=wh_receipt_UniqueCode.scanman and  WH_RECEIPT.warehousecode=wh_receipt_UniqueCode.warehousecode and  WH_RECEIPT.producedate=wh_receipt_UniqueCode.producedate and WH_RECEIPT.palletcode=wh_receipt_UniqueCode.palletcode "
                    +"and WH_RECEIPT.status='0' and wh_receipt_UniqueCode.mergecode='" + SqlText(mergeCode) + "' and wh_receipt_UniqueCode.invcode='" + SqlText(invCode) + "' and wh_receipt_UniqueCode.scanman='"+SqlText(operatorCode)+"' and wh_receipt_UniqueCode.palletcode='"+SqlText(palletCode)+"' and wh_receipt_UniqueCode.producedate='"+SqlText(produceDate)+"' and  wh_receipt_UniqueCode.warehousecode='"+SqlText(warehouseCode)+"'";
                    _Sqls.Add(sql);
                }
            }

            // A lookup failure returns before anything is executed, including a statement queued
            // from an "E" result.
            if (chk2[0, 0] == "-1")
            {
                res[0] = "-1";
                ht.InLog("ReceiptFunction.CommitReceipt,组盘收货提交，校检组盘信息失败", chk2[0, 1] + " sql语句" + sql, operatorCode, DBNo);
                res[1] = ht.AlertFail();
                return res;
            }
            else
            {
                // Runs the queued statements in order: the optional "E" statement, the update or
                // insert, and then the serial statements.
                string[] execRes = api.ExecSQLS(_Sqls.ToArray(), DBNo);
                if (execRes[0] == "0")
                {
                    // Rebuilt with three slots because res may still hold an array of another
                    // length returned by one of the earlier checks.
                    res = new string[3];
                    res[0] = "0";
                    res[1] = ht.GetPointInfo("Business_SubmitSuccess", Language, DBNo);
                    res[2] = CL074;

                }
                else
                {
                    res[0] = "-1";
                    ht.InLog("ReceiptFunction.CommitReceipt,组盘收货提交，提交失败", execRes[1], operatorCode, DBNo);
                    res[1] = ht.AlertFail();
                }

                return res;
            }

        }
        #endregion

        #region 收货确认订单
        
        /// <summary>
        /// Confirms the orders of a merge code. It runs the daily stock gate and
        /// CheckOrderStatus_FB, then either hands back receiving-difference remarks for the user to
        /// choose from or moves the order headers to the received status.
        /// </summary>
        public string[] ConfirmReceiptTask_FB(string warehouseCode, string mergeCode, string operatorCode, string DBNo)
        {
            string[] res = new string[2];
            string[] chk = api.CheckStockEveryDay(warehouseCode, operatorCode, DBNo);
            if (chk[0] != "0")
            {
                return chk;
            }
            res = CheckOrderStatus_FB(warehouseCode, mergeCode, operatorCode, DBNo);
            if (res[0] != "0")
            {
                return res;
            }

            // The first dictionary carries errNO and errMsg. "0" halts the confirmation with an
            // "A" reply, "-1" returns the error, and any other errNO, or a null list, goes on to
            // the status update.
            List<Dictionary<string, object>> ret = GetOrderReceiptInfo(warehouseCode, mergeCode, DBNo);
            if (ret != null)
            {
                string errNO = pf.GetDictionaryValue(ret[0], "errNO");
                string errMsg = pf.GetDictionaryValue(ret[0], "errMsg");
                if (errNO == "0")
                {
                    res[0] = "A";
                    // The distinct difference remarks set up for this warehouse become the choices
                    // sent back to the caller.
                    string[,] diff = api._QueryData("select distinct remark from BD_RECEIVINGDIFFERENCE where warehousecode = '" + SqlText(warehouseCode) + "'", DBNo);
                    if (diff[0, 0] == "0")
                    {
                        // Sized to the query rows, counting the status row. For example, a status
                        // row plus three remarks gives a length of 4 and a reply of ["A", r1, r2,
                        // r3]. If the query finds nothing or fails, the reply stays ["A", null].
                        res = new string[diff.GetLength(0)];
                        res[0] = "A";
                        for (int i = 1; i < diff.GetLength(0); i++)
                        {
                            res[i] = diff[i, 0];
                        }
                    }
                    return res;
                }
                else if (errNO == "-1")
                {
                    res[0] = errNO;
                    res[1] = errMsg;
                    return res;
                }
            }
            List<string> _sqls = new List<string>();
            // Moves every header of the merge bill that is still Confirmed to Receipted and adds 1
            // to receiptcount, with null counted as 0. Headers in any other status are left as
            // they are.
            string upsql2 = " update PO_ORDER_H set orderstatus = '" + WmsTools.OrderStatus.ClsStatus.PoOrderStatus.Receipted + "',receiptcount = isnull(receiptcount,0) + 1 from PO_ORDER_H a Where exists (select ordercode from WH_MERGEBILL where warehousecode = a.warehousecode "
                + " and mergecode = '" + SqlText(mergeCode) + "' and ordercode = a.ordercode) and orderstatus = '" + WmsTools.OrderStatus.ClsStatus.PoOrderStatus.Confirmed + "'";

            _sqls.Add(upsql2);
            // The result of this single statement is returned as the method's result.
            res = api.ExecSQL(upsql2, DBNo);
            return res;
        }
        #endregion

        #region 收货差异
        /// <summary>
        /// 收货差异
        /// </summary>
        /// <param name="mergeCode"></param>
        /// <param name="json"></param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] ConfirmDifference_FB(string warehouseCode, string mergeCode, string json, string operatorCode, string DBNo)
        {
            string[] res = new string[2];
            List<string> _sqls = new List<string>();
            // Expects a JSON array of objects, each with "remark" and "invCode" strings; this
            // deserialization sits outside the try block.
            List<Dictionary<string, string>> refValue = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(json);
            try
            {
                foreach (Dictionary<string, string> item in refValue)
                {
                    // Stores the remark in def on every order line of that item, across all orders
                    // of the merge bill. A missing key throws KeyNotFoundException, which the
                    // catch below handles.
                    string sql = "update PO_ORDER_B set def = '" + SqlText(item["remark"]) + "' Where invcode = '" + SqlText(item["invCode"]) + "' and ordercode in "
                        + " (select ordercode from WH_MERGEBILL where warehousecode = '" + SqlText(warehouseCode) + "' and mergecode = '" + SqlText(mergeCode) + "')";
                    _sqls.Add(sql);
                }
                // All remark updates go in one call; if it fails, its result is returned and the
                // confirmation is not attempted.
                res = api.ExecSQLS(_sqls.ToArray(), DBNo);
                if (res[0] != "0")
                {
                    return res;
                }
                // Confirmation then runs again, and its reply becomes this method's reply.
                res = ConfirmReceiptTask_FB(warehouseCode, mergeCode, operatorCode, DBNo);
            }
            catch (Exception ex)
            {
                // Covers exceptions from both the remark updates and the confirmation.
                res[0] = "-1";
                res[1] = "提交出错,请重试";
                ht.InLog("检测托盘信息失败,抛出异常", ht.getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, operatorCode, DBNo);
            }
            return res;
        }
        #endregion

        /// <summary>
        /// 检测订单状态
        /// </summary>
        /// <param name="mergeCode">订单号</param>
        /// <param name="operatorCode">操作人</param>
        /// <param name="DBNo">站点</param>
        /// <returns>执行结果</returns>
        public string[] CheckOrderStatus_FB(string warehouseCode, string mergeCode, string operatorCode, string DBNo)
        {
            // Three checks run in order. Each failure, including a query error (whose text is
            // appended to the message), returns code "1".
            string[] res = new string[2];
            //检测是否存在非确认
            string chk1 = "select mergecode from WH_RECEIPT Where warehousecode = '" + SqlText(warehouseCode) + "' and mergecode = '" + SqlText(mergeCode) + "' "
              + "  and status = '0'";
            // Any receipt row of the merge code with status '0' blocks confirmation.
            string[,] chk = api._QueryData(chk1, DBNo);
            if (chk[0, 0] == "0")
            {
                res[0] = "1";
                res[1] = "存在未确认的组盘信息,请先确认";
                return res;
            }
            else if (chk[0, 0] == "-1")
            {
                res[0] = "1";
                res[1] = "校检组盘信息失败,请重试" + chk[0, 1];
                return res;
            }
            chk1 = "select id from wh_receipt where warehousecode ='" + SqlText(warehouseCode) + "' and mergecode ='" + SqlText(mergeCode) + "' and status='1'";
            chk = api._QueryData(chk1, DBNo);
            // The code treats status "1" as no status '1' rows, which means there is nothing
            // confirmed to close.
            if (chk[0, 0] == "1")
            {
                res[0] = "1";
                res[1] = "未找到已确认的组盘信息,无法确认订单";
                return res;
            }
            else if (chk[0, 0] == "-1")
            {
                res[0] = "1";
                res[1] = "校验已组盘信息出错,请重试" + chk[0, 1];
                return res;
            }
            // Every order of the merge bill must still have orderstatus '1'; a single header in
            // any other status blocks confirmation.
            chk1 = "select distinct ordercode from PO_ORDER_H a Where warehousecode = '" + SqlText(warehouseCode) + "' and ordercode in (select ordercode from WH_MERGEBILL where warehousecode = a.warehousecode and mergecode = '" + SqlText(mergeCode) + "') and orderstatus not in ('1')";
            chk = api._QueryData(chk1, DBNo);
            if (chk[0, 0] == "0")
            {
                res[0] = "1";
                res[1] = "存在已被确认的订单,请检查";
                return res;
            }
            else if (chk[0, 0] == "-1")
            {
                res[0] = "1";
                res[1] = "校检订单信息失败,请重试" + chk[0, 1];
                return res;
            }
            // "0" is set only once all three checks have passed.
            res[0] = "0";
            return res;
        }


        /// <summary>
        /// Turns a numeric string into a SQL literal written in invariant culture. For example,
        /// "1,234.50" parses with the thousands separator and gives 1234.50, because decimal keeps
        /// the parsed scale.
        /// </summary>
        private static string SqlNumber(string value)
        {
            decimal d;
            if (decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out d))
            {
                return d.ToString(CultureInfo.InvariantCulture);
            }
            // Text that does not parse is quoted and cast in SQL, so any conversion error only
            // appears when the statement runs in the database.
            return "CAST('" + SqlText(value) + "' AS decimal(38,10))";
        }

        #region 退货入库，结合波次与自有订单
        /// <summary>
        /// 合并退货入库，允许没有波次情况，没有退货单号的情况
        /// </summary>
        /// <param name="warehouseCode">仓库编码</param>
        /// <param name="erp_Corp">企业编码</param>
        /// <param name="erp_warehouseId">ERP仓库</param>
        /// <param name="storageCode">库位</param>
        /// <param name="invCode">商品编码</param>
        /// <param name="package">包装编码</param>
        /// <param name="num">确认退货数量</param>
        /// <param name="barCode">条码</param>
        /// <param name="operatorCode">操作人编码</param>
        /// <param name="DBNo"></param>
        /// <param name="Language"></param>
        /// <returns></returns>
        public string[] CommitReceipt_TH_Union(string warehouseCode, string storageCode, string receiptType, string mergeCode, string invCode, string orderType, string cl057, string num, string customerCode, string orderNum, string erp_Corp, string erp_warehouseId, string barCode, string operatorCode, string package, string qualityDayNum, string DBNo, string Language)
        {
            // Two slots; on success only res[0] is set.
            string[] res = new string[2];

            string backUpMergeCode = string.Empty;

            // Only billtype and ordertype are used from this query, and the received quantity is
            // not compared with anything. The group by turns several order lines of the item into
            // one row per billtype and ordertype.
            string sql = "select ((select cast(isnull(sum(num),0) as float) from WH_RECEIPT Where warehousecode = a.warehouseCode and mergecode = '" + SqlText(mergeCode) + "' and invcode = b.invcode)"
+ "+(select cast(isnull(sum(num),0) as float) from WH_RECEIPT_backup Where warehousecode = a.warehouseCode and mergecode = '" + SqlText(mergeCode) + "' and invcode = b.invcode )) receiptnum,a.billtype,a.ordertype from PO_ORDER_H a,PO_ORDER_B b where a.ordercode = b.ordercode "
                + "and b.invcode = '" + SqlText(invCode) + "' and a.warehousecode = '" + SqlText(warehouseCode) + "' and a.ordercode in (select ordercode from WH_MERGEBILL Where mergecode = '" + SqlText(mergeCode) + "')";
            sql+=" group by a.warehousecode,b.invcode,a.billtype,a.ordertype";
            string[,] chk1 = api._QueryData(sql, DBNo);
            if (chk1[0, 0] == "0")
            {
                backUpMergeCode = chk1[1, 1];
                orderType = chk1[1, 2];
            }
            else
            {
                if (chk1[0, 0] == "1")
                {
                    res[0] = "1";
                    res[1] = ht.GetPointInfo("Business_OrderIsNotExistInv", Language, DBNo);
                    return res;
                }
                else
                {
                    res[0] = "-1";
                    ht.InLog("ReceiptFunction.CommitReceipt,组盘收货提交，校验商品数量失败", chk1[0, 1] + " sql语句" + sql, operatorCode, DBNo);
                    res[1] = ht.AlertFail();
                    return res;
                }
            }


            // The first receipt row of the merge code fixes its ERP warehouse. With no rows yet,
            // any warehouse may start; a different one is rejected, and the message names the
            // stored one through GetERPStoreName.
            sql = "select top 1 erp_warehouseid,dbo.GetERPStoreName(erp_warehouseid) from wh_receipt where mergecode='" + SqlText(mergeCode) + "'";
            string[,] ERP = api._QueryData(sql, DBNo);
            if (ERP[0, 0] == "0")
            {
                if (ERP[1, 0] != erp_warehouseId)
                {
                    res[0] = "1";
                    res[1] = "该退货波次中已有【" + ERP[1, 1] + "】的收货记录，请选择相同的仓库进行收货";
                    return res;
                }
            }
            else if (ERP[0, 0] == "-1")
            {
                res[0] = "-1";
                ht.InLog("ReceiptFunction.CommitReceiptOne,合单退货提交，检测波次内ERP仓库是否唯一失败", "错误信息:" + ERP[0, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                res[1] = ht.AlertFail();
                return res;
            }


            //库位信息
            sql = "select top 1 storagecode,a.areacode,erp_warehouseid,storagetype from bd_storageinfo a,bd_erpstoretoarea b where a.warehousecode = b.warehousecode and a.areacode = b.areacode and storagecode ='" + SqlText(storageCode) + "'"
                + " and b.erp_corp='" + SqlText(erp_Corp) + "' and b.erp_warehouseid='" + SqlText(erp_warehouseId) + "' and a.warehousecode ='" + SqlText(warehouseCode) + "'";
            // The location must lie in an area mapped to this erp_Corp and erp_warehouseId within
            // the warehouse; the code treats status "1" as no such mapping.
            string[,] chk = api._QueryData(sql, DBNo);
            if (chk[0, 0] == "1")
            {
                res[0] = "1";
                res[1] = ht.GetPointInfo("Business_StorageERPNotSameToOrder", Language, DBNo);
                return res;
            }
            else if (chk[0, 0] == "-1")
            {
                res[0] = "-1";
                ht.InLog("ReceiptFunction.CommitReceiptOne,合单退货提交，检测ERP仓库与库位是否匹配失败", "错误信息:" + chk[0, 1] + "\r\nsql语句：" + sql, operatorCode, DBNo);
                res[1] = ht.AlertFail();
                return res;
            }
            // Taken from the first matching location row.
            string _storageCode = chk[1, 0];
            string _areaCode = chk[1, 1];
            //库位类型
            string storageType = chk[1, 3];

            // Convert.ToDecimal uses the current culture, and num fills both quantity arguments.
            // Any reply other than "0" becomes a "1" rejection carrying its message.
            string[] ret = api.CheckInStock(warehouseCode, erp_Corp, erp_warehouseId, storageCode,  storageCode, "", invCode, System.Convert.ToDecimal(num), System.Convert.ToDecimal(num), "", "", "mergebak", api.g_System, Language, "", "", "", "");
            if (ret[0] != "0")
            {
                res[0] = "1";
                res[1] = ret[1];
                return res;
            }

            //查询库存

            string _stockCode = "";
            // Looks up the stock row at this location with all batch fields empty; only a query
            // failure stops the method here.
            sql = "select id from wh_stock where warehousecode  = '" + SqlText(warehouseCode) + "'  and storagecode  = '" + SqlText(_storageCode) + "' and invcode= '" + SqlText(invCode) + "' and isnull(producedate,'') ='' and isnull(expirydate,'') = '' and isnull(producenum,'') ='' and isnull(producenum_in,'')='' and isnull(producenum_pro,'')='' and isnull(producenum_supplier,'')=''";
            string[,] _stockCodeStr = api._QueryData(sql, DBNo);
            if (_stockCodeStr[0, 0] == "1")
            {
            }
            else if (_stockCodeStr[0, 0] == "-1")
            {
                res[0] = "-1";
                ht.InLog("ReceiptFunction.CommitReceiptOne,收货提交，寻找库存失败", _stockCodeStr[0, 1], operatorCode, DBNo);
                res[1] = ht.AlertFail();
                return res;
            }
            else
            {
                _stockCode = _stockCodeStr[1, 0];
            }

            try
            {
                // The writes below share one connection, and the OdbcConnEx wrapper supplies
                // Commit and Rollback.
                using (System.Data.Odbc.OdbcConnection conn = api.OpenConnection(DBNo))
                {
                    if (conn != null)
                    {
                        conn.Open();
                        using (OdbcConnEx ex = new OdbcConnEx(conn))
                        {
                            try
                            {

                                // Looks for an open row at the same location with empty batch
                                // fields, the same order type and ERP warehouse, and status '0' or
                                // '1', so repeated returns of an item are added to one row.
                                sql = " select id from WH_RECEIPT Where warehousecode = '" + SqlText(warehouseCode) + "' and mergecode = '" + SqlText(mergeCode) + "' and storagecode = '" + SqlText(storageCode) + "'"
                                    + " and invcode = '" + SqlText(invCode) + "' and isnull(producedate,'') = ''and isnull(expirydate,'') = '' and isnull(producenum,'') = '' and ordertype = '" + SqlText(orderType) + "'"
                                        + " and erp_warehouseid='" + SqlText(erp_warehouseId) + "' and isnull(producenum_in,'')='' and isnull(producenum_pro,'')='' and isnull(producenum_supplier,'')='' and status in('0','1') ";
                                string[,] chk2 = api._QueryData(sql, ex);

                                if (chk2[0, 0] == "0")
                                {
                                    // Found: the quantity is added to that row.
                                    ex.commandText = "update WH_RECEIPT set num = num + " + SqlNumber(num) + " Where id = " + chk2[1, 0];//更新组盘商品信息
                                    ex.ExecuteScalar();
                                }
                                else if (chk2[0, 0] == "-1")
                                {
                                    // On a lookup failure the wrapper is rolled back before
                                    // returning.
                                    ex.Rollback();
                                    res[0] = "-1";
                                    ht.InLog("ReceiptFunction.CommitReceiptOne,快速收货提交，写入receipt，修改库存失败", chk2[0, 1], operatorCode, DBNo);
                                    res[1] = "校验组盘信息失败,请重试";
                                    return res;
                                }
                                else if (chk2[0, 0] == "1")
                                {
                                    // New row with empty pallet and batch fields: status '0',
                                    // warestatus '2', receipttype '1', the storage location filled
                                    // in, iscross 'Y' and billtype from the header. The date
                                    // columns use the same styles as in pallet receipt.
                                    sql = " insert into WH_RECEIPT(warehousecode,mergecode,palletcode,barcode,invcode,num,ordernum,expirydate,producedate,producenum,operatorcode,status,"
                                    + " ordertype,ownercode,warestatus,erp_warehouseid,erp_corp,receipttype,dodate,dotime,inbatch,storagecode,iscross,billtype,producenum_in,producenum_pro,producenum_supplier) values"
                                    + " ('" + SqlText(warehouseCode) + "','" + SqlText(mergeCode) + "','" + "" + "','" + SqlText(barCode) + "','" + SqlText(invCode) + "'," + SqlNumber(num) + "," + SqlNumber(orderNum) + ",'" + "" + "','" + "" + "','" + "" + "',"
                                    + "'" + SqlText(operatorCode) + "','0','" + SqlText(orderType) + "','" + SqlText(erp_Corp) + "','2','" + SqlText(erp_warehouseId) + "','" + SqlText(erp_Corp) + "',"
                                    + "'1',convert(varchar(10),getdate(),23),convert(varchar(10),getdate(),108),convert(varchar(10),getdate(),120),'" + SqlText(storageCode) + "','Y','" + SqlText(backUpMergeCode) + "','','','')";
                                    ex.commandText = sql;
                                    ex.ExecuteScalar();
                                }

                                // "0" is set before Commit; if Commit throws, the catch below
                                // replaces it with "-1".
                                res[0] = "0";
                                ex.Commit();
                            }
                            catch (Exception ex1)
                            {
                                // Any exception during the writes rolls back everything done on
                                // this connection.
                                ex.Rollback();
                                res[0] = "-1";
                                ht.InLog("检测托盘信息失败,抛出异常", ht.getErrorRowNow(ex1.StackTrace, FileName) + "\r\n 错误信息:" + ex1.Message, operatorCode, DBNo);
                                res[1] = ht.AlertFail();
                                return res;
                            }
                        }
                    }
                }
            }
            catch (Exception ex2)
            {
                // Covers failures raised while the connection is obtained or opened, outside the
                // inner try.
                res[0] = "-1";
                ht.InLog("检测托盘信息失败,抛出异常", ht.getErrorRowNow(ex2.StackTrace, FileName) + "\r\n 错误信息:" + ex2.Message, operatorCode, DBNo);
                res[1] = ht.AlertFail();
                return res;
            }
            return res;
        }
        #endregion


    }
}
