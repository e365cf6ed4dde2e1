/*
 * Integration tests for receiving, put-away, inbound bills, pallets, ABC classes and greenhouse
 * receipts. Service.Call is given a method name and alternating argument names and values.
 * Service.Sql seeds and reads the tables, and its values come back as strings. Each reply is a
 * string array whose first element is "0" on success and otherwise a code followed by a message.
 * Every test tags its order, merge, item, owner, location and operator codes with its own suffix,
 * so the tests share warehouse W09 without touching each other's rows. Order seeds a purchase
 * order and the master data it needs, Receive and PutAway wrap the two RF calls, and InStock
 * stages a put-away line directly.
 */
using Xunit;

namespace WMSService.Tests
{
    /// <summary>
    /// RF receiving, inbound bills and put-away: warehouse W09, every code carries the test's tag.
    /// </summary>
    public class ReceivingTests
    {
        /// <summary>
        /// Runs once for the class. Lock 04 with status N is the control row that
        /// generation_po_final needs; the refusal for W'09 in InboundBillFromTheConfirmedReceipts
        /// shows what happens without it.
        /// </summary>
        static ReceivingTests()
        {
            Service.Sql("insert into sm_strategyinfo(warehousecode,strategycode,strategytype) values ('W09','079','1');"
                + "insert into sm_hzlock(warehousecode,lockcode,status) values ('W09','04','N')");
        }

        /// <summary>
        /// An open purchase order PO{t} of 10 × I{t} for owner O{t}, merged as M{t}, and location L{t}0010011
        /// in area A{t} of ERP warehouse E9; returns the order line's id.
        /// </summary>
        static string Order(string t)
        {
            // The ERP corp is set to the owner code, and ERP warehouse E9 maps to area A{t}, which
            // holds the single location. The order line has 10 ordered and 0 stored, which is the
            // quantity the over-receipt refusal measures against.
            Service.Sql("insert into po_order_h(warehousecode,ordercode,ordertype,billtype,orderstatus,ownercode,erp_corp,erp_warehouseid) values ('W09','PO" + t + "','P','B01','1','O" + t + "','O" + t + "','E9');"
                + "insert into po_order_b(ordercode,invcode,ordernum,storenum,inprice) values ('PO" + t + "','I" + t + "',10,0,2);"
                + "insert into wh_mergebill(warehousecode,mergecode,ordercode,ordertype) values ('W09','M" + t + "','PO" + t + "','P');"
                + "insert into bd_ownerinfo(ownercode,bd_status) values ('O" + t + "','N');"
                + "insert into bd_erpstoretoarea(warehousecode,areacode,erp_corp,erp_warehouseid) values ('W09','A" + t + "','O" + t + "','E9');"
                + "insert into bd_storageinfo(warehousecode,storagecode,areacode,storagetype,ownercode,freezestatus) values ('W09','L" + t + "0010011','A" + t + "','01','O" + t + "','0');"
                + "insert into bd_inventoryinfo(invcode,invname,unitcode,package) values ('I" + t + "','Goods " + t + "','PCS',1);"
                + "insert into bd_inventory_property(warehousecode,invcode,ctrstatus) values ('W09','I" + t + "','0')");
            // This is the id of the single order line, which Receive passes on as ID.
            return Service.Sql("select id from po_order_b where ordercode='PO" + t + "'")[0];
        }

        /// <summary>
        /// Receives num pieces of the order line onto location L{t}0010011 under merge M{t}.
        /// invCode replaces the item so a test can offer one that isn't on the order.
        /// </summary>
        static string[] Receive(string t, string line, string num, string invCode = null)
        {
            return Service.Call("CommitReceipt", "warehouseCode", "W09", "storageCode", "L" + t + "0010011", "receiptType", "1",
                "mergeCode", "M" + t, "invCode", invCode ?? "I" + t, "produceDate", "", "produceNum", "", "expiryDate", "",
                "orderType", "P", "cl057", "", "num", num, "customerCode", "", "overchargeNum", "0", "orderNum", "10",
                "erp_Corp", "O" + t, "erp_warehouseId", "E9", "barCode", "I" + t, "operatorCode", "u" + t, "ID", line,
                "package", "1", "qualityDayNum", "0", "DBNo", "0", "Language", "zh_cn", "producenum_in", "",
                "producenum_pro", "", "producenum_sp", "", "data", "", "data_names", "");
        }

