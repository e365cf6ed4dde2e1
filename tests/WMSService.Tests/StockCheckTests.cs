/*
 * xUnit tests that drive the stock-check web methods over HTTP and then read the database to see
 * what each call wrote. Each test seeds its own two-letter warehouse, so no test reads another
 * test's rows. Where a test uses an order or group code, it reads that code back from
 * wh_stock_checktask or wh_stock_checkvouch after the service creates it, or inserts the rows
 * itself. The settlement tests call the steps in a fixed order: create the task, claim it, commit
 * counts, confirm, then the difference, pre-dock, stock and dock bills. A success answer has "0"
 * in its first string; "1" and "A" come back with a message.
 */
using System.Linq;
using Xunit;

namespace WMSService.Tests
{
    /// <summary>
    /// Stock-check tasks and settlement, and RF counting. Each test has its own two-letter
    /// warehouse (the check order code is "Z" + warehouse + date + a sequence read from position 12).
    /// </summary>
    public class StockCheckTests
    {
        /// <summary>
        /// Name/value pairs that Bill appends after its own three pairs. Because they are pairs,
        /// the flat array stays even-length, and Service.Post reads it two strings at a time.
        /// </summary>
        static readonly string[] Lang = { "DBNo", "0", "Language", "zh_cn" };

        /// <summary>Warehouse wh with area A1, one location per code (its short name, which the RF task lists show, the code too) and stock of item wh+"I" in each.</summary>
        static void Seed(string wh, params (string storage, int num)[] stock)
        {
            // Master rows for one warehouse, sent as one batch of statements joined by ';'. They
            // cover a lock row, a strategy, area A1, item wh+"I" owned by wh+"O", the item's
            // warehouse property, the A1-to-ERP mapping (corp wh+"O", ERP warehouse E1) and the
            // owner. For example, Seed("K1") gives item K1I and owner K1O.
            Service.Sql("insert into sm_hzlock (lockcode,lockname,status,warehousecode) values ('05','盘点任务汇总','N','" + wh + "');"
                + "insert into sm_strategyinfo (warehousecode,ownercode,strategycode,strategytype) values ('" + wh + "','','106','1');"
                + "insert into bd_areainfo (warehousecode,areacode,areaname,shortname,pickroute) values ('" + wh + "','A1','盘点区','PD','0');"
                + "insert into bd_inventoryinfo (invcode,invname,ownercode,package,qualitydaynum) values ('" + wh + "I','盘点商品','" + wh + "O',1,365);"
                + "insert into bd_inventory_property (warehousecode,invcode,storagetype_cc,minfloor,maxfloor,ctrstatus,qualitydaynum) values ('" + wh + "','" + wh + "I','01',1,9,'N',365);"
                + "insert into bd_erpstoretoarea (warehousecode,areacode,erp_corp,erp_warehouseid) values ('" + wh + "','A1','" + wh + "O','E1');"
                + "insert into bd_ownerinfo (ownercode,ownername,bd_status) values ('" + wh + "O','货主','N')");
            // Each (storage, num) pair adds one location and one stock row of num units.
            // Seed("K7") passes no pairs, so it creates master data only and no locations.
            foreach (var s in stock)
            {
                // Freezestatus '0' is the value the K5 test expects again after a release. Every
                // stock row gets batch P1 and ERP warehouse E1, which are the values Commit sends
                // when it counts an item.
                Service.Sql("insert into bd_storageinfo (warehousecode,storagecode,shortname,areacode,toolcode,storagetype,ownercode,freezestatus,freezetype) values ('"
                    + wh + "','" + s.storage + "','" + s.storage + "','A1','T1','01','" + wh + "O','0','');"
                    + "insert into wh_stock (ownercode,warehousecode,areacode,storagecode,palletcode,storagetype,invcode,num,tasknum,package,producedate,expirydate,producenum,freezestatus,erp_warehouseid) values ('"
                    + wh + "O','" + wh + "','A1','" + s.storage + "','','01','" + wh + "I'," + s.num + ",0," + s.num + ",'2026-01-01','2027-01-01','P1','0','E1')");
            }
        }

