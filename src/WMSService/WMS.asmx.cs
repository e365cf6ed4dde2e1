/*
 * Runs warehouse operations as SQL text against an ODBC database chosen by DBNo, and reports each
 * result as a string array. Slot 0 of that array is a status: "0" for success, "1" for a refusal
 * with a message for the user, "-1" for a failure that is usually also logged through InLog, and
 * "A" when a reprint lookup matches more than one row. Read methods send one query through
 * _QueryData and read its grid. Row 0 of that grid holds the status, plus the error text in column
 * 1 on failure, and later rows hold data. The three *_2096 list methods instead pass the jagged
 * QueryData grid back unchanged. Commit_NoOrder is the only method here that writes. It validates
 * a batch, gets a bill number from GetFinalBillCode, then consumes the stock row, frees its pallet
 * and writes the outbound bill header and detail in one ODBC transaction. Caller-supplied values
 * are wrapped by SqlEscape before they go inside quoted SQL literals.
 */
using System;
using System.Data.Odbc;  //使用Odbc操作SQLSERVER数据库
using System.Web;
using System.Web.Services;  //使用WebSevice
using WMSService.HZ;
using System.Diagnostics;
using Newtonsoft.Json;

namespace WMSService    //自己的3a名称空间
{
    /// <summary>
    /// Summary description for WmsImpl
    /// </summary>
    public partial class WmsImpl : System.Web.Services.WebService
    {
        /// <summary>
        /// 无订单领料
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="producenum"></param>
        /// <param name="userID"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        [WebMethod]
        public String[] Commit_NoOrder(String warehouseCode, String producenum, String zrzx, String ProCJ, string ProItem, String userID, String DBNo)
        {
            // Result pair: slot 0 is the status ("0" done, "1" refused with a reason, "-1" failed)
            // and slot 1 the message. When bill numbering fails, the array from GetFinalBillCode
            // is returned instead of this one.
            String[] arr = new string[2];


            // Holds the statement last assigned, so the catch block logs the exact SQL that was
            // running when an exception was thrown.
            String strSQL = String.Empty;
            // The locals below are filled from the first stock row and copied verbatim into the
            // pick, header and detail inserts. The dates and secondary batch numbers come back as
            // '' and the container count as 0 through isnull when the column is null.
            String erp_warehouseid = string.Empty;
            String ownercode = string.Empty;
            String num = string.Empty;
            String storagecode = string.Empty;
            String StockID = string.Empty;
            String producedate = string.Empty;
            String expirydate = string.Empty;
            String producenum_in = string.Empty;
            String producenum_pro = string.Empty;
            String producenum_supplier = string.Empty;
            String invcode = string.Empty;
            String palletcode = string.Empty;
            String containertype = string.Empty;
            String containercnt = string.Empty;



            // Responsibility centre and workshop are required because both are written to the pick
            // record and the bill header (zrzxcode, deptno). The test compares with string.Empty
            // only, so a null value passes here and SqlEscape later stores it as an empty string.
            if (zrzx == string.Empty)
            {
                arr[0] = "1";
                arr[1] = "请先选择责任中心";
                return arr;
            }

            if (ProCJ == string.Empty)
            {
                arr[0] = "1";
                arr[1] = "请先选择生产车间";
                return arr;
            }

            // Later code reads this row by position: 2 is the batch freeze flag, 5 the
            // storage-location freeze flag from bd_storageinfo, 6 the stock row ID, 13 the
            // getisgreenhouse flag and 16 the container count defaulting to 0. Unlike the
            // move-stock check, this query does not subtract tasknum, so stock already reserved by
            // tasks is still found.
            strSQL = "select erp_warehouseid,ownercode,freezestatus,num,storagecode,(select freezestatus from bd_storageinfo where storagecode=wh_stock.storagecode and warehousecode=wh_stock.warehousecode),ID,isnull(producedate,''),isnull(expirydate,''),isnull(producenum_in,''),isnull(producenum_pro,''),isnull(producenum_supplier,''),invcode,dbo.getisgreenhouse(invcode,warehousecode),palletcode,containertype,isnull(containercnt,0) from wh_stock where producenum='" + SqlEscape(producenum) + "' and  warehousecode='" + SqlEscape(warehouseCode) + "'";

            // Row 0 of the grid is the status row: "0" means data, "1" means no rows, and "-1"
            // means an error with its text in column 1. Data starts at row 1.
            String[,] orderArray = _QueryData(strSQL, DBNo);
            // Status "1" means the batch has no stock row in this warehouse at all.
            if (orderArray[0, 0] == "1")  //没有可用的批次库存
            {
                arr[0] = "1";
                arr[1] = "该批次没有可用库存，请扫描其他批次";
                return arr;

            }
            else if (orderArray[0, 0] == "-1")
            {

                // A query failure is logged with the database error and the SQL text, while the
                // user only sees a generic failure.
                arr[0] = "-1";
                arr[1] = "提交失败";
                InLog("无单领料出库，检测批次是否有可用库存失败", "错误信息:" + orderArray[0, 1] + "\r\nsql语句：" + strSQL, userID, DBNo);
                return arr;

            }

            // Only the first returned row (index 1) is checked and consumed. If the batch has
            // stock rows in several locations of this warehouse, the other rows are left
            // untouched.
            if (orderArray[1, 2] != "0")//批次冻结
            {
                arr[0] = "1";
                arr[1] = "该批次库存已冻结，无法领用";
                return arr;

            }
            else if (orderArray[1, 5] != "0")//库位冻结
            {
                arr[0] = "1";
                arr[1] = "该库位已冻结，无法领用";
                return arr;

            }
            else if (orderArray[1, 13] != "Y")
            {
                // Column 13 must be exactly "Y". Any other value, including an empty one, is
                // refused as not raw material.
                arr[0] = "1";
                arr[1] = "该商品不是原材料，无法领用";
                return arr;

            }

            // Positions follow the select list above. For example, orderArray[1, 6] is
            // wh_stock.ID, which later addresses the row to zero and delete.
            erp_warehouseid = orderArray[1, 0];
            ownercode = orderArray[1, 1];
            num = orderArray[1, 3];
            storagecode = orderArray[1, 4];
            StockID = orderArray[1, 6];
            producedate = orderArray[1, 7];
            expirydate = orderArray[1, 8];
            producenum_in = orderArray[1, 9];
            producenum_pro = orderArray[1, 10];
            producenum_supplier = orderArray[1, 11];
            invcode = orderArray[1, 12];
            palletcode = orderArray[1, 14];
            containertype = orderArray[1, 15];
            containercnt = orderArray[1, 16];

            String ordercode = string.Empty;

            // Requests a bill number of type "SE" for this warehouse. A non-"0" status aborts
            // before any connection is opened, so nothing has been written yet.
            String[] cc = GetFinalBillCode(warehouseCode, "SE", userID, DBNo);
            if (cc[0] != "0")
            {
                return cc;
            }


            // The same number serves as the pick record's ordercode and as both billcode and
            // ordercode of the outbound bill, which ties the three tables together.
            ordercode = cc[1];




            // A null connection is handled by the else branch below, which returns "-1" without
            // logging.
            using (OdbcConnection conn = OpenConnection(DBNo))
            {
                if (conn != null)
                {
                    //开启事务
                    conn.Open();
                    // All statements run on this wrapper so that a single Commit or Rollback
                    // covers them as one unit.
                    using (OdbcConnEx com = new OdbcConnEx(conn))
                    {
                        try
                        {

                            // The pick record is written first with status '0' and switched to '1'
                            // by the last statement. The full stock quantity num is recorded, so a
                            // no-order pick takes the whole stock row, never part of it. StockID
                            // and containercnt are inserted unquoted, as numbers.
                            strSQL = "insert into wh_pick_NoOrder(ordercode,warehousecode,ownercode,erp_warehouseid,status,invcode,num,producedate,expirydate,producenum,producenum_in,producenum_pro,producenum_supplier,StockID,DoDate,DoTime,DoMan,containertype,containercnt,deptno,zrzxcode,yinvcode) values ('" + ordercode + "','" + SqlEscape(warehouseCode) + "','" + ownercode + "','" + erp_warehouseid + "','0','" + invcode + "','" + num + "','" + producedate + "','" + expirydate + "','" + SqlEscape(producenum) + "','" + producenum_in + "','" + producenum_pro + "','" + producenum_supplier + "'," + StockID + ",dbo.getdatetime('date'),dbo.getdatetime('time'),'" + SqlEscape(userID) + "','" + containertype + "'," + containercnt + ",'" + SqlEscape(ProCJ) + "','" + SqlEscape(zrzx) + "','" + SqlEscape(ProItem) + "')";
                            com.commandText = strSQL;
                            com.ExecuteScalar();

                            // The quantity is zeroed and then the row is deleted by ID. Both steps
                            // sit inside the transaction, so a later failure restores the stock
                            // row.
                            strSQL = "update wh_stock set num=0 where id=" + StockID;
                            com.commandText = strSQL;
                            com.ExecuteScalar();

                            //出库成功,删除对应的库存
                            strSQL = "delete from  wh_stock where id=" + StockID;
                            com.commandText = strSQL;
                            com.ExecuteScalar();
                            //释放托盘
                            strSQL = "update bd_palletinfo set usestatus='0',releaseman='" + SqlEscape(userID) + "',releasetime=dbo.getdatetime('datetime')  where palletcode='" + palletcode + "'";
                            // Marks the pallet read from the stock row as free (usestatus '0'),
                            // recording the releasing user and time.
                            com.commandText = strSQL;
                            com.ExecuteScalar();


                            // Outbound bill header with type 'E', status '1' and ordertype 'S'.
                            // The user is the maker, and the workshop and responsibility centre
                            // are copied from the request. Most other columns get empty strings or
                            // 'N'.
                            strSQL = "insert into SO_FINAL_H(billcode, warehousecode, shopid, custcode,  ordercode, billtype, billdate, billtime,orderdate, ordertime,  isurgent, printstatus, dockstatus, status,applicantcode, applicantname,auditorcode, auditorname,makercode, makername,mtype,ispay,isgetself,isFromDS,remark,erp_orderID,ownercode,platcode,gather_waveno,hdcode,ordertype,o_ordercode,tmswaveno,E_PalletForm,deptno,zrzxcode)  values('" + ordercode + "','" + SqlEscape(warehouseCode) + "','','','" + ordercode + "','E',dbo.getdatetime('date'),dbo.getdatetime('time'),dbo.getdatetime('date'),dbo.getdatetime('time') ,'N','N','N','1','','','','','" + SqlEscape(userID) + "','',0,'N','Y','N','','','" + ownercode + "','','','','S','','','','" + SqlEscape(ProCJ) + "','" + SqlEscape(zrzx) + "'  )";
                            com.commandText = strSQL;
                            com.ExecuteScalar();
                            //打印单

                            strSQL = "insert into SO_FINAL_B( billcode,invcode, invname, unitcode, producenum,  expirydate, rprice, ordernum, realnum, nmoney,  producedate,erp_corp,erp_warehouseid,erp_orderbID,ordercode,outtracecode,producenum_in,producenum_Pro,producenum_supplier,inventorygroup,yinvcode)  values('" + ordercode + "','" + invcode + "',dbo.getinvname('" + invcode + "'),dbo.GetUnitCode('" + invcode + "'),'" + SqlEscape(producenum) + "'  ,'" + expirydate + "',0," + num + "," + num + ",0,'" + producedate + "','" + ownercode + "','" + erp_warehouseid + "','','" + ordercode + "','','" + producenum_in + "','" + producenum_pro + "','" + producenum_supplier + "',dbo.getInvGroup('" + invcode + "') ,'" + SqlEscape(ProItem) + "' ) ";
                            // The detail line stores num as both the ordered and the real
                            // quantity, with zero price and amount. Item name, unit and group are
                            // looked up by database functions from invcode, and ProItem goes into
                            // yinvcode.
                            com.commandText = strSQL;
                            com.ExecuteScalar();


                            // Final status flip. It runs only when every earlier statement
                            // succeeded, and it is committed together with them.
                            strSQL = "update wh_pick_NoOrder set status='1' where ordercode='" + ordercode + "'";
                            com.commandText = strSQL;
                            com.ExecuteScalar();
                            //提交事务
                            com.Commit();
                        }
                        catch (Exception exe)
                        {
                            // Any exception from the statements or from Commit lands here. The
                            // whole transaction is rolled back, undoing the pick record, stock
                            // deletion, pallet release and bill rows. The log gets the failing
                            // line from getErrorRowNow, the exception message and the last SQL
                            // text.
                            HzTemplet hmp = new HzTemplet();
                            com.Rollback();
                            conn.Close();
                            arr[0] = "-1";
                            arr[1] = "领用失败";

                            InLog("无单领料提交失败", hmp.getErrorRowNow(exe.StackTrace, FileName) + "\r\n 错误信息:" + exe.Message + " \r\n sql语句:" + strSQL, userID, DBNo);
                            return arr;

                        }
                    }
                }
                else
                {
                    // No connection was available, so no statement was attempted.
                    arr[0] = "-1";
                    arr[1] = "领用失败";
                    return arr;
                }
            }

            // Reached only after Commit returned without throwing.
            arr[0] = "0";
            arr[1] = "领用成功";
            return arr;
        }
        /// <summary>
        /// 检测批次库存状态
        /// </summary>
        /// <param name="warehouscode"></param>
        /// <param name="producenum"></param>
        /// <param name="userID"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public String[] CheckProducenum_TaskMoveStock(String warehouscode, String producenum, String userID, String DBNo)
        {
            // On success the seven slots are status, storagecode, storagetype, ownercode, ispiece,
            // stock id and areacode. Refusals and failures use only slots 0 and 1.
            String[] arr = new string[7];


            String strSQL = String.Empty;
            // Only rows with available quantity qualify: num minus tasknum, with a null tasknum
            // treated as 0. For example, num 10 with tasknum 10 gives 0 and is excluded, so a
            // fully reserved batch reports no stock. ispiece falls back to 1 when null in
            // bd_storageinfo, and freezestatus falls back to 0.
            strSQL = "select isnull(freezestatus,0),dbo.getisgreenhouse(invcode,warehousecode),storagecode,storagetype,ownercode,(select isnull(ispiece,1) from bd_storageinfo where storagecode=wh_stock.storagecode and warehousecode=wh_stock.warehousecode),id,areacode from  wh_stock where producenum='" + SqlEscape(producenum) + "' and num-isnull(tasknum,0)>0 and warehousecode='" + SqlEscape(warehouscode) + "'";
            String[,] orderArray = _QueryData(strSQL, DBNo);
            if (orderArray[0, 0] == "0") //返回数据
            {
                // Only an explicit "N" from getisgreenhouse is refused, so any other value passes.
                // This check runs before the freeze check, so a frozen non-raw batch gets the
                // raw-material message.
                if (orderArray[1, 1] == "N")
                {
                    arr[0] = "1";
                    arr[1] = "该批次不是原料，不能使用当前功能";
                    return arr;
                }
                // Any freeze value other than "0" blocks the move.
                if (orderArray[1, 0] != "0")  //批次冻结
                {
                    arr[0] = "1";
                    arr[1] = "该批次已冻结，不能移库";
                    return arr;

                }
                // Only the first qualifying row is returned, even when the batch lies in several
                // locations.
                arr[0] = "0";
                arr[1] = orderArray[1, 2];
                arr[2] = orderArray[1, 3];
                arr[3] = orderArray[1, 4];
                arr[4] = orderArray[1, 5];
                arr[5] = orderArray[1, 6];
                arr[6] = orderArray[1, 7];


                return arr;

            }
            else if (orderArray[0, 0] == "1")  //没有可用的批次库存
            {
                arr[0] = "1";
                arr[1] = "该批次没有可用库存";
                return arr;

            }
            else     //失败
            {
                // Every status other than "0" and "1" is treated as a query failure and logged.
                arr[0] = "-1";
                arr[1] = "检测批次库存失败";

                InLog("原料移库，检测批次库存状态失败", "错误信息:\r\n" + orderArray[0, 1] + "\r\nsql语句:" + strSQL, userID, DBNo);
                return arr;
            }



        }
        /// <summary>
        /// 根据批次获取原料库存信息
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="StockID"></param>
        /// <param name="userID"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public String[] GetMoveOneInfo_Producenum(string warehouseCode, string StockID, string userID, string DBNo)
        {
            // Sixteen slots: the status plus the fifteen selected columns in order. On refusal or
            // failure only slots 0 and 1 are set and the rest stay null. A status outside "0", "1"
            // and "-1" leaves every slot null.
            String[] retArray = new String[16];
            String strSQL = string.Empty;
            // package is the available quantity divided by the item's package size, rounded to two
            // decimals and returned as float. For example, num 25, tasknum 5 and package size 8
            // give num 20 and 20 / 8 = 2.5 packages. The stock id is compared as a quoted string
            // literal.
            strSQL = "select dbo.getinvname(invcode) as invname, invcode ,cast(cast((num-ISNULL(tasknum,0))/dbo.GetPackage(invcode) as decimal(15,2)) as float) as package,cast(num-ISNULL(tasknum,0) as float) as num,producedate,expirydate,producenum,erp_warehouseid,dbo.GetERPStoreName_f(ownercode,erp_warehouseid) as erpawrehousename,isnull(producenum_in,''),isnull(producenum_pro,''),isnull(producenum_supplier,''),dbo.getTransferToolName(containertype),isnull(containercnt,0),isnull(palletcode,'')  from wh_stock where id='" + SqlEscape(StockID) + "'";
            //执行数据查询方法
            String[,] stockInfo = _QueryData(strSQL, DBNo);

            // The lookup is by row id, so row 1 is copied as the single expected match.
            if (stockInfo[0, 0] == "0")
            {
                retArray[0] = "0";
                retArray[1] = stockInfo[1, 0];  // 商品名称
                retArray[2] = stockInfo[1, 1];
                retArray[3] = stockInfo[1, 2];
                retArray[4] = stockInfo[1, 3];
                retArray[5] = stockInfo[1, 4];
                retArray[6] = stockInfo[1, 5];
                retArray[7] = stockInfo[1, 6];
                retArray[8] = stockInfo[1, 7];
                retArray[9] = stockInfo[1, 8];
                retArray[10] = stockInfo[1, 9];
                retArray[11] = stockInfo[1, 10];
                retArray[12] = stockInfo[1, 11];
                retArray[13] = stockInfo[1, 12];
                retArray[14] = stockInfo[1, 13];
                retArray[15] = stockInfo[1, 14];





            }
            else if (stockInfo[0, 0] == "1")
            {
                retArray[0] = "1";
                retArray[1] = "未查询到该批次的可用库存,请检查";
            }
            else if (stockInfo[0, 0] == "-1")
            {
                retArray[0] = "-1";
                retArray[1] = "查询该批次库存失败";

                InLog("查询该批次库存失败", stockInfo[0, 1] + " sql语句:" + strSQL, userID, DBNo);
            }
            return retArray;
        }
        /// <summary>
        ///  标签补打，原料批次校验
        /// </summary>
        /// <param name="warehousecode"></param>
        /// <param name="producenum"></param>
        /// <returns></returns>
        public String[] RePrint_YL_GetInfo(string warehousecode, string producenum, string invcode, string userID, string DBNo)
        {
            // Starts as a two-slot status/message pair, and is replaced by an eight-slot array
            // only when exactly one match is found.
            String[] arr = new string[2];
            String strSQL = string.Empty;
            HzTemplet hzclass = new HzTemplet();
            try
            {
                // Joins stock to wh_ProduceNumInfo_2096 on batch number, limited to batches
                // flagged isnoorder='N' with positive quantity. Distinct collapses stock rows that
                // share item and order, so one item held in several locations still counts as one
                // match.
                strSQL = "select distinct a.invcode,dbo.getinvname(a.invcode),dbo.getmainunit(a.invcode,a.warehousecode),dbo.getinvspec(a.invcode),dbo.getpackage(a.invcode),dbo.getcustomername_f(b.custcode),b.ordercode from wh_stock a,wh_ProduceNumInfo_2096 b where a.producenum=b.producenum and  a.producenum='" + SqlEscape(producenum) + "' and a.warehousecode='" + SqlEscape(warehousecode) + "' and b.isnoorder='N' and a.num>0";
                // The item filter is appended only when a non-empty code was given, narrowing a
                // multi-item batch to one row.
                if (invcode != string.Empty)
                {
                    strSQL += " and a.invcode='" + SqlEscape(invcode) + "'";
                }
                //执行数据查询方法
                String[,] result = _QueryData(strSQL, DBNo);
                if (result[0, 0] == "0")
                {
                    // Dimension 0 counts the status row too, so more than 2 means at least two
                    // data rows. For example, a batch holding two items yields 3 rows and returns
                    // "A" with an empty message instead of picking one.
                    if (result.GetLongLength(0) > 2)
                    {
                        arr[0] = "A";
                        arr[1] = "";

                        return arr;
                    }
                    else
                    {

                        // Single match: the status is followed by item code, name, main unit,
                        // spec, package size, customer name and order code.
                        arr = new string[8];
                        arr[0] = "0";
                        arr[1] = result[1, 0];
                        arr[2] = result[1, 1];
                        arr[3] = result[1, 2];
                        arr[4] = result[1, 3];
                        arr[5] = result[1, 4];
                        arr[6] = result[1, 5];
                        arr[7] = result[1, 6];

                        return arr;

                    }


                }
                else if (result[0, 0] == "1")
                {
                    arr[0] = "1";
                    // The refusal text depends on whether an item code narrowed the search.
                    if (invcode != string.Empty)
                    {
                        arr[1] = "该批次没有当前扫描商品的库存，无法补打";

                    }
                    else
                    {
                        arr[1] = "该批次没有库存，无法补打";
                    }
                    return arr;
                }
                else if (result[0, 0] == "-1")
                {
                    arr[0] = "-1";
                    arr[1] = "获取库存信息失败";

                    InLog("根据批次获取原料库存失败", "错误信息：\r\n" + result[0, 1] + "\r\nsql语句:" + strSQL, userID, DBNo);

                    return arr;
                }
            }
            catch (Exception exe)
            {
                arr[0] = "-1";
                arr[1] = "获取库存信息失败";

                InLog("获取库存信息失败，抛出异常", hzclass.getErrorRowNow(exe.StackTrace, FileName) + "\r\n 错误信息:" + exe.Message + " \r\n sql语句:" + strSQL, userID, DBNo);
                return arr;
            }

            // Reached only when the status is none of "0", "1" or "-1"; both slots are then null.
            return arr;
        }
        /// <summary>
        /// 标签补打 包装生产标签批次校验
        /// </summary>
        /// <param name="warehousecode"></param>
        /// <param name="producenum"></param>
        /// <returns></returns>
        public String[] RePrint_CP_GetInfo(string warehousecode, string producenum, string storagecode, string userID, string DBNo)
        {
            // Same reply shapes as the raw-material lookup: "A" for several matches and ten slots
            // for one.
            String[] arr = new string[2];
            String strSQL = string.Empty;
            HzTemplet hzclass = new HzTemplet();
            try
            {
                // Same join as the raw-material lookup, but for batches flagged isnoorder='Y'.
                // Without distinct, each positive stock row is a separate match, so one batch in
                // two locations is ambiguous until a storage code is supplied. Quantity is cast to
                // float, and the storage code is also returned in the form produced by
                // FormatStorageCode_Full.
                strSQL = "select a.storagecode,a.invcode,dbo.getinvname(a.invcode),dbo.getmainunit(a.invcode,a.warehousecode),dbo.getinvspec(a.invcode),dbo.getpackage(a.invcode),cast(a.num as float),dbo.getcustomername_f(b.custcode),dbo.FormatStorageCode_Full(a.storagecode) from wh_stock a,wh_ProduceNumInfo_2096 b where a.producenum=b.producenum and  a.producenum='" + SqlEscape(producenum) + "' and a.warehousecode='" + SqlEscape(warehousecode) + "' and b.isnoorder='Y' and a.num>0";
                if (storagecode != string.Empty)
                {
                    strSQL += " and a.storagecode='" + SqlEscape(storagecode) + "'";
                }
                //执行数据查询方法
                String[,] result = _QueryData(strSQL, DBNo);
                if (result[0, 0] == "0")
                {
                    // More than one stock row gives "A". Passing storagecode limits the query to
                    // one location.
                    if (result.GetLongLength(0) > 2)
                    {
                        arr[0] = "A";
                        arr[1] = "";
                        return arr;
                    }
                    else
                    {

                        // Ten slots: status, storage code, item code, name, main unit, spec,
                        // package size, quantity, customer name and formatted storage code.
                        arr = new string[10];
                        arr[0] = "0";
                        arr[1] = result[1, 0];
                        arr[2] = result[1, 1];
                        arr[3] = result[1, 2];
                        arr[4] = result[1, 3];
                        arr[5] = result[1, 4];
                        arr[6] = result[1, 5];
                        arr[7] = result[1, 6];
                        arr[8] = result[1, 7];
                        arr[9] = result[1, 8];

                        return arr;

                    }


                }
                else if (result[0, 0] == "1")
                {
                    arr[0] = "1";
                    if (storagecode != string.Empty)
                    {
                        arr[1] = "该批次没有在当前扫描库位的库存，无法补打";

                    }
                    else
                    {
                        arr[1] = "该批次没有库存，无法补打";
                    }

                    return arr;
                }
                else if (result[0, 0] == "-1")
                {
                    arr[0] = "-1";
                    arr[1] = "获取库存信息失败";

                    InLog("根据批次获取包装成品库存失败", "错误信息：\r\n" + result[0, 1] + "\r\nsql语句:" + strSQL, userID, DBNo);

                    return arr;
                }
            }
            catch (Exception exe)
            {
                arr[0] = "-1";
                arr[1] = "获取库存信息失败";


                InLog("获取库存信息失败，抛出异常", hzclass.getErrorRowNow(exe.StackTrace, FileName) + "\r\n 错误信息:" + exe.Message + " \r\n sql语句:" + strSQL, userID, DBNo);
                return arr;
            }

            // Reached only for a status outside "0", "1" and "-1", leaving both slots null.
            return arr;
        }
        /// <summary>
        /// 原料标签补打，检测订单是否有收货记录
        /// </summary>
        /// <param name="warehousecode"></param>
        /// <param name="ordercode"></param>
        /// <param name="userID"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public String[] RePrint_YL_CheckReceipt(string warehousecode, string ordercode, string userID, string DBNo)
        {
            HzTemplet hzclass = new HzTemplet();
            String[] retArray = new string[2];
            String strSQL = string.Empty;
            try
            {
                // Only tests whether any receipt row has a mergecode equal to the order code; no
                // columns beyond id are needed.
                strSQL = "select id from wh_receipt where mergecode='" + SqlEscape(ordercode) + "'";

                //执行数据查询方法
                String[,] result = _QueryData(strSQL, DBNo);

                // No rows means nothing was received against the order, so there is no label to
                // reprint.
                if (result[0, 0] == "1")
                {
                    retArray[0] = "1";
                    retArray[1] = "未检测到可补打标签的收货记录";

                    return retArray;
                }
                else if (result[0, 0] == "-1")
                {
                    retArray[0] = "-1";
                    retArray[1] = "获取订单收货信息失败";

                    InLog("根据单号获取收货信息失败", "错误信息：\r\n" + result[0, 1] + "\r\nsql语句:" + strSQL, userID, DBNo);

                    return retArray;
                }
                // Any status other than "1" and "-1", normally "0", allows the reprint.
                retArray[0] = "0";
                retArray[1] = "可以补打标签";

                return retArray;
            }
            catch (Exception exe)
            {
                retArray[0] = "-1";
                retArray[1] = "获取订单收货信息异常";

                InLog("获取订单收货信息异常，抛出异常", hzclass.getErrorRowNow(exe.StackTrace, FileName) + "\r\n 错误信息:" + exe.Message + " \r\n sql语句:" + strSQL, userID, DBNo);

                return retArray;
            }
        }
        /// <summary>
        ///   原料标签补打，获取收货记录信息
        /// </summary>
        /// <param name="warehousecode"></param>
        /// <param name="ordercode"></param>
        /// <param name="id"></param>
        /// <param name="userID"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public String[] RePrint_YL_GetReceiptInfo(string warehousecode, string ordercode, string id, string userID, string DBNo)
        {
            String[] arr = new string[2];
            String strSQL = string.Empty;
            HzTemplet hzclass = new HzTemplet();
            try
            {
                // The receipt row is pinned by order (mergecode), receipt id and warehouse. The
                // customer name comes from the purchase order header with the same ordercode. The
                // last column is the received quantity in packages at four decimals; for example,
                // num 30 with package size 8 gives 3.75.
                strSQL = "select distinct a.invcode,dbo.getinvname(a.invcode),dbo.getunitnamebyinvcode(invcode),dbo.getinvspec(a.invcode),dbo.getpackage(a.invcode),(select dbo.getcustomername_f(custcode) from po_order_h where ordercode=a.mergecode),a.mergecode,num,cast(cast(num / dbo.getpackage(invcode) as decimal(15,4)) as float) from wh_receipt a where a.mergecode='" + SqlEscape(ordercode) + "' and  a.id='" + SqlEscape(id) + "' and a.warehousecode='" + SqlEscape(warehousecode) + "' ";


                //执行数据查询方法
                String[,] result = _QueryData(strSQL, DBNo);
                if (result[0, 0] == "0")
                {
                    // Because id is part of the filter, several rows appear only when distinct
                    // still leaves more than one value. The "A" reply carries a prompt to choose a
                    // batch.
                    if (result.GetLongLength(0) > 2)
                    {
                        arr[0] = "A";
                        arr[1] = "该商品有多个已收货批次，请选择需要补打的批次";

                        return arr;
                    }
                    else
                    {

                        // Ten slots: status, item code, name, unit name, spec, package size,
                        // customer name, order code, received quantity and package count.
                        arr = new string[10];
                        arr[0] = "0";
                        arr[1] = result[1, 0];
                        arr[2] = result[1, 1];
                        arr[3] = result[1, 2];
                        arr[4] = result[1, 3];
                        arr[5] = result[1, 4];
                        arr[6] = result[1, 5];
                        arr[7] = result[1, 6];
                        arr[8] = result[1, 7];
                        arr[9] = result[1, 8];

                        return arr;

                    }


                }
                else if (result[0, 0] == "1")
                {
                    arr[0] = "1";
                    arr[1] = "该商品没有收货记录，无法补打";


                    return arr;
                }
                else if (result[0, 0] == "-1")
                {
                    arr[0] = "-1";
                    arr[1] = "获取收货信息失败";

                    InLog("根据单号、商品获取收货信息失败", "错误信息：\r\n" + result[0, 1] + "\r\nsql语句:" + strSQL, userID, DBNo);

                    return arr;
                }
            }
            catch (Exception exe)
            {
                arr[0] = "-1";
                arr[1] = "获取收货信息失败";

                InLog("根据单号、商品获取收货信息失败，抛出异常", hzclass.getErrorRowNow(exe.StackTrace, FileName) + "\r\n 错误信息:" + exe.Message + " \r\n sql语句:" + strSQL, userID, DBNo);
                return arr;
            }

            return arr;
        }
        /// <summary>
        /// 原料标签补打 獲取打印指令
        /// </summary>
        /// <param name="warehousecode"></param>
        /// <param name="ordercode"></param>
        /// <param name="invcode"></param>
        /// <param name="invname"></param>
        /// <param name="custname"></param>
        /// <param name="producenum"></param>
        /// <param name="invspec"></param>
        /// <param name="unitname"></param>
        /// <param name="num"></param>
        /// <param name="number"></param>
        /// <param name="id"></param>
        /// <param name="userID"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public String[] GetPrintString_YL(string warehousecode, string ordercode, string invcode, string invname, string custname, string producenum, string invspec, string unitname, string num, string number, string id, string userID, string DBNo)