        /// <summary>
        /// Puts num pieces of wh_instock row id away onto the same location they were staged on, so
        /// the old and new storage codes are equal.
        /// </summary>
        static string[] PutAway(string t, string id, string num)
        {
            return Service.Call("commitInstock", "warehouseCode", "W09", "erp_Corp", "O" + t, "erp_warehouseId", "E9",
                "oldStorageCode", "L" + t + "0010011", "newStorageCode", "L" + t + "0010011", "palletCode", "",
                "invCode", "I" + t, "package", "1", "orderNum", "10", "num", num, "produceDate", "", "produceNum", "",
                "expiryDate", "", "receiptType", "1", "id", id, "operatorCode", "u" + t, "DBNo", "0", "Language", "zh_cn",
                "producenum_in", "", "producenum_Pro", "", "producenum_supplier", "");
        }

        /// <summary>
        /// Inserts a pending put-away (status 0) of 10 pieces with realnum 0, linked to receiptId.
        /// The max id for the item is this row, because item codes are unique to each test.
        /// </summary>
        static string InStock(string t, string receiptId)
        {
            Service.Sql("insert into wh_instock(warehousecode,receiptid,palletcode,storagecode,storagetype,invcode,num,realnum,inbatch,ownercode,erp_corp,erp_warehouseid,receipttype,producedate,producenum,expirydate,qualitydaynum,producenum_in,producenum_pro,producenum_supplier,status,operatorcode)"
                + " values ('W09'," + receiptId + ",'','L" + t + "0010011','01','I" + t + "',10,0,'2026-01-01','O" + t + "','O" + t + "','E9','1','','','',0,'','','','0','u" + t + "')");
            return Service.Sql("select max(id) from wh_instock where invcode='I" + t + "'")[0];
        }

        [Fact]
        public void ReceiveAgainstAnOrderAndConfirmIt()
        {
            string line = Order("15a");
            // Two receipts, 4 and then 6, for the same line.
            Assert.Equal("0", Receive("15a", line, "4")[0]);
            Assert.Equal("0", Receive("15a", line, "6")[0]);
            // Together they make num 10, the full order, on a receipt that is still status 0 until
            // it is confirmed.
            Assert.Equal(new[] { "10.0000", "0" }, new[] { Service.Sql("select num from wh_receipt where mergecode='M15a'")[0], Service.Sql("select status from wh_receipt where mergecode='M15a'")[0] });
            Assert.Equal("0", Service.Call("CheckReceiptStatus", "warehouseCode", "W09", "mergeCode", "M15a", "operatorCode", "u15a", "DBNo", "0")[0]);

            // Confirming books the 10 pieces into wh_stock on the location, moves the order to
            // status 2 and moves the receipt to status 1.
            Assert.Equal("0", Service.Call("ConfirmReceiptTask", "warehouseCode", "W09", "mergeCode", "M15a", "operatorCode", "u15a", "DBNo", "0")[0]);
            Assert.Equal("10.0000", Service.Sql("select num from wh_stock where storagecode='L15a0010011' and invcode='I15a'")[0]);
            Assert.Equal("2", Service.Sql("select orderstatus from po_order_h where ordercode='PO15a'")[0]);
            Assert.Equal("1", Service.Sql("select status from wh_receipt where mergecode='M15a'")[0]);
        }

        [Fact]
        public void ReceiptRefusedOverTheOrderOrForAnItemNotOnIt()
        {
            string line = Order("15b");
            Assert.Equal("0", Receive("15b", line, "8")[0]);
            // After 8 of the 10 ordered, another 3 would make 11, and it is refused with code 1.
            Assert.Equal(new[] { "1", "实收数量大于订单数量,请检查" }, Receive("15b", line, "3"));
            // I15z is not on the order's lines, and that gets its own message.
            Assert.Equal(new[] { "1", "订单中不存在该商品,请检查" }, Receive("15b", line, "1", "I15z"));
        }

