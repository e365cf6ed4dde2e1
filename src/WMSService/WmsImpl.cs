/*
 * Exposes receipt, outbound task, stock move, stock check and picking operations as ASMX web
 * methods on a partial WmsImpl web service. Nearly every method creates a new helper object
 * (ReceiptFunction, ExTaskFunction, StockFunction, CheckTaskFunction, PickFunction or a rollback
 * or check-task class). It passes the arguments through unchanged and returns the helper's result,
 * so this layer keeps no state between requests. When a helper returns a list of arrays,
 * StringArrayToArray turns it into a jagged string[][] for the response. Three methods query the
 * database themselves: two return one storage location or one item as JSON, and importStock
 * rebuilds a location's check-voucher rows from current stock.
 */
using DevComponents.DotNetBar.Controls;
using NPOI.SS.Formula.Functions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Timers;
using System.Web;
using System.Web.Services;
using System.Web.UI.WebControls;
using WmsTools;
using WMSService.HZ.出库.RF;
using WMSService.RF;
using WmsTools.OrderStatus; 
using RF.ReceiptStorage;

namespace WMSService 
{
    public partial class WmsImpl : System.Web.Services.WebService
    {
        [WebMethod]
        public string[] DeleteReceipt_One(string warehouseCode, string operatorCode, string id, string DBNo)
        {
            // A new ReceiptFunction is built for this single call and then dropped; every receipt
            // method here does the same, so no helper instance carries data from one request to
            // the next.
            ReceiptFunction c = new ReceiptFunction();
            // The helper's string array is returned unchanged; this method adds no checks or error
            // handling, so codes and messages come entirely from ReceiptFunction.
            return c.DeleteReceipt_One(warehouseCode, operatorCode, id, DBNo);
        }
        /// <summary>
        /// Forwards the pallet code to ReceiptFunction.ReleasePalletCode; unlike the other receipt
        /// calls it takes no operator code, so nothing here records who released it.
        /// </summary>
        [WebMethod]
        public string[] ReleasePalletCode(string warehouseCode, string palletCode, string DBNo)
        {
            ReceiptFunction c = new ReceiptFunction();
            return c.ReleasePalletCode(warehouseCode, palletCode, DBNo);
        }
        /// <summary>
        /// All 28 parameters are strings, including quantities such as num, overchargeNum and
        /// orderNum, and none is parsed or checked here before the call.
        /// </summary>
        [WebMethod]
        public string[] CommitReceipt(string warehouseCode, string storageCode, string receiptType, string mergeCode, string invCode, string produceDate, string produceNum, string expiryDate, string orderType, string cl057, string num, string customerCode, string overchargeNum, string orderNum, string erp_Corp, string erp_warehouseId, string barCode, string operatorCode, string ID, string package, string qualityDayNum, string DBNo, string Language, string producenum_in, string producenum_pro, string producenum_sp, string data, string data_names)
        {
            ReceiptFunction c = new ReceiptFunction();
            // The arguments must stay in the helper's exact order: because they are all strings, a
            // swapped pair would still compile and would only show up as wrong data.
            return c.CommitReceipt(warehouseCode, storageCode, receiptType, mergeCode, invCode, produceDate, produceNum, expiryDate, orderType, cl057, num, customerCode, overchargeNum, orderNum, erp_Corp, erp_warehouseId, barCode, operatorCode, ID, package, qualityDayNum, DBNo, Language, producenum_in, producenum_pro, producenum_sp, data, data_names);
        }

        /// <summary>
        /// ConfirmReceipt and ConfirmReceiptTask take the same four parameters and differ only in
        /// which ReceiptFunction method receives them.
        /// </summary>
        [WebMethod]
        public string[] ConfirmReceipt(string warehouseCode, string mergeCode, string operatorCode, string DBNo)
        {
            ReceiptFunction c = new ReceiptFunction();
            return c.ConfirmReceipt(warehouseCode, mergeCode, operatorCode, DBNo);
        }
        [WebMethod]
        public string[] ConfirmReceiptTask(string warehouseCode, string mergeCode, string operatorCode, string DBNo)
        {
            ReceiptFunction c = new ReceiptFunction();
            return c.ConfirmReceiptTask(warehouseCode, mergeCode, operatorCode, DBNo);
        }
        /// <summary>
        /// The json text is forwarded as is; it is not deserialized or validated before
        /// ReceiptFunction.ConfirmDifference gets it.
        /// </summary>
        [WebMethod]
        public string[] ConfirmDifference(string warehouseCode, string mergeCode, string json, string operatorCode, string DBNo)
        {
            ReceiptFunction c = new ReceiptFunction();
            return c.ConfirmDifference(warehouseCode, mergeCode, json, operatorCode, DBNo);
        }
        /// <summary>
        /// operatorcode is passed on in the same position as operatorCode in the other receipt
        /// calls, despite the lower-case name.
        /// </summary>
        [WebMethod]
        public string[] AddMergecode(string warehouseCode, string orderCode, string orderType, string mergeCode, string operatorcode, string DBNo)
        {
            ReceiptFunction c = new ReceiptFunction();
            return c.AddMergecode(warehouseCode, orderCode, orderType, mergeCode, operatorcode, DBNo);
        }

