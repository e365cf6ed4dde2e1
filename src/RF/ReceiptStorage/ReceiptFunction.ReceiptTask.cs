/*
 * Confirms a merged receipt (mergeCode) so its lines are posted into WH_STOCK, and provides the
 * lookups and sampling calls used while receiving. ConfirmReceiptTask is the main path: after
 * CheckOrderStatus and GetOrderReceiptInfo pass, it moves WH_RECEIPT rows from '0' to '-' to '1'
 * on one connection, checks each line's location with CheckInStock_SH, adds to or inserts stock
 * rows, and moves linked PO_ORDER_H rows to Receipted. ConfirmDifference saves per-item difference
 * remarks on PO_ORDER_B and then calls ConfirmReceiptTask. The public methods return string arrays
 * whose element 0 holds a status such as "0", "1", "-1" or "A", followed by data or a message. All
 * SQL is built by string concatenation, with text values passed through EscapeSql.
 */
using Microsoft.CSharp;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using WmsTools.OrderStatus;
namespace RF.ReceiptStorage
{
    /// <summary>
    /// 收货方法
    /// </summary>
    public partial class ReceiptFunction
    {

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles every single quote so the value can sit inside a '...' SQL literal, e.g.
            // O'Neil becomes O''Neil; null comes back as null, and concatenating that null adds
            // nothing to the SQL, so the literal compares against ''.
            return value == null ? null : value.Replace("'", "''");
        }

        #region 后台逻辑方法

