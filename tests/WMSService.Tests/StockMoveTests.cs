/*
 * End-to-end tests drive the running service through Service.Call and then check both its answers
 * and the rows it leaves in the database through Service.Sql. Seed inserts the shared warehouse,
 * owner, area, location, unit and pallet rows once. Stock then adds one stock row, and each test
 * that does so uses its own item code, so no test sees another's stock. Request fields are flat
 * key/value arrays, and Append and Concat build variants that differ only in the last value. An
 * answer's first string is "0" on success or "1" on refusal, followed by a message or data.
 */
using Xunit;

namespace WMSService.Tests
{
    /// <summary>
    /// Stock moves and owner transfer, warehouse W11: owner O11 (area A11 = ERP E1, B11 = E2)
    /// and owner P11 (B11 = F2). W11A0010011 holds the source stock, W11A0020011 is frozen,
    /// W11B001/002/003 are empty 01 locations the task move allocates, W11B004 (transfers) and W11B005 (direct
    /// moves) come last in its order.
    /// </summary>
    public class StockMoveTests
    {
        /// <summary>
        /// Set by the first Seed call. Tests in this assembly run one at a time (the assembly
        /// attribute disables parallelization), so later tests skip the inserts.
        /// </summary>
        static bool seeded;

        /// <summary>
        /// Inserts everything the tests share in one batch. Area A11 has uporder 1 and B11 has 2,
        /// and W11A0020011 has freezestatus '1'. Locations W11B0040011 and W11B0050011 have uporder
        /// 9, which puts them after B001 to B003.
        /// </summary>
        static void Seed()
        {
            if (seeded) return;
            // The flag is set before the inserts, so a failing insert is not retried by the next
            // test.
            seeded = true;
            Service.Sql("insert into SM_HZLOCK(lockcode,lockname,status,warehousecode) values('06','移库','N','W11');"
                + "insert into sm_strategyinfo(warehousecode,ownercode,strategycode,strategytype) values('W11','','020','0'),('W11','','007','1'),('W11','','011','1'),('W11','','053','0');"
                + "insert into bd_ownerinfo(ownercode,ownername,bd_status) values('O11','O11','N'),('P11','P11','N');"
                + "insert into BD_AREAINFO(warehousecode,areacode,areaname,pickroute,uporder) values('W11','A11','A','0',1),('W11','B11','B','0',2);"
                + "insert into BD_ERPSTORETOAREA(warehousecode,areacode,erp_corp,erp_warehouseid) values('W11','A11','O11','E1'),('W11','B11','O11','E2'),('W11','B11','P11','F2');"
                + "insert into bd_erpstoreinfo(erp_corp,erp_warehouseid,erp_warehousename,IsTH) values('O11','E1','E1','N'),('O11','E2','E2','N'),('P11','F2','F2','N');"
                + "insert into BD_STORAGEINFO(warehousecode,ownercode,storagecode,storagetype,ispiece,areacode,freezestatus,palletnum,goodsnum,abcdefinition,storagetype_cc,uporder) values"
                + "('W11','','W11A0010011','03','1','A11','0',9,9,'0','0',1),('W11','','W11A0020011','03','1','A11','1',9,9,'0','0',1),"
                + "('W11','','W11B0010011','01','1','B11','0',9,9,'0','0',1),('W11','','W11B0020011','01','1','B11','0',9,9,'0','0',1),"
                + "('W11','','W11B0030011','01','1','B11','0',9,9,'0','0',1),('W11','','W11B0040011','01','1','B11','0',9,9,'0','0',9),('W11','','W11B0050011','01','1','B11','0',9,9,'0','0',9);"
                + "insert into bd_unitinfo(unitcode,unitname) values('U11','箱');"
                + "insert into BD_PALLETINFO(palletcode,usestatus) values('T11','0');");
            // Each item gets its own inventory row, a barcode made of "69" plus the code (I11A
            // becomes 69I11A), and a W11 property row with ispiece '1'.
            foreach (string inv in new[] { "I11A", "I11B", "I11C", "I11D", "I11E" })
            {
                Service.Sql("insert into BD_INVENTORYINFO(invcode,ownercode,invname,invspec,unitcode,package,smallcategory) values('" + inv + "','O11','" + inv + "','1x6','U11',6,'C1');"
                    + "insert into bd_barcodeinfo(barcode,invcode) values('69" + inv + "','" + inv + "');"
                    + "insert into BD_INVENTORY_PROPERTY(warehousecode,invcode,storagetype_cc,abcdefinition,minfloor,maxfloor,ctrstatus,ctrdate,qualitydaynum,ispiece) values('W11','" + inv + "','0','0',1,9,'0','N',0,'1')");
            }
        }