        /// <summary>
        /// Unlike the single-array receipt calls, the helper's result is reshaped by
        /// StringArrayToArray, so the response is a jagged string array.
        /// </summary>
        [WebMethod]
        public string[][] GetOrderDifferenceInfo(string warehouseCode, string mergeCode, string DBNo)
        {
            ReceiptFunction c = new ReceiptFunction();
            return StringArrayToArray(c.GetOrderDifferenceInfo(warehouseCode, mergeCode, DBNo));
        }
        [WebMethod]
        public string[] getInStockInvcodeInfo(string warehouseCode, string barcode, string palletCode, string DBNo)
        {
            ReceiptFunction c = new ReceiptFunction();
            return c.getInStockInvcodeInfo(warehouseCode, barcode, palletCode, DBNo);
        }
        /// <summary>
        /// Takes the same inputs as getInStockInvcodeInfo plus an ID, and calls a different
        /// ReceiptFunction method.
        /// </summary>
        [WebMethod]
        public string[] GetInStockInvInfo(string warehouseCode, string barcode, string palletCode, string ID, string DBNo)
        {
            ReceiptFunction c = new ReceiptFunction();
            return c.GetInStockInvInfo(warehouseCode, barcode, palletCode, ID, DBNo);
        }
        [WebMethod]
        public string[] getStorageType(string warehouseCode, string storageCode, string DBNo)
        {
            ReceiptFunction c = new ReceiptFunction();
            return c.getStorageType(warehouseCode, storageCode, DBNo);
        }
        /// <summary>
        /// orderNum and num are typed decimal here, so the web service layer must convert them from
        /// the request; a value that is not a number fails before ReceiptFunction is reached.
        /// </summary>
        [WebMethod]
        public string[] commitInstock(string warehouseCode, string erp_Corp, string erp_warehouseId, string oldStorageCode, string newStorageCode, string palletCode, string invCode, string package, decimal orderNum, decimal num, string produceDate, string produceNum, string expiryDate, string receiptType, string id, string operatorCode, string DBNo, string Language, string producenum_in, string producenum_Pro, string producenum_supplier)
        {
            ReceiptFunction c = new ReceiptFunction();
            // The 21 arguments go through in declaration order; producenum_Pro and
            // producenum_supplier fill the helper's production-number slots.
            return c.commitInstock(warehouseCode, erp_Corp, erp_warehouseId, oldStorageCode, newStorageCode, palletCode, invCode, package, orderNum, num, produceDate, produceNum, expiryDate, receiptType, id, operatorCode, DBNo, Language, producenum_in, producenum_Pro, producenum_supplier);
        }
        