        [Fact]
        public void AnOrderPastOpenBlocksConfirmation()
        {
            string line = Order("15c");
            Assert.Equal("0", Receive("15c", line, "5")[0]);
            // Status 3 marks the order as already confirmed, so both the check and the
            // confirmation of the merge are refused.
            Service.Sql("update po_order_h set orderstatus='3' where ordercode='PO15c'");
            Assert.Equal(new[] { "1", "存在已被确认的订单,请检查" }, Service.Call("CheckReceiptStatus", "warehouseCode", "W09", "mergeCode", "M15c", "operatorCode", "u15c", "DBNo", "0"));
            Assert.Equal(new[] { "1", "存在已被确认的订单,请检查" }, Service.Call("ConfirmReceiptTask", "warehouseCode", "W09", "mergeCode", "M15c", "operatorCode", "u15c", "DBNo", "0"));
        }

        [Fact]
        public void AReceiptPutAwayCannotBeDeleted()
        {
            string line = Order("15d");
            Assert.Equal("0", Receive("15d", line, "4")[0]);
            string id = Service.Sql("select id from wh_receipt where mergecode='M15d'")[0];
            InStock("15d", id);
            // Once realnum on the receipt's wh_instock row is above 0, the receipt counts as put
            // away and deleting it is refused.
            Service.Sql("update wh_instock set realnum=4 where receiptid=" + id);
            Assert.Equal(new[] { "1", "该商品已有上架信息，不能删除" }, Service.Call("DeleteReceipt_One", "warehouseCode", "W09", "operatorCode", "u15d", "id", id, "DBNo", "0"));

            Service.Sql("update wh_instock set realnum=0 where receiptid=" + id);
            // With realnum back at 0, the same delete succeeds. The row leaves wh_receipt, and its
            // quantity of 4 is kept in wh_receipt_delbak.
            Assert.Equal("0", Service.Call("DeleteReceipt_One", "warehouseCode", "W09", "operatorCode", "u15d", "id", id, "DBNo", "0")[0]);
            Assert.Empty(Service.Sql("select id from wh_receipt where mergecode='M15d'"));
            Assert.Equal("4.0000", Service.Sql("select num from wh_receipt_delbak where mergecode='M15d'")[0]);
        }

        [Fact]
        public void InboundBillFromTheConfirmedReceipts()
        {
            string line = Order("17a");
            Assert.Equal("0", Receive("17a", line, "10")[0]);
            Assert.Equal("0", Service.Call("ConfirmReceiptTask", "warehouseCode", "W09", "mergeCode", "M17a", "operatorCode", "u17a", "DBNo", "0")[0]);

            // Summarises the owner's confirmed receipts into a po_final bill. The bill line and
            // the order's storenum both get 10, the order moves to 3 and the receipt to 2.
            Assert.Equal(new[] { "0", "汇总成功" }, Service.Call("generation_po_final", "warehouseCode", "W09", "ownerCode", "O17a", "DBNo", "0"));
            Assert.Equal("10.0000", Service.Sql("select num from po_final_b where billcode in (select billcode from po_final_h where ordercode='PO17a')")[0]);
            Assert.Equal("10.0000", Service.Sql("select storenum from po_order_b where ordercode='PO17a'")[0]);
            Assert.Equal("3", Service.Sql("select orderstatus from po_order_h where ordercode='PO17a'")[0]);
            Assert.Equal("2", Service.Sql("select status from wh_receipt where mergecode='M17a'")[0]);
            Assert.Equal(new[] { "1", "货主号不能为空" }, Service.Call("generation_po_final", "warehouseCode", "W09", "ownerCode", "", "DBNo", "0"));
            // codes with an apostrophe: an owner with nothing to bill, a warehouse with no lock row
            Assert.Equal(new[] { "0", "汇总成功" }, Service.Call("generation_po_final", "warehouseCode", "W09", "ownerCode", "O17'a", "DBNo", "0"));
            // Lock row 04 is seeded only for W09, so W'09 reaches the lock lookup and is refused
            // for lacking it.
            Assert.Equal(new[] { "1", "缺少入库单生成的汇总控制状态sm_hzlock--04,请检查" }, Service.Call("generation_po_final", "warehouseCode", "W'09", "ownerCode", "O17a", "DBNo", "0"));
        }

