/*
 * Runs the checks that decide whether goods may be put away onto a storage location, and exposes
 * related receiving and pallet operations on the partial WmsImpl web service. CheckInStock runs
 * its checks in a fixed order: owner master data and binding, the location's properties and owner,
 * the mapping of area to ERP warehouse, conflicts with other ERP warehouses, the item's logistics
 * and master data, and then rules by storage type that end in a capacity check. The first step
 * that does not pass ends the call. Each step reports through a two-element string array: "0"
 * passes, "1" rejects with a user message, and "-1" is a failure that is usually logged. SQL is
 * built by concatenating strings, with the caller's text escaped by EscapeSqlText, and is run
 * through _QueryData. Most other web methods create a ReceiptFunction or RF.EXFunction for each
 * call and return its array unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Windows.Forms;
using Newtonsoft.Json;
using RF.ReceiptStorage;
using WmsTools;

namespace WMSService
{
    /// <summary>
    /// WmsImpl 的摘要说明
    /// </summary>
    public partial class WmsImpl : System.Web.Services.WebService
    {
        #region 检测并绑定上架
        /// <summary>
        /// 检测并绑定上架
        /// </summary>
        [WebMethod]
        public string[] CheckInStock(string warehouseCode, string erp_Corp, string erp_warehouseId, string oldStorageCode, string newStorageCode, string palletCode,
           string invCode, decimal orderNum, decimal num, string produceNum, string expiryDate, string receiptTpye, string DBNo, string Language
            ,string producenum_in,string producenum_Pro,string producenum_supplier, string CheckVouchID = "")
        {
            // The slots stay null until a step writes them. The final check relies on this: a null
            // slot 0 at the end counts as a pass.
            string[] result = new string[2];

            // Only the exact lowercase values "insert" and "update" mark a stock-count put-away,
            // and any other value, including mixed case, is a normal put-away. When set, isCheck
            // skips the stock, freeze and ERP-area checks and switches the conflict query to count
            // details.
            bool isCheck = false;  //标记是否为盘点上架

            if (receiptTpye == "insert" || receiptTpye == "update")
            {
                isCheck = true;
            }

            #region 检测货主是否存在有效主档

            // The returned array is [status, bd_status or error text, owner code]. A null
            // bd_status is read as 'N' by the query itself.
            string[] bindStatInfo = GetBindStatByIncode(warehouseCode, erp_Corp, DBNo);

            // For the owner lookup "1" means no owner row was found. Only "1" and "-1" stop here,
            // so any other status moves on to the checks below.
            if (bindStatInfo[0] == "1")
            {
                result[0] = "1";
                result[1] = "该货主未维护主档信息,请检查";
                return result;
            }
            else if (bindStatInfo[0] == "-1")
            {
                result[0] = "-1";
                result[1] = "操作失败";

                InLog("CheckInStock，获取库位是否只使用绑定货主失败", "错误信息:" + bindStatInfo[1], "", DBNo);
                return result;
            }

            // When "Y", the owner may only use locations whose owner code equals its own, which is
            // checked after the location lookup.
            bool storageIsOnlyUseBind_ = bindStatInfo[1] == "Y" ? true : false;  //为了更好的查结果字段的意思，重新定义变量

            // The owner code as stored in bd_ownerinfo. It replaces the caller's erp_Corp in the
            // owner-conflict and area-mapping lookups.
            string erp_Corp_Result = bindStatInfo[2]; //返回的erp_Corp

            // An empty owner code from the table is treated the same as missing master data.
            if (erp_Corp_Result == string.Empty)
            {
                result[0] = "1";
                result[1] = "该货主未维护主档信息,请检查";
                return result;
            }

            #endregion

            //获取库位的属性
            List<Dictionary<string, object>> storageCodeList = GetStorageCodeProperty(warehouseCode, newStorageCode, DBNo);

            // errNO and errMsg are shared by the location lookup, the logistics-property lookup
            // and the item-master lookup.
            string errNO;
            string errMsg;

            // These lookups return a list. A single entry carries errNO/errMsg for "not found"
            // ("1") or failure ("-1"), while a successful lookup puts its data row at index 1. A
            // one-entry list always returns here, so result keeps null slots if errNO is neither
            // value.
            if (storageCodeList.Count == 1)
            {
                errNO = pf.IfNull(storageCodeList[0]["errNO"]);
                errMsg = pf.IfNull(storageCodeList[0]["errMsg"]);

                if (errNO == "1")
                {
                    result[0] = "1";
                    result[1] = "上架库位信息不存在,请检查";
                }
                else if (errNO == "-1")
                {
                    result[0] = "-1";
                    result[1] = "校检上架库位信息出错,请重试";

                    InLog("校检上架库位信息出错", "错误信息:" + errMsg, "", DBNo);
                }

                return result;
            }

            // Index 1 holds the location row, which supplies the owner, area, piece flag, binding,
            // storage types, freeze status and pallet and goods capacities used below.
            Dictionary<string, object> storageCodeDic = storageCodeList[1];

            // Compared against the owner code only when the owner enforces binding.
            string ownerCode = pf.IfNull(storageCodeDic["ownercode"]);

            //检查库位是否已经存在其他货主的商品

            string[] storageHasOtherOwner = GetStorageCodeStock_New(warehouseCode, erp_Corp_Result, newStorageCode, DBNo);

            // Here "0" means the query found goods of another owner on the location, so a
            // successful query is the rejection case. On "-1" the callee's own code and message
            // are passed through unchanged.
            if (storageHasOtherOwner[0] == "0")
            {
                result[0] = "1";
                result[1] = "该库位已有其他货主的商品,请更换上架库位";
                return result;
            }
            else if (storageHasOtherOwner[0] == "-1")
            {
                result[0] = storageHasOtherOwner[0];
                result[1] = storageHasOtherOwner[1];
                return result;
            }

            if (storageIsOnlyUseBind_)
            {
                // With binding on, putting owner A's goods onto a location owned by B is rejected.
                // With binding off, any location owner passes this step.
                if (erp_Corp_Result != ownerCode)
                {
                    result[0] = "1";
                    result[1] = "商品只能上架到绑定货主的库位,请检查";
                    return result;
                }
            }

            //检查上架库位的库区是否与所选择库位库区是否一致

            string strSql_Area = string.Format("select erp_warehouseid from bd_erpstoretoarea where warehousecode = '{0}' and  erp_corp = '{1}' and areacode = '{2}' ",
                 EscapeSqlText(warehouseCode), EscapeSqlText(erp_Corp_Result), EscapeSqlText(pf.IfNull(storageCodeDic["areacode"])));

            // Collects every ERP warehouse that is mapped to this owner in the location's area.
            // Data rows start at index 1, and row 0 carries the status and error text.
            string[,] qResult_area = _QueryData(strSql_Area, DBNo);

            // "1" means no mapping rows at all, which is a configuration gap for the owner. It is
            // kept apart from a mapping that lacks the chosen ERP warehouse, which is handled in
            // the else branch.
            if (qResult_area[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "货主未维护库区对应关系,请检查";
                return result;
            }
            else if (qResult_area[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "操作失败";
                InLog("检测货主是否与库区有维护对应关系失败", "错误信息:" + qResult_area[0, 1] + "\r\nsql语句:" + strSql_Area, "", DBNo);
                return result;
            }
            else
            {
                // The caller's ERP warehouse must be among the mapped rows. For example, mapped
                // rows W01 and W02 with erp_warehouseId W02 pass, and W03 fails. An empty
                // erp_warehouseId skips the scan and always fails.
                bool flag_area = false;

                if (erp_warehouseId != string.Empty)
                {
                    for (int i = 1; i < qResult_area.GetLength(0); i++)
                    {
                        if (qResult_area[i, 0] == erp_warehouseId)
                        {
                            flag_area = true;
                            break;
                        }
                    }
                }

                if (!flag_area)
                {
                    result[0] = "1";
                    result[1] = "上架库位的库区与选择的库区不一致";
                    return result;
                }
            }


            #region   检测是否启用了策略:库位不同误差大于x设备不可用

            string strategy_Inbin = string.Empty;

            // Strategy 072 is read with zh_cn as the language argument. Any status other than "0",
            // or an empty value, falls back to "1". The conflict checks below therefore run unless
            // the strategy is set to some other value.
            string[] lStrategyInfo_OA = GetSm_StrategyInfoNew_Only(warehouseCode, "072", DBNo, "zh_cn");

            if (lStrategyInfo_OA[0] != "0")
            {
                strategy_Inbin = "1";
            }
            else
            {
                strategy_Inbin = lStrategyInfo_OA[1] == string.Empty ? "1" : lStrategyInfo_OA[1];
            }

            #endregion
            // Only "1" enables this block. Any other configured value skips all three
            // cross-ERP-warehouse queries.
            if (strategy_Inbin == "1")
            {
                #region  检测库位上是否存在其他ERP仓库的商品库存

                if (!isCheck)
                {
                    #region 库存

                    // On a normal put-away, a stock row on this location that belongs to a
                    // different ERP warehouse rejects the location. The query has no quantity
                    // filter, so it matches such rows even at zero quantity.
                    string strSql_stock = string.Format(@"select distinct erp_warehouseid,ownercode from  wh_stock where storagecode='{0}' and erp_warehouseid<>'{1}'", EscapeSqlText(newStorageCode), EscapeSqlText(erp_warehouseId));

                    // "0" means at least one conflicting row came back, which is the rejection
                    // case here.
                    string[,] qResult_stock = _QueryData(strSql_stock, DBNo);

                    if (qResult_stock[0, 0] == "0")
                    {
                        result[0] = "1";
                        result[1] = "库位【" + newStorageCode + "】已存在其他ERP仓库的库存，请更换库位";
                        return result;
                    }
                    else if (qResult_stock[0, 0] == "-1")
                    {
                        result[0] = "-1";
                        result[1] = "操作失败";
                        InLog("查询上架库位ERP查询上架库位库存信息失败", "错误信息:" + qResult_stock[0, 1] + "\r\nsql语句" + strSql_stock, "", DBNo);
                        return result;
                    }

                    #endregion
                }

                if (isCheck)
                {
                    #region  盘点库位明细信息

                    // On a stock count, open count details (status not 3 or X) with a positive
                    // quantity for another ERP warehouse on this location block the put-away.
                    string strSql_Checkvouch = string.Format(@"select erp_warehouseid from wh_stock_checkvouch where storagecode='{0}' and status not in ('3','X') and erp_warehouseid<>'{1}' and num>0 ", EscapeSqlText(newStorageCode), EscapeSqlText(erp_warehouseId));

                    if (receiptTpye.ToLower() == "update")
                    {
                        // On update, the count detail being edited is excluded by id so that
                        // re-saving a detail does not conflict with itself. An empty CheckVouchID
                        // leaves that filter off.
                        if (CheckVouchID != string.Empty)
                        {
                            strSql_Checkvouch += " and id<>'" + EscapeSqlText(CheckVouchID) + "'";
                        }
                    }

                    string[,] qResult_checkvouch = _QueryData(strSql_Checkvouch, DBNo);

                    if (qResult_checkvouch[0, 0] == "0")
                    {
                        result[0] = "1";
                        result[1] = "库位【" + newStorageCode + "】已存在其他ERP仓库的库存，请更换库位";
                        return result;
                    }
                    else if (qResult_checkvouch[0, 0] == "-1")
                    {
                        result[0] = "-1";
                        result[1] = "操作失败";
                        InLog("查询盘点库位的盘点明细信息失败", "错误信息:" + qResult_checkvouch[0, 1] + "\r\nsql语句" + strSql_Checkvouch, "", DBNo);
                        return result;
                    }

                    #endregion
                }

                #region 上架时，库位是否存在其他ERP仓库的上架任务信息
                // Open cross-dock receipt tasks (iscross 'Y', status not 2) for another ERP
                // warehouse also block the location. This applies only to the receiptone and
                // mergebak types, which are compared case-insensitively.
                if (receiptTpye.ToLower() == "receiptone" || receiptTpye.ToLower() == "mergebak")
                {
                    string strSql_WHReceipt = string.Format(@"select erp_warehouseid from wh_receipt where iscross='Y' and storagecode='{0}' and status<>'2' and erp_warehouseid<>'{1}'",
                     EscapeSqlText(newStorageCode), EscapeSqlText(erp_warehouseId));

                    string[,] qResult_WHReceipt = _QueryData(strSql_WHReceipt, DBNo);

                    if (qResult_WHReceipt[0, 0] == "0")
                    {
                        result[0] = "1";
                        result[1] = "库位【" + newStorageCode + "】已存在其他ERP仓库的待上架明细，请更换库位";
                        return result;
                    }
                    else if (qResult_WHReceipt[0, 0] == "-1")
                    {
                        result[0] = "-1";
                        result[1] = "操作失败";
                        InLog("查询盘点库位的盘点明细信息失败", "错误信息:" + qResult_WHReceipt[0, 1] + "\r\nsql语句" + strSql_WHReceipt, "", DBNo);
                        return result;
                    }
                }

                #endregion

                #endregion
            }

            #region  检测商品是否维护了物流属性

            // Logistics properties of the item in this warehouse, using the same single-entry
            // error protocol as the location lookup.
            List<Dictionary<string, object>> lsInventoryProperty = GetInventoryProperty(warehouseCode, invCode, DBNo);

            if (lsInventoryProperty.Count == 1)
            {
                errNO = pf.IfNull(lsInventoryProperty[0]["errNO"]);
                errMsg = pf.IfNull(lsInventoryProperty[0]["errMsg"]);

                if (errNO == "1")
                {
                    result[0] = "1";
                    result[1] = "商品未维护物流属性,请检查";
                }
                else if (errNO == "-1")
                {
                    result[0] = "-1";
                    result[1] = "操作失败";

                    InLog("校检商品物流属性信息出错", "错误信息：" + errMsg, "", DBNo);
                }

                return result;
            }

            // Supplies the class codes, the item storage type, the allowed floor range and
            // ctrstatus, which is passed into the lot-matching condition below.
            Dictionary<string, object> inventoryPropertyDic = lsInventoryProperty[1];

            #endregion

            #region  检测商品信息是否存在

            // Item master data, again using the single-entry error protocol. Only its minimum
            // package and small-category fields are read later.
            List<Dictionary<string, object>> invInfoList = GetInventoryInfo(warehouseCode, invCode, DBNo);

            if (invInfoList.Count == 1)
            {
                errNO = pf.IfNull(invInfoList[0]["errNO"]);
                errMsg = pf.IfNull(invInfoList[0]["errMsg"]);

                if (errNO == "1")
                {
                    result[0] = "1";
                    result[1] = "商品主档信息不存在,请检查";
                }
                else if (errNO == "-1")
                {
                    result[0] = "-1";
                    result[1] = "操作失败";

                    InLog("校检商品主档信息出错", "错误信息：" + errMsg, "", DBNo);
                }

                return result;
            }

            Dictionary<string, object> invInfoDic = invInfoList[1];

            #endregion

            #region  检测新库位与源库位对应的ERP账套、仓库是否一致

            if (!isCheck)
            {
                // Normal put-away only. The caller's erp_Corp, not the owner code from master
                // data, together with the ERP warehouse and warehouse, must map to the area that
                // holds the new location. The subquery finds that area in BD_STORAGEINFO.
                string strSql_ErpArea = "select areacode from BD_ERPSTORETOAREA a Where erp_corp = '" + EscapeSqlText(erp_Corp)
                    + "' and erp_warehouseid = '" + EscapeSqlText(erp_warehouseId)
                    + "' and warehousecode = '" + EscapeSqlText(warehouseCode)
                    + "' and areacode in (select areacode from BD_STORAGEINFO where warehousecode = a.warehousecode and storagecode = '" + EscapeSqlText(newStorageCode) + "')";

                string[,] arrResult_ErpArea = _QueryData(strSql_ErpArea, DBNo);

                // "1" means no mapping row links that area to the given account set and ERP
                // warehouse.
                if (arrResult_ErpArea[0, 0] == "1")
                {
                    result[0] = "1";
                    result[1] = "新库位与源库位所在区域对应的ERP公司账套、仓库不符,请检查";
                    return result;
                }
                else if (arrResult_ErpArea[0, 0] == "-1")
                {
                    result[0] = "-1";
                    result[1] = "操作失败";

                    InLog("校检对应的ERP公司账套、仓库出错", "错误信息：" + arrResult_ErpArea[0, 1] + "\r\nsql语句：" + strSql_ErpArea, "", DBNo);
                    return result;
                }
            }

            #endregion

            // The values from here on come from the location row, the item master row and the
            // logistics-property row read above.
            string ispiece = pf.IfNull(storageCodeDic["ispiece"]);
            string bindType = pf.IfNull(storageCodeDic["bindtype"]);

            string bindCode = pf.IfNull(storageCodeDic["bindcode"]);

            string s_storageType = pf.IfNull(storageCodeDic["storagetype_cc"]);
            // The floor is taken from the characters of the storage code after position 10. For
            // example, a 12-character code ending in "03" gives floor 3.
            int floor = Convert.ToInt32(pf.IfNull(newStorageCode.Substring(10, newStorageCode.Length - 10), 1));

            string freezeStatus = pf.IfNull(storageCodeDic["freezestatus"]);
            string st_StorageType = pf.IfNull(storageCodeDic["storagetype"]);
            int palletNum = Convert.ToInt32(pf.IfNull(storageCodeDic["palletnum"], 1));

            // The minimum package is the divisor for the whole-case check below.
            decimal minPackage = decimal.Parse(pf.IfNull(invInfoDic["package"], 1).ToString());
            string isbulk = pf.IfNull(invInfoDic["smallcategory"]);

            string categoryCode_classCode = pf.IfNull(inventoryPropertyDic["categorycode_classcode"]);

            string invcode_classcode = pf.IfNull(inventoryPropertyDic["invcode_classcode"]);
            string cigs_StorageType = pf.IfNull(inventoryPropertyDic["storagetype_cc"]);
            // Inclusive floor range in which this item may be put away.
            int i_minFloor = Convert.ToInt32(pf.IfNull(inventoryPropertyDic["minfloor"], 1));
            int i_maxFloor = Convert.ToInt32(pf.IfNull(inventoryPropertyDic["maxfloor"], 1));

            string ctrstatus = pf.IfNull(inventoryPropertyDic["ctrstatus"]);
            // The location's goods capacity, passed to the allocation checks at the end.
            int goodsNum = Convert.ToInt32(pf.IfNull(storageCodeDic["goodsnum"], 1));

            //检测库位是否存在冻结
            if (!isCheck && freezeStatus == global::WmsTools.OrderStatus.ClsStatus.FreezeStatus.Freezed)
            {
                // Frozen locations reject normal put-away only. Stock counts may still place goods
                // on them.
                result[0] = "1";
                result[1] = "该库位已被冻结,请检查";
                return result;
            }

            #region  根据库位属性及物流属性 检测商品是否可以上架到该库位

            //检测:是否整装库位-》整箱

            if (ispiece == global::WmsTools.OrderStatus.ClsStatus.IsPiece.nonPiece)
            {
                // A whole-case location needs a whole number of minimum packages. For example, num
                // 24 with package 6 gives 4 and passes, while num 25 gives 4.1666… and is
                // rejected. A package of 0 makes decimal division throw.
                decimal _num = num / minPackage;

                if (!pf.IsInteger(_num.ToString()))
                {
                    result[0] = "1";
                    result[1] = "整装库位数量必须是最小包装的整倍数,请检查";
                    return result;
                }
            }

            if (bindType  == global::WmsTools.OrderStatus.ClsStatus.BindType.bindInvcode)//检测:单品绑定
            {
                // On a location bound to a single item, only the bound item code is accepted.
                if (invCode != bindCode)
                {
                    result[0] = "1";
                    result[1] = "单品与库位绑定单品不符,请检查";
                    return result;
                }
            }

            #region 啤酒存储类型

            // A location with an empty storage type accepts any item. Otherwise the item's storage
            // type must match the location's exactly.
            if (s_storageType.Length > 0 && cigs_StorageType != s_storageType)
            {
                result[0] = "1";
                result[1] = "单品存储类型与库位存储类型不符,请检查";
                return result;
            }

            #endregion

            //检测:库位层数是否符合商品上下架
            if (floor < i_minFloor)
            {
                // Both bounds are inclusive. With minfloor 1 and maxfloor 3, floors 1 to 3 pass,
                // floor 0 is too low and floor 4 is too high.
                result[0] = "1";
                result[1] = "库位层数小于商品最小上架层数,请检查";
                return result;
            }
            else if (floor > i_maxFloor)
            {
                result[0] = "1";
                result[1] = "库位层数大于商品最大上架层数,请检查";
                return result;
            }


            #endregion

            //判断上架的校验条件
            string str_checkSqlByStorage = pf.GetCheckIncodeSql(string.Empty, ctrstatus, EscapeSqlText(invCode), string.Empty, EscapeSqlText(produceNum), EscapeSqlText(expiryDate), st_StorageType,
                EscapeSqlText(palletCode), EscapeSqlText(producenum_in), EscapeSqlText(producenum_Pro), EscapeSqlText(producenum_supplier));

            // Storage types 01, 02 and 04 forbid mixing. str_checkSqlByStorage narrows each query
            // below, and the code treats any returned row ("0") as another item, or another lot or
            // expiry, already on the location.
            if (st_StorageType == global::WmsTools.OrderStatus.ClsStatus.StorageType.type01
                || st_StorageType == global::WmsTools.OrderStatus.ClsStatus.StorageType.type02
                || st_StorageType == global::WmsTools.OrderStatus.ClsStatus.StorageType.type04
                )
            {
                #region 是否存在其他商品或该商品其他批号效期的库存

                if (!isCheck)
                {
                    // Current stock with a positive quantity; checked on normal put-away only.
                    string strSql_A = " select invcode from WH_STOCK where warehousecode = '" + EscapeSqlText(warehouseCode) + "' and StorageCode = '" + EscapeSqlText(newStorageCode) + "' and num>0 " + str_checkSqlByStorage;

                    string[,] arrResult_A = _QueryData(strSql_A, DBNo);

                    if (arrResult_A[0, 0] == "0")
                    {
                        result[0] = "1";
                        result[1] = "库位上存在其他商品或该商品其他批号效期的库存,请检查";
                        return result;
                    }
                    else if (arrResult_A[0, 0] == "-1")
                    {
                        result[0] = "-1";
                        result[1] = "操作失败";

                        InLog("检测库位上是否存在其他商品或该商品其他批号效期的库存出错", "错误信息：" + arrResult_A[0, 1] + "\r\nsql语句：" + strSql_A, "", DBNo);
                        return result;
                    }
                }

                #endregion

                #region  是否存在其他商品或该商品其他批号效期的待上架

                if (st_StorageType == global::WmsTools.OrderStatus.ClsStatus.StorageType.type01
                    || st_StorageType == global::WmsTools.OrderStatus.ClsStatus.StorageType.type04)
                {
                    // Pending put-away rows (WH_INSTOCK status 0) for types 01 and 04. Type 02
                    // skips this query.
                    string strSql_B = " select invcode from WH_INSTOCK where warehousecode = '" + EscapeSqlText(warehouseCode) + "' and StorageCode = '"
                        + EscapeSqlText(newStorageCode) + "' and status = '0' " + str_checkSqlByStorage;

                    string[,] arrResult_B = _QueryData(strSql_B, DBNo);

                    if (arrResult_B[0, 0] == "0")
                    {
                        result[0] = "1";
                        result[1] = "库位上存在其他商品或该商品其他批号效期的待上架,请检查";
                        return result;
                    }
                    else if (arrResult_B[0, 0] == "-1")
                    {
                        result[0] = "-1";
                        result[1] = "操作失败";

                        InLog("检测库位上是否存在其他商品或该商品其他批号效期的待上架出错", "错误信息：" + arrResult_B[0, 1] + "\r\nsql语句：" + strSql_B, "", DBNo);
                        return result;
                    }
                }

                #endregion

                #region  是否存在其他商品或该商品其他批号效期的移库补货任务

                // Open move and replenishment tasks (status not 3 or X) that target this location
                // through nStorageCode. Every "palletcode" in the condition text is rewritten to
                // "npalletcode", so the pallet filter applies to the task's npalletcode column.
                string strSql_C = " select invcode from WH_TASK_MOVEGOODS where warehousecode = '" + EscapeSqlText(warehouseCode) + "' and nStorageCode = '"
                    + EscapeSqlText(newStorageCode) + "' and status not in ('3','X') " + str_checkSqlByStorage.Replace("palletcode", "npalletcode");

                // The move-task SQL is logged before it runs.
                addLog(strSql_C);

                string[,] arrResult_C = _QueryData(strSql_C, DBNo);

                if (arrResult_C[0, 0] == "0")
                {
                    result[0] = "1";
                    result[1] = "库位上存在其他商品或该商品其他批号效期的移库补货任务,请检查";
                    return result;
                }
                else if (arrResult_C[0, 0] == "-1")
                {
                    result[0] = "-1";
                    result[1] = "操作失败";

                    InLog("检测库位上是否存在其他商品或该商品其他批号效期的移库补货任务出错", "错误信息：" + arrResult_C[0, 1] + "\r\nsql语句：" + strSql_C, "", DBNo);
                    return result;
                }

                #endregion
            }

            // One allocation helper serves both capacity checks. Its returned array replaces
            // result, so its codes become this method's answer.
            global::WMSService.HZ.库位分配.AllocationStorageCode allocationPallet = new global::WMSService.HZ.库位分配.AllocationStorageCode();

            if (st_StorageType == global::WmsTools.OrderStatus.ClsStatus.StorageType.type01 ||
                st_StorageType == global::WmsTools.OrderStatus.ClsStatus.StorageType.type04 ||
                st_StorageType == global::WmsTools.OrderStatus.ClsStatus.StorageType.type05)
            {
                // Types 01, 04 and 05 check only the goods count against the location's goods
                // capacity.
                result = allocationPallet.CheckGoodsNum(warehouseCode, newStorageCode, goodsNum, st_StorageType, invCode, isCheck, Language);
            }
            else if (st_StorageType == global::WmsTools.OrderStatus.ClsStatus.StorageType.type02)
            {
                #region  托盘校检

                // Type 02 locations are pallet-based, so a pallet code is mandatory.
                if (palletCode == string.Empty)
                {
                    result[0] = "1";
                    result[1] = "02库位上架必须输入上架托盘";
                    return result;
                }

                string[] qResult_palletUseStatus = GetPalletCodeUseStatus(warehouseCode, palletCode, DBNo);

                // On a lookup failure the helper's own array is returned as is, so the caller sees
                // its message instead of 操作失败.
                if (qResult_palletUseStatus[0] == "-1")
                {
                    InLog("02类型库位检测托盘是否已被占用出错", "错误信息：" + qResult_palletUseStatus[1], "", DBNo);

                    return qResult_palletUseStatus;
                }
                else if (qResult_palletUseStatus[0] == "1")
                {
                    result[0] = "1";
                    result[1] = "托盘信息不存在,请检查";
                    return result;
                }

                // A pallet already marked as used is accepted outright only if it already holds
                // stock (quantity above zero, null counted as zero) on this same location. An
                // unused pallet skips this block.
                if (qResult_palletUseStatus[1] == global::WmsTools.OrderStatus.ClsStatus.UseStatus.used)
                {
                    string str_pallet = "select palletcode from WH_STOCK where warehousecode = '" + EscapeSqlText(warehouseCode) + "' and storagecode = '" + EscapeSqlText(newStorageCode)
                        + "' and palletcode = '" + EscapeSqlText(palletCode) + "' and isnull(num,0) > 0";

                    string[,] qResult_pallet = _QueryData(str_pallet, DBNo);

                    // The in-use pallet has no stock here. For scattered or whole receipts it may
                    // still be used if its pending WH_INSTOCK rows cover this item and no other
                    // item. Any other receipt type is rejected.
                    if (qResult_pallet[0, 0] == "1")
                    {
                        if (receiptTpye == global::WmsTools.OrderStatus.ClsStatus.ReceiptType.scatteredReceipt || receiptTpye == global::WmsTools.OrderStatus.ClsStatus.ReceiptType.wholeReceipt)
                        {
                            string str_ = " select top 1 invcode from wh_instock where warehouseCode = '" + EscapeSqlText(warehouseCode)
                                + "' and palletCode = '" + EscapeSqlText(palletCode)
                                + "' and invCode = '" + EscapeSqlText(invCode)
                                + "' and status = '0' and not exists (select top 1 invcode from wh_instock where warehouseCode = '" + EscapeSqlText(warehouseCode)
                                + "' and palletCode = '" + EscapeSqlText(palletCode)
                                + "' and invCode != '" + EscapeSqlText(invCode) + "' and status = '0')";

                            string[,] qResult_ = _QueryData(str_, DBNo);

                            // No row means the pallet has no pending row for this item, or it also
                            // has pending rows for other items.
                            if (qResult_[0, 0] == "1")
                            {
                                result[0] = "1";
                                result[1] = "该托盘已被其他任务占用或存在多种待上架商品,请更换托盘";
                                return result;
                            }
                            else if (qResult_[0, 0] == "-1")
                            {
                                result[0] = "-1";
                                result[1] = "校验托盘存在待上架商品出错,请重试";

                                InLog("02类型库位校验托盘是否存在待上架商品出错", "错误信息：" + qResult_[0, 1] + "\r\nsql语句:" + str_, "", DBNo);
                                return result;
                            }
                        }
                        else
                        {
                            result[0] = "1";
                            result[1] = "该托盘已被其他任务占用,请更换托盘";
                            return result;
                        }
                    }
                    else if (qResult_pallet[0, 0] == "-1")
                    {
                        result[0] = "-1";
                        result[1] = "校检托盘任务占用出错,请重试";

                        InLog("02类型校检托盘任务占用出错", "错误信息：" + qResult_pallet[0, 1] + "\r\nsql语句:" + str_pallet, "", DBNo);
                        return result;
                    }
                }

                #endregion

                // A 02 location takes the full pending quantity in one go. For example, 10 of 10
                // passes, and 8 of 10 is rejected.
                if (num != orderNum)
                {
                    result[0] = "1";
                    result[1] = "02库位上架数量必须等于待上架数";
                    return result;
                }

                if (receiptTpye.Length > 0 && !isCheck)
                {
                    // Scattered receipts may not go to 02 locations, except during stock counts,
                    // which skip this check.
                    if (receiptTpye == WmsTools.OrderStatus.ClsStatus.ReceiptType.scatteredReceipt)
                    {
                        result[0] = "1";
                        result[1] = "零货只能上拆零区,请检查";
                        return result;
                    }
                }

                // Checks both the pallet capacity and the goods capacity of the 02 location.
                result = allocationPallet.CheckPalletNumAndGoodsNum(warehouseCode, newStorageCode, goodsNum, palletNum, st_StorageType, invCode, isCheck, palletCode, Language);
            }

            // A null slot 0 means no allocation check ran, because the storage type is not 01, 02,
            // 04 or 05, and no step rejected, so it counts as a pass. On a pass, slot 1 returns
            // the location storage type instead of a message.
            if (result[0] == "0" || result[0] == null) 
            {
                result[0] = "0";
                result[1] = st_StorageType;
                return result;
            }

            // Any other code from the allocation helper is returned unchanged.
            return result;
        }
        #endregion

        #region   校检栈板状态
        /// <summary>
        /// 校检栈板状态
        /// </summary>
        public string[] GetPalletCodeUseStatus(string warehouseCode, string palletCode, string DBNo)
        {
            string[] result = new string[2];

            // The pallet is looked up by its code alone.
            string str_pallet = "select usestatus From BD_PALLETINFO where  palletcode = '" + EscapeSqlText(palletCode) + "'";

            string[,] qResult_pallet = _QueryData(str_pallet, DBNo);

            // On "0", slot 1 carries the usestatus of the first data row, which CheckInStock
            // compares with the used status. A status string other than "0", "1" or "-1" leaves
            // both slots null.
            if (qResult_pallet[0, 0] == "0")
            {
                result[0] = "0";
                result[1] = qResult_pallet[1, 0];
            }
            else if (qResult_pallet[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "未找到该托盘信息,请检查";
            }
            else if (qResult_pallet[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "校检托盘占用状态失败,请重试";
            }

            return result;
        }
        #endregion

        #region   检查托盘
        /// <summary>
        /// 检查托盘
        /// </summary>
        [WebMethod]
        public string[] CheckPalletcodeStatus(string warehouseCode, string palletCode, string receiptType, string mergeCode, string invCode, string produceNum, string expiryDate, string DBNo)
        {
            // Forwards to a new ReceiptFunction and passes true as its last argument. The _Check
            // variant below takes no such argument and is described as having no related-order
            // limit.
            ReceiptFunction model = new ReceiptFunction();

            return model.CheckPalletcodeStatus(warehouseCode, palletCode, receiptType, mergeCode, invCode, produceNum, expiryDate, DBNo, true);
        }
        #endregion

        #region 检查托盘状态

        /// <summary>
        /// 检查托盘状态(无关联订单限制)
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="palletCode"></param>
        /// <param name="receiptType"></param>
        /// <param name="mergeCode"></param>
        /// <param name="invCode"></param>
        /// <param name="produceNum"></param>
        /// <param name="expiryDate"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        [WebMethod]
        public string[] CheckPalletcodeStatus_Check(string warehouseCode, string palletCode, string receiptType, string mergeCode, string invCode, string produceNum, string expiryDate, string DBNo)
        {
            ReceiptFunction model = new ReceiptFunction();

            return model.CheckPalletcodeStatus_Check(warehouseCode, palletCode, receiptType, mergeCode, invCode, produceNum, expiryDate, DBNo);
        }

        #endregion

        #region   占用托盘
        /// <summary>
        /// 占用托盘
        /// </summary>
        [WebMethod]
        public string[] OccupyPalletCode(string warehouseCode, string palletCode, string DBNo)
        {
            // The pallet occupation itself is done in ReceiptFunction. This service keeps no
            // instance between calls.
            ReceiptFunction model = new ReceiptFunction();

            return model.OccupyPalletCode(warehouseCode, palletCode, DBNo, true);
        }
        #endregion

        #region 入库订单状态
        /// <summary>
        /// 入库订单状态
        /// </summary>
        [WebMethod]
        public string[] CheckReceiptStatus(string warehouseCode, string mergeCode, string operatorCode, string DBNo)
        {
            // The status and order wrappers from here on each create their own ReceiptFunction and
            // pass the arguments through unchanged.
            ReceiptFunction model = new ReceiptFunction();

            return model.CheckReceiptStatus(warehouseCode, mergeCode, operatorCode, DBNo);
        }
        #endregion

        #region 订单状态
        /// <summary>
        /// 订单状态
        /// </summary>
        [WebMethod]
        public string[] CheckOrderStatus(string warehouseCode, string mergeCode, string operatorCode, string DBNo)
        {
            ReceiptFunction model = new ReceiptFunction();

            return model.CheckOrderStatus(warehouseCode, mergeCode, operatorCode, DBNo);
        }
        #endregion

        #region  移库
        /// <summary>
        /// 移库
        /// </summary>
        [WebMethod]
        public string[] ConfirmCross(string warehouseCode, string mergeCode, string ordertype, string operatorCode, string storagecode, string areacode, string DBNo)
        {
            ReceiptFunction model = new ReceiptFunction();

            return model.ConfirmCross(warehouseCode, mergeCode, ordertype, operatorCode, storagecode, areacode, DBNo);
        }
        #endregion

        #region 获取单据类型
        /// <summary>
        /// 获取单据类型
        /// </summary>
        [WebMethod]
        public string[] GetOrderType(string warehouseCode, string ordercode, string DBNo)
        {
            ReceiptFunction model = new ReceiptFunction();

            return model.GetOrderType(warehouseCode, ordercode, DBNo);
        }
        #endregion

        #region 验证整托上架的入库订单合并单据号
        /// <summary>
        /// 验证整托上架的入库订单合并单据号
        /// </summary>
        [WebMethod]
        public string[] GetMergecodeByOrdercode(string warehouseCode, string orderCode, string DBNo)
        {
            ReceiptFunction model = new ReceiptFunction();

            return model.GetMergecodeByOrdercode(warehouseCode, orderCode, DBNo);
        }
        #endregion

        #region 入库订单行信息
        /// <summary>
        /// 入库订单行信息
        /// </summary>
        [WebMethod]
        public string[] GetorderCodeInfo(string warehouseCode, string orderCode, string DBNo)
        {
            ReceiptFunction model = new ReceiptFunction();

            return model.GetorderCodeInfo(warehouseCode, orderCode, DBNo);
        }
        #endregion

        #region 根据商品箱条码获取商品信息
        /// <summary>
        /// 根据商品箱条码获取商品信息
        /// </summary>
        [WebMethod]
        public string[] GetOrderIncodeByBarcode(string warehousecode, string mergeCode, string orderCode, string invCode, string DBNo)
        {
            ReceiptFunction model = new ReceiptFunction();

            return model.GetOrderIncodeByBarcode(warehousecode, mergeCode, orderCode, invCode, DBNo);
        }
        #endregion

        #region 入库
        /// <summary>
        /// 入库
        /// </summary>
        [WebMethod]
        public string[] GetinvcodeInfo(string warehouseCode, string orderCode, string orderType, string invcode, string DBNo)
        {
            ReceiptFunction model = new ReceiptFunction();

            return model.GetinvcodeInfo(warehouseCode, orderCode, orderType, invcode, DBNo);
        }
        #endregion

        #region 抽检点确认
        /// <summary>
        /// 抽检点确认
        /// </summary>
        [WebMethod]
        public string[] GetSampleRemark(string warehouseCode, string DBNo, string Language, string DoMan)
        {
            ReceiptFunction model = new ReceiptFunction();

            return model.GetSampleRemark(warehouseCode, DBNo, Language, DoMan);
        }
        #endregion

        #region 抽检
        /// <summary>
        /// 抽检
        /// </summary>
        [WebMethod]
        public string[] Insert_WH_SAMPLE(string warehouseCode, string orderCode, string vcustvendorcode, string billtype, string invcode, string ordernum, string samplenum, string unqualifiednum, string sampleresult, string remark, string operatorCode, string DBNo)
        {
            ReceiptFunction model = new ReceiptFunction();

            return model.Insert_WH_SAMPLE(warehouseCode, orderCode, vcustvendorcode, billtype, invcode, ordernum, samplenum, unqualifiednum, sampleresult, remark, operatorCode, DBNo);
        }
        #endregion

        #region 验货前校验订单
        /// <summary>
        /// 验货前校验订单
        /// </summary>
        [WebMethod]
        public string[] CheckPurcode(string warehouseCode, string orderCode_first, string orderCodes, string orderCode, string orderType, string DBNo)
        {
            ReceiptFunction model = new ReceiptFunction();

            return model.CheckPurcode(warehouseCode, orderCode_first, orderCodes, orderCode, orderType, DBNo);
        }
        #endregion

        #region 获取抽检量

       

        /// <summary>
        /// 获取抽检量
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="orderCode"></param>
        /// <param name="customerCode"></param>
        /// <param name="customerType"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        [WebMethod]
        private string[] CheckSamplingQty(string warehouseCode, string orderCode, string customerCode, string customerType, string DBNo)
        {
            ReceiptFunction model = new ReceiptFunction();

            return model.CheckSamplingQty(warehouseCode, orderCode, customerCode, customerType, DBNo);
        }



        #endregion

        #region  装载合并单条

        /// <summary>
        /// 装载合并单条
        /// </summary>
        public string[,] LoadMergecode(string warehouseCode, string mergecode, string DBNo)
        {
            // Has no WebMethod attribute, so it is not exposed as a service operation. It returns
            // a two-dimensional array, unlike the string arrays of the web methods.
            ReceiptFunction model = new ReceiptFunction();

            return model.LoadMergecode(warehouseCode, mergecode, DBNo);
        }

        #endregion

        [WebMethod]
        public string[] CheckDelHistory(string warehouseCode, string invCode, string produceDate, decimal number, string customerCode, string DBNo)
        {
            ReceiptFunction model = new ReceiptFunction();

            return model.CheckDelHistory(warehouseCode, invCode, produceDate, number, customerCode, DBNo);
        }

        #region   09.22:二次复核
        /// <summary>
        /// 二次复核
        /// </summary>
        [WebMethod]
        public string[] WaitReCheck(string warehouseCode, string ordercode, string DBNo)
        {
            // The two recheck operations are handled by RF.EXFunction rather than ReceiptFunction.
            global::RF.EXFunction model = new global::RF.EXFunction();

            return model.WaitReCheck(warehouseCode, ordercode, DBNo);
        }
        #endregion

        #region   09.22:回零复核
        /// <summary>
        /// 回零复核
        /// </summary>
        [WebMethod]
        public string[] HLReCheck(string warehouseCode, string ordercode, string DBNo)
        {
            global::RF.EXFunction model = new global::RF.EXFunction();

            return model.HLReCheck(warehouseCode, ordercode, DBNo);
        }
        #endregion

        #region 根据所有者获取绑定状态
        /// <summary>
        /// 根据所有者获取绑定状态
        /// </summary>
        [WebMethod]

        public string[] GetBindStatByIncode(string warehouseCode, string ownercode, string DBNo)
        {
            // The array has three slots. On "0", slots 1 and 2 come from the first data row as
            // bd_status and ownercode. On any other status, slot 1 takes row 0's second cell, the
            // error text on failure, and slot 2 stays null.
            string[] result = new string[3];

            // Selects by owner code only, with a null bd_status read as 'N'.
            string sqls = string.Format(@"select isnull(bd_status,'N'),ownercode from bd_ownerinfo where ownercode='" + EscapeSqlText(ownercode) + "'");
            string[,] comqueryres = _QueryData(sqls, DBNo);

            result[0] = comqueryres[0, 0];

            if (comqueryres[0, 0] == "0")
            {
                result[1] = comqueryres[1, 0];
                result[2] = comqueryres[1, 1];
            }
            else
            {
                result[1] = comqueryres[0, 1];
            }

            return result;
        }

        #endregion

        #region 删除任务
        /// <summary>
        /// 删除任务
        /// </summary>
        [WebMethod]
        public string[] DeleteReceipt(string warehouseCode, string mergeCode, string operatorCode, string id, string DBNo)
        {
            ReceiptFunction model = new ReceiptFunction();

            return model.DeleteReceipt(warehouseCode, mergeCode, operatorCode, id, DBNo);
        }
        #endregion

        /// <summary>
        /// 转义SQL字符串常量中的单引号
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            // Doubles each single quote so the value can sit inside a '...' SQL literal. For
            // example, it's becomes it''s. Null is returned as null, and no other character is
            // changed.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
