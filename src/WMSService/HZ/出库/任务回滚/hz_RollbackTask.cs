/*
 * Rolls back, starts or binds outbound pick tasks in wh_pick by building SQL text from
 * caller-supplied code lists and running it through the inherited _WMSService. DoHZ and DoPaper
 * share one guard sequence: read the sm_hzlock row for lock code 13, refuse if it is already "Y",
 * call SetLock(true), validate task statuses, run a batch of statements, then call SetLock(false)
 * on every later exit. Bandpicker skips the lock and instead checks a pallet and an operator
 * before binding tasks to them. Each method returns a two-element array holding a result code and
 * a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WMSService.HZ.出库.任务回滚
{
    public class hz_RollbackTask :HzTemplet
    {
        /// <summary>
        /// Passed with the exception stack trace to getErrorRowNow, so logged failures name this
        /// file.
        /// </summary>
        private string FileName = "hz_RollbackTask.cs";

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal, e.g.
        /// O'Brien becomes O''Brien; null is returned unchanged.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Expects codes already joined by "','", splits on that separator, escapes each piece and
        /// rejoins it, e.g. A'x','B becomes A''x','B, which callers wrap in ('…') to form an IN
        /// list.
        /// </summary>
        private static string SqlInList(string value)
        {
            return value == null ? value : string.Join("','", value.Split(new[] { "','" }, StringSplitOptions.None).Select(v => SqlText(v)).ToArray());
        }

        /// <summary>
        /// Undoes summarised pick tasks and their effects on stock and order tables. Result codes:
        /// "0" success, "1" refused for a business reason, "2" another run holds the lock, "-1"
        /// query, execution or flag error.
        /// </summary>
        public string[] DoHZ(string p_warehousecode, string strinfo, string flag, string DBNo, string Language, string UserID)
        {
            this._DBNo = DBNo;
            string[] strReturn = new String[2];
            string sqlString = string.Empty;
            string status = "N";
            string whereHdcode = "";
            string whereNOHDCode = "";
            // Set to the same lock code that the sm_hzlock query below filters on.
            lockNum = "13";
            try
            {
                // Only an empty string is rejected here; a null warehouse code goes on to the
                // queries.
                if (p_warehousecode == string.Empty)
                {
                    strReturn[0] = "1";
                    strReturn[1] = GetPointInfo("Public_WarehouseCodeNotEmpty", Language, DBNo);
                    return strReturn;
                }

                sqlString = "select status from sm_hzlock where lockcode ='13' and warehousecode ='" + SqlText(p_warehousecode) + "'";
                string[,] lockstatus = this._WMSService._QueryData(sqlString, DBNo);
                // The code reads _QueryData's [0,0] as "1" when no row matched, "-1" on failure
                // with the message in [0,1], and "0" when rows exist, with data from row 1.
                if (lockstatus[0, 0] == "1")
                {
                    strReturn[0] = "1";
                    strReturn[1] = GetPointInfo("Sys_RoolBackLockNotExist", Language, DBNo);
                    return strReturn;
                }
                if (lockstatus[0, 0] == "-1")
                {
                    strReturn[0] = "-1";
                    strReturn[1] = "查询任务回滚的汇总控制状态出错,原因:" + lockstatus[0, 1];
                    return strReturn;
                }
                // First data row, first column: the lock's current status.
                status = lockstatus[1, 0];

                // A "Y" status returns "2" without calling SetLock, so the holder's lock stays as
                // it is.
                if (status == "Y")
                {
                    strReturn[0] = "2";
                    strReturn[1] = GetPointInfo("Sys_IsRunning", Language, DBNo);
                    return strReturn;
                }

                // From here on, each return path calls SetLock(false); a failed lock attempt
                // returns SetLock's own result unchanged.
                string[] resultLock = SetLock(p_warehousecode, true, DBNo);
                
                if(resultLock[0] != "0")
                {
                    return resultLock;
                }

                // Flag "1" selects by wave number in both filters; flag "2" matches order headers
                // by hdcode and picks by pickcode, using the same list for both.
                if (flag == "1")
                {
                    whereHdcode =" and gather_waveno in ('"+SqlInList(strinfo)+"') and warehousecode = '"+SqlText(p_warehousecode)+"' " ;
                    whereNOHDCode = " and gather_waveno in ('"+SqlInList(strinfo)+"') and warehousecode = '"+SqlText(p_warehousecode)+"' ";
                }
                else if (flag == "2")
                {
                    whereHdcode = " and hdcode in ('"+SqlInList(strinfo)+"') and warehousecode = '"+SqlText(p_warehousecode)+"' ";
                    whereNOHDCode = " and pickcode in ('"+SqlInList(strinfo)+"') and warehousecode = '"+SqlText(p_warehousecode)+"' ";
                }
                else
                {
                    // The lock was already taken, so it is released before reporting the bad flag.
                    SetLock(p_warehousecode, false, DBNo);
                    strReturn[0] = "-1";
                    strReturn[1] = "出库任务回滚，flag传参错误";
                    return strReturn;
                }

                // Any selected pick whose status is not 'm' blocks the whole rollback.
                sqlString = "select pickcode from wh_pick where 1=1 " + whereNOHDCode + " and taskstatus <>'m'";
                string[,] taskCanEdit = this._WMSService._QueryData(sqlString, DBNo);
                if (taskCanEdit[0, 0] == "0")
                {
                    SetLock(p_warehousecode, false, DBNo);
                    strReturn[0] = "1";
                    strReturn[1] = GetPointInfo("Business_HasStartingTask", Language, DBNo);
                    return strReturn;
                }
                if (taskCanEdit[0, 0] == "-1")
                {
                    SetLock(p_warehousecode, false, DBNo);
                    strReturn[0] = "-1";
                    strReturn[1] = "任务回滚，查询任务状态失败：" + taskCanEdit[0, 1] + " sql语句:" + sqlString;
                    return strReturn;
                }


                // Together with the check above, this requires the selection to be non-empty and
                // to contain only 'm' picks.
                sqlString = "select pickcode from wh_pick where 1=1 " + whereNOHDCode + " and taskstatus ='m'";
                string[,] taskrightStatus = this._WMSService._QueryData(sqlString, DBNo);
                if (taskrightStatus[0, 0] == "1")
                {
                    SetLock(p_warehousecode, false, DBNo);
                    strReturn[0] = "1";
                    strReturn[1] = GetPointInfo("Business_TaskStatusNotRight", Language, DBNo);
                    return strReturn;
                }
                if (taskrightStatus[0, 0] == "-1")
                {
                    SetLock(p_warehousecode, false, DBNo);
                    strReturn[0] = "-1";
                    strReturn[1] = "任务回滚，查询任务状态失败：" + taskrightStatus[0, 1] + "sql语句:" + sqlString;
                    return strReturn;
                }


                // Every statement below that reads wh_pick through a subquery is queued before the
                // wh_pick delete; moved after it, those subqueries would match nothing.
                List<string> sqllist = new List<string>();
                string tempsql = string.Empty;
                //占用量减去任务量
                tempsql = "update wh_stock set tasknum = tasknum - (select SUM(tasknum) from wh_pick where 1=1 " + whereNOHDCode + " and taskstatus = 'm' and stockID = wh_stock.ID group by stockID)  where ID in"
                          + "(select stockid from wh_pick where 1=1 " + whereNOHDCode + " and taskstatus ='m')";

                // The statement above lowers each referenced stock row's tasknum by the total of
                // its 'm' picks, e.g. two picks of 3 and 5 on stock 7 reduce it by 8; the outer IN
                // keeps the sum from being null.
                sqllist.Add(tempsql);

                // Takes back the picked quantity on each order line that a pick references, clears
                // shortnum to 0 and blanks sjflag; lines are matched by hdcode against yordercode
                // and by orderbid against sordrbid.
                tempsql = "update so_orderpool_b set picknum = picknum - (select sum(tasknum) from wh_pick where 1=1 " + whereNOHDCode + " and sordrbid = so_orderpool_b.orderbid),shortnum=0,sjflag='' where hdcode in (select yordercode from wh_pick where 1=1 " + whereNOHDCode + ") and orderbid in (select sordrbid from wh_pick where 1=1 " + whereNOHDCode + ")";
                sqllist.Add(tempsql);



                //删除so_order_finish

                tempsql = "delete from so_order_finish where status='3' and ordercode in (select yordercode from wh_pick where 1=1 " + whereNOHDCode + ")";

                // Only finish rows with status '3' for the picks' source order codes are removed.
                sqllist.Add(tempsql);


                //更新so_orderpool_h的状态是0
                tempsql = "update so_orderpool_h set ustatus ='0' where 1=1 and hdcode in (select yordercode from wh_pick where 1=1 " + whereNOHDCode + ")";
                // Headers whose hdcode appears as a pick's yordercode are set back to ustatus '0'.
                sqllist.Add(tempsql);


                //删除wh_pick_short
                tempsql = "delete from wh_pick_short where 1=1 " + whereNOHDCode + " and pickcode in (select isnull(yordercode,pickcode) from wh_pick where 1=1 " + whereNOHDCode + ")";

                // Shortage rows are removed when they match the same filter and their pickcode
                // equals a pick's yordercode, or its pickcode when yordercode is null.
                sqllist.Add(tempsql);

                //删除wh_pick
                tempsql = "delete from wh_pick where 1=1 " + whereNOHDCode;
                // Queued after every statement that reads wh_pick.
                sqllist.Add(tempsql);

                //删除so_order_h
                if (flag == "1")
                {
                    // For a wave, the order headers are found through so_orderpool_h rows in that
                    // wave; for flag "2" the hdcode filter is passed directly. The SQL built by
                    // GetOrderOpationSQL_Where is appended last.
                    tempsql = GetOrderOpationSQL_Where("so_order_h", "ordercode", " and hdcode in (select hdcode from so_orderpool_h where 1=1 " + whereHdcode + " )", "出库订单", "撤销任务汇总", UserID,p_warehousecode);
                    sqllist.Add(tempsql);
                }
                else
                {
                    tempsql = GetOrderOpationSQL_Where("so_order_h", "ordercode", whereHdcode, "出库订单", "撤销任务汇总", UserID, p_warehousecode);
                    sqllist.Add(tempsql);
                }
                // The code treats "-1" in element 0 as failure, with the reason in element 1.
                string[] sqlexe = this._WMSService.ExecSQLS(sqllist.ToArray(), DBNo);

                if (sqlexe[0].Equals("-1"))
                {
                    SetLock(p_warehousecode, false, DBNo);
                    strReturn[0] = "-1";
                    strReturn[1] = "撤销任务失败：" + sqlexe[1];
                    return strReturn;
                }
                else
                {
                    // When the statements succeed but the unlock fails, the call still reports
                    // "-1" and appends the unlock error.
                    string[] resultUnLock = SetLock(p_warehousecode, false, DBNo);
                    if (resultUnLock[0] == "0")
                    {
                        strReturn[0] = "0";
                        strReturn[1] = "汇总成功";
                    }
                    else
                    {
                        strReturn[0] = "-1";
                        strReturn[1] = "汇总成功,但回改Lock信息发生错误:" + resultUnLock[1];
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception releases the lock, returns "-1" with a generic message and logs
                // the error row and message under UserID.
                SetLock(p_warehousecode, false, DBNo);
                strReturn[0] = "-1";
                strReturn[1] = "汇总失败";
                InLog("汇总失败,抛出异常", getErrorRowNow(ex.StackTrace, FileName) + 
                    "\r\n 错误信息:" + ex.Message, UserID, DBNo);
            }

            return strReturn;
        }

        /// <summary>
        /// Starts the listed pick tasks, using the same lock guard as DoHZ. Every failure,
        /// including query errors and exceptions, returns "1" here rather than "-1".
        /// </summary>
        public string[] DoPaper(string p_warehousecode, string strinfo, string palletcode,string DBNo)
        {
            this._DBNo = DBNo;
            string[] strReturn = new String[2];
            string sqlString = string.Empty;
            string status = "N";
            string whereHdcode = "";
            string whereNOHDCode = "";
            lockNum = "13";
            try
            {
                if (p_warehousecode == string.Empty)
                {
                    strReturn[0] = "1";
                    strReturn[1] = "仓库号不能为空";
                    return strReturn;
                }

                sqlString = "select status from sm_hzlock where lockcode ='13' and warehousecode ='" + SqlText(p_warehousecode) + "'";
                string[,] lockstatus = this._WMSService._QueryData(sqlString, DBNo);
                if (lockstatus[0, 0] == "1")
                {
                    strReturn[0] = "1";
                    strReturn[1] = "缺少任务回滚的汇总控制状态sm_hzlock--13,请检查";
                    return strReturn;
                }
                if (lockstatus[0, 0] == "-1")
                {
                    strReturn[0] = "1";
                    strReturn[1] = "查询任务回滚的汇总控制状态出错,原因:" + lockstatus[0, 1];
                    return strReturn;
                }
                status = lockstatus[1, 0];

                if (status == "Y")
                {
                    strReturn[0] = "2";
                    strReturn[1] = "后台正在汇总。。。。。。。。。";
                    return strReturn;
                }
                string[] resultLock = SetLock(p_warehousecode, true, DBNo);
                if (resultLock[0] != "0")
                {
                    return resultLock;
                }

                
                    // The pickcode list is the only filter, plus the warehouse.
                    whereNOHDCode = " and pickcode in ('" + SqlInList(strinfo) + "') and warehousecode = '" + SqlText(p_warehousecode) + "' ";
                

                sqlString = "select pickcode from wh_pick where 1=1 " + whereNOHDCode + " and taskstatus <>'m'";
                string[,] taskCanEdit = this._WMSService._QueryData(sqlString, DBNo);
                if (taskCanEdit[0, 0] == "0")
                {
                    SetLock(p_warehousecode, false, DBNo); 
                    strReturn[0] = "1";
                    strReturn[1] = "有已启动的任务不能撤销，请刷新页面，重新操作";
                    return strReturn;
                }
                if (taskCanEdit[0, 0] == "-1")
                {
                    SetLock(p_warehousecode, false, DBNo);
                    strReturn[0] = "1";
                    strReturn[1] = "查询任务状态失败：" + taskCanEdit[0, 1];
                    return strReturn;
                }


                // At least one selected pick must be 'm' with outtype '1'; the check above has
                // already ruled out any non-'m' pick.
                sqlString = "select pickcode from wh_pick where 1=1 " + whereNOHDCode + " and taskstatus ='m' and outtype ='1'";
                string[,] taskrightStatus = this._WMSService._QueryData(sqlString, DBNo);
                if (taskrightStatus[0, 0] == "1")
                {
                    SetLock(p_warehousecode, false, DBNo);
                    strReturn[0] = "1";
                    strReturn[1] = "任务状态不合理，请刷新页面，重新操作";
                    return strReturn;
                }
                if (taskrightStatus[0, 0] == "-1")
                {
                    SetLock(p_warehousecode, false, DBNo);
                    strReturn[0] = "1";
                    strReturn[1] = "查询任务状态失败：" + taskrightStatus[0, 1];
                    return strReturn;
                }


                List<string> sqllist = new List<string>();
                string tempsql = string.Empty;
                //启动任务
                tempsql = "update wh_pick set taskstatus='P',picknum = tasknum  where 1=1 " + whereNOHDCode;

                // The update sets status 'P' and copies tasknum into picknum for every selected
                // pick, whatever its outtype.
                sqllist.Add(tempsql);

                string[] sqlexe = this._WMSService.ExecSQLS(sqllist.ToArray(), DBNo);

                if (sqlexe[0].Equals("-1"))
                {
                    SetLock(p_warehousecode, false, DBNo);
                    strReturn[0] = "1";
                    strReturn[1] = "启动任务失败：" + sqlexe[1];
                    return strReturn;
                }
                else
                {
                    string[] resultUnLock = SetLock(p_warehousecode, false, DBNo);
                    if (resultUnLock[0] == "0")
                    {
                        strReturn[0] = "0";
                        strReturn[1] = "汇总成功";
                    }
                    else
                    {
                        // An unlock failure after a successful update still returns "0", with the
                        // unlock error in the message.
                        strReturn[0] = "0";
                        strReturn[1] = "汇总成功,但回改Lock信息发生错误:" + resultUnLock[1];
                    }

                }
            }
            catch (Exception ex)
            {

                // Exceptions release the lock and are logged with an empty user id.
                SetLock(p_warehousecode, false, DBNo);
                strReturn[0] = "1";
                strReturn[1] = "汇总失败";
                InLog("汇总失败,抛出异常", getErrorRowNow(ex.StackTrace, FileName) + 
                    "\r\n 错误信息:" + ex.Message, "", DBNo);
            }

            return strReturn;
        }

        /// <summary>
        /// Binds waiting tasks to an operator and a pallet. It takes no sm_hzlock lock, so no exit
        /// path releases one.
        /// </summary>
        public string[] Bandpicker(string p_warehousecode, string strinfo, string doman, string palletcode, string DBNo)
        {
            this._DBNo = DBNo;
            string[] strReturn = new String[2];
            string sqlString = string.Empty;
            string status = "N";
            string whereHdcode = "";
            string whereNOHDCode = "";
            lockNum = "13";
            try
            {
                if (p_warehousecode == string.Empty)
                {
                    strReturn[0] = "1";
                    strReturn[1] = "仓库号不能为空";
                    return strReturn;
                }

                #region 查询托板信息
                // The pallet must exist. A missing row returns "1", and so does a query failure.
                sqlString = "select usestatus from bd_palletinfo where palletcode =  '" + SqlText(palletcode) + "'";

                string[,] palletinfo = this._WMSService._QueryData(sqlString, DBNo);
                if (palletinfo[0, 0] == "0")
                {
                    // Only usestatus "1" is refused; any other value lets the pallet be used.
                    if(palletinfo[1, 0].Equals("1"))
                    {
                        strReturn[0] = "1";
                        strReturn[1] = "该托盘已被占用，请重新扫描托盘";
                        return strReturn;
                    }
                    
                }
                else if (palletinfo[0, 0] == "-1")
                {
                    strReturn[0] = "1";
                    strReturn[1] = "查询托盘信息失败：" + palletinfo[0, 1];
                    return strReturn;
                }
                else
                {
                    strReturn[0] = "1";
                    strReturn[1] = "托盘信息不存在，请确认";
                    return strReturn;
                }
                #endregion

                #region 分拣人员信息
                sqlString = "select operatorname from Sys_UserInfo where operatorcode = '" + SqlText(doman) + "'";

                string[,] operinfo = this._WMSService._QueryData(sqlString, DBNo);
                // A found row only proves the operator exists; the name is not read.
                if (operinfo[0, 0] == "0")
                {
                    
                }
                else if (operinfo[0, 0] == "-1")
                {
                    strReturn[0] = "1";
                    strReturn[1] = "查询人员信息失败：" + operinfo[0, 1];
                    return strReturn;
                }
                else
                {
                    strReturn[0] = "1";
                    strReturn[1] = "人员信息不存在，请确认";
                    return strReturn;
                }
                #endregion

                whereNOHDCode = " and pickcode in ('" + SqlInList(strinfo) + "') and warehousecode = '" + SqlText(p_warehousecode) + "' ";


                // Every selected pick must be in status 'K'.
                sqlString = "select pickcode from wh_pick where 1=1 " + whereNOHDCode + " and taskstatus <>'K'";
                string[,] taskCanEdit = this._WMSService._QueryData(sqlString, DBNo);
                if (taskCanEdit[0, 0] == "0")
                {
                    
                    strReturn[0] = "1";
                    strReturn[1] = "该任务状态不是待绑定状态，请核实";
                    return strReturn;
                }
                if (taskCanEdit[0, 0] == "-1")
                {
                    
                    strReturn[0] = "1";
                    strReturn[1] = "查询任务状态失败：" + taskCanEdit[0, 1];
                    return strReturn;
                }


                // At least one selected pick must be 'K' with outtype '0', or the tasks count as
                // already bound.
                sqlString = "select pickcode from wh_pick where 1=1 " + whereNOHDCode + " and taskstatus ='K' and outtype ='0'";
                string[,] taskrightStatus = this._WMSService._QueryData(sqlString, DBNo);
                if (taskrightStatus[0, 0] == "1")
                {
                    
                    strReturn[0] = "1";
                    strReturn[1] = "该任务已被绑定，请核实";
                    return strReturn;
                }
                if (taskrightStatus[0, 0] == "-1")
                {
                    
                    strReturn[0] = "1";
                    strReturn[1] = "查询任务状态失败：" + taskrightStatus[0, 1];
                    return strReturn;
                }


                List<string> sqllist = new List<string>();
                string tempsql = string.Empty;
                //绑定任务
                tempsql = "update wh_pick set taskstatus='3',confirmtime = convert(varchar(10),getdate(),120),pickman = '" + SqlText(doman) + "',pickdate = convert(varchar(10),getdate(),120),picktime = convert(varchar(10),getdate(),108),tpalletcode = '" + SqlText(palletcode) + "'   where 1=1 " + whereNOHDCode + " and taskstatus ='K' and outtype ='0'";

                // The statement above moves only 'K'/outtype '0' picks to status '3'. SQL Server
                // style 120 truncated to 10 characters gives yyyy-mm-dd for confirmtime and
                // pickdate, and style 108 gives hh:mi:ss for picktime.
                sqllist.Add(tempsql);


                // Marks the pallet as occupied, which the usestatus check above refuses on later
                // calls.
                tempsql = "update BD_PALLETINFO set usestatus ='1' Where  palletcode = '"+SqlText(palletcode)+"'";

                sqllist.Add(tempsql);

                // Both updates go in one ExecSQLS call, and a failure is reported as "1".
                string[] sqlexe = this._WMSService.ExecSQLS(sqllist.ToArray(), DBNo);

                if (sqlexe[0].Equals("-1"))
                {
                    
                    strReturn[0] = "1";
                    strReturn[1] = "绑定任务失败：" + sqlexe[1];
                    return strReturn;
                }
                else
                {
                    strReturn[0] = "0";
                    strReturn[1] = "绑定任务成功";
                }
            }
            catch (Exception ex)
            {

                // No lock is involved here, so the catch only sets the result and logs.
                strReturn[0] = "1";
                strReturn[1] = "汇总失败";
                InLog("汇总失败,抛出异常", getErrorRowNow(ex.StackTrace, FileName) + 
                    "\r\n 错误信息:" + ex.Message, "", DBNo);
            }

            return strReturn;
        }


    }
}