        [Fact]
        public void PutAwayBooksTheStockLineByLine()
        {
            // Order is called only for its master data. InStock then stages a put-away with
            // receipt id 0.
            Order("18a");
            string id = InStock("18a", "0");
            Assert.Equal("0", PutAway("18a", id, "4")[0]);
            // 4 plus 6 completes the 10 staged pieces, which closes the line (status 1), books 10
            // into stock and logs one wh_stock_changeinfo row per call, in id order.
            Assert.Equal("0", PutAway("18a", id, "6")[0]);
            Assert.Equal("1", Service.Sql("select status from wh_instock where id=" + id)[0]);
            Assert.Equal("10.0000", Service.Sql("select num from wh_stock where storagecode='L18a0010011'")[0]);
            Assert.Equal(new[] { "4.0000", "6.0000" }, Service.Sql("select cnum from wh_stock_changeinfo where storagecode='L18a0010011' order by id").ToArray());
            // Any further put-away on the closed line is refused.
            Assert.Equal(new[] { "1", "待上架信息不存在或已确认,请检查" }, PutAway("18a", id, "1"));
        }

        [Fact]
        public void PutAwayRefusedOnAFrozenMixedOrFullLocation()
        {
            Order("18b");
            string id = InStock("18b", "0");
            // freezestatus 1 freezes the location.
            Service.Sql("update bd_storageinfo set freezestatus='1' where storagecode='L18b0010011'");
            Assert.Equal(new[] { "1", "该库位已被冻结,请检查" }, PutAway("18b", id, "4"));

            // Unfreezing and then placing 3 of another item, I18z, on the location makes it mixed,
            // which a type 01 location refuses.
            Service.Sql("update bd_storageinfo set freezestatus='0' where storagecode='L18b0010011';"
                + "insert into wh_stock(warehousecode,storagecode,invcode,num,tasknum,ownercode,erp_warehouseid) values ('W09','L18b0010011','I18z',3,0,'O18b','E9')");
            Assert.Equal(new[] { "1", "库位上存在其他商品或该商品其他批号效期的库存,请检查" }, PutAway("18b", id, "4"));

            // a mixed location (04) takes as many items as its goodsnum
            Service.Sql("update bd_storageinfo set storagetype='04' where storagecode='L18b0010011'");
            // Without goodsnum set, I18z already fills the type 04 location. This refusal has
            // three elements, the last one empty.
            Assert.Equal(new[] { "1", "库位达到最大单品数,请更换库位", "" }, PutAway("18b", id, "4"));
            Service.Sql("update bd_storageinfo set goodsnum=2 where storagecode='L18b0010011'");
            // goodsnum 2 leaves room for I18b next to I18z.
            Assert.Equal("0", PutAway("18b", id, "4")[0]);
        }

