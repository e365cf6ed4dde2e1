/*
 * Checks and claims pallets for RF receiving, totals cross-dock orders into receipt and stock
 * rows, confirms a merge (组盘) and compares ordered against received quantities. Most methods
 * return a string array with a status code in slot 0 and a message in slot 1, and "0" means
 * success. All database work goes through the single api instance, with DBNo picking the database
 * on each call. CheckPalletcodeStatus ends by calling OccupyPalletCode, and ConfirmReceipt runs
 * CheckReceiptStatus before it locks any rows, so each check always comes before the write it
 * guards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data.Odbc;
using WMSService;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RF.ReceiptStorage
{
    public partial class ReceiptFunction
    {
        /// <summary>
        /// Passed with the exception stack trace to ht.getErrorRowNow when ConfirmCross logs a
        /// failure, so the log can name this file.
        /// </summary>
        private string FileName = "ReceiptFunction.cs";
        private PrivateFunc pf = new PrivateFunc();
        private WMSService.RF.PubFunction pb = new WMSService.RF.PubFunction();
        /// <summary>
        /// Every query, update and log call in this class goes through this instance: _QueryData,
        /// ExecSQL, ExecSQLS, QueryDataList, OpenConnection and InLog.
        /// </summary>
        private WmsImpl api = new WmsImpl();
        private WMSService.HZ.HzTemplet ht = new WMSService.HZ.HzTemplet();
        public ReceiptFunction()
        {
            string systemType = api.g_System;
        }

        #region ///托盘码校验///

        /// <summary>
        /// Returns "0" only after the pallet has been claimed through OccupyPalletCode. "C" means
        /// the pallet is missing or busy elsewhere, and "-1" means a query failed. With IsExec
        /// false, success comes back as OccupyPalletCode's "E" result carrying the update SQL,
        /// which the caller runs itself.
        /// </summary>
        public string[] CheckPalletcodeStatus(string warehouseCode, string palletCode, string receiptType, string mergeCode, string invCode, string produceNum, string expiryDate, string DBNo,bool IsExec=true)
        {
            string[] strResult = new string[2];

            //判断托盘是否已被占用
            string strSql = "select usestatus from BD_PALLETINFO Where palletcode = '" + SqlText(palletCode) + "'";
            string[,] retHandle = api._QueryData(strSql, DBNo);
            // The code reads slot [0,0] of a _QueryData result as "0" for rows found, "1" for no
            // rows and "-1" for an error, with the error text in [0,1]. Data rows start at row 1.
            if (retHandle[0, 0] == "0")
            {
                string strUseStatus = retHandle[1, 0].Trim();
                // A usestatus of "0" means the pallet is free. Any other value sends it to the
                // second check below.
                if (strUseStatus == "0")
                {
                    strResult[0] = "0";
                }
                else
                {
                    // A busy pallet is still accepted if it already holds open (status '0')
                    // receipt lines of this same merge code and receipt type. In that case the
                    // same task is going back to its own pallet.
                    strResult[0] = "0";
                    //检测当前订单是否已使用该托盘
                    strSql = "select palletcode from WH_RECEIPT Where warehousecode = '" + SqlText(warehouseCode) + "' and mergecode = '" + SqlText(mergeCode) + "' and palletcode = '" + SqlText(palletCode) + "' and receipttype = '" + SqlText(receiptType) + "' and status = '0'";
                    string[,] retHandleA = api._QueryData(strSql, DBNo);
                    // The pallet is already on this merge's open receipt, so it passes.
                    // OccupyPalletCode then sets usestatus to '1' again, which changes nothing.
                    if (retHandleA[0, 0] == "0")
                    {
                        strResult[0] = "0";
                    }
                    else if (retHandleA[0, 0] == "1")
                    {
                        // The pallet is in use but not by an open line of this merge, so it is
                        // treated as taken by another task.
                        strResult[0] = "C";
                        strResult[1] = "该托盘已被其他任务占用,请检查";
                    }
                    else if (retHandleA[0, 0] == "-1")
                    {
                        strResult[0] = "-1";
                        strResult[1] = "校检托盘组盘任务出错,请重试";
                    }
                }

            }
            else if (retHandle[0, 0] == "1")
            {
                strResult[0] = "C";
                strResult[1] = "未找到该托盘信息,请检查";
            }
            else if (retHandle[0, 0] == "-1")
            {
                strResult[0] = "-1";
                strResult[1] = "校检托盘信息出错,请重试";
            }
            // Only the success path writes to BD_PALLETINFO. A failed check hands its own code and
            // message back unchanged.
            if (strResult[0] == "0")
                return OccupyPalletCode(warehouseCode, palletCode, DBNo,IsExec);
            else
                return strResult;
        }
        /// <summary>
        /// 校验差异确认托盘码
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="palletCode"></param>
        /// <param name="receiptType"></param>
        /// <param name="mergeCode"></param>
        /// <param name="invCode"></param>
        /// <param name="produceNum"></param>
        /// <param name="expiryDate"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] CheckPalletcodeStatus_Check(string warehouseCode, string palletCode, string receiptType, string mergeCode, string invCode, string produceNum, string expiryDate, string DBNo)
        {
            // Runs the same two checks as CheckPalletcodeStatus but never claims the pallet.
            // Rejections use the code "A" instead of "C", so the caller can tell this
            // difference-confirmation path apart.
            string[] strResult = new string[2];

            //判断托盘是否已被占用
            string strSql = "select usestatus from BD_PALLETINFO Where palletcode = '" + SqlText(palletCode) + "'";
            string[,] retHandle = api._QueryData(strSql, DBNo);
            if (retHandle[0, 0] == "0")
            {
                string strUseStatus = retHandle[1, 0].Trim();
                if (strUseStatus == "0")
                {
                    strResult[0] = "0";
                }
                else
                {
                    strResult[0] = "0";
                    //检测当前订单是否已使用该托盘
                    strSql = "select palletcode from WH_RECEIPT Where warehousecode = '" + SqlText(warehouseCode) + "' and mergecode = '" + SqlText(mergeCode) + "' and palletcode = '" + SqlText(palletCode) + "' and receipttype = '" + SqlText(receiptType) + "' and status = '0'";
                    string[,] retHandleA = api._QueryData(strSql, DBNo);
                    if (retHandleA[0, 0] == "0")
                    {
                        strResult[0] = "0";
                    }
                    else if (retHandleA[0, 0] == "1")
                    {
                        strResult[0] = "A";
                        strResult[1] = "该托盘已被其他任务占用或存在该任务的其他单品,请检查";
                    }
                    else if (retHandleA[0, 0] == "-1")
                    {
                        strResult[0] = "-1";
                        strResult[1] = "校检托盘组盘任务出错,请重试";
                    }
                }

            }
            else if (retHandle[0, 0] == "1")
            {
                strResult[0] = "A";
                strResult[1] = "未找到该托盘信息,请检查";
            }
            else if (retHandle[0, 0] == "-1")
            {
                strResult[0] = "-1";
                strResult[1] = "校检托盘信息出错,请重试";
            }
            return strResult;
        }
        /// <summary>
        /// 标准上架托盘码校验
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="palletCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] CheckPalletcodeStatus_Standard(string warehouseCode, string palletCode,string userID, string DBNo)
        {
            // Stricter than the other checks: any usestatus other than "0" is refused with "1".
            // WH_RECEIPT is not consulted, so a pallet already used by the caller's own open task
            // is refused as well.
            string[] strResult = new string[2];

            //判断托盘是否已被占用
            string strSql = "select usestatus from BD_PALLETINFO Where palletcode = '" + SqlText(palletCode) + "'";
            string[,] retHandle = api._QueryData(strSql, DBNo);
            if (retHandle[0, 0] == "0")
            {
                string strUseStatus = retHandle[1, 0].Trim();
                if (strUseStatus == "0")
                {
                    strResult[0] = "0";
                }
                else
                {
                    strResult[0] = "1";
                    strResult[1] = "该托盘已被占用，更更换其他托盘";
                }

            }
            else if (retHandle[0, 0] == "1")
            {
                strResult[0] = "1";
                strResult[1] = "未找到该托盘信息,请检查";
            }
            else if (retHandle[0, 0] == "-1")
            {
                strResult[0] = "-1";
                strResult[1] = "校检托盘信息出错,请重试";
                // The error is logged under userID, together with the failing SQL, so the failure
                // can be traced to the operator.
                api.InLog("检测托盘是否被占用失败", "错误信息:" + retHandle[0, 1] + "\r\nsql语句:" + strSql, userID,DBNo);
            }
            return strResult;
        }
        /// <summary>
        /// 温室采摘入库标准上架托盘码校验
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="palletCode"></param>
        /// <param name="userID"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] CheckPalletcodeStatus_SYLEVO(string warehouseCode, string palletCode, string userID, string DBNo)
        {
            // Uses five slots. A code of "A" fills slots 1 to 4 with inventorygroup, invcode,
            // containertype and containercnt from the pending receipt row.
            string[] strResult = new string[5];
            string strSql = string.Empty;
            string[,] retHandle;
            //判断该托盘是否已被当前用户扫描但并未上架
            strSql = "select inventorygroup,invcode,containertype,containercnt from wh_receipt where palletCode='" + SqlText(palletCode) + "' and operatorcode='" + SqlText(userID) + "' and warehousecode='" + SqlText(warehouseCode) + "' and status='0' and ordertype='D' and  billtype='A'";
            retHandle = api._QueryData(strSql, DBNo);
            // This user already scanned the pallet for an order of type 'D' and bill 'A' that has
            // not been put away. Only the first matching row is copied into the result.
            if (retHandle[0, 0] == "0")
            {
                //不允许人工指定地址
                strResult[0] = "A";
                strResult[1] = retHandle[1, 0];
                strResult[2] = retHandle[1, 1];
                strResult[3] = retHandle[1, 2];
                strResult[4] = retHandle[1, 3];
            }
            else if (retHandle[0, 0] == "1")//该托盘并未被扫描
            {
                // The pallet must belong to this warehouse as well. The second column holds
                // dbo.GetStrategyValueByCode for strategy '109' in this warehouse.
                strSql = "select usestatus,dbo.GetStrategyValueByCode('109','" + SqlText(warehouseCode) + "') from BD_PALLETINFO Where palletcode = '" + SqlText(palletCode) + "' and warehousecode='" + SqlText(warehouseCode) + "'";
                //判断托盘是否已被占用
                retHandle = api._QueryData(strSql, DBNo);
                if (retHandle[0, 0] == "0")
                {
                    string strUseStatus = retHandle[1, 0].Trim();
                    if (strUseStatus == "0")
                    {
                        strResult[0] = "0";
                        // This copies column 0, the usestatus value, so slot 1 always reads "0" on
                        // this branch. The strategy value in column 1 is not returned.
                        strResult[1] = retHandle[1, 0];
                    }
                    else
                    {
                        strResult[0] = "1";
                        strResult[1] = "该托盘已被占用，更更换其他托盘";
                    }
                }
                else if (retHandle[0, 0] == "1")
                {
                    strResult[0] = "1";
                    strResult[1] = "未找到该托盘信息,请检查";
                }
                else if (retHandle[0, 0] == "-1")
                {
                    strResult[0] = "-1";
                    strResult[1] = "校检托盘信息出错,请重试";
                    api.InLog("检测托盘是否被占用失败", "错误信息:" + retHandle[0, 1] + "\r\nsql语句:" + strSql, userID,DBNo);
                }
            }
            else
            {
                // Reached when the first wh_receipt query returns neither "0" nor "1". The log
                // text names that first query.
                strResult[0] = "-1";
                strResult[1] = "校检托盘信息出错,请重试";
                api.InLog("获取当前用户温室采摘入库的未称重记录失败", "错误信息:" + retHandle[0, 1] + "\r\nsql语句:" + strSql, userID, DBNo);
            }

            return strResult;
        }


        /// <summary>
        /// 占领托盘码
        /// </summary>
        /// <param name="palletCode"></param>
        /// <returns></returns>
        public string[] OccupyPalletCode(string warehouseCode, string palletCode, string DBNo, bool IsExec = true)
        {
            // IsExec true runs the update at once and returns api.ExecSQL's result. False runs
            // nothing and returns "E" with the SQL, so the caller can add it to its own batch.
            string[] strResult = null;
            string strSql = "update BD_PALLETINFO set usestatus = '1' where  palletcode = '" + SqlText(palletCode) + "' and warehousecode='" + SqlText(warehouseCode) + "'";
            if (IsExec)
            {
                strResult = api.ExecSQL(strSql, DBNo);
                if (strResult[0] != "0")
                {
                    // Logged with an empty user code, because no operator is passed into this
                    // method.
                    api.InLog("占用托盘失败", "错误信息:" + strResult[1] + "\r\nsql语句:" + strSql, "", DBNo);
                }
            }
            else
            {
                strResult = new string[2];
                strResult[0] = "E";
                // The caller must run this statement itself. Until it does, the pallet stays
                // unclaimed.
                strResult[1] = strSql;
            }
            return strResult;
        }
        #endregion


        #region ///汇总///

        /// <summary>
        /// 汇总
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="mergeCode">组盘码</param>
        /// <param name="operatorCode"></param>
        /// <returns></returns>
        public string[] ConfirmCross(string warehouseCode, string mergeCode, string ordertype, string operatorCode, string storagecode, string areacode, string DBNo)
        {
            // This stays null on success, when no order lines are found and when OpenConnection
            // returns null. Only the failure paths build a two-slot array with code "1".
            string[] strResult = null;

            //查询单品及数量
            string strSql = "select distinct invcode ,sum(ordernum) AS ordernum from po_order_b where ordercode in(select ordercode from wh_mergebill where mergecode = '" + SqlText(mergeCode) + "' and warehousecode = '" + SqlText(warehouseCode) + "') group by invcode";
            // All the writes below share this one connection and OdbcConnEx, so they can run
            // inside a single transaction.
            using (OdbcConnection OdbcConn = api.OpenConnection(DBNo))
            {
                if (OdbcConn != null)
                {
                    OdbcConn.Open();
                    using (OdbcConnEx OdbcConnEx = new OdbcConnEx(OdbcConn))
                    {
                        try
                        {
                            // A null list is treated as a query failure. The connection is closed
                            // before returning "1".
                            List<Hashtable> Dlist = OdbcConnEx.QueryData(strSql);
                            if (Dlist == null)
                            {
                                OdbcConn.Close();
                                strResult = new string[2];
                                strResult[0] = "1";
                                strResult[1] = "汇总出错,请查看日志文件";
                                return strResult;
                            }

                            // With no order lines, nothing is written and no transaction is
                            // started. The method then returns null, the same as on success.
                            if (Dlist.Count == 0)
                            {
                            }
                            else
                            {
                                // The transaction starts only once there are items to post. Each
                                // insert, stock change and the order-status update below is
                                // committed or rolled back together.
                                OdbcConnEx.BeginTraction();

                                foreach (Hashtable _hashtable in Dlist)
                                {
                                    string _invcode = pf.IfNull(_hashtable["invcode"]);
                                    string _ordernum = pf.IfNull(_hashtable["ordernum"]);

                                    //写入实物组盘明细
                                    OdbcConnEx.commandText = "insert into wh_receipt (warehousecode,mergecode,invcode,num,expirydate,producedate,inbatch,dodate,dotime,operatorcode,status,ordertype,producenum,ownercode,warestatus,erp_warehouseid,erp_corp,receipttype,ordernum,iscross) " +
                                                               "select warehousecode,'" + SqlText(mergeCode) + "',invcode,sum(ordernum),'','',convert(varchar(10),getdate(),120),CONVERT(varchar(10),GETDATE(),120),CONVERT(varchar(10),GETDATE(),8),'" + SqlText(operatorCode) + "','1','" + SqlText(ordertype) + "','',ownercode,'2','04',ownercode,'1',SUM(ordernum),'Y' from po_order_h a,po_order_b b where a.ordercode = b.ordercode and a.ordercode in(select ordercode from wh_mergebill where mergecode = '" + SqlText(mergeCode) + "' and warehousecode = '" + SqlText(warehouseCode) + "') and warehousecode = '" + SqlText(warehouseCode) + "' and invcode ='" + SqlText(_invcode) + "' group by warehousecode,invcode,ownercode";
                                    // Runs the insert built above. It adds one receipt row per
                                    // item, summing ordernum over all orders in the merge. The row
                                    // has status '1', iscross 'Y' and ERP warehouse '04', so the
                                    // status '0' checks elsewhere do not see it. For example,
                                    // orders with 10 and 5 of one item give a single row with num
                                    // 15.
                                    OdbcConnEx.ExecuteScalar();

                                    //维护库存信息
                                    strSql = "select id from wh_stock where warehousecode  = '" + SqlText(warehouseCode) + "' and invcode= '" + SqlText(_invcode) + "' and storagecode in(select storagecode from bd_storageinfo where warehousecode ='" + SqlText(warehouseCode) + "' and areacode in(select areacode from bd_erpstoretoarea where warehousecode ='" + SqlText(warehouseCode) + "' and erp_warehouseid ='04'))";
                                    // Looks for an existing stock row for this item in any storage
                                    // whose area maps to ERP warehouse '04'. The query is given
                                    // the OdbcConnEx rather than DBNo.
                                    string[,] retHandle = api._QueryData(strSql, OdbcConnEx);
                                    if (retHandle[0, 0] == "0")
                                    {
                                        // Only the first matching stock id is raised by the item's
                                        // total. With the example above, num goes up by 15.
                                        OdbcConnEx.commandText = "update wh_stock set num = num+ " + _ordernum + " where id =" + retHandle[1, 0];
                                    }
                                    else if (retHandle[0, 0] == "1")
                                    {

                                        // When no stock row exists, a new row is created at the
                                        // given storagecode and areacode with storage type '05',
                                        // today as inbatch, and no pallet or dates.
                                        OdbcConnEx.commandText = "insert into WH_STOCK(ownercode,warehousecode,storagecode,palletcode,storagetype,inbatch,invcode,num,tasknum,package,qualitydaynum,producedate,expirydate,producenum,freezestatus,areacode) " +
                                                  "select ownercode,warehousecode,'" + SqlText(storagecode) + "','','05',convert(varchar(10),getdate(),120),invcode,SUM(ordernum),0,0,0,'','','','0','" + SqlText(areacode) + "' from po_order_h a,po_order_b b where a.ordercode = b.ordercode and a.ordercode in(select ordercode from wh_mergebill where mergecode = '" + SqlText(mergeCode) + "' and warehousecode = '" + SqlText(warehouseCode) + "') and warehousecode = '" + SqlText(warehouseCode) + "' and invcode ='" + SqlText(_invcode) + "' group by warehousecode,invcode,ownercode";
                                    }
                                    else
                                    {
                                        // A failed stock lookup undoes every insert already made
                                        // for earlier items before returning "1" with the error
                                        // text.
                                        OdbcConnEx.Rollback();
                                        OdbcConn.Close();
                                        strResult = new string[2];
                                        strResult[0] = "1";
                                        strResult[1] = "提交失败" + retHandle[0, 1];
                                        return strResult;
                                    }
                                    // Runs whichever stock statement the branch above placed in
                                    // commandText, the update or the insert.
                                    OdbcConnEx.ExecuteScalar();
                                }

                                //更新订单表单状态
                                OdbcConnEx.commandText = "update po_order_h set orderstatus = '2',receiptcount = isnull(receiptcount,0) + 1 where ordercode in(select ordercode from wh_mergebill where mergecode = '" + SqlText(mergeCode) + "' and warehousecode = '" + SqlText(warehouseCode) + "') and warehousecode = '" + SqlText(warehouseCode) + "' ";
                                // Marks every order in the merge as status '2' and adds one to
                                // receiptcount, treating a null count as 0. This runs once, after
                                // all items are posted.
                                OdbcConnEx.ExecuteScalar();



                                // Nothing from the loop is kept unless this commit is reached.
                                OdbcConnEx.Commit();
                            }

                        }
                        catch (Exception ex)
                        {
                            // Any exception while posting ends here. The connection is closed,
                            // code "1" is returned, and the log records the message together with
                            // the row taken from the stack trace.
                            OdbcConn.Close();
                            strResult = new string[2];
                            strResult[0] = "1";
                            strResult[1] = "汇总失败";
                            ht.InLog("汇总失败,抛出异常", ht.getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, operatorCode, DBNo);
                        }
                    }
                }
            }
            return strResult;
        }
        #endregion


        #region ///组盘确认///

        /// <summary>
        /// 组盘确认 -- 验证组盘明细状态
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="mergeCode"></param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] CheckReceiptStatus(string warehouseCode, string mergeCode, string operatorCode, string DBNo)
        {
            // Passes ("0") only when this operator has open (status '0') receipt lines for the
            // merge and every order linked through WH_MERGEBILL still has orderstatus '1'. All
            // failures return code "1".
            string[] strResult = new string[2];

            //校检组盘明细状态
            string strSql = "select mergecode from WH_RECEIPT Where warehousecode = '" + SqlText(warehouseCode) + "' and mergecode = '" + SqlText(mergeCode) + "' and operatorcode = '" + SqlText(operatorCode) + "' and status = '0'";
            string[,] retHandle = api._QueryData(strSql, DBNo);
            // No open lines for this operator means there is nothing to confirm.
            if (retHandle[0, 0] == "1")
            {
                strResult[0] = "1";
                strResult[1] = "未找到未确认的组盘明细,请先确认";
                return strResult;
            }
            else if (retHandle[0, 0] == "-1")
            {
                strResult[0] = "1";
                strResult[1] = "校检组盘信息失败,请重试";
                return strResult;
            }
            else
            {
                //检测订单状态
                strSql = "select distinct ordercode from PO_ORDER_H a Where warehousecode = '" + SqlText(warehouseCode) + "' and ordercode in (select ordercode from WH_MERGEBILL where warehousecode = a.warehousecode and mergecode = '" + SqlText(mergeCode) + "') and orderstatus not in ('1')";
                string[,] retHandleA = api._QueryData(strSql, DBNo);
                // Finding any linked order with a status other than '1' means part of the merge
                // was already confirmed, so the whole confirmation is refused.
                if (retHandleA[0, 0] == "0")
                {
                    strResult[0] = "1";
                    strResult[1] = "存在已被确认的订单,请检查";
                    return strResult;
                }
                else if (retHandleA[0, 0] == "-1")
                {
                    strResult[0] = "1";
                    strResult[1] = "校检订单信息失败,请重试";
                    return strResult;
                }
                else
                {
                    strResult[0] = "0";
                    return strResult;
                }
            }
        }


        /// <summary>
        /// 组盘确认
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="mergeCode"></param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] ConfirmReceipt(string warehouseCode, string mergeCode, string operatorCode, string DBNo)
        {
            string[] strResult = new string[2];

            //先校验当前操作人在WMS上是否已当日开工
            string[] retStatus = api.CheckStockEveryDay(warehouseCode, operatorCode, DBNo);
            // The daily start-of-work check comes first. Its result is passed back as it is,
            // whatever its code.
            if (retStatus[0] != "0")
            {
                return retStatus;
            }

            //校检组盘信息
            strResult = CheckReceiptStatus(warehouseCode, mergeCode, operatorCode, DBNo);
            // Any code other than "0" stops the method before any update is built.
            if (strResult[0] != "0")
            {
                return strResult;
            }
            else
            {
                // Both statements are handed to api.ExecSQLS in this order as one call.
                List<string> arrSql = new List<string>();

                //更新组盘明细状态为锁定
                string strSql = "update WH_RECEIPT set status = '1' Where warehousecode = '" + SqlText(warehouseCode) + "' and mergecode = '" + SqlText(mergeCode) + "' and operatorcode = '" + SqlText(operatorCode) + "' and status = '0' and isnull(IsCross,'N')='N'";
                arrSql.Add(strSql);
                // In T-SQL this IF without BEGIN/END governs only the wh_inbox update. The
                // wh_receipt_UniqueCode update after the semicolon runs in every case. The inbox
                // update has to come first because it selects unique-code rows still at status
                // '0', which the second update changes to '1'. Lines with IsCross other than 'N',
                // such as those written by ConfirmCross, are left untouched.
                strSql = "if exists (select top 1 id from  wh_receipt_UniqueCode where warehousecode = '" + SqlText(warehouseCode) + "' " +
                          "and mergecode = '" + SqlText(mergeCode) + "' and scanman = '" + SqlText(operatorCode) + "' and status = '0'  and isnull(IsCross,'N')='N') " +
                          "update wh_inbox set status='2' where INVSN in  (select distinct InvSN from  wh_receipt_UniqueCode where warehousecode = '" + SqlText(warehouseCode) + "' and mergecode = '" + SqlText(mergeCode) + "' and scanman = '" + SqlText(operatorCode) + "' and status = '0' and isnull(IsCross,'N')='N');" +
                          "update wh_receipt_UniqueCode set status = '1' where warehousecode = '" + SqlText(warehouseCode) + "' and mergecode = '" + SqlText(mergeCode) + "' and scanman = '" + SqlText(operatorCode) + "' and status = '0'  and isnull(IsCross,'N')='N'";
                arrSql.Add(strSql);

                // The result from ExecSQLS is the method's result.
                strResult = api.ExecSQLS(arrSql.ToArray(), DBNo);

                return strResult;
            }
        }
        #endregion


        #region ///订单表单安全确认接口///

        /// <summary>
        /// 订单表单汇总 -- 验证组盘明细状态
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="mergeCode"></param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] CheckOrderStatus(string warehouseCode, string mergeCode, string operatorCode, string DBNo)
        {
            // Same order-status rule as CheckReceiptStatus, but the open-receipt check counts
            // lines from any operator. The error messages also append the database error text from
            // slot [0,1].
            string[] strResult = new string[2];

            //1、判断当前订单是否录入组盘记录
            string strSql = "select id from wh_receipt where warehousecode ='" + SqlText(warehouseCode) + "' and mergecode ='" + SqlText(mergeCode) + "' and status='0'";
            string[,] retHandle = api._QueryData(strSql, DBNo);
            // Needs at least one open receipt line for the merge before any order can be
            // confirmed.
            if (retHandle[0, 0] == "1")
            {
                strResult[0] = "1";
                strResult[1] = "未找到待确认的组盘信息,无法确认订单";
                return strResult;
            }
            else if (retHandle[0, 0] == "-1")
            {
                strResult[0] = "1";
                strResult[1] = "校验已组盘信息出错,请重试" + retHandle[0, 1];
                return strResult;
            }

            //2、判断订单状态
            strSql = "select distinct ordercode from PO_ORDER_H a Where warehousecode = '" + SqlText(warehouseCode) + "' and ordercode in (select ordercode from WH_MERGEBILL where warehousecode = a.warehousecode and mergecode = '" + SqlText(mergeCode) + "') and orderstatus not in ('1')";
            string[,] retHandleA = api._QueryData(strSql, DBNo);
            if (retHandleA[0, 0] == "0")
            {
                strResult[0] = "1";
                strResult[1] = "存在已被确认的订单,请检查";
                return strResult;
            }
            else if (retHandleA[0, 0] == "-1")
            {
                strResult[0] = "1";
                strResult[1] = "校检订单信息失败,请重试" + retHandleA[0, 1];
                return strResult;
            }
            else
            {
                strResult[0] = "0";
                return strResult;
            }
        }

        /// <summary>
        /// 获取当前订单明细，剩余数量与录入数量对比
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="mergeCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public List<Dictionary<string, object>>  GetOrderReceiptInfo(string warehouseCode, string mergeCode, string DBNo)
        {
            //注意判断订单明细是否已关闭或差异确认
            string strSql = " select '"+ SqlText(mergeCode) + "' mergecode,invcode,(select invname from BD_INVENTORYINFO where invcode = b.invcode) invname,sum(isnull(ordernum,0)-isnull(storenum,0)) leftnum, (select isnull(sum(num),0) from WH_RECEIPT where mergecode = '"+ SqlText(mergeCode) + "' and invcode = b.invcode) receiptnum,0 diffnum, '' def from PO_ORDER_H a,PO_ORDER_B b where a.ordercode = b.ordercode and a.ordercode in (select ordercode from WH_MERGEBILL where mergecode= '"+ SqlText(mergeCode) + "') and isnull(def,'') = ''  group by invcode having sum(isnull(ordernum,0)-isnull(storenum,0))>(select isnull(sum(num),0) from WH_RECEIPT where mergecode ='" + SqlText(mergeCode) + "' and invcode = b.invcode)";
            // For each item in the merge's orders whose def is null or empty, leftnum is ordernum
            // minus storenum, and receiptnum is the sum of WH_RECEIPT num for the merge in any
            // status. HAVING keeps only items where leftnum exceeds receiptnum, so only shortfalls
            // are listed. diffnum starts at 0 and is filled in here.
            List<Dictionary<string, object>> list = api.QueryDataList(strSql, DBNo);
            // The loop starts at index 1, so entry 0 is never changed. A list with zero or one
            // entry is returned as it is.
            if (list.Count != 1)
            {
                for (int i = 1; i < list.Count; i++)
                {
                    Dictionary<string, object> jo = list[i];
                    decimal leftnum = decimal.Parse(pf.GetDictionaryValue(jo, "leftnum", 0).ToString());
                    decimal receiptnum = decimal.Parse(pf.GetDictionaryValue(jo, "receiptnum", 0).ToString());
                    // For example, leftnum 100 and receiptnum 60 give diffnum 40. It is always
                    // positive because of the HAVING clause.
                    jo["diffnum"] = leftnum - receiptnum;
                }
            }
            return list;
        }
        /// <summary>
        /// 获取当前订单，剩余数量与录入数量对比
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="mergeCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public String[,] GetOrderDifferenceInfo(string warehouseCode, string mergeCode, string DBNo)
        {
            //注意判断订单明细是否已关闭或差异确认
            string strSql = " select '" + SqlText(mergeCode) + "' mergecode,invcode,(select invname from BD_INVENTORYINFO where invcode = b.invcode) invname,cast(sum(isnull(ordernum,0)-isnull(storenum,0)) as float) leftnum, (select cast(isnull(sum(num),0) as float) from WH_RECEIPT where mergecode = '" + SqlText(mergeCode) + "' and invcode = b.invcode) receiptnum,0 diffnum, '' def,invcode from PO_ORDER_H a,PO_ORDER_B b where a.ordercode = b.ordercode and a.ordercode in (select ordercode from WH_MERGEBILL where mergecode= '" + SqlText(mergeCode) + "') and isnull(def,'') = ''  group by invcode having sum(isnull(ordernum,0)-isnull(storenum,0))>(select isnull(sum(num),0) from WH_RECEIPT where mergecode ='" + SqlText(mergeCode) + "' and invcode = b.invcode)";

            // Same shortfall query as GetOrderReceiptInfo, with the quantities cast to float. The
            // columns are 0 mergecode, 1 invcode, 2 invname, 3 leftnum, 4 receiptnum, 5 diffnum, 6
            // def and 7 invcode again.
            string[,] retHandle = api._QueryData(strSql, DBNo);
            if (retHandle[0, 0] == "0")
            {
                // Row 0 holds the status, so data rows start at 1. When the status is not "0", the
                // result is returned without change.
                for (int i = 1; i < retHandle.GetLength(0); i++)
                {
                    decimal leftnum = decimal.Parse(retHandle[i, 3]);
                    decimal receiptnum = decimal.Parse(retHandle[i, 4]);
                    // Overwrites the placeholder 0 with the shortfall as text. For example, "12.5"
                    // and "2" give "10.5".
                    retHandle[i, 5] = Convert.ToString(leftnum - receiptnum);
                }
            }

            return retHandle;
        }

        #endregion
    }
}
