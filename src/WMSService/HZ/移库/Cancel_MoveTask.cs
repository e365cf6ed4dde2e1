/*
 * Cancels one goods-move task that still has status M, m, 0 or 1. In one batch, it subtracts the
 * task's quantity from its stock row's tasknum and marks the task X with the operator and time.
 * DoHZ returns a code and a message: "0" success, "1" a localized notice, "-1" failure.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace WMSService.HZ.移库
{
    public class Cancel_MoveTask:HzTemplet
    {
        string FileName = "Cancel_MoveTask.cs";
        /// <summary>
        /// 拼接的SQL条件
        /// </summary>
        string _sqlConditon = string.Empty;
        string p_warehousecode = string.Empty;
        string p_ownercode= string.Empty;


        string p_ID = string.Empty;

        /// <summary>
        /// 满足的条数
        /// </summary>
        int p_countnum = 0;

        string p_stockchange = string.Empty;

        public Cancel_MoveTask()
        { }
        public string[] DoHZ(string p_warehousecode,string p_ownercode,string p_ID, string p_operatorcode, string DBNo, string Language)
        {
            string[] tempreturn = new string[2];
            
            //给全局变量赋值
            this.p_warehousecode = p_warehousecode.Trim();
            this.p_ownercode = p_ownercode.Trim();
            this.p_ID = p_ID.Trim();
            this._DBNo = DBNo;
            string sql = string.Empty;
            try
            {
                // Single quotes in the ID are doubled so the value stays one SQL string literal.
                sql = "select stockID,tasknum from wh_task_movegoods where ID='" + p_ID.Replace("'", "''") + "' and status in('M','m','0','1')";
                string[,] _sqlexcuteQuery = _WMSService._QueryData(sql, DBNo);
                // Query code "1" returns the text stored under Business_MoveTaskIsCancel in the
                // given language and changes nothing.
                if (_sqlexcuteQuery[0, 0] == "1")
                {
                    tempreturn[0] = "1";
                    tempreturn[1] = GetPointInfo("Business_MoveTaskIsCancel", Language, DBNo);
                    return tempreturn;
                }
                else if (_sqlexcuteQuery[0, 0] == "0")
                {
                    // Row 1 holds the first data row, with the stock ID in column 0 and the
                    // quantity in column 1; for example, tasknum 5 lowers wh_stock.tasknum by 5.
                    string wh_stockid = _sqlexcuteQuery[1, 0];
                    decimal tasknum = decimal.Parse(_sqlexcuteQuery[1, 1]);
                    List<string> cmdsList = new List<string>();  //创建SQL数组
                    //冲减预下架和取消移库任务
                    sql = "update wh_stock set tasknum = tasknum - " + tasknum + " where ID = " + wh_stockid
                        + " and exists (select 1 from wh_task_movegoods where id ='" + p_ID.Replace("'", "''") + "' and status in('M','m','0','1'))";
                    cmdsList.Add(sql);
                    sql = "update wh_task_movegoods set status ='X',cancleman = '" + p_operatorcode.Replace("'", "''") + "',cancletime = getdate() where id ='" + p_ID.Replace("'", "''") + "' and status in('M','m','0','1')";
                    cmdsList.Add(sql);
                    string[] cmds = _WMSService.ExecSQLS(cmdsList.ToArray(),DBNo);
                    // A non-zero first element from ExecSQLS is returned as "-1" with the message
                    // from its element 1.
                    if (cmds[0] != "0")
                    {
                        tempreturn[0] = "-1";
                        tempreturn[1] = "Cancel_MoveTask.DoHZ,取消移库任务，冲减预下架，修改移库任务状态失败，" + cmds[1];
                        return tempreturn;
                    }
                }
                else if (_sqlexcuteQuery[0, 0] == "-1")
                {
                    tempreturn[0] = "-1";
                    tempreturn[1] = "取消失败,查询移库任务状态出错:" + _sqlexcuteQuery[0, 1];
                    return tempreturn;
                }
                tempreturn[0] = "0";
                tempreturn[1] = "取消任务成功";
                return tempreturn;
            }
            catch (Exception exp)
            {
                // Any exception, such as a tasknum that decimal.Parse rejects, is logged with the
                // failing row and returns "-1".
                tempreturn[0] = "-1";
                tempreturn[1] = "取消失败";
                InLog("取消失败,抛出异常", getErrorRowNow(exp.StackTrace, FileName) + "\r\n 错误信息:" + exp.Message, p_operatorcode, DBNo);
            }
            return tempreturn;
        }
    }
}
