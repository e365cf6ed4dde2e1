/*
 * Turns merged sowing-order headers in one warehouse into pick tasks and returns a two-element
 * string array: element 0 is a status code and element 1 is a message or value. DoHZ checks the
 * sm_hzlock row and takes the warehouse lock, marks the matching unprocessed headers '-', and then
 * handles every '-' header in its own transaction. For each detail line it splits the quantity
 * into whole cases and single pieces, and CreateTask reserves each part against stock in the order
 * set by the strategy codes. A line that cannot be met either queues replenishment or
 * stock-shortage updates, which roll the header back and apply only those updates, or is written
 * as a shortage. After the loop a replenishment order is generated and the lock is released; the
 * expiry, stock and task helpers read the p_ and s0xx fields that DoHZ fills, so they depend on it
 * having run first.
 */
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Collections.Generic;
using System.Collections;
using System.Data.Odbc;
using System;
using System.Web.Services;
using System.Web;

namespace WMSService.HZ.出库.任务汇总
{
    /// <summary>
    /// Inherits the lock, logging, translation, strategy and inventory helpers (SetLock, InLog,
    /// GetPointInfo, GetSm_StrategyInfoNew, GetInventoryInfo and the dictionaries they feed) from
    /// HzTemplet, and keeps per-run state in instance fields, so one instance serves one DoHZ run
    /// at a time.
    /// </summary>
    public class create_picktask_all : HzTemplet
    {
        /// <summary>
        /// Passed to getErrorRowNow together with the exception stack trace whenever a caught
        /// exception is logged through InLog.
        /// </summary>
        string FileName = "create_picktask_all.cs";
        string _sqlConditon = string.Empty;
        /// <summary>
        /// 初始化（状态为已启用的）任务状态
        /// </summary>
        string taskstatus = "P";
        string s001 = string.Empty;
        /// <summary>
        /// Filled from strategies 002 and 005 once per DoHZ call, before any header is processed;
        /// if either lookup fails, the lock is released and that lookup's own result is returned.
        /// </summary>
        string s002 = string.Empty;
        string s005 = string.Empty;
        /// <summary>
        /// s007, s011 and s023 are reloaded from the owner's strategy for every detail line and
        /// fall back to "0" when blank; s007 and s011 choose the stock sort order in CreateTask,
        /// and s023 gates the replenishment check on leftover pieces.
        /// </summary>
        string s007 = string.Empty;
        string s011 = string.Empty; 
        string s023 = string.Empty;
        string s025 = string.Empty;
        /// <summary>
        /// Mirrors of the DoHZ parameters; CheckOutDay, GetSubscribeQty, GetSafetyQty and
        /// CreateTask read p_warehousecode from here rather than taking it as an argument.
        /// </summary>
        string p_warehousecode = string.Empty;
        string p_ownercode = string.Empty;
        string p_custcode = string.Empty;
        string p_groupcode = string.Empty;
        string p_ordercode = string.Empty;
        string p_orderdate = string.Empty;
        string p_prearrivaldate = string.Empty;
        string p_billtype = string.Empty;
        string p_weekday = string.Empty;
        string p_isurgent = string.Empty;
        string p_sqlwhere = string.Empty;
        string p_strtype = string.Empty;
        string p_strinfo = string.Empty;
        string p_hztype = string.Empty;
        string p_rehztype = string.Empty;

