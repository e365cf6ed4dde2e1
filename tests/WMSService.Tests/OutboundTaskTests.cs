/*
 * Tests the outbound procedures: starting pick tasks, rolling a summary back, marking paper tasks,
 * collecting picked quantities, billing the outbound and turning review shortfalls into
 * differences. Rows are seeded through Sql, Strategy, Lock, Pick and the setup helpers built on
 * them. Each procedure is then run through Service.Call and its effects are read with Service.Sql
 * or Num. The tests expect a procedure to refuse with status 1 when its lock row or strategy is
 * absent, and Start_PickTask to answer 2 when its lock is Y. The wave tests rely on the bins Area
 * seeds, whose codes encode an aisle and a bin position.
 */
using System.Linq;
using Xunit;

namespace WMSService.Tests
{
    /// <summary>
    /// Pick tasks as the wave summary leaves them (taskstatus m), then start, rollback,
    /// collection, outbound bill and differences. Each test has its own warehouse code.
    /// </summary>
    public class OutboundTaskTests
    {
        /// <summary>
        /// Sends each statement as its own Service.Sql call, in the given order, so a later
        /// statement can rely on rows an earlier one inserted.
        /// </summary>
        static void Sql(params string[] statements)
        {
            foreach (string s in statements)
            {
                Service.Sql(s);
            }
        }

        /// <summary>
        /// Expects the query to return exactly one row and parses it as decimal. Single throws on
        /// zero or several rows, so a count or quantity that is absent fails the test rather than
        /// reading as zero.
        /// </summary>
        static decimal Num(string sql)
        {
            return decimal.Parse(Service.Sql(sql).Single());
        }

        /// <summary>
        /// Takes code/type pairs, so codeValues must have an even length. For ("012","0","020","0")
        /// it inserts strategies 012 and 020, both of type 0, with an empty owner code. An odd
        /// count throws IndexOutOfRangeException when it reaches the unpaired last code.
        /// </summary>
        static void Strategy(string wh, params string[] codeValues)
        {
            for (int i = 0; i < codeValues.Length; i += 2)
            {
                Sql("insert into sm_strategyinfo(warehousecode,ownercode,strategycode,strategytype) values('" + wh + "','','" + codeValues[i] + "','" + codeValues[i + 1] + "')");
            }
        }

        /// <summary>
        /// Inserts a lock row with an empty name. N, the default, is the status the tests expect
        /// procedures to find and to leave behind. Y makes Start_PickTask answer status 2.
        /// </summary>
        static void Lock(string wh, string code, string status = "N")
        {
            Sql("insert into SM_HZLOCK(lockcode,lockname,status,warehousecode) values('" + code + "','','" + status + "','" + wh + "')");
        }

        /// <summary>
        /// Inserts one wh_pick task with yordercode equal to pickcode, owner O7, tool T1 and clflag
        /// N. extraCols and extraVals are appended verbatim. Each must therefore start with a comma
        /// and list the same number of items in the same order, as in ",outtype" with ",'1'". The
        /// decimals are concatenated into the SQL text.
        /// </summary>
        static void Pick(string wh, string pickcode, string storagecode, string inv, decimal tasknum, decimal picknum, string status, string extraCols = "", string extraVals = "")
        {
            Sql("insert into wh_pick(pickcode,yordercode,warehouseCode,ownerCode,toolcode,storagecode,invCode,tasknum,picknum,taskstatus,clflag" + extraCols
                + ") values('" + pickcode + "','" + pickcode + "','" + wh + "','O7','T1','" + storagecode + "','" + inv + "'," + tasknum + "," + picknum + ",'" + status + "','N'" + extraVals + ")");
        }

        /// <summary>
        /// Calls the named start procedure with owner O7, operator U7, strtype 2 and the pick codes
        /// in p_strinfo, with the remaining filters empty or zero. Start_PickTask and
        /// Start_PickTask_BZ both take this same parameter set.
        /// </summary>
        static string[] StartPickTask(string method, string wh, string pickcodes)
        {
            return Service.Call(method, "p_warehousecode", wh, "p_ownercode", "O7", "p_sqlwhere", "", "p_strtype", "2", "p_strinfo", pickcodes,
                "p_count", "0", "p_pno", "U7", "p_picktype", "", "p_dpstype", "", "p_maxqty", "0", "DBNo", "0", "Language", "zh_cn");
        }

