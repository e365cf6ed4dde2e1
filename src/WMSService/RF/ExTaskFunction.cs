using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Data.SqlClient;
using NPOI;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Newtonsoft.Json;

using WmsTools;

namespace WMSService.RF
{
    public class ExTaskFunction
    {
        PrivateFunc pf = new PrivateFunc();
        PubFunction pb = new PubFunction();
        //客户API服务
        WmsImpl api = new WmsImpl();

        WMSService.HZ.HzTemplet ht = new WMSService.HZ.HzTemplet();
        /// <summary>
        /// Passed along with an exception's stack trace to ht.getErrorRowNow when ConfirmTask_Zj
        /// logs a rolled-back transaction.
        /// </summary>
        string FileName = "ExTaskFunction.cs";

        /// <summary>
        /// Doubles every single quote so the value stays inside one '...' SQL literal. For example,
        /// O'Neil becomes O''Neil. A null value is returned as null, and concatenating null into
        /// SQL text produces nothing.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }


        /// <summary>
        /// The field initialisers have already built api and the other helper objects by the time
        /// this body reads api.g_System into a local.
        /// </summary>
        public ExTaskFunction()
        {
            string systemName = api.g_System;
        }

        /// <summary>
        /// 查询未提交完成的任务
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetUnConfirmTask(string warehouseCode, string operatorCode, string DBNo)
        {
            // Slot 0 is "A" with the group number in slot 1 when a finished but unconfirmed group
            // exists, "1" when there is none, and "-1" with a prefixed message when the query
            // fails.
            string[] returnStr = new string[2];
            // A group qualifies when this operator has a row at taskstatus '2' and no row of that
            // group in the warehouse is still at '0' or '1'. That means every row has passed the
            // claimed stage. With top 1, only one group comes back even if several qualify.
            string sql = " select top 1 groupno From WH_PICK a Where a.warehouseCode = '" + EscapeSql(warehouseCode) + "' and a.taskstatus = '2' and pickman ='" + EscapeSql(operatorCode) + "' and not exists (select id from WH_PICK Where warehousecode = a.warehousecode and groupno = a.groupno and taskstatus in ('0','1'))";

            // Every query in the class follows the same _QueryData convention. Row 0, column 0 is
            // "0" when rows came back, and data then starts at row 1. It is "1" when nothing
            // matched, and "-1" on error, with the error text in row 0, column 1.
            string[,] retArray = api._QueryData(sql, DBNo);

            if (retArray[0, 0] == "0")
            {
                returnStr[0] = "A";
                returnStr[1] = retArray[1, 0];
            }
            else if (retArray[0, 0] == "1")//没有查询到记录
            {
                returnStr[0] = "1";
            }
            else if (retArray[0, 0] == "-1")//错误
            {
                returnStr[0] = "-1";
                returnStr[1] = "查询未提交任务出错:" + retArray[0, 1];
            }
            return returnStr;

        }
        /// <summary>
        /// 获取操作员是否存在未完成的任务,如果有,返回该任务,若没有则查询新任务
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="operatorCode"></param>
        /// <returns></returns>
        public string[,] GetOccupyTask(string warehouseCode, string orderCode, string cl054,string cl034,string areaCode, string orderType, string platCode, string clflag,string isurgent, string toolCode, string custCode, string shopID, string carCode, string operatorCode, string DBNo)
        {
            //查询未提交的任务
            string[] unConfirmArr = GetUnConfirmTask(warehouseCode, operatorCode, DBNo);


            // When there is anything other than nothing pending, the caller gets a 2x2 array. It
            // holds GetUnConfirmTask's code in [0,0], a fixed prompt asking to confirm in [0,1],
            // and the group number in [1,0]. The search for a claimed or new task is skipped.
            if (unConfirmArr[0] != "1")
            {
                string[,] retStr = new string[2, 2];
                retStr[0, 0] = unConfirmArr[0];
                retStr[0, 1] = "存在已完成未确认的任务,是否确认?";
                retStr[1, 0] = unConfirmArr[1];
                return retStr;
            }
            else
            {
                // This correlated subquery joins all so_order_h order codes that share the pick
                // row's customer and pick code. FOR XML PATH('') concatenates them with a trailing
                // comma, and LEFT(aa, LEN(aa)-1) removes the final comma. For example, orders A1
                // and A2 give "A1,A2".
                string str_custorderlist = "(select distinct LEFT(aa,LEN(aa)-1) as hobby FROM (select (SELECT ordercode+',' FROM so_order_h WHERE custcode = A.custcode and hdcode = a.pickcode FOR XML PATH('')) AS aa from so_order_h b where hdcode = a.pickcode) aa)";

                // Looks for a group this operator already claimed at taskstatus '1'. allTaskCnt
                // counts all rows of the group, and finishedTaskCnt counts those at '2' to '5'.
                // With eight rows, three of them picked, the pair is 8 and 3, which lets the
                // screen show progress.
                string sql = " select top 1 groupno,gather_waveno,toolcode,areacode,custcode,platcode, shopid, billtype,(select count(*) from WH_PICK where warehousecode = a.warehousecode and  groupno = a.groupno) allTaskCnt, (select count(*) from WH_PICK where warehousecode = a.warehousecode and  groupno = a.groupno and taskstatus in ('2','3','4','5')) finishedTaskCnt,dbo.getcustomername_f(custcode) AS custname,dbo.getcustomerName_f(custcode) ,pickcode,isnull(clflag,'N') AS clflag," + str_custorderlist + " From WH_PICK a Where warehouseCode = '" + warehouseCode + "' and pickman = '" + operatorCode + "' and taskstatus in ('1')";

                string[,] retArray = api._QueryData(sql, DBNo);

                // Only when nothing is claimed does the call go on to offer an unclaimed group,
                // passing along all the caller's filters unchanged.
                if (retArray[0, 0] == "1")//没有查询到记录
                {
                    return GetExNewTask(warehouseCode, orderCode, cl054,cl034, areaCode, orderType, platCode, clflag,isurgent, toolCode, custCode, shopID, carCode, operatorCode, DBNo);
                }
                else
                {
                    // Relabels the status cell as "S" so the caller resumes this claimed group.
                    // The data row at index 1 keeps the same columns a new task would have.
                    retArray[0, 0] = "S";
                    return retArray;
                }

            }
        }

        /// <summary>
        /// 获取新任务
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="orderCode"></param>
        /// <param name="areaCode"></param>
        /// <param name="orderType"></param>
        /// <param name="platCode"></param>
        /// <param name="clflag"></param>
        /// <param name="isurgent"></param>
        /// <param name="toolCode"></param>
        /// <param name="custCode"></param>
        /// <param name="shopID"></param>
        /// <param name="carCode"></param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[,] GetExNewTask(string warehouseCode, string orderCode, string cl054,string cl034,string areaCode, string orderType, string platCode, string clflag,string isurgent, string toolCode, string custCode, string shopID, string carCode, string operatorCode, string DBNo)
        {
            string str_custorderlist = "(select distinct LEFT(aa,LEN(aa)-1) as hobby FROM (select (SELECT ordercode+',' FROM so_order_h WHERE custcode = A.custcode and hdcode = a.pickcode FOR XML PATH('')) AS aa from so_order_h b where hdcode = a.pickcode) aa)";

            string sql;

            // The base query selects an unclaimed group: taskstatus '0' and dpsstatus NULL or 'N'.
            // Each optional filter below is added with AND. The final ORDER BY makes top 1 the
            // group with the earliest startdate and starttime, with groupno breaking ties.
            sql = " select top 1 groupno,gather_waveno,toolcode,areacode,custcode,platcode,shopid, billtype,(select count(*) from WH_PICK where warehousecode = a.warehousecode and groupno = a.groupno) allTaskCnt, (select count(*) from WH_PICK where warehousecode = a.warehousecode and  groupno = a.groupno and taskstatus in ('2','3','4','5')) finishedTaskCnt,dbo.getcustomerName_f(custcode) AS custname,dbo.getcustomerName_f(custcode) AS shopname ,pickcode,isnull(clflag,'N') AS clflag," + str_custorderlist + " From WH_PICK a Where warehouseCode = '" + warehouseCode + "' and isnull(dpsstatus,'N') = 'N' and taskstatus = '0' ";

            // orderCode is matched through so_order_h.hdcode, so this keeps the WH_PICK rows whose
            // pickcode is the hdcode of that order. Trim is called before Length, so orderCode
            // must not be null.
            if (orderCode.Trim().Length > 0)
            {
                sql = sql + " and pickcode in (select hdcode from so_order_h where ordercode = '" + orderCode + "')";
            }

            // carCode is a substring match using LIKE '%...%' against the order's carcode. It is
            // not trimmed, so any non-empty value adds the clause.
            if (carCode.Length > 0)
            {
                sql = sql + " and pickcode in (select hdcode from so_order_h where carcode like  '%" + carCode + "%')";
            }

            //cl054=1转暂存区
            if (cl054 == "1")
            {
                #region cl054判断部分
                // When cl054 is "1", area permissions are checked first. The operator must have at
                // least one enabled pick area (ustatus 'Y') in this warehouse, or the call ends
                // with "1" and a message.
                string zcq_select_sql = " select areacode from sm_pickarea where staffcode = '" + operatorCode + "' and warehousecode = '" + warehouseCode + "' and ustatus='Y' ";

                string[,] zcqRetArray = api._QueryData(zcq_select_sql, DBNo);

                // A "0" here means the operator has at least one enabled area. The code then
                // decides whether the candidate tasks must be limited to those areas.
                if (zcqRetArray[0, 0] == "0")
                {
                    #region 查询是否有特殊权限
                    // If any of the operator's enabled areas is flagged isspecial 'Y', no area
                    // restriction is added. The operator may then take tasks from any area.
                    string zcq_select_sql_special = " select areacode from sm_pickarea where staffcode = '" + operatorCode + "' and warehousecode = '" + warehouseCode + "' and ustatus='Y' and isspecial ='Y' ";

                    string[,] zcqRetArray_special = api._QueryData(zcq_select_sql_special, DBNo);
                    if (zcqRetArray_special[0, 0] == "0")
                    {
                        //有公共拣选权限
                    }
                    else if (zcqRetArray_special[0, 0] == "-1")
                    {
                        zcqRetArray_special[0, 1] = "查询区域拣选权限出错1,请重试:" + zcqRetArray_special[0, 1];
                        return zcqRetArray_special;
                    }
                    else if (zcqRetArray_special[0, 0] == "1")
                    {
                        // Without that flag, an area the caller requested must be one of the
                        // operator's enabled areas. Otherwise the method returns the permission
                        // array, with "1" in [0,0] and a message in [0,1], instead of a task row.
                        if (areaCode.Trim().Length > 0)
                        {
                            string zcq_select_sql_usercode = " select areacode from sm_pickarea where staffcode = '" + operatorCode + "' and warehousecode = '" + warehouseCode + "' and ustatus='Y' and areacode ='" + areaCode.Trim() + "' ";

                            string[,] zcqRetArray_usercode = api._QueryData(zcq_select_sql_usercode, DBNo);
                            if (zcqRetArray_usercode[0, 0] == "0")
                            {
                                //有拣选权限
                            }
                            else if (zcqRetArray_usercode[0, 0] == "-1")
                            {
                                zcqRetArray_usercode[0, 1] = "查询区域拣选权限出错1,请重试:" + zcqRetArray_usercode[0, 1];
                                return zcqRetArray_usercode;
                            }
                            else if (zcqRetArray_usercode[0, 0] == "1")//没有查询到记录
                            {
                                zcqRetArray_usercode[0, 1] = "您没有该区域的拣选权限，请联系信息管理员";
                                return zcqRetArray_usercode;
                            }
                        }
                        // Limits candidates to the operator's enabled areas whether or not a
                        // specific area was requested. A requested area also adds its own equality
                        // clause further down.
                        sql = sql + " and areacode in(select areacode from sm_pickarea where staffcode = '" + operatorCode + "' and warehousecode = '" + warehouseCode + "' and ustatus='Y' ) ";
                    }
                    #endregion
                }
                else if (zcqRetArray[0, 0] == "-1")
                {
                    // Error and refusal answers reuse the 2D query array itself, with the message
                    // placed in [0,1], so callers read them the same way as a task result.
                    zcqRetArray[0, 1] = "查询区域拣选权限出错,请重试:" + zcqRetArray[0, 1];
                    return zcqRetArray;
                }
                else if (zcqRetArray[0, 0] == "1")//没有查询到记录
                {
                    zcqRetArray[0, 1] = "您没有任何区域的拣选权限，请联系信息管理员";
                    return zcqRetArray;
                }
                #endregion 
            }

            // orderType, platCode, clflag and isurgent are compared to string.Empty. Only an
            // exactly empty string skips the filter, and each filter is a plain equality on its
            // column.
            if (orderType != string.Empty)
            {
                sql = sql + " and billtype = '" + orderType + "'";
            }


            if (platCode != string.Empty)
            {
                sql = sql + " and platcode = '" + platCode + "'";
            }

            if (clflag != string.Empty)
            {
                sql = sql + " and clflag = '" + clflag + "'";
            }

            if (isurgent != string.Empty)
            {
                // isnull turns a NULL isurgent into 'N', so passing "N" matches both rows marked
                // non-urgent and rows with no value.
                sql = sql + " and isnull(isurgent,'N') = '" + isurgent + "'";
            }
            if (areaCode.Trim().Length > 0)
            {
                // When cl034 is "0", only the area equality below applies. Any other value also
                // adds an EXISTS clause requiring an unclaimed row with dpsstatus 'N' in the same
                // area.
                if(cl034 =="0")//允许跨区拣选
                { }
                else//混合推荐
                {
                    sql += " and exists (select groupno from WH_PICK Where warehousecode = a.warehouseCode  and dpsstatus = 'N'  and taskstatus = '0' and areacode = a.areaCode)";
                }
                sql = sql + " and areacode = '" + areaCode + "'";
            }

            // Trim only decides whether to filter. The clause uses toolCode exactly as it was
            // passed.
            if (toolCode.Trim() != string.Empty)
            {
                sql = sql + " and toolcode = '" + toolCode + "'";
            }

            if (custCode.Trim().Length != 0)
            {
                sql = sql + " and custcode = '" + custCode + "'";
            }

            if (shopID.Trim().Length != 0)
            {
                // isnull(shopid,'') turns NULL shops into an empty string, so a non-empty shopID
                // matches only rows of that shop.
                sql = sql + " and  isnull(shopid,'') = '" + shopID + "'";
            }

            // Oldest first. Because of top 1, exactly one group, or none, is offered per call.
            sql = sql + " order by startdate,starttime,groupno";

            // The raw query array is returned: "0" with one task row, "1" when nothing matches, or
            // "-1" with the error text.
            string[,] retArray = api._QueryData(sql, DBNo);
            return retArray;
        }

        /// <summary>
        /// 获取单据类型
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[,] GetExOrderType(string warehouseCode, string DBNo)
        {
            // Lists billid/billname pairs for bill types whose billtype is 'S' or 'T' and whose
            // isflag is 'Y'. A NULL isflag becomes '' and is excluded.
            string sql = "select billid,billname from bd_billtype_b Where billtype in('S','T') and isnull(isflag,'')='Y'";

            string[,] retArray = api._QueryData(sql, DBNo);
            return retArray;
        }

        /// <summary>
        /// 获取工具类型
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[,] GetToolType(string warehouseCode, string DBNo)
        {
            // Returns every BD_TOOLINFO row as a toolcode/toolname pair, with no filter.
            string sql = "select toolcode,toolname from BD_TOOLINFO ";

            string[,] retArray = api._QueryData(sql, DBNo);
            return retArray;
        }

        /// <summary>
        /// 获取发货口
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[,] GetPlatCode(string warehouseCode, string DBNo)
        {
            // Selects the distinct trimmed platcode values from pick rows at '0' or '1'. The same
            // expression is selected twice so the result has the two-column code/name shape of the
            // other lookup lists.
            string sql = "select distinct dbo.trim(platcode),dbo.trim(platcode) from wh_pick where taskstatus in('0','1') ";

            string[,] retArray = api._QueryData(sql, DBNo);
            return retArray;
        }


        /// <summary>
        /// 释放任务
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="groupno"></param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] ReleaseTask(string warehouseCode, string groupNo, string operatorCode, string DBNo)
        {
            // Slot 0 is "0" on success. Every refusal or failure, query errors included, gives "1"
            // with a message in slot 1.
            string[] returnStr = new string[2];

            string sql;
            string[,] retArray;
            string[] retStr;

            // Refuses once this operator has any row of the group at '2' or '3', because picking
            // has started.
            sql = "select taskstatus from wh_pick where warehousecode = '" + warehouseCode + "' and groupno = '" + groupNo + "' and pickman = '" + operatorCode + "' and taskstatus in('2','3')";
            retArray = api._QueryData(sql, DBNo);
            if (retArray[0, 0] == "0")
            {
                returnStr[0] = "1";
                returnStr[1] = "该组任务已经开始拣选，不能释放";
                return returnStr;
            }
            else if (retArray[0, 0] == "-1")
            {
                returnStr[0] = "1";
                returnStr[1] = "释放失败,请重试" + retArray[0, 1];
                return returnStr;
            }

            // Then reads who holds the group's rows at '1' to '5'. If the first returned holder is
            // someone else, the operator has nothing to release. If no row is held, the code falls
            // through to the update.
            sql = "select pickman from wh_pick where warehousecode = '" + warehouseCode + "' and groupno = '" + groupNo + "' and taskstatus in('1','2','3','4','5')";
            retArray = api._QueryData(sql, DBNo);
            if (retArray[0, 0] == "0")
            {
                // Only the first returned row's pickman is compared with the operator.
                if (retArray[1, 0] != operatorCode)
                {
                    returnStr[0] = "1";
                    returnStr[1] = "该组任务已被" + retArray[1, 0] + "领取，不需要释放";
                    return returnStr;
                }
            }
            else if (retArray[0, 0] == "-1")
            {
                returnStr[0] = "1";
                returnStr[1] = "释放失败,请重试" + retArray[0, 1];
                return returnStr;
            }

            // Returns only this operator's rows at '1' to the pool. It sets them back to '0' and
            // clears pickman to an empty string, which passes the isnull(pickman,'')='' test that
            // Insert_WH_PICK_OCCUPY requires before claiming.
            sql = "update wh_pick set taskstatus = '0',pickman = ''  where  warehousecode = '" + warehouseCode + "' and groupno = '" + groupNo + "' and taskstatus ='1' and pickman ='" + operatorCode + "'";
            retStr = api.ExecSQL(sql, DBNo);

            if (retStr[0] == "0")
            {
                returnStr[0] = "0";
            }
            else
            {
                returnStr[0] = "1";
                returnStr[1] = "释放失败,请重试" + retStr[1];
            }
            return returnStr;
        }

