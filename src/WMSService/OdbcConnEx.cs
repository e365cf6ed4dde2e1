/*
 * Wraps an already open ODBC connection so SQL runs inside a repeatable-read transaction. The
 * parameterless execute methods run the text in commandText, while IfExists, QueryData and
 * ExecSQLS take SQL directly, and QueryData returns rows as a list of Hashtables keyed by column
 * name. Each public execute method first calls BeginTraction, which opens a new transaction once
 * the previous one has been committed or rolled back, so one instance can run several transactions
 * in a row. ExecSQLS commits or rolls back on its own and reports the outcome in a two-element
 * array, while the other methods leave that to Commit and Rollback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
namespace WMSService
{
    /// <summary>
    /// Each instance holds one connection, one transaction and one reused command (a statement
    /// with parameters gets a command of its own in the same transaction). Dispose does
    /// nothing, so the caller still owns the connection and must commit or roll back.
    /// </summary>
    public class OdbcConnEx:IDisposable 
    {
        public void Dispose()
        {
           
        }
        public OdbcConnection odbcConnection = null;
        PrivateFunc pf = new PrivateFunc();
        public OdbcTransaction odbcTrainsaction = null;
        OdbcCommand odbcCommand = null;
        /// <summary>
        /// Shared by IfExists and QueryData, and each path closes it before the shared command runs
        /// another statement, since an open reader would block reuse of the command.
        /// </summary>
        OdbcDataReader odbcDataReader = null;
        /// <summary>
        /// SQL text read by ExecuteScalar, GetFirstValue, ExecuteNonQuery() and
        /// ExecuteScalarByResult. It stays set between calls, so assign it before each of them.
        /// </summary>
        public string commandText = "";

        public OdbcConnEx(OdbcConnection odbcConnection)
        {
            this.odbcConnection = odbcConnection;
            // The transaction starts as soon as the wrapper is built, so the connection must
            // already be open, and every later statement on odbcCommand runs under RepeatableRead.
            odbcTrainsaction = this.odbcConnection.BeginTransaction(IsolationLevel.RepeatableRead);
            odbcCommand = this.odbcConnection.CreateCommand();
            odbcCommand.Transaction = odbcTrainsaction;
        }
        public void addLog(string str)
        {
        }

        /// <summary>
        /// 开启事务
        /// </summary>
        public void BeginTraction()
        {
            // A committed or rolled-back transaction reports a null Connection, and only then are
            // a new transaction and a new command made, so repeated calls inside one open
            // transaction change nothing.
            if (odbcTrainsaction.Connection == null)
            {
                odbcTrainsaction = odbcConnection.BeginTransaction(IsolationLevel.RepeatableRead);
                odbcCommand = odbcConnection.CreateCommand();
                odbcCommand.Transaction = odbcTrainsaction;
            }
        }

        /// <summary>
        /// 执行scalar
        /// </summary>
        public void ExecuteScalar()
        {
            BeginTraction();
            odbcCommand.CommandText = commandText;
            // The scalar result is thrown away; use GetFirstValue or ExecuteScalarByResult to read
            // it.
            odbcCommand.ExecuteScalar();
        }

        /// <summary>
        /// 执行scalar返回第一个值
        /// </summary>
        public string GetFirstValue()
        {
            BeginTraction();
            odbcCommand.CommandText = commandText;
            // Convert.ToString turns a null or DBNull first column into an empty string, so an
            // empty result and an empty value look the same.
            return Convert.ToString(odbcCommand.ExecuteScalar());
        }
        /// <summary>
        /// 执行Sql
        /// </summary>
        public void ExecuteNonQuery()
        {
            BeginTraction();
            odbcCommand.CommandText = commandText;
            odbcCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// 执行带参数(?)的Sql
        /// </summary>
        public void ExecuteNonQuery(string sqltxt, params object[] values)
        {
            BeginTraction();
            using (OdbcCommand cmd = odbcConnection.CreateCommand())
            {
                cmd.Transaction = odbcTrainsaction;
                cmd.CommandText = sqltxt;
                foreach (object value in values)
                {
                    // ODBC binds parameters by position, so the name is ignored and values must
                    // follow the order of the ? marks; a null value is sent as DBNull.Value.
                    cmd.Parameters.AddWithValue("?", value ?? DBNull.Value);
                }
                cmd.ExecuteNonQuery();
            }
        }
        
           
        
        /// <summary>
        /// 提交
        /// </summary>
        public void Commit()
        {
            // Statements run since the last commit or rollback, through any of the execute
            // methods, become permanent together here.
            odbcTrainsaction.Commit();
        }

        /// <summary>
        /// 回滚
        /// </summary>
        public void Rollback()
        {
            if (odbcTrainsaction != null)
            {
                // Both checks make a second rollback, or a rollback after Commit, do nothing
                // instead of throwing.
                if (odbcTrainsaction.Connection!=null)
                    odbcTrainsaction.Rollback();
            }
        }
        /// <summary>
        /// 判断是否存在数据
        /// </summary>
        /// <param name="sqltxt"></param>
        /// <returns></returns>
        public bool IfExists(string sqltxt)
        {
            // Like the other execute methods, this calls BeginTraction, so after a
            // Commit the command points at a fresh transaction.
            try
            {
                BeginTraction();
                odbcCommand.CommandText = sqltxt;
                odbcDataReader = odbcCommand.ExecuteReader();
                bool isHASRows = odbcDataReader.HasRows; 
                odbcDataReader.Close();
                return isHASRows;
            }
            catch(Exception ex)
            {
                if (odbcDataReader != null)
                    odbcDataReader.Close();
                throw new Exception("操作失败:" + ex.Message);
            }
        }
        public Object ExecuteScalarByResult()
        {
           
                BeginTraction();
                odbcCommand.CommandText = commandText;
                return odbcCommand.ExecuteScalar();
           
        }

        /// <summary>
        /// Reads all rows into trimmed strings, then gets column names by running the same command
        /// again through an OdbcDataAdapter, and pairs them by position into one Hashtable per row.
        /// Returns null if either argument is null.
        /// </summary>
        private List<Hashtable> ReaderToString(OdbcDataReader odbcDataReader, OdbcCommand odbcCommand)
        {
            
            if (odbcDataReader == null || odbcCommand == null)
                return null;
            string [,] allResult = null;
            Hashtable ht = new Hashtable();
            List<Hashtable> htList = new List<Hashtable>();
            string[] result = null;
            List<string[]> listResult = new List<string[]>();
            int columnLen = 0;
            //读取数据循环到数据表中    
            while (odbcDataReader.Read())
            {
                columnLen = odbcDataReader.FieldCount;
                result = new string[columnLen];
                for (int j = 0; j < columnLen; j++)
                {
                    // DBNull.Value becomes an empty string here, so SQL NULL and empty text cannot
                    // be told apart in the output.
                    result[j] = IfNull(odbcDataReader.GetValue(j));
                }
                listResult.Add(result);
            }
            odbcDataReader.Close();
            // An empty result returns early, which also skips the second execution below.
            if (listResult.Count == 0)
            {
                return new List<Hashtable>();
            }
            allResult = new string[listResult.Count, columnLen];
            for (int m = 0; m < listResult.Count; m++)
            {
                var resultstring = listResult[m];
                for (int i = 0; i < resultstring.Length; i++)
                {
                    allResult[m, i] = resultstring[i].ToString().Trim();
                }
            }
            // Fill executes the command's SQL a second time within the same transaction. Only the
            // column names of its first table are used, in the same order as the reader's fields.
            OdbcDataAdapter odbcDataAdapter = new OdbcDataAdapter(odbcCommand);
            DataSet dataSet = new DataSet();
            odbcDataAdapter.Fill(dataSet);
            List<string> columnList = new List<string>();
            foreach (DataColumn column in dataSet.Tables[0].Columns)
            {
                columnList.Add(column.ColumnName);
            }
            for (int m = 0; m < allResult.GetLength(0); m++)
            {
                ht = new Hashtable();
                for (int i = 0; i < columnList.Count; i++)
                {
                    // Each row becomes a Hashtable keyed by column name. For example, a row (1,
                    // 'A01') for columns id and code gives {id: "1", code: "A01"}.
                    ht.Add(columnList[i], allResult[m, i]);
                }
                htList.Add(ht);
            }
            return htList;
        }

        /// <summary>
        /// DataReader执行
        /// </summary>
        /// <returns></returns>
        private OdbcDataReader ExecuteReader()
        {
            return odbcCommand.ExecuteReader();
        }

        /// <summary>
        /// 查询Sql
        /// </summary>
        /// <param name="sqltxt">SQL语句</param>
        /// <returns></returns>
        public List<Hashtable> QueryData(string sqltxt)
        {
            // This also calls BeginTraction, for the same reason as in IfExists.
            try
            {
                BeginTraction();
                odbcCommand.CommandText = sqltxt;
                odbcDataReader = odbcCommand.ExecuteReader();
                var result = ReaderToString(odbcDataReader, odbcCommand);
                return result;
            }
            catch(Exception ex)
            {
                throw new Exception("执行失败:" + ex.Message);
            }
        }

        /// <summary>
        /// 连续执行Sql(数组形式)
        /// </summary>
        /// <param name="sqltxts">SQL语句</param>
        /// <returns></returns>
        public string[] ExecSQLS(string[] sqltxts)
        {
            // Element 0 is "0" on success or "-1" on failure. Element 1 holds the error message
            // and stays null on success.
            string[] returnStrs = new string[2];
          
                try
                {
                    BeginTraction();
                    foreach (string sqltxt in sqltxts)
                    {
                        odbcCommand.CommandText = sqltxt;
                        odbcCommand.ExecuteScalar();
                    }
                    // One commit covers all statements, along with anything run earlier in the
                    // same transaction; an empty array just commits.
                    Commit();
                }
                catch (Exception ex)
                {
                    // A failure at any statement rolls back all earlier ones in this transaction,
                    // and the error is reported in the array instead of thrown.
                    Rollback();
                    returnStrs[0] = "-1";
                    returnStrs[1] = ex.Message;
                    return returnStrs;
                }
           
            returnStrs[0] = "0";
            return returnStrs;
        }
        /// <summary>
        /// 对object进行处理返回string类型
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string IfNull(object obj)
        {
            return (obj != null ? obj.ToString().Trim() : "");
        }
    }
}
