/*
 * Defines four more template tables as field-per-column classes on the shared reflection base. The
 * first is a column-definition table with per-operator overrides, the second holds print settings,
 * and the other two are filter tables that carry a Color. The filter classes also test a cell
 * value against one or two stored conditions. Each condition becomes a script expression in which
 * the cell value is escaped into a single-quoted literal and evaluated through JScriptCheck; the
 * results are then joined by LinkCondition and evaluated once more. The two filter classes differ
 * only in the suffix stripped from incoming names: "_Detail" for one and a single space for the
 * other.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
namespace WMSQueryTemplet
{
    /// <summary>
    /// Same layout as the detail column table, plus CanMulSelect, ParamFlag, SelectorID,
    /// SelectorTempletID, WhereFlag and WhereOrder. Its overrides come from Sys_QueryDe_User.
    /// </summary>
    public class Sys_QueryDe : Sys_Query_Templet
    {
        public string Flwid;
        public string TempletID;
        public string MenuID;
        public string TableName;
        public string ColName;
        public string CustomCol;
        public string ConditionRefer;
        public string ColRemark;
        public string QueryCol;
        public string IsQueryCondition;
        public string ColWidth;
        public string IsNumber;
        public string IsEmptyAble;
        public string IsVisible;
        public string IsGroupBy;
        public string IsHaving;
        public string DisplayOrders;
        public string IsFuzzy;
        public string CanMulSelect;
        public string QueryType;
        public string QueryTypeNo;
        public string SortOrder;
        public string SortType;
        public string QueryReference;
        public string IsNeedSum;
        public string IsReturnCol;
        public string ParamFlag;
        public string SelectorID;
        public string SelectorTempletID;
        public string IsSubTotal;
        public string WhereFlag;
        public string CustomSum;
        public string WhereOrder;
        public string Languages;
        public string[] primaryKey
        {
            get { return new string[] { "MenuID", "TempletID" }; }
        }
        /// <summary>
        /// Skipped by insert and update but still selected and assignable; the override subqueries
        /// below join on it.
        /// </summary>
        public string serial = string.Empty;
        public Sys_QueryDe()
        {
            // Flwid is excluded, so it is neither part of generated column lists nor assignable
            // through SetValue.
            this.excludeList = new ArrayList() { "Flwid", "colCount", "excludeList", "primaryKey", "endString", "transField" };
            base.primaryKey = this.primaryKey;
            // With a one-space suffix, SetValue and GetValue remove every space from a name before
            // matching, so "Col Name" matches ColName.
            base.endString = " ";
            // The operator's own value from Sys_QueryDe_User wins through isnull, otherwise the
            // template value is used; the alias keeps the column name equal to the field name.
            transField.Add("ColRemark", "isnull((select ColRemark from Sys_QueryDe_User where menuID = Sys_QueryDe.menuID and templetid =Sys_QueryDe.templetID and serial =Sys_QueryDe.serial and operatorCode = '$operatorCode$' ),ColRemark) as ColRemark");
            transField.Add("ColWidth", "isnull((select ColWidth from Sys_QueryDe_User where menuID = Sys_QueryDe.menuID and templetid =Sys_QueryDe.templetID and serial =Sys_QueryDe.serial and operatorCode = '$operatorCode$'),ColWidth) as ColWidth");
            transField.Add("SortOrder", "isnull((select SortOrder from Sys_QueryDe_User where menuID =Sys_QueryDe.menuID and templetid =Sys_QueryDe.templetID and serial =Sys_QueryDe.serial and operatorCode = '$operatorCode$'),SortOrder) as SortOrder");
            transField.Add("SortType", "isnull((select SortType from Sys_QueryDe_User where menuID =Sys_QueryDe.menuID and templetid =Sys_QueryDe.templetID and serial =Sys_QueryDe.serial and operatorCode = '$operatorCode$'),SortType) as SortType");
            transField.Add("IsVisible", "isnull((select IsVisible from Sys_QueryDe_User where menuID =Sys_QueryDe.menuID and templetid =Sys_QueryDe.templetID and serial =Sys_QueryDe.serial and operatorCode = '$operatorCode$'),IsVisible) as IsVisible");
            transField.Add("DisplayOrders", "isnull((select DisplayOrders from Sys_QueryDe_User where menuID =Sys_QueryDe.menuID and templetid =Sys_QueryDe.templetID and serial =Sys_QueryDe.serial and operatorCode = '$operatorCode$'),DisplayOrders) as DisplayOrders");
            transField.Add("Languages", "dbo.GetColRemark_Language(menuid,templetid,colremark,'" + GetType().Name + "_language',serial) AS Languages");

        }

        /// <summary>
        /// 获取默认数据
        /// </summary>
        /// <returns></returns>
        public override Dictionary<string, object> GetDefaultValue()
        {
            // Numeric defaults are stored as strings by SetValue, for example WhereOrder 0 becomes
            // "0". Keys with no matching field are ignored.
            Dictionary<string, object> dic = new Dictionary<string, object>()
                            {{"Flwid",string.Empty} ,
                            {"MenuID",string.Empty},
                            {"TableName",string.Empty},
                            {"ColName",string.Empty},
                            {"CustomCol",string.Empty},
                            {"ConditionRefer","0"},
                            {"ColRemark",string.Empty},
                            {"QueryCol",string.Empty},
                            {"IsQueryCondition",1},
                            {"ColWidth","80"},
                            {"IsNumber",0},
                            {"IsEmptyAble",0},
                            {"IsVisible",1},
                            {"IsGroupBy",0},
                            {"IsHaving",0},
                            {"DisplayOrders",0},
                            {"IsFuzzy",0},
                            {"CanMulSelect",0},
                            {"QueryType","0"},
                            {"QueryTypeNo",string.Empty},
                            {"SortOrder",0},
                            {"SortType",string.Empty},
                            {"QueryReference",string.Empty},
                            {"IsNeedSum",0},
                            {"IsPageSum",0},
                            {"IsReturnCol",0},
                            {"ParamFlag",0},
                            {"SelectorID",string.Empty},
                            {"SelectorTempletID",string.Empty},
                            {"IsSubTotal",0},
                            {"WhereFlag",0},
                            {"CustomSum",string.Empty},
                            {"WhereOrder",0}};
            return dic;
        }
    }
    /// <summary>
    /// Print settings per template. The fields start as empty strings rather than null, so
    /// GetHashtable and GetHashtableStr report "" for anything not yet assigned.
    /// </summary>
    public class Sys_QueryDe_Print : Sys_Query_Templet
    {
        public string Flwid = string.Empty;
        public string PrintFile = string.Empty;
        public string TempletID = string.Empty;
        public string MenuID = string.Empty;
        /// <summary>
        /// Differs from the string[] primaryKey only by letter case. SetValue returns early for the
        /// exact name "primaryKey" but assigns this field for "PrimaryKey". GetValue skips the
        /// array field and keeps searching, so either spelling reads this value.
        /// </summary>
        public string PrimaryKey = string.Empty;
        public string IPrintCount = string.Empty;
        public string AfterPrint = string.Empty;
        public string PageHeight = string.Empty;
        public string PageWidth = string.Empty;
        public string LeftMargin = string.Empty;
        public string RightMargin = string.Empty;
        public string TopMargin = string.Empty;
        public string BottomMargin = string.Empty;
        public string PageCount = string.Empty;
        public string AutoFill = string.Empty;
        public string IsMultiPrint = string.Empty;

        public string[] primaryKey
        {
            get { return new string[] { "MenuID", "TempletID" }; }
        }

        public Sys_QueryDe_Print()
        {
            this.excludeList = new ArrayList() { "Flwid", "colCount", "excludeList", "primaryKey", "endString", "transField" };
            base.primaryKey = this.primaryKey;
            base.endString = " ";
        }
        /// <summary>
        /// 获取默认数据
        /// </summary>
        /// <returns></returns>
        public override Dictionary<string, object> GetDefaultValue()
        {
            // Page sizes and margins default to 0 and PageCount to 1; SetValue stores them as "0"
            // and "1". Flwid gets no default.
            Dictionary<string, object> dic = new Dictionary<string, object>()
            {{"TempletID",string.Empty},
            {"PrintFile",string.Empty},
            {"MenuID",string.Empty},
            {"PrimaryKey",string.Empty},
            {"IPrintCount",string.Empty},
            {"AfterPrint",string.Empty},
            {"PageHeight",0},
            {"PageWidth",0},
            {"LeftMargin",0},
            {"RightMargin",0},
            {"TopMargin",0},
            {"BottomMargin",0},
            {"PageCount",1},
            {"AutoFill",0},
            {"IsMultiPrint",0}
            } ;
            return dic;
        }
    }
    public class Sys_QueryDe_Filter : Sys_Query_Templet
    {
        public string TempletID;
        public string MenuID;
        public string ColNameFilter;
        public string Condition1;
        public string Value1;
        public string IsNumber1;
        public string LinkCondition;
        public string Condition2;
        public string Value2;
        public string IsNumber2;
        public string Color;
        public string[] primaryKey
        {
            get { return new string[] { "MenuID", "TempletID" }; }
        }

        public Sys_QueryDe_Filter()
        {
            this.excludeList = new ArrayList() { "colCount", "excludeList", "primaryKey", "endString", "transField" };
            base.primaryKey = this.primaryKey;
            base.endString = " ";
        }

        /// <summary>
        /// Turns text into the body of a single-quoted script literal. Null yields an empty
        /// literal, and "a'b" becomes a\'b.
        /// </summary>
        private static string EscapeScriptString(string s)
        {
            if (s == null) return string.Empty;
            // Backslashes are doubled first; otherwise the backslashes added for quotes and line
            // breaks would be doubled again. CR, LF, U+2028 and U+2029 are escaped so that the
            // literal stays on one line.
            return s.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\u2028", "\\u2028").Replace("\u2029", "\\u2029");
        }


        /// <summary>
        /// 获取默认数据
        /// </summary>
        /// <returns></returns>
        public override Dictionary<string, object> GetDefaultValue()
        {
            // After SetDefault, IsNumber1 and IsNumber2 both hold "0", so both conditions start in
            // the quoted string comparison branch.
            Dictionary<string, object> dic = new Dictionary<string, object>()
            {
                {"ColNameFliter",string.Empty},
                {"Condition1",string.Empty},
                {"Value1",string.Empty},
                 {"IsNumber1",0},
                {"LinkCondition",string.Empty},
                {"Condition2",string.Empty},
                {"Value2",string.Empty},
                {"IsNumber2","0"},
                {"Color",string.Empty}
            };
            return dic;
        }


        /// <summary>
        /// Returns true when the cell value satisfies the first condition, or the two conditions
        /// joined by LinkCondition. It returns false when no condition is set or when building or
        /// evaluating the expression fails.
        /// </summary>
        public bool CheckCondition(string value)
        {
            WMSQueryTemplet.JScriptCheck jsc = new JScriptCheck();
            bool ret = false;
            string evalSql = string.Empty;

            string sql1 = string.Empty;
            string sql2 = string.Empty;


            //--第一个条件
            if (this.Condition1 != string.Empty)
            {
                // "Like" is delegated to jsc.IsLike. Its returned text is evaluated in the same
                // way as the operator expressions.
                if (this.Condition1 == "Like")
                {
                    sql1 = jsc.IsLike(value, this.Value1);
                }
                else
                {

                    // IsNumber1 "0" quotes both sides, so value "10", Condition1 ">" and Value1
                    // "9" give '10'>'9'. Any other IsNumber1 leaves Value1 bare: '10'> 9. Only the
                    // cell value is passed through EscapeScriptString.
                    if (this.IsNumber1 == "0")
                    {
                        sql1 = "'" + EscapeScriptString(value) + "'" + this.Condition1 + "'" + this.Value1 + "'";
                    }
                    else
                    {
                        sql1 = "'" + EscapeScriptString(value) + "'" + this.Condition1 + " " + this.Value1 + " ";
                    }
                }
            }

            //--第二个条件
            if (this.LinkCondition != string.Empty && this.Condition2 != string.Empty)
            {
                // Built only when both LinkCondition and Condition2 are set; otherwise sql2 stays
                // empty and the first condition alone decides.
                if (this.Condition2 == "Like")
                {
                    sql2 = jsc.IsLike(value, this.Value2);
                }
                else
                {
                    if (this.IsNumber2 == "0")
                    {
                        sql2 = "'" + EscapeScriptString(value) + "'" + this.Condition2 + "'" + this.Value2 + "'";
                    }
                    else
                    {
                        sql2 = "'" + EscapeScriptString(value) + "'" + this.Condition2 + " " + this.Value2 + " ";
                    }
                }
            }

            try
            {
                // With neither condition set there is nothing to test, and the value counts as not
                // matching.
                if (sql1.Length == 0 && sql2.Length == 0)
                {
                    return false;
                }

                // Each expression is evaluated on its own first. The two results are joined as
                // text with LinkCondition, and the combined text is evaluated again.
                evalSql = jsc.Eval(sql1);
                if (this.LinkCondition != string.Empty && this.Condition2 != string.Empty)
                {
                    evalSql = evalSql + " " + this.LinkCondition + " " + jsc.Eval(sql2);
                }
                // The final result must be text that Convert.ToBoolean accepts; anything else
                // throws and is handled by the catch below.
                ret = Convert.ToBoolean(jsc.Eval(evalSql));
            }
            catch (Exception ex)
            {
                // Errors are logged with their message only and reported as a non-match, so a
                // broken filter never raises to the caller.
                WMSService.PrivateFunc func = new WMSService.PrivateFunc();
                func.AddLog(ex.Message);
                return false;
            }
            return ret;
        }


    }
    /// <summary>
    /// Same fields and condition logic as Sys_QueryDe_Filter, but incoming names lose a "_Detail"
    /// suffix instead of spaces.
    /// </summary>
    public class Sys_QueryDetail_Filter : Sys_Query_Templet
    {
        public string TempletID;
        public string MenuID;
        public string ColNameFilter;
        public string Condition1;
        public string Value1;
        public string IsNumber1;
        public string LinkCondition;
        public string Condition2;
        public string Value2;
        public string IsNumber2;
        public string Color;
        public string[] primaryKey
        {
            get { return new string[] { "MenuID", "TempletID" }; }
        }

        public Sys_QueryDetail_Filter()
        {
            this.excludeList = new ArrayList() { "colCount", "excludeList", "primaryKey", "endString", "transField" };
            base.primaryKey = this.primaryKey;
            base.endString = "_Detail";
        }

        /// <summary>
        /// Escapes in the same order as the other filter class: backslash first, then quotes and
        /// line terminators.
        /// </summary>
        private static string EscapeScriptString(string s)
        {
            if (s == null) return string.Empty;
            return s.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\u2028", "\\u2028").Replace("\u2029", "\\u2029");
        }


        /// <summary>
        /// 获取默认数据
        /// </summary>
        /// <returns></returns>
        public override Dictionary<string, object> GetDefaultValue()
        {
            Dictionary<string, object> dic = new Dictionary<string, object>()
            {
                {"ColNameFliter",string.Empty},
                {"Condition1",string.Empty},
                {"Value1",string.Empty},
                 {"IsNumber1",0},
                {"LinkCondition",string.Empty},
                {"Condition2",string.Empty},
                {"Value2",string.Empty},
                {"IsNumber2","0"},
                {"Color",string.Empty}
            };
            return dic;
        }


        /// <summary>
        /// Same steps as Sys_QueryDe_Filter.CheckCondition: build one or two expressions, evaluate
        /// each, join them with LinkCondition, evaluate again, and log and return false on failure.
        /// </summary>
        public bool CheckCondition(string value)
        {
            WMSQueryTemplet.JScriptCheck jsc = new JScriptCheck();
            bool ret = false;
            string evalSql = string.Empty;

            string sql1 = string.Empty;
            string sql2 = string.Empty;
            

            //--第一个条件
            if(this.Condition1 !=string.Empty)
            {
                if(this.Condition1 == "Like")
                {
                    sql1 = jsc.IsLike(value, this.Value1);
                }
                else
                 {
               
                     // Any IsNumber1 other than exactly "0", including an empty one, takes the
                     // bare, unquoted form for Value1.
                     if(this.IsNumber1 == "0")
                     {
                         sql1 = "'" + EscapeScriptString(value) + "'" + this.Condition1 + "'" + this.Value1 + "'";
                     }
                     else
                     {
                         sql1 = "'" + EscapeScriptString(value) + "'" + this.Condition1 + " " + this.Value1 + " ";
                     }
                }
            }

            //--第二个条件
            if (this.LinkCondition != string.Empty && this.Condition2 != string.Empty)
            {
                if(this.Condition2 == "Like")
                {
                    sql2 = jsc.IsLike(value, this.Value2);
                }
                else
                {
                    if (this.IsNumber2 == "0")
                    {
                        sql2 = "'" + EscapeScriptString(value) + "'" + this.Condition2 + "'" + this.Value2 + "'";
                    }
                    else
                    {
                        sql2 = "'" + EscapeScriptString(value) + "'" + this.Condition2 + " " + this.Value2 + " ";
                    }
                }
            }

            try
            {
                // Returns false before anything is evaluated when no condition produced an
                // expression.
                if (sql1.Length == 0 && sql2.Length == 0)
                {
                    return false;
                }

                evalSql = jsc.Eval(sql1);
                if (this.LinkCondition != string.Empty && this.Condition2 != string.Empty)
                {
                    evalSql = evalSql + " " + this.LinkCondition + " " + jsc.Eval(sql2);
                }
                // The combined result goes through Convert.ToBoolean, so an evaluation that yields
                // non-boolean text ends in the catch block.
                ret = Convert.ToBoolean(jsc.Eval(evalSql));
            }
            catch (Exception ex)
            {
                WMSService.PrivateFunc func = new WMSService.PrivateFunc();
                func.AddLog(ex.Message);
                return false;
            }
            return ret;
        }


    }
}
