/*
 * Drives the outbound flow through the web methods: order analysis into pools, pick-task summary,
 * shortage reruns, seeding (BZ) pools and the timed summary runner. Helpers seed a warehouse's
 * locks, strategies and master data, add an order for 25 of the goods, and read tasks back as
 * "storage|tasknum|status" strings. Stock is 20 on the pallet location and `loose` on the loose
 * one, so with loose 3 an order for 25 leaves 2 short. That shortage of 2 is the figure most tests
 * check.
 */
using Xunit;

namespace WMSService.Tests
{
    /// <summary>
    /// Outbound wave summary and pick-task creation. Each test has its own two-letter warehouse
    /// (the pool and wave numbers the code makes assume two letters); TimingSummary runs on warehouse 01,
    /// the DBNo it is given.
    /// </summary>
    public class OutboundWaveTests
    {
        /// <summary>
        /// Locks, strategies and master data of a warehouse; goods {wh}I packed by 10; a whole-pallet
        /// location {wh}-A-001-001-1 holding 20 and a loose location {wh}-A-002-001-1 holding `loose`.
        /// </summary>
        static void Warehouse(string wh, int loose)
        {
            // Every row is keyed by the warehouse code so that tests do not collide. The six locks
            // start at 'N'. The bill-type row uses billid = wh because Order gives each order
            // billtype wh; isfhcy is left unset until a test sets it. The pallet location has
            // ispiece 0 and the loose one 1, both in area {wh}A, which is mapped from ERP
            // warehouse E1 for owner {wh}O.
            string w = "'" + wh + "'";
            Service.Sql("insert into sm_hzlock(lockcode,status,warehousecode) values ('00','N'," + w + "),('01','N'," + w + "),('06','N'," + w + "),('07','N'," + w + "),('zq','N'," + w + "),('bq','N'," + w + ");"
                + "insert into sm_strategyinfo(warehousecode,strategycode,strategytype) select " + w + ",code,val from (values ('002','1'),('005','0'),('007','0'),('011','0'),('012','0'),('020','0'),('023','0'),('025','1'),('034','0'),('060','0'),('094','0'),('095','0')) s(code,val);"
                + "insert into bd_billtype_b(billtype,billid,ordertype,auditflag,isflag,ctrflag) values ('S'," + w + ",'XS','Y','Y','N');"
                + "insert into bd_group(warehousecode,groupcode,platcode) values (" + w + ",'" + wh + "G','" + wh + "P');"
                + "insert into bd_grouptocust(warehousecode,groupcode,custcode) values (" + w + ",'" + wh + "G','" + wh + "C');"
                + "insert into bd_groupweek(warehousecode,groupcode,daynum) values (" + w + ",'" + wh + "G','1');"
                + "insert into bd_inventoryinfo(invcode,invname,unitcode,package) values ('" + wh + "I','商品','EA',10);"
                + "insert into bd_inventory_property(warehousecode,invcode,ctrstatus) values (" + w + ",'" + wh + "I','N');"
                + "insert into bd_erpstoretoarea(warehousecode,erp_corp,erp_warehouseid,areacode) values (" + w + ",'" + wh + "O','E1','" + wh + "A');"
                + "insert into bd_areainfo(warehousecode,areacode,areatypecode,downorder) values (" + w + ",'" + wh + "A','0','1');"
                + "insert into bd_storageinfo(warehousecode,storagecode,areacode,ispiece,picktype,freezestatus) values (" + w + ",'" + wh + "-A-001-001-1','" + wh + "A','0','0','0'),(" + w + ",'" + wh + "-A-002-001-1','" + wh + "A','1','0','0');"
                + "insert into wh_stock(warehousecode,ownercode,storagecode,invcode,num,tasknum,producenum,erp_warehouseid,freezestatus) values (" + w + ",'" + wh + "O','" + wh + "-A-001-001-1','" + wh + "I',20,0,'1','E1','0'),(" + w + ",'" + wh + "O','" + wh + "-A-002-001-1','" + wh + "I'," + loose + ",0,'1','E1','0')");
        }

