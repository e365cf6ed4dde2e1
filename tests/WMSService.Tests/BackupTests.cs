/*
 * Runs the backup, structure-sync, copy and daily-snapshot web methods through Service.Call and
 * inspects the database afterwards with Service.Sql. Each test creates its own t27* tables and
 * configuration rows, calls one or more methods, and asserts both the returned [code, message]
 * pair and the resulting rows or column layout. Columns turns a table's layout into one string so
 * that structural changes can be compared in a single assertion.
 */
using System;
using System.Linq;
using Xunit;

namespace WMSService.Tests
{
    /// <summary>
    /// Backup, structure sync and table copy: DBTools reads a table's columns from SQL Server's catalog
    /// (sysobjects, syscolumns, systypes) and writes the statements that create, widen and fill its backups.
    /// </summary>
    public class BackupTests
    {
        /// <summary>
        /// Builds "name:type(length)" entries sorted by column name and joined with commas.
        /// coalesce drops the length part when character_maximum_length is NULL, so a decimal
        /// column shows as plain "qty:numeric".
        /// </summary>
        static string Columns(string table)
        {
            return string.Join(",", Service.Sql("select column_name+':'+data_type+coalesce('('+cast(character_maximum_length as varchar)+')','') from information_schema.columns where table_name='" + table + "' order by column_name"));
        }

        [Fact]
        public void DataBackUp_MovesRowsOlderThanTheirSaveDaysToTheBackupTable()
        {
            // The config row has operationtype '27', the value also stored under sys_default
            // 00000106, with SaveDay 30, DateColumn dodate and IsDelete 'Y'. Of the two rows, only
            // the one dated long ago is older than 30 days.
            Service.Sql("create table t27d(id int identity(1,1) primary key, code nvarchar(20), dodate varchar(10));" +
                "create table t27d_backup(id int, code nvarchar(20), dodate varchar(10));" +
                "insert into t27d(code,dodate) values ('old','2020-01-01'),('new',convert(varchar(10),getdate(),120));" +
                "insert into sys_default(defaultid,DefaultValue,Defaultdesc) values ('00000106','27','测试备份');" +
                "insert into sys_DataConfig(operationtype,GroupOrder,OperationOrder,status,MainTable,Childtable,SaveDay,DateColumn,IsDelete,MainTable_Sql,MainTable_Link,MainTable_LinkColumn,LinkTable_Column,LinkTable_DateColumn,remark,LinkTable_Sql)" +
                " values ('27',1,1,'Y','t27d','t27d_backup','30','dodate','Y','','','','','','t27d备份','')");
            string id = Service.Sql("select cast(id as varchar) from sys_DataConfig where MainTable='t27d'")[0];

            // GetBackSql returns the script for one config ID: an insert into the backup table
            // selecting rows older than 30 days, then a delete from the main table with the same
            // condition.
            string[] sql = Service.Call("GetBackSql", "warehousecode", "W27", "ID", id, "userID", "bk", "DBNo", "0");
            Assert.Equal("0", sql[0]);
            Assert.StartsWith(" insert into t27d_backup (", sql[1]);
            Assert.Contains(" from t27d  where 1=1  and  dodate < dateadd(d,-30,dbo.getdatetime('date'))", sql[1]);
            Assert.Contains("delete from t27d where  dodate < dateadd(d,-30,dbo.getdatetime('date'))", sql[1]);
            // An ID with no config row gives "1" and a failure message instead of a script.
            Assert.Equal(new[] { "1", "获取执行语句失败" }, Service.Call("GetBackSql", "warehousecode", "W27", "ID", "-1", "userID", "bk", "DBNo", "0"));

            // After DataBackUp with BackType 1, the old row is in the backup table and only
            // today's row remains in the main table.
            Assert.Equal(new[] { "0", "备份成功" }, Service.Call("DataBackUp", "userID", "bk", "DBNo", "0", "BackType", "1"));
            Assert.Equal(new[] { "new" }, Service.Sql("select code from t27d").ToArray());
            Assert.Equal(new[] { "old" }, Service.Sql("select code from t27d_backup").ToArray());
        }

