/*
 * Summarizes shortage-pick rows from wh_pick_short for one warehouse into stock-allocated pick
 * tasks in wh_pick, then starts replenishment order generation. DoHZ takes a per-warehouse lock
 * through SetLock, loads strategy values and a new wave number from GetGather_Waveno, and handles
 * each pickcode in its own transaction on one ODBC connection. For every short row it holds back
 * reserved and safety stock, then calls CreateTask twice: first for whole-package stock, then for
 * piece stock, passing the unplaced remainder from the first call to the second. CheckBillTypeCtrl
 * and CheckOutDay add expiry filters to the stock query, while GetSubscribeQty and GetSafetyQty
 * supply the quantities held back. The fields s007, s011, s023 and p_warehousecode are set in DoHZ
 * and read by CreateTask and the helpers, so DoHZ has to run on the instance first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Odbc;

namespace WMSService.HZ.出库.任务汇总
{
    /// <summary>
    /// 播种任务汇总
    /// </summary>
    public class create_picktask_short : HzTemplet
    {
        /// <summary>
        /// Passed with the exception stack trace to getErrorRowNow, so logged failures can point
        /// into this file.
        /// </summary>
        string FileName = "create_picktask_short.cs";  //汇总出库任务代码文件名称
        private string _sqlConditon = string.Empty;
        /// <summary>
        /// Written as the taskstatus of every wh_pick row that CreateTask inserts.
        /// </summary>
        private string taskstatus = "P";
        /// <summary>
        /// s002 and s005 are filled from warehouse strategies 002 and 005. s007, s011, s023 and
        /// s025 are reloaded for every short row from the owner's strategy and become "0" when
        /// blank.
        /// </summary>
        private string s001 = string.Empty;
        private string s002 = string.Empty;
        private string s005 = string.Empty;
        private string s007 = string.Empty;
        private string s011 = string.Empty;
        private string s023 = string.Empty;
        private string s025 = string.Empty;
        /// <summary>
        /// Set by DoHZ and read by CheckOutDay, GetSubscribeQty, GetSafetyQty and CreateTask, and
        /// used as the order-code prefix in both order-code generators; those methods depend on
        /// DoHZ having set it on this instance.
        /// </summary>
        private string p_warehousecode = string.Empty;
        private string p_ownercode = string.Empty;
        private string p_custcode = string.Empty;
        private string p_groupcode = string.Empty;
        /// <summary>
        /// Holds the escaped pickcode list after each '@' separator has become quote-comma-quote,
        /// ready to sit inside an IN (...) list.
        /// </summary>
        private string p_ordercode = string.Empty;
        private string p_orderdate = string.Empty;
        private string p_prearrivaldate = string.Empty;
        private string p_billtype = string.Empty;
        private string p_weekday = string.Empty;
        private string p_isurgent = string.Empty;
        private string p_sqlwhere = string.Empty;
        /// <summary>
        /// p_strtype and p_rehztype are given "0" and "N" in DoHZ when blank; because they are
        /// fields, a value set earlier on the same instance is kept.
        /// </summary>
        private string p_strtype = string.Empty;
        private string p_strinfo = string.Empty;
        private string p_hztype = string.Empty;
        private string p_rehztype = string.Empty;

        /// <summary>
        /// 播种任务汇总
        /// </summary>
        /// <param name="p_warehousecode">仓库号</param>
        /// <param name="p_pickCode">出库单id</param>
        /// <param name="DBNo">链接字符串</param>
        /// <returns></returns>
        public string[] DoHZ(string p_warehousecode, string p_pickCode, string DBNo, string Language)
        {
            #region 变量定义
            // Results travel as a two-element array: element 0 is the status ("0" success, "1" a
            // refusal such as missing input or no data, "2" already running, "-1" an error) and
            // element 1 is the message or value.
            string[] returns = new string[2];
            string resultCtrl = string.Empty;
            string sqlCtrl = string.Empty;
            string gather_waveno = string.Empty;

            long aa = HzTemplet.GetRandom();
            string bb = aa.ToString();
            lockNum = "zq";

            int cc = 0;//用于是否需要补货
            // cc is reset for each short row and dd for each pickcode. Once dd is 1, that
            // pickcode's transaction is rolled back and only its replenishment statements are run.
            int dd = 0;//用于判断是否重新汇总
            _DBNo = DBNo;
            this.p_warehousecode = p_warehousecode;
            // Escaped once and reused in every statement below that filters by warehouse.
            string warehouseSql = EscapeSql(p_warehousecode);
            string sqlTop = string.Empty;
            #endregion

            #region 主程序
            try
            {
                #region 校检该仓库是否正在被执行
                // The query result has the status code at [0,0], an error text at [0,1] on "-1",
                // and the first data row at [1,x].
                sqlCtrl = "select status from sm_hzlock where lockcode ='01' and warehousecode ='" + warehouseSql + "' ";
                string[,] Obj = _WMSService._QueryData(sqlCtrl, _DBNo);
                // A query status of "1" ends the run with the Sys_ZGRWHZ_NoLock message before any
                // lock is taken.
                if (Obj[0, 0] == "1")
                {
                    returns[0] = "1";
                    returns[1] = GetPointInfo("Sys_ZGRWHZ_NoLock", Language, _DBNo);
                    return returns;
                }
                if (Obj[0, 0] == "-1") 
                {
                    returns[0] = "-1";
                    returns[1] = "播种任务汇总，查询出库任务汇总的汇总控制状态出错,原因:" + Obj[0, 1];
                    return returns;
                }
                // "Y" in the first data row means the warehouse is already being summarized; that
                // case is reported with status "2".
                resultCtrl = Obj[1, 0];
                if (resultCtrl == "Y")
                {
                    returns[0] = "2";
                    returns[1] = GetPointInfo("Sys_IsRunning", Language, _DBNo);
                    return returns;
                }
                // The lock is taken before the argument checks, so every later early return calls
                // SetLock(..., false) first. A failed SetLock result is returned as is, without an
                // unlock.
                string[] strLock = SetLock(p_warehousecode, true, _DBNo);
                if (strLock[0] != "0")
                {
                    return strLock;
                }
                #endregion 

                #region 校检传入参数
                // An empty warehouse code has already gone through the lock query and SetLock
                // above, so the lock is released before the refusal is reported.
                if (p_warehousecode == string.Empty)
                {
                    SetLock(p_warehousecode, false, _DBNo);
                    returns[0] = "1";
                    returns[1] = GetPointInfo("Public_WarehouseCodeNotEmpty", Language, _DBNo);
                    return returns;
                }
                if (p_pickCode == string.Empty)
                {
                    SetLock(p_warehousecode, false, _DBNo);
                    returns[0] = "1";
                    returns[1] = GetPointInfo("Public_OrderCodeNotEmpty", Language, _DBNo);
                    return returns;
                }
                #endregion

                #region "获取汇总信息"
                // Warehouse strategies 002 and 005 must both exist. A missing one aborts with
                // status "-1" and a message naming the code.
                string[] Arrays = GetSm_StrategyInfoNew_Only(p_warehousecode, "002", _DBNo, Language);
                if (Arrays[0] != "0")
                {
                    SetLock(p_warehousecode, false, _DBNo);
                    returns[0] = "-1";
                    returns[1] = string.Format(GetPointInfo("Public_clNotFound", Language, _DBNo), "002");
                    return returns;
                }
                s002 = Arrays[1];

                Arrays = GetSm_StrategyInfoNew_Only(p_warehousecode, "005", _DBNo, Language);
                if (Arrays[0] != "0")
                {
                    SetLock(p_warehousecode, false, _DBNo);
                    returns[0] = "-1";
                    returns[1] = string.Format(GetPointInfo("Public_clNotFound", Language, _DBNo), "005");
                    return returns;
                }
                s005 = Arrays[1];

                // The wave number is computed once per run, so every task and pick header written
                // below carries the same one.
                string[] waveArr = GetGather_Waveno(_DBNo);
                if (waveArr[0] != "0")
                {
                    SetLock(p_warehousecode, false, _DBNo);
                    return waveArr;
                }
                gather_waveno = waveArr[1];
                #endregion

                #region 清空上次执行单据的汇总状态
                // sqlcondition limits wh_pick_short rows to this warehouse and the requested
                // pickcodes and is appended to the later queries on that table.
                string sqlcondition = " and wh_pick_short.warehouseCode ='" + warehouseSql + "' ";
                // Pickcodes arrive joined by '@'. After quote escaping, "A@B" becomes A','B, which
                // the surrounding quotes turn into in ('A','B').
                p_ordercode = EscapeSql(p_pickCode).Replace("@", "','");
                sqlcondition += " and wh_pick_short.pickcode in ('" + p_ordercode + "')";
                sqlcondition += sqlcondition.Trim();

                if (p_strtype.Trim().Length == 0)
                {
                    p_strtype = "0";
                }
                if (p_rehztype.Trim().Length == 0)
                {
                    p_rehztype = "N";
                }
                // Marks rows with hzstatus 'N' or null as '-' before the transactional work
                // starts. The selects below accept both 'N' and '-', so rows left at '-' by an
                // earlier run are picked up again.
                sqlCtrl = " update wh_pick_short set hzstatus ='-' where 1=1 and isnull(hzstatus,'N') ='N'" + sqlcondition;
                string[] str = _WMSService.ExecSQL(sqlCtrl, _DBNo);
                if (str[0].Equals("-1"))
                {
                    SetLock(p_warehousecode, false, _DBNo);
                    returns[0] = "-1";
                    returns[1] = "播种任务汇总,订单预处理失败：" + str[1] + " sql语句:" + sqlCtrl;
                    return returns;
                }
                #endregion

                // If OpenConnection returns null, the whole block is skipped and the method goes
                // straight to unlocking and replenishment.
                using (OdbcConnection connection = _WMSService.OpenConnection(_DBNo))
                {
                    if (connection != null)
                    {
                        connection.Open();
                        using (OdbcConnEx odbcConnEx = new OdbcConnEx(connection))
                        {
                            #region 寻找符合条件并挂起任务的出库单
                            try
                            {
                                #region 查询出待汇总的单子
                                // Lists the distinct pending pickcodes, each with the platcode
                                // looked up in so_orderpool_h by matching hdcode. That platcode is
                                // copied into every wh_pick row created for the pickcode.
                                sqlCtrl = "select distinct pickcode,(select platcode from so_orderpool_h where hdcode = wh_pick_short.pickcode) as platcode from wh_pick_short where 1=1 and isnull(hzstatus,'N') in ('N','-') " + sqlcondition;
                                List<Hashtable> dt_t = odbcConnEx.QueryData(sqlCtrl);
                                // A null result is reported as a query error, and an empty list as
                                // "1" with the no-data message. Both paths unlock and close the
                                // connection first.
                                if (dt_t == null)
                                {
                                    SetLock(p_warehousecode, false, _DBNo);
                                    connection.Close();
                                    returns[0] = "-1";
                                    returns[1] = "开始缺货重新汇总，汇总出错,查询预处理订单" + sqlCtrl;
                                    return returns;
                                }
                                if (dt_t.Count == 0)
                                {
                                    SetLock(p_warehousecode, false, _DBNo);
                                    connection.Close();
                                    returns[0] = "1";
                                    returns[1] = GetPointInfo("Public_NoData", Language, _DBNo);
                                    return returns;
                                }
                                #endregion

                                foreach (Hashtable hashtable in dt_t)
                                {
                                    // dd and sqlList belong to one pickcode, so each pass starts
                                    // with a cleared flag and a fresh statement list.
                                    dd = 0;
                                    List<string> sqlList = new List<string>();
                                    String PpickCode = _pf.IfNull(hashtable["pickcode"]);
                                    String platcode = _pf.IfNull(hashtable["platcode"]);
                                    string pickCodeSql = EscapeSql(PpickCode);


                                    try
                                    {
                                        // Task rows, tasknum increases and shortnum updates
                                        // written through odbcConnEx for this pickcode are
                                        // committed together when dd stays 0. They are rolled back
                                        // when a row sets dd to 1 or a step fails.
                                        odbcConnEx.BeginTraction(); 
                                        #region 查询出订单头表数据
                                        // Reads the pending short rows of this pickcode, one per
                                        // item line. The ownercode column is aliased erp_corp, and
                                        // clflag is a constant empty column.
                                        sqlCtrl = "select ID,invCode, shortnum,ownercode as erp_corp,erp_warehouseid,'' as clflag,custcode,billtype,shopid,custgroupcode from wh_pick_short where pickcode = '" + pickCodeSql + "' and isnull(hzstatus,'N') in ('N','-') " + sqlcondition;
                                        List<Hashtable> dt = odbcConnEx.QueryData(sqlCtrl);
                                        if (dt == null)
                                        {
                                            SetLock(p_warehousecode, false, _DBNo);
                                            connection.Close();
                                            returns[0] = "-1";
                                            returns[1] = "播种任务汇总，开始循环表头，汇总出错,查询预处理订单" + sqlCtrl;
                                            return returns;
                                        }
                                        if (dt.Count == 0)
                                        {
                                            continue;
                                        }
                                        #endregion
                                        #region 循环单品
                                        foreach (Hashtable hashtable1 in dt)
                                        {
                                            // cc is per short row and decides below whether the
                                            // leftover is recorded as a reduced shortnum or as a
                                            // replenishment request.
                                            cc = 0;
                                            string ID = _pf.IfNull(hashtable1["ID"]);
                                            string invCode = _pf.IfNull(hashtable1["invCode"]);
                                            string shortnum = _pf.IfNull(hashtable1["shortnum"]);
                                            string ownercode = _pf.IfNull(hashtable1["erp_corp"]);
                                            string erp_warehouseid = _pf.IfNull(hashtable1["erp_warehouseid"]);
                                            string custcode = _pf.IfNull(hashtable1["custcode"]);
                                            string billtype = _pf.IfNull(hashtable1["billtype"]);
                                            string shopid = _pf.IfNull(hashtable1["shopid"]);
                                            string custgroupcode = _pf.IfNull(hashtable1["custgroupcode"]);
                                            string isCL = "0";
                                            string sDates = string.Empty;
                                            // The owner-level strategy is loaded again for every
                                            // row, and the values are then read from
                                            // sm_StrategyInfo. This way s007, s011, s023 and s025
                                            // follow each row's owner.
                                            string[] strStrategy = GetSm_StrategyInfoNew(p_warehousecode, ownercode, _DBNo, Language);
                                            if (strStrategy[0] != "0")
                                            {
                                                SetLock(p_warehousecode, false, _DBNo);
                                                odbcConnEx.Rollback();
                                                return strStrategy;
                                            }
                                            // A blank value becomes "0". For s007 and s011, "0"
                                            // selects the first sort variant in CreateTask; for
                                            // s023, "0" is the value the full-box check below
                                            // requires.
                                            s007 = _pf.GetDictionaryValue(sm_StrategyInfo, "007");
                                            if (s007.Trim().Length == 0)
                                            {
                                                s007 = "0";
                                            }

                                            s011 = _pf.GetDictionaryValue(sm_StrategyInfo, "011");
                                            if (s011.Trim().Length == 0)
                                            {
                                                s011 = "0";
                                            }


                                            s023 = _pf.GetDictionaryValue(sm_StrategyInfo, "023");
                                            if (s023.Trim().Length == 0)
                                            {
                                                s023 = "0";
                                            }


                                            s025 = _pf.GetDictionaryValue(sm_StrategyInfo, "025");
                                            if (s025.Trim().Length == 0)
                                            {
                                                s025 = "0";
                                            }

                                            // Item info and properties are loaded per row.
                                            // Package, invname and unitcode are read from
                                            // inventoryInfo, and CheckOutDay reads qualitydaynum
                                            // from inventoryProperty.
                                            string[] strInventoryInfo = GetInventoryInfo(p_warehousecode, invCode, _DBNo, Language);
                                            if (strInventoryInfo[0] != "0")
                                            {
                                                SetLock(p_warehousecode, false, _DBNo);
                                                odbcConnEx.Rollback();
                                                return strInventoryInfo;
                                            }
                                            string[] strInventoryProperty = GetInventoryProperty(p_warehousecode, invCode, _DBNo, Language);
                                            if (strInventoryProperty[0] != "0")
                                            {
                                                SetLock(p_warehousecode, false, _DBNo);
                                                odbcConnEx.Rollback();
                                                return strInventoryProperty;
                                            }
                                            #region 查询出erp库区对应的库区

                                            // Maps the row's ERP owner and ERP warehouse to a WMS
                                            // area. A missing mapping (any status other than "0"
                                            // or "-1") or an empty area code ends the run with
                                            // status "1"; otherwise the area's areatypecode
                                            // becomes isCL.
                                            sqlCtrl = "select isnull(areacode,'') from  BD_ERPSTORETOAREA where warehousecode= '" + warehouseSql + "' and erp_corp ='" + ownercode + "' and erp_warehouseid = '" + erp_warehouseid + "'";
                                            String[,] strerp = _WMSService._QueryData(sqlCtrl, _DBNo);
                                            if (strerp[0, 0] == "0")
                                            {
                                                if (strerp[1, 0] == "")
                                                {
                                                    SetLock(p_warehousecode, false, _DBNo);
                                                    odbcConnEx.Rollback();
                                                    returns[0] = "1";
                                                    returns[1] = string.Format(GetPointInfo("Public_OwnerToAreaNotExist", Language, _DBNo), ownercode, erp_warehouseid);
                                                    return returns;
                                                }
                                                else
                                                {
                                                    // If the mapped area has no bd_areainfo row, the run
                                                    // stops with the Public_AreaInfoNotAll message and
                                                    // the area code.
                                                    sqlCtrl = "select areatypecode from bd_areainfo where areacode = '" + strerp[1, 0] + "' and warehousecode = '" + warehouseSql + "'";
                                                    String[,] strErpArea = _WMSService._QueryData(sqlCtrl, _DBNo);
                                                    if (strErpArea[0, 0] == "0")
                                                    {
                                                        isCL = strErpArea[1, 0];
                                                    }
                                                    else
                                                    {
                                                        SetLock(p_warehousecode, false, _DBNo);
                                                        odbcConnEx.Rollback();
                                                        returns[0] = "1";
                                                        returns[1] = string.Format(GetPointInfo("Public_AreaInfoNotAll", Language, _DBNo), strerp[1, 0]);
                                                        return returns;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (strerp[0, 0] == "-1")
                                                {
                                                    SetLock(p_warehousecode, false, _DBNo);
                                                    odbcConnEx.Rollback();
                                                    returns[0] = "-1";
                                                    returns[1] = "判断erp库区对应时出错,原因:" + strerp[0, 1];
                                                    return returns;
                                                }
                                                else
                                                {
                                                    SetLock(p_warehousecode, false, _DBNo);
                                                    odbcConnEx.Rollback();
                                                    returns[0] = "1";
                                                    returns[1] = string.Format(GetPointInfo("Public_OwnerToAreaNotExist", Language, _DBNo), ownercode, erp_warehouseid);
                                                    return returns;
                                                }
                                            }
                                            #endregion
                                            string sqlWhereS = string.Empty;
                                            // sqlWhereS limits stock to storages in areas mapped
                                            // to this ERP owner and warehouse. Bill-type expiry
                                            // filters may be added to it, and CreateTask appends
                                            // the whole string to its stock query.
                                            sqlWhereS = sqlWhereS + " and BD_STORAGEINFO.areacode in(select areacode from BD_ERPSTORETOAREA where warehouseCode = '" + warehouseSql + "'" + " and erp_corp = '" + ownercode + "' and erp_warehouseid = '" + erp_warehouseid + "')";
                                            // Package and shortnum go through decimal.Parse, so a
                                            // non-numeric value throws. The per-pickcode handler
                                            // catches it, rolls back and returns "-1".
                                            decimal Package = System.Decimal.Parse(_pf.GetDictionaryValue(inventoryInfo, "package"));
                                            decimal Shortnum = System.Decimal.Parse(shortnum);
                                            decimal prAvailableQuantity = 0;
                                            decimal localAvailableQuantity = 0;
                                            decimal safetyQty = 0;
                                            #region 存储区才判断
                                            // Only rows mapped to area type "0" get the expiry
                                            // filter, the reserved quantity and safety stock. For
                                            // other area types safetyQty stays 0, and the
                                            // available-stock cap below is skipped.
                                            if (isCL == "0")
                                            {
                                                string[] strBillTypeCtrl = CheckBillTypeCtrl(custcode, ownercode, invCode, billtype, _DBNo);
                                                if (strBillTypeCtrl[0] != "0")
                                                {
                                                    SetLock(p_warehousecode, false, _DBNo);
                                                    odbcConnEx.Rollback();
                                                    return strBillTypeCtrl;
                                                }
                                                sqlWhereS += strBillTypeCtrl[1];
                                                String[] strSubscribeQty = GetSubscribeQty(custcode, invCode, _DBNo);
                                                if (strSubscribeQty[0] != "0")
                                                {
                                                    SetLock(p_warehousecode, false, _DBNo);
                                                    odbcConnEx.Rollback();
                                                    return strSubscribeQty;
                                                }
                                                // This is the quantity reserved for other customers.
                                                // It is added to safety stock so both are held back
                                                // from this order.
                                                localAvailableQuantity = decimal.Parse(strSubscribeQty[1]);//预约

                                                String[] strSafetyQty = GetSafetyQty(invCode, _DBNo);
                                                if (strSafetyQty[0] != "0")
                                                {
                                                    SetLock(p_warehousecode, false, _DBNo);
                                                    odbcConnEx.Rollback();
                                                    return strSafetyQty;
                                                }
                                                safetyQty = decimal.Parse(strSafetyQty[1]);
                                                safetyQty = safetyQty + localAvailableQuantity;
                                            }
                                            #endregion
                                            // Example: shortnum 30, available stock 40, and safety
                                            // stock 10 plus reserved 5, giving safetyQty 15. Then
                                            // 40 - 15 = 25 < 30, so Shortnum becomes 25 and
                                            // prAvailableQuantity becomes 5. That 5 is added back
                                            // to the leftover further down.
                                            if (safetyQty > 0)
                                            {
                                                // Available stock sums num - tasknum over unfrozen,
                                                // pick-type-0 storages in the warehouse's area type
                                                // 0 areas. This sum does not apply the ERP-area
                                                // filter in sqlWhereS.
                                                sqlCtrl = @"select sum(num-tasknum) from wh_stock ,bd_storageinfo "
                                              + @" where wh_stock.storagecode=bd_storageinfo.storagecode and "
                                              + @" wh_stock.warehouseCode='" + warehouseSql + "'"
                                              + @"  and wh_stock.ownerCode='" + ownercode + "'"
                                              + @" and invCode='" + invCode + "' and isnull(wh_stock.freezestatus,'0')='0' and "
                                              + @" isnull(bd_storageinfo.picktype,'0')='0' and isnull(bd_storageinfo.freezestatus,'0')='0' "
                                              + @" and num-tasknum>0 "
                                              + @"  and "
                                              + @" bd_storageinfo.areacode "
                                              + @"  in (select areacode "
                                              + @" from bd_areainfo where warehouseCode='" + warehouseSql + "'"
                                              + @" and "
                                              + @" areatypecode='0' ) "
                                              + @"  ";

                                                string[,] strAvailableQuantity = _WMSService._QueryData(sqlCtrl, _DBNo);
                                                if (strAvailableQuantity[0, 0] == "0")
                                                {
                                                    string strQty = strAvailableQuantity[1, 0];
                                                    // A sum that _pf.IsNumber rejects counts as 0
                                                    // available.
                                                    decimal dQty = _pf.IsNumber(strQty) ? decimal.Parse(strQty) : 0;
                                                    // If dQty is below safetyQty, Shortnum turns
                                                    // negative. For example, -5 with package 12 gives
                                                    // bigNum -12 and smallNum 7, so neither CreateTask
                                                    // call runs, and prAvailableQuantity (35) brings the
                                                    // leftover back to the original 30.
                                                    if (Shortnum > (dQty - safetyQty))
                                                    {
                                                        Shortnum = dQty - safetyQty;
                                                    }
                                                    prAvailableQuantity = decimal.Parse(shortnum) - Shortnum;
                                                }
                                                else if (strAvailableQuantity[0, 0] == "-1")
                                                {
                                                    SetLock(p_warehousecode, false, _DBNo);
                                                    odbcConnEx.Rollback();
                                                    returns[0] = "-1";
                                                    returns[1] = "播种任务汇总，查询可用库存报错：" + strAvailableQuantity[0, 1];
                                                    return returns;
                                                }
                                            }
                                            // Splits the quantity into whole packages and a
                                            // remainder. Shortnum 30 with Package 12 gives
                                            // totalPickNum 2, bigNum 24 and smallNum 6. A Package
                                            // of 0 makes the decimal division throw, which the
                                            // per-pickcode handler catches.
                                            decimal totalPickNum = Math.Floor(Shortnum / Package);
                                            decimal bigNum = totalPickNum * Package;
                                            decimal smallNum = Shortnum - bigNum;
                                            decimal surplusnum = bigNum;

                                            #region 创建整托任务
                                            // Whole-package allocation runs first, and CreateTask
                                            // returns what it could not place. For example, 24
                                            // requested against one storage with 12 whole units
                                            // free returns 12.
                                            if (surplusnum > 0)
                                            {
                                                returns = CreateTask(true, odbcConnEx, connection, surplusnum, sqlWhereS, invCode, Package, gather_waveno, PpickCode, custcode, billtype, custgroupcode, shopid, "N", "", ownercode, "", ID, platcode, _DBNo);
                                                if (returns[0] != "0")
                                                {
                                                    SetLock(p_warehousecode, false, _DBNo);
                                                    odbcConnEx.Rollback();
                                                    return returns;
                                                }
                                                surplusnum = decimal.Parse(returns[1]);
                                            }
                                            #endregion
                                            // The unplaced whole-package part joins the remainder,
                                            // so piece storages can cover it as well: 12 + 6 = 18.
                                            surplusnum = surplusnum + smallNum;
                                            #region 创建拆零任务
                                            if (surplusnum > 0)
                                            {
                                                returns = CreateTask(false, odbcConnEx, connection, surplusnum, sqlWhereS, invCode, Package, gather_waveno, PpickCode, custcode, billtype, custgroupcode, shopid, "N", "", ownercode, "", ID, platcode, _DBNo);
                                                if (returns[0] != "0")
                                                {
                                                    SetLock(p_warehousecode, false, _DBNo);
                                                    odbcConnEx.Rollback();
                                                    return returns;
                                                }
                                                surplusnum = decimal.Parse(returns[1]);
                                            }
                                            #endregion
                                            // Whatever is still unplaced after both passes may
                                            // lead to a replenishment request instead of remaining
                                            // as a shortage.
                                            string ispiece = string.Empty;
                                            if (surplusnum > 0)
                                            {
                                                #region 检查该商品是否能拆零
                                                sqlCtrl = "select top 1 ispiece from bd_inventory_property  where   invCode='" + invCode + "' and warehousecode ='" + warehouseSql + "'";
                                                string[,] strFormula = _WMSService._QueryData(sqlCtrl, _DBNo);
                                                if (strFormula[0, 0] == "0")
                                                {
                                                    ispiece = strFormula[1, 0];
                                                }
                                                else if (strFormula[0, 0] == "-1")
                                                {
                                                    SetLock(p_warehousecode, false, _DBNo);
                                                    odbcConnEx.Rollback();
                                                    returns[0] = "-1";
                                                    returns[1] = "查询拆零标志失败，" + strFormula[0, 1] + " sql语句：" + sqlCtrl;
                                                    return returns;
                                                }
                                                #endregion

                                                #region 零数有满箱
                                                // The replenishment case needs less than one package
                                                // left, s023 equal to "0", the item flagged ispiece
                                                // "1", and a whole-stock storage (ispiece 0,
                                                // replenishstatus '1') holding at least one full
                                                // package of the item. A match sets cc for this row
                                                // and dd for the whole pickcode.
                                                if (surplusnum < Package && s023 == "0" && ispiece == "1")
                                                {
                                                    sqlCtrl = " select   top 1 wh_stock.invCode  from wh_stock  ,bd_storageinfo "
                                                            + @" where wh_stock.storagecode=bd_storageinfo.storagecode  "
                                                            + @" and wh_stock.warehouseCode='" + warehouseSql + "'"
                                                            + @" and isnull(wh_stock.ownerCode,'') ='" + ownercode + "'"
                                                            + @" and wh_stock.invCode='" + invCode + "'"
                                                            + @" and  isnull(bd_storageinfo.picktype,'0')='0' and isnull(bd_storageinfo.freezestatus,'0')='0' "
                                                            + @" and isnull(wh_stock.freezestatus,'0')='0' and ( cast(isnull(wh_stock.num,0)-isnull(wh_stock.tasknum,0)  as int  )/" + Package + ")>0"
                                                            + sqlWhereS
                                                            + @" and bd_storageinfo.ispiece=0 "
                                                            + @" and isnull(bd_storageinfo.replenishstatus,'0')='1' ";

                                                    string[,] strHas = _WMSService._QueryData(sqlCtrl, odbcConnEx);
                                                    if (strHas[0, 0] == "0")
                                                    {
                                                        cc = 1;
                                                        dd = 1;
                                                    }
                                                    else if (strHas[0, 0] == "-1")
                                                    {
                                                        SetLock(p_warehousecode, false, _DBNo);
                                                        odbcConnEx.Rollback();
                                                        returns[0] = "-1";
                                                        returns[1] = "服务，create_picktask_short,result_s20，sql语句执行失败," + sqlCtrl;
                                                        return returns;
                                                    }
                                                }
                                                #endregion
                                            }
                                            #region 预约+安全库存处理
                                            // The quantity held back for reservations and safety
                                            // stock is added back, so the short row records it as
                                            // still missing.
                                            surplusnum = surplusnum + prAvailableQuantity;
                                            #endregion
                                            if (surplusnum > 0)
                                            {
                                                string invname = _pf.GetDictionaryValue(inventoryInfo, "invname");
                                                string unitcode = _pf.GetDictionaryValue(inventoryInfo, "unitcode");

                                                #region 创建缺货单品
                                                // With cc 0, the row's shortnum is overwritten with
                                                // the leftover. Its hzstatus is left alone, so the
                                                // pending filters still select it in a later run.
                                                if (cc == 0)
                                                {
                                                    odbcConnEx.commandText = " update WH_PICK_SHORT set shortnum = " + surplusnum + " where  id = " + ID + " and pickcode='" + pickCodeSql + "' and warehousecode ='" + warehouseSql + "'";
                                                    odbcConnEx.ExecuteScalar();
                                                }
                                                else if (cc == 1)//存在单品库存的，生成补货单
                                                {
                                                    // With cc 1, today's open (status '0') replenishment
                                                    // request for this owner and item is deleted and
                                                    // inserted again, so repeated runs on one day
                                                    // replace it rather than adding another. Both
                                                    // statements are only queued in sqlList here.
                                                    sqlCtrl = " delete from wh_replenish_incode where warehouseCode='" + warehouseSql + "'"
                                                             + "  and  ownerCode='" + ownercode + "'"
                                                             + "  and  CONVERT(varchar(10),  hztime , 120 )=CONVERT(varchar(10),  getdate() , 120)  and invCode= '" + invCode + "' and status='0'";
                                                    sqlCtrl = string.Format(sqlCtrl);
                                                    sqlList.Add(sqlCtrl);
                                                    sqlCtrl = " insert into wh_replenish_incode(warehouseCode,ownerCode,invCode,producenum,storagecode,hztime,status) values "
                                                            + "('" + warehouseSql + "','" + ownercode + "','" + invCode + "','','',getdate(),'0')";
                                                    sqlCtrl = string.Format(sqlCtrl);
                                                    sqlList.Add(sqlCtrl);
                                                }
                                            	#endregion
                                            }
                                            else
                                            {
                                                // The row is fully covered: shortnum is zeroed and
                                                // hzstatus becomes '5', which the pending filters
                                                // ('N' or '-') no longer select.
                                                odbcConnEx.commandText = " update WH_PICK_SHORT set  shortnum=0,  hzstatus='5' where  id = " + ID + " and pickcode='" + pickCodeSql + "' and warehousecode ='" + warehouseSql + "'";
                                                odbcConnEx.ExecuteScalar();
                                            }
                                        }
                                        #endregion
                                        #region 检查是否还有没汇总的单品
                                        // With no replenishment need, the pick header gets
                                        // taskstatus 'm' and this run's wave number, and all of
                                        // the pickcode's work is committed.
                                        if (dd == 0)
                                        {
                                            odbcConnEx.commandText = " update wh_pick_h set taskstatus='m',gather_waveno='" + gather_waveno + "'" + " where  pickcode='" + pickCodeSql + "' and warehousecode ='" + warehouseSql + "'";
                                            odbcConnEx.ExecuteScalar();
                                            odbcConnEx.Commit();
                                        }
                                        #endregion
                                        #region 缺货生成补货
                                        // With a replenishment need, all tasks, tasknum increases
                                        // and shortnum updates of this pickcode are rolled back.
                                        // The bhflag='Y' update and the queued replenish
                                        // statements are then passed as one array to ExecSQLS on
                                        // _DBNo.
                                        if (dd == 1)
                                        {
                                            odbcConnEx.Rollback();
                                            sqlCtrl = " update WH_PICK_SHORT set bhflag='Y' where  pickcode='" + pickCodeSql + "' and warehousecode ='" + warehouseSql + "'";
                                            sqlList.Add(sqlCtrl);
                                            String[] Sql_String_Array_bh_create;

                                            Sql_String_Array_bh_create = _WMSService.ExecSQLS(sqlList.ToArray(), _DBNo);
                                            if (Sql_String_Array_bh_create[0] != "0")
                                            {
                                                SetLock(p_warehousecode, false, _DBNo);
                                                
                                                // On failure the statements are joined with "||"
                                                // into the message, so the whole batch that was
                                                // attempted can be read in the result.
                                                string[] sqlL = sqlList.ToArray();
                                                string sqlStr = string.Empty;
                                                for (int a = 0; a < sqlL.Length; a++)
                                                {
                                                    sqlStr = sqlStr + sqlL[a] + "||";
                                                }
                                                returns[0] = "-1";
                                                returns[1] = "播种任务汇总。生成补货单品失败:" + Sql_String_Array_bh_create[1] + "sql语句：" + sqlStr;
                                                return returns;	
                                            }
                                        }
                                        #endregion
                                    }
                                    catch (Exception ee)
                                    {
                                        // Any exception inside one pickcode rolls back that
                                        // pickcode, unlocks, logs through InLog and stops the run.
                                        // Pickcodes committed earlier in the loop stay committed.
                                        SetLock(p_warehousecode, false, _DBNo);
                                        odbcConnEx.Rollback();
                                        returns[0] = "-1";
                                        returns[1] = "汇总失败";
                                        InLog("播种任务汇总,汇总失败", getErrorRowNow(ee.StackTrace, FileName) + "\r\n 错误信息:" + ee.Message, "", _DBNo);
                                        return returns;

                                    }
                                }
                            }
                            catch (Exception ee)
                            {
                                // Catches exceptions raised outside the per-pickcode handler, such
                                // as in the pending-pickcode query. No rollback is issued here; it
                                // unlocks, logs and returns "-1".
                                SetLock(p_warehousecode, false, _DBNo);
                                returns[0] = "-1";
                                returns[1] = "汇总失败";
                                InLog("播种任务汇总,汇总失败", getErrorRowNow(ee.StackTrace, FileName) + "\r\n 错误信息:" + ee.Message, "", _DBNo);
                                return returns;
                            }
                            #endregion
                        }
                    }
                }
                // On normal completion the lock is released before create_replenish_order.DoHZ
                // runs, and that call's result becomes the return value of this method.
                SetLock(p_warehousecode, false, _DBNo);
                #region 生成补货单

                HZ.订单补货.create_replenish_order hzBh = new HZ.订单补货.create_replenish_order();
                returns = hzBh.DoHZ(p_warehousecode, "", "1", "", _DBNo, Language);
                #endregion
            }
            catch (Exception ee)
            {
                // Catch-all for the lock checks, setup, connection handling and the replenishment
                // call. It unlocks, logs through InLog and returns "-1".
                SetLock(p_warehousecode, false, _DBNo);
                returns[0] = "-1";
                returns[1] = "播种任务汇总,汇总失败";
                InLog("播种任务汇总,汇总失败", getErrorRowNow(ee.StackTrace, FileName) + "\r\n 错误信息:" + ee.Message, "", _DBNo);
                return returns;
            }
            return returns;
            #endregion
        }

        #region 获取波次

        /// <summary>
        /// 生成出库的波次号
        /// </summary>
        /// <param name="DBNo">链接字符串</param>
        /// <returns></returns>
        public string[] GetGather_Waveno(string DBNo)
        {
            string[] returns = new string[2];
            string gather_no = string.Empty;
            string deversionyear = string.Empty;
            string hdevercodemax = string.Empty;
            string hdevercodePickMax = string.Empty;
            // Returns one row with today's date as yyyyMMdd (style 112) and the highest
            // gather_waveno stamped today in WH_PICK and in WH_PICK_SHORT. SYSOBJECTS only serves
            // as a row source.
            string Sql_String_Tx = "select top 1 CONVERT(varchar(10),GETDATE(),112),(select top 1 gather_waveno from WH_PICK where hzdate = convert(varchar(10),getdate(),120) order by gather_waveno desc),(select top 1 gather_waveno from WH_PICK_SHORT where hzdate = convert(varchar(10),getdate(),120) order by gather_waveno desc) from SYSOBJECTS";

            string[,] Tx = _WMSService._QueryData(Sql_String_Tx, DBNo);

            if (Tx[0, 0] == "0")
            {
                deversionyear = Tx[1, 0];
                // A missing maximum in either table reads as "0", so a day without waves falls
                // through to the first-number branch.
                hdevercodemax = Tx[1, 1] != string.Empty ? Tx[1, 1] : "0";
                hdevercodePickMax = Tx[1, 2] != string.Empty ? Tx[1, 2] : "0";
            }
            else if (Tx[0, 0] == "-1")
            {
                returns[0] = "-1";
                returns[1] = "校检拣选信息表汇总波次号出错:" + Tx[0, 1];
                return returns; 
            }
            // String comparison picks the larger of the two maxima. This matches numeric order
            // while both are digit strings of equal length.
            int nRes = hdevercodePickMax.CompareTo(hdevercodemax);
            if (nRes > 0)
            {
                hdevercodemax = hdevercodePickMax;
            }
            // With no wave yet today, the number is the date followed by 0001.
            if (hdevercodemax == "0")
            {
                gather_no = deversionyear + "0001";
            }
            else
            {
                // The four characters after the 8-character date are incremented through an
                // offset: 0007 + 10001 = 10008, and dropping the leading digit leaves 0008, which
                // keeps the zero padding. At 9999 the sum is 20000 and the suffix becomes 0000. A
                // stored wave shorter than 12 characters makes Substring throw.
                int getcode = Convert.ToInt32(hdevercodemax.Substring(8, 4));
                getcode = getcode + 10001;
                hdevercodemax = Convert.ToString(getcode);
                gather_no = deversionyear + hdevercodemax.Substring(1, 4);
            }
            returns[0] = "0";
            returns[1] = gather_no;
            return returns;
        }
        #endregion 

        #region 汇总时需要用到的函数
        /// <summary>
        /// 单品处理单据类型的校检
        /// </summary>
        /// <param name="custCode">客户编码</param>
        /// <param name="ownercode">erp货主</param>
        /// <param name="invCode">物料编码</param>
        /// <param name="billtype">出库单据类型</param>
        /// <param name="DBNo">链接字符串</param>
        /// <returns></returns>
        public string[] CheckBillTypeCtrl(string custCode, string ownercode, string invCode, string billtype, string DBNo)
        {
            string[] returns = new string[] { "0", "" };
            string resultCtrl = string.Empty;
            // Looks for a bd_billtype_b row with ctrflag 'Y' and billtype 'S' for this bill id;
            // only then does CheckOutDay build expiry filters. Without such a row the result keeps
            // its initial {"0", ""}, meaning no extra stock filter.
            string sqlCtrl = "select ctrflag from bd_billtype_b aa where aa.billid='" + billtype + "' and ctrflag ='Y' and billtype ='S' ";
            string[,] strAaa = _WMSService._QueryData(sqlCtrl, DBNo);
            if (strAaa[0, 0] == "0")
            {
                returns = CheckOutDay(custCode, ownercode, invCode, billtype, DBNo);
            }
            else if (strAaa[0, 0] == "-1")
            {
                returns[0] = "-1";
                returns[1] = "汇总失败,校检单据批号效期策略失败:" + strAaa[0, 1];
                return returns;
            }
            return returns;
        }

        /// <summary>
        /// 出库天数校检
        /// </summary>
        /// <param name="custCode">客户编码</param>
        /// <param name="ownercode">erp货主</param>
        /// <param name="invCode">物料编码</param>
        /// <param name="billtype">出库单据类型</param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] CheckOutDay(string custCode, string ownercode, string invCode, string billtype, string DBNo)
        {
            string[] returns = new string[2];
            // The item's shelf-life days come from inventoryProperty. Convert.ToInt32 throws on
            // non-numeric text, and a value of 0 or less skips every rule, returning "0" with an
            // empty filter.
            string safeOutday = _pf.GetDictionaryValue(inventoryProperty, "qualitydaynum");
            string sqlWhere = string.Empty;
            if (Convert.ToInt32(safeOutday) > 0)
            {
                // This item rule applies per bill type. Stock must expire later than today plus
                // daysnum, compared against a yyyy-mm-dd string (style 120 cut to 10 characters).
                string sqlCtrl = "select daysnum from BD_INVENTORYOUTDAY aa where aa.warehouseCode = '" + EscapeSql(p_warehousecode) + "' and invCode = '" + invCode + "' and  aa.typecode='" + billtype + "'";
                string[,] strArr = _WMSService._QueryData(sqlCtrl, DBNo);
                if (strArr[0, 0] == "0")
                {
                    string tmpSafeOutday = strArr[1, 0];
                    sqlWhere = sqlWhere + " and (wh_stock.expirydate>CONVERT(varchar(10), DATEADD(day," + tmpSafeOutday + " ,GETDATE() ) , 120 ) )";
                }
                else if (strArr[0, 0] == "-1")
                {
                    returns[0] = "-1";
                    returns[1] = "汇总失败,校检单品出库天数出错:" + strArr[0, 1];
                    return returns;
                }
                sqlCtrl = "select daysrate from BD_INVENTORYOUTDAY aa where aa.warehouseCode = '" + EscapeSql(p_warehousecode) + "' and invCode = '" + invCode + "' and  aa.typecode='" + billtype + "'";
                string[,] strArr1 = _WMSService._QueryData(sqlCtrl, DBNo);
                if (strArr1[0, 0] == "0")
                {
                    string dayRate = strArr1[1, 0];
                    // Ratio rule: days left before expiry must exceed shelf-life days times
                    // daysrate percent. With 365 days and daysrate 30, stock needs more than 109.5
                    // days left.
                    sqlWhere = sqlWhere + " and  (   datediff(day,CONVERT(varchar(10), GETDATE(), 120),wh_stock.expirydate)  > (" + safeOutday + " * " + dayRate + "/100.00 ) )";
                }
                else if (strArr1[0, 0] == "-1")
                {
                    returns[0] = "-1";
                    returns[1] = "汇总失败,校检单品出库比例出错:" + strArr1[0, 1];
                    return returns;
                }

                // Customer rules apply when the trimmed categorycode is a prefix of the item code
                // (charindex = 1), so category AB covers item AB123. Rows with ctrtype '1' hold a
                // day count, used like the item day rule.
                sqlCtrl = "select daysnum from BD_CUSTOMEROUTDAY aa where aa.warehouseCode = '" + EscapeSql(p_warehousecode) + "' and ownercode ='" + ownercode + "' and custCode = '" + custCode + "'  and charindex(dbo.trim(categorycode),dbo.trim('" + invCode + "')) = 1 and ctrtype ='1'";
                string[,] strArr2 = _WMSService._QueryData(sqlCtrl, DBNo);
                if (strArr2[0, 0] == "0")
                {
                    string tmpSafeOutday = strArr2[1, 0];
                    sqlWhere = sqlWhere + " and (wh_stock.expirydate>CONVERT(varchar(10), DATEADD(day," + tmpSafeOutday + " ,GETDATE() ) , 120 ))";
                }
                else if (strArr2[0, 0] == "-1")
                {
                    returns[0] = "-1";
                    returns[1] = "汇总失败,校检客户出库天数出错:" + strArr2[0, 1];
                    return returns;
                }
                // Rows with ctrtype '0' use daysnum as a percentage of shelf life, built like the
                // item ratio rule. All found rules are joined with AND, so the strictest one
                // decides which stock qualifies.
                sqlCtrl = "select daysnum from BD_CUSTOMEROUTDAY aa where aa.warehouseCode = '" + EscapeSql(p_warehousecode) + "' and ownercode ='" + ownercode + "' and custCode = '" + custCode + "' and charindex(dbo.trim(categorycode),dbo.trim('" + invCode + "')) = 1 and ctrtype ='0'";
                string[,] strArr3 = _WMSService._QueryData(sqlCtrl, DBNo);
                if (strArr3[0, 0] == "0")
                {
                    string dayRate = strArr3[1, 0];
                    sqlWhere = sqlWhere + " and  (   datediff(day,CONVERT(varchar(10), GETDATE(), 120),wh_stock.expirydate)  > (" + safeOutday + " * " + dayRate + "/100.00 ) )";
                }
                else if (strArr3[0, 0] == "-1")
                {
                    returns[0] = "-1";
                    returns[1] = "汇总失败,校检客户出库比例出错:" + strArr3[0, 1];
                    return returns;
                }
            }
            returns[0] = "0";
            returns[1] = sqlWhere;
            return returns;
        }

        /// <summary>
        /// 获得预约库存信息
        /// </summary>
        /// <param name="custCode">客户编码</param>
        /// <param name="invCode">物料编码</param>
        /// <param name="DBNo">链接字符串</param>
        /// <returns></returns>
        public string[] GetSubscribeQty(string custCode, string invCode, string DBNo)
        {
            string[] returns = new string[2];
            decimal localAvailableQuantity = 0;
            // Sums active reservations for this item that are held by customers other than
            // custCode: flag 'Y' and an end date of today or later, compared as yyyy-mm-dd text.
            // The requesting customer's own reservation is therefore not held back from it.
            string sqlCtrl = "select sum(num) from BD_BOOKSTOCK where warehouseCode = '" + EscapeSql(p_warehousecode) + "' and  invCode= '" + invCode + "' and flag='Y'  and custCode<>'" + custCode + "' and CONVERT(varchar(10),  enddate , 120) >= CONVERT(varchar(10),GETDATE(),120)";
            string[,] strSubscribeQty = _WMSService._QueryData(sqlCtrl, DBNo);
            if (strSubscribeQty[0, 0] == "0")
            {
                // A sum that _pf.IsNumber rejects becomes 0. The value is returned as text, and
                // DoHZ parses it again with decimal.Parse.
                localAvailableQuantity = _pf.IsNumber(strSubscribeQty[1, 0]) ? decimal.Parse(strSubscribeQty[1, 0]) : 0;
            }
            else if (strSubscribeQty[0, 0] == "-1")
            {
                returns[0] = "-1";
                returns[1] = "汇总失败,校检预约库存信息失败:" + strSubscribeQty[0, 1];
                return returns;
            }

            returns[0] = "0";
            returns[1] = Convert.ToString(localAvailableQuantity);
            return returns;
        }

        /// <summary>
        /// 获得单品安全库存
        /// </summary>
        /// <param name="invCode">物料编码</param>
        /// <param name="DBNo">连接字符串</param>
        /// <returns></returns>
        public string[] GetSafetyQty(string invCode, string DBNo)
        {
            string[] returns = new string[2];
            decimal safetyQty = 0;
            // Reads the item's safety stock for the warehouse stored by DoHZ; isnull turns a null
            // safenum into 0.
            string sqlCtrl = "select isnull(safenum,0) from bd_inventory_property where invcode = '" + invCode + "' and warehousecode ='" + EscapeSql(p_warehousecode) + "'";
            string[,] strSubscribeQty = _WMSService._QueryData(sqlCtrl, DBNo);
            if (strSubscribeQty[0, 0] == "0")
            {
                // Any query status other than "0" or "-1" leaves safetyQty at 0, so an item
                // without a property row holds nothing back.
                safetyQty = _pf.IsNumber(strSubscribeQty[1, 0]) ? decimal.Parse(strSubscribeQty[1, 0]) : 0;
            }
            else if (strSubscribeQty[0, 0] == "-1")
            {
                returns[0] = "-1";
                returns[1] = "汇总失败,校检安全库存信息失败:" + strSubscribeQty[0, 1];
                return returns;
            }
            returns[0] = "0";
            returns[1] = Convert.ToString(safetyQty);
            return returns;
        }

        /// <summary>
        /// 出库任务创建
        /// </summary>
        /// <param name="isWhole">是否整托优先</param>
        /// <param name="odbcConnEx">自定义链接对象</param>
        /// <param name="connection">链接对象</param>
        /// <param name="leftnum">剩余出库量</param>
        /// <param name="sqlwhere_stock">带入库存查询语句</param>
        /// <param name="invCode">物料</param>
        /// <param name="package">箱规</param>
        /// <param name="gather_waveno">波次号</param>
        /// <param name="pickcode">出库单</param>
        /// <param name="custCode">客户信息</param>
        /// <param name="billtype">单据类型</param>
        /// <param name="groupcode">客户群组</param>
        /// <param name="shopid">店铺编号</param>
        /// <param name="isurgent">是否紧急</param>
        /// <param name="mtype">判断生成对象-新增--1,拆零orm-ST</param>
        /// <param name="ownercode">erp货主</param>
        /// <param name="sflag">正常-1,结余-2</param>
        /// <param name="ID">主键</param>
        /// <param name="platcode">平台单号</param>
        /// <param name="DBNo">链接字符串</param>
        /// <returns></returns>
        public string[] CreateTask(bool isWhole, OdbcConnEx odbcConnEx, OdbcConnection connection, decimal leftnum, string sqlwhere_stock,
            string invCode, decimal package, string gather_waveno, string pickcode, string custCode,
            string billtype, string groupcode, string shopid, string isurgent, string mtype, string ownercode, string sflag, string ID, string platcode,
            string DBNo)
        {
            // Picks stock rows for one item and owner, reserves them by raising tasknum, and
            // writes one wh_pick row per storage used. Element 1 of the result is the quantity it
            // could not place.
            string[] returns = new string[2];
            string sqlSelectWhole = string.Empty;
            if (isWhole)//整托优先
            {
                // Whole mode only offers storages with ispiece '0' that hold at least one full
                // package. realnum rounds free stock down to whole packages: 25 free with package
                // 12 gives 24.
                sqlSelectWhole = @" select " 
                              +  " wh_stock.id,"
                              + @" wh_stock.storagecode," 
                              + "wh_stock.palletcode,"
                              + "wh_stock.producenum,"
                              + "cast((wh_stock.num-tasknum )/" + package + @" as int )*" + package + @" as realnum,"
                              + "wh_stock.producedate,"
                              + "wh_stock.expirydate,"
                              + "bd_storageinfo.areacode,"
                              + "wh_stock.inbatch, "
                              + "wh_stock.custCode,"
                              + "bd_storageinfo.storagetype,"
                              + "bd_storageinfo.ispiece,"
                              + "BD_AREAINFO.downorder,"
                              + "BD_STORAGEINFO.toolcode "
                              + " from WH_STOCK,"
                              + "BD_STORAGEINFO,"
                              + "BD_AREAINFO"
                              + "  where WH_STOCK.warehouseCode = BD_STORAGEINFO.warehouseCode"
                              + @" and BD_STORAGEINFO.warehouseCode = BD_AREAINFO.warehouseCode" 
                              + @" and WH_STOCK.storagecode = BD_STORAGEINFO.storagecode "
                              + @" and BD_STORAGEINFO.areacode = BD_AREAINFO.areacode "

                              + @" and wh_stock.warehouseCode='" + EscapeSql(p_warehousecode) + "'"
                              + @" and wh_stock.ownerCode = '" + ownercode + "'" 
                              + @" and wh_stock.invCode='" + invCode + "'"
                              + @" and isnull(bd_storageinfo.picktype,'0')='0' "
                              + @" and isnull(bd_storageinfo.freezestatus,'0')='0'"
                              + @" and  isnull(wh_stock.freezestatus,'0')='0' "
                              + @"  and ( cast((wh_stock.num-wh_stock.tasknum) as int   )/" + package + @" )>0" 
                              + sqlwhere_stock 
                              + @" and bd_storageinfo.ispiece ='0' order by wh_stock.warehouseCode ";
            }
            else
            {
                // Piece mode offers storages with ispiece '1' with any positive free quantity, and
                // counts that quantity in full.
                sqlSelectWhole = @"select " 
                              + " wh_stock.id,"
                              + "wh_stock.storagecode,"
                              + "wh_stock.palletcode,"
                              + "wh_stock.producenum,"
                              + "(wh_stock.num-tasknum )as realnum,"
                              + "wh_stock.producedate,"
                              + "wh_stock.expirydate,"
                              + "bd_storageinfo.areacode,"
                              + "wh_stock.inbatch, "
                              + "wh_stock.custCode,"
                              + "bd_storageinfo.storagetype,"
                              + "bd_storageinfo.ispiece,"
                              + "BD_AREAINFO.downorder,"
                              + "BD_STORAGEINFO.toolcode "
                              + " from WH_STOCK,"
                              + "BD_STORAGEINFO,"
                              + "BD_AREAINFO"
                              + "  where WH_STOCK.warehouseCode = BD_STORAGEINFO.warehouseCode"
                              + @" and BD_STORAGEINFO.warehouseCode = BD_AREAINFO.warehouseCode"
                              + @" and WH_STOCK.storagecode = BD_STORAGEINFO.storagecode "
                              + @" and BD_STORAGEINFO.areacode = BD_AREAINFO.areacode "

                              + @" and wh_stock.warehouseCode='" + EscapeSql(p_warehousecode) + "'"
                              + @" and wh_stock.ownerCode = '" + ownercode + "'"
                              + @" and wh_stock.invCode='" + invCode + "'" 
                              + @" and isnull(bd_storageinfo.picktype,'0')='0' "
                              + @" and isnull(bd_storageinfo.freezestatus,'0')='0'"
                              + @" and  isnull(wh_stock.freezestatus,'0')='0' "
                              + @"  and (wh_stock.num-wh_stock.tasknum) >0"
                              + sqlwhere_stock
                              + @" and bd_storageinfo.ispiece ='1' order by wh_stock.warehouseCode ";
            }
            // After warehouse, s011 decides whether expiry date or inbound batch sorts first. Any
            // other value adds neither key.
            if (s011 == "0") 
            {
                sqlSelectWhole += "  ,expirydate , inbatch ";
            }
            if (s011 == "1") 
            {
                sqlSelectWhole += " , inbatch  ,expirydate ";
            }
            // Area downorder always follows. The storagecode segments chosen by s007 then come
            // last.
            sqlSelectWhole += " ,downorder ";
            // s007 reorders three storagecode segments as the last sort keys: characters 5-7, 8-10
            // and 11. A value other than 0, 1 or 2 leaves them out.
            if (s007 == "0")//库区，货架，深层次
            {
                sqlSelectWhole += ",substring(bd_storageinfo.storagecode,5,3),substring(bd_storageinfo.storagecode,8,3),substring(bd_storageinfo.storagecode,11,1) ";
            }
            if (s007 == "1")//库区，货架，深层次
            {
                sqlSelectWhole += ",substring(bd_storageinfo.storagecode,5,3),substring(bd_storageinfo.storagecode,11,1),substring(bd_storageinfo.storagecode,8,3) ";
            }
            if (s007 == "2")//库区，货架，深层次
            {
                sqlSelectWhole += ",substring(bd_storageinfo.storagecode,11,1),substring(bd_storageinfo.storagecode,5,3),substring(bd_storageinfo.storagecode,8,3) ";

            }
            // A null result is an error. No rows returns leftnum unchanged with status "0", which
            // DoHZ treats as nothing placed and carries on.
            List<Hashtable> dt = odbcConnEx.QueryData(sqlSelectWhole);
            if (dt == null)
            {
                returns[0] = "-1";
                returns[1] = "播种任务寻找库存出错,请查看日志文件 isWhole=" + isWhole + " " + sqlSelectWhole;
                return returns;
            }
            else if (dt.Count == 0)
            {
                returns[0] = "0";
                returns[1] = Convert.ToString(leftnum);
                return returns;
            }
            foreach (Hashtable hashtable in dt)
            {
                String id = _pf.IfNull(hashtable["id"]);
                String storagecode = _pf.IfNull(hashtable["storagecode"]);
                String palletcode = _pf.IfNull(hashtable["palletcode"]);
                String producenum = _pf.IfNull(hashtable["producenum"]);
                String producedate = _pf.IfNull(hashtable["producedate"]);
                String expirydate = _pf.IfNull(hashtable["expirydate"]);
                String realnum = _pf.IfNull(hashtable["realnum"]);
                String areacode = _pf.IfNull(hashtable["areacode"]);
                String inbatch = _pf.IfNull(hashtable["inbatch"]);
                String toolcode = _pf.IfNull(hashtable["toolcode"]);
                Decimal realquantitynum = 0;
                string cktype = "1";
                // Greedy fill in sort order: with leftnum 25 and rows of 12, 12 and 12, the takes
                // are 12, 12 and 1, and the loop stops once leftnum reaches 0.
                if (leftnum > decimal.Parse(realnum))
                {
                    realquantitynum = decimal.Parse(realnum);
                    leftnum = leftnum - realquantitynum;
                }
                else
                {
                    realquantitynum = leftnum;
                    leftnum = 0;
                }
                // Raising tasknum by the quantity taken reduces the free stock (num - tasknum)
                // that later stock queries see.
                odbcConnEx.commandText = @"update wh_stock set wh_stock.tasknum=wh_stock.tasknum+" + realquantitynum + " where wh_stock.id=" + id + "";
                odbcConnEx.ExecuteScalar();

                // taskpack is the quantity in packages cast to two decimals, so 18 with package 12
                // gives 1.50. picknum starts at 0.00, cktype is "1", and taskstatus comes from the
                // class field.
                odbcConnEx.commandText = "insert into wh_pick(gather_waveno, pickcode, hzdate,hztime,custCode, "
                        + "warehouseCode, toolcode,cktype, billtype, areacode, invCode, producenum, producedate, expirydate, " 
                        + @" storagecode, palletcode, inbatch, tasknum, taskpack, picknum,taskstatus, " 
                        + @" ownerCode,stockID,custgroupcode,shopid,isurgent,mtype,sflag,orderbID,platcode) "
                        + "values('" + gather_waveno 
                        + @"','" + EscapeSql(pickcode) + "',CONVERT(varchar(10),  getdate() , 120 ),CONVERT(varchar(10),  getdate() , 8 ),'" + custCode + "','" + EscapeSql(p_warehousecode) 
                        + @"','" + toolcode + "','" + cktype + "', '" + billtype + "','" + areacode
                        + @"','" + invCode + "','" + producenum 
                        + @"','" + producedate + "','" + expirydate + "', '" + storagecode + "','" + palletcode + "','" + inbatch 
                        + @"'," + realquantitynum + ",cast(" + realquantitynum + @"/" + package + @" as decimal(15,2)),0.00, '" + taskstatus + "','" + ownercode + @"'," + id + ",'" + groupcode + "','" + shopid + "','" + isurgent + "','" + mtype + "','" + sflag + "'," + ID + ",'" + platcode + "')";
                odbcConnEx.ExecuteScalar();

                if (leftnum <= 0)
                {
                    break;
                }
            }

            // If the rows run out before leftnum reaches 0, the remainder is returned so the
            // caller can try the next pass.
            returns[0] = "0";
            returns[1] = Convert.ToString(leftnum);
            return returns;
        }

        /// <summary>
        ///生成播种wcs汇总出库任务单号
        /// </summary>
        /// <param name="p_warehousecode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetOrdercode(string p_warehousecode, string DBNo) 
        {
            
            string[] returns = new string[2];
            string deversionyear = string.Empty;
            // Today's date as yyyyMMdd (style 112 in varchar(8)).
            string Sql_String_Tx = "select  CONVERT(varchar(8), GETDATE(), 112)";
            string[,] Tx = _WMSService._QueryData(Sql_String_Tx, DBNo);
            if (Tx[0, 0] == "0")
            {
                deversionyear = Tx[1, 0];
            }
            else if (Tx[0, 0] == "-1")
            {
                returns[0] = "-1";
                returns[1] = "汇总失败,生成单号1出错:" + Tx[0, 1];
                return returns;
            }
            string DNMax = string.Empty;
            // Takes today's highest code for the warehouse and reads five characters from position
            // 11 (SQL substring counts from 1).
            Sql_String_Tx = "select top 1 isnull((substring(ordercode,11,5)) ,'0') from so_orderpool_ordercode where warehousecode = '" + EscapeSql(p_warehousecode) + "' and orderdate =convert(varchar(10),getdate(),120) order by ordercode desc";

            string[,] objDn = _WMSService._QueryData(Sql_String_Tx, DBNo);
            if (objDn[0, 0] == "0")
            {
                DNMax = objDn[1, 0];
                // The increment keeps zero padding: 00042 + 100001 = 100043, and dropping the
                // first digit gives 00043. Status "1" (no row today) starts at 00001, and
                // non-digit text makes Convert.ToInt32 throw.
                int getcode = Convert.ToInt32(DNMax);
                getcode = getcode + 100001;
                DNMax = Convert.ToString(getcode).Substring(1, 5);
            }
            else if (objDn[0, 0] == "1")
            {
                DNMax = "00001";
            }
            else if (objDn[0, 0] == "-1")
            {
                returns[0] = "-1";
                returns[1] = "汇总失败,生成单号2出错:" + objDn[0, 1];
                return returns;
            }
            // The code joins the instance field p_warehousecode, the date and the sequence. It is
            // inserted right away, so the next call finds it as today's maximum.
            string ordercode = this.p_warehousecode.Trim() + deversionyear.Trim() + DNMax.Trim();
            string Sql_String = "insert into so_orderpool_ordercode (warehousecode,ordercode,orderdate) values('" + EscapeSql(p_warehousecode) + "','" + EscapeSql(ordercode) + "',convert(varchar(10),getdate(),120))";
            string[] strArr1 =_WMSService.ExecSQL(Sql_String, DBNo);
            if (strArr1[0] == "0")
            { 
            }
            else if (strArr1[0] == "-1")
            {
                returns[0] = "-1";
                returns[1] = "汇总失败,生成单号3出错:" + strArr1[1];
                return returns;
            }
            returns[0] = "0";
            returns[1] = ordercode;
            return returns;
        }

        /// <summary>
        ///生成播种合单汇总出库任务单号
        /// </summary>
        /// <param name="p_warehousecode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetOrdercode_bz(string p_warehousecode, string DBNo)
        {

            string[] returns = new string[2];
            string deversionyear = string.Empty;
            string Sql_String_Tx = "select  CONVERT(varchar(8), GETDATE(), 112)";
            string[,] Tx = _WMSService._QueryData(Sql_String_Tx, DBNo);
            if (Tx[0, 0] == "0")
            {
                deversionyear = Tx[1, 0];
            }
            else if (Tx[0, 0] == "-1")
            {
                returns[0] = "-1";
                returns[1] = "汇总失败,生成播种合单单号1出错:" + Tx[0, 1];
                return returns;
            }
            string DNMax = string.Empty;
            // Uses the same scheme as GetOrdercode but reads and writes so_orderpoolbz_ordercode,
            // so the two sequences count independently.
            Sql_String_Tx = "select top 1 isnull((substring(ordercode,11,5)) ,'0') from so_orderpoolbz_ordercode where warehousecode = '" + EscapeSql(p_warehousecode) + "' and orderdate =convert(varchar(10),getdate(),120) order by ordercode desc";

            string[,] objDn = _WMSService._QueryData(Sql_String_Tx, DBNo);
            if (objDn[0, 0] == "0")
            {
                DNMax = objDn[1, 0];
                int getcode = Convert.ToInt32(DNMax);
                // 00042 becomes 00043 here as well; status "1" starts the day at 00001.
                getcode = getcode + 100001;
                DNMax = Convert.ToString(getcode).Substring(1, 5);
            }
            else if (objDn[0, 0] == "1")
            {
                DNMax = "00001";
            }
            else if (objDn[0, 0] == "-1")
            {
                returns[0] = "-1";
                returns[1] = "汇总失败,生成播种合单2出错:" + objDn[0, 1];
                return returns;
            }
            // The prefix is again the instance field p_warehousecode, so DoHZ has to have set it
            // on this instance.
            string ordercode = this.p_warehousecode.Trim() + deversionyear.Trim() + DNMax.Trim();
            string Sql_String = "insert into so_orderpoolbz_ordercode (warehousecode,ordercode,orderdate) values('" + EscapeSql(p_warehousecode) + "','" + EscapeSql(ordercode) + "',convert(varchar(10),getdate(),120))";
            string[] strArr1 = _WMSService.ExecSQL(Sql_String, DBNo);
            if (strArr1[0] == "0")
            {
            }
            else if (strArr1[0] == "-1")
            {
                returns[0] = "-1";
                returns[1] = "汇总失败,生成播种合单3出错:" + strArr1[1];
                return returns;
            }
            returns[0] = "0";
            returns[1] = ordercode;
            return returns;
        }

        /// <summary>
        /// 转义SQL字符串常量中的单引号
        /// </summary>
        /// <param name="value">字符串值</param>
        /// <returns></returns>
        private static string EscapeSql(string value)
        {
            // Doubles single quotes so a value fits inside a quoted SQL literal: a'b becomes a''b.
            // Null is returned as null.
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion
    }
}
