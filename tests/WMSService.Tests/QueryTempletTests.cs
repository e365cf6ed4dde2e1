/*
 * Tests that GetSysQuery loads a query template from the database registered as connection "0". It
 * builds the template header, its columns ordered by DisplayOrders with the operator's own column
 * settings applied, and colour filters that can be looked up by column name or by alias. Each
 * database fact first deletes and then re-inserts rows for its own MenuID, so a rerun starts from
 * the same data. It then builds a GetSysQuery and reads result_err[0], which is "0" when the
 * template is found and "1" when it isn't. The theory checks Sys_QueryDetail_Filter.CheckCondition
 * on its own, with no database rows.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using WMSQueryTemplet;
using Xunit;

namespace WMSService.Tests
{
    /// <summary>
    /// GetSysQuery reads a query template (Sys_Query and its Sys_QueryDe* rows) from the system
    /// database (DBNo "0"), in-process; the colour filters are checked by JScriptCheck.
    /// </summary>
    public class QueryTempletTests
    {
        /// <summary>
        /// Runs once, before the first test of the class, so the connection exists before any
        /// GetSysQuery is built. It adds "0" only when the configuration lacks it, so a runner
        /// configuration that already defines "0" is kept.
        /// </summary>
        static QueryTempletTests()
        {
            // the test runner's configuration has no connection for DBNo "0": add the service's database
            var strings = ConfigurationManager.ConnectionStrings;
            if (strings["0"] == null)
            {
                // ConfigurationManager's connection-string collection is read-only at run time,
                // and Add on it throws. Clearing the private readOnly field that the collection
                // inherits from ConfigurationElement lets the entry be added in memory only.
                typeof(ConfigurationElement).GetField("readOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(strings, false);
                // The port and database name come from WMS_PROXY_PORT and WMS_DB when those are
                // set, and otherwise from the fallbacks written here.
                strings.Add(new ConnectionStringSettings("0", "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port="
                    + (Environment.GetEnvironmentVariable("WMS_PROXY_PORT") ?? "1433") + ";Database="
                    + (Environment.GetEnvironmentVariable("WMS_DB") ?? "wms") + ";Uid=wms;Pwd=wms;UseServerSidePrepare=0"));
            }
        }

        /// <summary>
        /// Reads template T1 of the given menu as operator op32, whose Sys_QueryDe_User rows
        /// override column settings. The constructor does the reading, so the returned object
        /// already holds the result.
        /// </summary>
        static GetSysQuery Load(string menuID)
        {
            return new GetSysQuery(new Dictionary<string, string> { { "MenuID", menuID }, { "TempletID", "T1" }, { "operatorCode", "op32" } });
        }

        [Fact]
        public void TemplateIsReadWithItsColumnsInDisplayOrderAndTheOperatorsOwnSettings()
        {
            // Seeds two columns whose DisplayOrders (2 and 1) reverse their serial order, a user
            // override for serial 2 only, and one filter meaning value > 5 && value < 10, compared
            // as numbers.
            Service.Sql("delete from Sys_Query where MenuID='M32'; delete from Sys_QueryDe where MenuID='M32'; "
                + "delete from Sys_QueryDe_User where MenuID='M32'; delete from Sys_QueryDe_Filter where MenuID='M32'; "
                + "insert into Sys_Query(MenuID,TempletID,TempletName,TableName) values('M32','T1','仓库查询','bd_warehouseinfo'); "
                + "insert into Sys_QueryDe(MenuID,TempletID,serial,ColName,ColRemark,ColWidth,DisplayOrders) values"
                + "('M32','T1',1,'warehousename','仓库名称',120,2),('M32','T1',2,'warehousecode','仓库编码',80,1); "
                + "insert into Sys_QueryDe_User(MenuID,TempletID,serial,operatorCode,ColRemark,ColWidth) values('M32','T1',2,'op32','编码',60); "
                + "insert into Sys_QueryDe_Filter(MenuID,TempletID,ColNameFilter,Condition1,Value1,IsNumber1,LinkCondition,Condition2,Value2,IsNumber2,Color) "
                + "values('M32','T1','warehousecode','>','5','1','&&','<','10','1','Red')");
            var query = Load("M32");
            Assert.Equal("0", query.result_err[0]);
            Assert.Equal("仓库查询", query.sys_Query.TempletName);
            // Only entries with a ColName are compared, so any entry in sys_QueryDe without one
            // doesn't affect the order check.
            var columns = query.sys_QueryDe.Where(d => d.ColName != null).ToArray();
            // warehousecode comes first because its DisplayOrders is 1, even though its serial is
            // 2.
            Assert.Equal(new[] { "warehousecode", "warehousename" }, columns.Select(d => d.ColName));
            // Serial 2 shows the operator's remark, while warehousename, which has no user row,
            // keeps the template's remark.
            Assert.Equal(new[] { "编码", "仓库名称" }, columns.Select(d => d.ColRemark));
            // The operator's width of 60 replaces the template's 80, and it is held as a string.
            Assert.Equal("60", columns[0].ColWidth);
            var filter = query.getSys_QueryDe_FilterByColName("warehousecode").Single();
            // 7 meets 7 > 5 && 7 < 10; 12 passes the first condition but fails the second.
            Assert.True(filter.CheckCondition("7"));
            Assert.False(filter.CheckCondition("12"));
        }

        [Fact]
        public void FiltersAreFoundByTheColumnNameOrItsAlias()
        {
            // Seeds two filters: one keyed by a plain column name and one by an expression with an
            // alias.
            Service.Sql("delete from Sys_Query where MenuID='M38'; delete from Sys_QueryDe_Filter where MenuID='M38'; "
                + "insert into Sys_Query(MenuID,TempletID,TempletName,TableName) values('M38','T1','库存','wh_stock'); "
                + "insert into Sys_QueryDe_Filter(MenuID,TempletID,ColNameFilter,Condition1,Value1,IsNumber1,LinkCondition,Condition2,Color) "
                + "values('M38','T1','BASEQTY','>','5','1','','','Red'),('M38','T1','a.qty AS num','>','1','1','','','Blue')");
            var query = Load("M38");
            Assert.Equal("Red", query.getSys_QueryDe_FilterByColName("BASEQTY").Single().Color);
            // Looking up num finds the filter stored as 'a.qty AS num', so the alias after AS is
            // matched.
            Assert.Equal("Blue", query.getSys_QueryDe_FilterByColName("num").Single().Color);
            // A column with no filter gives an empty sequence rather than null, since Assert.Empty
            // would throw on null.
            Assert.Empty(query.getSys_QueryDe_FilterByColName("CASEQTY"));
        }

        [Fact]
        public void APreloadedTemplateAlsoHasItsDeleteChecksPrintInfoAndLanguages()
        {
            Service.Sql("delete from Sys_Query where MenuID='M49'; delete from Sys_QueryDe where MenuID='M49'; "
                + "delete from Sys_QueryDe_DelCheck where MenuID='M49'; delete from Sys_QueryDe_PrintInfo where MenuID='M49'; "
                + "insert into Sys_Query(MenuID,TempletID,TempletName,TableName) values('M49','T1','仓库查询','bd_warehouseinfo'); "
                + "insert into Sys_QueryDe(MenuID,TempletID,serial,ColName,ColRemark,ColWidth,DisplayOrders) values('M49','T1',1,'warehousename','仓库名称',120,1); "
                + "insert into Sys_QueryDe_DelCheck(MenuID,TempletID,CheckSQL) values('M49','T1','select 1'); "
                + "insert into Sys_QueryDe_PrintInfo(MenuID,TempletID) values('M49','T1')");
            // GetAllQuery is called the way a BackgroundWorker DoWork handler would be, with a
            // null sender, and it runs after the M49 rows are inserted. The constructor below
            // passes no operatorCode and still has to come back with the delete checks, print info
            // and language list.
            new GetSysQuery().GetAllQuery(null, new System.ComponentModel.DoWorkEventArgs(null));

            var query = new GetSysQuery(new Dictionary<string, string> { { "MenuID", "M49" }, { "TempletID", "T1" } });
            Assert.Equal("0", query.result_err[0]);
            Assert.Equal("仓库查询", query.sys_Query.TempletName);
            Assert.Contains(query.sys_QueryDe_DelCheck, d => d.CheckSQL == "select 1");
            Assert.Contains(query.Sys_QueryDe_PrintInfo, p => p.MenuID == "M49");
            Assert.NotNull(query.LanguageList);
        }

        [Fact]
        public void AnUnknownTemplateLeavesNoQuery()
        {
            // The MenuID has no Sys_Query row at all.
            var query = Load("M32-none");
            Assert.Null(query.sys_Query);
            Assert.Equal("1", query.result_err[0]);
        }

        [Theory]
        [InlineData(">", "5", "1", "7", true)]    // as numbers
        [InlineData(">", "5", "0", "10", false)]  // as text: "10" sorts before "5"
        [InlineData("Like", "A%", "0", "a12", true)]
        [InlineData("Like", "A_", "0", "a12", false)]
        [InlineData("", "", "0", "7", false)]     // no condition colours nothing
        public void FilterConditionsAreEvaluatedByJScript(string condition, string value, string isNumber, string cell, bool expected)
        {
            // LinkCondition and Condition2 are empty, so only the first condition decides. With
            // IsNumber1 "0", "10" > "5" is a text comparison and fails. "A%" matches "a12"
            // regardless of case, but "A_" allows exactly one character after the A, so it fails.
            var filter = new Sys_QueryDetail_Filter { Condition1 = condition, Value1 = value, IsNumber1 = isNumber, LinkCondition = "", Condition2 = "" };
            Assert.Equal(expected, filter.CheckCondition(cell));
        }
    }
}