        /// <summary>
        /// 执行拣选
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="groupNo"></param>
        /// <param name="pickcode">拣选单号</param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] DoTask(string warehouseCode, string groupNo, string pickcode, string operatorCode, string DBNo)
        {
            string[] returnStr;
            // Claims the group first, or finds it from pickcode. Only a successful claim is
            // followed by a check that the operator really holds at least one row at '1'.
            returnStr = OccupyTask(warehouseCode, groupNo, pickcode, operatorCode, DBNo);
            if (returnStr[0] == "0")
            {
                // Re-read after claiming, because Insert_WH_PICK_OCCUPY only updates rows still at
                // '0' with an empty pickman. If another operator claimed them first, this operator
                // may end up holding none.
                string sql = "select id from wh_pick where  groupno ='" + groupNo + "' and taskstatus ='1' and pickman='" + operatorCode + "'  and warehousecode ='" + warehouseCode + "'";

                string[,] retArray = api._QueryData(sql, DBNo);
                if (retArray[0, 0] == "1")
                {
                    returnStr[0] = "1";
                    returnStr[1] = "任务未领取成功，请重新领取任务";
                    return returnStr;
                }
                // On success, slot 1 still holds what OccupyTask put there, which is the group
                // number.
                returnStr[0] = "0";
            }

            return returnStr;
        }

