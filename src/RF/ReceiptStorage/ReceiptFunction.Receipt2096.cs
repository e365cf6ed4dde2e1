/*
 * Posts one receipt line against a merged order (mergeCode): it runs a chain of checks, settles
 * the batch number, then adds to or creates a WH_RECEIPT row and stores the uploaded photos in one
 * ODBC transaction. The checks run in a fixed order: arrival date, the date-history rule for order
 * type C, the step-versus-quick receipt mode, the quantity ceiling, the storage-to-ERP mapping and
 * the stock check. Each failing check returns at once, so nothing is written. The batch number is
 * settled before the stock and receipt lookups because produceNum is part of their match keys.
 * Every exit returns a two-element array: status code first, then a message, or the batch number
 * on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.Odbc;
using WMSService;
using System.Web.Services;
using System.Data.SqlClient;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace RF.ReceiptStorage
{
    /// <summary>
    /// 收货作业功能函数(按单收货)
    /// </summary>
    public partial class ReceiptFunction
    {
        /// <summary>
        /// 收货提交
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="storageCode"></param>
        /// <param name="receiptType"></param>
        /// <param name="mergeCode"></param>
        /// <param name="invCode"></param>
        /// <param name="produceDate"></param>
        /// <param name="produceNum"></param>
        /// <param name="expiryDate"></param>
        /// <param name="orderType"></param>
        /// <param name="cl057"></param>
        /// <param name="num"></param>
        /// <param name="customerCode"></param>
        /// <param name="overchargeNum"></param>
        /// <param name="orderNum"></param>
        /// <param name="erp_Corp"></param>
        /// <param name="erp_warehouseId"></param>
        /// <param name="barCode"></param>
        /// <param name="operatorCode"></param>
        /// <param name="ID">po_order_b的ID</param>
        /// <param name="package"></param>
        /// <param name="qualityDayNum"></param>
        /// <param name="DBNo"></param>
        /// <param name="Language"></param>
        /// <param name="producenum_in"></param>
        /// <param name="producenum_pro"></param>
        /// <param name="producenum_sp"></param>
        /// <param name="data"></param>
        /// <param name="data_names"></param>
        /// <param name="IsProducenum"></param>
        /// <param name="dhdate"></param>
        /// <param name="producenum_new">产品进法备案编号</param>
        /// <returns></returns>
        public string[] CommitReceipt_2096(string warehouseCode, string storageCode, string receiptType,string mergeCode,
            string invCode, string produceDate, string produceNum, string expiryDate, string orderType, string cl057,
            string num, string customerCode, string overchargeNum, string orderNum, string erp_Corp, 
            string erp_warehouseId,string barCode, string operatorCode,string ID,string package,string qualityDayNum,
            string DBNo,string Language,string producenum_in,string producenum_pro,string producenum_sp,
            string data, string data_names, string IsProducenum,string dhdate, string producenum_new)
        {
            // res[0] is the status ("0" success, "1" business rule failed, "-1" system error, also
            // "A" passed through from CheckDelHistory); res[1] carries the message, or produceNum
            // on success.
            string[] res = new string[2];
            string erp_stotoarea_outofstock = "";
            string areacode = "", stockId = "", storagetype = "";

            #region 校验到货日期是否大于当前日期
            // A negative difference means dhdate lies after today, so the arrival date is rejected
            // before any database work is done.
            int res_datediff = api.GetDateDiff(dhdate);
            if (res_datediff < 0)
            {
                res[0] = "1";
                res[1] = "到货日期不能大于当天";
                return res;
            }
            #endregion
            string sysCustomerCode = string.Empty;
            // The date-history check applies only to order type "C". It uses the caller's
            // orderType, which is checked here before the order header's own type replaces it
            // further down.
            if (orderType == "C")
            {
                if (cl057 == "")
                    cl057 = "1"; //CL057为空情况
                // An empty cl057 is treated as "1", so the check runs unless the caller explicitly
                // sends another value.
                if (cl057 == "1") //不允许入传过大日期的盘
                {
                    //效期太大提示
                    res = CheckDelHistory(warehouseCode, invCode, produceDate, decimal.Parse(num), customerCode, DBNo);
                    // res is replaced by CheckDelHistory's array here, so a passing result's
                    // contents become the starting res for the rest of the method.
                    if (res[0] == "1" || res[0] == "A" || res[0] == "-1")//检验失败,则返回失败
                        return res;

                }
            }
            string cl098 = string.Empty;
            // Strategy 098 decides whether stepwise receipt and quick receipt may be used on the
            // same bill; a "-1" answer aborts with a logged error.
            string[] strategy_res = api.GetSm_StrategyInfoNew_Only(warehouseCode, "098", DBNo, Language);
            if (strategy_res[0] == "-1")
            {
                res[0] = "-1";
                res[1] = "获取策略098失败";
                api.InLog("获取策略098失败", strategy_res[1] + " 服务方法名:GetSm_StrategyInfoNew_Only", operatorCode, DBNo);
                return res;
            }
            else
            {
                cl098 = strategy_res[1];
                // A "1" status from the strategy lookup forces cl098 to "1", the mode that lets
                // both receipt styles be used together; otherwise the returned value is used as
                // is.
                if (strategy_res[0] == "1")
                {
                    cl098 = "1";
                }
            }
            #region 校验当前库，当前托盘有没有已存在的快速收货单（有已经存在的快速收货单就不允许使用收货）
            //校验当前库，当前托盘有没有已存在的快速收货单（有已经存在的快速收货单就不允许使用收货）
            string sql = string.Empty;
            string[,] result;
            //@filetype=Y,收货单关联单号查询
            //@istodo=1,允许分步式收货和快速收货同时通用
            //@istodo=0,分步式收货和快速收货只能单种模式使用,有快速收货就不能使用分步式收货
            //@istodo=2,分步式收货和快速收货只能单种模式使用,有分步式收货时就不能使用快速收货
            sql = "select dbo.CheckReceiptType(?,'Y',?)";
            // CheckReceiptType gets the bill number, the 'Y' lookup flag and the cl098 mode, and
            // returns one value: "N" means quick-receipt records already block this stepwise
            // receipt.
            result = api._QueryData(sql, DBNo, mergeCode, cl098);
            // Only a query error leads to the else branch. A "1" (no row) falls through without
            // blocking.
            if (result[0, 0] == "0")
            {
                //验证通过(根据自己的规则)(收货单关联单号查询,控制快速收货只能是白单(没有拆单过的单据))
                /*NO为白单*/
                if (result[1, 0] == "N")
                {
                    // The blocking case sets status "0" with an explanatory message and returns
                    // before anything is written.
                    res[0] = "0";
                    res[1] = "当前单号存在【快速收货】记录，无法使用【收货组盘】功能，请使用【快速收货】进行作业";
                    return res;
                }
            }
            else
            {
                res[0] = "-1";
                res[1] = "提交失败";
                api.InLog("检测CL098分步式收货和快速收货控制失败", "错误信息:" + result[0, 1] + "\r\nsql语句: " + sql, operatorCode, DBNo);
                return res;
            }
            #endregion
            #region 计算收货+收货备份数量是否超过订单数量
            //获取所有当前拆单对应的原单 收货数量
            sql = "select ((select cast(isnull(sum(num),0) as float) from WH_RECEIPT Where warehousecode = a.warehouseCode and mergecode = ? and invcode = b.invcode and orderbid = b.id)" +
                "+(select cast(isnull(sum(num),0) as float) from WH_RECEIPT_backup Where warehousecode = a.warehouseCode and mergecode = ? and invcode = b.invcode and orderbid = b.id))" +
                " receiptnum,a.billtype,a.ordertype from PO_ORDER_H a,PO_ORDER_B b where a.ordercode = b.ordercode and b.invcode = ? and a.warehousecode = ? and a.ordercode in (select ordercode from WH_MERGEBILL Where mergecode = ?)";
            // Parameter order must match the five placeholders: mergeCode twice for the two
            // receipt sums, then invCode, warehouseCode and mergeCode for the order join. ID is
            // appended only when the filter is added.
            List<object> values = new List<object> { mergeCode, mergeCode, invCode, warehouseCode, mergeCode };
            // Without an order-line ID, every matching order line may come back, and only the
            // first row's sum and header fields are used below.
            if (ID != string.Empty)
            {
                sql += " and b.ID = ?";
                values.Add(ID);
            }
            result = api._QueryData(sql, DBNo, values.ToArray());
            if (result[0, 0] == "0")
            {
                // Already received means WH_RECEIPT plus WH_RECEIPT_backup for this line. Example:
                // num 30, received 80, orderNum 100, overchargeNum 5 gives 110 > 105, so the
                // receipt is rejected; with num 25 the total is 105 and is allowed.
                if (decimal.Parse(num) + decimal.Parse(result[1, 0]) > decimal.Parse(overchargeNum) + decimal.Parse(orderNum))
                {
                    res[0] = "1";
                    res[1] = ht.GetPointInfo("Business_RealNumBiggerThanOrderNum", Language, DBNo);
                    return res;
                }
                //准确追溯 单据关联
                sysCustomerCode = result[1, 1];
                orderType = result[1, 2];
            }
            else if (result[0, 0] == "1")
            {
                res[0] = "1";
                res[1] = ht.GetPointInfo("Business_OrderIsNotExistInv", Language, DBNo);
                return res;
            }
            else
            {
                res[0] = "-1";
                ht.InLog("ReceiptFunction.CommitReceipt,组盘收货提交，校验商品数量失败", result[0, 1] + " sql语句" + sql, operatorCode, DBNo);
                res[1] = ht.AlertFail();
                return res;
            }
            #endregion
            #region 库位系统仓货主,不校验订单的车间代码
            //库位系统仓判断库位是否可用,和订单的erp对应库位是否一致
            //系统仓判断使系统库位所对应的erp库位是否一致，真实库位所对应的erp库位可以不一致，然后真实库位自动更改为订单所对应的erp对应库位
            sql = "select top 1 storagecode,a.areacode,erp_warehouseid,storagetype from bd_storageinfo a,bd_erpstoretoarea b where a.warehousecode = b.warehousecode" +
                " and a.areacode = b.areacode and storagecode ='" + SqlText(storageCode) + "' and b.erp_corp='" + SqlText(erp_Corp) +
                "' and b.erp_warehouseid='" + SqlText(erp_warehouseId) + "' and a.warehousecode ='" + SqlText(warehouseCode) + "'";
            // A row is found only when the chosen storage lies in an area mapped to the order's
            // ERP corp and ERP warehouse, so "1" (no row) means the storage does not match the
            // order.
            result = api._QueryData(sql, DBNo);
            if (result[0, 0] == "1")
            {
                res[0] = "1";
                res[1] = ht.GetPointInfo("Business_StorageERPNotSameToOrder", Language, DBNo);
                return res;
            }
            else if (result[0, 0] == "-1")
            {
                res[0] = "-1";
                ht.InLog("ReceiptFunction.CommitReceiptOne,快速收货提交，寻找库位失败", result[0, 1], operatorCode, DBNo);
                res[1] = ht.AlertFail();
                return res;
            }
            else
            {
                // The storage code from the mapped row is used as the storage key for the wh_stock
                // lookup; the area code and storage type are kept alongside it.
                erp_stotoarea_outofstock = result[1, 0];
                areacode = result[1, 1];
                storagetype = result[1, 3];
            }
            #endregion
            //收货超收校验
            string[] str_res = api.CheckInStock(warehouseCode, erp_Corp, erp_warehouseId, storageCode, storageCode, "", invCode, Convert.ToDecimal(num),
                    Convert.ToDecimal(num), produceNum, expiryDate, "receiptone", api.g_System, Language, producenum_in,producenum_pro, producenum_sp, "");
            // num is passed as both quantity arguments under mode "receiptone". Any non-"0" answer
            // is returned as a business failure carrying CheckInStock's own message.
            if (str_res[0] != "0")
            {
                res[0] = "1";
                res[1] = str_res[1];
                return res;
            }
            //判断订单是否指定了批次先
            string producenum_pro_temp = string.Empty;
            // The order line decides the batch. A batch stored on the line wins; an empty one
            // makes the stored procedure generate a new batch.
            sql = "select isnull(producenum,'') from po_order_b where id=?";
            result = api._QueryData(sql, DBNo, ID);
            if (result[0, 0] == "0")
            {
                if (result[1, 0] == "")
                {
                    //没指定生产批次就自动生成
                    sql = "DECLARE @result_errno int, @result varchar(4096)" +
                  " EXEC	[dbo].[CreateUnCode_RK_2096] @invcode = NULL,@custcode=?,@ordercode=?, @operatorcode = ?,@dhdate=?" +
                  ", @result_errno = @result_errno OUTPUT, @result = @result OUTPUT " +
                  "SELECT	@result_errno as N'@result_errno', @result as N'@result' ";
                    // The procedure gets the customer code, the bill number as ordercode, the
                    // operator and the arrival date. Its first column is an error number and its
                    // second is the result text.
                    result = api._QueryData(sql, DBNo, customerCode, mergeCode, operatorCode, dhdate);
                    if (result[0, 0] == "0")
                    {
                        // Error number 0 means the second column holds the generated batch; any
                        // other number means the second column holds the procedure's error text.
                        if (result[1, 0] == "0")
                        {
                            
                            // A non-empty producenum_new is appended with a dash. A generated
                            // value G with producenum_new P becomes "G-P", and an empty
                            // producenum_new leaves just G.
                            if (producenum_new.Trim() != string.Empty)
                            {
                                producenum_pro_temp = result[1, 1].Trim() + "-" + producenum_new.Trim();
                            }
                            else
                            {
                                producenum_pro_temp = result[1, 1].Trim();
                            }
                        }
                        else
                        {
                            res[0] = "-1";
                            res[1] = "提交失败";
                            api.InLog("获取原材料入库批次失败", "错误信息：\r\n" + result[1, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                            return res;
                        }
                    }
                    else if (result[0, 0] == "-1")
                    {
                        res[0] = "-1";
                        res[1] = "提交失败";
                        api.InLog("获取入库批次失败", "错误信息：\r\n" + result[0, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                        return res;
                    }
                }
                else
                {
                    // A batch fixed on the order line always overrides the caller's produceNum,
                    // whatever IsProducenum says.
                    produceNum = result[1, 0];
                    producenum_pro_temp = result[1, 0];
                }
            }
            else
            {
                // "1" means the order line ID has no po_order_b row; this is reported as a missing
                // order rather than logged as a system error.
                if (result[0, 0] == "1")
                {
                    res[0] = "1";
                    res[1] = "订单信息不存在";
                    return res;
                }
                res[0] = "-1";
                res[1] = "提交失败";
                api.InLog("判断订单是否指定了批次失败", "错误信息：\r\n" + result[0, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                return res;
            }
            // With "Y", a generated batch also replaces the caller's produceNum. Otherwise the
            // caller's value is kept when the order line had no batch.
            if (IsProducenum == "Y")
            {
                produceNum = producenum_pro_temp;
            }
            #region 修改库存
            // All nine keys are compared with isnull(...,''), so an empty string in a parameter
            // matches a NULL column. The storage key is the ERP-mapped storage code, not
            // storageCode.
            sql = "select id from wh_stock where warehousecode  = ?" +
                    "  and storagecode  = ? and invcode= ? and isnull(producedate,'') =?" +
                     " and isnull(expirydate,'') = ? and isnull(producenum,'') =?" +
                     " and isnull(producenum_in,'')=?" +
                     " and isnull(producenum_pro,'')=?" +
                     " and isnull(producenum_supplier,'')=?";
            result = api._QueryData(sql, DBNo, warehouseCode, erp_stotoarea_outofstock, invCode, produceDate, expiryDate, produceNum, producenum_in, producenum_pro, producenum_sp);
            // A missing stock row is not an error here; stockId simply stays empty.
            if (result[0, 0] == "1")//没有该条库存数据
            {
            }
            else if (result[0, 0] == "-1")
            {
                res[0] = "-1";
                ht.InLog("ReceiptFunction.CommitReceiptOne,收货提交，寻找库存失败", result[0, 1], operatorCode, DBNo);
                res[1] = ht.AlertFail();
                return res;
            }
            else
            {
                stockId = result[1, 0];
            }
            #endregion
            string filepath = "";
            // A failed path lookup returns that call's own status array unchanged.
            string[] tmpath = api.GetPDAUpLoadFliePath(operatorCode, DBNo);
            if (tmpath[0] == "0")
            {
                filepath = tmpath[1];
            }
            else
            {
                return tmpath;
            }
            #region 修改RECEIPT
            //接收PDA上传的多张照片
            try
            {
                // Everything from here to Commit runs on one connection and transaction, so the
                // receipt change, the batch registration and the photo rows are committed or
                // rolled back together.
                using (OdbcConnection conn = api.OpenConnection(DBNo))
                {
                    if (conn != null)
                    {
                        conn.Open();
                        OdbcConnEx ODBCExConn = new OdbcConnEx(conn);
                        try
                        {
                            string result_state = string.Empty;
                            // The match uses the same batch and date keys as the stock lookup,
                            // plus the operator, the storage code, open statuses '0'/'1' and
                            // warestatus '2'. An empty ID matches rows with a NULL orderbid.
                            sql = " select id from WH_RECEIPT Where warehousecode = '" + SqlText(warehouseCode) + "' and mergecode = '" + SqlText(mergeCode) + "' and storagecode = '" + SqlText(storageCode) +
                                "' and invcode = '" + SqlText(invCode) + "'  and operatorcode='" + SqlText(operatorCode) + "' and isnull(producedate,'') = '" + SqlText(produceDate) + "'" +
                                "and isnull(expirydate,'') = '" + SqlText(expiryDate) + "' and isnull(producenum,'') = '" + SqlText(produceNum) + "' and ordertype = '" + SqlText(orderType) + "' " +
                                 "and erp_warehouseid='" + SqlText(erp_warehouseId) + "' and isnull(producenum_in,'')='" + SqlText(producenum_in) + "'" +
                                " and isnull(producenum_pro,'')='" + SqlText(producenum_pro) + "'" +
                                " and isnull(producenum_supplier,'')='" + SqlText(producenum_sp) + "'" +
                                " and status in('0','1') and warestatus ='2' and " + (ID == string.Empty ? "orderbid is null" : "orderbid = " + SqlNumberValue(ID));
                            string[,] getReceiptID = api._QueryData(sql, ODBCExConn);
                          
                            // A matching open receipt is topped up by num, and its id becomes
                            // result_state so the photos below attach to it.
                            if (getReceiptID[0, 0] == "0")
                            {
                                result_state = getReceiptID[1, 0];
                                ODBCExConn.commandText = "update WH_RECEIPT set num = num + " + SqlNumberValue(num) + " Where id = " + result_state + "";
                                ODBCExConn.ExecuteScalar();
                            }
                            else if (getReceiptID[0, 0] == "-1")
                            {
                                ODBCExConn.Rollback();
                                res[0] = "-1";
                                ht.InLog("ReceiptFunction.CommitReceiptOne,快速收货提交，写入receipt，修改库存失败", getReceiptID[1, 0], operatorCode, DBNo);
                                res[1] = "校验组盘信息失败,请重试";
                                return res;
                            }
                            else if (getReceiptID[0, 0] == "1")//没有该种商品的收货单
                            {
                               
                                #region 2018/11/5不需要提单就可以设置货主自动创建批次
                                //自动创建批次
                              
                                if (IsProducenum == "Y")
                                {
                                    // With IsProducenum "Y" the batch is registered in
                                    // wh_ProduceNumInfo_2096 only if it is not already there, so
                                    // repeated receipts on the same batch add no duplicate rows.
                                    sql = "if not exists( select producenum from wh_ProduceNumInfo_2096 where producenum='" + SqlText(produceNum) + "')"
                                        + " insert into wh_ProduceNumInfo_2096(producenum,custcode,ordercode,IsNoOrder,AddMan,AddDate,AddTime) "
                                        + "values('" + SqlText(produceNum) + "','" + SqlText(customerCode) + "','" + SqlText(mergeCode) + "','N','" + SqlText(operatorCode) + "',dbo.getdatetime('date'),dbo.getdatetime('time'))";
                                    ODBCExConn.commandText = sql;
                                    ODBCExConn.ExecuteScalar();
                                }
                                #endregion

                                //创建一条新的
                                sql = " insert into WH_RECEIPT(warehousecode,mergecode,palletcode,barcode,invcode,num,ordernum,expirydate,producedate,producenum," +
                                    "operatorcode,status, ordertype,ownercode,warestatus,erp_warehouseid,erp_corp,receipttype,dodate,dotime,inbatch,storagecode,iscross,billtype,orderbid,producenum_in," +
                                    "producenum_pro,producenum_supplier) values ('" + SqlText(warehouseCode) + "','" + SqlText(mergeCode) + "','','" + SqlText(barCode) + "','" + SqlText(invCode) + "'," +
                                    SqlNumberValue(num) + "," + SqlNumberValue(orderNum) + ",'" + SqlText(expiryDate) + "','" + SqlText(produceDate) + "','" + SqlText(produceNum) + "','" + SqlText(operatorCode) + "','0','" +
                                    SqlText(orderType) + "','" + SqlText(erp_Corp) + "','2','" + SqlText(erp_warehouseId) + "','" + SqlText(erp_Corp) + "'," +
                                    "'1',convert(varchar(10),getdate(),23),convert(varchar(10),getdate(),108),convert(varchar(10),getdate(),120),'" +
                                    SqlText(storageCode) + "','Y','" + SqlText(sysCustomerCode) + "'," + SqlNumberValue(ID) + ",'" + SqlText(producenum_in) + "','" + SqlText(producenum_pro) + "','" + SqlText(producenum_sp) + "')";
                                // The new row has status '0', warestatus '2', receipttype '1',
                                // iscross 'Y' and an empty palletcode. erp_Corp is written as both
                                // owner and ERP corp. Style 23 gives yyyy-mm-dd, style 108 gives
                                // hh:mi:ss, and style 120 cut to ten characters gives the date for
                                // inbatch.
                                ODBCExConn.commandText = sql;
                                ODBCExConn.ExecuteScalar();
                                
                                //取得真实ID，使得下面插入照片表
                                sql = "SELECT @@IDENTITY";//sql2008
                                // @@IDENTITY is read on the same transaction connection straight
                                // after the insert, so it returns the new receipt id that the
                                // photo rows reference.
                                string[,] result1 = api._QueryData(sql, ODBCExConn);
                                if (result1[0, 0] == "0")
                                {
                                    result_state = result1[1, 0];
                                }
                                else
                                {
                                    ODBCExConn.Rollback();
                                    res[0] = "-1";
                                    ht.InLog("ReceiptFunction.CommitReceiptOne,快速收货提交，保存上传的照片失败，获取最新receipt的ID失败", "错误信息：\r\n" + result1[0, 1] + "sql语句:" + sql, operatorCode, DBNo);
                                    res[1] = "校验组盘信息失败,请重试";
                                    return res;
                                }


                            }

                            // data is a JSON array of base64 images; a JSON null yields no list,
                            // and the receipt is then committed without photos.
                            List<string> list = JsonConvert.DeserializeObject<List<string>>(data);
                            if (list != null)
                            {
                    
                                // data_names is indexed in step with data. If it has fewer
                                // entries, an exception is thrown, and the catch below rolls back
                                // the whole receipt write.
                                List<string> list_names = JsonConvert.DeserializeObject<List<string>>(data_names);
                                for (int n = 0; n < list.Count; n++)
                                {
                                    // The raw bytes feed the 800x800 cut, while the full image is
                                    // decoded separately for the original file.
                                    byte[] bytes = Convert.FromBase64String(list[n]);  //把传入的字符串解析成字节流
                                    Image img = api.GetImageFromBase64(list[n]);    //接收PDA照片 
                                    //生成原图文件名
                                    string file_name_ano = Guid.NewGuid().ToString("N");
                                    // A GUID in "N" format (32 hex digits) is prefixed to the
                                    // uploaded file name so that repeated names do not overwrite
                                    // each other; the small copy adds a further "M" prefix.
                                    string img_o = file_name_ano + Path.GetFileName(list_names[n]);
                                    Image img_m = api.GetImageFromBase64(api.CutImage(bytes, 800, 800));           //裁剪的小图
                                    string img_o_m = "M" + file_name_ano + Path.GetFileName(list_names[n]);
                                    string folder_img_o = "~/upload/img_o/";
                                    string folder_img_m = "~/upload/img_m/";
                                    string path_img_o = filepath + "img_o/" + img_o;      //访问原图地址
                                    string path_img_m = filepath + "img_m/" + img_o_m;      //访问小图地址
                                    string real_path_img_o = folder_img_o + img_o;             //原图存储地址！
                                    string real_path_img_m = folder_img_m + img_o_m;            //小图存储地址！
                                    //如果文件夹不存在则新建
                                    string real_path_img_o_nets = api.Server.MapPath(real_path_img_o);
                                    string real_path_img_m_nets = api.Server.MapPath(real_path_img_m);
                                    // Both folders are created on demand, so the first upload
                                    // works on a fresh server.
                                    if (Directory.Exists(api.Server.MapPath(folder_img_o)) == false)//如果不存在就创建文件夹
                                    {
                                        Directory.CreateDirectory(api.Server.MapPath(folder_img_o));
                                    }
                                    if (Directory.Exists(api.Server.MapPath(folder_img_m)) == false)//如果不存在就创建文件夹
                                    {
                                        Directory.CreateDirectory(api.Server.MapPath(folder_img_m));
                                    }
                                    img.Save(real_path_img_o_nets);        //保存图片
                                    img_m.Save(real_path_img_m_nets);

                                    //插入表中照片的数据
                                    sql = "insert into sys_UpLoadFile(ordercode,FileNames,FilePath_O,FilePath_M,FilePath_Real_O,FilePath_Real_M,warehousecode,producenum,receiptid,"
                                        + "invcode,Upwaveno,UpLoadMan,UpLoadDate,UpLoadTime) "
                                        + "values ('" + SqlText(mergeCode) + "','" + SqlText(list_names[n]) + "','" + SqlText(path_img_o) + "','" + SqlText(path_img_m) + "','" + SqlText(real_path_img_o_nets) + "','" + SqlText(real_path_img_m_nets) + "','" + SqlText(warehouseCode) + "','" + SqlText(produceNum) + "','" + result_state + "','" + SqlText(invCode) + "','" + SqlText(operatorCode) + "','" + SqlText(operatorCode) + "',dbo.getdatetime('date'),dbo.getdatetime('time'))";
                                    // Each photo row stores both the server-relative paths from
                                    // filepath and the mapped disk paths, linked to the receipt id
                                    // in result_state.
                                    ODBCExConn.commandText = sql;
                                    ODBCExConn.ExecuteScalar();
                                }
                            }
                            // Success returns the batch actually used, which may be the generated
                            // or order-fixed one rather than the caller's produceNum.
                            res[0] = "0";
                            res[1] = produceNum;
                            ODBCExConn.Commit();
                        }
                        catch (Exception ex)
                        {
                            // Any exception after the connection is opened rolls back every
                            // database write of this receipt and returns a generic failure.
                            ODBCExConn.Rollback();
                            res[0] = "-1";
                            ht.InLog("检测托盘信息失败,抛出异常", ht.getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, operatorCode, DBNo);
                            res[1] = ht.AlertFail();
                            return res;
                        }
                        finally
                        {
                            // The wrapper is disposed in finally on every path, including the
                            // early return after a lookup error.
                            if (ODBCExConn != null) ODBCExConn.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This outer catch handles failures outside the inner transaction block, such as
                // opening the connection.
                res[0] = "-1";
                ht.InLog("检测托盘信息失败,抛出异常", ht.getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, operatorCode, DBNo);
                res[1] = ht.AlertFail();
                return res;
            }
            #endregion
            // This is reached after a commit, or when the connection came back null, in which case
            // res is returned as it stood.
            return res;
        }
    }
}
