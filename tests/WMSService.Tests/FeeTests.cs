/*
 * Runs the fee procedures through Service.Call against rows that each test inserts under its own
 * warehouse code (Q5, Q6, Q7), then reads the bill tables back with Service.Sql. Contract writes
 * the lock row, the contract head and the raw rule rows that HZ_Fee_Standard needs. Each fee test
 * also seeds a bd_FeeBasis row, a bd_GetOperationSql statement with $...$ placeholders that pulls
 * its quantities, and the source rows. Call results are string arrays with the code first ("0" for
 * success, "1" for a refused run) and the message second.
 */
using System.Linq;
using Xunit;

namespace WMSService.Tests
{
    /// <summary>
    /// Storage fees: a contract's rules applied to the rows its configured statements extract, summed
    /// into a bill (bd_owner_extotal_h) per owner and month.
    /// </summary>
    public class FeeTests
    {
        // Warehouse codes are two characters: the bill number is F + warehouse + yyyymmdd + 5 digits.
        static void Contract(string wh, string contract, string rules)
        {
            // The owner is always wh + "O", so callers pass matching p_ownercode values such as
            // Q5O. rules is pasted in as raw VALUES tuples, one per rule, in the column order
            // listed here. The lock row starts at status 'N'.
            Service.Sql(
                "insert into sm_hzlock(lockcode,lockname,status,warehousecode) values ('20','计费','N','" + wh + "');" +
                "insert into bd_owner_contract_h(Contractcode,ownercode,flag) values ('" + contract + "','" + wh + "O','1');" +
                "insert into bd_owner_contract_b(Contractcode,expensecode,basiscode,itemcode,categoryCode,deliveryarea,rate,fixednum,feetype,IsLevel,level,Upper) values " + rules);
        }

        [Fact]
        public void FeeStandard_BillsTheOwnersStockByItsContract()
        {
            // The extraction statement is stored as a SQL literal, so its quotes are doubled. The
            // procedure fills $JSOrderCode$, $EDate$ and $ownercode$. Its sixth column is $EDate$,
            // which is why the summed row's dt reads 2026-11-30, and num sits in the quantity
            // position.
            Service.Sql("insert into bd_FeeBasis(basiscode,basisname,FeeColumn) values ('B25','件数','1');" +
                "insert into bd_GetOperationSql(sqlstr,IsStock,isflag) values ('select ''$JSOrderCode$'',warehousecode,ownercode,'''','''',''$EDate$'','''','''',''C1'',invcode,expirydate,producedate,producenum,'''','''','''',num,0,0,0,'''','''',''N'','''' from wh_stock where ownercode=''$ownercode$''','1','Y');" +
                "insert into wh_stock(warehousecode,ownercode,storagecode,invcode,num,tasknum) values ('Q5','Q5O','Q5-01','I25',40,0),('Q5','Q5O','Q5-02','I25',60,0)");
            // One unlevelled rule: expense 01, basis B25, rate 2, with IsLevel '0' and level and
            // Upper both 0.
            Contract("Q5", "C25", "('C25','01','B25','01','','',2,0,'1','0',0,0)");

            // Arguments go as name/value pairs after the procedure name, and DBNo "0" picks the
            // connection.
            string[] r = Service.Call("HZ_Fee_Standard", "p_warehousecode", "Q5", "p_ownercode", "Q5O", "p_contractcode", "C25",
                "p_yr", "2026", "p_mth", "11", "BDate", "2026-11-01", "EDate", "2026-11-30", "userID", "u25", "DBNo", "0");

            Assert.Equal(new[] { "0", "汇总成功" }, r);
            // 40 + 60 pieces at 2 each
            Assert.Equal(new[] { "200.0000|N|u25" }, Service.Sql("select cast(totalamt as varchar)+'|'+checkflag+'|'+hman from bd_owner_extotal_h where ownercode='Q5O' and yr=2026 and mth=11").ToArray());
            // bd_owner_extotal holds the summed detail: 100 pieces at rate 2.0000, dated by the
            // $EDate$ column.
            Assert.Equal(new[] { "100.0000|2.0000|2026-11-30" }, Service.Sql("select cast(totalcount as varchar)+'|'+cast(rate as varchar)+'|'+dt from bd_owner_extotal where ownercode='Q5O'").ToArray());
            // A finished run leaves no rows in bd_FeeInfo_Detail.
            Assert.Empty(Service.Sql("select id from bd_FeeInfo_Detail"));

            // an unknown contract is named back; a checked bill of the month is not summed again
            r = Service.Call("HZ_Fee_Standard", "p_warehousecode", "Q5", "p_ownercode", "Q5O", "p_contractcode", "NO-SUCH",
                "p_yr", "2026", "p_mth", "10", "BDate", "2026-10-01", "EDate", "2026-10-31", "userID", "u25", "DBNo", "0");
            // The refusal names the contract code in brackets and returns code "1".
            Assert.Equal(new[] { "1", "未获取到合同【NO-SUCH】的计费规则明细，请检查合同信息" }, r);
            // Marking the November bill checked makes the same call for that month refuse to sum
            // again.
            Service.Sql("update bd_owner_extotal_h set checkflag='Y' where ownercode='Q5O'");
            r = Service.Call("HZ_Fee_Standard", "p_warehousecode", "Q5", "p_ownercode", "Q5O", "p_contractcode", "C25",
                "p_yr", "2026", "p_mth", "11", "BDate", "2026-11-01", "EDate", "2026-11-30", "userID", "u25", "DBNo", "0");
            Assert.Equal(new[] { "1", "该月份该货主存在已审核的账单,请检查" }, r);
            // The lock row is expected back at 'N' once the refused call returns.
            Assert.Equal(new[] { "N" }, Service.Sql("select status from sm_hzlock where warehousecode='Q5'").ToArray());
        }

