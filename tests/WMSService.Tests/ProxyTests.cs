/*
 * Sends SQL Server dialect through the proxy and checks that the answers match SQL Server's for
 * five things: TOP inside subqueries, CONVERT date styles, + on text and numbers, concatenation
 * with null, and the case of bracketed aliases.
 */
using Xunit;

namespace WMSService.Tests
{
    /// <summary>
    /// The rewrite rules of SQL Server's stand-in (stubs/sqlserver), through the proxy.
    /// </summary>
    public class ProxyTests
    {
        [Fact]
        public void TopStaysInsideItsSubqueryAndAfterItsOrderBy()
        {
            Service.Sql("insert into bd_unitinfo(unitcode,unitname) values('PX1','a'),('PX2','b'),('PX3','c')");
            // The inner TOP 2, taken in descending order, keeps PX3 and PX2, and the outer ORDER
            // BY sorts them to PX2, PX3. A TOP that ignored its own ORDER BY could keep PX1
            // instead.
            Assert.Equal(new[] { "PX2", "PX3" }, Service.Sql("select unitcode from bd_unitinfo where unitcode in"
                + " (select top 2 unitcode from bd_unitinfo with (nolock) where unitcode like 'PX%' order by unitcode desc) order by unitcode"));
            Assert.Equal(new[] { "c" }, Service.Sql("select isnull((select top (1) unitname from bd_unitinfo where unitcode like 'PX%' order by unitcode desc),'') from bd_unitinfo where unitcode = 'PX1'"));
            // The inner TOP 3 in ascending order yields PX1 to PX3, and the outer TOP 1 in
            // descending order then picks PX3.
            Assert.Equal(new[] { "PX3" }, Service.Sql("select top 1 a.unitcode from (select top 3 unitcode from bd_unitinfo where unitcode like 'PX%' order by unitcode) a order by a.unitcode desc"));
        }

        [Fact]
        public void ConvertStylesPlusOnTextAndColumnCaseAreSqlServers()
        {
            const string t = "cast('2026-03-04 05:06:07.089' as datetime)";
            // Style 120 gives date and time to the second, 23 the date, 112 the date without
            // dashes, 114 the time with milliseconds (cut to 05:06:07 by varchar(8)), and 108 the
            // time to the second.
            Assert.Equal(new[] { "2026-03-04 05:06:07|2026-03-04|20260304|05:06:07:089|05:06:07|05:06:07" }, Service.Sql(
                "select convert(varchar(19)," + t + ",120)+'|'+convert(varchar(10)," + t + ",23)+'|'+convert(varchar(8)," + t + ",112)"
                + "+'|'+convert(varchar(12)," + t + ",114)+'|'+convert(varchar(8)," + t + ",114)+'|'+convert(varchar(10)," + t + ",108)"));
            // Adding '1' to the decimal turns the text into a number, so the result is 3.5000
            // rather than the text 2.50001.
            Assert.Equal(new[] { "n=2.5000|3.5000" }, Service.Sql("select N'n=' + convert(varchar(20), cast(2.5 as decimal(18,4))) + '|' + convert(varchar(20), cast(2.5 as decimal(18,4)) + '1')"));
            // Text plus null is null, and it comes back here as an empty string.
            Assert.Equal(new[] { "" }, Service.Sql("select 'a' + null"));
            // the service reads this column by the name the query gave it: a [bracketed] alias keeps its case
            Assert.Equal(new[] { "0", "QUI=" }, Service.Call("QueryDataList_Byte", "sqltxt", "select convert(varbinary(max), 'AB') as [Files]", "DBNo", "0"));
        }
    }
}
