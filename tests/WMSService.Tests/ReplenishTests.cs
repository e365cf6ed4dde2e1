/*
 * Tests the replenishment calls Create_Replenish_Time, Create_BHTask and Create_Replenish_order.
 * Each test uses its own warehouse, seeded by Warehouse and optionally PickStock. Every other code
 * is derived from the warehouse code (owner {wh}O, item {wh}I, locations {wh}-R1 and {wh}-P1), so
 * the tests don't share rows. Each test checks the returned array and then what the call leaves
 * behind: demand rows in wh_replenish_incode, tasks in wh_task_movegoods, reserved tasknum on
 * stock, and the lock rows.
 */
using Xunit;

namespace WMSService.Tests
{
    /// <summary>
    /// Replenishment: demands for goods whose pick-location stock is below the minimum, turned into
    /// move tasks from storage locations (replenishstatus 1) to pick locations (replenishstatus 2).
    /// </summary>
    public class ReplenishTests
    {
        // A warehouse with its lock rows and strategies, item I (package 10, minimum 5 packages, maximum 3),
        // storage location -R1 holding 100 pieces and empty pick location -P1.
        static void Warehouse(string wh, string erp)
        {
            // Lock rows 07 and 06 start at status N. The item's ERP warehouse maps to area P. R1
            // sits in area R with replenishstatus 1, and P1 in area P with replenishstatus 2 and
            // ispiece 1.
            Service.Sql(
                "insert into sm_hzlock(lockcode,lockname,status,warehousecode) values ('07','定时补货','N','" + wh + "'),('06','补货','N','" + wh + "');" +
                "insert into sm_strategyinfo(warehousecode,ownercode,strategycode,strategytype) values ('" + wh + "','','007','0'),('" + wh + "','','011','0'),('" + wh + "','','100','0');" +
                "insert into bd_ownerinfo(ownercode,ownername,bd_status) values ('" + wh + "O','货主" + wh + "','N');" +
                "insert into bd_inventoryinfo(invcode,invname,package) values ('" + wh + "I','商品" + wh + "',10);" +
                "insert into bd_inventory_property(warehousecode,invcode,ownercode,minnum,maxnum,abcdefinition,storagetype_cc,ctrstatus,ctrdate) values ('" + wh + "','" + wh + "I','" + wh + "O',5,3,'A','1','N','N');" +
                "insert into bd_erpstoretoarea(warehousecode,erp_corp,erp_warehouseid,erp_warehousename,areacode) values ('" + wh + "','" + wh + "O','" + erp + "','ERP仓','P');" +
                "insert into bd_storageinfo(warehousecode,storagecode,areacode,ownercode,replenishstatus,freezestatus,ispiece,picktype,areatypecode,bindtype,abcdefinition,storagetype_cc) values " +
                "('" + wh + "','" + wh + "-R1','R','" + wh + "O','1','0','0','0','0','N','0','1'),('" + wh + "','" + wh + "-P1','P','" + wh + "O','2','0','1','0','0','N','0','1');" +
                "insert into wh_stock(warehousecode,ownercode,erp_warehouseid,areacode,storagecode,invcode,num,tasknum,freezestatus) values ('" + wh + "','" + wh + "O','" + erp + "','R','" + wh + "-R1','" + wh + "I',100,0,'0');");
        }

        // Pick-location stock of the item, in pieces.
        static void PickStock(string wh, string erp, int num)
        {
            // Adds a second pick location, -P2, holding num pieces, so P1 stays empty and remains
            // the replenishment target.
            Service.Sql("insert into bd_storageinfo(warehousecode,storagecode,areacode,ownercode,replenishstatus,freezestatus,ispiece,picktype,areatypecode,bindtype,abcdefinition,storagetype_cc) values ('" + wh + "','" + wh + "-P2','P','" + wh + "O','2','0','1','0','0','N','0','1');" +
                "insert into wh_stock(warehousecode,ownercode,erp_warehouseid,areacode,storagecode,invcode,num,tasknum,freezestatus) values ('" + wh + "','" + wh + "O','" + erp + "','P','" + wh + "-P2','" + wh + "I'," + num + ",0,'0')");
        }

