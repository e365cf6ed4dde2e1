/*
 * Starts pending move/replenishment tasks for one warehouse and assigns each one a group number
 * and an order number within its group. DoHZ first checks the strategy settings and the
 * per-warehouse run flag in SM_HZLOCK, then sets that flag through SetLock. It then selects the
 * matching wh_task_movegoods rows with status 'm' and sorts them with a location-based sequence
 * chosen by strategy "020". Every row is updated to status '0' inside one ODBC transaction, and
 * GetGroupNo is called on that same transaction whenever a new group begins. Each exit path taken
 * after the flag is set calls SetLock(false) again. Results are a two-element array of a code ("0"
 * success, "1" validation, "2" already running, "-1" failure) and a message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Web.Configuration;
using System.Security.Cryptography;

namespace WMSService.HZ.移库
{
    public class start_movetask : HzTemplet
    {
        /// <summary>
        /// Passed to getErrorRowNow in both catch blocks so that the logged stack location can be
        /// tied to this file.
        /// </summary>
        private string FileName = "start_movetask.cs";
        private string p_warehousecode = string.Empty;
        private string p_ID = string.Empty;
        private string p_operator = string.Empty;
        private decimal p_count = 0; //单组汇总个数
        private string p_starttype = string.Empty;//0:全部 1:按明细 ID批量
        private string p_billtype = string.Empty;

        /// <summary>
        /// p_count is the maximum number of tasks in one group, and 0 is replaced by 20.
        /// p_starttype "0" starts every pending task of the bill type, while any other value limits
        /// the run to the comma-separated IDs in p_ID.
        /// </summary>
        public string[] DoHZ(string p_warehousecode, string p_ID, string p_operator, decimal p_count, string p_starttype, string p_billtype, string DBNo, string Language)
        {
            _DBNo = DBNo;
            // "06" is the same lockcode that the SM_HZLOCK status query below filters on.
            lockNum = "06";
            string[] result = new string[2];
            string sql = string.Empty;
            string mark = "N";
            bool lockSet = false;
            //判断是否走汇总
            string[] result1 = this.GetSm_StrategyInfo(p_warehousecode, string.Empty, DBNo, Language);
            if (result1[0] != "0")
            {
                return result1;
            }
            try
            {
                if (p_warehousecode == string.Empty)
                {
                    result[0] = "1";
                    result[1] = this.GetPointInfo("Public_WarehouseCodeNotEmpty", Language, DBNo);
                    return result;
                }
                if (p_billtype == string.Empty)
                {
                    result[0] = "1";
                    result[1] = this.GetPointInfo("Public_OrderTypeIsNotEmpty", Language, DBNo);
                    return result;
                }
                // Strategy "020" picks the ordering scheme inside each group. The values "0", "1"
                // and "2" append position keys, and any other non-blank value keeps only the base
                // ORDER BY.
                string sTrategy020 = _pf.GetDictionaryValue(sm_StrategyInfo, "020");
                if (sTrategy020.Trim().Length == 0)
                {
                    result[0] = "1";
                    result[1] = string.Format(this.GetPointInfo("Public_clNotFound", Language, DBNo), "020");
                    return result;
                }
                //判断汇总状态
                sql = "select status from SM_HZLOCK where lockcode ='06' and warehousecode ='" + SqlText(p_warehousecode) + "' ";
                // As the code reads it, cell [0,0] is a status: "1" is reported as no lock row
                // configured, "-1" as a query error whose text is in [0,1], and otherwise [1,0]
                // holds the flag value from the first row.
                string[,] sm_lock = _WMSService._QueryData(sql, DBNo);
                if (sm_lock[0, 0] == "1")
                {
                    result[0] = "1";
                    result[1] = this.GetPointInfo("Sys_MoveTaskStart_NoLock", Language, DBNo);
                    return result;
                }
                if (sm_lock[0, 0] == "-1")
                {
                    result[0] = "-1";
                    result[1] = "启动移库补货任务失败";
                    InLog("查询移库任务启动汇总控制状态出错", "错误信息:" + sm_lock[0, 1] + "\r\nsql语句:" + sql, p_operator, DBNo);
                    return result;
                }
                mark = sm_lock[1, 0];
                // "Y" means a start is already in progress for this warehouse, so the call returns
                // "2" without touching the flag.
                if (mark == "Y")
                {
                    result[0] = "2";
                    result[1] = this.GetPointInfo("Sys_IsRunning", Language, DBNo);
                    return result;
                }
                // The flag is set before the transaction opens. lockSet lets the outer catch know
                // that it must clear the flag again.
                string[] rs = SetLock(p_warehousecode, true, DBNo);//设置移库启动汇总状态
                if (rs[0] != "0")
                {
                    return rs;
                }
                lockSet = true;
                if (p_count == 0)
                {
                    p_count = 20;
                }
                // These keys start as column-name literals, so the first row normally differs from
                // them and opens the first group.
                string Key_warehousecode = "warehousecode";
                string Key_ownercode = "ownercode";
                string Key_areacode = "areacode";
                string Key_ytoolcode = "ytoolcode";
                string Key_toolcode = "toolcode";

                int Count = 0;
                string groupno = string.Empty;
                string orderno = string.Empty;
                int o_Count = 0;
                int o_allCount = 0;
                string errmark = string.Empty;

                //查找待启动移库补货任务
                sql = "select aa.ID,aa.warehousecode,aa.ownercode,yareacode,nareacode,ytoolcode,ntoolcode from wh_task_movegoods aa,bd_areainfo cc where aa.yareacode = cc.areacode and aa.warehousecode = cc.warehousecode  and aa.warehousecode='" + SqlText(p_warehousecode) + "' and billtype ='" + SqlText(p_billtype) + "' and status ='m' ";
                if (p_starttype == "0")//汇总全部移库补货任务
                {

                }
                else
                {
                    sql = sql + " and aa.id in(" + SafeIdList(p_ID) + ")";//只对选中的待启动移库补货任务进行操作
                }
                // The base order uses the same fields that make up the group key, so rows sharing
                // a key are contiguous and the appended position keys only order rows within those
                // runs.
                sql = sql + " order by aa.warehousecode,aa.ownercode,aa.yareacode,aa.nareacode,ytoolcode,ntoolcode ";
                // ystoragecode is read as a 3-char segment at position 5, a 3-char segment at 8
                // and a single char at 11. The first key comes from the first segment, for example
                // 7 for "007": pickroute '1' gives 7/2=3 and the default branch gives (7+1)/2=4.
                // The second key negates the second segment when that value is odd (routes '0',
                // '1') or even (routes '3', default). For example, route '1' with "007","012"
                // gives 3 and -12, so alternate groups of the first key are sorted in the reverse
                // direction.
                if (sTrategy020 == "0")//收入拣配顺序
                {
                    sql = sql + " ,case when cc.pickroute = '0' then " +
                        " ( " +
                            "substring(aa.ystoragecode,5,3) " +
                        " ) " +
                    " when cc.pickroute = '1' then " +
                        " ( " +
                            "(cast(substring(aa.ystoragecode,5,3) as int)) / 2 " +
                        " ) " +
                    " when cc.pickroute = '3' then " +
                        " ( " +
                            "substring(aa.ystoragecode,5,3) " +
                        " ) " +
                    " else " +
                        " ( " +
                            "(cast(substring(aa.ystoragecode,5,3) as int) + 1) / 2 " +
                        " ) " +
                    " end " + 

                    " ,case when cc.pickroute = '0' then " +
                        " ( " +
                            " case when (cast(substring(aa.ystoragecode,5,3) as int) % 2)=1 then cast(substring(aa.ystoragecode,8,3) as int ) * -1 " +
                            " else cast(substring(aa.ystoragecode,8,3) as int) end " +
                        " ) " +
                    " when cc.pickroute = '1' then " +
                        " ( " +
                        " case when (((cast(substring(aa.ystoragecode,5,3) as int)) / 2) % 2)=1 then cast(substring(aa.ystoragecode,8,3) as int ) * -1 " +
                            " else cast(substring(aa.ystoragecode,8,3) as int) end " +
                        " ) " +
                    " when cc.pickroute ='3' then " +
                        " ( " +
                        " case when (cast(substring(aa.ystoragecode,5,3) as int) % 2)=0 then cast(substring(aa.ystoragecode,8,3) as int ) * -1 " +
                            " else cast(substring(aa.ystoragecode,8,3) as int) end " +
                        " ) " +
                    " else " +
                        " ( " +
                        " case when (((cast(substring(aa.ystoragecode,5,3) as int) + 1) / 2) % 2)=0 then cast(substring(aa.ystoragecode,8,3) as int ) " +
                        "   *-1 else cast(substring(aa.ystoragecode,8,3) as int) end " +
                    " ) " +
                " end " +

                " ,substring(aa.ystoragecode,11,1) ";
                }
                else if (sTrategy020 == "1")//存储规则（巷道顺序、排先、层先）
                {
                    // The keys are the same as for strategy "0", but the single character at
                    // position 11 is placed before the signed second segment, so it takes priority
                    // over it.
                    sql = sql + " ,case when cc.pickroute = '0' then " +
                        " ( " +
                            "substring(aa.ystoragecode,5,3) " +
                        " ) " +
                    " when cc.pickroute = '1' then " +
                        " ( " +
                            "(cast(substring(aa.ystoragecode,5,3) as int))/2 " +
                        " ) " +
                    " when cc.pickroute = '3' then " +
                        " ( " +
                            "substring(aa.ystoragecode,5,3) " +
                        " ) " +
                    " else " +
                        " ( " +
                            "(cast(substring(aa.ystoragecode,5,3) as int)+1)/2 " +
                        " ) " +
                    " end " + 

                    " ,substring(aa.ystoragecode,11,1) " +
                    " ,case when cc.pickroute = '0' then " +
                        " ( " +
                            " case when (cast(substring(aa.ystoragecode,5,3) as int ) % 2)=1 then cast(substring(aa.ystoragecode,8,3) as int  )* -1 " +
                            " else cast(substring(aa.ystoragecode,8,3) as int) end " +
                        " ) " +
                    " when cc.pickroute = '1' then " +
                        " ( " +
                        " case when (((cast(substring(aa.ystoragecode,5,3) as int)) / 2) % 2)=1 then cast(substring(aa.ystoragecode,8,3) as int ) * -1 " +
                            " else cast(substring(aa.ystoragecode,8,3) as int) end " +
                        " ) " +
                    " when cc.pickroute ='3' then " +
                        "(" +
                        " case when (cast(substring(aa.ystoragecode,5,3) as int) % 2)=0 then cast(substring(aa.ystoragecode,8,3) as int ) * -1 " +
                            " else cast(substring(aa.ystoragecode,8,3) as int) end " +
                        " ) " +
                    " else " +
                        " ( " +
                        " case when (((cast(substring(aa.ystoragecode,5,3) as int) + 1) / 2) % 2)=0 then cast(substring(aa.ystoragecode,8,3) as int) * -1 " +
                            " else cast(substring(aa.ystoragecode,8,3) as int) end " +
                        " ) " +
                    "end" ;                    
                }
                else if (sTrategy020 == "2")//存储规则（巷道顺序、层先、排先）
                {
                    // Here the single character at position 11 comes first, followed by the
                    // first-segment key and then the signed second segment.
                    sql = sql + " ,substring(aa.ystoragecode,11,1) " 
                        +" ,case when cc.pickroute = '0' then " +
                        " ( " +
                            "substring(aa.ystoragecode,5,3) " +
                        " ) " +
                    " when cc.pickroute = '1' then " +
                        " ( " +
                            "(cast(substring(aa.ystoragecode,5,3) as int))/2 " +
                        " ) " +
                    " when cc.pickroute = '3' then " +
                        " ( " +
                            "substring(aa.ystoragecode,5,3) " +
                        " ) " +
                    " else " +
                        " ( " +
                            "(cast(substring(aa.ystoragecode,5,3) as int)+1)/2 " +
                        " ) " +
                    " end " + 
                        " ,case when cc.pickroute = '0' then " +
                        " ( " +
                            " case when (cast(substring(aa.ystoragecode,5,3) as int ) % 2) = 1 then cast(substring(aa.ystoragecode,8,3) as int) * -1 " +
                            " else cast(substring(aa.ystoragecode,8,3) as int) end " +
                        " ) " +
                    " when cc.pickroute = '1' then " +
                        " ( " +
                        " case when (((cast(substring(aa.ystoragecode,5,3) as int)) / 2) % 2) = 1 then cast(substring(aa.ystoragecode,8,3) as int) * -1 " +
                            " else cast(substring(aa.ystoragecode,8,3) as int) end " +
                        " ) " +
                    " when cc.pickroute ='3' then " +
                        "(" +
                        " case when (cast(substring(aa.ystoragecode,5,3) as int) % 2) = 0 then cast(substring(aa.ystoragecode,8,3) as int ) * -1 " +
                            " else cast(substring(aa.ystoragecode,8,3) as int) end " +
                        " ) " +
                    " else " +
                        " ( " +
                        " case when (((cast(substring(aa.ystoragecode,5,3) as int) + 1) / 2) % 2) = 0 then cast(substring(aa.ystoragecode,8,3) as int ) * -1 " +
                            " else cast(substring(aa.ystoragecode,8,3) as int)  " +
                        "  end " +
                    " ) " +
               "end";                    
                }
                using (System.Data.Odbc.OdbcConnection conn = _WMSService.OpenConnection(_DBNo))
                {
                    // If no connection is returned, no task is changed and control goes straight
                    // to the flag release at the end.
                    if (conn != null)
                    {
                        conn.Open();
                        using (OdbcConnEx conn1 = new OdbcConnEx(conn))
                        {
                            try
                            {
                                // The query, the group-number lookups and all updates share this
                                // transaction, so a failure part-way leaves no task changed.
                                conn1.BeginTraction();
                                List<Hashtable> AArows = conn1.QueryData(sql);
                                // A null list is treated as a query failure. The transaction is
                                // rolled back and the flag is cleared before "-1" is returned.
                                if (AArows == null)
                                {
                                    conn1.Rollback();
                                    this.SetLock(p_warehousecode, false, DBNo);
                                    conn.Close();
                                    result[0] = "-1";
                                    result[1] = "启动移库补货任务失败";
                                    InLog("查询待启动移库补货任务失败", "sql语句:" + sql, p_operator, DBNo);
                                    return result;
                                }
                                // When nothing matches, no row is updated and the method goes on
                                // to clear the flag and report success.
                                if (AArows.Count == 0)
                                {//不存在待启动的移库补货任务
                                }
                                else
                                {
                                    foreach (Hashtable AArow in AArows)
                                    {
                                        string ID = _pf.IfNull(AArow["ID"]);
                                        string warehousecode = _pf.IfNull(AArow["warehousecode"]);
                                        string ownercode = _pf.IfNull(AArow["ownercode"]);
                                        string yareacode = _pf.IfNull(AArow["yareacode"]);
                                        string ytoolcode = _pf.IfNull(AArow["ytoolcode"]);
                                        string nareacode = _pf.IfNull(AArow["nareacode"]);
                                        string ntoolcode = _pf.IfNull(AArow["ntoolcode"]);
                                        // A new group starts when the count reaches p_count or
                                        // when warehouse, owner, source area, source tool or
                                        // target tool changes. Example with p_count 20: 45 rows
                                        // with one key give groups of 20, 20 and 5.
                                        if (Count >= p_count || Key_warehousecode != warehousecode || Key_ownercode != ownercode || Key_ytoolcode != ytoolcode || Key_toolcode != ntoolcode || Key_areacode != yareacode)
                                        {
                                            Count = 0;
                                            Key_warehousecode = warehousecode;
                                            Key_ownercode = ownercode;
                                            Key_ytoolcode = ytoolcode;
                                            Key_toolcode = ntoolcode;
                                            Key_areacode = yareacode;
                                            groupno = string.Empty;
                                            //新建组号
                                            o_Count = 0;
                                            errmark = string.Empty;
                                            // Rows already updated in this transaction are visible
                                            // to GetGroupNo's query, so each new group gets a
                                            // number one higher than the group before it.
                                            string[] rs1 = GetGroupNo(conn1, Language, DBNo);
                                            // On failure the transaction is rolled back and the
                                            // flag cleared, and GetGroupNo's own code and message
                                            // are returned.
                                            if (rs1[0] != "0")
                                            {
                                                conn1.Rollback();
                                                conn.Close();
                                                this.SetLock(p_warehousecode, false, DBNo);
                                                this.InLog("获取移库补货任务组号失败", "错误信息:" + rs1[1], p_operator, DBNo);
                                                return rs1;
                                            }
                                            groupno = rs1[1];
                                        }
                                        Count++;
                                        // The order number is the 1-based position in the group
                                        // padded to 8 digits: Count 7 gives 100000007, and
                                        // Substring(1,8) yields "00000007".
                                        int o_No = 100000000 + Count;
                                        orderno = Convert.ToString(o_No).Trim();
                                        orderno = orderno.Substring(1, 8);
                                        // String values go through SqlText. ID comes from the
                                        // query result and is inserted into the SQL as it is.
                                        sql = "update wh_task_movegoods set starttime  = GETDATE(),groupno ='" + SqlText(groupno) + "',orderno ='" + orderno + "',startman ='" + SqlText(p_operator) + "',status='0' where ID =" + ID + "";//开始时间
                                        conn1.commandText = sql;
                                        conn1.ExecuteScalar();
                                    }
                                    // The commit happens only after every selected row has been
                                    // updated.
                                    conn1.Commit();
                                    conn.Close();
                                }

                            }
                            catch (Exception e)
                            {
                                // Any exception during the transaction, including a non-numeric
                                // group number in GetGroupNo, is rolled back here, the flag is
                                // cleared and "-1" is returned.
                                conn1.Rollback();
                                this.SetLock(p_warehousecode, false, DBNo);
                                conn.Close();
                                result[0] = "-1";
                                result[1] = "移库补货任务启动失败";
                                InLog("移库补货任务启动失败,抛出异常", getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message, p_operator, DBNo);
                                return result;
                            }
                        }
                    }
                }
                // The flag is cleared after a normal run. If clearing fails, that result is
                // returned instead of success.
                string[] rs2 = this.SetLock(p_warehousecode, false, DBNo);//设置移库启动汇总状态
                if (rs2[0] != "0")
                {
                    return rs2;
                }
            }
            catch (Exception e)
            {
                // Exceptions raised before the flag was set must not clear a flag that another run
                // may hold.
                if (lockSet)
                {
                    this.SetLock(p_warehousecode, false, DBNo);
                }
                result[0] = "-1";
                result[1] = "汇总失败";
                InLog("移库失败,抛出异常", getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message, p_operator, DBNo);
                return result;
            }
            result[0] = "0";
            result[1] = "汇总成功";
            return result;
        }

        /// <summary>
        /// Finds the highest existing group number that does not start with 'a' and adds one.
        /// Because the values are 8-digit zero-padded strings, the descending text sort matches
        /// numeric order. Example: "00000041" gives 100000001+41=100000042, and Substring(1,8)
        /// yields "00000042". When the table is empty the result is "00000001". A null or blank top
        /// value counts as "00000000" and so also yields "00000001".
        /// </summary>
        public string[] GetGroupNo(OdbcConnEx odbcConnEx, string Language, string DBNo)
        {
            string[] Rs = new string[2];
            Rs[0] = "0";
            string sql = "select top 1 isnull(groupno,'') groupno  from wh_task_movegoods where groupno not like 'a%' order by groupno desc";
            List<Hashtable> results = odbcConnEx.QueryData(sql);
            if (results == null)
            {
                // A failed query closes the underlying connection and returns code "1" with a
                // localized message.
                odbcConnEx.odbcConnection.Close();
                Rs[0] = "1";
                Rs[1] = GetPointInfo("Business_GetTaskGroupNo", Language, DBNo);
                return Rs;
            }
            if (results.Count == 0)
            {
                Rs[1] = "00000001";
            }
            else {
                Rs[1] = results[0]["groupno"] != null ? results[0]["groupno"].ToString().Trim() : "00000000";
                Rs[1] = Rs[1] != string.Empty ? Rs[1].Trim() : "00000000";
                Rs[1] = Convert.ToString(100000001 + Convert.ToInt32(Rs[1]));
                Rs[1] = Rs[1].Substring(1, 8);
            }
            return Rs;
        }

        /// <summary>
        /// Doubles single quotes so that the value can sit inside a quoted SQL string literal. A
        /// null value stays null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Splits on commas, trims spaces and single quotes from each part and keeps only parts
        /// that parse as a long, written back in canonical form. Example: "'12', 7,abc" gives
        /// "12,7". If nothing parses, it returns "NULL", so "in(NULL)" matches no row.
        /// </summary>
        private static string SafeIdList(string ids)
        {
            List<string> parts = new List<string>();
            foreach (string part in (ids ?? string.Empty).Split(','))
            {
                string text = part.Trim().Trim('\'').Trim();
                long id;
                if (long.TryParse(text, out id))
                {
                    parts.Add(id.ToString());
                }
            }
            return parts.Count == 0 ? "NULL" : string.Join(",", parts);
        }
    }
}
