/*
 * Declares five row classes over Sys_Query_Templet. Each one fixes the same two-column key
 * (MenuID, TempletID), and its constructor hands the base that key, an exclusion list and an end
 * string. The public string fields hold a row's column values. The base members primaryKey and
 * endString are set only in these constructors.
 */
using System.Collections;
namespace WMSQueryTemplet
{
    public class Sys_QueryAdd : Sys_Query_Templet
    {
        public string TempletID;
        public string MenuID;
        public string ColName;
        public string ColRemark;
        public string DisplayOrders;
        /// <summary>
        /// Hides the base member of the same name and builds a new array on every read. The
        /// constructor stores that array in base.primaryKey.
        /// </summary>
        public string[] primaryKey
        {
            get { return new string[] { "MenuID", "TempletID" }; }
        }

        public Sys_QueryAdd()
        {
            // Lists member names, including primaryKey, endString and excludeList themselves; none
            // of the data fields declared above is in it.
            this.excludeList = new ArrayList() { "colCount", "excludeList", "primaryKey", "endString", "transField" };
            base.primaryKey = this.primaryKey;
            base.endString = " ";
        }
    }
    public class Sys_QueryAdd_Detail : Sys_Query_Templet
    {
        public string TempletID;
        public string MenuID;
        public string ColName;
        public string ColRemark;
        public string DisplayOrders;
        public string[] primaryKey
        {
            get { return new string[] { "MenuID", "TempletID" }; }
        }

        public Sys_QueryAdd_Detail()
        {
            this.excludeList = new ArrayList() { "colCount", "excludeList", "primaryKey", "endString", "transField" };
            base.primaryKey = this.primaryKey;
            // This is the only difference from Sys_QueryAdd: the fields and key are the same, but
            // endString is "_Detail" instead of a single space.
            base.endString = "_Detail";
        }
    }
    public class Sys_QueryDe_Button : Sys_Query_Templet
    {
        public string Flwid;
        public string TempletID;
        public string MenuID;
        public string ButtonParm;
        public string serial;
        public string[] primaryKey
        {
            get { return new string[] { "MenuID", "TempletID" }; }
        }

        public Sys_QueryDe_Button()
        {
            // Unlike its siblings, this list also names Flwid and serial, two of this class's own
            // fields.
            this.excludeList = new ArrayList() { "Flwid", "serial", "colCount", "excludeList", "primaryKey", "endString", "transField" };
            base.primaryKey = this.primaryKey;
            base.endString = " ";
        }
    }
    public class Sys_QueryDe_PrintInfo : Sys_Query_Templet
    {
        public string TempletID;
        public string MenuID;
        public string[] primaryKey
        {
            get { return new string[] { "MenuID", "TempletID" }; }
        }

        public Sys_QueryDe_PrintInfo()
        {
            this.excludeList = new ArrayList() { "colCount", "excludeList", "primaryKey", "endString", "transField" };
            base.primaryKey = this.primaryKey;
            base.endString = " ";
        }
    }
    public class Sys_QueryDe_DelCheck : Sys_Query_Templet
    {
        public string TempletID;
        public string MenuID;
        public string CheckSQL;
        public string[] primaryKey
        {
            get { return new string[] { "MenuID", "TempletID" }; }
        }

        public Sys_QueryDe_DelCheck()
        {
            this.excludeList = new ArrayList() { "colCount", "excludeList", "primaryKey", "endString", "transField" };
            base.primaryKey = this.primaryKey;
            base.endString = " ";
        }
    }
}