        [Fact]
        public void CopyData_Table_CreatesAMissingBackupWithItsBackColumnsThenFillsIt()
        {
            Service.Sql("create table t27c(id int identity(1,1) primary key, code nvarchar(20), qty decimal(18,2), note nvarchar(max));" +
                "insert into t27c(code,qty,note) values ('A',1.5,'x''y'),('B',2,'n')");

            // DoType BK ends up in backtype and userID in backman, as the next assertions show.
            string[] r = Service.Call("CopyData_Table", "MainTable", "t27c", "ChildTable", "t27c_bak", "DoType", "BK", "MainTableSqlWhere", " where code='A'",
                "userID", "bk", "DBNo", "0", "IsExec", "true", "ReplaceColumn", "");

            Assert.Equal(new[] { "0", "操作成功" }, r);
            // The created backup table gets backdate, backman, backtime and backtype alongside the
            // copied columns, and no id column.
            Assert.Equal("backdate:character varying(10),backman:character varying(20),backtime:character varying(10),backtype:character varying(100),code:character varying(20),note:text,qty:numeric", Columns("t27c_bak"));
            Assert.Equal("A|1.50|x'y|BK|bk", Service.Sql("select code+'|'+cast(qty as varchar)+'|'+note+'|'+backtype+'|'+backman from t27c_bak")[0]);

            // recreated from the main table: the identity becomes a plain column, the data goes
            Assert.Equal(new[] { "0", "操作成功" }, Service.Call("ReCreateBackUpTable_Mul", "TableList", "{\"t27c\":\"t27c_bak\"}", "userID", "bk", "DBNo", "0"));
            // After ReCreateBackUpTable_Mul, whose TableList JSON maps the main table to its
            // backup, the backup has the main table's columns including id, has lost the back
            // columns, and is empty.
            Assert.Equal("code:character varying(20),id:integer,note:text,qty:numeric", Columns("t27c_bak"));
            Assert.Empty(Service.Sql("select code from t27c_bak"));
        }

        [Fact]
        public void Synchronization_AddsMissingColumnsAndWidensNarrowOnes()
        {
            Service.Sql("create table t27s(id int identity(1,1) primary key, code nvarchar(20), qty decimal(18,2));" +
                "create table t27s_backup(id int, code nvarchar(10))");

            // The backup starts with code at length 10 and no qty. The sync widens code to 20 and
            // adds qty, and id is unchanged.
            Service.Call("Synchronization", "MainTable", "t27s", "ChildTable", "t27s_backup", "userID", "bk", "DBNo", "0");

            Assert.Equal("code:character varying(20),id:integer,qty:numeric", Columns("t27s_backup"));
            // A second pass through the _Mul form finds nothing left to change and answers "1".
            Assert.Equal(new[] { "1", "没有需要同步的字段" }, Service.Call("Synchronization_Mul", "TableList", "{\"t27s\":\"t27s_backup\"}", "userID", "bk", "DBNo", "0"));
        }

        [Fact]
        public void StockEveryDay_OneSnapshotADayAndTheCheckAsksForYesterdays()
        {
            Service.Sql("insert into wh_stock(warehousecode,ownercode,storagecode,invcode,num,tasknum) values ('W27','O27','W27-01','I27',5,0)");

            // The second call on the same day is refused, so each day keeps one snapshot.
            Assert.Equal(new[] { "0", "每日库存备份成功" }, Service.Call("DataBackUp_StockEveryDay", "userID", "bk", "DBNo", "0"));
            Assert.Equal(new[] { "1", "今日已有备份库存，无需多次备份" }, Service.Call("DataBackUp_StockEveryDay", "userID", "bk", "DBNo", "0"));
            // hzdate holds the day as yyyy-MM-dd (convert style 120).
            Assert.Equal("5.0000", Service.Sql("select cast(num as varchar) from wh_stock_everyday where storagecode='W27-01' and hzdate=convert(varchar(10),getdate(),120)")[0]);

            // The check needs strategy 079 for the warehouse, and without it answers "1". With 079
            // set to '0', today's snapshot does not satisfy it; it asks for yesterday's, and any
            // row dated yesterday is enough to make it answer "0".
            Assert.Equal(new[] { "1", "未设定策略079,请检查" }, Service.Call("CheckStockEveryDay", "warehousecode", "W27", "userID", "bk", "DBNo", "0"));
            Service.Sql("insert into sm_strategyinfo(warehousecode,ownercode,strategycode,strategytype) values ('W27','','079','0')");
            string yesterday = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
            Assert.Equal(new[] { "-1", yesterday + "的库存尚未备份，请联系管理员" }, Service.Call("CheckStockEveryDay", "warehousecode", "W27", "userID", "bk", "DBNo", "0"));
            Service.Sql("insert into wh_stock_everyday(ID,storagecode,hzdate) values (0,'W27-00','" + yesterday + "')");
            Assert.Equal("0", Service.Call("CheckStockEveryDay", "warehousecode", "W27", "userID", "bk", "DBNo", "0")[0]);
        }