        /// <summary>
        /// Seeds strategies 012, 020, 034 and 060 with type 0, area A1 with onepick N and route 0,
        /// and two bins in A1, wh-0010021 and wh-0010031. The walking-order test reads these as
        /// aisle 001 with bins 002 and 003.
        /// </summary>
        static void Area(string wh)
        {
            Strategy(wh, "012", "0", "020", "0", "034", "0", "060", "0");
            Sql("insert into BD_AREAINFO(warehousecode,areacode,onepick,pickroute) values('" + wh + "','A1','N','0')",
                "insert into BD_STORAGEINFO(warehousecode,storagecode,areacode,outtype) values('" + wh + "','" + wh + "-0010021','A1','0')",
                "insert into BD_STORAGEINFO(warehousecode,storagecode,areacode,outtype) values('" + wh + "','" + wh + "-0010031','A1','0')");
        }

        [Fact]
        public void StartPickTask_GroupsTheWaveInWalkingOrderAndNumbersEachWave()
        {
            Area("J7A");
            Lock("J7A", "01");
            // P7A1 has two lines, I1 in bin 002 and then I2 in bin 003, inserted in that order.
            // P7A2 is a separate task kept for a second call. All three start at m, the status the
            // wave summary leaves.
            Pick("J7A", "P7A1", "J7A-0010021", "I1", 5, 0, "m");
            Pick("J7A", "P7A1", "J7A-0010031", "I2", 3, 0, "m");
            Pick("J7A", "P7A2", "J7A-0010021", "I3", 2, 0, "m");

            // Starting only P7A1 gives both lines status 0, group 00000001, wave 10000000001 and
            // starter U7. Ordered by id, the first line (bin 002) gets orderno 2 and the second
            // (bin 003) gets orderno 1.
            Assert.Equal(new[] { "0", "汇总成功" }, StartPickTask("Start_PickTask", "J7A", "P7A1"));
            // aisle 001 is odd: the column is walked backwards, so bin 003 comes before bin 002
            Assert.Equal(new[] { "0|00000001|00000002|10000000001|U7", "0|00000001|00000001|10000000001|U7" },
                Service.Sql("select taskstatus+'|'+groupno+'|'+orderno+'|'+start_waveno+'|'+startman from wh_pick where pickcode='P7A1' order by id").ToArray());
            // P7A2 was not named in p_strinfo, so it stays at m.
            Assert.Equal("m", Service.Sql("select taskstatus from wh_pick where pickcode='P7A2'").Single());

            // A second start continues from the previous call, giving wave 10000000002 and group
            // 00000002 rather than starting again at 1. Lock 01 ends at N.
            Assert.Equal("0", StartPickTask("Start_PickTask", "J7A", "P7A2")[0]);
            Assert.Equal("10000000002|00000002", Service.Sql("select start_waveno+'|'+groupno from wh_pick where pickcode='P7A2'").Single());
            Assert.Equal("N", Service.Sql("select status from SM_HZLOCK where warehousecode='J7A'").Single());
        }

        [Fact]
        public void StartPickTask_RefusesWhileRunningOrWithoutStrategy()
        {
            Area("J7B");
            Lock("J7B", "01", "Y");
            Pick("J7B", "P7B1", "J7B-0010021", "I1", 5, 0, "m");
            // With lock 01 at Y the call answers status 2 and starts nothing. For J7Z, which has
            // no strategies, it answers status 1 with a message naming the warehouse. In both
            // cases P7B1 stays at m.
            Assert.Equal(new[] { "2", "后台正在汇总,请稍后再试" }, StartPickTask("Start_PickTask", "J7B", "P7B1"));
            Assert.Equal(new[] { "1", "仓库J7Z未设定策略,请检查" }, StartPickTask("Start_PickTask", "J7Z", "P7B1"));
            Assert.Equal("m", Service.Sql("select taskstatus from wh_pick where pickcode='P7B1'").Single());
            // Puts back to N the lock that this test set to Y.
            Sql("update SM_HZLOCK set status='N' where warehousecode='J7B'");
        }

