/*
 * Base for the table classes: it treats every public field of the runtime type as a column of a
 * table named after that type, and builds select, insert, update and delete statements by walking
 * those fields through reflection. excludeList keeps fields out of SQL and out of assignment,
 * transField swaps a field for a SQL expression in select lists, and primaryKey supplies where
 * clauses. endString is stripped from incoming names before they are matched to fields
 * case-insensitively. Values come in from result arrays, dictionaries or a grid row through
 * SetValue(name, value) and go out through GetValue and the statement builders. Quote characters
 * are swapped between ' and " at several of these boundaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using DevComponents.DotNetBar.Controls;

namespace WMSQueryTemplet
{
    public class Sys_Query_Templet
    {
        /// <summary>
        /// Updated only by the full-field paths of GetSQL and GetQuerySQL; the exclusion path
        /// leaves it as it was.
        /// </summary>
        public int colCount = 0;//控制字段个数
        public string endString = string.Empty;//后缀
        /// <summary>
        /// Matched against field names exactly, with case. If it is still empty, the first
        /// SetValue(name, value) call fills it with the bookkeeping names.
        /// </summary>
        public ArrayList excludeList = new ArrayList();//不参与操作的字段

        /// <summary>
        /// Maps a field name to a full select-list expression, alias included. It is applied only
        /// when select lists are built.
        /// </summary>
        public Dictionary<string, string> transField = new Dictionary<string, string>();//需要转换的字段名

        /// <summary>
        /// GetUpdate, GetDelete and GetQuerySQL read this directly, so it must be assigned before
        /// they run; each subclass assigns it in its constructor.
        /// </summary>
        public string[] primaryKey;
        private string tabName
        {
            // A private property, so GetFields never returns it and it never becomes a column.
            // Sys_QueryDetail, for example, targets the table Sys_QueryDetail.
            get { return this.GetType().Name; } 
        }
        #region 根据类获SQL
        /// <summary>
        /// 根据类获SQL
        /// </summary>
        /// <param name="excludeList">需排除的字段</param>
        /// <returns></returns>
        public string GetSQL(ArrayList excludeList)
        {
            // A non-empty list replaces the instance's excludeList for all later calls and takes
            // the exclusion path, which also applies transField. A null or empty list lists every
            // field by name, counts them in colCount and substitutes nothing.
            if (excludeList != null && excludeList.Count > 0)
            {
                this.excludeList = excludeList;
                return GetSQLExclude();
            }
            colCount = 0;
            FieldInfo[] field = this.GetType().GetFields();

            string sql = string.Empty;
            foreach (FieldInfo f in field)
            {
                sql += f.Name + ",";
                colCount += 1;
            }
            // Drops the trailing comma; the type always has the base public fields, so the string
            // is never empty here.
            sql = sql.Substring(0, sql.Length - 1);
            return sql;
        }
        /// <summary>
        /// 根据类获SQL
        /// </summary>
        /// <param name="excludeList">需排除的字段</param>
        /// <returns></returns>
        public string GetQuerySQL(ArrayList excludeList,Dictionary<string,string> htList)
        {
            string sql = string.Empty;
            string where = string.Empty;

            // Builds the select list in the same way as GetSQL, but applies transField on both
            // paths.
            if (excludeList != null && excludeList.Count > 0)
            {
                this.excludeList = excludeList;
                sql = GetSQLExclude();
            }
            else
            {
                colCount = 0;
                //所有字段
                FieldInfo[] field = this.GetType().GetFields();
                foreach (FieldInfo f in field)
                {
                    if (transField.ContainsKey(f.Name)) //字段属性转换
                    {
                        sql += transField[f.Name] + ",";
                    }
                    else
                    {
                        sql += f.Name + ",";
                    }
                    colCount += 1;
                }
                sql = sql.Substring(0, sql.Length - 1);
            }
            //--主键作为查询条件
            foreach (string c in htList.Keys)
            {
                // Only htList keys that are primary key names become filters; other keys are
                // ignored. {MenuID:"M'1", X:"y"} gives select ... from Sys_Query where 1=1  and
                // MenuID = 'M''1'. A null value compares against ''.
                if (primaryKey.Contains(c))
                {
                    where = where + " and " + c + " = '" + (htList[c] ?? string.Empty).Replace("'", "''") + "'";
                }
            }
            where = " where 1=1 " + where;
            return "select " + sql + " from " + tabName + where;
        }
        /// <summary>
        /// 排除字段
        /// </summary>
        /// <returns></returns>
        private string GetSQLExclude()
        {
            //所有字段
            FieldInfo[] field = this.GetType().GetFields();

            string sql = string.Empty;
            //需要排除的字段
            foreach (FieldInfo f in field)
            {

                // Exact, case-sensitive match against the list.
                if (excludeList.IndexOf(f.Name) != -1)
                {
                    continue;
                }

                if (transField.ContainsKey(f.Name)) //字段属性转换
                {
                    sql += transField[f.Name] + ",";
                }
                else
                {
                    sql += f.Name + ",";
                }
            }
            // At least one field must survive the exclusion; trimming the comma from an empty
            // string throws ArgumentOutOfRangeException.
            sql = sql.Substring(0, sql.Length - 1);
            return sql;
        }
        #endregion
        #region 根据从数据库从分配值
        /// <summary>
        /// 从数据给对象赋值
        /// </summary>
        /// <param name="result">结果集</param>
        /// <param name="index">当前第几行结果</param>
        public void SetValue(string[,] result, int index)
        {
            // Assigns result columns positionally to the non-excluded fields, in the order
            // GetFields returns them. It stops when the columns run out, and fields left over keep
            // their values.
            FieldInfo[] field = this.GetType().GetFields();
            int col = 0;
            for (int j = 0; j < field.Length && col < result.GetLength(1); j++)
            {
                bool skip = false;
                for (int i = 0; i < excludeList.Count; i++)
                {
                    if (excludeList[i].ToString() == field[j].Name)
                    {
                        skip = true;
                        break;
                    }
                }
                if (skip)
                {
                    continue;
                }
                // Stores the raw string without conversion, so any non-string field reached here
                // has to be in excludeList, or FieldInfo.SetValue throws.
                field[j].SetValue(this, result[index, col++]);
            }
        }
        //从数据给对象赋值
        public void SetValue(string[,] result, string[,] columns, int index)
        {
            // Field names come from row 1 of columns. With columns[1,0]="MenuID", result[index,0]
            // goes to MenuID.
            for (int i = 0; i < columns.GetLength(1); i++)
            {
                // Double quotes become single quotes before assignment; null is passed on as null.
                string value = result[index, i] != null ? result[index, i].Replace("\"", "'") : null;
                SetValue(columns[1, i], value);
            }
        }
        //从数据给对象赋值
        public void SetValue(string[,] result, string[] columns, int index)
        {
            // Same as above, with the names taken from a flat array in the same order as the
            // result columns.
            for (int i = 0; i < columns.GetLength(0); i++)
            {
                string value = result[index, i] != null ? result[index, i].Replace("\"", "'") : null;
                SetValue(columns[i], value);
            }
        }
        //从数据给对象赋值
        public void SetValue(Hashtable data_0, string[,] columns, int index)
        {
            // Every key must be a string, or the foreach cast throws. Each pair is matched by
            // name.
            foreach (string i in data_0.Keys)
            {
                SetValue(i, data_0[i]);
            }
        }

        //从数据给对象赋值
        public void SetValue(Dictionary<string, string> data_0)
        {
            foreach (string i in data_0.Keys)
            {
                SetValue(i, data_0[i]);
            }
        }

        //从数据给对象赋值
        public  void SetValue(string name ,object value )
        {
            //主键，不需要再次付值
            if (excludeList.Count == 0)
            {
                // Fills the list only when it is empty, so a list set by a subclass constructor is
                // kept; the entries shield the bookkeeping fields from assignment.
                excludeList.Add("tabName");
                excludeList.Add("primaryKey");
                excludeList.Add("colCount");
                excludeList.Add("endString");
                excludeList.Add("transField");
                excludeList.Add("excludeList"); 
            }
            // Exact-case check. A differently cased name such as PrimaryKey still reaches the loop
            // and can match a string field of that name.
            if (name == "primaryKey")
            {
                return;
            }
            FieldInfo[] fields = this.GetType().GetFields();
            for ( int i = 0 ; i < fields.Length; i++)
            {
                
               // Array fields are never assignable through this method.
               if (fields[i].FieldType.FullName == typeof(string[]).FullName)
                {
                    continue;
                }
               // Removes every occurrence of the suffix: "ColName_Detail" becomes "ColName" when
               // endString is "_Detail".
               name = endString != string.Empty ? name.Replace(endString, string.Empty) : name;
               // The match ignores case, and the first matching field wins; names with no match
               // fall through and are ignored.
               if (fields[i].Name.ToUpper() == name.ToUpper() && fields[i].Name != "primaryKey")
               {
                   for (int x = 0; x < excludeList.Count; x++)
                   {
                       if (excludeList[x].ToString() == fields[i].Name)
                       {
                           // A field on the exclude list is left untouched; in the detail classes
                           // this is how Flwid stays unassigned.
                           return;
                       }
                   }
                       // Converts to the field's type, so 1 becomes "1" for string fields and null
                       // stays null. A value that cannot be converted throws to the caller.
                       fields[i].SetValue(this, Convert.ChangeType(value, fields[i].FieldType));
                       return;
               }
            }   
        }

        //从数据给对象赋值
        public  string GetValue(string name)
        {
            // The first case-insensitive match after the suffix is stripped is used, and array
            // fields are passed over while the search continues. The result is trimmed, null gives
            // "", double quotes become single quotes, and an unknown name gives "".
            FieldInfo [] field = this.GetType().GetFields();
            for(int i = 0 ; i < field.Length; i++)
            {
                if (field[i].Name.ToUpper() == (endString != string.Empty ? name.Replace(endString, string.Empty) : name).ToUpper())
                {
                    if (field[i].FieldType.FullName == typeof(string[]).FullName)
                    {
                        continue;
                    }
                    string ret = field[i].GetValue(this) != null ? field[i].GetValue(this).ToString().Trim() : string.Empty;
                    return ret.Replace("\"", "'");
                }
                
            }
            return string.Empty;
        }
        #endregion
        #region 获得SQL语句

        /// <summary>
        /// 根据类获SQL
        /// </summary>
        /// <returns></returns>
        public string[] GetInsert()
        {
            // Returns a single insert statement wrapped in an array.
            WMSService.PrivateFunc func = new WMSService.PrivateFunc();
            //需要排除的字段
            string sql = " insert into " + tabName + "(" + string.Join(",", this.GetSQL(excludeList).Split(',').Where(c => c != "serial").ToArray()) + ") values(";
            //所有字段
            FieldInfo[] field = this.GetType().GetFields();

            // Walks fields in the same order as the column list and skips serial and excluded
            // fields in the same way, so each value lines up with its column.
            for (int i = 0; i < field.Length; i++)
            {
                if (field.GetType() == typeof(string[]))
                {
                    continue;
                }
                if (field[i].Name == "serial")
                {
                    continue;
                }
                string value = field[i].GetValue(this) != null ? field[i].GetValue(this).ToString().Trim() : string.Empty;
                // Values of ten or more characters are handed to func.GetPreText; shorter ones
                // only have their single quotes doubled.
                if (value.Trim().Length > 9 && value.Trim().ToUpper().Substring(0, 10) != "CASE WHEN")
                {
                    value = func.GetPreText(value);
                }
                else
                {
                    value = value.Replace("'", "''");
                }

                // The value has already been read, but an excluded field adds nothing to the
                // values list.
                if (excludeList.IndexOf(field[i].Name) != -1)
                {
                    continue;
                }
                sql += "'" + value + "',";

            }
            // Swaps the trailing comma for the closing parenthesis.
            if (sql.Length > 0)
            {
                sql = sql.Substring(0, sql.Length - 1) + ")";
            }
            return new string[] { sql };
        }
        /// <summary>
        /// 根据类获SQL
        /// </summary>
        /// <returns></returns>
        public string[] GetUpdate()
        {
            // Writes every assignable field except key columns, keyed by primaryKey. MenuID "M1"
            // and TempletID "T1" give update Sys_Query set ... where 1=1  and MenuID = 'M1' and
            // TempletID = 'T1'.
            WMSService.PrivateFunc func = new WMSService.PrivateFunc();
            //需要排除的字段
            string sql = " update " + tabName + " set ";
            string set = string.Empty;
            FieldInfo[] field = this.GetType().GetFields();
            for (int i = 0; i < field.Length; i++)
            {
                // Array fields, primary key columns and excluded fields are not written; key
                // columns only identify the row.
                if (field[i].FieldType == typeof(string[]) || primaryKey.Contains(field[i].Name) || excludeList.IndexOf(field[i].Name) != -1)
                {
                    continue;
                }
                if (field[i].Name == "serial") // 自增编号不能修改
                {
                    continue;
                }
                // Values are trimmed and have single quotes doubled; null is written as ''.
                string value = field[i].GetValue(this) != null ? field[i].GetValue(this).ToString().Trim() : string.Empty;
                set = set + field[i].Name + " = '" + value.Replace("'", "''") + "',";
            }
            string where = string.Empty;
          
            for(int i = 0 ; i< primaryKey.Length  ; i ++)
            {
                // GetValue is used here, so the key value is trimmed and has double quotes turned
                // into single quotes before it is quoted.
                string value = GetValue(primaryKey[i]);

                if (excludeList.IndexOf(primaryKey[i]) != -1)
                {
                    continue;
                }
                if (primaryKey[i] == "serial") // 自增编号不能修改
                {
                    continue;
                }

                where = where + " and " + primaryKey[i] + " = '" + value.Replace("'", "''") + "'";
            }
            // With no set list or no key filter, the statement is empty instead of touching every
            // row or doing nothing useful.
            if (where != string.Empty && set != string.Empty)
            {
                sql = sql + " " + set.Remove(set.Length - 1) + " where 1=1 " + where;
            }
            else
            {
                sql = string.Empty;
            }
            return new string[] { sql };
        }

        /// <summary>
        /// 根据类获SQL
        /// </summary>
        /// <returns></returns>
        public string[] GetDelete()
        {
            // Returns a single delete statement keyed by the non-excluded primary key fields.
            WMSService.PrivateFunc func = new WMSService.PrivateFunc();
            //需要排除的字段
            string sql = " delete from " + tabName + " where 1=1 ";
            string where = string.Empty;

            for (int i = 0; i < primaryKey.Length; i++)
            {
                string value = GetValue(primaryKey[i]);

                if (excludeList.IndexOf(primaryKey[i]) != -1)
                {
                    continue;
                }

                where = where + " and " + primaryKey[i] + " = '" + value.Replace("'", "''") + "'";
            }
            // With no usable key, the statement is empty rather than a delete without filters.
            if (where != string.Empty)
            {
                sql = sql + " " + where;
            }
            else
            {
                sql = string.Empty;
            }
            return new string[] { sql };
        }

        /// <summary>
        /// Lists every public field, bookkeeping fields included, with raw values that may be null.
        /// </summary>
        public Dictionary<string,object> GetHashtable()
        {
            Dictionary<string, object> ht = new Dictionary<string, object>();

            FieldInfo[] field = this.GetType().GetFields();
            for (int i = 0; i < field.Length; i++)
            {
                ht.Add(field[i].Name, field[i].GetValue(this));
            }
            return ht;
        }

        /// <summary>
        /// Same as GetHashtable, but values are converted through ToString, and null becomes "".
        /// </summary>
        public Dictionary<string, string> GetHashtableStr()
        {
            Dictionary<string, string> ht = new Dictionary<string, string>();

            FieldInfo[] field = this.GetType().GetFields();
            for (int i = 0; i < field.Length; i++)
            {
                string value = field[i].GetValue(this) != null ? field[i].GetValue(this).ToString() : string.Empty;
                ht.Add(field[i].Name, value);
            }
            return ht;
        }


        #endregion
        #region 从网格赋值
        public void SetValue(DataGridViewX grid, int row)
        {
            // A row past the last one is ignored silently.
            if (row > grid.RowCount - 1)
            {
                return;
            }


            for (int i = 0; i < grid.Columns.Count; i++)
            {
                string name = grid.Columns[i].Name;
                // Empty cells become "", so SetValue stores "" rather than null.
                object value = grid[i, row].Value != null ? grid[i, row].Value : string.Empty;
                // Check box cells that read "True" or "False" are stored as 1 and 0, which
                // SetValue turns into "1" and "0".
                if (grid.Columns[i].GetType() == typeof(DataGridViewCheckBoxColumn))
                {
                    if (value.ToString() == Boolean.TrueString)
                    {
                        value = 1;
                    }
                    else if (value.ToString() == Boolean.FalseString)
                    {
                        value = 0;
                    }
                }
                else
                {
                    // Text cells have single quotes turned into double quotes, the opposite of
                    // what GetValue does on output.
                    if (value.GetType() == typeof(string))
                    {

                        value = (value as string).Replace("'","\"");
                    }
                }
                // Strips the suffix from the column name; SetValue strips it again, which leaves
                // the name unchanged.
                SetValue(endString != string.Empty ? name.Replace(endString, string.Empty) : name, value);
            }
        }
        #endregion

        #region
        /// <summary>
        /// 获取默认数据
        /// </summary>
        /// <returns></returns>
        public virtual Dictionary<string,object> GetDefaultValue()
        {
            // The base returns null, so SetDefault throws on enumeration unless a subclass
            // overrides this.
            return null;
        }
        public void SetDefault()
        {
            // Each default goes through SetValue(name, value), so excluded fields and unknown keys
            // are skipped and numbers are stored as strings.
            Dictionary<string, object> dic = GetDefaultValue();
            foreach (string c in dic.Keys)
            {
                SetValue(c, dic[c]);
            }
        }
        #endregion


    }
}
