/*
 * Turns fully sown picking orders of one warehouse into outbound bills. DoHZ reads the sm_hzlock
 * row for lock code 11 and stops if its status is Y. Otherwise it takes that lock through SetLock
 * and scans wh_pickbz_b for orders whose lines have all reached status 5. Each such order is
 * either marked L, when no line has fhnum above zero, or copied into SO_FINAL_H, SO_FINAL_B and
 * so_order_finish under a number from GetOrdercode, with its statuses advanced in one transaction.
 * Results are two-element arrays holding a code and a message: 0 success, 1 bad input or missing
 * setup, 2 busy or unlock failure, -1 error.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections.Generic;
using System.Data.Odbc;
using NPOI.SS.Formula.Functions;
namespace WMSService.HZ.出库.生成出库单
{
    /// <summary>
    /// 生成出库单
    /// </summary>
    public class create_So_Finish_BZ : HzTemplet
    {

        #region 生成出库单

        /// <summary>
        /// Passed with the exception stack trace to getErrorRowNow when the error messages below
        /// are built.
        /// </summary>
        string FileName = "create_So_Finish_BZ.cs";

        /// <summary>
        /// Set at the start of DoHZ; inside DoHZ and GetOrdercode the parameter of the same name
        /// hides this field, so their SQL uses the argument.
        /// </summary>
        string p_warehousecode = string.Empty;//声明变量，接受传入的仓库号(一个线程只有一个仓库的汇总)

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted literal in the
        /// concatenated SQL, e.g. O'Neil becomes O''Neil. A null input gives null, which
        /// concatenation turns into an empty literal.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Each order commits on its own, so a return on a later order leaves bills already created
        /// for earlier orders in place.
        /// </summary>
        public string[] DoHZ(string p_warehousecode, string DBNo)
        {
            _DBNo = DBNo;
            // Selects which sm_hzlock row is checked below and is the code named in the
            // missing-row message.
            lockNum = "11";//锁定位置(查询要写死。。。)
            this.p_warehousecode = p_warehousecode;
            string[] result = new string[2];
            string sql = string.Empty;
            string yorn = "N";
            try
            {
                #region 检测是否正在汇总
                if (p_warehousecode == string.Empty)
                {
                    result[0] = "1";
                    result[1] = "仓库号不能为空";

                    return result;
                }

                sql = "select status from sm_hzlock where lockcode ='" + EscapeSql(lockNum) + "' and warehousecode ='" + EscapeSql(p_warehousecode) + "' ";
                // _QueryData returns a grid whose [0,0] is 0 when rows came back, 1 when none did
                // and -1 on failure with the reason in [0,1]; data rows start at index 1.
                string[,] rlock = _WMSService._QueryData(sql, DBNo);
                // No lock row exists for this code and warehouse, so the run cannot be controlled
                // and is refused.
                if (rlock[0, 0] == "1")
                {
                    result[0] = "1";
                    result[1] = "缺少生成播种出库单的汇总控制状态sm_hzlock--11,请检查";
                    return result;
                }
                if (rlock[0, 0] == "-1")
                {
                    result[0] = "-1";
                    result[1] = "查询生成播种出库单的汇总控制状态出错,原因:" + rlock[0, 1];
                    return result;
                }
                // Status of the first returned row; Y means another run is holding this warehouse.
                yorn = rlock[1, 0];
                if (yorn == "Y")
                {
                    result[0] = "2";
                    result[1] = "后台正在汇总。。。。。。。。。";
                    return result;
                }
                #endregion
                #region 锁住该位置，保证一个仓库，一次只能汇总一次
                // Any non-zero code from SetLock is returned unchanged. From here on every return
                // path calls SetLock with false to release the lock.
                string[] checkLock = SetLock(p_warehousecode, true, DBNo);
                if (checkLock[0] != "0")
                {
                    return checkLock;
                }
                #endregion
                OdbcConnection conn = _WMSService.OpenConnection(_DBNo);
                try
                {
                    // When no connection object is obtained, the order scan is skipped and the
                    // code below still releases the lock and reports success.
                    if (conn != null)
                    {
                        conn.Open();
                        OdbcConnEx _conn = new OdbcConnEx(conn);
                        try
                        {
                            #region 生成出库单主表及子表
                            //1.生成出库单主表及子表
                            sql = " select distinct ordercode from wh_pickbz_b where warehousecode  = dbo.trim('" + EscapeSql(p_warehousecode) + "') and orderstatus='5'  ";
                            // Candidates are orders with at least one sowing line in status 5. A
                            // null list means the query failed; an empty one means there is
                            // nothing to do and counts as success.
                            List<System.Collections.Hashtable> reodo = _conn.QueryData(sql);
                            if (reodo == null)
                            {
                                conn.Close();
                                SetLock(p_warehousecode, false, DBNo);
                                result[0] = "-1";
                                result[1] = "生成播种出库单，查询状态为5的播种明细失败，sql语句:" + sql;
                                return result;
                            }
                            if (reodo.Count == 0)
                            {
                                SetLock(p_warehousecode, false, DBNo);
                                conn.Close();
                                result[0] = "0";
                                result[1] = "汇总成功";
                                return result;
                            }
                            foreach (System.Collections.Hashtable rdec in reodo)
                            {
                                string ordercode = _pf.IfNull(rdec["ordercode"]);
                                sql = "select id from wh_pickbz_b where ordercode = '" + EscapeSql(ordercode) + "' and warehousecode ='" + EscapeSql(p_warehousecode) + "' and orderstatus <>'5'";
                                // Looks for lines of the same order not yet in status 5. Code 0
                                // means some exist, so the order is not fully sown and is left for
                                // a later run.
                                string[,] distib = _WMSService._QueryData(sql, _conn);
                                if (distib[0, 0] == "0")
                                {
                                    continue;
                                }
                                if (distib[0, 0] == "-1")
                                {
                                    SetLock(p_warehousecode, false, DBNo);
                                    conn.Close();
                                    result[0] = "-1";
                                    result[1] = "查询播种数量失败,sql语句" + sql + " 原因:" + distib[0, 1];
                                    return result;
                                }                            
                                sql = "select ordercode from wh_pickbz_b where ordercode = '" + EscapeSql(ordercode) + "' and warehousecode ='" + EscapeSql(p_warehousecode) + "' and fhnum>0";
                                string[,] redc = _WMSService._QueryData(sql, _conn);
                                // Code 1 means no line of the order has fhnum above zero. The
                                // header and its sowing lines are then set to L in their own
                                // transaction, and no bill is created.
                                if (redc[0, 0] == "1")
                                {                                
                                    _conn.BeginTraction();
                                    _conn.commandText = "update so_order_h set ustatus='L' where ordercode='" + EscapeSql(ordercode) + "' and warehousecode ='" + EscapeSql(p_warehousecode) + "' ";
                                    _conn.ExecuteScalar();
                                    _conn.commandText = "update wh_pickbz_b set orderstatus='L' where ordercode='" + EscapeSql(ordercode) + "' and warehousecode ='" + EscapeSql(p_warehousecode) + "'   ";
                                    _conn.ExecuteScalar();
                                    _conn.Commit();
                                    continue;
                                }
                                if (redc[0, 0] == "-1")
                                {
                                    SetLock(p_warehousecode, false, DBNo);
                                    conn.Close();
                                    result[0] = "-1";
                                    result[1] = "查询播种数量出错,sql语句:" + sql + " 原因:" + redc[0, 1];
                                    return result;
                                }
                                string ordercodesi = string.Empty;
                                // The number is reserved through DBNo rather than _conn, before
                                // the transaction below begins, so the reservation is not undone
                                // by its rollback.
                                string[] getordercode = GetOrdercode(p_warehousecode, DBNo);
                                if (getordercode[0] == "0")
                                {
                                    ordercodesi = getordercode[1];
                                }
                                else
                                {
                                    SetLock(p_warehousecode, false, DBNo);
                                    conn.Close();
                                    result[0] = "-1";
                                    result[1] = "获取最大出库单号失败,原因:" + getordercode[1];
                                    return result;
                                }
                                _conn.BeginTraction();
                                // Copies the header from so_order_h. billdate is the server date
                                // as yyyy-mm-dd (style 120 cut to 10 characters) and billtime is
                                // hh:mm:ss (style 108); print and dock statuses start at N and
                                // status at 1.
                                _conn.commandText = "insert into SO_FINAL_H(billcode, warehousecode, shopid, custcode,  ordercode, billtype, billdate, billtime,orderdate, ordertime,  isurgent, printstatus, dockstatus, status,applicantcode, applicantname,auditorcode, auditorname,makercode, makername,mtype,ispay,isgetself,isFromDS,remark,erp_orderID,ownercode,ordertype,o_ordercode,tmswaveno)  select '" + EscapeSql(ordercodesi) + "',aa.warehousecode,aa.shopid,aa.custcode,  aa.ordercode,aa.billtype,CONVERT(varchar(10),  getdate() , 120 ),CONVERT(varchar(10),  getdate() ,108),aa.orderdate,aa.ordertime,  aa.isurgent,'N','N','1' ,applicantcode, applicantname,auditorcode, auditorname,makercode, makername,mtype,ispay,isgetself,isFromDS,remark,erp_orderID,ownercode,ordertype,o_ordercode,tmswaveno from so_order_h aa where aa.ordercode='" + EscapeSql(ordercode) + "' and aa.warehousecode ='" + EscapeSql(p_warehousecode) + "'";
                                _conn.ExecuteScalar();

                                // Records the pick-completed event with status 2 and empty
                                // delivery fields.
                                _conn.commandText = "insert into so_order_finish(warehousecode,ordercode,status,remark,deliveryCode,deliveryName,AddDate) select warehousecode,ordercode,'2','您的订单拣货完成','','',getdate() from so_order_h where warehousecode = '" + EscapeSql(p_warehousecode) + "' and ordercode ='" + EscapeSql(ordercode) + "'";
                                _conn.ExecuteScalar();

                                sql = @"select aa.ID,aa.invcode,aa.invname,aa.unitcode,aa.rprice,ordernum,erp_corp,erp_warehouseid  from so_order_b aa  where aa.ordercode=dbo.trim('" + EscapeSql(ordercode) + "')  and outnum>0";
                                // Detail lines come only from order lines with outnum above zero.
                                // realnum takes outnum, and nmoney is outnum times rprice rounded
                                // to 2 places, e.g. 7 × 0.333 = 2.331 becomes 2.33.
                                _conn.commandText = @"insert into SO_FINAL_B( billcode,invcode, invname, unitcode, producenum,  expirydate, rprice, ordernum, realnum, nmoney,  producedate,erp_corp,erp_warehouseid,erp_orderbID,ordercode,producenum_in,producenum_Pro,producenum_supplier)  select '" + EscapeSql(ordercodesi) + "',aa.invcode,dbo.getinvname(aa.invcode),aa.unitcode ,'','',aa.rprice,aa.ordernum,aa.outnum,round((aa.outnum* aa.rprice),2),'',aa.erp_corp,aa.erp_warehouseid,erp_orderbID,ordercode,isnull(producenum_in,'') as producenum_in,isnull(producenum_Pro,'') as producenum_Pro,isnull(producenum_supplier,'') as producenum_supplier from so_order_b aa where aa.ordercode=dbo.trim('" + EscapeSql(ordercode) + "')  and outnum>0 ";
                                _conn.ExecuteScalar();

                                _conn.commandText = "update so_order_h set ustatus='2' where ordercode='" + EscapeSql(ordercode) + "' and warehousecode ='" + EscapeSql(p_warehousecode) + "' ";
                                _conn.ExecuteScalar();
                                // Moving every sowing line to 6 takes the order out of the
                                // status-5 scan, so a later run does not bill it again.
                                _conn.commandText = "update wh_pickbz_b set orderstatus='6' where ordercode='" + EscapeSql(ordercode) + "' and warehousecode ='" + EscapeSql(p_warehousecode) + "'   ";
                                _conn.ExecuteScalar();
                                _conn.Commit();
                            }
                            #endregion

                        }
                        catch (Exception e)
                        {
                            // Rolls back only the order being processed; orders committed earlier
                            // in the loop stay.
                            _conn.Rollback();
                            SetLock(p_warehousecode, false, DBNo);
                            conn.Close();
                            result[0] = "-1";
                            result[1] = "生成播种出库单失败,抛出异常:" + getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message;
                            return result;
                        }
                        finally
                        {
                            _conn.Dispose();
                        }
                    }
                }
                finally
                {
                    if (conn != null)
                    {
                        conn.Dispose();
                    }
                }

                // On a normal finish the lock is released. A release failure is reported as code 2
                // even though the bills were created.
                string[] re = SetLock(p_warehousecode, false, DBNo);
                if (re[0] == "0")
                {
                    result[0] = "0";
                    result[1] = "汇总成功";
                }
                else
                {
                    result[0] = "2";
                    result[1] = "汇总成功,但回改Lock信息发生错误:" + re[1];
                }
            }
            catch (Exception ex)
            {
                // Covers failures outside the inner handler, including ones before SetLock(true)
                // ran; the lock is cleared in every case.
                SetLock(p_warehousecode, false, DBNo);
                result[0] = "-1";
                result[1] = "生成播种出库单失败,抛出异常:" + getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message;
            }
            return result;


        }
        /// <summary>
        /// 获取最大的出库单单号
        /// </summary>
        /// <param name="p_warehousecode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetOrdercode(string p_warehousecode, string DBNo)
        {
            string[] result = new string[2];
            string sql = string.Empty;
            string date = string.Empty;
            // Style 112 gives the date as eight digits, yyyymmdd.
            sql = "select  CONVERT(varchar(8), GETDATE(), 112)";
            string[,] redate = _WMSService._QueryData(sql, DBNo);
            if (redate[0, 0] == "0")
            {
                date = redate[1, 0];
            }
            else if (redate[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "汇总失败,生成单号1出错,sql语句:" + sql + " 原因:" + redate[0, 1];
                return result;
            }
            string ordercode = string.Empty;
            // Takes the highest number reserved today for this warehouse and cuts five characters
            // from position 12. That is where the serial begins when the trimmed warehouse code is
            // two characters long: B, two characters, then eight date digits.
            sql = "select top 1 isnull((substring(ordercode,12,5)) ,'0') from so_final_ordercode_BZ where warehousecode = '" + EscapeSql(p_warehousecode) + "' and orderdate =convert(varchar(10),getdate(),120) order by ordercode desc";
            string[,] redo = _WMSService._QueryData(sql, DBNo);
            if (redo[0, 0] == "0")
            {
                ordercode = redo[1, 0];
                int max = Convert.ToInt32(ordercode);
                // Adding 100001 both increments and zero-pads: serial 00007 gives 100008, whose
                // characters after the first are 00008. At 99999 the sum is 200000, which yields
                // 00000.
                max = max + 100001;
                ordercode = Convert.ToString(max).Substring(1, 5);
            }
            else if (redo[0, 0] == "1")
            {
                // Nothing has been reserved today yet, so the day's serial starts at 00001.
                ordercode = "00001";
            }
            else if (redo[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "汇总失败,生成单号2出错,sql语句:" + sql + " 原因:" + redo[0, 1];
                return result;
            }
            // For warehouse 01 and serial 00008, the number is B01, the eight date digits, then
            // 00008.
            string neworder = "B" + p_warehousecode.Trim() + date.Trim() + ordercode.Trim();
            // The inserted row becomes the maximum the next call reads, so successive calls get
            // increasing serials.
            string sql1 = "insert into so_final_ordercode_BZ (warehousecode,ordercode,orderdate) values('" + EscapeSql(p_warehousecode) + "','" + EscapeSql(neworder) + "',convert(varchar(10),getdate(),120))";
            string[] prelust = _WMSService.ExecSQL(sql1, DBNo);
            if (prelust[0] == "0") { }
            else if (prelust[0] == "-1")
            {
                result[0] = "-1";
                result[1] = "汇总失败,生成单号3出错,sql语句:" + sql1 + " 原因:" + prelust[1];
                return result;
            }

            result[0] = "0";
            result[1] = neworder;
            return result;
        }
        #endregion
    }
}