        [Fact]
        public void ReplenishTime_MovesStockToAnEmptyPickLocationWhenBelowTheMinimum()
        {
            Warehouse("W24", "");
            PickStock("W24", "", 20); // 2 packages < minimum 5

            string[] r = Service.Call("Create_Replenish_Time", "warehouseCode", "W24", "ownerCode", "", "DBNo", "0", "Language", "zh_cn");

            Assert.Equal(new[] { "0", "汇总成功" }, r);
            // maximum 3 packages of 10 = 30 pieces from W24-R1 into the empty pick location W24-P1
            Assert.Equal(new[] { "W24-R1|W24-P1|30" }, Service.Sql("select ystoragecode+'|'+nstoragecode+'|'+cast(cast(tasknum as int) as varchar) from wh_task_movegoods where warehousecode='W24'").ToArray());
            // The 30 pieces are reserved as tasknum on the source location's stock.
            Assert.Equal("30", Service.Sql("select cast(tasknum as int) from wh_stock where storagecode='W24-R1'")[0]);
            // The demand row is marked 1 once its task is created.
            Assert.Equal("1", Service.Sql("select status from wh_replenish_incode where warehousecode='W24'")[0]);
            // Both lock rows are back to N after the run.
            Assert.Equal(new[] { "N", "N" }, Service.Sql("select status from sm_hzlock where warehousecode='W24'").ToArray());
        }

        [Fact]
        public void ReplenishTime_LeavesGoodsAtOrAboveTheMinimumAlone()
        {
            Warehouse("W2A", "");
            PickStock("W2A", "", 50); // 5 packages, not below minimum 5

            Assert.Equal("0", Service.Call("Create_Replenish_Time", "warehouseCode", "W2A", "ownerCode", "", "DBNo", "0", "Language", "zh_cn")[0]);
            // Neither a demand nor a task is created.
            Assert.Empty(Service.Sql("select id from wh_replenish_incode where warehousecode='W2A'"));
            Assert.Empty(Service.Sql("select id from wh_task_movegoods where warehousecode='W2A'"));
        }

        [Fact]
        public void CreateBHTask_StagesTheDemandAndCreatesTheTask()
        {
            Warehouse("W2B", "E2B");

            // For a single item, one call both stages the demand and turns it into a task, and the
            // task carries the ERP warehouse given.
            string[] r = Service.Call("Create_BHTask", "warehousecode", "W2B", "ownercode", "W2BO", "erp_warehouseid", "E2B", "areacode", "",
                "invcode", "W2BI", "groupcnt", "1", "ctrtype", "0", "rate", "0", "IsStart", "N", "userID", "u24", "DBNo", "0");

            Assert.Equal(new[] { "0", "操作成功" }, r);
            Assert.Equal(new[] { "W2B-R1|W2B-P1|30|E2B" }, Service.Sql("select ystoragecode+'|'+nstoragecode+'|'+cast(cast(tasknum as int) as varchar)+'|'+n_erp_warehouseid from wh_task_movegoods where warehousecode='W2B'").ToArray());
            Assert.Equal("1", Service.Sql("select bhtype from wh_task_movegoods where warehousecode='W2B'")[0]);

            // the open task now blocks the same goods
            r = Service.Call("Create_BHTask", "warehousecode", "W2B", "ownercode", "W2BO", "erp_warehouseid", "E2B", "areacode", "",
                "invcode", "W2BI", "groupcnt", "1", "ctrtype", "0", "rate", "0", "IsStart", "N", "userID", "u24", "DBNo", "0");
            // The same goods again are refused with code 1 while the first task is open.
            Assert.Equal("1", r[0]);
            Assert.Contains("存在未完成的移库或补货任务", r[1]);
        }

        [Fact]
        public void CreateBHTask_FillsALocationBoundToTheItemsCategory()
        {
            Warehouse("W2E", "E2E");
            // The item's smallcategory C0101 lies under category C01, to which P3 is bound with
            // bindtype 2. The wh_instock row is for another item, W2EJ.
            Service.Sql("update bd_inventoryinfo set smallcategory='C0101' where invcode='W2EI';" +
                "insert into bd_storageinfo(warehousecode,storagecode,areacode,ownercode,replenishstatus,freezestatus,ispiece,picktype,areatypecode,bindtype,bindcode,abcdefinition,storagetype_cc) values ('W2E','W2E-P3','P','W2EO','2','0','1','0','0','2','C01','0','1');" +
                "insert into wh_instock(warehousecode,invcode,num,status) values ('W2E','W2EJ',1,'0')"); // an inbound not yet given a location

            string[] r = Service.Call("Create_BHTask", "warehousecode", "W2E", "ownercode", "W2EO", "erp_warehouseid", "E2E", "areacode", "",
                "invcode", "W2EI", "groupcnt", "1", "ctrtype", "0", "rate", "0", "IsStart", "N", "userID", "u24", "DBNo", "0");

            Assert.Equal(new[] { "0", "操作成功" }, r);
            // the location bound to category C01 comes before the owner's unbound W2E-P1
            Assert.Equal(new[] { "W2E-R1|W2E-P3" }, Service.Sql("select ystoragecode+'|'+nstoragecode from wh_task_movegoods where warehousecode='W2E'").ToArray());
        }