        [Fact]
        public void StartPickTask_BZ_NumbersTheGroupAndTheSowingPlaces()
        {
            Area("J7C");
            Lock("J7C", "07");
            // Sowing task B7C1 has two header lines, I1 in bin 002 and I2 in bin 003, and two
            // detail lines, one for each order.
            Sql("insert into wh_pickbz_h(pickcode,warehouseCode,storagecode,invCode,tasknum,picknum,taskstatus,outtype,mtype) values('B7C1','J7C','J7C-0010021','I1',5,0,'m','1','1')",
                "insert into wh_pickbz_h(pickcode,warehouseCode,storagecode,invCode,tasknum,picknum,taskstatus,outtype,mtype) values('B7C1','J7C','J7C-0010031','I2',4,0,'m','1','1')",
                "insert into wh_pickbz_b(pickcode,ordercode,warehousecode,invcode,ordernum,outnum,clflag,orderstatus) values('B7C1','SO7C1','J7C','I1',5,0,'N','0')",
                "insert into wh_pickbz_b(pickcode,ordercode,warehousecode,invcode,ordernum,outnum,clflag,orderstatus) values('B7C1','SO7C2','J7C','I2',4,0,'N','0')");

            // Start_PickTask_BZ is gated by lock 07. Both header lines move to status 0 in group
            // 00000001 with ordernos 1 and 2. Each order gets its own sowing place: SO7C1 gets 1
            // and SO7C2 gets 2.
            Assert.Equal(new[] { "0", "汇总成功" }, StartPickTask("Start_PickTask_BZ", "J7C", "B7C1"));
            Assert.Equal(new[] { "0|00000001|00000001", "0|00000001|00000002" },
                Service.Sql("select taskstatus+'|'+groupno+'|'+orderno from wh_pickbz_h where pickcode='B7C1' order by orderno").ToArray());
            Assert.Equal(new[] { "SO7C1|1", "SO7C2|2" }, Service.Sql("select ordercode+'|'+bzwareno from wh_pickbz_b where pickcode='B7C1' order by ordercode").ToArray());
        }

        [Fact]
        public void Rollback_GivesBackTheStockAndPoolQuantitiesUnlessATaskHasStarted()
        {
            Lock("J7D", "13");
            Sql("insert into wh_stock(warehousecode,storagecode,invcode,num,tasknum) values('J7D','J7D-0010021','I1',20,8)",
                "insert into so_orderpool_h(hdcode,warehousecode,ustatus) values('P7D1','J7D','1')",
                "insert into so_orderpool_b(hdcode,orderbid,invcode,ordernum,picknum,shortnum) values('P7D1',71,'I1',10,8,2)",
                "insert into so_orderpool_b(hdcode,orderbid,invcode,ordernum,picknum,shortnum) values('P7D1',72,'I2',3,3,0)",
                "insert into so_order_h(ordercode,warehousecode,hdcode,ustatus) values('SO7D1','J7D','P7D1','H')");
            string stock = Service.Sql("select max(ID) from wh_stock where warehousecode='J7D'").Single();
            Pick("J7D", "P7D1", "J7D-0010021", "I1", 5, 0, "m", ",stockID,sordrbid", "," + stock + ",71");
            // This second task is at status 0, which the rollback treats as started.
            Pick("J7D", "P7D1", "J7D-0010021", "I1", 3, 0, "0", ",stockID,sordrbid", "," + stock + ",71");
            // The pool code travels in p_strtype, and the same argument list is reused for both
            // attempts.
            string[] call = { "p_warehousecode", "J7D", "p_strtype", "P7D1", "flag", "2", "DBNo", "0", "Language", "zh_cn", "UserID", "U7" };

            // A single started task refuses the whole rollback, and neither task is removed.
            Assert.Equal(new[] { "1", "有已启动的任务不能撤销,请刷新页面,重新操作" }, Service.Call("Hz_Rollback", call));
            Assert.Equal(2, Num("select count(*) from wh_pick where pickcode='P7D1'"));

            Sql("update wh_pick set taskstatus='m' where pickcode='P7D1'");
            Assert.Equal(new[] { "0", "汇总成功" }, Service.Call("Hz_Rollback", call));
            Assert.Equal(0, Num("select count(*) from wh_pick where pickcode='P7D1'"));
            Assert.Equal(0, Num("select tasknum from wh_stock where ID=" + stock));
            Assert.Equal(0, Num("select picknum from so_orderpool_b where orderbid=71"));
            Assert.Equal(3, Num("select picknum from so_orderpool_b where orderbid=72"));
            Assert.Equal("0", Service.Sql("select ustatus from so_orderpool_h where hdcode='P7D1'").Single());
            Assert.Equal("撤销任务汇总", Service.Sql("select OperationType from wh_operation_Order where OrderCode='SO7D1'").Single());
        }

