/*
 * Exposes warehouse operations as ASMX web methods, each a thin pass-through. Each method creates
 * a new worker object from the HZ, ActiveX.ABC or RF namespaces, forwards its arguments, and
 * returns that worker's string array to the caller unchanged. The methods in this file keep no
 * fields and share nothing between requests, so any order needed between calls is not enforced
 * here. DBNo is forwarded on every call, and many calls also forward Language; this class reads
 * neither. No method catches exceptions, so a worker failure reaches the client as a SOAP fault
 * from the ASMX runtime rather than as a returned array.
 */
using System;
using System.Web;
using System.Web.Services;

namespace WMSService
{
    /// <summary>
    /// WmsImpl 的摘要说明
    /// </summary>
    public partial class WmsImpl : System.Web.Services.WebService
    {


        /// <summary>
        /// Create_PickTaskall, Create_OrderPool and Create_PickTaskNew take the same eighteen
        /// leading parameters in the same order. Each hands them by position to a different class
        /// in HZ.出库.任务汇总, and the last two add one trailing argument each (Cancelhdcode, IsForce).
        /// Because forwarding is positional, adding or reordering a parameter here needs the same
        /// change in the worker's DoHZ. SOAP clients bind by parameter name, so renaming a
        /// parameter breaks existing callers.
        /// </summary>
        [WebMethod]
        public string[] Create_PickTaskall(string p_warehousecode, string p_ownercode, string p_custcode, string p_groupcode, string p_ordercode,
                                                                    string p_orderdate, string p_prearrivaldate, string p_billtype, string p_weekday, string p_isurgent, string p_sqlwhere, string p_strtype, string p_strinfo,
            string p_hztype, string p_rehztype, String DBNo, String Language, string UserID)
        {

            string[] resultStr = new string[2];
            // A new worker is built for each request, so nothing from an earlier request is
            // carried into this one through this instance.
            var Hz = new HZ.出库.任务汇总.create_picktask_all();
            resultStr = Hz.DoHZ(p_warehousecode, p_ownercode, p_custcode, p_groupcode, p_ordercode,
             p_orderdate, p_prearrivaldate, p_billtype, p_weekday, p_isurgent, p_sqlwhere, p_strtype,
            p_strinfo, p_hztype, p_rehztype, DBNo, Language, UserID);
            // The worker's array is returned as is; its length and contents are not checked here,
            // so what each position means is defined by create_picktask_all.
            return resultStr;

        }

        [WebMethod]
        public string[] Create_OrderPool(string p_warehousecode, string p_ownercode, string p_custcode, string p_groupcode, string p_ordercode,
                                                                    string p_orderdate, string p_prearrivaldate, string p_billtype, string p_weekday, string p_isurgent, string p_sqlwhere, string p_strtype, string p_strinfo,
            string p_hztype, string p_rehztype, String DBNo, String Language, string userID, string Cancelhdcode)
        {

            string[] resultStr = new string[2];
            // Cancelhdcode is the only argument Create_OrderPool adds over Create_PickTaskall, and
            // it is passed last.
            var Hz = new HZ.出库.任务汇总.create_orderpool();
            resultStr = Hz.DoHZ(p_warehousecode, p_ownercode, p_custcode, p_groupcode, p_ordercode,
             p_orderdate, p_prearrivaldate, p_billtype, p_weekday, p_isurgent, p_sqlwhere, p_strtype,
            p_strinfo, p_hztype, p_rehztype, DBNo, Language, userID, Cancelhdcode);
            return resultStr;

        }

        [WebMethod]
        public string[] Create_PickTaskNew(string p_warehousecode, string p_ownercode, string p_custcode, string p_groupcode, string p_ordercode,
                                                                    string p_orderdate, string p_prearrivaldate, string p_billtype, string p_weekday, string p_isurgent, string p_sqlwhere, string p_strtype, string p_strinfo,
            string p_hztype, string p_rehztype, String DBNo, String Language, string UserID, string IsForce)
        {

            string[] resultStr = new string[2];
            // IsForce stays a string here and is not parsed into a flag before it reaches
            // create_picktask_new.
            var Hz = new HZ.出库.任务汇总.create_picktask_new();
            resultStr = Hz.DoHZ(p_warehousecode, p_ownercode, p_custcode, p_groupcode, p_ordercode,
             p_orderdate, p_prearrivaldate, p_billtype, p_weekday, p_isurgent, p_sqlwhere, p_strtype,
            p_strinfo, p_hztype, p_rehztype, DBNo, Language, UserID, IsForce);
            return resultStr;

        }