        static void Order(string wh, string order, string hstatus)
        {
            // One header with outtype 1, customer {wh}C and platform {wh}P, and one line for 25 of
            // {wh}I; hstatus is passed in.
            Service.Sql("insert into so_order_h(warehousecode,ordercode,custcode,billtype,ustatus,hstatus,mtype,outtype,platcode,isurgent,ownercode) values ('"
                + wh + "','" + order + "','" + wh + "C','" + wh + "','1','" + hstatus + "','1','1','" + wh + "P','N','" + wh + "O');"
                + "insert into so_order_b(ordercode,invcode,invname,ordernum,erp_corp,erp_warehouseid,clflag) values ('" + order + "','" + wh + "I','商品',25,'" + wh + "O','E1','Y')");
        }

        static string[] Tasks(string table, string wh)
        {
            // Sorting by storage code, then by tasknum descending, gives a stable order for
            // comparing arrays.
            return Service.Sql("select storagecode+'|'+cast(tasknum as nvarchar(20))+'|'+taskstatus from " + table + " where warehousecode='" + wh + "' order by storagecode, tasknum desc").ToArray();
        }

        [Fact]
        public void AnalysisAndSummaryPickWholeCasesFromThePalletAndTheRestLoose()
        {
            Warehouse("6A", 3);
            Order("6A", "6A-SO1", "N");
            // Analysis puts the order into so_orderpool_h with its own code as hdcode and the
            // seeded group and platform, and marks the order ustatus H.
            Assert.Equal(new[] { "0", "汇总成功" }, Service.Call("Hz_Analysis", "warehouseCode", "6A", "operatorCode", "U1", "DBNo", "0"));
            Assert.Equal(new[] { "0|1|6AG|6AP" }, Service.Sql("select ustatus+'|'+outtype+'|'+groupcode+'|'+platcode from so_orderpool_h where hdcode='6A-SO1'"));
            Assert.Equal(new[] { "H|6A-SO1" }, Service.Sql("select ustatus+'|'+hdcode from so_order_h where ordercode='6A-SO1'"));

            // The first summary is refused because the bill type does not allow shipping with a
            // difference, and no task is written.
            Assert.Equal(new[] { "1", "[{\"ErrType\":\"6A-SO1\",\"ErrMsg\":\"单据类型6A不允许差异出库,库存不足不能汇总\"}]" },
                Service.Call("Hz_CreatePickTask", "warehouseCode", "6A", "operatorCode", "U1", "DBNo", "0"));
            Assert.Empty(Tasks("wh_pick", "6A"));
            Service.Sql("update bd_billtype_b set isfhcy='Y' where billid='6A'");
            // With isfhcy 'Y' the summary returns "A". It takes 20 from the pallet (two cases of
            // 10) and 3 loose, reserves both in wh_stock.tasknum, and records 25 - 23 = 2 short
            // under 6A-SO1; the tasks carry pick code 6A-SO1-1.
            Assert.Equal(new[] { "A", "[{\"ErrType\":\"6A-SO1\",\"ErrMsg\":\"该订单有部分商品因库存不足未全部汇总\"}]" },
                Service.Call("Hz_CreatePickTask", "warehouseCode", "6A", "operatorCode", "U1", "DBNo", "0"));
            Assert.Equal(new[] { "6A-A-001-001-1|20.0000|m", "6A-A-002-001-1|3.0000|m" }, Tasks("wh_pick", "6A"));
            Assert.Equal(new[] { "6A-SO1-1" }, Service.Sql("select distinct pickcode from wh_pick where warehousecode='6A'"));
            Assert.Equal(new[] { "20.0000", "3.0000" }, Service.Sql("select tasknum from wh_stock where warehousecode='6A' order by storagecode"));
            Assert.Equal(new[] { "6A-SO1|2.0000" }, Service.Sql("select pickcode+'|'+cast(shortnum as nvarchar(20)) from wh_pick_short where warehousecode='6A'"));

            // Adding 10 to the loose location lets the rerun take the missing 2 as a new task with
            // status P. Afterwards shortnum is 0 and hzstatus is 5.
            Service.Sql("update wh_stock set num=num+10 where storagecode='6A-A-002-001-1'");
            Assert.Equal("0", Service.Call("Create_PickTask_Short", "p_warehousecode", "6A", "p_pickCode", "6A-SO1", "DBNo", "0", "Language", "zh_cn")[0]);
            Assert.Equal(new[] { "6A-A-001-001-1|20.0000|m", "6A-A-002-001-1|3.0000|m", "6A-A-002-001-1|2.0000|P" }, Tasks("wh_pick", "6A"));
            Assert.Equal(new[] { "0.0000|5" }, Service.Sql("select cast(shortnum as nvarchar(20))+'|'+hzstatus from wh_pick_short where warehousecode='6A'"));

            // After Hz_StartPickTask, locks 00, 01 and 06 read 'N' again.
            Assert.Equal("0", Service.Call("Hz_StartPickTask", "warehouseCode", "6A", "operatorCode", "U1", "DBNo", "0")[0]);
            Assert.Equal(new[] { "N", "N", "N" }, Service.Sql("select status from sm_hzlock where warehousecode='6A' and lockcode in ('00','01','06')"));
        }

