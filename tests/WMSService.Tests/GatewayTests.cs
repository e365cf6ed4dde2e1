/*
 * Drives the three HTTP gateways with real requests and checks the code, msg and detail fields of
 * the JSON they answer. Post sends alternating name/value fields to a form page, and H5 puts a
 * query string on SQLInterface_H5.aspx. The constructor resets warehouse W30 before each fact so
 * the shared Sql query finds one row. Side effects of the called methods are read back from their
 * tables with Service.Sql, and the last fact covers the error answers for unknown methods and
 * wrong parameter counts.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WMSService.Tests
{
    /// <summary>
    /// The HTTP gateways RequestService.aspx, RequestService_erp.aspx (form POST, method first) and
    /// SQLInterface_H5.aspx (query string, method first) call a WmsImpl method by name and answer JSON.
    /// </summary>
    public class GatewayTests
    {
        const string Path = "/WMSService/HttpRequest/";
        /// <summary>
        /// The query selects two columns, so each detail row carries keys "0" and "1" by column
        /// position.
        /// </summary>
        const string Sql = "select warehousecode,warehousename from bd_warehouseinfo where warehousecode='W30'";

        static JObject Post(string page, params string[] fields)
        {
            // fields alternate name and value, with the method pair first.
            return JObject.Parse(Service.Post(Path + page, fields));
        }

        static JObject H5(string query)
        {
            return JObject.Parse(Service.Get(Path + "SQLInterface_H5.aspx?" + query));
        }

        public GatewayTests()
        {
            // xUnit runs this before each fact, and deleting first keeps a rerun from adding a
            // second W30 row.
            Service.Sql("delete from bd_warehouseinfo where warehousecode='W30'; insert into bd_warehouseinfo values('W30','三十号仓')");
        }

        [Fact]
        public void GatewaysRunAMethodOnTheRowsAndAnswerJson()
        {
            // Both form gateways put a status row at the head of detail, so the data row is at
            // index 1.
            foreach (string page in new[] { "RequestService.aspx", "RequestService_erp.aspx" })
            {
                var json = Post(page, "method", "QueryData", "sql", Sql, "DBNo", "0");
                Assert.Equal("0", (string)json["code"]);
                Assert.Equal("W30", (string)json["detail"][1]["0"]);
                Assert.Equal("三十号仓", (string)json["detail"][1]["1"]);
            }
            // The SQL is escaped because it travels in the query string with spaces, quotes and
            // '='.
            var h5 = H5("method=QueryData&sql=" + System.Uri.EscapeDataString(Sql) + "&DBNo=0");
            Assert.Equal("0", (string)h5["code"]);
            // Here the row is at index 0, because the H5 gateway puts no status row ahead of
            // QueryData's rows.
            Assert.Equal("W30", (string)h5["detail"][0]["0"]);
        }

        [Fact]
        public void EachResultShapeBecomesItsJson()
        {
            // string[,]: the status row, then the rows, keyed by column; no rows: code "1"
            var rows = Post("RequestService.aspx", "method", "QueryDataNew", "sql", Sql, "DBNo", "0");
            Assert.Equal("三十号仓", (string)rows["detail"][1]["1"]);
            // Appending " and 1=0" keeps the query valid while matching nothing.
            var none = H5("method=QueryDataNew&sql=" + System.Uri.EscapeDataString(Sql + " and 1=0") + "&DBNo=0");
            Assert.Equal("1", (string)none["code"]);
            Assert.Empty(none["detail"]);
            // string[]: the status, then the rest from key "1"
            var done = Post("RequestService.aspx", "method", "InLog", "OperationType", "J30", "ErrMsg", "e", "OperatorCode", "W30", "DBNo", "0");
            Assert.Equal("0", (string)done["code"]);
            Assert.Equal("0", (string)done["detail"][0]["0"]);
            Assert.Contains("J30", Service.Sql("select OperationType from wh_OperationLog where OperatorCode='W30'"));
        }

        [Fact]
        public void AOneColumnListComesBackWholeAndAnItemsPacksFromItsMasterData()
        {
            // The category table is emptied first so the list holds exactly these two entries.
            Service.Sql("delete from bd_category_CP; insert into bd_category_CP(categorycode,categoryname) values ('C1','鲜果'),('C2','干果');" +
                "insert into bd_unitinfo(unitcode,unitname) values ('J36U','瓶'); insert into bd_inventoryinfo(invcode,invname,unitcode,package) values ('J36I','饮料','J36U',24)");
            var categories = Post("RequestService.aspx", "method", "GetCategory_CP", "userID", "u", "DBNo", "0");
            // The categories come back as code-name strings under keys "1" and "2" of the row
            // after the status row.
            Assert.Equal("C1-鲜果|C2-干果", (string)categories["detail"][1]["1"] + "|" + (string)categories["detail"][1]["2"]);
            var packs = Post("RequestService.aspx", "method", "GetInvPack", "warehousecode", "W30", "userID", "u", "DBNo", "0", "invcode", "J36I", "receipttype", "1");
            // Two pack rows are expected: the item's own unit at factor 1 marked Y, then a 件 pack
            // of the item's package 24 marked N.
            Assert.Equal("瓶|1|Y,件|24|N", string.Join(",", new[] { packs["detail"][1], packs["detail"][2] }.Select(p => p["0"] + "|" + p["1"] + "|" + p["2"])));
            // An item with no master data answers -1.
            Assert.Equal("-1", (string)Post("RequestService.aspx", "method", "GetInvPack", "warehousecode", "W30", "userID", "u", "DBNo", "0", "invcode", "NONE", "receipttype", "1")["code"]);
        }

        [Fact]
        public void BindPickTakesAWaitingTaskReleaseOpenFreesItsOwnCountAndZeroingKeepsTheWaveOpen()
        {
            // G24A has one task at taskstatus K. G24B has a K row plus a row already at 1, which
            // makes BindPick refuse it. Orders G24O1 and G24O2 share wave G24P at ustatus 3.
            Service.Sql("insert into Sys_UserInfo(operatorcode,operatorname,flag) values ('G24','拣货员','Y');" +
                "insert into wh_pick(warehousecode,pickcode,invcode,taskstatus,outtype,tasknum) values ('W30','G24A','I','K','0',5),('W30','G24B','I','K','0',5),('W30','G24B','I','1','0',3);" +
                // check groups are eight digits: Create_CheckTask counts on from the highest of all warehouses
                "insert into wh_stock_checktask(warehousecode,ordercode,groupcode,storagecode,areacode,status,billtype,checktype,operatorcode) values ('W30','G24Z','99999024','G24S','A1','1','0','1','G24');" +
                "insert into wh_stock_checktask_bom(warehousecode,groupcode,status) values ('W30','G24K','1');" +
                "insert into so_order_h(warehousecode,ordercode,hdcode,ustatus) values ('W30','G24O1','G24P','3'),('W30','G24O2','G24P','3')");
            string[] bind = { "method", "BindPick", "warehouseCode", "W30", "orderCode", "G24A", "doman", "G24", "operatorCode", "G24", "DBNo", "0" };
            Assert.Equal("0", (string)Post("RequestService.aspx", bind)["code"]);
            // After binding, every G24A row has status 1 and picker G24, so distinct yields a
            // single value.
            Assert.Equal(new[] { "1|G24" }, Service.Sql("select distinct taskstatus+'|'+pickman from wh_pick where pickcode='G24A'"));
            // Index 5 holds the orderCode value in bind.
            bind[5] = "G24B";
            Assert.Equal("该任务状态不是待绑定状态，请检查", (string)Post("RequestService.aspx", bind)["msg"]);

            Assert.Equal("0", (string)Post("RequestService.aspx", "method", "ReleaseCheckTask_Open", "warehouseCode", "W30", "groupCode", "99999024", "DBNo", "0")["code"]);
            // Only the named group's check task drops to 0. The bom row of group G24K stays at 1.
            Assert.Equal(new[] { "0", "1" }, Service.Sql("select status from wh_stock_checktask where groupcode='99999024' union all select status from wh_stock_checktask_bom where groupcode='G24K'"));

            Assert.Equal("0", (string)Post("RequestService.aspx", "method", "B2C_FHCY", "warehouseCode", "W30", "pickcode", "G24P", "ordercode", "G24O1",
                "deliverycode", "", "IsRe", "0", "userID", "G24", "DBNo", "0")["code"]);
            // Checking G24O1 with IsRe 0 sets it to L and leaves G24O2 at 3, so the wave stays
            // open.
            Assert.Equal(new[] { "L", "3" }, Service.Sql("select ustatus from so_order_h where hdcode='G24P' order by ordercode"));
            // a database number with no connection runs nothing and says so
            Assert.Equal("-1", (string)Post("RequestService.aspx", "method", "B2C_FHCY", "warehouseCode", "W30", "pickcode", "G24P", "ordercode", "G24O2",
                "deliverycode", "", "IsRe", "0", "userID", "G24", "DBNo", "9")["code"]);
            // reshipping the wave's last unchecked order closes the wave
            Service.Sql("insert into WH_RECHECKTASK_B2C_Order(pickcode,ordercode,status) values ('G24P','G24O1','1')");
            // G24O1 now has a recheck row at status 1, which leaves G24O2 as the wave's only
            // unchecked order.
            Assert.Equal("0", (string)Post("RequestService.aspx", "method", "B2C_FHCY", "warehouseCode", "W30", "pickcode", "G24P", "ordercode", "G24O2",
                "deliverycode", "", "IsRe", "1", "userID", "G24", "DBNo", "0")["code"]);
            Assert.Equal(new[] { "1" }, Service.Sql("select ustatus from so_order_h where ordercode='G24O2'"));
        }

        [Fact]
        public void UnknownMethodsAndWrongParameterCountsAnswerTheGatewaysMessage()
        {
            foreach (string page in new[] { "RequestService.aspx", "RequestService_erp.aspx" })
            {
                // InLog is called without ErrMsg and OperatorCode, so its parameter count does not
                // match.
                var wrong = Post(page, "method", "InLog", "OperationType", "J30", "DBNo", "0");
                Assert.Equal("-1", (string)wrong["code"]);
                Assert.Contains("参数与方法所需方法不匹配", (string)wrong["msg"]);
                // An unknown method name is echoed back inside the message.
                Assert.Contains("获取方法:NoSuch出错", (string)Post(page, "method", "NoSuch", "DBNo", "0")["msg"]);
            }
            Assert.Contains("参数与方法所需方法不匹配", (string)H5("method=InLog&DBNo=0")["msg"]);
            // the erp gateway answers QueryStock's text as it is, the H5 one its order lists in their own JSON
            Assert.StartsWith("方法调用发生异常:获取方法:QueryStock", Service.Post(Path + "RequestService_erp.aspx", "method", "QueryStock", "DBNo", "0"));
            var list = H5("method=QueryPoOrderList&DBNo=0");
            // code is read as a number here, since this answer is built as its own JSON.
            Assert.Equal(0, (int)list["code"]);
            Assert.Contains("QueryPoOrderList", (string)list["msg"]);
        }
    }
}