        /// <summary>Puts stock of inv on W11A0010011 (owner O11, ERP E1) and returns its id.</summary>
        static string Stock(string inv, int num, string freeze = "0")
        {
            // Stock calls Seed itself, so any test can start with Stock.
            Seed();
            // Sql returns the first column of every result set that has columns. The insert yields
            // none, so the only row is max(ID), which is the row just inserted while tests run
            // serially.
            return Service.Sql("insert into WH_STOCK(ownercode,warehousecode,storagecode,palletcode,storagetype,inbatch,invcode,num,tasknum,package,qualitydaynum,producedate,expirydate,producenum,freezestatus,areacode,erp_warehouseid)"
                + " values('O11','W11','W11A0010011','','03','B1','" + inv + "'," + num + ",0,6,0,'2026-01-01','2027-01-01','L1','" + freeze + "','A11','E1');"
                + "select max(ID) from WH_STOCK")[0];
        }

        /// <summary>
        /// Asks for a task moving inv of owner O11 from area A11 into area B11, with every
        /// location, row, column, floor and date filter left empty.
        /// </summary>
        static string[] CreateMoveTask(string inv)
        {
            return Service.Call("Create_MoveTask", "p_warehousecode", "W11", "p_ownercode", "O11", "p_yerpwarehouseid", "", "p_yareacode", "A11", "p_ystoragecode", "",
                "p_yrow_b", "", "p_yrow_e", "", "p_ycol_b", "", "p_ycol_e", "", "p_yfloor_b", "", "p_yfloor_e", "", "p_erpwarehouseid", "", "p_areacode", "B11",
                "p_storagecode", "", "p_row_b", "", "p_row_e", "", "p_col_b", "", "p_col_e", "", "p_floor_b", "", "p_floor_e", "", "p_category", "", "p_invcode", inv,
                "p_rate_outdate_b", "", "p_rate_outdate_e", "", "p_makercode", "u11", "DBNo", "0", "Language", "zh_cn");
        }