        [Fact]
        public void FeeStandard_ChargesEachLevelOfALevelledRuleWithItsBoundsAndDropsZeroRates()
        {
            Service.Sql("insert into bd_FeeBasis(basiscode,basisname,FeeColumn) values ('B27','件数','1');" +
                "insert into bd_OrderTypeToFeeItem(ordertype,billtype,billname,ExpenseCode,FeeItem) values ('S27','1','出库单','02','01');" +
                "insert into bd_GetOperationSql(sqlstr,IsStock,isflag) values ('select ''$JSOrderCode$'',''Q7'',''$ownercode$'',''SO'',''B''+cast(id as varchar),pickdate,''S27'',''1'',''C1'',invcode,'''','''','''','''','''','''',picknum,0,0,0,'''','''',''N'','''' from wh_pick where pickman=''Q7P'' and pickdate between ''$BDate$'' and ''$EDate$''','0','Y');" +
                "insert into wh_pick(invcode,picknum,pickman,pickdate,clflag) values ('I27',30,'Q7P','2026-11-03','N'),('I27',150,'Q7P','2026-11-05','N'),('I27',7,'Q7P','2026-12-01','N')");
            // Three rules: rate 1 from level 0 to upper 100, rate 0.5 from 100 to 999999 (both
            // levelled), and an unlevelled rate-0 rule that the asserts below expect to add no
            // row.
            Contract("Q7", "C27", "('C27','02','B27','01','','',1,0,'1','1',0,100),('C27','02','B27','01','','',0.5,0,'1','1',100,999999),('C27','02','B27','01','','',0,0,'1','0',0,0)");

            string[] r = Service.Call("HZ_Fee_Standard", "p_warehousecode", "Q7", "p_ownercode", "Q7O", "p_contractcode", "C27",
                "p_yr", "2026", "p_mth", "11", "BDate", "2026-11-01", "EDate", "2026-11-30", "userID", "u27", "DBNo", "0");

            Assert.Equal(new[] { "0", "汇总成功" }, r);
            // each bill at the one level its total falls in: 30 up to 100, 150 above 100
            Assert.Equal(new[] { "30.0000|1.0000|30.0000|0.0000|100.0000|出库单", "150.0000|0.5000|75.0000|100.0000|999999.0000|出库单" },
                Service.Sql("select cast(num as varchar)+'|'+cast(rate as varchar)+'|'+cast(money as varchar)+'|'+cast(level as varchar)+'|'+cast(upper as varchar)+'|'+billname from bd_owner_perdaytotal where ownercode='Q7O' order by rate desc").ToArray());
            // 30 × 1 + 150 × 0.5 = 105, the sum of the two per-day rows.
            Assert.Equal("105.0000", Service.Sql("select cast(totalamt as varchar) from bd_owner_extotal_h where ownercode='Q7O'")[0]);
        }

        [Fact]
        public void Getstorageowner_GivesTheLocationsTypeAndOwner()
        {
            Service.Sql("insert into bd_storageinfo(warehousecode,storagecode,storagetype) values ('Q6','Q6-01','01');" +
                "insert into wh_stock(warehousecode,ownercode,storagecode,invcode,num,tasknum) values ('Q6','Q6O','Q6-01','I26',5,0)");
            // getstorageowner answers the location's storagetype and the owner holding stock
            // there, joined by '|'.
            Assert.Equal(new[] { "0", "01|Q6O" }, Service.Call("getstorageowner", "warehouseCode", "Q6", "ordercode", "PD1", "storagecode", "Q6-01", "userID", "u", "DBNo", "0"));
        }
    }
}
