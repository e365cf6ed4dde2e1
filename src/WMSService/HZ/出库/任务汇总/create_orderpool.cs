/*
 * Turns filtered outbound sales orders for one warehouse into pick pools and sowing batches. DoHZ
 * takes a per-warehouse lock row, builds a SQL filter from its arguments, stops if a matching
 * order has a pending cancellation, fills empty platform codes, and moves the matching orders from
 * status '1' to '-'. It then groups the '-' orders by mtype and outtype. Outtype 0 and 1 write
 * so_orderpool_h/_b pools, one per order or merged according to the summary mode, while outtype 2,
 * 3 and 4 write so_orderpoolbz_h/_b batches. GetWavecode, GetOrdercode and GetOrdercode_bz issue
 * the wave and pool codes; pooled orders end at status 'H'.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Xsl;
using System.Diagnostics;
using System.Data.Odbc; 


namespace WMSService.HZ.出库.任务汇总
{
    /// <summary>
    /// Keeps per-request state in fields. DoHZ overwrites them at the start of every call, and
    /// GetOrdercode_bz reads p_warehousecode back from the field. Two overlapping calls on one
    /// instance would therefore see each other's values. The lock helpers, message lookup, logging
    /// and database access are inherited or shared members whose code is not part of this class.
    /// </summary>
    public class create_orderpool : HzTemplet
    {
        /// <summary>
        /// Passed to getErrorRowNow together with the exception stack trace in each catch block, so
        /// error log entries name this source file.
        /// </summary>
        private string FileName = "create_orderpool.cs";
        private string _sqlConditon = string.Empty;

        private string taskstatus = "P";

        /// <summary>
        /// First holds the value read for strategy 005, then is replaced by the p_hztype argument
        /// before grouping. In the outtype '1' branch it selects the grouping: "0" gives one pool
        /// per order, "1" one pool per customer combination, "3" one pool for the orders listed in
        /// p_strinfo, and "4" one pool per transport wave. Any other value writes no pool for that
        /// pair.
        /// </summary>
        private string s005 = string.Empty;

        private string s007 = string.Empty;

        private string s011 = string.Empty;

        private string s023 = string.Empty;

        private string s025 = string.Empty;

        
        /// <summary>
        /// Copies of the DoHZ arguments, overwritten on each call. Inside DoHZ the same-named
        /// parameters shadow them, so later reassignments there (p_strtype, p_rehztype) change only
        /// the parameter. GetOrdercode_bz builds its code from the field p_warehousecode here.
        /// </summary>
        private string p_warehousecode = string.Empty;
        private string p_ownercode = string.Empty;
        private string p_custcode = string.Empty;
        private string p_groupcode = string.Empty;
        private string p_ordercode = string.Empty;
        private string p_orderdate = string.Empty;
        private string p_prearrivaldate = string.Empty;
        private string p_billtype = string.Empty;
        private string p_weekday = string.Empty;
        private string p_isurgent = string.Empty;
        private string p_sqlwhere = string.Empty;
        private string p_strtype = string.Empty;
        private string p_strinfo = string.Empty;
        private string p_hztype = string.Empty;
        private string p_rehztype = string.Empty;
         

        //分配平台
        private string platcode = string.Empty;
        


        /// <summary>
        /// orderpool汇总
        /// </summary>
        /// <param name="p_warehousecode">仓库编码</param>
        /// <param name="p_ownercode">货主编码</param>
        /// <param name="p_ordercode">订单号</param>
        /// <returns></returns>
        public string[] DoHZ(string p_warehousecode, string p_ownercode, string p_custcode, string p_groupcode, string p_ordercode, string p_orderdate, string p_prearrivaldate, string p_billtype, string p_weekday, string p_isurgent, string p_sqlwhere, string p_strtype, string p_strinfo, string p_hztype, string p_rehztype, string DBNo, string Language, string userID, string Cancelhdcode)
        {
            // Returns [status, message]. "0" means the run finished or found nothing to do, "2"
            // means a summary is already marked running, "-1" is used for lock and most database
            // failures, and "1" for business rejections with a localized text. Several failures in
            // the later grouping branches also report "1". The grid queries used throughout are
            // read with row 0 as the outcome ("0" rows found, "1" none, "-1" failure with text
            // mostly in column 1) and data starting at row 1.
            string[] returnValue = new string[2];


            // Assigned before any other step so that GetOrdercode_bz, which reads
            // this.p_warehousecode instead of its own parameter, builds codes for this request's
            // warehouse.
            this.p_warehousecode = p_warehousecode;
            this.p_ownercode = p_ownercode;
            this.p_custcode = p_custcode;
            this.p_groupcode = p_groupcode;
            this.p_ordercode = p_ordercode;
            this.p_orderdate = p_orderdate;
            this.p_prearrivaldate = p_prearrivaldate;
            this.p_billtype = p_billtype;
            this.p_weekday = p_weekday;
            this.p_isurgent = p_isurgent;
            this.p_sqlwhere = p_sqlwhere;
            this.p_strtype = p_strtype;
            this.p_strinfo = p_strinfo;
            this.p_hztype = p_hztype;
            this.p_rehztype = p_rehztype;


            // The p_weekday argument carries the platform code. When it is empty, orders without a
            // platform get one from their customer's group further down. Otherwise this value is
            // written into platcode of every order moved to '-' by pre-processing, replacing what
            // those orders had.
            platcode = p_weekday;
            string sql = string.Empty;

            // Collects the ' and …' conditions built below. Every order query in the method
            // appends it after its own WHERE conditions.
            string whereClause = string.Empty;
            string c001 = string.Empty;
            // Set to the same lock code '00' that the sm_hzlock query below filters on.
            lockNum = "00";

            // OpenConnection reads _DBNo for both ODBC connections opened later: one for platform
            // assignment and one for the grouping phase.
            _DBNo = DBNo;

            //判断是否已经在汇总中
            string isrunning = "N";
            // Shared by all outtype branches. Each branch fetches a fresh wave number through
            // GetWavecode before writing its pools, so the value never carries over between
            // mtype/outtype pairs.
            string waveno = string.Empty;
            // Receives the reply of each 'insert …; select @@IDENTITY' query. Row 1, column 0
            // holds the new pool line ID when row 0 reports "0".
            string[,] return_sqlData;



            #region 获取订单订单分析的汇总状态和锁定状态
            try
            {
                //判断是否已经有客户锁定了订单分析的状态
                sql = "select status from sm_hzlock where lockcode ='00' and warehousecode ='" + p_warehousecode + "' ";
                // Reads the lock row for code '00' in this warehouse. No row ("1") stops the run
                // with the Sys_OrderAnalysis_NoLock text, and a failure ("-1") returns the driver
                // message. Both exits happen before the lock is taken, so they do not call
                // SetLock.
                string[,] lockinfo = _WMSService._QueryData(sql, DBNo);
                if (lockinfo[0, 0] == "1")
                {
                    returnValue[0] = "1";
                    returnValue[1] = GetPointInfo("Sys_OrderAnalysis_NoLock", Language, DBNo);
                    return returnValue;
                }
                else
                {
                    if (lockinfo[0, 0] == "-1")
                    {
                        returnValue[0] = "-1";
                        returnValue[1] = "查询订单分析的汇总控制状态出错,原因:" + lockinfo[0, 1];
                        return returnValue;
                    }
                }
                // With a row found, row 1 column 0 holds the running flag. "Y" means another run
                // holds this warehouse, so the call returns "2" without touching the lock. Only
                // after this check does SetLock mark the warehouse as running. From then on, the
                // exit paths and the outer catch release it with SetLock(..., false).
                isrunning = lockinfo[1, 0];
                if (isrunning == "Y")
                {
                    returnValue[0] = "2";
                    returnValue[1] = GetPointInfo("Sys_IsRunning", Language, DBNo);
                    return returnValue;
                }
                // A reply other than "0" means the lock was not taken. Returning here, before any
                // order is touched, leaves nothing to undo and nothing to release.
                string[] lock_Check = SetLock(p_warehousecode, true, DBNo);
                if (lock_Check[0] != "0")
                {
                    returnValue[0] = "-1";
                    returnValue[1] = "锁定订单分析状态失败:" + lock_Check[1];
                    return returnValue;
                }


                #endregion

                #region 开始汇总-前提校验 并取得相关策略值

                // The empty-warehouse check runs only after the lock call, so this exit must
                // release the lock it just set. In practice the lock query above already ran with
                // the same empty code.
                if (p_warehousecode == string.Empty)
                {
                    SetLock(p_warehousecode, false, DBNo);
                    returnValue[0] = "1";
                    returnValue[1] = GetPointInfo("Public_WarehouseCodeNotEmpty", Language, DBNo);
                    return returnValue;
                }
                //读取订单导入策略
                string[] strategy_is0005 = GetSm_StrategyInfoNew_Only(p_warehousecode, "005", DBNo, Language);
                // Strategy 005 must be readable for the warehouse. "-1" is logged and reported as
                // a generic failure, and "1" (not configured) returns the Public_clNotFound text
                // with 005 filled in. Its value is stored in s005 but replaced by p_hztype further
                // down, so this lookup acts as a precondition of the run.
                if (strategy_is0005[0] == "-1")
                {
                    SetLock(p_warehousecode, false, DBNo);
                    returnValue[0] = "-1";
                    returnValue[1] = "汇总失败";
                    InLog("获取策略005失败", "错误信息:" + strategy_is0005[1], userID, DBNo);
                    return returnValue;
                }
                if (strategy_is0005[0] == "1")
                {
                    SetLock(p_warehousecode, false, DBNo);
                    returnValue[0] = "1";
                    returnValue[1] = string.Format(GetPointInfo("Public_clNotFound", Language, DBNo), "005");
                    return returnValue;
                }
                s005 = strategy_is0005[1];
                #endregion

                #region 订单查询条件

                // Each condition starts with ' and ' so the clause can follow any WHERE. Single
                // quotes in caller values are doubled before they are placed inside SQL quotes.
                // Example: owner O'B becomes 'O''B'. An argument that is blank after Trim adds no
                // condition.
                whereClause = " and so_order_h.warehouseCode ='" + p_warehousecode.Replace("'", "''") + "' ";
                //非必填  仓库 货主 客户 客户组 订单号 日期 预计到货日期 订单类型  是否加急
                if (p_ownercode.Trim().Length > 0)
                {
                    // This filter names a so_order_b column. It only resolves where the query that
                    // appends whereClause has so_order_b in its FROM list, as the pre-processing
                    // update and the pair query do through their tables.
                    whereClause += " and so_order_b.erp_corp ='" + p_ownercode.Replace("'", "''") + "' ";
                }
                if (p_custcode.Trim().Length > 0)
                {
                    whereClause += " and so_order_h.custCode = '" + p_custcode.Replace("'", "''") + "' ";
                }
                if (p_groupcode.Trim().Length > 0)
                {
                    // The group filter keeps orders whose customer is mapped to p_groupcode in
                    // bd_grouptocust. Unlike the p_strtype "3" filter below, it does not limit the
                    // mapping to this warehouse.
                    whereClause += " and so_order_h.custCode in(select custCode from bd_grouptocust where groupcode ='" + p_groupcode.Replace("'", "''") + "') ";
                }
                if (p_ordercode.Trim().Length > 0)
                {
                    whereClause += " and so_order_h.ordercode = '" + p_ordercode.Replace("'", "''") + "' ";
                }
                // Dates are compared as text, so the caller must pass them in the same format as
                // stored in orderdate and prearrivaldate.
                if (p_orderdate.Trim().Length > 0)
                {
                    whereClause += " and so_order_h.orderdate = '" + p_orderdate.Replace("'", "''") + "' ";
                }
                if (p_prearrivaldate.Trim().Length > 0)
                {
                    whereClause += " and so_order_h.prearrivaldate = '" + p_prearrivaldate.Replace("'", "''") + "' ";
                }
                if (p_billtype.Trim().Length > 0)
                {
                    whereClause += " and so_order_h.billtype = '" + p_billtype.Replace("'", "''") + "' ";
                }
                if (p_isurgent.Trim().Length > 0)
                {
                    whereClause += " and so_order_h.isurgent = '" + p_isurgent.Replace("'", "''") + "' ";
                }
                #endregion

                #region 数据筛选
                // The SqlList result is placed between the quotes of IN ('…'). For several values
                // it must therefore read like a','b to form a valid list. The raw p_strinfo is
                // used again later, for selected merging and for releasing orders from an old
                // pool.
                string strinfo = SqlList(p_strinfo);

                // A blank selection type becomes "0". That value matches none of the branches
                // below, so no selection filter is added.
                if (p_strtype.Trim().Length == 0)
                {
                    p_strtype = "0";
                }

                // p_strtype decides what strinfo lists. "1" means customer codes, "2" order codes
                // (only when p_strinfo is non-empty), "3" customer groups mapped in this
                // warehouse, "4" shop ids, and "5" transport wave numbers. The branches are
                // independent ifs, but a single value matches only one of them.
                if (p_strtype.Trim() == "1")
                {
                    whereClause += " and so_order_h.custCode in ('" + strinfo + "')";
                }
                if (p_strtype.Trim() == "2" && p_strinfo != string.Empty)
                {
                    whereClause += " and so_order_h.ordercode in ('" + strinfo + "')";

                }
                if (p_strtype.Trim() == "3")
                {
                    whereClause += " and so_order_h.custCode in ( select custCode from bd_grouptocust where warehouseCode = '" + p_warehousecode.Replace("'", "''") + "' and  groupcode in('" + strinfo + "'))";
                }
                if (p_strtype.Trim() == "4")
                {
                    whereClause += " and so_order_h.shopid in ('" + strinfo + "')";
                }

                // Transport-wave selection also requires deliverycode '00'. Further down it
                // narrows mtype to '1'.
                if (p_strtype.Trim() == "5")
                {
                    whereClause += " and so_order_h.tmswaveno in ('" + strinfo + "')";
                    whereClause += " and so_order_h.deliverycode ='00'";
                }
                // p_sqlwhere is appended as given after Trim. A non-blank value must itself be a
                // fragment that continues the AND chain, such as "and …". It is also reused
                // unchanged when a rebuilt pool is released by transport wave.
                whereClause += p_sqlwhere.Trim();


                // Selection type "5" limits the run to mtype '1'. Any other type accepts mtype
                // '0', '1' or '2'. Orders with other mtype values are left out of this run's
                // pre-processing.
                if (p_strtype.Trim() == "5")
                {
                    whereClause += " and mtype ='1'";
                }
                else
                {
                    whereClause += " and mtype in('0','1','2')";
                }
                #endregion

                #region 

                if (p_rehztype.Trim().Length == 0)
                {
                    p_rehztype = "N";
                }
                #endregion

                #region 汇总方式

                // From here on s005 follows the caller's p_hztype, not the strategy value read
                // above. The outtype '1' branch switches on it.
                s005 = p_hztype;
                #endregion

                #region 判断是否存在废弃订单

                // Looks for pending cancellation requests (flag null or 'N') whose order code
                // matches an order passing the current filter. If any exist, the run stops with
                // status "1". At that point only the lock has changed, and it is released.
                sql = "select id,ordercode ,erp_corp from impl_so_order_cancle where isnull(flag,'N') ='N' and exists(select  ordercode from so_order_h where impl_so_order_cancle.ordercode=ordercode " + whereClause + ")";
                string[,] cancleordercoce = _WMSService._QueryData(sql, DBNo);
                if (cancleordercoce[0, 0] == "0")
                {
                    SetLock(p_warehousecode, false, DBNo);
                    returnValue[0] = "1";
                    string CancleOrder = string.Empty;
                    // Starts at row 1 because row 0 holds the query outcome. Column 1 is
                    // ordercode. Example: two pending requests for orders A and B produce a
                    // message listing A and B on separate lines.
                    for (int i = 1; i < cancleordercoce.GetLongLength(0); i++)
                    {
                        CancleOrder += cancleordercoce[i, 1] + "\r\n";
                    }
                    returnValue[1] = "下列订单已申请废弃\r\n" + CancleOrder + "请选择其他订单";
                    return returnValue;
                }
                else if (cancleordercoce[0, 0] == "-1")
                {
                    SetLock(p_warehousecode, false, DBNo);
                    returnValue[0] = "-1";
                    returnValue[1] = "汇总失败";
                    InLog("订单分析，查询废弃订单列表失败", "错误信息:" + cancleordercoce[0, 1], userID, DBNo);
                    return returnValue;
                }
                #endregion

                #region 平台处理

                // Only when no platform code was passed: orders in this warehouse with an empty
                // platcode and status '1' that match the filter receive a platform code from their
                // customer's group. This runs before pre-processing, which selects on status '1'
                // as well.
                if (platcode.Equals(""))
                {
                    sql = "select distinct so_order_h.ordercode,so_order_h.custcode,so_order_h.mtype from so_order_h ,so_order_b where warehousecode ='" + p_warehousecode + "' and  platcode ='' and ustatus ='1' " + whereClause;

                    // When OpenConnection returns null, the platform step is skipped and the run
                    // continues with pre-processing.
                    using (OdbcConnection conn = _WMSService.OpenConnection(_DBNo))
                    {
                        if (conn != null)
                        {
                            conn.Open();
                            using (OdbcConnEx connEx = new OdbcConnEx(conn))
                            {
                                try
                                {
                                    // QueryData returns null on failure, which aborts with the
                                    // query text in the message. An empty list means every
                                    // matching order already has a platform and falls through.
                                    List<Hashtable> ht = connEx.QueryData(sql);
                                    if (ht == null)
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        conn.Close();
                                        returnValue[0] = "-1";
                                        returnValue[1] = "分配发货口，汇总出错,查询未分配发货口订单失败" + sql;
                                        return returnValue;
                                    }
                                    if (ht.Count == 0)
                                    {
                                    }
                                    else
                                    {
                                        foreach (Hashtable hashTable in ht)
                                        {
                                            Hashtable tempHashtable = hashTable;
                                            string ordercode = _pf.IfNull(tempHashtable["ordercode"]);
                                            string custcode = _pf.IfNull(tempHashtable["custcode"]);
                                            string mtype = _pf.IfNull(tempHashtable["mtype"]);
                                            // Takes the platcode of the first bd_group row linked
                                            // to the customer in this warehouse. The result lands
                                            // in a variable named groupcode but holds a platform
                                            // code.
                                            string sql0005 = "select top 1 platcode  from bd_grouptocust a,bd_group b where a.warehousecode = '" + p_warehousecode + "' and a.groupcode = b.groupcode and custcode = '" + custcode + "' ";
                                            string[,] groupcode = _WMSService._QueryData(sql0005, connEx);

                                            // "0" writes the platform to the order. "1" means the
                                            // customer has no group with a platform and stops with
                                            // the Public_CustFHKNotexist text. Any other outcome
                                            // is a query failure, whose text this branch reads
                                            // from row 1.
                                            if (groupcode[0, 0] == "0")
                                            {
                                                string[] sqls1 = new string[1];
                                                sqls1[0] = "update so_order_h set platcode ='" + groupcode[1, 0] + "' where ordercode ='" + ordercode + "'";
                                                // ExecSQLS runs the one-statement batch and returns
                                                // a status pair. "-1" aborts, quoting the statement
                                                // and the error text. Orders updated in earlier
                                                // iterations keep their new platcode.
                                                string[] sqls = connEx.ExecSQLS(sqls1);
                                                if (sqls[0].Equals("-1"))
                                                {
                                                    SetLock(p_warehousecode, false, DBNo);
                                                    conn.Close();
                                                    returnValue[0] = "-1";
                                                    returnValue[1] = "分配客户" + custcode + "对应的非B2B发货口失败：Sql语句：" + sqls1[0] + "错误信息：" + sqls[1];
                                                    return returnValue;
                                                }
                                            }
                                            else if (groupcode[0, 0] == "1")
                                            {
                                                SetLock(p_warehousecode, false, DBNo);
                                                returnValue[0] = "1";
                                                returnValue[1] = string.Format(GetPointInfo("Public_CustFHKNotexist", Language, DBNo), custcode);
                                                return returnValue;
                                            }
                                            else
                                            {
                                                SetLock(p_warehousecode, false, DBNo);
                                                conn.Close();
                                                returnValue[0] = "-1";
                                                returnValue[1] = "查询客户" + custcode + "对应的客户组失败" + groupcode[1, 0];
                                                return returnValue;
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // An exception in this block calls Rollback on the connection,
                                    // releases the lock and logs the throwing line through
                                    // getErrorRowNow. The caller receives only the generic failure
                                    // text.
                                    connEx.Rollback();
                                    SetLock(p_warehousecode, false, DBNo);
                                    returnValue[0] = "-1";
                                    returnValue[1] = "汇总失败";
                                    InLog("汇总失败", getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, "", DBNo);
                                    return returnValue;
                                }
                            }
                        }
                    }
                }


                #endregion

                #region 预处理订单
                //重新预处理
                sql = " update so_order_h set ustatus ='1' where warehousecode = '" + p_warehousecode + "' and ustatus ='-'";
                // Puts every order of this warehouse still at status '-' back to '1', regardless
                // of the filter. After the next update, '-' then marks just the orders chosen for
                // this run, plus any released from an old pool below. Example: an interrupted run
                // left A and B at '-'. They return to '1' and are re-chosen only if they match
                // this filter.
                string[] sqlredous = _WMSService.ExecSQL(sql, DBNo);
                if (sqlredous[0].Equals("-1"))
                {
                    SetLock(p_warehousecode, false, DBNo);
                    returnValue[0] = "-1";
                    returnValue[1] = "订单预处理失败：" + sqlredous[1];
                    return returnValue;
                }


                // Moves matching status '1' orders to '-' and stamps hz_date and hz_time. Style
                // 121 cut to 10 characters gives yyyy-mm-dd, and style 8 gives hh:mm:ss. The inner
                // select joins so_order_b so filters on its columns resolve, and DISTINCT
                // collapses an order code repeated once per line.
                if (platcode.Equals(""))
                {
                    sql = " update so_order_h set  ustatus ='-',hz_date = convert(varchar(10),getdate(),121), hz_time = convert(varchar(10),getdate(),8) where ordercode in( select distinct so_order_h.ordercode from so_order_h,so_order_b  where so_order_h.ordercode = so_order_b.ordercode" +
                             "  and so_order_h.warehousecode = '" + p_warehousecode + "' and so_order_h.ustatus ='1' " + whereClause + " ) ";
                }
                else
                {
                    // Same selection as the other branch, but the given platform code is written
                    // into platcode in the same statement. Every order of this run then shares one
                    // platform.
                    sql = " update so_order_h set platcode ='" + platcode + "', ustatus ='-',hz_date = convert(varchar(10),getdate(),121), hz_time = convert(varchar(10),getdate(),8) where ordercode in( select distinct so_order_h.ordercode from so_order_h,so_order_b  where so_order_h.ordercode = so_order_b.ordercode" +
                                 "  and so_order_h.warehousecode = '" + p_warehousecode + "' and so_order_h.ustatus ='1' " + whereClause + " ) ";
                }


                // A failure here is only reported. The warehouse-wide reset to '1' above has
                // already been applied.
                string[] sqldous = _WMSService.ExecSQL(sql, DBNo);
                if (sqldous[0].Equals("-1"))
                {
                    SetLock(p_warehousecode, false, DBNo);
                    returnValue[0] = "-1";
                    returnValue[1] = "订单预处理失败：" + sqldous[1];
                    return returnValue;
                }
                #endregion

                #region 汇总开始-int method

                // Connection for the grouping phase. Each pool is written between its own
                // BeginTraction and Commit on connEx, so pools committed before a later failure
                // remain in place. A null connection skips grouping, and the run ends with the
                // normal "0" reply.
                using (OdbcConnection conn = _WMSService.OpenConnection(_DBNo))
                {
                    if (conn != null)
                    {
                        conn.Open();
                        using (OdbcConnEx connEx = new OdbcConnEx(conn))
                        {
                            List<Hashtable> ht;
                            // Rebuilding an existing pool, identified by Cancelhdcode. The pool is
                            // dissolved first so that its orders can be regrouped with the newly
                            // selected ones. In merge modes "1", "3" and "4", the new header then
                            // reuses the same code instead of drawing one from GetOrdercode.
                            if (Cancelhdcode != string.Empty)
                            {
                                // Sums picknum over the pool's lines into one value. A total above
                                // zero blocks the change with status "-1" and the pool stays as it
                                // is.
                                sql = "select cast(sum(isnull(picknum,0)) as float) picknum from so_orderpool_b where hdcode ='" + Cancelhdcode + "'";
                                ht = connEx.QueryData(sql);
                                if (ht == null)
                                {
                                    SetLock(p_warehousecode, false, DBNo);
                                    conn.Close();
                                    returnValue[0] = "-1";
                                    returnValue[1] = "汇总出错,合单加减单失败";
                                    InLog("任务汇总，合单加减单失败", "sql语句:" + sql, userID, DBNo);
                                    return returnValue;
                                }
                                else
                                {
                                    if (ht.Count == 0)
                                    {
                                        // A reply without rows stops the rebuild with status "-1".
                                        // At this point nothing of the pool has been changed.
                                        SetLock(p_warehousecode, false, DBNo);
                                        conn.Close();
                                        returnValue[0] = "-1";
                                        returnValue[1] = "合单【" + Cancelhdcode + "】没有明细信息，请重试";
                                        return returnValue;
                                    }
                                    foreach (Hashtable hashTable in ht)
                                    {
                                        // The total is compared with zero only when it passes the
                                        // IsNumber check. Otherwise the loop ends without
                                        // releasing or deleting anything, and the run continues
                                        // with the old pool intact.
                                        string picknum = _pf.IfNull(hashTable["picknum"].ToString());
                                        if (_pf.IsNumber(picknum))
                                        {
                                            if (decimal.Parse(picknum) > 0)
                                            {
                                                SetLock(p_warehousecode, false, DBNo);
                                                conn.Close();
                                                returnValue[0] = "-1";
                                                returnValue[1] = "合单【" + Cancelhdcode + "】有已汇总的明细，无法加减单";
                                                return returnValue;
                                            }
                                            else
                                            {
                                                // For order-code selection, the pool's orders that
                                                // are not in p_strinfo go back to status '1' and
                                                // lose the pool code, so they drop out of this run.
                                                // Example: the pool holds A, B and C and p_strinfo
                                                // is A','B, so C returns to '1'. p_strinfo is used
                                                // raw, so several codes must already be joined as
                                                // a','b.
                                                if (p_strtype == "2")
                                                {
                                                    sql = "update SO_ORDER_H set ustatus ='1',hdcode=null where hdcode = '" + Cancelhdcode + "' and ordercode not in ('" + p_strinfo + "') ";
                                                    connEx.commandText = sql;
                                                    connEx.ExecuteScalar();

                                                }
                                                else if (p_strtype == "5")
                                                {
                                                    // For transport-wave selection, the pool's orders on
                                                    // that wave that do not match p_sqlwhere are
                                                    // released the same way. p_strinfo is compared to
                                                    // tmswaveno with '=', so it must hold a single wave
                                                    // number here.
                                                    sql = "update SO_ORDER_H set ustatus ='1',hdcode=null where hdcode = '" + Cancelhdcode + "' and tmswaveno='" + p_strinfo + "' and  ordercode not in (select ordercode from so_order_h where 1=1 " + p_sqlwhere + " )";
                                                    connEx.commandText = sql;
                                                    connEx.ExecuteScalar();
                                                }

                                                //将合单的状态置为"-"
                                                sql = "update SO_ORDER_H set ustatus ='-',hdcode=null where hdcode = '" + Cancelhdcode + "' ";

                                                // Whatever orders still carry the pool code become
                                                // '-' without a pool code. The grouping queries
                                                // below select on status '-', so these orders are
                                                // regrouped with the newly filtered ones even if
                                                // they did not match the filter.
                                                connEx.commandText = sql;
                                                connEx.ExecuteScalar();

                                                //删除合单的副表
                                                sql = "delete from so_orderpool_b where hdcode = '" + Cancelhdcode + "' ";
                                                // Deletes the pool's lines and then its header. Both
                                                // must be gone before a merge mode writes a new
                                                // header under the same Cancelhdcode, so that only
                                                // one header holds that code.
                                                connEx.commandText = sql;
                                                connEx.ExecuteScalar();

                                                //删除合单的主表
                                                sql = "delete from so_orderpool_h where hdcode = '" + Cancelhdcode + "' ";
                                                connEx.commandText = sql;
                                                connEx.ExecuteScalar();
                                            }
                                        }
                                    }
                                }
                            }
                            // Lists each distinct mtype/outtype pair among the '-' orders that
                            // match the filter. READPAST skips rows locked by other transactions
                            // instead of waiting for them. Ordering by mtype processes all
                            // outtypes of one mtype together.
                            sql = "select distinct mtype,outtype from so_order_h with (READPAST) where so_order_h.warehousecode = '" + p_warehousecode + "' and so_order_h.ustatus in('-') " + whereClause + " order by mtype";
                            ht = connEx.QueryData(sql);
                            if (ht == null)
                            {
                                SetLock(p_warehousecode, false, DBNo);
                                conn.Close();
                                returnValue[0] = "-1";
                                returnValue[1] = "汇总出错,查询预处理订单" + sql;
                                return returnValue;
                            }

                            // No pair means nothing is waiting. The run releases the lock and
                            // reports success.
                            if (ht.Count == 0)
                            {
                                SetLock(p_warehousecode, false, DBNo);
                                conn.Close();
                                returnValue[0] = "0";
                                returnValue[1] = "汇总成功";
                                return returnValue;
                            }
                            // Each pair is handled by the outtype blocks below. They are
                            // independent ifs, and a pair matches at most one of them. Outtype
                            // values other than '0' to '4' are passed over. Reassigning ht inside
                            // the loop does not disturb this foreach, which keeps enumerating the
                            // list it started with.
                            foreach (Hashtable hashTable in ht)
                            {
                                string outtype = string.Empty;
                                string mtype = _pf.IfNull(hashTable["mtype"]);
                                outtype = _pf.IfNull(hashTable["outtype"]);

                                // Outtype '0': each '-' order of this pair becomes its own pool,
                                // and all of them share one wave number taken for the pair. The
                                // order query below does not reapply whereClause. It relies on
                                // pre-processing having left only the chosen orders at '-'.
                                if (outtype.Equals("0"))
                                {
                                    // GetWavecode reserves a new code by inserting it, so every
                                    // handled pair consumes one wave code, even one that later
                                    // writes no pool.
                                    string[] so_waveno = GetWavecode(p_warehousecode, DBNo);
                                    if (so_waveno[0] == "0")
                                    {
                                        waveno = so_waveno[1];
                                    }
                                    else
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        conn.Close();
                                        returnValue[0] = "-1";
                                        returnValue[1] = "获取最大波次号失败" + so_waveno[1];
                                        return returnValue;
                                    }

                                    #region 摘果处理
                                    string platform = string.Empty;

                                    sql =
                                    " select  ordercode,custCode,billtype,isnull(shopid,'') as shopid,isurgent,platcode,deliverycode,E_PalletForm from so_order_h with (READPAST)  where warehouseCode='" + p_warehousecode + "' and ustatus='-' and mtype ='" + mtype + "' and outtype ='" + outtype + "' order by ordercode";
                                    // Selects every '-' order of this mtype and outtype in the
                                    // warehouse, ordered by code, with the header fields each pool
                                    // copies. isnull makes a null shop id ''.
                                    ht = connEx.QueryData(sql);
                                    if (ht == null)
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        conn.Close();
                                        returnValue[0] = "-1";
                                        returnValue[1] = "汇总出错,查询预处理订单" + sql;
                                        return returnValue;
                                    }
                                    // No rows, for example because READPAST skipped locked orders,
                                    // moves on to the next mtype/outtype pair.
                                    if (ht.Count == 0)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        foreach (Hashtable hashTable1 in ht)
                                        {
                                            Hashtable tempHashtable = hashTable1;
                                            string ordercode = _pf.IfNull(tempHashtable["ordercode"]);
                                            string custcode = _pf.IfNull(tempHashtable["custCode"]);
                                            string billtype = _pf.IfNull(tempHashtable["billtype"]);
                                            string shopid = _pf.IfNull(tempHashtable["shopid"]);
                                            string isurgent = _pf.IfNull(tempHashtable["isurgent"]);
                                            platform = _pf.IfNull(tempHashtable["platcode"]);
                                            string deliverycode = _pf.IfNull(tempHashtable["deliverycode"]);
                                            string E_PalletForm = _pf.IfNull(tempHashtable["E_PalletForm"]);

                                            string hdcode = string.Empty;
                                            string groupcode = string.Empty;
                                            #region 客户分组处理

                                            // The customer must map to a group in this warehouse.
                                            // With several mappings, the first returned row wins.
                                            // No mapping stops the run with the
                                            // Public_CustPSLXNotexist text. Pools already
                                            // committed for earlier orders of this pair stay
                                            // written.
                                            sql = "select groupcode from bd_grouptocust where warehousecode = '" + p_warehousecode + "' and custcode = '" + custcode + "' ";
                                            string[,] cusocode = _WMSService._QueryData(sql, connEx);
                                            if (cusocode[0, 0] == "0")
                                            {
                                                groupcode = cusocode[1, 0];
                                            }
                                            else if (cusocode[0, 0] == "1")
                                            {
                                                SetLock(p_warehousecode, false, DBNo);
                                                conn.Close();
                                                returnValue[0] = "1";
                                                returnValue[1] = string.Format(GetPointInfo("Public_CustPSLXNotexist", Language, DBNo), custcode);
                                                return returnValue;
                                            }
                                            else
                                            {
                                                SetLock(p_warehousecode, false, DBNo);
                                                conn.Close();
                                                returnValue[0] = "-1";
                                                returnValue[1] = "查询客户" + custcode + "对应的客户组失败" + cusocode[1, 0];
                                                return returnValue;
                                            }
                                            #endregion

                                            // The pool code is the order code itself, so a
                                            // one-order pool is linked to its order without
                                            // calling GetOrdercode.
                                            hdcode = ordercode;
                                            #region 开始处理

                                            try
                                            {
                                                // One transaction per order covers the header, the
                                                // status change, the finish record, the operation
                                                // log and the line copy. An exception rolls back
                                                // only this order's statements and ends the run.
                                                connEx.BeginTraction();
                                                // Header columns: cdate (style 120 cut to
                                                // yyyy-mm-dd), ctime (hh:mm:ss), ustatus '0', and
                                                // analyseflag '0' for a one-order pool. platcode
                                                // comes from the order row, so it reflects the
                                                // platform assignment and pre-processing done above.
                                                connEx.commandText = "insert into so_orderpool_h (warehousecode,hdcode,custcode,billtype,cdate,ctime,isurgent,ustatus,shopid,outtype,groupcode,platcode,mtype,gather_waveno,deliverycode,analyseflag,E_PalletForm) " +
                                                                     "values('" + p_warehousecode + "','" + hdcode + "','" + custcode + "','" + billtype + "',convert(varchar(10),getdate(),120),convert(varchar(10),getdate(),8),'" + isurgent + "','0','" + shopid + "','" + outtype + "','" + groupcode + "','" + platform + "','" + mtype + "','" + waveno + "','" + deliverycode + "','0','" + E_PalletForm + "')";
                                                connEx.ExecuteScalar();
                                                // Status 'H' together with hdcode and gather_waveno
                                                // marks the order as pooled. Later runs select only
                                                // '1' and '-' orders and reset only '-', so they no
                                                // longer touch it.
                                                connEx.commandText = "update so_order_h set hdcode = '" + hdcode + "',gather_waveno ='" + waveno + "' ,ustatus ='H' where warehousecode = '" + p_warehousecode + "' and ordercode ='" + ordercode + "'";
                                                connEx.ExecuteScalar();
                                                // Adds one so_order_finish row with status '2' and a
                                                // fixed remark for the order just pooled. The row is
                                                // selected from so_order_h, so an order not found in
                                                // this warehouse adds nothing.
                                                connEx.commandText = "insert into so_order_finish(warehousecode,ordercode,status,remark,deliveryCode,deliveryName,AddDate) select warehousecode,ordercode,'2','您的订单已准备出库','','',getdate() from so_order_h where ordercode ='" + ordercode + "' and  warehousecode = '" + p_warehousecode + "'";
                                                connEx.ExecuteScalar();
                                                // GetOrderOpationSQL returns the SQL of an operation
                                                // log entry for this order. It runs on connEx inside
                                                // the same transaction, so a rollback drops it too.
                                                connEx.commandText = GetOrderOpationSQL(ordercode, "出库订单", "订单分析,摘果拣选", userID, p_warehousecode);
                                                connEx.ExecuteScalar();

                                                #region 复制订单明显至拣货明显
                                                // Copies each so_order_b line of the order one to
                                                // one into so_orderpool_b. orderbid keeps the source
                                                // line ID. In turn, the new pool line ID is written
                                                // back to so_order_b.hdcodeb_ID, linking the two
                                                // rows in both directions.
                                                sql = "select b.ID,a.ordercode, b.invCode,b.invname, b.ordernum,  b.storagecode, b.producenum,b.erp_corp,b.erp_warehouseid,bproducedate,eproducedate,clflag,producedate,expirydate,producenum_pre,isnull(b.producenum_in,'') producenum_in,isnull(b.producenum_Pro,'') producenum_Pro,isnull(b.producenum_supplier,'') as producenum_supplier from so_order_h a with (READPAST),so_order_b b with (READPAST) where a.ordercode = b.ordercode "
                                                        + " and a.ordercode = '" + ordercode + "' and  a.warehousecode ='" + p_warehousecode + "' ";
                                                List<Hashtable> htNew = connEx.QueryData(sql);
                                                if (htNew == null)
                                                {
                                                    SetLock(p_warehousecode, false, DBNo);
                                                    conn.Close();
                                                    returnValue[0] = "-1";
                                                    returnValue[1] = "汇总出错,查询预处理订单" + sql;
                                                    return returnValue;
                                                }
                                                // An order with no lines skips the copy and moves on
                                                // to the next order.
                                                if (htNew.Count == 0)
                                                {
                                                    continue;
                                                }
                                                else
                                                {
                                                    foreach (Hashtable item in htNew)
                                                    {
                                                        Hashtable tempHashtableNew = item;
                                                        string id = _pf.IfNull(tempHashtableNew["ID"]);
                                                        string invcode = _pf.IfNull(tempHashtableNew["invCode"]);
                                                        string invname = _pf.IfNull(tempHashtableNew["invname"]);
                                                        string ordernum = _pf.IfNull(tempHashtableNew["ordernum"]);
                                                        string storagecode = _pf.IfNull(tempHashtableNew["storagecode"]);
                                                        string producenum = _pf.IfNull(tempHashtableNew["producenum"]);
                                                        string erp_corp = _pf.IfNull(tempHashtableNew["erp_corp"]);
                                                        string erp_warehouseid = _pf.IfNull(tempHashtableNew["erp_warehouseid"]);
                                                        string bproducedate = _pf.IfNull(tempHashtableNew["bproducedate"]);
                                                        string eproducedate = _pf.IfNull(tempHashtableNew["eproducedate"]);
                                                        string clflag = _pf.IfNull(tempHashtableNew["clflag"]);
                                                        string producedate = _pf.IfNull(tempHashtableNew["producedate"]);
                                                        string expirydate = _pf.IfNull(tempHashtableNew["expirydate"]);
                                                        string producenum_pre = _pf.IfNull(tempHashtableNew["producenum_pre"]);
                                                        string producenum_in = _pf.IfNull(tempHashtableNew["producenum_in"]);
                                                        string producenum_Pro = _pf.IfNull(tempHashtableNew["producenum_Pro"]);
                                                        string producenum_supplier = _pf.IfNull(tempHashtableNew["producenum_supplier"]);
                                                        string so_orderpool_b_ID = string.Empty;

                                                        // set nocount on stops the insert's row count from
                                                        // coming back ahead of the SELECT, so the query
                                                        // returns the @@IDENTITY row as its result. ordernum
                                                        // and id are inserted without quotes, so they must
                                                        // be numeric text.
                                                        connEx.commandText = "set nocount on;insert into so_orderpool_b(hdcode,invcode,invname,ordernum,producenum,storagecode,erp_corp,erp_warehouseid,bproducedate,eproducedate,clflag,producedate,expirydate,producenum_pre,orderbid,producenum_in,producenum_Pro,producenum_supplier)"
                                                                             + "values('" + hdcode + "','" + invcode + "','" + invname + "'," + ordernum + ",'" + producenum + "','" + storagecode + "','" + erp_corp + "','" + erp_warehouseid + "','" + bproducedate + "','" + eproducedate + "','" + clflag + "','" + producedate + "','" + expirydate + "','" + producenum_pre + "'," + id + ",'" + producenum_in + "','" + producenum_Pro + "','" + producenum_supplier + "') ;select @@IDENTITY as ID ";

                                                        return_sqlData = _WMSService._QueryData(connEx.commandText, connEx);
                                                        if (return_sqlData[0, 0] == "0")
                                                        {
                                                            so_orderpool_b_ID = return_sqlData[1, 0];
                                                        }
                                                        // Links the source line to the pool line just
                                                        // created, using the identity read back above.
                                                        connEx.commandText = "update so_order_b set hdcodeb_ID =" + so_orderpool_b_ID + " where id =" + id;
                                                        connEx.ExecuteScalar();

                                                    }
                                                }
                                                // Commit makes this order's pool permanent before
                                                // the next order begins a new transaction.
                                                connEx.Commit();
                                                #endregion
                                            }
                                            catch (Exception ex)
                                            {
                                                // Rollback discards only the current order's
                                                // statements. Pools from earlier orders of this pair
                                                // were already committed and remain.
                                                connEx.Rollback();
                                                SetLock(p_warehousecode, false, DBNo);
                                                returnValue[0] = "-1";
                                                returnValue[1] = "汇总失败";
                                                InLog("汇总失败", getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, "", DBNo);
                                                return returnValue;
                                            }
                                            #endregion
                                        }
                                    }
                                    #endregion
                                }
                                // Outtype '1' takes one wave number for the pair and then groups
                                // according to s005. The wave code is reserved even when the mode
                                // writes nothing.
                                if (outtype.Equals("1"))
                                {
                                    string[] so_waveno = GetWavecode(p_warehousecode, DBNo);
                                    if (so_waveno[0] == "0")
                                    {
                                        waveno = so_waveno[1];
                                    }
                                    else
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        conn.Close();
                                        returnValue[0] = "-1";
                                        returnValue[1] = "获取最大波次号失败" + so_waveno[1];
                                        return returnValue;
                                    }
                                    // Mode "0" repeats the one-order-per-pool flow of outtype '0'
                                    // with two differences. A customer without a group mapping is
                                    // allowed and leaves groupcode empty. Failures report status
                                    // "1" instead of "-1".
                                    if (s005 == "0")
                                    {
                                        #region 完全拆单

                                        sql =
                                            " select  ordercode,custCode,billtype,isnull(shopid,'') as shopid,isurgent,platcode,deliverycode,E_PalletForm from so_order_h with (READPAST)  where warehouseCode='" + p_warehousecode + "' and ustatus='-' and mtype ='" + mtype + "' and outtype ='" + outtype + "' order by ordercode";
                                        ht = connEx.QueryData(sql);
                                        if (ht == null)
                                        {
                                            SetLock(p_warehousecode, false, DBNo);
                                            conn.Close();
                                            returnValue[0] = "-1";
                                            returnValue[1] = "汇总出错,查询预处理订单失败,Sql语句:" + sql;
                                            return returnValue;
                                        }
                                        if (ht.Count == 0)
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            foreach (Hashtable hashTable1 in ht)
                                            {
                                                Hashtable tempHashtable = hashTable1;
                                                string ordercode = _pf.IfNull(tempHashtable["ordercode"]);
                                                string custcode = _pf.IfNull(tempHashtable["custCode"]);
                                                string billtype = _pf.IfNull(tempHashtable["billtype"]);
                                                string shopid = _pf.IfNull(tempHashtable["shopid"]);
                                                string isurgent = _pf.IfNull(tempHashtable["isurgent"]);
                                                string platform = _pf.IfNull(tempHashtable["platcode"]);
                                                string deliverycode = _pf.IfNull(tempHashtable["deliverycode"]);
                                                string E_PalletForm = _pf.IfNull(tempHashtable["E_PalletForm"]);

                                                string hdcode = string.Empty;
                                                #region 客户分组处理

                                                sql = "select groupcode from bd_grouptocust where warehousecode = '" + p_warehousecode + "' and custcode = '" + custcode + "' ";
                                                string[,] cusocode = _WMSService._QueryData(sql, connEx);
                                                string groupcode = string.Empty;
                                                // Only a failed query stops the run here. Outcome
                                                // "1" (no mapping) falls through with an empty
                                                // groupcode, which the header stores as ''.
                                                if (cusocode[0, 0] == "0")
                                                {
                                                    groupcode = cusocode[1, 0];
                                                }
                                                else if (cusocode[0, 0] != "1")
                                                {
                                                    SetLock(p_warehousecode, false, DBNo);
                                                    conn.Close();
                                                    returnValue[0] = "1";
                                                    returnValue[1] = "查询客户" + custcode + "对应的客户组失败" + cusocode[1, 0];
                                                    return returnValue;
                                                }
                                                #endregion


                                                // As in outtype '0', the pool code is the order
                                                // code. A rebuilt pool's Cancelhdcode is not used in
                                                // this mode.
                                                hdcode = ordercode;

                                                #region 开始处理
                                                try
                                                {
                                                    // Same per-order transaction as outtype '0': header,
                                                    // status 'H', finish record, operation log and line
                                                    // copy commit together or not at all.
                                                    connEx.BeginTraction();
                                                    connEx.commandText = "insert into so_orderpool_h (warehousecode,hdcode,custcode,billtype,cdate,ctime,isurgent,ustatus,shopid,outtype,groupcode,platcode,mtype,gather_waveno,deliverycode,analyseflag,E_PalletForm) " +
                                                 "values('" + p_warehousecode + "','" + hdcode + "','" + custcode + "','" + billtype + "',convert(varchar(10),getdate(),120),convert(varchar(10),getdate(),8),'" + isurgent + "','0','" + shopid + "','" + outtype + "','" + groupcode + "','" + platform + "','" + mtype + "','" + waveno + "','" + deliverycode + "','0','" + E_PalletForm + "')";
                                                    connEx.ExecuteScalar();
                                                    connEx.commandText = "update so_order_h set hdcode = '" + hdcode + "',gather_waveno ='" + waveno + "' ,ustatus ='H' where warehousecode = '" + p_warehousecode + "' and ordercode ='" + ordercode + "'";
                                                    connEx.ExecuteScalar();
                                                    connEx.commandText = "insert into so_order_finish(warehousecode,ordercode,status,remark,deliveryCode,deliveryName,AddDate) select warehousecode,ordercode,'2','您的订单已准备出库','','',getdate() from so_order_h where  ordercode ='" + ordercode + "' and warehousecode = '" + p_warehousecode + "'";
                                                    connEx.ExecuteScalar();
                                                    connEx.commandText = GetOrderOpationSQL(ordercode, "出库订单", "订单分析,摘果拣选", userID, p_warehousecode);
                                                    connEx.ExecuteScalar();

                                                    #region     复制订单明显至拣货明显
                                                    // The same one-to-one line copy as outtype '0'. The
                                                    // three receipt-number columns are selected here
                                                    // without isnull.
                                                    sql = "select b.ID,a.ordercode, b.invCode,b.invname, b.ordernum,  b.storagecode, b.producenum,b.erp_corp,b.erp_warehouseid,bproducedate,eproducedate,clflag,producedate,expirydate,producenum_pre,b.producenum_in,b.producenum_Pro,b.producenum_supplier from so_order_h a with (READPAST),so_order_b b with (READPAST) where a.ordercode = b.ordercode "
                                                            + " and a.ordercode = '" + ordercode + "' and  a.warehousecode ='" + p_warehousecode + "' ";
                                                    List<Hashtable> htNew = connEx.QueryData(sql);
                                                    if (htNew == null)
                                                    {
                                                        SetLock(p_warehousecode, false, DBNo);
                                                        conn.Close();
                                                        returnValue[0] = "1";
                                                        returnValue[1] = "汇总出错,查询预处理订单" + sql;
                                                        return returnValue;
                                                    }
                                                    if (htNew.Count == 0)
                                                    {
                                                        continue;
                                                    }
                                                    else
                                                    {
                                                        foreach (Hashtable item in htNew)
                                                        {
                                                            Hashtable tempHashtableNew = item;
                                                            string id = _pf.IfNull(tempHashtableNew["ID"]);
                                                            string invcode = _pf.IfNull(tempHashtableNew["invCode"]);
                                                            string invname = _pf.IfNull(tempHashtableNew["invname"]);
                                                            string ordernum = _pf.IfNull(tempHashtableNew["ordernum"]);
                                                            string storagecode = _pf.IfNull(tempHashtableNew["storagecode"]);
                                                            string producenum = _pf.IfNull(tempHashtableNew["producenum"]);
                                                            string erp_corp = _pf.IfNull(tempHashtableNew["erp_corp"]);
                                                            string erp_warehouseid = _pf.IfNull(tempHashtableNew["erp_warehouseid"]);
                                                            string bproducedate = _pf.IfNull(tempHashtableNew["bproducedate"]);
                                                            string eproducedate = _pf.IfNull(tempHashtableNew["eproducedate"]);
                                                            string clflag = _pf.IfNull(tempHashtableNew["clflag"]);
                                                            string producedate = _pf.IfNull(tempHashtableNew["producedate"]);
                                                            string expirydate = _pf.IfNull(tempHashtableNew["expirydate"]);
                                                            string producenum_pre = _pf.IfNull(tempHashtableNew["producenum_pre"]);
                                                            string producenum_in = _pf.IfNull(tempHashtableNew["producenum_in"]);
                                                            string producenum_Pro = _pf.IfNull(tempHashtableNew["producenum_Pro"]);
                                                            string producenum_supplier = _pf.IfNull(tempHashtableNew["producenum_supplier"]);
                                                            string so_orderpool_b_ID = string.Empty;

                                                            // Each source line gets its own pool line with
                                                            // orderbid set to the source ID. The identity read
                                                            // back is stored in the source line's hdcodeb_ID by
                                                            // the update that follows.
                                                            connEx.commandText = "set nocount on;insert into so_orderpool_b(hdcode,invcode,invname,ordernum,producenum,storagecode,erp_corp,erp_warehouseid,bproducedate,eproducedate,clflag,producedate,expirydate,producenum_pre,orderbid,producenum_in,producenum_Pro,producenum_supplier)"
                                                                                 + "values('" + hdcode + "','" + invcode + "','" + invname + "'," + ordernum + ",'" + producenum + "','" + storagecode + "','" + erp_corp + "','" + erp_warehouseid + "','" + bproducedate + "','" + eproducedate + "','" + clflag + "','" + producedate + "','" + expirydate + "','" + producenum_pre + "'," + id + ",'" + producenum_in + "','" + producenum_Pro + "','" + producenum_supplier + "') ;select @@IDENTITY as ID ";

                                                            return_sqlData = _WMSService._QueryData(connEx.commandText, connEx);
                                                            if (return_sqlData[0, 0] == "0")
                                                            {
                                                                so_orderpool_b_ID = return_sqlData[1, 0];
                                                            }
                                                            connEx.commandText = "update so_order_b set hdcodeb_ID =" + so_orderpool_b_ID + " where id =" + id;
                                                            connEx.ExecuteScalar();

                                                        }
                                                    }
                                                    // Commits this order's pool before the next order of
                                                    // the pair is handled.
                                                    connEx.Commit();
                                                    #endregion

                                                }
                                                catch (Exception ex)
                                                {
                                                    // Rolls back the current order only, releases the
                                                    // lock and logs the throwing line. Earlier orders'
                                                    // pools stay committed.
                                                    connEx.Rollback();
                                                    SetLock(p_warehousecode, false, DBNo);
                                                    returnValue[0] = "1";
                                                    returnValue[1] = "汇总失败";
                                                    InLog("汇总失败", getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, "", DBNo);
                                                    return returnValue;
                                                }
                                                #endregion
                                            }
                                        }
                                        #endregion
                                    }
                                    else if (s005 == "1")
                                    {
                                        #region 订单合单

                                        // Mode "1" merges orders. Each distinct combination of
                                        // customer, bill type, shop, urgency, platform, delivery
                                        // code and pallet form among this pair's '-' orders
                                        // becomes one pool. isnull turns a null shop id into ''
                                        // for the combination.
                                        sql = " select distinct custCode,billtype,isnull(shopid,'') as shopid,isurgent,platcode,deliverycode,E_PalletForm from so_order_h with (READPAST)  where warehouseCode='" + p_warehousecode + "' and ustatus='-' and mtype ='" + mtype + "' and outtype ='" + outtype + "' order by custcode";
                                        ht = connEx.QueryData(sql);
                                        if (ht == null)
                                        {
                                            SetLock(p_warehousecode, false, DBNo);
                                            conn.Close();
                                            returnValue[0] = "1";
                                            returnValue[1] = "汇总出错,查询预处理订单" + sql;
                                            return returnValue;
                                        }
                                        if (ht.Count == 0)
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            foreach (Hashtable hashTable1 in ht)
                                            {
                                                Hashtable tempHashtable = hashTable1;

                                                string custcode = _pf.IfNull(tempHashtable["custCode"]);
                                                string billtype = _pf.IfNull(tempHashtable["billtype"]);
                                                string shopid = _pf.IfNull(tempHashtable["shopid"]);
                                                string isurgent = _pf.IfNull(tempHashtable["isurgent"]);
                                                string platform = _pf.IfNull(tempHashtable["platcode"]);
                                                string deliverycode = _pf.IfNull(tempHashtable["deliverycode"]);
                                                string E_PalletForm = _pf.IfNull(tempHashtable["E_PalletForm"]);



                                                string hdcode = string.Empty;
                                                string ordercodes = string.Empty;

                                                // Collects the order codes of one combination: same
                                                // customer, mtype, bill type, shop, urgency,
                                                // platform and outtype, with isnull applied to the
                                                // stored delivery code so a null matches ''.
                                                sql = " select ordercode from so_order_h with (READPAST) where warehousecode = '" + p_warehousecode + "' and custcode ='" + custcode + "' and ustatus ='-' and mtype ='" + mtype + "' and billtype ='" + billtype + "' and shopid = '" + shopid + "' and isurgent = '" + isurgent + "' and platcode = '" + platform + "' and outtype ='" + outtype + "' and isnull(deliverycode,'') ='" + deliverycode + "' ";

                                                string[,] custordercodeOne = _WMSService._QueryData(sql, connEx);

                                                // Builds a comma list starting from row 1. Example:
                                                // rows A and B give "A,B,". Outcome "1" (no order
                                                // found) skips the combination, and "-1" stops the
                                                // run.
                                                if (custordercodeOne[0, 0].Equals("0"))
                                                {
                                                    for (int i = 1; i < custordercodeOne.GetLength(0); i++)
                                                    {
                                                        ordercodes = ordercodes + custordercodeOne[i, 0] + ",";
                                                    }
                                                }
                                                else if (custordercodeOne[0, 0].Equals("-1"))
                                                {
                                                    SetLock(p_warehousecode, false, DBNo);
                                                    conn.Close();
                                                    returnValue[0] = "1";
                                                    returnValue[1] = "根据客户获取订单单号出错：" + custordercodeOne[0, 1] + " 语句：" + sql;
                                                    return returnValue;
                                                }
                                                else
                                                {
                                                    continue;
                                                }
                                                // Removes the trailing comma, giving "A,B". Only
                                                // reached after outcome "0", which means at least
                                                // one code was appended.
                                                ordercodes = ordercodes.Substring(0, ordercodes.Length - 1);
                                                #region 客户分组处理

                                                string groupcode = string.Empty;

                                                // Same group lookup as mode "0": no mapping leaves
                                                // groupcode empty, and only a failed query stops the
                                                // run.
                                                sql = "select groupcode from bd_grouptocust where warehousecode = '" + p_warehousecode + "' and custcode = '" + custcode + "' ";
                                                string[,] cusocode = _WMSService._QueryData(sql, connEx);
                                                if (cusocode[0, 0] == "0")
                                                {
                                                    groupcode = cusocode[1, 0];
                                                }
                                                else if (cusocode[0, 0] != "1")
                                                {
                                                    SetLock(p_warehousecode, false, DBNo);
                                                    conn.Close();
                                                    returnValue[0] = "1";
                                                    returnValue[1] = "查询客户" + custcode + "对应的客户组失败" + cusocode[1, 0];
                                                    return returnValue;
                                                }
                                                #endregion

                                                #region 获取单号
                                                // A new pool code comes from GetOrdercode unless an
                                                // existing pool is being rebuilt. In that case its
                                                // code Cancelhdcode is reused, after the old header
                                                // and lines were deleted above.
                                                if (Cancelhdcode == string.Empty)
                                                {
                                                    string[] so_wcode = GetOrdercode(p_warehousecode, DBNo);
                                                    if (so_wcode[0] == "0")
                                                    {
                                                        hdcode = so_wcode[1];
                                                    }
                                                    else
                                                    {
                                                        SetLock(p_warehousecode, false, DBNo);
                                                        conn.Close();
                                                        returnValue[0] = "1";
                                                        returnValue[1] = "获取最大订单号失败" + so_wcode[1];
                                                        return returnValue;
                                                    }
                                                }
                                                else
                                                {
                                                    hdcode = Cancelhdcode;
                                                }
                                                #endregion

                                                try
                                                {
                                                    connEx.BeginTraction();
                                                    // analyseflag '1' marks a merged pool. The remaining
                                                    // header values come from the combination row.
                                                    connEx.commandText = "insert into so_orderpool_h (warehousecode,hdcode,custcode,billtype,cdate,ctime,isurgent,ustatus,shopid,outtype,groupcode,platcode,mtype,gather_waveno,deliverycode,analyseflag,E_PalletForm) " +
                                                                         "values('" + p_warehousecode + "','" + hdcode + "','" + custcode + "','" + billtype + "',convert(varchar(10),getdate(),120),convert(varchar(10),getdate(),8),'" + isurgent + "','0','" + shopid + "','" + outtype + "','" + groupcode + "','" + platform + "','" + mtype + "','" + waveno + "','" + deliverycode + "','1','" + E_PalletForm + "')";
                                                    connEx.ExecuteScalar();

                                                    // Replace(",", "','") turns A,B into A','B. Inside
                                                    // in('…') this becomes in('A','B'). All statements
                                                    // of this pool use the same expansion.
                                                    connEx.commandText = "update so_order_h set hdcode = '" + hdcode + "',gather_waveno ='" + waveno + "',ustatus ='H' where warehousecode = '" + p_warehousecode + "' and ordercode in('" + ordercodes.Replace(",", "','") + "') ";
                                                    connEx.ExecuteScalar();
                                                    connEx.commandText = "insert into so_order_finish(warehousecode,ordercode,status,remark,deliveryCode,deliveryName,AddDate) select warehousecode,ordercode,'2','您的订单已准备出库','','',getdate() from so_order_h where ordercode in('" + ordercodes.Replace(",", "','") + "') and  warehousecode = '" + p_warehousecode + "'";
                                                    connEx.ExecuteScalar();
                                                    // GetOrderOpationSQL_Where builds one operation log
                                                    // statement for every order matched by the given
                                                    // condition, instead of one call per order.
                                                    connEx.commandText = GetOrderOpationSQL_Where("so_order_h", "ordercode", " and ordercode in('" + ordercodes.Replace(",", "','") + "') and warehousecode = '" + p_warehousecode + "'", "出库订单", "订单分析，摘果拣选", userID, p_warehousecode);
                                                    connEx.ExecuteScalar();

                                                    #region 复制订单明显至拣货明显
                                                    // Sums ordered quantity per item and attribute set
                                                    // across all orders of the pool. isnull maps nulls
                                                    // to '' (or 'N' for clflag), so a null and an empty
                                                    // value fall into one group. Example: order A needs
                                                    // 3 of item X and order B needs 2, with equal
                                                    // attributes, giving one pool line with ordernum 5.
                                                    sql = " select b.invCode, sum(b.ordernum) as ordernum,  b.storagecode, b.producenum,b.erp_corp,b.erp_warehouseid,isnull(bproducedate,'') AS bproducedate ,isnull(eproducedate,'') AS eproducedate,isnull(clflag,'N') AS clflag,b.producenum_in,b.producenum_Pro,b.producenum_supplier from so_order_h a with (READPAST),so_order_b b with (READPAST) where a.ordercode = b.ordercode "
                                                       + " and a.ordercode in('" + ordercodes.Replace(",", "','") + "') and  a.warehousecode ='" + p_warehousecode + "'  group by  b.invCode, b.storagecode, b.producenum,b.erp_corp,b.erp_warehouseid,isnull(bproducedate,''),isnull(eproducedate,''),isnull(clflag,'N'),isnull(b.producenum_in,''),isnull(b.producenum_Pro,''),isnull(b.producenum_supplier,'')";                                                                                                   
                                                    List<Hashtable> htNew = connEx.QueryData(sql);
                                                    if (htNew == null)
                                                    {
                                                        SetLock(p_warehousecode, false, DBNo);
                                                        conn.Close();
                                                        returnValue[0] = "1";
                                                        returnValue[1] = "汇总出错,查询预处理订单" + sql;
                                                        return returnValue;
                                                    }
                                                    if (htNew.Count == 0)
                                                    {
                                                        continue;
                                                    }
                                                    else
                                                    {
                                                        foreach (Hashtable item in htNew)
                                                        {
                                                            Hashtable tempHashtableNew = item;
                                                            string invcode = _pf.IfNull(tempHashtableNew["invCode"]);
                                                            string ordernum = _pf.IfNull(tempHashtableNew["ordernum"]);
                                                            string storagecode = _pf.IfNull(tempHashtableNew["storagecode"]);
                                                            string producenum = _pf.IfNull(tempHashtableNew["producenum"]);
                                                            string erp_corp = _pf.IfNull(tempHashtableNew["erp_corp"]);
                                                            string erp_warehouseid = _pf.IfNull(tempHashtableNew["erp_warehouseid"]);
                                                            string bproducedate = _pf.IfNull(tempHashtableNew["bproducedate"]);
                                                            string eproducedate = _pf.IfNull(tempHashtableNew["eproducedate"]);
                                                            string clflag = _pf.IfNull(tempHashtableNew["clflag"]);
                                                            string producenum_in = _pf.IfNull(tempHashtableNew["producenum_in"]);
                                                            string producenum_Pro = _pf.IfNull(tempHashtableNew["producenum_Pro"]);
                                                            string producenum_supplier = _pf.IfNull(tempHashtableNew["producenum_supplier"]);


                                                            string so_orderpool_b_ID = string.Empty;

                                                            // Merged pool lines carry no orderbid or invname,
                                                            // since one pool line can stand for several source
                                                            // lines.
                                                            connEx.commandText = "set nocount on;insert into so_orderpool_b(hdcode,invcode,ordernum,producenum,storagecode,erp_corp,erp_warehouseid,bproducedate,eproducedate,clflag,producenum_in,producenum_Pro,producenum_supplier)"
                                                                                     + "values('" + hdcode + "','" + invcode + "'," + ordernum + ",'" + producenum + "','" + storagecode + "','" + erp_corp + "','" + erp_warehouseid + "','" + bproducedate + "','" + eproducedate + "','" + clflag + "','" + producenum_in + "','" + producenum_Pro + "','" + producenum_supplier + "') ;select @@IDENTITY as ID ";
                                                            return_sqlData = _WMSService._QueryData(connEx.commandText, connEx);
                                                            if (return_sqlData[0, 0] == "0")
                                                            {
                                                                so_orderpool_b_ID = return_sqlData[1, 0];
                                                            }
                                                            // Every source line of the pool's orders with the
                                                            // same item and attributes receives the new pool
                                                            // line's ID. In the example above, both A's and B's
                                                            // line for X point at the single pool line. The
                                                            // receipt-number columns are compared through isnull
                                                            // to match the grouping.
                                                            connEx.commandText = "update so_order_b set hdcodeb_ID =" + so_orderpool_b_ID
                                                            + " where ordercode in('" + ordercodes.Replace(",", "','") + "')"
                                                            + " and invcode ='" + invcode + "'  and producenum = '" + producenum + "' and storagecode ='" + storagecode + "' and erp_corp = '" + erp_corp + "' and erp_warehouseid = '" + erp_warehouseid + "' and isnull(producenum_in,'')='" + producenum_in + "' and isnull(producenum_Pro,'')='" + producenum_Pro + "' and isnull(producenum_supplier,'')='" + producenum_supplier + "'";
                                                            connEx.ExecuteScalar();
                                                        }
                                                    }
                                                    // Commits the merged pool before the next
                                                    // combination starts its own transaction.
                                                    connEx.Commit();
                                                    #endregion
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Rolls back the current combination only. Pools
                                                    // from earlier combinations of this pair stay
                                                    // committed.
                                                    connEx.Rollback();
                                                    SetLock(p_warehousecode, false, DBNo);
                                                    returnValue[0] = "1";
                                                    returnValue[1] = "汇总失败";
                                                    InLog("汇总失败", getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, "", DBNo);
                                                    return returnValue;
                                                }
                                            }
                                        }
                                        #endregion
                                    }

                                    else if (s005 == "3")
                                    {
                                        #region 选择合单

                                        // Mode "3" merges exactly the orders listed in p_strinfo,
                                        // among this pair's '-' orders, into one pool. The values
                                        // below are filled from those orders and shared by the
                                        // single header.
                                        string hdcode = string.Empty;
                                        string hcustcode = string.Empty;
                                        string hbilltype = string.Empty;
                                        string hshopid = string.Empty;
                                        string hexpress = string.Empty;
                                        string hplatcode = string.Empty;
                                        string ordercodes = string.Empty;
                                        // The selected orders must share one customer and one
                                        // Express value. Each distinct pair of the two becomes one
                                        // data row.
                                        sql = " select distinct custcode,Express from so_order_h with (READPAST) where warehousecode = '" + p_warehousecode + "' and ustatus ='-' and mtype ='" + mtype + "' and ordercode  in ('" + p_strinfo + "')";


                                        string[,] judgecustcodes = _WMSService._QueryData(sql, connEx);
                                        if (judgecustcodes[0, 0].Equals("0"))
                                        {
                                            // The length counts the status row, so a value above 2
                                            // means more than one customer/Express pair. Example:
                                            // A and B have the same customer but different Express
                                            // values, giving two data rows and a length of 3, and
                                            // the run stops.
                                            if (judgecustcodes.GetLongLength(0) > 2)
                                            {
                                                SetLock(p_warehousecode, false, DBNo);
                                                conn.Close();
                                                returnValue[0] = "1";
                                                returnValue[1] = "选择的订单中包含有多个店铺或快递，不能继续操作";
                                                return returnValue;
                                            }
                                        }
                                        else if (judgecustcodes[0, 0].Equals("-1"))
                                        {
                                            SetLock(p_warehousecode, false, DBNo);
                                            conn.Close();
                                            returnValue[0] = "1";
                                            returnValue[1] = "操作失败";
                                            InLog("B2C合单获取客户、发货口失败", "错误信息:" + judgecustcodes[0, 1] + "\r\nsql语句:" + sql, userID, DBNo);
                                            return returnValue;
                                        }
                                        else
                                        {
                                            // No selected order among this pair's '-' orders
                                            // (outcome "1") moves on to the next mtype/outtype
                                            // pair.
                                            continue;
                                        }
                                        List<string> hbilltypes = new List<string>();
                                        // Reads each selected order's code, customer, platform,
                                        // bill type, shop and Express. Column 3 is billtype,
                                        // column 4 shopid and column 5 Express.
                                        sql = "select ordercode,custcode,platcode,billtype,shopid,Express from so_order_h where  warehousecode = '" + p_warehousecode + "' and ustatus ='-' and mtype ='" + mtype + "' and ordercode  in ('" + p_strinfo + "')";
                                        string[,] custordercodeOne = _WMSService._QueryData(sql, connEx);
                                        if (custordercodeOne[0, 0].Equals("0"))
                                        {
                                            for (int i = 1; i < custordercodeOne.GetLongLength(0); i++)
                                            {
                                                ordercodes = ordercodes + custordercodeOne[i, 0] + ",";
                                                // Collects the distinct bill types in row order.
                                                // Both branches below take the first one, so the
                                                // header records the bill type of the first order
                                                // returned.
                                                if (!hbilltypes.Contains(custordercodeOne[i, 3]))
                                                {
                                                    hbilltypes.Add(custordercodeOne[i, 3]);
                                                }
                                            }

                                            // Customer and Express are common to all selected
                                            // orders by the check above. Platform and shop id are
                                            // taken from the first order returned.
                                            hcustcode = custordercodeOne[1, 1];
                                            hplatcode = custordercodeOne[1, 2];
                                            hshopid = custordercodeOne[1, 4];
                                            hexpress = custordercodeOne[1, 5];

                                            if (hbilltypes.Count == 1)
                                            {
                                                hbilltype = hbilltypes[0];
                                            }
                                            else
                                            {
                                                hbilltype = hbilltypes[0];
                                            }
                                        }
                                        else if (custordercodeOne[0, 0].Equals("-1"))
                                        {
                                            SetLock(p_warehousecode, false, DBNo);
                                            conn.Close();
                                            returnValue[0] = "1";
                                            returnValue[1] = "操作失败";
                                            InLog("B2C合单获取客户、发货口失败", "错误信息:" + custordercodeOne[0, 1] + "\r\nsql语句:" + sql, userID, DBNo);
                                            return returnValue;
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                        // Removes the trailing comma of the order list, which
                                        // holds at least one code because the query reported rows.
                                        ordercodes = ordercodes.Substring(0, ordercodes.Length - 1);

                                        #region 客户分组处理

                                        // This mode has no group lookup, so the header is written
                                        // with an empty groupcode.
                                        string groupcode = string.Empty;

                                        #endregion


                                        #region 获取单号
                                        // As in mode "1", a rebuilt pool keeps its Cancelhdcode.
                                        // Otherwise GetOrdercode reserves a new 'Z' code.
                                        if (Cancelhdcode == string.Empty)
                                        {
                                            string[] so_wcode = GetOrdercode(p_warehousecode, DBNo);
                                            if (so_wcode[0] == "0")
                                            {
                                                hdcode = so_wcode[1];
                                            }
                                            else
                                            {
                                                SetLock(p_warehousecode, false, DBNo);
                                                conn.Close();
                                                returnValue[0] = "1";
                                                returnValue[1] = "获取最大订单号失败" + so_wcode[1];
                                                return returnValue;
                                            }
                                        }
                                        else
                                        {
                                            hdcode = Cancelhdcode;
                                        }


                                        #endregion

                                        #region 开始处理
                                        try
                                        {
                                            connEx.BeginTraction();

                                            // Header values differ from mode "1": isurgent 'N',
                                            // platcode '01', empty deliverycode, analyseflag '2',
                                            // and Express stored instead of E_PalletForm.
                                            connEx.commandText = @"insert into so_orderpool_h (warehousecode,hdcode,custcode,billtype,cdate,ctime,isurgent,ustatus,shopid,outtype,groupcode,platcode,mtype,gather_waveno,deliverycode,analyseflag,Express) 
                                                                    values('" + p_warehousecode + "','" + hdcode + "','" + hcustcode + "','" + hbilltype + @"'  
                                                                    ,convert(varchar(10),getdate(),120),convert(varchar(10),getdate(),8),'N' ,'0','" + hshopid + "','" + outtype + "','" + groupcode + "','01','" + mtype + "','" + waveno + "','','2','" + hexpress + "')";
                                            connEx.ExecuteScalar();


                                            // All selected orders move to status 'H' under the one
                                            // pool code and the pair's wave number.
                                            connEx.commandText = "update so_order_h set hdcode = '" + hdcode + "',gather_waveno ='" + waveno + "',ustatus ='H' where warehousecode = '" + p_warehousecode + "' and ordercode in('" + ordercodes.Replace(",", "','") + "') ";
                                            connEx.ExecuteScalar();
                                            connEx.commandText = "insert into so_order_finish(warehousecode,ordercode,status,remark,deliveryCode,deliveryName,AddDate) select warehousecode,ordercode,'2','您的订单已准备出库','','',getdate() from so_order_h where ordercode in('" + ordercodes.Replace(",", "','") + "') and  warehousecode = '" + p_warehousecode + "'";
                                            connEx.ExecuteScalar();
                                            connEx.commandText = GetOrderOpationSQL_Where("so_order_h", "ordercode", " and ordercode in('" + ordercodes.Replace(",", "','") + "') and warehousecode = '" + p_warehousecode + "'", "出库订单", "订单分析，摘果拣选", userID, p_warehousecode);
                                            connEx.ExecuteScalar();

                                            #region 复制订单明显至拣货明显
                                            // Same summed line grouping as mode "1". Lines of the
                                            // selected orders with the same item and attributes
                                            // become one pool line.
                                            sql = " select b.invCode, sum(b.ordernum) as ordernum,  b.storagecode, b.producenum,b.erp_corp,b.erp_warehouseid,isnull(bproducedate,'') AS bproducedate ,isnull(eproducedate,'') AS eproducedate,isnull(clflag,'N') AS clflag,isnull(b.producenum_in,'') producenum_in,isnull(b.producenum_Pro,'') producenum_Pro,isnull(b.producenum_supplier,'') producenum_supplier from so_order_h a with (READPAST),so_order_b b with (READPAST) where a.ordercode = b.ordercode "
                                                  + " and a.ordercode in('" + ordercodes.Replace(",", "','") + "') and  a.warehousecode ='" + p_warehousecode + "'  group by  b.invCode, b.storagecode, b.producenum,b.erp_corp,b.erp_warehouseid,isnull(bproducedate,''),isnull(eproducedate,''),isnull(clflag,'N'),isnull(b.producenum_in,''),isnull(b.producenum_Pro,''),isnull(b.producenum_supplier,'')";
                                            List<Hashtable> htNew = connEx.QueryData(sql);
                                            if (htNew == null)
                                            {
                                                SetLock(p_warehousecode, false, DBNo);
                                                conn.Close();
                                                returnValue[0] = "1";
                                                returnValue[1] = "汇总出错,查询预处理订单" + sql;
                                                return returnValue;
                                            }
                                            if (htNew.Count == 0)
                                            {
                                                continue;
                                            }
                                            else
                                            {
                                                foreach (Hashtable item in htNew)
                                                {
                                                    Hashtable tempHashtableNew = item;
                                                    string invcode = _pf.IfNull(tempHashtableNew["invCode"]);
                                                    string ordernum = _pf.IfNull(tempHashtableNew["ordernum"]);
                                                    string storagecode = _pf.IfNull(tempHashtableNew["storagecode"]);
                                                    string producenum = _pf.IfNull(tempHashtableNew["producenum"]);
                                                    string erp_corp = _pf.IfNull(tempHashtableNew["erp_corp"]);
                                                    string erp_warehouseid = _pf.IfNull(tempHashtableNew["erp_warehouseid"]);
                                                    string bproducedate = _pf.IfNull(tempHashtableNew["bproducedate"]);
                                                    string eproducedate = _pf.IfNull(tempHashtableNew["eproducedate"]);
                                                    string clflag = _pf.IfNull(tempHashtableNew["clflag"]);
                                                    string producenum_in = _pf.IfNull(tempHashtableNew["producenum_in"]);
                                                    string producenum_Pro = _pf.IfNull(tempHashtableNew["producenum_Pro"]);
                                                    string producenum_supplier = _pf.IfNull(tempHashtableNew["producenum_supplier"]);
                                                    string so_orderpool_b_ID = string.Empty;

                                                    // Inserts the summed line and reads its identity
                                                    // back. The update that follows points the matching
                                                    // source lines at it.
                                                    connEx.commandText = "set nocount on;insert into so_orderpool_b(hdcode,invcode,ordernum,producenum,storagecode,erp_corp,erp_warehouseid,bproducedate,eproducedate,clflag,producenum_in,producenum_Pro,producenum_supplier)"
                                                                         + "values('" + hdcode + "','" + invcode + "'," + ordernum + ",'" + producenum + "','" + storagecode + "','" + erp_corp + "','" + erp_warehouseid + "','" + bproducedate + "','" + eproducedate + "','" + clflag + "','" + producenum_in + "','" + producenum_Pro + "','" + producenum_supplier + "') ;select @@IDENTITY as ID ";
                                                    return_sqlData = _WMSService._QueryData(connEx.commandText, connEx);
                                                    if (return_sqlData[0, 0] == "0")
                                                    {
                                                        so_orderpool_b_ID = return_sqlData[1, 0];
                                                    }
                                                    connEx.commandText = "update so_order_b set hdcodeb_ID =" + so_orderpool_b_ID
                                                    + " where ordercode in('" + ordercodes.Replace(",", "','") + "')"
                                                    + "  and invcode ='" + invcode + "'  and producenum = '" + producenum + "' and storagecode ='" + storagecode + "' and erp_corp = '" + erp_corp + "' and erp_warehouseid = '" + erp_warehouseid + "' and isnull(producenum_in,'')='" + producenum_in + "' and isnull(producenum_Pro,'')='" + producenum_Pro + "' and isnull(producenum_supplier,'')='" + producenum_supplier + "'   ";
                                                    connEx.ExecuteScalar();
                                                }
                                            }
                                            // One commit covers the whole selected merge. The
                                            // rollback in the catch below discards all of it.
                                            connEx.Commit();
                                            #endregion
                                        }
                                        catch (Exception ex)
                                        {
                                            connEx.Rollback();
                                            SetLock(p_warehousecode, false, DBNo);
                                            returnValue[0] = "1";
                                            returnValue[1] = "汇总失败";
                                            InLog("汇总失败", getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, "", DBNo);
                                            return returnValue;
                                        }
                                        #endregion
                                        #endregion
                                    }

                                    else if (s005 == "4")
                                    {
                                        #region 强制合并
                                        // Mode "4" merges by transport. Each distinct combination
                                        // of tmswaveno, carcode and driver among the pair's '-'
                                        // orders becomes one pool, and these three values are
                                        // stored on its header.
                                        sql =
                                            " select distinct tmswaveno,carcode,driver from so_order_h with (READPAST)  where warehouseCode='" + p_warehousecode + "' and ustatus='-' and mtype ='" + mtype + "' and outtype ='" + outtype + "' order by tmswaveno";
                                        ht = connEx.QueryData(sql);
                                        if (ht == null)
                                        {
                                            SetLock(p_warehousecode, false, DBNo);
                                            conn.Close();
                                            returnValue[0] = "1";
                                            returnValue[1] = "汇总出错,查询预处理订单" + sql;
                                            return returnValue;
                                        }
                                        if (ht.Count == 0)
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            foreach (Hashtable hashTable1 in ht)
                                            {
                                                Hashtable tempHashtable = hashTable1;
                                                string tmswaveno = _pf.IfNull(tempHashtable["tmswaveno"]);
                                                string carcode = _pf.IfNull(tempHashtable["carcode"]);
                                                string driver = _pf.IfNull(tempHashtable["driver"]);


                                                string hdcode = string.Empty;
                                                string hcustcode = string.Empty;
                                                string hplatcode = string.Empty;
                                                string hbilltype = string.Empty;
                                                string ordercodes = string.Empty;
                                                List<string> hbilltypes = new List<string>();

                                                // Collects every '-' order of this mtype on the
                                                // transport wave. Column 3 is billtype. Customer and
                                                // platform for the header come from the first row
                                                // returned.
                                                sql = " select ordercode,custcode,platcode,billtype from so_order_h with (READPAST) where warehousecode = '" + p_warehousecode + "' and ustatus ='-' and mtype ='" + mtype + "' and tmswaveno='" + tmswaveno + "'";
                                                string[,] custordercodeOne = _WMSService._QueryData(sql, connEx);
                                                if (custordercodeOne[0, 0].Equals("0"))
                                                {
                                                    for (int i = 1; i < custordercodeOne.GetLength(0); i++)
                                                    {
                                                        ordercodes = ordercodes + custordercodeOne[i, 0] + ",";
                                                        if (!hbilltypes.Contains(custordercodeOne[i, 3]))
                                                        {
                                                            hbilltypes.Add(custordercodeOne[i, 3]);
                                                        }
                                                    }

                                                    hcustcode = custordercodeOne[1, 1];
                                                    hplatcode = custordercodeOne[1, 2];

                                                    // Both branches take the first distinct bill type,
                                                    // so the header records the bill type of the first
                                                    // order returned.
                                                    if (hbilltypes.Count == 1)
                                                    {
                                                        hbilltype = hbilltypes[0];
                                                    }
                                                    else
                                                    {
                                                        hbilltype = hbilltypes[0];
                                                    }
                                                }
                                                else if (custordercodeOne[0, 0].Equals("-1"))
                                                {
                                                    SetLock(p_warehousecode, false, DBNo);
                                                    conn.Close();
                                                    returnValue[0] = "1";
                                                    returnValue[1] = "根据客户获取订单单号出错：" + custordercodeOne[0, 1] + " 语句：" + sql;
                                                    return returnValue;
                                                }
                                                else
                                                {
                                                    continue;
                                                }
                                                // Removes the trailing comma. Only reached after
                                                // rows were found, since outcomes "1" and "-1" leave
                                                // this iteration earlier.
                                                ordercodes = ordercodes.Substring(0, ordercodes.Length - 1);

                                                #region 客户分组处理

                                                string groupcode = string.Empty;
                                                #endregion

                                                #region 获取单号
                                                // A rebuilt pool keeps Cancelhdcode. Otherwise a new
                                                // 'Z' code is reserved for each transport
                                                // combination.
                                                if (Cancelhdcode == string.Empty)
                                                {
                                                    string[] so_wcode = GetOrdercode(p_warehousecode, DBNo);
                                                    if (so_wcode[0] == "0")
                                                    {
                                                        hdcode = so_wcode[1];
                                                    }
                                                    else
                                                    {
                                                        SetLock(p_warehousecode, false, DBNo);
                                                        conn.Close();
                                                        returnValue[0] = "1";
                                                        returnValue[1] = "获取最大订单号失败" + so_wcode[1];
                                                        return returnValue;
                                                    }
                                                }
                                                else
                                                {
                                                    hdcode = Cancelhdcode;
                                                }


                                                #endregion

                                                #region 开始处理
                                                try
                                                {
                                                    connEx.BeginTraction();
                                                    // Header: empty shop, isurgent 'N', platcode '01',
                                                    // empty groupcode and deliverycode, analyseflag '1',
                                                    // plus carcode, driver and tmswaveno of the
                                                    // combination.
                                                    connEx.commandText = @"insert into so_orderpool_h (warehousecode,hdcode,custcode,billtype,cdate,ctime,isurgent,ustatus,shopid,outtype,groupcode,platcode,mtype,gather_waveno,deliverycode,analyseflag,carcode,driver,tmswaveno) 
                                                                    values('" + p_warehousecode + "','" + hdcode + "','" + hcustcode + "','" + hbilltype + @"'  
                                                                    ,convert(varchar(10),getdate(),120),convert(varchar(10),getdate(),8),'N' ,'0','','" + outtype + "','" + groupcode + "','01','" + mtype + "','" + waveno + "','','1','" + carcode + "','" + driver + "','" + tmswaveno + "')";
                                                    connEx.ExecuteScalar();

                                                    connEx.commandText = "update so_order_h set hdcode = '" + hdcode + "',gather_waveno ='" + waveno + "',ustatus ='H' where warehousecode = '" + p_warehousecode + "' and ordercode in('" + ordercodes.Replace(",", "','") + "') ";
                                                    connEx.ExecuteScalar();
                                                    connEx.commandText = "insert into so_order_finish(warehousecode,ordercode,status,remark,deliveryCode,deliveryName,AddDate) select warehousecode,ordercode,'2','您的订单已准备出库','','',getdate() from so_order_h where ordercode in('" + ordercodes.Replace(",", "','") + "') and  warehousecode = '" + p_warehousecode + "'";
                                                    connEx.ExecuteScalar();
                                                    connEx.commandText = GetOrderOpationSQL_Where("so_order_h", "ordercode", " and ordercode in('" + ordercodes.Replace(",", "','") + "') and warehousecode = '" + p_warehousecode + "'", "出库订单", "订单分析，摘果拣选", userID, p_warehousecode);
                                                    connEx.ExecuteScalar();

                                                    #region 复制订单明显至拣货明显
                                                    // Same summed line grouping as the other merge
                                                    // modes, across all orders on the transport wave.
                                                    sql = " select b.invCode, sum(b.ordernum) as ordernum,  b.storagecode, b.producenum,b.erp_corp,b.erp_warehouseid,isnull(bproducedate,'') AS bproducedate ,isnull(eproducedate,'') AS eproducedate,isnull(clflag,'N') AS clflag,isnull(b.producenum_in,'') producenum_in,isnull(b.producenum_Pro,'') producenum_Pro,isnull(b.producenum_supplier,'') producenum_supplier from so_order_h a with (READPAST),so_order_b b with (READPAST) where a.ordercode = b.ordercode "
                                                    + " and a.ordercode in('" + ordercodes.Replace(",", "','") + "') and  a.warehousecode ='" + p_warehousecode + "'  group by  b.invCode, b.storagecode, b.producenum,b.erp_corp,b.erp_warehouseid,isnull(bproducedate,''),isnull(eproducedate,''),isnull(clflag,'N'),isnull(b.producenum_in,''),isnull(b.producenum_Pro,''),isnull(b.producenum_supplier,'')";


                                                    List<Hashtable> htNew = connEx.QueryData(sql);
                                                    if (htNew == null)
                                                    {
                                                        SetLock(p_warehousecode, false, DBNo);
                                                        conn.Close();
                                                        returnValue[0] = "1";
                                                        returnValue[1] = "汇总出错,查询预处理订单" + sql;
                                                        return returnValue;
                                                    }
                                                    if (htNew.Count == 0)
                                                    {
                                                        continue;
                                                    }
                                                    else
                                                    {
                                                        foreach (Hashtable item in htNew)
                                                        {
                                                            Hashtable tempHashtableNew = item;
                                                            string invcode = _pf.IfNull(tempHashtableNew["invCode"]);
                                                            string ordernum = _pf.IfNull(tempHashtableNew["ordernum"]);
                                                            string storagecode = _pf.IfNull(tempHashtableNew["storagecode"]);
                                                            string producenum = _pf.IfNull(tempHashtableNew["producenum"]);
                                                            string erp_corp = _pf.IfNull(tempHashtableNew["erp_corp"]);
                                                            string erp_warehouseid = _pf.IfNull(tempHashtableNew["erp_warehouseid"]);
                                                            string bproducedate = _pf.IfNull(tempHashtableNew["bproducedate"]);
                                                            string eproducedate = _pf.IfNull(tempHashtableNew["eproducedate"]);
                                                            string clflag = _pf.IfNull(tempHashtableNew["clflag"]);
                                                            string producenum_in = _pf.IfNull(tempHashtableNew["producenum_in"]);
                                                            string producenum_Pro = _pf.IfNull(tempHashtableNew["producenum_Pro"]);
                                                            string producenum_supplier = _pf.IfNull(tempHashtableNew["producenum_supplier"]);
                                                            string so_orderpool_b_ID = string.Empty;

                                                            connEx.commandText = "set nocount on;insert into so_orderpool_b(hdcode,invcode,ordernum,producenum,storagecode,erp_corp,erp_warehouseid,bproducedate,eproducedate,clflag,producenum_in,producenum_Pro,producenum_supplier)"
                                                                                 + "values('" + hdcode + "','" + invcode + "'," + ordernum + ",'" + producenum + "','" + storagecode + "','" + erp_corp + "','" + erp_warehouseid + "','" + bproducedate + "','" + eproducedate + "','" + clflag + "','" + producenum_in + "','" + producenum_Pro + "','" + producenum_supplier + "') ;select @@IDENTITY as ID ";
                                                            return_sqlData = _WMSService._QueryData(connEx.commandText, connEx);
                                                            if (return_sqlData[0, 0] == "0")
                                                            {
                                                                so_orderpool_b_ID = return_sqlData[1, 0];
                                                            }
                                                            // Source lines on this transport pool that match the
                                                            // item and attributes are pointed at the summed pool
                                                            // line, as in mode "1".
                                                            connEx.commandText = "update so_order_b set hdcodeb_ID =" + so_orderpool_b_ID
                                                            + " where ordercode in('" + ordercodes.Replace(",", "','") + "') "
                                                            + " and invcode ='" + invcode + "'  and producenum = '" + producenum + "' and storagecode ='" + storagecode + "' and erp_corp = '" + erp_corp + "' and erp_warehouseid = '" + erp_warehouseid + "' and isnull(producenum_in,'')='" + producenum_in + "' and isnull(producenum_Pro,'')='" + producenum_Pro + "' and isnull(producenum_supplier,'')='" + producenum_supplier + "'   ";
                                                            connEx.ExecuteScalar();
                                                        }
                                                    }
                                                    // Commits this transport pool before the next
                                                    // combination begins.
                                                    connEx.Commit();
                                                    #endregion
                                                }
                                                catch (Exception ex)
                                                {
                                                    connEx.Rollback();
                                                    SetLock(p_warehousecode, false, DBNo);
                                                    returnValue[0] = "1";
                                                    returnValue[1] = "汇总失败";
                                                    InLog("汇总失败", getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, "", DBNo);
                                                    return returnValue;
                                                }
                                                #endregion
                                            }
                                        }
                                    #endregion
                                    }
                                }
                                // Outtype '3': every '-' order of the pair goes into one sowing
                                // batch in so_orderpoolbz_h, with no cap on the number of orders.
                                // Its code comes from GetOrdercode_bz.
                                if (outtype.Equals("3"))
                                {
                                    string saveorder1 = string.Empty;

                                    // Runs through DBNo rather than connEx. READPAST skips locked
                                    // orders here as well.
                                    sql = " select distinct ordercode from so_order_h with (READPAST) where warehousecode = '" + p_warehousecode + "' and ustatus ='-' and mtype ='" + mtype + "' and outtype ='" + outtype + "'";
                                    string[,] ordercodeb2b = _WMSService._QueryData(sql, DBNo);
                                    // Builds the comma list of order codes from row 1 onward. A
                                    // failed query stops the run with status "-1".
                                    if (ordercodeb2b[0, 0].Equals("0"))
                                    {
                                        for (int i = 1; i < ordercodeb2b.GetLength(0); i++)
                                        {
                                            saveorder1 = saveorder1 + ordercodeb2b[i, 0] + ",";
                                        }
                                    }
                                    else if (ordercodeb2b[0, 0].Equals("-1"))
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        returnValue[0] = "-1";
                                        returnValue[1] = "获取订单单号出错：" + ordercodeb2b[0, 1] + " 语句：" + sql;
                                        return returnValue;
                                    }
                                    saveorder1 = saveorder1.Substring(0, saveorder1.Length - 1);

                                    string hdcode = string.Empty;
                                    //获取合单单号
                                    string[] so_wcode = GetOrdercode_bz(p_warehousecode, DBNo);
                                    // Reserves the batch code, then the wave code. Either failing
                                    // ends the run with status "-1" and releases the lock.
                                    if (so_wcode[0] == "0")
                                    {
                                        hdcode = so_wcode[1];
                                    }
                                    else
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        returnValue[0] = "-1";
                                        returnValue[1] = "生成合单单号失败" + so_wcode[1];
                                        return returnValue;
                                    }
                                    //获取波次
                                    string[] so_waveno = GetWavecode(p_warehousecode, DBNo);
                                    if (so_waveno[0] == "0")
                                    {
                                        waveno = so_waveno[1];
                                    }
                                    else
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        conn.Close();
                                        returnValue[0] = "-1";
                                        returnValue[1] = "获取最大波次号失败" + so_waveno[1];
                                        return returnValue;
                                    }


                                    //开始处理
                                    connEx.BeginTraction();
                                    // This transaction has no catch of its own. An exception goes
                                    // to the outer catch, which releases the lock and logs the
                                    // throwing line.
                                    connEx.commandText = "insert into so_orderpoolbz_h (warehousecode,hdcode,cdate,ctime,ustatus,outtype,mtype,gather_waveno) values(" +
                                                         "'" + p_warehousecode + "','" + hdcode + "',convert(varchar(10),getdate(),120),convert(varchar(10),getdate(),8),'0','" + outtype + "','" + mtype + "','" + waveno + "')";
                                    connEx.ExecuteScalar();

                                    // All orders of the batch move to status 'H' with the batch
                                    // code and wave number, so later runs no longer select them.
                                    connEx.commandText = "update so_order_h set hdcode = '" + hdcode + "',gather_waveno='" + waveno + "',ustatus ='H' where warehousecode = '" + p_warehousecode + "' and ordercode in('" + saveorder1.Replace(",", "','") + "') ";
                                    connEx.ExecuteScalar();
                                    connEx.commandText = "insert into so_order_finish(warehousecode,ordercode,status,remark,deliveryCode,deliveryName,AddDate) select warehousecode,ordercode,'2','您的订单已准备出库','','',getdate() from so_order_h where ordercode in('" + saveorder1.Replace(",", "','") + "') and  warehousecode = '" + p_warehousecode + "' ";
                                    connEx.ExecuteScalar();
                                    // The operation log text for sowing batches differs from the
                                    // one written for pools.
                                    connEx.commandText = GetOrderOpationSQL_Where("so_order_h", "ordercode", " and ordercode in('" + saveorder1.Replace(",", "','") + "') and warehousecode = '" + p_warehousecode + "'", "出库订单", "订单分析，播种拣选", userID, p_warehousecode);
                                    connEx.ExecuteScalar();



                                    #region 复制订单明显至拣货明显
                                    // Sowing lines are summed per item, owner and ERP warehouse
                                    // only, across all orders of the batch. Other line attributes
                                    // are not kept on the batch line.
                                    sql = " select b.invCode, sum(b.ordernum) as ordernum,  b.erp_corp,b.erp_warehouseid from so_order_h a with (READPAST),so_order_b b with (READPAST) where a.ordercode = b.ordercode "
                                         + " and a.ordercode in('" + saveorder1.Replace(",", "','") + "') and  a.warehousecode ='" + p_warehousecode + "'  group by  b.invCode,b.erp_corp,b.erp_warehouseid";
                                    List<Hashtable> htNew = connEx.QueryData(sql);
                                    if (htNew == null)
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        conn.Close();
                                        returnValue[0] = "-1";
                                        returnValue[1] = "汇总出错,查询预处理订单" + sql;
                                        return returnValue;
                                    }
                                    if (htNew.Count == 0)
                                    {
                                    }
                                    else
                                    {
                                        foreach (Hashtable item in htNew)
                                        {
                                            Hashtable tempHashtableNew = item;
                                            string invcode = _pf.IfNull(tempHashtableNew["invCode"]);
                                            string ordernum = _pf.IfNull(tempHashtableNew["ordernum"]);
                                            string erp_corp = _pf.IfNull(tempHashtableNew["erp_corp"]);
                                            string erp_warehouseid = _pf.IfNull(tempHashtableNew["erp_warehouseid"]);
                                            string so_orderpool_b_ID = string.Empty;

                                            // Outtype '3' batch lines get clflag 'N'. Outtype '2'
                                            // writes 'Y', and outtype '4' copies the source value.
                                            connEx.commandText = "set nocount on;insert into so_orderpoolbz_b(hdcode,invcode,ordernum,erp_corp,erp_warehouseid,clflag)"
                                                                 + "values('" + hdcode + "','" + invcode + "'," + ordernum + ",'" + erp_corp + "','" + erp_warehouseid + "','N') ;select @@IDENTITY as ID ";
                                            return_sqlData = _WMSService._QueryData(connEx.commandText, connEx);
                                            if (return_sqlData[0, 0] == "0")
                                            {
                                                so_orderpool_b_ID = return_sqlData[1, 0];
                                            }

                                            // Every source line of a batch order with that item,
                                            // owner and ERP warehouse points at the summed batch
                                            // line.
                                            connEx.commandText = "update so_order_b set hdcodeb_ID =" + so_orderpool_b_ID
                                            + " where ordercode in('" + saveorder1.Replace(",", "','") + "')"
                                            + " and invcode ='" + invcode + "' and erp_corp = '" + erp_corp + "' and erp_warehouseid = '" + erp_warehouseid + "'";
                                            connEx.ExecuteScalar();
                                        }
                                    }
                                    #endregion

                                    // One commit covers the header, status changes, log entries
                                    // and all batch lines of this pair.
                                    connEx.Commit();
                                }
                                if (outtype.Equals("2"))//播种
                                {
                                    #region 播种处理

                                    // The first bd_bzwarenum row for the warehouse gives the
                                    // number of sowing positions, which caps how many orders one
                                    // batch may take. No row stops with Public_NoBLStorage.
                                    sql = "select top 1 num from bd_bzwarenum where warehousecode ='" + p_warehousecode + "'";
                                    string[,] warenums = _WMSService._QueryData(sql, DBNo);
                                    if (warenums[0, 0].Equals("-1"))
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        returnValue[0] = "-1";
                                        returnValue[1] = "获取播种位信息失败：" + warenums[0, 1];
                                        return returnValue;
                                    }
                                    if (warenums[0, 0].Equals("1"))
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        returnValue[0] = "1";
                                        returnValue[1] = GetPointInfo("Public_NoBLStorage", Language, DBNo);
                                        return returnValue;
                                    }
                                    c001 = warenums[1, 0];
                                    // int.Parse throws on non-numeric text, which the outer catch
                                    // turns into a logged failure. A count of 0 stops the run with
                                    // Business_BLStorageNotZero.
                                    if (int.Parse(c001) == 0)
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        returnValue[0] = "1";
                                        returnValue[1] = GetPointInfo("Business_BLStorageNotZero", Language, DBNo);
                                        return returnValue;
                                    }

                                    string saveorder = string.Empty;
                                    // Takes up to c001 distinct order codes, in no guaranteed
                                    // order. Example: 20 positions and 35 waiting orders put 20
                                    // into this batch. The other 15 stay at '-' and are reset to
                                    // '1' by the next run's pre-processing.
                                    sql = " select distinct top ( cast('" + c001 + "' as int)) ordercode from so_order_h with (READPAST) where warehousecode = '" + p_warehousecode + "' and ustatus ='-' and mtype ='" + mtype + "' and outtype ='" + outtype + "'";


                                    string[,] ordercodeb2b = _WMSService._QueryData(sql, DBNo);
                                    if (ordercodeb2b[0, 0].Equals("0"))
                                    {
                                        for (int i = 1; i < ordercodeb2b.GetLength(0); i++)
                                        {
                                            saveorder = saveorder + ordercodeb2b[i, 0] + ",";
                                        }
                                    }
                                    else
                                    {
                                        // A failed query stops with status "-1". No waiting order
                                        // ends the whole run at once with status "0", so later
                                        // mtype/outtype pairs wait for another run.
                                        if (ordercodeb2b[0, 0].Equals("-1"))
                                        {
                                            SetLock(p_warehousecode, false, DBNo);
                                            returnValue[0] = "-1";
                                            returnValue[1] = "开始生成orderpoolbz,根据出库类型获取订单单号出错：" + ordercodeb2b[0, 1] + " 语句：" + sql;
                                            return returnValue;
                                        }
                                        SetLock(p_warehousecode, false, DBNo);
                                        returnValue[0] = "0";
                                        returnValue[1] = "汇总完成";
                                        return returnValue;


                                    }
                                    // Removes the trailing comma. Only reached when the query
                                    // reported rows.
                                    saveorder = saveorder.Substring(0, saveorder.Length - 1);

                                    string hdcode = string.Empty;
                                    //获取合单单号
                                    string[] so_wcode = GetOrdercode_bz(p_warehousecode, DBNo);
                                    // As in outtype '3', a 'B' batch code and then a wave code are
                                    // reserved before the transaction starts.
                                    if (so_wcode[0] == "0")
                                    {
                                        hdcode = so_wcode[1];
                                    }
                                    else
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        returnValue[0] = "-1";
                                        returnValue[1] = "开始生成orderpoolbz,生成合单单号失败" + so_wcode[1];
                                        return returnValue;
                                    }
                                    //获取波次
                                    string[] so_waveno = GetWavecode(p_warehousecode, DBNo);
                                    if (so_waveno[0] == "0")
                                    {
                                        waveno = so_waveno[1];
                                    }
                                    else
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        conn.Close();
                                        returnValue[0] = "-1";
                                        returnValue[1] = "开始生成orderpoolbz,获取最大波次号失败" + so_waveno[1];
                                        return returnValue;
                                    }


                                    //开始处理
                                    connEx.BeginTraction();
                                    // Opens the batch header with ustatus '0' and the pair's
                                    // outtype, mtype and wave number.
                                    connEx.commandText = "insert into so_orderpoolbz_h (warehousecode,hdcode,cdate,ctime,ustatus,outtype,mtype,gather_waveno) values(" +
                                                         "'" + p_warehousecode + "','" + hdcode + "',convert(varchar(10),getdate(),120),convert(varchar(10),getdate(),8),'0','" + outtype + "','" + mtype + "','" + waveno + "')";
                                    connEx.ExecuteScalar();


                                    // The capped set of orders moves to status 'H' under the batch
                                    // code. Orders beyond the cap stay at '-'.
                                    connEx.commandText = "update so_order_h set hdcode = '" + hdcode + "',gather_waveno ='" + waveno + "',ustatus ='H' where warehousecode = '" + p_warehousecode + "' and ordercode in('" + saveorder.Replace(",", "','") + "') ";
                                    connEx.ExecuteScalar();
                                    connEx.commandText = "insert into so_order_finish(warehousecode,ordercode,status,remark,deliveryCode,deliveryName,AddDate) select warehousecode,ordercode,'2','您的订单已准备出库','','',getdate() from so_order_h where  ordercode in('" + saveorder.Replace(",", "','") + "') and warehousecode = '" + p_warehousecode + "'";
                                    connEx.ExecuteScalar();
                                    connEx.commandText = GetOrderOpationSQL_Where("so_order_h", "ordercode", " and ordercode in('" + saveorder.Replace(",", "','") + "') and warehousecode = '" + p_warehousecode + "'", "出库订单", "订单分析,播种拣选", userID, p_warehousecode);
                                    connEx.ExecuteScalar();


                                    #region 复制订单明显至拣货明显
                                    // Summed per item, owner and ERP warehouse across the capped
                                    // orders only.
                                    sql = " select b.invCode, sum(b.ordernum) as ordernum,  b.erp_corp,b.erp_warehouseid from so_order_h a with (READPAST),so_order_b b with (READPAST) where a.ordercode = b.ordercode "
                                         + " and a.ordercode in('" + saveorder.Replace(",", "','") + "') and  a.warehousecode ='" + p_warehousecode + "'  group by  b.invCode,b.erp_corp,b.erp_warehouseid";
                                    List<Hashtable> htNew = connEx.QueryData(sql);
                                    if (htNew == null)
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        conn.Close();
                                        returnValue[0] = "-1";
                                        returnValue[1] = "开始生成orderpoolbz,汇总出错,查询预处理订单" + sql;
                                        return returnValue;
                                    }
                                    if (htNew.Count == 0)
                                    {
                                    }
                                    else
                                    {
                                        foreach (Hashtable item in htNew)
                                        {
                                            Hashtable tempHashtableNew = item;
                                            string invcode = _pf.IfNull(tempHashtableNew["invCode"]);
                                            string ordernum = _pf.IfNull(tempHashtableNew["ordernum"]);
                                            string erp_corp = _pf.IfNull(tempHashtableNew["erp_corp"]);
                                            string erp_warehouseid = _pf.IfNull(tempHashtableNew["erp_warehouseid"]);
                                            string so_orderpool_b_ID = string.Empty;

                                            // Outtype '2' batch lines are all written with clflag
                                            // 'Y', regardless of the source lines' clflag.
                                            connEx.commandText = "set nocount on;insert into so_orderpoolbz_b(hdcode,invcode,ordernum,erp_corp,erp_warehouseid,clflag)"
                                                                 + "values('" + hdcode + "','" + invcode + "'," + ordernum + ",'" + erp_corp + "','" + erp_warehouseid + "','Y') ;select @@IDENTITY as ID ";
                                            return_sqlData = _WMSService._QueryData(connEx.commandText, connEx);
                                            if (return_sqlData[0, 0] == "0")
                                            {
                                                so_orderpool_b_ID = return_sqlData[1, 0];
                                            }


                                            // Links every source line of the capped orders with
                                            // the same item, owner and ERP warehouse to this batch
                                            // line.
                                            connEx.commandText = "update so_order_b set hdcodeb_ID =" + so_orderpool_b_ID
                                            + " where ordercode in('" + saveorder.Replace(",", "','") + "')"
                                            + " and invcode ='" + invcode + "' and erp_corp = '" + erp_corp + "' and erp_warehouseid = '" + erp_warehouseid + "'";


                                            connEx.ExecuteScalar();
                                        }
                                    }
                                    #endregion



                                    // Commits the batch. Any exception before this point reaches
                                    // the outer catch without a local rollback call.
                                    connEx.Commit();
                                    #endregion
                                }

                                // Outtype '4': the order count is capped by the sowing positions
                                // of one sowing area. Orders with no clflag 'Y' line are added
                                // without a cap.
                                if (outtype.Equals("4"))//定位播种
                                {
                                    #region 定位播种处理
                                    string type = " ";

                                    // Areas with bztype '2' serve mtype '2', and bztype '1' areas
                                    // serve every other mtype. The first matching bd_bzareainfo
                                    // row gives the area used.
                                    if (mtype.Equals("2"))
                                    {
                                        type = " and bztype ='2'";
                                    }
                                    else
                                    {
                                        type = " and bztype ='1'";
                                    }
                                    sql = "select top 1 bzareaID from bd_bzareainfo where warehousecode ='" + p_warehousecode + "'" + type;
                                    string[,] warenums = _WMSService._QueryData(sql, DBNo);
                                    if (warenums[0, 0].Equals("-1"))
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        returnValue[0] = "-1";
                                        returnValue[1] = "查询播种区,获取播种区失败：" + warenums[0, 1];
                                        return returnValue;
                                    }
                                    // No area of the required type stops the run with
                                    // Public_NoBLArea.
                                    if (warenums[0, 0].Equals("1"))
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        returnValue[0] = "1";
                                        returnValue[1] = GetPointInfo("Public_NoBLArea", Language, DBNo);
                                        return returnValue;
                                    }
                                    string area = warenums[1, 0];

                                    // Counts sowing positions in the chosen area to cap the batch.
                                    // Zero positions stops the run with Public_NoBZstorage.
                                    sql = "select count(*) from bd_bzwareinfo where warehousecode ='" + p_warehousecode + "' and bzareaID = '" + area + "'";
                                    string[,] bz = _WMSService._QueryData(sql, DBNo);
                                    if (bz[0, 0].Equals("-1"))
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        returnValue[0] = "-1";
                                        returnValue[1] = "根据可用播种位数量处理相应订单,获取播种位数量失败：" + bz[0, 1] + "  " + sql;
                                        return returnValue;
                                    }
                                    if (bz[0, 0].Equals("1"))
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        returnValue[0] = "1";
                                        returnValue[1] = GetPointInfo("Public_NoBZstorage", Language, DBNo);
                                        return returnValue;
                                    }
                                    c001 = bz[1, 0];

                                    if (int.Parse(c001) == 0)
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        returnValue[0] = "1";
                                        returnValue[1] = GetPointInfo("Public_NoBZstorage", Language, DBNo);
                                        return returnValue;
                                    }

                                    string saveorder = string.Empty;
                                    // Orders with at least one clflag 'Y' line are capped at the
                                    // position count. The next query adds the orders without one,
                                    // with no cap. Example: 10 positions, 15 orders with 'Y' lines
                                    // and 7 without give a batch of 10 + 7 = 17 orders.
                                    sql = " select distinct top (cast('" + c001 + "' as int)) a.ordercode from so_order_h a with (READPAST),so_order_b b with (READPAST) where a.ordercode  = b.ordercode and a.warehousecode = '" + p_warehousecode + "' and a.ustatus ='-' and a.outtype ='" + outtype + "' and a.mtype ='" + mtype + "' and b.clflag ='Y' ";
                                    string[,] ordercodeb2b = _WMSService._QueryData(sql, DBNo);
                                    if (ordercodeb2b[0, 0].Equals("0"))
                                    {
                                        for (int i = 1; i < ordercodeb2b.GetLength(0); i++)
                                        {
                                            saveorder = saveorder + ordercodeb2b[i, 0] + ",";
                                        }
                                    }
                                    else if (ordercodeb2b[0, 0].Equals("-1"))
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        returnValue[0] = "-1";
                                        returnValue[1] = "开始生成orderpoolbz,获取订单单号出错：" + ordercodeb2b[0, 1] + " 语句：" + sql;
                                        return returnValue;
                                    }



                                    // The NOT IN subquery lists every '-' order of the pair that
                                    // has a 'Y' line. That includes capped-out ones, so those
                                    // remain at '-' instead of being added here.
                                    sql = " select distinct ordercode from so_order_h with (READPAST) where warehousecode = '" + p_warehousecode + "' and ustatus ='-' and outtype ='" + outtype + "' and mtype ='" + mtype + "' and ordercode not in("
                                        + "select a.ordercode from so_order_h  a,so_order_b b where  a.ordercode = b.ordercode and  a.warehousecode = '" + p_warehousecode + "' and a.ustatus ='-' and a.outtype ='" + outtype + "' and a.mtype ='" + mtype + "' and b.clflag ='Y' ) ";
                                    string[,] ordercodeb2c = _WMSService._QueryData(sql, DBNo);
                                    // Appends to the same comma list as the capped query. The two
                                    // result sets cannot overlap because of the NOT IN condition.
                                    if (ordercodeb2c[0, 0].Equals("0"))
                                    {
                                        for (int i = 1; i < ordercodeb2c.GetLength(0); i++)
                                        {
                                            saveorder = saveorder + ordercodeb2c[i, 0] + ",";
                                        }
                                    }
                                    else if (ordercodeb2c[0, 0].Equals("-1"))
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        returnValue[0] = "-1";
                                        returnValue[1] = "开始生成orderpoolbz,根据客户获取订单单号出错：" + ordercodeb2c[0, 1] + " 语句：" + sql;
                                        return returnValue;
                                    }
                                    // Both queries returning nothing ends the run with status "0",
                                    // leaving later mtype/outtype pairs for another run.
                                    if (saveorder.Length == 0)
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        returnValue[0] = "0";
                                        returnValue[1] = "汇总完成";
                                        return returnValue;
                                    }
                                    // Removes the trailing comma from the combined list, which
                                    // holds at least one code at this point.
                                    saveorder = saveorder.Substring(0, saveorder.Length - 1);

                                    string hdcode = string.Empty;
                                    //获取合单单号
                                    string[] so_wcode = GetOrdercode_bz(p_warehousecode, DBNo);
                                    // Reserves the 'B' batch code and then the wave code before
                                    // the transaction starts.
                                    if (so_wcode[0] == "0")
                                    {
                                        hdcode = so_wcode[1];
                                    }
                                    else
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        returnValue[0] = "-1";
                                        returnValue[1] = "开始生成orderpoolbz,生成合单单号失败" + so_wcode[1];
                                        return returnValue;
                                    }
                                    //获取波次
                                    string[] so_waveno = GetWavecode(p_warehousecode, DBNo);
                                    if (so_waveno[0] == "0")
                                    {
                                        waveno = so_waveno[1];
                                    }
                                    else
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        conn.Close();
                                        returnValue[0] = "-1";
                                        returnValue[1] = "开始生成orderpoolbz,获取最大波次号失败" + so_waveno[1];
                                        return returnValue;
                                    }


                                    //开始处理
                                    connEx.BeginTraction();
                                    // Same header as outtype '2', with the mtype and outtype
                                    // columns listed in the other order.
                                    connEx.commandText = "insert into so_orderpoolbz_h (warehousecode,hdcode,cdate,ctime,ustatus,mtype,outtype,gather_waveno) values(" +
                                                         "'" + p_warehousecode + "','" + hdcode + "',convert(varchar(10),getdate(),120),convert(varchar(10),getdate(),8),'0','" + mtype + "','" + outtype + "','" + waveno + "')";
                                    connEx.ExecuteScalar();


                                    connEx.commandText = "update so_order_h set hdcode = '" + hdcode + "',gather_waveno='" + waveno + "',ustatus ='H' where warehousecode = '" + p_warehousecode + "' and ordercode in('" + saveorder.Replace(",", "','") + "') ";
                                    connEx.ExecuteScalar();
                                    connEx.commandText = "insert into so_order_finish(warehousecode,ordercode,status,remark,deliveryCode,deliveryName,AddDate) select warehousecode,ordercode,'2','您的订单已准备出库','','',getdate() from so_order_h where  ordercode in('" + saveorder.Replace(",", "','") + "') and warehousecode = '" + p_warehousecode + "'";
                                    connEx.ExecuteScalar();
                                    connEx.commandText = GetOrderOpationSQL_Where("so_order_h", "ordercode", " and ordercode in('" + saveorder.Replace(",", "','") + "') and warehousecode = '" + p_warehousecode + "'", "出库订单", "订单分析,播种拣选", userID, p_warehousecode);
                                    connEx.ExecuteScalar();


                                    #region 复制订单明显至拣货明显
                                    // Here clflag is part of the grouping. An item with both 'Y'
                                    // and 'N' lines therefore yields two batch lines.
                                    sql = " select b.invCode, sum(b.ordernum) as ordernum,  b.erp_corp,b.erp_warehouseid,clflag from so_order_h a with (READPAST),so_order_b b with (READPAST) where a.ordercode = b.ordercode "
                                         + " and a.ordercode in('" + saveorder.Replace(",", "','") + "') and  a.warehousecode ='" + p_warehousecode + "'  group by  b.invCode,b.erp_corp,b.erp_warehouseid,clflag";
                                    List<Hashtable> htNew = connEx.QueryData(sql);
                                    if (htNew == null)
                                    {
                                        conn.Close();
                                        SetLock(p_warehousecode, false, DBNo);
                                        returnValue[0] = "-1";
                                        returnValue[1] = "开始生成orderpoolbz,汇总出错,查询预处理订单" + sql;
                                        return returnValue;
                                    }
                                    if (htNew.Count == 0)
                                    {
                                    }
                                    else
                                    {
                                        foreach (Hashtable item in htNew)
                                        {
                                            Hashtable tempHashtableNew = item;
                                            string invcode = _pf.IfNull(tempHashtableNew["invCode"]);
                                            string ordernum = _pf.IfNull(tempHashtableNew["ordernum"]);
                                            string erp_corp = _pf.IfNull(tempHashtableNew["erp_corp"]);
                                            string erp_warehouseid = _pf.IfNull(tempHashtableNew["erp_warehouseid"]);
                                            string clflag = _pf.IfNull(tempHashtableNew["clflag"]);
                                            string so_orderpool_b_ID = string.Empty;

                                            // Stores the group's clflag on the batch line, unlike
                                            // outtypes '2' and '3', which write a fixed value.
                                            connEx.commandText = "set nocount on;insert into so_orderpoolbz_b(hdcode,invcode,ordernum,erp_corp,erp_warehouseid,clflag)"
                                                                 + "values('" + hdcode + "','" + invcode + "'," + ordernum + ",'" + erp_corp + "','" + erp_warehouseid + "','" + clflag + "') ;select @@IDENTITY as ID ";
                                            return_sqlData = _WMSService._QueryData(connEx.commandText, connEx);
                                            if (return_sqlData[0, 0] == "0")
                                            {
                                                so_orderpool_b_ID = return_sqlData[1, 0];
                                            }


                                            // The back-link also matches on clflag, so each source
                                            // line points at the batch line of its own flag.
                                            connEx.commandText = "update so_order_b set hdcodeb_ID =" + so_orderpool_b_ID
                                            + " where ordercode in('" + saveorder.Replace(",", "','") + "')"
                                            + " and invcode ='" + invcode + "' and erp_corp = '" + erp_corp + "' and erp_warehouseid = '" + erp_warehouseid + "' and clflag ='" + clflag + "'";


                                            connEx.ExecuteScalar();
                                        }
                                    }
                                    #endregion



                                    // Commits the positioned sowing batch for this pair.
                                    connEx.Commit();
                                    #endregion
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches anything not handled inside, including exceptions from the sowing
                // branches, which have no catch of their own. It releases the lock and logs the
                // throwing line. Pools and batches committed before the exception stay in place.
                SetLock(p_warehousecode, false, DBNo);
                returnValue[0] = "-1";
                returnValue[1] = "生成orderpoolbz,汇总失败";
                InLog("生成orderpoolbz,汇总失败", getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, "", DBNo);
                return returnValue;
            }
            #endregion

            #region 结束

            // Normal end after all mtype/outtype pairs: the lock is released and "0" is reported.
            SetLock(p_warehousecode, false, DBNo);
            returnValue[0] = "0";
            returnValue[1] = "汇总成功";
            return returnValue;
            #endregion
        }

        #region 方法
        /// <summary>
        /// 获取最大波次号
        /// </summary>
        /// <param name="p_warehousecode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetWavecode(string p_warehousecode, string DBNo)
        {
            // Builds and reserves the next wave code: warehouse code + yyyymmdd from the database
            // clock + a five-digit serial that restarts each day. Returns ["0", code] or ["-1",
            // message]. The serial is read back from position 11 of the last code stored today.
            // That lines up only with a two-character warehouse code (2 + 8 = 10 characters before
            // it).
            string[] returnvalue = new string[2];
            string sqlDate = string.Empty;

            #region 获取年月日(20171121)
            // The date comes from the database server (style 112, yyyymmdd), the same clock that
            // fills dodate below, so code date and row date agree.
            string sql = "select  CONVERT(varchar(8), GETDATE(), 112)";
            string[,] getDateYMDValue = _WMSService._QueryData(sql, DBNo);
            if (getDateYMDValue[0, 0] == "0")
            {
                sqlDate = getDateYMDValue[1, 0];
            }

            else if (getDateYMDValue[0, 0] == "-1")
            {
                returnvalue[0] = "-1";
                returnvalue[1] = "GetWavecode,汇总失败,生成波次1出错:" + getDateYMDValue[0, 1];
                return returnvalue;
            }
            #endregion
            #region  //获取最后生成的5位流水号
            string datesPoint = string.Empty;
            // Takes the highest code stored today for this warehouse. Descending text order finds
            // the latest serial because all of today's codes share one prefix and a fixed-width
            // serial.
            sql = "select top 1 isnull((substring(wavecode,11,5)) ,'0') from so_gather_waveno where warehousecode = '" + p_warehousecode + "' and dodate =convert(varchar(10),getdate(),120) order by wavecode desc";
            string[,] wavenum = _WMSService._QueryData(sql, DBNo);
            if (wavenum[0, 0] == "0")
            {
                // Adding 100001 both increments and zero-pads. Last serial 00042 gives 42 + 100001
                // = 100043, and dropping the first digit leaves 00043. After 99999 the sum is
                // 200000, which leaves 00000.
                datesPoint = wavenum[1, 0];
                //转int类型
                int Numdate = System.Convert.ToInt32(datesPoint);
                Numdate = Numdate + 100001;
                //转string类型
                datesPoint = System.Convert.ToString(Numdate).Substring(1, 5);
            }
            else if (wavenum[0, 0] == "1")
            {
                // No code stored today yet, so the day's serial starts at 00001.
                datesPoint = "00001";
            }
            else if (wavenum[0, 0] == "-1")
            {
                returnvalue[0] = "-1";
                returnvalue[1] = "GetWavecode,汇总失败,生成波次2出错:" + wavenum[0, 1];
                return returnvalue;
            }

            #endregion

            #region 获取波次号
            // Example: a two-character warehouse code W1 and serial 00043 give W1 + yyyymmdd +
            // 00043, a code of 15 characters.
            string wavecode = p_warehousecode.Trim() + sqlDate.Trim() + datesPoint.Trim();
            #endregion

            #region 保存波次号
            // Inserting the code is what reserves it. The next call reads it back as the latest
            // serial. Any reply other than "-1" is treated as success.
            sql = "insert into so_gather_waveno (warehousecode,wavecode,dodate) values('" + p_warehousecode + "','" + wavecode + "',convert(varchar(10),getdate(),120))";
            string[] inserwavecode = _WMSService.ExecSQL(sql, DBNo);
            if (inserwavecode[0] == "0")
            {
            }
            else if (inserwavecode[0] == "-1")
            {
                returnvalue[0] = "-1";
                returnvalue[1] = "GetWavecode,汇总失败,生成单号3出错:" + inserwavecode[1];
                return returnvalue;
            }
            #endregion

            //返回结果集
            returnvalue[0] = "0";
            // Callers read element 0 as the status and element 1 as the code to store in
            // gather_waveno.
            returnvalue[1] = wavecode;
            return returnvalue;
        }
        /// <summary>
        /// 获取最大出库单号
        /// </summary>
        /// <param name="p_warehousecode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetOrdercode(string p_warehousecode, string DBNo)
        {
            // Issues merged-pool codes by the same scheme as GetWavecode: 'Z' + warehouse code +
            // yyyymmdd + five-digit daily serial, recorded in so_orderpool_ordercode. Returns
            // ["0", code] or ["-1", message].
            string[] returnvalue = new string[2];
            string sqlDate = string.Empty;

            #region 获取年月日(20171121)
            string sql = "select  CONVERT(varchar(8), GETDATE(), 112)";
            string[,] getDateYMDValue = _WMSService._QueryData(sql, DBNo);
            if (getDateYMDValue[0, 0] == "0")
            {
                sqlDate = getDateYMDValue[1, 0];
            }
            else if (getDateYMDValue[0, 0] == "-1")
            {
                returnvalue[0] = "-1";
                returnvalue[1] = "GetOrdercode,汇总失败,生成单号1出错:" + getDateYMDValue[0, 1];
                return returnvalue;
            }
            #endregion

            #region  获取最后生成的5位流水号
            string datesPoint = string.Empty;
            // The serial is read from position 12, one further than in GetWavecode because of the
            // prefix letter. It lines up with the serial only for a two-character warehouse code
            // (1 + 2 + 8 = 11 characters before it).
            sql = "select top 1 isnull((substring(ordercode,12,5)) ,'0') from so_orderpool_ordercode where warehousecode = '" + p_warehousecode + "' and orderdate =convert(varchar(10),getdate(),120) order by ordercode desc";
            string[,] orderpoolcodenum = _WMSService._QueryData(sql, DBNo);
            if (orderpoolcodenum[0, 0] == "0")
            {
                datesPoint = orderpoolcodenum[1, 0];
                //转int类型
                int Numdate = System.Convert.ToInt32(datesPoint);
                // Same increment-and-pad step: last serial 00099 gives 99 + 100001 = 100100, and
                // dropping the first digit leaves 00100.
                Numdate = Numdate + 100001;
                //转string类型
                datesPoint = System.Convert.ToString(Numdate).Substring(1, 5);
            }
            else if (orderpoolcodenum[0, 0] == "1")
            {
                datesPoint = "00001";
            }
            else if (orderpoolcodenum[0, 0] == "-1")
            {
                returnvalue[0] = "-1";
                returnvalue[1] = "GetOrdercode,汇总失败,生成单号2出错:" + orderpoolcodenum[0, 1];
                return returnvalue;
            }

            #endregion

            #region 获取出库单号
            // The 'Z' prefix distinguishes these pool codes from the order codes used as one-order
            // pool codes and from the 'B' sowing batch codes.
            string ordercode = "Z" + p_warehousecode.Trim() + sqlDate.Trim() + datesPoint.Trim();
            #endregion

            #region 保存出库单号
            // Recording the code reserves it, so the next call of the day moves on to the
            // following serial.
            sql = "insert into so_orderpool_ordercode (warehousecode,ordercode,orderdate) values('" + p_warehousecode + "','" + ordercode + "',convert(varchar(10),getdate(),120))";
            string[] insertordercode = _WMSService.ExecSQL(sql, DBNo);
            if (insertordercode[0] == "0")
            {
            }
            else if (insertordercode[0] == "-1")
            {
                returnvalue[0] = "-1";
                returnvalue[1] = "GetOrdercode,汇总失败,生成单号3出错:" + insertordercode[1];
                return returnvalue;
            }
            #endregion

            //返回结果集
            returnvalue[0] = "0";
            returnvalue[1] = ordercode;
            return returnvalue;
        }
        /// <summary>
        /// 获取最大播种合单单号
        /// </summary>
        /// <param name="p_warehousecode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetOrdercode_bz(string p_warehousecode, string DBNo)
        {
            // Issues sowing-batch codes: 'B' + warehouse code + yyyymmdd + five-digit daily
            // serial, recorded in so_orderpoolbz_ordercode. Returns ["0", code] or ["-1",
            // message].
            string[] returnvalue = new string[2];
            string sqlDate = string.Empty;

            #region 获取年月日(20171121)

            string sql = "select  CONVERT(varchar(8), GETDATE(), 112)";
            string[,] getDateYMDValue = _WMSService._QueryData(sql, DBNo);
            if (getDateYMDValue[0, 0] == "0")
            {
                sqlDate = getDateYMDValue[1, 0];
            }

            else if (getDateYMDValue[0, 0] == "-1")
            {
                returnvalue[0] = "-1";
                returnvalue[1] = "GetOrdercode_bz,汇总失败,生成播种合单单号1出错:" + getDateYMDValue[0, 1];
                return returnvalue;
            }
            #endregion

            #region  获取最后生成的5位流水号
            string datesPoint = string.Empty;
            // As in GetOrdercode, the serial sits at position 12 after a one-letter prefix, a
            // two-character warehouse code and the date.
            sql = "select top 1 isnull((substring(ordercode,12,5)) ,'0') from so_orderpoolbz_ordercode where warehousecode = '" + p_warehousecode + "' and orderdate =convert(varchar(10),getdate(),120) order by ordercode desc";
            string[,] orderpoolcodenum = _WMSService._QueryData(sql, DBNo);
            if (orderpoolcodenum[0, 0] == "0")
            {
                datesPoint = orderpoolcodenum[1, 0];
                //转int类型
                int Numdate = System.Convert.ToInt32(datesPoint);
                // Same step as the other code helpers: the last serial plus 100001, without its
                // leading digit, is the next zero-padded serial.
                Numdate = Numdate + 100001;
                //转string类型
                datesPoint = System.Convert.ToString(Numdate).Substring(1, 5);
            }
            else if (orderpoolcodenum[0, 0] == "1")
            {
                datesPoint = "00001";
            }
            else if (orderpoolcodenum[0, 0] == "-1")
            {
                returnvalue[0] = "-1";
                returnvalue[1] = "GetOrdercode_bz,汇总失败,生成播种合单2出错:" + orderpoolcodenum[0, 1];
                return returnvalue;
            }
            #endregion

            #region 获取播种合单单号
            // Builds the code from the field this.p_warehousecode, which DoHZ sets, while the
            // lookup and the insert use the parameter. The two agree when DoHZ has run on this
            // instance for the same warehouse, as it has for the calls made from DoHZ.
            string ordercode = "B" + this.p_warehousecode.Trim() + sqlDate.Trim() + datesPoint.Trim();
            #endregion

            #region 保存播种订单单号
            // Stores the code under the parameter's warehouse, so the next call for that warehouse
            // reads this serial back.
            sql = "insert into so_orderpoolbz_ordercode (warehousecode,ordercode,orderdate) values('" + p_warehousecode + "','" + ordercode + "',convert(varchar(10),getdate(),120))";
            string[] insertordercode = _WMSService.ExecSQL(sql, DBNo);
            if (insertordercode[0] == "0")
            {
            }
            else if (insertordercode[0] == "-1")
            {
                returnvalue[0] = "-1";
                returnvalue[1] = "GetOrdercode_bz,汇总失败,生成播种合单3出错:" + insertordercode[1];
                return returnvalue;
            }
            #endregion

            //返回结果集
            returnvalue[0] = "0";
            returnvalue[1] = ordercode;
            return returnvalue;
        }

        #endregion
        /// <summary>
        /// Writes one row to log1 holding fl and the database's current time. The ExecSQL reply is
        /// kept in a local variable and not checked.
        /// </summary>
        public void aa(string DBNo, int fl)
        {
            string insertay = "insert into log1(fl,aa) values(" + fl + ",getdate())";
            string[] returnut = _WMSService.ExecSQL(insertay, DBNo);
        }
    }
}