        /// <summary>
        /// An empty storage checks all of area A1. checkType goes out as both p_stocktype and
        /// CheckType: "2" counts by location and "1" by stock.
        /// </summary>
        static string[] CreateCheckTask(string wh, string storage, string method = "Create_CheckTask", string checkType = "2")
        {
            return Service.Call(method, "p_warehousecode", wh, "p_ownercode", "", "p_erp_warehouseid", "", "p_areacode", "A1",
                "p_invcode", "", "p_categorycode", "", "p_storagecode", storage, "p_billtype", "0", "p_countnum", "0", "p_createcode", "u1",
                "p_stockchange", "N", "p_stocktype", checkType, "DBNo", "0", "Language", "zh_cn", "userID", "u1", "CheckType", checkType); // 2: by location, 1: by stock
        }

        /// <summary>
        /// An empty inv records the location as counted empty. It also blanks the batch dates, the
        /// batch number and the ERP warehouse. Otherwise those fields carry the values Seed wrote,
        /// so the count matches the seeded stock row.
        /// </summary>
        static string[] Commit(string wh, string order, string group, string storage, string inv, int num)
        {
            return Service.Call("CommitCheckTask", "warehouseCode", wh, "billType", "0", "orderCode", order, "ownerCode", wh + "O", "replaceFlag", "0",
                "storageCode", storage, "storageType", "01", "palletCode", "", "invCode", inv, "produceDate", inv == "" ? "" : "2026-01-01",
                "produceNum", inv == "" ? "" : "P1", "expiryDate", inv == "" ? "" : "2027-01-01", "num", num.ToString(), "areaCode", "A1", "toolCode", "T1",
                "invCodeReal", inv, "operatorCode", "u1", "groupCode", group, "DBNo", "0", "producenum_in", "", "producenum_Pro", "",
                "producenum_supplier", "", "erp_warehouseid", inv == "" ? "" : "E1");
        }

        /// <summary>
        /// Calls a settlement step for one warehouse and order. The maker defaults to u1, and the
        /// K1 test passes "O'1" to check that a code with an apostrophe is stored as sent.
        /// </summary>
        static string[] Bill(string method, string wh, string order, string maker = "u1")
        {
            return Service.Call(method, new[] { "p_warehousecode", wh, "p_ordercode", order, "p_makercode", maker }.Concat(Lang).ToArray());
        }

        /// <summary>
        /// Returns the first column of the first row, or null when the query returns no rows.
        /// </summary>
        static string One(string sql)
        {
            return Service.Sql(sql).FirstOrDefault();
        }

