/*
 * Finds items in one warehouse that need restocking and records them in wh_replenish_incode, then
 * calls create_replenish_order to build the replenishment tasks. The candidates are items stocked
 * in storage locations with replenishstatus '1' and freezestatus '0'. A row in sm_hzlock, keyed by
 * lock code "07" and warehouse, keeps two runs from overlapping: status "Y" means a run is in
 * progress. DoHZ sets that lock before scanning and clears it before returning on error paths and
 * before the hand-off. Results are two-element string arrays, with a status code first and a
 * message second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Odbc;


namespace WMSService.HZ.订单补货
{
    /// <summary>
    /// 汇总补货任务 定时生成补货任务
    /// </summary>
    public class create_replenish_time : HzTemplet
    {
        /// <summary>
        /// Passed with the exception stack trace to getErrorRowNow when a failure is logged.
        /// </summary>
        private string FileName = "create_replenish_time.cs";

        public create_replenish_time()
        {
        }
        private string s007 = string.Empty;
        private string s011 = string.Empty;
        /// <summary>
        /// Copies of DoHZ's arguments; inside DoHZ the parameters with the same names shadow these
        /// fields.
        /// </summary>
        private string p_warehousecode = string.Empty;
        private string p_ownercode = string.Empty;
        /// <summary>
        /// Runs the item queries on the shared connection and computes replenishment quantities
        /// through GetReplenishQty.
        /// </summary>
        private WmsImpl api = new WmsImpl();

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. a'b becomes
        /// a''b; null becomes an empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        /// <summary>
        /// 执行
        /// </summary>
        /// <returns></returns>
        public string[] DoHZ(string p_warehousecode, string p_ownercode, string DBNo, string Language)
        {
            string[] doReturn = new string[2];
            this.p_warehousecode = p_warehousecode;
            this.p_ownercode = p_ownercode;

            string sSQL = string.Empty;

            int rowIndex = 0;

            // Lock code "07" selects this job's row in sm_hzlock.
            lockNum = "07";
            string lockStatus = "N";
            try
            {
                _DBNo = DBNo;
                sSQL = string.Empty;
                #region 参数校验
                // Only an empty string is rejected here; a null warehouse code passes this check.
                if (p_warehousecode == string.Empty)
                {
                    doReturn[0] = "1";
                    doReturn[1] = "仓库号不能为空";
                    return doReturn;
                }

                sSQL = "select status from sm_hzlock where lockcode ='" + SqlText(lockNum) + "' and warehousecode ='" + SqlText(p_warehousecode) + "' ";
                string[,] vArrLockStatus = _WMSService._QueryData(sSQL, DBNo);
                // In the _QueryData result, cell [0,0] holds the status and data starts at row 1;
                // status "1" is reported as a missing lock row, and "-1" carries the error text in
                // [0,1].
                if (vArrLockStatus[0, 0] == "1")
                {
                    doReturn[0] = "1";
                    doReturn[1] = "缺少补货任务汇总的控制状态sm_hzlock--" + lockNum + ",请检查";
                    return doReturn;
                }
                else if (vArrLockStatus[0, 0] == "-1")
                {
                    doReturn[0] = "1";
                    doReturn[1] = "查询补货任务汇总的控制状态出错,原因:" + vArrLockStatus[0, 1];
                    return doReturn;
                }
                lockStatus = vArrLockStatus[1, 0];
                // A "Y" lock returns code "2" rather than "1", so a caller can tell "already
                // running" apart from a failure.
                if (lockStatus == "Y")
                {
                    doReturn[0] = "2";
                    doReturn[1] = "后台正在汇总补货任务。。。。。。。。。";
                    return doReturn;
                }
                // The lock is taken before any work; if setting it fails, its result is returned
                // unchanged.
                string[] getLockStatus = SetLock(p_warehousecode, true, DBNo);
                if (getLockStatus[0] != "0")
                {
                    return getLockStatus;
                }

                #endregion
                using (OdbcConnection conn = _WMSService.OpenConnection(_DBNo))
                {
                    // With a null connection the scan is skipped, and control goes straight to
                    // releasing the lock and creating orders.
                    if (conn != null)
                    {
                        conn.Open();
                        using (OdbcConnEx icon = new OdbcConnEx(conn))
                        {
                            try
                            {

                                List<string> sqls = new List<string>();

                                // Returns each distinct item once, with its minnum and ownercode
                                // read from one matching bd_inventory_property row for this
                                // warehouse.
                                sSQL = " select distinct invcode,(select top 1 minnum from bd_inventory_property where warehousecode = '" + SqlText(p_warehousecode) + "' and  invcode = a.invcode),  (select top 1 ownercode from bd_inventory_property where warehousecode = '" + SqlText(p_warehousecode) + "' and  invcode = a.invcode) from wh_stock a,bd_storageinfo b   where a.warehousecode = b.warehousecode and a.warehousecode = '" + SqlText(p_warehousecode) + "' and a.storagecode = b.storagecode and isnull(b.replenishstatus,'') = '1' and b.freezestatus = '0'";

                                string[,] vArrExecute = api._QueryData(sSQL, icon);
                                if (vArrExecute[0, 0] == "0")
                                {
                                    for (int i = 1; i < vArrExecute.GetLength(0); i++)
                                    {
                                        string invcode = vArrExecute[i, 0];
                                        // A minimum that is missing or not numeric counts as 0.
                                        decimal minqty = _pf.IsNumber(vArrExecute[i, 1]) ? decimal.Parse(vArrExecute[i, 1]) : 0;
                                        string ownercode = vArrExecute[i, 2];

                                        // Skips items that already have an open (status '0')
                                        // replenish record, so repeated runs do not add
                                        // duplicates.
                                        sSQL = "select invcode from wh_replenish_incode where warehousecode = '" + SqlText(p_warehousecode) + "' and invcode = '" + SqlText(invcode) + "' and status = '0'";
                                        if (icon.IfExists(sSQL)) { continue; }

                                        // Skips items that still have a move task, not in status
                                        // '3' or 'X', heading to a location with replenishstatus
                                        // '2'.
                                        sSQL = "select top 1 invCode from wh_task_movegoods a, bd_storageinfo b where a.warehousecode = b.warehousecode and a.warehousecode='" + SqlText(p_warehousecode) + "' and a.nstoragecode = b.storagecode and a.status not in ('3','X') and b.replenishstatus = '2' and a.invcode = '" + SqlText(invcode) + "'";
                                        if (icon.IfExists(sSQL)) { continue; }
                                        // Skips items with a pending (status '0') in-stock record
                                        // at a location with replenishstatus '2'.
                                        sSQL = "select top 1 invCode from wh_instock a, bd_storageinfo b where a.warehousecode = b.warehousecode and a.warehousecode='" + SqlText(p_warehousecode) + "' and a.storagecode = b.storagecode and a.status ='0' and b.replenishstatus = '2' and a.invcode = '" + SqlText(invcode) + "'";
                                        if (icon.IfExists(sSQL)) { continue; }

                                        // Called with DBNo, not the open connection; a result of
                                        // "0" skips the item, "A" queues an insert, and any other
                                        // value also moves on to the next item.
                                        string[] vReplenish = this.api.GetReplenishQty(p_warehousecode, invcode, minqty, DBNo);
                                        if (vReplenish[0] == "0") { continue; }
                                        if (vReplenish[0] == "A")
                                        {
                                            // Producenum and storagecode are left blank, and
                                            // hztime uses the database server's time; status '0'
                                            // makes the check above skip this item on later runs.
                                            sSQL = "insert into wh_replenish_incode (warehousecode,invcode,ownercode,producenum,storagecode,hztime,status) values ('" + SqlText(p_warehousecode) + "','" + SqlText(invcode) + "','" + SqlText(ownercode) + "','','',getdate(),'0')";

                                            sqls.Add(sSQL);
                                            continue;
                                        }
                                    }
                                    // All queued inserts run in one call after the loop; if it
                                    // fails, the lock is released and Exec is returned, unless
                                    // releasing the lock fails, in which case that error is
                                    // returned instead.
                                    string[] Exec = icon.ExecSQLS(sqls.ToArray());
                                    if (Exec[0] == "0")
                                    {
                                    }
                                    else
                                    {
                                        string[] getLockStatus2 = SetLock(p_warehousecode, false, DBNo);
                                        if (getLockStatus2[0] != "0")
                                        {
                                            return getLockStatus2;
                                        }
                                        return Exec;
                                    }
                                }
                                // On a query error the lock is released without checking the
                                // result of that call.
                                if (vArrExecute[0, 0] == "-1")
                                {
                                    SetLock(p_warehousecode, false, DBNo);
                                    doReturn[0] = "-1";
                                    doReturn[1] = vArrExecute[0, 1];
                                    return doReturn;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Rolls back the connection's work and releases the lock before
                                // logging the exception.
                                icon.Rollback();
                                SetLock(p_warehousecode, false, DBNo);
                                doReturn[0] = "1";
                                doReturn[1] = "汇总失败";
                                InLog("汇总失败,抛出异常", getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, "", DBNo);
                                return doReturn;
                            }

                        }

                    }
                }
                // If releasing the lock fails, the method returns that error and no orders are
                // created.
                string[] getLockStatus1 = SetLock(p_warehousecode, false, DBNo);
                if (getLockStatus1[0] != "0")
                {
                    return getLockStatus1;
                }

                #region 执行汇总完成生成补货任务
                create_replenish_order a = new create_replenish_order();
                // Only the warehouse code is passed on; the owner code given to this method is
                // not.
                return a.DoHZ(p_warehousecode, string.Empty, "", "1", DBNo, Language);
                #endregion

            }
            catch (Exception ex)
            {
                // The outer handler covers failures outside the connection block, such as the lock
                // query or SetLock throwing.
                string[] getLockStatus1 = SetLock(p_warehousecode, false, DBNo);
                if (getLockStatus1[0] != "0")
                {
                    return getLockStatus1;
                }
                doReturn[0] = "1";
                doReturn[1] = "汇总失败";

                InLog("汇总失败,抛出异常", getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, "", DBNo);
            }

            // Reached only after the outer handler, and returns code "1" with the failure message.
            return doReturn;



        }

    }
}