        [Fact]
        public void ConfirmingLocksTheLinesAndMarksTheirCodesReceived()
        {
            string line = Order("15e");
            Assert.Equal("0", Receive("15e", line, "2")[0]);
            string id = Service.Sql("select id from wh_receipt where mergecode='M15e'")[0];
            // iscross N, a scanned unique code with status 0 and an inbox row with status 1 for
            // serial SN15e set up the rows that ConfirmReceipt changes.
            Service.Sql("update wh_receipt set iscross='N' where id=" + id + ";"
                + "insert into wh_receipt_uniquecode(warehousecode,mergecode,receiptid,invcode,invsn,scanman,status) values ('W09','M15e'," + id + ",'I15e','SN15e','u15e','0');"
                + "insert into wh_inbox(warehousecode,invcode,invsn,status) values ('W09','I15e','SN15e','1')");
            // Confirming sets the line to 1, the unique code to 1 and the inbox serial to 2.
            Assert.Equal("0", Service.Call("ConfirmReceipt", "warehouseCode", "W09", "mergeCode", "M15e", "operatorCode", "u15e", "DBNo", "0")[0]);
            Assert.Equal("1", Service.Sql("select status from wh_receipt where id=" + id)[0]);
            Assert.Equal("1", Service.Sql("select status from wh_receipt_uniquecode where invsn='SN15e'")[0]);
            Assert.Equal("2", Service.Sql("select status from wh_inbox where invsn='SN15e'")[0]);
            // A second confirmation finds no unconfirmed lines and is refused.
            Assert.Equal(new[] { "1", "未找到未确认的组盘明细,请先确认" }, Service.Call("ConfirmReceipt", "warehouseCode", "W09", "mergeCode", "M15e", "operatorCode", "u15e", "DBNo", "0"));
            // a confirmed line is not deleted on its own either
            Assert.Equal(new[] { "1", "组盘信息已经确认,无法删除" }, Service.Call("DeleteReceipt_One", "warehouseCode", "W09", "operatorCode", "u15e", "id", id, "DBNo", "0"));
            // The refused delete leaves the line confirmed.
            Assert.Equal("1", Service.Sql("select status from wh_receipt where id=" + id)[0]);
        }

        [Fact]
        public void APalletTakenByAnotherTaskIsRefused()
        {
            // The pallet starts out free, with usestatus 0.
            Service.Sql("insert into bd_palletinfo(warehousecode,palletcode,usestatus) values ('W09','P18c','0')");
            string[] check = { "warehouseCode", "W09", "palletCode", "P18c", "receiptType", "1", "mergeCode", "M18c", "invCode", "I18c", "produceNum", "", "expiryDate", "", "DBNo", "0" };
            // The first check takes the pallet and sets usestatus to 1.
            Assert.Equal("0", Service.Call("CheckPalletcodeStatus", check)[0]);
            Assert.Equal("1", Service.Sql("select usestatus from bd_palletinfo where palletcode='P18c'")[0]);
            // The same check again is refused with code C, not 1, because the pallet is now taken.
            Assert.Equal(new[] { "C", "该托盘已被其他任务占用,请检查" }, Service.Call("CheckPalletcodeStatus", check));

            // ReleasePalletCode frees the pallet and sets usestatus back to 0.
            Assert.Equal("0", Service.Call("ReleasePalletCode", "warehouseCode", "W09", "palletCode", "P18c", "DBNo", "0")[0]);
            Assert.Equal("0", Service.Sql("select usestatus from bd_palletinfo where palletcode='P18c'")[0]);
        }

