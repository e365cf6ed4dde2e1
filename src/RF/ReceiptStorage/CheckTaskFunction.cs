using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;
using Newtonsoft.Json;
using System.Web.Security;
using WMSService;
using WMSService.RF;
using System.Security.Cryptography;

namespace RF.ReceiptStorage
{
    /// <summary>
    /// Keeps no per-call state apart from its helper instances, so each public method stands on its
    /// own. Callers chain the methods by passing back the group codes and order codes that earlier
    /// calls returned.
    /// </summary>
    public class CheckTaskFunction
    {

        /// <summary>
        /// Used only to read errNO and errMsg out of the status entry that QueryDataList puts first
        /// in its list.
        /// </summary>
        private PrivateFunc pf = new PrivateFunc();
        /// <summary>
        /// Used only by GetCheckTaskInvcodeInfo for barcode-to-item lookups.
        /// </summary>
        private PubFunction pb = new PubFunction();
        /// <summary>
        /// Every query, statement batch and log write in this class goes through this instance. Its
        /// g_System property is passed where a database number is expected in two of
        /// InsertCheckVouch's checks.
        /// </summary>
        WmsImpl api = new WmsImpl();
        /// <summary>
        /// Supplies the operation-log SQL that is appended to the on-the-spot batches. It also
        /// turns an exception stack trace plus FileName into an error location for the log.
        /// </summary>
        WMSService.HZ.HzTemplet ht = new WMSService.HZ.HzTemplet();

        /// <summary>
        /// Passed to ht.getErrorRowNow in InsertCheckVouch's catch block, so the logged error names
        /// this source.
        /// </summary>
        string FileName = "CheckTaskFunction.cs";

        /// <summary>
        /// Doubles every single quote so that a value can sit inside a '...' literal in the SQL
        /// text built here; for example, a'b becomes a''b. Null passes through unchanged, and C#
        /// string concatenation then writes it as nothing, which gives ''.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public CheckTaskFunction()
        {
            string Interface_wms = api.g_System;
        }

        /// <summary>
        /// 被占用的任务信息
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="areaCode"></param>
        /// <param name="toolCode"></param>
        /// <param name="orderDate"></param>
        /// <param name="operatorCode"></param>
        /// <returns></returns>
        public string[,] GetOccupyCheckTask(string warehouseCode, string areaCode, string toolCode, string orderDate, string operatorCode, string DBNo)
        {
            string result = string.Empty;
            // Looks first for a group this operator already holds (status '1') among regular tasks
            // (billtype '0', checktype '0'). Only when none is found does control pass to
            // GetNewCheckTask. top 1 picks a single group if the operator holds several.
            string sqlStr = "select top 1  groupCode from WH_STOCK_CHECKTASK Where warehouseCode = '" + SqlText(warehouseCode) + "' and operatorcode = '" + SqlText(operatorCode) + "' and status = '1' and billtype ='0' and CheckType='0'";
            // Each optional filter is skipped only when its argument is exactly string.Empty. A
            // null argument is not equal to string.Empty, so it adds a filter on an empty code.
            if (areaCode != string.Empty)
            {
                sqlStr += " and areacode = '" + SqlText(areaCode) + "'";
            }
            if (toolCode != string.Empty)
            {
                sqlStr += " and toolcode = '" + SqlText(toolCode) + "'";
            }
            if (orderDate != string.Empty)
            {
                // DateTime.Parse reads the text with the current culture and throws
                // FormatException when it cannot read it. The date is rewritten as yyyy-MM-dd, the
                // same shape InsertCheckTask stores in orderdate.
                sqlStr += " and orderdate = '" + DateTime.Parse(orderDate).ToString("yyyy-MM-dd") + "'";
            }

            string[,] data = api._QueryData(sqlStr, DBNo);
            // "0" means a held group was found; its code is in row 1, column 0.
            if (data[0, 0] == "0")
            {
                result = data[1, 0];
                // Lists every held location of that group as storage short name, area name, tool
                // name and group code, ordered by area and then by storage.
                sqlStr = "select dbo.getstorageshortname(storagecode),dbo.getareaname(areacode,warehousecode),dbo.GetToolName(toolcode),groupcode from WH_STOCK_CHECKTASK Where warehouseCode = '" + SqlText(warehouseCode) + "' and groupCode = '" + SqlText(result) + "' and status ='1'  and CheckType='0' order by areacode,storagecode";
                string[,] data2 = api._QueryData(sqlStr, DBNo);
                if (data2[0, 0] == "0")
                {
                    // The status cell is overwritten with "A", so the caller can tell a resumed
                    // group from a newly claimed one; GetNewCheckTask keeps "0" on success.
                    data2[0, 0] = "A";
                    return data2;
                }
                else if (data2[0, 0] == "1")
                {
                    // The group code matched, but no held checktype '0' rows came back, so a new
                    // claim is tried with the same filters.
                    return GetNewCheckTask(warehouseCode, areaCode, toolCode, orderDate,operatorCode, DBNo);
                }
                else if (data2[0, 0] == "-1")
                {
                    return data2;
                }
            }
            else if (data[0, 0] == "1")
            {
                // The operator holds no group, so claiming the first open group follows.
                return GetNewCheckTask(warehouseCode, areaCode, toolCode, orderDate, operatorCode,DBNo);
            }
            else if (data[0, 0] == "-1")
            {
                return data;
            }
            // Any other status code is returned to the caller unchanged, together with its grid.
            return data;

        }

        /// <summary>
        /// 获取新的盘点任务信息
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="areaCode"></param>
        /// <param name="toolCode"></param>
        /// <param name="orderDate"></param>
        /// <param name="operatorCode"></param>
        /// <returns></returns>
        public string[,] GetNewCheckTask(string warehouseCode, string areaCode, string toolCode, string orderDate, string operatorCode, string DBNo)
        {
            string result = string.Empty;
            // Picks the first open group (status '0') of regular tasks that passes the same
            // optional filters. top 1 without an order by leaves the choice of group to the
            // database.
            string sqlStr = "select top 1  groupCode from WH_STOCK_CHECKTASK Where warehouseCode = '" + SqlText(warehouseCode) + "' and billtype = '0' and status = '0' and CheckType='0'";
            if (areaCode != string.Empty)
            {
                sqlStr += " and areacode = '" + SqlText(areaCode) + "'";
            }
            if (toolCode != string.Empty)
            {
                sqlStr += " and toolcode = '" + SqlText(toolCode) + "'";
            }
            if (orderDate != string.Empty)
            {
                sqlStr += " and orderdate = '" + DateTime.Parse(orderDate).ToString("yyyy-MM-dd") + "'";
            }
            string[,] data = api._QueryData(sqlStr, DBNo);
            if (data[0, 0] == "0")
            {
                result = data[1, 0];
                // Lists the group's open rows before the claim. On success the returned grid keeps
                // its "0" status and shows the locations as they were read.
                sqlStr = "select dbo.getstorageshortname(storagecode),dbo.getareaname(areacode,warehousecode),dbo.GetToolName(toolcode),groupcode from WH_STOCK_CHECKTASK Where warehouseCode = '" + SqlText(warehouseCode) + "' and billtype = '0' and groupCode = '" + SqlText(result) + "' and status ='0' and checktype='0' order by areacode,storagecode";
                string[,] data2 = api._QueryData(sqlStr, DBNo);
                if (data2[0, 0] == "0")
                {
                    // Claims the whole group in one statement by moving its open rows to status
                    // '1' and stamping the operator. The status = '0' condition keeps rows that
                    // are already held from being taken over.
                    sqlStr = "update WH_STOCK_CHECKTASK set status = '1',operatorcode = '" + SqlText(operatorCode) + "' where warehouseCode = '" + SqlText(warehouseCode) + "' and groupCode = '" + SqlText(result) + "' and billtype = '0'  and status = '0' and checktype='0'";
                    string[] execResult = api.ExecSQL(sqlStr, DBNo);
                    // An update that failed, or that matched no row because another operator
                    // claimed the group first, is a failure, so the claim is read back.
                    if (execResult[0] != "0" || api._QueryData("select top 1 groupcode from WH_STOCK_CHECKTASK where warehouseCode = ? and groupCode = ? and billtype = '0' and status = '1' and operatorcode = ? and checktype='0'", DBNo, warehouseCode, result, operatorCode)[0, 0] != "0")
                    {
                        // Failure reuses the listing grid, so the caller must check [0,0] before
                        // reading rows; execResult[1] carries the executor's message.
                        data2[0, 0] = "-1";
                        data2[0, 1] = "领取任务失败,请重试" + execResult[1];
                        return data2;
                    }
                    else
                        return data2;
                }
                else if (data2[0, 0] == "1")
                {
                    // No open rows are left between the two reads, so the caller gets the same "no
                    // task found, try another area or tool" text as an empty search.
                    data2[0, 0] = "1";
                    data2[0, 1] = "未找到待盘点任务,请尝试更换区域或工具";
                    return data2;
                }
                else if (data2[0, 0] == "-1")
                {
                    data2[0, 0] = "-1";
                    // The raw database error and the SQL go to the log, and the user text also
                    // gets the raw error appended.
                    api.InLog("查询盘点任务信息失败", "错误原因:" + data2[0, 1] + "\r\nsql语句:" + sqlStr, operatorCode, DBNo);
                    data2[0, 1] = "查询任务信息出错,请重试" + data2[0, 1];
                    return data2;
                }
            }
            else if (data[0, 0] == "1")
            {
                data[0, 0] = "1";
                data[0, 1] = "未找到待盘点任务,请尝试更换区域或工具";
                return data;
            }
            else if (data[0, 0] == "-1")
            {
                data[0, 0] = "-1";
                // Here the user text is replaced without the raw error; the raw error reaches only
                // the log.
                api.InLog("查询盘点任务信息失败", "错误原因:" + data[0, 1] + "\r\nsql语句:" + sqlStr, operatorCode, DBNo);
                data[0, 1] = "查询任务信息出错,请重试";
                return data;
            }
            return data;
        }