        #region 出库任务
        /// <summary>
        /// Each outbound task method creates its own ExTaskFunction, using the fully qualified
        /// WMSService.RF name.
        /// </summary>
        [WebMethod]
        public string[] GetUnConfirmTask(string warehouseCode,  string operatorCode, string DBNo)
        {
            WMSService.RF.ExTaskFunction c = new WMSService.RF.ExTaskFunction();
            return c.GetUnConfirmTask(warehouseCode, operatorCode, DBNo);
        }
        /// <summary>
        /// GetOccupyTask and GetExNewTask take the same fifteen parameters in the same order and
        /// differ only in which ExTaskFunction method they call; both results pass through
        /// StringArrayToArray.
        /// </summary>
        [WebMethod]
        public String[][] GetOccupyTask(string warehouseCode, string orderCode, string cl054, string cl034, string areaCode, string orderType, string platCode, string clflag, string isurgent, string toolCode, string custCode, string shopID, string carCode, string operatorCode, string DBNo)
        {
            WMSService.RF.ExTaskFunction c = new WMSService.RF.ExTaskFunction();
            return StringArrayToArray(c.GetOccupyTask(warehouseCode, orderCode, cl054, cl034, areaCode, orderType, platCode, clflag,isurgent,toolCode,custCode,shopID,carCode, operatorCode, DBNo));
        }
        [WebMethod]
        public String[][] GetExNewTask(string warehouseCode, string orderCode, string cl054, string cl034, string areaCode, string orderType, string platCode, string clflag, string isurgent, string toolCode, string custCode, string shopID, string carCode, string operatorCode, string DBNo)
        {
            WMSService.RF.ExTaskFunction c = new WMSService.RF.ExTaskFunction();
            return StringArrayToArray(c.GetExNewTask(warehouseCode, orderCode, cl054, cl034, areaCode, orderType, platCode, clflag,isurgent,toolCode,custCode,shopID,carCode, operatorCode, DBNo));
        }
        /// <summary>
        /// GetExOrderType, GetToolType and GetPlatCode take only the warehouse and DBNo and return
        /// jagged arrays built by StringArrayToArray.
        /// </summary>
        [WebMethod]
        public String[][] GetExOrderType(string warehouseCode, string DBNo)
        {
            WMSService.RF.ExTaskFunction c = new WMSService.RF.ExTaskFunction();
            return StringArrayToArray(c.GetExOrderType(warehouseCode, DBNo));
        }
        [WebMethod]
        public String[][] GetToolType(string warehouseCode, string DBNo)
        {
            WMSService.RF.ExTaskFunction c = new WMSService.RF.ExTaskFunction();
            return StringArrayToArray(c.GetToolType(warehouseCode, DBNo));
        }
        [WebMethod]
        public String[][] GetPlatCode(string warehouseCode, string DBNo)
        {
            WMSService.RF.ExTaskFunction c = new WMSService.RF.ExTaskFunction();
            return StringArrayToArray(c.GetPlatCode(warehouseCode, DBNo));
        }
        /// <summary>
        /// ReleaseTask and OccupyTask both take the task group number; OccupyTask also takes
        /// pickcode, placed before the operator code.
        /// </summary>
        [WebMethod]
        public string[] ReleaseTask(string warehouseCode, string groupNo, string operatorCode, string DBNo)
        {
            WMSService.RF.ExTaskFunction c = new WMSService.RF.ExTaskFunction();
            return c.ReleaseTask(warehouseCode, groupNo, operatorCode, DBNo);
        }
        [WebMethod]
        public string[] OccupyTask(string warehouseCode, string groupno, string pickcode, string operatorCode, string DBNo)
        {
            WMSService.RF.ExTaskFunction c = new WMSService.RF.ExTaskFunction();
            return c.OccupyTask(warehouseCode, groupno, pickcode, operatorCode, DBNo);
        }
        /// <summary>
        /// Passes both the pallet code and a row id to ExTaskFunction, along with the group number.
        /// </summary>
        [WebMethod]
        public string[] CheckPickPalletcodeStatus(string warehouseCode, string groupNo, string palletCode, string id, string DBNo)
        {
            WMSService.RF.ExTaskFunction c = new WMSService.RF.ExTaskFunction();
            return c.CheckPickPalletcodeStatus(warehouseCode, groupNo, palletCode, id, DBNo);
        }
        [WebMethod]
        public string[] GetPickInvcodeInfo(string warehouseCode, string barcode, string groupNo, string DBNo)
        {
            WMSService.RF.ExTaskFunction c = new WMSService.RF.ExTaskFunction();
            return c.GetPickInvcodeInfo(warehouseCode, barcode, groupNo, DBNo);
        }
        /// <summary>
        /// The uppercase ID parameter is forwarded in the third position, after groupNo.
        /// </summary>
        [WebMethod]
        public string[] GetTaskInfo_ZG(string warehouseCode, string groupNo, string ID, string DBNo)
        {
            WMSService.RF.ExTaskFunction c = new WMSService.RF.ExTaskFunction();
            return c.GetTaskInfo_ZG(warehouseCode, groupNo, ID, DBNo);
        }
        /// <summary>
        /// GetReviewInvcodeInfo looks up by pallet and barcode; the _Order variant below takes
        /// owner and order codes instead of a pallet.
        /// </summary>
        [WebMethod]
        public string[] GetReviewInvcodeInfo(string warehouseCode, string palletcode, string barCode, string groupNo, string DBNo)
        {
            WMSService.RF.ExTaskFunction c = new WMSService.RF.ExTaskFunction();
            return c.GetReviewInvcodeInfo(warehouseCode, palletcode, barCode, groupNo, DBNo);
        }
        [WebMethod]
        public string[] GetReviewInvcodeInfo_Order(string warehouseCode, string ownerCode, string orderCode, string barCode, string groupNo, string DBNo)
        {
            WMSService.RF.ExTaskFunction c = new WMSService.RF.ExTaskFunction();
            return c.GetReviewInvcodeInfo_Order(warehouseCode, ownerCode, orderCode, barCode, groupNo, DBNo);
        }
        [WebMethod]
        public string[] GetReviewInfo_ZG(string warehouseCode, string palletCode, string invcode, string groupNo, string DBNo)
        {
            WMSService.RF.ExTaskFunction c = new WMSService.RF.ExTaskFunction();
            return c.GetReviewInfo_ZG(warehouseCode, palletCode, invcode, groupNo, DBNo);
        }
        /// <summary>
        /// This call takes eight string parameters, expiry date and production number among them,
        /// and passes them all in declaration order.
        /// </summary>
        [WebMethod]
        public string[] GetReviewInfo_Order_ZG(string warehouseCode, string orderCode, string invcode, string expiryDate, string produceNum, string ID, string groupNo, string DBNo)
        {
            WMSService.RF.ExTaskFunction c = new WMSService.RF.ExTaskFunction();
            return c.GetReviewInfo_Order_ZG(warehouseCode, orderCode, invcode, expiryDate, produceNum, ID, groupNo, DBNo);
        }
        /// <summary>
        /// fhnum is a string here; any conversion to a quantity is left to
        /// ExTaskFunction.CommitReview.
        /// </summary>
        [WebMethod]
        public string[] CommitReview(string warehouseCode, string groupNo, string id, string fhnum, string operatorCode, string DBNo)
        {
            WMSService.RF.ExTaskFunction c = new WMSService.RF.ExTaskFunction();
            return c.CommitReview(warehouseCode, groupNo, id, fhnum, operatorCode, DBNo);
        }
        #endregion
        #region 移库
        /// <summary>
        /// 获取移库任务
        /// </summary>
        [WebMethod]
        public string[] GetOccupyTaskInfo(string warehouseCode, string areaCode, string groupno, string billType, string operatorCode, string DBNo)
        {
            // Each stock move method creates its own StockFunction and returns its string array
            // unchanged.
            StockFunction c = new StockFunction();
            return c.GetOccupyTaskInfo(warehouseCode, areaCode, groupno, billType, operatorCode, DBNo);
        }
        