        {
            // On success slot 1 carries the label print command text produced by the database.
            String[] arr = new string[2];

            // Without an item code there is nothing to print, so the request is refused before any
            // SQL runs.
            if (pf.IfNull(invcode) == string.Empty)
            {
                arr[0] = "1";
                arr[1] = "请先获取待打印的商品信息";
                return arr;
            }

            String strSQL = "";
            HzTemplet hzclass = new HzTemplet();
            try
            {
                // The label command is built entirely by the database function GetCPCL_YL from the
                // supplied values. Every argument, including the quantity and counts, is passed as
                // an escaped string literal.
                strSQL = "select dbo.GetCPCL_YL('" + SqlEscape(warehousecode) + "','" + SqlEscape(ordercode) + "','" + SqlEscape(invcode) + "','" + SqlEscape(invname) + "','" + SqlEscape(custname) + "','" + SqlEscape(producenum) + "','" + SqlEscape(invspec) + "','" + SqlEscape(unitname) + "','" + SqlEscape(num) + "','" + SqlEscape(number) + "','" + SqlEscape(id) + "','" + SqlEscape(userID) + "')";


                //执行数据查询方法
                String[,] result = _QueryData(strSQL, DBNo);
                if (result[0, 0] == "0")
                {
                    // An empty function result counts as a refusal with a retry prompt, not as a
                    // success.
                    if (result[1, 0] != string.Empty)
                    {
                        arr[0] = "0";
                        arr[1] = result[1, 0];

                        return arr;

                    }
                    else
                    {
                        arr[0] = "1";
                        arr[1] = "未能获取到打印指令，请补打";

                        return arr;
                    }

                }
                else if (result[0, 0] == "1")
                {
                    arr[0] = "1";
                    arr[1] = "未能获取到打印指令，请补打";

                    return arr;
                }
                // Any status other than "0" or "1" falls through to this logged failure.
                arr[0] = "-1";
                arr[1] = "获取打印指令失败,请补打";


                InLog("原材料标签打印指令获取失败", "错误信息:\r\n" + result[0, 1] + "\r\nSQL语句:\r\n" + strSQL, userID, DBNo);
                return arr;
            }
            catch (Exception exe)
            {
                arr[0] = "-1";
                arr[1] = "获取原材料标签打印指令失败";

                InLog("获取原材料标签打印指令失败，抛出异常", hzclass.getErrorRowNow(exe.StackTrace, FileName) + "\r\n 错误信息:" + exe.Message + " \r\n sql语句:" + strSQL, userID, DBNo);
                return arr;
            }

        }
        /// <summary>
        /// 成品标签补打 獲取打印指令
        /// </summary>
        /// <param name="warehousecode"></param>
        /// <param name="invcode"></param>
        /// <param name="invname"></param>
        /// <param name="custname"></param>
        /// <param name="producenum"></param>
        /// <param name="invspec"></param>
        /// <param name="unitname"></param>
        /// <param name="num"></param>
        /// <param name="userID"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public String[] GetPrintString_CP(string warehousecode, string invcode, string invname, string custname, string producenum, string invspec, string unitname, string num, string userID, string DBNo)
        {
            String[] arr = new string[2];

            // Both item code and batch number are required for a packaged-product label.
            if (pf.IfNull(invcode) == string.Empty || pf.IfNull(producenum) == string.Empty)
            {
                arr[0] = "1";
                arr[1] = "请先获取待打印的商品信息";
                return arr;
            }

            String strSQL = "";
            HzTemplet hzclass = new HzTemplet();
            try
            {
                // Same approach as the raw-material label, through GetCPCL_CP, but without order
                // code, label count or record id.
                strSQL = "select dbo.GetCPCL_CP('" + SqlEscape(warehousecode) + "','" + SqlEscape(invcode) + "','" + SqlEscape(invname) + "','" + SqlEscape(custname) + "','" + SqlEscape(producenum) + "','" + SqlEscape(invspec) + "','" + SqlEscape(unitname) + "','" + SqlEscape(num) + "','" + SqlEscape(userID) + "')";


                //执行数据查询方法
                String[,] result = _QueryData(strSQL, DBNo);
                if (result[0, 0] == "0")
                {
                    if (result[1, 0] != string.Empty)
                    {
                        arr[0] = "0";
                        arr[1] = result[1, 0];

                        return arr;

                    }
                    else
                    {
                        arr[0] = "1";
                        arr[1] = "未能获取到打印指令，请补打";

                        return arr;
                    }

                }
                else if (result[0, 0] == "1")
                {
                    arr[0] = "1";
                    arr[1] = "未能获取到打印指令，请补打";

                    return arr;
                }
                // Any status other than "0" or "1" reaches this logged failure.
                arr[0] = "-1";
                arr[1] = "获取打印指令失败，请补打";

                InLog("包装生产标签打印指令获取失败", "错误信息:\r\n" + result[0, 1] + "\r\nSQL语句:\r\n" + strSQL, userID, DBNo);
                return arr;
            }
            catch (Exception exe)
            {
                arr[0] = "-1";
                arr[1] = "获取包装生产标签打印指令失败";

                InLog("获取包装生产标签打印指令失败，抛出异常", hzclass.getErrorRowNow(exe.StackTrace, FileName) + "\r\n 错误信息:" + exe.Message + " \r\n sql语句:" + strSQL, userID, DBNo);
                return arr;
            }

        }