        /// <summary>
        /// 确认收获订单 签名收货时调用
        /// </summary>
        /// <param name="warehouseCode">仓库编码</param>
        /// <param name="mergeCode">汇总单号</param>
        /// <param name="operatorCode">确认人code</param>
        /// <param name="DBNo">域名</param>
        /// <returns></returns>
        public string[] ConfirmReceiptTask(string warehouseCode, string mergeCode, string operatorCode, string DBNo)
        {
            string[] val = new string[2];
            // val is replaced by CheckOrderStatus's result; any status other than "0" is handed
            // back to the caller unchanged, and nothing is updated.
            val = CheckOrderStatus(warehouseCode, mergeCode, operatorCode, DBNo);
            if (val[0] != "0")
            {
                return val;
            }

            //根据差异原因返回, 如果所有单据涉及的商品均在商品差异信息中, 则返回值第二位为商品差异信息包含的数据
            List<Dictionary<string, object>> aRtnData = GetOrderReceiptInfo(warehouseCode, mergeCode, DBNo);
            // Element 0 of aRtnData carries errNO and errMsg; errNO "0" stops confirmation with
            // "A", "-1" returns the message, and any other value falls through to posting stock.
            if (aRtnData != null)
            {
                string returnFlg1 = pf.GetDictionaryValue(aRtnData[0], "errNO");
                string reason1 = pf.GetDictionaryValue(aRtnData[0], "errMsg");
                if (returnFlg1 == "0")
                {
                    val[0] = "A";
                    // If the remark query yields rows, val is rebuilt to the result's row count so
                    // slot 0 holds "A" and slots 1..n hold the distinct remarks, e.g. three
                    // remarks give a 4-slot array because row 0 of arr is the status row;
                    // otherwise val keeps length 2 with "A" and the val[1] left by
                    // CheckOrderStatus.
                    string[,] arr = api._QueryData("select distinct remark from BD_RECEIVINGDIFFERENCE where warehousecode = '" + EscapeSql(warehouseCode) + "'", DBNo);
                    if (arr[0, 0] == "0")
                    {
                        val = new string[arr.GetLength(0)];
                        val[0] = "A";
                        for (int i = 1; i < arr.GetLength(0); i++)
                        {
                            val[i] = arr[i, 0];
                        }
                    }

                    return val;
                }
                else if (returnFlg1 == "-1")
                {
                    val[0] = returnFlg1;
                    val[1] = reason1;
                    return val;
                }
            }

            // Everything below goes through conn1, which is committed only after all lines are
            // posted and rolled back on a failed stock lookup or on an exception; if
            // OpenConnection yields null, nothing is posted and val is returned as left by the
            // earlier checks.
            using (var conn = api.OpenConnection(DBNo))
            {
                if (conn != null)
                {
                    conn.Open();
                    var conn1 = new WMSService.OdbcConnEx(conn);
                    try
                    {
                        // Only rows still at status '0' are claimed and moved to '-', so the
                        // select below and the final '-' to '1' update work on the rows marked
                        // here.
                        conn1.commandText = "update WH_RECEIPT set status = '-',ConfirmMan='" + EscapeSql(operatorCode) + "',ConfirmDate=convert(varchar(10),getdate(),120),ConfirmTime=convert(varchar(10),getdate(),114) Where warehousecode = '" + EscapeSql(warehouseCode) + "' and mergecode = '" + EscapeSql(mergeCode) + "' and status = '0'";
                        conn1.ExecuteScalar();

                        //处理正常的收货流程
                        string OrderFindStr = "select id,invcode,producedate,expirydate,producenum,storagecode,erp_corp,erp_warehouseid,num,dbo.getpackage(invcode),mergecode, billtype,isnull(producenum_In,''),isnull(producenum_Pro,''),isnull(producenum_supplier,'') from wh_receipt where warehousecode = '" + EscapeSql(warehouseCode) + "' and mergecode = '" + EscapeSql(mergeCode) + "' and status = '-'";

                        // Data rows start at index 1 and columns follow the select list, so column
                        // 9 is dbo.getpackage(invcode) and columns 12 to 14 are the three extra
                        // batch fields, with NULL turned into ''.
                        string[,] RtnResult1 = api._QueryData(OrderFindStr, conn1);
                        if (RtnResult1[0, 0] == "0")
                        {
                            for (int j = 1; j < RtnResult1.GetLength(0); j++)
                            {
                                string id = RtnResult1[j, 0];//收货单明细id
                                string invcode = RtnResult1[j, 1];//存货编码
                                string producedate = RtnResult1[j, 2];//生产日期
                                string expirydate = RtnResult1[j, 3];//过期日期
                                string producenum = RtnResult1[j, 4];//原批次
                                string storagecode = RtnResult1[j, 5];//储位编码
                                string erp_corp = RtnResult1[j, 6];//组织编码
                                string erp_warehouseid = RtnResult1[j, 7];//erp系统的仓库code
                                // Convert.ToDecimal throws on a non-numeric quantity, which lands
                                // in the catch below and rolls back the whole confirmation.
                                decimal num = Convert.ToDecimal(RtnResult1[j, 8]);//数量
                                string package = RtnResult1[j, 9];//辅计量
                                string mergecode = RtnResult1[j, 10];//汇总单号
                                string billtype = RtnResult1[j, 11];//业务类型
                                string producenum_In = RtnResult1[j, 12];
                                string producenum_Pro = RtnResult1[j, 13];
                                string producenum_supplier = RtnResult1[j, 14];

                                string storagetype = string.Empty;//储位类型
                                string areacode = string.Empty;//储位区
                                // cl068 is passed as empty, so CheckInStock_SH loads the warehouse
                                // strategy again for each line; a failing check returns its status
                                // and message directly to the caller.
                                val = CheckInStock_SH(warehouseCode, erp_corp, erp_warehouseid, storagecode, string.Empty, DBNo, conn1);
                                if (val[0] != "0")
                                {
                                    return val;
                                }

                                // On success CheckInStock_SH returns the location's storagetype in
                                // slot 1 and areacode in slot 2; they are used only when a new
                                // stock row is inserted.
                                storagetype = val[1];
                                areacode = val[2];

                                // Existing stock is matched on warehouse, item, location, the
                                // dates, the four batch fields, ERP warehouse and freezestatus
                                // '0'; isnull(...,'') lets a NULL column match an empty value from
                                // the receipt line.
                                string QueryStockIdSql = " select id from WH_STOCK where warehousecode = '" + EscapeSql(warehouseCode) + "' and invcode = '" + EscapeSql(invcode) + "' and storagecode = '" + EscapeSql(storagecode) + "' and isnull(producedate,'') = '" + EscapeSql(producedate) + "' and  isnull(expirydate,'') = '" + EscapeSql(expirydate) + "' and  isnull(producenum,'') = '" + EscapeSql(producenum) + "'and freezestatus='0' " +
                                    " and isnull(erp_warehouseid,'')='" + EscapeSql(erp_warehouseid) + "' and isnull(producenum_in,'')='" + EscapeSql(producenum_In) + "' and isnull(producenum_pro,'')='" + EscapeSql(producenum_Pro) + "' and isnull(producenum_supplier,'')='" + EscapeSql(producenum_supplier) + "'";
                                string[,] RtnResult2 = api._QueryData(QueryStockIdSql, conn1);
                                // On a match the quantity is added to the first matching stock id
                                // (row 1), and isnull keeps a NULL num from swallowing the
                                // addition; a miss ("1") inserts a new stock row instead.
                                if (RtnResult2[0, 0] == "0")
                                {
                                    conn1.commandText = " update WH_STOCK set num = isnull(num,0) + " + num +
                                                        " Where id = " + RtnResult2[1, 0];

                                    conn1.ExecuteScalar();

                                    // The stock change record gets the quantity, the receipt line
                                    // id, the stock id and the receiptStorage bill type; the last
                                    // argument is "0" here for an existing row and "1" after an
                                    // insert.
                                    conn1.commandText = pf.GetStockChangeSQL(num, id, RtnResult2[1, 0]
                                        , WmsTools.OrderStatus.ClsStatus.TaskBillType.receiptStorage, "0");
                                    conn1.ExecuteScalar();

                                }
                                else if (RtnResult2[0, 0] == "1")
                                {
                                    // New stock rows take ownercode from erp_corp, inbatch from
                                    // dbo.getdatetime('date'), and start with tasknum,
                                    // qualitydaynum and freezestatus at '0'; set nocount on keeps
                                    // the insert's row count out of the result, so the trailing
                                    // select @@IDENTITY is what ExecuteScalarByResult reads back
                                    // as the new id.
                                    conn1.commandText = " set nocount on;insert into WH_STOCK(ownercode,warehousecode,storagecode,storagetype,inbatch,invcode,num,tasknum" +
                                                        ",package,qualitydaynum,producedate,expirydate,producenum,freezestatus,areacode,erp_warehouseid,producenum_in,producenum_pro,producenum_supplier) values ('" + EscapeSql(erp_corp) + "', '" + EscapeSql(warehouseCode) + "', '" + EscapeSql(storagecode) + "', '" + EscapeSql(storagetype) + "', dbo.getdatetime('date'), '" + EscapeSql(invcode) + "', '" + num + "', '0', '" + EscapeSql(package) + "', '0', '" + EscapeSql(producedate) + "', '" + EscapeSql(expirydate) + "', '" + EscapeSql(producenum) + "', '0', '" + EscapeSql(areacode) + "', '" + EscapeSql(erp_warehouseid) + "','" + EscapeSql(producenum_In) + "','" + EscapeSql(producenum_Pro) + "','" + EscapeSql(producenum_supplier) + "');select @@IDENTITY as ID";

                                    object id1 = conn1.ExecuteScalarByResult();
                                    string id2 = Convert.ToString(id1);
                                    conn1.commandText = pf.GetStockChangeSQL(num, id, id2, WmsTools.OrderStatus.ClsStatus.TaskBillType.receiptStorage, "1");
                                    conn1.ExecuteScalar();

                                }
                                else if (RtnResult2[0, 0] == "-1")
                                {
                                    // A failed stock lookup rolls back all work done so far, logs
                                    // the query text, and if that logging itself fails, appends
                                    // both error texts to the returned message.
                                    conn1.Rollback();
                                    val[0] = "-1";
                                    val[1] = "操作失败，请重试";
                                    string[] result = ht.InLog("ReceiptFunction.commitInstock,校验库存信息失败", "原因:" + RtnResult2[0, 1] + " sql语句" + QueryStockIdSql, operatorCode, DBNo);
                                    if (result[0] != "0")
                                    {
                                        val[0] = "-1";
                                        val[1] = val[1] + "  记录系统错误信息失败,本次错误信息为:" + RtnResult2[0, 1] + " 记录错误信息失败的错误为:" + result[1];
                                    }
                                    return val;
                                }
                            }

                            //修改当前订单任务状态
                            conn1.commandText = "update WH_RECEIPT set status = '1',ConfirmMan='" + EscapeSql(operatorCode) + "',ConfirmDate=convert(varchar(10),getdate(),120),ConfirmTime=convert(varchar(10),getdate(),114) Where warehousecode = '" + EscapeSql(warehouseCode) + "' and mergecode = '" + EscapeSql(mergeCode) + "' and status = '-'";
                            // Moves the claimed rows from '-' to '1' and stamps ConfirmMan with
                            // the date (style 120) and time (style 114) again.
                            conn1.ExecuteScalar();

                            //修改计划单状态
                            conn1.commandText = " update PO_ORDER_H set orderstatus = '" + ClsStatus.PoOrderStatus.Receipted +
                            "',receiptcount = isnull(receiptcount,0) + 1 from PO_ORDER_H a Where exists (select ordercode from WH_MERGEBILL where warehousecode = a.warehousecode " +
                            " and mergecode = '" + EscapeSql(mergeCode) + "' and ordercode = a.ordercode) and orderstatus = '" + ClsStatus.PoOrderStatus.Confirmed + "'";
                            // The update just built moves every plan order linked to this merge
                            // through WH_MERGEBILL from Confirmed to Receipted and adds one to
                            // receiptcount, counting NULL as 0; orders in any other status are
                            // left alone.
                            conn1.ExecuteScalar();

                            // Commit runs only after every line is posted and both status updates
                            // have run; val[0] becomes "0" while val[1] and val[2] still hold the
                            // last location check's data.
                            conn1.Commit();
                            val[0] = "0";
                        }
                        else
                        {
                            // No '-' rows gives status "0" with a notice that there was nothing to
                            // confirm, so callers see success with no stock posted; a query error
                            // is logged and returned as "-1".
                            if (RtnResult1[0, 0] == "1")
                            {
                                val[0] = "0";
                                val[1] = "无可确认的订单明细,请检查";
                                return val;
                            }
                            else if (RtnResult1[0, 0] == "-1")
                            {
                                val[0] = "-1";
                                val[1] = "查询待确认订单明细出错,请重试";
                                api.InLog("确认收获订单", RtnResult1[0, 1], operatorCode, DBNo);
                                return val;
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        // Any exception rolls back and logs the error row found in the stack
                        // trace; the finally block disposes conn1 on every path, including the
                        // early returns inside the try.
                        conn1.Rollback();
                        val[0] = "-1";

                        ht.InLog("汇总失败,抛出异常", ht.getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message, operatorCode, DBNo);
                        val[1] = "确认失败,请重试";
                    }
                    finally
                    {
                        conn1.Dispose();
                    }
                }
            }
            return val;
        }

        #endregion

        #region 前台h5页面调用函数


        /// <summary>
        /// 获取订单类型
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetOrderType(string warehouseCode, string ordercode, string DBNo)
        {
            // Status "0" returns the ordertype of the first matching po_order_h row, "1" means no
            // order and "-1" a query error; any other status leaves both slots null.
            string[] returnstr = new string[2];
            string strSql = "select ordertype from po_order_h where warehousecode = '" + EscapeSql(warehouseCode) + "' and ordercode = '" + EscapeSql(ordercode) + "'";
            string[,] arr3 = api._QueryData(strSql, DBNo);
            if (arr3[0, 0] == "0")
            {
                returnstr[0] = "0";
                returnstr[1] = arr3[1, 0];
            }
            else if (arr3[0, 0] == "1")
            {
                returnstr[0] = "1";
                returnstr[1] = "订单信息不存在,请检查";
            }
            else if (arr3[0, 0] == "-1")
            {
                returnstr[0] = "-1";
                returnstr[1] = "获取订单类型失败,请重试";
            }


            return returnstr;
        }

        /// <summary>
        /// 通过订单号获取汇总单号
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="orderCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetMergecodeByOrdercode(string warehouseCode, string orderCode, string DBNo)
        {
            string[] rtnArr = new string[2];
            string strSql = "select mergecode from wh_mergebill Where warehousecode = '" + EscapeSql(warehouseCode) + "' and orderCode = '" + EscapeSql(orderCode) + "'";
            // Every status other than "0", including a query error, is reported as "1" with cell
            // [0,1] as the message; when an order sits in several merges only the first mergecode
            // is returned.
            string[,] arr3 = api._QueryData(strSql, DBNo);
            if (arr3[0, 0] == "0")
            {
                rtnArr[0] = "0";
                rtnArr[1] = arr3[1, 0];
            }
            else
            {
                rtnArr[0] = "1";
                rtnArr[1] = arr3[0, 1];
            }

            return rtnArr;
        }

        /// <summary>
        /// 录入单据前查询订单是否存在
        /// </summary>
        /// <param name="warehouseCode">仓库编码</param>
        /// <param name="orderCode">单据代码</param>
        /// <param name="DBNo">域名</param>
        /// <returns></returns>
        public string[] GetorderCodeInfo(string warehouseCode, string orderCode, string DBNo)
        {
            string[] rtnArray = new string[4];

            string strSQL = string.Empty;

            string orderStatus = string.Empty;

            string custCode = string.Empty;

            // The order is joined to BD_CUSTOMERINFO, so an order whose customer code has no
            // customer row is reported as missing.
            strSQL = "  select orderstatus,b.custcode ,b.custname,ordertype from PO_ORDER_H a, BD_CUSTOMERINFO b " +
                     " Where a.custcode = b.custcode and warehouseCode = '" + EscapeSql(warehouseCode) + "' and orderCode = '" + EscapeSql(orderCode) + "'";

            string[,] RtnResult = api._QueryData(strSQL, DBNo);
            if (RtnResult[0, 0] == "0")
            {
                string orderstatus = RtnResult[1, 0];
                // A found order is accepted only while in Confirmed status; success fills slots 1
                // to 3 with custcode, custname and ordertype, and a query error is also reported
                // as "1".
                if (orderstatus != ClsStatus.PoOrderStatus.Confirmed)
                {
                    rtnArray[0] = "1";
                    rtnArray[1] = "单据未处于待收货状态,请检查";
                    return rtnArray;
                }

                rtnArray[0] = "0";
                rtnArray[1] = RtnResult[1, 1];
                rtnArray[2] = RtnResult[1, 2];
                rtnArray[3] = RtnResult[1, 3];


            }
            else if (RtnResult[0, 0] == "1")
            {
                rtnArray[0] = "1";
                rtnArray[1] = "单据不存在或类型选择不符,请检查";
            }
            else if (RtnResult[0, 0] == "-1")
            {
                rtnArray[0] = "1";
                rtnArray[1] = "获取单据信息出错,请重试";
            }
            return rtnArray;
        }

        /// <summary>
        /// 根据汇总单号,条码, 订单单号获取存货编码
        /// </summary>
        /// <param name="mergeCode">汇总单号,允许为空</param>
        /// <param name="orderCode">订单单号</param>
        /// <param name="invCode">采集的条码</param>
        /// <returns></returns>
        public string[] GetOrderIncodeByBarcode(string warehousecode, string mergeCode, string orderCode, string invCode, string DBNo)
        {
            string[] rtnArray = new string[3];

            List<Dictionary<string, string>> invIncodeByOrPro = new List<Dictionary<string, string>>();

            string whereInvCode = string.Empty;

            // An empty mergeCode limits the barcode to items on that single order; any other
            // value, including null, limits it to items on every order in the merge through
            // WH_MERGEBILL.
            if (mergeCode == string.Empty)
            {

                whereInvCode = " and invcode in (select invcode from PO_ORDER_H a, PO_ORDER_B b Where  a.ordercode = b.ordercode and a.warehousecode = '" + EscapeSql(warehousecode) + @"' and a.ordercode = '"
                                   + EscapeSql(orderCode) + "')";
            }
            else
            {

                whereInvCode = " and invcode in (select invcode from PO_ORDER_H a, PO_ORDER_B b Where  a.ordercode = b.ordercode and a.warehousecode = '" + EscapeSql(warehousecode) + @"'
                                           and a.ordercode in 
                                                    (select ordercode from WH_MERGEBILL Where warehousecode = '" + EscapeSql(warehousecode) + "' and mergecode = '" + EscapeSql(mergeCode) + "'))";
            }

            // whereInvCode is appended as an extra filter and passed with the barcode to
            // pb.GetInvcodeByBarcode; its result is read as status in cell [0,0] with data from
            // row 1.
            string[,] RtnResult = pb.GetInvcodeByBarcode(invCode, whereInvCode, DBNo);
            if (RtnResult[0, 0] == "0")
            {
                // Exactly one candidate (two rows counting the status row) returns "0"; several
                // candidates return "A" with only the first one, letting the caller tell a unique
                // match from an ambiguous barcode.
                if (RtnResult.GetLength(0) == 2)
                {
                    rtnArray[0] = "0";
                    rtnArray[1] = RtnResult[1, 0];
                }
                else
                {
                    rtnArray[0] = "A";
                    rtnArray[1] = RtnResult[1, 0];
                }
            }
            else if (RtnResult[0, 0] == "1")
            {
                rtnArray[0] = "1";
                rtnArray[1] = "条码无对应商品编码或在单据中不存在,请检查";
            }
            else if (RtnResult[0, 0] == "-1")
            {
                rtnArray[0] = "-1";
                rtnArray[1] = RtnResult[0, 1];

            }
            return rtnArray;
        }

        /// <summary>
        /// 获取单据中商品信息信息
        /// </summary>
        /// <param name="orderCode">单据代码</param>
        /// <param name="invcode">存货编码</param>
        /// <returns></returns>
        public string[] GetinvcodeInfo(string warehouseCode, string orderCode, string orderType, string invcode, string DBNo)
        {
            string[] rtnArray = new string[7];

            string strSQL = string.Empty;

            string invname = string.Empty;

            string invspec = string.Empty;

            string unitname = string.Empty;

            // minsamplenum follows the item's issample: '0' gives 0, '1' gives ordernum times the
            // property's samplenum over 100 cast to a whole number, '2' gives samplenum as is;
            // e.g. ordernum 250 with samplenum 4 under '1' gives 10, while the outer samplenum
            // sums earlier wh_sample rows and issample defaults to 'N' without a property row.
            strSQL = @" select orderstatus,c.invname,c.invspec,(select unitname from bd_unitinfo where unitcode = c.unitcode) unitname,
		                        b.ordernum, isnull((select sum(samplenum) from wh_sample where orderCode = a.orderCode and invcode = b.invcode),0) samplenum
                              , isnull((select issample from BD_inventory_PROPERTY Where warehousecode = a.warehousecode and invcode = b.invcode),'N') issample
                              , (select case when issample = '0' then '0' when issample = '1' then cast(b.ordernum * samplenum / 100 as decimal(15,0)) when issample = '2' then samplenum end  samplenum from bd_inventory_property where invcode=b.invcode and warehousecode='" + EscapeSql(warehouseCode) + @"') minsamplenum 
								
                            from PO_ORDER_H a, PO_ORDER_B b, BD_INVENTORYINFO c Where a.orderCode = b.orderCode and b.invcode = c.invcode and warehouseCode = '" + EscapeSql(warehouseCode) + "' " +
                      " and a.orderCode = '" + EscapeSql(orderCode) + "' and b.invcode = '" + EscapeSql(invcode) + "' and ordertype = '" + EscapeSql(orderType) + "'";

            List<Dictionary<string, object>> RtnResult = api.QueryDataList(strSQL, DBNo);
            // The code reads a single-element list as a status entry, errNO "1" meaning the item
            // is not on the order and anything else a query error; otherwise element 1 holds the
            // first data row.
            if (RtnResult.Count == 1)
            {
                if (pf.GetDictionaryValue(RtnResult[0], "errNO").ToString() == "1")
                {
                    rtnArray[0] = "1";
                    rtnArray[1] = "单据中不存在该商品品信息,请检查";
                }
                else
                {
                    rtnArray[0] = "1";
                    rtnArray[1] = "获取单据中商品信息信息出错,请重试";
                }
                return rtnArray;
            }

            Dictionary<string, object> iDictionary = RtnResult[1];
            invname = pf.GetDictionaryValue(iDictionary, "invname");
            invspec = pf.GetDictionaryValue(iDictionary, "invspec");
            unitname = pf.GetDictionaryValue(iDictionary, "unitname");
            string ordernum = pf.GetDictionaryValue(iDictionary, "ordernum", 0).ToString();
            string samplenum = pf.GetDictionaryValue(iDictionary, "samplenum", 0).ToString();
            string minsamplenum = pf.GetDictionaryValue(iDictionary, "minsamplenum", 0).ToString();
            string issample = pf.GetDictionaryValue(iDictionary, "issample", 0).ToString();

            // 'N' comes from the isnull default when no property row exists, so the minimum sample
            // count is forced to 0.
            if (issample == "N")
            {
                minsamplenum = "0";
            }

            rtnArray[0] = "0";
            rtnArray[1] = invname;
            rtnArray[2] = invspec;
            rtnArray[3] = unitname;
            // Each quantity is re-parsed as a decimal when pf.IsNumber accepts it; otherwise "0"
            // is returned in its place.
            rtnArray[4] = pf.IsNumber(ordernum) ? (decimal.Parse(ordernum)).ToString() : "0";
            rtnArray[5] = pf.IsNumber(samplenum) ? (decimal.Parse(samplenum)).ToString() : "0";
            rtnArray[6] = pf.IsNumber(minsamplenum) ? (decimal.Parse(minsamplenum)).ToString() : "0";

            return rtnArray;



        }

        /// <summary>
        /// 获取不良原因
        /// </summary>
        /// <param name="warehouseCode">仓库编码</param>
        /// <param name="Language">语言别</param>
        /// <param name="DBNo">域名</param>
        /// <param name="DoMan">操作人工号</param>
        /// <returns></returns>
        public string[] GetSampleRemark(string warehouseCode, string DBNo, string Language, string DoMan)
        {
            // Returns "0" followed by each remark for the warehouse in its own slot, "1" with a
            // localized message formatted with warehouseCode when none exist, or "-1" after
            // logging the query; any other status returns null.
            WMSService.HZ.HzTemplet HzT = new WMSService.HZ.HzTemplet();

            string[] returnstr = null;
            string strSql = "select remark from BD_SAMPLEREMARK Where warehouseCode = '" + EscapeSql(warehouseCode) + "'";
            string[,] arr = api._QueryData(strSql, DBNo);
            if (arr[0, 0] == "0")
            {
                returnstr = new string[arr.GetLength(0)];
                returnstr[0] = "0";
                for (int i = 1; i < arr.GetLength(0); i++)
                {
                    returnstr[i] = arr[i, 0];
                }
            }
            else if (arr[0, 0] == "1")//无数据
            {
                returnstr = new string[2];
                returnstr[0] = "1";
                returnstr[1] = string.Format(HzT.GetPointInfo("Public_UnqualifiedReasonNotExist", Language, DBNo), warehouseCode) ;
            }
            else if (arr[0, 0] == "-1")
            {
                returnstr = new string[2];
                returnstr[0] = "-1";
                HzT.InLog("ReceiptFunction.GetSampleRemark,获取不合格原因失败", arr[0, 1] + " sql语句" + strSql, DoMan, DBNo);
                returnstr[1] = HzT.AlertFail();
            }
            return returnstr;
        }

        /// <summary>
        /// 插入抽样信息
        /// </summary>
        /// <param name="warehouseCode">仓库编码</param>
        /// <param name="orderCode">订单单号</param>
        /// <param name="vcustvendorcode">客商编码</param>
        /// <param name="billtype">单据类型</param>
        /// <param name="invcode">存货编码</param>
        /// <param name="ordernum">订单数量</param>
        /// <param name="samplenum">抽样数量</param>
        /// <param name="unqualifiednum">不合格数量</param>
        /// <param name="sampleresult">抽样结果</param>
        /// <param name="remark">不合格原因</param>
        /// <param name="operatorCode">操作人</param>
        /// <param name="DBNo">域名</param>
        /// <returns></returns>
        public string[] Insert_WH_SAMPLE(string warehouseCode, string orderCode, string vcustvendorcode, string billtype, string invcode, string ordernum, string samplenum
            , string unqualifiednum, string sampleresult, string remark, string operatorCode, string DBNo)
        {
            string[] returnstr = new string[2];

            string[] strSql = new string[2];

            // The insert is only prepared here; it runs at the end together with the samplestatus
            // update in a single ExecSQLS call, and not at all if a check below fails.
            strSql[0] = "insert into WH_SAMPLE (warehouseCode,orderCode,custcode,ordertype,invcode,ordernum,samplenum,unqualifiednum,sampleresult,sampledate,sampletime,operatorCode,remark) Values ("
                + "'" + EscapeSql(warehouseCode) + @"',
                    '" + EscapeSql(orderCode) + @"',
                    '" + EscapeSql(vcustvendorcode) + @"',
                    '" + EscapeSql(billtype) + @"',
                    '" + EscapeSql(invcode) + @"',
                    '" + EscapeSql(ordernum) + @"',
                    '" + EscapeSql(samplenum) + @"',
                    '" + EscapeSql(unqualifiednum) + @"',
                    '" + EscapeSql(sampleresult) + @"',
                    CONVERT(varchar(10),getdate(),23),
                    CONVERT(varchar(10),getdate(),108),
                    '" + EscapeSql(operatorCode) + @"',
                    '" + EscapeSql(remark) + @"'
                    )";

            List<Dictionary<string, object>> RtnResult1 = api.GetInventoryProperty(warehouseCode, invcode, DBNo);
            // A single-element list is read as errNO and errMsg, and a non-zero errNO returns at
            // once; otherwise element 1 is the property row that supplies UnqualifiedRate.
            if (RtnResult1.Count == 1)
            {
                string returnflag = pf.GetDictionaryValue(RtnResult1[0], "errNO");
                string reason = pf.GetDictionaryValue(RtnResult1[0], "errMsg");
                if (returnflag != "0")
                {
                    if (returnflag == "1")
                    {
                        returnstr[0] = "1";
                        returnstr[1] = "未找到商品:" + invcode + "物流信息,请检查";
                    }
                    else if (returnflag == "-1")
                    {
                        returnstr[0] = "-1";
                        returnstr[1] = "获取商品:" + invcode + "物流信息失败,原因:" + reason;
                    }
                    return returnstr;

                }
            }
            //根据订单是验证存货编码是否存在
            string strSql2 = string.Format("select invcode from po_order_b where ordercode='{0}' and invcode ='{1}'", EscapeSql(orderCode), EscapeSql(invcode));
            string[,] s = api._QueryData(strSql2, DBNo);
            if (s[0, 0] == "1")
            {
                returnstr[0] = "1";
                returnstr[1] = "订单中未找到商品:" + invcode + "信息,请检查";
                return returnstr;
            }
            else if (s[0, 0] == "-1")
            {
                returnstr[0] = "-1";
                returnstr[1] = "校验订单中商品:" + invcode + "信息失败,原因:" + s[0, 1];
                return returnstr;
            }

            Dictionary<string, object> dictionary = RtnResult1[1];
            decimal unqualifiedrate = decimal.Parse(pf.GetDictionaryValue(dictionary, "UnqualifiedRate"));

            // sampleRate is the unqualified share as a percentage: 3 bad out of 50 sampled gives
            // 6, and with UnqualifiedRate 5 the status becomes "X", while 6 or less against a rate
            // of 6 gives "Y"; samplenum "0" throws DivideByZeroException and non-numeric text
            // throws FormatException, neither caught here.
            decimal sampleRate = decimal.Parse(unqualifiednum) / decimal.Parse(samplenum) * 100;

            string samplestatus = sampleRate > unqualifiedrate ? "X" : "Y";

            strSql[1] = @"update PO_ORDER_B set samplestatus = '" + samplestatus + "' Where orderCode = '" + EscapeSql(orderCode) + "' and invcode = '" + EscapeSql(invcode) + "'";

            // The insert and the update run together through ExecSQLS, and its result array is
            // returned as is.
            returnstr = api.ExecSQLS(strSql, DBNo);

            return returnstr;
        }