        [Fact]
        public void SummariesRefuseWithoutTheirLockWhileRunningAndWithoutAStrategy()
        {
            // A warehouse with no sm_hzlock rows is refused with "1".
            Assert.Equal(new[] { "1", "缺少订单分析的汇总控制状态sm_hzlock,请检查" }, Service.Call("Hz_Analysis", "warehouseCode", "6X", "operatorCode", "U1", "DBNo", "0"));

            // With lock 01 at 'Y', pick summary answers "-1". Analysis, under lock 00, goes on and
            // stops at the missing strategy 005. Both locks then read as they were set, and the
            // last line clears them.
            Service.Sql("insert into sm_hzlock(lockcode,status,warehousecode) values ('00','N','6B'),('01','Y','6B')");
            Assert.Equal(new[] { "-1", "后台正在汇总,请稍后再试" }, Service.Call("Hz_CreatePickTask", "warehouseCode", "6B", "operatorCode", "U1", "DBNo", "0"));
            Assert.Equal(new[] { "1", "未设定策略005,请检查" }, Service.Call("Hz_Analysis", "warehouseCode", "6B", "operatorCode", "U1", "DBNo", "0"));
            Assert.Equal(new[] { "N", "Y" }, Service.Sql("select status from sm_hzlock where warehousecode='6B' order by lockcode"));
            Service.Sql("update sm_hzlock set status='N' where warehousecode='6B'");
        }

        [Fact]
        public void ItemSummaryRecordsStockShortOfTheOrder()
        {
            Warehouse("6C", 3);
            Order("6C", "6C-SO1", "N");
            // Create_PickTask, given only warehouse and owner, summarises an order that was never
            // analysed. It produces the same 20 + 3 tasks and records 2 short with customer group
            // 6CG.
            Assert.Equal(new[] { "0", "汇总成功" }, Service.Call("Create_PickTask", "p_warehousecode", "6C", "p_ownercode", "6CO", "p_custcode", "", "p_groupcode", "",
                "p_ordercode", "", "p_orderdate", "", "p_prearrivaldate", "", "p_billtype", "", "p_weekday", "", "p_isurgent", "", "p_sqlwhere", "",
                "p_strtype", "", "p_strinfo", "", "p_hztype", "", "p_rehztype", "", "DBNo", "0", "Language", "zh_cn"));
            Assert.Equal(new[] { "6C-A-001-001-1|20.0000|m", "6C-A-002-001-1|3.0000|m" }, Tasks("wh_pick", "6C"));
            Assert.Equal(new[] { "6C-SO1|2.0000|6CG" }, Service.Sql("select pickcode+'|'+cast(shortnum as nvarchar(20))+'|'+custgroupcode from wh_pick_short where warehousecode='6C'"));

        }