        [Fact]
        public void InsertScriptsAndCopies()
        {
            Service.Sql("create table t27i(id int identity(1,1) primary key, code nvarchar(20), qty decimal(18,2));" +
                "create table t27i_baselog(id int, code nvarchar(20), qty decimal(18,2));" +
                "insert into t27i(code,qty) values ('A',1),('B',2); insert into t27i_baselog(id,code,qty) values (9,'L',3)");

            // GetInStr scripts inserts only for rows matching SqlWhere, so with qty>1 only B
            // appears.
            string[] r = Service.Call("GetInStr", "TableName", "t27i", "SqlWhere", " where qty>1", "userID", "bk", "DBNo", "0");
            Assert.Equal("0", r[0]);
            Assert.StartsWith(" insert into t27i (", r[1]);
            Assert.Contains("'B'", r[1]);
            Assert.DoesNotContain("'A'", r[1]);
            // GetInStr_BaseLog reads the _baselog table but targets the table name without the
            // suffix. A name without the suffix is refused with "1".
            r = Service.Call("GetInStr_BaseLog", "TableName", "t27i_baselog", "SqlWhere", "", "userID", "bk", "DBNo", "0");
            Assert.Equal("0", r[0]);
            Assert.StartsWith(" insert into t27i (", r[1]);
            Assert.Contains("'L'", r[1]);
            Assert.Equal(new[] { "1", "请输入以【_baselog】结尾的备份表表名" }, Service.Call("GetInStr_BaseLog", "TableName", "t27i", "SqlWhere", "", "userID", "bk", "DBNo", "0"));

            // CopyTable copies the rows matched by sqlwhere (code A) and overrides the columns
            // listed in Params (code C). The copy takes the next identity, 3, and keeps qty 1.00.
            Assert.Equal(new[] { "0", "写入成功" }, Service.Call("CopyTable", "TableName", "t27i", "Params", "[{\"ColName\":\"code\",\"ColType\":\"varchar\",\"ColText\":\"C\"}]",
                "sqlwhere", "[{\"ColName\":\"code\",\"ColType\":\"varchar\",\"ColText\":\"A\"}]", "userID", "bk", "DBNo", "0"));
            Assert.Equal("C|1.00", Service.Sql("select code+'|'+cast(qty as varchar) from t27i where id=3")[0]);

            // an owner-transfer order copied under a new number, its lines reset
            Service.Sql("insert into so_transowner_h(warehousecode,ordercode,Status,orderdate,receiptcount,doman) values ('W27','D27','3','2026-01-01',2,'x');" +
                "insert into so_transowner_b(ordercode,invcode,num,realnum) values ('D27','I27',5,5)");
            // Type D copies an owner-transfer order under a new code taken from wh_pool_orderCode
            // with ordertype DBC. The header is reset to Status 1, receiptcount 0 and an empty
            // doman; the lines keep num and reset realnum to 0.
            Assert.Equal("0", Service.Call("GetCopyStr", "warehousecode", "W27", "Type", "D", "Key", "D27", "userID", "bk", "DBNo", "0")[0]);
            string code = Service.Sql("select ordercode from wh_pool_orderCode where ordertype='DBC' and warehousecode='W27'")[0];
            Assert.Equal("1|0|", Service.Sql("select Status+'|'+cast(receiptcount as varchar)+'|'+coalesce(doman,'') from so_transowner_h where ordercode='" + code + "'")[0]);
            Assert.Equal("I27|5.0000|0.0000", Service.Sql("select invcode+'|'+cast(num as varchar)+'|'+cast(realnum as varchar) from so_transowner_b where ordercode='" + code + "'")[0]);
            Assert.Equal(new[] { "1", "单据类型不存在" }, Service.Call("GetCopyStr", "warehousecode", "W27", "Type", "X", "Key", "D27", "userID", "bk", "DBNo", "0"));

            // a NULL number goes into the script as null
            Service.Sql("insert into t27i(code,qty) values ('N',null)");
            // A NULL qty is written as the literal null, so the script ends with ('N',null).
            r = Service.Call("GetInStr", "TableName", "t27i", "SqlWhere", " where code='N'", "userID", "bk", "DBNo", "0");
            Assert.EndsWith("('N',null)", r[1].Trim());
            Assert.Equal(new[] { "0", "写入成功" }, Service.Call("CopyTable", "TableName", "t27i", "Params", "[{\"ColName\":\"code\",\"ColType\":\"varchar\",\"ColText\":\"M\"}]",
                "sqlwhere", "[{\"ColName\":\"code\",\"ColType\":\"varchar\",\"ColText\":\"N\"}]", "userID", "bk", "DBNo", "0"));
            Service.Sql(r[1]);
            Assert.Equal(new[] { "M|-", "N|-", "N|-" }, Service.Sql("select code+'|'+coalesce(cast(qty as varchar),'-') from t27i where qty is null order by code").ToArray());

            // the nightly archive only works between 23:00:01 and 23:10
            Assert.Equal(new[] { "0", "汇总成功" }, Service.Call("backup_info", "p_warehousecode", "W27", "DBNo", "0"));
        }
    }
}
