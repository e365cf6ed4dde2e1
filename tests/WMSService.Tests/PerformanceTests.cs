/*
 * Runs the hz_jixiao and hz_zzl stored summaries through Service.Call and checks three things:
 * their answers, the rows written to sm_performance, and the status of each warehouse's sm_hzlock
 * control row. Each test seeds its own warehouse code, so the lock row and the summary rows it
 * reads belong to that test alone.
 */
using Xunit;

namespace WMSService.Tests
{
    /// <summary>
    /// Performance (hz_jixiao: each worker's month of work from the live and _backup tables into
    /// sm_performance) and turnover (hz_zzl) reports.
    /// </summary>
    public class PerformanceTests
    {
        /// <summary>
        /// Sends the parameters as name/value pairs, with p_flag and operatorcode empty. The doman
        /// value boss is what the summary writes into sm_performance.doman.
        /// </summary>
        static string[] Jixiao(string wh, string yr, string mth)
        {
            return Service.Call("hz_jixiao", "p_warehousecode", wh, "p_yr", yr, "p_mth", mth, "p_flag", "", "operatorcode", "",
                "doman", "boss", "DBNo", "0", "Language", "zh_cn");
        }

        [Fact]
        public void Jixiao_SumsEachWorkersMonthFromLiveAndBackupTables()
        {
            // The receipt dated 2026-10-20 falls outside month 11 and is not counted. The pick
            // with clflag 'N' counts toward package picks and the one with 'Y' toward whole-pallet
            // picks.
            Service.Sql("insert into sm_hzlock(lockcode,lockname,status,warehousecode) values ('21','绩效','N','W26');" +
                "insert into bd_inventoryinfo(invcode,invname,package,weight) values ('I26','商品26',12,5);" +
                "insert into wh_receipt(operatorcode,dodate) values ('P26','2026-11-02'),('P26','2026-11-20'),('P26','2026-10-20');" +
                "insert into wh_receipt_backup(id,operatorcode,dodate) values (9,'P26','2026-11-05');" +
                "insert into wh_pick(invcode,picknum,pickman,pickdate,clflag) values ('I26',24,'P26','2026-11-03','N'),('I26',12,'P26','2026-11-04','Y')");

            Assert.Equal(new[] { "0", "汇总成功" }, Jixiao("W26", "2026", "11"));
            // A second run for the same month must replace the figures, not add to them. The query
            // below still finds exactly one row, with 3 receipts rather than 6.
            Assert.Equal(new[] { "0", "汇总成功" }, Jixiao("W26", "2026", "11"));

            // receipts 2 live + 1 backup; 24 pieces at 12 a package = 2 packages of weight 5; one whole-pallet pick
            Assert.Equal(new[] { "3|2|10|1|boss" }, Service.Sql("select cast(d_receipt as varchar)+'|'+cast(d_packpick as varchar)+'|'+cast(d_packpickweight as varchar)+'|'+cast(d_bulkpick as varchar)+'|'+doman from sm_performance where warehousecode='W26' and pno='P26' and yr=2026 and mth=11").ToArray());
            // After the summary finishes, the lock row is back at N.
            Assert.Equal("N", Service.Sql("select status from sm_hzlock where warehousecode='W26'")[0]);
        }

        [Fact]
        public void Jixiao_AMonthWithNoMovementLeavesNoFiguresAndALockRowIsNeeded()
        {
            Service.Sql("insert into sm_hzlock(lockcode,lockname,status,warehousecode) values ('21','绩效','N','W6J')");
            Assert.Equal("0", Jixiao("W6J", "1999", "2")[0]);
            Assert.Empty(Service.Sql("select id from sm_performance where yr=1999"));
            // W6X has no sm_hzlock row, so the summary refuses with code 1 before doing any work.
            Assert.Equal(new[] { "1", "缺少汇总控制状态sm_hzlock,请检查" }, Jixiao("W6X", "2026", "11"));
            Service.Sql("update sm_hzlock set status='Y' where warehousecode='W6J'");
            // A lock already at Y means another summary is running, and the call is turned away
            // with code 2.
            Assert.Equal(new[] { "2", "后台正在汇总,请稍后再试" }, Jixiao("W6J", "2026", "11"));
        }

        [Fact]
        public void Zzl_NeedsAnOwnerAndALockRow()
        {
            Service.Sql("insert into sm_hzlock(lockcode,lockname,status,warehousecode) values ('22','周转率','N','W6Z')");
            Assert.Equal(new[] { "1", "货主号不能为空" }, Service.Call("hz_zzl", "warehouseCode", "W6Z", "ownerCode", "", "yr", "2026", "mth_b", "1", "mth_e", "11", "DBNo", "0"));
            // Refusing an empty owner leaves the turnover lock row at N.
            Assert.Equal("N", Service.Sql("select status from sm_hzlock where warehousecode='W6Z'")[0]);
            // W6Q has no lock row with lockcode 22, so the turnover summary refuses with code 1.
            Assert.Equal(new[] { "1", "缺少周转率的汇总控制状态sm_hzlock--22,请检查" }, Service.Call("hz_zzl", "warehouseCode", "W6Q", "ownerCode", "O", "yr", "2026", "mth_b", "1", "mth_e", "11", "DBNo", "0"));
        }
    }
}