        [Fact]
        public void CountedLocationsSettleTheStockToTheCount()
        {
            // Two locations: 10 units at ...0201 and 5 at ...0301.
            Seed("K1", ("K1AA00100201", 10), ("K1AA00100301", 5));
            // An empty storage code puts both seeded locations into the check.
            Assert.Equal("0", CreateCheckTask("K1", "")[0]);
            // The create answer carries no codes, so they are read back from the task rows; both
            // commits below use this one order and group.
            string order = One("select top 1 ordercode from wh_stock_checktask where warehousecode='K1'");
            string group = One("select top 1 groupcode from wh_stock_checktask where warehousecode='K1'");
            // The raw XML answer is only searched for the location code, which appears because
            // Seed set each location's shortname equal to its code.
            string tasks = Service.Post("/WMSService/WmsImpl.asmx/GetNewCheckTask", "warehouseCode", "K1", "areaCode", "A1", "toolCode", "",
                "orderDate", "", "operatorCode", "u1", "DBNo", "0");
            Assert.Contains("K1AA00100301", tasks);

            // 8 counted against the 10 in stock.
            Assert.Equal("0", Commit("K1", order, group, "K1AA00100201", "K1I", 8)[0]);
            // The location is counted empty against its 5 units.
            Assert.Equal("0", Commit("K1", order, group, "K1AA00100301", "", 0)[0]);
            // Confirms the group, then the final confirmation follows, before any bill is made.
            Assert.Equal("0", Service.Call("ConfirmCheckTask", "warehouseCode", "K1", "groupCode", group, "DBNo", "0")[0]);
            Assert.Equal("0", Service.Call("ConfirmCheckTaskFinal", "warehouseCode", "K1", "groupCode", group, "DBNo", "0")[0]);
            Assert.Equal("0", Bill("Create_CheckedDifference_Standard", "K1", order)[0]);
            // an order code with an apostrophe names no counted order
            Assert.Equal(new[] { "1", "该单号未生成盘点差异,请检查" }, Bill("Create_PreCheckDock", "K1", "K1'1"));
            Assert.Equal("0", Bill("Create_PreCheckDock", "K1", order, "O'1")[0]);
            Assert.Equal("0", Bill("Create_CheckStock", "K1", order)[0]);
            Assert.Equal("0", Bill("Create_CheckDock", "K1", order, "O'1")[0]);
            // '+' joins strings inside the query, so both codes come back as one value.
            Assert.Equal("O'1 O'1", One("select approvalcode+' '+auditorcode from wh_stock_checkbill_h where ordercode='" + order + "'"));
            Assert.Equal("O'1", One("select doman from wh_stock_checkdock_h where ordercode='" + order + "'"));

            // After settlement each location holds its counted quantity and is unfrozen.
            Assert.Equal(new[] { "K1AA00100201 8.0000 0", "K1AA00100301 0.0000 0" },
                Service.Sql("select storagecode+' '+cast(num as varchar(20))+' '+freezestatus from wh_stock where warehousecode='K1' order by storagecode"));
            // One dock line with the net difference: (8 − 10) + (0 − 5) = −7.
            Assert.Equal("-7.0000", One("select cynum from wh_stock_checkdock_b where billcode in (select billcode from wh_stock_checkdock_h where ordercode='" + order + "')"));
            // Every task of the order ends with status 3.
            Assert.Equal(new[] { "3" }, Service.Sql("select distinct status from wh_stock_checktask where ordercode='" + order + "'"));
            // a settled check cannot be cancelled
            Assert.Equal(new[] { "1", "盘点任务已完成,不能取消" }, Bill("Cancel_CheckTask", "K1", order));
        }

        [Fact]
        public void ALocationAlreadyUnderCheckIsLeftOutOfANewCheck()
        {
            Seed("K2", ("K2AA00100201", 4));
            // One task for the single location.
            Assert.Equal("0", CreateCheckTask("K2", "K2AA00100201")[0]);
            string[] again = CreateCheckTask("K2", "K2AA00100201");
            // The second request answers "A", and its third string carries the message about the
            // unfinished check on this location.
            Assert.Equal("A", again[0]);
            Assert.Contains("该库位有未完成的盘点任务", again[2]);
            // No second task row was written.
            Assert.Equal("1", One("select count(*) from wh_stock_checktask where warehousecode='K2'"));
        }