        /// <summary>
        /// 确认收货订单差异
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public string[] ConfirmDifference(string warehouseCode, string mergeCode, string json, string operatorCode, string DBNo)
        {
            string[] returnstr = new string[2];
            List<string> strSQLS = new List<string>();
            // json must be a list of objects holding invCode and remark; it is deserialized before
            // the try, so malformed json reaches the caller, while a missing key throws inside the
            // try.
            List<Dictionary<string, string>> difference = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(json);
            try
            {
                foreach (var item in difference)
                {
                    // Each remark is written to PO_ORDER_B.def for that item on every order of the
                    // merge in this warehouse.
                    string strSql = "update PO_ORDER_B set def = '" + EscapeSql(item["remark"]) + "' Where invcode = '" + EscapeSql(item["invCode"]) + "'"
                        + " and ordercode in " 
                        + " (select ordercode from WH_MERGEBILL where warehousecode = '" + EscapeSql(warehouseCode)  +"' and mergecode = '" + EscapeSql(mergeCode) + "')" ;

                    strSQLS.Add(strSql);
                }

                // Confirmation runs only when all remark updates report "0"; it then repeats the
                // full ConfirmReceiptTask checks and returns that method's result.
                returnstr = api.ExecSQLS(strSQLS.ToArray(), DBNo);
                if (returnstr[0] != "0")
                {
                    return returnstr;
                }

                returnstr = ConfirmReceiptTask(warehouseCode, mergeCode, operatorCode, DBNo);
            }
            catch (Exception e)
            {
                returnstr[0] = "-1";
                returnstr[1] = "提交出错,请重试";
                ht.InLog("汇总失败,抛出异常", ht.getErrorRowNow(e.StackTrace,FileName) + "\r\n 错误信息:" + e.Message, operatorCode, DBNo);
            }
            return returnstr;
        }