        /// <summary>
        /// 确认盘点任务
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="groupCode"></param>
        /// <returns></returns>
        public string[] ConfirmCheckTask(string warehouseCode, string groupCode,string DBNo)
        {
            string[] result = new string[2];
            // Checks that the group still has rows held in status '1' before checking its
            // progress. Any status other than "0" ends the call with a message.
            string sqlStr = "select status from WH_STOCK_CHECKTASK where warehousecode = '" + SqlText(warehouseCode) + "' and groupcode='" + SqlText(groupCode) + "' and status ='1'";
            string[,] data = api._QueryData(sqlStr, DBNo);
            if (data[0, 0] == "0")
            {
                if (data[1, 0] != "1")
                {
                    result[0] = "1";
                    result[1] = "任务状态不为已占用,无法确认";
                    return result;
                }
            }
            else if (data[0, 0] == "1")
            {
                // No row of the group is in status '1', so there is nothing to confirm.
                result[0] = "1";
                result[1] = "任务信息未找到,请检查";
                return result;
            }
            else if (data[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "校检任务信息失败,请重试" + result[1];
                return result;
            }

            // Counts held task rows whose ordercode has no line at all in wh_stock_checkvouch.
            // Lines of any status count as present, including ones voided to 'X'. count(*) always
            // returns one row, so only "0" and "-1" are expected here.
            sqlStr = " select count(*) from WH_STOCK_CHECKTASK a where warehousecode = '" + SqlText(warehouseCode) + "' and groupcode='" + SqlText(groupCode) + "' and status = '1' and  not exists (select ordercode from wh_stock_checkvouch where warehousecode = a.warehousecode and ordercode = a.ordercode)";
            data = api._QueryData(sqlStr, DBNo);
            if (data[0, 0] == "0")
            {
                // For example, 3 of 10 held locations without a line give status "1" and
                // "尚有:3条任务未盘点,请先完成".
                if (int.Parse(data[1, 0]) > 0)
                {
                    result[0] = "1";
                    result[1] = "尚有:" + data[1, 0] + "条任务未盘点,请先完成";
                    return result;
                }
            }
            else if (data[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "校检已盘点任务信息失败,请重试" + data[0, 1];
                return result;
            }
            // Every held location has at least one line. result[1] stays null, and nothing is
            // written, because ConfirmCheckTaskFinal makes the status change.
            result[0] = "0";
            return result;
        }

        /// <summary>
        /// 释放任务
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="groupCode"></param>
        /// <returns></returns>
        public string[] ReleaseCheckTask(string warehouseCode, string groupCode,string DBNo)
        {
            List<string> execList =  new List<string>();
            // Returns the group's held rows to status '0' so that GetNewCheckTask can hand them
            // out again. It also voids ('X') every line of the group whatever its status, so the
            // next claim starts from no counted lines.
            string sqlStr = "update WH_STOCK_CHECKTASK set status = '0' where warehousecode = '" + SqlText(warehouseCode) + "' and groupcode='" + SqlText(groupCode) + "' and status = '1'";
            execList.Add(sqlStr);
            sqlStr = "update wh_stock_checkvouch set status = 'X' where warehousecode = '" + SqlText(warehouseCode) + "' and groupcode='" + SqlText(groupCode) + "'";
            execList.Add(sqlStr);
            // Both statements go to ExecSQLS in one call, and its status array is returned
            // unchanged.
            string[] execResult = api.ExecSQLS(execList.ToArray(), DBNo);
            return execResult;
        }

        /// <summary>
        /// 删除盘点明细
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="orderCode"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public string[] DeleteCheckItem(string warehouseCode, string orderCode, string id, string DBNo)
        {
            // Voids one open line (status '0') by id instead of deleting it. A line that is
            // already confirmed or voided does not match, and the executor's result is returned as
            // is.
            string sqlStr = "update WH_STOCK_CHECKVOUCH set status = 'X' where warehousecode = '" + SqlText(warehouseCode) + "' and ordercode = '" + SqlText(orderCode) + "' and status = '0' and id = '" + SqlText(id) + "'";
            string[] execResult = api.ExecSQL(sqlStr, DBNo);
            return execResult;
        }

        /// <summary>
        /// 获取盘点任务信息
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="groupCode"></param>
        /// <returns></returns>
        public string[] GetCheckTaskDetail(string warehouseCode, string groupCode,string DBNo)
        {
            string[] result = new string[2];
            List<Dictionary<string, Object>> dataList = new List<Dictionary<string, object>>();
            // Joins each held task row of the group with its location master data. Database
            // functions add the owner, area names, storage short name, ERP warehouse id and
            // current owner. Rows are ordered by storage code.
            string sqlStr = "select a.ordercode,dbo.getstorageowner(a.storagecode,a.ordercode) as ownerinfo,b.areacode,a.toolcode,a.storagecode,a.palletcode,b.storagetype,isnull(b.ispiece,'') as ispiece,dbo.getAreaShortName(a.warehousecode,a.areacode) areashortname,dbo.getareaname_f(a.areacode,a.warehousecode) areaname,dbo.getstorageshortname(a.storagecode) AS storageshortname,dbo.GetStockErpWarehouseID(a.storagecode) AS stock_erp_warehouseid,dbo.getstorageowner_CheckTask(a.storagecode,a.ordercode) as nowowner from WH_STOCK_CHECKTASK a,BD_STORAGEINFO b where a.warehousecode = b.warehousecode and a.storagecode = b.storagecode and  a.warehousecode = '" + SqlText(warehouseCode) + "' and groupcode = '" + SqlText(groupCode) + "' and status ='1' order by a.storagecode";
            dataList = api.QueryDataList(sqlStr, DBNo);
            // QueryDataList puts a status entry first, so a count of 1 means no data rows or an
            // error. That entry's errNO and errMsg become the result.
            if (dataList.Count == 1)
            {
                string errNo = pf.GetDictionaryValue(dataList[0], "errNO");
                string errMsg = pf.GetDictionaryValue(dataList[0], "errMsg");
                result[0] = errNo;
                result[1] = errMsg;
                return result;
            }
            // Drops the status entry so that the JSON holds only data rows, one object per
            // dictionary, under status "0".
            dataList.RemoveAt(0);
            result[0] = "0";
            result[1] = JsonConvert.SerializeObject(dataList);
            return result;
        }

        /// <summary>
        /// 刷新库位当前货主
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="ordercode"></param>
        /// <param name="storagecode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] refreshstorageowner(string warehouseCode, string ordercode, string storagecode, string userID, string DBNo)
        {
            string[] result = new string[2];
            // Calls the getstorageowner database function once for this location and order and
            // returns its single value.
            string sqlStr = "select dbo.getstorageowner('" + SqlText(storagecode) + "','" + SqlText(ordercode) + "')";
            string[,] data = api._QueryData(sqlStr, DBNo);
            // Any status other than "0", including "no row", becomes "-1" with a fixed message,
            // and the detail is logged under userID.
            if (data[0, 0] != "0")
            {
                result[0] = "-1";
                result[1] = "获取待盘点信息失败";
                api.InLog("获取库位货主信息失败", "错误信息:" + data[0, 1] + "\r\nsql语句:" + sqlStr,userID, DBNo);
            }
            else
            {
                result[0] = "0";
                result[1] = data[1, 0];
            }
            return result;
        }

        /// <summary>
        /// 加载库位库存信息
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="groupCode"></param>
        /// <param name="storageCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] LoadStockInfo(string warehouseCode, string groupCode, string storageCode, string DBNo)
        {
            string[] result = new string[2];
            List<Dictionary<string, Object>> dataList = new List<Dictionary<string, object>>();
            // Reads the location's stock lines for storagetype '01' only. num is returned as num
            // minus tasknum; for example, 10 on hand with 4 on tasks gives 6.
            string sqlStr = "select invcode,dbo.getinvname(invcode) invname,dbo.GetUnitNameByInvCode(a.invcode) AS unitname,package,producenum,producedate,expirydate,num-tasknum num,dbo.GetInvCtrstatus(a.warehousecode,invcode) AS ctrstatus from wh_stock a,bd_storageinfo b where a.storagecode=b.storagecode and a.storagecode='"+SqlText(storageCode)+"' and a.storagetype='01'";
            dataList = api.QueryDataList(sqlStr, DBNo);
            // A count of 1 means only the status entry came back (no stock or an error), and it is
            // passed back as errNO/errMsg.
            if (dataList.Count == 1)
            {
                string errNo = pf.GetDictionaryValue(dataList[0], "errNO");
                string errMsg = pf.GetDictionaryValue(dataList[0], "errMsg");
                result[0] = errNo;
                result[1] = errMsg;
                return result;
            }
            else if(dataList.Count>2)
            {
                result[0] ="1";
                result[1] ="库存多于一条,不加载库存";
                return result;
            }
            dataList.RemoveAt(0);
            result[0] = "0";
            result[1] = JsonConvert.SerializeObject(dataList);
            return result;
        }

        /// <summary>
        /// Resolves a scanned barcode to an item code, limited to ownerCode when one is given.
        /// ownerCode must not be null, because Trim is called on it. One match gives "0", several
        /// matches give "A" with the first item code, no match gives "1", and a lookup error gives
        /// "-1" with the helper's message.
        /// </summary>
        public string[] GetCheckTaskInvcodeInfo(string warehouseCode, string ownerCode, string barCode, string DBNo)
        {
            string[] result = new string[2];
            string[,] data;
            // A blank or all-space owner code selects the lookup without an owner; both lookups
            // get an empty second argument.
            if (ownerCode.Trim().Length == 0)
            {
                data = pb.GetInvcodeByBarcode(barCode, string.Empty, DBNo);
            }
            else
            {
                data = pb.GetInvcodeByBarcode_owner(barCode, string.Empty, ownerCode, DBNo);
            }


            if (data[0, 0] == "0")
            {
                // GetLength(0) counts the status row, so 2 means exactly one match; a barcode
                // shared by three items gives 4 rows and "A".
                if (data.GetLength(0) == 2)
                {
                    result[0] = "0";
                    result[1] = data[1, 0];
                }
                else
                {
                    result[0] = "A";
                    result[1] = data[1, 0];
                }
            }
            else if (data[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "条码无对应商品编码或在单据中不存在,请检查";
            }
            else if (data[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = data[0, 1];
            }
            return result;
        }

       
        /// <summary>
        /// 确认盘点库存
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="orderCode"></param>
        /// <param name="ownerCode"></param>
        /// <param name="replaceFlag"></param>
        /// <param name="storageCode"></param>
        /// <param name="storageType"></param>
        /// <param name="palletCode"></param>
        /// <param name="invCode"></param>
        /// <param name="produceDate"></param>
        /// <param name="produceNum"></param>
        /// <param name="expiryDate"></param>
        /// <param name="num"></param>
        /// <param name="areaCode"></param>
        /// <param name="toolCode"></param>
        /// <param name="invCodeReal">用于获取商品编码</param>
        /// <param name="operatorCode"></param>
        /// <param name="groupCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] ConfirmCheckTask(string warehouseCode, string billType, string orderCode, string ownerCode, string replaceFlag, string storageCode, string storageType, string palletCode, string invCode, string produceDate, string produceNum, string expiryDate, decimal num, string areaCode, string toolCode, string invCodeReal, string operatorCode, string groupCode, string DBNo,
            string producenum_in,string producenum_Pro,string producenum_supplier, string erp_warehouseid)
        {
            // Records one counted line for a location. A zero quantity first replaces the
            // location's open lines with an empty line; open lines with an empty item code are
            // then voided, and the line is written through InsertCheckVouch, which also runs when
            // num is 0.
            string[] result = new string[2];
            string sqlStr = string.Empty;
            // A zero count voids every open line of this location and order. It then adds a line
            // with empty item, pallet and batch fields and num 0, which records the location as
            // counted with no goods.
            if (num == 0)
            {
                // The same status constant is used for lines written by InsertCheckVouch, so empty
                // lines and counted lines share one status value.
                string checkType = WmsTools.OrderStatus.ClsStatus.CheckVouckStatusNew.detailChecked;
                List<string> execList = new List<string>();
                string execSqls = string.Empty;
                sqlStr = "update WH_STOCK_CHECKVOUCH set status = 'X' where warehousecode = '" + SqlText(warehouseCode) + "' and storagecode = '" + SqlText(storageCode) + "' and ordercode = '" + SqlText(orderCode) + "' and status = '0'";
                execList.Add(sqlStr);
                execSqls += sqlStr + ";";
                // dodate and dotime take the server's current date (style 23) and time (style
                // 108); the status comes from detailChecked, not from a literal.
                sqlStr = " insert into  WH_STOCK_CHECKVOUCH(warehousecode,ownercode,ordercode,dodate,areacode,toolcode,storagecode,palletcode,barcode,invcode,producedate,expirydate,producenum,num,doman,dotime,status,groupcode,producenum_in,producenum_pro,producenum_supplier,erp_warehouseid) " +
                       " Values ('" + SqlText(warehouseCode) + "','" + SqlText(ownerCode) + "','" + SqlText(orderCode) + "',convert(varchar(10),getdate(),23),'" + SqlText(areaCode) + "','" + SqlText(toolCode) + "','" + SqlText(storageCode) + "','','','','','',''," + num + ",'" + SqlText(operatorCode) + "',convert(varchar(8),getdate(),108),'" + checkType + "','" + SqlText(groupCode) + "','','','','')";
                execList.Add(sqlStr);
                execSqls += sqlStr + ";";
                // Both statements go in one ExecSQLS call, and any status other than "0" ends the
                // call as "-1" with a fixed message and a log entry.
                result = api.ExecSQLS(execList.ToArray(), DBNo);
                if (result[0] != "0")
                {
                    result[0] = "-1";
                    result[1] = "确认无货出错,请重试";
                    api.InLog("确认无货失败", "错误信息:" + result[1] + "\r\nsql语句:" + execSqls, operatorCode, DBNo);
                    return result;
                }
            }
            // CheckZero runs on every path. Its "A" answer means open lines with an empty item
            // code exist, and they are voided here without asking, before the counted line is
            // written.
            result = CheckZero(warehouseCode, storageCode, orderCode, DBNo);
            if (result[0] == "A")
            {
                sqlStr = "update WH_STOCK_CHECKVOUCH set status = 'X' where warehousecode = '" + SqlText(warehouseCode) + "' and storagecode = '" + SqlText(storageCode) + "' and ordercode = '" + SqlText(orderCode) + "' and status = '0' and invcode = ''";
                result = api.ExecSQL(sqlStr, DBNo);
                if (result[0] != "0")
                {
                    result[0] = "-1";
                    result[1] = "删除盘空信息出错,请重试";
                    api.InLog("删除盘空信息出错", "错误信息:" + result[1] + "\r\nsql语句:" + sqlStr, operatorCode, DBNo);
                    return result;
                }
            }
            else if (result[0] == "-1")
            {
                // A query error from CheckZero ends the call; on the zero-count path, the
                // void-and-insert batch above has already run successfully by then.
                return result;
            }

            // Any other CheckZero answer, and a successful void, lead to InsertCheckVouch, and its
            // result becomes the call's result.
            return InsertCheckVouch(warehouseCode, orderCode, ownerCode, replaceFlag,  storageCode, storageType, palletCode, invCode, produceDate, produceNum, expiryDate, num, areaCode, toolCode, invCodeReal, operatorCode, groupCode, DBNo,producenum_in,producenum_Pro,producenum_supplier,erp_warehouseid);
        }

        /// <summary>
        /// Creates or resumes an on-the-spot count task for one location and returns {status, group
        /// code, order code}. A new task is inserted as already held by the caller, and the
        /// location and its stock are frozen in the same batch.
        /// </summary>
        public string[] InsertCheckTask(string warehouseCode, string storageCode, string storageType, string operatorCode, string DBNo)
        {
            // Three slots: the status first, then on success the group code and the order code; on
            // failure, slot 1 holds a message.
            string[] result = new string[3];
            string timeStr = string.Empty;
            string batchNo = string.Empty;
            string orderno = string.Empty;
            string ordercode = string.Empty;
            string groupCode = string.Empty;
            string tm = string.Empty;
            string tmno = string.Empty;
            string ordercode_back = string.Empty;

            // Looks for a task already held on this location, so that a second task is not
            // created; the first row found is reused.
            string sqlStr = "select top 1 groupcode,ordercode,operatorcode,dbo.getpname(operatorcode) from WH_STOCK_CHECKTASK where warehousecode = '" + SqlText(warehouseCode) + "' and storagecode = '" + SqlText(storageCode) + "' and status = '1'";
            string[,] data = api._QueryData(sqlStr, DBNo);
            if (data[0, 0] == "0")
            {
                // Only for storage types other than type04 and type05 must the holder be the
                // caller; for those two types, any operator gets the existing task back.
                if (storageType != WmsTools.OrderStatus.ClsStatus.StorageType.type04 && storageType != WmsTools.OrderStatus.ClsStatus.StorageType.type05)
                {
                    if (operatorCode != data[1, 2])
                    {
                        result[0] = "1";
                        result[1] = "该库位任务已被:" + data[1, 3] + "占用,请检查";
                        return result;
                    }
                }

                // The local names are swapped here: ordercode receives the group code and
                // ordercode_back receives the order code. This keeps result in the same {group,
                // order} layout that the creation path returns.
                ordercode = data[1, 0];
                ordercode_back = data[1, 1];
                result[0] = "0";
                result[1] = ordercode;
                result[2] = ordercode_back; 
                return result;
            }
            else if (data[0, 0] == "-1")
            {
                // A lookup error is reported as "1", not "-1".
                result[0] = "1";
                result[1] = "获取占用单号信息出错,请重试!";
                return result;
            }

            // Reads several values in one round trip: today's date as yyyyMMdd and as yyyy-MM-dd,
            // the five characters at positions 11 to 15 of today's highest order code in the
            // warehouse, today's highest group code, and the location's owner, tool and area. A
            // location missing from BD_STORAGEINFO gives no row.
            sqlStr = "select top 1 CONVERT(varchar(8), GETDATE(), 112),CONVERT(varchar(10), GETDATE(), 120), (select top 1 isnull((substring(ordercode,11,5)) ,'') from wh_stock_checktask where warehousecode = '" + SqlText(warehouseCode) + "' and orderdate=CONVERT(varchar(10), GETDATE(), 120) order by ordercode desc) ordercode,  (select top 1 isnull(groupcode ,'') from wh_stock_checktask where warehousecode = '" + SqlText(warehouseCode) + "' and orderdate=CONVERT(varchar(10), GETDATE(), 120) order by groupcode desc) groupno,  ownercode,toolcode,areacode   from BD_STORAGEINFO where warehousecode = '" + SqlText(warehouseCode) + "' and storageCode = '" + SqlText(storageCode) + "'";
            data = api._QueryData(sqlStr, DBNo);
            if (data[0, 0] == "0")
            {
                // timeStr comes from style 112 (yyyyMMdd). ordercode_back comes from style 120 cut
                // to 10 characters (yyyy-MM-dd) and is later stored as the orderdate.
                timeStr = data[1, 0];
                ordercode_back = data[1, 1];
                // With no order yet today the sequence starts from 00000. The characters read at
                // positions 11 to 15 line up with the suffix built below when the warehouse code
                // is two characters long.
                orderno = data[1, 2] != string.Empty ? data[1, 2] : "00000";
                // Convert.ToInt32 throws FormatException if those five characters are not digits.
                int orderInt = Convert.ToInt32(orderno);
                orderInt += 100001;
                // Adding 100001 and dropping the leading digit gives the next zero-padded
                // sequence: 00042 becomes 100043, which becomes 00043. 99999 would give 200000 and
                // wrap to 00000.
                orderno = Convert.ToString(orderInt).Substring(1, 5);
                // The order code is the warehouse code, then the server date as yyyyMMdd, then the
                // five-digit sequence.
                ordercode = warehouseCode + timeStr + orderno;

                // The group code works the same way over eight digits, taken from every task of
                // the warehouse dated today: 00000007 plus 100000001 is 100000008, and
                // Substring(1, 8) gives 00000008. An empty value starts at 00000001.
                groupCode = data[1, 3] != string.Empty ? data[1, 3] : "00000000";
                int groupInt = Convert.ToInt32(groupCode);
                groupInt += 100000001;
                tmno = Convert.ToString(groupInt).Substring(1, 8);

                List<string> execList = new List<string>();
                // Copies owner, tool and area from the location master. orderdate gets the
                // yyyy-MM-dd date held in ordercode_back. status is '1', so the task starts held;
                // billtype is '1', while the group claim queries select billtype '0'. The caller
                // is both maker and operator.
                sqlStr = "insert into WH_STOCK_CHECKTASK (warehousecode,ownercode,orderdate,ordertime,groupcode,toolcode,areacode,storagecode,status,billtype,ordercode,makercode,operatorcode)  select top 1 warehousecode ,ownercode,'" + SqlText(ordercode_back) + "',CONVERT(varchar(10),GETDATE(),24),'" + SqlText(tmno) + "',toolcode,areacode,storagecode,'1','1','" + SqlText(ordercode) + "','" + SqlText(operatorCode) + "','" + SqlText(operatorCode) + "' from BD_STORAGEINFO where warehousecode = '" + SqlText(warehouseCode) + "' and storagecode = '" + SqlText(storageCode) + "'";
                execList.Add(sqlStr);

                // Freezes the location and its stock in the same batch as the insert;
                // ReleaseCheckTaskIm clears these flags. Both updates filter by storage code only.
                sqlStr = "update BD_STORAGEINFO set freezestatus='1',freezetype='1' where storagecode='" + SqlText(storageCode) + "' ";
                execList.Add(sqlStr);

                sqlStr = "update WH_STOCK set freezestatus='1' where storagecode='" + SqlText(storageCode) + "' ";
                execList.Add(sqlStr);

                // The three statements go in one ExecSQLS call.
                string[] retult = api.ExecSQLS(execList.ToArray(), DBNo);
                // On success, the caller gets the new group code in slot 1 and the order code in
                // slot 2.
                if (retult[0] == "0")
                {
                    batchNo = tmno;
                    tm = ordercode;
                    result[0] = "0";
                    result[1] = tmno;
                    result[2] = ordercode;
                    return result;
                }
                else
                {
                    // A failed batch returns a fixed message without the executor's error.
                    result[0] = "1";
                    result[1] = "生成即时盘点任务失败,请重试";
                    return result;
                }
            }
            else if (data[0, 0] == "1")
            {
                // No row means the location is not in BD_STORAGEINFO for this warehouse.
                result[0] = "1";
                result[1] = "无可用单号信息,请检查";
                return result;
            }
            else if (data[0, 0] == "-1")
            {
                // A query error is again reported as "1" with a fixed message.
                result[0] = "1";
                result[1] = "获取单号信息出错,请重试!";
                return result;
            }
            return result;
        }

        /// <summary>
        /// 校验盘空状况
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="storageCode"></param>
        /// <param name="orderCode"></param>
        /// <returns></returns>
        public string[] CheckZero(string warehouseCode, string storageCode, string orderCode, string DBNo)
        {
            string[] result = new string[2];
            // Open (status '0') lines with an empty item code on this location and order mark it
            // as counted empty. The method returns "A" with a prompt when such lines exist, "0"
            // when there are none, and "-1" on a query error, which is logged with an empty
            // operator code.
            string sqlStr = "select id from WH_STOCK_CHECKVOUCH where warehousecode = '" + SqlText(warehouseCode) + "' and storagecode = '" + SqlText(storageCode) + "' and ordercode = '" + SqlText(orderCode) + "' and status = '0' and invcode = ''";
            string[,] data = api._QueryData(sqlStr, DBNo);
            if (data[0, 0] == "0")
            {
                result[0] = "A";
                result[1] = "该库位已经盘空,是否清除盘空信息?";
            }
            else if (data[0, 0] == "1")
            {
                result[0] = "0";
            }
            else if (data[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "校验盘空信息出错,请重试";
                api.InLog("删除盘空信息出错", "错误信息:" + data[0, 1] + "\r\nsql语句:" + sqlStr, "", DBNo);
            }
            return result;
        }

        /// <summary>
        /// Writes one counted line for a location within the open count of orderCode, after
        /// checking it against the open lines already there, and returns {"0", null} on success.
        /// Statements gathered in execList go in a single ExecSQLS call at the end, and execSqls
        /// keeps their text for the failure log.
        /// </summary>
        public string[] InsertCheckVouch(string warehouseCode, string orderCode, string ownerCode, string replaceFlag, string storageCode, string storageType, string palletCode, string invCode, string produceDate, string produceNum, string expiryDate, decimal num, string areaCode, string toolCode, string invCodeReal, string operatorCode, string groupCode, string DBNo,
            string producenum_in, string producenum_Pro, string producenum_supplier, string erp_warehouseid)
        {

            string sqlStr = string.Empty;
            string[] result = new string[2];
            List<string> execList = new List<string>();
            string execSqls = string.Empty;
            // Every line inserted here gets this status, the same one that ConfirmCheckTask uses
            // for zero-count lines.
            string checkType = WmsTools.OrderStatus.ClsStatus.CheckVouckStatusNew.detailChecked;
            try
            {
                // Rejects the line when any open line on this location and order has a different
                // owner, so that a location carries one owner per count.
                sqlStr = "select top 1 ownercode from  WH_STOCK_CHECKVOUCH where warehousecode = '" + SqlText(warehouseCode) + "' and storagecode = '" + SqlText(storageCode) + "' and ordercode = '" + SqlText(orderCode) + "' and status = '0' and ownercode<>'" + SqlText(ownerCode) + "'";
                string[,] data = api._QueryData(sqlStr, api.g_System);
                // Such a line was found: the result is status "1" with a request to delete the
                // counted lines first.
                if (data[0, 0] == "0")
                {
                    result[0] = "1";
                    result[1] = "该库位已有其他货主的盘点明细，若需要更改货主，请先删除已盘点明细";
                    return result;
                }
                else if (data[0, 0] == "-1")
                {
                    result[0] = "-1";
                    result[1] = "检测库位货主失败";
                    api.InLog("盲盘，盘点提交，检测库位货主失败", "错误信息:" + data[0, 1] + "\r\nsql语句:" + sqlStr, operatorCode, DBNo);
                    return result;
                }

                // Looks for an open line identical in item, pallet, every date and batch number,
                // ERP warehouse, owner and warehouse. isnull turns stored nulls into '', so an
                // empty argument matches a null column. The outcome chooses between adding a new
                // line, rejecting duplicates and merging into the single match.
                sqlStr = "select id from wh_stock_checkvouch where ordercode='" + SqlText(orderCode) + "' and  storagecode = '" + SqlText(storageCode) + "' and status='0' and invcode='" + SqlText(invCode) +
                         "' and  isnull(palletCode,'') = '" + SqlText(palletCode) + "' and isnull(producedate,'') = '" + SqlText(produceDate) + "' and  isnull(expirydate,'') = '" + SqlText(expiryDate) + "'   and isnull(producenum,'') = '" + SqlText(produceNum) +
                         "' and isnull(producenum_in,'')='" + SqlText(producenum_in) + "' and isnull(producenum_Pro,'')='" + SqlText(producenum_Pro) + "' and isnull(producenum_supplier,'')='" + SqlText(producenum_supplier) +
                         "' and erp_warehouseid='" + SqlText(erp_warehouseid) + "' and ownercode='" + SqlText(ownerCode) + "' and warehousecode='" + SqlText(warehouseCode) + "'";
                string[,] data2 = api._QueryData(sqlStr, DBNo);
                // Status "1" means there is no identical open line, so this becomes a new line.
                if (data2[0, 0] == "1")
                {
                    // Before inserting, a query specific to the storage type looks for open lines
                    // that the new line may not sit beside.
                    sqlStr = "select top 1 invcode from WH_STOCK_CHECKVOUCH where warehousecode = '" + SqlText(warehouseCode) + "' and storagecode = '" + SqlText(storageCode) + "' and ordercode = '" + SqlText(orderCode) + "' and status = '0' ";
                    // type01: any open line with another item, or with the same item and another
                    // date or batch number, blocks the insert, so the location holds one item and
                    // batch per count.
                    if (storageType == WmsTools.OrderStatus.ClsStatus.StorageType.type01)
                    {
                        sqlStr = sqlStr + " and ((invcode != '" + SqlText(invCode) + "') or ((invcode = '" + SqlText(invCode) + "') and (isnull(producedate,'') != '" + SqlText(produceDate) + "' or  isnull(expirydate,'') != '" + SqlText(expiryDate) + "' or  isnull(producenum,'') != '" + SqlText(produceNum) + "' or isnull(producenum_in,'') !='" + SqlText(producenum_in) + "' or isnull(producenum_Pro,'')!='" + SqlText(producenum_Pro) + "' or isnull(producenum_supplier,'')!='" + SqlText(producenum_supplier) + "')))";
                    }
                    else if (storageType == WmsTools.OrderStatus.ClsStatus.StorageType.type02)
                    {
                        // type02: the same test, limited to lines on the same pallet, so each
                        // pallet holds one item and batch.
                        sqlStr = sqlStr + " and palletCode = '" + SqlText(palletCode) + "' and ((invcode != '" + SqlText(invCode) + "') or ((invcode = '" + SqlText(invCode) + "') and (isnull(producedate,'') != '" + SqlText(produceDate) + "' or  isnull(expirydate,'') != '" + SqlText(expiryDate) + "' or  isnull(producenum,'') != '" + SqlText(produceNum) + "' or isnull(producenum_in,'') !='" + SqlText(producenum_in) + "' or isnull(producenum_Pro,'')!='" + SqlText(producenum_Pro) + "' or isnull(producenum_supplier,'')!='" + SqlText(producenum_supplier) + "')))";
                    }
                    else if (storageType == WmsTools.OrderStatus.ClsStatus.StorageType.type04)
                    {
                        // type04: different items may share the location, but the same item with
                        // another date or batch number is blocked.
                        sqlStr = sqlStr + " and ((invcode = '" + SqlText(invCode) + "') and (isnull(producedate,'') != '" + SqlText(produceDate) + "' or  isnull(expirydate,'') != '" + SqlText(expiryDate) + "' or  isnull(producenum,'') != '" + SqlText(produceNum) + "' or isnull(producenum_in,'')!='" + SqlText(producenum_in) + "' or isnull(producenum_Pro,'')!='" + SqlText(producenum_Pro) + "' or isnull(producenum_supplier,'')!='" + SqlText(producenum_supplier) + "'))";
                    }

                    // type05 skips the conflict query. Any other storage type runs the base query
                    // unchanged, so any open line on the location blocks the insert with an empty
                    // message.
                    if (storageType == WmsTools.OrderStatus.ClsStatus.StorageType.type05)
                    {
                        //首检不判断已盘点的商品
                    }
                    else
                    {
                        string[,] data3 = api._QueryData(sqlStr, api.g_System);
                        // A hit means a conflicting open line exists, and the message is chosen by
                        // storage type.
                        if (data3[0, 0] == "0")
                        {
                            string errMsg = string.Empty;
                            if (storageType == WmsTools.OrderStatus.ClsStatus.StorageType.type01)
                            {
                                errMsg = "该库位已存在盘点明细,不能提交";
                            }
                            else if (storageType == WmsTools.OrderStatus.ClsStatus.StorageType.type02)
                            {
                                errMsg = "该库位该托盘存在盘点明细,不能提交";
                            }
                            else if (storageType == WmsTools.OrderStatus.ClsStatus.StorageType.type04)
                            {
                                errMsg = "该库位存在该商品的其他批号效期或ERP仓库的盘点明细,不能提交";
                            }

                            result[0] = "1";
                            result[1] = errMsg;
                            return result;
                        }
                        else if (data3[0, 0] == "-1")
                        {
                            // A query error in the conflict check is logged with its SQL and
                            // returned as "-1".
                            result[0] = "-1";
                            result[1] = "校验盘点明细出错,请重试";
                            api.InLog("盘点写入盘点明细，校验盘点信息失败", "错误信息:" + data3[0, 1] + "\r\nsql语句:" + sqlStr, operatorCode, DBNo);
                            return result;
                        }
                    }

                    // The new line stores invCodeReal in both barcode and invcode, and num is
                    // written as a bare number.
                    sqlStr = " insert into  WH_STOCK_CHECKVOUCH(warehousecode,ownercode,ordercode,dodate,areacode,toolcode,storagecode,palletcode,barcode,invcode,producedate,expirydate,producenum,num,doman,dotime,status,groupcode,producenum_in,producenum_pro,producenum_supplier,erp_warehouseid) " +
                       " Values ('" + SqlText(warehouseCode) + "','" + SqlText(ownerCode) + "','" + SqlText(orderCode) + "',convert(varchar(10),getdate(),23),'" + SqlText(areaCode) + "','" + SqlText(toolCode) + "','" + SqlText(storageCode) + "','" + SqlText(palletCode) + "','" + SqlText(invCodeReal) + "','" + SqlText(invCodeReal) + "','" + SqlText(produceDate) + "','" + SqlText(expiryDate) + "','" + SqlText(produceNum) + "'," + num + ",'" + SqlText(operatorCode) + "',convert(varchar(8),getdate(),108),'" + checkType + "','" + SqlText(groupCode) + "','"+SqlText(producenum_in)+"','"+SqlText(producenum_Pro)+"','"+SqlText(producenum_supplier)+"','"+SqlText(erp_warehouseid)+"')";

                    execList.Add(sqlStr);
                    execSqls += sqlStr + ";";
                }
                else if (data2[0, 0] == "-1")
                {
                    // A query error in the identical-line search is logged with its SQL and
                    // returned as "-1".
                    result[0] = "-1";
                    result[1] = "校验盘点明细出错";
                    api.InLog("盘点写入盘点明细，检测本次盘点提交是新增还是修改失败", "错误信息:" + data2[0, 1] + "\r\nsql语句:" + sqlStr, operatorCode, DBNo);
                    return result;
                }
                else if (data2.GetLongLength(0) > 2L)
                {
                    // GetLongLength(0) counts the status row, so more than 2 means at least two
                    // identical open lines, and merging into one of them would be ambiguous.
                    result[0] = "1";
                    result[1] = "该单品相同批号效期的盘点明细多于一条,请检查";
                    return result;
                }
                else
                {
                    // Exactly one identical line: with replaceFlag "0" it is voided and a new line
                    // with the new quantity is inserted; any other flag adds the new quantity to
                    // it.
                    string vouchID = data2[1, 0];
                    if (replaceFlag == "0")
                    {
                        // The old line is voided rather than updated, so it stays in the table
                        // with status 'X'.
                        sqlStr = "update WH_STOCK_CHECKVOUCH set status = 'X' where id=" + vouchID;
                        execList.Add(sqlStr);
                        execSqls += sqlStr + ";";

                        sqlStr = " insert into  WH_STOCK_CHECKVOUCH(warehousecode,ownercode,ordercode,dodate,areacode,toolcode,storagecode,palletcode,barcode,invcode,producedate,expirydate,producenum,num,doman,dotime,status,groupcode,producenum_in,producenum_pro,producenum_supplier,erp_warehouseid) " +
                      " Values ('" + SqlText(warehouseCode) + "','" + SqlText(ownerCode) + "','" + SqlText(orderCode) + "',convert(varchar(10),getdate(),23),'" + SqlText(areaCode) + "','" + SqlText(toolCode) + "','" + SqlText(storageCode) + "','" + SqlText(palletCode) + "','" + SqlText(invCodeReal) + "','" + SqlText(invCodeReal) + "','" + SqlText(produceDate) + "','" + SqlText(expiryDate) + "','" + SqlText(produceNum) + "'," + num + ",'" + SqlText(operatorCode) + "',convert(varchar(8),getdate(),108),'" + checkType + "','" + SqlText(groupCode) + "','" + SqlText(producenum_in) + "','" + SqlText(producenum_Pro) + "','" + SqlText(producenum_supplier) + "','" + SqlText(erp_warehouseid) + "')";
                        execList.Add(sqlStr);
                        execSqls += sqlStr + ";";
                    }
                    else
                    {
                        // isnull(num,0) treats a missing quantity as 0; an existing 5 plus num 3
                        // stores 8.
                        sqlStr = "update WH_STOCK_CHECKVOUCH set num = isnull(num,0) + " + num + " where   id = " + vouchID;
                        execList.Add(sqlStr);
                        execSqls += sqlStr + ";";
                    }
                }
                // Nothing has been written before this call, so any rejection above leaves the
                // tables unchanged.
                string[] execResult = api.ExecSQLS(execList.ToArray(), DBNo);
                if (execResult[0] != "0")
                {
                    result[0] = "-1";
                    result[1] = "提交盘点信息出错,请重试";
                    api.InLog("提交盘点信息出错", "错误信息:" + execResult[1] + "\r\nsql语句:" + execSqls, operatorCode, DBNo);
                    return result;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with the source location from getErrorRowNow and the
                // last SQL text built, and reported as "-1".
                result[0] = "-1";
                result[1] = "提交盘点信息出错,请重试";
                api.InLog("确认差异失败", ht.getErrorRowNow(ex.StackTrace,FileName) + "\r\n 错误信息:" + ex.Message + " \r\n sql语句:" + sqlStr, operatorCode, DBNo);
                return result;
            }
            // Success returns "0" with a null message.
            result[0] = "0";
            return result;
        }

        public string[] ConfirmCheckTaskFinal(string warehouseCode, string groupCode, string DBNo)
        {
            List<string> execList = new List<string>();
            string[] result = new string[2];
            // Confirms the group's open lines (status '0' to '1'); only lines that carry the group
            // code and whose order belongs to one of the group's tasks are affected. It then moves
            // the held tasks from '1' to '2'. It does not check that every location has a line;
            // the group-level ConfirmCheckTask does that.
            string sqlStr = "update WH_STOCK_CHECKVOUCH set status = '1' where warehousecode = '" + SqlText(warehouseCode) + "' and ordercode in (select ordercode from WH_STOCK_CHECKTASK where warehousecode = WH_STOCK_CHECKVOUCH.warehousecode and groupcode='" + SqlText(groupCode) + "') and status = '0' and groupcode ='" + SqlText(groupCode) + "'";
            execList.Add(sqlStr);
            sqlStr = "update WH_STOCK_CHECKTASK set status = '2' where warehousecode = '" + SqlText(warehouseCode) + "' and groupcode='" + SqlText(groupCode) + "' and status = '1'";
            execList.Add(sqlStr);

            // Both updates go in one ExecSQLS call.
            string[] execResult = api.ExecSQLS(execList.ToArray(), DBNo);
            if (execResult[0] == "0")
            {
                result[0] = "0";
                result[1] = "确认成功";
                return result;
            }
            // A failure returns "1", not "-1", with the executor's message appended.
            result[0] = "1";
            result[1] = "确认失败,请重试!" + execResult[1];
            return result;
        }

        /// <summary>
        /// 释放即时盘点
        /// </summary>
        /// <param name="storageCode"></param>
        /// <param name="operatorCode"></param>
        /// <returns></returns>
        public string[] ReleaseCheckTaskIm(string warehouseCode, string storageCode, string operatorCode,string DBNo)
        {
            string[] result = new string[2];
            // An empty storage code is rejected before any query, because every lookup here is by
            // location.
            if (storageCode == string.Empty)
            {
                result[0] = "1";
                result[1] = "盘点库位不能为空,请检查";
                return result;
            }

            // Finds a task held on this location, with no warehouse filter, along with the
            // holder's user name; only the holder may cancel it.
            string sqlStr = "select top 1 ordercode,operatorcode,dbo.getusername(operatorcode) from WH_STOCK_CHECKTASK where storagecode = '" + SqlText(storageCode) + "' and status = '1'";
            string[,] data = api._QueryData(sqlStr, DBNo);
            if (data[0, 0] == "0")
            {
                if (operatorCode == data[1, 1]) //判断任务领用人与当前操作人是否一致
                {
                    string ordercode = data[1, 0];
                    // Any row of the same order in status '3' blocks cancellation.
                    string sqlStr2 = "select ordercode from wh_stock_checktask where  ordercode='" + SqlText(ordercode) + "' and status ='3'";
                    string[,] data2 = api._QueryData(sqlStr2, DBNo);
                    if (data2[0, 0] == "0")
                    {
                        result[0] = "1";
                        result[1] = "该盘点任务已完成，不能取消";
                        return result;
                    }
                    else if (data2[0, 0] == "1")//没有做实时提交
                    {
                        // Cancellation removes the order's bills, differences, order-code record
                        // and count lines, unfreezes the stock and the location, deletes the task
                        // and appends an operation-log statement, all in one ExecSQLS call.
                        List<string> execList = new List<string>();
                        sqlStr = "delete from wh_stock_checkbill_b where ordercode ='" + SqlText(ordercode) + "'";
                        execList.Add(sqlStr);

                        sqlStr = "delete from wh_stock_checkbill_h where warehousecode = '" + SqlText(warehouseCode) + "' and   ordercode ='" + SqlText(ordercode) + "'";
                        execList.Add(sqlStr);

                        sqlStr = "delete from wh_stock_checkdifference where warehousecode = '" + SqlText(warehouseCode) + "' and  ordercode ='" + SqlText(ordercode) + "'";
                        execList.Add(sqlStr);

                        sqlStr = "delete from wh_stockcheck_ordercode where warehousecode = '" + SqlText(warehouseCode) + "' and  ordercode = '" + SqlText(ordercode) + "'";
                        execList.Add(sqlStr);

                        sqlStr = "delete from wh_stock_checkvouch where warehousecode = '" + SqlText(warehouseCode) + "' and  ordercode = '" + SqlText(ordercode) + "'";
                        execList.Add(sqlStr);

                        // Both unfreeze updates find their locations through wh_stock_checktask,
                        // so they sit before the task rows are deleted; after that delete, their
                        // subqueries would match nothing.
                        sqlStr = "update wh_stock set freezestatus ='0' where warehousecode = '" + SqlText(warehouseCode) + "' and  storagecode in( select storagecode from wh_stock_checktask  where ordercode = '" + SqlText(ordercode) + "')";
                        execList.Add(sqlStr);

                        sqlStr = "update bd_storageinfo set freezestatus ='0',freezetype ='',freezeoperator='' where warehousecode = '" + SqlText(warehouseCode) + "' and   storagecode in( select storagecode from wh_stock_checktask  where ordercode = '" + SqlText(ordercode) + "')";
                        execList.Add(sqlStr);

                        sqlStr = "delete from wh_stock_checktask where warehousecode = '" + SqlText(warehouseCode) + "' and  ordercode = '" + SqlText(ordercode) + "'";
                        execList.Add(sqlStr);

                        // The operation record is SQL text from ht placed in the same batch, so it
                        // runs in the same ExecSQLS call as the cancellation.
                        sqlStr = ht.GetOrderOpationSQL(ordercode, "即时盘点", "释放盘点", operatorCode, warehouseCode);
                        execList.Add(sqlStr);

                        string[] execResult = api.ExecSQLS(execList.ToArray(), DBNo);
                        if (execResult[0] != "0")
                        {
                            // The executor's status code is passed through with a fixed message.
                            result[0] = execResult[0];
                            result[1] = "取消盘点信息出错,请重试";
                            return result;
                        }
                        result[0] = "0";
                        result[1] = "操作成功";
                        return result;
                    }
                    else if (data2[0, 0] == "-1")
                    {
                        // A query error on the status check returns "-1" without the database
                        // message.
                        result[0] = "-1";
                        result[1] = "取消失败,查询盘点任务状态出错:";
                        return result;
                    }
                }
                else
                {
                    // The location is held by someone else, so that holder's name is shown.
                    result[0] = "1";
                    result[1] = "该库位任务已被:"+ data[1,2] +"占用,请检查";
                    return result;
                }
            }
            else if (data[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "获取占用单号信息出错,请重试!";
                return result;
            }
            // When no held task exists on the location, no branch above matches and both entries
            // of result come back null.
            return result;
        }

        /// <summary>
        /// 即时盘点提交
        /// </summary>
        /// <param name="storageCode"></param>
        /// <param name="operatorCode"></param>
        /// <returns></returns>
        public string[] ConfirmCheckTaskImFinal(string warehouseCode, string orderCode, string storageCode, string operatorCode,string DBNo)
        {
            string[] result = new string[2];
            // The same empty-location guard as in ReleaseCheckTaskIm.
            if (storageCode == string.Empty)
            {
                result[0] = "1";
                result[1] = "盘点库位不能为空,请检查";
                return result;
            }

            // Finds the task held on this location, again without a warehouse filter.
            string sqlStr = "select top 1 groupcode,ordercode,operatorcode,dbo.getusername(operatorCode) from WH_STOCK_CHECKTASK where storagecode = '" + SqlText(storageCode) + "' and status = '1' ";
            string[,] data = api._QueryData(sqlStr, DBNo);
            if (data[0, 0] == "0")
            {
                if (operatorCode != data[1, 2])//判断任务确认人与当前操作人是否一致
                {
                    result[0] = "1";
                    result[1] = "该库位任务已被:" + data[1, 3] + "占用,请检查";
                    return result;
                }

                string groupCode = data[1, 0];
                // The task's own order code replaces the orderCode argument, so the stored order
                // drives the rest of the call.
                orderCode = data[1, 1];
                // At least one open line must exist; "1" stops the call here, and other statuses
                // go on to the updates.
                sqlStr = "select top 1 ordercode from wh_stock_checkvouch where ordercode = '" + SqlText(orderCode) + "' and status = '0'";
                string[,] data2 = api._QueryData(sqlStr, DBNo);
                if (data2[0, 0].Equals("1"))
                {
                    result[0] = "1";
                    result[1] = "没有盘点明细，请先进行盘点";
                    return result;
                }


                // Confirms the open lines and closes the task ('1' to '2') in one ExecSQLS call;
                // the freeze flags set by InsertCheckTask are left as they are.
                List<string> execList = new List<string>();
                sqlStr = "update WH_STOCK_CHECKVOUCH set status = '1' where ordercode = '" + SqlText(orderCode) + "' and status = '0'";
                execList.Add(sqlStr);
                sqlStr = "update wh_stock_checktask set status ='2'  where ordercode = '" + SqlText(orderCode) + "' and status = '1'";
                execList.Add(sqlStr);

                // The operation record for completion goes in the same batch.
                sqlStr = ht.GetOrderOpationSQL(orderCode, "即时盘点", "盘点完成", operatorCode, warehouseCode);
                execList.Add(sqlStr);

                string[] execResult = api.ExecSQLS(execList.ToArray(), DBNo);
                if (execResult[0] != "0")
                {
                    // A failure passes through the executor's status and appends its message.
                    result[0] = execResult[0];
                    result[1] = "提交盘点信息出错,请重试" + execResult[1];
                    return result;
                }
                result[0] = "0";
                result[1] = "操作成功";
                return result;

            }
            else if (data[0, 0] == "1")
            {
                // No held task is on the location.
                result[0] = "1";
                result[1] = "没有待确认的盘点任务,请检查!";
                return result;
            }
            else if (data[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "获取占用单号信息出错,请重试!";
                return result;
            }

            return result;
        }

        /// <summary>
        /// 被占用的任务信息
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="areaCode"></param>
        /// <param name="toolCode"></param>
        /// <param name="orderDate"></param>
        /// <param name="operatorCode"></param>
        /// <returns></returns>
        public string[,] GetOccupyCheckTask_Bom(string warehouseCode, string areaCode, string toolCode, string orderDate, string operatorCode, string DBNo)
        {
            string result = string.Empty;
            // The same resume-or-claim flow as GetOccupyCheckTask, over WH_STOCK_CHECKTASK_bom
            // with no checktype filter. The listing below returns the raw storagecode in its first
            // column.
            string sqlStr = "select top 1  groupCode from WH_STOCK_CHECKTASK_bom Where warehouseCode = '" + SqlText(warehouseCode) + "' and operatorcode = '" + SqlText(operatorCode) + "' and status = '1' and billtype ='0' ";
            if (areaCode != string.Empty)
            {
                sqlStr += " and areacode = '" + SqlText(areaCode) + "'";
            }
            if (toolCode != string.Empty)
            {
                sqlStr += " and toolcode = '" + SqlText(toolCode) + "'";
            }
            if (orderDate != string.Empty)
            {
                sqlStr += " and orderdate = '" + DateTime.Parse(orderDate).ToString("yyyy-MM-dd") + "'";
            }

            string[,] data = api._QueryData(sqlStr, DBNo);
            if (data[0, 0] == "0")
            {
                result = data[1, 0];
                sqlStr = "select storagecode,dbo.getareaname(areacode,warehousecode),dbo.GetToolName(toolcode),groupcode from WH_STOCK_CHECKTASK_bom Where warehouseCode = '" + SqlText(warehouseCode) + "' and groupCode = '" + SqlText(result) + "' and status ='1' order by areacode,storagecode";
                string[,] data2 = api._QueryData(sqlStr, DBNo);
                if (data2[0, 0] == "0")
                {
                    // A resumed group is marked "A", as in GetOccupyCheckTask.
                    data2[0, 0] = "A";
                    return data2;
                }
                else if (data2[0, 0] == "1")
                {
                    return GetNewCheckTask(warehouseCode, areaCode, toolCode, orderDate, operatorCode, DBNo);
                }
                else if (data2[0, 0] == "-1")
                {
                    return data2;
                }
            }
            else if (data[0, 0] == "1")
            {
                // No held bom group, so one is claimed through GetNewCheckTask_Bom.
                return GetNewCheckTask_Bom(warehouseCode, areaCode, toolCode, orderDate, operatorCode, DBNo);
            }
            else if (data[0, 0] == "-1")
            {
                return data;
            }
            return data;

        }

        /// <summary>
        /// 获取新的盘点任务信息
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="areaCode"></param>
        /// <param name="toolCode"></param>
        /// <param name="orderDate"></param>
        /// <param name="operatorCode"></param>
        /// <returns></returns>
        public string[,] GetNewCheckTask_Bom(string warehouseCode, string areaCode, string toolCode, string orderDate, string operatorCode, string DBNo)
        {
            string result = string.Empty;
            // Mirrors GetNewCheckTask on the bom table without checktype, returning raw storage
            // codes. Errors here are not logged, only returned with the raw message appended.
            string sqlStr = "select top 1  groupCode from WH_STOCK_CHECKTASK_bom Where warehouseCode = '" + SqlText(warehouseCode) + "' and billtype = '0' and status = '0'";
            if (areaCode != string.Empty)
            {
                sqlStr += " and areacode = '" + SqlText(areaCode) + "'";
            }
            if (toolCode != string.Empty)
            {
                sqlStr += " and toolcode = '" + SqlText(toolCode) + "'";
            }
            if (orderDate != string.Empty)
            {
                sqlStr += " and orderdate = '" + DateTime.Parse(orderDate).ToString("yyyy-MM-dd") + "'";
            }
            string[,] data = api._QueryData(sqlStr, DBNo);
            if (data[0, 0] == "0")
            {
                result = data[1, 0];
                sqlStr = "select storagecode,dbo.getareaname(areacode,warehousecode),dbo.GetToolName(toolcode),groupcode from WH_STOCK_CHECKTASK_bom Where warehouseCode = '" + SqlText(warehouseCode) + "' and billtype = '0' and groupCode = '" + SqlText(result) + "' and status ='0' order by areacode,storagecode";
                string[,] data2 = api._QueryData(sqlStr, DBNo);
                if (data2[0, 0] == "0")
                {
                    // The claim and the read-back work as in GetNewCheckTask: the update only
                    // takes rows still in status '0', and the parameterised read-back must find
                    // the group held by this operator.
                    sqlStr = "update WH_STOCK_CHECKTASK_bom set status = '1',operatorcode = '" + SqlText(operatorCode) + "' where warehouseCode = '" + SqlText(warehouseCode) + "' and groupCode = '" + SqlText(result) + "' and billtype = '0'  and status = '0'";
                    string[] execResult = api.ExecSQL(sqlStr,DBNo);
                    if (execResult[0] != "0" || api._QueryData("select top 1 groupcode from WH_STOCK_CHECKTASK_bom where warehouseCode = ? and groupCode = ? and billtype = '0' and status = '1' and operatorcode = ?", DBNo, warehouseCode, result, operatorCode)[0, 0] != "0")
                    {
                        data2[0, 0] = "-1";
                        data2[0, 1] = "领取任务失败,请重试" + execResult[1];
                        return data2;
                    }
                    else
                        return data2;
                }
                else if (data2[0, 0] == "1")
                {
                    // No open rows are left between the two reads, so the "no task found" text is
                    // returned.
                    data2[0, 0] = "1";
                    data2[0, 1] = "未找到待盘点任务,请尝试更换区域或工具";
                    return data2;
                }
                else if (data2[0, 0] == "-1")
                {
                    data2[0, 0] = "-1";
                    data2[0, 1] = "查询任务信息出错,请重试" + data2[0, 1];
                    return data2;
                }
            }
            else if (data[0, 0] == "1")
            {
                data[0, 0] = "1";
                data[0, 1] = "未找到待盘点任务,请尝试更换区域或工具";
                return data;
            }
            else if (data[0, 0] == "-1")
            {
                data[0, 0] = "-1";
                data[0, 1] = "查询任务信息出错,请重试" + data[0, 1];
                return data;
            }
            return data;
        }

        /// <summary>
        /// 释放任务
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="groupCode"></param>
        /// <returns></returns>
        public string[] ReleaseCheckTask_Bom(string warehouseCode, string groupCode, string DBNo)
        {
            List<string> execList = new List<string>();
            // Releasing a bom group only returns its held rows to status '0'; its count lines keep
            // their status.
            string sqlStr = "update WH_STOCK_CHECKTASK_bom set status = '0' where warehousecode = '" + SqlText(warehouseCode) + "' and groupcode='" + SqlText(groupCode) + "' and status = '1'";
            execList.Add(sqlStr);
            string[] execResult = api.ExecSQLS(execList.ToArray(),DBNo);
            return execResult;
        }

        /// <summary>
        /// 获取盘点任务信息
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="groupCode"></param>
        /// <returns></returns>
        public string[] GetCheckTaskDetail_Bom(string warehouseCode, string groupCode,string DBNo)
        {
            string[] result = new string[2];
            List<Dictionary<string, Object>> dataList = new List<Dictionary<string, object>>();
            // Like GetCheckTaskDetail, but reads the bom task table and returns the task's own
            // invcode, ERP warehouse id and owner code in place of the computed short name, ERP
            // warehouse and current-owner columns.
            string sqlStr = "select a.ordercode,dbo.getstorageowner(a.storagecode,a.ordercode) as ownerinfo,b.areacode,a.toolcode,a.storagecode,a.palletcode,b.storagetype,isnull(b.ispiece,'') as ispiece,dbo.getAreaShortName(a.warehousecode,a.areacode) areashortname,dbo.getareaname_f(a.areacode,a.warehousecode) areaname,invcode,a.erp_warehouseid,a.ownercode from WH_STOCK_CHECKTASK_Bom a,BD_STORAGEINFO b where a.warehousecode = b.warehousecode and a.storagecode = b.storagecode and  a.warehousecode = '" + SqlText(warehouseCode) + "' and groupcode = '" + SqlText(groupCode) + "' and status ='1' order by a.storagecode";
            dataList = api.QueryDataList(sqlStr, DBNo);
            // A count of 1 means only the status entry came back, and its errNO/errMsg are passed
            // on.
            if (dataList.Count == 1)
            {
                string errNo = pf.GetDictionaryValue(dataList[0], "errNO");
                string errMsg = pf.GetDictionaryValue(dataList[0], "errMsg");
                result[0] = errNo;
                result[1] = errMsg;
                return result;
            }
            dataList.RemoveAt(0);
            result[0] = "0";
            result[1] = JsonConvert.SerializeObject(dataList);
            return result;
        }

        /// <summary>
        /// 被占用的任务信息
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="areaCode"></param>
        /// <param name="toolCode"></param>
        /// <param name="orderDate"></param>
        /// <param name="operatorCode"></param>
        /// <returns></returns>
        public string[,] GetOccupyCheckTask_Open(string warehouseCode, string areaCode, string toolCode, string orderDate, string operatorCode, string DBNo)
        {
            string result = string.Empty;
            // Resume-or-claim for tasks with checktype '1'. Failures here are logged with their
            // SQL, and the user gets a fixed message.
            string sqlStr = "select top 1  groupCode from WH_STOCK_CHECKTASK Where warehouseCode = '" + SqlText(warehouseCode) + "' and operatorcode = '" + SqlText(operatorCode) + "' and status = '1' and billtype ='0' and checktype='1' ";
            if (areaCode != string.Empty)
            {
                sqlStr += " and areacode = '" + SqlText(areaCode) + "'";
            }
            if (toolCode != string.Empty)
            {
                sqlStr += " and toolcode = '" + SqlText(toolCode) + "'";
            }
            if (orderDate != string.Empty)
            {
                sqlStr += " and orderdate = '" + DateTime.Parse(orderDate).ToString("yyyy-MM-dd") + "'";
            }

            string[,] data = api._QueryData(sqlStr, DBNo);
            if (data[0, 0] == "0")
            {
                result = data[1, 0];
                // This listing filters by group and status only and returns the raw storagecode
                // first.
                sqlStr = "select storagecode,dbo.getareaname(areacode,warehousecode),dbo.GetToolName(toolcode),groupcode from WH_STOCK_CHECKTASK Where warehouseCode = '" + SqlText(warehouseCode) + "' and groupCode = '" + SqlText(result) + "' and status ='1' order by areacode,storagecode";
                string[,] data2 = api._QueryData(sqlStr, DBNo);
                if (data2[0, 0] == "0")
                {
                    // A resumed group is marked "A", as in the other resume flows.
                    data2[0, 0] = "A";
                    return data2;
                }
                else if (data2[0, 0] == "1")
                {
                    return GetNewCheckTask_Open(warehouseCode, areaCode, toolCode, orderDate, operatorCode, DBNo);
                }
                else if (data2[0, 0] == "-1")
                {
                    // The raw error goes only to the log; the user gets a fixed text.
                    data2[0, 0] = "-1";
                    api.InLog("PDA获取明盘任务失败", "错误信息:" + data2[0 , 1] + "\r\n:sql语句:" + sqlStr, operatorCode, DBNo);
                    data2[0, 1] = "获取盘点任务失败";
                    return data2;
                }
            }
            else if (data[0, 0] == "1")
            {
                // No held group, so a checktype '1' group is claimed.
                return GetNewCheckTask_Open(warehouseCode, areaCode, toolCode, orderDate, operatorCode, DBNo);
            }
            else if (data[0, 0] == "-1")
            {
                data[0, 0] = "-1";
                api.InLog("PDA获取明盘任务失败", "错误信息:" + data[0, 1] + "\r\n:sql语句:" + sqlStr, operatorCode, DBNo);
                data[0, 1] = "获取盘点任务失败";
                return data;
            }
            return data;

        }

        /// <summary>
        /// 获取新的盘点任务信息
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="areaCode"></param>
        /// <param name="toolCode"></param>
        /// <param name="orderDate"></param>
        /// <param name="operatorCode"></param>
        /// <returns></returns>
        public string[,] GetNewCheckTask_Open(string warehouseCode, string areaCode, string toolCode, string orderDate, string operatorCode, string DBNo)
        {
            string result = string.Empty;
            // Claims checktype '1' groups the same way GetNewCheckTask claims checktype '0'
            // groups, returning storage short names.
            string sqlStr = "select top 1  groupCode from WH_STOCK_CHECKTASK Where warehouseCode = '" + SqlText(warehouseCode) + "' and billtype = '0' and status = '0' and checktype='1'";
            if (areaCode != string.Empty)
            {
                sqlStr += " and areacode = '" + SqlText(areaCode) + "'";
            }
            if (toolCode != string.Empty)
            {
                sqlStr += " and toolcode = '" + SqlText(toolCode) + "'";
            }
            if (orderDate != string.Empty)
            {
                sqlStr += " and orderdate = '" + DateTime.Parse(orderDate).ToString("yyyy-MM-dd") + "'";
            }
            string[,] data = api._QueryData(sqlStr, DBNo);
            if (data[0, 0] == "0")
            {
                result = data[1, 0];
                sqlStr = "select dbo.getstorageshortname(storagecode),dbo.getareaname(areacode,warehousecode),dbo.GetToolName(toolcode),groupcode from WH_STOCK_CHECKTASK Where warehouseCode = '" + SqlText(warehouseCode) + "' and billtype = '0' and groupCode = '" + SqlText(result) + "' and status ='0' and checktype='1' order by areacode,storagecode";
                string[,] data2 = api._QueryData(sqlStr, DBNo);
                if (data2[0, 0] == "0")
                {
                    // The update only takes rows still in status '0' with checktype '1', and the
                    // read-back below also requires checktype '1' and this operator.
                    sqlStr = "update WH_STOCK_CHECKTASK set status = '1',operatorcode = '" + SqlText(operatorCode) + "' where warehouseCode = '" + SqlText(warehouseCode) + "' and groupCode = '" + SqlText(result) + "' and billtype = '0'  and status = '0'  and checktype='1'";
                    string[] execResult = api.ExecSQL(sqlStr,DBNo);
                    if (execResult[0] != "0" || api._QueryData("select top 1 groupcode from WH_STOCK_CHECKTASK where warehouseCode = ? and groupCode = ? and billtype = '0' and status = '1' and operatorcode = ? and checktype='1'", DBNo, warehouseCode, result, operatorCode)[0, 0] != "0")
                    {
                        data2[0, 0] = "-1";
                        data2[0, 1] = "领取任务失败,请重试" + execResult[1];
                        return data2;
                    }
                    else
                        return data2;
                }
                else if (data2[0, 0] == "1")
                {
                    data2[0, 0] = "1";
                    data2[0, 1] = "未找到待盘点任务,请尝试更换区域或工具";
                    return data2;
                }
                else if (data2[0, 0] == "-1")
                {
                    data2[0, 0] = "-1";
                    // The query error is logged with its SQL and also appended to the user text.
                    api.InLog("查询盘点任务信息失败", "错误原因:" + data2[0, 1] + "\r\nsql语句:" + sqlStr, operatorCode, DBNo);
                    data2[0, 1] = "查询任务信息出错,请重试" + data2[0, 1];
                    return data2;
                }
            }
            else if (data[0, 0] == "1")
            {
                data[0, 0] = "1";
                data[0, 1] = "未找到待盘点任务,请尝试更换区域或工具";
                return data;
            }
            else if (data[0, 0] == "-1")
            {
                data[0, 0] = "-1";
                api.InLog("查询盘点任务信息失败", "错误原因:" + data[0, 1] + "\r\nsql语句:" + sqlStr, operatorCode, DBNo);
                data[0, 1] = "查询任务信息出错,请重试" + data[0, 1];
                return data;
            }
            return data;
        }

        /// <summary>
        /// 释放任务
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="groupCode"></param>
        /// <returns></returns>
        public string[] ReleaseCheckTask_Open(string warehouseCode, string groupCode, string DBNo)
        {
            List<string> execList = new List<string>();
            // Only held rows go back to status '0'; unlike ReleaseCheckTask, this does not void
            // the group's count lines.
            string sqlStr = "update WH_STOCK_CHECKTASK set status = '0' where warehousecode = '" + SqlText(warehouseCode) + "' and groupcode='" + SqlText(groupCode) + "' and status = '1'";
            execList.Add(sqlStr);
            string[] execResult = api.ExecSQLS(execList.ToArray(), DBNo);
            return execResult;
        }

        /// <summary>
        /// 获取盘点任务信息
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="groupCode"></param>
        /// <returns></returns>
        public string[] GetCheckTaskDetail_Open(string warehouseCode, string groupCode, string DBNo)
        {
            string[] result = new string[2];
            List<Dictionary<string, Object>> dataList = new List<Dictionary<string, object>>();
            // Same shape as GetCheckTaskDetail_Bom, but over WH_STOCK_CHECKTASK limited to
            // checktype '1'.
            string sqlStr = "select a.ordercode,dbo.getstorageowner(a.storagecode,a.ordercode) as ownerinfo,b.areacode,a.toolcode,a.storagecode,a.palletcode,b.storagetype,isnull(b.ispiece,'') as ispiece,dbo.getAreaShortName(a.warehousecode,a.areacode) areashortname,dbo.getareaname_f(a.areacode,a.warehousecode) areaname,invcode,a.erp_warehouseid,a.ownercode from WH_STOCK_CHECKTASK a,BD_STORAGEINFO b where a.warehousecode = b.warehousecode and a.storagecode = b.storagecode and  a.warehousecode = '" + SqlText(warehouseCode) + "' and groupcode = '" + SqlText(groupCode) + "' and status ='1' and checktype='1' order by a.storagecode";
            dataList = api.QueryDataList(sqlStr, DBNo);
            if (dataList.Count == 1)
            {
                string errNo = pf.GetDictionaryValue(dataList[0], "errNO");
                string errMsg = pf.GetDictionaryValue(dataList[0], "errMsg");
                result[0] = errNo;
                result[1] = errMsg;
                return result;
            }
            // Drops the status entry so that the JSON holds only the held task rows.
            dataList.RemoveAt(0);
            result[0] = "0";
            result[1] = JsonConvert.SerializeObject(dataList);
            return result;
        }
    }
}
