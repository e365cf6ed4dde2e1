/*
 * Cancels a stock-count order by deleting its count data and task rows in one batch of statements,
 * in two variants. DoHZ uses the ordinary check tables and DoHZ_SH the BOM tables. Both first read
 * the order's task rows and refuse a task already in status 3 with a localized message from
 * GetPointInfo. Both release frozen stock; DoHZ also releases the frozen locations and writes an
 * operation history row. Results are two-element arrays: [0] is "0" for success, "1" for a refusal
 * and "-1" for a failure, with text in [1].
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using WMSService;

namespace WMSService.HZ.盘点.盘点其他处理
{
    public class cancel_checktask : HzTemplet
    {
        /// <summary>
        /// Passed with the stack trace to getErrorRowNow so exception logs can point at a row in
        /// this file.
        /// </summary>
        private string FileName = "cancel_checktask.cs";
        private string _sqlConditon = string.Empty;//查询条件
         private string p_warehousecode = string.Empty;
        private string p_ownercode=string.Empty;
        private string p_ordercode = string.Empty;
        private int p_countnum = 0;
        private string p_stockchange = string.Empty;

        public cancel_checktask()
        {
        }

        /// <summary>
        /// Doubles single quotes so order and warehouse codes can be embedded in quoted SQL
        /// literals; null stays null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 取消盘点任务
        /// </summary>
        public string[] DoHZ(string p_warehousecode, string p_ordercode, string p_operators, string DBNo,string Language)
        {
            string[] messageall = new string[2];
            // The trimmed copies go to the fields. The SQL below uses the parameters of the same
            // names as passed, because inside this method the parameters hide the fields.
            this.p_warehousecode = p_warehousecode.Trim();
            // There is no p_ownercode parameter, so this trims the field's own initial empty
            // string.
            this.p_ownercode = p_ownercode.Trim();
            this.p_ordercode =  p_ordercode.Trim();
            string tblName = string.Empty;
            _DBNo = DBNo;
            string selectsql = string.Empty;
            try
            {

                

                //判断任务是否存在,任务状态是否正常
                selectsql = "select ordercode,billtype,status from wh_stock_checktask where warehousecode = '" + SqlText(p_warehousecode) + "' and ordercode='" + SqlText(p_ordercode) + "'";

                // Only the first returned row's status and bill type are checked.
                string[,] chkqueryok = _WMSService._QueryData(selectsql, DBNo);
                if (chkqueryok[0, 0] == "0")
                {
                    // Status 3 means the count is finished, and such an order cannot be cancelled.
                    if (chkqueryok[1, 2] == "3")//已盘点
                    {
                        messageall[0] = "1";
                        messageall[1] = GetPointInfo("Business_CheckTaskIsDone", Language, DBNo);
                        return messageall;
                    }
                    // Bill type 0 is a planned count and anything else an immediate count; the
                    // label only names the order type in the history row.
                    tblName = chkqueryok[1, 1] == "0" ? "任务盘点" : "即时盘点";

                    List<string> sql = new List<string>();
                    string SQL = string.Empty;                    

                    //库存汇总表
                    //选择删除库存时,补正库存用的详细表
                    selectsql = "delete from wh_stock_checkbill_b where ordercode ='"+SqlText(p_ordercode)+"'";
                    //choose to delete the stock ,use for corrective stock
                    sql.Add( selectsql);
                    // SQL gathers every statement joined by "@|@" only for the error log; the list
                    // sql is what gets executed.
                    SQL = SQL + selectsql + "@|@";
                    //初盘详细表
                    selectsql = "delete from wh_stock_checkbill_h where warehousecode = '" + SqlText(p_warehousecode) + "' and ordercode ='" + SqlText(p_ordercode) + "'";
                    sql.Add(selectsql);
                    SQL = SQL + selectsql + "@|@";
                    //差异表
                    selectsql = "delete from wh_stock_checkdifference where warehousecode = '" + SqlText(p_warehousecode) + "' and ordercode ='" + SqlText(p_ordercode) + "'";
                    sql.Add(selectsql);
                    SQL = SQL + selectsql + "@|@";
                    //储位草表
                    selectsql = "delete from wh_stock_checkvouch where warehousecode = '" + SqlText(p_warehousecode) + "' and ordercode = '" + SqlText(p_ordercode) + "'";
                    sql.Add(selectsql);
                    SQL = SQL + selectsql + "@|@";

					// Both unfreeze updates find their locations through wh_stock_checktask, so
					// they must stay ahead of the delete of that table below. Moved after it, the
					// subquery would match nothing and the locations and stock would stay frozen.
					// Freezetype is cleared to undo the value set when the task was created.
					selectsql = "update bd_storageinfo set freezestatus='0',Freezetype='' where storagecode in (select storagecode from wh_stock_checktask where  warehousecode = '" + SqlText(p_warehousecode) + "' and ordercode = '" + SqlText(p_ordercode) + "')";
					sql.Add(selectsql);
					SQL = SQL + selectsql + "@|@";
					selectsql = "update wh_stock set freezestatus='0' where storagecode in (select storagecode from wh_stock_checktask where  warehousecode = '" + SqlText(p_warehousecode) + "' and ordercode = '" + SqlText(p_ordercode) + "')";
					sql.Add(selectsql);
					SQL = SQL + selectsql + "@|@";
                    //盘点人员领取表
                    selectsql = "delete from wh_stock_checktask where warehousecode = '" + SqlText(p_warehousecode) + "' and ordercode = '" + SqlText(p_ordercode) + "'";
                    sql.Add(selectsql);
                    SQL = SQL + selectsql + "@|@";

                    //记录操作历史记录
                    selectsql = GetOrderOpationSQL(p_ordercode, tblName, "取消盘点", p_operators, p_warehousecode);
                    sql.Add(selectsql);
                    SQL = SQL + selectsql + "@|@";
                    // The whole list runs in one ExecSQLS call. On failure the joined SQL text is
                    // logged under the operator.
                    string[] resultnum = _WMSService.ExecSQLS(sql.ToArray(), DBNo);
                    if (resultnum[0] != "0")
                    {
                        messageall[0] = "-1";
                        messageall[1] = "取消盘点失败";
                        InLog("取消盘点任务，执行取消sql失败", resultnum[1] + "\r\n sql语句:" + SQL, p_operators, DBNo);
                        return messageall;
                    }
                  }
                else if (chkqueryok[0, 0] == "1")
                {
                    messageall[0] = "1";
                    messageall[1] = "盘点单【" + p_ordercode + "】不存在";
                    return messageall;
                }
                else if (chkqueryok[0, 0] == "-1")
                {
                    messageall[0] = "-1";
                    messageall[1] = "取消盘点失败";
                    InLog("取消盘点任务失败,查询盘点任务状态出错", chkqueryok[0, 1] + "\r\n sql语句:" + selectsql, p_operators, DBNo);
                    return messageall;
                }
                // Reached after a successful batch.
                messageall[0] = "0";
                messageall[1] = "取消任务成功";
                return messageall;

            }
            catch (Exception e)
            {
                messageall[0] = "-1";
                messageall[1] = "取消任务失败";
                string title = "汇总失败";
                InLog(title, getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message + " \r\n sql语句:" + selectsql, p_operators, DBNo);
                return messageall;
            }
        }


        /// <summary>
        /// 取消盘点任务(BOM)
        /// </summary>
        public string[] DoHZ_SH(string p_warehousecode, string p_ordercode, string p_operators, string userID, string DBNo,string Language)
        {
            string[] messageall = new string[2];
            this.p_warehousecode = p_warehousecode.Trim();
            this.p_ownercode = p_ownercode.Trim();
            this.p_ordercode = p_ordercode.Trim();
            _DBNo = DBNo;
            string selectsql = string.Empty;
            try
            {

                //判断任务是否存在,任务状态是否正常
                selectsql = "select ordercode from wh_stock_checktask_Bom where warehousecode = '" + SqlText(p_warehousecode) + "' and ordercode='" + SqlText(p_ordercode) + "' and status ='3'";

                // This query looks only for status 3 task rows. Any row found ([0,0] "0") refuses
                // the cancel, and none ("1") proceeds. An order code with no BOM task at all also
                // proceeds: its statements match nothing and success is returned.
                string[,] chkqueryok = _WMSService._QueryData(selectsql, DBNo);
                if (chkqueryok[0, 0] == "0")
                {
                    messageall[0] = "1";
                    messageall[1] = GetPointInfo("Business_CheckTaskIsDone", Language, DBNo);

                    return messageall;
                }
                else if (chkqueryok[0, 0] == "1")
                {
                    List<string> sqls = new List<string>();
                    string SQL = string.Empty;
                    // Stock rows are unfrozen through the stockid values in
                    // wh_stock_checkvouch_bom, so this update must run before that table is
                    // deleted two statements later.
                    selectsql = "update wh_stock set freezestatus ='0' where warehousecode = '" + SqlText(p_warehousecode) + "' and id in( select stockid from wh_stock_checkvouch_bom  where warehousecode = '" + SqlText(p_warehousecode) + "' and ordercode = '" + SqlText(p_ordercode) + "')";
                    sqls.Add(selectsql);
                    // SQL joins the statements with ";" only for the error log.
                    SQL = SQL + selectsql + ";";
                    selectsql = "delete from wh_stock_checkdifference_bom where warehousecode = '" + SqlText(p_warehousecode) + "' and ordercode ='" + SqlText(p_ordercode) + "'";
                    sqls.Add(selectsql);
                    SQL = SQL + selectsql + ";";
                    selectsql = "delete from wh_stock_checkvouch_bom where warehousecode = '" + SqlText(p_warehousecode) + "' and ordercode = '" + SqlText(p_ordercode) + "'";
                    sqls.Add(selectsql);
                    SQL = SQL + selectsql + ";";
                    selectsql = "delete from wh_stock_checktask_bom where warehousecode = '" + SqlText(p_warehousecode) + "' and ordercode = '" + SqlText(p_ordercode) + "'";
                    sqls.Add(selectsql);
                    SQL = SQL + selectsql + ";";
                    string[] res = _WMSService.ExecSQLS(sqls.ToArray(), DBNo);
                    if (res[0] != "0")
                    {
                        messageall[0] = "-1";
                        messageall[1] = "取消盘点任务失败，请重试";
                        // If writing the log itself fails, both the original error and the logging
                        // error are appended to the returned message.
                        string[] insertLogResult = InLog("re_checkvouch.DoHZ_Sh,取消盘点任务失败,执行语句失败", "原因:" + res[1] + " sql语句" + SQL, userID, DBNo);
                        if (insertLogResult[0] != "0")
                        {
                            messageall[0] = "-1";
                            messageall[1] = messageall[1] + "  记录系统错误信息失败,本次错误信息为:" + res[1] + " 记录错误信息失败的错误为:" + insertLogResult[1];
                        }
                        return messageall;
                    }
                }
                else if (chkqueryok[0, 0] == "-1")
                {
                    messageall[0] = "-1";
                    messageall[1] = "查询盘点任务状态出错，请重试";
                    // Same pattern: a failed log write adds both errors to the message instead of
                    // losing them.
                    string[] insertLogResult = InLog("re_checkvouch.DoHZ_Sh,取消盘点任务失败,查询盘点任务状态出错", "原因:" + chkqueryok[0, 1] + " sql语句" + selectsql, userID, DBNo);
                    if (insertLogResult[0] != "0")
                    {
                        messageall[0] = "-1";
                        messageall[1] = messageall[1] + "  记录系统错误信息失败,本次错误信息为:" + chkqueryok[0, 1] + " 记录错误信息失败的错误为:" + insertLogResult[1];
                    }
                    return messageall;
                }
                

                messageall[0] = "0";
                messageall[1] = "取消任务成功";
                return messageall;

            }
            catch (Exception e)
            {
                messageall[0] = "-1";
                messageall[1] = "取消盘点失败，请重试";
                string title = "汇总失败";
                InLog(title, getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message + " \r\n sql语句:" + selectsql, p_operators, DBNo);
                return messageall;
            }
        }
    }
}