        /// <summary>
        /// 获取条码信息
        /// </summary>
        [WebMethod]
        public string[] GetMoveInvcodeInfo(string warehouseCode, string id, string barCode, string DBNo)
        {
            StockFunction c = new StockFunction();
            return c.GetMoveInvcodeInfo(warehouseCode, id, barCode, DBNo);
        }
        /// <summary>
        /// 检查移库目标托盘
        /// </summary>
        [WebMethod]
        public string[] CheckMoveDownPalletCode(string warehouseCode, string groupno, string palletCode, string DBNo)
        {
            StockFunction c = new StockFunction();
            // groupno and palletCode are forwarded in that order, after the warehouse code.
            return c.CheckMoveDownPalletCode(warehouseCode, groupno, palletCode, DBNo);
        }

        /// <summary>
        /// 确认移库
        /// </summary>
        [WebMethod]
        public string[] ConfirmMoveDown(string warehouseCode, string id, string palletCode, string palletCodeCheck, string stockId, decimal taskNum, decimal num, string operatorCode, string DBNo)
        {
            // taskNum and num are decimals that the service layer converts from the request; both
            // go to StockFunction.ConfirmMoveDown with the pallet and the check pallet code.
            StockFunction c = new StockFunction();
            return c.ConfirmMoveDown(warehouseCode, id, palletCode, palletCodeCheck, stockId, taskNum, num, operatorCode, DBNo);
        }


        /// <summary>
        /// 获取移库上架任务
        /// </summary>
        [WebMethod]
        public string[] GetOccupyTaskInfo_tj(string warehouseCode, string areaCode, string billType, string groupno, string operatorCode, string DBNo)
        {
            // billType comes before groupno here, the reverse of GetOccupyTaskInfo, so callers
            // must follow this signature and not the other one.
            StockFunction c = new StockFunction();
            return c.GetOccupyTaskInfo_tj(warehouseCode, areaCode, billType, groupno, operatorCode, DBNo);
        }
        /// <summary>
        /// 获取上架变更操作明细信息
        /// </summary>
        [WebMethod]
        public string[] GetMoveTaskUpInfo(string warehouseCode, string tpalletcode, string billType, string operatorCode, string DBNo)
        {
            StockFunction c = new StockFunction();
            // The pallet argument is named tpalletcode and is passed in second position, as
            // palletCode is elsewhere.
            return c.GetMoveTaskUpInfo(warehouseCode, tpalletcode, billType, operatorCode, DBNo);
        }
        /// <summary>
        /// 获取移库上架条码信息
        /// </summary>
        [WebMethod]
        public string[] GetMoveUpInvcodeInfo(string warehouseCode, string palletCode, string barCode, string DBNo)
        {
            StockFunction c = new StockFunction();
            return c.GetMoveUpInvcodeInfo(warehouseCode, palletCode, barCode, DBNo);
        }
        /// <summary>
        /// 获取批次上架任务
        /// </summary>
        [WebMethod]
        public string[] getMoveTaskUp(string warehouseCode, string palletCode, string invCode, string billType, string operatorCode, bool isOnly, string DBNo)
        {
            // isOnly is a bool, so a caller must send a value the service layer can read as true
            // or false.
            StockFunction c = new StockFunction();
            return c.getMoveTaskUp(warehouseCode, palletCode, invCode, billType, operatorCode, isOnly, DBNo);
        }
        /// <summary>
        /// 确认移库上架
        /// </summary>
        [WebMethod]
        public string[] ConfirmMoveUp(string warehouseCode, string palletCode, string storageCode, string id, string produceDate, string expiryDate, string produceNum, string storageType, string invCode, string package, string qualityDayNum, decimal taskNum, decimal num, string operatorCode, string DBNo, string producenum_in, string producenum_pro, string producenum_supplier, string erp_warehouseid, string palletCode_tmp)
        {
            StockFunction c = new StockFunction();
            // The 20 arguments follow declaration order; palletCode_tmp is the last one and goes
            // in after erp_warehouseid.
            return c.ConfirmMoveUp(warehouseCode, palletCode, storageCode, id, produceDate, expiryDate, produceNum, storageType, invCode, package, qualityDayNum, taskNum, num, operatorCode, DBNo, producenum_in, producenum_pro, producenum_supplier, erp_warehouseid, palletCode_tmp);
        }

