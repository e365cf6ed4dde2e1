/*
 * Re-summarizes pending shortage lines in wh_pickbz_short into pick task rows in wh_pickbz_h,
 * reserving stock by raising wh_stock.tasknum. DoHZ drives a run: it checks and sets the warehouse
 * lock row in sm_hzlock, loads strategy values, then for each pick code inside one ODBC
 * transaction splits every shortage quantity into a whole-package allocation and a single-piece
 * allocation through CreateTask. Whatever stays unallocated is written back as the new shortage or
 * queued as a replenishment request. Run state lives in instance fields (p_warehousecode, the
 * s-prefixed strategy values and dictionaries filled by HzTemplet lookups), so helpers such as
 * GetSafetyQty and CreateTask rely on DoHZ having set them. The other public methods build wave
 * numbers, expiry filters, booked-stock sums and dated order codes, and all public methods report
 * through two-element string arrays holding a status code, with "0" for success, and a value or
 * message.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections;

namespace WMSService.HZ.出库.任务汇总
{
    /// <summary>
    /// Helpers not declared here (SetLock, the strategy and inventory lookups, InLog, _WMSService,
    /// _pf and the dictionaries) come from HzTemplet. Because instance fields carry one run's
    /// warehouse code and strategy values, two runs sharing one instance would overwrite each
    /// other's settings.
    /// </summary>
    public class create_picktaskbz_short : HzTemplet
    {
        /// <summary>
        /// Passed to getErrorRowNow together with the exception stack trace whenever a failure is
        /// logged.
        /// </summary>
        private string FileName = "create_picktaskbz_short";
        private string _sqlConditon = string.Empty;

        /// <summary>
        /// Written into taskstatus of every wh_pickbz_h row that CreateTask inserts; DoHZ later
        /// moves a pick's header rows to 'm' when no replenishment was triggered for that pick.
        /// </summary>
        private string taskstatus = "P"; //任务状态

        /// <summary>
        /// Strategy values. DoHZ sets s002 and s005 once per run from warehouse-level strategy, and
        /// s007, s011, s023 and s025 for every shortage row from the owner's strategy dictionary,
        /// turning blanks into "0". CreateTask orders candidate stock by s007 and s011, and DoHZ
        /// checks s023 before choosing replenishment.
        /// </summary>
        private string s001 = string.Empty;
        private string s002 = string.Empty;
        private string s005 = string.Empty;
        private string s007 = string.Empty;
        private string s011 = string.Empty;
        private string s023 = string.Empty;
        private string s025 = string.Empty;

        /// <summary>
        /// Escaped warehouse code copied here by DoHZ; GetSafetyQty, GetSubscribeQty, CheckOutDay,
        /// CreateTask and the order-code prefix read this field rather than a parameter, so they
        /// depend on DoHZ having run on this instance first.
        /// </summary>
        string p_warehousecode = string.Empty;
        string p_ownercode = string.Empty;
        string p_custcode = string.Empty;
        string p_groupcode = string.Empty;
        /// <summary>
        /// Receives the escaped pick-code list in comma-and-quote form so it can sit inside an SQL
        /// in (...) list.
        /// </summary>
        string p_ordercode = string.Empty;
        string p_orderdate = string.Empty;
        string p_prearrivaldate = string.Empty;
        string p_billtype = string.Empty;
        string p_weekday = string.Empty;
        string p_isurgent = string.Empty;
        /// <summary>
        /// Appended trimmed to the shortage filter in DoHZ, so an empty value adds no condition.
        /// </summary>
        string p_sqlwhere = string.Empty;

        string p_strtype = string.Empty;
        string p_strinfo = string.Empty;
        string p_hztype = string.Empty;
        /// <summary>
        /// DoHZ turns a blank value into "N".
        /// </summary>
        string p_rehztype = string.Empty;
  
        /// <summary>
        /// Returns {"0", message} on success or when nothing is pending, {"2", message} when the
        /// lock row says a summary is running, {"1", message} on validation or query failure, or
        /// passes through unchanged the array of any helper that fails. p_pickCode may hold several
        /// pick codes separated by '@'.
        /// </summary>
        public string[] DoHZ(string p_warehousecode, string p_pickCode, string DBNo, string Language)
        {
            string[] ReturnInfo = new string[2];
            string returnstr = string.Empty;

            string Sql_SetLock = string.Empty;

            // Quotes are doubled before the code is stored in the field, because every helper
            // concatenates p_warehousecode straight into SQL text.
            p_warehousecode = EscapeSqlText(p_warehousecode);
            this.p_warehousecode = p_warehousecode;

            long num = GetRandom();
            string myid = num.ToString();
            // lockNum selects the sm_hzlock row examined below, so it has to be assigned before
            // the lock query is built.
            lockNum = "bq";

            int bhFlag = 0;
            int iReturn = 0;

            // _DBNo is what OpenConnection receives further down when the transactional connection
            // is created.
            _DBNo = DBNo;

            string Sql_Check_Lock = string.Empty;
            string hzstatus = string.Empty;

            string[,] sResult;
            string[] s;
            string[] sarray;
            bool lockSet = false;

            try
            {
                // As _QueryData is used here, [0,0] holds the status ("1" when no row matched,
                // "-1" on error with the message in [0,1]) and [1,0] the first value of the first
                // row.
                string[] Obj = { "select status from sm_hzlock where lockcode ='", lockNum, "' and warehousecode ='", p_warehousecode, "' " };
                Sql_Check_Lock = string.Concat(Obj);

                sResult = _WMSService._QueryData(Sql_Check_Lock, DBNo);
                if (sResult[0, 0] == "1")
                {
                    ReturnInfo[0] = "1";
                    ReturnInfo[1] = "缺少播种缺货重新汇总控制状态sm_hzlock--" + lockNum + ",请检查";
                    return ReturnInfo;
                }
                else if (sResult[0, 0] == "-1")
                {
                    ReturnInfo[0] = "1";
                    ReturnInfo[1] = "查询播种缺货重新汇总的汇总控制状态出错,原因:" + sResult[0, 1];
                    return ReturnInfo;
                }
                // "Y" means another run holds the lock; the method answers "2" and leaves the lock
                // untouched, since releasing it would clear the other run's flag.
                hzstatus = sResult[1, 0];
                if (hzstatus == "Y")
                {
                    ReturnInfo[0] = "2";
                    ReturnInfo[1] = "后台正在汇总。。。。。。。。。";
                    return ReturnInfo;
                }

                // Takes the lock; any result other than "0" goes back to the caller as is. From
                // here on, every exit path calls SetLock with false before returning.
                sarray = SetLock(p_warehousecode, true, DBNo);
                if (sarray[0] != "0")
                {
                    return sarray;
                }
                // Lets the outermost catch release the lock only when this run set it, so a
                // failure during the lock check never clears a lock held by another run.
                lockSet = true;

                // The inputs are validated after the lock is taken, which is why each of these
                // early returns releases it first.
                if (p_warehousecode == string.Empty)
                {
                    SetLock(p_warehousecode, false, DBNo);
                    ReturnInfo[0] = "1";
                    ReturnInfo[1] = "仓库号不能为空";
                    return ReturnInfo;
                }
                if (p_pickCode == string.Empty)
                {
                    SetLock(p_warehousecode, false, DBNo);
                    ReturnInfo[0] = "1";
                    ReturnInfo[1] = "单号不能为空";
                    return ReturnInfo;
                }

                // Warehouse-level strategies 002 and 005 are read once per run; a failing lookup
                // ends the run with the lookup's own result.
                string[] b002 = GetSm_StrategyInfoNew_Only(p_warehousecode, "002", DBNo, Language);
                if (b002[0] != "0")
                {
                    SetLock(p_warehousecode, false, DBNo);
                    return b002;
                }
                else
                {
                    s002 = b002[1];
                }

                string[] b005 = GetSm_StrategyInfoNew_Only(p_warehousecode, "005", DBNo, Language);
                if (b005[0] != "0")
                {
                    SetLock(p_warehousecode, false, DBNo);
                    return b005;
                }
                else
                {
                    s005 = b005[1];
                }
               
                // Shared filter appended to every wh_pickbz_short statement below. Quotes are
                // doubled before '@' is replaced, so the quotes that the replacement introduces
                // remain list delimiters: "A1@A2" becomes A1','A2 and the filter reads pickcode in
                // ('A1','A2').
                string sqlcodition = " and wh_pickbz_short.warehouseCode ='" + p_warehousecode + "' ";
                p_ordercode = p_pickCode.Replace("'", "''").Replace("@", "','");
                sqlcodition += " and wh_pickbz_short.pickcode in ('" + p_ordercode + "')";
                sqlcodition += p_sqlwhere.Trim();
                if (p_rehztype.Trim().Length == 0)
                {
                    p_rehztype = "N";
                }

                // Passed unchanged to every CreateTask call and to the header update, so all rows
                // written in this run carry the same value.
                string gather_waveno = string.Empty; //波次号

                // Marks new shortage rows '-' through ExecSQL, outside the per-pick transactions.
                // Later queries accept both 'N' and '-', so rows a previous run left at '-' are
                // picked up again, while rows fully allocated here move to '5' and drop out.
                Sql_Check_Lock = " update wh_pickbz_short set hzstatus ='-' where 1=1 and isnull(hzstatus,'N') ='N'" + sqlcodition;
                s = _WMSService.ExecSQL(Sql_Check_Lock, DBNo);
                if (s[0].Equals("-1"))
                {
                    SetLock(p_warehousecode, false, DBNo);
                    ReturnInfo[0] = "1";
                    ReturnInfo[1] = "订单预处理失败：" + s[1];
                    return ReturnInfo;
                }
                using (OdbcConnection mysqlconnection = _WMSService.OpenConnection(_DBNo))
                {
                    if (mysqlconnection != null)
                    {
                        mysqlconnection.Open();
                        using (OdbcConnEx odbcConnEx = new OdbcConnEx(mysqlconnection))
                        {
                            try
                            {
                                // A null list means the query failed and ends the run with "1"; an
                                // empty list means nothing is pending and is reported as success.
                                Sql_Check_Lock = "select distinct pickcode from wh_pickbz_short where 1=1 and isnull(hzstatus,'N') in ('N','-') " + sqlcodition;
                                List<Hashtable> htResult = odbcConnEx.QueryData(Sql_Check_Lock);

                                if (htResult == null)
                                {
                                    SetLock(p_warehousecode, false, DBNo);
                                    mysqlconnection.Close();
                                    ReturnInfo[0] = "1";
                                    ReturnInfo[1] = "汇总出错,查询预处理订单" + Sql_Check_Lock;
                                    return ReturnInfo;
                                }
                                else if (htResult.Count == 0)
                                {
                                    SetLock(p_warehousecode, false, DBNo);
                                    mysqlconnection.Close();
                                    ReturnInfo[0] = "0";
                                    ReturnInfo[1] = "汇总成功,无可汇总数据";
                                    return ReturnInfo;
                                }
                                // Each pick code gets its own transaction. iReturn and IsBuHuo are
                                // reset for every pick, and sqls gathers the replenishment
                                // statements that run only if the pick is rolled back.
                                foreach (Hashtable item in htResult)
                                {
                                    bool IsBuHuo = false;
                                    iReturn = 0;
                                    List<string> sqls = new List<string>();
                                    string pickcode = _pf.IfNull(item["pickcode"]);
                                    try
                                    {
                                        // Everything up to Commit belongs to this pick's
                                        // transaction, so its task rows, stock reservations and
                                        // status updates either all persist or all disappear;
                                        // picks committed earlier in the loop are not affected by
                                        // a later failure.
                                        odbcConnEx.BeginTraction();
                                        Sql_Check_Lock = "select ID,invCode, shortnum,ownercode as erp_corp,erp_warehouseid,clflag from wh_pickbz_short where pickcode = '" + pickcode + "' and isnull(hzstatus,'N') in ('N','-') " + sqlcodition;
                                        List<Hashtable> htResult1 = odbcConnEx.QueryData(Sql_Check_Lock);
                                        if (htResult1 == null)
                                        {
                                            SetLock(p_warehousecode, false, DBNo);
                                            mysqlconnection.Close();
                                            ReturnInfo[0] = "1";
                                            ReturnInfo[1] = "汇总出错,查询预处理订单" + Sql_Check_Lock;
                                            return ReturnInfo;
                                        }
                                        else if (htResult1.Count == 0)
                                        {
                                            continue;
                                        }

                                        foreach (Hashtable mainbody in htResult1)
                                        {
                                            // bhFlag is reset for every shortage row but iReturn
                                            // is not, so once any row of the pick qualifies for
                                            // replenishment, the whole pick takes the
                                            // replenishment path after the loop.
                                            bhFlag = 0;

                                            string ID = _pf.IfNull(mainbody["ID"]);
                                            string invCode = _pf.IfNull(mainbody["invCode"]);
                                            string shortnum = _pf.IfNull(mainbody["shortnum"]);
                                            string ownercode = _pf.IfNull(mainbody["erp_corp"]);
                                            string erp_warehouseid = _pf.IfNull(mainbody["erp_warehouseid"]);
                                            string clflag = _pf.IfNull(mainbody["clflag"]);

                                            string sqlwhere_stock = string.Empty;

                                            // Owner strategy is fetched again for every row
                                            // because rows of one pick can belong to different
                                            // owners. Blank values default to "0", which selects
                                            // the first ordering branch in CreateTask and allows
                                            // replenishment through the s023 check.
                                            string[] b000 = GetSm_StrategyInfoNew(p_warehousecode, ownercode, DBNo, Language);
                                            if (b000[0] != "0")
                                            {
                                                SetLock(p_warehousecode, false, DBNo);
                                                odbcConnEx.Rollback();
                                                return b000;
                                            }
                                            else
                                            {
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
                                            }
                                            // A non-"0" status from either item lookup rolls back
                                            // this pick, releases the lock and ends the whole run
                                            // with the lookup's own result.
                                            string[] Ret8 = GetInventoryInfo(p_warehousecode, invCode, DBNo, Language);
                                            if (Ret8[0] != "0")
                                            {
                                                SetLock(p_warehousecode, false, DBNo);
                                                odbcConnEx.Rollback();
                                                return Ret8;
                                            }
                                            string[] Ret10 = GetInventoryProperty(p_warehousecode, invCode, DBNo, Language);
                                            if (Ret10[0] != "0")
                                            {
                                                SetLock(p_warehousecode, false, DBNo);
                                                odbcConnEx.Rollback();
                                                return Ret10;
                                            }
                                            //库区对应
                                            string Ret1 = string.Concat(new string[] { "select isnull(areacode,'') from  BD_ERPSTORETOAREA where warehousecode= '", p_warehousecode, "' and erp_corp ='", ownercode, "' and erp_warehouseid = '", erp_warehouseid, "'" });
                                            // The ERP store mapping must exist and be non-blank: a
                                            // non-empty area continues, a blank area or no
                                            // matching row ends the run with a missing-mapping
                                            // message, and "-1" reports the query error.
                                            string[,] ss3 = _WMSService._QueryData(Ret1, odbcConnEx);
                                            if (ss3[0, 0] == "0")
                                            {
                                                if (ss3[1, 0] == "")
                                                {
                                                    SetLock(p_warehousecode, false, DBNo);
                                                    odbcConnEx.Rollback();
                                                    ReturnInfo[0] = "1";
                                                    ReturnInfo[1] = "货主:" + ownercode + "库区类型:" + erp_warehouseid + "未维护区域对应关系";
                                                    return ReturnInfo;
                                                }
                                            }
                                            else if (ss3[0, 0] == "-1")
                                            {
                                                SetLock(p_warehousecode, false, DBNo);
                                                odbcConnEx.Rollback();
                                                ReturnInfo[0] = "1";
                                                ReturnInfo[1] = "判断erp库区对应时出错,原因:" + ss3[0, 1];
                                                return ReturnInfo;
                                            }
                                            else
                                            {
                                                SetLock(p_warehousecode, false, DBNo);
                                                odbcConnEx.Rollback();
                                                ReturnInfo[0] = "1";
                                                ReturnInfo[1] = "货主:" + ownercode + "库区类型:" + erp_warehouseid + "未维护区域对应关系";
                                                return ReturnInfo;
                                            }
                                            string sqlwhere_items = string.Empty;
                                            // Limits CreateTask to storage in the areas mapped to
                                            // this owner and ERP warehouse id; it is passed as the
                                            // sqlwhere_stock argument.
                                            string Ret10_1 = string.Concat(new string[] { " and BD_STORAGEINFO.areacode in(select areacode from BD_ERPSTORETOAREA where warehouseCode = '", p_warehousecode, "' and erp_corp = '", ownercode, "' and erp_warehouseid = '", erp_warehouseid, "')" });
                                            sqlwhere_items = Ret10_1;

                                            // Package size from the item data; non-numeric text
                                            // makes decimal.Parse throw, which the per-pick catch
                                            // turns into a failed run.
                                            decimal package = decimal.Parse(_pf.GetDictionaryValue(inventoryInfo, "package"));
                                            decimal taskNum = decimal.Parse(shortnum);
                                            //获取可用库存记录
                                            decimal subscribeQty = 0; //预约数量
                                            decimal safetyQty = 0; //安全库存数量
                                            decimal moveinNum = 0; //已移入未从旧缓存出来的数量
                                            // Safety stock for the item; GetSafetyQty reports 0
                                            // when no property row exists, which skips the capping
                                            // block below.
                                            string[] aaa = GetSafetyQty(invCode, DBNo);
                                            if (aaa[0] != "0")
                                            {
                                                SetLock(p_warehousecode, false, DBNo);
                                                odbcConnEx.Rollback();
                                                return aaa;
                                            }
                                            else
                                            {
                                                safetyQty = decimal.Parse(aaa[1]);
                                            }

                                            // moveinNum is 0 at this point, so safetyQty is
                                            // unchanged here.
                                            safetyQty += moveinNum;

                                            // When safety stock is set, the task quantity is
                                            // capped so that allocation never dips into it; the
                                            // shortfall goes to subscribeQty and is added back
                                            // into the new shortage further down.
                                            if (safetyQty > 0)
                                            {
                                                // Sums free quantity (num minus tasknum) over
                                                // unfrozen pickable storage in areas of type '0'.
                                                // This total is not limited to the mapped areas in
                                                // sqlwhere_items. A NULL sum fails IsNumber and
                                                // counts as 0.
                                                Ret1 = string.Concat(new string[] { "select sum(num-tasknum) from wh_stock ,bd_storageinfo  where wh_stock.storagecode=bd_storageinfo.storagecode and  wh_stock.warehouseCode='", p_warehousecode, "'  and wh_stock.ownerCode='", ownercode, "' and invCode='", invCode, "' and isnull(wh_stock.freezestatus,'0')='0' and  isnull(bd_storageinfo.picktype,'0')='0' and isnull(bd_storageinfo.freezestatus,'0')='0'  and num-tasknum>0   and  bd_storageinfo.areacode   in (select areacode  from bd_areainfo where warehouseCode='", p_warehousecode, "' and  areatypecode='0' )   " });
                                                string[,] ss = _WMSService._QueryData(Ret1, odbcConnEx);
                                                if (ss[0, 0] == "0")
                                                {
                                                    string localnum = ss[1, 0];
                                                    decimal localnuminventory = _pf.IsNumber(localnum) ? decimal.Parse(localnum) : 0;
                                                    // Example: shortnum 50, available 40, safety 10
                                                    // gives taskNum 40 - 10 = 30 and subscribeQty 50 -
                                                    // 30 = 20.
                                                    if (taskNum > localnuminventory - safetyQty)
                                                    {
                                                        taskNum = localnuminventory - safetyQty;
                                                    }
                                                    subscribeQty = decimal.Parse(shortnum) - taskNum;
                                                }
                                                else if (ss[0, 0] == "-1")
                                                {
                                                    SetLock(p_warehousecode, false, DBNo);
                                                    odbcConnEx.Rollback();
                                                    ReturnInfo[0] = "1";
                                                    ReturnInfo[1] = "查询可用库存报错：" + ss[0, 1];
                                                    return ReturnInfo;
                                                }
                                            }

                                            // Splits the quantity into whole packages and a
                                            // remainder: taskNum 30 with package 12 gives wholepkg
                                            // 2, qty 24 and leftnum 6. A package of 0 throws
                                            // DivideByZeroException, which the per-pick catch
                                            // handles.
                                            decimal wholepkg = Math.Floor(taskNum / package);
                                            decimal qty = wholepkg * package;
                                            decimal leftnum = taskNum - qty;

                                            //生成整托任务
                                            decimal leftnum2 = qty;
                                            // Whole-package stock is tried first; CreateTask
                                            // returns how much it could not place, and that amount
                                            // replaces leftnum2 so it carries over to the
                                            // single-piece attempt.
                                            if (leftnum2 > 0)
                                            {
                                                string[] ss4 = CreateTask(true, odbcConnEx, mysqlconnection, leftnum2, sqlwhere_items, invCode, package, gather_waveno, pickcode, "", "", "", "", "", "", ownercode, "", ID, erp_warehouseid, clflag, DBNo);
                                                if (ss4[0] != "0")
                                                {
                                                    SetLock(p_warehousecode, false, DBNo);
                                                    odbcConnEx.Rollback();
                                                    return ss4;
                                                }
                                                leftnum2 = decimal.Parse(ss4[1]);
                                            }

                                            //生成单品任务
                                            leftnum2 = leftnum2 + leftnum;
                                            // The single-piece attempt covers the remainder plus
                                            // whatever whole-package stock could not cover: with
                                            // qty 24, of which 12 stayed unplaced, and leftnum 6,
                                            // it looks for 18 in piece storage.
                                            if (leftnum2 > 0)
                                            {
                                                string[] ss4 = CreateTask(false, odbcConnEx, mysqlconnection, leftnum2, sqlwhere_items, invCode, package, gather_waveno, pickcode, "", "", "", "", "", "", ownercode, "", ID, erp_warehouseid, clflag, DBNo);
                                                if (ss4[0] != "0")
                                                {
                                                    SetLock(p_warehousecode, false, DBNo);
                                                    odbcConnEx.Rollback();
                                                    return ss4;
                                                }
                                                leftnum2 = decimal.Parse(ss4[1]);
                                            }

                                            //缺任务，生成缺货数据
                                            string piece = string.Empty;
                                            // Anything still positive here could not be found in
                                            // stock, so the code decides between recording a
                                            // shortage and asking for replenishment.
                                            if (leftnum2 > 0)
                                            {
                                                //判断商品是否需要从整件缺货

                                                string Obj5 = "select top 1 ispiece from bd_inventory_property  where  warehouseCode='" + p_warehousecode + "'  and  invCode='" + invCode + "'";
                                                // Only the first property row is read; when no row
                                                // exists, piece stays empty and the replenishment
                                                // condition below is false.
                                                string[,] Ret5 = _WMSService._QueryData(Obj5, odbcConnEx);
                                                if (Ret5[0, 0] == "0")
                                                {
                                                    piece = Ret5[1, 0];
                                                }
                                                else if (Ret5[0, 0] == "-1")
                                                {
                                                    SetLock(p_warehousecode, false, DBNo);
                                                    odbcConnEx.Rollback();
                                                    ReturnInfo[0] = "1";
                                                    ReturnInfo[1] = Ret5[0, 1];
                                                    return ReturnInfo;
                                                }
                                                // Replenishment is chosen only when less than one
                                                // package is missing, s023 is "0" and the item is
                                                // flagged "1". It also needs whole-package stock in
                                                // non-piece storage marked replenishstatus '1';
                                                // finding a row sets both flags, while no row ("1")
                                                // keeps the shortage path.
                                                if (leftnum2 < package && s023 == "0" && piece == "1")
                                                {
                                                    string WholeInvCode = " select   top 1 wh_stock.invCode  from wh_stock  ,bd_storageinfo  where wh_stock.storagecode=bd_storageinfo.storagecode   and wh_stock.warehouseCode='" + p_warehousecode + "' and isnull(wh_stock.ownerCode,'') ='" + ownercode + "' and wh_stock.invCode='" + invCode + "' and  isnull(bd_storageinfo.picktype,'0')='0' and isnull(bd_storageinfo.freezestatus,'0')='0'  and isnull(wh_stock.freezestatus,'0')='0' and ( cast(isnull(wh_stock.num,0)-isnull(wh_stock.tasknum,0)  as int  )/" + package + ")>0" + sqlwhere_items + " and bd_storageinfo.ispiece=0  and isnull(bd_storageinfo.replenishstatus,'0')='1' ";
                                                    string[,] ss2 = _WMSService._QueryData(WholeInvCode, odbcConnEx);
                                                    if (ss2[0, 0] == "0")
                                                    {
                                                        bhFlag = 1; iReturn = 1;
                                                    }
                                                    else if (ss2[0, 0] == "-1")
                                                    {
                                                        SetLock(p_warehousecode, false, DBNo);
                                                        odbcConnEx.Rollback();
                                                        ReturnInfo[0] = "1";
                                                        ReturnInfo[1] = ss2[0, 1];
                                                        return ReturnInfo;
                                                    }
                                                }
                                            }

                                            // Adding subscribeQty back yields the total still
                                            // unmet. Example: shortnum 50, taskNum capped at 30
                                            // and fully allocated, so 0 + 20 = 20 becomes the new
                                            // shortnum, and the row stays '-' for a later run.
                                            leftnum2 = leftnum2 + subscribeQty;
                                            if (leftnum2 > 0)
                                            {
                                                string invname = _pf.GetDictionaryValue(inventoryInfo, "invname");
                                                string unitcode = _pf.GetDictionaryValue(inventoryInfo, "unitcode");
                                                if (bhFlag == 0)
                                                {
                                                    odbcConnEx.commandText = " update WH_PICKbz_SHORT set shortnum = " + leftnum2 + " where  id = " + ID + " and pickcode='" + pickcode + "' and warehousecode ='" + p_warehousecode + "'";
                                                    odbcConnEx.ExecuteScalar();
                                                }
                                                else if (bhFlag == 1)
                                                {
                                                    //02,策略为自动补货单品时,生成补货单品数据,记录货品编码,补货时间
                                                    string delSql = " delete from wh_replenish_incode where warehouseCode='" + p_warehousecode + "'  and  ownerCode='" + ownercode + "'  and  CONVERT(varchar(10),  hztime , 120 )=CONVERT(varchar(10),  getdate() , 120)  and invCode= '" + invCode + "' and status='0'";
                                                    sqls.Add(
                                                        string.Format(delSql)
                                                        );

                                                    // The new replenishment record stores today's time
                                                    // and status '0', with producenum and storagecode
                                                    // left blank.
                                                    string insertsql = " insert into wh_replenish_incode(warehouseCode,ownerCode,invCode,producenum,storagecode,hztime,status) values ('" + p_warehousecode + "','" + ownercode + "','" + invCode + "','','',getdate(),'0')";
                                                    sqls.Add(
                                                        string.Format(insertsql)
                                                        );

                                                }
                                            }
                                            else
                                            {
                                                // Nothing is unmet, so the row is closed with
                                                // shortnum 0 and hzstatus '5' and no longer matches
                                                // the pending filter.
                                                odbcConnEx.commandText = " update WH_PICKbz_SHORT set  shortnum=0,  hzstatus='5' where  id = " + ID + " and pickcode='" + pickcode + "' and warehousecode ='" + p_warehousecode + "'";
                                                odbcConnEx.ExecuteScalar();
                                            }

                                            //判断本次汇总出的数量是否与该订单明细的数量相一致
                                            if (decimal.Parse(leftnum2.ToString()) != decimal.Parse(shortnum.ToString()))
                                            {
                                                IsBuHuo = true;
                                            }

                                        }

                                        // Without replenishment, every header row of this pick in
                                        // wh_pickbz_h, including rows from earlier runs, is set to
                                        // 'm' with this run's wave number.
                                        if (iReturn == 0)
                                        {
                                            odbcConnEx.commandText = " update wh_pickbz_h set taskstatus='m',gather_waveno='" + gather_waveno + "' where  pickcode='" + pickcode + "' and warehousecode ='" + p_warehousecode + "'";
                                            odbcConnEx.ExecuteScalar();
                                        }
                                        else if (iReturn == 1)
                                        {
                                            // With replenishment, the rollback discards this
                                            // pick's task rows, tasknum increases and shortnum
                                            // updates. The queued replenishment statements then
                                            // run through ExecSQLS together with the bhflag='Y'
                                            // update on all of the pick's shortage rows; their
                                            // failure ends the run without logging.
                                            odbcConnEx.Rollback();

                                            string delSql1 = " update WH_PICKbz_SHORT set bhflag='Y' where  pickcode='" + pickcode + "' and warehousecode ='" + p_warehousecode + "'";
                                            sqls.Add(delSql1);
                                            string[] s2 = odbcConnEx.ExecSQLS(sqls.ToArray());
                                            if (s2[0] != "0")
                                            {
                                                SetLock(p_warehousecode, false, DBNo);
                                                ReturnInfo[0] = "1";
                                                ReturnInfo[1] = "生成补货单品失败:" + s2[1];
                                                return ReturnInfo;
                                            }
                                        }

                                        //更新订单状态
                                        odbcConnEx.commandText = string.Format("if exists (select pickcode from wh_pickbz_h where pickcode = '{0}') update so_order_h set ustatus = 'H' where hdcode = '{0}'", pickcode);
                                        odbcConnEx.ExecuteScalar();

                                        // A single row with a changed quantity flags the whole
                                        // pick, setting orderstatus '0' on all of its wh_pickbz_b
                                        // rows.
                                        if (IsBuHuo)
                                        {
                                            //更新该订单的订单状态为不生成波次单
                                            odbcConnEx.commandText = string.Format("update wh_pickbz_b set orderstatus ='0' where pickcode = '{0}'", pickcode);
                                            odbcConnEx.ExecuteScalar();
                                        }

                                        // Closes this pick's transaction; the next pick code
                                        // starts a new one.
                                        odbcConnEx.Commit();
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failure in one pick rolls back only that pick,
                                        // releases the lock, logs the stack position and stops the
                                        // run; picks committed before it remain.
                                        SetLock(p_warehousecode, false, DBNo);
                                        odbcConnEx.Rollback();
                                        ReturnInfo[0] = "1";
                                        ReturnInfo[1] = "汇总失败";
                                        InLog("播种任务汇总,汇总失败", getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, "", DBNo);
                                        return ReturnInfo;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Catches failures outside the per-pick try, such as the pick-code
                                // query; it releases the lock and logs but issues no rollback.
                                SetLock(p_warehousecode, false, DBNo);
                                ReturnInfo[0] = "1";
                                ReturnInfo[1] = "汇总失败";
                                InLog("播种任务汇总,汇总失败", getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, "", DBNo);
                                return ReturnInfo;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The lock is released only when this run set it, so an exception during the lock
                // check never clears another run's lock.
                if (lockSet)
                {
                    SetLock(p_warehousecode, false, DBNo);
                }
                ReturnInfo[0] = "1";
                ReturnInfo[1] = "汇总失败";
                InLog("汇总失败", getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, "", DBNo);
                return ReturnInfo;
            }
            // Normal completion reports success even when some rows remain short or were sent to
            // replenishment; their state is recorded in the tables.
            SetLock(p_warehousecode, false, DBNo);
            ReturnInfo[0] = "0";
            ReturnInfo[1] = "汇总成功";
            return ReturnInfo;
        }
        /// <summary>
        /// 获取波次号
        /// </summary>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetGather_Waveno(string DBNo)
        {
            string[] returnstr = new string[2];
            string gather_waveno = string.Empty;
            string date1 = string.Empty;
            string wavenmpick = string.Empty;
            string wavenumpick = string.Empty;
            // SYSOBJECTS serves only to produce one row for the scalar subqueries, which return
            // today's date as yyyyMMdd and today's highest wave number in WH_PICK and in
            // WH_PICK_SHORT. An empty wave number is replaced by "0" below.
            string dateselectsql = "select top 1 CONVERT(varchar(10),GETDATE(),112),(select top 1 gather_waveno from WH_PICK where hzdate = convert(varchar(10),getdate(),120) order by gather_waveno desc),(select top 1 gather_waveno from WH_PICK_SHORT where hzdate = convert(varchar(10),getdate(),120) order by gather_waveno desc) from SYSOBJECTS";
            string[,] dateresult = _WMSService._QueryData(dateselectsql, DBNo);
            if (dateresult[0, 0] == "0")
            {
                date1 = dateresult[1, 0];
                wavenmpick = (dateresult[1, 1] != string.Empty) ? dateresult[1, 1] : "0";  //拣选表波次号  拣选表获取波次号
                wavenumpick = (dateresult[1, 2] != string.Empty) ? dateresult[1, 2] : "0";  //拣选缺货表波次号
            }
            else if (dateresult[0, 0] == "-1")
            {
                returnstr[0] = "-1";
                returnstr[1] = "校检拣选信息表汇总波次号出错:" + dateresult[0, 1];
                return returnstr;
            }

            // Keeps the larger of the two wave numbers. Both are the same length and made of
            // digits, so string order matches numeric order, and "0" sorts below any real number.
            int i_result = wavenumpick.CompareTo(wavenmpick);
            if (i_result > 0)
            {
                wavenmpick = wavenumpick;
            }
            if (wavenmpick == "0")
            {
                gather_waveno = date1 + "0001";
            }
            else
            {
                // The four characters after the 8-character date are the serial. Adding 10001 and
                // dropping the leading digit increments it with zero padding: 0042 gives 10043 and
                // then "0043". A serial of 9999 gives 20000 and then "0000".
                int wavenummax = Convert.ToInt32(wavenmpick.Substring(8, 4));
                wavenummax = wavenummax + 10001;
                wavenmpick = Convert.ToString(wavenummax);
                gather_waveno = date1 + wavenmpick.Substring(1, 4);
            }
            returnstr[0] = "0";
            returnstr[1] = gather_waveno;
            return returnstr;
        }

        /// <summary>
        /// 单据批号效期策略  取大于可用天数要求天数/等于可用天数要求天数
        /// </summary>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] CheckBillTypeCtrl(string custCode, string invCode, string billtype, string DBNo)
        {
            string[] returnstr = new string[2];
            string headstr = string.Empty;
            // A matching row means expiry control is active for this outbound bill type, and
            // CheckOutDay's result is returned. An error gives "1" with a message. With no row,
            // the array keeps two null elements.
            string checkbillresql = "select ctrflag from bd_billtype_b aa where aa.billid='" + billtype + "' and ctrflag ='Y' and billtype ='S' ";//策略正在使用
            string[,] ss = _WMSService._QueryData(checkbillresql, DBNo);
            if (ss[0, 0] == "0")
            {
                returnstr = CheckOutDay(custCode, invCode, billtype, DBNo);
            }
            else if (ss[0, 0] == "-1")
            {
                returnstr[0] = "1";
                returnstr[1] = "汇总失败,校检单据批号效期策略失败:" + ss[0, 1];
                return returnstr;
            }

            return returnstr;
        }

        /// <summary>
        /// 检验CheckOut天数与比例   依据inventoryProperty  取大于/等于  原则
        /// </summary>
        /// <returns></returns>
        public string[] CheckOutDay(string custCode, string invCode, string billtype, string DBNo)
        {
            string[] returnstr = new string[2];
            // Reads the shelf life from inventoryProperty; text that is not an integer makes
            // Convert.ToInt32 throw. A value of 0 or less skips every check and returns "0" with
            // an empty condition.
            string qualitydaynum = _pf.GetDictionaryValue(inventoryProperty, "qualitydaynum");
            string condition = string.Empty;
            if (Convert.ToInt32(qualitydaynum) > 0)
            {
                // Item rule in days: with daysnum 30, only stock that expires later than today
                // plus 30 days qualifies.
                string checkinvsql = "select daysnum from BD_INVENTORYOUTDAY aa where aa.warehouseCode = '" + p_warehousecode + "' and invCode = '" + invCode + "' and  aa.typecode='" + billtype + "'";
                string[,] ss = _WMSService._QueryData(checkinvsql, DBNo);
                if (ss[0, 0] == "0")
                {
                    string checknum = ss[1, 0];
                    condition += " and (wh_stock.expirydate>CONVERT(varchar(10), DATEADD(day," + checknum + " ,GETDATE() ) , 120 ) )";
                }
                else if (ss[0, 0] == "-1")
                {
                    returnstr[0] = "-1";
                    returnstr[1] = "汇总失败,校检单品出库天数出错:" + ss[0, 1];
                    return returnstr;
                }
                // Item rule as a percentage of shelf life: qualitydaynum 365 with daysrate 50
                // requires more than 182.5 days left before expiry.
                string checkinvratesql = "select daysrate from BD_INVENTORYOUTDAY aa where aa.warehouseCode = '" + p_warehousecode + "' and invCode = '" + invCode + "' and  aa.typecode='" + billtype + "'";
                string[,] ss1 = _WMSService._QueryData(checkinvratesql, DBNo);
                if (ss1[0, 0] == "0")
                {
                    string checkrate = ss1[1, 0];
                    condition += " and  (   datediff(day,CONVERT(varchar(10), GETDATE(), 120),wh_stock.expirydate)  > (" + qualitydaynum + " * " + checkrate + "/100.00 ) )";
                }
                else if (ss1[0, 0] == "-1")
                {
                    returnstr[0] = "-1";
                    returnstr[1] = "汇总失败,校检单品出库比例出错:" + ss1[0, 1];
                    return returnstr;
                }
                // Customer rule in days. charindex(...) = 1 matches categories whose trimmed code
                // is a prefix of the item code, and ctrtype '1' marks the day-count kind.
                string checkcussql = "select daysnum from BD_CUSTOMEROUTDAY aa where aa.warehouseCode = '" + p_warehousecode + "' and custCode = '" + custCode + "'  and charindex(dbo.trim(categorycode),dbo.trim('" + invCode + "')) = 1 and ctrtype ='1'";
                string[,] ss2 = _WMSService._QueryData(checkcussql, DBNo);
                if (ss2[0, 0] == "0")
                {
                    string checknum = ss2[1, 0];
                    condition += " and (wh_stock.expirydate>CONVERT(varchar(10), DATEADD(day," + checknum + " ,GETDATE() ) , 120 ))";
                }
                else if (ss2[0, 0] == "-1")
                {
                    returnstr[0] = "-1";
                    returnstr[1] = "汇总失败,校检客户出库天数出错:" + ss2[0, 1];
                    return returnstr;
                }
                // Customer percentage rule, ctrtype '0': the value read from daysnum is applied as
                // a percentage of shelf life, like daysrate above. Each lookup uses only its first
                // row, a missing row adds nothing, and the conditions accumulate with AND.
                string checkcusratesql = "select daysnum from BD_CUSTOMEROUTDAY aa where aa.warehouseCode = '" + p_warehousecode + "' and custCode = '" + custCode + "' and charindex(dbo.trim(categorycode),dbo.trim('" + invCode + "')) = 1 and ctrtype ='0'";
                string[,] ss3 = _WMSService._QueryData(checkcusratesql, DBNo);
                if (ss3[0, 0] == "0")
                {
                    string checkrate = ss3[1, 0];
                    condition += " and  (   datediff(day,CONVERT(varchar(10), GETDATE(), 120),wh_stock.expirydate)  > (" + qualitydaynum + " * " + checkrate + "/100.00 ) )";
                }
                else if (ss3[0, 0] == "-1")
                {
                    returnstr[0] = "-1";
                    returnstr[1] = "汇总失败,校检客户出库比例出错:" + ss3[0, 1];
                    return returnstr;
                }
            }
            returnstr[0] = "0";
            returnstr[1] = condition;
            return returnstr;
        }

        /// <summary>
        /// 获取预约库存数量
        /// </summary>
        /// <param name="custCode"></param>
        /// <param name="invCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetSubscribeQty(string custCode, string invCode, string DBNo)
        {
            string[] returnstr = new string[2];
            decimal localnum = 0;
            // Sums active bookings (flag Y, end date today or later, compared as yyyy-mm-dd text)
            // that other customers hold on the item. A NULL sum from no matching rows fails
            // IsNumber and is reported as 0.
            string selectsql = "select sum(num) from BD_BOOKSTOCK where warehouseCode = '" + p_warehousecode + "' and  invCode= '" + invCode + "' and flag='Y'  and custCode<>'" + custCode + "' and CONVERT(varchar(10),  enddate , 120) >= CONVERT(varchar(10),GETDATE(),120)";
            string[,] ss = _WMSService._QueryData(selectsql, DBNo);
            if (ss[0, 0] == "0")
            {
                localnum = _pf.IsNumber(ss[1, 0]) ? decimal.Parse(ss[1, 0]) : 0;
            }
            else if (ss[0, 0] == "-1")
            {
                returnstr[0] = "-1";
                returnstr[1] = "汇总失败,校检预约库存信息失败:" + ss[0, 1];
                return returnstr;
            }
            returnstr[0] = "0";
            returnstr[1] = Convert.ToString(localnum);
            return returnstr;
        }

        /// <summary>
        /// 获取安全库存数量
        /// </summary>
        /// <param name="invCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetSafetyQty(string invCode, string DBNo)
        {
            string[] returnstr = new string[2];
            decimal localnum = 0;
            // Reads the item's safety stock in this instance's warehouse; with no row or
            // non-numeric text the result is "0".
            string selectsql = "select isnull(safenum,0) from bd_inventory_property where warehousecode = '" + p_warehousecode + "' and invcode = '" + invCode + "'";
            string[,] ss = _WMSService._QueryData(selectsql, DBNo);
            if (ss[0, 0] == "0")
            {
                localnum = _pf.IsNumber(ss[1, 0]) ? decimal.Parse(ss[1, 0]) : 0;
            }
            else if (ss[0, 0] == "-1")
            {
                returnstr[0] = "-1";
                returnstr[1] = "汇总失败,校检安全库存信息失败:" + ss[0, 1];
                return returnstr;
            }
            returnstr[0] = "0";
            returnstr[1] = Convert.ToString(localnum);
            return returnstr;
        }

        /// <summary>
        /// 建单
        /// </summary>
        /// <param name="isWhole"></param>
        /// <param name="odbcConnEx"></param>
        /// <param name="connection"></param>
        /// <param name="leftnum"></param>
        /// <param name="sqlwhere_stock"></param>
        /// <param name="invCode"></param>
        /// <param name="package"></param>
        /// <param name="gather_waveno"></param>
        /// <param name="pickcode"></param>
        /// <param name="custCode"></param>
        /// <param name="billtype"></param>
        /// <param name="groupcode"></param>
        /// <param name="shopid"></param>
        /// <param name="isurgent"></param>
        /// <param name="mtype"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] CreateTask(bool isWhole, OdbcConnEx odbcConnEx, OdbcConnection connection, decimal leftnum, string sqlwhere_stock, string invCode, decimal package, string gather_waveno, string pickcode, string custCode, string billtype, string groupcode, string shopid, string isurgent, string mtype, string ownercode, string sflag, string ID, string erp_warehouseid, string clflag, string DBNo)
        {
            // Allocates leftnum from matching stock rows in query order and returns {"0", unplaced
            // quantity}, or {"1", message} when the stock query fails.
            string[] returnstr = new string[2];
            string wholestr = string.Empty;
            List<Hashtable> htResult;
            if (isWhole)
            {
                // Whole-package mode lists only non-piece storage holding at least one full
                // package, and rounds each row's free quantity down to whole packages. As DoHZ
                // passes a multiple of the package here too, every allocation stays a multiple of
                // the package.
                wholestr = "select  wh_stock.id,wh_stock.storagecode,wh_stock.palletcode,wh_stock.producenum,cast((wh_stock.num-tasknum )/" + package + " as int )*" + package + " as realnum,wh_stock.producedate,wh_stock.expirydate,bd_storageinfo.areacode,wh_stock.inbatch,  wh_stock.custCode,bd_storageinfo.storagetype,bd_storageinfo.ispiece,BD_AREAINFO.downorder,BD_STORAGEINFO.toolcode  from WH_STOCK, BD_STORAGEINFO, BD_AREAINFO  where WH_STOCK.warehouseCode = BD_STORAGEINFO.warehouseCode and BD_STORAGEINFO.warehouseCode = BD_AREAINFO.warehouseCode  and WH_STOCK.storagecode = BD_STORAGEINFO.storagecode and BD_STORAGEINFO.areacode = BD_AREAINFO.areacode  and wh_stock.warehouseCode='" + p_warehousecode + "' and wh_stock.ownerCode = '" + ownercode + "'  and wh_stock.invCode='" + invCode + "' and isnull(bd_storageinfo.picktype,'0')='0'  and isnull(bd_storageinfo.freezestatus,'0')='0' and  isnull(wh_stock.freezestatus,'0')='0'   and ( cast((wh_stock.num-wh_stock.tasknum) as int   )/" + package + " )>0" + sqlwhere_stock + " and bd_storageinfo.ispiece ='0' order by wh_stock.warehouseCode ";
            }
            else
            {
                // Piece mode lists piece storage with any free quantity and offers all of it.
                wholestr = "select  wh_stock.id,wh_stock.storagecode,wh_stock.palletcode,wh_stock.producenum,(wh_stock.num-tasknum )as realnum,wh_stock.producedate,wh_stock.expirydate,bd_storageinfo.areacode,wh_stock.inbatch,  wh_stock.custCode,bd_storageinfo.storagetype,bd_storageinfo.ispiece,BD_AREAINFO.downorder,BD_STORAGEINFO.toolcode  from WH_STOCK, BD_STORAGEINFO, BD_AREAINFO  where WH_STOCK.warehouseCode = BD_STORAGEINFO.warehouseCode and BD_STORAGEINFO.warehouseCode = BD_AREAINFO.warehouseCode  and WH_STOCK.storagecode = BD_STORAGEINFO.storagecode and BD_STORAGEINFO.areacode = BD_AREAINFO.areacode  and wh_stock.warehouseCode='" + p_warehousecode + "' and wh_stock.ownerCode = '" + ownercode + "'  and wh_stock.invCode='" + invCode + "' and isnull(bd_storageinfo.picktype,'0')='0'  and isnull(bd_storageinfo.freezestatus,'0')='0' and  isnull(wh_stock.freezestatus,'0')='0'   and (wh_stock.num-wh_stock.tasknum) >0" + sqlwhere_stock + " and bd_storageinfo.ispiece ='1' order by wh_stock.warehouseCode ";
            }
            // The ORDER BY starts with warehouseCode, which is fixed by the filter, so s011
            // decides the real first keys: "0" sorts by expiry then batch, "1" by batch then
            // expiry, and any other value adds neither.
            if (s011 == "0")
            {
                wholestr += "  ,expirydate , inbatch ";
            }
            if (s011 == "1")
            {
                wholestr += " , inbatch  ,expirydate ";
            }

            // downorder then breaks ties. s007 next orders storage-code segments (1-based SQL
            // positions 5-7, 8-10 and 11) as 5,8,11 for "0", 5,11,8 for "1" or 11,5,8 for "2";
            // other values add no segment keys.
            wholestr += " ,downorder ";//下架顺序

            //拣选任务指定货位优先
            if (s007 == "0")
            {
                wholestr += ",substring(bd_storageinfo.storagecode,5,3),substring(bd_storageinfo.storagecode,8,3),substring(bd_storageinfo.storagecode,11,1) ";
            }
            if (s007 == "1")
            {
                wholestr += ",substring(bd_storageinfo.storagecode,5,3),substring(bd_storageinfo.storagecode,11,1),substring(bd_storageinfo.storagecode,8,3) ";
            }
            if (s007 == "2")
            {
                wholestr += ",substring(bd_storageinfo.storagecode,11,1),substring(bd_storageinfo.storagecode,5,3),substring(bd_storageinfo.storagecode,8,3) ";
            }
            // A null list means the query failed; an empty list means no stock qualifies, and the
            // whole request comes back unplaced with status "0".
            htResult = odbcConnEx.QueryData(wholestr);

            if (htResult == null)
            {
                returnstr[0] = "1";
                returnstr[1] = "汇总出错,请查看日志文件";
                return returnstr;
            }
            else if (htResult.Count == 0)
            {
                returnstr[0] = "0";
                returnstr[1] = Convert.ToString(leftnum);
                return returnstr;
            }
            foreach (Hashtable tempresult1 in htResult)
            {
                string wholeId = _pf.IfNull(tempresult1["id"]);
                string storagecode = _pf.IfNull(tempresult1["storagecode"]);
                string palletcode = _pf.IfNull(tempresult1["palletcode"]);
                string producenum = _pf.IfNull(tempresult1["producenum"]);
                string producedate = _pf.IfNull(tempresult1["producedate"]);
                string expirydate = _pf.IfNull(tempresult1["expirydate"]);
                string realnum = _pf.IfNull(tempresult1["realnum"]);
                string areacode = _pf.IfNull(tempresult1["areacode"]);
                string inbatch = _pf.IfNull(tempresult1["inbatch"]);
                string toolcode = _pf.IfNull(tempresult1["toolcode"]);

                // Greedy allocation: with leftnum 30 and rows offering 24 and 12, the first row
                // takes 24 (6 left) and the second takes 6, which ends the loop.
                decimal taskNow = 0;
                if (leftnum > decimal.Parse(realnum))
                {
                    taskNow = decimal.Parse(realnum);
                    leftnum = leftnum - taskNow;
                }
                else
                {
                    taskNow = leftnum;
                    leftnum = 0;
                }

                // Raising tasknum reserves the quantity, so any later num-tasknum query in this
                // transaction, such as the piece attempt, sees less free stock.
                odbcConnEx.commandText = "update wh_stock set wh_stock.tasknum=wh_stock.tasknum+" + taskNow + " where wh_stock.id=" + wholeId;
                odbcConnEx.ExecuteScalar();

                // One task row per stock row: taskpack is the quantity in packages rounded to two
                // decimals (30 / 12 gives 2.50), picknum starts at 0, stockID points at the
                // reserved stock row, and hdcodeb_ID at the shortage row.
                odbcConnEx.commandText = "insert into wh_pickbz_h(gather_waveno, pickcode, hzdate,hztime, warehouseCode, toolcode, areacode, invCode, producenum, producedate, expirydate,  storagecode, palletcode, inbatch, tasknum, taskpack, picknum,taskstatus,  ownerCode,stockID,hdcodeb_ID,clflag) values('" + gather_waveno + "','" + pickcode + "',CONVERT(varchar(10),  getdate() , 120 ),CONVERT(varchar(10),  getdate() , 8 ),'" + p_warehousecode + "','" + toolcode + "', '" + areacode + "','" + invCode + "','" + producenum + "','" + producedate + "','" + expirydate + "', '" + storagecode + "','" + palletcode + "','" + inbatch + "'," + taskNow + ",cast(" + taskNow + "/" + package + " as decimal(15,2)),0.00, '" + taskstatus + "','" + ownercode + "'," + wholeId + "," + ID + ",'" + clflag + "')";
                odbcConnEx.ExecuteScalar();

                // Stops once the request is covered, so later stock rows are not touched.
                if (leftnum <= 0)
                {
                    break;
                }
            }
            // Returned as text; DoHZ parses it back with decimal.Parse.
            returnstr[0] = "0";
            returnstr[1] = Convert.ToString(leftnum);
            return returnstr;
        }

        /// <summary>
        /// 获取本次的订单号
        /// </summary>
        /// <returns></returns>
        public string[] GetOrdercode(string p_warehousecode, string DBNo)
        {
            // Builds the next order code for today: warehouse prefix, yyyyMMdd date and a
            // five-digit serial. The new code is stored immediately so the next call continues
            // after it.
            p_warehousecode = EscapeSqlText(p_warehousecode);
            string[] returnstr = new string[2];
            string headcode = string.Empty;
            string Sql_Order = "select  CONVERT(varchar(8), GETDATE(), 112)";
            string[,] result = _WMSService._QueryData(Sql_Order, DBNo);
            if (result[0, 0] == "0")
            {
                headcode = result[1, 0];
            }
            else if (result[0, 0] == "-1")
            {
                returnstr[0] = "-1";
                returnstr[1] = "汇总失败,生成单号1出错:" + result[0, 1];
                return returnstr;
            }

            string datacode = string.Empty;
            // Reads characters 11 to 15 of today's highest stored code as the serial. This matches
            // the layout built below only when the warehouse prefix is two characters long; a NULL
            // substring is read as '0'.
            Sql_Order = "select top 1 isnull((substring(ordercode,11,5)) ,'0') from so_orderpool_ordercode where warehousecode = '" + p_warehousecode + "' and orderdate =convert(varchar(10),getdate(),120) order by ordercode desc";
            string[,] result1 = _WMSService._QueryData(Sql_Order, DBNo);
            if (result1[0, 0] == "0")
            {
                datacode = result1[1, 0];
                // Adding 100001 and dropping the leading digit increments with zero padding: 00042
                // gives 100043 and then "00043". A serial of 99999 gives 200000 and then "00000".
                int tempint = Convert.ToInt32(datacode);
                tempint = tempint + 100001;
                datacode = Convert.ToString(tempint).Substring(1, 5);
            }
            else if (result1[0, 0] == "1")
            {
                // No code stored today yet, so numbering starts at 00001.
                datacode = "00001";
            }
            else if (result1[0, 0] == "-1")
            {
                returnstr[0] = "-1";
                returnstr[1] = "汇总失败,生成单号2出错:" + result1[0, 1];
                return returnstr;
            }

            // The prefix comes from this.p_warehousecode, which DoHZ sets, rather than from the
            // parameter, which is used only in the SQL.
            string ordercode = this.p_warehousecode.Trim() + headcode.Trim() + datacode.Trim();
            // Storing the code makes it today's highest, so the next call reads it and moves past
            // it.
            string sql = "insert into so_orderpool_ordercode (warehousecode,ordercode,orderdate) values('" + p_warehousecode + "','" + ordercode + "',convert(varchar(10),getdate(),120))";
            string[] result2 = _WMSService.ExecSQL(sql, DBNo);
            if (result2[0] == "0")
            {
            }
            else if (result2[0] == "-1")
            {
                returnstr[0] = "-1";
                returnstr[1] = "汇总失败,生成单号3出错:" + result2[1];
                return returnstr;
            }
            returnstr[0] = "0";
            returnstr[1] = ordercode;
            return returnstr;
        }

        /// <summary>
        /// 获取本次的合单单号
        /// </summary>
        /// <returns></returns>
        public string[] GetOrdercode_bz(string p_warehousecode, string DBNo)
        {
            // Follows the same numbering scheme as GetOrdercode, using the
            // so_orderpoolbz_ordercode table and its own error messages.
            p_warehousecode = EscapeSqlText(p_warehousecode);
            string[] returnstr = new string[2];
            string headcode = string.Empty;
            string Sql_Order = "select  CONVERT(varchar(8), GETDATE(), 112)";
            string[,] result = _WMSService._QueryData(Sql_Order, DBNo);
            if (result[0, 0] == "0")
            {
                headcode = result[1, 0];
            }
            else if (result[0, 0] == "-1")
            {
                returnstr[0] = "-1";
                returnstr[1] = "汇总失败,生成播种合单单号1出错:" + result[0, 1];
                return returnstr;
            }

            string datacode = string.Empty;
            // Characters 11 to 15 hold the serial under the same two-character prefix layout; no
            // row today starts numbering at "00001".
            Sql_Order = "select top 1 isnull((substring(ordercode,11,5)) ,'0') from so_orderpoolbz_ordercode where warehousecode = '" + p_warehousecode + "' and orderdate =convert(varchar(10),getdate(),120) order by ordercode desc";
            string[,] result1 = _WMSService._QueryData(Sql_Order, DBNo);
            if (result1[0, 0] == "0")
            {
                datacode = result1[1, 0];
                int tempint = Convert.ToInt32(datacode);
                tempint = tempint + 100001;
                datacode = Convert.ToString(tempint).Substring(1, 5);
            }
            else if (result1[0, 0] == "1")
            {
                datacode = "00001";
            }
            else if (result1[0, 0] == "-1")
            {
                returnstr[0] = "-1";
                returnstr[1] = "汇总失败,生成播种合单2出错:" + result1[0, 1];
                return returnstr;
            }

            // The prefix again comes from the instance field set by DoHZ; the insert below
            // reserves the code for today.
            string ordercode = this.p_warehousecode.Trim() + headcode.Trim() + datacode.Trim();
            string sql = "insert into so_orderpoolbz_ordercode (warehousecode,ordercode,orderdate) values('" + p_warehousecode + "','" + ordercode + "',convert(varchar(10),getdate(),120))";
            string[] result2 = _WMSService.ExecSQL(sql, DBNo);
            if (result2[0] == "0")
            {
            }
            else if (result2[0] == "-1")
            {
                returnstr[0] = "-1";
                returnstr[1] = "汇总失败,生成播种合单3出错:" + result2[1];
                return returnstr;
            }
            returnstr[0] = "0";
            returnstr[1] = ordercode;
            return returnstr;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal ("a'b" becomes
        /// "a''b"); a null value is returned as null.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
