/*
 * Cancels a sales order by setting its so_order_h header ustatus to 'X'. The result is a two-item
 * array: a status code, then a message. DoHZ reads the header by order and warehouse code, and
 * refuses orders that are already cancelled or have hstatus 'Y'. It then runs a conditional update
 * through ExecSQLS and re-queries to confirm the change took effect. Caller strings are trimmed
 * and quote-escaped before being spliced into SQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace WMSService.HZ.出库.差异处理
{
    public class create_uptask_diff_bz : HzTemplet
    {
        private string FileName = "create_uptask_diff_bz.cs";

        //sql语句的where条件
        private string _sqlConditon = string.Empty;

        //接口传过来的参数
        private string p_warehousecode = string.Empty;
        private string p_ownercode = string.Empty;
        private string p_ordercode = string.Empty;//订单号
        private int p_countnum = 0;
        private string p_stockchange = string.Empty;//启用库存切换 0 不启用 1启用

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal; for example
        /// O'1 becomes O''1. Null passes through as null.
        /// </summary>
        private static string SqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns "0" on success and "-1" when the order is not found, cancelled, already
        /// summarised, cannot be cancelled, or the query fails. It returns the ExecSQLS result
        /// unchanged when that call fails, and "1" when an exception is caught; p_operatorcode is
        /// used only for the error log.
        /// </summary>
        public string[] DoHZ(string p_warehousecode, string p_ownercode, string p_ordercode, string p_operatorcode, string DBNo)
        {

            string[] strRet = new string[2];
            this.p_warehousecode = p_warehousecode.Trim();
            this.p_ownercode = p_ownercode.Trim();
            this.p_ordercode = p_ordercode.Trim();
            _DBNo = DBNo;
            string strSQL = string.Empty;

            //查询结果 二维数组
            String[,] str;
            try
            {
                strSQL = "select hstatus,ustatus from so_order_h where ordercode ='" + SqlValue(this.p_ordercode) + "' and warehousecode = '" + SqlValue(this.p_warehousecode) + "'";
                str = _WMSService._QueryData(strSQL, DBNo);
                // _QueryData puts a status in [0,0]: "0" means rows were found, with data from row
                // 1 on, "1" means none, and "-1" means an error whose text is in [0,1].
                if (str[0, 0] == "1")
                {
                    strRet[0] = "-1";
                    strRet[1] = "单据" + p_ordercode + "未找到，请核实";
                    return strRet;
                }
                if (str[0, 0] == "0")
                {
                    string hstatus = str[1, 0];
                    string ustatus = str[1, 1];
                    // The cancelled check comes first, so an order that is both cancelled and
                    // summarised is reported as cancelled.
                    if (ustatus == "X")
                    {
                        strRet[0] = "-1";
                        strRet[1] = "单据" + p_ordercode + "已废弃，请核实";
                        return strRet;
                    }
                    else if (hstatus == "Y")
                    {
                        strRet[0] = "-1";
                        strRet[1] = "单据" + p_ordercode + "已汇总，请核实";
                        return strRet;
                    }


                    List<string> list = new List<string>();
                  
                    // The update repeats the state test (hstatus 'N', ustatus '0' or '1'), so a
                    // row in another state, or whose state changed after the select, is left
                    // untouched; the re-read below then reports the cancel as failed.
                    strSQL = "update so_order_h set ustatus ='X' where  ordercode = '" + SqlValue(this.p_ordercode) + "' and warehousecode = '" + SqlValue(this.p_warehousecode) + "' and hstatus ='N' and ustatus in('0','1')";
                    list.Add(strSQL);


                    // Any first element other than "0" from ExecSQLS is handed back to the caller
                    // as the whole result.
                    string[] str2 = _WMSService.ExecSQLS(list.ToArray(), DBNo);
                    if (str2[0] != "0")
                    {
                        return str2;
                    }
                    // Uses ? placeholders bound to the trimmed order and warehouse codes instead
                    // of spliced literals; only a found row ([0,0] "0") carrying ustatus 'X'
                    // confirms the cancel.
                    str = _WMSService._QueryData("select ustatus from so_order_h where ordercode =? and warehousecode =? and ustatus ='X'", DBNo, this.p_ordercode, this.p_warehousecode);
                    if (str[0, 0] != "0")
                    {
                        strRet[0] = "-1";
                        strRet[1] = "单据" + p_ordercode + "当前状态不能取消，请核实";
                        return strRet;
                    }
                }
                else if (str[0, 0] == "-1")
                {
                    strRet[0] = "-1";
                    strRet[1] = "取消失败,查询订单状态出错:" + str[0, 1];
                    return strRet;
                }
                strRet[0] = "0";
                strRet[1] = "取消订单成功";
                return strRet;
            }
            catch (Exception e)
            {

                strRet[0] = "1";
                strRet[1] = "取消失败";
                // The exception is logged with the row found from its stack trace, and the method
                // then falls through to return code "1".
                InLog("汇总失败", getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message, p_operatorcode, DBNo);

            }


            return strRet;

        }


    }
}
