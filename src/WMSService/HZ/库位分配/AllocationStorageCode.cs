/*
 * Allocates putaway storage locations for pending inbound receipt lines of one warehouse and
 * owner, and records each allocation as a WH_INSTOCK row. DoHZ guards the run with an sm_hzlock
 * flag and claims receipt rows by marking them 'H'. For each row it validates the item's logistics
 * properties and the ERP-to-area mapping, then calls GetStorageCode. GetStorageCode first tries
 * locations that already hold the same batch in stock or awaiting putaway. It then searches
 * location types 01, 02, 04 and 05 through GetStorageCodePub, which builds its query with
 * GetSqlCondition and checks capacity with CheckPalletNumAndGoodsNum or CheckGoodsNum. The helpers
 * read _DBNo and bd_flag, which DoHZ sets, so DoHZ must run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Odbc;

namespace WMSService.HZ.库位分配
{
    /// <summary>
    /// 分配库位的汇总类
    /// </summary>
    public class AllocationStorageCode : HzTemplet
    {
        /// <summary>
        /// Receipt type value for whole goods. GetStorageCode compares receipttype with it to pick
        /// the whole-goods branch, and passes it on as the ispiece filter, so whole goods are only
        /// offered locations whose ispiece is '0'.
        /// </summary>
        private string _wh_Whole { get { return "0"; } }
        /// <summary>
        /// Receipt type value for scattered goods. A receipttype of "1" selects the scattered
        /// branch of GetStorageCode, and the same "1" becomes the ispiece filter, so these goods
        /// only go to locations with ispiece '1'.
        /// </summary>
        private string _wh_Scattered { get { return "1"; } }

        /// <summary>
        /// Passed, together with an exception's stack trace, to getErrorRowNow when DoHZ builds a
        /// failure message.
        /// </summary>
        private string FileName = "AllocationStorageCode.cs";
        /// <summary>
        /// Holds the most recent query built by GetSqlCondition. Each call overwrites it from
        /// scratch, so no text carries over between calls; callers use the returned string.
        /// </summary>
        private string _sqlConditon = string.Empty;
        /// <summary>
        /// Set by DoHZ when GetStorageCode fails for a receipt row. DoHZ still returns status "0",
        /// but the result text then carries the last logged error instead of plain success.
        /// </summary>
        private bool exceptionFlag = false;
        /// <summary>
        /// Set to 1 in DoHZ when the owner's bd_status is 'Y'. While it is 1, GetStorageCode skips
        /// its extra passes that search locations with no owner, so such an owner's goods only go
        /// to locations registered to that owner.
        /// </summary>
        private int bd_flag = 0;

        #region 接口实现
        /// <summary>
        /// 分配库位汇总
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="ownerCode"></param>
        /// <param name="DBNo"></param>
        /// <param name="Language"></param>
        /// <returns>string[0] - 0 成功 1 失败, string[1] - 结果描述</returns>
        public string[] DoHZ(string warehouseCode, string ownerCode, string DBNo, string Language)
        {
            // _DBNo is stored first because the helper methods called later query through this
            // field, not through the DBNo argument.
            this._DBNo = DBNo;
            string[] rtn = new string[2];
            string errMsg = string.Empty;
            // lockNum picks which sm_hzlock row guards this job. Both the status query below and
            // SetLock use it, so it has to be set before either runs.
            lockNum = "04";

            try
            {
                // Both codes are placed directly inside quoted SQL literals throughout this
                // method. A value that contains a single quote is refused before any query runs or
                // any lock is taken.
                if (ContainsQuote(warehouseCode) || ContainsQuote(ownerCode))
                {
                    rtn[0] = "1";
                    rtn[1] = "仓库号或货主号含有非法字符";
                    return rtn;
                }

                // Reads the job's lock row. The branches below read [0,0] of the returned grid as
                // a status. "1" means the lock row is missing, "-1" means the query failed with
                // its message in [0,1], and otherwise row 1 holds the data.
                string sql = "select status from sm_hzlock where lockcode ='" + lockNum + "' and warehousecode ='" +warehouseCode + "' ";
                string[,] _arr = _WMSService._QueryData(sql, DBNo);
                if (_arr[0, 0] == "1")
                {
                    rtn[0] = "1";
                    rtn[1] = "缺少分配库位汇总控制状态sm_hzlock--"+ lockNum + ",请检查";
                    return rtn;
                }
                else if (_arr[0, 0] == "-1")
                {
                    rtn[0] = "1";
                    rtn[1] = "查询分配库位汇总控制状态出错,原因:" + _arr[0, 1];
                    return rtn;
                }
                // A status of "Y" means another run of this job holds the lock. This call then
                // returns without changing any data and without touching the lock.
                string ls = _arr[1, 0];
                if (ls == "Y")
                {
                    rtn[0] = "1";
                    rtn[1] = "后台正在汇总。。。。。。。。。";
                    return rtn;
                }

                // From here on, every exit path must release the lock, which is why each early
                // return below calls SetLock with false first. If taking the lock itself fails,
                // its result is returned as is.
                string[] rt = SetLock(warehouseCode, true, DBNo);
                if (rt[0] != "0")
                {
                    return rt;
                }

                    //0.基本检测
                    if (warehouseCode == string.Empty)
                    {
                        // The empty-code checks run after the lock is taken, so they release it
                        // before returning their error.
                        SetLock(warehouseCode, false, DBNo);
                        rtn[0] = "1";
                        rtn[1] = "仓库号不能为空";
                        return rtn;
                    }
                    if (ownerCode == string.Empty)
                    {
                        SetLock(warehouseCode, false, DBNo);
                        rtn[0] = "1";
                        rtn[1] = "货主号不能为空";
                        return rtn;
                    }
                    // A null bd_status is read as 'N'. Status "0" means the owner row exists and
                    // row 1 holds the flag; "1" is reported as an unknown owner; any other status
                    // is treated as a failed lookup.
                    sql = "select isnull(bd_status,'N') from bd_ownerinfo where ownercode ='" + ownerCode + "'";
                    string[,] obj = _WMSService._QueryData(sql, DBNo);
                    if (obj[0, 0] == "0")
                    {
                        if (obj[1, 0] == "Y")
                        {
                            // Owner flagged 'Y': GetStorageCode will search only locations
                            // registered to this owner and never the unowned ones.
                            bd_flag = 1;
                        }
                        
                    }
                    else if (obj[0, 0] == "1")
                    {
                        SetLock(warehouseCode, false, DBNo);
                        rtn[0] = "1";
                        rtn[1] = "货主" + ownerCode + "不存在";
                        return rtn;
                    }
                    else
                    {
                        SetLock(warehouseCode, false, DBNo);
                        rtn[0] = "1";
                        rtn[1] = "查询货主信息失败";
                        return rtn;
                    }


                    // Loads the allocation strategy for this warehouse and owner. On success, the
                    // settings are read from sm_StrategyInfo by key below; on failure the lock is
                    // released and that result is returned unchanged.
                    string[] rtn1 = GetSm_StrategyInfoNew(warehouseCode, ownerCode, DBNo, "zh_cn");
                    if (rtn1[0] != "0")
                    {
                       SetLock(warehouseCode, false, DBNo);
                       return rtn1;
                    }
                    // Settings that are not configured are expected to come back as empty strings
                    // and receive the defaults assigned below.
                    string check028 = _pf.GetDictionaryValue(sm_StrategyInfo, "028");
                    string check053 = _pf.GetDictionaryValue(sm_StrategyInfo, "053");
                    string check082 = _pf.GetDictionaryValue(sm_StrategyInfo, "082");
                    string check091 = _pf.GetDictionaryValue(sm_StrategyInfo, "091");
                    string check092 = _pf.GetDictionaryValue(sm_StrategyInfo, "092");  //校检最终库位 可用 不可用
                    string check093 = _pf.GetDictionaryValue(sm_StrategyInfo, "093");  //校检相同库存

                    // Unset settings default to "0", except check093, which defaults to "4". With
                    // "4", GetStorageCode still tries same-batch locations first, and
                    // GetSqlCondition chooses the occupancy filter per location type.
                    if (check028 == string.Empty) check028 = "0";
                    if (check053 == string.Empty) check053 = "0";
                    if (check082 == string.Empty) check082 = "0";
                    if (check091 == string.Empty) check091 = "0";
                    if (check092 == string.Empty) check092 = "0";
                    if (check093 == string.Empty) check093 = "4";

                    //2.开启事务进行汇总,每次汇总单个单据，防止一次性汇总单据过多
                    OdbcConnection conn = _WMSService.OpenConnection(_DBNo);
                    // conn is disposed in the matching finally block whether the allocation loop
                    // succeeds, returns early or throws.
                    try
                    {
                        if (conn != null)
                        {
                            conn.Open();
                            OdbcConnEx cmd = new OdbcConnEx(conn);
                            try
                            {
                                //1.1 准备工作,标记入库单
                                cmd.BeginTraction();
                                // This first step runs in its own committed transaction. It claims
                                // receipt rows in status 1 or 2 that still have warestatus '1' by
                                // setting them to 'H'. Rows left at 'H' by an earlier failed
                                // allocation are not reset, so the select below picks them up
                                // again.
                                cmd.commandText = "update WH_RECEIPT " +
                                " set warestatus = 'H' " +
                                " where warehouseCode = '" + warehouseCode + "'" +
                                " and ownerCode = '" + ownerCode + "'" +
                                " and warestatus = '1'" +//还是以前的非汇总.未汇总
                                " and status in('1','2')";
                                cmd.ExecuteScalar();
                                // Committing here makes the 'H' marks persist even if allocation
                                // later throws and the open transaction is rolled back.
                                cmd.Commit();

                                //1.准备要汇总的数据
                                sql = "select mergecode,invCode,tmppalletcode,palletcode,inbatch,isnull(producenum,'') as producenum,isnull(producedate,'') as producedate,isnull(expirydate,'') as expirydate,erp_corp,erp_warehouseid,id,operatorcode,num,receipttype,ordertype,dodate,dotime,(select top 1 qualitydaynum from BD_INVENTORYinfo where invCode = a.invCode) qualitydaynum,isnull(producenum_in,'') as producenum_in,isnull(producenum_Pro,'')producenum_Pro,isnull(producenum_supplier,'') as producenum_supplier from WH_RECEIPT a " +
                                " where  warehouseCode = '" + warehouseCode + "'" +
                                " and ownercode ='" + ownerCode + "'" +
                                " and warestatus = 'H'";
                                // Each Hashtable is one claimed receipt row, keyed by the column
                                // aliases of the select. qualitydaynum comes from the first
                                // matching BD_INVENTORYinfo row for the item.
                                List<Hashtable> htInventoryProperty = cmd.QueryData(sql);

                                // A null list is read as a failed query, with its details expected
                                // in the log. The lock is released before returning status "1".
                                if (htInventoryProperty == null)
                                {
                                    SetLock(warehouseCode, false, DBNo);
                                    rtn[0] = "1";
                                    rtn[1] = "汇总出错,请查看日志文件";
                                    return rtn;
                                }
                                // No claimed rows counts as a successful run, and the lock is
                                // released.
                                if (htInventoryProperty.Count == 0)
                                {
                                    SetLock(warehouseCode, false, DBNo);
                                    rtn[0] = "0";
                                    rtn[1] = "汇总成功";
                                    return rtn;
                                }
                                // Each receipt row is handled on its own. A failure is logged to
                                // WH_HZ_LOG under the row id and the loop moves on, so one bad row
                                // does not block the others.
                                foreach (Hashtable ht in htInventoryProperty)
                                {
                                    //4.循环遍历要汇总的数据
                                    string mergecode = _pf.IfNull(ht["mergecode"]);
                                    string _invCode = _pf.IfNull(ht["invCode"]);
                                    string _qualitydaynum = _pf.IfNull(ht["qualitydaynum"]);
                                    string _tmppalletcode = _pf.IfNull(ht["tmppalletcode"]);
                                    string _palletcode = _pf.IfNull(ht["palletcode"]);
                                    string _inbatch = _pf.IfNull(ht["inbatch"]);
                                    string _producenum = _pf.IfNull(ht["producenum"]);
                                    string _producedate = _pf.IfNull(ht["producedate"]);
                                    string _expirydate = _pf.IfNull(ht["expirydate"]);
                                    string _erp_corp = _pf.IfNull(ht["erp_corp"]);
                                    string _erp_warehouseid = _pf.IfNull(ht["erp_warehouseid"]);
                                    string _id = _pf.IfNull(ht["id"]);
                                    string _operatorcode = _pf.IfNull(ht["operatorcode"]);
                                    string _num = _pf.IfNull(ht["num"]);
                                    string _receipttype = _pf.IfNull(ht["receipttype"]);
                                    string _ordertype = _pf.IfNull(ht["ordertype"]);
                                    string _dodate = _pf.IfNull(ht["dodate"]);
                                    string _dotime = _pf.IfNull(ht["dotime"]);
                                    string _producenum_in = _pf.IfNull(ht["producenum_in"]);
                                    string _producenum_Pro = _pf.IfNull(ht["producenum_Pro"]);
                                    string _producenum_Supplier = _pf.IfNull(ht["producenum_supplier"]);

                                    //单品属性检查
                                    string[] reArr1 = CheckInventoryPproperty(warehouseCode, _invCode, _erp_corp, _erp_warehouseid);
                                    // Missing or invalid logistics properties: the reason text
                                    // from CheckInventoryPproperty is logged against the row id.
                                    // The receipt row stays at 'H' and will be selected again on
                                    // the next run.
                                    if(reArr1[0] != "0")
                                    {
                                        cmd.BeginTraction();
                                        cmd.commandText = "insert into WH_HZ_LOG (warehouseCode,ownerCode,taskname,errormsg,dodate,rid) values ('" + warehouseCode + "','" + ownerCode + "','分配库存','" + reArr1[1] + "',convert(varchar(10),getdate(),120)," + _id + ")";
                                        cmd.ExecuteScalar();
                                        cmd.Commit();
                                        continue;
                                    }
                                    // The floor bounds come back as text and are parsed here. For
                                    // example, minfloor 2 and maxfloor 4 become "2" and "4", which
                                    // later limit the floor character of candidate location codes
                                    // to 2 through 4.
                                    int minFloor = Convert.ToInt32(reArr1[1]);
                                    int maxFloor = Convert.ToInt32(reArr1[2]);

                                    // Checks that the row's ERP company and ERP warehouse map to
                                    // at least one WMS area. GetStorageCode only searches areas
                                    // listed in BD_ERPSTORETOAREA for that pair.
                                    sql = "select erp_corp from BD_ERPSTORETOAREA where  warehouseCode = '" + warehouseCode + "' and erp_corp = '" + _erp_corp + "' and erp_warehouseid = '" + _erp_warehouseid + "'";
                                    string[,] resultArea = _WMSService._QueryData(sql, DBNo);
                                    // No mapping: the row is logged and skipped without any
                                    // location search, and it keeps warestatus 'H'.
                                    if (resultArea[0, 0] == "1")
                                    {
                                        errMsg = "仓库:" + warehouseCode + ",单号:" + mergecode + "未维护ERP对应的WMS区域,请检查";
                                        cmd.BeginTraction();
                                        cmd.commandText = "insert into WH_HZ_LOG (warehouseCode,ownerCode,taskname,errormsg,dodate,rid) values ('" + warehouseCode + "','" + ownerCode + "','分配库存','" + errMsg + "',convert(varchar(10),getdate(),120)," + _id + ")";
                                        cmd.ExecuteScalar();
                                        cmd.Commit();
                                    }
                                    else if (resultArea[0, 0] == "-1")
                                    {
                                        errMsg = "仓库:" + warehouseCode + ",单号:" + mergecode + "校检ERP对应的WMS区域出错,原因:" + resultArea[0, 1];
                                        cmd.BeginTraction();
                                        cmd.commandText = "insert into WH_HZ_LOG (warehouseCode,ownerCode,taskname,errormsg,dodate,rid) values ('" + warehouseCode + "','" + ownerCode + "','分配库存','" + errMsg + "',convert(varchar(10),getdate(),120)," + _id + ")";
                                        cmd.ExecuteScalar();
                                        cmd.Commit();
                                    }
                                    else
                                    {
                                        #region 分配库位

                                        // When check082 is "1", no location search is made. The
                                        // WH_INSTOCK row is written with empty storagecode and
                                        // storagetype, and the receipt row is still marked as
                                        // done.
                                        if (check082 == "1")
                                        {
                                            string ispiece = "0";
                                            string bindtype = "N";
                                            cmd.BeginTraction();
                                            // The value held in ispiece is written into the Status
                                            // column, and bindtype into checkcyflag.
                                            // GetUsedPalletNum and GetUsedGoodsNum count
                                            // WH_INSTOCK rows with Status '0' as pending occupancy
                                            // of a location.
                                            cmd.commandText = "insert into WH_INSTOCK (receiptid,warehouseCode,palletcode,storagecode,storagetype,invCode,num,mergecode,dodate,operatorcode,Status,producenum,producedate,expirydate,qualitydaynum,ordertype,ownerCode,tmppalletcode,checkcyflag,receiptdate,receipttime,receipttype,erp_corp,erp_warehouseid,inbatch,producenum_in,producenum_Pro,producenum_Supplier) " +
                                            "values (" + _id + ",'" + warehouseCode + "','" + SqlEscape(_palletcode) + "','','','" + SqlEscape(_invCode) + "','" + SqlEscape(_num) + "','" + SqlEscape(mergecode) + "','" + SqlEscape(_dodate) + "','" + SqlEscape(_operatorcode) + "','" + ispiece + "','" +
                                                SqlEscape(_producenum) + "','" + SqlEscape(_producedate) + "','" + SqlEscape(_expirydate) + "'," + (_qualitydaynum == string.Empty ? "null" : _qualitydaynum) + ",'" + SqlEscape(_ordertype) + "','" + ownerCode + "','" + SqlEscape(_tmppalletcode) + "','" + bindtype + "','" + SqlEscape(_dodate) + "','" + SqlEscape(_dotime) + "','" + SqlEscape(_receipttype) + "','" + SqlEscape(_erp_corp) + "','" + SqlEscape(_erp_warehouseid) + "','" + SqlEscape(_inbatch) + "','" + SqlEscape(_producenum_in) + "','" + SqlEscape(_producenum_Pro) + "','" + SqlEscape(_producenum_Supplier) + "')";
                                            cmd.ExecuteScalar();

                                            // Setting warestatus to '2' in the same transaction as
                                            // the insert keeps the two in step, and stops a later
                                            // run from selecting this row again.
                                            cmd.commandText = "update WH_RECEIPT set warestatus = '2' where id = " + _id;
                                            cmd.ExecuteScalar();

                                            cmd.Commit();
                                        }
                                        else
                                        {
                                            string[] arr;
                                            string ispiece = string.Empty;
                                            string bindtype = string.Empty;
                                            // Row and column bounds are passed as -1, which the
                                            // search code reads as "no limit". The floor bounds
                                            // come from the item's properties. areaCode is empty,
                                            // so every mapped area is eligible. decimal.Parse
                                            // throws on a non-numeric num, and the catch below
                                            // then ends the whole run with status "1".
                                            arr = GetStorageCode(warehouseCode, ownerCode, _erp_corp, _erp_warehouseid, _invCode, _palletcode, _producenum, _producedate, _expirydate
                                                , _id, _ordertype, _operatorcode, _receipttype
                                                , check053, minFloor, maxFloor, -1, -1, -1, -1, decimal.Parse(_num), string.Empty, Language, _producenum_in, _producenum_Pro, _producenum_Supplier, check091, check092, check093);
                                            // Status "0" carries the chosen location in arr[1] and
                                            // its type in arr[2]. Both go into the WH_INSTOCK row,
                                            // which marks that location as pending occupancy for
                                            // the rows allocated after this one.
                                            if (arr[0] == "0")
                                            {
                                                ispiece = "0";
                                                bindtype = "N";
                                                cmd.BeginTraction();
                                                cmd.commandText = "insert into WH_INSTOCK (receiptid,warehouseCode,palletcode,storagecode,storagetype,invCode,num,mergecode,dodate,operatorcode,Status,producenum,producedate,expirydate,qualitydaynum,ordertype,ownerCode,tmppalletcode,checkcyflag,receiptdate,receipttime,receipttype,erp_corp,erp_warehouseid,inbatch,producenum_in,producenum_Pro,producenum_Supplier) " +
                                                "values (" + _id + ",'" + warehouseCode + "','" + SqlEscape(_palletcode) + "','" + arr[1] + "','" + arr[2] + "','" + SqlEscape(_invCode) + "','" + SqlEscape(_num) + "','" + SqlEscape(mergecode) + "','" + SqlEscape(_dodate) + "','" + SqlEscape(_operatorcode) + "','" + ispiece + "','" +
                                                    SqlEscape(_producenum) + "','" + SqlEscape(_producedate) + "','" + SqlEscape(_expirydate) + "'," + (_qualitydaynum == string.Empty ? "null" : _qualitydaynum) + ",'" + SqlEscape(_ordertype) + "','" + ownerCode + "','" + SqlEscape(_tmppalletcode) + "','" + bindtype + "','" + SqlEscape(_dodate) + "','" + SqlEscape(_dotime) + "','" + SqlEscape(_receipttype) + "','" + SqlEscape(_erp_corp) + "','" + SqlEscape(_erp_warehouseid) + "','" + SqlEscape(_inbatch) + "','" + SqlEscape(_producenum_in) + "','" + SqlEscape(_producenum_Pro) + "','" + SqlEscape(_producenum_Supplier) + "')";
                                                cmd.ExecuteScalar();

                                                cmd.commandText = "update WH_RECEIPT set warestatus = '2' where id = " + _id;
                                                cmd.ExecuteScalar();

                                                cmd.Commit();
                                            }
                                            else
                                            {
                                                // Any other status leaves the receipt row at 'H' and
                                                // sets exceptionFlag, so the final message reports
                                                // errors.
                                                cmd.Rollback();
                                                exceptionFlag = true;

                                                // "1" means no suitable location was found. Other
                                                // codes carry an error text in arr[1]; its quotes
                                                // are doubled so the text fits inside the SQL
                                                // literal of the log insert.
                                                if (arr[0] == "1")
                                                {
                                                    errMsg = "仓库:" + warehouseCode + ",单号:" + mergecode + ",ID:" + _id + "，无可用库位分配";
                                                }
                                                else
                                                {
                                                    errMsg = "仓库:" + warehouseCode + ",单号:" + mergecode + ",ID:" + _id + "分配库位出错,原因:" + arr[1].Replace("'", "''");
                                                }
                                                // The failure is written to WH_HZ_LOG with the
                                                // receipt row id, under the same task name used by
                                                // the other log entries in this loop.
                                                cmd.commandText = "insert into WH_HZ_LOG (warehouseCode,ownerCode,taskname,errormsg,dodate,rid) values ('" + warehouseCode + "','" + ownerCode + "','分配库存','" + errMsg + "',convert(varchar(10),getdate(),120)," + _id + ")";
                                                cmd.ExecuteScalar();
                                                cmd.Commit();
                                            }
                                        }
                                        #endregion
                                    }
                                        
                                }

                                // The loop has finished. The run reports status "0" even if some
                                // rows failed; in that case the text carries only the most recent
                                // errMsg, and the earlier ones are in WH_HZ_LOG.
                                rtn[0] = "0";
                                if (exceptionFlag)
                                {
                                    rtn[1] = "汇总完毕:" + errMsg;
                                }
                                else
                                {
                                    rtn[1] = "汇总成功";
                                }
                            }
                            catch (Exception ex)
                            {
                                // Rolls back the transaction that is open when the exception
                                // occurs. Claims and allocations committed earlier stay in place.
                                cmd.Rollback();
                                rtn[0] = "1";
                                // The message joins what getErrorRowNow derives from the stack
                                // trace for this file with the exception's own message.
                                rtn[1] = "汇总失败:" + getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message;
                            }
                            finally
                            {
                                if (cmd != null)
                                    cmd.Dispose();
                            }
                        }
                    }
                    finally
                    {
                        // Disposed after cmd, which the inner finally has already disposed.
                        if (conn != null)
                            conn.Dispose();
                    }
            }
            catch (Exception ex)
            {
                // Failures outside the connection block, such as in the lock or owner queries, end
                // up here. The code after this still releases the lock.
                rtn[0] = "1";
                rtn[1] = "汇总失败:" + getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message;
            }

            //释放标志
            SetLock(warehouseCode, false, DBNo);

            // Early returns inside the try blocks have already released the lock on their own, so
            // only paths that reach the end pass through the release above.
            return rtn;
        }
        #endregion

        /// <summary>
        /// Null counts as containing no quote, so a null code passes this check.
        /// </summary>
        private static bool ContainsQuote(string value)
        {
            return value != null && value.IndexOf('\'') >= 0;
        }

        /// <summary>
        /// 检测单品档案
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="invCode"></param>
        /// <param name="erp_corp"></param>
        /// <param name="erp_warehouseid"></param>
        /// <returns></returns>
        internal string[] CheckInventoryPproperty(string warehouseCode, string invCode, string erp_corp, string erp_warehouseid)
        {
            // Returns ["0", minFloor, maxFloor] on success or ["1", reason] on failure. DoHZ
            // converts the two floor strings to int and passes them to GetStorageCode as floor
            // bounds.
            string[] rtn = new string[3];

            // These defaults are only returned when the property query yields just the status row
            // and its errNO is neither "1" nor "-1".
            double minFloor = 1;
            double maxFloor = 5;
            string sql;

            // A null floor becomes 0 and a null text becomes empty, so the checks below see
            // missing values as 0 or empty rather than null.
            sql = " select IsNull(minfloor,0) minfloor,IsNull(maxfloor,0) maxfloor,IsNull(storagetype_cc,'') storagetype_cc,IsNull(abcdefinition,'') abcdefinition, IsNull(ispiece,'') ispiece from BD_INVENTORY_PROPERTY where  invCode = '" + invCode + "' and warehousecode = '" + warehouseCode + "'  ";

            List<Dictionary<string, Object>> arr = _WMSService.QueryDataList(sql, _DBNo);
            // A list with one entry holds only the status row (errNO, errMsg); data rows start at
            // index 1.
            if (arr.Count == 1)
            {
                string errNO = _pf.IfNull(arr[0]["errNO"]);
                string errMsg = _pf.IfNull(arr[0]["errMsg"]);
                
                if (errNO == "1")
                {
                    rtn[0] = "1";
                    rtn[1] = "仓库:" + warehouseCode + ",单品:" + invCode + "未维护物流属性,请检查";
                    return rtn;
                }
                else if (errNO == "-1")
                {
                    rtn[0] = "1";
                    rtn[1] = "仓库:" + warehouseCode + ",单品:" + invCode + "校检物流属性出错,原因:" + errMsg;
                    return rtn;
                }
            }
            else
            {
                // Only the first data row is used. If both floors are 0, every check passes, and
                // later searches are limited to locations whose floor character is 0.
                minFloor = Convert.ToDouble(_pf.IfNull(arr[1]["minfloor"], 0));
                maxFloor = Convert.ToDouble(_pf.IfNull(arr[1]["maxfloor"], 0));
                string storagetype_cc = _pf.IfNull(arr[1]["storagetype_cc"]);
                string abcdefinition = _pf.IfNull(arr[1]["abcdefinition"]);
                string ispiece = _pf.IfNull(arr[1]["ispiece"]);
                // Rules enforced here: minFloor is at least 0, maxFloor is at least minFloor, and
                // the storage class, outbound class and split attribute are all non-empty. For
                // example, min 3 with max 2 fails the second check.
                if (minFloor < 0)
                {
                    rtn[0] = "1";
                    rtn[1] = "仓库:" + warehouseCode + ",单品:" + invCode + "最小上架层数不能小于0";
                    return rtn;
                }
                if (maxFloor < minFloor)
                {
                    rtn[0] = "1";
                    rtn[1] = "仓库:" + warehouseCode + ",单品:" + invCode + "最大上架层数不能小于最小上架层数";
                    return rtn;
                }
                if (storagetype_cc.Length == 0)
                {
                    rtn[0] = "1";
                    rtn[1] = "仓库:" + warehouseCode + ",单品:" + invCode + "存储类型不能为空";
                    return rtn;
                }
                if (abcdefinition.Length == 0)
                {
                    rtn[0] = "1";
                    rtn[1] = "仓库:" + warehouseCode + ",单品:" + invCode + "出库分类不能为空";
                    return rtn;
                }
                if (ispiece.Length == 0)
                {
                    rtn[0] = "1";
                    rtn[1] = "仓库:" + warehouseCode + ",单品:" + invCode + "拆零属性不能为空";
                    return rtn;
                }
            }

            // A whole double prints without a decimal point, so 2.0 becomes "2", which DoHZ can
            // parse with Convert.ToInt32.
            rtn[0] = "0";
            rtn[1] = Convert.ToString(minFloor);
            rtn[2] = Convert.ToString(maxFloor);
            return rtn;
        }

        /// <summary>
        /// 获取库位托盘数
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="storagecode"></param>
        /// <returns>rtn[0] 0 成功,-1 不存在或出错;rtn[1] 成功时返回托盘数</returns>
        internal string[] GetUsedPalletNum(string warehouseCode, string storagecode, bool isCheckTask, string palletcode)
        {
            // rtn[1] is the total number of pallets counted at the location: pending putaways,
            // open move tasks into it, and either open check-voucher lines or current stock.
            string[] rtn = new string[2];
            int endNum = 0;

            string sqlStockTask = string.Empty;
            // isCheckTask chooses the third count. When true, it counts distinct pallets on open
            // WH_STOCK_CHECKVOUCH lines. When false, it counts distinct pallets in stock with num
            // > 0, excluding palletcode, so a pallet already at the location does not count
            // against itself.
            if (isCheckTask)
            {
                sqlStockTask = " (select count(distinct palletcode) from WH_STOCK_CHECKVOUCH where warehousecode = '" + warehouseCode + "' and StorageCode = '" + storagecode + "' and isnull(palletCode,'') != '' and status not in ('3', 'X')) ";
            }
            if (!isCheckTask)
            {
                sqlStockTask = " (select count(distinct palletcode) from wh_stock where  storagecode = a.storagecode and  warehouseCode = '" + warehouseCode + "' and palletcode != '" + palletcode + "' and num > 0)";
            }

            // top 1 over BD_STORAGEINFO yields a single row with three count columns, or no row at
            // all if the location code is unknown in this warehouse.
            string sql = " select top 1 " +
                        " (select count(distinct palletcode) from wh_instock where " +
                        "   storagecode = a.storagecode and warehouseCode = '" + warehouseCode + "' and Status = '0'),  " +
                        " (select count(distinct npalletcode) from wh_task_movegoods where  " +
                        "   nstoragecode = a.storagecode and " +
                        " warehouseCode = '" + warehouseCode + "' and Status not in ('3','X')), " + sqlStockTask + " from  BD_STORAGEINFO a where  storagecode = '" + storagecode + "' and warehouseCode = '" + warehouseCode + "' ";
            string[,] result = _WMSService._QueryData(sql, _DBNo);

            if (result[0, 0] == "0")
            {
                // Adds up every column of data row 1. For example, 1 pending putaway pallet, 0
                // move tasks and 2 stocked pallets give 3.
                for (int a = 0; a < result.GetLength(1); a++)
                {
                    endNum = endNum + Convert.ToInt32(_pf.IfNull(result[1, a], 1));
                }

                rtn[0] = "0";
                rtn[1] = Convert.ToString(endNum);
            }
            else if (result[0, 0] == "1")
            {
                // No row means the location is missing from BD_STORAGEINFO for this warehouse.
                // Callers treat "-1" as an error and stop searching.
                rtn[0] = "-1";
                rtn[1] = "库位:" + storagecode + "信息不存在,请检查";
            }
            else if (result[0, 0] == "-1")
            {
                // Query failures are also written through InLog together with the SQL text, so the
                // failing statement can be inspected.
                rtn[0] = "-1";
                rtn[1] = "库位:" + storagecode + "获取信息出错,请检查";
                InLog("判断库位托盘数是否超出库位最大托盘数失败", "错误信息:" + result[0, 1] + "\r\nsql语句:" + sql, "", _DBNo);
            }

            return rtn;
        }

        /// <summary>
        /// 获取库位单品数.若库位不存在,则单品数为0
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="storagecode"></param>
        /// <param name="invcode"></param>
        /// <returns>rtn[0] 0 成功,-1 出错;rtn[1] 成功时返回单品数</returns>
        internal string[] GetUsedGoodsNum(string warehouseCode, string storagecode, string invcode, bool isCheckTask)
        {
            // rtn[1] counts the distinct items at the location other than invcode, so callers can
            // compare it with the location's goodsnum limit.
            string[] rtn = new string[2];
            int endNum = 0;

            bool flag2 = false;
            string sqlStockTask2 = string.Empty;
            string sqlStockTask3 = string.Empty;
            // First query: is invcode already at this location as a pending putaway, as the target
            // of an open move task, or as stock with num > 0? Open check-voucher lines are added
            // when isCheckTask is true.
            string sql2 = " select top 1 invcode from wh_instock where  storagecode = '" + storagecode + "' and " +
                       " warehousecode = '" + warehouseCode + "' and invcode = '" + SqlEscape(invcode) + "'" +
                       "and Status = '0'  union all " +
                       " select top 1 invcode from wh_task_movegoods where nstoragecode = '" + storagecode + "' and " +
                       " warehousecode = '" + warehouseCode + "' and invcode = '" + SqlEscape(invcode) + "' and Status not in ('3','X')  union all " +
                       " select top 1 invcode from wh_stock where  storagecode = '" + storagecode + "' and warehousecode = '" + warehouseCode + "' and invcode = '" + SqlEscape(invcode) + "' and num>0 ";
            
            if (isCheckTask)
            {
                sql2 = sql2 + " union all " +
                        " select top 1 invcode from WH_STOCK_CHECKVOUCH where  StorageCode = '" + storagecode + "' and warehousecode = '" + warehouseCode +
                        "' and isnull(invcode,'')  = '" + SqlEscape(invcode) + "' and status not in ('3', 'X') ";
            }
            // Status "0" means at least one row came back, so the item is already present; "1"
            // means it is not. An error ends the method with "-1".
            string[,] resultInvcode = _WMSService._QueryData(sql2, _DBNo);
            if (resultInvcode[0, 0] == "0")
            {
                flag2 = true;
            }
            else if (resultInvcode[0, 0] == "1")
            {
                flag2 = false;
            }
            else if (resultInvcode[0, 0] == "-1")
            {
                rtn[0] = "-1";
                rtn[1] = "操作失败";
                InLog("检测是否超出库位最大单品数失败", "错误信息：" + resultInvcode[0, 1] + "\r\nsql语句:" + sql2, "", _DBNo);
                return rtn;
            }

            // isCheckTask changes the last source of the distinct count: check-voucher items when
            // true, stock items with num > 0 when false.
            if (isCheckTask)
            {
                sqlStockTask2 = " union all  select distinct invCode from  WH_STOCK_CHECKVOUCH where  StorageCode = '" + storagecode + "' and warehousecode = '" + warehouseCode +
                        "' and isnull(invcode,'')  != '' and status not in ('3', 'X') ";
            }
            if (!isCheckTask)
            {
                sqlStockTask3 = "  union all  select distinct invCode from wh_stock where  StorageCode = '" + storagecode + "' and  warehousecode = '" + warehouseCode + "' and num>0 ";
            }

            // count(distinct) over the union counts each item once, even if it shows up in several
            // sources at the same location.
            string sql = " select count(distinct invCode) from (select distinct invCode from wh_instock where  StorageCode = '" + storagecode + "' and warehousecode = '" + warehouseCode +
                        "'  and Status = '0'   union all  select distinct invCode from wh_task_movegoods where  nStorageCode = '" + storagecode + "' and warehousecode = '" + warehouseCode + "' and Status not in ('3','X') " + sqlStockTask2 + sqlStockTask3 + ") ttt";
            string[,] result = _WMSService._QueryData(sql, _DBNo);
            if (result[0, 0] == "0")
            {
                endNum = Convert.ToInt32(_pf.IfNull(result[1, 0], 0));
                // If the incoming item is already present, it is taken out of the count, so
                // putting more of it there does not count as adding a new item. For example, items
                // A and B are present and A arrives: 2 - 1 = 1.
                if (flag2)
                {
                    endNum = endNum - 1;
                }

                rtn[0] = "0";
                rtn[1] = Convert.ToString(endNum);
            }
            else if (result[0, 0] == "1")
            {
                // No row is read as zero items, not as an error.
                endNum = 0;
                rtn[0] = "0";
                rtn[1] = Convert.ToString(endNum);
            }
            else if (result[0, 0] == "-1")
            {
                // Errors return "-1" and are logged together with the SQL.
                rtn[0] = "-1";
                rtn[1] = "库位:" + storagecode + "获取信息出错,请检查";
                InLog("库位:" + storagecode + "检测最大单品数失败", "错误信息：" + result[0, 1] + "\r\nsql语句:" + sql, "", _DBNo);
            }

            return rtn;
        }

        /// <summary>
        /// 检测单库位的托盘数,单品数
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="storagecode"></param>
        /// <param name="goodsNum"></param>
        /// <param name="palletNum"></param>
        /// <param name="storagetype"></param>
        /// <param name="invcode"></param>
        /// <returns>rtn[0] -1 出错,0 校检通过 1 库位托盘数或库位单品数已达最大</returns>
        internal string[] CheckPalletNumAndGoodsNum(string warehouseCode, string storagecode, int goodsNum, int palletNum, string storagetype, string invcode, bool isCheckTask, string palletcode, string lanuage)
        {
            // Returns ["0", storagecode, storagetype] when both limits have room, ["1", reason]
            // when either is full, and ["-1", reason] when a lookup fails. The pallet limit is
            // checked first; the goods count is only queried when there is pallet room.
            int useUsed = 0;
            int goodUsed = 0;
            string[] rtn = new string[3];

            //校检托盘数
            string[] rtn1 =  GetUsedPalletNum(warehouseCode, storagecode, isCheckTask, palletcode);
            if (rtn1[0] == "0")
            {
                useUsed = Convert.ToInt32(_pf.IfNull(rtn1[1], 1));
                // Strict less-than. A location with palletNum 4 and 3 pallets in use has room;
                // with 4 in use it is full.
                if (useUsed < palletNum)
                {
                    //校检单品数
                    string[] rtn2 = GetUsedGoodsNum(warehouseCode, storagecode, invcode, isCheckTask);
                    if (rtn2[0] == "0")
                    {
                        goodUsed = Convert.ToInt32( _pf.IfNull(rtn2[1], 1));
                        // For example, goodsNum 2 with one other item present passes; with two
                        // other items present the location is full.
                        if (goodUsed < goodsNum)
                        {
                            rtn[0] = "0";
                            rtn[1] = storagecode;
                            rtn[2] = storagetype;
                            return rtn;
                        }
                        else
                        {
                            rtn[0] = "1";
                            rtn[1] = "库位单品数已经达到最大,请更换库位";
                            return rtn;
                        }
                    }
                    else if (rtn2[0] == "1")
                    {
                        // Error codes from the helper are passed on as "-1" with its message,
                        // which makes the search in GetStorageCode and GetStorageCodePub stop.
                        rtn[0] = "-1";
                        rtn[1] = rtn2[1];
                        return rtn;
                    }
                    else if (rtn2[0] == "-1")
                    {
                        rtn[0] = "-1";
                        rtn[1] = rtn2[1];
                        return rtn;
                    }
                }
                else
                {
                    // A full location returns "1", so callers move on to the next candidate.
                    rtn[0] = "1";
                    rtn[1] = "库位托盘数已经达到最大,请更换库位";
                    return rtn;
                }
            }
            else
            {
                if (rtn1[0] == "1")
                {
                    rtn[0] = "-1";
                    rtn[1] = rtn1[1];
                    return rtn;
                }
                else if (rtn1[0] == "-1")
                {
                    rtn[0] = "-1";
                    rtn[1] = rtn1[1];
                    return rtn;
                }
            }

            rtn[0] = "0";
            return rtn;
        }

        /// <summary>
        /// 检测单库位的单品数
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="storagecode"></param>
        /// <param name="goodsNum"></param>
        /// <param name="storagetype"></param>
        /// <param name="invcode"></param>
        /// <returns>rtn[0] -1 出错,0 校检通过 1 库位单品数已达最大</returns>
        internal string[] CheckGoodsNum(string warehouseCode, string storagecode, int goodsNum, string storagetype, string invcode, bool isCheckFlag, string language)
        {
            // Same contract as CheckPalletNumAndGoodsNum, but it checks only the goods limit.
            // GetStorageCodePub uses it for location types 04 and 05.
            int goodUsed = 0;
            string[] rtn = new string[3];

            //校检单品数
            string[] rtn2 = GetUsedGoodsNum(warehouseCode, storagecode, invcode, isCheckFlag);
            if (rtn2[0] == "0")
            {
                goodUsed = Convert.ToInt32(_pf.IfNull(rtn2[1], 1));
                // There is room while used < goodsNum. For example, goodsNum 1 passes only when no
                // other item is present.
                if (goodUsed < goodsNum)
                {
                    rtn[0] = "0";
                    rtn[1] = storagecode;
                    rtn[2] = storagetype;
                    return rtn;
                }
            }
            else if (rtn2[0] == "1")
            {
                // Helper errors become "-1" with a prefixed message, which stops the caller's
                // search.
                rtn[0] = "-1";
                rtn[1] = "汇总出错:库位:" + storagecode + "信息不存在,请检查";
                return rtn;
            }
            else if (rtn2[0] == "-1")
            {
                rtn[0] = "-1";
                rtn[1] = "汇总出错:" + rtn2[1];
                return rtn;
            }

            // Reached when the location already holds goodsNum or more other items, or when the
            // helper's status matched none of the branches above.
            rtn[0] = "1";
            rtn[1] = "库位达到最大单品数,请更换库位";
            return rtn;
        }
        
        /// <summary>
        /// 生成sql语句(货主号指定,erp区域代码指定,单品物流属性条件指定,但库位不指定),返回sql语句
        /// 必须填入sqlBing参数(单品指定类型绑定库位。比如单品 品牌 类型 有几种就绑定几种)
        /// sql语句解释:
        /// 1.不利用库存  storagetype == "01"
        /// 2.整托 storagetype == "02"
        /// 3.相同托盘码 storagetype == "04"
        /// 4.必须汇总组托 "05"
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="ownerCode"></param>
        /// <param name="ispiece"></param>
        /// <param name="abcdefinition"></param>
        /// <param name="storagetype_cc"></param>
        /// <param name="storagetype">01 不利用库存 02 整托 03 拆零 04 相同托盘码</param>
        /// <param name="erp_corp"></param>
        /// <param name="erp_warehouseid"></param>
        /// <param name="sqlBind"></param>
        /// <param name="IfStockCheck">库存校检</param>
        /// <returns></returns>
        internal string GetSqlCondition(string warehouseCode, string ownerCode, string ispiece, string abcdefinition, string storagetype_cc, string storagetype, string erp_corp, string erp_warehouseid, string sqlBind, bool IfStockCheck, string cl053, string invCode, int minFloor, int maxFloor, int minRow, int maxRow, int minCol, int maxCol, decimal num,string areaCode, string cl091, string cl093, string PickType)
        {
            // Builds the candidate query: locations in areas mapped to the ERP company and
            // warehouse, of the given storagetype and ispiece, not frozen, and owned by ownerCode.
            // An empty ownerCode matches only locations with no owner.
            _sqlConditon = " select a.storagecode,b.uporder areaupload,a.uporder,goodsnum,palletnum,a.storagetype from BD_STORAGEINFO a,BD_AREAINFO b \r\n" +
                        " where a.areacode = b.areacode \r\n" +
                        " and a.areacode in (select areacode from BD_ERPSTORETOAREA where warehouseCode = '" + warehouseCode + "' and erp_corp = '" + erp_corp + "' and erp_warehouseid = '" + erp_warehouseid + "')\r\n" +
                        " and a.warehouseCode = '" + warehouseCode + "'\r\n" +
                        " and isnull(ownerCode,'') = '" + ownerCode + "'\r\n" +
                        " and storagetype = '" + storagetype + "' \r\n" +
                        " and ispiece = '" + ispiece + "' \r\n" +
                        " and isnull(freezestatus,'0') = '0' \r\n";
            // sqlBind chooses between bound and unbound locations. abcdefinition and
            // storagetype_cc match either the item's own value or the wildcard '0'. The
            // placeholder marks where the occupancy filter goes once it has been chosen further
            // down.
            _sqlConditon = _sqlConditon +
                        sqlBind +
                        " and (abcdefinition = '" + abcdefinition + "' or abcdefinition = '0')\r\n" +
                        " and (storagetype_cc = '" + storagetype_cc + "' or storagetype_cc = '0')\r\n" +
                        " $sqlStockCheck$ \r\n";

            // Optional filters are appended after the placeholder and before ORDER BY. An empty
            // string or a bound of -1 leaves the filter out.
            if (areaCode != string.Empty) _sqlConditon = _sqlConditon + " and a.areacode = '" + areaCode + "'";
            if (PickType != string.Empty) _sqlConditon = _sqlConditon + " and a.picktype = '" + PickType + "'";
            // Location codes are sliced by position: characters 5-7 are compared with the row
            // bounds, 8-10 with the column bounds and character 11 with the floor bounds. For a
            // code shaped like XXXX0120053, these slices are 012, 005 and 3.
            if (minRow != -1) _sqlConditon = _sqlConditon + " and substring(a.storagecode,5,3) >= " + minRow;
            if (maxRow != -1) _sqlConditon = _sqlConditon + " and substring(a.storagecode,5,3) <= " + maxRow;
            if (minCol != -1) _sqlConditon = _sqlConditon + " and substring(a.storagecode,8,3) >= " + minCol;
            if (maxCol != -1) _sqlConditon = _sqlConditon + " and substring(a.storagecode,8,3) <= " + maxCol;
            if (minFloor != -1) _sqlConditon = _sqlConditon + " and substring(a.storagecode,11,1) >= " + minFloor;
            if (maxFloor != -1) _sqlConditon = _sqlConditon + " and substring(a.storagecode,11,1) <= " + maxFloor;

            //0. 列,排,层
            if (cl053 == "0")
            {
                // Ordering always starts with the area's put-away order and then the location's
                // put-away order; cl053 only changes the order of the three code slices. Any other
                // cl053 value adds no ORDER BY.
                _sqlConditon = _sqlConditon +
                    " order by b.uporder,a.uporder,substring(a.storagecode,5,3),substring(a.storagecode,8,3),substring(a.storagecode,11,1) \r\n";
            }
            //1.列,层,排 
            else if (cl053 == "1")
            {
                _sqlConditon = _sqlConditon +
                    " order by b.uporder,a.uporder,substring(a.storagecode,5,3),substring(a.storagecode,11,1),substring(a.storagecode,8,3) \r\n";
            }
            //2.层,列,排
            else if (cl053 == "2")
            {
                _sqlConditon = _sqlConditon +
                    " order by b.uporder,a.uporder,substring(a.storagecode,11,1),substring(a.storagecode,5,3),substring(a.storagecode,8,3) \r\n";
            }

            // firstSql excludes locations with any pending putaway, open inbound move task or
            // stock. secondSql excludes only locations that hold stock.
            string stockCheckSql = string.Empty;
            string firstSql = string.Empty;
            string secondSql = string.Empty;
            firstSql = " and not exists (select warehouseCode from wh_instock " +
                   " where warehouseCode = '" + warehouseCode + "' and storagecode = a.storagecode and Status = '0') \r\n" +
                    " and not exists (select warehouseCode from wh_task_movegoods " +
                    " where warehouseCode = '" + warehouseCode + "' and nstoragecode = a.storagecode and Status not in ('3','X')) \r\n" +
                    " and not exists (select warehouseCode from wh_stock  where  warehouseCode = '" + warehouseCode + "' and storagecode = a.storagecode and num > 0) \r\n";
            //不考虑待库存的库存校检
            secondSql = " and not exists (select warehouseCode from wh_stock  where  warehouseCode = '" + warehouseCode + "' and storagecode = a.storagecode and num > 0) \r\n";
            // cl093 "0" and "2" use the strict filter, and "1" and "3" use the stock-only one.
            // With "4" the choice depends on storagetype.
            if (cl093 == "0")
            {
                stockCheckSql = firstSql;
            }
            else if (cl093 == "1")
            {
                stockCheckSql = secondSql;
            }
            else if (cl093 == "2")
            {
                stockCheckSql = firstSql;
            }
            else if (cl093 == "3")
            {
                stockCheckSql = secondSql;
            }
            else if (cl093 == "4")
            {
                // With "4", type 01 locations must be completely empty. Type 04 locations are
                // excluded only if they already hold this invCode in any source. Any other type
                // gets no occupancy filter.
                if (storagetype == "01")
                {
                    stockCheckSql = firstSql;
                }
                else if (storagetype == "04")
                {
                    stockCheckSql = " and not exists (select warehouseCode from wh_instock " +
                               " where warehouseCode = '" + warehouseCode + "' and storagecode = a.storagecode and Status = '0' and invCode = '" + invCode + "') \r\n" +
                                " and not exists (select warehouseCode from wh_task_movegoods " +
                                " where warehouseCode = '" + warehouseCode + "' and nstoragecode = a.storagecode and invCode = '" + invCode + "' and Status not in ('3','X')) \r\n" +
                                " and not exists (select warehouseCode from wh_stock  where  warehouseCode = '" + warehouseCode + "' and storagecode = a.storagecode and invCode = '" + invCode + "' and num > 0) \r\n";
                }
            }

                // When IfStockCheck is false, the placeholder is removed and no occupancy filter
                // applies.
                if (IfStockCheck) _sqlConditon = _sqlConditon.Replace("$sqlStockCheck$", stockCheckSql);
                else _sqlConditon = _sqlConditon.Replace("$sqlStockCheck$", string.Empty);

            return _sqlConditon;
        }
        //invcode为每次汇总一个的原因是,有可能是两种方式放一个库位,先判断单一方式,如果分配失败,则在判断另外一种方式
        /// <summary>
        /// 获取库位编号
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="erp_corp"></param>
        /// <param name="erp_warehouseid"></param>
        /// <param name="ownerCode"></param>
        /// <param name="invCode"></param>
        /// <returns>rtn[0] 1 无可用库位 0 成功 -1 出错</returns>
        internal string[] GetStorageCode(string warehouseCode, string ownerCode, string erp_corp, string erp_warehouseid, string invCode, string palletcode, string producenum, string producedate, string expirydate, string id, string billtype, string operatorcode, string receipttype, string cl053, int minFloor, int maxFloor, int minRow, int maxRow, int minCol, int maxCol, decimal num, string areaCode, string language,string producenum_in,string producenum_Pro, string producenum_Supplier,string cl091,string cl092,string cl093)
        {
            // Returns "0" with the location and its type, or another status with a reason. For
            // each pick type, the search order is: same-batch stock, same-batch pending putaway,
            // location types in priority order with the owner filter, then the same types limited
            // to unowned locations unless bd_flag is 1.
            string sql = string.Empty;
            string[] rtn = new string[3];
            Dictionary<string, object> info = new Dictionary<string, object>();
            string abcdefinition = string.Empty;
            string storagetype_cc = string.Empty;
            string categorycode_classcode = string.Empty;
            string invcode_classcode = string.Empty;
            string smallcategory = string.Empty;

            #region 校检物流属性
            // Reads the item's abc class and storage class, the class code bound to its small
            // category, its own class-code binding, and its small category. The last three feed
            // the binding filter in GetStorageCodePub.
            sql = " select abcdefinition,storagetype_cc, " +
                    " (select top 1 classcode from BD_INVENTORYINFO a1,BD_LOGICLASS_CATEGORY a2  where a2.warehouseCode = '" + warehouseCode + "' and a1.smallcategory = a2.categorycode and a1.invCode = a.invCode) categorycode_classcode,  " +
                    " (select top 1 classcode from bd_logiclass_invcode a1  where warehouseCode = '" + warehouseCode + "' and a1.invCode = a.invCode) invcode_classcode,  " +
                    " (select top 1 smallcategory from BD_INVENTORYINFO where invCode = a.invCode) smallcategory " +
                    " from BD_INVENTORY_PROPERTY a where  invCode = '" + invCode + "' and warehousecode = '" + warehouseCode + "' ";
            List<Dictionary<string, Object>> arrProperty = _WMSService.QueryDataList(sql, _DBNo);
            // Only the status row came back, so its errNO becomes the result status, together with
            // the reason.
            if (arrProperty.Count == 1)
            {
                rtn[0] = _pf.IfNull(arrProperty[0]["errNO"]);
                rtn[1] = "步骤:校检单品物流属性,原因:" + _pf.IfNull(arrProperty[0]["errMsg"]);
                return rtn;
            }
            else
            {
                // Row 1 is the first data row.
                info = arrProperty[1];
                abcdefinition = _pf.IfNull(info["abcdefinition"]);
                storagetype_cc = _pf.IfNull(info["storagetype_cc"]);
                categorycode_classcode = _pf.IfNull(info["categorycode_classcode"]);
                invcode_classcode = _pf.IfNull(info["invcode_classcode"]);
                smallcategory = _pf.IfNull(info["smallcategory"]);
            }
            #endregion


            //零货
            if (receipttype == _wh_Scattered)
            {
                string bindtype = string.Empty;

                #region 进一步安排库位
                // ll lists the picktype values to try, in order. cl091 "0" gives one pass with no
                // picktype filter, "1" only '1', "2" only '0', "3" '1' then '0', "4" '0' then '1';
                // any other value behaves like "3".
                List<string> ll = new List<string>();
                if(cl091 == "0")
                {
                    ll.Add("");
                }
                else if (cl091 == "1")
                {
                    ll.Add("1");
                }
                else if (cl091 == "2")
                {
                    ll.Add("0");
                }
                else if (cl091 == "3")
                {
                    ll.Add("1");
                    ll.Add("0");
                }
                else if (cl091 == "4")
                {
                    ll.Add("0");
                    ll.Add("1");
                }
                else
                {
                    ll.Add("1");
                    ll.Add("0");
                }


                // Each pass repeats the whole search restricted to one pick type. The first
                // success or error returns at once, so a later pick type is only tried when every
                // search under the earlier one found nothing.
                foreach (string bindtypeX in ll)
                {
                    bindtype = bindtypeX;

                    // The same-batch lookup runs only for cl093 values 2, 3 and 4. Every batch
                    // attribute (production number, production and expiry dates, and the three
                    // extra production numbers) must match exactly, with nulls compared as empty.
                    if (cl093 == "2" || cl093 == "3" || cl093 == "4")
                    {
                        // Only one candidate is taken here (top 1): unfrozen stock of this owner
                        // on split locations (ispiece '1'), within the mapped areas.
                        sql = " select top 1 a.storagecode,c.uporder,b.uporder,b.storagetype,cast(b.goodsnum as float),cast(isnull(b.palletnum,0) as float)  from WH_STOCK a,BD_STORAGEINFO b,BD_AREAINFO c " +
                                " where a.storagecode = b.storagecode and b.areacode = c.areacode  " +
                                " and a.warehouseCode = '" + warehouseCode + "' and a.ownerCode = '" + ownerCode + "' and ispiece = '1'  and a.freezestatus = '0' " +
                                "and a.invCode = '" + invCode + "' and IsNull(a.producenum,'') = '" + producenum + "' and IsNull(producedate,'') = '" + producedate + "' and IsNull(expirydate,'') = '" + expirydate + "'" +
                                " and IsNull(a.producenum_in,'')='"+ producenum_in + "'"+
	                            " and IsNull(a.producenum_Pro,'')='"+ producenum_Pro + "'" +
	                            " and IsNull(a.producenum_supplier,'')='"+ producenum_Supplier + "'" +
                                " and a.areacode in (select areacode from BD_ERPSTORETOAREA where warehouseCode = '" + warehouseCode + "' and erp_corp = '" + erp_corp + "' and erp_warehouseid = '" + erp_warehouseid + "')";
                        //------------------
                        if (areaCode != string.Empty) sql = sql + " and a.areacode = '" + areaCode + "'";
                        // bindtype holds the current pick-type pass and filters on the location's
                        // picktype.
                        if (bindtype != string.Empty) sql = sql + " and b.picktype='" + bindtype + "'";
                        if (minRow != -1) sql = sql + " and substring(a.storagecode,5,3) >= " + minRow;
                        if (maxRow != -1) sql = sql + " and substring(a.storagecode,5,3) <= " + maxRow;
                        if (minCol != -1) sql = sql + " and substring(a.storagecode,8,3) >= " + minCol;
                        if (maxCol != -1) sql = sql + " and substring(a.storagecode,8,3) <= " + maxCol;
                        if (minFloor != -1) sql = sql + " and substring(a.storagecode,11,1) >= " + minFloor;
                        if (maxFloor != -1) sql = sql + " and substring(a.storagecode,11,1) <= " + maxFloor;

                        //0. 列,排,层
                        if (cl053 == "0")
                        {
                            sql = sql + " order by c.uporder,b.uporder,substring(a.storagecode,5,3),substring(a.storagecode,8,3),substring(a.storagecode,11,1)";
                        }
                        //1.列,层,排 
                        else if (cl053 == "1")
                        {
                            sql = sql + " order by c.uporder,b.uporder,substring(a.storagecode,5,3),substring(a.storagecode,11,1),substring(a.storagecode,8,3)";
                        }
                        //2.层,列,排
                        else if (cl053 == "2")
                        {
                            sql = sql + " order by c.uporder,b.uporder,substring(a.storagecode,11,1),substring(a.storagecode,5,3),substring(a.storagecode,8,3)";
                        }

                        // Result columns: 0 location, 1 area order, 2 location order, 3 location
                        // type, 4 goods limit, 5 pallet limit.
                        string[,] arr = _WMSService._QueryData(sql, _DBNo);
                        if (arr[0, 0] == "0")
                        {
                            //遍历这些库位.检测托盘数,单品数.符合的直接跳出
                            for (int i = 1; i < arr.GetLongLength(0); i++)
                            {
                                // Type 02 locations must still have pallet and goods room. Any
                                // other type accepts the first candidate without a capacity check.
                                if (arr[i, 3] == "02")//只有货位型需要判断托盘数和单品数
                                {
                                    rtn = CheckPalletNumAndGoodsNum(warehouseCode, arr[i, 0], int.Parse(arr[i, 4]), int.Parse(arr[i, 5]), "02", invCode,false, string.Empty, "zh_cn");//检测检测托盘数和单品数
                                    if (rtn[0] == "0" || rtn[0] == "-1")////成功或出错时退出.否则继续循环
                                    {
                                        break;
                                    }
                                }
                                else//其他类型不需要校检托盘数和单品数
                                {
                                    rtn[0] = "0";
                                    rtn[1] = arr[i, 0];//库位
                                    rtn[2] = arr[i, 3];//库位类型
                                    break;
                                } 
                            }

                            // A full location leaves rtn at "1", and the search continues with
                            // pending putaways.
                            if (rtn[0] == "0" || rtn[0] == "-1") return rtn;
                        }
                        else if (arr[0, 0] == "-1")
                        {
                            // A query error is returned with status "1" and a text naming this
                            // step.
                            rtn[0] = "1";
                            rtn[1] = "步骤:零货组盘01,04,05相同库存查找,原因:" + arr[0, 1];
                            return rtn;
                        }
                        //------------------
                        sql = "select top 1 a.storagecode,c.uporder,b.uporder,b.storagetype,cast(b.goodsnum as float),cast(isnull(b.palletnum,0) as float) from WH_INSTOCK a,BD_STORAGEINFO b,BD_AREAINFO c " +
                            "where a.storagecode = b.storagecode and b.areacode = c.areacode and a.status ='0' and a.warehouseCode = '" + warehouseCode + "' and a.ownerCode = '" + ownerCode + "' and ispiece = '1' " +
                            "and a.invCode = '" + invCode + "' and IsNull(a.producenum,'') = '" + producenum + "' and IsNull(producedate,'') = '" + producedate + "' and IsNull(expirydate,'') = '" + expirydate + "'" +
                            " and IsNull(a.producenum_in,'')='" + producenum_in + "'" +
                            " and IsNull(a.producenum_Pro,'')='" + producenum_Pro + "'" +
                            " and IsNull(a.producenum_supplier,'')='" + producenum_Supplier + "'" +
                            " and b.areacode in (select areacode from BD_ERPSTORETOAREA where warehouseCode = '" + warehouseCode + "' and erp_corp = '" + erp_corp + "' and erp_warehouseid = '" + erp_warehouseid + "')";
                        //--------------
                        if (areaCode != string.Empty) sql = sql + " and b.areacode = '" + areaCode + "'";
                        // Pending-putaway lookup: WH_INSTOCK rows with status '0' for the same
                        // batch. Goods of a batch still waiting for putaway can then share its
                        // location. The same filters and ordering as above apply.
                        if (bindtype != string.Empty) sql = sql + " and b.picktype='" + bindtype + "'";
                        if (minRow != -1) sql = sql + " and substring(a.storagecode,5,3) >= " + minRow;
                        if (maxRow != -1) sql = sql + " and substring(a.storagecode,5,3) <= " + maxRow;
                        if (minCol != -1) sql = sql + " and substring(a.storagecode,8,3) >= " + minCol;
                        if (maxCol != -1) sql = sql + " and substring(a.storagecode,8,3) <= " + maxCol;
                        if (minFloor != -1) sql = sql + " and substring(a.storagecode,11,1) >= " + minFloor;
                        if (maxFloor != -1) sql = sql + " and substring(a.storagecode,11,1) <= " + maxFloor;

                        //0. 列,排,层
                        if (cl053 == "0")
                        {
                            sql = sql + " order by c.uporder,b.uporder,substring(a.storagecode,5,3),substring(a.storagecode,8,3),substring(a.storagecode,11,1)";
                        }
                        //1.列,层,排 
                        else if (cl053 == "1")
                        {
                            sql = sql + " order by c.uporder,b.uporder,substring(a.storagecode,5,3),substring(a.storagecode,11,1),substring(a.storagecode,8,3)";
                        }
                        //2.层,列,排
                        else if (cl053 == "2")
                        {
                            sql = sql + " order by c.uporder,b.uporder,substring(a.storagecode,11,1),substring(a.storagecode,5,3),substring(a.storagecode,8,3)";
                        }

                        // Same column layout and the same capacity rule as the stock lookup.
                        arr = _WMSService._QueryData(sql, _DBNo);
                        if (arr[0, 0] == "0")
                        {
                            for (int i = 1; i < arr.GetLongLength(0); i++)
                            {
                                if (arr[i, 3] == "02")//只有货位型需要判断托盘数和单品数
                                {
                                    rtn = CheckPalletNumAndGoodsNum(warehouseCode, arr[i, 0], int.Parse(arr[i, 4]), int.Parse(arr[i, 5]), "02", invCode,false, string.Empty, "zh_cn");//检测检测托盘数和单品数
                                    if (rtn[0] == "0" || rtn[0] == "-1")////成功或出错时退出.否则继续循环
                                    {
                                        break;
                                    }
                                }
                                else//其他类型不需要校检托盘数和单品数
                                {
                                    rtn[0] = "0";
                                    rtn[1] = arr[i, 0];//库位
                                    rtn[2] = arr[i, 3];//库位类型
                                    break;
                                }
                            }

                            // If nothing was placed, rtn holds "1" or the result of the last
                            // check. The location-type searches below overwrite it.
                            if (rtn[0] == "0" || rtn[0] == "-1") return rtn;
                        }
                        else if (arr[0, 0] == "-1")
                        {
                            // A query error is returned with status "1", naming the
                            // pending-putaway step.
                            rtn[0] = "1";
                            rtn[1] = "步骤:零货组盘01,04,05相同待上架查找,原因:" + arr[0, 1];
                            return rtn;
                        }
                    }

                    //1.根据条件查找 01区
                    rtn = GetStorageCode01(warehouseCode, ownerCode, _wh_Scattered, abcdefinition, storagetype_cc, invCode, categorycode_classcode,
                                           invcode_classcode, smallcategory, erp_corp, erp_warehouseid, cl053, true, minFloor, maxFloor, minRow, maxRow, minCol, maxCol, num, areaCode, cl091,cl093, bindtype);
                    // Each search stops the method on success ("0") or error ("-1"). A "1" moves
                    // on to the next location type.
                    if (rtn[0] == "0" || rtn[0] == "-1") return rtn;
                    //2.根据条件查找 04区
                    rtn = GetStorageCode04(warehouseCode, ownerCode, _wh_Scattered, abcdefinition, storagetype_cc, invCode, categorycode_classcode,
                                            invcode_classcode, smallcategory, erp_corp, erp_warehouseid, cl053, true, minFloor, maxFloor, minRow, maxRow, minCol, maxCol, num, areaCode, cl091,cl093, bindtype);
                    if (rtn[0] == "0" || rtn[0] == "-1") return rtn;
                    //3.根据条件查找 05区
                    rtn = GetStorageCode05(warehouseCode, ownerCode, _wh_Scattered, abcdefinition, storagetype_cc, invCode, categorycode_classcode,
                                            invcode_classcode, smallcategory, erp_corp, erp_warehouseid, cl053, true, minFloor, maxFloor, minRow, maxRow, minCol, maxCol, num, areaCode, cl091,cl093, bindtype);
                    if (rtn[0] == "0" || rtn[0] == "-1") return rtn;

                    // These passes call the same searches with bdflag false, which
                    // GetStorageCodePub turns into an empty owner filter, so only unowned
                    // locations qualify.
                    if (bd_flag == 0)
                    {
                        //4.忽略物流属性 根据条件查找 01区
                        rtn = GetStorageCode01(warehouseCode, ownerCode, _wh_Scattered, abcdefinition, storagetype_cc, invCode, categorycode_classcode,
                                               invcode_classcode, smallcategory, erp_corp, erp_warehouseid, cl053, false, minFloor, maxFloor, minRow, maxRow, minCol, maxCol, num, areaCode, cl091,cl093, bindtype);
                        if (rtn[0] == "0" || rtn[0] == "-1") return rtn;
                        //5.忽略物流属性 根据条件查找 04区
                        rtn = GetStorageCode04(warehouseCode, ownerCode, _wh_Scattered, abcdefinition, storagetype_cc, invCode, categorycode_classcode,
                                                invcode_classcode, smallcategory, erp_corp, erp_warehouseid, cl053, false, minFloor, maxFloor, minRow, maxRow, minCol, maxCol, num, areaCode, cl091,cl093, bindtype);
                        if (rtn[0] == "0" || rtn[0] == "-1") return rtn;
                        //6.忽略物流属性 根据条件查找 05区
                        rtn = GetStorageCode05(warehouseCode, ownerCode, _wh_Scattered, abcdefinition, storagetype_cc, invCode, categorycode_classcode,
                                                invcode_classcode, smallcategory, erp_corp, erp_warehouseid, cl053, false, minFloor, maxFloor, minRow, maxRow, minCol, maxCol, num, areaCode, cl091,cl093, bindtype);
                        if (rtn[0] == "0" || rtn[0] == "-1") return rtn;
                    }
                    #endregion
                }

                //所有都找不到时，根据策略和单据类型来判断整单入库是否允许由汇总生成上架任务
                if (cl092 == "0")
                {
                    // With cl092 "0", a final "1" gets a fixed message for the last step.
                    if (rtn[0] == "1")
                    {
                        rtn[1] = "步骤:最终库位校检,原因:未找到合适的库位";
                    }
                }
                else if (cl092 == "1")
                {
                    // With cl092 "1", the result is success with an empty location, so DoHZ still
                    // writes WH_INSTOCK without a storagecode. Any other cl092 value returns the
                    // last search result unchanged.
                    rtn[0] = "0";
                    rtn[1] = "";
                }
            }
            //整货
            else if (receipttype == _wh_Whole)
            {
                // The whole-goods branch mirrors the scattered one, but searches ispiece '0'
                // locations and also tries type 02.
                string bindtype = string.Empty;
                //确定库位上架区
                List<string> ll = new List<string>();
                // Same pick-type order as in the scattered branch.
                if(cl091 == "0")
                {
                    ll.Add("");
                }
                else if (cl091 == "1")
                {
                    ll.Add("1");
                }
                else if (cl091 == "2")
                {
                    ll.Add("0");
                }
                else if (cl091 == "3")
                {
                    ll.Add("1");
                    ll.Add("0");
                }
                else if (cl091 == "4")
                {
                    ll.Add("0");
                    ll.Add("1");
                }
                else 
                {
                    ll.Add("1");
                    ll.Add("0");
                }


                foreach (string bindtypeX in ll)
                {
                    bindtype = bindtypeX;

                    //************检测是否有相同库存
                    if (cl093 == "2" || cl093 == "3" || cl093 == "4")
                    {
                        // Unlike the scattered lookup, this stock query has no top 1, so every
                        // matching location is tried in order until one has room.
                        sql =  " select a.storagecode,c.uporder,b.uporder,b.storagetype,cast(b.goodsnum as float),cast(isnull(b.palletnum,0) as float) from WH_STOCK a,BD_STORAGEINFO b,BD_AREAINFO c " +
                                " where a.storagecode = b.storagecode and b.areacode = c.areacode " +
                                " and a.warehouseCode = '" + warehouseCode + "' and a.ownerCode = '" + ownerCode + "' and ispiece = '0'  and a.freezestatus = '0' " +
                                "and a.invCode = '" + invCode + "' and IsNull(a.producenum,'') = '" + producenum + "' and IsNull(producedate,'') = '" + producedate + "' and IsNull(expirydate,'') = '" + expirydate + "'" +
                                " and IsNull(a.producenum_in,'')='" + producenum_in + "'" +
                                " and IsNull(a.producenum_Pro,'')='" + producenum_Pro + "'" +
                                " and IsNull(a.producenum_supplier,'')='" + producenum_Supplier + "'" +
                                " and b.areacode in (select areacode from BD_ERPSTORETOAREA where warehouseCode = '" + warehouseCode + "' and erp_corp = '" + erp_corp + "' and erp_warehouseid = '" + erp_warehouseid + "')";
                        //-------------
                        if (areaCode != string.Empty) sql = sql + " and b.areacode = '" + areaCode + "'";
                        if (bindtype != string.Empty) sql = sql + " and b.picktype='" + bindtype + "'";
                        if (minRow != -1) sql = sql + " and substring(a.storagecode,5,3) >= " + minRow;
                        if (maxRow != -1) sql = sql + " and substring(a.storagecode,5,3) <= " + maxRow;
                        if (minCol != -1) sql = sql + " and substring(a.storagecode,8,3) >= " + minCol;
                        if (maxCol != -1) sql = sql + " and substring(a.storagecode,8,3) <= " + maxCol;
                        if (minFloor != -1) sql = sql + " and substring(a.storagecode,11,1) >= " + minFloor;
                        if (maxFloor != -1) sql = sql + " and substring(a.storagecode,11,1) <= " + maxFloor;

                        //0. 列,排,层
                        if (cl053 == "0")
                        {
                            sql = sql + " order by c.uporder,b.uporder,substring(a.storagecode,5,3),substring(a.storagecode,8,3),substring(a.storagecode,11,1)";
                        }
                        //1.列,层,排 
                        else if (cl053 == "1")
                        {
                            sql = sql + " order by c.uporder,b.uporder,substring(a.storagecode,5,3),substring(a.storagecode,11,1),substring(a.storagecode,8,3)";
                        }
                        //2.层,列,排
                        else if (cl053 == "2")
                        {
                            sql = sql + " order by c.uporder,b.uporder,substring(a.storagecode,11,1),substring(a.storagecode,5,3),substring(a.storagecode,8,3)";
                        }

                        // Columns as in the scattered lookups; type 02 rows are checked for pallet
                        // and goods room.
                        string[,] arr = _WMSService._QueryData(sql, _DBNo);
                        if (arr[0, 0] == "0")
                        {
                            //遍历这些库位.检测托盘数,单品数.符合的直接跳出
                            for (int i = 1; i < arr.GetLongLength(0); i++)
                            {
                                if (arr[i, 3] == "02")//只有货位型需要判断托盘数和单品数
                                {
                                    rtn = CheckPalletNumAndGoodsNum(warehouseCode, arr[i, 0], int.Parse(arr[i, 4]), int.Parse(arr[i, 5]), "02", invCode, false, string.Empty, "zh_cn");//检测检测托盘数和单品数


                                    if (rtn[0] == "0" || rtn[0] == "-1")////成功或出错时退出.否则继续循环
                                    {
                                        break;
                                    }
                                }
                                else//其他类型不需要校检托盘数和单品数
                                {
                                    rtn[0] = "0";
                                    rtn[1] = arr[i, 0];//库位
                                    rtn[2] = arr[i, 3];//库位类型
                                    break;
                                }
                            }

                            // Returns on the first location with room or on a check error;
                            // otherwise the pending-putaway lookup runs next.
                            if (rtn[0] == "0" || rtn[0] == "-1") return rtn;
                        }
                        else if (arr[0, 0] == "-1")
                        {
                            // A query error is returned with status "1" and this step's text.
                            rtn[0] = "1";
                            rtn[1] = "步骤:整货组盘01相同库存查找,原因:" + arr[0, 1];
                            return rtn;
                        }

                        //将这些库位应用到待检查中排序......
                        sql = "select top 1 a.storagecode,c.uporder,b.uporder,b.storagetype,cast(b.goodsnum as float),cast(isnull(b.palletnum,0) as float) from WH_INSTOCK a,BD_STORAGEINFO b,BD_AREAINFO c " +
                            "where a.storagecode = b.storagecode and b.areacode = c.areacode and a.status ='0' and a.warehouseCode = '" + warehouseCode + "' and a.ownerCode = '" + ownerCode + "' and ispiece = '0' " +
                            "and a.invCode = '" + invCode + "' and IsNull(a.producenum,'') = '" + producenum + "' and IsNull(producedate,'') = '" + producedate + "' and IsNull(expirydate,'') = '" + expirydate + "'" +
                            " and IsNull(a.producenum_in,'')='" + producenum_in + "'" +
                            " and IsNull(a.producenum_Pro,'')='" + producenum_Pro + "'" +
                            " and IsNull(a.producenum_supplier,'')='" + producenum_Supplier + "'" +
                            " and b.areacode in (select areacode from BD_ERPSTORETOAREA where warehouseCode = '" + warehouseCode + "' and erp_corp = '" + erp_corp + "' and erp_warehouseid = '" + erp_warehouseid + "')";
                        if (areaCode != string.Empty) sql = sql + " and b.areacode = '" + areaCode + "'";
                        if (bindtype != string.Empty) sql = sql + " and b.picktype='" + bindtype + "'";
                        if (minRow != -1) sql = sql + " and substring(a.storagecode,5,3) >= " + minRow;
                        if (maxRow != -1) sql = sql + " and substring(a.storagecode,5,3) <= " + maxRow;
                        if (minCol != -1) sql = sql + " and substring(a.storagecode,8,3) >= " + minCol;
                        if (maxCol != -1) sql = sql + " and substring(a.storagecode,8,3) <= " + maxCol;
                        if (minFloor != -1) sql = sql + " and substring(a.storagecode,11,1) >= " + minFloor;
                        if (maxFloor != -1) sql = sql + " and substring(a.storagecode,11,1) <= " + maxFloor;

                        //0. 列,排,层
                        if (cl053 == "0")
                        {
                            sql = sql + " order by c.uporder,b.uporder,substring(a.storagecode,5,3),substring(a.storagecode,8,3),substring(a.storagecode,11,1)";
                        }
                        //1.列,层,排 
                        else if (cl053 == "1")
                        {
                            sql = sql + " order by c.uporder,b.uporder,substring(a.storagecode,5,3),substring(a.storagecode,11,1),substring(a.storagecode,8,3)";
                        }
                        //2.层,列,排
                        else if (cl053 == "2")
                        {
                            sql = sql + " order by c.uporder,b.uporder,substring(a.storagecode,11,1),substring(a.storagecode,5,3),substring(a.storagecode,8,3)";
                        }


                        // This pending-putaway lookup keeps top 1, so at most one candidate is
                        // checked.
                        arr = _WMSService._QueryData(sql, _DBNo);
                        if (arr[0, 0] == "0")
                        {
                            for (int i = 1; i < arr.GetLongLength(0); i++)
                            {
                                if (arr[i, 3] == "02")//只有货位型需要判断托盘数和单品数
                                {
                                    rtn = CheckPalletNumAndGoodsNum(warehouseCode, arr[i, 0], int.Parse(arr[i, 4]), int.Parse(arr[i, 5]), "02", invCode, false, string.Empty, "zh_cn");//检测检测托盘数和单品数
                                    if (rtn[0] == "0" || rtn[0] == "-1")////成功或出错时退出.否则继续循环
                                    {
                                        break;
                                    }
                                }
                                else//其他类型不需要校检托盘数和单品数
                                {
                                    rtn[0] = "0";
                                    rtn[1] = arr[i, 0];//库位
                                    rtn[2] = arr[i, 3];//库位类型
                                    break;
                                }
                            }

                            if (rtn[0] == "0" || rtn[0] == "-1") return rtn;
                        }
                        else if (arr[0, 0] == "-1")
                        {
                            // A query error is returned with status "1" and this step's text.
                            rtn[0] = "1";
                            rtn[1] = "步骤:整货组盘01相同待上架查找,原因:" + arr[0, 1];
                            return rtn;
                        }
                    }
                    //1.根据条件查找 01区
                    rtn = GetStorageCode01(warehouseCode, ownerCode, _wh_Whole, abcdefinition, storagetype_cc, invCode, categorycode_classcode,
                                            invcode_classcode, smallcategory, erp_corp, erp_warehouseid, cl053, true, minFloor, maxFloor, minRow, maxRow, minCol, maxCol, num, areaCode, cl091,cl093, bindtype);
                    // Whole goods try location types in the order 01, 02, 04, 05, first with the
                    // owner filter.
                    if (rtn[0] == "0" || rtn[0] == "-1") return rtn;
                    //2.根据条件查找 02区
                    rtn = GetStorageCode02(warehouseCode, ownerCode, _wh_Whole, abcdefinition, storagetype_cc, invCode, categorycode_classcode,
                                            invcode_classcode, smallcategory, erp_corp, erp_warehouseid, cl053, true, minFloor, maxFloor, minRow, maxRow, minCol, maxCol, num, areaCode, cl091,cl093, bindtype);
                    if (rtn[0] == "0" || rtn[0] == "-1") return rtn;
                    //3.根据条件查找 04区
                    rtn = GetStorageCode04(warehouseCode, ownerCode, _wh_Whole, abcdefinition, storagetype_cc, invCode, categorycode_classcode,
                                            invcode_classcode, smallcategory, erp_corp, erp_warehouseid, cl053, true, minFloor, maxFloor, minRow, maxRow, minCol, maxCol, num, areaCode, cl091,cl093, bindtype);
                    if (rtn[0] == "0" || rtn[0] == "-1") return rtn;
                    //4.根据条件查找 05区
                    rtn = GetStorageCode05(warehouseCode, ownerCode, _wh_Whole, abcdefinition, storagetype_cc, invCode, categorycode_classcode,
                                            invcode_classcode, smallcategory, erp_corp, erp_warehouseid, cl053, true, minFloor, maxFloor, minRow, maxRow, minCol, maxCol, num, areaCode, cl091,cl093, bindtype);
                    if (rtn[0] == "0" || rtn[0] == "-1") return rtn;

                    // Repeats the four types restricted to unowned locations, unless the owner is
                    // flagged 'Y'.
                    if (bd_flag == 0)
                    {
                        //5.忽略物流属性 根据条件查找 01区
                        rtn = GetStorageCode01(warehouseCode, ownerCode, _wh_Whole, abcdefinition, storagetype_cc, invCode, categorycode_classcode,
                                                invcode_classcode, smallcategory, erp_corp, erp_warehouseid, cl053, false, minFloor, maxFloor, minRow, maxRow, minCol, maxCol, num, areaCode, cl091, cl093, bindtype);
                        if (rtn[0] == "0" || rtn[0] == "-1") return rtn;
                        //6.忽略物流属性 根据条件查找 02区
                        rtn = GetStorageCode02(warehouseCode, ownerCode, _wh_Whole, abcdefinition, storagetype_cc, invCode, categorycode_classcode,
                                                invcode_classcode, smallcategory, erp_corp, erp_warehouseid, cl053, false, minFloor, maxFloor, minRow, maxRow, minCol, maxCol, num, areaCode, cl091,cl093, bindtype);
                        if (rtn[0] == "0" || rtn[0] == "-1") return rtn;
                        //7.忽略物流属性 根据条件查找 04区
                        rtn = GetStorageCode04(warehouseCode, ownerCode, _wh_Whole, abcdefinition, storagetype_cc, invCode, categorycode_classcode,
                                                invcode_classcode, smallcategory, erp_corp, erp_warehouseid, cl053, false, minFloor, maxFloor, minRow, maxRow, minCol, maxCol, num, areaCode, cl091,cl093, bindtype);
                        if (rtn[0] == "0" || rtn[0] == "-1") return rtn;
                        //8.忽略物流属性 根据条件查找 05区
                        rtn = GetStorageCode05(warehouseCode, ownerCode, _wh_Whole, abcdefinition, storagetype_cc, invCode, categorycode_classcode,
                                                invcode_classcode, smallcategory, erp_corp, erp_warehouseid, cl053, false, minFloor, maxFloor, minRow, maxRow, minCol, maxCol, num, areaCode, cl091,cl093, bindtype);
                        if (rtn[0] == "0" || rtn[0] == "-1") return rtn;
                    }
                    
                }

                //所有都找不到时，根据策略和单据类型来判断整单入库是否允许由汇总生成上架任务
                if (cl092 == "0")
                {
                    // With cl092 "0", a final "1" gets a fixed message for the last step.
                    if (rtn[0] == "1")
                    {
                        rtn[1] = "步骤:最终库位校检,原因:未找到合适的库位";
                    }
                }
                else if (cl092 == "1")
                {
                    // With cl092 "1", the result is success with an empty location, so DoHZ still
                    // writes WH_INSTOCK without a storagecode.
                    rtn[0] = "0";
                    rtn[1] = "";
                }
            }

            // Reached when no branch returned early. For a receipttype other than "0" or "1", rtn
            // is returned with no entries set.
            return rtn;
        }

        /// <summary>
        /// 通用方法
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="ownerCode"></param>
        /// <param name="ispiece"></param>
        /// <param name="abcdefinition"></param>
        /// <param name="storagetype_cc"></param>
        /// <param name="invCode"></param>
        /// <param name="categorycode_classcode"></param>
        /// <param name="invcode_classcode"></param>
        /// <param name="smallcategory"></param>
        /// <param name="erp_corp"></param>
        /// <param name="erp_warehouseid"></param>
        /// <param name="cl053"></param>
        /// <param name="storagetype">01 整托 03 拆零</param>
        /// <param name="IfStockCheck"></param>
        /// <param name="bdflag"></param>
        /// <param name="minFloor"></param>
        /// <param name="maxFloor"></param>
        /// <param name="minRow"></param>
        /// <param name="maxRow"></param>
        /// <param name="minCol"></param>
        /// <param name="maxCol"></param>
        /// <param name="num"></param>
        /// <param name="areaCode"></param>
        /// <returns></returns>
        public string[] GetStorageCodePub(string warehouseCode, string ownerCode, string ispiece, string abcdefinition, string storagetype_cc, 
            string invCode, string categorycode_classcode, string invcode_classcode, 
            string smallcategory, string erp_corp, string erp_warehouseid, string cl053, string storagetype, bool IfStockCheck, bool bdflag,
            int minFloor, int maxFloor, int minRow, int maxRow, int minCol, int maxCol, decimal num, string areaCode, string cl091, string cl093, string PickType)
        {
            // Tries locations bound to this item first, then unbound ones. It returns ["0",
            // location, type] on success, ["1"] when nothing fits, or the status and reason of a
            // failed query.
            string[] rtn = new string[3];

            //1.首先检查绑定的库位,绑定为 "单品","类型","品牌","大分类类型"
            string sqlBind = " and ( (bindtype = '1' and bindcode = '" + invCode + "') or (bindtype = '3' and bindcode = '" + categorycode_classcode + "') " +
                                 " or (bindtype = '3' and bindcode = '" + invcode_classcode + "') or (bindtype = '2' and bindcode = '" + smallcategory + "'))";
            // sqlBind matches bindtype 1 on the item code, 3 on either class code, and 2 on the
            // small category.
            string sql =  string.Empty;
            // bdflag false passes an empty owner, which limits the search to locations without an
            // owner.
            if(bdflag)
            {
                 sql = GetSqlCondition(warehouseCode, ownerCode, ispiece, abcdefinition, storagetype_cc,
                                         storagetype, erp_corp, erp_warehouseid, sqlBind, IfStockCheck, cl053, invCode, minFloor, maxFloor, minRow, maxRow, minCol, maxCol, num, areaCode, cl091,cl093, PickType);
            }
            else
            {
                 sql = GetSqlCondition(warehouseCode, string.Empty, ispiece, abcdefinition, storagetype_cc,
                                         storagetype, erp_corp, erp_warehouseid, sqlBind, IfStockCheck, cl053, invCode, minFloor, maxFloor, minRow, maxRow, minCol, maxCol, num, areaCode, cl091,cl093, PickType);
            }

            

            List<Dictionary<string, Object>> storagecodeArr = _WMSService.QueryDataList(sql, _DBNo);
            // A single entry means no data rows. errNO "1" (nothing bound) moves on to unbound
            // locations; any other errNO is returned as the status.
            if (storagecodeArr.Count == 1)
            {
                string errNO = _pf.IfNull(storagecodeArr[0]["errNO"]);
                if (errNO == "1")
                {
                    //2.检查指定条件的库位
                    sqlBind = " and isnull(bindtype,'N') = 'N' ";
                    if (bdflag)
                    {
                        sql = GetSqlCondition(warehouseCode, ownerCode, ispiece, abcdefinition, storagetype_cc,
                                                storagetype, erp_corp, erp_warehouseid, sqlBind, IfStockCheck, cl053, invCode, minFloor, maxFloor, minRow, maxRow, minCol, maxCol, num, areaCode, cl091,cl093, PickType);
                    }
                    else
                    {
                        sql = GetSqlCondition(warehouseCode, string.Empty, ispiece, abcdefinition, storagetype_cc,
                                                storagetype, erp_corp, erp_warehouseid, sqlBind, IfStockCheck, cl053, invCode, minFloor, maxFloor, minRow, maxRow, minCol, maxCol, num, areaCode, cl091, cl093, PickType);
                    }

                    // The second query differs only in sqlBind, which now requires the location to
                    // have no binding.
                    storagecodeArr = _WMSService.QueryDataList(sql, _DBNo);
                    // Data rows are present, so each candidate is tried in query order.
                    if (storagecodeArr.Count != 1)
                    {
                        for (int i = 1; i < storagecodeArr.Count; i++)
                        {
                            Dictionary<string, Object> ht = storagecodeArr[i];
                            string storagecode = _pf.IfNull(ht["storagecode"]);
                            //成功则退出
                            if (storagetype == "01")//直接找到 因为这种方式没考虑库位规则 既出现超出库位规则
                            {
                                // Type 01 takes the first candidate with no capacity check; only
                                // the occupancy filter in the query applies.
                                string[] rtnArr = new string[3];
                                rtnArr[0] = "0";
                                rtnArr[1] = storagecode;
                                rtnArr[2] = storagetype;
                                return rtnArr;
                            }
                            // The location's pallet and goods limits are read from the candidate
                            // row.
                            int useableNum = Convert.ToInt32(_pf.IfNull(ht["palletnum"], 1));
                            int goodsNum = Convert.ToInt32(_pf.IfNull(ht["goodsnum"], 1));

                            //校检托盘数和单品数，只有储位型需要校检这个
                            if (storagetype == "02")
                            {
                                // Type 02 is checked for pallets and goods, and types 04 and 05
                                // only for goods.
                                rtn = CheckPalletNumAndGoodsNum(warehouseCode, storagecode, goodsNum, useableNum
                                                    , _pf.IfNull(ht["storagetype"]), invCode, false, string.Empty, "zh_cn");//入库时不用考虑托盘
                            }
                            //校检单品数
                            else if (storagetype == "04" || storagetype == "05")
                            {
                                rtn = CheckGoodsNum(warehouseCode, storagecode, goodsNum
                                                    , _pf.IfNull(ht["storagetype"]), invCode, false, "zh_cn");//入库时不用考虑当前单品数
                            }
                            else
                            {
                                // Other types accept the candidate as it is, with rtn[2] left
                                // unset.
                                rtn[0] = "0";
                                rtn[1] = storagecode;
                            }

                            // A "1" (full) moves on to the next candidate. If every candidate is
                            // full, the loop ends and "1" is returned at the end.
                            if (rtn[0] == "0" || rtn[0] == "-1")//成功或出错时退出
                            {
                                return rtn;
                            }
                        }
                    }
                    else
                    {
                        //其他出错
                        errNO = _pf.IfNull(storagecodeArr[0]["errNO"]);
                        // When the unbound query fails, its errNO becomes the status and the
                        // reason names this step.
                        rtn[0] = errNO;
                        rtn[1] = "步骤:" + storagetype + "不指定库位查找,原因:" + _pf.IfNull(storagecodeArr[0]["errMsg"]);
                        return rtn;
                    }
                }
                else
                {
                    // The bound query failed with an errNO other than "1". This is returned at
                    // once, and unbound locations are not tried.
                    rtn[0] = errNO;
                    rtn[1] = "步骤:" + storagetype + "指定库位查找,原因:" + _pf.IfNull(storagecodeArr[0]["errMsg"]);
                    return rtn;
                }
            }
            else
            {
                // Bound candidates exist, so only these are tried. If all of them are full,
                // unbound locations are not searched.
                for (int i = 1; i < storagecodeArr.Count; i++)
                {
                    Dictionary<string, Object> ht = storagecodeArr[i];
                    string storagecode = _pf.IfNull(ht["storagecode"]);
                    // Type 01 again takes the first bound candidate without a capacity check.
                    if (storagetype == "01")
                    {
                        string[] rtnArr = new string[3];
                        rtnArr[0] = "0";
                        rtnArr[1] = storagecode;
                        rtnArr[2] = storagetype;
                        return rtnArr;
                    }
                    int useableNum = Convert.ToInt32(_pf.IfNull(ht["palletnum"], 1));
                    int goodsNum = Convert.ToInt32(_pf.IfNull(ht["goodsnum"], 1));

                    // For a type other than 02, 04 or 05, rtn keeps its previous contents.
                    if (storagetype == "02")
                    {
                        rtn = CheckPalletNumAndGoodsNum(warehouseCode, storagecode, goodsNum, useableNum
                                            , _pf.IfNull(ht["storagetype"]), invCode, false, string.Empty, "zh_cn");
                    }
                    else if (storagetype == "04" || storagetype == "05")
                    {
                        rtn = CheckGoodsNum(warehouseCode, storagecode, goodsNum
                                            , _pf.IfNull(ht["storagetype"]), invCode, false, "zh_cn");
                    }

                    // On success, the location and type are set again from the candidate row
                    // before returning.
                    if (rtn[0] == "0")
                    {
                        rtn[1] = storagecode;
                        rtn[2] = _pf.IfNull(ht["storagetype"]);
                        return rtn;
                    }
                    // A check error stops the search and returns its reason.
                    if (rtn[0] == "-1")
                    {
                        return rtn;
                    }
                }
            }

            // No candidate fit, or none was returned.
            rtn[0] = "1";
            return rtn;
        }

        //---------------------------------------------------------------------------------------------
        //01整托指定储位  带有货主号
        public string[] GetStorageCode01(string warehouseCode, string ownerCode, string ispiece, string abcdefinition, string storagetype_cc,
                                        string invCode, string categorycode_classcode, string invcode_classcode,
                                        string smallcategory, string erp_corp, string erp_warehouseid, string cl053, bool bdflag,
                                        int minFloor, int maxFloor, int minRow, int maxRow, int minCol, int maxCol, decimal num, string areaCode, string cl091, string cl093, string PickType )
        {
            // Searches type 01 with the occupancy filter turned on. ispiece arrives as the receipt
            // type "0" or "1".
            return GetStorageCodePub(warehouseCode, ownerCode, ispiece, abcdefinition, storagetype_cc, invCode, categorycode_classcode,
                                    invcode_classcode, smallcategory, erp_corp, erp_warehouseid, cl053, "01", true, bdflag,
                                     minFloor, maxFloor, minRow, maxRow, minCol, maxCol, num, areaCode, cl091, cl093, PickType);
        }

        //02整货指定储位 带有货主号
        public string[] GetStorageCode02(string warehouseCode, string ownerCode, string ispiece, string abcdefinition, string storagetype_cc,
                                        string invCode, string categorycode_classcode, string invcode_classcode,
                                        string smallcategory, string erp_corp, string erp_warehouseid, string cl053, bool bdflag,
                                        int minFloor, int maxFloor, int minRow, int maxRow, int minCol, int maxCol, decimal num, string areaCode, string cl091, string cl093, string PickType)
        {
            // Searches type 02 with the occupancy filter turned on; each candidate is checked for
            // pallet and goods room.
            return GetStorageCodePub(warehouseCode, ownerCode, ispiece, abcdefinition, storagetype_cc, invCode, categorycode_classcode,
                                    invcode_classcode, smallcategory, erp_corp, erp_warehouseid, cl053, "02", true, bdflag,
                                     minFloor, maxFloor, minRow, maxRow, minCol, maxCol, num, areaCode, cl091, cl093, PickType);
        }

        //04相同托盘码储位 带有货主号
        public string[] GetStorageCode04(string warehouseCode, string ownerCode, string ispiece, string abcdefinition, string storagetype_cc,
                                        string invCode, string categorycode_classcode, string invcode_classcode,
                                        string smallcategory, string erp_corp, string erp_warehouseid, string cl053, bool bdflag,
                                        int minFloor, int maxFloor, int minRow, int maxRow, int minCol, int maxCol, decimal num, string areaCode, string cl091, string cl093, string PickType)
        {
            // Searches type 04 with the occupancy filter turned on; each candidate is checked for
            // goods room only.
            return GetStorageCodePub(warehouseCode, ownerCode, ispiece, abcdefinition, storagetype_cc, invCode, categorycode_classcode,
                                    invcode_classcode, smallcategory, erp_corp, erp_warehouseid, cl053, "04", true, bdflag,
                                     minFloor, maxFloor, minRow, maxRow, minCol, maxCol, num, areaCode, cl091, cl093, PickType);
        }

        //05汇总组托 带有货主号
        public string[] GetStorageCode05(string warehouseCode, string ownerCode, string ispiece, string abcdefinition, string storagetype_cc,
                                        string invCode, string categorycode_classcode, string invcode_classcode,
                                        string smallcategory, string erp_corp, string erp_warehouseid, string cl053, bool bdflag,
                                        int minFloor, int maxFloor, int minRow, int maxRow, int minCol, int maxCol, decimal num, string areaCode, string cl091, string cl093, string PickType)
        {
            // Searches type 05 with the occupancy filter turned on; each candidate is checked for
            // goods room only.
            return GetStorageCodePub(warehouseCode, ownerCode, ispiece, abcdefinition, storagetype_cc, invCode, categorycode_classcode,
                                    invcode_classcode, smallcategory, erp_corp, erp_warehouseid, cl053, "05", true, bdflag,
                                     minFloor, maxFloor, minRow, maxRow, minCol, maxCol, num, areaCode, cl091,cl093, PickType);
        }
    }
}
