/*
 * Turns open outbound orders for one warehouse and owner into pick tasks, shortage rows and
 * replenishment requests. DoHZ loads strategy values into fields and checks master data for the
 * filtered orders. It then takes a global switch and a warehouse lock and copies the order lines
 * into SO_ORDER_PREPROCESS in a single transaction. After that it walks the pending preprocess
 * rows one by one. For each row, CreateTask allocates stock first in whole packages and then in
 * loose units, using expiry filters from CheckBillTypeCtrl and CheckOutDay and booked quantities
 * from GetSubscribeQty. All helpers return a two-element string array with a status code first and
 * a message or value second, and they read warehouse, owner and strategy fields that only DoHZ
 * sets, so DoHZ must run first on an instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;


/// <summary>
/// 出库任务汇总--按商品出库
/// </summary>
namespace WMSService.HZ.出库.任务汇总
{
    /// <summary>
    /// Keeps the state of one run in fields so the helpers below can read the current warehouse,
    /// owner and strategy values without extra parameters. An instance should therefore serve one
    /// DoHZ call at a time. It uses members of HzTemplet such as lockNum, SetLock, InLog,
    /// _WMSService, sm_StrategyInfo, inventoryInfo and inventoryProperty.
    /// </summary>
    public class create_picktask:HzTemplet
    {
        /// <summary>
        /// Passed to getErrorRowNow together with the stack trace whenever a failure is logged.
        /// </summary>
        private string FileName = "create_picktask.cs";
        private string _sqlConditon = string.Empty;
        /// <summary>
        /// Written unchanged into wh_pick.taskstatus for every task row that CreateTask inserts.
        /// </summary>
        private string taskstatus = "m";


        /// <summary>
        /// Filled by DoHZ from the strategy table. CreateTask reads s007 and s011 when ordering
        /// stock rows. s005 picks the task grouping, with 0 meaning one task source per order line
        /// and 1 meaning quantities summed per customer and item. s023 takes part in the
        /// replenishment test.
        /// </summary>
        private string s005 = string.Empty;
        private string s007 = string.Empty;
        private string s011 = string.Empty;
        private string s023 = string.Empty;
        private string s025 = string.Empty;

        /// <summary>
        /// Copies of the DoHZ arguments. CheckOutDay, GetSubscribeQty and CreateTask build their
        /// SQL from p_warehousecode and p_ownercode here, so these must be assigned before any of
        /// those methods is called.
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

        /// <summary>
        /// 出库任务汇总
        /// </summary>
        /// <param name="p_warehousecode">仓库编码</param>
        /// <param name="p_ownercode">货主编码</param>
        /// <param name="p_custcode">客户编码</param>
        /// <param name="p_groupcode">客户组编码</param>
        /// <param name="p_ordercode">订单编码</param>
        /// <param name="p_orderdate">订单日期</param>
        /// <param name="p_prearrivaldate">预计到货日期</param>
        /// <param name="p_billtype">出库类型</param>
        /// <param name="p_weekday">配送日</param>
        /// <param name="p_isurgent">加急标识</param>
        /// <param name="p_sqlwhere">客户端条件</param>
        /// <param name="p_strtype">条件类型 0：客户端条件 1：客户编码 2：订单编码 3：客户组 4：店内码</param>
        /// <param name="p_strinfo">条件值0：客户端条件 1：多个客户编码，例：1,2,3 2：订单编码 3：多个客户组，例：1,2,3 4：多个店内码，例：1,2,3</param>
        /// <param name="p_hztype">汇总方式 否：按订单生成任务；0：按客户生成任务，1：按仓库</param>
        /// <param name="p_rehztype">补货条件</param>

        public string[] DoHZ(string p_warehousecode, string p_ownercode, string p_custcode, string p_groupcode, string p_ordercode, string p_orderdate, string p_prearrivaldate, string p_billtype, string p_weekday,
            string p_isurgent, String p_sqlwhere, String p_strtype, String p_strinfo, String p_hztype, String p_rehztype,
            string DBNo, String Language)
        {
            // Return convention: res[0] is "0" for success, "1" or "-1" for failure and "2" when
            // another summarizing run is active; res[1] holds the message.
            string[] res = new string[2];
            // Stored before anything else runs so that helper methods called later in this run see
            // the current warehouse and owner.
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

            //出库任务汇总控制状态
            lockNum = "01";

            //查询系统策略
            string[] sm = GetSm_StrategyInfo(p_warehousecode, "", DBNo, Language);
            // A failed strategy lookup is passed back unchanged. The s005–s025 values below are
            // read from sm_StrategyInfo only after this call has succeeded.
            if (sm[0] != "0")
            {
                return sm;
            }

            // Used by every OpenConnection call below, so it has to be set before the first
            // transaction.
            _DBNo = DBNo;

            string strSql = string.Empty;
            // Set later from sm_hzlock; "Y" there means a run is already in progress.
            string isdoing = "N";

            try
            {

                // Only an exact empty string is rejected here. A value made of spaces passes and
                // simply matches no rows later.
                if (p_warehousecode == string.Empty)
                {
                    res[0] = "1";
                    res[1] = "仓库号不能为空";
                    return res;
                }

                if (p_ownercode == string.Empty)
                {
                    res[0] = "1";
                    res[1] = "货主号不能为空";
                    return res;
                }

                //出库任务汇总的策略005
                s005 = _pf.GetDictionaryValue(sm_StrategyInfo, "005");
                // Each required strategy value must be non-blank. A missing one stops the run
                // before any data is changed.
                if (s005.Trim().Length == 0)
                {
                    res[0] = "1";
                    res[1] = "系统策略005缺失，请检查";
                    return res;
                }
                //页面指定策略
                if ((p_hztype == string.Empty))
                {
                    // An empty choice only sets the local parameter to Q and keeps s005 from the
                    // strategy table. "0" or "1" overrides s005, and any other value also keeps
                    // the strategy value.
                    p_hztype = "Q";
                }
                else if (p_hztype == "0")
                {
                    s005 = "0";
                }
                else if (p_hztype == "1")
                {
                    s005 = "1";
                }

                //出库任务汇总的策略007
                s007 = _pf.GetDictionaryValue(sm_StrategyInfo, "007");
                if (s007.Trim().Length == 0)
                {
                    res[0] = "1";
                    res[1] = "系统策略007缺失，请检查";
                    return res;
                }

                //出库任务汇总的策略011
                s011 = _pf.GetDictionaryValue(sm_StrategyInfo, "011");
                if (s011.Trim().Length == 0)
                {
                    res[0] = "1";
                    res[1] = "系统策略011缺失，请检查";
                    return res;
                }

                //出库任务汇总的策略023
                s023 = _pf.GetDictionaryValue(sm_StrategyInfo, "023");
                if (s023.Trim().Length == 0)
                {
                    res[0] = "1";
                    res[1] = "系统策略023缺失，请检查";
                    return res;
                }

                //出库任务汇总的策略025
                s025 = _pf.GetDictionaryValue(sm_StrategyInfo, "025");
                if (s025.Trim().Length == 0)
                {
                    res[0] = "1";
                    res[1] = "系统策略025缺失，请检查";
                    return res;
                }


                //对本次操作的条件进行预处理
                string strWhere = " and a.warehouseCode ='" + SqlEscape(p_warehousecode) + "' and a.ownerCode ='" + SqlEscape(p_ownercode) + "' ";

                // strWhere always starts with the warehouse and owner, and each non-blank filter
                // adds one AND clause on alias a, so every query that embeds it must alias
                // SO_ORDER_H as a. For example, setting only p_custcode to C1 adds just "and
                // a.custCode = 'C1'".
                if (p_custcode.Trim().Length > 0)
                {
                    strWhere = strWhere + " and a.custCode = '" + SqlEscape(p_custcode) + "' ";
                }
                if (p_groupcode.Trim().Length > 0)
                {
                    strWhere = strWhere + " and a.custCode in(select custCode from bd_grouptocust where groupcode ='" + SqlEscape(p_groupcode) + "') ";
                }
                if (p_ordercode.Trim().Length > 0)
                {
                    strWhere = strWhere + " and a.ordercode = '" + SqlEscape(p_ordercode) + "' ";
                }
                if (p_orderdate.Trim().Length > 0)
                {
                    strWhere = strWhere + " and a.orderdate = '" + SqlEscape(p_orderdate) + "' ";
                }
                if (p_weekday.Trim().Length > 0)
                {
                    // Limits orders to customers whose group has a bd_groupweek row with this
                    // daynum, that is, groups scheduled for that delivery day.
                    strWhere = strWhere + " and a.custCode in(select custCode from bd_grouptocust aa,bd_groupweek bb where aa.groupcode = bb.groupcode and  daynum ='" + SqlEscape(p_weekday) + "' )";
                }
                if (p_prearrivaldate.Trim().Length > 0)
                {
                    strWhere = strWhere + " and a.prearrivaldate = '" + SqlEscape(p_prearrivaldate) + "' ";
                }
                if (p_billtype.Trim().Length > 0)
                {
                    strWhere = strWhere + " and a.billtype = '" + SqlEscape(p_billtype) + "' ";
                }
                if (p_isurgent.Trim().Length > 0)
                {
                    strWhere = strWhere + " and a.isurgent = '" + SqlEscape(p_isurgent) + "' ";
                }

                // A blank type becomes 0, which adds no list filter. Types 1 to 4 wrap the SqlList
                // text of p_strinfo in an IN list on customer, order code, customer group (within
                // this warehouse) or shop id respectively.
                if (p_strtype.Trim().Length == 0)
                {
                    p_strtype = "0";
                }

                if (p_strtype.Trim() == "1")
                {
                    strWhere = strWhere + " and a.custCode in ('" + SqlList(p_strinfo) + "')";
                }

                if (p_strtype.Trim() == "2")
                {
                    strWhere = strWhere + " and a.ordercode in ('" + SqlList(p_strinfo) + "')";
                }

                if (p_strtype.Trim() == "3")
                {
                    strWhere = strWhere + " and a.custCode in ( select custCode from bd_grouptocust where warehouseCode = '" + SqlEscape(p_warehousecode) + "' and  groupcode in('" + SqlList(p_strinfo) + "'))";
                }
                if (p_strtype.Trim() == "4")
                {
                    strWhere = strWhere + " and a.shopid in ('" + SqlList(p_strinfo) + "')";
                }
                // The client condition is appended as raw text after the other clauses, so it has
                // to begin with its own connector such as "and".
                strWhere += p_sqlwhere.Trim();
                if (p_rehztype.Trim().Length == 0)
                {
                    p_rehztype = "N";
                }

                // With "1 = 2" every query that embeds strWhere matches nothing, so no new orders
                // enter preprocessing. Task generation still runs, because its query selects
                // pending preprocess rows by warehouse and owner only and does not use strWhere.
                if (p_rehztype == "Y")
                {
                    strWhere = strWhere + " and 1 = 2 ";
                }

                //校检客户是否绑定客户组
                string info = string.Empty;
                // _QueryData reports in [0,0]: "0" means rows were found (data starts at row 1),
                // "-1" means an error whose text is in [0,1]. In these checks, finding rows is the
                // failure case.
                strSql = "select distinct custCode from SO_ORDER_H a  where hstatus ='N' and ustatus = '1' " + strWhere + " and custCode not in(select custCode from bd_grouptocust where warehouseCode ='" + p_warehousecode + "')";
                string[,] iflive = _WMSService._QueryData(strSql, DBNo);

                if (iflive[0, 0] == "0")
                {
                    // Joins column 0 of the returned rows with commas to list the offending values
                    // in the message.
                    info = _pf.DyadicArrayToString(iflive, 0, ",");
                    res[0] = "1";
                    res[1] = "以下客户:" + info + "未绑定客户组/配送路线，请核实";
                    return res;
                }
                else if (iflive[0, 0] == "-1")
                {
                    res[0] = "1";
                    res[1] = "判断客户组绑定时出错,原因:" + iflive[0, 1];
                    return res;
                }

                //校检客户组是否设置排程
                strSql = "select distinct a.custCode from SO_ORDER_H a, BD_GROUPTOCUST b  where a.custCode = b.custCode and a.warehouseCode = b.warehouseCode and a.hstatus ='N' and ustatus = '1'  " + strWhere + " and groupcode not in(select groupcode from bd_groupweek where warehouseCode ='" + p_warehousecode + "')";
                // Finds customers whose group has no weekday schedule in bd_groupweek. This
                // schedule is needed later when a group is picked by its next delivery day.
                string[,] isset = _WMSService._QueryData(strSql, DBNo);

                if (isset[0, 0] == "0")
                {
                    info = _pf.DyadicArrayToString(isset, 0, ",");
                    res[0] = "1";
                    res[1] = "以下客户:" + info + "对应的客户组未设置出库日期，请核实";
                    return res;
                }
                else if (isset[0, 0] == "-1")
                {
                    res[0] = "1";
                    res[1] = "判断客户组出库日期时出错,原因:" + isset[0, 1];
                    return res;
                }



                //校检单品出库天数、出库比例的商品是否设置了物流属性
                strSql = "select distinct invCode from SO_ORDER_B where ordercode in(select ordercode from SO_ORDER_H a where hstatus ='N'  and ustatus = '1'  " + strWhere + " ) and invCode not in(select invCode from bd_inventory_property where warehouseCode ='" + p_warehousecode + "') ";
                // Lists items on lines of the filtered orders that have no bd_inventory_property
                // row for this warehouse. Later steps read package and quality-day values from
                // that property data.
                string[,] cprory = _WMSService._QueryData(strSql, DBNo);

                if (cprory[0, 0] == "0")
                {
                    info = _pf.DyadicArrayToString(cprory, 0, ",");
                    res[0] = "1";
                    res[1] = "以下商品:" + info + "未设置物流属性的商品，请核实";
                    return res;
                }
                else if (cprory[0, 0] == "-1")
                {
                    res[0] = "1";
                    res[1] = "判断商品物流属性时出错,原因:" + cprory[0, 1];
                    return res;
                }


                //校检erp库区是否对应区域
                strSql = "select distinct ordercode from SO_ORDER_B b left join BD_ERPSTORETOAREA c on isnull(b.erp_corp,'')=c.erp_corp and isnull(b.erp_warehouseid,'')=c.erp_warehouseid  and c.warehousecode= '" + p_warehousecode + "'  where b.ordercode in(select a.ordercode from SO_ORDER_H a where hstatus ='N'  and ustatus = '1'  and a.warehousecode ='" + p_warehousecode + "' " + strWhere + ")   and c.areacode is null";
                // A line's ERP company and ERP warehouse (a null counts as empty) must map to an
                // area in BD_ERPSTORETOAREA. Every order with at least one unmapped line is
                // reported, because CreateTask limits stock to those mapped areas.
                string[,] eprory = _WMSService._QueryData(strSql, DBNo);
                if (eprory[0, 0] == "0")
                {
                    info = _pf.DyadicArrayToString(eprory, 0, ",");
                    res[0] = "1";
                    res[1] = "以下订单:" + info + "未设置erp库区对应的区域，请核实";
                    return res;
                }
                else if (eprory[0, 0] == "-1")
                {
                    res[0] = "1";
                    res[1] = "判断erp库区对应时出错,原因:" + eprory[0, 1];
                    return res;
                }

                // Reads the global switch row 01. Here [0,0] "1" means no row exists, and the
                // status value sits at [1,0].
                strSql = "select status from sm_hzlock where lockcode ='" + lockNum + "'";
                string[,] hzlock = _WMSService._QueryData(strSql, DBNo);
                if (hzlock[0, 0] == "1")
                {
                    res[0] = "1";
                    res[1] = "缺少出库任务汇总的控制状态sm_hzlock--01,请检查";
                    return res;
                }
                else if (hzlock[0, 0] == "-1")
                {
                    res[0] = "1";
                    res[1] = "查询出库任务汇总的控制状态出错,原因:" + hzlock[0, 1];
                    return res;
                }
                isdoing = hzlock[1, 0];

                //调用后台汇总程序
                if (isdoing == "Y")
                {
                    // Status "2" lets the caller tell a busy system apart from a failure.
                    res[0] = "2";
                    res[1] = "后台正在汇总出库任务。。。。。。。。。";
                    return res;
                }

                //判断仓库是否正在汇总，且设置仓库级别的控制状态,出库任务汇总
                string[] lock_res = SetLock(p_warehousecode, true, DBNo);
                // Any non-"0" answer from SetLock is returned as it is. From this point, the
                // failure paths below release the warehouse lock with SetLock(..., false).
                if (lock_res[0] != "0")
                {
                    return lock_res;
                }


                //获取汇总记录
                using (OdbcConnection res_gather = _WMSService.OpenConnection(_DBNo))
                {
                    // If no connection is returned, this block is skipped and the run goes
                    // straight on to task generation.
                    if (res_gather != null)
                    {
                        res_gather.Open();

                        using (OdbcConnEx odbcConnEx_gather = new OdbcConnEx(res_gather))
                        {
                            try
                            {
                                // The three statements run in one transaction. Filtered orders go
                                // from N to P, every order at P has its lines copied into
                                // preprocessing with statuses N and realnum 0, and those orders
                                // then go from P to Y. The insert and the final update select by
                                // hstatus P alone, not by strWhere.
                                odbcConnEx_gather.BeginTraction();

                                //更新订单状态为处理中
                                odbcConnEx_gather.commandText = "update a set hstatus='P' from  SO_ORDER_H a where hstatus='N'  and ustatus = '1'  " + strWhere;

                                odbcConnEx_gather.ExecuteScalar();

                                odbcConnEx_gather.commandText = " insert into SO_ORDER_PREPROCESS(warehouseCode,ownerCode, ordercode, hzdate, hztime, prearrivaldate, custCode, invCode,  invname, unitcode, ordernum, realnum,  storagecode, producenum, billtype, hstatus, detailstatus,  outorderstatus, remark,orderbID,erp_corp,erp_warehouseid,isurgent,shopid,rprice,nmoney,erp_orderbID) select aa.warehouseCode,ownerCode,aa.ordercode,CONVERT(varchar(10),  getdate() , 120 ),CONVERT(varchar(10),  getdate() ,8 ),aa.prearrivaldate,aa.custCode,bb.invCode, bb.invname,bb.unitcode,bb.ordernum,0.00, bb.storagecode,bb.producenum,aa.billtype,'N','N', 'N',aa.remark,bb.ID,bb.erp_corp,bb.erp_warehouseid,isurgent,shopid,rprice,nmoney,erp_orderbID  from so_order_h aa,so_order_b bb where aa.ordercode=bb.ordercode  and aa.hstatus='P'  ";

                                odbcConnEx_gather.ExecuteScalar();

                                odbcConnEx_gather.commandText = " update SO_ORDER_H  set hstatus='Y' where hstatus='P' ";

                                odbcConnEx_gather.ExecuteScalar();

                                odbcConnEx_gather.Commit();

                                res[0] = "0";
                                res[1] = "汇总成功";

                                res_gather.Close();
                            }
                            catch (Exception ex1)
                            {
                                // The rollback leaves the orders at N, so a later run can pick
                                // them up again once the warehouse lock is released here.
                                odbcConnEx_gather.Rollback();
                                res[0] = "1";
                                res[1] = "汇总失败";
                                InLog("汇总失败", getErrorRowNow(ex1.StackTrace, FileName) + "\r\n 错误信息:" + ex1.Message, "", DBNo);

                                res_gather.Close();
                                SetLock(p_warehousecode, false, DBNo);
                                return res;
                            }
                        }
                    }
                }



                ////3、生成任务
                string gather_waveno = string.Empty;
                // A single wave number is taken per run and shared by every task and shortage row
                // it creates. An error result also releases the warehouse lock.
                string[] get_waveres = GetGather_Waveno(DBNo);
                if (get_waveres[0] != "0")
                {
                    SetLock(p_warehousecode, false, DBNo);
                    return get_waveres;
                }
                gather_waveno = get_waveres[1];

                // s005 "0" reads each pending preprocess line with its own ID, ordered by
                // custCode. s005 "1" sums ordernum per customer, item, batch, location, bill type,
                // arrival date, ERP keys, shop and urgency, sets ID to 0 and ordercode to empty,
                // and orders by the customer's level in bd_customer_property and then by custCode.
                if (s005 == "0")
                {
                    //按订单的时候 按订单号排序
                    strSql = " select  ID,ordercode,custCode, invCode, ordernum,  storagecode, producenum,billtype,remark,aa.prearrivaldate,aa.hzdate,erp_corp,erp_warehouseid,shopid,isnull(isurgent,'N')  from so_order_preprocess aa  where warehouseCode='" + p_warehousecode + "' and  ownerCode='" + p_ownercode + "' and aa.hstatus='N' order by custCode ";
                }
                if (s005 == "1")
                {
                    //按商品的时候 按客户属性表中级别及custCode排序
                    strSql = "select  0 ID , '' ordercode,custCode,invCode,sum(ordernum) ordernum,  storagecode,producenum,billtype, '' remark,aa.prearrivaldate,CONVERT(varchar(10),  getdate() , 120 ) hzdate,erp_corp,erp_warehouseid,shopid,isnull(isurgent,'N')  from so_order_preprocess aa   where warehouseCode='" + p_warehousecode + "' and  ownerCode='" + p_ownercode + "' and aa.hstatus='N'  group by custCode, invCode,storagecode, producenum, billtype,aa.prearrivaldate,erp_corp,erp_warehouseid,shopid,isurgent  order by (select level from  bd_customer_property where bd_customer_property.warehouseCode='" + p_warehousecode + "' and bd_customer_property.custCode=aa.custCode ) ,custCode ";
                }


                // Counts rows handled so far in this run; used to number pick codes when tasks are
                // grouped by item.
                int outpickcount = 0; //汇总出来的任务数目

                //获取符合任务条件的数据
                using (OdbcConnection res_task = _WMSService.OpenConnection(_DBNo))
                {
                    if (res_task != null)
                    {
                        res_task.Open();

                        using (OdbcConnEx odbcConnEx_task = new OdbcConnEx(res_task))
                        {
                            try
                            {
                                List<Hashtable> table = odbcConnEx_task.QueryData(strSql);

                                // A null result means the query itself failed, while an empty list
                                // means there is nothing to do.
                                if (table == null)
                                {
                                    SetLock(p_warehousecode, false, DBNo);
                                    res_task.Close();
                                    res[0] = "1";
                                    res[1] = "汇总出错,请查看日志文件";
                                    return res;
                                }



                                #region 根据汇总的计划进行任务生成
                                //根据所需的条件生成任务
                                int count = table.Count;
                                // No pending rows is treated as success after the warehouse lock
                                // has been released.
                                if (count == 0)
                                {
                                    SetLock(p_warehousecode, false, DBNo);
                                    res_task.Close();
                                    res[0] = "0";
                                    res[1] = "汇总成功";
                                    return res;
                                }

                                // Each row is handled in its own transaction, opened further down,
                                // so rows committed before a failure stay committed.
                                foreach (Hashtable hash in table)
                                {
                                    //需要根汇总的维度
                                    string ID = _pf.IfNull(hash["ID"]);  //预处理数据表ID
                                    string ordercode = _pf.IfNull(hash["ordercode"]);
                                    string custCode = _pf.IfNull(hash["custCode"]);
                                    string invCode = _pf.IfNull(hash["invCode"]);
                                    string ordernum = _pf.IfNull(hash["ordernum"]);
                                    string storagecode = _pf.IfNull(hash["storagecode"]);
                                    string producenum = _pf.IfNull(hash["producenum"]);
                                    string billtype = _pf.IfNull(hash["billtype"]);
                                    string remark = _pf.IfNull(hash["remark"]);
                                    string prearrivaldate = _pf.IfNull(hash["prearrivaldate"]);
                                    string hzdate = _pf.IfNull(hash["hzdate"]);
                                    string erp_corp = _pf.IfNull(hash["erp_corp"]);
                                    string erp_warehouseid = _pf.IfNull(hash["erp_warehouseid"]);
                                    string shopid = _pf.IfNull(hash["shopid"]);
                                    string isurgent = _pf.IfNull(hash["isurgent"]);
                                    string groupcode = string.Empty;

                                    //商品
                                    string[] invinfo_res = GetInventoryInfo(p_warehousecode, invCode, DBNo,Language);
                                    // These early returns come before this row's BeginTraction, so
                                    // nothing for this row has been written yet. The using blocks
                                    // close the connection.
                                    if (invinfo_res[0] != "0")
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        return invinfo_res;
                                    }
                                    //商品的物流属性
                                    string[] inv_property_res = GetInventoryProperty(p_warehousecode, invCode, DBNo,Language);
                                    if (inv_property_res[0] != "0")
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        return inv_property_res;
                                    }

                                    //获取客户组
                                    strSql = "select top 1 a.groupcode from BD_GROUP a , BD_GROUPTOCUST b  where a.groupcode = b.groupcode  and a.warehouseCode='" + p_warehousecode + "'  and  custCode='" + custCode + "' order by case when ((select top 1 daynum from BD_GROUPWEEK where groupcode = a.groupcode and warehouseCode = '" + p_warehousecode + "' and b.custCode = '" + custCode + "') - (DATEPART(WEEKDAY,getdate())-1))<1  then ((select top 1 daynum from BD_GROUPWEEK where groupcode = a.groupcode and warehouseCode = '" + p_warehousecode + "' and b.custCode ='" + custCode + "')- (DATEPART(WEEKDAY,getdate())-1))+7 else ((select top 1 daynum from BD_GROUPWEEK where groupcode = a.groupcode and warehouseCode = '" + p_warehousecode + "' and b.custCode = '" + custCode + "')- (DATEPART(WEEKDAY,getdate())-1)) end ";
                                    // Picks the customer's group whose next delivery weekday comes
                                    // soonest. The gap is daynum minus (DATEPART(WEEKDAY) − 1),
                                    // plus 7 when it is below 1. Example: with a weekday value of
                                    // 3 (offset 2), daynum 1 gives −1 + 7 = 6 and daynum 4 gives
                                    // 2, so the group with daynum 4 is chosen.
                                    string[,] group_res = _WMSService._QueryData(strSql, DBNo);
                                    if (group_res[0, 0] == "0")
                                    {
                                        groupcode = group_res[1, 0];
                                    }
                                    else if (group_res[0, 0] == "1")
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        res_task.Close();
                                        res[0] = "1";
                                        res[1] = "查询客户" + custCode + "对应的客户组无结果";
                                        return res;
                                    }
                                    else
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        res_task.Close();
                                        res[0] = "1";
                                        res[1] = "查询客户" + custCode + "对应的客户组失败" + group_res[1, 0];
                                        return res;
                                    }

                                    // Incremented only after a group was found, so pick codes are
                                    // numbered 1, 2, 3 in the order rows are processed.
                                    outpickcount = outpickcount + 1;

                                    //拣选任务单号
                                    string pickcode = ordercode;

                                    //按商品出库的任务单号需要重新拼
                                    if (s005 == "1")
                                    {
                                        // Item-grouped tasks get the wave number plus a five-digit
                                        // counter. Example: for count 3, 100003 becomes the text
                                        // "100003", and Substring(1, 5) gives "00003", which is
                                        // appended to the wave number. In order mode the pick code
                                        // is the order code.
                                        pickcode = gather_waveno + System.Convert.ToString(outpickcount + 100000).Substring(1, 5);
                                    }

                                    // Builds the extra stock filter for this row. A batch or
                                    // location on the line restricts stock to that batch or
                                    // location, and stock is always limited to the areas mapped
                                    // from the line's ERP company and ERP warehouse.
                                    string sqlwhere_stock = string.Empty;

                                    //批次                    
                                    if (producenum.Trim().Length > 0)
                                    {
                                        sqlwhere_stock = sqlwhere_stock + " and WH_STOCK.producenum ='" + producenum + "' ";
                                    }

                                    //货位
                                    if (storagecode.Trim().Length > 0)
                                    {
                                        sqlwhere_stock = sqlwhere_stock + " and WH_STOCK.storagecode ='" + storagecode + "' ";
                                    }


                                    //区域
                                    sqlwhere_stock = sqlwhere_stock + " and BD_STORAGEINFO.areacode in(select areacode from BD_ERPSTORETOAREA where warehouseCode = '" + p_warehousecode + "' and erp_corp = '" + erp_corp + "' and erp_warehouseid = '" + erp_warehouseid + "')";

                                    //取商品包装
                                    decimal package = decimal.Parse(_pf.GetDictionaryValue(this.inventoryInfo, "package"));
                                    //所需拣选数量
                                    decimal needpack = decimal.Parse(ordernum);

                                    //超出可用库存的订购数量
                                    decimal exceed_num = decimal.Parse("0");

                                    // package, read above from inventoryInfo for this item, is
                                    // used as a divisor below. A zero package makes the decimal
                                    // division throw, which lands in this row's catch.
                                    decimal freezenum = decimal.Parse("0");

                                    //校检单据出库控制
                                    string[] billtype_res = CheckBillTypeCtrl(custCode, invCode, billtype, DBNo);
                                    // res[1] holds extra SQL, such as expiry conditions, or is
                                    // empty. It is appended to the stock filter used by CreateTask
                                    // and by the replenishment check.
                                    if (billtype_res[0] != "0")
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        return billtype_res;
                                    }
                                    sqlwhere_stock = sqlwhere_stock + billtype_res[1];

                                    //校检预约库存占用库存数
                                    string[] subscribeqty_res = GetSubscribeQty(custCode, invCode, DBNo);
                                    if (subscribeqty_res[0] != "0")
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        return subscribeqty_res;
                                    }
                                    // Quantity booked by other customers that is still valid. Only
                                    // when it is positive is the order capped by available stock.
                                    freezenum = decimal.Parse(subscribeqty_res[1]);
                                    if (freezenum > decimal.Parse("0"))
                                    {
                                        // Available stock is num minus tasknum, counted only at
                                        // unfrozen locations with picktype 0 in areas whose
                                        // areatypecode is 0. A null sum counts as 0.
                                        strSql = "select sum(num-tasknum) from wh_stock ,bd_storageinfo  where wh_stock.storagecode=bd_storageinfo.storagecode and  wh_stock.warehouseCode='" + p_warehousecode + "'  and wh_stock.ownerCode='" + p_ownercode + "' and invCode='" + invCode + "' and isnull(wh_stock.freezestatus,'0')='0' and  isnull(bd_storageinfo.picktype,'0')='0' and isnull(bd_storageinfo.freezestatus,'0')='0'  and num-tasknum>0   and    bd_storageinfo.areacode   in (select areacode  from bd_areainfo where warehouseCode='" + p_warehousecode + "' and  areatypecode='0' )   ";
                                        string[,] freezenum_res = _WMSService._QueryData(strSql, DBNo);
                                        if (freezenum_res[0, 0] == "0")
                                        {
                                            string freezenum_str = freezenum_res[1, 0];
                                            decimal freezenum_tem = _pf.IsNumber(freezenum_str) ? decimal.Parse(freezenum_str) : 0;
                                            // Caps the order at free stock after bookings.
                                            // Example: ordernum 50, available 40 and booked 15
                                            // give needpack 25 and exceed_num 25, and the 25 later
                                            // feeds into the shortage.
                                            if (needpack > freezenum_tem - freezenum)
                                            {
                                                needpack = freezenum_tem - freezenum;
                                            }
                                            exceed_num = decimal.Parse(ordernum) - needpack;
                                        }
                                    }

                                    //提前处理整托任务
                                    decimal trem = System.Math.Floor(needpack / package);
                                    // Splits the need into whole packages and a remainder.
                                    // Example: needpack 23 with package 10 gives trem 2,
                                    // needpack_trem 20 and lastnumber 3.
                                    decimal needpack_trem = trem * package;

                                    //剩余数目
                                    decimal lastnumber = needpack - needpack_trem;

                                    #region 整托任务的生成

                                    // Holds the quantity still unallocated as it passes from the
                                    // whole-package pass to the loose pass and then to the
                                    // shortage step.
                                    decimal needpack_trem_left = needpack_trem;
                                    // This row's writes (stock reservations, tasks, shortage row,
                                    // preprocess status) become one unit that is committed at the
                                    // end of the loop body.
                                    odbcConnEx_task.BeginTraction();

                                    if (needpack_trem_left > decimal.Parse("0"))
                                    {
                                        // Allocates from whole-package locations and returns what
                                        // it could not cover. Example: of 20 needed, 15 found in
                                        // whole packages leaves 5.
                                        string[] left_pack = CreateTask(true, odbcConnEx_task, res_task, needpack_trem_left, sqlwhere_stock, invCode, package, gather_waveno, pickcode, custCode, billtype, groupcode, shopid, isurgent, DBNo);

                                        if (left_pack[0] != "0")
                                        {
                                            SetLock(p_warehousecode, false, DBNo);
                                            odbcConnEx_task.Rollback();
                                            res_task.Close();
                                            return left_pack;
                                        }
                                        // Holds what the whole-package pass could not cover; it is
                                        // added to the remainder for the loose pass.
                                        needpack_trem_left = decimal.Parse(left_pack[1]);
                                    }

                                    #endregion

                                    //剩余数量任务的生成

                                    needpack_trem_left = needpack_trem_left + lastnumber;

                                    #region 零货任务的生成

                                    // The loose pass takes whatever the whole-package pass left
                                    // plus the remainder. Example: 5 left over and 3 remaining
                                    // gives 8 to pick from loose locations.
                                    if (needpack_trem_left > decimal.Parse("0"))
                                    {
                                        string[] left_pack = CreateTask(false, odbcConnEx_task, res_task, needpack_trem_left, sqlwhere_stock, invCode, package, gather_waveno, pickcode, custCode, billtype, groupcode, shopid, isurgent, DBNo);

                                        if (left_pack[0] != "0")
                                        {
                                            SetLock(p_warehousecode, false, DBNo);
                                            odbcConnEx_task.Rollback();
                                            res_task.Close();
                                            return left_pack;
                                        }
                                        needpack_trem_left = decimal.Parse(left_pack[1]);
                                    }

                                    #endregion



                                    //补货
                                    int isreplenish = 0;
                                    string ispiece = string.Empty;
                                    // Anything still uncovered after both passes may trigger a
                                    // replenishment request instead of, or as well as, a shortage
                                    // row.
                                    if (needpack_trem_left > decimal.Parse("0"))
                                    {
                                        strSql = "select top 1 ispiece from bd_inventory_property  where  warehouseCode='" + p_warehousecode + "'  and  invCode='" + invCode + "'";
                                        string[,] inpiece = _WMSService._QueryData(strSql, DBNo);
                                        if (inpiece[0, 0] == "0")
                                        {
                                            ispiece = inpiece[1, 0];

                                        }

                                        // The temporary table is refilled only when the shortfall
                                        // is less than one package, s023 is "0" and the item's
                                        // ispiece is "1". It receives the item if a location with
                                        // ispiece 0, replenishstatus 1 and the same stock filter
                                        // holds at least one full package.
                                        if (needpack_trem_left < package
                                            && s023 == "0"
                                            && ispiece == "1")
                                        {
                                            odbcConnEx_task.commandText = "delete from   wh_replenish_incodetmp";
                                            odbcConnEx_task.ExecuteScalar();
                                            //分拣整件数导致的零剩余任务(需补货)

                                            odbcConnEx_task.commandText = " insert into wh_replenish_incodetmp(invCode)  select   top 1  wh_stock.invCode  from wh_stock  ,bd_storageinfo  where wh_stock.storagecode=bd_storageinfo.storagecode   and wh_stock.warehouseCode='" + p_warehousecode + "' and isnull(wh_stock.ownerCode,'') ='" + p_ownercode + "' and wh_stock.invCode='" + invCode + "' and  isnull(bd_storageinfo.picktype,'0')='0' and isnull(bd_storageinfo.freezestatus,'0')='0'  and isnull(wh_stock.freezestatus,'0')='0' and ( cast(isnull(wh_stock.num,0)-isnull(wh_stock.tasknum,0)  as int  )/" + package + ")>0" + sqlwhere_stock + " and bd_storageinfo.ispiece=0     and isnull(bd_storageinfo.replenishstatus,'0')='1' ";

                                            odbcConnEx_task.ExecuteScalar();
                                        }

                                        strSql = "select invCode from wh_replenish_incodetmp  where   invCode= '" + invCode + "' ";

                                        // Runs on the task connection so it sees rows inserted
                                        // inside the open transaction. When the condition above
                                        // was false, the table keeps whatever it already held.
                                        string[,] isexist = _WMSService._QueryData(strSql, odbcConnEx_task);

                                        if (isexist[0, 0] == "0")
                                        {
                                            isreplenish = 1;
                                        }
                                        else if (isexist[0, 0] == "-1")
                                        {
                                            SetLock(p_warehousecode, false, DBNo);
                                            odbcConnEx_task.Rollback();
                                            res_task.Close();
                                            res[0] = "-1";
                                            res[1] = isexist[0, 1];
                                            return res;
                                        }
                                    }


                                    #region 生成缺货信息

                                    // Shortage equals what both passes left plus the quantity held
                                    // back because of bookings. Example: 2 left and exceed_num 25
                                    // records 27 in WH_PICK_SHORT.
                                    needpack_trem_left = needpack_trem_left + exceed_num;

                                    if (needpack_trem_left > decimal.Parse("0"))
                                    {

                                        // The item's name and unit are taken from inventoryInfo as
                                        // it was loaded for this row's item.
                                        string productname = _pf.GetDictionaryValue(this.inventoryInfo, "invname"); ;
                                        string productunit = _pf.GetDictionaryValue(this.inventoryInfo, "unitcode"); ;

                                        //更新 WH_PICK_SHORT
                                        odbcConnEx_task.commandText = " insert into WH_PICK_SHORT(ownerCode, warehouseCode, pickcode, hzdate,hztime,custCode,  custgroupcode,invCode, invname, unitcode,shortnum, billtype,ordernum,producenum,shopid,gather_waveno) values('" + p_ownercode + "','" + p_warehousecode + "','" + pickcode + "',CONVERT(varchar(10),  getdate() , 120 ),CONVERT(varchar(10),  getdate() , 108 ),'" + custCode + "', '" + groupcode + "','" + invCode + "','" + productname + "','" + productunit + "'," + needpack_trem_left + ",'" + billtype + "'," + ordernum + ",'" + producenum + "','" + shopid + "','" + gather_waveno + "') ";

                                        odbcConnEx_task.ExecuteScalar();

                                    }

                                    #endregion

                                    #region 更新补货状态

                                    // In order mode only the one preprocess line, matched by ID,
                                    // order code and item, is marked done with this wave and pick
                                    // code.
                                    if (s005 == "0")
                                    {
                                        //按订单生成
                                        //按订单生成的时候只更新订单的状态确认那张订单是否生成任务了
                                        odbcConnEx_task.commandText = " update so_order_preprocess set hstatus='Y',gather_waveno='" + gather_waveno + "',pickcode = '" + pickcode + "' where id=" + ID + " and ordercode='" + ordercode + "' and invCode='" + invCode + "' and hstatus='N'";

                                        odbcConnEx_task.ExecuteScalar();
                                    }
                                    else if (s005 == "1")
                                    {
                                        //按商品生成

                                        odbcConnEx_task.commandText = " update so_order_preprocess set hstatus='Y',gather_waveno='" + gather_waveno + "',pickcode ='" + pickcode + "'"
                                        + "  where  warehouseCode='" + p_warehousecode + "' and isnull(shopid,'')=isnull('" + shopid + "','') and isnull(custcode,'')=isnull('" + custCode + "','') and isnull(invcode,'')=isnull('" + invCode + "','') and isnull(storagecode,'')=isnull('" + storagecode + "','') and isnull(producenum,'')=isnull('" + producenum + "','')  and isnull(billtype,'')=isnull('" + billtype + "','')  and isnull(ownercode,'')=isnull('" + p_ownercode + "','') and isnull((prearrivaldate),'')=isnull(('" + prearrivaldate + "'),'')   and ISNULL(erp_corp,'') = ISNULL('" + erp_corp + "','') and ISNULL(erp_warehouseid,'') = ISNULL('" + erp_warehouseid + "','') and hstatus='N'";

                                        // In item mode every pending preprocess row that shares
                                        // this group's keys is marked done. isnull on both sides
                                        // lets null and empty values match each other.
                                        odbcConnEx_task.ExecuteScalar();
                                        odbcConnEx_task.ExecuteScalar();
                                    }

                                    #endregion



                                    //实现补货

                                    if (isreplenish == 1)
                                    {
                                        // Rollback runs before the replenishment writes, so this
                                        // row's reservations, tasks, shortage row and status
                                        // change from this transaction are discarded and the
                                        // preprocess row stays at N.
                                        odbcConnEx_task.Rollback();
                                        // Removes any open request (status 0) made today for the
                                        // same item, batch and location, so each combination has
                                        // at most one open request per day.
                                        odbcConnEx_task.commandText = " delete from   wh_replenish_incode where warehouseCode='" + p_warehousecode + "'  and  ownerCode='" + p_ownercode + "'  and  CONVERT(varchar(10),  hztime , 120 )=CONVERT(varchar(10),  getdate() , 120)  and invCode= '" + invCode + "' and isnull(producenum,'')=isnull('" + producenum + "','') and isnull(storagecode,'')=isnull('" + storagecode + "','') and status='0'";

                                        odbcConnEx_task.ExecuteScalar();


                                        odbcConnEx_task.commandText = " insert into wh_replenish_incode(warehouseCode,ownerCode,invCode,producenum,storagecode,hztime,status) values ('" + p_warehousecode + "','" + p_ownercode + "','" + invCode + "','" + producenum + "','" + storagecode + "',getdate(),'0')";

                                        odbcConnEx_task.ExecuteScalar();
                                    }


                                    // Ends this row's unit of work before the next row begins its
                                    // own.
                                    odbcConnEx_task.Commit();

                                }
                                #endregion



                            }
                            catch (Exception Ex)
                            {
                                // On an unexpected error, the current row is rolled back. A
                                // separate connection then resets the global switch 01 to N, and
                                // after logging the warehouse lock is released.
                                odbcConnEx_task.Rollback();

                                using (OdbcConnection res_taskerr = _WMSService.OpenConnection(_DBNo))
                                {
                                    if (res_taskerr != null)
                                    {
                                        res_taskerr.Open();

                                        using (OdbcConnEx odbcConnEx_taskerr = new OdbcConnEx(res_taskerr))
                                        {
                                            try
                                            {
                                                odbcConnEx_taskerr.BeginTraction();
                                                // Runs in its own transaction on a fresh connection,
                                                // so the reset does not depend on the connection
                                                // that failed.
                                                odbcConnEx_taskerr.commandText = "update sm_hzlock set status ='N' where lockcode ='" + lockNum + "'";
                                                odbcConnEx_taskerr.ExecuteScalar();
                                                odbcConnEx_taskerr.Commit();
                                                res_taskerr.Close();
                                            }
                                            catch (Exception Exe)
                                            {
                                                odbcConnEx_taskerr.Rollback();
                                                res_taskerr.Close();
                                                res[0] = "1";
                                                res[1] = "汇总失败";
                                                InLog("汇总失败", getErrorRowNow(Ex.StackTrace, FileName) + "\r\n 错误信息:" + Exe.Message, "", DBNo);
                                            }
                                        }
                                    }
                                }

                                res[0] = "1";
                                res[1] = "汇总失败";
                                InLog("汇总失败", getErrorRowNow(Ex.StackTrace, FileName) + "\r\n 错误信息:" + Ex.Message, "", DBNo);
                                SetLock(p_warehousecode, false, DBNo);
                                return res;

                            }
                        }
                    }
                }


                //自动补货
                WMSService.HZ.订单补货.create_replenish_order order_replenish_order = new WMSService.HZ.订单补货.create_replenish_order();
                // The order replenishment run's result replaces res, so the caller receives that
                // run's status and message.
                res = order_replenish_order.DoHZ(p_warehousecode, "", "1", "", DBNo, Language);
                // The warehouse lock is released only after replenishment. A failed release takes
                // precedence over the result.
                string[] lock_res_end = SetLock(p_warehousecode, false, DBNo);
                if (lock_res_end[0] != "0")
                {
                    return lock_res_end;
                }

                
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-row handlers, including null arguments reaching
                // Trim, and reports them as a summarizing failure.
                res[0] = "1";
                res[1] = "汇总失败";
                InLog("汇总失败", getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, "", DBNo);
            }


            return res;
        }


        //拣选波波次号为波次号插入系统日期
        public string[] GetGather_Waveno(string DBNo)
        {
            // Builds the wave number as yyyyMMdd plus a four-digit daily counter, continuing after
            // the highest number already used today in WH_PICK or WH_PICK_SHORT.
            string[] res = new string[2];
            string gather_waveno = string.Empty;
            string date = string.Empty;
            string gather_waveno_num_pick = string.Empty;
            string gather_waveno_num_pshort = string.Empty;

            // Returns one row holding today's date in style 112 and the highest gather_waveno for
            // today from each table. SYSOBJECTS with top 1 only serves to produce that single row.
            string strSql = "select top 1 CONVERT(varchar(10),GETDATE(),112),(select top 1 gather_waveno from WH_PICK where hzdate = convert(varchar(10),getdate(),120) order by gather_waveno desc),(select top 1 gather_waveno from WH_PICK_SHORT where hzdate = convert(varchar(10),getdate(),120) order by gather_waveno desc) from SYSOBJECTS";

            string[,] gather_waveno_dar = _WMSService._QueryData(strSql, DBNo);
            if (gather_waveno_dar[0, 0] == "0")
            {
                date = gather_waveno_dar[1, 0];
                // An empty value means that table has no wave today; it becomes "0" so the
                // comparison below works.
                gather_waveno_num_pick = gather_waveno_dar[1, 1] != string.Empty ? gather_waveno_dar[1, 1] : "0";
                gather_waveno_num_pshort = gather_waveno_dar[1, 2] != string.Empty ? gather_waveno_dar[1, 2] : "0";
            }
            else if (gather_waveno_dar[0, 0] == "-1")
            {
                res[0] = "-1";
                res[1] = "校检拣选信息表汇总波次号出错:" + gather_waveno_dar[0, 1];
                return res;
            }

            // Both values share today's date prefix, so comparing them as strings picks the higher
            // counter.
            int comaptemp = gather_waveno_num_pshort.CompareTo(gather_waveno_num_pick);
            if (comaptemp > 0)
            {
                gather_waveno_num_pick = gather_waveno_num_pshort;
            }

            if (gather_waveno_num_pick == "0")
            {
                // The first wave of the day ends in 0001.
                gather_waveno = date + "0001";
            }
            else
            {

                // The counter sits at characters 8 to 11. Adding 10001 and dropping the leading 1
                // increments it while keeping its zeros. Example: 0007 gives 7 + 10001 = 10008,
                // and Substring(1, 4) gives 0008.
                int gwn = System.Convert.ToInt32(gather_waveno_num_pick.Substring(8, 4));
                gwn = gwn + 10001;
                gather_waveno_num_pick = System.Convert.ToString(gwn);

                gather_waveno = date + gather_waveno_num_pick.Substring(1, 4);
            }

            res[0] = "0";
            res[1] = gather_waveno;
            return res;
        }

        //商品停止出库的校检
        public string[] CheckBillTypeCtrl(String custCode, String invCode, String billtype, String DBNo)
        {
            // Defaults to success with an empty filter, which is what callers get when the bill
            // type has no control flag.
            string[] res = new string[2];
            res[0] = "0";
            res[1] = "";

            string str = string.Empty;
            // Expiry rules apply only when this outbound bill type has ctrflag Y with billtype S
            // in bd_billtype_b.
            string strSql = "select ctrflag from bd_billtype_b aa where aa.billid='" + billtype + "' and ctrflag ='Y' and billtype ='S' ";
            string[,] table = _WMSService._QueryData(strSql, DBNo);

            // The result of CheckOutDay, an error or the SQL conditions, becomes this method's
            // result.
            if (table[0, 0] == "0")
            {
                //校检出库天数
                res = CheckOutDay(custCode, invCode, billtype, DBNo);

            }
            else if (table[0, 0] == "-1")
            {
                res[0] = "1";
                res[1] = "汇总失败,校检单据批号效期策略失败:" + table[0, 1];
                return res;
            }

            return res;
        }

        //校检出库天数
        public string[] CheckOutDay(String custCode, String invCode, String billtype, String DBNo)
        {
            string[] res = new string[2];
            //商品出库天数

            //取策略
            string gdEXPIRYDATEdays = _pf.GetDictionaryValue(inventoryProperty, "qualitydaynum");

            string outdaynum_exoirydate = string.Empty;

            // A blank value counts as 0, which turns off all expiry conditions. A non-numeric
            // value throws in Convert.ToInt32.
            if (gdEXPIRYDATEdays == "")
            {
                gdEXPIRYDATEdays = "0";
            }


            if (System.Convert.ToInt32(gdEXPIRYDATEdays) > 0)
            {
                // Item rule by days: stock must expire after today plus daysnum. Example: daysnum
                // 30 keeps only stock expiring more than 30 days from now.
                string strSql = "select daysnum from BD_INVENTORYOUTDAY aa where aa.warehouseCode = '" + p_warehousecode + "' and invCode = '" + invCode + "' and  aa.typecode='" + billtype + "'";

                string[,] invdays_arr = _WMSService._QueryData(strSql, DBNo);

                if (invdays_arr[0, 0] == "0")
                {
                    string outdaynum_invcode = invdays_arr[1, 0];

                    outdaynum_exoirydate = outdaynum_exoirydate + " and (wh_stock.expirydate>CONVERT(varchar(10), DATEADD(day," + outdaynum_invcode + " ,GETDATE() ) , 120 ) )";
                }
                else if (invdays_arr[0, 0] == "-1")
                {
                    res[0] = "-1";
                    res[1] = "汇总失败,校检单品出库天数出错:" + invdays_arr[0, 1];
                    return res;
                }


                // Item rule by ratio: the days left until expiry must exceed qualitydaynum ×
                // daysrate / 100. Example: 365 and 50 require more than 182.5 days left.
                strSql = "select daysrate from BD_INVENTORYOUTDAY aa where aa.warehouseCode = '" + p_warehousecode + "' and invCode = '" + invCode + "' and  aa.typecode='" + billtype + "'";
                string[,] invrate_arr = _WMSService._QueryData(strSql, DBNo);
                if (invrate_arr[0, 0] == "0")
                {
                    string outdaynum_invrate = invrate_arr[1, 0];
                    //可出天数策略内的出库比例,校检出库天数
                    outdaynum_exoirydate = outdaynum_exoirydate + " and  (   datediff(day,CONVERT(varchar(10), GETDATE(), 120),wh_stock.expirydate)  > (" + gdEXPIRYDATEdays + " * " + outdaynum_invrate + "/100.00 ) )";
                }
                else if (invrate_arr[0, 0] == "-1")
                {
                    res[0] = "-1";
                    res[1] = "汇总失败,校检单品出库比例出错:" + invrate_arr[0, 1];
                    return res;
                }

                //客户出库策略
                strSql = "select daysnum from BD_CUSTOMEROUTDAY aa where aa.warehouseCode = '" + p_warehousecode + "' and custCode = '" + custCode + "'  and charindex(dbo.trim(categorycode),dbo.trim('" + invCode + "')) = 1 and ctrtype ='1'";
                string[,] invdays_customer = _WMSService._QueryData(strSql, DBNo);
                if (invdays_customer[0, 0] == "0")
                {
                    string outdaynum_invcode = invdays_customer[1, 0];

                    outdaynum_exoirydate = outdaynum_exoirydate + " and (wh_stock.expirydate>CONVERT(varchar(10), DATEADD(day," + outdaynum_invcode + " ,GETDATE() ) , 120 ))";
                }
                else if (invdays_customer[0, 0] == "-1")
                {
                    res[0] = "-1";
                    res[1] = "汇总失败,校检客户出库天数出错:" + invdays_customer[0, 1];
                    return res;
                }
                strSql = "select daysnum from BD_CUSTOMEROUTDAY aa where aa.warehouseCode = '" + p_warehousecode + "' and custCode = '" + custCode + "' and charindex(dbo.trim(categorycode),dbo.trim('" + invCode + "')) = 1 and ctrtype ='0'";
                string[,] invrate_customer = _WMSService._QueryData(strSql, DBNo);
                if (invrate_customer[0, 0] == "0")
                {
                    string outdaynum_invrate = invrate_customer[1, 0];
                    //可出天数策略内的出库比例,校检出库天数
                    outdaynum_exoirydate = outdaynum_exoirydate + " and  (   datediff(day,CONVERT(varchar(10), GETDATE(), 120),wh_stock.expirydate)  > (" + gdEXPIRYDATEdays + " * " + outdaynum_invrate + "/100.00 ) )";
                }
                else if (invrate_customer[0, 0] == "-1")
                {
                    res[0] = "-1";
                    res[1] = "汇总失败,校检客户出库比例出错:" + invrate_customer[0, 1];
                    return res;
                }
            }

            // All rules that were found are combined. An empty result means no expiry restriction.
            res[0] = "0";
            res[1] = outdaynum_exoirydate;
            return res;
        }

        //锁定商品-订约
        public string[] GetSubscribeQty(String custCode, String invCode, String DBNo)
        {
            //取相应商品已预约的数量
            string[] res = new string[2];
            decimal freezenum = decimal.Parse("0");
            // Sums bookings by other customers for this item, warehouse and owner where flag is Y
            // and the end date is today or later. The current customer's own bookings are excluded
            // so they remain available to it.
            string strSql = "select sum(num) from BD_BOOKSTOCK where warehouseCode = '" + p_warehousecode + "' and  ownerCode = '" + p_ownercode + "' and  invCode= '" + invCode + "' and flag='Y'  and custCode<>'" + custCode + "' and CONVERT(varchar(10),  enddate , 120) >= CONVERT(varchar(10),GETDATE(),120)";
            string[,] freezenum_bookstock = _WMSService._QueryData(strSql, DBNo);
            if (freezenum_bookstock[0, 0] == "0")
            {
                // A sum over no rows is null and is treated as 0.
                freezenum = _pf.IsNumber(freezenum_bookstock[1, 0]) ? decimal.Parse(freezenum_bookstock[1, 0]) : decimal.Parse("0");
            }
            else if (freezenum_bookstock[0, 0] == "-1")
            {
                res[0] = "-1";
                res[1] = "汇总失败,校检预约库存信息失败:" + freezenum_bookstock[0, 1];
                return res;
            }

            res[0] = "0";
            // The quantity is returned as text in res[1]; DoHZ parses it back to a decimal.
            res[1] = System.Convert.ToString(freezenum);
            return res;
        }


        /// <summary>
        /// 生成任务
        /// </summary>
        /// <param name="isWhole">是否整托</param>
        /// <param name="odbcConnEx">数据库连接</param>
        /// <param name="leftnum">待汇总的数量</param>
        public string[] CreateTask(bool isWhole, OdbcConnEx odbcConnEx, OdbcConnection connection, decimal leftnum, string sqlwhere_stock, string invCode, decimal package, string gather_waveno, string pickcode, string custCode, string billtype, string groupcode, string shopid, string isurgent, string DBNo)
        {

            // Walks matching stock rows in strategy order and reserves up to leftnum. It adds to
            // tasknum and writes one wh_pick row per stock row used, then returns the unallocated
            // rest in res[1].
            string[] res = new string[2];


            string strSql_case = string.Empty;

            if (isWhole)
            {
                // Whole mode uses only locations with ispiece 0 that hold at least one full
                // package. realnum is rounded down to whole packages: 37 free with package 10
                // offers 30.
                strSql_case = "select  wh_stock.id,wh_stock.storagecode,wh_stock.palletcode,wh_stock.producenum,cast((wh_stock.num-tasknum )/" + package + " as int )*" + package + " as realnum,wh_stock.producedate,wh_stock.expirydate,bd_storageinfo.areacode,wh_stock.inbatch,  wh_stock.custCode,bd_storageinfo.storagetype,bd_storageinfo.ispiece,BD_AREAINFO.downorder,BD_STORAGEINFO.toolcode  from WH_STOCK, BD_STORAGEINFO, BD_AREAINFO  where WH_STOCK.warehouseCode = BD_STORAGEINFO.warehouseCode and BD_STORAGEINFO.warehouseCode = BD_AREAINFO.warehouseCode  and WH_STOCK.storagecode = BD_STORAGEINFO.storagecode and BD_STORAGEINFO.areacode = BD_AREAINFO.areacode  and wh_stock.warehouseCode='" + p_warehousecode + "' and wh_stock.ownerCode = '" + p_ownercode + "'  and wh_stock.invCode='" + invCode + "' and isnull(bd_storageinfo.picktype,'0')='0'  and isnull(bd_storageinfo.freezestatus,'0')='0' and  isnull(wh_stock.freezestatus,'0')='0'   and ( cast((wh_stock.num-wh_stock.tasknum) as int   )/" + package + " )>0" + sqlwhere_stock + " and bd_storageinfo.ispiece ='0' order by wh_stock.warehouseCode ";
            }
            else
            {
                // Loose mode uses locations with ispiece 1 and offers all free stock (num minus
                // tasknum).
                strSql_case = "select  wh_stock.id,wh_stock.storagecode,wh_stock.palletcode,wh_stock.producenum,(wh_stock.num-tasknum )as realnum,wh_stock.producedate,wh_stock.expirydate,bd_storageinfo.areacode,wh_stock.inbatch,  wh_stock.custCode,bd_storageinfo.storagetype,bd_storageinfo.ispiece,BD_AREAINFO.downorder,BD_STORAGEINFO.toolcode  from WH_STOCK, BD_STORAGEINFO, BD_AREAINFO  where WH_STOCK.warehouseCode = BD_STORAGEINFO.warehouseCode and BD_STORAGEINFO.warehouseCode = BD_AREAINFO.warehouseCode  and WH_STOCK.storagecode = BD_STORAGEINFO.storagecode and BD_STORAGEINFO.areacode = BD_AREAINFO.areacode  and wh_stock.warehouseCode='" + p_warehousecode + "' and wh_stock.ownerCode = '" + p_ownercode + "'  and wh_stock.invCode='" + invCode + "' and isnull(bd_storageinfo.picktype,'0')='0'  and isnull(bd_storageinfo.freezestatus,'0')='0' and  isnull(wh_stock.freezestatus,'0')='0'   and (wh_stock.num-wh_stock.tasknum) >0" + sqlwhere_stock + " and bd_storageinfo.ispiece ='1' order by wh_stock.warehouseCode ";
            }
            //校检策略，按批次效期还是效期批次进行查询

            //生产批号升序规则
            if (s011 == "0")
            {
                // s011 "0" sorts by expiry date before inbound batch, "1" the other way round.
                // Both rank before the area's downorder and the location order. The leading
                // warehouseCode key is constant here, because the query filters on one warehouse.
                strSql_case += "  ,expirydate , inbatch ";
            }

            if (s011 == "1")
            {
                strSql_case += " , inbatch  ,expirydate ";
            }

            strSql_case += " ,downorder ";

            // s007 orders by slices of the storage code, at characters 5–7, 8–10 and 11, in the
            // sequence that its value selects.
            if (s007 == "0")
            {
                // 区	列	层
                strSql_case += ",substring(bd_storageinfo.storagecode,5,3),substring(bd_storageinfo.storagecode,8,3),substring(bd_storageinfo.storagecode,11,1) ";
            }
            if (s007 == "1")
            {
                // 区	层	列
                strSql_case += ",substring(bd_storageinfo.storagecode,5,3),substring(bd_storageinfo.storagecode,11,1),substring(bd_storageinfo.storagecode,8,3) ";
            }
            if (s007 == "2")
            {

                // 层	区	列
                strSql_case += ",substring(bd_storageinfo.storagecode,11,1),substring(bd_storageinfo.storagecode,5,3),substring(bd_storageinfo.storagecode,8,3) ";
            }

            // Runs on the caller's connection, so stock already reserved earlier in this row's
            // transaction is already counted in tasknum.
            List<Hashtable> st_table = odbcConnEx.QueryData(strSql_case);

            // On a failed query, this method rolls back and closes the caller's connection before
            // returning "1".
            if (st_table == null)
            {
                odbcConnEx.Rollback();
                connection.Close();

                res[0] = "1";
                res[1] = "汇总出错,请查看日志文件";
                return res;
            }


            //若不存在符合条件的商品数据，则将总数直接返回
            int st_temcont = st_table.Count;
            // With no usable stock the whole quantity comes back unchanged and goes to the next
            // pass or to the shortage.
            if (st_temcont == 0)
            {
                //把剩余数量返回,可供再判断一轮
                res[0] = "0";
                res[1] = System.Convert.ToString(leftnum);
                return res;
            }


            // Greedy fill in query order. Example: leftnum 25 against rows offering 10, 10 and 10
            // takes 10, 10 and 5 and returns 0.
            foreach (Hashtable hash in st_table)
            {
                string ID = _pf.IfNull(hash["id"]);  //库存表ID
                string storagecode = _pf.IfNull(hash["storagecode"]);
                string palletcode = _pf.IfNull(hash["palletcode"]);
                string producenum = _pf.IfNull(hash["producenum"]);
                string producedate = _pf.IfNull(hash["producedate"]);
                string expirydate = _pf.IfNull(hash["expirydate"]);
                string realnum = _pf.IfNull(hash["realnum"]);
                string areacode = _pf.IfNull(hash["areacode"]);
                string inbatch = _pf.IfNull(hash["inbatch"]);
                string toolcode = _pf.IfNull(hash["toolcode"]);

                //实际汇总的数量
                decimal tem_pack = decimal.Parse("0");

                if (leftnum > decimal.Parse(realnum))
                {
                    tem_pack = decimal.Parse(realnum);
                    leftnum = leftnum - tem_pack;
                }
                else
                {
                    tem_pack = leftnum;
                    leftnum = decimal.Parse("0");
                }

                // Reserves the quantity on the stock row, which lowers num minus tasknum for later
                // rows and later runs.
                odbcConnEx.commandText = "update wh_stock set wh_stock.tasknum=wh_stock.tasknum+" + tem_pack + " where wh_stock.id=" + ID;

                odbcConnEx.ExecuteScalar();


                string cktype = "1";

                // taskpack records the task in packages, for example 25 / 10 = 2.50. picknum
                // starts at 0, and stockID links the task to the stock row it reserved.
                odbcConnEx.commandText = "insert into wh_pick(gather_waveno, pickcode, hzdate,hztime,custCode, warehouseCode, toolcode,cktype, billtype, areacode, invCode, producenum, producedate, expirydate,  storagecode, palletcode, inbatch, tasknum, taskpack, picknum,taskstatus,  ownerCode,stockID,custgroupcode,shopid,isurgent) values('" + gather_waveno + "','" + pickcode + "',CONVERT(varchar(10),  getdate() , 120 ),CONVERT(varchar(10),  getdate() , 8 ),'" + custCode + "','" + p_warehousecode + "','" + toolcode + "','" + cktype + "', '" + billtype + "','" + areacode + "','" + invCode + "','" + producenum + "','" + producedate + "','" + expirydate + "', '" + storagecode + "','" + palletcode + "','" + inbatch + "'," + tem_pack + ",cast(" + tem_pack + "/" + package + " as decimal(15,2)),0.00, '" + taskstatus + "','" + p_ownercode + "'," + ID + ",'" + groupcode + "','" + shopid + "','" + isurgent + "')";

                odbcConnEx.ExecuteScalar();

                // Stops as soon as the need is covered, so later stock rows are left untouched.
                if (leftnum <= decimal.Parse("0"))
                {
                    break;
                }
            }

            //把剩余数量返回,可供再判断一轮

            res[0] = "0";
            // A value above 0 means stock ran out before the need was met.
            res[1] = System.Convert.ToString(leftnum);
            return res;
        }


    }
}
