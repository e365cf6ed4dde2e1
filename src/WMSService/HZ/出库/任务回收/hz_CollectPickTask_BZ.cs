/*
 * Runs one reclamation pass over sowing pick tasks for a single warehouse, guarded by a
 * per-warehouse summary lock. DoHZ reads the lock row and refuses to run while it shows Y.
 * Otherwise it takes the lock through SetLock and reads a control status from strategy 055. It
 * then works in three stages: one update that closes qualifying clflag Y detail lines, a grouped
 * pass that closes whole groups of status-3 tasks with zero picknum and frees their pallets, and a
 * per-order pass that sets detail and order statuses and frees sowing positions according to
 * outtype. Writes are committed per group or per order rather than as one unit, so an error return
 * leaves earlier commits in place. Every return after the lock is taken releases it first, and
 * each result is a two-element array of a status code and a message.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using WMSService;
using System.Data.Odbc;

namespace WMSService.HZ.出库.任务回收
{
    /// <summary>
    /// _DBNo and lockNum are assigned here without being declared, and SetLock, GetPointInfo,
    /// GetSm_StrategyInfoNew_Only and getErrorRowNow are called unqualified, so all of them are
    /// members inherited from HzTemplet.
    /// </summary>
    public class hz_CollectPickTask_BZ : HzTemplet
    {
        /// <summary>
        /// Passed together with the exception's stack trace to getErrorRowNow in every message
        /// built from a caught exception in this method.
        /// </summary>
        private string FileName = "hz_CollectPickTask_BZ.cs";

        /// <summary>
        /// Returns a two-element array in which [0] is a status code and [1] is a message. Code 0
        /// means success and 2 means another run is active or the work finished but unlocking
        /// failed. Code 1 covers refusals such as an empty warehouse code, a missing lock row or a
        /// missing order, plus some failures in the control status 1 branch. Code -1 means a query,
        /// update or exception error. Arrays returned by SetLock and GetSm_StrategyInfoNew_Only are
        /// passed back unchanged.
        /// </summary>
        public String[] DoHZ(string p_warehousecode, string DBNo, string Language)
        {
            // Set first because both connection blocks below open their connections from _DBNo
            // rather than from the DBNo parameter.
            _DBNo = DBNo;
            string[] ret = new string[2];
            string sql = string.Empty;
            // Receives the status column of the lock row. Only the value Y stops the run as
            // already in progress.
            string HZisRunning = "N";
            // Filled from the strategy lookup and read only in the outtype 4 branch. There the
            // values 0, 1 and 2 choose how lines are taken down, and any other value leaves those
            // lines untouched.
            string controlstatus = string.Empty;
            // Set to the same lock code 08 that the lock query filters on, before SetLock is first
            // called.
            lockNum = "08";//播种汇总锁
            try
            {
                // An empty warehouse code ends the call with code 1 before any query runs or any
                // lock is taken. A null code does not equal string.Empty, so it continues to the
                // queries.
                if (p_warehousecode == string.Empty)
                {
                    ret[0] = "1";
                    ret[1] = GetPointInfo("Public_WarehouseCodeNotEmpty", Language, DBNo);
                    return ret;
                }
                // 1.第一段代码判断播种汇总锁的情况

                sql = "select status from sm_hzlock where lockcode ='08' and warehousecode =?";
                // The code reads _QueryData's result as a grid whose cell [0,0] is a status: 0
                // when rows were found, 1 when none were found, and -1 on error with the reason in
                // [0,1]. Data rows start at row 1. Every [0,0] test in this method follows this
                // convention.
                string[,] hzlockdata = _WMSService._QueryData(sql, DBNo, p_warehousecode);
                // No lock row exists for this warehouse, so the run is refused with code 1 and a
                // localized message. Nothing has been locked yet.
                if (hzlockdata[0, 0] == "1")
                {
                    ret[0] = "1"; ret[1] = GetPointInfo("Sys_BZCKHSNoExist", Language, DBNo);
                    return ret;
                }
                if (hzlockdata[0, 0] == "-1")
                {
                    ret[0] = "-1"; ret[1] = "查询播种出库回收的汇总控制状态出错,sql语句:" + sql + " 原因:" + hzlockdata[0, 1];
                    return ret;
                }
                // Takes the status column of the first returned row. If several lock rows matched,
                // only the first one counts.
                HZisRunning = hzlockdata[1, 0];
                // A status of Y means another run is in progress, so the call returns code 2
                // without touching the lock. For example, status Y gives ret = {2, the
                // Sys_IsRunning message}.
                if (HZisRunning == "Y")
                {
                    ret[0] = "2"; ret[1] = GetPointInfo("Sys_IsRunning", Language, DBNo);
                    return ret;
                }

                //置锁
                string[] aaa = SetLock(p_warehousecode, true, DBNo);
                // If taking the lock fails, SetLock's own array is returned as it is and no unlock
                // is attempted, because this call never held the lock.
                if (aaa[0] != "0")
                {
                    return aaa;
                }
                // Looks up strategy 055 for the warehouse. On success, element 1 carries the
                // control status used later. On failure, the lock is released and the lookup's own
                // array is returned.
                string[] getsm = GetSm_StrategyInfoNew_Only(p_warehousecode, "055", DBNo, Language);
                if (getsm[0] != "0")
                {
                    SetLock(p_warehousecode, false, DBNo);
                    return getsm;
                }

                controlstatus = getsm[1];

                //划零的播种明细，所属播种任务均已完成且订单没有播种数量的，状态改为5
                string[] sqls1 = new string[1];
                // Moves clflag Y detail lines at status 0 to 5 when two conditions both hold.
                // First, no clflag Y task header with the same pickcode in this warehouse is still
                // short of status 5. Second, the line's order has no clflag Y line with outnum
                // above 0. For example, if order A's lines belong to pick P1 whose headers are all
                // at 5 and every outnum is 0, its status-0 lines become 5. If one header of P1 is
                // still at 3, or one line of A has outnum 2, A is left unchanged.
                sqls1[0] = "update wh_pickbz_b set orderstatus ='5' where warehousecode ='" + p_warehousecode + "' and orderstatus ='0' and clflag ='Y' " +
                            " and pickcode not in(select pickcode from wh_pickbz_h where warehousecode ='" + p_warehousecode + "' and taskstatus <>'5' and clflag ='Y') " +
                            " and ordercode not in(select ordercode from wh_pickbz_b where warehousecode ='" + p_warehousecode + "' and outnum>0 and clflag ='Y')";
                // ExecSQLS runs the one-statement batch. A first element other than 0 is treated
                // as failure: the lock is released and the reason from element 1 is added to the
                // message.
                string[] aajja = _WMSService.ExecSQLS(sqls1, DBNo);
                if (aajja[0] != "0")
                {
                    SetLock(p_warehousecode, false, DBNo);
                    ret[0] = "-1";
                    ret[1] = "处理零货全部划零失败,sql语句:" + sqls1[0] + " 原因:" + aajja[1];
                    return ret;
                }

                #region 1. 播种整组的回收
                //先查找taskstatus ='3',picknum全部为0的整组播种任务。

                using (OdbcConnection _myconn2 = _WMSService.OpenConnection(_DBNo))
                {
                    // If OpenConnection returns null, the whole group stage is skipped without an
                    // error and the method moves on to the per-order stage.
                    if (_myconn2 != null)
                    {
                        _myconn2.Open();
                        using (OdbcConnEx odex2 = new OdbcConnEx(_myconn2))
                        {
                            try
                            {
                                // Finds groupno and tpalletcode pairs whose task headers in this
                                // warehouse all have taskstatus 3 (MIN and MAX both 3) and whose
                                // picknum totals 0. For example, a pair with three tasks at status
                                // 3 and picknum 0, 0, 0 qualifies. If one of those tasks is at
                                // status 4, MAX becomes 4 and the pair is left alone.
                                sql = "select groupno,tpalletcode,SUM(picknum)AS pick from wh_pickbz_h " +
                                                    "where warehousecode ='" + p_warehousecode + "' " +
                                                    "group by groupno ,tpalletcode having SUM(picknum)=0 and MIN(taskstatus)='3' and MAX(taskstatus)='3' ";
                                List<Hashtable> ls5 = odex2.QueryData(sql);
                                // QueryData returning null is treated as a query failure. An empty
                                // list means no pair qualifies and the stage does nothing.
                                if (ls5 == null)
                                {
                                    SetLock(p_warehousecode, false, DBNo);
                                    _myconn2.Close();
                                    ret[0] = "-1"; ret[1] = "查询播种整组划零信息失败，sql语句" + sql;
                                    return ret;
                                }
                                if (ls5.Count == 0)
                                {
                                    //没有数据，不处理
                                }
                                else
                                {
                                    //有数据，处理，即当前业务下的播种组有整组划零的情况
                                    foreach (Hashtable ha in ls5)
                                    {
                                        // Both column values go through _pf.IfNull before being
                                        // placed into the update statements.
                                        string groupno = _pf.IfNull(ha["groupno"]);
                                        string tpalletcode = _pf.IfNull(ha["tpalletcode"]);

                                        try
                                        {
                                            // Each pair gets its own transaction covering both
                                            // updates, so a pair's tasks and its pallet change
                                            // together. Pairs committed before a failing pair stay
                                            // committed when the method returns.
                                            odex2.BeginTraction();
                                            //播种任务直接划零
                                            odex2.commandText = "update wh_pickbz_H set taskstatus = '5' where  groupno ='" + groupno + "' and tpalletcode ='" + tpalletcode + "' and warehousecode ='" + p_warehousecode + "'";
                                            // Sets every task header of the pair in this warehouse
                                            // to 5, matching on groupno and tpalletcode. When the
                                            // grouping query read them, all of these headers were
                                            // at status 3.
                                            odex2.ExecuteScalar();

                                            //释放播种组
                                            odex2.commandText = "update bd_palletinfo set usestatus = '0' where palletcode ='" + tpalletcode + "' ";
                                            // Frees the pallet by setting usestatus to 0. This
                                            // statement matches on palletcode alone.
                                            odex2.ExecuteScalar();

                                            odex2.Commit();
                                        }
                                        catch (Exception err)
                                        {
                                            // Rolls back the failing pair, then releases the lock
                                            // and closes the connection before returning -1. The
                                            // message names the group and the pallet.
                                            odex2.Rollback();
                                            SetLock(p_warehousecode, false, DBNo);
                                            _myconn2.Close();
                                            ret[0] = "-1";
                                            ret[1] = "播种整组划零状态改为5，执行失败，播种组号" + groupno + ",托盘号"
                                                + tpalletcode + ",抛出异常:" + getErrorRowNow(err.StackTrace, FileName)
                                                + "\r\n 错误信息:" + err.Message;
                                            return ret;
                                        }
                                    }
                                }
                            }
                            catch (Exception err)
                            {
                                // Catches errors thrown outside the per-pair transaction, such as
                                // from QueryData. It releases the lock and returns -1.
                                SetLock(p_warehousecode, false, DBNo);
                                _myconn2.Close();
                                ret[0] = "-1";
                                ret[1] = "播种划零失败,抛出异常:" + getErrorRowNow(err.StackTrace, FileName) + "\r\n 错误信息:" + err.Message;
                                return ret;
                            }
                        }
                    }
                }
                #endregion
                
                #region 
                // Opens a second connection for the per-order stage. As before, a null connection
                // skips the stage, and the method can still report success.
                using (OdbcConnection _myconn = _WMSService.OpenConnection(_DBNo))
                {
                    if (_myconn != null)
                    {
                        _myconn.Open();
                        using (OdbcConnEx odex = new OdbcConnEx(_myconn))
                        {
                            try
                            {
                                // Collects each distinct ordercode and outtype pair that still has
                                // a detail line at status 0 or 1. An order whose lines carry two
                                // outtypes appears once for each outtype.
                                sql = "select distinct ordercode,outtype from wh_pickbz_b where warehousecode = '" + p_warehousecode + "' and orderstatus in('0','1') ";
                                List<Hashtable> ls = odex.QueryData(sql);
                                if (ls == null)
                                {
                                    SetLock(p_warehousecode, false, DBNo);
                                    _myconn.Close();
                                    ret[0] = "-1"; ret[1] = "生成下墙任务，查询播种明细中状态为0和1的信息失败，sql语句:" + sql;
                                    return ret;
                                }

                                // An empty list leaves nothing to do, and the method goes on to
                                // release the lock.
                                if (ls.Count == 0)
                                {
                                    //不处理
                                }
                                else
                                {
                                    // Each order is handled on its own, and its writes are
                                    // committed per order. An error on one order returns after
                                    // earlier orders' changes have been committed.
                                    foreach (Hashtable ha in ls)
                                    {
                                        string ordercode = _pf.IfNull(ha["ordercode"]);
                                        string outtype = _pf.IfNull(ha["outtype"]);

                                        // Outtype 1 or empty is skipped. Values other than 2, 3
                                        // and 4 match no branch and are skipped as well.
                                        if (outtype.Equals("1") || outtype.Equals(""))//类型为1或为空不处理
                                        {
                                            continue;
                                        }
                                        else if (outtype.Equals("2"))//自营E店标准流程
                                        {
                                            // Looks for any task header of this order that is not
                                            // yet at 5, found through the order's hdcodeb_ID
                                            // values. Status 0 (rows found) means work is still
                                            // open, so the order is skipped. Only the results 0
                                            // and 1 are acted on, so an error result also leaves
                                            // the order unchanged.
                                            sql = "select id from wh_pickbz_h where  hdcodeb_ID in(select hdcodeb_ID from wh_pickbz_b where warehousecode ='" + p_warehousecode + "' " +
                                                "and ordercode = '" + ordercode + "') and warehousecode = '" + p_warehousecode + "' and taskstatus not in('5') ";

                                            string[,] openTask = _WMSService._QueryData(sql, odex);

                                            if (openTask[0, 0] == "0")
                                            {
                                                continue;
                                            }
                                            else if (openTask[0, 0] == "1")
                                            {
                                                //2. 未关闭任务为零。检查已经关闭的任务。
                                                sql = "select id from wh_pickbz_h where  hdcodeb_ID in(select hdcodeb_ID from wh_pickbz_b where warehousecode ='" + p_warehousecode + "' " +
                                                "and ordercode = '" + ordercode + "' ) and warehousecode = '" + p_warehousecode + "' and taskstatus ='5'";

                                                // With no open tasks, looks for closed ones. Status
                                                // 1 therefore means the order has no task header at
                                                // all, open or closed, and in that case the detail
                                                // lines and the order header both move to L. When
                                                // closed tasks exist (status 0), nothing is written.
                                                string[,] closedTask = _WMSService._QueryData(sql, odex);

                                                if (closedTask[0, 0] == "1")
                                                {
                                                    try
                                                    {
                                                        odex.BeginTraction();
                                                        // This update has no status filter, so every line of
                                                        // the order in this warehouse becomes L whatever its
                                                        // current status. so_order_h's ustatus moves to L in
                                                        // the same transaction.
                                                        odex.commandText = "update wh_pickbz_b set orderstatus ='L'  where warehousecode = '" + p_warehousecode + "' and ordercode ='" + ordercode + "'";
                                                        odex.ExecuteScalar();
                                                        odex.commandText = "update so_order_h set ustatus ='L' where  warehousecode = '" + p_warehousecode + "' and ordercode ='" + ordercode + "'";
                                                        odex.ExecuteScalar();

                                                        odex.Commit();
                                                    }
                                                    catch (Exception err)
                                                    {
                                                        // On failure, releases the lock and rolls back the
                                                        // order's transaction. It then closes the connection
                                                        // and returns -1 with the ordercode.
                                                        SetLock(p_warehousecode, false, DBNo);
                                                        odex.Rollback();
                                                        _myconn.Close();
                                                        ret[0] = "-1";
                                                        ret[1] = "摘果+播种,相当于整单划零，没有摘果任务,修改订单状态和播种明细为划零状态失败,播种单号" + ordercode + ":" + getErrorRowNow(err.StackTrace, FileName) + "\r\n 错误信息:" + err.Message;
                                                        return ret;
                                                    }
                                                }
                                                else if (closedTask[0, 0] == "0")
                                                {
                                                    //3. 已经关闭任务为零，未关闭任务为零，则一定是划零了。
                                                }
                                            }
                                        }
                                        else if (outtype.Equals("3"))//B2B批发订单流程
                                        {
                                            // Same open-task check as for outtype 2: any header
                                            // not at 5 means the order is still in progress, so it
                                            // is skipped.
                                            sql = "select id from wh_pickbz_h where  hdcodeb_ID in(select hdcodeb_ID from wh_pickbz_b where warehousecode ='" + p_warehousecode + "' " +
                                                "and ordercode = '" + ordercode + "') and warehousecode = '" + p_warehousecode + "' and taskstatus not in('5') ";

                                            string[,] openTask = _WMSService._QueryData(sql, odex);

                                            if (openTask[0, 0] == "0")
                                            {
                                                continue;
                                            }
                                            else if (openTask[0, 0] == "1")
                                            {
                                                //2. 未关闭任务为零。检查已经关闭且有发货数量的任务。
                                                sql = "select id from wh_pickbz_h where  hdcodeb_ID in(select hdcodeb_ID from wh_pickbz_b where warehousecode ='" + p_warehousecode + "' " +
                                                "and ordercode = '" + ordercode + "' ) and warehousecode = '" + p_warehousecode + "' and taskstatus ='5' and fhnum >0";

                                                // Unlike outtype 2, this closed-task check also
                                                // requires fhnum above 0. Status 1 means no closed
                                                // task shipped anything, whether or not closed tasks
                                                // exist, and the order then frees its sowing
                                                // position and moves to L. For example, two closed
                                                // tasks with fhnum 0 give status 1 and the order is
                                                // released. One closed task with fhnum 3 gives
                                                // status 0 and nothing is written.
                                                string[,] closedTask = _WMSService._QueryData(sql, odex);
                                                //释放播种位，修改播种明细和订单状态为划零

                                                if (closedTask[0, 0] == "1")
                                                {
                                                    // The position release and both L updates share one
                                                    // transaction, so the position, the lines and the
                                                    // order header change together or not at all.
                                                    try
                                                    {
                                                        odex.BeginTraction();
                                                        // Sets bd_bzwareinfo.status to 0 for the bzwareno
                                                        // taken from the single row returned by top 1 over
                                                        // the order's lines. If the order's lines sit at
                                                        // several positions, this statement frees only that
                                                        // one.
                                                        odex.commandText = "update bd_bzwareinfo set status ='0' where warehousecode ='" + p_warehousecode +
                                                            "' and bzwarecode = (select top 1 bzwareno from wh_pickbz_b where warehousecode = '"
                                                            + p_warehousecode + "' and ordercode ='" + ordercode + "')";
                                                        odex.ExecuteScalar();
                                                        odex.commandText = "update wh_pickbz_b set orderstatus ='L'  where warehousecode = '" + p_warehousecode + "' and ordercode ='" + ordercode + "'";
                                                        odex.ExecuteScalar();
                                                        odex.commandText = "update so_order_h set ustatus ='L' where  warehousecode = '" + p_warehousecode + "' and ordercode ='" + ordercode + "'";
                                                        odex.ExecuteScalar();

                                                        odex.Commit();

                                                    }
                                                    catch (Exception err)
                                                    {
                                                        SetLock(p_warehousecode, false, DBNo);
                                                        odex.Rollback();
                                                        _myconn.Close();
                                                        ret[0] = "-1";
                                                        ret[1] = "摘果+摘果,相当于整单划零，没有摘果任务,释放播种位，修改单据和播种明细状态为划零,播种单号"
                                                            + ordercode + "：" + getErrorRowNow(err.StackTrace, FileName)
                                                            + "\r\n 错误信息:" + err.Message;
                                                        return ret;
                                                    }
                                                }
                                                else if (closedTask[0, 0] == "0")
                                                {
                                                    //4. 已经关闭任务为零。未关闭任务为零，则一定是划零了。不用再做腾位处理
                                                }
                                            }
                                        }
                                        else if (outtype.Equals("4"))
                                        {// 目前逻辑是 订单类型是4时 ： 摘果+零货播种模式, 只执行播种无摘果， 不考虑二次摘果。
                                            //1. 先检查wh_pickbz_h中taskstatus <> '5' 的任务.
                                            sql = "select id from wh_pickbz_h where  hdcodeb_ID in(select hdcodeb_ID from wh_pickbz_b where warehousecode ='" + p_warehousecode + "' " +
                                                "and ordercode = '" + ordercode + "' and clflag ='Y') and warehousecode = '" + p_warehousecode + "' and taskstatus not in('5') and clflag ='Y'";

                                            // Outtype 4 is handled in two stages that run one
                                            // after the other for the same order. This first stage
                                            // looks only at clflag Y lines and headers. Any clflag
                                            // Y header not at 5 skips the whole order, including
                                            // the second stage, through continue.
                                            string[,] openTask = _WMSService._QueryData(sql, odex);

                                            if (openTask[0, 0] == "0")
                                            {
                                                continue;
                                            }
                                            // 播种任务已经全部关闭
                                            else if (openTask[0, 0] == "1")
                                            {
                                                //2. 未关闭任务为零。检查已经关闭的任务。
                                                sql = "select id from wh_pickbz_h where  hdcodeb_ID in(select hdcodeb_ID from wh_pickbz_b where warehousecode ='" + p_warehousecode + "' " +
                                                "and ordercode = '" + ordercode + "' and clflag ='Y') and warehousecode = '" + p_warehousecode + "' and taskstatus ='5' and clflag ='Y'";

                                                // With no open clflag Y tasks, checks for closed
                                                // ones. Status 1 (none found) writes nothing here
                                                // and the order falls through to the second stage.
                                                // An error result from either this query or the
                                                // open-task query also falls through.
                                                string[,] closedTask = _WMSService._QueryData(sql, odex);

                                                if (closedTask[0, 0] == "1")
                                                {
                                                }
                                                else if (closedTask[0, 0] == "0")
                                                {
                                                    // Closed clflag Y tasks exist, so this looks for
                                                    // clflag Y lines still at 0 or 1 with outnum above
                                                    // 0, meaning lines with a sown quantity waiting to
                                                    // be taken down. Status 1 (none) writes nothing.
                                                    // Status 0 applies the control status branches
                                                    // below.
                                                    sql = "select hdcodeb_ID from wh_pickbz_b where warehousecode ='" + p_warehousecode + "' " +
                                                        "and ordercode = '" + ordercode + "' and outnum >0 and clflag ='Y' and orderstatus in('0','1')";

                                                    string[,] sownDetail = _WMSService._QueryData(sql, odex);

                                                    if (sownDetail[0, 0] == "1")
                                                    {
                                                    }
                                                    else if (sownDetail[0, 0] == "0")
                                                    {
                                                        // Any exception the inner handlers do not catch,
                                                        // such as one from _QueryData, reaches the catch
                                                        // below. That catch rolls back, releases the lock
                                                        // and returns -1.
                                                        try
                                                        {
                                                            //控制状态为0时，无论订单是否缺货，均正常下墙
                                                            if (controlstatus == "0")
                                                            {
                                                                // Control status 0: every clflag Y line of the order
                                                                // still at 0 or 1 moves to 2, whether or not it is
                                                                // short. Because the filter repeats orderstatus 0 or
                                                                // 1, lines already past those statuses are not
                                                                // touched.
                                                                sql = "update wh_pickbz_b set orderstatus ='2'  where warehousecode = '" + p_warehousecode + "' and ordercode ='" + ordercode + "' and clflag ='Y' and orderstatus in('0','1')";

                                                                try
                                                                {
                                                                    odex.BeginTraction();
                                                                    odex.commandText = sql;
                                                                    odex.ExecuteScalar();

                                                                    odex.Commit();
                                                                }
                                                                catch (Exception err)
                                                                {
                                                                    SetLock(p_warehousecode, false, DBNo);
                                                                    odex.Rollback();
                                                                    _myconn.Close();
                                                                    ret[0] = "-1";
                                                                    ret[1] = "摘果+整件摘果零货播种；只考虑播种的情况，不考虑二次摘果；无论订单是否缺货，均正常下墙，复核，修改播种明细状态为2失败:" + getErrorRowNow(err.StackTrace, FileName) + "\r\n 错误信息:" + err.Message;
                                                                    return ret;
                                                                }
                                                            }
                                                            //控制状态为1时，有缺货的订单化零，无缺货的正常下墙
                                                            if (controlstatus == "1")
                                                            {
                                                                // Control status 1: a line is short when ordernum
                                                                // exceeds outnum; for example, ordernum 10 with
                                                                // outnum 7 is short. Status 0 (a short line exists)
                                                                // moves the order's open clflag Y lines to q. Status
                                                                // 1 (no shortage) moves them to 2. An error returns
                                                                // code 1 with the reason.
                                                                sql = "select ordercode from wh_pickbz_b where warehousecode = '" + p_warehousecode + "' and ordercode ='" + ordercode + "' and ordernum>outnum and clflag ='Y' and orderstatus in('0','1') ";

                                                                string[,] shortDetail = _WMSService._QueryData(sql, odex);

                                                                if (shortDetail[0, 0] == "0")
                                                                {
                                                                    sql = "update wh_pickbz_b set orderstatus ='q'  where warehousecode = '" + p_warehousecode + "' and ordercode ='" + ordercode + "' and clflag ='Y' and orderstatus in('0','1')";

                                                                    try
                                                                    {
                                                                        odex.BeginTraction();
                                                                        odex.commandText = sql;
                                                                        odex.ExecuteScalar();

                                                                        odex.Commit();
                                                                    }
                                                                    catch (Exception err)
                                                                    {
                                                                        SetLock(p_warehousecode, false, DBNo);
                                                                        odex.Rollback();
                                                                        _myconn.Close();
                                                                        ret[0] = "-1";
                                                                        ret[1] = "摘果+整件摘果零货播种；只考虑播种的情况，不考虑二次摘果；有缺货的订单就化零，修改订单状态为缺货化零,修改播种明细状态为q失败:" + getErrorRowNow(err.StackTrace, FileName) + "\r\n 错误信息:" + err.Message;
                                                                        return ret;
                                                                    }
                                                                }
                                                                else if (shortDetail[0, 0] == "1")
                                                                {
                                                                    try
                                                                    {
                                                                        odex.BeginTraction();
                                                                        odex.commandText = "update wh_pickbz_b set orderstatus ='2'  where warehousecode = '" + p_warehousecode + "' and ordercode ='" + ordercode + "' and clflag ='Y' and orderstatus in('0','1')";
                                                                        odex.ExecuteScalar();

                                                                        odex.Commit();
                                                                    }
                                                                    catch (Exception err)
                                                                    {
                                                                        // A failure on the no-shortage update returns code
                                                                        // 1, not -1, with a generic failure message.
                                                                        SetLock(p_warehousecode, false, DBNo);
                                                                        odex.Rollback();
                                                                        _myconn.Close();
                                                                        ret[0] = "1";
                                                                        ret[1] = "汇总失败," + getErrorRowNow(err.StackTrace, FileName) + "\r\n 错误信息:" + err.Message;
                                                                        return ret;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // Covers the -1 result of the shortage query. It
                                                                    // releases the lock and closes the connection before
                                                                    // returning.
                                                                    SetLock(p_warehousecode, false, DBNo);
                                                                    _myconn.Close();
                                                                    ret[0] = "1";
                                                                    ret[1] = "查询播种任务失败：" + shortDetail[0, 1];
                                                                    return ret;
                                                                }
                                                            }
                                                            //控制状态为2时，有缺货的订单按订单类型处理：B2B正常下墙，B2C化零下墙
                                                            if (controlstatus == "2")
                                                            {
                                                                // Control status 2 runs the same shortage query.
                                                                // With a shortage, the order header's mtype decides:
                                                                // 2 moves the lines to q and any other value moves
                                                                // them to 2. Without a shortage, the lines go to 2.
                                                                // For example, ordernum 5, outnum 4 and mtype 2 give
                                                                // q, while the same shortage with mtype 1 gives 2.
                                                                sql = "select ordercode from wh_pickbz_b where warehousecode = '" + p_warehousecode + "' and ordercode ='" + ordercode + "' and ordernum>outnum and clflag ='Y' and orderstatus in('0','1')";

                                                                string[,] shortDetail = _WMSService._QueryData(sql, odex);

                                                                if (shortDetail[0, 0] == "0")
                                                                {
                                                                    // mtype is read from the first matching so_order_h
                                                                    // row, found by ordercode and warehouse.
                                                                    sql = "select mtype from so_order_h where ordercode = '" + ordercode + "' and warehousecode= '" + p_warehousecode + "'";
                                                                    string[,] orderType = _WMSService._QueryData(sql, odex);

                                                                    if (orderType[0, 0] == "0")
                                                                    {
                                                                        // The error messages label mtype 2 as the B2C case
                                                                        // taken down as zeroed (q), and other values as the
                                                                        // B2B case taken down normally (2).
                                                                        if (orderType[1, 0] == "2")
                                                                        {
                                                                            sql = "update wh_pickbz_b set orderstatus ='q'  where warehousecode = '" + p_warehousecode + "' and ordercode ='" + ordercode + "' and clflag ='Y' and orderstatus in('0','1') ";

                                                                            try
                                                                            {
                                                                                odex.BeginTraction();
                                                                                odex.commandText = sql;
                                                                                odex.ExecuteScalar();

                                                                                odex.Commit();
                                                                            }
                                                                            catch (Exception err)
                                                                            {
                                                                                SetLock(p_warehousecode, false, DBNo);
                                                                                odex.Rollback();
                                                                                _myconn.Close();
                                                                                ret[0] = "-1";
                                                                                ret[1] = " B2C订单化零下墙 orderstatus ='q',修改播种明细状态为q失败:" + getErrorRowNow(err.StackTrace, FileName) + "\r\n 错误信息:" + err.Message;
                                                                                return ret;
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            sql = "update wh_pickbz_b set orderstatus ='2'  where warehousecode = '" + p_warehousecode + "' and ordercode ='" + ordercode + "' and clflag ='Y' and orderstatus in('0','1')";

                                                                            try
                                                                            {
                                                                                odex.BeginTraction();
                                                                                odex.commandText = sql;
                                                                                odex.ExecuteScalar();

                                                                                odex.Commit();
                                                                            }
                                                                            catch (Exception err)
                                                                            {
                                                                                SetLock(p_warehousecode, false, DBNo);
                                                                                odex.Rollback();
                                                                                _myconn.Close();
                                                                                ret[0] = "-1";
                                                                                ret[1] = "B2B订单正常下墙 orderstatus ='2',修改播种明细状态为2失败" + getErrorRowNow(err.StackTrace, FileName) + "\r\n 错误信息:" + err.Message;
                                                                                return ret;
                                                                            }
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        // Status 1 means no order header was found, which
                                                                        // returns code 1 naming the ordercode. Any other
                                                                        // status is a query error and returns -1 with the
                                                                        // query and reason.
                                                                        if (orderType[0, 0] == "1")
                                                                        {
                                                                            SetLock(p_warehousecode, false, DBNo);
                                                                            _myconn.Close();
                                                                            ret[0] = "1";
                                                                            ret[1] = "订单" + ordercode + "不存在";
                                                                            return ret;
                                                                        }
                                                                        SetLock(p_warehousecode, false, DBNo);
                                                                        _myconn.Close();
                                                                        ret[0] = "-1";
                                                                        ret[1] = "有缺货情况下：判断订单类型 B2B正常下墙，B2C化零下墙,查询so_order_h的mtype失败,sql语句:" + sql + " 原因:" + orderType[0, 1];
                                                                        return ret;
                                                                    }
                                                                }
                                                                else if (shortDetail[0, 0] == "1")
                                                                {
                                                                    // No short line was found, so the open clflag Y
                                                                    // lines go to 2 regardless of mtype.
                                                                    sql = "update wh_pickbz_b set orderstatus ='2'  where warehousecode = '" + p_warehousecode + "' and ordercode ='" + ordercode + "' and clflag ='Y' and orderstatus in('0','1')";

                                                                    try
                                                                    {
                                                                        odex.BeginTraction();
                                                                        odex.commandText = sql;
                                                                        odex.ExecuteScalar();

                                                                        odex.Commit();
                                                                    }
                                                                    catch (Exception err)
                                                                    {
                                                                        SetLock(p_warehousecode, false, DBNo);
                                                                        odex.Rollback();
                                                                        _myconn.Close();
                                                                        ret[0] = "-1";
                                                                        ret[1] = "无缺货情况，正常下墙，修改播种明细状态为2失败  " + getErrorRowNow(err.StackTrace, FileName) + "\r\n 错误信息:" + err.Message;
                                                                        return ret;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    SetLock(p_warehousecode, false, DBNo);
                                                                    _myconn.Close();
                                                                    ret[0] = "-1";
                                                                    ret[1] = "B2B正常下墙和B2C缺货化零,查询播种任务失败,sql语句:" + sql + " 原因:" + shortDetail[0, 1];
                                                                    return ret;
                                                                }
                                                            }
                                                        }
                                                        catch (Exception err)
                                                        {
                                                            SetLock(p_warehousecode, false, DBNo);
                                                            odex.Rollback();
                                                            _myconn.Close();
                                                            ret[0] = "-1";
                                                            ret[1] = "只考虑播种的情况，不考虑二次摘果，汇总失败，抛出异常:" + getErrorRowNow(err.StackTrace, FileName) + "\r\n 错误信息:" + err.Message;
                                                            return ret;
                                                        }
                                                    }
                                                }
                                            }

                                            // Second stage for outtype 4, reached unless the first
                                            // stage hit a continue or returned. The open-task
                                            // check is repeated over all of the order's headers,
                                            // clflag Y or not. Any open header skips the order,
                                            // and an error returns -1 with the query and reason.
                                            sql = "select id from wh_pickbz_h where  hdcodeb_ID in(select hdcodeb_ID from wh_pickbz_b where warehousecode ='" + p_warehousecode + "' " +
                                                "and ordercode = '" + ordercode + "' ) and warehousecode = '" + p_warehousecode + "' and taskstatus not in('5') ";

                                            string[,] openTaskAll = _WMSService._QueryData(sql, odex);

                                            if (openTaskAll[0, 0] == "0")
                                            {
                                                continue;
                                            }
                                            else if (openTaskAll[0, 0] == "1")
                                            {
                                                //未关闭任务为零。检查已经关闭的任务。
                                                sql = "select id from wh_pickbz_h where  hdcodeb_ID in(select hdcodeb_ID from wh_pickbz_b where warehousecode ='" + p_warehousecode + "' " +
                                                "and ordercode = '" + ordercode + "') and warehousecode = '" + p_warehousecode + "' and taskstatus ='5'";

                                                // With nothing open, status 1 here means the order
                                                // has no headers at all. Its sowing position is then
                                                // freed and its lines and header move to L.
                                                string[,] closedTaskAll = _WMSService._QueryData(sql, odex);

                                                if (closedTaskAll[0, 0] == "1")
                                                {
                                                    try
                                                    {
                                                        odex.BeginTraction();
                                                        // This position lookup is limited to clflag Y lines.
                                                        // The outtype 3 lookup and the later one in this
                                                        // branch take any line of the order.
                                                        odex.commandText = "update bd_bzwareinfo set status ='0' where warehousecode ='" + p_warehousecode + "' and bzwarecode = (select top 1 bzwareno from wh_pickbz_b where warehousecode = '" + p_warehousecode + "' and ordercode ='" + ordercode + "' and clflag ='Y')";
                                                        odex.ExecuteScalar();
                                                        odex.commandText = "update wh_pickbz_b set orderstatus ='L'  where warehousecode = '" + p_warehousecode + "' and ordercode ='" + ordercode + "'";
                                                        odex.ExecuteScalar();
                                                        odex.commandText = "update so_order_h set ustatus ='L' where  warehousecode = '" + p_warehousecode + "' and ordercode ='" + ordercode + "'";
                                                        odex.ExecuteScalar();

                                                        odex.Commit();
                                                    }
                                                    catch (Exception err)
                                                    {
                                                        SetLock(p_warehousecode, false, DBNo);
                                                        odex.Rollback();
                                                        _myconn.Close();
                                                        ret[0] = "-1";
                                                        ret[1] = "播种明细划零，释放播种位，修改订单" + ordercode + "播种明细和订单状态为划零失败，抛出异常" + getErrorRowNow(err.StackTrace, FileName) + "\r\n 错误信息:" + err.Message;
                                                        return ret;
                                                    }
                                                }
                                                else if (closedTaskAll[0, 0] == "0")
                                                {
                                                    //没关闭任务，整件零件摘果完，播种任务生成了，播种任务关闭。
                                                    sql = "select hdcodeb_id from wh_pickbz_b where warehousecode ='" + p_warehousecode + "' " +
                                                          "and ordercode = '" + ordercode + "' and clflag ='N'";

                                                    // Closed headers exist. Any clflag N line on the
                                                    // order makes it skip the remaining steps, and only
                                                    // when there are none does processing continue. An
                                                    // error result returns -1.
                                                    string[,] pickDetail = _WMSService._QueryData(sql, odex);

                                                    if (pickDetail[0, 0] == "0")
                                                    {
                                                        continue;
                                                    }
                                                    else if (pickDetail[0, 0] == "1")
                                                    {

                                                    }
                                                    else
                                                    {
                                                        SetLock(p_warehousecode, false, DBNo);
                                                        odex.Rollback();
                                                        _myconn.Close();
                                                        ret[0] = "-1";
                                                        ret[1] = "查询clflag=N的播种明细失败，sql语句:" + sql + " 原因:" + pickDetail[0, 1];
                                                        return ret;
                                                    }
                                                    // Looks for any line of the order, at any status or
                                                    // clflag, with outnum above 0. Status 1 (nothing
                                                    // sown) frees the position and moves the lines and
                                                    // header to L, while status 0 writes nothing. If the
                                                    // first stage has just moved sown clflag Y lines to
                                                    // 2 or q, those lines still have outnum above 0, so
                                                    // this query returns 0 and the L update does not
                                                    // overwrite them.
                                                    sql = "select hdcodeb_ID from wh_pickbz_b where warehousecode ='" + p_warehousecode + "' " +
                                                          "and ordercode = '" + ordercode + "' and outnum >0";

                                                    string[,] sownAll = _WMSService._QueryData(sql, odex);
                                                    //没有零货播种，释放播种位，修改播种明细和订单状态为划零
                                                    if (sownAll[0, 0] == "1")
                                                    {
                                                        try
                                                        {
                                                            odex.BeginTraction();
                                                            // Same position release as for outtype 3, choosing
                                                            // the bzwareno from any line of the order through
                                                            // top 1.
                                                            odex.commandText = "update bd_bzwareinfo set status ='0' where warehousecode ='" + p_warehousecode +
                                                                "' and bzwarecode = (select top 1 bzwareno from wh_pickbz_b where warehousecode = '"
                                                                + p_warehousecode + "' and ordercode ='" + ordercode + "')";
                                                            odex.ExecuteScalar();
                                                            odex.commandText = "update wh_pickbz_b set orderstatus ='L'  where warehousecode = '" +
                                                                p_warehousecode + "' and ordercode ='" + ordercode + "'";
                                                            odex.ExecuteScalar();
                                                            odex.commandText = "update so_order_h set ustatus ='L' where  warehousecode = '" +
                                                                p_warehousecode + "' and ordercode ='" + ordercode + "'";
                                                            odex.ExecuteScalar();

                                                            odex.Commit();
                                                        }
                                                        catch (Exception err)
                                                        {
                                                            SetLock(p_warehousecode, false, DBNo);
                                                            odex.Rollback();
                                                            _myconn.Close();
                                                            ret[0] = "-1";
                                                            ret[1] = "释放播种位，修改订单" + ordercode + "状态和播种明细状态位划零失败，抛出异常:" + getErrorRowNow(err.StackTrace, FileName) + "\r\n 错误信息:" + err.Message;
                                                            return ret;
                                                        }
                                                    }
                                                    else if (sownAll[0, 0] == "0")
                                                    {
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                SetLock(p_warehousecode, false, DBNo);
                                                _myconn.Close();
                                                ret[0] = "-1";
                                                ret[1] = "查询播种任务失败：sql语句:" + sql + " 原因:" + openTaskAll[0, 1];
                                                return ret;
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception err)
                            {
                                // Catches anything thrown in the per-order stage outside the inner
                                // handlers. It releases the lock and returns -1 without calling
                                // Rollback.
                                SetLock(p_warehousecode, false, DBNo);
                                _myconn.Close();
                                ret[0] = "-1";
                                ret[1] = "生成下墙任务,汇总失败,抛出异常:" + getErrorRowNow(err.StackTrace, FileName) + "\r\n 错误信息:" + err.Message;
                                return ret;
                            }
                        }
                    }
                }
                #endregion
                //解锁
                string[] ass = SetLock(p_warehousecode, false, DBNo);
                // Reaching this point means every stage finished. The result is code 0 only if
                // releasing the lock also succeeds.
                if (ass[0] == "0")
                {
                    ret[0] = "0"; ret[1] = "汇总成功";
                }
                else
                {
                    // The summary work is already done at this point, so an unlock failure is
                    // reported as code 2 with SetLock's message rather than as an error.
                    ret[0] = "2"; ret[1] = "汇总成功,但回改Lock信息发生错误:" + ass[1];
                }
            }
            catch (Exception err)
            {
                // Outer handler for anything thrown from the empty-code check onward. It calls
                // SetLock to release the lock whatever stage was reached and returns -1.
                SetLock(p_warehousecode, false, DBNo);
                ret[0] = "-1"; ret[1] = "播种回收,汇总失败,抛出异常:" + getErrorRowNow(err.StackTrace, FileName) + "\r\n 错误信息:" + err.Message;
            }
            // On the normal path this returns the result set after the lock release. After the
            // outer catch it returns the -1 result.
            return ret;
        }
    }
}
