/*
 * Closes a stock-count order against the warehouse database in stages. DoHZ copies the order's
 * counted differences into a bill header and body. create_checkdock and fcreate_checkdock group
 * that bill's lines into per-owner dock bills numbered by GetOrdercode. create_stock and
 * create_stock_Standard write the differences back into wh_stock and then advance the order's
 * task, voucher and bill statuses. Confirm_CY does a comparable confirmation over the _bom tables,
 * including set-count differences for parent items, and sends all of its writes as one ExecSQLS
 * batch. Pre-checks read _WMSService._QueryData results as [0,0] "0" for rows found (data from row
 * 1), "1" for none, and "-1" for failure with the message in [0,1].
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data.Odbc;
namespace WMSService.HZ.盘点.盘点单汇总
{ 
	/// <summary>
	/// HzTemplet supplies the helpers this class calls without defining them: _WMSService, _pf,
	/// _DBNo, InLog, GetPointInfo, SqlEscape, getErrorRowNow, SetLock, GetSm_StrategyInfoNew_Only
	/// and GetOrderOpationSQL. Every public method returns a two-element string array holding a
	/// status code and a message.
	/// </summary>
	public class create_checkbill : HzTemplet
	{
		/// <summary>
		/// DoHZ, the dock methods and the stock methods overwrite these fields at entry with
		/// trimmed copies of their arguments. Inside those methods the same names refer to the
		/// parameters, which shadow the fields, so the SQL there is built from the untrimmed
		/// values. Confirm_CY never sets p_makercode, so its log calls see whatever an earlier call
		/// on this instance stored.
		/// </summary>
		private string p_warehousecode = string.Empty;
        private string p_ownercode = string.Empty;
        private string p_ordercode = string.Empty;
        private string p_makercode = string.Empty;
        /// <summary>
        /// getErrorRowNow receives this name together with an exception's stack trace when it
        /// builds the location text for the failure log.
        /// </summary>
        private string FileName = "create_checkbill.cs";
		/// <summary>
		/// Rebuilds the count bill for one order. Four read-only gates come first, then a single
		/// transaction that replaces any earlier unconfirmed bill. Every rejection and failure
		/// returns code "1" with a message; success returns "0". Only database errors are written
		/// to the log. Business rejections such as unfinished tasks are returned without a log
		/// entry.
		/// </summary>
		public string[] DoHZ(string p_warehousecode, string p_ordercode, string p_makercode, string DBNo, string Language)
		{
			// Slot 0 carries the status code and slot 1 the user-facing message. Each return path
			// sets both slots before it returns.
			string[] re_Str = new string[2];
            // Only the fields get the trimmed text. The queries below use the parameter
            // p_ordercode, so an order code with surrounding spaces fails to match if the stored
            // codes are unpadded.
            this.p_warehousecode = p_warehousecode.Trim();
            this.p_ordercode = p_ordercode.Trim();
            this.p_makercode = p_makercode.Trim();
            // _DBNo is the inherited value that OpenConnection reads below. The gate queries pass
            // DBNo directly, so both routes reach the same database.
            _DBNo = DBNo;
            string sqlStr = string.Empty;
            // The outer catch covers the gates and the opening of the connection. Exceptions
            // raised inside the transaction are handled by the inner catch, which also rolls back.
            try
            {
                //判断任务是否完成
                sqlStr = "select ordercode from wh_stock_checktask where ordercode=? and warehousecode = ? and status in('0','1','3','X')";
                string[,] strTaskCheck = _WMSService._QueryData(sqlStr, DBNo, p_ordercode, p_warehousecode);
                if (strTaskCheck[0, 0] == "0")
                {
                    re_Str[0] = "1";
                    re_Str[1] = "该单号有未完成的盘点任务或已废弃或已生成最终确认,请检查";
                    return re_Str;
                }
                else if (strTaskCheck[0, 0] == "-1")
                {
                    re_Str[0] = "1";
                    re_Str[1] = "查询盘点任务失败";
                    InLog("查询盘点任务失败", strTaskCheck[0, 1] + " sql语句:" + sqlStr, p_makercode, DBNo);
                    return re_Str;
                }
                //2判断明细是否生成差异
                sqlStr = "select warehousecode from wh_stock_checkvouch where ordercode = ? and status in('2') and warehousecode = ?";
                string[,] strVouchCheck = _WMSService._QueryData(sqlStr, DBNo, p_ordercode, p_warehousecode);
                if (strVouchCheck[0, 0] == "1")
                {
                    re_Str[0] = "1";
                    re_Str[1] = "该单号未生成盘点差异,请检查";
                    return re_Str;
                }
                else if (strVouchCheck[0, 0] == "-1")
                {
                    re_Str[0] = "1";
                    re_Str[1] = "查询盘点明细失败";
                    InLog("查询盘点明细失败", strVouchCheck[0, 1] + " sql语句:" + sqlStr, p_makercode, DBNo);
                    return re_Str;
                }
                // A header at status '1' is what create_stock and create_stock_Standard leave
                // behind. Finding one rejects, so a bill that has already been posted to stock is
                // never rebuilt by this method.
                sqlStr = "select ordercode from wh_stock_checkbill_h where ordercode='" + p_ordercode + "' and status='1'";
                string[,] strCheck = _WMSService._QueryData(sqlStr, DBNo);
                if (strCheck[0, 0] == "0")
                {
                    re_Str[0] = "1";
                    re_Str[1] = "该盘点单已最终确认,请检查";
                    return re_Str;
                }
                else if (strCheck[0, 0] == "-1")
                {
                    re_Str[0] = "1";
                    re_Str[1] = "查询盘点差异单失败";
                    InLog("查询盘点差异单失败", strCheck[0, 1] + " sql语句:" + sqlStr, p_makercode, DBNo);
                    return re_Str;
                }
                // Every difference row must have both erp_corp and erp_warehouseid filled. The
                // dock methods later group bill lines by these two values, and the stock methods
                // match stock by erp_corp as owner. A single row with either value null or empty
                // blocks the whole order.
                sqlStr = "select ordercode from wh_stock_checkdifference where ordercode=? and ((ISNULL(erp_corp,'')='') or (ISNULL(erp_warehouseid,'')=''))";
                string[,] strLine = _WMSService._QueryData(sqlStr, DBNo, p_ordercode);
                if (strLine[0, 0] == "0")
                {
                    re_Str[0] = "1";
                    re_Str[1] = "盘点差异中有缺失ERP库区信息的明细,请检查";
                    return re_Str;
                }
                else if (strLine[0, 0] == "-1")
                {
                    re_Str[0] = "1";
                    re_Str[1] = "查询盘点差异单失败";
                    InLog("查询盘点差异单失败", strLine[0, 1] + " sql语句:" + sqlStr, p_makercode, DBNo);
                    return re_Str;
                }
                //3.汇总
                using (OdbcConnection con = _WMSService.OpenConnection(_DBNo))
                {
                    if (con != null)
                    {
                        con.Open();
                        // All writes of the rebuild go through _conn, so the deletes, the header
                        // insert and every body line share the one transaction started on the next
                        // line.
                        using (OdbcConnEx _conn = new OdbcConnEx(con))
                        {
                            try
                            {
                                // The transaction opened here is closed either by the Commit after
                                // the loop or by the Rollback in the catch below. Every
                                // ExecuteScalar call until then belongs to it.
                                _conn.BeginTraction();
                                // Status '1' was already rejected above, so any header found here
                                // belongs to an earlier run that was never posted. Deleting that
                                // header and all its body lines makes a rerun replace the bill
                                // rather than add a second copy of each line. This lookup goes
                                // through _WMSService with DBNo, not through _conn.
                                sqlStr = "select ordercode from wh_stock_checkbill_h where ordercode='" + p_ordercode + "' and status<>'1'";
                                string[,] headCheck = _WMSService._QueryData(sqlStr, DBNo);
                                if (headCheck[0, 0] == "0")
                                {
                                    sqlStr = "delete from wh_stock_checkbill_h where ordercode='" + p_ordercode + "'";
                                    _conn.commandText = sqlStr;
                                    // ExecuteScalar is used here only to run the delete; its
                                    // return value is not read.
                                    _conn.ExecuteScalar();
                                    sqlStr = "delete from wh_stock_checkbill_b where ordercode='" + p_ordercode + "'";
                                    _conn.commandText = sqlStr;
                                    _conn.ExecuteScalar();

                                }
                                else if (headCheck[0, 0] == "-1")
                                {
                                    // Only a failed lookup stops the rebuild. A missing header
                                    // ("1") simply skips the deletes and continues to the insert.
                                    re_Str[0] = "1";
                                    re_Str[1] = "查询盘点差异单失败";
                                    InLog("查询盘点差异单失败", headCheck[0, 1] + " sql语句:" + sqlStr, p_makercode, DBNo);
                                    return re_Str;
                                }
                                //插入单据头表
                                sqlStr = "insert into wh_stock_checkbill_h (warehousecode, ownercode, areacode, ordercode, orderdate, applicantcode, approvalcode"
                                       + ",auditorcode, printstatus, iprintcount, status,hstatus) " +
                                    " select top 1 warehousecode, ownercode, areacode, ordercode, CONVERT(char(10),GETDATE(),120),makercode, '" + SqlEscape(p_makercode) + "', '" + SqlEscape(p_makercode) + "' ," +
                                    " 'N',0,'0','N' from wh_stock_checktask  where ordercode='" + p_ordercode + "' and warehousecode ='" + p_warehousecode + "'";
                                _conn.commandText = sqlStr;
                                _conn.ExecuteScalar();
                                // Each difference row is read with both the y-prefixed and the
                                // plain pallet, item, date, expiry and batch values. This lets
                                // each body line choose which pallet and item code to keep
                                // according to cytype.
                                sqlStr = "select storagecode, " +
                                    "ypalletcode,palletcode,yinvcode,invcode,yproducedate,producedate,yexpirydate,expirydate,yproducenum,producenum, ynum, num, cynum,cytype,erp_corp,erp_warehouseid,yproducenum_in,producenum_in,yproducenum_pro,producenum_pro,yproducenum_supplier,producenum_supplier from wh_stock_checkdifference where ordercode='" + p_ordercode + "' and warehousecode = '" + p_warehousecode + "' ";

                                // The checks below treat a null result as a failed query and an
                                // empty list as an order without difference rows.
                                List<Hashtable> htabList = _conn.QueryData(sqlStr);
                                if (htabList == null)
                                {
                                    _conn.Rollback();
                                    con.Close();
                                    re_Str[0] = "1";
                                    re_Str[1] = "汇总出错,请查看日志文件";
                                    InLog("汇总出错,请查看日志文件", " sql语句:" + sqlStr, p_makercode, DBNo);
                                    return re_Str;
                                }
                                // With no difference rows the method reports success straight away
                                // and never enters the loop.
                                if (htabList.Count == 0)
                                {
                                    con.Close();
                                    re_Str[0] = "0";
                                    re_Str[1] = "汇总成功";
                                    return re_Str;
                                }
                                // Each difference row produces at most one body line, and cytype
                                // chooses its pallet and item code. A row whose cytype is none of
                                // '0', '1' or '2' produces no line at all.
                                foreach (Hashtable _ht in htabList)
                                {
                                    string _storagecode = _pf.IfNull(_ht["storagecode"]);
                                    string _ypalletcode = _pf.IfNull(_ht["ypalletcode"]);
                                    string _palletcode = _pf.IfNull(_ht["palletcode"]);
                                    string _yinvcode = _pf.IfNull(_ht["yinvcode"]);
                                    string _invcode = _pf.IfNull(_ht["invcode"]);
                                    string _yproducedate = _pf.IfNull(_ht["yproducedate"]);
                                    string _producedate = _pf.IfNull(_ht["producedate"]);
                                    string _yexpirydate = _pf.IfNull(_ht["yexpirydate"]);
                                    string _expirydate = _pf.IfNull(_ht["expirydate"]);
                                    string _yproducenum = _pf.IfNull(_ht["yproducenum"]);
                                    string _producenum = _pf.IfNull(_ht["producenum"]);
                                    string _ynum = _pf.IfNull(_ht["ynum"]);
                                    string _num = _pf.IfNull(_ht["num"]);
                                    string _cynum = _pf.IfNull(_ht["cynum"]);
                                    string _cytype = _pf.IfNull(_ht["cytype"]);
                                    string _erp_corp = _pf.IfNull(_ht["erp_corp"]);
                                    string _erp_warehouseid = _pf.IfNull(_ht["erp_warehouseid"]);
                                    string _producenum_in = _pf.IfNull(_ht["producenum_in"]);
                                    string _yproducenum_in = _pf.IfNull(_ht["yproducenum_in"]);
                                    string _producenum_pro = _pf.IfNull(_ht["producenum_pro"]);
                                    string _yproducenum_pro = _pf.IfNull(_ht["yproducenum_pro"]);
                                    string _producenum_supplier = _pf.IfNull(_ht["producenum_supplier"]);
                                    string _yproducenum_supplier = _pf.IfNull(_ht["yproducenum_supplier"]);
                                    //差异类型--0：差异信息(区分批次)1：货位差异2：实物差异
                                    if (_cytype == "0")
                                    {
                                        // For type '0' the line keeps the plain palletcode and
                                        // invcode. In every branch, dates, expiry and batch
                                        // numbers are stored in both their y-prefixed and plain
                                        // forms. ynum, num and cynum are spliced in without
                                        // quotes, so a non-numeric value makes the insert fail and
                                        // the catch rolls back the whole rebuild.
                                        sqlStr = "insert into wh_stock_checkbill_b " //差异
                                       + " (ordercode,  storagecode,  palletcode,  invcode,  yproducenum,producenum,yproducedate,producedate,yexpirydate,expirydate, ynum, num,  cynum,erp_corp,erp_warehouseid,yproducenum_in,producenum_in,yproducenum_pro,producenum_pro,yproducenum_supplier,producenum_supplier) " +
                                      " values ('" + p_ordercode + "','" + _storagecode + "','" + _palletcode + "', '" + _invcode + "','" + _yproducenum + "', '" + _producenum + "', '" + _yproducedate + "', '" + _producedate + "', '" + _yexpirydate + "', '" + _expirydate + "', " + _ynum + ", " + _num + ", " + _cynum + ",'" + _erp_corp + "','" + _erp_warehouseid + "','" + _yproducenum_in + "','" + _producenum_in + "','" + _yproducenum_pro + "','" + _producenum_pro + "','" + _yproducenum_supplier + "','" + _producenum_supplier + "')";
                                        _conn.commandText = sqlStr;
                                        _conn.ExecuteScalar();
                                    }
                                    else if (_cytype == "1")//移库盘点
                                    {
                                        // Type '1' differs from type '0' only in using ypalletcode
                                        // and yinvcode, so the line is filed under the y-prefixed
                                        // pallet and item.
                                        sqlStr = "insert into wh_stock_checkbill_b " //差异
                                       + " (ordercode,  storagecode,  palletcode,  invcode,  yproducenum,producenum,yproducedate,producedate,yexpirydate,expirydate, ynum, num,  cynum,erp_corp,erp_warehouseid,yproducenum_in,producenum_in,yproducenum_pro,producenum_pro,yproducenum_supplier,producenum_supplier) " +
                                      " values ('" + p_ordercode + "','" + _storagecode + "','" + _ypalletcode + "', '" + _yinvcode + "','" + _yproducenum + "', '" + _producenum + "', '" + _yproducedate + "', '" + _producedate + "', '" + _yexpirydate + "', '" + _expirydate + "', " + _ynum + ", " + _num + ", " + _cynum + ",'" + _erp_corp + "','" + _erp_warehouseid + "','" + _yproducenum_in + "','" + _producenum_in + "','" + _yproducenum_pro + "','" + _producenum_pro + "','" + _yproducenum_supplier + "','" + _producenum_supplier + "')";
                                        _conn.commandText = sqlStr;
                                        _conn.ExecuteScalar();
                                    }
                                    else if (_cytype == "2")//差异许可 盘亏和盘盈分开显示（许可处理）
                                    {
                                        if (Convert.ToDouble(_num) == 0)
                                        {


                                            sqlStr = "insert into wh_stock_checkbill_b " //差异
                                       + " (ordercode,  storagecode,  palletcode,  invcode,  yproducenum,producenum,yproducedate,producedate,yexpirydate,expirydate, ynum, num,  cynum,erp_corp,erp_warehouseid,yproducenum_in,producenum_in,yproducenum_pro,producenum_pro,yproducenum_supplier,producenum_supplier) " +
                                      " values ('" + p_ordercode + "','" + _storagecode + "','" + _palletcode + "', '" + _yinvcode + "','" + _yproducenum + "', '" + _producenum + "', '" + _yproducedate + "', '" + _producedate + "', '" + _yexpirydate + "', '" + _expirydate + "', " + _ynum + ", " + _num + ", " + _cynum + ",'" + _erp_corp + "','" + _erp_warehouseid + "','" + _yproducenum_in + "','" + _producenum_in + "','" + _yproducenum_pro + "','" + _producenum_pro + "','" + _yproducenum_supplier + "','" + _producenum_supplier + "')"; 
                                            _conn.commandText = sqlStr;
                                            _conn.ExecuteScalar();
                                        }
                                        else
                                        {
                                            sqlStr = "insert into wh_stock_checkbill_b " //差异
                                           + " (ordercode,  storagecode,  palletcode,  invcode,  yproducenum,producenum,yproducedate,producedate,yexpirydate,expirydate, ynum, num,  cynum,erp_corp,erp_warehouseid,yproducenum_in,producenum_in,yproducenum_pro,producenum_pro,yproducenum_supplier,producenum_supplier) " +
                                          " values ('" + p_ordercode + "','" + _storagecode + "','" + _palletcode + "', '" + _invcode + "','" + _yproducenum + "', '" + _producenum + "', '" + _yproducedate + "', '" + _producedate + "', '" + _yexpirydate + "', '" + _expirydate + "', " + _ynum + ", " + _num + ", " + _cynum + ",'" + _erp_corp + "','" + _erp_warehouseid + "','" + _yproducenum_in + "','" + _producenum_in + "','" + _yproducenum_pro + "','" + _producenum_pro + "','" + _yproducenum_supplier + "','" + _producenum_supplier + "')";
                                            _conn.commandText = sqlStr;
                                            _conn.ExecuteScalar();
                                        } 
                                    }

                                }
                                // Commit makes the deletes, the new header and all body lines
                                // visible together.
                                _conn.Commit();
                            }

                            catch (Exception e)
                            {
                                // Any exception raised inside the transaction rolls back the
                                // deletes as well as the inserts, so a failed rebuild leaves the
                                // previous bill as it was. The log entry holds the error location,
                                // the message and the SQL text last assigned to sqlStr.
                                _conn.Rollback();
                                con.Close();
                                re_Str[0] = "1";
                                re_Str[1] = "汇总失败";
                                string _info = "汇总失败";
                                InLog(_info, getErrorRowNow(e.StackTrace, FileName) +
                                    "\r\n" + " 错误信息:" + e.Message + " \r\n sql语句:" + sqlStr, p_makercode, DBNo);
                                return re_Str;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch covers gate queries and connection opening, which happen before the
                // transaction exists, so there is nothing here to roll back.
                re_Str[0] = "1";
                re_Str[1] = "汇总失败";
                string _info = "汇总失败";
                InLog(_info, getErrorRowNow(ex.StackTrace, FileName) +
                    "\r\n" + " 错误信息:" + ex.Message + " \r\n sql语句:" + sqlStr, p_makercode, DBNo);
                return re_Str;
            }


            // This point is reached after a commit, or when no connection was obtained.
            re_Str[0] = "0";
            re_Str[1] = "汇总成功";
            return re_Str;
		}
        /// <summary>
        /// 盘点差异汇总
        /// </summary>
        /// <param name="p_warehousecode"></param>
        /// <param name="p_ordercode"></param>
        /// <param name="Language"></param>
        /// <returns></returns>
        public string[] fcreate_checkdock(string p_warehousecode, string p_ordercode, string p_makercode, string DBNo, string Language)
        {
            // Groups the bill into dock bills for lines whose header has hstatus 'N', creating one
            // dock bill per distinct erp_corp, erp_warehouseid and ownercode. It then sets hstatus
            // 'Y'. Compared with create_checkdock, it gates on wh_stock_checktask_bom, writes no
            // red-print column and groups lines without the _in, _pro and _supplier batch values.
            // Failures return "-1"; the task gate returns "1".
            string[] re_Str = new string[2];
            this.p_warehousecode = p_warehousecode.Trim();
            this.p_ordercode = p_ordercode.Trim();
            this.p_makercode = p_makercode.Trim();
            _DBNo = DBNo;
            string sqlStr = string.Empty;
            try
            {
                //判断任务是否完成
                sqlStr = "select ordercode from wh_stock_checktask_bom where warehousecode = ? and ordercode = ? and status ='3'";
                string[,] strUnDone = _WMSService._QueryData(sqlStr, DBNo, p_warehousecode, p_ordercode);
                // Any result other than "0" rejects. That includes "-1", so a database error here
                // looks like a business rejection to the caller.
                if (strUnDone[0, 0] != "0")
                {
                    re_Str[0] = "1";
                    re_Str[1] = GetPointInfo("Business_PDNoStock", Language, DBNo);

                    return re_Str;
                }
                //汇总
                using (OdbcConnection con = _WMSService.OpenConnection(_DBNo))
                {
                    if (con != null)
                    {
                        con.Open();
                        using (OdbcConnEx _conn = new OdbcConnEx(con))
                        {
                            try
                            {
                                // The dock headers, staging rows, printed lines and the hstatus
                                // update all share this transaction. A failure in any group
                                // therefore undoes every group of the call.
                                _conn.BeginTraction();
                                // Each distinct key triple becomes its own dock bill. For example,
                                // lines keyed (C1,W1,O1) and (C1,W2,O1) give two dock headers,
                                // each with its own GetOrdercode number. The hstatus filter
                                // excludes bills that were already grouped.
                                sqlStr = "select distinct erp_corp,erp_warehouseid,ownercode from  wh_stock_checkbill_h a,wh_stock_checkbill_b b where a.ordercode = b.ordercode and isnull(hstatus,'N')='N' and a.ordercode='" + p_ordercode + "' ";
                                List<Hashtable> htabComInfo = _conn.QueryData(sqlStr);
                                if (htabComInfo == null)
                                {
                                    _conn.Rollback();
                                    con.Close();
                                    re_Str[0] = "-1";
                                    re_Str[1] = "确认盘点差异失败";
                                    InLog("create_checkbill.create_checkdock,汇总出错", "问题点:未查询到wh_stock_checkbill_h信息 \r\n sql语句:" + sqlStr, p_makercode, DBNo);
                                    return re_Str;
                                }
                                // No ungrouped lines means the bill is already grouped or has no
                                // lines. The method returns success without writing anything.
                                if (htabComInfo.Count == 0)
                                {
                                    con.Close();
                                    re_Str[0] = "0";
                                    re_Str[1] = "汇总成功";
                                    return re_Str;
                                }
                                foreach (Hashtable htabCom in htabComInfo)
                                {
                                    string _expr_corp = _pf.IfNull(htabCom["erp_corp"]);
                                    string _erp_warehouseid = _pf.IfNull(htabCom["erp_warehouseid"]);
                                    string _owner = _pf.IfNull(htabCom["ownercode"]);
                                    string _getDate = string.Empty;
                                    sqlStr = "select  CONVERT(varchar(8), GETDATE(), 112)";
                                    string[,] _strDate = _WMSService._QueryData(sqlStr, DBNo);
                                    if (_strDate[0, 0] == "0")
                                    {
                                        _getDate = _strDate[1, 0];
                                    }
                                    else if (_strDate[0, 0] == "-1")
                                    {

                                        re_Str[0] = "-1";
                                        re_Str[1] = "确认盘点差异失败";
                                        InLog("create_checkbill.create_checkdock,汇总失败", "问题点:生成盘点差异单号1出错 \r\n sql语句:" + sqlStr, p_makercode, DBNo);
                                        return re_Str;
                                    }
                                    string _getMaxas = string.Empty;
                                    // GetOrdercode is given DBNo, not _conn. Its read of the day's
                                    // highest number and its insert of the new number therefore do
                                    // not go through this transaction's connection object.
                                    string[] strOrdercode = GetOrdercode(p_warehousecode, DBNo);
                                    if (strOrdercode[0] == "0")
                                    {
                                        _getMaxas = strOrdercode[1];
                                    }
                                    else
                                    {
                                        // The returned message is prefixed with the method path,
                                        // and GetOrdercode's own error text already ends with the
                                        // SQL that failed.
                                        SetLock(p_warehousecode, false, DBNo);
                                        re_Str[0] = "-1";
                                        re_Str[1] = "create_checkbill.create_checkdock," + strOrdercode[1];
                                        InLog("create_checkbill.create_checkdock,汇总失败", "问题点:获取最大盘点差异单号失败 \r\n错误信息:" + strOrdercode[1], p_makercode, DBNo);
                                        return re_Str;
                                    }
                                    // The header gets the caller's warehouse and the group's
                                    // ownercode. billcode is the new number, and the date and time
                                    // come from styles 120 (yyyy-mm-dd) and 8 (hh:mm:ss). Status
                                    // is '1', the escaped caller goes into doman, and dockstatus
                                    // is 'N'. _expr_corp holds the group's erp_corp value.
                                    sqlStr = "insert into wh_stock_checkdock_h (warehousecode,ownercode,billcode,ordercode,erp_corp,erp_warehouseid,billdate,billtime,status,doman,dockstatus) values ('"
                                        + p_warehousecode + "','" + _owner + "','" + _getMaxas + "','" + p_ordercode + "','" + _expr_corp + "','" + _erp_warehouseid + "',convert(varchar(10),getdate(),120),convert(varchar(10),getdate(),8),'1','" + SqlEscape(p_makercode) + "','N')";
                                    _conn.commandText = sqlStr;
                                    _conn.ExecuteScalar();
                                    // Loss groups are lines with ynum above zero and num equal to
                                    // zero, grouped by item and the y-prefixed date, expiry and
                                    // batch number. isnull folds null into '' so that null and
                                    // empty values fall into the same group. Example: two lines
                                    // for one item with ynum 5 and 3, num 0 and cynum -5 and -3
                                    // become one staging row with cynum -8, ynum 8 and num 0.
                                    sqlStr = "select INVCODE,isnull(yproducedate,'') as producedate,isnull(yexpirydate,'') as expirydate,isnull(yproducenum,'') as producenum,sum(cynum) as cynum,SUM(ynum) as ynum,SUM(num) as num "
                                    + " from  wh_stock_checkbill_h a,wh_stock_checkbill_b b where a.ordercode=b.ordercode and a.ordercode='" + p_ordercode + "'  and erp_corp = '" + _expr_corp + "' and erp_warehouseid = '" + _erp_warehouseid + "' and ynum>0 and num=0 group by INVCODE,isnull(yproducedate,''),isnull(yexpirydate,''),isnull(yproducenum,'')";
                                    //并不关系具体存储批号,只需要生产日期
                                    List<Hashtable> htabDecLeft = _conn.QueryData(sqlStr);
                                    // A null result means the query failed. The transaction is
                                    // rolled back before the method returns "-1".
                                    if (htabDecLeft == null)
                                    {
                                        _conn.Rollback();
                                        con.Close();
                                        re_Str[0] = "-1";
                                        re_Str[1] = "确认盘点差异失败";
                                        InLog("create_checkbill.create_checkdock,确认盘点差异出错", "问题点:查询wh_stock_checkbill_h信息失败\r\n" + "sql语句:" + sqlStr, p_makercode, DBNo);
                                        return re_Str;
                                    }
                                    else if (htabDecLeft.Count == 0)
                                    { }
                                    else
                                    {
                                        // Each grouped row becomes one staging row in
                                        // wh_stock_checkdock_b_daltetec under the new billcode.
                                        // The three sums are spliced in without quotes.
                                        foreach (Hashtable htabDec in htabDecLeft)
                                        {
                                            string _invcode = _pf.IfNull(htabDec["INVCODE"]);
                                            string _producedate = _pf.IfNull(htabDec["producedate"]);
                                            string _expirydate = _pf.IfNull(htabDec["expirydate"]);
                                            string _producenum = _pf.IfNull(htabDec["producenum"]);
                                            string _ynum = _pf.IfNull(htabDec["ynum"]);
                                            string _num = _pf.IfNull(htabDec["num"]);
                                            string _cynum = _pf.IfNull(htabDec["cynum"]);
                                            sqlStr = "insert into wh_stock_checkdock_b_daltetec(billcode,invcode,producedate,expirydate,producenum,cynum,ynum,num) values('" + _getMaxas + "','" + _invcode + "','" + _producedate + "','" + _expirydate + "','" + _producenum + "'," + _cynum + "," + _ynum + "," + _num + ")";

                                            _conn.commandText = sqlStr;
                                            _conn.ExecuteScalar();
                                        }
                                    }
                                    //盘盈
                                    sqlStr = "select INVCODE,isnull(producedate,'') as producedate,isnull(expirydate,'') as expirydate,isnull(producenum,'') as producenum,sum(cynum) as cynum,SUM(ynum) as ynum,SUM(num) as num "
                                    + " from  wh_stock_checkbill_h a,wh_stock_checkbill_b b where a.ordercode=b.ordercode and a.ordercode='" + p_ordercode + "'  and erp_corp = '" + _expr_corp + "' and erp_warehouseid = '" + _erp_warehouseid + "' and ynum=0 and num>0 group by INVCODE,isnull(producedate,''),isnull(expirydate,''),isnull(producenum,'')";
                                    //并不关系具体存储批号,只需要生产日期
                                    List<Hashtable> htabOvpLeft = _conn.QueryData(sqlStr);
                                    // The overage query above is the mirror image of the loss
                                    // query: ynum is zero, num is above zero, and grouping uses
                                    // the plain date, expiry and batch values. Lines where ynum
                                    // and num are both positive, or both zero, match neither query
                                    // and so never reach a dock bill.
                                    if (htabOvpLeft == null)
                                    {
                                        _conn.Rollback();
                                        con.Close();
                                        re_Str[0] = "-1";
                                        re_Str[1] = "确认盘点差异失败";
                                        InLog("create_checkbill.create_checkdock,确认盘点差异出错", "问题点:查询wh_stock_checkbill_h信息失败\r\n" + "sql语句:" + sqlStr, p_makercode, DBNo);
                                        return re_Str;
                                    }
                                    else if (htabOvpLeft.Count == 0)
                                    { }
                                    else
                                    {
                                        foreach (Hashtable htabOvp in htabOvpLeft)
                                        {
                                            string _invcode = _pf.IfNull(htabOvp["INVCODE"]);
                                            string _producedate = _pf.IfNull(htabOvp["producedate"]);
                                            string _expirydate = _pf.IfNull(htabOvp["expirydate"]);
                                            string _producenum = _pf.IfNull(htabOvp["producenum"]);
                                            string _ynum = _pf.IfNull(htabOvp["ynum"]);
                                            string _num = _pf.IfNull(htabOvp["num"]);
                                            string _cynum = _pf.IfNull(htabOvp["cynum"]);
                                            sqlStr = "insert into wh_stock_checkdock_b_daltetec(billcode,invcode,producedate,expirydate,producenum,cynum,ynum,num) values('" + _getMaxas + "','" + _invcode + "','" + _producedate + "','" + _expirydate + "','" + _producenum + "'," + _cynum + "," + _ynum + "," + _num + ")";
                                            _conn.commandText = sqlStr;
                                            _conn.ExecuteScalar();
                                        }
                                    }
                                    //汇总打印明细
                                    _conn.commandText = "insert into wh_stock_checkdock_b(billcode,invcode,producedate,expirydate,producenum,cynum,ynum,num) select billcode,invcode,producedate,expirydate,producenum,sum(cynum),sum(ynum),sum(num) from wh_stock_checkdock_b_daltetec where billcode='" + _getMaxas + "' group by billcode,invcode,producedate,expirydate,producenum ";
                                    // Staging rows of this bill are folded into
                                    // wh_stock_checkdock_b. A loss group and an overage group with
                                    // the same item, date, expiry and batch collapse into one
                                    // printed line; for example, cynum -8 and +2 print as -6. The
                                    // staging rows themselves are left in place.
                                    _conn.ExecuteScalar();
                                }
                                //添加锁定
                                _conn.commandText = "update wh_stock_checkbill_h set hstatus = 'Y' where ordercode ='" + p_ordercode + "' ";
                                // hstatus 'Y' is set only after every group is written. This is
                                // what excludes the bill from the selection at the top on a later
                                // call, so a repeat call returns success without creating
                                // duplicate dock bills.
                                _conn.ExecuteScalar();
                                _conn.Commit();
                            }
                            catch (Exception e)
                            {
                                // The rollback undoes every dock header and line from this call
                                // and leaves hstatus at 'N', so the whole grouping can be retried.
                                _conn.Rollback();
                                con.Close();
                                re_Str[0] = "-1";
                                re_Str[1] = "汇总失败";
                                string _info = "汇总失败";
                                InLog(_info, getErrorRowNow(e.StackTrace, FileName) +
                                    "\r\n" + " 错误信息:" + e.Message + " \r\n sql语句:" + sqlStr, p_makercode, DBNo);
                                return re_Str;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                re_Str[0] = "-1";
                re_Str[1] = "汇总失败";
                string _info = "汇总失败";
                InLog(_info, getErrorRowNow(ex.StackTrace, FileName) +
                    "\r\n" + " 错误信息:" + ex.Message + " \r\n sql语句:" + sqlStr, p_makercode, DBNo);
                return re_Str;
            }
            re_Str[0] = "0";
            re_Str[1] = "汇总成功";
            return re_Str;
        }
        /// <summary>
        /// 盘点差异汇总
        /// </summary>
        /// <param name="p_warehousecode"></param>
        /// <param name="p_ordercode"></param>
        /// <param name="Language"></param>
        /// <returns></returns>
        public string[] create_checkdock(string p_warehousecode, string p_ordercode, string p_makercode, string DBNo, string Language)
        {
            // Groups the bill into dock bills like fcreate_checkdock, with four differences. It
            // gates on wh_stock_checktask and carries the _in, _Pro and _supplier batch values
            // through the grouping. It stamps a red-print flag from strategy "122" into each
            // header. It also writes an operation-log statement in the same transaction before
            // committing.
            string[] re_Str = new string[2];
            this.p_warehousecode = p_warehousecode.Trim();
            this.p_ordercode = p_ordercode.Trim();
            this.p_makercode = p_makercode.Trim();
            _DBNo = DBNo;
            string _billTypeName = string.Empty;
            string sqlStr = string.Empty;
            try
            {
                string TaskRedPrint_Strategy = string.Empty;
                // A failed strategy lookup and an empty strategy value both fall back to "0".
                string[] RedStrategy = GetSm_StrategyInfoNew_Only(p_warehousecode, "122", DBNo, "zh_cn");
                if (RedStrategy[0] != "0")
                    TaskRedPrint_Strategy = "0";
                else
                    TaskRedPrint_Strategy = (RedStrategy[1] == string.Empty ? "0" : RedStrategy[1]);

                // With the strategy at "0" a new dock bill starts at 'N'. Any other strategy
                // value, for example "1", makes it start at 'X'.
                String ifPrintRed = "N";
                if (TaskRedPrint_Strategy != "0") //盘点差异强制红冲打印
                {
                    ifPrintRed = "X";
                }
                //判断任务是否完成
                sqlStr = "select ordercode,billtype from wh_stock_checktask where warehousecode = ? and ordercode = ? and status ='3'";
                // The single gate requires at least one task of the order in status '3'. The query
                // also reads billtype, which is used only for the log label. Any result other than
                // "0", including a failed query, returns "1" with the localized message.
                string[,] strUnDone = _WMSService._QueryData(sqlStr, DBNo, p_warehousecode, p_ordercode);
                if (strUnDone[0, 0] != "0")
                {
                    re_Str[0] = "1";
                    re_Str[1] = GetPointInfo("Business_PDNoStock", Language, DBNo);
                    return re_Str;
                }
                // Row 1, column 1 is the billtype of the first returned task. "0" labels the log
                // entry 任务盘点; any other value labels it 即时盘点.
                _billTypeName = strUnDone[1, 1] == "0" ? "任务盘点" : "即时盘点";
                //汇总
                using (OdbcConnection con = _WMSService.OpenConnection(_DBNo))
                {
                    if (con != null)
                    {
                        con.Open();
                        using (OdbcConnEx _conn = new OdbcConnEx(con))
                        {
                            try
                            {
                                _conn.BeginTraction();
                                // The grouping keys and the hstatus 'N' filter are the same as in
                                // fcreate_checkdock, so a bill grouped by either method is skipped
                                // by both afterwards.
                                sqlStr = "select distinct erp_corp,erp_warehouseid,ownercode from  wh_stock_checkbill_h a,wh_stock_checkbill_b b where a.ordercode = b.ordercode and isnull(hstatus,'N')='N' and a.ordercode='" + p_ordercode + "' ";
                                List<Hashtable> htabComInfo = _conn.QueryData(sqlStr);
                                if (htabComInfo == null)
                                {
                                    _conn.Rollback();
                                    con.Close();
                                    re_Str[0] = "-1";
                                    re_Str[1] = "生成盘点单失败";
                                    InLog("create_checkbill.create_checkdock,生成盘点单失败", "问题点:查询货主和EPR仓库失败\r\n" + "sql语句:" + sqlStr, p_makercode, DBNo);
                                    return re_Str;
                                }
                                if (htabComInfo.Count == 0)
                                {
                                    con.Close();
                                    re_Str[0] = "0";
                                    re_Str[1] = "汇总成功";
                                    return re_Str;
                                }
                                foreach (Hashtable htabCom in htabComInfo)
                                {
                                    string _expr_corp = _pf.IfNull(htabCom["erp_corp"]);
                                    string _erp_warehouseid = _pf.IfNull(htabCom["erp_warehouseid"]);
                                    string _owner = _pf.IfNull(htabCom["ownercode"]);
                                    string _getDate = string.Empty;
                                    sqlStr = "select  CONVERT(varchar(8), GETDATE(), 112)";
                                    string[,] _strDate = _WMSService._QueryData(sqlStr, DBNo);
                                    if (_strDate[0, 0] == "0")
                                    {
                                        _getDate = _strDate[1, 0];
                                    }
                                    else if (_strDate[0, 0] == "-1")
                                    {

                                        re_Str[0] = "-1";
                                        re_Str[1] = "生成盘点单失败";
                                        InLog("create_checkbill.create_checkdock,生成盘点单失败", "问题点:获取盘点差异单号失败\r\n" + "sql语句:" + sqlStr, p_makercode, DBNo);
                                        return re_Str;
                                    }
                                    string _getMaxas = string.Empty;
                                    // Each key group draws its own number. A bill spread over
                                    // three ERP warehouses therefore consumes three sequence
                                    // values for the day.
                                    string[] strOrdercode = GetOrdercode(p_warehousecode, DBNo);
                                    if (strOrdercode[0] == "0")
                                    {
                                        _getMaxas = strOrdercode[1];
                                    }
                                    else
                                    {
                                        SetLock(p_warehousecode, false, DBNo);
                                        re_Str[0] = "-1";
                                        re_Str[1] = "生成盘点单失败";
                                        InLog("create_checkbill.create_checkdock,生成盘点单失败", "问题点:获取最大盘点差异单号失败 \r\n错误信息:" + strOrdercode[1], p_makercode, DBNo);
                                        return re_Str;
                                    }
                                    // dockstatus and dockstatus_red both receive ifPrintRed, so
                                    // the two columns always start with the same value.
                                    sqlStr = "insert into wh_stock_checkdock_h (warehousecode,ownercode,billcode,ordercode,erp_corp,erp_warehouseid,billdate,billtime,status,doman,dockstatus,dockstatus_red) values ('"
                                        + p_warehousecode + "','" + _owner + "','" + _getMaxas + "','" + p_ordercode + "','" + _expr_corp + "','" + _erp_warehouseid + "',convert(varchar(10),getdate(),120),convert(varchar(10),getdate(),8),'1','" + SqlEscape(p_makercode) + "','"
                                        + ifPrintRed + "','"
                                        + ifPrintRed + "')";
                                    _conn.commandText = sqlStr;
                                    _conn.ExecuteScalar();
                                    // The loss lines are also grouped by the y-prefixed _in, _Pro
                                    // and _supplier values. Aliasing the y-prefixed columns to
                                    // plain names gives this query the same column names as the
                                    // overage query, so both loops read identical keys.
                                    sqlStr = "select INVCODE,isnull(yproducedate,'') as producedate,isnull(yexpirydate,'') as expirydate,isnull(yproducenum,'') as producenum,sum(cynum) as cynum,SUM(ynum) as ynum,SUM(num) as num,isnull(yproducenum_in,'') as producenum_in,isnull(yproducenum_Pro,'') as producenum_Pro,isnull(yproducenum_supplier,'') as producenum_supplier "
                                    + " from  wh_stock_checkbill_h a,wh_stock_checkbill_b b where a.ordercode=b.ordercode and a.ordercode='" + p_ordercode + "'  and erp_corp = '" + _expr_corp + "' and erp_warehouseid = '" + _erp_warehouseid + "' and ynum>0 and num=0 group by INVCODE,isnull(yproducedate,''),isnull(yexpirydate,''),isnull(yproducenum,''),isnull(yproducenum_in,''),isnull(yproducenum_Pro,''),isnull(yproducenum_supplier,'')";
                                    //汇总打印明细
                                    List<Hashtable> htabDecLeft = _conn.QueryData(sqlStr);
                                    // A null result means the query failed; the transaction rolls
                                    // back and the method returns "-1" with the failing SQL
                                    // logged.
                                    if (htabDecLeft == null)
                                    {
                                        _conn.Rollback();
                                        con.Close();
                                        re_Str[0] = "-1";
                                        re_Str[1] = "生成盘点单失败";
                                        InLog("create_checkbill.create_checkdock,生成盘点单失败", "问题点:查询wh_stock_checkbill_h信息失败 \r\n"
                                            + "sql语句:" + sqlStr, p_makercode, DBNo);
                                        return re_Str;
                                    }
                                    else if (htabDecLeft.Count == 0)
                                    { }
                                    else
                                    {
                                        foreach (Hashtable htabDec in htabDecLeft)
                                        {
                                            string _invcode = _pf.IfNull(htabDec["INVCODE"]);
                                            string _producedate = _pf.IfNull(htabDec["producedate"]);
                                            string _expirydate = _pf.IfNull(htabDec["expirydate"]);
                                            string _producenum = _pf.IfNull(htabDec["producenum"]);
                                            string _producenum_in = _pf.IfNull(htabDec["producenum_in"]);
                                            string _producenum_Pro = _pf.IfNull(htabDec["producenum_Pro"]);
                                            string _producenum_supplier = _pf.IfNull(htabDec["producenum_supplier"]);
                                            string _ynum = _pf.IfNull(htabDec["ynum"]);
                                            string _num = _pf.IfNull(htabDec["num"]);
                                            string _cynum = _pf.IfNull(htabDec["cynum"]);
                                            sqlStr = "insert into wh_stock_checkdock_b_daltetec(billcode,invcode,producedate,expirydate,producenum,cynum,ynum,num,producenum_in,producenum_Pro,producenum_supplier) values('" + _getMaxas + "','" + _invcode + "','" + _producedate + "','" + _expirydate + "','" + _producenum + "'," + _cynum + "," + _ynum + "," + _num + ",'" + _producenum_in + "','" + _producenum_Pro + "','" + _producenum_supplier + "')";
                                            _conn.commandText = sqlStr;
                                            _conn.ExecuteScalar();
                                        }
                                    }
                                    //盘盈
                                    sqlStr = "select INVCODE,isnull(producedate,'') as producedate,isnull(expirydate,'') as expirydate,isnull(producenum,'') as producenum,sum(cynum) as cynum,SUM(ynum) as ynum,SUM(num) as num,isnull(producenum_in,'') producenum_in,isnull(producenum_Pro,'') producenum_Pro,isnull(producenum_supplier,'') producenum_supplier "
                                    + " from  wh_stock_checkbill_h a,wh_stock_checkbill_b b where a.ordercode=b.ordercode and a.ordercode='" + p_ordercode + "'  and erp_corp = '" + _expr_corp + "' and erp_warehouseid = '" + _erp_warehouseid + "' and ynum=0 and num>0 group by INVCODE,isnull(producedate,''),isnull(expirydate,''),isnull(producenum,''),isnull(producenum_in,''),isnull(producenum_Pro,''),isnull(producenum_supplier,'')";

                                    // The overage query reads the plain _in, _Pro and _supplier
                                    // values. The staging inserts below carry them alongside date,
                                    // expiry and batch.
                                    List<Hashtable> htabOvpLeft = _conn.QueryData(sqlStr);
                                    if (htabOvpLeft == null)
                                    {
                                        _conn.Rollback();
                                        con.Close();
                                        re_Str[0] = "-1";
                                        re_Str[1] = "生成盘点单失败";
                                        InLog("create_checkbill.create_checkdock,生成盘点单失败", "问题点:查询wh_stock_checkbill_h信息失败 \r\n"
                                            + "sql语句:" + sqlStr, p_makercode, DBNo);
                                        return re_Str;
                                    }
                                    else if (htabOvpLeft.Count == 0)
                                    { }
                                    else
                                    {
                                        foreach (Hashtable htabOvp in htabOvpLeft)
                                        {
                                            string _invcode = _pf.IfNull(htabOvp["INVCODE"]);
                                            string _producedate = _pf.IfNull(htabOvp["producedate"]);
                                            string _expirydate = _pf.IfNull(htabOvp["expirydate"]);
                                            string _producenum = _pf.IfNull(htabOvp["producenum"]);
                                            string _producenum_in = _pf.IfNull(htabOvp["producenum_in"]);
                                            string _producenum_Pro = _pf.IfNull(htabOvp["producenum_Pro"]);
                                            string _producenum_supplier = _pf.IfNull(htabOvp["producenum_supplier"]);
                                            string _ynum = _pf.IfNull(htabOvp["ynum"]);
                                            string _num = _pf.IfNull(htabOvp["num"]);
                                            string _cynum = _pf.IfNull(htabOvp["cynum"]);
                                            sqlStr = "insert into wh_stock_checkdock_b_daltetec(billcode,invcode,producedate,expirydate,producenum,cynum,ynum,num,producenum_in,producenum_pro,producenum_supplier) values('" + _getMaxas + "','" + _invcode + "','" + _producedate + "','" + _expirydate + "','" + _producenum + "'," + _cynum + "," + _ynum + "," + _num + ",'" + _producenum_in + "','" + _producenum_Pro + "','" + _producenum_supplier + "')";
                                            _conn.commandText = sqlStr;
                                            _conn.ExecuteScalar();
                                        }
                                    }

                                    //汇总打印明细
                                    _conn.commandText = "insert into wh_stock_checkdock_b(billcode,invcode,producedate,expirydate,producenum,cynum,ynum,num,producenum_in,producenum_Pro,producenum_supplier) select billcode,invcode,producedate,expirydate,producenum,sum(cynum),sum(ynum),sum(num),producenum_in,producenum_Pro,producenum_supplier from wh_stock_checkdock_b_daltetec where billcode='" + _getMaxas + "' group by billcode,invcode,producedate,expirydate,producenum,producenum_in,producenum_Pro,producenum_supplier ";
                                    // The printed lines are now grouped by eight keys. A loss
                                    // group and an overage group merge only when the item, date,
                                    // expiry, batch and all three extra batch values are equal.
                                    _conn.ExecuteScalar();
                                }
                                //添加锁定
                                _conn.commandText = "update wh_stock_checkbill_h set hstatus = 'Y' where ordercode ='" + p_ordercode + "' ";
                                // This update runs after every group is written and before commit.
                                // A failure anywhere leaves hstatus at 'N', so the grouping can be
                                // retried.
                                _conn.ExecuteScalar();

                                // GetOrderOpationSQL returns SQL text built from the order, the
                                // billtype label, the action text, the caller and the warehouse.
                                // Executing it on _conn ties the log entry to this transaction, so
                                // it exists only if the grouping commits.
                                _conn.commandText = GetOrderOpationSQL(p_ordercode, _billTypeName, "确认盘点差异", p_makercode, p_warehousecode);
                                _conn.ExecuteScalar();

                                _conn.Commit();

                            }
                            catch (Exception e)
                            {
                                // The rollback removes every dock header, staging row, printed
                                // line and the log entry from this call.
                                _conn.Rollback();
                                con.Close();
                                re_Str[0] = "-1";
                                re_Str[1] = "汇总失败";
                                string _info = "汇总失败";
                                InLog(_info, getErrorRowNow(e.StackTrace, FileName) +
                                    "\r\n" + " 错误信息:" + e.Message + " \r\n sql语句:" + sqlStr, p_makercode, DBNo);
                                return re_Str;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                re_Str[0] = "-1";
                re_Str[1] = "汇总失败";
                string _info = "汇总失败";
                InLog(_info, getErrorRowNow(ex.StackTrace, FileName) +
                    "\r\n" + " 错误信息:" + ex.Message + " \r\n sql语句:" + sqlStr, p_makercode, DBNo);
                return re_Str;
            }
            re_Str[0] = "0";
            re_Str[1] = "汇总成功";
            return re_Str;
        }
        /// <summary>
        /// 盘点生成库存
        /// </summary>
        /// <param name="p_warehousecode"></param>
        /// <param name="p_ordercode"></param>
        /// <param name="Language"></param>
        /// <returns></returns>
        public string[] create_stock(string p_warehousecode, string p_ordercode, string p_makercode, string DBNo, string Language)
        {
            // Posts every bill line of a status '0' header into wh_stock inside one transaction. A
            // negative difference reduces the stock row matched by the y-prefixed date, expiry and
            // batch values; a zero or positive one adds to, or creates, the row matched by the
            // plain values. Each change is logged to wh_stock_changeinfo as type '03'. Afterwards
            // locations and stock are unfrozen and header, voucher and task statuses move on.
            // Business rejections return "1" and failures return "-1".
            string[] re_Str = new string[2];
            this.p_warehousecode = p_warehousecode.Trim();
            this.p_ordercode = p_ordercode.Trim();
            this.p_makercode = p_makercode.Trim();
            _DBNo = DBNo;
            string sqlStr = string.Empty;
            try
            {
                //汇总
                using (OdbcConnection con = _WMSService.OpenConnection(_DBNo))
                {
                    if (con != null)
                    {
                        con.Open();
                        using (OdbcConnEx _conn = new OdbcConnEx(con))
                        {
                            try
                            {
                                // Every stock change, change record and status update below runs
                                // in this one transaction.
                                _conn.BeginTraction();
                                // Ordering by location, item and cynum means that within one
                                // location and item the most negative differences are applied
                                // first. For example, -5 is applied before 0, and 0 before +3.
                                sqlStr = "select b.storagecode,b.palletcode,b.invcode,ynum,num,cynum,yproducedate,yexpirydate,yproducenum,producedate,expirydate,producenum,(select top 1 storagetype from bd_storageinfo where storagecode = b.storagecode) as storagetype,b.erp_corp,b.erp_warehouseid from wh_stock_checkbill_h a,wh_stock_checkbill_b b  where a.ordercode=b.ordercode and a.ordercode='" + SqlEscape(p_ordercode) + "' and a.warehousecode = '" + SqlEscape(p_warehousecode) + "' and status='0' order by storagecode,b.invcode,b.cynum";
                                List<Hashtable> htabdetailInfo = _conn.QueryData(sqlStr);


                                // A null result means the query failed; the transaction is rolled
                                // back and "-1" returned.
                                if (htabdetailInfo == null)
                                {
                                    _conn.Rollback();
                                    con.Close();
                                    re_Str[0] = "-1";
                                    re_Str[1] = "确认盘点差异失败";
                                    InLog("create_checkbill.create_stock,生成盘点库存失败", "问题点:查询wh_stock_checkbill_h信息失败 \r\n" + "sql语句:" + sqlStr, p_makercode, DBNo);
                                    return re_Str;
                                }
                                else if (htabdetailInfo.Count == 0)
                                {
                                    // No unposted lines, for example when the header is already at
                                    // '1', returns success without touching statuses.
                                    con.Close();
                                    re_Str[0] = "0";
                                    re_Str[1] = "汇总成功";
                                    return re_Str;
                                }
                                // These variables are declared once and overwritten for every
                                // line, so a value never carries over from one line to the next.
                                string _storagecode = string.Empty;
                                string _palletcode = string.Empty;
                                string _invcode = string.Empty;
                                string _ynum = string.Empty;
                                string _num = string.Empty;
                                string _cynum = string.Empty;
                                string _yproducedate = string.Empty;
                                string _yexpirydate = string.Empty;
                                string _yproducenum = string.Empty;
                                string _producedate = string.Empty;
                                string _expirydate = string.Empty;
                                string _producenum = string.Empty;
                                string _storagetype = string.Empty;

                                string _erp_corp = string.Empty;
                                string _erp_warehouseid = string.Empty;
                                foreach (Hashtable htabdetail in htabdetailInfo)
                                {
                                    _storagecode = _pf.IfNull(htabdetail["storagecode"]);
                                    _palletcode = _pf.IfNull(htabdetail["palletcode"]);
                                    _invcode = _pf.IfNull(htabdetail["invcode"]);
                                    _ynum = _pf.IfNull(htabdetail["ynum"]);
                                    _num = _pf.IfNull(htabdetail["num"]);
                                    _cynum = _pf.IfNull(htabdetail["cynum"]);
                                    _yproducedate = _pf.IfNull(htabdetail["yproducedate"]);
                                    _yexpirydate = _pf.IfNull(htabdetail["yexpirydate"]);
                                    _yproducenum = _pf.IfNull(htabdetail["yproducenum"]);
                                    _producedate = _pf.IfNull(htabdetail["producedate"]);
                                    _expirydate = _pf.IfNull(htabdetail["expirydate"]);
                                    _producenum = _pf.IfNull(htabdetail["producenum"]);
                                    _storagetype = _pf.IfNull(htabdetail["storagetype"]);
                                    _erp_corp = _pf.IfNull(htabdetail["erp_corp"]);
                                    _erp_warehouseid = _pf.IfNull(htabdetail["erp_warehouseid"]);
                                    //校验原库存问题
                                    sqlStr = "select storagecode from wh_stock where storagecode='" + _storagecode + "' and invcode='" + _invcode + "'  and isnull(ownercode,'')='" + _erp_corp + "' and isnull(palletcode,'')='" + _palletcode + "' and warehousecode='" + p_warehousecode + "' and isnull(producedate,'')='" + _yproducedate + "'   and isnull(expirydate,'')='" + _yexpirydate + "' and isnull(producenum,'')='" + _yproducenum + "' and isnull(num,0)-isnull(tasknum,0)+ isnull(" + _cynum + ",0) <0";
                                    // This pre-check runs for every line, positive or negative. A
                                    // stock row that matches location, item, owner (erp_corp),
                                    // pallet, warehouse and the y-prefixed date, expiry and batch
                                    // rejects the whole posting when num - tasknum + cynum is
                                    // below zero. Example: num 10, tasknum 4, cynum -7 gives -1
                                    // and rejects, while cynum -6 gives 0 and passes. This
                                    // overload is handed _conn rather than DBNo.
                                    string[,] _tres = _WMSService._QueryData(sqlStr, _conn);
                                    if (_tres[0, 0] == "0")
                                    {
                                        _conn.Rollback();
                                        re_Str[0] = "1";
                                        // The rollback undoes the lines already applied. The
                                        // localized message is filled with the location, the item
                                        // and the three y-prefixed values.
                                        re_Str[1] = string.Format(GetPointInfo("Business_YStockNumLessThanZero", Language, DBNo), _storagecode, _invcode, _yproducedate, _yexpirydate, _yproducenum);
                                        return re_Str;
                                    }
                                    else if (_tres[0, 0] == "-1")
                                    {
                                        re_Str[0] = "-1";
                                        re_Str[1] = "确认盘点差异失败";
                                        InLog("create_checkbill.create_stock,生成盘点库存失败", "问题点:校验原库存冲减数量查询出错\r\n错误信息:" + _tres[0, 1] + " \r\nsql语句:" + sqlStr, p_makercode, DBNo);
                                        return re_Str;
                                    }
                                    // Convert.ToDecimal throws on a non-numeric cynum, and the
                                    // catch rolls the posting back.
                                    if (Convert.ToDecimal(_cynum) < 0)
                                    {
                                        // The reduction needs a matching row that can absorb it.
                                        // The pre-check has already rejected rows that would go
                                        // below zero, so a "1" here means no stock row matches the
                                        // keys at all.
                                        sqlStr = "select storagecode from wh_stock where storagecode='" + _storagecode + "' and invcode='" + _invcode + "'  and isnull(ownercode,'')='" + _erp_corp + "' and isnull(palletcode,'')='" + _palletcode + "' and warehousecode='" + p_warehousecode + "' and isnull(producedate,'')='" + _yproducedate + "'   and isnull(expirydate,'')='" + _yexpirydate + "' and isnull(producenum,'')='" + _yproducenum + "' and isnull(num,0)-isnull(tasknum,0)+ isnull(" + _cynum + ",0) >= 0";
                                        string[,] _tresu = _WMSService._QueryData(sqlStr, _conn);
                                        if (_tresu[0, 0] == "1")
                                        {
                                            _conn.Rollback();
                                            re_Str[0] = "-1";
                                            re_Str[1] = "未查询到原库存";
                                            InLog("create_checkbill.create_stock,生成盘点库存失败", "问题点:查询原库存失败\r\n错误信息:" + _tresu[0, 1] + " \r\nsql语句:" + sqlStr, p_makercode, DBNo);
                                            return re_Str;
                                        }
                                        else if (_tresu[0, 0] == "-1")
                                        {
                                            re_Str[0] = "-1";
                                            re_Str[1] = "确认盘点差异失败";
                                            InLog("create_checkbill.create_stock,生成盘点库存失败", "问题点:查询原库存失败\r\n错误信息:" + _tresu[0, 1] + " \r\nsql语句:" + sqlStr, p_makercode, DBNo);
                                            return re_Str;
                                        }
                                        // The update repeats the availability filter, so only rows
                                        // able to take the reduction change. Every matching row is
                                        // reduced by the full cynum.
                                        _conn.commandText = "update wh_stock set num=num+" + _cynum + " where storagecode='" + _storagecode + "' and invcode='" + _invcode + "'  and isnull(ownercode,'')='" + _erp_corp + "' and isnull(palletcode,'')='" + _palletcode + "' and warehousecode='" + p_warehousecode + "' and isnull(producedate,'')='" + _yproducedate + "'   and isnull(expirydate,'')='" + _yexpirydate + "' and isnull(producenum,'')='" + _yproducenum + "' and isnull(num,0)-isnull(tasknum,0)+ isnull(" + _cynum + ",0) >= 0";
                                        _conn.ExecuteScalar();
                                        // The change record is inserted after the update, so its
                                        // ynum is the already reduced quantity and its cnum holds
                                        // the difference. The record carries type '03', the order
                                        // code, and today's date and time.
                                        _conn.commandText = " insert into wh_stock_changeinfo (stockID,ownercode,warehousecode,storagecode,palletcode,storagetype,inbatch,invcode,ynum,ytasknum,cnum,producedate,expirydate,producenum,ordercode,type,DODATE,dotime,erp_warehouseid) select ID,ownercode, warehousecode, storagecode, palletcode, storagetype, inbatch, invcode, num, tasknum," +
                                        _cynum + ", producedate, expirydate, producenum, '" + p_ordercode + "','03',convert(varchar(10),GETDATE(),120),convert(varchar(10),GETDATE(),8),erp_warehouseid from wh_stock a   where storagecode='" + _storagecode + "' and invcode='" + _invcode + "'  and isnull(palletcode,'')='" + _palletcode + "' and warehousecode='" + p_warehousecode + "' and isnull(producedate,'')='" + _yproducedate + "'   and isnull(expirydate,'')='" + _yexpirydate + "' and isnull(producenum,'')='" + _yproducenum + "'";
                                        _conn.ExecuteScalar();
                                    }
                                    else
                                    {
                                        // With cynum at zero or above, the availability filter
                                        // only keeps rows whose num is at least tasknum minus
                                        // cynum. The plain date, expiry and batch values decide
                                        // which row the increase goes to.
                                        sqlStr = "select count(*) from wh_stock where storagecode='" + _storagecode + "' and invcode='" + _invcode + "'  and isnull(ownercode,'')='" + _erp_corp + "' and isnull(palletcode,'')='" + _palletcode + "' and warehousecode='" + p_warehousecode + "' and isnull(producedate,'')='" + _producedate + "'   and isnull(expirydate,'')='" + _expirydate + "' and isnull(producenum,'')='" + _producenum + "' and isnull(num,0)-isnull(tasknum,0)+ isnull(" + _cynum + ",0) >= 0";
                                        string[,] _res = _WMSService._QueryData(sqlStr, _conn);
                                        // A "-1" result is handled below. A "1" result cannot
                                        // occur, because a count query always returns one row.
                                        if (_res[0, 0] == "0")
                                        {
                                            // Exactly one match is increased in place. A count of
                                            // "0", or of more than one, takes the branch that
                                            // inserts a new stock row.
                                            if (_res[1, 0] == "1")
                                            {
                                                _conn.commandText = "update wh_stock set num=num+" + _cynum + " where storagecode='" + _storagecode + "' and invcode='" + _invcode + "'  and isnull(ownercode,'')='" + _erp_corp + "' and isnull(palletcode,'')='" + _palletcode + "' and warehousecode='" + p_warehousecode + "' and isnull(producedate,'')='" + _producedate + "'   and isnull(expirydate,'')='" + _expirydate + "' and isnull(producenum,'')='" + _producenum + "' and isnull(num,0)-isnull(tasknum,0)+ isnull(" + _cynum + ",0) >= 0";
                                                _conn.ExecuteScalar();
                                                _conn.commandText = " insert into wh_stock_changeinfo (stockID,ownercode,warehousecode,storagecode,palletcode,storagetype,inbatch,invcode,ynum,ytasknum,cnum,producedate,expirydate,producenum,ordercode,type,DODATE,dotime,erp_warehouseid) select ID,ownercode, warehousecode, storagecode, palletcode, storagetype, inbatch, invcode, num, tasknum," + _cynum +
                                                ", producedate, expirydate, producenum, '" + p_ordercode + "','03',convert(varchar(10),GETDATE(),120),convert(varchar(10),GETDATE(),8),erp_warehouseid from wh_stock a   where storagecode='" + _storagecode + "' and invcode='" + _invcode + "'  and isnull(ownercode,'')='" + _erp_corp + "' and isnull(palletcode,'')='" + _palletcode + "' and warehousecode='" + p_warehousecode + "' and isnull(producedate,'')='" + _producedate + "'   and isnull(expirydate,'')='" + _expirydate + "' and isnull(producenum,'')='" + _producenum + "'";
                                                _conn.ExecuteScalar();
                                            }
                                            else
                                            {
                                                string _ownercode_new = string.Empty;
                                                string _areacode_new = string.Empty;
                                                // This location lookup uses DBNo, not _conn. A
                                                // location owner that is non-empty and differs from
                                                // erp_corp rejects with "1". An empty owner is
                                                // accepted and the new row takes erp_corp. When the
                                                // location row is missing ("1"), owner and area both
                                                // stay empty.
                                                sqlStr = "select isnull(ownercode,''),areacode from bd_storageinfo where storagecode = '" + _storagecode + "'";
                                                string[,] _strOSa = _WMSService._QueryData(sqlStr, DBNo);
                                                if (_strOSa[0, 0] == "0")
                                                {
                                                    // Example: a location owned by O2 receiving a line
                                                    // whose erp_corp is O1 rejects. The same location
                                                    // with no owner accepts the line and the new row is
                                                    // stored under O1.
                                                    if (_strOSa[1, 0] != "" && _strOSa[1, 0] != _erp_corp)
                                                    {
                                                        re_Str[0] = "1";
                                                        re_Str[1] = string.Format(GetPointInfo("Business_YOwnerDifferentNOwner", Language, DBNo), _strOSa[1, 0], _erp_corp);
                                                        return re_Str;
                                                    }
                                                    _ownercode_new = _erp_corp;
                                                    _areacode_new = _strOSa[1, 1];
                                                }
                                                else if (_strOSa[0, 0] == "-1")
                                                {
                                                    re_Str[0] = "-1";
                                                    re_Str[1] = "确认盘点差异失败";
                                                    InLog("create_checkbill.create_stock,生成盘点库存失败", "问题点:获取库位对应区域出错\r\n错误信息:" + _strOSa[0, 1] + " \r\nsql语句:" + sqlStr, p_makercode, DBNo);
                                                    return re_Str;
                                                }
                                                string _package_h = string.Empty;
                                                string _qualitydaynum_h = string.Empty;
                                                // The package content comes from dbo.getpackage, and
                                                // qualitydaynum comes from the item master. A
                                                // missing item row leaves both empty.
                                                sqlStr = "select dbo.getpackage(invcode),qualitydaynum from bd_inventoryinfo where invcode ='" + _invcode + "'";
                                                string[,] _strInv = _WMSService._QueryData(sqlStr, DBNo);
                                                if (_strInv[0, 0] == "0")
                                                {
                                                    _package_h = _strInv[1, 0];
                                                    _qualitydaynum_h = _strInv[1, 1];
                                                }
                                                else if (_strInv[0, 0] == "-1")
                                                {
                                                    re_Str[0] = "-1";
                                                    re_Str[1] = "确认盘点差异失败";
                                                    InLog("create_checkbill.create_stock,生成盘点库存失败", "问题点:获取包装含量出错\r\n错误信息:" + _strInv[0, 1] + " \r\nsql语句:" + sqlStr, p_makercode, DBNo);
                                                    return re_Str;
                                                }

                                                // The new row has inbatch set to today, num equal to
                                                // cynum, tasknum 0 and freezestatus '0'. Its package
                                                // is cynum divided by the content in decimal: 24
                                                // with content 12 gives 2, and 5 with content 2
                                                // gives 2.5. A zero content throws
                                                // DivideByZeroException and an empty one throws
                                                // FormatException; the catch rolls back both.
                                                _conn.commandText = " insert into wh_stock (ownercode, warehousecode, storagecode, palletcode, storagetype, inbatch, invcode, num, tasknum, package, qualitydaynum, producedate, expirydate, producenum, freezestatus, areacode,custcode,erp_warehouseid) " +
                                                "values('" + _ownercode_new + "','" + p_warehousecode + "','" + _storagecode + "','" + _palletcode + "','" + _storagetype + "',CONVERT(varchar(10), GETDATE(), 120),'" + _invcode + "'," + _cynum + ",0," + (decimal.Parse(_cynum) / decimal.Parse(_package_h)) + "," + _qualitydaynum_h + ",'" + _producedate + "','" + _expirydate + "','" + _producenum + "','0','" + _areacode_new + "','','" + _erp_warehouseid + "')";
                                                _conn.ExecuteScalar();
                                                // The change record reads the just-inserted row back
                                                // by all its keys, so its ynum equals cynum.
                                                _conn.commandText = " insert into wh_stock_changeinfo (stockID,ownercode,warehousecode,storagecode,palletcode,storagetype,inbatch,invcode,ynum,ytasknum,cnum,producedate,expirydate,producenum,ordercode,type,DODATE,dotime,erp_warehouseid) select ID,ownercode, warehousecode, storagecode, palletcode, storagetype, inbatch, invcode, num, tasknum," + _cynum + ", producedate, expirydate, producenum, '" + p_ordercode + "','03',convert(varchar(10),GETDATE(),120),convert(varchar(10),GETDATE(),8),erp_warehouseid from wh_stock a   where storagecode='" + _storagecode + "' and invcode='" + _invcode + "'  and isnull(ownercode,'')='" + _erp_corp + "' and isnull(palletcode,'')='" + _palletcode + "' and warehousecode='" + p_warehousecode + "' and isnull(producedate,'')='" + _producedate + "'   and isnull(expirydate,'')='" + _expirydate + "' and isnull(producenum,'')='" + _producenum + "'";
                                                _conn.ExecuteScalar();
                                            }
                                        }
                                        else if (_res[0, 0] == "-1")
                                        {
                                            re_Str[0] = "-1";
                                            re_Str[1] = "确认盘点差异失败";
                                            InLog("create_checkbill.create_stock,生成盘点库存失败", "问题点:\r\n错误信息:获取原库存可冲减数失败" + _res[0, 1] + " \r\nsql语句:" + sqlStr, p_makercode, DBNo);
                                            return re_Str;
                                        }
                                    }
                                }
                                //释放库位
                                _conn.commandText = " update bd_storageinfo set freezestatus='0',freezetype='' where storagecode in (select storagecode from wh_stock_checktask where ordercode='" + p_ordercode + "' and warehousecode = '" + p_warehousecode + "' and status<>'X')";
                                // These closing steps run once, after all lines. Locations are
                                // unfrozen only for tasks not at 'X'. The filter is evaluated
                                // here, before the task updates below change any status.
                                _conn.ExecuteScalar();
                                //释放库存
                                _conn.commandText = " update wh_stock set freezestatus='0' where storagecode in (select storagecode from wh_stock_checktask where ordercode='" + p_ordercode + "' and warehousecode = '" + p_warehousecode + "')";
                                // Stock on every task location of the order is unfrozen, whatever
                                // the task's status, including 'X'.
                                _conn.ExecuteScalar();
                                //更新单据头表
                                _conn.commandText = " update wh_stock_checkbill_h set status='1',orderdate=CONVERT(varchar(10),GETDATE(),120),ordertime = CONVERT(varchar(10),GETDATE(),8)  where ordercode='" + p_ordercode + "' and warehousecode = '" + p_warehousecode + "' ";
                                // Header status '1' makes DoHZ refuse a rebuild, and this method's
                                // own query finds no status '0' lines on a rerun.
                                _conn.ExecuteScalar();
                                //更新明细表
                                _conn.commandText = " update wh_stock_checkvouch set status='3' where ordercode='" + p_ordercode + "' and warehousecode = '" + p_warehousecode + "' and status<>'X'";
                                // Vouchers already at 'X' keep that status; all the others move to
                                // '3'.
                                _conn.ExecuteScalar();
                                //更新任务表
                                _conn.commandText = " update wh_stock_checktask set status='3' where ordercode='" + p_ordercode + "' and warehousecode = '" + p_warehousecode + "'";
                                // This update has to precede the next one. It first sets every
                                // task of the order to '3'.
                                _conn.ExecuteScalar();
                                //更新作废的任务
                                _conn.commandText = " update wh_stock_checktask set status='X' where ordercode='" + p_ordercode + "' and warehousecode = '" + p_warehousecode + "' " +
                                    " and storagecode not in(select storagecode from wh_stock_checkvouch where ordercode = '" + p_ordercode + "')";
                                // Tasks whose location has no voucher in the order then move from
                                // '3' to 'X'. Reversing the two updates would let the blanket '3'
                                // overwrite these 'X' values.
                                _conn.ExecuteScalar();
                                _conn.Commit();
                            }
                            catch (Exception e)
                            {
                                // The rollback undoes every stock change, change record and status
                                // update of this call.
                                _conn.Rollback();
                                con.Close();
                                re_Str[0] = "-1";
                                re_Str[1] = "汇总失败";
                                string _info = "汇总失败";
                                InLog(_info, getErrorRowNow(e.StackTrace, FileName) +
                                    "\r\n" + " 错误信息:" + e.Message + " \r\n sql语句:" + sqlStr, p_makercode, DBNo);
                                return re_Str;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                re_Str[0] = "-1";
                re_Str[1] = "汇总失败";
                string _info = "汇总失败";
                InLog(_info, getErrorRowNow(ex.StackTrace, FileName) +
                    "\r\n" + " 错误信息:" + ex.Message + " \r\n sql语句:" + sqlStr, p_makercode, DBNo);
                return re_Str;
            }
            re_Str[0] = "0";
            re_Str[1] = "汇总成功";
            return re_Str;
        }
        /// <summary>
        /// 生成盘点差异单号
        /// </summary>
        /// <param name="p_warehousecode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetOrdercode(string p_warehousecode, string DBNo)
        {
            // Issues the next dock bill number for a warehouse. The number is "P", then the
            // warehouse code, the server date as yyyymmdd (style 112) and a five-digit daily
            // sequence. The new number is recorded in wh_stockcheckdock_ordercode so the next call
            // continues from it. Returns {"0", number} on success, or {"-1", error text plus SQL}
            // on failure.
            string[] re_Str = new string[2];
            string myOrdercode = string.Empty;
            // 获取日期
            string _sqlselectpd = "select  CONVERT(varchar(8), GETDATE(), 112)";
            // If the date query returns "1", myOrdercode stays empty and the number is built
            // without a date.
            string[,] _strgetDate = _WMSService._QueryData(_sqlselectpd, DBNo);
            if (_strgetDate[0, 0] == "0")
            {
                myOrdercode = _strgetDate[1, 0];
            }
            else if (_strgetDate[0, 0] == "-1")
            {
                re_Str[0] = "-1";
                re_Str[1] = _strgetDate[0, 1] + "\r\n sql语句" + _sqlselectpd;
                return re_Str;
            }
            // 获取顺序单号
            string _getMaxas = string.Empty;
            // The query takes the warehouse's highest code for today. The sequence is read as 5
            // characters from position 12. That matches the layout built below only when the
            // warehouse code is two characters: "P" (1) plus code (2) plus date (8) puts the
            // sequence at position 12.
            _sqlselectpd = "select top 1 isnull((substring(ordercode,12,5)) ,'0') from wh_stockcheckdock_ordercode where warehousecode = '" + p_warehousecode + "' and orderdate =convert(varchar(10),getdate(),120) order by ordercode desc";
            string[,] _strgetMaxas = _WMSService._QueryData(_sqlselectpd, DBNo);
            if (_strgetMaxas[0, 0] == "0")
            {
                _getMaxas = _strgetMaxas[1, 0];
                // Convert.ToInt32 throws on a non-numeric substring. This method does not catch
                // it; the callers' try blocks do.
                int _newMaxas = Convert.ToInt32(_getMaxas);
                // Adding 100001 and dropping the leading digit gives the next value zero-padded to
                // five digits. Example: "00007" becomes 7 + 100001 = 100008, which yields "00008".
                // "99999" becomes 200000, which yields "00000".
                _newMaxas = _newMaxas + 100001;
                _getMaxas = Convert.ToString(_newMaxas).Substring(1, 5);
            }
            else if (_strgetMaxas[0, 0] == "1")
            {
                // No code yet today for this warehouse starts the sequence at "00001".
                _getMaxas = "00001";
            }
            else if (_strgetMaxas[0, 0] == "-1")
            {
                re_Str[0] = "-1";
                re_Str[1] = _strgetMaxas[0, 1] + "\r\n sql语句" + _sqlselectpd;
                return re_Str;
            }
            // Example layout: warehouse "01" gives "P01", then the eight date digits, then "00001"
            // on the first call of the day.
            string _ordercode = "P" + p_warehousecode.Trim() + myOrdercode.Trim() + _getMaxas.Trim();
            // The orderdate is stored in yyyy-mm-dd form (style 120), the same form the lookup
            // above compares against, so the next call finds this row.
            string _insertord = "insert into wh_stockcheckdock_ordercode (warehousecode,ordercode,orderdate) values('"
                + p_warehousecode + "','" + _ordercode + "',convert(varchar(10),getdate(),120))";
            string[] res_ord = _WMSService.ExecSQL(_insertord, DBNo);
            if (res_ord[0] == "0")
            { }
            else if (res_ord[0] == "-1")
            {
                re_Str[0] = "-1";
                re_Str[1] = res_ord[1] + "\r\n sql语句" + _insertord;
                return re_Str;
            }
            re_Str[0] = "0";
            re_Str[1] = _ordercode;
            return re_Str;
        }
        /// <summary>
        /// 差异替代物料确认
        /// </summary>
        /// <param name="warehousecode"></param>
        /// <param name="ordercode"></param>
        /// <param name="userID"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] Confirm_CY(string warehousecode, string ordercode, string userID, string DBNo)
        {
            // Confirms the differences of a _bom count order without an explicit transaction. It
            // checks task and voucher statuses, then computes set-count differences for parent
            // items and summed differences for single items. It queues stock inserts or increments
            // and row confirmations, and finally sends every statement in one ExecSQLS call. Any
            // return before that call writes nothing, because until then the statements exist only
            // in sqlList.
            string[] re_Str = new string[2];
            string _expr_corp = String.Empty;
            string _warehouse_id = String.Empty;
            string _owner = String.Empty;
            string _stockid = String.Empty;
            string _areacode = String.Empty;
            string _storagcode = String.Empty;
            string _palletcode = String.Empty;
            string _invcode = String.Empty;
            string _pdate = String.Empty;
            string _edate = String.Empty;
            string _pnum = String.Empty;
            string _num = String.Empty;
            string _sqlStr = string.Empty;
            string _id = string.Empty;
            string _pdate_in=String.Empty;
            string _pdate_pro = String.Empty;
            string _pdate_supplier = String.Empty;
            // Every write is collected here in execution order and sent as one batch at the end.
            List<string> sqlList = new List<string>();
            string _type = string.Empty;
            //检测任务是否已完成
            _sqlStr = "select distinct  status from  wh_stock_checktask_bom where ordercode=?   and warehousecode=? order by status ";
            // Statuses are sorted as strings and only the first one, the lowest, is examined. A
            // set of {'0','2'} stops at '0', {'1','2'} at '1', and {'3'} alone rejects as already
            // generated. {'2','3'} passes because '2' comes first, and no task rows ("1") passes
            // as well.
            string[,] _strArr = _WMSService._QueryData(_sqlStr, DBNo, ordercode, warehousecode);
            if (_strArr[0, 0] == "0")
            {
                if (_strArr[1, 0] == "1")
                {
                    re_Str[0] = "1";
                    re_Str[1] = "盘点任务单中有未盘点确认明细，请检查";
                    return re_Str;
                }
                else if (_strArr[1, 0] == "3")
                {
                    re_Str[0] = "1";
                    re_Str[1] = "该盘点任务单已全部生成库存，无需确认差异";
                    return re_Str;
                }
                else if (_strArr[1, 0] == "0")
                {
                    re_Str[0] = "1";
                    re_Str[1] = "该盘点任务单中有未作业的盘点明细，请检查";
                    return re_Str;
                }
            }
            else if (_strArr[0, 0] == "-1")
            {
                re_Str[0] = "-1";
                re_Str[1] = "检测盘点任务状态失败，请重试";
                // If InLog itself fails, its error is appended to the returned message, so the
                // caller sees both failures.
                string[] strErrorInfo = InLog("create_checkbill.Confirm_CY,检测盘点任务状态失败", "原因:" + _strArr[0, 1] + " sql语句" + _sqlStr, p_makercode, DBNo);
                if (strErrorInfo[0] != "0")
                {
                    re_Str[0] = "-1";
                    re_Str[1] += "  记录系统错误信息失败,本次错误信息为:" + _strArr[0, 1] + " 记录错误信息失败的错误为:" + strErrorInfo[1];
                }
                return re_Str;
            }
            //判断是否已产生盘点差异
            _sqlStr = "select id from wh_stock_checkvouch_bom where ordercode=? and status<>'2' and warehousecode=?";
            // Any voucher of the order whose status is not '2' rejects, so every voucher must be
            // differenced before confirmation.
            _strArr = _WMSService._QueryData(_sqlStr, DBNo, ordercode, warehousecode);
            if (_strArr[0, 0] == "0")
            {
                re_Str[0] = "1";
                re_Str[1] = "盘点任务单中有未生成差异的明细，请检查";
                return re_Str;
            }
            else if (_strArr[0, 0] == "-1")
            {
                re_Str[0] = "-1";
                re_Str[1] = "检测盘点明细是否生成差异失败，请重试";
                string[] strErrorInfo = InLog("create_checkbill.Confirm_CY,检测盘点明细是否生成差异失败", "原因:" + _strArr[0, 1] + " sql语句" + _sqlStr, p_makercode, DBNo);
                if (strErrorInfo[0] != "0")
                {
                    re_Str[0] = "-1";
                    re_Str[1] += "  记录系统错误信息失败,本次错误信息为:" + _strArr[0, 1] + " 记录错误信息失败的错误为:" + strErrorInfo[1];
                }
                return re_Str;
            }
            //获取货主,erp_warehouseid,checktype,deptcode
            _sqlStr = "select distinct ownercode,erp_warehouseid,checktype,deptcode from  wh_stock_checkdifference_bom where ordercode=? and warehousecode=? and isnull(status,'0')='0'";
            // Only the first distinct combination is used. Its ownercode goes to _expr_corp,
            // erp_warehouseid to _warehouse_id, checktype to _type and deptcode to _owner, and all
            // four feed the header insert. No unconfirmed difference row rejects with "1".
            _strArr = _WMSService._QueryData(_sqlStr, DBNo, ordercode, warehousecode);
            if (_strArr[0, 0] == "0")
            {
                _expr_corp = _strArr[1, 0];
                _warehouse_id = _strArr[1, 1];
                _type = _strArr[1, 2];
                _owner = _strArr[1, 3];
            }
            else
            {
                if (_strArr[0, 0] == "1")
                {
                    re_Str[0] = "1";
                    re_Str[1] = "盘点单" + ordercode + "不存在未确认的差异";
                    return re_Str;
                }
                re_Str[0] = "-1";
                re_Str[1] = "获取盘点差异信息失败，请重试";
                string[] strErrorInfo = InLog("create_checkbill.Confirm_CY,获取盘点类型、部门等信息失败", "原因:" + _strArr[0, 1] + " sql语句" + _sqlStr, p_makercode, DBNo);
                if (strErrorInfo[0] != "0")
                {
                    re_Str[0] = "-1";
                    re_Str[1] += "  记录系统错误信息失败,本次错误信息为:" + _strArr[0, 1] + " 记录错误信息失败的错误为:" + strErrorInfo[1];
                }
                return re_Str;
            }
            //生成组套差异
            _sqlStr = "select distinct invcode_f,bomcode,erp_warehouseid,ownercode,checktype,deptcode from wh_stock_checkdifference_bom where  ordercode='" + ordercode + "' and warehousecode='" + warehousecode + "'  and isnull(invcode_f,'')<>'' and isnull(status,'0')='0' ";
            // The query selects each distinct parent item and BOM among unconfirmed difference
            // rows. Each pair gets one difference row measured in sets.
            _strArr = _WMSService._QueryData(_sqlStr, DBNo);
            if (_strArr[0, 0] == "0")
            {
                string _invcode_bom = string.Empty;
                string _bomcode_bom = string.Empty;
                string _erp_wh_bom = string.Empty;
                string _owner_bom = string.Empty;
                decimal _stocknum_bom = 0;
                decimal _pdnum_bom = 0;
                decimal _cydif_bom = 0;
                // Row 0 of the result is the status row, so the data rows start at 1.
                for (int i = 1; i < _strArr.GetLongLength(0); i++)
                {
                    _invcode_bom = _strArr[i, 0];
                    _bomcode_bom = _strArr[i, 1];
                    _erp_wh_bom = _strArr[i, 2];
                    _owner_bom = _strArr[i, 3];
                    //计算原始套开件数
                    _sqlStr = "select isnull(min(FLOOR(isnull(b.Num,0)/a.Num)),0) from v_BomInfo a left join v_stock_invsum b on a.Invcode_c=b.invcode and b.ownercode='" + _owner_bom + "' and b.erp_warehouseid ='" + _erp_wh_bom + "'  and b.warehousecode='" + warehousecode + "' where a.Invcode_f='" + _invcode_bom + "' and a.BomCode='" + _bomcode_bom + "'";
                    // Current sets are the minimum, over all components, of floor(stock / quantity
                    // per set). The left join turns a component with no stock into 0 sets.
                    // Example: A needs 2 and B needs 3, with stock A 10 and B 12; floor gives 5
                    // and 4, so the result is 4 sets.
                    string[,] _strNum = _WMSService._QueryData(_sqlStr, DBNo);
                    if (_strNum[0, 0] == "0")
                    {
                        _stocknum_bom = Decimal.Parse(_strNum[1, 0]);
                    }
                    else if (_strNum[0, 0] == "-1")
                    {
                        re_Str[0] = "-1";
                        re_Str[1] = "生成组套产品盘点差异失败，请重试";
                        string[] strErrorInfo = InLog("create_checkbill.Confirm_CY,获取当前库存最小父件套数失败", "原因:" + _strNum[0, 1] + " sql语句" + _sqlStr, p_makercode, DBNo);
                        if (strErrorInfo[0] != "0")
                        {
                            re_Str[0] = "-1";
                            re_Str[1] += "  记录系统错误信息失败,本次错误信息为:" + _strNum[0, 1] + " 记录错误信息失败的错误为:" + strErrorInfo[1];
                        }
                        return re_Str;
                    }
                    //计算盘点后套开件数
                    _sqlStr = "select  isnull(min(FLOOR(isnull(cc.Num,0)/xx.Num)),0) from v_BomInfo xx left join " +
                        " (select invcode,SUM(num) as num from (" +
                        "  select a.invcode,a.num from v_stock_invsum a,v_BomInfo b where a.invcode=b.Invcode_c and b.Invcode_f='" + _invcode_bom + "' and a.erp_warehouseid='" + _erp_wh_bom + "'  union all" +
                        "  select invcode,Cy_num as num from wh_stock_checkdifference_bom where invcode_f='" + _invcode_bom + "' and erp_warehouseid='" + _erp_wh_bom + "' and ordercode='" + ordercode + "') aa group by invcode) cc " +
                        "on xx.Invcode_c=cc.invcode where invcode_f='" + _invcode_bom + "'";
                    // Sets after counting apply the same minimum and floor to each component's
                    // stock plus its Cy_num from this order. Continuing the example, a Cy_num of
                    // -3 on A leaves 7, which gives floor 3; B still gives 4, so the result is 3
                    // sets.
                    _strNum = _WMSService._QueryData(_sqlStr, DBNo);
                    if (_strNum[0, 0] == "0")
                    {
                        _pdnum_bom = Decimal.Parse(_strNum[1, 0]);
                    }
                    else if (_strNum[0, 0] == "-1")
                    {
                        re_Str[0] = "-1";
                        re_Str[1] = "生成组套产品盘点差异失败，请重试";
                        string[] strErrorInfo = InLog("create_checkbill.Confirm_CY,获取盘点后库存最小父件套数失败", "原因:" + _strNum[0, 1] + " sql语句" + _sqlStr, p_makercode, DBNo);
                        if (strErrorInfo[0] != "0")
                        {
                            re_Str[0] = "-1";
                            re_Str[1] += "  记录系统错误信息失败,本次错误信息为:" + _strNum[0, 1] + " 记录错误信息失败的错误为:" + strErrorInfo[1];
                        }
                        return re_Str;
                    }
                    // The example gives 3 - 4 = -1 set. The row stores this difference with both
                    // set counts, under the order code as billcode.
                    _cydif_bom = _pdnum_bom - _stocknum_bom;
                    _sqlStr = "insert into wh_stock_checkdock_b_bom(billcode,invcode,cynum,stocknum,pdnum) values('" + ordercode + "','" + _invcode_bom + "'," + _cydif_bom + "," + _stocknum_bom + "," + _pdnum_bom + ")";
                    sqlList.Add(_sqlStr);
                }
            }
            else if (_strArr[0, 0] == "-1")
            {
                re_Str[0] = "-1";
                re_Str[1] = "生成组套产品盘点差异失败，请重试";
                string[] strErrorInfo = InLog("create_checkbill.Confirm_CY,生成组套产品盘点差异失败", "原因:" + _strArr[0, 1] + " sql语句" + _sqlStr, p_makercode, DBNo);
                if (strErrorInfo[0] != "0")
                {
                    re_Str[0] = "-1";
                    re_Str[1] += "  记录系统错误信息失败,本次错误信息为:" + _strArr[0, 1] + " 记录错误信息失败的错误为:" + strErrorInfo[1];
                }
                return re_Str;
            }
            //单品生成差异
            _sqlStr = "insert into wh_stock_checkdock_b_bom(billcode,invcode,cynum,stocknum,pdnum) select ordercode,invcode,sum(isnull(Cy_num,0)) as Cy_num,sum(isnull(stocknum,0)),sum(isnull(N_num,0)) from wh_stock_checkdifference_bom where ordercode='" + ordercode + "' and isnull(invcode_f,'')=''  and isnull(status,'0')='0' group by ordercode,invcode having  sum(isnull(Cy_num,0))<>0";
            // Single items (no parent) are summed per item. A group whose Cy_num nets to zero is
            // dropped by the having clause, so +2 and -2 on one item add no line.
            sqlList.Add(_sqlStr);
            //生成盘点差异汇总单
            _sqlStr = "insert into wh_stock_checkdock_h_bom(warehousecode,ownercode,billcode,erp_corp,erp_warehouseid,billdate,billtime,doman,dockstatus,dockstatus_red,checktype,deptcode) values('" + warehousecode + "','" + _expr_corp + "','" + ordercode + "','" + _expr_corp + "','" + _warehouse_id + "',convert(varchar(10),getdate(),120),convert(varchar(8),getdate(),114),'" + SqlEscape(userID) + "','N','N','" + _type + "','" + _owner + "')";
            // ownercode and erp_corp both receive _expr_corp, and billcode is the order code
            // itself rather than a GetOrdercode number. The time uses style 114 cut to 8
            // characters (hh:mi:ss). dockstatus and dockstatus_red both start at 'N'.
            sqlList.Add(_sqlStr);
            //实物数量反写库存
            _sqlStr = "select ownercode,areacode,storagecode,palletcode,invcode,producedate,expirydate,producenum,Cy_Num,isnull(stockid,''),erp_warehouseid,ID,checktype,deptcode,isnull(producenum_in,''),isnull(producenum_Pro,''),isnull(producenum_supplier,'') from  wh_stock_checkdifference_bom where ordercode='" + ordercode + "' and warehousecode='" + warehousecode + "' and isnull(status,'0')='0' ";
            // Every unconfirmed difference row of the order is turned into a stock change plus a
            // confirmation update.
            _strArr = _WMSService._QueryData(_sqlStr, DBNo);
            if (_strArr[0, 0] == "0")
            {
                for (int i = 1; i < _strArr.GetLongLength(0); i++)
                {
                    _expr_corp = _strArr[i, 0];
                    _areacode = _strArr[i, 1];
                    _storagcode = _strArr[i, 2];
                    _palletcode = _strArr[i, 3];
                    _invcode = _strArr[i, 4];
                    _pdate = _strArr[i, 5];
                    _edate = _strArr[i, 6];
                    _pnum = _strArr[i, 7];
                    _num = _strArr[i, 8];
                    _stockid = _strArr[i, 9];
                    _warehouse_id = _strArr[i, 10];
                    _id = _strArr[i, 11];
                    _pdate_in = _strArr[i, 14];
                    _pdate_pro = _strArr[i, 15];
                    _pdate_supplier = _strArr[i, 16];

                    // The row's values go to CheckInStock with Cy_num as both quantities. Any
                    // result other than "0" returns that message with code "1" and drops the
                    // queued list. decimal.Parse throws on a non-numeric Cy_num, and this method
                    // does not catch it.
                    string[] strCheckStock = _WMSService.CheckInStock(warehousecode, _expr_corp, _warehouse_id, _storagcode, _storagcode, "", _invcode, decimal.Parse(_num), decimal.Parse(_num), _pnum, _edate, 
                    "insert", DBNo, "zh_cn", _pdate_in, _pdate_pro, _pdate_supplier, "");
                    if (strCheckStock[0] != "0")
                    {
                        re_Str[0] = "1";
                        re_Str[1] = strCheckStock[1];
                        return re_Str;
                    }
                    // An empty or "-1" stockid takes the insert path. The new row gets num equal
                    // to Cy_num, tasknum 0, package 1 and qualitydaynum 0. month is characters 6-7
                    // of producedate, which is MM for a yyyy-MM-dd value, or '' when producedate
                    // is empty.
                    if (_stockid == "" || _stockid == "-1")
                    {
                        _sqlStr = "insert into wh_stock(ownercode,warehousecode,storagecode,palletcode,storagetype,inbatch,invcode,num,tasknum,package,qualitydaynum,producedate,expirydate,producenum,freezestatus,areacode,month,erp_warehouseid)  values('" + _expr_corp + "','" + warehousecode + "','" + _storagcode + "','" + _palletcode + "',dbo.getstoragetype_new('" + _storagcode + "') ,convert(varchar(10),getdate(),120),'" + _invcode + "'," + _num + ",0,1,0,'" + _pdate + "','" + _edate + "','" + _pnum + "','0','" + _areacode + "',case when isnull('" + _pdate + "','')<>'' then  substring('" + _pdate + "',6,2) else '' end,'" + _warehouse_id + "')";
                        sqlList.Add(_sqlStr);
                    }
                    else
                    {
                        // Otherwise the referenced stock row must still exist; a missing row
                        // rejects and asks for the location to be recounted.
                        _sqlStr = "select id from wh_stock where id=" + _stockid;
                        string[,] l_stock = _WMSService._QueryData(_sqlStr, DBNo);
                        if (l_stock[0, 0] == "1")
                        {
                            re_Str[0] = "1";
                            re_Str[1] = "库位" + _storagcode + "，商品" + _invcode + "的原库存信息不存在，无法确认差异，请重新盘点该库位";
                            return re_Str;
                        }
                        else if (l_stock[0, 0] == "-1")
                        {
                            re_Str[0] = "-1";
                            re_Str[1] = "检测库存信息失败，请重试";
                            string[] strErrorInfo = InLog("create_checkbill.Confirm_CY,检测库存信息失败", "原因:" + l_stock[0, 1] + " sql语句" + _sqlStr, p_makercode, DBNo);
                            if (strErrorInfo[0] != "0")
                            {
                                re_Str[0] = "-1";
                                re_Str[1] += "  记录系统错误信息失败,本次错误信息为:" + l_stock[0, 1] + " 记录错误信息失败的错误为:" + strErrorInfo[1];
                            }
                            return re_Str;
                        }
                        // The increment is applied when the batch runs. Cy_num is added to num as
                        // it stands at that moment, not as it stood when checked.
                        _sqlStr = "update wh_stock set num=num+" + _num + " where id=" + _stockid;
                        sqlList.Add(_sqlStr);
                    }

                    // Marking the row with status '1' and the confirmer, date and time is what
                    // makes the status '0' filters above skip it on a later call.
                    _sqlStr = "update wh_stock_checkdifference_bom set QRMan='" + SqlEscape(userID) + "',QRDate=convert(varchar(10),getdate(),120),QRTime=convert(varchar(8),getdate(),114),status='1' where id=" + _id;
                    sqlList.Add(_sqlStr);
                }
                // 释放库存
                if (sqlList.Count > 0)
                {
                    //释放库存
                    _sqlStr = "update wh_stock set freezestatus ='0' where warehousecode = '" + warehousecode + "' and id in ( select stockid from wh_stock_checkvouch_bom  where warehousecode = '" + warehousecode + "' and ordercode = '" + ordercode + "' and stockid is not null)";
                    // This statement is also kept in _sqlStr_free, so a batch failure logs this
                    // text even when another statement in the list was the one that failed.
                    sqlList.Add(_sqlStr);
                    string _sqlStr_free = _sqlStr;
                    //更新任务状态
                    _sqlStr = "update wh_stock_checktask_bom set status='3' where ordercode='" + ordercode + "' and warehousecode='" + warehousecode + "'";
                    // Setting every bom task to '3' makes the status gate at the top reject a
                    // later call as already generated.
                    sqlList.Add(_sqlStr);
                    // The batch runs in this order: parent-set differences, single-item
                    // differences, header, per-row stock changes and confirmations, unfreeze, task
                    // status.
                    string[] strSqlCom = _WMSService.ExecSQLS(sqlList.ToArray(), DBNo);
                    if (strSqlCom[0] != "0")
                    {
                        re_Str[0] = "-1";
                        re_Str[1] = "确认盘点差异失败，请重试";
                        string[] strErrorInfo = InLog("create_checkbill.Confirm_CY,确认盘点差异失败", "原因:" + strSqlCom[1] + " sql语句:" + _sqlStr_free, p_makercode, DBNo);
                        if (strErrorInfo[0] != "0")
                        {
                            re_Str[0] = "-1";
                            re_Str[1] += "  记录系统错误信息失败,本次错误信息为:" + strSqlCom[1] + " 记录错误信息失败的错误为:" + strErrorInfo[1];
                        }
                        return re_Str;
                    }
                    re_Str[0] = "0";
                    re_Str[1] = "确认成功";
                }
            }
            else
            {
                if (_strArr[0, 0] == "1")
                {
                    re_Str[0] = "1";
                    re_Str[1] = "盘点单号" + ordercode + "没有未确认的盘点差异，请检查";
                    return re_Str;
                }
                re_Str[0] = "-1";
                re_Str[1] = "查询未确认盘点差异失败，请重试";
                string[] strErrorInfo = InLog("create_checkbill.Confirm_CY,查询未确认盘点差异失败", "原因:" + _strArr[0, 1] + " sql语句" + _sqlStr, p_makercode, DBNo);
                if (strErrorInfo[0] != "0")
                {
                    re_Str[0] = "-1";
                    re_Str[1] += "  记录系统错误信息失败,本次错误信息为:" + _strArr[0, 1] + " 记录错误信息失败的错误为:" + strErrorInfo[1];
                }
                return re_Str;
            }
            // This point is reached after a successful batch, with code "0" set inside the block
            // above.
            return re_Str;
        }

        /// <summary>
        /// 盘点生成库存(Standard)
        /// </summary>
        /// <param name="p_warehousecode"></param>
        /// <param name="p_ordercode"></param>
        /// <param name="Language"></param>
        /// <returns></returns>
        public string[] create_stock_Standard(string p_warehousecode, string p_ordercode, string p_makercode, string DBNo, string Language)
        {
            // Posts bill lines like create_stock, but every stock match also compares the _in,
            // _pro and _supplier batch values and erp_warehouseid. Lines are posted only when
            // strategy "121" resolves to "0". With any other value, the method skips straight to
            // unfreezing and status updates. After committing, it deletes the emptied stock rows
            // of the order's locations.
            string[] re_Str = new string[2];
            this.p_warehousecode = p_warehousecode.Trim();
            this.p_ordercode = p_ordercode.Trim();
            this.p_makercode = p_makercode.Trim();
            _DBNo = DBNo;
            string sqlStr = string.Empty;
            string RedPrint_Strategy = string.Empty;
            // A failed lookup and an empty value both fall back to "0", which means the lines are
            // posted.
            string[] RedStrategy = GetSm_StrategyInfoNew_Only(p_warehousecode, "121", DBNo, "zh_cn");
            if (RedStrategy[0] != "0")
                RedPrint_Strategy = "0";
            else
                RedPrint_Strategy = (RedStrategy[1] == string.Empty ? "0" : RedStrategy[1]);
            try
            {
                //汇总
                using (OdbcConnection con = _WMSService.OpenConnection(_DBNo))
                {
                    if (con != null)
                    {
                        con.Open();
                        using (OdbcConnEx _conn = new OdbcConnEx(con))
                        {
                            try
                            {
                                // The stock changes, unfreezing and status updates run in this
                                // transaction. The later delete runs only after this transaction
                                // has been committed.
                                _conn.BeginTraction();
                                // Only "0" enters the posting block. With any other value the
                                // lines are never read, yet the header still moves to '1' below.
                                if (RedPrint_Strategy == "0")//0 没有红冲打印
                                {
                                    // Compared with create_stock, this query also reads the
                                    // y-prefixed and plain _in, _pro and _supplier values.
                                    sqlStr = "select b.storagecode,b.palletcode,b.invcode,ynum,num,cynum,yproducedate,yexpirydate,yproducenum,producedate,expirydate,producenum,(select top 1 storagetype from bd_storageinfo where storagecode = b.storagecode) as storagetype,b.erp_corp,b.erp_warehouseid,yproducenum_in,producenum_in,yproducenum_pro,producenum_pro,yproducenum_supplier,producenum_supplier from wh_stock_checkbill_h a,wh_stock_checkbill_b b  where a.ordercode=b.ordercode and a.ordercode='" + SqlEscape(p_ordercode) + "' and a.warehousecode = '" + SqlEscape(p_warehousecode) + "' and status='0' order by storagecode,b.invcode,b.cynum";
                                    List<Hashtable> htabdetailInfo = _conn.QueryData(sqlStr);


                                    // A null result rolls back and returns "1" here, where
                                    // create_stock returns "-1".
                                    if (htabdetailInfo == null)
                                    {
                                        _conn.Rollback();
                                        con.Close();
                                        re_Str[0] = "1";
                                        re_Str[1] = "汇总出错,请查看日志文件";
                                        InLog("create_checkbill.create_stock_Standard 确认盘点差异失败", "问题点:为查询到待生成库存的盘点记录\r\nsql语句:" + sqlStr, p_makercode, DBNo);
                                        return re_Str;
                                    }
                                    else if (htabdetailInfo.Count == 0)
                                    {
                                        con.Close();
                                        re_Str[0] = "0";
                                        re_Str[1] = "汇总成功";
                                        return re_Str;
                                    }

                           
                                // The loop is inside the strategy block, so the line data only
                                // exists when the strategy is "0".
                                foreach (Hashtable htabdetail in htabdetailInfo)
                                {
                                    string _storagecode = _pf.IfNull(htabdetail["storagecode"]);
                                    string _palletcode = _pf.IfNull(htabdetail["palletcode"]);
                                    string _invcode = _pf.IfNull(htabdetail["invcode"]);
                                    string _ynum = _pf.IfNull(htabdetail["ynum"]);
                                    string _num = _pf.IfNull(htabdetail["num"]);
                                    string _cynum = _pf.IfNull(htabdetail["cynum"]);
                                    string _yproducedate = _pf.IfNull(htabdetail["yproducedate"]);
                                    string _yexpirydate = _pf.IfNull(htabdetail["yexpirydate"]);
                                    string _yproducenum = _pf.IfNull(htabdetail["yproducenum"]);
                                    string _producedate = _pf.IfNull(htabdetail["producedate"]);
                                    string _expirydate = _pf.IfNull(htabdetail["expirydate"]);
                                    string _producenum = _pf.IfNull(htabdetail["producenum"]);
                                    string _storagetype = _pf.IfNull(htabdetail["storagetype"]);

                                    string _erp_corp = _pf.IfNull(htabdetail["erp_corp"]);
                                    string _erp_warehouseid = _pf.IfNull(htabdetail["erp_warehouseid"]);


                                    string _producenum_in = _pf.IfNull(htabdetail["producenum_in"]);
                                    string _yproducenum_in = _pf.IfNull(htabdetail["yproducenum_in"]);
                                    string _producenum_pro = _pf.IfNull(htabdetail["producenum_pro"]);
                                    string _yproducenum_pro = _pf.IfNull(htabdetail["yproducenum_pro"]);
                                    string _producenum_supplier = _pf.IfNull(htabdetail["producenum_supplier"]);
                                    string _yproducenum_supplier = _pf.IfNull(htabdetail["yproducenum_supplier"]);
                                    //校验原库存问题
                                    sqlStr = "select storagecode from wh_stock where storagecode='" + _storagecode + "' and invcode='" + _invcode + "'  and isnull(ownercode,'')='" + _erp_corp + "' and isnull(palletcode,'')='" + _palletcode + "' and warehousecode='" + p_warehousecode + "' and isnull(producedate,'')='" + _yproducedate + "'   and isnull(expirydate,'')='" + _yexpirydate + "' and isnull(producenum,'')='" + _yproducenum + "' and isnull(producenum_in,'')='" + _yproducenum_in + "' and isnull(producenum_Pro,'')='" + _yproducenum_pro + "' and isnull(producenum_supplier,'')='" + _yproducenum_supplier + "'  and isnull(erp_warehouseid,'')='" + _erp_warehouseid + "' and isnull(num,0)-isnull(tasknum,0)+ isnull(" + _cynum + ",0) <0";
                                    // The pre-check also matches the three extra batch values and
                                    // erp_warehouseid. Example: num 8, tasknum 2, cynum -7 gives
                                    // -1 and rejects. A rejection returns "-1" with fixed text,
                                    // not the localized message create_stock uses.
                                    string[,] _tres = _WMSService._QueryData(sqlStr, _conn);
                                    if (_tres[0, 0] == "0")
                                    {
                                        _conn.Rollback();
                                        re_Str[0] = "-1";
                                        re_Str[1] = "原库存冲减变为负数";
                                        InLog("create_checkbill.create_stock_Standard 确认盘点差异失败", "问题点:原库存冲减变为负数\r\nsql语句:" + sqlStr, p_makercode, DBNo);
                                        return re_Str;
                                    }
                                    else if (_tres[0, 0] == "-1")
                                    {
                                        re_Str[0] = "-1";
                                        re_Str[1] = "确认盘点差异失败";
                                        InLog("create_checkbill.create_stock_Standard 确认盘点差异失败", "问题点:校验原库存冲减数量查询出错\r\n错误信息:" + _tres[0, 1] + "\r\nsql语句:" + sqlStr, p_makercode, DBNo);
                                        return re_Str;
                                    }
                                    if (Convert.ToDouble(_cynum) < 0)
                                    {


                                            // The pre-check has passed, so a "1" here means no
                                            // stock row matches the extended keys at all.
                                            sqlStr = "select storagecode from wh_stock where storagecode='" + _storagecode + "' and invcode='" + _invcode + "'  and isnull(ownercode,'')='" + _erp_corp + "' and isnull(palletcode,'')='" + _palletcode + "' and warehousecode='" + p_warehousecode + "' and isnull(producedate,'')='" + _yproducedate + "'   and isnull(expirydate,'')='" + _yexpirydate + "' and isnull(producenum,'')='" + _yproducenum + "' and isnull(producenum_in,'')='" + _yproducenum_in + "' and isnull(producenum_Pro,'')='" + _yproducenum_pro + "' and isnull(producenum_supplier,'')='" + _yproducenum_supplier + "'  and isnull(erp_warehouseid,'')='" + _erp_warehouseid + "' and isnull(num,0)-isnull(tasknum,0)+ isnull(" + _cynum + ",0) >= 0";
                                            string[,] _tresu = _WMSService._QueryData(sqlStr, _conn);
                                            if (_tresu[0, 0] == "1")
                                            {
                                                _conn.Rollback();
                                                re_Str[0] = "-1";
                                                re_Str[1] = "未查询到原库位库存";
                                                InLog("create_checkbill.create_stock_Standard 确认盘点差异失败", "问题点:未查询到原库位库存\r\n错误信息:" + _tresu[0, 1] + "\r\nsql语句:" + sqlStr, p_makercode, DBNo);
                                                return re_Str;
                                            }
                                            else if (_tresu[0, 0] == "-1")
                                            {
                                                re_Str[0] = "-1";
                                                re_Str[1] = "确认盘点差异失败";
                                                InLog("create_checkbill.create_stock_Standard 确认盘点差异失败", "问题点:校验库存冲减数量查询出错\r\n错误信息:" + _tresu[0, 1] + "\r\nsql语句:" + sqlStr, p_makercode, DBNo);
                                                return re_Str;
                                            }

                                        // Every row that matches all keys and can absorb the
                                        // reduction is reduced by the full cynum.
                                        _conn.commandText = "update wh_stock set num=num+" + _cynum + " where storagecode='" + _storagecode + "' and invcode='" + _invcode + "'  and isnull(ownercode,'')='" + _erp_corp + "' and isnull(palletcode,'')='" + _palletcode + "' and warehousecode='" + p_warehousecode + "' and isnull(producedate,'')='" + _yproducedate + "'   and isnull(expirydate,'')='" + _yexpirydate + "' and isnull(producenum,'')='" + _yproducenum + "' and isnull(producenum_in,'')='" + _yproducenum_in + "'  and isnull(producenum_Pro,'')='" + _yproducenum_pro + "' and isnull(producenum_supplier,'')='" + _yproducenum_supplier + "'  and isnull(erp_warehouseid,'')='" + _erp_warehouseid + "' and isnull(num,0)-isnull(tasknum,0)+ isnull(" + _cynum + ",0) >= 0";
                                        _conn.ExecuteScalar();
                                        // The change record also copies the three extra batch
                                        // values, folding null into ''. It runs after the update,
                                        // so its ynum is the reduced quantity.
                                        _conn.commandText = " insert into wh_stock_changeinfo (stockID,ownercode,warehousecode,storagecode,palletcode,storagetype,inbatch,invcode,ynum,ytasknum,cnum,producedate,expirydate,producenum,ordercode,type,DODATE,dotime,erp_warehouseid,producenum_in,producenum_pro,producenum_supplier) select ID,ownercode, warehousecode, storagecode, palletcode, storagetype, inbatch, invcode, num, tasknum," +
                                        _cynum + ", producedate, expirydate, producenum, '" + p_ordercode + "','03',convert(varchar(10),GETDATE(),120),convert(varchar(10),GETDATE(),8),erp_warehouseid,isnull(producenum_in,''),isnull(producenum_pro,''),isnull(producenum_supplier,'') from wh_stock a   where storagecode='" + _storagecode + "' and invcode='" + _invcode + "'  and isnull(palletcode,'')='" + _palletcode + "' and warehousecode='" + p_warehousecode + "' and isnull(producedate,'')='" + _yproducedate + "'   and isnull(expirydate,'')='" + _yexpirydate + "' and isnull(producenum,'')='" + _yproducenum + "' and isnull(producenum_in,'')='" + _yproducenum_in + "'  and isnull(producenum_Pro,'')='" + _yproducenum_pro + "'  and isnull(producenum_supplier,'')='" + _yproducenum_supplier + "'  and isnull(erp_warehouseid,'')='" + _erp_warehouseid + "'";
                                        _conn.ExecuteScalar();
                                    }
                                    else
                                    {

                                        // The increase is matched by the plain values plus the
                                        // extra batch values and erp_warehouseid. Because cynum is
                                        // at least zero, the availability filter keeps rows whose
                                        // num is at least tasknum minus cynum.
                                        sqlStr = "select count(*) from wh_stock where storagecode='" + _storagecode + "' and invcode='" + _invcode + "'  and isnull(ownercode,'')='" + _erp_corp + "' and isnull(palletcode,'')='" + _palletcode + "' and warehousecode='" + p_warehousecode + "' and isnull(producedate,'')='" + _producedate + "'   and isnull(expirydate,'')='" + _expirydate + "' and isnull(producenum,'')='" + _producenum + "' and isnull(producenum_in,'')='" + _producenum_in + "'  and isnull(producenum_Pro,'')='" + _producenum_pro + "'  and isnull(producenum_supplier,'')='" + _producenum_supplier + "'  and isnull(erp_warehouseid,'')='" + _erp_warehouseid + "' and isnull(num,0)-isnull(tasknum,0)+ isnull(" + _cynum + ",0) >= 0";
                                        string[,] _res = _WMSService._QueryData(sqlStr, _conn);
                                        if (_res[0, 0] == "0")
                                        {
                                            // One match is increased in place. Any other count,
                                            // including zero, inserts a new stock row.
                                            if (_res[1, 0] == "1")
                                            {
                                                _conn.commandText = "update wh_stock set num=num+" + _cynum + " where storagecode='" + _storagecode + "' and invcode='" + _invcode + "'  and isnull(ownercode,'')='" + _erp_corp + "' and isnull(palletcode,'')='" + _palletcode + "' and warehousecode='" + p_warehousecode + "' and isnull(producedate,'')='" + _producedate + "'   and isnull(expirydate,'')='" + _expirydate + "' and isnull(producenum,'')='" + _producenum + "' and isnull(producenum_in,'')='" + _producenum_in + "' and isnull(producenum_Pro,'')='" + _producenum_pro + "' and isnull(producenum_supplier,'')='" + _producenum_supplier + "'  and isnull(erp_warehouseid,'')='" + _erp_warehouseid + "' and isnull(num,0)-isnull(tasknum,0)+ isnull(" + _cynum + ",0) >= 0";
                                                _conn.ExecuteScalar();
                                                _conn.commandText = " insert into wh_stock_changeinfo (stockID,ownercode,warehousecode,storagecode,palletcode,storagetype,inbatch,invcode,ynum,ytasknum,cnum,producedate,expirydate,producenum,ordercode,type,DODATE,dotime,erp_warehouseid,producenum_in,producenum_pro,producenum_supplier) select ID,ownercode, warehousecode, storagecode, palletcode, storagetype, inbatch, invcode, num, tasknum," + _cynum +
                                                ", producedate, expirydate, producenum, '" + p_ordercode + "','03',convert(varchar(10),GETDATE(),120),convert(varchar(10),GETDATE(),8),erp_warehouseid,isnull(producenum_in,''),isnull(producenum_pro,''),isnull(producenum_supplier,'') from wh_stock a   where storagecode='" + _storagecode + "' and invcode='" + _invcode + "'  and isnull(ownercode,'')='" + _erp_corp + "' and isnull(palletcode,'')='" + _palletcode + "' and warehousecode='" + p_warehousecode + "' and isnull(producedate,'')='" + _producedate + "'   and isnull(expirydate,'')='" + _expirydate + "' and isnull(producenum,'')='" + _producenum + "' and isnull(producenum_in,'')='" + _producenum_in + "' and isnull(producenum_Pro,'')='" + _producenum_pro + "' and isnull(producenum_supplier,'')='" + _producenum_supplier + "'  and isnull(erp_warehouseid,'')='" + _erp_warehouseid + "'";
                                                _conn.ExecuteScalar();
                                            }
                                            else
                                            {
                                                string _ownercode_new = string.Empty;
                                                string _areacode_new = string.Empty;
                                                // The location lookup uses DBNo. A non-empty owner
                                                // that differs from erp_corp rejects with an inline
                                                // message, while an empty owner is accepted.
                                                sqlStr = "select isnull(ownercode,''),areacode from bd_storageinfo where storagecode = '" + _storagecode + "'";
                                                string[,] _strOSa = _WMSService._QueryData(sqlStr, DBNo);
                                                if (_strOSa[0, 0] == "0")
                                                {
                                                    if (_strOSa[1, 0] != "" && _strOSa[1, 0] != _erp_corp)
                                                    {
                                                        re_Str[0] = "1";
                                                        re_Str[1] = "库位对应货主" + _strOSa[1, 0] + "与盘点明细货主" + _erp_corp + "不一致，请检查";
                                                        return re_Str;
                                                    }
                                                    _ownercode_new = _erp_corp;
                                                    _areacode_new = _strOSa[1, 1];
                                                }
                                                else if (_strOSa[0, 0] == "-1")
                                                {
                                                    re_Str[0] = "-1";
                                                    re_Str[1] = "确认盘点差异失败";
                                                    InLog("create_checkbill.create_stock_Standard 确认盘点差异失败", "问题点:获取库位对应区域出错\r\n错误信息:" + _strOSa[0, 1] + "\r\nsql语句:" + sqlStr, p_makercode, DBNo);
                                                    return re_Str;
                                                }
                                                string _package_h = string.Empty;
                                                string _qualitydaynum_h = string.Empty;
                                                sqlStr = "select dbo.getpackage(invcode),qualitydaynum from bd_inventoryinfo where invcode ='" + _invcode + "'";
                                                string[,] _strInv = _WMSService._QueryData(sqlStr, DBNo);
                                                if (_strInv[0, 0] == "0")
                                                {
                                                    _package_h = _strInv[1, 0];
                                                    _qualitydaynum_h = _strInv[1, 1];
                                                }
                                                else if (_strInv[0, 0] == "-1")
                                                {
                                                    re_Str[0] = "-1";
                                                    re_Str[1] = "确认盘点差异失败";
                                                    InLog("create_checkbill.create_stock_Standard 确认盘点差异失败", "问题点:获取包装含量出错\r\n错误信息:" + _strInv[0, 1] + "\r\nsql语句:" + sqlStr, p_makercode, DBNo);
                                                    return re_Str;
                                                }

                                                // inbatch comes from dbo.getdatetime('date'). The
                                                // package is computed in double, so 24 with content
                                                // 12 gives 2. A zero content does not throw in C#;
                                                // the non-finite result is written into the SQL text
                                                // instead.
                                                _conn.commandText = " insert into wh_stock (ownercode, warehousecode, storagecode, palletcode, storagetype, inbatch, invcode, num, tasknum, package, qualitydaynum, producedate, expirydate, producenum, freezestatus, areacode,custcode,erp_warehouseid,producenum_in,producenum_pro,producenum_supplier) " +
                                                "values('" + _ownercode_new + "','" + p_warehousecode + "','" + _storagecode + "','" + _palletcode + "','" + _storagetype + "',dbo.getdatetime('date'),'" + _invcode + "'," + _cynum + ",0," + (Convert.ToDouble(_cynum) / Convert.ToDouble(_package_h)) + "," + _qualitydaynum_h + ",'" + _producedate + "','" + _expirydate + "','" + _producenum + "','0','" + _areacode_new + "','','" + _erp_warehouseid + "','" + _producenum_in + "','" + _producenum_pro + "','" + _producenum_supplier + "')";
                                                _conn.ExecuteScalar();
                                                // The change record reads the inserted row back by
                                                // the full key set, so its ynum equals cynum.
                                                _conn.commandText = " insert into wh_stock_changeinfo (stockID,ownercode,warehousecode,storagecode,palletcode,storagetype,inbatch,invcode,ynum,ytasknum,cnum,producedate,expirydate,producenum,ordercode,type,DODATE,dotime,erp_warehouseid,producenum_in,producenum_pro,producenum_supplier) select ID,ownercode, warehousecode, storagecode, palletcode, storagetype, inbatch, invcode, num, tasknum," + _cynum + ", producedate, expirydate, producenum, '" + p_ordercode + "','03',convert(varchar(10),GETDATE(),120),convert(varchar(10),GETDATE(),8),erp_warehouseid,producenum_in,producenum_pro,producenum_supplier from wh_stock a   where storagecode='" + _storagecode + "' and invcode='" + _invcode + "'  and isnull(ownercode,'')='" + _erp_corp + "' and isnull(palletcode,'')='" + _palletcode + "' and warehousecode='" + p_warehousecode + "' and isnull(producedate,'')='" + _producedate + "'   and isnull(expirydate,'')='" + _expirydate + "' and isnull(producenum,'')='" + _producenum + "' and isnull(producenum_in,'')='" + _producenum_in + "' and isnull(producenum_Pro,'')='" + _producenum_pro + "' and isnull(producenum_supplier,'')='" + _producenum_supplier + "'  and isnull(erp_warehouseid,'')='" + _erp_warehouseid + "'";
                                                _conn.ExecuteScalar();
                                            }
                                        }
                                        else if (_res[0, 0] == "-1")
                                        {
                                            re_Str[0] = "-1";
                                            re_Str[1] = "确认盘点差异失败";
                                            InLog("create_checkbill.create_stock_Standard 确认盘点差异失败", "问题点:校验库存冲减数量查询出错\r\n错误信息:" + _res[0, 1] + "\r\nsql语句:" + sqlStr, p_makercode, DBNo);
                                            return re_Str;
                                        }
                                    }

                                }
                                }
                                //释放库位
                                _conn.commandText = " update bd_storageinfo set freezestatus='0',freezetype='' where storagecode in (select storagecode from wh_stock_checktask where ordercode='" + SqlEscape(p_ordercode) + "' and warehousecode = '" + SqlEscape(p_warehousecode) + "' and status<>'X')";
                                // From here on the sequence runs whether or not lines were posted.
                                // Locations are unfrozen for non-'X' tasks before the task
                                // statuses change.
                                _conn.ExecuteScalar();
                                //释放库存
                                _conn.commandText = " update wh_stock set freezestatus='0' where storagecode in (select storagecode from wh_stock_checktask where ordercode='" + SqlEscape(p_ordercode) + "' and warehousecode = '" + SqlEscape(p_warehousecode) + "')";
                                _conn.ExecuteScalar();
                                //更新单据头表
                                _conn.commandText = " update wh_stock_checkbill_h set status='1',orderdate=CONVERT(varchar(10),GETDATE(),120),ordertime = CONVERT(varchar(10),GETDATE(),8)  where ordercode='" + SqlEscape(p_ordercode) + "' and warehousecode = '" + SqlEscape(p_warehousecode) + "' ";
                                _conn.ExecuteScalar();
                                //更新明细表
                                _conn.commandText = " update wh_stock_checkvouch set status='3' where ordercode='" + SqlEscape(p_ordercode) + "' and warehousecode = '" + SqlEscape(p_warehousecode) + "' and status<>'X'";
                                _conn.ExecuteScalar();
                                //更新任务表
                                _conn.commandText = " update wh_stock_checktask set status='3' where ordercode='" + SqlEscape(p_ordercode) + "' and warehousecode = '" + SqlEscape(p_warehousecode) + "'";
                                _conn.ExecuteScalar();
                                //更新作废的任务
                                _conn.commandText = " update wh_stock_checktask set status='X' where ordercode='" + SqlEscape(p_ordercode) + "' and warehousecode = '" + SqlEscape(p_warehousecode) + "' " +
                                    " and storagecode not in(select storagecode from wh_stock_checkvouch where ordercode = '" + SqlEscape(p_ordercode) + "')";
                                _conn.ExecuteScalar();




                                // This first Commit makes the stock changes and status updates
                                // permanent.
                                _conn.Commit();
                                // The delete runs after that Commit and removes stock rows at zero
                                // or below in the order's locations whose task is now '3'. A
                                // failure in it cannot undo the changes already committed.
                                _conn.commandText = " delete from wh_stock where num<=0 and storagecode in (select storagecode from  wh_stock_checktask where  ordercode='" + SqlEscape(p_ordercode) + "' and warehousecode = '" + SqlEscape(p_warehousecode) + "' and status='3')";
                                _conn.ExecuteScalar();
                                _conn.Commit();
                            }
                            catch (Exception e)
                            {
                                // Failures here return code "1", where create_stock returns "-1".
                                // The log again holds the error location and the last SQL text.
                                _conn.Rollback();
                                con.Close();
                                re_Str[0] = "1";
                                re_Str[1] = "汇总失败";
                                string _info = "汇总失败";
                                InLog(_info, getErrorRowNow(e.StackTrace, FileName) +
                                    "\r\n" + " 错误信息:" + e.Message + " \r\n sql语句:" + sqlStr, p_makercode, DBNo);
                                return re_Str;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                re_Str[0] = "1";
                re_Str[1] = "汇总失败";
                string _info = "汇总失败";
                InLog(_info, getErrorRowNow(ex.StackTrace, FileName) +
                    "\r\n" + " 错误信息:" + ex.Message + " \r\n sql语句:" + sqlStr, p_makercode, DBNo);
                return re_Str;
            }
            // This point is reached after both commits, or when no connection was obtained.
            re_Str[0] = "0";
            re_Str[1] = "汇总成功";
            return re_Str;
        }
	}
}
