/*
 * Tests the order intake procedures reached through Service.Call by seeding tables with
 * Service.Sql, running a procedure and reading its rows back. The procedures covered are
 * Order_Receive, So_Receive_New, Po_Receive, their SAP variants, PushSoOrder, ReEx_SoOrder,
 * Cancle_Order and Order_Cancel. Each call returns a string array whose first element is a status
 * code, "0" for success and "1" for a refusal in these tests, and whose second element is a
 * message. The intake tests call Master before SoReceive, because the staged order refers to the
 * customer, bill type, owner and item codes that Master derives from the warehouse code.
 */
using Xunit;

namespace WMSService.Tests
{
    /// <summary>
    /// Order intake from ERP / SAP and order cancel. Each test has its own warehouse (WR1, WR2, ...).
    /// </summary>
    public class OrderIntakeTests
    {
        /// <summary>
        /// Seeds master data for warehouse wh. It adds lock rows 12, 23 and 14, all at status N,
        /// and strategies 041, 042, 043, 062 and 126. It adds bill type wh+"S" mapped to order type
        /// XS and wh+"P" mapped to CG, customer wh+"C" on platform wh+"P", owner wh+"O", and item
        /// wh+"I" with its property row. It maps ERP corp wh+"O" with ERP warehouse E1 to area A1.
        /// For "WR1" the platform is WR1P, which the intake test reads back from so_order_h.
        /// </summary>
        static void Master(string wh)
        {
            Service.Sql("insert into sm_hzlock(lockcode,lockname,status,warehousecode) values ('12','订单接收','N','" + wh + "'),('23','入库订单接收','N','" + wh + "'),('14','订单取消','N','" + wh + "');"
                + "insert into sm_strategyinfo(warehousecode,strategycode,strategytype) values ('" + wh + "','041','1'),('" + wh + "','042','1'),('" + wh + "','043','1'),('" + wh + "','062','1'),('" + wh + "','126','0');"
                + "insert into bd_billtype_b(billtype,billid,ordertype,auditflag,isflag,iszlfl,ISZZCX) values ('S','" + wh + "S','XS','Y','Y','N','N'),('D','" + wh + "P','CG','Y','Y','N','N');"
                + "insert into bd_customerinfo(custcode,type,platcode) values ('" + wh + "C','1','" + wh + "P');"
                + "insert into bd_ownerinfo(ownercode,paperpickflag) values ('" + wh + "O','N');"
                + "insert into bd_inventoryinfo(invcode,invname,unitcode,package) values ('" + wh + "I','商品','EA',10);"
                + "insert into bd_inventory_property(warehousecode,invcode,isbig) values ('" + wh + "','" + wh + "I','N');"
                + "insert into bd_erpstoretoarea(warehousecode,erp_corp,erp_warehouseid,areacode) values ('" + wh + "','" + wh + "O','E1','A1')");
        }

        /// <summary>
        /// Stages one received sale order: a header with status 1, bill type wh+"S" and owner
        /// wh+"O", and one line of 25 units of wh+"I" with ERP warehouse E1 and ERP line L1. mtype
        /// and corp are passed straight through. Passing a corp other than wh+"O" is how the owner
        /// mismatch refusal is provoked.
        /// </summary>
        static void SoReceive(string wh, string order, string mtype, string corp)
        {
            Service.Sql("insert into so_order_h_receive(warehousecode,ordercode,custcode,billtype,orderdate,receiptdate,isurgent,isgetself,ustatus,mtype,ownercode) values ('"
                + wh + "','" + order + "','" + wh + "C','" + wh + "S','2026-12-14','2026-12-14','N','N','1','" + mtype + "','" + wh + "O');"
                + "insert into so_order_b_receive(ordercode,invcode,ordernum,erp_corp,erp_warehouseid,erp_orderbid) values ('" + order + "','" + wh + "I',25,'" + corp + "','E1','L1')");
        }

        [Fact]
        public void OrderReceiveMovesAnErpOrderIntoTheOrderPoolOnce()
        {
            Master("WR1");
            SoReceive("WR1", "WR1-SO1", "1", "WR1O");
            // The first run moves the staged order into so_order_h with status 1. It takes
            // platform WR1P from the customer and order type XS from the bill type, copies the
            // 25-unit line, and marks the staged header H.
            Assert.Equal(new[] { "0", "汇总成功" }, Service.Call("Order_Receive", "p_warehousecode", "WR1", "DBNo", "0", "Language", "zh_cn"));
            Assert.Equal(new[] { "1|WR1P|XS" }, Service.Sql("select ustatus+'|'+platcode+'|'+ordertype from so_order_h where ordercode='WR1-SO1'"));
            Assert.Equal(new[] { "25.0000" }, Service.Sql("select ordernum from so_order_b where ordercode='WR1-SO1'"));
            Assert.Equal(new[] { "H" }, Service.Sql("select ustatus from so_order_h_receive where ordercode='WR1-SO1'"));

            // A second run must not duplicate the order, because the staged header is now H, so
            // only one WR1-SO1 row remains. Lock 12 is expected back at N after each run.
            Assert.Equal("0", Service.Call("Order_Receive", "p_warehousecode", "WR1", "DBNo", "0", "Language", "zh_cn")[0]);
            Assert.Equal(new[] { "1" }, Service.Sql("select count(*) from so_order_h where ordercode='WR1-SO1'"));
            Assert.Equal(new[] { "N" }, Service.Sql("select status from sm_hzlock where lockcode='12' and warehousecode='WR1'"));
        }

