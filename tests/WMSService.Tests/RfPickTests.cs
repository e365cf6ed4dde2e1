/*
 * Runs the WMS service end to end through its web methods and checks the database after each step.
 * It covers RF group picking with full and short picks, claiming and releasing groups, area
 * rights, pallet checks, binding paper tasks, packaged picking with sowing into orders, picking by
 * order, review, staging cells, sales confirmation and B2C recheck. Each test seeds its rows with
 * raw SQL through the helpers below, under its own warehouse and item codes, so queries filtered
 * by warehouse see only that test's rows. It then calls methods with name/value pairs and asserts
 * on the returned arrays, which hold a code first and then a message or data. Steps depend on
 * order: claims come before picks, and picks before confirms.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WMSService.Tests
{
    /// <summary>
    /// RF picking of started pick tasks, sowing, picking by order, review and staging.
    /// Each test has its own warehouse and item codes.
    /// </summary>
    public class RfPickTests
    {
        /// <summary>
        /// Runs the statements one by one in the given order, so a later insert can rely on rows
        /// from an earlier one; query results are discarded.
        /// </summary>
        static void Sql(params string[] statements)
        {
            foreach (string s in statements)
            {
                Service.Sql(s);
            }
        }

        /// <summary>
        /// Single throws unless the query yields exactly one row, so each use also asserts that the
        /// row is unique.
        /// </summary>
        static string One(string sql)
        {
            return Service.Sql(sql).Single();
        }

        /// <summary>Item (package 4), its bin, a user pair and a free pallet for warehouse wh.</summary>
        static string Base(string wh, string inv, decimal stockNum, decimal stockTask)
        {
            // Seeds operators wh+"U1" and wh+"U2", an item with package 4 and barcode "B"+item,
            // one bin wh-0010021 in area A1 and a free pallet wh+"P1" (usestatus 0). It also adds
            // a stock row owned by O1 with num on hand and tasknum already reserved.
            Sql("insert into Sys_UserInfo(operatorcode,operatorname) values('" + wh + "U1','张三')",
                "insert into Sys_UserInfo(operatorcode,operatorname) values('" + wh + "U2','李四')",
                "insert into bd_inventoryinfo(invcode,invname,unitcode,package,invspec,qualitydaynum) values('" + inv + "','商品" + inv + "','EA',4,'S1',30)",
                "insert into bd_barcodeinfo(invcode,barcode) values('" + inv + "','B" + inv + "')",
                "insert into BD_INVENTORY_PROPERTY(warehousecode,invcode,ispiece,ctrstatus) values('" + wh + "','" + inv + "','1','N')",
                "insert into BD_AREAINFO(warehousecode,areacode,onepick,pickroute) values('" + wh + "','A1','N','0')",
                "insert into BD_STORAGEINFO(warehousecode,storagecode,areacode,outtype) values('" + wh + "','" + wh + "-0010021','A1','0')",
                "insert into bd_palletinfo(warehousecode,palletcode,usestatus) values('" + wh + "','" + wh + "P1','0')",
                "insert into wh_stock(warehousecode,ownercode,storagecode,invcode,num,tasknum) values('" + wh + "','O1','" + wh + "-0010021','" + inv + "'," + stockNum + "," + stockTask + ")");
            // Taking max ID per warehouse finds the stock row just inserted, because every test
            // uses its own warehouse; callers splice it unquoted into pick rows.
            return One("select max(ID) from wh_stock where warehousecode='" + wh + "'");
        }

        /// <summary>
        /// Adds a pick task on the Base bin with picknum 0 and owner O1, where pickcode also fills
        /// yordercode; stock goes into the SQL unquoted, so it must be a numeric ID such as Base's
        /// result or "0".
        /// </summary>
        static void Pick(string wh, string pickcode, string inv, decimal tasknum, string status, string groupno, string stock, string orderno)
        {
            Sql("insert into wh_pick(pickcode,yordercode,warehouseCode,ownerCode,toolcode,areacode,storagecode,invCode,tasknum,picknum,taskstatus,groupno,orderno,stockID,startdate,starttime) values('"
                + pickcode + "','" + pickcode + "','" + wh + "','O1','T1','A1','" + wh + "-0010021','" + inv + "'," + tasknum + ",0,'" + status + "','" + groupno + "','" + orderno + "'," + stock + ",'2026-01-01','10:00:00')");
        }

        /// <summary>
        /// Fields alternate name and value, and DBNo 0 is appended to every call; element 0 of the
        /// result is the code ("0" on success, "1" on refusal, and "A" or "-1" from some checks
        /// below).
        /// </summary>
        static string[] Call(string method, params string[] fields)
        {
            return Service.Call(method, fields.Concat(new[] { "DBNo", "0" }).ToArray());
        }

        /// <summary>
        /// 20 on hand with 8 reserved covers two picks of 5 and 3 in group 70000001, taken by U1.
        /// </summary>
        [Fact]
        public void RfPicking_TakesTheGroupPicksInFullAndShortAndConfirmsIt()
        {
            string stock = Base("J7P", "I7P", 20, 8);
            Pick("J7P", "PK7P", "I7P", 5, "0", "70000001", stock, "00000001");
            Pick("J7P", "PK7P", "I7P", 3, "0", "70000001", stock, "00000002");
            // These filters go to GetOccupyTask through Post rather than Call, so DBNo is appended
            // by hand on the next line.
            string[] filters = { "warehouseCode", "J7P", "orderCode", "", "cl054", "0", "cl034", "0", "areaCode", "", "orderType", "", "platCode", "", "clflag", "", "isurgent", "", "toolCode", "", "custCode", "", "shopID", "", "carCode", "", "operatorCode", "J7PU1" };

            var offered = Service.Post("/WMSService/WmsImpl.asmx/GetOccupyTask", filters.Concat(new[] { "DBNo", "0" }).ToArray());
            Assert.Contains("<string>70000001</string>", offered);
            // Claiming by group with an empty pickcode assigns the group to U1 and echoes the
            // group number.
            Assert.Equal(new[] { "0", "70000001" }, Call("OccupyTask", "warehouseCode", "J7P", "groupno", "70000001", "pickcode", "", "operatorCode", "J7PU1"));
            // The task JSON in element 1 shows the first task's quantity of 5, and the barcode
            // BI7P resolves to its item.
            Assert.Contains("\"tasknum\":5.0", Call("gettaskinfo_zg", "warehouseCode", "J7P", "groupNo", "70000001")[1]);
            Assert.Equal(new[] { "0", "I7P" }, Call("GetPickInvcodeInfo", "warehouseCode", "J7P", "barcode", "BI7P", "groupNo", "70000001"));
            string first = One("select id from wh_pick where orderno='00000001' and warehouseCode='J7P'");
            string second = One("select id from wh_pick where orderno='00000002' and warehouseCode='J7P'");
            // A full pick of 5 of 5 onto pallet J7PP1; the same array is sent twice.
            string[] pick = { "warehouseCode", "J7P", "id", first, "taskNum", "5", "num", "5", "palletcode", "J7PP1", "type", "02", "operatorCode", "J7PU1" };

            Assert.Equal("0", Call("ConfirmPick_zg", pick)[0]);
            // Once the task is picked, a repeated confirm is refused, and the message names the
            // picker.
            Assert.Equal(new[] { "1", "该条任务已被J7PU1拣选完，不能再次拣选" }, Call("ConfirmPick_zg", pick));
            // The group cannot be confirmed while the task for 3 is still open.
            Assert.Equal(new[] { "1", "存在1条未拣选完成的任务,请先完成" }, Call("ConfirmTask_zg", "warehouseCode", "J7P", "groupNo", "70000001"));
            // Short pick: 2 taken of a task for 3.
            Assert.Equal("0", Call("ConfirmPick_zg", "warehouseCode", "J7P", "id", second, "taskNum", "3", "num", "2", "palletcode", "J7PP1", "type", "02", "operatorCode", "J7PU1")[0]);
            Assert.Equal("0", Call("ConfirmTask_zg", "warehouseCode", "J7P", "groupNo", "70000001")[0]);

            // Both tasks end at status 3 with 5 and 2 picked onto J7PP1, in orderno order.
            Assert.Equal(new[] { "3|5.0000|J7PP1", "3|2.0000|J7PP1" }, Service.Sql("select taskstatus+'|'+cast(picknum as varchar(20))+'|'+tpalletcode from wh_pick where warehouseCode='J7P' order by orderno").ToArray());
            // Worked: num 20 − 5 − 2 = 13, and tasknum 8 − 5 − 3 = 0, so the unit left over from
            // the short pick is released, not kept reserved.
            Assert.Equal("13.0000|0.0000", One("select cast(num as varchar(20))+'|'+cast(tasknum as varchar(20)) from wh_stock where ID=" + stock));
            // The pallet used for the picks is marked in use.
            Assert.Equal("1", One("select usestatus from bd_palletinfo where palletcode='J7PP1'"));
            // The change log has one negative row per pick, in the order the picks were confirmed.
            Assert.Equal(new[] { "-5.0000", "-2.0000" }, Service.Sql("select cnum from wh_stock_changeinfo where stockID=" + stock + " order by ID").ToArray());
        }

        /// <summary>
        /// U1 claims a single-task group and U2 then tries to take or release it.
        /// </summary>
        [Fact]
        public void RfPicking_AGroupTakenByAnotherPickerCanNeitherBeTakenNorReleased()
        {
            string stock = Base("J7Q", "I7Q", 20, 4);
            Pick("J7Q", "PK7Q", "I7Q", 4, "0", "70000002", stock, "00000001");
            // Claiming by pickcode with an empty group still claims group 70000002 for U1, as the
            // refusal to U2 shows.
            Assert.Equal("0", Call("OccupyTask", "warehouseCode", "J7Q", "groupno", "", "pickcode", "PK7Q", "operatorCode", "J7QU1")[0]);

            // The refusal names the holder's code and stored name.
            Assert.Equal(new[] { "1", "该任务已被:J7QU1--张三占用,请检查" }, Call("OccupyTask", "warehouseCode", "J7Q", "groupno", "70000002", "pickcode", "", "operatorCode", "J7QU2"));
            // Only the holder may release; once U1 releases, the task returns to status 0 with
            // pickman cleared.
            Assert.Equal(new[] { "1", "该组任务已被J7QU1领取，不需要释放" }, Call("ReleaseTask", "warehouseCode", "J7Q", "groupNo", "70000002", "operatorCode", "J7QU2"));
            Assert.Equal("0", Call("ReleaseTask", "warehouseCode", "J7Q", "groupNo", "70000002", "operatorCode", "J7QU1")[0]);
            Assert.Equal("0|", One("select taskstatus+'|'+pickman from wh_pick where pickcode='PK7Q'"));
        }

        [Fact]
        public void GetExNewTask_OffersOnlyAreasThePickerMayPick()
        {
            string stock = Base("J7Y", "I7Y", 20, 4);
            Pick("J7Y", "PK7Y", "I7Y", 4, "0", "70000008", stock, "00000001");
            // This array already carries DBNo; it asks for area A1 and tool T1 with cl054 and
            // cl034 set to 1.
            string[] ask = { "warehouseCode", "J7Y", "orderCode", "", "cl054", "1", "cl034", "1", "areaCode", "A1", "orderType", "", "platCode", "", "clflag", "", "isurgent", "", "toolCode", "T1", "custCode", "", "shopID", "", "carCode", "", "operatorCode", "J7YU1", "DBNo", "0" };

            // With no sm_pickarea row the picker has no area rights and gets this message instead
            // of groups.
            Assert.Contains("您没有任何区域的拣选权限，请联系信息管理员", Service.Post("/WMSService/WmsImpl.asmx/GetExNewTask", ask));
            // An active (ustatus Y) right on A1 for J7YU1 is enough for the group to be offered.
            Sql("insert into sm_pickarea(warehousecode,staffcode,areacode,ustatus,isspecial) values('J7Y','J7YU1','A1','Y','N')");
            Assert.Contains("<string>70000008</string>", Service.Post("/WMSService/WmsImpl.asmx/GetExNewTask", ask));
        }

        [Fact]
        public void RfPicking_APalletHoldingAnotherPickCodeIsRefused()
        {
            // PK7R1 at status 2 holds pallet J7RP1, which is marked in use; PK7R2 at status 1 is
            // the task being checked.
            string stock = Base("J7R", "I7R", 20, 8);
            Pick("J7R", "PK7R1", "I7R", 4, "2", "70000003", stock, "00000001");
            Pick("J7R", "PK7R2", "I7R", 4, "1", "70000003", stock, "00000002");
            Sql("update wh_pick set tpalletcode='J7RP1' where pickcode='PK7R1'", "update bd_palletinfo set usestatus='1' where palletcode='J7RP1'");
            string id = One("select id from wh_pick where pickcode='PK7R2'");

            // PK7R2 has no pallet yet, so a used pallet held by another task gives code 1.
            Assert.Equal(new[] { "1", "该托盘已被其他任务占用,请检查" }, Call("CheckPickPalletcodeStatus", "warehouseCode", "J7R", "groupNo", "70000003", "palletCode", "J7RP1", "id", id));
            // Once PK7R2 also points at J7RP1, the answer changes to code -1, because the pallet
            // carries a task under a different pickcode.
            Sql("update wh_pick set tpalletcode='J7RP1' where pickcode='PK7R2'");
            Assert.Equal(new[] { "-1", "该托盘存在其他拣选单号的任务,请检查" }, Call("CheckPickPalletcodeStatus", "warehouseCode", "J7R", "groupNo", "70000003", "palletCode", "J7RP1", "id", id));
            // An unknown pallet gives code "A", not "1".
            Assert.Equal(new[] { "A", "未找到该托盘信息,请检查" }, Call("CheckPickPalletcodeStatus", "warehouseCode", "J7R", "groupNo", "70000003", "palletCode", "NOPE", "id", id));
        }

        [Fact]
        public void Bandpicker_BindsPaperTasksToThePickerAndPallet()
        {
            // No reservation on stock: the paper task below has stockID 0 and status K.
            Base("J7S", "I7S", 20, 0);
            Pick("J7S", "PK7S", "I7S", 4, "K", "70000004", "0", "00000001");
            // The paper task needs outtype 0 in addition to status K.
            Sql("update wh_pick set outtype='0' where pickcode='PK7S'");
            // An unknown operator is refused before anything is bound.
            Assert.Equal(new[] { "1", "人员信息不存在，请确认" }, Call("Bandpicker", "warehouseCode", "J7S", "strinfo", "PK7S", "doman", "NOPE", "palletcode", "J7SP1"));
            Assert.Equal(new[] { "0", "绑定任务成功" }, Call("Bandpicker", "warehouseCode", "J7S", "strinfo", "PK7S", "doman", "J7SU1", "palletcode", "J7SP1"));
            // Binding moves the task to status 3 and records the picker and pallet.
            Assert.Equal("3|J7SU1|J7SP1", One("select taskstatus+'|'+pickman+'|'+tpalletcode from wh_pick where pickcode='PK7S'"));
            // The same pallet cannot be bound again, since the first bind marked it occupied.
            Assert.Equal(new[] { "1", "该托盘已被占用，请重新扫描托盘" }, Call("Bandpicker", "warehouseCode", "J7S", "strinfo", "PK7S", "doman", "J7SU1", "palletcode", "J7SP1"));
        }

        [Fact]
        public void RfPickingPackaged_PicksTheGroupThenSowsItIntoTheOrders()
        {
            // One header task of 6 is sown into two order lines of 4 and 2 (sowing wares 1 and 2);
            // 6 is reserved on stock.
            string stock = Base("J7T", "I7T", 20, 6);
            Sql("insert into wh_pickbz_h(pickcode,warehouseCode,ownerCode,toolcode,areacode,storagecode,invCode,tasknum,picknum,taskstatus,groupno,orderno,stockID,hdcodeb_ID) values('PB7T','J7T','O1','T1','A1','J7T-0010021','I7T',6,0,'0','70000005','00000001'," + stock + ",0)",
                "insert into wh_pickbz_b(pickcode,ordercode,warehousecode,invcode,ordernum,outnum,orderstatus,bzwareno,hdcodeb_id,clflag) values('PB7T','SO7T1','J7T','I7T',4,0,'0','1',0,'N')",
                "insert into wh_pickbz_b(pickcode,ordercode,warehousecode,invcode,ordernum,outnum,orderstatus,bzwareno,hdcodeb_id,clflag) values('PB7T','SO7T2','J7T','I7T',2,0,'0','2',0,'N')");
            string h = One("select id from wh_pickbz_h where pickcode='PB7T'");
            string b1 = One("select id from wh_pickbz_b where ordercode='SO7T1'");
            string b2 = One("select id from wh_pickbz_b where ordercode='SO7T2'");

            // DoTask_BZ claims the group for U1, so U2's OccupyTask_BZ is refused on the next
            // line.
            Assert.Equal("0", Call("DoTask_BZ", "warehouseCode", "J7T", "groupNo", "70000005", "operatorCode", "J7TU1")[0]);
            Assert.Equal(new[] { "1", "该任务已被:J7TU1--张三占用,请检查" }, Call("OccupyTask_BZ", "warehouseCode", "J7T", "groupNo", "70000005", "operatorCode", "J7TU2"));
            Assert.Contains("\"tasknum\":6.0", Call("GetTaskInfo_BZ", "warehouseCode", "J7T", "groupNo", "70000005")[1]);
            // The full 6 are picked onto J7TP1, and ConfirmTask_BZ then moves the header to status
            // 3.
            Assert.Equal("0", Call("ConfirmPick_BZ", "warehouseCode", "J7T", "id", h, "taskNum", "6", "num", "6", "palletcode", "J7TP1", "type", "02", "operatorCode", "J7TU1")[0]);
            Assert.Equal("0", Call("ConfirmTask_BZ", "warehouseCode", "J7T", "groupNo", "70000005")[0]);
            Assert.Equal("3", One("select taskstatus from wh_pickbz_h where id=" + h));

            // The sowing stage is offered by pallet; SecPick_hz starts it for U1, locking out U2.
            Assert.Contains("<string>PB7T</string>", Service.Post("/WMSService/WmsImpl.asmx/GetOccupyTask_BZ_BZ", "warehouseCode", "J7T", "palletCode", "J7TP1", "operatorCode", "J7TU1", "DBNo", "0"));
            Assert.Equal("0", Call("SecPick_hz", "warehouseCode", "J7T", "pickcode", "PB7T", "operatorCode", "J7TU1")[0]);
            Assert.Equal(new[] { "1", "该任务已被:J7TU1--张三占用,请检查" }, Call("OccupyTask_BZ_BZ", "warehouseCode", "J7T", "pickCode", "PB7T", "palletCode", "J7TP1", "operatorCode", "J7TU2"));
            // 6 are available to sow for the scanned item.
            Assert.Contains("\"kynum\":6.0", Call("GetInvcodeTaskInfo_BZ", "warehouseCode", "J7T", "pickCode", "PB7T", "barcode", "I7T")[1]);
            // sow[7] is the order-line id and sow[11] the quantity, and both are changed in place
            // below.
            string[] sow = { "warehouseCode", "J7T", "pickCode", "PB7T", "invCode", "I7T", "id", b1, "palletCode", "J7TP1", "num", "5", "operatorCode", "J7TU1" };
            // 5 into a line ordering 4 is refused; 4 is accepted.
            Assert.Equal(new[] { "1", "播种数不能超过剩余任务数,请检查" }, Call("ConfirmBZ_BZ", sow));
            sow[11] = "4";
            Assert.Equal("0", Call("ConfirmBZ_BZ", sow)[0]);
            // The pickcode cannot be closed while SO7T2 is unsown.
            Assert.Equal(new[] { "1", "该拣选单号存在尚未播种完成的单品,请检查" }, Call("ConfirmTask_BZ_BZ", "warehouseCode", "J7T", "pickCode", "PB7T", "IsCY", "false"));
            sow[7] = b2;
            sow[11] = "2";
            // Sowing the last 2 makes 4 + 2 = 6, and the reply is "A" asking for confirmation
            // instead of "0".
            Assert.Equal(new[] { "A", "该拣选单号已经全部播种完成,是否确认?" }, Call("ConfirmBZ_BZ", sow));
            Assert.Equal("0", Call("ConfirmTask_BZ_BZ", "warehouseCode", "J7T", "pickCode", "PB7T", "IsCY", "false")[0]);

            // After ConfirmTask_BZ_BZ the header reaches 5, and each line shows outnum equal to
            // its ordernum (4 and 2) at status 3.
            Assert.Equal("5", One("select taskstatus from wh_pickbz_h where id=" + h));
            Assert.Equal(new[] { "SO7T1|4.0000|3", "SO7T2|2.0000|3" }, Service.Sql("select ordercode+'|'+cast(outnum as varchar(20))+'|'+orderstatus from wh_pickbz_b where pickcode='PB7T' order by ordercode").ToArray());
        }

        /// <summary>
        /// Posts one by-order pick for order SO7U from bin J7U-0010021, with fixed batch L1 and
        /// origin fields PI/PP/PS; only quantity, stock row and order line vary.
        /// </summary>
        static string[] PickByOrder(string num, string stock, string orderb)
        {
            return Call("ConfirmPick_Zj", "warehouseCode", "J7U", "orderCode", "SO7U", "erp_corp", "C1", "erp_warehouseid", "E1", "storageCode", "J7U-0010021",
                "invCode", "I7U", "orderbID", orderb, "StockID", stock, "erp_orderbID", "EB1", "produceDate", "", "expiryDate", "", "produceNum", "L1", "num", num,
                "billtype", "B7U", "operatorCode", "J7UU1", "CustCode", "C1", "producenum_in", "PI", "producenum_pro", "PP", "producenum_supplier", "PS", "CL139", "1");
        }

        [Fact]
        public void RfPickingByOrder_RecordsPicksWithinTheOrderAndBillsThem()
        {
            string stock = Base("J7U", "I7U", 20, 0);
            // The order line asks for 6 units at price 2; stock has 20 on hand and nothing
            // reserved.
            Sql("insert into so_order_h(ordercode,warehousecode,custcode,ustatus,billtype,ordertype) values('SO7U','J7U','C1','1','B7U','S')",
                "insert into so_order_b(ordercode,invcode,invname,unitcode,rprice,ordernum,outnum,erp_corp) values('SO7U','I7U','商品I7U','EA',2,6,0,'C1')");
            string orderb = One("select ID from so_order_b where ordercode='SO7U'");
            // Only the code and order number are compared; further fields are dropped by Take(2).
            Assert.Equal(new[] { "0", "SO7U" }, Call("GetTask_Zj", "warehouseCode", "J7U", "orderCode", "SO7U", "type", "", "operatorCode", "J7UU1").Take(2).ToArray());
            Assert.Equal(new[] { "0", "I7U" }, Call("GetSoOrderIncodeByBarcode", "warehousecode", "J7U", "orderCode", "SO7U", "invCode", "BI7U"));

            // 7 exceeds the 6 ordered and is refused.
            Assert.Equal(new[] { "1", "拣选数量不能大于订单数,请检查" }, PickByOrder("7", stock, orderb));
            Assert.Equal(new[] { "0", "操作成功" }, PickByOrder("4", stock, orderb));
            // The pick record keeps the batch and origin fields, and takes area A1 from the bin.
            Assert.Equal("4.0000|L1|PI|PP|PS|A1", One("select cast(num as varchar(20))+'|'+producenum+'|'+producenum_in+'|'+producenum_pro+'|'+producenum_supplier+'|'+areacode from wh_short_pick where ordercode='SO7U'"));
            // The pick of 4 is reserved on stock (0 → 4) rather than deducted.
            Assert.Equal(4, decimal.Parse(One("select tasknum from wh_stock where ID=" + stock)));
            // With 4 of 6 picked, the check returns "A" asking whether to confirm the whole order
            // anyway.
            Assert.Equal(new[] { "A", "有未拣选的商品，继续整单确认?" }, Call("CheckTask_Zj", "warehouseCode", "J7U", "orderCode", "SO7U", "operatorCode", "J7UU1"));

            // An extra 1 is picked and then deleted, so only the 4 reach confirmation.
            Assert.Equal("0", PickByOrder("1", stock, orderb)[0]);
            string last = One("select max(ID) from wh_short_pick where ordercode='SO7U'");
            Assert.Equal(new[] { "0", "删除成功" }, Call("DeletePick_ZJ", "ID", last, "userID", "J7UU1"));
            Assert.Equal(new[] { "0", "确认成功" }, Call("ConfirmTask_Zj", "warehouseCode", "J7U", "orderCode", "SO7U", "operatorCode", "J7UU1"));

            // Worked: realnum 4, nmoney 4 × 2 = 8.00.
            Assert.Equal("4.0000|8.00|PI", One("select cast(realnum as varchar(20))+'|'+cast(nmoney as varchar(20))+'|'+producenum_in from SO_FINAL_B where ordercode='SO7U'"));
            // Confirmation deducts 20 − 4 = 16 and clears the reservation of 4.
            Assert.Equal("16.0000|0.0000", One("select cast(num as varchar(20))+'|'+cast(tasknum as varchar(20)) from wh_stock where ID=" + stock));
            Assert.Equal("2", One("select ustatus from so_order_h where ordercode='SO7U'"));
            // Pick records cannot be deleted after the order is confirmed.
            Assert.Equal(new[] { "1", "该拣选记录已整单确认，无法删除" }, Call("DeletePick_ZJ", "ID", One("select min(ID) from wh_short_pick where ordercode='SO7U'"), "userID", "J7UU1"));
        }

        [Fact]
        public void Review_OneReviewerAtATimeAndTheCountAgainstThePicked()
        {
            Base("J7V", "I7V", 20, 0);
            Sql("insert into bd_customerinfo(custcode,custname) values('C7V','客户七')",
                "insert into WH_RECHECKTASK(warehouseCode,pickcode,palletcode,invCode,tasknum,picknum,fhnum,status,groupno,custCode,pickdate) values('J7V','PK7V','J7VP1','I7V',8,7,0,'1','','C7V','2026-01-01')");
            string[] occupy = { "warehouseCode", "J7V", "palletCode", "J7VP1", "operatorCode", "J7VU1" };

            // The first claim returns the review group number in element 1, and later calls reuse
            // it.
            string[] taken = Call("CheckFhTaskOccupyByPalletCode_zg", occupy);
            Assert.Equal("0", taken[0]);
            string group = taken[1];
            // occupy[5] is operatorCode; it is switched to the second reviewer.
            occupy[5] = "J7VU2";
            // A second reviewer is refused, and the message names the holder.
            Assert.Equal(new[] { "1", "该托盘正在被:J7VU1--张三复核,请检查" }, Call("CheckFhTaskOccupyByPalletCode_zg", occupy));
            // The holder claiming by order code (the pickcode) gets the same group back.
            Assert.Equal(new[] { "0", group }, Call("CheckFhTaskOccupyByOrderCode_zg", "warehouseCode", "J7V", "orderCode", "PK7V", "operatorCode", "J7VU1"));
            Assert.Equal(new[] { "0", "I7V" }, Call("GetReviewInvcodeInfo", "warehouseCode", "J7V", "palletcode", "J7VP1", "barCode", "BI7V", "groupNo", group));
            // The by-order variant returns two further fields, both empty here.
            Assert.Equal(new[] { "0", "I7V", "", "" }, Call("GetReviewInvcodeInfo_Order", "warehouseCode", "J7V", "ownerCode", "O1", "orderCode", "PK7V", "barCode", "BI7V", "groupNo", group));

            // Element 1 is task JSON; elements 2 and 3 are counts, both 1.
            string[] info = Call("GetReviewInfo_ZG", "warehouseCode", "J7V", "palletCode", "J7VP1", "invcode", "I7V", "groupNo", group);
            Assert.Equal(new[] { "0", "1", "1" }, new[] { info[0], info[2], info[3] });
            Assert.Contains("\"picknum\":7.0", info[1]);
            // Worked: 7 picked with package 4 shows as 1件3, since 7 = 1 × 4 + 3.
            Assert.Contains("\"picknumber\":\"1件3\"", Call("GetReviewInfo_Order_ZG", "warehouseCode", "J7V", "orderCode", "PK7V", "invcode", "I7V", "expiryDate", "", "produceNum", "", "ID", "", "groupNo", group)[1]);

            Assert.Equal(new[] { "0", "1", "1" }, Call("GetReviewTaskNum_Order_zg", "warehouseCode", "J7V", "orderCode", "PK7V", "groupNo", group));
            string id = One("select id from WH_RECHECKTASK where warehouseCode='J7V'");
            // Reviewing 6 of the 7 commits the task at status 2 with fhnum 6 and the reviewer
            // recorded.
            Assert.Equal("0", Call("CommitReview", "warehouseCode", "J7V", "groupNo", group, "id", id, "fhnum", "6", "operatorCode", "J7VU1")[0]);
            Assert.Equal("2|6.0000|J7VU1", One("select status+'|'+cast(fhnum as varchar(20))+'|'+fhman from WH_RECHECKTASK where id=" + id));
            // With its only task committed, the pallet has nothing left to review.
            Assert.Equal(new[] { "1", "没有需要复核的任务,请检查" }, Call("GetReviewTaskNum_zg", "warehouseCode", "J7V", "palletCode", "J7VP1", "groupNo", group).Take(2).ToArray());
        }

        [Fact]
        public void Staging_BindsMovesAndMergesCells()
        {
            // Two held orders each have one picked task (status 2), and platform PT7 has cells
            // C71–C73.
            Sql("insert into so_order_h(ordercode,warehousecode,ustatus) values('SO7W1','J7W','H')",
                "insert into so_order_h(ordercode,warehousecode,ustatus) values('SO7W2','J7W','H')",
                "insert into wh_pick(pickcode,yordercode,warehouseCode,invCode,tasknum,picknum,taskstatus) values('PK7W1','SO7W1','J7W','I7W',1,1,'2')",
                "insert into wh_pick(pickcode,yordercode,warehouseCode,invCode,tasknum,picknum,taskstatus) values('PK7W2','SO7W2','J7W','I7W',1,1,'2')",
                "insert into bd_outplatform(warehousecode,platcode,platname) values('J7W','PT7','七号口')",
                "insert into bd_outplatcellinfo(warehousecode,platcode,cellno) values('J7W','PT7','C71')",
                "insert into bd_outplatcellinfo(warehousecode,platcode,cellno) values('J7W','PT7','C72')",
                "insert into bd_outplatcellinfo(warehousecode,platcode,cellno) values('J7W','PT7','C73')");
            // The ordercode field carries a pickcode; the cell is held under its order SO7W1,
            // which is the name the refusals report.
            string[] bind = { "warehouseCode", "J7W", "ordercode", "PK7W1", "cellno", "C71", "operatorCode", "J7WU1" };

            Assert.Equal("0", Call("BindJh", bind)[0]);
            // One pickcode may hold several cells.
            Assert.Equal("0", Call("BindJh", "warehouseCode", "J7W", "ordercode", "PK7W1", "cellno", "C72", "operatorCode", "J7WU1")[0]);
            // The cell held for SO7W1 is refused to PK7W2's order.
            Assert.Equal(new[] { "1", "该集货格已经被订单:SO7W1占用,请检查" }, Call("BindJh", "warehouseCode", "J7W", "ordercode", "PK7W2", "cellno", "C71", "operatorCode", "J7WU1").Take(2).ToArray());
            // Platform names and cells come back as comma-terminated lists, with the platform
            // repeated once per cell.
            Assert.Equal(new[] { "0", "七号口,七号口,", "C71,C72," }, Call("getJhInfo", "warehouseCode", "J7W", "ordercode", "PK7W1", "operatorCode", "J7WU1").Take(3).ToArray());

            // A cell cannot be changed to one already held, even by the same order.
            Assert.Equal(new[] { "1", "新集货格已被单号:SO7W1占用,无法更换" }, Call("ChangeJh", "warehouseCode", "J7W", "ordercode", "PK7W1", "cellno", "C71", "cellnonew", "C72", "operatorCode", "J7WU1").Take(2).ToArray());
            // Changing C71 to C73 and then merging C73 into C72 leaves the order with C72 alone.
            Assert.Equal("0", Call("ChangeJh", "warehouseCode", "J7W", "ordercode", "PK7W1", "cellno", "C71", "cellnonew", "C73", "operatorCode", "J7WU1")[0]);
            Assert.Equal("0", Call("MergeJh", "warehouseCode", "J7W", "ordercode", "PK7W1", "cellno", "C73", "cellnonew", "C72", "operatorCode", "J7WU1")[0]);
            Assert.Equal(new[] { "0", "七号口,", "C72," }, Call("getJhInfo", "warehouseCode", "J7W", "ordercode", "PK7W1", "operatorCode", "J7WU1").Take(3).ToArray());
            // An unknown cell and an unknown pickcode are each refused with their own message.
            Assert.Equal(new[] { "1", "该格子号不存在,请联系信息员" }, Call("BindJh", "warehouseCode", "J7W", "ordercode", "PK7W2", "cellno", "C79", "operatorCode", "J7WU1").Take(2).ToArray());
            Assert.Equal(new[] { "1", "未查询到拣选单号PK7W9的拣选任务,请检查" }, Call("BindJh", "warehouseCode", "J7W", "ordercode", "PK7W9", "cellno", "C71", "operatorCode", "J7WU1").Take(2).ToArray());
        }

        [Fact]
        public void ConfirmSoTask_BillsThePickedGroupAndLoading()
        {
            Base("J7X", "I7X", 20, 0);
            // The order line is 10 at 2.5; pool line and pick task are added below with the line
            // IDs just created.
            Sql("insert into so_order_h(ordercode,warehousecode,hdcode,ustatus) values('SO7X','J7X','SO7X','H')",
                "insert into so_order_b(ordercode,invcode,unitcode,rprice,ordernum,outnum) values('SO7X','I7X','EA',2.5,10,0)",
                "insert into so_orderpool_h(hdcode,warehousecode,ustatus) values('SO7X','J7X','1')");
            string orderb = One("select ID from so_order_b where ordercode='SO7X'");
            Sql("insert into so_orderpool_b(hdcode,orderbid,invcode,ordernum,picknum) values('SO7X'," + orderb + ",'I7X',10,10)");
            string poolb = One("select ID from so_orderpool_b where hdcode='SO7X'");
            // The pick task has 7 of 10 picked at status 2 and links to the order line (sordrbid)
            // and the pool line (orderbID).
            Sql("insert into wh_pick(pickcode,yordercode,warehouseCode,ownerCode,invCode,tasknum,picknum,taskstatus,groupno,sordrbid,orderbID,producenum) values('PK7X','SO7X','J7X','O7','I7X',10,7,'2','70000007'," + orderb + "," + poolb + ",'L7')");

            // With 7 of 10 picked and no difference flag, the old confirm refuses.
            Assert.Equal(new[] { "1", "该单据尚未拣选完成,要差异出库请与管理员联系" }, Call("ConfirmSoTask_Old", "warehouseCode", "J7X", "ordercode", "SO7X", "operatorCode", "J7XU1"));
            // a line with no pick task at all is not picked either
            Sql("insert into so_order_h(ordercode,warehousecode,hdcode,ustatus) values('SO7Y','J7X','SO7Y','H')",
                "insert into so_orderpool_b(hdcode,orderbid,invcode,ordernum,picknum) values('SO7Y',0,'I7X',10,0)");
            // SO7Y's pool line has no pick task, and it is refused with the same message.
            Assert.Equal(new[] { "1", "该单据尚未拣选完成,要差异出库请与管理员联系" }, Call("ConfirmSoTask_Old", "warehouseCode", "J7X", "ordercode", "SO7Y", "operatorCode", "J7XU1"));
            // CyFlag Y on the pool header allows the short order to go out.
            Sql("update so_orderpool_h set CyFlag='Y' where hdcode='SO7X'");
            Assert.Equal("0", Call("ConfirmSoTask_Old", "warehouseCode", "J7X", "ordercode", "SO7X", "operatorCode", "J7XU1")[0]);
            // The old confirm sets incarflag to Y and moves the task to 3.
            Assert.Equal("Y|3", One("select h.incarflag+'|'+p.taskstatus from so_order_h h, wh_pick p where h.ordercode=p.yordercode and h.ordercode='SO7X'"));
            // Confirming by group 70000007 refuses while its task is at 3; resetting it to 2 lets
            // the confirm pass.
            Assert.Equal(new[] { "1", "拣选单中包含尚未拣选完成的任务，无法确认" }, Call("ConfirmSoTask", "warehouseCode", "J7X", "ordercode", "70000007", "operatorCode", "J7XU1"));

            Sql("update wh_pick set taskstatus='2' where pickcode='PK7X'");
            Assert.Equal("0", Call("ConfirmSoTask", "warehouseCode", "J7X", "ordercode", "70000007", "operatorCode", "J7XU1")[0]);
            // Worked: realnum 7, nmoney 7 × 2.5 = 17.50, and the batch is L7; erp_corp takes the
            // task's owner O7.
            Assert.Equal("7.0000|17.50|L7|O7", One("select cast(realnum as varchar(20))+'|'+cast(nmoney as varchar(20))+'|'+producenum+'|'+erp_corp from SO_FINAL_B where ordercode='SO7X'"));
            // The final header's hdcode is the pickcode, not the order's own hdcode.
            Assert.Equal("PK7X", One("select hdcode from SO_FINAL_H where ordercode='SO7X'"));
            // Order outnum goes 0 → 7, and pool picknum 10 → 7, matching what was actually picked.
            Assert.Equal(7, decimal.Parse(One("select outnum from so_order_b where ID=" + orderb)));
            Assert.Equal(7, decimal.Parse(One("select picknum from so_orderpool_b where ID=" + poolb)));
            // The order ends at status 2 and the task at 5.
            Assert.Equal("2|5", One("select h.ustatus+'|'+p.taskstatus from so_order_h h, wh_pick p where h.ordercode=p.yordercode and h.ordercode='SO7X'"));
        }

        [Fact]
        public void B2CRecheck_RecordsEachOrderAndClosesTheWaveAfterItsLast()
        {
            // Wave B7W has orders B7O1 and B7O2 of 2 units each, each with its own delivery code,
            // and one wave pick of 5 already picked at status 3; TP7D is a difference pallet.
            Sql("insert into so_order_h(ordercode,warehousecode,hdcode,ustatus) values('B7O1','J7B','B7W','2'),('B7O2','J7B','B7W','2')",
                "insert into so_order_b(ordercode,invcode,unitcode,rprice,ordernum,outnum,erp_warehouseid,erp_corp) values('B7O1','I7B','EA',1,2,0,'E1','C1'),('B7O2','I7B','EA',1,2,0,'E1','C1')",
                "insert into wh_deliveryExpress(warehousecode,ordercode,LogisticCode) values('J7B','B7O1','B7D1'),('J7B','B7O2','B7D2')",
                "insert into so_orderpool_h(hdcode,warehousecode,ustatus) values('B7W','J7B','2')",
                "insert into bd_diff_palletinfo(warehousecode,palletcode) values('J7B','TP7D')",
                "insert into wh_pick(pickcode,warehouseCode,ownerCode,invCode,tasknum,picknum,fhnum,taskstatus,erp_warehouseid,erp_corp) values('B7W','J7B','O7','I7B',5,5,0,'3','E1','C1')");
            // The method name travels as a field to RequestService.aspx, which replies with JSON;
            // recheck[7] is the delivery code.
            string[] recheck = { "method", "CommitReCheck_B2C", "warehouseCode", "J7B", "pickcode", "B7W", "deliverycode", "B7D1", "userID", "J7BU1", "DBNo", "0" };
            var first = JObject.Parse(Service.Post("/WMSService/HttpRequest/RequestService.aspx", recheck));
            Assert.Equal("0", (string)first["code"]);
            // After the first order the wave task stays at 3.
            Assert.Equal("3", One("select taskstatus from wh_pick where pickcode='B7W'"));
            var again = JObject.Parse(Service.Post("/WMSService/HttpRequest/RequestService.aspx", recheck));
            // Repeating the same delivery code gives code 1 with msg "2".
            Assert.Equal("1|2", (string)again["code"] + "|" + (string)again["msg"]);
            recheck[7] = "B7D2";
            // The second and last order closes the wave.
            Assert.Equal("0", (string)JObject.Parse(Service.Post("/WMSService/HttpRequest/RequestService.aspx", recheck))["code"]);
            // The wave task moves to 5 and the pool header to 3.
            Assert.Equal("5|3", One("select p.taskstatus+'|'+h.ustatus from wh_pick p, so_orderpool_h h where p.pickcode=h.hdcode and h.hdcode='B7W'"));
            // Worked: 5 picked − 2 − 2 ordered leaves a difference of 1.
            Assert.Equal(1, decimal.Parse(One("select num from wh_diff where warehousecode='J7B'")));
            // The stock-in row for the difference uses difference pallet TP7D.
            Assert.Equal("TP7D", One("select palletcode from wh_instock where warehousecode='J7B'"));
        }
    }
}
