/*
 * Builds T-SQL text from an in-memory description of a table's columns. TableInfo holds a table
 * name and a list of ColumnInfo entries, and each of its methods walks that list in order to
 * produce a column list, the head of an insert, a select without a where clause, type lookups, or
 * a full create table statement. Two methods render type text with the same rules: numeric and
 * date types bare except decimal with precision and scale, bit bare, and other types sized by
 * Length, where -1 means Max. The methods read TableInfos without assigning it, so it must be set
 * before any call. Copy_ColInfo and TableCopyClass are plain field holders with no methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WMSService.Tools
{
    /// <summary>
    /// Carries a column's name, type, text and an operator string as four public fields.
    /// </summary>
    public class Copy_ColInfo
    {
        public string ColName;
        public string ColType;
        public string ColText;
        public string Operator;
    }

    /// <summary>
    /// Describes one column: Length serves as the precision for decimal and as the size for string
    /// and binary types, where -1 is written as Max, and only decimal uses Scale.
    /// </summary>
    public class ColumnInfo
    {
        public string ColName;
        public string ColType;
        public int Length;
        public int Scale;
    }

    public class TableInfo
    {
        public string TableName;
        public List<ColumnInfo> TableInfos;

        /// <summary>
        /// Holds lower-case names only, so callers lower-case ColType before calling Contains; a
        /// column stored as DECIMAL still matches.
        /// </summary>
        private List<string> NumberType = new List<string>() { "int", "money", "bigint", "numeric", "smallint", "smallmoney", "tinyint", "decimal" };

        /// <summary>
        /// Joins every column name with commas in list order, so Id and Name give Id,Name, or
        /// id,name when ToLower is true.
        /// </summary>
        public string GetColumnList(bool ToLower = false)
        {
            string OutValue = System.String.Empty;
            if (ToLower)
            {
                foreach (ColumnInfo ci in TableInfos)
                {
                    OutValue += ci.ColName.ToLower() + ",";
                }
            }
            else
            {
                foreach (ColumnInfo ci in TableInfos)
                {
                    OutValue += ci.ColName + ",";
                }
            }

            // Strips the trailing comma; with an empty TableInfos, OutValue is empty and Substring
            // with length -1 throws ArgumentOutOfRangeException.
            return OutValue.Substring(0, OutValue.Length - 1);
        }

        /// <summary>
        /// 第1段代码 (几乎必须有)
        /// </summary>
        /// <param name="tbname"></param>
        /// <returns></returns>
        public string GetInsertSql_UpHalf(string tbname = "")
        {
            string OutSql = System.String.Empty;
            // Only an empty string selects the default name, which is concatenated unquoted; table
            // t with columns a and b gives " insert into t (a,b) ", ending after the column list.
            if (tbname == System.String.Empty)
            {
                tbname = this.TableName;
            }
            OutSql = " insert into " + tbname + " (" + this.GetColumnList(false) + ") ";
            return OutSql;
        }

        /// <summary>
        /// 没有where子句的Sel语句
        /// </summary>
        /// <param name="tbname"></param>
        /// <returns></returns>
        public string GetSelectSql_NoWhere(string tbname = "")
        {
            string OutSql = System.String.Empty;
            if (tbname == System.String.Empty)
            {
                tbname = this.TableName;
            }
            // With the same columns this gives " select  a,b from t ", and the trailing space lets
            // a where clause be appended directly.
            OutSql = " select  " + this.GetColumnList(false) + " from " + tbname + " ";
            return OutSql;
        }

        /// <summary>
        /// Returns the ColType of the first column whose name matches, case-insensitively by
        /// default, or an empty string when nothing matches.
        /// </summary>
        public string GetColumnType(string ColumnName, bool ToLower = true)
        {
            string OutValue = System.String.Empty;
            if (ToLower)
            {
                ColumnName = ColumnName.ToLower();
                foreach (ColumnInfo ci in TableInfos)
                {
                    if (ci.ColName.ToLower() == ColumnName)
                    {
                        OutValue = ci.ColType;
                        break;
                    }
                }
            }
            else
            {
                foreach (ColumnInfo ci in TableInfos)
                {
                    if (ci.ColName == ColumnName)
                    {
                        OutValue = ci.ColType;
                        break;
                    }
                }
            }
            return OutValue;
        }

        /// <summary>
        /// 获取Precision
        /// </summary>
        /// <param name="ColumnName"></param>
        /// <param name="ToLower"></param>
        /// <returns></returns>
        public int GetColumnPrec(string ColumnName, bool ToLower = true)
        {
            // Uses the same lookup as GetColumnType but yields Length, so 0 can mean either that
            // nothing matched or that the column's Length is 0.
            int OutValue = 0;
            if (ToLower)
            {
                ColumnName = ColumnName.ToLower();
                foreach (ColumnInfo ci in TableInfos)
                {
                    if (ci.ColName.ToLower() == ColumnName)
                    {
                        OutValue = ci.Length;
                        break;
                    }
                }
            }
            else
            {
                foreach (ColumnInfo ci in TableInfos)
                {
                    if (ci.ColName == ColumnName)
                    {
                        OutValue = ci.Length;
                        break;
                    }
                }
            }
            return OutValue;
        }

        /// <summary>
        /// Renders one column's type text in lower case: decimal with Length 18 and Scale 2 gives
        /// decimal(18,2), varchar with Length -1 gives varchar(Max), and datetime stays datetime.
        /// An unmatched name gives an empty string.
        /// </summary>
        public string GetColumnType_All(string ColumnName, bool ToLower = true)
        {
            string OutValue = System.String.Empty;
            string col_1, col_2;
            foreach (ColumnInfo ci in TableInfos)
            {
                // Both names are reset from the originals on each pass, so lower-casing never
                // carries over to the comparison for the next column.
                col_1 = ci.ColName; col_2 = ColumnName;
                if (ToLower)
                {
                    col_1 = col_1.ToLower();
                    col_2 = col_2.ToLower();
                }
                if (col_1 == col_2)
                {
                    if (NumberType.Contains(ci.ColType.ToLower()))
                    {
                        if (ci.ColType.ToLower() == "decimal")
                        {
                            OutValue = ci.ColType.ToLower() + "(" + ci.Length.ToString() + "," + ci.Scale.ToString() + ")";
                        }
                        else
                        {
                            OutValue = ci.ColType.ToLower();
                        }
                    }
                    else
                    {
                        if (ci.ColType.ToLower() == "datetime" || ci.ColType.ToLower() == "date")
                        {
                            OutValue = ci.ColType.ToLower();
                        }
                        else
                        {
                            if (ci.ColType.ToLower() == "varchar")
                            {
                                if (ci.Length == -1)
                                {
                                    OutValue = ci.ColType.ToLower() + "(Max)";
                                }
                                else
                                {
                                    OutValue = ci.ColType.ToLower() + "(" + ci.Length.ToString() + ")";
                                }
                            }
                            else if (ci.ColType.ToLower() == "varbinary")
                            {
                                OutValue = ci.ColType.ToLower() + (ci.Length == -1 ? "(Max)" : "(" + ci.Length.ToString() + ")");
                            }
                            else
                            {
                                // Every other type gets Length as a size, e.g. nvarchar with 20
                                // gives "nvarchar(20)"; Length -1 gives "(Max)" and bit takes no size.
                                if (ci.ColType.ToLower() == "bit")
                                {
                                    OutValue = ci.ColType.ToLower();
                                }
                                else
                                {
                                    OutValue = ci.ColType.ToLower() + (ci.Length == -1 ? "(Max)" : "(" + ci.Length.ToString() + ")");
                                }
                            }
                        }
                    }
                    // Stops at the first match, so a later column with the same name is ignored.
                    break;
                }
            }
            return OutValue;
        }
        /// <summary>
        /// 建新空表，字段和本表保持一致（可以自己再增加一些字段）
        /// </summary>
        /// <param name="TabName"></param>
        /// <param name="cl"></param>
        /// <returns></returns>
        public string GetCreateTableSql_Clean(string TabName, List<ColumnInfo> cl = null)
        {
            // Builds the statement in two passes: every column of this table, then each column of
            // cl whose name is not already present. Each column ends with a comma, and the last
            // one is trimmed at the end; table tmp with Id int and Name varchar 50 gives create
            // table tmp(Id int,Name varchar(50)).
            string OutValue = System.String.Empty;

            OutValue = "create table " + TabName + "(";
            string col_1;
            string ctype;
            foreach (ColumnInfo ci in this.TableInfos)
            {
                col_1 = string.Empty;
                // ctype is lower-cased, so this table's own columns are always written with
                // lower-case type names.
                ctype = ci.ColType.ToLower();
                if (NumberType.Contains(ctype))  //如果是数值型
                {
                    if (ci.ColType.ToLower() == "decimal")
                    {
                        col_1 = ctype + "(" + ci.Length.ToString() + "," + ci.Scale.ToString() + ")";
                    }
                    else
                    {
                        col_1 = ctype;
                    }
                }
                else
                {
                    if (ctype == "datetime" || ctype == "date")
                    {
                        col_1 = ctype;
                    }
                    else
                    {
                        if (ctype == "varchar")
                        {
                            if (ci.Length == -1)
                            {
                                col_1 = ctype + "(Max)";
                            }
                            else
                            {
                                col_1 = ctype + "(" + ci.Length.ToString() + ")";
                            }
                        }
                        else if (ctype == "varbinary")
                        {
                            col_1 = ctype + (ci.Length == -1 ? "(Max)" : "(" + ci.Length.ToString() + ")");
                        }
                        else
                        {
                            col_1 = ctype == "bit" ? ctype : ctype + (ci.Length == -1 ? "(Max)" : "(" + ci.Length.ToString() + ")");
                        }
                    }
                }
                OutValue += ci.ColName + " " + col_1 + ",";
            }

            if (cl != null)
            {
                // Split yields the existing names lower-cased, matching the ToLower comparison below.
                string[] exList = this.GetColumnList(true).Split(',');
                bool IsExits = false;
                foreach (ColumnInfo ci in cl)
                {
                    col_1 = System.String.Empty;
                    // Reset for each extra column, so one match does not suppress the columns that
                    // follow it.
                    IsExits = false;
                 
                    // An extra column whose name already exists in this table is not added.
                    for (int i = 0; i < exList.GetLongLength(0); i++)
                    {
                        // Only names are compared; an extra column with an existing name is
                        // skipped even when its type differs.
                        if (ci.ColName.ToLower() == exList[i])
                        {
                            IsExits = true;
                            break;
                        }
                    }

                    if (!IsExits)
                    {
                        // The NumberType match here uses the lower-cased ColType.
                        if (NumberType.Contains(ci.ColType.ToLower()))  //如果是数值型
                        {
                            if (ci.ColType.ToLower() == "decimal")
                            {
                                // Unlike this table's own columns, extra numeric and date columns
                                // keep ColType's original casing, so DECIMAL with 10 and 4 gives
                                // DECIMAL(10,4); the text and binary branches lower-case it.
                                col_1 = ci.ColType + "(" + ci.Length.ToString() + "," + ci.Scale.ToString() + ")";
                            }
                            else
                            {
                                col_1 = ci.ColType;
                            }
                        }
                        else
                        {
                            // The date check is case insensitive here, like the lower-cased checks
                            // for the table's own columns.
                            if (ci.ColType.ToLower() == "datetime" || ci.ColType.ToLower() == "date")
                            {
                                col_1 = ci.ColType;
                            }
                            else
                            {
                                if (ci.ColType.ToLower() == "varchar")
                                {
                                    if (ci.Length == -1)
                                    {
                                        col_1 = ci.ColType.ToLower() + "(Max)";
                                    }
                                    else
                                    {
                                        col_1 = ci.ColType.ToLower() + "(" + ci.Length.ToString() + ")";
                                    }
                                }
                                else if (ci.ColType.ToLower() == "varbinary")
                                {
                                    col_1 = ci.ColType.ToLower() + (ci.Length == -1 ? "(Max)" : "(" + ci.Length.ToString() + ")");
                                }
                                else
                                {
                                    col_1 = ci.ColType.ToLower() == "bit" ? "bit" : ci.ColType.ToLower() + (ci.Length == -1 ? "(Max)" : "(" + ci.Length.ToString() + ")");
                                }
                            }
                        }
                    }
                    if (!IsExits)
                    {
                        OutValue += ci.ColName + " " + col_1 + ",";
                    }
                }
            }
            // Removes the last column's trailing comma; with no columns at all the string is
            // "create table X(", so the opening parenthesis is removed and the result ends as
            // "create table X)".
            OutValue = OutValue.Substring(0, OutValue.Length - 1);
            OutValue += ")";
            return OutValue;
        }

        /// <summary>
        /// 返回Key=ColumnName,Value=Type
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetColumnTypeList()
        {
            // Keys keep ColName's exact casing, and a duplicate name makes Dictionary.Add throw
            // ArgumentException.
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (ColumnInfo ci in TableInfos)
            {
                dic.Add(ci.ColName, ci.ColType);
            }
            return dic;
        }

    }

    /// <summary>
    /// Groups a table name, two Copy_ColInfo lists named for insert and where parameters, and two
    /// where-clause strings as public fields only.
    /// </summary>
    public class TableCopyClass
    {
        public string TableName;

        public List<Copy_ColInfo> Param_Insert;

        public List<Copy_ColInfo> Param_Where;

        public string sqlwhere_Top;

        public string sqlwhere_Plus;

    }

}
