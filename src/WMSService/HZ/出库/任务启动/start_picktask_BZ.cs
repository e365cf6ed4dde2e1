/*
 * Starts sowing (seeding) pick tasks: for each selected pick code whose header rows in WH_PICKBZ_H
 * are still in status 'm', it numbers the seeding positions of its orders, sorts the header rows
 * by area and a code derived from the storage code, and marks them started with a shared group
 * number and a running order number. DoHZ reads the warehouse strategy settings first, then takes
 * a per-warehouse row lock in SM_HZLOCK. It works pick code by pick code, each in its own
 * transaction, and releases the lock on every exit taken after the lock was set. GetGroupNo
 * supplies the next group number from the same open connection, and SqlText and SqlTextList escape
 * values spliced into the SQL text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using WMSService;
using System.Data.Odbc;

namespace WMSService.HZ.出库.任务启动
{
    /// <summary>
    /// Fields such as _DBNo, lockNum, _pf and sm_StrategyInfo, and helpers such as SetLock,
    /// GetPointInfo and InLog, are not declared here, so they come from HzTemplet or its bases.
    /// </summary>
    public class start_picktask_BZ : HzTemplet
    {
        //商品汇总唛头规则参照SM_STRATEGYINFO表的012  相同不种：null  不分唛头汇总：0  分区域不分唛头：1  分区域分唛头：2

        //播种任务启动
        //查询未启动的播种任务 （选择知道播种单，未知播种单）
        public string[] DoHZ(string p_warehousecode, string p_ownercode, string p_sqlwhere, string p_strtype, string p_strinfo, int p_count, string p_pno,  string p_picktype, string p_dpstype, decimal p_maxqty, string DBNo, string Language)
        {
            // Both values are stored on the instance before any other call. lockNum selects this
            // operation's row in SM_HZLOCK below.
            _DBNo = DBNo;
            lockNum = "07";

            string[] lInfo = new string[2];
            string strSql = string.Empty;
            // lockSet records whether SetLock(true) has succeeded, so the outermost catch releases
            // only a lock this call actually took.
            string lockStatus = "N";
            bool lockSet = false;
            string[] result; 

            try
            {
                // An empty warehouse code is rejected before any database access. No lock has been
                // taken yet, so nothing needs releasing.
                if (p_warehousecode == string.Empty)
                {
                    lInfo[0] = "1";
                    lInfo[1] = GetPointInfo("Public_WarehouseCodeNotEmpty", Language, DBNo); //仓库编码不能为空
                    return lInfo;
                }

                // Loads the warehouse strategy settings into sm_StrategyInfo. The three lookups
                // below read them, so this call must come first.
                result = GetSm_StrategyInfoNew(p_warehousecode, "", DBNo, Language);
                if (result[0] != "0")
                {
                    return result;
                }

                // Settings 012, 020 and 034 must all be non-blank or the start is refused. Of the
                // three, only 020 (dpkgemerge) changes what this method does: it picks the sort
                // order of header rows further down.
                string todpkge = _pf.GetDictionaryValue(sm_StrategyInfo, "012");
                if (todpkge.Trim().Length == 0)
                {
                    lInfo[0] = "1";
                    lInfo[1] = string.Format(GetPointInfo("Public_clNotFound", Language, DBNo), "012"); //策略(012)未设定相同唛头规则 
                    return lInfo;
                }

                string dpkgemerge = _pf.GetDictionaryValue(sm_StrategyInfo, "020");
                if (dpkgemerge.Trim().Length == 0)
                {
                    lInfo[0] = "1";
                    lInfo[1] = string.Format(GetPointInfo("Public_clNotFound", Language, DBNo), "020");  //策略(020)未找到任务汇总维度
                    return lInfo;
                }
                string wv_putplanbyarea = _pf.GetDictionaryValue(sm_StrategyInfo, "034");
                if (wv_putplanbyarea.Trim().Length == 0)
                {
                    lInfo[0] = "1";
                    lInfo[1] = string.Format(GetPointInfo("Public_clNotFound", Language, DBNo), "034"); //策略(034)未启用播种墙上架策略
                    return lInfo;
                }


                // _QueryData reports a status in [0,0] and the first value in [1,0]. Status "1" is
                // reported as a missing lock row, and "-1" as an error.
                strSql = "select status from SM_HZLOCK where lockcode ='" + lockNum + "' and warehousecode ='" + SqlText(p_warehousecode) + "' ";
                string[,] results = _WMSService._QueryData(strSql, DBNo);
                if (results[0, 0] == "1")
                {
                    lInfo[0] = "1";
                    lInfo[1] = GetPointInfo("Sys_BZTaskStart_NoLock", Language, DBNo);
                    return lInfo;
                }
                if (results[0, 0] == "-1")
                {
                    lInfo[0] = "-1";
                    lInfo[1] = GetPointInfo("Sys_IsRunning", Language, DBNo);
                    return lInfo;
                }
                else
                {
                    lockStatus = results[1, 0];
                    // Status "Y" means another start for this warehouse is running, so this call
                    // returns "2" without touching the lock.
                    if (lockStatus == "Y")
                    {
                        lInfo[0] = "2";
                        lInfo[1] = GetPointInfo("Sys_IsRunning", Language, DBNo);
                        return lInfo;
                    }

                    // The lock is set before any task is read or updated. Every later return path
                    // calls SetLock(false) to undo it.
                    string[] lInfoLock = SetLock(p_warehousecode, true, DBNo);
                    if (lInfoLock[0] != "0")
                    {
                        return lInfoLock;
                    }
                    lockSet = true;


                    // A zero count defaults to 20 and a zero maximum quantity defaults to 1000.
                    if (p_count == 0)
                    {
                        p_count = 20;
                    }
                    if (p_maxqty == 0)
                    {
                        p_maxqty = 1000;
                    }

                    p_sqlwhere = " and aa.warehouseCode = '" + SqlText(p_warehousecode) + "' ";
                    // The filter that reaches the header query restricts rows to the pick codes
                    // listed in p_strinfo. Each code is escaped by SqlTextList and wrapped by the
                    // surrounding quotes here.
                    p_sqlwhere = " and aa.pickcode in('" + SqlTextList(p_strinfo) + "') ";
                    
                    string areacode = "###";
                   
                    
                    // tmpPickCode starts at "###", which no real pick code is expected to equal.
                    // This guarantees the first header row triggers a new group number and resets
                    // the order counter.
                    string tmpPickCode = "###";

                    string auto_groupno = string.Empty;
                    string auto_orderno = string.Empty;
                    int int_orderno = 0;
                   
                    // Returns one row per pick code still in status 'm', ordered by pick code,
                    // together with its outtype and mtype.
                    strSql = " select distinct pickcode,outtype,mtype from WH_PICKBZ_H aa  where aa.taskstatus='m' " + p_sqlwhere + " order by pickcode";
                    // If OpenConnection returns null, the whole block is skipped and control goes
                    // straight to the lock release after it.
                    using (OdbcConnection odbcConnection = _WMSService.OpenConnection(_DBNo))
                    {
                        if (odbcConnection != null)
                        {
                            odbcConnection.Open();
                            using (OdbcConnEx odbcConnEx = new OdbcConnEx(odbcConnection))
                            {
                                try
                                {
                                    // QueryData returns null on a query failure, which is told
                                    // apart from an empty list. An empty list means there is
                                    // nothing to start, and the code falls through to the lock
                                    // release.
                                    List<System.Collections.Hashtable> resultHashtables = odbcConnEx.QueryData(strSql);
                                    if (resultHashtables == null)
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        odbcConnection.Close();
                                        lInfo[0] = "-1"; lInfo[1] = "播种任务启动，查询未启动的播种任务，汇总出错,sql语句" + strSql;
                                        return lInfo;
                                    }
                                    if (resultHashtables.Count == 0)
                                    { }
                                    else
                                    {
                                        string area = string.Empty;

                                        string pickcode = string.Empty;
                                        string outtype = string.Empty;
                                        string mtype = string.Empty;
                                    
                                        string id = string.Empty;
                                        string[] result2;
                                        foreach (System.Collections.Hashtable resultHashtable in resultHashtables)
                                        {
                                            pickcode = _pf.IfNull(resultHashtable["pickcode"]);
                                            outtype = _pf.IfNull(resultHashtable["outtype"]);
                                            mtype = _pf.IfNull(resultHashtable["mtype"]);
                                            
                                            // autoptk = 1 skips seeding-position numbering for the
                                            // pick. outtype "3" always sets it. For outtype "4" it
                                            // depends on the clflag lookup below.
                                            int autoptk = 0;
                                            if (outtype.Equals("3"))
                                            {
                                                autoptk = 1;
                                            }
                                            if(outtype.Equals("4"))
                                            {
                                                strSql = "select id from wh_pickbz_b where pickcode ='" + pickcode + "' and clflag ='Y'";
                                                string[,] res = _WMSService._QueryData(strSql, odbcConnEx);
                                                // The [0,0] status is the same one read by the lock
                                                // check. When it equals "1" for the clflag = 'Y'
                                                // lookup, the pick is handled as automatic.
                                                if (res[0, 0].Equals("1"))
                                                {
                                                    autoptk = 1;
                                                }
                                            }
                                            

                                            try
                                            {
                                                // Each pick code runs in its own transaction and is
                                                // committed on its own. A failure in a later pick
                                                // rolls back only that pick, and earlier picks stay
                                                // started.
                                                odbcConnEx.BeginTraction();
                                                if (autoptk == 0)
                                                {
                                                    string bzTypeStr = " ";
                                                    if (mtype.Equals("2"))
                                                    {
                                                        bzTypeStr = " and bztype ='2'";
                                                    }
                                                    else
                                                    {
                                                        bzTypeStr = " and bztype ='1'";
                                                    }
                                                    string gandPicktype = " and clflag ='Y'";
                                                    // For outtype "4", the distinct orders are limited
                                                    // to detail rows with clflag = 'Y'.
                                                    strSql = "select distinct ordercode from wh_pickbz_b where pickcode ='" + pickcode + "' ";
                                                    int i = 0;
                                                    if (outtype.Equals("4"))
                                                    {
                                                        strSql += gandPicktype;
                                                    }
                                                    List<System.Collections.Hashtable> bzResultHashtables = odbcConnEx.QueryData(strSql);
                                                    if (bzResultHashtables == null)
                                                    {
                                                        odbcConnEx.Rollback();
                                                        SetLock(p_warehousecode, false, DBNo);
                                                        odbcConnection.Close();
                                                        lInfo[0] = "-1"; lInfo[1] = "播种任务启动，分配播种位，汇总出错,sql语句" + strSql;
                                                        return lInfo;
                                                    }
                                                    if (bzResultHashtables.Count == 0)
                                                    { }
                                                    else
                                                    {
                                                        foreach (System.Collections.Hashtable bzResultHashtable in bzResultHashtables)
                                                        {
                                                            // Orders get seeding numbers 1, 2, 3 in the order
                                                            // the distinct query returns them. The update
                                                            // touches every detail row of that order in the
                                                            // warehouse, not only the rows of this pick code.
                                                            // For example, the second distinct order gets
                                                            // bzwareno '2'.
                                                            i++;
                                                            string ordercode = _pf.IfNull(bzResultHashtable["ordercode"]);
                                                            odbcConnEx.commandText = "update wh_pickbz_b set bzwareno = '" + Convert.ToString(i) + "' where ordercode ='" + SqlText(ordercode) + "' and warehousecode ='" + SqlText(p_warehousecode) + "'";
                                                            odbcConnEx.ExecuteScalar();
                                                        }
                                                    }
                                                }
                                                // The base query ends with "order by bb.areacode",
                                                // and each 020 branch below appends further sort
                                                // keys to that same ORDER BY. Rows are therefore
                                                // always grouped by area first. For any other 020
                                                // value, area is the only sort key.
                                                string strSqlPre = "select aa.id,bb.areacode from WH_PICKBZ_H aa,BD_STORAGEINFO bb,BD_AREAINFO cc " +
                                                                     " where aa.storagecode=bb.storagecode " +
                                                                     " and bb.areacode = cc.areacode " +
                                                                     " and aa.warehousecode = cc.warehousecode " +
                                                                     " and aa.pickcode ='" + pickcode + "' " +
                                                                    " order by bb.areacode ";

                                                if (dpkgemerge == "0")
                                                {
                                                    // For 020 = "0", the sort keys after area are: a
                                                    // group value taken from characters 5–7 of the
                                                    // storage code, then characters 8–10 with a sign
                                                    // that alternates between groups, then character 11.
                                                    // For pickroute '0' and '3' the group value is the
                                                    // 5–7 segment itself. For '1' it is segment/2. For
                                                    // any other route it is (segment+1)/2. Example
                                                    // (other route): segments 003 and 004 both give
                                                    // group 2, which is even, so their 8–10 values are
                                                    // negated and sort high-to-low. Segments 005 and 006
                                                    // give group 3 and sort low-to-high.
                                                    strSqlPre += " ,case when cc.pickroute = '0' then " +
                                                               " ( " +
                                                               " substring(aa.storagecode,5,3)" +
                                                               " ) " +
                                                               " when cc.pickroute = '1' then " +
                                                               " ( " +
                                                               " (cast(substring(aa.storagecode,5,3) as int)) / 2" +
                                                               " ) " +
                                                               " when cc.pickroute = '3' then " +
                                                               " ( " +
                                                               " substring(aa.storagecode,5,3) " +
                                                               " ) " +
                                                               " else " +
                                                               " ( " +
                                                               " (cast(substring(aa.storagecode,5,3) as int) + 1) / 2" +
                                                               " ) " +
                                                               " end " +
                                                               " ,case when cc.pickroute = '0' then " +
                                                               " ( " +
                                                               " case when (cast(substring(aa.storagecode,5,3) as int) % 2)=1 then cast(substring(aa.storagecode,8,3) as int ) * -1 " +
                                                               " else cast(substring(aa.storagecode,8,3) as int) end " +
                                                               " ) " +
                                                               " when cc.pickroute = '1' then " +
                                                               " ( " +
                                                               " case when (((cast(substring(aa.storagecode,5,3) as int)) / 2) % 2)=1 then cast(substring(aa.storagecode,8,3) as int ) * -1 " +
                                                               " else cast(substring(aa.storagecode,8,3) as int) end " +
                                                               " ) " +
                                                               " when cc.pickroute ='3' then " +
                                                               " ( " +
                                                               " case when (cast(substring(aa.storagecode,5,3) as int) % 2)=0 then cast(substring(aa.storagecode,8,3) as int ) * -1 " +
                                                               " else cast(substring(aa.storagecode,8,3) as int) end " +
                                                               " ) " +
                                                               " else " +
                                                               " ( " +
                                                               " case when (((cast(substring(aa.storagecode,5,3) as int) + 1) / 2) % 2)=0 then cast(substring(aa.storagecode,8,3) as int ) " +
                                                               " *-1 " +
                                                               " else cast(substring(aa.storagecode,8,3) as int) end " +
                                                               " ) end " +
                                                               " ,substring(aa.storagecode,11,1) ";
                                                }
                                                else if (dpkgemerge == "1")
                                                {
                                                    // For 020 = "1", the same group value and signed
                                                    // 8–10 key are used, but character 11 comes before
                                                    // the signed key. Example (pickroute '0'): segment
                                                    // 003 is odd, so position 012 sorts as -12, ahead of
                                                    // position 005 (-5) in that group.
                                                    strSqlPre += " ,case when cc.pickroute = '0' then " +
                                                               " ( " +
                                                               " substring(aa.storagecode,5,3)" +
                                                               " ) " +
                                                               " when cc.pickroute = '1' then " +
                                                               " ( " +
                                                               " (cast(substring(aa.storagecode,5,3) as int))/2" +
                                                               " ) " +
                                                               " when cc.pickroute = '3' then " +
                                                               " ( " +
                                                               " substring(aa.storagecode,5,3) " +
                                                               " ) " +
                                                               " else " +
                                                               " ( " +
                                                               " (cast(substring(aa.storagecode,5,3) as int)+1)/2" +
                                                               " ) " +
                                                               " end " +
                                                               " ,substring(aa.storagecode,11,1) " +

                                                               " ,case when cc.pickroute = '0' then " +
                                                               " ( " +
                                                               " case when (cast(substring(aa.storagecode,5,3) as int ) % 2)=1 then cast(substring(aa.storagecode,8,3) as int  )* -1 " +
                                                               " else cast(substring(aa.storagecode,8,3) as int) end  " +
                                                               " ) " +
                                                               " when cc.pickroute = '1' then " +
                                                               " ( " +
                                                               " case when (((cast(substring(aa.storagecode,5,3) as int)) / 2) % 2)=1 then cast(substring(aa.storagecode,8,3) as int ) * -1 " +
                                                               " else cast(substring(aa.storagecode,8,3) as int) end  " +
                                                               " ) " +
                                                               " when cc.pickroute ='3' then " +
                                                               "( " +
                                                               " case when (cast(substring(aa.storagecode,5,3) as int) % 2)=0 then cast(substring(aa.storagecode,8,3) as int ) * -1 " +
                                                               " else cast(substring(aa.storagecode,8,3) as int) end " +
                                                               " ) " +
                                                               " else " +
                                                               " ( " +
                                                               " case when (((cast(substring(aa.storagecode,5,3) as int) + 1) / 2) % 2)=0 then cast(substring(aa.storagecode,8,3) as int) * -1 " +
                                                               " else cast(substring(aa.storagecode,8,3) as int) end " +
                                                               " ) " +
                                                               " end";
                                                }
                                                else if (dpkgemerge == "2")
                                                {
                                                    // For 020 = "2", character 11 is the first key after
                                                    // area, followed by the group value and then the
                                                    // signed 8–10 key. Example (pickroute '3'): segment
                                                    // 002 is even, so its positions are negated, while
                                                    // segment 001 keeps them positive.
                                                    strSqlPre += " ,substring(aa.storagecode,11,1) " +

                                                               " ,case when cc.pickroute = '0' then " +
                                                               " ( " +
                                                               " substring(aa.storagecode,5,3)" +
                                                               " ) " +
                                                               " when cc.pickroute = '1' then " +
                                                               " ( " +
                                                               " (cast(substring(aa.storagecode,5,3) as int))/2" +
                                                               " ) " +
                                                               " when cc.pickroute = '3' then " +
                                                               " ( " +
                                                               " substring(aa.storagecode,5,3) " +
                                                               " ) " +
                                                               " else " +
                                                               " ( " +
                                                               " (cast(substring(aa.storagecode,5,3) as int)+1)/2" +
                                                               " ) " +
                                                               " end " +

                                                               " ,case when cc.pickroute = '0' then " +
                                                               " ( " +
                                                               " case when (cast(substring(aa.storagecode,5,3) as int ) % 2) = 1 then cast(substring(aa.storagecode,8,3) as int) * -1 " +
                                                               " else cast(substring(aa.storagecode,8,3) as int) end " +
                                                               " ) " +
                                                               " when cc.pickroute = '1' then " +
                                                               " ( " +
                                                               " case when (((cast(substring(aa.storagecode,5,3) as int)) / 2) % 2) = 1 then cast(substring(aa.storagecode,8,3) as int) * -1 " +
                                                               " else cast(substring(aa.storagecode,8,3) as int) end " +
                                                               " ) " +
                                                               " when cc.pickroute ='3' then " +
                                                               "( " +
                                                               " case when (cast(substring(aa.storagecode,5,3) as int) % 2) = 0 then cast(substring(aa.storagecode,8,3) as int ) * -1 " +
                                                               " else cast(substring(aa.storagecode,8,3) as int) end " +
                                                               " ) " +
                                                               " else " +
                                                               " ( " +
                                                               " case when (((cast(substring(aa.storagecode,5,3) as int) + 1) / 2) % 2) = 0 then cast(substring(aa.storagecode,8,3) as int ) * -1 " +
                                                               " else cast(substring(aa.storagecode,8,3) as int)  " +
                                                               " end " +
                                                               " ) " +
                                                               " end";

                                                }

                                                // The join with BD_STORAGEINFO and BD_AREAINFO drops
                                                // header rows whose storage code or area does not
                                                // match. If none match, the pick code is skipped by
                                                // the continue below.
                                                List<System.Collections.Hashtable> resultHashtablesPre = odbcConnEx.QueryData(strSqlPre);
                                                if (resultHashtablesPre == null)
                                                {
                                                    SetLock(p_warehousecode, false, DBNo);
                                                    odbcConnection.Close();
                                                    lInfo[0] = "-1"; lInfo[1] = "播种任务启动，任务分组，汇总出错,查询预处理订单" + strSqlPre;
                                                    return lInfo;
                                                }
                                                if (resultHashtablesPre.Count == 0)
                                                { continue; }

                                                foreach (System.Collections.Hashtable resultHashtablePre in resultHashtablesPre)
                                                {
                                                    id = _pf.IfNull(resultHashtablePre["id"]);
                                                    area = _pf.IfNull(resultHashtablePre["areacode"]);

                                                    // All rows of one pick code arrive together, so this
                                                    // branch runs once per pick code. It draws a new
                                                    // group number inside the pick's transaction and
                                                    // restarts order numbering at 1.
                                                    if (tmpPickCode != pickcode)
                                                    {
                                                        int_orderno = 0;
                                                        areacode = area;
                                                        tmpPickCode = pickcode;

                                                        auto_groupno = string.Empty;
                                                        // GetGroupNo reads the current maximum through this
                                                        // same connection and transaction. Groups written
                                                        // for earlier pick codes in this call are already
                                                        // committed, so each pick code gets the next number.
                                                        result2 = GetGroupNo(odbcConnEx, p_warehousecode);

                                                        if (result2[0] != "0")
                                                        {
                                                            odbcConnEx.Rollback();
                                                            odbcConnection.Close();
                                                            SetLock(p_warehousecode, false, DBNo);
                                                            return result2;
                                                        }
                                                        auto_groupno = result2[1];
                                                    }


                                                    int_orderno++;
                                                    // Builds an 8-digit, zero-padded order number from
                                                    // the counter. For example, 1 becomes 100000001, and
                                                    // Substring(1, 8) gives "00000001". The counter
                                                    // grows within a pick code, and the sort order above
                                                    // decides which row gets which number.
                                                    int tmp = 100000000 + int_orderno;
                                                    auto_orderno = Convert.ToString(tmp).Trim();
                                                    auto_orderno = auto_orderno.Substring(1, 8);

                                                    // Marks the header row as started ('0') and records
                                                    // the starter, the date as yyyy-mm-dd (style 120),
                                                    // the time as hh:mi:ss (style 108), the group number
                                                    // and the order number. The id is inserted unquoted
                                                    // as a numeric key.
                                                    strSql = "update WH_PICKbz_h set taskstatus = '0',startman = '" + SqlText(p_pno) + "',startdate = convert(varchar(10),getdate(),120),starttime = convert(varchar(10),getdate(),108),groupno = '" + SqlText(auto_groupno) + "',orderno = '" + auto_orderno + "' where id = " + id;

                                                    odbcConnEx.commandText = strSql;
                                                    odbcConnEx.ExecuteScalar();
                                                }

                                                odbcConnEx.Commit();
                                            }
                                            catch (Exception ex)
                                            {
                                                // Any exception while starting one pick code,
                                                // including a non-numeric group number in
                                                // GetGroupNo, rolls back that pick's transaction. It
                                                // then releases the lock and logs the failing line
                                                // found from the stack trace and FileName.
                                                odbcConnEx.Rollback();
                                                SetLock(p_warehousecode, false, DBNo);
                                                odbcConnection.Close();
                                                lInfo[0] = "-1"; lInfo[1] = "播种任务启动,汇总失败";
                                                InLog("汇总失败,抛出异常", getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, p_pno, DBNo);
                                                return lInfo;
                                            }
                                        }
                                        
                                        //播种启动 更新单据状态
                                        odbcConnEx.commandText = GetOrderOpationSQL_Where("so_order_h", "ordercode", " and hdcode in ('" + SqlTextList(p_strinfo) + "') and warehousecode = '" + SqlText(p_warehousecode) + "'", "出库订单", "波次启动，成功", p_pno, p_warehousecode);
                                        odbcConnEx.ExecuteScalar();
                                        odbcConnEx.Commit();
                                        odbcConnection.Close();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // This catch covers failures outside the per-pick try, such as
                                    // the header query or the final order update. It releases the
                                    // lock and returns "-1" with a logged error.
                                    SetLock(p_warehousecode, false, DBNo);
                                    odbcConnection.Close();
                                    lInfo[0] = "-1"; lInfo[1] = "播种任务启动，汇总失败";
                                    InLog("播种任务启动,抛出异常", getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, p_pno, DBNo);
                                    return lInfo;
                                }
                            }
                        }
                    }
                    // On the normal path, the lock is released here. If the release fails, its
                    // result is returned in place of the success message.
                    string[] lInfoLockFalse = SetLock(p_warehousecode, false, DBNo);
                    if (lInfoLockFalse[0] != "0")
                    {
                        return lInfoLockFalse;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other exception is logged. The lock is released only when lockSet shows this
                // call had set it, so a lock owned by another run is left alone.
                lInfo[0] = "-1"; lInfo[1] = "启动失败";
                InLog("播种任务启动,抛出异常", getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, p_pno, DBNo);
                if (lockSet)
                {
                    SetLock(p_warehousecode, false, DBNo);
                }
                return lInfo;
            }

            lInfo[0] = "0"; lInfo[1] = "汇总成功";
            return lInfo;
        }
        //获取播种组号
        public string[] GetGroupNo(OdbcConnEx odbcConnEx, string warehousecode)
        {
            string[] result = new string[2];
            result[0] = "0";

            // isnull maps a warehouse with no group numbers to an empty string, which is then
            // treated as "00000000" below.
            string tmpstr = "select isnull(max(aa.groupno),'') groupno " +
                     " from WH_PICKBZ_H aa where warehousecode ='" + SqlText(warehousecode) + "' ";

            List<System.Collections.Hashtable> resultHashtables = odbcConnEx.QueryData(tmpstr);
            if (resultHashtables == null)
            {
                odbcConnEx.odbcConnection.Close();
                result[0] = "-1"; result[1] = "汇总出错,获取分组号失败,sql语句：" + tmpstr;
                return result;
            }
            else
            {
                if (resultHashtables.Count == 0)
                {
                    result[1] = "00000001";
                }
                else
                {
                    result[1] = resultHashtables[0]["groupno"] != null ? resultHashtables[0]["groupno"].ToString().Trim() : "00000000";
                    result[1] = result[1] != string.Empty ? result[1].Trim() : "00000000";
                    // The next number is max + 1, padded to 8 digits through the leading 1. For
                    // example, max "00000007" gives 100000008, which becomes "00000008". An empty
                    // max gives "00000001". Convert.ToInt32 throws if the stored maximum is not
                    // numeric.
                    result[1] = Convert.ToString(100000001 + Convert.ToInt32(result[1]));
                    result[1] = result[1].Substring(1, 8);
                }
                return result;
            }
        }
        /// <summary>
        /// Passed to getErrorRowNow so that logged exceptions point to this file.
        /// </summary>
        private string FileName = "start_picktask_BZ.cs";

        //字符串常量内的单引号加倍
        private static string SqlText(string value)
        {
            // Doubles each single quote so the value stays inside one SQL string literal. For
            // example, O'B becomes O''B. Null becomes an empty string.
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        //以 ',' 分隔的单号列表，逐项处理单引号
        private static string SqlTextList(string values)
        {
            if (values == null)
            {
                return string.Empty;
            }
            // The input already uses "','" between codes, and the caller adds the outer quotes.
            // Splitting on that separator lets each code be escaped alone and then rejoined. For
            // example, A1','B'2 becomes A1','B''2, which reads in SQL as ('A1','B''2').
            string[] items = values.Split(new string[] { "','" }, StringSplitOptions.None);
            for (int k = 0; k < items.Length; k++)
            {
                items[k] = SqlText(items[k]);
            }
            return string.Join("','", items);
        }
    }
}
