/*
 * Supports summary operations with lookup checks, lock-row handling, SQL text building, logging
 * and JSON error helpers. The strategy, inventory and logistics-property checks ask the WmsImpl
 * instance for result dictionaries, read "errNO"/"errMsg" through PrivateFunc, and keep a
 * successful result in a public field for later code. Most checks return a two-element string
 * array: [0] is "0" for found, "1" for not found, "-1" for failure, and [1] holds a message. The
 * lock methods read and write SM_HZLOCK rows matched on lockNum and the warehouse code, so lockNum
 * must be set before SetLock or GetLock. SQL is built by string concatenation, with single quotes
 * doubled by SqlEscape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace WMSService.HZ
{
    /// <summary>
    /// Lookup results are kept on the instance after each check and replaced by the next call of
    /// the same check, so code reading sm_StrategyInfo, inventoryInfo or inventoryProperty sees
    /// only the latest result.
    /// </summary>
    public class HzTemplet
    {

        /// <summary>
        /// Every database statement and lookup in this class runs through this instance.
        /// </summary>
        public WmsImpl _WMSService = new WmsImpl();
        /// <summary>
        /// Used to read the "errNO" and "errMsg" entries out of the dictionaries the service
        /// returns.
        /// </summary>
        public PrivateFunc _pf = new PrivateFunc();
        /// <summary>
        /// Matched against the lockcode column in SetLock and GetLock; AddLock always inserts
        /// lockcode '01', so a row added there is found only when this value is "01".
        /// </summary>
        public string lockNum = string.Empty;
        /// <summary>
        ///   1、策略检验
        /// </summary>
        public Dictionary<string, object> sm_StrategyInfo = null;
        /// <summary>
        ///   2、商品检验
        /// </summary>
        public Dictionary<string, object> inventoryInfo = null;

        /// <summary>
        ///  3、检查物流属性
        /// </summary>
        public Dictionary<string, object> inventoryProperty = null;
        public string _DBNo = "0";
        /// <summary>
        /// 1、策略检验
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetSm_StrategyInfo(string warehouseCode, string ownercode, string DBNo, string Language)
        {
            string[] result = new string[2];
            // The owner-specific strategy is tried first; errNO "1" from it means no owner
            // strategy exists, which triggers the warehouse default below.
            sm_StrategyInfo = _WMSService.GetSm_StrategyInfo_Owner(warehouseCode, ownercode, DBNo);// 获取仓库策略
            string errNo = _pf.GetDictionaryValue(sm_StrategyInfo, "errNO");
            if (errNo != "0")
            {
                string errMsg = _pf.GetDictionaryValue(sm_StrategyInfo, "errMsg");
                if (errNo == "1")//没有对应的策略
                {
                    // Replaces the owner result, so on success sm_StrategyInfo holds the warehouse
                    // default strategy.
                    sm_StrategyInfo = _WMSService.GetSm_StrategyInfo(warehouseCode, DBNo);// 获取仓库策略 //默认
                    errNo = _pf.GetDictionaryValue(sm_StrategyInfo, "errNO");
                    if (errNo != "0")
                    {
                        errMsg = _pf.GetDictionaryValue(sm_StrategyInfo, "errMsg");
                        if (errNo == "1")
                        {
                            result[0] = "1";
                            // The localized text from Sys_SysPoints is a format string whose {0}
                            // receives the warehouse code.
                            result[1] = string.Format(GetPointInfo("Public_WarehouseNoCL", Language, DBNo), warehouseCode);
                            return result;
                        }
                        if (errNo == "-1")
                        {
                            result[0] = "-1";
                            result[1] = "仓库" + warehouseCode + "获取策略信息失败,原因:" + errMsg;
                            return result;
                        }

                    }
                    else
                    {
                        result[0] = "0";
                        return result;
                    }
                }

                // Reached when the owner lookup failed with "-1", or after a fallback returning a
                // code other than "0", "1" or "-1", in which case this test fails too.
                if (errNo == "-1")
                {
                    result[0] = "-1";
                    result[1] = "获取策略信息失败,原因:" + errMsg;
                    return result;
                }

            }
            else
            {
                result[0] = "0";
                return result;
            }
            // Any errNO outside "0", "1" and "-1" ends here with both elements still null.
            return result;
        }

        /// <summary>
        /// 1、策略检验：判断是否有专属策略和仓库策略：返回 0-有 1-没有
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetSm_StrategyInfoNew(string warehouseCode, string ownercode, string DBNo, string Language)
        {
            string[] result = new string[2];
            // A single lookup covers both the owner-specific and the warehouse strategy, with no
            // fallback step as in GetSm_StrategyInfo.
            sm_StrategyInfo = _WMSService.GetSm_StrategyInfoNew(warehouseCode, ownercode, DBNo);// 获取仓库策略
            string errNo = _pf.GetDictionaryValue(sm_StrategyInfo, "errNO");
            string errMsg = _pf.GetDictionaryValue(sm_StrategyInfo, "errMsg");
            if (errNo == "0")
            {
                result[0] = "0";
                return result;
            }
            else if (errNo == "1")
            {
                result[0] = errNo;
                result[1] = string.Format(GetPointInfo("Public_WarehouseNoCL", Language, DBNo), warehouseCode);
                return result;
            }
            else
            {
                // Every code other than "0" and "1" is reported as "-1" with the service's own
                // message.
                result[0] = "-1";
                result[1] = errMsg;
                return result;
            }
        }

        /// <summary>
        /// 9、策略检验：判断是否有专属策略
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetSm_StrategyInfoNew_Only(string warehouseCode, string clno, string DBNo, string Language)
        {
            string[] result = new string[2];
            // The service's array is returned as is; the array allocated above is discarded.
            result = _WMSService.GetSm_StrategyInfoNew_Only(warehouseCode, clno, DBNo, Language);// 获取仓库策略
            return result;
        }

        /// <summary>
        /// 2、商品检验
        /// </summary>
        /// <param name="warehouseCode"></param>
        ///  <param name="invCode">商品编码</param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetInventoryInfo(string warehouseCode, string invCode, string DBNo, string Language)
        {
            string[] result = new string[2];
            List<Dictionary<string, object>> tInventoryInfo = _WMSService.GetInventoryInfo(warehouseCode, invCode, DBNo);// 获取商品
            // A single-element list carries only the status dictionary; a longer list is treated
            // as success, with the inventory row at index 1.
            if (tInventoryInfo.Count == 1)
            {
                string errNo = _pf.GetDictionaryValue(tInventoryInfo[0], "errNO");
                string errMsg = _pf.GetDictionaryValue(tInventoryInfo[0], "errMsg");
                // If the single element reports "0", nothing is set and both result elements stay
                // null.
                if (errNo != "0")
                {
                    if (errNo == "1")
                    {
                        result[0] = "1";
                        result[1] = string.Format(GetPointInfo("Public_InvNotExist", Language, DBNo), invCode);
                        return result;
                    }
                    if (errNo == "-1")
                    {
                        result[0] = "-1";
                        result[1] = "获取商品:" + invCode + "信息失败,原因:" + errMsg;
                        return result;
                    }
                }
            }
            else
            {
                // Only the second element is kept and any further rows are ignored; an empty list
                // makes this index throw ArgumentOutOfRangeException.
                inventoryInfo = tInventoryInfo[1];
                result[0] = "0";
                return result;
            }
            return result;

        }

        /// <summary>
        /// 3、检查物流属性
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetInventoryProperty(string warehouseCode, string invCode, string DBNo, string Language)
        {
            string[] result = new string[2];
            List<Dictionary<string, object>> tInventoryInfo = _WMSService.GetInventoryProperty(warehouseCode, invCode, DBNo);// 检查商品物流属性  
            // Same list shape as GetInventoryInfo: one element means status only, more means the
            // property row sits at index 1.
            if (tInventoryInfo.Count == 1)
            {
                string errNo = _pf.GetDictionaryValue(tInventoryInfo[0], "errNO");
                string errMsg = _pf.GetDictionaryValue(tInventoryInfo[0], "errMsg");
                if (errNo != "0")
                {
                    if (errNo == "1")
                    {
                        result[0] = "1";
                        result[1] = string.Format(GetPointInfo("Business_InvPropertyNotExist", Language, DBNo), invCode);
                        return result;
                    }
                    if (errNo == "-1")
                    {
                        result[0] = "-1";
                        result[1] = "获取商品:" + invCode + "物流属性信息失败,原因:" + errMsg;
                        return result;
                    }
                }
            }
            else//有结果
            {
                // An empty list makes this index throw ArgumentOutOfRangeException.
                inventoryProperty = tInventoryInfo[1];
                result[0] = "0";
                return result;
            }

            
            return result;
           
        }

        /// <summary>
        /// SQL字符串值转义
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected static string SqlEscape(string value)
        {
            // Doubling quotes keeps the value inside one quoted SQL literal, e.g. O'Neil becomes
            // O''Neil; null passes through and concatenates as empty.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 转义以','分隔的SQL列表中的单引号
        /// </summary>
        protected static string SqlList(string value)
        {
            if (value == null)
            {
                return value;
            }
            // Splitting on the ',' separator that ArrayToString places between items keeps those
            // quotes intact while escaping the items, e.g. A','B'C becomes A','B''C.
            string[] parts = value.Split(new string[] { "','" }, StringSplitOptions.None);
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = SqlEscape(parts[i]);
            }
            return string.Join("','", parts);
        }

        //锁表
        public string[] SetLock(string warehousecode, bool isLock, string DBNo)
        {
            string dv = string.Empty;//状态值:y-有锁 N-无锁
            if(isLock)
            {
                dv ="Y"; 
            }
            else
            {
               dv ="N"; 
            }
            // The subquery must yield at most one id for the lockcode and warehouse pair; SQL
            // Server raises an error if it returns several, and no row is updated if it returns
            // none.
            string sql = "update SM_HZLOCK set status ='" + dv + "' where id = (select id from SM_HZLOCK with (nolock) where lockcode ='" + SqlEscape(lockNum) + "' and warehousecode = '" + SqlEscape(warehousecode) + "')";
            string[] strExec = _WMSService.ExecSQL(sql, DBNo);
            if (strExec[0] != "0")
            {
                // Both elements are overwritten before logging, so the log records the replaced
                // text rather than the service's message.
                strExec[0] = "-1";
                strExec[1] = "汇总失败";
                InLog("设置Lock锁失败", "错误信息:" + strExec[1] + "\r\nsql语句:" + sql, "", DBNo);
                return strExec;
            }
            return strExec;
        }
        /// <summary>
        /// 检查是否锁表
        /// </summary>
        /// <param name="warehousecode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[,] GetLock(string warehousecode, string DBNo)
        {
            // As in GetPointInfo, cell [0,0] of the returned grid carries the query status and
            // [1,0] the first status value.
            string sql = "select status from SM_HZLOCK where lockcode ='" + SqlEscape(lockNum) + "' and warehousecode = '" + SqlEscape(warehousecode) + "'";
            string[,] strExec = _WMSService._QueryData(sql, DBNo);
            return strExec;
        }
        /// <summary>
        /// 添加锁
        /// </summary>
        /// <param name="warehousecode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] AddLock(string warehousecode, string DBNo)
        {
            // Always inserts lockcode '01' with status 'N' (unlocked) and does not check whether a
            // row for this warehouse already exists.
            string sql = string.Format("insert into SM_HZLOCK(lockcode,lockname,status,warehousecode) values ('01','派车任务汇总','N','{0}')", SqlEscape(warehousecode));
            string[] strExec = _WMSService.ExecSQL(sql, DBNo);
            return strExec;
        }
        /// <summary>
        /// 生成一个随机数
        /// </summary>
        /// <returns></returns>
        private static int GetRandomSeed()
        {
            byte[] bytes = new byte[4];
            // The four cryptographic bytes become a seed that can be negative, which System.Random
            // accepts by taking its absolute value.
            System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider();
            rng.GetBytes(bytes);
            return BitConverter.ToInt32(bytes, 0);
        }

        /// <summary>
        /// 获取一个随机数
        /// </summary>
        /// <returns></returns>
        public static long GetRandom()
        {
            Random random = new Random(GetRandomSeed());
            int max = 1000000000;
            int min = 99999999;
            // Next returns 99,999,999 up to 999,999,999; adding 999,999,999 in long arithmetic
            // gives a ten-digit value from 1,099,999,998 to 1,999,999,998.
            long ReturnMiliSec = random.Next(min, max);
            long ReturnMiliSec9 = ReturnMiliSec + 999999999;
            return ReturnMiliSec9;
        }

        /// <summary>
        /// 获取 bd_ownerinfo  bdstatus
        /// </summary>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetBindStat(string ownerCode, string DBNo)
        {
            string[] result = new string[2];
            string sqlGetOwnerInfoBindStat = string.Format("select bdstatus from bd_ownerinfo where ownerno='{0}'", SqlEscape(ownerCode));
            string[,] ownerInfoL = _WMSService._QueryData(sqlGetOwnerInfoBindStat, DBNo);
            // [0] is the query status and [1] the bdstatus of the first matching owner row; the
            // status is passed on without being checked.
            result[0] = ownerInfoL[0, 0];
            result[1] = ownerInfoL[1, 0];
            return result;
        }
        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="str"></param>
        public void addLog(string str)
        {
        }


        /// <summary>
        /// Select PointInfo from  Sys_SysPoints
        /// </summary>
        /// <param name="PointTitle">提示参数</param>
        /// <param name="Language">语言种类</param>
        /// <param name="DBNo">sql链接位置</param>
        public string GetPointInfo(string PointTitle, string Language, string DBNo)
        {
            string resultStr = string.Empty;
            string sqlstr = "select pointinfo from  Sys_SysPoints where PointTitle='" + SqlEscape(PointTitle) + "' and PointLanguage='" + SqlEscape(Language) + "'";
            string[,] lang = _WMSService._QueryData(sqlstr, DBNo);
            // A status of "0" means the query succeeded and [1,0] holds the first pointinfo value.
            if (lang[0, 0] == "0")
            {
                resultStr = lang[1, 0];
            }
            else
            {
                // Callers pass this text to string.Format, and since it has no {0}, the warehouse
                // or item code is dropped from the message.
                resultStr = "Error connecting to DB";
            }
            return resultStr;
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="OperationType">操作类型</param>
        /// <param name="ErrMsg">错误消息</param>
        /// <param name="OperatorCode">操作员</param>
        /// <param name="DBNo">sql链接位置</param>
        /// <returns>执行结果</returns>
        public string []InLog(string OperationType, string ErrMsg, string OperatorCode, string DBNo)
        {
            string sql;
            // ErrMsg is escaped with Replace directly rather than SqlEscape, so a null ErrMsg
            // throws NullReferenceException while the other arguments may be null; style 23 gives
            // yyyy-mm-dd and varchar(8) over style 114 keeps hh:mi:ss.
            sql = "insert into wh_OperationLog(OperationType,ErrMsg,OperatorCode,DoDate,DoTime) values('" + SqlEscape(OperationType) + "','" + ErrMsg.Replace("'", "''") + "','" + SqlEscape(OperatorCode) + "',convert(varchar(10),getdate(),23),convert(varchar(8),getdate(),114))";
            string[] str = _WMSService.ExecSQL(sql,DBNo);
            return str;
        }


        public string AlertFail()
        {
            return "操作失败,请重试";
        }




        /// <summary>
        /// 添加orderOperation的操作记录(SQL操作)
        /// </summary>
        /// <param name="OrderCodes">订单编号</param>
        /// <param name="OrderType">订单类型</param>
        /// <param name="OperationType">操作类型</param>
        /// <param name="DoMan">操作员</param>
        /// <param name="warehouseCode">仓库编号</param>
        /// <returns></returns>
        public string GetOrderOpationSQL(string OrderCodes, string OrderType, string OperationType, string DoMan, string warehouseCode)
        {
            // Only builds the insert text for the caller to run; OrderCodes is stored as one value
            // even if it holds several codes.
            string strOrderCodes = OrderCodes;
            string sql = "insert into  wh_operation_Order (OrderCode,OrderType,OperationType,DoMan,DoDate,DoTime,warehousecode) Values";
            // varchar(10) over style 114 keeps the first ten characters of hh:mi:ss:mmm, one digit
            // of milliseconds.
            string strFormat = "('{0}','{1}','{2}','{3}',convert(varchar(10),getdate(),23),convert(varchar(10),getdate(),114),'{4}')";
            sql += string.Format(strFormat, SqlEscape(strOrderCodes), SqlEscape(OrderType), SqlEscape(OperationType), SqlEscape(DoMan), SqlEscape(warehouseCode));
            return sql;
        }


        /// <summary>
        /// 添加orderOperation的操作记录(SQL操作)
        /// </summary>
        /// <param name="OrderType">订单类型</param>
        /// <param name="OperationType">操作类型</param>
        /// <param name="DoMan">操作员</param>
        /// <param name="warehouseCode">仓库编号</param>
        /// <returns></returns>
        public string GetOrderOpationSQL_Where(string TableName, string ColumnName, string sqlWhere, string OrderType, string OperationType, string DoMan, string warehouseCode)
        {
            string sql = "insert into  wh_operation_Order (OrderCode,OrderType,OperationType,DoMan,DoDate,DoTime,warehousecode) ";
            // TableName, ColumnName and sqlWhere go in verbatim and become part of the format
            // string, so any brace in them must be doubled or string.Format throws; "where 1=1"
            // lets sqlWhere be empty or begin with " and".
            string strFormat = "select " + ColumnName + ",'{0}','{1}','{2}',convert(varchar(10),getdate(),23),convert(varchar(10),getdate(),114),'{3}' from " + TableName + " where 1=1 " + sqlWhere;
            sql += string.Format(strFormat, SqlEscape(OrderType), SqlEscape(OperationType), SqlEscape(DoMan), SqlEscape(warehouseCode));
            return sql;
        }

        /// <summary>
        /// 数组转字符串，以,分割
        /// </summary>
        /// <param name="Arr"></param>
        /// <returns></returns>
        public string ArrayToString(string[] Arr)
        {
            // Items are joined with "','" for use inside outer quotes, e.g. A, B, C gives
            // A','B','C; items are not escaped, and an empty array makes Arr[Arr.Length - 1] throw
            // IndexOutOfRangeException.
            string str = string.Empty;
            for (int i = 0; i < Arr.Length - 1; i++)
            {
                str += Arr[i] + "','";
            }
            str += Arr[Arr.Length - 1];
            return str;
        }
        public string ArrayToString(List<string> Arr)
        {
            // Same joining as the array overload; an empty list throws ArgumentOutOfRangeException
            // at Arr[Arr.Count - 1].
            string str = string.Empty;
            for (int i = 0; i < Arr.Count - 1; i++)
            {
                str += Arr[i] + "','";
            }
            str += Arr[Arr.Count - 1];
            return str;
        }


        /// <summary>
        /// 设置出错的哪个excel,sheet
        /// </summary>
        /// <param name="errmsg">错误消息</param>
        /// <param name="FileName">文件名</param>
        /// <returns></returns>
        public string getErrorRowNow(string errmsg, string FileName)
        {
            string errmsgError = string.Empty;

            // When the file name occurs, everything from its first occurrence to the end is kept,
            // e.g. "Row 3 in a.xlsx Sheet1" with "a.xlsx" gives "错误位置:a.xlsx Sheet1"; an empty
            // FileName matches at 0 and keeps the whole message.
            if (errmsg.IndexOf(FileName) == -1)
            {
                errmsgError = errmsg;
            }
            else
            {
                errmsgError = "错误位置:" +
                errmsg.Substring(errmsg.IndexOf(FileName),
               errmsg.Length - errmsg.IndexOf(FileName)
               );

            }
            return errmsgError;

        }

        /// <summary>
        /// 返回包含多行错误提示的错误信息
        /// </summary>
        /// <param name="type">提示类型（warn:提示)</param>
        /// <param name="errmsg">错误信息</param>
        /// <param name="err">错误对象列表</param>
        /// <returns></returns>
        public List<ErrorMessage> AddErrMessageList(string type, string errmsg, ref List<ErrorMessage> err)
        {
            // The entry is added to the caller's list, and that same list is returned, so repeated
            // calls build up one list.
            ErrorMessage err1 = new ErrorMessage();
            err1.ErrType = type;
            err1.ErrMsg = errmsg;
            err.Add(err1);
            return err;
        }

        /// <summary>
        /// 返回包含多行错误提示的错误信息
        /// </summary>
        /// <param name="type">提示类型（warn:提示)</param>
        /// <param name="errmsg">错误信息</param>
        /// <returns></returns>
        public string ReturnErr_Once(string type, string errmsg)
        {
            List<ErrorMessage> err = new List<ErrorMessage>();
            ErrorMessage err1 = new ErrorMessage();
            err1.ErrType = type;
            err1.ErrMsg = errmsg;
            err.Add(err1);
            // Produces a one-element JSON array such as [{"ErrType":"warn","ErrMsg":"..."}], using
            // the public field names of ErrorMessage.
            return Newtonsoft.Json.JsonConvert.SerializeObject(err);
        }



        /// <summary>
        /// 生成Json格式返回
        /// </summary>
        /// <param name="obj">生成对象</param>
        /// <returns></returns>
        public string ToJsonConvert(Object obj)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj);
        }




        public string GetButtonName(string type)
        {
            // "1" and "2" pick their labels; any other value, including null, gets the
            // stock-summary label.
            if (type == "1")
            {
                return "按订单汇总";
            }
            else if (type == "2")
            {
                return "差异汇总";
            }
            else
            {
                return "按库存汇总";
            }
        }


    }




    /// <summary>
    /// Newtonsoft.Json serializes these public fields under their own names, so renaming them
    /// changes the JSON that callers receive.
    /// </summary>
    public class ErrorMessage
    {
        public string ErrType;
        public string ErrMsg;

    }
}