        /// <summary>
        /// 获取储位信息
        /// </summary>
        public string[] GetStorageCodeProperties(string warehouseCode, string storageCode, string DBNo)
        {
            // Slot 0 holds a status code and slot 1 holds either an error message or the JSON
            // rows. This method has no WebMethod attribute, so it can be called from code but is
            // not offered as a web operation.
            string[] result = new string[2];

            // The query reads one warehouse and storage code pair. Each value placed inside a
            // quoted SQL literal first goes through EscapeSqlText.
            string sql = @" select warehousecode,ownercode,storagecode,storagename,storagetype,picktype,bindtype,bindcode,freezestatus,freezetype,freezeoperator,freezetime, storagetype_cc,ispiece,areacode,lenth,width,heigth,replenishstatus,abcdefinition,emreplenishstatus,palletnum,goodsnum,uporder,toolcode,outtype, DPScode,addman,addtime,modifyman,modifytime from BD_STORAGEINFO  Where warehousecode = '" + EscapeSqlText(warehouseCode) + "' and storagecode = '" + EscapeSqlText(storageCode) + "'";
            // QueryDataList returns dictionaries whose first entry is a status record, not a data
            // row; both checks below depend on that layout.
            List<Dictionary<string, Object>> listDic = QueryDataList(sql, DBNo);

            // If the status record is the only entry, its errNo and errMsg are read through
            // pf.GetDictionaryValue and returned as the result.
            if (listDic.Count == 1)
            {
                result[0] = pf.GetDictionaryValue(listDic[0], "errNo");
                result[1] = pf.GetDictionaryValue(listDic[0], "errMsg");
                return result;
            }
            else
            {
                // Otherwise the status record is removed and the remaining rows are serialized.
                // For example, three entries give code "0" and a JSON array of two row objects.
                listDic.RemoveAt(0); //去掉头上的那一个来计数
                result[0] = "0";
                result[1] = JsonConvert.SerializeObject(listDic);
                return result;
            }
        }

        /// <summary>
        /// 移库-拆分条码信息
        /// </summary>
        [WebMethod]
        public string[] GetMoveOneInvcodeInfo(string warehouseCode, string palletCode, string storageCode, string barCode, string DBNo)
        {
            // Forwards pallet, storage location and barcode, in that order, to
            // StockFunction.GetMoveOneInvcodeInfo.
            StockFunction c = new StockFunction();
            return c.GetMoveOneInvcodeInfo(warehouseCode, palletCode, storageCode,barCode, DBNo);
        }

        /// <summary>
        /// 获取商品信息
        /// </summary>
        [WebMethod]
        public string[] GetInventoryInfos(string warehouseCode, string invCode, string DBNo)
        {
            // Returns the same two-slot shape as GetStorageCodeProperties: a code, then either an
            // error message or JSON.
            string[] result = new string[2];

            List<Dictionary<string, Object>> listDic = new List<Dictionary<string, Object>>();
            // Joins BD_INVENTORYINFO and bd_inventory_property on invcode for one item code and
            // one warehouse. Prices, sizes, weight, package and tax rate are cast to float so they
            // serialize as JSON numbers, and ispiece becomes 0 when it is null.
            string sql = " select a.invcode,a.bigcategory,a.midcategory,a.smallcategory,a.invshortname,a.invname,a.pym,a.unitcode,dbo.getunitname(unitcode) AS unitname,a.invspec,cast(a.rprice  as float) as rprice,cast(a.inprice as float) as inprice, a.createdate,cast(dbo.getpackage(a.invcode) as float) as package,cast(a.taxrate as float) as taxrate,a.receivedate,cast(a.lenth as float) as lenth,cast(a.width as float) as width,cast(a.height as float) as height,cast(a.weight as float) as weight,a.vdef1,a.vdef2,a.vdef3,a.vdef4,a.vdef5, b.ctrstatus,cast(b.qualitydaynum as int) qualitydaynum,a.ownercode,b.ctrdate,b.isproducenum_in,b.isproducenum_pro,b.isproducenum_supplier,isnull(b.ispiece,0) as ispiece from BD_INVENTORYINFO a,bd_inventory_property b  Where a.invcode=b.invcode and a.invcode = '" + EscapeSqlText(invCode) + "' and b.warehousecode='" + EscapeSqlText(warehouseCode) + "'";
            List<Dictionary<string, Object>> row = QueryDataList(sql, DBNo);

            // listDic is filled from a second run of the same query, and that list is the one
            // checked below.
            listDic = QueryDataList(sql, DBNo);
            // A single entry is the status record alone, so its errNo and errMsg are returned.
            if (listDic.Count == 1)
            {
                result[0] = pf.GetDictionaryValue(listDic[0], "errNo");
                result[1] = pf.GetDictionaryValue(listDic[0], "errMsg");
                return result;
            }
            else
            {
                // The status record is dropped before serializing. Normally one item property row
                // for that warehouse gives a one-element JSON array with code "0".
                listDic.RemoveAt(0); //去掉头上的那一个来计数
                result[0] = "0";
                result[1] = JsonConvert.SerializeObject(listDic);
                return result;
            }
        }