        #endregion


         public string[] CheckInStock_SH(string warehouseCode, string erp_Corp, string erp_warehouseId, string storageCode, string cl068, string DBNo,WMSService.OdbcConnEx odbcConnEx)
        {
            // On success val holds "0", the location's storagetype and its areacode; on failure
            // slot 1 holds the message.
            string[] val = new string[3];
            // An empty or null cl068 is read from the warehouse strategy: result[1] is JSON whose
            // "*" entry is itself a JSON object, and its "068" key supplies the value.
            if (cl068 == string.Empty || cl068 == null)
            {
                string[] result = api.GetSm_StrategyInfo_Fast(warehouseCode, DBNo);
                if (result[0] != "0")
                {
                    return result;
                }


                var dynamicStrategy = JsonConvert.DeserializeObject<Dictionary<string, object>>(result[1]);
                var BDCore_SM_STRATEGY = JsonConvert.DeserializeObject<Dictionary<string, string>>(dynamicStrategy["*"].ToString());
                cl068 = pf.GetDictionaryValue(BDCore_SM_STRATEGY, "068");
            }
            string queryFreezestatus = "select freezestatus,storagetype,areacode from bd_storageinfo where warehousecode='" + EscapeSql(warehouseCode) + "' and storagecode ='" + EscapeSql(storageCode) + "'";
            // The location checks run on the caller's odbcConnEx instead of opening a new
            // connection.
            string[,] resultBD = api._QueryData(queryFreezestatus, odbcConnEx);

            if (resultBD[0, 0] == "0")
            {
                // freezestatus "1" blocks putaway on the location; any other value passes and its
                // type and area are kept.
                if (resultBD[1, 0] == "1")
                {
                    val[0] = "1";
                    val[1] = "库位已经冻结,不能上架,请检查";
                    return val;
                }

                val[1] = resultBD[1, 1];//储位类型
                val[2] = resultBD[1, 2];//储位区
            }
            else if (resultBD[0, 0] == "1")
            {
                val[0] = "1";
                val[1] = "库位信息不存在,请检查";
                return val;
            }
            else if (resultBD[0, 0] == "-1")
            {
                val[0] = "-1";
                ht.InLog("ReceiptFunction.CommitReceipt,RFID组盘收货提交，校验库存组织", resultBD[0, 1] + " sql语句" + queryFreezestatus, "", DBNo);
                val[1] = ht.AlertFail();
                return val;
            }

            // The location is rejected when any stock row or any status '0' receipt row on it has
            // a different ownercode; rows are matched by storagecode alone, and one returned row
            // is enough. ConfirmReceiptTask has already moved its own rows to '-', so they do not
            // count here.
            string strSql4 = "select id from wh_stock where ownercode !='" + EscapeSql(erp_Corp) + "' and storagecode='"
                + EscapeSql(storageCode) + "' union all select id from wh_receipt where ownercode !='" + EscapeSql(erp_Corp) + "' and storagecode='"
                + EscapeSql(storageCode) + "' and status='0'";
            string[,] result5 = api._QueryData(strSql4, odbcConnEx);
            if (result5[0, 0] == "0")
            {
                val[0] = "1";
                val[1] = "该库位存在其他组织的库存或未确认的组盘信息,请检查";
                api.InLog("上架检查", strSql4, "00001", DBNo);
                return val;
            }
            else if (result5[0, 0] == "-1")
            {
                val[0] = "-1";
                ht.InLog("ReceiptFunction.CommitReceipt,RFID组盘收货提交，校验库存组织", result5[0, 1] + " sql语句" + strSql4, "", DBNo);
                val[1] = ht.AlertFail();
                return val;
            }
            else
            {
                // When cl068 is "0", the location must also hold no stock and no status '0'
                // receipt row from a different erp_warehouseid; other cl068 values skip this
                // check.
                if (cl068 == "0")
                {
                    string strSql25 = "select id from wh_stock where erp_warehouseid !='"
                     + EscapeSql(erp_warehouseId) + "' and storagecode='"
                     + EscapeSql(storageCode) + "' union all select id from wh_receipt where erp_warehouseid !='"
                     + EscapeSql(erp_warehouseId) + "' and storagecode='"
                     + EscapeSql(storageCode) + "' and status='0'";
                    string[,] result25 = api._QueryData(strSql25, odbcConnEx);
                    if (result25[0, 0] == "0")
                    {
                        val[0] = "1";
                        val[1] = "该库位存在其他ERP仓库的库存或未确认的组盘信息,请检查";
                        return val;
                    }
                    else if (result25[0, 0] == "-1")
                    {
                        val[0] = "-1";
                        ht.InLog("ReceiptFunction.CommitReceipt,RFID组盘收货提交，校验库存仓库", result25[0, 1] + " sql语句" + strSql25, "", DBNo);
                        val[1] = ht.AlertFail();
                        return val;
                    }
                }
                // Reaching here means every check passed; slots 1 and 2 still hold the type and
                // area set above.
                val[0] = "0";
                return val;
            }
        }
    }


}
