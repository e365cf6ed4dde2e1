/*
 * Serves warehouse handheld requests for package units, option lists, scan modes, license flags, a
 * stored file blob, and the open-order stock count workflow. Most methods build T-SQL by joining
 * caller values passed through EscapeSql, run it with QueryData, _QueryData, ExecSQL or ExecSQLS
 * against the account set named by DBNo, and turn the status cell of the first row into a code and
 * message for the client, logging some failures through InLog. The count workflow runs in this
 * order: read the occupied task headers and card details, insert or update count rows, zero out
 * empty locations with CommitZero_Open, then close the batch with ConfirmCheckTaskFinal_Open,
 * which refuses while any row in the batch is still status '0'. Inserts are always checked against
 * stock by CheckInStock first, and updates are checked only when the quantity is positive.
 * QueryDataList_Byte opens the shared con field itself and reads raw ODBC rows instead of using
 * the query helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Xml.Serialization;
using WmsTools;
using System.Data.Odbc;
using Newtonsoft.Json;
using WmsTools.OrderStatus;
using System.Windows.Forms;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System.Data;
using System.Security.Cryptography;
using NPOI.XSSF.UserModel;
using WMSService.Tools;
using RF.ReceiptStorage;

namespace WMSService
{
    public partial class WmsImpl : System.Web.Services.WebService
    {
        /// <summary>
        /// Doubles every single quote so a value can sit inside a quoted SQL literal; for example
        /// A'1 becomes A''1. Null is returned as null, and concatenating null into the SQL yields
        /// an empty literal ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #region 2018/6/19 获取产品包装
        /// <summary>
        /// 获取产品包装
        /// </summary>
        /// <param name="warehousecode">仓库</param>
        /// <param name="userID">当前操作员</param>
        /// <param name="DBNo">账套</param>
        /// <param name="invcode">产品编码</param>
        /// <param name="receipttype">业务类型 0表示出入库扫码 1盘点扫码</param>
        /// <returns></returns>
        public string[][] GetInvPack(string warehousecode, string userID,string DBNo, string invcode, string receipttype)
        {
            string s = string.Empty;
            string sqlLeft = string.Empty;
            string[][] res;
            // For in/out scanning ("0"), only packs at least as large as the main pack are
            // returned. For example, with a main pack of 10 and packs of 1, 10 and 50, the result
            // holds 10 and 50. With receipttype "1" (counting), every pack is returned.
            if (receipttype == "0")
            {
                // If no pack is flagged IsMain='Y', the subquery yields NULL and num>=NULL matches
                // nothing, so the query comes back empty and falls into the "no packaging
                // maintained" branch below.
                sqlLeft = " where num>=(select num from getInvPackList('" + EscapeSql(invcode) + "','" + EscapeSql(warehousecode) + "') where IsMain='Y')";
            }
            s = "select unitname,num,IsMain from getInvPackList('" + EscapeSql(invcode) + "','" + EscapeSql(warehousecode) + "') " + sqlLeft;
            // The code treats row 0 as a status row: "-1" in its first cell means the query
            // failed, "1" means no rows, and data rows start at index 1. The checks below depend
            // on this convention.
            res = QueryData(s, DBNo);
            if (res[0][0] == "-1")
            {
                res[0][0] = "-1";
                res[0][1] = "获取产品包装失败";
                InLog("获取产品【" + invcode + "】的包装失败", res[0][1], userID, DBNo);
                return res;
            }
            // An empty result is reported to the client as "-1" with a message asking for
            // packaging to be maintained, so the client sees it as an error, but no log entry is
            // written.
            if (res[0][0] == "1")
            {
                res[0][0] = "-1";
                res[0][1] = "产品【" + invcode + "】未维护包装，请先维护";
                return res;
            }
            return res;
        }
        #endregion

        #region 2018/6/21 获取产品包装（暂存区盘点使用）
        /// <summary>
        /// 获取产品包装
        /// </summary>
        /// <param name="warehousecode">仓库</param>
        /// <param name="userID">当前操作员</param>
        /// <param name="DBNo">账套</param>
        /// <param name="invcode">产品编码</param>
        /// <param name="receipttype">业务类型 0表示出入库扫码 1盘点扫码</param>
        /// <returns></returns>
        public string[][] GetInvPack_NoStore(string warehousecode, string userID, string DBNo, string invcode, string receipttype)
        {
            string s = string.Empty;
            string sqlLeft = string.Empty;
            string[][] res;
            // Same rules as GetInvPack, but the pack list comes from getInvPackList_NoStore, which
            // takes only the item code and no warehouse, for counting in the staging area.
            if (receipttype == "0")
            {
                sqlLeft = " where num>=(select num from getInvPackList_NoStore('" + EscapeSql(invcode) + "') where IsMain='Y')";
            }
            s = "select unitname,num,IsMain from getInvPackList_NoStore('" + EscapeSql(invcode) + "') " + sqlLeft;
            res = QueryData(s, DBNo);
            if (res[0][0] == "-1")
            {
                res[0][0] = "-1";
                res[0][1] = "获取产品包装失败";
                InLog("获取产品【" + invcode + "】的包装失败", res[0][1], userID, DBNo);
                return res;
            }
            if (res[0][0] == "1")
            {
                res[0][0] = "-1";
                res[0][1] = "产品【" + invcode + "】未维护包装，请先维护";
                return res;
            }
            return res;
        }
        #endregion
        #region 2018-6-28 获取Spinner数据
        /// <summary>
        /// 获取Spinner数据
        /// </summary>
        /// <param name="warehousecode">仓库</param>
        /// <param name="userID">当前操作员</param>
        /// <param name="DBNo">账套</param>
        /// <param name="DefaultID">数据库选项库中的Key</param>
        /// <returns></returns>
        public string[][] GetDefault_Spinner(string warehousecode, string userID, string DBNo, string DefaultID)
        {
            string s = string.Empty;
            // DefaultValue is selected twice, so each row is description, value, value. Rows are
            // sorted by DefaultValue as stored, and the client's spinner reads the columns by
            // position.
            s = "select Defaultdesc,DefaultValue,DefaultValue from sys_default  where defaultid='"+EscapeSql(DefaultID)+"' order by sys_default.DefaultValue";
            string[][] res=QueryData(s, DBNo);
            if (res[0][0] == "-1")
            {
                res[0][0] = "-1";
                res[0][1] = "获取产品包装失败";
                InLog("获取选项【" + DefaultID + "】失败", res[0][1], userID, DBNo);
                return res;
            }
            // Missing option rows are turned into "-1" with a message to contact the
            // administrator, so an empty option list is never passed through as a success.
            if (res[0][0] == "1")
            {
                res[0][0] = "-1";
                res[0][1] = "系统缺失选项信息【" + DefaultID + "】，请联系管理原";
                return res;
            }
            return res;
        }
        #endregion

        #region 2018/8/21 获取扫描模式
        /// <summary>
        /// 获取扫描模式
        /// </summary>
        /// <param name="warehousecode">仓库</param>
        /// <param name="userID">当前操作员</param>
        /// <param name="DBNo">账套</param>
        /// <param name="Operation">0 收货、1 发货 2 客订退货 3 盘点 之前使用  现在改为0~4</param>
        /// <returns></returns>
        public string[][] GetScanType(string warehousecode, string userID, string DBNo, string Operation)
        {
            string s = string.Empty;
            // Joins the scan-type configuration for the given operation to the type master. The
            // columns are name, code, remark and the IsDefault flag, and GetScanType reads them by
            // index below.
            s = "select b.TypeName,b.TypeCode,b.remark,a.IsDefault from bd_ScanType_Config a, bd_ScanType b where a.ScanType=b.TypeCode and a.operation='" + EscapeSql(Operation) + "' order by b.TypeCode";
            string[][] res = QueryData(s, DBNo);
            if (res[0][0] == "-1")
            {
                res[0][0] = "-1";
                res[0][1] = "获取扫描模式失败";
                InLog("获取扫描模式失败", res[0][1], userID, DBNo);
                return res;
            }
            // Unlike the packaging lookups, "no rows" keeps code "1" here, so the client can tell
            // a missing configuration apart from a query error ("-1").
            if (res[0][0] == "1")
            {
                res[0][0] = "1";
                res[0][1] = "未维护扫描模式，请联系管理员";
                return res;
            }
            if (res[0][0] != "-1" && res[0][0] != "1")
            {
                string Defaultkey = string.Empty;
                // Scans every data row, and the last row flagged IsDefault='Y' wins. For example,
                // with rows A (N) and B (Y), Defaultkey becomes B.
                for (int i = 1; i < res.GetLongLength(0); i++)
                {
                    if (res[i][3] == "Y")
                    {
                        Defaultkey = res[i][1];
                    }
                }
                // If no row is flagged default, the TypeCode of the first data row (in TypeCode
                // order) is used. A row always exists here because the "1" no-row case has already
                // returned.
                if (Defaultkey == string.Empty)
                {
                    Defaultkey = res[1][1];
                }
                // The default type code is stored in the status row's second cell while the status
                // cell stays as the query returned it. The client therefore reads the default from
                // res[0][1] and the choices from rows 1 onward.
                res[0][1] = Defaultkey;
                return res;
            }
            return res;
        }
        #endregion



        #region 复制表格
        /// <summary>
        /// 复制表格
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="Params"></param>
        /// <param name="sqlwhere"></param>
        /// <param name="userID"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        [WebMethod()]
        public string[] CopyTable(string TableName, string Params, string sqlwhere, string userID, string DBNo)
        {
             Tools.DBTools d = new Tools.DBTools();
            // All work, including building the copy SQL from Params and sqlwhere, is done by
            // Tools.DBTools.CopyTable. Its result array is returned as is.
            return d.CopyTable(TableName, Params, sqlwhere, userID, DBNo);
        }
        #endregion

        #region 2018/9/27 验证码使用修改（重要修改）

        /// <summary>
        /// 登录验证
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="operatorCode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        [WebMethod]
        public string[] checkLogin_R_N(string warehouseCode, string operatorCode, string DBNo)
        {
            string[] result = new string[3];
            string s = string.Empty;
            // Reads every license type with its stored value, using an empty string in place of
            // NULL. Each type is checked against the value produced by pf.GetSerial below.
            s = "select distinct SysType,isnull(SysValue,'') from sys_sysinfo_type";
            string[,] res = _QueryData(s, DBNo.ToString());
            // _QueryData returns a 2D array with the same status-row convention: [0,0] holds "1"
            // for no rows and "-1" for failure, and data starts at row 1.
            if (res[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = @"类型不存在";
                return result;
            }
            if (res[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = @"获取类型失败";
                InLog("获取授权类型失败", res[0, 1], operatorCode, DBNo);
                return result;
            }
            Dictionary<string, string> dic = new Dictionary<string, string>();
            for (int i = 1; i < res.GetLongLength(0); i++)
            {
                string Systype = res[i, 0];
                // A type is flagged "Y" when its stored value differs from the string pf.GetSerial
                // returns for that type, and "N" when they match. This runs once per row, so the
                // GetSerial call is repeated for every type.
                if (res[i, 1] != pf.GetSerial("","", "N", Systype, 1, string.Empty))
                {
                    dic.Add(Systype, "Y");
                }
                else
                {
                    dic.Add(Systype, "N");
                }
            }
            // On success the reply is "0", a JSON object that maps each SysType to Y or N, and
            // projectID in the third cell.
            result[0] = "0";
            result[1] = Newtonsoft.Json.JsonConvert.SerializeObject(dic);
            result[2] = projectID;
            return result;
        }

        #endregion



        #region 返回参数为图片
        [WebMethod]
        /// <summary>
        /// 返回参数为图片
        /// </summary>
        /// <param name="sqltxt"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public object[] QueryDataList_Byte(string sqltxt, string DBNo)
        {
            object[] res = new object[2];
            List<Dictionary<string, object>> TableContents = new List<Dictionary<string, object>>();
            Dictionary<string, object> dic = new Dictionary<string, object>();
            Dictionary<string, object> Tcols = null;
            string[] StrCols = null;
            int colNum = 0;

            OdbcDataReader OdbcREd = null;
            try
            {
                // OpenConnection sets the shared con field for DBNo, and this method must then
                // open it. Every exit path below calls CloseConnection, so the field is not left
                // open after a call.
                OpenConnection(DBNo);
                if (con != null)
                {
                    con.Open();
                }
                else
                {
                    CloseConnection(con);
                    res[0] = "-1";
                    res[1] = dic.ToString();
                    return res;
                }
                OdbcCommand com = con.CreateCommand();
                com.CommandText = sqltxt;
                OdbcREd = com.ExecuteReader();
                List<string> listCol = new List<string>();
                // HasRows is checked before reading, so TableContents[0] below is reached only
                // when at least one row exists.
                if (!OdbcREd.HasRows)//如果空
                {
                    CloseConnection(con);//close
                    res[0] = "1";
                    res[1] = "没有找到符合条件的记录";
                    return res;
                }
                res[0] = "0";
                int cnt = 0;
                while (OdbcREd.Read())
                { 
                    #region 输出字典(也可以用sqldatareader的getxx循环)
                    // Each row is copied into a name-to-value dictionary. Columns are read by name
                    // later, so result column names must be unique.
                    colNum = OdbcREd.FieldCount;
                    Tcols = new Dictionary<string, object>();
                    StrCols = new string[colNum];
                    for (int i = 0; i < colNum; i++)
                    {
                        object getvalue = (OdbcREd.GetValue(i)==null)?"":OdbcREd.GetValue(i);
                        // Two result columns with the same name (for example, two unaliased
                        // expressions with one name) would collide as dictionary keys. The method
                        // stops and reports "-1" with the column name.
                        if (Tcols.Keys.Contains(OdbcREd.GetName(i)))
                        {
                            dic.Clear();
                            TableContents.Clear();
                            res[0] = "-1";
                            res[1] = "字段:" + OdbcREd.GetName(i) + "多次出现,请检查";
                            if (OdbcREd != null)
                            {
                                OdbcREd.Close();
                            }
                            CloseConnection(con);
                            return res;

                        }
                        Tcols.Add(OdbcREd.GetName(i), getvalue);

                    }
                    // A new dictionary copy is stored for each row, so later rows cannot change
                    // earlier entries.
                    TableContents.Add(new Dictionary<string, object>(Tcols));
                    cnt++;
                    #endregion
                }
                if (OdbcREd != null)
                {
                    OdbcREd.Close();
                }
                CloseConnection(con);

                // Only the first row is used. If the query has no column named Files, the indexer
                // throws KeyNotFoundException and the catch block below returns "-1". A Files
                // value that is not a byte array gives null through the as cast.
                byte[] bytes = TableContents[0]["Files"] as byte[];
                res[1] = bytes;
            }
            catch (Exception ex)
            {
                if (OdbcREd != null)
                {
                    OdbcREd.Close();
                }
                CloseConnection(con);
                dic.Clear();
                TableContents.Clear();
                res[0] = "-1";
                res[1] = dic.ToString();
                InLog("查询已上传文件出错", ex.Message.ToString(), "", DBNo);
                return res;


            }
            return res;
        }
        #endregion

        #region 2018/12/18 开放订单获取待盘点订单头
        /// <summary>
        /// 获取占用的盘点明细
        /// </summary>
        /// <param name="warehouseCode">仓库</param>
        /// <param name="areaCode">库区</param>
        /// <param name="toolCode">工具</param>
        /// <param name="orderDate">日期</param>
        /// <param name="operatorCode">操作员</param>
        /// <param name="DBNo">账套</param>
        /// <returns></returns>
        public string[][] GetOccupyCheckTask_Open(string warehouseCode, string areaCode, string toolCode, string orderDate, string operatorCode, string DBNo)
        {
            CheckTaskFunction c = new CheckTaskFunction();
            // CheckTaskFunction builds the list of occupied count tasks, and StringArrayToArray
            // converts its result into the jagged array form returned to the caller.
            return StringArrayToArray(c.GetOccupyCheckTask_Open(warehouseCode, areaCode, toolCode, orderDate, operatorCode, DBNo));
        }
        #endregion

        #region 2018/12/18 开放订单释放盘点订单
        /// <summary>
        /// 释放占用的盘点明细
        /// </summary>
        /// <param name="warehouseCode">仓库</param>
        /// <param name="groupCode">盘点批次号</param>
        /// <param name="DBNo">账套</param>
        /// <returns></returns>
        public string[] ReleaseCheckTask_Open(string warehouseCode, string groupCode, string DBNo)
        {
            CheckTaskFunction c = new CheckTaskFunction();
            // Releasing the count batch held for groupCode is done entirely by CheckTaskFunction,
            // and its result is passed back unchanged.
            return c.ReleaseCheckTask_Open(warehouseCode, groupCode, DBNo);
        }
        #endregion

        #region 2019/8/3 开放订单提交无货
        [WebMethod]
        /// <summary>
        /// 提交无货
        /// </summary>
        /// <param name="warehouseCode">仓库</param>
        /// <param name="orderCode">订单号</param>
        /// <param name="storageCode">库位号</param>
        /// <param name="groupCode">盘点批次号</param>
        /// <param name="operatorCode">操作员</param>
        /// <param name="DBNo">账套</param>
        /// <returns></returns>
        public string[] CommitZero_Open(string warehouseCode, string orderCode, string storageCode, string groupCode, string operatorCode, string DBNo)
        {
            string[] res = new string[2];
            string s = string.Empty;
            // Looks for any count row at this location in this order and batch whose status is
            // outside '0' (not counted) and '1' (counted). Any such row means the location has
            // moved past counting.
            s = "select status from WH_STOCK_CHECKVouch where ordercode='" + EscapeSql(orderCode) + "' and groupcode='" + EscapeSql(groupCode) + "' and storagecode='" + EscapeSql(storageCode) + "' and warehousecode='" + EscapeSql(warehouseCode) + "' and status not in ('0','1')";
            string[,] res_a = _QueryData(s, DBNo);
            // A "0" here means such rows exist, so zeroing is refused with code "1". The "1" (no
            // rows) result falls through to the update.
            if (res_a[0, 0] == "0")
            {
                res[0] = "1";
                res[1] = "该库位存在已确认的盘点明细,无法盘成无货,请检查";
                return res;
            }
            else if (res_a[0, 0] == "-1")
            {
                res[0] = "-1";
                InLog("划零信息查询", res_a[0, 1], operatorCode, DBNo);
                res[1] = "校验盘点明细出错,请检查";
                return res;
            }
            // Every count row at the location, whatever item it holds, gets quantity 0 and status
            // '1', together with the operator and the server-side date and time from
            // dbo.getdatetime.
            s = "update WH_STOCK_CHECKVouch set status='1',num=0,doman='" + EscapeSql(operatorCode) + "',dodate=dbo.getdatetime('date'),dotime=dbo.getdatetime('time') where ordercode='" + EscapeSql(orderCode) + "' and groupcode='" + EscapeSql(groupCode) + "' and storagecode='" + EscapeSql(storageCode) + "' and warehousecode='" + EscapeSql(warehouseCode) + "'";
            // res is replaced by ExecSQL's own array. On success its second cell is returned to
            // the client unchanged, next to the "0" set below.
            res = ExecSQL(s, DBNo);
            if (res[0] != "0")
            {
                res[0] = "-1";
                InLog("提交无货", res[1], operatorCode, DBNo);
                res[1] = "提交失败,请重试";
                return res;
            }
            res[0] = "0";

            return res;
        }
        #endregion


        #region 2018/12/20 开放订单确认盘点任务
        /// <summary>
        /// 确认盘点任务
        /// </summary>
        /// <param name="warehouseCode">仓库</param>
        /// <param name="groupCode">盘点批次号</param>
        /// <param name="operatorCode">操作员</param>
        /// <param name="DBNo">账套</param>
        /// <returns></returns>
        public string[] ConfirmCheckTaskFinal_Open(string warehouseCode, string groupCode, string operatorCode, string DBNo)
        {
            List<string> sqlList = new List<string>();
            string[] res = new string[2];
            string sql;
            string[,] unCheckedDt;
            string[] execRes;
            #region 确认前先做以下校验
            // Finds count rows in this batch that are still status '0', limited to orders that
            // belong to the batch's tasks in the same warehouse. Any hit blocks confirmation.
            sql = "select id from WH_STOCK_CHECKVOUCH where warehousecode = '" + EscapeSql(warehouseCode) + "' and ordercode in (select ordercode from WH_STOCK_CHECKTASK where warehousecode = WH_STOCK_CHECKVOUCH.warehousecode and groupcode='" + EscapeSql(groupCode) + "') and status = '0' and groupcode ='" + EscapeSql(groupCode) + "'";
            unCheckedDt = _QueryData(sql, DBNo);
            if (unCheckedDt[0, 0] == "0")
            {
                res[0] = "1";
                res[1] = "存在未盘点的明细,请检查";
                return res;
            }
            else if (unCheckedDt[0, 0] == "-1")
            {
                res[0] = "1";
                res[1] = "校验盘点明细出错,请重试";
                InLog("校验盘点明细", unCheckedDt[0, 1], operatorCode, DBNo);
                return res;
            }
            #endregion

            // This update matches rows whose status is already '1' and sets it to '1', so row data
            // does not change. It is only run in the same call as the task update.
            sql = "update WH_STOCK_CHECKVOUCH set status = '1' where warehousecode = '" + EscapeSql(warehouseCode) + "' and ordercode in (select ordercode from WH_STOCK_CHECKTASK where warehousecode = WH_STOCK_CHECKVOUCH.warehousecode and groupcode='" + EscapeSql(groupCode) + "'  and checktype='1') and status = '1' and groupcode ='" + EscapeSql(groupCode) + "' ";
            sqlList.Add(sql);

            // Tasks of checktype '1' in this batch move from status '1' to '2'. Tasks in any other
            // status or checktype are left alone.
            sql = "update WH_STOCK_CHECKTASK set status = '2' where warehousecode = '" + EscapeSql(warehouseCode) + "' and groupcode='" + EscapeSql(groupCode) + "' and status = '1' and checktype='1'";
            sqlList.Add(sql);
            // Both statements are sent in one ExecSQLS call. Its first cell decides success, and
            // its message is added to the failure text.
            execRes = ExecSQLS(sqlList.ToArray(), DBNo);

            if (execRes[0] == "0")
            {
                
                res[0] = "0";
                res[1] = "确认成功";
                return res;
            }
            else
            {
                res[0] = "1";
                res[1] = "确认失败,请重试!" + execRes[1];
                return res;
            }
        }
        #endregion

        #region 2018/12/20 开放订单获取待盘点信息
        [WebMethod]
        /// <summary>
        /// 获取待盘点信息
        /// </summary>
        /// <param name="warehouseCode">仓库</param>
        /// <param name="groupCode">盘点批次号</param>
        /// <param name="DBNo">账套</param>
        /// <returns></returns>
        public string[] GetCheckTaskDetail_Open(string warehouseCode, string groupCode, string DBNo)
        {
            CheckTaskFunction c = new CheckTaskFunction();
            return c.GetCheckTaskDetail_Open(warehouseCode, groupCode, DBNo);
        }
        #endregion

        #region 2018/12/21 开放订单获取盘点卡片明细
        /// <summary>
        /// 获取盘点卡片明细
        /// </summary>
        /// <param name="warehouseCode">仓库</param>
        /// <param name="OrderCode">订单号</param>
        /// <param name="storageCode">库位编码</param>
        /// <param name="groupCode">盘点批次号</param>
        /// <param name="operatorCode">操作员</param>
        /// <param name="DBNo">账套</param>
        /// <returns></returns>
        public string[,] GetVouchDetail_Open(string warehouseCode, string OrderCode, string storageCode, string groupCode, string operatorCode, string DBNo)
        {
            string str_Sql;
            // Column order is fixed and read by index on the handheld: id, item name, spec, unit,
            // status text, formatted dates, quality days (1 when NULL), quantity, control flags,
            // the number of still-uncounted rows at the same location, drawing number, batch
            // numbers and their flags, ERP warehouse, owner, location, pack count, pack size,
            // container type and count, greenhouse flag and piece flag.
            str_Sql = "select a.id, dbo.getinvname(a.invcode), dbo.getinvspec(a.invcode), dbo.GetUnitName(dbo.getunitcode(a.invcode)), case when status='0' then '未盘点' when status='1' then '已盘点' else status end,dbo.getIsDate(a.warehousecode,a.invcode,a.producedate) as producedate,dbo.getIsDate(a.warehousecode,a.invcode,a.expirydate) as expirydate, isnull(b.qualitydaynum,1),cast(num as float),isnull(b.ctrstatus,'N') as ctrstatus,(select count(*) from wh_stock_checkvouch where warehousecode =a.warehousecode and ordercode = a.ordercode and storagecode=a.storagecode and groupCode=a.groupCode and status='0' ),(select drawingno from bd_inventoryinfo where invcode=a.invcode),b.qualitydaynum as QualityDayNum,dbo.getIsProducenum(a.warehousecode,a.invcode,producenum) as producenum,dbo.getIsProducenum_in(a.warehousecode,a.invcode,producenum_in) as producenum_in,dbo.getIsProducenum_Pro(a.warehousecode,a.invcode,a.producenum_Pro) as producenum_Pro,dbo.getIsProducenum_supplier(a.warehousecode,a.invcode,a.producenum_Supplier) as producenum_supplier,isnull(b.ctrdate,'N'),isnull(b.isproducenum_in,'N'),isnull(b.isproducenum_Pro,'N'),isnull(b.isproducenum_supplier,'N'),a.erp_warehouseid,a.ownercode,a.storagecode,cast(num/dbo.getpackage(a.invcode) as float) as number,cast(dbo.getpackage(a.invcode) as float) as package,(select dbo.getTransferToolName(containertype) AS containertype from wh_stock where id=a.stockid) as containertype,(select containercnt AS containertype from wh_stock where id=a.stockid) as containercnt,dbo.getisgreenhouse(a.invcode,a.warehousecode) as isgreenhouse,isnull(b.ispiece,'0') as ispiece from wh_stock_checkvouch a,bd_inventory_property b " +
                  " where a.invcode=b.invcode and a.warehousecode=b.warehousecode and " + 
                  " a.warehousecode='" + EscapeSql(warehouseCode) + "' and a.ordercode='" + EscapeSql(OrderCode) + "' and a.storagecode='" + EscapeSql(storageCode) + "' and a.groupcode ='" + EscapeSql(groupCode) + "' and a.status in ('0','1')";
            return _QueryData(str_Sql, DBNo);
        }
        #endregion

        #region 2018/12/21 开放订单盘点提交
        [WebMethod]
        /// <summary>
        /// 盘点提交
        /// </summary>
        /// <param name="warehouseCode">仓库</param>
        /// <param name="orderCode">订单号</param>
        /// <param name="ID">盘点卡片ID</param>
        /// <param name="num">数量(包装数量)</param>
        /// <param name="produceDate">生产日期</param>
        /// <param name="expiryDate">有效日期</param>
        /// <param name="produceNum">生产批号</param>
        /// <param name="producenum_in">内部批号</param>
        /// <param name="producenum_Pro">检验批号</param>
        /// <param name="producenum_supplier">供应商批号</param>
        /// <param name="groupCode">盘点批次号</param>
        /// <param name="operatorCode">操作员</param>
        /// <param name="DBNo">账套</param>
        /// <param name="erp_warehouseid">单据库号</param>
        /// <returns></returns>
        public string[] UpdateVouch_Open(string warehouseCode, string orderCode, string ID, string num, string produceDate, string expiryDate, string produceNum, string producenum_in, string producenum_Pro, string producenum_supplier,string groupCode, string operatorCode, string DBNo, string erp_warehouseid)
        {
            string[] res = new string[2];
            string ownerCode = string.Empty;
            string storageCode = string.Empty;
            string invCode = string.Empty;
            // The card is found by warehouse, order and ID. Its owner, location and item come from
            // the stored row rather than from the caller, and only row 1 of the result is read
            // below.
            string sql = "select ownercode,storagecode,invcode from wh_stock_checkvouch where warehousecode ='" + EscapeSql(warehouseCode) + "' and ordercode='" + EscapeSql(orderCode) + "' and id='" + EscapeSql(ID) + "'";
            string[,] verifyDT = _QueryData(sql, DBNo);
            if (verifyDT[0, 0] == "1")
            {
                res[0] = "1";
                res[1] = "盘点明细不存在,请检查";
                return res;

            }
            else if (verifyDT[0, 0] == "-1")
            {
                res[0] = "-1";
                res[1] = "校验盘点明细失败,请重试";
                return res;
            }
            ownerCode = verifyDT[1, 0];
            storageCode = verifyDT[1, 1];
            invCode = verifyDT[1, 2];
            // decimal.Parse throws on a non-numeric num, and nothing here catches it. A quantity
            // of zero or less skips the stock check and is saved directly.
            if (decimal.Parse(num) > 0)
            {
                // The stock check runs in "update" mode and is passed the card ID. The same
                // location is given as both source and target, and the quantity is given twice.
                // Any non-zero result stops the save and returns its message.
                string[] addStockResult = CheckInStock(warehouseCode, ownerCode, erp_warehouseid, storageCode, storageCode, "", invCode, decimal.Parse(num), decimal.Parse(num), produceNum, expiryDate, "update", DBNo, "zh_cn", producenum_in, producenum_Pro, producenum_supplier, ID);
                if (addStockResult[0] != "0")
                {
                    res[0] = "1";
                    res[1] = addStockResult[1];
                    return res;
                }
            }
            // Saves the counted quantity, all batch fields and the ERP warehouse, and marks the
            // card counted ('1') with the operator and the server date and time.
            sql = "update wh_stock_checkvouch set num=" + num + ",producedate='" + EscapeSql(produceDate) + "',expirydate='" + EscapeSql(expiryDate) + "',producenum='" + EscapeSql(produceNum) + "',producenum_in='"+EscapeSql(producenum_in)+ "',producenum_Pro='" + EscapeSql(producenum_Pro) + "',producenum_supplier='" + EscapeSql(producenum_supplier) + "',erp_warehouseid='"+ EscapeSql(erp_warehouseid) + "',status='1',doman='" + EscapeSql(operatorCode) + "',dodate=dbo.getdatetime('date'),dotime=dbo.getdatetime('time') where warehousecode ='" + EscapeSql(warehouseCode) + "' and ordercode='" + EscapeSql(orderCode) + "' and id='" + EscapeSql(ID) + "'";
            res = ExecSQL(sql, DBNo);
            if (res[0] != "0")
            {
                InLog("盘点明细保存", res[1], operatorCode, DBNo);
                res[0] = "-1";
                res[1] = "保存失败,请重试";
                return res;
            }
            return res;
        }
        #endregion
        #region 2018/12/23 开放订单
        /// <summary>
        /// 盘点新增
        /// </summary>
        /// <param name="warehouseCode">仓库编码</param>
        /// <param name="orderCode">订单编码</param>
        /// <param name="ownerCode">货主编码</param>
        /// <param name="erp_warehouseid">ERP库房编码</param>
        /// <param name="storageCode">库位编码</param>
        /// <param name="storageType">库位类型</param>
        /// <param name="palletCode">托盘编码</param>
        /// <param name="invCode">存货编码</param>
        /// <param name="produceDate">生产日期</param>
        /// <param name="produceNum">生产批号</param>
        /// <param name="expiryDate">有效日期</param>
        /// <param name="producenum_in">内部批号</param>
        /// <param name="producenum_Pro">检验批号</param>
        /// <param name="producenum_supplier">供应商批号</param>
        /// <param name="num">数量</param>
        /// <param name="areaCode">库区编码</param>
        /// <param name="toolCode">工具编码</param>
        /// <param name="invCodeReal">实仓仓库编码</param>
        /// <param name="operatorCode">操作员编码</param>
        /// <param name="groupCode">盘点批次号</param>
        /// <param name="DBNo">账套</param>
        [WebMethod]
        public string[] InsertCheckVouch_Open(string warehouseCode, string orderCode, string ownerCode, string erp_warehouseid, string storageCode, string storageType, string palletCode, string invCode, string produceDate, string produceNum, string expiryDate, string producenum_in, string producenum_Pro, string producenum_supplier, decimal num, string areaCode, string toolCode, string invCodeReal, string operatorCode, string groupCode, string DBNo)
        {
            string s = string.Empty;
            string[] resErp = new string[2];
            // New count rows start with the groupChecked status from
            // ClsStatus.CheckVouckStatusNew.
            string status = ClsStatus.CheckVouckStatusNew.groupChecked;
            // Stock validation runs first in "insert" mode with no card ID. A failure there
            // returns "-1" before any count data is read.
            string[] checkStockRes = CheckInStock(warehouseCode, ownerCode, erp_warehouseid, storageCode, storageCode, "", invCode, num, num, produceNum, expiryDate, "insert", DBNo, "zh_cn", producenum_in, producenum_Pro, producenum_supplier, "");
            if (checkStockRes[0] != "0")
            {
                resErp[0] = "-1";
                resErp[1] = checkStockRes[1];
                return resErp;
            }

            #region 校验该库位是否存在其他货主的盘点明细
            // A location may hold pending ('0') count rows for only one owner within an order. One
            // row for a different owner is enough to reject this insert.
            s = "select top 1 ownercode from  WH_STOCK_CHECKVOUCH where warehousecode = '" + EscapeSql(warehouseCode) + "' and storagecode = '" + EscapeSql(storageCode) + "' and ordercode = '" + EscapeSql(orderCode) + "' and status = '0' and ownercode<>'" + EscapeSql(ownerCode) + "'";
            string[,] ownerDT = _QueryData(s, DBNo);
            if (ownerDT[0, 0] == "0")
            {
                resErp[0] = "1";
                resErp[1] = "该库位已有其他货主的盘点明细，若需要更改货主，请先删除已盘点明细";
                return resErp;
            }
            #endregion

            #region 校验该库位已存在的盘点明细
            // The base query finds any pending row at the location in this order. The storage-type
            // filters below narrow it to the rows that count as a conflict.
            s = "select top 1 invcode from WH_STOCK_CHECKVOUCH where warehousecode = '" + EscapeSql(warehouseCode) + "' and storagecode = '" + EscapeSql(storageCode) + "' and ordercode = '" + EscapeSql(orderCode) + "' and status = '0'";
            //盘点单清除非该单品该库存明细(因单品可多次盘点查询是否存在该库位该托盘该单品盘点直接累加，仅存在商品的批号有效期变化或erp_warehouseid变化时直接insert)
            if (storageType == ClsStatus.StorageType.type01)
            {
                s = s + " and ((invcode != '" + EscapeSql(invCode) + "') or ((invcode = '" + EscapeSql(invCode) + "') and (isnull(producedate,'') != '" + EscapeSql(produceDate) + "' or  isnull(expirydate,'') != '" + EscapeSql(expiryDate) + "' or  isnull(producenum,'') != '" + EscapeSql(produceNum) + "' or isnull(producenum_In,'')!='" + EscapeSql(producenum_in) + "' or isnull(producenum_Pro,'')!='" + EscapeSql(producenum_Pro) + "' or isnull(producenum_supplier,'')!='" + EscapeSql(producenum_supplier) + "' or erp_warehouseid!='" + EscapeSql(erp_warehouseid) + "')))";
            }
            else if (storageType == ClsStatus.StorageType.type02)
            {
                s = s + " and palletCode = '" + EscapeSql(palletCode) + "' and ((invcode != '" + EscapeSql(invCode) + "') or ((invcode = '" + EscapeSql(invCode) + "') and (isnull(producedate,'') != '" + EscapeSql(produceDate) + "' or  isnull(expirydate,'') != '" + EscapeSql(expiryDate) + "' or  isnull(producenum,'') != '" + EscapeSql(produceNum) + "' or isnull(producenum_In,'')!='" + EscapeSql(producenum_in) + "' or isnull(producenum_Pro,'')!='" + EscapeSql(producenum_Pro) + "' or isnull(producenum_supplier,'')!='" + EscapeSql(producenum_supplier) + "'  or erp_warehouseid!='" + EscapeSql(erp_warehouseid) + "')))";
            }
            else if (storageType == ClsStatus.StorageType.type04)
            {
                s = s + " and ((invcode = '" + EscapeSql(invCode) + "') and (isnull(producedate,'') != '" + EscapeSql(produceDate) + "' or  isnull(expirydate,'') != '" + EscapeSql(expiryDate) + "' or  isnull(producenum,'') != '" + EscapeSql(produceNum) + "' or isnull(producenum_In,'')!='" + EscapeSql(producenum_in) + "' or isnull(producenum_Pro,'')!='" + EscapeSql(producenum_Pro) + "' or isnull(producenum_supplier,'')!='" + EscapeSql(producenum_supplier) + "'  or erp_warehouseid!='" + EscapeSql(erp_warehouseid) + "'))";
            }
            if (storageType == ClsStatus.StorageType.type05)
            {
                //P2S使用RFID，暂不盘点该库位该托盘
            }
            else
            {
                string[,] verifyDT = _QueryData(s, DBNo);
                // A "0" result means at least one conflicting row exists. The insert is refused
                // with a message that matches the storage type.
                if (verifyDT[0, 0] == "0")
                {
                    string ErrInfo = string.Empty;
                    if (storageType == ClsStatus.StorageType.type01)
                    {
                        ErrInfo = "该库位存在其他商品或该商品的其他批号效期的盘点明细,请删除后再重试";
                    }
                    else if (storageType == ClsStatus.StorageType.type02)
                    {
                        ErrInfo = "该库位该托盘存在其他商品或该商品的其他批号效期的盘点明细,请删除后再重试";
                    }
                    else if (storageType == ClsStatus.StorageType.type04)
                    {
                        ErrInfo = "该库位存在该商品的其他批号效期的盘点明细,请删除后再重试";
                    }
                    resErp[0] = "1";
                    resErp[1] = ErrInfo;
                    return resErp;
                }
                else if (verifyDT[0, 0] == "-1")
                {
                    resErp[0] = "1";
                    resErp[1] = "校验盘点明细出错,请重试";
                    return resErp;
                }
            }
            #endregion




            #region 可能此处需要保证唯一性
            //本盘点任务是否存在该单品该库位该托盘，不同批号
            s = " select id from WH_STOCK_CHECKVOUCH where warehousecode = '" + EscapeSql(warehouseCode) + "' and invcode = '" + EscapeSql(invCode) + "' and storagecode = '" + EscapeSql(storageCode) + "' and isnull(palletcode,'') = '" + EscapeSql(palletCode) + "' and isnull(producedate,'') = '" + EscapeSql(produceDate) + "' and  isnull(expirydate,'') = '" + EscapeSql(expiryDate) + "' and  isnull(producenum,'') = '" + EscapeSql(produceNum) + "'  and isnull(producenum_In,'')='" + EscapeSql(producenum_in) + "' and isnull(producenum_Pro,'')='" + EscapeSql(producenum_Pro) + "' and isnull(producenum_supplier,'')='" + EscapeSql(producenum_supplier) + "' and erp_warehouseid='" + EscapeSql(erp_warehouseid) + "' and status = '0'";
            string[,] resDt_1 = _QueryData(s, DBNo);
            if (resDt_1[0, 0] == "0")
            {
                // Length counts every cell of the 2D result, status row included. This check
                // decides whether the match is reported as an existing row to be edited instead of
                // inserted.
                if (resDt_1.Length > 2)
                {
                    resErp[0] = "1";
                    resErp[1] = "该单品相同批号效期的盘点明细已存在,请直接修改数量";
                    return resErp;
                }
            }
            else if (resDt_1[0, 0] == "1")
            {
                // StockID is set to -1. dodate uses style 23 (yyyy-mm-dd) and dotime uses style
                // 108 (hh:mi:ss), both taken from the server clock.
                s = " insert into  WH_STOCK_CHECKVOUCH(warehousecode,ownercode,ordercode,dodate,areacode,toolcode,storagecode,palletcode,barcode,invcode,producedate,expirydate,producenum,num,doman,dotime,status,groupcode,erp_warehouseid,StockID,producenum_in,producenum_Pro,producenum_supplier) Values ('" + EscapeSql(warehouseCode) + "','" + EscapeSql(ownerCode) + "','" + EscapeSql(orderCode) + "',convert(varchar(10),getdate(),23),'" + EscapeSql(areaCode) + "','" + EscapeSql(toolCode) + "','" + EscapeSql(storageCode) + "','" + EscapeSql(palletCode) + "','" + EscapeSql(invCodeReal) + "','" + EscapeSql(invCodeReal) + "','" + EscapeSql(produceDate) + "','" + EscapeSql(expiryDate) + "','" + EscapeSql(produceNum) + "'," + num + ",'" + EscapeSql(operatorCode) + "',convert(varchar(8),getdate(),108),'" + status + "','" + EscapeSql(groupCode) + "','"+ EscapeSql(erp_warehouseid) + "',-1,'"+ EscapeSql(producenum_in) + "','"+ EscapeSql(producenum_Pro) + "','"+ EscapeSql(producenum_supplier) + "')";
            }
            else if (resDt_1[0, 0] == "-1")
            {
                resErp[0] = "1";
                resErp[1] = "校检盘点信息失败,请重试";
                return resErp;
            }
            #endregion
            // Executes whatever statement s holds at this point. A non-zero result gives code "1"
            // with a generic retry message, and success returns "0" with no message.
            string[] resE = ExecSQL(s, DBNo);
            if (resE[0] != "0")
            {
                resErp[0] = "1";
                resErp[1] = "提交盘点信息出错,请重试";
                return resErp;
            }
            else
            {
                resErp[0] = "0";
                return resErp;
            }

        }
        #endregion
    }
}