        /// <summary>
        /// 移库-拆分确认
        /// </summary>
        [WebMethod]
        public string[] ConfirmMoveOne(string warehouseCode, string storageCodeSour, string palletCodeSour, string storageCodeDesc, string palletCodeDesc, string storageTypeDesc,string package, string qualityDayNum, string erp_corpDesc,string invCode, string produceDate, string produceNum, string expiryDate, decimal num, string operatorCode, string DBNo, string Language, string erp_warehouseid, string producenum_in, string producenum_Pro, string producenum_supplier, string erp_warehouseid_up)
        {
            // Both erp_warehouseid and erp_warehouseid_up are forwarded, along with source and
            // destination storage and pallet codes, to StockFunction.ConfirmMoveOne.
            StockFunction c = new StockFunction();
            return c.ConfirmMoveOne(warehouseCode, storageCodeSour, palletCodeSour, storageCodeDesc, palletCodeDesc, storageTypeDesc, package, qualityDayNum, erp_corpDesc, invCode, produceDate, produceNum, expiryDate, num, operatorCode, DBNo, Language,erp_warehouseid, producenum_in, producenum_Pro, producenum_supplier, erp_warehouseid_up);
        }

        #endregion

        #region 盘点
        /// <summary>
        /// 盘点任务
        /// </summary>
        [WebMethod]
        public string[][] GetOccupyCheckTask(string warehouseCode, string areaCode, string toolCode, string orderDate, string operatorCode, string DBNo)
        {
            // Check tasks come back as a list of arrays from CheckTaskFunction and are reshaped by
            // StringArrayToArray.
            CheckTaskFunction c = new CheckTaskFunction();
            return StringArrayToArray(c.GetOccupyCheckTask(warehouseCode, areaCode, toolCode, orderDate, operatorCode, DBNo));
        }
        /// <summary>
        /// 盘点任务
        /// </summary>
        [WebMethod]
        public string[][] GetNewCheckTask(string warehouseCode, string areaCode, string toolCode, string orderDate, string operatorCode, string DBNo)
        {
            // Same filters as GetOccupyCheckTask (area, tool, order date, operator), but calls
            // GetNewCheckTask.
            CheckTaskFunction c = new CheckTaskFunction();
            return StringArrayToArray(c.GetNewCheckTask(warehouseCode, areaCode, toolCode, orderDate, operatorCode, DBNo));
        }


        /// <summary>
        /// This three-argument ConfirmCheckTask is a separate CheckTaskFunction overload from the
        /// 23-argument one that CommitCheckTask calls.
        /// </summary>
        [WebMethod]
        public string[] ConfirmCheckTask(string warehouseCode, string groupCode, string DBNo)
        {
            CheckTaskFunction c = new CheckTaskFunction();
            return c.ConfirmCheckTask(warehouseCode, groupCode, DBNo);
        }
        [WebMethod]
        public string[] ReleaseCheckTask(string warehouseCode, string groupCode, string DBNo)
        {
            CheckTaskFunction c = new CheckTaskFunction();
            return c.ReleaseCheckTask(warehouseCode, groupCode, DBNo);
        }
        /// <summary>
        /// Deletes one check item, named by order code and row id, through CheckTaskFunction.
        /// </summary>
        [WebMethod]
        public string[] DeleteCheckItem(string warehouseCode, string orderCode, string id, string DBNo)
        {
            CheckTaskFunction c = new CheckTaskFunction();
            return c.DeleteCheckItem(warehouseCode, orderCode, id, DBNo);
        }
        [WebMethod]
        public string[] GetCheckTaskDetail(string warehouseCode, string groupCode, string DBNo)
        {
            CheckTaskFunction c = new CheckTaskFunction();
            return c.GetCheckTaskDetail( warehouseCode, groupCode,  DBNo);
        }
        /// <summary>
        /// 获取盘点库存信息
        /// </summary>
        [WebMethod]
        public string[] LoadStockInfo(string warehouseCode,string groupCode,string storageCode,string DBNo)
        {
            CheckTaskFunction c = new CheckTaskFunction();
            // The check group and the storage location are both forwarded to narrow the stock
            // lookup.
            return c.LoadStockInfo(warehouseCode, groupCode,storageCode, DBNo);
        }

        [WebMethod]
        public string[] GetCheckTaskInvcodeInfo(string warehouseCode, string ownerCode, string barCode, string DBNo)
        {
            CheckTaskFunction c = new CheckTaskFunction();
            // The owner code goes along with the barcode, so the lookup can separate the same
            // barcode held by different owners.
            return c.GetCheckTaskInvcodeInfo(warehouseCode, ownerCode,barCode, DBNo);
        }