        [Fact]
        public void SeedingOrdersAnalysedIntoOnePoolUpToTheSowingPlaces()
        {
            Warehouse("6F", 3);
            Order("6F", "6F-SO1", "N");
            Order("6F", "6F-SO2", "N");
            // outtype 2 makes both orders seeding orders. With no bd_bzwarenum row, analysis
            // refuses with "没有补零库位"; with num 1, the pool holds one line of 25 and the two orders
            // end with ustatus '-' and 'H'.
            Service.Sql("update so_order_h set outtype='2' where warehousecode='6F'");
            Assert.Equal(new[] { "1", "没有补零库位" }, Service.Call("Hz_Analysis", "warehouseCode", "6F", "operatorCode", "U1", "DBNo", "0"));

            Service.Sql("insert into bd_bzwarenum(warehousecode,num) values ('6F',1)");
            Assert.Equal("0", Service.Call("Hz_Analysis", "warehouseCode", "6F", "operatorCode", "U1", "DBNo", "0")[0]);
            Assert.Equal(new[] { "0|2|25.0000" }, Service.Sql("select a.ustatus+'|'+a.outtype+'|'+cast(b.ordernum as nvarchar(20)) from so_orderpoolbz_h a, so_orderpoolbz_b b where a.hdcode=b.hdcode and a.warehousecode='6F'"));
            Assert.Equal(new[] { "-", "H" }, Service.Sql("select ustatus from so_order_h where warehousecode='6F' order by ustatus"));
        }

        [Fact]
        public void SeedingSummaryAndItsShortageRerun()
        {
            Warehouse("6D", 3);
            // The pool is seeded directly. p_strtype 2 with the pool code in p_strinfo summarises
            // it into wh_pickbz_h with the same split, and the pool becomes H with shortnum 2.
            Service.Sql("insert into so_orderpoolbz_h(warehousecode,hdcode,ustatus,outtype,mtype,gather_waveno) values ('6D','6D-HD1','0','2','2','6D-W1');"
                + "insert into so_orderpoolbz_b(hdcode,invcode,ordernum,clflag,erp_corp,erp_warehouseid) values ('6D-HD1','6DI',25,'Y','6DO','E1')");
            Assert.Equal(new[] { "0", "汇总成功" }, Service.Call("Create_PickTaskall", "p_warehousecode", "6D", "p_ownercode", "", "p_custcode", "", "p_groupcode", "",
                "p_ordercode", "", "p_orderdate", "", "p_prearrivaldate", "", "p_billtype", "", "p_weekday", "", "p_isurgent", "", "p_sqlwhere", "",
                "p_strtype", "2", "p_strinfo", "6D-HD1", "p_hztype", "", "p_rehztype", "", "DBNo", "0", "Language", "zh_cn", "UserID", "U1"));
            Assert.Equal(new[] { "6D-A-001-001-1|20.0000|m", "6D-A-002-001-1|3.0000|m" }, Tasks("wh_pickbz_h", "6D"));
            Assert.Equal(new[] { "H|2.0000" }, Service.Sql("select a.ustatus+'|'+cast(b.shortnum as nvarchar(20)) from so_orderpoolbz_h a, so_orderpoolbz_b b where a.hdcode=b.hdcode and a.hdcode='6D-HD1'"));

            Service.Sql("update wh_stock set num=num+10 where storagecode='6D-A-002-001-1'");
            // The BZ rerun adds the missing 2 loose with status m, where the order rerun used P,
            // and sets wh_pickbz_short to shortnum 0 and hzstatus 5.
            Assert.Equal(new[] { "0", "汇总成功" }, Service.Call("Create_PickTaskBZ_Short", "p_warehousecode", "6D", "p_pickCode", "6D-HD1", "DBNo", "0", "Language", "zh_cn"));
            Assert.Equal(new[] { "6D-A-001-001-1|20.0000|m", "6D-A-002-001-1|3.0000|m", "6D-A-002-001-1|2.0000|m" }, Tasks("wh_pickbz_h", "6D"));
            Assert.Equal(new[] { "0.0000|5" }, Service.Sql("select cast(shortnum as nvarchar(20))+'|'+hzstatus from wh_pickbz_short where warehousecode='6D'"));
        }

