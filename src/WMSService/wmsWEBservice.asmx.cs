/*
 * Checks and actions for a warehouse web service, built on one pattern: each method builds SQL
 * text with values escaped by ToSqlLiteral, runs it through _QueryData and branches on the status
 * cell [0,0] of the returned grid. There "0" means a row was found and its values sit in row 1,
 * "1" means no row, and other codes are handled as a query failure whose message is in [0,1]. The
 * checks return a two-element array whose first element is "0" for success, "1" for a business
 * rejection with a message for the operator, or "-1" for a database failure that is also written
 * through InLog. ReEx_SoOrder collects its writes as SQL text and runs them in one ExecSQLS call
 * at the end. ConfirmMoveOne_TH chains several checks before handing off to the move-task creator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Web;
using System.Web.Configuration;
using System.Web.Services;
using Newtonsoft.Json;
using NPOI.HSSF.Util;
using NPOI.XSSF.UserModel;
using WMSService.Tools;
using System.Security.Cryptography;
using WMSService.HZ;

namespace WMSService
{
    public partial class WmsImpl : System.Web.Services.WebService
    {
        #region 公共业务方法
        /// <summary>
        /// Decides whether receiving may proceed for ordercode. When dbo.getIsZZCX returns "Y", the
        /// outbound order with the same ordercode in so_order_h must already have ustatus 3 or 4.
        /// Any other flag value passes straight through. On success only result[0] is set, so
        /// result[1] stays null.
        /// </summary>
        public string[] CheckZZCX(string ordercode, string warehousecode, string userID, string DBNo)
        {
            string[] result = new string[2];
            string sSql = string.Empty;
            sSql = "select dbo.getIsZZCX(ordertype,billtype) from po_order_h where ordercode='" + ToSqlLiteral(ordercode) + "'";
            string[,] ck = _QueryData(sSql, DBNo);
            // A found row lands in ck[1,0]. Status "1" here means there is no po_order_h row, so
            // the flag cannot be resolved and the order is refused.
            if (ck[0, 0] == "0")
            {
                if (ck[1, 0] == "Y")
                {
                    sSql = "select ustatus from  so_order_h where ordercode='" + ToSqlLiteral(ordercode) + "'"; 
                    string[,] ckckstatus = _QueryData(sSql, DBNo);
                    if (ckckstatus[0, 0] == "0")
                    {
                        // Any ustatus other than "3" or "4" is a rejection with code "1", and the
                        // method returns before setting success.
                        if (ckckstatus[1, 0] != "3" && ckckstatus[1, 0] != "4")
                        {
                            result[0] = "1";
                            result[1] = "该单据对应的出库单尚未出库完成，不能收货";
                            return result;
                        }
                        result[0] = "0";
                    }
                    else if (ckckstatus[0, 0] == "1")
                    {
                        result[0] = "1";
                        result[1] = "未查询到对应的出库单据，不能收货";
                        return result;
                    }
                    else
                    {
                        result[0] = "-1";
                        result[1] = "查询入库对应的出库单据失败";
                        InLog("查询组装拆卸入库单" + ordercode + "对应的出库订单状态失败", "错误信息:" + ckckstatus[0, 1] + "\r\nsql语句:" + sSql, userID, DBNo);
                        return result; 
                    }
                }
                else
                {
                    // Orders whose flag is not "Y" need no outbound check.
                    result[0] = "0";
                }
            }
            else if (ck[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "单据" + ordercode + "的单据类型不存在，请检查";
                return result;
            }
            else 
            {
                result[0] = "-1";
                result[1] = "查询订单信息失败";
                InLog("查询订单" + ordercode + "的是否组装拆卸标志失败", "错误信息:" + ck[0, 1] + "\r\nsql语句:" + sSql, userID, DBNo);
                return result; 
            }
            return result;
        }

        /// <summary>
        /// Accepts a scan when it names the expected product either directly as an inventory code
        /// or as a barcode registered to invCode. Example: scanning another product's code finds a
        /// bd_inventoryinfo row whose invcode differs. The method then falls back to bd_barcodeinfo
        /// with scancode as the barcode, and only a barcode row bound to invCode passes.
        /// </summary>
        public string[] CheckScanCode(string warehousecode,string scancode,string invCode,string userID, string DBNo)
        {
            string[] result = new string[2];
            bool isInvCode = true;
            string sSql = "select invcode from bd_inventoryinfo where invcode='" + ToSqlLiteral(scancode) + "'";

            string[,] ckInvCode = _QueryData(sSql, DBNo);
            if (ckInvCode[0, 0] == "0")
            {
                // A direct inventory-code match returns at once with an empty message and skips
                // the barcode lookup.
                if (ckInvCode[1, 0] == invCode)
                {
                    result[0] = "0";
                    result[1] = "";
                    return result;
                }
                else
                {
                    isInvCode = false;
                }
            }
            else if (ckInvCode[0, 0] == "1")
            {
                isInvCode = false;
            }
            else
            {
                result[0] = "-1";
                result[1] = "检测扫描产品与当前产品是否一致失败";
                InLog("按单位连扫，检测扫描产品与当前待入库产品是否一致，查询商品主档失败", "错误信息:" + ckInvCode[0, 1] + "\r\nsql语句:" + sSql, userID, DBNo);
                return result; 
            }
            if (!isInvCode)
            {
                // Both the barcode and the expected invCode filter the row, so a barcode
                // registered to another product counts as no match.
                sSql = "select invcode from  bd_barcodeinfo where barcode='" + ToSqlLiteral(scancode) + "' and invcode='" + ToSqlLiteral(invCode) + "'";
                ckInvCode = _QueryData(sSql, DBNo);
                // On success result[1] is set to empty here, and the method falls through to the
                // final return.
                if (ckInvCode[0, 0] == "0")
                {
                    result[0] = "0";
                    result[1] = "";
                }
                else if (ckInvCode[0, 0] == "1")
                {
                    result[0] = "1";
                    result[1] = "请扫描正确的商品条码";
                    return result;
                }
                else
                {
                    result[0] = "-1";
                    result[1] = "检测扫描产品与当前产品是否一致失败";
                    InLog("按单位连扫，检测扫描产品与当前待入库产品是否一致，查询商品条码失败", "错误信息:" + ckInvCode[0, 1] + "\r\nsql语句:" + sSql, userID, DBNo);
                    return result; 
                }
            }   
            return result;
        }

        /// <summary>
        /// Creates a new outbound order for the quantity an order left unshipped. The guards run in
        /// order. The order must exist and not already carry IsReFlag 'Y', its ustatus must be 2 or
        /// L, and at least one line must have ordernum above outnum. The flag update and push log
        /// are only run at the end, together with the copy statements, in one ExecSQLS call.
        /// </summary>
        [WebMethod]
        public string[] ReEx_SoOrder(string warehouseCode,string orderCode,string operatorCode, string DBNo)
        {
           string[] result = new string[2];
           string sSql = string.Empty;
           string Soordercode = string.Empty;
           string NewOrdercode = string.Empty;
           // isnull maps a missing flag to 'N', so only an explicit 'Y' blocks a second push.
           sSql = "select isnull(IsReFlag,'N') from so_order_h where ordercode='" + ToSqlLiteral(orderCode) + "'";
           string[,] Ckreflag = _QueryData(sSql, DBNo);
           if (Ckreflag[0, 0] == "0")
           {
               if (Ckreflag[1, 0] == "Y")
               {
                   result[0] = "1";
                   result[1] = "该单号已经再次发货，不能重复操作";
                   return result;
               }
           }
           else if (Ckreflag[0, 0] == "1")
           {
               result[0] = "1";
               result[1] = "该单号不存在";
               return result;
           }
           else if (Ckreflag[0, 0] == "-1")
           {
               result[0] = "-1";
               result[1] = "校验单据下推信息失败,请重试";
               InLog("出库订单:" + orderCode + "下推", Ckreflag[0, 1], operatorCode, DBNo);
               return result;
           }

           // o_ordercode is read here because the new order number is derived from it, not from
           // orderCode.
           sSql = "select o_ordercode,ustatus from so_order_h where ordercode='" + ToSqlLiteral(orderCode) + "' ";
           string[,] Ckreflag1 = _QueryData(sSql, DBNo);
           if (Ckreflag1[0, 0] == "0")
           {
               // Ckreflag1[1,1] is ustatus. Status "2" or "L" passes, and anything else is
               // refused.
               if (Ckreflag1[1, 1] != "2" && Ckreflag1[1, 1] != "L")
               {
                   result[0] = "1";
                   result[1] = "该单号尚未出库或划零，无法下推,请检查";
                   return result;
               }
               Soordercode = Ckreflag1[1, 0];
           } 
           
           // A found row falls into the final else, where the remaining checks and the copy
           // happen.
           if (Ckreflag1[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "订单【" + orderCode + "】不存在";
                return result;
            }
            else if (Ckreflag1[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "检查订单状态失败";
                InLog("订单:" + orderCode + "状态查询失败", "错误信息:" + Ckreflag1[0, 1] + "\r\nsql语句:" + sSql, operatorCode, DBNo);
                return result;
            }
            else
            {
                // One line with ordernum - isnull(outnum,0) > 0 is enough. isnull treats a line
                // with no outnum as fully outstanding.
                sSql = "select ordercode from so_order_b where ordercode='" + ToSqlLiteral(orderCode) + "' and ordernum - isnull(outnum,0) >0";
                Ckreflag1 = _QueryData(sSql, DBNo);
                if (Ckreflag1[0, 0] == "1")
                {
                    result[0] = "1";
                    result[1] = "该单号无出库差异，无法下推,请检查";
                    return result;
                }

                else if (Ckreflag1[0, 0] == "-1")
                {
                    result[0] = "-1";
                    result[1] = "校验单据出库差异信息失败,请重试";
                    InLog("出库差异信息:" + orderCode + "查询", Ckreflag1[0, 1], operatorCode, DBNo);
                    return result;
                }

                //获取新生成的单号
                sSql = "select dbo.getSO_PushOrderCode('" + ToSqlLiteral(Soordercode) + "')";
                // dbo.getSO_PushOrderCode receives the o_ordercode read above. Its result becomes
                // NewOrdercode for both the header copy and the line copies.
                string[,] newOrderCode = _QueryData(sSql, DBNo);
                if (newOrderCode[0, 0] == "0")
                {
                    NewOrdercode = newOrderCode[1, 0];
                }
                else {
                    result[0] = "-1";
                    result[1] = "重新发货失败";
                    InLog("获取重新发货单号失败", "错误信息:" + newOrderCode[0, 1] + "\r\nsql语句:" + sSql, operatorCode, DBNo);
                    return result;
                }

                #region 发货单头、表体更新
                List<string> ALLReEx_SoOrder_SQL = new List<string>();
                DBTools Db = new DBTools();
                List<TableCopyClass> tempList_copy = new List<TableCopyClass>();
                TableCopyClass copytemp = new TableCopyClass();
                List<Copy_ColInfo> unCopyCols = new List<Copy_ColInfo>();
                List<Copy_ColInfo> CopyCols = new List<Copy_ColInfo>();

                //发货单表头
                unCopyCols.Add(Db.GetCopy_ColInfo("ordercode", NewOrdercode, "=", ""));//分配单号
                unCopyCols.Add(Db.GetCopy_ColInfo("ustatus", "1", "=", ""));
                unCopyCols.Add(Db.GetCopy_ColInfo_Function("orderdate", "dbo.getdatetime('date')", "=", ""));
                unCopyCols.Add(Db.GetCopy_ColInfo_Function("ordertime", "dbo.getdatetime('time')", "=", ""));
                unCopyCols.Add(Db.GetCopy_ColInfo("y_ordercode", orderCode, "=", ""));
                unCopyCols.Add(Db.GetCopy_ColInfo("IsFromERP", "N", "=", ""));
                unCopyCols.Add(Db.GetCopy_ColInfo("hdcode", "null", "=", ""));
                // The header column list sets the new ordercode, resets ustatus to 1, and stamps
                // date and time through dbo.getdatetime. It also links y_ordercode back to
                // orderCode, marks IsFromERP 'N' and clears hdcode. The filter selects the source
                // header.
                copytemp = Db.GetTableSql("so_order_h", " and ordercode='" + ToSqlLiteral(orderCode) + "'", "", unCopyCols);
                tempList_copy.Add(copytemp);

                //发货单表体
                CopyCols = new List<Copy_ColInfo>();
                CopyCols.Add(Db.GetCopy_ColInfo("ordercode", NewOrdercode, "=", ""));
                // Each copied line carries only its remainder. With ordernum 10 and outnum 6, the
                // new line gets ordernum 4 and outnum 0.
                CopyCols.Add(Db.GetCopy_ColInfo_Function("ordernum", "ordernum-isnull(outnum,0)", "=", ""));
                CopyCols.Add(Db.GetCopy_ColInfo_Function("outnum", "0", "=", ""));
                CopyCols.Add(Db.GetCopy_ColInfo("hdcodeb_id", "", "=", ""));
                // Uses the same > 0 filter as the earlier check, so fully shipped lines are not
                // copied.
                copytemp = Db.GetTableSql("so_order_b", " and ordercode='" + ToSqlLiteral(orderCode) + "' and ordernum-isnull(outnum,0)>0 ", "", CopyCols);
                tempList_copy.Add(copytemp);
                // Element 0 of the copy result is a status. On "0", the remaining elements are SQL
                // statements appended to the batch; otherwise the copy result goes back to the
                // caller unchanged.
                string[] temp_copyResult = Db.CopyTable_Mul(tempList_copy, operatorCode, DBNo, false);
                if (temp_copyResult[0] == "0")
                {
                    for (int i = 1; i < temp_copyResult.Length; i++)
                    {
                        ALLReEx_SoOrder_SQL.Add(temp_copyResult[i]);
                    }
                }
                else
                {
                    return temp_copyResult;
                }
                #endregion

                #region 更新单据再次发货标志
                // Setting IsReFlag 'Y' in the same batch is what makes the first guard reject a
                // second push of this order.
                sSql = "update so_order_h set IsReFlag='Y' where ordercode='" + ToSqlLiteral(orderCode) + "'";
                ALLReEx_SoOrder_SQL.Add(sSql);
                //插入处理日志
                sSql = "insert into wh_SoOrder_PushLog(o_ordercode,y_ordercode,PushOrder,PushMan,PushDate,PushTime) values('" + ToSqlLiteral(Soordercode) + "','" + ToSqlLiteral(orderCode) + "','" + ToSqlLiteral(NewOrdercode) + "','" + ToSqlLiteral(operatorCode) + "',dbo.getdatetime('date'),dbo.getdatetime('time'))";
                ALLReEx_SoOrder_SQL.Add(sSql);
                #endregion

                #region 调用数据库操作，更新数据
                // The copy statements, the flag update and the push log go to ExecSQLS in that
                // order in a single call. On failure the detailed message is logged, and the
                // caller only sees a generic text.
                result = ExecSQLS(ALLReEx_SoOrder_SQL.ToArray(), DBNo);
                if (result[0] != "0")
                {
                    InLog("出库订单再次发货", "错误信息:" + result[1], operatorCode, DBNo);
                    result[1] = "操作失败";
                }
                #endregion
            }
            return result;
        }

        /// <summary>
        /// Moves stock out of a returns location in one step. Strategy 090 supplies the value held
        /// in isTHProxy, the source ERP warehouse must not be flagged 'N', and the destination
        /// mapping must exist. CheckInStock then validates the target before the move task is
        /// created. When the strategy lookup fails or yields an empty value, isTHProxy defaults to
        /// "1", the setting that forbids moving into a returns warehouse.
        /// </summary>
        [WebMethod]
        public string[] ConfirmMoveOne_TH(string warehouseCode, string storageCodeSour, string palletCodeSour,
            string storageCodeDesc, string palletCodeDesc, string storageTypeDesc,
            string package, string qualityDayNum, string erp_corpDesc, string invCode, string produceDate, string produceNum,
            string expiryDate, decimal num, string operatorCode, string DBNo, string Language, string erp_warehouseid,string producenum_in, string producenum_Pro, string producenum_supplier,string erp_warehouseid_up)
        {
            string[] result = new string[2];
            string sqlstr = string.Empty;
            //1、判断下架库位是否可用

            //2、校验上架库位能否进货

            //3、任务生成及直接下架


            string contastIsTH_Out = string.Empty;
            string contastIsTH_In = string.Empty;
            string isTHProxy = string.Empty;
            string[] strategyResult = GetSm_StrategyInfoNew_Only(warehouseCode, "090", DBNo, "zh_cn");
            if (strategyResult[0] != "0")
            {
                isTHProxy = "1";
            }
            else
            {
                isTHProxy = strategyResult[1] == string.Empty ? "1" : strategyResult[1];
            }
            // isnull maps a missing IsTH to 'N', so a source warehouse without the flag is refused
            // the same way as one marked 'N'.
            sqlstr = "select isnull(IsTH,'N') from bd_erpstoreinfo where erp_corp='" + ToSqlLiteral(erp_corpDesc) + "' and erp_warehouseid='" + ToSqlLiteral(erp_warehouseid) + "'";  //used
            string[,] thResult = _QueryData(sqlstr, DBNo);
            if (thResult[0, 0] == "0")
            {
                contastIsTH_Out = thResult[1, 0];
                if (contastIsTH_Out == "N")
                {
                    result[0] = "1";
                    result[1] = "非退货仓库位不可使用该功能";
                    return result;
                }
            }
            else if (thResult[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "下架库位未维护ERP仓库与WMS库区对应关系";
                return result;
            }
            else if (thResult[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "查询下架库位ERP库区对应信息出错";
                InLog("查询下架库位ERP库区对应信息出错", "错误信息:" + thResult[0, 1] + "\r\nsql语句:" + sqlstr, operatorCode, DBNo);
                return result;
            }
            // The destination ERP warehouse is checked under the same owner erp_corpDesc, so a
            // missing row means that owner has no mapping for it.
            sqlstr = "select isnull(IsTH,'N') from bd_erpstoreinfo where  erp_corp='"
                + ToSqlLiteral(erp_corpDesc) + "' and erp_warehouseid='" + ToSqlLiteral(erp_warehouseid_up) + "'";
            thResult = _QueryData(sqlstr, DBNo);
            if (thResult[0, 0] == "0")
            {
                contastIsTH_In = thResult[1, 0];
            }
            else if (thResult[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "上架库位与待移库商品货主没有对应关系，不能移库";
                return result;
            }
            else if (thResult[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "查询上架库位ERP库区对应信息出错";
                InLog("查询上架库位ERP库区对应信息出错", "错误信息:" + thResult[0, 1] + "\r\nsql语句:" + sqlstr, operatorCode, DBNo);
                return result;
            }
            // Example: destination IsTH 'Y' with isTHProxy "1" is refused. With any other strategy
            // value, the move may target a returns warehouse.
            if (contastIsTH_In == "Y")
            {
                if (isTHProxy == "1")
                {
                    result[0] = "1";
                    result[1] = "理货完成时商品不能上架在退货区库位，请更换非退货库位";
                    return result;
                }
            }
            // num is passed for both quantity arguments. Any non-zero result stops the method
            // before a task is created.
            result = CheckInStock(warehouseCode, erp_corpDesc, erp_warehouseid_up, storageCodeSour, storageCodeDesc, palletCodeDesc,
                    invCode, num, num, produceNum, expiryDate, "moveStock", DBNo, Language, producenum_in, producenum_Pro, producenum_supplier, "");
            if (result[0] != "0")
            {
                return result;
            }

            #region 立即移库
            //调用公共接口创建移库任务
            result = CreateMoveTask_ErpwarehouseID_TH(warehouseCode, erp_corpDesc,
                invCode, storageCodeSour, palletCodeSour,
                storageCodeDesc, palletCodeDesc, num, num,
                operatorCode, produceDate, expiryDate,
                produceNum, storageTypeDesc, package, qualityDayNum, DBNo, erp_warehouseid, producenum_in, producenum_Pro, producenum_supplier, erp_warehouseid_up);
            // The task call's result is returned unchanged whether it succeeds or fails, since
            // both branches end in the same return.
            if (result[0] != "0")
            {
                return result;
            }
            #endregion

            return result;
        }

        /// <summary>
        /// Delegates with every argument unchanged to create_movetask in HZ.移库 and returns its
        /// array as is. ConfirmMoveOne_TH calls it with num as both tasknum and realnum.
        /// </summary>
        [WebMethod]
        public string[] CreateMoveTask_ErpwarehouseID_TH(string warehouseCode, string ownerCode, string invCode,string ystoragecode, string ypalletcode,string nstoragecode, string npalletcode,
                                                    decimal tasknum, decimal realnum, string makercode, string produceDate, string expiryDate, string produceNum, string nstorecodeType, string package, string qualityDayNum, string DBNo, string erp_warehouseid, string producenum_in, string producenum_Pro, string producenum_supplier, string erp_warehouseid_up)
        {
            return new HZ.移库.create_movetask().CreateMoveTask_ErpwarehouseID_TH(warehouseCode, ownerCode, invCode, ystoragecode, ypalletcode, nstoragecode, npalletcode, tasknum, realnum, makercode, produceDate, expiryDate, produceNum, nstorecodeType, package, qualityDayNum, DBNo, erp_warehouseid, producenum_in, producenum_Pro, producenum_supplier, erp_warehouseid_up);
        }

        /// <summary>
        /// Confirms that a location holds stock and lies in a returns area. The owner of one stock
        /// row on storagecode is read first. Then bd_erpstoretoarea must map that owner and the
        /// location's area to an ERP warehouse for which dbo.getIsTH gives 'Y'. On success
        /// result[1] carries the owner code, not a message.
        /// </summary>
        public string[] CheckStorageCode_TH(string warehousecode, string storagecode, string userID, string DBNo)
        {
            string[] result = new string[2];
            string sSql = string.Empty;
            string ownercode = string.Empty;
            // top 1 with no order by reads one owner. When several owners have stock on the
            // location, the query does not fix which one is used.
            sSql = "select top 1 ownercode from wh_stock where storagecode='" + ToSqlLiteral(storagecode) + "'"; //已使用
            string[,] scstorage = _QueryData(sSql, DBNo);
            if (scstorage[0, 0] == "0")
            {
                ownercode = scstorage[1, 0];
            }
            else if (scstorage[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "该库位没有库存";
                return result;
            }
            else
            {
                result[0] = "-1";
                result[1] = "检测库位失败";
                InLog("退货理货检测库存失败", "错误信息：" + scstorage[0, 1] + "\r\nsql语句:" + sSql, userID, DBNo);
                return result;
            }
            // The subquery resolves the location's areacode. If storagecode is absent from
            // bd_storageinfo, it yields null, no row matches, and the location is reported as not
            // a returns location.
            sSql = "select erp_warehouseid from bd_erpstoretoarea where erp_corp='" + ToSqlLiteral(ownercode) + "' and areacode=(select areacode from bd_storageinfo where storagecode='" + ToSqlLiteral(storagecode) + "') and dbo.getIsTH(erp_corp,erp_warehouseid)='Y'";    //used
            scstorage = _QueryData(sSql, DBNo);
            if (scstorage[0, 0] == "0")
            {
                result[0] = "0";
                result[1] = ownercode;
            }
            else if (scstorage[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "该库位不是退货仓库位!";
                return result;
            }
            else
            {
                result[0] = "-1";
                result[1] = "检测库位是否是退货区库位失败";
                InLog("退货理货检测库存失败", "错误信息：" + scstorage[0, 1] + "\r\nsql语句:" + sSql, userID, DBNo);
                return result;
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. A'B becomes
        /// A''B. Null comes back as null, and concatenating it into the SQL text gives an empty
        /// literal ''.
        /// </summary>
        private static string ToSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