        [WebMethod]
        public string[] CommitCheckTask(string warehouseCode, string billType, string orderCode, string ownerCode, string replaceFlag
          , string storageCode, string storageType, string palletCode, string invCode, string produceDate, string produceNum, string expiryDate
          , decimal num, string areaCode, string toolCode, string invCodeReal, string operatorCode, string groupCode, string DBNo, string producenum_in, string producenum_Pro, string producenum_supplier, string erp_warehouseid)
        {
            // CommitCheckTask has no helper method of its own name; it calls the 23-argument
            // ConfirmCheckTask overload. Keep the argument order in step with that overload.
            CheckTaskFunction c = new CheckTaskFunction();
            return c.ConfirmCheckTask(warehouseCode, billType,orderCode,ownerCode, replaceFlag,storageCode, storageType, palletCode, invCode, produceDate, produceNum, expiryDate
           , num, areaCode,  toolCode,  invCodeReal, operatorCode, groupCode,  DBNo,  producenum_in,  producenum_Pro,  producenum_supplier, erp_warehouseid);
        }
        [WebMethod]
        public string[] CheckZero(string warehouseCode, string storageCode, string orderCode, string DBNo)
        {
            CheckTaskFunction c = new CheckTaskFunction();
            // Forwards storage location and check order code to CheckTaskFunction.CheckZero.
            return c.CheckZero(warehouseCode, storageCode, orderCode, DBNo);
        }
        [WebMethod]
        public string[] ConfirmCheckTaskFinal(string warehouseCode, string groupCode, string DBNo)
        {
            // ConfirmCheckTaskFinal works on a whole check group by groupCode, as ConfirmCheckTask
            // and ReleaseCheckTask do.
            CheckTaskFunction c = new CheckTaskFunction();
            return c.ConfirmCheckTaskFinal(warehouseCode, groupCode, DBNo);
        }


        [WebMethod]
        public string[] ReleaseCheckTaskIm(string warehouseCode, string storageCode,  string operatorCode, string DBNo)
        {
            // The Im release is keyed by storage code and operator, not by group code like
            // ReleaseCheckTask.
            CheckTaskFunction c = new CheckTaskFunction();
            return c.ReleaseCheckTaskIm(warehouseCode, storageCode, operatorCode, DBNo);
        }

        [WebMethod]
        public string[] ConfirmCheckTaskImFinal(string warehouseCode, string orderCode,string storageCode, string operatorCode, string DBNo)
        {
            // Needs both the check order code and the storage location, plus the operator.
            CheckTaskFunction c = new CheckTaskFunction();
            return c.ConfirmCheckTaskImFinal(warehouseCode, orderCode, storageCode, operatorCode, DBNo);
        }
        #endregion
        #region 入库一托一品
        /// <summary>
        /// RF确认入库
        /// </summary>
        [WebMethod]
        public string[] CommitReceiptOne(string warehouseCode, string palletCode
            , string receiptType, string mergeCode, string invCode, string produceDate
            , string produceNum, string expiryDate, string orderType, string cl057
            , int num, string customerCode, string overchargeNum, string orderNum, string erp_Corp
            , string erp_warehouseId, string barCode,string storageCode
            , string package, string qualityDayNum,string operatorCode, string DBNo, string Language, 
            string producenum_in, string producenum_Pro, string producenum_supplier)
        {
            // num is an int here, unlike the string quantity in CommitReceipt, so a fractional or
            // non-numeric value fails before ReceiptFunction is called.
            ReceiptFunction c = new ReceiptFunction();
            return c.CommitReceiptOne(warehouseCode, palletCode
            , receiptType, mergeCode, invCode, produceDate
            , produceNum, expiryDate, orderType, cl057
            , num, customerCode, overchargeNum, orderNum, erp_Corp
            , erp_warehouseId, barCode, storageCode
            , package, qualityDayNum, operatorCode, DBNo, Language, producenum_in, producenum_Pro, producenum_supplier);
        }

        [WebMethod]
        public string[] ConfirmReceiptOneTask(string warehouseCode, string mergeCode, string operatorCode, string DBNo)
        {
            ReceiptFunction c = new ReceiptFunction();
            // Uses the same four parameters as ConfirmReceiptTask, but the one-pallet-one-item
            // path calls ConfirmReceiptOneTask.
            return c.ConfirmReceiptOneTask(warehouseCode, mergeCode, operatorCode, DBNo);
        }
        [WebMethod]
        public string[] ConfirmDifferenceOne(string warehouseCode, string mergeCode, string json, string operatorCode, string DBNo)
        {
            // ConfirmDifferenceOne calls the same ReceiptFunction.ConfirmDifference as
            // ConfirmDifference, so both operations behave the same way.
            ReceiptFunction c = new ReceiptFunction();
            return c.ConfirmDifference(warehouseCode, mergeCode, json, operatorCode, DBNo);
        }
        #endregion