        [Fact]
        public void ARecountRestoresTheStockQuantitiesThenTheRecountSettles()
        {
            Seed("K3", ("K3AA00100201", 4));
            // An open count by stock (checkType "1") through the _Open creation method.
            Assert.Equal("0", CreateCheckTask("K3", "K3AA00100201", "Create_CheckTask_Open", "1")[0]);
            string order = One("select top 1 ordercode from wh_stock_checktask where warehousecode='K3'");
            string group = One("select top 1 groupcode from wh_stock_checktask where warehousecode='K3'");
            // ID of the count line made for the seeded stock row; UpdateVouch_Open edits the line
            // with this ID.
            string id = One("select id from wh_stock_checkvouch where ordercode='" + order + "'");
            Service.Sql("update wh_stock_checktask set status='1', operatorcode='u1' where ordercode='" + order + "'"); // the open-count claim has no web method
            Assert.Contains("K3AA00100201", Service.Call("GetCheckTaskDetail_Open", "warehouseCode", "K3", "groupCode", group, "DBNo", "0")[1]);

            // Sets the seeded line's count to 6.
            Assert.Equal("0", Service.Call("UpdateVouch_Open", "warehouseCode", "K3", "orderCode", order, "ID", id, "num", "6", "produceDate", "2026-01-01",
                "expiryDate", "2027-01-01", "produceNum", "P1", "producenum_in", "", "producenum_Pro", "", "producenum_supplier", "", "groupCode", group,
                "operatorCode", "u1", "DBNo", "0", "erp_warehouseid", "E1")[0]);
            // Adds a second line for a new batch (P2, 2 units, storage type 04) in the same
            // location, which gives the two lines checked next.
            Assert.Equal("0", Service.Call("InsertCheckVouch_Open", "warehouseCode", "K3", "orderCode", order, "ownerCode", "K3O", "erp_warehouseid", "E1",
                "storageCode", "K3AA00100201", "storageType", "04", "palletCode", "", "invCode", "K3I", "produceDate", "2026-02-01", "produceNum", "P2",
                "expiryDate", "2027-02-01", "producenum_in", "", "producenum_Pro", "", "producenum_supplier", "", "num", "2", "areaCode", "A1",
                "toolCode", "", "invCodeReal", "K3I", "operatorCode", "u1", "groupCode", group, "DBNo", "0")[0]);
            Assert.Equal("2", One("select count(*) from wh_stock_checkvouch where ordercode='" + order + "'"));

            // An empty storage code recounts the whole order.
            Assert.Equal("0", Service.Call("Re_CheckVouch", "p_warehousecode", "K3", "p_ordercode", order, "p_storagecode", "", "DBNo", "0",
                "Language", "zh_cn", "userID", "u1")[0]);
            // The recount removed the added P2 line and set the seeded line back to its stock
            // quantity of 4 with status 0.
            Assert.Equal(new[] { "4.0000 0" }, Service.Sql("select cast(num as varchar(20))+' '+status from wh_stock_checkvouch where ordercode='" + order + "'"));
            // The task also returns to status 0, so it has to be claimed again before counting.
            Assert.Equal("0", One("select status from wh_stock_checktask where ordercode='" + order + "'"));

            Service.Sql("update wh_stock_checktask set status='1', operatorcode='u1' where ordercode='" + order + "'");
            // The new count is 3 against a stock of 4.
            Assert.Equal("0", Service.Call("UpdateVouch_Open", "warehouseCode", "K3", "orderCode", order, "ID", id, "num", "3", "produceDate", "2026-01-01",
                "expiryDate", "2027-01-01", "produceNum", "P1", "producenum_in", "", "producenum_Pro", "", "producenum_supplier", "", "groupCode", group,
                "operatorCode", "u1", "DBNo", "0", "erp_warehouseid", "E1")[0]);
            // Goes straight to the final confirmation here; this open flow never calls
            // ConfirmCheckTask.
            Assert.Equal("0", Service.Call("ConfirmCheckTaskFinal", "warehouseCode", "K3", "groupCode", group, "DBNo", "0")[0]);
            Assert.Equal("0", Bill("Create_CheckedDifference_Standard", "K3", order)[0]);
            Assert.Equal("0", Bill("Create_PreCheckDock", "K3", order)[0]);
            // This flow settles with the _Standard stock step and runs no dock step.
            Assert.Equal("0", Bill("Create_CheckStock_Standard", "K3", order)[0]);
            // Stock moved from 4 to the counted 3.
            Assert.Equal("3.0000", One("select num from wh_stock where warehousecode='K3'"));
        }