        /// <summary>
        /// Returns status "0" followed by one "code-name" string per row of bd_category_CP.
        /// </summary>
        public String[] GetCategory_CP(string userID, string DBNo)
        {
            String[] arr = new string[2];

            // Each row is concatenated in SQL from categorycode, a hyphen and the name from
            // getcategoryname, so the query returns a single column.
            String strSQL = "select categorycode+'-'+dbo.getcategoryname(categorycode) from bd_category_CP ";

            String[,] result = _QueryData(strSQL, DBNo);


            if (result[0, 0] == "-1")
            {
                arr[0] = "-1";
                arr[1] = "获取成品类别列表";
                InLog("获取成品类别列表失败", "错误信息:\r\n" + result[0, 1] + "\r\nsql语句：\r\n" + strSQL, userID, DBNo);
                return arr;
            }
            if (result[0, 0] == "1")
            {
                // An empty category table is logged as well as refused.
                arr[0] = "1";
                arr[1] = "未维护成品类别信息，请联系统管理员";
                InLog("获取成品类别列表失败", "错误信息:\r\n" + result[0, 1] + "\r\nsql语句：\r\n" + strSQL, userID, DBNo);
                return arr;
            }
            //组装数组
            arr = new String[result.Length];
            arr[0] = "0";
            // result.Length counts every element of the grid. The loop copies column 0 of rows 1
            // onward and relies on that count equalling the row count, which holds when the grid
            // has a single column. For example, a status row plus 3 categories gives a 4-slot
            // array.
            for (int i = 1; i < result.Length; i++)
            {
                arr[i] = result[i, 0];

            }
            return arr;
        }