        /// <summary>
        /// 检验单导入库存
        ///   本方法将验库单数据全部导入，不管最近是否盘点
        /// </summary>
        [WebMethod]
        public string[] importStock(string warehouseCode, string orderCode, string storageCode,string operatorCode, string DBNo)
        {
            // result is replaced by ExecSQLS's return below; it is normalised only when that call
            // fails or throws.
            string[] result = new string[2];
            List<string> sqlList = new List<string>();
            string sql = string.Empty;
            //先删
            sql = "delete from WH_STOCK_CHECKVOUCH where  warehouseCode = '" + EscapeSqlText(warehouseCode) + "'  " +
                                            "and orderCode = '"+EscapeSqlText(orderCode)+"' and storagecode = '"+EscapeSqlText(storageCode)+"'";
            // The delete is queued ahead of the insert so that importing the same order and
            // location again replaces its voucher rows rather than adding a second copy.
            sqlList.Add(sql);
            //再增
            sql = " insert into WH_STOCK_CHECKVOUCH (warehousecode,ownercode,ordercode,dodate,areacode,storagecode,palletcode,BARCODE,INVCODE, " +
                    "producedate,expirydate,producenum,num,doman,dotime,status,producenum_in,producenum_Pro,producenum_supplier,erp_warehouseid) " +
                    " select warehousecode,ownercode,'" + EscapeSqlText(orderCode) + "',CONVERT(varchar(10),getdate(),23),areacode,storagecode, " +
                    "palletcode,'barCode',INVCODE,producedate,expirydate,producenum,num,'" + EscapeSqlText(operatorCode) + "',CONVERT(varchar(10),getdate(),108),'" + ClsStatus.CheckVouchStatus.unConfirm + "',producenum_in,producenum_Pro,producenum_supplier,erp_warehouseid " +
                    " from WH_STOCK  where warehouseCode = '" + EscapeSqlText(warehouseCode) + "' and storageCode = '" + EscapeSqlText(storageCode) + "' and num > 0 ";
            // Copies every WH_STOCK row for this warehouse and location with num > 0. Each copy is
            // stamped with the order code, today's date (CONVERT style 23) and time (style 108),
            // the operator and the unConfirm status. Rows with zero or negative quantity are left
            // out, so a location with no positive stock ends with no voucher rows.
            sqlList.Add(sql); 

            try
            {
                // Both statements are passed to ExecSQLS in one call, in the order they were
                // added.
                result = ExecSQLS(sqlList.ToArray(), DBNo);
                // Any non-zero code becomes "-1". The detailed message goes to InLog, and the
                // caller gets only the fixed failure text.
                if (result[0] != "0")
                {
                    result[0] = "-1";
                    InLog("导入库存失败", result[1], operatorCode, DBNo);
                    result[1] = "导入库存失败";
                }
            }
            catch (Exception ex)
            {
                // An exception gets the same "-1" and fixed text as a failed result, and its
                // message is logged with the operator code.
                result[0] = "-1";
                result[1] = "导入库存失败";
                InLog("导入库存失败", ex.Message, operatorCode, DBNo);
            }
            // On success this is ExecSQLS's own result, passed back unchanged.
            return result;
        }

        [WebMethod]
        public string[] InsertCheckTask(string warehouseCode, string storageCode, string operatorCode, string DBNo)
        {
            // Builds a create_checktask_im inline and forwards storage code and operator; there is
            // no local variable for the helper.
            return new WMSService.HZ.盘点.盘点任务汇总.create_checktask_im().InsertCheckTask(warehouseCode, storageCode, operatorCode, DBNo);
        }

        [WebMethod]
        public string[] SecPick_hz(string warehouseCode, string pickcode, string operatorCode, string DBNo)
        {
            PickFunction c = new PickFunction();
            // Forwards the pick code and operator to PickFunction.SecPick_hz.
            return c.SecPick_hz(warehouseCode, pickcode, operatorCode, DBNo);
        }

        [WebMethod]
        public string[] ConfirmPick_zg(string warehouseCode, string id, decimal taskNum, decimal num, string palletcode, string type, string operatorCode, string DBNo)
        {
            PickFunction c = new PickFunction();
            // Calls PickFunction.ConfirmPick; the _zg suffix is not part of the helper's method
            // name. taskNum and num are decimals, and type is passed as text.
            return c.ConfirmPick(warehouseCode, id, taskNum, num, palletcode, type, operatorCode, DBNo);
        }

        [WebMethod]
        public string[] gettaskinfo_zg(string warehouseCode, string groupNo, string DBNo)
        {
            PickFunction c = new PickFunction();
            // Calls PickFunction.gettaskinfo with the group number; unlike GetTaskInfo_ZG it sends
            // no row ID.
            return c.gettaskinfo(warehouseCode, groupNo, DBNo);
        }

        [WebMethod]
        public string[] ConfirmTask_zg(string warehouseCode, string groupNo, string DBNo)
        {
            PickFunction c = new PickFunction();
            // Calls PickFunction.ConfirmTask for one group number.
            return c.ConfirmTask(warehouseCode, groupNo, DBNo);
        }

        [WebMethod]
        public string[] DoPaper(string warehouseCode, string strinfo, string flag, string DBNo)
        {
            WMSService.HZ.出库.任务回滚.hz_RollbackTask c = new WMSService.HZ.出库.任务回滚.hz_RollbackTask();
            // strinfo and flag are passed as raw text to hz_RollbackTask.DoPaper; they are not
            // parsed here.
            return c.DoPaper(warehouseCode, strinfo, flag, DBNo);
        }

        [WebMethod]
        public string[] Bandpicker(string warehouseCode, string strinfo, string doman, string palletcode, string DBNo)
        {
            WMSService.HZ.出库.任务回滚.hz_RollbackTask c = new WMSService.HZ.出库.任务回滚.hz_RollbackTask();
            // Bandpicker uses a new hz_RollbackTask and passes strinfo, doman and the pallet code
            // in declaration order.
            return c.Bandpicker(warehouseCode, strinfo, doman, palletcode, DBNo);
        }

    }
}