        /// <summary>
        /// Follows one task through its whole life: create, start, pick down onto pallet T11,
        /// refuse a cancel, scan the barcode, put away, then check the stock, the task and the
        /// pallet.
        /// </summary>
        [Fact]
        public void TaskMoveRunsFromCreationThroughPickDownAndPutAway()
        {
            string stockId = Stock("I11A", 60);
            // Creation reserves all 60 units, so the task is found below by its status 'm' and
            // tasknum 60.
            Assert.Equal("0", CreateMoveTask("I11A")[0]);
            string id = Service.Sql("select ID from wh_task_movegoods where invcode = 'I11A' and status = 'm' and tasknum = 60")[0];
            string target = Service.Sql("select nstoragecode from wh_task_movegoods where ID = " + id)[0];
            // The service chose the target location itself; it must lie in area B11, where all
            // locations start with W11B.
            Assert.StartsWith("W11B", target);
            // The task has to be started by u11 before GetOccupyTaskInfo reports it as that
            // operator's task.
            Assert.Equal("0", Service.Call("Start_MoveTask", "p_warehousecode", "W11", "p_ID", id, "p_operator", "u11", "p_count", "0", "p_starttype", "1", "p_billtype", "0", "DBNo", "0", "Language", "zh_cn")[0]);

            string[] task = Service.Call("GetOccupyTaskInfo", "warehouseCode", "W11", "areaCode", "", "groupno", "", "billType", "0", "operatorCode", "u11", "DBNo", "0");
            Assert.Equal("0", task[0]);
            // The expected 10.0 equals the 60 task units divided by the package of 6.
            Assert.Contains("\"tasknumber\":10.0", task[1]);
            // The array ends with the key "num", so each call appends the quantity to pick down.
            string[] down = { "warehouseCode", "W11", "id", id, "palletCode", "T11", "palletCodeCheck", "", "stockId", stockId, "taskNum", "60", "operatorCode", "u11", "DBNo", "0", "num" };
            // 61 exceeds the task quantity of 60 and is refused with code "1"; exactly 60 succeeds
            // on the next line.
            Assert.Equal(new[] { "1", "下架数量必须大于0且不能大于任务数量,请检查" }, Service.Call("ConfirmMoveDown", Append(down, "61")));
            Assert.Equal(new[] { "0", "下架成功" }, Service.Call("ConfirmMoveDown", Append(down, "60")));
            // Once stock has been picked down, a cancel is refused.
            Assert.Equal(new[] { "1", "该移库任务已取消或已开始作业,不能取消" }, Service.Call("Cancel_MoveTask", "p_warehousecode", "W11", "p_ownercode", "O11",
                "p_ID", id, "p_operatorcode", "u11", "DBNo", "0", "Language", "zh_cn"));
            // Scanning barcode 69I11A against pallet T11 returns the item code as the second
            // string.
            Assert.Equal("I11A", Service.Call("GetMoveUpInvcodeInfo", "warehouseCode", "W11", "palletCode", "T11", "barCode", "69I11A", "DBNo", "0")[1]);

            // Puts all 60 units on the chosen target with ERP warehouse E2, naming the pallet
            // through palletCode_tmp.
            Assert.Equal(new[] { "0", "上架成功" }, Service.Call("ConfirmMoveUp", "warehouseCode", "W11", "palletCode", "", "storageCode", target, "id", id,
                "produceDate", "2026-01-01", "expiryDate", "2027-01-01", "produceNum", "L1", "storageType", "01", "invCode", "I11A", "package", "6", "qualityDayNum", "0",
                "taskNum", "60", "num", "60", "operatorCode", "u11", "DBNo", "0", "producenum_in", "", "producenum_pro", "", "producenum_supplier", "", "erp_warehouseid", "E2", "palletCode_tmp", "T11"));
            // After put-away the task has status 3, the source row is down to 0, and a new E2 row
            // of 60 sits on the target.
            Assert.Equal("3", Service.Sql("select status from wh_task_movegoods where ID = " + id)[0]);
            Assert.Equal(new[] { "0.0000" }, Service.Sql("select num from WH_STOCK where ID = " + stockId).ToArray());
            Assert.Equal(new[] { "60.0000" }, Service.Sql("select num from WH_STOCK where invcode = 'I11A' and storagecode = '" + target + "' and erp_warehouseid = 'E2'").ToArray());
            // The pallet goes back to usestatus 0, the value Seed gave it, so it is free again.
            Assert.Equal("0", Service.Sql("select usestatus from BD_PALLETINFO where palletcode = 'T11'")[0]);
        }

        [Fact]
        public void CancelReleasesTheReservedStockOnceAndThenRefuses()
        {
            string stockId = Stock("I11B", 12);
            CreateMoveTask("I11B");
            string id = Service.Sql("select ID from wh_task_movegoods where invcode = 'I11B'")[0];
            // Creating the task reserved all 12 units in the stock row's tasknum.
            Assert.Equal("12.0000", Service.Sql("select tasknum from WH_STOCK where ID = " + stockId)[0]);
            string[] cancel = { "p_warehousecode", "W11", "p_ownercode", "O11", "p_ID", id, "p_operatorcode", "u11", "DBNo", "0", "Language", "zh_cn" };
            Assert.Equal(new[] { "0", "取消任务成功" }, Service.Call("Cancel_MoveTask", cancel));
            // Cancelling returned the reservation to 0, and a second cancel of the same task is
            // refused.
            Assert.Equal("0.0000", Service.Sql("select tasknum from WH_STOCK where ID = " + stockId)[0]);
            Assert.Equal(new[] { "1", "该移库任务已取消或已开始作业,不能取消" }, Service.Call("Cancel_MoveTask", cancel));
        }

