/*
 * Exposes the outbound web methods of the service: order and purchase receiving, order
 * cancellation and pick-task summaries, including the reruns for shortages. Each method creates a
 * new worker object from the HZ.出库 namespaces, passes its parameters through unchanged and returns
 * that worker's string array as it is. Status codes and messages therefore come entirely from the
 * worker. Nothing is kept between calls; the warehouse code, DBNo and, where present, Language
 * travel with every request.
 */
using System;
using System.Web;
using System.Web.Services;

namespace WMSService
{
    /// <summary>
    /// 订单接收、订单取消、出库任务汇总
    /// </summary>
    public partial class WmsImpl : System.Web.Services.WebService
    {
        /// <summary>
        /// Order_Receive and So_Receive_New use the same order_receive worker but call different
        /// methods on it, with the same three arguments.
        /// </summary>
        [WebMethod]
        public string[] Order_Receive(string p_warehousecode, String DBNo, String Language)
        {
            var Hz = new HZ.出库.任务汇总.order_receive();
            return Hz.DoHZ(p_warehousecode, DBNo, Language);
        }

        [WebMethod]
        public string[] So_Receive_New(string p_warehousecode, String DBNo, String Language)
        {
            var Hz = new HZ.出库.任务汇总.order_receive();
            return Hz.So_Receive_New(p_warehousecode, DBNo, Language);
        }

        [WebMethod]
        public string[] Po_Receive(string p_warehousecode, String DBNo, String Language)
        {
            var Hz = new HZ.出库.任务汇总.order_receive();
            return Hz.Po_Receive(p_warehousecode, DBNo, Language);
        }

        /// <summary>
        /// The _Sap variants use order_receive_sap in place of order_receive and call methods of
        /// the same names on it.
        /// </summary>
        [WebMethod]
        public string[] Po_Receive_Sap(string p_warehousecode, String DBNo, String Language)
        {
            var Hz = new HZ.出库.任务汇总.order_receive_sap();
            return Hz.Po_Receive(p_warehousecode, DBNo, Language);
        }

        [WebMethod]
        public string[] So_Receive_New_Sap(string p_warehousecode, String DBNo, String Language)
        {
            var Hz = new HZ.出库.任务汇总.order_receive_sap();
            return Hz.So_Receive_New(p_warehousecode, DBNo, Language);
        }

        [WebMethod]
        public string[] So_Receive_JN_Sap(string p_warehousecode, String DBNo, String Language)
        {
            var Hz = new HZ.出库.任务汇总.order_receive_sap();
            return Hz.So_Receive_JN(p_warehousecode, DBNo, Language);
        }

        /// <summary>
        /// Cancle_Order and Order_Cancel both go through Cancle_order with different parameter
        /// sets. Order_Cancel takes the order code first, then a user ID in place of the owner and
        /// operator codes.
        /// </summary>
        [WebMethod]
        public string[] Cancle_Order(string p_warehousecode, string p_ownercode, string p_ordercode, string p_operatorcode, String DBNo)
        {
            var Hz = new HZ.出库.订单取消.Cancle_order();
            return Hz.DoHZ(p_warehousecode, p_ownercode, p_ordercode, p_operatorcode, DBNo);
        }

        [WebMethod]
        public string[] Order_Cancel(string ordercode, string warehousecode, string userID, String DBNo)
        {
            var Hz = new HZ.出库.订单取消.Cancle_order();
            return Hz.Order_Cancel(ordercode, warehousecode, userID, DBNo);
        }

        /// <summary>
        /// All seventeen parameters are forwarded in declaration order. The tests call it with only
        /// warehouse, owner, DBNo and Language filled and the others empty.
        /// </summary>
        [WebMethod]
        public string[] Create_PickTask(string p_warehousecode, string p_ownercode, string p_custcode, string p_groupcode, string p_ordercode,
            string p_orderdate, string p_prearrivaldate, string p_billtype, string p_weekday, string p_isurgent, string p_sqlwhere, string p_strtype, string p_strinfo,
            string p_hztype, string p_rehztype, String DBNo, String Language)
        {
            var Hz = new HZ.出库.任务汇总.create_picktask();
            return Hz.DoHZ(p_warehousecode, p_ownercode, p_custcode, p_groupcode, p_ordercode, p_orderdate, p_prearrivaldate, p_billtype, p_weekday,
                p_isurgent, p_sqlwhere, p_strtype, p_strinfo, p_hztype, p_rehztype, DBNo, Language);
        }

        /// <summary>
        /// In the tests, a rerun for a pick code whose stock was short adds a task for the
        /// remaining quantity once stock is available, and sets that shortage to zero.
        /// </summary>
        [WebMethod]
        public string[] Create_PickTask_Short(string p_warehousecode, string p_pickCode, String DBNo, String Language)
        {
            var Hz = new HZ.出库.任务汇总.create_picktask_short();
            return Hz.DoHZ(p_warehousecode, p_pickCode, DBNo, Language);
        }

        /// <summary>
        /// This is the seeding-pool counterpart of Create_PickTask_Short; in the tests its tasks
        /// land in wh_pickbz_h and its shortage rows in wh_pickbz_short.
        /// </summary>
        [WebMethod]
        public string[] Create_PickTaskBZ_Short(string p_warehousecode, string p_pickCode, String DBNo, String Language)
        {
            var Hz = new HZ.出库.任务汇总.create_picktaskbz_short();
            return Hz.DoHZ(p_warehousecode, p_pickCode, DBNo, Language);
        }
    }
}