        [Fact]
        public void ReceivesRefuseWhatTheirChecksCatch()
        {
            // WR0 has no master data, so there is no lock row 12 and Order_Receive refuses with a
            // message naming sm_hzlock--12.
            Assert.Equal(new[] { "1", "缺少订单接收的汇总控制状态sm_hzlock--12,请检查" },
                Service.Call("Order_Receive", "p_warehousecode", "WR0", "DBNo", "0", "Language", "zh_cn"));
            // a warehouse code with an apostrophe names no lock row either
            Assert.Equal(new[] { "1", "缺少订单接收的汇总控制状态sm_hzlock--12,请检查" },
                Service.Call("Order_Receive", "p_warehousecode", "WR'0", "DBNo", "0", "Language", "zh_cn"));
            // So_Receive_New reports the same missing lock 12, while Po_Receive has its own
            // message that names sm_hzlock without a code.
            Assert.Equal(new[] { "1", "缺少订单接收的汇总控制状态sm_hzlock--12,请检查" },
                Service.Call("So_Receive_New", "p_warehousecode", "WR'0", "DBNo", "0", "Language", "zh_cn"));
            Assert.Equal(new[] { "1", "缺少入库订单接收的汇总控制状态sm_hzlock,请检查" },
                Service.Call("Po_Receive", "p_warehousecode", "WR'0", "DBNo", "0", "Language", "zh_cn"));

            // WR2's line carries corp WR2X while the owner is WR2O. So_Receive_New refuses with a
            // message naming the order, item, corp and owner, ending in @@, and creates no
            // so_order_h row.
            Master("WR2");
            SoReceive("WR2", "WR2-SO1", "1", "WR2X");
            string[] so = Service.Call("So_Receive_New", "p_warehousecode", "WR2", "DBNo", "0", "Language", "zh_cn");
            Assert.Equal(new[] { "1", "订单WR2-SO1中商品WR2I的ERP账套号WR2X与订单货主WR2O不一致@@" }, so);
            Assert.Equal(new[] { "0" }, Service.Sql("select count(*) from so_order_h where ordercode='WR2-SO1'"));

            // A received purchase order whose erp_corp WR2X differs from owner WR2O is refused by
            // Po_Receive with a message of the same shape.
            Service.Sql("insert into po_order_h_receive(warehousecode,ownercode,ordercode,custcode,billtype,orderstatus,erp_corp,erp_warehouseid) values ('WR2','WR2O','WR2-PR1','WR2C','WR2P','1','WR2X','E1')");
            Assert.Equal(new[] { "1", "订单WR2-PR1的货主WR2O与ERP账套WR2X不一致@@" }, Service.Call("Po_Receive", "p_warehousecode", "WR2", "DBNo", "0", "Language", "zh_cn"));
            // So_Receive_New_Sap is expected to refuse WR2 with status 1 and its own message, even
            // though Master seeded that warehouse.
            Assert.Equal(new[] { "1", "仓库未维护接单时间阈值" }, Service.Call("So_Receive_New_Sap", "p_warehousecode", "WR2", "DBNo", "0", "Language", "zh_cn"));

            // WR2-PO1 already exists in po_order_h, while WR2-PO2 is new. The line of WR2-PO1 has
            // an empty producedate and the line of WR2-PO2 has 00000000.
            Service.Sql("insert into po_order_h(warehousecode,ordercode,orderstatus) values ('WR2','WR2-PO1','1');"
                + "insert into po_order_h_sap(warehousecode,ownercode,ordercode,custcode,billtype,orderstatus,erp_corp,erp_warehouseid,factory,filename) values "
                + "('WR2','WR2O','WR2-PO1','WR2C','WR2P','1','WR2O','E1','4120','a.txt'),('WR2','WR2O','WR2-PO2','WR2C','WR2P','1','WR2O','E1','4120','b.txt');"
                + "insert into po_order_b_sap(ordercode,invcode,ordernum,producedate,filename) values ('WR2-PO1','WR2I',1,'','a.txt'),('WR2-PO2','WR2I',12,'00000000','b.txt')");
            // Po_Receive_Sap reports the duplicate WR2-PO1 with status 1, yet the refusal does not
            // hold back the other staged order.
            Assert.Equal(new[] { "1", "订单WR2-PO1已存在,无法接收@@" },
                Service.Call("Po_Receive_Sap", "p_warehousecode", "WR2", "DBNo", "0", "Language", "zh_cn"));
            // The existing WR2-PO1 keeps status 1 and no file name, while WR2-PO2 is created with
            // status 0 and its source file b.txt.
            Assert.Equal(new[] { "1|", "0|b.txt" }, Service.Sql("select orderstatus+'|'+isnull(filename,'') from po_order_h where ordercode in ('WR2-PO1','WR2-PO2') order by ordercode"));
            // The producedate 00000000 of WR2-PO2 is expected to be stored as an empty string on
            // the created line.
            Assert.Equal(new[] { "" }, Service.Sql("select producedate from po_order_b where ordercode='WR2-PO2'"));
        }