        [Fact]
        public void MoveOneCarriesStockToANewRowAndLogsItsStockChange()
        {
            string stockId = Stock("I11C", 12);
            // The ispiece "1" in the JSON comes from the property row Seed wrote for the item.
            Assert.Contains("\"ispiece\":\"1\"", Service.Call("GetInventoryInfos", "warehouseCode", "W11", "invCode", "I11C", "DBNo", "0")[1]);
            // A direct move with no task, from W11A0010011 (ERP E1) to W11B0050011 (ERP E2); "num"
            // is the last key.
            string[] move = { "warehouseCode", "W11", "storageCodeSour", "W11A0010011", "palletCodeSour", "", "storageCodeDesc", "W11B0050011", "palletCodeDesc", "",
                "storageTypeDesc", "01", "package", "6", "qualityDayNum", "0", "erp_corpDesc", "O11", "invCode", "I11C", "produceDate", "2026-01-01", "produceNum", "L1",
                "expiryDate", "2027-01-01", "operatorCode", "u11", "DBNo", "0", "Language", "zh_cn", "erp_warehouseid", "E1", "producenum_in", "", "producenum_Pro", "",
                "producenum_supplier", "", "erp_warehouseid_up", "E2", "num" };
            // 13 exceeds the 12 units in stock, so it is refused, and this answer carries a third,
            // empty string.
            Assert.Equal(new[] { "1", "该库位该托盘可用库存数量小于下架数量,请检查", "" }, Service.Call("ConfirmMoveOne", Append(move, "13")));
            Assert.Equal("0", Service.Call("ConfirmMoveOne", Append(move, "5"))[0]);
            // Moving 5 leaves 12 − 5 = 7 on the source row.
            Assert.Equal("7.0000", Service.Sql("select num from WH_STOCK where ID = " + stockId)[0]);
            // The moved units form a new row under erp_warehouseid_up E2, and its stock change log
            // records cnum 5.
            string newId = Service.Sql("select ID from WH_STOCK where invcode = 'I11C' and storagecode = 'W11B0050011' and erp_warehouseid = 'E2' and num = 5")[0];
            Assert.Equal("5.0000", Service.Sql("select cnum from wh_stock_changeinfo where stockID = " + newId)[0]);
        }

        [Fact]
        public void FrozenStockIsNotMoved()
        {
            // The last argument sets freezestatus '1' on the stock row itself, not on the
            // location.
            Stock("I11E", 12, "1");
            string[] r = Service.Call("CreateMoveTask_ErpwarehouseID", "warehouseCode", "W11", "ownerCode", "O11", "invCode", "I11E", "ystoragecode", "W11A0010011", "ypalletcode", "",
                "nstoragecode", "W11B0040011", "npalletcode", "", "tasknum", "12", "realnum", "12", "makercode", "u11", "produceDate", "2026-01-01", "expiryDate", "2027-01-01",
                "produceNum", "L1", "nstorecodeType", "01", "package", "6", "qualityDayNum", "0", "DBNo", "0", "erp_warehouseid", "E1", "producenum_in", "", "producenum_Pro", "",
                "producenum_supplier", "", "erp_warehouseid_up", "E2");
            // Only the first two strings are compared, so any further strings in the answer do not
            // affect the test.
            Assert.Equal(new[] { "1", "该待移库库存已被冻结，不能移动" }, new[] { r[0], r[1] });
        }