        /// <summary>
        /// Start_PickTask and Start_PickTask_BZ have identical signatures and differ only in which
        /// worker class from HZ.出库.任务启动 they build. p_count is an int and p_maxqty a decimal, so
        /// the ASMX runtime converts them from the request. A value that is not a number is
        /// rejected before this body runs.
        /// </summary>
        [WebMethod]
        public string[] Start_PickTask(string p_warehousecode, string p_ownercode, string p_sqlwhere, string p_strtype, string p_strinfo, int p_count,
      string p_pno, string p_picktype, string p_dpstype, decimal p_maxqty, String DBNo, String Language)
        {

            string[] resultStr = new string[2];
            var Hz = new HZ.出库.任务启动.start_picktask();
            resultStr = Hz.DoHZ(p_warehousecode, p_ownercode, p_sqlwhere, p_strtype, p_strinfo, p_count, p_pno, p_picktype, p_dpstype, p_maxqty, DBNo, Language);
            return resultStr;

        }

        /// <summary>
        /// 出库任务回滚
        /// </summary>
        [WebMethod]
        public string[] Hz_Rollback(string p_warehousecode, string p_strtype, String flag, String DBNo, String Language, string UserID)
        {

            // Hz_Rollback forwards flag and p_strtype untouched; what they select is left to
            // hz_RollbackTask.
            string[] resultStr = new string[2];
            var Hz = new HZ.出库.任务回滚.hz_RollbackTask();
            resultStr = Hz.DoHZ(p_warehousecode, p_strtype, flag, DBNo, Language, UserID);
            return resultStr;

        }

        /// <summary>
        /// 入库单生成
        /// </summary>
        [WebMethod]
        public string[] generation_po_final(string warehouseCode, string ownerCode, string DBNo)
        {
            // generation_po_final forwards no Language argument, only warehouse, owner and DBNo,
            // and returns the worker's array directly.
            var Hz = new HZ.入库单生成.generation_po_final();
            return Hz.DoHZ(warehouseCode, ownerCode, DBNo);
        }

        /// <summary>
        /// 应用某一商品的ABC定义
        /// </summary>
        [WebMethod]
        public string[] Apply_ABC_One(string warehousecode, string invcode, string DoMan, string DBNo)
        {
            // Apply_ABC_One and Apply_ABC_ALL both build an ActiveX.ABC.Apply_Property. The ALL
            // variant takes no invcode, only warehousecode, and DoMan is forwarded as given in
            // both.
            var Hz = new ActiveX.ABC.Apply_Property();
            return Hz.Apply_ABC_One(warehousecode, invcode, DoMan, DBNo);
        }

        /// <summary>
        /// 应用全部商品的ABC定义
        /// </summary>
        [WebMethod]
        public string[] Apply_ABC_ALL(string warehousecode, string DoMan, string DBNo)
        {
            var Hz = new ActiveX.ABC.Apply_Property();
            return Hz.Apply_ABC_ALL(warehousecode, DoMan, DBNo);
        }


        [WebMethod]
        public string[] Start_PickTask_BZ(string p_warehousecode, string p_ownercode, string p_sqlwhere, string p_strtype, string p_strinfo, int p_count,
     string p_pno, string p_picktype, string p_dpstype, decimal p_maxqty, String DBNo, String Language)
        {

            // Arguments are forwarded in exactly the order Start_PickTask uses, only to
            // start_picktask_BZ instead.
            string[] resultStr = new string[2];
            var Hz = new HZ.出库.任务启动.start_picktask_BZ();
            resultStr = Hz.DoHZ(p_warehousecode, p_ownercode, p_sqlwhere, p_strtype, p_strinfo, p_count, p_pno, p_picktype, p_dpstype, p_maxqty, DBNo, Language);
            return resultStr;

        }

        /// <summary>
        /// HZ_CollectPickTask and HZ_CollectPickTask_BZ each forward the same three arguments, one
        /// to a plain class and one to a _BZ class in HZ.出库.任务回收. Create_So_Finish and its _BZ
        /// partner further down follow the same pattern, and a client picks the variant by the
        /// method it calls.
        /// </summary>
        [WebMethod]
        public string[] HZ_CollectPickTask(string p_warehousecode, String DBNo, String Language)
        {

            string[] resultStr = new string[2];
            var Hz = new HZ.出库.任务回收.hz_CollectPickTask();
            resultStr = Hz.DoHZ(p_warehousecode, DBNo, Language);
            return resultStr;

        }

