/*
 * Builds warehouse relocation (move) tasks and applies their stock effects through SQL statements
 * assembled as text. DoHZ scans eligible stock while holding a lock row for the warehouse. For
 * each stock row it asks the location allocator for a target, then commits one task per row in its
 * own transaction, which leaves that stock reserved through tasknum. Each CreateMoveTask* method
 * checks one source stock row and its locations and takes a group number from GetGroupNo. It then
 * queues the task insert, stock updates, change-log rows and any status update into one list that
 * ExecSQLS runs. The query helpers report their status in cell [0,0]: "0" means rows were found,
 * "1" means none, and "-1" means an error whose message is in [0,1].
 */
using System;
using System.Collections;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.Odbc;
using WmsTools;
using WmsTools.OrderStatus;
using System.Collections.Generic;

namespace WMSService.HZ.移库
{
    /// <summary>
    /// Relocation back-end for one warehouse and owner. DoHZ builds pending relocation tasks in
    /// bulk under the "06" lock. The CreateMoveTask* methods record a single move at once, and each
    /// of them submits its statements as one ExecSQLS batch.
    /// </summary>
    public class create_movetask : HzTemplet
    {
        /// <summary>
        /// Passed to getErrorRowNow together with an exception's stack trace whenever a failure is
        /// written to the log.
        /// </summary>
        private string FileName = "create_movetask.cs";
        /// <summary>
        /// s007 and s011 are filled from strategy keys "007" and "011" during DoHZ, and DoHZ
        /// refuses to run when either is blank. None of the other methods read them.
        /// </summary>
        private string s007 = string.Empty;
        private string s011 = string.Empty;
        /// <summary>
        /// The p_* fields keep DoHZ's arguments for the length of a run. Inside DoHZ the parameters
        /// of the same names hide them, so only this.-qualified accesses reach these copies. The
        /// normalised target bounds passed to the allocator are read that way.
        /// </summary>
        private string p_warehousecode = string.Empty;
        private string p_ownercode = string.Empty;
        private string p_yerpwarehouseid = string.Empty;
        private string p_yareacode = string.Empty;
        private string p_ystoragecode = string.Empty;
        private string p_yrow_b = string.Empty;
        private string p_yrow_e = string.Empty;
        private string p_ycol_b = string.Empty;
        private string p_ycol_e = string.Empty;
        private string p_yfloor_b = string.Empty;
        private string p_yfloor_e = string.Empty;
        /// <summary>
        /// These are the target-side copies (no y prefix). When DoHZ resolves an ERP warehouse from
        /// an area mapping, it updates the parameter and not this field, so the field keeps the
        /// value the caller passed.
        /// </summary>
        private string p_erpwarehouseid = string.Empty;
        private string p_areacode = string.Empty;
        private string p_storagecode = string.Empty;
        /// <summary>
        /// The target row, column and floor bounds are kept either as the numeric text the caller
        /// gave or as "-1", so they can be handed to Convert.ToInt32 at the allocator calls.
        /// </summary>
        private string p_row_b = string.Empty;
        private string p_row_e = string.Empty;
        private string p_col_b = string.Empty;
        private string p_col_e = string.Empty;
        private string p_floor_b = string.Empty;
        private string p_floor_e = string.Empty;
        private string p_category = string.Empty;
        private string p_invcode = string.Empty;
        private string p_rate_outdate_b = string.Empty;
        private string p_rate_outdate_e = string.Empty;
        private string p_makercode = string.Empty;
        /// <summary>
        /// Location allocator whose GetStorageCode proposes one target location per stock row. DoHZ
        /// reads its reply as [code, location]: "0" means found, "1" means no fitting location, and
        /// "-1" means an error that ends the run.
        /// </summary>
        private WMSService.HZ.库位分配.AllocationStorageCode alls = new WMSService.HZ.库位分配.AllocationStorageCode();
        /// <summary>
        /// Data access used by CreateMoveTask_downfree, CreateMoveTask and GetGroupNo. DoHZ and the
        /// two ERP variants go through the inherited _WMSService instead, and both are read with
        /// the same [0,0] status convention.
        /// </summary>
        private WmsImpl api = new WmsImpl();