        [Fact]
        public void DoPaper_MarksPaperTasksPickedInFull()
        {
            Lock("J7E", "13");
            // Only outtype 1 counts as a paper task. P7E2, with outtype 0, is refused with status
            // 1. P7E1 becomes P with picknum set to its tasknum of 4.
            Pick("J7E", "P7E1", "J7E-0010021", "I1", 4, 0, "m", ",outtype", ",'1'");
            Pick("J7E", "P7E2", "J7E-0010021", "I1", 4, 0, "m", ",outtype", ",'0'");

            Assert.Equal(new[] { "1", "任务状态不合理，请刷新页面，重新操作" }, Service.Call("DoPaper", "warehouseCode", "J7E", "strinfo", "P7E2", "flag", "", "DBNo", "0"));
            Assert.Equal(new[] { "0", "汇总成功" }, Service.Call("DoPaper", "warehouseCode", "J7E", "strinfo", "P7E1", "flag", "", "DBNo", "0"));
            Assert.Equal("P|4.0000", Service.Sql("select taskstatus+'|'+cast(picknum as varchar(20)) from wh_pick where pickcode='P7E1'").Single());
        }

        /// <summary>
        /// Runs HZ_CollectPickTask for the warehouse; CollectSetup seeds the lock 02 it checks.
        /// </summary>
        static string[] Collect(string wh)
        {
            return Service.Call("HZ_CollectPickTask", "p_warehousecode", wh, "DBNo", "0", "Language", "zh_cn");
        }

        /// <summary>
        /// Seeds strategies 015 (type 0) and 070 (type 1), lock 02, and bill type bill with the
        /// given fhflag. It adds an order whose hdcode equals its own code and one line priced 2.5
        /// with ordernum ordered and nothing out. It then adds a status 3 task with picknum picked,
        /// linked to that line through orderbID = bid, with produce number L1 and picker PK7.
        /// fhflag Y routes the task through review instead of collecting it at once.
        /// </summary>
        static void CollectSetup(string wh, string bill, string fhflag, string order, int bid, decimal ordernum, decimal picknum)
        {
            Strategy(wh, "015", "0", "070", "1");
            Lock(wh, "02");
            Sql("insert into bd_billtype_b(billid,billtype,fhflag) values('" + bill + "','S','" + fhflag + "')",
                "insert into so_order_h(ordercode,warehousecode,hdcode,ustatus) values('" + order + "','" + wh + "','" + order + "','H')",
                "insert into so_order_b(ordercode,invcode,invname,unitcode,rprice,ordernum,outnum,hdcodeb_ID,erp_corp) values('" + order + "','I1','Inv1','EA',2.5," + ordernum + ",0," + bid + ",'C7')");
            Pick(wh, order, wh + "-0010021", "I1", ordernum, picknum, "3", ",billtype,orderbID,fhtaskstatus,producenum,pickman", ",'" + bill + "'," + bid + ",'N','L1','PK7'");
        }