        #region 任务汇总
        /// <summary>
        /// 播种单品汇总任务
        /// </summary>
        public string[] DoHZ(string p_warehousecode, 
            string p_ownercode,
            string p_custcode,
            string p_groupcode,
            string p_ordercode,
            string p_orderdate,
            string p_prearrivaldate,
            string p_billtype,
            string p_weekday,
            string p_isurgent,
            string p_sqlwhere,
            string p_strtype,
            string p_strinfo,
            string p_hztype,
            string p_rehztype, 
            string DBNo,
            string Language,
            string UserID)
        {
            // Result pair used throughout: "0" success, "1" a translated business message, "2" a
            // run already in progress, "-1" an error text that usually carries the SQL that
            // failed.
            string[] str_return = new string[2];
            //方便内部函数使用外部参数
            this.p_warehousecode=p_warehousecode;
            // These copies must be made before any helper runs, because the helpers read the
            // fields; p_rehztype is later defaulted only through the parameter, so the field keeps
            // the caller's value.
            this.p_ownercode=p_ownercode;
            this.p_custcode=p_custcode;
            this.p_groupcode=p_groupcode;
            this.p_ordercode=p_ordercode;
            this.p_orderdate=p_orderdate;
            this.p_prearrivaldate=p_prearrivaldate;
            this.p_billtype=p_billtype;
            this.p_weekday=p_weekday;
            this.p_isurgent=p_isurgent;
            this.p_sqlwhere=p_sqlwhere;
            this.p_strtype=p_strtype;
            this.p_strinfo=p_strinfo;
            this.p_hztype=p_hztype;
            this.p_rehztype=p_rehztype;

            string sql = string.Empty;
            string retStr = string.Empty;
            long currentRandom = HzTemplet.GetRandom();     //记录随机数

            string currentRandomStr = currentRandom.ToString();     //记录随机数（string）

            //加锁类型
            lockNum = "07";         //订单预处理锁定信息，已订单池合单表仓库号作为锁的排他控制

            // iIsFullRetry is reset for each detail line and set to 1 when replenishment can cover
            // the leftover; it then selects the replenishment branch instead of the shortage
            // branch for that line.
            int iIsFullRetry = 0;
            int sIsShortRetry = 0;
            
            // Per-header outcome flags, reset at the start of each header: isReStock means some
            // line needs replenishment, and isReStockGoods means some line waits on inbound,
            // receipt or frozen stock. The pair selects one of four endings after all lines are
            // processed.
            int isReStock = 0;
            int isReStockGoods = 0;

            _DBNo = DBNo;

            string mSql = string.Empty;
            string is_runing = "N";             //记录hz_lock表中的is_runing
            string err_str = string.Empty;

            // Available quantity summed from wh_stock for the safety-stock cap; assigned only
            // inside that check.
            decimal sub;             //预约库存

            // Exceptions that escape the inner handlers end here; the error is logged and control
            // falls through to the lock release and return at the end of the method.
            try
            {
                //检查更新标识

                mSql = "select status from sm_hzlock where lockcode ='07' and warehousecode ='" + p_warehousecode + "' ";
                // _QueryData returns a grid whose cell [0,0] is the status: "0" means rows were
                // found starting at row 1, "1" means no rows, and "-1" means an error, with the
                // message in [0,1].
                string[,] strReturn = _WMSService._QueryData(mSql, DBNo);

                // A missing sm_hzlock row for lock code 07 and this warehouse stops the run before
                // any lock is taken.
                if (strReturn[0, 0] == "1")
                {
                    //不存在记录
                    //获取错误信息翻译值
                    str_return[0] = "1";
                    str_return[1] = GetPointInfo("Sys_BZTaskHZ_NoLock", Language, DBNo); ;
                    return str_return;
                }
                else if (strReturn[0, 0] == "-1")
                {
                    str_return[0] = "-1";
                    str_return[1] = "查询播种出库任务汇总的汇总控制状态出错,原因:" + strReturn[0, 1] + " sql语句" + mSql;
                    return str_return;
                }
                else
                {
                    // The is_runing value is read from the first data row; "Y" means another
                    // summary is still marked as running, and the call returns "2".
                    is_runing = strReturn[1, 0];
                    if (is_runing == "Y")
                    {
                        //翻译 “系统提示：上一次汇总还未结束，请稍后再进行汇总。”
                        str_return[0] = "2";
                        str_return[1] = GetPointInfo("Sys_IsRunning", Language, DBNo);
                        return str_return;
                    }
                    else
                    {
                        //校验仓库条件锁定状态
                        string[] str_check_lock = SetLock(p_warehousecode, true, DBNo);
                        // Any non-"0" result from taking the lock is returned unchanged; from this
                        // point on, every exit path has to call SetLock with false.
                        if (str_check_lock[0] != "0")
                        {
                            return str_check_lock;
                        }

                        // The empty-warehouse check comes after the lock is taken, so this branch
                        // releases the lock before it returns.
                        if (p_warehousecode == string.Empty)
                        {
                            SetLock(p_warehousecode, false, DBNo);
                            str_return[0] = "1";
                            str_return[1] = GetPointInfo("Public_WarehouseCodeNotEmpty", Language, DBNo);
                            return str_return;
                        }
                        //固定播种出库订单的单品的出库策略为002-FIFO
                        string[] strReturn002 = GetSm_StrategyInfoNew_Only(p_warehousecode, "002", DBNo, Language);
                        // Each strategy lookup that fails releases the lock and returns the
                        // lookup's own result pair.
                        if (strReturn002[0] != "0")
                        {
                            SetLock(p_warehousecode, false, DBNo);
                            return strReturn002;
                        }
                        s002 = strReturn002[1];
                        string[] strReturn005 = GetSm_StrategyInfoNew_Only(p_warehousecode, "005", DBNo, Language);
                        if (strReturn005[0] != "0")
                        {
                            SetLock(p_warehousecode, false, DBNo);
                            return strReturn005;
                        }
                        s005 = strReturn005[1];

                        // Builds the filter that the pre-processing update below embeds; the
                        // warehouse, owner, order code and order date values have single quotes
                        // doubled, and blank optional values add no condition.
                        sql = " and so_orderpoolbz_h.warehouseCode ='" + p_warehousecode.Replace("'", "''") + "' ";

                        if (p_ownercode.Trim().Length > 0)
                        {
                            sql = sql + " and so_orderpoolbz_b.erp_corp ='" + p_ownercode.Replace("'", "''") + "' ";
                        }

                        if (p_ordercode.Trim().Length > 0)
                        {
                            sql = sql + " and so_orderpoolbz_h.hdcode = '" + p_ordercode.Replace("'", "''") + "' ";
                        }

                        if (p_orderdate.Trim().Length > 0)
                        {
                            sql = sql + " and so_orderpoolbz_h.cdate = '" + p_orderdate.Replace("'", "''") + "' ";
                        }
                        // Limits the run to the header codes in p_strinfo as formatted by SqlList;
                        // this condition is always added, even when p_strinfo is blank.
                        sql = sql + " and so_orderpoolbz_h.hdcode in ('" + SqlList(p_strinfo) + "')";

                        // p_sqlwhere is appended verbatim after the other conditions, so a
                        // non-empty value must itself begin with a connector such as " and".
                        sql += p_sqlwhere.Trim();

                        // A blank p_rehztype becomes "N"; only the parameter changes, not the
                        // field.
                        if (p_rehztype.Trim().Length == 0)
                        {
                            p_rehztype = "N";
                        }
                        string gather_waveno = string.Empty;    //从task_pick_h查询最大值获得的波次号

                        // Marks headers that have at least one detail row matching the filter and
                        // are still at status '0' as '-', stamping hz_date (style 121, first 10
                        // characters, yyyy-mm-dd) and hz_time (style 8, hh:mi:ss). Only these '-'
                        // rows are processed further.
                        sql = " update so_orderpoolbz_h set ustatus ='-'," +   //订单状态，0未订单预处理 "-"已合单预处理 ，H已处理生成拣选表 ，C正常关单 ，R已分配播种位R1/n实际#播种位已分配  D/n已分配波次（REDIS中判断） Z异常关单
                        "hz_date = convert(varchar(10),getdate(),121), hz_time = convert(varchar(10),getdate(),8) where hdcode in( " +
                       " select distinct so_orderpoolbz_h.hdcode from so_orderpoolbz_h,so_orderpoolbz_b " +
                       " where so_orderpoolbz_h.hdcode = so_orderpoolbz_b.hdcode  and warehousecode = '" + p_warehousecode + "' and ustatus ='0'" + sql + " ) ";                //订单状态，0未订单预处理 "-"已合单预处理 H已处理生成拣选表

                        // The update runs outside any transaction; if it fails, the lock is
                        // released and the failing SQL is returned.
                        string[] strReturn_PP = _WMSService.ExecSQL(sql, DBNo);
                        if (strReturn_PP[0].Equals("-1"))
                        {
                            SetLock(p_warehousecode, false, DBNo);
                            str_return[0] = "-1";
                            str_return[1] = "create_picktask_all.DoHZ,播种任务汇总，订单预处理失败：" + strReturn_PP[1] + " sql语句" + sql;
                            return str_return;
                        }

                        // Selects every header in the warehouse at '-', ordered by hdcode, so
                        // headers left at '-' by an earlier run are processed again alongside the
                        // ones just marked.
                        sql = " select  hdcode,mtype,outtype,gather_waveno from so_orderpoolbz_h " +
                              "  where warehouseCode='" + p_warehousecode + "' and ustatus='-'  order by hdcode  ";

                        //查询出所有的合单订单
                        OdbcConnection connection = _WMSService.OpenConnection(_DBNo);

                        try
                        {
                            // When OpenConnection gives null, the whole allocation block is
                            // skipped and control goes straight to the replenishment-order step.
                            if (connection != null)
                            {
                                connection.Open();
                                OdbcConnEx odbcConnEx = new OdbcConnEx(connection);
                                try
                                {
                                    // QueryData returns null on failure and an empty list when
                                    // nothing matches; the two cases lead to "-1" and to the
                                    // translated "no data" message.
                                    List<Hashtable> list_hdcode_soorderpool = odbcConnEx.QueryData(sql);
                                    if (list_hdcode_soorderpool == null)
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        connection.Close();
                                        str_return[0] = "-1";
                                        str_return[1] = "create_picktask_all.DoHZ,播种任务汇总，查询预处理订单(状态为【-】)失败" + sql;
                                        return str_return;
                                    }
                                    else
                                    {
                                        if (list_hdcode_soorderpool.Count == 0)
                                        {
                                            SetLock(p_warehousecode, false, DBNo);
                                            connection.Close();
                                            str_return[0] = "1";
                                            str_return[1] = GetPointInfo("Public_NoData", Language, DBNo);
                                            return str_return;
                                        }
                                        // Each header is handled in its own transaction on
                                        // odbcConnEx; a failure in one header returns at once,
                                        // leaving earlier headers' committed or deferred work in
                                        // place.
                                        foreach (Hashtable ht_hdcode_soorderpool in list_hdcode_soorderpool)
                                        {
                                            isReStock = 0;
                                            isReStockGoods = 0;
                                            // Collects SQL that is run only after the header's
                                            // transaction is rolled back; entries are added only
                                            // when isReStock or isReStockGoods is set, so the list
                                            // stays empty on the all-allocated path.
                                            List<string> stocks = new List<string>();

                                            string hd_code = _pf.IfNull(ht_hdcode_soorderpool["hdcode"]);
                                            string mtype_hd = _pf.IfNull(ht_hdcode_soorderpool["mtype"]);		//作业类别
                                            string outtype = _pf.IfNull(ht_hdcode_soorderpool["outtype"]);		//出库方式

                                            // The wave number is taken from the header and later
                                            // written into every pick task row and into
                                            // wh_pickbz_h on commit.
                                            gather_waveno = _pf.IfNull(ht_hdcode_soorderpool["gather_waveno"]);
                                            try
                                            {
                                                // Everything executed through odbcConnEx from here
                                                // until Commit or Rollback (tasknum updates, pick
                                                // rows, shortage rows) belongs to this header's
                                                // transaction.
                                                odbcConnEx.BeginTraction();    //事务开始

                                                //增加仓库条件
                                                string sql_detail_soorderpool = "select b.ID,a.hdcode, b.invCode, b.ordernum, b.erp_corp,b.erp_warehouseid,clflag from so_orderpoolbz_h a,so_orderpoolbz_b b " +
                                                                                " where a.hdcode = b.hdcode and a.warehousecode ='" + p_warehousecode + "' and a.hdcode = '" + hd_code + "'";
                                                // Loads the detail lines of this header; each line
                                                // is processed independently and can add to the
                                                // header's outcome flags.
                                                List<Hashtable> list_detail_soorderpool = odbcConnEx.QueryData(sql_detail_soorderpool);
                                                if (list_detail_soorderpool == null)
                                                {
                                                    SetLock(p_warehousecode, false, DBNo);
                                                    connection.Close();
                                                    str_return[0] = "-1";
                                                    str_return[1] = "create_picktask_all.DoHZ,播种任务汇总，根据仓库+合单号查询播种订单池执行失败,Sql语句" + sql_detail_soorderpool;
                                                    return str_return;
                                                }
                                                // A header with no detail rows is skipped without
                                                // commit or rollback, and its status stays '-'.
                                                if (list_detail_soorderpool.Count == 0)
                                                    continue;

                                                foreach (Hashtable ht_detail_soorderpool in list_detail_soorderpool)
                                                {
                                                    iIsFullRetry = 0;
                                                    string hdcodeb_id = _pf.IfNull(ht_detail_soorderpool["ID"]);  //订单池明细ID
                                                    string invCode = _pf.IfNull(ht_detail_soorderpool["invCode"]); //商品编码
                                                    string ordernum = _pf.IfNull(ht_detail_soorderpool["ordernum"]);
                                                    string erp_corp = _pf.IfNull(ht_detail_soorderpool["erp_corp"]);
                                                    string erp_warehouseid = _pf.IfNull(ht_detail_soorderpool["erp_warehouseid"]);
                                                    string clflag = _pf.IfNull(ht_detail_soorderpool["clflag"]);    //产量标志

                                                    string pickcode = string.Empty;

                                                    #region 校检仓库策略
                                                    // Strategy values for the line's owner (erp_corp)
                                                    // are read from the inherited sm_StrategyInfo
                                                    // dictionary right after this call, so they can
                                                    // differ from line to line.
                                                    string[] strReturnStrategy = GetSm_StrategyInfoNew(p_warehousecode, erp_corp, DBNo, Language);
                                                    if (strReturnStrategy[0] != "0")
                                                    {
                                                        SetLock(p_warehousecode, false, DBNo);
                                                        odbcConnEx.Rollback();
                                                        return strReturnStrategy;
                                                    }
                                                    s007 = _pf.GetDictionaryValue(sm_StrategyInfo, "007");
                                                    if (s007.Trim().Length == 0) { s007 = "0"; }
                                                    s011 = _pf.GetDictionaryValue(sm_StrategyInfo, "011");
                                                    if (s011.Trim().Length == 0) { s011 = "0"; }
                                                    s023 = _pf.GetDictionaryValue(sm_StrategyInfo, "023");
                                                    if (s023.Trim().Length == 0) { s023 = "0"; }
                                                    s025 = _pf.GetDictionaryValue(sm_StrategyInfo, "025");
                                                    if (s025.Trim().Length == 0) { s025 = "0"; }
                                                    #endregion

                                                    #region 校检库存关系
                                                    // After these two calls, the method reads
                                                    // inventoryInfo (package, invname, unitcode) and
                                                    // inventoryProperty (qualitydaynum, ctrstatus) for
                                                    // the current item.
                                                    string[] str_return3 = GetInventoryInfo(p_warehousecode, invCode, DBNo, Language);
                                                    if (str_return3[0] != "0")
                                                    {
                                                        SetLock(p_warehousecode, false, DBNo);
                                                        odbcConnEx.Rollback();
                                                        return str_return3;
                                                    }

                                                    string[] str_return4 = GetInventoryProperty(p_warehousecode, invCode, DBNo, Language);
                                                    if (str_return4[0] != "0")
                                                    {
                                                        SetLock(p_warehousecode, false, DBNo);
                                                        odbcConnEx.Rollback();
                                                        return str_return4;
                                                    }
                                                    #endregion
                                                    #region 校检erp库区对应
                                                    string[,] strErpStoretoArea;
                                                    sql = "select isnull(areacode,'') from  BD_ERPSTORETOAREA where warehousecode= '" + p_warehousecode + "' and erp_corp ='" + erp_corp + "' and erp_warehouseid = '" + erp_warehouseid + "'";
                                                    // Looks up the area mapped to the line's owner and
                                                    // ERP warehouse; isnull turns a NULL area into an
                                                    // empty string.
                                                    strErpStoretoArea = _WMSService._QueryData(sql, odbcConnEx);

                                                    // The mapping must exist and have a non-empty area.
                                                    // A row with an empty area and a missing row both
                                                    // return the same translated message, formatted with
                                                    // erp_corp and erp_warehouseid; a query error
                                                    // returns "-1".
                                                    if (strErpStoretoArea[0, 0] == "0")
                                                    {
                                                        if (strErpStoretoArea[1, 0] == "")
                                                        {
                                                            SetLock(p_warehousecode, false, DBNo);
                                                            odbcConnEx.Rollback();
                                                            //翻译 当货主为 {0},仓库代码为{1} ,对应库区不存在或已冻结！
                                                            str_return[0] = "1";
                                                            str_return[1] = string.Format(GetPointInfo("Public_OwnerToAreaNotExist", Language, DBNo), erp_corp, erp_warehouseid);
                                                            return str_return;
                                                        }
                                                    }
                                                    else if (strErpStoretoArea[0, 0] == "-1")
                                                    {
                                                        SetLock(p_warehousecode, false, DBNo);
                                                        odbcConnEx.Rollback();
                                                        str_return[0] = "-1";
                                                        str_return[1] = "create_picktask_all.DoHZ,播种任务汇总,判断erp库区对应时出错,原因:" + strErpStoretoArea[0, 1] + " sql语句" + sql;
                                                        return str_return;
                                                    }
                                                    else
                                                    {
                                                        SetLock(p_warehousecode, false, DBNo);
                                                        odbcConnEx.Rollback();
                                                        //翻译 当货主为 {0},仓库代码为{1} ,对应库区不存在或已冻结！
                                                        str_return[0] = "1";
                                                        str_return[1] = string.Format(GetPointInfo("Public_OwnerToAreaNotExist", Language, DBNo), erp_corp, erp_warehouseid);
                                                        return str_return;
                                                    }
                                                    #endregion
                                                    #region 校检库存
                                                    //查询库存信息
                                                    string extSql_stock = string.Empty;

                                                    // Base stock filter for this line: only locations in
                                                    // the areas mapped to this owner and ERP warehouse.
                                                    // CreateTask appends it to both its whole-case and
                                                    // single-piece queries.
                                                    extSql_stock = extSql_stock + " and BD_STORAGEINFO.areacode in(select areacode from BD_ERPSTORETOAREA where warehouseCode = '"

                                                        + p_warehousecode + "' and erp_corp = '" + erp_corp + "' and erp_warehouseid = '" + erp_warehouseid +

                                                        "')";

                                                    string qualitydaynum = _pf.GetDictionaryValue(inventoryProperty, "qualitydaynum");
                                                    //检查是否存在策略出库
                                                    string ctrstatus = _pf.GetDictionaryValue(inventoryProperty, "ctrstatus");
                                                    // Extra shelf-life days, kept as text and spliced
                                                    // into the expiry filter; it also goes into the rate
                                                    // column of any replenishment row queued for this
                                                    // line.
                                                    string days = "0";

                                                    //检查是否存在客户类型商品效期策略
                                                    if (ctrstatus.Equals("1") || ctrstatus.Equals("2"))
                                                    {
                                                        // Applies only when ctrstatus is "1" or "2": an
                                                        // item-specific row in bd_mtype_ctrdate is
                                                        // preferred, and otherwise the row with a blank
                                                        // invcode is used. If neither exists, days stays "0"
                                                        // and no expiry filter is added.
                                                        sql = "select rate from bd_mtype_ctrdate where isnull(invcode,'') ='" + invCode + "'";
                                                        string[,] strMTypeDate = _WMSService._QueryData(sql, DBNo);
                                                        // These lookups go through DBNo rather than
                                                        // odbcConnEx; their error paths close the connection
                                                        // instead of rolling back.
                                                        if (strMTypeDate[0, 0].Equals("0"))
                                                        {
                                                            days = strMTypeDate[1, 0];
                                                        }
                                                        else if (strMTypeDate[0, 0].Equals("1"))
                                                        {
                                                            string sql_invMtype = "select rate from bd_mtype_ctrdate where isnull(invcode,'') = ''";
                                                            string[,] strDefaultMTypeDate = _WMSService._QueryData(sql_invMtype, DBNo);
                                                            if (strDefaultMTypeDate[0, 0].Equals("0"))
                                                            {
                                                                days = strDefaultMTypeDate[1, 0];
                                                            }
                                                            else if (strDefaultMTypeDate[0, 0].Equals("1"))
                                                            {
                                                                //没有找到时,消息不报错跳过
                                                            }
                                                            else
                                                            {
                                                                SetLock(p_warehousecode, false, DBNo);
                                                                connection.Close();
                                                                str_return[0] = "-1";
                                                                str_return[1] = "create_picktask_all.DoHZ,播种任务汇总,查询客户类型出库比例失败,原因：" + strDefaultMTypeDate[0, 1] + " SQL语句" + sql_invMtype;
                                                                return str_return;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            SetLock(p_warehousecode, false, DBNo);
                                                            connection.Close();
                                                            str_return[0] = "-1";
                                                            str_return[1] = "create_picktask_all.DoHZ,播种任务汇总,查询客户类型出库比例失败,原因:" + strMTypeDate[0, 1] + " sql语句" + sql;
                                                            return str_return;
                                                        }

                                                        // The test is on the text "0". With days "30", stock
                                                        // qualifies only if its expirydate is later than
                                                        // today plus 30 days, formatted yyyy-mm-dd (style
                                                        // 120).
                                                        if (!days.Equals("0"))
                                                        {
                                                            extSql_stock = extSql_stock + " and (wh_stock.expirydate>CONVERT(varchar(10), DATEADD(day," + days + " ,GETDATE() ) , 120 ))";
                                                        }
                                                    }
                                                    #endregion
                                                    // Units per case. A blank or non-numeric value makes
                                                    // decimal.Parse throw, which the per-header catch
                                                    // turns into a rollback and a "-1" result.
                                                    decimal packageNum = decimal.Parse(_pf.GetDictionaryValue(inventoryInfo, "package"));        //单品转换率
                                                    // Quantity the line will try to allocate; the
                                                    // safety-stock check below may reduce it.
                                                    decimal goodsNum = decimal.Parse(ordernum);         //订单数量 转换成 单位数量

                                                    // num is the part of the order held back by the
                                                    // safety-stock cap; it is added back into the unmet
                                                    // quantity later, so it ends up as shortage or
                                                    // replenishment rather than allocation.
                                                    decimal num = new decimal(0);
                                                    decimal safeNum = new decimal(0);
                                                    decimal goodsNum1 = new decimal(0);
                                                    //拣选订单预约库存与安全库存检查
                                                    //预约库存校检
                                                    string[] retStr910 = GetSafetyQty(invCode,DBNo);
                                                    if (retStr910[0] != "0")
                                                    {
                                                        SetLock(p_warehousecode, false, DBNo);
                                                        odbcConnEx.Rollback();
                                                        return retStr910;
                                                    }
                                                    // Safety stock for the item in this warehouse, or 0
                                                    // when it has no property row or the value is not
                                                    // numeric; at 0 or below, the cap check is skipped
                                                    // and num stays 0.
                                                    safeNum = decimal.Parse(retStr910[1]);
                                                    safeNum += goodsNum1;
                                                    // The cap check applies only when the item has a
                                                    // safety stock above zero.
                                                    if (safeNum > new decimal(0))
                                                    {
                                                        //校检预约库存
                                                        string sqlSafe = string.Empty;
                                                        //可用库存仅考虑冻结状态=0
                                                        sqlSafe = "select sum(num-tasknum) from wh_stock ,bd_storageinfo " +
                                                          " where wh_stock.storagecode=bd_storageinfo.storagecode and " +
                                                          " wh_stock.warehouseCode='" + p_warehousecode + "' "
                                                          + " and wh_stock.ownerCode='" + erp_corp + "' and invCode='" + invCode + "' "
                                                          + " and isnull(wh_stock.freezestatus,'0')='0' "
                                                            + " and isnull(bd_storageinfo.picktype,'0')='0' "
                                                            + " and isnull(bd_storageinfo.freezestatus,'0')='0'  and num-tasknum>0 "
                                                            //可用库存仅考虑非存储货位库存
                                                           + "  and  bd_storageinfo.areacode "
                                                            + "  in (select areacode  from bd_areainfo where warehouseCode='" + p_warehousecode + "' and  areatypecode='0' )   ";

                                                        // Sums the free quantity (num - tasknum) for this
                                                        // owner and item over unfrozen rows with positive
                                                        // free quantity, at unfrozen locations with picktype
                                                        // 0, in areas of type '0'.
                                                        string[,] strReturnStock = _WMSService._QueryData(sqlSafe, odbcConnEx);
                                                        if (strReturnStock[0, 0] == "0")
                                                        {
                                                            string strPackageNum = strReturnStock[1, 0];
                                                            sub = _pf.IsNumber(strPackageNum) ? decimal.Parse(strPackageNum) : 0;
                                                            // Caps the allocation at available minus safety
                                                            // stock and holds back the rest. Example: order 50,
                                                            // safety 20, available 60 gives a cap of 40, so
                                                            // goodsNum is 40 and num is 10. If available is
                                                            // below safety, goodsNum goes negative (available 10
                                                            // gives -10, num 60), nothing is allocated, and the
                                                            // full 50 later counts as unmet. Any status other
                                                            // than "0" or "-1" leaves goodsNum and num
                                                            // unchanged.
                                                            if (goodsNum > (sub - safeNum))
                                                            {
                                                                goodsNum = sub - safeNum;
                                                            }
                                                            //存储货位库存数量大于或者等于拣货数量,达到安全库存，取分配数量为0，
                                                            num = decimal.Parse(ordernum) - goodsNum;
                                                        }
                                                        else if (strReturnStock[0, 0] == "-1")
                                                        {
                                                            SetLock(p_warehousecode, false, DBNo);
                                                            odbcConnEx.Rollback();
                                                            str_return[0] = "-1";
                                                            str_return[1] = "create_picktask_all.DoHZ,播种任务汇总,查询可用库存失败，原因：" + strReturnStock[0, 1] + " sql语句" + sqlSafe;
                                                            return str_return;
                                                        }
                                                    }

                                                    //FullGoodsNum 整件数(以整箱数分配量)
                                                    decimal _fullBoxNum = System.Math.Floor(goodsNum / packageNum);   //全箱数
                                                    // Splits the quantity into whole cases and loose
                                                    // pieces. Example: 50 units at 12 per case gives
                                                    // Floor(4.17) = 4 cases, so 48 go to whole-case
                                                    // allocation and 2 remain as pieces. A package of 0
                                                    // throws DivideByZeroException, which the per-header
                                                    // catch handles.
                                                    decimal FullGoodsNum = _fullBoxNum * packageNum;            //整件数（以整箱数分配量）
                                                    //单品
                                                    decimal CuttingGoodsNum = goodsNum - FullGoodsNum;          //单品数
                                                    //已没有批次单品的概念

                                                    decimal residualNum = FullGoodsNum;

                                                    #region 再次去域里查询数量是否可满足
                                                    //全分配域里这第二次查询分配前可分配数量

                                                    if (residualNum > new decimal(0))
                                                    {
                                                        // First pass, over whole-case locations only: the 48
                                                        // whole-case units are reserved there, and element 1
                                                        // of the result is what could not be placed.
                                                        string[] reStr = CreateTask(true, odbcConnEx, connection, residualNum
                                                            , extSql_stock, invCode
                                                            , packageNum, gather_waveno
                                                             , hd_code, "", ""
                                                            , "", "", "", mtype_hd, erp_corp, ""
                                                            , hdcodeb_id, erp_warehouseid, clflag, outtype,DBNo);
                                                        if (reStr[0] != "0")
                                                        {
                                                            SetLock(p_warehousecode, false, DBNo);
                                                            odbcConnEx.Rollback();
                                                            return reStr;
                                                        }
                                                        //残余数量
                                                        residualNum = decimal.Parse(reStr[1]);
                                                    }

                                                    // The second pass gets the unplaced whole-case
                                                    // remainder plus the loose pieces; if 36 of 48 were
                                                    // placed, 12 + 2 = 14 go to single-piece locations.
                                                    residualNum += CuttingGoodsNum;


                                                    // Second pass over single-piece locations; whatever
                                                    // is still left after it counts as unmet.
                                                    if (residualNum > new decimal(0))
                                                    {
                                                        //再次循环查询自动区可用数量
                                                        string[] reStr = CreateTask(false, odbcConnEx, connection, residualNum
                                                            , extSql_stock, invCode
                                                            , packageNum, gather_waveno
                                                            , hd_code, "", ""
                                                            , "", "", "", mtype_hd, erp_corp,
                                                            "", hdcodeb_id, erp_warehouseid, clflag, outtype,DBNo);
                                                        if (reStr[0] != "0")
                                                        {
                                                            SetLock(p_warehousecode, false, DBNo);
                                                            odbcConnEx.Rollback();
                                                            return reStr;
                                                        }
                                                        residualNum = decimal.Parse(reStr[1]);
                                                    }
                                                    #endregion

                                                    #region  处理剩余任务数量（补货单品，货位冻结）

                                                    string isPiecgoods = string.Empty;


                                                    // Decides whether unmet units can come from
                                                    // replenishment: only an item flagged ispiece "1"
                                                    // with fewer units left than a full case, and
                                                    // strategy 023 equal to "0", is checked further.
                                                    if (residualNum > new decimal(0))
                                                    {
                                                        string[,] str_is_piece;
                                                        // Takes the ispiece flag from bd_inventory_property;
                                                        // when the item has no row, the flag stays empty and
                                                        // the replenishment check is not made.
                                                        sql = "select top 1 ispiece from bd_inventory_property " +
                                                                                            " where  warehouseCode='" + p_warehousecode + "'" +
                                                                                            "  and  invCode='" + invCode + "'";
                                                        str_is_piece = _WMSService._QueryData(sql, odbcConnEx);
                                                        if (str_is_piece[0, 0] == "0")
                                                        {
                                                            isPiecgoods = str_is_piece[1, 0];
                                                        }
                                                        else if (str_is_piece[0, 0] == "-1")
                                                        {
                                                            SetLock(p_warehousecode, false, DBNo);
                                                            odbcConnEx.Rollback();
                                                            str_return[0] = "-1";
                                                            str_return[1] = "crete_picktask_all.DoHZ,处理剩余任务数量，检测拆零标志失败，原因：" + str_is_piece[0, 1] + " sql语句" + sql;
                                                            return str_return;
                                                        }
                                                        // Example with a package of 12: 7 units left qualify
                                                        // for the check, while 12 or more do not and go
                                                        // straight to the shortage branch.
                                                        if (residualNum < packageNum && s023 == "0" && isPiecgoods == "1")
                                                        {

                                                            //商品策略为不转整的时候查询存储区单品数量
                                                            //查库存

                                                            sql = " select   top 1 wh_stock.invCode  from wh_stock  ,bd_storageinfo " +
                                                                 //播种商品下拨查询存储区增加货主的判断
                                                                 " where wh_stock.storagecode=bd_storageinfo.storagecode   and wh_stock.warehouseCode='" + p_warehousecode + "' and isnull(wh_stock.ownerCode,'') ='" + erp_corp + "' and wh_stock.invCode='" + invCode +
                                                                 "' and  isnull(bd_storageinfo.picktype,'0')='0' and isnull(bd_storageinfo.freezestatus,'0')='0' " +
                                                                 " and isnull(wh_stock.freezestatus,'0')='0' and ( cast(isnull(wh_stock.num,0)-isnull(wh_stock.tasknum,0)  as int  )/" +
                                                                 packageNum + ")>0" + extSql_stock + " and bd_storageinfo.ispiece=0 " +
                                                                 " and isnull(bd_storageinfo.replenishstatus,'0')='1' "; 
                                                            string[,] str_isCheckReplenish;
                                                            // Looks for at least one full case available at an
                                                            // unfrozen whole-case location with replenishstatus
                                                            // '1', within the same owner and area/expiry filter;
                                                            // one such row is enough to choose replenishment.
                                                            str_isCheckReplenish = _WMSService._QueryData(sql, odbcConnEx);
                                                            if (str_isCheckReplenish[0, 0] == "0")
                                                            {
                                                                // Marks this line for replenishment and the whole
                                                                // header as needing replenishment; the header's
                                                                // transaction will later be rolled back.
                                                                iIsFullRetry = 1;
                                                                isReStock = 1;
                                                            }
                                                            else if (str_isCheckReplenish[0, 0] == "-1")
                                                            {
                                                                SetLock(p_warehousecode, false, DBNo);
                                                                odbcConnEx.Rollback();
                                                                str_return[0] = "-1";
                                                                str_return[1] = "crete_picktask_all.DoHZ,处理剩余任务数量,获取库商品失败，原因:" + str_isCheckReplenish[0, 1] + " sql语句" + sql;
                                                                return str_return; ;
                                                            }
                                                            else
                                                            {
                                                                //是否有移库任务
                                                                sql = " select id from wh_task_movegoods where warehousecode ='" + p_warehousecode + "' and invcode  = '" + invCode + "' and status in('m','0','1','2') and billtype ='1' ";

                                                                string[,] strIsMovegoods;
                                                                // When no replenishable location exists, a movegoods
                                                                // task for the item with status m, 0, 1 or 2 and
                                                                // billtype '1' is also treated as a replenishment
                                                                // source.
                                                                strIsMovegoods = _WMSService._QueryData(sql, odbcConnEx);
                                                                if (strIsMovegoods[0, 0] == "0")
                                                                {
                                                                    iIsFullRetry = 1;
                                                                    isReStock = 1;
                                                                }
                                                                else if (strIsMovegoods[0, 0] == "-1")
                                                                {
                                                                    SetLock(p_warehousecode, false, DBNo);
                                                                    odbcConnEx.Rollback();
                                                                    str_return[0] = "-1";
                                                                    str_return[1] = "crete_picktask_all.DoHZ,处理剩余任务数量,检测商品是否有移库任务失败,原因：" + strIsMovegoods[0, 1] + " sql语句" + sql;
                                                                    return str_return;
                                                                }
                                                            }
                                                        }
                                                    }

                                                    #endregion

                                                    #region 不足数量的
                                                    // Adds back the safety-stock holdback, so the unmet
                                                    // total is what the passes did not place plus what
                                                    // the cap withheld.
                                                    residualNum += num;

                                                    // Lines with nothing unmet get their pick detail
                                                    // rows written directly in the else branch below.
                                                    if (residualNum > new decimal(0))
                                                    {
                                                        //获取商品名称
                                                        string invName = _pf.GetDictionaryValue(inventoryInfo, "invname");
                                                        //获取单位
                                                        string unitcode = _pf.GetDictionaryValue(inventoryInfo, "unitcode");

                                                        //增加检测处理
                                                        if (iIsFullRetry == 0)
                                                        {
                                                            #region 产生缺货
                                                            //将入库单检查放到缺货检查前面
                                                            //是否有入库单
                                                            //增加erp仓库（不同erp仓库域不会产生缺货）条件,防止A域缺货，商品在入库单中或者在入库收货中的情况下还会
                                                            //产生缺货
                                                            //收货状态0代表未收货，1代表已收货，H代表通知单完成收货状态
                                                            string sqlCheckStock = string.Empty;
                                                            // Shortage path: before writing a shortage row, the
                                                            // code checks in turn for pending inbound
                                                            // (wh_instock status '0'), for receipts with
                                                            // warestatus '1' or 'H', and for frozen stock in the
                                                            // mapped areas, each limited to the same ERP
                                                            // warehouse. The first check that finds a row flags
                                                            // the header and queues sjflag 'Y' for the line.
                                                            sqlCheckStock = " select id from wh_instock where warehousecode ='" + p_warehousecode + "' and invcode  = '" + invCode
                                                                + "' and erp_warehouseid = '" + erp_warehouseid + "' and status ='0'";

                                                            string[,] strReturnIns;
                                                            strReturnIns = _WMSService._QueryData(sqlCheckStock, odbcConnEx);
                                                            if (strReturnIns[0, 0] == "0")
                                                            {
                                                                sIsShortRetry = 1;
                                                                isReStockGoods = 1;
                                                                //回写订单池， 该订单明细缺货
                                                                sql = " update so_orderpoolbz_b set sjflag ='Y' where ID =" + hdcodeb_id + " and hdcode='" + hd_code + "'";
                                                                // The update is only queued, not executed; it runs
                                                                // after the header's rollback, through ExecSQLS.
                                                                stocks.Add(string.Format(sql));
                                                            }
                                                            else if (strReturnIns[0, 0] == "-1")
                                                            {
                                                                SetLock(p_warehousecode, false, DBNo);
                                                                odbcConnEx.Rollback();
                                                                str_return[0] = "-1";
                                                                str_return[1] = "crete_picktask_all.DoHZ,生成缺货信息表，判断是否有待上架失败，原因：" + strReturnIns[0, 1] + " sql语句" + sqlCheckStock;
                                                                return str_return;
                                                            }
                                                            else
                                                            {
                                                                //收货表内是否存在
                                                                sqlCheckStock = " select id from wh_receipt where warehousecode ='" + p_warehousecode + "' and invcode  = '" + invCode + "' "
                                                                    + "and erp_warehouseid = '" + erp_warehouseid + "' and warestatus in('1','H')";

                                                                string[,] strReturnRec;
                                                                // Reached only when no pending inbound row exists
                                                                // for the item and ERP warehouse.
                                                                strReturnRec = _WMSService._QueryData(sqlCheckStock, odbcConnEx);
                                                                if (strReturnRec[0, 0] == "0")
                                                                {
                                                                    sIsShortRetry = 1;
                                                                    isReStockGoods = 1;
                                                                    //回写订单池， 该订单明细缺货
                                                                    sql = " update so_orderpoolbz_b set sjflag ='Y' where ID =" + hdcodeb_id + " and hdcode='" + hd_code + "'";
                                                                    stocks.Add(string.Format(sql));
                                                                }
                                                                else if (strReturnRec[0, 0] == "-1")
                                                                {
                                                                    SetLock(p_warehousecode, false, DBNo);
                                                                    odbcConnEx.Rollback();
                                                                    str_return[0] = "-1";
                                                                    str_return[1] = "crete_picktask_all.DoHZ,生成缺货信息表，判断是否有正在收货失败，原因：" + strReturnRec[0, 1] + " sql语句" + sqlCheckStock;
                                                                    return str_return;
                                                                }
                                                                else
                                                                {
                                                                    //是否有冻结库存
                                                                    //增加erp仓库条件
                                                                    sql = " select b.storagecode from wh_stock a,bd_storageinfo b where a.storagecode = b.storagecode and "
                                                                                + " b.warehousecode ='" + p_warehousecode + "' and invcode  = '" + invCode + "' "
                                                                                + "and b.areacode in(select areacode from bd_erpstoretoarea where warehousecode ='" + p_warehousecode
                                                                                + "' and erp_corp = '" + erp_corp + "' and erp_warehouseid = '" + erp_warehouseid
                                                                                + "') and b.freezestatus='1' and freezetype='0' ";

                                                                    string[,] strReturnStock1;
                                                                    // Frozen stock is matched at locations with
                                                                    // freezestatus '1' and freezetype '0' in the areas
                                                                    // mapped to the line's owner and ERP warehouse.
                                                                    strReturnStock1 = _WMSService._QueryData(sql, odbcConnEx);
                                                                    if (strReturnStock1[0, 0] == "0")
                                                                    {
                                                                        sIsShortRetry = 1;
                                                                        isReStockGoods = 1;
                                                                        //回写订单池， 该订单明细缺货
                                                                        sql = " update so_orderpoolbz_b set sjflag ='Y' where ID =" + hdcodeb_id + " and hdcode='" + hd_code + "'";
                                                                        stocks.Add(string.Format(sql));
                                                                    }
                                                                    else if (strReturnStock1[0, 0] == "-1")
                                                                    {
                                                                        SetLock(p_warehousecode, false, DBNo);
                                                                        odbcConnEx.Rollback();
                                                                        str_return[0] = "-1";
                                                                        str_return[1] = "crete_picktask_all.DoHZ,生成缺货信息表，判断是否有冻结库存失败，原因：" + strReturnStock1[0, 1] + " sql语句" + sql;
                                                                        return str_return;
                                                                    }
                                                                    else
                                                                    {
                                                                        //产生缺货表格
                                                                        //存储区不足
                                                                        //货位冻结、产生缺货
                                                                        OdbcConnEx odbcConn = odbcConnEx;
                                                                        // No stock source was found, so the shortage is
                                                                        // written inside the transaction with shortnum set
                                                                        // to the unmet quantity and the original ordernum;
                                                                        // it is kept only if the header ends on the commit
                                                                        // path.
                                                                        odbcConn.commandText = " insert into WH_PICKbz_SHORT(ownerCode, warehouseCode, pickcode, hzdate,hztime, invCode, "
                                                                            + "invname, unitcode,shortnum ,ordernum,erp_warehouseid,clflag,hdcodeb_id,mtype,outtype) "
                                                                            + "values('" + erp_corp + "','" + p_warehousecode + "','" + hd_code + "',CONVERT(varchar(10),  getdate() , 120 ),CONVERT(varchar(10),  getdate() , 108 ), '"
                                                                            + invCode + "','" + invName + "','" + unitcode + "'," + residualNum + "," + ordernum + ",'" + erp_warehouseid + "','" + clflag + "'," + hdcodeb_id + ",'" + mtype_hd + "','" + outtype + "') ";
                                                                        odbcConnEx.ExecuteScalar();

                                                                        //回写订单表，标记为无计划商品

                                                                        odbcConn = odbcConnEx;
                                                                        // Records the same unmet quantity on the pool detail
                                                                        // line.
                                                                        odbcConn.commandText = " update so_orderpoolbz_b set shortnum =" + residualNum + " where ID =" + hdcodeb_id + " and hdcode='" + hd_code + "'";
                                                                        odbcConnEx.ExecuteScalar();

                                                                        odbcConn = odbcConnEx;
                                                                        // Copies each matching so_order_b line into
                                                                        // wh_pickbz_b with the header code as pickcode and
                                                                        // outnum, shortnum and fhnum at 0; lines are matched
                                                                        // through so_order_h rows with this hdcode and the
                                                                        // detail ID.
                                                                        odbcConn.commandText = "insert into wh_pickbz_b(pickcode,ordercode,invcode,ordernum,outnum,shortnum,fhnum,hdcodeb_id,warehousecode,erp_corp,erp_warehouseid,price,orderbID,picktype,hzdate,hztime,clflag,mtype,outtype) " +
                                                                        " select '" + hd_code + "',ordercode,invcode,ordernum,0,0,0," + hdcodeb_id + ",'" + p_warehousecode + "',erp_corp,erp_warehouseid,rprice,id,'0',CONVERT(varchar(10),  getdate() , 120 ),CONVERT(varchar(10),  getdate() , 8 ),clflag,'" + mtype_hd + "','" + outtype + "' " +
                                                                        " from so_order_b where ordercode in(select ordercode from so_order_h where hdcode ='" + hd_code + "') and hdcodeb_id = " + hdcodeb_id;

                                                                        odbcConnEx.ExecuteScalar();
                                                                    }
                                                                }
                                                            }
                                                            #endregion
                                                        }
                                                        else if (iIsFullRetry == 1)
                                                        {
                                                            #region 生成补货单预录入表
                                                            // Replaces any replenishment request for this owner
                                                            // and item that was created today and is still at
                                                            // status '0', so that running again on the same day
                                                            // does not add a second row.
                                                            sql = " delete from wh_replenish_incode where warehouseCode='" + p_warehousecode + "'  and  ownerCode='" + erp_corp + "'  and  CONVERT(varchar(10),  hztime , 120 )=CONVERT(varchar(10),  getdate() , 120)  and invCode= '" + invCode + "' and status='0'";
                                                            stocks.Add(string.Format(sql));

                                                            // Queues a new request with status '0', the current
                                                            // time and days as the rate; like the delete above,
                                                            // it runs only after the header is rolled back.
                                                            sql = " insert into wh_replenish_incode(warehouseCode,ownerCode,invCode,producenum,storagecode,hztime,status,rate) values ('" + p_warehousecode + "','" + erp_corp + "','" + invCode + "','','',getdate(),'0','" + days + "')";
                                                            stocks.Add(string.Format(sql));
                                                            #endregion
                                                        }
                                                    }
                                                    else
                                                    {
                                                        OdbcConnEx odbcConn = odbcConnEx;
                                                        // Fully allocated line: the order lines are copied
                                                        // into wh_pickbz_b inside the transaction, in the
                                                        // same form as on the shortage path.
                                                        odbcConn.commandText = "insert into wh_pickbz_b(pickcode,ordercode,invcode,ordernum,outnum,shortnum,fhnum,hdcodeb_id,warehousecode," +
                                                        "erp_corp,erp_warehouseid,price,orderbID,picktype,hzdate,hztime,clflag,mtype,outtype) " +
                                                        " select '" + hd_code + "',ordercode,invcode,ordernum,0,0,0," + hdcodeb_id + ",'" + p_warehousecode + "',erp_corp,erp_warehouseid,rprice,id,'0',CONVERT(varchar(10),  getdate() , 120 ),CONVERT(varchar(10),  getdate() , 8 ) ,'" +

                                                            clflag + "','" + mtype_hd + "','" + outtype + "' from so_order_b where ordercode in" +
                                                            "(select ordercode from so_order_h where hdcode ='" + hd_code + "') and hdcodeb_id = " + hdcodeb_id;

                                                        odbcConnEx.ExecuteScalar();

                                                    }
                                                    #endregion
                                                }

                                                // Commit path, reached only when no line flagged the
                                                // header: the header becomes 'H', this header's
                                                // wh_pickbz_h rows move to taskstatus 'm' with the
                                                // wave number, and an operation log entry is written
                                                // before the commit.
                                                if (isReStock == 0 && isReStockGoods == 0)
                                                {

                                                    //修改汇总波次批次数量与订单数量不相同的问题
                                                    //批次数量
                                                    OdbcConnEx odbcConn = odbcConnEx;
                                                    // Statements go through the shared commandText of
                                                    // odbcConnEx; odbcConn is the same object, so each
                                                    // assignment must come immediately before its
                                                    // ExecuteScalar.
                                                    odbcConn.commandText = " update so_orderpoolbz_h set ustatus='H' where  hdcode='" + hd_code + "' and warehousecode ='" + p_warehousecode + "'";
                                                    odbcConnEx.ExecuteScalar();

                                                    odbcConn = odbcConnEx;
                                                    odbcConn.commandText = " update wh_pickbz_h set taskstatus='m',gather_waveno='" + gather_waveno +
                                                        "' where  pickcode='" + hd_code + "' and warehousecode ='" + p_warehousecode + "'";
                                                    odbcConnEx.ExecuteScalar();


                                                    odbcConn = odbcConnEx;
                                                    // GetOrderOpationSQL_Where returns SQL text that is
                                                    // executed here as the operation record for the
                                                    // header's orders.
                                                    odbcConn.commandText = GetOrderOpationSQL_Where("so_order_h", "ordercode", " and hdcode ='" + hd_code + "' and warehousecode ='" + p_warehousecode + "'", "出库订单", "波次汇总，成功", UserID, p_warehousecode);
                                                    odbcConnEx.ExecuteScalar();
                                                    // The commit makes the tasknum reservations, pick
                                                    // task rows, shortage rows and pick detail rows of
                                                    // this header permanent together.
                                                    odbcConnEx.Commit();
                                                }

                                                // Stock is waiting upstream but no line needs
                                                // replenishment: the rollback undoes every
                                                // reservation and row written for this header. The
                                                // queued statements then reset the header to ustatus
                                                // '0', bhstatus 'N', sjflag 'Y', so it can be
                                                // summarised again later.
                                                if (isReStock == 0 && isReStockGoods == 1)
                                                {
                                                    odbcConnEx.Rollback();
                                                    //订单池回写
                                                    sql = " update so_orderpoolbz_h set ustatus='0',bhstatus ='N',sjflag ='Y' where  hdcode='" + hd_code + "' and warehousecode ='" + p_warehousecode + "'";
                                                    stocks.Add(string.Format(sql));

                                                    //追加操作记录
                                                    sql = GetOrderOpationSQL_Where("so_order_h", "ordercode", " and hdcode ='" + hd_code + "' and warehousecode ='" + p_warehousecode + "'", "出库订单", "波次汇总，有待上架", UserID, p_warehousecode);
                                                    stocks.Add(string.Format(sql));

                                                    //执行SQL
                                                    string[] strReturnStocks = _WMSService.ExecSQLS(stocks.ToArray(), DBNo);
                                                    // ExecSQLS runs the queued list through DBNo,
                                                    // separately from odbcConnEx; a failure releases the
                                                    // lock and stops the run, while earlier headers
                                                    // remain as they were.
                                                    if (strReturnStocks[0] != "0")
                                                    {
                                                        SetLock(p_warehousecode, false, DBNo);
                                                        str_return[0] = "-1";
                                                        str_return[1] = "create_picktask_all.DoHZ,播种任务汇总，生成补货单品失败，原因：" + strReturnStocks[1];
                                                        return str_return;
                                                    }
                                                }
                                                // Replenishment is needed and nothing waits
                                                // upstream: the same rollback, with the header set
                                                // to bhstatus 'Y', sjflag 'N', and the queued
                                                // replenishment rows written.
                                                if (isReStock == 1 && isReStockGoods == 0)
                                                {
                                                    odbcConnEx.Rollback();
                                                    //生成任务
                                                    //订单池回写
                                                    sql = " update so_orderpoolbz_h set ustatus='0',bhstatus ='Y',sjflag = 'N' where  hdcode='" + hd_code + "' and warehousecode ='" + p_warehousecode + "'";
                                                    stocks.Add(string.Format(sql));

                                                    //追加操作记录
                                                    sql = GetOrderOpationSQL_Where("so_order_h", "ordercode", " and hdcode ='" + hd_code + "' and warehousecode ='" + p_warehousecode + "'", "出库订单", "波次汇总，需补货", UserID, p_warehousecode);
                                                    stocks.Add(string.Format(sql));

                                                    //执行SQL
                                                    string[] strReturnStocks = _WMSService.ExecSQLS(stocks.ToArray(), DBNo);
                                                    if (strReturnStocks[0] != "0")
                                                    {
                                                        SetLock(p_warehousecode, false, DBNo);
                                                        str_return[0] = "-1";
                                                        str_return[1] = "create_picktask_all.DoHZ,播种任务汇总，生成补货单品失败，原因：" + strReturnStocks[1];
                                                        return str_return;
                                                    }
                                                }
                                                // Both conditions apply: after the rollback the
                                                // header is set to bhstatus 'Y' and sjflag 'Y', and
                                                // all queued statements run.
                                                if (isReStock == 1 && isReStockGoods == 1)
                                                {
                                                    odbcConnEx.Rollback();
                                                    //订单池回写
                                                    sql = " update so_orderpoolbz_h set ustatus='0',bhstatus ='Y',sjflag ='Y' where  hdcode='" + hd_code + "' and warehousecode ='" + p_warehousecode + "'";
                                                    stocks.Add(string.Format(sql));

                                                    //追加操作记录
                                                    sql = GetOrderOpationSQL_Where("so_order_h", "ordercode", " and hdcode ='" + hd_code + "' and warehousecode ='" + p_warehousecode + "'", "出库订单", "波次汇总，有待上架且需补货", UserID, p_warehousecode);
                                                    stocks.Add(string.Format(sql));

                                                    //执行SQL
                                                    string[] strReturnStocks = _WMSService.ExecSQLS(stocks.ToArray(), DBNo);
                                                    if (strReturnStocks[0] != "0")
                                                    {
                                                        SetLock(p_warehousecode, false, DBNo);
                                                        str_return[0] = "-1";
                                                        str_return[1] = "create_picktask_all.DoHZ,播种任务汇总，生成补货单品失败，原因：" + strReturnStocks[1];
                                                        return str_return;
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                // Any exception while processing a header rolls back
                                                // that header, releases the lock, logs the stack
                                                // line and message, and returns a generic "-1".
                                                SetLock(p_warehousecode, false, DBNo);
                                                odbcConnEx.Rollback();
                                                str_return[0] = "-1";
                                                str_return[1] = "create_picktask_all.DoHZ,播种任务汇总,汇总失败";
                                                InLog("create_picktask_all.DoHZ,播种任务汇总,汇总失败,Try抛出异常", getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message, "", DBNo);
                                                return str_return;
                                            }
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Catches failures outside the per-header transaction, such as
                                    // opening the connection or running the header query.
                                    SetLock(p_warehousecode, false, DBNo);
                                    str_return[0] = "-1";
                                    str_return[1] = "create_picktask_all.DoHZ,播种任务汇总,汇总失败";
                                    InLog("create_picktask_all.DoHZ,播种任务汇总,汇总失败,Try抛出异常", getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message, "", DBNo);
                                    return str_return;
                                }
                                finally
                                {
                                    // Both finally blocks dispose the wrapper and the connection
                                    // on every exit, including the early returns inside the loop.
                                    if (odbcConnEx != null)
                                        odbcConnEx.Dispose();
                                }
                            }
                        }
                        finally
                        {
                            if (connection != null)
                                connection.Dispose();
                        }
                        #region 生成补货单

                        // Runs after all headers are processed (or when no connection was opened),
                        // and its result becomes the result of DoHZ.
                        HZ.订单补货.create_replenish_order cro = new HZ.订单补货.create_replenish_order();
                        str_return = cro.DoHZ(p_warehousecode, "", "1", "", DBNo, Language);
                        #endregion
                    }
                }
            }
            catch (Exception e)
            {
                // Records the failure; the lock release below still runs on this path.
                str_return[0] = "-1";
                str_return[1] = "create_picktask_all.DoHZ,播种任务汇总,汇总失败";
                //InLog第二个参数为格式化字符串
                InLog("create_picktask_all.DoHZ,播种任务汇总,汇总失败,Try抛出异常", getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message, "", DBNo);

            }
            // Final lock release for the normal path and the outer catch; the early returns
            // release the lock themselves.
            SetLock(p_warehousecode, false, DBNo);
            return str_return;
        }
        #endregion
        #region 取播种波次号
        /// <summary>
        /// 取播种波次号
        /// </summary>
        /// <returns></returns>
        public string[] GetGather_Waveno(string DBNo)
        {
            // Builds the next wave number for today as the 8-digit date (style 112) followed by a
            // 4-digit sequence, continuing from the highest number in WH_PICK or WH_PICK_SHORT for
            // today.
            string[] str_return = new string[2];
            string gather_waveno = string.Empty;
            string current_day = string.Empty;
            string pick_max_gather = string.Empty;
            string pick_short_max_gather = string.Empty;
            // Selecting top 1 from SYSOBJECTS returns a single row that holds today's date and
            // both subquery maxima.
            string sql = "select top 1 CONVERT(varchar(10),GETDATE(),112),(select top 1 gather_waveno from WH_PICK where hzdate = convert(varchar(10),getdate(),120) order by gather_waveno desc) " +
              " ,(select top 1 gather_waveno from WH_PICK_SHORT where hzdate = convert(varchar(10),getdate(),120) order by gather_waveno desc) from SYSOBJECTS";
            string[,] str_mGather_waveno = _WMSService._QueryData(sql, DBNo);
            if (str_mGather_waveno[0, 0] == "0")
            {
                current_day = str_mGather_waveno[1, 0];
                // An empty subquery result, meaning no wave today in that table, becomes "0".
                pick_max_gather = (str_mGather_waveno[1, 1] != string.Empty) ? (str_mGather_waveno[1, 1]) : "0";
                pick_short_max_gather = (str_mGather_waveno[1, 2] != string.Empty) ? (str_mGather_waveno[1, 2]) : "0";
            }
            else if (str_mGather_waveno[0, 0] == "-1")
            {
                str_return[0] = "-1";
                str_return[1] = "校检拣选信息表汇总波次号出错:" + str_mGather_waveno[0, 1];
                return str_return;
            }
            // String comparison picks the larger of the two maxima; for same-length digit strings
            // of one day this matches numeric order.
            int max_gatherno_compare_result = pick_short_max_gather.CompareTo(pick_max_gather);
            if (max_gatherno_compare_result > 0)
            {
                pick_max_gather = pick_short_max_gather;
            }
            // With no wave today, the sequence starts at 0001.
            if (pick_max_gather == "0")
            {
                gather_waveno = current_day + "0001";
            }
            else
            {
                // Characters 8 to 11 are the sequence. Adding 10001 and dropping the leading digit
                // increments it with zero padding: 0007 becomes 10008, giving "0008". At 9999 the
                // sum is 20000, giving "0000".
                int tmpno_int = System.Convert.ToInt32(pick_max_gather.Substring(8, 4));
                tmpno_int = tmpno_int + 10001;
                pick_max_gather = System.Convert.ToString(tmpno_int);
                gather_waveno = current_day + pick_max_gather.Substring(1, 4);
            }
            str_return[0] = "0";
            str_return[1] = gather_waveno;
            return str_return;
        }
        #endregion

        #region 50 效期策略

        // 效期策略
        public string[] CheckBillTypeCtrl(string custCode,
            string invCode,
            string billtype,
            string DBNo
            )
        {
            // Checks whether the bill type has expiry control enabled (ctrflag 'Y' on a type 'S'
            // row); if so, the result is the expiry clause built by CheckOutDay.
            string[] strReturn = new string[2];
            string endSql = string.Empty;

            //有效期验证
            string sql_ctrSatus = "select ctrflag from bd_billtype_b aa" +
                                  " where aa.billid='" + billtype + "' and ctrflag ='Y' and billtype ='S' ";
            string[,] str_ctrSatus;
            str_ctrSatus = _WMSService._QueryData(sql_ctrSatus, DBNo);
            // A matching row passes control to CheckOutDay, whose pair is returned unchanged.
            if (str_ctrSatus[0, 0] == "0")
            {
                strReturn = CheckOutDay(custCode, invCode, billtype, DBNo); 
            }
            else if (str_ctrSatus[0, 0] == "-1")
            {
                strReturn[0] = "-1";
                strReturn[1] = "create_picktask_all.CheckBillTypeCtrl,汇总失败,校检单据批号效期策略失败:" + str_ctrSatus[0, 1] + " sql语句" + sql_ctrSatus;
                return strReturn;
            }

            return strReturn;
        }
        /// <summary>
        /// Builds extra stock conditions from expiry rules for the item and the customer, all
        /// joined with AND, so every rule that exists applies at once.
        /// </summary>
        public string[] CheckOutDay(string custCode,
            string invCode,
            string billtype,
            string DBNo
            )
        {
            string[] strReturn = new string[2];

            // Reads the inherited inventoryProperty dictionary, so it reflects whichever item
            // GetInventoryProperty loaded last; p_warehousecode comes from the field set by DoHZ.
            string qualitydaynum = _pf.GetDictionaryValue(inventoryProperty, "qualitydaynum");
            //有效期验证
            string endSql = string.Empty;

            // A non-integer or blank qualitydaynum makes Convert.ToInt32 throw. Items with no
            // shelf life (0 or less) get an empty clause.
            if (System.Convert.ToInt32(qualitydaynum) > 0)
            {
                //检查是否存在单品效期策略
                string sql_charMtype = "select daysnum from BD_INVENTORYOUTDAY aa" +
                                  " where aa.warehouseCode = '" + p_warehousecode + "' and invCode = '" + invCode + "' and  aa.typecode='" + billtype + "'";
                string[,] str_charMtype;
                str_charMtype = _WMSService._QueryData(sql_charMtype, DBNo);
                // Fixed-days rule for the item and bill type: stock must expire after today plus
                // daysnum.
                if (str_charMtype[0, 0] == "0")
                {
                    string days = str_charMtype[1, 0];
                    endSql = endSql + " and (wh_stock.expirydate>CONVERT(varchar(10), DATEADD(day," + days + " ,GETDATE() ) , 120 ) )";
                }
                else if (str_charMtype[0, 0] == "-1")
                {
                    strReturn[0] = "-1";
                    strReturn[1] = "create_picktask_all.CheckOutDay,汇总失败,校检单品出库天数出错:" + str_charMtype[0, 1] + " sql语句" + sql_charMtype;
                    return strReturn;
                }

                //检查是否存在单品效期比例策略
                string sql_rate_charMtype = "select daysrate from BD_INVENTORYOUTDAY aa" +
                                  " where aa.warehouseCode = '" + p_warehousecode + "' and invCode = '" + invCode + "' and  aa.typecode='" + billtype + "'";
                string[,] sql_rate_str_charMtype;
                sql_rate_str_charMtype = _WMSService._QueryData(sql_rate_charMtype, DBNo);
                // Ratio rule: the days remaining until expiry must exceed shelf life × rate / 100.
                // With a shelf life of 365 and a rate of 30, stock needs more than 109.5 days
                // left.
                if (sql_rate_str_charMtype[0, 0] == "0")
                {
                    string rate =sql_rate_str_charMtype[1, 0];
                    endSql = endSql + " and  (   datediff(day,CONVERT(varchar(10), GETDATE(), 120),wh_stock.expirydate)  > (" +
                        qualitydaynum + " * " + rate + "/100.00 ) )";
                }
                else if (sql_rate_str_charMtype[0, 0] == "-1")
                {
                    strReturn[0] = "-1";
                    strReturn[1] = "create_picktask_all.CheckOutDay,汇总失败,校检单品出库比例出错:" + sql_rate_str_charMtype[0, 1] + " sql语句" + sql_rate_charMtype;
                    return strReturn;
                }

                //检查是否存在客户出库天数策略
                string sql_defaultMType = "select daysnum from BD_CUSTOMEROUTDAY aa "
                                          + "where aa.warehouseCode = '" + p_warehousecode + "' and custCode = '"
                                          + custCode + "'  and charindex(dbo.trim(categorycode),dbo.trim('" + invCode + "')) = 1 and ctrtype ='1'";
                string[,] strMtypeCheckReturn_not;
                // Customer rules match on category: charindex = 1 means the trimmed invCode starts
                // with the trimmed categorycode. ctrtype '1' adds a fixed-days condition.
                strMtypeCheckReturn_not = _WMSService._QueryData(sql_defaultMType, DBNo);
                if (strMtypeCheckReturn_not[0, 0] == "0")
                {
                    string days = strMtypeCheckReturn_not[1, 0];
                    endSql = endSql + " and (wh_stock.expirydate>CONVERT(varchar(10), DATEADD(day," + days + " ,GETDATE() ) , 120 ))";

                }
                else if (strMtypeCheckReturn_not[0, 0] == "-1")
                {
                    strReturn[0] = "-1";
                    strReturn[1] = "create_picktask_all.CheckOutDay,汇总失败,校检客户出库天数出错:" + strMtypeCheckReturn_not[0, 1] + " sql语句" + sql_defaultMType;
                    return strReturn;
                }

                //检查是否存在客户出库比例策略
                string sql_default_rateMType = "select daysnum from BD_CUSTOMEROUTDAY aa "
                                          + "where aa.warehouseCode = '" + p_warehousecode + "' and custCode = '"
                                          + custCode + "' and charindex(dbo.trim(categorycode),dbo.trim('" + invCode + "')) = 1 and ctrtype ='0'";
                string[,] sql_default_rate_strMtypeCheckReturn_not;
                // For ctrtype '0', the daysnum column is used as the percentage in the
                // remaining-life ratio.
                sql_default_rate_strMtypeCheckReturn_not = _WMSService._QueryData(sql_default_rateMType, DBNo);
                if (sql_default_rate_strMtypeCheckReturn_not[0, 0] == "0")
                {
                    string rate =sql_default_rate_strMtypeCheckReturn_not[1, 0];
                    endSql = endSql + " and  (   datediff(day,CONVERT(varchar(10), GETDATE(), 120),wh_stock.expirydate)  > (" +
                        qualitydaynum + " * " + rate + "/100.00 ) )";
                }
                else if (sql_default_rate_strMtypeCheckReturn_not[0, 0] == "-1")
                {
                    strReturn[0] = "-1";
                    strReturn[1] = "create_picktask_all.CheckOutDay,汇总失败,校检客户出库比例出错:" + sql_default_rate_strMtypeCheckReturn_not[0, 1] + " sql语句" + sql_default_rateMType;
                    return strReturn;
                }
            }
            // Returns "0" with the clause, which is empty when no rule matched.
            strReturn[0] = "0";
            strReturn[1] = endSql;
            return strReturn;
        }


        //单品汇总添加预约库存判断
        public string[] GetSubscribeQty(string custCode,
            string invCode,
            string DBNo
            )
        {
            // Sums the active bookings of other customers for this item in p_warehousecode,
            // counting only bookings flagged 'Y' whose enddate is today or later.
            string[] strReturn = new string[2];
            decimal subscribeNum = new decimal(0);
            //方便分配后的调用

            string sql = "select sum(num) from BD_BOOKSTOCK where warehouseCode = '"
                + p_warehousecode + "' and  invCode= '" + invCode + "' and flag='Y' " +
                " and custCode<>'" + custCode + "' " +
                //到期日应大于等于今天
                "and CONVERT(varchar(10),  enddate , 120) >= CONVERT(varchar(10),GETDATE(),120)";
            string[,] str_subscribeQty;
            str_subscribeQty = _WMSService._QueryData(sql, DBNo);
            if (str_subscribeQty[0, 0] == "0")
            {
                // A NULL sum (no bookings) fails the numeric test and becomes 0.
                subscribeNum = _pf.IsNumber(str_subscribeQty[1, 0]) ? decimal.Parse(str_subscribeQty[1, 0]) : new decimal(0);
            }
            else if (str_subscribeQty[0, 0] == "-1")
            {
                strReturn[0] = "-1";
                strReturn[1] = "create_picktask_all.GetSubscribeQty,汇总失败,校检预约库存信息失败:" + str_subscribeQty[0, 1] + " sql语句" + sql;
                return strReturn;
            }
            strReturn[0] = "0";
            strReturn[1] = System.Convert.ToString(subscribeNum);
            return strReturn;
        }


        //安全库存判断
        public string[] GetSafetyQty(string invCode,
            string DBNo
            )
        {
            // Same pattern as GetSubscribeQty, reading safenum from bd_inventory_property for the
            // item in p_warehousecode.
            string[] strReturn = new string[2];
            decimal subscribeNum = new decimal(0);

            string sql = "select isnull(safenum,0) from bd_inventory_property where warehousecode = '" + 
                p_warehousecode + "' and invcode = '" + invCode + "'";
            string[,] str_subscribeQty;
            str_subscribeQty = _WMSService._QueryData(sql, DBNo);
            if (str_subscribeQty[0, 0] == "0")
            {
                // No row, or a non-numeric value, yields "0"; only a query error returns "-1".
                subscribeNum = _pf.IsNumber(str_subscribeQty[1, 0]) ? decimal.Parse(str_subscribeQty[1, 0]) : new decimal(0);
            }
            else if (str_subscribeQty[0, 0] == "-1")
            {
                strReturn[0] = "-1";
                strReturn[1] = "汇总失败,校检安全库存信息失败:" + str_subscribeQty[0, 1] + " sql语句" + sql;
                return strReturn;
            }
            strReturn[0] = "0";
            strReturn[1] = System.Convert.ToString(subscribeNum);
            return strReturn;
        }


        #endregion


        #region 8 任务生成
        /// <summary>
        /// 任务生成
        /// </summary>
        /// <param name="isWhole">true:整件域；false:单品域</param>
        /// <param name="odbcConnEx">库存检索所重用的库连接</param>
        /// <param name="connection">数据查询所用的库连接</param>
        /// <param name="leftnum">剩余数量</param>
        /// <param name="sqlwhere_stock">库存检索所需要的其他查询条件</param>
        /// <param name="invCode">商品编码</param>
        /// <param name="package">转换率</param>
        /// <param name="gather_waveno">波次号</param>
        /// <param name="custCode">客户编码</param>
        /// <param name="billtype">作业业务类型单据类型</param>
        /// <param name="groupcode">组号</param>
        /// <param name="shopid">店铺编码</param>
        /// <param name="isurgent">加急标志</param>
        /// <param name="mtype">作业类型</param>
        /// <param name="ownercode">货主编码</param>
        /// <param name="sflag">0长期，1短期</param>
        /// <param name="ID">订单池明细ID</param>
        public string[] CreateTask(bool isWhole, OdbcConnEx odbcConnEx, OdbcConnection connection, decimal leftnum,
            string sqlwhere_stock, string invCode, decimal package, string gather_waveno, string pickcode,
            string custCode, string billtype, string groupcode, string shopid, string isurgent,
            string mtype, string ownercode, string sflag,
            string ID, string erp_warehouseid, string clflag,string outtype ,string DBNo)
        {
            // Walks the stock rows returned by the query, reserving min(left, row quantity) on
            // each: it adds the amount to wh_stock.tasknum and inserts a wh_pickbz_h task,
            // stopping when nothing is left. Element 1 of the result is the quantity still
            // unplaced.
            string[] str_return = new string[2];
            //查询库存信息
            string sql_stock = string.Empty;

            // Whole-case mode offers only full-case multiples at ispiece '0' locations: num 50,
            // tasknum 10, package 12 gives (40/12) cast to int = 3, so realnum is 36. Because
            // leftnum also arrives as a multiple of the package, each reservation stays a whole
            // number of cases.
            if (isWhole)
            {
                //增加查询效期，货品定义箱托规则大于1找箱托条码对应的效期，否则无效期
                sql_stock = "select  wh_stock.id,wh_stock.storagecode,wh_stock.palletcode,wh_stock.producenum,cast((wh_stock.num-tasknum )/" + package +
                     " as int )*" + package + " as realnum,wh_stock.producedate,wh_stock.expirydate,bd_storageinfo.areacode,wh_stock.inbatch," +
                     "  wh_stock.custCode,bd_storageinfo.storagetype,bd_storageinfo.ispiece,BD_AREAINFO.downorder,BD_STORAGEINFO.toolcode,isnull(wh_stock.producenum_in,'') as producenum_in,isnull(wh_stock.producenum_Pro,'') as producenum_Pro,isnull(wh_stock.producenum_supplier,'') as producenum_supplier,WH_STOCK.erp_warehouseid " +
                     " from WH_STOCK, BD_STORAGEINFO, BD_AREAINFO " +
                     " where WH_STOCK.warehouseCode = BD_STORAGEINFO.warehouseCode and BD_STORAGEINFO.warehouseCode = BD_AREAINFO.warehouseCode " +
                     " and WH_STOCK.storagecode = BD_STORAGEINFO.storagecode and BD_STORAGEINFO.areacode = BD_AREAINFO.areacode " +
                     " and wh_stock.warehouseCode='" + p_warehousecode + "'" +
                     " and wh_stock.ownerCode = '" + ownercode + "' " +
                     " and wh_stock.invCode='" + invCode + "' and isnull(bd_storageinfo.picktype,'0')='0' " +
                     " and isnull(bd_storageinfo.freezestatus,'0')='0' and  isnull(wh_stock.freezestatus,'0')='0' " +
                     " and ( cast((wh_stock.num-wh_stock.tasknum) as int   )/" + package + " )>0" + sqlwhere_stock +
                      //播种订单不允许整转零
                     " and bd_storageinfo.ispiece ='0' order by wh_stock.warehouseCode ";
            }

            else
            {
                // Single-piece mode offers the full free quantity (num - tasknum) at ispiece '1'
                // locations.
                sql_stock = "select  wh_stock.id,wh_stock.storagecode,wh_stock.palletcode,wh_stock.producenum,(wh_stock.num-tasknum )as realnum,wh_stock.producedate,wh_stock.expirydate,bd_storageinfo.areacode,wh_stock.inbatch," +
                     "  wh_stock.custCode,bd_storageinfo.storagetype,bd_storageinfo.ispiece,BD_AREAINFO.downorder,BD_STORAGEINFO.toolcode,isnull(wh_stock.producenum_in,'') as producenum_in,isnull(wh_stock.producenum_Pro,'') as producenum_Pro,isnull(wh_stock.producenum_supplier,'') as producenum_supplier,WH_STOCK.erp_warehouseid" +
                     " from WH_STOCK, BD_STORAGEINFO, BD_AREAINFO " +
                     " where WH_STOCK.warehouseCode = BD_STORAGEINFO.warehouseCode and BD_STORAGEINFO.warehouseCode = BD_AREAINFO.warehouseCode " +
                     " and WH_STOCK.storagecode = BD_STORAGEINFO.storagecode and BD_STORAGEINFO.areacode = BD_AREAINFO.areacode " +
                     " and wh_stock.warehouseCode='" + p_warehousecode + "'" +
                     " and wh_stock.ownerCode = '" + ownercode + "' " +
                     " and wh_stock.invCode='" + invCode + "' and isnull(bd_storageinfo.picktype,'0')='0' " +
                     " and isnull(bd_storageinfo.freezestatus,'0')='0' and  isnull(wh_stock.freezestatus,'0')='0' " +
                     " and (wh_stock.num-wh_stock.tasknum) >0" + sqlwhere_stock +
                      //播种订单不允许整转零
                     " and bd_storageinfo.ispiece ='1' order by wh_stock.warehouseCode ";
            }

            // The warehouseCode sort key is fixed by the filter, so the order comes from the
            // appended keys: s011 "0" sorts by expiry, "1" by inbatch then expiry, and any other
            // value adds neither.
            if (s011 == "0")
            {
                sql_stock += "  ,expirydate ";
            }
            if (s011 == "1")
            {
                sql_stock += " , inbatch  ,expirydate ";
            }
            // After downorder, s007 orders the storage code segments at characters 5–7, 8–10 and
            // 11 (SQL positions are 1-based): "0" uses that order, "1" puts 11 before 8–10, and
            // "2" puts 11 first. Any other value adds no segment keys.
            sql_stock += " ,downorder ";
            if (s007 == "0")
            {
                sql_stock += ",substring(bd_storageinfo.storagecode,5,3),substring(bd_storageinfo.storagecode,8,3),substring(bd_storageinfo.storagecode,11,1) ";
            }
            if (s007 == "1")
            {
                sql_stock += ",substring(bd_storageinfo.storagecode,5,3),substring(bd_storageinfo.storagecode,11,1),substring(bd_storageinfo.storagecode,8,3) ";
            }
            if (s007 == "2")
            {
                sql_stock += ",substring(bd_storageinfo.storagecode,11,1),substring(bd_storageinfo.storagecode,5,3),substring(bd_storageinfo.storagecode,8,3) ";
            }



            // The query runs on odbcConnEx, so it sees the tasknum reservations already made
            // earlier in this header's transaction.
            List<Hashtable> list_stock = odbcConnEx.QueryData(sql_stock);
            if (list_stock == null)
            {
                str_return[0] = "-1";
                str_return[1] = "create_picktask_all.CreateTask，下任务检索库存失败, sql语句" + sql_stock;
                return str_return;
            }
            // With no candidate stock, the whole leftnum is returned as unplaced with status "0",
            // which is not an error.
            if (list_stock.Count == 0)
            {
                str_return[0] = "0";
                str_return[1] = System.Convert.ToString(leftnum);
                return str_return;
            }
            else
            {

                foreach (Hashtable ht_stock in list_stock)
                {
                    string storageid_stock = _pf.IfNull(ht_stock["id"]);        //库存id
                    string storagecode_stock = _pf.IfNull(ht_stock["storagecode"]);     //仓位编码
                    string palletcode_stock = _pf.IfNull(ht_stock["palletcode"]);       //托盘条码
                    string producenum_stock = _pf.IfNull(ht_stock["producenum"]);       //批次
                    string producedate_stock = _pf.IfNull(ht_stock["producedate"]);     //产生日期
                    string expirydate_stock = _pf.IfNull(ht_stock["expirydate"]);       //效期
                    string realnum = _pf.IfNull(ht_stock["realnum"]);
                    string areacode_stock = _pf.IfNull(ht_stock["areacode"]);               //区域
                    string inbatch_stock = _pf.IfNull(ht_stock["inbatch"]);                 //收货批号
                    string toolcode_stock = _pf.IfNull(ht_stock["toolcode"]);               //辅助工具编码
                    //添加入库批号，生产批号，供应商批号到拣选表
                    string producenum_in = _pf.IfNull(ht_stock["producenum_in"]);
                    string producenum_Pro = _pf.IfNull(ht_stock["producenum_Pro"]);
                    string producenum_supplier = _pf.IfNull(ht_stock["producenum_supplier"]);
                    string erp_warehouseid_stock = _pf.IfNull(ht_stock["erp_warehouseid"]);
                    decimal fqty = new decimal(0);




                    // Example: leftnum 48 against rows of 36 and 24 reserves 36, then 12, leaving
                    // 0 and stopping the loop; against a single row of 30 it leaves 18.
                    if (leftnum > decimal.Parse(realnum))
                    {
                        fqty = decimal.Parse(realnum);
                        leftnum -= fqty;
                    }
                    else
                    {
                        fqty = leftnum;
                        leftnum = new decimal(0);
                    }


                    OdbcConnEx odbcConn = odbcConnEx;
                    // Raising tasknum holds the quantity back from later queries; the change is
                    // undone if the header's transaction is rolled back.
                    odbcConn.commandText = "update wh_stock set wh_stock.tasknum=wh_stock.tasknum+" + fqty + " where wh_stock.id=" + storageid_stock;
                    odbcConnEx.ExecuteScalar();


                    //添加货主
                    //增加订单池来源处理的字段
                    odbcConn = odbcConnEx;
                    // The task starts at the taskstatus field value "P" and moves to 'm' only on
                    // the commit path in DoHZ. taskpack is the quantity in cases rounded to two
                    // decimals (36 of 12 gives 3.00, 14 gives 1.17), and picknum starts at 0.
                    odbcConn.commandText = "insert into wh_pickbz_h(gather_waveno, pickcode, hzdate,hztime, warehouseCode, toolcode, areacode, invCode, producenum, producedate, expirydate, " +
                                " storagecode, palletcode, inbatch, tasknum, taskpack, picknum,taskstatus,  ownerCode,stockID,hdcodeb_ID,clflag,mtype,outtype," +
                                "producenum_in,producenum_Pro,producenum_supplier,erp_warehouseid) values('" +
                                gather_waveno + "','" + pickcode + "',CONVERT(varchar(10),  getdate() , 120 ),CONVERT(varchar(10),  getdate() , 8 ),'" + p_warehousecode + "','" + toolcode_stock +
                                "', '" + areacode_stock + "','" + invCode + "','" + producenum_stock + "','" + producedate_stock + "','" + expirydate_stock + "', '" +
                                storagecode_stock + "','" + palletcode_stock + "','" + inbatch_stock + "'," + fqty + ",cast(" + fqty + "/" + package + " as decimal(15,2)),0.00, '" + taskstatus + "','" + ownercode + "'," + storageid_stock + "," + ID + ",'" + clflag + "','" + mtype + "','" + outtype + "','" + producenum_in + "','" + producenum_Pro + "','" + producenum_supplier + "','" + erp_warehouseid_stock + "')";
                    odbcConnEx.ExecuteScalar();

                    // Stops scanning once the request is fully covered, so later stock rows are
                    // left untouched.
                    if (leftnum <= new decimal(0))
                    {
                        break;
                    }
                }
                // Reaching the end of the rows without covering the request returns the positive
                // remainder.
                str_return[0] = "0";
                str_return[1] = System.Convert.ToString(leftnum);
                return str_return;
            }
        }
        #endregion

        #region 20 取得Ordercode
        #region 取得Ordercode（以前的一套创建code）
        /// <summary>
        /// 取得ordercode
        /// </summary>
        public string[] GetOrdercode(string p_warehousecode, string DBNo)
        {
            // Builds a code as warehouse + yyyyMMdd + a 5-digit daily sequence, and records it in
            // so_orderpool_ordercode so the next call continues from it.
            string[] str_return = new string[2];
            string mSql = string.Empty;

            // Style 112 gives the 8-digit date without separators.
            mSql = "select  CONVERT(varchar(8), GETDATE(), 112)";
            string strDate = string.Empty;
            string ordercode = string.Empty;
            string[,] sqlString = _WMSService._QueryData(mSql, DBNo);
            if (sqlString[0, 0] == "0")
            {
                strDate = sqlString[1, 0];
            }
            else if (sqlString[0, 0] == "-1")
            {
                str_return[0] = "-1";
                str_return[1] = "create_picktask_all.GetOrdercode,汇总失败,生成单号1出错:" + sqlString[0, 1] + "sql语句" + mSql;
                return str_return;
            }

            string orderNo = string.Empty;
            // The sequence is read from SQL positions 11–15 of the newest code for today; this
            // lines up only when the trimmed warehouse code is two characters long, because the
            // date fills the following eight.
            mSql = "select top 1 isnull((substring(ordercode,11,5)) ,'0') from so_orderpool_ordercode where warehousecode = '"
                + p_warehousecode + "' and orderdate =convert(varchar(10),getdate(),120) order by ordercode desc";
            string[,] strOut = _WMSService._QueryData(mSql, DBNo);
            if (strOut[0, 0] == "0")
            {
                orderNo = strOut[1, 0];
                // Adds 100001 and drops the first digit to increment with zero padding: "00042"
                // becomes 100043 and then "00043"; 99999 gives 200000 and then "00000".
                int tmpNoInt = System.Convert.ToInt32(orderNo);
                tmpNoInt += 100001;
                orderNo = System.Convert.ToString(tmpNoInt).Substring(1, 5);
            }
            else if (strOut[0, 0] == "1")
            {
                // No code for today yet, so the sequence starts at 00001.
                orderNo = "00001";
            }
            else if (strOut[0, 0] == "-1")
            {
                str_return[0] = "-1";
                str_return[1] = "create_picktask_all.GetOrdercode,汇总失败,生成单号2出错:" + strOut[0, 1] + " sql语句" + mSql;
                return str_return;
            }
            // Inserting the new code is what advances the sequence; the code is returned only
            // after the insert succeeds.
            ordercode = p_warehousecode.Trim() + strDate.Trim() + orderNo.Trim();
            string sql = "insert into so_orderpool_ordercode (warehousecode,ordercode,orderdate) values('"
                +p_warehousecode+"','"+ordercode+"',convert(varchar(10),getdate(),120))";
            string[] str_ordercode=_WMSService.ExecSQL(sql ,DBNo);
            if (str_ordercode[0] == "0")
            { }
            else if (str_ordercode[0] == "-1")
            {
                str_return[0] = "-1";
                str_return[1] = "create_picktask_all.GetOrdercode,汇总失败,生成单号3出错:" + str_ordercode[1] + " sql语句" + sql;
                return str_return;
            }
            str_return[0] = "0";
            str_return[1] = ordercode;
            return str_return;
        }
        #endregion
        #region 分播种合单号
        /// <summary>
        /// Same numbering scheme as GetOrdercode, with so_orderpoolbz_ordercode as the sequence
        /// table.
        /// </summary>
        public string[] GetOrdercode_bz(string p_warehousecode,string DBNo)
        {
            string[] str_return = new string[2];
            string mSql = string.Empty;

            mSql = "select  CONVERT(varchar(8), GETDATE(), 112)";
            string strDate = string.Empty;
            string ordercode = string.Empty;
            string[,] sqlString = _WMSService._QueryData(mSql, DBNo);
            if (sqlString[0, 0] == "0")
            {
                strDate = sqlString[1, 0];
            }
            else if (sqlString[0, 0] == "-1")
            {
                str_return[0] = "-1";
                str_return[1] = "create_picktask_all.GetOrdercode_bz,汇总失败,生成播种合单单号1出错:" + sqlString[0, 1] + " sql语句" + mSql;
                return str_return;
            }

            string orderNo = string.Empty;
            // Relies on the same two-character warehouse code for positions 11–15.
            mSql = "select top 1 isnull((substring(ordercode,11,5)) ,'0') from so_orderpoolbz_ordercode where warehousecode = '"
                + p_warehousecode + "' and orderdate =convert(varchar(10),getdate(),120) order by ordercode desc";
            string[,] strOut = _WMSService._QueryData(mSql, DBNo);
            if (strOut[0, 0] == "0")
            {
                orderNo = strOut[1, 0];
                int tmpNoInt = System.Convert.ToInt32(orderNo);
                tmpNoInt += 100001;
                orderNo = System.Convert.ToString(tmpNoInt).Substring(1, 5);
            }
            else if (strOut[0, 0] == "1")
            {
                orderNo = "00001";
            }
            else if (strOut[0, 0] == "-1")
            {
                str_return[0] = "-1";
                str_return[1] = "create_picktask_all.GetOrdercode_bz,汇总失败,生成播种合单2出错:" + strOut[0, 1] + " sql语句" + mSql;
                return str_return;
            }
            // Warehouse, date and sequence are concatenated after trimming, as in GetOrdercode.
            ordercode = p_warehousecode.Trim() + strDate.Trim() + orderNo.Trim();
            string sql = "insert into so_orderpoolbz_ordercode (warehousecode,ordercode,orderdate) values('"
                + p_warehousecode + "','" + ordercode + "',convert(varchar(10),getdate(),120))";
            string[] str_ordercode = _WMSService.ExecSQL(sql, DBNo);
            if (str_ordercode[0] == "0")
            { }
            else if (str_ordercode[0] == "-1")
            {
                str_return[0] = "-1";
                str_return[1] = "create_picktask_all.GetOrdercode_bz,生成播种合单3出错:" + str_ordercode[1] + " sql语句" + sql;
                return str_return;
            }
            str_return[0] = "0";
            str_return[1] = ordercode;
            return str_return;
        }
        #endregion
        #endregion

    }
}