        [Fact]
        public void BomDifferencesAreConfirmedIntoStock()
        {
            Seed("K4", ("K4AA00100201", 3));
            // The stock row's id links the BOM count line to that stock row.
            string stockId = One("select id from wh_stock where warehousecode='K4'");
            // BOM check rows are inserted directly at status '2', counting 5 units against the 3
            // in stock.
            Service.Sql("insert into wh_stock_checktask_bom_bom (warehousecode,ordercode,storagecode,status) values ('K4','K4B1','K4AA00100201','2');"
                + "insert into wh_stock_checkvouch_bom_bom (warehousecode,ownercode,ordercode,areacode,storagecode,palletcode,barcode,invcode,producedate,expirydate,producenum,num,stockid,doman,dodate,dotime,bomcode,invcode_f,erp_warehouseid,checktype,deptcode,status)"
                + " values ('K4','K4O','K4B1','A1','K4AA00100201','','','K4I','2026-01-01','2027-01-01','P1',5," + stockId + ",'u3','2026-12-14','10:00:00','','','E1','C1','D1','2');"
                + "insert into wh_stock_checktask_bom (warehousecode,ownercode,groupcode,areacode,storagecode,status,billtype,ordercode,makercode) values ('K4','K4O','B1','A1','K4AA00100201','2','0','K4B1','u1');"
                + "insert into wh_stock_checkvouch_bom (warehousecode,ownercode,ordercode,groupcode,areacode,storagecode,invcode,num,stockid,erp_warehouseid,status) values ('K4','K4O','K4B1','B1','A1','K4AA00100201','K4I',5," + stockId + ",'E1','2')");

            // The confirmation writes the count into stock: 3 becomes 5.
            Assert.Equal(new[] { "0", "确认成功" }, Service.Call("CheckDifference_SH", "p_warehousecode", "K4", "p_ordercode", "K4B1", "p_makercode", "u1",
                "remark", "r", "DBNo", "0", "Language", "zh_cn"));
            Assert.Equal("5.0000", One("select num from wh_stock where id=" + stockId));
            // The dock difference is 5 − 3 = 2.
            Assert.Equal("2.0000", One("select cynum from wh_stock_checkdock_b_bom where billcode='K4B1'"));
            // After the difference is confirmed, Confirm_CY refuses the same order.
            Assert.Equal(new[] { "1", "该盘点任务单已全部生成库存，无需确认差异" }, Service.Call("Confirm_CY", "warehousecode", "K4", "ordercode", "K4B1", "userID", "u1", "DBNo", "0"));
            // The message repeats the order code as sent, apostrophe included.
            Assert.Equal(new[] { "1", "盘点单K4'1不存在未确认的差异" }, Service.Call("Confirm_CY", "warehousecode", "K4", "ordercode", "K4'1", "userID", "u1", "DBNo", "0"));

            // a kit (invcode_f) whose parts were not counted alike is not confirmed
            Service.Sql("insert into bd_inventoryinfo (invcode,invname,package) values ('K4KIT','套装',1);"
                + "insert into wh_stock_checktask_bom_bom (warehousecode,ordercode,storagecode,status) values ('K4','K4B2','K4AA00100201','2');"
                + "insert into wh_stock_checkvouch_bom_bom (warehousecode,ownercode,ordercode,storagecode,invcode,num,stockid,bomcode,invcode_f,status)"
                + " values ('K4','K4O','K4B2','K4AA00100201','K4I',6," + stockId + ",'K4BOM','K4KIT','2')");
            // The message names the kit by the invname inserted for K4KIT above.
            Assert.Equal(new[] { "1", "盘点单K4B2中以下产品不齐套：套装" }, Service.Call("CheckDifference_SH", "p_warehousecode", "K4", "p_ordercode", "K4B2",
                "p_makercode", "u1", "remark", "r", "DBNo", "0", "Language", "zh_cn"));
        }

        [Fact]
        public void AKitWithAPartOutOfStockHadNoKitsBeforeTheCount()
        {
            Seed("K9", ("K9AA00100201", 5));
            // Kit K9KIT needs one K9I and one K9J. The invsum view shows 5 of K9I but nothing of
            // K9J, and the difference row records 3 K9J counted against 0 in stock.
            Service.Sql("insert into bd_inventoryinfo (invcode,invname,ownercode,package,qualitydaynum) values ('K9J','盘点配件','K9O',1,365),('K9KIT','套装','K9O',1,365);"
                + "insert into bd_inventory_property (warehousecode,invcode,storagetype_cc,minfloor,maxfloor,ctrstatus,qualitydaynum) values ('K9','K9J','01',1,9,'N',365);"
                + "insert into bd_bom (BomCode,Invcode_f,ownercode) values ('K9BOM','K9KIT','K9O');"
                + "insert into bd_BomChild (BomCode,Invcode_c,Num) values ('K9BOM','K9I',1),('K9BOM','K9J',1);"
                + "insert into v_stock_invsum (warehousecode,ownercode,erp_warehouseid,invcode,Num) values ('K9','K9O','E1','K9I',5);"
                + "insert into wh_stock_checktask_bom (warehousecode,ownercode,groupcode,areacode,storagecode,status,billtype,ordercode,makercode) values ('K9','K9O','B9','A1','K9AA00100201','2','0','K9B1','u1');"
                + "insert into wh_stock_checkdifference_bom (warehousecode,ownercode,ordercode,areacode,storagecode,palletcode,invcode,producedate,expirydate,producenum,stocknum,stockid,N_num,Cy_num,bomcode,invcode_f,erp_warehouseid,status,checktype,deptcode)"
                + " values ('K9','K9O','K9B1','A1','K9AA00100201','','K9J','2026-01-01','2027-01-01','P1',0,'',3,3,'K9BOM','K9KIT','E1','0','C1','D1')");

            // Confirm_CY runs on this difference without any count lines.
            Assert.Equal(new[] { "0", "确认成功" }, Service.Call("Confirm_CY", "warehousecode", "K9", "ordercode", "K9B1", "userID", "u1", "DBNo", "0"));
            // part K9J had no stock row, so there were no kits before; the 3 counted parts make 3
            Assert.Equal("3.0000 0.0000 3.0000", One("select cast(cynum as varchar(20))+' '+cast(stocknum as varchar(20))+' '+cast(pdnum as varchar(20)) from wh_stock_checkdock_b_bom where billcode='K9B1' and invcode='K9KIT'"));
        }