        [Fact]
        public void Collect_WritesPickedQuantitiesBackToTheOrder()
        {
            // With fhflag N the 7 picked units of 10 are collected at once. The task reaches
            // status 5 with fhnum 7 and the order line's outnum becomes 7. A preprocess line is
            // written with realnum 7, amount 7 × 2.5 = 17.50 and produce number L1.
            CollectSetup("J7F", "BF7", "N", "SO7F", 75, 10, 7);
            Assert.Equal(new[] { "0", "汇总成功" }, Collect("J7F"));
            Assert.Equal("5|7.0000", Service.Sql("select taskstatus+'|'+cast(fhnum as varchar(20)) from wh_pick where pickcode='SO7F'").Single());
            Assert.Equal(7, Num("select outnum from so_order_b where ordercode='SO7F'"));
            Assert.Equal("7.0000|17.50|L1", Service.Sql("select cast(realnum as varchar(20))+'|'+cast(nmoney as varchar(20))+'|'+producenum from so_order_preprocess_b where ordercode='SO7F'").Single());
        }

        [Fact]
        public void Collect_ReviewedBillsWaitForTheReviewAndMarkTheShortfall()
        {
            // With fhflag Y the first collection only opens a review task at status 1 for the 6
            // picked units, and the pick stays at 3.
            CollectSetup("J7G", "BG7", "Y", "SO7G", 76, 6, 6);
            Assert.Equal("0", Collect("J7G")[0]);
            Assert.Equal("1|6.0000", Service.Sql("select status+'|'+cast(picknum as varchar(20)) from WH_RECHECKTASK where pickcode='SO7G'").Single());
            Assert.Equal("3", Service.Sql("select taskstatus from wh_pick where pickcode='SO7G'").Single());

            // Marking the review done (status 2) with 4 checked lets the next collection finish
            // the pick at 5 with fhnum 4. The 2-unit shortfall is flagged by cyflag Y, the review
            // closes at 3 and outnum becomes 4.
            Sql("update WH_RECHECKTASK set status='2',fhnum=4 where pickcode='SO7G'");
            Assert.Equal("0", Collect("J7G")[0]);
            Assert.Equal("5|4.0000|Y", Service.Sql("select taskstatus+'|'+cast(fhnum as varchar(20))+'|'+cyflag from wh_pick where pickcode='SO7G'").Single());
            Assert.Equal("3", Service.Sql("select status from WH_RECHECKTASK where pickcode='SO7G'").Single());
            Assert.Equal(4, Num("select outnum from so_order_b where ordercode='SO7G'"));
        }

