/*
 * Runs one batch pass over the outbound pick data of a single warehouse. It loads strategy values,
 * clears zero stock and fills empty pinyin codes, then checks the sm_hzlock row with lockcode '02'
 * and sets it through SetLock so that two runs do not overlap. Strategy 015 then picks one of
 * three ways to move WH_PICK rows from taskstatus '3' to '4': through recheck tasks in
 * WH_RECHECKTASK, or directly. All taskstatus '4' rows are then written back to so_order_b.outnum
 * and so_order_preprocess_b and set to '5'. Last, unused pallets are released and the lock is
 * cleared.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.Odbc;
using WMSService;

namespace WMSService.HZ.出库.任务回收
{
    /// <summary>
    /// 出库-复核任务回改
    /// </summary>
    public class hz_CollectPickTask : HzTemplet
    {
        /// <summary>
        /// Passed to getErrorRowNow with the stack trace, so that exception messages name this file
        /// together with the failing location.
        /// </summary>
        private string FileName = "hz_CollectPickTask.cs";

        /// <summary>
        /// 执行汇总
        /// </summary>
        /// <param name="p_warehousecode">仓库代码</param>
        /// <param name="DBNo">数据库连接序号</param>
        /// <returns>string--0:汇总成功;string--1:错误信息</returns>
        public string[] DoHZ(string p_warehousecode, string DBNo,string Language)
        {
            // Single quotes are doubled because the code is pasted into SQL string literals below.
            // A null code stays null.
            p_warehousecode = p_warehousecode == null ? null : p_warehousecode.Replace("'", "''");
            // Kept in the instance field because the OpenConnection calls further down read _DBNo,
            // while the other calls pass DBNo directly.
            _DBNo = DBNo;
            string[] msg = new string[2];
            string sqlStr = String.Empty;
            // Set from the sm_hzlock status column. The value "Y" makes the method stop with code
            // "2".
            string WMSSTATUS = "N";

            // Matches the lockcode '02' that the sm_hzlock query below filters on.
            lockNum = "02";

            // Must run before the strategy lookups below, which read sm_StrategyInfo. Any result
            // whose first element is not "0" goes back to the caller unchanged.
            string[] reSM_Strategy = GetSm_StrategyInfo(p_warehousecode, string.Empty, DBNo, Language);

            if (reSM_Strategy[0] != "0")
            {
                return reSM_Strategy;
            }
            try
            {
                // Checked only after the strategy load, and before any SQL is run for the
                // warehouse.
                if (p_warehousecode == string.Empty)
                {
                    msg[0] = "1";
                    msg[1] = this.GetPointInfo("Public_WarehouseCodeNotEmpty", Language, DBNo);
                    return msg;
                }

                // Strategy 015 chooses the branch below: "0" builds and settles recheck tasks, "2"
                // runs the clflag-split path, and any other non-empty value sends taskstatus '3'
                // rows straight to '4'. An empty value stops the run with code "1".
                string 出库任务类型 = _pf.GetDictionaryValue(sm_StrategyInfo, "015");
                if (出库任务类型.Trim().Length == 0)
                {
                    msg[0] = "1";
                    msg[1] = string.Format(this.GetPointInfo("Public_clNotFound", Language, DBNo), "015");
                    return msg;
                }

                // Strategy 070 is read only in the "0" branch. "1" groups recheck tasks without
                // tpalletcode and waits until a whole pickcode has no open rows; any other value
                // groups per tpalletcode.
                string 汇总方式 = _pf.GetDictionaryValue(sm_StrategyInfo, "070");
                if (汇总方式.Trim().Length == 0)
                {
                    msg[0] = "1";
                    msg[1] = string.Format(this.GetPointInfo("Public_clNotFound", Language, DBNo), "070");
                    return msg;
                }
                // An empty strategy 099 is treated as "1". Only "0" adds the mtype<>'2' filter
                // held in sqlBillType.
                string 回收不需要复核的订单客户类型 = _pf.GetDictionaryValue(sm_StrategyInfo, "099");
                if (回收不需要复核的订单客户类型.Trim().Length == 0)
                {
                    回收不需要复核的订单客户类型 = "1";
                }

                List<string> sqls = new List<string>();
                string _sql = string.Empty;
                //删除0的库存
                _sql = "update bd_palletinfo set usestatus='0' where  palletcode in( select  palletcode from wh_stock where num=0 and tasknum=0) ";
                sqls.Add(_sql);
                _sql = "delete from wh_stock where  num=0 and tasknum=0";
                sqls.Add(_sql);
                // A first element other than "0" counts as failure. The lock has not been taken
                // yet, so this return does no unlock.
                string[] s = _WMSService.ExecSQLS(sqls.ToArray(),DBNo);
                if (s[0] != "0")
                {
                    msg[0] = "-1";
                    msg[1] = "处理零库存信息失败，原因:" + s[1];
                    return msg;
                }



                sqls = new List<string>();
                _sql = string.Empty;
                //生成客户拼音码
                _sql = "update bd_customerinfo set   pym=  dbo.trim(dbo.fn_GetPy(custname)  ) where isnull(pym,'') ='' ";
                sqls.Add(_sql);
                //生成货品拼音码
                _sql = "update bd_inventoryinfo set   pym=  dbo.trim(dbo.fn_GetPy(invname)  ) where isnull(pym,'') =''";
                sqls.Add(_sql);
                s = _WMSService.ExecSQLS(sqls.ToArray(),DBNo);
                if (s[0] != "0")
                {
                    msg[0] = "-1";
                    msg[1] = "拼音码处理失败，原因:" + s[1];
                    return msg;
                }


                // Reads the lock row for this warehouse. The lockcode must stay in step with
                // lockNum set above.
                sqlStr = String.Format(@"select status from sm_hzlock where lockcode ='02' and warehousecode ='{0}'", p_warehousecode);

                // _QueryData returns a 2-D array. [0,0] holds a status: "1" is treated as no row
                // found, "-1" as a query error with the reason in [0,1], and anything else means
                // data starts at row 1.
                string[,] reLock = _WMSService._QueryData(sqlStr,DBNo);

                if (reLock[0, 0] == "1")
                {
                    msg[0] = "1";
                    msg[1] = "缺少出库回收的汇总控制状态sm_hzlock--02,请检查";
                    return msg;
                }
                if (reLock[0, 0] == "-1")
                {
                    msg[0] = "-1";
                    msg[1] = "查询出库回收的汇总控制状态出错,sql语句:" + sqlStr + " 原因:" + reLock[0, 1];
                    return msg;
                }
                else
                {
                    // The status column of the first data row. "Y" means another run holds the
                    // lock, so the method returns "2" and leaves the lock alone.
                    WMSSTATUS = reLock[1, 0];

                    if (WMSSTATUS == "Y")
                    {
                        msg[0] = "2";
                        msg[1] = "后台正在汇总。。。。。。。。。";
                        return msg;
                    }
                }

                //设置锁
                string[] reSetLock = SetLock(p_warehousecode, true, DBNo);
                if (reSetLock[0] != "0")
                {
                    return reSetLock;
                }

                // Orders in ustatus '2' whose lines sum to outnum 0 are set to 'L'. The next two
                // statements copy the 'L' and 'X' header states onto so_order_h_receive rows still
                // in 'H'. The array order matters, because sqlHeader reads the 'L' values that the
                // first statement writes.
                sqlStr = "update so_order_h set ustatus ='L' where ordercode in(  select a.ordercode from so_order_h a,so_order_b b where a.ordercode = b.ordercode and warehousecode ='" + p_warehousecode + "' and ustatus ='2'  group by a.ordercode  having SUM(outnum) =0  ) and warehousecode ='" + p_warehousecode + "'";
                string sqlHeader = "update so_order_h_receive set ustatus='L' where ordercode in (select ordercode from so_order_h where ustatus='L' and warehousecode ='" + p_warehousecode + "') and ustatus='H' and warehousecode ='" + p_warehousecode + "'";
                string sqlHeaderTemp = "update so_order_h_receive set ustatus='X' where ordercode in (select ordercode from so_order_h where ustatus='X' and warehousecode ='" + p_warehousecode + "') and ustatus='H' and warehousecode ='" + p_warehousecode + "'";
                string[] sqlsOrder = _WMSService.ExecSQLS(new string[] { sqlStr, sqlHeader, sqlHeaderTemp}, DBNo);
                if (sqlsOrder[0] != "0")
                {
                    SetLock(p_warehousecode, false, DBNo);
                    msg[0] = "-1";
                    msg[1] = "处理单据拣选数据及化零数据失败，原因:" + sqlsOrder[1];
                    return msg;
                }
                //对未使用的任务归为完成
                sqlStr = "update WH_PICK set fhnum=0 ,taskstatus='4',fhtaskstatus='Y'  where warehousecode = '"
                       + p_warehousecode
                       + "' and taskstatus='3' and picknum = 0  ";
                string[] reModifySta = _WMSService.ExecSQLS(new string[] { sqlStr }, DBNo);
                // Only an exact "-1" is treated as failure here, unlike the checks for "0"
                // elsewhere.
                if (reModifySta[0].Equals("-1"))
                {
                    SetLock(p_warehousecode, false, DBNo);
                    msg[0] = "-1";
                    msg[1] = "汇总出错,拣选信息状态由3更新为4失败，sql语句:" + sqlStr + " 原因:" + reModifySta[1];
                    return msg;
                }
                //app的任务已经全部回收或者取消掉的电子标签拣选单据   自动回改成 回收状态（3）
                sqlStr = @"update wh_pick set taskstatus = '3' where hzdate >=CONVERT(varchar(10),GETDATE()-15,120) and pickcode in(  select distinct pickcode from wh_pick where hzdate >=CONVERT(varchar(10),GETDATE()-15,120) and dpsstatus = 'Y'  group by pickcode having count( distinct taskstatus) =1  ) and taskstatus = '2' and dpsstatus = 'Y'";
                // This uses the single-statement ExecSQL, and any first element other than "0" is
                // treated as failure.
                string[] reDpsPickUpdateTaskStatus = _WMSService.ExecSQL(sqlStr, DBNo);
                if (reDpsPickUpdateTaskStatus[0] != "0")
                {
                    SetLock(p_warehousecode, false, DBNo);
                    msg[0] = "-1";
                    msg[1] = "汇总出错,电子标签任务回收失败，sql语句:" + sqlStr + "原因:" + reDpsPickUpdateTaskStatus[1];
                    return msg;
                }
                //处理拣选生成的复核任务
                List<string> sqlList = new List<string>();
                // Appended to the WHERE clauses below. It stays empty unless strategy 099 is "0".
                string sqlBillType = string.Empty;
                if (回收不需要复核的订单客户类型 == "0")
                {
                    sqlBillType = " and mtype<>'2'";
                }
                // The "0" branch adds recheck tasks for bill types with fhflag 'Y', closes fhflag
                // 'N' types directly, and then pushes the quantities of finished recheck tasks
                // back onto the pick rows.
                if (出库任务类型 == "0")//拆分出库
                {
                    // With "1", a pickcode only produces tasks once none of its rows is still in
                    // taskstatus m, 0, 1 or 2. Tasks are grouped without pallet, so the palletcode
                    // column is left out of the insert.
                    if (汇总方式.Equals("1"))
                    {
                        // Pick rows with the same pickcode, customer, item, batch fields, bill
                        // type, platform and owner are summed into one task with fhnum 0 and
                        // status '1'. Groups whose picknum sums to 0 are skipped. Example: rows
                        // with picknum 3 and 5 become one task with picknum 8.
                        sqlStr = "insert into WH_RECHECKTASK (warehouseCode,pickcode,pickdate,custCode,invCode,producenum,producedate,expirydate,tasknum,picknum,fhnum, status, fhtype,billtype,platcode,ownercode,groupno,producenum_in,producenum_Pro,producenum_supplier) "
                            + " select warehouseCode,pickcode,convert(varchar(10),getdate(),120),custCode,invCode,producenum,producedate,expirydate,sum(tasknum),sum(picknum),0,'1',0,billtype,platcode,ownercode,'',producenum_in,producenum_Pro,producenum_supplier  from WH_PICK  "
                            + " where warehouseCode = '" + p_warehousecode + "' and taskstatus='3' and pickcode not in (select pickcode from wh_pick where taskstatus in ('m','0','1','2')) and fhtaskstatus='N' and billtype in(select billid from bd_billtype_b where billtype in('S','T') and fhflag ='Y') "
                            + sqlBillType
                            + " group by warehouseCode,pickcode,custCode,invCode,producenum,producedate,expirydate,billtype,platcode,ownercode,producenum_in,producenum_Pro,producenum_supplier   having sum(picknum) <>0 ";
                        sqlList.Add(sqlStr);

                        // Marks the rows just grouped with fhtaskstatus 'Y' so that the next run
                        // does not insert them again. Its WHERE clause must match the insert's,
                        // and it runs after the insert in the same ExecSQLS batch.
                        sqlStr = "update wh_pick set fhtaskstatus='Y' where warehouseCode = '" + p_warehousecode 
                            + "' and  taskstatus='3' and pickcode not in (select pickcode from wh_pick where taskstatus in ('m','0','1','2'))  and fhtaskstatus='N' and billtype in(select billid from bd_billtype_b where billtype in('S','T') and fhflag ='Y')"+sqlBillType;
                        sqlList.Add(sqlStr);
                    }
                    else
                    {
                        // Same as the insert above, but tpalletcode is part of the grouping key
                        // and is stored as palletcode, and there is no check for open rows. One
                        // task is made per pallet per group.
                        sqlStr = "insert into WH_RECHECKTASK (warehouseCode,pickcode,pickdate,custCode,palletcode,invCode,producenum,producedate,expirydate,tasknum,picknum,fhnum, status, fhtype,billtype,platcode,ownercode,groupno,producenum_in,producenum_Pro,producenum_supplier) "
                            + " select warehouseCode,pickcode,convert(varchar(10),getdate(),120),custCode,tpalletcode,invCode,producenum,producedate,expirydate,sum(tasknum),sum(picknum),0,'1',0,billtype,platcode,ownercode,'',producenum_in,producenum_Pro,producenum_supplier  from WH_PICK  "
                            + " where warehouseCode = '" + p_warehousecode + "' and taskstatus='3' and fhtaskstatus='N' and billtype in(select billid from bd_billtype_b where billtype in('S','T') and fhflag ='Y')"
                            + sqlBillType
                            + " group by warehouseCode,pickcode,custCode,tpalletcode,invCode,producenum,producedate,expirydate,billtype,platcode,ownercode,producenum_in,producenum_Pro,producenum_supplier   having sum(picknum) <>0 ";
                        sqlList.Add(sqlStr);

                        // Mirrors the insert's filter, so only the rows that were just turned into
                        // tasks are marked 'Y'.
                        sqlStr = "update wh_pick set fhtaskstatus='Y' where warehouseCode = '" + p_warehousecode + "' and  taskstatus='3' and fhtaskstatus='N' and billtype in(select billid from bd_billtype_b where billtype in('S','T') and fhflag ='Y')" + sqlBillType;
                        sqlList.Add(sqlStr);
                    }
                    try
                    {
                        // A result other than "0" releases the lock and returns "-1" with the
                        // reason from ExecSQLS.
                        string[] re = _WMSService.ExecSQLS(sqlList.ToArray(), DBNo);
                        if (re[0] != "0")
                        {
                            SetLock(p_warehousecode, false, DBNo);
                            msg[0] = "-1";
                            msg[1] = "RF拣选复核任务生成及回收,需要复核的单据类型生成复核任务失败,原因:" + re[1];
                            return msg;
                        }
                    }
                    catch (Exception)
                    {
                    }


                    // Bill types with fhflag 'N' need no recheck. Their rows are set to
                    // fhnum=picknum and taskstatus '4' in one step.
                    sqlStr = "update WH_PICK set fhnum=picknum ,taskstatus='4',fhtaskstatus='Y'  where warehousecode = '" + p_warehousecode + "' and taskstatus='3'  and billtype in(select billid from bd_billtype_b where billtype in('S','T') and fhflag ='N') " + sqlBillType;
                    string[] reModifyStatus = _WMSService.ExecSQLS(new string[] { sqlStr }, DBNo);
                    if (reModifyStatus[0].Equals("-1"))
                    {
                        SetLock(p_warehousecode, false, DBNo);
                        msg[0] = "-1";
                        msg[1] = "RF拣选复核任务生成及回收,不需要复核的单据类型，直接处理成已复核失败,原因:" + reModifyStatus[1];
                        return msg;
                    }


                    // A second, explicit connection is used so that each recheck task can get its
                    // own transaction. If OpenConnection returns null, this whole block is skipped
                    // and the run goes on to the write-back.
                    using (OdbcConnection conn = _WMSService.OpenConnection(_DBNo))
                    {
                        if (conn != null)
                        {
                            //打开连接
                            conn.Open();
                            //创建数据库操作对象 
                            using (OdbcConnEx connEx = new OdbcConnEx(conn))
                            {
                                try
                                {
                                    // Holds the part of the current task's fhnum that has not yet
                                    // been given to pick rows.
                                    decimal taskNum = 0;
                                    //获取所有拣货复核完成的数据
                                    sqlStr = "select id,ownercode, pickcode,invcode,palletcode,producenum,expirydate,producedate, fhnum,producenum_in,producenum_Pro,producenum_supplier  from WH_RECHECKTASK  where warehousecode = '" + p_warehousecode + "' and status ='2' ";

                                    // The code treats null as a query failure and an empty list as
                                    // no work to do.
                                    List<Hashtable> PickTasks = connEx.QueryData(sqlStr);
                                    if (PickTasks == null)
                                    {
                                        conn.Close();
                                        SetLock(p_warehousecode, false, DBNo);
                                        msg[0] = "-1";
                                        msg[1] = "查询状态为2的复核任务失败，sql语句:" + sqlStr;
                                        return msg;
                                    }
                                    if (PickTasks.Count == 0)
                                    {

                                    }
                                    else
                                    {
                                        //回写拣选数据
                                        foreach (Hashtable ht in PickTasks)
                                        {
                                            //获取复核数据
                                            string recheckId = _pf.IfNull(ht["id"]);
                                            // These values are escaped again because they go back
                                            // into SQL literals. recheckId is pasted in without
                                            // quotes, as a bare number.
                                            string ownercode = _pf.IfNull(ht["ownercode"]).Replace("'", "''");
                                            string pickcode = _pf.IfNull(ht["pickcode"]).Replace("'", "''");
                                            string invcode = _pf.IfNull(ht["invcode"]).Replace("'", "''");
                                            string palletcode = _pf.IfNull(ht["palletcode"]).Replace("'", "''");
                                            string producenum = _pf.IfNull(ht["producenum"]).Replace("'", "''");
                                            string expirydate = _pf.IfNull(ht["expirydate"]).Replace("'", "''");
                                            string producedate = _pf.IfNull(ht["producedate"]).Replace("'", "''");
                                            // decimal.Parse runs outside the per-task try. A value
                                            // it cannot parse goes to the outer catch, which
                                            // unlocks and returns with no rollback, since no
                                            // transaction is open yet.
                                            decimal fhnum = decimal.Parse(_pf.IfNull(ht["fhnum"]));
                                            string producenum_in = _pf.IfNull(ht["producenum_in"]).Replace("'", "''");
                                            string producenum_Pro = _pf.IfNull(ht["producenum_Pro"]).Replace("'", "''");
                                            string producenum_supplier = _pf.IfNull(ht["producenum_supplier"]).Replace("'", "''");
                                            try
                                            {
                                                // One transaction per task. If a later task fails,
                                                // only that task is rolled back, and tasks already
                                                // committed stay.
                                                connEx.BeginTraction();
                                                // A task with fhnum 0 skips allocation but still
                                                // closes its pick rows and is marked '3'.
                                                if (fhnum > 0)
                                                {
                                                    //获取要复核的数量
                                                    taskNum = fhnum;
                                                    //查询未完成的数量
                                                    if (汇总方式.Equals("1"))
                                                    {
                                                        // Finds pick rows of the same group that still have
                                                        // picknum>fhnum, oldest ID first. The isnull
                                                        // comparisons make NULL and '' match on the batch
                                                        // fields.
                                                        sqlStr = "select ID,(picknum-fhnum)as leftnum from WH_PICK  where pickcode='"
                                                            + pickcode + "'  and invcode='" + invcode
                                                            + "' and isnull(producenum,'')=isnull('" + producenum
                                                            + "','') and  isnull(producedate,'')=isnull('"
                                                            + producedate + "','') and isnull(expirydate,'')=isnull('" + expirydate
                                                            + "','') and isnull(producenum_in,'')='"
                                                            + producenum_in + "' and isnull(producenum_Pro,'')='"
                                                            + producenum_Pro + "' and isnull(producenum_supplier,'')='"
                                                            + producenum_supplier + @"'  and ownercode='" + ownercode + "' and taskstatus='3' and fhtaskstatus ='Y' and picknum>fhnum order by ID ";
                                                    }
                                                    else
                                                    {
                                                        // Same lookup as above plus tpalletcode, matching
                                                        // the per-pallet grouping of this mode.
                                                        sqlStr = "select ID,(picknum-fhnum)as leftnum from WH_PICK  where pickcode='"
                                                            + pickcode + "'  and invcode='" + invcode
                                                            + "' and isnull(producenum,'')=isnull('" + producenum
                                                            + "','') and  isnull(producedate,'')=isnull('"
                                                            + producedate + "','') and isnull(expirydate,'')=isnull('" + expirydate
                                                            + "','') and isnull(producenum_in,'')='"
                                                            + producenum_in + "' and isnull(producenum_Pro,'')='"
                                                            + producenum_Pro + "' and isnull(producenum_supplier,'')='"
                                                            + producenum_supplier + @"' and ownercode='" + ownercode + "' and taskstatus='3'" + "and tpalletcode = '" + palletcode + "'" + @"  and fhtaskstatus ='Y' and picknum>fhnum order by ID ";
                                                    }
                                                    // A null result exits with the transaction still
                                                    // open. Closing the connection ends it.
                                                    List<Hashtable> Pick_s = connEx.QueryData(sqlStr);
                                                    if (Pick_s == null)
                                                    {
                                                        conn.Close();
                                                        SetLock(p_warehousecode, false, DBNo);
                                                        msg[0] = "-1";
                                                        msg[1] = "查询拣选数量与复核数量差值失败，sql语句:" + sqlStr;
                                                        return msg;
                                                    }
                                                    if (Pick_s.Count == 0)
                                                    {

                                                    }
                                                    else
                                                    {
                                                        // Greedy fill in ID order. Example: fhnum 10 with
                                                        // rows leftnum 4 and 8 gives the first row +4
                                                        // (taskNum 6) and the second +6 (taskNum 0).
                                                        // Quantity left over after the last row is not
                                                        // written anywhere.
                                                        foreach (Hashtable hp in Pick_s)
                                                        {
                                                            string pickId = _pf.IfNull(hp["ID"]);
                                                            decimal leftnum = decimal.Parse(_pf.IfNull(hp["leftnum"]));
                                                            // Checked at the top of each pass, so rows after the
                                                            // one that used up the quantity are left as they
                                                            // are.
                                                            if (taskNum == 0)
                                                            {
                                                                //若任务数量为0则退出循环
                                                                break;
                                                            }
                                                            //要复核的数量小于等于未复核数
                                                            if (taskNum <= leftnum)
                                                            {
                                                                // Adds the whole remainder to this row. isnull
                                                                // guards a null fhnum.
                                                                connEx.commandText = "update WH_PICK  set fhnum=isnull(fhnum,0) + " + taskNum + " where ID = " + pickId;
                                                                connEx.ExecuteScalar();
                                                                taskNum = 0;
                                                            }
                                                            else//要复核的数量大于未复核数
                                                            {
                                                                // Fills this row up to picknum and carries the rest
                                                                // to the next row.
                                                                connEx.commandText = "update WH_PICK  set fhnum=isnull(fhnum,0) + " + leftnum + " where ID = " + pickId;
                                                                connEx.ExecuteScalar();
                                                                taskNum = taskNum - leftnum;
                                                            }
                                                        }
                                                    }
                                                }
                                                //修改拣选状态
                                                if (汇总方式.Equals("1"))
                                                {
                                                    // Closes every row of the group from '3' to '4',
                                                    // fully rechecked or not. The cyflag statement after
                                                    // it filters on taskstatus '4', so it must run
                                                    // second.
                                                    connEx.commandText = "update WH_PICK set wh_pick.taskstatus='4' where wh_pick.pickcode= '" + pickcode + "'   and wh_pick.taskstatus='3'   and invcode='"
                                                                          + invcode + "' and ownercode='" + ownercode + "' and isnull(producenum,'')=isnull('" + producenum
                                                                          + "','') and  isnull(producedate,'')=isnull('"
                                                                          + producedate + "','') and isnull(expirydate,'')=isnull('" + expirydate
                                                                          + "','') and isnull(producenum_in,'')='"
                                                                          + producenum_in + "' and isnull(producenum_Pro,'')='"
                                                                          + producenum_Pro + "' and isnull(producenum_supplier,'')='"
                                                                          + producenum_supplier + "'";
                                                    connEx.ExecuteScalar();
                                                    // Rows just closed whose fhnum is still below
                                                    // picknum get cyflag 'Y', so shortfalls are marked
                                                    // on the pick rows.
                                                    connEx.commandText = "update WH_PICK set wh_pick.cyflag='Y' where wh_pick.pickcode= '" + pickcode + "'   and wh_pick.taskstatus='4'   and invcode='"
                                                                         + invcode + "' and ownercode='" + ownercode + "' and isnull(producenum,'')=isnull('" + producenum
                                                                         + "','') and  isnull(producedate,'')=isnull('"
                                                                         + producedate + "','') and isnull(expirydate,'')=isnull('" + expirydate
                                                                         + "','') and isnull(producenum_in,'')='"
                                                                         + producenum_in + "' and isnull(producenum_Pro,'')='"
                                                                         + producenum_Pro + "' and isnull(producenum_supplier,'')='"
                                                                         + producenum_supplier + "' and picknum>fhnum ";
                                                    connEx.ExecuteScalar();
                                                }
                                                else
                                                {
                                                    // Per-pallet version of the close. tpalletcode is
                                                    // added to the match so that only this task's pallet
                                                    // is affected.
                                                    connEx.commandText = "update WH_PICK set wh_pick.taskstatus='4' where wh_pick.pickcode= '" + pickcode + "'   and wh_pick.taskstatus='3'   and invcode='"
                                                                          + invcode + "' and tpalletcode = '" + palletcode+ "' and ownercode='" + ownercode + "' and isnull(producenum,'')=isnull('" + producenum
                                                                          + "','') and  isnull(producedate,'')=isnull('"
                                                                          + producedate + "','') and isnull(expirydate,'')=isnull('" + expirydate
                                                                          + "','') and isnull(producenum_in,'')='"
                                                                          + producenum_in + "' and isnull(producenum_Pro,'')='"
                                                                          + producenum_Pro + "' and isnull(producenum_supplier,'')='"
                                                                          + producenum_supplier + "'";
                                                    connEx.ExecuteScalar();
                                                    // Marks shortfall rows for this pallet only, after
                                                    // the close above.
                                                    connEx.commandText = "update WH_PICK set wh_pick.cyflag='Y' where wh_pick.pickcode= '" + pickcode + "'   and wh_pick.taskstatus='4'   and invcode='"
                                                                         + invcode + "' and tpalletcode = '" + palletcode + "' and ownercode='" + ownercode + "' and isnull(producenum,'')=isnull('" + producenum
                                                                         + "','') and  isnull(producedate,'')=isnull('"
                                                                         + producedate + "','') and isnull(expirydate,'')=isnull('" + expirydate
                                                                         + "','') and isnull(producenum_in,'')='"
                                                                         + producenum_in + "' and isnull(producenum_Pro,'')='"
                                                                         + producenum_Pro + "' and isnull(producenum_supplier,'')='"
                                                                         + producenum_supplier + @"' and picknum>fhnum ";
                                                    connEx.ExecuteScalar();
                                                }
                                                //复核任务更新成已完成
                                                connEx.commandText = "update WH_RECHECKTASK set status='3' where id = " + recheckId;
                                                connEx.ExecuteScalar();
                                                connEx.Commit();
                                            }
                                            catch (Exception ie)
                                            {

                                                // Undoes only the current task, releases the lock,
                                                // closes the connection and reports the location
                                                // through getErrorRowNow.
                                                connEx.Rollback();
                                                SetLock(p_warehousecode, false, DBNo);
                                                conn.Close();
                                                msg[0] = "-1";
                                                msg[1] = "汇总失败,抛出异常" + getErrorRowNow(ie.StackTrace, FileName) + "\r\n 错误信息:" + ie.Message;
                                                return msg;
                                            }
                                        }
                                    }



                                }
                                catch (Exception ie)
                                {

                                    SetLock(p_warehousecode, false, DBNo);
                                    conn.Close();
                                    msg[0] = "-1";
                                    msg[1] = "汇总失败,抛出异常" + getErrorRowNow(ie.StackTrace, FileName) + "\r\n 错误信息:" + ie.Message;
                                    return msg;
                                }

                            }
                        }
                    }

                }
                else if (出库任务类型 == "2")//整件出库
                {
                    // Runs first. Rows with a null clflag count as 'N' through isnull.
                    sqlStr = "update WH_PICK set fhnum=picknum ,taskstatus='4',fhtaskstatus='Y'  where warehousecode = '" + p_warehousecode 
                        + "' and taskstatus='3' and isnull(clflag,'N')='N' " + sqlBillType;
                    string[] reModifyStatus = _WMSService.ExecSQLS(new string[] { sqlStr }, DBNo);
                    if (reModifyStatus[0].Equals("-1"))
                    {
                        SetLock(p_warehousecode, false, DBNo);
                        msg[0] = "-1";
                        msg[1] = "整件不需要复核，修改拣选状态为4失败，sql语句:" + sqlStr + " 原因:" + reModifyStatus[1];
                        return msg;
                    }


                    // Always grouped per tpalletcode, which is stored as palletcode, and limited
                    // to clflag 'Y' rows. sqlList is still empty at this point, so it holds only
                    // this pair.
                    sqlStr = "insert into WH_RECHECKTASK (warehouseCode,pickcode,pickdate,custCode,palletcode,invCode,producenum,producedate,expirydate,tasknum,picknum,fhnum, status, fhtype,billtype,platcode,ownercode,groupno,producenum_in,producenum_Pro,producenum_supplier) "
                            + " select warehouseCode,pickcode,convert(varchar(10),getdate(),120),custCode,tpalletcode,invCode,producenum,producedate,expirydate,sum(tasknum),sum(picknum),0,'1',0,billtype,platcode,ownercode,'',producenum_in,producenum_Pro,producenum_supplier  from WH_PICK  "
                            + " where warehouseCode = '" + p_warehousecode + "' and taskstatus='3' and fhtaskstatus='N' and isnull(clflag,'N') ='Y' and billtype in(select billid from bd_billtype_b where billtype in('S','T') and fhflag ='Y')"
                            + sqlBillType
                            + " group by warehouseCode,pickcode,custCode,tpalletcode,invCode,producenum,producedate,expirydate,billtype,platcode,ownercode,producenum_in,producenum_Pro,producenum_supplier   having sum(picknum) <>0 ";
                    sqlList.Add(sqlStr);

                    // Marks the grouped rows 'Y' with the same filter, so that they are not
                    // inserted again on the next run.
                    sqlStr = "update wh_pick set fhtaskstatus='Y' where warehouseCode = '" + p_warehousecode + "' and  taskstatus='3' and fhtaskstatus='N' and isnull(clflag,'N') ='Y' and billtype in(select billid from bd_billtype_b where billtype in('S','T') and fhflag ='Y')" + sqlBillType;
                    sqlList.Add(sqlStr);

                    string[] re = _WMSService.ExecSQLS(sqlList.ToArray(), DBNo);
                    if (re[0] != "0")
                    {
                        SetLock(p_warehousecode, false, DBNo);
                        msg[0] = "-1";
                        msg[1] = "零货生成复核任务,需要复核的单据类型生成复核任务失败,原因:" + re[1];
                        return msg;
                    }


                    // Covers fhflag 'N' bill types whatever their clflag.
                    sqlStr = "update WH_PICK set fhnum=picknum ,taskstatus='4',fhtaskstatus='Y'  where warehousecode = '" + p_warehousecode + "' and taskstatus='3'  and billtype in(select billid from bd_billtype_b where billtype in('S','T') and fhflag ='N') " + sqlBillType;
                    string[] reModifyBillStatus = _WMSService.ExecSQLS(new string[] { sqlStr }, DBNo);
                    if (reModifyBillStatus[0].Equals("-1"))
                    {
                        SetLock(p_warehousecode, false, DBNo);
                        msg[0] = "-1";
                        msg[1] = "零货生成复核任务,不需要复核的单据类型，直接处理成已复核失败,sql语句:" + sqlStr + " 原因:" + reModifyBillStatus[1];
                        return msg;
                    }



                    // Same per-task reconciliation as the "0" branch. The difference is that
                    // ownercode is neither selected nor matched.
                    using (OdbcConnection conn = _WMSService.OpenConnection(_DBNo))
                    {
                        if (conn != null)
                        {
                            //打开连接
                            conn.Open();
                            //创建数据库操作对象 
                            using (OdbcConnEx connEx = new OdbcConnEx(conn))
                            {
                                try
                                {
                                    decimal taskNum = 0;
                                    //获取所有拣货复核完成的数据
                                    sqlStr = "select id, pickcode,invcode,palletcode,producenum,expirydate,producedate,producenum_in,producenum_Pro,producenum_supplier,fhnum  from WH_RECHECKTASK  where warehousecode = '" + p_warehousecode + "' and status ='2' ";

                                    List<Hashtable> PickTasks = connEx.QueryData(sqlStr);
                                    if (PickTasks == null)
                                    {
                                        conn.Close();
                                        SetLock(p_warehousecode, false, DBNo);
                                        msg[0] = "-1";
                                        msg[1] = "回收复核数据，查询状态为2的复核任务失败,sql语句:" + sqlStr;
                                        return msg;
                                    }
                                    if (PickTasks.Count == 0)
                                    {

                                    }
                                    else
                                    {
                                        //回写拣选数据
                                        foreach (Hashtable ht in PickTasks)
                                        {
                                            //获取复核数据
                                            string recheckId = _pf.IfNull(ht["id"]);
                                            // Escaped for reuse inside SQL literals, as in the "0"
                                            // branch.
                                            string pickcode = _pf.IfNull(ht["pickcode"]).Replace("'", "''");
                                            string invcode = _pf.IfNull(ht["invcode"]).Replace("'", "''");
                                            string palletcode = _pf.IfNull(ht["palletcode"]).Replace("'", "''");
                                            string producenum = _pf.IfNull(ht["producenum"]).Replace("'", "''");
                                            string expirydate = _pf.IfNull(ht["expirydate"]).Replace("'", "''");
                                            // Parsed outside the per-task try, so a value that
                                            // cannot be parsed ends in the outer catch with no
                                            // rollback.
                                            decimal fhnum = decimal.Parse(_pf.IfNull(ht["fhnum"]));
                                            string producedate = _pf.IfNull(ht["producedate"]).Replace("'", "''");

                                            string producenum_in =_pf.IfNull(ht["producenum_in"]).Replace("'", "''");
                                            string producenum_Pro = _pf.IfNull(ht["producenum_Pro"]).Replace("'", "''");
                                            string producenum_supplier = _pf.IfNull(ht["producenum_supplier"]).Replace("'", "''");
                                            try
                                            {
                                                // One transaction per task. Tasks committed earlier
                                                // survive a later failure.
                                                connEx.BeginTraction();
                                                // A task with fhnum 0 still closes its pick rows and
                                                // is marked '3'.
                                                if (fhnum > 0)
                                                {
                                                    //获取要复核的数量
                                                    taskNum = fhnum;
                                                    //查询未完成的数量
                                                    sqlStr = "select ID,(picknum-fhnum)as leftnum from WH_PICK  where pickcode='"
                                                        + pickcode + "'  and invcode='" + invcode
                                                        + "' and isnull(producenum,'')=isnull('" + producenum
                                                        + "','') and isnull(producedate,'')=isnull('"
                                                        + producedate + @"','') and isnull(expirydate,'')=isnull('" + expirydate + "','') and isnull(producenum_in,'')='"
                                                            + producenum_in + "' and isnull(producenum_Pro,'')='"
                                                            + producenum_Pro + "' and isnull(producenum_supplier,'')='"
                                                            + producenum_supplier + @"' and taskstatus='3'and tpalletcode = '" + palletcode + "'" + @"  and fhtaskstatus ='Y' and picknum>fhnum order by ID ";

                                                    List<Hashtable> Pick_s = connEx.QueryData(sqlStr);
                                                    if (Pick_s == null)
                                                    {
                                                        conn.Close();
                                                        SetLock(p_warehousecode, false, DBNo);
                                                        msg[0] = "-1";
                                                        msg[1] = "查询拣选数量与复核数量插值失败，sql语句:" + sqlStr;
                                                        return msg;
                                                    }
                                                    if (Pick_s.Count == 0)
                                                    {

                                                    }
                                                    else
                                                    {
                                                        // Same greedy fill. Example: fhnum 6 with leftnum 2
                                                        // then 5 gives +2 and then +4, and the loop breaks
                                                        // on the next pass.
                                                        foreach (Hashtable hp in Pick_s)
                                                        {
                                                            string pickId = _pf.IfNull(hp["ID"]);
                                                            decimal leftnum = decimal.Parse(_pf.IfNull(hp["leftnum"]));
                                                            if (taskNum == 0)
                                                            {
                                                                //若任务数量为0则退出循环
                                                                break;
                                                            }
                                                            //要复核的数量小于等于未复核数
                                                            if (taskNum <= leftnum)
                                                            {
                                                                connEx.commandText = "update WH_PICK  set fhnum=isnull(fhnum,0) + " + taskNum + " where ID = " + pickId;
                                                                connEx.ExecuteScalar();
                                                                taskNum = 0;
                                                            }
                                                            else//要复核的数量大于未复核数
                                                            {
                                                                connEx.commandText = "update WH_PICK  set fhnum=isnull(fhnum,0) + " + leftnum + " where ID = " + pickId;
                                                                connEx.ExecuteScalar();
                                                                taskNum = taskNum - leftnum;
                                                            }
                                                        }
                                                    }
                                                }
                                                //修改拣选状态
                                                connEx.commandText = "update WH_PICK set wh_pick.taskstatus='4' where wh_pick.pickcode= '" + pickcode + "'   and wh_pick.taskstatus='3'   and invcode='"
                                                                         + invcode + "' and tpalletcode = '" + palletcode+ "' and isnull(producenum,'')=isnull('" + producenum
                                                                          + "','') and isnull(producedate,'')=isnull('"
                                                                          + producedate + "','') and isnull(expirydate,'')=isnull('" + expirydate
                                                                          + "','') and isnull(producenum_in,'')='"
                                                                          + producenum_in + "' and isnull(producenum_Pro,'')='"
                                                                          + producenum_Pro + "' and isnull(producenum_supplier,'')='"
                                                                          + producenum_supplier + @"'";
                                                connEx.ExecuteScalar();

                                                // Flags rows on this pallet that closed with fhnum
                                                // below picknum.
                                                connEx.commandText = "update WH_PICK set wh_pick.cyflag='Y' where wh_pick.pickcode= '" + pickcode + "'   and wh_pick.taskstatus='4'   and invcode='"
                                                                     + invcode + "' and tpalletcode = '" + palletcode + "' and isnull(producenum,'')=isnull('" + producenum
                                                                     + "','') and isnull(producedate,'')=isnull('"
                                                                     + producedate + "','') and isnull(expirydate,'')=isnull('" + expirydate
                                                                     + "','') and isnull(producenum_in,'')='"
                                                                     + producenum_in + "' and isnull(producenum_Pro,'')='"
                                                                     + producenum_Pro + "' and isnull(producenum_supplier,'')='"
                                                                     + producenum_supplier + @"' and picknum>fhnum ";
                                                connEx.ExecuteScalar();
                                                //复核任务更新成已完成
                                                connEx.commandText = "update WH_RECHECKTASK set status='3' where id = " + recheckId;
                                                connEx.ExecuteScalar();
                                                connEx.Commit();
                                            }
                                            catch (Exception ie)
                                            {

                                                // Rolls back only the current task, then unlocks and
                                                // returns "-1".
                                                connEx.Rollback();
                                                SetLock(p_warehousecode, false, DBNo);
                                                conn.Close();
                                                msg[0] = "-1";
                                                msg[1] = "汇总失败,抛出异常" + getErrorRowNow(ie.StackTrace, FileName) + "\r\n 错误信息:" + ie.Message;
                                                return msg;
                                            }
                                        }
                                    }



                                }
                                catch (Exception ie)
                                {

                                    SetLock(p_warehousecode, false, DBNo);
                                    conn.Close();
                                    msg[0] = "-1";
                                    msg[1] = "汇总失败,抛出异常" + getErrorRowNow(ie.StackTrace, FileName) + "\r\n 错误信息:" + ie.Message;
                                    return msg;
                                }
                            }
                        }
                    }

                }
                else//进销存外的出库单据
                {
                    sqlStr = "update WH_PICK set fhnum=picknum ,taskstatus='4',fhtaskstatus='Y'  where warehousecode = '" + p_warehousecode + "' and taskstatus='3'  " + sqlBillType;
                    string[] reModifyStatus = _WMSService.ExecSQLS(new string[] { sqlStr }, DBNo);
                    if (reModifyStatus[0].Equals("-1"))
                    {
                        SetLock(p_warehousecode, false, DBNo);
                        msg[0] = "-1";
                        msg[1] = "不需要复核的订单修改拣选状态为4失败，sql语句:" + sqlStr;
                        return msg;
                    }
                }

                //预处理出库数据
                //预处理出库数据生成单据数据  2014-11-4 19:06:49
                using (OdbcConnection conn = _WMSService.OpenConnection(_DBNo))
                {
                    if (conn != null)
                    {
                        //打开连接
                        conn.Open();
                        //创建数据库操作对象 
                        using (OdbcConnEx connEx = new OdbcConnEx(conn))
                        {
                            try
                            {
                                // READPAST skips rows that other transactions have locked, so
                                // those rows wait for a later run. yordercode is read as pickcode
                                // and compared with so_order_h.hdcode below.
                                sqlStr = "select aa.id,aa.custcode,aa.yordercode as pickcode,aa.invcode,isnull(aa.fhnum,0) fhnum,aa.producenum,isnull(aa.areacode,''),aa.producedate,aa.expirydate,aa.outtracecode,aa.orderbID,aa.producenum_in,aa.producenum_Pro,aa.producenum_supplier  from  wh_pick aa with (READPAST) where warehousecode = dbo.trim('"
                                       + p_warehousecode + "') and aa.taskstatus='4'  ";


                                // Null means the query failed, and an empty list means nothing is
                                // waiting to be written back.
                                List<Hashtable> outStockDatas = connEx.QueryData(sqlStr);
                                if (outStockDatas == null)
                                {
                                    conn.Close();
                                    SetLock(p_warehousecode, false, DBNo);
                                    msg[0] = "-1";
                                    msg[1] = "回写实际出库数量，查询状态为4的拣选信息失败,sql语句:" + sqlStr;
                                    return msg;
                                }
                                if (outStockDatas.Count == 0)
                                {

                                }
                                else
                                {


                                    //回写订单出库数量以及生成实际出库数据



                                    //对每一条拣货数据进行回写
                                    foreach (Hashtable ht in outStockDatas)
                                    {
                                        string outId = _pf.IfNull(ht["id"]);
                                        string custcode = _pf.IfNull(ht["custcode"]);
                                        string pickcode = _pf.IfNull(ht["pickcode"]).Replace("'", "''");
                                        string invcode = _pf.IfNull(ht["invcode"]);

                                        decimal fhnum = decimal.Parse(_pf.IfNull(ht["fhnum"]));
                                        string producenum = _pf.IfNull(ht["producenum"]).Replace("'", "''");
                                        string areacode = _pf.IfNull(ht["areacode"]);
                                        string producedate = _pf.IfNull(ht["producedate"]).Replace("'", "''");
                                        string expirydate = _pf.IfNull(ht["expirydate"]).Replace("'", "''");
                                        string outtracecode = _pf.IfNull(ht["outtracecode"]).Replace("'", "''");
                                        // The pick row's orderbID, matched against
                                        // so_order_b.hdcodeb_ID.
                                        string hdcodebId = _pf.IfNull(ht["orderbID"]).Replace("'", "''");

                                        string producenum_in = _pf.IfNull(ht["producenum_in"]);
                                        string producenum_Pro = _pf.IfNull(ht["producenum_Pro"]);
                                        string producenum_supplier = _pf.IfNull(ht["producenum_supplier"]);

                                        // The part of this pick row's fhnum not yet written to
                                        // order lines.
                                        decimal taskNum = 0;
                                        //开启事务
                                        try
                                        {
                                            // One transaction per pick row. The order updates, the
                                            // preprocess inserts and the move to '5' commit
                                            // together.
                                            connEx.BeginTraction();

                                            // A row with fhnum 0 writes nothing to the orders but
                                            // is still moved to '5'.
                                            if (fhnum > 0)
                                            {
                                                //获取分配的任务数量
                                                taskNum = fhnum;
                                                //查询订单数据
                                                sqlStr = "select ID,(orderNum-outnum) as leftnum from so_order_b where ordercode in (select ordercode from so_order_h where hdcode ='" + pickcode + "') and hdcodeb_ID ='"
                                                    + hdcodebId + "' and ordernum > outnum";
                                                List<Hashtable> orderInfos = connEx.QueryData(sqlStr);
                                                if (orderInfos == null)
                                                {
                                                    conn.Close();
                                                    SetLock(p_warehousecode, false, DBNo);
                                                    msg[0] = "1";
                                                    msg[1] = "查询订单未出库数量失败,sql语句:" + sqlStr;
                                                    return msg;
                                                }
                                                if (orderInfos.Count == 0)
                                                {

                                                }
                                                else
                                                {
                                                    foreach (Hashtable ht1 in orderInfos)
                                                    {
                                                        string didan_Id = _pf.IfNull(ht1["ID"]);
                                                        decimal leftnum = decimal.Parse(_pf.IfNull(ht1["leftnum"]));

                                                        // The row's quantity fits into this line: outnum
                                                        // grows by taskNum, one preprocess row records it,
                                                        // and the loop ends. Example: fhnum 7 with lines
                                                        // leftnum 5 and 10 puts 5 on the first and 2 on the
                                                        // second.
                                                        if (taskNum <= leftnum)//是用完即止
                                                        {
                                                            //回写订单
                                                            connEx.commandText = "update so_order_b set outnum=outnum + " + taskNum + " where ID = " + didan_Id;
                                                            connEx.ExecuteScalar();
                                                            //处理预处理表
                                                            connEx.commandText = "insert into so_order_preprocess_b(warehousecode,ownercode,ordercode, invcode, invname, unitcode, realnum, rprice, nmoney, producenum, producedate, expirydate,erp_corp,erp_warehouseid,orderbID,erp_orderbID,outtracecode,producenum_in,producenum_Pro,producenum_supplier) "
                                                                                + "  select '" + p_warehousecode + "',erp_corp,ordercode,invcode,invname,unitcode," + taskNum + ",rprice,round(" + taskNum + "*rprice,2),'" + producenum + "','"
                                                                                + producedate + "','" + expirydate + "',erp_corp,erp_warehouseid,id,erp_orderbID,'"
                                                                                + outtracecode + "',isnull(producenum_in,''),isnull(producenum_Pro,''),isnull(producenum_supplier,'') "
                                                                                + " from so_order_b where ID = " + didan_Id;
                                                            connEx.ExecuteScalar();
                                                            taskNum = 0;
                                                            break;
                                                        }
                                                        else
                                                        {

                                                            //回写订单
                                                            connEx.commandText = "update so_order_b set outnum = outnum + " + leftnum + " where ID = " + didan_Id;
                                                            connEx.ExecuteScalar();
                                                            //处理预处理表
                                                            connEx.commandText = "insert into so_order_preprocess_b(warehousecode,ownercode,ordercode, invcode, invname, unitcode, realnum, rprice, nmoney, producenum, producedate, expirydate,erp_corp,erp_warehouseid,orderbID,erp_orderbID,outtracecode,producenum_in,producenum_Pro,producenum_supplier) "
                                                                                + "  select '" + p_warehousecode + "',erp_corp,ordercode,invcode,invname,unitcode," + leftnum + ",rprice,round(" + leftnum + "*rprice,2),'" + producenum + "','"
                                                                                + producedate + "','" + expirydate + "',erp_corp,erp_warehouseid,id,erp_orderbID,'"
                                                                                + outtracecode + "',isnull(producenum_in,''),isnull(producenum_Pro,''),isnull(producenum_supplier,'') "
                                                                                + " from so_order_b where ID = " + didan_Id;
                                                            connEx.ExecuteScalar();
                                                            // Quantity still left after the last matching line
                                                            // is not recorded anywhere.
                                                            taskNum = taskNum - leftnum;
                                                        }

                                                    }
                                                }

                                            }

                                            //修改拣选状态
                                            connEx.commandText = "update wh_pick set taskstatus='5' where ID = " + outId;
                                            connEx.ExecuteScalar();

                                            connEx.Commit();

                                        }
                                        catch (Exception ie)
                                        {

                                            // Undoes only this pick row's write-back. Rows
                                            // committed earlier stay written.
                                            connEx.Rollback();
                                            SetLock(p_warehousecode, false, DBNo);
                                            conn.Close();
                                            msg[0] = "-1";
                                            msg[1] = "汇总失败,抛出异常:" + getErrorRowNow(ie.StackTrace, FileName) + "\r\n 错误信息:" + ie.Message;
                                            return msg;
                                        }



                                    }
                                }



                            }
                            catch (Exception ie)
                            {
                                SetLock(p_warehousecode, false, DBNo);
                                conn.Close();
                                msg[0] = "-1";
                                msg[1] = "汇总失败,抛出异常" + getErrorRowNow(ie.StackTrace, FileName) + "\r\n 错误信息:" + ie.Message;
                                return msg;
                            }
                        }
                    }
                }
                sqls = new List<string>();
                _sql = string.Empty;
                // Frees pallets still marked in use that none of the listed tables refers to in an
                // open state. isnull(...,'') keeps NULLs out of the NOT IN lists, because one NULL
                // there would make NOT IN match no rows.
                _sql = "update bd_palletinfo set usestatus='0' where  usestatus ='1' and  palletcode not in( select  isnull(palletcode,'') from wh_stock ) and palletcode not in(select isnull(palletcode,'') from wh_receipt  where status <>'2' and warestatus <>'2' )  and palletcode not in(select isnull(palletcode,'')  from wh_instock where Status ='0') and palletcode not in(select isnull(tpalletcode,'') from wh_pick where taskstatus not in('5')) and palletcode not in(select isnull(palletcode,'') from wh_rechecktask where status <>'3') and palletcode not in(select isnull(tpalletcode,'') from wh_pickbz_h where taskstatus not in('5','6','L')) and palletcode not in(select isnull(palletcode,'') from wh_pickbz_b where orderstatus in('3','4','f')) and palletcode not in(select isnull(tpalletcode,'') from wh_task_movegoods where status <>'3')";
                sqls.Add(_sql);
                s = _WMSService.ExecSQLS(sqls.ToArray(), DBNo);
                if (s[0] != "0")
                {
                    SetLock(p_warehousecode, false, DBNo);
                    msg[0] = "-1";
                    msg[1] = "处理非法占用的托盘失败，Sql语句:" + _sql + " 原因:" + s[1];
                }


                // The final unlock decides the reply: "0" if it succeeds, "2" if the work is done
                // but the lock could not be cleared.
                string[] reSetUnlock = SetLock(p_warehousecode, false, DBNo);
                if (reSetUnlock[0] == "0")
                {
                    msg[0] = "0";
                    msg[1] = "汇总成功";
                }
                else
                {
                    msg[0] = "2";
                    msg[1] = "汇总成功,但回改Lock信息发生错误:" + reSetUnlock[1];
                }
            }
            catch (Exception ie)
            {

                //设置解锁
                SetLock(p_warehousecode, false, DBNo);

                msg[0] = "-1";
                msg[1] = "汇总失败,抛出异常:" + getErrorRowNow(ie.StackTrace, FileName) + "\r\n 错误信息:" + ie.Message;
            }
            // The single exit for paths that did not return early. msg holds whatever the last
            // step set.
            return msg;

        }

    }
}
