/*
 * Wraps WmsImpl lookups and SM_HZLOCK table updates behind public state that callers share. The
 * strategy and inventory getters call the service and read errNO and errMsg from the returned
 * dictionary through PrivateFunc. On success they cache the record in a public field, and they
 * report a two-slot status array. The lock methods build SQL around lockNum and a warehouse code,
 * so lockNum must be assigned before SetLock or GetLock run. A static generator returns ten-digit
 * random numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NPOI.SS.Formula.Functions;

namespace WMSService.ActiveX
{
    /// <summary>
    /// 小车接口基类
    /// </summary>
    public class HzTemplet
    {
        /// <summary>
        /// Each instance owns its own service and helper object. Every database access below goes
        /// through _WMSService, and _pf only reads values out of the dictionaries it returns.
        /// </summary>
        public WmsImpl _WMSService = new WmsImpl();
        public PrivateFunc _pf = new PrivateFunc();

        /// <summary>
        /// 派车锁编号
        /// </summary>
        public string lockNum = string.Empty;
        /// <summary>
        /// 策略信息
        /// </summary>
        public Dictionary<string, object> sm_StrategyInfo = null;

        /// <summary>
        /// 商品信息
        /// </summary>
        public Dictionary<string, object> inventoryInfo = null;

        /// <summary>
        /// 商品物流信息
        /// </summary>
        public Dictionary<string, object> inventoryProperty = null;

        /// <summary>
        /// 数据库连接号
        /// </summary>
        public int _DBNo = 0;

        /// <summary>
        /// 获取派车策略
        /// </summary>
        /// <param name="warehouseCode">仓库编码</param>
        /// <param name="ownercode">货主编码</param>
        /// <param name="DBNo">数据库连接号</param>
        /// <returns></returns>
        public string[] GetSm_StrategyInfo(string warehouseCode, string ownercode, string DBNo)
        {
            // Slot 0 carries the status: "0" found, "1" not found, "-1" failed. Slot 1 carries a
            // message. An errNO outside these three leaves both slots null.
            string[] results = new string[2];
            // The owner-specific strategy is tried first and kept in sm_StrategyInfo, which
            // callers read once slot 0 is "0".
            this.sm_StrategyInfo = _WMSService.GetSm_StrategyInfo_Owner(warehouseCode, ownercode, DBNo);
            string errNo = _pf.GetDictionaryValue(this.sm_StrategyInfo, "errNO");
            if (errNo != "0")
            {
                string errMsg = _pf.GetDictionaryValue(this.sm_StrategyInfo, "errMsg");
                // Only "1" (no owner strategy) falls back to the warehouse-wide strategy, which
                // overwrites sm_StrategyInfo. For example, owner lookup errNO "1" followed by
                // warehouse lookup errNO "0" gives ["0", null].
                if (errNo == "1")
                {
                    this.sm_StrategyInfo = _WMSService.GetSm_StrategyInfo(warehouseCode, DBNo);
                    errNo = _pf.GetDictionaryValue(this.sm_StrategyInfo, "errNO");
                    if (errNo != "0")
                    {
                        errMsg = _pf.GetDictionaryValue(this.sm_StrategyInfo, "errMsg");
                        if (errNo == "1")
                        {
                            results[0] = "1";
                            results[1] = "未找到策略信息,请检查";
                        }
                        else if (errNo == "-1")
                        {
                            results[0] = "-1";
                            results[1] = "获取策略信息失败,原因:" + errMsg;
                        }
                    }
                    else
                    {
                        results[0] = "0";
                    }
                }
                else if (errNo == "-1")
                {
                    // A "-1" from the owner lookup is reported at once, without trying the
                    // warehouse fallback.
                    results[0] = "-1";
                    results[1] = "获取策略信息失败,原因:" + errMsg;
                }
            }
            else
            {
                results[0] = "0";
            }
            return results;
        }

        /// <summary>
        /// 新的拣货策略返回
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="ownercode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetSm_StrategyInfoNew(string warehouseCode, string ownercode, string DBNo)
        {
            string[] results = new string[2];
            // Unlike GetSm_StrategyInfo, there is no fallback and no message rewriting. Any
            // non-zero errNO and its errMsg are passed through as they are, and on "0" slot 1
            // stays null.
            this.sm_StrategyInfo = _WMSService.GetSm_StrategyInfoNew(warehouseCode, ownercode, DBNo);

            string errNo = _pf.GetDictionaryValue(this.sm_StrategyInfo, "errNO");
            string errMsg = _pf.GetDictionaryValue(this.sm_StrategyInfo, "errMsg");
            if (errNo == "0")
            {
                results[0] = "0";
            }
            else
            {
                results[0] = errNo;
                results[1] = errMsg;
            }

            return results;
        }

        /// <summary>
        /// 快捷拣货=====>新的拣货策略返回
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="clno"></param>
        /// <param name="DBNo"></param>
        /// <param name="Language"></param>
        /// <returns></returns>
        public string[] GetSm_StrategyInfoNew_Only(string warehouseCode, string clno, string DBNo, string Language)
        {
            string[] _results = new string[2];

            // Returns the service's array as is, with no status mapping and nothing cached in the
            // fields.
            _results = _WMSService.GetSm_StrategyInfoNew_Only(warehouseCode, clno, DBNo, Language);

            return _results;
        }

        /// <summary>
        /// 获取商品信息
        /// </summary>
        /// <param name="warehouseCode">仓库编码</param>
        /// <param name="invCode">商品编码</param>
        /// <param name="DBNo">数据库连接号</param>
        /// <returns></returns>
        public string[] GetInventoryInfo(string warehouseCode, string invCode, string DBNo)
        {
            string[] results = new string[2];
            List<Dictionary<string, object>> lstResult = _WMSService.GetInventoryInfo(warehouseCode, invCode, DBNo);

            // A single entry carries only the status; with more entries, entry 1 is the item
            // record. A single entry with errNO "0" leaves both slots null and inventoryInfo
            // unset, and an empty list reaches lstResult[1] and throws.
            if (lstResult.Count == 1)
            {
                string errNo = _pf.GetDictionaryValue(lstResult[0], "errNO");
                string errMsg = _pf.GetDictionaryValue(lstResult[0], "errMsg");
                if (errNo != "0")
                {
                    if (errNo == "1")
                    {
                        results[0] = "1";
                        results[1] = "未找到商品:" + invCode + "信息,请检查";
                    }
                    else if (errNo == "-1")
                    {
                        results[0] = "-1";
                        results[1] = "获取商品:" + invCode + "信息失败,原因:" + errMsg;
                    }
                }
            }
            else
            {
                // Entry 0 is not checked on this path; the record is cached for later reads
                // through inventoryInfo.
                this.inventoryInfo = lstResult[1];
                results[0] = "0";
            }

            return results;
        }

        /// <summary>
        /// 获取商品物流信息
        /// </summary>
        /// <param name="warehouseCode">仓库编码</param>
        /// <param name="invCode">商品编码</param>
        /// <param name="DBNo">数据库连接号</param>
        /// <returns></returns>
        public string[] GetInventoryProperty(string warehouseCode, string invCode, string DBNo)
        {
            string[] results = new string[2];
            List<Dictionary<string, object>> lstResult = _WMSService.GetInventoryProperty(warehouseCode, invCode, DBNo);

            // Same shape as GetInventoryInfo: one entry is a status only, more entries put the
            // logistics record at index 1, and an empty list throws at lstResult[1].
            if (lstResult.Count == 1)
            {
                string errNo = _pf.GetDictionaryValue(lstResult[0], "errNO");
                string errMsg = _pf.GetDictionaryValue(lstResult[0], "errMsg");
                if (errNo != "0")
                {
                    if (errNo == "1")
                    {
                        results[0] = "1";
                        results[1] = "未找到商品:" + invCode + "物流信息,请检查";
                    }
                    else if (errNo == "-1")
                    {
                        results[0] = "-1";
                        results[1] = "获取商品:" + invCode + "物流信息失败,原因:" + errMsg;
                    }
                }
            }
            else
            {
                this.inventoryProperty = lstResult[1];
                results[0] = "0";
            }

            return results;
        }

        /// <summary>
        /// 设置派车锁状态
        /// </summary>
        /// <param name="warehousecode"></param>
        /// <param name="isLock">true锁 false:释放锁</param>
        /// <param name="DBNo"></param>
        /// <returns>返回string数组</returns>
        public string[] SetLock(string warehousecode, bool isLock, string DBNo)
        {
            // The table stores "Y" for locked and "N" for released.
            string status = isLock ? "Y" : "N";

            // lockNum is read from the instance, so it must be set first. Every value goes through
            // SqlValue because it is formatted into a quoted SQL literal.
            string strSql = string.Format("update SM_HZLOCK set status ='{0}' where lockcode ='{1}' and warehousecode = '{2}'",
                status, SqlValue(this.lockNum), SqlValue(warehousecode));
            string[] results = _WMSService.ExecSQL(strSql, DBNo);
            return results;
        }

        /// <summary>
        /// 获得派车锁当前状态
        /// </summary>
        /// <param name="warehousecode">仓库编码</param>
        /// <param name="DBNo">数据库连接号</param>
        /// <returns>string二维数组,若获取失败,返回[0,0]为-1</returns>
        public string[,] GetLock(string warehousecode, string DBNo)
        {
            string strSql = string.Format("select status from SM_HZLOCK where lockcode ='{0}' and warehousecode = '{1}'",
                SqlValue(this.lockNum), SqlValue(warehousecode));
            // The grid from _QueryData is returned unchanged, and reading the status out of it is
            // left to the caller.
            string[,] results = _WMSService._QueryData(strSql, DBNo);
            return results;
        }

        /// <summary>
        /// 添加派车锁
        /// </summary>
        /// <param name="warehousecode">仓库编码</param>
        /// <param name="DBNo">数据库连接号</param>
        /// <returns></returns>
        public string[] AddLock(string warehousecode, string DBNo)
        {
            // The lock row is written with the fixed code '01' and status 'N', so it starts
            // released; only the warehouse code varies per call.
            string strSql = string.Format(@"insert into SM_HZLOCK(lockcode,lockname,status,warehousecode) values ('01','派车任务汇总','N','{0}')", SqlValue(warehousecode));
            string[] results = _WMSService.ExecSQL(strSql, DBNo);
            return results;
        }

        /// <summary>
        /// 获取随机数的种子
        /// </summary>
        /// <returns></returns>
        private static int GetRandomSeed()
        {
            // Four bytes from the cryptographic generator become any Int32, negative values
            // included. This gives each Random its own seed even when two are created in the same
            // instant.
            byte[] bytes = new byte[4];
            System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider();
            rng.GetBytes(bytes);
            return BitConverter.ToInt32(bytes, 0);
        }

        /// <summary>
        /// 生成随机数
        /// </summary>
        /// <returns></returns>
        public static long GetRandom()
        {
            // _max is passed as the inclusive lower bound and _min as the exclusive upper bound,
            // so _value lies in 99,999,999..999,999,999.
            Random _random = new Random(GetRandomSeed());
            int _min = 1000000000;
            int _max = 99999999;
            long _value = _random.Next(_max, _min);
            // Adding 999,999,999 shifts that range to 1,099,999,998..1,999,999,998, so the result
            // always has ten digits.
            long _l = _value + 999999999;
            return _l;
        }

        /// <summary>
        /// 获得当前货主是否锁定状态
        /// </summary>
        /// <param name="ownerCode">货主编码</param>
        /// <returns>若获取失败,返回[0,0]为-1,若正常获取,[0,0]返回状态,[1,0]返回解锁时间</returns>
        public string[] GetBindStat(string ownerCode, string DBNo)
        {
            string[] results = new string[2];

            string strSql = string.Format("select bdstatus from bd_ownerinfo where ownerno='{0}'", SqlValue(ownerCode));

            // Slot 0 copies cell [0,0] and slot 1 copies cell [1,0] of the grid; a grid smaller
            // than that makes the indexing throw.
            string[,] strArray = _WMSService._QueryData(strSql, DBNo);
            results[0] = strArray[0, 0];
            results[1] = strArray[1, 0];
            return results;
        }

        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="str"></param>
        public void addLog(string str)
        {
        }

        /// <summary>
        /// SQL字符串值转义
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected static string SqlValue(string value)
        {
            // Doubling each single quote keeps it inside a quoted SQL literal, so a'b becomes
            // a''b. A null passes through, and string.Format writes it as empty.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
