/*
 * Provides central ODBC data access for WmsImpl. It resolves a DBNo to a configured connection
 * string, runs queries and statements with positional ? parameters, and writes operation logs.
 * Each public call opens its own connection through OpenConnection and disposes it at the end of a
 * using block; only the OdbcConnEx overload works inside a caller's transaction. Results report
 * status in-band: the string[,] forms put "0", "1" or "-1" in [0,0] with data from row 1, and
 * QueryDataList puts errNO and errMsg in its first dictionary. _QueryData, QueryDataList, ExecSQL
 * and ExecSQLS catch exceptions and return them as "-1" with the message.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Odbc;

namespace WMSService
{
    /// <summary>
    /// 数据访问核心: 连接、查询、执行与日志
    /// </summary>
    public partial class WmsImpl
    {
        public PrivateFunc pf = new PrivateFunc();
        /// <summary>
        /// Every OpenConnection call overwrites this field with its latest connection, so all calls
        /// on the instance share one slot.
        /// </summary>
        public OdbcConnection con = null;
        public string FileName = "WmsImpl.cs";
        /// <summary>
        /// 系统库的DBNo
        /// </summary>
        public string g_System = ConfigurationManager.AppSettings["g_System"] ?? "0";
        public static string CPUSerialS = string.Empty;
        public static string HandSerialS = string.Empty;
        public static string MCAddressS = string.Empty;
        /// <summary>
        /// Read once when the type initialises; empty when the appSettings key is absent.
        /// </summary>
        public static string projectID = ConfigurationManager.AppSettings["projectID"] ?? string.Empty;

        /// <summary>
        /// 按DBNo取Web.config中的连接串建立连接(未打开); 没有该DBNo的连接串时返回null
        /// </summary>
        public OdbcConnection OpenConnection(string DBNo)
        {
            // A null DBNo is looked up under the empty name; an unmatched name yields null instead
            // of throwing.
            ConnectionStringSettings setting = ConfigurationManager.ConnectionStrings[DBNo ?? string.Empty];
            // The connection is returned unopened; each caller opens it and disposes it.
            con = setting == null ? null : new OdbcConnection(setting.ConnectionString);
            return con;
        }

        public void CloseConnection(OdbcConnection conn)
        {
            // Skips closing a null or already closed connection, so this can be called in any
            // state.
            if (conn != null && conn.State != ConnectionState.Closed)
            {
                conn.Close();
            }
        }

        /// <summary>
        /// 查询: [0,0] "0" 有数据(从第1行起), "1" 无数据, "-1" 出错([0,1]为原因)
        /// </summary>
        /// <param name="values">语句中 ? 占位符依次对应的参数值</param>
        public string[,] _QueryData(string sql, string DBNo, params object[] values)
        {
            try
            {
                // The using block disposes the connection on every path, including the early
                // return and exceptions.
                using (OdbcConnection conn = OpenConnection(DBNo))
                {
                    if (conn == null)
                    {
                        // Shaped 1x2 so that [0,1] carries the message.
                        return new string[,] { { "-1", "数据库连接" + DBNo + "不存在" } };
                    }
                    conn.Open();
                    using (OdbcCommand cmd = conn.CreateCommand())
                    {
                        AddParameters(cmd, values);
                        return ReadRows(cmd, sql);
                    }
                }
            }
            catch (Exception ex)
            {
                return new string[,] { { "-1", ex.Message } };
            }
        }

        /// <summary>
        /// 在调用方已开启的事务中查询, 结果约定同上
        /// </summary>
        public string[,] _QueryData(string sql, OdbcConnEx connEx)
        {
            try
            {
                // No parameters are added, so statements run here must carry their values inline.
                // BeginTraction is called before the command is bound to odbcTrainsaction.
                connEx.BeginTraction();
                using (OdbcCommand cmd = connEx.odbcConnection.CreateCommand())
                {
                    cmd.Transaction = connEx.odbcTrainsaction;
                    return ReadRows(cmd, sql);
                }
            }
            catch (Exception ex)
            {
                return new string[,] { { "-1", ex.Message } };
            }
        }

        private static void AddParameters(OdbcCommand cmd, object[] values)
        {
            foreach (object value in values)
            {
                cmd.Parameters.AddWithValue("?", value ?? DBNull.Value);
            }
        }

        /// <summary>
        /// Buffers all rows first, because the width of the result array depends on whether any row
        /// came back.
        /// </summary>
        private string[,] ReadRows(OdbcCommand cmd, string sql)
        {
            cmd.CommandText = sql;
            using (OdbcDataReader reader = cmd.ExecuteReader())
            {
                List<string[]> rows = new List<string[]>();
                while (reader.Read())
                {
                    string[] row = new string[reader.FieldCount];
                    for (int j = 0; j < reader.FieldCount; j++)
                    {
                        // Convert.ToString turns DBNull into an empty string, so NULL and '' look
                        // the same in the result.
                        row[j] = Convert.ToString(reader.GetValue(j));
                    }
                    rows.Add(row);
                }
                // Row 0 is the status row, and data starts at row 1. With no rows, the width is at
                // least 2 so that [0,1] exists. Example: a one-column query with no rows yields a
                // 1x2 array with [0,0] "1", while three rows of one column give 4x1.
                string[,] result = new string[rows.Count + 1, rows.Count > 0 ? reader.FieldCount : Math.Max(reader.FieldCount, 2)];
                result[0, 0] = rows.Count > 0 ? "0" : "1";
                for (int i = 0; i < rows.Count; i++)
                {
                    for (int j = 0; j < rows[i].Length; j++)
                    {
                        result[i + 1, j] = rows[i][j];
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Gives the same result as _QueryData, reshaped into jagged rows with the status row
        /// included.
        /// </summary>
        public string[][] QueryData(string sql, string DBNo)
        {
            return StringArrayToArray(_QueryData(sql, DBNo));
        }

        public string[,] QueryDataNew(string sql, string DBNo)
        {
            return _QueryData(sql, DBNo);
        }

        /// <summary>
        /// 查询结果的列名: [0,0] 状态, 第1行为列名
        /// </summary>
        public string[,] QueryDataNew_Column(string sql, string DBNo)
        {
            try
            {
                using (OdbcConnection conn = OpenConnection(DBNo))
                {
                    if (conn == null)
                    {
                        return new string[,] { { "-1", "数据库连接" + DBNo + "不存在" } };
                    }
                    conn.Open();
                    using (OdbcCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = sql;
                        // SchemaOnly returns column names without fetching rows. At least one
                        // column is allocated so [0,0] exists, and zero columns still report "0".
                        using (OdbcDataReader reader = cmd.ExecuteReader(CommandBehavior.SchemaOnly))
                        {
                            string[,] result = new string[2, Math.Max(reader.FieldCount, 1)];
                            result[0, 0] = "0";
                            for (int j = 0; j < reader.FieldCount; j++)
                            {
                                result[1, j] = reader.GetName(j);
                            }
                            return result;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return new string[,] { { "-1", ex.Message } };
            }
        }

        /// <summary>
        /// 批量查询: 每条语句按对应的DBNo查询
        /// </summary>
        public List<string[,]> QueryDataArrayNew(string[] sqls, string[] DBNos)
        {
            List<string[,]> result = new List<string[,]>();
            // DBNos is indexed in step with sqls, so it must be at least as long. Each query opens
            // its own connection and fails independently.
            for (int i = 0; i < sqls.Length; i++)
            {
                result.Add(_QueryData(sqls[i], DBNos[i]));
            }
            return result;
        }

        /// <summary>
        /// 查询为字典列表: 第0项为 errNO/errMsg(键不分大小写), 数据从第1项起, NULL 为 ""
        /// </summary>
        public List<Dictionary<string, object>> QueryDataList(string sql, string DBNo, params object[] values)
        {
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            // Only the status dictionary ignores key case; data rows use the default comparer, so
            // their keys match column names exactly.
            Dictionary<string, object> state = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            list.Add(state);
            try
            {
                using (OdbcConnection conn = OpenConnection(DBNo))
                {
                    if (conn == null)
                    {
                        state["errNO"] = "-1";
                        state["errMsg"] = "数据库连接" + DBNo + "不存在";
                        return list;
                    }
                    conn.Open();
                    using (OdbcCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = sql;
                        AddParameters(cmd, values);
                        using (OdbcDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                Dictionary<string, object> row = new Dictionary<string, object>();
                                for (int j = 0; j < reader.FieldCount; j++)
                                {
                                    // A repeated column name keeps the last column's value,
                                    // because the indexer overwrites.
                                    row[reader.GetName(j)] = reader.IsDBNull(j) ? "" : reader.GetValue(j);
                                }
                                list.Add(row);
                            }
                        }
                    }
                }
                // list.Count includes the status entry, so a count above 1 means at least one row
                // was read.
                state["errNO"] = list.Count > 1 ? "0" : "1";
                state["errMsg"] = list.Count > 1 ? string.Empty : "没有找到符合条件的记录";
            }
            catch (Exception ex)
            {
                // Drops any rows read before the failure, so an error result carries only the
                // status entry.
                list.RemoveRange(1, list.Count - 1);
                state["errNO"] = "-1";
                state["errMsg"] = ex.Message;
            }
            return list;
        }

        /// <summary>
        /// Parameters bind by position to ? markers. The affected row count is discarded, so an
        /// update that matches nothing still returns "0".
        /// </summary>
        public string[] ExecSQL(string sql, string DBNo, params object[] values)
        {
            try
            {
                using (OdbcConnection conn = OpenConnection(DBNo))
                {
                    if (conn == null)
                    {
                        return new string[] { "-1", "数据库连接" + DBNo + "不存在" };
                    }
                    conn.Open();
                    using (OdbcCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = sql;
                        AddParameters(cmd, values);
                        cmd.ExecuteNonQuery();
                        return new string[] { "0", null };
                    }
                }
            }
            catch (Exception ex)
            {
                return new string[] { "-1", ex.Message };
            }
        }

        /// <summary>
        /// 在一个事务中依次执行: 全部成功提交返回 "0", 任一失败回滚返回 "-1" 和原因
        /// </summary>
        public string[] ExecSQLS(string[] sqls, string DBNo)
        {
            try
            {
                using (OdbcConnection conn = OpenConnection(DBNo))
                {
                    if (conn == null)
                    {
                        return new string[] { "-1", "数据库连接" + DBNo + "不存在" };
                    }
                    conn.Open();
                    // The connection is opened here and disposed when the using block ends, after
                    // OdbcConnEx has run the batch.
                    return new OdbcConnEx(conn).ExecSQLS(sqls);
                }
            }
            catch (Exception ex)
            {
                return new string[] { "-1", ex.Message };
            }
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        public string[] InLog(string OperationType, string ErrMsg, string OperatorCode, string DBNo)
        {
            // Style 23 gives yyyy-mm-dd. Style 114 gives hh:mi:ss:mmm, and varchar(8) keeps only
            // hh:mi:ss.
            string sql = "insert into wh_OperationLog(OperationType,ErrMsg,OperatorCode,DoDate,DoTime) values(?,?,?,convert(varchar(10),getdate(),23),convert(varchar(8),getdate(),114))";
            return ExecSQL(sql, DBNo, OperationType, ErrMsg, OperatorCode);
        }

        /// <summary>
        /// 记录数据备份日志, 操作类型前注明备份类型
        /// </summary>
        public string[] InLog_DataBackUp(string OperationType, string ErrMsg, string OperatorCode, string DBNo, string BackType)
        {
            // Example: BackType "A" with OperationType "Save" is logged as "[A]Save".
            return InLog("[" + BackType + "]" + OperationType, ErrMsg, OperatorCode, DBNo);
        }

        /// <summary>
        /// 记录调试信息到跟踪输出
        /// </summary>
        public void addLog(string str)
        {
            System.Diagnostics.Trace.WriteLine(str);
        }

        /// <summary>
        /// 二维数组转交错数组(保留状态行)
        /// </summary>
        public string[][] StringArrayToArray(string[,] data)
        {
            // Every row, the status row included, gets the full column width, so unused cells stay
            // null.
            string[][] result = new string[data.GetLength(0)][];
            for (int i = 0; i < data.GetLength(0); i++)
            {
                result[i] = new string[data.GetLength(1)];
                for (int j = 0; j < data.GetLength(1); j++)
                {
                    result[i][j] = data[i, j];
                }
            }
            return result;
        }
    }
}
