/*
 * Serves RF handheld picking. It confirms single picks and whole pick groups, claims recheck tasks
 * by pallet or order, and counts them; summary-list seeding and next-task lookup go to
 * ExTaskFunction. Reads go through WmsImpl._QueryData, and the methods here test its [0,0] status
 * before reading row 1. Multi-row changes are collected as (SQL, parameters) pairs and run
 * together by the private ExecSQLS in one transaction. The methods written here return [0] "0" for
 * success and "1" or "-1" for refusal or error, with [1] holding the message or the result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using WMSService.RF;

namespace WMSService.HZ.出库.RF
{
    /// <summary>
    /// 摘果拣选、汇总单播种与复核占用(RF)
    /// </summary>
    public class PickFunction
    {
        /// <summary>
        /// pf only supplies the stock-change statement in ConfirmPick; api does every query and log
        /// write and opens the connection for ExecSQLS.
        /// </summary>
        PrivateFunc pf = new PrivateFunc();
        WmsImpl api = new WmsImpl();

        /// <summary>
        /// 汇总单二次拣选(播种): 占用拣选单号的播种任务
        /// </summary>
        public string[] SecPick_hz(string warehouseCode, string pickcode, string operatorCode, string DBNo)
        {
            return new ExTaskFunction().OccupyTask_BZ_BZ(warehouseCode, pickcode, string.Empty, operatorCode, DBNo);
        }

        /// <summary>
        /// 获取组内下一条待拣选任务信息(摘果)
        /// </summary>
        public string[] gettaskinfo(string warehouseCode, string groupNo, string DBNo)
        {
            return new ExTaskFunction().GetTaskInfo_ZG(warehouseCode, groupNo, string.Empty, DBNo);
        }

        /// <summary>
        /// 确认拣选(摘果)
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="id">WH_PICK.id</param>
        /// <param name="taskNum">释放的库存任务数</param>
        /// <param name="num">实拣数</param>
        /// <param name="palletcode">拣选托盘</param>
        /// <param name="type">库存变动类型</param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] ConfirmPick(string warehouseCode, string id, decimal taskNum, decimal num, string palletcode, string type, string operatorCode, string DBNo)
        {
            string[] returnStr = new string[2];

            // Returns one row per task id: column 0 is taskstatus, and column 1 is pickman, which
            // is used in the already-picked message.
            string sql = "select taskstatus, pickman from WH_PICK where id = ?";
            string[,] retArray = api._QueryData(sql, DBNo, id);

            if (retArray[0, 0].Equals("1"))
            {
                returnStr[0] = "1";
                returnStr[1] = "该条任务不存在" + id;
                return returnStr;
            }
            else if (retArray[0, 0].Equals("0"))
            {
                // Statuses 2 to 5 count as already picked, and "0" as not yet claimed. Any other
                // status, such as 1, falls through to the stock check.
                if (retArray[1, 0].Equals("2") || retArray[1, 0].Equals("3") || retArray[1, 0].Equals("4") || retArray[1, 0].Equals("5"))
                {
                    returnStr[0] = "1";
                    returnStr[1] = "该条任务已被" + retArray[1, 1] + "拣选完，不能再次拣选";
                    return returnStr;
                }
                else if (retArray[1, 0].Equals("0"))
                {
                    returnStr[0] = "1";
                    returnStr[1] = "该任务没有领取成功，不能拣选";
                    return returnStr;
                }
            }
            else
            {
                returnStr[0] = "1";
                returnStr[1] = "查询任务状态出错" + retArray[0, 1];
                return returnStr;
            }

            // Confirms the linked stock row still holds at least num on hand and at least taskNum
            // reserved. If either is short, no row comes back, which shows up as status "1".
            // Example: num 5 against a stock num of 3 gives no row and the refusal below.
            sql = "select a.id from WH_STOCK a, WH_PICK b Where a.id = b.stockid and b.id = ? and a.num >= ? and a.tasknum >= ?";
            string[,] stockArray = api._QueryData(sql, DBNo, id, num, taskNum);
            if (stockArray[0, 0] == "1")
            {
                returnStr[0] = "1";
                returnStr[1] = "库存信息不存在或数量不足,请检查";
                return returnStr;
            }
            else if (stockArray[0, 0] == "-1")
            {
                returnStr[0] = "-1";
                returnStr[1] = "校检库存信息出错,请检查";
                return returnStr;
            }

            // Row 1, column 0 is the stock id used by the stock update and the change record.
            string stockid = stockArray[1, 0];

            List<KeyValuePair<string, object[]>> sqlList = new List<KeyValuePair<string, object[]>>();

            //托盘表
            sqlList.Add(new KeyValuePair<string, object[]>("update BD_PALLETINFO set usestatus ='1' Where palletcode = ?", new object[] { palletcode }));

            // Marks the pick as picked (status 2) and adds num to picknum rather than overwriting
            // it. Style 23 gives yyyy-mm-dd and style 108 gives hh:mi:ss. The object array must
            // follow the order of the ? markers, because ODBC binds them by position.
            sqlList.Add(new KeyValuePair<string, object[]>("update WH_PICK set taskstatus='2',picknum = picknum + ?,pickdate = convert(varchar(10),getdate(),23),picktime = convert(varchar(10),getdate(),108),pickman = ?,tpalletcode = ? Where id = ?", new object[] { num, operatorCode, palletcode, id }));

            // Releases taskNum from the reservation and takes num off hand; the earlier check
            // required both to be large enough.
            sqlList.Add(new KeyValuePair<string, object[]>("update WH_STOCK set tasknum = tasknum - ?,num = num - ? Where id = ?", new object[] { taskNum, num, stockid }));

            // The quantity is passed as -num, and the statement is run with no parameters.
            sqlList.Add(new KeyValuePair<string, object[]>(pf.GetStockChangeSQL(-num, id, stockid, type, "0"), new object[0]));

            // Pallet, pick, stock and change records are written in one transaction, so a failure
            // in any of them leaves all four unchanged.
            return ExecSQLS(sqlList, DBNo);
        }

        /// <summary>
        /// 确认整组拣选(摘果)
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="groupNo"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] ConfirmTask(string warehouseCode, string groupNo, string DBNo)
        {
            string[] returnStr = new string[2];
            // Only the empty string is rejected here; a null groupNo passes this check.
            if (groupNo == string.Empty)
            {
                returnStr[0] = "1";
                returnStr[1] = "任务组号不能为空,请检查";
                return returnStr;
            }

            // Counts the group's tasks still at status 1. Because count(*) always yields one row,
            // a status other than "0" means the query failed.
            string sql = "select count(*) From WH_PICK where warehousecode = ? and groupno = ? and taskstatus in('1')";
            string[,] retArray = api._QueryData(sql, DBNo, warehouseCode, groupNo);
            if (retArray[0, 0] != "0")
            {
                returnStr[0] = "1";
                returnStr[1] = "校检组任务信息异常,请重试" + retArray[0, 1];
                return returnStr;
            }
            // Any unpicked task blocks the whole group. For example, a count of 2 puts 2 into the
            // refusal message and nothing is updated.
            if (Convert.ToInt32(retArray[1, 0]) != 0)
            {
                returnStr[0] = "1";
                returnStr[1] = "存在" + retArray[1, 0] + "条未拣选完成的任务,请先完成";
                return returnStr;
            }

            //修改任务状态
            sql = "update WH_PICK set confirmtime = convert(varchar(10),getdate(),120),taskstatus='3' Where warehousecode = ? and groupno = ? and taskstatus = '2'";
            // Moves only picked (status 2) tasks to status 3, stamping confirmtime with style 120
            // cut to ten characters, i.e. yyyy-mm-dd. A group with no status-2 tasks still returns
            // "0", because the affected row count is not checked.
            string[] retStr = api.ExecSQL(sql, DBNo, warehouseCode, groupNo);

            if (retStr[0] == "0")
            {
                returnStr[0] = "0";
            }
            else
            {
                returnStr[0] = "1";
                returnStr[1] = "确认失败,请重试" + retStr[1];
            }
            return returnStr;
        }

        /// <summary>
        /// 检测托盘上的复核任务是否正被他人占用; 未占用时由当前操作员占用, [1]返回复核组号
        /// </summary>
        public string[] CheckFhTaskOccupyByPalletCode_zg(string warehouseCode, string palletCode, string operatorCode, string DBNo)
        {
            // Uses the palletcode column. That fixed name is concatenated into the SQL by
            // CheckFhTaskOccupy.
            return CheckFhTaskOccupy(warehouseCode, "palletcode", palletCode, "该托盘", operatorCode, DBNo);
        }

        /// <summary>
        /// 检测订单的复核任务是否正被他人占用; 未占用时由当前操作员占用, [1]返回复核组号
        /// </summary>
        public string[] CheckFhTaskOccupyByOrderCode_zg(string warehouseCode, string orderCode, string operatorCode, string DBNo)
        {
            // Same as the pallet variant, but keyed on the pickcode column with the order code.
            return CheckFhTaskOccupy(warehouseCode, "pickcode", orderCode, "该订单", operatorCode, DBNo);
        }

        /// <summary>
        /// 托盘复核组的任务条数: [1] 待复核条数, [2] 总条数
        /// </summary>
        public string[] GetReviewTaskNum_zg(string warehouseCode, string palletCode, string groupNo, string DBNo)
        {
            return GetReviewTaskNum(warehouseCode, "palletcode", palletCode, groupNo, DBNo);
        }

        /// <summary>
        /// 订单复核组的任务条数: [1] 待复核条数, [2] 总条数
        /// </summary>
        public string[] GetReviewTaskNum_Order_zg(string warehouseCode, string orderCode, string groupNo, string DBNo)
        {
            return GetReviewTaskNum(warehouseCode, "pickcode", orderCode, groupNo, DBNo);
        }

        /// <summary>
        /// 按托盘(palletcode)或订单(pickcode)检测并占用复核任务
        /// </summary>
        private string[] CheckFhTaskOccupy(string warehouseCode, string keyColumn, string keyValue, string keyName, string operatorCode, string DBNo)
        {
            string[] returnStr = new string[2];

            // Takes the highest group number among this key's tasks in status 1 or p. On SQL
            // Server, NULL sorts last in descending order, so an assigned group wins over
            // unassigned rows, which come back as an empty string.
            string sql = "select top 1 isnull(groupno,'') from WH_RECHECKTASK where warehousecode = ? and " + keyColumn + " = ? and status in ('1','p') order by groupno desc";
            string[,] retArray = api._QueryData(sql, DBNo, warehouseCode, keyValue);
            if (retArray[0, 0] == "1")
            {
                returnStr[0] = "1";
                returnStr[1] = keyName + "没有待复核任务,请检查";
                return returnStr;
            }
            else if (retArray[0, 0] == "-1")
            {
                returnStr[0] = "-1";
                returnStr[1] = "查询待复核任务出错,请重试";
                api.InLog("复核,查询" + keyName + "待复核任务失败", "错误信息:" + retArray[0, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                return returnStr;
            }

            // An empty groupNo means none of the key's tasks has a group yet, so a new number is
            // generated below instead of checking who holds one.
            string groupNo = retArray[1, 0];
            bool occupied = false;
            if (groupNo != string.Empty)
            {
                sql = "select fhman,dbo.getusername_f(fhman) from WH_RECHECKTASK_OCCUPY where warehousecode = ? and groupno = ?";
                retArray = api._QueryData(sql, DBNo, warehouseCode, groupNo);
                // A row in the occupation table means the group is held. If another operator holds
                // it, the call is refused with their name; if the same operator holds it, they
                // keep it without a second insert. Having no row (status "1") leaves occupied
                // false, so the claim is inserted below.
                if (retArray[0, 0] == "0")
                {
                    if (retArray[1, 0] != operatorCode)
                    {
                        returnStr[0] = "1";
                        returnStr[1] = keyName + "正在被:" + retArray[1, 0] + "--" + retArray[1, 1] + "复核,请检查";
                        return returnStr;
                    }
                    occupied = true;
                }
                else if (retArray[0, 0] == "-1")
                {
                    returnStr[0] = "-1";
                    returnStr[1] = "查询复核任务占用信息出错,请重试";
                    api.InLog("复核,查询复核组" + groupNo + "占用信息失败", "错误信息:" + retArray[0, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                    return returnStr;
                }
            }
            else
            {
                //新复核组号
                sql = "select isnull(max(groupno),'') from WH_RECHECKTASK where warehousecode = ?";
                retArray = api._QueryData(sql, DBNo, warehouseCode);
                if (retArray[0, 0] == "-1")
                {
                    returnStr[0] = "-1";
                    returnStr[1] = "获取复核组号出错,请重试";
                    api.InLog("复核,获取复核组号失败", "错误信息:" + retArray[0, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                    return returnStr;
                }
                // Generates max+1 as an eight-digit zero-padded string: adding 100000001 produces
                // a leading 1 that Substring(1, 8) then drops. Example: max "00000123" gives
                // 100000124, then "00000124"; with no groups the result is "00000001". The max is
                // taken per warehouse across all keys.
                string maxGroupNo = retArray[0, 0] == "0" && retArray[1, 0] != string.Empty ? retArray[1, 0].Trim() : "00000000";
                groupNo = Convert.ToString(100000001 + Convert.ToInt32(maxGroupNo)).Substring(1, 8);
            }

            List<KeyValuePair<string, object[]>> sqlList = new List<KeyValuePair<string, object[]>>();
            // Stamps the group on this key's status-1 tasks that have none yet, so tasks added
            // after an earlier claim join the existing group. Rows that already have a group, or
            // are in status p, are left unchanged.
            sqlList.Add(new KeyValuePair<string, object[]>("update WH_RECHECKTASK set groupno = ? where warehousecode = ? and " + keyColumn + " = ? and status = '1' and isnull(groupno,'') = ''", new object[] { groupNo, warehouseCode, keyValue }));
            // The occupation insert runs only for a fresh claim, and in the same transaction as
            // the group update.
            if (!occupied)
            {
                sqlList.Add(new KeyValuePair<string, object[]>("insert into WH_RECHECKTASK_OCCUPY (warehousecode,groupno,fhman) values (?,?,?)", new object[] { warehouseCode, groupNo, operatorCode }));
            }

            string[] retStr = ExecSQLS(sqlList, DBNo);
            if (retStr[0] != "0")
            {
                returnStr[0] = "-1";
                returnStr[1] = "占用复核任务失败,请重试";
                api.InLog("复核,占用" + keyName + "复核任务失败", "错误信息:" + retStr[1], operatorCode, DBNo);
                return returnStr;
            }

            returnStr[0] = "0";
            returnStr[1] = groupNo;
            return returnStr;
        }

        /// <summary>
        /// 按托盘(palletcode)或订单(pickcode)统计复核组的待复核条数与总条数
        /// </summary>
        private string[] GetReviewTaskNum(string warehouseCode, string keyColumn, string keyValue, string groupNo, string DBNo)
        {
            string[] returnStr = new string[3];

            string sql = "select isnull(sum(case when status = '1' then 1 else 0 end),0),count(*) from WH_RECHECKTASK where warehousecode = ? and " + keyColumn + " = ? and groupno = ?";
            string[,] retArray = api._QueryData(sql, DBNo, warehouseCode, keyValue, groupNo);
            if (retArray[0, 0] == "-1")
            {
                returnStr[0] = "-1";
                returnStr[1] = "查询复核任务数出错,请重试" + retArray[0, 1];
                return returnStr;
            }
            // Tests column 0, the status-1 count. A group whose tasks are all past status 1 is
            // therefore reported as having nothing to recheck, even when the total is above zero.
            if (Convert.ToInt32(retArray[1, 0]) == 0)
            {
                returnStr[0] = "1";
                returnStr[1] = "没有需要复核的任务,请检查";
                return returnStr;
            }

            returnStr[0] = "0";
            returnStr[1] = retArray[1, 0];
            returnStr[2] = retArray[1, 1];
            return returnStr;
        }

        /// <summary>
        /// 在一个事务中依次执行带 ? 参数的语句: 全部成功提交返回 "0", 任一失败回滚返回 "-1" 和原因
        /// </summary>
        private string[] ExecSQLS(List<KeyValuePair<string, object[]>> sqlList, string DBNo)
        {
            // Statements run in list order on one connection. A failure inside the transaction
            // rolls back the earlier statements; the outer catch covers connection and open
            // errors.
            try
            {
                using (OdbcConnection conn = api.OpenConnection(DBNo))
                {
                    if (conn == null)
                    {
                        return new string[] { "-1", "数据库连接" + DBNo + "不存在" };
                    }
                    conn.Open();
                    using (OdbcTransaction tran = conn.BeginTransaction(IsolationLevel.RepeatableRead))
                    {
                        try
                        {
                            foreach (KeyValuePair<string, object[]> item in sqlList)
                            {
                                using (OdbcCommand cmd = conn.CreateCommand())
                                {
                                    cmd.Transaction = tran;
                                    cmd.CommandText = item.Key;
                                    foreach (object value in item.Value)
                                    {
                                        // ODBC binds ? markers by position, so values are added in
                                        // array order; null becomes DBNull and is sent as SQL
                                        // NULL.
                                        cmd.Parameters.AddWithValue("?", value ?? DBNull.Value);
                                    }
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            tran.Commit();
                        }
                        catch (Exception ex)
                        {
                            tran.Rollback();
                            return new string[] { "-1", ex.Message };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return new string[] { "-1", ex.Message };
            }
            return new string[] { "0", null };
        }
    }
}
