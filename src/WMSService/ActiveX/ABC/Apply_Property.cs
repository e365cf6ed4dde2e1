/*
 * Copies manually assigned ABC classes from abc_byhand into bd_inventory_property, either for one
 * item in one warehouse or for every matching row. Each method builds two SQL statements, a log
 * insert and then the update, and passes them together to _WMSService.ExecSQLS under the given
 * DBNo, returning its results unchanged. The log insert comes first so that ABC_Apply_log keeps
 * the class each row held before it was overwritten.
 */
using System.Linq;
using WMSService;
using WMSService.ActiveX;

namespace WMSService.ActiveX.ABC
{
    /// <summary>
    /// 商品ABC定义应用类
    /// </summary>
    public class Apply_Property : HzTemplet
    {
        /// <summary>
        /// 应用某一商品的ABC定义
        /// </summary>
        /// <param name="warehousecode">仓库编码</param>
        /// <param name="invcode">商品编码</param>
        /// <param name="DoMan">操作人</param>
        /// <returns></returns>
        public string[] Apply_ABC_One(string warehousecode,string invcode,string DoMan,string DBNo)
        {
            string[] strSqls=new string[2];
            // Logs every property row for this item and warehouse, even one with no abc_byhand row
            // that the update leaves unchanged. Styles 120 and 114 cut the date and time columns
            // to yyyy-mm-dd and hh:mi:ss.
            strSqls[0] = @"insert into ABC_Apply_log(warehousecode,invcode,invname,abctype,doman,dodate,dotime) 
                          select warehousecode,invcode,dbo.GetInvName(invcode),abcdefinition,'" + SqlValue(DoMan) + "',convert(varchar(10),getdate(),120),convert(varchar(8),getdate(),114) from bd_inventory_property where invcode in ('" + SqlValue(invcode) + "') and warehousecode='" + SqlValue(warehousecode) + "'";
            strSqls[1] = "update bd_inventory_property set abcdefinition=abc_byhand.abctype from abc_byhand where bd_inventory_property.invcode=abc_byhand.invcode and bd_inventory_property.warehousecode=abc_byhand.warehousecode and abc_byhand.invcode in ('" + SqlValue(invcode) + "') and bd_inventory_property.warehousecode='" + SqlValue(warehousecode) + "'";

            string[] results=_WMSService.ExecSQLS(strSqls,DBNo);

            return results;
        }

        /// <summary>
        /// 应用全部商品的ABC定义
        /// </summary>
        /// <param name="warehousecode">仓库编码</param>
        /// <param name="DoMan">操作人</param>
        /// <param name="DBNo">数据库连接号</param>
        /// <returns></returns>
        public string[] Apply_ABC_ALL(string warehousecode, string DoMan, string DBNo)
        {
            string[] strSqls = new string[2];
            strSqls[0] = "insert into ABC_Apply_log(warehousecode,invcode,invname,abctype,doman,dodate,dotime) \r\n                          select a.warehousecode,a.invcode,dbo.GetInvName(a.invcode),a.abcdefinition,'" + SqlValue(DoMan) + "',convert(varchar(10),getdate(),120),convert(varchar(8),getdate(),114) from bd_inventory_property a,abc_byhand b  where a.warehousecode=b.warehousecode and a.invcode=b.invcode";
            // The join on invcode and warehousecode alone decides which rows change, and these are
            // the same rows the insert above logged.
            strSqls[1] = "update bd_inventory_property set abcdefinition=abc_byhand.abctype from abc_byhand where bd_inventory_property.invcode=abc_byhand.invcode and bd_inventory_property.warehousecode=abc_byhand.warehousecode";

            string[] results = _WMSService.ExecSQLS(strSqls, DBNo);

            return results;
        }
    }
}
