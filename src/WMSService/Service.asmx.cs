/*
 * Exposes warehouse operations as ASMX web methods that take a database selector and return string
 * arrays whose first slot is a status code: "0" for success, "1" for a rejection with a localized
 * message, "-1" for a failure, and "A" or "B" for repeated scans. The picking, stock move,
 * replenishment and report endpoints build a helper object on each call and pass their arguments
 * straight through. The unique-code part does its own work. PrasUniqueCode splits a scanned code
 * using rule rows from sm_inventory_analysis, then checks it against the code pool and the master
 * data. Check_UniqueCode builds on that result to check box status, earlier scans, produce date,
 * expiry and freshness before handing the line to CommitReceipt. Queries report status in cell
 * [0,0] and data rows from index 1, and each caller value placed into SQL text passes through
 * EscapeSqlLiteral first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;
using System.Drawing.Printing;
using Newtonsoft.Json;
using WMSService.HZ;
using System.Collections.Concurrent;
namespace WMSService
{
    public partial class WmsImpl : System.Web.Services.WebService
    {
        #region 分拣功能
        /// <summary>
        /// 检测标准发货单当前托盘是否正在被SN1或其他人拣货
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="palletCode"></param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        [WebMethod]
        public string[] CheckFhTaskOccupyByPalletCode_zg(string warehouseCode, string palletCode, string operatorCode, string DBNo)
        {
            // Each call constructs a new PickFunction, so nothing is shared between requests, and
            // the helper's array is returned as it is.
            return new WMSService.HZ.出库.RF.PickFunction().CheckFhTaskOccupyByPalletCode_zg(warehouseCode, palletCode, operatorCode, DBNo);
        }
        /// <summary>
        /// 检测标准发货单当前订单是否正在被SN1或其他人拣货
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="orderCode"></param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        [WebMethod]
        public string[] CheckFhTaskOccupyByOrderCode_zg(string warehouseCode, string orderCode, string operatorCode, string DBNo)
        {
            // Same pattern as the pallet check, but the helper is given an order code instead of a
            // pallet code.
            return new WMSService.HZ.出库.RF.PickFunction().CheckFhTaskOccupyByOrderCode_zg(warehouseCode, orderCode, operatorCode, DBNo);
        }
        /// <summary>
        /// 拣货前判断是否有需要拣货的任务,标准发货单
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="palletCode"></param>
        /// <param name="groupNo"></param>
        /// <param name="DBNo"></param>
        [WebMethod]
        public string[] GetReviewTaskNum_zg(string warehouseCode, string palletCode, string groupNo, string DBNo)
        {
            // The helper's reply goes straight back to the caller; this wrapper adds no checks of
            // its own.
            return new WMSService.HZ.出库.RF.PickFunction().GetReviewTaskNum_zg(warehouseCode, palletCode, groupNo, DBNo);
        }

        /// <summary>
        /// Order-code counterpart of GetReviewTaskNum_zg, taking the same group number and database
        /// arguments with the order code in place of the pallet code.
        /// </summary>
        [WebMethod]
        public string[] GetReviewTaskNum_Order_zg(string warehouseCode, string orderCode, string groupNo, string DBNo)
        {
            return new WMSService.HZ.出库.RF.PickFunction().GetReviewTaskNum_Order_zg(warehouseCode, orderCode, groupNo, DBNo);
        }
        /// <summary>
        /// 确认拣货，捆绑
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="id"></param>
        /// <param name="taskNum"></param>
        /// <param name="num"></param>
        /// <param name="palletcode"></param>
        /// <param name="type"></param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        [WebMethod]
        public string[] ConfirmPick_bz(string warehouseCode, string id, decimal taskNum, decimal num, string palletcode, string type, string operatorCode, string DBNo)
        {
            // The bundled pick goes to ExTaskFunction from the RF namespace rather than to the HZ
            // pick helper; taskNum and num are passed through unchanged as decimals.
            return new WMSService.RF.ExTaskFunction().ConfirmPick_BZ(warehouseCode, id, taskNum, num, palletcode, type, operatorCode, DBNo);
        }
        /// <summary>
        /// 捆绑拣货明细信息
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="groupNo"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        [WebMethod]
        public string[] gettaskinfo_bz(string warehouseCode, string groupNo, string DBNo)
        {
            // Reads the bundled pick lines for one group through a new ExTaskFunction instance.
            return new WMSService.RF.ExTaskFunction().GetTaskInfo_BZ(warehouseCode, groupNo, DBNo);
        }
        /// <summary>
        /// 确认拣货
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="groupNo"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        [WebMethod]
        public string[] ConfirmTask_bz(string warehouseCode, string groupNo, string DBNo)
        {
            // Confirmation takes only the warehouse, the group number and the database, so the
            // group is identified by its number alone.
            return new WMSService.RF.ExTaskFunction().ConfirmTask_BZ(warehouseCode, groupNo, DBNo);
        }
        #endregion

        #region 移库
        /// <summary>
        /// 生成移库任务单
        /// </summary>
        /// <param name="warehouseCode">仓库编码</param>
        /// <param name="ownerCode">货主编码</param>
        /// <param name="invCode">商品编码</param>
        /// <param name="ystoragecode">原库位</param>
        /// <param name="ypalletcode">原托号</param>
        /// <param name="nstoragecode">目标库位</param>
        /// <param name="npalletcode">目标托号</param>
        /// <param name="tasknum">移库数量</param>
        /// <param name="makercode">移库人</param>
        /// <param name="DBNo">数据库编码</param>
        /// <returns></returns>
        [WebMethod]
        public string[] CreateMoveTask(string warehouseCode, string ownerCode, string invCode, string ystoragecode, string ypalletcode, string nstoragecode, string npalletcode, decimal tasknum, decimal realnum, string makercode, string produceDate, string expiryDate, string produceNum, string nstorecodeType, string package, string qualityDayNum, string DBNo)
        {
            // All seventeen arguments, including the date and quantity text, are forwarded
            // unparsed; validation and the reply array come from create_movetask.
            return new WMSService.HZ.移库.create_movetask().CreateMoveTask(warehouseCode, ownerCode, invCode, ystoragecode, ypalletcode, nstoragecode, npalletcode, tasknum, realnum, makercode, produceDate, expiryDate, produceNum, nstorecodeType, package, qualityDayNum, DBNo);
        }
        /// <summary>
        /// 获取本次任务的移库任务组号
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public string[] GetGroupNo(string DBNo)
        {
            // Only the database selector is needed, because create_movetask produces the group
            // number itself.
            return new WMSService.HZ.移库.create_movetask().GetGroupNo(DBNo);
        }

        #endregion

        #region 补货功能
        /// <summary>
        /// 订单补货推荐
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="ownerCode"></param>
        /// <returns></returns>
        [WebMethod]
        public string[] Create_Replenish_Time(string warehouseCode, string ownerCode, string DBNo, string Language)
        {
            // A new create_replenish_time is built for each request, and DoHZ receives the
            // language code for its messages.
            HZ.订单补货.create_replenish_time create = new HZ.订单补货.create_replenish_time();
            return create.DoHZ(warehouseCode, ownerCode, DBNo, Language);
        }
        #endregion

        #region 报表
        /// <summary>
        /// Year and begin and end month are passed as strings, so their format is left to
        /// HZ_Report.hz_zzl.
        /// </summary>
        [WebMethod]
        public string[] hz_zzl(string warehouseCode, string ownerCode, string yr, string mth_b, string mth_e, string DBNo)
        {
            HZ.报表.HZ_Report hZ_Report = new HZ.报表.HZ_Report();
            return hZ_Report.hz_zzl(warehouseCode, ownerCode, yr, mth_b, mth_e, DBNo);
        }
        #endregion

        /// <summary>
        /// 获取唯一码解析规则 C#
        /// </summary>
        /// <param name="DBNo"></param>
        /// <returns></returns>

        [WebMethod]
        public string[][] GetPrasRule(string DBNo)
        {
            // Returns one row per unique type with ten part lengths, as a jagged array built
            // through QueryData. PrasUniqueCode does not use this table; it reads its rules from
            // sm_inventory_analysis through GetPrasRule_base.
            string strSql = @"select UniqueType,Part1_Length,Part2_Length,Part3_Length,Part4_Length,Part5_Length,Part6_Length,
                            Part7_Length,Part8_Length,Part9_Length,Part10_Length
                            from bd_PrasUniqueCode_Rule";
            string[][] strArr = QueryData(strSql, DBNo);
            return strArr;
        }
        /// <summary>
        /// Supplies the rule rows that PrasUniqueCode walks. Each row has a type code plus two
        /// numbers, used as the start index and the length of a Substring call. The exception is
        /// type 5, whose start column holds the total code length.
        /// </summary>
        private string[,] GetPrasRule_base(string DBNo)
        {
            string strSql = @"select typecode,startbit,endbit from sm_inventory_analysis ";
            string[,] strArr = _QueryData(strSql, DBNo);
            return strArr;
        }
        /// <summary>
        /// 校验唯一码
        /// </summary>
        /// <param name="warehousecode"></param>
        /// <param name="mergecode"></param>
        /// <param name="scanman"></param>
        /// <param name="invcode"></param>
        /// <param name="invproducedate"></param>
        /// <param name="invpackage"></param>
        /// <param name="qualityDayNum"></param>
        /// <param name="SN"></param>
        /// <param name="palletcode"></param>
        /// <returns></returns>
        [WebMethod]
        public string[] Check_UniqueCode(string warehousecode, string mergecode, string scanman, string invcode, string invpackage,
           string invproducedate, string qualityDayNum, string SN, string palletcode, string receiptType, string ordertype, string receiptRate, string isreceiptRate, string minproducedate, string cl057, string customerCode, string overchargeNum, string orderNum, string erp_Corp, string erp_warehouseId, string barCode, string billType, string backRate, string isbackRate, string ID, string DBNo, string Language, string BomCode, string producenum_in, string producenum_pro, string producenum_supplier)
        {
            // Slots are [0] status, [1] message, [2] produce date, [3] expiry date, [4] unique
            // type and [5] count already scanned. Slots 2 to 5 are filled only after CommitReceipt
            // succeeds.
            string[] result = new string[6];
            //生产日期
            string producedate = string.Empty;
            //保质期
            string qualityday = string.Empty;
            //商品主档的箱规
            string invpackage_base = string.Empty;
            //校验后获取的箱规
            string package = string.Empty;
            //sql语句
            string sql = string.Empty;
            //检测后获取的物料
            string invcode_in = string.Empty;
            //唯一码解析出来的生产日期
            string producedate_in = string.Empty;
            //检测后获取的唯一码类型，6商品唯一码，9箱码
            string uniquetype = string.Empty;
            //唯一码装箱状态
            string isfrozen = string.Empty;
            // Filled once the unique type is known, then appended to three later queries so that
            // all of them match the same BoxSN or InvSN column.
            string where = string.Empty;
            HzTemplet OBJ_HZ = new HzTemplet();
            // These four checks compare only against the empty string, so a null argument is not
            // caught here.
            if (mergecode == "")
            {
                result[0] = "1";
                result[1] = OBJ_HZ.GetPointInfo("Business_MergeCodeNotEmpty", Language, DBNo);
                return result;
            }
            if (scanman == "")
            {
                result[0] = "1";
                result[1] = OBJ_HZ.GetPointInfo("Business_PDA_ScannerNotEmpty", Language, DBNo);
                return result;
            }
            if (invcode == "")
            {
                result[0] = "1";
                result[1] = OBJ_HZ.GetPointInfo("Business_InvCodeNotEmpty", Language, DBNo);
                return result;
            }
            if (palletcode == "")
            {
                result[0] = "1";
                result[1] = OBJ_HZ.GetPointInfo("Business_PDA_PalletCodeNotEmpty", Language, DBNo);
                return result;
            }
            //解析唯一码
            string[] arr_uniquecode = PrasUniqueCode(warehousecode, SN, "", scanman, DBNo, Language);
            // dostatus is passed empty, so PrasUniqueCode runs its pool and master-data checks but
            // skips its in-box occupancy branch. Any status other than "0" is returned here with
            // its message unchanged.
            if (arr_uniquecode[0] != "0")
            {
                result[0] = arr_uniquecode[0];
                result[1] = arr_uniquecode[1];
                return result;
            }
            uniquetype = arr_uniquecode[1];
            invcode_in = arr_uniquecode[2];
            producedate_in = arr_uniquecode[5];
            // Any parsed type other than 6 or 9 stops here, before any box lookup is made.
            if (uniquetype != "6" && uniquetype != "9")
            {
                result[0] = "1";
                result[1] = OBJ_HZ.GetPointInfo("Business_PDA_UniqueCodeScanError", Language, DBNo);
                return result;
            }
            //判断封箱单扫描的是否为唯一码
            if (uniquetype == "9" && ordertype == "C" && billType == "2")
            {
                // For a C order with bill type 2 only item codes are accepted, so a box code is
                // refused here even when it would otherwise pass.
                result[0] = "1";
                result[1] = OBJ_HZ.GetPointInfo("Business_PDA_ScanInv", Language, DBNo);
                return result;
            }
            // invcode is already known to be non-empty, so the parsed item must equal the item the
            // caller declared; a code belonging to another product is refused.
            if (invcode != "" && invcode != invcode_in)
            {
                result[0] = "1";
                result[1] = OBJ_HZ.GetPointInfo("Business_PDA_ScanInvNotRight", Language, DBNo);
                return result;
            }
            string fieldname = "";
            // uniquetype is 6 or 9 at this point, so exactly one branch runs and the fragment
            // always carries one escaped condition.
            if (uniquetype == "9")
            {
                where = where + " and BoxSN='" + EscapeSqlLiteral(SN) + "'";
                fieldname = "BoxSN";
            }
            else if (uniquetype == "6")
            {
                where = where + " and invSN='" + EscapeSqlLiteral(SN) + "'";
                fieldname = "InvSN";
            }
            // Rows with status '0' are excluded, so a code that has only such rows counts as not
            // found and is rejected with the not-in-box message.
            sql = "select status from wh_inbox where status<>'0' " + where;
            string[,] arrResult = _QueryData(sql, DBNo);
            if (arrResult[0, 0] == "0")
            {
                // The status of the first matching row is kept in isfrozen and drives the
                // bill-type checks below.
                isfrozen = arrResult[1, 0];
            }
            else if (arrResult[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = OBJ_HZ.GetPointInfo("Business_PDA_UniqueCodeNotInBox", Language, DBNo);
                return result;
            }
            else
            {
                result[0] = "-1";
                new HzTemplet().InLog("WmsImpl.Check_UniqueCode,入库、退货扫唯一码时的判断检测，判断装箱状态失败", arrResult[0, 1], scanman, DBNo);
                result[1] = OBJ_HZ.AlertFail();
                return result;
            }


            // For bill type 8 on a D order, the code must have in-box status "1" and must have no
            // row at all in wh_receipt_UniqueCode.
            if (ordertype == "D" && billType == "8")
            {
                //唯一码须为入库状态，且尚未收货
                if (isfrozen != "1")
                {
                    result[0] = "1";
                    // The status value is turned into readable text through InBox_StatusList
                    // before it is placed in the message.
                    result[1] = string.Format(OBJ_HZ.GetPointInfo("Business_PDA_UniqueStatusIsNotInStock", Language, DBNo), pf.GetDictionaryValue(InBox_StatusList, isfrozen));
                    return result;
                }
                // Any existing receipt row, whatever its status, means the code has already been
                // received.
                sql = "select id from wh_receipt_UniqueCode where 1=1 " + where;
                arrResult = _QueryData(sql, DBNo);
                if (arrResult[0, 0] == "0")
                {
                    result[0] = "1";
                    result[1] = OBJ_HZ.GetPointInfo("Business_PDA_UniqueCodeIsInStock", Language, DBNo);
                    return result;
                }
                if (arrResult[0, 0] == "-1")
                {
                    result[0] = "-1";
                    new HzTemplet().InLog("WmsImpl.Check_UniqueCode,入库、退货扫唯一码时的判断检测，检测唯一码是否入库失败", arrResult[0, 1], scanman, DBNo);
                    result[1] = OBJ_HZ.AlertFail();
                    return result;
                }
            }
            else
            {
                // Other order and bill types refuse only status "2"; every other status found
                // above is let through.
                if (isfrozen == "2")
                {
                    result[0] = "1";
                    result[1] = string.Format(OBJ_HZ.GetPointInfo("Business_PDA_UniqueStatusIsNotInStock", Language, DBNo), pf.GetDictionaryValue(InBox_StatusList, isfrozen));
                    return result;
                }
            }


            // Looks for a pending receipt row (status '0') for the same code, meaning the code has
            // been scanned but the receipt is not yet finished.
            sql = "select ScanMan,MergeCode from wh_receipt_UniqueCode where status='0' " + where;
            string[,] arr_scanresult_old = _QueryData(sql, DBNo);
            if (arr_scanresult_old[0, 0] == "0")
            {
                // The same merge code and the same scanner give "A", which marks the scan as a
                // repeat of the caller's own earlier scan.
                if (mergecode == arr_scanresult_old[1, 1] && scanman == arr_scanresult_old[1, 0])
                {
                    result[0] = "A";
                    result[1] = OBJ_HZ.GetPointInfo("Business_PDA_ScanRepeated", Language, DBNo);
                    return result;
                }
                else
                {
                    // Otherwise the result is "B". When both the merge code and the scanner
                    // differ, the scanner message is written second, so it is the one returned.
                    result[0] = "B";
                    if (mergecode != arr_scanresult_old[1, 1])
                    {
                        result[1] = OBJ_HZ.GetPointInfo("Business_PDA_UinqueCodeIsUsed", Language, DBNo);
                    }
                    if (scanman != arr_scanresult_old[1, 0])
                    {
                        result[1] = OBJ_HZ.GetPointInfo("Business_PDA_UniqueCodeisScanToOtherPeople", Language, DBNo);
                    }
                    return result;
                }
            }
            else if (arr_scanresult_old[0, 0] == "-1")
            {
                result[0] = "-1";
                new HzTemplet().InLog("WmsImpl.Check_UniqueCode,唯一码判断，检测是否重复扫描失败", arr_scanresult_old[0, 1], scanman, DBNo);
                result[1] = OBJ_HZ.AlertFail();
                return result;
            }
            // Box codes take their quantity and produce date from wh_InBox; item codes take only
            // their date from there and count as one unit.
            if (uniquetype == "9")
            {
                // The item must exist in bd_inventoryinfo; a missing row rejects the box before
                // wh_InBox is read.
                sql = "select cast(isnull(package,0) as float) from  bd_inventoryinfo where invcode='" + EscapeSqlLiteral(invcode) + "'";
                string[,] arrbarcodeResult = _QueryData(sql, DBNo);
                if (arrbarcodeResult[0, 0] == "0")
                {
                    invpackage_base = arrbarcodeResult[1, 0];
                }
                else if (arrbarcodeResult[0, 0] == "1")
                {
                    result[0] = "1";
                    result[1] = OBJ_HZ.GetPointInfo("Business_PDA_UinqueCodeToInvCodeNotBaseInfo", Language, DBNo);
                    return result;
                }
                else
                {
                    result[0] = "-1";
                    new HzTemplet().InLog("WmsImpl.Check_UniqueCode,查询商品基础信息失败，寻找库位失败", arrbarcodeResult[0, 1], scanman, DBNo);
                    result[1] = OBJ_HZ.AlertFail();
                    return result;
                }
                // Grouping by ProduceDate gives one row per distinct date. A row count above 2,
                // which includes the status row, therefore means the box mixes dates, and it is
                // refused.
                sql = "select  ProduceDate,count(invsn) from wh_InBox where BoxSN='" + EscapeSqlLiteral(SN) + "' group by ProduceDate";
                arrResult = _QueryData(sql, DBNo);
                if (arrResult[0, 0] == "0")
                {
                    if (arrResult.GetLongLength(0) > 2)
                    {
                        result[0] = "1";
                        result[1] = string.Format(OBJ_HZ.GetPointInfo("Business_PDA_BoxNoIsMulProduceDate", Language, DBNo), SN);
                        return result;
                    }
                    // A zero count means the box holds no items, so it is refused.
                    if (arrResult[1, 1] == "0")
                    {
                        result[0] = "1";
                        result[1] = string.Format(OBJ_HZ.GetPointInfo("Business_PDA_BoxNoNoInv", Language, DBNo), SN);
                        return result;
                    }
                    // The item count becomes the box package, so a box of 12 items gives package
                    // "12".
                    producedate = arrResult[1, 0];
                    package = arrResult[1, 1];
                    DateTime t = DateTime.Parse(producedate);
                    // Expiry is the produce date plus the shelf days rounded up, so qualityDayNum
                    // "364.2" adds 365 days. A value that does not parse as a number throws here.
                    t = t.AddDays(Math.Ceiling(double.Parse(qualityDayNum)));
                    qualityday = t.ToString("yyyy-MM-dd");
                }
                else if (arrResult[0, 0] == "1")
                {
                    result[0] = "1";
                    result[1] = string.Format(OBJ_HZ.GetPointInfo("Business_PDA_BoxNoNoExist", Language, DBNo), "");
                    return result;
                }
                else
                {
                    result[0] = "-1";
                    new HzTemplet().InLog("WmsImpl.Check_UniqueCode,查询箱码信息失败", arrResult[0, 1], scanman, DBNo);
                    result[1] = OBJ_HZ.AlertFail();
                    return result;
                }
                // The comparison is on text, so the declared package must be sent in the same form
                // the count produces, for example "12" rather than "12.0".
                if (invpackage != package)
                {
                    result[0] = "1";
                    result[1] = string.Format(OBJ_HZ.GetPointInfo("Business_PDA_BoxNoNotAgreementToInv", Language, DBNo), SN, invpackage, package);
                    return result;
                }
            }
            else if (uniquetype == "6")
            {
                // An item code takes its produce date from the first row found, and its package is
                // fixed at one unit.
                sql = "select  ProduceDate from wh_InBox where invsn='" + EscapeSqlLiteral(SN) + "'";
                arrResult = _QueryData(sql, DBNo);
                if (arrResult[0, 0] == "0")
                {
                    producedate = arrResult[1, 0];
                    package = "1";
                    DateTime t = DateTime.Parse(producedate);
                    t = t.AddDays(Math.Ceiling(double.Parse(qualityDayNum)));
                    qualityday = t.ToString("yyyy-MM-dd");
                }
                else if (arrResult[0, 0] == "1")
                {
                    result[0] = "1";
                    result[1] = string.Format(OBJ_HZ.GetPointInfo("Business_PDA_InvIsNotExist", Language, DBNo), "");
                    return result;
                }
                else
                {
                    result[0] = "-1";
                    new HzTemplet().InLog("WmsImpl.Check_UniqueCode,查询商品码信息失败", arrResult[0, 1], scanman, DBNo);
                    result[1] = OBJ_HZ.AlertFail();
                    return result;
                }
            }

            if (producedate == "")
            {
                result[0] = "1";
                result[1] = string.Format(OBJ_HZ.GetPointInfo("Business_PDA_GetUniqueCodeProduceDate", Language, DBNo), SN);
                return result;
            }
            if (qualityday == "")
            {
                result[0] = "1";
                result[1] = string.Format(OBJ_HZ.GetPointInfo("Business_PDA_GetUniqueCodeExprity", Language, DBNo), SN);
                return result;
            }
            // package is either "1" or the box count, so this check stops a quantity of zero or
            // less; a non-integer string throws in int.Parse.
            if (!(int.Parse(package) > 0))
            {
                result[0] = "1";
                result[1] = OBJ_HZ.GetPointInfo("Business_PDA_ScanNumLessThan0", Language, DBNo);
                return result;
            }
            // Freshness rules apply only when the rate flag is not "0". D orders use receiptRate
            // and isreceiptRate, and C orders use backRate and isbackRate with the same logic.
            if (ordertype == "D")
            {
                if (isreceiptRate != "0")
                {
                    // A given minimum produce date takes precedence, and the item's date must not
                    // be earlier than it.
                    if (minproducedate != "")
                    {
                        if ((DateTime.Parse(producedate) - DateTime.Parse(minproducedate)).TotalDays < 0)
                        {
                            result[0] = "1";
                            result[1] = string.Format(OBJ_HZ.GetPointInfo("Business_PDA_ProduceDateNotLess", Language, DBNo), minproducedate);
                            return result;
                        }
                    }
                    else
                    {
                        double rate = 0;
                        int receiptrate = 0;
                        // With a rate of "0.00", or a mode other than "1" or "2", the rate
                        // variable stays 0, so the cutoff is the current moment.
                        if (receiptRate == "0.00")
                        {
                            receiptRate = qualityDayNum;
                        }
                        else
                        {
                            if (isreceiptRate == "1")
                            {
                                // Percentage mode example: 365 shelf days at a rate of 30 gives
                                // floor(109.5) = 109, so goods produced more than 109 days ago are
                                // refused.
                                rate = Math.Floor(double.Parse(qualityDayNum) * (double.Parse(receiptRate) / 100));
                            }
                            else if (isreceiptRate == "2")
                            {
                                // In day mode the rate value itself is the maximum age in days.
                                rate = double.Parse(receiptRate);
                            }
                        }
                        // The cutoff includes the current time of day, so the comparison is not
                        // made on whole dates.
                        DateTime sys_d = DateTime.Now;
                        sys_d = sys_d.AddDays(-rate);
                        if ((DateTime.Parse(producedate) - sys_d).TotalDays < 0)
                        {
                            result[0] = "1";
                            result[1] = string.Format(OBJ_HZ.GetPointInfo("Business_PDA_ProduceDateNotLess", Language, DBNo), sys_d.ToString("yyyy-MM-dd"));
                            return result;
                        }
                    }
                }
            }
            else if (ordertype == "C")
            {
                // Runs the same checks as the D branch, driven by the back-rate settings instead.
                if (isbackRate != "0")
                {
                    if (minproducedate != "")
                    {
                        if ((DateTime.Parse(producedate) - DateTime.Parse(minproducedate)).TotalDays < 0)
                        {
                            result[0] = "1";
                            result[1] = string.Format(OBJ_HZ.GetPointInfo("Business_PDA_ProduceDateNotLess", Language, DBNo), minproducedate);
                            return result;
                        }
                    }
                    else
                    {
                        double rate = 0;
                        int receiptrate = 0;
                        if (backRate == "0.00")
                        {
                            backRate = qualityDayNum;
                        }
                        else
                        {
                            if (isbackRate == "1")
                            {
                                rate = Math.Floor(double.Parse(qualityDayNum) * (double.Parse(backRate) / 100));
                            }
                            else if (isbackRate == "2")
                            {
                                rate = double.Parse(backRate);
                            }
                        }
                        DateTime sys_d = DateTime.Now;
                        sys_d = sys_d.AddDays(-rate);
                        if ((DateTime.Parse(producedate) - sys_d).TotalDays < 0)
                        {
                            result[0] = "1";
                            result[1] = string.Format(OBJ_HZ.GetPointInfo("Business_PDA_ProduceDateNotLess", Language, DBNo), sys_d.ToString("yyyy-MM-dd"));
                            return result;
                        }
                    }
                }
            }
            // The line is handed to CommitReceipt only after every check passes; the flags "1" and
            // "0" and the empty strings are passed as fixed values.
            string[] resultArr = CommitReceipt(warehousecode, palletcode, receiptType, mergecode, invcode, producedate, "", qualityday, ordertype, cl057, package, customerCode, overchargeNum, orderNum, erp_Corp, erp_warehouseId, barCode, scanman, ID, "1", "0", DBNo, Language, producenum_in, producenum_pro, producenum_supplier, "", "");
            if (resultArr[0] == "0")
            {
                result[0] = "0";
                result[1] = "";
                result[2] = producedate;
                result[3] = qualityday;
                result[4] = uniquetype;
                // Slot 5 receives the count of codes scanned under the same merge code, item,
                // date, scanner, pallet and warehouse.
                string[] arr_scanresult = getScanUniqueCode_Receipt(mergecode, invcode, producedate, scanman, palletcode, warehousecode, DBNo);
                if (arr_scanresult[0] == "0")
                {
                    result[5] = arr_scanresult[1];
                }
                else
                {
                    // If the count query fails, the status becomes "-1" even though CommitReceipt
                    // already succeeded, and slots 2 to 4 stay filled.
                    result[0] = "-1";
                    new HzTemplet().InLog("WmsImpl.Check_UniqueCode,查询已扫描数量出错", arr_scanresult[1], scanman, DBNo);
                    result[1] = OBJ_HZ.AlertFail();
                }
            }
            else
            {
                // The status and message from CommitReceipt are passed back unchanged.
                result[0] = resultArr[0];
                result[1] = resultArr[1];
                return result;
            }
            return result;
        }
        /// <summary>
        /// 客户获取账单类型
        /// </summary>
        /// <returns>结果集</returns>
        [WebMethod]
        public string[] getBillType_Receipt(string DBNo)
        {
            // Result layout is [0] status, then one "billid--billname" string for each enabled
            // bill type of class D or C, in billid order.
            string[] resultArr = null;
            string strSql = "select billid+'--'+billname from bd_billtype_b where billtype in('D','C') and isflag = 'Y' order by billid";
            string[,] data = _QueryData(strSql, DBNo);
            if (data[0, 0] == "0")
            {
                // The row count of data includes the status row, so that slot becomes the status
                // slot and data rows 1 to n map to the same indexes.
                resultArr = new string[data.GetLongLength(0)];
                resultArr[0] = "0";
                for (int j = 1; j < data.GetLongLength(0); j++)
                {
                    resultArr[j] = data[j, 0];
                }
            }
            else if (data[0, 0] == "1")
            {
                // When no enabled type exists, the reply is status "1" with the message from the
                // query's status row.
                resultArr = new string[2];
                resultArr[0] = "1";
                resultArr[1] = data[0, 1];
            }
            else
            {
                resultArr = new string[2];
                resultArr[0] = "-1";
                resultArr[1] = data[0, 1];
            }
            return resultArr;
        }
        /// <summary>
        /// 获取账单类型退货
        /// </summary>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        [WebMethod]
        public string[] getBillType_Receipt_TH(string DBNo)
        {
            string[] resultArr = null;
            // Same layout as getBillType_Receipt, but limited to class C.
            string strSql = "select billid+'--'+billname from bd_billtype_b where billtype in('C') and isflag = 'Y' order by billid";
            string[,] data = _QueryData(strSql, DBNo);
            if (data[0, 0] == "0")
            {
                resultArr = new string[data.GetLongLength(0)];
                resultArr[0] = "0";
                for (int j = 1; j < data.GetLongLength(0); j++)
                {
                    resultArr[j] = data[j, 0];
                }
            }
            else if (data[0, 0] == "1")
            {
                resultArr = new string[2];
                resultArr[0] = "1";
                resultArr[1] = data[0, 1];
            }
            else
            {
                resultArr = new string[2];
                resultArr[0] = "-1";
                resultArr[1] = data[0, 1];
            }
            return resultArr;

        }
        /// <summary>
        /// 客户获取账单类型
        /// </summary>
        /// <returns>结果集</returns>
        [WebMethod]
        public string[] getBillType_ZJ(string DBNo)
        {
            string[] resultArr = null;
            // Covers classes S and T, with bill id 8 left out.
            string strSql = "select billid+'--'+billname from bd_billtype_b where billtype in('S','T') and isflag = 'Y' and billid not in ('8') order by billid";
            string[,] data = _QueryData(strSql, DBNo);
            if (data[0, 0] == "0")
            {
                resultArr = new string[data.GetLongLength(0)];
                resultArr[0] = "0";
                for (int j = 1; j < data.GetLongLength(0); j++)
                {
                    resultArr[j] = data[j, 0];
                }
            }
            else if (data[0, 0] == "1")
            {
                resultArr = new string[2];
                resultArr[0] = "1";
                resultArr[1] = data[0, 1];
            }
            else
            {
                resultArr = new string[2];
                resultArr[0] = "-1";
                resultArr[1] = data[0, 1];
            }
            return resultArr;
        }
        [WebMethod]
        public string[] getScanUniqueCode_Receipt(string mergecode, string invcode, string Producedate, string scanman, string palletcode, string warehousecode, string DBNo)
        {
            string[] resultArr = new string[2];
            // Counts scans that match all six keys exactly, each value escaped into its own
            // literal.
            string strSql = "select count(invsn) from wh_receipt_UniqueCode where mergecode='" + EscapeSqlLiteral(mergecode) + "' and invcode='" + EscapeSqlLiteral(invcode) + "' and producedate='" + EscapeSqlLiteral(Producedate) + "' and scanman='" + EscapeSqlLiteral(scanman) + "' and palletcode='" + EscapeSqlLiteral(palletcode) + "' and warehousecode='" + EscapeSqlLiteral(warehousecode) + "'";
            string[,] scanresult = _QueryData(strSql, DBNo);
            if (scanresult[0, 0] == "0")
            {
                resultArr[0] = "0";
                resultArr[1] = scanresult[1, 0];
            }
            else
            {
                // Any status other than "0" gives "-1" with a fixed message instead of the query's
                // own text.
                resultArr[0] = "-1";
                resultArr[1] = "查询已扫描数量出错，请重试";
            }
            return resultArr;
        }
        /// <summary>
        /// 唯一码解析
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="SN"></param>
        /// <param name="dostatus"></param>
        /// <param name="scanman"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        [WebMethod]
        public string[] PrasUniqueCode(string warehouseCode, string SN, string dostatus, string scanman, string DBNo, string Language)
        {
            // Success slots are [1] type code, [2] item code, [3] raw date part, [4] serial number
            // and [5] produce date read from the pool.
            string[] result = new string[6];
            //唯一码类型
            string ordertype = string.Empty;
            //商品物料
            string invcode = string.Empty;
            //商品生产日期
            string producedate = string.Empty;
            string invsn = string.Empty;
            //流水号
            string serialno = string.Empty;
            //生产日期
            string producedate_pro = string.Empty;
            // A missing rule set returns "1", and a failed read returns "-1" after the error is
            // logged.
            string[,] arr_rule = GetPrasRule_base(DBNo);
            HzTemplet OBJ_HZ = new HzTemplet();
            if (arr_rule[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = OBJ_HZ.GetPointInfo("Business_PDA_UniqueRuleNotEmpty", Language, DBNo);
                return result;
            }
            if (arr_rule[0, 0] == "-1")
            {
                result[0] = "-1";
                new HzTemplet().InLog("WmsImpl.PrasUniqueCode,唯一码解析，获取解析规则失败，解析sql执行方法GetPrasRule_base", arr_rule[0, 1], scanman, DBNo);
                result[1] = OBJ_HZ.AlertFail();
                return result;
            }
            int SN_length = 0;
            // Type 5 rows set the required code length. If there are several, the last one wins;
            // if there are none, the length stays 0 and any non-empty code is refused.
            for (int j = 1; j < arr_rule.GetLongLength(0); j++)
            {
                if (arr_rule[j, 0] == "5")
                {
                    SN_length = int.Parse(arr_rule[j, 1]);
                }
            }
            // A wrong length is reported with status "-1" and is not written to the log.
            if (SN.Length != SN_length)
            {
                result[0] = "-1";
                result[1] = OBJ_HZ.GetPointInfo("Business_PDA_UniqueLengthEx", Language, DBNo);
                return result;
            }
            // Each rule row cuts one field out of SN, using its second column as the start and its
            // third as the length; a row that runs past the end of SN throws.
            for (int j = 1; j < arr_rule.GetLongLength(0); j++)
            {
                if (arr_rule[j, 0] == "3")
                {
                    ordertype = SN.Substring(int.Parse(arr_rule[j, 1]), int.Parse(arr_rule[j, 2]));
                }
                else if (arr_rule[j, 0] == "0")
                {
                    invcode = SN.Substring(int.Parse(arr_rule[j, 1]), int.Parse(arr_rule[j, 2]));
                }
                else if (arr_rule[j, 0] == "1")
                {
                    producedate_pro = SN.Substring(int.Parse(arr_rule[j, 1]), int.Parse(arr_rule[j, 2]));
                }
                else if (arr_rule[j, 0] == "2")
                {
                    serialno = SN.Substring(int.Parse(arr_rule[j, 1]), int.Parse(arr_rule[j, 2]));
                }
                else if (arr_rule[j, 0] == "4")
                {
                    invsn = SN.Substring(int.Parse(arr_rule[j, 1]), int.Parse(arr_rule[j, 2]));
                }
            }
            //判断解析出来的日期是否存在对应关系
            string sql = "select producedate from wh_pool_UniqueCode where uniquecode='" + EscapeSqlLiteral(SN) + "' and  ordertype='" + EscapeSqlLiteral(ordertype) + "' and invcode='" + EscapeSqlLiteral(invcode) + "' and producedate='" + EscapeSqlLiteral(producedate_pro.Substring(0, 4) + "-" + producedate_pro.Substring(4, 2) + "-" + producedate_pro.Substring(6, 2)) + "' and isline='" + EscapeSqlLiteral(invsn) + "'";
            string[,] arrResult = _QueryData(sql, DBNo);
            if (arrResult[0, 0] == "0")
            {
                producedate = arrResult[1, 0];
            }
            else if (arrResult[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = string.Format(OBJ_HZ.GetPointInfo("Business_PDA_UniqueNotExist", Language, DBNo), SN);
                return result;
            }
            else
            {
                result[0] = "-1";
                // The log text includes the full SQL so the failed lookup can be traced.
                new HzTemplet().InLog("WmsImpl.PrasUniqueCode,唯一码解析，获取唯一码生产日期失败", arrResult[0, 1] + " sql语句" + sql, scanman, DBNo);
                result[1] = OBJ_HZ.AlertFail();
                return result;
            }
            // The item must exist in three master tables in turn: inventory info, logistics
            // properties and barcodes. The first one missing stops parsing with that table's
            // message.
            sql = "select invcode from bd_inventoryinfo where invcode='" + EscapeSqlLiteral(invcode) + "'";
            arrResult = _QueryData(sql, DBNo);
            if (arrResult[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = string.Format(OBJ_HZ.GetPointInfo("Business_PDA_UinqueCodeToInvCodeNotBaseInfo", Language, DBNo), invcode);
                return result;
            }
            else if (arrResult[0, 0] == "-1")
            {
                result[0] = "-1";
                new HzTemplet().InLog("WmsImpl.PrasUniqueCode,唯一码解析，检测唯一码对应的商品主档是否存在失败", arrResult[0, 1] + " sql语句" + sql, scanman, DBNo);
                result[1] = OBJ_HZ.AlertFail();
                return result;
            }


            sql = "select invcode from bd_inventory_property where invcode='" + EscapeSqlLiteral(invcode) + "'";
            arrResult = _QueryData(sql, DBNo);
            if (arrResult[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = string.Format(OBJ_HZ.GetPointInfo("Business_PDA_UinqueCodeToInvPropertyNotBaseInfo", Language, DBNo), invcode);
                return result;
            }
            else if (arrResult[0, 0] == "-1")
            {
                result[0] = "-1";
                new HzTemplet().InLog("WmsImpl.PrasUniqueCode,唯一码解析，检测唯一码对应的商品物流属性是否存在失败", arrResult[0, 1] + " sql语句" + sql, scanman, DBNo);
                result[1] = OBJ_HZ.AlertFail();
                return result;
            }

            string barcodekx = "";
            string blb = "";
            // Strategy 067 for the warehouse sets the barcode filter: no row counts as "0",
            // otherwise its strategytype value is used.
            sql = "select strategytype from sm_strategyinfo where strategycode='067' and warehousecode='" + EscapeSqlLiteral(warehouseCode) + "'";
            arrResult = _QueryData(sql, DBNo);
            if (arrResult[0, 0] == "1")
            {
                barcodekx = "0";
            }
            else if (arrResult[0, 0] == "-1")
            {
                result[0] = "-1";
                new HzTemplet().InLog("WmsImpl.PrasUniqueCode,唯一码解析，查询策略067失败", arrResult[0, 1] + " sql语句" + sql, scanman, DBNo);
                result[1] = OBJ_HZ.AlertFail();
                return result;
            }
            else if (arrResult[0, 0] == "0")
            {
                barcodekx = arrResult[1, 0];
            }
            // Any value other than "0" limits the barcode lookup to rows whose isyl is 'N' or
            // null.
            if (barcodekx != "0")
            {
                blb = "and isnull(isyl,'N')='N'";
            }
            else
            {
                blb = "";
            }

            sql = "select invcode from bd_barcodeinfo where invcode='" + EscapeSqlLiteral(invcode) + "' " + blb;
            arrResult = _QueryData(sql, DBNo);
            if (arrResult[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = string.Format(OBJ_HZ.GetPointInfo("Business_PDA_UinqueCodeToBarcodeNotBaseInfo", Language, DBNo), invcode);
                return result;
            }
            else if (arrResult[0, 0] == "-1")
            {
                result[0] = "-1";
                new HzTemplet().InLog("WmsImpl.PrasUniqueCode,唯一码解析，查询产品条码主档失败", arrResult[0, 1] + " sql语句" + sql, scanman, DBNo);
                result[1] = OBJ_HZ.AlertFail();
                return result;
            }
            // Only the InBox flow checks occupancy; other callers get the parsed fields as soon as
            // the master-data checks pass.
            if (dostatus == "InBox")
            {
                if (ordertype == "9")
                {
                    // A box code already present in wh_InBox counts as used and cannot start a new
                    // box.
                    sql = "select BoxSN from wh_InBox where BoxSN='" + EscapeSqlLiteral(SN) + "' ";
                    arrResult = _QueryData(sql, DBNo);
                    if (arrResult[0, 0] == "0")
                    {
                        result[0] = "1";
                        result[1] = OBJ_HZ.GetPointInfo("Business_PDA_BoxNoIsUsed", Language, DBNo);
                    }
                    else if (arrResult[0, 0] == "-1")
                    {
                        result[0] = "-1";
                        new HzTemplet().InLog("WmsImpl.PrasUniqueCode,唯一码解析，查询箱码占用失败", arrResult[0, 1] + " sql语句" + sql, scanman, DBNo);
                        result[1] = OBJ_HZ.AlertFail();
                    }
                    else
                    {
                        result[0] = "0";
                        result[1] = ordertype;
                        result[2] = invcode;
                        result[3] = producedate_pro;
                        result[4] = serialno;
                        result[5] = producedate;
                    }
                }
                else if (ordertype == "6")
                {
                    // A status "0" row means the item is in a box still being packed. If the same
                    // scanner packed it, the scan is a repeat ("A"); if someone else did, it is
                    // refused. Any other status means the item already sits in another box.
                    sql = "select status,scanman from wh_InBox where INVSN='" + EscapeSqlLiteral(SN) + "'";
                    arrResult = _QueryData(sql, DBNo);
                    if (arrResult[0, 0] == "0")
                    {
                        if (arrResult[1, 0] == "0" && arrResult[1, 1] == scanman)
                        {
                            result[0] = "A";
                            result[1] = OBJ_HZ.GetPointInfo("Business_PDA_ScanRepeated", Language, DBNo);
                        }
                        else if (arrResult[1, 0] == "0" && arrResult[1, 1] != scanman)
                        {
                            result[0] = "1";
                            result[1] = OBJ_HZ.GetPointInfo("Business_PDA_OtherPeopleScan", Language, DBNo);
                        }
                        else
                        {
                            result[0] = "1";
                            result[1] = OBJ_HZ.GetPointInfo("Business_PDA_UniqueCodeInOtherBox", Language, DBNo);
                        }
                    }
                    else if (arrResult[0, 0] == "-1")
                    {
                        result[0] = "-1";
                        new HzTemplet().InLog("WmsImpl.PrasUniqueCode,唯一码解析，查询产品装箱记录失败", arrResult[0, 1] + " sql语句" + sql, scanman, DBNo);
                        result[1] = OBJ_HZ.AlertFail();
                    }
                    else
                    {
                        result[0] = "0";
                        result[1] = ordertype;
                        result[2] = invcode;
                        result[3] = producedate_pro;
                        result[4] = serialno;
                        result[5] = producedate;
                    }
                }
            }
            else
            {
                // Callers whose dostatus is not "InBox", such as Check_UniqueCode, take this path.
                result[0] = "0";
                result[1] = ordertype;
                result[2] = invcode;
                result[3] = producedate_pro;
                result[4] = serialno;
                result[5] = producedate;
            }
            return result;
        }
        /// <summary>
        /// 获取商品物流属性的唯一码标记
        /// </summary>
        /// <param name="invcode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        [WebMethod]
        public string[] GetUniqueFlag(string invcode, string DBNo)
        {
            // Status "2" means the item does not manage unique codes, "0" means it does, and "1"
            // means it has no logistics property row.
            string[] resultArr = new string[2];
            // isnull makes a missing flag read as 'N'.
            string sql = "select isnull(isUniquecode,'N') from bd_inventory_property where invcode='" + EscapeSqlLiteral(invcode) + "'";
            string[,] arrResult = _QueryData(sql, DBNo);
            if (arrResult[0, 0] == "0")
            {
                if (arrResult[1, 0] == "N")
                {
                    resultArr[0] = "2";
                    resultArr[1] = "该商品不管理唯一码";
                }
                else if (arrResult[1, 0] == "Y")
                {
                    resultArr[0] = "0";
                    resultArr[1] = "";
                }
            }
            else if (arrResult[0, 0] == "1")
            {
                resultArr[0] = "1";
                resultArr[1] = "该商品未维护物流属性";
            }
            else if (arrResult[0, 0] == "-1")
            {
                resultArr[0] = "-1";
                resultArr[1] = "查询商品物流属性出错，请重试";
            }
            return resultArr;
        }
        [WebMethod]
        public string[] InBox_GetScanList(string doman, string invcode, string DBNo)
        {
            string[] result = new string[2];
            // The first entry of the QueryDataList result carries errNo and errMsg, and the data
            // rows follow it.
            List<Dictionary<string, object>> resultListDic = new List<Dictionary<string, object>>();
            string sqlstr = string.Empty;
            // Lists the scanner's open packing lines (status '0'), optionally narrowed to one
            // item, with the item name taken from dbo.getinvname.
            sqlstr = "select dbo.getinvname(invcode) as invname,INVSN,producedate from wh_InBox where status='0' and scanman='" + EscapeSqlLiteral(doman) + "'";
            if (invcode != "")
            {
                sqlstr = sqlstr + " and invcode='" + EscapeSqlLiteral(invcode) + "'";
            }
            resultListDic = QueryDataList(sqlstr, DBNo);
            // A list holding only the status entry has no data rows, so its errNo and errMsg are
            // returned as they stand.
            if (resultListDic.Count == 1)
            {
                result[0] = pf.GetDictionaryValue(resultListDic[0], "errNo");
                result[1] = pf.GetDictionaryValue(resultListDic[0], "errMsg");
                return result;
            }
            // The status entry is removed so that the JSON array holds only rows with invname,
            // INVSN and producedate.
            resultListDic.RemoveAt(0);
            result[0] = "0";
            result[1] = JsonConvert.SerializeObject(resultListDic);
            return result;
        }
        /// <summary>
        /// 转义SQL字符串常量中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSqlLiteral(string value)
        {
            // Doubles each single quote so the value stays inside its quoted literal; for example,
            // a'b becomes a''b. A null value is returned as null.
            return value == null ? value : value.Replace("'", "''");
        }
    }
}