        [Fact]
        public void PushAndReshipCarryOnlyWhatWasNotShipped()
        {
            // WR3-SO1 is already shipped (status 2), with 25 ordered and 20 out. ini_ID is set
            // after both inserts because it takes the received line's generated ID, which only
            // exists once that row is written.
            Service.Sql("insert into so_order_h(warehousecode,ordercode,o_ordercode,ustatus) values ('WR3','WR3-SO1','WR3-SO1','2');"
                + "insert into so_order_b(ordercode,invcode,ordernum,outnum,erp_orderbid) values ('WR3-SO1','WR3I',25,20,'L1');"
                + "insert into so_order_h_receive(warehousecode,ordercode,ustatus) values ('WR3','WR3-SO1','H');"
                + "insert into so_order_b_receive(ordercode,invcode,ordernum,erp_orderbid) values ('WR3-SO1','WR3I',25,'L1');"
                + "update so_order_b set ini_ID=(select cast(ID as nvarchar(100)) from so_order_b_receive where ordercode='WR3-SO1') where ordercode='WR3-SO1'");
            // PushSoOrder stages the unshipped remainder, 25 − 20 = 5, as a new received order
            // whose code is the original with the suffix -1.
            Assert.Equal("0", Service.Call("PushSoOrder", "warehouseCode", "WR3", "orderCode", "WR3-SO1", "operatorCode", "U1", "DBNo", "0")[0]);
            Assert.Equal(new[] { "5.0000" }, Service.Sql("select ordernum from so_order_b_receive where ordercode='WR3-SO1-1'"));

            // ReEx_SoOrder creates WR3-SO1-1 in so_order_h with status 1 and a y_ordercode
            // pointing back to WR3-SO1, carrying the 5-unit line. A second reship of the same
            // order is refused with status 1.
            Assert.Equal("0", Service.Call("ReEx_SoOrder", "warehouseCode", "WR3", "orderCode", "WR3-SO1", "operatorCode", "U1", "DBNo", "0")[0]);
            Assert.Equal(new[] { "1|WR3-SO1|5.0000" }, Service.Sql("select a.ustatus+'|'+a.y_ordercode+'|'+cast(b.ordernum as nvarchar(20)) from so_order_h a, so_order_b b where a.ordercode=b.ordercode and a.ordercode='WR3-SO1-1'"));
            Assert.Equal(new[] { "1", "该单号已经再次发货，不能重复操作" },
                Service.Call("ReEx_SoOrder", "warehouseCode", "WR3", "orderCode", "WR3-SO1", "operatorCode", "U1", "DBNo", "0"));
        }

        [Fact]
        public void CancelRequestsCancelOrdersNotYetPickedAndLeaveTheOthersPending()
        {
            // Lock 14 gates Cancle_Order. WR4-SO1 is only received (status 1). WR4-SO2 sits in
            // pool WR4-HD, whose header has status 2.
            Service.Sql("insert into sm_hzlock(lockcode,status,warehousecode) values ('14','N','WR4');"
                + "insert into so_order_h_receive(warehousecode,ordercode,ustatus) values ('WR4','WR4-SO1','1'),('WR4','WR4-SO2','H');"
                + "insert into so_order_h(warehousecode,ordercode,ustatus,hdcode) values ('WR4','WR4-SO2','H','WR4-HD');"
                + "insert into so_orderpool_h(warehousecode,hdcode,ustatus) values ('WR4','WR4-HD','2');"
                + "insert into impl_so_order_cancle(ordercode,doman,flag) values ('WR4-SO1','U1','N'),('WR4-SO2','U1','N')");
            // An empty owner and order code take every pending cancel request of the warehouse.
            // WR4-SO1 is cancelled: its received header goes to X with fqman U1 and its request
            // flag to Y. WR4-SO2 stays H and its request stays N.
            Assert.Equal(new[] { "0", "汇总成功" }, Service.Call("Cancle_Order", "p_warehousecode", "WR4", "p_ownercode", "", "p_ordercode", "", "p_operatorcode", "U1", "DBNo", "0"));
            Assert.Equal(new[] { "X|U1", "H|" }, Service.Sql("select ustatus+'|'+isnull(fqman,'') from so_order_h_receive where ordercode like 'WR4-%' order by ordercode"));
            Assert.Equal(new[] { "Y", "N" }, Service.Sql("select flag from impl_so_order_cancle where ordercode like 'WR4-%' order by ordercode"));
        }