        [WebMethod]
        public string[] HZ_CollectPickTask_BZ(string p_warehousecode, String DBNo, String Language)
        {

            string[] resultStr = new string[2];
            var Hz = new HZ.出库.任务回收.hz_CollectPickTask_BZ();
            resultStr = Hz.DoHZ(p_warehousecode, DBNo, Language);
            return resultStr;

        }

        [WebMethod]
        public string[] Create_So_Finish(string p_warehousecode, string DBNo)
        {

            // The worker receives only the warehouse code and DBNo; no order, owner or language is
            // passed.
            string[] resultStr = new string[2];
            var Hz = new HZ.出库.生成出库单.create_So_Finish();
            resultStr = Hz.DoHZ(p_warehousecode, DBNo);
            return resultStr;

        }

        [WebMethod]
        public string[] Create_So_Finish_BZ(string p_warehousecode, string DBNo)
        {

            string[] resultStr = new string[2];
            var Hz = new HZ.出库.生成出库单.create_So_Finish_BZ();
            resultStr = Hz.DoHZ(p_warehousecode, DBNo);
            return resultStr;

        }

        /// <summary>
        /// Create_Uptask_Diff_zg and create_uptask_diff_bz both use HZ.出库.差异处理 but differ in
        /// arguments. The _zg method forwards warehouse and owner, while the _bz method also
        /// forwards an order code and an operator code. Their names also differ in casing, which
        /// SOAP clients must match exactly.
        /// </summary>
        [WebMethod]
        public string[] Create_Uptask_Diff_zg(string p_warehousecode, string ownercode, string DBNo)
        {

            string[] resultStr = new string[2];
            var Hz = new HZ.出库.差异处理.create_uptask_diff_zg();
            resultStr = Hz.DoHZ(p_warehousecode, ownercode, DBNo);
            return resultStr;

        }

        [WebMethod]
        public string[] create_uptask_diff_bz(string p_warehousecode, string p_ownercode, string p_ordercode, string p_operatorcode, string DBNo)
        {

            string[] resultStr = new string[2];
            var Hz = new HZ.出库.差异处理.create_uptask_diff_bz();
            resultStr = Hz.DoHZ(p_warehousecode, p_ownercode, p_ordercode, p_operatorcode, DBNo);
            return resultStr;

        }

        [WebMethod]
        public string[] Create_Replenish_order(string p_warehousecode, string ownercode, string DBNo, string Language)
        {

            string[] resultStr = new string[2];
            var Hz = new HZ.订单补货.create_replenish_order();
            // The third and fourth arguments are fixed as "0" and an empty string, so clients of
            // Create_Replenish_order cannot set them. Create_Replenish_time's worker takes no such
            // arguments.
            resultStr = Hz.DoHZ(p_warehousecode, ownercode, "0", "", DBNo, Language);
            return resultStr;

        }

        [WebMethod]
        public string[] Create_Replenish_time(string p_warehousecode, string ownercode, string DBNo, string Language)
        {

            string[] resultStr = new string[2];
            var Hz = new HZ.订单补货.create_replenish_time();
            resultStr = Hz.DoHZ(p_warehousecode, ownercode, DBNo, Language);
            return resultStr;

        }

        /// <summary>
        /// hz_jixiao forwards year and month as the strings p_yr and p_mth, with no range or format
        /// check here.
        /// </summary>
        [WebMethod]
        public string[] hz_jixiao(string p_warehousecode, string p_yr, string p_mth, string p_flag, string operatorcode, string doman, string DBNo, string Language)
        {
            var Hz = new HZ.绩效.hz_jixiao();
            return Hz.DoHZ(p_warehousecode, p_yr, p_mth, p_flag, operatorcode, doman, DBNo, Language);
        }

        [WebMethod]
        public string[] backup_info(string p_warehousecode, string DBNo)
        {
            // backup_info passes only the warehouse code and DBNo to its worker.
            var Hz = new HZ.备份.backup_info();
            return Hz.DoHZ(p_warehousecode, DBNo);
        }

