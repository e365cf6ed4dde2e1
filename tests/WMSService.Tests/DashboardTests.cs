/*
 * Checks the two warehouse dashboard handlers over HTTP against a fixed set of board rows for
 * warehouse '01'. The constructor clears and reseeds every table before each test. Board builds
 * the handler URL from a flag and any extra query parameters. Each fact reads single JSON fields
 * and compares them as strings with values worked out from the seeded rows, and the last fact
 * checks that bad input answers errNo 1 instead of data.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WMSService.Tests
{
    /// <summary>
    /// The dashboards search_board.ashx and search_board_humtury.ashx, called with warehouseCode (also
    /// their DBNo: Web.config's connection "01") and flag in the query string.
    /// </summary>
    public class DashboardTests
    {
        /// <summary>
        /// One insert per table, all for warehouse '01'. The constructor takes the table name from
        /// the third space-separated word, so each statement must start exactly as "insert into
        /// &lt;table&gt; values".
        /// </summary>
        static readonly string[] Rows =
        {
            "insert into bd_warehouseinfo values('01','一号仓')",
            "insert into board_warehouseinfo values('01',3,4,7,10),('01',1,1,7,5)",
            "insert into board_storerate values('01',10,5,4,1,0,0)",
            "insert into board_stocklist values('01','一号仓','A区',5,10,2,'2026-12-01'),('01','一号仓','B区',6,10,2,'2026-12-01')",
            "insert into board_checkstock values('01',2026,4,2,10,3,30),('01',2026,7,0,0,10,100),('01',2026,10,0,0,1,0)",
            "insert into board_dzstocklist values('01','一号仓','牛奶',12,30)",
            "insert into board_dzinfo values('01','一号仓',0.5)",
            "insert into board_dzlist values('01',1,2,3,4)",
            "insert into board_outstockrate values('01','一号仓',3,4),('01','一号仓北',1,6)",
            "insert into board_inoutrate values('01',1,4,0,5)",
            "insert into board_stockreport values('01',1,2,3,4,5,6)",
            "insert into board_task values('[1]','week','01',1),('[2]','week','01',2),('[3]','week','01',3),('[4]','week','01',4),('[m4]','month','01',4),('[m1]','month','01',1),('[m2]','month','01',2),('[m3]','month','01',3)",
            "insert into board_humturyinfo values('01',5,4,1)",
            "insert into board_humturyinfo_detail values('T1','20','50','30','10','80','20','01')",
            "insert into board_humitureRate values('01',1,4,3,0)",
        };

        /// <summary>
        /// xUnit builds a new instance for each fact, so every test starts from these rows whatever
        /// an earlier test or run left behind.
        /// </summary>
        public DashboardTests()
        {
            foreach (string row in Rows)
            {
                string table = row.Split(' ')[2];
                // The delete and the insert go in one batch. Deleting only the '01' rows leaves
                // other warehouses' data alone, and every seeded table needs a warehousecode
                // column for the delete to run.
                Service.Sql("delete from " + table + " where warehousecode='01'; " + row);
            }
        }

        /// <summary>
        /// query is pasted after flag= without escaping, so callers append extra parameters to it,
        /// such as "3&amp;num=1".
        /// </summary>
        static JObject Board(string query, string handler = "search_board.ashx")
        {
            return JObject.Parse(Service.Get("/FineUIPro/Examples/autocomplete/" + handler + "?warehouseCode=01&flag=" + query));
        }

        [Fact]
        public void DashboardComputesRatesFromTheWarehouseRows()
        {
            var rate = Board("2");
            Assert.Equal("50", (string)rate["hlrate"]);
            Assert.Equal("25", (string)rate["gbrate"]);
            // 42.86 carries two decimals while 50 and 25 are whole, so the rate is expected
            // rounded to at most two places.
            Assert.Equal("42.86", (string)rate["rate"]);
            // The humiture board's flag 4 is expected to give 25 from the board_humitureRate row
            // ('01',1,4,3,0).
            Assert.Equal("25", (string)Board("4", "search_board_humtury.ashx")["lists"][0]["dayrate"]);
        }

        [Fact]
        public void EveryFlagOfSearchBoard()
        {
            Assert.Contains(Board("0")["lists"], w => (string)w["warehousecode"] == "01");
            var today = Board("1");
            // Flag 1 answers four separate info fields, which are read here in order and compared
            // as one array.
            Assert.Equal(new[] { "4", "5", "7", "15" }, new[] { today["info1"], today["info2"], today["info3"], today["info4"] }.Select(v => (string)v));
            var warning = Board("3&num=1")["lists"];
            // With num=1 exactly one row must come back, because Single() throws otherwise. Its
            // min and max come back formatted with two decimals.
            Assert.Equal("2.00|10.00", (string)warning.Single()["min"] + "|" + (string)warning.Single()["max"]);
            // With num=5 both seeded board_stocklist areas come back.
            Assert.Equal(2, Board("3&num=5")["lists"].Count());
            // Flags 4A and 4B read board_checkstock, by year and month or by year and jd. The
            // seeded months are 4, 7 and 10.
            Assert.Equal("80", (string)Board("4A&year=2026&month=4")["lists"][0]["dayrate"]);
            Assert.Equal("90", (string)Board("4B&year=2026&jd=2")["lists"][0]["dayrate"]);
            Assert.Equal("90", (string)Board("4B&year=2026&jd=3")["lists"][0]["dayrate"]);
            Assert.Equal("100", (string)Board("4B&year=2026&jd=4")["lists"][0]["dayrate"]);
            Assert.Equal("30", (string)Board("5")["lists"][0]["dzday"]);
            // lbname is itself a JSON array held in a string, so it is compared as text.
            Assert.Equal("[\"一号仓\"]", (string)Board("6")["lbname"]);
            Assert.Equal("3", (string)Board("7")["ybsku"]);
            Assert.Equal("40", (string)Board("8")["rate"]);  // 4 of 10 over both warehouse names
            Assert.Equal("25", (string)Board("9")["info1"]);
            Assert.Equal("6", (string)Board("10")["lastweeksku"]);
            // Flags 11 and 12 read board_task titles, week rows for 11 and month rows for 12. The
            // month rows are seeded as m4, m1, m2, m3, so [m1] landing in info1 shows that the
            // slots do not follow insertion order.
            Assert.Equal("[4]", (string)Board("11")["info4"]);
            Assert.Equal("[m1]", (string)Board("12")["info1"]);
        }

        [Fact]
        public void EveryFlagOfTheHumitureBoard()
        {
            const string h = "search_board_humtury.ashx";
            Assert.Contains(Board("0", h)["lists"], w => (string)w["warehousename"] == "一号仓");
            Assert.Equal("4", (string)Board("1", h)["info2"]);
            Assert.Contains(Board("2", h)["datas"], d => (string)d["title"] == "T1" && (string)d["minhumi"] == "20");
            var warning = Board("3&num=5", h)["lists"][1];
            Assert.Equal("B区|2.00|10.00", (string)warning["areaname"] + "|" + (string)warning["min"] + "|" + (string)warning["max"]);
            Assert.Equal("300", (string)Board("4", h)["lists"][0]["monthrate"]);  // monthall 0 counts as 1
        }

        [Fact]
        public void MistakesAnswerErrNoOne()
        {
            // warehouseCode 99 has no seeded rows and, as a DBNo, no connection, so the handler
            // answers an error object instead of lists.
            Assert.Equal("1", (string)JObject.Parse(Service.Get("/FineUIPro/Examples/autocomplete/search_board.ashx?warehouseCode=99&flag=0"))["errNo"]);
            // A non-numeric num is refused by both handlers alike.
            Assert.Equal("1", (string)Board("3&num=x")["errNo"]);
            Assert.Equal("1", (string)Board("3&num=x", "search_board_humtury.ashx")["errNo"]);
            // jd=9 is outside the range that flag 4B accepts.
            Assert.Equal("1", (string)Board("4B&year=2026&jd=9")["errNo"]);
        }
    }
}
