/*
 * Implements the web methods for stock quality handling: a direct ripeness change, submitting an
 * inspection application, reading an open inspection order, and completing that inspection with a
 * grade change. Each submit method first runs read-only checks through _QueryData and returns a
 * two-item status and message array as soon as one of them refuses. It then opens an ODBC
 * connection and does every write through one OdbcConnEx, which is committed at the end or rolled
 * back in the catch. An application written by Commit_QCApply stays open while QC_order_h.status
 * is '0'; GetQCInfo and Commit_QC only look for such orders, and Commit_QC sets the status to '1'
 * and either recodes the frozen stock row or merges it into a matching one. All three submit
 * methods decode JSON lists of base64 images, save an original and an 800 by 800 derived copy
 * under ~/upload, and record both paths in sys_UpLoadFile.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.IO;
using System.Collections.Generic;
using WmsTools.OrderStatus;
using Newtonsoft.Json;
using Microsoft.Win32;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Drawing;
using System.Web.Services.Protocols;
using System.Data.Odbc;
using WMSService.HZ;
namespace WMSService
{
    public partial class WmsImpl : System.Web.Services.WebService
    {
        /// <summary>
        /// 成熟度转换提交
        /// </summary>
        /// <param name="warehousecode">仓库代码</param>
        /// <param name="producenum">生产批次</param>
        /// <param name="data">图片base64编码字符串Json</param>
        /// <param name="data_names">图片名称字符串Json</param>
        /// <param name="N_ripeness">转换后成熟度</param>
        /// <param name="userID">用户账号</param>
        /// <param name="DBNo">云平台服务器编号</param>
        /// <returns>操作结果</returns>
        [WebMethod(Description = "成熟度转换提交")]
        public string[] Commit_ripeness(string warehousecode, string producenum, string data, string data_names, string N_ripeness, string userID, string DBNo)
        { 
            // strResult[0] is the status code the caller checks: "0" means success, "1" a refused
            // request with a user message, and "-1" a failure. strResult[1] holds the message
            // text.
            string[] strResult = new string[2];
            string sql = string.Empty;
            string Y_ID = string.Empty;
            string[,] strQuery;

            # region 检验转换后成熟度是否与当前库存匹配
            // Reads the stock row for this batch in this warehouse. The code treats strQuery[0,0]
            // "0" as rows found, with data starting at row 1, "1" as no rows and "-1" as a query
            // failure; only the first found row is used.
            sql = "select id,ripeness from wh_stock where producenum='" + EscapeSqlLiteral(producenum) + "' and warehousecode='" + EscapeSqlLiteral(warehousecode) + "' ";
            strQuery = _QueryData(sql, DBNo);
            if (strQuery[0, 0] == "0")
            {
                // Column 1 is ripeness. An unchanged value is refused with code "1" before any
                // write or file save happens.
                if (strQuery[1, 1] == N_ripeness)
                {
                    strResult[0] = "1";
                    strResult[1] = "当前选择的成熟度与库存成熟度相同，不需要修改";
                    return strResult;
                }
                else
                {
                    // Y_ID is the wh_stock id that both the log insert and the ripeness update
                    // target later in the transaction.
                    Y_ID = strQuery[1, 0];
                }
            }
            else if (strQuery[0, 0] == "-1")
            {
                strResult[0] = "-1";
                strResult[1] = "提交失败";
                // The failure is logged under the calling user and DBNo before "-1" is returned.
                InLog("成熟度转换，检测新成熟度与库存成熟度是否一致失败", "错误信息:\r\n" + sql + "\r\nsql语句：" + sql, userID, DBNo);
                return strResult;
            }

            #endregion

            #region 获取图片上传路径

            string rootPath_N = string.Empty;
            // GetPDAUpLoadFliePath supplies the public URL prefix stored for each image. When its
            // first item is not "0", its whole array is handed back to the caller as this method's
            // result.
            string[] Urls = GetPDAUpLoadFliePath(userID, DBNo);
            if (Urls[0] == "0")
            {
                rootPath_N = Urls[1];
            }
            else
            {
                return Urls;
            }

            #endregion


            // A null connection is answered with "-1" here, before the transaction block is
            // entered.
            System.Data.Odbc.OdbcConnection conn = OpenConnection(DBNo);
            if (conn == null)
            {
                strResult[0] = "-1";
                strResult[1] = "提交失败";
                return strResult;
            }
            using (conn)
            {
                if (conn != null)
                {
                    conn.Open();
                    // Every write below goes through working, so the change log, the stock update
                    // and the image records either commit together at the end or are all rolled
                    // back in the catch.
                    using (OdbcConnEx working = new OdbcConnEx(conn))
                    {
                        try
                        {
                            string lid = string.Empty;
                            #region 记录等级转换日志，进行成熟度转换
                            // Copies the current stock row into wh_invinfochangelog, with the old
                            // ripeness as Y_ripeness and the requested one as N_ripeness. The log
                            // row must be written before the update, because it reads the old
                            // ripeness from wh_stock. set nocount on keeps the insert's row count
                            // out of the results, so the trailing @@IDENTITY select is the value
                            // that is read back.
                            sql = "set nocount on;insert into wh_invinfochangelog(warehousecode,producenum,Y_invcode,N_invcode,Y_ripeness,N_ripeness,billtype,status,num,containertype,containercnt,doman,dodate,dotime,createman,createdate,createtime) select warehousecode,producenum,invcode,invcode,ripeness,'" + EscapeSqlLiteral(N_ripeness) + "','0','1',num,containertype,containercnt,'" + EscapeSqlLiteral(userID) + "',dbo.getdatetime('date'),dbo.getdatetime('time'),'" + EscapeSqlLiteral(userID) + "',dbo.getdatetime('date'),dbo.getdatetime('time') from  wh_stock where id=" + Y_ID + "; select @@IDENTITY as ID";
                            working.commandText = sql;
                            object tempObj = working.ExecuteScalarByResult();
                            // lid, the id of the new log row, becomes the ordercode of each image
                            // record and links the pictures to this change.
                            lid = tempObj.ToString();
                            // The stock row's ripeness is overwritten only after the log row holds
                            // the old value.
                            sql = "update wh_Stock set ripeness='" + EscapeSqlLiteral(N_ripeness) + "' where id=" + Y_ID;
                            working.commandText = sql;
                            working.ExecuteScalar();
                            #endregion

                            #region 添加图片

                            // The JSON text "null" gives a null list and skips images entirely; an
                            // empty JSON array runs the loop zero times.
                            List<string> li_data = JsonConvert.DeserializeObject<List<string>>(data);
                            if (li_data != null)
                            {
                                // The names list is read with the same index i, so it must hold at
                                // least as many entries as li_data. A shorter or null list throws
                                // inside the try and rolls back the whole submission.
                                List<string> li_data_names = JsonConvert.DeserializeObject<List<string>>(data_names);
                                for (int i = 0; i < li_data.Count; i++)
                                {
                                    //原图的字节流
                                    byte[] bt_o = Convert.FromBase64String(li_data[i]);
                                    //原图
                                    Image fulLImg = GetImageFromBase64(li_data[i]);
                                    //文件名
                                    string fileName_O = Guid.NewGuid().ToString("N") + Path.GetFileName(li_data_names[i]);
                                    // The 32-hex-digit GUID prefix from format "N" keeps file
                                    // names unique, and Path.GetFileName drops any directory part
                                    // of the client's name. For a name "dir/leaf.jpg", the
                                    // original is saved as <guid>leaf.jpg and the derived copy as
                                    // M<guid>leaf.jpg.
                                    string fileName_M = fileName_O;
                                    //中图，固定为800*800
                                    Image midImg = GetImageFromBase64(CutImage(bt_o, 800, 800));
                                    // The derived image comes from CutImage with 800 by 800
                                    // bounds. It keeps the original's name with an "M" prefix and
                                    // goes into the img_m folder.
                                    string fileName_m = "M" + fileName_O;

                                    //存储在PDA服务器磁盘上的路径
                                    string FilePath_O = "~/upload/img_o/"; //原图路径
                                    string FilePath_M = "~/upload/img_m/"; //中图路径
                                    //录入的网络路径
                                    string NetPath_O_IN = rootPath_N + "img_o/" + fileName_M;
                                    // The stored URLs join the upload root prefix, the folder and
                                    // the file name, e.g. root + "img_o/" + name. This works only
                                    // if rootPath_N ends with a separator.
                                    string NetPath_M_IN = rootPath_N + "img_m/" + fileName_m;

                                    //录入真实物理路径
                                    string RealPath_O_IN = FilePath_O + fileName_M;
                                    string RealPath_M_IN = FilePath_M + fileName_m;
                                    string RealPath_O = Server.MapPath(RealPath_O_IN);
                                    // Server.MapPath turns the app-relative ~/upload paths into
                                    // physical paths on this web server; those physical paths are
                                    // stored as well.
                                    string RealPath_M = Server.MapPath(RealPath_M_IN);

                                    //判断路径是否存在，不存在则新建
                                    if (!Directory.Exists(Server.MapPath(FilePath_O)))
                                    {
                                        // Missing upload folders are created on demand, so the
                                        // first image saved on a server needs no prior setup.
                                        Directory.CreateDirectory(Server.MapPath(FilePath_O));
                                    }
                                    if (!Directory.Exists(Server.MapPath(FilePath_M)))
                                    {
                                        Directory.CreateDirectory(Server.MapPath(FilePath_M));
                                    }
                                    // Both files are saved before their sys_UpLoadFile row is
                                    // inserted. A later rollback removes only database rows, not
                                    // files already written to disk.
                                    fulLImg.Save(RealPath_O); //先保存原图
                                    midImg.Save(RealPath_M); //再保存中图
                                    //记录上传信息
                                    sql = string.Format("insert into sys_UpLoadFile(warehousecode,ordercode,FilePath_O,FilePath_M,FilePath_Real_O,FilePath_Real_M,FileNames,UpLoadMan,UpLoadDate,UpLoadTime) values ('{0}', '{1}', '{2}', '{3}','{4}','{5}','{6}','{7}',dbo.getdatetime('date'),dbo.getdatetime('time'))",
                                        EscapeSqlLiteral(warehousecode),
                                        lid,
                                        EscapeSqlLiteral(NetPath_O_IN),
                                        EscapeSqlLiteral(NetPath_M_IN),
                                        EscapeSqlLiteral(RealPath_O),
                                        EscapeSqlLiteral(RealPath_M),
                                        EscapeSqlLiteral(li_data_names[i]),
                                        EscapeSqlLiteral(userID)
                                        );
                                    // One sys_UpLoadFile row is written per image, holding the
                                    // warehouse, the change log id and both URL and physical
                                    // paths. UpWaveNo is not set in this method.
                                    working.commandText = sql;
                                    working.ExecuteScalar();
                                }
                            }

                            #endregion



                            // Commit is reached only after every image has been saved and
                            // recorded.
                            working.Commit();
                        }
                        catch (Exception ex)
                        {
                            // Rolls back every write of this submission, closes the connection,
                            // and logs the stack location, the exception message and the last SQL
                            // text attempted.
                            working.Rollback();
                            conn.Close();
                            HzTemplet h = new HzTemplet();
                            strResult[0] = "-1";
                            strResult[1] = "提交失败";
                            string Msg = "等级转换提交失败，抛出异常";
                            InLog(Msg, h.getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message + " \r\n sql语句:" + sql, userID, DBNo);
                            return strResult;
                        }
                    }

                }
            }
            // Reached only after a commit, because every early exit and the catch return before
            // this point.
            strResult[0] = "0";
            strResult[1] = "操作成功";
            return strResult;

           
        }

        /// <summary>
       /// 获取货主存货等级列表
        /// </summary>
        /// <param name="warehousecode">仓库代码</param>
        /// <param name="invcode">存货代码</param>
        /// <param name="userID">用户账号</param>
        /// <param name="DBNo"></param>
        /// <returns>二维数组{{列表项名称，列表项值}，{列表项名称，列表项值}}</returns>
        [WebMethod(Description = "获取货主存货等级列表")]
        public string[][] Get_LevelList_KeyValue(string warehousecode,string invcode, string userID, string DBNo)
        {
            // Lists every inventory in the same group as invcode: the subquery finds its
            // groupcode, and each row returns the display name from dbo.getinvname, the invcode as
            // the list value, and the groupcode.
            string sql = "select dbo.getinvname(invcode),invcode,groupcode from bd_inventorygroup_dy   where groupcode =(select groupcode from bd_inventorygroup_dy where invcode='" + EscapeSqlLiteral(invcode) + "')";
            string[][] strResult = QueryData(sql, DBNo);
            // Row 0 is a status row. "-1" means the query failed, and "1" means nothing came back,
            // which is reported as the inventory having no level group. In both cases the message
            // in strResult[0][1] is replaced before returning.
            if (strResult[0][0] == "-1")
            {
                strResult[0][1] = "获取等级列表失败";
                InLog("获取等级列表失败", "错误信息:" + strResult[0][1] + "\r\nsql语句:" + sql, userID, DBNo);
            }
            else if (strResult[0][0] == "1")
            {
                strResult[0][1] = "该批次的商品未维护等级分组，无法进行等级转换";
            }
            // On success, the rows after the status row hold the name and code pairs for the
            // caller.
            return strResult;
        }
        /// <summary>
        /// 提交待检申请
        /// </summary>
        /// <param name="warehousecode">仓库代码</param>
        /// <param name="producenum">生产批次</param>
        /// <param name="data">图片base64编码字符串Json</param>
        /// <param name="data_names">图片名称字符串Json</param>
        /// <param name="N_invcode">转换后等级</param>
        /// <param name="remark">备注</param>
        /// <param name="zrzx">责任中心</param>
        /// <param name="ProCJ">部门</param>
        /// <param name="userID">用户账号</param>
        /// <param name="DBNo">云平台服务器编号</param>
        /// <returns>操作结果</returns>
         [WebMethod(Description = "提交待检申请")]
        public string[] Commit_QCApply(string warehousecode, string producenum, string data, string data_names, string N_invcode,string remark,string zrzx,string ProCJ, string userID, string DBNo)
        {
            // Same result shape as the other submit methods: a code of "0", "1" or "-1" plus a
            // message.
            string[] strResult = new string[2];
            string sql = string.Empty;
            string Y_ID = string.Empty;
            string Y_invcode = string.Empty;
            string[,] strQuery;

            #region 判断责任中心与部门是否已选择
            // Responsibility centre and department are required. An empty string is refused with
            // code "1" before any query runs.
            if (zrzx == string.Empty)
            {
                strResult[0] = "1";
                strResult[1] = "请选择责任中心";
                return strResult;
            }
            else if (ProCJ == string.Empty)
            {
                strResult[0] = "1";
                strResult[1] = "请选择部门";
                return strResult;
            }
            #endregion

            #region 判断当前等级与转换后等级不能相同
            // Reads the batch's stock row and its current invcode. Asking for that same code is
            // refused; otherwise the code is kept as Y_invcode for the stock lookup and the order
            // body.
            sql = "select id,invcode from wh_stock where producenum='" + EscapeSqlLiteral(producenum) + "' and warehousecode='" + EscapeSqlLiteral(warehousecode) + "' ";
            strQuery = _QueryData(sql, DBNo);
            if (strQuery[0, 0] == "0")
            {
                if (strQuery[1, 1] == N_invcode)
                {
                    strResult[0] = "1";
                    strResult[1] = "当前选择的等级与库存等级相同，不需要修改";
                    return strResult;
                }
                Y_invcode = strQuery[1, 1];
            }
            else if (strQuery[0, 0] == "-1")
            {
                strResult[0] = "-1";
                strResult[1] = "提交失败";
                InLog("待检申请提交，检测新等级与库存等级是否一致失败", "错误信息:\r\n" + sql + "\r\nsql语句：" + sql, userID, DBNo);
                return strResult;
            }
            #endregion

            #region 判断当前批次没有未处理的检验申请
            // Only one open application per batch and warehouse is allowed. An existing QC_order_h
            // row with status "0" and billtype "0" blocks a new one until Commit_QC sets its
            // status to "1".
            sql = "select id from QC_order_h where producenum='" + EscapeSqlLiteral(producenum) + "' and status='0' and billtype='0' and warehousecode='" + EscapeSqlLiteral(warehousecode) + "'";
            strQuery = _QueryData(sql, DBNo);
            if (strQuery[0, 0] == "0")
            {
                strResult[0] = "1";
                strResult[1] = "已存在该批次的检验申请，不能重复申请";
                return strResult;
            }
            else if (strQuery[0, 0] == "-1")
            {
                strResult[0] = "-1";
                strResult[1] = "提交失败";
                InLog("待检申请提交，检测当前批次是否有未完成的检验单失败", "错误信息:\r\n" + sql + "\r\nsql语句：" + sql, userID, DBNo);
                return strResult;
            }

            #endregion

            #region 判断批次库存是否存在
            Y_ID = string.Empty;
            // Looks up the stock id by the invcode read above, the batch and the warehouse. No row
            // means the batch has no stock left, and the request is refused.
            sql = "select id from wh_stock where invcode='" + EscapeSqlLiteral(Y_invcode) + "' and  producenum='" + EscapeSqlLiteral(producenum) + "' and warehousecode='" + EscapeSqlLiteral(warehousecode) + "'";
            strQuery = _QueryData(sql, DBNo);
            if (strQuery[0, 0] == "1")
            {
                strResult[0] = "1";
                strResult[1] = "该批次已没有可用库存，无法修改";
                return strResult;
            }
            else if (strQuery[0, 0] == "-1")
            {
                strResult[0] = "-1";
                strResult[1] = "提交失败";
                InLog("待检申请提交，检测批次库存是否存在失败", "错误信息:\r\n" + sql + "\r\nsql语句：" + sql, userID, DBNo);
                return strResult;
            }
            else
            {
                Y_ID = strQuery[1, 0];
            }
            #endregion

            #region  获取待检申请单号

            string rollbackNum=string.Empty;
            // GetFinalBillCode issues the application number for bill type "QC". Any status other
            // than "0" is passed back to the caller unchanged.
            string[] rollbackResult = GetFinalBillCode(warehousecode, "QC", userID, DBNo);
            if (rollbackResult[0] != "0")
            {
                return rollbackResult;
            }
            else
            {
                rollbackNum = rollbackResult[1];
            }

            #endregion

            #region 获取图片上传路径

            string rootPath_N = string.Empty;
            // Same upload-root lookup as in Commit_ripeness; a failure array is returned as is.
            string[] Urls = GetPDAUpLoadFliePath(userID, DBNo);
            if (Urls[0] == "0")
            {
                rootPath_N = Urls[1];
            }
            else
            {
                return Urls;
            }

            #endregion
           

            // Here the null check comes after the using block. using on a null reference skips
            // disposal and the inner test skips all writes, so the check below then returns "-1".
            System.Data.Odbc.OdbcConnection conn = OpenConnection(DBNo);
            using (conn)
            {
                if (conn != null)
                {
                    conn.Open();
                    using (OdbcConnEx working = new OdbcConnEx(conn))
                    {
                        try
                        {
                            // The header copies warehouse, owner (as erp_corp), ERP warehouse,
                            // invcode, batch, quantity and storage location from the stock row. It
                            // sets status "0", billtype "0" and StockID to the stock id, which are
                            // the values the open-order checks search for.
                            sql = "insert into  QC_order_h(warehousecode,ordercode,orderdate,ordertime,makercode,status,erp_corp,erp_warehouseid,remark,invcode,producenum,num,zrzxcode,deptno,StockID,billtype,storagecode) select  warehousecode,'" + rollbackNum + "',dbo.getdatetime('date'),dbo.getdatetime('time'),'" + EscapeSqlLiteral(userID) + "','0',ownercode,erp_warehouseid,'" + EscapeSqlLiteral(remark) + "',invcode,producenum,num,'"+EscapeSqlLiteral(zrzx)+"','"+EscapeSqlLiteral(ProCJ)+"',ID,'0',storagecode from wh_stock where id=" + Y_ID;
                            working.commandText = sql;
                            working.ExecuteScalar();

                            // The body row keeps the current code as Y_invcode and the requested
                            // code as A_invcode. Its N_invcode column is filled later by
                            // Commit_QC.
                            sql = "insert into QC_order_b(ordercode,producenum,Y_invcode,A_invcode,num,containertype,containercnt,erp_corp,erp_warehouseid,StockID) select '" + rollbackNum + "',producenum,invcode,'" + EscapeSqlLiteral(N_invcode) + "',num,containertype,containercnt,ownercode,erp_warehouseid,ID from  wh_stock where ID=" + Y_ID;
                            working.commandText = sql;
                            working.ExecuteScalar();

                            // Freezes the stock row with freezestatus "1". Commit_QC later clears
                            // it on the rename path or deletes the row on the merge path.
                            sql = "update wh_stock set freezestatus='1' where id =" + Y_ID;
                            working.commandText = sql;
                            working.ExecuteScalar();

                            #region 添加图片

                            List<string> li_data = JsonConvert.DeserializeObject<List<string>>(data);
                            if (li_data != null)
                            {
                                List<string> li_data_names = JsonConvert.DeserializeObject<List<string>>(data_names);
                                // Same image handling as in Commit_ripeness; each data entry needs
                                // a name at the same index.
                                for (int i = 0; i < li_data.Count; i++)
                                {
                                    //原图的字节流
                                    byte[] bt_o = Convert.FromBase64String(li_data[i]);
                                    //原图
                                    Image fulLImg = GetImageFromBase64(li_data[i]);
                                    //文件名
                                    string fileName_O = Guid.NewGuid().ToString("N") + Path.GetFileName(li_data_names[i]);
                                    // The original and derived files share the GUID-prefixed name,
                                    // with the derived one prefixed "M".
                                    string fileName_M = fileName_O;
                                    //中图，固定为800*800
                                    Image midImg = GetImageFromBase64(CutImage(bt_o, 800, 800));
                                    string fileName_m = "M" + fileName_O;

                                    //存储在PDA服务器磁盘上的路径
                                    string FilePath_O = "~/upload/img_o/"; //原图路径
                                    string FilePath_M = "~/upload/img_m/"; //中图路径
                                    //录入的网络路径
                                    string NetPath_O_IN = rootPath_N + "img_o/" + fileName_M;
                                    string NetPath_M_IN = rootPath_N + "img_m/" + fileName_m;

                                    //录入真实物理路径
                                    string RealPath_O_IN = FilePath_O + fileName_M;
                                    string RealPath_M_IN = FilePath_M + fileName_m;
                                    string RealPath_O = Server.MapPath(RealPath_O_IN);
                                    string RealPath_M = Server.MapPath(RealPath_M_IN);

                                    //判断路径是否存在，不存在则新建
                                    if (!Directory.Exists(Server.MapPath(FilePath_O)))
                                    {
                                        Directory.CreateDirectory(Server.MapPath(FilePath_O));
                                    }
                                    if (!Directory.Exists(Server.MapPath(FilePath_M)))
                                    {
                                        Directory.CreateDirectory(Server.MapPath(FilePath_M));
                                    }
                                    // Files are written before their database row, so a rollback
                                    // leaves them on disk.
                                    fulLImg.Save(RealPath_O); //先保存原图
                                    midImg.Save(RealPath_M); //再保存中图
                                    //记录上传信息
                                    sql = string.Format("insert into sys_UpLoadFile(warehousecode,ordercode,FilePath_O,FilePath_M,FilePath_Real_O,FilePath_Real_M,FileNames,UpLoadMan,UpLoadDate,UpLoadTime,UpWaveNo) values ('{0}', '{1}', '{2}', '{3}','{4}','{5}','{6}','{7}',dbo.getdatetime('date'),dbo.getdatetime('time'),'{8}')",
                                        EscapeSqlLiteral(warehousecode),
                                        rollbackNum,
                                        EscapeSqlLiteral(NetPath_O_IN),
                                        EscapeSqlLiteral(NetPath_M_IN),
                                        EscapeSqlLiteral(RealPath_O),
                                        EscapeSqlLiteral(RealPath_M),
                                        EscapeSqlLiteral(li_data_names[i]),
                                        EscapeSqlLiteral(userID),
                                        "0"
                                        );
                                    // Application images are recorded under the new order number
                                    // with UpWaveNo "0"; completion images under the same order
                                    // use "1".
                                    working.commandText = sql;
                                    working.ExecuteScalar();
                                }
                            }

                            #endregion

                            // The header, body, freeze and image records commit together.
                            working.Commit();
                        }
                        catch (Exception ex)
                        {
                            // Rollback also undoes the header, body and freeze. The logged message
                            // text is the same one the other submit methods use.
                            working.Rollback();
                            conn.Close();
                            HzTemplet h = new HzTemplet();
                            strResult[0] = "-1";
                            strResult[1] = "提交失败";
                            string Msg = "等级转换提交失败，抛出异常";
                            InLog(Msg, h.getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message + " \r\n sql语句:" + sql, userID, DBNo);
                            return strResult;
                        }
                    }
                }
            }
            // Reached with a null connection when OpenConnection fails, after the using block and
            // the inner test have skipped all writes.
            if (conn == null)
            {
                strResult[0] = "-1";
                strResult[1] = "提交失败";
                return strResult;
            }
            strResult[0] = "0";
            strResult[1] = "操作成功";
            return strResult;
        }
        /// <summary>
        /// 获取检验单信息
        /// </summary>
        /// <param name="warehouseCode">仓库代码</param>
        /// <param name="ordercode">检验单号</param>
        /// <param name="producenum">生产批次</param>
        /// <param name="userID">当前登录账户</param>
        /// <param name="DBNo">PDA中心数据库编号</param>
        /// <returns>二维数组{{"成功或失败，失败时为-1，错误信息文本"},{A_invcode,Y_invcode}}</returns>
        [WebMethod(Description = "获取检验单信息")]
        public string[][] GetQCInfo(string warehouseCode, string ordercode, string producenum, string userID, string DBNo)
        {
            string sql = string.Empty;
            string[,] strResult = null;
            // First confirms that an open application (status "0", billtype "0") exists for this
            // order number, batch and warehouse.
            sql = "select id from QC_order_h where ordercode='" + EscapeSqlLiteral(ordercode) + "' and  producenum='" + EscapeSqlLiteral(producenum) + "' and warehousecode='" + EscapeSqlLiteral(warehouseCode) + "' and status='0' and billtype='0'";
            strResult = _QueryData(sql, DBNo);
            if (strResult[0, 0] == "1")
            {
                strResult[0, 1] = "该批次没有检验申请";
                // StringArrayToArray converts the 2D query result into the string[][] shape this
                // web method returns, keeping the status row first.
                return StringArrayToArray(strResult);
            }
            else if (strResult[0, 0] == "-1")
            {
                strResult[0, 1] = "查询检验申请失败";
                InLog("获取检验单失败", "错误信息:" + strResult[0, 1] + "\r\nsql语句:" + sql, userID, DBNo);
                return StringArrayToArray(strResult);
            }

            // Reads the order's body rows: A_invcode, the code requested at application, then
            // Y_invcode, the stock code at that time. Commit_QC takes matching Y_invcode and
            // N_invcode arguments.
            sql = "select A_invcode,Y_invcode from QC_order_b where ordercode='" + EscapeSqlLiteral(ordercode) + "' and producenum='" + EscapeSqlLiteral(producenum) + "'";
            strResult = _QueryData(sql, DBNo);
            if (strResult[0, 0] == "0")
            {
                // Found rows are returned unchanged, with the status row first.
                return StringArrayToArray(strResult);
            }
            else if (strResult[0, 0] == "1")
            {
                strResult[0, 1] = "该批次待检信息";
                return StringArrayToArray(strResult);
            }
            else
            {
                // Any other status, including "-1", is reported as a query failure and logged.
                strResult[0, 1] = "查询待检失败";
                InLog("根据检验单号获取待检明细失败", "错误信息:" + strResult[0, 1] + "\r\nsql语句:" + sql, userID, DBNo);
                return StringArrayToArray(strResult);
            }
        }
        /// <summary>
        /// 完成检验
        /// </summary>
        /// <param name="warehousecode">仓库代码</param>
        /// <param name="ordercode">检验单号</param>
        /// <param name="producenum">生产批次</param>
        /// <param name="data">图片base64编码字符串Json</param>
        /// <param name="data_names">图片名称字符串Json</param>
        /// <param name="Y_invcode">原等级</param>
        /// <param name="N_invcode">实际等级</param>
        /// <param name="remark">备注</param>
        /// <param name="userID">用户账号</param>
        /// <param name="DBNo">云平台服务器编号</param>
        /// <returns></returns>
        [WebMethod(Description = "提交检验完成单")]
        public string[] Commit_QC(string warehousecode, string ordercode, string producenum, string data, string data_names, string Y_invcode, string N_invcode, string remark, string userID, string DBNo)
        {
            // N_ID stays empty unless a merge target is found; that choice decides which stock
            // path the transaction takes.
            string[] strResult = new string[2];
            string sql = string.Empty;
            string Y_ID = string.Empty;
            string N_ID = string.Empty;
            string useNum = string.Empty;
            string[,] strQuery;


            #region 判断批次库存是否存在
            // Requires an open application for this order, batch and warehouse; without it nothing
            // is changed.
            sql = "select id from QC_order_h where ordercode='" + EscapeSqlLiteral(ordercode) + "' and producenum='" + EscapeSqlLiteral(producenum) + "' and status='0' and billtype='0' and warehousecode='" + EscapeSqlLiteral(warehousecode) + "'";
            strQuery = _QueryData(sql, DBNo);
            if (strQuery[0, 0] == "1")
            {
                strResult[0] = "1";
                strResult[1] = "不存在该批次的检验申请，无法提交";
                return strResult;
            }
            else if (strQuery[0, 0] == "-1")
            {
                strResult[0] = "-1";
                strResult[1] = "提交失败";
                InLog("检验完成提交失败，检测当前批次是否有未完成的检验单失败", "错误信息:\r\n" + sql + "\r\nsql语句：" + sql, userID, DBNo);
                return strResult;
            }


            Y_ID = string.Empty;
            // Finds the stock row that still holds the original code Y_invcode. If that code has
            // already changed, the lookup finds nothing and the request is refused.
            sql = "select id from wh_stock where invcode='" + EscapeSqlLiteral(Y_invcode) + "' and  producenum='" + EscapeSqlLiteral(producenum) + "' and warehousecode='" + EscapeSqlLiteral(warehousecode) + "'";
            strQuery = _QueryData(sql, DBNo);
            if (strQuery[0, 0] == "1")
            {
                strResult[0] = "1";
                strResult[1] = "该批次已没有可用库存，无法修改";
                return strResult;
            }
            else if (strQuery[0, 0] == "-1")
            {
                strResult[0] = "-1";
                strResult[1] = "提交失败";
                InLog("待检申请提交，检测批次库存是否存在失败", "错误信息:\r\n" + sql + "\r\nsql语句：" + sql, userID, DBNo);
                return strResult;
            }
            else
            {
                Y_ID = strQuery[1, 0];
            }
            #endregion

            #region 当前库存可用量是否足够等级转换量
            string WMS_producenum = string.Empty;
            string WMS_expirydate = string.Empty;
            string WMS_producedate = string.Empty;
            string WMS_producenum_in = string.Empty;
            string WMS_producenum_pro = string.Empty;
            string WMS_producenum_supplier = string.Empty;
            string WMS_erp_warehouseid = string.Empty;
            string WMS_ownercode = string.Empty;
            string WMS_num = string.Empty;

            // Reads the source row's batch attributes, but only when num minus tasknum is above
            // zero. isnull turns missing values into "" and num into 0, so they match the
            // isnull-wrapped columns in the merge lookup. useNum is the whole num, not the free
            // amount, and all of it is moved.
            sql = "select isnull(producenum,''),isnull(expirydate,''),isnull(producedate,''),isnull(producenum_in,''),isnull(producenum_pro,''),isnull(producenum_supplier,''),isnull(erp_warehouseid,''),isnull(ownercode,''),isnull(num,0) from wh_stock where id=" + Y_ID + "  and num-isnull(tasknum,0)>0";
            strQuery = _QueryData(sql, DBNo);
            if (strQuery[0, 0] == "1")
            {
                strResult[0] = "1";
                strResult[1] = "该库位不存在可转换的库存，请检查库位与批次信息是否正确";
                return strResult;
            }
            else if (strQuery[0, 0] == "-1")
            {
                strResult[0] = "-1";
                strResult[1] = "提交失败";
                InLog("等级转换提交，检测当前库位是否有待转换批次的库存信息失败", "错误信息:\r\n" + sql + "\r\nsql语句：" + sql, userID, DBNo);
                return strResult;
            }
            else
            {
                // Column order: 0 batch, 1 expiry date, 2 production date, 3 to 5 the _in, _pro
                // and _supplier batch fields, 6 ERP warehouse, 7 owner, 8 quantity.
                WMS_producenum = strQuery[1, 0];
                WMS_producedate = strQuery[1, 2];
                WMS_expirydate = strQuery[1, 1];
                WMS_producenum_in = strQuery[1, 3];
                WMS_producenum_pro = strQuery[1, 4];
                WMS_producenum_supplier = strQuery[1, 5];
                WMS_erp_warehouseid = strQuery[1, 6];
                WMS_ownercode = strQuery[1, 7];
                useNum = strQuery[1, 8];
            }
            #endregion

            #region 判断该货位上是否有完全匹配的库存，有则合并，没有则修改当前库存的物料编码
            N_ID = string.Empty;
            // Looks for a different row to merge into: same warehouse and storage location as the
            // source, same owner, the new code N_invcode, the same batch fields, dates and ERP
            // warehouse, and some free quantity. The last clause allows a match only when the
            // source row's tasknum is 0, so a source with task quantity never merges and takes the
            // rename path.
            sql = "select id from wh_stock where id<>" + Y_ID + " and warehousecode='" + EscapeSqlLiteral(warehousecode) + "' and isnull(storagecode,'')=(select isnull(storagecode,'') from wh_stock where id=" + Y_ID + ") and isnull(ownercode,'')='" + EscapeSqlLiteral(WMS_ownercode) + "' and invcode='" + EscapeSqlLiteral(N_invcode) + "' and isnull(producenum,'')='" + EscapeSqlLiteral(WMS_producenum) + "' and isnull(producedate,'')='" + EscapeSqlLiteral(WMS_producedate) + "' and isnull(expirydate,'')='" + EscapeSqlLiteral(WMS_expirydate) + "' and isnull(producenum_in,'')='" + EscapeSqlLiteral(WMS_producenum_in) + "' and isnull(producenum_pro,'')='" + EscapeSqlLiteral(WMS_producenum_pro) + "' and isnull(producenum_supplier,'')='" + EscapeSqlLiteral(WMS_producenum_supplier) + "' and isnull(erp_warehouseid,'')='" + EscapeSqlLiteral(WMS_erp_warehouseid) + "' and num-isnull(tasknum,0)>0 and (select isnull(tasknum,0) from wh_stock where id=" + Y_ID + ")=0";
            strQuery = _QueryData(sql, DBNo);
            // A found row sets N_ID (the first row if several match) and selects the merge path.
            // "1" leaves N_ID empty, which selects the rename path.
            if (strQuery[0, 0] == "0")
            {
                N_ID = strQuery[1, 0];
            }
            else if (strQuery[0, 0] == "-1")
            {
                strResult[0] = "-1";
                strResult[1] = "提交失败";
                InLog("等级转换提交，检测转换后编码在相同库位上是否有信息完全一致的库存失败", "错误信息:\r\n" + sql + "\r\nsql语句：" + sql, userID, DBNo);
                return strResult;
            }
            #endregion

            #region 判断当前库位上当前库存是否有被盘点任务占用

            // Refuses while any count record in wh_stock_checkvouch for this stock id has a status
            // other than "3" or "x".
            sql = "select id from wh_stock_checkvouch where status not in ('3','x') and stockid=" + Y_ID;
            strQuery = _QueryData(sql, DBNo);
            if (strQuery[0, 0] == "0")
            {
                strResult[0] = "1";
                strResult[1] = "该库位该批次的库存正在盘点，不能进行等级转换";
                return strResult;
            }
            else if (strQuery[0, 0] == "-1")
            {
                strResult[0] = "-1";
                strResult[1] = "提交失败";
                InLog("等级转换提交，检测当前库位是否有盘点任务占用失败", "错误信息:\r\n" + sql + "\r\nsql语句：" + sql, userID, DBNo);
                return strResult;
            }

            #endregion

            #region 获取图片上传路径

            string rootPath_N = string.Empty;
            string[] Urls = GetPDAUpLoadFliePath(userID, DBNo);
            if (Urls[0] == "0")
            {
                rootPath_N = Urls[1];
            }
            else
            {
                return Urls;
            }

            #endregion


            // A null connection returns "-1" before any write.
            System.Data.Odbc.OdbcConnection conn = OpenConnection(DBNo);
            if (conn == null)
            {
                strResult[0] = "-1";
                strResult[1] = "提交失败";
                return strResult;
            }
            using (conn)
            {
                if (conn != null)
                {
                    conn.Open();
                    using (OdbcConnEx working = new OdbcConnEx(conn))
                    {
                        try
                        {
                            #region 更改待检单状态
                            // Closes the application: status "1" takes it out of every open-order
                            // search in this file, and the inspector, time and remark are stored.
                            // The update filters on ordercode only.
                            sql = "update QC_order_h set status='1',QCMan='" + EscapeSqlLiteral(userID) + "',QCDate =dbo.getdatetime('date'),QCTime=dbo.getdatetime('time'),qcremark='" + EscapeSqlLiteral(remark) + "' where ordercode='" + EscapeSqlLiteral(ordercode) + "'";
                            working.commandText = sql;
                            working.ExecuteScalar();
                            // Records the final code on every body line of the order.
                            sql = "update QC_order_b set N_invcode='" + EscapeSqlLiteral(N_invcode) + "' where ordercode='" + EscapeSqlLiteral(ordercode) + "'";
                            working.commandText = sql;
                            working.ExecuteScalar();
                            #endregion

                            #region 更改库存信息 
                            // Rename path: there is no matching row, so the source row keeps its
                            // id and only its code changes.
                            if (N_ID == string.Empty)
                            {
                                //先完成原始库存操作流水
                                sql = pf.GetStockChangeSQL(-decimal.Parse(useNum), Y_ID, Y_ID, ClsStatus.TaskBillType.levelChange,"1");
                                // Stock-change entries come from pf.GetStockChangeSQL. This path
                                // writes an outgoing -useNum entry before the code change and an
                                // incoming +useNum entry after it, both on Y_ID; useNum "12.5"
                                // gives -12.5 then +12.5.
                                working.commandText = sql;
                                working.ExecuteScalar();
                                //更新库存
                                sql = "update wh_stock set  freezestatus='0',invcode='" + EscapeSqlLiteral(N_invcode) + "' where id=" + Y_ID;
                                working.commandText = sql;
                                working.ExecuteScalar();
                                //完成转换后库存的操作流水
                                sql = pf.GetStockChangeSQL(decimal.Parse(useNum), Y_ID, Y_ID, ClsStatus.TaskBillType.levelChange, "1");
                                working.commandText = sql;
                                working.ExecuteScalar();
                            }
                            else//合并到已存在库位
                            {
                                //完成当前库存的出库流水
                                sql = pf.GetStockChangeSQL(-decimal.Parse(useNum), Y_ID, Y_ID, ClsStatus.TaskBillType.levelChange, "1");
                                // Merge path: the outgoing entry for the source is written while
                                // the source row still exists; the row is deleted afterwards.
                                working.commandText = sql;
                                working.ExecuteScalar();

                                //直接删除当前批次
                                sql = "delete from  wh_stock where id=" + Y_ID;
                                working.commandText = sql;
                                working.ExecuteScalar();

                                //更改库存数量
                                sql = "update wh_stock set num=num+" + useNum + " where id=" + N_ID;
                                // useNum is the text read from the database and goes into the SQL
                                // unchanged. A target num of 30 with useNum 12.5 leaves 42.5 on
                                // N_ID.
                                working.commandText = sql;
                                working.ExecuteScalar();

                                //完成目标库存的入库流水
                                sql = pf.GetStockChangeSQL(decimal.Parse(useNum), Y_ID, N_ID, ClsStatus.TaskBillType.levelChange, "0");
                                // The incoming entry names the source Y_ID and the target N_ID
                                // with flag "0", whereas every other entry passes "1".
                                working.commandText = sql;
                                working.ExecuteScalar();
                            }


                            #endregion

                            #region 添加图片

                            List<string> li_data = JsonConvert.DeserializeObject<List<string>>(data);
                            if (li_data != null)
                            {
                                List<string> li_data_names = JsonConvert.DeserializeObject<List<string>>(data_names);
                                // Completion images use the same handling; data_names must match
                                // data entry for entry.
                                for (int i = 0; i < li_data.Count; i++)
                                {
                                    //原图的字节流
                                    byte[] bt_o = Convert.FromBase64String(li_data[i]);
                                    //原图
                                    Image fulLImg = GetImageFromBase64(li_data[i]);
                                    //文件名
                                    string fileName_O = Guid.NewGuid().ToString("N") + Path.GetFileName(li_data_names[i]);
                                    string fileName_M = fileName_O;
                                    //中图，固定为800*800
                                    Image midImg = GetImageFromBase64(CutImage(bt_o, 800, 800));
                                    string fileName_m = "M" + fileName_O;

                                    //存储在PDA服务器磁盘上的路径
                                    string FilePath_O = "~/upload/img_o/"; //原图路径
                                    string FilePath_M = "~/upload/img_m/"; //中图路径
                                    //录入的网络路径
                                    string NetPath_O_IN = rootPath_N + "img_o/" + fileName_M;
                                    string NetPath_M_IN = rootPath_N + "img_m/" + fileName_m;

                                    //录入真实物理路径
                                    string RealPath_O_IN = FilePath_O + fileName_M;
                                    string RealPath_M_IN = FilePath_M + fileName_m;
                                    string RealPath_O = Server.MapPath(RealPath_O_IN);
                                    string RealPath_M = Server.MapPath(RealPath_M_IN);

                                    //判断路径是否存在，不存在则新建
                                    if (!Directory.Exists(Server.MapPath(FilePath_O)))
                                    {
                                        Directory.CreateDirectory(Server.MapPath(FilePath_O));
                                    }
                                    if (!Directory.Exists(Server.MapPath(FilePath_M)))
                                    {
                                        Directory.CreateDirectory(Server.MapPath(FilePath_M));
                                    }
                                    fulLImg.Save(RealPath_O); //先保存原图
                                    midImg.Save(RealPath_M); //再保存中图
                                    //记录上传信息
                                    sql = string.Format("insert into sys_UpLoadFile(warehousecode,ordercode,FilePath_O,FilePath_M,FilePath_Real_O,FilePath_Real_M,FileNames,UpLoadMan,UpLoadDate,UpLoadTime,UpWaveNo) values ('{0}', '{1}', '{2}', '{3}','{4}','{5}','{6}','{7}',dbo.getdatetime('date'),dbo.getdatetime('time'),'{8}')",
                                        EscapeSqlLiteral(warehousecode),
                                        EscapeSqlLiteral(ordercode),
                                        EscapeSqlLiteral(NetPath_O_IN),
                                        EscapeSqlLiteral(NetPath_M_IN),
                                        EscapeSqlLiteral(RealPath_O),
                                        EscapeSqlLiteral(RealPath_M),
                                        EscapeSqlLiteral(li_data_names[i]),
                                        EscapeSqlLiteral(userID),
                                        "1"
                                        );
                                    // These rows share the application's order number and carry
                                    // UpWaveNo "1".
                                    working.commandText = sql;
                                    working.ExecuteScalar();
                                }
                            }

                            #endregion

                            // The order close, the stock change and the image records commit
                            // together.
                            working.Commit();
                        }
                        catch (Exception ex)
                        {
                            // Rollback restores the open order and the source stock row, so the
                            // same inspection can be submitted again.
                            working.Rollback();
                            conn.Close();
                            HzTemplet h = new HzTemplet();
                            strResult[0] = "-1";
                            strResult[1] = "提交失败";
                            string Msg = "等级转换提交失败，抛出异常";
                            InLog(Msg, h.getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message + " \r\n sql语句:" + sql, userID, DBNo);
                            return strResult;
                        }
                    }
                }
            }
            // Reached only after a successful commit.
            strResult[0] = "0";
            strResult[1] = "操作成功";
            return strResult;

       }

    }
}