        /// <summary>
        /// 生成移库任务
        /// </summary>
        [WebMethod]
        public string[] Create_MoveTask(string p_warehousecode, string p_ownercode, string p_yerpwarehouseid, string p_yareacode, string p_ystoragecode, string p_yrow_b, string p_yrow_e,
                                        string p_ycol_b, string p_ycol_e, string p_yfloor_b, string p_yfloor_e, string p_erpwarehouseid, string p_areacode, string p_storagecode, string p_row_b, string p_row_e,
                                        string p_col_b, string p_col_e, string p_floor_b, string p_floor_e, string p_category, string p_invcode, string p_rate_outdate_b, string p_rate_outdate_e, string p_makercode, String DBNo, String Language)
        {

            // Create_MoveTask forwards twenty-seven arguments by position. They are a group
            // prefixed p_y, a matching group without the prefix (each with _b/_e pairs for row,
            // col and floor), then category, item, outdate bounds, maker, DBNo and Language. The
            // signature and the create_movetask call list them in the same order, so inserting a
            // parameter means editing both lists at the same place. No _b value is compared with
            // its _e partner here.
            string[] resultStr = new string[2];
            var Hz = new HZ.移库.create_movetask();
            resultStr = Hz.DoHZ(p_warehousecode, p_ownercode, p_yerpwarehouseid, p_yareacode, p_ystoragecode, p_yrow_b, p_yrow_e, p_ycol_b,
                   p_ycol_e, p_yfloor_b, p_yfloor_e, p_erpwarehouseid, p_areacode, p_storagecode, p_row_b, p_row_e, p_col_b, p_col_e, p_floor_b, p_floor_e, p_category, p_invcode, p_rate_outdate_b, p_rate_outdate_e, p_makercode, DBNo, Language);
            return resultStr;
        }

        /// <summary>
        /// p_count is a decimal, so fractional counts reach start_movetask, while a non-numeric
        /// value is rejected by the runtime before this body runs.
        /// </summary>
        [WebMethod]
        public string[] Start_MoveTask(string p_warehousecode, string p_ID, string p_operator, decimal p_count, string p_starttype, string p_billtype, String DBNo, String Language)
        {

            string[] resultStr = new string[2];
            var Hz = new HZ.移库.start_movetask();
            resultStr = Hz.DoHZ(p_warehousecode, p_ID, p_operator, p_count, p_starttype, p_billtype, DBNo, Language);
            return resultStr;

        }

        [WebMethod]
        public string[] Cancel_MoveTask(string p_warehousecode, string p_ownercode, string p_ID, string p_operatorcode, String DBNo, String Language)
        {

            // The task to cancel is named by p_ID together with warehouse and owner codes, and the
            // operator code is passed for the worker's use.
            string[] resultStr = new string[2];
            var Hz = new HZ.移库.Cancel_MoveTask();
            resultStr = Hz.DoHZ(p_warehousecode, p_ownercode, p_ID, p_operatorcode, DBNo, Language);
            return resultStr;

        }

        /// <summary>
        /// Create_CheckTask, Create_CheckTask_Open and CheckStorageCodeNum_Open share the same
        /// fifteen leading parameters and one worker class, create_checktask. They differ only in
        /// which of its methods they call: DoHZ, DoHZ_Open or CheckStorageCodeNum_Open. Only the
        /// _Open creation method adds CheckType, passed last.
        /// </summary>
        [WebMethod]
        public string[] Create_CheckTask(string p_warehousecode, string p_ownercode, string p_erp_warehouseid, string p_areacode, string p_invcode, string p_categorycode, string p_storagecode,
                                         string p_billtype, int p_countnum, string p_createcode, string p_stockchange, string p_stocktype, String DBNo, String Language, string userID)
        {
            string[] resultStr = new string[2];
            var Hz = new HZ.盘点.create_checktask();
            resultStr = Hz.DoHZ(p_warehousecode, p_ownercode, p_erp_warehouseid, p_areacode, p_invcode, p_categorycode, p_storagecode, p_billtype, p_countnum, p_createcode, p_stockchange, p_stocktype, DBNo, Language, userID);
            return resultStr;
        }

        [WebMethod]
        public string[] Create_CheckTask_Open(string p_warehousecode, string p_ownercode, string p_erp_warehouseid, string p_areacode, string p_invcode, string p_categorycode, string p_storagecode,
                                        string p_billtype, int p_countnum, string p_createcode, string p_stockchange, string p_stocktype, String DBNo, String Language, string userID, string CheckType)
        {
            string[] resultStr = new string[2];
            var Hz = new HZ.盘点.create_checktask();
            resultStr = Hz.DoHZ_Open(p_warehousecode, p_ownercode, p_erp_warehouseid, p_areacode, p_invcode, p_categorycode, p_storagecode, p_billtype, p_countnum, p_createcode, p_stockchange, p_stocktype, DBNo, Language, userID,CheckType);
            return resultStr;
        }