        /// <summary>
        /// The three list methods return QueryData's jagged grid untouched, status row included, so
        /// callers read returnArr[0][0] themselves. Only the "-1" case is logged here.
        /// </summary>
        public string[][] GetErpReceiptType_2096(string userID, string DBNo)
        {
            string[][] returnArr = null;

            // Name is selected on both sides of the code, giving name, code, name in each row.
            String strSQL = "select TypeName,TypeCode,TypeName from bd_ReceiptType_ERP ";

            returnArr = QueryData(strSQL, DBNo);

            if (returnArr[0][0] == "-1")
            {
                InLog("获取ERP入库业务类型失败", "错误信息:\r\n" + returnArr[0][1] + "\r\nsql语句：\r\n" + strSQL, userID, DBNo);
            }
            return returnArr;
        }

        public string[][] GetErpYLLY_2096(string userID, string DBNo)
        {
            string[][] returnArr = null;

            // Same three-column shape as the receipt-type list: name, code, name.
            String strSQL = "select Name,Code,Name from bd_YLLY ";

            returnArr = QueryData(strSQL, DBNo);

            if (returnArr[0][0] == "-1")
            {
                InLog("获取ERP原料来源失败", "错误信息:\r\n" + returnArr[0][1] + "\r\nsql语句：\r\n" + strSQL, userID, DBNo);
            }
            return returnArr;
        }

