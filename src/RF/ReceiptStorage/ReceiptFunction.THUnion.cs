/*
 * Confirms a merged return receipt. It first checks that no order in the merge still has an
 * outstanding item and that all its receipts name one ERP company and one ERP warehouse. Then,
 * inside one ODBC transaction, it posts each receipt line into stock, closes the receipts, updates
 * the merged purchase orders and writes one summary inbound bill per order. The codes set here are
 * "0" for success, "1" for a business refusal with a message, and "-1" for a logged failure; codes
 * from CheckOrderStatus and CheckInStock_SH are passed on unchanged. Results of api._QueryData
 * hold a status in cell [0,0] ("0" rows found, "1" none, "-1" error with the message in [0,1]),
 * and data starts at row 1. Receipt rows are marked '-' while being processed and '2' when done,
 * so a rollback returns them to '0' for a retry.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Data.SqlClient;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System.Collections;

using WMSService;

namespace RF.ReceiptStorage
{
    public partial class ReceiptFunction
    {
        #region 退货单合单确认
        /// <summary>
        /// 合单退货确认订单
        /// </summary>
        /// <param name="warehouseCode">仓库编码</param>
        /// <param name="mergeCode">合并编码</param>
        /// <param name="operatorCode">操作人编码</param>
        /// <param name="DBNo">库别</param>
        /// <returns></returns>

        public string[] ConfirmReceiptTask_THUnion(string warehouseCode, string mergeCode, string operatorCode, string DBNo)
        {
            string[] returnValue = new string[2];
            // Any result other than "0" from CheckOrderStatus goes back to the caller unchanged,
            // before any query runs.
            returnValue = CheckOrderStatus(warehouseCode, mergeCode, operatorCode, DBNo);
            if (returnValue[0] != "0")
            {
                return returnValue;
            }
            // The unescaped code is kept for CheckInStock_SH and GetOrderOpationSQL_Where, while
            // the SqlText-escaped copies are the ones spliced into SQL text below.
            string rawWarehouseCode = warehouseCode;
            warehouseCode = SqlText(warehouseCode);
            mergeCode = SqlText(mergeCode);
            // For each item across the merged orders of this warehouse, asks
            // dbo.getPoOrderSchedule_invcode_TH for a quantity and keeps only items where it is
            // above zero; dbo.getjian turns that quantity and the item's package into the package
            // column.
            string sql = " select invname,invcode,dbo.getjian(cast(cast(num as decimal(15,2)) as float),dbo.GetPackage(invcode)) as package,cast(isnull(num,0) as float) as num from ( "
                       + " select invcode,invname,dbo.getPoOrderSchedule_invcode_TH('" + warehouseCode + "','" + mergeCode + "',invcode) as num from  po_order_h a,po_order_b b where a.ordercode=b.ordercode and  "
                       + " exists (select ordercode from  wh_mergebill where mergecode='" + mergeCode + "' and ordercode=b.ordercode) and a.warehousecode='" + warehouseCode + "' group by invcode,invname) aaa "
                       + " where isnull(num,0)>0 order by invcode";

            string[,] p;
            string[,] P5;
            // This query runs on its own DBNo connection, before and outside the transaction
            // opened below.
            p = api._QueryData(sql, DBNo);

            #region 收货单尚未完成
            // Status "0" means at least one item still has a positive quantity, so confirmation is
            // refused with code "1"; status "1" (no rows) falls through, and the merge counts as
            // fully received.
            if (p[0, 0] == "0")
            {
                returnValue[0] = "1";
                returnValue[1] = "该退货单有尚未收货的商品，无法确认订单";
                return returnValue;
            }
            else if (p[0, 0] == "-1")
            {
                // A query error is reported as "-1" and logged with the database message from cell
                // [0,1].
                returnValue[0] = "-1";
                returnValue[1] = "确认订单失败";
                api.InLog("合单退货确认订单失败", p[0, 1], operatorCode, DBNo);
                return returnValue;
            }
            #endregion
            #region 收货单的erp信息
            string Corp = string.Empty;
            string erpwh = string.Empty;
            // Reads the distinct ERP company and ERP warehouse pairs over the merge's receipts;
            // the single pair found becomes the owner and ERP warehouse of the summary bills
            // written later.
            sql = "select distinct erp_corp,erp_warehouseid from wh_receipt where mergecode='" + mergeCode + "'";

            p = api._QueryData(sql, DBNo);
            if (p[0, 0] == "0")
            {
                // Row 0 is the status row, so a length above 2 means at least two distinct pairs.
                // For example, a length of 3 is the status row plus two data rows, and the merge
                // is refused.
                if (p.GetLongLength(0) > 2)
                {
                    returnValue[0] = "1";
                    returnValue[1] = "该订单的收货信息中包含多个ERP仓库的收货信息，不能确认订单";
                    return returnValue;
                }
                Corp = p[1, 0];
                erpwh = p[1, 1];
            }
            else if (p[0, 0] == "1")
            {
                returnValue[0] = "1";
                returnValue[1] = "该订单没有可确认的收货信息";
                return returnValue;
            }
            else if (p[0, 0] == "-1")
            {
                returnValue[0] = "-1";
                returnValue[1] = "确认订单失败";
                api.InLog("合单退货确认订单失败", "错误信息:" + p[0, 1] + "\r\n" + "sql语句:" + sql, operatorCode, DBNo);
                return returnValue;
            }
            #endregion
            // Everything up to Commit runs on this one connection through OdbcConnEx, so the
            // stock, receipt, order and summary bill changes are committed or rolled back
            // together.
            using (OdbcConnection conn = api.OpenConnection(DBNo))
            {
                if (conn != null)
                {
                    conn.Open();
                    using (OdbcConnEx com = new OdbcConnEx(conn))
                    {
                        try
                        {
                            // Claims the merge's open receipts (status '0') by setting them to '-'
                            // first. The select below and the final move to '2' therefore touch
                            // only rows that went through this step, and a repeated confirmation
                            // finds no '0' rows.
                            sql = "update WH_RECEIPT set status = '-',ConfirmMan='" + SqlText(operatorCode) + "',ConfirmDate=convert(varchar(10),getdate(),120),ConfirmTime=convert(varchar(10),getdate(),114) "
                                + " Where warehousecode = '" + warehouseCode + "' and mergecode = '" + mergeCode + "' and status = '0'";

                            com.commandText = sql;
                            com.ExecuteScalar();
                            // Loads each claimed receipt line with the batch attributes that
                            // identify a stock row. The three nullable producenum columns come
                            // back as empty strings, so they compare with the isnull(...,'') tests
                            // in the stock lookup.
                            sql = "select id,invcode,producedate,expirydate,producenum,storagecode,erp_corp,erp_warehouseid,num,dbo.getpackage(invcode) package,mergecode, billtype,isnull(producenum_In,'') producenum_in,isnull(producenum_Pro,'') producenum_pro,isnull(producenum_supplier,'') producenum_supplier from wh_receipt "
                                + " where warehousecode = '" + warehouseCode + "' and mergecode = '" + mergeCode + "' and status = '-'";

                            //查询单据//
                            List<Hashtable> htb = com.QueryData(sql);

                            // A null list is treated as a query failure: the claim is rolled back
                            // and the SQL is logged.
                            if (htb == null)
                            {
                                com.Rollback();
                                conn.Close();
                                returnValue[0] = "-1";
                                returnValue[1] = "确认订单失败";
                                api.InLog("合单退货确认订单失败", "sql语句:" + sql, operatorCode, DBNo);
                                return returnValue;
                            }

                            // No claimed rows means nothing is left to confirm, for example when
                            // the receipts were already past status '0'; the claim is rolled back
                            // and "1" returned.
                            if (htb.Count == 0)
                            {
                                com.Rollback();
                                conn.Close();
                                returnValue[0] = "1";
                                returnValue[1] = "没有可确认的订单";
                                return returnValue;
                            }




                            // Each receipt line is posted on its own. Because the lookup runs
                            // inside this transaction, two lines with the same attributes land in
                            // one stock row: the first inserts it and the second adds to it.
                            foreach (Hashtable h in htb)  //单据表
                            {
                                #region 从一个单据中逐条取出数据
                                string id = pf.IfNull(h["id"]);
                                string invcode = pf.IfNull(h["invcode"]);
                                string producedate = pf.IfNull(h["producedate"]);
                                string expirydate = pf.IfNull(h["expirydate"]);

                                string producenum = pf.IfNull(h["producenum"]);

                                string storagecode = pf.IfNull(h["storagecode"]);
                                string erp_corp = pf.IfNull(h["erp_corp"]);
                                string erpwarehousecode = pf.IfNull(h["erp_warehouseid"]);

                                // A num that cannot be parsed makes Convert.ToDecimal throw, which
                                // rolls the whole confirmation back in the catch block.
                                decimal num = Convert.ToDecimal(pf.IfNull(h["num"]));
                                string package = pf.IfNull(h["package"]);
                                string mergeCode_l = pf.IfNull(h["mergecode"]);
                                string strBillType = pf.IfNull(h["billtype"]);
                                string producenum_In = pf.IfNull(h["producenum_in"]);
                                string producenum_Pro = pf.IfNull(h["producenum_pro"]);
                                string producenum_Suppler = pf.IfNull(h["producenum_supplier"]);
                                string inBath = string.Empty;
                                string AreaCode = string.Empty;

                                #endregion

                                //判断入库批次//
                                returnValue = CheckInStock_SH(rawWarehouseCode, erp_corp, erpwarehousecode, storagecode, string.Empty, DBNo, com);
                                // Any code other than "0" from CheckInStock_SH is handed back to
                                // the caller as it stands.
                                if (returnValue[0] != "0")
                                {
                                    return returnValue;
                                }

                                // These two values are used only when a new stock row is inserted:
                                // the second element goes into the storagetype column and the
                                // third into areacode.
                                inBath = returnValue[1];
                                AreaCode = returnValue[2];

                                #region 更新库存信息

                                // A stock row matches only if it is unfrozen (freezestatus '0')
                                // and each batch attribute equals the receipt line's, with nulls
                                // on the stock side compared as empty strings.
                                sql = " select id from WH_STOCK where warehousecode = '" + warehouseCode + "' and invcode = '" + invcode + "' and storagecode = '" + storagecode + "' "
                                    + " and isnull(producedate,'') = '" + producedate + "' and  isnull(expirydate,'') = '" + expirydate + "' and  isnull(producenum,'') = '" + producenum + "'"
                                    + " and freezestatus='0' and isnull(erp_warehouseid,'')='" + erpwarehousecode + "' and isnull(producenum_in,'')='" + producenum_In + "' "
                                    + " and isnull(producenum_pro,'')='" + producenum_Pro + "' and isnull(producenum_supplier,'')='" + producenum_Suppler + "'";
                                P5 = api._QueryData(sql, com);

                                // Status "0": the quantity is added to the first matching row,
                                // P5[1,0].
                                if (P5[0, 0] == "0")  //有库存
                                {
                                    //更新库存信息//
                                    sql = "update WH_STOCK set num = isnull(num,0) + " + num + " Where id = " + P5[1, 0];
                                    com.commandText = sql;
                                    com.ExecuteScalar();

                                    //库存变动表//
                                    sql = pf.GetStockChangeSQL(num, id, P5[1, 0], WmsTools.OrderStatus.ClsStatus.TaskBillType.receiptStorage, "0");
                                    // Records the movement from the receipt line id to the
                                    // existing stock id; the final "0" marks an existing row, and
                                    // "1" is passed after an insert.
                                    com.commandText = sql;
                                    com.ExecuteScalar();
                                }
                                else if (P5[0, 0] == "1") //无库存
                                {
                                    string strZero = "0";

                                    //新建库存信息//
                                    sql = " set nocount on;insert into WH_STOCK(ownercode,warehousecode,storagecode,storagetype,inbatch,invcode,num,tasknum,package,qualitydaynum,producedate,expirydate,producenum,freezestatus,areacode,erp_warehouseid,producenum_in,producenum_pro,producenum_supplier) values " +
                                                        "('" + erp_corp + "', '" + warehouseCode + "', '" + storagecode + "', '" + inBath + "', dbo.getdatetime('date'), '" + invcode + "', '" + num + "', '0', '" + package + "', '0', '" + producedate + "', '" + expirydate + "', '" + producenum + "', '0', '" + AreaCode + "', '" + erpwarehousecode + "'" +
                                                        ",'" + producenum_In + "','" + producenum_Pro + "','" + producenum_Suppler + "');select @@IDENTITY as ID";

                                    //执行//
                                    com.commandText = sql;
                                    // set nocount on suppresses the insert's row count, so
                                    // ExecuteScalarByResult reads the @@IDENTITY select, which is
                                    // the new stock id used in the movement record below.
                                    object resultObj = com.ExecuteScalarByResult();
                                    string id_l = Convert.ToString(resultObj);

                                    //库存变动表//
                                    sql = pf.GetStockChangeSQL(num, id, id_l, WmsTools.OrderStatus.ClsStatus.TaskBillType.receiptStorage, "1");
                                    com.commandText = sql;
                                    com.ExecuteScalar();

                                }
                                else if (P5[0, 0] == "-1")  //异常
                                {
                                    // A failed lookup rolls back every stock and receipt change
                                    // made so far for this merge and returns "-1".
                                    com.Rollback();
                                    returnValue[0] = "-1";
                                    returnValue[1] = "操作失败，请重试";
                                    // If writing the log itself fails, the message is extended
                                    // with both the lookup error and the logging error.
                                    string[] strTemp = ht.InLog("ReceiptFunction.commitInstock,校验库存信息失败", "原因:" + P5[0, 1] + " sql语句" + sql, operatorCode, DBNo);
                                    if (strTemp[0] != "0")
                                    {
                                        returnValue[0] = "-1";
                                        returnValue[1] = returnValue[1] + "  记录系统错误信息失败,本次错误信息为:" + P5[0, 1] + " 记录错误信息失败的错误为:" + strTemp[1];
                                    }

                                    return returnValue;
                                }

                                #endregion
                            }

                            #region 收货单状态，更新为完成
                            // After all lines are posted, the claimed receipts move from '-' to
                            // '2', stamped with the confirmer and the current date and time.
                            sql = "update WH_RECEIPT set status = '2',ConfirmMan='" + SqlText(operatorCode) + "',ConfirmDate=convert(varchar(10),getdate(),120),ConfirmTime=convert(varchar(10),getdate(),114) "
                                + " Where warehousecode = '" + warehouseCode + "' and mergecode = '" + mergeCode + "' and status = '-'";

							com.commandText = sql;
                            com.ExecuteScalar();
                            #endregion

                            #region 订单状态更改
                            // Only merged orders still in Confirmed status become Receipted and
                            // have receiptcount raised by one; orders in any other status keep
                            // both.
                            sql = " update PO_ORDER_H set orderstatus = '" + WmsTools.OrderStatus.ClsStatus.PoOrderStatus.Receipted + "',receiptcount = isnull(receiptcount,0) + 1 "
                                + " from PO_ORDER_H a Where exists (select ordercode from WH_MERGEBILL where warehousecode = a.warehousecode "
                                + " and mergecode = '" + mergeCode + "' and ordercode = a.ordercode) and orderstatus = '"
                                + WmsTools.OrderStatus.ClsStatus.PoOrderStatus.Confirmed + "'";
                            com.commandText = sql;
                            com.ExecuteScalar();
                            // Every detail line of every merged order gets its stored quantity set
                            // to its ordered quantity, with no warehouse filter.
                            sql = "update po_order_b set storenum=ordernum where ordercode in (select ordercode from wh_mergebill where mergecode='"+mergeCode+"')";
                            com.commandText = sql;
                            com.ExecuteScalar();
                            #endregion

                            #region 产生入库汇总单

                            //先复制入库头//
                            sql = "insert into po_final_h(billcode,  ordercode, warehouseCode,  orderdate, billdate, billtime,custCode,  billtype,  status, printstatus, iprintcount,ownerCode,erp_corp,erp_warehouseid,dockstatus,erp_orderID,isFromDS,makercode,makername,auditorcode,auditorname) select " +
                                    " dbo.trim(ordercode)+cast(isnull(fordercount,0)+1 as char), ordercode," +
                                    " warehouseCode,   orderdate,   dbo.getdatetime('date'),dbo.getdatetime('time'), " +
                                   " custCode, billtype, '1', 'N', 0,ownerCode,'" + Corp + "','" + erpwh + "','N',erp_orderID,isFromDS,makercode,makername,auditorcode,auditorname" +
                                   " from po_order_h  where  warehouseCode = '" + warehouseCode + "' and ordercode in (select ordercode from wh_mergebill where mergecode='"+mergeCode+"')";

                            // Writes one summary header per merged order in this warehouse. Its
                            // bill code is the trimmed order code followed by fordercount+1; for
                            // example, order PO1 with fordercount 2 gives a code starting PO13.
                            // The owner fields come from the single ERP pair checked earlier.
                            com.commandText = sql;
                            com.ExecuteScalar();

                            //复制入库明细//
                            sql = "insert into po_final_b (billcode,  invCode,  invname,  invspec, unitcode, producenum,  expirydate,producedate, inprice, num,erp_order_bid,mxid,BomCode_Final,orderbID,producenum_in,producenum_pro,producenum_supplier) "
                                + " select  dbo.trim(a.ordercode)+cast(isnull(a.fordercount,0)+1 as char), invCode, b.invname,  b.invspec,"
                                + " b.unitcode,isnull(b.producenum,''),  isnull(b.expirydate,''),isnull(b.producedate,''),  b.inprice,  sum(b.ordernum)"
                                + " ,erp_order_bid,b.id,b.BomCode_b,b.id,isnull(b.producenum_in,''),isnull(b.producenum_pro,''),isnull(b.producenum_supplier,'') from po_order_h a,po_order_b b where a.ordercode=b.ordercode and  a.warehouseCode = '" + warehouseCode + "'"
                                + " and a.ordercode in (select ordercode from wh_mergebill where mergecode='" + mergeCode + "') "
                                + " group by a.ordercode,isnull(a.fordercount,0),b.invCode,b.invname,b.invspec,b.unitcode,isnull(b.producenum,''),isnull(b.expirydate,''),isnull(b.producedate,''),b.inprice,b.erp_order_bid,b.id,b.BomCode_b,isnull(b.producenum_in,''),isnull(b.producenum_pro,''),isnull(b.producenum_supplier,'')";
                            // Detail lines build the same bill code expression, so they match
                            // their header while fordercount stays unchanged. Quantities are
                            // summed ordered quantities, grouped down to each order detail id.
                            com.commandText = sql;
                            com.ExecuteScalar();

							//订单结单//
                            //更新完成//



                            sql = ht.GetOrderOpationSQL_Where("po_order_h", "ordercode", " and ordercode in (select ordercode from wh_mergebill where  warehouseCode = '" + warehouseCode + "' and mergecode='" + mergeCode + "') "
                                  + " and warehouseCode='" + warehouseCode + "' and ownerCode='" + Corp + "' and dbo.CheckPoOrderDone(ordercode)='1'", "入库订单", "生成入库单", "", rawWarehouseCode);
                            // Builds, through ht, an operation record for merged orders that
                            // dbo.CheckPoOrderDone reports as done ('1'), logged as generating the
                            // inbound bill.
                            com.commandText = sql;
                            com.ExecuteScalar();
                            //关闭操作//
                            sql = ht.GetOrderOpationSQL_Where("po_order_h", "ordercode", " and ordercode in (select ordercode from wh_mergebill where  warehouseCode = '" + warehouseCode + "' and mergecode='" + mergeCode + "') "
                                  + "and warehouseCode='" + warehouseCode + "' and ownerCode='" + Corp + "' and dbo.CheckPoOrderDone(ordercode)='0' ", "入库订单", "自动关闭", "", rawWarehouseCode);
                            // Same for orders reported as not done ('0'), logged as an automatic
                            // close.
                            com.commandText = sql;
                            com.ExecuteScalar();
                            //入库订单状态修改//
                            sql = " update po_order_h  set orderstatus='4' where ordercode in (select ordercode from wh_mergebill where  warehouseCode = '" + warehouseCode + "' and mergecode='" + mergeCode + "') "
                                  + " and warehouseCode='" + warehouseCode + "' and ownerCode='" + Corp + "' and dbo.CheckPoOrderDone(ordercode)='0' ";
                            // Not-done orders get orderstatus '4'; done orders keep the status
                            // they already have.
                            com.commandText = sql;
                            com.ExecuteScalar();

                            //订单为本次确认出库确认单数//
                            sql = "update po_order_h  set fordercount=(fordercount+1) where ordercode in (select ordercode from wh_mergebill where mergecode='" + mergeCode + "' ) and warehouseCode='" + warehouseCode + "' and ownerCode='" + Corp + "'";
                            // fordercount is raised only after both summary inserts, so the next
                            // confirmation of the same order produces a new bill code instead of
                            // repeating this one.
                            com.commandText = sql;
                            com.ExecuteScalar();


                            #endregion

                            com.Commit();


                            // Success sets only element 0 to "0"; the rest of the array stays as
                            // the last CheckInStock_SH call returned it.
                            returnValue[0] = "0";
                        }

                        catch (Exception ex)
                        {
                            //触发器回滚//
                            com.Rollback();
                            // Any exception after the transaction starts, such as an SQL error or
                            // a failed conversion, rolls everything back and returns "-1".
                            returnValue[0] = "-1";

                            // The log entry holds the source line that getErrorRowNow finds from
                            // the stack trace and FileName, the exception message, and the last
                            // SQL text assigned, which is the statement that was running.
                            ht.InLog("汇总失败,抛出异常"
                                , ht.getErrorRowNow(ex.StackTrace, FileName)
                                + "\r\n 错误信息:" + ex.Message
                                + "\r\nSQL语句:" + sql
                                , operatorCode, DBNo);

                            returnValue[1] = "确认失败,请重试";

                            return returnValue;

                        }
                    }
                }
            }
            // Reached after a commit, or when OpenConnection returns null; in that case
            // returnValue is still the array from before the connection block.
            return returnValue;

        }
        #endregion

    }
}