        [Fact]
        public void SimpleReceiptGetsANewBatchEachTime()
        {
            // A receipt with no order, in warehouse 01. Each call creates its own batch number and
            // returns it as element 1.
            string[] fields = { "warehouseCode", "01", "palletcode", "P16a", "invCode", "I16a", "produceDate", "2026-01-01", "produceNum", "",
                "expiryDate", "2027-01-01", "cl057", "", "num", "5", "operatorCode", "u16a", "qualityDayNum", "365", "DBNo", "0", "Language", "zh_cn",
                "producenum_in", "", "producenum_pro", "", "producenum_sp", "", "erp_warehouseid", "E9", "ownercode", "O16a", "custcode_out", "V16a",
                "zrzxcode", "", "deptno", "", "BoxRule", "1", "BoxCnt", "5", "ErpReceipt", "", "YLLY", "", "YLBZ", "", "YLPC", "" };
            string first = Service.Call("CommitReceipt_Simple", fields)[1];
            string[] second = Service.Call("CommitReceipt_Simple", fields);
            Assert.Equal("0", second[0]);
            // The batch number starts with RK followed by today's date as yyyyMMdd.
            Assert.StartsWith("RK" + System.DateTime.Now.ToString("yyyyMMdd"), first);
            Assert.NotEqual(first, second[1]);
            // Each batch gets its own unconfirmed wh_receipt row of 5.
            Assert.Equal(new[] { "5.0000", "5.0000" }, Service.Sql("select num from wh_receipt where invcode='I16a' and status='0' and producenum in ('" + first + "','" + second[1] + "')").ToArray());
            // isnoorder Y marks the batch as received without an order.
            Assert.Equal("Y", Service.Sql("select isnoorder from wh_producenuminfo_2096 where producenum='" + first + "'")[0]);

            // The review books the receipt into stock once; a second review of it is refused.
            Service.Sql("insert into bd_ownerinfo(ownercode,bd_status) values ('O16a','N');"
                + "insert into bd_erpstoretoarea(warehousecode,areacode,erp_corp,erp_warehouseid) values ('01','A16a','O16a','E9');"
                + "insert into bd_storageinfo(warehousecode,storagecode,areacode,storagetype,ownercode,freezestatus) values ('01','L16a0010011','A16a','03','O16a','0');"
                + "insert into bd_inventoryinfo(invcode,invname,unitcode,package) values ('I16a','Goods 16a','PCS',1);"
                + "insert into bd_inventory_property(warehousecode,invcode,ctrstatus) values ('01','I16a','0')");
            string receipt = Service.Sql("select id from wh_receipt where producenum='" + first + "'")[0];
            // The review is posted to RequestService.aspx with "method" naming the operation and
            // the rest as its arguments. The reply is JSON with code and msg.
            string[] review = { "method", "CommitReview_Simple", "warehousecode", "01", "ownercode", "O16a", "erp_warehouseid", "E9", "zrzx", "", "deptno", "",
                "custcode", "V16a", "invcode", "I16a", "producenum", first, "num", "5", "receiptID", receipt, "storagecode", "L16a0010011", "BoxRule", "1",
                "BoxCnt", "5", "ErpReceiptType", "", "userID", "u16a", "DBNo", "0", "YLLY", "", "YLBZ", "", "YLPC", "" };
            // The first review succeeds, and the second finds nothing left to review. Stock holds
            // the 5 pieces once, not twice.
            Assert.Equal("0", (string)Newtonsoft.Json.Linq.JObject.Parse(Service.Post("/WMSService/HttpRequest/RequestService.aspx", review))["code"]);
            Assert.Equal("该订单不存在待复核信息", (string)Newtonsoft.Json.Linq.JObject.Parse(Service.Post("/WMSService/HttpRequest/RequestService.aspx", review))["msg"]);
            Assert.Equal(new[] { "5.0000" }, Service.Sql("select num from wh_stock where invcode='I16a'").ToArray());
        }

        [Fact]
        public void ReceiptWithBatchTakesMergeAndItemCodesWithAnApostrophe()
        {
            string line = Order("15f");
            // Renames the merge and the item so both contain an apostrophe, which is doubled
            // inside the SQL literals. The service is given the codes with a single apostrophe.
            Service.Sql("update wh_mergebill set mergecode='M15''f' where mergecode='M15f';"
                + "update po_order_b set invcode='I15''f' where invcode='I15f'; update bd_inventoryinfo set invcode='I15''f' where invcode='I15f';"
                + "update bd_inventory_property set invcode='I15''f' where invcode='I15f'");
            string[] fields = { "warehouseCode", "W09", "storageCode", "L15f0010011", "receiptType", "1", "mergeCode", "M15'f", "invCode", "I15'f",
                "produceDate", "", "produceNum", "", "expiryDate", "", "orderType", "P", "cl057", "", "num", "4", "customerCode", "O15f",
                "overchargeNum", "0", "orderNum", "10", "erp_Corp", "O15f", "erp_warehouseId", "E9", "barCode", "I15f", "operatorCode", "u15f",
                "ID", line, "package", "1", "qualityDayNum", "0", "DBNo", "0", "Language", "zh_cn", "producenum_in", "", "producenum_pro", "",
                "producenum_sp", "", "data", "", "data_names", "", "IsProducenum", "Y", "dhdate", System.DateTime.Today.ToString("yyyy-MM-dd"), "producenum_new", "" };
            // IsProducenum Y with an empty produceNum creates a batch, returned as element 1, and
            // records the merge code in its ordercode.
            string[] first = Service.Call("CommitReceipt_2096", fields);
            Assert.Equal("0", first[0]);
            Assert.Equal("M15'f", Service.Sql("select ordercode from wh_producenuminfo_2096 where producenum='" + first[1] + "'")[0]);

            // the same batch again adds to the receipt line
            fields[13] = first[1];
            fields[57] = "N";
            Assert.Equal("0", Service.Call("CommitReceipt_2096", fields)[0]);
            // 4 plus 4 accumulate to 8 on one line, and the item code keeps its apostrophe.
            Assert.Equal(new[] { "I15'f|8.0000" }, Service.Sql("select invcode+'|'+cast(num as nvarchar(20)) from wh_receipt where mergecode='M15''f'").ToArray());
        }

