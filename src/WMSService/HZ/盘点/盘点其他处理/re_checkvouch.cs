/*
 * Resets a stock-count order, or one storage location of it, so it can be counted again. Task rows
 * go back to status 0, recorded differences are deleted, and count sheet rows are reverted. DoHZ
 * works on the ordinary check tables and chooses how to revert the sheet by the task's CheckType.
 * DoHZ_SH works on the BOM task and sheet tables and restores sheet values from their *_init
 * columns. Each runs its statement list in one ExecSQLS call, returning that call's failure array
 * unchanged or a two-element array with "0", "1" (refused) or "-1" and a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using WMSService;

namespace WMSService.HZ.盘点.盘点其他处理
{
    public class re_checkvouch : HzTemplet
    {
        private string FileName = "re_checkvouch.cs";
        private string _sqlConditon = string.Empty;//查询条件
         private string p_warehousecode = string.Empty;
        private string p_ownercode=string.Empty;
        private string p_ordercode = string.Empty;
        private int p_countnum = 0;
        private string p_stockchange = string.Empty;

        public re_checkvouch()
        {
        }

        /// <summary>
        /// Doubles single quotes so codes can be embedded in quoted SQL literals; null stays null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 执行重置
        /// </summary>
        public string[] DoHZ(string p_warehousecode, string p_ordercode, string p_storagecode, string DBNo, string Language, string userID)
        {
            string[] messageall = new string[2];
            this.p_warehousecode = p_warehousecode.Trim();
            this.p_ordercode = p_ordercode.Trim();

            _DBNo = DBNo;
            string selectsql = string.Empty;
            string selectsql1 = string.Empty;
            string selectsql2 = string.Empty;
            string p_storagecodeMes = string.Empty;
            // A non-empty storage code adds a location filter to every statement below and changes
            // the history text; an empty one resets the whole order.
            if (p_storagecode.Length >0)
            {
                selectsql1 = " and storagecode = '" + SqlText(p_storagecode) + "' ";
                p_storagecodeMes = "重盘明细";
            }
            else 
            {
                p_storagecodeMes = "重盘单号";
            }
            try
            {
                string resetType = string.Empty;
                //判断任务是否存在,任务状态是否正常
                selectsql = "select ordercode,status,billtype,CheckType from wh_stock_checktask where ordercode='" + SqlText(p_ordercode) + "'" + selectsql1;

                // Task rows are looked up by order code alone, plus the location filter when
                // given.
                string[,] chkqueryok = _WMSService._QueryData(selectsql, DBNo);
                if (chkqueryok[0, 0] == "0")
                {
                    // The loop body is only the if/else chain. Any row in status 3 (finished)
                    // refuses the reset, and so does any row with bill type 1 (immediate count),
                    // so only planned counts can be reset.
                    for (int i = 1; i < chkqueryok.GetLength(0); i++)
                    if (chkqueryok[i, 1] == "3")
                    {
                        messageall[0] = "1";
                        messageall[1] = GetPointInfo("Business_CheckTaskStatus3", Language, DBNo);
                        return messageall;
                    }
                    else if (chkqueryok[i, 2] == "1")
                    {
                        messageall[0] = "1";
                        messageall[1] = GetPointInfo("Business_CheckTask_Re_ImNo", Language, DBNo);
                        return messageall;
                    }

                    // The reset mode comes from the first row's CheckType and is applied to every
                    // selected row.
                    resetType = chkqueryok[1, 3];

                }
                else if (chkqueryok[0, 0] == "1")
                {
                    messageall[0] = "1";
                    messageall[1] = GetPointInfo("Business_CheckTask_Re_TaskIsNotExists", Language, DBNo);

                    return messageall;
                }
                else if (chkqueryok[0, 0] == "-1")
                {
                    // This query failure returns the database message directly without writing a
                    // log.
                    messageall[0] = "-1";
                    messageall[1] = "重置盘点任务失败,查询盘点任务状态出错:" + chkqueryok[0, 1];
                    return messageall;
                }
                #region 为没有领取到的任务且为ERP任务状态为建立的,则删除相关的草表,并生成一条记录

                List<string> sql = new List<string>();
                if (resetType == "0")
                {
                    // CheckType 0: sheet rows are marked X rather than deleted.
                    selectsql = "update wh_stock_checkvouch set status ='X' where ordercode = '" + SqlText(p_ordercode) + "'" + selectsql1;
                    sql.Add(selectsql);

                }
                else if (resetType == "1")
                {
                    // CheckType 1: counted values are overwritten with their Y_ copies. A null
                    // StockID becomes '' under isnull, which SQL Server converts to 0 when
                    // compared with -1, so those rows are restored as well. Only StockID -1 rows
                    // are left for the delete below.
                    selectsql = "update wh_stock_checkvouch set status ='0',num=YNum,producedate=Y_producedate,producenum=Y_producenum,expirydate=Y_expirydate," +
                      "producenum_in=Y_producenum_in,producenum_Pro=Y_producenum_Pro,producenum_supplier=Y_Producenum_supplier,erp_warehouseid=Y_erp_warehouseid " +
                        "where ordercode = '" + SqlText(p_ordercode) + "' and isnull(StockID,'') !=-1 " + selectsql1;
                    sql.Add(selectsql);

                    // These rows were added during counting and have no saved values to revert to,
                    // so they are removed instead.
                    selectsql = "delete from wh_stock_checkvouch where ordercode = '" + SqlText(p_ordercode) + "' and  StockID=-1 " + selectsql1;//新增草表  StockID=-1
                    sql.Add(selectsql);
                }
                else { }

                // Any other CheckType leaves the sheet untouched, but the task status and the
                // differences are still reset.
                selectsql = "update wh_stock_checktask set status ='0' where ordercode = '" + SqlText(p_ordercode) + "'" + selectsql1;
                sql.Add(selectsql);
                #endregion
                //盘点差异处理
                selectsql = "delete from wh_stock_checkdifference where ordercode ='" + SqlText(p_ordercode) + "'"  + selectsql1;
                sql.Add(selectsql);
                //记录操作历史记录
                selectsql = GetOrderOpationSQL(p_ordercode, "任务盘点", p_storagecodeMes, userID, p_warehousecode);
                // The history row always uses the 任务盘点 label, since immediate counts were refused
                // above.
                sql.Add(selectsql);
                string[] updatestatus = _WMSService.ExecSQLS(sql.ToArray(), DBNo);
                // A failed batch returns ExecSQLS's own array as it is, so callers see its code
                // and message instead of the texts below.
                if (updatestatus[0] != "0")
                {
                    return updatestatus;
                }
                messageall[0] = "0";
                messageall[1] = "重置任务成功";
                return messageall;

            }
            catch (Exception e)
            {
                messageall[0] = "-1";
                messageall[1] = "重置盘点任务失败";
                InLog("汇总失败", getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message + " \r\n sql语句:" + selectsql, "", DBNo);
                return messageall;
            }
        }


        /// <summary>
        /// 执行重置(BOM)
        /// </summary>
        public string[] DoHZ_SH(string p_warehousecode, string p_ordercode, string p_storagecode, string userID, string DBNo, string Language)
        {
            string[] messageall = new string[2];
            this.p_warehousecode = p_warehousecode.Trim();
            this.p_ordercode = p_ordercode.Trim();

            _DBNo = DBNo;
            string selectsql = string.Empty;
            string selectsql1 = string.Empty;
            string SQL = string.Empty;
            if (p_storagecode.Length > 0)
            {
                selectsql1 = " and storagecode = '" + SqlText(p_storagecode) + "' ";
            }
            try
            {
                selectsql = "select ordercode from wh_stock_checktask_bom where ordercode='" + SqlText(p_ordercode) + "'" + selectsql1 + " and status != '2'";
                // Any task row of the order (or location) not in status 2 refuses the reset, so
                // only a fully counted order can be reset. When no such row exists ("1") the reset
                // proceeds, which also covers an order with no task rows.
                string[,] chkqueryok1 = _WMSService._QueryData(selectsql, DBNo);
                if (chkqueryok1[0, 0] == "0")
                {
                    messageall[0] = "1";
                    messageall[1] = GetPointInfo("Business_CheckTaskStatusNot2", Language, DBNo);
                    return messageall;
                }
                else if (chkqueryok1[0, 0] == "1")
                {
                    List<string> sqls = new List<string>();
                    // Differences are deleted from wh_stock_checkdifference, the same table DoHZ
                    // clears.
                    selectsql = "delete from wh_stock_checkdifference where ordercode ='" + SqlText(p_ordercode) + "'" + selectsql1;
                    sqls.Add(selectsql);
                    SQL = SQL + selectsql + ";";
                    // Every sheet row is restored from its *_init columns first. Rows with no
                    // stockid, added during counting, are then deleted by the next statement.
                    selectsql = "update wh_stock_checkvouch_bom set status ='0',num=num_init,producedate=producedate_init,producenum=producenum_init,expirydate=expirydate_init where ordercode = '" + SqlText(p_ordercode) + "' " + selectsql1;
                    sqls.Add(selectsql);
                    SQL = SQL + selectsql + ";";
                    selectsql = "delete from wh_stock_checkvouch_bom   where ordercode = '" + SqlText(p_ordercode) + "' and stockid is null " + selectsql1;
                    sqls.Add(selectsql);
                    SQL = SQL + selectsql + ";";
                    // Clearing operatorcode returns the task to an unclaimed state, whereas DoHZ
                    // only resets the status.
                    selectsql = "update wh_stock_checktask_bom set status ='0',operatorcode=null where ordercode = '" + SqlText(p_ordercode) + "'" + selectsql1;
                    sqls.Add(selectsql);
                    SQL=SQL+selectsql+";";
                    string[] res = _WMSService.ExecSQLS(sqls.ToArray(), DBNo);
                    if (res[0] != "0")
                    {
                        return res;
                    }
                }
                else if (chkqueryok1[0, 0] == "-1")
                {
                    messageall[0] = "-1";
                    messageall[1] = "查询盘点任务状态出错，请重试";
                    // If writing the log fails, its error is appended to the returned message.
                    string[] insertLogResult = InLog("re_checkvouch.DoHZ_Sh,重置盘点任务失败,查询盘点任务状态出错", "原因:" + chkqueryok1[0, 1] + " sql语句" + SQL, userID, DBNo);
                    if (insertLogResult[0] != "0")
                    {
                        messageall[0] = "-1";
                        messageall[1] = messageall[1] + "  记录系统错误信息失败,本次错误信息为:" + chkqueryok1[0, 1] + " 记录错误信息失败的错误为:" + insertLogResult[1];
                    }
                    return messageall;
                }

                messageall[0] = "0";
                messageall[1] = "重置盘点任务成功";
                return messageall;
            }
            catch (Exception e)
            {
                messageall[0] = "-1";
                messageall[1] = "重置盘点任务失败，请重试";
                string title = "汇总失败";
                // The catch block logs with an empty user code, unlike the userID used above.
                InLog(title, getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message + " \r\n sql语句:" + selectsql, "", DBNo);
                return messageall;
            }
        }
    }
}
