/*

 订单模式下 生成出库任务

 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.Odbc;
using System.Windows.Forms;
using Newtonsoft.Json;
using WMSService.HZ.订单补货;
namespace WMSService.HZ.出库.任务汇总
{
    /// <summary>
    /// create_picktask 的摘要说明
    /// </summary>
    public class create_picktask_new : HzTemplet
    {
        /// <summary>
        /// Turns open order-pool orders of one warehouse into outbound pick tasks. DoHZ takes the
        /// warehouse's sm_hzlock row, marks the matching so_orderpool_h orders, and for every
        /// detail line works out the quantity it may ship and calls CreateTask, which reserves
        /// wh_stock rows and inserts wh_pick rows. Quantity left over becomes a shortage record, a
        /// replenishment request or a waiting flag, and the order then gets a final status. DoHZ
        /// stores its inputs and the per-line strategy codes in fields that CreateTask,
        /// CheckOutDay, GetSubscribeQty and GetSafetyQty read, so those helpers rely on DoHZ
        /// setting them first.
        /// </summary>
        string FileName = "create_picktask_new.cs";
        private string _sqlConditon = string.Empty;
        /// <summary>
        /// Written into the taskstatus column of every wh_pick row that CreateTask inserts, so each
        /// new pick task starts in this state.
        /// </summary>
        string taskstatus = "m";//任务状态
        string trace = string.Empty;

        string s001 = string.Empty;//启用出库短拣自动回接订单
        /// <summary>
        /// s002 and s005 are read once per run from the warehouse-level strategies 002 and 005. If
        /// either strategy is missing or cannot be read, the run stops before any order is touched.
        /// </summary>
        string s002 = string.Empty;//汇总数量0按预订发出

        string s005 = string.Empty;//控制出库订单汇总规则（品牌优先、品牌独立订单、客户独立订单、库区独立订单）

        /// <summary>
        /// s007, s011, s023, s025, s094 and s095 are refilled for every detail line from the
        /// strategy set of that line's owner, and a blank value becomes "0". CreateTask reads s007,
        /// s011, s094 and s095 to filter and sort stock, so these fields must be set for the
        /// current line before CreateTask is called for it.
        /// </summary>
        string s007 = string.Empty;//库位顺序（ 012）
        string s011 = string.Empty;//批号顺序（ 01
        string s023 = string.Empty;//0启用拆零
        string s025 = string.Empty;//自动启动补货任务
        string s094 = string.Empty;//0整零结合1优先整件发2优先拆零发
        string s095 = string.Empty;//码盘汇总启用策略

        /// <summary>
        /// Copies of the DoHZ arguments, kept in fields because helpers such as GetSubscribeQty,
        /// GetSafetyQty, CheckOutDay and CreateTask build their SQL from this.p_warehousecode
        /// instead of taking it as a parameter. Calling those helpers before DoHZ has set the field
        /// leaves the warehouse condition empty.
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
        private List<string> sqltxts = new List<string>();
        /// <summary>
        /// Runs one summary pass for a warehouse and returns two strings. [0] is "0" for success or
        /// nothing to do, "1" for a business stop with a readable message, "-1" for a logged
        /// failure with a generic text, or "A" with [1] holding the JSON list of per-order
        /// messages. When no message was collected, the result of the replenishment step is
        /// returned unchanged. IsForce "0" numbers each run's picks with a suffix, "1" refuses
        /// orders that allow differences, and "2" is the forced mode.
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
        string DBNo, string Language, string UserID, string IsForce)
        {


            string[] rtn = new string[2];
            // Collects messages for orders or lines that are skipped or left short without ending
            // the run. Order-level entries carry the order code in ErrType. The list is only sent
            // back if it is non-empty, as JSON with status "A".
            List<ErrorMessage> rtnList = new List<ErrorMessage>();
            ErrorMessage rtnMsg = null;

            // The escaped warehouse code is also copied into the field, so SQL built from either
            // copy uses the escaped text. The other inputs are stored raw and are escaped only
            // when they are added to the header filter below.
            p_warehousecode = SqlValue(p_warehousecode);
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
            string gather_waveno = string.Empty;

            long aa = GetRandom();
            string lockitem = aa.ToString();
            // Set to the same code "01" that the sm_hzlock query below filters on.
            this.lockNum = "01";//任务汇总标记
            // fzbhstatus and isWaitStock are reset for every detail line. ishasTask, isZFHZ and
            // isnoReceive are reset per order and accumulate over all of its lines; their final
            // combination chooses how the order's status is written after the line loop.
            int fzbhstatus = 0;//缺货是否生成补货任务的标记,1标识需生成补货任务,0标识不需要
            int isWaitStock = 0;//待上架商品是否存在,1标识存在
            int ishasTask = 0;//是否已经通过该方法生成过任务,1标识已有任务生成
            int isZFHZ = 0;//是否差分部分扣减出库
            int isnoReceive = 0;//不满足扣减条件
            _DBNo = DBNo;

            string sql = string.Empty;


            string lockStatus = "N";


            string[,] result;
            try
            {
                #region 检查汇总锁定状态
                // Reads this warehouse's summary lock row. A "1" status, which the code treats as
                // having no lock row, is reported as a warning without taking the lock. "-1" is
                // logged as a failure. A stored status of "Y" means another run holds the lock, so
                // this call stops.
                sql = "select status from sm_hzlock where lockcode ='01' and warehousecode ='" + p_warehousecode + "' ";
                result = _WMSService._QueryData(sql, DBNo);
                if (result[0, 0] == "1")
                {
                    rtn[0] = "1";
                    rtn[1] = GetPointInfo("Sys_ZGRWHZ_NoLock", Language, DBNo);
                    return rtn;
                }
                if (result[0, 0] == "-1")
                {
                    rtn[0] = "-1";
                    rtn[1] = "汇总失败";
                    InLog("汇总失败", GetButtonName(IsForce) + "查询出库任务汇总的汇总控制状态出错,原因:" + result[0, 1] + "\r\nsql语句:" + sql, UserID, DBNo);
                    return rtn;
                }
                lockStatus = result[1, 0];
                if (lockStatus == "Y")
                {
                    rtn[0] = "-1";
                    rtn[1] = GetPointInfo("Sys_IsRunning", Language, DBNo);
                    return rtn;
                }

                // Takes the lock before any data changes. The exits below release it with
                // SetLock(..., false, ...) before returning; a new exit that skips this leaves the
                // lock set for the next run.
                string[] lockResult = SetLock(p_warehousecode, true, DBNo);
                if (lockResult[0] != "0")
                {
                    rtn[0] = "-1";
                    rtn[1] = GetPointInfo("Sys_IsRunning", Language, DBNo);
                    InLog("汇总失败", GetButtonName(IsForce) + "锁定订单汇总状态失败,原因:" + lockResult[1], UserID, DBNo);
                    return rtn;
                }

                // This check runs after the lock has been taken, so it must release the lock
                // itself before returning.
                if (p_warehousecode == string.Empty)
                {
                    SetLock(p_warehousecode, false, DBNo);
                    rtn[0] = "1";
                    rtn[1] = GetPointInfo("Public_WarehouseCodeNotEmpty", Language, DBNo);
                    return rtn;
                }
                #endregion

                #region 查策略002
                // GetSm_StrategyInfoNew_Only returns "0" with the value in [1], "1" when the
                // strategy is not configured and "-1" on a read error. Both failure kinds release
                // the lock. The first is logged; the second becomes a warning naming the strategy
                // code.
                string[] getSM_StrategyInfo002 = GetSm_StrategyInfoNew_Only(p_warehousecode, "002", DBNo, Language);
                if (getSM_StrategyInfo002[0] == "-1")
                {
                    SetLock(p_warehousecode, false, DBNo);
                    rtn[0] = "-1";
                    rtn[1] = "汇总失败";
                    InLog("汇总失败", GetButtonName(IsForce) + "获取策略002失败,原因:" + getSM_StrategyInfo002[1], UserID, DBNo);
                    return rtn;
                }
                if (getSM_StrategyInfo002[0] == "1")
                {
                    SetLock(p_warehousecode, false, DBNo);
                    rtn[0] = "1";
                    rtn[1] = string.Format(GetPointInfo("Public_clNotFound", Language, DBNo), "002");
                    return rtn;
                }
                s002 = getSM_StrategyInfo002[1];

                #endregion



                #region 查策略005
                string[] getSM_StrategyInfo005 = GetSm_StrategyInfoNew_Only(p_warehousecode, "005", DBNo, Language);
                if (getSM_StrategyInfo005[0] == "-1")
                {
                    SetLock(p_warehousecode, false, DBNo);
                    rtn[0] = "-1";
                    rtn[1] = ReturnErr_Once("汇总失败", "汇总失败");
                    InLog("汇总失败", GetButtonName(IsForce) + "获取策略005失败,原因:" + getSM_StrategyInfo005[1], UserID, DBNo);
                    return rtn;
                }
                if (getSM_StrategyInfo005[0] == "1")
                {
                    SetLock(p_warehousecode, false, DBNo);
                    rtn[0] = "1";
                    rtn[1] = string.Format(GetPointInfo("Public_clNotFound", Language, DBNo), "005");
                    return rtn;
                }
                s005 = getSM_StrategyInfo005[1];
                #endregion

                // Builds the order filter as a chain of " and ..." conditions, so it can follow
                // "where 1=1" or another condition. Each optional input adds a condition only when
                // it is non-blank, and single values pass through SqlValue. Example: warehouse W1
                // and customer C1 give " and so_orderpool_h.warehouseCode ='W1'  and
                // so_orderpool_h.custCode = 'C1' ".
                string p_sqlwhere_header = " and so_orderpool_h.warehouseCode ='" + p_warehousecode + "' ";


                if (p_ownercode.Trim().Length > 0)
                {
                    // An owner is matched through the detail table, so an order qualifies when at
                    // least one of its lines has that erp_corp.
                    p_sqlwhere_header = p_sqlwhere_header + " and exists (select ob.hdcode from so_orderpool_b ob where ob.hdcode = so_orderpool_h.hdcode and ob.erp_corp ='" + SqlValue(p_ownercode) + "') ";
                }
                #region 组合where条件
                if (p_custcode.Trim().Length > 0)
                {
                    p_sqlwhere_header = p_sqlwhere_header + " and so_orderpool_h.custCode = '" + SqlValue(p_custcode) + "' ";
                }
                if (p_groupcode.Trim().Length > 0)
                {
                    p_sqlwhere_header = p_sqlwhere_header + " and so_orderpool_h.custCode in(select custCode from bd_grouptocust where groupcode ='" + SqlValue(p_groupcode) + "') ";
                }
                if (p_ordercode.Trim().Length > 0)
                {

                    p_sqlwhere_header = p_sqlwhere_header + " and so_orderpool_h.hdcode = '" + SqlValue(p_ordercode) + "' ";
                }
                if (p_orderdate.Trim().Length > 0)
                {
                    p_sqlwhere_header = p_sqlwhere_header + " and so_orderpool_h.cdate = '" + SqlValue(p_orderdate) + "' ";
                }
                if (p_weekday.Trim().Length > 0)
                {
                    p_sqlwhere_header = p_sqlwhere_header + " and so_orderpool_h.custCode in(select custCode from bd_grouptocust aa,bd_groupweek bb where aa.groupcode = bb.groupcode and  daynum ='" + SqlValue(p_weekday) + "' )";
                }

                if (p_billtype.Trim().Length > 0)
                {
                    p_sqlwhere_header = p_sqlwhere_header + " and so_orderpool_h.billtype = '" + SqlValue(p_billtype) + "' ";
                }

                // An empty selection type becomes "0". That value matches none of the branches
                // below, so it adds no list filter. Type "2" is also skipped when p_strinfo is
                // empty, while types "1", "3" and "4" add their IN list even for an empty
                // p_strinfo.
                if (p_strtype.Trim().Length == 0)
                {
                    p_strtype = "0";
                }

                if (p_strtype.Trim() == "1")
                {
                    p_sqlwhere_header = p_sqlwhere_header + " and so_orderpool_h.custCode in ('" + SqlList(p_strinfo) + "')";
                }
                if (p_strtype.Trim() == "2" && p_strinfo != string.Empty)
                {
                    p_sqlwhere_header = p_sqlwhere_header + " and so_orderpool_h.hdcode in ('" + SqlList(p_strinfo) + "')";
                }
                if (p_strtype.Trim() == "3")
                {
                    p_sqlwhere_header = p_sqlwhere_header + " and so_orderpool_h.custCode in ( select custCode from bd_grouptocust where warehouseCode = '" + p_warehousecode + "' and  groupcode in('" + SqlList(p_strinfo) + "'))";
                }

                if (p_strtype.Trim() == "4")
                {
                    p_sqlwhere_header = p_sqlwhere_header + " and so_orderpool_h.shopid in ('" + SqlList(p_strinfo) + "')";
                }
                // The caller's extra condition is appended with its outer spaces trimmed and no
                // separator. It therefore has to start with its own "and" to join the generated
                // text.
                p_sqlwhere_header += p_sqlwhere.Trim();
                #endregion


                #region 参数设置区域
                if (p_rehztype.Trim().Length == 0)
                {
                    p_rehztype = "N";//是否自动回接订单
                }
                #endregion




                #region//删除已经废弃的订单
                // Stops the whole run if any order in scope has an unflagged cancellation request
                // in impl_so_order_cancle. The request is matched through so_order_h, whose hdcode
                // must be one of the filtered pool orders. The user gets the list of affected
                // order codes and a status of "1".
                sql = "select id,ordercode ,erp_corp from impl_so_order_cancle where isnull(flag,'N') ='N' and exists(select  ordercode from so_order_h where impl_so_order_cancle.ordercode=ordercode and  hdcode in(select hdcode from so_orderpool_h where 1=1  " + p_sqlwhere_header + "))";
                result = _WMSService._QueryData(sql, DBNo);
                if (result[0, 0] == "0")//如果存在已经废弃的订单
                {
                    SetLock(p_warehousecode, false, DBNo);
                    rtn[0] = "1";
                    string outtxt = string.Empty;

                    // Row 0 of a _QueryData result carries the status, so data rows start at index
                    // 1. Column 1 holds the ordercode that is listed for the user.
                    for (int i = 1; i < result.GetLongLength(0); i++)
                    {

                        outtxt = outtxt + result[i, 1] + "\r\n";

                    }
                    rtn[1] = "下列订单已申请废弃\r\n" + outtxt + "，请将该组任务还原后重新进行订单分析";
                    return rtn;
                }
                if (result[0, 0] == "-1")
                {
                    SetLock(p_warehousecode, false, DBNo);
                    rtn[0] = "-1";
                    rtn[1] = "汇总失败";
                    InLog("任务汇总，查询废弃订单列表失败", "错误信息:" + result[0, 1], UserID, DBNo);
                    return rtn;
                }
                #endregion

                #region 订单预处理
                trace = "更新so_orderpool_h..";
                // Marks the batch. Every order in scope that still has an open line (ordernum
                // greater than picknum) gets ustatus '-' and the summary date and time. The next
                // query reads only '-' orders, so orders that are already fully picked are left
                // out of the run.
                sql = " update so_orderpool_h set ustatus ='-',hz_date = convert(varchar(10),getdate(),121), hz_time = convert(varchar(10),getdate(),8) where hdcode in( select distinct so_orderpool_h.hdcode from so_orderpool_h,so_orderpool_b  where so_orderpool_h.hdcode = so_orderpool_b.hdcode  and warehousecode = '" + p_warehousecode + "' and exists (select hdcode from so_orderpool_b where hdcode = so_orderpool_h.hdcode and ordernum - isnull(picknum,0) > 0)" + p_sqlwhere_header + " ) ";

                string[] oprtn1 = _WMSService.ExecSQL(sql, DBNo);
                if (oprtn1[0].Equals("-1"))
                {
                    SetLock(p_warehousecode, false, DBNo);
                    rtn[0] = "-1";
                    rtn[1] = "汇总失败";
                    string l_log_msg = "任务汇总," + GetButtonName(IsForce) + "，订单预处理，订单预处理失败:" + oprtn1[1] + "\r\nsql语句:" + sql;
                    InLog("汇总失败", l_log_msg, UserID, DBNo);
                    return rtn;
                }
                #endregion

                trace = "查询so_orderpool_h..";
                // Loads the marked orders, sorted by customer. isfhcy comes from the order's bill
                // type row in bd_billtype_b and decides whether shortages may ship as differences.
                // READPAST skips rows that are locked by other sessions instead of waiting for
                // them.
                sql = " select  hdcode,custCode,billtype,shopid,isurgent,groupcode,platcode,mtype,gather_waveno,deliverycode,outtype,(select isnull(isfhcy,'') from  bd_billtype_b where billtype in('S','T') and billid =so_orderpool_h.billtype) AS isfhcy,analyseflag  from so_orderpool_h  with (READPAST)  where warehouseCode='" + p_warehousecode + "' and ustatus='-' " + p_sqlwhere_header + " order by custCode  ";

                // Opens a dedicated ODBC connection. The order and line queries, the CreateTask
                // writes, the commits and the rollbacks all go through odbcConnEx on it. Lookups
                // written as _QueryData(sql, DBNo) and batches sent by ExecSQLS(..., DBNo) use
                // DBNo instead.
                using (OdbcConnection OdbcConnection1 = _WMSService.OpenConnection(_DBNo))
                {
                    if (OdbcConnection1 != null)
                    {
                        OdbcConnection1.ConnectionTimeout = 60;
                        OdbcConnection1.Open();

                        using (OdbcConnEx odbcConnEx = new OdbcConnEx(OdbcConnection1))
                        {
                            try
                            {
                                List<Hashtable> soorder;
                                soorder = odbcConnEx.QueryData(sql);
                                // A null list means the query failed, which ends the run. An empty
                                // list means nothing is open and returns "0" with a success
                                // message. Both paths release the lock first.
                                if (soorder == null)
                                {

                                    SetLock(p_warehousecode, false, DBNo);
                                    OdbcConnection1.Close();

                                    rtn[0] = "-1";
                                    rtn[1] = "汇总失败";
                                    InLog("汇总失败", "开始订单池汇总," + GetButtonName(IsForce) + ",汇总出错,查询预处理订单 \r\nsql语句:" + sql, UserID, DBNo);
                                    return rtn;
                                }

                                if (soorder.Count == 0)
                                {
                                    SetLock(p_warehousecode, false, DBNo);
                                    OdbcConnection1.Close();

                                    rtn[0] = "0";
                                    rtn[1] = "汇总成功,无可汇总数据";
                                    return rtn;
                                }
                                // Keeps the caller's mode. The loop overwrites IsForce for orders
                                // whose analyseflag is not "0", and resetting it from this copy at
                                // the start of every order stops that override from leaking into
                                // the next order.
                                string isForceBatch = IsForce;
                                foreach (Hashtable soorderdr in soorder)
                                {
                                    ishasTask = 0;
                                    isnoReceive = 0;
                                    isZFHZ = 0;
                                    List<string> CurSqlTexts = new List<string>();

                                    #region 变量声明
                                    string pickcode = _pf.IfNull(soorderdr["hdcode"]);
                                    string custCode = _pf.IfNull(soorderdr["custCode"]);
                                    string billtype = _pf.IfNull(soorderdr["billtype"]);
                                    string shopid = _pf.IfNull(soorderdr["shopid"]);
                                    string isurgent = _pf.IfNull(soorderdr["isurgent"]);

                                    string groupcode = _pf.IfNull(soorderdr["groupcode"]);
                                    string platcode = _pf.IfNull(soorderdr["platcode"]);
                                    string mtype = _pf.IfNull(soorderdr["mtype"]);
                                    gather_waveno = _pf.IfNull(soorderdr["gather_waveno"]);
                                    string deliverycode = _pf.IfNull(soorderdr["deliverycode"]);

                                    string outtype = _pf.IfNull(soorderdr["outtype"]);
                                    string isfhcy = _pf.IfNull(soorderdr["isfhcy"]);
                                    string analyseflag = _pf.IfNull(soorderdr["analyseflag"]);
                                    IsForce = isForceBatch;
                                    // An order with analyseflag other than "0" is always handled
                                    // as one that allows differences, in forced mode, whatever
                                    // mode the caller chose.
                                    if (analyseflag != "0")
                                    {
                                        isfhcy = "Y";
                                        IsForce = "2";
                                    }
                                    string pickcode_new = string.Empty;
                                    #endregion

                                    // Mode "1" cannot summarise an order whose type allows
                                    // differences. The order is skipped with a message and the
                                    // rest of the batch continues.
                                    if (isfhcy == "Y" && IsForce == "1")
                                    {
                                        rtnMsg = new ErrorMessage();
                                        rtnMsg.ErrType = pickcode;
                                        rtnMsg.ErrMsg = "该订单允许差异出库，无法使用【" + GetButtonName(IsForce) + "】功能";
                                        rtnList.Add(rtnMsg);
                                        continue;
                                    }

                                    #region 生成出库单号
                                    // Finds the newest wh_pick row for this order and asks
                                    // dbo.GetLastOrderCnt for its sequence. In mode "0" the new
                                    // pick code is the order code plus "-" and that sequence plus
                                    // one: order SO1 with a returned 2 gives SO1-3, and SO1 with
                                    // no earlier pick gives SO1-1. Other modes reuse the order
                                    // code as it is.
                                    string sql_lastcnt = "select top 1 dbo.GetLastOrderCnt('-',pickcode) from wh_pick where yordercode = '" + pickcode + "' order by pickcode desc";
                                    string[,] result_lastcnt = _WMSService._QueryData(sql_lastcnt, odbcConnEx);
                                    if (result_lastcnt[0, 0] == "0")
                                    {
                                        if (IsForce == "0")
                                        {
                                            pickcode_new = pickcode + "-" + (Convert.ToInt32(result_lastcnt[1, 0]) + 1);
                                        }
                                        else
                                        {
                                            pickcode_new = pickcode;
                                        }
                                    }
                                    else if (result_lastcnt[0, 0] == "1")
                                    {
                                        if (IsForce == "0")
                                        {
                                            pickcode_new = pickcode + "-1";
                                        }
                                        else
                                        {
                                            pickcode_new = pickcode;
                                        }
                                    }
                                    else if (result_lastcnt[0, 0] == "-1")
                                    {
                                        // A failed lookup of the pick number aborts the whole run.
                                        // It rolls back on the order's connection and releases the
                                        // lock.
                                        SetLock(p_warehousecode, false, DBNo);
                                        odbcConnEx.Rollback();
                                        rtn[0] = "-1";
                                        rtn[1] = "汇总失败";
                                        string l_log_msg = "任务汇总," + GetButtonName(IsForce) + "，获取单号信息失败\r\n错误信息:" + result_lastcnt[0, 1] + " \r\nsql语句:" + sql_lastcnt;
                                        InLog("汇总失败", l_log_msg, UserID, DBNo);
                                        return rtn;
                                    }
                                    #endregion

                                    try
                                    {
                                        #region 清除之前的检查
                                        // Clears shortage rows left by an earlier run of this
                                        // order. The statement runs now and is also queued in
                                        // CurSqlTexts. Because of that, the branches that roll
                                        // back and then replay CurSqlTexts through ExecSQLS run it
                                        // again.
                                        string sql1 = "delete from WH_PICK_SHORT where pickcode='" + pickcode + "'";
                                        CurSqlTexts.Add(sql1);
                                        odbcConnEx.commandText = sql1;
                                        odbcConnEx.ExecuteScalar();
                                        #endregion



                                        #region 获取每条出库明细进入订单池


                                        trace = "查询so_orderpool_b..";
                                        // Loads every line of the order, with ordernum already
                                        // reduced to the quantity still open. A line that is fully
                                        // picked comes back with 0. zpnum is taken from
                                        // dbo.getzpnum for the item and is used when s095 is "1"
                                        // or "2".
                                        sql = "select b.ID,a.hdcode, b.invCode, b.ordernum-isnull(b.picknum,0) ordernum,  b.storagecode, b.producenum,b.erp_corp,b.erp_warehouseid,bproducedate,eproducedate,b.clflag,producedate,expirydate,producenum_pre,orderbid,b.producenum_in,b.producenum_Pro,b.producenum_supplier,dbo.getzpnum(b.invcode) as zpnum from so_orderpool_h a with (READPAST),so_orderpool_b b with (READPAST) where a.hdcode = b.hdcode and a.warehousecode ='"
                                              + p_warehousecode + "' and a.hdcode = '" + pickcode + "'";
                                        List<Hashtable> idrs;
                                        idrs = odbcConnEx.QueryData(sql);
                                        if (idrs == null)
                                        {
                                            SetLock(p_warehousecode, false, DBNo);
                                            OdbcConnection1.Close();
                                            rtn[0] = "-1";
                                            rtn[1] = "汇总失败";
                                            InLog("汇总失败", GetButtonName(IsForce) + "查询订单池信息出错，orderpool中没有相应条件的订单,查询预处理订单\r\nsql语句:" + sql, UserID, DBNo);
                                            return rtn;
                                        }
                                        // An order without lines is skipped. Its ustatus stays at
                                        // the '-' set during preprocessing.
                                        if (idrs.Count == 0)
                                        {
                                            //继续循环
                                            continue;
                                        }
                                        foreach (Hashtable idrdr in idrs)
                                        {
                                            fzbhstatus = 0;
                                            isWaitStock = 0;
                                            string id = _pf.IfNull(idrdr["ID"]);
                                            string invcode = _pf.IfNull(idrdr["invCode"]);
                                            string num = _pf.IfNull(idrdr["ordernum"]);
                                            string storagecode = _pf.IfNull(idrdr["storagecode"]);
                                            string producenum = _pf.IfNull(idrdr["producenum"]);
                                            string ownercode = _pf.IfNull(idrdr["erp_corp"]);
                                            string erp_warehouseid = _pf.IfNull(idrdr["erp_warehouseid"]);
                                            string producedate_begin = _pf.IfNull(idrdr["bproducedate"]);
                                            string expirydate_end = _pf.IfNull(idrdr["eproducedate"]);
                                            string clflag = _pf.IfNull(idrdr["clflag"]);
                                            string producedate = _pf.IfNull(idrdr["producedate"]);
                                            string expirydate = _pf.IfNull(idrdr["expirydate"]);
                                            string producenum_pre = _pf.IfNull(idrdr["producenum_pre"]);
                                            string orderbid = _pf.IfNull(idrdr["orderbid"]);

                                            // For orders that are forced by analyseflag, orderbid
                                            // is replaced by -1. CreateTask writes that value into
                                            // the sordrbid column of each wh_pick row it creates.
                                            if (analyseflag != "0")
                                            {
                                                orderbid = "-1";
                                            }

                                            string producenum_in = _pf.IfNull(idrdr["producenum_in"]);
                                            string producenum_Pro = _pf.IfNull(idrdr["producenum_Pro"]);
                                            string producenum_supplier = _pf.IfNull(idrdr["producenum_supplier"]);
                                            string zpnum = _pf.IfNull(idrdr["zpnum"]);
                                            string areatype = "0";//默认为存储区关系
                                            string ErpCorpMCodeIsEmpty = string.Empty;

                                            // Strategy values are looked up per line, because they
                                            // depend on the owner (erp_corp) of the line. The
                                            // values are then read from sm_StrategyInfo right
                                            // after this call. A failure here aborts the whole
                                            // run, not only this line.
                                            string[] getSM_StrategyInfoResult = GetSm_StrategyInfoNew(p_warehousecode, ownercode, DBNo, Language);
                                            if (getSM_StrategyInfoResult[0] != "0")
                                            {
                                                SetLock(p_warehousecode, false, DBNo);
                                                odbcConnEx.Rollback();

                                                rtn[0] = "-1";
                                                rtn[1] = "汇总失败";
                                                string l_log_msg = "订单池汇总," + GetButtonName(IsForce) + "，单条明细汇总，获取策略信息\r\n错误信息:" + getSM_StrategyInfoResult[1] + "\r\n";
                                                InLog("汇总失败", l_log_msg, UserID, DBNo);
                                                return rtn;

                                            }
                                            // Every strategy value used below defaults to "0" when
                                            // it is blank, so a comparison such as s095 != "0"
                                            // treats an unset strategy like an explicit "0".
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
                                            s094 = _pf.GetDictionaryValue(sm_StrategyInfo, "094");
                                            if (s094.Trim().Length == 0)
                                            {
                                                s094 = "0";
                                            }

                                            s095 = _pf.GetDictionaryValue(sm_StrategyInfo, "095");
                                            if (s095.Trim().Length == 0)
                                            {
                                                s095 = "0";
                                            }
                                            // Pallet strategies "1" and "2" need a positive pallet
                                            // quantity. Without one, only this line is skipped
                                            // with a message, and the remaining lines of the order
                                            // still run.
                                            if (s095 == "1" || s095 == "2")
                                            {
                                                if (decimal.Parse(zpnum) <= 0)
                                                {
                                                    rtnMsg = new ErrorMessage();
                                                    rtnMsg.ErrType = pickcode;
                                                    rtnMsg.ErrMsg = "汇总失败,商品编码【" + invcode + "】未维护码盘规则";
                                                    rtnList.Add(rtnMsg);
                                                    continue;
                                                }
                                            }

                                            #region 获取商品信息
                                            // The item record must exist. If the lookup fails, the
                                            // whole run is aborted. The package size read later
                                            // comes from inventoryInfo, so this call must succeed
                                            // first.
                                            string[] getInventoryInfoResult = GetInventoryInfo(p_warehousecode, invcode, DBNo, Language);
                                            if (getInventoryInfoResult[0] != "0")
                                            {
                                                SetLock(p_warehousecode, false, DBNo);
                                                odbcConnEx.Rollback();
                                                rtn[0] = "-1";
                                                rtn[1] = "汇总失败";
                                                string l_log_msg = "订单池汇总," + GetButtonName(IsForce) + "，单条明细汇总，获取策略信息\r\n错误信息:" + getInventoryInfoResult[1] + "\r\n";
                                                InLog("汇总失败", l_log_msg, UserID, DBNo);
                                                return rtn;
                                            }

                                            #endregion
                                            #region 获取商品物流属性信息
                                            // A "-1" from GetInventoryProperty aborts the whole
                                            // run. A "1", which means no logistics properties are
                                            // set for the item, only skips this line and records a
                                            // message.
                                            string[] getInventoryPropertyResult = GetInventoryProperty(p_warehousecode, invcode, DBNo, Language);
                                            if (getInventoryPropertyResult[0] == "-1")
                                            {
                                                SetLock(p_warehousecode, false, DBNo);
                                                odbcConnEx.Rollback();
                                                rtn[0] = "-1";
                                                rtn[1] = "汇总失败";
                                                InLog("汇总失败", "订单池汇总，" + GetButtonName(IsForce) + ",单条明细汇总，获取商品物流属性信息失败\r\n错误信息:" + getInventoryPropertyResult[1], UserID, DBNo);
                                                return rtn;

                                            }
                                            if (getInventoryPropertyResult[0] == "1")
                                            {
                                                rtnMsg = new ErrorMessage();
                                                rtnMsg.ErrType = pickcode;
                                                rtnMsg.ErrMsg = "汇总失败,商品编码【" + invcode + "】未维护物流属性";
                                                rtnList.Add(rtnMsg);
                                                continue;
                                            }
                                            #endregion

                                            #region 开始处理

                                            string ctrstatus = "Y";

                                            // ctrstatus from the item's logistics properties turns
                                            // the expiry and batch control applied further below
                                            // on or off.
                                            ctrstatus = _pf.GetDictionaryValue(inventoryProperty, "ctrstatus");
                                            //敏感属性

                                            sql = "select isnull(areacode,'') from  BD_ERPSTORETOAREA where warehousecode= '" + p_warehousecode + "' and erp_corp ='" + ownercode + "' and erp_warehouseid = '" + erp_warehouseid + "'";

                                            // Maps the line's owner and ERP warehouse to a WMS
                                            // area through BD_ERPSTORETOAREA. An empty area code
                                            // stops the run with status "1", and a missing mapping
                                            // row skips only this line. A found area supplies
                                            // areatype from bd_areainfo; only areatype "0" gets
                                            // expiry control and reserved-stock deduction below.
                                            string[,] strvalue11 = _WMSService._QueryData(sql, DBNo);
                                            if (strvalue11[0, 0] == "0")
                                            {



                                                if (strvalue11[1, 0] == "")//不在在货主与库区关系表里面，则出错
                                                {
                                                    SetLock(p_warehousecode, false, DBNo);
                                                    odbcConnEx.Rollback();

                                                    rtn[0] = "1";
                                                    rtn[1] = string.Format(GetPointInfo("Public_OwnerToAreaNotExist", Language, DBNo), ownercode, erp_warehouseid);
                                                    return rtn;

                                                }
                                                else
                                                {
                                                    sql = "select areatypecode from bd_areainfo where areacode = '" + strvalue11[1, 0] + "' and warehousecode = '" + p_warehousecode + "'";
                                                    string[,] strvalue12 = _WMSService._QueryData(sql, DBNo);
                                                    if (strvalue12[0, 0] == "0")
                                                    {
                                                        areatype = strvalue12[1, 0];
                                                    }
                                                    else if (strvalue12[0, 0] == "1")
                                                    {
                                                        rtnMsg = new ErrorMessage();
                                                        rtnMsg.ErrType = pickcode;
                                                        rtnMsg.ErrMsg = string.Format(GetPointInfo("Public_AreaInfoNotAll", Language, DBNo), strvalue11[1, 0]);
                                                        rtnList.Add(rtnMsg);
                                                        continue;
                                                    }
                                                    else
                                                    {
                                                        SetLock(p_warehousecode, false, DBNo);
                                                        odbcConnEx.Rollback();
                                                        rtn[0] = "-1";
                                                        rtn[1] = "汇总失败";
                                                        string l_log_msg = GetButtonName(IsForce) + "\r\n错误原因:获取区域【" + strvalue11[1, 0] + "】的区域类型失败\r\n错误信息:" + strvalue12[0, 1] + "\r\nsql语句:" + sql;
                                                        InLog("汇总失败", l_log_msg, UserID, DBNo);
                                                        return rtn;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (strvalue11[0, 0] == "-1")
                                                {
                                                    SetLock(p_warehousecode, false, DBNo);
                                                    odbcConnEx.Rollback();

                                                    rtn[0] = "-1";
                                                    rtn[1] = "汇总失败";
                                                    InLog("汇总失败", "任务汇总，" + GetButtonName(IsForce) + ",判断erp库区对应时出错\r\n错误信息:" + strvalue11[0, 1] + "\r\nsql语句:" + sql, UserID, DBNo);
                                                    return rtn;

                                                }
                                                else
                                                {
                                                    rtnMsg = new ErrorMessage();
                                                    rtnMsg.ErrType = pickcode;
                                                    rtnMsg.ErrMsg = string.Format(GetPointInfo("Public_OwnerToAreaNotExist", Language, DBNo), ownercode, erp_warehouseid);
                                                    rtnList.Add(rtnMsg);
                                                    continue;
                                                }

                                            }

                                            // Turns the line's batch, location, date and ERP
                                            // constraints into a wh_stock filter. producenum_pre
                                            // wins over producenum. Example: producenum "B1" with
                                            // storagecode "L1" yields " and WH_STOCK.producenum
                                            // ='B1'  and WH_STOCK.storagecode ='L1' " plus the
                                            // erp_warehouseid condition, which is always added.
                                            string sqlwhere = string.Empty;

                                            if (producenum_pre.Trim().Length > 0)
                                            {

                                                sqlwhere = sqlwhere + " and WH_STOCK.producenum ='" + producenum_pre + "' ";
                                            }
                                            else if (producenum.Trim().Length > 0)
                                            {

                                                sqlwhere = sqlwhere + " and WH_STOCK.producenum ='" + producenum + "' ";
                                            }

                                            if (storagecode.Trim().Length > 0)
                                            {

                                                sqlwhere = sqlwhere + " and WH_STOCK.storagecode ='" + storagecode + "' ";
                                            }


                                            if (producedate_begin.Trim().Length > 0)
                                            {
                                                sqlwhere = sqlwhere + " and wh_stock.producedate>='" + producedate_begin + "'";
                                            }

                                            if (expirydate_end.Trim().Length > 0)
                                            {
                                                sqlwhere = sqlwhere + " and wh_stock.producedate<='" + expirydate_end + "'";
                                            }

                                            if (producedate.Length > 0)
                                            {
                                                sqlwhere = sqlwhere + " and wh_stock.producedate='" + producedate + "'";
                                            }
                                            if (expirydate.Length > 0)
                                            {
                                                sqlwhere = sqlwhere + " and wh_stock.expirydate='" + expirydate + "'";
                                            }

                                            if (producenum_in.Length > 0)
                                            {
                                                sqlwhere = sqlwhere + " and isnull(wh_stock.producenum_in,'')='" + producenum_in + "'";
                                            }

                                            if (producenum_Pro.Length > 0)
                                            {
                                                sqlwhere = sqlwhere + " and isnull(wh_stock.producenum_Pro,'')='" + producenum_Pro + "'";
                                            }

                                            if (producenum_supplier.Length > 0)
                                            {
                                                sqlwhere = sqlwhere + " and isnull(wh_stock.producenum_supplier,'')='" + producenum_supplier + "'";
                                            }



                                            sqlwhere = sqlwhere + " and wh_stock.erp_warehouseid='" + erp_warehouseid + "'";

                                            // package1 is the item's package size and is the unit
                                            // for whole-package picking. package2 is the pallet
                                            // quantity and is only set when a pallet strategy is
                                            // active; otherwise it stays 0 and is passed to
                                            // CreateTask unused.
                                            decimal package1 = decimal.Parse(_pf.GetDictionaryValue(inventoryInfo, "package"));//只做查询，不会发生变更
                                            decimal package2 = 0;
                                            if (s095 != "0")
                                            {
                                                package2 = decimal.Parse(zpnum);
                                            }
                                            //初始值
                                            decimal p_num = decimal.Parse(num);
                                            decimal p_leftnum = 0;
                                            decimal reservedNum = 0;//保留数量（安全库存+预约库存）
                                            decimal skp_pm_pk_num = 0;
                                            string rate = "0";
                                            string ctrtype = "0";

                                            // Only lines mapped to an area of type "0" are limited
                                            // by expiry rules and by reserved stock. Lines in
                                            // other areas try to allocate the full open quantity.
                                            if (areatype == "0")
                                            {
                                                if (ctrstatus == "Y")
                                                {
                                                    // Expiry control from CheckBillTypeCtrl applies only
                                                    // when the item has ctrstatus "Y" and the line names
                                                    // no date range, location or batch. A line with its
                                                    // own constraints keeps exactly what it asked for.
                                                    if (producedate_begin.Trim().Length == 0 && expirydate_end.Trim().Length == 0 && storagecode.Trim().Length == 0 && producenum.Trim().Length == 0)
                                                    {
                                                        // Returns [0] status, [1] an extra wh_stock expiry
                                                        // condition, [2] the day count or percentage and [3]
                                                        // the control type. A "1" result goes back to the
                                                        // caller unchanged, message included. A "-1" result
                                                        // is returned with a generic text. [2] and [3] are
                                                        // later written into a replenishment request.
                                                        string[] getCheckBillTypeCtrlResult = CheckBillTypeCtrl(custCode, ownercode, invcode, billtype, DBNo, Language);
                                                        if (getCheckBillTypeCtrlResult[0] == "1")
                                                        {
                                                            SetLock(p_warehousecode, false, DBNo);
                                                            odbcConnEx.Rollback();
                                                            string l_log_msg = GetButtonName(IsForce) + "获取出库天数及比例失败\r\n错误信息:" + getCheckBillTypeCtrlResult[1];
                                                            InLog("汇总失败", l_log_msg, UserID, DBNo);
                                                            return getCheckBillTypeCtrlResult;


                                                        }
                                                        if (getCheckBillTypeCtrlResult[0] == "-1")
                                                        {
                                                            SetLock(p_warehousecode, false, DBNo);
                                                            odbcConnEx.Rollback();
                                                            InLog("汇总失败", GetButtonName(IsForce) + "获取出库天数及比例失败\r\n错误信息:" + getCheckBillTypeCtrlResult[1], UserID, DBNo);
                                                            getCheckBillTypeCtrlResult[1] = "汇总失败";
                                                            return getCheckBillTypeCtrlResult;

                                                        }
                                                        sqlwhere += getCheckBillTypeCtrlResult[1];
                                                        rate = getCheckBillTypeCtrlResult[2];
                                                        ctrtype = getCheckBillTypeCtrlResult[3];
                                                    }
                                                }

                                                // Reserved quantity is the bookings of other
                                                // customers plus the item's safety stock. Example:
                                                // bookings 3 and safety stock 2 give reservedNum 5,
                                                // which is held back from this order.
                                                string[] getSubscribeQtyResult = GetSubscribeQty(custCode, invcode, DBNo);
                                                if (getSubscribeQtyResult[0] != "0")
                                                {
                                                    SetLock(p_warehousecode, false, DBNo);
                                                    odbcConnEx.Rollback();
                                                    InLog("汇总失败", GetButtonName(IsForce) + "获取预约库存失败\r\n错误信息:" + getSubscribeQtyResult[1], UserID, DBNo);
                                                    getSubscribeQtyResult[1] = "汇总失败";
                                                    return getSubscribeQtyResult;
                                                }
                                                skp_pm_pk_num = decimal.Parse(getSubscribeQtyResult[1]);
                                                string[] getSubscribeQtyResult2 = GetSafetyQty(invcode, DBNo);
                                                if (getSubscribeQtyResult2[0] != "0")
                                                {
                                                    SetLock(p_warehousecode, false, DBNo);
                                                    odbcConnEx.Rollback();
                                                    InLog("汇总失败", GetButtonName(IsForce) + "获取安全库存失败\r\n错误信息:" + getSubscribeQtyResult2[1], UserID, DBNo);
                                                    getSubscribeQtyResult2[1] = "汇总失败";
                                                    return getSubscribeQtyResult2;
                                                }
                                                reservedNum = decimal.Parse(getSubscribeQtyResult2[1]);
                                                reservedNum += skp_pm_pk_num;
                                            }


                                            #region 判断共有多少可用库存
                                            // Caps the task quantity at the free stock minus the
                                            // reserve. Example: open 50, free stock 40 in pickable
                                            // unfrozen locations, reserve 5: p_num becomes 35 and
                                            // p_leftnum 15. When the reserve is 0 the check is
                                            // skipped, so p_num stays at the open quantity and
                                            // p_leftnum at 0.
                                            if (reservedNum > 0)
                                            {
                                                sql = "select isnull(sum(num-tasknum),0) from wh_stock with (READPAST),bd_storageinfo with (READPAST) where wh_stock.storagecode=bd_storageinfo.storagecode and  wh_stock.warehouseCode='" + p_warehousecode + "'  and wh_stock.ownerCode='" + ownercode + "' and invCode='" + invcode + "' and isnull(wh_stock.freezestatus,'0')='0' and  isnull(bd_storageinfo.picktype,'0')='0' and isnull(bd_storageinfo.freezestatus,'0')='0'  and num-tasknum>0   and  wh_stock.erp_warehouseid='" + erp_warehouseid + "' ";
                                                string[,] result1 = _WMSService._QueryData(sql, DBNo);
                                                if (result1[0, 0] == "0")
                                                {
                                                    string strtemp = result1[1, 0];
                                                    decimal tempnum = decimal.Parse(strtemp);

                                                    if (p_num > tempnum - reservedNum)//如果订单数量>可用库存
                                                    {
                                                        p_num = tempnum - reservedNum;//则任务数量取可用数量
                                                    }
                                                    p_leftnum = decimal.Parse(num) - p_num;//原来的缺的数量-任务数量=现在的缺数量
                                                }
                                                else if (result1[0, 0] == "-1")
                                                {
                                                    SetLock(p_warehousecode, false, DBNo);
                                                    odbcConnEx.Rollback();

                                                    rtn[0] = "-1";
                                                    rtn[1] = "汇总失败";
                                                    InLog("汇总失败", GetButtonName(IsForce) + "查询可用库存失败\r\n错误信息:" + result1[0, 1] + "\r\nsql语句:"
                                                                 + sql, UserID, DBNo);
                                                    return rtn;
                                                }
                                            }

                                            #endregion


                                            #region 按整件、码盘生成出库任务
                                            // Splits the quantity into whole packages and a
                                            // remainder. With package1 12 and p_num 30: palletpack
                                            // 2, realnum 24, and the remaining 6 are picked as
                                            // loose pieces.
                                            decimal palletpack = Math.Floor(p_num / package1);
                                            decimal realnum = palletpack * package1;
                                            decimal packnum = 0;
                                            decimal realpackagenum = 0;
                                            decimal lpack = 0;
                                            decimal hjNum = 0;

                                            // The pallet strategies query locations with picktype
                                            // '1' first and picktype '0' after. Each CreateTask
                                            // call returns the quantity it could not place, and
                                            // that quantity is carried into the next call, so the
                                            // order of the calls is the order of preference.
                                            if (s095 != "0")
                                            {
                                                string sqlwhere_stock = string.Empty;
                                                packnum = Math.Floor(p_num / package2);
                                                realpackagenum = packnum * package2;

                                                if (s095 == "1")
                                                {
                                                    // Strategy "1" first takes whole pallets. Example:
                                                    // p_num 100, zpnum 48, package 12: hjNum 96 from
                                                    // pallet-divisible stock, lpack 4. The first call
                                                    // uses whole locations and the second uses piece
                                                    // locations, both in multiples of 48, on picktype
                                                    // '1'.
                                                    lpack = p_num - realpackagenum;
                                                    hjNum = realpackagenum;
                                                    if (hjNum > 0)
                                                    {
                                                        sqlwhere_stock = " and isnull(bd_storageinfo.picktype,'0')='1' ";
                                                        string[] result2 = CreateTask(true, odbcConnEx, OdbcConnection1, hjNum, sqlwhere + sqlwhere_stock, invcode, package1, gather_waveno, pickcode, custCode, billtype, groupcode, shopid, isurgent, mtype, ownercode, "", id, platcode, clflag, deliverycode, "", outtype, orderbid, pickcode_new, DBNo, package2, true);
                                                        if (result2[0] != "0")
                                                        {
                                                            SetLock(p_warehousecode, false, DBNo);
                                                            odbcConnEx.Rollback();
                                                            InLog("汇总失败", GetButtonName(IsForce) + "整托的优先从存储区发货，整件、零货从拣选区发，下整托的整装区出库任务失败\r\n错误信息:" + result2[1], UserID, DBNo);
                                                            result2[1] = "汇总失败";
                                                            return result2;

                                                        }
                                                        hjNum = decimal.Parse(result2[1]);
                                                    }
                                                    if (hjNum > 0)
                                                    {
                                                        string[] result3 = CreateTask(false, odbcConnEx, OdbcConnection1, hjNum, sqlwhere + sqlwhere_stock, invcode, package1, gather_waveno, pickcode, custCode, billtype, groupcode, shopid, isurgent, mtype, ownercode, "", id, platcode, clflag, deliverycode, "", outtype, orderbid, pickcode_new, DBNo, package2, true);
                                                        if (result3[0] != "0")
                                                        {
                                                            SetLock(p_warehousecode, false, DBNo);
                                                            odbcConnEx.Rollback();
                                                            InLog("汇总失败", GetButtonName(IsForce) + "整托的优先从存储区发货，整件、零货从拣选区发，下整托的拆零区出库任务失败\r\n错误信息:" + result3[1], UserID, DBNo);
                                                            result3[1] = "汇总失败";
                                                            return result3;

                                                        }
                                                        hjNum = decimal.Parse(result3[1]);
                                                    }

                                                    // Whatever is still unplaced joins the 4 leftover
                                                    // pieces. Example: nothing placed from pallets gives
                                                    // 100, which is split into 8 packages (96) for whole
                                                    // locations and 4 pieces for piece locations, this
                                                    // time on picktype '0'.
                                                    hjNum += lpack;

                                                    //整件、零货从拣选区发
                                                    sqlwhere_stock = " and isnull(bd_storageinfo.picktype,'0')='0' ";
                                                    decimal minNum = Math.Floor(hjNum / package1);
                                                    decimal realsquareNum = minNum * package1;
                                                    lpack = hjNum - realsquareNum;
                                                    hjNum = realsquareNum;
                                                    if (hjNum > 0)
                                                    {
                                                        string[] result4 = CreateTask(true, odbcConnEx, OdbcConnection1, hjNum, sqlwhere + sqlwhere_stock, invcode, package1, gather_waveno, pickcode, custCode, billtype, groupcode, shopid, isurgent, mtype, ownercode, "", id, platcode, clflag, deliverycode, "", outtype, orderbid, pickcode_new, DBNo, package2, false);
                                                        if (result4[0] != "0")
                                                        {
                                                            SetLock(p_warehousecode, false, DBNo);
                                                            odbcConnEx.Rollback();
                                                            InLog("汇总失败", GetButtonName(IsForce) + "整托优先从存储区发货，整件、零货从拣选区发货，整件、零货的下整装区出库任务失败\r\n错误信息:" + result4[1], UserID, DBNo);
                                                            result4[1] = "汇总失败";
                                                            return result4;
                                                        }
                                                        hjNum = decimal.Parse(result4[1]);
                                                    }
                                                    hjNum += lpack;
                                                    if (hjNum > 0)
                                                    {
                                                        string[] result5 = CreateTask(false, odbcConnEx, OdbcConnection1, hjNum, sqlwhere + sqlwhere_stock, invcode, package1, gather_waveno, pickcode, custCode, billtype, groupcode, shopid, isurgent, mtype, ownercode, "", id, platcode, clflag, deliverycode, "", outtype, orderbid, pickcode_new, DBNo, package2, false);
                                                        if (result5[0] != "0")
                                                        {
                                                            SetLock(p_warehousecode, false, DBNo);
                                                            odbcConnEx.Rollback();
                                                            InLog("汇总失败", GetButtonName(IsForce) + "整托优先从存储区发货，整件、零货从拣选区发货，整件、零货的的下拆零区出库任务失败\r\n错误信息:" + result5[1], UserID, DBNo);
                                                            result5[1] = "汇总失败";
                                                            return result5;
                                                        }
                                                        hjNum = decimal.Parse(result5[1]);
                                                    }
                                                }
                                                else if (s095 == "2")
                                                {
                                                    // Strategy "2" uses whole packages instead of
                                                    // pallets on picktype '1', with IsPallet false.
                                                    // Example: p_num 30 with package 12 sends 24 there
                                                    // and keeps 6. Anything not placed there is then
                                                    // tried on picktype '0' together with those 6.
                                                    lpack = p_num - realnum;
                                                    hjNum = realnum;
                                                    if (hjNum > 0)
                                                    {
                                                        sqlwhere_stock = " and isnull(bd_storageinfo.picktype,'0')='1'  ";
                                                        string[] result2 = CreateTask(true, odbcConnEx, OdbcConnection1, hjNum, sqlwhere + sqlwhere_stock, invcode, package1, gather_waveno, pickcode, custCode, billtype, groupcode, shopid, isurgent, mtype, ownercode, "", id, platcode, clflag, deliverycode, "", outtype, orderbid, pickcode_new, DBNo, package2, false);
                                                        if (result2[0] != "0")
                                                        {
                                                            SetLock(p_warehousecode, false, DBNo);
                                                            odbcConnEx.Rollback();
                                                            InLog("汇总失败", GetButtonName(IsForce) + "整托、整件的优先从存储区发货，零货从拣选区发,下存储区的整件库位出库任务失败\r\n错误信息:" + result2[1], UserID, DBNo);
                                                            result2[1] = "汇总失败";
                                                            return result2;

                                                        }
                                                        hjNum = decimal.Parse(result2[1]);
                                                        if (hjNum > 0)
                                                        {
                                                            string[] result3 = CreateTask(false, odbcConnEx, OdbcConnection1, hjNum, sqlwhere + sqlwhere_stock, invcode, package1, gather_waveno, pickcode, custCode, billtype, groupcode, shopid, isurgent, mtype, ownercode, "", id, platcode, clflag, deliverycode, "", outtype, orderbid, pickcode_new, DBNo, package2, false);
                                                            if (result3[0] != "0")
                                                            {
                                                                SetLock(p_warehousecode, false, DBNo);
                                                                odbcConnEx.Rollback();
                                                                InLog("汇总失败", GetButtonName(IsForce) + "下非整装区出库任务失败\r\n错误信息:" + result3[1], UserID, DBNo);
                                                                result3[1] = "汇总失败";
                                                                return result3;

                                                            }
                                                            hjNum = decimal.Parse(result3[1]);
                                                        }
                                                    }
                                                    hjNum += lpack;

                                                    // On picktype '0' the whole-location call runs
                                                    // first, then the piece call on whatever it could
                                                    // not place. The piece call runs even when the first
                                                    // call has placed everything.
                                                    if (hjNum > 0)
                                                    {
                                                        sqlwhere_stock = " and isnull(bd_storageinfo.picktype,'0')='0'  ";
                                                        string[] result4 = CreateTask(true, odbcConnEx, OdbcConnection1, hjNum, sqlwhere + sqlwhere_stock, invcode, package1, gather_waveno, pickcode, custCode, billtype, groupcode, shopid, isurgent, mtype, ownercode, "", id, platcode, clflag, deliverycode, "", outtype, orderbid, pickcode_new, DBNo, package2, false);
                                                        if (result4[0] != "0")
                                                        {
                                                            SetLock(p_warehousecode, false, DBNo);
                                                            odbcConnEx.Rollback();
                                                            InLog("汇总失败", GetButtonName(IsForce) + "整托、整件的优先从存储区发货，零货从拣选区发,下存储区的整件库位出库任务失败\r\n错误信息:" + result4[1], UserID, DBNo);
                                                            result4[1] = "汇总失败";
                                                            return result4;
                                                        }
                                                        hjNum = decimal.Parse(result4[1]);
                                                        string[] result5 = CreateTask(false, odbcConnEx, OdbcConnection1, hjNum, sqlwhere + sqlwhere_stock, invcode, package1, gather_waveno, pickcode, custCode, billtype, groupcode, shopid, isurgent, mtype, ownercode, "", id, platcode, clflag, deliverycode, "", outtype, orderbid, pickcode_new, DBNo, package2, false);
                                                        if (result5[0] != "0")
                                                        {
                                                            SetLock(p_warehousecode, false, DBNo);
                                                            odbcConnEx.Rollback();
                                                            InLog("汇总失败", GetButtonName(IsForce) + "下非整装区出库任务失败\r\n错误信息:" + result5[1], UserID, DBNo);
                                                            result5[1] = "汇总失败";
                                                            return result5;
                                                        }
                                                        hjNum = decimal.Parse(result5[1]);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Without a pallet strategy, CreateTask adds the
                                                // picktype preference chosen by s094. Whole packages
                                                // go first, then the leftover pieces; any package
                                                // quantity that found no whole location is retried
                                                // in piece locations.
                                                lpack = p_num - realnum;
                                                hjNum = realnum;
                                                if (hjNum > 0)
                                                {
                                                    string[] result2 = CreateTask(true, odbcConnEx, OdbcConnection1, hjNum, sqlwhere, invcode, package1, gather_waveno, pickcode, custCode, billtype, groupcode, shopid, isurgent, mtype, ownercode, "", id, platcode, clflag, deliverycode, "", outtype, orderbid, pickcode_new, DBNo, package2, false);
                                                    if (result2[0] != "0")
                                                    {
                                                        SetLock(p_warehousecode, false, DBNo);
                                                        odbcConnEx.Rollback();
                                                        InLog("汇总失败", GetButtonName(IsForce) + "下整装区出库任务失败\r\n错误信息:" + result2[1], UserID, DBNo);
                                                        result2[1] = "汇总失败";
                                                        return result2;

                                                    }
                                                    hjNum = decimal.Parse(result2[1]);
                                                }
                                                hjNum += lpack;

                                                if (hjNum > 0)
                                                {
                                                    string[] result3 = CreateTask(false, odbcConnEx, OdbcConnection1, hjNum, sqlwhere, invcode, package1, gather_waveno, pickcode, custCode, billtype, groupcode, shopid, isurgent, mtype, ownercode, "", id, platcode, clflag, deliverycode, "", outtype, orderbid, pickcode_new, DBNo, package2, false);
                                                    if (result3[0] != "0")
                                                    {
                                                        SetLock(p_warehousecode, false, DBNo);
                                                        odbcConnEx.Rollback();
                                                        InLog("汇总失败", GetButtonName(IsForce) + "下非整装区出库任务失败\r\n错误信息:" + result3[1], UserID, DBNo);
                                                        result3[1] = "汇总失败";
                                                        return result3;

                                                    }
                                                    hjNum = decimal.Parse(result3[1]);
                                                }
                                            }
                                            #endregion

                                            string ifPiece = string.Empty;

                                            // hjNum is now the quantity that stock could not
                                            // cover. If anything is left, the item's ispiece flag
                                            // is read, and a failed read of it aborts the run.
                                            if (hjNum > 0)
                                            {
                                                sql = "select top 1 ispiece from bd_inventory_property  where   invCode='" + invcode + "' and warehousecode ='" + p_warehousecode + "'";
                                                string[,] result2 = _WMSService._QueryData(sql, DBNo);
                                                if (result2[0, 0] == "0")
                                                {
                                                    ifPiece = result2[1, 0];
                                                }
                                                else if (result2[0, 0] == "-1")
                                                {
                                                    SetLock(p_warehousecode, false, DBNo);
                                                    odbcConnEx.Rollback();
                                                    rtn[0] = "-1";
                                                    rtn[1] = "汇总失败";
                                                    InLog("汇总失败", "任务汇总 " + GetButtonName(IsForce) + " 处理剩余任务数量出错\r\n错误信息:" + result2[0, 1] + "\r\nsql语句:" + sql, UserID, DBNo);
                                                    return rtn;

                                                }
                                                // When s023 is "0", leftover quantity is first
                                                // checked against replenishable stock: free,
                                                // unfrozen stock of the item that matches the line's
                                                // filter and sits in a location with replenishstatus
                                                // '1'. If there is none, open move tasks with
                                                // billtype '1' for the item and ERP warehouse also
                                                // count. Either case sets fzbhstatus and ishasTask.
                                                if (s023 == "0")
                                                {
                                                    #region 是否有可补货库存
                                                    string selcx = " select   top 1 wh_stock.invCode  from wh_stock with (READPAST) ,bd_storageinfo with (READPAST)  where wh_stock.storagecode=bd_storageinfo.storagecode   and wh_stock.warehouseCode='" + p_warehousecode + "' and isnull(wh_stock.ownerCode,'') ='" + ownercode + "' and wh_stock.invCode='" + invcode + "' and isnull(bd_storageinfo.freezestatus,'0')='0'  and isnull(wh_stock.freezestatus,'0')='0' and ( cast(isnull(wh_stock.num,0)-isnull(wh_stock.tasknum,0)  as int  )  )>0" + sqlwhere + " and isnull(bd_storageinfo.replenishstatus,'0')='1' ";
                                                    string[,] result3 = _WMSService._QueryData(selcx, odbcConnEx);
                                                    if (result3[0, 0] == "0")
                                                    {
                                                        fzbhstatus = 1;
                                                        ishasTask = 1;
                                                    }
                                                    else
                                                    {
                                                        if (result3[0, 0] == "-1")
                                                        {
                                                            SetLock(p_warehousecode, false, DBNo);
                                                            odbcConnEx.Rollback();
                                                            rtn[0] = "-1";
                                                            rtn[1] = "汇总失败";
                                                            InLog("汇总失败", "任务汇总 " + GetButtonName(IsForce) + " 处理剩余任务数量，查询库存 s023 == 0 and ispiece ==  1  leftnum < package\r\n错误信息:" + result3[0, 1] + "\r\nsql语句:" + selcx, UserID, DBNo);
                                                            return rtn;

                                                        }

                                                        #region 是否有未完成的移库任务
                                                        // A found open move task means replenishment is
                                                        // already under way. The line then takes the
                                                        // replenishment-request path below instead of the
                                                        // shortage path.
                                                        string selma = " select id from wh_task_movegoods where warehousecode ='" + p_warehousecode + "' and invcode  = '" + invcode + "' and status in('m','0','1','2') and billtype ='1' and n_erp_warehouseid='" + erp_warehouseid + "' ";
                                                        string[,] result6 = _WMSService._QueryData(selma, odbcConnEx);




                                                        if (result6[0, 0] == "0")
                                                        {
                                                            fzbhstatus = 1;
                                                            ishasTask = 1;
                                                        }
                                                        else if (result6[0, 0] == "-1")
                                                        {
                                                            SetLock(p_warehousecode, false, DBNo);
                                                            odbcConnEx.Rollback();
                                                            rtn[0] = "1";
                                                            rtn[1] = "汇总失败";
                                                            InLog("汇总失败", "任务汇总 " + GetButtonName(IsForce) + " 处理剩余任务数量，查询移库任务失败\r\n错误信息:" + result6[0, 1] + "\r\nsql语句:" + selma, UserID, DBNo);
                                                            return rtn;

                                                        }
                                                        #endregion
                                                    }
                                                    #endregion
                                                }
                                            }

                                            // Adds back the quantity withheld for reserved stock.
                                            // Example: 15 withheld and 3 not found in stock gives
                                            // a total shortage of 18 for this line.
                                            hjNum += p_leftnum;

                                            if (hjNum > 0)
                                            {
                                                #region 当有缺货时，判断是否存在待上架，是否差分部分扣减
                                                // Any shortage on any line marks the order as only
                                                // partly allocated. That decides the final branch
                                                // after the line loop.
                                                isZFHZ = 1;

                                                string invname = _pf.GetDictionaryValue(inventoryInfo, "invname");
                                                string unitcode = _pf.GetDictionaryValue(inventoryInfo, "unitcode");
                                                // With no replenishment possible, the shortage is
                                                // explained in this order: pending put-away (sjflag
                                                // I), receipts in progress (R), then frozen stock in
                                                // the mapped areas (C). Each queues a line flag and
                                                // sets isnoReceive. Only when none applies is the
                                                // shortage recorded in WH_PICK_SHORT.
                                                if (fzbhstatus == 0)
                                                {
                                                    string sql3 = " select id from wh_instock where warehousecode ='" + p_warehousecode + "' and invcode  = '" + invcode + "' and erp_warehouseid = '" + erp_warehouseid + "' and status ='0' and ordertype ='D'";
                                                    string[,] result1 = _WMSService._QueryData(sql3, odbcConnEx);
                                                    if (result1[0, 0] == "0")
                                                    {

                                                        isWaitStock = 1;
                                                        isnoReceive = 1;
                                                        // Queued only. It is applied when the order later
                                                        // goes through a branch that replays CurSqlTexts
                                                        // with ExecSQLS.
                                                        sql = " update so_orderpool_b set sjflag ='I' where ID =" + id + " and hdcode='" + pickcode + "'";
                                                        CurSqlTexts.Add(sql);
                                                    }
                                                    else
                                                    {
                                                        if (result1[0, 0] == "-1")
                                                        {
                                                            SetLock(p_warehousecode, false, DBNo);
                                                            odbcConnEx.Rollback();
                                                            rtn[0] = "-1";
                                                            rtn[1] = "汇总失败";
                                                            InLog("汇总失败", "任务汇总 判断是否有待上架 " + GetButtonName(IsForce) + " 失败\r\n错误信息:" + result1[0, 1] + "\r\nsql语句:" + sql3, UserID, DBNo);


                                                            return rtn;

                                                        }
                                                        string sql4 = " select id from wh_receipt where warehousecode ='" + p_warehousecode + "' and invcode  = '" + invcode + "' and erp_warehouseid = '" + erp_warehouseid + "' and warestatus in('1','H') and ordertype ='D' ";
                                                        string[,] result2 = _WMSService._QueryData(sql4, odbcConnEx);
                                                        if (result2[0, 0] == "0")
                                                        {

                                                            isWaitStock = 1;
                                                            isnoReceive = 1;
                                                            sql = " update so_orderpool_b set sjflag ='R' where ID =" + id + " and hdcode='" + pickcode + "'";
                                                            CurSqlTexts.Add(sql);
                                                        }
                                                        else
                                                        {
                                                            if (result2[0, 0] == "-1")
                                                            {
                                                                SetLock(p_warehousecode, false, DBNo);
                                                                odbcConnEx.Rollback();
                                                                rtn[0] = "-1";
                                                                rtn[1] = "汇总失败";
                                                                InLog("汇总失败", "任务汇总 判断正在收货 " + GetButtonName(IsForce) + " 失败\r\n错误信息:" + result2[0, 1] + "\r\nsql语句:" + sql4, UserID, DBNo);


                                                                return rtn;

                                                            }

                                                            string sql5 = " select b.storagecode from wh_stock a with (READPAST) ,bd_storageinfo b with (READPAST)  where a.storagecode = b.storagecode and b.warehousecode ='" + p_warehousecode + "' and invcode  = '" + invcode + "' and b.areacode in(select areacode from bd_erpstoretoarea where warehousecode ='" + p_warehousecode + "' and erp_corp = '" + ownercode + "' and erp_warehouseid = '" + erp_warehouseid + "') and b.freezestatus='1' and freezetype='0' ";
                                                            string[,] result3 = _WMSService._QueryData(sql5, odbcConnEx);
                                                            if (result3[0, 0] == "0")
                                                            {

                                                                isWaitStock = 1;
                                                                isnoReceive = 1;
                                                                sql = " update so_orderpool_b set sjflag ='C' where ID =" + id + " and hdcode='" + pickcode + "'";
                                                                CurSqlTexts.Add(sql);
                                                            }
                                                            else
                                                            {
                                                                if (result3[0, 0] == "-1")
                                                                {
                                                                    SetLock(p_warehousecode, false, DBNo);
                                                                    odbcConnEx.Rollback();
                                                                    rtn[0] = "1";
                                                                    rtn[1] = "汇总失败";
                                                                    InLog("汇总失败", "任务汇总 " + GetButtonName(IsForce) + " 判断盘点冻结 失败\r\n错误信息:" + result3[0, 1] + "\r\nsql语句:" + sql5, UserID, DBNo);


                                                                    return rtn;

                                                                }

                                                                #region 是否允许差异出库
                                                                // An order whose type row gives an empty isfhcy, and
                                                                // that is not forced by analyseflag, may not ship
                                                                // with differences. The whole run stops with status
                                                                // "1", after a rollback and with the lock released.
                                                                if (isfhcy == string.Empty && analyseflag == "0")//如果订单类型不允许差分出库
                                                                {
                                                                    SetLock(p_warehousecode, false, DBNo);
                                                                    odbcConnEx.Rollback();
                                                                    rtn[0] = "1";
                                                                    rtn[1] = ReturnErr_Once(pickcode, string.Format(GetPointInfo("Public_OrderTypeIsCYCK", Language, DBNo), billtype));
                                                                    return rtn;
                                                                }

                                                                // Records the line's shortage, with shortnum set to
                                                                // the uncovered quantity and ordernum to the line's
                                                                // open quantity. It runs now and is also queued, so
                                                                // a branch that rolls back and replays CurSqlTexts
                                                                // writes it again.
                                                                sql = "insert into WH_PICK_SHORT(ownerCode, warehouseCode, pickcode, hzdate,hztime,custCode,  custgroupcode,invCode, invname, unitcode,shortnum, billtype,ordernum,producenum,shopid,gather_waveno,erp_warehouseid,mtype,bproducedate,eproducedate,producenum_in,producenum_Pro,producenum_supplier) values('" + ownercode + "','" + p_warehousecode + "','" + pickcode + "',CONVERT(varchar(10),  getdate() , 120 ),CONVERT(varchar(10),  getdate() , 108 ),'" + custCode + "', '" + groupcode + "','" + invcode + "','" + invname + "','" + unitcode + "'," + hjNum + ",'" + billtype + "'," + num + ",'" + producenum + "','" + shopid + "','" + gather_waveno + "','" + erp_warehouseid + "','" + mtype + "','" + producedate_begin + "','" + expirydate_end + "','" + producenum_in + "','" + producenum_Pro + "','" + producenum_supplier + "') ";
                                                                odbcConnEx.commandText = sql;
                                                                CurSqlTexts.Add(odbcConnEx.commandText);
                                                                odbcConnEx.ExecuteScalar();


                                                                // Marks the line as short (sjflag 'Q') with its
                                                                // shortage quantity. Like the insert above, it runs
                                                                // now and is also queued for a later replay.
                                                                odbcConnEx.commandText = " update so_orderpool_b set shortnum =" + hjNum + " ,sjflag ='Q' where ID =" + id + " and hdcode='" + pickcode + "' ";
                                                                CurSqlTexts.Add(odbcConnEx.commandText);
                                                                odbcConnEx.ExecuteScalar();
                                                                #endregion
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (fzbhstatus == 1)
                                                {
                                                    // Replaces today's pending replenishment request for
                                                    // the same item, batch, location, date range, rate,
                                                    // control type and ERP warehouse. Both statements
                                                    // are only queued; they take effect when the order
                                                    // ends in a branch that replays CurSqlTexts, which
                                                    // happens whenever ishasTask is 1.
                                                    sql = " delete from wh_replenish_incode where warehouseCode='" + p_warehousecode + "'  and  ownerCode='" + ownercode + "'  and  CONVERT(varchar(10),  hztime , 120 )=CONVERT(varchar(10),  getdate() , 120)  and invCode= '" + invcode + "' and isnull(producenum,'')=isnull('" + producenum + "','') and isnull(storagecode,'')=isnull('" + storagecode + "','') and isnull(bproducedate,'')='" + producedate_begin + "' and isnull(eproducedate,'')='" + expirydate_end + "' and isnull(rate,0) =" + rate + " and status='0' and ctrtype ='" + ctrtype + "' and isnull(producenum_in,'')='" + producenum_in + "' and isnull(producenum_Pro,'')='" + producenum_Pro + "' and isnull(producenum_supplier,'')='" + producenum_supplier + "' and erp_warehouseid='" + erp_warehouseid + "'";
                                                    CurSqlTexts.Add(sql);
                                                    // leftnum holds the line's total shortage, so the
                                                    // replenishment step after the loop knows how much
                                                    // to bring forward.
                                                    sql = " insert into wh_replenish_incode(warehouseCode,ownerCode,invCode,producenum,storagecode,hztime,status,bproducedate,eproducedate,rate,ctrtype,producenum_in,producenum_Pro,producenum_supplier,leftnum,erp_warehouseid) values ('" + p_warehousecode + "','" + ownercode + "','" + invcode + "','" + producenum + "','" + storagecode + "',getdate(),'0','" + producedate_begin + "','" + expirydate_end + "'," + rate + ",'" + ctrtype + "','" + producenum_in + "','" + producenum_Pro + "','" + producenum_supplier + "'," + hjNum + ",'" + erp_warehouseid + "')";
                                                    CurSqlTexts.Add(sql);
                                                }
                                                #endregion
                                            }
                                            #endregion
                                        }
                                        #endregion


                                        #region 结转缺货数据

                                        // The final status of the order is decided here, after all
                                        // of its lines, from isZFHZ, ishasTask and isnoReceive.
                                        odbcConnEx.BeginTraction();

                                        // Partly allocated, with nothing to replenish and nothing
                                        // waiting. What happens next depends on whether the order
                                        // may ship with differences and on the mode.
                                        if (isZFHZ == 1 && ishasTask == 0 && isnoReceive == 0)  //部分扣减，走该路线
                                        {
                                            string isNeedStatusKeyWords = string.Empty;//是否等待补货,还是差异出库,为空代表无操作
                                            if (isfhcy == "N")//如果订单类型不允许差分出库
                                            {
                                                // The order may not ship short. After Rollback on
                                                // the order's connection, CurSqlTexts runs as one
                                                // ExecSQLS batch on DBNo. It holds the earlier
                                                // shortage delete, any shortage rows and flags, the
                                                // reset of the order to ustatus '0', and a log
                                                // entry.
                                                odbcConnEx.Rollback();
                                                string strsql_hd = string.Empty;
                                                sql = " update so_orderpool_h set ustatus='0',bhstatus ='N',sjflag ='N' where  hdcode='" + pickcode + "' and warehousecode ='" + p_warehousecode + "'";
                                                strsql_hd = string.Format(sql);
                                                CurSqlTexts.Add(strsql_hd);
                                                strsql_hd = GetOrderOpationSQL(pickcode, "出库订单", "任务汇总(" + GetButtonName(IsForce) + "),有缺货", UserID, p_warehousecode);
                                                CurSqlTexts.Add(strsql_hd);

                                                // If the batch fails, the lock is released and the
                                                // statements that set the status are logged.
                                                // Otherwise the order gets a message asking for
                                                // stock to be topped up before summarising again.
                                                string[] finalResult = _WMSService.ExecSQLS(CurSqlTexts.ToArray(), DBNo);

                                                if (finalResult[0] != "0")
                                                {
                                                    SetLock(p_warehousecode, false, DBNo);
                                                    rtn[0] = "-1";
                                                    rtn[1] = "汇总失败";
                                                    string l_log_msg = "订单:" + pickcode + "有缺货，" + GetButtonName(IsForce) + "，不允许差异出库,回改状态失败\r\n错误信息:" + finalResult[1] + "\r\nsql语句:" + strsql_hd;
                                                    InLog("汇总失败", l_log_msg, UserID, DBNo);
                                                    return rtn;

                                                }
                                                {
                                                    rtnMsg = new ErrorMessage();
                                                    rtnMsg.ErrType = pickcode;
                                                    rtnMsg.ErrMsg = "该订单不允许差异出库，且库内没有足够的可用库存，请补足库存后再进行汇总";
                                                    rtnList.Add(rtnMsg);
                                                }
                                            }

                                            else if (isfhcy == "Y" && IsForce == "2")//强制汇总
                                            {

                                                trace = "更新wh_pick..";
                                                // SQL Server's SET LOCK_TIMEOUT takes milliseconds,
                                                // so later statements on this session wait a long
                                                // time for locks instead of failing quickly.
                                                odbcConnEx.commandText = "SET LOCK_TIMEOUT 10000000";
                                                odbcConnEx.ExecuteScalar();

                                                // In forced mode the order is closed as 'H' even
                                                // though some lines are short, and a message tells
                                                // the user that part of it was not summarised.
                                                string strsql_hd1 = " update so_orderpool_h set ustatus='H',bhstatus ='N',sjflag = 'N' where  hdcode='" + pickcode + "' and warehousecode ='" + p_warehousecode + "' ";
                                                odbcConnEx.commandText = strsql_hd1;
                                                odbcConnEx.ExecuteScalar();
                                                odbcConnEx.commandText = GetOrderOpationSQL(pickcode, "出库订单", "任务汇总（" + GetButtonName(IsForce) + "）,有缺货", UserID, p_warehousecode);
                                                odbcConnEx.ExecuteScalar();

                                                {
                                                    rtnMsg = new ErrorMessage();
                                                    rtnMsg.ErrType = pickcode;
                                                    rtnMsg.ErrMsg = "该订单有部分商品因库存不足未全部汇总";
                                                    rtnList.Add(rtnMsg);
                                                }
                                                odbcConnEx.Commit();

                                            }
                                            else if (isfhcy == "Y" && IsForce == "0")//差异出库
                                            {
                                                trace = "更新wh_pick..";
                                                odbcConnEx.commandText = "SET LOCK_TIMEOUT 10000000";
                                                odbcConnEx.ExecuteScalar();
                                                // In mode "0" the order becomes 'H' only when no
                                                // line is still open. Otherwise the second update
                                                // sets it to '1', so it can be summarised again
                                                // later.
                                                string strsql_hd1 = " update so_orderpool_h set ustatus='H',bhstatus ='N',sjflag = 'N' where  hdcode='" + pickcode + "' and warehousecode ='" + p_warehousecode + "' and not exists (select hdcode from so_orderpool_b where hdcode = so_orderpool_h.hdcode and ordernum - isnull(picknum,0) > 0)";
                                                odbcConnEx.commandText = strsql_hd1;
                                                odbcConnEx.ExecuteScalar();

                                                string strsql_hd2 = " update so_orderpool_h set ustatus='1',bhstatus ='N',sjflag = 'N' where  hdcode='" + pickcode + "' and warehousecode ='" + p_warehousecode + "' and exists (select hdcode from so_orderpool_b where hdcode = so_orderpool_h.hdcode and ordernum - isnull(picknum,0) > 0)";
                                                odbcConnEx.commandText = strsql_hd2;
                                                odbcConnEx.ExecuteScalar();


                                                // Clears the line flags and shortage quantities on
                                                // every line of the order, because the order is
                                                // being allowed to ship with what was allocated.
                                                odbcConnEx.commandText = "update so_orderpool_b set sjflag='',shortnum=0 where hdcode='" + pickcode + "'";
                                                odbcConnEx.ExecuteScalar();

                                                odbcConnEx.commandText = GetOrderOpationSQL(pickcode, "出库订单", "任务汇总(" + GetButtonName(IsForce) + "),有缺货", UserID, p_warehousecode);
                                                odbcConnEx.ExecuteScalar();

                                                odbcConnEx.Commit();
                                                {
                                                    rtnMsg = new ErrorMessage();
                                                    rtnMsg.ErrType = pickcode;
                                                    rtnMsg.ErrMsg = "该订单有部分商品因库存不足未全部汇总";
                                                    rtnList.Add(rtnMsg);
                                                }
                                            }
                                        }
                                        else if (isZFHZ == 1 && ishasTask == 0 && isnoReceive == 1) //无可用库，仅有待上架 or 分配异常 or 冻结库存
                                        {
                                            // Nothing could be replenished, but stock is waiting
                                            // for put-away, receipt or unfreezing. The order is
                                            // reset to ustatus '0' with sjflag 'Y', together with
                                            // the queued statements, through ExecSQLS after the
                                            // rollback.
                                            odbcConnEx.Rollback();
                                            string strsql_var = string.Empty;
                                            string strsql_hd = string.Empty;
                                            sql = " update so_orderpool_h set ustatus='0',bhstatus ='N',sjflag ='Y' where  hdcode='" + pickcode + "' and warehousecode ='" + p_warehousecode + "'";
                                            strsql_hd = string.Format(sql);
                                            CurSqlTexts.Add(strsql_hd);
                                            strsql_var = strsql_var + strsql_hd + ";\r\n";
                                            strsql_hd = GetOrderOpationSQL(pickcode, "出库订单", "任务汇总(" + GetButtonName(IsForce) + "),有待上架", UserID, p_warehousecode);
                                            CurSqlTexts.Add(strsql_hd);
                                            strsql_var = strsql_var + strsql_hd + ";\r\n";

                                            string[] finalResult = _WMSService.ExecSQLS(CurSqlTexts.ToArray(), DBNo);

                                            if (finalResult[0] != "0")
                                            {
                                                SetLock(p_warehousecode, false, DBNo);
                                                rtn[0] = "-1";
                                                rtn[1] = "汇总失败";
                                                string l_log_msg = "订单:" + pickcode + "无补货，有待上架," + GetButtonName(IsForce) + " 生成补货单品失败\r\n错误信息:" + finalResult[1] + "\r\nsql语句:" + strsql_var;
                                                InLog("汇总失败", l_log_msg, UserID, DBNo);
                                                return rtn;
                                            }
                                            {
                                                rtnMsg = new ErrorMessage();
                                                rtnMsg.ErrType = pickcode;
                                                rtnMsg.ErrMsg = "该订单部分产品有待上架的收货信息，请上架后再汇总";
                                                rtnList.Add(rtnMsg);
                                            }
                                        }
                                        else
                                        {

                                            // Reached only when every line was fully allocated.
                                            // The order becomes 'H' once no line is open, its
                                            // lines' flags are cleared, the success entry is
                                            // logged, and the transaction is committed.
                                            if (ishasTask == 0 && isnoReceive == 0)
                                            {
                                                trace = "更新wh_pick..";
                                                odbcConnEx.commandText = "SET LOCK_TIMEOUT 10000000";
                                                odbcConnEx.ExecuteScalar();

                                                string strsql_hd = " update so_orderpool_h set ustatus='H',bhstatus ='N',sjflag = 'N' where  hdcode='" + pickcode + "' and warehousecode ='" + p_warehousecode + "' and not exists (select hdcode from so_orderpool_b where hdcode = so_orderpool_h.hdcode and ordernum - isnull(picknum,0) > 0)";
                                                odbcConnEx.commandText = strsql_hd;
                                                odbcConnEx.ExecuteScalar();

                                                odbcConnEx.commandText = "update so_orderpool_b set sjflag='',shortnum=0 where hdcode='" + pickcode + "'";
                                                odbcConnEx.ExecuteScalar();

                                                odbcConnEx.commandText = GetOrderOpationSQL(pickcode, "出库订单", "任务汇总(" + GetButtonName(IsForce) + "),成功", UserID, p_warehousecode);
                                                odbcConnEx.ExecuteScalar();


                                                odbcConnEx.Commit();
                                            }
                                            if (ishasTask == 1 && isnoReceive == 0)  //无可用库，可用于补货，无待上架
                                            {
                                                // Replenishment can cover the shortage. The order is
                                                // reset to ustatus '0' with bhstatus 'Y', and the
                                                // replay of CurSqlTexts writes the queued
                                                // replenishment requests, which the replenishment
                                                // step after the loop turns into tasks.
                                                odbcConnEx.Rollback();
                                                string strsql_var = string.Empty;
                                                string strsql_hd = string.Empty;
                                                sql = " update so_orderpool_h set ustatus='0',bhstatus ='Y',sjflag = 'N' where  hdcode='" + pickcode + "' and warehousecode ='" + p_warehousecode + "'";
                                                strsql_hd = string.Format(sql);
                                                CurSqlTexts.Add(strsql_hd);
                                                strsql_var = strsql_var + strsql_hd + ";\r\n";
                                                strsql_hd = GetOrderOpationSQL(pickcode, "出库订单", "任务汇总(" + GetButtonName(IsForce) + "),需补货", UserID, p_warehousecode);
                                                CurSqlTexts.Add(strsql_hd);
                                                strsql_var = strsql_var + strsql_hd + ";\r\n";


                                                string[] finalResult = _WMSService.ExecSQLS(CurSqlTexts.ToArray(), DBNo);

                                                if (finalResult[0] != "0")
                                                {
                                                    SetLock(p_warehousecode, false, DBNo);
                                                    rtn[0] = "-1";
                                                    rtn[1] = "汇总失败";
                                                    string l_log_msg = "订单:" + pickcode + "有补货 无待上架 生成补货单品失败\r\n错误信息:" + finalResult[1] + "\r\nsql语句:" + strsql_var;
                                                    InLog("汇总失败", l_log_msg, UserID, DBNo);
                                                    return rtn;
                                                }
                                                {
                                                    rtnMsg = new ErrorMessage();
                                                    rtnMsg.ErrType = pickcode;
                                                    rtnMsg.ErrMsg = "该订单有补货任务，请先完成补货后再进行汇总";
                                                    rtnList.Add(rtnMsg);
                                                }

                                            }
                                            if (ishasTask == 1 && isnoReceive == 1)  //提示 有补货 且 有待上架
                                            {
                                                // Both replenishment and waiting stock apply. The
                                                // order is reset with bhstatus and sjflag both 'Y',
                                                // so that both conditions are shown to the user.
                                                odbcConnEx.Rollback();
                                                string strsql_var = string.Empty;
                                                string strsql_hd = string.Empty;
                                                sql = " update so_orderpool_h set ustatus='0',bhstatus ='Y',sjflag ='Y' where  hdcode='" + pickcode + "' and warehousecode ='" + p_warehousecode + "'";
                                                strsql_hd = string.Format(sql);
                                                CurSqlTexts.Add(strsql_hd);
                                                strsql_var = strsql_var + strsql_hd + ";\r\n";
                                                strsql_hd = GetOrderOpationSQL(pickcode, "出库订单", "任务汇总(" + GetButtonName(IsForce) + "),有待上架且需补货", UserID, p_warehousecode);
                                                CurSqlTexts.Add(strsql_hd);
                                                strsql_var = strsql_var + strsql_hd + ";\r\n";


                                                string[] finalResult = _WMSService.ExecSQLS(CurSqlTexts.ToArray(), DBNo);

                                                if (finalResult[0] != "0")
                                                {
                                                    SetLock(p_warehousecode, false, DBNo);
                                                    rtn[0] = "-1";
                                                    rtn[1] = "汇总失败";
                                                    string l_log_msg = "订单:" + pickcode + "有补货 有待上架 修改orderpool_h的补货、待上架状态失败\r\n错误信息:" + finalResult[1] + "\r\nsql语句:" + strsql_var;
                                                    InLog("汇总失败", l_log_msg, UserID, DBNo);
                                                    return rtn;
                                                }
                                                {
                                                    rtnMsg = new ErrorMessage();
                                                    rtnMsg.ErrType = pickcode;
                                                    rtnMsg.ErrMsg = "该订单有商品品存在待上架的收货信息和补货任务，请先全部完成后再进行汇总";
                                                    rtnList.Add(rtnMsg);
                                                }

                                            }
                                        }
                                        #endregion
                                    }
                                    catch (Exception ex)
                                    {

                                        // Any exception while handling one order ends the whole
                                        // run. The error is logged with its position in this file,
                                        // the lock is released, and the order's connection is
                                        // rolled back.
                                        rtn[0] = "-1";
                                        rtn[1] = "汇总失败";
                                        InLog("任务汇总 汇总失败1", getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, "", DBNo);
                                        SetLock(p_warehousecode, false, DBNo);
                                        odbcConnEx.Rollback();
                                        return rtn;

                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                // Catches failures outside the per-order handling, such as the
                                // order query. The lock is released and the error is logged.
                                SetLock(p_warehousecode, false, DBNo);
                                rtn[0] = "-1";
                                rtn[1] = "汇总失败";
                                InLog("任务汇总 汇总失败2", GetButtonName(IsForce) + "\r\n" + getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, "", DBNo);
                                return rtn;
                            }
                        }
                    }
                }
                // The lock is released before replenishment starts, so the steps below run with
                // the warehouse unlocked.
                SetLock(p_warehousecode, false, DBNo);

                #region 生成补货
                // Builds replenishment orders for the warehouse from the requests queued above.
                // "X" means [1] is a JSON list of ErrorMessage, which is merged into rtnList. Any
                // other non-"0" result becomes a single message. rtn now holds this call's result
                // and is returned as it is when no message was collected.
                rtn = new 订单补货.create_replenish_order().DoHZ(p_warehousecode, "", "0", UserID, DBNo, Language);
                if (rtn[0] == "X")
                {
                    var tempRtnLis = JsonConvert.DeserializeObject<List<ErrorMessage>>(rtn[1]);
                    foreach (var item in tempRtnLis)
                    {
                        rtnList.Add(item);
                    }
                }
                else if (rtn[0] != "0")
                {
                    rtnMsg = new ErrorMessage()
                    {
                        ErrType = "生成补货任务失败,请重新汇总任务",
                        ErrMsg = rtn[1]
                    };

                    rtnList.Add(rtnMsg);
                }
                #endregion

                #region 自动启动补货
                // s025 still holds the value from the last detail line that reached the strategy
                // lookup. If no line got that far it is empty, and no move task is started.
                if (s025 == "0")
                {
                    WmsImpl wmsImpl = new WmsImpl();
                    var tempRtn = wmsImpl.Start_MoveTask(p_warehousecode, "", UserID, 0, "0", "1", DBNo, Language);
                    if (tempRtn[0] != "0")
                    {
                        rtnMsg = new ErrorMessage()
                        {
                            ErrType = "自动启动补货任务失败,请尝试手动启动",
                            ErrMsg = tempRtn[1]
                        };
                        rtnList.Add(rtnMsg);
                    }
                }
                #endregion

                #region 补货生成后，汇总提示信息
                // Any collected message turns the whole result into "A" with the JSON list, even
                // though the orders without messages were summarised normally.
                if (rtnList.Count > 0)
                {
                    SetLock(p_warehousecode, false, DBNo);
                    rtn[0] = "A";
                    rtn[1] = ToJsonConvert(rtnList);
                    return rtn;
                }

                #endregion
            }
            catch (Exception ex)
            {
                // The outer handler logs the error and releases the lock. rtn is then returned
                // with "-1".
                SetLock(p_warehousecode, false, DBNo);
                rtn[0] = "-1";
                rtn[1] = "汇总失败";
                InLog("任务汇总 汇总失败3", GetButtonName(IsForce) + "\r\n" + getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, "", DBNo);
            }
            return rtn;
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string SqlValue(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal: a'b
            // becomes a''b. A null value is returned as null.
            return value == null ? value : value.Replace("'", "''");
        }

        #region 获取下一阶段单号
        /// <summary>
        /// 获取汇总时的出库单波次号
        /// </summary>
        /// <returns></returns>
        public string[] GetGather_Waveno(string DBNo)
        {
            string[] rtn = new string[2];

            string ordercode = string.Empty;

            string orderdate = string.Empty;
            string pickcode = string.Empty;
            string shortcode = string.Empty;
            // Reads today's date as yyyymmdd and today's highest gather_waveno from both WH_PICK
            // and WH_PICK_SHORT in one row. SYSOBJECTS with top 1 only provides a single row to
            // select these values from.
            string sql = "select top 1 CONVERT(varchar(10),GETDATE(),112),"
                + "(select top 1 gather_waveno from WH_PICK where hzdate = convert(varchar(10),getdate(),120) order by gather_waveno desc),"
                + "(select top 1 gather_waveno from WH_PICK_SHORT where hzdate = convert(varchar(10),getdate(),120) order by gather_waveno desc)"
                + " from SYSOBJECTS";

            string[,] retdt = _WMSService._QueryData(sql, DBNo);
            if (retdt[0, 0] == "0")
            {
                orderdate = retdt[1, 0];
                pickcode = retdt[1, 1] != string.Empty ? retdt[1, 1] : "0";
                shortcode = retdt[1, 2] != string.Empty ? retdt[1, 2] : "0";
            }
            else if (retdt[0, 0] == "-1")
            {
                rtn[0] = "-1";
                rtn[1] = "校检拣选信息表汇总波次号出错:" + retdt[0, 1];
                return rtn;
            }

            // The two codes are compared as strings, and the larger one is continued so that wave
            // numbers never repeat across the two tables. A missing code is replaced by "0".
            int cur = shortcode.CompareTo(pickcode);
            if (cur > 0)
            {
                pickcode = shortcode;
            }


            // With no wave yet today the code is the date plus "0001".
            if (pickcode == "0")
            {
                ordercode = orderdate + "0001";
            }
            else
            {
                // Takes the four characters after the 8-character date prefix and adds 10001, then
                // drops the leading digit to keep four zero-padded digits. Example: suffix 0041
                // gives 10042, then "0042". A suffix of 9999 gives 20000, which becomes "0000".
                int cc = Convert.ToInt32(pickcode.Substring(8, 4));
                cc += 10001;
                pickcode = Convert.ToString(cc);
                ordercode = orderdate + pickcode.Substring(1, 4);

            }
            rtn[0] = "0";
            rtn[1] = ordercode;
            return rtn;
        }

        #endregion

        #region 判断订单内该商品的批次控制方式

        /// <summary>
        /// 判断订单内该商品的批次控制方式
        /// </summary>
        /// <returns></returns>
        public string[] CheckBillTypeCtrl(string custCode, string ownercode, string invCode, string billtype, string DBNo, string Language)
        {
            // Returns [0] status, [1] an extra wh_stock expiry condition, [2] the day count or
            // rate and [3] the control type. An empty bill type always goes to CheckOutDay.
            // Otherwise the bill type's ctrflag decides.
            string[] rtn = new string[4];

            string sqlwhere = string.Empty;


            string sql;
            //判断是否属于订单种类控制
            if (billtype == string.Empty)
            {

                rtn = CheckOutDay(custCode, ownercode, invCode, billtype, DBNo, Language);
                return rtn;

            }
            else
            {

                // Only sale bill types ('S' or 'T') are looked up. A missing ctrflag counts as
                // 'N'.
                sql = "select isnull(ctrflag,'N') from bd_billtype_b aa where aa.billid='" + billtype + "' and billtype in('S','T') ";
                string[,] strvalue1 = _WMSService._QueryData(sql, DBNo);


                // ctrflag 'Y' applies expiry control. Any other value falls through to a success
                // result with an empty filter and empty [2] and [3].
                if (strvalue1[0, 0] == "0")//按订单类型控制批号
                {

                    if (strvalue1[1, 0].Equals("Y"))
                    {
                        rtn = CheckOutDay(custCode, ownercode, invCode, billtype, DBNo, Language);
                        return rtn;
                    }

                }
                else
                {
                    if (strvalue1[0, 0] == "-1")
                    {
                        rtn[0] = "-1";
                        rtn[1] = "汇总失败,校检单据批号效期策略失败:" + strvalue1[0, 1];
                        return rtn;

                    }
                    else
                    {
                        // A bill type with no matching row returns "1" with a readable message,
                        // and DoHZ passes that result back to its caller unchanged.
                        rtn[0] = "1";
                        rtn[1] = GetPointInfo("Public_OrderTypeIsDateNotExist", Language, DBNo);
                        return rtn;
                    }

                }
            }
            rtn[0] = "0";
            rtn[1] = "";
            rtn[2] = "";
            rtn[3] = "";
            return rtn;

        }
        #endregion

        #region 判断是否为销售出库
        /// <summary>
        /// Builds the expiry condition that stock must meet for this customer and item. A shelf
        /// life (qualitydaynum) of 0 or less returns "0" with an empty filter, daynum "20" and
        /// ctrtype "0". An empty or non-numeric shelf life makes Convert.ToInt32 throw.
        /// </summary>
        public string[] CheckOutDay(string custCode, string ownercode, string invCode, string billtype, string DBNo, string Language)
        {
            string[] rtn = new string[4];
            string sqlwhere = string.Empty;

            // The shelf life comes from inventoryProperty, so the item's properties must have been
            // loaded for this item before this method is called.
            string qualitydaynum = _pf.GetDictionaryValue(inventoryProperty, "qualitydaynum");//商品保质期

            // Defaults are used only if no rule below sets them. The normal-customer path can
            // return daynum "20" when neither an item-specific nor a generic rate row exists.
            string daynum = "20";
            string ctrtype = "10";
            string smallcategory = "", brandcode = "", strcustomertype = "", taskgroupcode = "";
            string sql = string.Empty;

            if (Convert.ToInt32(qualitydaynum) > 0)//只有商品保质期大于0 才能启用效期控制
            {
                string sqlx = "";



                // Small category and brand are read for the lookups by category and brand below.
                // If the item has no row, both stay empty.
                sqlx = "select isnull(smallcategory,''),isnull(brandcode,'')  from bd_inventoryinfo where invcode = '" + invCode + "'";
                string[,] strvaluex = _WMSService._QueryData(sqlx, DBNo);
                if (strvaluex[0, 0] == "0")
                {
                    smallcategory = strvaluex[1, 0];
                    brandcode = strvaluex[1, 1];
                }
                else if (strvaluex[0, 0] == "-1")
                {
                    rtn[0] = "-1";
                    rtn[1] = "汇总失败";
                    InLog("任务汇总，检测效期控制失败", ",查询单品对应品牌、品类出错,错误信息:" + strvaluex[0, 1] + "\r\nSQL语句:" + sqlx, "", DBNo);
                    return rtn;
                }

                #region 获取任务组信息
                string[,] result;
                // The customer's task group serves as the fallback key when no customer-specific
                // rule exists. Without a row it stays empty.
                string taskgroupcode_sql = "select rwgroupcode from bd_taskgrouptocust where custcode = '" + custCode + "' and warehousecode ='" + p_warehousecode + "'";
                result = _WMSService._QueryData(taskgroupcode_sql, DBNo);
                if (result[0, 0] == "0")
                {
                    taskgroupcode = result[1, 0];
                }
                else if (result[0, 0] == "-1")
                {
                    rtn[0] = "-1";
                    rtn[1] = "汇总失败";
                    InLog("任务汇总，查询客户对应客户效期任务组出错", "错误信息:" + result[0, 1] + "\r\nSQL语句:" + taskgroupcode_sql, "", DBNo);
                    return rtn;
                }
                #endregion



                #region 获取客户类型
                // The customer type picks the rule family. A missing customer property row stops
                // with "-1" and a readable message, and DoHZ replaces that message with its
                // generic failure text.
                string custtype_sql = "select mtype from bd_customer_property where custcode = '" + custCode + "' and warehousecode ='" + p_warehousecode + "'";
                string[,] strvalue0 = _WMSService._QueryData(custtype_sql, DBNo);
                if (strvalue0[0, 0] == "0")
                {
                    strcustomertype = strvalue0[1, 0];
                }
                else if (strvalue0[0, 0] == "1")
                {
                    rtn[0] = "-1";
                    rtn[1] = "客户" + custCode + "未维护物流属性";
                    return rtn;
                }
                else
                {
                    rtn[0] = "-1";
                    rtn[1] = "汇总失败,查询客户类型出错:" + strvalue0[0, 1];
                    InLog("任务汇总，查询客户类型出错", "错误信息:" + strvalue0[0, 1] + "\r\nSQL语句:" + custtype_sql, "", DBNo);
                    return rtn;

                }
                #endregion

                #region 根据客户类型查找出库天数等信息
                // Customers of type "1" go through a cascade of BD_CUSTOMEROUTDAY lookups from
                // most to least specific: customer and item, customer with category and brand,
                // customer with category, customer alone, and then the same four keys by task
                // group. The first hit wins, and only its first row by ctrtype order is used.
                if (strcustomertype.Equals("1"))//如果该客户是医药客户，策略触发判定
                {
                    #region 该客户商品,获取该客户该商品的控制方式和出库天数
                    sql = "select top 1 daysnum,ctrtype from BD_CUSTOMEROUTDAY aa where  isnull(custcode,'') = '" + custCode + "' and isnull(categorycode,'')='" + invCode + "'  and aa.warehouseCode = '" + p_warehousecode + "' order by ctrtype";




                    string[,] strvalue1 = _WMSService._QueryData(sql, DBNo);
                    if (strvalue1[0, 0] == "0")
                    {
                        daynum = strvalue1[1, 0];
                        ctrtype = strvalue1[1, 1];

                        if (ctrtype == "1")
                        {
                            // Control type "1" requires expiry later than today plus daynum days.
                            // Example: daynum 30 keeps only stock that expires more than 30 days
                            // from now.
                            sqlwhere = sqlwhere + " and (wh_stock.expirydate>CONVERT(varchar(10), DATEADD(day," + daynum + " ,GETDATE() ) , 120 ))";
                        }
                        else
                        {
                            // Any other control type treats daynum as a percentage of shelf life.
                            // Example: shelf life 365 and daynum 20 require more than 73 days left
                            // before expiry.
                            sqlwhere = sqlwhere + " and  ( datediff(day,CONVERT(varchar(10), GETDATE(), 120),wh_stock.expirydate)  > (" + qualitydaynum + " * " + daynum + "/100.00 ) )";

                        }
                        rtn[0] = "0";
                        rtn[1] = sqlwhere;
                        rtn[2] = daynum;
                        rtn[3] = ctrtype;
                        return rtn;
                    }
                    else if (strvalue1[0, 0] == "-1")
                    {
                        rtn[0] = "-1";
                        rtn[1] = "汇总失败";
                        InLog("任务汇总，校检客户商品出库效期控制出错", "错误信息:" + strvalue1[0, 1] + "\r\nSQL语句:" + sql, "", DBNo);
                        return rtn;
                    }
                    else if (strvalue1[0, 0] == "1")
                    {
                        #region 该客户该品牌该品类获取该客户物流属性的控制方式和出库天数
                        // Second level: a rule for this customer with the item's small category
                        // and brand and no item code.
                        sql = "select daysnum,ctrtype from BD_CUSTOMEROUTDAY aa where   isnull(custcode,'') = '" + custCode + "' and  isnull(smallcatecode,'') ='" + smallcategory + "' and  isnull(brandcode,'') ='" + brandcode + "'  and isnull(categorycode,'')=''  and aa.warehouseCode = '" + p_warehousecode + "' order by ctrtype";




                        string[,] strvalue2 = _WMSService._QueryData(sql, DBNo);
                        if (strvalue2[0, 0] == "0")
                        {
                            daynum = strvalue2[1, 0];
                            ctrtype = strvalue2[1, 1];
                            if (ctrtype == "1")
                            {
                                sqlwhere = sqlwhere + " and (wh_stock.expirydate>CONVERT(varchar(10), DATEADD(day," + daynum + " ,GETDATE() ) , 120 ))";
                            }
                            else
                            {
                                sqlwhere = sqlwhere + " and  ( datediff(day,CONVERT(varchar(10), GETDATE(), 120),wh_stock.expirydate)  > (" + qualitydaynum + " * " + daynum + "/100.00 ) )";

                            }
                            rtn[0] = "0";
                            rtn[1] = sqlwhere;
                            rtn[2] = daynum;
                            rtn[3] = ctrtype;
                            return rtn;
                        }
                        else if (strvalue2[0, 0] == "-1")
                        {
                            rtn[0] = "-1";
                            rtn[1] = "汇总失败,校检客户品类品牌出库效期控制出错:" + strvalue2[0, 1];
                            InLog("任务汇总，校检客户品类品牌出库效期控制出错", "错误信息:" + strvalue2[0, 1] + "\r\nSQL语句:" + sql, "", DBNo);
                            return rtn;
                        }
                        else if (strvalue2[0, 0] == "1")
                        {
                            #region 该客户该品类获取该客户物流属性的控制方式和出库天数
                            // Third level: a rule for this customer and small category, with brand
                            // and item left blank.
                            sql = "select daysnum,ctrtype from BD_CUSTOMEROUTDAY aa where  isnull(custcode,'')='" + custCode + "' and  isnull(smallcatecode,'') ='" + smallcategory + "' and  isnull(brandcode,'') ='' and isnull(categorycode,'') ='' and aa.warehouseCode = '" + p_warehousecode + "' order by ctrtype ";




                            string[,] strvalue3 = _WMSService._QueryData(sql, DBNo);
                            if (strvalue3[0, 0] == "0")
                            {
                                daynum = strvalue3[1, 0];
                                ctrtype = strvalue3[1, 1];
                                if (ctrtype == "1")
                                {
                                    sqlwhere = sqlwhere + " and (wh_stock.expirydate>CONVERT(varchar(10), DATEADD(day," + daynum + " ,GETDATE() ) , 120 ))";
                                }
                                else
                                {
                                    sqlwhere = sqlwhere + " and  ( datediff(day,CONVERT(varchar(10), GETDATE(), 120),wh_stock.expirydate)  > (" + qualitydaynum + " * " + daynum + "/100.00 ) )";

                                }
                                rtn[0] = "0";
                                rtn[1] = sqlwhere;
                                rtn[2] = daynum;
                                rtn[3] = ctrtype;
                                return rtn;
                            }
                            else if (strvalue3[0, 0] == "-1")
                            {
                                rtn[0] = "-1";
                                rtn[1] = "汇总失败";
                                InLog("任务汇总，校检客户品类出库效期控制出错", "错误信息:" + strvalue3[0, 1] + "\r\nSQL语句:" + sql, "", DBNo);
                                return rtn;
                            }
                            else if (strvalue3[0, 0] == "1")
                            {
                                #region 该客户获取该客户物流属性的控制方式和出库天数
                                // Fourth level: a rule for the customer alone, with every
                                // item-related key blank.
                                sql = "select daysnum,ctrtype from BD_CUSTOMEROUTDAY aa where  isnull(custcode,'')='" + custCode + "' and isnull(categorycode,'') =''  and isnull(smallcatecode,'') ='' and  isnull(brandcode,'') =''  and  aa.warehouseCode = '" + p_warehousecode + "' order by ctrtype";



                                string[,] strvalue4 = _WMSService._QueryData(sql, DBNo);
                                if (strvalue4[0, 0] == "0")
                                {
                                    daynum = strvalue4[1, 0];
                                    ctrtype = strvalue4[1, 1];
                                    if (ctrtype == "1")
                                    {
                                        sqlwhere = sqlwhere + " and (wh_stock.expirydate>CONVERT(varchar(10), DATEADD(day," + daynum + " ,GETDATE() ) , 120 ))";
                                    }
                                    else
                                    {
                                        sqlwhere = sqlwhere + " and  ( datediff(day,CONVERT(varchar(10), GETDATE(), 120),wh_stock.expirydate)  > (" + qualitydaynum + " * " + daynum + "/100.00 ) )";

                                    }
                                    rtn[0] = "0";
                                    rtn[1] = sqlwhere;
                                    rtn[2] = daynum;
                                    rtn[3] = ctrtype;
                                    return rtn;
                                }
                                else if (strvalue4[0, 0] == "-1")
                                {
                                    rtn[0] = "-1";
                                    rtn[1] = "汇总失败";
                                    InLog("任务汇总，校检客户出库效期控制出错", "错误信息:" + strvalue4[0, 1] + "\r\nSQL语句:" + sql, "", DBNo);
                                    return rtn;
                                }
                                else if (strvalue4[0, 0] == "1")
                                {
                                    #region 该任务组该商品,获取该任务组该商品的控制方式和出库天数
                                    // From here the rules are keyed by task group, with the
                                    // customer left blank. The same item, category-and-brand,
                                    // category and group-wide order is applied.
                                    sql = "select daysnum,ctrtype from BD_CUSTOMEROUTDAY aa where   isnull(taskgroupcode,'') = '" + taskgroupcode + "' and  isnull(custcode,'')='' and isnull(categorycode,'')='" + invCode + "'  and aa.warehouseCode = '" + p_warehousecode + "' order by ctrtype";




                                    string[,] strvalue11 = _WMSService._QueryData(sql, DBNo);
                                    if (strvalue11[0, 0] == "0")
                                    {
                                        daynum = strvalue11[1, 0];
                                        ctrtype = strvalue11[1, 1];

                                        if (ctrtype == "1")
                                        {
                                            sqlwhere = sqlwhere + " and (wh_stock.expirydate>CONVERT(varchar(10), DATEADD(day," + daynum + " ,GETDATE() ) , 120 ))";
                                        }
                                        else
                                        {
                                            sqlwhere = sqlwhere + " and  ( datediff(day,CONVERT(varchar(10), GETDATE(), 120),wh_stock.expirydate)  > (" + qualitydaynum + " * " + daynum + "/100.00 ) )";

                                        }
                                        rtn[0] = "0";
                                        rtn[1] = sqlwhere;
                                        rtn[2] = daynum;
                                        rtn[3] = ctrtype;
                                        return rtn;
                                    }
                                    else if (strvalue11[0, 0] == "-1")
                                    {
                                        rtn[0] = "-1";
                                        rtn[1] = "汇总失败";
                                        InLog("任务汇总，校检客户效期任务组商品出库效期控制出错", "错误信息:" + strvalue11[0, 1] + "\r\nSQL语句:" + sql, "", DBNo);
                                        return rtn;
                                    }
                                    else if (strvalue11[0, 0] == "1")
                                    {
                                        #region 该任务组该品牌该品类获取该客户物流属性的控制方式和出库天数
                                        // Task-group rule for the item's small category and brand.
                                        sql = "select daysnum,ctrtype from BD_CUSTOMEROUTDAY aa where isnull(taskgroupcode,'') = '" + taskgroupcode + "' and  isnull(custcode,'')='' and  isnull(smallcatecode,'') ='" + smallcategory + "' and  isnull(brandcode,'') ='" + brandcode + "'  and isnull(categorycode,'')=''  and aa.warehouseCode = '" + p_warehousecode + "' order by ctrtype";



                                        string[,] strvalue5 = _WMSService._QueryData(sql, DBNo);
                                        if (strvalue5[0, 0] == "0")
                                        {
                                            daynum = strvalue5[1, 0];
                                            ctrtype = strvalue5[1, 1];
                                            if (ctrtype == "1")
                                            {
                                                sqlwhere = sqlwhere + " and (wh_stock.expirydate>CONVERT(varchar(10), DATEADD(day," + daynum + " ,GETDATE() ) , 120 ))";
                                            }
                                            else
                                            {
                                                sqlwhere = sqlwhere + " and  ( datediff(day,CONVERT(varchar(10), GETDATE(), 120),wh_stock.expirydate)  > (" + qualitydaynum + " * " + daynum + "/100.00 ) )";

                                            }
                                            rtn[0] = "0";
                                            rtn[1] = sqlwhere;
                                            rtn[2] = daynum;
                                            rtn[3] = ctrtype;
                                            return rtn;
                                        }
                                        else if (strvalue5[0, 0] == "-1")
                                        {
                                            rtn[0] = "-1";
                                            rtn[1] = "汇总失败";
                                            InLog("任务汇总，校检客户效期任务组品类品牌出库效期控制出错", "错误信息:" + strvalue5[0, 1] + "\r\nSQL语句:" + sql, "", DBNo);
                                            return rtn;
                                        }
                                        else if (strvalue5[0, 0] == "1")
                                        {
                                            #region 该任务组该品类获取控制方式和出库天数
                                            // Task-group rule for the small category alone.
                                            sql = "select daysnum,ctrtype from BD_CUSTOMEROUTDAY aa where isnull(taskgroupcode,'') = '" + taskgroupcode + "' and  isnull(custcode,'')='' and  isnull(smallcatecode,'') ='" + smallcategory + "' and  isnull(brandcode,'') ='' and isnull(categorycode,'') ='' and aa.warehouseCode = '" + p_warehousecode + "' order by ctrtype ";



                                            string[,] strvalue6 = _WMSService._QueryData(sql, DBNo);
                                            if (strvalue6[0, 0] == "0")
                                            {
                                                daynum = strvalue6[1, 0];
                                                ctrtype = strvalue6[1, 1];
                                                if (ctrtype == "1")
                                                {
                                                    sqlwhere = sqlwhere + " and (wh_stock.expirydate>CONVERT(varchar(10), DATEADD(day," + daynum + " ,GETDATE() ) , 120 ))";
                                                }
                                                else
                                                {
                                                    sqlwhere = sqlwhere + " and  ( datediff(day,CONVERT(varchar(10), GETDATE(), 120),wh_stock.expirydate)  > (" + qualitydaynum + " * " + daynum + "/100.00 ) )";

                                                }
                                                rtn[0] = "0";
                                                rtn[1] = sqlwhere;
                                                rtn[2] = daynum;
                                                rtn[3] = ctrtype;
                                                return rtn;
                                            }
                                            else if (strvalue6[0, 0] == "-1")
                                            {
                                                rtn[0] = "-1";
                                                rtn[1] = "汇总失败";
                                                InLog("任务汇总，校检客户任务组品类出库效期控制出错", "错误信息:" + strvalue6[0, 1] + "\r\nSQL语句:" + sql, "", DBNo);
                                                return rtn;
                                            }
                                            else if (strvalue6[0, 0] == "1")
                                            {
                                                #region 该任务组获取控制方式和出库天数
                                                // Last level: a rule for the whole task group.
                                                sql = "select daysnum,ctrtype from BD_CUSTOMEROUTDAY aa where isnull(taskgroupcode,'') = '" + taskgroupcode + "' and  isnull(custcode,'')='' and isnull(categorycode,'') =''  and isnull(smallcatecode,'') ='' and  isnull(brandcode,'') =''  and  aa.warehouseCode = '" + p_warehousecode + "' order by ctrtype";



                                                string[,] strvalue7 = _WMSService._QueryData(sql, DBNo);
                                                if (strvalue7[0, 0] == "0")
                                                {
                                                    daynum = strvalue7[1, 0];
                                                    ctrtype = strvalue7[1, 1];
                                                    if (ctrtype == "1")
                                                    {
                                                        sqlwhere = sqlwhere + " and (wh_stock.expirydate>CONVERT(varchar(10), DATEADD(day," + daynum + " ,GETDATE() ) , 120 ))";
                                                    }
                                                    else
                                                    {
                                                        sqlwhere = sqlwhere + " and  ( datediff(day,CONVERT(varchar(10), GETDATE(), 120),wh_stock.expirydate)  > (" + qualitydaynum + " * " + daynum + "/100.00 ) )";

                                                    }
                                                    rtn[0] = "0";
                                                    rtn[1] = sqlwhere;
                                                    rtn[2] = daynum;
                                                    rtn[3] = ctrtype;
                                                    return rtn;
                                                }
                                                else if (strvalue7[0, 0] == "-1")
                                                {
                                                    rtn[0] = "-1";
                                                    rtn[1] = "汇总失败";

                                                    InLog("任务汇总，校检客户任务组出库效期控制出错", "错误信息:" + strvalue7[0, 1] + "\r\nSQL语句:" + sql, "", DBNo);
                                                    return rtn;
                                                }
                                                else if (strvalue7[0, 0] == "1")
                                                {
                                                    // No rule exists at any level, so the run must stop
                                                    // until an outbound ratio is set up for the
                                                    // customer.
                                                    rtn[0] = "-1";
                                                    rtn[1] = "汇总失败,请维护客户【" + custCode + "】的出库比例";
                                                    return rtn;
                                                }
                                                #endregion
                                            }
                                            #endregion
                                        }
                                        #endregion
                                    }
                                    #endregion
                                }
                                #endregion
                            }
                            #endregion
                        }
                        #endregion
                    }
                    #endregion

                }
                else//普通客户,根据客户商品比例判断是否应该进行效期控制
                {
                    #region 获取该客户商品得出库天数

                    // Other customers use a percentage from bd_mtype_ctrdate: the item's own row
                    // if there is one, else the row with an empty item code. If neither exists,
                    // daynum keeps its default of "20".
                    string sql1 = "select rate from bd_mtype_ctrdate where isnull(invcode,'') ='" + invCode + "'";
                    string[,] result1;
                    result1 = _WMSService._QueryData(sql1, DBNo);
                    if (result1[0, 0].Equals("0"))//存在该商品的出库天数
                    {
                        daynum = result1[1, 0];
                    }
                    else if (result1[0, 0].Equals("1"))
                    {
                        string sql2 = "select rate from bd_mtype_ctrdate where isnull(invcode,'') = ''";
                        string[,] result2;
                        result2 = _WMSService._QueryData(sql2, DBNo);
                        if (result2[0, 0].Equals("0"))//取通用的出库比例
                        {
                            daynum = result2[1, 0];
                        }
                        else if (!result2[0, 0].Equals("1"))
                        {
                            rtn[0] = "-1";
                            rtn[1] = "汇总失败";
                            InLog("任务汇总，查询客户类型出库比例", "错误信息:" + result2[0, 1] + "\r\nSQL语句:" + sql2, "", DBNo);
                            return rtn;
                        }

                    }
                    else
                    {
                        rtn[0] = "-1";
                        rtn[1] = "汇总出错,查询客户类型出库比例" + result1[0, 1];
                        InLog("任务汇总，查询客户类型出库比例", "错误信息:" + result1[0, 1] + "\r\nSQL语句:" + sql1, "", DBNo);
                        return rtn;

                    }

                    #endregion

                    // A rate of "0" turns the expiry filter off. Any other rate applies the
                    // percentage-of-shelf-life condition; the returned control type is always "0"
                    // on this path.
                    if (daynum.Equals("0"))
                    {
                    }
                    else
                    {
                        sqlwhere = sqlwhere + " and  (   datediff(day,CONVERT(varchar(10), GETDATE(), 120),wh_stock.expirydate)  > (" + qualitydaynum + " * " + daynum + "/100.00 ) )";

                    }

                }
                #endregion
            }


            rtn[0] = "0";
            rtn[1] = sqlwhere;
            rtn[2] = daynum;
            rtn[3] = "0";
            return rtn;
        }
        #endregion

        /// <summary>
        /// Sums active bookings (flag 'Y', end date today or later) of the item in this warehouse
        /// made by other customers. The order's own customer's bookings are not held back from it.
        /// A NULL or non-numeric sum counts as 0.
        /// </summary>
        public string[] GetSubscribeQty(string custCode, string invCode, string DBNo)
        {

            string[] rtn = new string[2];
            decimal reinstock = 0;

            string sql = "select sum(num) from BD_BOOKSTOCK where warehouseCode = '" + p_warehousecode + "' and  invCode= '" + invCode + "' and flag='Y'  and custCode<>'" + custCode + "' and CONVERT(varchar(10),  enddate , 120) >= CONVERT(varchar(10),GETDATE(),120)";

            string[,] strvalue1 = _WMSService._QueryData(sql, DBNo);
            if (strvalue1[0, 0] == "0")
            {
                // A "1" status, or a NULL from sum over no rows, leaves the value at 0, so a
                // missing booking never blocks the run.
                reinstock = _pf.IsNumber(strvalue1[1, 0]) ? decimal.Parse(strvalue1[1, 0]) : 0;

            }
            else if (strvalue1[0, 0] == "-1")
            {
                rtn[0] = "-1";
                rtn[1] = "汇总失败,校检预约库存信息失败:" + strvalue1[0, 1];
                return rtn;
            }
            rtn[0] = "0";
            rtn[1] = System.Convert.ToString(reinstock);
            return rtn;
        }


        /// <summary>
        /// Reads the item's safety stock in this warehouse. A missing row or a non-numeric value
        /// gives 0, and only a query error returns "-1".
        /// </summary>
        public string[] GetSafetyQty(string invCode, string DBNo)
        {
            string[] rtn = new string[2];
            decimal safenum = 0;

            string sql = "select isnull(safenum,0) from bd_inventory_property where invcode = '" + invCode + "' and warehousecode ='" + p_warehousecode + "'";

            string[,] strvalue1 = _WMSService._QueryData(sql, DBNo);
            if (strvalue1[0, 0] == "0")
            {
                safenum = _pf.IsNumber(strvalue1[1, 0]) ? decimal.Parse(strvalue1[1, 0]) : 0;

            }
            else if (strvalue1[0, 0] == "-1")
            {
                rtn[0] = "-1";
                rtn[1] = "汇总失败,校检安全库存信息失败:" + strvalue1[0, 1];
                return rtn;
            }
            rtn[0] = "0";
            rtn[1] = System.Convert.ToString(safenum);
            return rtn;
        }

        #region  创建出库单匹配库存函数
        /// <summary>
        /// Allocates up to leftnum of one item from matching stock rows and returns "0" with the
        /// quantity it could not place, or "-1" when the stock query fails. For every row used it
        /// adds to wh_stock.tasknum, inserts a wh_pick task, adds to so_orderpool_b.picknum and
        /// records the order in so_order_finish, all on the caller's odbcConnEx.
        /// </summary>
        public string[] CreateTask(
       bool isWhole, //是否生成整托位任务
       OdbcConnEx odbcConnEx,
        OdbcConnection connection,
        decimal leftnum,
        string sqlwhere_stock,
        string invCode,
        decimal package,
        string gather_waveno,
        string pickcode,
        string custCode,
        string billtype,
        string groupcode,
        string shopid,
        string isurgent,
        string mtype,
        string ownercode,
        string sflag,
        string ID,
        string platcode,
        string clflag,
        string deliverycode,
        string inncode,
        string outtype,
        string orderbid,
        string pickcode_new, string DBNo, decimal palletpack, bool IsPallet)
        {
            string[] rtn = new string[2];
            string sql = string.Empty;

            string strsql_count = string.Empty;
            // Without a pallet strategy, s094 "2" limits stock to picktype '0' locations and "3"
            // to picktype '1' locations. With a pallet strategy, the caller chooses picktype
            // through sqlwhere_stock.
            if (s095 == "0")
            {
                if (s094 == "2")
                {
                    sqlwhere_stock += " and isnull(bd_storageinfo.picktype,'0')='0' ";
                }
                if (s094 == "3")
                {
                    sqlwhere_stock += " and isnull(bd_storageinfo.picktype,'0')='1' ";
                }
            }
            // Whole mode uses only locations with ispiece '0'. The pickable quantity per row is
            // rounded down to a multiple of the unit: the pallet quantity when IsPallet is set,
            // otherwise the package size.
            if (isWhole)//如果是整托 让托盘内可以被整除的数据显示出来
            {
                sqlwhere_stock += " and bd_storageinfo.ispiece ='0' ";
                if (IsPallet)
                {
                    // Example: pallet quantity 48, num 130 and tasknum 10 give cast(120/48 as int)
                    // = 2, so realnum is 96. Rows with less than one full pallet free are
                    // excluded.
                    sqlwhere_stock = sqlwhere_stock + " and cast((wh_stock.num-wh_stock.tasknum)/" + palletpack + " as int)>0 ";
                    strsql_count = "cast((wh_stock.num-tasknum )/" + palletpack + " as int )*" + palletpack + " as realnum";

                }
                else
                {
                    sqlwhere_stock = sqlwhere_stock + " and cast((wh_stock.num-wh_stock.tasknum)/" + package + " as int)>0 ";
                    strsql_count = "cast((wh_stock.num-tasknum )/" + package + " as int )*" + package + " as realnum";

                }

            }
            else
            {
                // Piece mode uses only locations with ispiece '1'. It keeps the same rounding to
                // pallets or packages, except in the clflag 'Y' branch below.
                sqlwhere_stock += "and bd_storageinfo.ispiece ='1' ";
                if (IsPallet)
                {
                    sqlwhere_stock = sqlwhere_stock + " and cast((wh_stock.num-wh_stock.tasknum)/" + palletpack + " as int)>0 ";
                    strsql_count = "cast((wh_stock.num-tasknum )/" + palletpack + " as int )*" + palletpack + " as realnum";
                }
                else
                {
                    //零货 clflag = Y 时，按可用数量发货
                    if (clflag == "Y")
                    {
                        // With clflag 'Y', loose pieces are allowed, so realnum is the whole free
                        // quantity (num minus tasknum) instead of a multiple of the package.
                        sqlwhere_stock += " and (wh_stock.num-wh_stock.tasknum) >0 ";
                        strsql_count = "cast(wh_stock.num-tasknum as float)as realnum";

                    }
                    else
                    {
                        sqlwhere_stock = sqlwhere_stock + " and cast((wh_stock.num-wh_stock.tasknum)/" + package + " as int)>0 ";
                        strsql_count = "cast((wh_stock.num-tasknum )/" + package + " as int )*" + package + " as realnum";

                    }
                }
            }

            // Selects matching unfrozen stock rows of the item and owner, with the rounded
            // realnum. The ORDER BY clause starts with warehouseCode, and the sort keys appended
            // below set the actual picking preference.
            sql = "select  wh_stock.id,wh_stock.storagecode,wh_stock.palletcode,wh_stock.producenum," + strsql_count + ",wh_stock.producedate,wh_stock.expirydate,bd_storageinfo.areacode,wh_stock.inbatch,  wh_stock.custCode,bd_storageinfo.storagetype,bd_storageinfo.ispiece,BD_AREAINFO.downorder,BD_STORAGEINFO.toolcode,isnull(wh_stock.producenum_in,'') as producenum_in,isnull(wh_stock.producenum_Pro,'') as producenum_Pro,isnull(wh_stock.producenum_supplier,'') as producenum_supplier,WH_STOCK.erp_warehouseid  from WH_STOCK with (READPAST), BD_STORAGEINFO with (READPAST), BD_AREAINFO with (READPAST)  where WH_STOCK.warehouseCode = BD_STORAGEINFO.warehouseCode and BD_STORAGEINFO.warehouseCode = BD_AREAINFO.warehouseCode  and WH_STOCK.storagecode = BD_STORAGEINFO.storagecode and BD_STORAGEINFO.areacode = BD_AREAINFO.areacode  and wh_stock.warehouseCode='" + p_warehousecode + "' and wh_stock.ownerCode = '" + ownercode + "'  and wh_stock.invCode='" + invCode + "' and isnull(bd_storageinfo.freezestatus,'0')='0' and  isnull(wh_stock.freezestatus,'0')='0'  " + sqlwhere_stock + " order by wh_stock.warehouseCode ";

            // s094 "0" prefers picktype '0' locations first and "1" prefers picktype '1' first.
            // Other values add no picktype key.
            if (s094 == "0")
            {
                sql = sql + " ,picktype";

            }
            if (s094 == "1")
            {
                sql = sql + " ,picktype desc";

            }
            // s011 "0" picks the earliest expiry first; "1" sorts by inbound batch and then by
            // expiry.
            if (s011 == "0")
            {
                sql = sql + "  ,expirydate  ";
            }
            if (s011 == "1")
            {
                sql = sql + " , inbatch  ,expirydate ";
            }

            // The area's downorder comes next. After it, s007 chooses in which order three fixed
            // substrings of the location code are compared.
            sql = sql + " ,downorder ";
            if (s007 == "0")
            {
                // Compares storagecode characters 5 to 7, then 8 to 10, then 11. s007 "1" and "2"
                // use the same three pieces in a different order.
                sql = sql + ",substring(bd_storageinfo.storagecode,5,3),substring(bd_storageinfo.storagecode,8,3),substring(bd_storageinfo.storagecode,11,1) ";
            }
            if (s007 == "1")
            {
                sql = sql + ",substring(bd_storageinfo.storagecode,5,3),substring(bd_storageinfo.storagecode,11,1),substring(bd_storageinfo.storagecode,8,3) ";
            }

            if (s007 == "2")
            {
                sql = sql + ",substring(bd_storageinfo.storagecode,11,1),substring(bd_storageinfo.storagecode,5,3),substring(bd_storageinfo.storagecode,8,3) ";

            }

            List<Hashtable> idrs;
            idrs = odbcConnEx.QueryData(sql);

            // A null list means the query failed. The caller treats the "-1" result as a failure
            // of the whole run.
            if (idrs == null)
            {

                rtn[0] = "-1";
                rtn[1] = "任务汇总，未匹配到库存；isWhole:" + isWhole + "clflag:" + clflag + "  " + sql;

                return rtn;
            }
            // No matching stock is not an error: the full quantity comes back as unplaced, so the
            // caller can try the next location type or record a shortage.
            if (idrs.Count == 0)
            {
                // 返回未分配的数量
                rtn[0] = "0";
                rtn[1] = System.Convert.ToString(leftnum);
                return rtn;
            }

            #region 遍历可用库存
            foreach (Hashtable idrdr in idrs)
            {


                string id = _pf.IfNull(idrdr["id"]);
                string storagecode = _pf.IfNull(idrdr["storagecode"]);
                string palletcode = _pf.IfNull(idrdr["palletcode"]);
                string producenum = _pf.IfNull(idrdr["producenum"]);
                string producedate = _pf.IfNull(idrdr["producedate"]);
                string expirydate = _pf.IfNull(idrdr["expirydate"]);
                string realnum = _pf.IfNull(idrdr["realnum"]);
                string areacode = _pf.IfNull(idrdr["areacode"]);
                string inbatch = _pf.IfNull(idrdr["inbatch"]);


                string toolcode = _pf.IfNull(idrdr["toolcode"]);

                string producenum_in = _pf.IfNull(idrdr["producenum_in"]);
                string producenum_Pro = _pf.IfNull(idrdr["producenum_Pro"]);
                string producenum_supplier = _pf.IfNull(idrdr["producenum_supplier"]);
                string erp_warehouseid = _pf.IfNull(idrdr["erp_warehouseid"]);

                decimal taskNum = 0;


                // Each row gives the smaller of what is still needed and its realnum. Example:
                // leftnum 30 with rows of realnum 24 and 12 takes 24 from the first row and 6 from
                // the second, then stops.
                if (leftnum > decimal.Parse(realnum))//库存数量小于核下数量
                {
                    taskNum = decimal.Parse(realnum);
                    leftnum = leftnum - taskNum;

                }
                else
                {

                    taskNum = leftnum;
                    leftnum = 0;
                }

                #region 分配数量

                OdbcConnEx _odbcConnEx1 = odbcConnEx;
                // Raises the row's tasknum first, so later queries in this run, which subtract
                // tasknum, no longer see this quantity as free.
                _odbcConnEx1.commandText = "update wh_stock set wh_stock.tasknum=wh_stock.tasknum+" + taskNum + " where wh_stock.id=" + id + "";
                odbcConnEx.ExecuteScalar();


                #endregion

                OdbcConnEx _odbcConnEx2 = odbcConnEx;
                // The new task carries the numbered pick code (pickcode_new) and keeps the order
                // code in yordercode. taskpack is the task quantity divided by package, as
                // decimal(15,2): 6 pieces of a 12-piece package give 0.50.
                _odbcConnEx2.commandText = "insert into wh_pick(gather_waveno, pickcode, hzdate,hztime,custCode, warehouseCode, toolcode,cktype, billtype, areacode, invCode, producenum, producedate, expirydate,  storagecode, palletcode, inbatch, tasknum, taskpack, picknum,taskstatus,  ownerCode,stockID,custgroupcode,shopid,isurgent,mtype,sflag,orderbID,platcode,clflag,deliverycode,outtype,sordrbid,yordercode,producenum_in,producenum_Pro,producenum_supplier,erp_warehouseid) values('" + gather_waveno + "','" + pickcode_new + "',CONVERT(varchar(10),  getdate() , 120 ),CONVERT(varchar(10),  getdate() , 8 ),'" + custCode + "','" + p_warehousecode + "','" + toolcode + "','" + "1" + "', '" + billtype + "','" + areacode + "','" + invCode + "','" + producenum + "','" + producedate + "','" + expirydate + "', '" + storagecode + "','" + palletcode + "','" + inbatch + "'," + taskNum + ",cast(" + taskNum + "/" + package + " as decimal(15,2)),0.00, '" + taskstatus + "','" + ownercode + "'," + id + ",'" + groupcode + "','" + shopid + "','" + isurgent + "','" + mtype + "','" + sflag + "'," + ID + ",'" + platcode + "','" + clflag + "','" + deliverycode + "','" + outtype + "'," + orderbid + ",'" + pickcode + "','" + producenum_in + "','" + producenum_Pro + "','" + producenum_supplier + "','" + erp_warehouseid + "')";
                odbcConnEx.ExecuteScalar();

                #region 回写订单表

                OdbcConnEx _odbcConnEx3 = odbcConnEx;
                // Adds the task quantity to the order line's picknum. This is the value that later
                // status checks compare with ordernum to see whether a line is still open.
                _odbcConnEx3.commandText = "update so_orderpool_b set picknum=isnull(picknum,0) + " + taskNum + " where hdcode ='" + pickcode + " 'and id = " + ID + "";
                odbcConnEx.ExecuteScalar();
                #endregion

                #region wms_com_received
                OdbcConnEx _odbcConnEx4 = odbcConnEx;
                // Adds a status '3' entry for the order to so_order_finish only when it does not
                // already have one, so repeated allocations for the same order log it once.
                _odbcConnEx4.commandText = "if not exists (select ordercode from so_order_finish where ordercode ='" + pickcode + "' and status='3') insert into so_order_finish(warehousecode,ordercode,status,remark,deliveryCode,deliveryName,AddDate) select warehousecode,ordercode,'3','您的订单已出库汇总','','',getdate() from so_order_h where ordercode='" + pickcode + "' and  warehousecode = '" + p_warehousecode + "'";
                odbcConnEx.ExecuteScalar();
                #endregion

                // Stops as soon as the requested quantity is fully placed, so the remaining rows
                // keep their stock.
                if (leftnum <= 0)
                {
                    break;
                }

            }

            // Returns the quantity that is still unplaced, as a string. The caller parses it back
            // with decimal.Parse and carries it into its next step.
            rtn[0] = "0";
            rtn[1] = System.Convert.ToString(leftnum);
            #endregion



            return rtn;
        }

        #endregion

        #region 获取订单末5位的单号
        //获取单号的时候，同时更新订单单号表
        public string[] GetOrdercode(string p_warehousecode, string DBNo)
        {

            string[] rtn = new string[2];
            string ordercode = string.Empty;

            // Reads today's date as yyyymmdd to use in the middle of the new code.
            string strorderdate = "select  CONVERT(varchar(8), GETDATE(), 112)";
            string[,] dt_orderdate = _WMSService._QueryData(strorderdate, DBNo);


            if (dt_orderdate[0, 0] == "0")
            {
                ordercode = dt_orderdate[1, 0];
            }
            else if (dt_orderdate[0, 0] == "-1")
            {
                rtn[0] = "-1";
                rtn[1] = "汇总失败,生成单号1出错:" + dt_orderdate[0, 1];
                return rtn;
            }
            string pickcode = string.Empty;
            // Takes the 5-digit sequence at characters 11 to 15 of today's newest code for the
            // warehouse in so_orderpool_ordercode.
            string strordercode = "select top 1 isnull((substring(ordercode,11,5)) ,'0') from so_orderpool_ordercode where warehousecode = '" + p_warehousecode + "' and orderdate =convert(varchar(10),getdate(),120) order by ordercode desc";
            string[,] dt_ordercode = _WMSService._QueryData(strordercode, DBNo);



            int j;
            if (dt_ordercode[0, 0] == "0")
            {
                pickcode = dt_ordercode[1, 0];

                // Adds 100001 and drops the leading digit to keep five zero-padded digits.
                // Example: 00007 gives 100008, which becomes "00008". With no code yet today, the
                // "1" status below starts the sequence at "00001".
                j = System.Convert.ToInt32(pickcode);
                j += 100001;
                pickcode = System.Convert.ToString(j).Substring(1, 5);
            }
            else if (dt_ordercode[0, 0] == "1")
            {
                pickcode = "00001";
            }
            else if (dt_ordercode[0, 0] == "-1")
            {
                rtn[0] = "-1";
                rtn[1] = "汇总失败,生成单号2出错:" + dt_ordercode[0, 1];
                return rtn;

            }

            // The code is the warehouse code, the date and the sequence joined together. The
            // prefix comes from the field set by DoHZ, while the query and the insert use the
            // parameter.
            string tempordercode = this.p_warehousecode.Trim() + ordercode.Trim() + pickcode.Trim();

            // Stores the new code so that the next call reads it as the newest one and continues
            // the sequence from it.
            string insertsql = "insert into so_orderpool_ordercode (warehousecode,ordercode,orderdate) values('" + p_warehousecode + "','" + tempordercode + "',convert(varchar(10),getdate(),120))";


            string[] oprtn1 = _WMSService.ExecSQL(insertsql, DBNo);
            if (oprtn1[0] == "0")
            {

            }
            else if (oprtn1[0] == "-1")
            {
                rtn[0] = "-1";
                rtn[1] = "汇总失败,生成单号3出错:" + oprtn1[1];
                return rtn;
            }
            // Returns "0" with the new code. An ExecSQL status other than "-1" is treated as
            // success.
            rtn[0] = "0";
            rtn[1] = tempordercode;
            return rtn;
        }
        #endregion
        #region 获取bz的末5位的单号
        //获取单号的时候，同时更新播种合单单号表
        public string[] GetOrdercode_bz(string p_warehousecode, string DBNo)
        {

            string[] rtn = new string[2];
            string ordercode = string.Empty;

            // Same numbering as GetOrdercode, but reading from and writing to
            // so_orderpoolbz_ordercode, so this sequence runs separately from the order-pool one.
            string strorderdate = "select  CONVERT(varchar(8), GETDATE(), 112)";
            string[,] dt_orderdate = _WMSService._QueryData(strorderdate, DBNo);


            if (dt_orderdate[0, 0] == "0")
            {
                ordercode = dt_orderdate[1, 0];
            }
            else if (dt_orderdate[0, 0] == "-1")
            {
                rtn[0] = "-1";
                rtn[1] = "汇总失败,生成播种合单单号1出错:" + dt_orderdate[0, 1];
                return rtn;
            }
            string pickcode = string.Empty;
            // Takes characters 11 to 15 of today's newest code for the warehouse in the separate
            // table, and the next sequence value is derived from them as in GetOrdercode.
            string strordercode = "select top 1 isnull((substring(ordercode,11,5)) ,'0') from so_orderpoolbz_ordercode where warehousecode = '" + p_warehousecode + "' and orderdate =convert(varchar(10),getdate(),120) order by ordercode desc";
            string[,] dt_ordercode = _WMSService._QueryData(strordercode, DBNo);



            int j;
            if (dt_ordercode[0, 0] == "0")
            {
                pickcode = dt_ordercode[1, 0];

                j = System.Convert.ToInt32(pickcode);
                j += 100001;
                pickcode = System.Convert.ToString(j).Substring(1, 5);
            }
            else if (dt_ordercode[0, 0] == "1")
            {
                pickcode = "00001";
            }
            else if (dt_ordercode[0, 0] == "-1")
            {
                rtn[0] = "-1";
                rtn[1] = "汇总失败,生成播种合单2出错:" + dt_ordercode[0, 1];
                return rtn;

            }

            // Joins the field's warehouse code, the date and the five-digit sequence, as
            // GetOrdercode does.
            string tempordercode = this.p_warehousecode.Trim() + ordercode.Trim() + pickcode.Trim();

            string insertsql = "insert into so_orderpoolbz_ordercode (warehousecode,ordercode,orderdate) values('" + p_warehousecode + "','" + tempordercode + "',convert(varchar(10),getdate(),120))";


            string[] oprtn1 = _WMSService.ExecSQL(insertsql, DBNo);
            if (oprtn1[0] == "0")
            {

            }
            else if (oprtn1[0] == "-1")
            {
                rtn[0] = "-1";
                rtn[1] = "汇总失败,生成播种合单3出错:" + oprtn1[1];
                return rtn;
            }
            rtn[0] = "0";
            rtn[1] = tempordercode;
            return rtn;
        }
        #endregion

    }
}