        //SQL文本转义
        private static string SqlText(string value)
        {
            // Doubles single quotes so a value can sit inside a quoted SQL literal. For example,
            // O'Neil becomes O''Neil. A null input stays null. Numbers concatenated without quotes
            // elsewhere do not pass through here.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds relocation tasks for every stock row matching the source filters (the y-prefixed
        /// parameters) and proposes a target location inside the target area and row/column/floor
        /// bounds. Returns [code, message]. Code "0" means success, including when there was
        /// nothing to do. "1" is a business or validation failure, "2" means another run holds the
        /// lock, and "-1" is a query failure.
        /// </summary>
        public string[] DoHZ(string p_warehousecode,string p_ownercode,string p_yerpwarehouseid,string p_yareacode,
                                 string p_ystoragecode, string p_yrow_b, string p_yrow_e, string p_ycol_b,
                                 string p_ycol_e, string p_yfloor_b, string p_yfloor_e, string p_erpwarehouseid,
                                 string p_areacode, string p_storagecode, string p_row_b, string p_row_e,
                                 string p_col_b, string p_col_e, string p_floor_b, string p_floor_e,
                                 string p_category, string p_invcode, string p_rate_outdate_b, string p_rate_outdate_e, string p_makercode, string DBNo, string Language)
        {
            // r_Info[0] carries the result code. r_Info[1] carries the localised message, or the
            // failing SQL text for query failures.
            string[] r_Info = new string[2] ;
            string Type = string.Empty;

            // Every argument is copied to its field before any validation, so even a run that
            // returns early leaves the fields holding this call's values.
            this.p_warehousecode = p_warehousecode;
            this.p_ownercode = p_ownercode;
            this.p_yerpwarehouseid = p_yerpwarehouseid;
            this.p_yareacode = p_yareacode;
            this.p_ystoragecode = p_ystoragecode;
            this.p_yrow_b = p_yrow_b;
            this.p_yrow_e = p_yrow_e;
            this.p_ycol_b = p_ycol_b;
            this.p_ycol_e = p_ycol_e;
            this.p_yfloor_b = p_yfloor_b;
            this.p_yfloor_e = p_yfloor_e;            
            this.p_erpwarehouseid = p_erpwarehouseid;
            this.p_areacode = p_areacode;
            this.p_storagecode = p_storagecode;
            // The target row, column and floor bounds are later passed through Convert.ToInt32.
            // Any non-numeric or empty value becomes "-1" so that conversion cannot throw. The
            // source bounds (p_y*) are not normalised this way, because they are only compared as
            // text in SQL.
            this.p_row_b = _pf.IsNumber(p_row_b) ? p_row_b : "-1";
            this.p_row_e = _pf.IsNumber(p_row_e) ? p_row_e : "-1";
            this.p_col_b = _pf.IsNumber(p_col_b) ? p_col_b : "-1";
            this.p_col_e = _pf.IsNumber(p_col_e) ? p_col_e : "-1";
            this.p_floor_b = _pf.IsNumber(p_floor_b) ? p_floor_b : "-1";
            this.p_floor_e = _pf.IsNumber(p_floor_e) ? p_floor_e : "-1";
            this.p_category = p_category;
            this.p_invcode = p_invcode;
            this.p_rate_outdate_b = p_rate_outdate_b;
            this.p_rate_outdate_e = p_rate_outdate_e;
            this.p_makercode = p_makercode;

            // Lock code "06" matches the lockcode queried from sm_hzlock below. If one changes,
            // the other must change with it.
            this.lockNum = "06";

            // isRunning mirrors sm_hzlock.status. lockTaken records whether this call set the
            // lock, so the outer catch releases only a lock that this call owns.
            string isRunning = "N";
            bool lockTaken = false;

            try
            {
                // Loads the owner's strategy settings into sm_StrategyInfo. Every
                // GetDictionaryValue lookup below reads from it, so this call must come first.
                string[] rInfo = GetSm_StrategyInfoNew(p_warehousecode, p_ownercode, DBNo, Language);
                // A non-zero code from the strategy load is returned unchanged, before any
                // validation, query or lock.
                if (rInfo[0] != "0")
                {
                    return rInfo;
                }

                // Strategy key "053" goes unchanged into GetStorageCode as the
                // sm_StrategyInfo_8_01 argument. Unlike keys "091" to "093", it gets no default
                // when empty.
                string sm_StrategyInfo_8_01 = _pf.GetDictionaryValue(sm_StrategyInfo, "053");
                string s092 = _pf.GetDictionaryValue(sm_StrategyInfo, "091");
                // Strategy key "091" falls back to "0" when unset, per the inline note. The
                // variable names stay offset by one from their keys (s092 holds key 091), and they
                // are passed positionally to GetStorageCode.
                if (s092 == string.Empty)
                {
                    s092 = "0";        //不区分批次
                }

                string s093 = _pf.GetDictionaryValue(sm_StrategyInfo, "092");
                if (s093 == string.Empty)
                {
                    s093 = "0";        //不限制周转箱数量
                }

                string s094 = _pf.GetDictionaryValue(sm_StrategyInfo, "093");
                if (s094 == string.Empty)
                {
                    s094 = "4";        //按4级库位返回库位
                }

                // Sets the inherited _DBNo, which OpenConnection reads later in this run. It must
                // be assigned before the connection is opened.
                _DBNo = DBNo;
                string sql = string.Empty;
                //仓库为空
                if (p_warehousecode == string.Empty)
                {
                    r_Info[0] = "1";
                    r_Info[1] = GetPointInfo("Public_WarehouseCodeNotEmpty", Language, DBNo);
                    return r_Info;
                }

                //货主为空
                if (p_ownercode == string.Empty)
                {
                    r_Info[0] = "1";
                    r_Info[1] = GetPointInfo("Business_OwnerNotEmpty", Language, DBNo);
                    return r_Info;
                }

                // At least one source identifier is required, either an ERP warehouse or an area.
                // The same rule applies to the target in the next check.
                if (p_yerpwarehouseid == "" && p_yareacode == "")
                {
                    r_Info[0] = "1";
                    r_Info[1] = GetPointInfo("Business_MoveTaskError1", Language, DBNo);
                    return r_Info;
                }
                if (p_erpwarehouseid == "" && p_areacode == "")
                {
                    r_Info[0] = "1";
                    r_Info[1] = GetPointInfo("Business_MoveTaskError2", Language, DBNo);
                    return r_Info;
                }

                // When only the source area is given, the ERP warehouse is resolved from the
                // area-to-ERP mapping for this warehouse and owner. With several mapping rows, the
                // first returned row is used.
                if (p_yerpwarehouseid == "")
                {
                    //找出ERP原库区
                    sql = "select erp_warehouseid from bd_erpstoretoarea where warehousecode='" + SqlText(p_warehousecode) +
                            "' and  areacode='" + SqlText(p_yareacode) + "' and erp_corp='" + SqlText(p_ownercode) + "' ";
                    string[,] s_data = _WMSService._QueryData(sql, DBNo);
                    // When a mapping row is found, the first one replaces the parameter's value.
                    // Code "1" means the area has no ERP mapping for this warehouse and owner, and
                    // code "-1" puts the SQL text in the message.
                    if (s_data[0, 0] == "0")
                    {
                        p_yerpwarehouseid = s_data[1, 0];
                    }
                    else if (s_data[0, 0] == "1")
                    {
                        r_Info[0] = "1";
                        // The message template receives the warehouse, the owner and the source
                        // area, in that order.
                        r_Info[1] = string.Format(GetPointInfo("Public_NoERPtoArea", Language, DBNo), p_warehousecode, p_ownercode, p_yareacode);
                        return r_Info;
                    }
                    else if (s_data[0, 0] == "-1")
                    {
                        r_Info[0] = "-1";
                        r_Info[1] = "根据区域、仓库、货主获取erp_warehouseid失败，sql语句" + sql;
                        return r_Info;
                    }
                }

                // Same resolution for the target side. The resolved p_erpwarehouseid is later
                // handed to the location allocator.
                if (p_erpwarehouseid == "")
                {
                    //找出ERP目标库区
                    sql = "select erp_warehouseid from bd_erpstoretoarea where warehousecode='" + SqlText(p_warehousecode) +
                            "' and  areacode='" + SqlText(p_areacode) + "' and erp_corp='" + SqlText(p_ownercode) + "' ";
                    string[,] s_data = _WMSService._QueryData(sql, DBNo);
                    if (s_data[0, 0] == "0")
                    {
                        p_erpwarehouseid = s_data[1, 0];
                    }
                    else if (s_data[0, 0] == "1")
                    {
                        r_Info[0] = "1";
                        r_Info[1] = string.Format(GetPointInfo("Public_NoERPtoArea", Language, DBNo), p_warehousecode, p_ownercode, p_areacode);
                        return r_Info;
                    }
                    else if (s_data[0, 0] == "-1")
                    {
                        r_Info[0] = "-1";
                        r_Info[1] = "根据区域、仓库、货主获取erp_warehouseid失败，sql语句" + sql;
                        return r_Info;
                    }
                }

                //提取标识
                s007 = _pf.GetDictionaryValue(sm_StrategyInfo, "007");
                // Strategy items "007" and "011" must be configured. A blank or whitespace-only
                // value stops the run before any lock is taken.
                if (s007.Trim().Length == 0)
                {
                    r_Info[0] = "1";
                    // The missing strategy key is passed into the message template so the message
                    // names which item is absent.
                    r_Info[1] = string.Format(GetPointInfo("Public_clNotFound", Language, DBNo), "007");
                    return r_Info;
                }

                //移库判断控制    1-ERP库区相同可以移 2-ERP库区无要求
                s011 = _pf.GetDictionaryValue(sm_StrategyInfo, "011");
                if (s011.Trim().Length == 0)
                {
                    r_Info[0] = "1";
                    r_Info[1] = string.Format(GetPointInfo("Public_clNotFound", Language, DBNo), "011");
                    return r_Info;
                }

                // The lock row for "06" must already exist for the warehouse. When it is missing
                // (status "1"), the run refuses to start instead of creating the row.
                sql = "select status from sm_hzlock with(nolock)  where lockcode ='06' and warehousecode ='" + SqlText(p_warehousecode) + "'";

                // with(nolock) reads the status without waiting on locks held by other
                // transactions. Code "1" means the lock row is missing, "-1" means the query
                // failed, and otherwise the status is in cell [1,0].
                string[,] l = _WMSService._QueryData(sql, DBNo);
                if (l[0, 0] == "1")
                {
                    r_Info[0] = "1";
                    r_Info[1] = GetPointInfo("Sys_MoveTaskStart_NoLock", Language, DBNo);
                    return r_Info;
                }
                else if (l[0, 0] == "-1")
                {
                    r_Info[0] = "-1";
                    r_Info[1] = "create_movetask.DoHZ,查询补移库任务汇总的控制状态出错,原因:" + l[0, 1] + " sql语句" + sql;
                    return r_Info;
                }
                else
                {
                    // Only the value "Y" counts as busy. Any other status, including an empty one,
                    // lets this run take the lock.
                    isRunning = l[1, 0];
                    // "Y" means another run is active. The method returns code "2" and leaves the
                    // lock untouched.
                    if (isRunning == "Y")
                    {
                        r_Info[0] = "2";
                        r_Info[1] = GetPointInfo("Sys_IsRunning", Language, DBNo);
                        return r_Info;
                    }
                    else
                    {
                        // Takes the lock before any stock is read. From here on, every exit path
                        // that follows must release it with SetLock(..., false).
                        string[] SetLockYN = SetLock(p_warehousecode, true, DBNo);

                        // A failed lock write is returned as the result. lockTaken stays false
                        // here, so the outer catch will not try to release a lock this call never
                        // set.
                        if (SetLockYN[0] != "0")
                        {
                            return SetLockYN;
                        }
                        lockTaken = true;
                    }
                }


                // A separate ODBC connection serves the stock scan and the per-row transactions.
                // The outer finally disposes it on every path out of this block, including early
                // returns.
                OdbcConnection oc = _WMSService.OpenConnection(_DBNo);

                try
                {
                    // When no connection object comes back, the scan is skipped entirely. Control
                    // then falls through to the lock release and a success result.
                    if (oc != null)
                    {
                        oc.Open();
                        // OdbcConnEx wraps the open connection and supplies QueryData,
                        // commandText/ExecuteScalar and BeginTraction/Commit/Rollback, all used
                        // below. The inner finally disposes it.
                        OdbcConnEx occ = new OdbcConnEx(oc);
                        try
                        {
                            #region 计算库位数量
                            // Candidate stock is rows with positive quantity, joined to their
                            // location and item properties. Optional filters are appended only
                            // when their parameter is non-empty.
                            sql = "select b.areacode,a.storagecode,a.invcode,num,producedate,expirydate,producenum,a.ID,"
                                    + " palletcode,b.toolcode,b.ispiece,a.ownercode,a.producenum_in,a.producenum_Pro,a.producenum_supplier "
                                    + "  from wh_stock a,bd_storageinfo b,bd_inventory_property c "
                                    + " where a.storagecode = b.storagecode and a.warehousecode = b.warehousecode and a.warehousecode = c.warehousecode "
                                    + " and a.invcode = c.invcode and isnull(a.num,0)>0 ";
                            // Both p_warehousecode and p_ownercode were required to be non-empty
                            // above, so these two filters are applied on every run that reaches
                            // this point.
                            if (p_warehousecode != "")
                            {
                                sql = sql + " and b.warehousecode = '" + SqlText(p_warehousecode) + "'";
                            }
                            if (p_ownercode != "")
                            {
                                sql = sql + " and a.ownercode = '" + SqlText(p_ownercode) + "'";
                            }
                            // When only the source area was given, p_yerpwarehouseid now holds the
                            // ERP warehouse resolved from it. In that case this area-set filter
                            // and the exact area filter below both apply.
                            if (p_yerpwarehouseid != "")
                            {
                                sql = sql + " and b.areacode in( select areacode from bd_erpstoretoarea where warehousecode ='"
                                    + SqlText(p_warehousecode) + "' and erp_warehouseid='" + SqlText(p_yerpwarehouseid) + "' and erp_corp ='"
                                    + SqlText(p_ownercode) + "') ";
                            }
                            if (p_yareacode != "")
                            {
                                sql = sql + " and b.areacode = '" + SqlText(p_yareacode) + "'";
                            }
                            if (p_ystoragecode != "")
                            {
                                sql = sql + " and b.storagecode = '" + SqlText(p_ystoragecode) + "'";
                            }
                            // Row, column and floor are read from fixed positions in the location
                            // code. Row is the 3 characters starting at position 5, column is the
                            // 3 characters from position 8, and floor is the 2 characters from
                            // position 11 (SQL substring is 1-based). The comparisons are string
                            // comparisons, so bounds need the same zero padding as the code. For
                            // example, '009' < '010', but '9' > '010'.
                            if (p_yrow_b != "")
                            {
                                sql = sql + " and substring(b.storagecode,5,3) >= '" + SqlText(p_yrow_b) + "'";
                            }
                            if (p_yrow_e != "")
                            {
                                sql = sql + " and substring(b.storagecode,5,3) <= '" + SqlText(p_yrow_e) + "'";
                            }
                            if (p_ycol_b != "")
                            {
                                sql = sql + " and substring(b.storagecode,8,3) >= '" + SqlText(p_ycol_b) + "'";
                            }
                            if (p_ycol_e != "")
                            {
                                sql = sql + " and substring(b.storagecode,8,3) <= '" + SqlText(p_ycol_e) + "'";
                            }
                            if (p_yfloor_b != "")
                            {
                                sql = sql + " and substring(b.storagecode,11,2) >= '" + SqlText(p_yfloor_b) + "'";
                            }
                            if (p_yfloor_e != "")
                            {
                                sql = sql + " and substring(b.storagecode,11,2) <= '" + SqlText(p_yfloor_e) + "'";
                            }
                            if (p_category != "")
                            {
                                // A category filter is a prefix match on smallcategory, so a
                                // parent category also selects all of its sub-categories.
                                sql = sql + " and a.invcode in(select invcode from bd_inventoryinfo where smallcategory like '" + SqlText(p_category) + "%' )";
                            }
                            if (p_invcode != "")
                            {
                                sql = sql + " and a.invcode ='" + SqlText(p_invcode) + "'";
                            }
                            // Expiry rate is the percentage of shelf life already used, applied
                            // only when ctrstatus is '1'. Otherwise it counts as '0'. For example,
                            // a 200-day shelf life with 50 days elapsed gives 50*100/200 = 25.
                            // Rows with no dates or zero shelf life yield NULL, and any comparison
                            // with NULL fails, so they drop out whenever a rate bound is set.
                            if (p_rate_outdate_b != "")
                            {
                                // The bound is quoted, but the CASE yields an integer, so SQL
                                // Server converts the bound to a number and the comparison is
                                // numeric. The integer division truncates: 1 day used out of 3
                                // gives 100/3 = 33, so a lower bound of 34 excludes that row. The
                                // date is cut to yyyy-mm-dd, so the time of day does not count.
                                // Items whose ctrstatus is not '1' score 0, which passes a lower
                                // bound of 0 but fails any higher one.
                                sql = sql + @" and (case when c.ctrstatus='1' then 
                                              case when DATEDIFF(DAY,producedate,expirydate) is not null and DATEDIFF(DAY,producedate,expirydate)<>0 
                                                then (DATEDIFF(DAY,producedate,convert(varchar(10),GETDATE(),120)))*100/DATEDIFF(DAY,producedate,expirydate)
                                             end 
                                            else 
                                            '0' end )>='" + SqlText(p_rate_outdate_b) + "'";
                            }
                            // The upper bound uses the same expression. With bounds 20 and 60, a
                            // row at 33 percent stays and one at 75 percent drops out.
                            if (p_rate_outdate_e != "")
                            {
                                sql = sql + @" and (case when c.ctrstatus='1' then 
                                              case when DATEDIFF(DAY,producedate,expirydate) is not null and DATEDIFF(DAY,producedate,expirydate)<>0 
                                                then (DATEDIFF(DAY,producedate,convert(varchar(10),GETDATE(),120)))*100/DATEDIFF(DAY,producedate,expirydate)
                                             end 
                                            else 
                                            '0' end )<='" + SqlText(p_rate_outdate_e) + "'";
                            }
                            // Only stock with no pending task quantity and not frozen, whether on
                            // the location or on the stock row, is eligible. Because each
                            // generated task raises tasknum, a rerun does not pick the same stock
                            // again.
                            sql += " and a.tasknum=0 and isnull(b.freezestatus,'0')='0'  and isnull(a.freezestatus,'0')='0' order by b.warehousecode ,b.storagecode ";
                           

                            //获得需要生成任务即有待移库库存的数据
                            List<System.Collections.Hashtable> wh_stock = occ.QueryData(sql);

                            // QueryData returns null when the query fails. That case releases the
                            // lock, closes the connection and reports code "-1" with the SQL text,
                            // before any task is written.
                            if (wh_stock == null)
                            {
                                SetLock(p_warehousecode, false, DBNo);

                                oc.Close();

                                r_Info[0] = "-1";
                                r_Info[1] = "汇总出错,查询移库下架库存信息失败，sql语句" + sql;
                                return r_Info;
                            }

                            // No eligible stock counts as a success. The lock is released and the
                            // connection is closed first.
                            if (wh_stock.Count == 0)
                            {
                                SetLock(p_warehousecode, false, DBNo);

                                oc.Close();

                                r_Info[0] = "0";
                                r_Info[1] = "汇总成功";
                                return r_Info;
                            }

                            // Rows arrive ordered by warehouse and location, and each is handled
                            // on its own. A row either gets one task for its full quantity or is
                            // skipped. Hashtable keys match the select list, and each value is
                            // read as a string through _pf.IfNull.
                            foreach (System.Collections.Hashtable k in wh_stock)
                            {
                                string areacode = _pf.IfNull(k["areacode"]);
                                string storagecode = _pf.IfNull(k["storagecode"]);
                                string invcode = _pf.IfNull(k["invcode"]);
                                string num = _pf.IfNull(k["num"]);
                                string producedate = _pf.IfNull(k["producedate"]);
                                string expirydate = _pf.IfNull(k["expirydate"]);
                                string producenum = _pf.IfNull(k["producenum"]);
                                // stockid is the wh_stock key. It is used unquoted in the tasknum
                                // update and quoted as the task's stockID column.
                                string stockid = _pf.IfNull(k["ID"]);
                                string palletcode = _pf.IfNull(k["palletcode"]);
                                // The source location's toolcode becomes the task's ytoolcode. The
                                // target tool code is written empty.
                                string ytoolcode = _pf.IfNull(k["toolcode"]);
                                // ispiece is compared as text with ClsStatus.IsPiece.nonPiece, and
                                // that comparison decides whether the whole-pallet attempt runs
                                // before the scattered one.
                                string ispiece = _pf.IfNull(k["ispiece"]);
                                string ownercode = _pf.IfNull(k["ownercode"]);
                                string producenum_in = _pf.IfNull(k["producenum_in"]);
                                string producenum_Pro = _pf.IfNull(k["producenum_Pro"]);
                                string producenum_supplier = _pf.IfNull(k["producenum_supplier"]);

                                // nstoragecode2 is never assigned after this line, so the task's
                                // npalletcode is written empty.
                                string nstoragecode1 = string.Empty;
                                string nstoragecode2 = string.Empty;
                                // Both allocator calls pass the owner twice, the target ERP
                                // warehouse, the row's item, pallet and batch data, an empty
                                // string, "Y", the maker, the receipt type, the strategy values
                                // and the target bounds. A bound that was not numeric arrives as
                                // -1. decimal.Parse(num) throws on text that is not a decimal, and
                                // the inner catch handles that throw.
                                string[] result = null;
                                // Non-piece locations are offered a whole-pallet target first.
                                // Result "1" means no fitting location and is not an error. Any
                                // other location type goes straight to the scattered attempt
                                // below.
                                if (ispiece == ClsStatus.IsPiece.nonPiece)
                                {
                                    //无拆零来优先匹配整托
                                    result = alls.GetStorageCode(p_warehousecode,
                                                                                    p_ownercode, p_ownercode, p_erpwarehouseid,
                                                                                    invcode, palletcode, producenum, producedate, expirydate,
                                                                                    string.Empty,
                                                                                    "Y", p_makercode, ClsStatus.ReceiptType.wholeReceipt, sm_StrategyInfo_8_01,
                                                                                    Convert.ToInt32(this.p_floor_b), Convert.ToInt32(this.p_floor_e),
                                                                                    Convert.ToInt32(this.p_row_b), Convert.ToInt32(this.p_row_e),
                                                                                    Convert.ToInt32(this.p_col_b), Convert.ToInt32(this.p_col_e),
                                                                                    decimal.Parse(num), p_areacode, Language,
                                                                                    producenum_in,producenum_Pro,producenum_supplier,
                                                                                    s092, s093, s094);
                                    // Code "0" carries the proposed location in result[1]. Code
                                    // "1" leaves nstoragecode1 empty so the fallback runs.
                                    if (result[0] == "0")
                                    {
                                        nstoragecode1 = result[1];
                                    }
                                    else if (result[0] == "1")
                                    {
                                    }
                                    else if (result[0] == "-1")
                                    {
                                        // An allocator error ends the whole run. The lock is
                                        // released and the allocator's own reply becomes the
                                        // result, while tasks already committed for earlier rows
                                        // remain.
                                        SetLock(p_warehousecode, false, DBNo);
                                        return result;
                                    }
                                }

                                // Fallback: a scattered-receipt target. It is also used when the
                                // whole-pallet attempt found nothing.
                                if (nstoragecode1 == string.Empty)
                                {
                                    //无拆零来优先匹配整堆
                                    result = alls.GetStorageCode(p_warehousecode,
                                                                                    p_ownercode, p_ownercode, p_erpwarehouseid,
                                                                                    invcode, palletcode, producenum, producedate, expirydate,
                                                                                    string.Empty,
                                                                                    "Y", p_makercode, ClsStatus.ReceiptType.scatteredReceipt, sm_StrategyInfo_8_01,
                                                                                    Convert.ToInt32(this.p_floor_b), Convert.ToInt32(this.p_floor_e),
                                                                                    Convert.ToInt32(this.p_row_b), Convert.ToInt32(this.p_row_e),
                                                                                    Convert.ToInt32(this.p_col_b), Convert.ToInt32(this.p_col_e),
                                                                                    decimal.Parse(num), p_areacode, Language,
                                                                                    producenum_in, producenum_Pro, producenum_supplier,
                                                                                    s092, s093, s094);

                                    // This uses the same code handling as the whole-pallet call. A
                                    // code outside "0", "1" and "-1" also leaves nstoragecode1
                                    // empty, so the row is skipped.
                                    if (result[0] == "0")
                                    {
                                        nstoragecode1 = result[1];
                                    }
                                    else if (result[0] == "1")
                                    {
                                    }
                                    else if (result[0] == "-1")
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        return result;
                                    }
                                }

                                // A stock row with no target location is skipped silently and gets
                                // no task. The loop continues.
                                if (nstoragecode1 == "")
                                {
                                    continue;
                                }

                                string yerp_corp = string.Empty;
                                string yerp_whid = string.Empty;
                                string nerp_corp = string.Empty;
                                string nerp_whid = string.Empty;

                                // Both sides of the ERP mapping use the stock row's own owner as
                                // erp_corp.
                                yerp_corp = ownercode;
                                nerp_corp = ownercode;
                                //erpwarehouseid 对应erpcorp
                                sql = "select  erp_corp,erp_warehouseid from bd_erpstoretoarea where areacode = '" + SqlText(areacode) + "'"
                                        + " and erp_corp='" + SqlText(yerp_corp) + "'  and warehousecode = '" + SqlText(p_warehousecode) + "'";
                                // Looks up the ERP warehouse of the stock row's own area, taken
                                // from bd_storageinfo, rather than the p_yareacode filter. With
                                // several mappings, the first returned row wins.
                                string[,] q = _WMSService._QueryData(sql,DBNo);
                                if (q[0, 0] == "1")
                                {
                                    // No transaction is open yet for this row, so stopping here
                                    // only releases the lock. Tasks committed for earlier rows
                                    // stay in the database.
                                    SetLock(p_warehousecode, false, DBNo);

                                    r_Info[0] = "1";
                                    r_Info[1] = "区域:" + areacode + "无ERP库区对应关系";
                                    return r_Info;
                                }
                                if (q[0, 0] == "-1")
                                {
                                    // A lookup error is also reported with code "1" here, carrying
                                    // the data layer's message.
                                    SetLock(p_warehousecode, false, DBNo);

                                    r_Info[0] = "1";
                                    r_Info[1] = "查询ERP库区对应信息出错,原因:" + q[0, 1];
                                    return r_Info;
                                }
                                // Takes column 1 (erp_warehouseid) of the first mapping row.
                                yerp_whid = q[1, 1];

                                // The target ERP warehouse is looked up from the target area
                                // parameter and the row's owner. The value is stored on the task
                                // as n_erp_warehouseid.
                                sql = "select erp_corp,erp_warehouseid from bd_erpstoretoarea where areacode = '" + SqlText(p_areacode) + "'"
                                        + " and erp_corp='" + SqlText(nerp_corp) + "' and warehousecode = '" + SqlText(p_warehousecode) + "'";
                                string[,] w = _WMSService._QueryData(sql,DBNo);
                                if (w[0, 0] == "1")
                                {
                                    SetLock(p_warehousecode, false, DBNo);

                                    r_Info[0] = "1";
                                    r_Info[1] = "区域:" + p_areacode + "无ERP库区对应关系";
                                    return r_Info;
                                }
                                if (w[0, 0] == "-1")
                                {
                                    SetLock(p_warehousecode, false, DBNo);

                                    r_Info[0] = "1";
                                    r_Info[1] = "查询库区对应信息出错1,原因:" + w[0, 1];
                                    return r_Info;
                                }
                                nerp_whid = w[1, 1];

                                // Each stock row commits in its own transaction. An exception
                                // rolls back only the row in progress, and tasks already committed
                                // for earlier rows stay in place.
                                occ.BeginTraction();
                                // Reserves the whole quantity as task quantity, so the stock is
                                // excluded by the tasknum=0 filter on the next run until the task
                                // is processed.
                                occ.commandText = "update wh_stock set tasknum=isnull(tasknum,0)+" + num + " where id=" + stockid;
                                // num and stockid are concatenated without quotes, so both must be
                                // the numeric text read from the stock row.
                                occ.ExecuteScalar();

                                //生成移库任务
                                occ.commandText = "insert into wh_task_movegoods(warehousecode,ownercode, taskdate,tasktime, "
                                                + " yareacode, nareacode,invcode, ystoragecode, ypalletcode, nstoragecode, npalletcode, "
                                                + " tasknum, realnum, billtype,status, producedate, expirydate, producenum,makercode,stockID,"
                                                + " ytoolcode,ntoolcode,y_erp_corp,y_erp_warehouseid,n_erp_corp,n_erp_warehouseid,ddockstatus,udockstatus) "
                                                + " values('" + SqlText(p_warehousecode) + "','" + SqlText(p_ownercode) + "',"
                                                + " CONVERT(varchar(10),  getdate() , 120 ),convert(varchar(10),getdate(),8),"
                                                + " '" + SqlText(areacode) + "','" + SqlText(p_areacode) + "','" + SqlText(invcode) + "',"
                                                + " '" + SqlText(storagecode) + "','" + SqlText(palletcode) + "','" + SqlText(nstoragecode1) + "','" + SqlText(nstoragecode2) + "',"
                                                + " " + num + ",0,0,'m','" + SqlText(producedate) + "','" + SqlText(expirydate) + "','" + SqlText(producenum) + "','" + SqlText(p_makercode) + "',"
                                                + " '" + SqlText(stockid) + "','" + SqlText(ytoolcode) + "','','"
                                                + SqlText(yerp_corp) + "','" + SqlText(yerp_whid) + "','" + SqlText(nerp_corp) + "','" + SqlText(nerp_whid) + "','N','N');";

                                // The task starts with tasknum equal to the full stock quantity,
                                // realnum 0, billtype 0 and status 'm'. taskdate and tasktime come
                                // from the database clock in yyyy-mm-dd and hh:mi:ss form. The
                                // stock update and this insert share the row's transaction, so
                                // either both persist or neither does.
                                occ.ExecuteScalar();
                                // Committing per row means a failure on a later row cannot undo
                                // this row's task or its tasknum reservation.
                                occ.Commit();
                            }
                            #endregion

                            
                        }
                        catch (Exception e)
                        {
                            // Rolls back only the current row's transaction and releases the lock.
                            // Earlier committed rows are kept.
                            occ.Rollback();
                            // After the rollback, the lock is released, the exception detail is
                            // logged with the line derived from the stack trace, and code "1" is
                            // returned.
                            SetLock(p_warehousecode, false, DBNo);

                            r_Info[0] = "1";
                            r_Info[1] = "汇总失败";

                            InLog("汇总失败,抛出异常", getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message, p_makercode, DBNo);

                            return r_Info;
                        }
                        finally
                        {
                            if (occ != null)
                                occ.Dispose();
                        }
                    }
                }
                finally
                {
                    if (oc != null)
                        oc.Dispose();
                }

