/*
 * PDA web methods for grade change, meaning moving a stock row from one product code to another
 * grade's code. Commit_QCScan converts at once: it validates the request, picks a free stock row,
 * and either relabels that row or merges it into an identical row of the target product. It
 * records a finished QC order and saves any photos, all in one transaction. Commit_QCApply_CP
 * instead files a pending inspection application and freezes the row; GetQCInfo_CP reads such an
 * application back. The two GetInvInfo methods list stock at a location for the PDA. All methods
 * share the status-code conventions of _QueryData, and SqlLiteralText quotes every text value
 * placed in SQL.
 */
using System;
using System.IO;
using System.Web.Services;
using Newtonsoft.Json;
using System.Data.Odbc;
using System.Drawing;
using System.Drawing.Imaging;
using NPOI.OpenXmlFormats.Dml;
using WMSService.HZ;
using WmsTools.OrderStatus;
using WmsTools;
using NPOI.SS.Util;
using System.Collections.Generic;

namespace WMSService
{
    /// <summary>
    ///  PDA相关WebService
    /// </summary>
    public partial class WmsImpl : System.Web.Services.WebService
    {
        /// <summary>
        /// 提交等级转换
        /// </summary>
        /// <param name="warehousecode">仓库编号</param>
        /// <param name="producenum">批次</param>
        /// <param name="data">附加图片base64编码前图片文件路径</param>
        /// <param name="data_names">附加图片base64编码前图片文件名</param>
        /// <param name="Y_invcode">原产品代码</param>
        /// <param name="N_invcode">原转换后产品代码</param>
        /// <param name="remark">备注</param>
        /// <param name="zrzx">责任中心</param>
        /// <param name="ProCJ">生产车间</param>
        /// <param name="userID">用户</param>
        /// <param name="DBNo">ERP账套</param>
        [WebMethod(Description = "提交等级转换", EnableSession = false)]
        public string[] Commit_QCScan(string warehousecode,string producenum,string data, string data_names,
            string Y_invcode, string N_invcode,string remark,string zrzx,string ProCJ,string userID, string DBNo)
        {
            // r carries a status code in [0] and a message in [1]. This method uses "1" for a
            // request the user can correct, "-1" for a database or exception failure, and "0" for
            // success; every exit overwrites the initial value.
            string[] r = new string[2] { "-999", "未知错误" };
            string sql = string.Empty;
            string stockid = string.Empty;
            string num = string.Empty;
            string HB_Stockid = string.Empty;
            // An ordinal, case-sensitive comparison. Choosing the same code as the current one is
            // refused before any database work is done.
            if (Y_invcode == N_invcode)
            {
                r[0] = "1";
                r[1] = "当前选择的等级与库存等级相同，不需要修改";
                return r;
            }
            if (zrzx == string.Empty)
            {
                r[0] = "1";
                r[1] = "请选择责任中心";
                return r;
            }
            if (ProCJ == string.Empty)
            {
                r[0] = "1";
                r[1] = "请选择部门";
                return r;
            }
            // A pending scan-type QC order (status '0', billtype '0') for this batch and warehouse
            // blocks direct conversion. In every _QueryData check below, [0,0] "0" means at least
            // one row came back with data from row 1 on, "1" means no rows, and "-1" means the
            // query failed.
            sql = @"select id from QC_order_h where producenum='" + SqlLiteralText(producenum) + "' and status='0' and billtype='0' and warehousecode='" + SqlLiteralText(warehousecode) + "'";
            string[,] data_check = _QueryData(sql, DBNo);
            if (data_check[0, 0] == "0")
            {
                r[0] = "1";
                r[1] = "存在该批次的检验申请，请使用【等级检验】功能进行操作";
                return r;
            }
            else if (data_check[0, 0] == "-1")
            {
                r[0] = "-1";
                r[1] = "提交失败";
                InLog("等级转换提交，检测当前批次是否有未完成的检验单失败", "错误信息:\r\n" + sql + "\r\nsql语句：" + sql, userID, DBNo);
                return r;
            }
            stockid = string.Empty;
            //根据产品编码和自建批次获取ID
            sql = "select id from wh_stock where invcode='" + SqlLiteralText(Y_invcode) + "' and  producenum='" + SqlLiteralText(producenum) + "'  and warehousecode='" + SqlLiteralText(warehousecode) + "' and num-isnull(tasknum,0)>0";
            data_check = _QueryData(sql, DBNo);
            if (data_check[0, 0] == "1")
            {
                r[0] = "1";
                r[1] = "该批次已没有可用库存，无法修改";
                return r;
            }
            else if (data_check[0, 0] == "-1")
            {
                r[0] = "-1";
                r[1] = "提交失败";
                InLog("等级转换提交，检测批次库存是否存在失败", "错误信息:\r\n" + sql + "\r\nsql语句：" + sql, userID, DBNo);
                return r;
            }
            // Only the first matching row is converted even if several qualify. The id is later
            // spliced into SQL without quotes as a numeric value.
            stockid = data_check[1, 0];//获取可用的库位ID
            //判断获取该库位下可用库存大于0的库存详细信息
            sql = @"select isnull(producenum,'')
                   ,isnull(expirydate,''),isnull(producedate,'')
                   ,isnull(producenum_in,''),isnull(producenum_pro,'')
                    ,isnull(producenum_supplier,''),isnull(erp_warehouseid,'')
                    ,isnull(ownercode,''),isnull(num,0) from wh_stock where id=" + stockid + "  and num-isnull(tasknum,0)>0";
            // Re-reads the chosen row's identifying attributes with nulls turned into empty
            // strings, so they compare directly with the isnull(...,'') terms of the merge search.
            // It also repeats the free-quantity test in case the row changed since the previous
            // query.
            data_check = _QueryData(sql, DBNo);
            if (data_check[0, 0] == "1")
            {
                r[0] = "1";
                r[1] = "该库位不存在可转换的库存，请检查库位与批次信息是否正确";
                return r;
            }
            else if (data_check[0, 0] == "-1")
            {
                r[0] = "-1";
                r[1] = "提交失败";
                InLog("等级转换提交，检测当前库位是否有待转换批次的库存信息失败", "错误信息:\r\n" + sql + "\r\nsql语句：" + sql, userID, DBNo);
                return r;
            }
            // Values are read by column position in the select above. num is the row's whole
            // quantity, not the free part, and that whole quantity is what the conversion moves.
            string producenum_temp = data_check[1, 0];//自建批次（成品批次）
            string expirydate = data_check[1, 1];//失效日期
            string producedate= data_check[1, 2];//生产日期
            string producenum_in = data_check[1, 3];//内部批次
            string producenum_pro = data_check[1, 4];//生产批次
            string producenum_supplier = data_check[1, 5];//供应商批次
            string erp_warehouseid = data_check[1, 6];//子库
            string ownercode = data_check[1, 7];//货主
            num = data_check[1, 8];//数量
            //根据产品编码和其它标签信息判断相同产品在可用库位上是否有该批次存在
            sql = @"select id from wh_stock where id<>" + stockid + "  and invcode='" + SqlLiteralText(N_invcode) + "' and isnull(producenum,'')='" + SqlLiteralText(producenum_temp) + "' and isnull(producedate,'')='" + SqlLiteralText(producedate) + "' and isnull(expirydate,'')='" + SqlLiteralText(expirydate) + "' and " +
                " isnull(producenum_in,'')='" +
                    SqlLiteralText(producenum_in) + "' and isnull(producenum_pro,'')='" + SqlLiteralText(producenum_pro) + "' and isnull(producenum_supplier,'')='" + SqlLiteralText(producenum_supplier) + "' and isnull(erp_warehouseid,'')='" + SqlLiteralText(erp_warehouseid) + "' and num-isnull(tasknum,0)>0" +
                    " and warehousecode='" + SqlLiteralText(warehousecode) + "' and isnull(ownercode,'')='" + SqlLiteralText(ownercode) + "' and isnull(storagecode,'')=(select isnull(storagecode,'') from wh_stock where id=" + stockid + ") and (select isnull(tasknum,0) from wh_stock where id=" + stockid + ")=0";
            // Searches for a different row that already holds the target product with every
            // attribute equal: batch, dates, the three extra batch numbers, sub-warehouse, owner,
            // warehouse and the same location as the source. It also needs free quantity, and it
            // only matches when the source row has no task quantity. "No rows" is not an error
            // here; it simply means there is nothing to merge into.
            data_check = _QueryData(sql, DBNo);
            if (data_check[0, 0] == "0")
            {
                // A non-empty HB_Stockid selects the merge path inside the transaction. An empty
                // one relabels the source row in place.
                HB_Stockid = data_check[1, 0];
            }
            else if (data_check[0, 0] == "-1")
            {
                r[0] = "-1";
                r[1] = "提交失败";
                InLog("等级转换提交，检测转换后编码在相同库位上是否有信息完全一致的库存失败", "错误信息:\r\n" + sql + "\r\nsql语句：" + sql, userID, DBNo);
                return r;
            }
            // Any stock-count document on this row whose status is not '3' or 'x' blocks the
            // conversion.
            sql = @"select id from wh_stock_checkvouch where status not in ('3','x') and stockid=" + stockid;
            data_check = _QueryData(sql, DBNo);
            if (data_check[0, 0] == "0")
            {
                r[0] = "1";
                r[1] = "该库位该批次的库存正在盘点，不能进行等级转换";
                return r;
            }
            else if (data_check[0, 0] == "-1")
            {
                r[0] = "-1";
                r[1] = "提交失败";
                InLog("等级转换提交，检测当前库位是否有盘点任务占用失败", "错误信息:\r\n" + sql + "\r\nsql语句：" + sql, userID, DBNo);
                return r;
            }
            //创建新的等级检验单
            string qcno = string.Empty;
            // The QC order number is obtained before the transaction opens. A failure array from
            // GetFinalBillCode is returned to the caller unchanged.
            string[] it = GetFinalBillCode(warehousecode, "QC", userID, DBNo);
            if (it[0] != "0")
            {
                return it;
            }
            else
            {
                qcno = it[1];
            }
            //插入图片

            string hzrq = string.Empty;
            // hzrq is the prefix for the upload-relative image paths stored in sys_UpLoadFile. A
            // failure result is passed back as is.
            string[] result = GetPDAUpLoadFliePath(userID, DBNo);
            if (result[0] == "0")
            {
                hzrq = result[1];
            }
            else
            {
                return result;
            }
            #region
            // The outer finally disposes the connection on every exit, including the early return
            // from the inner catch.
            OdbcConnection myConn = OpenConnection(DBNo);
            try
            {
                if (myConn != null)
                {
                    myConn.Open();
                    // Every statement below runs through exec and is committed together at the
                    // end. Any exception rolls all of them back.
                    using (OdbcConnEx exec = new OdbcConnEx(myConn))
                    {
                        try
                        {
                            #region
                            // The header copies warehouse, owner, sub-warehouse, quantity, batch
                            // and location from the source row, using status '1' and billtype '0'.
                            // The scan conversion is therefore stored as an already finished
                            // order, which does not trip the pending-order check at the top of
                            // this method.
                            sql = @"insert into  QC_order_h(warehousecode,ordercode,orderdate,ordertime,status,erp_corp,erp_warehouseid,QCremark,num,QCMan,QCDate,QCTime,producenum,deptno,zrzxcode,billtype,storagecode) " +
                                " select warehousecode,'" + SqlLiteralText(qcno) + "',dbo.getdatetime('date'),dbo.getdatetime('time'),'1',ownercode,erp_warehouseid,'" + SqlLiteralText(remark) + "',num,'" + SqlLiteralText(userID) + "',dbo.getdatetime('date'),dbo.getdatetime('time'),producenum,'" +
                                    SqlLiteralText(ProCJ) + "','" + SqlLiteralText(zrzx) + "','0',storagecode from wh_stock where id=" + stockid;
                            exec.commandText = sql;
                            exec.ExecuteScalar();
                            // The body row must be written before the stock row is touched,
                            // because it reads the old invcode (stored as Y_invcode), num and ID
                            // from wh_stock. In the merge path that row is deleted shortly
                            // afterwards.
                            sql = "insert into QC_order_b(ordercode,producenum,Y_invcode,N_invcode,num,containertype,containercnt,erp_corp,erp_warehouseid,StockID) select '" + SqlLiteralText(qcno) +
                                "',producenum,invcode,'" + SqlLiteralText(N_invcode) + "',num,containertype,containercnt,ownercode,erp_warehouseid,ID from  wh_stock where id=" + stockid;
                            exec.commandText = sql;
                            exec.ExecuteScalar();
                            
                            // When there is no merge target, the row keeps its id and quantity and
                            // only its product code changes. The negative change is built and run
                            // while the row still has the old code, and the positive change after
                            // the update, when it has the new code.
                            if(HB_Stockid==string.Empty)
                            {
                                // num is parsed from the query text. For example, "12.5" gives a
                                // change of -12.5 here and +12.5 after the update, so the net
                                // quantity is unchanged.
                                sql = pf.GetStockChangeSQL(-1 * decimal.Parse(num), stockid, stockid,
                                    ClsStatus.TaskBillType.levelChange, "1");
                                exec.commandText = sql;
                                exec.ExecuteScalar();
                                sql = "update wh_stock set invcode='" + SqlLiteralText(N_invcode) +  "' where id=" + stockid;
                                exec.commandText = sql;
                                exec.ExecuteScalar();
                                sql = pf.GetStockChangeSQL(decimal.Parse(num), stockid, stockid,
                                    ClsStatus.TaskBillType.levelChange, "1");//改变新的等级库存数量
                                exec.commandText = sql;
                                exec.ExecuteScalar();
                            }
                            else
                            {
                                // Merge path: post the negative change for the source row, delete
                                // it, and add its quantity to the target row. Then post the
                                // positive change from the source id to the target id with flag
                                // "0" instead of "1". For example, a source of 5 and a target of
                                // 20 leave one row of 25.
                                sql = pf.GetStockChangeSQL(-1 * decimal.Parse(num), stockid, stockid,
                                    ClsStatus.TaskBillType.levelChange, "1");//改变当前非等级库存数量
                                exec.commandText = sql;
                                exec.ExecuteScalar();
                                sql = "delete from  wh_stock where id=" + stockid;
                                exec.commandText = sql;
                                exec.ExecuteScalar();//删除等级库存信息
                                // num is inserted as raw text, so it must be the numeric string
                                // read from wh_stock above.
                                sql = "update wh_stock set num=num+"+num+" where id=" + HB_Stockid;
                                exec.commandText = sql;
                                exec.ExecuteScalar();//合并等级库存
                                sql = pf.GetStockChangeSQL(decimal.Parse(num), stockid, HB_Stockid,
                                    ClsStatus.TaskBillType.levelChange, "0");//改变新的等级库存数量
                                exec.commandText = sql;
                                exec.ExecuteScalar();
                            }
                            // data is a JSON array of base64 images and data_names is a parallel
                            // JSON array of file names, paired by index. A JSON null yields no
                            // photos. A names list shorter than the image list throws inside the
                            // try and rolls back the whole conversion.
                            List<string> lst = JsonConvert.DeserializeObject<List<string>>(data);
                            if (lst != null)
                            {
                                List<string> data_name = JsonConvert.DeserializeObject<List<string>>(data_names);
                                //开始保存上传图片
                                for (int j = 0; j < lst.Count; j++)
                                {
                                    //开始保存上传图片
                                    Byte[] fileData = Convert.FromBase64String(lst[j]);
                                    // Each photo is stored twice: the decoded original, and a
                                    // second image built from the bytes that CutImage returns for
                                    // 800 by 800.
                                    Image img = GetImageFromBase64(lst[j]);
                                    string file_guid = System.Guid.NewGuid().ToString("N");
                                    // The 32-hex-digit GUID ("N" format, no hyphens) prefixed to
                                    // the supplied name keeps repeated names apart.
                                    // Path.GetFileName drops any directory part, so
                                    // "C:\pics\a.jpg" becomes "<guid>a.jpg", and the second copy
                                    // gets an extra "M" prefix.
                                    string fileName = file_guid + Path.GetFileName(data_name[j]);//保存文件名
                                    Image img_o = GetImageFromBase64(CutImage(fileData, 800, 800));
                                    string fileName_o = "M" + file_guid + Path.GetFileName(data_name[j]);//保存文件名
                                    string bcldjwjm = "~/upload/img_o/";
                                    string bcldjwjm_o = "~/upload/img_m/";
                                    string hzrq_pic = hzrq + "img_o/" + fileName;
                                    string hzrq_pic_o = hzrq + "img_m/" + fileName_o;
                                    string scldjwjm = bcldjwjm + fileName;
                                    string scldjwjm_o = bcldjwjm_o + fileName_o;
                                    // Server.MapPath turns the app-relative paths into physical
                                    // ones, and the two target folders are created on first use.
                                    string bcldjwjlj = Server.MapPath(scldjwjm);
                                    string bcldjwjlj_o = Server.MapPath(scldjwjm_o);
                                    if (!Directory.Exists(Server.MapPath(bcldjwjm)))
                                    {
                                        Directory.CreateDirectory(Server.MapPath(bcldjwjm));
                                    }
                                    if (!Directory.Exists(Server.MapPath(bcldjwjm_o)))
                                    {
                                        Directory.CreateDirectory(Server.MapPath(bcldjwjm_o));
                                    }
                                    img.Save(bcldjwjlj);
                                    img_o.Save(bcldjwjlj_o);
                                    // One sys_UpLoadFile row per photo links it to the QC order
                                    // number, holding both the hzrq-based relative paths and the
                                    // physical paths, with UpWaveNo fixed at "0".
                                    sql = string.Format("insert into sys_UpLoadFile(warehousecode,ordercode,FilePath_O,FilePath_M,FilePath_Real_O,FilePath_Real_M,FileNames,UpLoadMan,UpLoadDate,UpLoadTime,UpWaveNo) " +
                                "values ('{0}', '{1}', '{2}', '{3}','{4}','{5}','{6}','{7}',dbo.getdatetime('date'),dbo.getdatetime('time'),'{8}')", SqlLiteralText(warehousecode), SqlLiteralText(qcno), SqlLiteralText(hzrq_pic), SqlLiteralText(hzrq_pic_o), SqlLiteralText(bcldjwjlj), SqlLiteralText(bcldjwjlj_o), SqlLiteralText(data_name[j]), SqlLiteralText(userID), "0");
                                    exec.commandText = sql;
                                    exec.ExecuteScalar();
                                }
                            }
                            #endregion
                            // Reached only after every stock statement and every photo row has
                            // succeeded.
                            exec.Commit();
                        }
                        catch (Exception ex)
                        {
                            // Rolls back, closes the connection and logs the exception. The log
                            // includes the source row located from the stack trace and the last
                            // SQL text built, which is the statement that failed if the failure
                            // came from the database.
                            exec.Rollback();
                            myConn.Close();
                            HzTemplet hz = new HzTemplet();
                            r[0] = "-1";
                            r[1] = "提交失败";
                            InLog("等级转换提交失败，抛出异常", hz.getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message + " \r\n sql语句:" + sql,userID, DBNo);
                            return r;
                        }
                    }
                }
            }
            finally
            {
                if (myConn != null)
                    myConn.Dispose();
            }
            #endregion
            // Reached after a committed transaction.
            r[0] = "0";
            r[1] = "操作成功";
            return r;
        }
        /// <summary>
        /// 获取等级转换扫描库存信息
        /// </summary>
        /// <param name="warehouseCode">仓库</param>
        /// <param name="StorageCode">库位</param>
        /// <param name="userID"></param>
        /// <param name="DBNo">账套号</param>
        /// <returns></returns>
        [WebMethod(Description = "获取等级转换扫描库存信息", EnableSession = false)]
        public string[][] GetInvInfo_StorageCode(string warehouseCode, string StorageCode, string userID, string DBNo)
        {
            //根据条形码获取该条形码的库存
            string sql = string.Empty;
            string[,] data_check = null;
            // Lists stock rows at the scanned location that have a positive num; unlike
            // Commit_QCScan, task quantity is not subtracted. The column order is fixed because
            // the check below reads the greenhouse flag at index 4.
            sql = @"select dbo.getinvname(invcode),cast(num as float),dbo.GetErpWarehouseIDName_new(erp_warehouseid,warehousecode,ownercode),invcode,dbo.getisgreenhouse(invcode,warehousecode),ownercode,ID,dbo.FormatStorageCode_Full(storagecode) from wh_stock where storagecode='"
         + SqlLiteralText(StorageCode) + "' and warehousecode='" + SqlLiteralText(warehouseCode) + "' and num>0";
            data_check = _QueryData(sql, DBNo);
            // The reply reuses the query result: the message goes into [0,1] of the status row,
            // and StringArrayToArray converts the grid to a jagged array.
            if (data_check[0, 0] == "1")
            {
                data_check[0, 1] = "该库位没有可转换的库存";
                return StringArrayToArray(data_check);
            }
            else if (data_check[0, 0] == "-1")
            {
                data_check[0, 1] = "查询库存失败";
                InLog("根据库位获取库存信息失败", "错误信息:" + data_check[0, 1] + "\r\nsql语句:" + sql, userID, DBNo);
                return StringArrayToArray(data_check);
            }
            else
            {
                // Only the first data row's greenhouse flag is checked. When it is "Y", the status
                // stays "0", the message cell carries the redirect text, and the rows are still
                // returned.
                if (data_check[1, 4] == "Y")
                {
                    data_check[0, 0] = "0";
                    data_check[0, 1] = "该批次对应的商品是温室商品，请使用半成品相关功能";
                    return StringArrayToArray(data_check);
                }
                else
                {
                    return StringArrayToArray(data_check);
                }
            }
        }
        /// <summary>
        /// 获取等级转换扫描库存信息
        /// </summary>
        /// <param name="warehouseCode">仓库</param>
        /// <param name="StorageCode">库位</param>
        /// <param name="userID"></param>
        /// <param name="DBNo">账套号</param>
        /// <returns></returns>
        [WebMethod(Description = "获取等级转换扫描库存信息", EnableSession = false)]
        public string[][] GetInvInfo_Producenum(string warehouseCode, string StorageCode, string Producenum,string userID, string DBNo)
        {
            //根据条形码获取该条形码的库存
            string sql = string.Empty;
            string[,] data_check = null;
            // Same columns as the location lookup, plus the main unit at index 8 and quantity in
            // packages at index 9. For example, num 24 with a package size of 6 gives 4.
            sql = @"select dbo.getinvname(invcode),cast(num as float),dbo.GetErpWarehouseIDName_new(erp_warehouseid,warehousecode,ownercode),invcode,dbo.getisgreenhouse(invcode,warehousecode),ownercode,ID,dbo.FormatStorageCode_Full(storagecode),dbo.getMainUnit(invcode,warehousecode),cast(num/dbo.getpackage(invcode) as float) from wh_stock where storagecode='"
                + SqlLiteralText(StorageCode) + "' and producenum='" + SqlLiteralText(Producenum) + "' and warehousecode='" + SqlLiteralText(warehouseCode) + "' and num>0";
            data_check = _QueryData(sql, DBNo);
            if (data_check[0, 0] == "1")
            {
                data_check[0, 1] = "该库位没有批次为【" + Producenum + "】库存";
                return StringArrayToArray(data_check);

            }
            else if (data_check[0, 0] == "-1")
            {
                data_check[0, 1] = "查询库存失败";
                InLog("根据库位和批次获取库存信息失败", "错误信息:" + data_check[0, 1] + "\r\nsql语句:" + sql, userID, DBNo);
                return StringArrayToArray(data_check);
            }
            else
            {
                // Row 0 holds the status, so more than two rows means more than one product in
                // this batch at this location. The status "C" asks the PDA to let the user pick
                // one.
                if (data_check.GetLongLength(0) > 2)
                {
                    data_check[0, 0] = "C";
                    data_check[0, 1] = "该批次对应多种商品，请选择需要进行转换的商品";
                    return StringArrayToArray(data_check);
                }
                else
                {
                    if (data_check[1, 4] == "Y")
                    {
                        data_check[0, 0] = "0";
                        data_check[0, 1] = "该批次对应的商品是温室商品，请使用半成品相关功能";
                        return StringArrayToArray(data_check);
                    }
                    else
                    {
                        return StringArrayToArray(data_check);
                    }
                }
            }
        }
        /// <summary>
        /// 等级转换成品商品提交
        /// </summary>
        /// <param name="warehousecode">仓库编号</param>
        /// <param name="storagecode">库位编码</param>
        /// <param name="data">附加图片base64编码前图片文件路径</param>
        /// <param name="data_names">附加图片base64编码前图片文件名</param>
        /// <param name="N_invcode">原转换后产品代码</param>
        /// <param name="remark">备注</param>
        /// <param name="zrzx">责任中心</param>
        /// <param name="ProCJ">生产车间</param>
        /// <param name="userID">用户</param>
        /// <param name="DBNo">ERP账套</param>
        [WebMethod(Description = "等级转换成品商品提交", EnableSession = false)]
        public string[] Commit_QCApply_CP(string warehousecode, string storagecode, string data, string data_names,
             string N_invcode, string remark, string zrzx, string ProCJ, string userID,string StockID, string DBNo)
        {
            string[] r = new string[2] { "-999", "未知错误" };
            string sql = string.Empty;
            // pf.IfNull results are compared with the empty string, so both the chosen stock row
            // and the scanned location must be supplied.
            if (pf.IfNull(StockID) == string.Empty)
            {
                r[0] = "1";
                r[1] = "请选择原等级";
                return r;
            }          
            if (pf.IfNull(storagecode) == string.Empty)
            {
                r[0] = "1";
                r[1] = "请先扫描库位";
                return r;
            }
            if (zrzx == string.Empty)
            {
                r[0] = "1";
                r[1] = "请选择责任中心";
                return r;
            }
            if (ProCJ == string.Empty)
            {
                r[0] = "1";
                r[1] = "请选择部门";
                return r;
            }
            //判断转换的目标是否和原来的商品是同一个
            string[,] check_result = null;
            string old_invcode = string.Empty;
            string old_invname = string.Empty;
            // Reads the current product code of the chosen row to refuse a same-grade request. If
            // the row does not exist, nothing is refused here and old_invname stays empty; the
            // positive-quantity check below then rejects the request.
            sql = @"select invcode,dbo.getinvname(invcode) from wh_stock where ID='" + SqlLiteralText(StockID) + "'";
             check_result = _QueryData(sql, DBNo);
            if (check_result[0,0]=="0")
            {
                if (check_result[1,0]==N_invcode)
                {
                    r[0] = "1";
                    r[1] = "当前选择的等级与库存等级相同，不需要修改";
                    return r;
                }
                old_invcode = check_result[1, 0];
                old_invname = check_result[1, 1];
            }
            else if (check_result[0, 0] == "-1")
            {
                r[0] = "-1";
                r[1] = "提交失败";
                InLog("成品待检申请提交，检测新等级与库存等级是否一致失败", "错误信息:\r\n" + sql + "\r\nsql语句：" + sql, userID, DBNo);
                return r;
            }
            // Any pending order (status '0') already tied to this StockID blocks a second
            // application, whatever its billtype.
            sql = @"select id from QC_order_h where StockID='"+SqlLiteralText(StockID)+"' and status='0' and warehousecode='" + SqlLiteralText(warehousecode) + "'";
            check_result  = _QueryData(sql, DBNo);
            if (check_result[0, 0] == "0")
            {
                r[0] = "1";
                r[1] = "已存在库位【"+ storagecode + "】上商品【"+ old_invname + "】的检验申请，不能重复申请";
                return r;
            }
            else if (check_result[0, 0] == "-1")
            {
                r[0] = "-1";
                r[1] = "提交失败";
                InLog("成品待检申请提交，检测当前批次是否有未完成的检验单失败", "错误信息:\r\n" + sql + "\r\nsql语句：" + sql, userID, DBNo);
                return r;
            }
            // Requires a positive num; task-reserved quantity is not subtracted here.
            sql = @"select id from wh_stock where ID='" +SqlLiteralText(StockID)+"' and num>0";
            check_result = _QueryData(sql, DBNo);
            if (check_result[0, 0] == "1")
            {
                r[0] = "1";
                r[1] = "该商品已没有可用库存，无法修改";
                return r;
            }
            else if (check_result[0, 0] == "-1")
            {
                r[0] = "-1";
                r[1] = "提交失败";
                InLog("成品待检申请提交，检测商品库存是否存在失败", "错误信息:\r\n" + sql + "\r\nsql语句：" + sql, userID, DBNo);
                return r;
            }
            // The same open stock-count check as the direct conversion uses.
            sql = @"select id from wh_stock_checkvouch where status not in ('3','x') and stockid='" + SqlLiteralText(StockID) + "'";
            check_result = _QueryData(sql, DBNo);
            if (check_result[0, 0] == "0")
            {
                r[0] = "1";
                r[1] = "该库位该批次的库存正在盘点，不能进行等级转换";
                return r;
            }
            else if (check_result[0, 0] == "-1")
            {
                r[0] = "-1";
                r[1] = "提交失败";
                InLog("等级转换提交，检测当前库位是否有盘点任务占用失败", "错误信息:\r\n" + sql + "\r\nsql语句：" + sql, userID, DBNo);
                return r;
            }
            //创建新的等级检验单
            string qcno = string.Empty;
            string[] it = GetFinalBillCode(warehousecode, "QC", userID, DBNo);
            if (it[0] != "0")
            {
                return it;
            }
            else
            {
                qcno = it[1];
            }
            //插入图片
            string hzrq = string.Empty;
            string[] result = GetPDAUpLoadFliePath(userID, DBNo);
            if (result[0] == "0")
            {
                hzrq = result[1];
            }
            else
            {
                return result;
            }
            #region
            OdbcConnection myConn = OpenConnection(DBNo);
            try
            {
                if (myConn != null)
                {
                    myConn.Open();
                    using (OdbcConnEx exec = new OdbcConnEx(myConn))
                    {
                        try
                        {
                            // The application is saved as pending (status '0') with billtype '1',
                            // the stock id and the location. Those are exactly the columns that
                            // the duplicate check above and GetQCInfo_CP filter on, so the row
                            // stays blocked until its status changes.
                            sql = @"insert into  QC_order_h(warehousecode,ordercode,orderdate,ordertime,makercode,status,erp_corp,erp_warehouseid,remark,invcode,producenum,num,zrzxcode,deptno,StockID,billtype,storagecode) " +
                                " select  warehousecode,'" + SqlLiteralText(qcno) + "',dbo.getdatetime('date'),dbo.getdatetime('time'),'" + SqlLiteralText(userID) + "','0',ownercode,erp_warehouseid,'" + SqlLiteralText(remark) + "',invcode,producenum,num,'" + SqlLiteralText(zrzx) + "','"+
                                    SqlLiteralText(ProCJ)+"',ID,'1',storagecode from wh_stock where id='" + SqlLiteralText(StockID) + "'";
                            exec.commandText = sql;
                            exec.ExecuteScalar();
                            // The requested grade goes into A_invcode rather than N_invcode;
                            // GetQCInfo_CP returns it as the first column.
                            sql = @"insert into QC_order_b(ordercode,producenum,Y_invcode,A_invcode,num,containertype,containercnt,erp_corp,erp_warehouseid,StockID) select '" + SqlLiteralText(qcno) +
                                "',producenum,invcode,'" + SqlLiteralText(N_invcode) + "',num,containertype,containercnt,ownercode,erp_warehouseid,ID from  wh_stock where ID='" + SqlLiteralText(StockID) + "'";
                            exec.commandText = sql;
                            exec.ExecuteScalar();
                            // The row is only frozen; neither its quantity nor its product code
                            // changes when an application is filed.
                            sql = "update wh_stock set freezestatus='1' where id ='" + SqlLiteralText(StockID) + "'";
                            exec.commandText = sql;
                            exec.ExecuteScalar();
                            // Photos follow the same pairing, naming and storage rules as in the
                            // direct conversion.
                            List<string> lst = JsonConvert.DeserializeObject<List<string>>(data);
                            if (lst != null)
                            {
                                List<string> data_name = JsonConvert.DeserializeObject<List<string>>(data_names);
                                //开始保存上传图片
                                for (int j = 0; j < lst.Count; j++)
                                {
                                    //开始保存上传图片
                                    Byte[] fileData = Convert.FromBase64String(lst[j]);
                                    Image img = GetImageFromBase64(lst[j]);
                                    string file_guid = System.Guid.NewGuid().ToString("N");
                                    string fileName = file_guid + Path.GetFileName(data_name[j]);//保存文件名
                                    Image img_o = GetImageFromBase64(CutImage(fileData, 800, 800));
                                    string fileName_o = "M" + file_guid + Path.GetFileName(data_name[j]);//保存文件名
                                    string bcldjwjm = "~/upload/img_o/";
                                    string bcldjwjm_o = "~/upload/img_m/";
                                    string hzrq_pic = hzrq + "img_o/" + fileName;
                                    string hzrq_pic_o = hzrq + "img_m/" + fileName_o;
                                    string scldjwjm = bcldjwjm + fileName;
                                    string scldjwjm_o = bcldjwjm_o + fileName_o;
                                    string bcldjwjlj = Server.MapPath(scldjwjm);
                                    string bcldjwjlj_o = Server.MapPath(scldjwjm_o);
                                    if (!Directory.Exists(Server.MapPath(bcldjwjm)))
                                    {
                                        Directory.CreateDirectory(Server.MapPath(bcldjwjm));
                                    }
                                    if (!Directory.Exists(Server.MapPath(bcldjwjm_o)))
                                    {
                                        Directory.CreateDirectory(Server.MapPath(bcldjwjm_o));
                                    }
                                    img.Save(bcldjwjlj);
                                    img_o.Save(bcldjwjlj_o);
                                    sql = string.Format("insert into sys_UpLoadFile(warehousecode,ordercode,FilePath_O,FilePath_M,FilePath_Real_O,FilePath_Real_M,FileNames,UpLoadMan,UpLoadDate,UpLoadTime,UpWaveNo) " +
                                "values ('{0}', '{1}', '{2}', '{3}','{4}','{5}','{6}','{7}',dbo.getdatetime('date'),dbo.getdatetime('time'),'{8}')", SqlLiteralText(warehousecode), SqlLiteralText(qcno), SqlLiteralText(hzrq_pic), SqlLiteralText(hzrq_pic_o), SqlLiteralText(bcldjwjlj), SqlLiteralText(bcldjwjlj_o), SqlLiteralText(data_name[j]), SqlLiteralText(userID), "0");
                                    exec.commandText = sql;
                                    exec.ExecuteScalar();
                                }
                            }
                            exec.Commit();
                        }
                        catch (Exception ex)
                        {
                            exec.Rollback();
                            myConn.Close();
                            HzTemplet hz = new HzTemplet();
                            r[0] = "-1";
                            r[1] = "提交失败";
                            InLog("成品等级转换提交失败，抛出异常", hz.getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message + " \r\n sql语句:" + sql, userID, DBNo);
                            return r;
                        }
                    }
                }
            }
            finally
            {
                if (myConn != null)
                    myConn.Dispose();
            }
            #endregion
            r[0] = "0";
            r[1] = "操作成功";
            return r;
        }
        /// <summary>
        /// 成品检验
        /// </summary>
        /// <param name="warehouseCode">仓库编号</param>
        /// <param name="ordercode">单号</param>
        /// <param name="storagecode">库位编码</param>
        /// <param name="userID"></param>
        /// <param name="DBNo">账套号</param>
        /// <returns></returns>
        [WebMethod(Description = "成品检验", EnableSession = false)]
        public string[][] GetQCInfo_CP(string warehouseCode, string ordercode, string storagecode, string userID, string DBNo,string producenum)
        {
            string sql = string.Empty;
            string[,] datacheck = null;
            // Without an order code, a batch is required. This reply and several below put the
            // message in [1,0] of a fresh 2x2 grid, not in [0,1].
            if (ordercode == string.Empty)
            {
                if (producenum == string.Empty)
                {
                    datacheck = new string[2, 2];
                    datacheck[0, 0] = "1";
                    datacheck[1, 0] = "请先扫描批次";
                    return StringArrayToArray(datacheck);
                }
                // Finds pending billtype '1' applications for the batch whose stock row sits at
                // the scanned location. More than one returns status "A" with an empty message so
                // the PDA can ask for an order code; exactly one is adopted as ordercode.
                sql = @"select distinct ordercode from QC_order_h where producenum='" + SqlLiteralText(producenum) + "' and  (select storagecode from wh_stock where id=QC_order_h.StockID)='" + SqlLiteralText(storagecode) + "' and warehousecode='" + SqlLiteralText(warehouseCode) + "' and status='0' and billtype='1'";
                datacheck = _QueryData(sql, DBNo);
                if (datacheck[0, 0] == "0")
                {
                    if (datacheck.GetLongLength(0) > 2)
                    {
                        datacheck = new string[2, 2];
                        datacheck[0, 0] = "A";
                        datacheck[1, 0] = "";
                        return StringArrayToArray(datacheck);
                    }
                    ordercode = datacheck[1, 0];
                }
                else if (datacheck[0, 0] == "1")
                {
                    datacheck = new string[2, 2];
                    datacheck[0, 0] = "1";
                    datacheck[1, 0] = "该库位没有检验申请";
                    return StringArrayToArray(datacheck);
                }
                else if (datacheck[0, 0] == "-1")
                {
                    datacheck = new string[2, 2];
                    datacheck[0, 0] = "-1";
                    datacheck[0, 1] = "查询检验申请失败";
                    InLog("获取成品检验单失败", "错误信息:" + datacheck[0, 1] + "\r\nsql语句:" + sql, userID, DBNo);
                    return StringArrayToArray(datacheck);
                }
            }
            // Rechecks the given or adopted order: it must be pending, billtype '1', in this
            // warehouse, and its stock row must be at the scanned location. An order from another
            // location, or one whose stock row no longer exists, gets "1".
            sql = @"select id from QC_order_h where ordercode='" + SqlLiteralText(ordercode) + "' and  (select storagecode from wh_stock where id=QC_order_h.StockID)='" + SqlLiteralText(storagecode) + "' and warehousecode='" + SqlLiteralText(warehouseCode) + "' and status='0' and billtype='1'";
            datacheck = _QueryData(sql, DBNo);
            if (datacheck[0, 0] == "1")
            {
                datacheck = new string[2, 2];
                datacheck[0, 0] = "1";
                datacheck[1, 0] = "该库位没有检验申请";
                return StringArrayToArray(datacheck);
            }
            else if (datacheck[0, 0] == "-1")
            {
                datacheck = new string[2, 2];
                datacheck[0, 0] = "-1";
                datacheck[1, 0] = "查询检验申请失败";
                InLog("获取成品检验单失败", "错误信息:" + datacheck[0, 1] + "\r\nsql语句:" + sql, userID, DBNo);
                return StringArrayToArray(datacheck);
            }
            // Returns the body lines as they come. The columns are target code and name, source
            // code and name, the formatted scanned location, the order code, the source's main
            // unit, quantity and sub-warehouse name.
            sql = @"select A_invcode,dbo.getinvname(A_invcode),Y_invcode,dbo.getinvname(Y_invcode),dbo.FormatStorageCode_Full('" + SqlLiteralText(storagecode) + "'),ordercode,dbo.getMainUnit(Y_invcode,'" + SqlLiteralText(warehouseCode) + "'),cast(num as float),dbo.GetErpWarehouseIDName_new(erp_warehouseid,'" + SqlLiteralText(warehouseCode) + "',erp_corp) from QC_order_b where ordercode='" + SqlLiteralText(ordercode) + "'";
            datacheck = _QueryData(sql, DBNo);
            if (datacheck[0, 0] == "0")
            {
                return StringArrayToArray(datacheck);
            }
            else if (datacheck[0, 0] == "1")
            {
                datacheck = new string[2, 2];
                datacheck[0, 0] = "1";
                datacheck[1, 0] = "该库位没有待检信息";
                return StringArrayToArray(datacheck);
            }
            else
            {
                datacheck = new string[2, 2];
                datacheck[0, 0] = "-1";
                datacheck[1, 0] = "查询待检失败";
                InLog("根据检验单号获取待检明细失败", "错误信息:" + datacheck[0, 1] + "\r\nsql语句:" + sql, userID, DBNo);
                return StringArrayToArray(datacheck);
            }
        }

        /// <summary>
        /// 将文本转为SQL字符串常量内容（单引号成对转义）
        /// </summary>
        private static string SqlLiteralText(string value)
        {
            // Doubling each single quote keeps the text inside its '...' literal, so "O'Neil"
            // becomes "O''Neil". null passes through, and C# concatenation turns it into an empty
            // string, giving ''.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
