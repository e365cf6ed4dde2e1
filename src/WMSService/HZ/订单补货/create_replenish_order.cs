/*
 * Turns today's pending replenishment demands for one warehouse into move tasks that carry stock
 * from storage locations (replenishstatus '1') to replenish locations (replenishstatus '2'). DoHZ
 * first loads the strategy values into the s-fields. It then checks and sets the sm_hzlock row,
 * and only after that opens the ODBC connection that every per-item query and transaction shares.
 * For each demand it reads the item master, works out the quantity to move, and drops items that
 * already have open tasks. Then, in one transaction per item, it reserves source stock by raising
 * tasknum and inserts wh_task_movegoods rows, searching a target location separately for each
 * source stock row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Odbc;
using System.Collections;
namespace WMSService.HZ.订单补货
{
    /// <summary>
    /// Builds move tasks from today's replenishment demands for one warehouse under the sm_hzlock
    /// row for lockNum. Items that cannot be handled are collected as messages, not treated as
    /// failures.
    /// </summary>
    public class create_replenish_order : HzTemplet
    {        
        /// <summary>
        /// Passed with the exception's stack trace to getErrorRowNow, so the log entries written by
        /// both catch blocks name this source file.
        /// </summary>
        String FileName = "create_replenish_order.cs";
        /// <summary>
        /// Holds strategy 007. Later it only chooses which location-code keys follow the expiry and
        /// batch keys in the source stock ORDER BY. The values "0", "1" and "2" each pick an order,
        /// and any other value adds no location keys.
        /// </summary>
        string s007 = string.Empty;
        /// <summary>
        /// Holds strategy 011. "0" orders source stock by expirydate, and "1" by inbatch then
        /// expirydate, which decides which stock rows are reserved first.
        /// </summary>
        string s011 = string.Empty;
        /// <summary>
        /// Holds strategy 100, defaulted to "1" in DoHZ. Only the value "1" builds the ERP
        /// warehouse and area limits on target locations inside the stock loop.
        /// </summary>
        string s100 = string.Empty;
        /// <summary>
        /// Holds strategy 101, defaulted to "1" in DoHZ. It decides whether stock already in the
        /// replenish area is subtracted before the quantity is rounded up to whole packages.
        /// </summary>
        string s101 = string.Empty;
        /// <summary>
        /// Filled from DoHZ's argument. Inside DoHZ the parameter of the same name hides this
        /// field, so the body's reads of p_warehousecode reach the parameter, not this field.
        /// </summary>
        string p_warehousecode = string.Empty;
        string p_ownercode = string.Empty;
        /// <summary>
        /// One WmsImpl instance is shared by the whole run. Some queries go through api._QueryData
        /// and others through _WMSService._QueryData, and both results are read with the same
        /// status layout in [0,0].
        /// </summary>
        WmsImpl api = new WmsImpl();

        /// <summary>
        /// 订单补货
        /// </summary>
        /// <returns></returns>
        public string[] DoHZ(string p_warehousecode, string p_ownercode, string bhtype, string userID, string DBNo, string Language)
        {
            // Returns a status and a message. "0" means done, "1" or "-1" a failure that stops the
            // run, "2" another run holds the lock, and "X" the run finished with per-item messages
            // as JSON. Every exit after locking releases the lock.
            string[] bh = new string[2];

            // The arguments are copied into fields, so the same instance must not serve two calls
            // at once.
            this.p_warehousecode = p_warehousecode;
            this.p_ownercode = p_ownercode;
           
            string s025 = string.Empty;  
            // Gathers one message for each item or stock row that could not be served. The run
            // still counts as finished, and a non-empty list turns the final status into "X".
            List<ErrorMessage> errW = new List<ErrorMessage>();//错误信息

            // Set to 1 when the owner may only use its own locations.
            int isonness = 0;

            // lockNum selects this job's row in sm_hzlock.
            lockNum = "06";
            // Receives the status read from sm_hzlock. Only "Y" stops the run; any other value
            // lets it go on to set the lock.
            string lockstatus_done = "N";//解锁记录（1）
            // True only after this call has set the lock itself. The outer catch checks it, so an
            // exception before locking never releases a lock that another run holds.
            bool lockSet = false;
            // Stored in the inherited field because OpenConnection further down is given _DBNo,
            // while the other helper calls take the DBNo parameter directly. Both carry the same
            // value.
            _DBNo = DBNo;
            // Declared outside the try so that both catch blocks can write the last SQL that was
            // built into the log.
            String strSql = string.Empty;
            try
            {
                #region 获取策略

                // The warehouse code scopes every query below, so an empty one stops the run
                // first.
                if (p_warehousecode == string.Empty)
                {
                    bh[0] = "1";
                    bh[1] = "仓库号不能为空";
                    return bh;
                }
             
                // A failed strategy load is returned unchanged.
                string[] strResult = GetSm_StrategyInfoNew(p_warehousecode, p_ownercode,DBNo,Language);
                // GetSm_StrategyInfoNew fills sm_StrategyInfo, which every GetDictionaryValue call
                // below reads. It must therefore run before any strategy value is taken.
                if (strResult[0] != "0")
                {
                    return strResult;
                }

                // A strategy code missing from the loaded dictionary comes back as an empty or
                // whitespace string. The Trim().Length checks below rely on that to spot a missing
                // code.
                s007 = _pf.GetDictionaryValue(sm_StrategyInfo, "007");//先进先出
                // Strategies 007 and 011 must be set, because they decide the picking order.
                // Strategies 100 and 101 default to "1" when unset.
                if (s007.Trim().Length == 0)
                {
                    bh[0] = "1";
                    bh[1] = "系统策略007缺失，请检查";
                    return bh;
                }
                s011 = _pf.GetDictionaryValue(sm_StrategyInfo, "011");//批次性库存取数策略（先进先出/先近效期）
                if (s011.Trim().Length == 0)
                {
                    bh[0] = "1";
                    bh[1] = "系统策略011缺失，请检查";
                    return bh;
                }

                s025 = _pf.GetDictionaryValue(sm_StrategyInfo, "025");//货物收货日期是否先检查批次最低收货提前期(0)
                if (s025.Trim().Length == 0)
                {
                    // Strategy 025 is read and defaulted to "0", like 100 and 101.
                    s025 = "0";
                }
                s100 = _pf.GetDictionaryValue(sm_StrategyInfo, "100");//是否启用逻辑仓
                if (s100.Trim().Length == 0)
                {
                    s100 = "1";
                }
                s101 = _pf.GetDictionaryValue(sm_StrategyInfo, "101");//生成补货任务时,数量不足包装的处理（加整包补货/只补现有库存）
                if (s101.Trim().Length == 0)
                {
                    s101 = "1";
                }

                #endregion
               
                #region 检查解锁情况
                // The lock row is keyed by both lock code and warehouse code, so runs for
                // different warehouses use separate rows and do not block each other.
                strSql = "select status from sm_hzlock where lockcode ='" + lockNum + "' and warehousecode ='" + SqlText(p_warehousecode) + "' ";
                // This lock check and SetLock run through DBNo before the shared connection
                // exists, so they sit outside the per-item transactions.
                string[,] lock_done = _WMSService._QueryData(strSql, DBNo);
                // As used here, a "1" result means no sm_hzlock row exists for this lock code and
                // warehouse. A "-1" result carries the error text in [0,1], and data rows start at
                // index 1.
                if (lock_done[0, 0] == "1")
                {
                    bh[0] = "1";
                    bh[1] = "缺少补货任务汇总的控制状态sm_hzlock--" + lockNum + ",请检查";
                    return bh;
                }
                else if (lock_done[0, 0] == "-1")
                {
                    bh[0] = "1";
                    bh[1] = "查询补货任务汇总的控制状态出错,原因:" + lock_done[0, 1];
                    return bh;
                }
                else
                {
                    // Only the first data row's status is read. Extra rows for the same lock code
                    // and warehouse would be ignored.
                    lockstatus_done = lock_done[1, 0];
                    // Status "Y" means another run holds the lock. The call returns "2" and leaves
                    // the lock alone.
                    if (lockstatus_done == "Y")
                    {
                        bh[0] = "2";
                        bh[1] = "后台正在汇总补货任务。。。。。。。。。";
                        return bh;
                    }
                }
                //上锁 
                string[] result_done = SetLock(p_warehousecode, true,DBNo);
                // A failed lock is returned as it stands, and nothing has been changed yet.
                if (result_done[0] != "0")
                {
                    return result_done;
                }
                // From here on, every return path and both catch blocks must release the lock. A
                // new early exit added below has to call SetLock(p_warehousecode, false, DBNo) as
                // well.
                lockSet = true;
                #endregion

                #region   执行汇总

                // Every demand shares this one connection, wrapped below as OdcSource. If
                // OpenConnection or Open throws, the outer catch still unlocks because lockSet is
                // already true.
                System.Data.Odbc.OdbcConnection OcSourceConnection = _WMSService.OpenConnection(_DBNo);
                // The finally below disposes the connection whichever way the block is left,
                // including the returns that already closed it.
                try
                {
                    // If OpenConnection gives null, no demand is processed, yet the run still
                    // unlocks and reports success.
                    if (OcSourceConnection != null)
                    {
                        OcSourceConnection.Open();
                        // The using block disposes the wrapper on every exit, and the outer
                        // finally then disposes the raw connection.
                        using (OdbcConnEx OdcSource = new OdbcConnEx(OcSourceConnection))
                        {
                        // This catch handles exceptions raised while items are being processed. It
                        // rolls back the open transaction before unlocking, which the outer catch
                        // cannot do.
                        try
                        {
                            #region 查询待汇总的订单补货任务
                            // Only demands created today are taken, with status '0', compared by
                            // calendar date in yyyy-mm-dd form.
                            strSql = "select  invcode,dbo.getinvname(invcode) invname,isnull(producenum,'') as producenum,ID,ownercode,bproducedate,eproducedate,rate,ctrtype,producenum_in,producenum_Pro,producenum_supplier,cast(isnull(leftnum,0) as float) leftnum,erp_warehouseid,areacode,dbo.getownername(ownercode) as ownername,dbo.geterpstorename(erp_warehouseid) as erp_warehousename,dbo.getAreaShortName(warehousecode,isnull(areacode,'')) as areaname " +
                                     "  from  wh_replenish_incode where  warehousecode='" + SqlText(p_warehousecode) + "'  and  CONVERT(varchar(10),  hztime , 120 ) =CONVERT(varchar(10),  getdate() , 120 )  and  status='0' ";
                            // Each Hashtable is keyed by the column names and aliases in the
                            // SELECT, such as invname, leftnum and areaname, which is why the
                            // reads below use those keys.
                            List<Hashtable> LHReplenishLeftInCode = OdcSource.QueryData(strSql);
                            // A null list means the query failed. An empty list means nothing to
                            // do and counts as success.
                            if (LHReplenishLeftInCode == null)
                            {
                                // Unlock and close come before the return. The finally and using
                                // blocks then dispose what is left.
                                SetLock(p_warehousecode, false, DBNo);
                                OcSourceConnection.Close();
                                bh[0] = "-1";
                                bh[1] = "生成补货任务失败";
                                InLog("生成补货任务失败，查询待汇总的订单补货任务失败", "sql语句:" + strSql, userID, DBNo);
                                return bh;
                            }
                            if (LHReplenishLeftInCode.Count == 0)
                            {
                                SetLock(p_warehousecode, false, DBNo);
                                OcSourceConnection.Close();
                                bh[0] = "0";
                                bh[1] = "汇总成功";
                                return bh;
                            }
                            #endregion   

                            #region 启动任务生成线程
                            // Demands are handled one at a time. Each finished item commits on its
                            // own, so an item that fails later does not undo items committed
                            // earlier.
                            foreach (Hashtable dr in LHReplenishLeftInCode)
                            {
                                // IfNull turns each database value into a string. The checks below
                                // compare with string.Empty and parse numbers from these strings.
                                string invcode = _pf.IfNull(dr["invcode"]);//商品编码
                                string invname = _pf.IfNull(dr["invname"]);//商品名称
                                string producenum = _pf.IfNull(dr["producenum"]);//批次号
                                // date1 and date2 bound producedate, inclusive at both ends, in
                                // all three stock filters, and only when the item's is_producenum
                                // flag is "Y".
                                string date1 = _pf.IfNull(dr["bproducedate"]);//有效期起
                                string date2 = _pf.IfNull(dr["eproducedate"]);//有效期止
                                // rate feeds the expiry threshold, and ctrtype chooses whether it
                                // counts as a percent of shelf life or as days.
                                string rate = _pf.IfNull(dr["rate"]);//销售包装
                                string ctrtype = _pf.IfNull(dr["ctrtype"]);//生产日期/有效日期控制方式 0有效期1生产日期
                                string producenum_in = _pf.IfNull(dr["producenum_in"]);//内部批号
                                string producenum_Pro = _pf.IfNull(dr["producenum_Pro"]);//生产批号
                                string producenum_supplier = _pf.IfNull(dr["producenum_supplier"]);//供应商批号
                                // erpWarehouseid is always matched when source stock is selected.
                                // The replenish-area sum and the open-task check match it only
                                // when it is non-empty.
                                string erpWarehouseid = _pf.IfNull(dr["erp_warehouseid"]);//erp仓库编码
                                // An empty areacode leaves the sum and task checks unfiltered by
                                // area. Under s100 "1" it also switches the target limit to the
                                // bd_erpstoretoarea mapping.
                                string areacode = _pf.IfNull(dr["areacode"]);//补货区域编码
                                string areaname = _pf.IfNull(dr["areaname"]);//补货区域名称

                                // An empty rate becomes "0" so the later decimal.Parse calls do
                                // not throw, and a zero rate turns the expiry threshold off.
                                if(rate=="")
                                {
                                    rate = "0";
                                }

                                // ID goes unquoted into the wh_replenish_incode status updates, so
                                // each update touches only this demand row.
                                string ID = _pf.IfNull(dr["ID"]);//订单补货正ID
                                string bownercode = _pf.IfNull(dr["ownercode"]);//货主编码
                                // leftnum is cast to float in the query with a default of 0, and
                                // decimal.Parse reads it when the quantity is derived.
                                string leftnum = _pf.IfNull(dr["leftnum"]);//订单补货需求
                                string ownername = _pf.IfNull(dr["ownername"]);//货主名称                              
                                string warehousename = _pf.IfNull(dr["erp_warehousename"]);//erp仓库名称
                              
                                //验证
                                decimal package = 0;//整件包装
                                // These defaults hold only until the master row is read. On the
                                // success path every flag is overwritten from invInfo.
                                string qualityday = string.Empty;
                                string classcode = string.Empty;//分类码
                                string is_producenum = "N";
                                string is_batchnum = "N";
                                string is_producenum_in = "N";
                                string is_producenum_Pro = "N";
                                string is_producenum_supplier = "N";

                                // Columns in order: maxnum times package, ABC class, storage type,
                                // bound class code, category class code, package, shelf-life days,
                                // ctrstatus, ctrdate, the three batch-number flags, then the small category.
                                string[] arrtemp = { "select isnull(maxnum,0)*dbo.getpackage(a.invcode),abcdefinition,storagetype_cc,(select top 1 classcode from bd_logiclass_invcode where warehousecode = '" + SqlText(p_warehousecode) + "' and invcode = a.invcode), (select top 1 classcode from bd_logiclass_category where categorycode like smallcategory + '%'),dbo.getpackage(a.invcode) as package,b.qualitydaynum,ctrstatus,ctrdate,Isproducenum_in,Isproducenum_Pro,Isproducenum_supplier,a.smallcategory " +
                                                    "from bd_inventoryinfo a left join bd_inventory_property b on a.invcode = b.invcode  where a.invcode='" + SqlText(invcode) + "' and b.warehousecode='" + SqlText(p_warehousecode) + "' "};
                                // string.Concat over a one-element array gives that element
                                // unchanged. The same pattern builds every query of this form
                                // below.
                                strSql = string.Concat(arrtemp);

                                // This query and all later per-item queries run on OdcSource, the
                                // shared connection, not through DBNo.
                                string[,] invInfo = _WMSService._QueryData(strSql, OdcSource);
                                // With no master record the item is skipped and its demand stays
                                // status '0', so a later run today picks it up again.
                                if (invInfo[0, 0] == "1")
                                {
                                    errW.Add(_WMSService.GetErrorMessage("未能生成补货任务", "编码【" + invcode + "】未维护主档信息"));
                                    // The continue happens before any transaction starts, so
                                    // nothing has been written for this demand.
                                    continue;
                                }
                                else if (invInfo[0, 0] == "-1")
                                {
                                    // A failed master query stops the whole run. Items committed
                                    // earlier stay as they are, and this demand keeps status '0'.
                                    SetLock(p_warehousecode, false, DBNo);
                                    bh[0] = "-1";
                                    bh[1] = "生成补货任务失败";
                                    InLog("生成补货任务失败，查询商品主档信息失败", "错误信息:" + invInfo[0, 1] + "\r\nsql语句:" + strSql, userID, DBNo);
                                    return bh;
                                }
                                else
                                {
                                    package = _pf.IsNumber(invInfo[1, 5]) ? decimal.Parse(invInfo[1, 5]) : 0; //整件包装
                                    // qualityday is placed without quotes into the ctrtype "0"
                                    // expiry expression, next to rate.
                                    qualityday = invInfo[1, 6];//保质期
                                    // is_producenum comes from ctrstatus and gates the date
                                    // filters. is_batchnum comes from ctrdate and gates the
                                    // producenum filter.
                                    is_producenum = invInfo[1, 7];
                                    is_batchnum = invInfo[1, 8];
                                    is_producenum_in = invInfo[1, 9];
                                    is_producenum_Pro = invInfo[1, 10];
                                    is_producenum_supplier = invInfo[1, 11];
                                    // classcode is the item's small category (column 12). The
                                    // bindtype '2' search matches it by prefix.
                                    classcode = invInfo[1, 12];

                                    // Column 0 is maxnum times the package, with 0 when the value
                                    // is not numeric. It is the starting quantity before the
                                    // demand and the rounding are applied.
                                    decimal inFromStorageQty = _pf.IsNumber(invInfo[1, 0]) ? decimal.Parse(invInfo[1, 0]) : 0;//待移动数量
                                    // Move at least the demand quantity. Example: maxnum 10 times
                                    // package 12 gives 120; with leftnum 150 the quantity becomes
                                    // 150, and with leftnum 90 it stays 120.
                                    inFromStorageQty = inFromStorageQty < decimal.Parse(leftnum) ? decimal.Parse(leftnum) : inFromStorageQty;//移动的数量取补货需求
                                    // abc_o and storagetype_o limit every empty-location search:
                                    // abcdefinition must equal abc_o or be '0', and storagetype_cc
                                    // must equal storagetype_o.
                                    string abc_o = invInfo[1, 1];
                                    string storagetype_o = invInfo[1, 2];
                                    // The class code bound to the item in this warehouse wins. The
                                    // class code found from the item's small category is used only
                                    // when no bound code exists.
                                    String invClasscode = invInfo[1, 3] != string.Empty ? invInfo[1, 3] : invInfo[1, 4];//先查绑定的是否有分类码，若没有分配品类

                                    #region 检查补货区域是否存在商品未完成的移库任务或者补货任务，如果存在就退出当次“生成补货任务”
                                    // This sums the free quantity already sitting in unfrozen
                                    // replenish locations for this owner. The ERP warehouse and
                                    // area are matched only when the demand sets them.
                                    string[] arrtemp1 = { "select isnull(sum(num-tasknum),0) from wh_stock a,bd_storageinfo b where a.warehousecode = b.warehousecode and a.warehousecode = '" + SqlText(p_warehousecode) + "'  and a.invcode = '" + SqlText(invcode) + "'  and a.storagecode = b.storagecode and isnull(b.replenishstatus,'') = '2' and isnull(a.freezestatus,'0')='0' and a.ownercode='" + SqlText(bownercode) + "'" };
                                    // The sum counts only stock that the other two queries would
                                    // also accept, because the same date, expiry and batch filters
                                    // are appended to it below.
                                    strSql = string.Concat(arrtemp1);
                                    // Empty demand values leave the query unfiltered by ERP
                                    // warehouse or area.
                                    if (erpWarehouseid != string.Empty)
                                    {
                                        strSql = strSql + "  and a.erp_warehouseid='" + SqlText(erpWarehouseid) + "'";
                                    }
                                    if (areacode != string.Empty)
                                    {
                                        strSql = strSql + " and a.areacode='" + SqlText(areacode) + "'";
                                    }
                                    //按批次管的商品
                                    if (is_producenum == "Y")
                                    {
                                        // The same date, expiry and batch filters are built three
                                        // times: for stock already in the pick area, for open move
                                        // tasks, and for source stock. Keep all three copies in
                                        // step, or the checks and the picking will disagree about
                                        // which stock counts.
                                        if (date1.Trim().Length > 0)
                                        {
                                            // The bound is compared as a quoted string, so date1
                                            // and date2 must be in a form the database accepts for
                                            // producedate.
                                            strSql = strSql + " and a.producedate>='" + SqlText(date1) + "'";
                                        }
                                        if (date2.Trim().Length > 0)
                                        {
                                            strSql = strSql + " and a.producedate<='" + SqlText(date2) + "'";
                                        }
                                        // The expiry threshold replaces the date range. It applies
                                        // only when both bounds are blank and rate is above 0.
                                        if (date1.Trim().Length == 0 && date2.Trim().Length == 0)
                                        {
                                            // rate "0", including a blank rate turned into "0"
                                            // above, skips the threshold altogether.
                                            if (decimal.Parse(rate) > 0)
                                            {
                                                if (ctrtype == "0")
                                                {
                                                    // When no producedate range is given and ctrtype is
                                                    // "0", rate is a percent of shelf life that must
                                                    // remain. Example: qualitydaynum 365 and rate 30
                                                    // require more than 109.5 days between today and
                                                    // expirydate.
                                                    string[] arrtemp2 = { strSql, " and  (   datediff(day,CONVERT(varchar(10), GETDATE(), 120),a.expirydate)  > (", qualityday
                                                                        , " * ",rate,"/100.00 ) )"};
                                                    strSql = string.Concat(arrtemp2);
                                                }
                                                else
                                                {
                                                    // For any ctrtype other than "0", rate counts days,
                                                    // so the expiry must fall after today plus rate
                                                    // days. Example: rate 30 keeps only stock that
                                                    // expires more than 30 days from now.
                                                    strSql = strSql + " and (a.expirydate>CONVERT(varchar(10), DATEADD(day," + rate + " ,GETDATE() ) , 120 ))";
                                                }
                                            }
                                        }
                                    }
                                    // A batch filter is added only when the item's flag is "Y" and
                                    // the demand gives a non-blank value, so a blank value matches
                                    // any batch.
                                    if (is_batchnum == "Y")
                                    {
                                        if (producenum.Trim().Length > 0)
                                        {
                                            strSql = strSql + " and isnull(a.producenum,'')='" + SqlText(producenum) + "'";
                                        }
                                    }
                                    if (is_producenum_in == "Y")
                                    {
                                        if (producenum_in.Trim().Length > 0)
                                        {
                                            strSql = strSql + " and isnull(a.producenum_in,'')='" + SqlText(producenum_in) + "'";
                                        }
                                    }
                                    if (is_producenum_Pro == "Y")
                                    {
                                        if (producenum_Pro.Trim().Length > 0)
                                        {
                                            strSql = strSql + " and isnull(a.producenum_Pro,'')='" + SqlText(producenum_Pro) + "'";
                                        }
                                    }
                                    if (is_producenum_supplier == "Y")
                                    {
                                        if (producenum_supplier.Trim().Length > 0)
                                        {
                                            strSql = strSql + " and isnull(a.producenum_supplier,'')='" + SqlText(producenum_supplier) + "'";
                                        }
                                    }
                                    // The sum uses isnull(...,0), so a successful query returns
                                    // one row. A "1" result would fall to the final else branch,
                                    // which rounds up without subtracting.
                                    string[,] SamInvinstorageStock = api._QueryData(strSql, OdcSource);
                                    if (SamInvinstorageStock[0, 0] == "0")
                                    {
                                        // Under s101 "0", usable stock already in the pick
                                        // locations is subtracted before rounding up to whole
                                        // packages. Example: 150 minus 25 is 125, and
                                        // Math.Ceiling(125 / 12) * 12 gives 132. With any s101
                                        // value other than "0" or "1" the quantity is not rounded.
                                        if (s101 == "0")
                                        {
                                            // If the replenish area already holds the quantity or
                                            // more, the result is zero or below. The stock loop
                                            // then stops before reserving anything, no task is
                                            // made, and the demand still closes with status '1'.
                                            inFromStorageQty = inFromStorageQty - (_pf.IsNumber(SamInvinstorageStock[1, 0]) ? decimal.Parse(SamInvinstorageStock[1, 0]) : 0);
                                            // A zero or negative package leaves the quantity
                                            // unrounded. Example: 7 with package 0 stays 7.
                                            inFromStorageQty = package > 0 ? Math.Ceiling(inFromStorageQty / package) * package : inFromStorageQty;
                                        }
                                        else if (s101 == "1")
                                        {
                                            // Under s101 "1", stock already in the pick locations
                                            // is ignored and the demand is only rounded up to
                                            // whole packages. Example: 150 with package 12 gives
                                            // Math.Ceiling(12.5) * 12 = 156.
                                            inFromStorageQty = package > 0 ? Math.Ceiling(inFromStorageQty / package) * package : inFromStorageQty;
                                        }
                                    }
                                    else if (SamInvinstorageStock[0, 0] == "-1")
                                    {
                                        // A failed sum query aborts the run before this item's
                                        // transaction starts, so only the unlock is needed here.
                                        SetLock(p_warehousecode, false, DBNo);
                                        bh[0] = "1";
                                        bh[1] = "生成补货任务失败";
                                        InLog("生成补货任务，查询商品补货区库存信息出错", "错误信息:" + SamInvinstorageStock[0, 1] + "\r\nsql语句:" + strSql, userID, DBNo);
                                        return bh;
                                    }
                                    else
                                    {
                                        // This branch covers results other than "0" and "-1": the
                                        // demand is rounded up to whole packages and nothing is
                                        // subtracted.
                                        inFromStorageQty = package > 0 ? Math.Ceiling(inFromStorageQty / package) * package : inFromStorageQty;
                                    }

                                    // Open tasks have a status other than '3' or 'X'. Only tasks
                                    // into areas that contain replenish locations (replenishstatus
                                    // '2') count.
                                    string[] arrtemp5 = { "select id from wh_task_movegoods where warehousecode = '" + SqlText(p_warehousecode) + "' and invcode ='" + SqlText(invcode) + 
                                                         "'  and exists (select storagecode from bd_storageinfo where warehousecode = '" + SqlText(p_warehousecode) + "' and areacode=wh_task_movegoods.nareacode  and replenishstatus ='2') and status not in('3','X') "};
                                    // The task check applies the same ERP warehouse, area, date,
                                    // expiry and batch filters as the sum, but on the task's own
                                    // columns n_erp_warehouseid and nareacode.
                                    strSql = string.Concat(arrtemp5);
                                    if (erpWarehouseid != string.Empty)
                                    {
                                        strSql = strSql + " and n_erp_warehouseid='" + SqlText(erpWarehouseid) + "'";
                                    }
                                    if (areacode != string.Empty)
                                    {
                                        strSql = strSql + " and nareacode='" + SqlText(areacode) + "'";
                                    }
                                    if (is_producenum == "Y")
                                    {
                                        if (date1.Trim().Length > 0)
                                        {
                                            strSql = strSql + " and producedate>='" + SqlText(date1) + "'";
                                        }
                                        if (date2.Trim().Length > 0)
                                        {
                                            strSql = strSql + " and producedate<='" + SqlText(date2) + "'";
                                        }
                                        if (date1.Trim().Length == 0 && date2.Trim().Length == 0)
                                        {
                                            if (decimal.Parse(rate) > 0)
                                            {
                                                if (ctrtype == "0")
                                                {
                                                    string[] arrtemp6 = { strSql, " and  (   datediff(day,CONVERT(varchar(10), GETDATE(), 120),expirydate)  > (", qualityday, " * ", rate, "/100.00 ) )" };
                                                    strSql = string.Concat(arrtemp6);
                                                }
                                                else
                                                {
                                                    strSql = strSql + " and (expirydate>CONVERT(varchar(10), DATEADD(day," + rate + " ,GETDATE() ) , 120 ))";
                                                }
                                            }
                                        }
                                    }
                                    if (is_batchnum == "Y")
                                    {
                                        if (producenum.Trim().Length > 0)
                                        {
                                            strSql = strSql + " and isnull(producenum,'')='" + SqlText(producenum) + "'";
                                        }
                                    }
                                    if (is_producenum_in == "Y")
                                    {
                                        if (producenum_in.Trim().Length > 0)
                                        {
                                            strSql = strSql + " and isnull(producenum_in,'')='" + SqlText(producenum_in) + "'";
                                        }
                                    }
                                    if (is_producenum_Pro == "Y")
                                    {
                                        if (producenum_Pro.Trim().Length > 0)
                                        {
                                            strSql = strSql + " and isnull(producenum_Pro,'')='" + SqlText(producenum_Pro) + "'";
                                        }
                                    }
                                    if (is_producenum_supplier == "Y")
                                    {
                                        if (producenum_supplier.Trim().Length > 0)
                                        {
                                            strSql = strSql + " and isnull(producenum_supplier,'')='" + SqlText(producenum_supplier) + "'";
                                        }
                                    }

                                    // A "0" result means at least one matching open task row
                                    // exists, and that blocks the item.
                                    string[,] moveTasking = api._QueryData(strSql, OdcSource);
                                    // An open move or replenish task for this item into a
                                    // replenish area blocks a new one. The demand is closed with
                                    // status '1' in its own short transaction, so it leaves
                                    // today's status '0' set and is not picked again on a rerun.
                                    if (moveTasking[0, 0] == "0")
                                    {
                                        errW.Add(api.GetErrorMessage("未能生成补货任务", "货主【" + ownername + "】ERP仓库【" + warehousename + "】编码【" + invcode + "】名称【" + invname + "】，有未完成的移库或补货任务"));
                                        // The status update gets its own transaction because no
                                        // item transaction is open at this point.
                                        OdcSource.BeginTraction();                                        
                                        OdcSource.commandText = "update wh_replenish_incode set status='1' where   ID= " + ID;
                                        OdcSource.ExecuteScalar();
                                        OdcSource.Commit(); 
                                        continue;
                                    }
                                    else if (moveTasking[0, 0] == "-1")
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        bh[0] = "1";
                                        bh[1] = "生成补货任务失败";
                                        InLog("生成补货任务，查询商品补货信息出错", "错误信息:" + moveTasking[0, 1] + "\r\nsql语句:" + strSql, userID, DBNo);
                                        return bh;
                                    }
                                    #endregion


                                    #region 查询商品库存信息
                                    // Cleared before the source query is built, so an error log
                                    // below never shows the earlier task query.
                                    strSql = "";
                                    // This transaction covers the 'P' status, every stock
                                    // reservation and task insert for this item, and the final
                                    // status '1'. The commit happens only after all source rows
                                    // are handled.
                                    OdcSource.BeginTraction();
                                    // 'P' is only visible inside this transaction. Any rollback
                                    // below puts the demand back to status '0', and a rerun today
                                    // takes it up again.
                                    OdcSource.commandText = "update wh_replenish_incode set status='P' where   ID= " + ID;
                                    OdcSource.ExecuteScalar();    
                                    // Source stock must sit in storage locations (replenishstatus
                                    // '1'), with both the stock and the location unfrozen, and
                                    // hold a positive quantity beyond what is already reserved.
                                    // Here erp_warehouseid is always matched, not only when the
                                    // demand sets it.
                                    string[] arrtemp3 = { "select a.id, a.storagecode,(num-tasknum) as stocknum,producedate,expirydate,producenum,b.areacode,a.palletcode,b.toolcode,isnull(a.producenum_in,'') as producenum_in,isnull(a.producenum_Pro,'') as producenum_Pro,isnull(a.producenum_supplier,'') as producenum_supplier from wh_stock a,bd_storageinfo b " +
                                                         " where a.storagecode  = b.storagecode and b.warehousecode = '" + SqlText(p_warehousecode) + "' and a.ownercode = '" + SqlText(bownercode) + "' and a.erp_warehouseid='" + SqlText(erpWarehouseid) + "' and invcode = '" + SqlText(invcode) + "' and replenishstatus = '1' and a.freezestatus ='0' and b.freezestatus= '0' and (num-tasknum)>0" +
							                             " and areatypecode = '0'   "};
                                    // Only stock in areas with areatypecode '0' is taken as a
                                    // source.
                                    strSql = string.Concat(arrtemp3);
                                    //按批次管的商品
                                    if (is_producenum == "Y")
                                    {
                                        if (date1.Trim().Length > 0)
                                        {
                                            strSql = strSql + " and a.producedate>='" + SqlText(date1) + "'";
                                        }
                                        if (date2.Trim().Length > 0)
                                        {
                                            strSql = strSql + " and a.producedate<='" + SqlText(date2) + "'";
                                        }
                                        if (date1.Trim().Length == 0 && date2.Trim().Length == 0)
                                        {
                                            if (decimal.Parse(rate) > 0)
                                            {
                                                if (ctrtype == "0")
                                                {
                                                    string[] arrtemp7 = { strSql, " and  (   datediff(day,CONVERT(varchar(10), GETDATE(), 120),a.expirydate)  > (", qualityday, " * ", rate, "/100.00 ) )" };
                                                    strSql = string.Concat(arrtemp7);
                                                }
                                                else
                                                {
                                                    strSql = strSql + " and (a.expirydate>CONVERT(varchar(10), DATEADD(day," + rate + " ,GETDATE() ) , 120 ))";
                                                }
                                            }
                                        }
                                    }
                                    if (is_batchnum == "Y")
                                    {
                                        if (producenum.Trim().Length > 0)
                                        {
                                            strSql = strSql + " and isnull(a.producenum,'')='" + SqlText(producenum) + "'";
                                        }
                                    }
                                    if (is_producenum_in == "Y")
                                    {
                                        if (producenum_in.Trim().Length > 0)
                                        {
                                            strSql = strSql + " and isnull(a.producenum_in,'')='" + SqlText(producenum_in) + "'";
                                        }
                                    }
                                    if (is_producenum_Pro == "Y")
                                    {
                                        if (producenum_Pro.Trim().Length > 0)
                                        {
                                            strSql = strSql + " and isnull(a.producenum_Pro,'')='" + SqlText(producenum_Pro) + "'";
                                        }
                                    }
                                    if (is_producenum_supplier == "Y")
                                    {
                                        if (producenum_supplier.Trim().Length > 0)
                                        {
                                            strSql = strSql + " and isnull(a.producenum_supplier,'')='" + SqlText(producenum_supplier) + "'";
                                        }
                                    }
                                    // Under s011 "0" the nearest expiry is taken first. Under "1"
                                    // the earliest inbound batch is taken first, then the nearest
                                    // expiry.
                                    if (s011 == "0")//批次性库存取数策略（先进先出/先近效期）--效期优先
                                    {
                                        // Any other s011 value adds no ORDER BY here.
                                        strSql = strSql + " order by expirydate  ";
                                    }
                                    if (s011 == "1")//批次先进先出
                                    {
                                        // inbatch ranks first, so the earliest inbound batch is
                                        // taken before a nearer expiry from a later batch.
                                        strSql = strSql + " order by inbatch  ,expirydate ";
                                    }

                                    //先进先出时候，补货拣货顺序策略（行列层）
                                    if (s007 == "0")//库存先进先出--行列层
                                    {
                                        // These location-code keys come after the s011 keys, so
                                        // they only order rows that tie on expirydate (and on
                                        // inbatch under "1"). The keys are characters 5-7, 8-10
                                        // and 11-12 of storagecode, in the order each s007 value
                                        // lists them.
                                        strSql = strSql + ",substring(b.storagecode,5,3),substring(b.storagecode,8,3),substring(b.storagecode,11,2) ";
                                    }
                                    else if (s007 == "1")//库存先进先出--行层列
                                    {
                                        // Order "1": characters 5-7, then 11-12, then 8-10 of
                                        // storagecode.
                                        strSql = strSql + ",substring(b.storagecode,5,3),substring(b.storagecode,11,2),substring(b.storagecode,8,3) ";
                                    }
                                    else if (s007 == "2")//库存先进先出--列行层
                                    {
                                        // Order "2": characters 11-12, then 5-7, then 8-10 of
                                        // storagecode.
                                        strSql = strSql + ",substring(b.storagecode,11,2),substring(b.storagecode,5,3),substring(b.storagecode,8,3) ";
                                    }

                                    // This query runs inside the item's transaction, after the 'P'
                                    // update.
                                    List<Hashtable> InvInwarehouse = OdcSource.QueryData(strSql);                                    
                                    if (InvInwarehouse == null)
                                    {
                                        // The rollback undoes the 'P' update before the run
                                        // aborts.
                                        OdcSource.Rollback();
                                        SetLock(p_warehousecode, false, DBNo);
                                        OcSourceConnection.Close();
                                        bh[0] = "1";
                                        bh[1] = "生成失败";
                                        InLog("生成补货任务，获取补货区现有库存失败", "sql语句:" + strSql, userID, DBNo);
                                        return bh;
                                    }
                                    // No usable source stock adds a message and moves to the next
                                    // demand.
                                    if (InvInwarehouse.Count == 0)
                                    {
                                        errW.Add(api.GetErrorMessage("未能生成补货任务", "货主【" + ownername + "】ERP仓库【" + warehousename + "】编码【" + invcode + "】名称【" + invname + "】，没有满足补货条件的库存"));
                                        // Rolling back clears 'P', so this demand stays status '0'
                                        // and is picked up again on a later run today, unlike the
                                        // open-task case.
                                        OdcSource.Rollback();
                                        continue;
                                    }
                                    else
                                    {
                                        // Rows are used in the ORDER BY sequence above, so the
                                        // strategy order decides which stock is reserved first.
                                        foreach (Hashtable drInv in InvInwarehouse)
                                        {
                                            // Stop as soon as the quantity is covered, so the
                                            // remaining rows are left unreserved.
                                            if (inFromStorageQty <= 0)
                                            {
                                                break;
                                            }

                                            // The stock row's id is written into the task as
                                            // stockID and is also the key of the tasknum
                                            // reservation.
                                            string stockID = _pf.IfNull(drInv["id"]); //库存ID
                                            string stin_from_storageCode = _pf.IfNull(drInv["storagecode"]);//库位（移动过来的库位）
                                            string stin_from_MarkUpNum = _pf.IfNull(drInv["stocknum"]); //库存库存数量
                                            // These values come from the source row, not the
                                            // demand, and must match exactly when a location
                                            // already holding the same stock is searched.
                                            string produceDate = _pf.IfNull(drInv["producedate"]);
                                            string invalidDate = _pf.IfNull(drInv["expirydate"]);
                                            string proNum = _pf.IfNull(drInv["producenum"]);                                            
                                            string areaCode = _pf.IfNull(drInv["areacode"]);
                                            string palletCode = _pf.IfNull(drInv["palletcode"]);
                                            string toolCode = _pf.IfNull(drInv["toolcode"]);
                                            string producenum_in_i = _pf.IfNull(drInv["producenum_in"]);
                                            string producenum_Pro_i = _pf.IfNull(drInv["producenum_Pro"]);
                                            string producenum_supplier_i = _pf.IfNull(drInv["producenum_supplier"]);

                                            // invMount is the row's free quantity, num - tasknum.
                                            decimal invMount = decimal.Parse(stin_from_MarkUpNum);
                                            // All four are set after the location search, just
                                            // before the task insert.
                                            string erp_corp_1 = string.Empty;
                                            string erp_warehouse_1 = string.Empty;
                                            string erp_corp_2 = string.Empty;
                                            string erp_warehouse_2 = string.Empty;

                                            // These three stay empty until one of the location
                                            // searches finds a row. An empty target after the
                                            // chain means no task for this row.
                                            string stin_to_storageCode = string.Empty;
                                            string a_areacode = string.Empty;
                                            string toolcode_to = string.Empty;

                                            // storageRule is added only to the same-stock search,
                                            // and tailStorageRule only to the searches for empty
                                            // locations.
                                            string storageRule = string.Empty;//绑定库位
                                            string tailStorageRule = string.Empty;//尾数库位约束

                                            // With logical warehouses on (s100 "1"), same-stock
                                            // locations must match the demand's ERP warehouse and
                                            // area. Empty locations must lie in the demand's area
                                            // or, without one, in an area mapped to this owner and
                                            // ERP warehouse in bd_erpstoretoarea. With any other
                                            // s100 value neither limit applies.
                                            if (s100 == "1")
                                            {
                                                // The same-stock location must hold stock under the
                                                // demand's ERP warehouse.
                                                storageRule = " and a.erp_warehouseid='" + SqlText(erpWarehouseid) + "'";
                                                if (areacode != string.Empty)
                                                {
                                                    storageRule = storageRule + " and  a.areacode='" + SqlText(areacode) + "'";
                                                    // The same area code limits both same-stock
                                                    // locations, through the stock row, and empty
                                                    // locations, through bd_storageinfo.
                                                    tailStorageRule = tailStorageRule + " and b.areacode ='" + SqlText(areacode) + "'";

                                                }
                                                else
                                                {
                                                    // Here the owner code is matched against erp_corp in
                                                    // bd_erpstoretoarea, together with the ERP warehouse
                                                    // and this warehouse.
                                                    string[] arrtemp4 = { " and  b.areacode in (select areacode from bd_erpstoretoarea where erp_corp='" + SqlText(bownercode) + "' and erp_warehouseid='" + SqlText(erpWarehouseid) + "' and warehousecode='" + SqlText(p_warehousecode) + "')" };
                                                    tailStorageRule = string.Concat(arrtemp4);
                                                }
                                            }

                                            #region 寻找合适的补货区库位

                                            //查询是否有相同品种相同批次的补货库位
                                            string[] arrtemp8 = {"select top 1 a.storagecode,b.areacode,b.toolcode from wh_stock a,bd_storageinfo b " +
                                                         " where a.storagecode = b.storagecode and invcode = '" + SqlText(invcode) + "' " +
                                                         " and a.ownercode = '" + SqlText(bownercode) + "' " +
                                                         "   and producedate = '" + SqlText(produceDate) + "' and expirydate = '" + SqlText(invalidDate) + "' and producenum = '" + SqlText(proNum) + "' and replenishstatus = '2' and ispiece = '1'  and isnull(a.producenum_in,'')='" + SqlText(producenum_in_i) +
                                                         "' and isnull(a.producenum_Pro,'')='" + SqlText(producenum_Pro_i) + "' and isnull(a.producenum_supplier,'')='" + SqlText(producenum_supplier_i) + "' and a.freezestatus = '0' and b.freezestatus = '0' and b.picktype ='0' and b.areatypecode = '0'" +
                                                         " and b.storagecode not in (  select  isnull(nstoragecode,'')   from wh_task_movegoods  where     status not in ('3','X' )    )  and b.storagecode not in   (select isnull(storagecode,'') from wh_instock  where Status = '0')" 
                                                         + " and  b.warehousecode = '" + SqlText(p_warehousecode) + "' " + storageRule
                                                         };

                                            // This search only takes a location that is not the
                                            // target of an open move task and has no open inbound
                                            // (wh_instock status '0'). The same two exclusions
                                            // appear in every later search.
                                            strSql = string.Concat(arrtemp8);

                                            // A location found here already holds stock with the
                                            // same dates, batch numbers and owner, so the new move
                                            // adds to that pile. It also needs ispiece '1',
                                            // picktype '0', areatypecode '0', and no freeze on
                                            // stock or location.
                                            string[,] storageSearch = _WMSService._QueryData(strSql, OdcSource);

                                            // A "1" result means no location matched. The target
                                            // search then falls through in this order: a location
                                            // already holding the same item and batch, an empty
                                            // location bound to the item, one bound by bindtype
                                            // '2', one bound to the logistics class, an owner
                                            // location with no binding, and last a shared
                                            // location. Each source stock row runs this search
                                            // again, so rows may land in different locations.
                                            if (storageSearch[0, 0] == "1")//查询有相同库存的补货位
                                            {//查询绑定单品的补货库位
                                                // Bound to the item itself: bindtype '1' with
                                                // bindcode equal to invcode. The location must be
                                                // empty (not in wh_stock) and is taken in
                                                // location-code order.
                                                string[] arrtemp9 = { "select top 1 b.storagecode,b.areacode,b.toolcode from bd_storageinfo b " +
                                                                  " where b.warehousecode = '" + SqlText(p_warehousecode) + "'" +
                                                                  " and b.ownercode = '" + SqlText(bownercode) + "' " +
                                                                  " and replenishstatus = '2' and ispiece = '1'  and bindtype= '1' and bindcode = '" + SqlText(invcode) + "' and (abcdefinition = '" + SqlText(abc_o) + "' or abcdefinition ='0') " +
                                                                  " and b.freezestatus = '0' and b.picktype ='0' and b.areatypecode = '0'" +
                                                                  " and storagetype_cc = '" + SqlText(storagetype_o) + "' " +
                                                                  " and b.storagecode not in (  select  isnull(nstoragecode,'')   from wh_task_movegoods  where     status not in ('3','X' )    )  and b.storagecode not in   (select isnull(storagecode,'') from wh_instock  where Status = '0')  " +
                                                                  " and b.storagecode not in(select storagecode from wh_stock)  " + tailStorageRule + " order by substring(storagecode,5,3),substring(storagecode,8,3),substring(storagecode,11,2)"
                                                                   };


                                                strSql = string.Concat(arrtemp9);
                                                // A "1" result moves on to the bindtype '2' search.
                                                // Any other result ends the chain in the else branch
                                                // further down.
                                                string[,] storageSearchByInvGruop = _WMSService._QueryData(strSql, OdcSource);

                                                if (storageSearchByInvGruop[0, 0] == "1")
                                                {//查询绑定品类的补货库位
                                                    // charindex(...) = 1 requires the trimmed bindcode
                                                    // to start the trimmed classcode. Example: bindcode
                                                    // 01 matches classcode 0102 but not 1001.
                                                    string[] arrtemp11 = { "select top 1 b.storagecode,b.areacode,b.toolcode from bd_storageinfo b " +
                                                                  " where b.warehousecode = '" + SqlText(p_warehousecode) + "'" +
                                                                  " and b.ownercode = '" + SqlText(bownercode) + "' " +
                                                                  " and replenishstatus = '2' and ispiece = '1'  and bindtype= '2' and charindex(dbo.trim(bindcode),dbo.trim('" + SqlText(classcode) + "')) = 1 and (abcdefinition = '" + SqlText(abc_o) + "' or abcdefinition ='0') " +
                                                                  " and b.freezestatus = '0' and b.picktype ='0' and b.areatypecode = '0'" +
                                                                  " and storagetype_cc = '" + SqlText(storagetype_o) + "' " +
                                                                  " and b.storagecode not in (  select  isnull(nstoragecode,'')   from wh_task_movegoods  where     status not in ('3','X' )    )  and b.storagecode not in   (select isnull(storagecode,'') from wh_instock  where Status = '0')  " +
                                                                  " and b.storagecode not in(select storagecode from wh_stock)  " + tailStorageRule + " order by substring(storagecode,5,3),substring(storagecode,8,3),substring(storagecode,11,2)"
                                                                   };

                                                    strSql = string.Concat(arrtemp11);

                                                    // Same result handling: "1" goes on, "-1" aborts,
                                                    // and anything else gives the target.
                                                    string[,] storageSearchByInvLgic = _WMSService._QueryData(strSql, OdcSource);

                                                    if (storageSearchByInvLgic[0, 0] == "1")
                                                    {
                                                        // The logistics-class search is skipped when the
                                                        // item has no class code at all.
                                                        if (invClasscode.Trim() != string.Empty)
                                                        {//查询绑定物流大小类的补货库位
                                                            // bindtype '3' needs bindcode to equal invClasscode
                                                            // exactly, using the bound class or, without one,
                                                            // the category class.
                                                            string[] arrtemp12 = { "select top 1 b.storagecode,b.areacode,b.toolcode from bd_storageinfo b " +
                                                                  " where b.warehousecode = '" + SqlText(p_warehousecode) + "'" +
                                                                  " and b.ownercode = '" + SqlText(bownercode) + "' and replenishstatus = '2' and ispiece = '1'  and b.freezestatus = '0' and b.picktype ='0' and b.areatypecode = '0' and storagetype_cc = '" + SqlText(storagetype_o) + "' " +
                                                                  " and bindtype= '3' and bindcode= '" + SqlText(invClasscode) + "' and (abcdefinition = '" + SqlText(abc_o) + "' or abcdefinition ='0') " +
                                                                  " and b.storagecode not in (  select  isnull(nstoragecode,'')   from wh_task_movegoods  where     status not in ('3','X' )    )  and b.storagecode not in   (select isnull(storagecode,'') from wh_instock  where Status = '0')   and b.storagecode not in(select storagecode from wh_stock)  " + tailStorageRule + " order by substring(storagecode,5,3),substring(storagecode,8,3),substring(storagecode,11,2)"
                                                                 };

                                                            strSql = string.Concat(arrtemp12);
                                                            // This result alone is checked with != "1", because
                                                            // a miss simply falls through to the owner search
                                                            // below.
                                                            string[,] storageSearchByInvGruop_logi = _WMSService._QueryData(strSql, OdcSource);

                                                            // Any result other than "1" is either an error or a
                                                            // found row, so after the "-1" check the first row
                                                            // is the target.
                                                            if (storageSearchByInvGruop_logi[0, 0] != "1")
                                                            {
                                                                if (storageSearchByInvGruop_logi[0, 0] == "-1")
                                                                {
                                                                    OdcSource.Rollback();
                                                                    SetLock(p_warehousecode, false, DBNo);
                                                                    OcSourceConnection.Close();
                                                                    bh[0] = "1";
                                                                    bh[1] = "生成补货任务失败";
                                                                    InLog("生成补货任务失败，查询绑定了物流大小类的待补货库位失败", "错误信息:" + storageSearchByInvGruop_logi[0, 1] + "sql语句:" + strSql, userID, DBNo);
                                                                    return bh;
                                                                }
                                                                // Only the first row is used. The query's top 1 and
                                                                // location-code order decide which location that is.
                                                                stin_to_storageCode = storageSearchByInvGruop_logi[1, 0];//库位（移动过来的库位）
                                                                a_areacode = storageSearchByInvGruop_logi[1, 1]; //区域
                                                                toolcode_to = storageSearchByInvGruop_logi[1, 2];
                                                            }
                                                        }
                                                        // Still no target, so the owner's locations that
                                                        // carry no binding are tried next.
                                                        if (stin_to_storageCode == string.Empty)
                                                        {//查询货主未绑定的补货库位
                                                            // bindtype 'N' with this owner: owner locations that
                                                            // carry no binding. This is reached both after a
                                                            // failed logistics-class search and when the item
                                                            // has no class code.
                                                            string[] arrtemp13 = { "select top 1 b.storagecode,b.areacode,b.toolcode from bd_storageinfo b " +
                                                                  " where b.warehousecode = '" + SqlText(p_warehousecode) + "'" +
                                                                  " and b.ownercode = '" + SqlText(bownercode) + "'  and replenishstatus = '2' and ispiece = '1'  and b.freezestatus = '0' and b.picktype ='0' and b.areatypecode = '0' and storagetype_cc = '" + SqlText(storagetype_o) + "' " +
                                                                  " and bindtype= 'N'  and (abcdefinition = '" + SqlText(abc_o) + "' or abcdefinition ='0') " +
                                                                  " and b.storagecode not in (  select  isnull(nstoragecode,'')   from wh_task_movegoods  where     status not in ('3','X' )    )  and b.storagecode not in   (select isnull(storagecode,'') from wh_instock  where Status = '0')  " +
                                                                  " and b.storagecode not in(select storagecode from wh_stock)  " + tailStorageRule + " order by substring(storagecode,5,3),substring(storagecode,8,3),substring(storagecode,11,2)" 
                                                                 };

                                                            strSql = string.Concat(arrtemp13);

                                                            // A "1" result leads to the owner lookup and the
                                                            // shared-location search. "-1" aborts, and anything
                                                            // else gives the target.
                                                            string[,] storageSearchByClassCode = _WMSService._QueryData(strSql, OdcSource);

                                                            if (storageSearchByClassCode[0, 0] == "1")
                                                            {
                                                                // bd_status 'Y' confines the owner to its own
                                                                // locations. A missing bd_status counts as 'N'.
                                                                strSql = "select isnull(bd_status,'N') from bd_ownerinfo where ownercode ='" + SqlText(bownercode) + "'";
                                                                //判断这个货主是不是只能使用绑定库位

                                                                string[,] IfBindongStorageUsed = _WMSService._QueryData(strSql, OdcSource);
                                                                // Reset for each source row so an earlier owner
                                                                // lookup does not carry over.
                                                                isonness = 0;
                                                                // Only "0" with a first value of "Y" restricts the
                                                                // owner, and any other value leaves isonness at 0.
                                                                if (IfBindongStorageUsed[0, 0] == "0")
                                                                {
                                                                    if (IfBindongStorageUsed[1, 0] == "Y")
                                                                    {
                                                                        isonness = 1;

                                                                    }
                                                                }
                                                                else if (IfBindongStorageUsed[0, 0] == "1")
                                                                {
                                                                    // A missing owner row aborts the whole run without a
                                                                    // log entry, after the item's changes are rolled
                                                                    // back.
                                                                    OdcSource.Rollback();
                                                                    // Rolling back here also undoes reservations and
                                                                    // tasks already made for this item's earlier stock
                                                                    // rows.
                                                                    SetLock(p_warehousecode, false, DBNo);
                                                                    OcSourceConnection.Close();
                                                                    bh[0] = "1";
                                                                    bh[1] = "货主" + ownername + "不存在";
                                                                    return bh;
                                                                }
                                                                else
                                                                {
                                                                    OdcSource.Rollback();
                                                                    SetLock(p_warehousecode, false, DBNo);
                                                                    OcSourceConnection.Close();
                                                                    bh[0] = "1";
                                                                    bh[1] = "查询货主信息失败";
                                                                    InLog("生成补货任务失败，查询货主是否只使用绑定库位失败", "错误信息:" + IfBindongStorageUsed[0, 1] + "sql语句:" + strSql, userID, DBNo);
                                                                    return bh;
                                                                }
                                                                // Shared locations have an empty ownercode and no
                                                                // binding.
                                                                if (isonness == 0)
                                                                {
                                                                    //没有专用区，则到公用区域去找补货位
                                                                    string[] arrtemp14 = { "select top 1 b.storagecode,b.areacode,b.toolcode from bd_storageinfo b " +
                                                                  " where b.warehousecode = '" + SqlText(p_warehousecode) + "'" +
                                                                  " and isnull(b.ownercode,'') =''  and replenishstatus = '2' and ispiece = '1'  and b.freezestatus = '0' and b.picktype ='0' and b.areatypecode = '0' and storagetype_cc = '" + SqlText(storagetype_o) + "' " +
                                                                  " and bindtype= 'N'  and (abcdefinition = '" + SqlText(abc_o) + "' or abcdefinition ='0') " +
                                                                  " and b.storagecode not in (  select  isnull(nstoragecode,'')   from wh_task_movegoods  where     status not in ('3','X' )    )  and b.storagecode not in   (select isnull(storagecode,'') from wh_instock  where Status = '0')  " +
                                                                  " and b.storagecode not in(select storagecode from wh_stock)  " + tailStorageRule + " order by substring(storagecode,5,3),substring(storagecode,8,3),substring(storagecode,11,2)" 
                                                                 
                                                                 };

                                                                    // The shared search uses the same storage type, ABC,
                                                                    // freeze and exclusion rules as the owner search,
                                                                    // but without the owner column.
                                                                    strSql = string.Concat(arrtemp14);

                                                                    string[,] storViewcommon = _WMSService._QueryData(strSql, OdcSource);
                                                                    // "1" means no shared location matched either, which
                                                                    // ends the chain for this stock row.
                                                                    if (storViewcommon[0, 0] == "1")
                                                                    {
                                                                        errW.Add(_WMSService.GetErrorMessage("未能生成补货任务", "货主【" + ownername + "】ERP仓库【" + warehousename + "】编码【" + invcode + "】名称【" + invname + "】,未找到适合的待补货库位"));
                                                                        // This continue is inside the loop over source stock
                                                                        // rows. It moves to the next stock row of the same
                                                                        // item, so this message can be added once for each
                                                                        // row that finds no location.
                                                                        continue;
                                                                    }
                                                                    else if (storViewcommon[0, 0] == "-1")
                                                                    {
                                                                        // This abort returns the database error text in
                                                                        // bh[1] and writes no log.
                                                                        OdcSource.Rollback();
                                                                        SetLock(p_warehousecode, false, DBNo);
                                                                        OcSourceConnection.Close();
                                                                        bh[0] = "1";
                                                                        bh[1] = "查询补货库位信息出错1,原因:" + storViewcommon[0, 1];
                                                                        return bh;
                                                                    }
                                                                    else
                                                                    {
                                                                        // A shared location is written into the task just as
                                                                        // an owned one would be.
                                                                        stin_to_storageCode = storViewcommon[1, 0];//库位（移动过来的库位）
                                                                        a_areacode = storViewcommon[1, 1]; //区域
                                                                        toolcode_to = storViewcommon[1, 2];
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // The owner may only use its own locations
                                                                    // (bd_status 'Y'), so the shared locations are not
                                                                    // searched. Like the branch above, this goes on to
                                                                    // the next source stock row.
                                                                    errW.Add(_WMSService.GetErrorMessage("未能生成补货任务", "货主【" + ownername + "】ERP仓库【" + warehousename + "】编码【" + invcode + "】名称【" + invname + "】,未找到适合的待补货库位"));
                                                                    continue;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Any result other than "1" lands here. After the
                                                                // "-1" check, the first row is the owner's location.
                                                                if (storageSearchByClassCode[0, 0] == "-1")
                                                                {
                                                                    OdcSource.Rollback();
                                                                    SetLock(p_warehousecode, false, DBNo);
                                                                    OcSourceConnection.Close();
                                                                    bh[0] = "1";
                                                                    bh[1] = "生成补货任务失败";
                                                                    InLog("生成补货任务失败，查询绑定物流类的待补货库位失败", "错误信息:" + storageSearchByClassCode[0, 1] + "\r\nsql语句:" + strSql, userID, DBNo);
                                                                    return bh;
                                                                }
                                                                stin_to_storageCode = storageSearchByClassCode[1, 0];//库位（移动过来的库位）
                                                                a_areacode = storageSearchByClassCode[1, 1]; //区域
                                                                toolcode_to = storageSearchByClassCode[1, 2];
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Reached when the bindtype '2' search returned
                                                        // something other than "1".
                                                        if (storageSearchByInvLgic[0, 0] == "-1")
                                                        {
                                                            OdcSource.Rollback();
                                                            SetLock(p_warehousecode, false, DBNo);
                                                            OcSourceConnection.Close();
                                                            bh[0] = "1";
                                                            bh[1] = "生成补货任务失败";
                                                            InLog("生成补货任务失败，查询绑定品类的待补货库位失败", "错误信息:" + storageSearchByInvLgic[0, 1] + "\r\nsql语句:" + strSql, userID, DBNo);
                                                            return bh;
                                                        }
                                                        stin_to_storageCode = storageSearchByInvLgic[1, 0];//库位（移动过来的库位）
                                                        a_areacode = storageSearchByInvLgic[1, 1]; //区域
                                                        toolcode_to = storageSearchByInvLgic[1, 2];
                                                    }
                                                }
                                                else
                                                {
                                                    // Reached when the bindtype '1' search returned
                                                    // something other than "1".
                                                    if (storageSearchByInvGruop[0, 0] == "-1")
                                                    {
                                                        OdcSource.Rollback();
                                                        SetLock(p_warehousecode, false, DBNo);
                                                        OcSourceConnection.Close();
                                                        bh[0] = "1";
                                                        bh[1] = "生成补货任务失败";
                                                        InLog("生成补货任务失败，查找绑定单品待补货库位失败", "错误信息:" + storageSearchByInvGruop[0, 1] + "sql语句:" + strSql, userID, DBNo);
                                                        return bh;
                                                    }
                                                    stin_to_storageCode = storageSearchByInvGruop[1, 0];//库位（移动过来的库位）
                                                    a_areacode = storageSearchByInvGruop[1, 1]; //区域
                                                    toolcode_to = storageSearchByInvGruop[1, 2];
                                                }
                                            }
                                            else
                                            {
                                                // Reached when the same-stock search returned
                                                // something other than "1".
                                                if (storageSearch[0, 0] == "-1")
                                                {
                                                    OdcSource.Rollback();
                                                    SetLock(p_warehousecode, false, DBNo);
                                                    OcSourceConnection.Close();
                                                    bh[0] = "1";
                                                    bh[1] = "生成补货任务失败";
                                                    InLog("生成补货任务失败，查询有相同库存的待补货库位失败", "错误信息:" + storageSearch[0, 1] + "\r\nsql语句:" + strSql, userID, DBNo);
                                                    return bh;
                                                }
                                                stin_to_storageCode = storageSearch[1, 0];//库位（移动过来的库位）
                                                a_areacode = storageSearch[1, 1]; //区域
                                                toolcode_to = storageSearch[1, 2];
                                            }
                                            #endregion

                                            // Source and target use the same owner and ERP
                                            // warehouse, so a replenish move never changes the
                                            // logical warehouse.
                                            erp_corp_1 = bownercode;
                                            // The demand's ERP warehouse fills both the source and
                                            // target ERP fields of the task.
                                            erp_warehouse_1 = erpWarehouseid;
                                            erp_corp_2 = bownercode;
                                            erp_warehouse_2 = erpWarehouseid;

                                            // A row that covers the rest of the quantity gets one
                                            // task for exactly that rest. Otherwise the whole row
                                            // is reserved and the rest carries over. Example: 156
                                            // to move with rows of 100 and 80 gives tasks of 100
                                            // and 56, and the second row keeps 24 free.
                                            if (invMount >= inFromStorageQty)
                                            {
                                                // Raising tasknum reserves the quantity. Every
                                                // available figure in this class is num - tasknum,
                                                // so reserved stock drops out of later queries.
                                                OdcSource.commandText = "update wh_stock set tasknum=isnull(tasknum,0)+" + inFromStorageQty + " where ID=" + stockID;
                                                // The reservation equals the task quantity, and it
                                                // commits or rolls back together with the task
                                                // insert and the demand's status.
                                                OdcSource.ExecuteScalar();
                                                // The task is written with status 'm', realnum 0,
                                                // billtype 1, udockstatus 'N' and an empty
                                                // npalletcode. Its date uses style 120 cut to
                                                // yyyy-mm-dd and its time uses style 8, hh:mm:ss.
                                                // bhtype and userID come from the arguments.
                                                OdcSource.commandText = "insert into wh_task_movegoods(warehousecode,ownercode, taskdate,tasktime, yareacode, nareacode,invcode, ystoragecode, ypalletcode, nstoragecode, npalletcode, tasknum, realnum, billtype,status, producedate, expirydate, producenum,makercode,stockID,ytoolcode,ntoolcode,y_erp_corp,y_erp_warehouseid,n_erp_corp,n_erp_warehouseid,udockstatus,producenum_in,producenum_pro,producenum_supplier,bhtype) values('"
                                                                                        + SqlText(p_warehousecode) + "','" + SqlText(bownercode) + "',CONVERT(varchar(10),  getdate() , 120 ),convert(varchar(10),getdate(),8),'" + SqlText(areaCode) + "','" + SqlText(a_areacode) + "','"
                                                                                        + SqlText(invcode) + "','" + SqlText(stin_from_storageCode) + "','" + SqlText(palletCode) + "','" + SqlText(stin_to_storageCode) + "','',"
                                                                                        + inFromStorageQty + ",0,1,'m','" + SqlText(produceDate) + "','" + SqlText(invalidDate) + "','" + SqlText(proNum) + "','"
                                                                                        + SqlText(userID) + "','" + SqlText(stockID) + "','" + SqlText(toolCode) + "','" + SqlText(toolcode_to) + "','" + SqlText(erp_corp_1) + "','" + SqlText(erp_warehouse_1)
                                                                                        + "','" + SqlText(erp_corp_2) + "','" + SqlText(erp_warehouse_2) + "','N','" + SqlText(producenum_in_i) + "','" + SqlText(producenum_Pro_i) + "','" + SqlText(producenum_supplier_i) + "','" + SqlText(bhtype) + "');";
                                                OdcSource.ExecuteScalar();
                                                // Zero makes the next loop pass break, so no further
                                                // stock rows are reserved.
                                                inFromStorageQty = 0;
                                            }
                                            else//如果库存小于待移动数量
                                            {

                                                // The whole free quantity of the row is reserved, so
                                                // its num - tasknum drops to 0.
                                                OdcSource.commandText = "update wh_stock set tasknum=isnull(tasknum,0)+" + invMount + " where ID=" + stockID;
                                                OdcSource.ExecuteScalar();
                                                OdcSource.commandText = "insert into wh_task_movegoods(warehousecode,ownercode, taskdate,tasktime, yareacode, nareacode,invcode, ystoragecode, ypalletcode, nstoragecode, npalletcode, tasknum, realnum, billtype,status, producedate, expirydate, producenum,makercode,stockID,ytoolcode,ntoolcode,y_erp_corp,y_erp_warehouseid,n_erp_corp,n_erp_warehouseid,udockstatus,producenum_in,producenum_pro,producenum_supplier,bhtype) values('"
                                                    + SqlText(p_warehousecode) + "','" + SqlText(bownercode) + "',CONVERT(varchar(10),  getdate() , 120 ),convert(varchar(10),getdate(),8),'" + SqlText(areaCode) + "','" + SqlText(a_areacode) + "','"
                                                    + SqlText(invcode) + "','" + SqlText(stin_from_storageCode) + "','" + SqlText(palletCode) + "','" + SqlText(stin_to_storageCode) + "','',"
                                                    + invMount + ",0,1,'m','" + SqlText(produceDate) + "','" + SqlText(invalidDate) + "','" + SqlText(proNum) + "','"
                                                    + SqlText(userID) + "','" + SqlText(stockID) + "','" + SqlText(toolCode) + "','" + SqlText(toolcode_to) + "','" + SqlText(erp_corp_1) + "','" + SqlText(erp_warehouse_1)
                                                    + "','" + SqlText(erp_corp_2) + "','" + SqlText(erp_warehouse_2) + "','N','" + SqlText(producenum_in_i) + "','" + SqlText(producenum_Pro_i) + "','" + SqlText(producenum_supplier_i) + "','" + SqlText(bhtype) + "');";
                                               
                                                OdcSource.ExecuteScalar();
                                                // The remainder carries to the next stock row.
                                                // Example: 156 minus 100 leaves 56.
                                                inFromStorageQty = inFromStorageQty - invMount;
                                            }
                                        }
                                        // The demand is closed with status '1' and a new hztime
                                        // even when the source stock covered less than the
                                        // quantity, or when no row found a target location.
                                        OdcSource.commandText = "update wh_replenish_incode set status = '1',hztime = getdate() where ID=" + ID;
                                        // hztime is reset to the current time, and status '1'
                                        // keeps the demand out of today's status '0' query.
                                        OdcSource.ExecuteScalar();
                                        // The commit makes all of this item's reservations, tasks
                                        // and status changes permanent together.
                                        OdcSource.Commit();
                                       
                                    }
                                    #endregion
                                 
                                }
                            }//end foreach
                            #endregion
                        }//end try
                        catch (Exception er)
                        {
                            // Any exception rolls back the current item's transaction. Items
                            // committed before it stay.
                            OdcSource.Rollback();
                            // The catch unlocks and closes the connection itself before returning.
                            // The outer finally still disposes the connection.
                            SetLock(p_warehousecode, false, DBNo);
                            OcSourceConnection.Close();
                            bh[0] = "1";
                            bh[1] = "汇总失败";
                            // This log entry passes an empty string where the other logs pass
                            // userID.
                            InLog("汇总失败,抛出异常", getErrorRowNow( er.StackTrace, FileName) + "\r\n 错误信息:" + er.Message + "\r\nsql语句:" + strSql, "", DBNo);
                            return bh;                            
                        }
                        }
                    }
                }
                finally
                {
                    // Runs on every path, including the early returns that already closed the
                    // connection.
                    if (OcSourceConnection != null) OcSourceConnection.Dispose();
                 
                }
               
                #endregion

               // A failed unlock is returned in place of the per-item messages.
               string[] result_unlock_done = SetLock(p_warehousecode, false,DBNo);
                // This unlock also covers the path where OpenConnection returned null and no
                // demand was read.
                if (result_unlock_done[0] != "0")
                {
                    return result_unlock_done;
                }
            }
            catch (Exception ex)
            {
                // An exception outside the connection block returns a failure, and no rollback is
                // needed here.
                if (lockSet) SetLock(p_warehousecode, false, DBNo);
                // The per-item messages gathered so far are dropped, and only a failure is
                // returned.
                bh[0] = "1";
                bh[1] = "汇总失败";
                InLog("汇总失败,抛出异常", getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message + "\r\nsql语句:" + strSql, "", DBNo);
                return bh;            
            }
            // "X" marks a finished run whose per-item messages are serialized to JSON in bh[1].
            if (errW.Count == 0)
            {
                // An empty message list includes a run that started with demands and handled every
                // one of them.
                bh[0] = "0";
                bh[1] = "汇总成功";
            }
            else
            {
                bh[0] = "X";
                // ToJsonConvert serializes the gathered ErrorMessage list, so the caller reads
                // bh[1] as JSON whenever bh[0] is "X".
                bh[1] = ToJsonConvert(errW);
            }
            return bh;
        }

        /// <summary>
        /// SQL字符串值转义
        /// </summary>
        private static string SqlText(string value)
        {
            // Doubling single quotes keeps a value inside a T-SQL string literal. Example: a'b
            // becomes a''b. Null is passed through as null.
            return value == null ? value : value.Replace("'", "''");
        }
    }
}
