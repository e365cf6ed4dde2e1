/*
 * Web service methods that carry an outbound order from binding a picker, through holding a
 * consolidation cell, to creating the final outbound bill. Each method builds SQL text with values
 * quoted by EscapeSqlLiteral and runs it through _QueryData, ExecSQL or ExecSQLS against the
 * database chosen by DBNo. Each returns a string array with a status in slot 0 and a message in
 * slot 1: "0" means success, "1" a refusal, and in most branches "-1" a failed query. A pick code
 * is turned into its source order code through wh_pick.yordercode. The cell methods key
 * wh_BoxInfo_boxid rows by that order code, where ustatus '0' holds a cell and 'X' releases it.
 * BindPick moves pick lines from 'K' to '1', and ConfirmSoTask accepts a pick only when every line
 * is at '2', then moves it to '5' inside one ODBC transaction.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Data.SqlClient;
using System.Data.Odbc;
namespace WMSService
{
    public partial class WmsImpl : System.Web.Services.WebService
    {
        //任务绑定拣选人
        public String[] BindPick(string warehouseCode, string orderCode, string doman, string operatorCode, string DBNo)
        {
            String[] result = new String[2];
            // The picker code doman must match a Sys_UserInfo row whose flag is 'Y', with a null
            // flag counted as 'N'. The code reads status "1" from _QueryData as no such row and
            // "-1" as a failed query.
            string sql = "select operatorname from Sys_UserInfo where operatorcode = '" + EscapeSqlLiteral(doman) + "' and isnull(flag,'N')='Y' ";
            string[,] str = _QueryData(sql, DBNo);
            if (str[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "拣选人不存在,请检查";
                return result;
            }
            else if (str[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "拣选人信息查询出错,请重试";
                return result;
            }
            // A match here is a line in a status other than 'K', and the task is refused. Only a task
            // whose lines all wait for binding may go on.
            sql = "select pickcode from wh_pick where pickcode = '" + EscapeSqlLiteral(orderCode) + "' and taskstatus <>'K'";
            str = _QueryData(sql, DBNo);
            // Status "0" means at least one line not at 'K' came back. A pick code with no lines
            // at all gives "1" here and goes on to the update.
            if (str[0, 0] == "0")
            {
                result[0] = "1";
                result[1] = "该任务状态不是待绑定状态，请检查";
                return result;
            }
            else if (str[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "单据信息查询出错,请重试";
                return result;
            }
            // The taskstatus='K' and outtype='0' guards limit the update to lines still waiting
            // that have that out type. pickman receives the picker code doman. Style 120 cut to 10
            // characters gives yyyy-mm-dd and style 108 gives hh:mi:ss, so confirmtime and
            // pickdate hold only the date.
            sql = "update wh_pick set taskstatus='1',confirmtime = convert(varchar(10),getdate(),120),pickman = '" + EscapeSqlLiteral(doman) +
                  "',pickdate = convert(varchar(10),getdate(),120),picktime = convert(varchar(10),getdate(),108) where pickcode = '" +
                  EscapeSqlLiteral(orderCode) + "' and taskstatus ='K' and outtype ='0'";
            result = ExecSQL(sql, DBNo);
            // A non-"0" status from ExecSQL keeps its code in slot 0, but the message is replaced
            // by a generic retry prompt. On success the array from ExecSQL is returned as it came.
            if (result[0] != "0")
            {
                result[1] = "绑定失败,请重试";
                return result;
            }
            return result;
        }



        /// <summary>
        /// 根据拣选单号获取对应订单的格口和集货格号
        /// </summary>
        /// <param name="warehouseCode">仓库号</param>
        /// <param name="ordercode">出库单号</param>
        /// <param name="operatorCode">登陆人</param>
        /// <param name="DBNo">指定数据库</param>
        /// <returns>[0] 返回状态；[1] 返回格口；[2] 返回集货格号</returns>
        [WebMethod]
        public String[] getJhInfo(string warehouseCode, string ordercode, string operatorCode, string DBNo)
        {
            // Slot 0 carries the status, slot 1 the platform names and slot 2 the cell numbers.
            String[] result = new String[4];
            string sql = "";
            // Each correlated subquery with FOR XML PATH('') joins values from every box row of
            // the order not marked 'X', each followed by a comma, so cells A01 and A02 give
            // "A01,A02," with a trailing comma. The order is reached through the first wh_pick
            // line of the pick code. Only a header at ustatus 'H' matches, so an order in any
            // other state is reported the same way as a missing one.
            sql = "select distinct (select dbo.GetPlatCodeName(warehousecode,platcode) + ',' from wh_BoxInfo_boxid where ordercode = a.ordercode and ustatus !='X' for xml path('')),"
                + "(select cellno + ',' from wh_BoxInfo_boxid where ordercode = a.ordercode and ustatus !='X' for xml path('')) from so_order_h a where warehousecode ='"
                + EscapeSqlLiteral(warehouseCode) + "' and ordercode = (select top 1 yordercode from wh_pick where pickcode='" + EscapeSqlLiteral(ordercode) + "') and ustatus='H'";
            string[,] str = _QueryData(sql, DBNo);
            // Only the first returned row is read.
            if (str[0, 0] == "0")
            {
                result[1] = str[1, 0];
                result[2] = str[1, 1];
            }
            else if (str[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "单据不存在或不是待集货状态,请检查";
                return result;
            }
            else
            {
                result[0] = "1";
                result[1] = "查询包裹信息出错,请重试:";
                return result;
            }
            // The success status is set only after both lists have been copied.
            result[0] = "0";
            return result;
        }

        /// <summary>
        /// 绑定集货格
        /// </summary>
        /// <param name="warehouseCode">仓库号</param>
        /// <param name="ordercode">出库单号</param>
        /// <param name="cellno">集货格号</param>
        /// <param name="operatorCode">登陆人</param>
        /// <param name="DBNo">指定数据库</param>
        /// <returns></returns>
        [WebMethod]
        public String[] BindJh(string warehouseCode, string ordercode, string cellno, string operatorCode, string DBNo)
        {
            String[] result = new String[3];
            string sql = string.Empty, outplatcode = string.Empty;
            // One query both proves that the cell exists in the warehouse, by joining its cell
            // info to its outbound platform, and fetches the pick's source order code through the
            // scalar subquery. A missing cell therefore reports as "1" before the pick code is
            // ever checked.
            sql = "select a.platcode,(select top 1 yordercode from wh_pick where pickcode='" + EscapeSqlLiteral(ordercode) + "') from bd_outplatform a, "
                + "bd_outplatcellinfo b where a.warehousecode = b.warehousecode and a.platcode = b.platcode and a.warehousecode ='"
                + EscapeSqlLiteral(warehouseCode) + "' and cellno ='" + EscapeSqlLiteral(cellno) + "'";
            string[,] str = _QueryData(sql, DBNo);
            if (str[0, 0] == "0")
            {
                outplatcode = str[1, 0];
                // An empty second column is treated as the pick code having no wh_pick line.
                if (str[1, 1] == string.Empty)
                {
                    result[0] = "1";
                    result[1] = "未查询到拣选单号" + ordercode + "的拣选任务,请检查";
                    return result;
                }
                // From here on, ordercode holds the source order code, not the pick code. The
                // occupancy check and the insert both key box rows by it.
                ordercode = str[1, 1];
                // Any active row (ustatus '0') on this cell occupies it, whatever order it belongs
                // to. Only the first returned row is compared.
                sql = "select ordercode from wh_BoxInfo_boxid where cellno='" + EscapeSqlLiteral(cellno)
                + "' and  warehousecode ='" + EscapeSqlLiteral(warehouseCode) + "' and ustatus='0'";
                string[,] strtmp = _QueryData(sql, DBNo);
                if (strtmp[0, 0] == "0")
                {
                    // A different order blocks the binding. The same order means the binding
                    // already exists. Both cases are refused, so a second active row for the cell
                    // is never inserted here.
                    if (strtmp[1, 0] != ordercode)
                    {
                        result[0] = "1";
                        result[1] = "该集货格已经被订单:" + strtmp[1, 0] + "占用,请检查";
                        return result;
                    }
                    else
                    {
                        result[0] = "1";
                        result[1] = "该订单已绑定该集货格,请检查";
                        return result;
                    }
                }
                else if (strtmp[0, 0] == "-1")
                {
                    result[0] = "-1";
                    result[1] = "查询已占格子号出错,请重试:" + strtmp[0, 1];
                    return result;
                }
            }
            else if (str[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "该格子号不存在,请联系信息员";
                return result;
            }
            else
            {
                result[0] = "1";
                result[1] = "查询格子号信息出错：" + str[0, 1];
                return result;
            }
            // Reached only when the cell exists and holds no active row. A new active row records
            // the platform code found above, the operator, and the date and time from
            // dbo.getdatetime.
            sql = string.Format(" insert into wh_BoxInfo_boxid (warehousecode,ordercode,platcode,cellno,ustatus,jhman,jhdate,jhtime) "
                + "values ('{0}','{1}','{2}','{3}','{4}','{5}',dbo.getdatetime('date'),dbo.getdatetime('time'))",
                EscapeSqlLiteral(warehouseCode), EscapeSqlLiteral(ordercode), EscapeSqlLiteral(outplatcode), EscapeSqlLiteral(cellno), "0", EscapeSqlLiteral(operatorCode));
            result = ExecSQL(sql, DBNo);
            return result;
        }

        /// <summary>
        /// 更换集货格
        /// </summary>
        /// <param name="warehouseCode">仓库号</param>
        /// <param name="ordercode">出库单号</param>
        /// <param name="cellno">现集货格号</param>
        /// <param name="cellnonew">新集货格号</param>
        /// <param name="operatorCode">登陆人</param>
        /// <param name="DBNo">指定数据库</param>
        /// <returns></returns>
        [WebMethod]
        public String[] ChangeJh(string warehouseCode, string ordercode, string cellno, string cellnonew, string operatorCode, string DBNo)
        {
            String[] result = new String[3];
            string sql = string.Empty, outplatcode = string.Empty;
            // This is the same lookup as in BindJh, run for the current cell. ordercode is
            // replaced by the pick's source order code without an empty check, so an empty result
            // goes into the binding check below as an empty order code.
            sql = "select a.platcode,(select top 1 yordercode from wh_pick where pickcode='" + EscapeSqlLiteral(ordercode) + "') from bd_outplatform a, "
                + "bd_outplatcellinfo b where a.warehousecode = b.warehousecode and a.platcode = b.platcode and a.warehousecode ='"
                + EscapeSqlLiteral(warehouseCode) + "' and cellno ='" + EscapeSqlLiteral(cellno) + "'";
            string[,] str = _QueryData(sql, DBNo);
            if (str[0, 0] == "0")
            {
                ordercode = str[1, 1];
            }
            else if (str[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "原格子号不存在,请联系信息员";
                return result;
            }
            else if (str[0, 0] == "-1")
            {
                result[0] = "1";
                result[1] = "查询原格子号信息出错：" + str[0, 1];
                return result;
            }
            // Only the existence of the new cell matters here; status "0" simply falls through.
            sql = "select a.platcode from bd_outplatform a, "
                + "bd_outplatcellinfo b where a.warehousecode = b.warehousecode and a.platcode = b.platcode and a.warehousecode ='"
                + EscapeSqlLiteral(warehouseCode) + "' and cellno ='" + EscapeSqlLiteral(cellnonew) + "'";
            str = _QueryData(sql, DBNo);
            if (str[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "新格子号不存在,请联系信息员";
                return result;
            }
            else if (str[0, 0] == "-1")
            {
                result[0] = "1";
                result[1] = "查询新格子号信息出错：" + str[0, 1];
                return result;
            }
            // The order must actively hold the current cell, or there is no binding to move.
            sql = "select ordercode from wh_BoxInfo_boxid where ordercode = '" + EscapeSqlLiteral(ordercode) + "' and cellno='" + EscapeSqlLiteral(cellno)
                + "' and  warehousecode ='" + EscapeSqlLiteral(warehouseCode) + "' and ustatus='0'";
            str = _QueryData(sql, DBNo);
            if (str[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "该单号未绑定原格子号:" + cellno + ",请检查";
                return result;
            }
            else if (str[0, 0] == "-1")
            {
                result[0] = "1";
                result[1] = "查询原集货格信息出错：" + str[0, 1];
                return result;
            }
            // Any active row on the new cell blocks the change, even one of the same order.
            // MergeJh differs here: it ignores rows of the same order.
            sql = "select ordercode from wh_BoxInfo_boxid where cellno='" + EscapeSqlLiteral(cellnonew)
                + "' and ustatus='0' and  warehousecode ='" + EscapeSqlLiteral(warehouseCode) + "'";
            str = _QueryData(sql, DBNo);
            if (str[0, 0] == "0")
            {
                result[0] = "1";
                result[1] = "新集货格已被单号:" + str[1, 0] + "占用,无法更换";
                return result;
            }
            else if (str[0, 0] == "-1")
            {
                result[0] = "1";
                result[1] = "查询新集货格信息出错：" + str[0, 1];
                return result;
            }
            else
            {
                // The existing row is moved in place: cellno switches to the new cell, and the
                // operator and time are refreshed. The same order, cell, warehouse and ustatus='0'
                // key as the check above makes sure only the active binding moves.
                sql = "update wh_BoxInfo_boxid set cellno='" + EscapeSqlLiteral(cellnonew) + "',jhman='" + EscapeSqlLiteral(operatorCode) +
                      "',jhdate=dbo.getdatetime('date'),jhtime=dbo.getdatetime('time') where ordercode = '" + EscapeSqlLiteral(ordercode) +
                      "' and cellno='" + EscapeSqlLiteral(cellno) + "' and warehousecode ='" + EscapeSqlLiteral(warehouseCode) + "' and ustatus='0'";
                result = ExecSQL(sql, DBNo);
                return result;
            }
        }

        /// <summary>
        /// 合并集货格
        /// </summary>
        /// <param name="warehouseCode">仓库号</param>
        /// <param name="ordercode">出库单号</param>
        /// <param name="cellno">现集货格号</param>
        /// <param name="cellnonew">新集货格号</param>
        /// <param name="operatorCode">登陆人</param>
        /// <param name="DBNo">指定数据库</param>
        /// <returns></returns>
        [WebMethod]
        public String[] MergeJh(string warehouseCode, string ordercode, string cellno, string cellnonew, string operatorCode, string DBNo)
        {
            String[] result = new String[3];
            string sql = string.Empty, outplatcode = string.Empty;
            // The first three checks match ChangeJh: the current cell must exist, the new cell
            // must exist, and the order must actively hold the current cell.
            sql = "select a.platcode,(select top 1 yordercode from wh_pick where pickcode='" + EscapeSqlLiteral(ordercode) + "') from bd_outplatform a, "
                + "bd_outplatcellinfo b where a.warehousecode = b.warehousecode and a.platcode = b.platcode and a.warehousecode ='"
                + EscapeSqlLiteral(warehouseCode) + "' and cellno ='" + EscapeSqlLiteral(cellno) + "'";
            string[,] str = _QueryData(sql, DBNo);
            if (str[0, 0] == "0")
            {
                ordercode = str[1, 1];
            }
            else if (str[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "原格子号不存在,请联系信息员";
                return result;
            }
            else if (str[0, 0] == "-1")
            {
                result[0] = "1";
                result[1] = "查询原格子号信息出错：" + str[0, 1];
                return result;
            }
            sql = "select a.platcode from bd_outplatform a, "
                + "bd_outplatcellinfo b where a.warehousecode = b.warehousecode and a.platcode = b.platcode and a.warehousecode ='"
                + EscapeSqlLiteral(warehouseCode) + "' and cellno ='" + EscapeSqlLiteral(cellnonew) + "'";
            str = _QueryData(sql, DBNo);
            if (str[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "新格子号不存在,请联系信息员";
                return result;
            }
            else if (str[0, 0] == "-1")
            {
                result[0] = "1";
                result[1] = "查询新格子号信息出错：" + str[0, 1];
                return result;
            }
            sql = "select ordercode from wh_BoxInfo_boxid where ordercode = '" + EscapeSqlLiteral(ordercode) + "' and cellno='" + EscapeSqlLiteral(cellno)
                + "' and  warehousecode ='" + EscapeSqlLiteral(warehouseCode) + "' and ustatus='0'";
            str = _QueryData(sql, DBNo);
            if (str[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "该单号未绑定原格子号:" + cellno + ",请检查";
                return result;
            }
            else if (str[0, 0] == "-1")
            {
                result[0] = "1";
                result[1] = "查询原集货格信息出错：" + str[0, 1];
                return result;
            }
            // Only active rows of other orders block the merge, so the new cell may be empty or
            // already held by this same order.
            sql = "select ordercode from wh_BoxInfo_boxid where ordercode != '" + EscapeSqlLiteral(ordercode) + "' and cellno='" + EscapeSqlLiteral(cellnonew)
                + "' and ustatus='0' and  warehousecode ='" + EscapeSqlLiteral(warehouseCode) + "'";
            str = _QueryData(sql, DBNo);
            if (str[0, 0] == "0")
            {
                result[0] = "1";
                result[1] = "新集货格已被单号:" + str[1, 0] + "占用,无法合并";
                return result;
            }
            else if (str[0, 0] == "-1")
            {
                result[0] = "1";
                result[1] = "查询新集货格信息出错：" + str[0, 1];
                return result;
            }
            // Both updates go to ExecSQLS in one call. The first refreshes the operator and time
            // on this order's active row at the new cell. The second marks its row at the current
            // cell 'X', which releases that cell. If the order has no row at the new cell yet, the
            // first update matches nothing.
            List<string> sqllist = new List<string>();
            sql = "update wh_BoxInfo_boxid set jhman='" + EscapeSqlLiteral(operatorCode) +
                  "',jhdate=dbo.getdatetime('date'),jhtime=dbo.getdatetime('time') where ordercode = '" + EscapeSqlLiteral(ordercode) +
                  "' and cellno='" + EscapeSqlLiteral(cellnonew) + "' and warehousecode ='" + EscapeSqlLiteral(warehouseCode) + "' and ustatus='0'";
            sqllist.Add(sql);
            sql = "update wh_BoxInfo_boxid set ustatus='X',jhman='" + EscapeSqlLiteral(operatorCode) +
                  "',jhdate=dbo.getdatetime('date'),jhtime=dbo.getdatetime('time') where ordercode = '" + EscapeSqlLiteral(ordercode) +
                  "' and cellno='" + EscapeSqlLiteral(cellno) + "' and warehousecode ='" + EscapeSqlLiteral(warehouseCode) + "' and ustatus='0'";
            sqllist.Add(sql);
            result = ExecSQLS(sqllist.ToArray(), DBNo);
            return result;
        }


        /// <summary>
        /// 验证出库单集货有效(检测是否已装车标志为N)
        /// </summary>
        /// <param name="warehouseCode">仓库号</param>
        /// <param name="ordercode">出库单号</param>
        /// <param name="operatorCode">登陆人</param>
        /// <param name="DBNo">指定数据库</param>
        /// <returns></returns>
        [WebMethod]
        public String[] ConfirmSoTask_Old(string warehouseCode, string ordercode, string operatorCode, string DBNo)
        {
            String[] result = new String[2];
            string sql = string.Empty;
            // Only an order whose incarflag is still 'N' can be confirmed, with null counted as
            // 'N'. An order already flagged is reported as having no pending task.
            sql = "select ordercode from so_order_h where ordercode = '" + EscapeSqlLiteral(ordercode) + "' and  warehousecode = '"
                + EscapeSqlLiteral(warehouseCode) + "' and isnull(incarflag,'N')='N' ";
            string[,] str = _QueryData(sql, DBNo);
            if (str[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "没有待确认的任务,请检查";
                return result;
            }
            else if (str[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "校验任务信息失败,请重试";
                // A failed query is written to InLog with the returned error text before the
                // generic message goes back.
                InLog("装车完成校验拣选任务", str[0, 1], operatorCode, DBNo);
                return result;
            }
            else
            {
                // Returns the order-pool lines whose ordernum exceeds the sum of picknum over
                // their wh_pick lines, each with the pool header's CyFlag (null read as 'N'). For
                // example, ordernum 10 with picks of 6 and 3 leaves 1, so the line is returned;
                // picks totalling 10 leave 0 and drop it. The order code is used directly as the
                // pool hdcode.
                sql = "select hdcode,(select isnull(CyFlag,'N') from so_orderpool_h where hdcode = a.hdcode) from so_orderpool_b a where hdcode='" + EscapeSqlLiteral(ordercode) + "' and ordernum-isnull((select sum(picknum) from wh_pick where yordercode=a.hdcode and sordrbid = a.orderbid),0) > 0";
                str = _QueryData(sql, DBNo);
                if (str[0, 0] == "0")
                {
                    // An unpicked remainder is tolerated only when the first returned row carries
                    // CyFlag 'Y'. When nothing remains (status "1"), the code goes straight on to
                    // the updates.
                    if (str[1, 1] != "Y")
                    {
                        result[0] = "1";
                        result[1] = "该单据尚未拣选完成,要差异出库请与管理员联系";
                        return result;
                    }
                }
                else if (str[0, 0] == "-1")
                {
                    result[0] = "-1";
                    result[1] = "校验单据拣选完成失败,请重试";
                    InLog("单据拣选完成", str[0, 1], operatorCode, DBNo);
                    return result;
                }
                // Both statements go to ExecSQLS in one call. Pick lines at '2' move to '3', and
                // the header is flagged loaded with operator, date and time. The incarflag guard
                // keeps a repeated confirm from overwriting the first one's values.
                List<string> sqlDone = new List<string>();
                sql = "update wh_pick set taskstatus='3' where yordercode = '" + EscapeSqlLiteral(ordercode) +
                      "' and taskstatus='2' and warehousecode ='" + EscapeSqlLiteral(warehouseCode) + "'";
                sqlDone.Add(sql);
                sql = "update so_order_h set incarflag='Y',incarman='" + EscapeSqlLiteral(operatorCode) +
                      "',incardate=dbo.getdatetime('date'),incartime=dbo.getdatetime('time') where ordercode = '" +
                      EscapeSqlLiteral(ordercode) + "' and warehousecode ='" + EscapeSqlLiteral(warehouseCode) + "' and isnull(incarflag,'N')='N'";
                sqlDone.Add(sql);
                result = ExecSQLS(sqlDone.ToArray(), DBNo);
                return result;
            }
        }


        /// <summary>
        /// 生成出库单
        /// </summary>
        /// <param name="warehouseCode">仓库号</param>
        /// <param name="ordercode">出库单号</param>
        /// <param name="operatorCode">登陆人</param>
        /// <param name="DBNo">指定数据库</param>
        /// <returns></returns>
        [WebMethod]
        public String[] ConfirmSoTask(string warehouseCode, string ordercode, string operatorCode, string DBNo)
        {
            String[] result = new String[2];
            string sql = string.Empty, dxdcode = string.Empty;
            string[,] str;

            //通过任务组号取拣选单号
            sql = "select pickcode from wh_pick where groupno='" + EscapeSqlLiteral(ordercode) + "'";     //赋值任务组号
            str = _QueryData(sql, DBNo);
            if (str[0, 0] == "0")
            {
                ordercode = str[1, 0];
            }
            else if (str[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "未查询任务组号" + ordercode + "对应的拣选单号，请检查";
                return result;
            }
            else if (str[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "确认失败";
                InLog("生成出库单，根据任务组号查询拣选单号失败", str[0, 1], operatorCode, DBNo);
                return result;
            }
            // Any line of the pick not at taskstatus '2' blocks confirmation, so a partly picked
            // pick cannot produce an outbound bill.
            sql = "select id from wh_pick where pickcode='" + EscapeSqlLiteral(ordercode) + "' and taskstatus<>'2'";
            str = _QueryData(sql, DBNo);
            if (str[0, 0] == "0")
            {
                result[0] = "1";
                result[1] = "拣选单中包含尚未拣选完成的任务，无法确认";
                return result;
            }
            else if (str[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "检测拣选任务状态失败";
                InLog("生成出库单，检测拣选任务状态失败", str[0, 1], operatorCode, DBNo);
                return result;
            }
            // dxdcode takes the source order code of the pick's first line. The order tables below
            // are keyed by dxdcode, while wh_pick is keyed by the pick code.
            sql = "select yordercode from wh_pick where pickcode='" + EscapeSqlLiteral(ordercode) + "'";
            str = _QueryData(sql, DBNo);
            if (str[0, 0] == "0")
            {
                dxdcode = str[1, 0];
            }
            else if (str[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "未查询到拣选单号" + ordercode + "的拣选任务,请检查";
                return result;
            }
            else
            {
                result[0] = "-1";
                result[1] = "查询出库订单单号失败";
                InLog("生成出库单，查询出库订单单号失败", str[0, 1], operatorCode, DBNo);
                return result;
            }
            // A null connection from OpenConnection is reported as a failure before anything is
            // written. Otherwise every write below runs through one OdbcConnEx and is committed
            // only after the last statement.
            using (System.Data.Odbc.OdbcConnection cn = OpenConnection(DBNo))
            {
                if (cn != null)
                {
                    cn.Open();
                    using (OdbcConnEx transaction = new OdbcConnEx(cn))
                    {
                        try
                        {
                            string newordercode = string.Empty;
                            // The new outbound bill number comes from GetOrdercode. If that fails,
                            // the transaction is rolled back before any write has run, and the
                            // error is logged.
                            string[] ordercodee = GetOrdercode(warehouseCode, DBNo);
                            if (ordercodee[0] == "0")
                            {
                                newordercode = ordercodee[1];
                            }
                            else
                            {
                                transaction.Rollback();
                                cn.Close();
                                InLog("获取最大出库单号失败", ordercodee[1], operatorCode, DBNo);
                                result[0] = "-1";
                                result[1] = "获取最大出库单号失败";
                                return result;
                            }
                            // Adds this pick's picked quantity to each sales order line's outnum,
                            // matching wh_pick.sordrbid to the line ID; a line with no pick rows
                            // adds 0 through isnull. For example, picks of 4 and 2 on one line
                            // raise its outnum by 6. The header status updates further down depend
                            // on this new outnum.
                            sql = "update so_order_b set outnum =outnum + (select isnull(SUM(picknum),0) from wh_pick where pickcode='"
                                + EscapeSqlLiteral(ordercode) + "' and sordrbid =so_order_b.ID) where ordercode ='" + EscapeSqlLiteral(dxdcode) + "'";
                            transaction.commandText = sql;
                            transaction.ExecuteScalar();
                            // Adds picknum minus tasknum, summed per pool line and matched on
                            // orderbid. For example, a pick row with picknum 5 and tasknum 3 adds
                            // 2.
                            sql = "update so_orderpool_b set picknum=picknum+(select isnull(SUM(picknum-tasknum),0) from wh_pick where pickcode='"
                                + EscapeSqlLiteral(ordercode) + "' and orderbid =so_orderpool_b.ID) where hdcode='" + EscapeSqlLiteral(dxdcode) + "'";
                            transaction.commandText = sql;
                            transaction.ExecuteScalar();
                            // Runs after the pool line update so that it sees the new picknum. The
                            // pool header becomes '2' only when none of its lines still has
                            // ordernum minus picknum above zero.
                            sql = "update so_orderpool_h set ustatus='2' where hdcode='" + EscapeSqlLiteral(dxdcode) + "' and  hdcode not in ( "
                                + " select hdcode from so_orderpool_b where hdcode='" + EscapeSqlLiteral(dxdcode) + "' and ordernum-picknum>0)";
                            transaction.commandText = sql;
                            transaction.ExecuteScalar();

                            // Copies the order header into a new SO_FINAL_H row under the new bill
                            // number. It stamps today's date (style 120 cut to 10 characters) and
                            // time (style 108), sets printstatus and dockstatus to 'N' and status
                            // to '1', and puts the pick code in hdcode.
                            sql = "insert into SO_FINAL_H(billcode, warehousecode, shopid, custcode, "
                                  + " ordercode, billtype, billdate, billtime,orderdate, ordertime, "
                                  + " isurgent, printstatus, dockstatus, status,applicantcode, applicantname,auditorcode, "
                                  + " auditorname,makercode, makername,mtype,ispay,isgetself,isFromDS,remark,erp_orderID,ownercode,platcode,gather_waveno,hdcode,ordertype,o_ordercode,tmswaveno) "
                                  + " select '" + EscapeSqlLiteral(newordercode) + @"',aa.warehousecode,aa.shopid,aa.custcode, "
                                  + " aa.ordercode,aa.billtype,CONVERT(varchar(10),  getdate() , 120 ),CONVERT(varchar(10),  getdate() ,108),aa.orderdate,aa.ordertime, "
                                  + " aa.isurgent,'N','N','1' ,applicantcode, applicantname,auditorcode, "
                                  + " auditorname,makercode, makername,mtype,ispay,isgetself,isFromDS,remark,erp_orderID,ownercode,platcode,gather_waveno,'" + EscapeSqlLiteral(ordercode) + "',ordertype,o_ordercode,tmswaveno from so_order_h aa where aa.ordercode='" + EscapeSqlLiteral(dxdcode) + "' and aa.warehousecode ='" + EscapeSqlLiteral(warehouseCode) + "'";
                            transaction.commandText = sql;
                            transaction.ExecuteScalar();
                            //更新表身
                            sql = "insert into SO_FINAL_B( "
                                    + " billcode,invcode, invname, unitcode, producenum,  expirydate, rprice, ordernum,  "
                                    + " realnum, nmoney,  producedate,erp_corp,erp_warehouseid,erp_orderbID,ordercode,outtracecode,projectid,requirdate)  "
                                    + " select '" + EscapeSqlLiteral(newordercode) + "',aa.invcode,dbo.getinvname(aa.invcode),bb.unitcode,isnull(aa.producenum,''), "
                                    + " aa.expirydate,isnull(bb.rprice,0),bb.ordernum,sum(aa.picknum),round(sum(aa.picknum*isnull(bb.rprice,0)),2),aa.producedate " +
                                         ",aa.ownercode,bb.erp_warehouseid,aa.sordrbid,'" + EscapeSqlLiteral(dxdcode) + "',aa.outtracecode,bb.projectid,bb.requirdate " +
                                      "from wh_pick aa,so_order_b bb where aa.sordrbid=bb.id and  aa.pickcode='"
                                    + EscapeSqlLiteral(ordercode) + "' and  aa.picknum>0   group by  "
                                    + "aa.invcode,isnull(aa.producenum,''),bb.unitcode,bb.ordernum,aa.expirydate,isnull(bb.rprice,0),aa.producedate,aa.ownercode,bb.erp_warehouseid,aa.sordrbid,aa.outtracecode,bb.projectid,bb.requirdate";


                            // Bill lines are built from this pick's wh_pick rows with picknum
                            // above zero, grouped by item, batch, dates, owner, trace code, source
                            // line and line fields. realnum is the summed picknum, and nmoney is
                            // round(sum(picknum*rprice),2) with a null price counted as 0. For
                            // example, rows of 3 and 2 at price 1.5 give one line of 5 worth 7.50.
                            // ownercode is written into erp_corp.
                            transaction.commandText = sql;
                            transaction.ExecuteScalar();
                            //更新完成时间
                            sql = "insert into so_order_finish(warehousecode,ordercode,status,remark,deliveryCode,deliveryName,AddDate) select warehousecode,ordercode,'2','您的订单拣货完成','','',getdate() from so_order_h where warehousecode = '"
                                + EscapeSqlLiteral(warehouseCode) + "' and ordercode ='" + EscapeSqlLiteral(dxdcode) + "'";
                            // Adds a finish record with status '2' for the order header, with
                            // empty delivery fields and the server's current time.
                            transaction.commandText = sql;
                            transaction.ExecuteScalar();
                            //日志记录
                            sql = GetOrderOpationSQL(dxdcode, "出库订单", "生成出库单", "", warehouseCode);

                            // The log statement text is built by GetOrderOpationSQL and runs
                            // inside the same transaction.
                            transaction.commandText = sql;
                            transaction.ExecuteScalar();
                            // The header becomes '2' if any of its lines still has ordernum minus
                            // outnum (null counted as 0) above zero; otherwise the next statement
                            // sets '3'. Both rely on the outnum raised earlier: ordernum 10 with
                            // outnum 6 gives '2', and outnum 10 gives '3'.
                            sql = "update so_order_h set ustatus='2' where ordercode='" + EscapeSqlLiteral(dxdcode)
                                + "' and warehousecode ='" + EscapeSqlLiteral(warehouseCode) + "' and ordercode in (select ordercode from so_order_b where ordercode='" +
                                EscapeSqlLiteral(dxdcode) + "' and ordernum-isnull(outnum,0)>0) ";

                            transaction.commandText = sql;
                            transaction.ExecuteScalar();
                            sql = "update so_order_h set ustatus='3' where ordercode='" + EscapeSqlLiteral(dxdcode)
                                + "' and warehousecode ='" + EscapeSqlLiteral(warehouseCode) + "' and ordercode not  in (select ordercode from so_order_b where ordercode='" +
                                EscapeSqlLiteral(dxdcode) + "' and ordernum-isnull(outnum,0)>0) ";

                            transaction.commandText = sql;
                            transaction.ExecuteScalar();
                            // Last, every line of the pick moves to taskstatus '5'. Commit follows
                            // only after all ten statements have run without an exception.
                            sql = "update wh_pick set taskstatus='5' where pickcode = '" + EscapeSqlLiteral(ordercode) + "' and warehousecode ='" + EscapeSqlLiteral(warehouseCode) + "'";

                            transaction.commandText = sql;
                            transaction.ExecuteScalar();
                            transaction.Commit();
                        }
                        catch (System.Exception ex)
                        {
                            // Any exception rolls back every statement run so far. At that point
                            // sql still holds the text of the statement being run, which is logged
                            // together with the exception message.
                            transaction.Rollback();
                            cn.Close();
                            result[0] = "-1";
                            result[1] = "操作失败";
                            InLog("拣选完成失败", ex.Message.ToString() + " sql语句:" + sql, operatorCode, DBNo);
                            return result;
                        }
                    }
                }
                else
                {
                    result[0] = "-1";
                    result[1] = "操作失败";
                    return result;
                }
            }
            // Reached only after Commit, because every failure path returns earlier.
            result[0] = "0";
            return result;

        }



    }
}