        /// <summary>
        /// This takes exactly the parameters of Create_CheckTask, so a client can send the same
        /// values here and to a creation method. Nothing in this class requires calling one before
        /// the other.
        /// </summary>
        [WebMethod]
        public string[] CheckStorageCodeNum_Open(string p_warehousecode, string p_ownercode, string p_erp_warehouseid, string p_areacode, string p_invcode, string p_categorycode, string p_storagecode,
                                       string p_billtype, int p_countnum, string p_createcode, string p_stockchange, string p_stocktype, String DBNo, String Language, string userID)
        {
            string[] resultStr = new string[2];
            var Hz = new HZ.盘点.create_checktask();
            resultStr = Hz.CheckStorageCodeNum_Open(p_warehousecode, p_ownercode, p_erp_warehouseid, p_areacode, p_invcode, p_categorycode, p_storagecode, p_billtype, p_countnum, p_createcode, p_stockchange, p_stocktype, DBNo, Language, userID);
            return resultStr;
        }

        /// <summary>
        /// Create_CheckedDifference and Create_CheckedDifference_Standard have identical parameters
        /// and share create_checkdifference. They call DoHZ or DoHZ_Standard respectively.
        /// </summary>
        [WebMethod]
       
        public string[] Create_CheckedDifference(string p_warehousecode, string p_ordercode, string p_makercode, String DBNo, String Language)
        {

            string[] resultStr = new string[2];
            var Hz = new HZ.盘点.盘点差异汇总.create_checkdifference();
            resultStr = Hz.DoHZ(p_warehousecode, p_ordercode, p_makercode, DBNo, Language);
            return resultStr;
        }

        [WebMethod]
      
        public string[] Create_CheckedDifference_Standard(string p_warehousecode, string p_ordercode, string p_makercode, String DBNo, String Language)
        {

            string[] resultStr = new string[2];
            var Hz = new HZ.盘点.盘点差异汇总.create_checkdifference();
            resultStr = Hz.DoHZ_Standard(p_warehousecode, p_ordercode, p_makercode, DBNo, Language);
            return resultStr;
        }

        /// <summary>
        /// Create_PreCheckDock, Create_CheckDock, Create_CheckStock and Create_CheckStock_Standard
        /// take the same five parameters, and each builds its own create_checkbill. They differ
        /// only in the entry point: DoHZ, create_checkdock, create_stock or create_stock_Standard.
        /// Since each call gets a fresh instance, nothing one of them sets on the object is seen by
        /// the next.
        /// </summary>
        [WebMethod]
        public string[] Create_PreCheckDock(string p_warehousecode, string p_ordercode, string p_makercode, String DBNo, String Language)
        {

            string[] resultStr = new string[2];
            var Hz = new HZ.盘点.盘点单汇总.create_checkbill();
            resultStr = Hz.DoHZ(p_warehousecode, p_ordercode, p_makercode, DBNo, Language);
            return resultStr;
        }

        [WebMethod]
        public string[] Create_CheckDock(string p_warehousecode, string p_ordercode, string p_makercode, String DBNo, String Language)
        {

            string[] resultStr = new string[2];
            var Hz = new HZ.盘点.盘点单汇总.create_checkbill();
            resultStr = Hz.create_checkdock(p_warehousecode, p_ordercode, p_makercode, DBNo, Language);
            return resultStr;
        }

        [WebMethod]
        public string[] Create_CheckStock(string p_warehousecode, string p_ordercode, string p_makercode, String DBNo, String Language)
        {

            string[] resultStr = new string[2];
            var Hz = new HZ.盘点.盘点单汇总.create_checkbill();
            resultStr = Hz.create_stock(p_warehousecode, p_ordercode, p_makercode, DBNo, Language);
            return resultStr;
        }

        [WebMethod]
        public string[] Create_CheckStock_Standard(string p_warehousecode, string p_ordercode, string p_makercode, String DBNo, String Language)
        {

            string[] resultStr = new string[2];
            var Hz = new HZ.盘点.盘点单汇总.create_checkbill();
            resultStr = Hz.create_stock_Standard(p_warehousecode, p_ordercode, p_makercode, DBNo, Language);
            return resultStr;
        }