        [Fact]
        public void Collect_BZ_ClosesEmptyGroupsAndOrdersWithoutTasks()
        {
            Lock("J7H", "08");
            // B7H is a picked header line (status 3) in group G7H on pallet TP7H, with one sowing
            // detail for SO7H. The rows that follow add zeroed details in two warehouses and a
            // group that is still being picked.
            Sql("insert into wh_pickbz_h(pickcode,warehouseCode,invCode,tasknum,picknum,taskstatus,groupno,tpalletcode,hdcodeb_ID) values('B7H','J7H','I1',5,0,'3','G7H','TP7H',78)",
                "insert into bd_palletinfo(warehousecode,palletcode,usestatus) values('J7H','TP7H','1')",
                "insert into so_order_h(ordercode,warehousecode,ustatus) values('SO7H','J7H','H')",
                "insert into wh_pickbz_b(pickcode,ordercode,warehousecode,invcode,ordernum,outnum,clflag,orderstatus,outtype,hdcodeb_id) values('B7H','SO7H','J7H','I1',5,0,'N','0','2',79)");
            // zeroed sowing details: only J7H's are closed, and J7P's order and task codes do not hold them back
            Sql("insert into wh_pickbz_b(pickcode,ordercode,warehousecode,invcode,ordernum,outnum,clflag,orderstatus) values('B7Q','SO7Q','J7H','I1',5,0,'Y','0'),('B7S','SO7S','J7H','I1',5,0,'Y','0')",
                "insert into wh_pickbz_b(pickcode,ordercode,warehousecode,invcode,ordernum,outnum,clflag,orderstatus) values('B7P','SO7P','J7P','I1',5,0,'Y','0'),('B7P','SO7Q','J7P','I1',5,1,'Y','0')",
                "insert into wh_pickbz_h(pickcode,warehouseCode,invCode,tasknum,picknum,taskstatus,clflag) values('B7S','J7P','I1',5,0,'3','Y')");
            // group G7V is not through: beside its empty picked task one is still being picked
            Sql("insert into wh_pickbz_h(pickcode,warehouseCode,invCode,tasknum,picknum,taskstatus,groupno,tpalletcode) values('B7V','J7H','I1',5,0,'3','G7V','TP7V'),('B7V','J7H','I2',4,0,'1','G7V','TP7V')",
                "insert into bd_palletinfo(warehousecode,palletcode,usestatus) values('J7H','TP7V','1')");
            // Lock 08 is seeded but strategy 055 is not, so the first call fails and must still
            // leave the lock at N.
            string[] call = { "p_warehousecode", "J7H", "DBNo", "0", "Language", "zh_cn" };

            Assert.Equal(new[] { "1", "未设定策略055,请检查" }, Service.Call("HZ_CollectPickTask_BZ", call));
            Assert.Equal("N", Service.Sql("select status from SM_HZLOCK where warehousecode='J7H'").Single());

            // With 055 in place, collection closes group G7H: B7H goes to 5 and pallet TP7H to
            // usestatus 0. G7V still has a line at 1, so both of its lines and its pallet stay as
            // they were. SO7H's detail and header both become L. Of the zeroed details, only J7H's
            // move to orderstatus 5, while J7P's stay at 0. A code with an apostrophe matches no
            // lock row and gets the missing-lock-08 refusal.
            Sql("insert into sm_strategyinfo(warehousecode,ownercode,strategycode,strategytype) values('J7H','','055','0')");
            Assert.Equal(new[] { "0", "汇总成功" }, Service.Call("HZ_CollectPickTask_BZ", call));
            Assert.Equal("5", Service.Sql("select taskstatus from wh_pickbz_h where pickcode='B7H'").Single());
            Assert.Equal("0", Service.Sql("select usestatus from bd_palletinfo where palletcode='TP7H'").Single());
            Assert.Equal(new[] { "I1|3", "I2|1" }, Service.Sql("select invcode+'|'+taskstatus from wh_pickbz_h where pickcode='B7V' order by invcode").ToArray());
            Assert.Equal("1", Service.Sql("select usestatus from bd_palletinfo where palletcode='TP7V'").Single());
            Assert.Equal("L|L", Service.Sql("select b.orderstatus+'|'+h.ustatus from wh_pickbz_b b, so_order_h h where b.ordercode=h.ordercode and h.ordercode='SO7H'").Single());
            Assert.Equal(new[] { "J7H|SO7Q|5", "J7H|SO7S|5", "J7P|SO7P|0", "J7P|SO7Q|0" },
                Service.Sql("select warehousecode+'|'+ordercode+'|'+orderstatus from wh_pickbz_b where clflag='Y' and warehousecode in ('J7H','J7P') order by warehousecode,ordercode").ToArray());
            Assert.Equal(new[] { "1", "缺少播种出库回收的汇总控制状态sm_hzlock--08,请检查" }, Service.Call("HZ_CollectPickTask_BZ", "p_warehousecode", "J7'H", "DBNo", "0", "Language", "zh_cn"));
        }

        [Fact]
        public void SoFinish_BillsTheCollectedQuantities()
        {
            // Runs a collection first so that the order has a preprocess line of 7 units at 2.5 to
            // bill. Lock 03 gates Create_So_Finish.
            CollectSetup("J7", "BI7", "N", "SO7I", 77, 10, 7);
            Lock("J7", "03");
            Sql("insert into so_orderpool_h(hdcode,warehousecode,ustatus) values('SO7I','J7','H')");
            Assert.Equal("0", Collect("J7")[0]);

            // The bill code is expected to match ZJ7, eight digits and then 00001. Its line
            // carries realnum 7 of ordernum 10, amount 17.50 and produce number L1. The order
            // moves to 2, the pool header to 3 and so_order_finish to 2.
            Assert.Equal(new[] { "0", "汇总成功" }, Service.Call("Create_So_Finish", "p_warehousecode", "J7", "DBNo", "0"));
            string bill = Service.Sql("select billcode from SO_FINAL_H where ordercode='SO7I'").Single();
            Assert.Matches("^ZJ7[0-9]{8}00001$", bill);
            Assert.Equal("7.0000|10.0000|17.50|L1", Service.Sql("select cast(realnum as varchar(20))+'|'+cast(ordernum as varchar(20))+'|'+cast(nmoney as varchar(20))+'|'+producenum from SO_FINAL_B where billcode='" + bill + "'").Single());
            Assert.Equal("2", Service.Sql("select ustatus from so_order_h where ordercode='SO7I'").Single());
            Assert.Equal("3", Service.Sql("select ustatus from so_orderpool_h where hdcode='SO7I'").Single());
            Assert.Equal("2", Service.Sql("select status from so_order_finish where ordercode='SO7I'").Single());
        }

