/*
 * Changes the grade code or container type of one warehouse stock row from a PDA, records the
 * change in inspection or change-log tables with uploaded photos, and looks up stock by batch.
 * Each commit method first runs read-only checks through _QueryData. As the branches read its
 * result, row 0 carries a status ("0" rows found, "1" none, "-1" error with the text in [0,1]),
 * and data rows start at index 1. Once the checks pass, the writes go through one OdbcConnEx on a
 * newly opened connection and end in Commit, or in Rollback, InLog and a "-1" reply when anything
 * throws. Replies are two strings: a code ("0" success, "1" a refusal the user can act on, "-1"
 * failure) and a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Data.Common;
using Newtonsoft.Json;
using System.Data.Odbc;
using WMSService.HZ;

namespace WMSService
{
    /// <summary>
    /// PDA服务接口
    /// </summary>
    public partial class WmsImpl : System.Web.Services.WebService
    {
        /// <summary>
        /// 扫码完成成品转换提交回调
        /// </summary>
        /// <param name="warehousecode">仓库名称</param>
        /// <param name="ordercode">订单号</param>
        /// <param name="storagecode">库位号</param>
        /// <param name="data">图片流</param>
        /// <param name="data_names">图片名称</param>
        /// <param name="Y_invcode">原料编码</param>
        /// <param name="N_invcode">新料编码</param>
        /// <param name="remark">备注</param>
        /// <param name="userID">操作人</param>
        /// <param name="DBNo">数据库编号</param>
        /// <returns>data[0][0]:0 要提交 1不存在检验单 -1提交失败;data[0][1] 描述</returns>
        public string[] Commit_QC_CP(string warehousecode, string ordercode, string storagecode, string data, string data_names, string Y_invcode, string N_invcode, string remark, string userID, string DBNo)
        {
            // Index 0 holds the status code and index 1 the message shown on the PDA; the exits
            // that build this array fill both slots before returning.
            string[] ReturnMSG = new string[2];//返回值
            string sqlstr = string.Empty;
            string StockID = string.Empty;
            string NewstockID = string.Empty;
            string num = string.Empty;
            //系统检验
            sqlstr = "select stockID from QC_order_h where ordercode='" + SqlText(ordercode) + "' and (select storagecode from wh_stock where id=QC_order_h.StockID)='" + SqlText(storagecode) + "' and status='0' and billtype='1' and warehousecode='" + SqlText(warehousecode) + "'";
            // Finds the stock id of the still-open inspection order (status '0', bill type '1')
            // with this order code in this warehouse, but only if its stock row lies on the
            // scanned location. Without such an order the method refuses with code "1" and writes
            // nothing.
            string[,] resultStockID = _QueryData(sqlstr, DBNo);
            if (resultStockID[0, 0] == "1")
            {
                ReturnMSG[0] = "1"; ReturnMSG[1] = "不存在该库位的检验申请，无法提交"; return ReturnMSG;
            }
            else if (resultStockID[0, 0] == "-1")
            {
                ReturnMSG[0] = "-1"; ReturnMSG[1] = "提交失败";
                InLog("成品检验完成提交失败，检测当前库位是否有未完成的检验单失败", "错误信息:\r\n" + resultStockID[0, 1] + "\r\nsql语句：" + sqlstr, userID, DBNo); return ReturnMSG;
            }
            else
            {
                // Only the first returned row is used; if several open orders matched, the others
                // are ignored.
                StockID = resultStockID[1, 0];
                // Reloads the batch attributes and quantity of that stock row and requires free
                // quantity on the same location. For example, num 10 with tasknum 4 passes, while
                // num 10 with tasknum 10 yields status "1". isnull turns missing attributes into
                // empty strings so the merge search below can compare them with plain equality.
                sqlstr = "select isnull(producenum,''),isnull(expirydate,''),isnull(producedate,''),isnull(producenum_in,''),isnull(producenum_pro,''),isnull(producenum_supplier,''),isnull(erp_warehouseid,''),isnull(ownercode,''),isnull(num,0) from wh_stock where id=" + SqlNumber(StockID) + " and  storagecode='" + SqlText(storagecode) + "' and num-isnull(tasknum,0)>0";
                resultStockID = _QueryData(sqlstr, DBNo);
                if (resultStockID[0, 0] == "1")
                {
                    ReturnMSG[0] = "1"; ReturnMSG[1] = "该库位不存在可转换的库存，请检查库位与批次信息是否正确"; return ReturnMSG;
                }
                else if (resultStockID[0, 0] == "-1")
                {
                    ReturnMSG[0] = "-1"; ReturnMSG[1] = "提交失败";
                    InLog("成品检验完成提交失败，检测当前库位是否有待转换批次的库存信息失败", "错误信息:\r\n" + resultStockID[0, 1] + "\r\nsql语句：" + sqlstr, userID, DBNo); return ReturnMSG;
                }
                else
                {
                    // The values come back in select order: batch, expiry, production date, three
                    // further batch numbers, ERP warehouse, owner, then quantity.
                    var producenum = resultStockID[1, 0];
                    var expirydate = resultStockID[1, 1];
                    var producedate = resultStockID[1, 2];
                    var producenum_in = resultStockID[1, 3];
                    var producenum_pro = resultStockID[1, 4];
                    var producenum_supplier = resultStockID[1, 5];
                    var erp_warehouseid = resultStockID[1, 6];
                    var ownercode = resultStockID[1, 7];
                    // num stays text. It is parsed with decimal.Parse in the current culture for
                    // the stock-change statements and pasted through SqlNumber into the merge
                    // update, so both uses must accept the same text.
                    num = resultStockID[1, 8];
                    #region 修改库存
                    // Searches for a different stock row that already carries the new code and
                    // matches every batch attribute, the location, the warehouse of the source row
                    // and the owner, and that still has free quantity. The last condition makes
                    // the search come back empty whenever the source row has any tasknum. Such
                    // stock is therefore converted in place rather than merged.
                    sqlstr = "select id from wh_stock where id<>" + SqlNumber(StockID) + " and invcode='" + SqlText(N_invcode) + "' and isnull(producenum,'')='" + SqlText(producenum) + "' and isnull(producedate,'')='" + SqlText(producedate) + "' and isnull(expirydate,'')='" + SqlText(expirydate) + "' and isnull(producenum_in,'')='" + SqlText(producenum_in) + "' and isnull(producenum_pro,'')='" + SqlText(producenum_pro) + "' and isnull(producenum_supplier,'')='" + SqlText(producenum_supplier) + "' and isnull(erp_warehouseid,'')='" + SqlText(erp_warehouseid) + "' and storagecode='" + SqlText(storagecode) + "' and warehousecode=(select warehousecode from wh_stock where id=" + SqlNumber(StockID) + ") and isnull(ownercode,'')='" + SqlText(ownercode) + "' and num-isnull(tasknum,0)>0 and (select isnull(tasknum,0) from wh_stock where id=" + SqlNumber(StockID) + ")=0";
                    resultStockID = _QueryData(sqlstr, DBNo);
                    // Status "0" takes the first matching id as the merge target. Status "1"
                    // leaves NewstockID empty, which later selects the in-place path.
                    if (resultStockID[0, 0] == "0")
                    {
                        NewstockID = resultStockID[1, 0];
                    }
                    else if (resultStockID[0, 0] == "-1")
                    {
                        ReturnMSG[0] = "-1"; ReturnMSG[1] = "提交失败";
                        InLog("等级转换提交，检测转换后编码在相同库位上是否有信息完全一致的库存失败", "错误信息:\r\n" + resultStockID[0, 1] + "\r\nsql语句：" + sqlstr, userID, DBNo); return ReturnMSG;
                    }
                    #endregion
                    #region 盘点等任务冻结检测
                    // Any count voucher on this stock row whose status is neither '3' nor 'x'
                    // blocks the conversion with code "1". Stock that is being counted therefore
                    // keeps its code.
                    sqlstr = "select id from wh_stock_checkvouch where status not in ('3','x') and stockid=" + SqlNumber(StockID);
                    resultStockID = _QueryData(sqlstr, DBNo);
                    if (resultStockID[0, 0] == "0")
                    {
                        ReturnMSG[0] = "1"; ReturnMSG[1] = "该库位该批次的库存正在盘点，不能进行等级转换"; return ReturnMSG;
                    }
                    else if (resultStockID[0, 0] == "-1")
                    {
                        ReturnMSG[0] = "-1"; ReturnMSG[1] = "提交失败";
                        InLog("成品检验完成提交失败，检测当前库位是否有盘点任务占用失败", "错误信息:\r\n" + resultStockID[0, 1] + "\r\nsql语句：" + sqlstr, userID, DBNo); return ReturnMSG;
                    }
                    #endregion
                    #region 文件路径设置
                    string[] ff;//返回文件真实路径
                    string PDAFileRalyPath = string.Empty;//文件真实路径
                    // Resolves the base path that is stored with each uploaded picture. A reply
                    // other than "0" is passed back to the caller unchanged, before any write has
                    // happened.
                    ff = GetPDAUpLoadFliePath(userID, DBNo);
                    if (ff[0] == "0") { PDAFileRalyPath = ff[1]; } else { return ff; }
                    #endregion
                    // The checks above ran as separate queries. The writes below share this one
                    // connection and dal, so Commit or Rollback applies to all of them together.
                    using (OdbcConnection conn = OpenConnection(DBNo))//打开数据库
                    {
                        if (conn != null)
                        {
                            conn.Open();
                            using (OdbcConnEx dal = new OdbcConnEx(conn))//执行操作数据库类 
                            {
                                try
                                {
                                    #region 数据处理
                                    // Unfreezes the row and switches it to the new code before
                                    // either branch runs. In the in-place branch the row therefore
                                    // already carries N_invcode when its movements are written.
                                    sqlstr = "update wh_stock set freezestatus='0',invcode='" + SqlText(N_invcode) + "' where id=" + SqlNumber(StockID);
                                    dal.commandText = sqlstr;
                                    dal.ExecuteScalar();
                                    if (NewstockID == string.Empty)
                                    {
                                        //库存记录
                                        sqlstr = pf.GetStockChangeSQL(-decimal.Parse(num), StockID, StockID, WmsTools.OrderStatus.ClsStatus.TaskBillType.levelChange, "1");
                                        // In-place path: the stock id is both source and target of
                                        // two movements, -num and then +num. With num 10 the
                                        // history shows -10 and +10, the quantity nets to zero,
                                        // and the code change is on record.
                                        dal.commandText = sqlstr;
                                        dal.ExecuteScalar();
                                        sqlstr = "update wh_stock set freezestatus='0',invcode='" + SqlText(N_invcode) + "' where id=" + SqlNumber(StockID);
                                        dal.commandText = sqlstr;
                                        dal.ExecuteScalar();
                                        //库存记录
                                        sqlstr = pf.GetStockChangeSQL(decimal.Parse(num), StockID, StockID, WmsTools.OrderStatus.ClsStatus.TaskBillType.levelChange, "1");
                                        dal.commandText = sqlstr;
                                        dal.ExecuteScalar();
                                    }
                                    else
                                    {
                                        //库存记录
                                        sqlstr = pf.GetStockChangeSQL(-decimal.Parse(num), StockID, StockID, WmsTools.OrderStatus.ClsStatus.TaskBillType.levelChange, "1");
                                        // Merge path: the -num movement for the source row is
                                        // written first, while that row still exists. The row is
                                        // then deleted and its quantity moves to NewstockID.
                                        dal.commandText = sqlstr;
                                        dal.ExecuteScalar();
                                        //移除
                                        sqlstr = "delete from  wh_stock where id=" + SqlNumber(StockID);
                                        dal.commandText = sqlstr;
                                        dal.ExecuteScalar();
                                        //更新存数量
                                        sqlstr = "update wh_stock set num=num+" + SqlNumber(num) + " where id=" + SqlNumber(NewstockID);
                                        // For example, with num 10 and a target row holding 25,
                                        // the target ends at 35 and the source row no longer
                                        // exists.
                                        dal.commandText = sqlstr;
                                        dal.ExecuteScalar();
                                        //库存记录
                                        sqlstr = pf.GetStockChangeSQL(decimal.Parse(num), StockID, NewstockID, WmsTools.OrderStatus.ClsStatus.TaskBillType.levelChange, "0");
                                        // This movement names StockID as source and NewstockID as
                                        // target and passes "0" as its last argument, where the
                                        // other movements pass "1". Commit_QCScan_CP uses the same
                                        // pattern.
                                        dal.commandText = sqlstr;
                                        dal.ExecuteScalar();
                                    }
                                    //更新检验单表
                                    sqlstr = "update QC_order_h set status='1',QCMan='" + SqlText(userID) + "',QCDate =dbo.getdatetime('date'),QCTime=dbo.getdatetime('time'),qcremark='" + SqlText(remark) + "' where ordercode='" + SqlText(ordercode) + "'";
                                    // Closes the inspection order with inspector, date, time and
                                    // remark. The update matches by ordercode alone, so every
                                    // header with this code is set to status '1'.
                                    dal.commandText = sqlstr;
                                    dal.ExecuteScalar();
                                    //更新检验单明细
                                    sqlstr = "update QC_order_b set N_invcode='" + SqlText(N_invcode) + "' where ordercode='" + SqlText(ordercode) + "'";
                                    // Writes the new code onto all detail lines of the order.
                                    dal.commandText = sqlstr;
                                    dal.ExecuteScalar();
                                    //图片记录
                                    List<string> images = JsonConvert.DeserializeObject<List<string>>(data);
                                    // data is a JSON array of base64 images. A JSON null gives
                                    // null and skips the uploads; an empty array gives a list and
                                    // the loop does not run.
                                    if (images != null)
                                    {
                                        // data_names must be a JSON array parallel to data, where
                                        // name i belongs to image i. If it is shorter, indexing
                                        // throws inside the loop and the catch rolls back every
                                        // statement.
                                        List<string> image_names = JsonConvert.DeserializeObject<List<string>>(data_names);
                                        for (int i = 0; i < images.Count; i++)
                                        {
                                            #region 上传图片处理
                                            // The same base64 text is decoded twice. The raw bytes
                                            // go to CutImage with 800 and 800, and its result is
                                            // read back as the reduced image; the text is also
                                            // turned directly into the full-size image.
                                            byte[] imgbyte = Convert.FromBase64String(images[i]);
                                            System.Drawing.Image img = GetImageFromBase64(images[i]);
                                            // Format "N" gives 32 hex digits without dashes.
                                            // Prefixing it to the client name keeps stored names
                                            // apart even when two pictures share a name.
                                            // Path.GetFileName drops any directory part, so
                                            // "a/b/c.jpg" becomes the GUID digits followed by
                                            // "c.jpg".
                                            string FileLongName = Guid.NewGuid().ToString("N");
                                            string img_name = (FileLongName + Path.GetFileName(image_names[i]));
                                            //获取压缩的图片
                                            Image imgM = GetImageFromBase64(CutImage(imgbyte, 800, 800));//压缩图片son
                                            // The reduced copy gets the same name with a leading
                                            // "M", so the two files pair up by name.
                                            string img_m_name = ("M" + FileLongName + Path.GetFileName(image_names[i]));
                                            /*第二步 生成用于查看大图的路径*/
                                            string img_o_path = "~/upload/img_o/";
                                            string img_m_path = "~/upload/img_m/";
                                            // These paths join the configured upload base path
                                            // with the file names and end up in FilePath_O and
                                            // FilePath_M. The files themselves are written to the
                                            // MapPath locations below.
                                            string img_o_path2 = PDAFileRalyPath + "img_o/" + img_name;//文件 真实路径
                                            string img_m_path2 = PDAFileRalyPath + "img_m/" + img_m_name;//文件 真实路径
                                            string img_o_path3 = img_o_path + img_name;//文件相对路径 
                                            string img_m_path3 = img_m_path + img_m_name;//文件相对路径 
                                            // Server.MapPath turns the app-relative ~/upload paths
                                            // into disk paths under the web application. These
                                            // disk paths are saved and also stored as
                                            // FilePath_Real_O and FilePath_Real_M.
                                            string imgminPath = Server.MapPath(img_o_path3);//缩微图存储路径
                                            string imgminPath2 = Server.MapPath(img_m_path3);//缩微图存储路径 
                                            /*第三步 文件夹校验和创建*/
                                            if (!Directory.Exists(Server.MapPath(img_o_path)))
                                            {
                                                // The folders are created on demand so that Save
                                                // does not fail on a location where no upload has
                                                // happened yet.
                                                Directory.CreateDirectory(Server.MapPath(img_o_path));
                                            }
                                            if (!Directory.Exists(Server.MapPath(img_m_path)))
                                            {
                                                Directory.CreateDirectory(Server.MapPath(img_m_path));
                                            }
                                            /*最后一步 保存图片*/
                                            img.Save(imgminPath);
                                            // Each file is written before its database row, inside
                                            // the try but outside the database statements. A later
                                            // exception rolls back the rows, while files already
                                            // saved stay on disk.
                                            imgM.Save(imgminPath2);
                                            #region 入库数据库
                                            sqlstr = string.Format("insert into sys_UpLoadFile(warehousecode,ordercode,FilePath_O,FilePath_M,FilePath_Real_O,FilePath_Real_M,FileNames,UpLoadMan,UpLoadDate,UpLoadTime,UpWaveNo) values ('{0}', '{1}', '{2}', '{3}','{4}','{5}','{6}','{7}',dbo.getdatetime('date'),dbo.getdatetime('time'),'{8}')", SqlText(warehousecode), SqlText(ordercode), SqlText(img_o_path2), SqlText(img_m_path2), SqlText(imgminPath), SqlText(imgminPath2), SqlText(image_names[i]), SqlText(userID), "1");
                                            // Adds one sys_UpLoadFile row per picture, keyed by
                                            // warehouse and order code. UpWaveNo is "1" in this
                                            // method and "0" in the two other commit methods.
                                            dal.commandText = sqlstr;
                                            dal.ExecuteScalar();
                                            #endregion

                                            #endregion
                                        }
                                    }
                                    #endregion
                                    // Reached only after every statement and every picture has
                                    // succeeded.
                                    dal.Commit();
                                }
                                catch (Exception ex)
                                {
                                    // Undoes every statement of this call and closes the
                                    // connection. It then logs the last SQL assigned to sqlstr,
                                    // which is the one that failed or the one just before a
                                    // failing file step, together with the text getErrorRowNow
                                    // builds from the stack trace.
                                    dal.Rollback();
                                    conn.Close();
                                    HzTemplet ht = new HzTemplet();
                                    ReturnMSG[0] = "-1"; ReturnMSG[1] = "提交失败";
                                    InLog("等级转换提交失败，抛出异常", ht.getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message + " \r\n sql语句:" + sqlstr, userID, DBNo);
                                    return ReturnMSG;
                                }
                            }
                        }
                    }
                    // Success after commit. The early returns above cover refusals and failures.
                    ReturnMSG[0] = "0"; ReturnMSG[1] = "操作成功"; return ReturnMSG;
                }
            }
        }


        /// <summary>
        /// 扫码完成报废检验提交公共接口(PDA)
        /// </summary>
        /// <param name="warehousecode">仓库号</param>
        /// <param name="storagecode">库位号</param>
        /// <param name="data">图片流</param>
        /// <param name="data_names">图片名字</param>
        /// <param name="Y_invcode">原编码/成熟度</param>
        /// <param name="N_invcode">新编码/成熟度</param>
        /// <param name="remark">备注</param>
        /// <param name="zrzx">责任中心</param>
        /// <param name="ProCJ">责任中心下拉部门</param>
        /// <param name="userID">操作用户</param>
        /// <param name="StockID">选中的库存ID</param>
        /// <param name="DBNo">数据库编号</param>
        public string[] Commit_QCScan_CP(string warehousecode, string storagecode, string data, string data_names, string Y_invcode, string N_invcode, string remark, string zrzx, string ProCJ, string userID, string StockID, string DBNo)
        {
            //返回模板信息
            string[] ReturnMSG = new string[2];
            string sqlstr = string.Empty;            
            string NewstockID = string.Empty;
            string num = string.Empty;

            #region 系统检验
            // The cheap parameter checks come first. A new code equal to the current one, or an
            // empty zrzx or ProCJ, is refused before any query runs.
            if (Y_invcode == N_invcode) { ReturnMSG[0] = "1"; ReturnMSG[1] = "当前选择的等级与库存等级相同，不需要修改"; return ReturnMSG; }
            if (zrzx == string.Empty) { ReturnMSG[0] = "1"; ReturnMSG[1] = "请选择责任中心"; return ReturnMSG; }
            if (ProCJ == string.Empty) { ReturnMSG[0] = "1"; ReturnMSG[1] = "请选择部门"; return ReturnMSG; }
            //检验完成单、以前是否存在
            sqlstr = "select ID from QC_order_h where StockID=" + SqlNumber(StockID) + " and status='0' and billtype='1' and warehousecode='" + SqlText(warehousecode) + "'";
            // Works the opposite way from Commit_QC_CP. If this stock row already has an open
            // inspection order (status '0', bill type '1'), this scan path refuses, and the
            // message sends the user to the quality-check confirm function. Status "1", meaning no
            // such order, lets the method continue.
            string[,] resultStatus = _QueryData(sqlstr, DBNo);
            if (resultStatus[0, 0] == "0") { ReturnMSG[0] = "1"; ReturnMSG[1] = "存在该库位的检验申请，请使用【质检确认】功能进行操作"; return ReturnMSG; }
            else if (resultStatus[0, 0] == "-1") { ReturnMSG[0] = "-1"; ReturnMSG[1] = "提交失败"; InLog("等级转换提交，检测当前库位是否有未完成的检验单失败", "错误信息:\r\n" + resultStatus[0, 1] + "\r\nsql语句：" + sqlstr, userID, DBNo); return ReturnMSG; }
            //检验库位库存
            sqlstr = "select isnull(producenum,''),isnull(expirydate,''),isnull(producedate,''),isnull(producenum_in,''),isnull(producenum_pro,''),isnull(producenum_supplier,''),isnull(erp_warehouseid,''),isnull(ownercode,''),isnull(num,0) from wh_stock where id=" + SqlNumber(StockID) + " and  storagecode='" + SqlText(storagecode) + "' and num-isnull(tasknum,0)>0";
            // Uses the same free-quantity check as Commit_QC_CP, but keyed by the StockID the
            // client selected rather than one found through an order.
            resultStatus = _QueryData(sqlstr, DBNo);
            if (resultStatus[0, 0] == "1") { ReturnMSG[0] = "1"; ReturnMSG[1] = "该库位不存在可转换的库存，请检查库位与批次信息是否正确"; return ReturnMSG; }
            else if (resultStatus[0, 0] == "-1") { ReturnMSG[0] = "-1"; ReturnMSG[1] = "提交失败"; InLog("等级转换提交，检测当前库位是否有待转换批次的库存信息失败", "错误信息:\r\n" + resultStatus[0, 1] + "\r\nsql语句：" + sqlstr, userID, DBNo); return ReturnMSG; }
            // The values are read in select order. num keeps its text form for decimal.Parse and
            // SqlNumber later.
            string producenum = resultStatus[1, 0];
            var expirydate = resultStatus[1, 1];
            var producedate = resultStatus[1, 2];
            var producenum_in = resultStatus[1, 3];
            var producenum_pro = resultStatus[1, 4];
            var producenum_supplier = resultStatus[1, 5];
            var erp_warehouseid = resultStatus[1, 6];
            var ownercode = resultStatus[1, 7];
            num = resultStatus[1, 8];


            //检验能不能和其他的库存合并
            sqlstr = "select id from wh_stock where id<>" + SqlNumber(StockID) + " and invcode='" + SqlText(N_invcode) + "' and isnull(producenum,'')='" + SqlText(producenum) + "' and isnull(producedate,'')='" + SqlText(producedate) + "' and isnull(expirydate,'')='" + SqlText(expirydate) + "' and isnull(producenum_in,'')='" + SqlText(producenum_in) + "' and isnull(producenum_pro,'')='" + SqlText(producenum_pro) + "' and isnull(producenum_supplier,'')='" + SqlText(producenum_supplier) + "' and isnull(erp_warehouseid,'')='" + SqlText(erp_warehouseid) + "' and storagecode='" + SqlText(storagecode) + "' and warehousecode=(select warehousecode from wh_stock where id=" + SqlNumber(StockID) + ") and isnull(ownercode,'')='" + SqlText(ownercode) + "' and num-isnull(tasknum,0)>0 and (select isnull(tasknum,0) from wh_stock where id=" + SqlNumber(StockID) + ")=0";
            // Uses the same merge search: another row with the new code and identical batch data
            // on this location, and only while the selected row has no tasknum. Status "0" takes
            // the first id as the merge target.
            resultStatus = _QueryData(sqlstr, DBNo);
            if (resultStatus[0, 0] == "0") { NewstockID = resultStatus[1, 0]; }
            else if (resultStatus[0, 0] == "-1")
            {
                ReturnMSG[0] = "-1"; ReturnMSG[1] = "提交失败"; InLog("等级转换提交，检测转换后编码在相同库位上是否有信息完全一致的库存失败", "错误信息:\r\n" + resultStatus[0, 1] + "\r\nsql语句：" + sqlstr, userID, DBNo); return ReturnMSG;
            }

            #region 盘点等任务冻结检测
            sqlstr = "select id from wh_stock_checkvouch where status not in ('3','x') and stockid=" + SqlNumber(StockID);
            // An unfinished count voucher on the selected row (status not '3' or 'x') blocks the
            // change with code "1".
            resultStatus = _QueryData(sqlstr, DBNo);
            if (resultStatus[0, 0] == "0") { ReturnMSG[0] = "1"; ReturnMSG[1] = "该库位该批次的库存正在盘点，不能进行等级转换"; return ReturnMSG; }
            else if (resultStatus[0, 0] == "-1")
            {
                ReturnMSG[0] = "-1"; ReturnMSG[1] = "提交失败"; InLog("等级转换提交，检测当前库位是否有盘点任务占用失败", "错误信息:\r\n" + resultStatus[0, 1] + "\r\nsql语句：" + sqlstr, userID, DBNo); return ReturnMSG;
            }
            #endregion
            #endregion

            #region 文件路径设置
            var ordercode = string.Empty;
            // Takes a new bill code with "QC" as argument before the transaction starts. Any reply
            // other than "0" is returned as it is, and ods[1] becomes the order code of the
            // header, the detail line and the pictures.
            var ods = GetFinalBillCode(warehousecode, "QC", userID, DBNo);
            if (ods[0] != "0") { return ods; }
            ordercode = ods[1];
            string[] ff;//返回文件真实路径
            string PDAFileRalyPath = string.Empty;//文件真实路径
            // The upload base path is resolved the same way as in Commit_QC_CP, and its failure
            // reply is passed straight back.
            ff = GetPDAUpLoadFliePath(userID, DBNo);
            if (ff[0] == "0") { PDAFileRalyPath = ff[1]; } else { return ff; }
            #endregion
            using (OdbcConnection conn = OpenConnection(DBNo))//打开数据库
            {
                if (conn != null)
                {
                    conn.Open();
                    using (OdbcConnEx dal = new OdbcConnEx(conn))//执行操作数据库类 
                    {
                        try
                        {
                            #region 数据处理
                            //检验单主表
                            sqlstr = "insert into  QC_order_h(warehousecode,ordercode,orderdate,ordertime,status,erp_corp,erp_warehouseid,QCremark,num,QCMan,QCDate,QCTime,producenum,deptno,zrzxcode,StockID,billtype,storagecode) select warehousecode,'" + SqlText(ordercode) + "',dbo.getdatetime('date'),dbo.getdatetime('time'),'1',ownercode,erp_warehouseid,'" + SqlText(remark) + "',num,'" + SqlText(userID) + "',dbo.getdatetime('date'),dbo.getdatetime('time'),producenum,'" + SqlText(ProCJ) + "','" + SqlText(zrzx) + "',ID,'1',storagecode from wh_stock where id=" + SqlNumber(StockID);
                            // Inserts an inspection header that is already completed (status '1'),
                            // copying warehouse, owner, quantity, batch and location from the
                            // stock row. Both inserts must run before the stock row is changed or
                            // deleted, because they copy num and the current invcode, which the
                            // merge path's delete removes.
                            dal.commandText = sqlstr;
                            dal.ExecuteScalar();
                            //检验单明细表
                            sqlstr = "insert into QC_order_b(ordercode,producenum,Y_invcode,N_invcode,num,containertype,containercnt,erp_corp,erp_warehouseid,StockID) select '" + SqlText(ordercode) + "',producenum,invcode,'" + SqlText(N_invcode) + "',num,containertype,containercnt,ownercode,erp_warehouseid,ID from  wh_stock where id=" + SqlNumber(StockID);
                            // The detail line keeps the old code (the row's invcode at this point)
                            // as Y_invcode, next to N_invcode and the container data.
                            dal.commandText = sqlstr;
                            dal.ExecuteScalar();
                            //判断是否存在可合并的库存
                            if (NewstockID == string.Empty)
                            {
                                //原来的数量都不合并变更
                                //扣减转换前记录
                                sqlstr = pf.GetStockChangeSQL(-decimal.Parse(num), StockID, StockID, WmsTools.OrderStatus.ClsStatus.TaskBillType.levelChange, "1");
                                // In-place path: -num and then +num on the same stock id, with the
                                // code switched between them. With num 8 the row keeps 8 and the
                                // history shows -8 then +8.
                                dal.commandText = sqlstr;
                                dal.ExecuteScalar();
                                //转换记录
                                sqlstr = "update wh_stock set invcode='" + SqlText(N_invcode) + "' where id=" + SqlNumber(StockID);
                                dal.commandText = sqlstr;
                                dal.ExecuteScalar();                                
                                //增加转换记录
                                sqlstr = pf.GetStockChangeSQL(decimal.Parse(num), StockID, StockID, WmsTools.OrderStatus.ClsStatus.TaskBillType.levelChange, "1");
                                dal.commandText = sqlstr;
                                dal.ExecuteScalar();   
                            }
                            else
                            {
                                //扣减转换前记录
                                sqlstr = pf.GetStockChangeSQL(-decimal.Parse(num), StockID, StockID, WmsTools.OrderStatus.ClsStatus.TaskBillType.levelChange, "1");
                                // Merge path: the movement for the source row is written while the
                                // row still exists, then the row is deleted.
                                dal.commandText = sqlstr;
                                dal.ExecuteScalar();
                                //移除库存
                                sqlstr = "delete from  wh_stock where id=" + SqlNumber(StockID);
                                dal.commandText = sqlstr;
                                dal.ExecuteScalar();
                                //增加转换数量
                                sqlstr = "update wh_stock set num=num+" + SqlNumber(num) + " where id=" + SqlNumber(NewstockID);
                                // For example, num 8 moved onto a target holding 12 leaves the
                                // target with 20. The final movement records +8 from StockID to
                                // NewstockID.
                                dal.commandText = sqlstr;
                                dal.ExecuteScalar();
                                //增加转换记录
                                sqlstr = pf.GetStockChangeSQL(decimal.Parse(num), StockID, NewstockID, WmsTools.OrderStatus.ClsStatus.TaskBillType.levelChange, "0");
                                dal.commandText = sqlstr;
                                dal.ExecuteScalar();
                            }
                            //上传图片文件                                                                                     
                            List<string> images = JsonConvert.DeserializeObject<List<string>>(data);
                            // Same picture handling as Commit_QC_CP. A JSON null in data skips it,
                            // and data_names must have an entry for each image.
                            if (images != null)
                            {
                                List<string> image_names = JsonConvert.DeserializeObject<List<string>>(data_names);
                                for (int i = 0; i < images.Count; i++)
                                {
                                    #region 上传图片处理
                                    byte[] imgbyte = Convert.FromBase64String(images[i]);
                                    System.Drawing.Image img = GetImageFromBase64(images[i]);
                                    // The 32-digit GUID prefix keeps stored names distinct, and
                                    // the reduced copy adds a leading "M".
                                    string FileLongName = Guid.NewGuid().ToString("N");
                                    string img_name = (FileLongName + Path.GetFileName(image_names[i]));
                                    //获取压缩的图片
                                    Image imgM = GetImageFromBase64(CutImage(imgbyte, 800, 800));//压缩图片son
                                    string img_m_name = ("M" + FileLongName + Path.GetFileName(image_names[i]));
                                    /*第二步 生成用于查看大图的路径*/
                                    string img_o_path = "~/upload/img_o/";
                                    string img_m_path = "~/upload/img_m/";
                                    string img_o_path2 = PDAFileRalyPath + "img_o/" + img_name;//文件 真实路径
                                    string img_m_path2 = PDAFileRalyPath + "img_m/" + img_m_name;//文件 真实路径
                                    string img_o_path3 = img_o_path + img_name;//文件相对路径 
                                    string img_m_path3 = img_m_path + img_m_name;//文件相对路径 
                                    string imgminPath = Server.MapPath(img_o_path3);//缩微图存储路径
                                    string imgminPath2 = Server.MapPath(img_m_path3);//缩微图存储路径 
                                    /*第三步 文件夹校验和创建*/
                                    if (!Directory.Exists(Server.MapPath(img_o_path)))
                                    {
                                        Directory.CreateDirectory(Server.MapPath(img_o_path));
                                    }
                                    if (!Directory.Exists(Server.MapPath(img_m_path)))
                                    {
                                        Directory.CreateDirectory(Server.MapPath(img_m_path));
                                    }
                                    /*最后一步 保存图片*/
                                    img.Save(imgminPath);
                                    imgM.Save(imgminPath2);
                                    #region 入库数据库
                                    sqlstr = string.Format("insert into sys_UpLoadFile(warehousecode,ordercode,FilePath_O,FilePath_M,FilePath_Real_O,FilePath_Real_M,FileNames,UpLoadMan,UpLoadDate,UpLoadTime,UpWaveNo) values ('{0}', '{1}', '{2}', '{3}','{4}','{5}','{6}','{7}',dbo.getdatetime('date'),dbo.getdatetime('time'),'{8}')", SqlText(warehousecode), SqlText(ordercode), SqlText(img_o_path2), SqlText(img_m_path2), SqlText(imgminPath), SqlText(imgminPath2), SqlText(image_names[i]), SqlText(userID), "0");
                                    // Pictures are filed under the newly issued bill code.
                                    dal.commandText = sqlstr;
                                    dal.ExecuteScalar();
                                    #endregion
                                    #endregion
                                }
                            }
                            #endregion
                            // The header, detail, stock changes and picture rows are committed
                            // together here.
                            dal.Commit();
                        }
                        catch (Exception ex)
                        {
                            // Rolls back all statements of this call, closes the connection, logs
                            // the last SQL text and returns "-1".
                            dal.Rollback();
                            conn.Close();
                            HzTemplet ht = new HzTemplet();
                            ReturnMSG[0] = "-1"; ReturnMSG[1] = "提交失败";
                            InLog("等级转换提交失败，抛出异常", ht.getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message + " \r\n sql语句:" + sqlstr, userID, DBNo);
                            return ReturnMSG;
                        }
                    }
                }
            }
            // Success once the commit has run.
            ReturnMSG[0] = "0"; ReturnMSG[1] = "操作成功"; return ReturnMSG;
        }
        /// <summary>
        /// 周转筐类型变更接口(PDA或者PC使用)
        /// </summary>
        /// <param name="warehousecode">仓库名称</param>
        /// <param name="producenum">批次号</param>
        /// <param name="data">图片流</param>
        /// <param name="data_names">图片名称</param>
        /// <param name="N_ContainerType">周转筐类型</param>
        /// <param name="N_ContainerCnt">筐数</param>
        /// <param name="remark">备注</param>
        /// <param name="userID">操作人</param>
        /// <param name="DBNo">数据库编号</param>
        public string[] Commit_ContainerTypeChange(string warehousecode, string producenum, string data, string data_names, string N_ContainerType, string N_ContainerCnt, string remark, string userID, string DBNo)
        {
            //返回模板信息
            string[] ReturnMSG = new string[2];
            string sqlstr = string.Empty;
            string StockID = string.Empty;
            sqlstr = "select id,ContainerType,cast(ContainerCnt as float) from wh_stock where producenum='" + SqlText(producenum) + "' and warehousecode='" + SqlText(warehousecode) + "' ";
            // Selects every stock row of the batch in this warehouse, but only the first returned
            // row is read. The count is cast to float so that its text can be compared with
            // N_ContainerCnt.
            var results0 = _QueryData(sqlstr, DBNo);
            if (results0[0, 0] == "0")
            {
                // Refuses only when both type and count equal what is stored. The comparison is
                // plain string equality, so for example "5" and "5.0" count as different and the
                // change goes ahead.
                if (results0[1, 1] == N_ContainerType && results0[1, 2] == N_ContainerCnt) { ReturnMSG[0] = "1"; ReturnMSG[1] = "当前选择的周转筐类型与框数与库存相同，不需要修改"; return ReturnMSG; }
                StockID = results0[1, 0];
            }
            else if (results0[0, 0] == "1")
            {
                // No stock for this batch means there is nothing to change; the reply is code "1".
                ReturnMSG[0] = "1"; ReturnMSG[1] = "该批次不存在库存，无法修改"; return ReturnMSG;
            }
            else if (results0[0, 0] == "-1")
            {
                ReturnMSG[0] = "-1"; ReturnMSG[1] = "提交失败";
                // A failed query is logged with its SQL and returned as "-1" before any write.
                InLog("成熟度转换，检测新成熟度与库存成熟度是否一致失败", "错误信息:\r\n" + results0[0, 1] + "\r\nsql语句：" + sqlstr, userID, DBNo); return ReturnMSG;
            }

            #region 文件路径设置
            string[] ff;//返回文件真实路径
            string PDAFileRalyPath = string.Empty;//文件真实路径
            ff = GetPDAUpLoadFliePath(userID, DBNo);
            // A failed path lookup is returned unchanged, before any write.
            if (ff[0] == "0") { PDAFileRalyPath = ff[1]; } else { return ff; }
            #endregion
            using (OdbcConnection conn = OpenConnection(DBNo))//打开数据库
            {
                if (conn != null)
                {
                    conn.Open();
                    using (OdbcConnEx dal = new OdbcConnEx(conn))//执行操作数据库类 
                    {
                        try
                        {
                            #region 数据处理
                            string idsdone = string.Empty;
                            //成熟度变动记录表
                            sqlstr = "set nocount on;insert into wh_invinfochangelog(warehousecode,producenum,Y_invcode,N_invcode,Y_ripeness,N_ripeness,billtype,status,num,containertype,containercnt,doman,dodate,dotime,createman,createdate,createtime,N_ContainerType,N_ContainerCnt,remark) select warehousecode,producenum,invcode,invcode,ripeness,'','1','1',num,containertype,containercnt,'" + SqlText(userID) + "',dbo.getdatetime('date'),dbo.getdatetime('time'),'" + SqlText(userID) + "',dbo.getdatetime('date'),dbo.getdatetime('time'),'" + SqlText(N_ContainerType) + "','" + SqlText(N_ContainerCnt) + "','" + SqlText(remark) + "' from  wh_stock where id=" + SqlNumber(StockID) + "; select @@IDENTITY as ID";
                            // "set nocount on" stops the insert from reporting its row count ahead
                            // of the select, so the scalar read returns @@IDENTITY, the id of the
                            // new log row. The log copies the current container type and count
                            // next to the new ones, so it must run before the update below. Both
                            // code columns get the current invcode, and N_ripeness is empty.
                            dal.commandText = sqlstr;
                            var insertid = dal.ExecuteScalarByResult();
                            // The new log id becomes the order code of the uploaded pictures,
                            // which ties them to this change.
                            idsdone = insertid.ToString();

                            //更改库存表
                            sqlstr = "update wh_Stock set ContainerType='" + SqlText(N_ContainerType) + "',ContainerCnt=" + SqlNumber(N_ContainerCnt) + " where id=" + SqlNumber(StockID);                
                            // Because ContainerCnt goes through SqlNumber, a numeric count such as
                            // "3" or "2.5" is written as a number and any other text as a quoted
                            // literal.
                            dal.commandText = sqlstr;
                            dal.ExecuteScalar();
                            //上传图片文件
                            List<string> images = JsonConvert.DeserializeObject<List<string>>(data);
                            if (images != null )
                            {
                                List<string> image_names = JsonConvert.DeserializeObject<List<string>>(data_names);
                                for (int i = 0; i < images.Count; i++)
                                {
                                    #region 上传图片处理
                                    // Same per-picture steps as the two other methods: decode,
                                    // name with a GUID, build a reduced copy, save both files,
                                    // then insert the row.
                                    byte[] imgbyte = Convert.FromBase64String(images[i]);
                                    System.Drawing.Image img = GetImageFromBase64(images[i]);
                                    string FileLongName = Guid.NewGuid().ToString("N");
                                    string img_name = (FileLongName + Path.GetFileName(image_names[i]));
                                    //获取压缩的图片
                                    Image imgM = GetImageFromBase64(CutImage(imgbyte, 800, 800));//压缩图片son
                                    string img_m_name = ("M" + FileLongName + Path.GetFileName(image_names[i]));
                                    /*第二步 生成用于查看大图的路径*/
                                    string img_o_path = "~/upload/img_o/";
                                    string img_m_path = "~/upload/img_m/";
                                    string img_o_path2 = PDAFileRalyPath + "img_o/" + img_name;//文件 真实路径
                                    string img_m_path2 = PDAFileRalyPath + "img_m/" + img_m_name;//文件 真实路径
                                    string img_o_path3 = img_o_path + img_name;//文件相对路径 
                                    string img_m_path3 = img_m_path + img_m_name;//文件相对路径 
                                    string imgminPath = Server.MapPath(img_o_path3);//缩微图存储路径
                                    string imgminPath2 = Server.MapPath(img_m_path3);//缩微图存储路径 
                                    /*第三步 文件夹校验和创建*/
                                    if (!Directory.Exists(Server.MapPath(img_o_path)))
                                    {
                                        Directory.CreateDirectory(Server.MapPath(img_o_path));
                                    }
                                    if (!Directory.Exists(Server.MapPath(img_m_path)))
                                    {
                                        Directory.CreateDirectory(Server.MapPath(img_m_path));
                                    }
                                    /*第四步 保存图片*/
                                    img.Save(imgminPath);
                                    // Files are written here, before the sys_UpLoadFile row, and
                                    // are not removed by Rollback.
                                    imgM.Save(imgminPath2);
                                    #region 入库数据库
                                    sqlstr = string.Format("insert into sys_UpLoadFile(warehousecode,ordercode,FilePath_O,FilePath_M,FilePath_Real_O,FilePath_Real_M,FileNames,UpLoadMan,UpLoadDate,UpLoadTime,UpWaveNo) values ('{0}', '{1}', '{2}', '{3}','{4}','{5}','{6}','{7}',dbo.getdatetime('date'),dbo.getdatetime('time'),'{8}')", SqlText(warehousecode), SqlText(idsdone), SqlText(img_o_path2), SqlText(img_m_path2), SqlText(imgminPath), SqlText(imgminPath2), SqlText(image_names[i]), SqlText(userID), "0");
                                    // UpWaveNo "0", and the order code is the change-log id, not a
                                    // bill code.
                                    dal.commandText = sqlstr;
                                    dal.ExecuteScalar();
                                    #endregion

                                    #endregion
                                }
                            }
                            #endregion
                            // The change log, the stock update and the picture rows are committed
                            // together.
                            dal.Commit();
                        }
                        catch (Exception ex)
                        {
                            // Rolls back the log insert and the stock update, logs the failing SQL
                            // and returns "-1".
                            dal.Rollback();
                            conn.Close();
                            HzTemplet ht = new HzTemplet();
                            ReturnMSG[0] = "-1"; ReturnMSG[1] = "提交失败";
                            InLog("等级转换提交失败，抛出异常", ht.getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message + " \r\n sql语句:" + sqlstr, userID, DBNo);
                            return ReturnMSG;
                        }
                    }
                }
            }
            // Success after commit.
            ReturnMSG[0] = "0"; ReturnMSG[1] = "操作成功"; return ReturnMSG;
        }
        /// <summary>
        /// 根据批次获取库存信息[公共]
        /// </summary>
        /// <param name="warehouseCode">仓库名称</param>
        /// <param name="producenum">批次号</param>
        /// <param name="userID">操作用户</param>
        /// <param name="DBNo">数据库编号</param>
        /// <returns>库存信息</returns>
        [WebMethod]
        public string[][] GetStockInfo_Producenum(string warehouseCode, string producenum, string userID, string DBNo)
        {
            string sqlstr = string.Empty;
            sqlstr = "select producenum,dbo.getinvname(invcode),cast(num as float),dbo.gettransfertool(Containertype),cast(containercnt as float),dbo.GetErpWarehouseIDName_new(erp_warehouseid,warehousecode,ownercode),freezestatus,(select freezestatus from bd_storageinfo where storagecode=wh_stock.storagecode and warehousecode=wh_stock.warehousecode),dbo.getisgreenhouse(invcode,warehousecode),ownercode  from wh_stock  where producenum='" + SqlText(producenum) + "'   and warehousecode='" + SqlText(warehouseCode) + "'";
            // Column order for the client: 0 batch, 1 dbo.getinvname of invcode, 2 quantity, 3
            // dbo.gettransfertool of the container type, 4 container count, 5 ERP warehouse name,
            // 6 stock freeze status, 7 location freeze status, 8 the dbo.getisgreenhouse flag, 9
            // owner.
            var results = _QueryData(sqlstr, DBNo);
            if (results[0, 0] == "0")
            {
                // Only the first returned row is checked, in this order: the stock freeze must be
                // "0", the location freeze must be "0", and column 8 must be "Y". A refusal keeps
                // the data rows but sets status "1" and a message, so the client must read [0][0]
                // before using any row.
                if (results[1, 6] != "0") { results[0, 0] = "1"; results[0, 1] = "该批次已被冻结，不能领用"; return StringArrayToArray(results); }
                else if (results[1, 7] != "0") { results[0, 0] = "1"; results[0, 1] = "该批次所在库位已被冻结，不能领用"; return StringArrayToArray(results); }
                else if (results[1, 8] != "Y") { results[0, 0] = "1"; results[0, 1] = "该批次不是原料，无法领用"; return StringArrayToArray(results); }
                else return StringArrayToArray(results);
            }
            else if (results[0, 0] == "1")
            {
                // With no rows the status stays "1" from _QueryData and only the message is
                // replaced.
                results[0, 1] = "该批次没有可用库存";
                return StringArrayToArray(results);
            }          
            else
            {
                // The database error text goes only to the log; the client gets a general message
                // with status "-1".
                string errorMsg = results[0, 1];
                results[0, 1] = "查询库存信息失败";
                InLog("无单领料出库，根据批次获取库存失败", "错误信息:" + errorMsg + "\r\nsql语句:" + sqlstr, userID, DBNo);
                return StringArrayToArray(results);
            }
        }

        /// <summary>
        /// SQL数值处理，非数值按字符串字面量处理
        /// </summary>
        private static string SqlNumber(string value)
        {
            decimal number;
            // Returns the input unchanged when it parses as a decimal with only an optional
            // leading sign and a decimal point, in invariant culture. Examples are "12.5", "-3"
            // and ".5". Anything else, such as "1,000", " 7", "1e3" or null, goes through SqlText
            // and is wrapped in single quotes, so the statement receives a string literal.
            if (value != null && decimal.TryParse(value, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out number))
            {
                // The caller's own text is returned, not a reformatted decimal, so "007" stays
                // "007" and "1.50" stays "1.50".
                return value;
            }
            return "'" + SqlText(value) + "'";
        }

    }
}
