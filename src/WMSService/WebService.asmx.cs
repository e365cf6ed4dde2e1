/*
 * Handles ASMX web service calls for a warehouse system: deleting scanned but unconfirmed transfer
 * details, reading remaining transfer quantities, starting installed-part picking, serving
 * pallet-pattern pictures, and the merged-return receipt flow. Most methods build SQL text by
 * concatenation, escaping caller values with SqlValue, and read results through _QueryData. That
 * helper's row 0 is a status row: "0" means data rows follow from row 1, "1" means no rows, and
 * anything else means failure with the message in [0,1]. Answers are string arrays whose element 0
 * is "0" for success, "1" for a refusal the user can act on, or "-1" for a failure, which is also
 * written through InLog. In the return flow, GetTHUnionInfo or CheckZZCX_Union_TH registers a
 * wave's orders in WH_MERGEBILL under the wave number as merge code, and the later methods look up
 * by that same code.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RF.ReceiptStorage;



namespace WMSService
{
    /// <summary>
    /// WmsImpl 的摘要说明
    /// </summary>
    public partial class WmsImpl : System.Web.Services.WebService
    {
        /// <summary>
        /// 转义SQL字符串常量中的单引号
        /// </summary>
        private static string SqlValue(string value)
        {
            // Doubles every single quote so the value can sit inside a quoted SQL literal, e.g.
            // O'Neil becomes O''Neil. Null comes back as null, which C# string concatenation then
            // turns into an empty literal ''.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 根据存储单元获取库存量--需转换
        /// </summary>

        [WebMethod]
        public string[][] GetKyNum_erpwarehouseid(string warehouseCode, string storageCode, string invCode, string produceDate, string expiryDate, string produceNum, string erp_warehouseid, string DBNo)
        {
            // A new StockFunction is created per call, so no state is carried between requests;
            // all arguments are passed through unchanged.
            global::RF.ReceiptStorage.StockFunction sfun = new global::RF.ReceiptStorage.StockFunction();
            // The result from StockFunction is converted to a jagged array by StringArrayToArray
            // and returned without further checks.
            return StringArrayToArray(sfun.GetKyNum_erpwarehouseid(warehouseCode, storageCode, invCode, produceDate, expiryDate, produceNum, erp_warehouseid, DBNo));
        }
        /// <summary>
        /// 删除已扫未确认的调拨明细 FID为合单时要删除的调拨单信息 ID为单个调拨单
        /// </summary>
        /// <param name="warehousecode">仓库编码</param>
        /// <param name="ordercode">调拨单号</param>
        /// <param name="ID">调拨单明细ID</param>
        /// <param name="FID">合单时的调拨单信息FID</param>
        /// <param name="userID">操作员账号</param>
        /// <param name="DBNo">库号</param>
        /// <returns>0： 删除成功</returns>
        [WebMethod]
        public string[] Delete_Detail_Trans_BriviDor(string warehousecode, string ordercode, string ID, string FID, string userID, string DBNo)
        {
            string[] strReturn = new string[2];
            string strSQL = string.Empty;


            // Reads the transfer header first, because only a header in a deletable status may
            // lose its scanned lines. dbo.getdefaultdesc supplies the readable status text used in
            // the refusal message.
            strSQL = "select status,dbo.getdefaultdesc(status,'00000074','zh_cn') from so_transowner_h where ordercode='" + SqlValue(ordercode) + "'";
            string[,] array2Return = _QueryData(strSQL, DBNo);
            if (array2Return[0, 0] == "0")
            {
                // Only header status "1" lets deletion continue; any other status, e.g. "2",
                // returns code "1" together with that status's description.
                if (array2Return[1, 0] != "1")
                {
                    strReturn[0] = "1";
                    strReturn[1] = "该调拨单状态为【" + array2Return[1, 1] + "】,不能删除";
                    return strReturn;
                }
            }
            else if (array2Return[0, 0] == "1")
            {
                strReturn[0] = "1";
                strReturn[1] = "调拨单" + ordercode + "不存在，请检查";
                return strReturn;
            }
            else
            {
                strReturn[0] = "-1";
                strReturn[1] = "删除失败";
                // On a query failure the caller gets "-1" and the details go to InLog. If logging
                // itself fails, both the original error and the logging error are appended to the
                // message returned to the caller.
                string[] strInLog = InLog("库间调拨，删除已扫描未确认明细，检测调拨单状态失败", "FID:" + ID + "查询失败；" + array2Return[0, 1] + " sql语句:" + strSQL, userID, DBNo);
                if (strInLog[0] != "0")
                {
                    strReturn[0] = "-1";
                    strReturn[1] = strReturn[1] + "  记录系统错误信息失败,本次错误信息为:" + array2Return[0, 1] + " 记录错误信息失败的错误为:" + strInLog[1];
                }

                return strReturn;
            }

            List<string> sqlList = new List<string>();
            string debugSQL = "";


            // ID takes precedence: when ID is non-empty, FID is ignored. When both are empty, no
            // statement is queued and the outcome rests entirely on ExecSQLS being called with an
            // empty batch.
            if (ID != String.Empty)//单条，判断调拨单明细是否存在
            {
                // Confirms that the detail line belongs to this transfer order before any
                // quantities are released.
                strSQL = "select id from so_transowner_b where id='" + SqlValue(ID) + "' and ordercode='" + SqlValue(ordercode) + "'";
                array2Return = _QueryData(strSQL, DBNo);
                if (array2Return[0, 0] == "0")//调拨单明细存在
                {
                    // Scanned quantities are summed per stock record, so each stock row's tasknum
                    // is released once. For example, scans of 3 on stock 15 and 2 on stock 22 give
                    // two rows: (15,3) and (22,2).
                    strSQL = "select Stockid,isnull(sum(num),0) from wh_transowner_detail where id='" + SqlValue(ID) + "' and ordercode='" + SqlValue(ordercode) + "' group by ordercode,id,StockID";
                    string[,] delinfo = _QueryData(strSQL, DBNo);
                    if (delinfo[0, 0] == "0")
                    {
                        // The loop starts at 1 to skip the status row. For each stock group, two
                        // statements are queued: tasknum is reduced on that stock and realnum on
                        // the order line. Using the example above, the order line drops by 3+2=5
                        // in total, which equals the whole scanned quantity.
                        for (int i = 1; i < delinfo.GetLongLength(0); i++)
                        {
                            strSQL = "update wh_stock set tasknum=tasknum-" + delinfo[i, 1] + " where id=" + delinfo[i, 0];
                            sqlList.Add(strSQL);

                            // debugSQL only collects the statement text for the failure log; it is
                            // never executed.
                            debugSQL = debugSQL + strSQL + ";";

                            strSQL = "update so_transowner_b set realnum=realnum-" + delinfo[i, 1] + " where id='" + SqlValue(ID) + "'";
                            sqlList.Add(strSQL);
                            debugSQL = debugSQL + strSQL + ";";
                        }
                    }
                    else if (delinfo[0, 0] == "1")
                    {
                        strReturn[0] = "1";
                        strReturn[1] = "未查询到相应的库间调拨明细";
                        return strReturn;
                    }
                    else
                    {
                        strReturn[0] = "-1";
                        strReturn[1] = "查询已扫描调拨明细失败";
                        string[] strInLog = InLog("库间调拨，查询已扫描未确认明细失败", "so_transowner_b.ID" + ID + "查询失败；" + delinfo[0, 1] + " sql语句:" + strSQL, userID, DBNo);
                        if (strInLog[0] != "0")
                        {
                            strReturn[0] = "-1";
                            strReturn[1] = strReturn[1] + "  记录系统错误信息失败,本次错误信息为:" + delinfo[0, 1] + " 记录错误信息失败的错误为:" + strInLog[1];
                        }

                        return strReturn;
                    }

                    // The delete is queued after the updates. The amounts were already read into
                    // delinfo, so the order within the batch does not change the quantities
                    // subtracted.
                    strSQL = "delete from wh_transowner_detail where id='" + SqlValue(ID) + "'";
                    sqlList.Add(strSQL);
                    debugSQL = debugSQL + strSQL + ";";


                }
                else if (array2Return[0, 0] == "1")//调拨单明细没找到
                {
                    strReturn[0] = "1";
                    strReturn[1] = "未找到需要删除的调拨明细，请刷新页面后重试";
                    return strReturn;
                }
                else
                {
                    strReturn[0] = "-1";
                    strReturn[1] = "查询已扫描调拨明细失败";
                    string[] strInLog = InLog("库间调拨，查询已扫描未确认明细失败", "so_transowner_b.ID" + ID + "查询失败；" + array2Return[0, 1] + " sql语句:" + strSQL, userID, DBNo);
                    if (strInLog[0] != "0")
                    {
                        strReturn[0] = "-1";
                        strReturn[1] = strReturn[1] + "  记录系统错误信息失败,本次错误信息为:" + array2Return[0, 1] + " 记录错误信息失败的错误为:" + strInLog[1];
                    }

                    return strReturn;
                }

            }
            else if (FID != String.Empty)//多条 合单
            {
                // In merged mode each detail row carries its own order-line id and stock id. No
                // grouping is done, so two rows on the same stock produce two separate tasknum
                // updates.
                strSQL = "select id,stockid,num from wh_transowner_detail where Fid='" + SqlValue(FID) + "'";
                array2Return = _QueryData(strSQL, DBNo);
                if (array2Return[0, 0] == "0")
                {
                    // In merged mode all detail rows sharing the FID are deleted, and each row's
                    // quantity is subtracted from its order line and stock record.
                    strSQL = "delete from wh_transowner_detail where Fid='" + SqlValue(FID) + "'";
                    sqlList.Add(strSQL);
                    debugSQL = debugSQL + strSQL + ";";

                    for (int i = 1; i < array2Return.GetLongLength(0); i++)
                    {
                        // The detail row's id is used as the so_transowner_b id. This matches
                        // single mode, where a detail's id equals the order line it was scanned
                        // against.
                        strSQL = "update so_transowner_b set realnum=realnum-" + array2Return[i, 2] + " where id=" + array2Return[i, 0];
                        sqlList.Add(strSQL);
                        debugSQL = debugSQL + strSQL + ";";

                        strSQL = "update wh_stock set tasknum=tasknum-" + array2Return[i, 2] + " where id=" + array2Return[i, 1];
                        sqlList.Add(strSQL);
                        debugSQL = debugSQL + strSQL + ";";
                    }

                }
                else if (array2Return[0, 0] == "1")//调拨单明细没找到
                {
                    strReturn[0] = "1";
                    strReturn[1] = "未找到需要删除的调拨明细，请刷新页面后重试";
                    return strReturn;
                }
                else
                {
                    strReturn[0] = "-1";
                    strReturn[1] = "查询已扫描调拨明细失败";
                    string[] strInLog = InLog("库间调拨，查询已扫描未确认明细失败", "FID" + FID + "查询失败；" + array2Return[0, 1] + " sql语句:" + strSQL, userID, DBNo);
                    if (strInLog[0] != "0")
                    {
                        strReturn[0] = "-1";
                        strReturn[1] = strReturn[1] + "  记录系统错误信息失败,本次错误信息为:" + array2Return[0, 1] + " 记录错误信息失败的错误为:" + strInLog[1];
                    }

                    return strReturn;
                }

            }

            // Nothing has been written before this call, so every earlier return leaves the
            // database unchanged. All queued statements go to ExecSQLS in one call.
            string[] erroString = ExecSQLS(sqlList.ToArray(), DBNo);
            if (erroString[0] == "0")
            {
                strReturn[0] = "0";
                strReturn[1] = "删除成功";
            }
            else
            {
                strReturn[0] = "-1";
                strReturn[1] = "删除失败";
                string[] strInLog = InLog("库间调拨，删除已扫描未确认明细失败", "删除失败；" + erroString[1] + " sql语句:" + debugSQL, userID, DBNo);
                if (strInLog[0] != "0")
                {
                    strReturn[0] = "-1";
                    // This message quotes array2Return[0,1] from the earlier lookup, while the
                    // failure text itself comes from erroString[1].
                    strReturn[1] = strReturn[1] + "  记录系统错误信息失败,本次错误信息为:" + array2Return[0, 1] + " 记录错误信息失败的错误为:" + strInLog[1];
                }
            }

            return strReturn;
        }
        /// <summary>
        /// 点标调拨单明细，刷新待调拨数量
        /// </summary>
        [WebMethod]
        public string[] GetTaskNum_Trans(string warehouseCode, string orderCode, string barCode, string id, string userID, string DBNo)
        {
            string[] strReturn = new string[3];

            // Returns the remaining quantity twice, rounded to two decimals: divided by
            // dbo.getpackage(invcode), and in plain units. For example, ordernum 50 and realnum 20
            // with getpackage 12 give tasknumber 2.5 and tasknum 30. Lines that are already
            // complete are excluded by ordernum-realnum>0.
            string sql = "select " +
                        " cast(cast((ordernum - realnum)/dbo.getpackage(invcode) as decimal(15,2)) as float) tasknumber," +
                         "cast(cast(ordernum - realnum as decimal(15,2)) as float) tasknum " +
                         "from so_transowner_b " +
                         "  where " +
                         "  ordercode = '" + SqlValue(orderCode) + "' and invcode = '" + SqlValue(barCode) + "' and ordernum-realnum>0 " +
                        "and  id='" + SqlValue(id) + "'";

            // Only the first result row is read; the filter on id normally limits the result to
            // one line.
            string[,] returnData = _QueryData(sql, DBNo);

            // For status "1" the message handed back is whatever the query helper placed in [0,1],
            // not a text chosen here.
            if (returnData[0, 0] == "1")
            {
                strReturn[0] = "1";
                strReturn[1] = returnData[0, 1];
                return strReturn;
            }
            else if (returnData[0, 0] == "0")
            {
                strReturn[0] = "0";
                strReturn[1] = returnData[1, 0];
                strReturn[2] = returnData[1, 1];
            }
            else
            {
                strReturn[0] = "-1";
                strReturn[1] = "查询待调拨任务数量失败";
                // Unlike the delete method, this method ignores InLog's own result, so a logging
                // failure does not change the answer.
                InLog("刷新待调拨任务数量失败", returnData[0, 1] + "sql语句:" + sql, userID, DBNo);
                return strReturn;
            }
            return strReturn;
        }
        #region 安装件生成析架分拣任务
        /// <summary>
        /// These three wrappers expose installed-part analysis, pick-task creation and pick start.
        /// The caller supplies only the warehouse, operator and DBNo; every other argument is
        /// fixed, including "2", "N" and "zh_cn".
        /// </summary>
        [WebMethod]
        public string[] Hz_Analysis(string warehouseCode, string operatorCode, string DBNo)
        {
            return Create_OrderPool(warehouseCode, "", "", "", "", "", "", "", "", "", "", "2", "", "0", "N", DBNo, "zh_cn", operatorCode, "");
        }

        [WebMethod]
        public string[] Hz_CreatePickTask(string warehouseCode, string operatorCode, string DBNo)
        {
            return Create_PickTaskNew(warehouseCode, "", "", "", "", "", "", "", "", "", "", "2", "", "", "N", DBNo, "zh_cn", operatorCode, "0");
        }

        [WebMethod]
        public string[] Hz_StartPickTask(string warehouseCode, string operatorCode, string DBNo)
        {
            // The constants 20 and 0 are passed as fixed values, so every caller starts picking
            // with the same settings.
            return Start_PickTask(warehouseCode, "", "", "2", "", 20, operatorCode, "", "", Convert.ToInt32(0), DBNo, "zh_cn");
        }

        #endregion
        public string[] CheckPicture_Local(string warehouseCode, string invcode, string userID, string DBNo)
        {
            string[] strReturn = new string[2];
            List<Dictionary<string, Object>> data = new List<Dictionary<string, Object>>();
            string sql = string.Empty;
            string Ti = string.Empty;
            string Hi = string.Empty;
            // Ti and Hi are cast to float in SQL, so the caller receives their numeric text. Only
            // the first matching row is used.
            sql = "select cast(Ti as float),cast(Hi as float) from bd_inventoryinfo_zp where invcode='" + SqlValue(invcode) + "' and warehousecode='" + SqlValue(warehouseCode) + "'";
            string[,] ide01 = _QueryData(sql, DBNo);
            if (ide01[0, 0] == "0")
            {
                Ti = ide01[1, 0];
                Hi = ide01[1, 1];
            }
            else if (ide01[0, 0] == "1")
            {
                strReturn[0] = "-1";
                strReturn[1] = "未维护码盘规则";
                return strReturn;
            }
            else
            {
                strReturn[0] = "-1";
                strReturn[1] = "获取码盘规则失败";
                InLog("获取码盘规则失败", "错误信息:" + ide01[0, 1] + "\r\nsql语句:" + sql, userID, DBNo);
                return strReturn;
            }
            //获取图片信息
            sql = "select id,FileName_New from sys_UpLoadFile where ordercode='" + SqlValue(invcode) + "' and warehousecode='" + SqlValue(warehouseCode) + "' order by id";
            ide01 = _QueryData(sql, DBNo);
            if (ide01[0, 0] == "0")
            {
                // Sizing: N pictures give N+1 rows including the status row, so the array holds
                // N+3 slots. Index 0 holds the code, indexes 1 and 2 hold Ti and Hi, and picture
                // rows 1..N land at indexes 3..N+2.
                strReturn = new string[ide01.GetLength(0) + 2];
                strReturn[0] = "0";
                strReturn[1] = Ti;
                strReturn[2] = Hi;
                for (int i = 1; i < ide01.GetLength(0); i++)
                {
                    strReturn[i + 2] = ide01[i, 0] + "@$@" + ide01[i, 1];
                }
            }
            else if (ide01[0, 0] == "1")
            {
                // No pictures is still a success: the answer is just the code, Ti and Hi.
                strReturn = new string[3];
                strReturn[0] = "0";
                strReturn[1] = Ti;
                strReturn[2] = Hi;
            }
            else if (ide01[0, 0] == "-1")
            {
                InLog("读取码盘规则图片", "错误信息:" + ide01[0, 1] + "\r\nsql语句:" + sql, userID, DBNo);
                strReturn[0] = "-1";
                strReturn[1] = "获取码盘规则失败";
                return strReturn;
            }
            return strReturn;

        }
        /// <summary>
        /// 下载码盘规则图片
        /// </summary>
        /// <param name="warehouseCode">仓库</param>
        /// <param name="IDs">安卓已有ID</param>
        /// <param name="invcode">商品编码</param>
        /// <param name="userID">用户名</param>
        /// <param name="DBNo">库号</param>
        public string[] DownPicture_MP(string warehouseCode, string IDs, string invcode, string userID, string DBNo)
        {
            string[] strReturn = new string[2];
            List<Dictionary<string, Object>> data = new List<Dictionary<string, Object>>();
            string sql = string.Empty;
            List<string> listID = null;
            // IDs is expected to end with a separator, e.g. "3,7,". The last character is dropped
            // before splitting, which gives ["3","7"]. An empty IDs leaves listID null, so every
            // picture is sent.
            if (IDs != string.Empty)
            {
                listID = new List<string>(IDs.Substring(0, IDs.Length - 1).Split(','));
            }
            sql = "select FilePath_Real_O,FileName_New,ID from sys_UpLoadFile where  ordercode='" + SqlValue(invcode) + "' and warehousecode='" + SqlValue(warehouseCode) + "' order by id";
            string[,] ide01 = _QueryData(sql, DBNo);
            if (ide01[0, 0] == "0")
            {
                // The array length equals the row count including the status row, so answer index
                // i lines up with picture row i.
                strReturn = new string[ide01.GetLength(0)];
                strReturn[0] = "0";
                for (int i = 1; i < ide01.GetLength(0); i++)
                {
                    string path = ide01[i, 0];
                    string ID = ide01[i, 2];
                    // When the client already holds a picture, the entry is the literal text "ID"
                    // plus the separator and file name, so no image data is sent for it.
                    if (listID != null && listID.Contains(ID))
                    {
                        strReturn[i] = "ID@$@" + ide01[i, 1];
                    }
                    else
                    {
                        // FilePath_Real_O is read as a path on the server's own file system.
                        if (System.IO.File.Exists(path))
                        {
                            //图片转byte64字符串
                            string[] strEncodePic = ImgToBase64String(path);
                            if (strEncodePic[0] == "0")
                            {
                                strReturn[i] = strEncodePic[1] + "@$@" + ide01[i, 1];
                            }
                            else
                            {
                                InLog("图片转byte64字符串失败", "错误信息:" + strEncodePic[1], userID, DBNo);
                                // On an encoding failure the method returns at once with the
                                // enlarged array. Entries already filled beyond index 1 stay in
                                // it.
                                strReturn[0] = "-1";
                                strReturn[1] = "获取图片失败";
                                return strReturn;
                            }
                        }
                        else
                        {
                            // A missing file becomes an empty entry rather than being skipped, so
                            // later entries keep their positions.
                            strReturn[i] = "";
                        }
                    }
                }
            }
            else if (ide01[0, 0] == "1")
            {
                // No pictures at all returns code "1" with an empty message.
                strReturn[0] = "1";
                strReturn[1] = "";
            }
            else if (ide01[0, 0] == "-1")
            {
                InLog("读取码盘规则图片", "错误信息:" + ide01[0, 1] + "\r\nsql语句:" + sql, userID, DBNo);
                strReturn[0] = "-1";
                strReturn[1] = "获取码盘规则失败";
                return strReturn;
            }
            return strReturn;
        }

        /// <summary>
        /// 获取波次工厂加电池柜订单信息，错误也用int1
        /// </summary>
        /// <param name="tmswaveno">发运波次</param>
        public string[] GetTHUnionInfo(string tmswaveno, string userID, string DBNo)
        {
            string[] strReturn = new string[4];
            string sql = string.Empty;
            string strCarCode = string.Empty;
            string strDriver = string.Empty;
            string strownerCode = string.Empty;
            //查询该波次号下的订单车牌号信息
            sql = "select distinct carcode,driver,ownercode from po_order_h where tmswaveno='" + SqlValue(tmswaveno) + "' and orderstatus='1'";
            string[,] arrRe = _QueryData(sql, DBNo);
            if (arrRe[0, 0] == "0")
            {
                strCarCode = arrRe[1, 0];
                strDriver = arrRe[1, 1];
                strownerCode = arrRe[1, 2];
            }
            else if (arrRe[0, 0] == "1")
            {
                strReturn[0] = "1";
                strReturn[1] = "该波次没有待收货的订单";
                return strReturn;
            }
            else
            {
                strReturn[0] = "-1";
                strReturn[1] = "获取待收货订单失败";
                InLog("合单退货查询待收货订单信息失败", "错误信息:" + arrRe[0, 1] + "\r\nsql语句:" + sql, userID, DBNo);
                return strReturn;
            }
            //写入合单表
            sql = "insert into wh_mergebill (mergecode,ordercode,warehousecode,ordertype,operatorcode) " +
                                                    "select tmswaveno,ordercode,warehousecode,ordertype,'" + SqlValue(userID) + "' from po_order_h  where tmswaveno='" + SqlValue(tmswaveno) + "' and orderstatus='1' " +
                                                    "and not exists(select ordercode from wh_mergebill where ordercode=po_order_h.ordercode)";
            string[] strerr = ExecSQL(sql, DBNo);
            if (strerr[0] == "0")
            {
                strReturn[0] = "0";
                strReturn[1] = strCarCode;
                strReturn[2] = strDriver;
                strReturn[3] = strownerCode;
            }
            else
            {
                strReturn[0] = "-1";
                strReturn[1] = "获取待收货订单失败";
                InLog("合单退货，写入合单表失败", "错误信息:" + strerr[1] + "\r\nsql语句：" + sql, userID, DBNo);
                return strReturn;
            }
            return strReturn;
        }

        /// <summary>
        /// 合单退货，收货，返回赋值仓库
        /// </summary>
        /// <param name="warehouseCode">仓库编码</param>
        /// <param name="mergecode">合单编码</param>
        /// <param name="userID">用户账号</param>
        /// <param name="DBNo">库号</param>
        [WebMethod]
        public string[][] getErpStore_TH(string warehouseCode, string mergecode, string userID, string DBNo)
        {
            string[][] returnData = new string[][] { new string[2] };
            string strSQL = string.Empty;
            string strownerCode = string.Empty;
            //获取合单下订单的货主
            strSQL = "select top 1 ownercode from po_order_h where tmswaveno='" + SqlValue(mergecode) + "'";
            string[,] arrReturn = _QueryData(strSQL, DBNo);
            if (arrReturn[0, 0] == "0")
            {
                strownerCode = arrReturn[1, 0];
            }
            else if (arrReturn[0, 0] == "1")
            {
                returnData[0][0] = "1";
                returnData[0][1] = "未查询到订单货主";
                return returnData;
            }
            else
            {
                returnData[0][0] = "-1";
                returnData[0][1] = "获取退货仓库失败";
                InLog("获取退货ERP仓库失败", "错误信息:" + arrReturn[0, 1] + "\r\nsql语句:" + strSQL, userID, DBNo);
                return returnData;
            }
            // Lists the return-enabled ERP warehouses (IsTH='Y') mapped to this warehouse and
            // owner. erp_warehouseid is selected twice, so columns 1 and 2 carry the same value,
            // and column 0 is the name from dbo.GetERPStoreName_f.
            strSQL = "select distinct dbo.GetERPStoreName_f(erp_Corp,erp_warehouseid),erp_warehouseid,erp_warehouseid from BD_ERPSTORETOAREA where warehousecode = '" + SqlValue(warehouseCode) + "'  and erp_corp = '" + SqlValue(strownerCode) + "' and erp_warehouseid in (select erp_warehouseid from bd_erpstoreinfo where IsTH='Y')";

            // QueryData's result is returned as it is, so error and empty cases reach the caller
            // in whatever shape QueryData produces.
            returnData = QueryData(strSQL, DBNo);
            return returnData;
        }

        /// <summary>
        /// 验证退货商品是否维护物流属性
        /// </summary>
        [WebMethod]
        public string[] Receipt_TH_Union_CheckInvcode(string warehousecode, string mergecode, string invcode, string userID, string DBNo)
        {
            string[] strReturn = new string[2];
            string strSQL = string.Empty;
            // isnull(warehousecode,'') lets an empty warehousecode argument match property rows
            // whose warehousecode is NULL. A status of "0", or any value other than "1" or "-1",
            // passes this check.
            strSQL = "select id from bd_inventory_property where invcode='" + SqlValue(invcode) + "' and isnull(warehousecode,'')='" + SqlValue(warehousecode) + "'";
            string[,] arrReturn = _QueryData(strSQL, DBNo);
            if (arrReturn[0, 0] == "1")
            {
                strReturn[0] = "1";
                strReturn[1] = "该商品未维护物流属性，请维护完成后重试";
                return strReturn;
            }
            else if (arrReturn[0, 0] == "-1")
            {
                strReturn[0] = "-1";
                strReturn[1] = "检测商品是否维护物流属性失败";
                InLog("检测商品是否维护物流属性失败", "错误信息:" + arrReturn[0, 1] + "\r\nsql语句:" + strSQL, userID, DBNo);
                return strReturn;
            }
            //检测商品是否已维护主档信息
            strSQL = "select top 1 invcode from bd_inventoryinfo where invcode='" + SqlValue(invcode) + "'";
            arrReturn = _QueryData(strSQL, DBNo);
            if (arrReturn[0, 0] == "1")
            {
                strReturn[0] = "1";
                strReturn[1] = "该商品未维护主档信息，请维护完成后重试";
                return strReturn;
            }
            else if (arrReturn[0, 0] == "-1")
            {
                strReturn[0] = "-1";
                strReturn[1] = "检测商品是否维护主档信息失败";
                InLog("检测商品是否维护主档信息失败", "错误信息:" + arrReturn[0, 1] + "\r\nsql语句:" + strSQL, userID, DBNo);
                return strReturn;
            }
            //检测商品是否已经收货完成
            strSQL = "select b.invcode "
                        + "  from  PO_ORDER_H a "
                        + "  , PO_ORDER_B b "
                        + "Where "
                        + "  a.ordercode = b.ordercode "
                        + " and a.tmswaveno='" + SqlValue(mergecode) + "' "
                        + "  and a.warehousecode = '" + SqlValue(warehousecode) + "' "
                        + "  and a.qhstatus='4' " + "and b.ordernum>0 "
                        + "  and b.invcode='" + SqlValue(invcode) + "' "
                        + "  and a.ordercode in (select ordercode from WH_MERGEBILL Where warehousecode = '" + SqlValue(warehousecode) + "' and mergecode = '" + SqlValue(mergecode) + "') "
                        + "  Group by b.invcode having sum(b.ordernum-isnull(b.storenum,0))>(select isnull(SUM(num),0) from  wh_receipt where invcode=b.invcode and mergecode='" + SqlValue(mergecode) + "' and status<>'2') ";
            arrReturn = _QueryData(strSQL, DBNo);
            if (arrReturn[0, 0] == "0")
            {
                strReturn[0] = "0";
                strReturn[1] = "";
            }
            else if (arrReturn[0, 0] == "1")
            {
                strReturn[0] = "1";
                strReturn[1] = "该商品已经收货完成，请更换商品";
                return strReturn;
            }
            else
            {
                strReturn[0] = "-1";
                strReturn[1] = "检测商品收货状态失败！请重试！";
                InLog("检测商品收货状态失败", "错误信息:" + arrReturn[0, 1] + "\r\nsql语句:" + strSQL, userID, DBNo);
                return strReturn;
            }
            return strReturn;
        }

        /// <summary>
        /// 获取工厂退货商品信息
        /// </summary>
        public string[] GetOrderInvInfo_TH_Union(string warehouseCode, string mergeCode, string invCode, string DBNo)
        {
            string[] strReturn = new string[2];
            List<Dictionary<string, Object>> data = new List<Dictionary<string, Object>>();

            // receiptnum adds quantities from both WH_RECEIPT and WH_RECEIPT_backup for this
            // merge. overchargenum depends on isovercharge: '0' gives 0, '1' gives a percentage of
            // ordernum, and '2' gives the fixed value. For example, ordernum 200 with
            // overchargenum 5 under '1' yields 10.
            string strSQL = " select b.invcode,dbo.getinvname(b.invcode) AS invname,c.unitcode,b.invspec,producenum,expirydate,producedate,isreceiptrate,cast(receiptrate as float) as receiptrate "
            + " ,isbackrate,cast(backrate as float) as backrate,d.qualitydaynum,cast(sum (ordernum) as float) ordernum, "
            + "((select cast(isnull(sum(num),0) as float) from WH_RECEIPT Where warehousecode = a.warehouseCode and mergecode = '" + SqlValue(mergeCode) + "' and invcode = b.invcode )+"
            + "(select cast(isnull(sum(num),0) as float) from WH_RECEIPT_backup Where warehousecode = a.warehouseCode and mergecode = '" + SqlValue(mergeCode) + "' and invcode = b.invcode )) receiptnum, case when isovercharge = '0' then 0 when isovercharge = '1' then " 
            + " cast(isnull(sum(ordernum),0) * overchargenum / 100 as float)  when  isovercharge = '2' then overchargenum else 0 end overchargenum, ctrstatus,ispiece,dbo.getunitname(c.unitcode) AS unitname,isnull(minproducedate,'') AS minproducedate,dbo.Getlogiclass(b.invcode) AS logiclass"
            + " ,dbo.GetInvReceipt(b.invcode) AS rerate,samplestatus,isnull(d.isUniqueCode,'N') AS isUniqueCode,isnull(d.invtype,'0') AS InvType,isnull(b.BomCode_B,'') AS BomCode,dbo.GetInvZpNum(b.invcode) zpnum,d.ctrdate," 
            + " d.IsProducenum_In,d.Isproducenum_Pro,d.Isproducenum_supplier,isnull(b.producenum_in,'') producenum_in,isnull(b.producenum_pro,'') producenum_pro,isnull(b.producenum_supplier,'') producenum_supplier"
            + " from PO_ORDER_H a,PO_ORDER_B b,BD_INVENTORYINFO c,BD_INVENTORY_PROPERTY d "
            + " where a.ordercode = b.ordercode and b.invcode = c.invcode  and b.invcode = d.invcode and a.warehousecode = d.warehousecode and b.invcode = '" + SqlValue(invCode) + "' and a.warehousecode = '" + SqlValue(warehouseCode) + "'" +
            " and a.ordercode in (select ordercode from WH_MERGEBILL  Where mergecode ='" + SqlValue(mergeCode) + "')";
            // Grouping includes batch, dates and several per-line fields, so one item code can
            // come back as several rows. For example, two production batches give two rows.
            strSQL += " group by a.warehousecode,b.invcode,c.unitcode,b.invspec,producenum,b.expirydate,b.producedate,receiptrate,d.qualitydaynum,overchargenum,isovercharge,ctrstatus,ispiece,isreceiptrate,isnull(minproducedate,''),isbackrate,backrate,samplestatus,isnull(d.isUniqueCode,'N'),isnull(d.invtype,'0'),isnull(b.BomCode_B,''),d.ctrdate,d.IsProducenum_In,d.Isproducenum_Pro,d.Isproducenum_supplier,b.producenum_in,b.producenum_pro,b.producenum_supplier";

            data = QueryDataList(strSQL, DBNo);
            // The list from QueryDataList always begins with a status dictionary. A count of 1
            // means no data rows, either empty or failed, so errNo and errMsg are copied from that
            // single dictionary.
            if (data.Count == 1)
            {
                strReturn[0] = pf.GetDictionaryValue(data[0], "errNo");
                strReturn[1] = pf.GetDictionaryValue(data[0], "errMsg");
                return strReturn;
            }
            else
            {
                //data数据中，第0个字典为错误信息字典
                data.RemoveAt(0);
                strReturn[0] = "0";
                // Only the data dictionaries are serialised, with column names as keys, and the
                // JSON text is returned as element 1.
                strReturn[1] = JsonConvert.SerializeObject(data);
                return strReturn;
            }
        }
        /// <summary>
        /// 合单退货，创建收货任务
        /// </summary>
        /// <param name="mergeCode">合单</param>
        public string[] CommitReceipt_TH_Union(string warehouseCode, string storageCode, string receiptType, string mergeCode,
            string invCode, string orderType, string cl057, string num, string customerCode, string orderNum, string erp_Corp,
            string erp_warehouseId, string barCode, string operatorCode, string package, string qualityDayNum, string DBNo, string Language)
        {
            // Receipt creation is delegated in full to ReceiptFunction; a new instance is created
            // per call and all arguments pass through unchanged.
            global::RF.ReceiptStorage.ReceiptFunction rfFun = new global::RF.ReceiptStorage.ReceiptFunction();
            return rfFun.CommitReceipt_TH_Union(warehouseCode, storageCode, receiptType, mergeCode, invCode, orderType,
                cl057, num, customerCode, orderNum, erp_Corp, erp_warehouseId, barCode, operatorCode, package, qualityDayNum, DBNo, Language);
        }

        /// <summary>
        /// 合单退货确认收货
        /// </summary>
        public string[] ConfirmReceiptTask_THUnion(string warehouseCode, string mergeCode, string operatorCode, string DBNo)
        {
            // Confirmation is likewise delegated to a fresh ReceiptFunction.
            global::RF.ReceiptStorage.ReceiptFunction rfFun = new global::RF.ReceiptStorage.ReceiptFunction();
            return rfFun.ConfirmReceiptTask_THUnion(warehouseCode, mergeCode, operatorCode, DBNo);
        }

        /// <summary>
        /// 判断组拆任务，合单退货
        /// </summary>
        public string[] CheckZZCX_Union_TH(string tmswaveno, string warehousecode, string userID, string DBNo)
        {
            string[] strReturn = new string[2];
            string strSQL = string.Empty;
            string strTMSwaveno = string.Empty;
            // dbo.getIsZZCX is evaluated per order on the wave. Only orders for which it returns
            // "Y" are collected for the outbound check.
            strSQL = "select   dbo.getIsZZCX(ordertype,billtype),ordercode from po_order_h where tmswaveno='" + SqlValue(tmswaveno) + "'";
            string[,] arrRe = _QueryData(strSQL, DBNo);
            if (arrRe[0, 0] == "0")
            {
                for (int i = 1; i < arrRe.GetLongLength(0); i++)
                {
                    if (arrRe[i, 0] == "Y")
                    {
                        // Builds a comma-terminated list, e.g. "A,B,".
                        strTMSwaveno += arrRe[i, 1] + ",";
                    }
                }
                if (strTMSwaveno != string.Empty)
                {
                    // The trailing comma is cut, quotes are escaped, and each comma becomes ',' to
                    // form an IN list. For example, "A,B," becomes ('A','B'). The outbound orders
                    // with these codes must all be in ustatus '3' or '4'.
                    strSQL = "select ordercode from so_order_h where ordercode in ('" + SqlValue(strTMSwaveno.Substring(0, strTMSwaveno.Length - 1)).Replace(",", "','") + "') and ustatus not in ('3','4')";
                    string[,] arrRe2 = _QueryData(strSQL, DBNo);
                    if (arrRe2[0, 0] == "0")
                    {
                        // Any outbound order still open blocks the receipt for the whole wave.
                        strReturn[0] = "1";
                        strReturn[1] = "该单据对应的出库单尚未出库完成，不能收货";
                        return strReturn;
                    }
                    else if (arrRe2[0, 0] == "1")
                    {
                        // All matching outbound orders are complete, so the wave number is
                        // returned for use as the merge code. No WH_MERGEBILL rows are written on
                        // this path.
                        strReturn[0] = "0";
                        strReturn[1] = tmswaveno;
                    }
                    else if (arrRe2[0, 0] == "-1")
                    {
                        strReturn[0] = "-1";
                        strReturn[1] = "查询入库对应的出库单据失败";
                        InLog("查询组装拆卸入库波次" + tmswaveno + "对应的出库订单状态失败", "错误信息:" + arrRe2[0, 1] + "\r\nsql语句:" + strSQL, userID, DBNo);
                        return strReturn;
                    }
                }
                else
                {
                    //如果在不是组拆则发现该订单在WH_MERGEBILL中对应的订单不一致应该删除掉对应的合单数据,否则写入WH_MERGEBILL可以会报错,同级语句不能在操作重复订单

                    List<string> sqlList = new List<string>();

                    // Finds orders on this wave that are already registered under a different
                    // merge code.
                    strSQL = "select mergecode from WH_MERGEBILL where ordercode in (select ordercode from PO_ORDER_H a where tmswaveno ='" + SqlValue(tmswaveno) + "') and mergecode<>'" + SqlValue(tmswaveno) + "'";
                    string[,] arrMergecode = _QueryData(strSQL, DBNo);
                    if (arrMergecode[0, 0] == "0")//cc0可以删除对应合单号的合单单据
                    {
                        string cc = string.Empty;
                        for (int i = 1; i < arrMergecode.GetLongLength(0); i++)
                        {
                            cc += arrMergecode[i, 0] + ",";
                        }
                        // If any receipt exists under those other merge codes, the orders cannot
                        // be moved, and the user is sent to an administrator.
                        strSQL = "select id from wh_receipt where mergecode  in ('" + SqlValue(cc.TrimEnd(',')).Replace(",", "','") + "')";
                        arrMergecode = _QueryData(strSQL, DBNo);
                        if (arrMergecode[0, 0] == "0")
                        {
                            strReturn[0] = "1";
                            strReturn[1] = "当前退货波次中包含有其他已收货波次中的订单，请联系系统管理员";
                            return strReturn;
                        }
                        else if (arrMergecode[0, 0] == "1")
                        {
                            // Queued before the insert, so the same batch first frees the stale
                            // registrations. The NOT EXISTS clause below then lets those orders be
                            // registered under this wave.
                            strSQL = "delete from  WH_MERGEBILL where ordercode in (select ordercode from PO_ORDER_H a where tmswaveno ='" + SqlValue(tmswaveno) + "') and mergecode<>'" + SqlValue(tmswaveno) + "'";
                            sqlList.Add(strSQL);
                        }
                        else
                        {
                            strReturn[0] = "-1";
                            strReturn[1] = "操作失败";
                            InLog("检测是否存在已有收货记录且收货合单号与当前合单号不一致的订单失败", "错误信息:" + arrMergecode[0, 1] + "\r\nsql语句:" + strSQL, userID, DBNo);
                            return strReturn;
                        }

                    }
                    else if (arrMergecode[0, 0] == "-1")//err1查询合单号失败
                    {
                        strReturn[0] = "-1";
                        strReturn[1] = "操作失败";
                        InLog("检测是否存在合单号与当前发运波次不一致的订单失败", "错误信息:" + arrMergecode[0, 1] + "\r\nsql语句:" + strSQL, userID, DBNo);
                        return strReturn;
                    }

                    //如果发运波次与先前保存合单数据不一致时删除先前保存的数据
                    //不是工厂退货不需要写入SO_ORDER_H的ordercode字段，保存发运波次
                    strSQL = " insert into WH_MERGEBILL(mergecode,ordercode,warehousecode,ordertype,operatorcode) "
                             + " select '" + SqlValue(tmswaveno) + "',ordercode,warehousecode,ordertype,'" + SqlValue(userID) + "' from PO_ORDER_H a where tmswaveno ='" + SqlValue(tmswaveno) + "' "
                             + " and not exists (select ordercode from WH_MERGEBILL where ordercode = a.ordercode) and warehousecode='" + SqlValue(warehousecode) + "'";
                    sqlList.Add(strSQL);
                    // Delete and insert go to ExecSQLS in one call. The logged SQL shows only the
                    // insert text, not the delete.
                    string[] strerr = ExecSQLS(sqlList.ToArray(), DBNo);
                    if (strerr[0] == "0")
                    {
                        strReturn[0] = "0";
                        strReturn[1] = tmswaveno;
                    }
                    else if (strerr[0] == "-1")
                    {
                        strReturn[0] = "-1";
                        strReturn[1] = "生成合单信息失败,请重试";
                        InLog("合单退货，生成合单信息失败", strerr[1] + " sql语句:" + strSQL, userID, DBNo);
                        return strReturn;
                    }
                    // An ExecSQLS status other than "0" or "-1" also ends with code "0". In that
                    // case element 1 is not set.
                    strReturn[0] = "0";
                }
            }
            else if (arrRe[0, 0] == "1")
            {
                // No orders were found for the wave, so the order-type check could not be made.
                strReturn[0] = "1";
                strReturn[1] = "波次" + tmswaveno + "的单据类型不存在，请检查";
                return strReturn;
            }
            else
            {
                strReturn[0] = "-1";
                strReturn[1] = "查询订单信息失败";
                InLog("查询波次" + tmswaveno + "的是否组装拆卸标志失败", "错误信息:" + arrRe[0, 1] + "\r\nsql语句:" + strSQL, userID, DBNo);
                return strReturn;
            }
            return strReturn;
        }

    }
}
