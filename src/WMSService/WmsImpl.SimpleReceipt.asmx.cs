/*
 * Runs the packaging-production receipt flow for handheld clients. A client looks up a receipt row
 * in wh_receipt and loads the dropdown lists it needs to edit that row. It then either posts the
 * row straight to stock, or confirms a pending row and turns it into stock plus a receipt bill.
 * Most public methods return a string array whose slot 0 is a status code ("0" success, "1" a
 * refusal with a message, "-1" a failure, usually logged) and whose slot 1 holds the message or
 * payload. The query helpers return a grid with the status in row 0 and data from row 1 on. The
 * two write paths shown here run their statements through one OdbcConnEx and call Commit only
 * after the last statement.
 */
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.SS.Formula.Functions;
using NPOI.SS.UserModel;
using RF.ReceiptStorage;
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Web.Services;
namespace WMSService
{
    /// <summary>
    /// WmsImpl 的摘要说明
    /// </summary>
    public partial class WmsImpl : System.Web.Services.WebService
    {
        /// <summary>
        /// 检查操作员是否存在该订单待复核任务，2096封板订单专用
        /// </summary>
        /// <param name="Warehousecode">仓库编码</param>
        /// <param name="ordercode">订单号</param>
        /// <param name="userID">登陆用户名</param>
        /// <param name="DBNo">手机编码</param>
        /// <returns></returns>
        public string[] CheckReview_SimpleProduce(string warehouseCode, string ordercode, string userID, string DBNo)
        {
            //check 1  是否有待复核记录
            string[] results = new string[2];
            string sql = string.Empty;
            // Only the existence of a matching row matters here; the selected id values are never
            // read.
            sql = "select id from wh_receipt where mergecode='" + EscapeSqlText(ordercode) + "' and status='0'";//--获取该订单待复核记录
            string[,] reg = _QueryData(sql, DBNo);
            // Status "1" from _QueryData means the query returned no rows, so the order has
            // nothing pending review and the caller gets code "1" with a message.
            if (reg[0, 0] == "1")
            {
                results[0] = "1";
                results[1] = "该订单不存在待复核信息";
                return results;
            }
            else if (reg[0, 0] == "-1")
            {
                results[0] = "-1";
                results[1] = "检测订单状态失败";
                InLog("检测订单状态失败", "错误信息:\r\n" + reg[0, 1] + "\r\nsql语句:" + sql, userID, DBNo);
                return results;
            }
            else
            {
                // Any other status, normally "0" (rows found), counts as success. Only slot 0 is
                // set, so slot 1 stays null and callers must test slot 0 alone.
                results[0] = "0";
                return results;
            }
        }

        /// <summary>
        /// 包装生产整托提交方法
        /// </summary>
        /// <param name="Warehousecode">仓库编码</param>
        /// <param name="ordercode">订单号</param>
        /// <param name="DBNo">手机编码</param>
        /// <param name="Language">语言信息</param>
        /// <returns></returns>
        [WebMethod]
        public string[] CommitReceipt_Simple(string warehouseCode, string palletcode, string invCode, string produceDate, string produceNum, string expiryDate,
        string cl057, string num, string operatorCode, string qualityDayNum, string DBNo, string Language, string producenum_in, string producenum_pro,
        string producenum_sp, string erp_warehouseid, string ownercode, string custcode_out, string zrzxcode, string deptno, string BoxRule,
        string BoxCnt, string ErpReceipt, string YLLY, string YLBZ, string YLPC)
        {
            // Passes all 26 parameters to ReceiptFunction.CommitReceipt_Simple by position, so the
            // argument order must match that method's signature exactly.
            global::RF.ReceiptStorage.ReceiptFunction receiptClass = new global::RF.ReceiptStorage.ReceiptFunction();
            return receiptClass.CommitReceipt_Simple(warehouseCode, palletcode, invCode, produceDate, produceNum, expiryDate, cl057, num, operatorCode
                , qualityDayNum, DBNo, Language, producenum_in, producenum_pro, producenum_sp, erp_warehouseid, ownercode, custcode_out, zrzxcode,
                deptno, BoxRule, BoxCnt, ErpReceipt, YLLY, YLBZ, YLPC);
        }

