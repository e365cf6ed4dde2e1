/*
 * Runs a warehouse and owner summary that is guarded by a database lock row in sm_hzlock with
 * lockcode '22'. hz_zzl reads the lock status and refuses to run when it is "Y", then calls
 * SetLock to take the lock and checks the warehouse and owner codes. It opens an ODBC connection,
 * queries bd_inventoryinfo for the owner, and for each returned row checks so_order_h and runs a
 * short sequence of commands in that row's own transaction. Each return after the lock is taken
 * calls SetLock with false first, and every result is a two-element array holding a code and a
 * message.
 */
namespace WMSService.HZ.报表
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data.Odbc;
    using System.Diagnostics;
    using System.Windows.Forms;
    using WMSService;

    public class HZ_Report : HzTemplet
    {
        private string _sqlConditon = string.Empty;
        /// <summary>
        /// These fields are overwritten from the arguments on every hz_zzl call, so they hold the
        /// values of the most recent call.
        /// </summary>
        private string p_warehousecode = string.Empty;
        private string p_ownercode = string.Empty;
        private string p_yr = string.Empty;
        private string p_mth_b = string.Empty;
        private string p_mth_e = string.Empty;
        /// <summary>
        /// Passed to getErrorRowNow with the exception's stack trace when a failure is logged.
        /// </summary>
        private string FileName = "HZ_Report.cs";

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, for example
        /// O'Neil becomes O''Neil. A null input returns null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns [code, message]: "0" means success, "1" means failure or a validation error, and
        /// "2" means a summary is already marked as running. The result array of SetLock is passed
        /// back unchanged when that call does not return "0".
        /// </summary>
        public string[] hz_zzl(string p_warehousecode, string p_ownercode, string p_yr, string p_mth_b, string p_mth_e, string DBNo)
        {
            #region 验证

            string[] strReturn = new string[2];
            this.p_warehousecode = p_warehousecode;
            this.p_ownercode = p_ownercode;

            this.p_yr = p_yr;
            this.p_mth_b = p_mth_b;
            this.p_mth_e = p_mth_e;
            // Set to the same lock code, '22', that the status query below reads.
            lockNum = "22";
            this._DBNo = DBNo;
            string Sql = string.Empty;
            string status = "N";
            string returnSql = string.Empty;
            try
            {
                //判断是否可以汇总-------------------------------
                Sql = "select status from sm_hzlock where lockcode ='22' and warehousecode ='" + EscapeSql(p_warehousecode) + "' ";
                // The code treats [0,0] = "1" as no lock row, [0,0] = "-1" as a query error whose
                // reason is in [0,1], and otherwise reads the status from [1,0].
                string[,] str_return = _WMSService._QueryData(Sql, DBNo);
                if (str_return[0, 0] == "1")
                {
                    strReturn[0] = "1";
                    strReturn[1] = "缺少周转率的汇总控制状态sm_hzlock--22,请检查";
                    return strReturn;
                }
                if (str_return[0, 0] == "-1")
                {
                    strReturn[0] = "1";
                    strReturn[1] = "查询周转率的汇总控制状态出错,原因:" + str_return[0, 1];
                    return strReturn;
                }
                status = str_return[1, 0];
                // A status of "Y" returns code "2" without calling SetLock, so the running summary
                // keeps its lock.
                if (status == "Y")
                {
                    strReturn[0] = "2";
                    strReturn[1] = "后台正在汇总。。。。。。。。。";
                    return strReturn;
                }
                //------------------------------------------


                string[] strreturn = SetLock(p_warehousecode, true, DBNo);
                // If the lock is not acquired, that result is returned as is. No release is
                // attempted here.
                if (strreturn[0] != "0")
                {
                    return strreturn;
                }

            #endregion

                // These checks run after the lock is taken, so each failure releases the lock
                // before it returns. Only empty strings are rejected here.
                if (p_warehousecode == string.Empty)
                {
                    SetLock(p_warehousecode, false, DBNo);
                    strReturn[0] = "1";
                    strReturn[1] = "仓库号不能为空";
                    return strReturn;
                }
                if (p_ownercode == string.Empty)
                {
                    SetLock(p_warehousecode, false, DBNo);
                    strReturn[0] = "1";
                    strReturn[1] = "货主号不能为空";
                    return strReturn;
                }

                #region 设置条件
                //仓库
                string sqlConditon = " and warehouseCode ='" + EscapeSql(p_warehousecode) + "' ";
                //货主
                sqlConditon += " and ownercode ='" + EscapeSql(p_ownercode) + "' ";

                #endregion

                // If OpenConnection returns null, the whole block is skipped and control falls
                // through to the success result at the end.
                OdbcConnection conn = this._WMSService.OpenConnection(_DBNo);
                // The using blocks dispose the connection and its wrapper on every exit, including
                // the early returns, which also close the connection themselves.
                using (conn)
                {
                    if (conn != null)
                    {
                        conn.Open();
                        OdbcConnEx _connEx = new OdbcConnEx(conn);
                        using (_connEx)
                        {
                            try
                            {
                                Sql = "select invcode from bd_inventoryinfo where ownercode ='" + EscapeSql(p_ownercode) + "' ";
                                // The rows from this query drive the loop below, and each row is
                                // handled on its own.
                                List<Hashtable> _list = _connEx.QueryData(Sql);
                                // A null list means the query failed; the lock is released before
                                // this return.
                                if (_list == null)
                                {
                                    SetLock(p_warehousecode, false, DBNo);
                                    conn.Close();
                                    strReturn[0] = "1";
                                    strReturn[1] = "处理订单取消出错";
                                    return strReturn;
                                }

                                // Each row commits separately, so when a later row fails, the rows
                                // already committed stay committed; only the failing row's
                                // transaction is rolled back.
                                foreach (Hashtable h_k in _list)
                                {
                                    string id = _pf.IfNull(h_k["id"]);
                                    string ordercode = _pf.IfNull(h_k["ordercode"]);
                                    string erp_corp = _pf.IfNull(h_k["erp_corp"]);
                                    string tmp_erp_corp = "";
                                    // The erp_corp filter is built only when the value is not
                                    // blank after trimming.
                                    if (erp_corp.Trim().Length > 0)
                                    {
                                        tmp_erp_corp = " and erp_corp = '" + EscapeSql(erp_corp) + "'";
                                    }
                                    try
                                    {
                                        // This matches only orders whose ustatus is '0', '1' or
                                        // '-'.
                                        Sql = "select id from so_order_h where ordercode ='" + EscapeSql(ordercode) + "' and ustatus in('0','1','-')";
                                        string[,] str_return_Cancel = _WMSService._QueryData(Sql, _connEx);
                                        // The transactional steps run only when the query reports
                                        // "0". Any other code skips this row without error.
                                        if (str_return_Cancel[0, 0].Equals("0"))
                                        {
                                            // The commands below run in order on one transaction,
                                            // which is committed at the end of this block.
                                            _connEx.BeginTraction();
                                            //执行取消
                                            _connEx.commandText = "";
                                            _connEx.ExecuteScalar();
                                            //取消反冲
                                            _connEx.commandText = "";
                                            _connEx.ExecuteScalar();
                                            //把详细库存移到历史
                                            string Sql_B = "select id from so_order_b where ordercode ='" + EscapeSql(ordercode) + "' and ordernum>0";
                                            string[,] str_return_B = _WMSService._QueryData(Sql_B, _connEx);
                                            // The extra step runs only when the so_order_b query
                                            // reports "1".
                                            if (str_return_B[0, 0].Equals("1"))
                                            {
                                                _connEx.commandText = "";
                                                _connEx.ExecuteScalar();

                                            }
                                            _connEx.commandText = "";
                                            _connEx.ExecuteScalar();
                                            // Committing here ends this row's transaction before
                                            // the next row starts.
                                            _connEx.Commit();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // After a failed order the lock is released, the
                                        // connection closed, and the failure is returned.
                                        _connEx.Rollback();
                                        SetLock(p_warehousecode, false, DBNo);
                                        conn.Close();
                                        strReturn[0] = "1";
                                        strReturn[1] = "汇总失败";
                                        InLog("汇总失败", getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, "", DBNo);
                                        return strReturn;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // This catches exceptions raised outside the per-row try, such as
                                // from the bd_inventoryinfo query or while reading a row. No
                                // rollback is issued here.
                                SetLock(p_warehousecode, false, DBNo);
                                conn.Close();
                                strReturn[0] = "1";
                                strReturn[1] = "汇总失败";
                                InLog("汇总失败", getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, "", DBNo);
                                return strReturn;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This is also reached by exceptions thrown before SetLock(true) runs, such as
                // from the lock-status query, and in that case SetLock is still called with false.
                SetLock(p_warehousecode, false, DBNo);
                strReturn[0] = "1";
                strReturn[1] = "汇总失败";
                InLog("汇总失败", getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, "", DBNo);
                return strReturn;
            }
            // Every path that reaches here clears the lock and reports code "0".
            SetLock(p_warehousecode, false, DBNo);
            // Code "0" is also returned when the loop processed no rows.
            strReturn[0] = "0";
            strReturn[1] = "汇总成功";
            return strReturn;
        }
    }
}