        /// <summary>
        /// Cancel_CheckTask and Re_CheckVouch both use classes from HZ.盘点.盘点其他处理. Re_CheckVouch
        /// also narrows by p_storagecode and passes userID, where Cancel_CheckTask passes a maker
        /// code.
        /// </summary>
        [WebMethod]
        public string[] Cancel_CheckTask(string p_warehousecode, string p_ordercode, string p_makercode, String DBNo, String Language)
        {

            string[] resultStr = new string[2];
            var Hz = new HZ.盘点.盘点其他处理.cancel_checktask();
            resultStr = Hz.DoHZ(p_warehousecode, p_ordercode, p_makercode, DBNo, Language);
            return resultStr;
        }

        [WebMethod]
        public string[] Re_CheckVouch(string p_warehousecode, string p_ordercode, string p_storagecode, String DBNo, String Language, string userID)
        {

            string[] resultStr = new string[2];
            var Hz = new HZ.盘点.盘点其他处理.re_checkvouch();
            resultStr = Hz.DoHZ(p_warehousecode, p_ordercode, p_storagecode, DBNo, Language, userID);
            return resultStr;
        }

        




        /// <summary>
        /// The methods from here to the end delegate to a new RF.ExTaskFunction per call instead of
        /// an HZ class. None passes Language, and each returns the worker's array unchanged.
        /// </summary>
        [WebMethod]
        public string[] GetTask_Zj(string warehouseCode, string orderCode, string type, string operatorCode, string DBNo)
        {
            RF.ExTaskFunction myBa = new RF.ExTaskFunction();
            return myBa.GetTask_Zj(warehouseCode, orderCode, type, operatorCode, DBNo);
        }

        [WebMethod]
        public string[] GetSoOrderIncodeByBarcode(string warehousecode, string orderCode, string invCode, string DBNo)
        {
            RF.ExTaskFunction myBa = new RF.ExTaskFunction();
            return myBa.GetSoOrderIncodeByBarcode(warehousecode, orderCode, invCode, DBNo);
        }

        /// <summary>
        /// ConfirmPick_Zj forwards its arguments in a different order from its own signature.
        /// producenum_in, producenum_pro and producenum_supplier move up to follow produceNum,
        /// ahead of num, and CustCode and CL139 end the call. All are strings, so swapping two
        /// would still compile; any change to either list must be checked by position against
        /// ExTaskFunction.ConfirmPick_Zj.
        /// </summary>
        [WebMethod]
        public string[] ConfirmPick_Zj(string warehouseCode, string orderCode, string erp_corp, string erp_warehouseid, string storageCode,
      string invCode, string orderbID, string StockID, string erp_orderbID, string produceDate, string expiryDate, string produceNum, string num, string billtype, string operatorCode, string DBNo, string CustCode, string producenum_in,
            string producenum_pro, string producenum_supplier, string CL139)
        {
            RF.ExTaskFunction myBa = new RF.ExTaskFunction();
            return myBa.ConfirmPick_Zj(warehouseCode, orderCode, erp_corp, erp_warehouseid, storageCode, invCode, orderbID, StockID, erp_orderbID, produceDate, expiryDate,
                                                                produceNum, producenum_in, producenum_pro, producenum_supplier, num, billtype, operatorCode, DBNo, CustCode, CL139);
        }


        /// <summary>
        /// DeletePick_ZJ takes only ID, userID and DBNo, with no warehouse code. Its name ends in
        /// upper-case ZJ unlike the other _Zj methods, and clients must match that exactly.
        /// </summary>
        [WebMethod]
        public string[] DeletePick_ZJ(string ID, string userID, string DBNo)
        {
            RF.ExTaskFunction myBa = new RF.ExTaskFunction();
            return myBa.DeletePick_ZJ(ID, userID, DBNo);
        }

        /// <summary>
        /// CheckTask_Zj and ConfirmTask_Zj take the same four arguments, and nothing here makes a
        /// client call one before the other.
        /// </summary>
        [WebMethod]
        public string[] CheckTask_Zj(string warehouseCode, string orderCode, string operatorCode, string DBNo)
        {
            RF.ExTaskFunction myBa = new RF.ExTaskFunction();
            return myBa.CheckTask_Zj(warehouseCode, orderCode, operatorCode, DBNo);
        }

        [WebMethod]
        public string[] ConfirmTask_Zj(string warehouseCode, string orderCode, string operatorCode, string DBNo)
        {
            RF.ExTaskFunction myBa = new RF.ExTaskFunction();
            return myBa.ConfirmTask_Zj(warehouseCode, orderCode, operatorCode, DBNo);
        }
    }
}