        [Fact]
        public void SoFinish_AnOrderWithoutLinesLeavesTheRestOfThePoolBilled()
        {
            // Pool P6A holds SO6A1, with a line fully out and a 5-unit preprocess line at price 2,
            // and SO6A2, whose only preprocess row has realnum 0 and no orderbID.
            Lock("J6", "03");
            Sql("insert into so_orderpool_h(hdcode,warehousecode,ustatus) values('P6A','J6','2')",
                "insert into so_order_h(ordercode,warehousecode,hdcode,ustatus) values('SO6A1','J6','P6A','H'),('SO6A2','J6','P6A','H')",
                "insert into so_order_b(ordercode,invcode,invname,unitcode,rprice,ordernum,outnum,erp_corp) values('SO6A1','I1','Inv1','EA',2,5,5,'C7')",
                "insert into so_order_preprocess_b(warehousecode,ordercode,invcode,realnum,rprice,orderbID) select 'J6',ordercode,invcode,5,2,ID from so_order_b where ordercode='SO6A1'",
                "insert into so_order_preprocess_b(warehousecode,ordercode,invcode,realnum,rprice) values('J6','SO6A2','I1',0,2)");

            // SO6A1 is billed at 5 × 2 = 10.00 and set to 3, and the pool header still reaches 3
            // despite SO6A2.
            Assert.Equal(new[] { "0", "汇总成功" }, Service.Call("Create_So_Finish", "p_warehousecode", "J6", "DBNo", "0"));
            Assert.Equal("5.0000|10.00", Service.Sql("select cast(realnum as varchar(20))+'|'+cast(nmoney as varchar(20)) from SO_FINAL_B where ordercode='SO6A1'").Single());
            Assert.Equal("3", Service.Sql("select ustatus from so_order_h where ordercode='SO6A1'").Single());
            Assert.Equal("3", Service.Sql("select ustatus from so_orderpool_h where hdcode='P6A'").Single());
        }

        [Fact]
        public void SoFinish_BZ_BillsTheSownQuantities()
        {
            // Lock 11 gates Create_So_Finish_BZ. The sown detail has fhnum 4 of 5 at status 5, and
            // the item name comes from bd_inventoryinfo.
            Lock("J8", "11");
            Sql("insert into bd_inventoryinfo(invcode,invname,unitcode) values('I7J','Inv7J','EA')",
                "insert into so_order_h(ordercode,warehousecode,ustatus) values('SO7J','J8','H')",
                "insert into so_order_b(ordercode,invcode,unitcode,rprice,ordernum,outnum,erp_corp) values('SO7J','I7J','EA',3,5,4,'C7')",
                "insert into wh_pickbz_b(pickcode,ordercode,warehousecode,invcode,ordernum,outnum,fhnum,orderstatus) values('B7J','SO7J','J8','I7J',5,4,4,'5')");

            // Billing takes the 4 sown units at price 3 (amount 12.00) and moves the detail to
            // status 6. An empty warehouse code is refused with status 1.
            Assert.Equal(new[] { "0", "汇总成功" }, Service.Call("Create_So_Finish_BZ", "p_warehousecode", "J8", "DBNo", "0"));
            Assert.Equal("Inv7J|4.0000|12.00", Service.Sql("select invname+'|'+cast(realnum as varchar(20))+'|'+cast(nmoney as varchar(20)) from SO_FINAL_B where ordercode='SO7J'").Single());
            Assert.Equal("6", Service.Sql("select orderstatus from wh_pickbz_b where ordercode='SO7J'").Single());
            Assert.Equal(new[] { "1", "仓库号不能为空" }, Service.Call("Create_So_Finish_BZ", "p_warehousecode", "", "DBNo", "0"));
        }