        [Fact]
        public void CreateBHTask_ForEveryOwnerStagesEachDemandOnceUnderItsMappingsArea()
        {
            Warehouse("W2F", "E2F");
            Service.Sql("update sm_hzlock set status='Y' where warehousecode='W2F' and lockcode='06'"); // a summary runs: demands stay pending

            // Called twice with every filter empty. Both calls return 1 because lock 06 is held,
            // yet the demand is staged only once. Its owner, ERP warehouse and area are taken from
            // the bd_erpstoretoarea mapping, and its status is 0.
            for (int i = 0; i < 2; i++)
                Assert.Equal("1", Service.Call("Create_BHTask", "warehousecode", "W2F", "ownercode", "", "erp_warehouseid", "", "areacode", "",
                    "invcode", "", "groupcnt", "1", "ctrtype", "0", "rate", "0", "IsStart", "N", "userID", "u24", "DBNo", "0")[0]);
            Assert.Equal(new[] { "W2FO|E2F|P|0" }, Service.Sql("select ownercode+'|'+erp_warehouseid+'|'+areacode+'|'+status from wh_replenish_incode where warehousecode='W2F'").ToArray());
        }

        [Fact]
        public void CreateBHTask_ForAnAreaIsNotBlockedByATaskIntoAnotherArea()
        {
            Warehouse("W2D", "E2D");
            // The source stock is moved into area P, and an open task for the same item is added
            // into area Q. A request for area P is not blocked by that task.
            Service.Sql("update wh_stock set areacode='P' where storagecode='W2D-R1';" +
                "insert into wh_task_movegoods(warehousecode,ownercode,invcode,nareacode,nstoragecode,n_erp_warehouseid,tasknum,status) values ('W2D','W2DO','W2DI','Q','W2D-Q1','E2D',1,'0')");

            string[] r = Service.Call("Create_BHTask", "warehousecode", "W2D", "ownercode", "W2DO", "erp_warehouseid", "E2D", "areacode", "P",
                "invcode", "W2DI", "groupcnt", "1", "ctrtype", "0", "rate", "0", "IsStart", "N", "userID", "u24", "DBNo", "0");

            Assert.Equal(new[] { "0", "操作成功" }, r);
            Assert.Equal("W2D-P1", Service.Sql("select nstoragecode from wh_task_movegoods where warehousecode='W2D' and nareacode='P'")[0]);
        }

        [Fact]
        public void CreateBHTask_WithoutStockSaysSo()
        {
            // NO-SUCH-ITEM has no stock anywhere, so the reply doesn't depend on whether another
            // test has already seeded W2B.
            string[] r = Service.Call("Create_BHTask", "warehousecode", "W2B", "ownercode", "W2BO", "erp_warehouseid", "", "areacode", "",
                "invcode", "NO-SUCH-ITEM", "groupcnt", "1", "ctrtype", "0", "rate", "0", "IsStart", "N", "userID", "u24", "DBNo", "0");
            Assert.Equal("1", r[0]);
            Assert.Contains("没有可用与补货的库存", r[1]);
        }

        [Fact]
        public void ReplenishOrder_ReportsDemandsItCannotServeAndChecksItsInput()
        {
            Warehouse("W2C", "E2C");
            // The only stock is frozen, and a pending demand (status 0) is inserted by hand. The
            // order finds nothing to serve it with and answers X with a message, not 1.
            Service.Sql("update wh_stock set freezestatus='1' where storagecode='W2C-R1';" +
                "insert into wh_replenish_incode(warehousecode,ownercode,invcode,producenum,storagecode,hztime,status,leftnum,erp_warehouseid,areacode) values ('W2C','W2CO','W2CI','','',getdate(),'0',0,'E2C','')");

            string[] r = Service.Call("Create_Replenish_order", "p_warehousecode", "W2C", "ownercode", "", "DBNo", "0", "Language", "zh_cn");

            Assert.Equal("X", r[0]);
            Assert.Contains("没有满足补货条件的库存", r[1]);
            // An empty p_warehousecode is refused.
            Assert.Equal(new[] { "1", "仓库号不能为空" }, Service.Call("Create_Replenish_order", "p_warehousecode", "", "ownercode", "", "DBNo", "0", "Language", "zh_cn"));
            // W2Z has no lock rows, so the timed call is refused for lacking lock 07.
            Assert.Equal(new[] { "1", "缺少补货任务汇总的控制状态sm_hzlock--07,请检查" }, Service.Call("Create_Replenish_time", "p_warehousecode", "W2Z", "ownercode", "", "DBNo", "0", "Language", "zh_cn"));
        }
    }
}