        public string[][] GetErpYLBZ_2096(string userID, string DBNo)
        {
            string[][] returnArr = null;

            // Same three-column shape: name, code, name.
            String strSQL = "select Name,Code,Name from bd_YLBZ";

            returnArr = QueryData(strSQL, DBNo);

            if (returnArr[0][0] == "-1")
            {
                InLog("获取ERP原料标准失败", "错误信息:\r\n" + returnArr[0][1] + "\r\nsql语句：\r\n" + strSQL, userID, DBNo);
            }
            return returnArr;
        }

        public String[] GetStorageName(string StorageCode, string userID, string DBNo)
        {
            String[] arr = new string[2];

            String strSQL = string.Empty;

            // Formatting is done by the database function on the escaped code. A "1" status,
            // meaning no result row, is reported as an unknown location, and that message embeds
            // the code as given because it is not SQL.
            strSQL = "select dbo.FormatStorageCode_Full('" + SqlEscape(StorageCode) + "')";

            String[,] result = _QueryData(strSQL, DBNo);

            if (result[0, 0] == "0")
            {
                arr[0] = "0";
                arr[1] = result[1, 0];
            }
            else if (result[0, 0] == "1")
            {
                arr[0] = "1";
                arr[1] = "库位【" + StorageCode + "】不存在";
            }
            else
            {
                arr[0] = "-1";
                arr[1] = "获取库位名称失败";

                InLog("获取库位名称失败", "错误信息:\r\n" + result[0, 1] + "\r\nsql语句:" + strSQL, userID, DBNo);
            }
            return arr;
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SqlEscape(string value)
        {
            // Doubling each single quote keeps the value inside its quoted SQL literal; for
            // example, A'B becomes A''B. Null becomes an empty string, so a null argument reaches
            // the database as ''. It has no effect on values placed unquoted, such as numeric ids.
            return (value ?? string.Empty).Replace("'", "''");
        }

    }
}
