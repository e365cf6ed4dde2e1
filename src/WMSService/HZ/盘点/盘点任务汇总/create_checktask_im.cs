/*
 * Creates or resumes an immediate stock-count task for a single storage location and returns its
 * details as a nine-slot string array. InsertCheckTask first refuses a location that has pending
 * down-shelf tasks. It then looks for an open check task on the same location: the caller's own
 * unfinished immediate count is handed back unchanged, and any other open task blocks the request.
 * Otherwise it reads the location's data, obtains a new order code from GetOrdercode, and runs one
 * batch that inserts the task, freezes the location and its stock, and writes an operation history
 * row. Each query result is read as a grid: cell [0,0] is "0" when rows were found, "1" when none
 * and "-1" on error with the message in [0,1], and data rows start at index 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using WMSService;

namespace WMSService.HZ.盘点.盘点任务汇总
{
    public class create_checktask_im:HzTemplet
    {
        /// <summary>
        /// Passed with an exception's stack trace to getErrorRowNow when logging, so the log can
        /// point at a row in this file.
        /// </summary>
        private string FileName = "create_checktask_in.cs";
        public create_checktask_im()
        { }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, and returns
        /// null as null. Values spliced into SQL in this class go through it, except codes built
        /// inside the class such as groupCode.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns nine slots: [0] is "0" on success, "1" when the request is refused and "-1" on
        /// failure, with the reason in [1]. On success [1] to [8] hold group code, order code, area
        /// code, storageNo (the location's trimmed storage type), storageType and storageCode2 (the
        /// two '|'-separated parts of the owner value), area short name and ERP warehouse id.
        /// </summary>
        public string[] InsertCheckTask(string warehouseCode,string storageCode,string operatorCode,string DBNo)
        {
            string[] messageall = new string[9];
            string status, 
                   code, 
                   ownCode= "",
                   groupCode="1", 
                   orderCode="", 
                   areaCode="", 
                   storageNo = "", 
                   storageCode1 = "", 
                   storageCode2="", 
                   toolcode="", 
                   storageType="",
                   areashortname = "",
                   erp_id = "";
            string selectsql = "";
            try
            {
                // Stock rows on this location with tasknum above zero mean outstanding down-shelf
                // work, so any row found here ([0,0] = "0") blocks the count.
                selectsql = "select storagecode from wh_stock where storagecode ='" + SqlText(storageCode) + "' and tasknum>0";
                string[,] chkqueryok = _WMSService._QueryData(selectsql, DBNo);
                if (chkqueryok[0, 0] == "0")
                {
                    messageall[0] = "1";
                    messageall[1] = "该库位有下架任务,不能盘点";
                    return messageall;
                }
                else if (chkqueryok[0, 0] == "-1")
                {
                    messageall[0] = "-1";
                    messageall[1] = "查询库存信息出错,请重试!";
                    InLog("生成即时盘点任务，查询库存信息失败", "错误信息:" + chkqueryok[0, 1] + "\r\nsql语句:" + selectsql, operatorCode, DBNo);
                    return messageall;
                }
                else
                { }

				//要求增加单据类型查询,如果存在已生成未完成的即时盘点单,则生成组号非1,获取任务号
                selectsql = "select top 1 groupcode,ordercode,operatorcode,status,areacode,(select dbo.trim(storagetype) from bd_storageinfo where  storagecode = '" + SqlText(storageCode) + "' ),dbo.getstorageowner('" + SqlText(storageCode) + "',ordercode),billtype,dbo.getAreaShortName(warehousecode,areacode) areashortname,dbo.GetStockErpWarehouseID(storagecode) from WH_STOCK_CHECKTASK where storagecode = '" + SqlText(storageCode) + "' and status in ('0','1','2')";
				// Columns read below are 0 group code, 1 order code, 2 operator, 3 status, 4 area,
				// 5 trimmed storage type, 6 owner value, 7 bill type, 8 area short name and 9 ERP
				// warehouse id. Only the top row is fetched, and only tasks in status 0, 1 or 2
				// count as open.
				string[,] chkok = _WMSService._QueryData(selectsql, DBNo);
				// An open task exists. A bill type other than "1" (a planned count) or another
				// operator's task blocks the request, and a status "2" task awaits difference
				// confirmation. Only the caller's own unfinished immediate count is returned for
				// reuse, without inserting anything.
				if (chkok[0, 0] == "0")
				{
                    //0未领取,1正在盘点
                    if (chkok[1, 7] != "1")
                    {
                        messageall[0] = "1";
                        messageall[1] = "该库位任务已被任务盘点占用,请检查";
                        return messageall;
                    }
                    else if (operatorCode != chkok[1, 2])
                    {
                        messageall[0] = "1";
                        messageall[1] = "该库位任务已被:" + chkok[1, 2] + "占用,请检查";
                        return messageall;
                    }
                    else if (chkok[1, 3] == "2")//已经盘点完成
                    {
                        messageall[0] = "1";
                        messageall[1] = "该库位存在已盘完未确认差异的任务,请检查";

                        return messageall;
                    }
                    else
                    {
                        // Resuming returns the existing task's codes, so the caller keeps working
                        // on the same order code and group.
                        groupCode = chkok[1, 0];
                        orderCode = chkok[1, 1];
                        areaCode = chkok[1, 4];
                        storageNo = chkok[1, 5];
                        storageType = chkok[1, 6];
                        if (storageType != "")
                        {
                            // A non-empty owner value must contain '|' because index 1 is read.
                            // Without it the split yields one element, the read throws, and the
                            // catch block returns "-1".
                            string[] storageTypes = storageType.Split('|');
                            storageType = storageTypes[0];
                            storageCode2 = storageTypes[1];
                        }
                         
                        
                        messageall[0] = "0";
                        messageall[1] = groupCode;
                        messageall[2] = orderCode;
                        messageall[3] = areaCode;
                        messageall[4] = storageNo;
                        messageall[5] = storageType;
                        messageall[6] = storageCode2;
                        messageall[7] = chkok[1, 8];
                        messageall[8] = chkok[1, 9];
                    }

					return messageall;
				}
				else if (chkok[0, 0] == "-1")
				{
					// This query failure is returned with status "1", unlike the "-1" of the stock
					// check above, and is also logged.
					messageall[0] = "1";
					messageall[1] = "获取占用单号信息出错,请重试!";
					InLog("生成即时盘点任务，获取占用单号信息出错", "错误信息:" + chkok[0, 1] + "\r\nsql语句:" + selectsql, operatorCode, DBNo);
					return messageall;
                }
                else
                {   }

                


                //生成单号和组号
                //产生组号
                toolcode = "";
                // With no open task, the location itself is read. Columns are 0 trimmed storage
                // type, 1 area, 2 tool code, 3 owner value looked up with an empty order code, 4
                // area short name and 5 ERP warehouse id of the first stock row on the location.
                selectsql = " select dbo.trim(storagetype),areacode,toolcode,dbo.getstorageowner('" + SqlText(storageCode) + "',''),dbo.getAreaShortName(warehousecode,areacode) areashortname,(select top 1 erp_warehouseid from wh_stock where storagecode=bd_storageinfo.storagecode) as erp_warehouseid from bd_storageinfo where  storagecode = '" + SqlText(storageCode) + "' ";
                string[,] chk = _WMSService._QueryData(selectsql, DBNo);
                if (chk[0, 0] == "0")
                {
                    storageNo = chk[1, 0];
                    areaCode = chk[1, 1];
                    toolcode = chk[1, 2];
                    areashortname = chk[1, 4];
                    erp_id = chk[1, 5];
                    // An empty owner value leaves both parts empty; otherwise it is split on '|'
                    // as for a resumed task.
                    if (chk[1, 3] != "")
                    {
                        string[] storageTypes = chk[1, 3].Split('|');
                        storageType = storageTypes[0];
                        storageCode2 = storageTypes[1];
                    }
                    else 
                    {
                        storageType = "";
                        storageCode2 = "";
                    }
                }
                else if (chk[0, 0] == "1")
                {
                    // No bd_storageinfo row for the code means the location is unknown.
                    messageall[0] = "1";
                    messageall[1] = "库位:" + storageCode + "不存在";
                    return messageall;
                }
                else if (chk[0, 0] == "-1")
                {
                    messageall[0] = "1";
                    messageall[1] = "库位:" + storageCode + "校验出错,请重试";
                    InLog("生成即时盘点任务，库位:" + storageCode + "校验出错", "错误信息:" + chk[0, 1] + "\r\nsql语句:" + selectsql, operatorCode, DBNo);
                    return messageall;
                }

                // GetOrdercode writes the new code to wh_stockcheck_ordercode_js by its own
                // statement before the batch below runs. The code therefore stays taken even if
                // the batch fails, and a later call moves on to the next serial.
                string[] stypes = GetOrdercode(warehouseCode, operatorCode, DBNo);
                if (stypes[0] == "0")
                {
                    orderCode = stypes[1];
                }
                else
                {
                    messageall[0] = "-1";
                    messageall[1] = "生成即时盘点任务失败,请重试";
                    InLog("生成即时盘点任务，获取最大组号失败", "错误信息:" + stypes[1] + "\r\nsql语句:" + selectsql, operatorCode, DBNo);
                    return messageall;
                }

                // Every newly created immediate task gets group code 00000001; a resumed task
                // instead returns whatever group code is stored on it.
                groupCode = "00000001";

				List<string> sqls = new List<string>();
                
                // The new task is inserted already in status 1 (counting) with bill type 1,
                // CheckType 0, an empty owner, and the caller as both maker and operator. A second
                // call from the same operator therefore finds it in the open-task query above and
                // resumes it. Date and time come from the database clock: style 120 cut to ten
                // characters gives the date, style 24 the time.
                selectsql = "insert into WH_STOCK_CHECKTASK (warehousecode,ownercode,orderdate,ordertime,groupcode,toolcode,areacode,storagecode,status,billtype,ordercode,makercode,operatorcode,CheckType)  values('" + SqlText(warehouseCode) + "','',CONVERT(varchar(10),GETDATE(),120),CONVERT(varchar(10),GETDATE(),24),'" + groupCode + "','" + SqlText(toolcode) + "','" + SqlText(areaCode) + "','" + SqlText(storageCode) + "','1','1','" + SqlText(orderCode) + "','" + SqlText(operatorCode) + "','" + SqlText(operatorCode) + "' ,'0')";
				sqls.Add(selectsql);

				// Freezing both the location and its stock rows holds the location during the
				// count; cancelling the task sets these flags back to 0.
				selectsql = "update BD_STORAGEINFO set freezestatus='1',freezetype='0' where storagecode='" + SqlText(storageCode) + "' ";
				sqls.Add(selectsql);
				selectsql = "update WH_STOCK set freezestatus='1' where storagecode='" + SqlText(storageCode) + "' ";
				sqls.Add(selectsql);

                //记录操作历史记录
				selectsql = GetOrderOpationSQL(orderCode, "即时盘点", "开始盘点", operatorCode, warehouseCode);

				// The history statement joins the same list, so it is submitted with the task
				// insert and the freeze updates in one ExecSQLS call.
				sqls.Add(selectsql);
				string[] updatestatus = _WMSService.ExecSQLS(sqls.ToArray(), DBNo);
				if (updatestatus[0] == "0")
				{
					code = groupCode;
					orderCode = orderCode;
					
					// Slots 7 and 8 carry the area short name and ERP warehouse id read from
					// bd_storageinfo above.
					messageall[0] = "0";
					messageall[1] = code;
					messageall[2] = orderCode;
					messageall[3] = areaCode;
					messageall[4] = storageNo;
					messageall[5] = storageType;
					messageall[6] = storageCode2;
					messageall[7] = areashortname;
					messageall[8] = erp_id;
					return messageall;
				}
				else
				{
					messageall[0] = "-1";
					messageall[1] = "生成即时盘点任务失败";
					InLog("生成即时盘点任务失败", "错误信息:" + updatestatus[1] + "\r\nsql语句：" + selectsql, operatorCode, DBNo);
					return messageall;
				}

			}
			catch (Exception e)
			{
				messageall[0] = "-1";
				messageall[1] = "生成即时盘点任务失败";
				string title = "生成即时盘点任务失败";
				// The log carries the row worked out from the stack trace and the last SQL text
				// assigned before the exception.
				InLog(title, getErrorRowNow(e.StackTrace, FileName) + "\r\n错误信息:" + e.Message.ToString() + "\r\nsql语句：" + selectsql, operatorCode, DBNo);
				return messageall;

			}
        }
        
        /// <summary>
        /// Builds and reserves a new immediate-count order code: "Z" + warehouse code + server date
        /// (yyyyMMdd) + operator code + five-digit serial. It returns ["0", code] or ["-1",
        /// message]. The serial continues from today's highest code for this warehouse and operator
        /// in wh_stockcheck_ordercode_js.
        /// </summary>
        public string[] GetOrdercode(string p_warehousecode, string operatorCode, string DBNo)
        {
            string[] strall = new string[2];
            string date = string.Empty;
            string num = string.Empty;
            //获数据库时间
            string selectsql = "select  CONVERT(varchar(8), GETDATE(), 112)";
            // Style 112 yields yyyyMMdd from the database clock, so code dates follow the server
            // rather than this machine.
            string[,] chk = _WMSService._QueryData(selectsql, DBNo);
            if (chk[0, 0] == "0")
            {
                date = chk[1, 0];
            }
            else if (chk[0, 0] == "-1")
            {
                strall[0] = "-1";
                strall[1] = "汇总失败,生成单号1出错:" + chk[0, 1].ToString();
                return strall;
            }
            else { }

            string num1 = string.Empty;
            //获取流水号
            selectsql = "select top 1 isnull((substring(ordercode,17,5)) ,'0') from wh_stockcheck_ordercode_js where warehousecode = '" + SqlText(p_warehousecode) + "' and orderdate =convert(varchar(10),getdate(),120) and isnull((substring(ordercode,12,5)) ,'0')='" + SqlText(operatorCode) + "' order by ordercode desc";
            // Stored codes are read with the operator at characters 12–16 and the serial at 17–21,
            // SQL positions starting at 1. These line up with the code built below only when the
            // warehouse code is two characters and the operator code five: "Z" takes position 1,
            // the warehouse 2–3, the date 4–11.
            string[,] chk1 = _WMSService._QueryData(selectsql, DBNo);
            if (chk1[0, 0] == "0")
            {
                num1 = chk1[1, 0];
                // Adding 100001 and dropping the leading digit increments and zero-pads in one
                // step. A last serial of 00007 gives 7 + 100001 = 100008, whose substring from
                // index 1 is 00008; 99999 gives 200000 and so 00000.
                int num2 = Convert.ToInt32(num1);
                num2 = num2 + 100001;
                num1 = Convert.ToString(num2).Substring(1, 5);
            }
            else if (chk1[0, 0] == "1")
            {

                // With no code yet today for this warehouse and operator, the serial starts at
                // 00001.
                num1 = "00001";
            }
            else if (chk1[0, 0] == "-1")
            {
                strall[0] = "-1";
                strall[1] = "汇总失败,生成单号2出错:" + chk1[0, 1].ToString();
                return strall;
            }
            else { }

            string ordercodecreate = "Z" + p_warehousecode.Trim() + date.Trim() + operatorCode +  num1.Trim();
            string insertordercodecreaet = "insert into wh_stockcheck_ordercode_js (warehousecode,ordercode,orderdate) values('" + SqlText(p_warehousecode) + "','" + SqlText(ordercodecreate) + "',convert(varchar(10),getdate(),120))";

            
            // The code is inserted right away so the next call sees it as today's highest; this
            // insert is separate from any batch of the caller.
            string[] result = _WMSService.ExecSQL(insertordercodecreaet, DBNo);
            if (result[0] == "0")
            {
            }
            else if (result[0] == "-1")
            {
                strall[0] = "-1";
                strall[1] = "汇总失败,生成单号3出错:" + result[1].ToString();
                return strall;

            }
            strall[0] = "0";
            strall[1] = ordercodecreate;
            return strall;
        }
  
    }
}