        [Fact]
        public void ADifferenceWithoutItsErpCompanyIsNotSummarised()
        {
            Seed("K8", ("K8AA00100201", 4));
            // The difference row has an empty erp_corp but ERP warehouse E1.
            Service.Sql("insert into wh_stock_checktask (warehousecode,ownercode,ordercode,groupcode,areacode,storagecode,status,billtype,checktype,makercode) values ('K8','K8O','K8D1','00000008','A1','K8AA00100201','2','0','2','u1');"
                + "insert into wh_stock_checkvouch (warehousecode,ownercode,ordercode,groupcode,areacode,storagecode,invcode,num,status) values ('K8','K8O','K8D1','00000008','A1','K8AA00100201','K8I',3,'2');"
                + "insert into wh_stock_checkdifference (warehousecode,ordercode,storagecode,invcode,ynum,num,cynum,cytype,erp_corp,erp_warehouseid) values ('K8','K8D1','K8AA00100201','K8I',4,3,-1,'0','','E1')");
            // The pre-dock step refuses the order with the message about missing ERP area details.
            Assert.Equal(new[] { "1", "盘点差异中有缺失ERP库区信息的明细,请检查" }, Bill("Create_PreCheckDock", "K8", "K8D1"));
            // No bill lines were written for the refused order.
            Assert.Equal("0", One("select count(*) from wh_stock_checkbill_b where ordercode='K8D1'"));
        }

        [Fact]
        public void AnOnTheSpotCountBelongsToItsOperator()
        {
            Seed("K5", ("K5AA00100201", 4));
            // An on-the-spot count: the task is made and claimed by u1 in one call.
            string[] task = Service.Call("InsertCheckTask", "warehouseCode", "K5", "storageCode", "K5AA00100201", "operatorCode", "u1", "DBNo", "0");
            Assert.Equal("0", task[0]);
            // The answer's sixth and seventh strings are the location's storage type and owner, as
            // Seed wrote them.
            Assert.Equal("01|K5O", task[5] + "|" + task[6]);
            // A second operator is refused with a message naming u1. Take(2) compares only the
            // code and the message.
            Assert.Equal(new[] { "1", "该库位任务已被:u1占用,请检查" },
                Service.Call("InsertCheckTask", "warehouseCode", "K5", "storageCode", "K5AA00100201", "operatorCode", "u2", "DBNo", "0").Take(2));
            // The final confirmation fails while nothing has been counted.
            Assert.Equal(new[] { "1", "没有盘点明细，请先进行盘点" }, Service.Call("ConfirmCheckTaskImFinal", "warehouseCode", "K5", "orderCode", "",
                "storageCode", "K5AA00100201", "operatorCode", "u1", "DBNo", "0"));

            // The release deletes the task (count 0) and unfreezes the location (freezestatus
            // '0').
            Assert.Equal(new[] { "0", "操作成功" }, Service.Call("ReleaseCheckTaskIm", "warehouseCode", "K5", "storageCode", "K5AA00100201",
                "operatorCode", "u1", "DBNo", "0"));
            Assert.Equal("0", One("select count(*) from wh_stock_checktask where warehousecode='K5'"));
            Assert.Equal("0", One("select freezestatus from bd_storageinfo where storagecode='K5AA00100201'"));
        }

