/*
 * Confirms a merged packaging receipt, grouped under one MergeCode, and turns it into stock and
 * final inbound bills through one OdbcConnEx that is committed once at the end. The caller's JSON
 * rows first pass an over-receipt check, then either update the pending wh_receipt rows or simply
 * confirm them, moving them from status 0 to S. Every S row of the merge is then added to
 * WH_STOCK. Next, for each distinct order code and ERP warehouse, the S rows are summed into
 * wh_receipt_group, allocated to po_order_b lines, staged in the po_final_*_tmp tables and copied
 * into po_final_h and po_final_b. Finally, order headers get their closing states and receipt rows
 * become status 2; the returned pair holds a code ("0", "1", "-1" or "C") and a message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Web;
using System.Web.Services;
using WMSService.HZ;

namespace WMSService
{
    public partial class WmsImpl : System.Web.Services.WebService
    {
        #region 包装入库复核
        #region 复核提交
        /// <summary>
        /// 单件明细复核
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public string[] ConfirmReview_SimpleProduce(string warehousecode, string MergeCode, string userID, string json, string DBNo,string IsCY)
        {
            // messageList[0] carries the result code and messageList[1] the text; the success path
            // sets only slot 0, so slot 1 stays null there.
            string[] messageList = new string[2];
            string sql = String.Empty, ownercode = String.Empty;
            // Single quotes in MergeCode are doubled because the value is pasted into SQL string
            // literals in almost every statement below; a null MergeCode becomes an empty string
            // instead of throwing.
            MergeCode = (MergeCode ?? "").Replace("'", "''");
            // The owner code comes from any one pending (status '0') receipt row of the merge and
            // later scopes the final order-header updates; with no pending row the call stops
            // before anything is written.
            sql = " select top 1 ownercode from wh_receipt where mergecode='" + MergeCode + "' and status='0'";
            // The code reads _QueryData's result as a status grid: [0,0] is "0" when rows came
            // back (data from row 1), "1" when none did, and "-1" on error with the message in
            // [0,1]. Every _QueryData call below is read the same way.
            string[,] resultstring = _QueryData(sql, DBNo);
            if (resultstring[0, 0] == "0")
            {
                ownercode = resultstring[1, 0];
            }
            else if (resultstring[0, 0] == "1")
            {
                // No pending rows gives business code "1"; no connection has been opened yet, so
                // nothing changes.
                messageList[0] = "1";
                messageList[1] = "没有可提交的明细";
                return messageList;
            }
            else
            {
                messageList[0] = "-1";
                messageList[1] = "提交失败";
                InLog("获取包装入库货主失败", "错误信息:\r\n" + resultstring[0, 1] + "\r\nsql语句:" + sql, userID, DBNo);
                return messageList;
            }

            // Only IsCY equal to "N" runs the quantity-difference check; any other value, null
            // included, skips it and goes straight to submitting.
            if (IsCY == "N")
            {
                // Lists order lines whose ordered quantity differs from the total pending num
                // received against them in this merge. Example: a line ordered 100 with pending
                // rows of 60 and 30 sums to 90, so it is listed.
                sql = @"select a.id from po_order_b a,(select orderbid,sum(num) as num from wh_receipt where mergecode='" + MergeCode + @"'  and status='0' group by orderbid) b where a.id=b.orderbid and  a.ordernum<>b.num";
                resultstring = _QueryData(sql, DBNo);
                if (resultstring[0, 0] == "0")
                {
                    // Any differing line returns "C" with a question instead of submitting, and no
                    // data is touched; a "1" result (no differences) falls through to the submit.
                    messageList[0] = "C";
                    messageList[1] = "待确认数量与订单数量不一致，是否要强制提交？";
                    return messageList;
                }
                else if (resultstring[0, 0] == "-1")
                {
                    messageList[0] = "-1";
                    messageList[1] = "提交失败";
                    InLog("检测包装生产订单收货是否有差异失败", "错误信息:\r\n" + resultstring[0, 1] + "\r\nsql语句:\r\n" + sql, userID, DBNo);
                    return messageList;
                }
            }

                // HzTemplet is used only at the end, to build the order-operation statements that
                // run before the order-status changes.
                HzTemplet HzTemplet = new HzTemplet();
                // Each JSON element is a string array read by fixed position in the loop below; a
                // row with fewer than eleven entries throws there and is handled by the catch.
                List<string[]> JsonList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string[]>>(json);
                // An empty list returns "1" before any connection is opened.
                if (JsonList.Count <= 0)
                {
                    messageList[0] = "1";
                    messageList[1] = "没有可提交的待入库信息";
                    return messageList;
                }
                // When OpenConnection returns null the whole block is skipped and the method
                // returns messageList with both slots unset.
                using (OdbcConnection con = OpenConnection(DBNo))
                {
                    //连接数据库执行语句
                    if (con != null)
                    {
                        // The connection is opened here; most early exits below also close it
                        // explicitly before the using block disposes it.
                        con.Open();
                        // Every write from here on goes through OE, and OE.Commit is called in one
                        // place near the end; each failure path calls OE.Rollback first, so
                        // partial updates are not committed.
                        using (OdbcConnEx OE = new OdbcConnEx(con))
                        {
                            // Any exception in the steps below, for example decimal.Parse on a
                            // non-numeric quantity or id, lands in the catch, which rolls back and
                            // returns "-1".
                            try
                            {
                                #region 更新wh_receipt表
                                // Row layout: [0] receipt id, [1] new quantity, [2] box rule, [3]
                                // box count, [4] batch number, [5]-[8] the old quantity, box rule,
                                // box count and batch, [9] order line id, [10] item name used only
                                // in messages.
                                foreach (string[] st in JsonList)
                                {
                                    string id = st[0];
                                    string newReceNum = st[1];//新实际理货的数量
                                    string producenum = st[4];
                                    string BoxRule = st[2];//箱规
                                    string BoxCnt = st[3];//箱数
                                    string oldReceNum = st[5];
                                    string oldproducenum = st[8];
                                    string oldBoxRule = st[6];
                                    string oldBoxCnt = st[7];
                                    string orderbid = st[9];//订单明细表ID
                                    string invname = st[10];
                                    bool updateNumFlg = false;
                                    #region 数量发生过变化
                                    // New and old values are compared as text, so "30" against
                                    // "30.0" counts as a change; when any of the four differ, the
                                    // current row is copied to the log table before it is
                                    // overwritten.
                                    if ((newReceNum != oldReceNum) || (BoxRule != oldBoxRule) || (BoxCnt != oldBoxCnt) || (producenum != oldproducenum))
                                    {
                                        string[] messagestr;
                                        //生成与wh_receipt的临时表
                                        messagestr = CopyData_Table("wh_receipt", "wh_receipt_baselog", "复核修改","where id ="+id, userID, DBNo, false, "");
                                        // Any result other than "A" aborts the whole submit, rolls
                                        // back and logs the returned message.
                                        if (messagestr[0] != "A")
                                        {
                                            OE.Rollback();
                                            con.Close();
                                            messageList[0] = "-1";
                                            messageList[1] = "提交失败";
                                            InLog("包装入库复核失败，获取复核修改数据备份语句失败", "错误信息:\r\n" + messagestr[1] + "\r\nsql语句:" + sql, userID, DBNo);
                                            return messageList;
                                        }
                                        sql = messagestr[1];
                                        OE.commandText = sql;
                                        OE.ExecuteScalar();
                                        // updateNumFlg chooses the update form further down: full
                                        // quantity update versus a status-only confirmation.
                                        updateNumFlg = true;
                                    }
                                    #endregion

                                    #region  校验是否超收
                                    // For this order line, computes the quantity already received
                                    // in the merge (WH_RECEIPT rows in status S or 2 plus
                                    // WH_RECEIPT_backup rows), the ordered quantity, and the
                                    // allowed extra from dbo.getinvoverchargenum. Rows switched to
                                    // S by earlier iterations on this same connection are counted
                                    // for later rows on the same line. The order must belong to
                                    // this warehouse and to the merge.
                                    sql = " select ((select cast(isnull(sum(num),0) as float) from WH_RECEIPT Where warehousecode = a.warehouseCode and mergecode = '" + MergeCode + "' and invcode = b.invcode and orderbid = b.id and status in ('S','2'))"
                                    + " +(select cast(isnull(sum(num),0) as float) from WH_RECEIPT_backup Where warehousecode = a.warehouseCode and mergecode = '" + MergeCode + "' and invcode = b.invcode and orderbid = b.id)) receiptnum,a.billtype,a.ordertype,b.ordernum,dbo.getinvoverchargenum(b.invcode,a.warehousecode) as overchargenum "
                                    + " from PO_ORDER_H a,PO_ORDER_B b where a.ordercode = b.ordercode and b.ID = " + orderbid + " and a.warehousecode = '" + warehousecode + "' and a.ordercode in (select ordercode from WH_MERGEBILL Where mergecode = '" + MergeCode + "')";
                                    List<Hashtable> billList1 = OE.QueryData(sql);
                                    // A null list is treated as a query failure and returns "-1".
                                    if (billList1 == null)
                                    {
                                        OE.Rollback();
                                        con.Close();
                                        messageList[0] = "-1";
                                        messageList[1] = "提交失败";
                                        InLog("包装入库复核失败，校验是否超收失败", "sql语句:" + sql, userID, DBNo);
                                        return messageList;
                                    }
                                    // No row means the order line is not in this warehouse or
                                    // merge; this is reported with the same over-receipt message
                                    // as the quantity check.
                                    if (billList1.Count == 0)
                                    {
                                        OE.Rollback();
                                        con.Close();
                                        messageList[0] = "1";
                                        messageList[1] = "提交失败，商品" + invname + "的入库数量不能大于订单数+可超收数";
                                        return messageList;
                                    }
                                        decimal invoverchargenum = decimal.Parse(pf.IfNull(billList1[0]["overchargenum"], "0").ToString()); //可超收数
                                        decimal ordernum = decimal.Parse(pf.IfNull(billList1[0]["ordernum"], "0").ToString());//订单数量
                                        // receiptnum in the query is cast from isnull(sum(num),0),
                                        // so the column itself is never null.
                                        decimal receivedNum = decimal.Parse(pf.IfNull(billList1[0]["receiptnum"], "").ToString());//待入库表中此商品累计收货数量
                                        // A non-positive ordered quantity rejects the whole
                                        // submit, even when the row's quantity did not change.
                                        if(ordernum<=0)
                                        {
                                            OE.Rollback();
                                            con.Close();
                                            messageList[0] = "1";
                                            messageList[1] = "提交失败，商品" + invname + "的订单数量小于等于0，数据异常";
                                            return messageList;
                                        }
                                        // Example: ordered 100, allowed extra 5, already received
                                        // 80 and new quantity 30 gives 110 > 105, so everything
                                        // rolls back with code "1"; a new quantity of 25 gives 105
                                        // and passes.
                                        if (decimal.Parse(newReceNum) + receivedNum > invoverchargenum + ordernum)
                                        {
                                            OE.Rollback();
                                            con.Close();
                                            messageList[0] = "1";
                                            messageList[1] = "提交失败，商品" + invname + "的入库数量不能大于订单数+可超收数";
                                            return messageList;
                                        }
                                    #endregion

                                    // Changed rows get the new quantity, batch, box rule and box
                                    // count plus status S and the confirmer; unchanged rows only
                                    // get status S and the confirmer. Both forms parse the id as a
                                    // decimal, so a non-numeric id throws here.
                                    if (updateNumFlg)
                                    {
                                        sql = "update wh_receipt set num=" + decimal.Parse(newReceNum) + " ,producenum='"+(producenum ?? "").Replace("'", "''")+"',BoxRule="+decimal.Parse(BoxRule)+",BoxCnt="+decimal.Parse(BoxCnt)+",status='S',confirmman='" + (userID ?? "").Replace("'", "''") + "',confirmdate=dbo.getdatetime('date'),confirmtime=dbo.getdatetime('time')  where id=" + decimal.Parse(id) + "";
                                        OE.commandText = sql;
                                        OE.ExecuteScalar();
                                    }
                                    else
                                    {
                                        sql = "update wh_receipt set status='S',confirmman='" + (userID ?? "").Replace("'", "''") + "',confirmdate=dbo.getdatetime('date'),confirmtime=dbo.getdatetime('time') where id=" + decimal.Parse(id) + "";
                                        OE.commandText = sql;
                                        OE.ExecuteScalar();
                                    }

                                }
                                #endregion

                                #region 检测库存是否存在，进行库存的处理
                                // Selects every status S row of the merge in this warehouse, not
                                // only the ids sent in the JSON. Column 9 is
                                // dbo.getpackage(invcode), used as the package when a new stock
                                // row is created, and columns 12-14 have nulls replaced by empty
                                // strings so they compare directly with the stock lookup below.
                                sql = "select id,invcode,producedate,expirydate,producenum,storagecode,erp_corp,erp_warehouseid,num,dbo.getpackage(invcode),mergecode,"
                                + " billtype,isnull(producenum_In,''),isnull(producenum_Pro,''),isnull(producenum_supplier,'') from wh_receipt "
                                + " where warehousecode = '" + warehousecode + "' and mergecode = '" + MergeCode + "' and status = 'S'";//自制件生产入库和采购入库                                                                                                                 
                                string[,] receiptStr = _QueryData(sql, OE);
                                // Stock posting and bill generation run only when S rows exist;
                                // the other results are handled in the else branch at the end.
                                if (receiptStr[0, 0] == "0")
                                {
                                    // Row 0 of the grid holds the status, so data starts at row 1.
                                    for (int i = 1; i < receiptStr.GetLength(0); i++)
                                    {
                                        string id = receiptStr[i, 0],//主ID
                                         invCode = receiptStr[i, 1],//商品code
                                         producedate = receiptStr[i, 2],//生产日期
                                         expirydate = receiptStr[i, 3],//失效日期
                                         producenum = receiptStr[i, 4],//生产批次
                                         storagecode = receiptStr[i, 5],//库区
                                         erp_corp = receiptStr[i, 6],
                                         erp_warehouseid = receiptStr[i, 7];
                                        decimal receiptnum = Convert.ToDecimal(receiptStr[i, 8]); //未收货数量
                                        string defBoxRule = receiptStr[i, 9];//箱规
                                        string billtype = receiptStr[i, 11];
                                        string producenum_in = receiptStr[i, 12],
                                           producenum_Pro = receiptStr[i, 13],
                                           producenum_supplier = receiptStr[i, 14];
                                        #region 存在stock

                                        #region 存在库存
                                        // An existing stock row is reused only when warehouse,
                                        // item, storage location, production date, expiry date,
                                        // batch, ERP warehouse and the three extra batch fields
                                        // all match and freezestatus is '0'; null columns are
                                        // compared as empty strings.
                                        sql = " select id from WH_STOCK where warehousecode = '" + warehousecode + "' and invcode = '" + invCode + "' and storagecode = '" + storagecode + "' and isnull(producedate,'') = '" + producedate + "' and "
                                            + " isnull(expirydate,'') = '" + expirydate + "' and isnull(producenum,'') = '" + producenum + "'and freezestatus='0'"
                                            + " and isnull(erp_warehouseid,'')='" + erp_warehouseid + "' "
                                            +"and isnull(producenum_in,'')='"+producenum_in+"' "
                                            +"and isnull(producenum_pro,'')='"+producenum_Pro+"' "
                                            +"and isnull(producenum_supplier,'')='"+producenum_supplier+"' ";
                                        string[,] stockRes = _QueryData(sql, OE);
                                        // When several stock rows match, only the first returned
                                        // id receives the quantity.
                                        if (stockRes[0, 0] == "0")
                                        {
                                            // The receipt quantity is added to that stock row. The
                                            // SQL from pf.GetStockChangeSQL is then run with the
                                            // receipt id, the stock id, the receiptStorage bill
                                            // type and flag "0"; the new-row branch below passes
                                            // "1" instead.
                                            sql = "update WH_STOCK set num = isnull(num,0) + " + receiptnum + " Where id = " + stockRes[1, 0];
                                            OE.commandText = sql;
                                            OE.ExecuteScalar();

                                            OE.commandText = pf.GetStockChangeSQL(receiptnum, id, stockRes[1, 0], WmsTools.OrderStatus.ClsStatus.TaskBillType.receiptStorage, "0");
                                            OE.ExecuteScalar();
                                        }
                                        #endregion
                                        #region 不存在库存
                                        else if (stockRes[0, 0] == "1")
                                        {
                                            //入库的时候新增库存
                                            sql = @" set nocount on;insert into WH_STOCK"
                                            + "(ownercode,warehousecode,storagecode,storagetype,inbatch,invcode,num,tasknum,package,qualitydaynum,"
                                            + "producedate,expirydate,producenum,freezestatus,areacode,erp_warehouseid,producenum_in,producenum_pro,producenum_supplier)"
                                            + " values ('" + erp_corp + "', '" + warehousecode + "', '" + storagecode + "',dbo.GetStorageType_StorageCode('" + storagecode + "'), dbo.getdatetime('date'), '" + invCode + "', '" + receiptnum + "', '0', '" + defBoxRule + "', '0', "
                                            + "'" + producedate + "', '" + expirydate + "', '" + producenum + "', '0', dbo.getstoragearea('" + storagecode + "')," +
                                            " '" + erp_warehouseid + "','" + producenum_in + "','" + producenum_Pro + "','" + producenum_supplier + "');select @@IDENTITY as ID";
                                            OE.commandText = sql;
                                            object ObjID = OE.ExecuteScalarByResult();
                                            String newID = Convert.ToString(ObjID);
                                            OE.commandText = pf.GetStockChangeSQL(receiptnum, id, newID, WmsTools.OrderStatus.ClsStatus.TaskBillType.receiptStorage, "1");
                                            OE.ExecuteScalar();
                                        }
                                        #endregion
                                        #region 库存校验有错
                                        else if (stockRes[0, 0] == "-1")
                                        {
                                            // A failed stock lookup rolls back and returns "-1";
                                            // when writing the log also fails, both the original
                                            // error and the logging error are appended to the
                                            // message.
                                            OE.Rollback();
                                            messageList[0] = "-1";
                                            messageList[1] = "操作失败，请重试";
                                            string[] logMight = InLog("ReceiptFunction.commitInstock,校验库存信息失败", "原因:" + stockRes[0, 1] + " sql语句" + sql, userID, DBNo);
                                            if (logMight[0] != "0")
                                            {
                                                messageList[0] = "-1";
                                                messageList[1] += "  记录系统错误信息失败,本次错误信息为:" + stockRes[0, 1] + " 记录错误信息失败的错误为:" + logMight[1];
                                            }
                                            return messageList;
                                        }
                                        #endregion

                                        #endregion

                                    }


                                    #region 订单完成则关闭
                                    // Every merged order of this warehouse and owner is set to 'P'
                                    // before allocation, because the order-line queries, the
                                    // header copy and the final status updates all filter on
                                    // orderstatus='P'; without this step no order line would be
                                    // found.
                                    sql = "update  po_order_h set orderstatus='P' "
                                     + "where ordercode in (select cc.ordercode from wh_mergebill cc  where cc.mergecode= '" + MergeCode + "'  ) and warehouseCode='" + warehousecode + "' and ownerCode='" + ownercode + "' ";
                                    OE.commandText = sql;
                                    OE.ExecuteScalar();

                                    // One bill is generated for each distinct (ordercode,
                                    // erp_warehouseid) pair among the S rows, processed in that
                                    // sort order.
                                    sql = "select distinct ordercode,erp_warehouseid from wh_receipt  where  mergecode='" + MergeCode + "'"
                                        + "and warehouseCode='" + warehousecode + "'  and  status='S' order by ordercode,erp_warehouseid";
                                    List<Hashtable> billList = OE.QueryData(sql);
                                    if (billList == null)
                                    {
                                        OE.Rollback();
                                        con.Close();
                                        messageList[0] = "-1";
                                        messageList[1] = "提交失败";
                                        InLog("包装入库，生成入库单失败,【按照ordercode，erp_warehouseid进行收货信息分组】失败", "sql语句:\r\n" + sql, userID, DBNo);
                                        return messageList;
                                    }
                                    // No pairs found rolls back everything, including the stock
                                    // postings just made.
                                    if (billList.Count == 0)
                                    {
                                        OE.Rollback();
                                        con.Close();
                                        messageList[0] = "1";
                                        messageList[1] = "未查询到可入库的信息";
                                        return messageList;
                                    }
                                    foreach (Hashtable th in billList)
                                    {
                                        string ordercode = pf.IfNull(th["ordercode"]);
                                        string erp_warehouseid = pf.IfNull(th["erp_warehouseid"]);
                                        string erp_corp = string.Empty;

                                        //erp_corp
                                        sql = "select top 1  erp_corp  from po_order_h where ordercode in (  select  ordercode from  wh_mergebill where warehouseCode='" + warehousecode + "' and mergecode ='" + MergeCode + "' ) ";
                                        string[,] erpres = _QueryData(sql, OE);
                                        if (erpres[0, 0] == "0")
                                        {
                                            erp_corp = erpres[1, 0];
                                        }
                                        else if (erpres[0, 0] == "-1")
                                        {
                                            OE.Rollback();
                                            con.Close();
                                            messageList[0] = "-1";
                                            messageList[1] = "提交失败";
                                            InLog("包装入库，生成入库单失败,【校验ERP库区对应】失败", "错误信息:\r\n" + erpres[0, 1] + "\r\nsql语句:\r\n" + sql, userID, DBNo);
                                            return messageList;
                                        }

                                        //检测库区
                                        sql = "select areacode from  bd_erpstoretoarea   where warehouseCode='" + warehousecode + "' and  erp_corp='" + erp_corp + "' and erp_warehouseid='" + erp_warehouseid + "'  and  isnull(areacode,'')<>'' ";
                                        string[,] areares = _QueryData(sql, OE);
                                        if (areares[0, 0] == "1")
                                        {
                                            OE.Rollback();
                                            con.Close();
                                            messageList[0] = "1";
                                            messageList[1] = "无ERP库区的对应关系:" + warehousecode + " - " + erp_corp + " - " + erp_warehouseid;
                                            return messageList;
                                        }
                                        else if (areares[0, 0] == "-1")
                                        {
                                            OE.Rollback();
                                            con.Close();
                                            messageList[0] = "-1";
                                            messageList[1] = "提交失败";
                                            InLog("包装入库，生成入库单失败,【校验ERP库区对应】失败", "错误信息:\r\n" + areares[0, 1] + "\r\nsql语句:\r\n" + sql, userID, DBNo);
                                            return messageList;
                                        }


                                        // wh_receipt_group is cleared for the merge and rebuilt
                                        // only from this pair's S rows whose ownerCode equals
                                        // erp_corp, summing num per item, batch, dates, order line
                                        // and BOM code. surnum starts equal to num and is reduced
                                        // as quantities are allocated.
                                        sql = "delete from wh_receipt_group where warehouseCode = '" + warehousecode + "' and  mergecode='" + MergeCode + "'";
                                        OE.commandText = sql;
                                        OE.ExecuteScalar();
                                        sql = "insert into wh_receipt_group (warehouseCode,ownerCode,mergecode,invCode,num,surnum,producenum,expirydate,producedate"
                                        + ",ordercode,ordertype, erp_warehouseid,BomCode_group,orderbID,producenum_in,producenum_Pro,producenum_supplier) select warehouseCode,ownerCode,mergecode,invCode"
                                        + ",sum(num),sum(num),isnull(producenum,''),isnull(expirydate,''),isnull(producedate,''),ordercode,ordertype,erp_warehouseid,BomCode_receipt,orderbID,isnull(producenum_in,''),isnull(producenum_Pro,''),isnull(producenum_supplier,'') "
                                        + " from wh_receipt where mergecode='" + MergeCode + "' and warehouseCode='" + warehousecode + "' and ownerCode='" + erp_corp + "' and status='S' and erp_warehouseid = '" + erp_warehouseid + "' and isnull(ordercode,'') = '" + ordercode.Replace("'", "''") + "'"
                                        + " group by warehouseCode,ownerCode,mergecode,invCode,producenum,expirydate,producedate,ordercode,ordertype,erp_warehouseid,BomCode_receipt,orderbID,producenum_in,producenum_Pro,producenum_supplier  ";

                                        OE.commandText = sql;
                                        OE.ExecuteScalar();
                                        // Reading back without an ordercode filter is enough
                                        // because the table was just rebuilt for this pair only;
                                        // the ordering fixes the allocation order.
                                        sql = "select invCode,producenum,producedate,expirydate,num,BomCode_group,orderbID,producenum_in,producenum_Pro,producenum_supplier from wh_receipt_group"
                                            + " where mergecode='" + MergeCode + "' and warehouseCode='" + warehousecode + "' and ownerCode='" + erp_corp + "'  "
                                            + " and erp_warehouseid='" + erp_warehouseid + "' order by orderbID,invCode,producenum,expirydate,producedate";

                                        List<Hashtable> InList = OE.QueryData(sql);
                                        if (InList == null)
                                        {
                                            OE.Rollback();
                                            con.Close();
                                            messageList[0] = "-1";
                                            messageList[1] = "提交失败";
                                            InLog("包装入库复核提交失败", "sql语句:" + sql, userID, DBNo);
                                            return messageList;
                                        }
                                        // An empty group, for example when no S row has ownerCode
                                        // equal to erp_corp, rejects the whole submit.
                                        if (InList.Count == 0)
                                        {
                                            OE.Rollback();
                                            con.Close();
                                            messageList[0] = "1";
                                            messageList[1] = "没有可提交的明细";
                                            return messageList;
                                        }
                                        foreach (Hashtable Intable in InList)
                                        {
                                            string invcode = pf.IfNull(Intable["invCode"]);
                                            string producenum = pf.IfNull(Intable["producenum"]);
                                            string producedate = pf.IfNull(Intable["producedate"]);
                                            string expirydate = pf.IfNull(Intable["expirydate"]);
                                            // receiptnum is the summed quantity of one group row;
                                            // a null num throws and is caught below.
                                            decimal receiptnum = decimal.Parse(Intable["num"].ToString());//变化过箱规的收货数量
                                            string BomCodeNum = pf.IfNull(Intable["BomCode_group"]);
                                            string orderbID = pf.IfNull(Intable["orderbID"]);
                                            string pronoIn1 = pf.IfNull(Intable["producenum_in"]);
                                            string pronoIn2 = pf.IfNull(Intable["producenum_Pro"]);
                                            string pronoIn3 = pf.IfNull(Intable["producenum_supplier"]);

                                            // left is the part of this group row still to be
                                            // allocated and drops as order lines absorb quantity.
                                            decimal left = receiptnum;

                                            //3、优先处理相同订单相同商品的订单明细，超收处理
                                            //商品
                                            sql = "select aa.ordercode,aa.unitcode,(aa.ordernum-aa.storenum) as cnum,aa.inprice,aa.id,invname,invshortname,invspec,aa.erp_order_bid,isnull(aa.BomCode_B,'') as BomCode,aa.id "
                                                + " from  po_order_b aa,po_order_h bb where aa.ordercode=bb.ordercode and aa.ordercode  in "
                                                + "(select ordercode from wh_mergebill Where  warehouseCode = '" + warehousecode + "' and mergecode = '" + MergeCode + "') and aa.invCode='" + invcode + "' and aa.id = " + orderbID
                                                + " and bb.orderstatus='P'  and aa.ordernum>aa.storenum and warehouseCode='" + warehousecode + "'  and ownerCode='" + erp_corp + "' order by aa.ordercode,aa.id";

                                            //订单明细
                                            List<Hashtable> billlist = OE.QueryData(sql);
                                            if (billlist == null)
                                            {
                                                OE.Rollback();
                                                con.Close();
                                                messageList[0] = "-1";
                                                messageList[1] = "提交失败";
                                                InLog("包装入库复核提交失败,生成临时入库单明细失败", "sql语句:" + sql, userID, DBNo);
                                                return messageList;
                                            }
                                            // If that line has no open quantity left, the submit
                                            // is rejected here rather than booked as over-receipt.
                                            if (billlist.Count == 0)
                                            {
                                                OE.Rollback();
                                                con.Close();
                                                messageList[0] = "1";
                                                messageList[1] = "没有可提交的明细";
                                                return messageList;
                                            }
                                            foreach (Hashtable inTh in billlist)
                                            {

                                                //声明变量
                                                string billcode = pf.IfNull(inTh["ordercode"]);
                                                string invname = pf.IfNull(inTh["invname"]);
                                                decimal cnum = decimal.Parse(inTh["cnum"].ToString());//订单明细需要入库数 = 订单数量 - 已经入库的数量
                                                string unitcode = pf.IfNull(inTh["unitcode"]);
                                                string inprice = pf.IfNull(inTh["inprice"]);//单价
                                                string bidid = pf.IfNull(inTh["id"]); ;
                                                string erporderbid = pf.IfNull(inTh["erp_order_bid"]);
                                                string invspec = pf.IfNull(inTh["invspec"]);
                                                string invshortname = pf.IfNull(inTh["invshortname"]);
                                                string BomCode = pf.IfNull(inTh["BomCode"]);
                                                decimal overchargenum = cnum;//可入最大量
                                                decimal sendnum = 0;//实收
                                                // Example: left 50 and cnum 30 books 30 and keeps 20
                                                // for the next row; left 20 and cnum 30 books all 20
                                                // and leaves 0.
                                                if (left > overchargenum)
                                                {
                                                    left = left - overchargenum;
                                                    sendnum = overchargenum;
                                                }
                                                else
                                                {
                                                    sendnum = left; //剩余收货数如果小于订单明细可入库数则把剩余所有入库，可能会有订单明细超收
                                                    left = 0;
                                                }
                                                // Each booking raises storenum on the order line,
                                                // lowers surnum on the matching group row and stages
                                                // one bill line.
                                                sql = "update po_order_b set storenum = storenum+" + sendnum + " where ordercode = '" + billcode + "' and invCode = '" + invcode + "' and id =" + bidid;
                                                OE.commandText = sql;
                                                OE.ExecuteScalar();

                                                // The group row is matched on the pair's ordercode,
                                                // the group's orderbID and the order line's BomCode;
                                                // rows already at surnum 0 are not touched.
                                                sql = "update wh_receipt_group set surnum = surnum-" + sendnum + " where mergecode = '" + MergeCode + "' and warehouseCode = '" + warehousecode + "' and ownerCode ='" + erp_corp + "' "
                                                    + " and invCode = '" + invcode + "' and producenum = '" + producenum + "' and producedate = '" + producedate + "' and expirydate = '" + expirydate + "' and ordercode = '" + ordercode + "' and surnum > 0 "
                                                    + " and erp_warehouseid = '" + erp_warehouseid + "' and BomCode_Group='" + BomCode + "' and orderbID = " + orderbID + "  "
                                                    + " and producenum_in='" + pronoIn1 + "' and producenum_Pro='" + pronoIn2 + "' and producenum_supplier='" + pronoIn3 + "'";
                                                OE.commandText = sql;
                                                OE.ExecuteScalar();

                                                // nmoney is sendnum times inprice rounded to two
                                                // places, e.g. 20 × 3.5 gives 70.00. mxid stores the
                                                // order line id and erp_order_bid the ERP line id.
                                                sql = "insert into po_final_b_tmp( mergecode,ordercode, invCode, invname, unitcode, num, inprice, nmoney,producenum, producedate, expirydate"
                                                + ",invshortname,invspec,erp_order_bid,mxid,BomCode_Final,orderbID,producenum_in,producenum_Pro,producenum_supplier) "
                                                + " values ('" + MergeCode + "','" + billcode + "','" + invcode + "','" + invname + "','" + unitcode + "'," + sendnum + "," + inprice + ",round(" + sendnum + " * " + inprice + ",2),'" + producenum + "',"
                                                + "'" + producedate + "','" + expirydate + "','" + invshortname + "','" + invspec + "','" + erporderbid + "','" + bidid + "','" + BomCode + "'," + orderbID + ",'"
                                                + pronoIn1 + "','" + pronoIn2 + "','" + pronoIn3 + "')";
                                                OE.commandText = sql;
                                                OE.ExecuteScalar();
                                                // Allocation for this group row stops as soon as its
                                                // quantity is used up.
                                                if (left <= 0)
                                                {
                                                    //剩余为0，跳出针对这个商品的这个批次的换的head单
                                                    break;
                                                }
                                            }

                                            // Quantity left after the first pass is booked as
                                            // over-receipt on a single order line. The query takes
                                            // every 'P' order line of this item in the merge,
                                            // without the orderbID or open-quantity filters,
                                            // sorted by open quantity descending and then
                                            // ordercode. Example: left 5 with lines open 10 and 0
                                            // puts all 5 on the line with 10 open.
                                            if (left != 0)//订单已全部入库，剩余全部入最小的那张单
                                            {
                                                sql = "select aa.ordercode,aa.invname,aa.unitcode,(isnull(aa.ordernum,0)-isnull(aa.storenum,0)) as cnum,aa.inprice ,aa.id,aa.erp_order_bid,isnull(aa.BomCode_B,'') as BomCode from"
                                                     + " po_order_b aa,po_order_h bb where aa.ordercode=bb.ordercode  and aa.ordercode IN "
                                                    + " (select ordercode from wh_mergebill Where  warehouseCode = '" + warehousecode + "' and mergecode = '" + MergeCode + "') and aa.invCode='" + invcode + "' and bb.orderstatus='P'  and warehouseCode='" + warehousecode + "' and ownerCode='" + erp_corp + "'  "
                                                    + " order by (isnull(ordernum,0)-isnull(storenum,0)) desc,aa.ordercode  ";

                                                List<Hashtable> billlist1 = OE.QueryData(sql);
                                                if (billlist1 == null)
                                                {
                                                    OE.Rollback();
                                                    con.Close();
                                                    messageList[0] = "-1";
                                                    messageList[1] = "提交失败";
                                                    InLog("复核提交失败，开始处理超收数量，查询单据信息失败", "sql语句:" + sql, userID, DBNo);
                                                    return messageList;
                                                }
                                                // No candidate line at all rejects the submit.
                                                if (billlist1.Count == 0)
                                                {
                                                    OE.Rollback();
                                                    con.Close();
                                                    messageList[0] = "1";
                                                    messageList[1] = "没有可提交的信息";
                                                    return messageList;
                                                }
                                                foreach (Hashtable th2 in billlist1)
                                                {

                                                    //声明变量
                                                    string billcode = pf.IfNull(th2["ordercode"]);
                                                    string invname = pf.IfNull(th2["invname"]);
                                                    decimal cnum = decimal.Parse(th2["cnum"].ToString());//订单明细需要入库数 = 订单数量 - 已经入库的数量
                                                    string unitcode = pf.IfNull(th2["unitcode"]);
                                                    string inprice = pf.IfNull(th2["inprice"]);//单价
                                                    string bidid = pf.IfNull(th2["id"]); ;
                                                    string BomCode = pf.IfNull(th2["BomCode"]);
                                                    string erp_order_bid = pf.IfNull(th2["erp_order_bid"]);
                                                    string invspec = pf.IfNull(th2["invspec"]);
                                                    string invshortname = pf.IfNull(th2["invshortname"]);
                                                    decimal overchargenum = cnum;//可入最大量
                                                    decimal sendnum = 0;//实收
                                                    sendnum = left;
                                                    // The whole remainder goes to the first row, so left
                                                    // becomes 0 and the loop breaks after this one
                                                    // booking.
                                                    left = 0;//超收全部进最小超收那张单
                                                    sql = "update po_order_b set storenum = isnull(storenum,0)+" + sendnum + " where ordercode = '" + billcode + "' and invCode = '" + invcode + "' and id =" + bidid;
                                                    OE.commandText = sql;
                                                    OE.ExecuteScalar();
                                                    sql = "update wh_receipt_group set surnum = surnum-" + sendnum + " where mergecode = '" + MergeCode + "' and warehouseCode = '" + warehousecode + "' and ownerCode ='" + erp_corp + "'"
                                                        + " and invCode = '" + invcode + "' and producenum = '" + producenum + "' and producedate = '" + producedate + "' and expirydate = '" + expirydate + "' and ordercode = '" + ordercode + "' and surnum > 0 "
                                                        + " and erp_warehouseid = '" + erp_warehouseid + "' and BomCode_Group='" + BomCode + "' and orderbID=" + orderbID + "  "
                                                        + " and producenum_in='" + pronoIn1 + "' and producenum_Pro='" + pronoIn2 + "' and producenum_supplier='" + pronoIn3 + "'";
                                                    OE.commandText = sql;
                                                    OE.ExecuteScalar();
                                                    sql = "insert into po_final_b_tmp( mergecode,ordercode, invCode, invname, unitcode, num, inprice, nmoney,producenum, producedate, expirydate,invshortname,invspec,mxid,erp_order_bid,BomCode_Final,producenum_in,producenum_pro,producenum_supplier) "
                                                    + " values ('" + MergeCode + "','" + billcode + "','" + invcode + "','" + invname + "','" + unitcode + "'," + sendnum + "," + inprice + ",round(" + sendnum + " * " + inprice + ",2),'" + producenum + "',"
                                                    + "'" + producedate + "','" + expirydate + "','" + invshortname + "','" + invspec + "','" + bidid + "','" + erp_order_bid + "','" + BomCode + "','" + pronoIn1 + "','" + pronoIn2 + "','" + pronoIn3 + "')";
                                                    OE.commandText = sql;
                                                    OE.ExecuteScalar();

                                                    List<Hashtable> billlist2 = OE.QueryData("select * from po_final_b_tmp");
                                                    //剩余为0，跳出针对这个商品的这个批次的换的head单
                                                    break;
                                                }
                                            }

                                        }

                                        // These fixed values become the header's status,
                                        // printstatus and iprintcount.
                                        string OrderStatus = "1";
                                        string generatebill = "N";
                                        int forderCount = 0;
                                        //采购订单入库
                                        sql = "insert into po_final_h_tmp(ownerCode, warehouseCode, mergecode, billcode, ordercode, billdate,  prearrivaldate, orderdate, custCode, status, printstatus, iprintcount, billtype,erp_orderID,isFromDS,makercode,makername,auditorcode,auditorname,ordertype,isback) "
                                            + " select aa.ownerCode,aa.warehouseCode,'" + MergeCode + "',dbo.trim(aa.ordercode)+cast(isnull(fordercount,0)+1 as char),aa.ordercode,CONVERT(varchar(10),getdate(),120), aa.prearrivaldate,aa.orderdate,aa.custCode,'" + OrderStatus + "','" + generatebill + "'," + forderCount + ",billtype,erp_orderID,isFromDS,makercode,makername,auditorcode,auditorname,ordertype,isback from po_order_h aa " +
                                            " where  aa.ordercode  in (select cc.ordercode from po_final_b_tmp cc where cc.mergecode='" + MergeCode + "') and aa.ordercode in (select bb.ordercode from wh_mergebill bb	where bb.mergecode='" + MergeCode + "')  and warehouseCode='" + warehousecode + "' and ownerCode='" + erp_corp + "'";//形成订单高整体(根据发运查询出来的订单循环生成)
                                        OE.commandText = sql;
                                        OE.ExecuteScalar();

                                        // Staged headers are copied into po_final_h with the
                                        // pair's erp_corp and erp_warehouseid, dockstatus 'N' and
                                        // the current time as billtime.
                                        sql = "insert into po_final_h(billcode,  ordercode, warehouseCode,  orderdate, billdate, billtime,custCode,  billtype,  status, printstatus, iprintcount,ownerCode,erp_corp,erp_warehouseid,dockstatus,erp_orderID,isFromDS,"
                                            + "makercode,makername,auditorcode,auditorname,ordertype,isback)"
                                            + " select  billcode, ordercode,warehouseCode,   orderdate,   billdate,convert(varchar(10),getdate(),108), custCode, billtype, status, printstatus, iprintcount,ownerCode,'" + erp_corp + "','" + erp_warehouseid + "','N',erp_orderID,isFromDS,"
                                            +"makercode,makername,auditorcode,auditorname,ordertype,isback from po_final_h_tmp "+
                                            " where  warehouseCode = '" + warehousecode + "' and mergecode='" + MergeCode + "'";
                                        //各个明细除了一个订单明细能入满的情况下，其他的订单明细都只能入满这一个单，原因是优先满足了相同订单相同商品的换的head的明细，其他订单的单子没有进head表
                                        OE.commandText = sql;
                                        OE.ExecuteScalar();

                                        #region 每个公司的入库单根据优先级不同生成head

                                        //生成po_final_b
                                        sql = "insert into po_final_b (billcode,  invCode,  invname,  invspec, unitcode, producenum,  expirydate,producedate, inprice, num,erp_order_bid,mxid,BomCode_Final,orderbID,producenum_in,producenum_pro,producenum_supplier) " +

                                        " select  b.billcode, invCode, invname,  invspec, unitcode,isnull(producenum,''),   a.expirydate,a.producedate,  inprice,  sum(num) ,erp_order_bid,mxid,a.BomCode_Final,orderbID,producenum_in,producenum_pro,producenum_supplier from po_final_b_tmp a,po_final_h_tmp b "
                                        + " where a.ordercode=b.ordercode and  warehouseCode = '" + warehousecode + "' and a.mergecode='" + MergeCode + "'" +
                                        " group by b.billcode,invCode,invname,invspec,unitcode,isnull(producenum,''),a.expirydate,a.producedate,inprice,erp_order_bid,mxid,a.BomCode_Final,orderbID,producenum_in,producenum_pro,producenum_supplier";
                                        OE.commandText = sql;
                                        OE.ExecuteScalar();

                                        #endregion
                                        //删除临时数据
                                        sql = "delete from po_final_b_tmp where  mergecode='" + MergeCode + "'";
                                        OE.commandText = sql;
                                        OE.ExecuteScalar();

                                        sql = "delete from po_final_h_tmp where  warehouseCode = '" + warehousecode + "' and mergecode='" + MergeCode + "'";
                                        OE.commandText = sql;
                                        OE.ExecuteScalar();

                                        // Raising fordercount on every 'P' merged order of this
                                        // owner gives the next pair's bill codes a new suffix; the
                                        // status stays 'P'.
                                        sql = "update po_order_h  set orderstatus='P',fordercount=(fordercount+1) where ordercode in (select ordercode from wh_mergebill where mergecode='" + MergeCode + "' ) and orderstatus='P' and warehouseCode='" + warehousecode + "' and ownerCode='" + erp_corp + "'";
                                        OE.commandText = sql;
                                        OE.ExecuteScalar();

                                        // The group table is cleared after each pair, and the next
                                        // pair rebuilds it from scratch.
                                        sql = "delete from wh_receipt_group  where  warehouseCode = '" + warehousecode + "' and mergecode='" + MergeCode + "'  ; ";
                                        OE.commandText = sql;
                                        OE.ExecuteScalar();
                                    }
                                    //订单状态统一更新
                                    OE.commandText = HzTemplet.GetOrderOpationSQL_Where("po_order_h", "ordercode", " and ordercode in (select ordercode from wh_mergebill where  warehouseCode = '" + warehousecode + "' and mergecode='" + MergeCode + "') and orderstatus='P' and warehouseCode='" + warehousecode + "' and ownerCode='" + ownercode + "' and dbo.CheckPoOrderDone(ordercode)='1'", "入库订单", "生成入库单", "", warehousecode);
                                    OE.ExecuteScalar();

                                    //收货数量不等于订单数量的修改状态为已收部分
                                    OE.commandText = "update po_order_h  set orderstatus='3' where ordercode in (select ordercode from wh_mergebill where  warehouseCode = '" + warehousecode + "' and mergecode='" + MergeCode + "')  and orderstatus='P' and warehouseCode='" + warehousecode + "' and ownerCode='" + ownercode + "' and dbo.CheckPoOrderDone(ordercode)='1' ";
                                    OE.ExecuteScalar();

                                    //关闭
                                    OE.commandText = HzTemplet.GetOrderOpationSQL_Where("po_order_h", "ordercode", " and ordercode in (select ordercode from wh_mergebill where  warehouseCode = '" + warehousecode + "' and mergecode='" + MergeCode + "') and orderstatus='P' and warehouseCode='" + warehousecode + "' and ownerCode='" + ownercode + "' and dbo.CheckPoOrderDone(ordercode)='0' ", "入库订单", "自动关闭", "", warehousecode);
                                    OE.ExecuteScalar();
                                    //收货数量不等于订单数量的修改状态为已关闭
                                    OE.commandText = "update po_order_h  set orderstatus='4' where ordercode in (select ordercode from wh_mergebill where  warehouseCode = '" + warehousecode + "' and mergecode='" + MergeCode + "')  and orderstatus='P' and warehouseCode='" + warehousecode + "' and ownerCode='" + ownercode + "' and dbo.CheckPoOrderDone(ordercode)='0' ";
                                    OE.ExecuteScalar();

                                    //把之前做过的扫描的数据状态改为已复核
                                    sql = "update WH_RECEIPT set status = '2',InStockMan='" + userID + "',InStockDate=dbo.getdatetime('date'),InStockTime=dbo.getdatetime('time') Where warehousecode = '" + warehousecode + "' and mergecode = '" + MergeCode + "' and status = 'S'";
                                    OE.commandText = sql;
                                    OE.ExecuteScalar();
                                    OE.Commit();
                                    messageList[0] = "0";
                                    #endregion

                                }
                                else
                                {
                                    // No S rows found: the method returns code "0" with a note,
                                    // and OE.Commit is not called on this path.
                                    if (receiptStr[0, 0] == "1")
                                    {
                                        messageList[0] = "0";
                                        messageList[1] = "无可复核明细,请检查";
                                        return messageList;
                                    }
                                    else if (receiptStr[0, 0] == "-1")
                                    {
                                        // A failed S-row query returns "-1" and logs the error;
                                        // OE.Commit is not called here either.
                                        messageList[0] = "-1";
                                        messageList[1] = "提交失败";
                                        InLog("包装入库复核，获取状态为S的receipt信息失败", "错误信息:\r\n" + receiptStr[0, 1] + "\r\nsql语句:" + sql, userID, DBNo);
                                        return messageList;
                                    }
                                }
                                #endregion

                                return messageList;
                            }
                            catch (Exception er)
                            {
                                // The catch rolls back, closes the connection, and logs the
                                // location taken from the stack trace, the exception message and
                                // whatever SQL text sql held last.
                                OE.Rollback();
                                con.Close();
                                messageList[0] = "-1";
                                messageList[1] = "提交失败";
                                InLog("包装入库复核提交失败，抛出异常", HzTemplet.getErrorRowNow(er.StackTrace, FileName) + "错误信息:\r\n" + er.Message.ToString() + "\r\nsql语句:" + sql, userID, DBNo);
                                return messageList;
                            }
                        }

                    }

                    // Reached only when OpenConnection returned null, because every path inside
                    // the try returns.
                    return messageList;
                }
        }
        #endregion
        #endregion
    }
}
