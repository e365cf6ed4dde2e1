/*
 * Checks that each data-access entry point reports an unknown DBNo through its return value:
 * OpenConnection gives null, _QueryData a "-1" row whose message names the DBNo, QueryDataList a
 * single status item with errNO "-1", and ExecSQLS "-1" in its first slot.
 */
using Xunit;

namespace WMSService.Tests
{
    public class DataAccessTests
    {
        [Fact]
        public void EveryCallOnAnUnknownDBNoAnswersWithTheErrorConvention()
        {
            var api = new WmsImpl();
            Assert.Null(api.OpenConnection("no-such-db"));
            string[,] rows = api._QueryData("select 1", "no-such-db");
            Assert.Equal("-1", rows[0, 0]);
            Assert.Contains("no-such-db", rows[0, 1]);
            var list = api.QueryDataList("select 1", "no-such-db");
            Assert.Single(list);
            Assert.Equal("-1", list[0]["errNO"]);
            Assert.Equal("-1", api.ExecSQLS(new[] { "select 1" }, "no-such-db")[0]);
        }
    }
}
