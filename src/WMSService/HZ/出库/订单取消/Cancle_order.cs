/*
 * Cancels outbound orders for a warehouse, and handles a few related order tasks, by building SQL
 * text and running it through _WMSService or an OdbcConnEx wrapper. DoHZ first checks and takes
 * the summary lock numbered 14. It then reads pending rows from impl_so_order_cancle and, one
 * transaction per order, sets the receive record, the order header and any merge pool to 'X'. It
 * also flags the request done and writes a finish row and an operation record. ModifyPick changes
 * an order's pick method, stock_ini snapshots wh_stock into wh_stock_ini for today, and
 * Order_Cancel removes a finished order with its pick data after backing the picks up. The public
 * methods answer with a status code in element 0 and a message in element 1.
 */
using System;
using System.Data.Odbc;
using System.Collections;
using System.Collections.Generic;

namespace WMSService.HZ.出库.订单取消
{
    /// <summary>
    /// Cancle_order 的摘要说明
    /// </summary>
    public class Cancle_order : HzTemplet
    {
        /// <summary>
        /// Passed with each exception's stack trace to getErrorRowNow when errors are logged.
        /// </summary>
        string FileName = "Cancle_order.cs";
        string _sqlConditon = string.Empty;

        public Cancle_order()
        {
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        static string SqlText(string value)
        {
            // Doubles each single quote so the value can sit inside a '...' SQL literal; for
            // example O'Neil becomes O''Neil. Null stays null, and a null concatenated into the
            // SQL text becomes an empty string.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 订单取消
        /// </summary>
        /// <param name="p_warehousecode"></param>
        /// <param name="p_ownercode"></param>
        /// <param name="p_ordercode"></param>
        /// <param name="p_operatorcode"></param>
        /// <param name="DBNo"></param>
        public string[] DoHZ(string p_warehousecode, string p_ownercode, string p_ordercode, string p_operatorcode, string DBNo)
        {
            // Element 0 is the status code and element 1 the message; it starts as success and is
            // returned unchanged once every pending row has been handled.
            string[] str_return_O = new string[2];
            this.p_warehousecode = p_warehousecode.Trim()  ;
            this.p_ownercode = (p_ownercode.Trim());
            this.p_ordercode = (p_ordercode.Trim());
            this._DBNo = DBNo;
            // Set only after SetLock has taken the lock, so the outermost catch releases the lock
            // only when this call took it.
            bool lockSet = false;
            try
            {
                // Sets the lock number to 14, the same lockcode the status query below reads.
                lockNum = "14";
                str_return_O[0] = "0";
                str_return_O[1] = "汇总成功";

                string sql = string.Empty;
                string[,] sqlRtns = null;
                string isMaxNew = "N";
              

                // Reads the status of lock 14 for this warehouse first, so a run already in
                // progress is detected before the lock is taken.
                sql = "select status from sm_hzlock where lockcode ='14' and warehousecode ='" + SqlText(p_warehousecode) + "'";
                // As the checks here read the result grid, [0,0] is "0" when rows came back with
                // data from row 1 on, "1" when nothing matched and "-1" on error with the reason
                // in [0,1].
                sqlRtns = _WMSService._QueryData(sql, DBNo);
                // No lock row for this warehouse means the setup is missing; this is reported as
                // code 1 before any data is touched.
                if (sqlRtns[0, 0]  == "1")
                {
                    str_return_O[0] = "1";
                    str_return_O[1] = "缺少订单取消的汇总控制状态sm_hzlock--14,请检查";
                    return str_return_O;
                }
                else if (sqlRtns[0, 0] == "-1")
                {
                    str_return_O[0] = "1";
                    str_return_O[1] = "查询订单取消的汇总控制状态出错,sql语句:" + sql + " 原因:" + sqlRtns[0, 1];
                    return str_return_O;
                };
                // With rows found, [1,0] is the status of the first lock row; "Y" means another
                // run holds the lock, so this call returns code 2 and changes nothing.
                isMaxNew = sqlRtns[1, 0];
                if (isMaxNew == "Y")
                {
                    str_return_O[0] = "2";
                    str_return_O[1] = "后台正在汇总。。。。。。。。。";
                    return str_return_O;
                }

                string[] SetLock_Return_Str = null;
                // Takes the lock; a failing result is passed straight back to the caller, and
                // nothing has been changed yet.
                SetLock_Return_Str = SetLock( p_warehousecode,true, DBNo);
                if (SetLock_Return_Str[0] != "0")
                {
                    return SetLock_Return_Str;
                };
                lockSet = true;

                // The connection is opened below and wrapped in OdbcConnEx; the using block
                // disposes the wrapper before the finally disposes the connection.
                OdbcConnection connection = _WMSService.OpenConnection(_DBNo);//创建一个Connection对象
                try
                {
                    // If no connection is created, the whole block is skipped and control falls
                    // through to the unlock at the end, which reports success.
                    if (connection != null)
                    {                       
                        connection.Open();
                        using (OdbcConnEx oce = new OdbcConnEx(connection))
                        {
                            try
                            {
                                // Pending requests are those with flag null or 'N'. A handled
                                // request is set to 'Y' so later runs skip it, while a request
                                // left unchanged is read again next time.
                                sql = "select id,ordercode,doman  from impl_so_order_cancle where isnull(flag,'N') ='N'";
                                List<Hashtable> ht = oce.QueryData(sql);
                                // A null list marks a failed query: the lock is released, the
                                // failure is logged and code -1 is returned.
                                if (ht == null)
                                {
                                    SetLock(p_warehousecode, false, DBNo);

                                    connection.Close();
                                    str_return_O[0] = "-1";
                                    str_return_O[1] = "查询订单取消信息失败";
                                    InLog("查询订单取消信息失败", "sql语句:" + sql, p_ordercode, DBNo);
                                    return str_return_O;
                                }
                                // Nothing pending counts as success; the lock is released here
                                // because this return skips the unlock at the end of the method.
                                if (ht.Count == 0)
                                {
                                    SetLock(p_warehousecode, false, DBNo);

                                    connection.Close();
                                    str_return_O[0] = "0";
                                    str_return_O[1] = "无需要取消的订单";
                                    return str_return_O;
                                }
                                // Each request gets its own transaction, so orders committed
                                // earlier stay committed if a later one fails and the method
                                // returns.
                                foreach (Hashtable h in ht)
                                {
                                    string id = _pf.IfNull(h["id"]);
                                    string ordercode = _pf.IfNull(h["ordercode"]);
                                    string doman = _pf.IfNull(h["doman"]);

                                    try
                                    {
                                        // Looks for the order in so_order_h_receive first; whether
                                        // it is found there decides which of the two branches
                                        // below does the cancelling.
                                        sql = "select ustatus from so_order_h_receive where ordercode ='" + SqlText(ordercode) + "' ";
                                        string[,] receRtn = _WMSService._QueryData(sql, oce);
                                        if (receRtn[0, 0].Equals("0"))
                                        {
                                            // The transaction opens only once the receive row is
                                            // found; each path below ends in Commit, or in
                                            // Rollback followed by a return.
                                            oce.BeginTraction();
                                            // Receive status 1, - or 0 means the order has not
                                            // entered a wave. Only the receive record is voided,
                                            // then the request flag, finish row and operation
                                            // record follow. Any other status except H reaches
                                            // Commit with no change and leaves the request
                                            // pending.
                                            if (receRtn[1, 0].Equals("1")
                                                || receRtn[1, 0].Equals("-")
                                                || receRtn[1, 0].Equals("0"))//未进入波次
                                            {
                                                // 'X' in both ustatus and hstatus marks the order
                                                // void. fqman records who asked, and fqdate/fqtime
                                                // take yyyy-mm-dd and hh:mi:ss from SQL Server
                                                // convert styles 120 and 24.
                                                oce.commandText = "update so_order_h_receive set ustatus = 'X',hstatus = 'X',fqman = '" + SqlText(doman) + "',fqdate = convert(varchar(10),getdate(),120),fqtime = convert(varchar(10),getdate(),24) where ordercode ='" + SqlText(ordercode) + "'";
                                                oce.ExecuteScalar();

                                                // Flags this request as handled, with the date and
                                                // time it was processed.
                                                oce.commandText = "update impl_so_order_cancle set flag = 'Y',dodate =CONVERT(varchar(10),GETDATE(),120),dotime =CONVERT(varchar(10),GETDATE(),24) where id = " + id;
                                                oce.ExecuteScalar();

                                                // The finish row is copied from so_order_h for this
                                                // warehouse and order with status '3'; if no such
                                                // header exists, the insert adds no row.
                                                oce.commandText = "insert into so_order_finish(warehousecode,ordercode,status,remark,deliveryCode,deliveryName,AddDate) select warehousecode,ordercode,'3','您的订单已取消','','',getdate() from so_order_h where warehousecode = '" + SqlText(p_warehousecode) + "' and ordercode ='" + SqlText(ordercode) + "' ";
                                                oce.ExecuteScalar();

                                                // GetOrderOpationSQL returns the text of the
                                                // operation-record statement, which runs inside the
                                                // same transaction.
                                                oce.commandText = GetOrderOpationSQL(ordercode, "出库订单", "订单已取消", doman, p_warehousecode);
                                                oce.ExecuteScalar();
                                            }
                                            else if (receRtn[1, 0].Equals("H"))//已进入波次,由波次查询订单池的信息
                                            {
                                                // For H the order has moved on to so_order_h, whose
                                                // own status decides the next step; hdcode is read
                                                // for the merged case.
                                                sql = "select ustatus,hdcode from so_order_h where ordercode ='" + SqlText(ordercode) + "' ";
                                                string[,] soRtn = _WMSService._QueryData(sql, oce);
                                                if (soRtn[0, 0].Equals("0"))
                                                {
                                                    // Header status 1 or - means not merged yet: header
                                                    // and receive record are both voided, then the
                                                    // request flag, finish row and operation record
                                                    // follow.
                                                    if (soRtn[1, 0].Equals("1")
                                                        || soRtn[1, 0].Equals("-"))//为合单
                                                    {
                                                        oce.commandText = "update so_order_h set ustatus = 'X',hstatus = 'X',fqman = '" + SqlText(doman) + "',fqdate = convert(varchar(10),getdate(),120),fqtime = convert(varchar(10),getdate(),24)  where ordercode ='" + SqlText(ordercode) + "'";
                                                        oce.ExecuteScalar();

                                                        oce.commandText = "update so_order_h_receive set hstatus = 'X',ustatus ='X',fqman = '" + SqlText(doman) + "',fqdate = convert(varchar(10),getdate(),120),fqtime = convert(varchar(10),getdate(),24) where ordercode ='" + SqlText(ordercode) + "'";
                                                        oce.ExecuteScalar();

                                                        oce.commandText = "update impl_so_order_cancle set flag = 'Y',dodate =CONVERT(varchar(10),GETDATE(),120),dotime =CONVERT(varchar(10),GETDATE(),24) where id = " + id;
                                                        oce.ExecuteScalar();

                                                        oce.commandText = "insert into so_order_finish(warehousecode,ordercode,status,remark,deliveryCode,deliveryName,AddDate) select warehousecode,ordercode,'3','您的订单已取消','','',getdate() from so_order_h where warehousecode = '" + SqlText(p_warehousecode) + "' and ordercode ='" + SqlText(ordercode) + "' ";
                                                        oce.ExecuteScalar();

                                                        oce.commandText = GetOrderOpationSQL(ordercode, "出库订单", "订单已取消", doman, p_warehousecode);
                                                        oce.ExecuteScalar();
                                                    }
                                                    else if (soRtn[1, 0].Equals("H"))//已合单
                                                    {
                                                        // For a merged order, the merge pool row keyed by
                                                        // hdcode decides whether the order can still be
                                                        // cancelled.
                                                        string hdcode = soRtn[1, 1];
                                                        sql = "select ustatus from so_orderpool_h where hdcode ='" + SqlText(hdcode) + "' ";
                                                        string[,] osRtn = _WMSService._QueryData(sql, oce);
                                                        // When no pool row is found, neither inner branch
                                                        // runs and the transaction commits with no change,
                                                        // leaving the request pending.
                                                        if (osRtn[0, 0].Equals("0"))
                                                        {
                                                            // Pool status 0 or X lets the cancel proceed, and
                                                            // the pool row is set to 'X' along with this order;
                                                            // any other pool status changes nothing and the
                                                            // request stays pending.
                                                            if (osRtn[1, 0].Equals("0")
                                                                || osRtn[1, 0].Equals("X"))//库区未完成
                                                            {
                                                                oce.commandText = "update so_order_h set hstatus = 'X',ustatus = 'X',fqman = '" + SqlText(doman) + "',fqdate = convert(varchar(10),getdate(),120),fqtime = convert(varchar(10),getdate(),24) where ordercode ='" + SqlText(ordercode) + "'";
                                                                oce.ExecuteScalar();

                                                                oce.commandText = "update so_orderpool_h set ustatus = 'X' where hdcode ='" + SqlText(hdcode) + "'";
                                                                oce.ExecuteScalar();

                                                                oce.commandText = "update so_order_h_receive set hstatus = 'X',ustatus ='X',fqman = '" + SqlText(doman) + "',fqdate = convert(varchar(10),getdate(),120),fqtime = convert(varchar(10),getdate(),24) where ordercode ='" + SqlText(ordercode) + "'";
                                                                oce.ExecuteScalar();

                                                                oce.commandText = "update impl_so_order_cancle set flag = 'Y',dodate =CONVERT(varchar(10),GETDATE(),120),dotime =CONVERT(varchar(10),GETDATE(),24) where id = " + id;
                                                                oce.ExecuteScalar();

                                                                oce.commandText = "insert into so_order_finish(warehousecode,ordercode,status,remark,deliveryCode,deliveryName,AddDate) select warehousecode,ordercode,'3','您的订单已取消','','',getdate() from so_order_h where warehousecode = '" + SqlText(p_warehousecode) + "' and ordercode ='" + SqlText(ordercode) + "' ";
                                                                oce.ExecuteScalar();

                                                                oce.commandText = GetOrderOpationSQL(ordercode, "出库订单", "订单已取消", doman, p_warehousecode);
                                                                oce.ExecuteScalar();
                                                            }
                                                            else//库区已完成
                                                            {
                                                            }
                                                        }
                                                        else if (osRtn[0, 0].Equals("-1"))
                                                        {
                                                            // A failed pool query rolls back this order's
                                                            // transaction, releases the lock and stops the whole
                                                            // run with -1; orders committed earlier stay
                                                            // committed.
                                                            oce.Rollback();
                                                            SetLock(p_warehousecode, false, DBNo);

                                                            connection.Close();
                                                            str_return_O[0] = "-1";
                                                            str_return_O[1] = "订单取消，查询状态为H的合单" + hdcode + "的订单池信息失败，sql语句:" + sql + " 原因:" + osRtn[0, 1];
                                                            return str_return_O;
                                                        }
                                                    }

                                                }
                                                else if (soRtn[0, 0].Equals("-1"))
                                                {
                                                    // A failed header query ends the run the same way. A
                                                    // header that is not found just commits an empty
                                                    // transaction and leaves the request pending.
                                                    oce.Rollback();
                                                    SetLock(p_warehousecode, false, DBNo);

                                                    connection.Close();
                                                    str_return_O[0] = "-1";
                                                    str_return_O[1] = "订单取消，循环查询状态为H的出库订单" + ordercode + "的信息失败，sql语句:" + sql + " 原因:" + soRtn[0, 1];
                                                    return str_return_O;
                                                }
                                            }

                                            // Reached by every path of the found-receive branch
                                            // that did not return, including those that changed
                                            // nothing.
                                            oce.Commit();

                                        }
                                        else
                                        {
                                            // An error on the receive query undoes this order,
                                            // releases the lock and returns -1 with the SQL and
                                            // the reason.
                                            if (receRtn[0, 0].Equals("-1"))
                                            {
                                                oce.Rollback();
                                                SetLock(p_warehousecode, false, DBNo);

                                                connection.Close();
                                                str_return_O[0] = "-1";
                                                str_return_O[1] = "订单取消，查询原始订单" + ordercode + "的信息失败，sql语句:" + sql + " 原因:" + receRtn[0, 1];
                                                return str_return_O;
                                            }
                                            else if (receRtn[0, 0].Equals("1"))
                                            {
                                                //查订单是否已接收
                                                oce.BeginTraction();
                                                // With no receive row, the transaction is opened
                                                // before the order is looked up directly in
                                                // so_order_h, which also reads o_ordercode and
                                                // y_ordercode for the relinking step below.
                                                sql = "select ustatus,hdcode,o_ordercode,y_ordercode from so_order_h where ordercode ='" + SqlText(ordercode) + "' ";
                                                string[,] soRtn = _WMSService._QueryData(sql, oce);
                                                if (soRtn[0, 0].Equals("0"))
                                                {
                                                    // Not merged: the header is voided, then the request
                                                    // flag and finish row follow as in the other branch.
                                                    if (soRtn[1, 0].Equals("1")
                                                        || soRtn[1, 0].Equals("-"))//为合单
                                                    {
                                                        oce.commandText = "update so_order_h set ustatus = 'X',hstatus = 'X',fqman = '" + SqlText(doman) + "',fqdate = convert(varchar(10),getdate(),120),fqtime = convert(varchar(10),getdate(),24)  where ordercode ='" + SqlText(ordercode) + "'";
                                                        oce.ExecuteScalar();


                                                        oce.commandText = "update impl_so_order_cancle set flag = 'Y',dodate =CONVERT(varchar(10),GETDATE(),120),dotime =CONVERT(varchar(10),GETDATE(),24) where id = " + id;
                                                        oce.ExecuteScalar();

                                                        oce.commandText = "insert into so_order_finish(warehousecode,ordercode,status,remark,deliveryCode,deliveryName,AddDate) select warehousecode,ordercode,'3','您的订单已取消','','',getdate() from so_order_h where warehousecode = '" + SqlText(p_warehousecode) + "' and ordercode ='" + SqlText(ordercode) + "' ";
                                                        oce.ExecuteScalar();

                                                        // Columns [1,2] and [1,3] are o_ordercode and
                                                        // y_ordercode, by their order in the select. When
                                                        // o_ordercode differs from this order's code, the
                                                        // order named by y_ordercode gets IsReFlag 'N' in
                                                        // the same transaction.
                                                        if (soRtn[1, 2] != ordercode)
                                                        {
                                                            oce.commandText = "update so_order_h set IsReFlag='N' where ordercode ='" + SqlText(soRtn[1, 3]) + "'";
                                                            oce.ExecuteScalar();
                                                        }

                                                        oce.commandText = GetOrderOpationSQL(ordercode, "出库订单", "订单已取消", doman, p_warehousecode);
                                                        oce.ExecuteScalar();
                                                    }
                                                    else if (soRtn[1, 0].Equals("H"))//已合单
                                                    {
                                                        // Merged orders go through the same pool check as in
                                                        // the branch where the receive row was found.
                                                        string hdcode = soRtn[1, 1];
                                                        sql = "select ustatus from so_orderpool_h where hdcode ='" + SqlText(hdcode) + "' ";
                                                        string[,] osRtn = _WMSService._QueryData(sql, oce);
                                                        if (osRtn[0, 0].Equals("0"))
                                                        {
                                                            // Pool status 0 or X allows the cancel; any other
                                                            // status leaves order and request untouched.
                                                            if (osRtn[1, 0].Equals("0")
                                                                || osRtn[1, 0].Equals("X"))//库区未完成
                                                            {
                                                                oce.commandText = "update so_order_h set hstatus = 'X',ustatus = 'X',fqman = '" + SqlText(doman) + "',fqdate = convert(varchar(10),getdate(),120),fqtime = convert(varchar(10),getdate(),24) where ordercode ='" + SqlText(ordercode) + "'";
                                                                oce.ExecuteScalar();

                                                                oce.commandText = "update so_orderpool_h set ustatus = 'X' where hdcode ='" + SqlText(hdcode) + "'";
                                                                oce.ExecuteScalar();

                                                                oce.commandText = "update so_order_h_receive set hstatus = 'X',ustatus ='X',fqman = '" + SqlText(doman) + "',fqdate = convert(varchar(10),getdate(),120),fqtime = convert(varchar(10),getdate(),24) where ordercode ='" + SqlText(ordercode) + "'";
                                                                oce.ExecuteScalar();

                                                                oce.commandText = "update impl_so_order_cancle set flag = 'Y',dodate =CONVERT(varchar(10),GETDATE(),120),dotime =CONVERT(varchar(10),GETDATE(),24) where id = " + id;
                                                                oce.ExecuteScalar();

                                                                oce.commandText = "insert into so_order_finish(warehousecode,ordercode,status,remark,deliveryCode,deliveryName,AddDate) select warehousecode,ordercode,'3','您的订单已取消','','',getdate() from so_order_h where warehousecode = '" + SqlText(p_warehousecode) + "' and ordercode ='" + SqlText(ordercode) + "' ";
                                                                oce.ExecuteScalar();

                                                                oce.commandText = GetOrderOpationSQL(ordercode, "出库订单", "订单已取消", doman, p_warehousecode);
                                                                oce.ExecuteScalar();
                                                            }
                                                            else//库区已完成
                                                            {
                                                            }
                                                        }
                                                        else if (osRtn[0, 0].Equals("-1"))
                                                        {
                                                            // A failed pool query rolls back this order,
                                                            // releases the lock and ends the run with -1.
                                                            oce.Rollback();
                                                            SetLock(p_warehousecode, false, DBNo);

                                                            connection.Close();
                                                            str_return_O[0] = "-1";
                                                            str_return_O[1] = "订单取消，查询状态为H的合单" + hdcode + "的订单池信息失败，sql语句:" + sql + " 原因:" + osRtn[0, 1];
                                                            return str_return_O;
                                                        }
                                                    }
                                                    // Commits whatever the found-header branch did,
                                                    // which is nothing when the header or pool status
                                                    // allowed no change.
                                                    oce.Commit();
                                                }
                                                else if (soRtn[0, 0].Equals("1"))
                                                {
                                                    // The order is in neither table, so the empty
                                                    // transaction is rolled back and the request stays
                                                    // pending for the next run.
                                                    oce.Rollback();
                                                }
                                                else if (soRtn[0, 0].Equals("-1"))
                                                {
                                                    // A failed header query undoes this order, releases
                                                    // the lock and returns -1 with the reason.
                                                    oce.Rollback();
                                                    SetLock(p_warehousecode, false, DBNo);

                                                    connection.Close();
                                                    str_return_O[0] = "-1";
                                                    str_return_O[1] = "订单取消，循环查询状态为H的出库订单" + ordercode + "的信息失败，sql语句:" + sql + " 原因:" + soRtn[0, 1];
                                                    return str_return_O;
                                                }

                                            }

                                        }

                                    }
                                    catch (Exception e)
                                    {
                                        //对错误进行回滚
                                        oce.Rollback();

                                        // Any exception while handling one order rolls back that
                                        // order's transaction, releases the lock and ends the
                                        // whole run with -1. The log entry carries the
                                        // stack-derived location and the operator code.
                                        SetLock(p_warehousecode, false, DBNo);

                                        connection.Close();
                                        //记录错误信息
                                        str_return_O[0] = "-1";
                                        str_return_O[1] = "汇总失败";
                                        InLog("汇总失败，抛出异常", getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message, p_operatorcode, DBNo);
                                        return str_return_O;

                                    }
                                }

                            }
                            catch (Exception e)
                            {
                                // Catches failures outside the per-order handler, such as the
                                // pending-request query throwing; no transaction is open at that
                                // point.
                                SetLock(p_warehousecode, false, DBNo);

                                connection.Close();
                                //记录错误信息
                                str_return_O[0] = "-1";
                                str_return_O[1] = "汇总失败,抛出异常";
                                InLog("汇总失败,抛出异常", getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message, p_operatorcode, DBNo);
                                return str_return_O;
                            }
                        }
                    }
                }
                finally {
                    // Runs on every exit from the try, including the early returns that already
                    // closed the connection.
                    if (connection != null) connection.Dispose();
                }

            }
            catch (Exception e)
            {
                //记录错误信息
                str_return_O[0] = "-1";
                // Failures before the connection work, such as the lock query throwing, end here;
                // the lock is released only if this call took it.
                str_return_O[1] = "取消失败,抛出异常";
                if (lockSet) SetLock(p_warehousecode, false, DBNo);
                InLog("汇总失败,抛出异常", getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message, p_operatorcode, DBNo);
                return str_return_O;
            }
            // Normal end after all pending rows: the lock is released here. If the unlock fails,
            // the committed work stays, but the answer becomes code 2 with the unlock message
            // appended to the success text.
            string[] IsRcur = SetLock(p_warehousecode, false, DBNo);
            if (IsRcur[0] != "0")
            {
                str_return_O[0] = "2";
                str_return_O[1] = str_return_O[1] + " \r\n" + IsRcur[1];
            };
            return str_return_O;
        }

        /// <summary>
        /// 修改拣选方式
        /// </summary>
        /// <param name="p_warehousecode"></param>
        /// <param name="p_ordercode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] ModifyPick(string p_warehousecode,string p_ordercode, string DBNo)
        {
            string[] str_return_O = new string[2];
            this.p_warehousecode = p_warehousecode.Trim();
            this.p_ordercode = p_ordercode.Trim();
            this._DBNo = DBNo;
            string sql=string.Empty;

            try
            {
                // The order is looked up by order code and warehouse; an order that is not found,
                // already void (X) or already summarised (H) stops the call with -1.
                sql = "select ustatus from so_order_h where ordercode ='" + SqlText(p_ordercode) + "' and warehousecode = '"+SqlText(p_warehousecode)+"'";
                string[,] orderSt = _WMSService._QueryData(sql, DBNo);
                if (orderSt[0,0] == "1")
                {
                    str_return_O[0] = "-1";
                    str_return_O[1] = "单据" + p_ordercode + "未找到，请核实";
                    return str_return_O;
                }
                else if (orderSt[0,0] == "0")
                {
                    string status = orderSt[1,0];
                    if (status == "X")
                    {
                        str_return_O[0] = "-1";
                        str_return_O[1] = "单据" + p_ordercode + "已废弃，请核实";
                        return str_return_O;
                    }
                    else if (status == "H")
                    {
                        str_return_O[0] = "-1";
                        str_return_O[1] = "单据" + p_ordercode + "已汇总，请核实";
                        return str_return_O;
                    }

                    List<string> sqlList = new List<string>();
                    
                    // The update matches on order code alone and only changes headers whose status
                    // is 1 or -, setting outtype to '1'. A header in any other status passes the
                    // checks above, is left unchanged, and success is still reported.
                    sql = "update so_order_h set outtype ='1' where  ordercode = '"
                        + SqlText(p_ordercode) + "' and ustatus in('1','-')";
                    sqlList.Add(sql);
                    // ExecSQLS runs the list, and its result is returned as is whenever element 0
                    // is not "0".
                    string[] result = _WMSService.ExecSQLS(sqlList.ToArray(), DBNo);
                    if (result[0] != "0")
                    {
                        return result;
                    };


                }
                else if (orderSt[0,0] == "-1")
                {
                    str_return_O[0] = "-1";
                    str_return_O[1] = "修改失败,查询订单状态出错:"+orderSt[0,1];
                    return str_return_O;
                }
                // Also reached when the status query returns a code other than 0, 1 or -1.
                str_return_O[0] = "0";
                str_return_O[1] = "修改拣选方式成功";
                return str_return_O;
            }
            catch (Exception e)
            {
                // An exception yields code 1 rather than -1 and is logged without an operator
                // code.
                str_return_O[0] = "1";
                str_return_O[1] = "修改失败";
                InLog("修改失败", getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message, "", DBNo);
            }
            return str_return_O;
        }


        /// <summary>
        /// Instance copies of trimmed arguments, overwritten at the start of DoHZ, ModifyPick and
        /// stock_ini; Order_Cancel does not use them.
        /// </summary>
        string p_warehousecode = string.Empty;
        string p_ownercode = string.Empty;
        string p_ordercode = string.Empty;
        int p_countnum = 0;
        string p_stockchange = string.Empty;


        /// <summary>
        /// 初始化，清除库存备份
        /// </summary>
        /// <param name="p_warehousecode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] stock_ini(string p_warehousecode,string ownercode,string p_operatorcode, string DBNo)
        {
            string[] str_return_O = new string[2];
            this.p_warehousecode = p_warehousecode.Trim();
            this.p_ownercode =(ownercode.Trim());
            this._DBNo = DBNo;
            string sqlwhere="";
            string sql = string.Empty;

            try
            {
                // p_ownercode here is the trimmed field set above, since the parameter is named
                // ownercode. An empty owner code leaves sqlwhere empty, so both statements cover
                // every owner; neither statement filters by warehouse.
                if (p_ownercode.Length == 0)
                {
                }
                else
                {
                    sqlwhere=" and ownercode ='"+SqlText(p_ownercode)+"'";
                }
               

                List<string> sqllist = new List<string>();
                // Today's snapshot is deleted first, so a second run on the same day replaces it
                // instead of adding a second copy; the delete and the insert share the same owner
                // filter.
                sql = "delete from  wh_stock_ini where dodate =convert(varchar(10),getdate(),120) " + sqlwhere;
                sqllist.Add(sql);
                // Copies the current wh_stock rows, stamped with today's date and time and with
                // the operator as doman. The where 1=1 lets sqlwhere be appended whether or not it
                // is empty.
                sql = "insert into wh_stock_ini(id,ownercode,warehousecode,storagecode,palletcode,storagetype,inbatch,invcode,num,tasknum,package,qualitydaynum,producedate,expirydate,producenum,freezestatus,areacode,custcode,dodate,dotime,doman) select id,ownercode,warehousecode,storagecode,palletcode,storagetype,inbatch,invcode,num,tasknum,package,qualitydaynum,producedate,expirydate,producenum,freezestatus,areacode,custcode,convert(varchar(10),getdate(),120),convert(varchar(10),getdate(),24),'" + SqlText(p_operatorcode) + "' from wh_stock where 1=1 " + sqlwhere;
                sqllist.Add(sql);
                // Both statements go to ExecSQLS in one call, and a failing result is returned
                // unchanged.
                string[] sqlrs = _WMSService.ExecSQLS(sqllist.ToArray(),DBNo);
                if (sqlrs[0] != "0")
                {
                    return sqlrs;
                }
                
                str_return_O[0] = "0";
                str_return_O[1] = "期初库存备份成功";
                return str_return_O;
            }
            catch (Exception err)
            {
                // An exception returns code 1 and is logged with the operator code.
                str_return_O[0] = "1";
                str_return_O[1] = "备份失败";
                InLog("备份失败,抛出异常", getErrorRowNow(err.StackTrace, FileName) + "\r\n 错误信息:" + err.Message, p_operatorcode, DBNo);
            }
            return str_return_O;
        }




        /// <summary>
        /// 撤销已完成的出库单
        /// </summary>
        public string[] Order_Cancel(string ordercode, string warehousecode, string userID, string DBNo)
        {
            // Every change is collected as a list of statements and run in one ExecSQLS call at
            // the end; allSql holds the same text joined with ';' and is used only for the error
            // log.
            string[] ret = new string[2];
            List<string> sqllist = new List<string>();
            string allSql = string.Empty;

            #region 数据校验

            // Only the empty string is rejected here.
            if (ordercode == string.Empty)
            {
                ret[0] = "1";
                ret[1] = "请选择需要撤销的出库单";
                return ret;
            }
            string sql = string.Empty;
            string erp_orderid = string.Empty;
            string billtype = string.Empty;
            //检测是否为合单
            sql = "select isnull(dshdcode,''),billtype,erp_orderid from so_order_h where ordercode='" + SqlText(ordercode) + "'";
            string[,] reOrder = _WMSService._QueryData(sql, DBNo);
            if (reOrder[0, 0] == "0")
            {
                billtype = reOrder[1, 1];
                erp_orderid = reOrder[1, 2];
                if (reOrder[1, 0] != "")
                {
                    ret[0] = "1";
                    ret[1] = "订单" + ordercode + "已合单，无法删除";
                    return ret;
                }
            }
            else if (reOrder[0, 0] == "1")
            {
                ret[0] = "1";
                ret[1] = "订单" + ordercode + "不存在，无法删除";
                return ret;
            }
            else
            {
                ret[0] = "-1";
                ret[1] = "检测订单是否已合单失败，请重试";
                // InLog's own result is checked; if logging fails, its error is appended so the
                // caller sees both messages.
                string[] err = InLog("Cancle_order.Final_Cancel 检测订单是否已合单失败", reOrder[0, 1] + " sql语句:" + sql, userID,DBNo);
                if (err[0] != "0")
                {
                    ret[0] = "-1";
                    ret[1] = ret[1] + "记录系统错误信息失败,本次错误信息为:" + reOrder[0, 1] + " 记录错误信息失败的错误为:" + err[1];
                }
                return ret;
            }
            // Reads the finished-order flags: column 0 from dbo.GetIsFHCY, then InCarFlag and
            // sendflag, each defaulting to 'N' when null.
            sql = "select dbo.GetIsFHCY(ordercode), isnull(InCarFlag,'N') ,isnull(sendflag,'N') from so_final_h where ordercode='" + SqlText(ordercode) + "' ";
            reOrder = _WMSService._QueryData(sql, DBNo);
            if (reOrder[0, 0] == "0")
            {
                // Only bill types 2 and 3 can be undone once finished, and only while column 0 is
                // not 'Y', InCarFlag is not 'Y' and sendflag is still 'N'. A finished record with
                // any other bill type is refused.
                if (billtype == "2" || billtype == "3")//2(销售出库)  3(调拨出库)
                {//先判断允许出库
                    if (reOrder[1, 0] == "Y")
                    {
                        ret[0] = "1";
                        ret[1] = "订单允许差异出库，不能撤销";
                        return ret;
                    }
                    else if (reOrder[1, 1] == "Y")
                    {
                        ret[0] = "1";
                        ret[1] = "订单已确认装车，不能撤销";
                        return ret;
                    }
                    else if (reOrder[1, 2] != "N")
                    {
                        ret[0] = "1";
                        ret[1] = "订单已回传ERP，不能撤销";
                        return ret;
                    }
                }
                else
                {
                    ret[0] = "1";
                    ret[1] = "订单已完成，不能撤销";
                    return ret;
                }
                //删除出库单
                sql = "delete from so_final_h where ordercode='" + SqlText(ordercode) + "'";
                sqllist.Add(sql);
                allSql = allSql + sql + ";";//记录sql

                sql = "delete from so_final_b where ordercode='" + SqlText(ordercode) + "'";
                sqllist.Add(sql);
                allSql = allSql + sql + ";";//记录sql
            }
            else if (reOrder[0, 0] == "-1")
            {
                // A failed finished-record query returns -1 and logs the reason with the SQL,
                // appending any logging failure.
                ret[0] = "-1";
                ret[1] = "检测出库单状态，请重试";
                string[] err = InLog("Cancle_order.Final_Cancel 检测出库单状态", reOrder[0, 1] + " sql语句:" + sql, userID, DBNo);
                if (err[0] != "0")
                {
                    ret[0] = "-1";
                    ret[1] = ret[1] + "记录系统错误信息失败,本次错误信息为:" + reOrder[0, 1] + " 记录错误信息失败的错误为:" + err[1];
                }
                return ret;
            }
            #endregion
            //将数据备份到wh_instock表
            sql = "insert into wh_instock_CancelFinal(warehousecode,ordercode,storagecode,storagetype,invcode,num,inbatch,Status,producenum,producedate,expirydate,ordertype,ownercode,Cydate,Cytime,erp_corp,erp_warehouseid,BomCode_InStock,F_invcode_InStock,erp_orderbid,orderbid,custcode,ztnum,operatorcode) " +
            " select warehousecode,ordercode,storagecode,dbo.getStorageTypeByStorageCode(storagecode) ,invcode,num,dbo.getdatetime('date'),'0',producenum,producedate,expirydate,billtype,erp_corp,CONVERT(varchar(10),getdate(),120),CONVERT(varchar(8),GETDATE(),114),erp_corp,erp_warehouseid,bomcode_so,f_invcode,erp_orderbid,orderbid,custcode,ztnum,'" + SqlText(userID) + "' " +
            " from wh_short_pick "+
            " where ordercode='" + SqlText(ordercode) + "'";
            sqllist.Add(sql);
            allSql = allSql + sql + ";";//记录sql

            // Unique-code rows are matched by mergecode equal to the order code, both here and in
            // the delete further down.
            sql = "insert into wh_instock_CancelFinal_UniqueCode(WarehouseCode,PickID,MergeCode,PalletCode,InvCode,UniqueCode,ProduceDate,ExpiryDate,PickMan,PickDate,PickTime,f_invcode,status,deliverycode,orderbid,binddate,bindtime,bindman) " +
            " select WarehouseCode,PickID,MergeCode,PalletCode,InvCode,UniqueCode,ProduceDate,ExpiryDate,PickMan,PickDate,PickTime,f_invcode,status,deliverycode,orderbid,binddate,bindtime,bindman " +
            " from wh_short_pick_uniquecode " +
            " where mergecode='"+SqlText(ordercode)+"'";
            sqllist.Add(sql);
            allSql = allSql + sql + ";";//记录sql

            //清空拣货单数据
            sql = "delete from wh_short_pick_detail where id in (select id from wh_short_pick where ordercode='" + SqlText(ordercode) + "')";
            sqllist.Add(sql);
            allSql = allSql + sql + ";";//记录sql

            sql = "delete from wh_short_pick where ordercode='" + SqlText(ordercode) + "'";
            sqllist.Add(sql);
            allSql = allSql + sql + ";";//记录sql

            sql = "delete from wh_short_pick_tmp where ordercode='" + SqlText(ordercode) + "'";
            sqllist.Add(sql);
            allSql = allSql + sql + ";";//记录sql

            sql = "delete from wh_short_pick_uniquecode where mergecode='" + SqlText(ordercode) + "'";
            sqllist.Add(sql);
            allSql = allSql + sql + ";";//记录sql

            //删除单据
            sql = "delete from  so_order_h  where ordercode='" + SqlText(ordercode) + "'";
            sqllist.Add(sql);
            allSql = allSql + sql + ";";//记录sql

            sql = "delete from  so_order_b  where ordercode='" + SqlText(ordercode) + "'";
            sqllist.Add(sql);
            allSql = allSql + sql + ";";//记录sql

            sql = "delete  from wh_InBox_So where ordercode='" + SqlText(ordercode) + "'";
            sqllist.Add(sql);
            allSql = allSql + sql + ";";//记录sql

            sql = "delete from wh_operation_Order where ordercode='" + SqlText(ordercode) + "'";
            sqllist.Add(sql);
            allSql = allSql + sql + ";";//记录sql

            //写log
            sql = "insert into so_order_cancelLog(ordercode,CancelMan,CancelDate,CancelTime,sendflag,billtype,erp_orderid) values('"
                + SqlText(ordercode) + "','" + SqlText(userID) + "',convert(varchar(10),getdate(),120),convert(varchar(8),getdate(),114),'N','"
                + SqlText(billtype) + "','" + SqlText(erp_orderid) + "')";
            // The cancel log row starts with sendflag 'N' and carries the billtype and erp_orderid
            // read before so_order_h was deleted.
            sqllist.Add(sql);
            allSql = allSql + sql + ";";//记录sql

            //删除原单
            sql = "delete from so_order_h_receive where ordercode='" + SqlText(ordercode) + "'";
            // The receive header and lines go last, removing the order from so_order_h_receive as
            // well.
            sqllist.Add(sql);
            allSql = allSql + sql + ";";//记录sql

            sql = "delete from so_order_b_receive where ordercode='" + SqlText(ordercode) + "'";
            sqllist.Add(sql);
            allSql = allSql + sql + ";";//记录sql

            // Runs the whole batch in list order; on success the call returns code 0 with an empty
            // message.
            string[] uptstock = _WMSService.ExecSQLS(sqllist.ToArray(), DBNo);
            if (uptstock[0] == "0")
            {
                ret[0] = "0";
                ret[1] = "";
            }
            else
            {

                ret[0] = "-1";
                ret[1] = "撤销失败，请重试";
                // On failure, the log holds the ExecSQLS message together with the full allSql
                // text.
                string[] err = InLog("Cancle_order.Final_Cancel 撤销失败", uptstock[1] + " sql语句:" + allSql, userID, DBNo);
                if (err[0] != "0")
                {
                    ret[0] = "-1";
                    ret[1] = ret[1] + "记录系统错误信息失败,本次错误信息为:" + uptstock[1] + " 记录错误信息失败的错误为:" + err[1];
                }

            }
            return ret;
        }
    }
}