        [Fact]
        public void DiffZg_TurnsTheReviewShortfallIntoADifferenceAndAPutAwayTask()
        {
            Lock("J7K", "09");
            Sql("insert into bd_diff_palletinfo(warehousecode,palletcode) values('J7K','DP7')");
            // The task picked 6 but the review found 4, as recorded by fhnum and cyflag Y. DP7 is
            // the warehouse's difference pallet.
            Pick("J7K", "P7K", "J7K-0010021", "I1", 6, 6, "5", ",fhnum,cyflag,pickman", ",4,'Y','PK7'");

            // The 6 − 4 = 2 shortfall becomes a wh_diff row of type 2 and status 1 charged to
            // picker PK7. It also becomes a WH_INSTOCK put-away of 2 from the pick's bin onto DP7
            // with receipt type f, and the task's cyflag moves to H.
            Assert.Equal(new[] { "0", "汇总成功" }, Service.Call("Create_Uptask_Diff_zg", "p_warehousecode", "J7K", "ownercode", "", "DBNo", "0"));
            Assert.Equal("2|2.0000|1|PK7", Service.Sql("select rwtype+'|'+cast(num as varchar(20))+'|'+STAT+'|'+zrman from wh_diff where warehousecode='J7K'").Single());
            Assert.Equal("J7K-0010021|2.0000|f|DP7", Service.Sql("select storagecode+'|'+cast(num as varchar(20))+'|'+receipttype+'|'+palletcode from WH_INSTOCK where warehouseCode='J7K'").Single());
            Assert.Equal("H", Service.Sql("select cyflag from wh_pick where pickcode='P7K'").Single());
            Assert.Equal(new[] { "1", "缺少生成差异控制状态sm_hzlock--01,请检查" }, Service.Call("Create_Uptask_Diff_zg", "p_warehousecode", "J7Z", "ownercode", "", "DBNo", "0"));
        }

        [Fact]
        public void DiffBz_CancelsAnOrderNotYetSummarised()
        {
            // SO7L exists in both J7L and J7O. SO7M has hstatus Y, and SO7N has status 2.
            Sql("insert into so_order_h(ordercode,warehousecode,hstatus,ustatus) values('SO7L','J7L','N','1')",
                "insert into so_order_h(ordercode,warehousecode,hstatus,ustatus) values('SO7M','J7L','Y','1')",
                "insert into so_order_h(ordercode,warehousecode,hstatus,ustatus) values('SO7L','J7O','N','1')",
                "insert into so_order_h(ordercode,warehousecode,hstatus,ustatus) values('SO7N','J7L','N','2')");
            // Only the J7L copy of SO7L goes to X, which shows the warehouse filter is applied. An
            // order with hstatus Y, one at status 2 and an unknown order each return status -1
            // with their own message.
            Assert.Equal(new[] { "0", "取消订单成功" }, Service.Call("create_uptask_diff_bz", "p_warehousecode", "J7L", "p_ownercode", "", "p_ordercode", "SO7L", "p_operatorcode", "U7", "DBNo", "0"));
            Assert.Equal(new[] { "J7L|X", "J7O|1" }, Service.Sql("select warehousecode+'|'+ustatus from so_order_h where ordercode='SO7L' order by warehousecode").ToArray());
            Assert.Equal(new[] { "-1", "单据SO7M已汇总，请核实" }, Service.Call("create_uptask_diff_bz", "p_warehousecode", "J7L", "p_ownercode", "", "p_ordercode", "SO7M", "p_operatorcode", "U7", "DBNo", "0"));
            Assert.Equal(new[] { "-1", "单据SO7N当前状态不能取消，请核实" }, Service.Call("create_uptask_diff_bz", "p_warehousecode", "J7L", "p_ownercode", "", "p_ordercode", "SO7N", "p_operatorcode", "U7", "DBNo", "0"));
            Assert.Equal(new[] { "-1", "单据NO7未找到，请核实" }, Service.Call("create_uptask_diff_bz", "p_warehousecode", "J7L", "p_ownercode", "", "p_ordercode", "NO7", "p_operatorcode", "U7", "DBNo", "0"));
        }
    }
}
