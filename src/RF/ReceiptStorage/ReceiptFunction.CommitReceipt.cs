/*
 * Handles pallet-assembly receiving from a handheld client in three variants, each returning a
 * two-element string array with a status and a message. CommitReceipt runs a chain of read-only
 * checks on a merged order: delete history, strategy "098", receipt-type consistency, over-receipt
 * limit, storage mapping, stock rules and upload path. It then merges into or inserts a WH_RECEIPT
 * row in one ODBC transaction and stores the uploaded photos against that row.
 * CommitReceipt_GreenHouse and CommitReceipt_Simple each generate a new prefixed merge code and
 * insert a pallet receipt in a transaction; the simple variant also creates a batch number and
 * records it. Every SQL text is built by concatenation, with EscapeSqlValue doubling quotes and
 * SqlNumberValue turning non-numeric input into NULL.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using WMSService.HZ;
using System.Data.OleDb;
using System.IO;
using System.Drawing;
using System.Globalization;
using WMSService;
using Newtonsoft.Json;


namespace RF.ReceiptStorage
{
    public partial class ReceiptFunction
    {
        #region    

        /// <summary>
        ///  组盘收货，服务方法：CommitReceipt
        /// 提交组盘收货
        /// 1) 根据绑定单号,校验商品数量与库位
        /// 2) 保存Receipt
        ///    2.1) 检测绑定单号是否已存在Receipt
        ///    2.2) 若已存在，则修改，反之（不存在），则添加
        /// 3) 保存上传的照片
        /// </summary>
        /// <param name="storageCode">库位编码</param>
        /// <param name="mergeCode">绑定单号编码,如PO单号、RMA单号,多个单据以"；"号分隔</param>
        /// <param name="invCode">实际入库商品编码</param>
        /// <param name="produceDate">商品生产日期</param>
        /// <param name="produceNum">商品生产批号</param>
        /// <param name="expiryDate">商品失效日期</param>
        /// <param name="orderType">单据类型 (PO单收货 RMA单收货)</param>
        /// <param name="num">实际入库商品数量</param>
        /// <param name="overchargeNum">收货超额数量</param>
        /// <param name="orderNum">订单数量，主要用于超量收货计算</param>
        /// <param name="erp_Corp">组织机构代码</param>
        /// <param name="erp_warehouseId">实际入库关联的ERP方仓库ID</param>
        /// <param name="barCode">条码信息</param>
        /// <param name="operatorCode">操作人账号</param>
        /// <param name="producenum_in">内部批号</param>
        /// <param name="producenum_pro">生产批号</param>
        /// <param name="producenum_sp">供应商批号</param>
        /// <returns>0 为成功，其他失败 </returns>
        public string[] CommitReceipt(string warehouseCode, string storageCode, string receiptType, string mergeCode,
            string invCode, string produceDate, string produceNum, string expiryDate, string orderType,
            string cl057, string num, string customerCode, string overchargeNum, string orderNum, string erp_Corp, 
            string erp_warehouseId, string barCode, string operatorCode, string ID, string package,
            string qualityDayNum, string DBNo, string Language, string producenum_in,
            string producenum_pro, string producenum_sp, string data, string data_names)
        {
            // The status goes in ret[0] and the text in ret[1]; in this method "1" marks input
            // that breaks a business rule and "-1" a failed query or step.
            string[] ret = new string[2];
            string storage_id = string.Empty;
            //写入组盘信息之前，先查询是否已经删除了原始纪录
            if (orderType == "C")
            {
                // For orderType "C", an empty cl057 is treated as "1", so the delete-history check
                // runs unless the caller passes another value.
                if (cl057 == "")
                {
                    cl057 = "1";
                }
                if (cl057 == "1")
                {
                    // ret is replaced by CheckDelHistory's result and the method stops on "1", "A"
                    // or "-1". Any other status lets the flow continue, reusing this array. num
                    // must parse as a decimal here; this call sits outside the try blocks, so a
                    // non-numeric num throws straight to the caller.
                    ret = CheckDelHistory(warehouseCode, invCode, produceDate, decimal.Parse(num), customerCode, DBNo);
                    if (ret[0] == "1" || ret[0] == "A" || ret[0] == "-1")
                    {

                        return ret;
                    }
                }


            }
            string billtype_098 = "";
            // Reads strategy "098" for the warehouse. "-1" aborts, "1" makes the bill type "1",
            // and any other status takes the bill type from the second element.
            string[] sm_098 = api.GetSm_StrategyInfoNew_Only(warehouseCode, "098", DBNo, Language);
            if (sm_098[0] == "-1")
            {
                ret[0] = "-1";
                ret[1] = "获取策略098失败";
                api.InLog("获取策略098失败", sm_098[1] + " 服务方法名:GetSm_StrategyInfoNew_Only", operatorCode, DBNo);
                return ret;
            }
            else
            {
                if (sm_098[0] == "1")
                {
                    billtype_098 = "1";
                }
                else
                {
                    billtype_098 = sm_098[1];
                }
            }
            //《————————检测原始单子类型是否与批次内原始单一致开始————————》
            string sql_receipttype = string.Empty;
            string[,] dt_receipttype;
            // The scalar function is given the merge code, the flag 'Y' and the bill type from
            // strategy "098". According to the message below, a returned "N" means the merge
            // already has quick-receipt records.
            sql_receipttype = "select dbo.CheckReceiptType('" + EscapeSqlValue(mergeCode) + "','Y','" + EscapeSqlValue(billtype_098) + "')";
            dt_receipttype = api._QueryData(sql_receipttype, DBNo);
            // The code treats the query status in [0,0] as follows: "0" means rows came back in
            // row 1, "1" means no row, and "-1" means the query failed with its error text in
            // [0,1].
            if (dt_receipttype[0, 0] == "0")
            {
                if (dt_receipttype[1, 0] == "N")
                {
                    ret[0] = "0";
                    ret[1] = "当前单号存在【快速收货】记录，无法使用【收货组盘】功能，请使用【快速收货】进行作业";
                    return ret;
                }
            }
            else
            {
                ret[0] = "-1";
                ret[1] = "提交失败";
                api.InLog("检测CL098分步式收货和快速收货控制失败", "错误信息:" + dt_receipttype[0, 1] + "\r\nsql语句: " + sql_receipttype, operatorCode, DBNo);
                return ret;
            }
            //《————————检测原始单子类型是否与批次内原始单一致结束————————》
            //检测商品能否超量收货
            string sql_checkcanovercharge;
            string[,] dt_checkcanovercharge;
            string asn_code = string.Empty;
            // For each line of the orders bound to mergeCode that carries invCode, this sums the
            // quantity already received in WH_RECEIPT plus WH_RECEIPT_backup. It returns that sum
            // with the header's billtype and ordertype. Only the first returned row is read
            // afterwards.
            sql_checkcanovercharge = "select ((select cast(isnull(sum(num),0) as float) from WH_RECEIPT Where warehousecode = a.warehouseCode and mergecode = '" + EscapeSqlValue(mergeCode)
                    + "' and invcode = b.invcode and orderbid = b.id)+(select cast(isnull(sum(num),0) as float) from WH_RECEIPT_backup Where warehousecode = a.warehouseCode and mergecode = '" + EscapeSqlValue(mergeCode) 
                    + "' and invcode = b.invcode and orderbid = b.id)) receiptnum,a.billtype,a.ordertype from PO_ORDER_H a,PO_ORDER_B b where a.ordercode = b.ordercode and b.invcode = '" + EscapeSqlValue(invCode) + "' and a.warehousecode = '" + EscapeSqlValue(warehouseCode) 
                    + "' and a.ordercode in (select ordercode from WH_MERGEBILL Where mergecode = '" + EscapeSqlValue(mergeCode) + "')";
            // With an ID the check is limited to that order line; an empty ID leaves every
            // matching line in the result, of which only the first is used.
            if (ID != string.Empty)
            {
                sql_checkcanovercharge += " and b.ID = " + SqlNumberValue(ID);
            }
            dt_checkcanovercharge = api._QueryData(sql_checkcanovercharge, DBNo);
            if (dt_checkcanovercharge[0, 0] == "0")
            {
                // The limit is orderNum + overchargeNum. Example: orderNum 10, overchargeNum 2,
                // already received 8: num 5 gives 13 > 12 and is rejected, while num 4 gives 12
                // and passes.
                if (decimal.Parse(num) + decimal.Parse(dt_checkcanovercharge[1, 0]) > decimal.Parse(overchargeNum) + decimal.Parse(orderNum))
                {
                    ret[0] = "1";
                    ret[1] = ht.GetPointInfo("Business_RealNumBiggerThanOrderNum", Language, DBNo);
                    return ret;
                }
                else
                {
                    // asn_code takes the header billtype and is later written to
                    // WH_RECEIPT.billtype. orderType is overwritten with the header value, which
                    // changes both the receipt lookup and the insert below.
                    asn_code = dt_checkcanovercharge[1, 1];
                    orderType = dt_checkcanovercharge[1, 2];
                }
            }
            else if (dt_checkcanovercharge[0, 0] == "1")
            {
                ret[0] = "1";
                ret[1] = ht.GetPointInfo("Business_OrderIsNotExistInv", Language, DBNo);
                return ret;
            }
            else
            {
                ret[0] = "-1";
                ht.InLog("ReceiptFunction.CommitReceipt,组盘收货提交，校验商品数量失败", dt_checkcanovercharge[0, 1] + " sql语句" + sql_checkcanovercharge, operatorCode, DBNo);
                ret[1] = ht.AlertFail();
                return ret;
            }
            
            //寻找预定收货库位
            string storageInfo = string.Empty;
            string[,] dt_storageInfo;
            string storage_code = string.Empty;
            string storage_area_code = string.Empty;
            string storageType = string.Empty;
            // Confirms that storageCode exists in the warehouse and that its area is mapped to the
            // given ERP corp and ERP warehouse.
            storageInfo = "select top 1 storagecode,a.areacode,erp_warehouseid,storagetype from bd_storageinfo a,bd_erpstoretoarea b where a.warehousecode = b.warehousecode and a.areacode = b.areacode and storagecode ='" + EscapeSqlValue(storageCode)+"' and b.erp_corp='"+EscapeSqlValue(erp_Corp)+"' and b.erp_warehouseid='"+EscapeSqlValue(erp_warehouseId)+"' and a.warehousecode ='" + EscapeSqlValue(warehouseCode)+"'";
            dt_storageInfo = api._QueryData(storageInfo, DBNo);

            // No row means the storage location is not mapped to the ERP warehouse of this order,
            // so the input is rejected rather than treated as a failure.
            if (dt_storageInfo[0, 0] == "1")
            {
                ret[0] = "1";
                ret[1] = ht.GetPointInfo("Business_StorageERPNotSameToOrder", Language,DBNo);
                return ret;
            }
            else if (dt_storageInfo[0, 0] == "-1")
            {
                ret[0] = "-1";
                ht.InLog("ReceiptFunction.CommitReceiptOne,快速收货提交，寻找库位失败", dt_storageInfo[0,1], operatorCode, DBNo);
                ret[1] = ht.AlertFail();
                return ret;
            }
            else
            {
               
                // The stock lookup below uses storage_code from this row, not the raw storageCode
                // argument.
                storage_code = dt_storageInfo[1, 0];
                storage_area_code = dt_storageInfo[1, 1];
                storageType = dt_storageInfo[1,3];
            }

            //调用CheckInStock方法检测是否符合入库标准           
            string[] retCheck=api.CheckInStock(warehouseCode, erp_Corp,erp_warehouseId,
                storageCode, storageCode, "", invCode, System.Convert.ToDecimal(num),
                System.Convert.ToDecimal(num), produceNum, expiryDate, "receiptone",
                api.g_System, Language, producenum_in, producenum_pro, producenum_sp, "");  
         
            if (retCheck[0] != "0")
            {
                ret[0] = "1";
                ret[1] = retCheck[1];
                return ret;
            }

            //指定都可以收货的话，检测库存是否已存在--只查可用库，不可用库和可用库内部批号要互斥
            string stock = "select id from wh_stock where warehousecode  = '" + EscapeSqlValue(warehouseCode) + "'  and storagecode  = '" + EscapeSqlValue(storage_code) + "' and invcode= '" + EscapeSqlValue(invCode) + "' and isnull(producedate,'') ='" + EscapeSqlValue(produceDate) + "' and isnull(expirydate,'') = '" + EscapeSqlValue(expiryDate) + "' and isnull(producenum,'') ='" + EscapeSqlValue(produceNum) + "' and isnull(producenum_in,'')='" + EscapeSqlValue(producenum_in) + "' and isnull(producenum_pro,'')='" + EscapeSqlValue(producenum_pro) + "' and isnull(producenum_supplier,'')='" + EscapeSqlValue(producenum_sp) + "'";//因为之前再写入Receipt之前做校验库存，所以库存存在不会返回异常
            string[,] dt_stock = api._QueryData(stock, DBNo);
            // An empty result is acceptable: receiving into a location with no matching stock row
            // is allowed.
            if (dt_stock[0, 0] == "1")
            {
                //DO NOTHING
            }
            else if (dt_stock[0, 0] == "-1")
            {
                ret[0] = "-1";
                ht.InLog("ReceiptFunction.CommitReceiptOne,收货提交，寻找库存失败", dt_stock[0, 1], operatorCode, DBNo);
                ret[1] = ht.AlertFail();
                return ret;
            }
            else
            {
                //如果库存存在的话
                storage_id = dt_stock[1, 0];
            }

            //获取可上传文件夹
            string FileUploadPath = string.Empty; string[] ret2 = new string[2];
            // The folder prefix returned here is stored in sys_UpLoadFile paths. On failure its
            // own result array is returned unchanged.
            ret2 = api.GetPDAUpLoadFliePath(operatorCode, DBNo);
            if (ret2[0] == "0")
            {
                FileUploadPath = ret2[1]; 
            }
            else
            {
                return ret2;
            }
            //保存Receipt
            try{
            // All writes go through oConn inside one transaction, so the receipt row and the photo
            // rows commit or roll back together.
            using (OdbcConnection conn = api.OpenConnection(DBNo)){

                if (conn != null)
                {
                    conn.Open();
                    using (OdbcConnEx oConn = new OdbcConnEx(conn))
                    {
                        try{
                                      string receiptCode=string.Empty;
                                      // Looks for an open receipt of the same operator with
                                      // identical keys and batch fields, status '0' or '1' and
                                      // warestatus '2'. An empty ID matches orderbid NULL, which
                                      // is what SqlNumberValue("") writes on insert, so repeated
                                      // commits on the same line merge into one row.
                                      string backLog = " select id from WH_RECEIPT Where warehousecode = '" + EscapeSqlValue(warehouseCode) + "' and mergecode = '" + EscapeSqlValue(mergeCode) + "' and storagecode = '" + EscapeSqlValue(storageCode)             
                                                  + "' and invcode = '" + EscapeSqlValue(invCode) + "'  and operatorcode='" + EscapeSqlValue(operatorCode) + "' and isnull(producedate,'') = '" + EscapeSqlValue(produceDate)
                                                  + "'and isnull(expirydate,'') = '" + EscapeSqlValue(expiryDate) + "' and isnull(producenum,'') = '" + EscapeSqlValue(produceNum) + "' and ordertype = '" + EscapeSqlValue(orderType)+ "' and erp_warehouseid='" + EscapeSqlValue(erp_warehouseId)
                                                  +"' and isnull(producenum_in,'')='"+EscapeSqlValue(producenum_in)+"' and isnull(producenum_pro,'')='"+EscapeSqlValue(producenum_pro)+"' and isnull(producenum_supplier,'')='"+EscapeSqlValue(producenum_sp)
                                                  +"' and status in('0','1') and warestatus ='2' and " + (ID == string.Empty ? "orderbid is null" : "orderbid = " + SqlNumberValue(ID));
                                         string[,] dt_receipt = api._QueryData(backLog, oConn);
                                         if (dt_receipt[0, 0] == "0")
                                         {
                                            receiptCode = dt_receipt[1, 0];
                                            // Merges the quantity into the found row. Example: a
                                            // stored num of 6 and num "4" give 10. receiptCode
                                            // keeps that row's id for the photo records.
                                            oConn.commandText = "update WH_RECEIPT set num = num + " + num + " Where id = " + receiptCode;
                                            oConn.ExecuteScalar();

                                         }
                                         else if (dt_receipt[0, 0] == "-1")
                                         {
                                             // A failed lookup undoes the transaction and reports
                                             // "-1" with a retry message.
                                             oConn.Rollback(); 
                                             ret[0] = "-1";
                                             ht.InLog("ReceiptFunction.CommitReceiptOne,快速收货提交，写入receipt，修改库存失败", dt_receipt[1,0], operatorCode, DBNo);
                                             ret[1] = ("校验组盘信息失败,请重试");
                                             return ret;
                                         }
                                         else if (dt_receipt[0, 0] == "1")
                                         {
                                              //写入receipt
                                              oConn.commandText = " insert into WH_RECEIPT(warehousecode,mergecode,palletcode,barcode,invcode,num,ordernum,expirydate,producedate,producenum,"
                                              +"operatorcode,status, ordertype,ownercode,warestatus,erp_warehouseid,erp_corp,receipttype,dodate,dotime,inbatch,storagecode,iscross,billtype,orderbid,producenum_in,producenum_pro,producenum_supplier) "
                                                   + "values ('" + EscapeSqlValue(warehouseCode) + "','" + EscapeSqlValue(mergeCode) + "','" + "','" + EscapeSqlValue(barCode) + "','" + EscapeSqlValue(invCode) + "'," + num + "," + orderNum + ",'"
                                                   + EscapeSqlValue(expiryDate) + "','" + EscapeSqlValue(produceDate) + "','" + EscapeSqlValue(produceNum) + "','" + EscapeSqlValue(operatorCode) + "','0','" + EscapeSqlValue(orderType) + "','"+ EscapeSqlValue(erp_Corp)+"','2','"+EscapeSqlValue(erp_warehouseId)+
                                                   "','"+ EscapeSqlValue(erp_Corp) + "','1',convert(varchar(10),getdate(),23),convert(varchar(10),getdate(),108),convert(varchar(10),getdate(),120),'"+EscapeSqlValue(storageCode)+"','Y','"+EscapeSqlValue(asn_code)+"',"+SqlNumberValue(ID)+",'"+EscapeSqlValue(producenum_in)+"','"+EscapeSqlValue(producenum_pro)+"','"
                                                   +EscapeSqlValue(producenum_sp)+"')";
                                              // The new row has an empty palletcode, status '0'
                                              // and warestatus '2', so the lookup above will find
                                              // it on the next commit. ownercode and erp_corp both
                                              // take erp_Corp. dodate uses convert style 23
                                              // (yyyy-mm-dd), dotime style 108 (hh:mi:ss), and
                                              // inbatch style 120 cut to ten characters, which is
                                              // again the date.
                                              oConn.ExecuteScalar();
                                              // @@IDENTITY is per session, so it has to run on
                                              // oConn, right after the insert, to return the id
                                              // generated by that insert.
                                              storageInfo = "SELECT @@IDENTITY";
                                              string[,] dt_storageID = api._QueryData(storageInfo, oConn);
                                              if (dt_storageID[0, 0] == "0")
                                              {
                                                  receiptCode = dt_storageID[1, 0];
                                              }
                                              else
                                              {
                                                  oConn.Rollback();
                                                  ret[0] = "-1";
                                                  ht.InLog("ReceiptFunction.CommitReceiptOne,快速收货提交，保存上传的照片失败，获取最新receipt的ID失败", "错误信息：\r\n" + dt_storageID[0, 1] + "sql语句:" + storageInfo, operatorCode, DBNo);
                                                  ret[1] = ("校验组盘信息失败,请重试");
                                                  return ret;
                                              }

                                         }
                                 // data is a JSON array of base64 images. A JSON null gives a null
                                 // list and skips photo handling, so the receipt still commits.
                                 List<string> pic = JsonConvert.DeserializeObject<List<string>>(data);
                                 if (pic != null)
                                 {
                                     // data_names holds the file names in the same order as the
                                     // images. If it has fewer entries than data, the indexing
                                     // throws and the catch rolls the receipt back.
                                     List<string> list_name = JsonConvert.DeserializeObject<List<string>>(data_names);
                                     for (int i = 0; i < pic.Count; i++)
                                     {
                                         // The raw bytes feed CutImage; the full-size image is
                                         // decoded separately from the same base64 text.
                                         byte[] imag = Convert.FromBase64String(pic[i]);
                                         Bitmap b = api.GetImageFromBase64(pic[i]);
                                         
                                         //22784 hand held control the picture not show,the guid will not Repetitive,16-07-22
                                         string guid = Guid.NewGuid().ToString("N");
                                         // Path.GetFileName drops any directory part of the client
                                         // name. Example: "photos/p1.jpg" becomes the 32-hex-digit
                                         // guid followed by "p1.jpg", so equal client names never
                                         // collide on disk.
                                         string fileName = guid + Path.GetFileName(list_name[i]);//用于保存图片名称
                                         // The medium copy comes from CutImage with 800 by 800 as
                                         // its bounds; its file name is the same guid-based name
                                         // with an "M" prefix.
                                         Bitmap b1 = api.GetImageFromBase64(api.CutImage(imag, 800, 800));
                                         string imgname_medium_300x300 = "M" + guid + Path.GetFileName(list_name[i]);

                                         //虚拟大图目录
                                         string dir = "~/upload/img_o/";
                                         //虚拟小图目录
                                         string dir_m = "~/upload/img_m/";


                                         //保存对应的图片到的PDA

                                         string virPath_0 = FileUploadPath + "img_o/" + fileName;
                                         // virPath values are built on the client upload folder
                                         // and go only into the database. serverpath values are
                                         // application-relative and are mapped to disk for saving.
                                         string virPath_m = FileUploadPath + "img_m/" + imgname_medium_300x300;

                                         string serverpath0 = dir + fileName;
                                         string serverpath_m = dir_m + imgname_medium_300x300;
                                         string sys_upload_file = "";
                                         // Server.MapPath turns the "~/upload/..." paths into
                                         // physical paths under the application root. Those
                                         // physical paths are both saved to disk and recorded in
                                         // the database.
                                         string realpath0 = api.Server.MapPath(serverpath0);
                                         string realpath_m = api.Server.MapPath(serverpath_m);


                                         //判断服务器虚拟目录对应的物理目录是否存在
                                         if (!Directory.Exists(api.Server.MapPath(dir)) == true)
                                         {
                                             //将虚拟目录装换为物理目录
                                             Directory.CreateDirectory(api.Server.MapPath(dir));
                                         }
                                         // Each folder is created on first use. CreateDirectory
                                         // also creates missing parent folders.
                                         if (!Directory.Exists(api.Server.MapPath(dir_m)) == true)
                                         {
                                             //将虚拟目录装换为物理目录
                                             Directory.CreateDirectory(api.Server.MapPath(dir_m));
                                         }

                                         //保存图片到对应的目录
                                         b.Save(realpath0);
                                         // The files are written before their database row. They
                                         // are outside the transaction, so a later rollback leaves
                                         // them on disk.
                                         b1.Save(realpath_m);


                                         // Each photo gets one sys_UpLoadFile row keyed by
                                         // receiptCode (merged or newly inserted). operatorCode
                                         // fills both Upwaveno and UpLoadMan, and the date and
                                         // time come from dbo.getdatetime.
                                         sys_upload_file = string.Format("insert into sys_UpLoadFile(ordercode,FileNames,FilePath_O,FilePath_M,FilePath_Real_O,FilePath_Real_M,warehousecode,producenum,receiptid,invcode,Upwaveno,UpLoadMan,UpLoadDate,UpLoadTime) values ('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}','{10}','{11}',dbo.getdatetime('date'),dbo.getdatetime('time'))",
                                             EscapeSqlValue(mergeCode), EscapeSqlValue(list_name[i]), EscapeSqlValue(virPath_0), EscapeSqlValue(virPath_m), EscapeSqlValue(realpath0), EscapeSqlValue(realpath_m), EscapeSqlValue(warehouseCode), EscapeSqlValue(produceNum), receiptCode,EscapeSqlValue(invCode),EscapeSqlValue(operatorCode),EscapeSqlValue(operatorCode));

                                         oConn.commandText = sys_upload_file;
                                         oConn.ExecuteScalar();
                                        }
                                 }
                     
                             // The status is set before Commit. If Commit throws, the catch resets
                             // it to "-1".
                             ret[0] = "0";
                             oConn.Commit();
                       }catch(Exception ex){

                             // Any exception in the save or photo steps undoes every row written
                             // on oConn and logs the failing source line together with the
                             // message.
                             oConn.Rollback();
                             ret[0] = "-1";
                             ht.InLog("检测托盘信息失败,抛出异常", ht.getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, operatorCode, DBNo);
                             ret[1] = ht.AlertFail();
                             return ret;
                       
                       }
                    }
                }
            }
            }          
            catch (Exception ex)
            {
                // Catches exceptions from opening the connection and any exception that escapes
                // the inner handler, for example one thrown by Rollback itself.
                ret[0] = "-1";
                ht.InLog("检测托盘信息失败,抛出异常", ht.getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, operatorCode, DBNo);
                ret[1] = ht.AlertFail();
                return ret;
            }
            return ret;
        } 
        #endregion
        //############################################V4.1.3.5版本############################################//
        /// <summary>
        /// 温室采摘组盘收货，服务方法CommitReceipt_GreenHouse
        /// </summary>
        /// <param name="cl057"></param>
        /// <returns></returns>
        public string[] CommitReceipt_GreenHouse(string warehouseCode, string palletcode,string invCode,
            string produceDate, string produceNum, string expiryDate,
            string cl057,  string num, string operatorCode,
            string qualityDayNum, string DBNo, string Language, string producenum_in,
            string producenum_pro, string producenum_sp,string inventorygroup,string containertype)
        {
            // Only the first row of each query is read. The function result decides whether the
            // product may be received this way.
            string[] ret = new string[2];
            string sql = string.Empty;
            string isgreenhouse = string.Empty;
            string[,] dt;
            //检测是否是温室采摘商品
            sql = "select dbo.getisgreenhouse('"+EscapeSqlValue(invCode)+"','"+EscapeSqlValue(warehouseCode)+"')";
            dt = api._QueryData(sql, DBNo);
            if (dt[0, 0] == "0")
            {
                // A NULL function result is read as "N", which means rejection; only "Y" lets the
                // submit continue.
                isgreenhouse = dt[1, 0] == null ? "N" : dt[1, 0];
                
                if (isgreenhouse != "Y")
                {
                    ret[0] = "1";
                    ret[1] = ("该商品不是温室采摘商品，不能提交");
                    return ret;
                }
                    
            }
            else if (dt[0, 0] == "1")
            {
                // No row means the product has no logistics attributes to evaluate, which is
                // reported as a business rejection.
                ret[0] = "1";
                ret[1] = ("该商品未维护物流属性，请维护后重试");
                return ret;
            }
            else
            {
                ret[0] = "-1";
                ret[1] = "提交失败";
                api.InLog("温室采摘组盘提交，检测商品是否是温室采摘商品失败", "错误信息:" + dt[0, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                return ret;
            }

            try
            {
                using (OdbcConnection conn = api.OpenConnection(DBNo))
                {

                    if (conn != null)
                    {
                        conn.Open();
                        using (OdbcConnEx oConn = new OdbcConnEx(conn))
                        {
                            try
                            {

                                string[,] dt_backLog;

                                //如果存在则删除，因为以前创建的垃圾数据，所以这里进行修改
                                sql = " select id,status from WH_RECEIPT Where    palletcode='" + EscapeSqlValue(palletcode)+"' and billtype='A'  and operatorcode='" + EscapeSqlValue(operatorCode)+"' and   warehousecode = '" + EscapeSqlValue(warehouseCode) + "'";

                                // Finds this operator's earlier greenhouse receipt (billtype 'A')
                                // on the same pallet; only the first row is examined.
                                dt_backLog = api._QueryData(sql, oConn);
                                if (dt_backLog[0, 0] == "0")
                                {
                                    
                                    // Any status other than "0" means the pallet has already been
                                    // weighed, according to the message, and the row may no longer
                                    // be replaced.
                                    if (dt_backLog[1, 1] != "0")
                                    {
                                        oConn.Rollback();
                                        ret[0] = "1";
                                        ret[1] = "该托盘已称重，无法修改";
                                        return ret;
                                    }
                                    // The pending row is deleted and then re-created below with a
                                    // fresh merge code, so a resubmit replaces the earlier entry
                                    // instead of adding to it.
                                    oConn.commandText = "delete from  WH_RECEIPT   Where id = " + dt_backLog[1, 0];
                                    oConn.ExecuteScalar();
                                    
                                }
                                else if (dt_backLog[0, 0] == "-1")
                                {
                                    oConn.Rollback();
                                    ret[0] = "-1";
                                    ht.InLog("ReceiptFunction.CommitReceiptOne,快速收货提交，写入receipt，修改库存失败", dt_backLog[1, 0], operatorCode, DBNo);
                                    ret[1] = ("校验组盘信息失败,请重试");
                                    return ret;
                                }
                                else if (dt_backLog[0, 0] == "1")
                                {
                                    //如果不存 则 将托盘 占用
                                    string[] ret2 = CheckPalletcodeStatus_Standard(warehouseCode, palletcode,operatorCode, DBNo);
                                    //锁住托盘
                                    if (ret2[0] != "0")
                                    {
                                        // The pallet status check runs only when the pallet has no
                                        // pending row. A pallet that already had one is not
                                        // checked again, and any non-"0" result is returned as is.
                                        oConn.Rollback();
                                        return ret2;
                                    }

                                }                                

                                //提交组盘
                                //交货单信息参数
                                string mergeCode = string.Empty;

                                // Each submit draws a new bill code with the "GH" prefix as its
                                // merge code. A failure returns the generator's own result.
                                string[] retFinalBillCode = api.GetFinalBillCode(warehouseCode, "GH", operatorCode, DBNo);
                                if (retFinalBillCode[0] == "0")
                                {
                                    mergeCode = retFinalBillCode[1];

                                }
                                else
                                {
                                    return retFinalBillCode;
                                }

                                // The quantity goes into containercnt, not num. ordertype is 'D'
                                // and billtype is 'A', the value the lookup above searches for,
                                // and storagecode and the ERP fields stay empty. isgreenhouse
                                // stores the checked flag, which is "Y" at this point.
                                sql = " insert into WH_RECEIPT(warehousecode,mergecode,palletcode,invcode,containercnt,inventorygroup,expirydate,producedate,producenum,operatorcode,status, ordertype,ownercode,warestatus,erp_warehouseid,erp_corp,receipttype,dodate,dotime,inbatch,storagecode,iscross,billtype,producenum_in,producenum_pro,producenum_supplier,isgreenhouse,containertype) "
                                    + "values ('" + EscapeSqlValue(warehouseCode) + "','" + EscapeSqlValue(mergeCode) + "','" + EscapeSqlValue(palletcode) + "','" + EscapeSqlValue(invCode) + "'," + SqlNumberValue(num) + ",'" + EscapeSqlValue(inventorygroup) + "','" + EscapeSqlValue(expiryDate) + "','" + EscapeSqlValue(produceDate) + "','" + EscapeSqlValue(produceNum) + "','" + EscapeSqlValue(operatorCode) + "','0','D','','2','','','1',convert(varchar(10),getdate(),23),convert(varchar(10),getdate(),108),convert(varchar(10),getdate(),120),'','Y','A','" + EscapeSqlValue(producenum_in) + "','" + EscapeSqlValue(producenum_pro) + "','" + EscapeSqlValue(producenum_sp) + "','"+ EscapeSqlValue(isgreenhouse) + "','"+EscapeSqlValue(containertype)+"')";
                                oConn.commandText = sql;
                                oConn.ExecuteScalar();

                                //锁住托盘inv
                                string[] ret_occupy = OccupyPalletCode(warehouseCode, palletcode, DBNo,false);
                                // The code treats "E" from OccupyPalletCode as success, with SQL
                                // text in the second element. Any other status is returned to the
                                // caller as is.
                                if (ret_occupy[0] != "E")
                                {
                                    oConn.Rollback();
                                    return ret_occupy;
                                }
                                // The returned statement runs on oConn, so occupying the pallet
                                // commits or rolls back together with the receipt insert.
                                sql = ret_occupy[1];
                                oConn.commandText = sql;
                                oConn.ExecuteScalar();

                                ret[0] = "0";


                                oConn.Commit();
                            }
                            catch (Exception ex)
                            {
                                oConn.Rollback();
                                ret[0] = "-1";
                                // The last SQL text assigned to sql is appended, which points to
                                // the statement that was running when the exception was thrown.
                                ht.InLog("温室采摘入库提交失败,抛出异常", ht.getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message + "\r\nsql语句:" + sql, operatorCode, DBNo);
                                ret[1] = ht.AlertFail();
                                return ret;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ret[0] = "-1";
                ht.InLog("温室采摘入库提交失败,抛出异常", ht.getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message + "\r\nsql语句:" + sql, operatorCode, DBNo);
                ret[1] = ht.AlertFail();
                return ret;
            }
            return ret;
        }
        //############################################V6.1.3_2.5版本_加包装入库############################################//
        /// <summary>
        /// 组盘收货，服务方法：CommitReceipt
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="palletcode"></param>
        /// <param name="invCode"></param>
        /// <param name="produceDate"></param>
        /// <param name="produceNum"></param>
        /// <param name="expiryDate"></param>
        /// <param name="cl057"></param>
        /// <param name="num"></param>
        /// <param name="operatorCode"></param>
        /// <param name="qualityDayNum"></param>
        /// <param name="DBNo"></param>
        /// <param name="Language"></param>
        /// <param name="producenum_in"></param>
        /// <param name="producenum_pro"></param>
        /// <param name="producenum_sp"></param>
        /// <param name="erp_warehouseid"></param>
        /// <param name="ownercode"></param>
        /// <param name="custcode_out"></param>
        /// <param name="zrzxcode"></param>
        /// <param name="deptno"></param>
        /// <param name="BoxRule"></param>
        /// <param name="BoxCnt"></param>
        /// <param name="ErpReceiptType"></param>
        /// <param name="YLLY"></param>
        /// <param name="YLBZ"></param>
        /// <param name="YLPC"></param>
        /// <returns></returns>
        public string[] CommitReceipt_Simple(string warehouseCode, string palletcode, string invCode,
            string produceDate, string produceNum, string expiryDate,
            string cl057, string num, string operatorCode,
            string qualityDayNum, string DBNo, string Language, string producenum_in,
            string producenum_pro, string producenum_sp, string erp_warehouseid, string ownercode, 
            string custcode_out, string zrzxcode, string deptno,
            string BoxRule, string BoxCnt, string ErpReceiptType, string YLLY, string YLBZ, string YLPC)
        {
            // On success ret[1] carries the generated batch number, which the client needs for the
            // packed goods.
            string[] ret = new string[2];
            string sql = string.Empty;
            string batch = string.Empty;
            string[,] dt;


            try
            {
                using (OdbcConnection conn = api.OpenConnection(DBNo))
                {

                    if (conn != null)
                    {
                        conn.Open();
                        using (OdbcConnEx oConn = new OdbcConnEx(conn))
                        {
                            try
                            {
                                string str_inbatch = string.Empty;
                                // Calls CreateUnCode_RK with a NULL invcode. The output parameters
                                // come back as one row: the error number in column 0 and the
                                // result text in column 1.
                                sql = "DECLARE @result_errno int, @result varchar(4096) EXEC\t[dbo].[CreateUnCode_RK] @invcode = NULL, @operatorcode = N'" + EscapeSqlValue(operatorCode) + "', @result_errno = @result_errno OUTPUT, @result = @result OUTPUT SELECT\t@result_errno as N'@result_errno', @result as N'@result' ";
                                // This runs through DBNo on its own connection, outside oConn's
                                // transaction, so the batch number is taken even if the inserts
                                // below roll back.
                                dt = api._QueryData(sql, DBNo);

                                if (dt[0, 0] == "0")
                                {
                                    // The procedure's error number must be "0". Any other value is
                                    // a failure, and its result text is logged.
                                    if (dt[1, 0] == "0")
                                    {
                                        str_inbatch = dt[1, 1];
                                        batch = str_inbatch;
                                    }
                                    else
                                    {
                                        oConn.Rollback();
                                        ret[0] = "-1";
                                        ret[1] = "提交失败";
                                        api.InLog("获取入库批次失败", "错误信息：\r\n" + dt[1, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);

                                        return ret;
                                    }
                                }
                                else if (dt[0, 0] == "-1")
                                {
                                    oConn.Rollback();
                                    ret[0] = "-1";
                                    ret[1] = "提交失败";
                                    api.InLog("获取入库批次失败", "错误信息：\r\n" + dt[0, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);

                                    return ret;
                                }
                                //获取带前缀单号
                                string mergeCode = string.Empty;
                                // The merge code is a fresh bill code with the "SI" prefix. If it
                                // cannot be drawn, the generator's result is returned.
                                string[] retFinalBillCode = api.GetFinalBillCode(warehouseCode, "SI", operatorCode, DBNo);
                                if (retFinalBillCode[0] == "0")
                                {
                                    mergeCode = retFinalBillCode[1];

                                }
                                else
                                {
                                    return retFinalBillCode;
                                }
                                //入库单的生产批号放入批次
                                sql = " insert into WH_RECEIPT(warehousecode,mergecode,palletcode,invcode,num,expirydate,producedate,producenum,operatorcode,status, ordertype,ownercode,warestatus,erp_warehouseid,erp_corp,receipttype,dodate,dotime,inbatch,storagecode,iscross,billtype,producenum_in,producenum_pro,producenum_supplier,deptno,zrzxcode,custcode_out,isgreenhouse,BoxRule,BoxCnt,ErpReceiptType,YLLY,YLBZ,YLPC) "
                                    + "values ('" + EscapeSqlValue(warehouseCode) + "','" + EscapeSqlValue(mergeCode) + "','" + EscapeSqlValue(palletcode) + "','" + EscapeSqlValue(invCode) + "'," + SqlNumberValue(num) + ",'" + EscapeSqlValue(expiryDate) + "','" + EscapeSqlValue(produceDate) + "','" + EscapeSqlValue(batch) + "','" + EscapeSqlValue(operatorCode) + "','0','D','" + EscapeSqlValue(ownercode) + "','2','" + EscapeSqlValue(erp_warehouseid) + "','" + EscapeSqlValue(ownercode) + "','1',convert(varchar(10),getdate(),23),convert(varchar(10),getdate(),108),convert(varchar(10),getdate(),120),'','Y','J','" + EscapeSqlValue(producenum_in) + "','" + EscapeSqlValue(producenum_pro) + "','" + EscapeSqlValue(producenum_sp) + "','" + EscapeSqlValue(deptno) + "','" + EscapeSqlValue(zrzxcode) + "','" + EscapeSqlValue(custcode_out) + "','N'," + SqlNumberValue(BoxRule) + "," + SqlNumberValue(BoxCnt) + ",'" + EscapeSqlValue(ErpReceiptType) + "','" + EscapeSqlValue(YLLY) + "','" + EscapeSqlValue(YLBZ) + "','" + YLPC.Replace("'","''") + "')";
                                // The generated batch is stored as producenum. ownercode fills
                                // both ownercode and erp_corp, billtype is 'J' and isgreenhouse is
                                // 'N'. BoxRule and BoxCnt go through SqlNumberValue, so
                                // non-numeric values are written as NULL.
                                oConn.commandText = sql;
                                oConn.ExecuteScalar();

                                //包装入库生成批次的时候，写入产地表
                                sql ="insert into wh_ProduceNumInfo_2096(producenum,custcode,ordercode,IsNoOrder,AddMan,AddDate,AddTime) values('"+EscapeSqlValue(batch)+"','"+EscapeSqlValue(custcode_out)+"','','Y','"+ EscapeSqlValue(operatorCode)+ "',dbo.getdatetime('date'),dbo.getdatetime('time'))";
                                // Records the new batch for custcode_out in the batch-origin table
                                // with no order code and IsNoOrder 'Y', inside the same
                                // transaction as the receipt row.
                                oConn.commandText = sql;
                                oConn.ExecuteScalar();

                                ret[0] = "0";
                                // The batch is returned even though the insert stored it as
                                // producenum, so the client can label the goods with it.
                                ret[1] = batch;
                                oConn.Commit();
                            }
                            catch (Exception ex)
                            {
                                oConn.Rollback();
                                ret[0] = "-1";
                                ht.InLog("包装入库入库提交失败,抛出异常", ht.getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message + "\r\nsql语句:" + sql, operatorCode, DBNo);
                                ret[1] = ht.AlertFail();
                                return ret;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ret[0] = "-1";
                ht.InLog("包装入库入库提交失败,抛出异常", ht.getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message + "\r\nsql语句:" + sql, operatorCode, DBNo);
                ret[1] = ht.AlertFail();
                return ret;
            }
            return ret;
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal. Example:
            // "O'Neil" becomes "O''Neil". A null stays null, which string concatenation turns into
            // empty text.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 数值参数校验，非数值时写入NULL
        /// </summary>
        private static string SqlNumberValue(string value)
        {
            // Returns text for an unquoted SQL numeric position: null or empty gives the literal
            // NULL.
            if (string.IsNullOrEmpty(value))
            {
                return "NULL";
            }
            decimal parsed;
            // Parsing uses the invariant culture with float styles, so "12.5" and "1e3" pass while
            // "12,5" and "abc" give NULL.
            if (decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
            {
                // The caller's original text is returned, not the parsed decimal, so a value such
                // as "1e3" keeps its original notation in the SQL.
                return value;
            }
            return "NULL";
        }
    }
}
