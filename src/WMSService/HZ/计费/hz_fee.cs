/*
 * Computes warehouse fee bills through ODBC on a T-SQL database and writes the results into fee
 * tables. The four fee runs (DoHZ, HZ_everyday_total, HZ_zzl and DoHZ_Standard) share one pattern:
 * read the warehouse's sm_hzlock row, answer "2" when its status is "Y", call SetLock(true), do
 * the work, and call SetLock(false) before returning. HZ_everyday_total prices one day for fixed
 * owners into bd_owner_perdaytotal, asking GetRate for each contract price. DoHZ rolls those
 * per-day rows up into bd_owner_extotal under a fee code made by GetOrdercode. DoHZ_Standard
 * instead fills bd_FeeInfo_Detail from configured SQL templates and prices it with the contract
 * helpers, including tiered prices. HZ_zzl computes stock turnover into bd_storezzl, and every run
 * answers with a two-slot string array of status code and message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data.Odbc;
using WMSService;
using WMSService.Tools;
namespace WMSService.HZ.计费
{
  /// <summary>
  /// Uses _DBNo, lockNum, SetLock, InLog, SqlEscape, getErrorRowNow, _pf and sm_StrategyInfo, which
  /// the class does not declare and so inherits from HzTemplet. The runs assign _DBNo and lockNum
  /// at entry, so the instance keeps the values of the call that started last, and two runs on one
  /// instance at the same time would overwrite each other's values.
  /// </summary>
  public  class hz_fee: HzTemplet 
    {
        /// <summary>
        /// Passed to getErrorRowNow together with a caught exception's stack trace to build the log
        /// text for that exception.
        /// </summary>
        string FileName = "hz_fee.cs";
        #region 仓储费用汇总


        #region 新版仓储费汇总方法


        /// <summary>
        /// Rebuilds one owner's monthly bill lines for a warehouse by summing that month's rows of
        /// bd_owner_perdaytotal into bd_owner_extotal under a newly generated fee code. Status "0"
        /// means success, even when the lock release at the end fails. Status "1" means a
        /// validation or database failure, and "2" means the lock was already held. A p_flag of "0"
        /// marks the scheduled run, which only proceeds inside a late-evening server-time window.
        /// </summary>
        public string[] DoHZ(string p_warehousecode, string p_ownercode, string p_contractcode, string p_yr, string p_mth, string p_dt, string p_flag, string DBNo)
        {
            // OpenConnection below is given this inherited field, while the query helpers receive
            // DBNo directly; both hold the same value for the rest of the call.
            _DBNo = DBNo;
            // Slot 0 carries the status code and slot 1 the message. Both start as null, and that
            // is exactly what the scheduled-run time gate returns when it stops the run.
            string[] returnSingle = new string[2];

            string SQL = string.Empty;
            string Islock = "N";
            string adjustmonth = p_yr;//调整期月
            string adjustyear = p_mth;//调整期年
            string adjustday = p_dt;//调整期日
            // The status check below reads the sm_hzlock row with lock code 20, the same code
            // HZ_everyday_total and DoHZ_Standard check. A "Y" status left by any of those three
            // runs therefore turns this one away with "2".
            lockNum = "20";
            string Flag = p_flag;//区分货主仓库还是后台定时操作 0：后台定时，1：系统
            try
            {

                // For the scheduled run the query acts as a clock gate. It returns a row only when
                // the database server's time is between 23:45:00 and 23:59:00 and bd_inventoryinfo
                // has at least one row. Otherwise the method returns before touching the lock,
                // with both slots still null.
                if (Flag == "0")
                {
                    SQL = "select top 1 invcode from bd_inventoryinfo where  CONVERT(varchar(8),GETDATE(),108 ) between '23:45:00' and '23:59:00' ";
                    string[,] info2 = _WMSService._QueryData(SQL, DBNo);
                    if (info2[0, 0] != "0")
                    {
                        return returnSingle;
                    }
                }

                // This check comes before the lock is read or set, so an empty warehouse code
                // returns "1" without any lock change.
                if (p_warehousecode == string.Empty)
                {
                    returnSingle[0] = "1"; returnSingle[1] = "仓库号不能为空";
                    return returnSingle;
                }
                SQL = "select status from sm_hzlock where lockcode ='"+lockNum+"' and warehousecode ='" + p_warehousecode + "'";
                // As _QueryData results are read throughout this class, cell [0,0] is "0" when
                // rows came back, "1" when none came back, and "-1" on error with the message in
                // [0,1]. Data rows start at index 1.
                string[,] infos = _WMSService._QueryData(SQL, DBNo);
                // A warehouse with no lock row for this code is reported as a configuration error
                // rather than treated as unlocked, so every warehouse needs a code-20 row in
                // sm_hzlock before this run can work.
                if (infos[0, 0] == "1")
                {
                    returnSingle[0] = "1";
                    returnSingle[1] = "缺少费用的汇总控制状态sm_hzlock--20,请检查";
                    return returnSingle;
                }
                else if (infos[0, 0] == "-1")
                {
                    returnSingle[0] = "1"; returnSingle[1] = "查询费用的汇总控制状态出错,原因:" + infos[0, 1];
                    return returnSingle;
                }

                // The status is column 0 of the first data row. Only "Y" counts as busy; any other
                // value, including an empty one, lets the run continue.
                Islock = infos[1, 0];
                if (Islock == "Y")
                {
                    // Status "2" lets the caller tell a run already in progress apart from a
                    // failure. The message says a background summary is running.
                    returnSingle[0] = "2"; returnSingle[1] = "后台正在汇总。。。。。。。。。";
                    return returnSingle;
                }
                // When SetLock(true) fails, its own result is returned unchanged and nothing is
                // released. From here on, each early return first calls SetLock(false).
                string[] results = SetLock(p_warehousecode, true, DBNo);
                if (results[0] != "0")
                {
                    return results;
                }
                // Owner, year and month are passed through the inherited SqlEscape before being
                // spliced into the SQL strings below.
                p_ownercode = SqlEscape(p_ownercode);
                p_yr = SqlEscape(p_yr);
                p_mth = SqlEscape(p_mth);
                //生成汇总账单前，先检测待汇总月份是否已存在审核的账单，如果存在，则不允许操作
                SQL = "select id from bd_owner_extotal where warehousecode='" + p_warehousecode + "' and ownercode='" + p_ownercode + "' and yr='" + p_yr + "' and mth='" + p_mth + "' and isnull(checkflag,'N')='Y'";
                string[,] infocheck = _WMSService._QueryData(SQL, DBNo);
                // Here a found row ("0") means the month already has an approved bill for this
                // owner, so the run stops and releases the lock. No row ("1") is the case that
                // proceeds.
                if (infocheck[0, 0] == "0")
                {
                    SetLock(p_warehousecode, false, DBNo);
                    returnSingle[0] = "1";
                    returnSingle[1] = "该月份该货主存在已审核的账单,请检查";
                    return returnSingle;
                }
                else if (infocheck[0, 0] == "-1")
                {
                    SetLock(p_warehousecode, false, DBNo);
                    returnSingle[0] = "1";
                    // The SQL text and driver message go to the log, while the caller gets a
                    // shorter message asking for a retry.
                    _WMSService.InLog("校验账单", infocheck[0, 1] + SQL ,string.Empty, DBNo); returnSingle[1] = "校验账单信息出错,请重试";
                    return returnSingle;
                }

                //读取汇总changed 的单号
                string p_ordercode = string.Empty;
                // GetOrdercode both creates the new fee code and stores it in fee_code. Every
                // attempt that reaches this point therefore uses up one daily sequence number,
                // even if the summary fails afterwards.
                string[] returnValue = GetOrdercode(p_warehousecode, DBNo);
                if (returnValue[0] == "0")
                {
                    p_ordercode = returnValue[1];
                }
                else
                {
                    SetLock(p_warehousecode, false, DBNo);
                    returnSingle[0] = "1"; returnSingle[1] = "获取最大出库单号失败" + returnValue[1];
                    return returnSingle;
                }
                // The summary statements run on a separate ODBC connection wrapped by OdbcConnEx,
                // not through the _QueryData and ExecSQL helpers used for the checks above.
                using (OdbcConnection connection = _WMSService.OpenConnection(_DBNo))
                {
                    if (connection != null)
                    {
                        // The connection is opened inside the using statement, so it is disposed
                        // however the block exits, including the returns in the catch below.
                        connection.Open();
                        using (OdbcConnEx odbcConnEx = new OdbcConnEx(connection))
                        {
                            try
                            {
                                //删除已汇总的数据
                                odbcConnEx.commandText = "delete from bd_owner_extotal where warehousecode='" + p_warehousecode + "' and ownercode='" + p_ownercode + "' and yr='" + p_yr + "' and mth='" + p_mth + "' and isnull(checkflag,'N')='N'";
                                odbcConnEx.ExecuteScalar();
                                // Unapproved bill lines of the month were just deleted. This marks
                                // every per-day row of the month with hzflag '-', a transient
                                // value that the last statement turns into 'Y' with the summary
                                // date and time.
                                odbcConnEx.commandText = "update bd_owner_perdaytotal set hzflag='-' where warehousecode='" + p_warehousecode + "' and ownercode='" + p_ownercode + "' and yr='" + p_yr + "' and mth='" + p_mth + "'";
                                odbcConnEx.ExecuteScalar();
                                // Groups the month's per-day rows by warehouse, owner, contract,
                                // category, year, month, expense, item, basis, rate and day, so a
                                // bill line stays per day and per rate while money and quantity
                                // are summed. Example: two rows on the same day at the same rate,
                                // with money 10 and 15 and num 2 and 3, give one line with
                                // totalamt 25 and totalcount 5.
                                odbcConnEx.commandText = "insert into bd_owner_extotal (Hdate,feecode,Warehousecode,Ownercode,Contractcode,Catolorycode,yr,mth,ExpenseCode,Itemcode,basisCode,totalamt,totalcount,rate,checkflag,dt) select dbo.getdatetime('date'),'" + p_ordercode + "',Warehousecode,Ownercode,Contractcode,Catolorycode,yr,mth,ExpenseCode,Itemcode,basisCode,sum(money),sum(num),rate,'N',dt from bd_owner_perdaytotal where warehousecode='" + p_warehousecode + "' and ownercode='" + p_ownercode + "' and yr='" + p_yr + "' and mth='" + p_mth + "' group by Warehousecode,Ownercode,Contractcode,Catolorycode,yr,mth,ExpenseCode,Itemcode,basisCode,rate,dt";
                               odbcConnEx.ExecuteScalar();
                               // Only rows still flagged '-' are stamped. After the earlier update
                               // that is the whole month for this owner, so re-running the month
                               // restamps them all.
                               odbcConnEx.commandText = "update bd_owner_perdaytotal set hzflag='Y',hzdate=dbo.getdatetime('date'),hztime=dbo.getdatetime('time') where warehousecode='" + p_warehousecode + "' and ownercode='" + p_ownercode + "' and yr='" + p_yr + "' and mth='" + p_mth + "' and isnull(hzflag,'N')='-'";
                               odbcConnEx.ExecuteScalar();
                               // Commit ends the statements issued on the OdbcConnEx. An exception
                               // before it is handled by the catch below, which releases the lock,
                               // closes the connection and returns "1" with the exception message.
                               odbcConnEx.Commit(); 
                            }
                            catch (Exception ex)
                            {
                                SetLock(p_warehousecode, false, DBNo);
                                connection.Close();
                                returnSingle[0] = "1";
                                // The log entry combines the source line found by getErrorRowNow
                                // in this file with the exception message. The caller gets the
                                // message prefixed with a summary-failed note.
                                InLog("汇总账单失败", getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, string.Empty, DBNo); returnSingle[1] = "汇总账单失败:" + ex.Message;
                                return returnSingle;
                            }
                        }
                    }
                }
                // The lock is released after the committed summary. A release failure still
                // returns "0", because the data is already saved; the release error is appended to
                // the success message.
                string[] results1 = SetLock(p_warehousecode, false, DBNo);
                if (results1[0] == "0")
                {
                    returnSingle[0] = "0"; returnSingle[1] = "汇总成功";
                }
                else
                {
                    returnSingle[0] = "0"; returnSingle[1] = "汇总成功,但回改Lock信息发生错误:" + results1[1];
                }

            }
            catch (Exception emp)
            {
                // Catches exceptions from every step outside the inner try, such as a failing lock
                // or bill-check query. It releases the lock, sets "1" and logs the source line
                // with the message.
                SetLock(p_warehousecode, false, DBNo);
                returnSingle[0] = "1";
                returnSingle[1] = "汇总失败";
                InLog("汇总失败,抛出异常", getErrorRowNow(emp.StackTrace, FileName) + "\r\n 错误信息:" + emp.Message, "", DBNo);
            }
            return returnSingle;
        }


        /// <summary>
        /// Creates the next fee code for a warehouse: "F", the trimmed warehouse code, the server
        /// date as eight digits, and a five-digit sequence that restarts each day. The code is
        /// recorded in fee_code with today's date. On success the result is ["0", code]; when the
        /// date query, the sequence query or the insert reports an error, it is ["-1", message].
        /// </summary>
        public string[] GetOrdercode(string p_warehousecode, string DBNo)
        {
            string[] info = new string[2];
            string SQLCOMMAND = string.Empty;

            string day = string.Empty;
            // Style 112 formats the server date as yyyymmdd. When the query returns no row, day
            // stays empty and the code is built without the date part.
            string RqCode = "select  CONVERT(varchar(8), GETDATE(), 112)";
            string[,] getrq = _WMSService._QueryData(RqCode, DBNo);

            if (getrq[0, 0] == "0")
            {
                day = getrq[1, 0].ToString();
            }
            else if (getrq[0, 0] == "-1")
            {
                info[0] = "-1";
                info[1] = "汇总失败,生成单号1出错:" + getrq[0, 1];
                return info;
            }


            string OrderCodeLastSix = string.Empty;//单号后6位
            // Reads five characters from position 12 of the warehouse's highest code for today,
            // chosen by string order. That position lines up with the layout written below only
            // when the trimmed warehouse code is two characters long: 1 + 2 + 8 = 11 characters
            // precede the sequence.
            string model = "select top 1 isnull((substring(ordercode,12,5)) ,'0') from fee_code where warehousecode = '" + p_warehousecode + "' and orderdate =convert(varchar(10),getdate(),120) order by ordercode desc";
            string[,] getloadcode = _WMSService._QueryData(model, DBNo);
            if (getloadcode[0, 0] == "0")
            {
                OrderCodeLastSix = getloadcode[1, 0];
                // Adding 100001 and dropping the leading digit both increments the sequence and
                // zero-pads it. "00007" gives 7 + 100001 = 100008, and Substring(1,5) yields
                // "00008". After "99999" the sum is 200000, which yields "00000". A non-numeric
                // substring makes Convert.ToInt32 throw, and that exception leaves this method.
                int commandCount = Convert.ToInt32(OrderCodeLastSix);
                commandCount += 100001;
                OrderCodeLastSix = Convert.ToString(commandCount).Substring(1, 5);
            }
            else if (getloadcode[0, 0] == "1")
            {
                // No code exists yet today for this warehouse, so the sequence starts at 00001.
                OrderCodeLastSix = "00001";
            }
            else if (getloadcode[0, 0] == "-1")
            {
                info[0] = "-1";
                info[1] = "汇总失败,生成单号2出错:" + getloadcode[0, 1];
                return info;
            }
            // Example: for warehouse "WH", the eight date digits D, and sequence "00008", the code
            // is "FWHD00008", which puts the sequence at position 12.
            string commandText = "F" + p_warehousecode.Trim() + day.Trim() + OrderCodeLastSix.Trim();
            // Storing the code is what lets the next call on the same day read it back as the
            // highest and continue from it.
            string model1 = "insert into fee_code (warehousecode,ordercode,orderdate) values('" + p_warehousecode + "','" + commandText + "',convert(varchar(10),getdate(),120))";
            string[] getloaddate = _WMSService.ExecSQL(model1, DBNo);
            // Only "-1" from ExecSQL is treated as failure. Any other status falls through, and
            // the code is returned with "0".
            if (getloaddate[0] == "0")
            {

            }
            else if (getloaddate[0] == "-1")
            {
                info[0] = "-1";
                info[1] = "汇总失败,生成单号3出错:" + getloaddate[1];
                return info;
            }
            info[0] = "0";
            info[1] = commandText;
            return info;
        }

        #endregion

        #region 平仓费用
        /// <summary>
        /// Builds one day's fee rows for owners SH.01, JN01 and DL01 of a warehouse. Each fee item
        /// looks up its price with GetRate and inserts candidate rows into
        /// bd_owner_perdaytotal_tmp. A final grouped insert then moves them into
        /// bd_owner_perdaytotal with the year, month and day of p_dt. The status codes match DoHZ,
        /// and a failed GetRate result is returned as GetRate produced it.
        /// </summary>
        public string[] HZ_everyday_total(string p_warehousecode, string p_ownercode, string p_yr, string p_mth, string p_dt, string p_flag, string DBNo)
        {
            _DBNo = DBNo;
            string[] returnSingle = new string[2];

            string SQL = string.Empty;
            string Islock = "N";
            string adjustmonth = p_yr;//调整期月
            string adjustyear = p_mth;//调整期年
            string adjustday = p_dt;//调整期日
            // The lock code is 20, shared with DoHZ and DoHZ_Standard, and the sm_hzlock check
            // below follows the same rules as in DoHZ.
            lockNum = "20";
            string Flag = p_flag;//区分货主仓库还是后台定时操作 0：后台定时，1：系统
            try
            {
                // The scheduled window here is 23:20:00 to 23:30:00 server time, and it ends
                // before DoHZ's 23:45:00 window begins. Outside the window the method returns the
                // two null slots without locking.
                if (Flag == "0")
                {
                    SQL = "select top 1 invcode from bd_inventoryinfo where  CONVERT(varchar(8),GETDATE(),108 ) between '23:20:00' and '23:30:00' ";
                    string[,] info2 = _WMSService._QueryData(SQL, DBNo);
                    if (info2[0, 0] != "0")
                    {
                        return returnSingle;
                    }
                }

                if (p_warehousecode == string.Empty)
                {
                    returnSingle[0] = "1"; returnSingle[1] = "仓库号不能为空";
                    return returnSingle;
                }
                SQL = "select status from sm_hzlock where lockcode ='" + lockNum + "' and warehousecode ='" + p_warehousecode + "'";
                string[,] infos = _WMSService._QueryData(SQL, DBNo);
                if (infos[0, 0] == "1")
                {
                    returnSingle[0] = "1";
                    returnSingle[1] = "缺少费用的汇总控制状态sm_hzlock--20,请检查";
                    return returnSingle;
                }
                else if (infos[0, 0] == "-1")
                {
                    returnSingle[0] = "1"; returnSingle[1] = "查询费用的汇总控制状态出错,原因:" + infos[0, 1];
                    return returnSingle;
                }

                Islock = infos[1, 0];
                if (Islock == "Y")
                {
                    returnSingle[0] = "2"; returnSingle[1] = "后台正在汇总。。。。。。。。。";
                    return returnSingle;
                }
                string[] results = SetLock(p_warehousecode, true, DBNo);
                if (results[0] != "0")
                {
                    return results;
                }
                // With no date given, the run takes the server's current month, year and
                // yyyy-mm-dd date from one query. The result cells are read without checking the
                // status cell, so a failing query raises an exception that the outer catch
                // handles.
                if (p_dt == "")
                {
                    string datato = "select month(getdate()),year(getdate()) ,convert(varchar(10),getdate(),120)";
                    string[,] dayto = _WMSService._QueryData(datato, DBNo);

                    string nowmonth = dayto[1, 0].ToString();
                    string nowyear = dayto[1, 1].ToString();
                    string nowday = dayto[1, 2].ToString();

                    p_yr = nowyear;
                    p_mth = nowmonth;
                    p_dt = nowday;
                }
                else
                {
                    // A given date is parsed on the application side with Convert.ToDateTime,
                    // which follows the current culture, to get year and month. The original text
                    // of p_dt is still used unchanged in every SQL statement below.
                    p_yr = Convert.ToDateTime(p_dt).Year.ToString();
                    p_mth = Convert.ToDateTime(p_dt).Month.ToString();
                }
                // Only the delete below is narrowed by p_ownercode. The fee blocks always write
                // owners SH.01, JN01 and DL01, whatever owner is passed.
                string ownercode = "";
                if (p_ownercode.Trim().Length > 0)
                {
                    ownercode = " and ownercode ='" + SqlEscape(p_ownercode) + "'";
                }
                // The warehouse's rows for the day are deleted before recomputing. Re-running the
                // same day therefore replaces those rows instead of adding a second set.
                SQL = "select id from bd_owner_perdaytotal where warehousecode ='" + p_warehousecode + "' and dt = '" + p_dt + "'" + ownercode;
                string[,] info = _WMSService._QueryData(SQL, DBNo);

                if (info[0, 0] == "0")
                {
                    // ExecSQL status "0" is success. Any other status releases the lock and
                    // returns "1" with the ExecSQL message appended.
                    SQL = "delete from bd_owner_perdaytotal where warehousecode ='" + p_warehousecode + "' and dt = '" + p_dt + "'" + ownercode;
                    string[] result = _WMSService.ExecSQL(SQL, DBNo);
                    if (result[0].Equals("0"))
                    {

                    }
                    else
                    {
                        SetLock(p_warehousecode, false, DBNo);
                        returnSingle[0] = "1"; returnSingle[1] = "汇总失败，删除已汇总信息出错" + result[1];
                        return returnSingle;
                    }
                }
                // The scratch table is emptied as a whole, with no warehouse filter, before the
                // fee blocks refill it.
                SQL = "delete from bd_owner_perdaytotal_tmp ";
                string[] result1 = _WMSService.ExecSQL(SQL, DBNo);
                if (result1[0].Equals("0"))
                {

                }
                else
                {
                    SetLock(p_warehousecode, false, DBNo);
                    returnSingle[0] = "1"; returnSingle[1] = "汇总失败，删除临时汇总信息出错" + result1[1];
                    return returnSingle;
                }
                using (OdbcConnection connection = _WMSService.OpenConnection(_DBNo))
                {
                    if (connection != null)
                    {
                        connection.Open();
                        // Every fee block below issues its inserts through this one OdbcConnEx, so
                        // they commit together at the end. When GetRate fails, it has already
                        // rolled back, closed this connection and released the lock, and the block
                        // only returns its result.
                        using (OdbcConnEx odbcConnEx = new OdbcConnEx(connection))
                        {
                            try
                            {
                                string owner = "";
                                string USER = "";
                                string Expense = "";
                                string Itemcode = "";
                                string basis = "";
                                string feetype = "";
                                // GetRate puts the contract's fixednum in slot 1 and its rate in
                                // slot 2. In the blocks below, the variable rate therefore holds
                                // the contract's fixed quantity and fixnum holds the unit price.
                                double rate = 0;
                                double fixnum = 0;
                                //汇总托数储位费
                                odbcConnEx.BeginTraction();
                                // ContractCode is filled from the SH.01 pallet-storage lookup and
                                // kept for the following SH.01 blocks. It is replaced only by the
                                // JN01 pallet lookup and by the two DL01 lookups.
                                string ContractCode = string.Empty;
                                owner = "SH.01";
                                USER = "01";
                                Expense = "01";
                                Itemcode = "01";
                                basis = "0001";
                                feetype = "1";
                                string[] result2 = GetRate(p_warehousecode, owner, USER, basis, Expense, Itemcode, "合同中未维护上海仓货主的托数储位费", odbcConnEx, connection, DBNo);
                                // "0" fills the fixed quantity, the unit price and the contract
                                // code. GetRate reports both a missing price and a query error as
                                // "1", and the "-1" branch returns the same result.
                                if (result2[0] == "0")
                                {
                                    rate = Convert.ToDouble(result2[1]);
                                    fixnum = Convert.ToDouble(result2[2]);
                                    ContractCode = result2[3];
                                }
                                else if (result2[0] == "1")
                                {
                                    return result2;
                                }
                                else if (result2[0] == "-1")
                                {
                                    return result2;
                                }
                                // This is the monthly fixed pallet-storage charge. The row is
                                // written only when no row for SH.01 with this basis, expense and
                                // item exists yet for the year and month, so it is charged once
                                // per month. Re-running the day that wrote it deletes it first and
                                // writes it again. The lookup goes through _QueryData, outside the
                                // open transaction.
                                SQL = "select id from bd_owner_perdaytotal where ownercode = '" + owner + "' and yr = " + p_yr + " and mth = " + p_mth + "  and basiscode = '" + basis + "' and expensecode = '" + Expense + "' and itemcode = '" + Itemcode + "'";
                                string[,] existInfos = _WMSService._QueryData(SQL, DBNo);
                                // A found row ("0") means the charge already exists this month, so
                                // nothing is written. No row ("1") falls through to the insert in
                                // the else branch.
                                if (existInfos[0, 0] == "0")
                                {

                                }
                                else if (existInfos[0, 0] == "-1")
                                {
                                    odbcConnEx.Rollback();
                                    connection.Close();
                                    SetLock(p_warehousecode, false, DBNo);
                                    returnSingle[0] = "1"; returnSingle[1] = "查询本月上海仓储费是否已存在出错" + SQL;
                                    return returnSingle;
                                }
                                else
                                {
                                    // The row records num = fixed quantity, fixednum = fixed
                                    // quantity, rate = unit price and money = their product, with
                                    // an empty category. Example: a contract fixednum of 40 and a
                                    // rate of 2.5 give num 40 and money 100.
                                    odbcConnEx.commandText = "insert into bd_owner_perdaytotal_tmp(  warehousecode,ownercode,Contractcode,categorycode,Expensecode,itemcode,basiscode,num,feetype,fixednum,rate,money) values(  '" + p_warehousecode + "','" + owner + "','" + ContractCode + "','','" + Expense + "','" + Itemcode + "','" + basis + "'," + rate + ",'" + feetype + "',"+rate+"," + fixnum + "," + rate * fixnum + " )";
                                    odbcConnEx.ExecuteScalar();
                                }
                                //平方储位费
                                owner = "SH.01";
                                USER = "01";
                                Expense = "01";
                                Itemcode = "01";
                                basis = "0002";
                                feetype = "1";
                                // The square-measure storage charge (basis 0002) follows the same
                                // once-a-month rule. ContractCode is not refreshed from this
                                // lookup, so the code from the pallet lookup is written, and the
                                // category column gets USER.
                                string[] result3 = GetRate(p_warehousecode, owner, USER, basis, Expense, Itemcode, "合同中未维护上海仓货主的平方储位费", odbcConnEx, connection, DBNo);
                                if (result3[0] == "0")
                                {
                                    rate = Convert.ToDouble(result3[1]);
                                    fixnum = Convert.ToDouble(result3[2]);
                                }
                                else if (result3[0] == "1")
                                {
                                    return result3;
                                }
                                else if (result3[0] == "-1")
                                {
                                    return result3;
                                }
                                SQL = "select id from bd_owner_perdaytotal where ownercode = '" + owner + "' and yr = " + p_yr + " and mth = " + p_mth + "  and basiscode = '" + basis + "' and expensecode = '" + Expense + "' and itemcode = '" + Itemcode + "'";
                                string[,] infos1 = _WMSService._QueryData(SQL, DBNo);
                                if (infos1[0, 0] == "0")
                                {

                                }
                                else if (infos1[0, 0] == "-1")
                                {
                                    odbcConnEx.Rollback();
                                    connection.Close();
                                    SetLock(p_warehousecode, false, DBNo);
                                    returnSingle[0] = "1"; returnSingle[1] = "查询本月上海仓储费是否已存在出错" + SQL;
                                    return returnSingle;
                                }
                                else
                                {
                                    odbcConnEx.commandText = "insert into bd_owner_perdaytotal_tmp(  warehousecode,ownercode,Contractcode,categorycode,Expensecode,itemcode,basiscode,num,feetype,fixednum,rate,money) values(  '" + p_warehousecode + "','" + owner + "','" + ContractCode + "','" + USER + "','" + Expense + "','" + Itemcode + "','" + basis + "'," + rate + ",'" + feetype + "'," + rate + "," + fixnum + "," + rate * fixnum + " )";
                                    odbcConnEx.ExecuteScalar();
                                }
                                //汇总扩租费
                                owner = "SH.01";
                                USER = "01";
                                Expense = "01";
                                Itemcode = "02";
                                basis = "0001";
                                feetype = "2";
                                // The extra-space charge uses item 02, basis 0001 and feetype "2".
                                // Its fixed quantity from GetRate becomes the free allowance that
                                // the next statement subtracts.
                                string[] result4 = GetRate(p_warehousecode, owner, USER, basis, Expense, Itemcode, "合同中未维护上海仓货主的托数扩租费", odbcConnEx, connection, DBNo);
                                if (result4[0] == "0")
                                {
                                    rate = Convert.ToDouble(result4[1]);
                                    fixnum = Convert.ToDouble(result4[2]);
                                }
                                else if (result4[0] == "1")
                                {
                                    return result4;
                                }
                                else if (result4[0] == "-1")
                                {
                                    return result4;
                                }
                                // For each item and batch of SH.01 stock on p_dt, the stock in
                                // wh_stock_everyday is turned into pallets with
                                // ceiling(sum(num)/GetPackage(invcode)). The pallets are summed,
                                // and only the part above the contract fixed quantity is charged.
                                // Example: 130 pallets against fixednum 100 at rate 3 give num 30
                                // and money 90. At 95 pallets the having clause drops the row.
                                odbcConnEx.commandText = "insert into bd_owner_perdaytotal_tmp(  warehousecode,ownercode,Contractcode,categorycode,Expensecode,itemcode,basiscode,num,feetype,fixednum,rate,money) select  '" + p_warehousecode + "',aa.ownercode,'" + ContractCode + "',categorycode,'" + Expense + "','" + Itemcode + "','" + basis + "',sum(a)-" + rate + ",'" + feetype + "'," + rate + "," + fixnum + ",(sum(a)-" + rate+")*"+fixnum+" from (  select ownercode,'" + USER + "' as categorycode,invcode,producenum,ceiling(SUM(num)/dbo.GetPackage(invcode)) as a from wh_stock_everyday where hzdate='" + p_dt + "' and invcode in(select invcode from bd_inventoryinfo where smallcategory = '" + USER + "') and ownercode ='" + owner + "' group by ownercode,invcode,producenum ) aa group by aa.ownercode,categorycode having SUM(a) -" + rate + " >0";
                                odbcConnEx.ExecuteScalar();
                                //托数入库装卸费
                                owner = "SH.01";
                                USER = "01";
                                Expense = "02";
                                Itemcode = "03";
                                basis = "0001";
                                feetype = "2";
                                string[] result5 = GetRate(p_warehousecode, owner, USER, basis, Expense, Itemcode, "合同中未维护上海仓货主的托数入库装卸费", odbcConnEx, connection, DBNo);
                                if (result5[0] == "0")
                                {
                                    rate = Convert.ToDouble(result5[1]);
                                    fixnum = Convert.ToDouble(result5[2]);
                                }
                                else if (result5[0] == "1")
                                {
                                    return result5;
                                }
                                else if (result5[0] == "-1")
                                {
                                    return result5;
                                }
                                // Inbound handling for goods moved from JN01 to SH.01 on confirmed
                                // transfers (status '2') of the day, limited to small category 01
                                // items. Pallets are the ceiling of the summed quantity per item,
                                // batch and order: realnum 250 with package 100 gives 3 pallets.
                                // fixednum is written 0 and rate carries the unit price.
                                odbcConnEx.commandText = "insert into bd_owner_perdaytotal_tmp(  warehousecode,ownercode,Contractcode,categorycode,invcode,producenum,ordercode,billname,Expensecode,itemcode,basiscode,num,feetype,fixednum,rate,money) select  '" + p_warehousecode + "','" + owner + "','" + ContractCode + "','" + USER + "',invcode,producenum,a.ordercode,'货转单','" + Expense + "','" + Itemcode + "','" + basis + "', ceiling(sum(realnum)/dbo.GetPackage(invcode)),'" + feetype + "',0," + fixnum + ",ceiling(sum(realnum)/dbo.GetPackage(invcode))*" + fixnum + " from so_transowner_h a,so_transowner_b b where a.ordercode = b.ordercode and confirmdate = '" + p_dt + "' and Ownercode_in ='" + owner + "' and Ownercode ='JN01' and status ='2' and invcode in(select invcode from bd_inventoryinfo where smallcategory = '" + USER + "') group by invcode,producenum,a.ordercode";
                                odbcConnEx.ExecuteScalar();

                                //汇总托数出库装卸费
                                owner = "SH.01";
                                USER = "01";
                                Expense = "02";
                                Itemcode = "04";
                                basis = "0001";
                                feetype = "2";
                                string[] result6 = GetRate(p_warehousecode, owner, USER, basis, Expense, Itemcode, "合同中未维护上海仓货主的出库托数装卸费", odbcConnEx, connection, DBNo);
                                if (result6[0] == "0")
                                {
                                    rate = Convert.ToDouble(result6[1]);
                                    fixnum = Convert.ToDouble(result6[2]);
                                }
                                else if (result6[0] == "1")
                                {
                                    return result6;
                                }
                                else if (result6[0] == "-1")
                                {
                                    return result6;
                                }
                                // Outbound handling counts pre-orders of bill type '2' or 'Y'
                                // whose dbo.GetOrderFinishDate equals p_dt. Each order line is
                                // rounded up to whole pallets before summing, unlike the inbound
                                // block, which rounds the sum. Two lines of 50 with package 100
                                // count 2 pallets here but would count 1 there.
                                odbcConnEx.commandText = "insert into bd_owner_perdaytotal_tmp(  warehousecode,ownercode,Contractcode,categorycode,invcode,producenum,ordercode,billname,Expensecode,itemcode,basiscode,num,feetype,fixednum,rate,money) select  '" + p_warehousecode + "','" + owner + "','" + ContractCode + "','" + USER + "',invcode,producenum,a.ordercode,'出库单','" + Expense + "','" + Itemcode + "','" + basis + "', sum(ceiling(cast(ordernum/dbo.GetPackage(invcode) as decimal(15,4)))),'" + feetype + "',0," + fixnum + ",sum(ceiling(cast(ordernum/dbo.GetPackage(invcode) as decimal(15,4))))*" + fixnum + " from so_order_h_pre a,so_order_b_pre b where a.ordercode=b.ordercode and dbo.GetOrderFinishDate(a.ordercode)='" + p_dt + "' and billtype in ('2','Y') and a.ownercode='" + owner + "'  and invcode in(select invcode from bd_inventoryinfo where smallcategory = '" + USER + "') group by invcode,producenum,a.ordercode";
                                odbcConnEx.ExecuteScalar();

                                //汇总箱数入库分拣费
                                owner = "SH.01";
                                USER = "01";
                                Expense = "02";
                                Itemcode = "05";
                                basis = "0003";
                                feetype = "2";
                                // Box-based inbound sorting uses basis 0003. Only a "0" result
                                // from GetRate is inspected before the insert.
                                string[] result7 = GetRate(p_warehousecode, owner, USER, basis, Expense, Itemcode, "合同中未维护上海仓货主的箱数入库分拣费", odbcConnEx, connection, DBNo);
                                if (result7[0] == "0")
                                {
                                    rate = Convert.ToDouble(result7[1]);
                                    fixnum = Convert.ToDouble(result7[2]);
                                }

                                // Charges the raw quantity sum(realnum) per item, batch and order
                                // from the same confirmed JN01-to-SH.01 transfers, with no pallet
                                // conversion.
                                odbcConnEx.commandText = "insert into bd_owner_perdaytotal_tmp(  warehousecode,ownercode,Contractcode,categorycode,invcode,producenum,ordercode,billname,Expensecode,itemcode,basiscode,num,feetype,fixednum,rate,money) select  '" + p_warehousecode + "','" + owner + "','" + ContractCode + "','" + USER + "',invcode,producenum,a.ordercode,'货转单','" + Expense + "','" + Itemcode + "','" + basis + "', sum(realnum),'" + feetype + "',0," + fixnum + ",sum(realnum)*" + fixnum + " from so_transowner_h a,so_transowner_b b where a.ordercode = b.ordercode and confirmdate = '" + p_dt + "' and Ownercode_in ='" + owner + "' and Ownercode ='JN01' and status ='2' and invcode in(select invcode from bd_inventoryinfo where smallcategory = '" + USER + "') group by invcode,producenum,a.ordercode";
                                odbcConnEx.ExecuteScalar();
                                //汇总箱数出库分拣费
                                owner = "SH.01";
                                USER = "01";
                                Expense = "02";
                                Itemcode = "06";
                                basis = "0003";
                                feetype = "2";
                                string[] result8 = GetRate(p_warehousecode, owner, USER, basis, Expense, Itemcode, "合同中未维护上海仓货主的箱数出库分拣费", odbcConnEx, connection, DBNo);
                                if (result8[0] == "0")
                                {
                                    rate = Convert.ToDouble(result8[1]);
                                    fixnum = Convert.ToDouble(result8[2]);
                                }
                                else if (result8[0] == "1")
                                {
                                    return result8;
                                }
                                else if (result8[0] == "-1")
                                {
                                    return result8;
                                }
                                // Outbound sorting charges sum(ordernum) on the same finished
                                // pre-orders as outbound handling. The stamping block that follows
                                // uses the identical selection, with item 07 and its own price.
                                odbcConnEx.commandText = "insert into bd_owner_perdaytotal_tmp(  warehousecode,ownercode,Contractcode,categorycode,invcode,producenum,ordercode,billname,Expensecode,itemcode,basiscode,num,feetype,fixednum,rate,money) select  '" + p_warehousecode + "','" + owner + "','" + ContractCode + "','" + USER + "',invcode,producenum,a.ordercode,'出库单','" + Expense + "','" + Itemcode + "','" + basis + "', sum(ordernum),'" + feetype + "',0," + fixnum + ",sum(ordernum)*" + fixnum + "from so_order_h_pre a,so_order_b_pre b where a.ordercode=b.ordercode and dbo.GetOrderFinishDate(a.ordercode)='" + p_dt + "' and billtype in ('2','Y') and a.ownercode='" + owner + "'  and invcode in(select invcode from bd_inventoryinfo where smallcategory = '" + USER + "') group by invcode,producenum,a.ordercode";
                                odbcConnEx.ExecuteScalar();


                                //汇总箱数盖章费
                                owner = "SH.01";
                                USER = "01";
                                Expense = "02";
                                Itemcode = "07";
                                basis = "0003";
                                feetype = "2";
                                string[] result9 = GetRate(p_warehousecode, owner, USER, basis, Expense, Itemcode, "合同中未维护上海仓货主的箱数盖章费", odbcConnEx, connection, DBNo);
                                if (result9[0] == "0")
                                {
                                    rate = Convert.ToDouble(result9[1]);
                                    fixnum = Convert.ToDouble(result9[2]);
                                }
                                else if (result9[0] == "1")
                                {
                                    return result9;
                                }
                                else if (result9[0] == "-1")
                                {
                                    return result9;
                                }

                                odbcConnEx.commandText = "insert into bd_owner_perdaytotal_tmp(  warehousecode,ownercode,Contractcode,categorycode,invcode,producenum,ordercode,billname,Expensecode,itemcode,basiscode,num,feetype,fixednum,rate,money) select  '" + p_warehousecode + "','" + owner + "','" + ContractCode + "','" + USER + "',invcode,producenum,a.ordercode,'出库单','" + Expense + "','" + Itemcode + "','" + basis + "', sum(ordernum),'" + feetype + "',0," + fixnum + ",sum(ordernum)*" + fixnum + "from so_order_h_pre a,so_order_b_pre b where a.ordercode=b.ordercode and dbo.GetOrderFinishDate(a.ordercode)='" + p_dt + "' and billtype in ('2','Y') and a.ownercode='" + owner + "'  and invcode in(select invcode from bd_inventoryinfo where smallcategory = '" + USER + "') group by invcode,producenum,a.ordercode";
                                odbcConnEx.ExecuteScalar();

                                //汇总库存拍照费
                                owner = "SH.01";
                                USER = "01";
                                Expense = "02";
                                Itemcode = "08";
                                basis = "0004";
                                feetype = "2";
                                // The photo charge uses basis 0004 and item 08 for SH.01. The
                                // selection counts distinct items per transfer rather than
                                // quantity.
                                string[] result10 = GetRate(p_warehousecode, owner, USER, basis, Expense, Itemcode, "合同中未维护上海仓货主的入库拍照费", odbcConnEx, connection, DBNo);
                                if (result10[0] == "0")
                                {
                                    rate = Convert.ToDouble(result10[1]);
                                    fixnum = Convert.ToDouble(result10[2]);
                                }
                                else if (result10[0] == "1")
                                {
                                    return result10;
                                }
                                else if (result10[0] == "-1")
                                {
                                    return result10;
                                }
                                // The inner query yields one row, with num 1, for each distinct
                                // item, batch and transfer order. The outer sum counts them per
                                // order and batch. Example: an order with two items in the same
                                // batch gives num 2. No status filter applies here, and invcode is
                                // written empty.
                                odbcConnEx.commandText = "insert into bd_owner_perdaytotal_tmp(  warehousecode,ownercode,Contractcode,categorycode,invcode,producenum,ordercode,billname,Expensecode,itemcode,basiscode,num,feetype,fixednum,rate,money) select '" + p_warehousecode + "','" + owner + "','" + ContractCode + "','" + USER + "','',producenum,aa.ordercode,'货转单','" + Expense + "','" + Itemcode + "','" + basis + "', SUM(num),'" + feetype + "',0," + fixnum + ",sum(num)*" + fixnum + "  from (select distinct invcode,producenum,a.ordercode,1 as num from so_transowner_h a,so_transowner_b b where a.ordercode = b.ordercode and confirmdate = '" + p_dt + "'  and Ownercode_in ='" + owner + "' and Ownercode ='JN01' and invcode in(select invcode from bd_inventoryinfo where smallcategory = '01') ) aa group by aa.ordercode,aa.producenum";
                                odbcConnEx.ExecuteScalar();

                                //汇总短驳费
                                owner = "SH.01";
                                USER = "01";
                                Expense = "02";
                                Itemcode = "09";
                                basis = "0005";
                                feetype = "2";
                                string[] result11 = GetRate(p_warehousecode, owner, USER, basis, Expense, Itemcode, "合同中未维护上海仓货主的短驳费", odbcConnEx, connection, DBNo);
                                if (result11[0] == "0")
                                {
                                    rate = Convert.ToDouble(result11[1]);
                                    fixnum = Convert.ToDouble(result11[2]);
                                }
                                else if (result11[0] == "1")
                                {
                                    return result11;
                                }
                                else if (result11[0] == "-1")
                                {
                                    return result11;
                                }
                                // The short-haul charge is weight-based: sum(realnum) times
                                // dbo.GetWeight_base(invcode) per item, batch and order, then
                                // times the unit price.
                                odbcConnEx.commandText = "insert into bd_owner_perdaytotal_tmp(  warehousecode,ownercode,Contractcode,categorycode,invcode,producenum,ordercode,billname,Expensecode,itemcode,basiscode,num,feetype,fixednum,rate,money) select  '" + p_warehousecode + "','" + owner + "','" + ContractCode + "','" + USER + "',invcode,producenum,a.ordercode,'货转单','" + Expense + "','" + Itemcode + "','" + basis + "', sum(realnum)*dbo.GetWeight_base(invcode),'" + feetype + "',0," + fixnum + ",sum(realnum)*dbo.GetWeight_base(invcode)*" + fixnum + " from so_transowner_h a,so_transowner_b b where a.ordercode = b.ordercode and confirmdate = '" + p_dt + "' and Ownercode_in ='" + owner + "' and Ownercode ='JN01' and status ='2' and invcode in(select invcode from bd_inventoryinfo where smallcategory = '" + USER + "') group by invcode,producenum,a.ordercode";
                                odbcConnEx.ExecuteScalar();

                                //汇总拼箱费
                                owner = "SH.01";
                                USER = "01";
                                Expense = "02";
                                Itemcode = "10";
                                basis = "0003";
                                feetype = "2";
                                string[] result12 = GetRate(p_warehousecode, owner, USER, basis, Expense, Itemcode, "合同中未维护上海仓货主的拼箱费", odbcConnEx, connection, DBNo);
                                if (result12[0] == "0")
                                {
                                    rate = Convert.ToDouble(result12[1]);
                                    fixnum = Convert.ToDouble(result12[2]);
                                }
                                else if (result12[0] == "1")
                                {
                                    return result12;
                                }
                                else if (result12[0] == "-1")
                                {
                                    return result12;
                                }

                                // The consolidation charge selects items listed in
                                // bd_inventory_pinxiang instead of filtering by small category.
                                // Otherwise it matches the outbound sorting selection.
                                odbcConnEx.commandText = "insert into bd_owner_perdaytotal_tmp(  warehousecode,ownercode,Contractcode,categorycode,invcode,producenum,ordercode,billname,Expensecode,itemcode,basiscode,num,feetype,fixednum,rate,money) select  '" + p_warehousecode + "','" + owner + "','" + ContractCode + "','" + USER + "',invcode,producenum,a.ordercode,'出库单','" + Expense + "','" + Itemcode + "','" + basis + "', sum(ordernum),'" + feetype + "',0," + fixnum + ",sum(ordernum)*" + fixnum + "from so_order_h_pre a,so_order_b_pre b where a.ordercode=b.ordercode and dbo.GetOrderFinishDate(a.ordercode)='" + p_dt + "' and billtype in ('2','Y') and a.ownercode='" + owner + "'  and invcode in(select invcode from bd_inventory_pinxiang) group by invcode,producenum,a.ordercode";
                                odbcConnEx.ExecuteScalar();
                                //克隆济南仓费用
                                //托数储位费
                                owner = "JN01";
                                USER = "01";
                                Expense = "01";
                                Itemcode = "01";
                                basis = "0001";
                                // JN01 fixed storage rows use feetype "0". Unlike the SH.01 pallet
                                // row, they are written on every run without a monthly existence
                                // check. money is written as the SQL expression fixed quantity *
                                // unit price.
                                feetype = "0";
                                string[] result13 = GetRate(p_warehousecode, owner, USER, basis, Expense, Itemcode, "合同中未维护济南仓货主的托数储位费", odbcConnEx, connection, DBNo);
                                if (result13[0] == "0")
                                {
                                    rate = Convert.ToDouble(result13[1]);
                                    fixnum = Convert.ToDouble(result13[2]);
                                    ContractCode = result13[3];
                                }
                                else if (result13[0] == "1")
                                {
                                    return result13;
                                }
                                else if (result13[0] == "-1")
                                {
                                    return result13;
                                }
                                odbcConnEx.commandText = "insert into bd_owner_perdaytotal_tmp(  warehousecode,ownercode,Contractcode,categorycode,Expensecode,itemcode,basiscode,num,feetype,fixednum,rate,money) values(  '" + p_warehousecode + "','" + owner + "','" + ContractCode + "','" + USER + "','" + Expense + "','" + Itemcode + "','" + basis + "'," + rate + ",'" + feetype + "'," + rate + "," + fixnum + "," + rate + "*" + fixnum + " )";
                                odbcConnEx.ExecuteScalar();
                                // This second JN01 pallet row is for small category 02 and keeps
                                // ContractCode from the category 01 lookup.
                                owner = "JN01";
                                USER = "02";
                                Expense = "01";
                                Itemcode = "01";
                                basis = "0001";
                                feetype = "0";
                                string[] result14 = GetRate(p_warehousecode, owner, USER, basis, Expense, Itemcode, "合同中未维护济南仓货主的托数储位费", odbcConnEx, connection, DBNo);
                                if (result14[0] == "0")
                                {
                                    rate = Convert.ToDouble(result14[1]);
                                    fixnum = Convert.ToDouble(result14[2]);
                                }
                                else if (result14[0] == "1")
                                {
                                    return result14;
                                }
                                else if (result14[0] == "-1")
                                {
                                    return result14;
                                }
                                odbcConnEx.commandText = "insert into bd_owner_perdaytotal_tmp(  warehousecode,ownercode,Contractcode,categorycode,Expensecode,itemcode,basiscode,num,feetype,fixednum,rate,money) values(  '" + p_warehousecode + "','" + owner + "','" + ContractCode + "','" + USER + "','" + Expense + "','" + Itemcode + "','" + basis + "'," + rate + ",'" + feetype + "'," + rate + "," + fixnum + "," + rate + "*" + fixnum + " )";
                                odbcConnEx.ExecuteScalar();
                                //平方储位费
                                owner = "JN01";
                                USER = "01";
                                Expense = "01";
                                Itemcode = "01";
                                basis = "0002";
                                feetype = "0";
                                string[] result15 = GetRate(p_warehousecode, owner, USER, basis, Expense, Itemcode, "合同中未维护济南仓货主的平方储位费", odbcConnEx, connection, DBNo);
                                if (result15[0] == "0")
                                {
                                    rate = Convert.ToDouble(result15[1]);
                                    fixnum = Convert.ToDouble(result15[2]);
                                }
                                else if (result15[0] == "1")
                                {
                                    return result15;
                                }
                                else if (result15[0] == "-1")
                                {
                                    return result15;
                                }
                                odbcConnEx.commandText = "insert into bd_owner_perdaytotal_tmp(  warehousecode,ownercode,Contractcode,categorycode,Expensecode,itemcode,basiscode,num,feetype,fixednum,rate,money) values(  '" + p_warehousecode + "','" + owner + "','" + ContractCode + "','" + USER + "','" + Expense + "','" + Itemcode + "','" + basis + "'," + rate + ",'" + feetype + "'," + rate + "," + fixnum + "," + rate + "*" + fixnum + " )";
                                odbcConnEx.ExecuteScalar();
                                // The JN01 square-measure row for category 02 sets USER to "02",
                                // and that value carries into the next block.
                                owner = "JN01";
                                USER = "02";
                                Expense = "01";
                                Itemcode = "01";
                                basis = "0002";
                                feetype = "0";
                                string[] result16 = GetRate(p_warehousecode, owner, USER, basis, Expense, Itemcode, "合同中未维护济南仓货主的平方储位费", odbcConnEx, connection, DBNo);
                                if (result16[0] == "0")
                                {
                                    rate = Convert.ToDouble(result16[1]);
                                    fixnum = Convert.ToDouble(result16[2]);
                                }
                                else if (result16[0] == "1")
                                {
                                    return result16;
                                }
                                else if (result16[0] == "-1")
                                {
                                    return result16;
                                }
                                odbcConnEx.commandText = "insert into bd_owner_perdaytotal_tmp(  warehousecode,ownercode,Contractcode,categorycode,Expensecode,itemcode,basiscode,num,feetype,fixednum,rate,money) values(  '" + p_warehousecode + "','" + owner + "','" + ContractCode + "','" + USER + "','" + Expense + "','" + Itemcode + "','" + basis + "'," + rate + ",'" + feetype + "'," + rate + "," + fixnum + "," + rate + "*" + fixnum + " )";
                                odbcConnEx.ExecuteScalar();
                                //托数入库装卸费
                                owner = "JN01";
                                Expense = "02";
                                Itemcode = "03";
                                basis = "0001";
                                feetype = "2";
                                string[] result17 = GetRate(p_warehousecode, owner, USER, basis, Expense, Itemcode, "合同中未维护济南仓货主的入库装卸费", odbcConnEx, connection, DBNo);
                                if (result17[0] == "0")
                                {
                                    rate = Convert.ToDouble(result17[1]);
                                    fixnum = Convert.ToDouble(result17[2]);
                                }
                                else if (result17[0] == "1")
                                {
                                    return result17;
                                }
                                else if (result17[0] == "-1")
                                {
                                    return result17;
                                }
                                // JN01 inbound handling comes from final inbound bills dated p_dt
                                // with bill types '1' and '9', rounded to pallets per line, with
                                // no small-category filter.
                                odbcConnEx.commandText = "insert into bd_owner_perdaytotal_tmp(  warehousecode,ownercode,Contractcode,categorycode,invcode,producenum,ordercode,billname,Expensecode,itemcode,basiscode,num,feetype,fixednum,rate,money) select  '" + p_warehousecode + "','" + owner + "','" + ContractCode + "',dbo.GetInvCategoryCode(invcode) as categorycode,invcode,producenum,a.billcode,'入库单','" + Expense + "','" + Itemcode + "','" + basis + "', sum(ceiling(cast(num/dbo.GetPackage(invcode) as decimal(15,4)))),'" + feetype + "',0," + fixnum + ",sum(ceiling(cast(num/dbo.GetPackage(invcode) as decimal(15,4))))*" + fixnum + " from po_final_h a,po_final_b b where a.billcode = b.billcode and billdate = '" + p_dt + "' and Ownercode ='" + owner + "' and billtype in('1','9') group by invcode,producenum,a.billcode";
                                odbcConnEx.ExecuteScalar();

                                //汇总出库装卸费
                                owner = "JN01";
                                Expense = "02";
                                Itemcode = "04";
                                basis = "0001";
                                feetype = "2";
                                string[] result18 = GetRate(p_warehousecode, owner, USER, basis, Expense, Itemcode, "合同中未维护济南仓货主的出库装卸费", odbcConnEx, connection, DBNo);
                                if (result18[0] == "0")
                                {
                                    rate = Convert.ToDouble(result18[1]);
                                    fixnum = Convert.ToDouble(result18[2]);
                                }
                                else if (result18[0] == "1")
                                {
                                    return result18;
                                }
                                else if (result18[0] == "-1")
                                {
                                    return result18;
                                }
                                // JN01 outbound handling comes from final outbound bills of types
                                // '2', '3' and 'Y' dated p_dt, with the same per-line pallet
                                // rounding.
                                odbcConnEx.commandText = "insert into bd_owner_perdaytotal_tmp(  warehousecode,ownercode,Contractcode,categorycode,invcode,producenum,ordercode,billname,Expensecode,itemcode,basiscode,num,feetype,fixednum,rate,money) select  '" + p_warehousecode + "','" + owner + "','" + ContractCode + "',dbo.GetInvCategoryCode(invcode) as categorycode,invcode,producenum,a.billcode,'出库单','" + Expense + "','" + Itemcode + "','" + basis + "', sum(ceiling(cast(ordernum/dbo.GetPackage(invcode) as decimal(15,4)))),'" + feetype + "',0," + fixnum + ",sum(ceiling(cast(ordernum/dbo.GetPackage(invcode) as decimal(15,4))))*" + fixnum + "  from so_final_h a,so_final_b b where a.billcode = b.billcode and billdate = '" + p_dt + "' and Ownercode ='" + owner + "' and billtype in('2','3','Y')  group by invcode,producenum,a.billcode ";
                                odbcConnEx.ExecuteScalar();
                                //货转单出库装卸费
                                odbcConnEx.commandText = "insert into bd_owner_perdaytotal_tmp(  warehousecode,ownercode,Contractcode,categorycode,invcode,producenum,ordercode,billname,Expensecode,itemcode,basiscode,num,feetype,fixednum,rate,money) select  '" + p_warehousecode + "','" + owner + "','" + ContractCode + "',dbo.GetInvCategoryCode(invcode) as categorycode,invcode,producenum,a.ordercode,'货转单','" + Expense + "','" + Itemcode + "','" + basis + "', sum(ceiling(cast(ordernum/dbo.GetPackage(invcode) as decimal(15,4)))),'" + feetype + "',0," + fixnum + ",sum(ceiling(cast(ordernum/dbo.GetPackage(invcode) as decimal(15,4))))*" + fixnum + "  from so_transowner_h a,so_transowner_b b where a.ordercode = b.ordercode and confirmdate = '" + p_dt + "' and Ownercode_in ='SH.01' and Ownercode ='" + owner + "' group by invcode,producenum,a.ordercode";
                                odbcConnEx.ExecuteScalar();

                                //汇总入库拍照费
                                owner = "JN01";
                                USER = "01";
                                Expense = "02";
                                Itemcode = "08";
                                basis = "0004";
                                feetype = "2";
                                string[] result19 = GetRate(p_warehousecode, owner, USER, basis, Expense, Itemcode, "合同中未维护济南仓货主的入库拍照费", odbcConnEx, connection, DBNo);
                                if (result19[0] == "0")
                                {
                                    rate = Convert.ToDouble(result19[1]);
                                    fixnum = Convert.ToDouble(result19[2]);
                                }
                                else if (result19[0] == "1")
                                {
                                    return result19;
                                }
                                else if (result19[0] == "-1")
                                {
                                    return result19;
                                }

                                
                                // Counts distinct item and batch pairs per inbound bill among
                                // small category 01 items, one unit per pair. Category, item and
                                // batch are written empty.
                                odbcConnEx.commandText = "insert into bd_owner_perdaytotal_tmp(  warehousecode,ownercode,Contractcode,categorycode,invcode,producenum,ordercode,billname,Expensecode,itemcode,basiscode,num,feetype,fixednum,rate,money) select '" + p_warehousecode + "','" + owner + "','" + ContractCode + "','' as categorycode,'','',aa.billcode,'入库单','" + Expense + "','" + Itemcode + "','" + basis + "', SUM(num),'" + feetype + "',0," + fixnum + ",sum(num)* " + fixnum + " from (select distinct invcode,producenum,a.billcode,1 as num from po_final_h a,po_final_b b where a.billcode = b.billcode and billdate = '" + p_dt + "' and billtype in('1','9')  and Ownercode ='" + owner + "' and invcode in(select invcode from bd_inventoryinfo where smallcategory in( '01')) ) aa group by aa.billcode";
                                odbcConnEx.ExecuteScalar();

                                //汇总短驳费
                                owner = "JN01";
                                USER = "01";
                                Expense = "02";
                                Itemcode = "09";
                                basis = "0005";
                                feetype = "2";
                                string[] result20 = GetRate(p_warehousecode, owner, USER, basis, Expense, Itemcode, "合同中未维护济南仓货主的短驳费", odbcConnEx, connection, DBNo);
                                if (result20[0] == "0")
                                {
                                    rate = Convert.ToDouble(result20[1]);
                                    fixnum = Convert.ToDouble(result20[2]);
                                }
                                else if (result20[0] == "1")
                                {
                                    return result20;
                                }
                                else if (result20[0] == "-1")
                                {
                                    return result20;
                                }
                                // Category 01 short haul for JN01 uses only inbound bill type '9'
                                // and a weight-based quantity.
                                odbcConnEx.commandText = "insert into bd_owner_perdaytotal_tmp(  warehousecode,ownercode,Contractcode,categorycode,invcode,producenum,ordercode,billname,Expensecode,itemcode,basiscode,num,feetype,fixednum,rate,money) select  '" + p_warehousecode + "','" + owner + "','" + ContractCode + "','" + USER + "',invcode,producenum,a.billcode,'入库单','" + Expense + "','" + Itemcode + "','" + basis + "', sum(num)*dbo.GetWeight_base(invcode),'" + feetype + "',0," + fixnum + ",sum(num)*dbo.GetWeight_base(invcode)*" + fixnum + " from po_final_h a,po_final_b b where a.billcode = b.billcode and billdate = '" + p_dt + "' and Ownercode ='" + owner + "' and billtype in('9') and invcode in(select invcode from bd_inventoryinfo where smallcategory = '" + USER + "') group by invcode,producenum,a.billcode";
                                odbcConnEx.ExecuteScalar();
                                owner = "JN01";
                                USER = "02";
                                Expense = "02";
                                Itemcode = "09";
                                basis = "0001";
                                feetype = "2";
                                string[] result21 = GetRate(p_warehousecode, owner, USER, basis, Expense, Itemcode, "合同中未维护济南仓货主的短驳费", odbcConnEx, connection, DBNo);
                                if (result21[0] == "0")
                                {
                                    rate = Convert.ToDouble(result21[1]);
                                    fixnum = Convert.ToDouble(result21[2]);
                                }
                                else if (result21[0] == "1")
                                {
                                    return result21;
                                }
                                else if (result21[0] == "-1")
                                {
                                    return result21;
                                }

                                // Category 02 short haul is priced per pallet (basis 0001) on
                                // outbound bill type '3', not by weight.
                                odbcConnEx.commandText = "insert into bd_owner_perdaytotal_tmp(  warehousecode,ownercode,Contractcode,categorycode,invcode,producenum,ordercode,billname,Expensecode,itemcode,basiscode,num,feetype,fixednum,rate,money) select  '" + p_warehousecode + "','" + owner + "','" + ContractCode + "','" + USER + "',invcode,producenum,a.billcode,'出库单','" + Expense + "','" + Itemcode + "','" + basis + "',sum(ceiling(cast(ordernum/dbo.GetPackage(invcode) as decimal(15,4)))),'" + feetype + "',0," + fixnum + ",sum(ceiling(cast(ordernum/dbo.GetPackage(invcode) as decimal(15,4))))*" + fixnum + " from so_final_h a,so_final_b b where a.billcode = b.billcode and billdate = '" + p_dt + "' and Ownercode ='" + owner + "' and billtype in('3') and invcode in(select invcode from bd_inventoryinfo where smallcategory = '" + USER + "') group by invcode,producenum,a.billcode";
                                odbcConnEx.ExecuteScalar();

                                //克隆代理仓费用
                                //托数储位费
                                owner = "DL01";
                                USER = "01";
                                Expense = "01";
                                Itemcode = "01";
                                basis = "0001";
                                feetype = "2";
                                string[] result22 = GetRate(p_warehousecode, owner, USER, basis, Expense, Itemcode, "合同中未维护代理仓货主的储位费", odbcConnEx, connection, DBNo);
                                if (result22[0] == "0")
                                {
                                    rate = Convert.ToDouble(result22[1]);
                                    fixnum = Convert.ToDouble(result22[2]);
                                    ContractCode = result22[3];
                                }
                                else if (result22[0] == "1")
                                {
                                    return result22;
                                }
                                else if (result22[0] == "-1")
                                {
                                    return result22;
                                }
                                // DL01 storage counts sum(ordernum) on type 'Y' pre-orders
                                // finished on p_dt whose yddate is not after p_dt. The rows are
                                // labelled with the transfer bill name.
                                odbcConnEx.commandText = "insert into bd_owner_perdaytotal_tmp(  warehousecode,ownercode,Contractcode,categorycode,invcode,producenum,ordercode,billname,Expensecode,itemcode,basiscode,num,feetype,fixednum,rate,money) select  '" + p_warehousecode + "','" + owner + "','" + ContractCode + "','" + USER + "',invcode,producenum,a.ordercode,'货转单','" + Expense + "','" + Itemcode + "','" + basis + "', sum(ordernum),'" + feetype + "',0," + fixnum + ",sum(ordernum)*" + fixnum + "  from so_order_h_pre a,so_order_b_pre b where a.ordercode=b.ordercode and a.yddate<='" + p_dt + "' and dbo.GetOrderFinishDate(a.ordercode)='" + p_dt + "' and billtype='Y' and a.ownercode='" + owner + "'  and invcode in(select invcode from bd_inventoryinfo where smallcategory = '" + USER + "') group by invcode,producenum,a.ordercode";
                                odbcConnEx.ExecuteScalar();

                                //克隆托数管理费
                                owner = "DL01";
                                USER = "01";
                                Expense = "01";
                                Itemcode = "11";
                                basis = "0001";
                                feetype = "2";
                                string[] result23 = GetRate(p_warehousecode, owner, USER, basis, Expense, Itemcode, "合同中未维护代理仓货主的管理费", odbcConnEx, connection, DBNo);
                                if (result23[0] == "0")
                                {
                                    rate = Convert.ToDouble(result23[1]);
                                    fixnum = Convert.ToDouble(result23[2]);
                                    ContractCode = result23[3];
                                }
                                else if (result23[0] == "1")
                                {
                                    return result23;
                                }
                                else if (result23[0] == "-1")
                                {
                                    return result23;
                                }
                                // The management charge (item 11) uses the same selection as DL01
                                // storage, priced from its own contract line and contract code.
                                odbcConnEx.commandText = "insert into bd_owner_perdaytotal_tmp(  warehousecode,ownercode,Contractcode,categorycode,invcode,producenum,ordercode,billname,Expensecode,itemcode,basiscode,num,feetype,fixednum,rate,money) select  '" + p_warehousecode + "','" + owner + "','" + ContractCode + "','" + USER + "',invcode,producenum,a.ordercode,'货转单','" + Expense + "','" + Itemcode + "','" + basis + "', sum(ordernum),'" + feetype + "',0," + fixnum + ",sum(ordernum)*" + fixnum + " from so_order_h_pre a,so_order_b_pre b where a.ordercode=b.ordercode and a.yddate<='" + p_dt + "' and dbo.GetOrderFinishDate(a.ordercode)='" + p_dt + "' and billtype='Y' and a.ownercode='" + owner + "'  and invcode in(select invcode from bd_inventoryinfo where smallcategory = '" + USER + "') group by invcode,producenum,a.ordercode";
                                odbcConnEx.ExecuteScalar();

                                //克隆托数入库装卸费
                                owner = "DL01";
                                USER = "01";
                                Expense = "02";
                                Itemcode = "03";
                                basis = "0001";
                                feetype = "2";
                                string[] result24 = GetRate(p_warehousecode, owner, USER, basis, Expense, Itemcode, "合同中未维护代理仓货主的入库装卸费", odbcConnEx, connection, DBNo);
                                if (result24[0] == "0")
                                {
                                    rate = Convert.ToDouble(result24[1]);
                                    fixnum = Convert.ToDouble(result24[2]);
                                }
                                else if (result24[0] == "1")
                                {
                                    return result24;
                                }
                                else if (result24[0] == "-1")
                                {
                                    return result24;
                                }
                                // DL01 inbound handling comes from confirmed transfers (status
                                // '2') from SH.01 into DL01, rounded to pallets per line.
                                odbcConnEx.commandText = "insert into bd_owner_perdaytotal_tmp(  warehousecode,ownercode,Contractcode,categorycode,invcode,producenum,ordercode,billname,Expensecode,itemcode,basiscode,num,feetype,fixednum,rate,money) select  '" + p_warehousecode + "','" + owner + "','" + ContractCode + "','" + USER + "',invcode,producenum,a.ordercode,'货转单','" + Expense + "','" + Itemcode + "','" + basis + "', sum(ceiling(cast(ordernum/dbo.GetPackage(invcode) as decimal(15,4)))),'" + feetype + "',0," + fixnum + ",sum(ceiling(cast(ordernum/dbo.GetPackage(invcode) as decimal(15,4))))*" + fixnum + " from so_transowner_h a,so_transowner_b b where a.ordercode = b.ordercode and confirmdate = '" + p_dt + "' and Ownercode_in ='" + owner + "' and Ownercode ='SH.01' and status ='2' and invcode in(select invcode from bd_inventoryinfo where smallcategory = '" + USER + "') group by invcode,producenum,a.ordercode";
                                odbcConnEx.ExecuteScalar();

                                //克隆托数出库装卸费
                                owner = "DL01";
                                USER = "01";
                                Expense = "02";
                                Itemcode = "04";
                                basis = "0001";
                                feetype = "2";
                                string[] result25 = GetRate(p_warehousecode, owner, USER, basis, Expense, Itemcode, "合同中未维护代理仓货主的出库装卸费", odbcConnEx, connection, DBNo);
                                if (result25[0] == "0")
                                {
                                    rate = Convert.ToDouble(result25[1]);
                                    fixnum = Convert.ToDouble(result25[2]);
                                }
                                else if (result25[0] == "1")
                                {
                                    return result25;
                                }
                                else if (result25[0] == "-1")
                                {
                                    return result25;
                                }
                                // DL01 outbound handling comes from final outbound bills of type
                                // 'Y' dated p_dt, rounded to pallets per line.
                                odbcConnEx.commandText = "insert into bd_owner_perdaytotal_tmp(  warehousecode,ownercode,Contractcode,categorycode,invcode,producenum,ordercode,billname,Expensecode,itemcode,basiscode,num,feetype,fixednum,rate,money) select  '" + p_warehousecode + "','" + owner + "','" + ContractCode + "','" + USER + "',invcode,producenum,a.billcode,'出库单','" + Expense + "','" + Itemcode + "','" + basis + "',sum(ceiling(cast(ordernum/dbo.GetPackage(invcode) as decimal(15,4)))),'" + feetype + "',0," + fixnum + ",sum(ceiling(cast(ordernum/dbo.GetPackage(invcode) as decimal(15,4))))*" + fixnum + " from so_final_h a,so_final_b b where a.billcode = b.billcode and billdate = '" + p_dt + "' and Ownercode ='" + owner + "' and billtype in('Y') and invcode in(select invcode from bd_inventoryinfo where smallcategory = '" + USER + "') group by invcode,producenum,a.billcode ";
                                odbcConnEx.ExecuteScalar();



                                //插入汇总数据
                                odbcConnEx.commandText = "insert into bd_owner_perdaytotal(  hdate,warehousecode,ownercode,Contractcode,Expensecode,itemcode,basiscode,num,yr,mth,dt,categorycode,ordercode,invcode,producenum,feetype,fixednum,rate,money) select CONVERT(varchar(10),GETDATE(),120),warehousecode,ownercode,Contractcode,Expensecode,itemcode,basiscode,sum(isnull(num,0)),year('" + p_dt + "'),month('" + p_dt + "'),'" + p_dt + "',categorycode,ordercode,invcode,producenum,feetype,fixednum,rate,money from bd_owner_perdaytotal_tmp  group by warehousecode,ownercode ,Expensecode,itemcode,basiscode,categorycode,ordercode,invcode,producenum,feetype,fixednum,rate,money,Contractcode";
                                odbcConnEx.ExecuteScalar();
                                odbcConnEx.Commit();
                            }
                            catch (Exception ex)
                            {
                                // A failure inside the fee blocks releases the lock, closes the
                                // connection, logs the source line and message, and returns "1".
                                SetLock(p_warehousecode, false, DBNo);
                                connection.Close();
                                returnSingle[0] = "1";
                                returnSingle[1] = "汇总失败";
                                InLog("汇总失败,抛出异常", getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, "", DBNo);
                                return returnSingle;
                            }
                        }
                    }
                }
                // As in DoHZ, a failed release after the commit still reports success and appends
                // the release error.
                string[] results1 = SetLock(p_warehousecode, false, DBNo);
                if (results1[0] == "0")
                {
                    returnSingle[0] = "0"; returnSingle[1] = "汇总成功";
                }
                else
                {
                    returnSingle[0] = "0"; returnSingle[1] = "汇总成功,但回改Lock信息发生错误:" + results1[1];
                }

            }
            catch (Exception emp)
            {
                SetLock(p_warehousecode, false, DBNo);
                returnSingle[0] = "1";
                returnSingle[1] = "汇总失败";
                InLog("汇总失败,抛出异常", getErrorRowNow(emp.StackTrace, FileName) + "\r\n 错误信息:" + emp.Message, "", DBNo);
            }
            return returnSingle;
        }

        #endregion

        #region 周转率
        /// <summary>
        /// Computes stock turnover for a warehouse over p_dt_b through p_dt_e, optionally for one
        /// owner and one item: outbound quantity divided by average daily stock, rounded to two
        /// places. Results go to bd_storezzl, with doman recorded as the operator. The lock row
        /// checked is code 22, not the fee runs' code 20.
        /// </summary>
        public string[] HZ_zzl(string p_warehousecode, string p_ownercode, string p_invcode, string p_dt_b, string p_dt_e, string doman, string DBNo)
        {
            _DBNo = DBNo;
            string[] returnSingle = new string[2];

            string SQL = string.Empty;
            string Islock = "N";
            string p_yr = p_dt_b;
            string p_mth = p_dt_e;
            lockNum = "22";
            try
            {

                if (p_warehousecode == string.Empty)
                {
                    returnSingle[0] = "1"; returnSingle[1] = "仓库号不能为空";
                    return returnSingle;
                }
                // Both range ends are required. They are used as date text in SQL comparisons and
                // in DATEDIFF.
                if (p_dt_b == string.Empty)
                {
                    returnSingle[0] = "1"; returnSingle[1] = "起始日期不能为空";
                    return returnSingle;
                }
                if (p_dt_e == string.Empty)
                {
                    returnSingle[0] = "1"; returnSingle[1] = "截止日期不能为空";
                    return returnSingle;
                }
                SQL = "select status from sm_hzlock where lockcode ='" + lockNum + "' and warehousecode ='" + p_warehousecode + "'";
                string[,] infos = _WMSService._QueryData(SQL, DBNo);
                if (infos[0, 0] == "1")
                {
                    returnSingle[0] = "1";
                    returnSingle[1] = "缺少周转率的汇总控制状态sm_hzlock--22,请检查";
                    return returnSingle;
                }
                else if (infos[0, 0] == "-1")
                {
                    returnSingle[0] = "1"; returnSingle[1] = "查询周转率的汇总控制状态出错,原因:" + infos[0, 1];
                    return returnSingle;
                }

                Islock = infos[1, 0];
                if (Islock == "Y")
                {
                    returnSingle[0] = "2"; returnSingle[1] = "后台正在汇总。。。。。。。。。";
                    return returnSingle;
                }
                string[] results = SetLock(p_warehousecode, true, DBNo);
                if (results[0] != "0")
                {
                    return results;
                }
                // Two filter strings are needed because outbound bill lines carry the owner as
                // b.erp_corp, while bd_storezzl and wh_stock_everyday name it ownercode. The item
                // filter is the same in both.
                string ownercode = "";
                string ownercode1 = "";
                p_ownercode = SqlEscape(p_ownercode);
                p_invcode = SqlEscape(p_invcode);
                p_dt_b = SqlEscape(p_dt_b);
                p_dt_e = SqlEscape(p_dt_e);
           
                if (p_ownercode.Trim().Length > 0)
                {
                    ownercode += " and ownercode ='" + p_ownercode + "' ";
                    ownercode1 += " and b.erp_corp = '" + p_ownercode + "' ";
                }
                if (p_invcode.Trim().Length > 0)
                {
                    ownercode += " and invcode ='" + p_invcode + "'";
                    ownercode1 += " and invcode ='" + p_invcode + "'";
                }
                // Existing results for the same warehouse, range and owner or item filter are
                // deleted first, so re-running a range replaces them.
                SQL = "select id from bd_storezzl where warehousecode ='" + p_warehousecode + "'  and dt_b = '" + p_dt_b + "' and dt_e= '" + p_dt_e + "'" + ownercode;
                string[,] info = _WMSService._QueryData(SQL, DBNo);


                if (info[0, 0] == "0")
                {
                    SQL = "delete from bd_storezzl where warehousecode ='" + p_warehousecode + "' and dt_b = '" + p_dt_b + "' and dt_e= '" + p_dt_e + "'" + ownercode;
                    string[] result = _WMSService.ExecSQL(SQL, DBNo);
                    if (result[0].Equals("0"))
                    {

                    }
                    else
                    {
                        SetLock(p_warehousecode, false, DBNo);
                        returnSingle[0] = "1"; returnSingle[1] = "汇总失败，删除已汇总信息出错" + result[1];
                        return returnSingle;
                    }
                }
                // The scratch table is emptied as a whole before being refilled.
                SQL = "delete from bd_storezzl_tmp ";
                string[] result1 = _WMSService.ExecSQL(SQL, DBNo);
                if (result1[0].Equals("0"))
                {

                }
                else
                {
                    SetLock(p_warehousecode, false, DBNo);
                    returnSingle[0] = "1"; returnSingle[1] = "汇总失败，删除临时汇总信息出错" + result1[1];
                    return returnSingle;
                }
                using (OdbcConnection connection = _WMSService.OpenConnection(_DBNo))
                {
                    if (connection != null)
                    {
                        connection.Open();
                        using (OdbcConnEx odbcConnEx = new OdbcConnEx(connection))
                        {
                            try
                            {
                                odbcConnEx.BeginTraction();
                                //插入出库数据
                                odbcConnEx.commandText = "insert into bd_storezzl_tmp (warehousecode,ownercode,erp_warehouseid,invcode,dt_b,dt_e,dtcnt,outnum,stock_b,stock_e,stock_average,rate) select '" + p_warehousecode + "',b.erp_corp,b.erp_warehouseid,invcode,'" + p_dt_b + "','" + p_dt_e + "',DATEDIFF(day, CONVERT(varchar(10),'" + p_dt_b + "',120),CONVERT(varchar(10),'" + p_dt_e + "',120))+1,SUM(realnum),0,0,0,0 from so_final_h a,so_final_b b where  a.billcode = b.billcode and billdate >= '" + p_dt_b + "'  and billdate <='" + p_dt_e + "' and warehousecode ='" + p_warehousecode + "' " + ownercode1 + " group by b.erp_corp,b.erp_warehouseid,invcode";
                                odbcConnEx.ExecuteScalar();
                                //插入出库数据(备份单据)
                                odbcConnEx.commandText = "insert into bd_storezzl_tmp (warehousecode,ownercode,erp_warehouseid,invcode,dt_b,dt_e,dtcnt,outnum,stock_b,stock_e,stock_average,rate) select '" + p_warehousecode + "',b.erp_corp,b.erp_warehouseid,invcode,'" + p_dt_b + "','" + p_dt_e + "',DATEDIFF(day, CONVERT(varchar(10),'" + p_dt_b + "',120),CONVERT(varchar(10),'" + p_dt_e + "',120))+1,SUM(realnum),0,0,0,0 from so_final_h_backup a,so_final_b_backup b where  a.billcode = b.billcode and billdate >= '" + p_dt_b + "'  and billdate <='" + p_dt_e + "' and warehousecode ='" + p_warehousecode + "' " + ownercode1 + " group by b.erp_corp,b.erp_warehouseid,invcode";
                                odbcConnEx.ExecuteScalar();
                                //插入库存
                                odbcConnEx.commandText = "insert into bd_storezzl_tmp (warehousecode,ownercode,erp_warehouseid,invcode,dt_b,dt_e,dtcnt,outnum,stock_b,stock_e,stock_average,rate) select '" + p_warehousecode + "',b.erp_corp,b.erp_warehouseid,invcode,'" + p_dt_b + "','" + p_dt_e + "',DATEDIFF(day, CONVERT(varchar(10),'" + p_dt_b + "',120),CONVERT(varchar(10),'" + p_dt_e + "',120))+1,0,0,0,isnull(sum(num),0),0 from  wh_stock_everyday a,bd_erpstoretoarea b where a.warehousecode = b.warehousecode and a.areacode =b.areacode  and a.ownercode =b.erp_corp and hzdate >='" + p_dt_b + "' and hzdate<='" + p_dt_e + "' and a.warehousecode ='" + p_warehousecode + "' "+ownercode+" group by b.erp_corp,b.erp_warehouseid,invcode";
                                odbcConnEx.ExecuteScalar();
                                // Grouping merges the three kinds of rows, so each owner, ERP
                                // warehouse and item gets total outbound and total stock-days. An
                                // item with stock but no outbound gets outnum 0, and one with
                                // outbound but no stock gets 0 stock.
                                odbcConnEx.commandText = "insert into bd_storezzl (warehousecode,ownercode,erp_warehouseid,invcode,dt_b,dt_e,dtcnt,outnum,stock_average,rate,hzdate,hztime,hzman) select warehousecode,ownercode,erp_warehouseid,invcode,dt_b,dt_e,dtcnt,sum(outnum),sum(stock_average),rate,convert(varchar(10),getdate(),120),convert(varchar(10),getdate(),8),'" + doman + "' from bd_storezzl_tmp group by warehousecode,ownercode,erp_warehouseid,invcode,dt_b,dt_e,dtcnt,rate";
                                odbcConnEx.ExecuteScalar();
                                // Turns the stock-day total into an average. Example: a 30-day
                                // range whose daily stock sums to 3000 gives stock_average 100.
                                odbcConnEx.commandText = "update bd_storezzl set stock_average = stock_average/dtcnt where warehousecode ='" + p_warehousecode + "' and dt_b = '" + p_dt_b + "' and dt_e ='" + p_dt_e + "' " + ownercode;
                                odbcConnEx.ExecuteScalar();
                                // Turnover is outbound divided by average stock, rounded to two
                                // places, or 0 when there was no stock. Continuing the example,
                                // outnum 250 gives rate 2.5.
                                odbcConnEx.commandText = "update bd_storezzl set rate =(case when stock_average>0 then cast(round(outnum/stock_average,2) as float) else 0 end) where dt_b = '" + p_dt_b + "' and dt_e ='" + p_dt_e + "' " + ownercode;
                                odbcConnEx.ExecuteScalar();

                                odbcConnEx.Commit(); 
                            }
                            catch (Exception ex)
                            {
                                // A failure before the commit releases the lock, closes the
                                // connection, logs and returns "1".
                                SetLock(p_warehousecode, false, DBNo);
                                connection.Close();
                                returnSingle[0] = "1";
                                returnSingle[1] = "汇总失败";
                                InLog("汇总失败,抛出异常", getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, "", DBNo);
                                return returnSingle;
                            }
                        }
                    }
                }
                // After the commit, the lock release result only changes the message, never the
                // "0" status.
                string[] results1 = SetLock(p_warehousecode, false, DBNo);
                if (results1[0] == "0")
                {
                    returnSingle[0] = "0"; returnSingle[1] = "汇总成功";
                }
                else
                {
                    returnSingle[0] = "0"; returnSingle[1] = "汇总成功,但回改Lock信息发生错误:" + results1[1];
                }

            }
            catch (Exception emp)
            {
                SetLock(p_warehousecode, false, DBNo);
                returnSingle[0] = "1";
                returnSingle[1] = "汇总失败";
                InLog("汇总失败,抛出异常", getErrorRowNow(emp.StackTrace, FileName) + "\r\n 错误信息:" + emp.Message, "", DBNo);
            }
            return returnSingle;
        }
        #endregion
        #region 获取费用系数
        /// <summary>
        /// Looks up the active contract line (header flag '1') for an owner with matching category,
        /// basis, expense and item. On a match it returns ["0", fixednum, rate, contract code] from
        /// the first row. On no match or a query error it rolls back the caller's transaction,
        /// closes the caller's connection and releases the warehouse lock, then returns ["1",
        /// message plus SQL], so callers only pass that result on. warehousecode is used only for
        /// the lock release.
        /// </summary>
        public string[] GetRate(string warehousecode, string ownercode, string categorycode, string basiscode, string Expensecode, string itemcode, string msg,OdbcConnEx odbcConnEx,  OdbcConnection connection, string DBNo)
        {
            string[] info=new string[4];
            // The query runs through _QueryData with DBNo, not on the caller's transaction. When
            // several active contracts match, the first row returned is used, and no order is
            // given.
            string SQL = "select b.fixednum,b.rate,a.Contractcode from  bd_owner_contract_h a,bd_owner_contract_b b where a.Contractcode = b.Contractcode and a.ownercode = '" + ownercode + "' and a.flag  = '1' and categorycode = '" + categorycode + "' and basiscode = '" + basiscode + "' and expensecode = '" + Expensecode + "' and itemcode = '" + itemcode + "'";
            string[,] fixnum = _WMSService._QueryData(SQL, DBNo);
            if (fixnum[0, 0] == "0")
            {
                info[0] = "0";
                info[1] = fixnum[1, 0];
                info[2] = fixnum[1, 1];
                info[3] = fixnum[1, 2];
            }
            else if (fixnum[0, 0] == "1")
            {
                // Cleanup happens here, inside the lookup, so a caller that returns this result at
                // once leaves no open transaction or held lock behind.
                odbcConnEx.Rollback();
                connection.Close();
                SetLock(warehousecode, false, DBNo);
                info[0] = "1";
                info[1] = msg + "\r\n" + SQL;
            }
            else if (fixnum[0, 0] == "-1")
            {
                odbcConnEx.Rollback();
                connection.Close();
                SetLock(warehousecode, false, DBNo);
                info[0] = "1";
                info[1] = "汇总出错" + SQL;
            }
            return info;
        }
        #endregion

        #region 标准仓储费用汇总

        #region 单库汇总
        /// <summary>
        /// 单库仓储费汇总方法
        /// 按合同计费规则汇总指定期间的订单业务费用及存储费用，生成结算单
        /// 1.先按单据类型对应的费用项取非阶梯费用，再取阶梯费用；
        /// 2.再按存储取数语句汇总存储费用（费用类型01）；
        /// 3.配送费按配送区域进行归类。
        /// </summary>
        /// <param name="p_warehousecode"></param>
        /// <param name="p_ownercode"></param>
        /// <param name="p_contractcode"></param>
        /// <param name="p_yr"></param>
        /// <param name="p_mth"></param>
        /// <param name="p_BDate"></param>
        /// <param name="p_EDate"></param>
        /// <param name="userID"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] DoHZ_Standard(string p_warehousecode, string p_ownercode, string p_contractcode, string p_yr, string p_mth, string p_BDate, string p_EDate, string userID, string DBNo)
        {
            // Builds a settlement for one owner and contract over Bdate to Edate. Configured SQL
            // templates extract rows into bd_FeeInfo_Detail; each order type is priced against the
            // contract lines, tiered lines by per-bill total, and stock rows by expense 01 lines.
            // The priced rows in bd_owner_perdaytotal are then totalled into bd_owner_extotal and
            // a header in bd_owner_extotal_h under a new fee code.
            _DBNo = DBNo;
            string[] returnSingle = new string[2];

            string SQL = string.Empty;
            string Islock = "N";
            string adjustmonth = p_yr;//调整期月
            string adjustyear = p_mth;//调整期年
            // The dates and the owner are escaped here because they are substituted into the
            // configured templates and spliced into the SQL below.
            string Bdate = SqlEscape(p_BDate);//开始日期
            string Edate = SqlEscape(p_EDate);//截止日期
            p_ownercode = SqlEscape(p_ownercode);
            lockNum = "20";
            try
            {
                if (p_warehousecode == string.Empty)
                {
                    returnSingle[0] = "1"; returnSingle[1] = "仓库号不能为空";
                    return returnSingle;
                }
                SQL = "select status from sm_hzlock where lockcode ='" + lockNum + "' and warehousecode ='" + p_warehousecode + "'";
                string[,] infos = _WMSService._QueryData(SQL, DBNo);
                if (infos[0, 0] == "1")
                {
                    returnSingle[0] = "1";
                    returnSingle[1] = "缺少费用的汇总控制状态sm_hzlock--20,请检查";
                    return returnSingle;
                }
                else if (infos[0, 0] == "-1")
                {
                    // Unlike DoHZ, a lock-query error here returns "-1" with a generic message,
                    // and the driver message and SQL go to the log under userID.
                    returnSingle[0] = "-1"; returnSingle[1] = "汇总失败";
                    InLog("查询费用的汇总控制状态出错", "错误信息:"+infos[0, 1]+"\r\nsql语句:"+SQL, userID, DBNo);
                    return returnSingle;
                }

                Islock = infos[1, 0];
                if (Islock == "Y")
                {
                    returnSingle[0] = "2"; returnSingle[1] = "后台正在汇总。。。。。。。。。";
                    return returnSingle;
                }
                string[] results = SetLock(p_warehousecode, true, DBNo);
                if (results[0] != "0")
                {
                    return results;
                }
                #region 获取标准模式策略参数

                // Strategy values are read per warehouse. An empty 096 defaults to "1": zero-price
                // contract lines are then dropped in GetHashTableValue_Contract, and zero-money
                // rows are deleted before the totals.
                sm_StrategyInfo= _WMSService.GetSm_StrategyInfo(p_warehousecode,  DBNo);
                string cl096 = _pf.GetDictionaryValue(sm_StrategyInfo,"096");//容错入费标准 参数090、096 自动入费时，0表示有下限按下限取费 1表示有下限按0取费
                if (cl096.Trim().Length == 0)
                {
                    cl096 = "1";
                }
                // An empty 097 defaults to "1", meaning no backup. Only "0" turns the backup of
                // the extracted rows on.
                string checkShowData=_pf.GetDictionaryValue(sm_StrategyInfo, "097");//存储存在异常账单的情况时是否备份之前的账单作为查看使用  0为是，1为否 ，默认为1
                if (checkShowData.Trim().Length == 0)
                {
                    checkShowData = "1";
                }
                #endregion
                string bakBillSql = string.Empty;
                // With backup on, CopyData_SameTable supplies a statement that copies
                // bd_FeeInfo_Detail into bd_FeeInfo_Detail_backup. Status "A" means the statement
                // is in slot 1; anything else aborts with that result after releasing the lock.
                // The statement runs later, each time just before the table is truncated.
                if (checkShowData == "0")
                {
                    Tools.DBTools _td = new Tools.DBTools();
                    string[] bakReturnValue=_td.CopyData_SameTable("bd_FeeInfo_Detail", "bd_FeeInfo_Detail_backup", userID, DBNo, false);
                    if(bakReturnValue[0]=="A")
                    {
                        bakBillSql = bakReturnValue[1];
                    }
                    else
                    {
                        SetLock(p_warehousecode, false, DBNo);
                        return bakReturnValue;
                    }
                }

                #region 生成汇总账单前，先检测待汇总月份是否已存在审核的账单，如果存在，则不允许操作

                string feecode = string.Empty;
                // Looks at the bill header for the owner, year and month. An approved header ("Y")
                // stops the run, and an unapproved one supplies the fee code whose old rows are
                // deleted below. Only the first matching header is inspected.
                SQL = "select feecode,isnull(checkflag,'N') from bd_owner_extotal_h where warehousecode='" + p_warehousecode + "' and ownercode='" + p_ownercode + "' and yr='" + p_yr + "' and mth='"+p_mth+"' ";
                string[,] feeRes = _WMSService._QueryData(SQL, DBNo);
                if (feeRes[0, 0] == "0")
                {
                    if (feeRes[1, 1] == "Y")
                    {
                        SetLock(p_warehousecode, false, DBNo);
                        returnSingle[0] = "1";
                        returnSingle[1] = "该月份该货主存在已审核的账单,请检查";
                        return returnSingle;
                    }
                    else
                    {
                        feecode = feeRes[1, 0];
                    }
                }
                else if(feeRes[0, 0] == "-1")
                {
                    SetLock(p_warehousecode, false, DBNo);
                    returnSingle[0] = "1";
                    InLog("校验账单", "错误信息:" + feeRes[0, 1] + "\r\nsql语句:" + SQL, userID, DBNo);
                    returnSingle[1] = "校验账单信息出错,请重试";
                    return returnSingle;
                }

                #endregion

                #region 初始化单号
                //读取汇总changed 的单号
                string p_ordercode = string.Empty;
                // A new fee code is generated even when an unapproved bill exists, so a re-run
                // replaces the old bill under a new code rather than reusing the old one.
                string[] returnValue = GetOrdercode(p_warehousecode, DBNo);
                if (returnValue[0] == "0")
                {
                    p_ordercode = returnValue[1];
                }
                else
                {
                    SetLock(p_warehousecode, false, DBNo);
                    // A code failure returns "-1" and logs GetOrdercode's message together with
                    // the last SQL text assigned above.
                    returnSingle[0] = "-1";
                    returnSingle[1] = "汇总失败";
                    InLog("获取最大结算单号失败", "错误信息:" + returnValue[1] + "\r\nsql语句:" + SQL, userID, DBNo);
                    return returnSingle;
                }
                #endregion
                using (OdbcConnection connection = _WMSService.OpenConnection(_DBNo))
                {
                    if (connection != null)
                    {
                        // None of the statements below begin a transaction; the commit and
                        // rollback calls apply to this OdbcConnEx.
                        connection.Open();
                        using (OdbcConnEx odbcConnEx = new OdbcConnEx(connection))
                        {
                            try
                            {
                                #region 清理历史待确认数据 且清理业务中间数据
                                // Old bill lines, the header and the priced rows are removed by
                                // the previous fee code, and the extraction table is truncated.
                                // With no earlier bill nothing is cleared here, and the table is
                                // relied on to be empty after the truncate at the end of the last
                                // run.
                                if(feecode !=string.Empty)
                                {
                                    //删除已汇总的数据
                                    odbcConnEx.commandText = "delete from bd_owner_extotal where feecode='" + feecode + "'";
                                    odbcConnEx.ExecuteScalar();
                                    odbcConnEx.commandText = "delete from bd_owner_extotal_h where feecode='" + feecode + "'";
                                    odbcConnEx.ExecuteScalar();
                                    odbcConnEx.commandText = "delete from bd_owner_perdaytotal where JSOrderCode    ='" + feecode + "'";
                                    odbcConnEx.ExecuteScalar();
                                    odbcConnEx.commandText = "truncate table bd_FeeInfo_Detail";
                                    odbcConnEx.ExecuteScalar();
                                }
                               
                                
                                #endregion

                                #region 主体逻辑
                                // isHasJF becomes false when the business templates produce no
                                // rows. Together with the stock step, it decides whether there is
                                // anything to bill.
                                bool isHasJF = true;//是否抽取到订单业务数据
                                // This is the column list every template must match: the template
                                // text is appended after it, so the template has to be a SELECT
                                // returning these 24 columns in this order.
                                string normJF = "insert into bd_FeeInfo_Detail(JSOrderCode,warehousecode,ownercode,ordercode,billcode,billdate,ordertype,billtype,Catolorycode_Fee,invcode,expirydate,producedate,producenum,producenum_in,producenum_pro,producenum_supplier,num,packnum,weight,volume,final_bid,deliveryarea,IsDelivery,custcode)";
                                bool hasOperationSql = true;//是否配置了订单计费取数语句
                                // Loads every line of the contract. FeeColumn is the expression
                                // dbo.getFeeColumn returns for the basis code. It is later spliced
                                // into SQL as a factor of num, so it must be valid SQL against
                                // bd_FeeInfo_Detail.
                                SQL = "select expensecode,basiscode,itemcode,rate,categoryCode,Upper,feetype,level,fixednum,deliveryarea,dbo.getFeeColumn(basiscode) as FeeColumn,IsLevel from bd_owner_contract_b where Contractcode='" + p_contractcode + "'";
                                List<Hashtable> feeItemList = odbcConnEx.QueryData(SQL);
                                // QueryData returns null on failure and an empty list when there
                                // are no rows. Both end the run, but only the failure is logged.
                                if (feeItemList == null)//合同详情失败
                                {
                                    odbcConnEx.Rollback();
                                    connection.Close();
                                    SetLock(p_warehousecode, false, DBNo);
                                    returnSingle[0] = "1";
                                    InLog("汇总账单失败", "获取货主" + p_ownercode + "的计费合同失败\r\nsql语句:" + SQL, userID, DBNo);
                                    returnSingle[1] = "汇总账单失败";
                                    return returnSingle;
                                }

                                
                                if (feeItemList.Count<=0)
                                {
                                    odbcConnEx.Rollback();
                                    connection.Close();
                                    SetLock(p_warehousecode, false, DBNo);
                                    returnSingle[0] = "1";
                                    returnSingle[1] = "未获取到合同【"+p_contractcode+"】的计费规则明细，请检查合同信息";
                                    return returnSingle;
                                }
                                // IsStock '0' templates extract business rows. When none are
                                // configured, hasOperationSql is set to false, and the stock step
                                // decides whether that is fatal.
                                SQL = "select sqlstr from bd_GetOperationSql where IsStock='0' and isflag='Y'";
                                List<Hashtable> fyItemList = odbcConnEx.QueryData(SQL);
                                if (fyItemList == null)
                                {
                                    odbcConnEx.Rollback();
                                    connection.Close();
                                    SetLock(p_warehousecode, false, DBNo);
                                    returnSingle[0] = "1";
                                    InLog("汇总账单失败", "查询计费取数语句失败\r\nsql语句:" + SQL, userID, DBNo);
                                    returnSingle[1] = "汇总账单失败";
                                    return returnSingle;
                                }
                                else if (fyItemList.Count <= 0)
                                {
                                    hasOperationSql = false;
                                }
                                else
                                {
                                    //取费用
                                    foreach (Hashtable ht in fyItemList)
                                    {
                                        // A blank template is treated as a configuration error and
                                        // rolls back the whole run.
                                        string cl_feeCommand = _pf.IfNull(ht["sqlstr"]);
                                        if (cl_feeCommand == string.Empty)
                                        {
                                            odbcConnEx.Rollback();
                                            connection.Close();
                                            SetLock(p_warehousecode, false, DBNo);
                                            returnSingle[0] = "1";
                                            InLog("汇总账单失败", "配置计费取数语句异常，请检查配置\r\nsql语句:" + SQL, userID, DBNo);
                                            returnSingle[1] = "汇总账单失败";
                                            return returnSingle;
                                        }
                                        // Placeholders are plain text replacements. Every
                                        // extracted row therefore carries this run's fee code in
                                        // JSOrderCode, which later filters tie back to this run.
                                        cl_feeCommand = cl_feeCommand.Replace("$BDate$", Bdate).Replace("$EDate$", Edate).Replace("$JSOrderCode$", p_ordercode).Replace("$ownercode$", p_ownercode);
                                        SQL = normJF + cl_feeCommand;
                                        odbcConnEx.commandText = SQL;
                                        odbcConnEx.ExecuteScalar();
                                    }

                                   
                                    // Checks whether any row was extracted for this fee code. An
                                    // empty result sets isHasJF false instead of failing.
                                    SQL = "select top  1 id from bd_FeeInfo_Detail where JSordercode='" + p_ordercode + "'";
                                    List<Hashtable> easyCount = odbcConnEx.QueryData(SQL);
                                    if (easyCount == null)
                                    {
                                        odbcConnEx.Rollback();
                                        connection.Close();
                                        SetLock(p_warehousecode, false, DBNo);
                                        returnSingle[0] = "1";
                                        InLog("汇总账单失败", "检测是否抽取到业务数据失败\r\nsql语句:" + SQL, userID, DBNo);
                                        returnSingle[1] = "汇总账单失败";
                                        return returnSingle;
                                    }
                                    else if (easyCount.Count > 0)
                                    {
                                        //检测该货主待汇总的出入库业务数据中是否存在未维护计费类别的订单，如果存在，则提示，反之则可继续进行入费操作
                                        SQL = "select distinct invcode from bd_FeeInfo_Detail where isnull(Catolorycode_Fee,'')=''";
                                        List<Hashtable> outCount = odbcConnEx.QueryData(SQL);
                                        if (outCount == null)
                                        {
                                            odbcConnEx.Rollback();
                                            connection.Close();
                                            SetLock(p_warehousecode, false, DBNo);
                                            returnSingle[0] = "1";
                                            InLog("汇总账单失败", "检测订单计费的已抽取数据中是否有未维护计费类别的商品\r\nsql语句:" + SQL, userID, DBNo);
                                            returnSingle[1] = "汇总账单失败";
                                            return returnSingle;
                                        }
                                        else if (outCount.Count > 0)
                                        {
                                            odbcConnEx.Rollback();
                                            connection.Close();
                                            SetLock(p_warehousecode, false, DBNo);
                                            returnSingle[0] = "1";
                                            returnSingle[1] = "待汇总业务数据中存在未维护计费类别的商品，请检查";
                                            return returnSingle;
                                        }
                                        // Maps each pair of order type and bill type to an expense
                                        // code and fee item. Pairs whose fee item has no contract
                                        // line are skipped by the continue below.
                                        SQL = "select ordertype,billtype,ExpenseCode,FeeItem from bd_OrderTypeToFeeItem";
                                        List<Hashtable> feeTypeToFeeItemTB = odbcConnEx.QueryData(SQL);
                                        if (feeTypeToFeeItemTB == null)
                                        {
                                            odbcConnEx.Rollback();
                                            connection.Close();
                                            SetLock(p_warehousecode, false, DBNo);
                                            returnSingle[0] = "1";
                                            InLog("汇总账单失败", "获取单据类型对应的的费用项失败\r\nsql语句:" + SQL, userID, DBNo);
                                            returnSingle[1] = "汇总账单失败";
                                            return returnSingle;
                                        }
                                        else if (feeTypeToFeeItemTB.Count <= 0)
                                        {
                                            odbcConnEx.Rollback();
                                            connection.Close();
                                            SetLock(p_warehousecode, false, DBNo);
                                            returnSingle[0] = "1";
                                            InLog("汇总账单失败", "系统尚未配置单据类型对应的费用项，请先配置\r\nsql语句:" + SQL, userID, DBNo);
                                            returnSingle[1] = "汇总账单失败";
                                            return returnSingle;
                                        }
                                        foreach (Hashtable ht1 in feeTypeToFeeItemTB )
                                        {
                                            string tabOrderType = _pf.IfNull(ht1["ordertype"]);
                                            string tabBillType = _pf.IfNull(ht1["billtype"]);
                                            string tabExpenseCode = _pf.IfNull(ht1["ExpenseCode"]);
                                            string tabFeeItem = _pf.IfNull(ht1["FeeItem"]); 
                                            string en_supWhere = string.Empty;
                                            // Narrows the contract to lines for this expense and
                                            // fee item. With 096 at "1", lines with rate 0 are
                                            // already gone, so a fee item priced only at 0 is
                                            // skipped entirely.
                                            List<ContractClass> tb = GetHashTableValue_Contract(feeItemList, tabExpenseCode, tabFeeItem, "", cl096);//从合同计费规则中把标准仓储相关的费用项及计费规则根据计费类型区分出来填充新表供循环调用
                                            if (tb.Count <= 0)
                                            {
                                                continue;
                                            }

                                            #region 配送费：检查客户是否维护了配送区域
                                            // Expense 03 with item 04 is the delivery case. Every
                                            // delivered row needs a delivery area, and the extra
                                            // filter limits pricing to rows with IsDelivery 'Y'.
                                            if (tabExpenseCode == "03" && tabFeeItem == "04")
                                            {
                                               
                                                SQL = "select distinct dbo.getcustomername(custcode) as custname,custcode from bd_FeeInfo_Detail where isnull(deliveryarea,'')='' and IsDelivery='Y'";
                                                List<Hashtable> nullarea = odbcConnEx.QueryData(SQL);
                                                if (nullarea == null)
                                                {
                                                    odbcConnEx.Rollback();
                                                    connection.Close();
                                                    SetLock(p_warehousecode, false, DBNo);
                                                    returnSingle[0] = "1";
                                                    InLog("汇总账单失败", "获取单据类型对应的的费用项失败\r\nsql语句:" + SQL, userID, DBNo);
                                                    returnSingle[1] = "汇总账单失败";
                                                    return returnSingle;
                                                }
                                                else if (nullarea.Count > 0)
                                                {
                                                    string custname = string.Empty;
                                                    foreach (Hashtable ht2 in nullarea)
                                                    {
                                                        // Customer names are collected one per line into the
                                                        // failure message, so the user sees every customer
                                                        // that still lacks an area.
                                                        custname = custname + _pf.IfNull(ht2["custname"]) + "\r\n";
                                                    }
                                                    odbcConnEx.Rollback();
                                                    connection.Close();
                                                    SetLock(p_warehousecode, false, DBNo);
                                                    returnSingle[0] = "1";
                                                    returnSingle[1] = "汇总账单失败,以下客户未维护配送区域" + custname + "\r\n请维护后重试";
                                                    return returnSingle;
                                                }
                                                en_supWhere += " and isdelivery='Y'";

                                            }
                                            #endregion
                                            #region 1.先取非业务费用（非业务费用不存在阶梯的情况）

                                            // Non-tiered lines are those with IsLevel "0". The
                                            // empty category and area arguments act as wildcards
                                            // in GetLevelItemList_ContractList.
                                            List<ContractClass> levelTemplet = GetLevelItemList_ContractList(tb, tabExpenseCode, tabFeeItem, "", "", "0", "");
                                            foreach (ContractClass temp in levelTemplet)
                                            {
                                                string s_catColumn = string.Empty;
                                                // A line with a category prices only that category.
                                                // A line without one acts as a catch-all for
                                                // categories not named by any line of this fee item.
                                                // Example: lines for A, B and one blank give the
                                                // blank line the filter not in('A','B'). The names
                                                // come from every line in tb, tiered or not.
                                                if (temp.categoryCode != string.Empty)
                                                {
                                                    s_catColumn += " and catolorycode_fee='" + temp.categoryCode + "'";
                                                }
                                                else
                                                {
                                                    string s_catCode = GetInfoList_Contract(tb, "categoryCode");
                                                    if (s_catCode != string.Empty)
                                                    {
                                                        s_catColumn += " and catolorycode_fee not in('" + s_catCode.Replace(",", "','") + "')";
                                                    }
                                                }


                                                #region 配送费按配送区域归类

                                                // Delivery areas follow the same rule as categories:
                                                // a named area prices only itself, and a blank area
                                                // prices the areas no other line names.
                                                if (tabExpenseCode == "03" && tabFeeItem == "04")
                                                {
                                                    //查询计费明细中指定配送区域，如果计费规则针对指定配送区域，则需要计入指定配送区域
                                                    if (temp.deliveryarea != string.Empty)
                                                    {
                                                        s_catColumn += " and deliveryarea='" + temp.deliveryarea + "'";
                                                    }
                                                    else
                                                    {
                                                        string s_catCode = GetInfoList_Contract(tb, "deliveryarea");
                                                        if (s_catCode != string.Empty)
                                                        {
                                                            s_catColumn += " and deliveryarea not in('" + s_catCode.Replace(",", "','") + "')";
                                                        }
                                                    }
                                                }
                                                #endregion

                                                // Each matching row becomes one priced row. Its
                                                // quantity is FeeColumn*num and its money is that
                                                // quantity times rate. Example: if FeeColumn
                                                // evaluates to 2 on a row with num 12 at rate 1.5,
                                                // quantity is 24 and money 36. Level and Upper are
                                                // written null.
                                                SQL = "insert into bd_owner_perdaytotal(  hdate,warehousecode,ownercode,Contractcode,Expensecode,itemcode,basiscode,num,yr,mth,dt,Catolorycode,ordercode,billcode,invcode,producenum,expirydate,producedate,producenum_in,producenum_pro,producenum_supplier,feetype,fixednum,rate,money,billbid,deliveryarea,JSOrderCode,billname,IsLevel,Level,Upper,LevelType) select dbo.getdatetime('date'),warehousecode,ownercode,'" + p_contractcode + "','" + tabExpenseCode + "','" + tabFeeItem + "','" + temp.basiscode + "'," + temp.FeeColumn + "*num," + p_yr + "," + p_mth + ",billdate,Catolorycode_fee,ordercode,billcode,invcode,producenum,expirydate,producedate,producenum_in,producenum_pro,producenum_supplier,'" + temp.feetype + "'," + temp.fixednum + "," + temp.rate + "," + temp.FeeColumn + "*num*" + temp.rate + ",final_bid,'" + temp.deliveryarea + "',JSOrderCode,dbo.GetbillName(billtype,ordertype),'"+temp.IsLevel+"',null,null,'"+temp.LevelType+"'  from bd_FeeInfo_Detail where JSOrderCode='" + p_ordercode + "' and ordertype='" + tabOrderType + "' and billtype='" + tabBillType + "'" + s_catColumn + en_supWhere;
                                                odbcConnEx.commandText = SQL;
                                                odbcConnEx.ExecuteScalar();
                                            }
                                            #endregion

                                            #region 2.获取业务费用（除开普通费用外，有可能存在阶梯的情况）
                                            
                                            //2.1先检测当前级别的费用是否存在阶梯费用了
                                            Dictionary<string, LevelContractInfo> IsLevellist = GetIsLevelList(tb);
                                            // Each distinct tier key is visited once.
                                            // GetLevelItemList_ContractList then returns every
                                            // tier line of that key, one per band, for the loop
                                            // below.
                                            foreach (LevelContractInfo temp in IsLevellist.Values)
                                            {
                                                List<ContractClass> levelTemplet1 = GetLevelItemList_ContractList(tb, tabExpenseCode, tabFeeItem, temp.categoryCode, temp.deliveryarea, temp.IsLevel, temp.LevelType);
                                              
                                                foreach (ContractClass temp1 in levelTemplet1)
                                                {
                                                    string s_catColumn = string.Empty;
                                                
                                                    if (temp1.categoryCode != string.Empty)
                                                    {
                                                        s_catColumn += " and catolorycode_fee='" + temp1.categoryCode + "'";
                                                    }
                                                    else
                                                    {
                                                        string s_catCode = GetInfoList_Contract(tb, "categoryCode");
                                                        if (s_catCode != string.Empty)
                                                        {
                                                            s_catColumn += " and catolorycode_fee not in('" + s_catCode.Replace(",", "','") + "')";
                                                        }
                                                    }
                                                    if (tabExpenseCode == "03" && tabFeeItem == "04")
                                                    {
                                                        //查询计费明细中指定配送区域，如果计费规则针对指定配送区域，则需要计入指定配送区域
                                                        if (temp1.deliveryarea != string.Empty)
                                                        {
                                                            s_catColumn += " and deliveryarea='" + temp1.deliveryarea + "'";
                                                        }
                                                        else
                                                        {
                                                            string s_catCode = GetInfoList_Contract(tb, "deliveryarea");
                                                            if (s_catCode != string.Empty)
                                                            {
                                                                s_catColumn += " and deliveryarea not in('" + s_catCode.Replace(",", "','") + "')";
                                                            }
                                                        }
                                                    }
                                                    // Selects the bills whose total quantity, over all
                                                    // their rows of this order type and bill type plus
                                                    // the delivery filter, lies in this tier's band:
                                                    // above level, up to and including Upper. Example:
                                                    // with bands (0,100] and (100,500], a bill totalling
                                                    // 80 is priced in the first, one of 150 in the
                                                    // second, and one of 600 in neither. A blank Upper
                                                    // became 0 and matches no bill.
                                                    SQL = " select billcode,sum("+temp1.FeeColumn+"*num) as sumnum from bd_FeeInfo_Detail where JSOrderCode='" + p_ordercode + "' and ordertype='" + tabOrderType + "' and billtype='" + tabBillType + "'" + en_supWhere + " group by billcode having sum(" + temp1.FeeColumn + "*num) > " + temp1.level + " and sum(" + temp1.FeeColumn + "*num) <= " + temp1.Upper;
                                                    List<Hashtable> levelItemValueTB = odbcConnEx.QueryData(SQL);
                                                    if (levelItemValueTB == null)
                                                    {
                                                        odbcConnEx.Rollback();
                                                        connection.Close();
                                                        SetLock(p_warehousecode, false, DBNo);
                                                        returnSingle[0] = "1";
                                                        InLog("汇总账单失败", "阶梯类型：1-普通阶梯（按每张最终单据的总量计算）；获取业务单据列表及每单合计业务量\r\nsql语句:" + SQL, userID, DBNo);
                                                        returnSingle[1] = "汇总账单失败";
                                                        return returnSingle;
                                                    }
                                                    string s_billcodes = string.Empty;//合计业务量在本级阶梯内的单据
                                                    foreach (Hashtable ht2 in levelItemValueTB)
                                                    {
                                                        // Each bill code is escaped and quoted into an
                                                        // in-list, and Substring(1) in the insert drops the
                                                        // leading comma.
                                                        s_billcodes += ",'" + SqlEscape(_pf.IfNull(ht2["billcode"])) + "'";
                                                    }
                                                    if (s_billcodes == string.Empty)
                                                    {
                                                        // No bill falls in this band, so the next tier line
                                                        // is tried without an insert.
                                                        continue;
                                                    }

                                                    // Every matching row of the chosen bills is priced
                                                    // at this tier's rate, not only the quantity above
                                                    // level. The band limits are stored in Level and
                                                    // Upper.
                                                    SQL = "insert into bd_owner_perdaytotal(  hdate,warehousecode,ownercode,Contractcode,Expensecode,itemcode,basiscode,num,yr,mth,dt,Catolorycode,ordercode,billcode,invcode,producenum,expirydate,producedate,producenum_in,producenum_pro,producenum_supplier,feetype,fixednum,rate,money,billbid,deliveryarea,JSOrderCode,billname,IsLevel,Level,Upper,LevelType) select dbo.getdatetime('date'),warehousecode,ownercode,'" + p_contractcode + "','" + tabExpenseCode + "','" + tabFeeItem + "','" + temp1.basiscode + "'," + temp1.FeeColumn + "*num," + p_yr + "," + p_mth + ",billdate,Catolorycode_fee,ordercode,billcode,invcode,producenum,expirydate,producedate,producenum_in,producenum_pro,producenum_supplier,'" + temp1.feetype + "'," + temp1.fixednum + "," + temp1.rate + "," + temp1.FeeColumn + "*num*" + temp1.rate + ",final_bid,'" + temp1.deliveryarea + "',JSOrderCode,dbo.GetbillName(billtype,ordertype),'" + temp1.IsLevel + "'," + temp1.level + "," + temp1.Upper + ",'" + temp1.LevelType + "'  from bd_FeeInfo_Detail where JSOrderCode='" + p_ordercode + "' and ordertype='" + tabOrderType + "' and billtype='" + tabBillType + "'" + s_catColumn + en_supWhere + " and billcode in(" + s_billcodes.Substring(1) + ")";
                                                    odbcConnEx.commandText = SQL;
                                                    odbcConnEx.ExecuteScalar();
                                                }
                                            }
                                            #endregion
                                        }
                                      
                                    }
                                    else
                                    {
                                        isHasJF = false;
                                    }
                                }
                                #endregion

                                // IsStock '1' templates extract stock rows. When there are none,
                                // the run fails only if there were no business templates either.
                                SQL = "select sqlstr from bd_GetOperationSql where IsStock='1' and isflag='Y'";
                                fyItemList = odbcConnEx.QueryData(SQL);
                                if (fyItemList == null)
                                {
                                    odbcConnEx.Rollback();
                                    connection.Close();
                                    SetLock(p_warehousecode, false, DBNo);
                                    returnSingle[0] = "1";
                                    InLog("汇总账单失败", "查询计费取数语句失败\r\nsql语句:" + SQL, userID, DBNo);
                                    returnSingle[1] = "汇总账单失败";
                                    return returnSingle;
                                }
                                else if (fyItemList.Count <= 0)
                                {
                                    if (hasOperationSql)
                                    {
                                        hasOperationSql = false;
                                    }
                                    else
                                    {
                                        odbcConnEx.Rollback();
                                        connection.Close();
                                        SetLock(p_warehousecode, false, DBNo);
                                        returnSingle[0] = "1";
                                        InLog("汇总账单失败", "系统尚未配置计费取数语句，请先配置\r\nsql语句:" + SQL, userID, DBNo);
                                        returnSingle[1] = "汇总账单失败";
                                        return returnSingle;
                                    }
                                }
                                else
                                {
                                    //备份待汇总账单
                                    if (bakBillSql != string.Empty)
                                    {
                                        // Backs up the business rows before the truncate, because
                                        // the stock rows reuse bd_FeeInfo_Detail under the same
                                        // fee code.
                                        SQL = bakBillSql;
                                        odbcConnEx.commandText = SQL;
                                        odbcConnEx.ExecuteScalar();
                                        

                                    }
                                    //清理费用中间表值
                                    SQL = "truncate table bd_FeeInfo_Detail";
                                    odbcConnEx.commandText = SQL;
                                    odbcConnEx.ExecuteScalar();

                                    #region 取存储预计费用
                                    //取费用
                                    foreach (Hashtable ht in fyItemList)
                                    {
                                        string cl_feeCommand = _pf.IfNull(ht["sqlstr"]);
                                        if (cl_feeCommand == string.Empty)
                                        {
                                            odbcConnEx.Rollback();
                                            connection.Close();
                                            SetLock(p_warehousecode, false, DBNo);
                                            returnSingle[0] = "1";
                                            InLog("汇总账单失败", "配置计费取数语句异常，请检查配置\r\nsql语句:" + SQL, userID, DBNo);
                                            returnSingle[1] = "汇总账单失败";
                                            return returnSingle;
                                        }
                                        // The stock templates get the same placeholder values as
                                        // the business templates, so their rows carry the same fee
                                        // code.
                                        cl_feeCommand = cl_feeCommand.Replace("$BDate$", Bdate).Replace("$EDate$", Edate).Replace("$JSOrderCode$", p_ordercode).Replace("$ownercode$", p_ownercode);
                                        SQL = normJF + cl_feeCommand;
                                        odbcConnEx.commandText = SQL;
                                        odbcConnEx.ExecuteScalar();
                                    }

                                    SQL = "select top  1 id from bd_FeeInfo_Detail where JSordercode='" + p_ordercode + "'";
                                    List<Hashtable> easyCount1 = odbcConnEx.QueryData(SQL);
                                    if (easyCount1 == null)
                                    {
                                        odbcConnEx.Rollback();
                                        connection.Close();
                                        SetLock(p_warehousecode, false, DBNo);
                                        returnSingle[0] = "1";
                                        InLog("汇总账单失败", "检测是否抽取到业务数据失败\r\nsql语句:" + SQL, userID, DBNo);
                                        returnSingle[1] = "汇总账单失败";
                                        return returnSingle;
                                    }
                                    else if (easyCount1.Count > 0)
                                    {
                                        //检测该货主待汇总的出入库业务数据中是否存在未维护计费类别的订单，如果存在，则提示，反之则可继续进行入费操作
                                        SQL = "select distinct invcode from bd_FeeInfo_Detail where isnull(Catolorycode_Fee,'')=''";
                                        // The category check is repeated for the stock rows, with
                                        // the same consequence: one row without a category stops
                                        // the run.
                                        List<Hashtable> outCount = odbcConnEx.QueryData(SQL);
                                        if (outCount == null)
                                        {
                                            odbcConnEx.Rollback();
                                            connection.Close();
                                            SetLock(p_warehousecode, false, DBNo);
                                            returnSingle[0] = "1";
                                            InLog("汇总账单失败", "检测订单计费的已抽取数据中是否有未维护计费类别的商品\r\nsql语句:" + SQL, userID, DBNo);
                                            returnSingle[1] = "汇总账单失败";
                                            return returnSingle;
                                        }
                                        else if (outCount.Count > 0)
                                        {
                                            odbcConnEx.Rollback();
                                            connection.Close();
                                            SetLock(p_warehousecode, false, DBNo);
                                            returnSingle[0] = "1";
                                            returnSingle[1] = "待汇总业务数据中存在未维护计费类别的商品，请检查";
                                            return returnSingle;
                                        }

                                        // Every contract line of expense 01 prices every extracted
                                        // stock row, with no category or area filter and with the
                                        // stock bill label. Two expense 01 lines therefore give
                                        // two priced rows for each stock row.
                                        List<ContractClass> tb = GetHashTableValue_Contract(feeItemList, "01", "", "", cl096);//获取ExpenseCode等于01的费用项

                                      
                                        foreach (ContractClass temp in tb)
                                        {
                                            SQL = "insert into bd_owner_perdaytotal(  hdate,warehousecode,ownercode,Contractcode,Expensecode,itemcode,basiscode,num,yr,mth,dt,Catolorycode,ordercode,billcode,invcode,producenum,expirydate,producedate,producenum_in,producenum_pro,producenum_supplier,feetype,fixednum,rate,money,billbid,deliveryarea,JSOrderCode,billname,IsLevel,Level,Upper,LevelType) select dbo.getdatetime('date'),warehousecode,ownercode,'" + p_contractcode + "','" + temp.expensecode + "','" + temp.itemcode + "','" + temp.basiscode + "'," + temp.FeeColumn + "*num," + p_yr + "," + p_mth + ",billdate,Catolorycode_fee,ordercode,billcode,invcode,producenum,expirydate,producedate,producenum_in,producenum_pro,producenum_supplier,'" + temp.feetype + "'," + temp.fixednum + "," + temp.rate + "," + temp.FeeColumn + "*num*" + temp.rate + ",final_bid,'" + temp.deliveryarea + "',JSOrderCode,'存储业务','"+temp.IsLevel+"',null,null,'"+temp.LevelType+"' from bd_FeeInfo_Detail where JSOrderCode='" + p_ordercode + "'";
                                            odbcConnEx.commandText = SQL;
                                            odbcConnEx.ExecuteScalar();
                                        }
                                    }
                                    else
                                    {
                                        // With no stock rows the run goes on when business rows
                                        // were found. Otherwise it ends with a no-billable-fees
                                        // message.
                                        if (isHasJF)
                                        {
                                            isHasJF = false;
                                        }
                                        else
                                        {
                                            odbcConnEx.Rollback();
                                            connection.Close();
                                            SetLock(p_warehousecode, false, DBNo);
                                            returnSingle[0] = "1";
                                            returnSingle[1] = "没有可结算的费用";
                                            return returnSingle;
                                        }
                                    }
                                    #endregion
                                }

                                #region 货值为零的费用是否保留

                                // With 096 at "1", rows with money 0 are removed before the
                                // totals, so they appear in no bill line.
                                if (cl096 == "1")
                                {
                                    SQL = "delete from bd_owner_perdaytotal where JSOrderCode='" + p_ordercode + "' and money=0";
                                    odbcConnEx.commandText = SQL;
                                    odbcConnEx.ExecuteScalar();
                                }
                                #endregion

                                // Bill lines are grouped as in DoHZ, with delivery area added, so
                                // each line stays per day, per rate and per area.
                                SQL = "insert into bd_owner_extotal (Hdate,feecode,Warehousecode,Ownercode,Contractcode,Catolorycode,yr,mth,ExpenseCode,Itemcode,basisCode,totalamt,totalcount,rate,checkflag,dt,deliveryarea)  select dbo.getdatetime('date'),'" + p_ordercode + "',Warehousecode,Ownercode,Contractcode,Catolorycode,yr,mth,ExpenseCode,Itemcode,basisCode,sum(money),sum(num),rate,'N',dt,deliveryarea from bd_owner_perdaytotal where JSOrderCode='" + p_ordercode + "' group by Warehousecode,Ownercode,Contractcode,Catolorycode,yr,mth,ExpenseCode,Itemcode,basisCode,rate,dt,deliveryarea";
                                odbcConnEx.commandText = SQL;
                                odbcConnEx.ExecuteScalar();
                                // One header per warehouse, owner, contract, year and month
                                // carries the bill total, the creation time and userID.
                                SQL = "insert into bd_owner_extotal_h (Hdate,feecode,Warehousecode,Ownercode,Contractcode,yr,mth,totalamt,checkflag,htime,hman)  select  dbo.getdatetime('date'),'" + p_ordercode + "',Warehousecode,Ownercode,Contractcode,yr,mth,sum(money),'N',dbo.getdatetime('time'),'" + userID + "'  from bd_owner_perdaytotal where JSOrderCode='" + p_ordercode + "' group by Warehousecode,Ownercode,Contractcode,yr,mth";
                                odbcConnEx.commandText = SQL;
                                odbcConnEx.ExecuteScalar();

                                //记录结算单生成的操作流程
                                SQL = "insert into  wh_operation_Order (OrderCode,OrderType,OperationType,DoMan,DoDate,DoTime,warehousecode)  values('" + p_ordercode + "','结算单','结算单生成','" + userID + "',dbo.getdatetime('date'),dbo.getdatetime('time'),'" + p_warehousecode + "')";
                                // Records the settlement's creation, with user, date, time and
                                // warehouse, in wh_operation_Order.
                                odbcConnEx.commandText = SQL;
                                odbcConnEx.ExecuteScalar();



                                #region 沉底脚本
                                if (bakBillSql != string.Empty)
                                {
                                    // Backs up the stock rows before the final truncate, when
                                    // backup is on.
                                    SQL = bakBillSql;
                                    odbcConnEx.commandText = SQL;
                                    odbcConnEx.ExecuteScalar();


                                }
                                //清理费用中间表值
                                SQL = "truncate table bd_FeeInfo_Detail";
                                // The table is truncated so the next run starts empty, including
                                // runs that have no previous fee code to clean up.
                                odbcConnEx.commandText = SQL;
                                odbcConnEx.ExecuteScalar();
                                #endregion

                                odbcConnEx.Commit();
                            }
                            catch (Exception ex)
                            {
                                
                                // Rolls back, closes, unlocks, then logs with the SQL variable's
                                // last value. That value is the statement being built or run when
                                // the exception was raised.
                                odbcConnEx.Rollback();
                                connection.Close();
                                SetLock(p_warehousecode, false, DBNo);
                                returnSingle[0] = "1";
                                string s1 = "汇总账单失败";
                               
                                string[] arr = new string[]{getErrorRowNow(ex.StackTrace,FileName),"\r\n 错误信息:",ex.Message,"\r\nSQL语句：",SQL};
                                InLog(s1, string.Concat(arr), string.Empty, DBNo);
                                returnSingle[1] = "汇总账单失败";
                                return returnSingle;
                            }
                        }
                    }
                }
                // As in the other runs, a failed release after the commit still reports "0" and
                // appends the release error.
                string[] results1 = SetLock(p_warehousecode, false, DBNo);
                if (results1[0] == "0")
                {
                    returnSingle[0] = "0"; returnSingle[1] = "汇总成功";
                }
                else
                {
                    returnSingle[0] = "0"; returnSingle[1] = "汇总成功,但回改Lock信息发生错误:" + results1[1];
                }

            }
            catch (Exception emp)
            {
                // The outer catch logs the last SQL as well, which helps with failures in the
                // checks before the connection block.
                SetLock(p_warehousecode, false, DBNo);
                returnSingle[0] = "1";
                returnSingle[1] = "汇总失败";
                string s4 = "汇总失败,抛出异常";
               
                string[] arr1 = new string[]{getErrorRowNow(emp.StackTrace,FileName),"\r\n 错误信息:",emp.Message,"\r\nSQL语句:",SQL};
                InLog(s4, string.Concat(arr1), "", DBNo);
            }
            return returnSingle;
        }
        #endregion
        /// <summary>
        /// 获取指定费用项计费合同数组
        /// </summary>
        /// <param name="HashTB">合同计费规则表</param>
        /// <param name="expensecode">费用类型 可空</param>
        /// <param name="itemcode">费用项目 可空</param>
        /// <param name="categoryCode">商品类型 可空</param>
        /// <param name="cl096">容错入费标准 参数090、096 自动入费时，0表示有下限按下限取费 1表示有下限按0取费</param>
        /// <returns></returns>
        public List<ContractClass> GetHashTableValue_Contract(List<Hashtable> HashTB, string expensecode = "", string itemcode = "", string categoryCode = "",string cl096="1")
        {
            // Converts contract rows from QueryData into ContractClass objects, keeping those that
            // match each non-empty filter. Blank level, Upper and fixednum become 0, but rate is
            // parsed as it stands, so a blank or non-numeric rate throws FormatException, which
            // the calling run's catch turns into a failure.
            List<ContractClass> returnList = new List<ContractClass>();
            ContractClass cc=null;
            foreach (Hashtable ht in HashTB)
            {
                string e_expensecode = _pf.IfNull(ht["expensecode"]);
                string e_basiscode = _pf.IfNull(ht["basiscode"]);
                string e_itemcode = _pf.IfNull(ht["itemcode"]);
                string e_categoryCode = _pf.IfNull(ht["categoryCode"]);
                // level stays a string because it is spliced straight into SQL comparisons. Upper
                // and fixednum are parsed to decimal.
                string e_level = _pf.IfNull(ht["level"]) == "" ? "0" : _pf.IfNull(ht["level"]);
                string e_Upper = _pf.IfNull(ht["Upper"]) == "" ? "0" : _pf.IfNull(ht["Upper"]);
                string e_feetype = _pf.IfNull(ht["feetype"]);
                string e_fixednum = _pf.IfNull(ht["fixednum"]) == "" ? "0" : _pf.IfNull(ht["fixednum"]);
                string e_deliveryarea = _pf.IfNull(ht["deliveryarea"]);
                string e_rate = _pf.IfNull(ht["rate"]);
                string e_FeeColumn = _pf.IfNull(ht["FeeColumn"]);
                string e_IsLevel = _pf.IfNull(ht["IsLevel"]);
                string e_LevelType = _pf.IfNull(ht["LevelType"]);
                // With cl096 "1", a line whose rate parses to 0 is dropped before any filter.
                // Example: a line with rate "0.00" never reaches the result.
                if (cl096 == "1" && decimal.Parse(e_rate) == 0)
                {
                    continue;
                }

                bool a_check = true;

                // An empty filter argument matches every line, so calling with only the expense
                // code returns all items of that expense.
                if (expensecode != string.Empty)
                {
                    if (e_expensecode != expensecode)
                    {
                        a_check = false;
                        continue;
                    }
                }
                if (itemcode != string.Empty)
                {
                    if (e_itemcode != itemcode)
                    {
                        a_check = false;
                        continue;
                    }
                }
                if (categoryCode != string.Empty)
                {
                    if (e_categoryCode != categoryCode)
                    {
                        a_check = false;
                        continue;
                    }
                }

                if (a_check)
                {
                    cc = new ContractClass();
                    cc.expensecode = e_expensecode;
                    cc.basiscode = e_basiscode;
                    cc.itemcode = e_itemcode;
                    cc.categoryCode = e_categoryCode;
                    cc.level = e_level;
                    cc.Upper = decimal.Parse(e_Upper);
                    cc.feetype = e_feetype;
                    cc.fixednum = decimal.Parse(e_fixednum);
                    cc.deliveryarea = e_deliveryarea;
                    cc.rate = decimal.Parse(e_rate);
                    cc.FeeColumn = e_FeeColumn;
                    cc.IsLevel = e_IsLevel;
                    cc.LevelType = e_LevelType;
                    returnList.Add(cc);
                }
            }

            return returnList;
        }
        /// <summary>
        /// 获取指定合同费用计算规则
        /// </summary>
        /// <param name="ContractList"></param>
        /// <returns></returns>
        public List<ContractClass> GetLevelItemList_ContractList(List<ContractClass> ContractList, string expensecode = "", string itemcode = "", string categoryCode = "", string deliveryarea = "", string IsLevel = "", string LevelType = "")
        {
            // Returns the lines that match every non-empty argument, in input order. An empty
            // argument matches anything, so passing an empty categoryCode returns lines of every
            // category, not only lines without one.
            List<ContractClass> cc = new List<ContractClass>();
            foreach (ContractClass ht in ContractList)
            {
                bool a_check = true;

                if (expensecode != string.Empty)
                {
                    if (ht.expensecode != expensecode)
                    {
                        a_check = false;
                        continue;
                    }
                }
                if (itemcode != string.Empty)
                {
                    if (ht.itemcode != itemcode)
                    {
                        a_check = false;
                        continue;
                    }
                }
                if (categoryCode != string.Empty)
                {
                    if (ht.categoryCode != categoryCode)
                    {
                        a_check = false;
                        continue;
                    }
                }

                if (deliveryarea != string.Empty)
                {
                    if (ht.deliveryarea != deliveryarea)
                    {
                        a_check = false;
                        continue;
                    }
                }
                if (IsLevel != string.Empty)
                {
                    if (ht.IsLevel != IsLevel)
                    {
                        a_check = false;
                        continue;
                    }
                }
                if (LevelType != string.Empty)
                {
                    if (ht.LevelType != LevelType)
                    {
                        a_check = false;
                        continue;
                    }
                }
                if (a_check)
                {
                    cc.Add(ht);
                }
            }
            return cc;
        }
        public Dictionary<string, LevelContractInfo> GetIsLevelList(List<ContractClass> ContractList)
        {
            // Builds one entry per tier key from lines whose IsLevel is not "0", so a blank
            // IsLevel counts as tiered here. Example: three bands for the same item and category
            // give a single key, and the caller expands it back into three lines.
            Dictionary<string, LevelContractInfo> dict = new Dictionary<string, LevelContractInfo>();
            foreach (ContractClass cc in ContractList)
            {
                if (cc.IsLevel == "0")
                {
                    continue;
                }
                // The key joins the fields with "|", so an empty category or area still takes its
                // place. Example: "02|05|0001|A||1|" differs from "02|05|0001|||1|".
                string coldName = cc.expensecode + "|" + cc.itemcode + "|" + cc.basiscode + "|" + cc.categoryCode + "|" + cc.deliveryarea + "|" + cc.IsLevel + "|" + cc.LevelType;
                if (!dict.ContainsKey(coldName))
                {
                    LevelContractInfo li = new LevelContractInfo();
                    li.expensecode = cc.expensecode;
                    li.itemcode = cc.itemcode;
                    li.basiscode = cc.basiscode;
                    li.categoryCode = cc.categoryCode;
                    li.deliveryarea = cc.deliveryarea;
                    li.IsLevel = cc.IsLevel;
                    li.LevelType = cc.LevelType;
                    dict.Add(coldName, li);
                }
            }
            return dict;
        }
        /// <summary>
        /// 获取指定列的值集合
        /// </summary>
        /// <param name="HashTB"></param>
        /// <param name="ColnmnName"></param>
        /// <returns></returns>
        public string GetInfoList_Contract(List<ContractClass> HashTB, string ColnmnName)
        {
            // Collects the distinct non-empty values of one field, in first-seen order, and joins
            // them with commas. Example: categories A, blank, B, A give "A,B", which callers turn
            // into 'A','B'. A value containing a comma would be split by that replacement.
            string returnStr = string.Empty;
            List<string> paramList = new List<string>();
            foreach (ContractClass cc in HashTB)
            {
                // The name is looked up in getParamvalue's dictionary, so an unknown or wrongly
                // cased name throws KeyNotFoundException.
                string paramvalue = cc.getParamvalue(ColnmnName);
                if (paramvalue != string.Empty)
                {
                    if (!paramList.Contains(paramvalue))
                    {
                        paramList.Add(paramvalue);
                    }
                }
               
            }
            if (paramList.Count > 0)
            {
                for(int i=0;i<paramList.Count;i++)
                {
                    // The last value gets no trailing comma. A single value "A" returns "A", and
                    // an empty input returns an empty string.
                    if(i==paramList.Count-1)
                    {
                        returnStr += paramList[i];
                    }
                    else
                    {
                        returnStr = returnStr + paramList[i] + ",";
                    }
                }


            }
            return returnStr;
        }
        /// <summary>
        /// One parsed contract pricing line. Its string fields are spliced into SQL as they are,
        /// and its decimal fields are converted with ToString when spliced.
        /// </summary>
        public class ContractClass
        {
            public string expensecode = string.Empty;//费用类型
            public string basiscode = string.Empty;//计费项目
            public string itemcode = string.Empty;//计费条件
            public string categoryCode = string.Empty;//商品类别
            public string deliveryarea = string.Empty;//配送区域
            public string IsLevel = string.Empty;//是否阶梯
            /// <summary>
            /// Kept as text with a default of "0", so a line with no level still gives a valid
            /// number in the tier comparison.
            /// </summary>
            public string level = "0";//阶梯起始级数
            public decimal Upper = 0;//阶梯截止级数
            public string feetype = string.Empty;//计费类型
            public decimal fixednum = 0;//固定费用
            public decimal rate = 0;//单价
            public string FeeColumn = string.Empty;//计费字段
            public string LevelType = string.Empty;//阶梯类型 
            public string getParamvalue(string paramname)
            {
                // The dictionary is rebuilt on each call, so it reflects the fields' current
                // values. A blank level is reported as "0", matching the parsing default.
                Dictionary<string, object> paramValue = new Dictionary<string, object>
                {
                    { "expensecode", expensecode},
                    { "basiscode", basiscode},
                    { "itemcode", itemcode},
                    { "categoryCode", categoryCode},
                    { "deliveryarea", deliveryarea},
                    { "IsLevel", IsLevel},
                    { "level", level==""?"0":level},
                    { "Upper", Upper},
                    { "feetype", feetype},
                    { "fixednum", fixednum},
                    { "rate", rate},
                    { "FeeColumn", FeeColumn},
                    { "LevelType", LevelType}
                    
                };
                // Decimal values come back through ToString, and the keys are case-sensitive, so
                // "Upper" works and "upper" throws.
                return paramValue[paramname].ToString();
            }
        }
        /// <summary>
        /// Tier key produced by GetIsLevelList. The caller passes its categoryCode, deliveryarea,
        /// IsLevel and LevelType to GetLevelItemList_ContractList, but uses its own expense and
        /// item values rather than this key's.
        /// </summary>
        public class LevelContractInfo
        {
            public string expensecode = string.Empty;//费用类型
            public string basiscode = string.Empty;//计费项目
            public string itemcode = string.Empty;//计费条件
            public string categoryCode = string.Empty;//商品类别
            public string deliveryarea = string.Empty;//配送区域
            public string IsLevel = string.Empty;//是否阶梯
            public string LevelType = string.Empty;//阶梯类型  
        }
        #endregion

        #endregion
    }
}