        [Fact]
        public void ApplyAbcTakesTheHandSetClassOfOneItemThenOfAll()
        {
            // Both items start at class C, each with a hand-set class: A for I18'a and B for I18b.
            Service.Sql("insert into bd_inventory_property(warehousecode,invcode,abcdefinition) values ('W18A','I18''a','C'),('W18A','I18b','C');"
                + "insert into abc_byhand(warehousecode,invcode,abctype) values ('W18A','I18''a','A'),('W18A','I18b','B')");
            // Apply_ABC_One changes only I18'a, to A, and writes one log row holding C and the
            // operator u18.
            Assert.Equal("0", Service.Call("Apply_ABC_One", "warehousecode", "W18A", "invcode", "I18'a", "DoMan", "u18", "DBNo", "0")[0]);
            Assert.Equal(new[] { "I18'a|A", "I18b|C" }, Service.Sql("select invcode+'|'+abcdefinition from bd_inventory_property where warehousecode='W18A' order by invcode").ToArray());
            Assert.Equal(new[] { "I18'a|C|u18" }, Service.Sql("select invcode+'|'+abctype+'|'+doman from abc_apply_log where warehousecode='W18A'").ToArray());
            // Apply_ABC_ALL then gives I18b its hand-set B.
            Assert.Equal("0", Service.Call("Apply_ABC_ALL", "warehousecode", "W18A", "DoMan", "u18", "DBNo", "0")[0]);
            Assert.Equal("B", Service.Sql("select abcdefinition from bd_inventory_property where invcode='I18b'")[0]);
        }

        [Fact]
        public void AGreenhousePalletOnceWeighedCannotBeReceivedAgain()
        {
            // isgreenhouse Y marks the item, and pallet P16b starts free.
            Service.Sql("insert into bd_inventory_property(warehousecode,invcode,ctrstatus,isgreenhouse) values ('W09','I16b','0','Y');"
                + "insert into bd_palletinfo(warehousecode,palletcode,usestatus) values ('W09','P16b','0')");
            string[] fields = { "warehouseCode", "W09", "palletcode", "P16b", "invCode", "I16b", "produceDate", "2026-01-01", "produceNum", "",
                "expiryDate", "2027-01-01", "cl057", "", "num", "3", "operatorCode", "u16b", "qualityDayNum", "365", "DBNo", "0", "Language", "zh_cn",
                "producenum_in", "", "producenum_pro", "", "producenum_sp", "", "inventorygroup", "G1", "containertype", "T1" };
            Assert.Equal("0", Service.Call("CommitReceipt_GreenHouse", fields)[0]);
            // The 3 pieces are stored as containercnt on a billtype A line for the pallet.
            Assert.Equal("3.0000", Service.Sql("select containercnt from wh_receipt where palletcode='P16b' and billtype='A'")[0]);
            // Status 1 on the pallet's receipt is the weighed state that blocks a second receipt.
            Service.Sql("update wh_receipt set status='1' where palletcode='P16b'");
            Assert.Equal(new[] { "1", "该托盘已称重，无法修改" }, Service.Call("CommitReceipt_GreenHouse", fields));
        }
    }
}