                //控制汇总移库任务不允许进入的标志位
                string[] SetLockNO = SetLock(p_warehousecode, false, DBNo);

                // Normal completion path: the lock is released after the connection has been
                // disposed. A failed release is returned as the result instead of success.
                if (SetLockNO[0] != "0")
                {
                    return SetLockNO;
                }
            }
            catch (Exception e)
            {
                // Catches failures outside the per-row block, such as the strategy load,
                // validation queries or the lock query. The lock is released only when this call
                // took it.
                if (lockTaken)
                {
                    SetLock(p_warehousecode, false, DBNo);
                }
                r_Info[0] = "1";
                r_Info[1] = "汇总失败";

                // The log entry is tagged with this run's maker argument.
                InLog("汇总失败,抛出异常", getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message, p_makercode, DBNo);

                return r_Info;
            }

            // Reached after all stock rows were processed, including rows skipped for lack of a
            // target location, so success does not mean every row received a task.
            r_Info[0] = "0";
            r_Info[1] = "汇总成功";
            return r_Info;
        }

        /// <summary>
        /// Pick-off with no put-away. It records a finished task (status "2"), reduces the source
        /// stock by realnum, and logs the negative change. No target stock row is touched, and the
        /// target area and ERP fields stay empty. Returns [code, message, detail].
        /// </summary>
        public string[] CreateMoveTask_downfree(
                                    string warehouseCode, string ownerCode, string invCode,
                                    string ystoragecode, string ypalletcode, string nstoragecode, string npalletcode,
                                    decimal tasknum, decimal realnum, string makercode, string produceDate,
                                    string expiryDate, string produceNum, string nstorecodeType,
                                    string package, string qualityDayNum, string DBNo)
        {
            // The third slot is filled only when getting a group number fails, and then it carries
            // that failure's detail.
            string[] r_Info = new string[3] ;
            string steps = string.Empty;

            // The dates and times are formatted from the application clock, whereas DoHZ uses the
            // database's getdate().
            string autotaskDate = System.DateTime.Now.ToString("yyyy-MM-dd");
            string autoTaskTime = System.DateTime.Now.ToString("HH:mm:ss");
            // The task's bill type comes from ClsStatus. billType "05" is a separate value used
            // only for the stock-change log entry.
            string autoBillType = ClsStatus.MoveGoodsBillType.moveGoods;
            string billType = "05";
            // Status "2" is written directly on insert, and nothing later in this method changes
            // it.
            string autoStatus = "2";
            string autoMover = makercode;
            string autoMoveDate = System.DateTime.Now.ToString("yyyy-MM-dd");
            string autoMoveTime = System.DateTime.Now.ToString("HH:mm:ss");
            string downman = makercode;
            string downdate = System.DateTime.Now.ToString("yyyy-MM-dd");
            string downtime = System.DateTime.Now.ToString("HH:mm:ss");
            string upman = makercode;
            string update = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string uprealnum = System.Convert.ToString(realnum);
            // Both dock flags start as "N", and this method never switches either of them.
            string ddockstatus = "N";
            string udockstatus = "N";
            string y_erp_corp = string.Empty;
            string y_erp_warehouseid = string.Empty;
            // The target ERP corp, the target ERP warehouse and n_areacode all stay empty, because
            // no put-away location is resolved.
            string n_erp_corp = string.Empty;
            string n_erp_warehouseid = string.Empty;

            string stockid = string.Empty;
            string groupno = string.Empty;
            string y_areacode = string.Empty;
            string n_areacode = string.Empty;
            string sql = string.Empty;

            // An empty quality-day count is normalised to "0". This method does not use the value
            // afterwards.
            if (qualityDayNum == string.Empty)
            {
                qualityDayNum = "0";
            }

            try
            {
                #region 如果是移库下架，且流向下架库位流向是指定erpwarehouse,则将stock的erp取出
                // The source stock row must match the location, pallet, item and batch fields
                // exactly, treating NULL as empty. Its free quantity (num - tasknum) must also
                // cover realnum. When several rows match, only the first is used.
                sql = "select top 1 id,ownercode from wh_stock where warehousecode = '" + SqlText(warehouseCode)
                                + "' and storagecode = '" + SqlText(ystoragecode) + "' and isnull(palletcode,'') = '" + SqlText(ypalletcode)
                                + "' and invcode = '" + SqlText(invCode) + "' and IsNull(producenum,'') = '" + SqlText(produceNum)
                                + "' and IsNull(producedate,'') = '" + SqlText(produceDate) + "' and IsNull(expirydate,'') = '" + SqlText(expiryDate)
                                + "' and isnull(num-tasknum,0) >= " + realnum;

                // Yields the matching row's id and owner, and the owner becomes y_erp_corp for the
                // area lookup below. The free-quantity test excludes quantity already reserved by
                // pending tasks: num 10 with tasknum 4 allows a realnum of at most 6.
                string[,] s = api._QueryData(sql, DBNo);
                if (s[0, 0] == "0")
                {
                    // stockid feeds the stock decrement, the change-log entry and the task's
                    // stockID column.
                    stockid = s[1, 0];
                    y_erp_corp = s[1, 1];
                }
                else if (s[0, 0] == "1")
                {
                    r_Info[0] = "1";
                    r_Info[1] = "该库位该托盘可用库存数量小于下架数量,请检查";
                    return r_Info;
                }
                // Code "-1" is checked separately, so a code other than 0, 1 or -1 falls through
                // with an empty stockid.
                if (s[0, 0] == "-1")
                {
                    r_Info[0] = "-1";
                    r_Info[1] = "校验库存信息失败,请重试";
                    return r_Info;
                }


                steps = "原库位";
                //查询下架库位erpwarehouse
                sql = "select areacode,(select top 1 erp_warehouseid from bd_erpstoretoarea where warehousecode = a.warehousecode " +
                            "and areacode = a.areacode and erp_corp='" + SqlText(y_erp_corp) + "' ) from bd_storageinfo a where warehousecode = '" + SqlText(warehouseCode)
                            + "' and storagecode = '" + SqlText(ystoragecode) + "'";
                // One query returns the source area and, through a scalar subquery, that area's
                // first ERP warehouse for the stock owner. The subquery yields NULL when no
                // mapping exists, and the location row is still found.
                s = api._QueryData(sql, DBNo);
                if (s[0, 0] == "0")
                {
                    y_areacode = s[1, 0];        //下架库位areacode
                    // The ERP warehouse read here is stored as y_erp_warehouseid on the task.
                    // Having no mapping does not stop the pick-off.
                    y_erp_warehouseid = s[1, 1];
                }
                else if (s[0, 0] == "1")
                {
                    r_Info[0] = "1";
                    r_Info[1] = "下架库位信息不存在,请检查";
                    return r_Info;
                }

                if (s[0, 0] == "-1")
                {
                    r_Info[0] = "-1";
                    r_Info[1] = "校验下架库位信息失败,请重试";
                    return r_Info;
                }
                #endregion

                steps = "获取组号";
                // The group number links the task row with its stock-change log entries and must
                // be taken before any statement is built.
                string[] res = GetGroupNo(DBNo);
                steps = "获取组号完毕";

                // Any non-zero code, including a query error, stops the method before a statement
                // is queued.
                if (res[0] == "0")
                {
                    groupno = res[1];
                }
                else
                {
                    r_Info[0] = "-1";
                    r_Info[1] = "获取任务单号失败,请重试";
                    r_Info[2] = res[1];
                    return r_Info;
                }

                // Statements are queued in execution order: the task row, then the stock
                // decrement, then the change-log entry.
                List<string> sqls = new List<string>();

                //插入任务表
                sql = "insert into wh_task_movegoods (warehousecode,ownercode,taskdate,tasktime,invcode,yareacode,ystoragecode,"
                    + "ypalletcode,nareacode,nstoragecode,npalletcode,tasknum,realnum,ytoolcode,ntoolcode,makercode,"
                    + "billtype,status,expirydate,producenum,producedate,stockID,groupno,downman,downdate,downtime,upman,up_date,"
                    + "UPTIME,uprealnum,startman,starttime,ddockstatus,y_erp_corp,y_erp_warehouseid,n_erp_corp,n_erp_warehouseid,udockstatus) values ("
                    + "'" + SqlText(warehouseCode) + "','" + SqlText(ownerCode) + "','" + autotaskDate + "','" + autoTaskTime + "','" + SqlText(invCode) + "','" + SqlText(y_areacode)
                    + "','" + SqlText(ystoragecode) + "','" + SqlText(ypalletcode) + "','" + SqlText(n_areacode) + "','" + SqlText(nstoragecode) + "','"
                    + SqlText(npalletcode) + "','" + tasknum + "','" + realnum + "','','','" + SqlText(makercode) + "','" + autoBillType + "','"
                    + autoStatus + "','" + SqlText(expiryDate) + "','" + SqlText(produceNum) + "','" + SqlText(produceDate) + "','" + SqlText(stockid) + "','" + SqlText(groupno) + "','"
                    + SqlText(autoMover) + "','" + autoMoveDate + "','" + autoMoveTime + "','" + SqlText(downman) + "','" + downdate + "','" + downtime + "','"
                    + realnum + "','" + SqlText(upman) + "','" + update + "','" + ddockstatus + "','" + SqlText(y_erp_corp) + "','"
                    + SqlText(y_erp_warehouseid) + "','" + SqlText(n_erp_corp) + "','" + SqlText(n_erp_warehouseid) + "','" + udockstatus + "')";
                // Values are matched to columns by position. downman, downdate and downtime
                // receive autoMover and autoMove*. The up* columns receive downman and down*,
                // uprealnum receives realnum, and startman and starttime receive upman and update.
                // Every one of these is the maker or the current time. Adding a column means
                // inserting its value at the same position.
                sqls.Add(sql);

                //更新待移库存数量
                sql = "update WH_STOCK set num = num - " + realnum
                        + " Where warehousecode = '" + SqlText(warehouseCode) + "' and id = " + stockid;
                // Only num is reduced, and tasknum is left as it was. With num 10 and realnum 4
                // the row keeps 6, and the availability check above guarantees the result is not
                // below tasknum.
                sqls.Add(sql);

                //生成库存变化日志
                sql = _pf.GetStockChangeSQL(-realnum, groupno, stockid, billType, "0");
                // Logs the negative quantity against the source stock id under the new group
                // number, with bill type "05" and flag "0".
                sqls.Add(sql);

                steps = "确认";

                // The three statements are handed to ExecSQLS together, and its reply is returned
                // unchanged as this method's result.
                string[] r = api.ExecSQLS(sqls.ToArray(), api.g_System);

                return r;
            }
            catch (Exception e)
            {
                // An exception anywhere above returns code "-1" with a fixed message. A throw
                // before ExecSQLS means no statement of this call was executed.
                r_Info[0] = "-1";
                r_Info[1] = "确认移库下架失败";

                InLog("确认移库下架失败,抛出异常", getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message, p_makercode, DBNo);
            }

            return r_Info;
        }

        /// <summary>
        /// Immediate move between ERP warehouses. The caller supplies both the source
        /// (erp_warehouseid) and target (erp_warehouseid_up) ERP warehouses. The batch fields and
        /// the container fields carry over to the target stock, and the task is finished as status
        /// '3' in the same batch.
        /// </summary>
        public string[] CreateMoveTask_ErpwarehouseID(
                                        string warehouseCode, string ownerCode, string invCode,
                                        string ystoragecode, string ypalletcode, string nstoragecode, string npalletcode,
                                        decimal tasknum, decimal realnum, string makercode, string produceDate,
                                        string expiryDate, string produceNum, string nstorecodeType,
                                        string package, string qualityDayNum, string DBNo, string erp_warehouseid,
                                        string producenum_in, string producenum_Pro, string producenum_supplier,
                                        string erp_warehouseid_up)
        {
            string[] r_Info = new string[3];
            string steps = string.Empty;

            string autotaskDate = System.DateTime.Now.ToString("yyyy-MM-dd");
            string autoTaskTime = System.DateTime.Now.ToString("HH:mm:ss");
            // The task's bill type is "0" and its initial status "1". The last statement of the
            // batch raises the status to '3'.
            string autoBillType = "0";
            string billType = "05";
            string autoStatus = "1";
            string autoMover = makercode;
            string autoMoveDate = System.DateTime.Now.ToString("yyyy-MM-dd");
            string autoMoveTime = System.DateTime.Now.ToString("HH:mm:ss");
            string downman = makercode;
            string downdate = System.DateTime.Now.ToString("yyyy-MM-dd");
            string downtime = System.DateTime.Now.ToString("HH:mm:ss");
            string upman = makercode;
            string update = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string uprealnum = System.Convert.ToString(realnum);
            string ddockstatus = "N";
            string udockstatus = "N";
            string y_erp_corp = string.Empty;
            string y_erp_warehouseid = string.Empty;
            string n_erp_corp = string.Empty;
            string n_erp_warehouseid = string.Empty;

            string stockid = string.Empty;
            string groupno = string.Empty;
            string y_areacode = string.Empty;
            string n_areacode = string.Empty;

            string stockinbatch = string.Empty;
            string sql = string.Empty;

            // The ERP corp on both sides is the caller's owner. Both ERP warehouses come straight
            // from the arguments instead of area mappings.
            y_erp_corp = ownerCode;
            y_erp_warehouseid = erp_warehouseid;
            n_erp_corp = ownerCode;
            n_erp_warehouseid = erp_warehouseid_up;

            string containerType = string.Empty;
            string containerCnt = string.Empty;
            string ripeness = string.Empty;

            // qualityDayNum defaults to "0" and is written only on a newly created target stock
            // row.
            if (qualityDayNum == string.Empty)
            {
                qualityDayNum = "0";
            }

            // "$@$" from the caller stands for an empty value. It is converted before the fields
            // are used in exact-match lookups against isnull(...,'') columns.
            if (expiryDate == "$@$")
            {
                expiryDate = "";
            }
            if (produceDate == "$@$")
            {
                produceDate = "";
            }
            if (produceNum == "$@$")
            {
                produceNum = "";
            }
            if (producenum_in == "$@$")
            {
                producenum_in = "";
            }
            if (producenum_Pro == "$@$")
            {
                producenum_Pro = "";
            }
            if (producenum_supplier == "$@$")
            {
                producenum_supplier = "";
            }

            try
            {
                // The source row must also match the given ERP warehouse and all three extra batch
                // numbers. Its inbatch and container fields are read so they can be copied to a
                // newly created target row.
                sql = "select top 1 id,inbatch,freezestatus,ContainerType,ContainerCnt,ripeness from wh_stock where warehousecode = '" + SqlText(warehouseCode)
                                + "' and storagecode = '" + SqlText(ystoragecode) + "' and isnull(palletcode,'') = '" + SqlText(ypalletcode)
                                + "' and invcode = '" + SqlText(invCode) + "' and IsNull(producenum,'') = '" + SqlText(produceNum)
                                + "' and IsNull(producedate,'') = '" + SqlText(produceDate) + "' and IsNull(expirydate,'') = '" + SqlText(expiryDate)
                                + "' and erp_warehouseid='" + SqlText(erp_warehouseid) + "' and isnull(num-tasknum,0) >= " + realnum
                                + " and isnull(producenum_in,'')='" + SqlText(producenum_in) + "' and isnull(producenum_Pro,'')='"
                + SqlText(producenum_Pro) + "' and isnull(producenum_supplier,'')='" + SqlText(producenum_supplier) + "'";
                // Result columns are 0 id, 1 inbatch, 2 freezestatus, 3 ContainerType, 4
                // ContainerCnt and 5 ripeness. The indexes read below depend on this order.
                string[,] s = _WMSService._QueryData(sql, DBNo);
                if (s[0, 0] == "0")
                {
                    // freezestatus "1" blocks the move even when quantity is available.
                    if (s[1, 2] == "1")
                    {
                        r_Info[0] = "1";
                        r_Info[1] = "该待移库库存已被冻结，不能移动";
                        return r_Info;
                    }
                    // inbatch and the container fields are used only if the target has no matching
                    // stock row and a new one is inserted.
                    stockid = s[1, 0];
                    stockinbatch = s[1, 1];
                    containerType = s[1, 3];
                    containerCnt = s[1, 4];
                    ripeness = s[1, 5];
                }
                else if (s[0, 0] == "1")
                {
                    r_Info[0] = "1";
                    r_Info[1] = "该库位该托盘可用库存数量小于下架数量,请检查";
                    // When no row matches, the query text is also written to the log under a test
                    // caption before returning.
                    InLog("测试语句", "sql语句：\r\n" + sql, "", DBNo);
                    return r_Info;
                }
                if (s[0, 0] == "-1")
                {
                    r_Info[0] = "-1";
                    r_Info[1] = "校验库存信息失败,请重试";
                    return r_Info;
                }


                steps = "原库位";
                //查询下架库位areacode
                sql = "select areacode from bd_storageinfo   where warehousecode = '" + SqlText(warehouseCode)
                            + "' and storagecode = '" + SqlText(ystoragecode) + "'";
                // Only the area is read here, because the caller supplied the ERP warehouse.
                s = _WMSService._QueryData(sql, DBNo);
                if (s[0, 0] == "0")
                {
                    y_areacode = s[1, 0];        //下架库位areacode
                }
                else if (s[0, 0] == "1")
                {
                    r_Info[0] = "1";
                    r_Info[1] = "下架库位信息不存在,请检查";
                    return r_Info;
                }

                if (s[0, 0] == "-1")
                {
                    r_Info[0] = "-1";
                    r_Info[1] = "校验下架库位信息失败,请重试";
                    return r_Info;
                }


                steps = "新库位";
                //查新上架库位的areacode
                sql = "select areacode from bd_storageinfo a where warehousecode = '" + SqlText(warehouseCode)
                            + "' and storagecode = '" + SqlText(nstoragecode) + "'";
                // The target location must exist in bd_storageinfo for this warehouse. Its area
                // becomes nareacode on the task and areacode on any new target stock row.
                s = _WMSService._QueryData(sql, DBNo);
                if (s[0, 0] == "0")
                {
                    n_areacode = s[1, 0];        //上架库位areacode
                }
                else if (s[0, 0] == "1")
                {
                    r_Info[0] = "1";
                    r_Info[1] = "上架库位信息不存在,或与原库位货主不同，请检查";
                    return r_Info;
                }

                if (s[0, 0] == "-1")
                {
                    r_Info[0] = "-1";
                    r_Info[1] = "校验上架库位信息失败,请重试";
                    return r_Info;
                }

                //与调拨的区分
                if (y_erp_warehouseid != n_erp_warehouseid)
                {
                    // "Y" flags a move that crosses ERP warehouses. A move inside one ERP
                    // warehouse keeps "N".
                    udockstatus = "Y";
                }

                steps = "获取组号";
                // The group number ties together the task row, the target-row insert and the final
                // status update, all of which select by groupno.
                string[] result = GetGroupNo(DBNo);
                steps = "获取组号完毕";

                if (result[0] == "0")
                {
                    groupno = result[1];
                }
                else
                {
                    r_Info[0] = "-1";
                    r_Info[1] = "获取任务单号失败,请重试";
                    r_Info[2] = result[1];
                    return r_Info;
                }

                List<string> sqls = new List<string>();

                //插入任务表
                sql = "insert into wh_task_movegoods (warehousecode,ownercode,taskdate,tasktime,invcode,yareacode,ystoragecode,"
                    + "ypalletcode,nareacode,nstoragecode,npalletcode,tasknum,realnum,ytoolcode,ntoolcode,makercode,"
                    + "billtype,status,expirydate,producenum,producedate,stockID,groupno,downman,downdate,downtime,upman,up_date,"
                    + "UPTIME,uprealnum,startman,starttime,ddockstatus,y_erp_corp,y_erp_warehouseid,n_erp_corp,n_erp_warehouseid,udockstatus,"
                    + "producenum_in,producenum_pro,producenum_supplier,ContainerType,ContainerCnt,ripeness) values ("
                    + "'" + SqlText(warehouseCode) + "','" + SqlText(ownerCode) + "','" + autotaskDate + "','" + autoTaskTime + "','" + SqlText(invCode) + "','" + SqlText(y_areacode)
                    + "','" + SqlText(ystoragecode) + "','" + SqlText(ypalletcode) + "','" + SqlText(n_areacode) + "','" + SqlText(nstoragecode) + "','"
                    + SqlText(npalletcode) + "','" + tasknum + "','" + realnum + "','','','" + SqlText(makercode) + "','" + autoBillType + "','"
                    + autoStatus + "','" + SqlText(expiryDate) + "','" + SqlText(produceNum) + "','" + SqlText(produceDate) + "','" + SqlText(stockid) + "','" + SqlText(groupno) + "','"
                    + SqlText(autoMover) + "','" + autoMoveDate + "','" + autoMoveTime + "','" + SqlText(downman) + "','" + downdate + "','" + downtime + "','"
                    + realnum + "','" + SqlText(upman) + "','" + update + "','" + ddockstatus + "','" + SqlText(y_erp_corp) + "','"
                    + SqlText(y_erp_warehouseid) + "','" + SqlText(n_erp_corp) + "','" + SqlText(n_erp_warehouseid) + "','" + udockstatus + "','" +
                    SqlText(producenum_in) + "','" + SqlText(producenum_Pro) + "','" + SqlText(producenum_supplier) + "','"
                    + SqlText(containerType) + "','" + SqlText(containerCnt) + "','" + SqlText(ripeness) + "')";
                // Besides the base columns, this insert records the three extra batch numbers and
                // the container fields, which a new target row later copies from the task row.
                sqls.Add(sql);

                //下架库位移动库存任务数量增加
                sql = "update wh_stock set tasknum = tasknum + " + realnum + " where id = " + stockid;
                // This increment and the next statement's decrement cancel out on tasknum, so the
                // only net change on the source row is num reduced by realnum. For tasknum 2, num
                // 10 and realnum 3, tasknum goes 2→5→2 and num goes 10→7.
                sqls.Add(sql);

                //更新待移库存
                sql = "update WH_STOCK set tasknum = tasknum - " + realnum + ",num = num - " + realnum
                        + " Where warehousecode = '" + SqlText(warehouseCode) + "' and id = " + stockid;
                sqls.Add(sql);
                
                //生成库存变化日志
                sql = _pf.GetStockChangeSQL(-realnum, groupno, stockid, billType, "0");
                // The source change is logged as -realnum and the target change as +realnum below,
                // both under the same group number and bill type "05".
                sqls.Add(sql);

                //更新新库位库存
                #region 判断库存是否存在
                sql = " select id from WH_STOCK where warehousecode = '" + SqlText(warehouseCode)
                     + "' and invcode = '" + SqlText(invCode) + "' and storagecode = '"
                     + SqlText(nstoragecode) + "' and isnull(palletcode,'') = '" + SqlText(npalletcode)
                     + "' and isnull(producedate,'') = '" + SqlText(produceDate) + "' and  isnull(expirydate,'') = '" + SqlText(expiryDate)
                     + "' and  isnull(producenum,'') = '" + SqlText(produceNum) + "' and erp_warehouseid='" + SqlText(n_erp_warehouseid) + "'"
                     + " and isnull(producenum_in,'')='" + SqlText(producenum_in) + "' and isnull(producenum_Pro,'')='"
                     + SqlText(producenum_Pro) + "' and isnull(producenum_supplier,'')='" + SqlText(producenum_supplier) + "' ";

                // This lookup runs now, before the queued batch executes, so it sees stock as it
                // stood before this move. Its result decides whether the batch updates an existing
                // target row or inserts a new one.
                string[,] _s = _WMSService._QueryData(sql, DBNo);

                if (_s[0, 0] == "0")
                {
                    //更新
                    sql = "update WH_STOCK set num = isnull(num,0) + " + realnum + " Where id = " + _s[1, 0];
                    // When a matching target row is found, the first one grows by realnum, and
                    // isnull treats a NULL num as 0.
                    sqls.Add(sql);

                    //生成库存变化日志
                    sql = _pf.GetStockChangeSQL(realnum, groupno, _s[1, 0], billType, "0");
                    // Logs +realnum against the existing target id with flag "0", in the same form
                    // as the source entry.
                    sqls.Add(sql);
                }
                else if (_s[0, 0] == "1")
                {
                    // The new target row is copied from the task row via groupno. This works only
                    // because the task insert comes earlier in the same batch, so the statement
                    // order matters.
                    sql = " insert into WH_STOCK(ownercode,warehousecode,storagecode,palletcode,storagetype,"
                          +" inbatch,invcode,num,tasknum,package,qualitydaynum,producedate, "
                          +" expirydate,producenum,freezestatus,areacode,erp_warehouseid,"
                          +" producenum_in,producenum_pro,producenum_supplier,ContainerType,ContainerCnt,ripeness) "
                          + "select ownercode,warehousecode,'" + SqlText(nstoragecode) + "','" + SqlText(npalletcode)
                          + "','" + SqlText(nstorecodeType) + "','" + SqlText(stockinbatch) + "'"
                          + ",invcode," + realnum + ",0,'" + SqlText(package) + "','" + SqlText(qualityDayNum)
                          + "',producedate,expirydate,producenum,'0',nareacode,n_erp_warehouseid,"
                          + "producenum_in,producenum_pro,producenum_supplier,ContainerType,ContainerCnt,ripeness "
                          +" from WH_TASK_MOVEGOODS where groupno = '" + SqlText(groupno) +  "'";

                    sqls.Add(sql);

                    // The log entry points at the newest stock id through a max(ID) subquery,
                    // which relies on the insert just above running immediately before it.
                    sql = _pf.GetStockChangeSQL(realnum, groupno, "(select max(ID) from wh_stock)" , billType, "1");
                    sqls.Add(sql);
                }
                else if (_s[0, 0] == "-1")
                {
                    // A failed lookup returns its error text as the message, and nothing is
                    // executed.
                    r_Info[0] = "-1";
                    r_Info[1] = _s[0, 1];
                    return r_Info;
                }
                #endregion

                // A non-empty target pallet is marked as in use.
                if (npalletcode != string.Empty)
                {
                    // Marks the target pallet as in use. An empty pallet code skips this
                    // statement.
                    sql = "update bd_palletinfo set usestatus='1' where palletCode = '" + SqlText(npalletcode) + "'";
                    sqls.Add(sql);
                }
                // Closes the task created at the start of the batch, so the whole move is recorded
                // as done in one submission.
                sql = "update wh_task_movegoods set status = '3' where groupno = '" + SqlText(groupno) + "'";
                sqls.Add(sql);

                steps = "确认";

                // The whole list runs through _WMSService with its g_System argument, and the
                // reply is returned as is.
                string[] r = _WMSService.ExecSQLS(sqls.ToArray(), _WMSService.g_System);

                return r;
            }
            catch (Exception e)
            {
                r_Info[0] = "-1";
                r_Info[1] = "确认移库上架失败";

                InLog("确认移库上架失败,抛出异常", getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message, p_makercode, DBNo);
            }

            return r_Info;
        }

        /// <summary>
        /// Immediate move within the stock's owner. The target ERP warehouse is resolved from the
        /// target area's mapping using the source stock's owner. Unlike the ERP variant, the target
        /// stock match ignores ERP warehouse and the extra batch numbers.
        /// </summary>
        public string[] CreateMoveTask
                                        (string warehouseCode, string ownerCode, string invCode,
                                        string ystoragecode, string ypalletcode, string nstoragecode, string npalletcode,
                                        decimal tasknum, decimal realnum, string makercode, string produceDate,
                                        string expiryDate, string produceNum, string nstorecodeType,
                                        string package, string qualityDayNum, string DBNo)
        {
            string[] r_Info = new string[3] ;
            string steps = string.Empty;

            string autotaskDate = System.DateTime.Now.ToString("yyyy-MM-dd");
            string autoTaskTime = System.DateTime.Now.ToString("HH:mm:ss");
            string autoBillType = ClsStatus.MoveGoodsBillType.moveGoods;
            string billType = "05";
            // This follows the same status flow as the ERP variant, inserted as "1" and set to '3'
            // at the end of the batch, with the bill type taken from ClsStatus.
            string autoStatus = "1";
            string autoMover = makercode;
            string autoMoveDate = System.DateTime.Now.ToString("yyyy-MM-dd");
            string autoMoveTime = System.DateTime.Now.ToString("HH:mm:ss");
            string downman = makercode;
            string downdate = System.DateTime.Now.ToString("yyyy-MM-dd");
            string downtime = System.DateTime.Now.ToString("HH:mm:ss");
            string upman = makercode;
            string update = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string uprealnum = System.Convert.ToString(realnum);
            string ddockstatus = "N";
            string udockstatus = "N";
            string y_erp_corp = string.Empty;
            string y_erp_warehouseid = string.Empty;
            string n_erp_corp = string.Empty;
            string n_erp_warehouseid = string.Empty;

            string stockid = string.Empty;
            string groupno = string.Empty;
            string y_areacode = string.Empty;
            string n_areacode = string.Empty;

            if (qualityDayNum == string.Empty)
            {
                qualityDayNum = "0";
            }

            string sql = string.Empty;

            try
            {
                sql = "select top 1 id,ownercode from wh_stock where warehousecode = '" + SqlText(warehouseCode)
                                + "' and storagecode = '" + SqlText(ystoragecode) + "' and isnull(palletcode,'') = '" + SqlText(ypalletcode)
                                + "' and invcode = '" + SqlText(invCode) + "' and IsNull(producenum,'') = '" + SqlText(produceNum)
                                + "' and IsNull(producedate,'') = '" + SqlText(produceDate) + "' and IsNull(expirydate,'') = '" + SqlText(expiryDate)
                                + "' and isnull(num-tasknum,0) >= " + realnum;

                // The source row's owner becomes both y_erp_corp and n_erp_corp, so both ERP
                // lookups below use the stock's owner instead of ownerCode. ownerCode is written
                // only as the task's ownercode.
                string[,] s = api._QueryData(sql, DBNo);
                if (s[0, 0] == "0")
                {
                    stockid = s[1, 0];
                    y_erp_corp = s[1, 1];
                    n_erp_corp = y_erp_corp;
                }
                else if (s[0, 0] == "1")
                {
                    r_Info[0] = "1";
                    r_Info[1] = "该库位该托盘可用库存数量小于下架数量,请检查";
                    return r_Info;
                }
                if (s[0, 0] == "-1")
                {
                    r_Info[0] = "-1";
                    r_Info[1] = "校验库存信息失败,请重试";
                    return r_Info;
                }


                steps = "原库位";
                //查询下架库位erpwarehouse
                sql = "select areacode,(select top 1 erp_warehouseid from bd_erpstoretoarea where warehousecode = a.warehousecode " +
                            "and areacode = a.areacode  and  erp_corp='" + SqlText(y_erp_corp) + "') from bd_storageinfo a where warehousecode = '" + SqlText(warehouseCode)
                            + "' and storagecode = '" + SqlText(ystoragecode) + "'";
                s = api._QueryData(sql, DBNo);
                if (s[0, 0] == "0")
                {
                    y_areacode = s[1, 0];        //下架库位areacode
                    y_erp_warehouseid = s[1, 1];
                }
                else if (s[0, 0] == "1")
                {
                    r_Info[0] = "1";
                    r_Info[1] = "下架库位信息不存在,请检查";
                    return r_Info;
                }

                if (s[0, 0] == "-1")
                {
                    r_Info[0] = "-1";
                    r_Info[1] = "校验下架库位信息失败,请重试";
                    return r_Info;
                }


                steps = "新库位";
                //查新上架库位的erpwarehouse
                sql = "select areacode,(select top 1 erp_warehouseid from bd_erpstoretoarea where warehousecode = a.warehousecode " +
                            "and areacode = a.areacode and erp_corp='" + SqlText(y_erp_corp) + "') from bd_storageinfo a where warehousecode = '" + SqlText(warehouseCode)
                            + "' and storagecode = '" + SqlText(nstoragecode) + "'";
                // The target ERP warehouse comes from the target area's first mapping for the same
                // owner. In this variant udockstatus stays "N" whatever the two ERP warehouses
                // are.
                s = api._QueryData(sql, DBNo);
                if (s[0, 0] == "0")
                {
                    n_areacode = s[1, 0];        //上架库位areacode
                    n_erp_warehouseid = s[1, 1];
                }
                else if (s[0, 0] == "1")
                {
                    r_Info[0] = "1";
                    r_Info[1] = "上架库位信息不存在,或与原库位货主不同，请检查";
                    return r_Info;
                }

                if (s[0, 0] == "-1")
                {
                    r_Info[0] = "-1";
                    r_Info[1] = "校验上架库位信息失败,请重试";
                    return r_Info;
                }

                steps = "获取组号";
                string[] res = GetGroupNo(DBNo);
                steps = "获取组号完毕";

                if (res[0] == "0")
                {
                    groupno = res[1];
                }
                else
                {
                    r_Info[0] = "-1";
                    r_Info[1] = "获取任务单号失败,请重试";
                    r_Info[2] = res[1];
                    return r_Info;
                }

                List<string> sqls = new List<string>();

                //插入任务表
                sql = "insert into wh_task_movegoods (warehousecode,ownercode,taskdate,tasktime,invcode,yareacode,ystoragecode,"
                    + "ypalletcode,nareacode,nstoragecode,npalletcode,tasknum,realnum,ytoolcode,ntoolcode,makercode,"
                    + "billtype,status,expirydate,producenum,producedate,stockID,groupno,downman,downdate,downtime,upman,up_date,"
                    + "UPTIME,uprealnum,startman,starttime,ddockstatus,y_erp_corp,y_erp_warehouseid,n_erp_corp,n_erp_warehouseid,udockstatus) values ("
                    + "'" + SqlText(warehouseCode) + "','" + SqlText(ownerCode) + "','" + autotaskDate + "','" + autoTaskTime + "','" + SqlText(invCode) + "','" + SqlText(y_areacode)
                    + "','" + SqlText(ystoragecode) + "','" + SqlText(ypalletcode) + "','" + SqlText(n_areacode) + "','" + SqlText(nstoragecode) + "','"
                    + SqlText(npalletcode) + "','" + tasknum + "','" + realnum + "','','','" + SqlText(makercode) + "','" + autoBillType + "','"
                    + autoStatus + "','" + SqlText(expiryDate) + "','" + SqlText(produceNum) + "','" + SqlText(produceDate) + "','" + SqlText(stockid) + "','" + SqlText(groupno) + "','"
                    + SqlText(autoMover) + "','" + autoMoveDate + "','" + autoMoveTime + "','" + SqlText(downman) + "','" + downdate + "','" + downtime + "','"
                    + realnum + "','" + SqlText(upman) + "','" + update + "','" + ddockstatus + "','" + SqlText(y_erp_corp) + "','"
                    + SqlText(y_erp_warehouseid) + "','" + SqlText(n_erp_corp) + "','" + SqlText(n_erp_warehouseid) + "','" + udockstatus + "')";
                sqls.Add(sql);

                //下架库位移动库存任务数量增加
                sql = "update wh_stock set tasknum = tasknum + " + realnum + " where id = " + stockid;
                // As in the ERP variant, tasknum rises and then falls by realnum in consecutive
                // statements, so only num is reduced on the source row.
                sqls.Add(sql);

                //更新待移库存
                sql = "update WH_STOCK set tasknum = tasknum - " + realnum + ",num = num - " + realnum
                        + " Where warehousecode = '" + SqlText(warehouseCode) + "' and id = " + stockid;
                sqls.Add(sql);


                //生成库存变化日志
                sql = _pf.GetStockChangeSQL(-realnum, groupno, stockid, billType, "0");
                sqls.Add(sql);


                //更新新库位库存
                sql = " select id from WH_STOCK where warehousecode = '" + SqlText(warehouseCode)
                           + "' and invcode = '" + SqlText(invCode) + "' and storagecode = '"
                           + SqlText(nstoragecode) + "' and isnull(palletcode,'') = '" + SqlText(npalletcode)
                           + "' and isnull(producedate,'') = '" + SqlText(produceDate) + "' and  isnull(expirydate,'') = '" + SqlText(expiryDate)
                           + "' and  isnull(producenum,'') = '" + SqlText(produceNum) + "'";

                // The target match covers warehouse, item, location, pallet and the three date and
                // batch fields only. The first stock row at that spot with the same batch receives
                // the quantity, whatever its ERP warehouse.
                string[,] _s = api._QueryData(sql, DBNo);

                if (_s[0, 0] == "0")
                {
                    //更新
                    sql = "update WH_STOCK set num = isnull(num,0) + " + realnum + " Where id = " + _s[1, 0];
                    sqls.Add(sql);

                    //生成库存变化日志
                    sql = _pf.GetStockChangeSQL(realnum, groupno, _s[1, 0], billType, "0");
                    sqls.Add(sql);
                }
                else if (_s[0, 0] == "1")
                {
                    // A new target row gets the current date as inbatch via dbo.getdatetime,
                    // instead of the source row's inbatch. No ERP warehouse is written on it.
                    sql = " insert into WH_STOCK(ownercode,warehousecode,storagecode,palletcode,storagetype,inbatch,invcode,num,tasknum,package,qualitydaynum,producedate,"
                              + "expirydate,producenum,freezestatus,areacode) select ownercode,warehousecode,'" + SqlText(nstoragecode) + "','" + SqlText(npalletcode)
                              + "','" + SqlText(nstorecodeType) + "',dbo.getdatetime('date') "
                              + ",invcode," + realnum + ",0,'" + SqlText(package) + "','" + SqlText(qualityDayNum)
                              + "',producedate,expirydate,producenum,'0',nareacode from WH_TASK_MOVEGOODS where groupno = '" + SqlText(groupno) + "'";

                    // The new row carries only the base columns. ERP warehouse, extra batch
                    // numbers and container fields are not written.
                    sqls.Add(sql);

                    // The new row's log entry refers to it through the same max(ID) expression the
                    // ERP variants use.
                    sql = _pf.GetStockChangeSQL(realnum, groupno, "(select max(ID) from wh_stock)" , billType, "1");
                    sqls.Add(sql);

                }
                else if (_s[0, 0] == "-1")
                {
                    r_Info[0] = "-1";
                    r_Info[1] = _s[0, 1];
                    return r_Info;
                }

                if (npalletcode != string.Empty)
                {
                    sql = "update bd_palletinfo set usestatus='1' where palletCode = '" + SqlText(npalletcode) + "'";
                    sqls.Add(sql);
                }
                // The final status '3' closes the task in the same batch as the stock changes.
                sql = "update wh_task_movegoods set status = '3' where groupno = '" + SqlText(groupno) + "'";
                sqls.Add(sql);

                steps = "确认";

                // Executed through api rather than _WMSService, like the lookups in this method.
                string[] r = api.ExecSQLS(sqls.ToArray(), api.g_System);

                return r;
            }
            catch (Exception e)
            {
                r_Info[0] = "-1";
                r_Info[1] = "移库失败";

                InLog("移库失败,抛出异常", getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message, p_makercode, DBNo);
            }

            return r_Info;
        }

        /// <summary>
        /// Next group number, in the form "a" plus 8 digits. It is derived from the highest
        /// existing one starting with "a". For example, "a00000123" gives 100000001 + 123 =
        /// 100000124, and dropping the leading "1" yields "a00000124". With no rows, or an empty
        /// value, it starts at "a00000001". Past 99999999 the sum gains a digit, and Substring(1,
        /// 8) no longer keeps the low 8 digits. The read is not locked, so two concurrent callers
        /// can receive the same number.
        /// </summary>
        public string[] GetGroupNo(string DBNo)
        {
            string[] r = new string[2];

            r[0] = "0";
            // Ordering by the groupno text finds the highest number only while every value
            // starting with "a" has the same width, which holds for the numbers produced here.
            string sql = "select top 1 isnull(groupno,'') groupno  from wh_task_movegoods where groupno like 'a%' order by groupno desc";
            string[,] s = api._QueryData(sql, DBNo);
            if (s[0, 0] == "0")
            {
                r[0] = "0";
                // Assumes the stored value has at least 9 characters after trimming. Otherwise
                // Substring throws.
                r[1] = s[1, 0] != string.Empty ? s[1, 0].Trim().Substring(1, 8) : "00000000";
                r[1] = System.Convert.ToString(100000001 + System.Convert.ToInt32(r[1]));
                r[1] = "a" + r[1].Substring(1, 8);
            }
            else if (s[0, 0] == "1")
            {
                r[0] = "0";
                r[1] = "a00000001";
            }

            // A query error returns code "-1" with the data layer's message in r[1]. The Create*
            // callers pass that message back in r_Info[2].
            if (s[0, 0] == "-1")
            {
                r[0] = "-1";
                r[1] = s[0, 1];
            }
            return r;
        }

        /// <summary>
        /// Return re-sorting move (bill type "2"). It works like CreateMoveTask_ErpwarehouseID, but
        /// the source lookup also filters by owner and ignores the date and batch fields. The
        /// container fields are not carried over.
        /// </summary>
        public string[] CreateMoveTask_ErpwarehouseID_TH(
                                                string warehouseCode, string ownerCode, string invCode,
                                                string ystoragecode, string ypalletcode, string nstoragecode, string npalletcode,
                                                decimal tasknum, decimal realnum, string makercode, string produceDate,
                                                string expiryDate, string produceNum, string nstorecodeType,
                                                string package, string qualityDayNum, string DBNo, string erp_warehouseid,
                                                string producenum_in, string producenum_Pro, string producenum_supplier,
                                                string erp_warehouseid_up)
        {
            string[] r_Info = new string[3] ;
            string steps = string.Empty;
            string autotaskDate = System.DateTime.Now.ToString("yyyy-MM-dd");
            string autoTaskTime = System.DateTime.Now.ToString("HH:mm:ss");
            // Bill type "2" marks this return re-sorting move on the task row. The stock-change
            // log still uses "05".
            string autoBillType = "2";
            string billType = "05";
            string autoStatus = "1";
            string autoMover = makercode;
            string autoMoveDate = System.DateTime.Now.ToString("yyyy-MM-dd");
            string autoMoveTime = System.DateTime.Now.ToString("HH:mm:ss");
            string downman = makercode;
            string downdate = System.DateTime.Now.ToString("yyyy-MM-dd");
            string downtime = System.DateTime.Now.ToString("HH:mm:ss");
            string upman = makercode;
            string update = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string uprealnum = System.Convert.ToString(realnum);
            string ddockstatus = "N";
            string udockstatus = "N";
            string y_erp_corp = string.Empty;
            string y_erp_warehouseid = string.Empty;
            string n_erp_corp = string.Empty;
            string n_erp_warehouseid = string.Empty;

            string stockid = string.Empty;
            string groupno = string.Empty;
            string y_areacode = string.Empty;
            string n_areacode = string.Empty;

            string stockinbatch = string.Empty;

            // Like the ERP variant, the owner and both ERP warehouses come from the arguments, but
            // here the source lookup also requires the stock owner to equal ownerCode.
            y_erp_corp = ownerCode;
            y_erp_warehouseid = erp_warehouseid;
            n_erp_corp = ownerCode;
            n_erp_warehouseid = erp_warehouseid_up;

            if (qualityDayNum == string.Empty)
            {
                qualityDayNum = "0";
            }


            string sql = string.Empty;

            try
            {
                // The source stock is picked by location, owner, pallet, item, ERP warehouse and
                // free quantity only. When several batches qualify, whichever row comes first is
                // used.
                sql = "select top 1 id,ownercode,inbatch,freezestatus from wh_stock where "
                                + " storagecode = '" + SqlText(ystoragecode) + "' and ownercode='" + SqlText(ownerCode) + "' and isnull(palletcode,'') = '" + SqlText(ypalletcode)
                                + "' and invcode = '" + SqlText(invCode) + "'  and erp_warehouseid='" + SqlText(erp_warehouseid) + "'"
                                + " and isnull(num-tasknum,0) >= " + realnum + " and warehousecode = '" + SqlText(warehouseCode) + "' ";

                // The column order differs from the other variants' source queries: 0 id, 1
                // ownercode, 2 inbatch, 3 freezestatus.
                string[,] s = _WMSService._QueryData(sql, DBNo);
                if (s[0, 0] == "0")
                {
                    // Column 3 is freezestatus here, because this query selects ownercode and
                    // inbatch before it.
                    if (s[1, 3] == "1")
                    {
                        r_Info[0] = "1";
                        r_Info[1] = "该待移库库存已被冻结，不能移动";
                        return r_Info;
                    }
                    stockid = s[1, 0];
                    // The source row's inbatch is kept for a possible new target row. Container
                    // fields are not read in this variant.
                    stockinbatch = s[1, 2];
                }
                else if (s[0, 0] == "1")
                {
                    r_Info[0] = "1";
                    r_Info[1] = "该库位该托盘可用库存数量小于下架数量,请检查";
                    return r_Info;
                }
                if (s[0, 0] == "-1")
                {
                    r_Info[0] = "-1";
                    r_Info[1] = "校验库存信息失败,请重试";
                    return r_Info;
                }


                steps = "原库位";
                //查询下架库位areacode
                sql = "select areacode from bd_storageinfo a where warehousecode = '" + SqlText(warehouseCode)
                            + "' and storagecode = '" + SqlText(ystoragecode) + "'";
                s = _WMSService._QueryData(sql, DBNo);
                if (s[0, 0] == "0")
                {
                    y_areacode = s[1, 0];        //下架库位areacode
                }
                else if (s[0, 0] == "1")
                {
                    r_Info[0] = "1";
                    r_Info[1] = "下架库位信息不存在,请检查";
                    return r_Info;
                }

                if (s[0, 0] == "-1")
                {
                    r_Info[0] = "-1";
                    r_Info[1] = "校验下架库位信息失败,请重试";
                    return r_Info;
                }


                steps = "新库位";
                //查新上架库位的areacode
                sql = "select areacode from bd_storageinfo a where warehousecode = '" + SqlText(warehouseCode)
                            + "' and storagecode = '" + SqlText(nstoragecode) + "'";
                s = _WMSService._QueryData(sql, DBNo);
                if (s[0, 0] == "0")
                {
                    n_areacode = s[1, 0];        //上架库位areacode
                }
                else if (s[0, 0] == "1")
                {
                    r_Info[0] = "1";
                    r_Info[1] = "上架库位信息不存在,或与原库位货主不同，请检查";
                    return r_Info;
                }

                if (s[0, 0] == "-1")
                {
                    r_Info[0] = "-1";
                    r_Info[1] = "校验上架库位信息失败,请重试";
                    return r_Info;
                }

                //与调拨的区分
                if (erp_warehouseid != erp_warehouseid_up)
                {
                    // Compares the two ERP warehouse arguments directly. They hold the same values
                    // as y_erp_warehouseid and n_erp_warehouseid.
                    udockstatus = "Y";
                }


                steps = "获取组号";
                string[] result = GetGroupNo(DBNo);
                steps = "获取组号完毕";

                if (result[0] == "0")
                {
                    groupno = result[1];
                }
                else
                {
                    r_Info[0] = "-1";
                    r_Info[1] = "获取任务单号失败,请重试";
                    r_Info[2] = result[1];
                    return r_Info;
                }

                List<string> sqls = new List<string>();

                //插入任务表
                sql = "insert into wh_task_movegoods (warehousecode,ownercode,taskdate,tasktime,invcode,yareacode,ystoragecode,"
                    + "ypalletcode,nareacode,nstoragecode,npalletcode,tasknum,realnum,ytoolcode,ntoolcode,makercode,"
                    + "billtype,status,expirydate,producenum,producedate,stockID,groupno,downman,downdate,downtime,upman,up_date,"
                    + "UPTIME,uprealnum,startman,starttime,ddockstatus,y_erp_corp,y_erp_warehouseid,n_erp_corp,n_erp_warehouseid,udockstatus,"
                    + "producenum_in,producenum_pro,producenum_supplier) values ("
                    + "'" + SqlText(warehouseCode) + "','" + SqlText(ownerCode) + "','" + autotaskDate + "','" + autoTaskTime + "','" + SqlText(invCode) + "','" + SqlText(y_areacode)
                    + "','" + SqlText(ystoragecode) + "','" + SqlText(ypalletcode) + "','" + SqlText(n_areacode) + "','" + SqlText(nstoragecode) + "','"
                    + SqlText(npalletcode) + "','" + tasknum + "','" + realnum + "','','','" + SqlText(makercode) + "','" + autoBillType + "','"
                    + autoStatus + "','" + SqlText(expiryDate) + "','" + SqlText(produceNum) + "','" + SqlText(produceDate) + "','" + SqlText(stockid) + "','" + SqlText(groupno) + "','"
                    + SqlText(autoMover) + "','" + autoMoveDate + "','" + autoMoveTime + "','" + SqlText(downman) + "','" + downdate + "','" + downtime + "','"
                    + realnum + "','" + SqlText(upman) + "','" + update + "','" + ddockstatus + "','" + SqlText(y_erp_corp) + "','"
                    + SqlText(y_erp_warehouseid) + "','" + SqlText(n_erp_corp) + "','" + SqlText(n_erp_warehouseid) + "','" + udockstatus + "','" +
                    SqlText(producenum_in) + "','" + SqlText(producenum_Pro) + "','" + SqlText(producenum_supplier) + "')";
                // The task row stores the three extra batch numbers but no container fields, and a
                // new target row copies the batch numbers from it.
                sqls.Add(sql);

                //下架库位移动库存任务数量增加
                sql = "update wh_stock set tasknum = tasknum + " + realnum + " where id = " + stockid;
                // As in the other immediate moves, tasknum rises and then falls by realnum, so the
                // net change on the source row is num minus realnum.
                sqls.Add(sql);

                //更新待移库存
                sql = "update WH_STOCK set tasknum = tasknum - " + realnum + ",num = num - " + realnum
                        + " Where warehousecode = '" + SqlText(warehouseCode) + "' and id = " + stockid;
                sqls.Add(sql);


                //生成库存变化日志
                sql = _pf.GetStockChangeSQL(-realnum, groupno, stockid, billType, "0");
                sqls.Add(sql);

              
                //更新新库位库存
                sql = " select id from WH_STOCK where warehousecode = '" + SqlText(warehouseCode)
                     + "' and invcode = '" + SqlText(invCode) + "' and storagecode = '"
                     + SqlText(nstoragecode) + "' and isnull(palletcode,'') = '" + SqlText(npalletcode)
                     + "' and isnull(producedate,'') = '" + SqlText(produceDate) + "' and  isnull(expirydate,'') = '" + SqlText(expiryDate)
                     + "' and  isnull(producenum,'') = '" + SqlText(produceNum) + "' and erp_warehouseid='" + SqlText(n_erp_warehouseid) + "'"
                     + " and isnull(producenum_in,'')='" + SqlText(producenum_in) + "' and isnull(producenum_Pro,'')='" 
                     + SqlText(producenum_Pro) +"' and isnull(producenum_supplier,'')='"+ SqlText(producenum_supplier) +"' ";

                // The target lookup and any new target row use the caller's produceDate,
                // expiryDate and batch numbers. The source row was picked without them, so the
                // target's batch data follows the arguments rather than the picked stock row.
                string[,] _s = _WMSService._QueryData(sql, DBNo);

                if (_s[0, 0] == "0")
                {
                    //更新
                    sql = "update WH_STOCK set num = isnull(num,0) + " + realnum + " Where id = " + _s[1, 0];
                    // An existing target row matching the ERP warehouse and all batch fields
                    // receives the quantity, and isnull treats a NULL num as 0.
                    sqls.Add(sql);

                    //生成库存变化日志
                    sql = _pf.GetStockChangeSQL(realnum, groupno, _s[1, 0], billType, "0");
                    sqls.Add(sql);
                }
                else if (_s[0, 0] == "1")
                {
                    // The target row copies the batch numbers and target ERP warehouse from the
                    // task row, so the task insert must precede it in the batch.
                    sql = " insert into WH_STOCK(ownercode,warehousecode,storagecode,palletcode,storagetype,"
                          +" inbatch,invcode,num,tasknum,package,qualitydaynum,producedate,"
                          +"expirydate,producenum,freezestatus,areacode,erp_warehouseid,"
                          +"producenum_in,producenum_pro,producenum_supplier) "
                          + "select ownercode,warehousecode,'" + SqlText(nstoragecode) + "','" + SqlText(npalletcode)
                          + "','" + SqlText(nstorecodeType) + "','" + SqlText(stockinbatch) + "'"
                          + ",invcode," + realnum + ",0,'" + SqlText(package) + "','" + SqlText(qualityDayNum)
                          + "',producedate,expirydate,producenum,'0',nareacode,n_erp_warehouseid,"
                          + "producenum_in,producenum_pro,producenum_supplier "
                          +" from WH_TASK_MOVEGOODS where groupno = '" + SqlText(groupno) + "'";

                    sqls.Add(sql);

                    sql = _pf.GetStockChangeSQL(realnum, groupno, "(select max(ID) from wh_stock)", billType, "1");
                    sqls.Add(sql);
                }
                else if (_s[0, 0] == "-1")
                {
                    r_Info[0] = "-1";
                    r_Info[1] = _s[0, 1];
                    return r_Info;
                }

                if (npalletcode != string.Empty)
                {
                    sql = "update bd_palletinfo set usestatus='1' where palletCode = '" + SqlText(npalletcode) + "'";
                    sqls.Add(sql);
                }
                // The final status '3' closes the task in the same batch as the stock changes.
                sql = "update wh_task_movegoods set status = '3' where groupno = '" + SqlText(groupno) + "'";
                sqls.Add(sql);

                steps = "确认";

                // This is the same batch execution as the ERP variant. An exception before this
                // point means nothing was executed, and code "-1" is returned with a fixed
                // message.
                string[] r = _WMSService.ExecSQLS(sqls.ToArray(), _WMSService.g_System);

                return r;
            }
            catch (Exception e)
            {
                r_Info[0] = "-1";
                r_Info[1] = "确认退货理货失败";

                InLog("确认退货理货失败,抛出异常", getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message, p_makercode, DBNo);
            }

            return r_Info;
        }
    }
}
