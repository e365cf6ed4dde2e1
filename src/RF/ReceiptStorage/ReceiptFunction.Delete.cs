/*
 * Deletes pallet-assembly receipt rows and frees their pallets, and also looks up item master data
 * for greenhouse receiving. Each public method builds SQL text with values escaped by SqlText,
 * then reads through api._QueryData or api.QueryDataList. Each returns a two-element string array:
 * slot 0 is a status code ("0" success, "1" or "-1" refusal or error) and slot 1 is a message or
 * JSON. Both delete methods run their checks in the same order: the receipt must exist and be
 * unconfirmed, then shelving data and order status must allow the delete. Backup-and-delete
 * statements then go out in one ExecSQLS call, and ReleasePalletCode runs only after that call
 * succeeds, so the deleted rows no longer hold the pallet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RF;
using WMSService;
using Newtonsoft.Json;
using System.Web.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using DevComponents.DotNetBar.Controls;
using WmsTools;

namespace RF.ReceiptStorage
{
    public partial class ReceiptFunction
    {
        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value">原始值</param>
        /// <returns></returns>
        private static string SqlText(string value)
        {
            // Doubling each single quote keeps the value inside its SQL literal; for example a'b
            // becomes a''b. Null stays null, and when it is concatenated into a string it
            // contributes nothing.
            return value == null ? null : value.Replace("'", "''");
        }
        /// <summary>
        /// 获取商品信息
        /// </summary>
        /// <param name="warehouseCode">仓库编号</param>
        /// <param name="invCode">条码</param>
        /// <returns></returns>
        public string[] GetInvInfo_SYLEVO(string warehouseCode, string invCode,string DBNo)
        {
            string[] arr = new string[2];
            List<Dictionary<string, Object>> listResult = new List<Dictionary<string, Object>>();
            string strSQL = string.Empty;
            strSQL = " select c.invcode,c.invname,c.unitcode,c.invspec,d.isreceiptrate,cast(d.receiptrate as float) as receiptrate"
                   + " ,d.isbackrate,cast(d.backrate as float) as backrate,d.qualitydaynum, d.ctrstatus,d.ispiece,dbo.getunitname(c.unitcode) AS unitname"
                   + ",isnull(d.isUniqueCode,'N') AS isUniqueCode,isnull(d.invtype,'0') AS InvType,dbo.GetInvZpNum(c.invcode) zpnum,d.ctrdate,d.IsProducenum_In,d.Isproducenum_Pro,d.Isproducenum_supplier,d.isgreenhouse from BD_INVENTORYINFO c,BD_INVENTORY_PROPERTY d where  d.invcode = c.invcode "
                   + " and c.invcode = '" + SqlText(invCode) + "' and d.warehousecode = '" + SqlText(warehouseCode) + "'";

            // The code treats the first dictionary as a status entry carrying errNo and the item
            // rows as following it. So a single element means the item/warehouse pair has no
            // master or logistics-property data.
            listResult = api.QueryDataList(strSQL, DBNo);
            if (listResult.Count == 1)
            {
                arr[0] = pf.GetDictionaryValue(listResult[0], "errNo");
                arr[1] = "商品没有商品主档或未维护物流属性";
                return arr;
            }
            else if (listResult.Count > 2)
            {
                // More than two entries means the status entry plus at least two item rows, so the
                // item has duplicate master or property records for this warehouse.
                arr[0] = "1";
                arr[1] = "商品存在多条主档或物流属性信息，请联系系统管理员";
                return arr;
            }
            else
            {
                // Dropping the status entry leaves the item row at index 0. Only an explicit "N"
                // in isgreenhouse refuses; any other value lets the row be serialized as a JSON
                // array.
                listResult.RemoveAt(0);
                if (listResult[0]["isgreenhouse"].ToString()=="N")
                {
                    arr[0] = "1";
                    arr[1] = "该商品不属于温室采摘，无法使用温室采摘入库功能";
                    return arr;
                }
                arr[0] = "0";
                arr[1] = JsonConvert.SerializeObject(listResult);
            }
            return arr;
        }
        /// <summary>
        /// 删除组盘信息
        /// </summary>
        /// <param name="warehouseCode">仓库编号</param>
        /// <param name="mergeCode">上架单号</param>
        /// <param name="operatorCode">员工编号</param>
        /// <param name="id">组盘信息表wh_receipt;主键ID</param>
        /// <returns></returns>
        public string[] DeleteReceipt(string warehouseCode, string mergeCode, string operatorCode,string id,string DBNo)
        {
            string[] arr = new string[2];
            string PalletCode = string.Empty;
            string strStatus = string.Empty;
            string warestatus = string.Empty;
            List<string> listSQL = new List<string>();
            // A pipe-separated id list is turned into quoted SQL list items; for example "12|15"
            // becomes 12','15, which the surrounding quotes in the filter turn into an in-list of
            // '12' and '15'.
            string tmpid = SqlText(id).Replace("|","\',\'");
            // One filter string serves the select, the backup insert and the delete, so all three
            // work on the same rows for this warehouse, merge, operator and id list.
            string whReceiptStrWhere = " Where warehousecode = '"+SqlText(warehouseCode)+"' and mergecode = '"+SqlText(mergeCode)+"' and id  in (' "+tmpid+"\') and operatorcode = '"+SqlText(operatorCode)+"'";
            //还原托盘状态
            string strSQL = "select palletcode,status,warestatus from WH_RECEIPT " + whReceiptStrWhere;
            // The returned grid holds the status in cell [0,0]: "0" means rows were found, "1"
            // none, "-1" failure with the message in [0,1]; data starts at row 1. Only row 1 is
            // read, so with several ids the status checks and the released pallet come from the
            // first row returned.
            string[,] ArrStr = api._QueryData(strSQL,DBNo);
            if (ArrStr[0, 0] == "0")
            {
                PalletCode = ArrStr[1, 0];
                strStatus = ArrStr[1, 1];
                warestatus = ArrStr[1, 2];
                if (strStatus != "0")
                {
                    arr[0]="1";
                    arr[1] = "组盘信息已经确认,无法删除";
                     return arr;
                }
                // Once warestatus is no longer unAllocated, shelving rows may exist in wh_instock.
                // This lookup searches them for rows of the given id whose realnum is null or
                // zero. A "1" result, meaning no such row, refuses the delete, and "-1" reports a
                // query error.
                if (warestatus != WmsTools.OrderStatus.ClsStatus.AllocateStatus.unAllocated)
                {
                    strSQL = "select id from wh_instock where receiptid='" + SqlText(id) + "' and isnull(realnum,0)=0";
                    string[,] ArrSts1 = api._QueryData(strSQL, DBNo);
                    if (ArrSts1[0, 0] == "1")
                    {
                        arr[0] = "1";
                        arr[1] = "该商品已有上架信息，不能删除";
                        return arr;
                    }
                    else if (ArrSts1[0, 0] == "-1")
                    {
                        arr[0] = "-1";
                        arr[1] = "查询已上架信息出错!请检查！";
                        return arr;
                    }
                }
                // This finds orders in the merge whose header status is not '1'. Any hit ("0")
                // means an order has moved past that status, so its lines may no longer be
                // deleted.
                strSQL = "select ordercode from  po_order_h where exists (select  ordercode from wh_mergebill where mergecode='" + SqlText(mergeCode) + "' and ordercode=po_order_h.ordercode) and orderstatus<>'1'";
                string[,] ArrSts = api._QueryData(strSQL, DBNo);
                if (ArrSts[0, 0] == "0")
                {
                    arr[0] = "-1";
                    arr[1] = "订单已确认不能删除明细！";
                    return arr;
                }
                if (ArrSts[0, 0] == "-1")
                {
                    arr[0] = "-1";
                    arr[1] = "查询订单状态失败！请检查！";
                    return arr;
                }
                //删除时记录删除人和删除日期
                strSQL = "insert into  WH_RECEIPT_delbak(ID,warehousecode,mergecode,palletcode,barcode,invcode,num,expirydate,producedate,inbatch,dodate,dotime,operatorcode,status,ordertype,producenum,ownercode,warestatus,ordercode,tmppalletcode,erp_warehouseid,erp_corp,receipttype,ordernum,isCross,storagecode,delman,deldate,deltime)\r\n                             select ID,warehousecode,mergecode,palletcode,barcode,invcode,num,expirydate,producedate,inbatch,dodate,dotime,operatorcode,status,ordertype,producenum,ownercode,warestatus,ordercode,tmppalletcode,erp_warehouseid,erp_corp,receipttype,ordernum,isCross,storagecode,'" + SqlText(operatorCode) + "',convert(varchar(10),getdate(),120),convert(varchar(8),getdate(),108) from  WH_RECEIPT " + whReceiptStrWhere;
                // Each backup insert is queued ahead of its delete so the rows are copied while
                // they still exist. delman is the operator, and deldate (style 120, yyyy-mm-dd)
                // and deltime (style 108, hh:mm:ss) come from the database server clock.
                listSQL.Add(strSQL);

                strSQL = "delete from  WH_RECEIPT " + whReceiptStrWhere;
                listSQL.Add(strSQL);
                //暂存库位转入库时记录删除历史
                strSQL = "insert into wh_instock_delbak(ID,receiptid,warehousecode,palletcode,storagecode,realstoragecode,storagetype,invcode,num,realnum,mergecode,inbatch,dodate,bdotime,edotime,operatorcode,Status,producenum,producedate,expirydate,qualitydaynum,ordertype,ownercode,tmppalletcode,checkcyflag,receiptdate,receipttime,wh_check_diff_flwid,receipttype,erp_corp,erp_warehouseid,delman,deldate,deltime)\r\n                             select ID,receiptid,warehousecode,palletcode,storagecode,realstoragecode,storagetype,invcode,num,realnum,mergecode,inbatch,dodate,bdotime,edotime,operatorcode,Status,producenum,producedate,expirydate,qualitydaynum,ordertype,ownercode,tmppalletcode,checkcyflag,receiptdate,receipttime,wh_check_diff_flwid,receipttype,erp_corp,erp_warehouseid,'" + SqlText(operatorCode) + "',convert(varchar(10),getdate(),120),convert(varchar(8),getdate(),108) from  wh_instock  Where warehousecode = '" + SqlText(warehouseCode) + "' and mergecode = '" + SqlText(mergeCode) + "' and receiptid  in ('"+tmpid+"') and operatorcode = '" + SqlText(operatorCode) + "'";
                listSQL.Add(strSQL);

                // wh_instock rows are matched by receiptid against the same id list. The preceding
                // insert has already copied them to wh_instock_delbak before this delete removes
                // them.
                strSQL = "delete from  wh_instock Where warehousecode = '" + SqlText(warehouseCode) + "' and mergecode = '" + SqlText(mergeCode) + "' and receiptid  in ('" + tmpid + "') and operatorcode = '" + SqlText(operatorCode) + "'";
                listSQL.Add(strSQL);
                //删除组盘信息的时候同时删除扫描序列号
                strSQL = "delete from  wh_receipt_UniqueCode where warehousecode = '" + SqlText(warehouseCode) + "' and mergecode = '" + SqlText(mergeCode) + "' and Receiptid  in ('" + tmpid + "') and scanman = '" + SqlText(operatorCode) + "'";
                // Serial-number rows store the scanning operator in scanman, so that column stands
                // in for operatorcode in this filter.
                listSQL.Add(strSQL);
                // All five statements go out in one ExecSQLS call. A non-"0" result is returned
                // unchanged, and the pallet is not released.
                string[] returnStr = api.ExecSQLS(listSQL.ToArray(), DBNo);
                if (returnStr[0] == "0")
                {
                    //仓库编号,托盘编号
                    string[] returnstr = ReleasePalletCode(warehouseCode, PalletCode, DBNo);
                    // The pallet release runs only after the deletes have succeeded. If the
                    // release fails, its result is returned even though the receipt rows are
                    // already gone.
                    if (returnstr[0] != "0")
                    {
                        return returnstr;
                    }
                }
                else
                {
                    return returnStr;
                }
                // On success arr[1] stays null, so callers get only the "0" status.
                arr[0]="0";
            }
            else if(ArrStr[0,0] == "1")
            {
                arr[0]="1";
                arr[1]="未找到该组盘信息,请检查";
            }
            // This is a separate if, not part of the else-if chain. A failed lookup is reported
            // with status "1" and a retry message.
            if (ArrStr[0, 0] == "-1")
            {
                arr[0] = "1";
                arr[1] = "校检组盘信息出错,请重试";
            }
            return arr;
            
        }
        /// <summary>
        /// 删除一条组盘信息，非扫码操作 
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="operatorCode"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public string[] DeleteReceipt_One(string warehouseCode, string operatorCode, string id,string DBNo)
        {
            string[] arr = new string[2];
            string PalletCode = string.Empty;
            string strStatus = string.Empty;
            string warestatus = string.Empty;
            // A single id is matched by equality and no merge code is passed in. The order check
            // below finds the merge from the receipt row itself.
            string whReceiptStrWhere = " Where id='" + SqlText(id) + "'" +
                          "   and operatorcode = '" + SqlText(operatorCode) + "' and warehousecode = '" + SqlText(warehouseCode) + "'";
            //还原托盘状态
            string strSQL = "select palletcode,status,warestatus from WH_RECEIPT " + whReceiptStrWhere;
            string[,] ArrStr = api._QueryData(strSQL, DBNo);
            if (ArrStr[0, 0] == "0")
            {
                PalletCode = ArrStr[1, 0];
                strStatus = ArrStr[1, 1];
                warestatus = ArrStr[1, 2];
                if (strStatus != "0")
                {
                    arr[0] = "1";
                    arr[1] = "组盘信息已经确认,无法删除";
                    return arr;
                }
                if (warestatus != WmsTools.OrderStatus.ClsStatus.AllocateStatus.unAllocated)
                {
                    // This check looks for wh_instock rows of the id whose realnum is above zero.
                    // If any exist ("0"), quantity has already been shelved and the delete is
                    // refused.
                    strSQL = "select id from wh_instock where receiptid='" + SqlText(id) + "' and isnull(realnum,0)>0";
                    string[,] ArrStr1 = api._QueryData(strSQL, DBNo);
                    if (ArrStr1[0, 0] == "0")
                    {
                        arr[0] = "1";
                        arr[1] = "该商品已有上架信息，不能删除";
                        return arr;
                    }
                    else if (ArrStr1[0, 0] == "-1")
                    {
                        arr[0] = "-1";
                        arr[1] = "查询已上架信息出错!请检查！";
                        return arr;
                    }
                }
                // The merge code comes from a subquery on wh_receipt by id. It still resolves here
                // because the receipt row is deleted only later.
                strSQL = "select ordercode from  po_order_h where exists (select  ordercode from wh_mergebill where mergecode=(select mergecode from wh_receipt where id='" + SqlText(id) + "') and ordercode=po_order_h.ordercode) and orderstatus<>'1'";
                string[,] ArrSts = api._QueryData(strSQL, DBNo);
                if (ArrSts[0, 0] == "0")
                {
                    arr[0] = "-1";
                    arr[1] = "订单已确认不能删除明细！";
                    return arr;
                }
                if (ArrSts[0, 0] == "-1")
                {
                    arr[0] = "-1";
                    arr[1] = "查询订单状态失败！请检查！";
                    return arr;
                }
                // There are four statements in fixed order: receipt backup, receipt delete,
                // shelving backup, shelving delete. The backup inserts leave out the ID column, so
                // the backup tables assign their own.
                string[] SQL = new string[4];
                SQL[0] = "insert into  WH_RECEIPT_delbak(warehousecode,mergecode,palletcode,barcode,invcode,num,expirydate,producedate,inbatch,dodate,dotime,operatorcode,status,ordertype,producenum,ownercode,warestatus,ordercode,tmppalletcode,erp_warehouseid,erp_corp,receipttype,ordernum,isCross,storagecode,delman,deldate,deltime)\r\n                             select warehousecode,mergecode,palletcode,barcode,invcode,num,expirydate,producedate,inbatch,dodate,dotime,operatorcode,status,ordertype,producenum,ownercode,warestatus,ordercode,tmppalletcode,erp_warehouseid,erp_corp,receipttype,ordernum,isCross,storagecode,'" + SqlText(operatorCode) + "',convert(varchar(10),getdate(),120),convert(varchar(8),getdate(),108) from  WH_RECEIPT " + whReceiptStrWhere;

                SQL[1] = "delete from  WH_RECEIPT " + whReceiptStrWhere;
                //暂存库位转入库时记录删除历史
                SQL[2] = "insert into wh_instock_delbak(receiptid,warehousecode,palletcode,storagecode,realstoragecode,storagetype,invcode,num,realnum,mergecode,inbatch,dodate,bdotime,edotime,operatorcode,Status,producenum,producedate,expirydate,qualitydaynum,ordertype,ownercode,tmppalletcode,checkcyflag,receiptdate,receipttime,wh_check_diff_flwid,receipttype,erp_corp,erp_warehouseid,delman,deldate,deltime)\r\n                             select receiptid,warehousecode,palletcode,storagecode,realstoragecode,storagetype,invcode,num,realnum,mergecode,inbatch,dodate,bdotime,edotime,operatorcode,Status,producenum,producedate,expirydate,qualitydaynum,ordertype,ownercode,tmppalletcode,checkcyflag,receiptdate,receipttime,wh_check_diff_flwid,receipttype,erp_corp,erp_warehouseid,'" + SqlText(operatorCode) + "',convert(varchar(10),getdate(),120),convert(varchar(8),getdate(),108) from  wh_instock  Where warehousecode = '" + SqlText(warehouseCode) + "'  and receiptid  = '" + SqlText(id) + "' and operatorcode = '" + SqlText(operatorCode) + "'";
                SQL[3] = "delete from  wh_instock Where warehousecode = '" + SqlText(warehouseCode) + "' and receiptid = '" + SqlText(id) + "' and operatorcode = '" + SqlText(operatorCode) + "'";
                string[] returnStr = api.ExecSQLS(SQL, DBNo);
                // ReleasePalletCode runs only when the batch returns "0"; any other result is
                // passed back as is.
                if (returnStr[0] == "0")
                {
                    //仓库编号,托盘编号
                    string[] returnstr = ReleasePalletCode(warehouseCode, PalletCode, DBNo);
                    if (returnstr[0] != "0")
                    {
                        return returnstr;
                    }
                }
                else
                {
                    return returnStr;
                }
                arr[0] = "0";
            }
            else if (ArrStr[0, 0] == "1")
            {
                arr[0] = "1";
                arr[1] = "未找到该组盘信息,请检查";
            }
            if (ArrStr[0, 0] == "-1")
            {
                arr[0] = "1";
                arr[1] = "校检组盘信息出错,请重试";
            }
            return arr;
        }
        /// <summary>
        /// 释放托盘
        /// </summary>
        /// <param name="warehouseCode">仓库编号</param>
        /// <param name="palletCode">托盘编号</param>
        /// <returns></returns>
        public string[] ReleasePalletCode(string warehouseCode, string palletCode,string DBNo)
        {
            string[] arr = new string[2];
            string strSQL = string.Empty;
            // The pallet returns to usestatus '0' only if it is currently '1' and nothing still
            // refers to it. That means no stock row, no receipt outside status/warestatus '2', no
            // instock row with Status '0', no pick or packing-pick task in status '2'/'3', no
            // packing line in '3', '4' or 'f', and no recheck or move task outside status '3'. If
            // any reference remains, the update matches no row.
            strSQL = "update bd_palletinfo set usestatus='0' where warehousecode = '" + SqlText(warehouseCode) + "' and palletcode = '" + SqlText(palletCode) + "' and usestatus ='1' and  palletcode not in( select  palletcode from wh_stock ) and palletcode not in(select palletcode from wh_receipt  where status <>'2' and warestatus <>'2' )  and palletcode not in(select palletcode  from wh_instock where Status ='0') and palletcode not in(select tpalletcode from wh_pick where taskstatus in('2','3')) and palletcode not in(select palletcode from wh_rechecktask where status <>'3') and palletcode not in(select tpalletcode from wh_pickbz_h where taskstatus in('2','3')) and palletcode not in(select palletcode from wh_pickbz_b where orderstatus in('3','4','f')) and palletcode not in(select tpalletcode from wh_task_movegoods where status <>'3')";
            // The ExecSQL result array is returned unchanged, so its status code follows ExecSQL's
            // convention.
            string[] returnstr = api.ExecSQL(strSQL, DBNo);
            return returnstr;
        }
    }
}