        [Fact]
        public void OwnerTransferScanDeleteAndConfirmGivesTheStockToTheNewOwner()
        {
            string stockId = Stock("I11D", 30);
            // A transfer order TO11 with header status '0' and one line for 12 units of I11D, from
            // O11/E1 to P11/F2, with nothing transferred yet.
            Service.Sql("insert into so_transowner_h(ordercode,warehousecode,ownercode,erp_warehouseid,ownercode_in,erp_warehouseid_in,status) values('TO11','W11','O11','E1','P11','F2','0');"
                + "insert into so_transowner_b(ordercode,invcode,ninvcode,ordernum,realnum,erp_corp,erp_warehouseid,erp_corp_in,erp_warehouseid_in) values('TO11','I11D','',12,0,'O11','E1','P11','F2')");
            string id = Service.Sql("select ID from so_transowner_b where ordercode = 'TO11'")[0];
            // With realnum 0, leftnum equals the full ordernum of 12.
            Assert.Contains("\"leftnum\":12.0", Service.Call("GetTransOwnerTaskInfo", "warehouseCode", "W11", "orderCode", "TO11", "barCode", "69I11D", "DBNo", "0")[1]);
            // Blank batch filters appended to checkStorageCode so that it does not narrow the
            // stock by date or lot.
            string[] batch = { "produceDate", "", "expiryDate", "", "produceNum", "", "producenum_in", "", "producenum_pro", "", "producenum_supplier", "", "bproducedate", "", "eproducedate", "" };
            // The location check succeeds and reports 30, the quantity Stock put there.
            Assert.Equal(new[] { "0", "30" }, Service.Call("checkStorageCode", Concat(new[] { "warehouseCode", "W11", "storageCode", "W11A0010011", "orderCode", "TO11", "invCode", "I11D", "id", id, "DBNo", "0" }, batch)));

            string[] scan = { "warehouseCode", "W11", "orderCode", "TO11", "StorageCode", "W11A0010011", "ypalletcode", "", "NewStorageCode", "W11B0040011", "npalletcode", "",
                "invCode", "I11D", "qualitydaynum", "0", "produceDate", "2026-01-01", "expiryDate", "2027-01-01", "produceNum", "L1", "ordernum", "12", "erp_corp", "O11",
                "erp_corp_in", "P11", "erp_warehouseid", "E1", "erp_warehouseid_in", "F2", "id", id, "operatorCode", "u11", "DBNo", "0", "Language", "zh_cn",
                "producenum_in", "", "producenum_Pro", "", "producenum_supplier", "", "StockID", stockId, "num" };
            // 13 exceeds the order's 12 and is refused; scanning 6 succeeds and reserves 6 in
            // tasknum.
            Assert.Equal(new[] { "1", "转移数量不能大于待转移数量,请检查" }, Service.Call("ConfirmTransOwnerOne", Append(scan, "13")));
            Assert.Equal(new[] { "0", "操作成功" }, Service.Call("ConfirmTransOwnerOne", Append(scan, "6")));
            Assert.Equal("6.0000", Service.Sql("select tasknum from WH_STOCK where ID = " + stockId)[0]);
            // Deleting the scanned line releases the reservation back to 0.
            Assert.Equal(new[] { "0", "删除成功" }, Service.Call("DeleteTransOwner_TaskOne", "warehouseCode", "W11", "id", id, "userID", "u11", "DBNo", "0"));
            Assert.Equal("0.0000", Service.Sql("select tasknum from WH_STOCK where ID = " + stockId)[0]);

            // Scans 6 again so that the order is half done, 6 of 12, before confirming.
            Service.Call("ConfirmTransOwnerOne", Append(scan, "6"));
            string[] confirm = { "warehouseCode", "W11", "orderCode", "TO11", "operatorCode", "u11", "DBNo", "0", "IsCy" };
            // With IsCy "N" the order is refused while 6 units are still open; "Y" confirms it
            // anyway.
            Assert.Equal(new[] { "1", "存在尚未转移完成的商品,请检查" }, Service.Call("ConfirmTransOwnerTaskOne", Append(confirm, "N")));
            Assert.Equal(new[] { "0", "确认成功" }, Service.Call("ConfirmTransOwnerTaskOne", Append(confirm, "Y")));
            // The source keeps 30 − 6 = 24, P11 now owns 6 on W11B0040011 under F2, and the header
            // reaches status 2.
            Assert.Equal("24.0000", Service.Sql("select num from WH_STOCK where ID = " + stockId)[0]);
            Assert.Equal(new[] { "6.0000" }, Service.Sql("select num from WH_STOCK where invcode = 'I11D' and ownercode = 'P11' and erp_warehouseid = 'F2' and storagecode = 'W11B0040011'").ToArray());
            Assert.Equal("2", Service.Sql("select status from so_transowner_h where ordercode = 'TO11'")[0]);
        }

        [Fact]
        public void TransferFromAFrozenLocationIsRefused()
        {
            // Seed alone is enough here because the check is refused on the frozen location
            // W11A0020011 before any stock is involved.
            Seed();
            Assert.Equal(new[] { "1", "该库位已被冻结,请检查" }, Service.Call("checkStorageCode", "warehouseCode", "W11", "storageCode", "W11A0020011", "orderCode", "TO11",
                "invCode", "I11D", "produceDate", "", "expiryDate", "", "produceNum", "", "producenum_in", "", "producenum_pro", "", "producenum_supplier", "",
                "bproducedate", "", "eproducedate", "", "id", "0", "DBNo", "0"));
        }

        /// <summary>
        /// The field arrays end with a key, so Append adds that key's value.
        /// </summary>
        static string[] Append(string[] fields, string last)
        {
            return Concat(fields, new[] { last });
        }

        /// <summary>
        /// Builds a new array holding a and then b; neither input array is changed, so a base array
        /// can be reused across calls.
        /// </summary>
        static string[] Concat(string[] a, string[] b)
        {
            var all = new string[a.Length + b.Length];
            a.CopyTo(all, 0);
            b.CopyTo(all, a.Length);
            return all;
        }
    }
}
