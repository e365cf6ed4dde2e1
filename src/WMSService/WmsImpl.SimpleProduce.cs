/*
 * Exposes warehouse receiving operations as web methods on a partial web service class. Pallet
 * merging checks both pallets against their receipt rows. It then moves those rows onto the main
 * pallet, records the merge and releases the child pallet, passing all three statements to
 * ExecSQLS in one call. The receipt commit and order-code checks pass every argument to a new
 * ReceiptFunction instance and return its result unchanged. The detail lookup runs a query through
 * _QueryData and replaces the message in the status cell before returning the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Net.Sockets;
using System.Data.Sql;
using System.Data.SqlClient;
using Newtonsoft.Json;
using System.Security.Cryptography;
namespace WMSService
{
    public partial class WmsImpl : System.Web.Services.WebService
    {       
        #region 合托托盘上架
        /// <summary>
        /// 合托托盘上架
        /// </summary>
        /// <param name="warehouseCode">仓库编码</param>
        /// <param name="MainPalletCode">主托盘编码</param>
        /// <param name="ChildPalletCode">子托盘编码</param>
        /// <param name="userID">用户ID</param>
        /// <param name="DBNo">数据库编号</param>
        /// <returns>ste[0] 返回状态 0成功 1失败 -1异常; str[1] 返回信息</returns>
        [WebMethod]
        public string[] PalletUnion_GreenHouse(string warehouseCode, string MainPalletCode, string ChildPalletCode, string userID, string DBNo)      //主托盘编码，子托盘编码
        {
            string[] str = new string[2];
            string Sql = string.Empty;
            // Set in the row loop once a receipt row with status 1 is found for each pallet; the
            // merge goes ahead only when both are true.
            bool CheckMainPalletCode = false;
            bool CheckChildPalletCode = false;
            // Each input is turned from null into empty and has every single quote doubled so it
            // can sit inside a quoted SQL literal, e.g. O'B becomes O''B; the raw values are still
            // used for comparisons and messages.
            string warehouseCodeSql = (warehouseCode ?? string.Empty).Replace("'", "''");
            string mainPalletCodeSql = (MainPalletCode ?? string.Empty).Replace("'", "''");
            string childPalletCodeSql = (ChildPalletCode ?? string.Empty).Replace("'", "''");
            string userIDSql = (userID ?? string.Empty).Replace("'", "''");

            #region 获取主托盘与子托盘的信息
            // Checked before any database call; two null codes also count as equal and stop here.
            if (MainPalletCode == ChildPalletCode)
            {
                str[0] = "1";
                str[1] = "两个托盘号相同，无法合并";
                return str;
            }

            // Fetches receipt rows of bill types A and C for either pallet in this warehouse
            // without filtering on status, so rows in any state come back and can be rejected
            // below; the third column is the status description, used only in messages.
            Sql = @"select palletcode,status,dbo.getdefaultdesc(status,'00000115','zh_cn'),erp_warehouseid,ownercode,billtype " +
                         " from wh_receipt where  billtype in ('A','C') " +
                         " and palletcode in ('" + mainPalletCodeSql + "','" + childPalletCodeSql + "') and warehousecode='" + warehouseCodeSql + "'";
            // Row 0 of the grid carries the outcome in [0,0]: 0 means rows were found, 1 means
            // none, and anything else is an error whose text is in [0,1]; data rows start at index
            // 1.
            string[,] temp1 = _QueryData(Sql, DBNo);

            if (temp1[0, 0] == "0")
            {
                string MainPalletCode_Warehouseid = string.Empty, ChildPalletCode_Warehouseid = string.Empty;
                string MainPalletCode_Owner = string.Empty, ChildPalletCode_Owner = string.Empty;
                string MainPalletCode_BillType = string.Empty, ChildPalletCode_BillType = string.Empty;

                // Rows for the same pallet may repeat: any row whose status is not 1 aborts the
                // merge, and when several rows pass, the last one's warehouse, owner and bill type
                // are kept.
                for (int i = 1; i < temp1.GetLongLength(0); i++)
                {
                    // Matching uses the raw codes, which equal the stored values even when they
                    // contain quotes.
                    if (temp1[i, 0] == MainPalletCode)
                    {
                        if (temp1[i, 1] != "1")
                        {
                            str[0] = "1";
                            str[1] = "主托盘【" + MainPalletCode + "】收货状态为【" + temp1[i, 2] + "】不能进行托盘合并";
                            return str;
                        }
                        else
                        {
                            CheckMainPalletCode = true;
                            MainPalletCode_Warehouseid = temp1[i, 3];
                            MainPalletCode_Owner = temp1[i, 4];
                            MainPalletCode_BillType = temp1[i, 5];
                        }
                    }
                    else if (temp1[i, 0] == ChildPalletCode)
                    {
                        if (temp1[i, 1] != "1")
                        {
                            str[0] = "1";
                            str[1] = "合并托盘【" + ChildPalletCode + "】收货状态为【"+ temp1[i, 2] + "】不能进行托盘合并";
                            return str;
                        }
                        else
                        {
                            CheckChildPalletCode = true;
                            ChildPalletCode_Warehouseid = temp1[i, 3];
                            ChildPalletCode_Owner = temp1[i, 4];
                            ChildPalletCode_BillType = temp1[i, 5];
                        }
                    }
                }

                // Reached when the query returned rows only for the child pallet, so the main
                // pallet has no qualifying record.
                if (!CheckMainPalletCode)
                {
                    str[0] = "1";
                    str[1] = "主托盘【" + MainPalletCode + "】没有称重完成的收货记录，请更换其他托盘";
                    return str;
                }

                if (!CheckChildPalletCode)
                {
                    str[0] = "1";
                    str[1] = "合并托盘【" + ChildPalletCode + "】没有称重完成的收货记录，请更换其他托盘";
                    return str;
                }

                // These three checks require both pallets to share the ERP warehouse, owner and
                // bill type; the comparison is plain string equality, so any two equal strings
                // pass.
                if (ChildPalletCode_Warehouseid != MainPalletCode_Warehouseid)
                {
                    str[0] = "1";
                    str[1] = "主托盘的上架库区与子托盘不一致，无法合并";
                    return str;
                }

                if (ChildPalletCode_Owner != MainPalletCode_Owner)
                {
                    str[0] = "1";
                    str[1] = "主托盘的货主与子托盘不一致，无法合并";
                    return str;
                }

                if (ChildPalletCode_BillType != MainPalletCode_BillType)
                {
                    str[0] = "1";
                    str[1] = "主托盘的货主与子托盘的作业类型不一致，无法合并";
                    return str;
                }
            }
            else
            {
                if (temp1[0, 0] == "1")
                {
                    str[0] = "1";
                    str[1] = "主托盘【" + MainPalletCode + "】与合并托盘【" + ChildPalletCode + "】均没有已称重完成的收货记录，请更换其他托盘";
                    return str;
                }
                else
                {
                    str[0] = "-1";
                    str[1] = "合托失败";
                    // The log keeps the database error and the full SQL text, while the caller
                    // sees only the generic failure.
                    InLog("和托提交，检测托盘是否有可合托的收货记录失败", "错误信息:\r\n" + temp1[0, 1] + "\r\nsql语句：\r\n" + Sql, userID, DBNo);
                    return str;
                }
            }
            #endregion
            // ListSql holds the statements executed together; allsql holds the same statements
            // joined with semicolons and line breaks and is used only in the failure log.
            List<string> ListSql = new List<string>();
            string allsql = string.Empty;

            #region 修改收验表的托盘号
                    // Moves every status 1 receipt row of both pallets onto the main pallet code
                    // and sets unionflag to Y, so the main pallet's own rows are marked as merged
                    // as well.
                    Sql = "update wh_receipt set palletcode='" + mainPalletCodeSql + "',unionflag='Y' where palletcode in ('" + childPalletCodeSql + "','" + mainPalletCodeSql + "') and status='1' and billtype in ('A','C') and warehousecode='" + warehouseCodeSql + "'";
                    allsql = allsql + Sql + ";\r\n";
                    ListSql.Add(Sql);

            #endregion
            // Records who merged which child into which main pallet; the date and time come from
            // the database function, not the web server clock.
            Sql = "insert into wh_PalletUnion_b(warehousecode,MainPalletCode,ChildPalletCode,DoDate,DoTime,DoMan) values('" + warehouseCodeSql + "','" + mainPalletCodeSql + "','" + childPalletCodeSql + "',dbo.getdatetime('date'),dbo.getdatetime('time'),'" + userIDSql + "')";
            allsql = allsql + Sql + ";\r\n";
            ListSql.Add(Sql);
            // Resets the child pallet's usestatus to 0 in bd_palletinfo, since its receipt rows
            // now belong to the main pallet.
            Sql = "update  bd_palletinfo set usestatus='0' where palletcode='" + childPalletCodeSql + "' and warehousecode='" + warehouseCodeSql + "'";
            allsql = allsql + Sql + ";\r\n";
            ListSql.Add(Sql);
            // All three statements go in one call; temp2[0] of 0 means success, and otherwise
            // temp2[1] carries the error text.
            string[] temp2 = ExecSQLS(ListSql.ToArray(), DBNo);

            if (temp2[0] == "0")
            {
                str[0] = "0";
                str[1] = "操作成功";
            }
            else
            {
                str[0] = "-1";
                str[1] = "合托失败";
                InLog("和托提交，合托最终执行失败", "错误信息:\r\n" + temp2[1] + "\r\nsql语句：\r\n" + allsql, userID, DBNo);
                return str;
            }
            return str;
        }
        #endregion

        #region 货品收货(条码采集调用)
        /// <summary>
        /// 货品收货(条码采集调用)
        /// </summary>
        /// <param name="warehouseCode">仓库编码</param>
        /// <param name="storageCode">货位编码</param>
        /// <param name="receiptType">收货类型</param>
        /// <param name="mergeCode">入库单号</param>
        /// <param name="invCode">物料编码</param>
        /// <param name="produceDate">生产日期</param>
        /// <param name="produceNum">批号</param>
        /// <param name="expiryDate">失效日期</param>
        /// <param name="orderType">货物类型</param>
        /// <param name="cl057">厂家编码</param>
        /// <param name="num">数量</param>
        /// <param name="customerCode">客户编码</param>
        /// <param name="overchargeNum">超收数量</param>
        /// <param name="orderNum">订单数量</param>
        /// <param name="erp_Corp">ERP公司编号</param>
        /// <param name="erp_warehouseId">ERP仓库编号</param>
        /// <param name="barCode">条码编号--GS128</param>
        /// <param name="operatorCode">操作员编号</param>
        /// <param name="ID">子订单ID</param>
        /// <param name="package">包装规格</param>
        /// <param name="qualityDayNum">保质期启用后，不允许保质期为空白，启用时，验证保质期是否大于收货当天日期。没启用不用验证保质期</param>
        /// <param name="DBNo">数据库连接标记</param>
        /// <returns>str[0] 返回执行状态 0成功 1失败 -1异常；str[1] 返回信息</returns>
        [WebMethod]
        public string[] CommitReceipt_2096(string warehouseCode, string storageCode, string receiptType, string mergeCode, string invCode, string produceDate, string produceNum,
    string expiryDate, string orderType, string cl057, string num, string customerCode, string overchargeNum, string orderNum, string erp_Corp, string erp_warehouseId, string barCode, string operatorCode, string ID, string package, string qualityDayNum, string DBNo, string Language, string producenum_in, string producenum_pro, string producenum_sp, string data, string data_names, string IsProducenum, string dhdate, string producenum_new)
        {
            // Forwards all thirty-one arguments positionally to a fresh ReceiptFunction, so
            // reordering parameters on either side would send values to the wrong fields.
            return new global::RF.ReceiptStorage.ReceiptFunction().CommitReceipt_2096(warehouseCode, storageCode, receiptType, mergeCode, invCode, produceDate, produceNum, expiryDate, orderType, cl057, num, customerCode, overchargeNum, orderNum, erp_Corp, erp_warehouseId, barCode, operatorCode, ID, package, qualityDayNum, DBNo, Language, producenum_in, producenum_pro, producenum_sp, data, data_names, IsProducenum, dhdate, producenum_new);
        }

        #endregion

        #region 检测组托单 是否存在连续的单号
        /// <summary>
        /// 检测组托单 是否存在连续的单号
        /// </summary>
        /// <param name="warehouseCode">仓库编码</param>
        /// <param name="orderCode_first">第一次检测的单号</param>
        /// <param name="orderCodes">已经通过检测的所有单号(两个单号之间用逗号连接=A,B,)</param>
        /// <param name="orderCode">当前扫描到的单号</param>
        /// <param name="orderType">单据类型</param>
        /// <param name="DBNo">数据库连接编号</param>
        /// <returns>errmesg[0] 返回状态; errmesg[1] 返回信息</returns>
        [WebMethod]
        public string[] CheckPurcode_SimpleProduce(string warehouseCode, string orderCode_first, string orderCodes, string orderCode, string orderType, string DBNo)
        {
            // Passes the six arguments as given, so the comma-joined orderCodes list (e.g. A,B,)
            // is parsed by ReceiptFunction.
            return new global::RF.ReceiptStorage.ReceiptFunction().CheckPurcode_SimpleProduce(warehouseCode, orderCode_first, orderCodes, orderCode, orderType, DBNo);
        }
        #endregion

        #region 简易生产入库(条码采集调用)
        /// <summary>
        /// 简易生产入库(条码采集调用)
        /// </summary>
        /// <param name="warehouseCode">仓库编码</param>
        /// <param name="storageCode">货位编码</param>
        /// <param name="receiptType">收货类型</param>
        /// <param name="mergeCode">入库单号</param>
        /// <param name="invCode">物料编码</param>
        /// <param name="produceDate">生产日期</param>
        /// <param name="produceNum">批号</param>
        /// <param name="expiryDate">失效日期</param>
        /// <param name="orderType">货物类型</param>
        /// <param name="cl057">厂家编码</param>
        /// <param name="num">数量</param>
        /// <param name="customerCode">客户编码</param>
        /// <param name="overchargeNum">超收数量</param>
        /// <param name="orderNum">订单数量</param>
        /// <param name="erp_Corp">ERP公司编号</param>
        /// <param name="erp_warehouseId">ERP仓库编号</param>
        /// <param name="barCode">条码编号</param>
        /// <param name="operatorCode">操作员编号</param>
        /// <param name="ID">子订单ID</param>
        /// <param name="package">包装规格</param>
        /// <param name="qualityDayNum">保质期启用后，不允许保质期为空白，启用时，验证保质期是否大于收货当天日期。没启用不用验证保质期</param>
        /// <param name="DBNo">数据库连接标记</param>
        /// <returns>str[0] 返回执行状态 0成功 1失败 -1异常；str[1] 返回信息</returns>
        [WebMethod]
        public string[] CommitReceipt_SimpleProduce(string warehouseCode, string storageCode, string receiptType, string mergeCode, string invCode, string produceDate, string produceNum,
    string expiryDate, string orderType, string cl057, string num, string customerCode, string overchargeNum, string orderNum, string erp_Corp, string erp_warehouseId, string barCode, string operatorCode, string ID, string package, string qualityDayNum, string DBNo, string Language, string producenum_in, string producenum_pro, string producenum_sp, string BoxRule, string BoxCnt)
        {
            // Same forwarding pattern as the 2096 variant, with BoxRule and BoxCnt in place of the
            // batch-data fields: twenty-eight arguments in declared order.
            return new global::RF.ReceiptStorage.ReceiptFunction().CommitReceipt_SimpleProduce(warehouseCode, storageCode, receiptType, mergeCode, invCode, produceDate, produceNum, expiryDate, orderType, cl057, num, customerCode, overchargeNum, orderNum, erp_Corp, erp_warehouseId, barCode, operatorCode, ID, package, qualityDayNum, DBNo, Language, producenum_in, producenum_pro, producenum_sp, BoxRule, BoxCnt);
        }
        #endregion

        /// <summary>
        /// 获取简易生产待入库明细
        /// </summary>
        /// <param name="warehouseCode">仓库编码</param>
        /// <param name="ordercode">订单号</param>
        /// <param name="userID">用户ID</param>
        /// <param name="DBNo">数据库编号</param>
        /// <returns>strdatainfo [0,0] 返回状态 0成功 1失败 -1异常;[0,1]返回信息</returns>
        public string[,] GetReceiptDetail_SimpleProduce(string warehousecode, string ordercode, string userID, string DBNo)
        {
            // Quotes are doubled for the same literal embedding as in the merge method.
            string ordercodeSql = (ordercode ?? string.Empty).Replace("'", "''");
            string warehousecodeSql = (warehousecode ?? string.Empty).Replace("'", "''");
            // Lists pending simple-production lines for one order (status 0, warestatus 2, bill
            // type 8), joined to the inventory property row with the same item and warehouse, so
            // lines without a property row are dropped. Null flags become N, except
            // IsProducenum_Pro, which becomes empty. The sixteenth column divides quantity by
            // package size, e.g. num 120 with package 24 gives 5.
            string sql = "select dbo.getinvname(a.invcode),cast(a.num as float),a.producenum,cast(a.BoxRule as float),cast(a.BoxCnt as float),a.ID,a.orderbid,isnull(b.ctrstatus,'N'),isnull(b.ctrdate,'N'),isnull(b.IsProduceNum_In,'N'),isnull(b.IsProducenum_Pro,''),isnull(b.IsProducenum_Supplier,'N'),dbo.getinvspec(a.invcode),dbo.getunitnamebyinvcode(a.invcode)," +
    "dbo.getpackage(a.invcode),cast(num/dbo.getpackage(a.invcode) as float),dbo.FormatStorageCode_Full(a.storagecode)" +
    " from wh_receipt a,bd_inventory_property b " +
    " where a.invcode=b.invcode and a.warehousecode=b.warehousecode and  a.mergecode='" + ordercodeSql + "' and a.status='0' and a.warestatus='2' and a.billtype='8' and a.warehousecode='" + warehousecodeSql + "'";

            string[,] strdatainfo = _QueryData(sql, DBNo);
            // On success the data rows are returned as they are and only the message cell is
            // cleared.
            if (strdatainfo[0, 0] == "0")
            {
                strdatainfo[0, 0] = "0";  
                strdatainfo[0, 1] = "";
            }
            else if (strdatainfo[0, 0] == "1")
            {
                // Status 1 is kept and only the message text is replaced.
                strdatainfo[0, 1] = "该单据没有待入库的明细";
            }
            else
            {
                // The original error is saved before it is overwritten so it can still be logged;
                // the status cell keeps whatever _QueryData put there.
                string errorMessage = strdatainfo[0, 1];
                strdatainfo[0, 1] = "获取待入库明细失败";
                InLog("获取未入库的包装入库明细失败", "错误信息:\r\n" + errorMessage + "\r\n sql语句:" + sql, userID, DBNo);
            }
            return strdatainfo;
        }
    }
}
