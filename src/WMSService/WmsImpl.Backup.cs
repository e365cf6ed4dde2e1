/*
 * Runs table-level data backup for the SQL Server database that DBNo selects, and provides the
 * tools that prepare backup tables. DataBackUp reads the enabled groups from sys_DataConfig and
 * asks DBTools.DataBack for statements for each config row. It then runs each group's statements
 * in one ExecSQLS call and logs every failure through InLog_DataBackUp. GetBackSql builds the same
 * statements for a single config row but returns them without running them. Synchronization,
 * ReCreateBackUpTable and CopyData_Table create a backup table or align its columns with its main
 * table before rows are copied, and DataBackUp_StockEveryDay applies that sequence to wh_Stock.
 * Most methods return a string[2] with a status code in element 0 ("0" means success) and a
 * message or SQL in element 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Xml.Linq;
using WMSService.Tools;

namespace WMSService
{
    /// <summary>
    /// WMS系统业务接口(2016-02-01)
    /// </summary>
    public partial class WmsImpl : System.Web.Services.WebService
    {
        /// <summary>
        /// 数据备份执行
        /// </summary>
        [WebMethod]
        public string[] DataBackUp(string userID,string DBNo,string BackType)
        {
            // resultV[0] carries the overall status ("0" or "-1") and resultV[1] the message
            // returned to the caller.
            string[] resultV = new string[2];

            //读取数据备份设置
            string SqlV;
            // Lists each distinct enabled operation type with its description, ordered by
            // GroupOrder, so groups are always processed in the same sequence; column 0 is read as
            // the type and column 1 as its display name.
            SqlV = @"select distinct operationtype,dbo.getdefaultdesc(operationtype,'00000106','zh_cn'),GroupOrder  from sys_DataConfig where status='Y' order by GroupOrder,operationtype ";
            // The code reads the result as a status cell at [0,0] followed by data rows from index
            // 1. Status "0" means rows were found, "1" means none, and anything else is an error
            // whose message is at [0,1].
            string[,] MainV = _QueryData(SqlV,DBNo);
            if (MainV[0, 0] == "0")
            {
                // bl_Faile accumulates failure across all groups; a failing group does not stop
                // the later groups, but it turns the final result into "-1".
                bool bl_Faile = false;//成功失败标志位
                // Starts at 1 because row 0 of the query result is the status row, not data.
                for (int i = 1; i < MainV.GetLongLength(0); i++)
                {
                    //备份业务分组
                    string OperationType = MainV[i, 0];
                    // OperationName is used only to label this group in log messages.
                    string OperationName = MainV[i, 1];                   
                    //读取业务分组的备份配置
                    SqlV =
                       @"select MainTable,Childtable,SaveDay,DateColumn,IsDelete,MainTable_Sql,MainTable_Link,MainTable_LinkColumn,LinkTable_Column,LinkTable_DateColumn,remark,LinkTable_Sql from  sys_DataConfig where operationtype='" +
                        (OperationType ?? string.Empty).Replace("'", "''") + "' and status='Y' order by OperationOrder";
                    // The operation type is embedded with its single quotes doubled so it stays
                    // inside the SQL literal. Rows return in OperationOrder, which fixes the order
                    // in which statements are collected and later executed.
                    string[,] CfgV = _QueryData(SqlV,DBNo);

                    //一、业务备份
                    if (CfgV[0, 0] == "0")
                    {
                        // Faile tracks failure within this group only; once it is set, none of the
                        // group's collected statements are executed.
                        bool Faile = false;//成功失败标志位
                        // Sqls gathers the statements from every config row of the group so they
                        // can be sent together in a single ExecSQLS call.
                        List<string> Sqls = new List<string>();
                        for (int j = 1; j < CfgV.GetLongLength(0); j++)
                        {
                            //备份配置
                            string BackV_MainTable = CfgV[j, 0];
                            // The twelve columns are read by position in the order of the select
                            // list above, so reordering the query means changing these indexes
                            // too.
                            string BackV_ChildTable = CfgV[j, 1];
                            string BackV_SaveDay = CfgV[j, 2];//保留最近xx天数据
                            string BackV_DateColumn = CfgV[j, 3];//业务备份表的时间字段列
                            string BackV_IsDelete = CfgV[j, 4];//备份成功后直接删除原始数据:0表示时间最早的记录开始递增删除
                            string BackV_MainSql = CfgV[j, 5];//数据备份表数据来源是否需要Link
                            string BackV_MainLink = CfgV[j, 6];//数据备份表数据来源关联的Link配置，Sys_LinkCfg.No
                            string BackV_MainLinkColumn = CfgV[j, 7];//数据备份表的条件字段
                            string BackV_LinkColumn = CfgV[j, 8];//字段列——Link专用
                            string BackV_LinkDateColumn = CfgV[j, 9];//时间字段列——Link专用
                            string BackV_remark = CfgV[j, 10];
                            string BackV_LinkTable_Sql = CfgV[j, 11];
                            //调用执行备份方法
                            DBTools toolV = new DBTools();

                            //返回值：
                            // string[{0]标记 '0'成功 '' sql串-失败
                            //         {1}失败或为""空，成功则是语句}
                            string[] ResultV_Back_Main = toolV.DataBack(BackV_MainTable, BackV_ChildTable, BackV_SaveDay,
                                BackV_DateColumn, BackV_IsDelete, BackV_MainSql, BackV_MainLink, BackV_MainLinkColumn,
                                BackV_LinkColumn, BackV_LinkDateColumn, BackV_LinkTable_Sql, userID, DBNo);
                            // On status "0", elements from index 1 onward are taken as statements;
                            // entries that pf.IfNull turns into an empty string are skipped.
                            if (ResultV_Back_Main[0] == "0")
                            {
                                for (int k = 1; k < ResultV_Back_Main.GetLongLength(0); k++)
                                {
                                    if (pf.IfNull(ResultV_Back_Main[k]) != String.Empty)
                                    {
                                        Sqls.Add(ResultV_Back_Main[k]);
                                    }
                                }

                            }
                            else
                            {
                                //获取数据备份语句失败
                                Faile = true;
                                // Each failing row is logged with its table name and error, and
                                // the loop goes on, so every failing row in the group gets its own
                                // log entry.
                                InLog_DataBackUp("表" + BackV_MainTable + "获取备份语句失败", "错误信息:" + ResultV_Back_Main[1], userID, DBNo, BackType);                  
                                continue;
                            }
                        }
                        // One failed row discards the whole group's statements: a group is
                        // executed with all of its rows or not at all.
                        if (Faile)
                        {
                            //本次对应的备份过程中存在失败的过程
                            bl_Faile = true;
                            // Moves on to the next group; the overall flag already records this
                            // group's failure.
                            continue;
                        }
                        else
                        {
                            if (Sqls.Count > 0)
                            {
                                // All statements of the group go in one call; on a non-"0" status,
                                // the error and the statements joined by line breaks are logged
                                // together.
                                string[] ResultV_ExecSql = ExecSQLS(Sqls.ToArray(), DBNo);
                                if (ResultV_ExecSql[0] != "0")
                                {
                                    bl_Faile = true;
                                    InLog_DataBackUp(OperationName + ",数据备份失败",

                                        "错误信息:" + ResultV_ExecSql[1] + "\r\nsql语句" + ArrayToString_R(Sqls, "\r\n"), userID, DBNo, BackType);
                                }
                            }
                            else
                            {
                                // A group whose rows all succeeded but yielded no usable statement
                                // is still counted as a failure.
                                bl_Faile = true;
                                InLog_DataBackUp(OperationName + ",数据备份失败",

                                                 "未正确生成可执行语句", userID, DBNo, BackType);
                            }
                        }
                    }
                    else if (CfgV[0, 0] == "1")
                    {
                        //无数据
                        bl_Faile = true;
                        // Status "1" here means the type was listed but the second query found no
                        // enabled rows for it; that is treated as a failure.
                        InLog_DataBackUp(OperationName + ",未查询到可用的备份设置",
                                 "未正确生成可执行语句", userID, DBNo, BackType);
                    }
                    else
                    {
                        //失败
                        bl_Faile = true;
                        // Any other status is a query error; the log includes the error text and
                        // the SQL that failed.
                        InLog_DataBackUp(OperationName + "数据备份失败",

                            "查询业务分组对应的数据备份信息失败" + "错误信息:" + CfgV[0, 1] + "\r\nsql语句:" + SqlV, userID, DBNo, BackType);
                       
                    }
                }
                #region 统计并返回
                // Example: with three groups where the second fails to execute, the first and
                // third still run, bl_Faile is true, and the caller gets "-1" with a pointer to
                // the error log.
                if (bl_Faile)//失败
                {
                   
                    resultV[0] = "-1";
                    resultV[1] = "数据备份未全部成功，详细信息请查看系统操作错误日志";
                    InLog_DataBackUp("数据备份未全部成功", "详细信息请查看错误日志", userID, DBNo, BackType);
                    return resultV;
                }
                else//成功
                {
                    resultV[0] = "0";
                    resultV[1] = "备份成功";
                    // Every return path of this method writes a summary log entry, including this
                    // success path.
                    InLog_DataBackUp("备份成功", "备份成功", userID, DBNo, BackType);
                    return resultV;
                }
                #endregion
            }
            else if (MainV[0, 0] == "1")
            {
                // Status "1" from the group query means there is no enabled backup configuration
                // at all.
                resultV[0] = "-1";

                resultV[1] = "系统未设置需备份数据";
                InLog_DataBackUp("系统未设置需备份数据", "系统未设置需备份数据", userID, DBNo, BackType);
                return resultV;
            }
            else
            {
                // Any other status means the configuration query itself failed; the SQL is logged
                // with the error.
                resultV[0] = "-1";

                resultV[1] = "获取系统数据备份设置失败";
                InLog_DataBackUp("获取系统数据备份设置失败", 
                    "错误信息:" + MainV[0, 1] + "\r\nsql语句:" + SqlV, userID, DBNo, BackType);
                return resultV;
            }

        }

        /// <summary>
        /// 获取数据备份语句
        /// </summary>
        [WebMethod]
        public string[] GetBackSql(string warehousecode,string ID, string userID, string DBNo)
        { 
            // result[0] is "0" with the statements in result[1], or "1" with a message. Nothing is
            // executed here, and failures go to InLog rather than InLog_DataBackUp.
            string[] result = new string[2];
            string SqlV;
            //读取业务分组的备份配置
            SqlV =
               @"select MainTable,Childtable,SaveDay,DateColumn,IsDelete,MainTable_Sql,MainTable_Link,MainTable_LinkColumn,LinkTable_Column,LinkTable_DateColumn,remark,LinkTable_Sql from  sys_DataConfig where id='" +
                (ID ?? string.Empty).Replace("'", "''") + "'";
            // The row is looked up by id alone, with quotes doubled and without the status='Y'
            // filter that DataBackUp uses.
            string[,] CfgV = _QueryData(SqlV,DBNo);
            if (CfgV[0, 0] == "0")
            {
                List<string> Sqls = new List<string>();

                //备份配置

                string BackV_MainTable = CfgV[1, 0];
                string BackV_ChildTable = CfgV[1, 1];
                string BackV_SaveDay = CfgV[1, 2];//保留最近xx天数据
                string BackV_DateColumn = CfgV[1, 3];//业务备份表的时间字段列
                string BackV_IsDelete = CfgV[1, 4];//备份成功后直接删除原始数据:0表示时间最早的记录开始递增删除
                string BackV_MainSql = CfgV[1, 5];//数据备份表数据来源是否需要Link
                string BackV_MainLink = CfgV[1, 6];//数据备份表数据来源关联的Link配置，Sys_LinkCfg.No
                string BackV_MainLinkColumn = CfgV[1, 7];//数据备份表的条件字段
                string BackV_LinkColumn = CfgV[1, 8];//字段列——Link专用
                string BackV_LinkDateColumn = CfgV[1, 9];//时间字段列——Link专用
                // Here BackV_remark labels the failure message and log entry in place of a table
                // name.
                string BackV_remark = CfgV[1, 10];
                string BackV_LinkTable_Sql = CfgV[1, 11];
              
                //调用执行备份方法
                DBTools toolV = new DBTools();

                //返回值：
                // string[{0]标记 '0'成功 '' sql串-失败
                //         {1}失败或为""空，成功则是语句}
                string[] ResultV_Back_Main = toolV.DataBack(BackV_MainTable, BackV_ChildTable, BackV_SaveDay,
                    BackV_DateColumn, BackV_IsDelete, BackV_MainSql, BackV_MainLink, BackV_MainLinkColumn,
                    BackV_LinkColumn, BackV_LinkDateColumn, BackV_LinkTable_Sql,userID, DBNo);
                // Same handling as in DataBackUp: from index 1, entries that pf.IfNull turns into
                // an empty string are dropped.
                if (ResultV_Back_Main[0] == "0")
                {
                    for (int k = 1; k < ResultV_Back_Main.GetLongLength(0); k++)
                    {
                        if (pf.IfNull(ResultV_Back_Main[k]) != String.Empty)
                        {
                            Sqls.Add(ResultV_Back_Main[k]);
                        }
                    }                   
                }
                else
                {
                    //获取数据备份语句失败
                    result[0] = "1";
                    result[1] = BackV_remark+"获取执行语句失败";
                    InLog(BackV_remark + "获取执行语句失败", "错误信息:" + ResultV_Back_Main[1], userID, DBNo);
                    return result;
                }
                if (Sqls.Count > 0)
                {
                    //返回本次可执行的sql语句,以回车换行分割每组语句
                    
                    result[0] = "0";
                    // Statements are separated by a blank line; for example, statements A and B
                    // become "A\r\n\r\nB".
                    result[1] = ArrayToString_R(Sqls,"\r\n\r\n");
                }
                else
                {
                    //返回空
                    result[0] = "1";
                    result[1] = "未能正确生成执行语句";
                }
            }
            else if (CfgV[0, 0] == "1")
            {
                //无数据
                result[0] = "1";
                result[1] = "获取执行语句失败";
                // Unlike the error branch, this branch does not return here; it falls through to
                // the final return with status "1".
                InLog("未查询到可用的备份设置", "数据备份ID:" + ID + "，未查询到已维护的备份信息", userID, DBNo);
            }
            else
            {
                //失败
                result[0] = "1";
                result[1] = "获取执行语句失败";
                InLog("获取数据备份语句失败", "错误信息:" + CfgV[0, 1] + "\r\nsql语句:" + SqlV, userID, DBNo);
                return result;
            }
            return result;
        }


        #region Sqlserver业务备份工具集

        /// <summary>
        /// Sqlserver业务备份方法——备份mainTable数据结构到childTable表
        /// </summary>
        /// <param name="MainTable">主表</param>
        /// <param name="ChildTable">子表</param>
        /// <param name="userID">用户ID</param>
        /// <param name="DBNo">连接的服务器编码</param>
        /// <returns></returns>
        [WebMethod]
        public string[] Synchronization(string MainTable, string ChildTable, string userID, string DBNo)
        {
            DBTools toolV = new DBTools();
            string[] result = new string[2];
            // The code treats this result as a status and, when it is "0", the SQL in element 1
            // that aligns ChildTable's columns with MainTable.
            string[] ResultV = toolV.TableColumn_Synchronization(MainTable, ChildTable, userID, DBNo);
            if (ResultV[0] != "0")
            {
                result[0] = "-1";
                result[1] = "同步失败";
                InLog("同步表数据结构失败", "错误信息:" + ResultV[1], userID, DBNo);
                return result;
            }
            else
            {
                // The generated SQL is executed here. Any status other than "0", including the "A"
                // that other callers read as nothing to synchronise, goes to the failure branch
                // above.
                string[] ResultV_ExecSql = ExecSQL(ResultV[1], DBNo);

                if (ResultV_ExecSql[0] != "0")
                {
                    
                        //0标记 -1-失败 0 成功         
                        result[0] = "-1";
                        result[1] = "同步失败";
                        InLog("同步表数据结构失败",
                            "错误信息:" + ResultV_ExecSql[1] + "\r\nsql语句:" + ResultV[1], userID, DBNo);
                        return result;
                    }
                    result[0] = "0";
                    result[1] = "同步成功";
                }
            return result;
        }

        /// <summary>
        /// Sqlserver业务备份方法——同步多个表结构
        /// </summary>
        /// <param name="userID">用户ID</param>
        /// <param name="DBNo">连接的服务器编号</param>
        /// <param name="TableList">json格式串，主表：备份表为1条记录的键值对</param>
        [WebMethod]
        public string[] Synchronization_Mul(string TableList, string userID, string DBNo)
        {
            DBTools toolV = new DBTools();
            string[] result = new string[2];
            List<string> Ls_sql = new List<string>();
            //反序列化 读取json 生成主表：备份表字典数据
            Dictionary<string, string> dic = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(TableList);

            // Pairs are visited in dictionary enumeration order; the statements are only collected
            // in this loop and are all executed after it.
            foreach (string key in dic.Keys)
            {
                string[] ResultV = toolV.TableColumn_Synchronization(key, dic[key],userID, DBNo);
             
                // "A" means the pair needs no change. Each such pair appends one line to
                // result[1], which starts as null and is treated as empty by string concatenation,
                // and result[0] becomes "1" until a later step overwrites it.
                if (ResultV[0] == "A")
                {
                    result[0] = "1";
                    result[1] += "主表：" + key + ",备份表：" + dic[key]+"没有需要同步的字段\r\n";                  
                    continue;                
                }
                else if (ResultV[0] != "0")
                {
                    // The first failing pair stops the loop and returns at once; statements
                    // already collected for earlier pairs are not executed.
                    result[0] = "-1";
                    result[1] = "主表：" + key + ",备份表：" + dic[key] + "同步失败";                 
                    //0标记 -1-失败 0 成功
                    InLog("主表：" + key + ",备份表：" + dic[key] + "同步表数据结构失败",
                        "错误信息:" + ResultV[1], userID, DBNo);
                    return result;
                }
                else
                {
                    Ls_sql.Add(ResultV[1]);                  
                }
            }
            // If every pair returned "A", the result is "1" with one summary message that replaces
            // the accumulated lines.
            if (!(Ls_sql.Count > 0))
            {
                result[0] = "1";
                result[1] = "没有需要同步的字段";                
               
            }
            else
            {
                // All pairs' statements run in one ExecSQLS call, so one status covers the whole
                // batch. Example: pairs P1 ("0"), P2 ("A") and P3 ("0") send two statements and
                // return "0" with "同步成功" on success.
                string[] ResultV_ExecSql = ExecSQLS(Ls_sql.ToArray(), DBNo);

                if (ResultV_ExecSql[0] != "0")
                {
                    result[0] = "-1";
                    result[1] = "同步失败";
                    InLog("同步表数据结构失败",
                        "错误信息:" + ResultV_ExecSql[1] + "\r\nsql语句:" + ArrayToString_R(Ls_sql, "\r\n"), userID, DBNo);

                }
                else
                {
                    result[0] = "0";
                    result[1] = "同步成功";
                }
            }
            return result;
        }
        /// <summary>
        /// Sqlserver业务备份方法--重创backup表
        /// </summary>
        /// <param name="MainTable">主表</param>
        /// <param name="ChildTable">子表</param>
        [WebMethod]
        public string ReCreateBackUpTable(string MainTable, string ChildTable, string userID, string DBNo)
        {
            DBTools toolV = new DBTools();
             
            // Returns the string from DBTools.CreateBackUpTable unchanged; ReCreateBackUpTable_Mul
            // passes that string on to ExecSQLS as a statement.
            return toolV.CreateBackUpTable(MainTable, ChildTable, userID, DBNo);
        }
        /// <summary>
        /// Sqlserver业务备份方法—重创backup表（多个）
        /// </summary>
        /// <param name="TableList">json格式串，主表：备份表为1条记录的键值对</param>
        [WebMethod]
        public string[] ReCreateBackUpTable_Mul(string TableList, string userID, string DBNo)
        {
            string[] result = new string[2];
            List<string> Ls_sql = new List<string>();
            //反序列化 读取json 生成主表：备份表字典数据
            Dictionary<string, string> dic =
                Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(TableList);
            // Each pair adds one entry, even an empty one, so Ls_sql.Count equals the number of
            // pairs, and the "1" branch is reached only when TableList has no pairs.
            foreach (string key in dic.Keys)
            {
                Ls_sql.Add(ReCreateBackUpTable(key, dic[key], userID, DBNo));
            }
            if (Ls_sql.Count > 0)
            {
                // All statements are sent in one call; on failure, the log holds the error and
                // every statement joined by line breaks.
                string[] ResultV_ExecSql = ExecSQLS(Ls_sql.ToArray(), DBNo);
                if (ResultV_ExecSql[0] == "0")
                {
                    result[0] = "0";
                    result[1] = "操作成功";
                }
                else
                {
                    result[0] = "-1";
                    result[1] = "操作失败";
                    InLog("创建业务数据备份表失败","错误原因："+ResultV_ExecSql[1]+"\r\nsql语句:"+ArrayToString_R(Ls_sql, "\r\n"), userID, DBNo);
                }
            }
            else
            {
                result[0] = "1";
                result[1] = "没有需要创建的备份表";
                return result;
            }
            return result;
        }

        /// <summary>
        /// 每日库存备份
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        [WebMethod]
        public string[] DataBackUp_StockEveryDay(string userID, string DBNo)
        {
            // result[0] is "0" on success, "1" when today is already backed up and "-1" on
            // failure; every log call in this method passes "0" as the backup type.
            string[] result = new string[2];

            string sqlV = string.Empty;
            string MainTable = "wh_Stock";
            string ChildTable = "wh_stock_everyday";
            //获取数据备份条件
            sqlV = @"select  top 1  hzdate  from wh_stock_everyday where hzdate=convert(varchar(10),getdate(),120) ";
            // Converting getdate() with style 120 to varchar(10) gives today's date as yyyy-mm-dd,
            // so status "0" means at least one row for today already exists.
            string[,] ResultV = _QueryData(sqlV,DBNo);
            // An existing row for today ends the call with "1"; the copy happens only when no row
            // for today is present.
            if (ResultV[0, 0] == "0")
            {
                result[0] = "1";
                result[1] = "今日已有备份库存，无需多次备份";
                InLog_DataBackUp("每日库存备份失败", "今日已有备份库存，无需多次备份", userID, DBNo, "0");

                return result;
            }
            // Status "1" (no row for today) passes both checks and continues to the table and copy
            // steps.
            if (ResultV[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "检测当日是否已备份库存失败";
                InLog_DataBackUp("每日库存备份，创建表【" + MainTable + "】的备份表【" + ChildTable + "】失败", "错误信息:" + ResultV[0, 1] + "\r\nsql语句:" + sqlV, userID, DBNo,"0");

                return result;

            }


            DBTools toolV = new DBTools();
            // WarehouseV is the column list from GetStockEvery_HZDate that the copy in step 3
            // receives.
            List<Copy_ColInfo> WarehouseV = toolV.GetStockEvery_HZDate();

            List<Copy_ColInfo> kl_ColumnReplace = new List<Copy_ColInfo>();
            sqlV = "select * from sysobjects where name='" + ChildTable + "'";
            // A sysobjects lookup by name: status "1" means ChildTable does not exist yet, and "0"
            // means it does.
            ResultV = _QueryData(sqlV, DBNo);
            //1、不存在即新建

            if (ResultV[0, 0] == "1")
            {
                //获取备份标准结果集
                TableInfo tbInfo_Master = toolV.GetTableInfo(MainTable, userID, DBNo);
                // Unlike CopyData_Table, the new table starts from the stock-specific default
                // column set.
                List<ColumnInfo> bak_stand = toolV.GetBackUP_Column_StockEveryDay();//获取备份表默认的必须列
                List<ColumnInfo> bak_replace = new List<ColumnInfo>();
                // Each column in kl_ColumnReplace that is not already among the default columns is
                // added as a varchar column of length 200.
                if (kl_ColumnReplace.Count > 0)
                {
                    foreach (Copy_ColInfo kl_col in kl_ColumnReplace)
                    {
                        bool ifhas = false;
                        foreach (ColumnInfo col in bak_stand)
                        {
                            // Names are compared case-insensitively, so "HZDATE" matches "hzdate"
                            // and is not added twice.
                            if (col.ColName.ToLower() == kl_col.ColName.ToLower())
                            {
                                ifhas = true;
                                break;
                            }
                        }
                        if (!ifhas)
                        {
                            bak_replace.Add(toolV.GetColumnInfo(kl_col.ColName, "varchar", 200, 0));
                        }
                    }
                }
                if (bak_replace.Count > 0)
                {
                    foreach (ColumnInfo col in bak_replace)
                    {
                        bak_stand.Add(col);
                    
                    }
                }

                // The create statement combines the master table's information with the default
                // and added columns, and it is executed right away.
                sqlV = tbInfo_Master.GetCreateTableSql_Clean(ChildTable, bak_stand);
                string[] ResultV_ExecSql_CreateTable = ExecSQL(sqlV,DBNo);
                if (ResultV_ExecSql_CreateTable[0] != "0")
                {
                    //0标记 -1-失败 0 成功         
                    result[0] = "-1";
                    InLog_DataBackUp("每日库存备份，创建表【" + MainTable + "】的备份表【" + ChildTable + "】失败", "错误信息:" + ResultV_ExecSql_CreateTable[1] + "\r\nsql语句:" + sqlV, userID, DBNo, "0");

                    return result;
                }
            }
                //2、存在则同步结构
            else if (ResultV[0, 0] == "0")
            {
                // When the table exists, "A" means its columns need no change, "0" carries the
                // alignment SQL in element 1, and any other status is a failure with its message
                // in element 1.
                string[] ifEqual = toolV.TableColumn_Synchronization(MainTable,ChildTable, userID, DBNo, kl_ColumnReplace);

                if (ifEqual[0] == "A")
                {
                    //无需同步
                }
                else if (ifEqual[0] == "0")
                {
                    sqlV = ifEqual[1];
                    string[] ResultV_ExecSql = ExecSQL(sqlV,DBNo);//同步结构
                    //执行同步失败
                    if (ResultV_ExecSql[0] != "0")
                    {                       
                        //0标记 -1-失败 0 成功         
                        result[0] = "-1";
                        InLog_DataBackUp("每日库存备份，同步表【" + MainTable + "】与备份表【" + ChildTable + "】的字段失败", "错误信息:" + ResultV_ExecSql[1] + "\r\nsql语句:" + sqlV, userID, DBNo, "0");

                        return result;
                    }
                }
                else
                {
                    result[0] = "-1";
                    InLog_DataBackUp("每日库存备份，同步表【" + MainTable + "】与备份表【" + ChildTable + "】的字段失败", "错误信息:" + ifEqual[1], userID, DBNo, "0");

                    return result;
                }
            }
            else if (ResultV[0, 0] == "-1")
            {
                result[0] = "-1";
                InLog_DataBackUp("每日库存备份，检查备份表【" + ChildTable + "】是否存在失败", "错误信息:" + ResultV[0, 1] + "\r\nsql语句:" + sqlV, userID, DBNo, "0");

                return result;
            }

            //3、备份数据
            string[] ResultV_ExecSql_Backup = toolV.CopyData_Table(MainTable, ChildTable,WarehouseV, "", userID, DBNo, true);
            if (ResultV_ExecSql_Backup[0] == "0")
            {
                //0标记 -1-失败 0 成功
                result[0] = "0";
                result[1] = "每日库存备份成功";
                InLog_DataBackUp("每日库存备份成功", "每日库存备份成功", userID, DBNo, "0");
            }
            else
            {
                //0标记 -1-失败 0 成功

                result[0] = "-1";
                result[1] = "每日库存备份失败";
                InLog_DataBackUp("每日库存备份，执行备份语句失败,请查看业务操作日志表", "错误信息:" + ResultV[0,1] + "\r\nsql语句:" + sqlV, userID, DBNo, "0");
            }

            return result;


        }
        /// <summary>
        /// Sqlserver业务备份方法——Copy表数据
        /// </summary>
        /// <param name="MainTable">主表</param>
        /// <param name="ChildTable">子表</param>
        /// <param name="DoType">标准替换字段的类型</param>
        /// <param name="MainTableSqlWhere">查询条件</param>
        /// <param name="userID">用户Id</param>
        /// <param name="DBNo">服务器编码</param>
        /// <param name="ReplaceColumn">强制替换字段</param>
        /// <param name="IsExec">转语句后是否执行</param>
        /// <returns></returns>
        [WebMethod]
        public string[] CopyData_Table(string MainTable, string ChildTable, string DoType, string MainTableSqlWhere,
            string userID, string DBNo,bool IsExec = false, string ReplaceColumn = "")
        {

            // Works in three steps: merge the standard and override columns, make sure ChildTable
            // exists with matching columns, and then hand the copy to DBTools.
            string[] result = new string[2];

            DBTools toolV = new DBTools();

            // Starts from the standard replacement columns for DoType; the override block below
            // may replace entries in this list.
            List<Copy_ColInfo> CommonCopy_Column = toolV.GetBackUpColumn_Replace_Standard(DoType,userID);//标准性字段
            List<Copy_ColInfo> ColumnWithReplace_Original = new List<Copy_ColInfo>();//替换字段
            if (ReplaceColumn != string.Empty)
            {
                //强制替换
                ColumnWithReplace_Original = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Copy_ColInfo>>(ReplaceColumn);
                // Matches are first gathered into ReColumn because removing from CommonCopy_Column
                // while iterating over it with foreach would throw InvalidOperationException.
                List<Copy_ColInfo> ReColumn = new List<Copy_ColInfo>();

                foreach (Copy_ColInfo kl in ColumnWithReplace_Original)//重复的字段
                {
                    foreach (Copy_ColInfo copy in CommonCopy_Column)//标准中的字段
                    {
                        string Colname = copy.ColName;
                        if (Colname.ToLower() == kl.ColName.ToLower())
                        {
                            // The entry is taken from CommonCopy_Column itself, so the Remove
                            // below finds that same object.
                            ReColumn.Add(copy);
                            break;
                        }
                    }

                }
                if (ReColumn.Count > 0)
                {
                    foreach (Copy_ColInfo cc in ReColumn)
                    {
                        if (CommonCopy_Column.Contains(cc))
                        {
                            CommonCopy_Column.Remove(cc);
                        }
                    }
                }
                if (ColumnWithReplace_Original.Count > 0)
                {
                    foreach (Copy_ColInfo cc in ColumnWithReplace_Original)
                    {
                        CommonCopy_Column.Add(cc);
                    }
                }



            }
            // ChildTable has its single quotes doubled before it is placed in the name literal;
            // status "1" means the table is missing and "0" means it exists.
            string sqlV = "select * from sysobjects where name='" + (ChildTable ?? string.Empty).Replace("'", "''") + "'";
            string[,] ResultV = _QueryData(sqlV,DBNo);
            //1、
            if (ResultV[0, 0] == "1")
            {
                //获取备份标准结果集
                TableInfo tbInfo_Master = toolV.GetTableInfo(MainTable, userID, DBNo);
                // A new table gets the standard default columns plus each override column not
                // already among them, added as varchar of length 200.
                List<ColumnInfo> bak_stand = toolV.GetBackUP_Column_Standard();//获取备份表默认的必须列
                List<ColumnInfo> bak_replace = new List<ColumnInfo>();
                if (ColumnWithReplace_Original.Count > 0)
                {
                    foreach (Copy_ColInfo kl_col in ColumnWithReplace_Original)
                    {
                        bool ifhas = false;
                        foreach (ColumnInfo col in bak_stand)
                        {
                            if (col.ColName.ToLower() == kl_col.ColName.ToLower())
                            {
                                ifhas = true;
                                break;
                            }
                        }
                        if (!ifhas)
                        {
                            bak_replace.Add(toolV.GetColumnInfo(kl_col.ColName, "varchar", 200, 0));
                        }
                    }
                }
                if (bak_replace.Count > 0)
                {
                    foreach (ColumnInfo col in bak_replace)
                    {
                        bak_stand.Add(col);

                    }
                }

                // The create statement is built from MainTable's information and the merged column
                // list, then executed; on failure the method returns "-1" and logs the statement.
                sqlV = tbInfo_Master.GetCreateTableSql_Clean(ChildTable, bak_stand);
                string[] ResultV_ExecSql_CreateTable = ExecSQL(sqlV,DBNo);
                if (ResultV_ExecSql_CreateTable[0] != "0")
                {
                 
                    //0标记 -1-失败 0 成功         
                    result[0] = "-1";
                    string[] s_resultcreateTable = new[] {"创建表【",MainTable,"】的备份表【",ChildTable,"】失败" };
                    InLog(string.Concat(s_resultcreateTable), "错误信息:" + ResultV_ExecSql_CreateTable[1] + "\r\nsql语句:" + sqlV, userID, DBNo);
                  
                    return result;
                }
            }

            //2、
            else if (ResultV[0, 0] == "0")
            {
                // The merged column list, including the overrides, is passed so that
                // synchronisation works from the same columns the copy will use.
                string[] ifEqual = toolV.TableColumn_Synchronization(MainTable, ChildTable, userID, DBNo, CommonCopy_Column);

                if (ifEqual[0] == "A")
                {
                    //无需同步
                }
                else if (ifEqual[0] == "0")
                {
                    sqlV = ifEqual[1];
                    string[] ResultV_ExecSql = ExecSQL(sqlV,DBNo);//同步结构

                    if (ResultV_ExecSql[0] != "0")//执行同步失败
                    {
                    
                        //0标记 -1-失败 0 成功         
                        result[0] = "-1";
                        string[] s_resultcreateTable = new[] { "同步表【", MainTable, "】与备份表【", ChildTable, "】的字段失败" };
                        InLog(string.Concat(s_resultcreateTable), "错误信息:" + ResultV_ExecSql[1] + "\r\nsql语句:" + sqlV, userID, DBNo);

                      
                        return result;
                    }
                }
                else
                {
                    result[0] = "-1";
                    string[] s_resultcreateTable = new[] { "同步表【", MainTable, "】与备份表【", ChildTable, "】的字段失败" };
                    InLog(string.Concat(s_resultcreateTable), "错误信息:" + ifEqual[1], userID, DBNo);
                    return result;
                }
            }
            else if (ResultV[0, 0] == "-1")
            {
                result[0] = "-1";
                // A failed existence check stops the method before any table change or copy.
                InLog("检查备份表【" + ChildTable + "】是否存在失败", "错误信息:" + ResultV[0, 1] + "\r\nsql语句:" + sqlV, userID, DBNo);
                return result;
            }
            //3、备份数据
            return toolV.CopyData_Table(MainTable, ChildTable, CommonCopy_Column, MainTableSqlWhere, userID, DBNo, IsExec);
        }

        /// <summary>
        /// 将List转化为字符串，并以指定连接符相隔
        /// </summary>
        /// <param name="array"></param>
        /// <returns></returns>
        public string ArrayToString_R(List<string> array,string Flag)
        {
            // Puts Flag between items and not after the last one, giving the same output as
            // string.Join; for example, ["a","b","c"] with "\r\n" gives "a\r\nb\r\nc", and an
            // empty list gives "".
            string str = string.Empty;
            int intV = array.Count;
            for (int i = 0; i < intV; i++)
            {
                if (i == (intV - 1))
                {
                    str += array[i];
                }
                else
                {
                    str += array[i] + Flag;
                }
            }
            return str;
        }
        #endregion

   
       #region 供数据同步\备份提供数据结构的接口
              /// <summary>
              /// Passes TableName and SqlWhere straight to DBTools.GetInsertSql_ByWhere and returns
              /// its array unchanged.
              /// </summary>
              [WebMethod]
        public string[] GetInStr(string TableName, string SqlWhere, string userID, string DBNo)
        {
            DBTools toolV = new DBTools();
            return toolV.GetInsertSql_ByWhere(TableName, SqlWhere, userID, DBNo);
        }
         /// <summary>
        /// 基于insert方法——日志模式
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="SqlWhere">限定条件(可以为空)</param>
        [WebMethod]
        public string[] GetInStr_BaseLog(string TableName, string SqlWhere, string userID, string DBNo)
        {
            // Same pass-through as GetInStr, but to the log-mode variant
            // GetInsertSql_ByWhere_BaseLog.
            DBTools toolV = new DBTools();
            return toolV.GetInsertSql_ByWhere_BaseLog(TableName, SqlWhere, userID, DBNo);
        }

     
        #endregion
    }
}
