/*
 * Builds, and sometimes runs, SQL Server statements that copy rows within or between tables, bring
 * a table's columns in line with another table, back up and purge old rows, and export rows as
 * INSERT ... VALUES scripts. Column metadata is read from syscolumns, sysobjects and systypes into
 * TableInfo objects (or a plain comma list), and the TableInfo helpers supply column lists and
 * statement halves. The copy builders wrap each column name in a $-delimited select list, swap in
 * per-column values, then assemble INSERT ... SELECT text. All execution and error logging goes
 * through the WmsImpl instance in api. Most methods return a string array whose element 0 is a
 * status ("0" success, "1" or "-1" failure, "A" nothing to do or SQL returned unexecuted) and
 * whose element 1 is a message or SQL text.
 */
using DevComponents.DotNetBar;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace WMSService.Tools
{
    /// <summary>
    /// Instances hold only the numeric type list, the two marker strings and the helper objects,
    /// and none of the methods here write to those fields, so one instance can serve successive
    /// calls.
    /// </summary>
    public class DBTools
    {

        /// <summary>
        /// Names of SQL Server types whose values are written without quotes. checkIsNumber matches
        /// them case-insensitively, but CopyData_Table and the two export methods use
        /// List.Contains, which is case-sensitive.
        /// </summary>
        private List<string> NumberType = new List<string>() { "int", "money", "bigint", "numeric", "smallint", "smallmoney", "tinyint", "decimal" };
        /// <summary>
        /// Every query, statement execution and InLog error record in this class goes through this
        /// object.
        /// </summary>
        WmsImpl api = new WmsImpl();
        /// <summary>
        /// Only IfNull is used: its result is compared with "" to choose defaults, such as "=" for
        /// a blank Operator or 0 for a blank precision or scale.
        /// </summary>
        public PrivateFunc _pf = new PrivateFunc();
        /// <summary>
        /// Wraps each lowercased column name in a generated select list, so "code,qty" becomes
        /// "$code$,$qty$". A replacement then matches a whole flagged name, and replacing $qty$
        /// cannot touch $qtyout$. Flags left on columns that were not replaced are stripped before
        /// the statement is assembled.
        /// </summary>
        private string ReplaceFlag = "$";//用于搭配套为表的插入字段
        /// <summary>
        /// In CopyTable_Mul, a WHERE value containing this marker, or an insert value starting with
        /// it, is emitted as raw SQL in parentheses with the marker removed.
        /// GetCopy_ColInfo_Function prepends it.
        /// </summary>
        public string FunctionFlag = "@";//标记后的数据使用sql函数，不单独处理
        #region 拷贝表
        /// <summary>
        /// 根据SQL条件将一个表内数据复制到一个表中，通过Params替换相应的列
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Params">json格式，表示替换的列名与数值</param>
        /// <param name="Sqlwhere">拷贝的数据条件</param>
        /// <param name="DBNo">数据库标记</param>
        /// <returns></returns>
        public string[] CopyTable(string TableName, string Params, string sqlwhere, string userID, string DBNo)
        {
            // Element 0 is the status and element 1 the message. Errors from the column lookup are
            // returned in that lookup's own array instead.
            string[] returns = new string[2];
            string sql = string.Empty;
            //获取表列名
            string[] colnames = GetTableColumnsList(TableName, userID, DBNo);
            // A missing table ("1") or a failed metadata query ("-1") is passed straight back to
            // the caller.
            if (colnames[0] != "0")
            {
                return colnames;
            }
            // Non-identity column names in the table's own case, joined by commas. The same list
            // is used as the INSERT target and, once flagged, as the SELECT list, so every column
            // not replaced copies itself.
            string oldColumn = colnames[1];
            // Lowercases the list, puts a flag before and after every comma and adds flags at both
            // ends. Example: "Code,Qty" becomes "$code$,$qty$".
            string newColumn = ReplaceFlag+oldColumn.ToLower().Replace(",", ReplaceFlag+"," + ReplaceFlag) + ReplaceFlag;
            string sqlwheres = string.Empty;
            //替换新列
            if (Params.Length > 0)
            {
                // Params is a JSON array of Copy_ColInfo. Each entry names a column whose copied
                // value is replaced by ColText.
                List<Copy_ColInfo> tmpdic = JsonConvert.DeserializeObject<List<Copy_ColInfo>>(Params);
                foreach (Copy_ColInfo item in tmpdic)
                {
                    Copy_ColInfo infoItem = item;
                    //解决插入新数据时，新列不存在导致插入失败问题
                    if (newColumn.IndexOf(infoItem.ColName.ToLower()) == -1)
                    {
                        // A name absent from the list is skipped. The test is a plain substring
                        // search, so a name that only occurs inside another column's name also
                        // passes, but its flagged Replace then finds nothing and the list stays
                        // unchanged.
                        continue;
                    }
                    // For numeric types, ToSqlValue leaves "12.5" or "null" unquoted and quotes
                    // anything that does not parse, such as "abc" becoming 'abc'.
                    if (checkIsNumber(infoItem.ColType))
                    {
                        newColumn = newColumn.Replace(ReplaceFlag+infoItem.ColName.ToLower() + ReplaceFlag, ToSqlValue(infoItem.ColText, true));
                    }
                    else
                    {
                        // Non-numeric text starting with "$&$" is placed into the select list as
                        // written, with no quoting.
                        if (infoItem.ColText.ToLower().StartsWith("$&$"))
                        {
                            newColumn = newColumn.Replace(ReplaceFlag+infoItem.ColName.ToLower() + ReplaceFlag, infoItem.ColText);
                        }
                        else
                        {
                            newColumn = newColumn.Replace(ReplaceFlag+infoItem.ColName.ToLower() + ReplaceFlag, ToSqlValue(infoItem.ColText, false));
                        }
                    }
                }
            }
            // Removes the remaining flags, so columns that were not replaced are selected under
            // their lowercased names.
            newColumn = newColumn.Replace(ReplaceFlag, "");
            if (sqlwhere.Length > 0)
            {
                // sqlwhere is also a JSON Copy_ColInfo array. Each entry becomes an ANDed equality
                // on a bracket-quoted column; for example
                // {ColName:"qty",ColType:"int",ColText:"5"} gives " and  [qty]=5". Operator is not
                // read here.
                List<Copy_ColInfo> tmpdic_w = JsonConvert.DeserializeObject<List<Copy_ColInfo>>(sqlwhere);
                foreach (Copy_ColInfo item in tmpdic_w)
                {
                    Copy_ColInfo infoItem = item;
                    if (checkIsNumber(infoItem.ColType))
                    {
                        sqlwheres = sqlwheres + " and  " + QuoteColumnName(infoItem.ColName) + "=" + ToSqlValue(infoItem.ColText, true);
                    }
                    else
                    {
                        sqlwheres = sqlwheres + " and  " + QuoteColumnName(infoItem.ColName) + "=" + ToSqlValue(infoItem.ColText, false);
                    }
                }
            }
            //sql插入语句
            sql = "insert into " + TableName + "(" + oldColumn + ") select " + newColumn + " from " + TableName + " where 1=1 " + sqlwheres;
            // Runs the single INSERT ... SELECT. A result[0] of "0" means it succeeded.
            string[] result = api.ExecSQL(sql, DBNo);
            if (result[0] == "0")
            {
                returns[0] = "0";
                returns[1] = "写入成功";
            }
            else
            {
                returns[0] = "1";
                // The failure message returned to the caller carries both the database error and
                // the full SQL text.
                returns[1] = "写入失败，原因" + result[1] + "\r\nsql语句：" + sql;
            }
            return returns;

        }

        /// <summary>
        /// 将多张表数据，根据sql语句与替换参数与特殊sql语句进行表数据插入操作，不支持递归
        /// </summary>
        /// <param name="tcc">需要操作的自己静态类，注：第一个为主表</param>
        /// <param name="userID">用户账号</param>
        /// <param name="DBNo">数据库标示</param>
        /// <param name="IsExec">值为true或false，默认为true，否则返回sql语句</param>
        /// <returns></returns>
        public string[] CopyTable_Mul(List<TableCopyClass> tcc, string userID, string DBNo, bool IsExec = true)
        {
            // The array is replaced with a longer one when IsExec is false.
            string[] returns = new string[2];
            string sql = string.Empty;
            // A null or empty list is rejected with status "1" before any metadata is read.
            if (tcc == null || tcc.Count <= 0)
            {
                returns[0] = "1";
                returns[1] = "请先传入数据";
                return returns;
            }
            // Declared outside the loop and only ever appended to, so conditions built for an
            // earlier table remain in the WHERE of every later table's statement. With a main
            // table filtered on billno, the second table's statement also carries that billno
            // condition.
            string sqlwhere_Top = string.Empty;
            // Statements are collected and run only after every table is built, so a metadata
            // failure on any table returns before anything executes.
            List<string> sqls = new List<string>();
            foreach (TableCopyClass item in tcc)
            {
                //获取表的所有字段信息
                TableInfo ti = GetTableInfo(item.TableName, userID, DBNo);
                // Null means the column query failed and was logged. An empty column list means
                // the table returned no column rows.
                if (ti == null)
                {
                    returns[0] = "-1";
                    returns[1] = "查询失败";
                    return returns;
                }
                if (ti.TableInfos.Count <= 0)
                {
                    returns[0] = "-1";
                    returns[1] = "数据不存在";
                    return returns;
                }
                //获取表的列名（全部）
                string oldColumn = ti.GetColumnList(false);
                //把列名变成变量方便数据的替换
                string newColumn = ReplaceFlag + oldColumn.ToLower().Replace(",", ReplaceFlag + "," + ReplaceFlag) + ReplaceFlag;
                // Ready-made sqlwhere_Top text is appended as is, and Param_Where and
                // sqlwhere_Plus are then ignored for this table.
                if (item.sqlwhere_Top != string.Empty)
                {
                    sqlwhere_Top += item.sqlwhere_Top;
                }
                else
                {
                    //拼接数据筛选条件
                    if (item.Param_Where != null)
                    {
                        foreach (Copy_ColInfo whitem in item.Param_Where)
                        {
                            Copy_ColInfo infoItem = whitem;
                            string coltype = infoItem.ColType;
                            // A blank Operator defaults to "=". Any other text, such as "<" or "
                            // like ", is placed between the column and the value unchanged.
                            string Operator = _pf.IfNull(infoItem.Operator) == "" ? "=" : infoItem.Operator;
                            // A type left blank is looked up in the table's metadata. An unknown
                            // column yields "", which is not numeric, so its value is quoted.
                            if (coltype == string.Empty)
                            {
                                coltype = GetColType(ti, infoItem.ColName);
                            }
                            //如果值中包含有函数，则直接转码后的sql作为查询条件
                            if (infoItem.ColText.IndexOf(FunctionFlag) != -1)
                            {
                                // All markers are removed and the rest is wrapped in parentheses.
                                // Example: ColName "billdate", Operator "<", ColText "@getdate()"
                                // gives " and  billdate< (getdate() ) ". Unlike CopyTable, the
                                // column name is not bracket-quoted.
                                sqlwhere_Top = sqlwhere_Top + " and  " + infoItem.ColName + Operator + " ("+infoItem.ColText.Replace(FunctionFlag,"")+" ) ";
                            }
                            else
                            {
                                //是数字的直接处理
                                if (checkIsNumber(coltype))
                                {
                                    // Empty numeric text becomes the literal null. Other text goes
                                    // through ToSqlValue, so "7" stays 7 and "x7" becomes 'x7'.
                                    sqlwhere_Top += " and  " + infoItem.ColName + Operator + (infoItem.ColText == "" ? "null" : ToSqlValue(infoItem.ColText, true));
                                }
                                else
                                {
                                    //判断是否为null，如果是null则order by 不需要带单引号，否则反之
                                    if (infoItem.ColText.ToLower() == "null")
                                    {
                                        // Text equal to "null" in any case is written unquoted.
                                        sqlwhere_Top = sqlwhere_Top + " and  " + infoItem.ColName + Operator + " " + infoItem.ColText + " ";
                                    }
                                    else
                                    {
                                        sqlwhere_Top = sqlwhere_Top + " and  " + infoItem.ColName + Operator + " " + ToSqlValue(infoItem.ColText, false) + " ";
                                    }
                                }
                            }
                        }
                    }
                    //加入最后的额外条件
                    if (item.sqlwhere_Plus != string.Empty)
                    {
                        // Appended after the Param_Where conditions, so it must begin with its own
                        // " and ".
                        sqlwhere_Top += item.sqlwhere_Plus;
                    }
                }
                //替换相应的字段
                foreach (Copy_ColInfo theitem in item.Param_Insert)
                {
                    Copy_ColInfo infoItem = theitem;
                    //解决插入新数据时，新列不存在导致插入失败问题
                    if (newColumn.IndexOf(infoItem.ColName.ToLower()) == -1)
                    {
                        continue;
                    }
                    string coltype = infoItem.ColType;
                    if (coltype == string.Empty)
                    {
                        coltype = GetColType(ti, infoItem.ColName);
                    }
                    // Here the marker must start the value, unlike the WHERE case, where it may
                    // appear anywhere. Example: "@getdate()" replaces $billdate$ with "
                    // (getdate()) ".
                    if (infoItem.ColText.ToLower().StartsWith(FunctionFlag))
                    {
                        newColumn = newColumn.Replace(ReplaceFlag + infoItem.ColName.ToLower() + ReplaceFlag, " (" + infoItem.ColText.Replace(FunctionFlag, "") + ") ");
                    }
                    else
                    {
                        if (checkIsNumber(coltype))
                        {
                            // Empty numeric text becomes null; otherwise ToSqlValue decides
                            // whether to quote.
                            newColumn = newColumn.Replace(ReplaceFlag + infoItem.ColName.ToLower() + ReplaceFlag, infoItem.ColText == "" ? "null" : ToSqlValue(infoItem.ColText, true));
                        }
                        else
                        {
                            //判断是否为null，如果是null则order by 不需要带单引号，否则反之,等于当做函数处理
                            if (infoItem.ColText.ToLower() == "null")
                            {
                                // A case-insensitive "null" is inserted as written, so the column
                                // receives SQL NULL rather than the string.
                                newColumn = newColumn.Replace(ReplaceFlag + infoItem.ColName.ToLower() + ReplaceFlag, infoItem.ColText ?? "");
                            }
                            else
                            {
                                // Other text is quoted with embedded single quotes doubled, so
                                // O'Neil becomes 'O''Neil'.
                                newColumn = newColumn.Replace(ReplaceFlag + infoItem.ColName.ToLower() + ReplaceFlag, "'" + infoItem.ColText.Replace("'", "''") + "'");
                            }
                        }
                    }
                }
                // Strips the flags left on columns that were not replaced, so they copy
                // themselves.
                newColumn = newColumn.Replace(ReplaceFlag, "");
                //sql插入语句
                sql = "insert into " + item.TableName + "(" + oldColumn + ") select " + newColumn + " from " + item.TableName + " where 1=1 " + sqlwhere_Top;
                // Statements keep the order of tcc, which ExecSQLS receives unchanged.
                sqls.Add(sql);
            }
            if (!(sqls.Count > 0))
            {
                returns[0] = "1";
                returns[1] = "没有可操作的数据";
                return returns;
            }
            // When executing, all statements go to ExecSQLS in one call. On failure the caller
            // gets only a generic message, and the database error is written to the log.
            if (IsExec)
            {
                string[] result = api.ExecSQLS(sqls.ToArray(), DBNo);
                if (result[0] == "0")
                {
                    returns[0] = "0";
                    returns[1] = "操作成功";
                }
                else
                {
                    returns[0] = "1";
                    returns[1] = "操作失败";
                    api.InLog("写入表数据失败", "错误信息" + result[1], userID, DBNo);
                }
            }
            else
            {
                // When not executing, the array holds n+1 elements: "0" and then each statement.
                // Two tables give {"0", sql1, sql2}.
                returns = new string[sqls.Count + 1];
                returns[0] = "0";
                for (int i = 0; i < sqls.Count; i++)
                {
                    returns[i + 1] = sqls[i];
                }

            }
            return returns;
        }

        /// <summary>
        /// 以主表为准同步子表的列结构，生成子表新增列与修改列类型的语句
        /// </summary>
        /// <param name="MainTable">主表</param>
        /// <param name="ChildTable">子表</param>
        /// <param name="userID">用户账号</param>
        /// <param name="DBNo">数据连接</param>
        /// <param name="CustColumn">子表需要额外增加的列</param>
        /// <returns>[0]为A表示无需同步，为0时[1]为同步语句</returns>
        public string[] TableColumn_Synchronization(string MainTable, string ChildTable, string userID, string DBNo, List<Copy_ColInfo> CustColumn = null)
        {
            // Element 1 stays null when the status is "A".
            string[] returns = new string[2];
            string sql = string.Empty;
            string addColumns = string.Empty;
            string alterColumns = string.Empty;
            // isID is true, so identity columns are compared and synchronised as well.
            TableInfo MainInfo = GetTableInfo(MainTable, userID, DBNo, true);
            if (MainInfo == null)
            {
                returns[0] = "-1";
                returns[1] = MainTable + "查询失败";
                return returns;
            }
            if (MainInfo.TableInfos == null || MainInfo.TableInfos.Count <= 0)
            {
                returns[0] = "-1";
                returns[1] = MainTable + "数据不存在";
                return returns;
            }
            TableInfo ChildInfo = GetTableInfo(ChildTable, userID, DBNo, true);
            if (ChildInfo == null)
            {
                returns[0] = "-1";
                returns[1] = ChildTable + "查询失败";
                return returns;
            }
            if (ChildInfo.TableInfos.Count <= 0)
            {
                returns[0] = "-1";
                returns[1] = ChildTable + "数据不存在";
                return returns;
            }
            // Main names keep their case and each is lowercased before the lookup in the child
            // list, which is requested with the true flag.
            List<string> MainColumnList = MainInfo.GetColumnList(false).Split(',').ToList();
            List<string> ChildColumnList = ChildInfo.GetColumnList(true).Split(',').ToList();
            foreach (string item in MainColumnList)
            {
                if (ChildColumnList.Contains(item.ToLower()))
                {
                    //列类型不一致时修改子表列类型
                    if (MainInfo.GetColumnType_All(item, true) != ChildInfo.GetColumnType_All(item, true))
                    {
                        alterColumns += "alter table " + ChildTable + " alter column " + item + " " + MainInfo.GetColumnType_All(item, true) + ";";
                    }
                }
                else
                {
                    //子表不存在的列需要新增
                    addColumns += item + " " + MainInfo.GetColumnType_All(item, true) + ",";
                }
            }
            if (CustColumn != null && CustColumn.Count > 0)
            {
                // Custom columns the child lacks are added as varchar(200), whatever type they
                // hold in the main table.
                List<string> CustColumnList = GetColumnName_ColumnInfo(CustColumn).Split(',').ToList();
                foreach (string item in CustColumnList)
                {
                    if (!ChildColumnList.Contains(item.ToLower()))
                    {
                        addColumns += item + " varchar(200),";
                    }
                }
            }
            // "A" tells the caller the structures already match and there is no statement to run.
            if (addColumns == string.Empty && alterColumns == string.Empty)
            {
                returns[0] = "A";
            }
            else
            {
                if (addColumns != string.Empty)
                {
                    // Drops the trailing comma and puts all additions into one ALTER TABLE ADD
                    // ahead of the ALTER COLUMN statements. Example: "alter table  T add memo
                    // <type>;alter table T alter column qty <type>;".
                    sql = "alter table  " + ChildTable + " add ";
                    sql += addColumns.Substring(0, addColumns.Length - 1) + ";";
                }
                returns[0] = "0";
                returns[1] = sql + alterColumns;
            }
            return returns;
        }

        /// <summary>
        /// 生成根据主表结构重建备份表的语句
        /// </summary>
        /// <param name="MainTable">主表</param>
        /// <param name="ChildTable">备份表</param>
        /// <param name="userID">用户账号</param>
        /// <param name="DBNo">数据连接</param>
        /// <returns></returns>
        public string CreateBackUpTable(string MainTable, string ChildTable, string userID, string DBNo)
        {
            // Returns, without running it, a batch that drops ChildTable if OBJECT_ID finds a user
            // table ('U') of that name and then creates it from MainTable's metadata, identity
            // columns included.
            TableInfo ti = GetTableInfo(MainTable, userID, DBNo, true);
            string sql = string.Empty;
            sql = "if (OBJECT_ID(N'" + ChildTable + "',N'U') is not null) drop table " + ChildTable + ";";
            sql += ti.GetCreateTableSql_Clean(ChildTable, null);
            return sql;
        }

        /// <summary>
        /// 生成数据备份语句，需要时同时生成删除主表数据的语句
        /// </summary>
        /// <param name="MainTable">主表</param>
        /// <param name="Childtable">备份表</param>
        /// <param name="SaveDay">保留天数</param>
        /// <param name="DateColumn">主表日期列</param>
        /// <param name="IsDelete">为Y时生成删除语句</param>
        /// <param name="MainTable_Sql">主表额外条件</param>
        /// <param name="MainTable_Link">关联表</param>
        /// <param name="MainTable_LinkColumn">主表关联列</param>
        /// <param name="LinkTable_Column">关联表关联列</param>
        /// <param name="LinkTable_DateColumn">关联表日期列</param>
        /// <param name="LinkTable_Sql">关联表额外条件</param>
        /// <param name="userID">用户账号</param>
        /// <param name="DBNo">数据连接</param>
        /// <returns>[1]为备份语句，[2]为删除语句</returns>
        public string[] DataBack(string MainTable, string Childtable, string SaveDay, string DateColumn, string IsDelete, string MainTable_Sql, string MainTable_Link, string MainTable_LinkColumn, string LinkTable_Column, string LinkTable_DateColumn, string LinkTable_Sql, string userID, string DBNo)
        {
            // Element 1 is the backup INSERT ... SELECT. Element 2 is filled only when IsDelete is
            // "Y". On the "-1" paths element 2 stays null.
            string[] returns = new string[3];
            string sql = string.Empty;
            TableInfo ti = GetTableInfo(MainTable, userID, DBNo, true);
            if (ti == null)
            {
                returns[0] = "-1";
                returns[1] = MainTable + "查询失败";
                return returns;
            }
            if (ti.TableInfos.Count <= 0)
            {
                returns[0] = "-1";
                returns[1] = MainTable + "数据不存在";
                return returns;
            }
            // The INSERT header for Childtable is followed by the select built from MainTable's
            // metadata. "where 1=1 " lets every later condition start with "and".
            sql = ti.GetInsertSql_UpHalf(Childtable);
            sql += ti.GetSelectSql_NoWhere("") + " where 1=1 ";
            if (SaveDay != string.Empty && DateColumn != string.Empty)
            {
                // Keeps only rows older than the cutoff. SaveDay "30" and DateColumn "billdate"
                // give " and  billdate < dateadd(d,-30,dbo.getdatetime('date'))  ".
                sql += " and  " + DateColumn + " < dateadd(d,-" + SaveDay + ",dbo.getdatetime('date'))  ";
            }
            // Any "$SaveDay$" token in the extra condition becomes the retention count. The text
            // is appended directly, so it needs its own leading " and ".
            sql += MainTable_Sql.Replace("$SaveDay$", SaveDay);
            if (MainTable_Link != string.Empty)
            {
                // Restricts main rows to link values whose linked row is older than the cutoff;
                // LinkTable_Sql is appended inside that subquery.
                sql += " and " + MainTable_LinkColumn + " in (select distinct " + LinkTable_Column + " from  " + MainTable_Link + " where " + LinkTable_DateColumn + " < dateadd(d,-" + SaveDay + ",dbo.getdatetime('date')) " + LinkTable_Sql + " )";
            }
            returns[0] = "0";
            returns[1] = sql;
            // The delete uses only the first cutoff available: the main date column with
            // MainTable_Sql, otherwise the linked-table subquery, otherwise MainTable_Sql alone.
            // Its WHERE therefore need not repeat every condition of the backup.
            if (IsDelete == "Y")
            {
                if (DateColumn != string.Empty)
                {
                    sql = "delete from " + MainTable + " where  " + DateColumn + " < dateadd(d,-" + SaveDay + ",dbo.getdatetime('date'))  " + MainTable_Sql.Replace("$SaveDay$", SaveDay);
                }
                else if (LinkTable_DateColumn != string.Empty)
                {
                    sql = "delete from " + MainTable + " where  " + MainTable_LinkColumn + " in (select distinct " + LinkTable_Column + " from  " + MainTable_Link + " where " + LinkTable_DateColumn + " < dateadd(d,-" + SaveDay + ",dbo.getdatetime('date')) " + LinkTable_Sql + " )";
                }
                else
                {
                    sql = "delete from " + MainTable + " where 1=1 " + MainTable_Sql.Replace("$SaveDay$", SaveDay) + " ";
                }
                returns[2] = sql;
            }
            return returns;
        }

        /// <summary>
        /// 将主表数据全部拷贝到结构相同的子表
        /// </summary>
        /// <param name="MainTable">主表</param>
        /// <param name="ChildTable">子表</param>
        /// <param name="userID">用户账号</param>
        /// <param name="DBNo">数据连接</param>
        /// <param name="IsExec">为true时执行，否则返回sql语句</param>
        /// <returns></returns>
        public string[] CopyData_SameTable(string MainTable, string ChildTable, string userID, string DBNo, bool IsExec = false)
        {
            string[] returns = new string[2];
            // Identity columns are read too, so they are part of both the INSERT list and the
            // SELECT.
            TableInfo ti = GetTableInfo(MainTable, userID, DBNo, true);
            string sql = string.Empty;
            sql = ti.GetInsertSql_UpHalf(ChildTable);
            sql += ti.GetSelectSql_NoWhere("");
            // IsExec defaults to false, in which case the SQL is returned with status "A" and
            // nothing runs.
            if (IsExec)
            {
                string[] result = api.ExecSQL(sql, DBNo);
                if (result[0] == "0")
                {
                    returns[0] = "0";
                    returns[1] = "操作成功";
                }
                else
                {
                    returns[0] = "-1";
                    returns[1] = "操作失败";
                    // The database error and the SQL go to the log, while the caller gets only
                    // "操作失败".
                    api.InLog("表数据对拷失败", "错误信息:" + result[1] + "\r\nSQL语句:" + sql, userID, DBNo);
                }
            }
            else
            {
                returns[0] = "A";
                returns[1] = sql;
            }
            return returns;
        }

        /// <summary>
        /// 将主表数据拷贝到子表，子表中主表不存在的列通过替换列赋值
        /// </summary>
        /// <param name="MainTable">主表</param>
        /// <param name="ChildTable">子表</param>
        /// <param name="ReplaceList">替换列</param>
        /// <param name="MainTableSqlWhere">主表筛选语句</param>
        /// <param name="userID">用户账号</param>
        /// <param name="DBNo">数据连接</param>
        /// <param name="IsExec">为true时执行，否则返回sql语句</param>
        /// <returns></returns>
        public string[] CopyData_Table(string MainTable, string ChildTable, List<Copy_ColInfo> ReplaceList, string MainTableSqlWhere, string userID, string DBNo, bool IsExec = false)
        {
            string[] returns = new string[2];
            // Child columns that neither MainTable nor ReplaceList can supply are dropped from the
            // child metadata, so the INSERT lists only columns the SELECT can fill.
            TableInfo ti = GetTableInfo(ChildTable, userID, DBNo, true, CheckDifferenceColumn(MainTable, ChildTable, ReplaceList, userID, DBNo));
            string sql = string.Empty;
            sql = ti.GetInsertSql_UpHalf(ChildTable);
            // Builds a select over those child columns but reads FROM MainTable. Each ReplaceList
            // column then has its name in this text replaced by a value.
            string selectSql = ti.GetSelectSql_NoWhere(MainTable);
            // Substitution is a plain text replace over the whole select string, without the $
            // flags used elsewhere, so it affects every occurrence of ColName in that text.
            foreach (Copy_ColInfo item in ReplaceList)
            {
                string coltype = item.ColType;
                if (coltype == string.Empty)
                {
                    // A blank type is taken from the child table's metadata.
                    coltype = ti.GetColumnType(item.ColName, true);
                }
                // Numeric values are inserted as given, unquoted.
                if (NumberType.Contains(coltype))
                {
                    selectSql = selectSql.Replace(item.ColName, item.ColText);
                }
                else
                {
                    //f表示值为sql函数，不需要带单引号
                    if (item.Operator == "f")
                    {
                        selectSql = selectSql.Replace(item.ColName, item.ColText);
                    }
                    else
                    {
                        // Other values are quoted with inner quotes doubled. A null ColText
                        // becomes ''.
                        selectSql = selectSql.Replace(item.ColName, "'" + (item.ColText ?? "").Replace("'", "''") + "'");
                    }
                }
            }
            // MainTableSqlWhere is appended directly and so must carry its own WHERE keyword.
            sql = sql + selectSql + MainTableSqlWhere;
            if (IsExec)
            {
                string[] result = api.ExecSQL(sql, DBNo);
                if (result[0] == "0")
                {
                    returns[0] = "0";
                    returns[1] = "操作成功";
                }
                else
                {
                    returns[0] = "-1";
                    returns[1] = "操作失败";
                    api.InLog("表数据对拷失败", "错误信息:" + result[1] + "\r\nSQL语句:" + sql, userID, DBNo);
                }
            }
            else
            {
                returns[0] = "A";
                returns[1] = sql;
            }
            return returns;
        }

        /// <summary>
        /// 判断传入的字段类型是否为数字
        /// </summary>
        /// <param name="ColType">需要判断的列类型</param>
        /// <returns></returns>
        private bool checkIsNumber(string ColType)
        {
            foreach (string item in NumberType)
            {
                // Case-insensitive, so "INT" and "int" both count. A null ColType throws on
                // ToLower.
                if (item.ToLower() == ColType.ToLower())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Turns a value into a SQL literal. A null text is treated as "".
        /// </summary>
        private string ToSqlValue(string text, bool isNumber)
        {
            string value = text ?? "";
            decimal number;
            // When a numeric value is expected, "null" in any case or any invariant-culture
            // decimal (sign, point and exponent allowed) is returned bare. "1e3" and "-2.5" stay
            // as written; "1,000" fails the parse and becomes '1,000'.
            if (isNumber && (value.ToLower() == "null" || decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number)))
            {
                return value;
            }
            // Everything else is single-quoted with embedded quotes doubled.
            return "'" + value.Replace("'", "''") + "'";
        }

        private string QuoteColumnName(string name)
        {
            // Wraps a name in brackets and doubles any closing bracket, so "a]b" becomes "[a]]b]".
            // A null name gives "[]".
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }
        private string[] GetTableColumnsList(string TableName, string userID, string DBNo)
        {
            string[] retunrs = new string[2];
            String sql = string.Empty;
            // FOR XML PATH('') joins every name+',' into one string in a single row. colstat<>1 is
            // the filter the code elsewhere labels as removing the ID column.
            sql = "select a.name+',' from  syscolumns a,sysobjects b where  a.id=b.id and b.name='" + TableName.Replace("'", "''") + "' and colstat<>1 for xml path('') ";
            string[,] result = api._QueryData(sql, DBNo);
            // Row 0 of the result holds the status: "1" is reported as a missing table and "-1" as
            // a query failure, which is logged with the SQL.
            if (result[0, 0] == "1")
            {
                retunrs[0] = "1";
                retunrs[1] = "表" + TableName + "不存在";
                return retunrs;
            }
            if (result[0, 0] == "-1")
            {
                retunrs[0] = "-1";
                retunrs[1] = "操作失败，请重试";
                api.InLog("获取表内字段名称列表失败", "错误信息:" + result[0, 1] + "\r\nsql语句:" + sql, userID, DBNo);
                return retunrs;
            }
            retunrs[0] = "0";
            // Row 1 holds the joined names; the trailing comma is cut off, so "a,b," becomes
            // "a,b".
            retunrs[1] = result[1, 0].Substring(0, result[1, 0].Length - 1);
            return retunrs;
        }

        /// <summary>
        /// 获取多张表的所有字段信息
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="userID">用户账号</param>
        /// <param name="DBNo">数据连接</param>
        /// <param name="isID">是否包含ID字段</param>
        /// <returns></returns>
        private List<TableInfo> GetTableInfo(List<TableCopyClass> TableNames, string userID, string DBNo, bool isID = false)
        {
            // Builds one TableInfo per listed table, in list order.
            List<TableInfo> tis = new List<TableInfo>();
            string sql = string.Empty;
            string isIDSql = string.Empty;
            if (!isID)
            {
                //去除ID字段
                isIDSql = " and colstat<>1  ";
            }
            foreach (TableCopyClass item in TableNames)
            {
                List<ColumnInfo> cols = new List<ColumnInfo>();
                string name = item.TableName;
                sql = "select a.name,a.prec,(select name from systypes where a.xusertype=systypes.xusertype) as type,a.scale from  syscolumns a,sysobjects b where  a.id=b.id and b.name='" + name.Replace("'", "''") + "' " + isIDSql;
                string[,] result = api._QueryData(sql, DBNo);
                if (result[0, 0] == "0")
                {
                    // Data rows start at index 1 because row 0 is the status row.
                    for (int i = 1; i < result.GetLongLength(0); i++)
                    {
                        ColumnInfo ci = new ColumnInfo();
                        ci.ColName = result[i, 0];
                        // A blank precision or scale is stored as 0 so int.Parse gets a number.
                        ci.Length = int.Parse(_pf.IfNull(result[i, 1]) == "" ? "0" : result[i, 1]);
                        ci.ColType = result[i, 2];
                        ci.Scale = int.Parse(_pf.IfNull(result[i, 3]) == "" ? "0" : result[i, 3]);
                        cols.Add(ci);
                    }
                    TableInfo tableinfo = new TableInfo();
                    tableinfo.TableName = name;
                    tableinfo.TableInfos = cols;
                    tis.Add(tableinfo);
                }
                else if (result[0, 0] == "-1")
                {
                    api.InLog("获取表" + name + "结构失败", "错误信息:" + result[0, 1] + "\r\nsql语句：" + sql, userID, DBNo);
                    // A failed query abandons all tables and returns null, even if earlier ones
                    // succeeded.
                    return null;
                }
                else
                {
                    // A missing table is only logged and skipped, so the list can be shorter than
                    // the input.
                    api.InLog("表" + name + "不存在", "错误信息:" + result[0, 1] + "\r\nsql语句：" + sql, userID, DBNo);
                }
            }
            return tis;
        }
        /// <summary>
        /// 获取单个表的所有字段信息
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="userID">用户账号</param>
        /// <param name="DBNo">数据连接</param>
        /// <param name="isID">是否包含ID字段</param>
        /// <returns></returns>
        public TableInfo GetTableInfo(string TableName, string userID, string DBNo, bool isID = false, List<string> NoReadColumn = null)
        {
            // When the query reports neither success nor failure, this object is returned without
            // a TableName. GetInsertSql_ByWhere uses that to detect a missing table.
            TableInfo tis = new TableInfo();
            List<ColumnInfo> cols = new List<ColumnInfo>();
            string sql = string.Empty;
            string isIDSql = string.Empty;
            // isID defaults to false, so identity columns are left out unless the caller asks for
            // them.
            if (!isID)
            {
                //去除ID字段
                isIDSql = " and colstat<>1  ";
            }
            //需要屏蔽的列不显示
            if (NoReadColumn != null && NoReadColumn.Count > 0)
            {
                string NoReadColumnNames = string.Empty;
                foreach (string item in NoReadColumn)
                {
                    NoReadColumnNames += item + ",";
                }
                // Joins the names and drops the last comma, then quotes each name. ["memo","flag"]
                // gives " and a.name not in ('memo','flag')".
                NoReadColumnNames = NoReadColumnNames.Substring(0, NoReadColumnNames.Length - 1);
                isIDSql += " and a.name not in ('" + NoReadColumnNames.Replace(",", "','") + "')";
            }
            
            sql = "select a.name,a.prec,(select name from systypes where a.xusertype=systypes.xusertype) as type,scale from  syscolumns a,sysobjects b where  a.id=b.id and b.name='" + TableName.Replace("'", "''") + "' " + isIDSql;
            string[,] result = api._QueryData(sql, DBNo);
            // Status "0" fills the column list from rows 1 onward, with blank precision or scale
            // read as 0.
            if (result[0, 0] == "0")
            {
                //获取字段列表
                for (int i = 1; i < result.GetLongLength(0); i++)
                {
                    ColumnInfo ci = new ColumnInfo();
                    ci.ColName = result[i, 0];
                    ci.Length = int.Parse(_pf.IfNull(result[i, 1]) == "" ? "0" : result[i, 1]);
                    ci.ColType = result[i, 2];
                    ci.Scale = int.Parse(_pf.IfNull(result[i, 3]) == "" ? "0" : result[i, 3]);
                    cols.Add(ci);
                }
                tis.TableName = TableName;
                tis.TableInfos = cols;
            }
            else if (result[0, 0] == "-1")
            {
                api.InLog("获取表" + TableName + "结构失败", "错误信息:" + result[0, 1] + "\r\nsql语句：" + sql, userID, DBNo);
                // Null signals a failed query; the cause is in the log.
                return null;
            }
            else
            {
                api.InLog("表" + TableName + "不存在", "错误信息:" + result[0, 1] + "\r\nsql语句：" + sql, userID, DBNo);
            }
            return tis;
        }

        /// <summary>
        /// 根据列名获取列的数据类型
        /// </summary>
        /// <param name="tbinfo">表列信息</param>
        /// <param name="ColName">列名</param>
        /// <returns></returns>
        private string GetColType(TableInfo tbinfo, string ColName)
        {
            // Case-insensitive lookup of the first matching column. Returns "" when none matches,
            // which checkIsNumber treats as non-numeric.
            string rtnstr = string.Empty;
            foreach (ColumnInfo item in tbinfo.TableInfos)
            {
                if (item.ColName.ToLower() == ColName.ToLower())
                {
                    rtnstr = item.ColType;
                    break;
                }
            }
            return rtnstr;
        }

        /// <summary>
        /// 获取复制表数的语句
        /// </summary>
        /// <param name="TableName">主表</param>
        /// <param name="sqlwhere_Top">主表的筛选语句</param>
        /// <param name="sqlwhere_Plus">语句后缀的筛选语句</param>
        /// <param name="Param_Insert">插入表主表字段替换</param>
        /// <param name="Param_Where">插入表子表字段替换</param>
        /// <returns></returns>
        public TableCopyClass GetTableSql(string TableName, string sqlwhere_Top = "", string sqlwhere_Plus = "", List<Copy_ColInfo> Param_Insert = null, List<Copy_ColInfo> Param_Where = null)
        {
            // Callers usually pass the "" defaults for the where texts, because CopyTable_Mul
            // tests them against string.Empty.
            TableCopyClass tm = new TableCopyClass();
            tm.TableName = TableName;
            tm.sqlwhere_Top = sqlwhere_Top;
            tm.sqlwhere_Plus = sqlwhere_Plus;
            tm.Param_Insert = Param_Insert;
            tm.Param_Where = Param_Where;
            return tm;
        }

        /// <summary>
        /// 生成复制表的字段替换结构[记得需要与另一表字段替换记录结合]
        /// </summary>
        /// <param name="ColName">列名</param>
        /// <param name="ColText">值</param>
        /// <param name="Operator">符号</param>
        /// <param name="ColType">数据类型，只有赋值为数字的时候才需要传</param>
        /// <returns></returns>
        public Copy_ColInfo GetCopy_ColInfo(string ColName, string ColText, string Operator = "=", string ColType = "")
        {
            // Operator doubles as a mode flag: CopyData_Table treats "f" as "ColText is a SQL
            // expression", and CopyTable_Mul uses it as the comparison symbol.
            Copy_ColInfo cpc = new Copy_ColInfo();
            cpc.ColName = ColName;
            cpc.ColText = ColText;
            cpc.Operator = Operator;
            cpc.ColType = ColType;
            return cpc;
        }

        /// <summary>
        /// 生成复制表的字段替换结构[用于说明ColText是一个sql函数而不是具体的值]
        /// </summary>
        /// <param name="ColName">列名</param>
        /// <param name="ColText">值</param>
        /// <param name="Operator">符号</param>
        /// <param name="ColType">数据类型，只有赋值为数字的时候才需要传</param>
        /// <returns></returns>
        public Copy_ColInfo GetCopy_ColInfo_Function(string ColName, string ColText, string Operator = "=", string ColType = "")
        {
            Copy_ColInfo cpc = new Copy_ColInfo();
            cpc.ColName = ColName;
            // The FunctionFlag prefix makes CopyTable_Mul emit ColText as raw SQL. The JSON-driven
            // CopyTable does not look for it.
            cpc.ColText = FunctionFlag+ColText;
            cpc.Operator = Operator;
            cpc.ColType = ColType;
            return cpc;
        }

        /// <summary>
        /// 创建一个新列
        /// </summary>
        /// <param name="ColName">列名</param>
        /// <param name="ColType">数据类型</param>
        /// <param name="Length">长度</param>
        /// <param name="Scale">精度</param>
        /// <returns></returns>
        public ColumnInfo GetColumnInfo(string ColName, string ColType, int Length, int Scale = 0)
        {
            // Plain column description, used to list extra columns for backup tables.
            ColumnInfo ci = new ColumnInfo();
            ci.ColName = ColName;
            ci.ColType = ColType;
            ci.Length = Length;
            ci.Scale = Scale;
            return ci;
        }
        /// <summary>
        /// 获取符合条件的表内容，生成insert into Table(columns) values(A,B,)(C,D)这样的语句
        /// </summary>
        /// <param name="TableName">筛选表名</param>
        /// <param name="SqlWhere">筛选语句</param>
        /// <param name="userID"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetInsertSql_ByWhere(string TableName, string SqlWhere, string userID, string DBNo)
        {
            string[] returns = new string[2];
            string sql = string.Empty;
            string insertsqlTmp1 = string.Empty;
            string insertsqlTmp2 = string.Empty;
            // NoLineSizeOne counts rows in the current batch and NosqlLineoutCount counts rows
            // overall. A batch closes when the first counter reaches 1000 or on the last row.
            int NoLineSizeOne = 1;//No的意思是计数，用于控制最多每次只支持1000行
            // Because the counter is reset to 1 and then incremented on the same row, later
            // batches close one row earlier. For 2500 rows the batches hold 1000, 999 and 501
            // rows.
            int NoLineSizeMax = 1000;
            List<string> AllTableInsertSqls = new List<string>();
            // Identity columns are excluded, so the script omits them.
            TableInfo ti = GetTableInfo(TableName, userID, DBNo);
            if (ti == null)
            {
                returns[0] = "-1";
                returns[1] = "表名或查询条件异常，请查看错误日志";
                return returns;
            }
            // A metadata object without a name means the column query returned neither success nor
            // failure, which is reported as a missing table.
            if (_pf.IfNull(ti.TableName) == string.Empty)
            {
                returns[0] = "1";
                returns[1] = "数据表【" + TableName + "】不存在";
                return returns;
            }
            insertsqlTmp1 = ti.GetInsertSql_UpHalf();
            // Maps each column name to its type so each value can be quoted or left bare.
            Dictionary<string, string> tiList = ti.GetColumnTypeList();
            sql = ti.GetSelectSql_NoWhere() + SqlWhere;

            // The first entry of the list carries errNO and errMsg, and data rows follow it.
            List<Dictionary<string, object>> table1 = api.QueryDataList(sql, DBNo);
            if (table1 == null)
            {
                returns[0] = "-1";
                returns[1] = "查询数据失败";
                api.InLog("查询数据失败", "sql语句" + sql, userID, DBNo);
                return returns;
            }
            if (table1.Count > 0)
            {
                if (table1[0]["errNO"] == "0")
                {
                    //去除第一个元素，第一个元素是错误信息
                    table1.RemoveAt(0);
                    // Total data rows once the status entry is removed, used to spot the last row.
                    int NosqlLineSizeMax = table1.Count();
                    int NosqlLineoutCount = 1;
                    string insertsqlTmp = string.Empty;
                    foreach (Dictionary<string, object> col in table1)
                    {
                        insertsqlTmp = "(";
                        int Count = col.Count;
                        int NocolCount = 1;
                        foreach (string item in col.Keys)
                        {
                            // Each row is visited in its dictionary key order, and that order must
                            // line up with the column list in the INSERT header.
                            string coltype = tiList[item];
                            if (NumberType.Contains(coltype))
                            {
                                // Empty numeric values become null; other numeric values are
                                // written as they are.
                                insertsqlTmp += col[item] == "" ? "null" : col[item];
                            }
                            else
                            {
                                //字段内如果存在单引号，需要替换为两个单引号
                                insertsqlTmp += "'" + col[item].ToString().Trim().Replace("'", "''") + "'";
                            }
                            // A comma goes between values but not after the last one, so a
                            // two-column row gives ('a',1).
                            if (NocolCount != Count)
                            {
                                insertsqlTmp += ",";
                                NocolCount++;
                            }
                        }
                        insertsqlTmp += ")";
                        if (NoLineSizeOne == NoLineSizeMax)
                        {
                            // A full batch becomes one INSERT with a VALUES list, and the buffer
                            // starts over.
                            insertsqlTmp2 += insertsqlTmp + "\r\n";
                            AllTableInsertSqls.Add(insertsqlTmp1 + "values\r\n" + insertsqlTmp2);
                            insertsqlTmp2 = string.Empty;
                            NoLineSizeOne = 1;
                        }
                        else
                        {
                            if (NosqlLineSizeMax == NosqlLineoutCount)
                            {
                                // The final row closes the last partial batch. break only ends the
                                // loop, which was finishing anyway.
                                insertsqlTmp2 += insertsqlTmp + "\r\n";
                                AllTableInsertSqls.Add(insertsqlTmp1 + "values\r\n" + insertsqlTmp2);
                                insertsqlTmp2 = string.Empty;
                                break;
                            }
                            else
                            {
                                // Rows inside a batch end with a comma and a line break, ready for
                                // the next row.
                                insertsqlTmp += ",\r\n";
                                insertsqlTmp2 += insertsqlTmp;
                            }
                        }
                        NoLineSizeOne++;
                        NosqlLineoutCount++;
                    }
                    // When the status entry was the only entry, no batch is built and both
                    // elements stay null.
                    if (AllTableInsertSqls.Count > 0)
                    {
                        returns[0] = "0";
                        foreach (string item in AllTableInsertSqls)
                        {
                            // Batches are joined without a separator; each ends with its closing
                            // row's line break.
                            returns[1] += item;
                        }
                    }
                }
                else
                {
                    // A non-zero status from the query layer is passed back with its message and
                    // logged.
                    returns[0] = table1[0]["errNO"].ToString();
                    returns[1] = table1[0]["errMsg"].ToString();
                    api.InLog("没有符合条件的数据", "sql语句" + sql, userID, DBNo);
                    return returns;
                }
            }
            else
            {
                // An empty list is reported as "no matching data" with status "1".
                returns[0] = "1";
                returns[1] = "没有符合条件的数据";
                api.InLog("没有符合条件的数据", "sql语句" + sql, userID, DBNo);
                return returns;
            }
            return returns;
        }

        /// <summary>
        /// 收集数据表导出成insert into的脚本的方法,此方法使用Base增加查询速度！前提是需要备份到Base结尾的表中，否则返回错误信息
        /// </summary>
        /// <param name="TableName">表名，要求是Base结尾</param>
        /// <param name="userID"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetInsertSql_ByWhere_BaseLog(string TableName, string SqlWhere, string userID, string DBNo)
        {
            string[] returns = new string[2];
            // Only table names ending exactly in this lowercase suffix are accepted, so
            // "stock_BASELOG" is rejected.
            string baseSign = "_baselog";
            if (!TableName.EndsWith(baseSign))
            {
                returns[0] = "1";
                returns[1] = "请输入以【" + baseSign + "】结尾的备份表表名";
                return returns;
            }
            // Cuts the name at the first occurrence of the suffix, so "stock_baselog" gives
            // "stock", whose metadata shapes the script.
            string tableName = TableName.Substring(0, TableName.IndexOf(baseSign));
            string sql = string.Empty;
            string insertsqlTmp1 = string.Empty;
            string insertsqlTmp2 = string.Empty;
            // Batching follows GetInsertSql_ByWhere: 1000 rows in the first batch, 999 in each
            // later full one, and the rest in the last.
            int NoLineSizeOne = 1;//No的意思是计数，用于控制最多每次只支持1000行
            int NoLineSizeMax = 1000;
            List<string> AllTableInsertSqls = new List<string>();
            TableInfo ti = GetTableInfo(tableName, userID, DBNo);
            if (ti == null)
            {
                returns[0] = "-1";
                returns[1] = "表名或查询条件异常，请查看错误日志";
                return returns;
            }
            if (_pf.IfNull(ti.TableName) == string.Empty)
            {
                returns[0] = "1";
                returns[1] = "数据表【" + TableName + "】不存在";
                return returns;
            }
            // The INSERT header and type map come from the base table, while the select below
            // reads the rows from the _baselog table.
            insertsqlTmp1 = ti.GetInsertSql_UpHalf();
            Dictionary<string, string> tiList = ti.GetColumnTypeList();
            // Passing TableName selects the base table's columns FROM the _baselog table, so the
            // script re-inserts backed-up rows into the base table's structure.
            sql = ti.GetSelectSql_NoWhere(TableName) + SqlWhere;
            List<Dictionary<string, object>> table1 = api.QueryDataList(sql, DBNo);
            if (table1 == null)
            {
                returns[0] = "-1";
                returns[1] = "查询数据失败";
                api.InLog("查询数据失败", "sql语句" + sql, userID, DBNo);
                return returns;
            }
            if (table1.Count > 0)
            {
                if (table1[0]["errNO"] == "0")
                {
                    //去除第一个元素，第一个元素是错误信息
                    table1.RemoveAt(0);
                    int NosqlLineSizeMax = table1.Count();
                    int NosqlLineoutCount = 1;
                    string insertsqlTmp = string.Empty;
                    foreach (Dictionary<string, object> col in table1)
                    {
                        insertsqlTmp = "(";
                        int Count = col.Count;
                        int NocolCount = 1;
                        foreach (string item in col.Keys)
                        {
                            string coltype = tiList[item];
                            if (NumberType.Contains(coltype))
                            {
                                // Same literal rules as the non-backup export: empty numbers
                                // become null, text is trimmed and quoted.
                                insertsqlTmp += col[item] == "" ? "null" : col[item];
                            }
                            else
                            {
                                //字段内如果存在单引号，需要替换为两个单引号
                                insertsqlTmp += "'" + col[item].ToString().Trim().Replace("'", "''") + "'";
                            }
                            if (NocolCount != Count)
                            {
                                insertsqlTmp += ",";
                                NocolCount++;
                            }
                        }
                        insertsqlTmp += ")";
                        if (NoLineSizeOne == NoLineSizeMax)
                        {
                            insertsqlTmp2 += insertsqlTmp + "\r\n";
                            AllTableInsertSqls.Add(insertsqlTmp1 + "values\r\n" + insertsqlTmp2);
                            insertsqlTmp2 = string.Empty;
                            NoLineSizeOne = 1;
                        }
                        else
                        {
                            if (NosqlLineSizeMax == NosqlLineoutCount)
                            {
                                insertsqlTmp2 += insertsqlTmp + "\r\n";
                                AllTableInsertSqls.Add(insertsqlTmp1 + "values\r\n" + insertsqlTmp2);
                                insertsqlTmp2 = string.Empty;
                                break;
                            }
                            else
                            {
                                insertsqlTmp += ",\r\n";
                                insertsqlTmp2 += insertsqlTmp;
                            }
                        }
                        NoLineSizeOne++;
                        NosqlLineoutCount++;
                    }
                    if (AllTableInsertSqls.Count > 0)
                    {
                        returns[0] = "0";
                        foreach (string item in AllTableInsertSqls)
                        {
                            returns[1] += item;
                        }
                    }
                }
                else
                {
                    returns[0] = table1[0]["errNO"].ToString();
                    returns[1] = table1[0]["errMsg"].ToString();
                    api.InLog("没有符合条件的数据", "sql语句" + sql, userID, DBNo);
                    return returns;
                }
            }
            else
            {
                returns[0] = "1";
                returns[1] = "没有符合条件的数据";
                api.InLog("没有符合条件的数据", "sql语句" + sql, userID, DBNo);
                return returns;
            }
            return returns;
        }

        /// <summary>
        /// 获取库存备份的标准新增列
        /// </summary>
        /// <returns></returns>
        public List<ColumnInfo> GetBackUP_Column_Standard()
        {
            // The four extra columns a backup table receives. GetBackUpColumn_Replace_Standard
            // supplies their values under the same names.
            List<ColumnInfo> lstcc = new List<ColumnInfo>();
            lstcc.Add(GetColumnInfo("backtype", "varchar", 100));
            lstcc.Add(GetColumnInfo("backman", "varchar", 20));
            lstcc.Add(GetColumnInfo("backdate", "varchar", 10));
            lstcc.Add(GetColumnInfo("backtime", "varchar", 10));
            return lstcc;
        }

        /// <summary>
        /// 获取库存备份的标准替换列
        /// </summary>
        /// <returns></returns>
        public List<Copy_ColInfo> GetBackUpColumn_Replace_Standard(string DoType, string userID)
        {
            List<Copy_ColInfo> lstcc = new List<Copy_ColInfo>();
            // backtype and backman are quoted literals. Their blank ColType makes CopyData_Table
            // take the type from the child table.
            lstcc.Add(GetCopy_ColInfo("backtype", DoType));
            lstcc.Add(GetCopy_ColInfo("backman", userID));
            // Operator "f" makes CopyData_Table insert these as unquoted SQL calls, so the stamp
            // is the database's date and time.
            lstcc.Add(GetCopy_ColInfo("backdate", "dbo.getdatetime('date')","f"));
            lstcc.Add(GetCopy_ColInfo("backtime", "dbo.getdatetime('time')","f"));
            return lstcc;
        }
        public List<Copy_ColInfo> GetStockEvery_HZDate()
        {
            List<Copy_ColInfo> lstcc = new List<Copy_ColInfo>();
            lstcc.Add(GetCopy_ColInfo("hzdate", "dbo.getdatetime('date')","f"));
            return lstcc;
        }
        /// <summary>
        ///     获取库存备份的标准新增列
        /// </summary>
        /// <returns></returns>
        public List<ColumnInfo> GetBackUP_Column_StockEveryDay()
        {
            // The single hzdate column, varchar(20), added to the daily stock snapshot table.
            var lstcc = new List<ColumnInfo>();
            lstcc.Add(GetColumnInfo("hzdate", "varchar", 20));
            return lstcc;
        }

        /// <summary>
        /// 将关联表集合内的列名以，为分割线组为字符串
        /// </summary>
        /// <param name="ColList"></param>
        /// <returns></returns>
        public string GetColumnName_ColumnInfo(List<Copy_ColInfo> ColList, bool ToLower = false)
        {
            // Joins the names with commas, optionally lowercased. ColList must hold at least one
            // entry, because cutting the trailing comma from "" throws.
            string returnsList = string.Empty;
            if (ToLower)
            {
                foreach (Copy_ColInfo item in ColList)
                {
                    Copy_ColInfo infoItem = item;
                    returnsList += infoItem.ColName.ToLower() + ",";
                }
            }
            else
            {
                foreach (Copy_ColInfo item in ColList)
                {
                    Copy_ColInfo infoItem = item;
                    returnsList += infoItem.ColName + ",";
                }
            }
            return returnsList.Substring(0, returnsList.Length - 1);
        }
        /// <summary>
        /// 将关联表集合内的列名以，为分割线组为字符串
        /// </summary>
        /// <param name="ColList"></param>
        /// <returns></returns>
        public string GetColumnName_ColumnInfo(List<ColumnInfo> ColList, bool ToLower = false)
        {
            // Same join for column definitions. An empty list likewise makes Substring throw.
            string returnsList = string.Empty;
            if (ToLower)
            {
                foreach (ColumnInfo item in ColList)
                {
                    ColumnInfo infoItem = item;
                    returnsList += infoItem.ColName.ToLower() + ",";
                }
            }
            else
            {
                foreach (ColumnInfo item in ColList)
                {
                    ColumnInfo infoItem = item;
                    returnsList += infoItem.ColName + ",";
                }
            }
            return returnsList.Substring(0, returnsList.Length - 1);
        }

        /// <summary>
        /// 检查两表对拷，主表是否存在替换列，子表是否存在需要对拷的列
        /// </summary>
        /// <param name="MainTable"></param>
        /// <param name="ChildTable"></param>
        /// <param name="CustColumnList"></param>
        /// <returns></returns>
        public List<string> CheckDifferenceColumn(string MainTable, string ChildTable, List<Copy_ColInfo> CustColumnList, string userID, string DBNo)
        {
            // Returns the child columns that appear neither in the main table nor among the custom
            // names, so CopyData_Table can leave them out of its INSERT.
            List<string> returns = new List<string>();
            TableInfo MainInfo = GetTableInfo(MainTable, userID, DBNo, true);
            TableInfo ChildInfo = GetTableInfo(ChildTable, userID, DBNo, true);
            string custcolumns = GetColumnName_ColumnInfo(CustColumnList, true);
            string MainColumn = MainInfo.GetColumnList(true);
            // Custom names are lowercased and merged into the main list, and Distinct removes
            // repeats. Main (id,code,qty) with custom (backman) gives id,code,qty,backman.
            List<string> MainColumnList = (MainColumn+","+custcolumns).Split(',').Distinct().ToList();
            string ChildColumn = ChildInfo.GetColumnList(true);
            List<string> ChildColumnList = ChildColumn.Split(',').ToList();
            foreach (string item in ChildColumnList)
            {
                // Exact string comparison on the listed names. With the lists above, a child of
                // (id,code,qty,backman,memo) yields ["memo"].
                if (!MainColumnList.Contains(item))
                {
                    returns.Add(item);
                }
            }
            return returns;
        }

        #endregion
    }
}