        [Fact]
        public void ABarcodeScannedForAnOwnerFindsThatOwnersItem()
        {
            // Seed with no stock pairs: the item and owner exist, but there are no locations.
            Seed("K7");
            Service.Sql("insert into bd_barcodeinfo (barcode,invcode) values ('690K7','K7I')");
            // The barcode resolves to K7I for its owner K7O.
            Assert.Equal(new[] { "0", "K7I" }, Service.Call("GetCheckTaskInvcodeInfo", "warehouseCode", "K7", "ownerCode", "K7O", "barCode", "690K7", "DBNo", "0"));
            // The same barcode under another owner code fails.
            Assert.Equal("1", Service.Call("GetCheckTaskInvcodeInfo", "warehouseCode", "K7", "ownerCode", "K6O", "barCode", "690K7", "DBNo", "0")[0]);
        }

        [Fact]
        public void AClaimThatIsNotSavedIsNotHandedOut()
        {
            Seed("KQ", ("KQAA00100201", 4));
            Assert.Equal("0", CreateCheckTask("KQ", "KQAA00100201")[0]);
            // A BOM task at status '0', so the _Bom claim below also has a task to take.
            Service.Sql("insert into wh_stock_checktask_bom (warehousecode,ownercode,groupcode,areacode,storagecode,status,billtype,ordercode,makercode) values ('KQ','KQO','QB','A1','KQAA00100201','0','0','KQB1','u1')");
            // an operator code longer than the task's operatorcode column: the claim's update fails
            string[] claim = { "warehouseCode", "KQ", "areaCode", "A1", "toolCode", "", "orderDate", "", "operatorCode", new string('u', 51), "DBNo", "0" };
            // Both the regular claim and the BOM claim answer with the same failure message.
            Assert.Contains("领取任务失败,请重试", Service.Post("/WMSService/WmsImpl.asmx/GetNewCheckTask", claim));
            Assert.Contains("领取任务失败,请重试", Service.Post("/WMSService/WmsImpl.asmx/GetNewCheckTask_Bom", claim));
            // Neither task was left claimed: across both tables the only status is '0'.
            Assert.Equal(new[] { "0" }, Service.Sql("select status from wh_stock_checktask where warehousecode='KQ' union all select status from wh_stock_checktask_bom where warehousecode='KQ'").Distinct());
        }

        [Fact]
        public void ReleasingAClaimedGroupVoidsItsCountLines()
        {
            Seed("K6", ("K6AA00100201", 4));
            Assert.Equal("0", CreateCheckTask("K6", "K6AA00100201")[0]);
            string order = One("select top 1 ordercode from wh_stock_checktask where warehousecode='K6'");
            string group = One("select top 1 groupcode from wh_stock_checktask where warehousecode='K6'");
            // Claims the group for u6 first; this answer is not checked.
            Service.Post("/WMSService/WmsImpl.asmx/GetOccupyCheckTask", "warehouseCode", "K6", "areaCode", "A1", "toolCode", "", "orderDate", "",
                "operatorCode", "u6", "DBNo", "0");
            // Records the location as counted empty.
            Assert.Equal("0", Commit("K6", order, group, "K6AA00100201", "", 0)[0]);
            // CheckZero answers "A" with a question, because the location already has an empty
            // count.
            Assert.Equal(new[] { "A", "该库位已经盘空,是否清除盘空信息?" },
                Service.Call("CheckZero", "warehouseCode", "K6", "storageCode", "K6AA00100201", "orderCode", order, "DBNo", "0"));
            // Releasing the group puts the task back to status 0.
            Assert.Equal("0", Service.Call("ReleaseCheckTask", "warehouseCode", "K6", "groupCode", group, "DBNo", "0")[0]);
            Assert.Equal("0", One("select status from wh_stock_checktask where ordercode='" + order + "'"));
            // The release voids every count line of the order by setting its status to X.
            Assert.Equal(new[] { "X" }, Service.Sql("select distinct status from wh_stock_checkvouch where ordercode='" + order + "'"));
        }
    }
}
