/*
 * Describes one query template as a row of the table named after the class: each public string
 * field is a column, and the reflection-based base class turns these fields into select, insert,
 * update and delete statements. The constructor keeps the base bookkeeping fields out of those
 * statements, keys rows on MenuID and TempletID, and sets a one-space suffix that is stripped from
 * incoming names before they are matched to fields.
 */
using System.Windows.Forms;
using System.Collections;
namespace WMSQueryTemplet
{
    public class Sys_Query : Sys_Query_Templet
    {
        public string TempletID;
        public string TempletName;
        public string MenuID;
        public string MenuName;
        public string Remark;
        public string DBNo;
        public string TableName;
        public string FromCondition;
        public string WhereCondition;
        public string GroupByCondition;
        public string HavingCondition;
        public string QueryType;
        public string TableNameDet;
        public string FromConditionDet;
        public string WhereConditionDet;
        public string GroupByConditionDet;
        public string HavingConditionDet;
        public string LinkCondition;
        public string LinkConditionDet;
        public string AfterAdd;
        public string AfterAdd_Detail;
        public string AddMan;
        public string AddTime;
        public string UpdateCheck;
        public string IsDistinct;
        public string IsDistinctDet;
        public string IsBoard;
        public string Inverval;
        public string FontSize;
        public string AllowUpdate;
        public string AllowRowCnt;
        public string canInsert;
        public string canUpdate;
        public string canDelete;
        public string MulModify;

        /// <summary>
        /// This is a property, not a field, so reflection over fields never lists it. The
        /// constructor copies it into the base field that the update, delete and query where
        /// clauses read.
        /// </summary>
        public string[] primaryKey
        {
            get { return new string[] { "MenuID", "TempletID" }; }
        }
        public Sys_Query()
        {
            this.excludeList = new ArrayList() { "colCount", "excludeList", "primaryKey", "endString", "transField" };
            base.primaryKey = this.primaryKey;
            base.endString = " ";
        }
    }
}