        [Fact]
        public void OrderCancelGivesBackThePickedStockUnlessTheOrderIsFinished()
        {
            // An empty order code is refused before any order is looked up.
            Assert.Equal(new[] { "1", "请选择需要撤销的出库单" }, Service.Call("Order_Cancel", "ordercode", "", "warehousecode", "WR5", "userID", "U1", "DBNo", "0"));
            // WR5-SO2 has a shipment record in so_final_h. WR5-SO1 has none, but it has a 3-unit
            // short-pick row in bin WR5-01, which has storage type 1.
            Service.Sql("insert into so_order_h(warehousecode,ordercode,billtype,ustatus) values ('WR5','WR5-SO1','S','2'),('WR5','WR5-SO2','S','2');"
                + "insert into so_final_h(warehousecode,ordercode,status) values ('WR5','WR5-SO2','0');"
                + "insert into bd_storageinfo(warehousecode,storagecode,storagetype) values ('WR5','WR5-01','1');"
                + "insert into wh_short_pick(warehousecode,ordercode,storagecode,invcode,num,billtype,erp_corp) values ('WR5','WR5-SO1','WR5-01','WR5I',3,'S','WR5O')");
            // An order of bill type S that has a so_final_h row is refused as finished.
            Assert.Equal(new[] { "1", "订单已完成，不能撤销" }, Service.Call("Order_Cancel", "ordercode", "WR5-SO2", "warehousecode", "WR5", "userID", "U1", "DBNo", "0"));
            // Cancelling WR5-SO1 writes the short-picked 3 units, with bin, storage type and item,
            // to wh_instock_CancelFinal with status 0. It then removes both the order header and
            // its short-pick rows.
            Assert.Equal("0", Service.Call("Order_Cancel", "ordercode", "WR5-SO1", "warehousecode", "WR5", "userID", "U1", "DBNo", "0")[0]);
            Assert.Equal(new[] { "WR5-01|1|WR5I|3.0000|0" }, Service.Sql("select storagecode+'|'+storagetype+'|'+invcode+'|'+cast(num as nvarchar(20))+'|'+status from wh_instock_CancelFinal where ordercode='WR5-SO1'"));
            Assert.Equal(new[] { "0", "0" }, Service.Sql("select count(*) from so_order_h where ordercode='WR5-SO1' union all select count(*) from wh_short_pick where ordercode='WR5-SO1'"));

            // a sale (2) with a shipment record goes on to the flag checks and, when none is set, is cancelled and logged with its type and ERP id
            Service.Sql("insert into so_order_h(warehousecode,ordercode,billtype,erp_orderid,ustatus) values ('WR5','WR5-SO3','2','E''3','2'),('WR5','WR5-SO4','2','E4','2');"
                + "insert into so_final_h(warehousecode,ordercode,status,incarflag) values ('WR5','WR5-SO3','0',null),('WR5','WR5-SO4','0','Y')");
            // incarflag Y on the shipment record blocks the cancel.
            Assert.Equal(new[] { "1", "订单已确认装车，不能撤销" }, Service.Call("Order_Cancel", "ordercode", "WR5-SO4", "warehousecode", "WR5", "userID", "U1", "DBNo", "0"));
            // WR5-SO3, whose incarflag is null, is cancelled and its so_final_h row removed. The
            // log keeps the ERP id with its apostrophe as stored.
            Assert.Equal("0", Service.Call("Order_Cancel", "ordercode", "WR5-SO3", "warehousecode", "WR5", "userID", "U1", "DBNo", "0")[0]);
            Assert.Equal(new[] { "0" }, Service.Sql("select count(*) from so_final_h where ordercode='WR5-SO3'"));
            Assert.Equal(new[] { "2|E'3" }, Service.Sql("select billtype+'|'+erp_orderid from so_order_cancelLog where ordercode='WR5-SO3'"));
        }
    }
}
