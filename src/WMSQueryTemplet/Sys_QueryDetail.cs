/*
 * Maps one column definition of a query template to the table of the same name, reusing the base
 * class's reflection-driven SQL building and value copying. The constructor excludes Flwid
 * together with the base bookkeeping fields, so Flwid never enters generated SQL and never
 * receives a value through SetValue. Select lists replace several display columns with
 * per-operator overrides through transField, and incoming names lose their "_Detail" suffix before
 * they are matched to fields.
 */
using System.Linq;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
namespace WMSQueryTemplet
{
    public class Sys_QueryDetail : Sys_Query_Templet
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
        public string QueryType;
        public string QueryTypeNo;
        public string SortOrder;
        public string SortType;
        public string QueryReference;
        public string IsNeedSum;
        public string IsPageSum;
        public string IsReturnCol;
        public string IsSubTotal;
        public string CustomSum;
        public string RoundTo;
        public string Languages;
        public string[] primaryKey
        {
            get { return new string[] { "MenuID", "TempletID" }; }
        }
        /// <summary>
        /// Left out of the insert column list and values and never written by update. It is not
        /// excluded, though, so select lists and SetValue still include it, and the override
        /// subqueries below join on it.
        /// </summary>
        public string serial = string.Empty;
        public Sys_QueryDetail()
        {
            this.excludeList = new ArrayList() { "Flwid", "colCount", "excludeList", "primaryKey", "endString", "transField" };
            base.primaryKey = this.primaryKey;
            base.endString = "_Detail";
            // Each override subquery reads the current operator's row from Sys_QueryDetail_User
            // and falls back to the template's own value through isnull. The alias keeps the
            // result column named like the field, so SetValue can match it back. The literal
            // $operatorCode$ text is passed through unchanged by this class.
            transField.Add("ColRemark", "isnull((select ColRemark from Sys_QueryDetail_User where menuID =Sys_QueryDetail.menuID and templetid =Sys_QueryDetail.templetID and serial =Sys_QueryDetail.serial and operatorCode = '$operatorCode$' ),ColRemark) as ColRemark");
            transField.Add("ColWidth", "isnull((select ColWidth from Sys_QueryDetail_User where menuID =Sys_QueryDetail.menuID and templetid =Sys_QueryDetail.templetID and serial =Sys_QueryDetail.serial and operatorCode = '$operatorCode$'),ColWidth) as ColWidth");
            transField.Add("SortOrder", "isnull((select SortOrder from Sys_QueryDetail_User where menuID =Sys_QueryDetail.menuID and templetid =Sys_QueryDetail.templetID and serial =Sys_QueryDetail.serial and operatorCode = '$operatorCode$'),SortOrder) as SortOrder");
            transField.Add("SortType", "isnull((select SortType from Sys_QueryDetail_User where menuID =Sys_QueryDetail.menuID and templetid =Sys_QueryDetail.templetID and serial =Sys_QueryDetail.serial and operatorCode = '$operatorCode$'),SortType) as SortType");
            transField.Add("IsVisible", "isnull((select IsVisible from Sys_QueryDetail_User where menuID =Sys_QueryDetail.menuID and templetid =Sys_QueryDetail.templetID and serial =Sys_QueryDetail.serial and operatorCode = '$operatorCode$'),IsVisible) as IsVisible");
            transField.Add("DisplayOrders", "isnull((select DisplayOrders from Sys_QueryDetail_User where menuID =Sys_QueryDetail.menuID and templetid =Sys_QueryDetail.templetID and serial =Sys_QueryDetail.serial and operatorCode = '$operatorCode$'),DisplayOrders) as DisplayOrders");
            // The table argument is built from the runtime type name, so this class passes
            // 'Sys_QueryDetail_language', while a subclass would pass its own name plus
            // '_language'.
            transField.Add("Languages", "dbo.GetColRemark_Language(menuid,templetid,colremark,'" + GetType().Name + "_language',serial) AS Languages");

         
        }

        /// <summary>
        /// 获取默认数据
        /// </summary>
        /// <returns></returns>
        public override Dictionary<string, object> GetDefaultValue()
        {
            // Numbers such as 1 or 0 become the strings "1" and "0" when SetDefault hands them to
            // SetValue, because every field here is a string. Keys that match no field are skipped
            // silently.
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
                            {"QueryType","0"},
                            {"QueryTypeNo",string.Empty},
                            {"SortOrder",0},
                            {"SortType",string.Empty},
                            {"QueryReference",string.Empty},
                            {"IsNeedSum",0},
                            {"IsPageSum",0},
                            {"IsReturnCol",0},
                            {"CustomSum",string.Empty},
                            {"Round","2"}};
            return dic;
        }

    }
}
