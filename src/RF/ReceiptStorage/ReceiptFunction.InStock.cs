/*
 * Records received goods against merged purchase orders and moves pending pallet stock into
 * storage locations, working against receipt, pending put-away (WH_INSTOCK) and stock (WH_STOCK)
 * tables through SQL text. Methods return a string array whose element 0 is a status code and
 * whose element 1 carries a message or payload. The status codes are "0" for success, "1" for a
 * business rule stop, "-1" for a database error and "A" when several rows need a choice. Query
 * helpers report their own status in cell [0,0], or in the first list entry, with data rows from
 * index 1, and each method branches on that status before using any data. Receipt writes run on an
 * explicit connection with commit and rollback, while put-away queues its statements in a list and
 * hands them to one batch call only after every check has passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using System.Data.Odbc;
using WmsTools.OrderStatus;
using WMSService;


namespace RF.ReceiptStorage
{
    /// <summary>
    /// 入库-托盘上架
    /// </summary>
    public partial class ReceiptFunction
    {
  /// <summary>
  /// Overwrites the editable fields of one receipt row found by ReceiptID, but only while that
  /// row's status is still "0". Any other status, a missing row or a query error returns before the
  /// update is issued.
  /// </summary>
  public string[] ModifyReceipt_Simple(string warehouseCode, string ReceiptID, string invCode,
      string produceDate, string produceNum, string expiryDate, string num, string operatorCode,
      string DBNo, string Language, string producenum_in, string producenum_pro, string producenum_sp,
      string erp_warehouseid, string ownercode, string custcode_out, string zrzxcode, string deptno,
      string BoxRule, string BoxCnt,string ErpReceiptType,string YLLY,string YLBZ,string YLPC)
      {
         // On success only element 0 is set to "0", so element 1 stays null.
         string[] result = new string[2];
         // Holds the last SQL text built, so both catch blocks can log the statement that was
         // running when they fired.
         string buf = string.Empty;

         try
         {
             using (OdbcConnection connection = api.OpenConnection(DBNo))
             {
                 if (connection != null)
                 {
                     connection.Open();
                     // The wrapper supplies the commandText, ExecuteScalar, Commit and Rollback
                     // used below, so the status read and the update share one unit of work on
                     // this connection.
                     using (OdbcConnEx conn = new OdbcConnEx(connection))
                     {
                         //修改数据
                         try
                         { 

                             buf="select  status from  wh_receipt where ID='"+SqlText(ReceiptID)+"' ";
                             string[,]kk = api._QueryData(buf, conn);
                             // Status "0" means the row was found, and kk[1, 0] is the status
                             // column of the first data row.
                             if (kk[0, 0] == "0")
                             {
                                 string st = kk[1, 0];
                                 // Only status "0" counts as editable; every other value is
                                 // treated as already reviewed and stored.
                                 if (st == "0")
                                 {

                                     // Writes ownercode into both ownercode and erp_corp. It takes
                                     // dodate, dotime and inbatch from the server-side
                                     // dbo.getdatetime function and resets isgreenhouse to 'N' on
                                     // every edit.
                                     buf = "update wh_receipt set invcode='"+SqlText(invCode)+"',num='"+SqlText(num)+"',expirydate='" +
                                         SqlText(expiryDate) + "',producedate='"+SqlText(produceDate)+"',operatorcode='"+SqlText(operatorCode)+"'   " +
                                             ",ownercode='" + SqlText(ownercode) + "',erp_warehouseid='" + SqlText(erp_warehouseid) + "',erp_corp='" +
                                                 SqlText(ownercode) + "',dodate=dbo.getdatetime('date'),dotime=dbo.getdatetime('time')" +
                                                 ",inbatch=dbo.getdatetime('date')  ,producenum_in='" + SqlText(producenum_in) + "',producenum_pro='" +
                                                 SqlText(producenum_pro) + "',producenum_supplier='" + SqlText(producenum_sp) + "',deptno='" + SqlText(deptno) +
                                                 "',zrzxcode='" + SqlText(zrzxcode) + "',custcode_out='" + SqlText(custcode_out) + "',isgreenhouse='N'"+
                                                 ",BoxRule='"+SqlText(BoxRule)+"',BoxCnt='"+SqlText(BoxCnt)+"',ErpReceiptType='"+ SqlText(ErpReceiptType) + "' "+
                                                 ",YLLY='"+ SqlText(YLLY) + "',YLBZ='"+ SqlText(YLBZ) + "',YLPC='"+ YLPC.Replace("'", "''") + "' "+
                                                 "where ID='" + SqlText(ReceiptID) 
                                              +"'";
                                     conn.commandText = buf;
                                     // ExecuteScalar is used only to run the update; its return
                                     // value is ignored.
                                     conn.ExecuteScalar();                              
                                 }
                                 else
                                 {
                                     result[0] = "1";
                                     result[1] = "该批次已复核入库，不能修改";
                                     return result;
                                 }
                             }
                             else if (kk[0, 0] == "1")
                             {
                                 // Status "1" from the query helper means no receipt row has this
                                 // ID.
                                 result[0] = "1";
                                 result[1] = "该批次不存在";
                                 return result;
                             }
                             else
                             {
                                 // Any status other than "0" or "1" is treated as a query failure,
                                 // and kk[0, 1] holds the helper's error text for the log.
                                 result[0] = "-1";
                                 result[1] = "提交失败";
                                 api.InLog("检测批次是否可修改包装信息失败", "错误信息：\r\n" + kk[0, 1] + "\r\nsql语句:" + buf, operatorCode, DBNo);
                                 return result;
                             }
                             result[0] = "0";
                             // Commit is only reached after the update path, because both refusal
                             // branches above return first.
                             conn.Commit();
                         }
                         catch (Exception ex)
                         {
                             // Rolls back the update if it or the commit threw, then logs the
                             // stack row, the message and the SQL in buf.
                             conn.Rollback();
                             result[0] = "-1";
                             ht.InLog("包装入库修改包装信息失败,抛出异常", ht.getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message + "\r\nsql语句:" + buf, operatorCode, DBNo);
                             result[1] = ht.AlertFail();
                             return result;
                         }
                     }                                       
                 }
             }
         }
         catch (Exception ex)
         {
             // Catches failures outside the inner try, such as opening the connection or creating
             // the wrapper.
             result[0]="-1";
             ht.InLog("包装入库修改包装信息失败,抛出异常", ht.getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message + "\r\nsql语句:" + buf, operatorCode, DBNo);
             result[1] = ht.AlertFail();
             return result;
         }
         return result;
      }

        /// <summary>
        /// Adds a received quantity for one item under a merge code. It runs an optional history
        /// check for order type "C", an over-receipt check against the order line, and a check that
        /// the location maps to the ERP corp and warehouse. It then either increases a matching
        /// pending receipt row or inserts a new one inside a transaction.
        /// </summary>
        public string[] CommitReceipt_SimpleProduce(string warehouseCode,string storageCode, string receiptType, string mergeCode,string invCode, 
  string produceDate, string produceNum, string expiryDate,string orderType,string cl057,string num,string customerCode,
  string overchargeNum,string orderNum,string erp_Corp,string erp_warehouseId,string barCode,string operatorCode,
  string ID,string package,string qualityDayNum,string DBNo,string Language, string producenum_in, string producenum_pro,
  string producenum_sp, string BoxRule, string BoxCnt)
        {
            string[] result = new string[2];
            string areaCode = "";
            string buf = string.Empty;
            //订单类型为移库提交，则直接提交，不用校验商品数量
            if (orderType == "C")
            {
                // An empty cl057 defaults to "1", so the history check runs unless the caller
                // passes some other value.
                if (cl057 == "")
                {
                    cl057 = "1";
                }
                if (cl057 == "1")
                {
                    //判断操作明细表是否有货主领用量，且领用量大于库存剩余量
                    result = CheckDelHistory(warehouseCode, invCode, produceDate, decimal.Parse(num), customerCode, DBNo);
                    // Only "1", "A" and "-1" stop here; any other code from CheckDelHistory lets
                    // the flow continue, and result is overwritten later.
                    if ((result[0] == "1")
                      || (result[0] == "A")
                        || (result[0] == "-1"))
                    {
                        return result;
                    }
                }
            }
                
            //判断商品提交数是否超过分配量
            buf = "select ((select cast(isnull(sum(num),0) as float) from WH_RECEIPT Where warehousecode = a.warehouseCode and mergecode = '" + SqlText(mergeCode)
                + "' and invcode = b.invcode and orderbid = b.id)+(select cast(isnull(sum(num),0) as float) from WH_RECEIPT_backup Where warehousecode = a.warehouseCode and mergecode = '" 
                + SqlText(mergeCode) + "' and invcode = b.invcode and orderbid = b.id)) receiptnum,a.billtype,a.ordertype from PO_ORDER_H a,PO_ORDER_B b where a.ordercode = b.ordercode and b.invcode = '" + SqlText(invCode) + "' and a.warehousecode = '" 
                + SqlText(warehouseCode) + "' and a.ordercode in (select ordercode from WH_MERGEBILL Where mergecode = '" + SqlText(mergeCode) + "')";
            // The query sums quantity already received for each order line across both WH_RECEIPT
            // and WH_RECEIPT_backup, and also returns the header's billtype and ordertype. With ID
            // given it narrows to that one line; without it every line of the item in the merged
            // orders may return, and only the first row is read.
            if (ID != string.Empty)
            {
                buf = buf + " and b.ID = '" + SqlText(ID) + "'";
            }
            // This check runs on its own call against DBNo, outside the transaction opened further
            // down.
            string[,] getReceiptNum = api._QueryData(buf, DBNo);
            //以下校验数据库操作正常
            if (getReceiptNum[0, 0] == "0")
            {
                //校验超收
                if (decimal.Parse(num) + decimal.Parse(getReceiptNum[1, 0]) > decimal.Parse(overchargeNum) + decimal.Parse(orderNum))
                {
                    // Rejects when the total after this receipt exceeds the ordered quantity plus
                    // the allowance. With orderNum 100, overchargeNum 5, 90 already received and
                    // num 16, the total is 106 > 105 and the method stops here; num 15 gives 105
                    // and passes.
                    result[0] = "1";
                    result[1] = ht.GetPointInfo("Business_RealNumBiggerThanOrderNum", Language, DBNo);
                    return result;
                }
                // areaCode takes the billtype column and is later written into the billtype column
                // of a new receipt row. orderType is replaced by the header's ordertype, so the
                // passed-in value only decided the transfer check above.
                areaCode = getReceiptNum[1, 1]; orderType = getReceiptNum[1, 2];
            }
            else if (getReceiptNum[0, 0] == "1")
            {
                // Status "1" means none of the orders under this merge code has a line for this
                // item.
                result[0] = "1";
                result[1] = ht.GetPointInfo("Business_OrderIsNotExistInv", Language, DBNo);
                return result;
            }
            else
            {
                result[0] = "-1";
                ht.InLog("包装生产收货提交，校验商品数量失败", getReceiptNum[0, 1] + " sql语句" + buf, operatorCode, DBNo);
                result[1] = ht.AlertFail();
                return result;
            }
            //取得库位信息
            buf = "select top 1 storagecode,a.areacode,erp_warehouseid,storagetype from bd_storageinfo a,bd_erpstoretoarea b where " +
                "a.warehousecode = b.warehousecode and a.areacode = b.areacode and storagecode ='" + SqlText(storageCode)
                + "' and b.erp_corp='" + SqlText(erp_Corp) + "' and b.erp_warehouseid='" + SqlText(erp_warehouseId) + "' and a.warehousecode ='"
                + SqlText(warehouseCode) + "'";
            // A found row means the location lies in an area mapped to the given ERP corp and ERP
            // warehouse; its columns are not read afterwards.
            string[,] getStorageInfo = api._QueryData(buf, DBNo);
            if (getStorageInfo[0, 0] == "1")
            {
                // No row means the location's area is not mapped to the order's ERP corp and
                // warehouse, which is reported as a business stop.
                result[0] = "1";
                result[1] = ht.GetPointInfo("Business_StorageERPNotSameToOrder", Language, DBNo);
                return result;
            }
            else if (getStorageInfo[0, 0] == "-1")
            {
                result[0] = "-1";
                ht.InLog("包装生产收货提交，检测库位与ERP仓库是否匹配失败", "错误信息:\r\n" + getStorageInfo[0, 1] + "\r\nsql语句：" + buf, operatorCode, DBNo);
                result[1] = ht.AlertFail();
                return result;
            }

            #region
            try
            {
                // A separate connection is opened for the write, so the lookup, the update or
                // insert, and the commit run together.
                using (OdbcConnection connection = api.OpenConnection(DBNo))
                {
                    if (connection != null)
                    {
                        connection.Open();
                        using (OdbcConnEx conn = new OdbcConnEx(connection))
                        {
                            try
                            {
                                string idbuf = "";
                                // Looks for an existing pending receipt row to add onto. It must
                                // match the same warehouse, merge code, location, item, operator,
                                // dates, batch numbers, order type, ERP warehouse, box rule and
                                // box count, with status '0' or '1' and warestatus '2'. It must
                                // also carry the same order line, or no line when ID is empty. The
                                // isnull(...,'') wrappers let empty inputs match NULL columns.
                                string BOXSQL = " select id from WH_RECEIPT Where warehousecode = '" + SqlText(warehouseCode) + "' and mergecode = '" + SqlText(mergeCode)
                             + "' and storagecode = '" + SqlText(storageCode) + "' and invcode = '" + SqlText(invCode) + "' and operatorcode='"
                             + SqlText(operatorCode) +
                             "' and isnull(producedate,'') = '"
                             + SqlText(produceDate) + "'and isnull(expirydate,'') = '" + SqlText(expiryDate) + "' and isnull(producenum,'') = '" + SqlText(produceNum)
                             + "' and ordertype = '" + SqlText(orderType) + "' and erp_warehouseid='" + SqlText(erp_warehouseId) + "' and isnull(producenum_in,'')='"
                             + SqlText(producenum_in) + "' and isnull(producenum_pro,'')='" + SqlText(producenum_pro) + "' and isnull(producenum_supplier,'')='" + SqlText(producenum_sp) +
                             "' and BoxRule=" + SqlNumberValue(BoxRule) + " and BoxCnt=" + SqlNumberValue(BoxCnt) +
                             " and status in('0','1') and warestatus ='2' and " + (ID == string.Empty ? "orderbid is null" : "orderbid = " + SqlNumberValue(ID));
                                idbuf = BOXSQL;
                                string[,] idbx = api._QueryData(idbuf, conn);
                                if (idbx[0, 0] == "0")
                                {
                                    // A match increases quantity and box count on the first
                                    // matching row only; num is appended as a numeric literal.
                                    conn.commandText = "update WH_RECEIPT set num = num + " + num + ",BoxCnt=BoxCnt+ "+SqlNumberValue(BoxCnt)+" Where id = " + idbx[1, 0];
                                    conn.ExecuteScalar();
                                }
                                else if (idbx[0, 0] == "-1")
                                {
                                    // The lookup failed, so the transaction is rolled back and the
                                    // operator is asked to retry.
                                    conn.Rollback();
                                    result[0] = "-1";
                                    ht.InLog("包装生产收货提交，写入receipt，修改库存失败", idbx[1, 0], operatorCode, DBNo);
                                    result[1] = "校验组盘信息失败,请重试";
                                    return result;
                                }
                                else if (idbx[0, 0] == "1")
                                {
                                    // With no match, a new row is inserted with an empty pallet
                                    // code, status '0', warestatus '2', receipttype '1' and
                                    // iscross 'Y'. erp_Corp fills both ownercode and erp_corp.
                                    // Style 23 gives a yyyy-mm-dd date, style 108 gives hh:mi:ss,
                                    // and style 120 cut to 10 characters gives the date for
                                    // inbatch.
                                    conn.commandText =
                                    " insert into WH_RECEIPT(warehousecode,mergecode,palletcode,barcode,invcode,"
                                    + "num,ordernum,expirydate,producedate,producenum,operatorcode,status, ordertype,ownercode,"
                                    + "warestatus,erp_warehouseid,erp_corp,receipttype,dodate,dotime,inbatch,storagecode,iscross,billtype,orderbid,"
                                    + "producenum_in,producenum_pro,producenum_supplier,BoxRule,BoxCnt)"
                                    + " values ('"
                                    + SqlText(warehouseCode) + "','" + SqlText(mergeCode) + "','','" + SqlText(barCode) + "','" + SqlText(invCode) + "','" + SqlText(num) + "','" + SqlText(orderNum)
                                    + "','" + SqlText(expiryDate) + "','" + SqlText(produceDate) + "','" + SqlText(produceNum) + "','" + SqlText(operatorCode) + "','0','" + SqlText(orderType)
                                    + "','" + SqlText(erp_Corp) + "','2','" + SqlText(erp_warehouseId) + "','" + SqlText(erp_Corp)
                                    + "','1',convert(varchar(10),getdate(),23),convert(varchar(10),getdate(),108),convert(varchar(10),getdate(),120),'"
                                    + SqlText(storageCode) + "','Y','" + SqlText(areaCode) + "'," + SqlNumberValue(ID) + ",'" + SqlText(producenum_in) + "','" + SqlText(producenum_pro)
                                    + "','" + SqlText(producenum_sp) + "'," + SqlNumberValue(BoxRule) + "," + SqlNumberValue(BoxCnt) + ")";

                                    conn.ExecuteScalar();
                                }

                                // Success sets only element 0, so element 1 stays null.
                                result[0] = "0";
                                conn.Commit();
  
                            }
                            catch (Exception ex)
                            {
                                // Any exception inside the transaction rolls it back; this log
                                // line does not include the SQL text.
                                conn.Rollback();
                                result[0] = "-1";
                                ht.InLog("检测托盘信息失败,抛出异常", ht.getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, operatorCode, DBNo);
                                result[1] = ht.AlertFail();
                                return result;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers failures in opening the connection or creating the wrapper, which happen
                // before any transaction work.
                result[0] = "-1";
                ht.InLog("检测托盘信息失败,抛出异常", ht.getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, operatorCode, DBNo);
                result[1] = ht.AlertFail();
                return result;
            }
            #endregion

            return result;
        }
        // 根据条码获取托盘中待上架的商品编码
        public string[] getInStockInvcodeInfo(string warehouseCode, string barcode, string palletCode,
            string DBNo)
        {
            string[] result = new string[2];
            // The filter limits the barcode lookup to items that have put-away rows on this pallet
            // in this warehouse, and is passed to GetInvcodeByBarcode as extra SQL.
            string sqlCondition = " and invcode in (select invcode from WH_INSTOCK where warehousecode = '"
                + SqlText(warehouseCode) + "' and palletcode = '" + SqlText(palletCode) + "')";
            string[,] resultInv = pb.GetInvcodeByBarcode(barcode,sqlCondition,DBNo);
            if (resultInv[0,0]== "0")
            {
                // Two rows mean the status row plus exactly one item, which is returned with "0".
                // A barcode matching two items on the pallet yields three rows and returns "A"
                // with the first code, so the caller can ask for a choice.
                if (resultInv.GetLength(0) == 2)
                {
                    result[0] = "0";
                    result[1] = resultInv[1, 0];
                }
                else
                {
                    result[0] = "A";
                    result[1] = resultInv[1, 0];
                }
            }
            else if (resultInv[0, 0] == "1")
            {
                // Status "1" means the barcode matched no item code among this pallet's put-away
                // rows.
                result[0] = "1";
                result[1] = "条码无对应商品编码或在单据中不存在,请检查" ;
            }
            else if (resultInv[0, 0] == "-1")
            {
                // The helper's error text is passed through as the message.
                result[0] = "-1";
                result[1] = resultInv[0, 1];
            }


            return result;
        }


        /// <summary>
        /// 获取托盘中商品的待上架信息
        /// </summary>
        /// <returns></returns>
        public string[] GetInStockInvInfo(string warehouseCode, string barcode, string palletCode, string ID, string DBNo)
        {

            string[] result = new string[2];
            List<Dictionary<string, object>> getInStock = new List<Dictionary<string, object>>();
            string buf = string.Empty;
            // Reads pending (status '0') put-away rows for the pallet, using the barcode argument
            // as the item code. It joins item master and item property data. number is num divided
            // by the package size and leftnum is num minus realnum. With num 120, realnum 48 and
            // package 24, number is 5, leftnum is 72 and leftnumber is 3.
            buf = " select a.id,a.mergecode,a.invcode,b.invname,dbo.getunitname(b.unitcode) unitcode,b.invspec,a.storagecode,dbo.getpackage(a.invcode) package," +
                  "producedate,producenum,expirydate,receipttype,erp_corp,erp_warehouseid,c.ctrstatus,c.receiptrate,cast(num as float) as num,"
                + " cast(cast(num / dbo.getpackage(a.invcode) as decimal(15,2)) as float) number" + ",cast(isnull(num,0) - isnull(realnum,0) as float) leftnum"
                + ",cast(cast((isnull(num,0) - isnull(realnum,0)) as decimal(15,2))/dbo.getpackage(a.invcode) as float) leftnumber"
                + ",(select dbo.getareaname(areacode,a.warehousecode) from bd_storageinfo where warehousecode=a.warehousecode and storagecode=a.storagecode) areacode"
                + ",(select dbo.getareashortname(warehousecode,areacode) from bd_storageinfo where warehousecode=a.warehousecode and storagecode=a.storagecode) areashortname"
                + ",a.ownercode,a.producenum_in,a.producenum_Pro,a.producenum_supplier,c.ctrdate,c.Isproducenum_in,c.Isproducenum_Pro,c.Isproducenum_Supplier "
                + " from WH_INSTOCK a,BD_INVENTORYINFO b,BD_INVENTORY_PROPERTY c " +
                 " Where a.invcode = b.invcode and a.invcode = c.invcode and a.warehousecode = c.warehousecode and a.warehousecode = '"
                + SqlText(warehouseCode) + "' and a.palletcode = '" + SqlText(palletCode) + "' and a.invcode = '" + SqlText(barcode)
                + "' and a.status = '0'";
            if (ID != string.Empty)
            {
                buf = buf + " and a.ID = '" + SqlText(ID) + "'";
            }
            // The list's first entry is a status entry holding errNo and errMsg, and data rows
            // follow from index 1.
            getInStock = api.QueryDataList(buf, DBNo);
            if (getInStock.Count == 1)
            {
                // A single entry means there are no data rows or the query failed, and the status
                // entry's own code and message are passed through.
                result[0] = pf.GetDictionaryValue(getInStock[0], "errNo");
                result[1] = pf.GetDictionaryValue(getInStock[0], "errMsg");
                return result;
            }
            else if (getInStock.Count > 2)
            {
                // More than two entries means at least two pending rows match, so the caller must
                // pick one, typically by calling again with ID.
                result[0] = "A";
                result[1] = "托盘中存在该商品的多条待上架明细,请选择";
                return result;
            }
            else
            {
                //移除错误代码
                getInStock.RemoveAt(0);
                // With exactly one data row left after removing the status entry, the result is a
                // JSON array holding one object.
                result[0] = "0";
                result[1] = Newtonsoft.Json.JsonConvert.SerializeObject(getInStock);
                return result;
            }


        }


        /// <summary>
        /// 获取库位类型
        /// </summary>
        public string[] getStorageType(string warehouseCode, string storageCode, string DBNo)
        {
            string[] result = new string[2];
            string buf = " select storagetype from bd_storageinfo where warehousecode = '" + warehouseCode
                + "' and storagecode = '" + storageCode + "'";
            // Maps the query status directly. "0" returns the storagetype of the first row, "1"
            // means no such location, and "-1" appends the helper's error text.
            string[,] checkStorageCode = api._QueryData(buf, DBNo);
            if (checkStorageCode[0, 0] == "0")
            {
                result[0] = "0";
                result[1] = checkStorageCode[1, 0];
            }
            else if (checkStorageCode[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "库位信息不存在,请检查";
            }
            else if (checkStorageCode[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "库位信息查询出错,请重试" + checkStorageCode[0, 1];
            }

            return result;
        }


        /// <summary>
        /// Puts num units from one pending WH_INSTOCK row onto newStorageCode. It runs a daily
        /// stock gate, a location lookup, the CheckInStock rules, a pallet-type rule and a
        /// staleness check. It then queues pallet, put-away, detail and stock statements for one
        /// batch call.
        /// </summary>
        public string[] commitInstock(string warehouseCode, string erp_Corp, string erp_warehouseId, string oldStorageCode, string newStorageCode, string palletCode, string invCode,
            string package, decimal orderNum, decimal num, string produceDate, string produceNum, string expiryDate, string receiptType
            , string id, string operatorCode, string DBNo, string Language, string producenum_in, string producenum_Pro, string producenum_supplier)
        {
            string[] result = new string[2];
            // Any result other than "0" from the daily stock check is returned unchanged, before
            // any other work.
            string[] checkStock = api.CheckStockEveryDay(warehouseCode, operatorCode, DBNo);
            if (checkStock[0] != "0")
            {
                return checkStock;
            }
            string storageType = string.Empty; string areaCode = string.Empty;
            List<string> sqlL = new List<string>();
            // The first list entry is the status entry, read below with the key "errNO", and the
            // location's data row sits at index 1.
            List<Dictionary<string, object>> getStorage = api.GetStorageCodeProperty(warehouseCode, newStorageCode, DBNo);
            if (getStorage.Count == 1)
            {
                string errNo = pf.GetDictionaryValue(getStorage[0], "errNO");
                string errMsg = pf.GetDictionaryValue(getStorage[0], "errMsg");

                // errNo "1" means the location does not exist. Any other error code is returned
                // as-is with a generic message and logged with errMsg.
                if (errNo == "1")
                {
                    result[0] = "1";
                    result[1] = "库位【" + newStorageCode + "】不存在,请检查";
                    return result;
                }
                else
                {

                    result[0] = errNo;
                    result[1] = "查询上架库位信息失败";
                    ht.InLog("查询库位【" + newStorageCode + "】的主档信息失败", errMsg, operatorCode, DBNo);
                    return result;
                }

            }
            else
            {
                // The storage type drives the pallet rules below, and the area code is written
                // into a newly inserted stock row.
                storageType = pf.GetDictionaryValue(getStorage[1], "storagetype");
                areaCode = pf.GetDictionaryValue(getStorage[1], "areacode");
            }
            string[] checkInStock = api.CheckInStock(warehouseCode, erp_Corp, erp_warehouseId, oldStorageCode, newStorageCode, palletCode, invCode, orderNum,
                num, produceNum, expiryDate, receiptType, DBNo, Language, producenum_in, producenum_Pro, producenum_supplier, "");
            if (checkInStock[0] != "0")
            {
                // CheckInStock's result is returned unchanged whenever it is not "0".
                return checkInStock;
            }
            else
            {
                //整托放置的库位不是单品整托库位
                if ((palletCode != string.Empty) && (storageType != ClsStatus.StorageType.type02))
                {
                    // An empty palletCode skips this rule, so loose goods may go to any storage
                    // type.
                    result[0] = "1";
                    result[1] = "该库位无法放置托盘,请检查";
                    return result;
                }
                //判断待上架信息是否已经被更新
                string buf = "select id from WH_INSTOCK where id = '" + SqlText(id) +
                    "' and status = '0'";
                // Re-reads the pending row so a row confirmed since it was fetched is refused
                // rather than put away twice; a found row ("0") lets the flow continue.
                string[,] checkInStockInfo = api._QueryData(buf, DBNo);
                if (checkInStockInfo[0, 0] == "1")
                {
                    result[0] = "1";
                    result[1] = "待上架信息不存在或已确认,请检查";
                    return result;
                }
                else if (checkInStockInfo[0, 0] == "-1")
                {
                    result[0] = "-1";
                    result[1] = "校检待上架信息失败,请重试";
                    ht.InLog("根据ID获取待上架信息失败", checkInStockInfo[0, 1] + " sql语句:" + buf, operatorCode, DBNo);
                    return result;
                }

                //修改整盘信息表的使用状态
                if (storageType == ClsStatus.StorageType.type02)
                {
                    // A type02 location holds the whole pallet, so the pallet is marked in use.
                    sqlL.Add("update BD_PALLETINFO set usestatus = '1' where palletcode = '" + SqlText(palletCode) + "'");
                }
                else
                {
                    // Otherwise the pallet is freed only when no pending WH_INSTOCK row for it
                    // remains in its warehouse.
                    sqlL.Add("update BD_PALLETINFO set usestatus = '0' from BD_PALLETINFO a where palletcode = '"
                        + SqlText(palletCode) + "' and not exists (select palletcode from WH_INSTOCK where warehousecode = a.warehousecode and palletcode = a.palletcode and status = '0') ");
                }
                //累加待上架信息的已上架数量
                sqlL.Add("update WH_INSTOCK set realnum = isnull(realnum,0) + " + num + ",bdotime = case when isnull(bdotime,'') = '' then convert(varchar(10),getdate(),108) else bdotime end,"
                     + "operatorcode = '" + SqlText(operatorCode) + "' Where id = '" + SqlText(id) + "'");
                //上架明细
                sqlL.Add("insert into wh_instock_detail(id,storagecode,invcode,num,operatorcode,dotime,dodate) values ('" + SqlText(id) + "','" + SqlText(newStorageCode) + "','" + SqlText(invCode) + "'," + num + ",'" + SqlText(operatorCode) +
                    "',convert(varchar(8),getdate(),114),convert(varchar(10),getdate(),120))");

                //全部上架后修改待上架信息状态为已经上架
                sqlL.Add("update WH_INSTOCK set status = '1',edotime = convert(varchar(10),getdate(),108),operatorcode = '" + SqlText(operatorCode) + "' Where id = '" + SqlText(id) +
                    "' and num = realnum");


                //新增或修改库存 记账
                buf = " select id from WH_STOCK where warehousecode = '" + SqlText(warehouseCode) + "' and invcode = '" + SqlText(invCode) +
                          "' and storagecode = '" + SqlText(newStorageCode) + "' and isnull(palletcode,'') = '" + SqlText(palletCode) + "' and isnull(producedate,'') = '" + SqlText(produceDate)
                          + "' and  isnull(expirydate,'') = '" + SqlText(expiryDate) + "' and  isnull(producenum,'') = '" + SqlText(produceNum) + "' and erp_warehouseid='" +
                          SqlText(erp_warehouseId) + "' and isnull(producenum_in,'')='" + SqlText(producenum_in) + "' and isnull(producenum_pro,'')='" + SqlText(producenum_Pro) +
                          "' and isnull(producenum_supplier,'')='" + SqlText(producenum_supplier) + "'";
                // Runs now, before any queued statement, to find a stock row with the same item,
                // location, pallet, dates, batch numbers and ERP warehouse. isnull maps NULL
                // columns to empty strings so that empty inputs match them.
                string[,] checkStock1 = api._QueryData(buf, DBNo);
                if (checkStock1[0, 0] == "0")
                {
                    // An existing stock row is increased, and a stock change record with flag "0"
                    // points at that row's id.
                    sqlL.Add("update WH_STOCK set num = isnull(num,0) + " + num + " Where id = " + checkStock1[1, 0]);
                    sqlL.Add(pf.GetStockChangeSQL(num, id, (checkStock1[1, 0]), WmsTools.OrderStatus.ClsStatus.TaskBillType.receiptStorage,
                        "0"));
                }
                else if (checkStock1[0, 0] == "1")
                {
                    // A new stock row copies owner, batch, dates and batch numbers from the
                    // pending row, with tasknum 0 and an unquoted freezestatus of 0. Its storage
                    // type comes from dbo.GetStorageType_New. The stock change record queued next,
                    // with flag "1", refers to the row through max(ID) on wh_stock.
                    string isFreezeStatus = "0";
                    sqlL.Add(" insert into WH_STOCK(ownercode,warehousecode,storagecode,palletcode,storagetype,inbatch,"
                        + "invcode,num,tasknum,package,qualitydaynum,producedate,expirydate,producenum,freezestatus,"
                            + "areacode,erp_warehouseid,producenum_in,producenum_pro,producenum_supplier) select ownercode,"
                            + "warehousecode,'" + SqlText(newStorageCode) + "','" + SqlText(palletCode) + "',dbo.GetStorageType_New('" + SqlText(newStorageCode) + "'),inbatch,invcode,"
                            + num + ",0,'" + SqlText(package) + "',qualitydaynum,producedate,expirydate,producenum,"
                            + isFreezeStatus + ",'" + SqlText(areaCode) + "','" + SqlText(erp_warehouseId) + "',producenum_in,producenum_pro,producenum_supplier"
                            + " from WH_INSTOCK where id = '" + SqlText(id) + "'");
                    //添加库存变更 记账
                    sqlL.Add(pf.GetStockChangeSQL(num, id, ("(select max(ID) from wh_stock)"), WmsTools.OrderStatus.ClsStatus.TaskBillType.receiptStorage,
                        "1"));
                }
                else if (checkStock1[0, 0] == "-1")
                {
                    // The stock lookup failed, so the method returns before anything queued is
                    // executed.
                    result[0] = "-1";
                    result[1] = "校检库存信息失败,请重试";
                    ht.InLog("校检库存信息失败,请重试", checkStock1[0, 1] + " SQL语句:" + buf, operatorCode, DBNo);
                    return result;
                }
                // All queued statements go to ExecSQLS together. The status update is queued after
                // the realnum increment, so with num 100, realnum 60 and a put-away of 40 it sees
                // 100 and marks the row '1'; a put-away of 30 leaves it pending at 90.
                string[] execSql = api.ExecSQLS(sqlL.ToArray(), DBNo);
                if (execSql[0] != "0")
                {
                    result[0] = "-1";
                    result[1] = "校检库存信息失败,请重试";
                    // The log carries execSql[1] with buf, which at this point still holds the
                    // stock lookup query rather than the batch.
                    ht.InLog("校检库存信息失败,请重试", execSql[1] + " SQL语句:" + buf, operatorCode, DBNo);
                    return result;
                }
                else
                {
                    // Success sets only element 0, so element 1 stays null.
                    result[0] = "0";
                }
                return result;
            }
        }
    }
}
