/*
 * Builds stock-count (盘点) tasks for a warehouse. Each public entry trims its filters into the
 * instance fields. It then calls CheckTask_CheckStorageCode to collect candidate stock IDs or
 * location codes, minus those blocked by open work. After that it either just counts them
 * (CheckStorageCodeNum_Open) or writes tasks (DoHZ, DoHZ_Open). The writers read the sm_hzlock row
 * for lockcode '05', stop when its status is "Y", take the lock through SetLock and reserve an
 * order number with GetOrdercode. They then insert one wh_stock_checktask row per location inside
 * one ODBC transaction, splitting locations into numbered groups. Results travel back as string
 * arrays whose slot 0 is a status code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;

namespace WMSService.HZ.盘点
{
    /// <summary>
    /// Inputs are shared through instance fields. Every public entry overwrites the p_* fields,
    /// _DBNo and the inherited lockNum before doing any work, so a second call on the same instance
    /// replaces the first call's values.
    /// </summary>
    public class create_checktask : HzTemplet
    {
        /// <summary>
        /// Passed to getErrorRowNow, together with the exception's stack trace, when the catch
        /// blocks log a failure.
        /// </summary>
        private string FileName = "create_checktask.cs";
        private string _sqlConditon = string.Empty;
        /// <summary>
        /// Filled with the trimmed value by DoHZ, DoHZ_Open and CheckStorageCodeNum_Open.
        /// CheckTask_CheckStorageCode reads this field, not its warehousecode parameter, when it
        /// loads the strategy, so one of those entries has to run before it.
        /// </summary>
        private string p_warehousecode = string.Empty; //仓库代码
        private string p_ownercode = string.Empty; //货主
        private string p_areacode = string.Empty; //库区
        private string p_invcode = string.Empty; //品名
        /// <summary>
        /// CheckTask_CheckStorageCode takes its category filter values from this field; its own
        /// categorycode parameter only decides whether the filter is added.
        /// </summary>
        private string p_categorycode = string.Empty; //品类
        private string p_storagecode = string.Empty; //库位
        private string p_billtype = string.Empty; //单据类型
        private string p_createcode = string.Empty; //制单人
        /// <summary>
        /// Kept for the call, but the grouping loops compare against the method parameter, which is
        /// replaced by 20 when it is 0.
        /// </summary>
        private int p_countnum = 0; //数量
        private string p_stockchange = string.Empty; //是否针对有异动

        /// <summary>
        /// Creates location-based count tasks. The eligible list from CheckTask_CheckStorageCode is
        /// narrowed to locations whose stock has no tasknum. Each remaining location then gets a
        /// task row and is frozen in bd_storageinfo and wh_stock. Slot 0 is "0" on success. It is
        /// "1" when there is nothing to count or no lock row, "2" when the lock is already held,
        /// and "-1" for a failure logged through InLog.
        /// </summary>
        public string[] DoHZ(string p_warehousecode, string p_ownercode, string p_erp_warehouseid, string p_areacode, string p_invcode, string p_categorycode, string p_storagecode, string p_billtype, int p_countnum, string p_createcode, string p_stockchange, string p_stocktype, string DBNo, string Language, string userID)
        {
            // Slot 0 holds the status code, slot 1 a message or result text, and slot 2 further
            // result text.
            string[] returnSTR = new string[3];
            // Same code as the lockcode literal queried from sm_hzlock below; it is set before
            // SetLock is called.
            lockNum = "05"; 
            DateTime starttime = DateTime.Now;
            _WMSService.addLog("开始时间:"+starttime);
            this.p_warehousecode = p_warehousecode.Trim();
            this.p_ownercode = p_ownercode.Trim();
            this.p_areacode = p_areacode.Trim();
            this.p_invcode = p_invcode.Trim();
            this.p_categorycode = p_categorycode.Trim();
            this.p_storagecode = p_storagecode.Trim();
            this.p_billtype = p_billtype.Trim();
            this.p_countnum = p_countnum;
            this.p_createcode = p_createcode.Trim();
            this.p_stockchange = p_stockchange.Trim();
            _DBNo = DBNo;

            string sqlStr = string.Empty;
            string OrderCode = string.Empty, InvCode = string.Empty;
            string storageCodeSQLIN = string.Empty;
            // p_stocktype becomes the CheckType of the eligibility check. That mode decides
            // whether slot 3 of the reply lists stock IDs ("1") or location codes (any other
            // value).
            string[] returnCheck = CheckTask_CheckStorageCode(p_warehousecode, p_ownercode, p_erp_warehouseid, p_areacode, p_invcode, p_categorycode, p_storagecode, p_stockchange, p_stocktype, userID, DBNo, Language);
            // "B" means some candidates were removed; it proceeds like "0" with the rest. Replies
            // "1", "A" and "-1" go back to the caller unchanged.
            if (returnCheck[0] == "0" || returnCheck[0] == "B")
            {
                InvCode = returnCheck[2];
                // Joined key list that is spliced between quotes into an IN clause below. The log
                // line further down turns its "','" separators back into plain commas.
                storageCodeSQLIN = returnCheck[3];
                OrderCode = returnCheck[1];
            }
            else
            {
                return returnCheck;
            }

            string stockHZLockStatus = "N";
            try
            {
                //一、生成盘点任务
                //3.1、获取库位汇总锁的状态，如果停用则终止  
                sqlStr = "select status from sm_hzlock where lockcode ='05' ";
                // _QueryData replies with a two-dimensional string array whose cell [0,0] is the
                // status. This code treats "0" as rows found, with data starting at row 1. It
                // treats "1" as no row, and "-1" as an error whose text is in [0,1].
                string[,] stockhzLockStatus = _WMSService._QueryData(sqlStr, DBNo);
                // No sm_hzlock row for lockcode '05' stops the run before anything is locked or
                // written.
                if (stockhzLockStatus[0, 0] == "1")
                {
                    returnSTR[0] = "1";
                    returnSTR[1] = GetPointInfo("Sys_CheckTask_NoLock", Language, DBNo);
                    return returnSTR;
                }
                else if (stockhzLockStatus[0, 0] == "-1")
                {
                    returnSTR[0] = "-1";
                    returnSTR[1] = "汇总失败";
                    InLog("获取盘点任务汇总锁状态失败", "错误信息:" + stockhzLockStatus[0, 1] + "\r\nsql语句:" + sqlStr, userID, DBNo);
                    return returnSTR;
                }
                // Status column of the first data row. Any value other than "Y" lets this run take
                // the lock.
                stockHZLockStatus = stockhzLockStatus[1, 0]; //库位汇总锁的状态

                // "Y" means another summary already holds the lock. Returning "2" here leaves that
                // lock untouched.
                if (stockHZLockStatus == "Y")
                {
                    returnSTR[0] = "2";
                    returnSTR[1] = GetPointInfo("Sys_IsRunning", Language, DBNo);
                    return returnSTR; //汇总正在运行中
                }

                // From here on, every exit path calls SetLock(..., false). A non-"0" SetLock reply
                // is returned to the caller as it is.
                string[] lockstatus = SetLock(p_warehousecode, true, DBNo); //设置汇总锁
                if (lockstatus[0] != "0")
                {
                    return lockstatus;
                }

                string submit_date = string.Empty;//服务器日期
                // CONVERT style 120 yields the server date as yyyy-mm-dd. It is stored as
                // orderdate on each task row, while ordertime comes from style 24 inside the
                // insert.
                sqlStr = "select  CONVERT(varchar(10), GETDATE(), 120)";
                string[,] arrday = _WMSService._QueryData(sqlStr, DBNo);
                if (arrday[0, 0] == "0")
                {
                    submit_date = arrday[1, 0];
                }
                else if (arrday[0, 0] == "-1")
                {
                    SetLock(p_warehousecode, false, DBNo);
                    returnSTR[0] = "-1";
                    returnSTR[1] = "汇总失败";
                    InLog("汇总失败，获取服务器当前日期失败", "错误信息:" + arrday[0, 1] + "\r\nsql语句:" + sqlStr, userID, DBNo);
                    return returnSTR;
                }

                //获取盘点单号
                string ordercode = string.Empty;
                // GetOrdercode writes its reservation row through _WMSService.ExecSQL, not through
                // the transaction opened below, so the Rollback calls there do not include it.
                string[] returnordercode = GetOrdercode(p_warehousecode, DBNo);
                if (returnordercode[0] == "0")
                {
                    ordercode = returnordercode[1];
                }
                else
                {
                    SetLock(p_warehousecode, false, DBNo);
                    returnSTR[0] = "-1";
                    returnSTR[1] = "汇总失败";
                    InLog("获取盘点任务最大单号失败", "错误信息:" + returnordercode[1] + "\r\nsql语句:" + sqlStr, userID, DBNo);
                    return returnSTR;
                }

                string groupcode = string.Empty;//盘点任务组号
                // The group size limit is the number of locations per group; 0 falls back to 20. A
                // negative value is kept, and then every location starts a new group, because n >=
                // a negative limit is always true.
                if (p_countnum == 0)
                {
                    p_countnum = 20;
                }
                // Start values compared with each row's area and tool code. Unless a row's codes
                // equal these literals, the first location opens a new group.
                string pickregion = "areacode";//分区
                string pickroute = "r";
                string furrow = "f";
                string megaboit = "gj";
                // Number of locations placed in the current group so far.
                int n = 0;
                //事务开始
                using (OdbcConnection conn = _WMSService.OpenConnection(_DBNo))
                {
                    if (conn != null)
                    {
                        conn.Open();
                        using (OdbcConnEx connexnction = new OdbcConnEx(conn))
                        {
                            try
                            {
                                // All task inserts, freezes and the operation log below share this
                                // transaction, so an exception inside the loop leaves none of them
                                // behind.
                                connexnction.BeginTraction();

                                //排除已存在任务的库位
                                sqlStr = "select distinct a.storagecode,a.areacode,substring(a.storagecode,5,3)as row,substring(a.storagecode,11,2) as floor,substring(a.storagecode,8,3) as col,(select toolcode from bd_storageinfo  where storagecode=a.storagecode) as toolcode from  bd_storageinfo a left join wh_stock b on a.storagecode=b.storagecode  where  isnull(b.tasknum,0)=0 and a.storagecode in ('" + storageCodeSQLIN + "')";
                                // Keeps the candidates whose stock has no tasknum; a location with
                                // no wh_stock row passes through the left join. Row, column and
                                // floor are cut from characters 5-7, 8-10 and 11-12 of the
                                // location code. There is no ORDER BY, so groups follow whatever
                                // order the database returns.
                                List<System.Collections.Hashtable> arrStorageInfo = connexnction.QueryData(sqlStr);
                                // A null list is treated as a failed query. An empty list, handled
                                // next, is a normal outcome and answers "1".
                                if (arrStorageInfo == null)
                                {
                                    connexnction.Rollback();
                                    conn.Close();
                                    SetLock(p_warehousecode, false, DBNo);
                                    returnSTR[0] = "-1";
                                    returnSTR[1] = "汇总失败";
                                    InLog("create_checktask.DoHZ获取可盘点库位明细失败", "sql语句:" + sqlStr, userID, DBNo);
                                    return returnSTR;
                                }
                                else if (arrStorageInfo.Count == 0)
                                {
                                    SetLock(p_warehousecode, false, DBNo);
                                    conn.Close();
                                    returnSTR[0] = "1";
                                    returnSTR[1] = "未查询到可盘点的库位";
                                    InLog("汇总盘点任务,没有可盘点的库位", "待盘库位：" + storageCodeSQLIN.Replace("','", ",") + "\r\nsql语句:" + sqlStr, userID, DBNo);
                                    return returnSTR;
                                }

                                // Each location gets one task row and two freeze updates. Group
                                // decisions use only the running count, the area and the tool
                                // code.
                                foreach (Hashtable arrdata in arrStorageInfo)
                                {
                                    string myStorageCode = _pf.IfNull(arrdata["storagecode"]); //库位
                                    string myArea = _pf.IfNull(arrdata["areacode"]); //库区
                                    string myRow = _pf.IfNull(arrdata["row"]); //排
                                    string myFloor = _pf.IfNull(arrdata["floor"]); //层
                                    string myToolCode = _pf.IfNull(arrdata["toolcode"]); //货架号

                                    // A new group starts when the current one is full or when the
                                    // area or tool code changes. Example with the limit 20: 45
                                    // locations in one area on one tool give groups of 20, 20 and
                                    // 5, numbered N+1, N+2 and N+3 after the stored maximum N.
                                    if (n >= p_countnum || pickregion != myArea || megaboit != myToolCode)
                                    {
                                        //判断任务号
                                        n = 0;
                                        pickregion = myArea;
                                        megaboit = myToolCode;
                                        string taskSID = string.Empty;
                                        // The maximum is read inside the open transaction, so it
                                        // already includes the groups inserted earlier in this
                                        // loop. That is what makes successive groups count upward.
                                        sqlStr = "select top 1 aa.groupcode from wh_stock_checktask aa order by groupcode desc";
                                        List<System.Collections.Hashtable> arrTaskSID = connexnction.QueryData(sqlStr);
                                        if (arrTaskSID == null)
                                        {
                                            connexnction.Rollback();
                                            conn.Close();
                                            SetLock(p_warehousecode, false, DBNo);
                                            returnSTR[0] = "-1";
                                            returnSTR[1] = "create_checktask.DoHZ,汇总失败,获取盘点最大组号出错\r\nsql语句" + sqlStr;
                                            InLog("create_checktask.DoHZ,汇总失败", "获取盘点最大组号出错\r\nsql语句" + sqlStr, userID, DBNo);
                                            return returnSTR;
                                        }
                                        else if (arrTaskSID.Count > 0)
                                        {
                                            // The stored groupcode has to parse as an integer. A
                                            // non-numeric value throws, and the catch below rolls
                                            // the whole batch back.
                                            taskSID = _pf.IfNull(arrTaskSID[0]["groupcode"]);
                                            int taskSIDi = Convert.ToInt32(taskSID);
                                            // Adding 100000001 and dropping the leading digit
                                            // gives the next eight-digit code. For example,
                                            // 00000042 parses to 42, then becomes 100000043, then
                                            // 00000043. A stored 99999999 gives 200000000 and
                                            // therefore 00000000.
                                            taskSIDi += 100000001;
                                            groupcode = Convert.ToString(taskSIDi).Substring(1, 8);
                                        }
                                        else
                                        {
                                            // No task row exists yet, so numbering starts at
                                            // 00000001.
                                            groupcode = "00000001";
                                        }
                                    }
                                    n++;

                                    DateTime saveTimeStart = DateTime.Now;

                                    // The task row is written with status '0', billtype '0' and
                                    // CheckType '0'. These CheckType '0' rows are the ones the
                                    // stock-mode check in CheckTask_CheckStorageCode looks for as
                                    // unfinished location counts.
                                    sqlStr = "insert into wh_stock_checktask (warehousecode,ownercode,orderdate,ordertime,groupcode,toolcode,areacode,storagecode,status,billtype,ordercode,makercode,invcode,erp_warehouseid,CheckType)   values('" + p_warehousecode.Replace("'", "''") + "','" + p_ownercode.Replace("'", "''") + "','" + submit_date + "',CONVERT(varchar(10),GETDATE(),24),'" + groupcode + "','" + megaboit + "','" + myArea + "','" + myStorageCode + "','0','0','" + ordercode.Replace("'", "''") + "','" + p_createcode.Replace("'", "''") + "','','" + (p_erp_warehouseid ?? "").Replace("'", "''") + "','0')";
                                    connexnction.commandText = sqlStr;
                                    connexnction.ExecuteNonQuery();

                                    // Marks the location row frozen, with freezetype '1'.
                                    sqlStr = "update bd_storageinfo set freezestatus='1',freezetype='1' where storagecode='" + myStorageCode + "' ";
                                    connexnction.commandText = sqlStr;
                                    connexnction.ExecuteNonQuery();

                                    sqlStr = "update wh_stock set freezestatus='1' where storagecode='" + myStorageCode + "'";
                                    // Freezes every stock row at the location. When an ERP
                                    // warehouse id was given, only rows with that id are frozen.
                                    if (p_erp_warehouseid != string.Empty)
                                    {
                                        sqlStr = sqlStr + " and erp_warehouseid='" + (p_erp_warehouseid ?? "").Replace("'", "''") + "'";
                                    }
                                    connexnction.commandText = sqlStr;
                                    connexnction.ExecuteNonQuery();

                                    DateTime saveTimeEnd = DateTime.Now; 
                                    TimeSpan stc = saveTimeEnd.Subtract(saveTimeStart);
                                    // Per-location elapsed milliseconds go to the service log; the
                                    // total for the call is logged at the end.
                                    _WMSService.addLog("插入耗时:"+stc.TotalMilliseconds);

                                }

                                // Operation-log statement for the order, built by
                                // GetOrderOpationSQL. It runs in the same transaction, so it
                                // commits together with the tasks.
                                sqlStr = GetOrderOpationSQL(ordercode, "任务盘点", "生成盘点任务", userID, p_warehousecode);
                                connexnction.commandText = sqlStr;
                                connexnction.ExecuteNonQuery();

                                connexnction.Commit();
                            }
                            catch (Exception ex)
                            {
                                // Any exception inside the transaction, including a bad groupcode
                                // conversion, undoes every insert and freeze and releases the lock
                                // before returning "-1".
                                connexnction.Rollback();
                                SetLock(p_warehousecode, false, DBNo);
                                conn.Close();
                                returnSTR[0] = "-1";
                                returnSTR[1] = "汇总失败";
                                InLog("汇总失败", getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message + " \r\n sql语句:" + sqlStr, userID, DBNo);
                                return returnSTR;
                            }
                        }
                    }
                }

                // Reached after Commit. If the release fails, its reply is returned in place of
                // success even though the task rows are already saved.
                string[] lockstatus0 = SetLock(p_warehousecode, false, DBNo); ; //解除汇总锁
                if (lockstatus0[0] != "0")
                {
                    return lockstatus0;
                }

                returnSTR[0] = "0";
                // Slots 1 and 2 carry the eligibility reply's message and its JSON error list, not
                // the order number generated above.
                returnSTR[1] = OrderCode;
                returnSTR[2] = InvCode;

                DateTime endtime = DateTime.Now; 
                TimeSpan ts = endtime.Subtract(starttime);
                _WMSService.addLog("总耗时:"+ts.TotalMilliseconds);

                return returnSTR;
            }
            catch (Exception ex)
            {
                // Failures outside the transaction block land here. The lock release is attempted,
                // and execution falls through to the final return with "-1".
                SetLock(p_warehousecode, false, DBNo);
                returnSTR[0] = "-1";
                returnSTR[1] = "汇总失败";
                InLog("汇总失败", getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message + " \r\n sql语句:" + sqlStr, "", DBNo);
            }

            return returnSTR;
        }

        #region new_盘点方法
        /// <summary>
        /// 盘点前 先显示可盘点的库位(Open)
        /// </summary>
        /// <param name="p_warehousecode"></param>
        /// <param name="p_ownercode"></param>
        /// <param name="p_erp_warehouseid"></param>
        /// <param name="p_areacode"></param>
        /// <param name="p_invcode"></param>
        /// <param name="p_categorycode"></param>
        /// <param name="p_storagecode"></param>
        /// <param name="p_billtype"></param>
        /// <param name="p_countnum"></param>
        /// <param name="p_createcode"></param>
        /// <param name="p_stockchange"></param>
        /// <param name="p_stocktype"></param>
        /// <param name="DBNo"></param>
        /// <param name="Language"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public string[] CheckStorageCodeNum_Open(string p_warehousecode, string p_ownercode, string p_erp_warehouseid, string p_areacode, string p_invcode, string p_categorycode, string p_storagecode, string p_billtype, int p_countnum, string p_createcode, string p_stockchange, string p_stocktype, string DBNo, string Language, string userID)
        {
            // Dry run for the count screen. It applies the same eligibility check, then reports
            // how many distinct locations the eligible stock IDs cover, without locking or writing
            // anything.
            string[] returnSTR = new string[3];
            lockNum = "05";
            DateTime starttime = DateTime.Now;
            _WMSService.addLog("开始时间:"+starttime);
            this.p_warehousecode = p_warehousecode.Trim();
            this.p_ownercode = p_ownercode.Trim();
            this.p_areacode = p_areacode.Trim();
            this.p_invcode = p_invcode.Trim();
            this.p_categorycode = p_categorycode.Trim();
            this.p_storagecode = p_storagecode.Trim();
            this.p_billtype = p_billtype.Trim();
            this.p_countnum = p_countnum;
            this.p_createcode = p_createcode.Trim();
            this.p_stockchange = p_stockchange.Trim();
            _DBNo = DBNo;

            bool b_tag = false;
            string sqlStr = string.Empty;
            string inVCode = string.Empty, warehousecode = string.Empty;
            string myStockIds = string.Empty;
            // Slot 3 of the reply becomes myStockIds, which is matched against wh_stock.id below.
            // Of the modes, p_stocktype "1" is the one whose list holds those IDs.
            string[] returnCheck = CheckTask_CheckStorageCode(p_warehousecode, p_ownercode, p_erp_warehouseid, p_areacode, p_invcode, p_categorycode, p_storagecode, p_stockchange, p_stocktype, userID, DBNo, Language);
            if (returnCheck[0] == "0" || returnCheck[0] == "B")
            {
                // The reply's message and JSON error list land in inVCode and warehousecode;
                // myStockIds takes the joined key list.
                inVCode = returnCheck[1];
                warehousecode = returnCheck[2];
                myStockIds = returnCheck[3];
            }
            else
            {
                return returnCheck;
            }

            // Counts locations, not stock rows. For example, three IDs lying on locations A, A and
            // B give 2.
            sqlStr = "select count(distinct storagecode) from wh_stock where id in ('" + myStockIds + "')";
            string[,] arrstorage = _WMSService._QueryData(sqlStr, DBNo);
            if (arrstorage[0, 0] == "0")
            {
                returnSTR[0] = "0";
                returnSTR[1] = "本次待盘库位共【" + arrstorage[1, 0] + "】个";
            }
            else if (arrstorage[0, 0] == "1")
            {
                // A no-row reply is still reported as success, with "0" as the text.
                returnSTR[0] = "0";
                returnSTR[1] = "0";
            }
            else
            {
                returnSTR[0] = "-1";
                returnSTR[1] = "获取待盘库位失败";
                InLog("获取待盘库位失败", "错误信息:\r\n" + arrstorage[0, 1] + "\r\nsql语句:\r\n" + sqlStr, userID, DBNo);
            }
            return returnSTR;
        }

        /// <summary>
        /// 生成盘点任务 明盘(Open)
        /// </summary>
        /// <param name="p_warehousecode"></param>
        /// <param name="p_ownercode"></param>
        /// <param name="p_erp_warehouseid"></param>
        /// <param name="p_areacode"></param>
        /// <param name="p_invcode"></param>
        /// <param name="p_categorycode"></param>
        /// <param name="p_storagecode"></param>
        /// <param name="p_billtype"></param>
        /// <param name="p_countnum"></param>
        /// <param name="p_createcode"></param>
        /// <param name="p_stockchange"></param>
        /// <param name="p_stocktype"></param>
        /// <param name="DBNo"></param>
        /// <param name="Language"></param>
        /// <param name="userID"></param>
        /// <param name="CheckType"></param>
        /// <returns></returns>
        public string[] DoHZ_Open(string p_warehousecode, string p_ownercode, string p_erp_warehouseid, string p_areacode, string p_invcode, string p_categorycode, string p_storagecode, string p_billtype, int p_countnum, string p_createcode, string p_stockchange, string p_stocktype, string DBNo, string Language, string userID, string CheckType)
        {
            // Creates stock-based count tasks. Like DoHZ, it checks and takes the lock and
            // reserves an order number. It differs in two ways: locations are walked in pick-route
            // order, and each location's eligible stock rows are also copied into
            // wh_stock_checkvouch as count lines. CheckType "1" (by stock) freezes those stock
            // rows. "S" (quick count) writes status '3' and freezes nothing.
            string[] returnSTR = new string[3];
            lockNum = "05";
            DateTime starttime = DateTime.Now;
            _WMSService.addLog("开始时间:"+starttime);
            this.p_warehousecode = p_warehousecode.Trim();
            this.p_ownercode = p_ownercode.Trim();
            this.p_areacode = p_areacode.Trim();
            this.p_invcode = p_invcode.Trim();
            this.p_categorycode = p_categorycode.Trim();
            this.p_storagecode = p_storagecode.Trim();
            this.p_billtype = p_billtype.Trim();
            this.p_countnum = p_countnum;
            this.p_createcode = p_createcode.Trim();
            this.p_stockchange = p_stockchange.Trim();
            _DBNo = DBNo;
            bool succ_tag = false;
            string sqlStr = string.Empty;
            string m_tag = string.Empty;
            string mywarehousecode = string.Empty;
            string myStockids = string.Empty;
            // The stock ID list in slot 3 drives both the location query and the checkvouch copy
            // below, so p_stocktype has to produce stock IDs.
            string[] returnCheck = CheckTask_CheckStorageCode(p_warehousecode, p_ownercode, p_erp_warehouseid, p_areacode, p_invcode, p_categorycode, p_storagecode, p_stockchange, p_stocktype, userID, DBNo, Language);
            if (returnCheck[0] == "0" || returnCheck[0] == "B")
            {
                m_tag = returnCheck[1];
                mywarehousecode = returnCheck[2];
                myStockids = returnCheck[3];
            }
            else
            {
                return returnCheck;
            }
            string stockHZLockStatus = "N";
            try
            {
                //一、生成盘点任务
                //3.1、获取库位汇总锁的状态，如果停用则终止  
                sqlStr = "select status from sm_hzlock where lockcode ='05' ";
                string[,] stockhzLockStatus = _WMSService._QueryData(sqlStr, DBNo);
                // Unlike DoHZ, the missing-lock message goes only to the log; the caller gets the
                // generic failure text.
                if (stockhzLockStatus[0, 0] == "1")
                {
                    returnSTR[0] = "1";
                    returnSTR[1] = "汇总失败";
                    InLog("获取盘点任务汇总锁状态失败", "错误信息:" + GetPointInfo("Sys_CheckTask_NoLock", Language, DBNo) + "\r\nsql语句:" + sqlStr, userID, DBNo);
                    return returnSTR;
                }
                else if (stockhzLockStatus[0, 0] == "-1")
                {
                    returnSTR[0] = "-1";
                    returnSTR[1] = "汇总失败";
                    InLog("获取盘点任务汇总锁状态失败", "错误信息:" + stockhzLockStatus[0, 1] + "\r\nsql语句:" + sqlStr, userID, DBNo);
                    return returnSTR;
                }
                stockHZLockStatus = stockhzLockStatus[1, 0]; //库位汇总锁的状态

                if (stockHZLockStatus == "Y")
                {
                    returnSTR[0] = "2";
                    returnSTR[1] = GetPointInfo("Sys_IsRunning", Language, DBNo);
                    return returnSTR; //汇总正在运行中
                }

                // As in DoHZ, every later exit releases the lock with SetLock(..., false).
                string[] lockstatus = SetLock(p_warehousecode, true, DBNo); //设置汇总锁
                if (lockstatus[0] != "0")
                {
                    return lockstatus;
                }
                string SubmitDate = string.Empty;
                sqlStr = "select  CONVERT(varchar(10), GETDATE(), 120)";
                string[,] arrday = _WMSService._QueryData(sqlStr, DBNo);
                if (arrday[0, 0] == "0")
                {
                    SubmitDate = arrday[1, 0]; //提交日期
                }
                else if (arrday[0, 0] == "-1")
                {
                    SetLock(p_warehousecode, false, DBNo);
                    returnSTR[0] = "-1";
                    returnSTR[1] = "汇总失败";
                    InLog("create_checktask.DoHZ 获取最大盘点单号失败", "错误信息:" + arrday[0, 1] + "\r\nsql语句:" + sqlStr, userID, DBNo);
                    return returnSTR;
                }

                string ordercode = string.Empty;
                // Reserved before the transaction opens, as in DoHZ.
                string[] returnordercode = GetOrdercode(p_warehousecode, DBNo);
                if (returnordercode[0] == "0")
                {
                    ordercode = returnordercode[1];
                }
                else
                {
                    SetLock(p_warehousecode, false, DBNo);
                    returnSTR[0] = "-1";
                    returnSTR[1] = "汇总失败";
                    InLog("create_checktask.DoHZ 获取最大盘点单号失败", "错误信息:" + returnordercode[1] + "\r\nsql语句:" + sqlStr, userID, DBNo);
                    return returnSTR;
                }

                string strGroupCode = string.Empty; //盘点任务组号
                if (p_countnum == 0)
                {
                    p_countnum = 20;
                }
                string pickregion = "areacode"; //分区
                string pickroute = "r";
                string furrow = "f";
                string megaboit = "gj";
                // Number of locations in the current group, compared with the limit the same way
                // DoHZ uses n.
                int countSum = 0;

                using (OdbcConnection conn = _WMSService.OpenConnection(_DBNo))
                {
                    if (conn != null)
                    {
                        conn.Open();
                        using (OdbcConnEx connexnction = new OdbcConnEx(conn))
                        {
                            try
                            {
                                connexnction.BeginTraction();

                                // Distinct locations of the eligible stock rows, joined to
                                // BD_AREAINFO on area and warehouse to get each area's pickroute.
                                // A location whose area has no BD_AREAINFO row drops out. Row,
                                // column and floor come from characters 5-7, 8-10 and 11-12 of the
                                // location code, and the casts below need digits in those
                                // positions.
                                sqlStr = "select aa.storagecode,aa.areacode,aa.row,aa.floor,aa.col,(select toolcode from bd_storageinfo where storagecode=aa.storagecode) as toolcode from  (select distinct storagecode,areacode,substring(storagecode,5,3) AS row ,substring(storagecode,11,2) AS floor,substring(storagecode,8,3) AS col,warehousecode from wh_stock  where id in ('" + myStockids + "')) aa,BD_AREAINFO cc where aa.areacode=cc.areacode and aa.warehousecode=cc.warehousecode";
                                // The first sort key groups rows into aisles by pickroute. '0' and
                                // '3' sort by the row text itself. '1' sorts by row/2, so rows 2
                                // and 3 share key 1. Any other value sorts by (row+1)/2, so rows 1
                                // and 2 share key 1 and rows 3 and 4 share key 2.
                                sqlStr += " order by " + @"case when cc.pickroute = '0' then 
                                                            (  substring(aa.storagecode,5,3)  ) 
                                                             when cc.pickroute = '1' then 
                                                            (  (cast(substring(aa.storagecode,5,3) as int)) / 2  ) 
                                                             when cc.pickroute = '3' then 
                                                            (  substring(aa.storagecode,5,3) )
                                                             else 	
                                                            (  (cast(substring(aa.storagecode,5,3) as int) + 1) / 2  )
                                                             end ,";
                                //取得不同排的按列排序
                                sqlStr += @"case when cc.pickroute = '0' then 
                                                        (  case when (cast(substring(aa.storagecode,5,3) as int) % 2)=1 then cast(substring(aa.storagecode,8,3) as int ) * -1  else cast(substring(aa.storagecode,8,3) as int) end  ) 
        		                                when cc.pickroute = '1' then 
                                                        (  case when (((cast(substring(aa.storagecode,5,3) as int)) / 2) % 2)=1 then cast(substring(aa.storagecode,8,3) as int ) * -1  else cast(substring(aa.storagecode,8,3) as int) end  )
        		                                when cc.pickroute ='3' then	
        		                                        (  case when (cast(substring(aa.storagecode,5,3) as int) % 2)=0 then cast(substring(aa.storagecode,8,3) as int ) * -1  else cast(substring(aa.storagecode,8,3) as int) end  ) 
        		                                else 
        		                                (  case when (((cast(substring(aa.storagecode,5,3) as int) + 1) / 2) % 2)=0 then cast(substring(aa.storagecode,8,3) as int ) *-1  else cast(substring(aa.storagecode,8,3) as int) end  ) end ,substring(aa.storagecode,11,1) ";

                                // The second sort key negates the column on alternate aisles,
                                // giving a back-and-forth walk. With pickroute '0', odd rows such
                                // as 001 and 003 run columns high to low, and even rows run low to
                                // high; '3' does the reverse. '1' flips when row/2 is odd, and
                                // other routes flip when (row+1)/2 is even. The first floor
                                // character breaks ties.
                                List<System.Collections.Hashtable> arrStorageInfo = connexnction.QueryData(sqlStr);
                                // A null list means the location query failed; the transaction is
                                // rolled back and the lock released.
                                if (arrStorageInfo == null)
                                {
                                    connexnction.Rollback();
                                    conn.Close();
                                    SetLock(p_warehousecode, false, DBNo);
                                    returnSTR[0] = "-1";
                                    returnSTR[1] = "汇总失败";
                                    InLog("create_checktask.DoHZ_Open，明盘汇总失败", "查询可汇总库存信息失败,sql语句:" + sqlStr, userID, DBNo);
                                    return returnSTR;
                                }
                                else if (arrStorageInfo.Count == 0)
                                {
                                    SetLock(p_warehousecode, false, DBNo);
                                    conn.Close();
                                    returnSTR[0] = "1";
                                    returnSTR[1] = "没有可盘点的库位";
                                    InLog("汇总盘点任务", "没有可盘点的库位,sql语句:" + sqlStr, userID, DBNo);
                                    return returnSTR;
                                }
                                // Task status and the log label depend on CheckType. "1" gives '0'
                                // and 按库存; "S" gives '3' and 快速. Any other value leaves both
                                // empty, so the tasks and count lines are written with an empty
                                // status.
                                string myCheckType = string.Empty, myorderType = string.Empty;
                                if (CheckType == "1")
                                {
                                    myCheckType = "按库存";
                                    myorderType = "0";
                                }
                                else if (CheckType == "S") //快速盘点
                                {
                                    myCheckType = "快速";
                                    myorderType = "3";
                                }

                                // Locations arrive in route order, so each group holds locations
                                // that are consecutive along the route within one area and tool
                                // code.
                                foreach (Hashtable arrdata in arrStorageInfo)
                                {
                                    string myStorageCode = _pf.IfNull(arrdata["storagecode"]); //库位
                                    string myArea = _pf.IfNull(arrdata["areacode"]); //库区
                                    string myRow = _pf.IfNull(arrdata["row"]); //排
                                    string myFloor = _pf.IfNull(arrdata["floor"]); //层
                                    string myToolCode = _pf.IfNull(arrdata["toolcode"]); //货架号

                                    // Same group-break rule as DoHZ: a full group, a new area or a
                                    // new tool code starts the next group.
                                    if (countSum >= p_countnum || pickregion != myArea || megaboit != myToolCode)
                                    {
                                        countSum = 0;
                                        pickregion = myArea;
                                        megaboit = myToolCode;
                                        string taskSID = string.Empty;
                                        sqlStr = "select top 1 aa.groupcode from wh_stock_checktask aa order by groupcode desc";
                                        List<System.Collections.Hashtable> arrTaskSID = connexnction.QueryData(sqlStr);
                                        if (arrTaskSID == null)
                                        {
                                            connexnction.Rollback();
                                            conn.Close();
                                            SetLock(p_warehousecode, false, DBNo);
                                            returnSTR[0] = "-1";
                                            returnSTR[1] = "create_checktask.DoHZ,汇总失败,获取盘点最大组号出错\r\nsql语句" + sqlStr;
                                            InLog("create_checktask.DoHZ,汇总失败", "获取盘点最大组号出错\r\nsql语句" + sqlStr, userID, DBNo);
                                            return returnSTR;
                                        }
                                        else if (arrTaskSID.Count > 0)
                                        {
                                            taskSID = _pf.IfNull(arrTaskSID[0]["groupcode"]);
                                            int taskSIDi = Convert.ToInt32(taskSID);
                                            taskSIDi += 100000001;
                                            // Same +100000001 and Substring(1, 8) step as in DoHZ;
                                            // for example, 00000007 becomes 00000008.
                                            strGroupCode = Convert.ToString(taskSIDi).Substring(1, 8);
                                        }
                                        else
                                        {
                                            strGroupCode = "00000001";
                                        }
                                    }
                                    countSum++;

                                    DateTime saveTimeStart = DateTime.Now; 

                                    // The task status comes from myorderType, and the checktype
                                    // column stores CheckType as passed. Unless the caller passes
                                    // "0", these rows are not among the CheckType '0' tasks that
                                    // the stock-mode check looks for.
                                    sqlStr = "insert into wh_stock_checktask (warehousecode,ownercode,orderdate,ordertime,groupcode,toolcode,areacode,storagecode,status,billtype,ordercode,makercode,invcode,erp_warehouseid,checktype)   values('" + p_warehousecode.Replace("'", "''") + "','" + p_ownercode.Replace("'", "''") + "','" + SubmitDate + "',CONVERT(varchar(10),GETDATE(),24),'" + strGroupCode + "','" + megaboit + "','" + myArea + "','" + myStorageCode + "','" + myorderType + "','0','" + ordercode.Replace("'", "''") + "','" + p_createcode.Replace("'", "''") + "','','" + (p_erp_warehouseid ?? "").Replace("'", "''") + "','" + CheckType + "')";
                                    connexnction.commandText = sqlStr;
                                    connexnction.ExecuteNonQuery();

                                    // Copies each eligible stock row at this location into a count
                                    // line keyed by stockid. Book quantity, dates and batch fields
                                    // fill both the plain and the Y_ columns. doman and dotime
                                    // start empty, and status and groupcode match the task row.
                                    // Stock at this location outside the eligible ID list is not
                                    // copied.
                                    sqlStr = "insert into wh_stock_checkvouch (warehousecode,ownercode,ordercode,areacode,toolcode,storagecode,INVCODE,producedate,expirydate,producenum,num,stockid,doman,dotime,dodate,status,groupcode,erp_warehouseid,producenum_in,producenum_Pro,producenum_supplier,YNum,Y_producedate,Y_expirydate,Y_producenum,Y_producenum_in,Y_producenum_Pro,Y_producenum_supplier,palletcode,Y_erp_warehouseid) " +
                                               "select warehousecode,ownercode,'" + ordercode + "',areacode,'" + megaboit + "',storagecode,INVCODE,producedate,expirydate,producenum,num,id,'','',dbo.getdatetime('date'),'" + myorderType + "','" + strGroupCode + "',erp_warehouseid,isnull(producenum_in,''),isnull(producenum_Pro,''),isnull(producenum_supplier,''),num,producedate,expirydate,producenum,isnull(producenum_in,''),isnull(producenum_Pro,''),isnull(producenum_supplier,''),isnull(palletcode,''),erp_warehouseid " +
                                               " from wh_stock where warehousecode='" + p_warehousecode.Replace("'", "''") + "' and storagecode='" + myStorageCode + "' and ID in ('" + myStockids + "')";                   
                                    connexnction.commandText = sqlStr;
                                    connexnction.ExecuteNonQuery();

                                    // Only the by-stock mode freezes, and only rows still at
                                    // freezestatus '0'; the other modes leave stock unfrozen.
                                    if (CheckType == "1")
                                    {
                                        sqlStr = "update wh_stock set freezestatus='1' where storagecode='" + myStorageCode + "' and ID in ('" + myStockids + "') and freezestatus='0' ";
                                        connexnction.commandText = sqlStr;
                                        connexnction.ExecuteNonQuery();
                                    }
                                    DateTime saveTimeEnd = DateTime.Now; 
                                    TimeSpan stc = saveTimeEnd.Subtract(saveTimeStart);
                                    _WMSService.addLog("插入耗时:" + stc.TotalMilliseconds);
                                }
                                // The operation-log entry names the mode label chosen above, so an
                                // unknown CheckType gives an empty pair of brackets.
                                sqlStr = GetOrderOpationSQL(ordercode, "任务盘点(" + myCheckType + ")", "生成盘点任务", userID, p_warehousecode);
                                connexnction.commandText = sqlStr;
                                connexnction.ExecuteNonQuery();

                                connexnction.Commit();
                                // Set only after Commit; it selects the success reply below.
                                succ_tag = true;
                            }
                            catch (Exception ex)
                            {
                                connexnction.Rollback();
                                SetLock(p_warehousecode, false, DBNo);
                                conn.Close();
                                returnSTR[0] = "-1";
                                returnSTR[1] = "汇总失败";
                                InLog("汇总失败", getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message + " \r\n sql语句:" + sqlStr, userID, DBNo);
                                return returnSTR;
                            }
                        }
                    }
                }
                // Runs after Commit; a failed release replaces the success reply even though the
                // tasks are saved.
                string[] lockstatus0 = SetLock(p_warehousecode, false, DBNo); ; //解除汇总锁
                if (lockstatus0[0] != "0")
                {
                    return lockstatus0;
                }
                if (succ_tag)
                {
                    returnSTR[0] = "0";
                    // Slots 1 and 2 pass on the eligibility reply's message and its JSON error
                    // list.
                    returnSTR[1] = m_tag;
                    returnSTR[2] = mywarehousecode;
                }
                else
                {
                    // Reached only when the connection block did not run, since every failure
                    // inside it returns early.
                    returnSTR[0] = "1";
                    returnSTR[1] = "没有可盘点的库位";
                    returnSTR[2] = mywarehousecode;
                }
                DateTime endtime = DateTime.Now; 
                TimeSpan ts = endtime.Subtract(starttime);
                _WMSService.addLog("总耗时:"+ts.TotalMilliseconds);
                return returnSTR;
            }
            catch (Exception ex)
            {
                // Errors before or around the transaction block end here with "-1", after the lock
                // release is attempted.
                SetLock(p_warehousecode, false, DBNo);
                returnSTR[0] = "-1";
                returnSTR[1] = "汇总失败";
                InLog("汇总失败", getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message + " \r\n sql语句:" + sqlStr, "", DBNo);
                return returnSTR;
            }
        }

        /// <summary>
        /// 检查明盘库位可用性
        /// </summary>
        /// <param name="warehousecode"></param>
        /// <param name="ownercode"></param>
        /// <param name="erp_warehouseid"></param>
        /// <param name="areacode"></param>
        /// <param name="invcode"></param>
        /// <param name="categorycode"></param>
        /// <param name="storagecode"></param>
        /// <param name="stockchange"></param>
        /// <param name="CheckType"></param>
        /// <param name="userID"></param>
        /// <param name="DBNo"></param>
        /// <param name="Language"></param>
        /// <returns></returns>
        public string[] CheckTask_CheckStorageCode(string warehousecode, string ownercode, string erp_warehouseid, string areacode, string invcode, string categorycode, string storagecode, string stockchange, string CheckType, string userID, string DBNo, string Language)
        {
            // Builds the candidate list from wh_stock (and, in location mode, also from
            // bd_storageinfo), then removes candidates blocked by open work. The reply codes are:
            // "0" all usable; "B" some removed, with the JSON ErrorMessage list in slot 2 and the
            // rest in slot 3; "A" none left, with the JSON in slot 2; "1" nothing matched or the
            // stock changed; "-1" a logged query failure. Slot 3 is filled only for "0" and "B".
            string[] returnSTR = new string[4];
            string sqlStr = string.Empty;
            string sqlCondition = string.Empty;
            string invcodeIn = string.Empty;
            string strname = string.Empty;
            string strname2 = string.Empty;
            // Loads the strategy for the warehouse held in the p_warehousecode field into
            // sm_StrategyInfo; a non-"0" reply is returned as it is.
            string[] returnStrategy = GetSm_StrategyInfoNew(p_warehousecode, "",DBNo, Language);
            if (returnStrategy[0] != "0")
            {
                return returnStrategy;
            }
            // A blank setting counts as "1". So the bindcode and ownercode filters on
            // bd_storageinfo in location mode apply only when a setting is explicitly "0".
            string fInv = _pf.GetDictionaryValue(sm_StrategyInfo, "106");//0-只能有单一品名，1-允许多个品名
            if (fInv.Trim().Length.Equals(0))
            {
                fInv = "1";
            }
            string fOwner = _pf.GetDictionaryValue(sm_StrategyInfo, "107");//0-只能有单一货主，1-允许多个货主
            if (fOwner.Trim().Length.Equals(0))
            {
                fOwner = "1";
            }
            string fcate = _pf.GetDictionaryValue(sm_StrategyInfo, "108");//0-只能有单一品类，1-允许多个品类
            if (fcate.Trim().Length.Equals(0))
            {
                fcate = "1";
            }

            string[,] arrTaskSID = null;
            // Candidate keys: stock IDs as text in mode "1", trimmed location codes otherwise.
            // Every later check removes entries from this list.
            List<string> lstjurisdiction = new List<string>();
            // CheckType "1" counts by stock row; every other value counts by location. Of the
            // location values, only "2" runs the blocking checks further down.
            if (CheckType == "1")
            {
                strname2 = "库存";
                //按库存
                sqlStr = "select distinct cast(ID as varchar(50))  from wh_stock where 1=1 ";

                if (storagecode != string.Empty)
                {
                    sqlCondition = sqlCondition + " and storagecode in" + storagecode.GetInFormat();
                }
                if (invcode != string.Empty)
                {
                    // A comma list becomes an IN list: "A,B" turns into ('A','B'), after any
                    // apostrophes are doubled.
                    sqlCondition = sqlCondition + " and invcode in ('" + invcode.Replace("'", "''").Replace(",", "','") + "')";
                }
                if (ownercode != string.Empty)
                {
                    sqlCondition = sqlCondition + " and ownercode='" + ownercode.Replace("'", "''") + "'";
                }
                if (erp_warehouseid != string.Empty)
                {
                    sqlCondition = sqlCondition + " and erp_warehouseid='" + (erp_warehouseid ?? "").Replace("'", "''") + "'";
                }
                if (areacode != string.Empty)
                {
                    sqlCondition = sqlCondition + " and areacode='" + areacode.Replace("'", "''") + "'";
                }
                if (categorycode != string.Empty)
                {
                    // Filters by the item's smallcategory in bd_inventoryinfo, using the
                    // p_categorycode field as the IN list.
                    sqlCondition = sqlCondition + " and invcode in( select invcode from bd_inventoryinfo where smallcategory in " + p_categorycode.GetInFormat() + ")";
                }
                if (stockchange == "Y")
                {
                    // Change mode keeps only IDs that have a change record of type '02' dated
                    // today on the server.
                    sqlCondition = sqlCondition + " and  ID in (select distinct StockID from  wh_stock_changeinfo  where type='02' and  CONVERT(varchar(10),DODATE,120)= CONVERT(varchar(10),getdate(),120)) ";
                }
                sqlCondition = sqlCondition + " and warehousecode='" + warehousecode.Replace("'", "''") + "'";
                // Stock rows with zero or negative quantity never become candidates in stock mode.
                sqlCondition += " and num>0";
                sqlStr = sqlStr + sqlCondition;
            }
            else
            {
                strname2 = "库位";
                //按库位
                sqlStr = "select distinct dbo.trim(storagecode) storagecode from wh_stock where 1=1 ";
                if (storagecode != string.Empty)
                {
                    sqlCondition = sqlCondition + " and storagecode in" + storagecode.GetInFormat();
                }
                if (invcode != string.Empty)
                {
                    sqlCondition = sqlCondition + " and invcode in ('" + invcode.Replace("'", "''").Replace(",", "','") + "')";
                }
                if (ownercode != string.Empty)
                {
                    sqlCondition = sqlCondition + " and ownercode='" + ownercode.Replace("'", "''") + "'";
                }
                if (erp_warehouseid != string.Empty)
                {
                    sqlCondition = sqlCondition + " and erp_warehouseid='" + (erp_warehouseid ?? "").Replace("'", "''") + "'";
                }
                if (areacode != string.Empty)
                {
                    sqlCondition = sqlCondition + " and areacode='" + areacode.Replace("'", "''") + "'";
                }
                if (categorycode != string.Empty)
                {
                    sqlCondition = sqlCondition + " and invcode in( select invcode from bd_inventoryinfo where smallcategory='" + p_categorycode + "')";
                }
                sqlCondition = sqlCondition + " and warehousecode='" + warehousecode.Replace("'", "''") + "'";
                // Change mode uses only wh_stock locations with a type '02' change today.
                // Otherwise, wh_stock locations are merged with bd_storageinfo locations.
                if (stockchange == "Y")
                {
                    //按异动
                    sqlCondition = sqlCondition + " and  storagecode in (select distinct storagecode from  wh_stock_changeinfo  where type='02' and  CONVERT(varchar(10),DODATE,120)= CONVERT(varchar(10),getdate(),120)) ";
                    sqlStr = sqlStr + sqlCondition;
                }
                else
                {
                    // Location master query. The item, owner and category filters apply to its
                    // bindcode and ownercode only when the matching strategy value is "0".
                    string str1 = "select dbo.trim(storagecode) storagecode from bd_storageinfo where 1=1 ";
                    string conStorageCode = string.Empty;
                    if (storagecode != string.Empty)
                    {
                        conStorageCode = conStorageCode + " and storagecode in" + storagecode.GetInFormat();
                    }
                    if (invcode != string.Empty)
                    {
                        if (fInv == "0")
                        {
                            conStorageCode = conStorageCode + " and bindcode in ('" + invcode.Replace("'", "''").Replace(",", "','") + "')";
                        }
                    }
                    if (ownercode != string.Empty)
                    {
                        if (fOwner == "0")
                        {
                            conStorageCode = conStorageCode + " and ownercode='" + ownercode.Replace("'", "''") + "'";
                        }
                    }
                    if (erp_warehouseid != string.Empty)
                    {
                        // An ERP warehouse id limits the locations to areas that bd_erpstoretoarea
                        // maps to that id, the owner code and the warehouse.
                        conStorageCode += " and areacode in (select distinct areacode from bd_erpstoretoarea where erp_corp='" + ownercode.Replace("'", "''") + "' and  erp_warehouseid='" + (erp_warehouseid ?? "").Replace("'", "''") + "' and warehousecode='" + warehousecode.Replace("'", "''") + "')";
                    }
                    if (areacode != string.Empty)
                    {
                        conStorageCode = conStorageCode + " and areacode='" + areacode.Replace("'", "''") + "'";
                    }
                    if (categorycode != string.Empty)
                    {
                        if (fcate == "0")
                        {
                            conStorageCode = conStorageCode + " and bindcode in( select invcode from bd_inventoryinfo where smallcategory = '" + p_categorycode + "')";
                        }
                    }
                    // Both halves are limited to the warehouse before being unioned. For example,
                    // if wh_stock yields A and B and bd_storageinfo yields B and C, the union
                    // returns A, B and C.
                    conStorageCode = conStorageCode + " and warehousecode='" + warehousecode.Replace("'", "''") + "'";

                    //库存中的库位,由于没做自动分配库位,绑定库存为0时,不需要盘点
                    //但为了在页面上显示该库位有盘点情况,需要加上去,让用户去处理绑定库存
                    sqlStr = "select distinct storagecode from (" + sqlStr + sqlCondition + " union " + str1 + conStorageCode + ") ttt";
                }
            }
            arrTaskSID = _WMSService._QueryData(sqlStr, DBNo);
            string checkstoragecodecount = string.Empty;//本次待盘库位数量
            if (arrTaskSID[0, 0] == "0")
            {
                int i = 1;
                // Data rows start at index 1 of the _QueryData array; row 0 holds the status.
                for (; i < arrTaskSID.GetLongLength(0); i++)
                {
                    lstjurisdiction.Add(arrTaskSID[i, 0]);
                }
                // Removes repeated keys before the total is taken.
                lstjurisdiction = lstjurisdiction.Distinct().ToList();
                // This count is taken before any exclusion and is the total quoted in every
                // message below; later removals do not change it.
                checkstoragecodecount = lstjurisdiction.Count.ToString();
            }
            else if (arrTaskSID[0, 0] == "1")
            {
                // The filters matched nothing, so the caller gets "1" with a message naming stock
                // or location.
                returnSTR[0] = "1";
                returnSTR[2] = "";
                returnSTR[1] = "没有可盘点的" + strname2;
                return returnSTR;
            }
            else
            {
                returnSTR[0] = "-1";
                returnSTR[2] = "";
                returnSTR[1] = "查询待盘点" + strname2 + "失败";
                InLog("检测" + strname2 + "是否可盘点", "查询待盘点" + strname2 + "列表失败\r\n错误信息:" + arrTaskSID[0, 1] + "\r\nSQL语句:" + sqlStr, userID, DBNo);
                return returnSTR;
            }

            // Each blocked location or stock row adds one entry. ErrType holds the location code
            // (the item name in the grade-change step of stock mode). The list is serialized to
            // JSON for slot 2.
            List<ErrorMessage> errStorageCodeList = new List<ErrorMessage>();
            // Stock-mode checks run in a fixed order, each on what the previous one left. An
            // emptied list returns "A" at once with the reasons gathered so far.
            if (CheckType == "1")
            {
                //1、是否有未完成的按库位盘点任务
                //1.1、获取待盘库存对应库位的列表

                sqlStr = "select storagecode from  wh_stock_checktask where storagecode in (select distinct storagecode from wh_stock where id in ('" + ArrayToString(lstjurisdiction) + "')) and status<>'3' and CheckType='0'";
                // Finds locations of the candidates that have a CheckType '0' task, the kind DoHZ
                // writes, with a status other than '3'. Every stock ID at each such location is
                // then dropped.
                arrTaskSID = _WMSService._QueryData(sqlStr, DBNo);
                if (arrTaskSID[0, 0] == "0")
                {
                    for (int i = 1; i < arrTaskSID.GetLongLength(0); i++)
                    {
                        ErrorMessage errMsgitem = new ErrorMessage(); //实例化错误信息对象
                        errMsgitem.ErrType = arrTaskSID[i, 0]; //库位代码
                        errMsgitem.ErrMsg = "该库位有未完成的按库位盘点任务"; //错误信息
                        errStorageCodeList.Add(errMsgitem);

                        // Fetches all stock IDs at the blocked location. IDs that are not
                        // candidates are harmless, because List.Remove just returns false for
                        // them.
                        sqlStr = "select id from wh_stock where storagecode='" + arrTaskSID[i, 0] + "'";
                        string[,] stockcoArrIds = _WMSService._QueryData(sqlStr, DBNo);
                        if (stockcoArrIds[0, 0] == "0")
                        {
                            for (int j = 1; j < stockcoArrIds.GetLongLength(0); j++)
                            {
                                lstjurisdiction.Remove(stockcoArrIds[j, 0]);
                            }
                        }
                        else if (stockcoArrIds[0, 0] == "1")
                        {
                            // A location that has a task but no stock rows is read as changed
                            // stock and stops the check with "1".
                            returnSTR[0] = "1";
                            returnSTR[1] = "库存信息发生变动，请重新汇总";
                            return returnSTR;
                        }
                        else
                        {
                            returnSTR[0] = "-1";
                            returnSTR[1] = "汇总失败";
                            InLog("按库存盘点，获取正在盘点库存的ID信息失败", "错误信息:" + stockcoArrIds[0, 1] + "\r\nsql语句:" + sqlStr, userID, DBNo);
                            return returnSTR;
                        }
                    }
                }
                else if (arrTaskSID[0, 0] == "-1")
                {
                    returnSTR[0] = "-1";
                    returnSTR[2] = "";
                    returnSTR[1] = "汇总失败";
                    InLog("检测盘点库位是否有未完成的盘点任务失败", "错误信息：" + arrTaskSID[0, 1] + "\r\nsql语句:" + sqlStr, userID, DBNo);
                    return returnSTR;
                }

                if (!(lstjurisdiction.Count > 0))
                {
                    returnSTR[0] = "A";
                    returnSTR[1] = "本次符合盘点条件的库存共【" + checkstoragecodecount + "】个，其中可盘点数【0】，请查看详细信息";
                    returnSTR[2] = Newtonsoft.Json.JsonConvert.SerializeObject(errStorageCodeList);
                    return returnSTR;
                }

                //2.2、是否有未完成的按库存盘点任务
                sqlStr = "select distinct  storagecode,dbo.getinvname(invcode),StockID from wh_stock_checkvouch where status not in ('3','X') and StockID in ('" + ArrayToString(lstjurisdiction) + "')";
                // Stock rows already on a count line whose status is not '3' or 'X' are dropped by
                // their StockID.
                arrTaskSID = _WMSService._QueryData(sqlStr, DBNo);
                if (arrTaskSID[0, 0] == "0")
                {
                    for (int i = 1; i < arrTaskSID.GetLongLength(0); i++)
                    {
                        ErrorMessage errMsgitem = new ErrorMessage(); //实例化错误信息对象
                        errMsgitem.ErrType = arrTaskSID[i, 0]; //库位代码
                        errMsgitem.ErrMsg = "该库位中商品【" + arrTaskSID[i, 1] + "】库存流水【" + arrTaskSID[i, 2] + "】有未完成的盘点任务"; //错误信息
                        errStorageCodeList.Add(errMsgitem);
                        lstjurisdiction.Remove(arrTaskSID[i, 2]);
                    }
                }
                else if (arrTaskSID[0, 0] == "-1")
                {
                    returnSTR[0] = "-1";
                    returnSTR[2] = "";
                    returnSTR[1] = "汇总失败";
                    InLog("检测盘点库位是否有未完成的按库存盘点任务失败", "错误信息：" + arrTaskSID[0, 1] + "\r\nsql语句:" + sqlStr, userID, DBNo);
                    return returnSTR;
                }
                if (!(lstjurisdiction.Count > 0))
                {
                    returnSTR[0] = "A";
                    returnSTR[1] = "本次符合盘点条件的库存共【" + checkstoragecodecount + "】个，其中可盘点数【0】，请查看详细信息";
                    returnSTR[2] = Newtonsoft.Json.JsonConvert.SerializeObject(errStorageCodeList);
                    return returnSTR;
                }

                //3、是否有预下架
                sqlStr = "select distinct storagecode,dbo.getinvname(invcode),ID  from wh_stock where ID in ('" + ArrayToString(lstjurisdiction) + "') and isnull(tasknum,0)>0";
                // Stock with a positive tasknum (reported as awaiting shipment) is dropped by ID.
                arrTaskSID = _WMSService._QueryData(sqlStr, DBNo);
                if (arrTaskSID[0, 0] == "0")
                {
                    for (int i = 1; i < arrTaskSID.GetLongLength(0); i++)
                    {
                        ErrorMessage errMsgitem = new ErrorMessage(); //实例化错误信息对象
                        errMsgitem.ErrType = arrTaskSID[i, 0]; //库位代码
                        errMsgitem.ErrMsg = "该库位中商品【" + arrTaskSID[i, 1] + "】库存流水【" + arrTaskSID[i, 2] + "】有待发货任务"; //错误信息
                        errStorageCodeList.Add(errMsgitem);
                        lstjurisdiction.Remove(arrTaskSID[i, 2]);
                    }
                }
                else if (arrTaskSID[0, 0] == "-1")
                {
                    returnSTR[0] = "-1";
                    returnSTR[2] = "";
                    returnSTR[1] = "汇总失败";
                    InLog("检测盘点库位是否有预下架失败", "错误信息：" + arrTaskSID[0, 1] + "\r\nsql语句:" + sqlStr, userID, DBNo);
                    return returnSTR;
                }
                if (!(lstjurisdiction.Count > 0))
                {
                    returnSTR[0] = "A";
                    returnSTR[1] = "本次符合盘点条件的库存共【" + checkstoragecodecount + "】个，其中可盘点数【0】，请查看详细信息";
                    returnSTR[2] = Newtonsoft.Json.JsonConvert.SerializeObject(errStorageCodeList);
                    return returnSTR;
                }

                //4、是否有待上架
                sqlStr = "select distinct storagecode from  wh_instock  where storagecode in (select distinct storagecode from wh_stock where id in ('" + ArrayToString(lstjurisdiction) + "')) and status='0'";
                // A location with an unfinished put-away (wh_instock status '0') blocks all its
                // stock IDs, which are fetched per location as in the first step.
                arrTaskSID = _WMSService._QueryData(sqlStr, DBNo);
                if (arrTaskSID[0, 0] == "0")
                {
                    for (int i = 1; i < arrTaskSID.GetLongLength(0); i++)
                    {
                        ErrorMessage errMsgitem = new ErrorMessage(); //实例化错误信息对象
                        errMsgitem.ErrType = arrTaskSID[i, 0]; //库位代码
                        errMsgitem.ErrMsg = "该库位有待上架任务"; //错误信息
                        errStorageCodeList.Add(errMsgitem);

                        sqlStr = "select id from wh_stock where storagecode='" + arrTaskSID[i, 0] + "'";
                        string[,] stockcoArrIds = _WMSService._QueryData(sqlStr, DBNo);
                        if (stockcoArrIds[0, 0] == "0")
                        {
                            for (int j = 1; j < stockcoArrIds.GetLongLength(0); j++)
                            {
                                lstjurisdiction.Remove(stockcoArrIds[j, 0]);
                            }
                        }
                        else if (stockcoArrIds[0, 0] == "1")
                        {
                            returnSTR[0] = "1";
                            returnSTR[1] = "库存信息发生变动，请重新汇总";
                            return returnSTR;
                        }
                        else
                        {
                            returnSTR[0] = "-1";
                            returnSTR[1] = "汇总失败";
                            InLog("按库存盘点，获取正在上架库位的库存ID信息失败", "错误信息:" + stockcoArrIds[0, 1] + "\r\nsql语句:" + sqlStr, userID, DBNo);
                            return returnSTR;
                        }
                    }
                }
                else if (arrTaskSID[0, 0] == "-1")
                {
                    returnSTR[0] = "-1";
                    returnSTR[2] = "";
                    returnSTR[1] = "汇总失败";
                    InLog("检测盘点库位是否有待上架失败", "错误信息：" + arrTaskSID[0, 1] + "\r\nsql语句:" + sqlStr, userID, DBNo);
                    return returnSTR;
                }
                if (!(lstjurisdiction.Count > 0))
                {
                    returnSTR[0] = "A";
                    returnSTR[1] = "本次符合盘点条件的库存共【" + checkstoragecodecount + "】个，其中可盘点数【0】，请查看详细信息";
                    returnSTR[2] = Newtonsoft.Json.JsonConvert.SerializeObject(errStorageCodeList);
                    return returnSTR;
                }

                //6、是否有未完成的等级转换
                sqlStr = "select distinct dbo.getinvname(invcode),id from  wh_Stock  where ID in (select StockID from QC_order_h where StockID in ('" + ArrayToString(lstjurisdiction) + "') and status='0') and num-isnull(tasknum,0)>0 and freezestatus='0'";
                // Stock under an open QC_order_h (status '0') that still has free, unfrozen
                // quantity is dropped. This last stock step has no empty check of its own; the
                // common check after the mode branches covers it.
                arrTaskSID = _WMSService._QueryData(sqlStr, DBNo);
                if (arrTaskSID[0, 0] == "0")
                {
                    for (int i = 1; i < arrTaskSID.GetLongLength(0); i++)
                    {
                        ErrorMessage errMsgitem = new ErrorMessage(); //实例化错误信息对象
                        errMsgitem.ErrType = arrTaskSID[i, 0]; //商品名称
                        errMsgitem.ErrMsg = "该库位中商品【" + arrTaskSID[i, 0] + "】库存流水【" + arrTaskSID[i, 1] + "】有未完成的等级转换任务"; //错误信息
                        errStorageCodeList.Add(errMsgitem);
                        lstjurisdiction.Remove(arrTaskSID[i, 1]);
                    }
                }
                else if (arrTaskSID[0, 0] == "-1")
                {
                    returnSTR[0] = "-1";
                    returnSTR[2] = "";
                    returnSTR[1] = "汇总失败";
                    InLog("检测盘点库位是否有待上架失败", "错误信息：" + arrTaskSID[0, 1] + "\r\nsql语句:" + sqlStr, userID, DBNo);
                    return returnSTR;
                }
            }
            else if (CheckType == "2")
            {
                //1、是否有未完成的盘点任务
                sqlStr = "select distinct storagecode from  wh_stock_checktask where storagecode in ('" + ArrayToString(lstjurisdiction) + "') and status<>'3'";
                // Location mode: any unfinished task blocks the location here, whatever its
                // CheckType, and the location code itself is removed.
                arrTaskSID = _WMSService._QueryData(sqlStr, DBNo);
                if (arrTaskSID[0, 0] == "0")
                {
                    for (int i = 1; i < arrTaskSID.GetLongLength(0); i++)
                    {
                        ErrorMessage errMsgitem = new ErrorMessage(); //实例化错误信息对象
                        errMsgitem.ErrType = arrTaskSID[i, 0]; //库位代码
                        errMsgitem.ErrMsg = "该库位有未完成的盘点任务"; //错误信息
                        errStorageCodeList.Add(errMsgitem);
                        lstjurisdiction.Remove(arrTaskSID[i, 0]);
                    }
                }
                else if (arrTaskSID[0, 0] == "-1")
                {
                    returnSTR[0] = "-1";
                    returnSTR[1] = "汇总失败";
                    returnSTR[2] = "";
                    InLog("检测盘点库位是否有未完成的盘点任务失败", "错误信息：" + arrTaskSID[0, 1] + "\r\nsql语句:" + sqlStr, userID, DBNo);
                    return returnSTR;
                }

                if (!(lstjurisdiction.Count > 0))
                {
                    returnSTR[0] = "A";
                    returnSTR[2] = Newtonsoft.Json.JsonConvert.SerializeObject(errStorageCodeList);
                    returnSTR[1] = "本次符合盘点条件的库位共【" + checkstoragecodecount + "】个，其中可盘点库位数【0】，请查看详细信息";
                    return returnSTR;
                }

                //2、是否有预下架
                sqlStr = "select distinct  storagecode from wh_stock where storagecode in ('" + ArrayToString(lstjurisdiction) + "') and isnull(tasknum,0)>0";
                // A location is dropped when any of its stock rows has a positive tasknum.
                arrTaskSID = _WMSService._QueryData(sqlStr, DBNo);
                if (arrTaskSID[0, 0] == "0")
                {
                    for (int i = 1; i < arrTaskSID.GetLongLength(0); i++)
                    {
                        ErrorMessage errMsgitem = new ErrorMessage(); //实例化错误信息对象
                        errMsgitem.ErrType = arrTaskSID[i, 0]; //库位代码
                        errMsgitem.ErrMsg = "该库位有预下架任务"; //错误信息
                        errStorageCodeList.Add(errMsgitem);
                        lstjurisdiction.Remove(arrTaskSID[i, 0]);
                    }
                }
                else if (arrTaskSID[0, 0] == "-1")
                {
                    returnSTR[0] = "-1";
                    returnSTR[2] = "";
                    returnSTR[1] = "汇总失败";
                    InLog("检测盘点库位是否有预下架失败", "错误信息：" + arrTaskSID[0, 1] + "\r\nsql语句:" + sqlStr, userID, DBNo);
                    return returnSTR;
                }

                if (!(lstjurisdiction.Count > 0))
                {
                    returnSTR[0] = "A";
                    returnSTR[2] = Newtonsoft.Json.JsonConvert.SerializeObject(errStorageCodeList);
                    returnSTR[1] = "本次符合盘点条件的库位共【" + checkstoragecodecount + "】个，其中可盘点库位数【0】，请查看详细信息";
                    return returnSTR;
                }

                //3、是否有待上架
                sqlStr = "select distinct storagecode from  wh_instock  where storagecode in ('" + ArrayToString(lstjurisdiction) + "') and status='0'";
                // A location with a wh_instock row still at status '0' is dropped.
                arrTaskSID = _WMSService._QueryData(sqlStr, DBNo);
                if (arrTaskSID[0, 0] == "0")
                {
                    for (int i = 1; i < arrTaskSID.GetLongLength(0); i++)
                    {
                        ErrorMessage errMsgitem = new ErrorMessage(); //实例化错误信息对象
                        errMsgitem.ErrType = arrTaskSID[i, 0]; //库位代码
                        errMsgitem.ErrMsg = "该库位有待上架任务"; //错误信息
                        errStorageCodeList.Add(errMsgitem);
                        lstjurisdiction.Remove(arrTaskSID[i, 0]);
                    }
                }
                else if (arrTaskSID[0, 0] == "-1")
                {
                    returnSTR[0] = "-1";
                    returnSTR[1] = "汇总失败";
                    returnSTR[2] = "";
                    InLog("检测盘点库位是否有待上架失败", "错误信息：" + arrTaskSID[0, 1] + "\r\nsql语句:" + sqlStr, userID, DBNo);
                    return returnSTR;
                }

                if (!(lstjurisdiction.Count > 0))
                {
                    returnSTR[0] = "A";
                    returnSTR[2] = Newtonsoft.Json.JsonConvert.SerializeObject(errStorageCodeList);
                    returnSTR[1] = "本次符合盘点条件的库位共【" + checkstoragecodecount + "】个，其中可盘点库位数【0】，请查看详细信息";
                    return returnSTR;
                }

                //5、是否有未完成的等级转换
                sqlStr = "select distinct a.storagecode from  wh_Stock a,QC_order_h b where a.id=b.StockID and a.storagecode in ('" + ArrayToString(lstjurisdiction) + "') and status='0' and a.num-isnull(a.tasknum,0)>0 and a.freezestatus='0'";
                // A location is dropped when one of its free, unfrozen stock rows has a QC_order_h
                // row with status '0'.
                arrTaskSID = _WMSService._QueryData(sqlStr, DBNo);
                if (arrTaskSID[0, 0] == "0")
                {
                    for (int i = 1; i < arrTaskSID.GetLongLength(0); i++)
                    {
                        ErrorMessage errMsgitem = new ErrorMessage(); //实例化错误信息对象
                        errMsgitem.ErrType = arrTaskSID[i, 0]; //库位代码
                        errMsgitem.ErrMsg = "该库位有未完成的等级转换"; //错误信息
                        errStorageCodeList.Add(errMsgitem);
                        lstjurisdiction.Remove(arrTaskSID[i, 0]);
                    }
                }
                else if (arrTaskSID[0, 0] == "-1")
                {
                    returnSTR[0] = "-1";
                    returnSTR[2] = "";
                    returnSTR[1] = "汇总失败";
                    InLog("检测盘点库位是否有待上架失败", "错误信息：" + arrTaskSID[0, 1] + "\r\nsql语句:" + sqlStr, userID, DBNo);
                    return returnSTR;
                }
            }

            // Covers the last step of each mode, which has no empty check of its own. The wording
            // switches between stock rows (条) and locations (个).
            if (!(lstjurisdiction.Count > 0))
            {
                returnSTR[0] = "A";
                returnSTR[2] = Newtonsoft.Json.JsonConvert.SerializeObject(errStorageCodeList);
                if (CheckType == "1")
                {
                    returnSTR[1] = "本次符合盘点条件的库存共【" + checkstoragecodecount + "】条，其中可盘点数【0】，请查看详细信息";
                }
                else
                {
                    returnSTR[1] = "本次符合盘点条件的库位共【" + checkstoragecodecount + "】个，其中可盘点库位数【0】，请查看详细信息";
                }

                return returnSTR;
            }
            if (errStorageCodeList.Count > 0) //部分数据可用
            {
                // The failed count is the total minus what is left. For example, 10 candidates
                // with 3 removed gives 成功【7】 and 失败【3】.
                string txtStr = (decimal.Parse(checkstoragecodecount) - (decimal)lstjurisdiction.Count).ToString();
                returnSTR[0] = "B";
                if (CheckType == "1")
                {
                    returnSTR[1] = "本次符合盘点条件的库存共【" + checkstoragecodecount + "】条，成功【" + lstjurisdiction.Count.ToString() + "】条," + "失败【" + txtStr + "】条，请查看详细信息";
                }
                else
                {
                    returnSTR[1] = "本次符合盘点条件的库位共【" + checkstoragecodecount + "】个，成功【" + lstjurisdiction.Count.ToString() + "】个," + "失败【" + txtStr + "】个，请查看详细信息";
                }
                returnSTR[2] = Newtonsoft.Json.JsonConvert.SerializeObject(errStorageCodeList);
                // The remaining keys, joined for the callers to splice inside an in ('...')
                // clause.
                returnSTR[3] = ArrayToString(lstjurisdiction);
            }
            else
            {
                // Nothing was removed, so the message quotes the full count and slot 2 is empty.
                returnSTR[0] = "0";
                if (CheckType == "1")
                {
                    returnSTR[1] = "汇总成功，需盘点库存共【" + checkstoragecodecount + "】条";
                }
                else
                {
                    returnSTR[1] = "汇总成功，需盘点库位共【" + checkstoragecodecount + "】个";
                }
                returnSTR[2] = "";
                returnSTR[3] = ArrayToString(lstjurisdiction);
            }
            return returnSTR;
        }
        #endregion

        /// <summary>
        /// 生成盘点单号
        /// </summary>
        /// <param name="p_warehousecode">仓库</param>
        /// <returns></returns>
        public string[] GetOrdercode(string p_warehousecode, string DBNo)
        {
            // Produces "Z" + warehouse code + server date (yyyymmdd) + a five-digit daily serial
            // per warehouse. It then records the code in wh_stockcheck_ordercode so the next call
            // reads it as the latest. Slot 0 is "0" with the code in slot 1, or "-1" with an error
            // text.
            string[] returnstr = new string[2];
            string sTime = string.Empty;
            //获取当前时间
            string strdatetime = "select  CONVERT(varchar(8), GETDATE(), 112)";
            // CONVERT style 112 yields the date as yyyymmdd, the eight digits placed after the
            // warehouse code.
            string[,] arrorder = _WMSService._QueryData(strdatetime, DBNo);
            if (arrorder[0, 0] == "0")
            {
                sTime = arrorder[1, 0];
            }
            else if (arrorder[0, 0] == "-1")
            {
                returnstr[0] = "-1";
                returnstr[1] = "create_checktask.GetOrdercode,汇总失败,生成单号1出错:" + arrorder[0, 1] + " sql语句" + strdatetime;
                return returnstr;
            }

            string Lsno = string.Empty;//流水号
            // Reads characters 12-16 of today's highest code for this warehouse. After "Z" and the
            // eight date digits, those are the serial digits when the warehouse code is two
            // characters long.
            strdatetime = "select top 1 isnull((substring(ordercode,12,5)) ,'0') from wh_stockcheck_ordercode where warehousecode = '" + p_warehousecode.Replace("'", "''") + "' and orderdate =convert(varchar(10),getdate(),120) order by ordercode desc";
            string[,] strOrderID = _WMSService._QueryData(strdatetime, DBNo);
            if (strOrderID[0, 0] == "0")
            {
                Lsno = strOrderID[1, 0];
                // Adds 100001 and drops the leading digit. For example, serial 00007 becomes
                // 100008 and then 00008. Serial 99999 gives 200000, which wraps to 00000.
                int sno = Convert.ToInt32(Lsno);
                sno += 100001;//流水号
                Lsno = Convert.ToString(sno).Substring(1, 5);
            }
            else if (strOrderID[0, 0] == "1")
            {
                // No code exists yet for this warehouse today, so the serial starts at 00001.
                Lsno = "00001";
            }
            else if (strOrderID[0, 0] == "-1")
            {
                returnstr[0] = "-1";
                returnstr[1] = "create_checktask.GetOrdercode,汇总失败,生成单号2出错:" + strOrderID[0, 1] + " sql语句" + strdatetime;
                return returnstr;
            }

            string OrderCode = "Z" + p_warehousecode.Trim() + sTime.Trim() + Lsno.Trim();
            // Storing the code now makes it the highest code the next call reads for the same
            // warehouse and day.
            string strSql = "insert into wh_stockcheck_ordercode (warehousecode,ordercode,orderdate) values('" + p_warehousecode.Replace("'", "''") + "','" + OrderCode.Replace("'", "''") + "',convert(varchar(10),getdate(),120))";
            string[] returnSql = _WMSService.ExecSQL(strSql, DBNo);
            // Only a "-1" reply is treated as a failure; any other reply goes on to return the
            // code.
            if (returnSql[0] == "0")
            {
            }
            else if (returnSql[0] == "-1")
            {
                returnstr[0] = "-1";
                returnstr[1] = "create_checktask.GetOrdercode,汇总失败,生成单号3出错:" + returnSql[1] + " sql语句" + strdatetime;
                return returnstr;
            }

            // Success reply: the new order code in slot 1.
            returnstr[0] = "0";
            returnstr[1] = OrderCode;
            return returnstr;
        }
    }
}
