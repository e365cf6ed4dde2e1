/*
 * Groups the string codes stored and compared for purchase orders, receipts, allocation, stock,
 * picking, stock counts, tasks and vehicles, with one nested static class per code family. Each
 * family is a set of public static string fields reached by qualified name, such as
 * ClsStatus.PickStatus.finished. There are no methods or shared logic, so nothing depends on call
 * order.
 */
using System.Web;
using System.Xml.Serialization;

namespace WmsTools.OrderStatus
{
    /// <summary>
    /// Has only nested static classes and no members of its own, so every code is reached without
    /// an instance.
    /// </summary>
    public class ClsStatus
    {
        /// <summary>
        /// The same string means different things in different families, so a stored code only
        /// makes sense with its family: "1" is Confirmed here but piece in IsPiece.
        /// </summary>
        public static class PoOrderStatus       //采购订单状态
        {
            /// <summary>
            /// These are static fields, not const, so they can't be switch case labels, and an
            /// assignment anywhere would change the value for every reader.
            /// </summary>
            public static string UnConfirm = "0";   //未审核
            public static string Confirmed = "1";   //已审核
            public static string Receipted = "2";   //已入库
            public static string Finish = "3";      //已完成
            public static string Close = "4";       //已关闭
        }
        public static class ReceiptOrderType    //入库单类型
        {
            public static string Po_Order = "D";    //采购订单入库
            public static string So_Backorder = "C";    //销售退货单入库
        }
        public static class CtrStatus           //物料控制状态
        {
            public static string notControl = "0";  //没管控
            public static string controlProduceNum = "1";   //管控批号
            public static string controlExpiryDate = "2";   //管控效期
            public static string controlAll = "3";  //全管控
        }
        public static class ReceiptType         //入库单类型
        {
            public static string wholeReceipt = "0";    //整收
            public static string scatteredReceipt = "1";    //拆收
        }
        public static class ReceiptStatus       //入库单状态
        {
            public static string receipting = "0";  //入库中
            public static string receipted = "1";   //已入库
            public static string receiptDel = "2";  //已删除
            /// <summary>
            /// A summary receipt uses the letter "P" instead of the next digit.
            /// </summary>
            public static string receiptHz = "P";   //汇总入库
        }
        public static class AllocateStatus      //分配状态
        {
            /// <summary>
            /// Allocation codes start at "1"; "0" is not a value in this family.
            /// </summary>
            public static string unAllocated = "1"; //未分配
            public static string allocated = "2";   //已分配
        }
        public static class IsPiece             //是否分拆
        {
            public static string nonPiece = "0";    //未分拆
            public static string piece = "1";   //已分拆
        }
        public static class InstockStatus       //入库状态
        {
            public static string unInstock = "0";   //未入库
            public static string instock = "1"; //已入库
        }
        public static class BindType            //绑定类型
        {
            /// <summary>
            /// No binding uses the letter "N" while the bindings use digits, so this family can't
            /// be handled as numbers.
            /// </summary>
            public static string none = "N";          //不绑定
            public static string bindInvcode = "1";   //绑定存货编码
            public static string bindClass = "2"; //绑定存货大类
            public static string bindClassCode = "3"; //绑定存货类别
        }
        public static class FreezeStatus        //冻结状态
        {
            public static string unFreeze = "0";    //未冻结
            public static string Freezed = "1"; //已冻结
        }
        public static class StorageType         //库存类型
        {
            /// <summary>
            /// Storage codes are two characters with a leading zero, so "01" and "1" are different
            /// strings; "03" is not defined.
            /// </summary>
            public static string type01 = "01";     //合格库
            public static string type02 = "02";     //不合格库
            public static string type04 = "04";     //检验库
            public static string type05 = "05";     //样品库
        }
        public static class OrderType       //订单类型
        {
            public static string po_Order = "1";    //采购订单
            public static string so_Final = "2";    //终止销售订单
            public static string so_BakcOrder = "3";    //销售退货订单
            public static string so_BakcVendor = "4";   //销售退供订单
        }
        public static class PickStatus       //拣货单状态
        {
            /// <summary>
            /// Pick codes mix the letters "m" and "d" with the digits "0" to "5", so they have to
            /// be compared as strings and not parsed as integers.
            /// </summary>
            public static string notStarted = "m";    //未开始
            public static string initial = "0"; //初始化
            public static string dpsInitial = "d";  //DPS单初始化         
            public static string occupy = "1";  //已占用
            public static string confirmed = "2";   //已确认
            public static string finished = "3";    //已完成
            public static string reviewed = "4";    //已复核
            public static string collectioned = "5";    //已集货
        }
        public static class UseStatus        //使用状态
        {
            public static string unUsed = "0";  //未使用
            public static string used = "1";    //已使用
        }
        public static class MoveGoodsBillType //移库类型
        {
            public static string moveGoods = "0";    //正常移库移入移出
            /// <summary>
            /// This rePlenish is "1", but TaskBillType.rePlenish is "06", so each must be read
            /// through its own class.
            /// </summary>
            public static string rePlenish = "1";    //补货移库移入移出
        }
        public static class CheckVouckStatusNew             //盘点单审核状态
        {
            public static string detailChecked = "0";   //明细审核完成
            public static string groupChecked = "1";    //盘点审核完成
            public static string generatedDifference = "2";  //生成盘点差异
            public static string generatedOrders = "3";  //生成下个盘点单
            /// <summary>
            /// Abandoned has the same "X" as CheckVouchStatus.canceled in the other stock-count
            /// family.
            /// </summary>
            public static string abandoned = "X";   //盘点单作废
        }
        public static class TaskBillType   //任务单类型
        {
            /// <summary>
            /// Task types are the two-digit codes "01" to "07", each with a leading zero.
            /// </summary>
            public static string receiptStorage = "01"; //卸货上架任务
            public static string exWarehouse = "02";    //出货上架任务
            public static string checkTask = "03";  //盘点任务
            public static string checkImmediate = "04";     //待盘点任务（盘点生成）
            public static string taskMoveGoods = "05";  //任务移库
            public static string rePlenish = "06";      //补货任务
            public static string levelChange = "07";    //理库任务
        }
        public static class CheckVouchStatus               //盘点单状态
        {
            public static string unConfirm = "0";  //未审核
            public static string unConfirmed = "1";  //已审核
            public static string canceled = "X";  //已作废
        }
        public static class CarOrderStatus
        {
            public static string unConfirm = "1";
            public static string loaded = "2";
            public static string delivery = "2";
        }

        public static class CarStatus
        {
            public static string free = "0";//未配车
            public static string occupy = "1"; //已配车
            public static string used = "U";//配送中
            public static string locked = "2";//已锁定
            /// <summary>
            /// Vehicle codes mix digits with the letters "U" and "C".
            /// </summary>
            public static string comeBack = "C";
        }
    }


}
