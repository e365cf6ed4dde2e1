/*
 * Builds a monthly per-operator performance summary for one warehouse and stores it in
 * sm_performance. DoHZ checks the summary lock row, takes the lock through SetLock, deletes
 * earlier results for the same warehouse, year, month and optional operator, and empties the
 * scratch table sm_performance_tmp. Inside one ODBC transaction it then runs a series of
 * insert-select statements over live tables and their _backup copies, each adding per-person
 * counts or quantities to one column of the scratch table. A last statement rolls the scratch rows
 * up into sm_performance, and the lock is then released. The instance fields _DBNo and lockNum are
 * set before the lock calls, and every exit path reports a code and a message in a two-element
 * string array.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Data.Odbc;

using Newtonsoft.Json;
using System.Management;
using System.Configuration.Assemblies;

using NPOI.HSSF.UserModel;//xls
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;//xlsx
using NPOI.XWPF.UserModel;//docx
using NPOI.Util;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace WMSService.HZ.绩效
{
    /// <summary>
    /// 数据汇总 绩效
    /// </summary>
    public class hz_jixiao : HzTemplet
    {
        /// <summary>
        /// Passed to getErrorRowNow together with the exception stack trace, so logged failures
        /// name this source file.
        /// </summary>
        private string FileName = "hz_jixiao.cs";
        public hz_jixiao()
        {
        }


        /// <summary>
        /// 开始汇总绩效信息
        /// </summary>
        public string[] DoHZ(string p_warehousecode, string p_yr, string p_mth, string p_flag,string operatorcode ,string doman, string DBNo, string Language)
        {

            // Stored on the instance before any other call because OpenConnection further down
            // reads _DBNo and not the DBNo parameter. Return codes used below are "0" for success,
            // "1" for an empty warehouse or status "1" from the lock query, "2" when a run is
            // already marked, "-1" for errors and "-2" when the data committed but the lock could
            // not be released.
            this._DBNo = DBNo;

            //返回结果 
            string[] DReturn = new string[2];

            // 执行语句
            string cmdStr = string.Empty;

            // Holds the status column read from the lock row; "Y" means another summary run has
            // the lock.
            string IsRun = "N";

            // Year and month are spliced into the SQL without quotes. SqlNumber turns " 2024 "
            // into 2024 and "07" into 7, and quotes any value that is not an integer.
            string wYr = SqlNumber(p_yr);
            string wMth = SqlNumber(p_mth);
            // Lock code shared by the status query below and the inherited SetLock calls, so both
            // refer to the same sm_hzlock row for this warehouse.
            lockNum = "21";
            string wFlag = p_flag;

            try
            {
                // Only the empty string is rejected here. A null warehouse code passes this test,
                // reaches SqlText unchanged and is then concatenated into the SQL as empty text.
                if (p_warehousecode == string.Empty)
                {
                    DReturn[0] = "1";
                    DReturn[1] = GetPointInfo("Public_WarehouseCodeNotEmpty",Language, DBNo);
                    return DReturn;
                }
                string wWarehouseCode = SqlText(p_warehousecode);
                // --0030 正执行否
                cmdStr = "select status from sm_hzlock where lockcode ='" + lockNum + "' and warehousecode ='" + wWarehouseCode + "'";
                // The code reads cell [0,0] of the result as a status and row 1 as the first data
                // row. Status "1" and "-1" end the run before any lock is taken.
                string[,] isR = _WMSService._QueryData(cmdStr,DBNo);
                if (isR[0, 0] == "1")
                {
                    DReturn[0] = "1";
                    DReturn[1] = GetPointInfo("Sys_WorkHZ_NoLock", Language, DBNo);
                    return DReturn;
                }
                else if (isR[0, 0] == "-1")
                {
                    DReturn[0] = "-1";
                    // For "-1" the reason text from cell [0,1] and the SQL that was sent are put
                    // into the message to make the failure easier to trace.
                    DReturn[1] = "hz_jixiao.DoHZ,查询绩效的汇总控制状态出错,原因:" + isR[0, 1] + " sql语句" + cmdStr;
                    return DReturn;
                }

                // The status of the first returned lock row decides whether another run is in
                // progress.
                IsRun = isR[1, 0];
                //正在执行
                if (IsRun == "Y")
                {
                    DReturn[0] = "2";
                    DReturn[1] = GetPointInfo("Sys_IsRunning", Language, DBNo);
                    return DReturn;
                }

                //-----加锁　开始执行
                string[] resExe = SetLock(p_warehousecode, true, DBNo);
                // Any status other than "0" from SetLock is passed back to the caller unchanged,
                // so the caller sees SetLock's own code and message.
                if (resExe[0] != "0")
                {
                    return resExe;
                }

                // With an operator code the old summary is removed only for that person's pno, and
                // the rows of other operators for the month are kept.
                string w_operatorcode = "";
                if (operatorcode.Trim().Length > 0)
                {
                    w_operatorcode = " and pno ='" + SqlText(operatorcode) + "'";
                }

                cmdStr = "select id from sm_performance where warehousecode ='" + wWarehouseCode + "' and yr =" + wYr + " and  mth=" + wMth + w_operatorcode;
                // The delete runs only when this query reports status "0". Any other status skips
                // the delete and the run continues.
                string[,] jxInfo = _WMSService._QueryData(cmdStr,DBNo);
                if (jxInfo[0, 0] == "0")
                {
                    cmdStr = "delete from sm_performance where warehousecode ='" + wWarehouseCode + "' and yr =" + wYr + " and  mth=" + wMth + w_operatorcode;
                    string[] delJx = _WMSService.ExecSQL(cmdStr,DBNo);
                    if (delJx[0].Equals("0"))
                    {
                    }
                    else
                    {
                        // From this point the lock is held, so every early return first calls
                        // SetLock with false to clear it.
                        SetLock(p_warehousecode, false, DBNo);
                        DReturn[0] = "-1";
                        DReturn[1] = "hz_jixiao.DoHZ,汇总失败，删除已汇总信息出错" + delJx[1] + " sql语句" + cmdStr;
                        return DReturn;
                    }
                }

                // This statement has no WHERE clause, so it empties the entire scratch table and
                // not only this warehouse's rows. The insert-selects below depend on that, because
                // the final roll-up groups every row left in the table.
                cmdStr = "delete from sm_performance_tmp ";
                string[] delJxTmp = _WMSService.ExecSQL(cmdStr,DBNo);
                if (delJxTmp[0].Equals("0"))
                {
                }
                else
                {
                    // Like the earlier delete, this runs before the transaction begins, so it is
                    // not undone if a later step fails.
                    SetLock(p_warehousecode, false, DBNo);
                    DReturn[0] = "-1";
                    DReturn[1] = "hz_jixiao.DoHZ,汇总失败，删除临时汇总信息出错" + delJxTmp[1] + " sql语句" + cmdStr;
                    return DReturn;
                }



                // If OpenConnection returns null the whole transactional block is skipped, and
                // control goes straight to the lock release after it.
                using (OdbcConnection conn = _WMSService.OpenConnection(_DBNo))
                {
                    if (conn != null)
                    {
                        conn.Open();

                        // OdbcConnEx wraps the open connection and gives the commandText,
                        // ExecuteScalar, BeginTraction and Commit calls used for all statements
                        // below.
                        using (OdbcConnEx conEx = new OdbcConnEx(conn))
                        {
                            try
                            {

                                // Each fragment filters one statement on the column that statement
                                // groups by. With an empty operator code all of them stay empty,
                                // so every person found in the source tables gets a row.
                                string wop_operatorcode = ""; 
                                string wopJoinOpt = ""; 
                                string wop_pickman = "";
                                string wop_fhman = "";
                                string wop_bzman = "";
                                string wop_fh2man = ""; 
                                string wop_bz2man = "";
                                string wop_doman = "";
                                string wop_checkdoman = "";
                                string wop_downman = "";
                                string wop_upman = "";
                                if (operatorcode.Trim().Length > 0)
                                {
                                    string wOperatorCode = SqlText(operatorcode);
                                    wop_operatorcode = " and operatorcode ='" + wOperatorCode + "'";
                                    wopJoinOpt = " and b.operatorcode ='" + wOperatorCode + "'";
                                    wop_pickman = " and pickman ='" + wOperatorCode + "'";
                                    wop_fhman = " and fhman ='" + wOperatorCode + "'";
                                    wop_bzman = " and bzman ='" + wOperatorCode + "'";
                                    // wop_fh2man and wop_bz2man build the same column filters as
                                    // wop_fhman and wop_bzman, and wop_checkdoman matches
                                    // wop_doman. They are kept apart so each statement has its own
                                    // fragment.
                                    wop_fh2man = " and fhman ='" + wOperatorCode + "'";
                                    wop_bz2man = " and bzman ='" + wOperatorCode + "'";
                                    wop_doman = " and doman ='" + wOperatorCode + "'";  
                                    wop_checkdoman = " and doman ='" + wOperatorCode + "'";
                                    wop_downman = " and downman ='" + wOperatorCode + "'";
                                    wop_upman = " and upman ='" + wOperatorCode + "'";
                                }


                                // Every insert into the scratch table and the final roll-up run in
                                // this one transaction, which Commit closes after the last
                                // statement.
                                conEx.BeginTraction();
                                // 收货 d_receipt

                                conEx.commandText = "insert into sm_performance_tmp(  warehousecode,yr,mth,pno,d_receipt) select  '" + wWarehouseCode + "'," + wYr + "," + wMth + ",operatorcode,count(id) from wh_receipt where  YEAR(dodate) =" + wYr + " and MONTH (dodate) = " + wMth + wop_operatorcode + "  group by operatorcode ";
                                conEx.ExecuteScalar();

                                // Each count is taken from the live table and from its _backup
                                // twin. The two inserts give separate scratch rows that the final
                                // GROUP BY adds together: 3 receipts live plus 2 in backup become
                                // d_receipt 5 for that operator.
                                conEx.commandText = "insert into sm_performance_tmp(  warehousecode,yr,mth,pno,d_receipt) select  '" + wWarehouseCode + "'," + wYr + "," + wMth + ",operatorcode,count(id) from wh_receipt_backup where  YEAR(dodate) =" + wYr + " and MONTH (dodate) = " + wMth + wop_operatorcode + "  group by operatorcode ";
                                conEx.ExecuteScalar();
                                //下架通知数量
                                conEx.commandText = "insert into sm_performance_tmp(  warehousecode,yr,mth,pno,d_instock) select  '" + wWarehouseCode + "'," + wYr + "," + wMth + ",b.operatorcode,count(b.id) from wh_instock a,wh_instock_detail b where a.ID = b.id and YEAR(a.dodate) =" + wYr + " and MONTH (a.dodate) = " + wMth + wopJoinOpt + " and a.receipttype='0' group by b.operatorcode ";
                                conEx.ExecuteScalar();

                                conEx.commandText = "insert into sm_performance_tmp(  warehousecode,yr,mth,pno,d_instock) select  '" + wWarehouseCode + "'," + wYr + "," + wMth + ",b.operatorcode,count(b.id) from wh_instock_backup a,wh_instock_detail b where a.ID = b.id and YEAR(a.dodate) =" + wYr + " and MONTH (a.dodate) = " + wMth + wopJoinOpt + " and a.receipttype='0' group by b.operatorcode ";
                                conEx.ExecuteScalar();

                                //上架通知数量
                                conEx.commandText = "insert into sm_performance_tmp(  warehousecode,yr,mth,pno,d_instock) select  '" + wWarehouseCode + "'," + wYr + "," + wMth + ",b.operatorcode,count(b.id) from wh_instock a,wh_instock_detail b where a.ID = b.id and YEAR(a.dodate) =" + wYr + " and MONTH (a.dodate) = " + wMth + wopJoinOpt + " and a.receipttype='1' group by b.operatorcode ";
                                conEx.ExecuteScalar();

                                conEx.commandText = "insert into sm_performance_tmp(  warehousecode,yr,mth,pno,d_instock) select  '" + wWarehouseCode + "'," + wYr + "," + wMth + ",b.operatorcode,count(b.id) from wh_instock_backup a,wh_instock_detail b where a.ID = b.id and YEAR(a.dodate) =" + wYr + " and MONTH (a.dodate) = " + wMth + wopJoinOpt + " and a.receipttype='1' group by b.operatorcode ";
                                conEx.ExecuteScalar();


                                //套拣 d_packpick
                                conEx.commandText = "insert into sm_performance_tmp(  warehousecode,yr,mth,pno,d_packpick,d_packpickweight,d_packpickvolume) select  '" + wWarehouseCode + "'," + wYr + "," + wMth + ",pickman,cast(SUM(picknum/dbo.getpackage(invcode)) as float),cast(SUM(picknum/dbo.getpackage(invcode)*dbo.GetWeight_chargetype(invcode)) as float),cast(SUM(picknum/dbo.getpackage(invcode)*dbo.GetVolume_chargetype(invcode)) as float) from wh_pick where YEAR(pickdate) = " + wYr + " and MONTH (pickdate) = " + wMth + wop_pickman + " and clflag ='N' group by pickman ";
                                conEx.ExecuteScalar();

                                conEx.commandText = "insert into sm_performance_tmp(  warehousecode,yr,mth,pno,d_packpick,d_packpickweight,d_packpickvolume) select  '" + wWarehouseCode + "'," + wYr + "," + wMth + ",pickman,cast(SUM(picknum/dbo.getpackage(invcode)) as float),cast(SUM(picknum/dbo.getpackage(invcode)*dbo.GetWeight_chargetype(invcode)) as float),cast(SUM(picknum/dbo.getpackage(invcode)*dbo.GetVolume_chargetype(invcode)) as float) from wh_pick_backup where YEAR(pickdate) = " + wYr + " and MONTH (pickdate) = " + wMth + wop_pickman + " and clflag ='N' group by pickman ";
                                conEx.ExecuteScalar();

                                // wh_pickbz_h and its backup add to the same three columns as
                                // wh_pick, so both pick sources count toward one per-person total.
                                conEx.commandText = "insert into sm_performance_tmp(  warehousecode,yr,mth,pno,d_packpick,d_packpickweight,d_packpickvolume) select  '" + wWarehouseCode + "'," + wYr + "," + wMth + ",pickman,cast(SUM(picknum/dbo.getpackage(invcode)) as float),cast(SUM(picknum/dbo.getpackage(invcode)*dbo.GetWeight_chargetype(invcode)) as float),cast(SUM(picknum/dbo.getpackage(invcode)*dbo.GetVolume_chargetype(invcode)) as float) from wh_pickbz_h where YEAR(pickdate) = " + wYr + " and MONTH (pickdate) = " + wMth + wop_pickman + " and clflag ='N' group by pickman ";
                                conEx.ExecuteScalar();

                                conEx.commandText = "insert into sm_performance_tmp(  warehousecode,yr,mth,pno,d_packpick,d_packpickweight,d_packpickvolume) select  '" + wWarehouseCode + "'," + wYr + "," + wMth + ",pickman,cast(SUM(picknum/dbo.getpackage(invcode)) as float),cast(SUM(picknum/dbo.getpackage(invcode)*dbo.GetWeight_chargetype(invcode)) as float),cast(SUM(picknum/dbo.getpackage(invcode)*dbo.GetVolume_chargetype(invcode)) as float) from wh_pickbz_h_backup where YEAR(pickdate) = " + wYr + " and MONTH (pickdate) = " + wMth + wop_pickman + " and clflag ='N' group by pickman ";
                                conEx.ExecuteScalar();


                                //整托 d_bulkpick
                                conEx.commandText = "insert into sm_performance_tmp(  warehousecode,yr,mth,pno,d_bulkpick) select  '" + wWarehouseCode + "'," + wYr + "," + wMth + ",pickman,count(id) from wh_pick where YEAR(pickdate) = " + wYr + " and MONTH (pickdate) = " + wMth + wop_pickman + " and clflag ='Y' group by pickman ";
                                conEx.ExecuteScalar();

                                conEx.commandText = "insert into sm_performance_tmp(  warehousecode,yr,mth,pno,d_bulkpick) select  '" + wWarehouseCode + "'," + wYr + "," + wMth + ",pickman,count(id) from wh_pick_backup where YEAR(pickdate) = " + wYr + " and MONTH (pickdate) = " + wMth + wop_pickman + " and clflag ='Y' group by pickman ";
                                conEx.ExecuteScalar();

                                conEx.commandText = "insert into sm_performance_tmp(  warehousecode,yr,mth,pno,d_bulkpick) select  '" + wWarehouseCode + "'," + wYr + "," + wMth + ",pickman,count(id) from wh_pickbz_h where YEAR(pickdate) = " + wYr + " and MONTH (pickdate) = " + wMth + wop_pickman + " and clflag ='Y' group by pickman ";
                                conEx.ExecuteScalar();

                                conEx.commandText = "insert into sm_performance_tmp(  warehousecode,yr,mth,pno,d_bulkpick) select  '" + wWarehouseCode + "'," + wYr + "," + wMth + ",pickman,count(id) from wh_pickbz_h_backup where YEAR(pickdate) = " + wYr + " and MONTH (pickdate) = " + wMth + wop_pickman + " and clflag ='Y' group by pickman ";
                                conEx.ExecuteScalar();


                                //复核 d_packfh
                                conEx.commandText = "insert into sm_performance_tmp(  warehousecode,yr,mth,pno,d_packfh) select  '" + wWarehouseCode + "'," + wYr + "," + wMth + ",fhman,count(id) from wh_rechecktask where YEAR(fhdate) = " + wYr + " and MONTH (fhdate) = " + wMth + wop_fhman + " group by fhman ";
                                conEx.ExecuteScalar();

                                conEx.commandText = "insert into sm_performance_tmp(  warehousecode,yr,mth,pno,d_packfh) select  '" + wWarehouseCode + "'," + wYr + "," + wMth + ",fhman,count(id) from wh_rechecktask_backup where YEAR(fhdate) = " + wYr + " and MONTH (fhdate) = " + wMth + wop_fhman + " group by fhman ";
                                conEx.ExecuteScalar();

                                conEx.commandText = "insert into sm_performance_tmp(  warehousecode,yr,mth,pno,d_packfh) select  '" + wWarehouseCode + "'," + wYr + "," + wMth + ",bzman,count(id) from wh_pickbz_h where YEAR(bzdate) = " + wYr + " and MONTH (bzdate) = " + wMth + wop_bzman + " and clflag ='N' group by bzman ";
                                conEx.ExecuteScalar();

                                conEx.commandText = "insert into sm_performance_tmp(  warehousecode,yr,mth,pno,d_packfh) select  '" + wWarehouseCode + "'," + wYr + "," + wMth + ",bzman,count(id) from wh_pickbz_h_backup where YEAR(bzdate) = " + wYr + " and MONTH (bzdate) = " + wMth + wop_bzman + " and clflag ='N' group by bzman ";
                                conEx.ExecuteScalar();


                                //复核 d_bulkfh
                                conEx.commandText = "insert into sm_performance_tmp(  warehousecode,yr,mth,pno,d_bulkfh) select  '" + wWarehouseCode + "'," + wYr + "," + wMth + ",fhman,count(id) from wh_pickbz_b where YEAR(fhdate) = " + wYr + " and MONTH (fhdate) = " + wMth + wop_fh2man + " and clflag ='Y' group by fhman ";
                                conEx.ExecuteScalar();

                                conEx.commandText = "insert into sm_performance_tmp(  warehousecode,yr,mth,pno,d_bulkfh) select  '" + wWarehouseCode + "'," + wYr + "," + wMth + ",fhman,count(id) from wh_pickbz_b_backup where YEAR(fhdate) = " + wYr + " and MONTH (fhdate) = " + wMth + wop_fh2man + " and clflag ='Y' group by fhman ";
                                conEx.ExecuteScalar();
    
                                //包装 d_bz
                                conEx.commandText = "insert into sm_performance_tmp(  warehousecode,yr,mth,pno,d_bz) select  '" + wWarehouseCode + "'," + wYr + "," + wMth + ",bzman,count(id) from wh_pickbz_detail where YEAR(bzdate) = " + wYr + " and MONTH (bzdate) = " + wMth + wop_bz2man + "  group by bzman ";
                                conEx.ExecuteScalar();

                                //缺货处理 d_shortpick
                                conEx.commandText = "insert into sm_performance_tmp(  warehousecode,yr,mth,pno,d_shortpick) select  '" + wWarehouseCode + "'," + wYr + "," + wMth + ",doman,count(id) from wh_short_pick where YEAR(dodate) = " + wYr + " and MONTH (dodate) = " + wMth + wop_doman + "  group by doman ";
                                conEx.ExecuteScalar();
                                //wh_pickbz_b 二次拣选
                                conEx.commandText = "insert into sm_performance_tmp(  warehousecode,yr,mth,pno,d_secpick) select  '" + wWarehouseCode + "'," + wYr + "," + wMth + ",bzman,count(id) from wh_pickbz_b where YEAR(bzdate) = " + wYr + " and MONTH (bzdate) = " + wMth + wop_bz2man + " and clflag ='N' group by bzman ";
                                conEx.ExecuteScalar();

                                conEx.commandText = "insert into sm_performance_tmp(  warehousecode,yr,mth,pno,d_secpick) select  '" + wWarehouseCode + "'," + wYr + "," + wMth + ",bzman,count(id) from wh_pickbz_b_backup where YEAR(bzdate) = " + wYr + " and MONTH (bzdate) = " + wMth + wop_bz2man + " and clflag ='N' group by bzman ";
                                conEx.ExecuteScalar();
                             


                                //库存盘点 d_packcheck
                                conEx.commandText = "insert into sm_performance_tmp(  warehousecode,yr,mth,pno,d_packcheck) select  '" + wWarehouseCode + "'," + wYr + "," + wMth + ",doman,count(id) from wh_stock_checkvouch where YEAR(dodate) = " + wYr + " and MONTH (dodate) = " + wMth + wop_checkdoman + " group by doman ";
                                conEx.ExecuteScalar();

                                conEx.commandText = "insert into sm_performance_tmp(  warehousecode,yr,mth,pno,d_packcheck) select  '" + wWarehouseCode + "'," + wYr + "," + wMth + ",doman,count(id) from wh_stock_checkvouch_backup where YEAR(dodate) = " + wYr + " and MONTH (dodate) = " + wMth + wop_checkdoman + " group by doman ";
                                conEx.ExecuteScalar();
                             
                                //下架数量  wh_task_movegoods billtype ='1'
                                conEx.commandText = "insert into sm_performance_tmp(  warehousecode,yr,mth,pno,d_movestockdown,d_movestockdownweight,d_movestockdownvolume) select  '" + wWarehouseCode + "'," + wYr + "," + wMth + ",downman,cast(sum(realnum/dbo.GetPackage(invcode)) as float),cast(SUM(realnum/dbo.getpackage(invcode)*dbo.GetWeight_chargetype(invcode)) as float),cast(SUM(realnum/dbo.getpackage(invcode)*dbo.GetVolume_chargetype(invcode)) as float) from wh_task_movegoods where YEAR(downdate) = " + wYr + " and MONTH (downdate) = " + wMth + wop_downman + " and billtype ='1' group by downman ";
                                conEx.ExecuteScalar();

                                conEx.commandText = "insert into sm_performance_tmp(  warehousecode,yr,mth,pno,d_movestockdown,d_movestockdownweight,d_movestockdownvolume) select  '" + wWarehouseCode + "'," + wYr + "," + wMth + ",downman,cast(sum(realnum/dbo.GetPackage(invcode)) as float),cast(SUM(realnum/dbo.getpackage(invcode)*dbo.GetWeight_chargetype(invcode)) as float),cast(SUM(realnum/dbo.getpackage(invcode)*dbo.GetVolume_chargetype(invcode)) as float) from wh_task_movegoods_backup where YEAR(downdate) = " + wYr + " and MONTH (downdate) = " + wMth + wop_downman + " and billtype ='1' group by downman ";
                                conEx.ExecuteScalar();

                                //上架数量   wh_task_movegoods billtype ='1'
                                conEx.commandText = "insert into sm_performance_tmp(  warehousecode,yr,mth,pno,d_movestockup,d_movestockupweight,d_movestockupvolume) select  '" + wWarehouseCode + "'," + wYr + "," + wMth + ",upman,cast(sum(uprealnum/dbo.GetPackage(invcode)) as float),cast(SUM(uprealnum/dbo.getpackage(invcode)*dbo.GetWeight_chargetype(invcode)) as float),cast(SUM(uprealnum/dbo.getpackage(invcode)*dbo.GetVolume_chargetype(invcode)) as float) from wh_task_movegoods where YEAR(up_date) = " + wYr + " and MONTH (up_date) = " + wMth + wop_upman + " and billtype ='1' group by upman ";
                                conEx.ExecuteScalar();

                                conEx.commandText = "insert into sm_performance_tmp(  warehousecode,yr,mth,pno,d_movestockup,d_movestockupweight,d_movestockupvolume) select  '" + wWarehouseCode + "'," + wYr + "," + wMth + ",upman,cast(sum(uprealnum/dbo.GetPackage(invcode)) as float),cast(SUM(uprealnum/dbo.getpackage(invcode)*dbo.GetWeight_chargetype(invcode)) as float),cast(SUM(uprealnum/dbo.getpackage(invcode)*dbo.GetVolume_chargetype(invcode)) as float) from wh_task_movegoods_backup where YEAR(up_date) = " + wYr + " and MONTH (up_date) = " + wMth + wop_upman + "  and billtype ='1' group by upman ";
                                conEx.ExecuteScalar();

                                //汇总

                                conEx.commandText = "insert into sm_performance(  warehousecode,yr,mth,pno,d_sample,d_receipt,d_instock,d_backreceipt, d_backinstock,d_packpick,d_bulkpick,d_packfh,d_bulkfh,d_shortpick,d_bz, d_secpick,d_packcheck,d_bulkcheck,d_movestockdown,d_movestockup,d_packpickweight,d_packpickvolume,d_secpickweight,d_movestockdownweight,d_movestockdownvolume,d_movestockupweight,d_movestockupvolume,hzdate,hztime,doman) select  warehousecode,yr,mth,pno,sum(isnull(d_sample,0)),sum(isnull(d_receipt,0)),sum(isnull(d_instock,0)),sum(isnull(d_backreceipt,0)), sum(isnull(d_backinstock,0)),sum(isnull(d_packpick,0)),sum(isnull(d_bulkpick,0)),sum(isnull(d_packfh,0)),sum(isnull(d_bulkfh,0)),sum(isnull(d_shortpick,0)),sum(isnull(d_bz,0)), sum(isnull(d_secpick,0)),sum(isnull(d_packcheck,0)),sum(isnull(d_bulkcheck,0)),sum(isnull(d_movestockdown,0)),sum(isnull(d_movestockup,0)), sum(isnull(d_packpickweight,0)),sum(isnull(d_packpickvolume,0)),sum(isnull(d_secpickweight,0)),sum(isnull(d_movestockdownweight,0)),sum(isnull(d_movestockdownvolume,0)),sum(isnull(d_movestockupweight,0)),sum(isnull(d_movestockupvolume,0))," +
                                    "CONVERT(varchar(10),GETDATE(),120),CONVERT(varchar(10),GETDATE(),24)" +                               
                                    " ,'" + SqlText(doman) + "'" +
                                    "from sm_performance_tmp  group by warehousecode,yr,mth,pno ";
                                conEx.ExecuteScalar();

                                // Only after this commit are the new sm_performance rows final.
                                // Every statement before it runs inside the same transaction.
                                conEx.Commit();
                            }
                            catch (Exception ex)
                            { 
                                // Any failing statement lands here. The lock is released, the
                                // connection is closed, and the caller gets a generic message
                                // while the details go to the log.
                                SetLock(p_warehousecode,false , DBNo);
                                //关闭连接
                                conn.Close();

                                // 返回值

                                DReturn[0] = "-1";
                                DReturn[1] = "汇总失败";

                                //写日志
                                InLog("汇总失败,抛出异常", this.getErrorRowNow(ex.StackTrace, this.FileName) + "\r\n 错误信息:" + ex.Message, "", DBNo);

                                // Returning from inside the using blocks still disposes conEx and
                                // conn.
                                return DReturn;
                            }
                        }
                    }
                }


                // The lock is released only after the commit. If the release fails the summary is
                // already saved, so the result is "-2" and not "-1".
                string[] resExeReBack = SetLock(p_warehousecode, false, DBNo);
                if (resExeReBack[0] == "0")
                {
                    DReturn[0] = "0";
                    DReturn[1] = "汇总成功";
                }
                else
                {
                    DReturn[0] = "-2";
                    DReturn[1] = "hz_jixiao.DoHZ,汇总成功,但回改Lock信息发生错误:" + resExeReBack[1];
                }
            }
            catch (Exception ex)
            {
                // Handles exceptions outside the transaction block, such as failures in the lock
                // query or the deletes, and releases the lock before logging.
                SetLock(p_warehousecode, false, DBNo);

                DReturn[0] = "-1";
                DReturn[1] = "汇总失败";

                //写日志
                InLog("汇总失败,抛出异常", this.getErrorRowNow(ex.StackTrace, this.FileName) + "\r\n 错误信息:" + ex.Message, "", DBNo);
            }
            return DReturn;
        }

        /// <summary>
        /// Doubles each single quote so the value fits inside a quoted SQL literal, for example
        /// O'Hara becomes O''Hara. A null value is returned as null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Gives the text spliced in for year and month. Null or empty values come back unchanged,
        /// an integer comes back in canonical form (" 007" becomes "7"), and any other text is
        /// escaped and wrapped in quotes, so "ab" becomes 'ab'.
        /// </summary>
        private static string SqlNumber(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            int number;
            if (int.TryParse(value.Trim(), out number))
            {
                return number.ToString();
            }
            return "'" + SqlText(value) + "'";
        }

    }
}