        [Fact]
        public void SeedingShortOfStockWaitsForGoodsAwaitingPutaway()
        {
            Warehouse("6E", 3);
            // Thirty of the goods wait in wh_instock with status 0. The summary leaves the pool at
            // ustatus 0 with bhstatus N and sjflag Y, writes no task and reserves no stock.
            Service.Sql("insert into wh_instock(warehousecode,invcode,num,erp_warehouseid,status) values ('6E','6EI',30,'E1','0');"
                + "insert into so_orderpoolbz_h(warehousecode,hdcode,ustatus,outtype,mtype) values ('6E','6E-HD1','0','2','2');"
                + "insert into so_orderpoolbz_b(hdcode,invcode,ordernum,clflag,erp_corp,erp_warehouseid) values ('6E-HD1','6EI',25,'Y','6EO','E1')");
            Assert.Equal("0", Service.Call("Create_PickTaskall", "p_warehousecode", "6E", "p_ownercode", "", "p_custcode", "", "p_groupcode", "",
                "p_ordercode", "", "p_orderdate", "", "p_prearrivaldate", "", "p_billtype", "", "p_weekday", "", "p_isurgent", "", "p_sqlwhere", "",
                "p_strtype", "2", "p_strinfo", "6E-HD1", "p_hztype", "", "p_rehztype", "", "DBNo", "0", "Language", "zh_cn", "UserID", "U1")[0]);
            Assert.Equal(new[] { "0|N|Y" }, Service.Sql("select ustatus+'|'+bhstatus+'|'+sjflag from so_orderpoolbz_h where hdcode='6E-HD1'"));
            Assert.Empty(Tasks("wh_pickbz_h", "6E"));
            Assert.Equal(new[] { "0.0000" }, Service.Sql("select sum(tasknum) from wh_stock where warehousecode='6E'"));
        }

        [Fact]
        public void TimingSummariesRunTheConfiguredMethodAndLogIt()
        {
            // The timed runner first needs a sys_language row with isflag 'Y'.
            Assert.Equal(new[] { "-1", "系统未设置可用语言" }, Service.Call("TimingSummary_OneByOne", "WarehouseCode", "01"));
            // The Sys_HzConfig row names GetGroupNo as the method to run, with ButtonParm "01" and
            // the text 取移库组号.
            Service.Sql("insert into sys_language(lanauageID,isflag) values ('zh_cn','Y');"
                + "insert into bd_ownerinfo(ownercode) values ('6O');"
                + "insert into Sys_HzConfig(TempletID,ButtonFunc,ButtonParm,ButtonText,isshow) values ('GetGroupNo','GetGroupNo','\"01\"','取移库组号','1')");
            // GetGroupNo answers with a followed by eight digits. The log assertion expects the
            // timed run to finish with this same value, in one start row and one finish row.
            string next = Service.Call("GetGroupNo", "DBNo", "0")[1];
            Assert.Matches("^a[0-9]{8}$", next);

            Service.Call("TimingSummary_OneByOne", "WarehouseCode", "01");
            // The single-language run answers "0" with a message ending in _01汇总完成.
            string[] single = Service.Call("TimingSummary_OneByOne_SingleLanguage", "WarehouseCode", "01");
            Assert.Equal("0", single[0]);
            Assert.EndsWith("_01汇总完成", single[1]);
            Assert.Equal(new[] { "0|开始执行|取移库组号", "0|执行完毕:" + next + "|取移库组号" },
                Service.Sql("select ErrorNo+'|'+ErrorMsg+'|'+ButtonText from wh_TimmingSummary_Log where WarehouseCode='01' order by ID"));
        }
    }
}
