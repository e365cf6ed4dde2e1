/*
 * Copies orders from the ERP staging tables into the warehouse working tables. Outbound
 * so_order_h_receive/so_order_b_receive rows go into so_order_h/so_order_b, and inbound
 * po_order_h_receive/po_order_b_receive rows go into po_order_h/po_order_b. DoHZ, So_Receive_New
 * and Po_Receive each read the sm_hzlock row, set the lock, call a worker and clear the lock. A
 * worker marks pending staging headers '-' and checks each marked order against master data. An
 * order that fails gets a remark_receive and is skipped; the rest are copied one order per commit
 * and marked 'H'. Results travel as a two-element array of status code and message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Data.Odbc;
using System.Management;
using System.Security.Cryptography;
using NPOI.HSSF.UserModel;
using System.Diagnostics;

namespace WMSService.HZ.出库.任务汇总
{
    /// <summary>
    /// In the arrays these methods build, slot 0 is a status and slot 1 a message. '0' is success.
    /// '1' means one or more orders were rejected (their reasons appended to slot 1) or the lock
    /// row was unusable. '-1' is mostly a failed query or a caught exception. '2' is a run already
    /// in progress or a failed lock release. Grids from _WMSService._QueryData are read with cell
    /// [0,0] as '0' when rows came back, '1' when none did and '-1' on error, with the reason in
    /// [0,1]. Data rows start at index 1.
    /// </summary>
    public class order_receive:HzTemplet
    {
        /// <summary>
        /// Passed together with the stack trace to getErrorRowNow, so that exception messages can
        /// point at a location within this file.
        /// </summary>
        string FileName = "order_receive.cs";
        #region 出库-订单接收

        string _sqlConditon = string.Empty;
        string s004 = string.Empty; //订单时效
        /// <summary>
        /// Value of strategy 041 as read by DoHZ. It becomes p_clno for the mtype '1' batch, which
        /// picks the detail copy mode and, in some branches, the outtype written to so_order_h.
        /// </summary>
        string s041 = string.Empty;
        /// <summary>
        /// Value of strategy 042. It becomes p_clno for the mtype '2' batch, the third batch DoHZ
        /// runs.
        /// </summary>
        string s042 = string.Empty;
        /// <summary>
        /// Value of strategy 043. It becomes p_clno for the mtype '0' batch, the first batch DoHZ
        /// runs.
        /// </summary>
        string s043 = string.Empty;
        /// <summary>
        /// Value of strategy 062. In create_order, a bill type '2' order whose customer has no
        /// bd_groupweek rows is rejected when this is "0". Any other value, including empty, falls
        /// back to the receipt date.
        /// </summary>
        string s062 = string.Empty;
        /// <summary>
        /// Set by DoHZ and So_Receive_New. The methods themselves work from their parameter of the
        /// same name, which hides this field inside their bodies.
        /// </summary>
        string p_warehousecode = string.Empty;
        int n = 0;
        /// <summary>
        /// Runs the outbound batches in a fixed order: mtype '0' with strategy 043 as copy mode,
        /// mtype '1' with 041, mtype '2' with 042, then mtype '4' with the fixed mode "1". A batch
        /// returning anything but '0' returns at once, and that includes '1' for merely rejected
        /// orders, so the later batches are left for the next call. Language chooses the text of
        /// GetPointInfo messages and DBNo the database. Once the lock is set, each return path
        /// clears it first.
        /// </summary>
        public string[] DoHZ(string p_warehousecode, string DBNo,string Language)
        {
            // Placed between res[1] and the lock-release error text when the lock cannot be
            // cleared at the end of the run.
            string BreakOne = "@@"; //坏的回车
            string[] res = new string[2];
            this.p_warehousecode = p_warehousecode;
            // lockNum and _DBNo are inherited fields and are set before any SetLock call.
            // create_order later opens its ODBC connection from _DBNo rather than from its DBNo
            // argument, so this assignment must come first.
            lockNum = "12";
            _DBNo = DBNo;

            string sql = string.Empty;
            string isRun = "N";
            string message = string.Empty;

            try
            {
                #region  判断是否可以操作出库-订单接收
                // The lock row for code 12 is looked up with a bound parameter. A warehouse
                // without such a row gets status '1' and a GetPointInfo message, so the row must
                // already exist for a run to proceed.
                sql = "select status from sm_hzlock where lockcode ='12' and warehousecode =? ";
                string[,] Result = _WMSService._QueryData(sql, DBNo, p_warehousecode);
                if (Result[0, 0] == "1")
                {
                    res[0] = "1";
                    res[1] = GetPointInfo("Sys_DDJS_NoLock", Language, DBNo);
                    return res;
                }
                else if (Result[0, 0] == "-1")
                {
                    res[0] = "1";
                    // Result[0, 01] is cell [0,1], the query error text. The message template
                    // receives the SQL and that text as its two arguments.
                    res[1] = string.Format (GetPointInfo("Sys_DDJS_QueryLockError", Language, DBNo),sql,Result[0, 01]);
                    return res;
                }
                // Result[1,0] is the status column of the first lock row. 'Y' means a run is in
                // progress, and this call returns '2' without touching the lock.
                isRun = Result[1, 0];
                if (isRun == "Y")
                {
                    res[0] = "2";
                    res[1] = GetPointInfo("Sys_IsRunning", Language, DBNo);
                    return res;
                }
                else
                {
                    // From this point the lock is set. A failed SetLock hands back its own array
                    // unchanged, and each later exit clears the lock before returning.
                    string[] py1 = SetLock(p_warehousecode, true, DBNo);
                    if (py1[0] != "0")
                    {
                        return py1;
                    }
                    // The empty-code check comes after the lock is set, so it must clear the lock
                    // itself before returning status '1' with the localized message.
                    if (p_warehousecode == string.Empty)
                    {
                        SetLock(p_warehousecode, false, DBNo);
                        res[0] = "1";
                        res[1] = GetPointInfo("Public_WarehouseCodeNotEmpty", Language, DBNo);
                        return res;
                    }

                    #endregion
                    #region  获取相关配置信息
                    //获取订单下载时效时间
                    string[] strategy1 = GetSm_StrategyInfoNew_Only(p_warehousecode, "041",DBNo, Language);
                    // Strategy reads return a pair: a status, and in slot 1 the configured value
                    // that is kept in the fields above for the create_order calls.
                    if (strategy1[0] == "1")
                    {
                        SetLock(p_warehousecode, false, DBNo);
                        return strategy1;
                    }
                    SetLock(p_warehousecode, false, DBNo);
                    s041 = strategy1[1];

                    //获取订单汇总时效
                    string[] strategy2 = GetSm_StrategyInfoNew_Only(p_warehousecode, "042", DBNo, Language);
                    // Each remaining strategy read stops the run on any status other than '0'. It
                    // clears the lock and returns the strategy's own pair to the caller.
                    if (strategy2[0] != "0")
                    {
                        SetLock(p_warehousecode, false, DBNo);
                        return strategy2;
                    }
                    s042 = strategy2[1];

                    string[] strategy3 = GetSm_StrategyInfoNew_Only(p_warehousecode, "043", DBNo, Language);
                    if (strategy3[0] != "0")
                    {
                        SetLock(p_warehousecode, false, DBNo);
                        return strategy3;
                    }
                    s043 = strategy3[1];
                    string[] strategy4 = GetSm_StrategyInfoNew_Only(p_warehousecode, "062", DBNo, Language);
                    if (strategy4[0] != "0")
                    {
                        SetLock(p_warehousecode, false, DBNo);
                        return strategy4;
                    }
                    s062 = strategy4[1];
                    #endregion


                    #region 汇总播种不摘果订单
                    // create_order marks and processes only staging orders whose mtype equals the
                    // second argument. The third argument becomes p_clno, which picks how detail
                    // lines are copied and, in several branches, the outtype written into
                    // so_order_h.
                    string[] result = create_order(p_warehousecode, "0", s043, DBNo);
                    if (result[0] != "0")
                    {
                        // When the batch fails, the lock is cleared here as well. A failed release
                        // appends its message after a line break, so both texts reach the caller
                        // in one string.
                        string[] py2 = SetLock(p_warehousecode, false, DBNo);
                        if (py2[0] != "0")
                        {
                            result[1] += " \r\n" + py2[1];
                        }
                        return result;
                    }
                    #endregion
                    #region  汇总 摘果订单
                    result = create_order(p_warehousecode, "1", s041, DBNo);
                    if (result[0] != "0")
                    {
                        string[] py2 = SetLock(p_warehousecode, false, DBNo);
                        if (py2[0] != "0")
                        {
                            result[1] += " \r\n" + py2[1];
                        }
                        return result;
                    }
                    #endregion
                    #region 汇总整件摘果，零货播种
                    result = create_order(p_warehousecode, "2", s042, DBNo);
                    if (result[0] != "0")
                    {
                        string[] py2 = SetLock(p_warehousecode, false, DBNo);
                        if (py2[0] != "0")
                        {
                            result[1] += " \r\n" + py2[1];
                        }
                        return result;
                    }
                    #endregion
                    #region 汇总摘果+整件摘果+零货播种
                    // The mtype '4' batch ignores the strategies and always uses copy mode "1".
                    // That is the per-line path with the optional whole-case and loose split.
                    result = create_order(p_warehousecode, "4", "1", DBNo);
                    if (result[0] != "0")
                    {
                        string[] py2 = SetLock(p_warehousecode, false, DBNo);
                        if (py2[0] != "0")
                        {
                            result[1] += " \r\n" + py2[1];
                        }
                        return result;
                    }

                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown between taking the lock and finishing the last batch ends
                // here. The lock is cleared, and status '-1' carries the location from
                // getErrorRowNow plus the exception text.
                SetLock(p_warehousecode, false, DBNo);
                res[0] = "-1";
                res[1] = "汇总失败:" + getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message;
                return res;
            }
            // Reached only after all four batches returned '0'. If clearing the lock fails, the
            // status becomes '2'. res[1], still null here, turns into "@@" plus the release
            // message, because string concatenation treats null as empty.
            string[] py3 = SetLock(p_warehousecode, false, DBNo);
            if (py3[0] != "0")
            {
                res[0] = "2";
                res[1] += BreakOne + py3[1];
            }
            else
            {
                res[0] = "0";
                res[1] = "汇总成功";
            }

            return res;
        }

        #endregion

        #region 出库-创建订单

        /// <summary>
        /// Processes one batch of outbound staging orders for a warehouse and mtype. It marks the
        /// batch '-' and reads the marked headers. For each order it fills in a pre-arrival date
        /// and checks master data; then, inside a transaction, it writes the so_order_h header and
        /// so_order_b lines and sets the staging header to 'H'. A failed check stores the reason in
        /// remark_receive, sets status '1', appends the reason to res[1] and moves on, leaving that
        /// header '-' for a later run. Most failed queries and any exception return '-1' after
        /// clearing the lock.
        /// </summary>
        public string[] create_order(string p_warehousecode, string p_mtype, string p_clno, string DBNo)
        {
            string BreakOne = "@@"; //坏的回车
            // Both slots start null. Rejections append with +=, so the first message starts the
            // text cleanly because concatenating onto null gives just the appended part.
            string[] res = new string[2];
            string sql = string.Empty;
            string eprice = "N";
            //获取序列化配置信息
            #region  判断是否启用序列号
            string[] strategy1 = GetSm_StrategyInfoNew_Only(p_warehousecode, "126", DBNo, "zh_cn");
            // Strategy 126 is read with the fixed language "zh_cn". Only status '1' stops here,
            // clearing the lock and returning the strategy's pair.
            if (strategy1[0] == "1")
            {
                SetLock(p_warehousecode, false, DBNo);
                return strategy1;
            }
            // An empty value is treated as "0". eprice "0" turns on the ERP corp and warehouse
            // mapping check for every order of the batch; any other value skips that check
            // entirely.
            eprice = strategy1[1] == "" ? "0" : strategy1[1];//订单序列化-1启用

            #endregion
            //预处理
            sql = @" update so_order_h_receive set ustatus ='-',hz_date = convert(varchar(10),getdate(),121), hz_time = convert(varchar(10),getdate(),8) where ordercode in
                       (
                        select distinct so_order_h_receive.ordercode from so_order_h_receive,so_order_b_receive 
                        where so_order_h_receive.ordercode = so_order_b_receive.ordercode 
                        and so_order_h_receive.warehousecode = ";
            // The update marks '-' on every header of this warehouse with ustatus '1' and the
            // given mtype that has at least one detail row. hz_date gets the date part (style 121
            // cut to ten characters) and hz_time gets hh:mi:ss (style 8). Headers without lines
            // stay '1'. The select below reads all '-' headers, so orders left '-' by an earlier
            // rejection or aborted run are picked up again.
            sql += "'" + p_warehousecode + "'";
            sql += @" and so_order_h_receive.ustatus ='1' and so_order_h_receive.mtype =";
            sql += "'" + p_mtype + "'";
            sql += @" 
                        ) and ustatus ='1' and warehousecode = '" + p_warehousecode + "' ";
            // ExecSQL runs on DBNo, apart from the order connection opened below. Only a '-1'
            // reply is treated as failure; it clears the lock and returns the SQL with its error
            // text.
            string[] execSQL1 = _WMSService.ExecSQL(sql, DBNo);
            if (execSQL1[0].Equals("-1"))
            {
                SetLock(p_warehousecode, false, DBNo);
                res[0] = "-1";
                res[1] = "订单预处理失败,sql语句:" + sql + " 原因:" + execSQL1[1];
                return res;
            }
            // Besides the header fields, the select pulls IsZZCX from the bd_billtype_b row of the
            // order's bill type (S or T), using 'N' when the flag is null. Ordering by ordercode
            // fixes the processing order, and so the order of messages in res[1].
            sql = @" select  ordercode,custcode,billtype,isurgent,isgetself,isnull(prearrivaldate,'') prearrivaldate,receipttime,receiptdate,ownercode,(select isnull(ISZZCX,'N') from bd_billtype_b where billtype in ('S','T') and billid=so_order_h_receive.billtype) as IsZZCX from so_order_h_receive  
                        where warehouseCode='" + p_warehousecode + @"' and ustatus='-' and mtype ='" + p_mtype + @"' order by ordercode";

            // The connection comes from _DBNo, the field the entry point set, and is opened here.
            // It is wrapped in OdbcConnEx for the per-order work, and the finally block disposes
            // it. When OpenConnection returns null, no order is processed and the method falls
            // through to the final status check.
            OdbcConnection odbcConn = _WMSService.OpenConnection(_DBNo);
            try
            {
                if (odbcConn != null)
                {
                    odbcConn.Open();
                    using (OdbcConnEx odbcConnEx = new OdbcConnEx(odbcConn))
                    {
                        try
                        {

                            // A null list means the query failed. An empty list means no order of
                            // this mtype was pending, and the method returns '0' with the lock
                            // cleared and res[1] left unset.
                            List<Hashtable> _list = odbcConnEx.QueryData(sql);
                            if (_list == null)
                            {
                                SetLock(p_warehousecode, false, DBNo);
                                odbcConn.Close();
                                res[0] = "-1";
                                res[1] = "汇总出错,查询预处理订单失败,sql语句:" + sql;
                                return res;
                            }
                            if (_list.Count == 0)
                            {
                                SetLock(p_warehousecode, false, DBNo);
                                res[0] = "0";
                                return res;
                            }

                            // Each Hashtable is one header row, keyed by the column names as
                            // written in the select, including the alias IsZZCX.
                            foreach (Hashtable h in _list)
                            {
                                string OrderCode = _pf.IfNull(h["ordercode"]);
                                string CustCode = _pf.IfNull(h["custcode"]);
                                string BillType = _pf.IfNull(h["billtype"]);
                                string IsUrgent = _pf.IfNull(h["isurgent"]);
                                string IsGetSelf = _pf.IfNull(h["isgetself"]);
                                // ReveiptDate starts as prearrivaldate ('' when null) and, once
                                // computed below, is written into so_order_h.prearrivaldate.
                                // ReceiptDate is the receipt date it is derived from.
                                string ReveiptDate = _pf.IfNull(h["prearrivaldate"]);
                                string ReceiptTime = _pf.IfNull(h["receipttime"]);
                                string ReceiptDate = _pf.IfNull(h["receiptdate"]);
                                string OwnerCode = _pf.IfNull(h["ownercode"]);
                                string IsZZCX = _pf.IfNull(h["IsZZCX"]);
                                string iszlfl_bill = "";
                                int isbigcategory = 1;
                                // last5 and last mark the start of the order. last1 moves forward
                                // after each step, so each addLog line reports the milliseconds of
                                // one step, and the final line reports the whole order.
                                DateTime last5 = DateTime.Now;
                                DateTime last = DateTime.Now;
                                addLog(OrderCode + "*********************开始汇总***********************:" + last5.ToString("yyyy-MM-dd HH:mm:ss"));

                                #region 计算并更新预到货日期

                                // An order that already carries a pre-arrival date keeps it.
                                // Otherwise the date depends on urgency, bill type, item
                                // categories and the customer's delivery weekdays, as the branches
                                // below decide.
                                if (ReveiptDate == string.Empty)
                                {
                                    // Only the exact value "N" counts as not urgent. "Y", empty or
                                    // any other value takes the branch that uses the database
                                    // server's current date.
                                    if (IsUrgent.Equals("N"))
                                    {
                                        // Among non-urgent orders, only bill type '2' looks at
                                        // categories and the delivery schedule. Every other bill
                                        // type uses the receipt date reformatted as yyyy-MM-dd.
                                        if (BillType.Equals("2"))
                                        {
                                            // Returns rows when any line's item has a bigcategory
                                            // listed in sm_category_t. Rows found ('0') set
                                            // isbigcategory to 0, and the receipt date is used. No
                                            // rows ('1') keep 1, and the customer's delivery
                                            // weekdays decide. A query error clears the lock and
                                            // stops the run with '-1'.
                                            string IsMedicine = "select a.id from sm_category_t a,bd_inventoryinfo b,so_order_b_receive c where a.categorycode = b.bigcategory and b.invcode=c.invcode and c.ordercode = '" + OrderCode + "' ";
                                            string[,] MedicineReuslt = _WMSService._QueryData(IsMedicine, DBNo);
                                            if (MedicineReuslt[0, 0] == "1")
                                            {
                                                isbigcategory = 1;
                                            }
                                            else if (MedicineReuslt[0, 0] == "0")
                                            {
                                                isbigcategory = 0;
                                            }
                                            else
                                            {
                                                SetLock(p_warehousecode, false, DBNo);
                                                odbcConn.Close();
                                                res[0] = "-1";
                                                res[1] = "订单" + OrderCode + "汇总失败:查询T+1品类出错,sql语句:"
                                                    + IsMedicine + " 原因:" + MedicineReuslt[0, 1];
                                                return res;
                                            }
                                            if (isbigcategory == 0)
                                            {
                                                // AddDays(0) keeps the day, so only the yyyy-MM-dd
                                                // format changes. A receipt date that
                                                // Convert.ToDateTime cannot parse throws; the outer
                                                // catch turns that into '-1' for the whole run.
                                                ReveiptDate = System.Convert.ToDateTime(ReceiptDate).AddDays(0).ToString("yyyy-MM-dd");
                                            }
                                            else
                                            {
                                                // set datefirst 1 makes Monday weekday 1. For each
                                                // daynum in the customer's bd_groupweek rows, b
                                                // pushes the daynum into next week when it is not
                                                // after the receipt weekday a, and c = receipt + b −
                                                // a; the union adds the same day one week later.
                                                // Example: receipt on Wednesday (a=3) with daynum 5
                                                // gives receipt+2 (Friday) and +9. Daynum 2 gives
                                                // b=9, so receipt+6 and +13. Daynum 3 gives +7 and
                                                // +14. Rows come back sorted by c.
                                                string SpecSql = @" set datefirst 1;
                                                 select c from 
	                                                ( 
	                                                select daynum ,DATEPART(WEEKDAY,'" + ReceiptDate + @"') a,
	                                                case when daynum <= DATEPART(WEEKDAY,'" + ReceiptDate + @"') then daynum+7
	                                                else daynum end b, convert(varchar(10), cast('" + ReceiptDate + @"' as datetime)+
		                                                case when daynum <= DATEPART(WEEKDAY,'" + ReceiptDate + @"') then daynum+7
		                                                else daynum end -DATEPART(WEEKDAY,'" + ReceiptDate + @"'),120) c from bd_groupweek 
		                                                where warehousecode = '" + p_warehousecode + "' and custcode = '" + CustCode + @"' 
		                                                union
		                                                select daynum ,DATEPART(WEEKDAY,'" + ReceiptDate + @"') a,
		                                                case when daynum <= DATEPART(WEEKDAY,'" + ReceiptDate + @"') then daynum+7
		                                                else daynum end b, convert(varchar(10), cast('" + ReceiptDate + @"' as datetime)+7+
		                                                case when daynum <= DATEPART(WEEKDAY,'" + ReceiptDate + @"') then daynum+7
		                                                else daynum end -DATEPART(WEEKDAY,'" + ReceiptDate + @"'),120) c from bd_groupweek 
		                                                where warehousecode = '" + p_warehousecode + "' and custcode = '" + CustCode + @"' 
		                                                ) AS aa order by c";
                                                string[,] SpecSqlResult = _WMSService._QueryData(SpecSql, DBNo);
                                                if (SpecSqlResult[0, 0] == "1")//未维护客户规律性配送信息
                                                {
                                                    // With strategy 062 at "0", a missing schedule
                                                    // rejects the order. The reason goes into res[1] and
                                                    // remark_receive, and the loop moves to the next
                                                    // order.
                                                    if (s062.Equals("0"))
                                                    {
                                                        string ErrorString = "订单" + OrderCode + "客户" + CustCode + "未维护客户规律性配送信息";
                                                        res[0] = "1";
                                                        res[1] += ErrorString + BreakOne;
                                                        // OdbcConnEx3 is only a second reference to
                                                        // odbcConnEx, so the commandText set through it is
                                                        // what the following ExecuteScalar runs. The same
                                                        // pattern writes remark_receive for each rejection
                                                        // further down.
                                                        OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                                        OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                            where ordercode ='" + OrderCode + "'"; ;
                                                        odbcConnEx.ExecuteScalar();
                                                        odbcConnEx.Commit();
                                                        continue;
                                                    }
                                                    else
                                                    {
                                                        // Any other strategy 062 value lets an unscheduled
                                                        // customer's order use its receipt date unchanged.
                                                        ReveiptDate = System.Convert.ToDateTime(ReceiptDate).AddDays(0).ToString("yyyy-MM-dd");
                                                    }
                                                }
                                                else if (SpecSqlResult[0, 0] == "0")
                                                {
                                                    // Walks the sorted candidates from the first data
                                                    // row, and the first one later than receipt + 1 day
                                                    // wins. Example: a Wednesday receipt with candidates
                                                    // Thursday (+1) and Saturday (+3) skips Thursday,
                                                    // which is not later than Thursday, and picks
                                                    // Saturday. If no candidate qualifies, the receipt
                                                    // date remains the result.
                                                    int day = 1;
                                                    while (day < SpecSqlResult.GetLength(0))
                                                    {
                                                        DateTime ttt = System.Convert.ToDateTime(SpecSqlResult[day, 0]);
                                                        if (ttt > System.Convert.ToDateTime(ReceiptDate).AddDays(1))
                                                        {
                                                            ReveiptDate = System.Convert.ToDateTime(SpecSqlResult[day, 0]).ToString("yyyy-MM-dd");
                                                            break;
                                                        }
                                                        else
                                                        {
                                                            ReveiptDate = System.Convert.ToDateTime(ReceiptDate).AddDays(0).ToString("yyyy-MM-dd");
                                                            day++;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // A failed schedule query clears the lock, closes
                                                    // the connection and stops the whole run with '-1',
                                                    // quoting the SQL and its error.
                                                    SetLock(p_warehousecode, false, DBNo);
                                                    odbcConn.Close();
                                                    res[0] = "-1";
                                                    res[1] = "订单" + OrderCode + "汇总失败:查询客户规律性配送信息出错,sql语句:"
                                                        + SpecSql + "  原因:" + SpecSqlResult[0, 1];
                                                    return res;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            ReveiptDate = System.Convert.ToDateTime(ReceiptDate).AddDays(0).ToString("yyyy-MM-dd");
                                        }
                                    }
                                    else
                                    {
                                        //获取服务器当前日期
                                        string getDateSql = @"select convert(varchar(10),getdate(),120)";
                                        // Urgent orders take the database server's date (style 120
                                        // cut to ten characters) rather than the application
                                        // host's clock. Cell [1,0] holds that value, and a query
                                        // failure stops the run with '-1'.
                                        string[,] getDateResult = _WMSService._QueryData(getDateSql, DBNo);
                                        if (getDateResult[0, 0] != "0")
                                        {
                                            SetLock(p_warehousecode, false, DBNo);
                                            odbcConn.Close();
                                            res[0] = "-1";
                                            res[1] = "订单" + OrderCode + "汇总失败:获取服务器当前日期失败,sql语句:"
                                                + getDateSql + "  原因:" + getDateResult[0, 1];
                                            return res;
                                        }
                                        ReveiptDate = System.Convert.ToDateTime(getDateResult[1, 0]).AddDays(0).ToString("yyyy-MM-dd");
                                    }
                                }
                                // Logs the time spent on the date step. last1 is reset so that the
                                // next log measures only the checks that follow.
                                DateTime last1 = DateTime.Now;
                                TimeSpan cha = last1.Subtract(last5);
                                addLog(OrderCode+"计算并更新预到货日期耗时:" + cha.TotalMilliseconds);
                                last1 = DateTime.Now;
                                #endregion

                                #region 校验退换货入库是否包含不同ERP仓库
                                
                                // Only orders whose bill type carries ISZZCX 'Y' and whose bill
                                // type is '4' are checked here. Their IsReceipt 'Y' lines must
                                // share exactly one ERP warehouse.
                                if (IsZZCX == "Y")
                                {
                                    if (BillType.Equals("4"))
                                    {
                                        // count(distinct ...) yields one row even when no line
                                        // matches, so the number decides. 0 is reported as the
                                        // document not existing, 2 or more as several ERP
                                        // warehouses, and exactly 1 passes. These messages append
                                        // the SQL after a line break instead of using the "@@"
                                        // separator.
                                        sql = "select count(distinct erp_warehouseid) from so_order_b_receive where ordercode='" + OrderCode + "' and IsReceipt='Y'";
                                        string[,] ReceiptDif = _WMSService._QueryData(sql, DBNo);
                                        if (ReceiptDif[0, 0] == "1")
                                        {
                                            string ErrorString = "单据" + OrderCode + "不存在";
                                            res[0] = "1";
                                            res[1] += ErrorString + "\r\n" + sql;
                                            OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                            OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                            where ordercode ='" + OrderCode + "'"; ;
                                            odbcConnEx.ExecuteScalar();
                                            odbcConnEx.Commit();
                                            continue;
                                        }
                                        else if (ReceiptDif[0, 0] == "0")
                                        {
                                            // The count arrives as text in [1,0] and is parsed
                                            // with int.Parse. Both failing cases reject the order
                                            // and commit its remark.
                                            if (int.Parse(ReceiptDif[1, 0]) == 0)
                                            {
                                                string ErrorString = "单据" + OrderCode + "不存在";
                                                res[0] = "1";
                                                res[1] += ErrorString + "\r\n" + sql;
                                                OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                                OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                            where ordercode ='" + OrderCode + "'"; ;
                                                odbcConnEx.ExecuteScalar();
                                                odbcConnEx.Commit();
                                                continue;
                                            }
                                            else if (!(int.Parse(ReceiptDif[1, 0]) == 1))
                                            {
                                                string ErrorString = "单据" + OrderCode + "中需入库明细存在多个ERP仓库";
                                                res[0] = "1";
                                                res[1] += ErrorString + "\r\n" + sql;
                                                OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                                OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                            where ordercode ='" + OrderCode + "'"; ;
                                                odbcConnEx.ExecuteScalar();
                                                odbcConnEx.Commit();
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            // A failed count query clears the lock and stops the
                                            // run. It returns status '1' with the query error
                                            // instead of appending a per-order reason.
                                            SetLock(p_warehousecode, false, DBNo);
                                            odbcConn.Close();
                                            res[0] = "1";
                                            res[1] = "汇总失败:检测退换货入库是否含有多ERP仓库出错" + ReceiptDif[0, 1];
                                            return res;
                                        }
                                    }
                                    
                                }
                                #endregion

                                int isurgentFlag = 0, isgetselfFlag = 0;
                                string goutnum = "", iszlfl_cust = "", paperpickflag = "";
                                string[,] erpcorp = null;
                                #region 校验订单明细中的ERP账套和ERP库区是否在Wms维护了对应关系
                                // Each distinct (erp_corp, erp_warehouseid) pair of the order's
                                // lines needs a bd_erpstoretoarea row for this warehouse. Example:
                                // pairs (C1, W1) with a row and (C1, W2) without give one message
                                // naming W2, and the order is rejected. A failed distinct-pair
                                // query rolls back and stops the run with '-1'.
                                if (eprice == "0")
                                {
                                    sql = "select distinct erp_corp,erp_warehouseid from so_order_b_receive where ordercode='"
                                       + OrderCode + "'";
                                    erpcorp = _WMSService._QueryData(sql, DBNo);

                                    if (erpcorp[0, 0] == "0")
                                    {

                                        string erpcorperror = string.Empty;
                                        string erpwhererror = string.Empty;
                                        int result = 1;
                                        // GetLongLength(0) counts the status row too, so starting
                                        // at 1 visits exactly the data rows. Each unmapped pair
                                        // adds one message and the loop goes on, so a single
                                        // remark lists them all.
                                        for (; result < erpcorp.GetLongLength(0); result++)
                                        {
                                            sql = @"select areacode from bd_erpstoretoarea where erp_corp='" + erpcorp[result, 0] + @"' 
                                                         and erp_warehouseid='" + erpcorp[result, 1] + @"' and  warehousecode='" + p_warehousecode + "'";
                                            string[,] infoa = _WMSService._QueryData(sql, DBNo);
                                            if (infoa[0, 0] == "1")
                                            {
                                                erpwhererror = erpwhererror + "订单" + OrderCode  + "明细中ERP账套" + erpcorp[result, 0] + "和ERP库区" + erpcorp[result, 1] + "未维护对应关系" + BreakOne;
                                            }
                                            else if (infoa[0, 0] == "-1")
                                            {
                                                // A failed mapping lookup rolls back, clears the
                                                // lock, closes the connection and stops the run with
                                                // '-1', naming the pair and the SQL.
                                                odbcConnEx.Rollback();
                                                SetLock(p_warehousecode, false, DBNo);
                                                odbcConn.Close();
                                                res[0] = "-1";
                                                res[1] = "订单" + OrderCode + "汇总出错,查询订单" + OrderCode + "ERP账套"
                                                                + erpcorp[result, 0] + "与ERP库区" + erpcorp[result, 1]
                                                                + "对应关系失败,sql语句:" + sql + " 原因:" + infoa[0, 1] + "\r\n";
                                                return res;
                                            }
                                        }
                                        if (erpwhererror != string.Empty)
                                        {
                                            string allerroe = erpcorperror + erpwhererror;
                                            res[0] = "1";
                                            res[1] += allerroe;
                                            OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                            // The remark stores the same text with "@@" turned
                                            // into ";", while res[1] keeps the "@@" separators.
                                            OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + allerroe.Replace("@@", ";") + @"' 
                                                        where ordercode ='" + OrderCode + "'"; ;
                                            odbcConnEx.ExecuteScalar();
                                            odbcConnEx.Commit();
                                            continue;
                                        }
                                    }
                                    else if (erpcorp[0, 0] == "-1")
                                    {
                                        odbcConnEx.Rollback();
                                        SetLock(p_warehousecode, false, DBNo);
                                        odbcConn.Close();
                                        res[0] = "-1";
                                        res[1] = "订单" + OrderCode + "汇总出错,查询订单" + OrderCode + "ERP账套与ERP库区信息失败" +
                                                    ",sql语句:" + sql + " 原因:" + erpcorp[0, 1] + "\r\n";
                                        return res;
                                    }
                                }
                                #endregion

                                #region 检测订单上的单据类型是否存在且启用

                                // The bill type must exist as billid under billtype S or T in
                                // bd_billtype_b. Column 1 is isflag, read as 'N' when null, and
                                // 'N' rejects the order as disabled. A lookup error clears the
                                // lock and stops the run with '-1'.
                                sql = "select isnull(auditflag,'N'),isnull(isflag,'N') from bd_billtype_b where billid ='" + BillType
                                    + "' and billtype in ('S','T') ";
                                string[,] infos = _WMSService._QueryData(sql, DBNo);
                                if (infos[0, 0] == "1")
                                {
                                    string ErrorString = "订单" + OrderCode + "单据类型" + BillType + "不存在";
                                    res[0] = "1";
                                    res[1] += ErrorString + BreakOne;
                                    OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                    OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                where ordercode ='" + OrderCode + "'"; ;
                                    odbcConnEx.ExecuteScalar();
                                    odbcConnEx.Commit();
                                    continue;
                                }
                                else if (infos[0, 0] == "0")
                                {

                                    if (infos[1, 1] == "N")
                                    {
                                        string ErrorString = "订单" + OrderCode + "单据类型" + BillType + "已停用";
                                        res[0] = "1";
                                        res[1] += ErrorString + BreakOne;
                                        OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                        OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                    where ordercode ='" + OrderCode + "'"; ;
                                        odbcConnEx.ExecuteScalar();
                                        odbcConnEx.Commit();
                                        continue;
                                    }
                                }
                                else
                                {
                                    SetLock(p_warehousecode, false, DBNo);
                                    odbcConn.Close();
                                    res[0] = "-1";
                                    res[1] = "订单" + OrderCode + "汇总失败:查询单据类型" + BillType + "的主档出错,sql语句:" + sql + " 原因:" + infos[0, 1];
                                    return res;
                                }
                                #endregion
                                #region 检测订单上的客商编码是否存在
                                // The customer only has to exist in bd_customerinfo. A missing row
                                // rejects the order, and a lookup error stops the run with '-1'.
                                // erpcorp is reused as a scratch grid from here on.
                                sql = "select type from bd_customerinfo where custcode='"
                                    + CustCode + "'";
                                erpcorp = _WMSService._QueryData(sql, DBNo);
                                if (erpcorp[0, 0] == "1")
                                {
                                    string ErrorString = "订单" + OrderCode + "客商" + CustCode + "未维护主档信息";
                                    res[0] = "1";
                                    res[1] += ErrorString + BreakOne;
                                    OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                    OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                where ordercode ='" + OrderCode + "'"; ;
                                    odbcConnEx.ExecuteScalar();
                                    odbcConnEx.Commit();
                                    continue;
                                }
                                else if (erpcorp[0, 0] == "-1")
                                {
                                    SetLock(p_warehousecode, false, DBNo);
                                    odbcConn.Close();
                                    res[0] = "-1";
                                    res[1] = "订单" + OrderCode + "汇总失败:查询客商" + CustCode
                                             + "的主档出错,sql语句:" + sql + " 原因:" + erpcorp[0, 1];
                                    return res;
                                }
                                #endregion
                                #region 检测订单下是否有商品明细
                                // An order with no rows in so_order_b_receive is rejected. A query
                                // error rolls back, clears the lock and stops the run.
                                sql = "select id from so_order_b_receive  where ordercode='"
                                    + OrderCode + "' ";
                                erpcorp = _WMSService._QueryData(sql, DBNo);
                                if (erpcorp[0, 0] == "1")
                                {
                                    string ErrorString = "订单" + OrderCode + "没有订单明细信息";
                                    res[0] = "1";
                                    res[1] += ErrorString + BreakOne;
                                    OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                    OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                where ordercode ='" + OrderCode + "'"; ;
                                    odbcConnEx.ExecuteScalar();
                                    odbcConnEx.Commit();
                                    continue;
                                }
                                else if (erpcorp[0, 0] == "-1")
                                {
                                    odbcConnEx.Rollback();
                                    SetLock(p_warehousecode, false, DBNo);
                                    odbcConn.Close();
                                    res[0] = "-1";
                                    res[1] = "订单" + OrderCode + "汇总出错,查询订单" + OrderCode + "明细信息失败,sql语句:"
                                                + sql + " 原因:" + erpcorp[0, 1] + "\r\n";
                                    return res;
                                }
                                #endregion
                                #region 检测订单上的商品基础信息是否已经添加
                                // FOR XML PATH('') folds the invcode+',' values of all lines whose
                                // item is missing from bd_inventoryinfo into one string. When a
                                // row comes back, the trailing comma is cut off for the message,
                                // so "A01,B07," becomes "A01,B07", and the order is rejected.
                                sql = "select invcode+',' from so_order_b_receive where ordercode='" + OrderCode
                                    + "' and  not exists (select invcode from bd_inventoryinfo where invcode=so_order_b_receive.invcode) for xml path('')";
                                erpcorp = _WMSService._QueryData(sql, DBNo);

                                if (erpcorp[0, 0] == "0")
                                {
                                    string ErrorString = "订单" + OrderCode + "中以下商品未维护主档信息：" + erpcorp[1, 0].Substring(0, erpcorp[1, 0].Length - 1);
                                    res[0] = "1";
                                    res[1] += ErrorString + BreakOne;
                                    OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                    OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                where ordercode ='" + OrderCode + "'"; ;
                                    odbcConnEx.ExecuteScalar();
                                    odbcConnEx.Commit();
                                    continue;
                                }
                                else if (erpcorp[0, 0] == "-1")
                                {
                                    odbcConnEx.Rollback();
                                    SetLock(p_warehousecode, false, DBNo);
                                    odbcConn.Close();
                                    res[0] = "-1";
                                    res[1] = "订单" + OrderCode + "汇总出错,检测订单" + OrderCode
                                                 + "商品基础信息是否存在失败,sql语句:" + sql + " 原因:" + erpcorp[0, 1] + "\r\n";
                                    return res;
                                }
                                #endregion
                                #region 检测订单上的商品物流属性是否已经添加
                                // Same folding against bd_inventory_property rows for this
                                // warehouse. Items without warehouse logistics properties are
                                // listed, and the order is rejected.
                                sql = "select invcode+',' from so_order_b_receive where ordercode='" + OrderCode
                                    + "' and  not exists (select invcode from bd_inventory_property where invcode=so_order_b_receive.invcode and warehousecode='" + p_warehousecode + "' ) for xml path('')";
                                erpcorp = _WMSService._QueryData(sql, DBNo);

                                if (erpcorp[0, 0] == "0")
                                {
                                    string ErrorString = "订单" + OrderCode + "中以下商品未维护物流属性信息：" + erpcorp[1, 0].Substring(0, erpcorp[1, 0].Length - 1);
                                    res[0] = "1";
                                    res[1] += ErrorString + BreakOne;
                                    OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                    OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                where ordercode ='" + OrderCode + "'"; ;
                                    odbcConnEx.ExecuteScalar();
                                    odbcConnEx.Commit();
                                    continue;
                                }
                                else if (erpcorp[0, 0] == "-1")
                                {

                                    odbcConnEx.Rollback();
                                    SetLock(p_warehousecode, false, DBNo);
                                    odbcConn.Close();
                                    res[0] = "-1";
                                    res[1] = "订单" + OrderCode + "汇总出错,检测订单" + OrderCode
                                                 + "商品基础信息是否存在失败,sql语句:" + sql + " 原因:" + erpcorp[0, 1] + "\r\n";
                                    return res;
                                }
                                #endregion
                                #region 判断客户为大客户还是小客户
                                DateTime last2 = DateTime.Now;
                                cha = last2.Subtract(last1);
                                addLog(OrderCode+"判断客户为大客户还是小客户耗时:" + cha.TotalMilliseconds);
                                last1 = DateTime.Now;
                                #endregion
                                #region 判断订单是否为原箱出库，将是否整件原装出库赋值给订单
                                // The bill type's iszlfl, read as '' when null, is required: a
                                // missing row or an empty value rejects the order. The value is
                                // kept in iszlfl_bill. In copy mode "1", "N" copies lines
                                // unchanged, and any other value leads to the further per-line
                                // checks.
                                sql = "select isnull(iszlfl,'') from bd_billtype_b where billid ='" + BillType + @"' 
                                        and  billtype in('S','T')";
                                infos = _WMSService._QueryData(sql, DBNo);
                                if (infos[0, 0] == "1")
                                {
                                    string ErrorString = "订单" + OrderCode + "单据类型" + BillType + "不存在";
                                    res[0] = "1";
                                    res[1] += ErrorString + BreakOne;
                                    OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                    OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                where ordercode ='" + OrderCode + "'"; ;
                                    
                                    odbcConnEx.ExecuteScalar();
                                    odbcConnEx.Commit();
                                    continue;
                                }
                                else if (infos[0, 0] == "0")
                                {
                                    if (infos[1, 0] == "")
                                    {
                                        string ErrorString = "订单" + OrderCode + "单据类型" + BillType + "未维护是否原箱出库信息";
                                        res[0] = "1";
                                        res[1] += ErrorString + BreakOne;
                                        OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                        OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                where ordercode ='" + OrderCode + "'"; ;
                                        odbcConnEx.ExecuteScalar();
                                        odbcConnEx.Commit();
                                        continue;
                                    }
                                    iszlfl_bill = infos[1, 0];
                                }
                                else
                                {
                                    SetLock(p_warehousecode, false, DBNo);
                                    odbcConn.Close();
                                    res[0] = "-1";
                                    res[1] = "订单" + OrderCode + "汇总失败:查询单据类型" + BillType + "的主档出错,sql语句:" + sql + " 原因:" + infos[0, 1];
                                    return res;
                                }
                                DateTime last3 = DateTime.Now;
                                cha = last3.Subtract(last1);
                                addLog(OrderCode+"判断原箱出库耗时:" + cha.TotalMilliseconds);
                                last1 = DateTime.Now;
                                #endregion
                                #region 判断客户是否为原箱出库，将是否整件原装出库赋值给订单
                                last3 = DateTime.Now;
                                cha = last3.Subtract(last1);
                                addLog(OrderCode+"判断客户原箱出库耗时:" + cha.TotalMilliseconds);
                                last1 = DateTime.Now;
                                #endregion

                                #region 判断是否纸质单据拣选

                               

                                // paperpickflag comes from bd_ownerinfo, read as 'N' when null. A
                                // missing owner rejects the order. 'Y' later makes the header's
                                // outtype '0' whatever the order's urgency or mtype.
                                sql = "select isnull(paperpickflag,'N') from bd_ownerinfo where ownercode = '" + OwnerCode + "'";
                                infos = _WMSService._QueryData(sql, DBNo);
                                if (infos[0, 0] == "1")
                                {
                                    string ErrorString = "订单" + OrderCode + "货主" + OwnerCode + "不存在";
                                    res[0] = "1";
                                    res[1] += ErrorString + BreakOne;
                                    OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                    OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                where ordercode ='" + OrderCode + "'"; ;
                                    odbcConnEx.ExecuteScalar();
                                    odbcConnEx.Commit();
                                    continue;
                                }
                                else if (infos[0, 0] == "0")
                                {
                                    paperpickflag = infos[1, 0];
                                }
                                else
                                {
                                    SetLock(p_warehousecode, false, DBNo);
                                    odbcConn.Close();
                                    res[0] = "-1";
                                    res[1] = "订单" + OrderCode + "汇总失败:查询货主" + OwnerCode + "是否纸质单据拣选失败,sql语句:" + sql + " 原因:" + infos[0, 1];
                                    return res;
                                }

                                DateTime last4 = DateTime.Now;
                                cha = last4.Subtract(last1);
                                addLog(OrderCode+"判断纸质单据拣选耗时:" + cha.TotalMilliseconds);
                                last1 = DateTime.Now;

                                #endregion




                                #region 订单明细修改订单信息
                                try
                                {
                                    // Starts the per-order transaction that the Commit below
                                    // closes and the catch's Rollback abandons. The header, lines,
                                    // status change and log rows of this order all run inside it.
                                    odbcConnEx.BeginTraction();
                                    // Set when a line-level check in mode "1" or "4" rejects the
                                    // order. Those paths roll back, record the remark and break
                                    // out of the line loop. The check after the modes then skips
                                    // the rest of the order.
                                    bool detailError = false;
                                    #region  校验订单类型是否存在组装拆卸类型
                                    if (IsZZCX == "Y")
                                    {
                                        // Orders flagged ISZZCX must be bill type 3 or 4. Any
                                        // other type is rejected, with its remark update committed
                                        // on the transaction just opened.
                                        if (BillType!="3" && BillType!="4")
                                        {
                                            string ErrorString = "订单" + OrderCode + "的类型暂不支持组装拆卸，请更换类型";
                                            res[0] = "1";
                                            res[1] += ErrorString + BreakOne;
                                            OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                            OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                where ordercode ='" + OrderCode + "'"; ;
                                            odbcConnEx.ExecuteScalar();
                                            odbcConnEx.Commit();
                                            continue;
                                        }
                                        string operationCode1 = "出库订单";
                                        // Copies the staging header into so_order_h with the
                                        // computed pre-arrival date, ustatus '1' and outtype '1'.
                                        // platcode comes from dbo.GetCust_loadordernew, ordertype
                                        // from dbo.getOrderType_SO, and o_ordercode repeats the
                                        // ordercode.
                                        sql = @"insert into so_order_h( warehousecode,ordercode,custcode,billtype,orderdate,ordertime,prearrivaldate,receiptdate,receipttime,hzdate,hztime,isurgent,applicantcode ,applicantname,auditorcode,auditorname,makercode,makername,hstatus,ostatus,printstatus,iprintcount ,ustatus,REMARK,ownercode,erp_corp ,erp_warehouseid,erp_ordercode,erp_coopordercode,shopid,erp_orderID,shortstatus,mtype,ispay,isgetself,isFromDS,outtype,platcode,pmt_order,deliverycode,driver,carcode,drivertel,y_ordercode,custname_new,city_new,Express,receiver,phone,address,o_ordercode,ordertype,E_PalletForm,province,city,area)
	                                             select warehousecode,ordercode,custcode,billtype,orderdate,ordertime,'" + ReveiptDate + @"',receiptdate,receipttime,hzdate,hztime,isurgent,applicantcode ,applicantname,auditorcode,auditorname,makercode,makername,hstatus,ostatus,printstatus,iprintcount ,'1',REMARK,ownercode,erp_corp ,erp_warehouseid,erp_ordercode,erp_coopordercode,shopid,erp_orderID,shortstatus,mtype,ispay,isgetself,isFromDS,'1' ,dbo.GetCust_loadordernew(custcode,warehousecode),pmt_order,deliverycode,driver,carcode,drivertel,y_ordercode,custname_new,city_new,Express,receiver,phone,address,ordercode,dbo.getOrderType_SO(billtype) as ordertype,E_PalletForm,province,city,area  from so_order_h_receive where ordercode ='" + OrderCode + @"' and warehousecode = '" + p_warehousecode + "' ";
                                        odbcConnEx.commandText = sql;
                                        odbcConnEx.ExecuteScalar();
                                        #region ----插入订单出入库明细-----
                                        // Bill type 3 splits lines by sign. Lines with ordernum
                                        // above zero go to so_order_b as outbound lines with
                                        // clflag 'Y', with ini_ID and receiveid both keeping the
                                        // staging line id. Lines below zero feed the inbound
                                        // po_order_h and po_order_b rows with orderType 'C'. Lines
                                        // with ordernum 0 go to neither side.
                                        if(BillType=="3")
                                        {
                                            //出库明细：拆卸部分
                                            sql = @"insert into so_order_b(ordercode,invcode,invname,unitcode,rprice,ordernum,nmoney,producenum,storagecode,erp_orderbid,erp_corp,erp_warehouseid ,outnum,shortnum,fhnum,hdcodeb_ID,p_shop_id,p_product_id,clflag,ini_ID,bproducedate,eproducedate,producedate,expirydate,orderbid_pre,producenum_in,producenum_Pro,producenum_supplier,receiveid,FIsFree) 
                                            select ordercode,invcode,invname,unitcode,rprice,ordernum,nmoney,producenum,storagecode,erp_orderbid,erp_corp,erp_warehouseid ,outnum,shortnum,fhnum,hdcodeb_ID,p_shop_id,p_product_id,'Y',id,bproducedate,eproducedate,producedate,expirydate,orderbid_pre,producenum_in,producenum_Pro,producenum_supplier,id,FIsFree from so_order_b_receive where ordercode ='" + OrderCode + "' and  ordernum>0  ";
                                            odbcConnEx.commandText = sql;
                                            odbcConnEx.ExecuteScalar();
                                            //入库明细
                                            sql = @"insert into po_order_h( warehousecode,ownercode,ordercode,custcode,billtype,orderdate,ordertime,prearrivaldate,orderstatus,makercode,makername,erp_corp,erp_warehouseid,isback,ispay,orderType,tmsflag  ,deliverycode,erp_orderid,auditorcode,auditorname,erp_ordercode,printstatus,iprintcount,receiptcount,isFromDS,remark,qhstatus) 
	                                                select a.warehousecode,a.ownercode,a.ordercode,a.custcode,a.billtype,a.orderdate,a.ordertime,'" + ReveiptDate + @"','1',a.makercode,a.makername,b.erp_corp,b.erp_warehouseid,'Y','N','C','N' ,a.deliverycode,a.erp_orderID,a.auditorcode,a.auditorname,a.erp_ordercode,'N',0,0,'N',a.remark,'0' from so_order_h_receive a, so_order_b_receive b where a.ordercode=b.ordercode 
	                                                 and  a.ordercode ='" + OrderCode + @"' and a.warehousecode = '" + p_warehousecode + "' and b.ordernum<0";
                                            odbcConnEx.commandText = sql;
                                            odbcConnEx.ExecuteScalar();
                                            // Inbound lines take abs(ordernum) as both ordernum
                                            // and ordernum_r, so a staging quantity of -4 becomes
                                            // 4. Name and spec come from dbo.getinvname and
                                            // dbo.getinvspec.
                                            sql = @"insert into po_order_b(ordercode,invcode,invname,unitcode,invspec,inprice,ordernum,ordernum_r,nmoney,producenum,expirydate,producedate,producenum_in,producenum_Pro,producenum_supplier,erp_order_bid,receiveid)
                                        select ordercode,invcode,dbo.getinvname(invcode),unitcode,dbo.getinvspec(invcode),rprice,abs(ordernum),abs(ordernum),nmoney,producenum,expirydate,producedate,producenum_in,producenum_Pro,producenum_supplier,erp_orderbid,id
                                        from so_order_b_receive where ordercode ='" + OrderCode + "' and  ordernum<0";
                                            odbcConnEx.commandText = sql;
                                            odbcConnEx.ExecuteScalar();
                                        }
                                        else if(BillType=="4"){
                                            //出库明细：组装部分
                                            sql = @" insert into so_order_b(ordercode,invcode,invname,unitcode,rprice,ordernum,nmoney,producenum,storagecode,erp_orderbid,erp_corp,erp_warehouseid ,outnum,shortnum,fhnum,hdcodeb_ID,p_shop_id,p_product_id,clflag,ini_ID,bproducedate,eproducedate,producedate,expirydate,orderbid_pre,producenum_in,producenum_Pro,producenum_supplier,receiveid,FIsFree) 
                                                select ordercode,invcode,invname,unitcode,rprice,ordernum,nmoney,producenum,storagecode,erp_orderbid,erp_corp,erp_warehouseid ,outnum,shortnum,fhnum,hdcodeb_ID,p_shop_id,p_product_id,'Y',id,bproducedate,eproducedate,producedate,expirydate,orderbid_pre,producenum_in,producenum_Pro,producenum_supplier,id,FIsFree from so_order_b_receive where ordercode ='" + OrderCode + "' and  isnull(IsReceipt,'N')='N'";
                                            // Bill type 4 splits lines by IsReceipt instead of
                                            // sign. Lines with IsReceipt null or 'N' go outbound,
                                            // and lines with 'Y' go inbound under orderType 'D'.
                                            odbcConnEx.commandText = sql;
                                            odbcConnEx.ExecuteScalar();
                                            //入库明细
                                            sql = @"insert into po_order_h( warehousecode,ownercode,ordercode,custcode,billtype,orderdate,ordertime,prearrivaldate,orderstatus,makercode,makername,erp_corp,erp_warehouseid,isback,ispay,orderType,tmsflag  ,deliverycode,erp_orderid,auditorcode,auditorname,erp_ordercode,printstatus,iprintcount,receiptcount,isFromDS,remark) 
	                                                select top 1 a.warehousecode,a.ownercode,a.ordercode,a.custcode,a.billtype,a.orderdate,a.ordertime,'" + ReveiptDate + @"','1',a.makercode,a.makername,b.erp_corp,b.erp_warehouseid,'Y','N','D','N' ,a.deliverycode,a.erp_orderID,a.auditorcode,a.auditorname,a.erp_ordercode,'N',0,0,'N',a.remark from so_order_h_receive a, so_order_b_receive b where a.ordercode=b.ordercode 
	                                                 and  a.ordercode ='" + OrderCode + @"' and a.warehousecode = '" + p_warehousecode + "' and isnull(b.IsReceipt,'N')='Y'";
                                            // The inbound header selects top 1 over the join with
                                            // IsReceipt 'Y' lines. One po_order_h row is written
                                            // when at least one such line exists, and none
                                            // otherwise.
                                            odbcConnEx.commandText = sql;
                                            odbcConnEx.ExecuteScalar();
                                            sql = @"insert into po_order_b(ordercode,invcode,invname,unitcode,invspec,inprice,ordernum,ordernum_r,nmoney,producenum,expirydate,producedate,producenum_in,producenum_Pro,producenum_supplier,erp_order_bid,receiveid)
                                        select ordercode,invcode,dbo.getinvname(invcode),unitcode,dbo.getinvspec(invcode),rprice,abs(ordernum),abs(ordernum),nmoney,producenum,expirydate,producedate,producenum_in,producenum_Pro,producenum_supplier,erp_orderbid,id
                                        from so_order_b_receive where ordercode ='" + OrderCode + "' and   isnull(IsReceipt,'N')='Y' ";
                                            odbcConnEx.commandText = sql;
                                            odbcConnEx.ExecuteScalar();
                                        }
                                        #endregion


                                        // This path ends like the normal one. The staging header
                                        // becomes 'H' with an empty remark, a so_order_finish row
                                        // and an order log row are added, the work is committed,
                                        // and continue skips the outtype and line-mode logic.
                                        sql = "update so_order_h_receive set ustatus ='H',remark_receive='' where ordercode ='" + OrderCode + "'";
                                        odbcConnEx.commandText = sql;
                                        odbcConnEx.ExecuteScalar();
                                        last2 = DateTime.Now;
                                        cha = last2.Subtract(last1);

                                        addLog(OrderCode + "更新order_h耗时:" + cha.TotalMilliseconds); last1 = DateTime.Now;
                                        // so_order_finish receives status '0', a remark built from
                                        // dbo.getwarehousename_f for the warehouse, empty delivery
                                        // fields, and the server time as AddDate.
                                        sql = @"insert into so_order_finish(warehousecode,ordercode,status,remark,deliveryCode,deliveryName,AddDate) 
                                        select warehousecode,ordercode,'0','您的订单已进入'+dbo.getwarehousename_f(warehousecode),'','',getdate() 
                                        from so_order_h_receive where warehousecode = '" + p_warehousecode + "' and ordercode ='" + OrderCode + "'";
                                        odbcConnEx.commandText = sql;
                                        odbcConnEx.ExecuteScalar();
                                        // GetOrderOpationSQL only builds the SQL text for the
                                        // order log entry. It is executed here on odbcConnEx
                                        // together with the order's inserts.
                                        sql = GetOrderOpationSQL(OrderCode, operationCode1, "接收至WMS", "", p_warehousecode);
                                        odbcConnEx.commandText = sql;
                                        odbcConnEx.ExecuteScalar();
                                        last2 = DateTime.Now;
                                        cha = last2.Subtract(last1);
                                        addLog(OrderCode+"插入finish耗时:" + cha.TotalMilliseconds); last1 = DateTime.Now;
                                        odbcConnEx.Commit();
                                        continue;
                                    }
                                    #endregion
                                    #region 判断是否为纸质单据拣选
                                    // Header outtype is chosen in priority order. Paper picking
                                    // gives '0'. Otherwise urgent or self-pickup gives '1'.
                                    // Otherwise mtype '1' looks at large items, and anything else
                                    // takes p_clno. Example: a non-urgent mtype '0' order with
                                    // strategy 043 at "3" gets outtype '3'.
                                    if (paperpickflag.Equals("Y"))
                                    {
                                        sql = @"insert into so_order_h( warehousecode,ordercode,custcode,billtype,orderdate,ordertime,prearrivaldate,receiptdate,receipttime,hzdate,hztime,isurgent,applicantcode ,applicantname,auditorcode,auditorname,makercode,makername,hstatus,ostatus,printstatus,iprintcount ,ustatus,REMARK,ownercode,erp_corp ,erp_warehouseid,erp_ordercode,erp_coopordercode,shopid,erp_orderID,shortstatus,mtype,ispay,isgetself,isFromDS,outtype,platcode,pmt_order,deliverycode,driver,carcode,drivertel,y_ordercode,custname_new,city_new,Express,receiver,phone,address,o_ordercode,ordertype,E_PalletForm,province,city,area)
	                                             select warehousecode,ordercode,custcode,billtype,orderdate,ordertime,'" + ReveiptDate + @"',receiptdate,receipttime,hzdate,hztime,isurgent,applicantcode ,applicantname,auditorcode,auditorname,makercode,makername,hstatus,ostatus,printstatus,iprintcount ,'1',REMARK,ownercode,erp_corp ,erp_warehouseid,erp_ordercode,erp_coopordercode,shopid,erp_orderID,shortstatus,mtype,ispay,isgetself,isFromDS,'0',dbo.GetCust_loadordernew(custcode,warehousecode),pmt_order,deliverycode,driver,carcode,drivertel,y_ordercode,custname_new,city_new,Express,receiver,phone,address,ordercode,dbo.getOrderType_SO(billtype) as ordertype,E_PalletForm,province,city,area  from so_order_h_receive where ordercode ='" + OrderCode + @"' and warehousecode = '" + p_warehousecode + "'";
                                        odbcConnEx.commandText = sql;
                                        odbcConnEx.ExecuteScalar();
                                        last2 = DateTime.Now;
                                        cha = last2.Subtract(last1);
                                        addLog(OrderCode+"纸质单据提交耗时:" + cha.TotalMilliseconds); last1 = DateTime.Now;
                                    }
                                    else
                                    {
                                        #region 如果是紧急订单或者自提订单，不需要播种、打印等流程
                                        // Here only the exact value "Y" on either flag counts. The
                                        // date step, by contrast, treated anything but "N" as
                                        // urgent.
                                        if (IsUrgent.Equals("Y") || IsGetSelf.Equals("Y"))
                                        {
                                            sql = @"insert into so_order_h( warehousecode,ordercode,custcode,billtype,orderdate,ordertime,prearrivaldate,receiptdate,receipttime,hzdate,hztime,isurgent,applicantcode ,applicantname,auditorcode,auditorname,makercode,makername,hstatus,ostatus,printstatus,iprintcount ,ustatus,REMARK,ownercode,erp_corp ,erp_warehouseid,erp_ordercode,erp_coopordercode,shopid,erp_orderID,shortstatus,mtype,ispay,isgetself,isFromDS,outtype,platcode,pmt_order,deliverycode,driver,carcode,drivertel,y_ordercode,custname_new,city_new,Express,receiver,phone,address,o_ordercode,ordertype,E_PalletForm,province,city,area) 						
                                                    select warehousecode,ordercode,custcode,billtype,orderdate,ordertime,'" + ReveiptDate + @"',receiptdate,receipttime,hzdate,hztime,isurgent,applicantcode ,applicantname,auditorcode,auditorname,makercode,makername,hstatus,ostatus,printstatus,iprintcount ,'1',REMARK,ownercode,erp_corp ,erp_warehouseid,erp_ordercode,erp_coopordercode,shopid,erp_orderID,shortstatus,mtype,ispay,isgetself,isFromDS,'1',dbo.GetCust_loadordernew(custcode,warehousecode),pmt_order,deliverycode,driver,carcode,drivertel,y_ordercode,custname_new,city_new,Express,receiver,phone,address,ordercode,dbo.getOrderType_SO(billtype) as ordertype,E_PalletForm,province,city,area   from so_order_h_receive where ordercode ='" + OrderCode + @"' and warehousecode = '" + p_warehousecode + "'";
                                            odbcConnEx.commandText = sql;
                                            odbcConnEx.ExecuteScalar();
                                            last2 = DateTime.Now;
                                            cha = last2.Subtract(last1);
                                            addLog(OrderCode+"紧急自提提交耗时:" + cha.TotalMilliseconds); last1 = DateTime.Now;
                                        }
                                        else if (p_mtype == "1")
                                        {
                                            #region 摘果订单
                                            if (goutnum == "1")
                                            {
                                                sql = @"insert into so_order_h( warehousecode,ordercode,custcode,billtype,orderdate,ordertime,prearrivaldate,receiptdate,receipttime,hzdate,hztime,isurgent,applicantcode ,applicantname,auditorcode,auditorname,makercode,makername,hstatus,ostatus,printstatus,iprintcount ,ustatus,REMARK,ownercode,erp_corp ,erp_warehouseid,erp_ordercode,erp_coopordercode,shopid,erp_orderID,shortstatus,mtype,ispay,isgetself,isFromDS,outtype,platcode,pmt_order,deliverycode,driver,carcode,drivertel,y_ordercode,custname_new,city_new,Express,receiver,phone,address,o_ordercode,ordertype,province,city,area) 						
                                                        select warehousecode,ordercode,custcode,billtype,orderdate,ordertime,'" + ReveiptDate + @"',receiptdate,receipttime,hzdate,hztime,isurgent,applicantcode ,applicantname,auditorcode,auditorname,makercode,makername,hstatus,ostatus,printstatus,iprintcount ,'1',REMARK,ownercode,erp_corp ,erp_warehouseid,erp_ordercode,erp_coopordercode,shopid,erp_orderID,shortstatus,mtype,ispay,isgetself,isFromDS,'1' ,dbo.GetCust_loadordernew(custcode,warehousecode),pmt_order,deliverycode,driver,carcode,drivertel,y_ordercode,custname_new,city_new,Express,receiver,phone,address,ordercode,dbo.getOrderType_SO(billtype) as ordertype,province,city,area  from so_order_h_receive where ordercode ='" + OrderCode + @"' and warehousecode = '" + p_warehousecode + "' ";
                                                odbcConnEx.commandText = sql;
                                                odbcConnEx.ExecuteScalar();
                                                last2 = DateTime.Now;
                                                cha = last2.Subtract(last1);
                                                addLog(OrderCode+"大客户摘果耗时:" + cha.TotalMilliseconds); last1 = DateTime.Now;
                                            }
                                            else
                                            {
                                                #region 判断是否是大件异形
                                                // The large-item query runs through odbcConnEx,
                                                // inside the open transaction. With no line whose
                                                // item is isbig 'Y' (status '1'), outtype is p_clno;
                                                // with at least one (status '0'), outtype is '1'.
                                                // Example: mtype '1' with strategy 041 at "2" yields
                                                // '2' without large items and '1' with one.
                                                sql = @"select ordercode from so_order_b_receive where ordercode ='" + OrderCode + "' and invcode in(select invcode from bd_inventory_property where isnull(isbig,'N')='Y' and warehousecode ='" + p_warehousecode + "') ";
                                                string[,] result2 = _WMSService._QueryData(sql, odbcConnEx);
                                                if (result2[0, 0] == "1")
                                                {
                                                    sql = @"insert into so_order_h( warehousecode,ordercode,custcode,billtype,orderdate,ordertime,prearrivaldate,receiptdate,receipttime,hzdate,hztime,isurgent,applicantcode ,applicantname,auditorcode,auditorname,makercode,makername,hstatus,ostatus,printstatus,iprintcount ,ustatus,REMARK,ownercode,erp_corp ,erp_warehouseid,erp_ordercode,erp_coopordercode,shopid,erp_orderID,shortstatus,mtype,ispay,isgetself,isFromDS,outtype,platcode,pmt_order,deliverycode,driver,carcode,drivertel,y_ordercode,custname_new,city_new,Express,receiver,phone,address,o_ordercode,ordertype,E_PalletForm,province,city,area) 						
                                                    select warehousecode,ordercode,custcode,billtype,orderdate,ordertime,'" + ReveiptDate + @"',receiptdate,receipttime,hzdate,hztime,isurgent,applicantcode ,applicantname,auditorcode,auditorname,makercode,makername,hstatus,ostatus,printstatus,iprintcount ,'1',REMARK,ownercode,erp_corp ,erp_warehouseid,erp_ordercode,erp_coopordercode,shopid,erp_orderID,shortstatus,mtype,ispay,isgetself,isFromDS,'" + p_clno + @"',dbo.GetCust_loadordernew(custcode,warehousecode),pmt_order,deliverycode,driver,carcode,drivertel,y_ordercode,custname_new,city_new,Express,receiver,phone,address,ordercode,dbo.getOrderType_SO(billtype) as ordertype,E_PalletForm,province,city,area   from so_order_h_receive where ordercode ='" + OrderCode + @"' and warehousecode = '" + p_warehousecode + "' ";
                                                    odbcConnEx.commandText = sql;
                                                    odbcConnEx.ExecuteScalar();
                                                    last2 = DateTime.Now;
                                                    cha = last2.Subtract(last1);
                                                    addLog(OrderCode+"无大件异形耗时:" + cha.TotalMilliseconds); last1 = DateTime.Now;
                                                }
                                                else if (result2[0, 0] == "0")
                                                {
                                                    sql = @"insert into so_order_h( warehousecode,ordercode,custcode,billtype,orderdate,ordertime,prearrivaldate,receiptdate,receipttime,hzdate,hztime,isurgent,applicantcode ,applicantname,auditorcode,auditorname,makercode,makername,hstatus,ostatus,printstatus,iprintcount ,ustatus,REMARK,ownercode,erp_corp ,erp_warehouseid,erp_ordercode,erp_coopordercode,shopid,erp_orderID,shortstatus,mtype,ispay,isgetself,isFromDS,outtype,platcode,pmt_order,deliverycode,driver,carcode,drivertel,y_ordercode,custname_new,city_new,Express,receiver,phone,address,o_ordercode,ordertype,E_PalletForm,province,city,area) 						
                                                    select warehousecode,ordercode,custcode,billtype,orderdate,ordertime,'" + ReveiptDate + @"',receiptdate,receipttime,hzdate,hztime,isurgent,applicantcode ,applicantname,auditorcode,auditorname,makercode,makername,hstatus,ostatus,printstatus,iprintcount ,'1',REMARK,ownercode,erp_corp ,erp_warehouseid,erp_ordercode,erp_coopordercode,shopid,erp_orderID,shortstatus,mtype,ispay,isgetself,isFromDS,'1' ,dbo.GetCust_loadordernew(custcode,warehousecode),pmt_order,deliverycode,driver,carcode,drivertel,y_ordercode,custname_new,city_new,Express,receiver,phone,address,ordercode,dbo.getOrderType_SO(billtype) as ordertype,E_PalletForm,province,city,area  from so_order_h_receive where ordercode ='" + OrderCode + @"' and warehousecode = '" + p_warehousecode + "' ";
                                                    odbcConnEx.commandText = sql;
                                                    odbcConnEx.ExecuteScalar();
                                                    last2 = DateTime.Now;
                                                    cha = last2.Subtract(last1);
                                                    addLog(OrderCode+"大件异形耗时:" + cha.TotalMilliseconds); last1 = DateTime.Now;
                                                }
                                                else
                                                {
                                                    SetLock(p_warehousecode, false, DBNo);
                                                    odbcConn.Close();
                                                    res[0] = "-1";
                                                    res[1] = "订单" + OrderCode + "汇总失败:查询订单商品大件属性出错,sql语句:" + sql + " 原因:" + result2[0, 1];
                                                    return res;
                                                }
                                                #endregion
                                            }

                                            #endregion
                                        }
                                        else
                                        {
                                            // Any other mtype ('0', '2' or '4') writes p_clno as
                                            // outtype. In DoHZ that is the strategy value for '0'
                                            // and '2', and "1" for '4'.
                                            sql = @"insert into so_order_h( warehousecode,ordercode,custcode,billtype,orderdate,ordertime,prearrivaldate,receiptdate,receipttime,hzdate,hztime,isurgent,applicantcode ,applicantname,auditorcode,auditorname,makercode,makername,hstatus,ostatus,printstatus,iprintcount ,ustatus,REMARK,ownercode,erp_corp ,erp_warehouseid,erp_ordercode,erp_coopordercode,shopid,erp_orderID,shortstatus,mtype,ispay,isgetself,isFromDS,outtype,platcode,pmt_order,deliverycode,driver,carcode,drivertel,y_ordercode,custname_new,city_new,Express,receiver,phone,address,o_ordercode,ordertype,E_PalletForm,province,city,area) 						
                                            select warehousecode,ordercode,custcode,billtype,orderdate,ordertime,'" + ReveiptDate + @"',receiptdate,receipttime,hzdate,hztime,isurgent,applicantcode ,applicantname,auditorcode,auditorname,makercode,makername,hstatus,ostatus,printstatus,iprintcount ,'1',REMARK,ownercode,erp_corp ,erp_warehouseid,erp_ordercode,erp_coopordercode,shopid,erp_orderID,shortstatus,mtype,ispay,isgetself,isFromDS,'" + p_clno + @"',dbo.GetCust_loadordernew(custcode,warehousecode),pmt_order,deliverycode,driver,carcode,drivertel,y_ordercode,custname_new,city_new,Express,receiver,phone,address,ordercode,dbo.getOrderType_SO(billtype) as ordertype,E_PalletForm,province,city,area  from so_order_h_receive where ordercode ='" + OrderCode + @"' and warehousecode = '" + p_warehousecode + "' ";
                                            odbcConnEx.commandText = sql;
                                            odbcConnEx.ExecuteScalar();
                                            last2 = DateTime.Now;
                                            cha = last2.Subtract(last1);
                                            addLog(OrderCode+"插入so_order_h耗时:" + cha.TotalMilliseconds); last1 = DateTime.Now;
                                        }
                                        #endregion
                                    }
                                    #endregion
                                    #region  插入明细
                                    // Mode "1" walks the order's lines one by one, so that each
                                    // line can be copied whole or split by its package size.
                                    if (p_clno.Equals("1"))
                                    {
                                        // WITH (READPAST) skips staging lines locked by other
                                        // transactions. A locked line is then neither copied nor
                                        // reported for this order.
                                        string selectDetail = @" select id,invCode,ordernum,erp_corp,erp_warehouseid from 
                                        so_order_b_receive with (READPAST)   where ordercode ='"+OrderCode+@"' ";
                                        // The line query runs on odbcConnEx. A null result is a
                                        // failed read, which clears the lock, rolls back and stops
                                        // the run with '-1'.
                                        List<Hashtable> _Listdetail = odbcConnEx.QueryData(selectDetail);
                                        if (_Listdetail == null)
                                        {
                                            SetLock(p_warehousecode, false, DBNo);
                                            odbcConnEx.Rollback();
                                            odbcConn.Close();
                                            res[0] = "-1";
                                            res[1] = "订单" + OrderCode + "汇总出错,查询预处理订单失败,sql语句:" + selectDetail;
                                            return res;
                                        }
                                        if (_Listdetail.Count == 0)
                                        {
                                           continue;
                                        }
                                        foreach (Hashtable h1 in _Listdetail)
                                        {
                                            Hashtable detail_h1 = h1;
                                            string id = _pf.IfNull(detail_h1["id"]);
                                            string invCode = _pf.IfNull(detail_h1["invCode"]);
                                            string ordernum = _pf.IfNull(detail_h1["ordernum"]);
                                            string erpCorp = _pf.IfNull(detail_h1["erp_corp"]);
                                            string erpWarehouse = _pf.IfNull(detail_h1["erp_warehouseid"]);
                                            decimal bs = 1;
                                            // ordernum is parsed as a decimal. Empty or
                                            // non-numeric text throws, and the per-order catch
                                            // rolls the order back and stops the run with '-1'.
                                            decimal cf = decimal.Parse(ordernum);
                                            decimal zj = 0;
                                            decimal ls = 0;
                                            string zlfh_erp = "";

                                            // For bill types whose iszlfl is "N", each line is
                                            // copied unchanged with clflag 'Y'. Its quantity,
                                            // prices and dates come straight from the staging
                                            // line, and producenum_pre is carried as well.
                                            if (iszlfl_bill.Equals("N"))
                                            {
                                                sql = @"insert into so_order_b(ordercode,invcode,invname,unitcode,rprice,ordernum,nmoney,producenum,storagecode,erp_orderbid,erp_corp,erp_warehouseid ,outnum,shortnum,fhnum,hdcodeb_ID,p_shop_id,p_product_id,clflag,ini_ID,bproducedate,eproducedate,producedate,expirydate,orderbid_pre,producenum_pre,producenum_in,producenum_Pro,producenum_supplier,receiveid,FIsFree) 
                                            select ordercode,invcode,invname,unitcode,rprice,ordernum,nmoney,producenum,storagecode,erp_orderbid,erp_corp,erp_warehouseid ,outnum,shortnum,fhnum,hdcodeb_ID,p_shop_id,p_product_id,'Y',id,bproducedate,eproducedate,producedate,expirydate,orderbid_pre,producenum_pre,producenum_in,producenum_Pro,producenum_supplier,id,FIsFree from so_order_b_receive where ordercode ='" + OrderCode + "' and id = " + id;
                                                odbcConnEx.commandText = sql;
                                                odbcConnEx.ExecuteScalar();
                                                last2 = DateTime.Now;
                                                cha = last2.Subtract(last1);
                                                addLog(OrderCode+"iszlfl_bill=N耗时:" + cha.TotalMilliseconds); last1 = DateTime.Now;
                                            }
                                            else
                                            {
                                                if (iszlfl_cust.Equals("N"))//插入到商品明细
                                                {
                                                    sql = @"insert into so_order_b(ordercode,invcode,invname,unitcode,rprice,ordernum,nmoney,producenum,storagecode,erp_orderbid,erp_corp,erp_warehouseid ,outnum,shortnum,fhnum,hdcodeb_ID,p_shop_id,p_product_id,clflag,ini_ID,bproducedate,eproducedate,producedate,expirydate,orderbid_pre,producenum_in,producenum_Pro,producenum_supplier,receiveid,FIsFree) 
                                            select ordercode,invcode,invname,unitcode,rprice,ordernum,nmoney,producenum,storagecode,erp_orderbid,erp_corp,erp_warehouseid ,outnum,shortnum,fhnum,hdcodeb_ID,p_shop_id,p_product_id,'Y',id,bproducedate,eproducedate,producedate,expirydate,orderbid_pre,producenum_in,producenum_Pro,producenum_supplier,id,FIsFree from so_order_b_receive where id = " + id;
                                                    odbcConnEx.commandText = sql;
                                                    odbcConnEx.ExecuteScalar();
                                                    last2 = DateTime.Now;
                                                    cha = last2.Subtract(last1);
                                                    addLog(OrderCode+"iszlfl=N耗时:" + cha.TotalMilliseconds); last1 = DateTime.Now;
                                                }
                                                else
                                                {
                                                    #region 判断erp对应关系是否将零货分离，ERP账套维护在明细，库区维护在货主
                                                    // Looks up iszlfl for the line's ERP corp and
                                                    // warehouse in bd_erpstoreinfo, reading 'Y' when
                                                    // null. A missing row or an empty value rejects the
                                                    // whole order: Rollback drops the header and lines
                                                    // written so far, the remark is written and
                                                    // committed, detailError is set, and the line loop
                                                    // breaks.
                                                    sql = @"select isnull(iszlfl,'Y') from bd_erpstoreinfo where erp_corp ='" + erpCorp + "' and erp_warehouseid = '" + erpWarehouse + "'";
                                                    infos = _WMSService._QueryData(sql, DBNo);

                                                    if (infos[0, 0] == "1")
                                                    {
                                                        odbcConnEx.Rollback();
                                                        detailError = true;
                                                        string ErrorString = "订单" + OrderCode + "无货主" + erpCorp + "对应ERP仓库" + erpWarehouse + "信息";
                                                        res[0] = "1";
                                                        res[1] += ErrorString + BreakOne;
                                                        OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                                        OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                        where ordercode ='" + OrderCode + "'"; ;
                                                        odbcConnEx.ExecuteScalar();
                                                        odbcConnEx.Commit();
                                                        break;
                                                    }

                                                    if (infos[0, 0].Equals("0"))
                                                    {
                                                        if (infos[1, 0].Equals(""))
                                                        {
                                                            odbcConnEx.Rollback();
                                                            detailError = true;
                                                            string ErrorString = "订单" + OrderCode + "货主" + erpCorp + "有未维护的是否整件原装出库信息";
                                                            res[0] = "1";
                                                            res[1] += ErrorString + BreakOne;
                                                            OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                                            OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                            where ordercode ='" + OrderCode + "'"; ;
                                                            odbcConnEx.ExecuteScalar();
                                                            odbcConnEx.Commit();
                                                            break;
                                                        }
                                                        else
                                                        {
                                                            zlfh_erp = infos[1, 0];
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // An error reading bd_erpstoreinfo clears the lock,
                                                        // rolls back, closes the connection and stops the
                                                        // run with '-1'.
                                                        SetLock(p_warehousecode, false, DBNo);
                                                        odbcConnEx.Rollback();
                                                        odbcConn.Close();
                                                        res[0] = "-1";
                                                        res[1] = "订单" + OrderCode + "汇总失败:查询ERP仓库主档出错,sql语句:"
                                                                + sql + " 原因:" + infos[0, 1];
                                                        return res;
                                                    }
                                                    last2 = DateTime.Now;
                                                    cha = last2.Subtract(last1);
                                                    addLog(OrderCode+"erp对应关系耗时:" + cha.TotalMilliseconds); last1 = DateTime.Now;
                                                    #endregion
                                                    // An ERP store set to "N" copies the line unchanged
                                                    // with clflag 'Y'. Any other value continues to the
                                                    // package split below.
                                                    if (zlfh_erp.Equals("N"))
                                                    {
                                                        sql = @"insert into so_order_b(ordercode,invcode,invname,unitcode,rprice,ordernum,nmoney,producenum,storagecode,erp_orderbid,erp_corp,erp_warehouseid ,outnum,shortnum,fhnum,hdcodeb_ID,p_shop_id,p_product_id,clflag,ini_ID,bproducedate,eproducedate,producedate,expirydate,orderbid_pre,producenum_in,producenum_Pro,producenum_supplier,receiveid,FIsFree) 
                                            select ordercode,invcode,invname,unitcode,rprice,ordernum,nmoney,producenum,storagecode,erp_orderbid,erp_corp,erp_warehouseid ,outnum,shortnum,fhnum,hdcodeb_ID,p_shop_id,p_product_id,'Y',id,bproducedate,eproducedate,producedate,expirydate,orderbid_pre,producenum_in,producenum_Pro,producenum_supplier,id,FIsFree from so_order_b_receive where id = " + id;
                                                        odbcConnEx.commandText = sql;
                                                        odbcConnEx.ExecuteScalar();
                                                        last2 = DateTime.Now;
                                                        cha = last2.Subtract(last1);
                                                        addLog(OrderCode+"iszlfl_erp耗时:" + cha.TotalMilliseconds); last1 = DateTime.Now;
                                                    }// ERP仓库配置为“否”，直接插入出库明细
                                                    else
                                                    {
                                                        #region 判断货主明细是否为包装含量的倍数
                                                        // package from bd_inventoryinfo is the case size bs
                                                        // used for the split, and it is read through
                                                        // odbcConnEx. An empty package or a missing item row
                                                        // rejects the order the same way as above. A
                                                        // non-numeric package makes decimal.Parse throw into
                                                        // the per-order catch.
                                                        sql = @"select top 1 isnull(package,'') from bd_inventoryinfo where invcode = '" + invCode + "'";
                                                        string[,] result2 = _WMSService._QueryData(sql, odbcConnEx);
                                                        if (result2[0, 0] == "0")
                                                        {
                                                            if (result2[1, 0] == "")
                                                            {
                                                                odbcConnEx.Rollback();
                                                                detailError = true;
                                                                string ErrorString = "订单" + OrderCode + "汇总出错,商品" + invCode + "包装含量不能为空";
                                                                res[0] = "1";
                                                                res[1] += ErrorString + BreakOne;
                                                                OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                                                OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                            where ordercode ='" + OrderCode + "'"; ;
                                                                odbcConnEx.ExecuteScalar();
                                                                odbcConnEx.Commit();
                                                                break;
                                                            }
                                                            bs = decimal.Parse(result2[1, 0]);
                                                            // A package of 0 would make cf / bs below throw a
                                                            // division-by-zero error, so it is rejected here as
                                                            // an order-level reason first.
                                                            if (bs == 0)
                                                            {
                                                                odbcConnEx.Rollback();
                                                                detailError = true;
                                                                string ErrorString = "订单" + OrderCode + "汇总出错,商品" + invCode + "包装含量不能为0";
                                                                res[0] = "1";
                                                                res[1] += ErrorString + BreakOne;
                                                                OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                                                OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                            where ordercode ='" + OrderCode + "'"; ;
                                                                odbcConnEx.ExecuteScalar();
                                                                odbcConnEx.Commit();
                                                                break;
                                                            }
                                                        }
                                                        else if (result2[0, 0] == "1")
                                                        {
                                                            odbcConnEx.Rollback();
                                                            detailError = true;
                                                            string ErrorString = "订单" + OrderCode + "汇总出错,商品" + invCode + "无主档信息";
                                                            res[0] = "1";
                                                            res[1] += ErrorString + BreakOne;
                                                            OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                                            OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                            where ordercode ='" + OrderCode + "'"; ;
                                                            odbcConnEx.ExecuteScalar();
                                                            odbcConnEx.Commit();
                                                            break;
                                                        }
                                                        else
                                                        {
                                                            odbcConnEx.Rollback();
                                                            SetLock(p_warehousecode, false, DBNo);
                                                            odbcConn.Close();
                                                            res[0] = "-1";
                                                            res[1] = "订单" + OrderCode + "汇总出错,查询商品" + invCode
                                                                + "主档信息失败,sql语句:" + sql + " 原因:" + result2[0, 1] + "\r\n";
                                                            return res;
                                                        }
                                                        #endregion
                                                        last2 = DateTime.Now;
                                                        cha = last2.Subtract(last1);
                                                        addLog(OrderCode+"商品信息耗时:" + cha.TotalMilliseconds); last1 = DateTime.Now;
                                                        // zj is the part of the quantity that fills whole
                                                        // cases, and ls is the remainder. Example: ordernum
                                                        // 25 with package 12 gives zj = floor(25/12)*12 = 24
                                                        // and ls = 1, so two lines are written. A quantity
                                                        // of 24 writes only the 24 line, and 5 writes only a
                                                        // loose line of 5. A quantity of 0 or below writes
                                                        // no line: for -5, zj is -12 and ls is -5, neither
                                                        // above zero.
                                                        zj = Math.Floor(cf / bs) * bs;
                                                        ls = cf % bs;
                                                        if (zj > 0)
                                                        {
                                                            isurgentFlag = 1;
                                                            // The whole-case line gets clflag 'N' and ordernum
                                                            // zj. The remaining columns come from the staging
                                                            // line, and Convert.ToString(zj) places the number
                                                            // directly into the SQL text.
                                                            sql = @"insert into so_order_b(ordercode,invcode,invname,unitcode,rprice,ordernum,nmoney,producenum,storagecode,erp_orderbid,erp_corp,erp_warehouseid ,outnum,shortnum,fhnum,hdcodeb_ID,p_shop_id,p_product_id,clflag,ini_ID,bproducedate,eproducedate,producedate,expirydate,orderbid_pre,producenum_in,producenum_Pro,producenum_supplier,receiveid,FIsFree) 
                                            select ordercode,invcode,invname,unitcode,rprice," + Convert.ToString(zj) + @",nmoney,producenum,storagecode,erp_orderbid,erp_corp,erp_warehouseid ,outnum,shortnum,fhnum,hdcodeb_ID,p_shop_id,p_product_id,'N',id 
                                            ,bproducedate,eproducedate,producedate,expirydate,orderbid_pre,producenum_in,producenum_Pro,producenum_supplier,id,FIsFree from so_order_b_receive where id =" + id;
                                                            odbcConnEx.commandText = sql;
                                                            odbcConnEx.ExecuteScalar();
                                                            last2 = DateTime.Now;
                                                            cha = last2.Subtract(last1);
                                                            addLog(OrderCode+"整件数耗时:" + cha.TotalMilliseconds); last1 = DateTime.Now;
                                                        }
                                                        if (ls > 0)
                                                        {
                                                            isgetselfFlag = 1;
                                                            // The loose remainder gets clflag 'Y' and ordernum
                                                            // ls. Both split lines keep the staging id in ini_ID
                                                            // and receiveid, linking them back to one staging
                                                            // line.
                                                            sql = @"insert into so_order_b(ordercode,invcode,invname,unitcode,rprice,ordernum,nmoney,producenum,storagecode,erp_orderbid,erp_corp,erp_warehouseid ,outnum,shortnum,fhnum,hdcodeb_ID,p_shop_id,p_product_id,clflag,ini_ID,bproducedate,eproducedate,producedate,expirydate,orderbid_pre,producenum_in,producenum_Pro,producenum_supplier,receiveid,FIsFree) 
                                            select ordercode,invcode,invname,unitcode,rprice," + Convert.ToString(ls) + @",nmoney,producenum,storagecode,erp_orderbid,erp_corp,erp_warehouseid ,outnum,shortnum,fhnum,hdcodeb_ID,p_shop_id,p_product_id,'Y',id,bproducedate,eproducedate,producedate,expirydate,orderbid_pre,producenum_in,producenum_Pro,producenum_supplier,id,FIsFree from so_order_b_receive where id =" + id;
                                                            odbcConnEx.commandText = sql;
                                                            odbcConnEx.ExecuteScalar();
                                                            last2 = DateTime.Now;
                                                            cha = last2.Subtract(last1);
                                                            addLog(OrderCode+"零件数耗时:" + cha.TotalMilliseconds); last1 = DateTime.Now;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Modes "2" and "3" copy all lines of the order in one
                                    // statement, with no per-line checks. "2" sets clflag 'Y' and
                                    // "3" sets 'N'. The four mode tests are separate ifs, but a
                                    // given p_clno matches at most one.
                                    if (p_clno.Equals("2"))
                                    {
                                        sql = @"insert into so_order_b(ordercode,invcode,invname,unitcode,rprice,ordernum,nmoney,producenum,storagecode,erp_orderbid,erp_corp,erp_warehouseid ,outnum,shortnum,fhnum,hdcodeb_ID,p_shop_id,p_product_id,clflag,ini_ID,bproducedate,eproducedate,producedate,expirydate,orderbid_pre,producenum_in,producenum_Pro,producenum_supplier,receiveid,FIsFree) 
                                            select ordercode,invcode,invname,unitcode,rprice,ordernum,nmoney,producenum,storagecode,erp_orderbid,erp_corp,erp_warehouseid ,outnum,shortnum,fhnum,hdcodeb_ID,p_shop_id,p_product_id,'Y',id,bproducedate,eproducedate,producedate,expirydate,orderbid_pre,producenum_in,producenum_Pro,producenum_supplier,id,FIsFree from so_order_b_receive where ordercode ='" + OrderCode + "'";
                                        odbcConnEx.commandText = sql;
                                        odbcConnEx.ExecuteScalar();
                                    }
                                    if (p_clno.Equals("3"))
                                    {
                                        sql = @"insert into so_order_b(ordercode,invcode,invname,unitcode,rprice,ordernum,nmoney,producenum,storagecode,erp_orderbid,erp_corp,erp_warehouseid ,outnum,shortnum,fhnum,hdcodeb_ID,p_shop_id,p_product_id,clflag,ini_ID,bproducedate,eproducedate,producedate,expirydate,orderbid_pre,producenum_in,producenum_Pro,producenum_supplier,receiveid,FIsFree) 
                                            select ordercode,invcode,invname,unitcode,rprice,ordernum,nmoney,producenum,storagecode,erp_orderbid,erp_corp,erp_warehouseid ,outnum,shortnum,fhnum,hdcodeb_ID,p_shop_id,p_product_id,'N',id,bproducedate,eproducedate,producedate,expirydate,orderbid_pre,producenum_in,producenum_Pro,producenum_supplier,id,FIsFree from so_order_b_receive where ordercode ='" + OrderCode + "'";
                                        odbcConnEx.commandText = sql;
                                        odbcConnEx.ExecuteScalar();
                                    }
                                    last2 = DateTime.Now;
                                    cha = last2.Subtract(last1);
                                    addLog(OrderCode+"插入明细1耗时:" + cha.TotalMilliseconds); last1 = DateTime.Now;
                                    // Mode "4" splits every line by package like mode "1", but
                                    // skips the bill-type iszlfl and ERP store checks and reads
                                    // lines without READPAST.
                                    if (p_clno.Equals("4"))
                                    {
                                        string selectDetail = @" select id,invCode,ordernum from 
                                        so_order_b_receive  where ordercode ='"+OrderCode+@"' ";
                                        // Only id, item and quantity are read, because this mode
                                        // never looks up the ERP corp or warehouse of a line.
                                        List<Hashtable> _Listdetail = odbcConnEx.QueryData(selectDetail);
                                        if (_Listdetail == null)
                                        {
                                            SetLock(p_warehousecode, false, DBNo);
                                            odbcConnEx.Rollback();
                                            odbcConn.Close();
                                            res[0] = "-1";
                                            res[1] = "订单" + OrderCode + "汇总摘果+整件摘果零货播种 outtype='4'出错,查询预处理订单,sql语句:" + selectDetail;
                                            return res;
                                        }
                                        if (_Listdetail.Count == 0)
                                        {
                                           continue;
                                        }
                                        foreach (Hashtable h1 in _Listdetail)
                                        {
                                            Hashtable detail_h1 = h1;
                                            string id = _pf.IfNull(detail_h1["id"]);
                                            string invCode = _pf.IfNull(detail_h1["invCode"]);
                                            string ordernum = _pf.IfNull(detail_h1["ordernum"]);
                                            decimal bs = 1;
                                            decimal cf = decimal.Parse(ordernum);
                                            decimal zj = 0;
                                            decimal ls = 0;

                                        #region 判断货主明细是否为包装含量的倍数

                                            sql = @"select top 1 isnull(package,'') from bd_inventoryinfo where invcode = '" + invCode + "'";
                                        string[,] result2 = _WMSService._QueryData(sql, odbcConnEx);
                                        if (result2[0, 0] == "0")
                                        {
                                            if (result2[1, 0] == "")
                                            {
                                                odbcConnEx.Rollback();
                                                detailError = true;
                                                string ErrorString = "订单" + OrderCode + "汇总出错,商品" + invCode + "包装含量不能为空";
                                                res[0] = "1";
                                                res[1] += ErrorString + BreakOne;
                                                OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                                OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                            where ordercode ='" + OrderCode + "'"; ;
                                                odbcConnEx.ExecuteScalar();
                                                odbcConnEx.Commit();
                                                break;
                                            }
                                            bs = decimal.Parse(result2[1, 0]);
                                            // As in mode "1", a zero package is rejected before
                                            // the division below, with a rollback, a committed
                                            // remark and a break out of the line loop.
                                            if (bs == 0)
                                            {
                                                odbcConnEx.Rollback();
                                                detailError = true;
                                                string ErrorString = "订单" + OrderCode + "汇总出错,商品" + invCode + "包装含量不能为0";
                                                res[0] = "1";
                                                res[1] += ErrorString + BreakOne;
                                                OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                                OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                            where ordercode ='" + OrderCode + "'"; ;
                                                odbcConnEx.ExecuteScalar();
                                                odbcConnEx.Commit();
                                                break;
                                            }
                                        }
                                        else if (result2[0, 0] == "1")
                                        {
                                            odbcConnEx.Rollback();
                                            detailError = true;
                                            string ErrorString = "订单" + OrderCode + "汇总出错,商品" + invCode + "无主档信息";
                                            res[0] = "1";
                                            res[1] += ErrorString + BreakOne;
                                            OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                            OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                            where ordercode ='" + OrderCode + "'"; ;
                                            odbcConnEx.ExecuteScalar();
                                            odbcConnEx.Commit();
                                            break;
                                        }
                                        else
                                        {
                                            odbcConnEx.Rollback();
                                            SetLock(p_warehousecode, false, DBNo);
                                            odbcConn.Close();
                                            res[0] = "-1";
                                            res[1] = "订单" + OrderCode + "汇总出错,查询商品" + invCode
                                                + "主档信息失败,sql语句:" + sql + " 原因:" + result2[0, 1] + "\r\n";
                                            return res;
                                        }
                                        #endregion
                                        last2 = DateTime.Now;
                                        cha = last2.Subtract(last1);
                                        addLog(OrderCode+"商品信息1耗时:" + cha.TotalMilliseconds); last1 = DateTime.Now;
                                            // Same split as mode "1". Example: ordernum 30 with
                                            // package 8 gives zj 24, written with clflag 'N', and
                                            // ls 6, written with clflag 'Y'.
                                            zj = Math.Floor(cf / bs) * bs;
                                            ls = cf % bs;
                                            if (zj > 0)
                                            {
                                                isurgentFlag = 1;
                                                sql = @"insert into so_order_b(ordercode,invcode,invname,unitcode,rprice,ordernum,nmoney,producenum,storagecode,erp_orderbid,erp_corp,erp_warehouseid ,outnum,shortnum,fhnum,hdcodeb_ID,p_shop_id,p_product_id,clflag,ini_ID,bproducedate,eproducedate,producedate,expirydate,orderbid_pre,producenum_in,producenum_Pro,producenum_supplier,receiveid,FIsFree) 
                                            select ordercode,invcode,invname,unitcode,rprice," + Convert.ToString(zj) + @",nmoney,producenum,storagecode,erp_orderbid,erp_corp,erp_warehouseid ,outnum,shortnum,fhnum,hdcodeb_ID,p_shop_id,p_product_id,'N',id 
                                            ,bproducedate,eproducedate,producedate,expirydate,orderbid_pre,producenum_in,producenum_Pro,producenum_supplier,id,FIsFree from so_order_b_receive where id =" + id;
                                                odbcConnEx.commandText = sql;
                                                odbcConnEx.ExecuteScalar();
                                                last2 = DateTime.Now;
                                                cha = last2.Subtract(last1);
                                                addLog(OrderCode+"整件数1耗时:" + cha.TotalMilliseconds); last1 = DateTime.Now;
                                            }
                                            if (ls > 0)
                                            {
                                                isgetselfFlag = 1;
                                                sql = @"insert into so_order_b(ordercode,invcode,invname,unitcode,rprice,ordernum,nmoney,producenum,storagecode,erp_orderbid,erp_corp,erp_warehouseid ,outnum,shortnum,fhnum,hdcodeb_ID,p_shop_id,p_product_id,clflag,ini_ID,bproducedate,eproducedate,producedate,expirydate,orderbid_pre,producenum_in,producenum_Pro,producenum_supplier,receiveid,FIsFree) 
                                            select ordercode,invcode,invname,unitcode,rprice," + Convert.ToString(ls) + @",nmoney,producenum,storagecode,erp_orderbid,erp_corp,erp_warehouseid ,outnum,shortnum,fhnum,hdcodeb_ID,p_shop_id,p_product_id,'Y',id,bproducedate,eproducedate,producedate,expirydate,orderbid_pre,producenum_in,producenum_Pro,producenum_supplier,id,FIsFree from so_order_b_receive where id =" + id;
                                                odbcConnEx.commandText = sql;
                                                odbcConnEx.ExecuteScalar();
                                                last2 = DateTime.Now;
                                                cha = last2.Subtract(last1);
                                                addLog(OrderCode+"零件数1耗时:" + cha.TotalMilliseconds); last1 = DateTime.Now;
                                            }
                                        }
                                    }
                                    // A rejected line already rolled the order back and committed
                                    // its remark. The order is skipped here without the 'H' update
                                    // and stays '-' for a later run.
                                    if (detailError)
                                    {
                                        continue;
                                    }
                                    // Normal completion mirrors the assembly path: the staging
                                    // header goes to 'H' with the remark cleared, a
                                    // so_order_finish row and an order log entry are added, and
                                    // Commit closes this order alone.
                                    sql = "update so_order_h_receive set ustatus ='H',remark_receive='' where ordercode ='" + OrderCode + "'";
                                    odbcConnEx.commandText = sql;
                                    odbcConnEx.ExecuteScalar();
                                    last2 = DateTime.Now;
                                    cha = last2.Subtract(last1);
                                    addLog(OrderCode + "更新order_h耗时:" + cha.TotalMilliseconds); last1 = DateTime.Now;

                                    //插入订单状态
                                    sql = @"insert into so_order_finish(warehousecode,ordercode,status,remark,deliveryCode,deliveryName,AddDate) 
                                        select warehousecode,ordercode,'0','您的订单已进入'+dbo.getwarehousename_f(warehousecode),'','',getdate() 
                                        from so_order_h_receive where warehousecode = '" + p_warehousecode + "' and ordercode ='" + OrderCode + "'";
                                    odbcConnEx.commandText = sql;
                                    odbcConnEx.ExecuteScalar();
                                    string operationCode = "出库订单";
                                    sql = GetOrderOpationSQL(OrderCode, operationCode, "接收至WMS", "", p_warehousecode);
                                    odbcConnEx.commandText = sql;
                                    odbcConnEx.ExecuteScalar();
                                    last2 = DateTime.Now;
                                    cha = last2.Subtract(last1);
                                    addLog(OrderCode+"插入finish耗时:" + cha.TotalMilliseconds); last1 = DateTime.Now;
                                    odbcConnEx.Commit();
                                    #endregion
                                }
                                catch (Exception e)
                                {
                                    // Any exception inside an order's transaction rolls it back,
                                    // clears the lock and stops the whole batch with '-1'. The
                                    // message shows the text last assigned to sql.
                                    odbcConnEx.Rollback();
                                    SetLock(p_warehousecode, false, DBNo);
                                    res[0] = "-1";
                                    res[1] = "订单" + OrderCode + "汇总失败,抛出异常:" + getErrorRowNow(e.StackTrace, FileName)
                                        + "\r\n 错误信息:" + e.Message + "\r\nsql语句:" + sql + "\r\n";
                                    return res;
                                }
                                // Logs the total milliseconds for the order, measured from last,
                                // the timestamp taken when the order started.
                                last2 = DateTime.Now;
                                cha = last2.Subtract(last);
                                addLog(OrderCode + "总耗时:" + cha.TotalMilliseconds + "*****************************");

                                #endregion
                            }


                        }
                        catch (Exception e)
                        {
                            // Catches exceptions raised outside the per-order transaction, such as
                            // a receipt date that cannot be parsed, with the same rollback, lock
                            // release and '-1' result.
                            odbcConnEx.Rollback();
                            SetLock(p_warehousecode, false, DBNo);
                            res[0] = "-1";
                            res[1] = "汇总失败,抛出异常:" + getErrorRowNow(e.StackTrace, FileName)
                                + "\r\n 错误信息:" + e.Message + "\r\nsql语句:" + sql + "\r\n";
                            return res;
                        }
                    }
                }
            }
            finally
            {

                // Disposing in finally releases the connection on each exit, including the early
                // returns that already called Close.
                if (odbcConn != null)
                {
                    odbcConn.Dispose();
                }
            }
            // Status '1' from rejected orders passes through unchanged. An empty or '0' status is
            // reported as '0', and res[1] gets the success text when it holds an empty string.
            if (_pf.IfNull(res[0]) == "" || _pf.IfNull(res[0]) == "0")
            {
                res[0] = "0";
                if (res[1] == "")
                {
                    res[1] = "汇总成功";
                }
            }

            return res;
        }
        #endregion

        #region 入库-创建订单

        /// <summary>
        /// Runs the same lock sequence as DoHZ on lock code 12, then makes a single call to
        /// create_order_So_New. That worker handles pending orders of every mtype and expands BOM
        /// lines, and no strategy is read. The method returns the lock-check codes directly, the
        /// worker's pair when it is not '0', '-1' on an exception, and otherwise '0' with the
        /// success text, or '2' when the lock cannot be cleared.
        /// </summary>
        public string[] So_Receive_New(string p_warehousecode, string DBNo, string Language)
        {

            string BreakOne = "@@"; //坏的回车
            string[] res = new string[2];
            this.p_warehousecode = p_warehousecode;
            // Reads and sets the same sm_hzlock row, lock code 12, that DoHZ uses for this
            // warehouse.
            lockNum = "12";
            _DBNo = DBNo;

            string sql = string.Empty;
            string isRun = "N";
            string message = string.Empty;
            try
            {
                #region  判断是否可以操作出库-订单接收
                sql = "select status from sm_hzlock where lockcode ='12' and warehousecode =? ";
                string[,] Result = _WMSService._QueryData(sql, DBNo, p_warehousecode);
                if (Result[0, 0] == "1")
                {
                    res[0] = "1";
                    res[1] = GetPointInfo("Sys_DDJS_NoLock", Language, DBNo);
                    return res;
                }
                else if (Result[0, 0] == "-1")
                {
                    res[0] = "1";
                    res[1] = string.Format(GetPointInfo("Sys_DDJS_QueryLockError", Language, DBNo), sql, Result[0, 01]);
                    return res;
                }
                isRun = Result[1, 0];
                if (isRun == "Y")
                {
                    res[0] = "2";
                    res[1] = GetPointInfo("Sys_IsRunning", Language, DBNo);
                    return res;
                }
                else
                {
                    string[] py1 = SetLock(p_warehousecode, true, DBNo);
                    if (py1[0] != "0")
                    {
                        return py1;
                    }
                    if (p_warehousecode == string.Empty)
                    {
                        SetLock(p_warehousecode, false, DBNo);
                        res[0] = "1";
                        res[1] = GetPointInfo("Public_WarehouseCodeNotEmpty", Language, DBNo);
                        return res;
                    }

                    #endregion


                    #region 汇总出入库明细
                    // The worker clears the lock on its own error paths. Clearing it again here on
                    // a non-'0' result appends any release error to the worker's message.
                    string[] result = create_order_So_New(p_warehousecode, DBNo);
                    if (result[0] != "0")
                    {
                        string[] py2 = SetLock(p_warehousecode, false, DBNo);
                        if (py2[0] != "0")
                        {
                            result[1] += " \r\n" + py2[1];
                        }
                        return result;
                    }
                    #endregion
                    
                }
              
            }
            catch (Exception ex)
            {
                // An exception during the lock steps or the worker call clears the lock and
                // returns '-1' with the location and message.
                SetLock(p_warehousecode, false, DBNo);
                res[0] = "-1";
                res[1] = "汇总失败:" + getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message;
                return res;
            }
            // Same ending as DoHZ: a failed release yields '2' with "@@" and the release text;
            // otherwise the result is '0' with the success text.
            string[] py3 = SetLock(p_warehousecode, false, DBNo);
            if (py3[0] != "0")
            {
                res[0] = "2";
                res[1] += BreakOne + py3[1];
            }
            else
            {
                res[0] = "0";
                res[1] = "汇总成功";
            }

            return res;
        }


        
        /// <summary>
        /// Processes every pending outbound staging order of the warehouse in one pass, whatever
        /// its mtype, and writes BOM parent lines out as their child items. For each order it
        /// derives the pre-arrival date and runs the bill type, customer, line, item and property
        /// checks of create_order, plus owner/ERP corp agreement and BOM checks. It then copies the
        /// header with its staging outtype, copies plain lines, expands BOM lines and marks the
        /// header 'H'. Rejections set '1' and continue; failed queries and exceptions return '-1'.
        /// </summary>
        public string[] create_order_So_New(string p_warehousecode, string DBNo)
        {
            string BreakOne = "@@"; //坏的回车
            string[] res = new string[2];
            string sql = string.Empty;
            // Same preprocessing as create_order but without an mtype filter. Every '1' header of
            // the warehouse that has at least one line is stamped and marked '-'.
            sql = @" update so_order_h_receive set ustatus ='-',hz_date = convert(varchar(10),getdate(),121), hz_time = convert(varchar(10),getdate(),8) where ordercode in
                       (
                        select distinct so_order_h_receive.ordercode from so_order_h_receive,so_order_b_receive 
                        where so_order_h_receive.ordercode = so_order_b_receive.ordercode 
                        and so_order_h_receive.warehousecode = '" + p_warehousecode + @"' and so_order_h_receive.ustatus ='1'   
                        ) and ustatus ='1' and warehousecode = '" + p_warehousecode + "' ";
            string[] execSQL1 = _WMSService.ExecSQL(sql, DBNo);
            if (execSQL1[0].Equals("-1"))
            {
                SetLock(p_warehousecode, false, DBNo);
                res[0] = "-1";
                res[1] = "订单预处理失败,sql语句:" + sql + " 原因:" + execSQL1[1];
                return res;
            }
            // The select has no mtype filter and no IsZZCX column, so the assembly handling of
            // create_order does not apply in this path.
            sql = @" select  ordercode,custcode,billtype,isurgent,isgetself,isnull(prearrivaldate,'') prearrivaldate,receipttime,receiptdate,ownercode from so_order_h_receive  
                        where warehouseCode='" + p_warehousecode + @"' and ustatus='-'  order by ordercode";

            OdbcConnection odbcConn = _WMSService.OpenConnection(_DBNo);
            try
            {
                if (odbcConn != null)
                {
                    odbcConn.Open();
                    using (OdbcConnEx odbcConnEx = new OdbcConnEx(odbcConn))
                    {
                        try
                        {

                            List<Hashtable> _list = odbcConnEx.QueryData(sql);
                            if (_list == null)
                            {
                                SetLock(p_warehousecode, false, DBNo);
                                odbcConn.Close();
                                res[0] = "-1";
                                res[1] = "汇总出错,查询预处理订单失败,sql语句:" + sql;
                                return res;
                            }
                            if (_list.Count == 0)
                            {
                                SetLock(p_warehousecode, false, DBNo);
                                res[0] = "0";
                                return res;
                            }

                            foreach (Hashtable h in _list)
                            {
                                string OrderCode = _pf.IfNull(h["ordercode"]);
                                string CustCode = _pf.IfNull(h["custcode"]);
                                string BillType = _pf.IfNull(h["billtype"]);
                                string IsUrgent = _pf.IfNull(h["isurgent"]);
                                string IsGetSelf = _pf.IfNull(h["isgetself"]);
                                string ReveiptDate = _pf.IfNull(h["prearrivaldate"]);
                                string ReceiptTime = _pf.IfNull(h["receipttime"]);
                                string ReceiptDate = _pf.IfNull(h["receiptdate"]);
                                string OwnerCode = _pf.IfNull(h["ownercode"]);
                                string iszlfl_bill = "";
                                int isbigcategory = 1;
                                DateTime last5 = DateTime.Now;
                                DateTime last = DateTime.Now;
                                addLog(OrderCode + "*********************开始汇总***********************:" + last5.ToString("yyyy-MM-dd HH:mm:ss"));

                                #region 计算并更新预到货日期
                                // An empty pre-arrival date becomes the receipt date plus one
                                // calendar day, with no urgency, category or schedule rules; a
                                // receipt on a Friday gives the Saturday. Unparsable text throws
                                // into the catch and ends the run.
                                if (ReveiptDate == string.Empty)
                                {
                                    ReveiptDate = System.Convert.ToDateTime(ReceiptDate).AddDays(1).ToString("yyyy-MM-dd");
                                }

                                #endregion
                                string[,] erpcorp = null;
                                #region 校验订单单据的货主和订单明细中的ERP账套是否一致
                                //-- 查询订单单据的货主和订单明细中的ERP账套是否一致
                                sql = @" select invcode,erp_corp from  so_order_b_receive where ordercode='" + OrderCode + "' and isnull(erp_corp,'')<>'" + OwnerCode + "'";
                                erpcorp = _WMSService._QueryData(sql, DBNo);

                                if (erpcorp[0, 0] == "0")
                                {
                                    string allerroe = "";

                                    int result = 1;
                                    for (; result < erpcorp.GetLongLength(0); result++)
                                    {
                                        allerroe = allerroe + "订单" + OrderCode + "中商品" + erpcorp[result, 0] + "的ERP账套号" + erpcorp[result, 1] + "与订单货主" + OwnerCode + "不一致" + BreakOne;
                                    }
                                    res[0] = "1";
                                    res[1] += allerroe;
                                    OdbcConnEx odbcConnEx3 = odbcConnEx;
                                    odbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + allerroe.Replace("@@", ";") + @"' 
                                                        where ordercode ='" + OrderCode + "'";
                                    odbcConnEx.ExecuteScalar();
                                    odbcConnEx.Commit();
                                    continue;
                                }
                                else if (erpcorp[0, 0] == "-1")
                                {
                                    odbcConnEx.Rollback();
                                    SetLock(p_warehousecode, false, DBNo);
                                    odbcConn.Close();
                                    res[0] = "-1";
                                    res[1] = "订单" + OrderCode + "汇总出错,查询订单" + OrderCode + "的货主"
                                                    + OwnerCode + "与明细是否一致失败,sql语句:" + sql + " 原因:" + erpcorp[0, 1] + "\r\n";
                                    return res;
                                }
                                #endregion




                                #region 校验订单的ERP账套和ERP仓库确认对应关系
                               // The ERP corp and warehouse mapping check of create_order runs
                               // here unconditionally. Every unmapped distinct pair is collected
                               // before the order is rejected.
                               sql = "select distinct erp_corp,erp_warehouseid from so_order_b_receive where ordercode='"
                                       + OrderCode + "'";
                                    erpcorp = _WMSService._QueryData(sql, DBNo);

                                    if (erpcorp[0, 0] == "0")
                                    {

                                        string erpcorperror = string.Empty;
                                        string erpwhererror = string.Empty;
                                        int result = 1;
                                        for (; result < erpcorp.GetLongLength(0); result++)
                                        {
                                            sql = @"select areacode from bd_erpstoretoarea where erp_corp='" + erpcorp[result, 0] + @"' 
                                                         and erp_warehouseid='" + erpcorp[result, 1] + @"' and  warehousecode='" + p_warehousecode + "'";
                                            string[,] infoa = _WMSService._QueryData(sql, DBNo);
                                            if (infoa[0, 0] == "1")
                                            {
                                                erpwhererror = erpwhererror + "订单" + OrderCode + "明细中ERP账套" + erpcorp[result, 0] + "和ERP库区" + erpcorp[result, 1] + "未维护对应关系" + BreakOne;
                                            }
                                            else if (infoa[0, 0] == "-1")
                                            {
                                                odbcConnEx.Rollback();
                                                SetLock(p_warehousecode, false, DBNo);
                                                odbcConn.Close();
                                                res[0] = "-1";
                                                res[1] = "订单" + OrderCode + "汇总出错,查询订单" + OrderCode + "ERP账套"
                                                                + erpcorp[result, 0] + "与ERP库区" + erpcorp[result, 1]
                                                                + "对应关系失败,sql语句:" + sql + " 原因:" + infoa[0, 1] + "\r\n";
                                                return res;
                                            }
                                        }
                                        if (erpwhererror != string.Empty)
                                        {
                                            string allerroe = erpcorperror + erpwhererror;
                                            res[0] = "1";
                                            res[1] += allerroe;
                                            OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                            OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + allerroe.Replace("@@", ";") + @"' 
                                                        where ordercode ='" + OrderCode + "'"; ;
                                            odbcConnEx.ExecuteScalar();
                                            odbcConnEx.Commit();
                                            continue;
                                        }
                                    }
                                    else if (erpcorp[0, 0] == "-1")
                                    {
                                        odbcConnEx.Rollback();
                                        SetLock(p_warehousecode, false, DBNo);
                                        odbcConn.Close();
                                        res[0] = "-1";
                                        res[1] = "订单" + OrderCode + "汇总出错,查询订单" + OrderCode + "ERP账套与ERP库区信息失败" +
                                                    ",sql语句:" + sql + " 原因:" + erpcorp[0, 1] + "\r\n";
                                        return res;
                                    }
                                #endregion


                                #region 检测订单上的单据类型是否存在且启用

                                // Bill type rule as in create_order: a billid under S or T must
                                // exist, and an isflag of 'N' or null rejects the order as
                                // disabled.
                                sql = "select isnull(auditflag,'N'),isnull(isflag,'N') from bd_billtype_b where billid ='" + BillType
                                    + "' and billtype in ('S','T') ";
                                string[,] infos = _WMSService._QueryData(sql, DBNo);
                                if (infos[0, 0] == "1")
                                {
                                    string ErrorString = "订单" + OrderCode + "单据类型" + BillType + "不存在";
                                    res[0] = "1";
                                    res[1] += ErrorString + BreakOne;
                                    OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                    OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                where ordercode ='" + OrderCode + "'"; ;
                                    odbcConnEx.ExecuteScalar();
                                    odbcConnEx.Commit();
                                    continue;
                                }
                                else if (infos[0, 0] == "0")
                                {

                                    if (infos[1, 1] == "N")
                                    {
                                        string ErrorString = "订单" + OrderCode + "单据类型" + BillType + "已停用";
                                        res[0] = "1";
                                        res[1] += ErrorString + BreakOne;
                                        OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                        OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                    where ordercode ='" + OrderCode + "'"; ;
                                        odbcConnEx.ExecuteScalar();
                                        odbcConnEx.Commit();
                                        continue;
                                    }
                                }
                                else
                                {
                                    SetLock(p_warehousecode, false, DBNo);
                                    odbcConn.Close();
                                    res[0] = "-1";
                                    res[1] = "订单" + OrderCode + "汇总失败:查询单据类型" + BillType + "的主档出错,sql语句:" + sql + " 原因:" + infos[0, 1];
                                    return res;
                                }
                                #endregion
                                #region 检测订单上的客商编码是否存在
                                sql = "select type from bd_customerinfo where custcode='"
                                    + CustCode + "'";
                                // The customer must exist in bd_customerinfo. A lookup error
                                // clears the lock and stops the run with '-1'.
                                erpcorp = _WMSService._QueryData(sql, DBNo);
                                if (erpcorp[0, 0] == "1")
                                {
                                    string ErrorString = "订单" + OrderCode + "客商" + CustCode + "未维护主档信息";
                                    res[0] = "1";
                                    res[1] += ErrorString + BreakOne;
                                    OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                    OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                where ordercode ='" + OrderCode + "'"; ;
                                    odbcConnEx.ExecuteScalar();
                                    odbcConnEx.Commit();
                                    continue;
                                }
                                else if (erpcorp[0, 0] == "-1")
                                {
                                    SetLock(p_warehousecode, false, DBNo);
                                    odbcConn.Close();
                                    res[0] = "-1";
                                    res[1] = "订单" + OrderCode + "汇总失败:查询客商" + CustCode
                                             + "的主档出错,sql语句:" + sql + " 原因:" + erpcorp[0, 1];
                                    return res;
                                }
                                #endregion
                                #region 检测订单下是否有商品明细
                                sql = "select id from so_order_b_receive  where ordercode='"
                                    + OrderCode + "' ";
                                erpcorp = _WMSService._QueryData(sql, DBNo);
                                if (erpcorp[0, 0] == "1")
                                {
                                    string ErrorString = "订单" + OrderCode + "没有订单明细信息";
                                    res[0] = "1";
                                    res[1] += ErrorString + BreakOne;
                                    OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                    OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                where ordercode ='" + OrderCode + "'"; ;
                                    odbcConnEx.ExecuteScalar();
                                    odbcConnEx.Commit();
                                    continue;
                                }
                                else if (erpcorp[0, 0] == "-1")
                                {
                                    odbcConnEx.Rollback();
                                    SetLock(p_warehousecode, false, DBNo);
                                    odbcConn.Close();
                                    res[0] = "-1";
                                    res[1] = "订单" + OrderCode + "汇总出错,查询订单" + OrderCode + "明细信息失败,sql语句:"
                                                + sql + " 原因:" + erpcorp[0, 1] + "\r\n";
                                    return res;
                                }
                                #endregion
                                #region 检测订单上的商品基础信息是否已经添加
                                sql = "select invcode+',' from so_order_b_receive where ordercode='" + OrderCode
                                    + "' and  not exists (select invcode from bd_inventoryinfo where invcode=so_order_b_receive.invcode) for xml path('')";
                                erpcorp = _WMSService._QueryData(sql, DBNo);

                                if (erpcorp[0, 0] == "0")
                                {
                                    string ErrorString = "订单" + OrderCode + "中以下商品未维护主档信息：" + erpcorp[1, 0].Substring(0, erpcorp[1, 0].Length - 1);
                                    res[0] = "1";
                                    res[1] += ErrorString + BreakOne;
                                    OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                    OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                where ordercode ='" + OrderCode + "'"; ;
                                    odbcConnEx.ExecuteScalar();
                                    odbcConnEx.Commit();
                                    continue;
                                }
                                else if (erpcorp[0, 0] == "-1")
                                {
                                    odbcConnEx.Rollback();
                                    SetLock(p_warehousecode, false, DBNo);
                                    odbcConn.Close();
                                    res[0] = "-1";
                                    res[1] = "订单" + OrderCode + "汇总出错,检测订单" + OrderCode
                                                 + "商品基础信息是否存在失败,sql语句:" + sql + " 原因:" + erpcorp[0, 1] + "\r\n";
                                    return res;
                                }
                                #endregion
                                #region 检测订单上的商品物流属性是否已经添加
                                sql = "select invcode+',' from so_order_b_receive where ordercode='" + OrderCode
                                    + "' and  not exists (select invcode from bd_inventory_property where invcode=so_order_b_receive.invcode and warehousecode='" + p_warehousecode + "' ) for xml path('')";
                                erpcorp = _WMSService._QueryData(sql, DBNo);

                                if (erpcorp[0, 0] == "0")
                                {
                                    string ErrorString = "订单" + OrderCode + "中以下商品未维护物流属性信息：" + erpcorp[1, 0].Substring(0, erpcorp[1, 0].Length - 1);
                                    res[0] = "1";
                                    res[1] += ErrorString + BreakOne;
                                    OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                    OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                where ordercode ='" + OrderCode + "'"; ;
                                    odbcConnEx.ExecuteScalar();
                                    odbcConnEx.Commit();
                                    continue;
                                }
                                else if (erpcorp[0, 0] == "-1")
                                {

                                    odbcConnEx.Rollback();
                                    SetLock(p_warehousecode, false, DBNo);
                                    odbcConn.Close();
                                    res[0] = "-1";
                                    res[1] = "订单" + OrderCode + "汇总出错,检测订单" + OrderCode
                                                 + "商品基础信息是否存在失败,sql语句:" + sql + " 原因:" + erpcorp[0, 1] + "\r\n";
                                    return res;
                                }
                                #endregion


                                #region 检测订单上的BomCode对应的商品父件编码是否存在父件属性（暂定为加工型），是订单商品明细中的商品的允许修改Bom信息，否则终止处理该订单
                                // Joins each line to the BOMs whose parent invcode_f is the line's
                                // item, and to that item's property row in this warehouse. Any
                                // such item whose invtype is '0' or null is listed with its BOM
                                // code and the order is rejected. A line can therefore be a BOM
                                // parent only when its item type is '1'.
                                sql = @"select 'Bom编号:'+b.bomcode +' 父件商品:'+dbo.trim(a.invcode)+',' from so_order_b_receive a,bd_bom b,bd_inventory_property c 
                                    where a.invcode=b.invcode_f and a.invcode=c.invcode and b.invcode_f=c.invcode and  ordercode='" + OrderCode + "' and c.warehousecode='" + p_warehousecode + "' and isnull(c.invtype,'0')='0' for xml path('')";
                                erpcorp = _WMSService._QueryData(sql, DBNo);
                                if (erpcorp[0, 0] == "0")
                                {
                                    string ErrorString = "订单" + OrderCode + "中Bom中父件商品的商品类型不为【1-加工型】：" + erpcorp[1, 0].Substring(0, erpcorp[1, 0].Length - 1);
                                    res[0] = "1";
                                    res[1] += ErrorString + BreakOne;
                                    OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                    OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                where ordercode ='" + OrderCode + "'"; ;
                                    odbcConnEx.ExecuteScalar();
                                    odbcConnEx.Commit();
                                    continue;
                                }
                                else if (erpcorp[0, 0] == "-1")
                                {
                                    odbcConnEx.Rollback();
                                    SetLock(p_warehousecode, false, DBNo);
                                    odbcConn.Close();
                                    res[0] = "-1";
                                    res[1] = "订单" + OrderCode + "汇总出错,检测订单" + OrderCode
                                                 + "有BomCode的商品是否存在BOM信息并且父件编码是否相同失败,sql语句:" + sql + " 原因:" + erpcorp[0, 1] + "\r\n";
                                    return res;
                                }


                                // Lines that name a BomCode_so must find that BOM in bd_bom for
                                // the order's owner. Missing codes are listed once each because of
                                // distinct, and the order is rejected.
                                sql = @"select distinct BomCode_so +',' from  so_order_b_receive   where   ordercode='" + OrderCode +
                                     "' and isnull(BomCode_so,'')<>'' and not exists(select bomcode from bd_bom where bomcode=so_order_b_receive.BomCode_so and ownercode='" + OwnerCode + "' ) for xml path('') ";
                                erpcorp = _WMSService._QueryData(sql, DBNo);
                                if (erpcorp[0, 0] == "0")
                                {
                                    string ErrorString = "订单" + OrderCode + "中以下Bom未维护Bom主档信息：" + erpcorp[1, 0].Substring(0, erpcorp[1, 0].Length - 1);
                                    res[0] = "1";
                                    res[1] += ErrorString + BreakOne;
                                    OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                    OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                where ordercode ='" + OrderCode + "'"; ;
                                    odbcConnEx.ExecuteScalar();
                                    odbcConnEx.Commit();
                                    continue;
                                }
                                else if (erpcorp[0, 0] == "-1")
                                {
                                    odbcConnEx.Rollback();
                                    SetLock(p_warehousecode, false, DBNo);
                                    odbcConn.Close();
                                    res[0] = "-1";
                                    res[1] = "订单" + OrderCode + "汇总出错,检测订单" + OrderCode
                                                 + "有BomCode的商品是否存在BOM信息并且父件编码是否相同失败,sql语句:" + sql + " 原因:" + erpcorp[0, 1] + "\r\n";
                                    return res;
                                }


                                // Runs only after every named BOM has been found for the owner.
                                // What it can still catch is a BOM whose parent item differs from
                                // the line's item. Example: a line for item P naming a BOM whose
                                // invcode_f is Q is listed here.
                                sql = @"select distinct BomCode_so +',' from  so_order_b_receive  where ordercode='" + OrderCode +
                                     "' and isnull(BomCode_so,'')<>'' and not exists(select bomcode from bd_bom where bomcode=so_order_b_receive.BomCode_so and ownercode='" + OwnerCode + "' and invcode_f=so_order_b_receive.invcode) for xml path('') ";
                                erpcorp = _WMSService._QueryData(sql, DBNo);
                                if (erpcorp[0, 0] == "0")
                                {
                                    string ErrorString = "订单" + OrderCode + "中以下BomCode维护的加工商品编码信息与订单明细不符：" + erpcorp[1, 0].Substring(0, erpcorp[1, 0].Length - 1);
                                    res[0] = "1";
                                    res[1] += ErrorString + BreakOne;
                                    OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                    OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                where ordercode ='" + OrderCode + "'"; ;
                                    odbcConnEx.ExecuteScalar();
                                    odbcConnEx.Commit();
                                    continue;
                                }
                                else if (erpcorp[0, 0] == "-1")
                                {
                                    odbcConnEx.Rollback();
                                    SetLock(p_warehousecode, false, DBNo);
                                    odbcConn.Close();
                                    res[0] = "-1";
                                    res[1] = "订单" + OrderCode + "汇总出错,检测订单" + OrderCode
                                                 + "有BomCode的商品编码是否与Wms的Bom主档中的编码一致失败,sql语句:" + sql + " 原因:" + erpcorp[0, 1] + "\r\n";
                                    return res;
                                }



                                //订单明细中没有维护Bom的加工型商品，按Bom主档补充BomCode
                                sql = "select invcode+',' from so_order_b_receive where ordercode='" + OrderCode
                                    + "' and isnull(BomCode_so,'')='' and exists(select invcode from bd_inventory_property where invcode=so_order_b_receive.invcode and warehousecode='" + p_warehousecode + "' and isnull(InvType,'0')='1') for xml path('')";
                                // Folds the items of lines with an empty BomCode_so whose
                                // warehouse invtype is '1' (null reads as '0'). When none come
                                // back, no BOM is assigned and the order goes straight on to the
                                // child checks.
                                erpcorp = _WMSService._QueryData(sql, DBNo);

                                if (erpcorp[0, 0] == "0")
                                {
                                    // Turns the folded list into the body of a quoted IN list.
                                    // "A01,B07," loses its last comma and becomes A01','B07, which
                                    // the statements below wrap as ('A01','B07').
                                    string invlist = erpcorp[1, 0].Substring(0, erpcorp[1, 0].Length - 1).Replace(",", "','");
                                    // Any listed item without a bd_bom row for the owner that has
                                    // at least one bd_BomChild row is reported, and the order is
                                    // rejected. A query error stops the run with '-1'.
                                    sql = "select  invcode+','  from  so_order_b_receive where ordercode='" + OrderCode + "'  and invcode in ('" + invlist
                                        + "') and  not exists (select a.invcode_f from bd_bom a ,bd_BomChild b where a.bomcode=b.bomcode and a.invcode_f=so_order_b_receive.invcode and a.ownercode='" + OwnerCode + "') for xml path('')";
                                    erpcorp = _WMSService._QueryData(sql, DBNo);
                                    if (erpcorp[0, 0] == "0")
                                    {
                                        string ErrorString = "订单" + OrderCode + "中以下加工型商品未维护BOM信息：" + erpcorp[1, 0].Substring(0, erpcorp[1, 0].Length - 1);
                                        res[0] = "1";
                                        res[1] += ErrorString + BreakOne;
                                        OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                        OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                where ordercode ='" + OrderCode + "'"; ;
                                        odbcConnEx.ExecuteScalar();
                                        odbcConnEx.Commit();
                                        continue;
                                    }
                                    if (erpcorp[0, 0] == "-1")
                                    {
                                        odbcConnEx.Rollback();
                                        SetLock(p_warehousecode, false, DBNo);
                                        odbcConn.Close();
                                        res[0] = "-1";
                                        res[1] = "订单" + OrderCode + "汇总出错,检测订单" + OrderCode
                                                     + "加工型商品是否存在BOM信息失败,sql语句:" + sql + " 原因:" + erpcorp[0, 1] + "\r\n";
                                        return res;
                                    }
                                    // Fills BomCode_so and F_invcode on those lines from
                                    // v_Bom_MaxID_InvcodeF, matched on the parent item. It runs
                                    // through _WMSService.ExecSQL on DBNo rather than through
                                    // odbcConnEx. Any reply other than '0' stops the run with
                                    // '-1'.
                                    sql = "update so_order_b_receive  set BomCode_so=b.bomcode,F_invcode=b.invcode_f from v_Bom_MaxID_InvcodeF b where so_order_b_receive.invcode=b.Invcode_F and  so_order_b_receive.ordercode='" + OrderCode
                                        + "'  and  invcode in ('" + invlist + "')";
                                    string[] execSQL2 = _WMSService.ExecSQL(sql, DBNo);
                                    if (execSQL2[0] != "0")
                                    {
                                        odbcConnEx.Rollback();
                                        SetLock(p_warehousecode, false, DBNo);
                                        odbcConn.Close();
                                        res[0] = "-1";
                                        res[1] = "订单" + OrderCode + "汇总出错,更新订单" + OrderCode
                                                     + "加工型BomCode失败,sql语句:" + sql + " 原因:" + execSQL2[1] + "\r\n";
                                        return res;
                                    }
                                }
                                else if (erpcorp[0, 0] == "-1")
                                {
                                    odbcConnEx.Rollback();
                                    SetLock(p_warehousecode, false, DBNo);
                                    odbcConn.Close();
                                    res[0] = "-1";
                                    res[1] = "订单" + OrderCode + "汇总出错,检测订单" + OrderCode
                                                 + "是否包含加工型商品失败,sql语句:" + sql + " 原因:" + erpcorp[0, 1] + "\r\n";
                                    return res;
                                }

                                // With BomCode_so filled, every child item of every BOM used by
                                // the order must exist in bd_inventoryinfo. Each missing child
                                // adds a message naming the parent, the child and the BOM, and the
                                // order is rejected.
                                sql = "select  distinct b.BomCode,b.Invcode_f,b.Invcode_c from so_order_b_receive a,v_bominfo b where a.BomCode_so=b.BomCode and a.ordercode='" + OrderCode + "' and not exists(select invcode from bd_inventoryinfo where invcode=b.invcode_c) ";
                                erpcorp = _WMSService._QueryData(sql, DBNo);
                                if (erpcorp[0, 0] == "0")
                                {
                                    string allerroe = "";

                                    int result = 1;
                                    for (; result < erpcorp.GetLongLength(0); result++)
                                    {
                                        allerroe = allerroe + "订单" + OrderCode + "中商品" + erpcorp[result, 1] + "的子件" + erpcorp[result, 2] + "未维护商品主档信息,BOM编号为:" + erpcorp[result, 0] + BreakOne;
                                    }
                                    res[0] = "1";
                                    res[1] += allerroe;
                                    OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                    OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + allerroe.Replace("@@", ";") + @"' 
                                                        where ordercode ='" + OrderCode + "'";
                                    odbcConnEx.ExecuteScalar();
                                    odbcConnEx.Commit();
                                    continue;
                                }
                                else if (erpcorp[0, 0] == "-1")
                                {
                                    odbcConnEx.Rollback();
                                    SetLock(p_warehousecode, false, DBNo);
                                    odbcConn.Close();
                                    res[0] = "-1";
                                    res[1] = "订单" + OrderCode + "汇总出错,检测订单" + OrderCode
                                                 + "中商品的子件是否未维护商品主档出错,sql语句:" + sql + " 原因:" + erpcorp[0, 1] + "\r\n";
                                    return res;
                                }

                                // Same check against bd_inventory_property rows for this
                                // warehouse, so that child lines written below have logistics
                                // properties.
                                sql = "select  distinct b.BomCode,b.Invcode_f,b.Invcode_c from so_order_b_receive a,v_bominfo b where a.BomCode_so=b.BomCode and a.ordercode='" + OrderCode + "' and not exists(select invcode from bd_inventory_property where invcode=b.invcode_c and warehousecode='" + p_warehousecode + "')";
                                erpcorp = _WMSService._QueryData(sql, DBNo);
                                if (erpcorp[0, 0] == "0")
                                {
                                    string allerroe = "";

                                    int result = 1;
                                    for (; result < erpcorp.GetLongLength(0); result++)
                                    {
                                        allerroe = allerroe + "订单" + OrderCode + "中商品" + erpcorp[result, 1] + "的子件" + erpcorp[result, 2] + "未维护商品物流属性信息,BOM编号为:" + erpcorp[result, 0] + BreakOne;
                                    }
                                    res[0] = "1";
                                    res[1] += allerroe;
                                    OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                    OdbcConnEx3.commandText = @"update so_order_h_receive set remark_receive ='" + allerroe.Replace("@@", ";") + @"' 
                                                        where ordercode ='" + OrderCode + "'";
                                    odbcConnEx.ExecuteScalar();
                                    odbcConnEx.Commit();
                                    continue;
                                }
                                else if (erpcorp[0, 0] == "-1")
                                {
                                    odbcConnEx.Rollback();
                                    SetLock(p_warehousecode, false, DBNo);
                                    odbcConn.Close();
                                    res[0] = "-1";
                                    res[1] = "订单" + OrderCode + "汇总出错,检测订单" + OrderCode
                                                 + "中商品的子件是否未维护商品物流属性出错,sql语句:" + sql + " 原因:" + erpcorp[0, 1] + "\r\n";
                                    return res;
                                }
                                #endregion

                                #region  订单明细插入且修改订单信息
                                // The header keeps the staging outtype and platcode ('' when null)
                                // and copies deliveryname. create_order, by contrast, sets outtype
                                // itself and computes platcode with dbo.GetCust_loadordernew.
                                sql = @"insert into so_order_h( warehousecode,ordercode,custcode,billtype,orderdate,ordertime,prearrivaldate,receiptdate,receipttime,hzdate,hztime,isurgent,applicantcode ,applicantname,auditorcode,auditorname,makercode,makername,hstatus,ostatus,printstatus,iprintcount ,ustatus,REMARK,ownercode,erp_corp ,erp_warehouseid,erp_ordercode,erp_coopordercode,shopid,erp_orderID,shortstatus,mtype,ispay,isgetself,isFromDS,outtype,platcode,pmt_order,deliverycode,driver,carcode,drivertel,y_ordercode,custname_new,city_new,deliveryname,o_ordercode,ordertype,E_PalletForm,province,city,area) 
					                                    select warehousecode,ordercode,custcode,billtype,orderdate,ordertime,'" + ReveiptDate + @"',receiptdate,receipttime,hzdate,hztime,isurgent,applicantcode ,applicantname,auditorcode,auditorname,makercode,makername,hstatus,ostatus,printstatus,iprintcount ,'1',REMARK,ownercode,erp_corp ,erp_warehouseid,erp_ordercode,erp_coopordercode,shopid,erp_orderID,shortstatus,mtype,ispay,isgetself,isFromDS,outtype,isnull(platcode,''),pmt_order,deliverycode,driver,carcode,drivertel,y_ordercode,custname_new,city_new,deliveryname,ordercode,dbo.getOrderType_SO(billtype) as ordertype,E_PalletForm,province,city,area  from so_order_h_receive where ordercode ='" + OrderCode + @"' and warehousecode = '" + p_warehousecode + "'";
                                odbcConnEx.commandText = sql;
                                odbcConnEx.ExecuteScalar();
                                // Lines without a BomCode_so are copied unchanged with clflag 'Y',
                                // carrying BomCode_So and F_invcode as they are.
                                sql = @"insert into so_order_b(ordercode,invcode,invname,unitcode,rprice,ordernum,nmoney,producenum,storagecode,erp_orderbid,erp_corp,erp_warehouseid ,outnum,shortnum,fhnum,hdcodeb_ID,p_shop_id,p_product_id,clflag,ini_ID,bproducedate,eproducedate,BomCode_So,F_invcode,producedate,expirydate,orderbid_pre,FIsFree) 
                                            select ordercode,invcode,invname,unitcode,rprice,ordernum,nmoney,producenum,storagecode,erp_orderbid,erp_corp,erp_warehouseid ,outnum,shortnum,fhnum,hdcodeb_ID,p_shop_id,p_product_id,'Y',id,bproducedate,eproducedate,BomCode_So,F_invcode,producedate,expirydate,orderbid_pre,FIsFree  from so_order_b_receive where ordercode = '" + OrderCode + @"' and isnull(BomCode_So,'')=''";
                                odbcConnEx.commandText = sql;
                                odbcConnEx.ExecuteScalar();

                                // Each BOM line is replaced by one line per child from v_bominfo.
                                // Each child line carries the child's item and name, the unit from
                                // the child's bd_inventoryinfo row, price and money 0, and
                                // quantity ordernum times the child's num. Example: 3 of a parent
                                // whose BOM has 2 of child X and 1 of child Y gives lines of 6 X
                                // and 3 Y, and the parent itself is not written. ini_ID keeps the
                                // staging line id on each child.
                                sql = @"insert into so_order_b(ordercode,invcode,invname,unitcode,rprice,ordernum,nmoney,producenum,storagecode,erp_orderbid,erp_corp,erp_warehouseid ,outnum,shortnum,fhnum,hdcodeb_ID,p_shop_id,p_product_id,clflag,ini_ID,bproducedate,eproducedate,BomCode_So,F_invcode,producedate,expirydate,orderbid_pre,FIsFree) 
                                            select ordercode,b.invcode_c,dbo.getinvname(b.invcode_c) as invname,c.unitcode,0,ordernum*b.num,0,producenum,storagecode,erp_orderbid,erp_corp,erp_warehouseid ,outnum,shortnum,fhnum,hdcodeb_ID,p_shop_id,p_product_id,'Y',id,bproducedate,eproducedate,a.BomCode_So,a.F_invcode,producedate,expirydate,orderbid_pre,FIsFree  from so_order_b_receive a,v_bominfo b,bd_inventoryinfo c where a.BomCode_So=b.BomCode and a.invcode=b.invcode_f and b.invcode_c=c.invcode and  ordercode ='" + OrderCode + "' and isnull(BomCode_So,'')<>''";
                                odbcConnEx.commandText = sql;
                                odbcConnEx.ExecuteScalar();

                                // The ustatus '-' guard limits the update to a header still marked
                                // by preprocessing. The remark is cleared at the same time.
                                sql = "update so_order_h_receive set ustatus='H',remark_receive=''  where ordercode='" + OrderCode + "'  and ustatus='-'  and warehousecode = '" + p_warehousecode + "'";
                                odbcConnEx.commandText = sql;
                                odbcConnEx.ExecuteScalar();

                                //插入订单状态
                                sql = @"insert into so_order_finish(warehousecode,ordercode,status,remark,deliveryCode,deliveryName,AddDate) 
                                        select warehousecode,ordercode,'0','您的订单已进入'+dbo.getwarehousename_f(warehousecode),'','',getdate() 
                                        from so_order_h_receive where warehousecode = '" + p_warehousecode + "' and ordercode ='" + OrderCode + "'";
                                odbcConnEx.commandText = sql;
                                odbcConnEx.ExecuteScalar();
                                string operationCode = "出库订单";
                                sql = GetOrderOpationSQL(OrderCode, operationCode, "接收至WMS", "", p_warehousecode);
                                odbcConnEx.commandText = sql;
                                odbcConnEx.ExecuteScalar();
                                #endregion
                                // Commit is called once per order, after its header, lines, status
                                // change, finish row and log entry.
                                odbcConnEx.Commit();
                            }


                        }
                        catch (Exception e)
                        {
                            // An exception calls Rollback, clears the lock and returns '-1', with
                            // the location, the message and the SQL last assigned to sql.
                            odbcConnEx.Rollback();
                            SetLock(p_warehousecode, false, DBNo);
                            res[0] = "-1";
                            res[1] = "汇总失败,抛出异常:" + getErrorRowNow(e.StackTrace, FileName)
                                + "\r\n 错误信息:" + e.Message + "\r\n sql语句:" + sql;
                            return res;
                        }
                    }
                }
            }
            finally
            {

                if (odbcConn != null)
                {
                    odbcConn.Dispose();
                }
            }
            if (_pf.IfNull(res[0]) == "" || _pf.IfNull(res[0]) == "0")
            {
                res[0] = "0";
                if (res[1] == "")
                {
                    res[1] = "汇总成功";
                }
            }

            return res;
        }



        #endregion


        #region 入库-创建订单

        /// <summary>
        /// Receives inbound orders under lock code 23. It checks and sets the lock, calls
        /// create_order_Po, and clears the lock afterwards whatever the worker returned. The lock
        /// query runs outside any try, so an exception there reaches the caller directly; only the
        /// worker call is guarded.
        /// </summary>
        public string[] Po_Receive(string p_warehousecode, string DBNo, string Language)
        {
            string[] res = new string[2];
            string sql = string.Empty;
            // lockNum is set to 23 before SetLock is called, matching the lockcode of the
            // sm_hzlock row read below.
            lockNum = "23";
            string isRun = "N";
            #region  判断是否可以操作出库-订单接收
            sql = "select status from sm_hzlock where lockcode ='23' and warehousecode =? ";
            string[,] Result = _WMSService._QueryData(sql, DBNo, p_warehousecode);
            if (Result[0, 0] == "1")
            {
                res[0] = "1";
                // Without a lock row for code 23 the run is refused with status '1' and the
                // inbound-specific GetPointInfo message.
                res[1] = GetPointInfo("Sys_RKDDJS_NoLock", Language, DBNo);
                return res;
            }
            else if (Result[0, 0] == "-1")
            {
                res[0] = "1";
                res[1] = string.Format(GetPointInfo("Sys_DDJS_QueryLockError", Language, DBNo), sql, Result[0, 1]);

                return res;
            }
            isRun = Result[1, 0];
            if (isRun == "Y")
            {
                res[0] = "2";
                res[1] = GetPointInfo("Sys_IsRunning", Language, DBNo);
                return res;
            }
            else
            {
                string[] py1 = SetLock(p_warehousecode, true, DBNo);
                if (py1[0] != "0")
                {
                    return py1;
                }
                if (p_warehousecode == string.Empty)
                {
                    SetLock(p_warehousecode, false, DBNo);
                    res[0] = "1";
                    res[1] = GetPointInfo("Public_WarehouseCodeNotEmpty", Language, DBNo);
                    return res;
                }

                #endregion

                try
                {
                    // An exception from the worker becomes a fresh '-1' pair. The lock release
                    // below still runs afterwards.
                    res = create_order_Po(p_warehousecode, DBNo, Language);
                }
                catch (Exception ex)
                {
                    res = new string[2];
                    res[0] = "-1";
                    res[1] = "汇总失败:" + getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message;
                }

                // If the release fails, a '0' result turns into '2' and any other status keeps its
                // code; either way the release text is appended. If it succeeds, a '0' result gets
                // "汇总成功" as its message, replacing the worker's text, including its note that
                // nothing was pending.
                string[] py3 = SetLock(p_warehousecode, false, DBNo);
                if (py3[0] != "0")
                {
                    if (res[0] == "0")
                    {
                        res[0] = "2";
                        res[1] += " \r\n" + py3[1];
                    }
                    else
                    {
                        res[1] += " \r\n" + py3[1];
                    }
                }
                else
                {
                    if (res[0] == "0")
                    {
                        res[0] = "0";
                        res[1] = "汇总成功";
                    }
                }
            }
            return res;

        }
        /// <summary>
        /// Processes every pending inbound staging order of a warehouse. For each order it checks
        /// owner/ERP corp agreement, the header's ERP mapping, bill type, customer, lines, line
        /// dates, items and item properties. It then copies header and lines into po_order_h and
        /// po_order_b, marks the header 'H' and logs it. Rejections set '1', append the reason and
        /// write remark_receive; failed queries and exceptions return '-1' after clearing the lock.
        /// res starts as '0' and "" so reasons can be appended directly.
        /// </summary>
        public string[] create_order_Po(string p_warehousecode, string DBNo, string Language)
        {
            string[] res = new string[2];
            res[0] = "0";
            res[1] = "";
            string BreakOne = "@@"; //坏的回车
            string sql = string.Empty;
            //预处理
            sql = @" update po_order_h_receive set orderstatus ='-',hz_date = convert(varchar(10),getdate(),121), hz_time = convert(varchar(10),getdate(),8) where id in
                       ( select id from po_order_h_receive  where   orderstatus ='1'  and warehousecode = '" + p_warehousecode + @"' )  ";
            // Every orderstatus '1' header of the warehouse is stamped and marked '-', with or
            // without lines. Headers without lines are rejected later by the line check rather
            // than left at '1'.
            string[] execSQL1 = _WMSService.ExecSQL(sql, DBNo);
            if (execSQL1[0].Equals("-1"))
            {
                SetLock(p_warehousecode, false, DBNo);
                res[0] = "-1";
                res[1] = "入库订单预处理失败,sql语句:" + sql + " 原因:" + execSQL1[1];
                return res;
            }
            // ERP corp and warehouse come from the header itself, so the mapping check below makes
            // one lookup per order rather than one per line pair.
            sql = @" select  ordercode,custcode,billtype,ownercode,erp_corp,erp_warehouseid from po_order_h_receive  
                        where warehouseCode='" + p_warehousecode + @"' and orderstatus='-'  order by ordercode";

            OdbcConnection odbcConn = _WMSService.OpenConnection(_DBNo);
            try
            {
                if (odbcConn != null)
                {
                    odbcConn.Open();
                    using (OdbcConnEx odbcConnEx = new OdbcConnEx(odbcConn))
                    {
                        try
                        {

                            List<Hashtable> _list = odbcConnEx.QueryData(sql);
                            if (_list == null)
                            {
                                SetLock(p_warehousecode, false, DBNo);
                                odbcConn.Close();
                                res[0] = "-1";
                                res[1] = "入库订单接收，汇总出错,查询预处理订单失败,sql语句:" + sql;
                                return res;
                            }
                            // With nothing pending, the method returns '0' with a note. Po_Receive
                            // replaces that note with its success text when the lock release
                            // succeeds.
                            if (_list.Count == 0)
                            {
                                SetLock(p_warehousecode, false, DBNo);
                                res[0] = "0";
                                res[1] = "没有需要接收的入库订单";
                                return res;
                            }

                            foreach (Hashtable h in _list)
                            {
                                string ordercode = _pf.IfNull(h["ordercode"]);
                                string custcode = _pf.IfNull(h["custcode"]);
                                string billtype = _pf.IfNull(h["billtype"]);
                                string ownercode = _pf.IfNull(h["ownercode"]);
                                string erp_corp = _pf.IfNull(h["erp_corp"]);
                                string erp_warehouseid = _pf.IfNull(h["erp_warehouseid"]);


                                string erpcorperror = string.Empty;
                                string erpwhererror = string.Empty;

                                #region 校验订单的ERP账套和ERP库区确认对应关系

                                // The order's owner must equal its header erp_corp exactly. For
                                // example, owner O1 with erp_corp O2 is rejected before any lookup
                                // is made.
                                if (ownercode != erp_corp)
                                {
                                    string ErrorString = "订单" + ordercode + "的货主" + ownercode + "与ERP账套" + erp_corp + "不一致";
                                    res[0] = "1";
                                    res[1] += ErrorString + BreakOne;
                                    OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                    OdbcConnEx3.commandText = @"update po_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                where ordercode ='" + ordercode + "'"; ;
                                    odbcConnEx.ExecuteScalar();
                                    odbcConnEx.Commit();
                                    continue;
                                }
                                else
                                {
                                    // The header's ERP corp and warehouse pair needs a
                                    // bd_erpstoretoarea row for this warehouse. A missing row
                                    // rejects the order; a query error rolls back and stops the
                                    // run with '-1'.
                                    sql = @"select areacode from bd_erpstoretoarea where erp_corp='" + erp_corp + @"' 
                                                         and erp_warehouseid='" + erp_warehouseid + @"' and  warehousecode='" + p_warehousecode + "'";
                                    string[,] infoa = _WMSService._QueryData(sql, DBNo);
                                    if (infoa[0, 0] == "1")
                                    {
                                        string ErrorString = "订单" + ordercode + "的ERP账套" + erp_corp + "和ERP库区" + erp_warehouseid + "未维护对应关系";
                                        res[0] = "1";
                                        res[1] += ErrorString + BreakOne;
                                        OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                        OdbcConnEx3.commandText = @"update po_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                where ordercode ='" + ordercode + "'"; ;
                                        odbcConnEx.ExecuteScalar();
                                        odbcConnEx.Commit();
                                        continue;
                                    }
                                    else if (infoa[0, 0] == "-1")
                                    {
                                        odbcConnEx.Rollback();
                                        SetLock(p_warehousecode, false, DBNo);
                                        odbcConn.Close();
                                        res[0] = "-1";
                                        res[1] = "订单" + ordercode + "汇总出错,查询订单" + ordercode + "ERP账套"
                                                        + erp_corp + "与ERP库区" + erp_warehouseid
                                                        + "对应关系失败,sql语句:" + sql + " 原因:" + infoa[0, 1] + "\r\n";
                                        return res;
                                    }
                                }
                                #endregion








                                #region 检测订单上的单据类型是否存在且启用
                                // Inbound orders accept bill types listed under billtype D or C.
                                // As on the outbound side, a missing row rejects the order, and an
                                // isflag of 'N' or null marks it disabled.
                                sql = "select isnull(auditflag,'N'),isnull(isflag,'N') from bd_billtype_b where billid ='" + billtype
                                    + "' and billtype in ('D','C') ";
                                string[,] infos = _WMSService._QueryData(sql, DBNo);
                                if (infos[0, 0] == "1")
                                {
                                    string ErrorString = "订单" + ordercode + "单据类型" + billtype + "不存在";
                                    res[0] = "1";
                                    res[1] += ErrorString + BreakOne;
                                    OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                    OdbcConnEx3.commandText = @"update po_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                where ordercode ='" + ordercode + "'"; ;
                                    odbcConnEx.ExecuteScalar();
                                    odbcConnEx.Commit();
                                    continue;
                                }
                                else if (infos[0, 0] == "0")
                                {

                                    if (infos[1, 1] == "N")
                                    {
                                        string ErrorString = "订单" + ordercode + "单据类型" + billtype + "已停用";
                                        res[0] = "1";
                                        res[1] += ErrorString + BreakOne;
                                        OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                        OdbcConnEx3.commandText = @"update po_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                    where ordercode ='" + ordercode + "'"; ;
                                        odbcConnEx.ExecuteScalar();
                                        odbcConnEx.Commit();
                                        continue;
                                    }
                                }
                                else
                                {
                                    SetLock(p_warehousecode, false, DBNo);
                                    odbcConn.Close();
                                    res[0] = "-1";
                                    res[1] = "订单" + ordercode + "汇总失败:查询单据类型" + billtype + "的主档出错,sql语句:" + sql + " 原因:" + infos[0, 1];
                                    return res;
                                }
                                #endregion

                                #region 检测订单上的客商编码是否存在
                                // Only the presence of the customer in bd_customerinfo matters. A
                                // lookup error clears the lock and stops the run.
                                sql = "select id from bd_customerinfo where custcode='"
                                    + custcode + "'";
                                string[,] erpcorp = _WMSService._QueryData(sql, DBNo);

                                if (erpcorp[0, 0] == "1")
                                {
                                    string ErrorString = "订单" + ordercode + "客商" + custcode + "未维护主档信息";
                                    res[0] = "1";
                                    res[1] += ErrorString + BreakOne;
                                    OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                    OdbcConnEx3.commandText = @"update po_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                where ordercode ='" + ordercode + "'"; ;
                                    odbcConnEx.ExecuteScalar();
                                    odbcConnEx.Commit();
                                    continue;
                                }
                                else if (erpcorp[0, 0] == "-1")
                                {
                                    SetLock(p_warehousecode, false, DBNo);
                                    odbcConn.Close();
                                    res[0] = "-1";
                                    res[1] = "订单" + ordercode + "汇总失败:查询客商" + custcode
                                             + "的主档出错,sql语句:" + sql + " 原因:" + erpcorp[0, 1];
                                    return res;
                                }
                                #endregion
                                #region 检测订单下是否有商品明细
                                // An order with no rows in po_order_b_receive is rejected. A query
                                // error rolls back and stops the run.
                                sql = "select id from po_order_b_receive  where ordercode='"
                                    + ordercode + "' ";
                                erpcorp = _WMSService._QueryData(sql, DBNo);
                                if (erpcorp[0, 0] == "1")
                                {
                                    string ErrorString = "订单" + ordercode + "没有订单明细信息";
                                    res[0] = "1";
                                    res[1] += ErrorString + BreakOne;
                                    OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                    OdbcConnEx3.commandText = @"update po_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                where ordercode ='" + ordercode + "'"; ;
                                    odbcConnEx.ExecuteScalar();
                                    odbcConnEx.Commit();
                                    continue;
                                }
                                else if (erpcorp[0, 0] == "-1")
                                {
                                    odbcConnEx.Rollback();
                                    SetLock(p_warehousecode, false, DBNo);
                                    odbcConn.Close();
                                    res[0] = "-1";
                                    res[1] = "订单" + ordercode + "汇总出错,查询订单" + ordercode + "明细信息失败,sql语句:"
                                                + sql + " 原因:" + erpcorp[0, 1] + "\r\n";
                                    return res;
                                }
                                #endregion
                                #region 检测订单的生产效期和到期效期
                                // isdate() returns 0 for text SQL Server cannot read as a date. A
                                // line is listed when producedate or expirydate is non-empty and
                                // invalid, while empty dates are allowed. Example: an expirydate
                                // of "abc" is listed, and '' is not.
                                sql = "select invcode+',' from po_order_b_receive  where ordercode='"
                                    + ordercode + "'and ( (isnull(producedate,'') != '' and isdate(producedate)='0') or (isnull(expirydate,'') != '' and isdate(expirydate)='0')) for xml path('')";

                                erpcorp = _WMSService._QueryData(sql, DBNo);

                                if (erpcorp[0, 0] == "0")
                                {
                                    string ErrorString = "订单" + ordercode + "中以下编码对应的生产日期或到日期不合法" + erpcorp[1, 0].Substring(0, erpcorp[1, 0].Length - 1);
                                    res[0] = "1";
                                    res[1] += ErrorString + BreakOne;
                                    OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                    OdbcConnEx3.commandText = @"update po_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                where ordercode ='" + ordercode + "'"; ;
                                    odbcConnEx.ExecuteScalar();
                                    odbcConnEx.Commit();
                                    continue;
                                }
                                else if (erpcorp[0, 0] == "-1")
                                {
                                    odbcConnEx.Rollback();
                                    SetLock(p_warehousecode, false, DBNo);
                                    odbcConn.Close();
                                    res[0] = "-1";
                                    res[1] = "订单" + ordercode + "汇总出错,查询订单" + ordercode + "明细信息失败,sql语句:"
                                                + sql + " 原因:" + erpcorp[0, 1] + "\r\n";
                                    return res;
                                }
                                #endregion
                                #region 检测订单上的商品基础信息是否已经添加
                                // Same folding check as on the outbound side. Items missing from
                                // bd_inventoryinfo are listed without the trailing comma, and the
                                // order is rejected.
                                sql = "select invcode+',' from po_order_b_receive where ordercode='" + ordercode
                                    + "' and  not exists (select invcode from bd_inventoryinfo where invcode=po_order_b_receive.invcode) for xml path('')";
                                erpcorp = _WMSService._QueryData(sql, DBNo);

                                if (erpcorp[0, 0] == "0")
                                {
                                    string ErrorString = "订单" + ordercode + "中以下商品未维护主档信息：" + erpcorp[1, 0].Substring(0, erpcorp[1, 0].Length - 1);
                                    res[0] = "1";
                                    res[1] += ErrorString + BreakOne;
                                    OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                    OdbcConnEx3.commandText = @"update po_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                where ordercode ='" + ordercode + "'"; ;
                                    odbcConnEx.ExecuteScalar();
                                    odbcConnEx.Commit();
                                    continue;
                                }
                                else if (erpcorp[0, 0] == "-1")
                                {
                                    odbcConnEx.Rollback();
                                    SetLock(p_warehousecode, false, DBNo);
                                    odbcConn.Close();
                                    res[0] = "-1";
                                    res[1] = "订单" + ordercode + "汇总出错,检测订单" + ordercode
                                                 + "商品基础信息是否存在失败,sql语句:" + sql + " 原因:" + erpcorp[0, 1] + "\r\n";
                                    return res;
                                }
                                #endregion
                                #region 检测订单上的商品物流属性是否已经添加
                                // Items without a bd_inventory_property row for this warehouse are
                                // listed, and the order is rejected.
                                sql = "select invcode+',' from po_order_b_receive where ordercode='" + ordercode
                                    + "' and  not exists (select invcode from bd_inventory_property where invcode=po_order_b_receive.invcode and warehousecode='" + p_warehousecode + "' ) for xml path('')";
                                erpcorp = _WMSService._QueryData(sql, DBNo);

                                if (erpcorp[0, 0] == "0")
                                {
                                    string ErrorString = "订单" + ordercode + "中以下商品未维护物流属性信息：" + erpcorp[1, 0].Substring(0, erpcorp[1, 0].Length - 1);
                                    res[0] = "1";
                                    res[1] += ErrorString + BreakOne;
                                    OdbcConnEx OdbcConnEx3 = odbcConnEx;
                                    OdbcConnEx3.commandText = @"update po_order_h_receive set remark_receive ='" + ErrorString + @"' 
                                                where ordercode ='" + ordercode + "'"; ;
                                    odbcConnEx.ExecuteScalar();
                                    odbcConnEx.Commit();
                                    continue;
                                }
                                else if (erpcorp[0, 0] == "-1")
                                {
                                    odbcConnEx.Rollback();
                                    SetLock(p_warehousecode, false, DBNo);
                                    odbcConn.Close();
                                    res[0] = "-1";
                                    res[1] = "订单" + ordercode + "汇总出错,检测订单" + ordercode
                                                 + "商品基础信息是否存在失败,sql语句:" + sql + " 原因:" + erpcorp[0, 1] + "\r\n";
                                    return res;
                                }
                                #endregion
                                #region 插入到订单主表信息
                                //1.插到出入库主表信息
                                sql = @"insert into po_order_h (warehousecode,ownercode,ordercode,orderdate,ordertime,receivetdate,receivettime,custcode,billtype,orderstatus,makercode,makername,erp_corp,erp_warehouseid,erp_orderID,printstatus,iprintcount,receiptcount,ordertype,fordercount,isback,isFromDS,ispay,remark,deliverycode,custname)  
                    select warehousecode,ownercode,ordercode,orderdate,ordertime,convert(varchar(10),getdate(),120),convert(varchar(8),getdate(),114),custcode,billtype,'1',makercode,makername,erp_corp,erp_warehouseid,erp_orderID,printstatus,iprintcount,receiptcount,ordertype,fordercount,'N','N','N',remark,deliverycode,custname from  po_order_h_receive where ordercode='" + ordercode + "' and warehousecode='" + p_warehousecode + "'";
                                // The header is copied with receivetdate set to the server date
                                // (style 120, ten characters) and receivettime set to hh:mi:ss
                                // (style 114 cut to eight characters). orderstatus is '1', and
                                // isback, isFromDS and ispay are all 'N'.
                                odbcConnEx.commandText = sql;
                                odbcConnEx.ExecuteScalar();
                                //2.插入出入库明细表
                                sql = @"insert into po_order_b(ordercode,invcode,invname,unitcode,invspec,inprice,ordernum,producenum,
	                        producedate,expirydate,samplestatus,erp_order_bid,minproducedate,taxprice,taxrate,fproductno,producenum_in,producenum_Pro,producenum_supplier,ordernum_r) 
                       select ordercode,invcode,invname,unitcode,invspec,isnull(inprice,0) as inprice,ordernum,producenum,
	                        producedate,expirydate,samplestatus,erp_order_bid,minproducedate,taxprice,taxrate,fproductno,producenum_in,producenum_Pro,producenum_supplier,ordernum from po_order_b_receive where ordercode='"
                                    + ordercode + "'";
                                // Lines are copied with a null inprice written as 0 and ordernum_r
                                // set equal to ordernum.
                                odbcConnEx.commandText = sql;
                                odbcConnEx.ExecuteScalar();
                                //3.修改订单接收表信息
                                sql = "update po_order_h_receive set orderstatus='H',remark_receive=''  where ordercode='" + ordercode + "'  and orderstatus='-'  and warehousecode = '" + p_warehousecode + "'";
                                // Only a header still marked '-' becomes 'H', and its remark is
                                // cleared.
                                odbcConnEx.commandText = sql;
                                odbcConnEx.ExecuteScalar();
                                #region 4、订单追踪数据入库
                                // The order log entry uses the "入库订单" operation name.
                                // GetOrderOpationSQL builds the text, and odbcConnEx runs it with
                                // the order's other statements before the commit.
                                odbcConnEx.commandText = GetOrderOpationSQL(ordercode, "入库订单", "接收至WMS", "", p_warehousecode);
                                odbcConnEx.ExecuteScalar();
                                #endregion
                                #endregion
                                odbcConnEx.Commit();

                            }


                        }
                        catch (Exception e)
                        {
                            // An exception rolls back, clears the lock and returns '-1'. The
                            // message holds the location, the exception text and the SQL last
                            // assigned to sql.
                            odbcConnEx.Rollback();
                            SetLock(p_warehousecode, false, DBNo);
                            res[0] = "-1";
                            res[1] = "汇总失败,抛出异常:" + getErrorRowNow(e.StackTrace, FileName)
                                + "\r\n 错误信息:" + e.Message + "\r\n sql语句:" + sql;
                            return res;
                        }
                    }
                }
            }
            finally
            {

                // The connection is disposed on each exit from the try, including the early
                // returns that already closed it.
                if (odbcConn != null)
                {
                    odbcConn.Dispose();
                }
            }
            // The success text is set only when the status is still '0' and no reason was
            // appended. A run with rejections keeps '1' and its "@@"-separated reasons.
            if (res[0] == "0" && res[1] == "")
            {
                res[1] = "汇总成功";
            }


            return res;
        }
        #endregion
    }
}