        /// <summary>
        /// 包装生产整托提交方法
        /// </summary>
        /// <param name="Warehousecode">仓库编码</param>
        /// <param name="ordercode">订单号</param>
        /// <param name="DBNo">手机编码</param>
        /// <param name="Language">语言信息</param>
        /// <returns></returns>
        [WebMethod]
        public string[] CommitReceipt_Simple_ZJ(string warehouseCode, string palletcode, string invCode, string produceDate, string produceNum, string expiryDate,
        string cl057, string num, string operatorCode, string qualityDayNum, string DBNo, string Language, string producenum_in, string producenum_pro,
        string producenum_sp, string erp_warehouseid, string ownercode, string custcode_out, string zrzxcode, string deptno, string BoxRule,
        string BoxCnt, string ErpReceipt, string YLLY, string YLBZ, string YLPC)
        {
            // On success slot 1 carries the inbound batch code produced by the stored procedure,
            // not a message.
            string[] results = new string[2];
            string sql = string.Empty;
            // Despite the name, this holds the generated batch code that is returned to the client
            // on success.
            string errorMeg = string.Empty;
            HZ.HzTemplet hzt = new HZ.HzTemplet();
            try
            {
                // If OpenConnection returns null, the whole body is skipped and the method reaches
                // the final return with both result slots still null.
                using (OdbcConnection dataConn = OpenConnection(DBNo))
                {
                    if (dataConn != null)
                    {
                        dataConn.Open();
                        // Every INSERT and UPDATE below goes through Conn, and the Commit and
                        // Rollback calls on Conn decide their fate together. The batch lookup, by
                        // contrast, is issued through _QueryData with DBNo rather than through
                        // Conn.
                        using (OdbcConnEx Conn = new OdbcConnEx(dataConn))
                        {
                            try
                            {
                                #region 获取EPR入库批次
                                string inbatch = string.Empty;
                                // Builds one T-SQL batch that declares two output variables and
                                // runs CreateUnCode_RK_ZJ with a null invcode, the outbound
                                // customer and the operator. It then selects the procedure's error
                                // number and result text as a single row, so row 1 column 0 is the
                                // error number and row 1 column 1 is the batch code or error text.
                                sql = "DECLARE @result_errno int, @result varchar(4096) "
                                    + "EXEC	[dbo].[CreateUnCode_RK_ZJ] @invcode = NULL,@custcode = N'" + EscapeSqlText(custcode_out) + "', @operatorcode = N'" + EscapeSqlText(operatorCode) + "', "
                                    + "@result_errno = @result_errno OUTPUT, @result = @result OUTPUT "
                                    + "SELECT	@result_errno as N'@result_errno', @result as N'@result' ";
                                string[,] proBatch_EPR = _QueryData(sql, DBNo);
                                // The outer status "0" only means the SELECT returned a row. The
                                // nested check then reads the procedure's own error number, and
                                // only "0" there yields a usable batch code.
                                if (proBatch_EPR[0, 0] == "0")
                                {
                                    if (proBatch_EPR[1, 0] == "0")
                                    {
                                        inbatch = proBatch_EPR[1, 1];
                                        //包装生产放入endRa
                                        errorMeg = inbatch;
                                    }
                                    else
                                    {
                                        // The procedure reported an error, so the caller gets a
                                        // generic failure and the log receives the procedure's
                                        // result text along with the batch SQL.
                                        Conn.Rollback();
                                        results[0] = "-1";
                                        results[1] = "提交失败";
                                        InLog("获取入库批次失败", "错误信息：\r\n" + proBatch_EPR[1, 1]
                                        + "\r\nsql语句:" + sql, operatorCode, DBNo);
                                        return results;
                                    }
                                }
                                else if (proBatch_EPR[0, 0] == "-1")
                                {
                                    Conn.Rollback();
                                    results[0] = "-1";
                                    results[1] = "提交失败";
                                    InLog("获取入库批次失败", "错误信息：\r\n" + proBatch_EPR[0, 1]
                                    + "\r\nsql语句:" + sql, operatorCode, DBNo);
                                    return results;
                                }
                                #endregion
                                string finalCode = string.Empty;
                                // Requests a new bill code of type "SI". That one code becomes the
                                // receipt row's mergecode and the billcode of both po_final
                                // tables, and it is the only value tying the three inserts
                                // together.
                                string[] finalBillCode = GetFinalBillCode(warehouseCode, "SI", operatorCode, DBNo);
                                if (finalBillCode[0] == "0")
                                {
                                    finalCode = finalBillCode[1];
                                }
                                else
                                {
                                    // The helper's own status and message pair is returned
                                    // unchanged. This exits from inside the using blocks without
                                    // calling Rollback, and nothing has been written through Conn
                                    // at this point.
                                    return finalBillCode;
                                }
                                // The values line up with the column list by position. The batch
                                // code from the procedure lands in the producenum column, while
                                // inbatch receives today's date cut to ten characters (style 120,
                                // yyyy-mm-dd). dodate uses style 23 and dotime uses style 108
                                // (hh:mi:ss). num, BoxRule and BoxCnt pass CheckSqlNumber and are
                                // spliced unquoted, so a non-numeric value throws before any SQL
                                // runs. YLPC only has its quotes doubled, and a null YLPC throws
                                // here and is handled by the inner catch.
                                sql = " insert into WH_RECEIPT(warehousecode,mergecode,palletcode,invcode,num,expirydate,producedate,producenum,operatorcode,"
                                + "status, ordertype,ownercode,warestatus,erp_warehouseid,erp_corp,receipttype,dodate,dotime,inbatch,storagecode,iscross,"
                                + "billtype,producenum_in,producenum_pro,producenum_supplier,deptno,zrzxcode,custcode_out,isgreenhouse,BoxRule,BoxCnt,ErpReceiptType,YLLY,YLBZ,YLPC,zjflag)"
                                + " values ('" + EscapeSqlText(warehouseCode) + "','" + finalCode + "','" + EscapeSqlText(palletcode) + "','" + EscapeSqlText(invCode) + "'," + CheckSqlNumber(num) + ",'" + EscapeSqlText(expiryDate) + "','" + EscapeSqlText(produceDate) + "','" + inbatch
                                + "','" + EscapeSqlText(operatorCode) + "','2','D','" + EscapeSqlText(ownercode) + "','2','" + EscapeSqlText(erp_warehouseid) + "'"
                                + ",'" + EscapeSqlText(ownercode) + "','1',convert(varchar(10),getdate(),23),convert(varchar(10),getdate(),108),convert(varchar(10),getdate(),120),'','Y','J'"
                                + ",'" + EscapeSqlText(producenum_in) + "','" + EscapeSqlText(producenum_pro) + "','" + EscapeSqlText(producenum_sp) + "',"
                                + "'" + EscapeSqlText(deptno) + "','" + EscapeSqlText(zrzxcode) + "','" + EscapeSqlText(custcode_out) + "','N'," + CheckSqlNumber(BoxRule) + "," + CheckSqlNumber(BoxCnt) + ",'" + EscapeSqlText(ErpReceipt) + "','" + EscapeSqlText(YLLY) + "','" + EscapeSqlText(YLBZ) + "','" + YLPC.Replace("'", "''") + "','1')";
                                // The row is written with status and warestatus already '2', with
                                // billtype 'J', iscross 'Y', an empty storagecode, isgreenhouse
                                // 'N' and zjflag '1'. It therefore never passes through the
                                // pending state '0' that GetReceiptInfo_Simple and
                                // CommitReview_Simple work on.
                                Conn.commandText = sql;
                                Conn.ExecuteScalar();

                                // Copies the header fields from the receipt row just inserted,
                                // matched by the new bill code and status '2'. Both billcode and
                                // ordercode receive that code, the maker is the submitting
                                // operator, and status '1', print status 'N' and print count 0 are
                                // fixed.
                                sql = "insert into po_final_h(billcode,  ordercode, warehouseCode,  orderdate, billdate, billtime,"
                      + "custCode,  billtype,  status, printstatus, iprintcount,ownerCode,erp_corp"
                      + ",erp_warehouseid,dockstatus,erp_orderID,makercode,makername,ordertype,isback,zrzxcode,ErpReceiptType)"
                       + " select  mergecode,mergecode,warehousecode,dbo.getdatetime('date')"
                                            + ",dbo.getdatetime('date'),dbo.getdatetime('time'),custcode_out,billtype,'1','N',0"
                                            + ",ownercode,ownercode,erp_warehouseid,"
                                            + "'N','','" + EscapeSqlText(operatorCode) + "',dbo.getusername_f('" + EscapeSqlText(operatorCode) + "'),ordertype,'N',isnull(zrzxcode,''),ErpReceiptType "
                                            + " from wh_receipt where  mergecode='" + finalCode + "' and status='2'";
                                Conn.commandText = sql;
                                Conn.ExecuteScalar();

                                // Detail lines take their name, spec, unit and price from
                                // bd_inventoryinfo through an inner join. If invCode has no entry
                                // there, no detail line is inserted even though the header row
                                // already exists. Both mxid and orderbID receive the receipt row's
                                // id.
                                sql = "insert into po_final_b (billcode,  invCode,  invname,  invspec, unitcode, producenum,  expirydate,producedate, inprice,"
                   + " num,mxid,orderbID,producenum_in,producenum_pro,producenum_supplier,containertype,containercnt,ripeness,deptno,yinvcode,YLLY,YLBZ,YLPC) "
                   + " select a.mergecode,a.invcode,b.invname,b.invspec,b.unitcode,a.producenum,a.expirydate,a.producedate,b.inprice,a.num,a.id,a.ID"
                   + ",a.producenum_in,a.producenum_pro,a.producenum_supplier,containertype,containercnt,ripeness,a.deptno,a.yinvcode,a.YLLY,a.YLBZ,a.YLPC from wh_receipt a,bd_inventoryinfo b "
                   + " where a.invcode=b.invcode "
                   + "  and mergecode='" + finalCode + "' and status='2'";
                                Conn.commandText = sql;
                                Conn.ExecuteScalar();


                                // Sets status '2' again on every row with this bill code and
                                // stamps the in-stock operator, date and time from the database's
                                // date and time functions.
                                sql = "update wh_receipt set status='2',warestatus='2',InStockMan='" + EscapeSqlText(operatorCode) + "',"
                     + "InStockDate=dbo.getdatetime('date'),InStockTime=dbo.getdatetime('time') where "
                     + " mergecode='" + finalCode + "'";
                                Conn.commandText = sql;
                                Conn.ExecuteScalar();

                                //自动提交这是一切顺利的时候 
                                results[0] = "0";
                                // The results are filled before Commit. If Commit throws, the
                                // catch below rolls back and overwrites both slots with the
                                // failure values.
                                results[1] = errorMeg;
                                Conn.Commit();

                            }
                            catch (Exception ex)
                            {
                                // Rolls back whatever ran through Conn and logs the exception with
                                // the row derived from its stack trace and the last SQL text. The
                                // client sees only the generic text from AlertFail.
                                Conn.Rollback();
                                results[0] = "-1";
                                hzt.InLog("包装入库入库提交失败,抛出异常", hzt.getErrorRowNow(ex.StackTrace, FileName)
                                    + "\r\n 错误信息:" + ex.Message + "\r\nsql语句:" + sql, operatorCode, DBNo);
                                results[1] = hzt.AlertFail();
                                return results;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This outer catch handles failures outside the transaction wrapper, such as
                // opening the connection. There is no Conn to roll back here, so it only logs and
                // returns the failure.
                results[0] = "-1";
                hzt.InLog("包装入库入库提交失败,抛出异常", hzt.getErrorRowNow(ex.StackTrace, FileName)
                    + "\r\n 错误信息:" + ex.Message + "\r\nsql语句:" + sql, operatorCode, DBNo);
                results[1] = hzt.AlertFail();
                return results;
            }
            // Reached after a successful commit, or when OpenConnection returned null, in which
            // case both slots are still null.
            return results;
        }


        /// <summary>
        /// 获取入库任务单信息
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="userID"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        [WebMethod]
        public string[] GetReceiptInfo_Simple_ZJ(string warehousecode, string id, string userID, string DBNo)
        {
            // Uses 27 slots: 0 is the status, 1 to 15 and 19 to 26 carry the receipt columns, and
            // 16 to 18 carry the three dropdown lists as JSON.
            string[] result = new string[27];
            string sql = string.Empty;
            // Matches one already-stocked row (status '2') of bill type 'J' by id. The row must
            // have a non-empty responsibility center, must not be a greenhouse row, and must
            // belong to the warehouse. Column 13 divides num by the package value from getpackage;
            // for example num 120 with package 12 gives 10, returned as float.
            sql = "select ownercode,custcode_out,dbo.getcustomername_f(custcode_out),"
                + "invcode,dbo.getinvname(invcode),zrzxcode,erp_warehouseid,deptno,dbo.getinvspec(invcode),dbo.getmainunit(invcode,warehousecode),"
                + "dbo.getpackage(invcode),dbo.GetInvUnitName(invcode),"
                + "dbo.GetDefaultStoragecode(ownercode,erp_warehouseid,warehousecode),cast(num/dbo.getpackage(invcode) as float),"
                + "cast(num as float),"
                + "cast(BoxRule as float),cast(BoxCnt as float),ID,ErpReceiptType,YLLY,YLBZ,YLPC,producenum from wh_receipt where status='2' and billtype='J' "
                + "and isnull(zrzxcode,'')<>'' and id='" + EscapeSqlText(id) + "' and isnull(isgreenhouse,'N')='N' and  warehousecode='" + EscapeSqlText(warehousecode) + "'";
            string[,] reg = _QueryData(sql, DBNo);
            if (reg[0, 0] == "0")
            {
                // The row count includes the status row at index 0, so a count above 2 means at
                // least two data rows matched. For example, a count of 3 means two matching
                // receipts, and the method refuses instead of picking one.
                if (reg.GetLongLength(0) > 2)
                {
                    result[0] = "1";
                    result[1] = "ID有多条收货明细，请检查";
                    return result;
                }
                else
                {
                    // Columns 0 to 14 go to slots 1 to 15, and columns 15 to 22 go to slots 19 to
                    // 26. For example, column 17 (ID) lands in slot 21 and column 22 (producenum)
                    // in slot 26.
                    result[0] = "0";
                    result[1] = reg[1, 0];
                    result[2] = reg[1, 1];
                    result[3] = reg[1, 2];
                    result[4] = reg[1, 3];
                    result[5] = reg[1, 4];
                    result[6] = reg[1, 5];
                    result[7] = reg[1, 6];
                    result[8] = reg[1, 7];
                    result[9] = reg[1, 8];
                    result[10] = reg[1, 9];
                    result[11] = reg[1, 10];
                    result[12] = reg[1, 11];
                    result[13] = reg[1, 12];
                    result[14] = reg[1, 13];
                    result[15] = reg[1, 14];
                    result[19] = reg[1, 15];
                    result[20] = reg[1, 16];
                    result[21] = reg[1, 17];
                    result[22] = reg[1, 18];
                    result[23] = reg[1, 19];
                    result[24] = reg[1, 20];
                    result[25] = reg[1, 21];
                    result[26] = reg[1, 22];
                    #region 获取可选责任中心
                    // All three lists are keyed by the row's owner code in reg[1, 0] and are
                    // looked up in a fixed order: responsibility center, workshop, ERP warehouse.
                    // The first lookup that does not return "0" ends the method, and slots filled
                    // before it stay in the returned array despite the non-zero status.
                    string[][] zrzx = GetZRZXList_PDA_Spinner(reg[1, 0], userID, DBNo);
                    if (zrzx[0][0] == "0")
                    {
                        result[16] = JsonConvert.SerializeObject(GetKeyValue(zrzx));
                    }
                    else if (zrzx[0][0] == "1")
                    {
                        result[0] = "1";
                        result[1] = "未维护责任中心,请维护后重试";
                        return result;
                    }
                    else
                    {
                        result[0] = "-1";
                        result[1] = "获取待打印信息失败";
                        InLog("包装生产，获取责任中心失败", "错误信息:\r\n" + zrzx[0][1]
                        + "\r\nsql语句:" + sql, userID, DBNo);
                        return result;
                    }
                    #endregion
                    #region 获取生产车间可选列表
                    string[][] scc = GetSCCJist_PDA_Spinner(reg[1, 0], userID, DBNo);
                    if (scc[0][0] == "0")
                    {
                        result[17] = JsonConvert.SerializeObject(GetKeyValue(scc));
                    }
                    else if (scc[0][0] == "1")
                    {
                        result[0] = "1";
                        result[1] = "未维护生产车间,请维护后重试";
                        return result;
                    }
                    else
                    {
                        result[0] = "-1";
                        result[1] = "获取待打印信息失败";
                        InLog("包装生产，获取生产车间失败", "错误信息:\r\n" + scc[0][1]
                        + "\r\nsql语句:" + sql, userID, DBNo);
                        return result;
                    }
                    #endregion
                    #region 获取ERP仓库可选列表
                    // Unlike the other two lists, the ERP warehouse list also depends on the
                    // warehouse code, because it reflects the owner-to-ERP-warehouse mapping for
                    // that warehouse.
                    string[][] erpWarehouse = GetErpWarehouseist_PDA_Spinner(warehousecode, reg[1, 0], userID, DBNo);
                    if (erpWarehouse[0][0] == "0")
                    {
                        result[18] = JsonConvert.SerializeObject(GetKeyValue(erpWarehouse));
                    }
                    else if (erpWarehouse[0][0] == "1")
                    {
                        result[0] = "1";
                        result[1] = "未维护货主与ERP仓库对应关系,请维护后重试";
                        return result;
                    }
                    else
                    {
                        result[0] = "-1";
                        result[1] = "获取待打印信息失败";
                        InLog("包装生产，获取货主与ERP仓库对应关系失败", "错误信息:\r\n" + erpWarehouse[0][1]
                        + "\r\nsql语句:" + sql, userID, DBNo);
                        return result;
                    }
                    #endregion
                }
            }
            else if (reg[0, 0] == "1")
            {
                // Status "1" means no stocked row of this kind has that id in this warehouse.
                result[0] = "1";
                result[1] = "该ID不存在待打印信息";
            }
            else
            {
                result[0] = "-1";
                result[1] = "获取待打印信息失败";
                InLog("包装生产，获取待打印信息失败", "错误信息:\r\n" + reg[0, 1]
                    + "\r\nsql语句:" + sql, userID, DBNo);
            }
            return result;
        }






        /// <summary>
        /// 包装生产整托入库提交修改方法
        /// </summary>
        /// <param name="retWarehouseCode">仓库编码</param>
        /// <param name="operatorCode">提交人</param>
        /// <returns></returns>
        [WebMethod]
        public string[] ModifyReceipt_Simple(string warehouseCode, string ReceiptID, string invCode, string produceDate, string produceNum,
         string expiryDate, string num, string operatorCode, string DBNo, string Language, string producenum_in, string producenum_pro,
        string producenum_sp, string erp_warehouseid, string ownercode, string custcode_out, string zrzxcode, string deptno, string BoxRule,
        string BoxCnt, string ErpReceipt, string YLLY, string YLBZ, string YLPC)
        {
            // Passes all 24 parameters to ReceiptFunction.ModifyReceipt_Simple by position, so the
            // argument order must match that signature.
            global::RF.ReceiptStorage.ReceiptFunction receiptClass = new global::RF.ReceiptStorage.ReceiptFunction();
            return receiptClass.ModifyReceipt_Simple(warehouseCode, ReceiptID, invCode,
                produceDate, produceNum, expiryDate, num,
                operatorCode, DBNo, Language, producenum_in, producenum_pro, producenum_sp, erp_warehouseid, ownercode,
                custcode_out, zrzxcode, deptno, BoxRule, BoxCnt, ErpReceipt, YLLY, YLBZ, YLPC);
        }

        /// <summary>
        /// 获取收货单中待打印信息
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public string[] GetReceiptInfo_Simple(string warehousecode, string producenum, string userID, string DBNo)
        {
            // Uses 26 slots. The layout matches GetReceiptInfo_Simple_ZJ except that producenum is
            // not returned, so the last slot used is 25.
            string[] result = new string[26];
            string sql = string.Empty;
            // Looks up the pending row (status '0') by production batch rather than by id. Status
            // '0' is the state CommitReview_Simple requires before it will post the row.
            sql = "select ownercode,custcode_out,dbo.getcustomername_f(custcode_out),"
                + "invcode,dbo.getinvname(invcode),zrzxcode,erp_warehouseid,deptno,dbo.getinvspec(invcode),dbo.getmainunit(invcode,warehousecode),"
                + "dbo.getpackage(invcode),dbo.GetInvUnitName(invcode),"
                + "dbo.GetDefaultStoragecode(ownercode,erp_warehouseid,warehousecode),cast(num/dbo.getpackage(invcode) as float),"
                + "cast(num as float),"
                +"cast(BoxRule as float),cast(BoxCnt as float),ID,ErpReceiptType,YLLY,YLBZ,YLPC from wh_receipt where status='0' and billtype='J' "
                + "and isnull(zrzxcode,'')<>'' and producenum='" + EscapeSqlText(producenum) + "' and isnull(isgreenhouse,'N')='N' and  warehousecode='" + EscapeSqlText(warehousecode) + "'";
            string[,] reg = _QueryData(sql, DBNo);
            if (reg[0, 0] == "0")
            {
                // The same row-count rule applies as in the id lookup: a count above 2 means the
                // batch matched several pending rows, and the message names the batch.
                if (reg.GetLongLength(0) > 2)
                {
                    result[0] = "1";
                    result[1] = "批次【" + producenum + "】有多条收货明细，请检查";
                    return result;
                }
                else
                {
                    // Columns 0 to 14 fill slots 1 to 15, and columns 15 to 21 fill slots 19 to
                    // 25, ending with YLPC in slot 25. The ID column lands in slot 21.
                    result[0] = "0";
                    result[1] = reg[1, 0];
                    result[2] = reg[1, 1];
                    result[3] = reg[1, 2];
                    result[4] = reg[1, 3];
                    result[5] = reg[1, 4];
                    result[6] = reg[1, 5];
                    result[7] = reg[1, 6];
                    result[8] = reg[1, 7];
                    result[9] = reg[1, 8];
                    result[10] = reg[1, 9];
                    result[11] = reg[1, 10];
                    result[12] = reg[1, 11];
                    result[13] = reg[1, 12];
                    result[14] = reg[1, 13];
                    result[15] = reg[1, 14];
                    result[19] = reg[1, 15];
                    result[20] = reg[1, 16];
                    result[21] = reg[1, 17];
                    result[22] = reg[1, 18];
                    result[23] = reg[1, 19];
                    result[24] = reg[1, 20];
                    result[25] = reg[1, 21];
                    #region 获取可选责任中心
                    // Same three owner-keyed list lookups as the id-based variant, in the same
                    // order and with the same early exit, but with the pending-review wording in
                    // the failure messages.
                    string[][] zrzx = GetZRZXList_PDA_Spinner(reg[1, 0], userID, DBNo);
                    if (zrzx[0][0] == "0")
                    {
                        result[16] = JsonConvert.SerializeObject(GetKeyValue(zrzx));
                    }
                    else if (zrzx[0][0] == "1")
                    {
                        result[0] = "1";
                        result[1] = "未维护责任中心,请维护后重试";
                        return result;
                    }
                    else
                    {
                        result[0] = "-1";
                        result[1] = "获取待复核信息失败";
                        InLog("包装生产，获取责任中心失败", "错误信息:\r\n" + zrzx[0][1]
                        + "\r\nsql语句:" + sql, userID, DBNo);
                        return result;
                    }
                    #endregion
                    #region 获取生产车间可选列表
                    string[][] scc = GetSCCJist_PDA_Spinner(reg[1, 0], userID, DBNo);
                    if (scc[0][0] == "0")
                    {
                        result[17] = JsonConvert.SerializeObject(GetKeyValue(scc));
                    }
                    else if (scc[0][0] == "1")
                    {
                        result[0] = "1";
                        result[1] = "未维护生产车间,请维护后重试";
                        return result;
                    }
                    else
                    {
                        result[0] = "-1";
                        result[1] = "获取待复核信息失败";
                        InLog("包装生产，获取生产车间失败", "错误信息:\r\n" + scc[0][1]
                        + "\r\nsql语句:" + sql, userID, DBNo);
                        return result;
                    }
                    #endregion
                    #region 获取ERP仓库可选列表
                    string[][] erpWarehouse = GetErpWarehouseist_PDA_Spinner(warehousecode, reg[1, 0], userID, DBNo);
                    if (erpWarehouse[0][0] == "0")
                    {
                        result[18] = JsonConvert.SerializeObject(GetKeyValue(erpWarehouse));
                    }
                    else if (erpWarehouse[0][0] == "1")
                    {
                        result[0] = "1";
                        result[1] = "未维护货主与ERP仓库对应关系,请维护后重试";
                        return result;
                    }
                    else
                    {
                        result[0] = "-1";
                        result[1] = "获取待复核信息失败";
                        InLog("包装生产，获取货主与ERP仓库对应关系失败", "错误信息:\r\n" + erpWarehouse[0][1]
                        + "\r\nsql语句:" + sql, userID, DBNo);
                        return result;
                    }
                    #endregion
                }
            }
            else if (reg[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "该批次不存在待复核信息";
            }
            else
            {
                result[0] = "-1";
                result[1] = "获取待复核信息失败";
                InLog("包装生产，获取待复核信息失败", "错误信息:\r\n" + reg[0, 1]
                    + "\r\nsql语句:" + sql, userID, DBNo);
            }
            return result;
        }

        /// <summary>
        /// 获取spinner下拉列表列表
        /// </summary>
        /// <param name="warehousecode"></param>
        /// <returns></returns>
        public string[] GetSpinnerList_Simple(string warehousecode, string userID, string DBNo)
        {
            // Slot 0 is the status, and slots 1 to 5 hold the owner, ERP receipt type, raw
            // material standard, raw material source and category lists, each as a JSON string.
            string[] result = new string[6];
            string OwnerListJson = string.Empty;
            string ErpReceiptTypeistJson = string.Empty;
            string YLBZstJson = string.Empty;
            string YLLYistJson = string.Empty;
            string categoryJson=String.Empty;
            // The five lookups run in a fixed order. The first that does not return "0" ends the
            // method with only slots 0 and 1 set, and these failures are not written to the log.
            string[][] keyValuesOwner = GetOwnerList_PDA_Spinner(warehousecode, userID, DBNo);
            if (keyValuesOwner[0][0] == "0")
            {
                OwnerListJson = JsonConvert.SerializeObject(GetKeyValue(keyValuesOwner));
            }
            else if (keyValuesOwner[0][0] == "1")
            {
                result[0] = "1";
                result[1] = "系统尚未维护货主列表，请联系系统管理员";
                return result;
            }
            else
            {
                result[0] = "-1";
                result[1] = "获取货主列表失败";
                return result;
            }
            // keyValuesOwner is reused for every list, so each result must be serialized before
            // the next lookup overwrites the variable.
            keyValuesOwner = GetErpReceiptType_2096(userID, DBNo);
            if (keyValuesOwner[0][0] == "0")
            {
                ErpReceiptTypeistJson = JsonConvert.SerializeObject(GetKeyValue(keyValuesOwner));
            }
            else if (keyValuesOwner[0][0] == "1")
            {
                result[0] = "1";
                result[1] = "系统尚未维护入库业务类型，请联系系统管理员";
                return result;
            }
            else
            {
                result[0] = "-1";
                result[1] = "获取入库业务类型列表失败";
                return result;
            }
            keyValuesOwner = GetErpYLBZ_2096(userID, DBNo);
            if (keyValuesOwner[0][0] == "0")
            {
                YLBZstJson = JsonConvert.SerializeObject(GetKeyValue(keyValuesOwner));
            }
            else if (keyValuesOwner[0][0] == "1")
            {
                result[0] = "1";
                result[1] = "系统尚未维护原料标准，请联系系统管理员";
                return result;
            }
            else
            {
                result[0] = "-1";
                result[1] = "获取原料标准列表失败";
                return result;
            }
            keyValuesOwner = GetErpYLLY_2096(userID, DBNo);
            if (keyValuesOwner[0][0] == "0")
            {
                YLLYistJson = JsonConvert.SerializeObject(GetKeyValue(keyValuesOwner));
            }
            else if (keyValuesOwner[0][0] == "1")
            {
                result[0] = "1";
                result[1] = "系统尚未维护原料来源，请联系系统管理员";
                return result;
            }
            else
            {
                result[0] = "-1";
                result[1] = "获取原料来源列表失败";
                return result;
            }
            // GetCategory_CP returns a flat array that is serialized whole. Unlike the other four
            // lists, which pass through GetKeyValue and drop their status row, this JSON array
            // keeps the leading status "0" as its first element.
            string[] categoryResult = GetCategory_CP(userID, DBNo);
            if (categoryResult[0] == "0")
            {
                categoryJson = JsonConvert.SerializeObject(categoryResult);
            }
            else if (categoryResult[0] == "1")
            {
                result[0] = "1";
                result[1] = "系统尚未维护原料来源，请联系系统管理员";
                return result;
            }
            else
            {
                result[0] = "-1";
                result[1] = "获取原料来源列表失败";
                return result;
            }


            // Slot 0 becomes "0" only after all five lookups succeeded.
            result[0] = "0";
            result[1] = OwnerListJson;
            result[2] = ErpReceiptTypeistJson;
            result[3] = YLBZstJson;
            result[4] = YLLYistJson;
            result[5] = categoryJson;
            return result;
        }

        /// <summary>
        /// Turns a helper's jagged result into key/value items. Row 0 holds the status and is
        /// skipped, and every later row must have at least three entries for Key, Value and Tag, or
        /// an IndexOutOfRangeException is thrown. For example, three rows produce two items, and a
        /// result with only the status row produces an empty list.
        /// </summary>
        public List<KeyValueItem> GetKeyValue(string[][] re)
        {
            List<KeyValueItem> keyvalues = new List<KeyValueItem>();
            KeyValueItem keyvalue = null;
            for (int i = 1; i < re.GetLongLength(0); i++)
            {
                // A new item is created on each pass, so the list never holds the same instance
                // twice, even though the variable is declared outside the loop.
                keyvalue = new KeyValueItem();
                keyvalue.Key = re[i][0];
                keyvalue.Value = re[i][1];
                // 添加扩展tag.
                keyvalue.Tag = re[i][2];
                keyvalues.Add(keyvalue);
            }
            return keyvalues;
        }

        /// <summary>
        /// Confirms a pending receipt row. Within one transaction it moves the row to stock, writes
        /// a stock-change log entry, creates the po_final header and detail, and marks the row
        /// stocked. Only the row with receiptID in status '0' is affected.
        /// </summary>
        public string[] CommitReview_Simple(string warehousecode, string ownercode, string erp_warehouseid, string zrzx, string deptno, string custcode, string invcode, string producenum, string num,
            string receiptID, string storagecode, string BoxRule, string BoxCnt, string ErpReceiptType, string userID, string DBNo,string YLLY,string YLBZ,string YLPC)
        {
            string[] result = new string[2];
            string sql = string.Empty;
            // Runs the stock-in check first, with storagecode passed as both storage arguments,
            // num parsed twice, type "BZRK" and language "zh_cn". decimal.Parse uses the current
            // culture and runs outside any try, so a non-numeric num throws to the caller instead
            // of returning a status code.
            string[] checkresults = CheckInStock(warehousecode, ownercode, erp_warehouseid, storagecode, storagecode, "", invcode, decimal.Parse(num), decimal.Parse(num), producenum, "", "BZRK", DBNo, "zh_cn", "", "", "", "");
            // Any status other than "0" from the check, including "-1", is reported as a refusal
            // with code "1" and the checker's own message.
            if (checkresults[0] != "0")
            {
                result[0] = "1";
                result[1] = checkresults[1];
                return result;
            } 
            // hzt is used only to extract the error row from the stack trace when logging an
            // exception.
            HZ.HzTemplet hzt = new HZ.HzTemplet();
            using (OdbcConnection dataConn = OpenConnection(DBNo))
            {
                if (dataConn != null)
                {
                    dataConn.Open();
                    using (OdbcConnEx Conn = new OdbcConnEx(dataConn))
                    {
                        try
                        {
                            #region 更改收货单
                            // The update only fires while the row is still status '0', and it
                            // moves both status fields to 'w'. Every later statement selects on
                            // 'w' plus the id, so they touch only this row while it is between
                            // pending and stocked.
                            sql = "update wh_receipt set ownercode='" + EscapeSqlText(ownercode) + "' , erp_warehouseid='" + EscapeSqlText(erp_warehouseid) + "',"
                            + "zrzxcode='" + EscapeSqlText(zrzx) + "',deptno='" + EscapeSqlText(deptno) + "',custcode_out='" + EscapeSqlText(custcode) + "',invcode='" + EscapeSqlText(invcode) + "',"
                            + "num=" + CheckSqlNumber(num) + ",storagecode='" + EscapeSqlText(storagecode) + "',BoxRule=" + CheckSqlNumber(BoxRule) + ","
                            + "BoxCnt=" + CheckSqlNumber(BoxCnt) + ",ErpReceiptType='" + EscapeSqlText(ErpReceiptType) + "',YLLY='" + EscapeSqlText(YLLY) + "',YLBZ='" + EscapeSqlText(YLBZ) + "',YLPC='" + YLPC.Replace("'", "''") + "',"
                            + "status='w',warestatus='w' where status='0' and id=" + CheckSqlNumber(receiptID);
                            Conn.commandText = sql;
                            Conn.ExecuteScalar();
                            // A count of "0" means the guarded update matched nothing: the id is
                            // wrong or the row is no longer pending. For example, submitting the
                            // same id a second time finds status '2', the count is 0, and the
                            // caller gets code "1" after a rollback.
                            Conn.commandText = "select count(*) from wh_receipt where status='w' and warestatus='w' and id=" + CheckSqlNumber(receiptID);
                            if (Conn.GetFirstValue() == "0")
                            {
                                Conn.Rollback();
                                result[0] = "1";
                                result[1] = "该订单不存在待复核信息";
                                return result;
                            }
                            #endregion

                            #region 生成库存
                            // Creates one stock row from the receipt row. Task quantity and
                            // package are 0 and the row is not frozen, while storage type and area
                            // code are looked up from the storage code and quality days from the
                            // item code.
                            sql = "insert into wh_stock(ownercode,warehousecode,storagecode,"
                            + "storagetype,inbatch,invcode,num,tasknum,package,qualitydaynum,produceDate,expirydate,producenum,"
                            + "freezestatus,areacode,erp_warehouseid,producenum_in,producenum_pro,producenum_supplier,"
                            + "containertype,containercnt,ripeness,palletcode"
                            + ")"
                           + " select ownercode,warehousecode,storagecode,dbo.GetStorageType_New(storagecode),inbatch,invcode,num,0,0,"
                           + "dbo.Getqualityday(invcode),producedate,expirydate,producenum,"
                           + "'0', dbo.GetAreaCodeByStorageCode(storagecode,warehousecode),"
                           + "erp_warehouseid,producenum_in,producenum_pro,producenum_supplier,containertype,containercnt,"
                           + "ripeness,palletcode from wh_receipt where status='w' and warestatus='w' and "
                           + "id=" + CheckSqlNumber(receiptID);
                            Conn.commandText = sql;
                            Conn.ExecuteScalar();
                            #endregion

                            #region 增加库存变化日志
                            // Builds the stock-change log statement from the quantity, the receipt
                            // id and the receipt-storage bill type. The stock row is passed as SQL
                            // text, so it resolves to the highest wh_stock ID when the statement
                            // executes.
                            sql = pf.GetStockChangeSQL(decimal.Parse(num), receiptID
                            ,"(select max(ID) from wh_stock)", WmsTools.OrderStatus.ClsStatus.TaskBillType.receiptStorage, "1");
                            Conn.commandText = sql;
                            Conn.ExecuteScalar();
                            #endregion
                            #region 生成收货単
                            // The header's maker comes from the row's current InStockMan column.
                            // That is the value from before the final update below overwrites it
                            // with userID.
                            sql = "insert into po_final_h(billcode,  ordercode, warehouseCode,  orderdate, billdate, billtime,"
               + "custCode,  billtype,  status, printstatus, iprintcount,ownerCode,erp_corp"
               + ",erp_warehouseid,dockstatus,erp_orderID,makercode,makername,ordertype,isback,zrzxcode,ErpReceiptType)"
                + " select  mergecode,mergecode,warehousecode,dbo.getdatetime('date')"
                                     + ",dbo.getdatetime('date'),dbo.getdatetime('time'),custcode_out,billtype,'1','N',0"
                                     + ",ownercode,ownercode,erp_warehouseid,"
                                     + "'N','',InStockMan,dbo.getusername_f(InStockMan),ordertype,'N',isnull(zrzxcode,''),ErpReceiptType "
                                     + " from wh_receipt where  status='w' and warestatus='w' and id=" + CheckSqlNumber(receiptID);
                            Conn.commandText = sql;
                            Conn.ExecuteScalar();

                            // Detail lines use the same inner join with bd_inventoryinfo as the
                            // direct-commit path, so a receipt whose item code has no entry there
                            // gets a header but no detail line.
                            sql = "insert into po_final_b (billcode,  invCode,  invname,  invspec, unitcode, producenum,  expirydate,producedate, inprice,"
               + " num,mxid,orderbID,producenum_in,producenum_pro,producenum_supplier,containertype,containercnt,ripeness,deptno,yinvcode,YLLY,YLBZ,YLPC) "
               + " select a.mergecode,a.invcode,b.invname,b.invspec,b.unitcode,a.producenum,a.expirydate,a.producedate,b.inprice,a.num,a.id,a.ID"
               + ",a.producenum_in,a.producenum_pro,a.producenum_supplier,containertype,containercnt,ripeness,a.deptno,a.yinvcode,a.YLLY,a.YLBZ,a.YLPC from wh_receipt a,bd_inventoryinfo b "
               + " where a.invcode=b.invcode "
               + " and a.status='w' and a.warestatus='w' and a.id=" + CheckSqlNumber(receiptID);
                            Conn.commandText = sql;
                            Conn.ExecuteScalar();
                            #endregion
                            #region 更改收货单
                            // Moves the row from 'w' to '2' and stamps userID and the database
                            // date and time as the in-stock operator and time. After this the row
                            // no longer matches the 'w' filters above.
                            sql = "update wh_receipt set status='2',warestatus='2',InStockMan='" + EscapeSqlText(userID) + "',"
                 + "InStockDate=dbo.getdatetime('date'),InStockTime=dbo.getdatetime('time') where "
                 + " status='w' and warestatus='w' and "
                 + " id=" + CheckSqlNumber(receiptID);
                            Conn.commandText = sql;
                            Conn.ExecuteScalar();
                            #endregion


                            // Nothing written by the five statements above is kept unless this
                            // commit runs.
                            Conn.Commit();//--很关键
                        }
                        catch (Exception ex)
                        {
                            // Any exception rolls back all five statements. The log entry is
                            // written with an empty user name and the client gets only a generic
                            // message.
                            Conn.Rollback();
                            result[0] = "-1";
                            result[1] = "操作失败";
                            InLog("包装生产入库提交失败", hzt.getErrorRowNow(ex.StackTrace, FileName)
                                + "\r\n 错误信息:" + ex.Message, "", DBNo);
                            return result;
                        }
                    }


                }
                else
                {
                    // Without a connection the method fails before writing anything, although the
                    // stock-in pre-check has already run.
                    result[0] = "-1";
                    result[1] = "操作失败";
                    return result;
                }
            }
            // Reached only after the transaction has been committed.
            result[0] = "0";
            return result;
        }

        public string[][] Get_ripeness_KeyValue(string warehousecode, string invcode, string userID, string DBNo)
        {
            // Returns name, code, code per row so that GetKeyValue maps the name to Key and the
            // code to both Value and Tag. Rows are ordered by the trimmed code.
            string sql = "select dbo.trim(ripenessname),dbo.trim(ripenesscode),dbo.trim(ripenesscode) "
            + "from  bd_ripeness order by dbo.trim(ripenesscode)";
            string[][] result = QueryData(sql, DBNo);

            // On a query failure the error is logged, and the message in row 0 is replaced by
            // fixed text while the status stays "-1". Any other result, including "1" for no rows,
            // is returned unchanged.
            if (result[0][0] == "-1")
            {
                InLog("获取成熟度列表失败", "错误信息:" + result[0][1]
                                        + "\r\nsql语句:" + sql, userID, DBNo);
                result[0][1] = "获取成熟度列表失败";
            }
            return result;
        }

        /// <summary>
        /// 校验拼入SQL的数值，非数值时抛出异常
        /// </summary>
        private static string CheckSqlNumber(string value)
        {
            decimal number;
            // Parses with invariant culture and float style, which allows surrounding whitespace,
            // a sign, a decimal point and an exponent but not thousands separators. So "12.5" and
            // "1e3" pass, while "1,000", an empty string and null all throw.
            if (!decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                throw new FormatException("数值格式不正确");
            }
            // Returns the caller's original text, not the parsed number, so exactly what passed
            // the check is spliced into the SQL. For example, "1e3" reaches SQL Server as the
            // literal 1e3.
            return value;
        }
    }
}
