/*
 * Moves one warehouse order's picking rows out of status 4 by building SQL update statements and
 * running them through WmsImpl against the database chosen by DBNo; every literal value passes
 * through Quote first.
 */
using System;
using WMSService;
using WMSService.RF;

namespace RF
{
    /// <summary>
    /// 拓展与特殊逻辑方法
    /// </summary>
    public class EXFunction
    {
        private PrivateFunc pf = new PrivateFunc();
        private PubFunction pb = new PubFunction();
        private WmsImpl api = new WmsImpl();
        public EXFunction()
        {
            string g_System = api.g_System;
        }
        //waitReCheck待复核
        public string[] WaitReCheck(string warehouseCode, string orderCode, string DBNo)
        {
            string[] res = null;
            // Only rows still in status 4 change to 3, so calling this again after a success
            // changes no rows.
            string up_orderStatus = "update wh_pickbz_b set orderstatus = '3' where warehousecode = '" + Quote(warehouseCode) + "' " +
                                    "and ordercode = '" + Quote(orderCode) + "' and orderstatus ='4'";

            res = api.ExecSQL(up_orderStatus, DBNo);
            return res;
        }
        //缓冲区复核
        public string[] HLReCheck(string warehouseCode, string orderCode, string DBNo)
        {
            string[] res = null;

            string[] exesql;
            exesql = new string[2];

            // Both statements filter on orderstatus 4, so only orders still in that status are
            // marked L in the pick table and in so_order_h.
            exesql[0] = "update wh_pickbz_b set orderstatus = 'L' where warehousecode = '" + Quote(warehouseCode) + "' " +
                                    "and ordercode = '" + Quote(orderCode) + "' and orderstatus ='4'";
            exesql[1] = "update so_order_h set ustatus ='L'  where warehousecode = '" + Quote(warehouseCode) + "' " +
                                   "and ordercode = '" + Quote(orderCode) + "' and orderstatus ='4'";

            res = api.ExecSQLS(exesql, DBNo);
            return res;
        }

        private static string Quote(string value)
        {
            // Doubles single quotes for SQL literals, e.g. A'B becomes A''B; a null result
            // concatenates as an empty string, giving ''.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
