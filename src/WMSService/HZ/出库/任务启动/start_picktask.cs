/*
 * Starts outbound pick tasks for one warehouse. Rows of WH_PICK in status 'm' that match a
 * customer, customer-group or pick-code filter get a new wave number, a group number and a
 * position within that group, and move to status '0'. DoHZ first loads and checks four strategy
 * values and the SM_HZLOCK row '01', refuses to run while that row says 'Y', then sets the lock;
 * every return after that point first calls SetLock(false). Rows are sorted by pick code, tool,
 * area and a walking route derived from the storage code, then cut into groups, with GetGroupNo
 * supplying the next number at each boundary. EscapeSql and EscapeSqlList double single quotes in
 * values pasted into the SQL, and results come back as a two-element array of status code and
 * message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Odbc;
namespace WMSService.HZ.出库.任务启动
{
    /// <summary>
    /// Members used here but not declared in this file (_DBNo, lockNum, _pf, _WMSService,
    /// sm_StrategyInfo, SetLock, GetPointInfo, InLog, getErrorRowNow) come from HzTemplet.
    /// </summary>
    public class start_picktask : HzTemplet
    {
        /// <summary>
        /// Passed to getErrorRowNow together with the stack trace, so that logged errors name this
        /// file.
        /// </summary>
        private string FileName = "start_picktask.cs";
        /// <summary>
        /// Returns [code, message]. "0" means the tasks were started or there was nothing to start.
        /// "1" means a rule blocked the start: a blank warehouse, a missing strategy value, no lock
        /// row, or orders waiting for cancellation. "2" means another run holds the lock, and "-1"
        /// means a query or update failed. p_strtype chooses how p_strinfo filters rows: "1"
        /// customer codes, "3" customer group codes, "2" pick codes.
        /// </summary>
        public string[] DoHZ(
            //入口参数
            string p_warehousecode, string p_ownercode, string p_sqlwhere,
            string p_strtype, string p_strinfo, int p_count,
            string p_pno, string p_picktype, string p_dpstype, decimal p_maxqty, string DBNo, string Language)
            //.Net 查出业务策略并赋值;
        {
            _DBNo = DBNo;
            // lockNum gets the same code, "01", that the SM_HZLOCK query below reads.
            lockNum = "01";
            string[] returnstr = new string[2];
            string strSql = string.Empty;
            string status = "N";
            // A non-"0" code from the strategy lookup is passed back unchanged, before any other
            // check and before the lock is touched.
            string[] strategyResult = GetSm_StrategyInfoNew(p_warehousecode, "", DBNo, Language);
            if (strategyResult[0] != "0")
            {
                return strategyResult;
            }


            try
            {
                // A blank warehouse code is rejected before any lock is taken, so this return
                // needs no unlock.
                if ("" == p_warehousecode || string.Empty == p_warehousecode)
                {
                    returnstr[0] = "1";
                    returnstr[1] = GetPointInfo(
                                      "Public_WarehouseCodeNotEmpty", Language, DBNo);
                    return returnstr;
                }
                // When strategy 012 is "1", the extra dps update runs after the rows are stamped.
                // Like 020, 034 and 060, it must be non-blank, or the call stops with
                // Public_clNotFound naming the missing code.
                string flag_cl = _pf.GetDictionaryValue(sm_StrategyInfo, "012");
                if (flag_cl.Trim().Length == 0)
                {
                    returnstr[0] = "1";
                    returnstr[1] = string.Format(GetPointInfo(
                                                     "Public_clNotFound", Language, DBNo), "012");
                    return returnstr;
                }
                // Strategy 020 chooses which route sort keys are appended to the ORDER BY: "0",
                // "1" or "2"; any other value adds none.
                string flag_order = _pf.GetDictionaryValue(sm_StrategyInfo, "020");
                if (flag_order.Trim().Length == 0)
                {
                    returnstr[0] = "1";
                    returnstr[1] = string.Format(GetPointInfo(
                                                     "Public_clNotFound", Language, DBNo), "020");
                    return returnstr;
                }
                // Strategy 034 chooses the grouping rule. "0" splits on tool, area and pick code,
                // and also on the p_count row limit in onepick N areas. "1" splits only on tool
                // and pick code. Any other value never opens a group, so groupno stays empty.
                string flag_force = _pf.GetDictionaryValue(sm_StrategyInfo, "034");
                if (flag_force.Trim().Length == 0)
                {
                    returnstr[0] = "1";
                    returnstr[1] = string.Format(GetPointInfo(
                                                     "Public_clNotFound", Language, DBNo), "034");
                    return returnstr;
                }

                // Strategy 060: "0" means no batch picking. Any other value adds clflag both to
                // the sort order and to every group-boundary test.
                string flag_wave = _pf.GetDictionaryValue(sm_StrategyInfo, "060");
                if (flag_wave.Trim().Length == 0)
                {
                    returnstr[0] = "1";
                    returnstr[1] = string.Format(GetPointInfo(
                                                     "Public_clNotFound", Language, DBNo), "060");
                    return returnstr;
                }


                // _QueryData returns a grid. [0,0] is "0" when rows were found, "1" when none
                // were, and "-1" on error with the message in [0,1]. Data rows start at index 1.
                strSql = "select status from SM_HZLOCK where lockcode ='01' and warehousecode ='" + EscapeSql(p_warehousecode) + "' ";
                string[,] str_0 = _WMSService._QueryData(strSql, DBNo);
                // No lock row for this warehouse means start control is not set up, so the start
                // is refused.
                if (str_0[0, 0] == "1")
                {
                    returnstr[0] = "1";
                    returnstr[1] = GetPointInfo("Sys_ZGRWHZ_NoLock",
                                                Language, DBNo);
                    return returnstr;
                }//进入系统业务管控对出库任务作控制


                // A query error on the lock row is returned with code -1 before the lock is set,
                // so nothing needs releasing.
                if (str_0[0, 0] == "-1")
                {
                    returnstr[0] = "-1";
                    returnstr[1] = "sm_hzlock--01 查询出库任务启动控制状态出错,原因:" +
                        str_0[0, 1];
                    return returnstr;
                }


                //[2.检查正在进行后台汇总中]
                status = str_0[1, 0];
                // Y marks a run in progress. Returning "2" here leaves that other run's lock in
                // place.
                if (status == "Y")
                {
                    returnstr[0] = "2";
                    returnstr[1] =
                        GetPointInfo("Sys_IsRunning", Language, DBNo);
                    return returnstr;
                }
                // From here on every return first calls SetLock(false), so a failed run does not
                // leave the warehouse marked as running.
                string[] setLockStr = SetLock(p_warehousecode, true, DBNo);
                if (setLockStr[0] != "0")
                {
                    returnstr[0] = "-1";
                    returnstr[1] = "任务启动，SetLock方法出错:" + setLockStr[1];
                    return returnstr;
                }
                // A zero p_count falls back to 20 rows per group. The limit only applies in
                // onepick N areas under strategy 034 = "0".
                if (p_count == 0)
                {
                    p_count = 20;
                }
                if (0 == p_maxqty)
                {
                    p_maxqty = 1000;
                }
                //--3.产生新波次
                string start_waveno = "";
                string p_tstart_waveno = "";
                // Column 1 is the warehouse's highest start_waveno. Column 2 is today's highest
                // tstart_waveno, found by comparing startdate with today's date in yyyy-mm-dd form
                // (style 120). READPAST skips rows that other sessions have locked.
                strSql = "select isnull(max(start_waveno),''),"
                    + @"isnull((select max(tstart_waveno) from wh_pick with (READPAST,ROWLOCK) "
                        + "where startdate = CONVERT(varchar(10),getdate(),120)),'') from wh_pick with (readpast) " +
                        " where warehousecode = '" + EscapeSql(p_warehousecode) + "' ";
                string[,] str_2 = _WMSService._QueryData(strSql, DBNo);
                // When the warehouse has no WH_PICK rows, numbering starts at 10000000001 and 1.
                if (str_2[0, 0] == "1")
                {
                    start_waveno = "10000000001";
                    p_tstart_waveno = "1";
                }
                else if (str_2[0, 0] == "-1")
                {
                    // The lock is already held here, so it is released before the error is
                    // returned.
                    SetLock(p_warehousecode, false, DBNo);
                    returnstr[0] = "-1";
                    returnstr[1] = "查询最大波次出错,原因:" + str_2[0, 1];
                    return returnstr;
                }

                // Any result other than a row with a non-blank maximum uses the seed values as
                // they are, without adding one.
                if (str_2[0, 0] != "0" || str_2[1, 0].Trim().Equals(""))
                {
                    start_waveno = "10000000001";
                    p_tstart_waveno = "1";
                }
                else
                {
                    // Otherwise the wave number goes up by one. For example, a maximum of
                    // 10000000041 gives 10000000042. Int64 is needed because the 11-digit wave
                    // number exceeds the Int32 range.
                    start_waveno = (str_2[1, 0].Trim()) !=
                        string.Empty ? str_2[1, 0].Trim() : "10000000001";
                    start_waveno = Convert.ToString(
                        Convert.ToInt64(start_waveno) + 1);
                    // A blank daily maximum falls back to "1" and is then incremented like a found
                    // value; a found 7 becomes 8.
                    p_tstart_waveno = (str_2[1, 1].Trim()).Trim() !=
                        string.Empty ? str_2[1, 1].Trim() : "1";
                    p_tstart_waveno = Convert.ToString(Convert.ToInt32(p_tstart_waveno) + 1);
                }
                // The caller's p_sqlwhere is discarded and rebuilt from p_strtype and p_strinfo. A
                // type other than 1, 2 or 3 keeps only this warehouse condition.
                p_sqlwhere = " and aa.warehouseCode = '" + EscapeSql(p_warehousecode) + "'";
                // The ### and # sentinels make the first row read open a new group, unless its
                // codes equal these values.
                string p_pickcode_last = "###";
                string p_toolcode_last = "###";
                string p_toolcode_1_last = "###";
                string clflag_last = "#";
                // icount counts rows in the current group and feeds orderno; groupno holds the
                // current group number.
                int icount = 0;
                string groupno = string.Empty;
                string orderno = string.Empty;
                int p_groupno = 0;
                string p_groupno_str = string.Empty;
                if ("1" == p_strtype)
                {
                    // Inside the quotes added here, the ',' separators in p_strinfo turn it into
                    // an IN list; for example A','B becomes in('A','B').
                    p_sqlwhere = " and aa.custCode in('" + EscapeSqlList(p_strinfo) + "')";
                }
                else
                {
                    if ("3" == p_strtype)
                    {
                        p_sqlwhere = " and aa.custgroupcode in ('" + EscapeSqlList(p_strinfo) + "')";
                    }
                    else
                    {
                        if ("2" == p_strtype)
                        {
                            p_sqlwhere = " and aa.pickcode in ('" + EscapeSqlList(p_strinfo) + "')";
                        }
                    }
                }
                // Blocks the start when any order behind a pick code still in status 'm' under
                // this filter has a pending cancellation request (flag 'N').
                string rec = " select ordercode from impl_so_order_cancle where flag ='N' "
                + " and exists (select ordercode from so_order_h where ordercode=impl_so_order_cancle.ordercode "
                + " and  hdcode in (select pickcode from wh_pick aa where aa.taskstatus ='m' " + p_sqlwhere + ")) ";
                string[,] flag_cancle = _WMSService._QueryData(rec, DBNo);
                // After unlocking, code "1" is returned. The message lists each such order code on
                // its own line and tells the user to roll the task back through task summary to
                // order analysis.
                if (flag_cancle[0, 0].Equals("0"))
                {
                    SetLock(p_warehousecode, false, DBNo);
                    returnstr[0] = "1";
                    string dingdans = string.Empty;
                    // Row 0 of the grid holds the status, so order codes start at index 1.
                    for (int i = 1; i < flag_cancle.GetLongLength(0); i++)
                    {
                        dingdans += flag_cancle[i, 0] + "\r\n";
                    }
                    returnstr[1] = "下列订单已申请废弃\r\n" + dingdans +
                        "请将该任务撤销至任务汇总页面，再在任务汇总页面撤销至订单分析，然后重新进行分析和汇总";
                    return returnstr;
                }


                // Distinct pick codes in status 'm'. The loop below runs once per code, and each
                // pass reads the 'm' rows that match p_sqlwhere.
                strSql = "select distinct pickcode from wh_pick aa "
                    + "where warehousecode = '" + EscapeSql(p_warehousecode) + "' and taskstatus='m' " +
                    p_sqlwhere;
                string[,] str_4 = _WMSService._QueryData(strSql, DBNo);
                if (str_4[0, 0] == "0")
                {
                    for (int i = 1; i < str_4.GetLength(0); i++)
                    {
                        string tmpPickCode = str_4[i, 0];
                        //flag_wave是表sm_strategyinfo中的code='060'，是是否"批量拣货"用的。
                        if (flag_wave == "0")//批量否
                        {
                            // Joins each row to its storage location and area to get areacode, the
                            // area's onepick flag and its pickroute. The ORDER BY places rows of
                            // one pick code, tool and area next to each other, which the boundary
                            // tests rely on because they only compare each row with the one before
                            // it.
                            strSql = "select aa.id,bb.areacode,aa.toolcode,"
                                + "aa.pickcode,cc.onepick,clflag   from WH_PICK aa with (READPAST),"
                                + "BD_STORAGEINFO bb,"
                                + "BD_AREAINFO cc  "
                                + "where aa.storagecode=bb.storagecode and bb.areacode = cc.areacode "
                                + "and aa.warehousecode = cc.warehousecode "
                                + "and aa.taskstatus='m' " + p_sqlwhere + " order by aa.pickcode,aa.toolcode,aa.areacode ";
                        }
                        else//批量
                        {
                            // Same query with clflag sorted ahead of areacode, so the clflag
                            // boundary tests used in batch mode see equal clflag values together.
                            strSql = "select aa.id,bb.areacode,aa.toolcode,"
                                           + "aa.pickcode,cc.onepick,clflag   from WH_PICK aa with (READPAST),"
                                           + "BD_STORAGEINFO bb,"
                                           + "BD_AREAINFO cc  "
                                           + "where aa.storagecode=bb.storagecode and bb.areacode = cc.areacode "
                                           + "and aa.warehousecode = cc.warehousecode "
                                           + "and aa.taskstatus='m' " + p_sqlwhere + " order by aa.pickcode,aa.toolcode,clflag,aa.areacode ";
                        }

                        // Appends route keys built from the storage code: n = characters 5-7, p =
                        // characters 8-10, and character 11. Route 0 sorts by n and negates p on
                        // odd n, so direction alternates per row; n 3, p 12 gives 3, -12. Route 1
                        // uses n/2 and negates when that is odd. Route 3 negates on even n. Other
                        // routes use (n+1)/2, pairing n 1-2 as 1 and n 3-4 as 2, and negate when
                        // that is even.
                        if ("0" == flag_order)
                        {    //1--由南到北即从1， 。。。 ，72
                            strSql = strSql +
                                " ,case when cc.pickroute = '0' then  (  substring(aa.storagecode,5,3)  ) "
                                + " when cc.pickroute = '1' then  (  (cast(substring(aa.storagecode,5,3) as int)) / 2  ) "
                                + " when cc.pickroute = '3' then  (  substring(aa.storagecode,5,3) ) "
                                + " else  (  (cast(substring(aa.storagecode,5,3) as int) + 1) / 2  ) "
                                + " end  ,case when cc.pickroute = '0' then  (  case when (cast(substring(aa.storagecode,5,3) as int) % 2)=1 "
                                + "then cast(substring(aa.storagecode,8,3) as int ) * -1  else cast(substring(aa.storagecode,8,3) as int) end  ) "
                                + " when cc.pickroute = '1' then  (  case when (((cast(substring(aa.storagecode,5,3) as int)) / 2) % 2)=1 "
                                + "then cast(substring(aa.storagecode,8,3) as int ) * -1  else cast(substring(aa.storagecode,8,3) as int) end  ) "
                                + " when cc.pickroute ='3' then  (  case when (cast(substring(aa.storagecode,5,3) as int) % 2)=0 "
                                + "then cast(substring(aa.storagecode,8,3) as int ) * -1  else cast(substring(aa.storagecode,8,3) as int) end  ) "
                                + " else  (  case when (((cast(substring(aa.storagecode,5,3) as int) + 1) / 2) % 2)=0 then "
                                + "cast(substring(aa.storagecode,8,3) as int )  *-1  else cast(substring(aa.storagecode,8,3) as int) end  ) end ,substring(aa.storagecode,11,1) ";
                        }
                        else if ("1" == flag_order)
                        {    //2--由北到南 即从 72 ， 。。。 , 1
                            // Same keys as order "0", except character 11 sorts before the signed
                            // p key instead of after it.
                            strSql = strSql +
                                " ,case when cc.pickroute = '0' then  (  substring(aa.storagecode,5,3)  ) "
                                + " when cc.pickroute = '1' then  (  (cast(substring(aa.storagecode,5,3) as int))/2  ) "
                                + " when cc.pickroute = '3' then  (  substring(aa.storagecode,5,3) ) "
                                + " else  (  (cast(substring(aa.storagecode,5,3) as int)+1)/2  ) "
                                + " end  ,substring(aa.storagecode,11,1)"
                                + "  ,case when cc.pickroute = '0' then  (  case when (cast(substring(aa.storagecode,5,3) as int )"
                                + " % 2)=1 "
                                + "then cast(substring(aa.storagecode,8,3) as int  )* -1  else cast(substring(aa.storagecode,8,3) as int)"
                                + " end   )  when cc.pickroute = '1' then"
                                + "  (  case when (((cast(substring(aa.storagecode,5,3) as int)) / 2) % 2)=1 then"
                                + " cast(substring(aa.storagecode,8,3) as int ) * -1  else cast(substring(aa.storagecode,8,3) as int)"
                                + " end   )  when cc.pickroute ='3' then (  case when (cast(substring(aa.storagecode,5,3) as int) % 2)=0 "
                                + "then cast(substring(aa.storagecode,8,3) as int ) * -1 "
                                + " else cast(substring(aa.storagecode,8,3) as int) end  ) "
                                + " else  (  case when (((cast(substring(aa.storagecode,5,3) as int) + 1) / 2) % 2)=0 "
                                + "then cast(substring(aa.storagecode,8,3) as int) * -1  else cast(substring(aa.storagecode,8,3) as int) "
                                + "end  )"
                                + "end";
                        }
                        else if ("2" == flag_order)
                        {
                            // Character 11 leads, followed by the same n-based key and the signed
                            // p key.
                            strSql = strSql +
                                " ,substring(aa.storagecode,11,1)  "
                                + ",case when cc.pickroute = '0' then "
                                + " (  substring(aa.storagecode,5,3)  )  when cc.pickroute = '1' then "
                                + " (  (cast(substring(aa.storagecode,5,3) as int))/2  ) "
                                + " when cc.pickroute = '3' then  (  substring(aa.storagecode,5,3) ) "
                                + " else  (  (cast(substring(aa.storagecode,5,3) as int)+1)/2  ) "
                                + " end  ,case when cc.pickroute = '0' then "
                                + " (  case when (cast(substring(aa.storagecode,5,3) as int ) % 2) = 1"
                                + " then cast(substring(aa.storagecode,8,3) as int) * -1  "
                                + "else cast(substring(aa.storagecode,8,3) as int) end  )"
                                + "  when cc.pickroute = '1' "
                                + "then  (  case when (((cast(substring(aa.storagecode,5,3) as int)) / 2) % 2) = 1 then "
                                + "cast(substring(aa.storagecode,8,3) as int) * -1"
                                + "  else cast(substring(aa.storagecode,8,3) as int) end  ) "
                                + " when cc.pickroute ='3' then "
                                + "(  case when (cast(substring(aa.storagecode,5,3) as int) % 2) = 0 then "
                                + "cast(substring(aa.storagecode,8,3) as int ) * -1  else"
                                + " cast(substring(aa.storagecode,8,3) as int) end  )  else  (  case "
                                + "when (((cast(substring(aa.storagecode,5,3) as int) + 1) / 2) % 2) = 0 then "
                                + "cast(substring(aa.storagecode,8,3) as int ) * -1  else "
                                + "cast(substring(aa.storagecode,8,3) as int)   end  )"
                                + "end";
                        }

                        // invcode is the last sort key in every mode, so rows with equal location
                        // keys still come out in a fixed order.
                        strSql = strSql + " ,invcode ";
                        // One connection per pick-code pass. If OpenConnection returns null, the
                        // using block accepts it and this pass is skipped.
                        using (OdbcConnection db_connection = _WMSService.OpenConnection(_DBNo))
                        {
                            if (db_connection != null)
                            {

                                db_connection.Open();
                                using (OdbcConnEx odbcConnEx = new OdbcConnEx(db_connection))
                                {
                                    try
                                    {


                                        // A null list is handled as a failed query: the pass rolls
                                        // back, unlocks and returns the SQL text. An empty list
                                        // leaves nothing to update and nothing to commit.
                                        List<Hashtable> rs = odbcConnEx.QueryData(strSql);
                                        if (rs == null)
                                        {
                                            odbcConnEx.Rollback();
                                            SetLock(p_warehousecode, false, DBNo);
                                            db_connection.Close();
                                            returnstr[0] = "-1";
                                            returnstr[1] = "开始启动任务，汇总出错：" + strSql;
                                            return returnstr;
                                        }
                                        if (rs.Count == 0)
                                        {
                                        }
                                        else
                                        {
                                            // Each row may open a new group before it is stamped.
                                            // A new group resets icount and fetches the next group
                                            // number on this same connection.
                                            foreach (Hashtable ht in rs)
                                            {
                                                string id = _pf.IfNull(ht["id"]);
                                                string areacode = _pf.IfNull(ht["areacode"]);
                                                string toolcode = _pf.IfNull(ht["toolcode"]);
                                                string pickcode = _pf.IfNull(ht["pickcode"]);
                                                string clflag = _pf.IfNull(ht["clflag"]);
                                                string onepick = _pf.IfNull(ht["onepick"]);
                                                // With 034 = "0", each group is bound to one tool,
                                                // one area and one pick code.
                                                if ("0" == flag_force)
                                                {
                                                    // onepick N areas also cap a group at p_count rows.
                                                    // With p_count 20, row 21 of the same tool, area and
                                                    // pick code opens a new group.
                                                    if ("N" == onepick)
                                                    {  //(ONEPICK:N) 厢内多拣			
                                                        if ("0" == flag_wave)
                                                        {
                                                            // p_toolcode_1_last holds the previous areacode, not
                                                            // a tool code.
                                                            if (icount >= p_count
                                                                || p_toolcode_last != toolcode
                                                                || p_toolcode_1_last != areacode
                                                                || p_pickcode_last != pickcode)
                                                            {
                                                                icount = 0;
                                                                p_toolcode_last = toolcode;
                                                                p_pickcode_last = pickcode;
                                                                p_toolcode_1_last = areacode;
                                                                groupno = string.Empty;
                                                                orderno = string.Empty;
                                                                // A failed group-number lookup rolls back this pass,
                                                                // unlocks, and returns GetGroupNo's own -1 result.
                                                                string[] getGroupNoStr = GetGroupNo(odbcConnEx, p_warehousecode);
                                                                if (getGroupNoStr[0] != "0")
                                                                {
                                                                    odbcConnEx.Rollback();
                                                                    db_connection.Close();
                                                                    SetLock(p_warehousecode, false, DBNo);
                                                                    return getGroupNoStr;
                                                                }
                                                                groupno = getGroupNoStr[1];
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Batch mode adds a clflag change as one more
                                                            // boundary.
                                                            if (icount >= p_count || clflag_last
                                                                != clflag || p_toolcode_last
                                                                != toolcode || p_toolcode_1_last != areacode
                                                                || p_pickcode_last != pickcode)
                                                            {
                                                                icount = 0;
                                                                p_toolcode_last = toolcode;
                                                                p_pickcode_last = pickcode;
                                                                clflag_last = clflag;
                                                                p_toolcode_1_last = areacode;
                                                                groupno = string.Empty;
                                                                orderno = string.Empty;
                                                                string[] getGroupNoStr = GetGroupNo(odbcConnEx, p_warehousecode);
                                                                if (getGroupNoStr[0] != "0")
                                                                {
                                                                    odbcConnEx.Rollback();
                                                                    db_connection.Close();
                                                                    SetLock(p_warehousecode, false, DBNo);
                                                                    return getGroupNoStr;
                                                                }
                                                                groupno = getGroupNoStr[1];

                                                            }

                                                        }
                                                    }
                                                    else
                                                    {    //--(ONEPICK:Y)厢内不能多拣
                                                        // onepick Y has no row limit: a group ends only when
                                                        // the tool, area or pick code changes.
                                                        if ("0" == flag_wave)
                                                        {
                                                            if ((p_toolcode_last != toolcode)
                                                                || (p_toolcode_1_last != areacode)
                                                                || (p_pickcode_last != pickcode))
                                                            {
                                                                icount = 0;
                                                                p_toolcode_last = toolcode;
                                                                p_toolcode_1_last = areacode;
                                                                p_pickcode_last = pickcode;
                                                                groupno = string.Empty;
                                                                orderno = string.Empty;
                                                                string[] getGroupNoStr = GetGroupNo(odbcConnEx, p_warehousecode);
                                                                if (getGroupNoStr[0] != "0")
                                                                {
                                                                    odbcConnEx.Rollback();
                                                                    db_connection.Close();
                                                                    SetLock(p_warehousecode, false, DBNo);
                                                                    return getGroupNoStr;
                                                                }
                                                                groupno = getGroupNoStr[1];
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Batch mode adds a clflag change to the same test.
                                                            if ((p_toolcode_last != toolcode)
                                                                || (p_toolcode_1_last != areacode)
                                                                || (p_pickcode_last != pickcode) || (clflag_last != clflag))
                                                            {
                                                                icount = 0;
                                                                p_toolcode_last = toolcode;
                                                                p_toolcode_1_last = areacode;
                                                                clflag_last = clflag;
                                                                p_pickcode_last = pickcode;
                                                                groupno = string.Empty;
                                                                orderno = string.Empty;
                                                                string[] getGroupNoStr = GetGroupNo(odbcConnEx, p_warehousecode);
                                                                if (getGroupNoStr[0] != "0")
                                                                {
                                                                    odbcConnEx.Rollback();
                                                                    db_connection.Close();
                                                                    SetLock(p_warehousecode, false, DBNo);
                                                                    return getGroupNoStr;
                                                                }
                                                                groupno = getGroupNoStr[1];

                                                            }
                                                        }
                                                    }
                                                }
                                                else if ("1" == flag_force)
                                                { //((ONEPICK:N) 厢内多拣)  （ONEPICK:Y)厢内不能多拣
                                                    // 034 = "1" ignores area, onepick and the row limit.
                                                    // Only a tool or pick-code change (plus clflag in
                                                    // batch mode) opens a group.
                                                    if ("0" == flag_wave)
                                                    {
                                                        if (p_toolcode_last != toolcode
                                                            || p_pickcode_last != pickcode)
                                                        {
                                                            icount = 0;
                                                            p_toolcode_last = toolcode;
                                                            p_pickcode_last = pickcode;
                                                            groupno = string.Empty;
                                                            orderno = string.Empty;
                                                            string[] getGroupNoStr = GetGroupNo(odbcConnEx, p_warehousecode);
                                                            if (getGroupNoStr[0] != "0")
                                                            {
                                                                odbcConnEx.Rollback();
                                                                db_connection.Close();
                                                                SetLock(p_warehousecode, false, DBNo);
                                                                return getGroupNoStr;
                                                            }
                                                            groupno = getGroupNoStr[1];

                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (p_toolcode_last != toolcode || p_pickcode_last != pickcode || clflag_last != clflag)
                                                        {
                                                            icount = 0;
                                                            p_toolcode_last = toolcode;
                                                            clflag_last = clflag;
                                                            p_pickcode_last = pickcode;
                                                            groupno = string.Empty;
                                                            orderno = string.Empty;
                                                            string[] getGroupNoStr = GetGroupNo(odbcConnEx, p_warehousecode);
                                                            if (getGroupNoStr[0] != "0")
                                                            {
                                                                odbcConnEx.Rollback();
                                                                db_connection.Close();
                                                                SetLock(p_warehousecode, false, DBNo);
                                                                return getGroupNoStr;
                                                            }
                                                            groupno = getGroupNoStr[1];

                                                        }
                                                    }
                                                }
                                                // Each row's update is issued after BeginTraction on
                                                // the shared wrapper; the whole pass is committed
                                                // once, after the loop.
                                                odbcConnEx.BeginTraction();
                                                // icount is incremented before use, so the first row
                                                // of a group gets orderno 00000001.
                                                icount = icount + 1;
                                                // orderno is the row's 1-based position in its group
                                                // as 8 zero-padded digits. Icount 3 gives 100000003,
                                                // and characters 1 to 8 of that give 00000003.
                                                p_groupno = 100000000 + icount;
                                                p_groupno_str = Convert.ToString(p_groupno).Trim();
                                                p_groupno_str = p_groupno_str.Substring(1, 8);
                                                // Sets status '0', the starting user, both wave
                                                // numbers, today's date (style 120) and time (style
                                                // 108, hh:mi:ss), the group and orderno. The
                                                // taskstatus = 'm' condition leaves a row untouched
                                                // if another run has already started it.
                                                strSql = "update WH_PICK with (readpast,rowlock) "
                                                    + @"set taskstatus = '0',startman = '" + EscapeSql(p_pno) +
                                                    "',start_waveno = '" + start_waveno + "',tstart_waveno ='"
                                                    + p_tstart_waveno +
                                                    @"',startdate = convert(varchar(10),getdate(),120),starttime = convert(varchar(10),getdate(),108),"
                                                    + @"groupno = '" + groupno + "',orderno = '" +
                                                    p_groupno_str + "' where id = " + id + " and warehousecode ='"
                                                    + EscapeSql(p_warehousecode) + "' and"
                                                    + @"  taskstatus = 'm'";
                                                odbcConnEx.commandText = strSql;
                                                odbcConnEx.ExecuteScalar();
                                            }
                                            // When 012 = "1" and no p_dpstype is given, started
                                            // rows of this owner move straight to status 'd' with
                                            // dpsstatus Y. This applies to rows whose own outtype
                                            // is 1 and whose location has outtype 1 in
                                            // bd_storageinfo.
                                            if ("1" == flag_cl)
                                            {
                                                if (p_dpstype == string.Empty)
                                                {
                                                    odbcConnEx.commandText =
                                                        @"update WH_PICK  with (readpast,rowlock)  set taskstatus='d',dpsstatus='Y'"
                                                    + " where "
                                                    + @" warehouseCode='" + EscapeSql(p_warehousecode) + "' and ownerCode='" +
                                                    EscapeSql(p_ownercode) + "' and taskstatus='0'  and storagecode in "
                                                    + @" (select storagecode "
                                                    + @" from bd_storageinfo where outtype='1' )    and tasknum % 1 = 0 and outtype = '1' ";
                                                    odbcConnEx.ExecuteScalar();
                                                }
                                            }
                                            // Records the successful start against so_order_h
                                            // orders whose hdcode is in p_strinfo. It runs the SQL
                                            // built by GetOrderOpationSQL_Where before the same
                                            // Commit as the row updates.
                                            odbcConnEx.commandText = GetOrderOpationSQL_Where("so_order_h", "ordercode",
                                                " and hdcode in ('" + EscapeSqlList(p_strinfo) + "') and warehousecode = '"
                                  + EscapeSql(p_warehousecode) + "'", "出库订单", "任务启动,成功", p_pno, p_warehousecode);
                                            odbcConnEx.ExecuteScalar();
                                            // Committing here makes this pass's group numbers and
                                            // status changes visible together.
                                            odbcConnEx.Commit();
                                            db_connection.Close();
                                        }
                                    }
                                    catch (Exception exc)
                                    {
                                        // Any exception in the pass is reported with its message
                                        // and the last command text. It is logged with the failing
                                        // line found from the stack trace, and then the pass rolls
                                        // back, unlocks and closes.
                                        returnstr[0] = "-1";
                                        returnstr[1] = "汇总失败:" + exc.Message + "--" + odbcConnEx.commandText;
                                        InLog("汇总失败,抛出异常", getErrorRowNow(exc.StackTrace, FileName)
                                            + "\r\n 错误信息:" + exc.Message, p_pno, DBNo);
                                        odbcConnEx.Rollback();
                                        SetLock(p_warehousecode, false, DBNo);
                                        db_connection.Close();
                                        return returnstr;
                                    }
                                }
                            }
                        }
                    }
                    // Reached after all passes finish.
                    returnstr[0] = "0";
                    returnstr[1] = "汇总成功";
                }
                else if (str_4[0, 0] == "1")
                {
                    returnstr[0] = "0";
                    returnstr[1] = "汇总成功";
                }
                else if (str_4[0, 0] == "-1")
                {
                    // A failed pick-code query is reported, but control still falls through to the
                    // unlock below.
                    returnstr[0] = "-1";
                    returnstr[1] = "汇总失败:" + str_4[0, 1] + "--" + strSql;
                }

                // Releases the lock on every path that reaches here. A failed unlock replaces the
                // result with its own.
                string[] lock_1 = SetLock(p_warehousecode, false, DBNo);
                if (lock_1[0] != "0")
                {
                    return lock_1;
                }
            }
            catch (Exception exc)
            {
                // Unlocking first keeps later runs from being refused with code 2; then the error
                // is logged.
                SetLock(p_warehousecode, false, DBNo);
                returnstr[0] = "-1";
                returnstr[1] = "汇总失败";
                InLog("汇总失败,抛出异常", getErrorRowNow(exc.StackTrace, FileName)
                    + "\r\n 错误信息:" + exc.Message, p_pno, DBNo);
            }
            return returnstr;
        }
        /// <summary>
        /// Returns ["0", next group number] or ["-1", message]. Reads the warehouse's highest
        /// groupno and adds one, keeping 8 zero-padded digits. Because numbers built here are all 8
        /// digits with leading zeros, the text max in SQL matches the numeric max. The nolock read
        /// also sees groupno values already written but not yet committed, so numbers used earlier
        /// in the same pass are counted.
        /// </summary>
        public string[] GetGroupNo(OdbcConnEx odbcConnEx, string warehousecode)
        {
            string[] returnstr = new string[2];
            returnstr[0] = "0";
            string strSql = @"select isnull(max(aa.groupno),'') groupno " +
                " from WH_PICK aa with (nolock) where warehousecode ='" + EscapeSql(warehousecode) + "'";
            List<Hashtable> rs = odbcConnEx.QueryData(strSql);
            if (rs == null)
            {
                // On a failed query the underlying connection is closed here, before the caller
                // rolls back.
                odbcConnEx.odbcConnection.Close();
                returnstr[0] = "-1";
                returnstr[1] = "GetGroupNo汇总出错,获取分组号失败：" + strSql;
                return returnstr;
            }
            // An empty result starts at 00000001, the same value a blank maximum yields below.
            if (rs.Count == 0)
            {
                returnstr[1] = "00000001";
            }
            else
            {
                // A null or blank maximum counts as 00000000.
                returnstr[1] = rs[0]["groupno"] != null ?
                    rs[0]["groupno"].ToString().Trim() : "00000000";
                returnstr[1] = returnstr[1] !=
                    string.Empty ? returnstr[1].Trim() : "00000000";
                // Adding 100000001 instead of 1 puts a leading 1 in front of the number, so
                // dropping it keeps the zero padding: "00000041" becomes 100000042. Any 8-digit
                // value plus 100000001 stays below 200000000, which fits Int32.
                returnstr[1] = Convert.ToString(
                    100000001 + Convert.ToInt32(returnstr[1]));
                // Dropping the first character removes that leading 1; 100000042 becomes 00000042.
                returnstr[1] = returnstr[1].Substring(1, 8);
            }
            return returnstr;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its SQL string literal; a'b becomes
        /// a''b. Null is returned as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Escapes a ','-separated list one item at a time: A','B'C becomes A','B''C. The
        /// separators still close and reopen the literals of an IN list, while a quote inside an
        /// item is doubled.
        /// </summary>
        private static string EscapeSqlList(string value)
        {
            if (value == null)
            {
                return null;
            }
            // Splitting on the full ',' sequence, not on a bare comma, leaves commas inside items
            // alone.
            string[] parts = value.Split(new[] { "','" }, StringSplitOptions.None);
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = EscapeSql(parts[i]);
            }
            return string.Join("','", parts);
        }

    }
}