        /// <summary>
        /// 占用任务
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="groupno"></param>
        /// <param name="operatorCode"></param>
        /// <returns></returns>
        public string[] OccupyTask(string warehouseCode, string groupno, string pickcode, string operatorCode, string DBNo)
        {
            string[] returnStr = new string[2];
            string sql = string.Empty;
            string[,] retArray;

            // When a pick code is given, the group is derived from it and replaces groupno.
            // Otherwise the caller's groupno is used as is.
            if (pickcode != string.Empty)
            {
                #region 根据拣选单号获取任务信息
                // Existence check for the pick code. A row must be at '0' or '1', or be this
                // operator's own row at '2'. No such row gives "1", and a query error is logged
                // with its SQL and gives "-1".
                sql = "select top 1 id from wh_pick where pickcode = '" + pickcode + "'  and (taskstatus in ('0','1') or (pickman='" + operatorCode + "' and taskstatus='2')) and warehousecode = '" + warehouseCode + "'";

                retArray = api._QueryData(sql, DBNo);
                if (retArray[0, 0] == "1")
                {
                    returnStr[0] = "1";
                    returnStr[1] = "没有可领取的任务";
                    return returnStr;
                }
                else if (retArray[0, 0] == "-1")
                {
                    returnStr[0] = "-1";
                    returnStr[1] = "校检任务信息出错，请重试";
                    api.InLog("摘果拣选，根据拣选单号获取未被占用的任务组号失败", "错误信息:" + retArray[0, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                    return returnStr;
                }
                // A group this operator already holds for the pick code is preferred, so scanning
                // the same pick code again resumes the same group.
                sql = "select top 1 groupno from wh_pick where pickcode = '" + pickcode + "'  and taskstatus in ('0','1','2') and warehousecode = '" + warehouseCode + "'  and pickman='" + operatorCode + "' ";

                retArray = api._QueryData(sql, DBNo);
                if (retArray[0, 0] == "0")
                {
                    groupno = retArray[1, 0];
                }
                else if (retArray[0, 0] == "-1")
                {
                    returnStr[0] = "-1";
                    returnStr[1] = "校验任务信息出错，请重试";
                    api.InLog("摘果拣选，根据拣选单号获取账号【" + operatorCode + "】已占用的任务组号失败", "错误信息:" + retArray[0, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                    return returnStr;
                }
                else
                {
                    // Otherwise the lowest group number of the pick code still at '0' or '1' is
                    // taken, whoever holds it. The ownership check below then accepts the group or
                    // refuses it.
                    sql = "select top 1 groupno from wh_pick where pickcode = '" + pickcode + "'  and taskstatus in ('0','1') and  warehousecode = '" + warehouseCode + "' order by groupno ";

                    retArray = api._QueryData(sql, DBNo);
                    if (retArray[0, 0] == "0")
                    {
                        groupno = retArray[1, 0];
                    }
                    else if (retArray[0, 0] == "-1")
                    {
                        returnStr[0] = "-1";
                        returnStr[1] = "校验任务信息出错，请重试";
                        api.InLog("摘果拣选，根据拣选单号获取账号【" + operatorCode + "】已占用的任务组号失败", "错误信息:" + retArray[0, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                        return returnStr;
                    }
                    else
                    {
                        returnStr[0] = "1";
                        returnStr[1] = "没有可领取的任务";
                        return returnStr;
                    }
                }
                #endregion
            }

            // Reads the holder and holder name of the group's rows at '0' or '1'. No such row
            // means the group has no open work left.
            sql = "select pickman,dbo.getusername_f(pickman) from WH_PICK where groupno = '" + groupno + "' and taskstatus in ('0','1') and  warehousecode = '" + warehouseCode + "' ";
            retArray = api._QueryData(sql, DBNo);
            if (retArray[0, 0] == "1")
            {
                returnStr[0] = "1";
                returnStr[1] = "该组任务已完成拣选";
                return returnStr;
            }
            else if (retArray[0, 0] == "-1")
            {
                returnStr[0] = "-1";
                returnStr[1] = "校检任务信息出错，请重试";
                api.InLog("摘果拣选，根据组号获取任务是否已完成失败", "错误信息:" + retArray[0, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                return returnStr;
            }

            // An empty pickman on the first open row means the group is unclaimed. Its existence
            // is confirmed before it is claimed for this operator.
            if (retArray[1, 0] == "")
            {
                returnStr = Check_WH_PICK(warehouseCode, groupno, operatorCode, DBNo);
                if (returnStr[0] != "0")
                {
                    return returnStr;
                }
                // On a successful claim, slot 1 gets the group number, so a caller that sent only
                // a pick code learns which group it now holds.
                returnStr = Insert_WH_PICK_OCCUPY(warehouseCode, groupno, operatorCode, DBNo);
                if (returnStr[0] == "0")
                {
                    returnStr[1] = groupno;
                }
                return returnStr;
            }
            else
            {
                // A group already held by this operator counts as success. A group held by someone
                // else gives "1" with the holder's code and the name from dbo.getusername_f.
                if (operatorCode == retArray[1, 0])
                {
                    returnStr[0] = "0";
                    returnStr[1] = groupno;
                }
                else
                {
                    returnStr[0] = "1";
                    returnStr[1] = "该任务已被:" + retArray[1, 0] + "--" + retArray[1, 1] + "占用,请检查";
                }
            }
            return returnStr;


        }

        public string[] Check_WH_PICK(string warehouseCode, string groupno, string operatorCode, string DBNo)
        {
            string[] returnStr = new string[2];

            // Succeeds when the group has any row in the warehouse, whatever its status. A group
            // with no rows, or a query error, gives "1" with a message.
            string sql = "select distinct taskstatus from WH_PICK where warehousecode = '" + warehouseCode + "' and groupno = '" + groupno + "'";

            string[,] retArray = api._QueryData(sql, DBNo);
            if (retArray[0, 0] == "0")
            {
                returnStr[0] = "0";
                return returnStr;
            }
            else if (retArray[0, 0] == "1")
            {
                returnStr[0] = "1";
                returnStr[1] = "组号:" + groupno + "任务不存在,请检查";
            }
            else if (retArray[0, 0] == "-1")
            {
                returnStr[0] = "1";
                returnStr[1] = "校检任务占用出错，请检查";
            }
            return returnStr;
        }
        public string[] Insert_WH_PICK_OCCUPY(string warehouseCode, string groupno, string operatorCode, string DBNo)
        {
            List<string> sqlList = new List<string>();

            // The WHERE clause lets only rows still at '0' with no pickman switch to '1' for this
            // operator. Rows another operator claimed in the meantime keep their holder.
            string sql = string.Format("update WH_PICK set taskstatus = '1',pickman ='" + operatorCode + "' Where warehousecode = '{0}' and groupno = '{1}' and taskstatus ='0' and isnull(pickman,'')='' ", warehouseCode, groupno);
            sqlList.Add(sql);
            // Sent as a one-statement batch. ExecSQLS's result array is returned to the caller
            // unchanged.
            string[] retStr = api.ExecSQLS(sqlList.ToArray(), DBNo);
            return retStr;
        }

        /// <summary>
        /// 验证托盘是否存在或是否符合添加条件
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="groupNo"></param>
        /// <param name="palletCode"></param>
        /// <param name="id"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] CheckPickPalletcodeStatus(string warehouseCode, string groupNo, string palletCode, string id, string DBNo)
        {
            string[] returnStr = new string[2];

            // Reads the pallet's usestatus first. An unknown pallet gives "A", not "1", and a
            // query error gives "-1".
            string sql = "select usestatus from BD_PALLETINFO Where palletcode = '" + palletCode + "' and warehousecode = '" + warehouseCode + "'";

            string[,] retArray = api._QueryData(sql, DBNo);
            if (retArray[0, 0] == "0")
            {
                string usestatus = retArray[1, 0].Trim();

                // A pallet whose usestatus equals UseStatus.unUsed is accepted at once, with no
                // task check.
                if (usestatus == WmsTools.OrderStatus.ClsStatus.UseStatus.unUsed)
                {
                    returnStr[0] = "0";
                }
                else
                {
                    //是否存在非当前组的任务
                    sql = "select id From WH_PICK a Where warehousecode = '" + warehouseCode + "' and groupno = '" + groupNo + "'and tpalletcode = '" + palletCode + "' and exists (select id from WH_PICK b where a.warehousecode = b.warehousecode and a.tpalletcode = b.tpalletcode  and a.pickcode <> b.pickcode and b.taskstatus not in ('4','5'))";

                    // The query finds rows of this group on this pallet where another row on the
                    // same pallet has a different pick code and is not at '4' or '5'. Any match
                    // rejects the pallet, so one pallet never carries two open pick codes.
                    string[,] retArray1 = api._QueryData(sql, DBNo);
                    if (retArray1[0, 0] == "0")
                    {
                        returnStr[0] = "-1";
                        returnStr[1] = "该托盘存在其他拣选单号的任务,请检查";
                        return returnStr;
                    }
                    else if (retArray1[0, 0] == "1")
                    {
                        //是否占用当前组的其他任务
                        sql = "select id From WH_PICK a Where warehousecode = '" + warehouseCode + "' and groupno = '" + groupNo + "'and tpalletcode = '" + palletCode + "' and taskstatus not in ('4','5') and pickcode = (select top 1 pickcode from WH_PICK where id = " + id + ")";

                        // Otherwise the in-use pallet must already carry an open row of this group
                        // for the same pick code as the task with the given id. No such row means
                        // the pallet belongs to other work. id is placed in the SQL unquoted.
                        string[,] retArray2 = api._QueryData(sql, DBNo);

                        if (retArray2[0, 0] == "1")
                        {
                            returnStr[0] = "1";
                            returnStr[1] = "该托盘已被其他任务占用,请检查";
                            return returnStr;
                        }
                        else if (retArray2[0, 0] == "-1")
                        {
                            returnStr[0] = "-1";
                            returnStr[1] = "校检托盘任务占用信息出错,请重试";
                            return returnStr;
                        }
                        // Both checks passed: the in-use pallet already belongs to this pick code.
                        returnStr[0] = "0";
                    }
                    else if (retArray1[0, 0] == "-1")
                    {
                        returnStr[0] = "-1";
                        returnStr[1] = "校检托盘任务信息出错,请重试";
                        return returnStr;
                    }
                }
            }
            else if (retArray[0, 0] == "1")
            {
                returnStr[0] = "A";
                returnStr[1] = "未找到该托盘信息,请检查";
            }
            else if (retArray[0, 0] == "-1")
            {
                returnStr[0] = "-1";
                returnStr[1] = "校检托盘信息出错,请重试";
            }
            return returnStr;
        }

        /// <summary>
        /// 获取条码对应的商品信息
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="barcode"></param>
        /// <param name="groupNo"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetPickInvcodeInfo(string warehouseCode, string barcode, string groupNo, string DBNo)
        {
            string[] returnStr = new string[2];

            //指定条码需在此查询条件内
            string strSql = " and invcode in (select invcode from wh_pick Where  warehousecode = '" + warehouseCode + "' and groupno = '" + groupNo + "')";


            // strSql is appended to the barcode lookup, so only item codes that appear in this
            // group's WH_PICK rows can match.
            string[,] retArray = pb.GetInvcodeByBarcode(barcode, strSql, DBNo);

            if (retArray[0, 0] == "0")
            {
                // GetLength(0) of 2 means one status row plus exactly one data row, so the item is
                // unique. More rows give "A" with the first item code, to signal that the barcode
                // matched several items.
                if (retArray.GetLength(0) == 2)
                {
                    returnStr[0] = "0";
                    returnStr[1] = retArray[1, 0];
                }
                else
                {
                    returnStr[0] = "A";
                    returnStr[1] = retArray[1, 0];
                }
            }
            else if (retArray[0, 0] == "1")
            {
                returnStr[0] = "1";
                returnStr[1] = "条码无对应商品编码或在单据中不存在,请检查";
            }
            else if (retArray[0, 0] == "-1")
            {
                returnStr[0] = "-1";
                returnStr[1] = retArray[0, 1];
            }
            return returnStr;
        }

        /// <summary>
        /// 获取商品信息
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="groupNo"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetTaskInfo_ZG(string warehouseCode, string groupNo, string ID, string DBNo)
        {
            string[] returnStr = new string[2];
            List<Dictionary<string, object>> dList = new List<Dictionary<string, object>>();

            //产品名称/包装
            string sql = "select top 1 a.id,a.storagecode,a.areacode,palletcode,a.invcode,producedate,expirydate,producenum,round(cast((tasknum - picknum)/dbo.getpackage(a.invcode) as float),2) taskpack, cast((tasknum - picknum) as float) tasknum,b.invname,b.invspec,cast(dbo.getpackage(a.invcode) as float) as package,(select top 1 ispiece from BD_INVENTORY_PROPERTY Where invcode = a.invcode and warehousecode='" + warehouseCode + "') ispiece,a.platcode,cast(b.qualitydaynum as int) AS qualitydaynum,d.ctrstatus,dbo.getAreaShortName(a.warehousecode,a.areacode) areashortname,dbo.GetStorageShortName(a.storagecode) storageshortname,isnull(a.producenum_in,'') as producenum_in,isnull(a.producenum_Pro,'') as producenum_Pro,isnull(a.producenum_supplier,'') as producenum_supplier,isnull(d.ctrdate,'N') as ctrdate,isnull(d.Isproducenum_in,'N') as Isproducenum_in,isnull(d.Isproducenum_Pro,'N') as Isproducenum_Pro,isnull(d.Isproducenum_supplier,'N') as Isproducenum_supplier,dbo.getunitname(b.unitcode) as unitname from WH_PICK a,BD_INVENTORYINFO b,BD_STORAGEINFO c,BD_INVENTORY_property d  Where a.invcode = b.invcode and a.warehousecode = c.warehousecode and a.warehousecode = d.warehousecode and a.storagecode = c.storagecode and a.invcode = d.invcode  and a.warehousecode = '" + warehouseCode + "' and a.groupno = '" + groupNo + "' and taskstatus = '1' ";

            // The query returns the next open ('1') row of the group in orderno order, with
            // location, batch and remaining quantity. taskpack is (tasknum - picknum) divided by
            // dbo.getpackage and rounded to two places: 30 left with a package of 12 gives 2.5. A
            // non-empty ID narrows the query to that row and is appended unquoted.
            if (ID != string.Empty)
            {
                sql = sql + " and a.id = " + ID;
            }

            sql += "order by orderno";

            string[,] retArray = api._QueryData(sql, DBNo);

            // QueryDataList's first dictionary is a header holding errNo and errMsg. A count of 1
            // means no data rows followed, so the header's code and message are returned.
            dList = api.QueryDataList(sql, DBNo);

            if (dList.Count == 1)
            {
                returnStr[0] = pf.GetDictionaryValue(dList[0], "errNo");
                returnStr[1] = pf.GetDictionaryValue(dList[0], "errMsg");
                return returnStr;
            }
            // Removes the header so that only data rows are serialised into the JSON in slot 1.
            dList.RemoveAt(0);

            returnStr[0] = "0";
            returnStr[1] = JsonConvert.SerializeObject(dList);
            return returnStr;
        }


        /// <summary>
        /// 获取待复核条码信息
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="palletcode"></param>
        /// <param name="barCode"></param>
        /// <param name="groupNo"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetReviewInvcodeInfo(string warehouseCode, string palletcode, string barCode, string groupNo, string DBNo)
        {
            string[] returnStr = new string[2];
            // Restricts matches to items on this pallet's review rows for the group that are still
            // at status '1'.
            string strSql = " and invcode in (select invcode from WH_RECHECKTASK where warehousecode = '" + warehouseCode + "' and palletcode = '" + palletcode + "' and groupno = '" + groupNo + "' and status = '1')";

            string[,] retArray = pb.GetInvcodeByBarcode(barCode, strSql, DBNo);

            if (retArray[0, 0] == "0")
            {
                if (retArray.GetLength(0) == 2)
                {
                    returnStr[0] = "0";
                    returnStr[1] = retArray[1, 0];
                }
                else
                {
                    returnStr[0] = "A";
                    returnStr[1] = retArray[1, 0];
                }
            }
            else if (retArray[0, 0] == "1")
            {
                returnStr[0] = "1";
                returnStr[1] = "条码无对应商品编码或在单据中不存在,请检查";
            }
            else if (retArray[0, 0] == "-1")
            {
                returnStr[0] = "-1";
                returnStr[1] = retArray[0, 1];
            }
            return returnStr;
        }

        /// <summary>
        /// 获取待复核商品信息
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="palletCode"></param>
        /// <param name="invcode"></param>
        /// <param name="groupNo"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetReviewInfo_ZG(string warehouseCode, string palletCode, string invcode, string groupNo, string DBNo)
        {
            // Four slots: the code, the JSON rows, and two totals copied from GetReviewTaskNum_zg
            // into slots 2 and 3.
            string[] returnStr = new string[4];

            List<Dictionary<string, object>> dList = new List<Dictionary<string, object>>();
            //产品名称/包装
            string sql = " select pickdate,a.invcode,b.invname,b.invSpec,cast(dbo.getpackage(a.invcode) as float) package,(select top 1 barcode from bd_barcodeinfo where invcode = a.invcode) barcode,a.producenum,a.expirydate,cast(a.tasknum as float) tasknum,cast(cast(a.tasknum /dbo.getpackage(a.invcode) as decimal(15,2)) as float) tasknumber,cast(a.picknum as float) picknum,cast(cast(a.picknum / dbo.getpackage(a.invcode) as decimal(15,2)) as float) picknumber,a.id,dbo.GetCustomerName_f(a.custcode) customername,a.producedate,a.producenum_in,a.producenum_pro,a.producenum_supplier,isnull(c.ctrstatus,'N') ctrstatus,isnull(c.ctrdate,'N') ctrdate,isnull(c.Isproducenum_in,'N') Isproducenum_in,isnull(Isproducenum_pro,'N') Isproducneum_pro,isnull(Isproducenum_supplier,'N') Isproducenum_supplier from WH_RECHECKTASK a,BD_INVENTORYINFO b,bd_inventory_property c  where a.invcode=b.invcode and a.invcode=c.invcode and  b.invcode=c.invcode and a.warehousecode = '" + warehouseCode + "' and palletcode = '" + palletCode + "' and groupno = '" + groupNo + "' and a.invcode = '" + invcode + "' and status = '1' ";

            string[,] retArray = api._QueryData(sql, DBNo);

            // Review rows still at '1' for one item on one pallet and group. Quantities are also
            // given in packages: tasknum 24 with a package of 6 gives tasknumber 4.
            dList = api.QueryDataList(sql, DBNo);

            if (dList.Count == 1)
            {
                returnStr[0] = pf.GetDictionaryValue(dList[0], "errNo");
                returnStr[1] = pf.GetDictionaryValue(dList[0], "errMsg");
                return returnStr;
            }
            dList.RemoveAt(0);

            // Totals are fetched only once rows were found. A result from them that is not "0" is
            // returned in place of the whole answer.
            string[] taskReturn = api.GetReviewTaskNum_zg(warehouseCode, palletCode, groupNo, DBNo);

            if (taskReturn[0] != "0")
            {
                return taskReturn;
            }
            else
            {
                returnStr[2] = taskReturn[1];
                returnStr[3] = taskReturn[2];
            }


            returnStr[0] = "0";
            returnStr[1] = JsonConvert.SerializeObject(dList);
            return returnStr;
        }

        /// <summary>
        /// 插入复核记录
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="groupNo"></param>
        /// <param name="id"></param>
        /// <param name="fhnum"></param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] CommitReview(string warehouseCode, string groupNo, string id, string fhnum, string operatorCode, string DBNo)
        {
            string[] returnStr = new string[2];
            List<string> sqlList = new List<string>();

            // Adds fhnum to the row's reviewed quantity, with NULL counting as 0, sets status 'p',
            // and stamps the reviewer, 'RF', the date (style 23, yyyy-mm-dd) and the time (style
            // 108, hh:mi:ss). fhnum and id go in unquoted, so both must be numeric text.
            string sql = "update WH_RECHECKTASK set status='p',fhnum = isnull(fhnum,0) + " + fhnum + ",fhman = '" + operatorCode + "',fhtcode = 'RF',fhdate = convert(varchar(10),getdate(),23),fhtime = convert(varchar(10),getdate(),108) Where id = " + id;
            sqlList.Add(sql);


            // When no row of the group is outside 'p', every row of the group moves to '2'. This
            // statement comes after the row update, so that row already counts as 'p'.
            sql = "if not exists(select id from WH_RECHECKTASK where groupno = '" + groupNo + "'and warehousecode = '" + warehouseCode + "' and status<>'p') update WH_RECHECKTASK set status='2' where  groupno = '" + groupNo + "' and warehousecode = '" + warehouseCode + "'";

            sqlList.Add(sql);

            // If every row of the group is at '0', '1' or 'p', the group's WH_RECHECKTASK_OCCUPY
            // rows are deleted.
            sql = "if not exists(select id from WH_RECHECKTASK where groupno = '" + groupNo + "'and warehousecode = '" + warehouseCode + "' and status not in ('0','1','p')) delete from WH_RECHECKTASK_OCCUPY where groupno = '" + groupNo + "' and warehousecode = '" + warehouseCode + "'";

            sqlList.Add(sql);


            // The three statements are sent in one ExecSQLS call, in this order, and its result is
            // returned.
            returnStr = api.ExecSQLS(sqlList.ToArray(), DBNo);
            return returnStr;
        }

        /// <summary>
        /// 判断是否是日期
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public bool IsDate(string date)
        {
            try
            {
                // ParseExact needs the whole string in yyyyMMdd form and a real calendar day. A
                // null input, a wrong length or an impossible day throws, and the catch turns that
                // into false.
                DateTime d = DateTime.ParseExact(date, "yyyyMMdd", System.Globalization.CultureInfo.CurrentCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// 获取商品信息(摘果订单级)
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="ownerCode"></param>
        /// <param name="orderCode"></param>
        /// <param name="barCode"></param>
        /// <param name="groupNo"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetReviewInvcodeInfo_Order(string warehouseCode, string ownerCode, string orderCode, string barCode, string groupNo, string DBNo)
        {
            // Slots: the code, the item code, the expiry date as yyyy-MM-dd, and the batch number
            // parsed from the scanned code.
            string[] returnStr = new string[4];

            string expirydate = string.Empty;
            string producenum = string.Empty;

            //调规则解析色母卡
            string sql = "select * from dbo.getOwner_analyzing('" + EscapeSql(ownerCode) + "','" + EscapeSql(barCode) + "')";

            // dbo.getOwner_analyzing parses the scan by the owner's rules. When row 1, column 0 is
            // "0", column 1 holds a @$@-separated string of barcode, expiry and batch. Any other
            // value there is returned as a "1" message.
            string[,] smArray = api._QueryData(sql, DBNo);

            if (smArray[0, 0] == "0")
            {
                if (smArray[1, 0] == "0")
                {
                    // The three parts replace barCode and supply the expiry and the batch.
                    string[] smString = pf.Split(smArray[1, 1], "@$@", false);
                    barCode = smString[0];
                    expirydate = smString[1];
                    producenum = smString[2];
                    // An empty expiry is accepted. A non-empty one must pass IsDate and is
                    // rewritten as yyyy-MM-dd, so 8 digits become a dashed 10-character value
                    // before being returned.
                    if (expirydate != string.Empty)
                    {
                        if (!IsDate(expirydate))
                        {
                            returnStr[0] = "1";
                            returnStr[1] = "解析出的到日期:" + expirydate + "格式无效,请检查";
                            return returnStr;
                        }
                        expirydate = DateTime.ParseExact(expirydate, "yyyyMMdd", System.Globalization.CultureInfo.CurrentCulture).ToString("yyyy-MM-dd");
                    }
                }
                else
                {
                    returnStr[0] = "1";
                    returnStr[1] = smArray[1, 1];
                    return returnStr;
                }
            }
            else if (smArray[0, 0] == "-1")
            {
                returnStr[0] = "-1";
                returnStr[1] = "解析条码信息出错,请重试";
                return returnStr;
            }
            //指定条码需在此查询条件内
            string strSql = " and invcode in (select invcode from WH_RECHECKTASK where warehousecode = '" + warehouseCode + "' and pickcode = '" + orderCode + "' and groupno = '" + groupNo + "' and picknum - isnull(fhnum,0) > 0)";

            // When the parse function returns no row, the code falls through here with the
            // original barcode. Only items of this order and group that still have picked but
            // unreviewed quantity (picknum - isnull(fhnum,0) > 0) can match.
            string[,] retArray = pb.GetInvcodeByBarcode(barCode, strSql, DBNo);

            if (retArray[0, 0] == "0")
            {
                // Only a unique match carries the expiry and the batch. An "A" result leaves slots
                // 2 and 3 null.
                if (retArray.GetLength(0) == 2)
                {
                    returnStr[0] = "0";
                    returnStr[1] = retArray[1, 0];
                    returnStr[2] = expirydate;
                    returnStr[3] = producenum;
                }
                else
                {
                    returnStr[0] = "A";
                    returnStr[1] = retArray[1, 0];
                }
            }
            else if (retArray[0, 0] == "1")
            {
                returnStr[0] = "1";
                returnStr[1] = "条码:" + barCode + "在单据中不存在或已复核完成,请检查";
            }
            else if (retArray[0, 0] == "-1")
            {
                returnStr[0] = "-1";
                returnStr[1] = retArray[0, 1];
            }
            return returnStr;
        }

        /// <summary>
        /// 获取待复核商品信息(摘果订单级)
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="orderCode"></param>
        /// <param name="invcode"></param>
        /// <param name="groupNo"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetReviewInfo_Order_ZG(string warehouseCode, string orderCode, string invcode, string expiryDate, string produceNum, string ID, string groupNo, string DBNo)
        {
            string[] returnStr = new string[4];

            List<Dictionary<string, object>> dList = new List<Dictionary<string, object>>();
            //产品名称/包装
            string sql = " select pickdate,a.invcode,b.invname,b.invSpec,cast(b.package as float) package,(select top 1 barcode from bd_barcodeinfo where invcode = a.invcode) barcode,producenum,expirydate,cast(tasknum as float) tasknum,dbo.getjian(cast(cast(tasknum as decimal(15,2)) as float),package) tasknumber,cast(picknum - isnull(fhnum,0) as float) picknum,dbo.getjian(cast(cast((picknum - isnull(fhnum,0)) as decimal(15,2)) as float),package) picknumber,id,dbo.GetCustomerName_f(custcode) customername from WH_RECHECKTASK a,BD_INVENTORYINFO b  where a.invcode=b.invcode and a.warehousecode = '" + warehouseCode + "' and pickcode = '" + orderCode + "' and groupno = '" + groupNo + "' and a.invcode = '" + invcode + "' and status = '1' ";

            // The base query returns status '1' review rows for the order, group and item. picknum
            // is reduced by fhnum to what is still unreviewed, and dbo.getjian renders it in
            // packages. A non-empty expiry, batch or row id narrows the result further.
            if (expiryDate != string.Empty)
            {
                sql = sql + " and a.expirydate='" + expiryDate + "'";
            }

            if (produceNum != string.Empty)
            {
                sql = sql + " and a.produceNum='" + produceNum + "'";
            }

            if (ID != string.Empty)
            {
                sql = sql + " and a.id = " + ID;
            }
            string[,] retArray = api._QueryData(sql, DBNo);

            dList = api.QueryDataList(sql, DBNo);

            // No data rows means the extra filters excluded everything, so a fixed message about
            // batch or expiry replaces the header message while the header's code is kept.
            if (dList.Count == 1)
            {
                returnStr[0] = pf.GetDictionaryValue(dList[0], "errNo");
                returnStr[1] = "未找到该批号/到期日的待复核任务,请检查";
                return returnStr;
            }
            dList.RemoveAt(0);

            string[] taskReturn = api.GetReviewTaskNum_Order_zg(warehouseCode, orderCode, groupNo, DBNo);

            if (taskReturn[0] != "0")
            {
                return taskReturn;
            }
            else
            {
                returnStr[2] = taskReturn[1];
                returnStr[3] = taskReturn[2];
            }

            returnStr[0] = "0";
            returnStr[1] = JsonConvert.SerializeObject(dList);
            return returnStr;
        }

        /// <summary>
        /// 获取加盒数据
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="boxid">包裹号</param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] getJhInfo(string warehouseCode, string boxid, string operatorCode, string DBNo)
        {
            // Slots: the code, the platcode, the cells already holding this order's boxes, and the
            // order code.
            string[] returnStr = new string[4];

            // Looks up the box. A box that already has a cellno stops with "A" and that cell,
            // since it has already been placed.
            string sql = "select ordercode,isnull(cellno,'') from wh_BoxInfo_boxid where warehousecode ='" + EscapeSql(warehouseCode) + "' and boxcode ='" + EscapeSql(boxid) + "'";

            string[,] retArray = api._QueryData(sql, DBNo);

            if (retArray[0, 0] == "0")
            {
                if (retArray[1,1] != "")
                {
                    returnStr[0] = "A";
                    returnStr[1] = "该包裹已扫描格子号:" + retArray[1, 1];
                    return returnStr;
                }
                string ordercode = retArray[1, 0];
                returnStr[3] = ordercode;

                //先查发货口
                string sql1 = "select platcode from so_order_h where ordercode = '" + ordercode + "'";
                // The platcode is taken from the order header first.
                string[,] retArray1 = api._QueryData(sql1, DBNo);
                if (retArray1[0, 0] == "0")
                {
                    returnStr[1] = retArray1[1, 0];
                }
                else if (retArray1[0, 0] == "1")
                {
                    // When the header has no row, the platcode falls back to the first bd_group
                    // linked to one of the order's customers in so_order_h_erp. Nothing found
                    // there gives "1".
                    sql1 = "select top 1 a.platcode from bd_group a,bd_grouptocust b where a.warehousecode = b.warehousecode and a.groupcode = b.groupcode and b.custcode in(select custcode from so_order_h_erp where ordercode = '" + ordercode + "') and a.warehousecode='" + warehouseCode + "'";
                    retArray1 = api._QueryData(sql1, DBNo);
                    if (retArray1[0, 0] == "0")
                    {
                        returnStr[1] = retArray1[1, 0];
                    }
                    else if (retArray1[0, 0] == "1")
                    {
                        returnStr[0] = "1";
                        returnStr[1] = "该订单不存在或者该客户未维护配送路线";
                        return returnStr;
                    }
                    else
                    {
                        returnStr[0] = "1";
                        returnStr[1] = "查询包裹对应发货口出错,请重试:";
                        return returnStr;
                    }
                }
                else
                {
                    returnStr[0] = "1";
                    returnStr[1] = "查询包裹对应发货口出错,请重试:" + retArray1[0, 1];
                    return returnStr;
                }

                //再查格子
                sql1 = "select distinct isnull(cellno,'') from wh_BoxInfo_boxid where warehousecode ='" + warehouseCode + "' and ordercode ='" + ordercode + "' and isnull(cellno,'')!='' FOR XML PATH('')";

                // Collects the order's other non-empty cells with DISTINCT and FOR XML PATH(''),
                // which joins them into one string with no separator, so C01 and C02 give
                // "C01C02". When no cells are found, slot 2 stays null.
                string[,] retArray2 = api._QueryData(sql1, DBNo);
                if (retArray2[0, 0] == "0")
                {
                    returnStr[2] = retArray2[1, 0];
                }
                else if (retArray2[0, 0] == "1")
                {
                }
                else
                {
                    returnStr[0] = "-1";
                    returnStr[1] = "查询已占格子号出错,请重试:" + retArray2[0, 1];
                    return returnStr;
                }
            }
            else if (retArray[0, 0] == "1")
            {
                returnStr[0] = "1";
                returnStr[1] = "不存在该包裹号，请核实";
                return returnStr;
            }
            else
            {
                returnStr[0] = "1";
                returnStr[1] = "查询包裹信息出错,请重试:";
                return returnStr;
            }

            // Reached only when the box, platcode and cell lookups have all succeeded.
            returnStr[0] = "0";
            return returnStr;
        }

        /// <summary>
        /// 确认加盒
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="boxid">包裹号</param>
        /// <param name="cellno">格子号</param>
        /// <param name="ordercode"></param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] ConfirmJh(string warehouseCode, string boxid, string platcode,string cellno,string ordercode, string operatorCode, string DBNo)
        {
            string[] returnStr = new string[3];

            // Reads the scanned cell's flag and the platcode it belongs to. An unknown cell gives
            // "1".
            string sql = "select flag,a.platcode from bd_outplatform a, bd_outplatcellinfo b where a.warehousecode = b.warehousecode and a.platcode = b.platcode and a.warehousecode ='" + warehouseCode + "' and cellno ='" + cellno + "'";
            string[,] retArray = api._QueryData(sql, DBNo);

            if (retArray[0, 0] == "0")
            {
                // With flag 'N', the cell must belong to the platcode passed in. If the order
                // already has a box in a cell of that platcode, it must be this same cell, so one
                // order's boxes gather in one cell.
                if (retArray[1, 0] == "N")//按订单拆分
                {
                    if (retArray[1, 1].Trim().Equals(platcode))
                    {
                        string checkSql = "select isnull(cellno,'') from wh_BoxInfo_boxid where warehousecode ='" + warehouseCode + "' and ordercode ='" + ordercode + "' and isnull(cellno,'') in(select cellno from bd_outplatcellinfo where platcode = '" + platcode.Trim() + "')";
                        string[,] checkArray = api._QueryData(checkSql, DBNo);
                        if (checkArray[0, 0] == "0")
                        {
                            // Only the first cell already used by the order is compared with the
                            // scanned one.
                            if (checkArray[1, 0].Equals(cellno.Trim()))
                            { cellno = cellno.Trim(); }
                            else
                            {
                                returnStr[0] = "1";
                                returnStr[1] = "该订单其他包裹已集货于" + checkArray[1, 0] + ",请归于此格子内";
                                return returnStr;
                            }
                        }
                        else if (checkArray[0, 0] == "1")
                        { }
                        else
                        {
                            returnStr[0] = "1";
                            returnStr[1] = "查询已占格子号出错,请重试:" + checkArray[0, 1];
                            return returnStr;
                        }
                    }
                    else
                    {
                        returnStr[0] = "1";
                        returnStr[1] = "该格子号不属于发货口" + platcode;
                        return returnStr;
                    }
                }
                else
                {
                    //查是否有其他格子
                    string checkSql = "select isnull(cellno,'') from wh_BoxInfo_boxid where warehousecode ='" + warehouseCode + "' and ordercode ='" + ordercode + "' and isnull(cellno,'') in(select cellno from bd_outplatcellinfo where platcode = '" + retArray[1, 1].Trim() + "')";
                    // Any other flag skips the platcode match. It only requires consistency with
                    // cells of the scanned cell's own platcode that already hold boxes of this
                    // order.
                    string[,] checkArray = api._QueryData(checkSql, DBNo);
                    if (checkArray[0, 0] == "0")
                    {
                        if (checkArray[1, 0].Equals(cellno.Trim()))
                        {
                        }
                        else
                        {
                            returnStr[0] = "1";
                            returnStr[1] = "该订单其他包裹已集货于" + checkArray[1, 0] + ",请归于此格子内";
                            return returnStr;
                        }
                    }
                    else if (checkArray[0, 0] == "1")
                    { }
                    else
                    {
                        returnStr[0] = "1";
                        returnStr[1] = "查询已占格子号出错,请重试:" + checkArray[0, 1];
                        return returnStr;
                    }
                }
            }
            else if (retArray[0, 0] == "1")
            {
                returnStr[0] = "1";
                returnStr[1] = "该格子号不存在,请联系信息员";
                return returnStr;
            }
            else
            {
                returnStr[0] = "1";
                returnStr[1] = "查询格子号信息出错：" + retArray[0, 1];
                return returnStr;
            }

            // Assigns the cell and stamps the operator, the date (style 120 cut to yyyy-mm-dd) and
            // the time (style 8, hh:mi:ss). ExecSQL's result is returned directly.
            sql = "update wh_BoxInfo_boxid set cellno ='" + cellno + "',jhman ='" + operatorCode + "',jhdate =convert(varchar(10),getdate(),120),jhtime =convert(varchar(10),getdate(),8) where warehousecode ='" + warehouseCode + "' and boxcode ='" + boxid + "' ";

            string[] ret = api.ExecSQL(sql, DBNo);

            return ret;
        }

        /// <summary>
        /// 判断托盘使用状态
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="palletCode"></param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] CheckPalletCode(string warehouseCode, string palletCode, string operatorCode, string DBNo)
        {
            string[] returnStr = new string[2];

            string sql = "select usestatus from BD_PALLETINFO Where palletcode = '" + palletCode + "' and warehousecode = '" + warehouseCode + "'";

            string[,] retArray = api._QueryData(sql, DBNo);
            if (retArray[0, 0] == "0")
            {
                string usestatus = retArray[1, 0].Trim();
                // A usestatus of "1" is accepted only when the pallet carries an open (orderstatus
                // '1') wh_pickbz_b row whose hzman is this operator. That row's order code goes
                // into slot 1.
                if (usestatus == "1")
                {
                    sql = "select top 1 ordercode from wh_pickbz_b where palletcode ='" + palletCode + "' and warehousecode ='" + warehouseCode + "' and hzman ='" + operatorCode + "' and orderstatus ='1'";
                    string[,] ret = api._QueryData(sql, DBNo);
                    if (ret[0, 0] == "0")
                    {
                        returnStr[1] = ret[1, 0];
                    }
                    else if (ret[0, 0] == "1")
                    {
                        returnStr[0] = "1";
                        returnStr[1] = "该托盘已被他人占用";
                        return returnStr;
                    }
                    else
                    {
                        returnStr[0] = "1";
                        returnStr[1] = "查询托盘任务占用失败" + ret[0, 1];
                        return returnStr;
                    }
                }
            }
            else if (retArray[0, 0] == "1")
            {
                returnStr[0] = "1";
                returnStr[1] = "未找到该托盘信息,请检查";
                return returnStr;
            }
            else if (retArray[0, 0] == "-1")
            {
                returnStr[0] = "1";
                returnStr[1] = "校检托盘信息出错,请重试" + retArray[0, 1];
                return returnStr;
            }
            // Any other usestatus, and an in-use pallet owned by this operator, both return "0".
            returnStr[0] = "0";
            return returnStr;
        }


        #region 直接拣选

        /// <summary>
        /// 获取待拣选任务信息
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="orderCode"></param>
        /// <param name="type">0表示出库；1表示退货</param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetTask_Zj(string warehouseCode, string orderCode, string type, string operatorCode, string DBNo)
        {
            // Eight slots: the code, then the order code, customer name, platcode, line count,
            // customer code, bill type, and the bill type's NoPoint_producenum flag ('N' when
            // NULL).
            string[] returnStr = new string[8];
            // An order qualifies when its status is '1' or 'H', or when dbo.getOneReceipt gives
            // 'Y' for its type and a line still has ordernum above outnum with status '1', 'H' or
            // '2'. COUNT(*) counts the qualifying joined lines.
            string sql = @" select a.ordercode,dbo.GetCustNameImpl(a.warehousecode,a.ordercode) AS custname,platcode,COUNT(*) AS allTaskCnt,a.custcode,a.billtype,(select isnull(NoPoint_producenum,'N') from bd_billtype_b where billtype=a.ordertype and billid=a.billtype) from so_order_h a,so_order_b b where a.ordercode = b.ordercode and a.ordercode  ='" + orderCode + "' and( ustatus in  ('1','H') or (dbo.getOneReceipt(a.ordertype,a.billtype)='Y' and ordernum >outnum and ustatus in ('1','H','2'))) group by a.ordercode,custcode,platcode,a.warehousecode,a.billtype,a.ordertype";

             string[,] retArray = api._QueryData(sql, DBNo);

             if (retArray[0, 0] == "0")
             {
                  returnStr[0] = "0";
                  returnStr[1] = retArray[1, 0];
                  returnStr[2] = retArray[1, 1];
                  returnStr[3] = retArray[1, 2];
                  returnStr[4] = retArray[1, 3];
                  returnStr[5] = retArray[1, 4];
                  returnStr[6] = retArray[1, 5];
                  returnStr[7] = retArray[1, 6];
             }
             else if (retArray[0, 0] == "1")//没有查询到记录
             {
                  returnStr[0] = "1";
                  returnStr[1] = "该订单无待拣选信息";
             }
             else if (retArray[0, 0] == "-1")
             {
                     returnStr[0] = "-1";
                     returnStr[1] = "查询待拣选信息出错:" + retArray[0, 1];
             }
             return returnStr;
        }

        /// <summary>
        /// 获取产品信息(直接拣选)
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="orderCode"></param>
        /// <param name="invCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetSoOrderIncodeByBarcode(string warehousecode, string orderCode, string invCode, string DBNo)
        {
            string[] returnStr = new string[2];
            List<Dictionary<string, string>> dList = new List<Dictionary<string, string>>();

            string strSql = string.Empty;

            //指定条码需在此查询条件内
            strSql = " and invcode in (select invcode from SO_ORDER_H a, SO_ORDER_B b Where  a.ordercode = b.ordercode and a.warehousecode = '" + warehousecode + "'  and a.ordercode ='" + orderCode + "')";

            // invCode here holds the scanned barcode. Matches are limited to items on this order's
            // lines.
            string[,] retArray = pb.GetInvcodeByBarcode(invCode, strSql, DBNo);

            if (retArray[0, 0] == "0")
            {
                if (retArray.GetLength(0) == 2)
                {
                    returnStr[0] = "0";
                    returnStr[1] = retArray[1, 0];
                }
                else
                {
                    returnStr[0] = "A";
                    returnStr[1] = retArray[1, 0];
                }
            }
            else if (retArray[0, 0] == "1")
            {
                returnStr[0] = "1";
                returnStr[1] = "条码无对应商品编码或在单据中不存在,请检查";
            }
            else if (retArray[0, 0] == "-1")
            {
                returnStr[0] = "-1";
                returnStr[1] = retArray[0, 1];
            }
            return returnStr;
        }

        /// <summary>
        /// 删除拣选记录
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="userID"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] DeletePick_ZJ(string ID, string userID, string DBNo)
        {
            string[] returnStr = new string[2];
            string sql = string.Empty;


            // ID is put into the SQL unquoted, so it is checked as numeric first.
            if (!pf.IsNumber(ID))
            {
                returnStr[0] = "1";
                returnStr[1] = "拣选明细ID无效,请检查";
                return returnStr;
            }

            // Only unconfirmed staged picks (flag '0') can be deleted. A confirmed or missing row
            // gives "1".
            sql = "select id,isnull(delstockpoint,''),StockID,num from wh_short_pick where id=" + ID + " and flag='0'";
            string[,] retArray = api._QueryData(sql, DBNo);

            if (retArray[0, 0] == "0")
            {
                // DelStockPoint '0' rows cannot be deleted, because ConfirmPick_Zj already took
                // their quantity out of stock num. Rows in the other mode only reserved it in
                // tasknum.
                if (retArray[1, 1] == "0")
                {
                    returnStr[0] = "1";
                    returnStr[1] = "该拣选明细不可删除";
                    return returnStr;
                }
                else
                {
                    string stockID = retArray[1, 2];
                    string pickNum = retArray[1, 3];
                    List<string> sqllist = new List<string>();
                    // Deleting the row and releasing its reservation are sent in one ExecSQLS
                    // batch. A 5-unit pick lowers that stock row's tasknum by 5.
                    sql = "delete from wh_short_pick where id=" + ID;
                    sqllist.Add(sql);
                    sql = "update wh_stock set tasknum=tasknum-" + pickNum + " where id =" + stockID;
                    sqllist.Add(sql);
                    string[] ret = api.ExecSQLS(sqllist.ToArray(), DBNo);
                    if (ret[0] == "0")
                    {
                        returnStr[0] = "0";
                        returnStr[1] = "删除成功";
                        return returnStr;
                    }
                    else
                    {
                        returnStr[0] = "-1";
                        returnStr[1] = "删除失败";
                        api.InLog("删除直接拣选出库记录失败", "错误信息：\r\n" + ret[1] + "\r\nSQL语句:\r\n" + sql, userID, DBNo);
                        return returnStr;
                    }
                }
            }
            else if (retArray[0, 0] == "1")
            {
                returnStr[0] = "1";
                returnStr[1] = "该拣选记录已整单确认，无法删除";
                return returnStr;
            }
            else
            {
                returnStr[0] = "-1";
                returnStr[1] = "删除失败";
                api.InLog("删除直接拣选出库记录失败", "错误信息：\r\n" + retArray[0, 1] + "\r\nSQL语句:\r\n" + sql, userID, DBNo);
                return returnStr;
            }
        }

        /// <summary>
        /// 确认拣选
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="orderCode"></param>
        /// <param name="erp_corp"></param>
        /// <param name="erp_warehouseid"></param>
        /// <param name="storageCode"></param>
        /// <param name="invCode"></param>
        /// <param name="orderbID"></param>
        /// <param name="StockID"></param>
        /// <param name="erp_orderbID"></param>
        /// <param name="produceDate"></param>
        /// <param name="expiryDate"></param>
        /// <param name="produceNum"></param>
        /// <param name="producenum_in"></param>
        /// <param name="producenum_pro"></param>
        /// <param name="producenum_supplier"></param>
        /// <param name="num"></param>
        /// <param name="billtype"></param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        public string[] ConfirmPick_Zj(string warehouseCode,string orderCode,string erp_corp,string erp_warehouseid,string storageCode, string invCode, string orderbID, string StockID, string erp_orderbID, string produceDate, string expiryDate, string produceNum, string producenum_in, string producenum_pro, string producenum_supplier, string num,string billtype,string operatorCode, string DBNo,string CustCode,string CL139)
        {
            string[] returnStr = new string[2];

            decimal pickNum = 0;

            string orderNum = string.Empty;

            string isexcess = string.Empty;

            string excessnum = string.Empty;

            string FIsFree = string.Empty;

            // The total already staged for this order line, with no flag filter, so it counts
            // confirmed and unconfirmed rows. CheckNum_new uses it as the quantity picked so far.
            string sql = "select isnull(SUM(num),0) from wh_short_pick where ordercode ='" + orderCode + "' and orderbid = '" + orderbID + "' and warehousecode = '" + warehouseCode + "'";

            string[,] retArray = api._QueryData(sql, DBNo);

            if (retArray[0, 0] == "0")
            {
                pickNum = decimal.Parse(retArray[1, 0]);
            }
            else
            {
                returnStr[0] = "-1";
                returnStr[1] = "提交失败1:" + retArray[0, 1];
                api.InLog("直接拣选提交，获取产品已拣选数量失败", "错误信息:\r\n" + retArray[0, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                return returnStr;
            }

            // The ordered quantity of the line, matched by the line id and the item code.
            sql = "select isnull(SUM(ordernum),0) from so_order_b where ordercode ='" + orderCode + "' and invcode = '" + invCode + "' and id=" + orderbID;

            retArray = api._QueryData(sql, DBNo);

            if (retArray[0, 0] == "0")
            {
                orderNum = retArray[1, 0];
            }
            else if (retArray[0, 0] == "1")
            {
                returnStr[0] = "1";
                returnStr[1] = "订单中不包含此商品";
                return returnStr;
            }
            else
            {
                returnStr[0] = "-1";
                returnStr[1] = "提交失败2:" + retArray[0, 1];
                api.InLog("直接拣选提交，获取订单数量失败", "错误信息:\r\n" + retArray[0, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                return returnStr;
            }

            //查询订单中的商品是否为赠品
            FIsFree = "";
            // FIsFree becomes 'False' when NULL. CheckNum_new compares it with "True".
            sql = "select isnull(FIsFree,'False') from so_order_b where ordercode ='" + orderCode + "' and invcode = '" + invCode + "' and id=" + orderbID;

            retArray = api._QueryData(sql, DBNo);

            if (retArray[0, 0] == "0")
            {
                FIsFree = retArray[1, 0];
            }
            else if (retArray[0, 0] == "1")
            {
                returnStr[0] = "1";
                returnStr[1] = "订单中不包含此商品";
                return returnStr;
            }
            else
            {
                returnStr[0] = "-1";
                returnStr[1] = "提交失败3:" + retArray[0, 1];
                api.InLog("直接拣选提交，获取订单是否赠品失败", "错误信息:\r\n" + retArray[0, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                return returnStr;
            }




            string ispiece = string.Empty;
            decimal package = 1;

            // Reads the isexcess mode (default '0'), the excessnum allowance (default 0), ispiece
            // (default '1') and the package size. A missing property row gives "1".
            sql = "select isnull(isexcess,'0'),isnull(excessnum,0),isnull(ispiece,'1'),dbo.getpackage(invcode) from bd_inventory_property where invcode='" + invCode + "' and warehousecode='" + warehouseCode + "'";
            retArray = api._QueryData(sql, DBNo);

            if (retArray[0, 0] == "0")
            {
                isexcess = retArray[1, 0];
                excessnum = retArray[1, 1];
                ispiece = retArray[1, 2];
                package = decimal.Parse(retArray[1, 3]);

            }
            else if (retArray[0, 0] == "1")
            {
                returnStr[0] = "1";
                returnStr[1] = "该商品未维护物流属性";
                return returnStr;
            }
            else
            {
                returnStr[0] = "-1";
                returnStr[1] = "提交失败3:" + retArray[0, 1];
                api.InLog("直接拣选提交，获取超发标志失败失败", "错误信息:\r\n" + retArray[0, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                return returnStr;
            }


            // With ispiece '0', the quantity must be a whole multiple of the package. With a
            // package of 12, 24 passes and 30 fails, since 30 mod 12 is 6.
            if (ispiece == "0")
            {
                if (decimal.Parse(num) % package != 0)
                {
                    returnStr[0] = "1";
                    returnStr[1] = "该商品不可拆零，请检查输入的拣选数量";
                    return returnStr;
                }
            }

            if (!pf.IsNumber(num))
            {
                returnStr[0] = "1";
                returnStr[1] = "拣选数量为无效数字,请检查";
                return returnStr;
            }
            // StockID is concatenated unquoted into the later SQL, so it must be numeric.
            if (!pf.IsNumber(StockID))
            {
                returnStr[0] = "1";
                returnStr[1] = "库存信息不存在或数量不足,请检查";
                return returnStr;
            }

            // The stock row must be this item and have at least num free, where free means num
            // minus tasknum. A row holding 50 with 20 reserved allows picks up to 30.
            sql = "select a.id from WH_STOCK a Where a.invcode='" + invCode + "' and a.id = " + StockID + " and (a.num-a.tasknum) >= " + num;

            retArray = api._QueryData(sql, DBNo);

            if (retArray[0, 0] == "1")
            {
                returnStr[0] = "1";
                returnStr[1] = "库存信息不存在或数量不足,请检查";
                return returnStr;
            }
            else if (retArray[0, 0] == "-1")
            {
                returnStr[0] = "-1";
                returnStr[1] = "提交失败4:" + retArray[0, 1];
                api.InLog("直接拣选提交，检测拣选库位是否有足够的库存失败", "错误信息:\r\n" + retArray[0, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                return returnStr;
            }

            // Limits the cumulative pick against the ordered quantity. Any answer other than "0"
            // is returned as is.
            returnStr = CheckNum_new(pickNum, orderNum, num, isexcess, excessnum, FIsFree);

            if (returnStr[0] != "0")
            {
                return returnStr;
            }

            // When the order already has unconfirmed staged picks, their DelStockPoint replaces
            // the CL139 argument. All staged rows of an order then share one stock mode, which
            // ConfirmTask_Zj reads from the first row.
            sql = "select DelStockPoint from  wh_short_pick where ordercode='" + orderCode + "' and flag='0'";
            string[,] cl139Array = api._QueryData(sql, DBNo);
            if (cl139Array[0, 0] == "0")
            {
                CL139 = cl139Array[1, 0];
            }
            else if (cl139Array[0, 0] == "-1")
            {
                returnStr[0] = "-1";
                returnStr[1] = "提交失败5:" + cl139Array[0, 1];
                api.InLog("直接拣选提交，检测是否有已提交的拣选信息，并获取对应的cl139值失败", "错误信息:\r\n" + cl139Array[0, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                return returnStr;
            }

            List<string> sqlistlsit = new List<string>();

            // Stages the pick with flag 0, storing the mode in DelStockPoint and the stock row in
            // StockID. DeletePick_ZJ and ConfirmTask_Zj read both later.
            sql = "insert into wh_short_pick(ordercode,erp_orderbid,num,producedate,expirydate,producenum,erp_corp,erp_warehouseid,flag,orderbID,invcode,doman,dodate,dotime,storagecode,warehousecode,areacode,billtype,custcode,producenum_in,producenum_pro,producenum_supplier,DelStockPoint,StockID) values('" + orderCode + "','" + erp_orderbID + "'," + num + ",'" + produceDate + "','" + expiryDate + "','" + produceNum + "','" + erp_corp + "','" + erp_warehouseid + "',0,'" + orderbID + "','" + invCode + "','" + operatorCode + "',convert(varchar(10),getdate(),120),convert(varchar(10),getdate(),24),'" + storageCode + "','" + warehouseCode + "',dbo.GetAreaCodeByStorageCode('" + storageCode + "','" + warehouseCode + "'),'" + billtype + "','" + CustCode + "','" + producenum_in + "','" + producenum_pro + "','" + producenum_supplier + "','" + CL139 + "','" + StockID + "')";
            sqlistlsit.Add(sql);

            // Mode "0" takes the quantity out of stock num now and adds the GetStockChangeSQL
            // statement for -num. Any other mode only reserves it in tasknum, and ConfirmTask_Zj
            // deducts it when the mode is "1".
            if (CL139 == "0")
            {
                sql = "update WH_STOCK set num = num - " + num + " Where id = " + StockID;
                sqlistlsit.Add(sql);

                sql = pf.GetStockChangeSQL(-decimal.Parse(num), orderbID, StockID, WmsTools.OrderStatus.ClsStatus.TaskBillType.exWarehouse, "0");
                sqlistlsit.Add(sql);
            }
            else
            {
                sql = "update WH_STOCK set tasknum = isnull(tasknum,0) + " + num + " Where id = " + StockID;
                sqlistlsit.Add(sql);
            }

            // The insert and the stock statements are sent in one ExecSQLS call. On failure, the
            // last statement built is logged.
            string[] retStr = api.ExecSQLS(sqlistlsit.ToArray(), DBNo);
            if (retStr[0] != "0")
            {
                returnStr[0] = "-1";
                returnStr[1] = "提交失败6:" + retStr[1];
                api.InLog("直接拣选提交，获取超发标志失败失败", "错误信息:\r\n" + retStr[1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                return returnStr;
            }


            returnStr[0] = "0";
            returnStr[1] = "操作成功";
            return returnStr;
        }

        /// <summary>
        /// 检验单据是否还存在可拣选的任务
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="orderCode"></param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] CheckTask_Zj(string warehouseCode, string orderCode, string operatorCode, string DBNo)
        {
            string[] returnStr = new string[2];

            // Finds lines whose ordered quantity, minus outnum, minus unconfirmed staged picks, is
            // still positive. Ordered 10, shipped 4 and staged 3 leaves 3. Any such line gives "A"
            // so the user can choose to confirm anyway.
            string sql = "select a.id from so_order_b a,BD_INVENTORYINFO b where a.invcode = b.invcode and a.ordercode  ='" + orderCode + "' and (a.ordernum-a.outnum-(select isnull(SUM(num),0) from wh_short_pick where orderbID =a.ID and flag =0))>0";

            string[,] retArray = api._QueryData(sql, DBNo);

            if (retArray[0, 0] == "0")
            {
                returnStr[0] = "A";
                returnStr[1] = "有未拣选的商品，继续整单确认?";
                return returnStr;
            }
            else if (retArray[0, 0] == "-1")
            {
                returnStr[0] = "-1";
                returnStr[1] = "校验任务信息失败,请重试" + retArray[0, 1];
                return returnStr;
            }
            returnStr[0] = "0";




            return returnStr;
        }

        /// <summary>
        /// 提交直接拣选
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="orderCode"></param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] ConfirmTask_Zj(string warehouseCode, string orderCode, string operatorCode, string DBNo)
        {
            string[] returnStr = new string[2];

            string sql = string.Empty;

            #region 判断是否存在拣选明细

            //出库暂存区
            sql = "select id,isnull(DelStockPoint,'') from wh_short_pick where ordercode ='" + orderCode + "' and  flag ='0' ";

            // Needs at least one unconfirmed staged pick. The first row's DelStockPoint decides
            // the stock mode for the whole order.
            string[,] mxRetArray = api._QueryData(sql, DBNo);
            if (mxRetArray[0, 0] == "1")
            {
                returnStr[0] = "1";
                returnStr[1] = "没有待确认的拣选记录！";
                return returnStr;
            }
            else if (mxRetArray[0, 0] == "-1")
            {
                returnStr[0] = "-1";
                returnStr[1] = "确认失败";
                api.InLog("直接拣选整单完成，检测是否有拣选明细失败", "错误信息:\r\n" + mxRetArray[0, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                return returnStr;
            }
            string isSPTYC = mxRetArray[1, 1];//是否转暂存区
            // An empty mode stops the confirm before a bill code is drawn or anything is written.
            if (isSPTYC == "")
            {
                returnStr[0] = "1";
                returnStr[1] = "确认失败";
                api.InLog("直接拣选整单完成，获取订单的拣选策略失败", "错误信息:\r\n" + mxRetArray[0, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                return returnStr;
            }
            #endregion


            string finaBillCode = string.Empty;
            // Draws the next bill code with "CK" before the transaction opens. A result other than
            // "0" is returned unchanged.
            string[] retStr = api.GetFinalBillCode(warehouseCode, "CK", operatorCode, DBNo);
            if (retStr[0] != "0")
            {
                return retStr;
            }
            else
            {
                finaBillCode = retStr[1];
            }


            #region 事务开始
            // All writes below share one ODBC connection wrapped in OdbcConnEx. Commit comes only
            // after every statement has run, and an exception rolls back and logs the failing SQL.
            using (OdbcConnection objConn = api.OpenConnection(DBNo))
            {
            if (objConn != null)
            {
                objConn.Open();
                using (OdbcConnEx trans = new OdbcConnEx(objConn))
                {
                try
                {
                    // Mode "1": stock was only reserved at pick time, so both num and tasknum drop
                    // by the staged sum for each stock row. A change record with the negative
                    // quantity is then written for each stock row and order line.
                    if (isSPTYC == "1")//转暂存区
                    {
                        sql = "update wh_stock set num=wh_stock.num-bb.num,tasknum=tasknum-bb.num  from (select sum(isnull(num,0)) num,stockid from wh_short_pick where ordercode='" + orderCode + "' and flag='0' group by stockid) bb where wh_stock.id=bb.stockid";
                        trans.commandText = sql;
                        trans.ExecuteScalar();



                        sql = "insert into wh_stock_changeinfo( stockID,ownercode,warehousecode,storagecode,palletcode,storagetype,inbatch,invcode,ynum,cnum,producedate,expirydate, producenum,custcode,ordercode,type,DODATE,dotime,ytasknum,producenum_in,producenum_pro,producenum_supplier,ContainerType,ContainerCnt,ripeness)  select id,ownercode,warehousecode ,storagecode ,palletcode ,storagetype,inbatch ,invcode ,aa.num,-bb.num,producedate,expirydate ,producenum, custcode,bb.orderbid,'" + WmsTools.OrderStatus.ClsStatus.TaskBillType.exWarehouse + "',CONVERT(varchar(10),GETDATE(),120),CONVERT(varchar(10),GETDATE(),8),0,producenum_in,producenum_pro,producenum_supplier,ContainerType,ContainerCnt,ripeness  from wh_stock aa ,(select sum(isnull(num,0)) num,stockid,orderbid from wh_short_pick where ordercode='" + orderCode + "' and flag='0' group by stockid,orderbid) bb  where aa.id=bb.stockid ";
                        trans.commandText = sql;
                        trans.ExecuteScalar();



                    }

                    //更新订单实际下架数量
                    sql = "update so_order_b set outnum =outnum + (select isnull(SUM(num),0) from wh_short_pick where orderbID =so_order_b.ID and  flag ='0') where ordercode ='" + orderCode + "'";
                    // Adds each line's unconfirmed staged sum to outnum. This must run before the
                    // staged rows are flagged '1' below, or the subquery would find nothing to
                    // add.
                    trans.commandText = sql;
                    trans.ExecuteScalar();

                    //插入订单下架明细
                    sql = "insert into SO_FINAL_B( billcode,invcode, invname, unitcode, producenum,  expirydate, rprice, ordernum, realnum, nmoney,  producedate,erp_corp,erp_warehouseid,erp_orderbID,ordercode,mxid,aa.producenum_in,aa.producenum_pro,aa.producenum_supplier,FDiscountRate,FTaxNetPrice) select '" + finaBillCode + "',bb.invcode,bb.invname,bb.unitcode,isnull(aa.producenum,''), isnull(aa.expirydate,''),bb.rprice,bb.ordernum,sum(aa.num),round(sum(aa.num*rprice),2), isnull(aa.producedate,'') ,aa.erp_corp,aa.erp_warehouseid,bb.erp_orderbid,'" + orderCode + "',bb.id,isnull(aa.producenum_in,''),isnull(aa.producenum_pro,''),isnull(aa.producenum_supplier,''),bb.FDiscountRate,bb.FTaxNetPrice from wh_short_pick  aa ,so_order_b bb where aa.orderbID = bb.id and aa.ordercode='" + orderCode + "' and flag ='0' group by  bb.invcode,bb.invname,bb.unitcode,bb.rprice,bb.ordernum,isnull(aa.producenum,''),isnull(aa.expirydate,''),isnull(aa.producedate,''),aa.erp_corp,aa.erp_warehouseid,bb.erp_orderbid,bb.id,isnull(aa.producenum_in,''),isnull(aa.producenum_pro,''),isnull(aa.producenum_supplier,''),bb.FDiscountRate,bb.FTaxNetPrice";
                    // SO_FINAL_B gets one row per order line and batch combination, with the
                    // summed quantity and nmoney = round(sum(num*rprice), 2). For example, 3 units
                    // at 4.50 give 13.50.
                    trans.commandText = sql;
                    trans.ExecuteScalar();

                    //插入订单下架汇总
                    sql = "insert into SO_FINAL_H(billcode, warehousecode, shopid, custcode,  ordercode, billtype, billdate, billtime,orderdate, ordertime,  isurgent, printstatus, dockstatus, status,applicantcode, applicantname,auditorcode, auditorname,makercode, makername,mtype,ispay,isgetself,isFromDS,remark,erp_orderID,ownercode,ordertype,o_ordercode,deptno,zrzxcode,isfromerp)  " +
                                              "select '" + finaBillCode + "',aa.warehousecode,aa.shopid,aa.custcode,  aa.ordercode,aa.billtype,CONVERT(varchar(10),  getdate() , 120 ),CONVERT(varchar(10),  getdate() ,108),aa.orderdate,aa.ordertime,  aa.isurgent,'N','N','1' ,applicantcode, applicantname,auditorcode, auditorname,makercode,  makername,mtype,ispay,isgetself,isFromDS,remark,erp_orderID,ownercode,ordertype,o_ordercode,deptno,zrzxcode,'Y' from so_order_h aa where aa.ordercode='" + orderCode + "' and aa.warehousecode ='" + warehouseCode + "'";
                    // SO_FINAL_H copies the order header under the new bill code, with today's
                    // date and time, status '1' and isfromerp 'Y'.
                    trans.commandText = sql;
                    trans.ExecuteScalar();

                    // Marks every staged row of the order as confirmed, so later picks start a
                    // fresh flag-0 set.
                    sql = "update wh_short_pick set flag ='1' where ordercode = '" + orderCode + "'";
                    trans.commandText = sql;
                    trans.ExecuteScalar();



                    //订单完成进度表
                    sql = "insert into so_order_finish(warehousecode,ordercode,status,remark,deliveryCode,deliveryName,AddDate) select warehousecode,ordercode,'2','您的订单拣货完成','','',getdate() from so_order_h where warehousecode = '" + warehouseCode + "' and ordercode ='" + orderCode + "'";
                    // Adds a progress record with status '2' for the order.
                    trans.commandText = sql;
                    trans.ExecuteScalar();

                    // SQL text returned by GetOrderOpationSQL is run inside the same transaction.
                    // The same happens for the partial and full outcomes below.
                    sql = api.GetOrderOpationSQL(orderCode, "出库订单", "生成出库单", "", warehouseCode);
                    trans.commandText = sql;
                    trans.ExecuteScalar();

                    //更新单据状态，根据订单数与下架数来判断，更新单据状态
                    #region 更新单据状态
                    sql = "select sum(ordernum-isnull(outnum,0)) from so_order_b where ordercode='" + orderCode + "' and ordernum>=isnull(outnum,0)";
                    // Sums the remaining quantity over lines not already over-shipped, reading
                    // through the transaction so the outnum update above is seen. A sum above zero
                    // sets ustatus '2', otherwise '3'. Lines of 10/10 and 5/3 leave 2, which gives
                    // '2'.
                    string[,] prtArray = api._QueryData(sql, trans);
                    if (prtArray[0, 0] == "0")
                    {
                        // An empty sum, as happens when every line is over-shipped, is treated as
                        // 0.
                        if (pf.IfNull((object)prtArray[1, 0]) == "")
                        {
                            prtArray[1, 0] = "0";
                        }
                        if (decimal.Parse(prtArray[1, 0]) > 0)
                        {
                            sql = "update so_order_h set ustatus='2' where ordercode='" + orderCode + "' and warehousecode ='" + warehouseCode + "'";
                            trans.commandText = sql;
                            trans.ExecuteScalar();

                            sql = api.GetOrderOpationSQL(orderCode, "出库订单", "部分出库", "", warehouseCode);
                            trans.commandText = sql;
                            trans.ExecuteScalar();
                        }
                        else
                        {
                            sql = "update so_order_h set ustatus='3' where ordercode='" + orderCode + "' and warehousecode ='" + warehouseCode + "' ";
                            trans.commandText = sql;
                            trans.ExecuteScalar();

                            sql = api.GetOrderOpationSQL(orderCode, "出库订单", "全部出库", "", warehouseCode);
                            trans.commandText = sql;
                            trans.ExecuteScalar();
                        }

                    }
                    else if (prtArray[0, 0] == "-1")
                    {
                        returnStr[0] = "-1";
                        returnStr[1] = "提交失败";
                        api.InLog("直接拣选，整单确认失败，检测订单除超发明细外是否有其他未完成明细失败", "错误信息:\r\n" + prtArray[0, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                        return returnStr;
                    }
                    else
                    {
                        // Reached when the sum query returned no row. An order with at least one
                        // line is marked '3', and one with no lines is refused.
                        sql = "select  top 1 id from  so_order_b where ordercode='" + orderCode + "'";
                        prtArray = api._QueryData(sql, trans);
                        if (prtArray[0, 0] == "0")
                        {
                            sql = "update so_order_h set ustatus='3' where ordercode='" + orderCode + "' and warehousecode ='" + warehouseCode + "' ";
                            trans.commandText = sql;
                            trans.ExecuteScalar();

                            sql = api.GetOrderOpationSQL(orderCode, "出库订单", "全部出库", "", warehouseCode);
                            trans.commandText = sql;
                            trans.ExecuteScalar();
                        }
                        else if (prtArray[0, 0] == "1")
                        {
                            returnStr[0] = "1";
                            returnStr[1] = "单据【" + orderCode + "】没有订单信息，无法确认";
                            return returnStr;
                        }
                        else
                        {
                            returnStr[0] = "-1";
                            returnStr[1] = "提交失败";
                            api.InLog("直接拣选，整单确认失败，检测订单是否有明细失败", "错误信息:\r\n" + prtArray[0, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                            return returnStr;
                        }
                    }
                    #endregion 

                    // Nothing above is kept until this commit.
                    trans.Commit();
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    objConn.Close();
                    returnStr[0] = "-1";
                    returnStr[1] = "确认失败";
                    api.InLog("直接拣选，整单确认失败，抛出异常", "错误信息:" + ht.getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message + " \r\n sql语句:" + sql, operatorCode, DBNo);
                    return returnStr;
                }
                }
            }
            }
            #endregion 

            returnStr[0] = "0";
            returnStr[1] = "确认成功";
            return returnStr;
        }

        /// <summary>
        /// Checks curNum against the line's ordered quantity, given pickNum already staged. It
        /// returns "0" when the pick is allowed and "1" with a message otherwise.
        /// </summary>
        public string[] CheckNum_new(decimal pickNum, string orderNum, string curNum, string isexcess, string excessnum, string FIsFree)
        {
            string[] returnStr = new string[2];
            returnStr[0] = "0";
            decimal num = 0;
            if (!pf.IsNumber(curNum))
            {
                returnStr[0] = "1";
                returnStr[1] = "拣选数量为无效数字,请检查";
                return returnStr;
            }
            num = decimal.Parse(curNum);

            // Zero and negative quantities are refused.
            if (decimal.Parse(curNum) <= 0)
            {
                returnStr[0] = "1";
                returnStr[1] = "拣选数量必须大于0,请检查";
                return returnStr;
            }
            // Free-gift lines ("True") may never exceed the order, even when an allowance exists.
            if (FIsFree == "True")
            {
                if (decimal.Parse(curNum) + pickNum > decimal.Parse(orderNum))
                {
                    returnStr[0] = "1";
                    returnStr[1] = "【赠品】拣选数量不能大于订单数,请检查";
                    return returnStr;
                }
            }

            // With isexcess "2" the allowance is fixed, and the limit is orderNum + excessnum. For
            // 100 + 5 = 105, with 98 already staged, a pick of 8 fails.
            if (isexcess == "2")//实际值
            {

                if (decimal.Parse(curNum) + pickNum > decimal.Parse(orderNum) + decimal.Parse(excessnum))
                {
                    returnStr[0] = "1";
                    returnStr[1] = "拣选数量不能大于订单数+可超发数量,请检查";
                    return returnStr;
                }
            }
            else if (isexcess == "1")//比率值
            {
                // With isexcess "1" the allowance is a ratio, and the limit is orderNum × (1 +
                // excessnum). An excessnum of 0.1 on 100 gives 110.
                if (decimal.Parse(curNum) + pickNum > decimal.Parse(orderNum) * (decimal.Parse(excessnum) + 1))
                {
                    returnStr[0] = "1";
                    returnStr[1] = "拣选数量不能大于订单数+可超发数量,请检查";
                    return returnStr;
                }
            }
            else
            {
                // Any other mode, including the default '0', allows no over-pick.
                if (decimal.Parse(curNum) + pickNum > decimal.Parse(orderNum))
                {
                    returnStr[0] = "1";
                    returnStr[1] = "拣选数量不能大于订单数,请检查";
                    return returnStr;
                }
            }

            return returnStr;
        }

        #endregion

        #region 汇总播种，相关方法

        #region 汇总播种单拣选相关方法

        /// <summary>
        /// 查询是否存在未完成的任务组号(播种单拣选)
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetUnConfirmTask_BZ(string warehouseCode, string operatorCode, string DBNo)
        {
            string[] returnStr = new string[2];
            // The same finished but unconfirmed test as GetUnConfirmTask, applied to WH_PICKBZ_H.
            string sql = " select top 1 groupno From WH_PICKBZ_h a Where a.warehouseCode = '" + EscapeSql(warehouseCode) + "' and a.taskstatus = '2' and pickman ='" + EscapeSql(operatorCode) + "' and not exists (select id from WH_PICKBZ_H Where warehousecode = a.warehousecode and groupno = a.groupno and taskstatus in ('0','1'))";

            string[,] retArray = api._QueryData(sql, DBNo);

            if (retArray[0, 0] == "0")
            {
                returnStr[0] = "A";
                returnStr[1] = retArray[1, 0];
            }
            else if (retArray[0, 0] == "1")//没有查询到记录
            {
                returnStr[0] = "1";
            }
            else if (retArray[0, 0] == "-1")//错误
            {
                returnStr[0] = "-1";
                returnStr[1] = "查询未提交任务出错:" + retArray[0, 1];
            }
            return returnStr;

        }
        /// <summary>
        /// 获取操作员是否存在未完成的任务(播种单拣选),如果有,返回该任务,若没有则查询新任务
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="operatorCode"></param>
        /// <returns></returns>
        public string[,] GetOccupyTask_BZ(string warehouseCode, string orderCode, string cl054, string cl034, string areaCode, string toolCode, string operatorCode, string DBNo)
        {
            //查询未提交的任务
            string[] unConfirmArr = GetUnConfirmTask_BZ(warehouseCode, operatorCode, DBNo);


            // Same short-circuit as GetOccupyTask: a pending group comes back as a 2x2 array with
            // the confirm prompt.
            if (unConfirmArr[0] != "1")
            {
                string[,] retStr = new string[2, 2];
                retStr[0, 0] = unConfirmArr[0];
                retStr[0, 1] = "存在已完成未确认的任务,是否确认?";
                retStr[1, 0] = unConfirmArr[1];
                return retStr;
            }
            else
            {
                // Unlike the WH_PICK version, no customer filter applies. Every so_order_h with
                // hdcode equal to the pick code is listed.
                string str_custorderlist = "(select distinct LEFT(aa,LEN(aa)-1) as hobby FROM (select (SELECT ordercode+',' FROM so_order_h WHERE hdcode = a.pickcode FOR XML PATH('')) AS aa from so_order_h b where hdcode = a.pickcode) aa)";

                // Resumes a group this operator holds at '1'. The columns differ from
                // GetOccupyTask: there is no customer, platcode or bill type.
                string sql = " select top 1 groupno,gather_waveno,toolcode,areacode,(select count(*) from WH_PICKBZ_h where warehousecode = a.warehousecode and  groupno = a.groupno) allTaskCnt, (select count(*) from WH_PICKBZ_h where warehousecode = a.warehousecode and  groupno = a.groupno and taskstatus in ('2','3','4','5')) finishedTaskCnt,pickcode," + str_custorderlist + " From WH_PICKBZ_H a Where warehouseCode = '" + warehouseCode + "' and pickman = '" + operatorCode + "' and taskstatus in ('1')";

                string[,] retArray = api._QueryData(sql, DBNo);

                if (retArray[0, 0] == "1")//没有查询到记录
                {
                    return GetExNewTask_BZ(warehouseCode, orderCode, cl054, cl034, areaCode, toolCode, operatorCode, DBNo);
                }
                else
                {
                    retArray[0, 0] = "S";
                    return retArray;
                }

            }
        }

        /// <summary>
        /// 获取新任务(播种单拣选)
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="orderCode"></param>
        /// <param name="areaCode"></param>
        /// <param name="toolCode"></param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[,] GetExNewTask_BZ(string warehouseCode, string orderCode, string cl054, string cl034, string areaCode, string toolCode, string operatorCode, string DBNo)
        {
            string str_custorderlist = "(select distinct LEFT(aa,LEN(aa)-1) as hobby FROM (select (SELECT ordercode+',' FROM so_order_h WHERE hdcode = a.pickcode FOR XML PATH('')) AS aa from so_order_h b where hdcode = a.pickcode) aa)";

            string sql;

            // Same candidate rule as GetExNewTask, applied to WH_PICKBZ_H. orderCode matches
            // pickcode directly, and the only other filters are area and tool.
            sql = " select top 1 groupno,gather_waveno,toolcode,areacode,(select count(*) from WH_PICKBZ_H where warehousecode = a.warehousecode and groupno = a.groupno) allTaskCnt, (select count(*) from WH_PICKBZ_H where warehousecode = a.warehousecode and  groupno = a.groupno and taskstatus in ('2','3','4','5')) finishedTaskCnt,pickcode," + str_custorderlist + " From WH_PICKBZ_H a Where warehouseCode = '" + warehouseCode + "' and isnull(dpsstatus,'N') = 'N' and taskstatus = '0' ";

            if (orderCode.Trim().Length > 0)
            {
                sql = sql + " and pickcode ='" + orderCode + "'";
            }
            //cl054=1转暂存区
            if (cl054 == "1")
            {
                #region cl054判断部分
                // The same area permission steps as in GetExNewTask, returning the same 2D refusal
                // arrays.
                string zcq_select_sql = " select areacode from sm_pickarea where staffcode = '" + operatorCode + "' and warehousecode = '" + warehouseCode + "' and ustatus='Y' ";

                string[,] zcqRetArray = api._QueryData(zcq_select_sql, DBNo);

                if (zcqRetArray[0, 0] == "0")
                {
                    #region 查询是否有特殊权限
                    string zcq_select_sql_special = " select areacode from sm_pickarea where staffcode = '" + operatorCode + "' and warehousecode = '" + warehouseCode + "' and ustatus='Y' and isspecial ='Y' ";

                    string[,] zcqRetArray_special = api._QueryData(zcq_select_sql_special, DBNo);
                    if (zcqRetArray_special[0, 0] == "0")
                    {
                        //有公共拣选权限
                    }
                    else if (zcqRetArray_special[0, 0] == "-1")
                    {
                        zcqRetArray_special[0, 1] = "查询区域拣选权限出错1,请重试:" + zcqRetArray_special[0, 1];
                        return zcqRetArray_special;
                    }
                    else if (zcqRetArray_special[0, 0] == "1")
                    {
                        if (areaCode.Trim().Length > 0)
                        {
                            string zcq_select_sql_usercode = " select areacode from sm_pickarea where staffcode = '" + operatorCode + "' and warehousecode = '" + warehouseCode + "' and ustatus='Y' and areacode ='" + areaCode.Trim() + "' ";

                            string[,] zcqRetArray_usercode = api._QueryData(zcq_select_sql_usercode, DBNo);
                            if (zcqRetArray_usercode[0, 0] == "0")
                            {
                                //有拣选权限
                            }
                            else if (zcqRetArray_usercode[0, 0] == "-1")
                            {
                                zcqRetArray_usercode[0, 1] = "查询区域拣选权限出错1,请重试:" + zcqRetArray_usercode[0, 1];
                                return zcqRetArray_usercode;
                            }
                            else if (zcqRetArray_usercode[0, 0] == "1")//没有查询到记录
                            {
                                zcqRetArray_usercode[0, 1] = "您没有该区域的拣选权限，请联系信息管理员";
                                return zcqRetArray_usercode;
                            }
                        }
                        sql = sql + " and areacode in(select areacode from sm_pickarea where staffcode = '" + operatorCode + "' and warehousecode = '" + warehouseCode + "' and ustatus='Y' ) ";
                    }
                    #endregion
                }
                else if (zcqRetArray[0, 0] == "-1")
                {
                    zcqRetArray[0, 1] = "查询区域拣选权限出错,请重试:" + zcqRetArray[0, 1];
                    return zcqRetArray;
                }
                else if (zcqRetArray[0, 0] == "1")//没有查询到记录
                {
                    zcqRetArray[0, 1] = "您没有任何区域的拣选权限，请联系信息管理员";
                    return zcqRetArray;
                }
                #endregion
            }

            if (areaCode.Trim().Length > 0)
            {
                if (cl034 == "0")//允许跨区拣选
                { }
                else//混合推荐
                {
                    // Here dpsstatus is wrapped in isnull, so NULL counts as 'N' inside the EXISTS
                    // clause.
                    sql += " and exists (select groupno from WH_PICKBZ_H Where warehousecode = a.warehouseCode  and isnull(dpsstatus,'N') = 'N'  and taskstatus = '0' and areacode = a.areaCode)";
                }
                sql = sql + " and areacode = '" + areaCode + "'";
            }

            if (toolCode.Trim() != string.Empty)
            {
                sql = sql + " and toolcode = '" + toolCode + "'";
            }


            sql = sql + " order by startdate,starttime,groupno";

            string[,] retArray = api._QueryData(sql, DBNo);
            return retArray;
        }
        /// <summary>
        /// 释放任务(播种单拣选)
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="groupno"></param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] ReleaseTask_BZ(string warehouseCode, string groupNo, string operatorCode, string DBNo)
        {
            string[] returnStr = new string[2];

            string sql;
            string[,] retArray;
            string[] retStr;

            // Same three steps as ReleaseTask, applied to wh_pickbz_h: refuse once picking
            // started, refuse if another operator holds the group, then reset this operator's '1'
            // rows to '0'.
            sql = "select taskstatus from wh_pickbz_h where warehousecode = '" + warehouseCode + "' and groupno = '" + groupNo + "' and pickman = '" + operatorCode + "' and taskstatus in('2','3')";
            retArray = api._QueryData(sql, DBNo);
            if (retArray[0, 0] == "0")
            {
                returnStr[0] = "1";
                returnStr[1] = "该组任务已经开始拣选，不能释放";
                return returnStr;
            }
            else if (retArray[0, 0] == "-1")
            {
                returnStr[0] = "1";
                returnStr[1] = "释放失败,请重试" + retArray[0, 1];
                return returnStr;
            }

            sql = "select pickman from wh_pickbz_h where warehousecode = '" + warehouseCode + "' and groupno = '" + groupNo + "' and taskstatus in('1','2','3','4','5')";
            retArray = api._QueryData(sql, DBNo);
            if (retArray[0, 0] == "0")
            {
                if (retArray[1, 0] != operatorCode)
                {
                    returnStr[0] = "1";
                    returnStr[1] = "该组任务已被" + retArray[1, 0] + "领取，不需要释放";
                    return returnStr;
                }
            }
            else if (retArray[0, 0] == "-1")
            {
                returnStr[0] = "1";
                returnStr[1] = "释放失败,请重试" + retArray[0, 1];
                return returnStr;
            }

            sql = "update wh_pickbz_h set taskstatus = '0',pickman = ''  where  warehousecode = '" + warehouseCode + "' and groupno = '" + groupNo + "' and taskstatus ='1' and pickman ='" + operatorCode + "'";
            retStr = api.ExecSQL(sql, DBNo);

            if (retStr[0] == "0")
            {
                returnStr[0] = "0";
            }
            else
            {
                returnStr[0] = "1";
                returnStr[1] = "释放失败,请重试" + retStr[1];
            }
            return returnStr;
        }
        /// <summary>
        /// 执行拣选(播种单拣选)
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="groupNo"></param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] DoTask_BZ(string warehouseCode, string groupNo, string operatorCode, string DBNo)
        {
            string[] returnStr;
            // There is no pick-code path here. On success, slot 1 holds whatever the claim
            // returned.
            returnStr = OccupyTask_BZ(warehouseCode, groupNo, operatorCode, DBNo);
            if (returnStr[0] == "0")
            {
                // Re-read after the claim, because the guarded update may have changed none of
                // this operator's rows.
                string sql = "select id from wh_pickbz_h where warehousecode ='" + warehouseCode + "' and  groupno ='" + groupNo + "' and taskstatus ='1' and pickman='" + operatorCode + "' ";

                string[,] retArray = api._QueryData(sql, DBNo);
                if (retArray[0, 0] == "1")
                {
                    returnStr[0] = "1";
                    returnStr[1] = "任务未领取成功，请重新领取任务";
                    return returnStr;
                }
                returnStr[0] = "0";
            }

            return returnStr;
        }
        /// <summary>
        /// 执行拣选(播种单拣选)
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="groupno"></param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] OccupyTask_BZ(string warehouseCode, string groupNo, string operatorCode, string DBNo)
        {
            string[] returnStr = new string[2];
            string sql = string.Empty;
            string[,] retArray;


            // Reads the holder of the group's rows at '0' or '1'. No such row means the group has
            // no open work.
            sql = "select pickman,dbo.getusername_f(pickman) from WH_PICKBZ_H where warehousecode = '" + warehouseCode + "' and groupno = '" + groupNo + "' and taskstatus in ('0','1')";
            retArray = api._QueryData(sql, DBNo);
            if (retArray[0, 0] == "1")
            {
                returnStr[0] = "1";
                returnStr[1] = "该组任务已完成拣选，请检查";
                return returnStr;
            }
            else if (retArray[0, 0] == "-1")
            {
                returnStr[0] = "-1";
                returnStr[1] = "校检任务信息出错，请检查";
                return returnStr;
            }

            if (retArray[1, 0] == "")
            {
                returnStr = Check_WH_PICK_BZ(warehouseCode, groupNo, operatorCode, DBNo);
                if (returnStr[0] != "0")
                {
                    return returnStr;
                }
                // Returns the claim statement's result directly. Unlike OccupyTask, slot 1 does
                // not get the group number.
                return Insert_WH_PICK_OCCUPY_BZ(warehouseCode, groupNo, operatorCode, DBNo);

            }
            else
            {
                if (operatorCode == retArray[1, 0])
                {
                    returnStr[0] = "0";
                }
                else
                {
                    returnStr[0] = "1";
                    returnStr[1] = "该任务已被:" + retArray[1, 0] + "--" + retArray[1, 1] + "占用,请检查";
                }
            }
            return returnStr;
        }

        public string[] Check_WH_PICK_BZ(string warehouseCode, string groupNo, string operatorCode, string DBNo)
        {
            string[] returnStr = new string[2];

            // Succeeds when the group has any wh_pickbz_h row. No rows, or a query error, give
            // "1".
            string sql = "select distinct taskstatus from wh_pickbz_h where warehousecode = '" + warehouseCode + "' and groupno = '" + groupNo + "'";

            string[,] retArray = api._QueryData(sql, DBNo);
            if (retArray[0, 0] == "0")
            {
                returnStr[0] = "0";
                return returnStr;
            }
            else if (retArray[0, 0] == "1")
            {
                returnStr[0] = "1";
                returnStr[1] = "组号:" + groupNo + "任务不存在,请检查";
            }
            else if (retArray[0, 0] == "-1")
            {
                returnStr[0] = "1";
                returnStr[1] = "校检任务占用出错，请检查";
            }
            return returnStr;
        }
        public string[] Insert_WH_PICK_OCCUPY_BZ(string warehouseCode, string groupNo, string operatorCode, string DBNo)
        {
            List<string> sqlList = new List<string>();

            // Same guarded claim as Insert_WH_PICK_OCCUPY: only rows at '0' with no pickman move
            // to '1' for this operator.
            string sql = string.Format("update wh_pickbz_h set taskstatus = '1',pickman ='" + operatorCode + "' Where warehousecode = '{0}' and groupno = '{1}' and taskstatus ='0' and isnull(pickman,'')='' ", warehouseCode, groupNo);
            sqlList.Add(sql);
            string[] retStr = api.ExecSQLS(sqlList.ToArray(), DBNo);
            return retStr;
        }
        /// <summary>
        /// 获取条码对应的产品拣选编码(播种单拣选)
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="pickCode"></param>
        /// <param name="barcode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetInvcodeByBarCode_BZ(string warehouseCode, string pickCode, string barcode, string DBNo)
        {
            string[] returnStr = new string[2];

            //指定条码需在此查询条件内
            string strSql = " and invcode in (select invcode from wh_pickbz_h Where  warehousecode = '" + warehouseCode + "' and pickCode = '" + pickCode + "')";


            // Matches are limited to items on any WH_PICKBZ_H row of this pick code.
            string[,] retArray = pb.GetInvcodeByBarcode(barcode, strSql, DBNo);

            if (retArray[0, 0] == "0")
            {
                if (retArray.GetLength(0) == 2)
                {
                    returnStr[0] = "0";
                    returnStr[1] = retArray[1, 0];
                }
                else
                {
                    returnStr[0] = "A";
                    returnStr[1] = retArray[1, 0];
                }
            }
            else if (retArray[0, 0] == "1")
            {
                returnStr[0] = "1";
                returnStr[1] = "条码无对应商品编码或在单据中不存在,请检查";
            }
            else if (retArray[0, 0] == "-1")
            {
                returnStr[0] = "-1";
                returnStr[1] = retArray[0, 1];
            }
            return returnStr;
        }
        /// <summary>
        /// 验证托盘是否存在或是否符合添加条件(播种单拣选)
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="groupNo"></param>
        /// <param name="palletCode"></param>
        /// <param name="id"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] CheckPickPalletcodeStatus_BZ(string warehouseCode, string groupNo, string palletCode, string id, string DBNo)
        {
            string[] returnStr = new string[2];

            string sql = "select usestatus from BD_PALLETINFO Where palletcode = '" + palletCode + "' and warehousecode = '" + warehouseCode + "'";

            string[,] retArray = api._QueryData(sql, DBNo);
            if (retArray[0, 0] == "0")
            {
                string usestatus = retArray[1, 0].Trim();

                if (usestatus == WmsTools.OrderStatus.ClsStatus.UseStatus.unUsed)
                {
                    returnStr[0] = "0";
                }
                else
                {
                    //是否存在非当前组的任务
                    sql = "select id From WH_PICKBZ_H a Where warehousecode = '" + warehouseCode + "' and groupNo = '" + groupNo + "'and tpalletcode = '" + palletCode + "' and exists (select id from WH_PICKBZ_H b where a.warehousecode = b.warehousecode and a.tpalletcode = b.tpalletcode  and a.pickcode <> b.pickcode and b.taskstatus not in ('4','5'))";

                    // Same pallet rule as CheckPickPalletcodeStatus, applied to WH_PICKBZ_H: any
                    // open row of another pick code on this pallet rejects it.
                    string[,] retArray1 = api._QueryData(sql, DBNo);
                    if (retArray1[0, 0] == "0")
                    {
                        returnStr[0] = "-1";
                        returnStr[1] = "该托盘存在其他拣选单号的任务,请检查";
                        return returnStr;
                    }
                    else if (retArray1[0, 0] == "1")
                    {
                        //是否占用当前组的其他任务
                        sql = "select id From WH_PICKBZ_H a Where warehousecode = '" + warehouseCode + "' and groupNo = '" + groupNo + "'and tpalletcode = '" + palletCode + "' and taskstatus not in ('4','5') and pickcode = (select top 1 pickcode from WH_PICKBZ_H where id = " + id + ")";

                        // The in-use pallet must already carry an open row of this group for the
                        // pick code of task id.
                        string[,] retArray2 = api._QueryData(sql, DBNo);

                        if (retArray2[0, 0] == "1")
                        {
                            returnStr[0] = "1";
                            returnStr[1] = "该托盘已被其他任务占用,请检查";
                            return returnStr;
                        }
                        else if (retArray2[0, 0] == "-1")
                        {
                            returnStr[0] = "-1";
                            returnStr[1] = "校检托盘任务占用信息出错,请重试";
                            return returnStr;
                        }
                        returnStr[0] = "0";
                    }
                    else if (retArray1[0, 0] == "-1")
                    {
                        returnStr[0] = "-1";
                        returnStr[1] = "校检托盘任务信息出错,请重试";
                        return returnStr;
                    }
                }
            }
            else if (retArray[0, 0] == "1")
            {
                returnStr[0] = "A";
                returnStr[1] = "未找到该托盘信息,请检查";
            }
            else if (retArray[0, 0] == "-1")
            {
                returnStr[0] = "-1";
                returnStr[1] = "校检托盘信息出错,请重试";
            }
            return returnStr;
        }

        /// <summary>
        /// 获取订单任务信息(播种单拣选)
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="groupNo"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetTaskInfo_BZ(string warehouseCode, string groupNo, string DBNo)
        {
            string[] returnStr = new string[2];
            List<Dictionary<string, object>> dList = new List<Dictionary<string, object>>();

            //产品名称/包装
            string sql = "select top 1 a.id,a.storagecode,a.areacode,palletcode,a.invcode,producedate,expirydate,producenum,round(cast((tasknum - picknum) / dbo.getpackage(a.invcode) as float),2) taskpack, cast((tasknum - picknum) as float) tasknum,b.invname,b.invspec,cast(dbo.getpackage(a.invcode) as float) as package,(select top 1 ispiece from BD_INVENTORY_PROPERTY Where invcode = a.invcode and warehousecode='" + warehouseCode + "') ispiece,'' platcode,cast(b.qualitydaynum as int) AS qualitydaynum,d.ctrstatus,dbo.getAreaShortName(a.warehousecode,a.areacode) areashortname,isnull(a.producenum_in,'') as producenum_in,isnull(a.producenum_Pro,'') as producenum_Pro ,isnull(a.producenum_supplier,'') as producenum_supplier,isnull(d.ctrdate,'N') as ctrdate,isnull(d.Isproducenum_in,'N') as Isproducenum_in,isnull(d.Isproducenum_Pro,'N') as Isproducenum_Pro,isnull(d.Isproducenum_supplier,'N') as Isproducenum_supplier  from WH_PICKBZ_H a,BD_INVENTORYINFO b,BD_STORAGEINFO c,BD_INVENTORY_property d  Where a.invcode = b.invcode and a.warehousecode = c.warehousecode and a.warehousecode = d.warehousecode and a.storagecode = c.storagecode and a.invcode = d.invcode  and a.warehousecode = '" + warehouseCode + "' and a.groupNo = '" + groupNo + "' and taskstatus = '1' order by orderno";

            string[,] retArray = api._QueryData(sql, DBNo);

            // Same shape as GetTaskInfo_ZG, but from WH_PICKBZ_H, with an empty platcode column
            // and no row filter. It always returns the next open row by orderno.
            dList = api.QueryDataList(sql, DBNo);

            if (dList.Count == 1)
            {
                returnStr[0] = pf.GetDictionaryValue(dList[0], "errNo");
                returnStr[1] = pf.GetDictionaryValue(dList[0], "errMsg");
                return returnStr;
            }
            dList.RemoveAt(0);

            returnStr[0] = "0";
            returnStr[1] = JsonConvert.SerializeObject(dList);
            return returnStr;
        }

        /// <summary>
        /// 确认拣选(播种单拣选)
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="id"></param>
        /// <param name="taskNum"></param>
        /// <param name="num"></param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] ConfirmPick_BZ(string warehouseCode, string id, decimal taskNum, decimal num, string palletcode, string type, string operatorCode, string DBNo)
        {
            string[] returnStr = new string[2];
            string sql = "";


            // id is concatenated unquoted, so it must be numeric.
            if (!pf.IsNumber(id))
            {
                returnStr[0] = "1";
                returnStr[1] = "该条任务不存在" + id;
                return returnStr;
            }

            sql = "select taskstatus, pickman from WH_PICKBZ_H where id = " + id;

            string[,] retArray = api._QueryData(sql, DBNo);

            if (retArray[0, 0].Equals("1"))
            {
                returnStr[0] = "1";
                returnStr[1] = "该条任务不存在" + id;
                return returnStr;
            }
            else if (retArray[0, 0].Equals("0"))
            {
                // Rows already at '2' to '5', or still unclaimed at '0', are refused. A row at '1'
                // proceeds to the writes.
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

            //托盘表
            List<string> sqlList = new List<string>();

            // The target pallet is marked in use as part of the same batch.
            sql = "update BD_PALLETINFO set usestatus ='1' Where  palletcode = '" + palletcode + "'";
            sqlList.Add(sql);

            // Moves the row to '2', adds num to picknum, stamps the date, time and operator, and
            // stores the pallet as tpalletcode, which the pallet checks and the sowing queries
            // read.
            sql = "update WH_PICKBZ_H set taskstatus='2',picknum =picknum + " + num + ",pickdate = convert(varchar(10),getdate(),23),picktime = convert(varchar(10),getdate(),108),pickman = '" + operatorCode + "',tpalletcode = '" + palletcode + "' Where id = " + id;
            sqlList.Add(sql);


            // The stock row linked through stockid must still hold at least num and have at least
            // taskNum reserved. The check runs before anything is sent, so a failure leaves
            // nothing changed.
            sql = "select a.id from WH_STOCK a, WH_PICKBZ_H b Where a.id = b.stockid and b.id = " + id + " and a.num >= " + num + " and a.tasknum >= " + taskNum;
            string[,] stockArray = api._QueryData(sql, DBNo);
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

            string stockid = stockArray[1, 0];


            // Releases taskNum from the reservation and removes num from stock. If 10 were
            // reserved and 8 picked, tasknum drops by 10 and num by 8.
            sql = "update WH_STOCK set tasknum = tasknum - " + taskNum + ",num = num - " + num + " Where id = " + stockid;
            sqlList.Add(sql);

            // Adds the GetStockChangeSQL statement for -num. All four statements then go in one
            // ExecSQLS call.
            sql = pf.GetStockChangeSQL(-num, id, stockid, type, "0");
            sqlList.Add(sql);

            returnStr = api.ExecSQLS(sqlList.ToArray(), DBNo);

            return returnStr;
        }


        /// <summary>
        /// 确认整组拣选(播种单拣选)
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="groupNo"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] ConfirmTask_BZ(string warehouseCode, string groupNo, string DBNo)
        {
            string[] returnStr = new string[2];
            string sql = "";
            if (groupNo == string.Empty)
            {
                returnStr[0] = "1";
                returnStr[1] = "任务组号不能为空,请检查";
                return returnStr;
            }

            // Refuses while any row of the group is still at '1'. For example, two open rows give
            // a message naming 2.
            sql = "select count(*) From WH_PICKBZ_H where warehousecode = '" + warehouseCode + "' and groupno = '" + groupNo + "' and taskstatus in('1')";
            string[,] retArray = api._QueryData(sql, DBNo);
            if (retArray[0, 0] == "0")
            {
                if (Convert.ToInt32(retArray[1, 0]) != 0)
                {
                    returnStr[0] = "1";
                    returnStr[1] = "存在" + retArray[1, 0] + "条未拣选完成的任务,请先完成";
                    return returnStr;
                }

                //修改任务状态

                List<string> sqlList = new List<string>();

                // Moves the group's picked rows from '2' to '3', the status GetExNewTask_BZ_BZ
                // requires before offering a pick code for sowing.
                sql = "update WH_PICKBZ_H set confirmtime = convert(varchar(10),getdate(),120),taskstatus='3' Where warehousecode = '" + warehouseCode + "' and groupno = '" + groupNo + "' and taskstatus = '2'";
                sqlList.Add(sql);

                string[] retStr = api.ExecSQLS(sqlList.ToArray(), DBNo);

                if (retStr[0] == "0")
                {
                    returnStr[0] = "0";
                }
                else
                {
                    returnStr[0] = "1";
                    returnStr[1] = "确认失败,请重试" + retStr[1];
                    return returnStr;
                }
            }
            else if (retArray[0, 0] == "1")
            {
                returnStr[0] = "1";
                returnStr[1] = "校检组任务信息异常,请重试" + retArray[1, 0];
                return returnStr;
            }
            else if (retArray[0, 0] == "-1")
            {
                returnStr[0] = "1";
                returnStr[1] = "校检组任务信息异常,请重试" + retArray[1, 0];
                return returnStr;
            }
            return returnStr;
        }




        #endregion

        #region 汇总单播种相关方法

        /// <summary>
        /// 查询是否存在未完成的任务号(播种)
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetUnConfirmTask_BZ_BZ(string warehouseCode, string operatorCode, string DBNo)
        {
            string[] returnStr = new string[2];
            // Finds a pick code whose rows are all at '4' with at least one held by this operator
            // as bzman. Slot 1 gets the pick code.
            string sql = " select top 1 pickcode,tpalletcode From WH_PICKBZ_h a Where a.warehouseCode = '" + warehouseCode + "' and a.taskstatus = '4' and bzman ='" + operatorCode + "' and not exists (select id from WH_PICKBZ_H Where warehousecode = a.warehousecode and pickcode = a.pickcode and taskstatus != '4')";

            string[,] retArray = api._QueryData(sql, DBNo);

            if (retArray[0, 0] == "0")
            {
                returnStr[0] = "A";
                returnStr[1] = retArray[1, 0];
            }
            else if (retArray[0, 0] == "1")//没有查询到记录
            {
                returnStr[0] = "1";
            }
            else if (retArray[0, 0] == "-1")//错误
            {
                returnStr[0] = "-1";
                returnStr[1] = "查询未提交任务出错:" + retArray[0, 1];
            }
            return returnStr;

        }
        /// <summary>
        /// 获取操作员是否存在未完成的任务(播种),如果有,返回该任务,若没有则查询新任务
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="operatorCode"></param>
        /// <returns></returns>
        public string[,] GetOccupyTask_BZ_BZ(string warehouseCode, string palletCode, string operatorCode, string DBNo)
        {
            string str_custorderlist = "(select distinct LEFT(aa,LEN(aa)-1) as hobby FROM (select (SELECT ordercode+',' FROM so_order_h WHERE hdcode = a.pickcode FOR XML PATH('')) AS aa from so_order_h b where hdcode = a.pickcode) aa)";

            // An existing claim is a pick code with a row at '4' held by this operator, whose rows
            // are all at '3' or '4'.
            string sql = " select top 1 pickCode,tpalletcode from WH_PICKBZ_H a Where warehouseCode = '" + warehouseCode + "' and bzman = '" + operatorCode + "' and taskstatus='4' and not exists (select pickcode from WH_PICKBZ_H where warehousecode = a.warehousecode and pickcode=a.pickcode and taskstatus not in ('3','4'))";

            string[,] retArray = api._QueryData(sql, DBNo);

            if (retArray[0, 0] == "1")//没有查询到记录
            {
                return GetExNewTask_BZ_BZ(warehouseCode, palletCode, operatorCode, DBNo);
            }
            else if (retArray[0, 0] == "0")
            {
                string pickcode = retArray[1, 0];
                string tpalletcode = retArray[1, 1];
                // Builds a 2x2 "S" answer with the pick code and the pallet, so the screen resumes
                // that pick code.
                retArray = new string[2, 2];
                retArray[0, 0] = "S";
                retArray[0, 1] = "存在已占用的任务,请先完成";
                retArray[1, 0] = pickcode;
                retArray[1, 1] = tpalletcode;
            }
            return retArray;
        }

        /// <summary>
        /// 获取新任务(播种)
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="palletCode"></param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[,] GetExNewTask_BZ_BZ(string warehouseCode, string palletCode, string operatorCode, string DBNo)
        {

            // A pick code is offered when one of its rows is on the scanned pallet (a NULL pallet
            // matches an empty palletCode), its dpsstatus is not set, and every row of the pick
            // code is at '3', meaning picking was confirmed by ConfirmTask_BZ.
            string sql = " select top 1 pickcode,tpalletcode  From WH_PICKBZ_H a Where warehouseCode = '" + warehouseCode + "' and isnull(tpalletcode,'')='" + palletCode + "' and isnull(dpsstatus,'N') = 'N' and taskstatus in  ('3') and not exists (select pickcode from WH_PICKBZ_H where warehousecode = a.warehousecode and pickcode=a.pickcode and taskstatus !='3' )";

            string[,] retArray = api._QueryData(sql, DBNo);
            return retArray;
        }

        /// <summary>
        /// 执行播种(播种)
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="pickCode"></param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] OccupyTask_BZ_BZ(string warehouseCode, string pickCode, string palletCode, string operatorCode, string DBNo)
        {
            string[] returnStr = new string[2];
            string sql = string.Empty;
            string[,] retArray;

            // Reads bzman for the pick code's rows at '3' or '4'. No such row gives "1".
            sql = "select bzman,dbo.getusername_f(bzman) from WH_PICKBZ_H where warehousecode = '" + warehouseCode + "' and pickCode = '" + pickCode + "' and taskstatus in ('3','4')";
            retArray = api._QueryData(sql, DBNo);
            if (retArray[0, 0] == "1")
            {
                returnStr[0] = "1";
                returnStr[1] = "该组任务已完成拣选，请检查";
                return returnStr;
            }
            else if (retArray[0, 0] == "-1")
            {
                returnStr[0] = "-1";
                returnStr[1] = "校检任务信息出错，请检查";
                return returnStr;
            }

            // An empty bzman on the first row means nobody is sowing this pick code yet.
            if (retArray[1, 0] == "")
            {
                returnStr = Check_WH_PICK_BZ_BZ(warehouseCode, pickCode, operatorCode, DBNo);
                if (returnStr[0] != "0")
                {
                    return returnStr;
                }
                // The claim result is returned directly.
                return Insert_WH_PICK_OCCUPY_BZ_BZ(warehouseCode, pickCode, palletCode, operatorCode, DBNo);

            }
            else
            {
                if (operatorCode == retArray[1, 0])
                {
                    returnStr[0] = "0";
                }
                else
                {
                    returnStr[0] = "1";
                    returnStr[1] = "该任务已被:" + retArray[1, 0] + "--" + retArray[1, 1] + "占用,请检查";
                }
            }
            return returnStr;
        }

        public string[] Check_WH_PICK_BZ_BZ(string warehouseCode, string pickCode, string operatorCode, string DBNo)
        {
            string[] returnStr = new string[2];
            // Refuses when a row at '4' is held by another sower. No row at '4' counts as success.
            string sql = "select bzman,dbo.getusername_f(bzman) from wh_pickbz_h where warehouseCode ='" + warehouseCode + "' and pickCode='" + pickCode + "' and taskstatus = '4' ";
            string[,] retArray = api._QueryData(sql, DBNo);
            if (retArray[0, 0] == "0")
            {
                if (retArray[1, 0] != operatorCode)
                {
                    returnStr[0] = "1";
                    returnStr[1] = "该任务已被【" + retArray[1, 1] + "】占用,请检查";
                    return returnStr;
                }
            }
            else if (retArray[0, 0] == "1")
            {
                returnStr[0] = "0";
            }
            else if (retArray[0, 0] == "-1")
            {
                returnStr[0] = "1";
                returnStr[1] = "校检任务占用出错，请检查";
            }
            return returnStr;
        }

        public string[] Insert_WH_PICK_OCCUPY_BZ_BZ(string warehouseCode, string pickCode, string palletCode, string operatorCode, string DBNo)
        {
            List<string> sqlList = new List<string>();
            // Moves every row of the pick code in the warehouse to '4' with this sower as bzman.
            // The caller's checks are the only condition.
            string sql = "update wh_pickbz_h set taskstatus='4',bzman='" + operatorCode + "' where warehousecode ='" + warehouseCode + "' and pickCode = '" + pickCode + "'";
            sqlList.Add(sql);
            string[] retStr = api.ExecSQLS(sqlList.ToArray(), DBNo);
            return retStr;
        }

        /// <summary>
        /// 提交播种记录
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="palletCode"></param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] ConfirmBZ_BZ(string warehouseCode, string pickCode, string invCode, string id, string palletCode, decimal num, string operatorCode, string DBNo)
        {
            string[] returnStr = new string[2];
            string sql;

            #region 校验播种任务

            // Reads the line's orderstatus, the remaining quantity (ordernum - outnum), bzwareno,
            // and the available quantity from dbo.GetKyNumByInvCode_BZ. id goes in unquoted.
            sql = "select orderstatus,ordernum-outnum,bzwareno,dbo.GetKyNumByInvCode_BZ(warehousecode,pickcode,invcode,hdcodeb_ID) from wh_pickbz_b where warehousecode='" + warehouseCode + "' and pickCode = '" + pickCode + "' and invcode = '" + invCode + "' and id=" + id;
            string[,] retArray = api._QueryData(sql, DBNo);


            if (retArray[0, 0].Equals("1"))
            {
                returnStr[0] = "1";
                returnStr[1] = "该条任务不存在" + id;
                return returnStr;
            }
            else if (retArray[0, 0].Equals("0"))
            {
                // Only lines at '0' or '1' can be sown.
                if (retArray[1, 0] != "0" && retArray[1, 0] != "1")
                {
                    returnStr[0] = "1";
                    returnStr[1] = "该条任务已播完，请检查";
                    return returnStr;
                }
                // num may not exceed the remaining quantity. Ordered 6 with 4 out leaves 2, so a
                // num of 3 fails.
                if (decimal.Parse(retArray[1, 1]) - num < 0)
                {
                    returnStr[0] = "1";
                    returnStr[1] = "播种数不能超过剩余任务数,请检查";
                    return returnStr;
                }
                // The available quantity must also be positive and at least num.
                if (decimal.Parse(retArray[1, 3]) <= 0 || decimal.Parse(retArray[1, 3]) < num)
                {
                    returnStr[0] = "1";
                    returnStr[1] = "播种数不能超过拣选数,请检查";
                    return returnStr;
                }
            }
            else
            {
                returnStr[0] = "1";
                returnStr[1] = "查询任务状态出错" + retArray[0, 1];
                return returnStr;
            }
            #endregion

            #region 获取事务操作SQL

            List<string> sqlList = new List<string>();

            // Marks the line '1', records the sower, and adds num to outnum.
            sql = "update WH_PICKBZ_B set orderstatus='1',bzman='" + operatorCode + "' ,outnum =outnum + " + num + " Where  warehousecode='" + warehouseCode + "' and pickCode = '" + pickCode + "' and invcode = '" + invCode + "' and id = " + id;
            sqlList.Add(sql);

            // A detail row records the pallet, bzwareno and the sower, with the date and time from
            // dbo.getdatetime.
            sql = "insert into wh_pickbz_detail (warehousecode,pickcode,groupno,tpalletcode,invcode,bznum,bzman,bzwareno,bzdate,bztime) values ('" + warehouseCode + "','" + pickCode + "','" + string.Empty + "','" + palletCode + "','" + invCode + "','" + 1 + "','" + operatorCode + "','" + retArray[1, 2] + "',dbo.getdatetime('date'),dbo.getdatetime('time'))";
            sqlList.Add(sql);

            returnStr = api.ExecSQLS(sqlList.ToArray(), DBNo);

            if (returnStr[0] == "0")
            {
                // After a successful write, checks whether anything of the pick code is left to
                // sow. Nothing left gives "A", prompting a whole pick-code confirm. Otherwise the
                // batch result is returned.
                sql = "select id from wh_pickbz_b where warehousecode ='" + warehouseCode + "' and pickcode = '" + pickCode + "' and dbo.GetBzLeftNumByPickCode_BZ(warehousecode,pickcode) > 0";
                string[,] notarray = api._QueryData(sql, DBNo);
                if (notarray[0, 0] == "1")
                {
                    returnStr[0] = "A";
                    returnStr[1] = "该拣选单号已经全部播种完成,是否确认?";
                    return returnStr;
                }
                else if (notarray[0, 0] == "-1")
                {
                    returnStr[0] = "-1";
                    returnStr[1] = "提交成功,但校验信息出错,请检查" + notarray[0, 1];
                    return returnStr;
                }
            }

            #endregion

            return returnStr;
        }

        /// <summary>
        /// 获取产品任务信息(播种)
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="pickCode"></param>
        /// <param name="barcode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetInvcodeTaskInfo_BZ(string warehouseCode, string pickCode, string barcode, string DBNo)
        {

            string[] returnStr = new string[2];
            List<Dictionary<string, object>> dList = new List<Dictionary<string, object>>();

            string sql;
            string[,] retArray;

            // barcode is compared directly with a.invcode, so the caller passes an item code. Only
            // lines with a remaining order quantity and a positive available quantity qualify.
            // Counts are also given in packages: kynum 18 with a package of 6 gives kynumber 3.
            sql = "select top 1 bzwareno,b.invname,invspec,cast(dbo.getpackage(a.invcode) as float) package,dbo.getunitname(b.unitcode) unitname,cast(cast(dbo.GetKyNumByInvCode_BZ(a.warehousecode,pickcode,a.invcode,hdcodeb_ID) / dbo.getpackage(a.invcode) as decimal(15,2)) as float) kynumber,cast(dbo.GetKyNumByInvCode_BZ(a.warehousecode,pickcode,a.invcode,hdcodeb_ID) as float) kynum,cast(cast(ordernum / dbo.getpackage(a.invcode) as decimal(15,2)) as float) ordernumber, cast(ordernum as float) ordernum,cast(cast(outnum / dbo.getpackage(a.invcode) as decimal(15,2)) as float) outnumber, cast(outnum as float) outnum,a.id,isnull(a.producenum_in,'') producenum_in,isnull(a.producenum_Pro,'') producenum_Pro,isnull(a.producenum_supplier,'') producenum_supplier,isnull(c.Isproducenum_in,'N') Isproducenum_in,isnull(c.Isproducenum_Pro,'N') Isproducenum_Pro,isnull(c.Isproducenum_supplier,'N') Isproducenum_supplier,isnull(c.ctrdate,'N') as ctrdate from wh_pickbz_b  a,bd_inventoryinfo b,bd_inventory_property c where a.invcode=b.invcode and  a.invcode=c.invcode and a.warehousecode=c.warehousecode and a.warehousecode ='" + warehouseCode + "' and pickcode = '" + pickCode + "' and a.invcode = '" + barcode + "' and ordernum-outnum>0 and dbo.GetKyNumByInvCode_BZ(a.warehousecode,pickcode,a.invcode,hdcodeb_ID) > 0";

            dList = api.QueryDataList(sql, DBNo);

            // With no matching line, an empty remainder for the whole pick code becomes "A" (all
            // sown). Otherwise the header's code and message are returned.
            if (dList.Count == 1)
            {
                sql = "select id from wh_pickbz_b where warehousecode ='" + warehouseCode + "' and pickcode = '" + pickCode + "' and dbo.GetBzLeftNumByPickCode_BZ(warehousecode,pickcode) > 0";
                retArray = api._QueryData(sql, DBNo);
                if (retArray[0, 0] == "1")
                {
                    returnStr[0] = "A";
                    returnStr[1] = "该拣选单号已经全部播种完成,是否确认?";
                    return returnStr;
                }
                else if (retArray[0, 0] == "-1")
                {
                    returnStr[0] = "-1";
                    returnStr[1] = "获取待播种信息失败";
                    ht.InLog("扫描产品获取播种任务失败", "错误信息:" + retArray[0, 1] + "\r\nsql语句:" + sql, "", DBNo);
                    return returnStr;
                }
                else
                {
                    string retNo = pf.GetDictionaryValue(dList[0], "errNO");
                    string retMsg = pf.GetDictionaryValue(dList[0], "errMsg");
                    returnStr[0] = retNo;
                    returnStr[1] = retMsg;
                    return returnStr;
                }
            }
            dList.RemoveAt(0);

            returnStr[0] = "0";
            returnStr[1] = JsonConvert.SerializeObject(dList);
            return returnStr;
        }

        /// <summary>
        /// 确认整单播种(播种)
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="pickCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] ConfirmTask_BZ_BZ(string warehouseCode, string pickCode, bool IsCY, string DBNo)
        {
            string[] returnStr = new string[2];
            if (pickCode == string.Empty)
            {
                returnStr[0] = "1";
                returnStr[1] = "拣选单号不能为空,请检查";
                return returnStr;
            }

            string sql;
            string[,] retArray;
            #region 校验单据
            // Refuses while dbo.GetBzLeftNumByPickCode_BZ reports a positive remainder, or while
            // the first row is not at '4'.
            sql = "select dbo.GetBzLeftNumByPickCode_BZ('" + warehouseCode + "','" + pickCode + "'),taskstatus from wh_pickbz_h where warehousecode = '" + warehouseCode + "' and pickCode = '" + pickCode + "'";
            retArray = api._QueryData(sql, DBNo);
            if (retArray[0, 0] == "0")
            {
                if (Convert.ToInt32(retArray[1, 0]) > 0)
                {
                    returnStr[0] = "1";
                    returnStr[1] = "该拣选单号存在尚未播种完成的单品,请检查";
                    return returnStr;
                }
                if (retArray[1, 1] != "4")
                {
                    returnStr[0] = "1";
                    returnStr[1] = "该拣选单号状态不为4--开始播种,请检查";
                    return returnStr;
                }
            }
            else if (retArray[0, 0] == "-1")
            {
                returnStr[0] = "1";
                returnStr[1] = "校验播种明细失败,请重试" + retArray[0, 1];
                return returnStr;
            }
            #endregion

            List<string> sqlList = new List<string>();

            #region 是否转暂存区
            // Orders whose open lines received nothing (sum of outnum is 0) get orderstatus 'L'
            // and cyflag 'Y', and their so_order_h ustatus becomes 'L'. These statements are only
            // queued here.
            sql = "select distinct ordercode from WH_PICKBZ_b where warehousecode = '" + warehouseCode + "' and pickCode = '" + pickCode + "' and orderstatus in ('0','1') group by ordercode having sum(outnum) = 0";
            retArray = api._QueryData(sql, DBNo);
            if (retArray[0, 0] == "0")
            {
                // Row 0 is the status header, so the data rows start at 1.
                for (int i = 1; i < retArray.GetLength(0); i++)
                {
                    //转暂存区,未播种的订单
                    sql = "update WH_PICKBZ_b set orderstatus='L',cyflag='Y' where warehousecode = '" + warehouseCode + "' and pickCode = '" + pickCode + "' and ordercode='" + retArray[i, 0] + "' and orderstatus in ('0','1')";
                    sqlList.Add(sql);

                    sql = "update so_order_h set ustatus='L' where warehousecode = '" + warehouseCode + "' and ordercode='" + retArray[i, 0] + "'";
                    sqlList.Add(sql);

                }
            }
            else if (retArray[0, 0] == "-1")
            {
                returnStr[0] = "1";
                returnStr[1] = "校验播种明细失败,请重试" + retArray[0, 1];
                return returnStr;
            }

            // Orders still short (ordernum - outnum > 0) become '3' when dbo.GetOrderCY returns
            // 'Y'. Otherwise they become 'q', and the header ustatus becomes 'L'. Each query reads
            // the data before any queued statement runs, so an order from the earlier query can
            // appear here too. Run in list order, its update here then finds no '0' or '1' lines.
            sql = "select distinct ordercode,dbo.GetOrderCY(ordercode) from WH_PICKBZ_b where warehousecode = '" + warehouseCode + "' and pickCode = '" + pickCode + "' and orderstatus in ('0','1') group by ordercode having sum(ordernum - outnum) > 0";
            retArray = api._QueryData(sql, DBNo);
            if (retArray[0, 0] == "0")
            {
                for (int i = 1; i < retArray.GetLength(0); i++)
                {
                    if (retArray[i, 1] == "Y")
                    {
                        //不转暂存区,剩余的订单,完成订单
                        sql = "update WH_PICKBZ_b set orderstatus='3',cyflag='Y' where warehousecode = '" + warehouseCode + "' and pickCode = '" + pickCode + "' and ordercode='" + retArray[i, 0] + "' and orderstatus in ('0','1')";
                        sqlList.Add(sql);
                    }
                    else
                    {
                        //有次品未播种,订单状态设为次品
                        sql = "update WH_PICKBZ_b set orderstatus='q',cyflag='Y' where warehousecode = '" + warehouseCode + "' and pickCode = '" + pickCode + "' and ordercode='" + retArray[i, 0] + "' and orderstatus in ('0','1')";
                        sqlList.Add(sql);

                        sql = "update so_order_h set ustatus='L' where warehousecode = '" + warehouseCode + "' and ordercode='" + retArray[i, 0] + "'";
                        sqlList.Add(sql);
                    }
                }
            }
            else if (retArray[0, 0] == "-1")
            {
                returnStr[0] = "1";
                returnStr[1] = "校验播种明细失败,请重试" + retArray[0, 1];
                return returnStr;
            }

            // Fully sown orders still at '1' become '3'.
            sql = "select distinct ordercode from WH_PICKBZ_b where warehousecode = '" + warehouseCode + "' and pickCode = '" + pickCode + "' and orderstatus='1' group by ordercode having sum(ordernum - outnum) = 0";
            retArray = api._QueryData(sql, DBNo);
            if (retArray[0, 0] == "0")
            {
                for (int i = 1; i < retArray.GetLength(0); i++)
                {
                    sql = "update WH_PICKBZ_b set orderstatus='3' where warehousecode = '" + warehouseCode + "' and pickCode = '" + pickCode + "' and ordercode='" + retArray[i, 0] + "' and orderstatus='1'";
                    sqlList.Add(sql);
                }
            }
            else if (retArray[0, 0] == "-1")
            {
                returnStr[0] = "1";
                returnStr[1] = "校验播种明细失败,请重试" + retArray[0, 1];
                return returnStr;
            }
            #endregion

            //修改任务状态

            #region 修改任务状态

            sql = "select id From WH_PICKBZ_H where warehousecode = '" + warehouseCode + "' and pickCode = '" + pickCode + "' and taskstatus ='4' ";
            // The queued order updates are sent only while the pick code still has rows at '4'.
            // They go in one ExecSQLS call together with moving those rows to '5' and stamping the
            // confirm date and time.
            retArray = api._QueryData(sql, DBNo);
            if (retArray[0, 0] == "0")
            {
                sql = "update WH_PICKBZ_H set taskstatus='5',confirmdate = dbo.getdatetime('date'),confirmtime = dbo.getdatetime('time')  Where warehousecode = '" + warehouseCode + "' and pickCode = '" + pickCode + "' and taskstatus = '4'";
                sqlList.Add(sql);
                string[] retStr = api.ExecSQLS(sqlList.ToArray(), DBNo);

                if (retStr[0] == "0")
                {
                    returnStr[0] = "0";
                }
                else
                {
                    returnStr[0] = "1";
                    returnStr[1] = "确认失败,请重试" + retStr[1];
                    return returnStr;
                }
            }
            else if (retArray[0, 0] == "1")
            {
                returnStr[0] = "1";
                returnStr[1] = "校检组任务信息异常,请重试";
                return returnStr;
            }
            else if (retArray[0, 0] == "-1")
            {
                returnStr[0] = "1";
                returnStr[1] = "校检组任务信息异常,请重试" + retArray[1, 0];
                return returnStr;
            }
            #endregion
            return returnStr;
        }


        #endregion


        #region 汇总上架相关方法

        /// <summary>
        /// 检查单据是否存在待上架任务
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="orderCode"></param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] checkStatus(string warehouseCode, string orderCode, string operatorCode, string DBNo)
        {
            string[] returnStr = new string[2];

            //校验汇总拆零单任务
            string sql = "select id from wh_pickbz_b where ordercode = '" + orderCode + "' and ((orderstatus in ('q','L') and outnum-ISNULL(upnum,0)>0))";

            // A document has put-away work when a wh_pickbz_b line at 'q' or 'L' has more sown
            // (outnum) than put away (upnum, NULL counting as 0). A query error returns the code
            // "01".
            string[,] retArray = api._QueryData(sql, DBNo);

            if (retArray[0, 0] == "0")
            {
                returnStr[0] = "0";
            }
            else if (retArray[0, 0] == "1")//没有查询到记录
            {
                returnStr[0] = "1";
                returnStr[1] = "该单据没有待处理的上架任务,请检查";
            }
            else if (retArray[0, 0] == "-1")
            {
                returnStr[0] = "01";
                returnStr[1] = "校验单据信息出错,请重试";
            }

            return returnStr;
        }

        /// <summary>
        /// 获取条码信息
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="barcode"></param>
        /// <param name="orderCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] getCYInStockInvcodeInfo(string warehouseCode, string barcode, string orderCode, string DBNo)
        {
            string[] returnStr = new string[2];

            string strSql = " and invcode in (select invcode from wh_pickbz_b where warehousecode = '" + warehouseCode + "' and orderCode = '" + orderCode + "')";

            // Matches are limited to items on wh_pickbz_b lines of this order.
            string[,] retArray = pb.GetInvcodeByBarcode(barcode, strSql, DBNo);

            if (retArray[0, 0] == "0")
            {
                if (retArray.GetLength(0) == 2)
                {
                    returnStr[0] = "0";
                    returnStr[1] = retArray[1, 0];
                }
                else
                {
                    returnStr[0] = "A";
                    returnStr[1] = retArray[1, 0];
                }
            }
            else if (retArray[0, 0] == "1")
            {
                returnStr[0] = "1";
                returnStr[1] = "条码无对应商品编码或在单据中不存在,请检查";
            }
            else if (retArray[0, 0] == "-1")
            {
                returnStr[0] = "-1";
                returnStr[1] = retArray[0, 1];
            }
            return returnStr;
        }

        /// <summary>
        /// 获取商品数量信息
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="barcode"></param>
        /// <param name="orderCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetCYInStockInvInfo(string warehouseCode, string barcode, string orderCode, string DBNo)
        {
            string[] returnStr = new string[2];
            List<Dictionary<string, object>> dList = new List<Dictionary<string, object>>();

            string sql = string.Empty;

            // invspec is shown as spec\package, so spec 500g with a package of 12 gives "500g\12".
            // leftnum is outnum - upnum, and leftnumber is leftnum in packages, rounded to two
            // places.
            sql = " select a.id,a.invcode,b.invname,b.unitcode,dbo.getunitname(b.unitcode) unitName,cast(b.invspec as varchar) + '\\' + cast(cast(b.package as float) as varchar) invspec,cast(b.package as float) package,c.ctrstatus,cast(outnum as float) as num, cast(cast(outnum / package as decimal(15,2)) as float) number,cast(isnull(outnum,0) - isnull(upnum,0) as float) leftnum,cast(cast((isnull(outnum,0) - isnull(upnum,0))/ package  as decimal(15,2)) as float) leftnumber,erp_Corp,dbo.GetOwnerName_f(erp_corp) erp_CorpName,erp_warehouseId,c.qualityDayNum from wh_pickbz_b a,BD_INVENTORYINFO b,BD_INVENTORY_PROPERTY c  Where a.invcode = b.invcode and a.invcode = c.invcode and a.warehousecode = c.warehousecode and a.warehousecode = '" + warehouseCode + "' and a.orderCode = '" + orderCode + "' and a.invcode = '" + barcode + "' and a.orderstatus in ('q','L') and outnum-ISNULL(upnum,0)>0";

            dList = api.QueryDataList(sql, DBNo);

            if (dList.Count == 1)
            {
                returnStr[0] = pf.GetDictionaryValue(dList[0], "errNo");
                returnStr[1] = pf.GetDictionaryValue(dList[0], "errMsg");
                return returnStr;
            }
            dList.RemoveAt(0);

            returnStr[0] = "0";
            returnStr[1] = JsonConvert.SerializeObject(dList);

            return returnStr;

        }
        /// <summary>
        /// 执行汇总上架
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="erp_Corp"></param>
        /// <param name="erp_warehouseId"></param>
        /// <param name="oldStorageCode"></param>
        /// <param name="newStorageCode"></param>
        /// <param name="palletCode"></param>
        /// <param name="invCode"></param>
        /// <param name="produceDate"></param>
        /// <param name="produceNum"></param>
        /// <param name="expiryDate"></param>
        /// <param name="receiptType"></param>
        /// <param name="orderNum"></param>
        /// <param name="num"></param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <param name="Language"></param>
        /// <returns></returns>
        public string[] commitCYInstock(string warehouseCode, string erp_Corp, string erp_warehouseId, string oldStorageCode, string newStorageCode, string palletCode, string invCode, string package, decimal orderNum, decimal num, string produceDate, string produceNum, string expiryDate, string receiptType, string id, string operatorCode, string DBNo, string Language, string producenum_in, string producenum_Pro, string producenum_supplier)
        {
            string[] returnStr = new string[2];

            string storageType = string.Empty;
            string areacode = string.Empty;

            List<string> sqList = new List<string>();

            string sql = string.Empty;

            // Storage properties come back with a header dictionary at index 0. A single entry
            // means no storage row, and errNO "1" becomes a not-found message.
            List<Dictionary<string, object>> list = api.GetStorageCodeProperty(warehouseCode, newStorageCode, DBNo);
            if (list.Count == 1)
            {
                string errNo = pf.GetDictionaryValue(list[0], "errNO");
                string errMsg = pf.GetDictionaryValue(list[0], "errMsg");
                if (errNo == "1")
                {
                    returnStr[0] = "1";
                    returnStr[1] = "库位信息不存在,请检查";
                    return returnStr;
                }
                else
                {
                    returnStr[0] = errNo;
                    returnStr[1] = errMsg;
                    return returnStr;
                }
            }
            // The target location's storagetype and areacode feed the pallet rule and the new
            // stock row.
            storageType = pf.GetDictionaryValue(list[1], "storagetype");
            areacode = pf.GetDictionaryValue(list[1], "areacode");

            // Quantity, batch and date rules are delegated to api.CheckInStock. A result other
            // than "0" is returned unchanged.
            string[] retStr = api.CheckInStock(warehouseCode, erp_Corp, erp_warehouseId, oldStorageCode, newStorageCode, palletCode, invCode, orderNum, num, produceNum, expiryDate, receiptType, DBNo, Language, producenum_in, producenum_Pro, producenum_supplier,"");

            if (retStr[0] != "0")
            {
                return retStr;
            }

            // A pallet code is allowed only on type02 storage.
            if (palletCode != string.Empty && storageType != WmsTools.OrderStatus.ClsStatus.StorageType.type02)
            {
                returnStr[0] = "1";
                returnStr[1] = "该库位无法放置托盘,请检查";
                return returnStr;
            }

            // id must still be an open line ('L', 'q' or '6') with outnum above upnum.
            sql = "select id from wh_pickbz_b where id = " + id + " and orderstatus in  ('L','q','6') and outnum-ISNULL(upnum,0)>0";

            string[,] isExs = api._QueryData(sql, DBNo);
            if (isExs[0, 0] == "1")
            {
                returnStr[0] = "1";
                returnStr[1] = "待上架信息不存在或已确认,请检查";
                return returnStr;
            }
            else if (isExs[0, 0] == "-1")
            {
                returnStr[0] = "-1";
                returnStr[1] = "校检待上架信息失败,请重试";
                return returnStr;
            }


            // On type02 storage only the pallet is marked in use, and upnum, the detail row and
            // stock are left as they are.
            if (storageType == WmsTools.OrderStatus.ClsStatus.StorageType.type02)
            {
                sqList.Add("update BD_PALLETINFO set usestatus = '1' where palletcode = '" + palletCode + "'");
            }
            else
            {
                //更新已上架数量
                sqList.Add("update wh_pickbz_b set upnum = isnull(upnum,0) + " + num + "Where id = " + id);
                // Runs after the upnum increment in the same batch, so a line becomes '4' when
                // this put-away completes it. With outnum 10, upnum 6 and num 4, upnum reaches 10
                // and the line closes.
                sqList.Add("update wh_pickbz_b set orderstatus='4' where outnum=isnull(upnum,0) and id = " + id);

                // Detail row with the time (style 114 cut to 8 characters) and the date (style 120
                // cut to yyyy-mm-dd).
                sqList.Add("insert into wh_pickbz_b_detail(id,storagecode,invcode,num,operatorcode,dotime,dodate) values (" + id + ",'" + newStorageCode + "','" + invCode + "'," + num + ",'" + operatorCode + "',convert(varchar(8),getdate(),114),convert(varchar(10),getdate(),120))");

                // Looks for a stock row with the same item, location, pallet, production date,
                // expiry and batch, treating NULLs as empty, to add the quantity to.
                sql = " select id from WH_STOCK where warehousecode = '" + warehouseCode + "' and invcode = '" + invCode + "' and storagecode = '" + newStorageCode + "' and isnull(palletcode,'') = '" + palletCode + "' and isnull(producedate,'') = '" + produceDate + "' and  isnull(expirydate,'') = '" + expiryDate + "' and  isnull(producenum,'') = '" + produceNum + "'";
                string[,] stockArray = api._QueryData(sql, DBNo);

                //判断有无库存记录
                if (stockArray[0, 0] == "0")
                {
                    sqList.Add("update WH_STOCK set num = isnull(num,0) + " + num + " Where id = " + stockArray[1, 0]);
                    sqList.Add(pf.GetStockChangeSQL(num, id, stockArray[1, 0], WmsTools.OrderStatus.ClsStatus.TaskBillType.receiptStorage, "0"));
                }
                else if (stockArray[0, 0] == "1")
                {
                    string isAnew = "0";
                    // With no match, a new stock row copies the owner and warehouse from the line.
                    // Its inbatch is the trimmed item code plus today's date without dashes, and
                    // its qualitydaynum comes from the item's property row.
                    sqList.Add(" insert into WH_STOCK(ownercode,warehousecode,storagecode,palletcode,storagetype,inbatch,invcode,num,tasknum,package,qualitydaynum,producedate,expirydate,producenum,freezestatus,areacode) select erp_corp,warehousecode,'" + newStorageCode + "','" + palletCode + "','" + storageType + "',dbo.trim(invcode)+replace(dbo.getdatetime('date'),'-',''),invcode," + num + ",0," + package + ",(select qualitydaynum from bd_inventory_property where warehousecode ='" + warehouseCode + "' and invcode = wh_pickbz_b.invcode),'" + produceDate + "','" + expiryDate + "','" + produceNum + "'," + isAnew + ",'" + areacode + "' from wh_pickbz_b where id = " + id);
                    // The change record points to the new row through (select max(ID) from
                    // wh_stock), so the insert above must be the highest id when this statement
                    // runs.
                    sqList.Add(pf.GetStockChangeSQL(num, id, "(select max(ID) from wh_stock)", WmsTools.OrderStatus.ClsStatus.TaskBillType.receiptStorage, "1"));
                }
                else if (stockArray[0, 0] == "-1")
                {
                    returnStr[0] = "-1";
                    returnStr[1] = "校检库存信息失败,请重试";
                    return returnStr;
                }
            }
            // All queued statements for this put-away are sent in one ExecSQLS call, and its
            // result is returned.
            returnStr = api.ExecSQLS(sqList.ToArray(), DBNo);
            return returnStr;

        }

        #endregion

        #endregion


    }
}
