/*
 * Builds stock-count difference records by comparing counted detail rows against current book
 * stock, and lets one counted detail be reset for a recount. DoHZ and DoHZ_Standard_0 copy counted
 * rows into a staging table, back up the affected stock, fill in book values from wh_stock by a
 * per-storage-type matching rule, then write loss, gain and mismatch rows to
 * wh_stock_checkdifference and advance task and detail statuses. DoHZ_Standard_1 works the same
 * way from detail rows that already carry their book values, and DoHZ_Standard chooses between the
 * two by CheckType. CyHZ_New checks a second pair of task and detail tables, queues its difference
 * inserts as one batch and passes confirmation to Confirm_CY. Query helpers reply "0" with data
 * from row 1, "1" for no rows, or "-1" with a message, and the methods build two-element replies
 * of "0" on success and "1" or "-1" otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Odbc;

namespace WMSService.HZ.盘点.盘点差异汇总
{
  /// <summary>
  /// 物流信息服务平台
  /// </summary>
  public class create_checkdifference:HzTemplet
  {    
    /// <summary>
    /// Passed with a caught exception's stack trace to getErrorRowNow, so the log entry written by
    /// InLog can point to the failing place in this source file rather than only carrying the
    /// exception message.
    /// </summary>
    private string FileName = "create_checkdifference.cs";
    /// <summary>
    /// 处理盘点汇总业务的具体分支逻辑
    /// </summary>
    /// <param name="p_warehousecode">仓库编码</param>
    /// <param name="p_ordercode">盘点单号</param>
    /// <param name="p_makercode">制单人编码</param>
    /// <param name="DBNo">库标志</param>
    /// <param name="Language">语言</param>
    /// <returns></returns>
    public string[] DoHZ(string p_warehousecode, string p_ordercode, string p_makercode, string DBNo, string Language)
    {
        // Reply pair used by every exit of this method: element 0 is the status code ("0" success,
        // "1" a business rejection such as missing or finished work, "-1" a query or execution
        // error) and element 1 is the text shown to the caller.
        string[] rst = new string[2];
        // Quote doubling runs before trimming, so the instance fields set below hold escaped and
        // trimmed text, while the locals that later SQL strings are built from stay escaped but
        // untrimmed.
        p_warehousecode = SqlText(p_warehousecode);
        p_ordercode = SqlText(p_ordercode);
        p_makercode = SqlText(p_makercode);
        this.p_warehousecode = p_warehousecode.Trim();
        this.p_ordercode = p_ordercode.Trim();       
        this.p_makercode = p_makercode.Trim();         
        // _DBNo selects the database for OpenConnection further down; the helper calls made
        // outside the transaction receive the DBNo parameter directly instead.
        this._DBNo = DBNo;

        string sql = string.Empty;

        //将汇总盘点的业务分开,有的客户的对明细表数据的数据是按一个产品汇总的,有的客户的是按多个产品汇总的
        try
        {
            // Only detail rows still at status '1' are open for summarising. If none exist the
            // order either has no counted detail or was already summarised, and the method stops
            // with a localised text that GetPointInfo looks up by key, language and database.
            sql = "select ordercode from wh_stock_checkvouch_bom where warehousecode = '" + this.p_warehousecode + "' and ordercode='" + this.p_ordercode + "' and status='1'";
            string[,] p = _WMSService._QueryData(sql, DBNo);
            //盘点订单不存在的话
            if (p[0, 0] == "1")
            {
                rst[0] = "1";
                rst[1] = this.GetPointInfo("Business_PDNoDetail", Language, DBNo);
                return rst;
            }

            if (p[0, 0] == "-1")
            {
                rst[0] = "-1";
                // The raw error text and the failing SQL are returned to the caller inside the
                // message; nothing is written to the log on this path.
                rst[1] = "create_checkdifference.DoHZ,查询盘点明细失败" + p[0, 1] + " sql语句" + sql;
                return rst;
            }

            // Moves this maker's tasks of the order from '1' to '2' before the completeness check
            // below, so the check counts them as finished. Tasks of other makers keep their
            // status. The update runs outside any transaction, so it stays applied even if a later
            // step fails or rejects the order.
            sql = "update wh_stock_checktask_bom set status='2' where ordercode='" + p_ordercode + "' and status = '1' and warehousecode = '" + p_warehousecode + "' and makercode='" + p_makercode + "'";
            string[] pp = _WMSService.ExecSQL(sql, DBNo);

            // Only a "-1" result stops the run here; any other reply from ExecSQL lets the method
            // continue to the completeness check.
            if (pp[0] == "-1")
            {
                rst[0] = "-1";
                rst[1] = "create_checkdifference.DoHZ,生成盘点差异失败:" + pp[1] + " sql语句" + sql;
                return rst;
            }

            // Returns rows only when every task of the order is at status '2': the NOT IN subquery
            // removes the whole order as soon as any task is still '0' or '1' or already '3'.
            // Tasks in other statuses, such as 'X', do not block it. Example: statuses 2, 2 and X
            // pass; statuses 2 and 1 give no rows.
            sql = "select ordercode from wh_stock_checktask_bom where ordercode = '" + p_ordercode + "' and warehousecode = '" + p_warehousecode + "' and status = '2' and ordercode not in(  select ordercode from wh_stock_checktask_bom where ordercode = '" + p_ordercode + "' and status in('0','1','3') and warehousecode ='" + p_warehousecode + "')";
            string[,] pN = _WMSService._QueryData(sql, DBNo);

            //盘点订单不存在的话
            if (pN[0, 0] == "1")
            {
                // No rows means some task is unfinished or the order was already summarised; both
                // cases give the same localised message key.
                rst[0] = "1";
                rst[1] = this.GetPointInfo("Business_PDTaskIsDone", Language, DBNo);
                return rst;
            }

            if (pN[0, 0] == "-1")
            {
                rst[0] = "-1";
                rst[1] = "create_checkdifference.DoHZ,查询盘点任务失败" + pN[0, 1] + " sql语句" + sql;
                return rst;
            }

            // From here the work runs on one ODBC connection in two transactions: the first
            // rebuilds the staging rows and the stock backup and is committed on its own, the
            // second compares, writes the differences and advances statuses.
            using (OdbcConnection odbcConn = _WMSService.OpenConnection(_DBNo))
            {
                if (odbcConn != null)
                {
                    // The connection from OpenConnection is opened here, and every later statement
                    // of this block runs through odbcEx, which wraps it and holds the active
                    // transaction.
                    odbcConn.Open();
                    using (OdbcConnEx odbcEx = new OdbcConnEx(odbcConn))
                    {
                        try
                        {
                            //开启事务
                            odbcEx.BeginTraction();

                            // Clears staging rows left by an earlier run of the same order, so the
                            // insert below does not duplicate them when the summary is repeated.
                            odbcEx.commandText = "delete from  wh_stock_checkdifference_tmp where ordercode ='" + p_ordercode + "' and warehousecode = '" + p_warehousecode + "'";
                            odbcEx.ExecuteScalar();

                            // Copies each open detail row into staging as the counted side. The
                            // book columns start empty (ypalletcode and yinvcode '') with ynum 0,
                            // and cynum stays 0 until the final pass derives it. Rows that never
                            // match any stock keep these defaults and later surface as
                            // counted-only differences.
                            odbcEx.commandText = "insert into wh_stock_checkdifference_tmp (warehousecode,ownercode,ordercode,areacode,storagecode,ypalletcode,palletcode,barcode,yinvcode,invcode,producedate,expirydate,producenum,ynum,num,cynum,doman,cytype,erp_warehouseid) "
                                             + "select warehousecode,ownercode,ordercode,areacode,storagecode,'',     palletcode,barcode,''     ,invcode,producedate,expirydate,producenum,0,   num,0,      doman,'',erp_warehouseid   from wh_stock_checkvouch_bom" 
                                             + " where ordercode='" + p_ordercode + "' and warehousecode ='" + p_warehousecode + "'  and status='1'";
                            odbcEx.ExecuteScalar();

                            //带出盘点前备份表
                            odbcEx.commandText = "DELETE FROM wh_stock_checkbak WHERE ordercode='" + p_ordercode + "' and warehousecode = '" + p_warehousecode + "'";
                            odbcEx.ExecuteScalar();
                            // Snapshots every wh_stock row in the staged locations into
                            // wh_stock_checkbak, stamped with the order code, the current date in
                            // style 120 and the time in style 8. The delete just before makes a
                            // rerun replace the snapshot rather than add a second copy of it.
                            odbcEx.commandText = "insert into wh_stock_checkbak (ordercode,bakdate,baktime,id,ownercode,warehousecode,storagecode,palletcode,storagetype,inbatch,invcode,num,tasknum,package,qualitydaynum,producedate,expirydate,producenum,freezestatus,areacode,custcode)"
                                             + "  select '" + p_ordercode + "',convert(varchar(10),GETDATE(),120),CONVERT(varchar(10),  getdate() , 8 ),ID  ,ownercode,warehousecode,storagecode,palletcode,storagetype,inbatch,invcode,num,tasknum,package,qualitydaynum,producedate,expirydate,producenum,freezestatus,areacode,custcode from wh_stock ";
                            // The location filter reads the staging rows inserted moments earlier
                            // in the same transaction, so the snapshot covers exactly the
                            // locations that were counted for this order.
                            odbcEx.commandText += " where  storagecode in (select storagecode from wh_stock_checkdifference_tmp where ordercode ='" + p_ordercode + "' and warehousecode ='" + p_warehousecode + "')";
                            odbcEx.ExecuteScalar();

                            // Committing here makes the staging rows and the backup permanent, so
                            // they survive even when the difference pass below fails and rolls
                            // back.
                            odbcEx.Commit();

                            //开始临时执行事务
                            odbcEx.BeginTraction();

                            // Loads current book stock for the counted locations, with area and
                            // storage type from bd_storageinfo. A stock row qualifies only if some
                            // staging row of the same location has the same erp_warehouseid.
                            // Ordering by area and location only decides the processing order.
                            sql = "select b.areacode,b.storagetype,a.storagecode,a.palletcode,invcode,num,producedate,expirydate,producenum,a.ownercode,erp_warehouseid  from wh_stock a, bd_storageinfo  b ";
                            sql += " where  a.storagecode=b.storagecode and a.storagecode in (select storagecode from wh_stock_checkdifference_tmp where ordercode ='" + p_ordercode + "') ";
                            sql += " and a.erp_warehouseid in (select erp_warehouseid from wh_stock_checkdifference_tmp where ordercode ='" + p_ordercode + "' and storagecode = a.storagecode)";
                            sql += " and a.warehousecode='" + p_warehousecode + "' order by b.areacode,a.storagecode";

                            // A null list is treated as a query failure. An empty list just means
                            // no book stock in those locations, so the loop is skipped and every
                            // counted row later becomes a counted-only difference.
                            List<Hashtable> ids1S = odbcEx.QueryData(sql);
                            if (ids1S == null)
                            {
                                odbcEx.Rollback();
                                odbcConn.Close();
                                rst[0] = "-1";
                                rst[1] = "create_checkdifference.DoHZ,汇总出错，未能根据盘点单号查询到库存信息 sql语句" + sql;
                                return rst;
                            }
                            else if (ids1S.Count == 0)
                            {
                                
                            }
                            else
                            {
                                // For each book stock row, either fill the book (y-prefixed)
                                // columns of the matching staging rows, or, when nothing was
                                // counted for it, write a loss row straight into
                                // wh_stock_checkdifference. How a match is defined depends on the
                                // storage type of the location.
                                foreach (Hashtable htTmp1S in ids1S)
                                {
                                    // Values are escaped again because they are spliced into new
                                    // SQL statements; storagetype is only compared against
                                    // literals and never spliced, so it is kept as read.
                                    string areacode = SqlText(_pf.IfNull(htTmp1S["areacode"]));
                                    string storagetype = _pf.IfNull(htTmp1S["storagetype"]);
                                    string storagecode = SqlText(_pf.IfNull(htTmp1S["storagecode"]));
                                    string palletcode = SqlText(_pf.IfNull(htTmp1S["palletcode"]));
                                    string invcode = SqlText(_pf.IfNull(htTmp1S["invcode"]));
                                    string num = SqlText(_pf.IfNull(htTmp1S["num"]));
                                    string producedate = SqlText(_pf.IfNull(htTmp1S["producedate"]));
                                    string expirydate = SqlText(_pf.IfNull(htTmp1S["expirydate"]));
                                    string erp_warehouseid = SqlText(_pf.IfNull(htTmp1S["erp_warehouseid"]));
                                    string producenum = SqlText(_pf.IfNull(htTmp1S["producenum"]));
                                    string ownercode = SqlText(_pf.IfNull(htTmp1S["ownercode"]));

                                    // Storage type '02' first looks for a staging row with the
                                    // same location, item and pallet together.
                                    if (storagetype == "02")
                                    {
                                        sql = "select warehousecode from wh_stock_checkdifference_tmp ";
                                        sql += " where ordercode ='" + p_ordercode + "' and warehousecode  ='" + p_warehousecode + "' and storagecode='" + storagecode + "' and invcode='" + invcode + "' and palletcode='" + palletcode + "'";
                                        string[,] ds1S = _WMSService._QueryData(sql, odbcEx);
                                        // A '1' here means no staging row has this pallet with
                                        // this item, so this book stock was not counted in that
                                        // form.
                                        if (ds1S[0, 0] == "1")
                                        {
                                            //判断盘点明细表的库存中是否存在此托盘的数据
                                            sql = "select warehousecode from wh_stock_checkdifference_tmp ";
                                            // Looks for the same pallet counted in this location
                                            // under any item, to tell a missing pallet from a
                                            // pallet counted with a different item.
                                            sql += " where ordercode ='" + p_ordercode + "' and warehousecode  ='" + p_warehousecode + "' and  storagecode='" + storagecode + "' and palletcode='" + palletcode + "'";
                                            ds1S = _WMSService._QueryData(sql, odbcEx);
                                            if(ds1S[0,0] == "-1")
                                            {
                                                odbcEx.Rollback();
                                                rst[0] = "-1";
                                                rst[1] = "create_checkdifference.DoHZ,汇总盘点任务失败：" + ds1S[0, 1] + " sql语句" + sql;
                                                return rst;
                                            }
                                            else if (ds1S[0, 0] != "1")
                                            {
                                                sql = "update wh_stock_checkdifference_tmp set ypalletcode='" + palletcode + "' ";
                                                sql += " where ordercode ='" + p_ordercode + "' and storagecode='" + storagecode + "' and palletcode='" + palletcode + "' and warehousecode = '" + p_warehousecode + "'";
                                                odbcEx.commandText = sql;
                                                odbcEx.ExecuteScalar();
                                            }

                                            // Loss row with cytype '1': the book side is filled,
                                            // the counted pallet, item and batch columns are
                                            // empty, num is 0 and cynum the negated book quantity.
                                            // Example: 12 units on the pallet give ynum 12, num 0
                                            // and cynum 0-12. It is written whether or not the
                                            // pallet turned up under another item.
                                            sql = "insert into wh_stock_checkdifference (warehousecode   ,yownercode   ,purdate, areacode,  storagecode,  ypalletcode,  palletcode,  yinvcode,  invcode,  yproducedate, producedate,  yexpirydate,   expirydate,   yproducenum,producenum,   ynum,num,cynum,cytype,doman,ordercode,erp_corp,erp_warehouseid) ";
                                            sql += " values ('" + p_warehousecode + "','" + ownercode + "',CONVERT(varchar(10),GETDATE(),120),'" + areacode + "','" + storagecode + "','" + palletcode + "','','" + invcode + "','','" + producedate + "','','" + expirydate + "','','" + producenum + "','',";
                                            sql += num + ",0, 0-" + num + ",  '1' ,'" + p_makercode + "','" + p_ordercode + "','" + ownercode + "','" + erp_warehouseid + "')";
                                            odbcEx.commandText = sql;
                                            odbcEx.ExecuteScalar();
                                        }
                                        else if (ds1S[0, 0] == "-1")  //判断查询语句是否出错
                                        {
                                            odbcEx.Rollback();
                                            rst[0] = "-1";
                                            rst[1] = "create_checkdifference.DoHZ,汇总盘点差异失败：" + ds1S[0, 1] + "sql语句" + sql;
                                            return rst;
                                        }
                                        else
                                        {
                                            // A match copies the book values onto every staging
                                            // row with this location, item and pallet, making ynum
                                            // the stock quantity and ypalletcode equal to
                                            // palletcode, so the final pass compares quantity and
                                            // batch data only.
                                            sql = "update wh_stock_checkdifference_tmp set yownercode='" + ownercode + "',ypalletcode='" + palletcode + "',yinvcode='" + invcode + "',ynum=" + num + ",yproducedate='" + producedate + "',yexpirydate='" + expirydate + "',yproducenum='" + producenum + "'  where ordercode ='" + p_ordercode + "' and storagecode='" + storagecode + "' and invcode='" + invcode + "' and palletcode='" + palletcode + "' and warehousecode = '" + p_warehousecode + "'";
                                            odbcEx.commandText = sql;
                                            odbcEx.ExecuteScalar();
                                        }
                                    }
                                    else if (storagetype == "05")
                                    {                
                                        // Storage type '05' matches on location, item, batch
                                        // number, production date and expiry date, so a different
                                        // batch of the same item in the same location counts as
                                        // unmatched stock.
                                        sql = " select warehousecode from wh_stock_checkdifference_tmp where ordercode ='" + p_ordercode + "' and warehousecode='" + p_warehousecode + "' and storagecode='" + storagecode + "' and invcode='" + invcode + "' and producenum = '" + producenum + "' and producedate = '" + producedate + "' and expirydate = '" + expirydate + "'";

                                        string[,] ds1S = _WMSService._QueryData(sql, odbcEx);
                                        //如果查询出来的表中没有数据
                                        if (ds1S[0, 0] == "1")
                                        {
                                            // Unmatched '05' stock becomes a loss row built like
                                            // the pallet case, with num 0 and cynum the negated
                                            // quantity, but with cytype '2'.
                                            sql = "insert into wh_stock_checkdifference (warehousecode   ,yownercode   ,purdate, areacode,  storagecode,  ypalletcode,  palletcode,  yinvcode,  invcode,  yproducedate, producedate,  yexpirydate,   expirydate,   yproducenum,producenum,   ynum,num,cynum,cytype,doman,ordercode,erp_corp,erp_warehouseid) ";
                                            sql += " values ('" + p_warehousecode + "','" + ownercode + "',CONVERT(varchar(10),GETDATE(),120),'" + areacode + "','" + storagecode + "','" + palletcode + "','','" + invcode + "','','" + producedate + "','','" + expirydate + "','','" + producenum + "','',";
                                            sql += num + ",0, 0-" + num + ",  '2' ,'" + p_makercode + "','" + p_ordercode + "','" + ownercode + "','" + erp_warehouseid + "')";                        
                                            odbcEx.commandText = sql;
                                            odbcEx.ExecuteScalar();
                                        }
                                        else if (ds1S[0,0] == "-1")  //判断查询语句是否出错
                                        {
                                            odbcEx.Rollback();
                                            rst[0] = "1";
                                            rst[1] = "create_checkdifference.DoHZ,汇总盘点任务失败：" + ds1S[0, 1] + " sql语句" + sql;
                                            return rst;
                                        }
                                        else
                                        {
                                            // Writes the book values onto staging rows with the
                                            // same item and batch attributes; unlike the '02'
                                            // branch it leaves ypalletcode empty, which the final
                                            // pass ignores because the pallet check there applies
                                            // to type '02' only.
                                            sql = "update wh_stock_checkdifference_tmp set yownercode='" + ownercode + "',yinvcode='" + invcode + "',ynum=" + num + ",yproducedate='" + producedate + "',yexpirydate='" + expirydate + "',yproducenum='" + producenum + "'  where ordercode ='" + p_ordercode + "' and warehousecode = '" + p_warehousecode + "' and storagecode='" + storagecode + "' and invcode='" + invcode + "' and producedate='" + producedate + "'and expirydate='" + expirydate + "'and producenum='" + producenum + "'";
                                            odbcEx.commandText = sql;
                                            odbcEx.ExecuteScalar();
                                        }
                                    }
                                    else
                                    {
                                        // Every other storage type matches on location and item
                                        // alone, so pallet and batch attributes play no part in
                                        // deciding whether the stock was counted.
                                        sql = " select warehousecode from wh_stock_checkdifference_tmp where ordercode ='" + p_ordercode + "' and warehousecode='" + p_warehousecode + "'and  storagecode='" + storagecode + "' and invcode='" + invcode + "' ";
                                        string[,] ds = _WMSService._QueryData(sql, odbcEx);
                                        if (ds[0, 0] == "1")
                                        {
                                            sql = "insert into wh_stock_checkdifference (warehousecode   ,yownercode   ,purdate, areacode,  storagecode,  ypalletcode,  palletcode,  yinvcode,  invcode,  yproducedate, producedate,  yexpirydate,   expirydate,   yproducenum,producenum,   ynum,num,cynum,cytype,doman,ordercode,erp_corp,erp_warehouseid) values ('" + p_warehousecode + "','" + ownercode + "',CONVERT(varchar(10),GETDATE(),120),'" + areacode + "','" + storagecode + "','" + palletcode + "','','" + invcode + "','','" + producedate + "','','" + expirydate + "','','" + producenum + "','',";
                                            sql += num + ",0, 0-" + num + ",  '2' ,'" + p_makercode + "','" + p_ordercode + "','" + ownercode + "','" + erp_warehouseid + "')";
                                            odbcEx.commandText = sql;
                                            odbcEx.ExecuteScalar();
                                        }
                                        else if (ds[0, 0] == "-1")
                                        {
                                            odbcEx.Rollback();
                                            rst[0] = "1";
                                            rst[1] = "create_checkdifference.DoHZ,汇总盘点差异失败：" + ds[0, 1] + " sql语句" + sql;
                                            return rst;
                                        }
                                        else
                                        {
                                            // Every staging row of this location and item receives
                                            // the book values, whatever their own pallet or batch
                                            // fields, and the final pass then reports any batch
                                            // field that differs.
                                            sql = "update wh_stock_checkdifference_tmp set yownercode='" + ownercode + "',yinvcode='" + invcode + "',ynum=" + num + ",yproducedate='" + producedate + "',yexpirydate='" + expirydate + "',yproducenum='" + producenum + "'  where ordercode ='" + p_ordercode + "' and warehousecode ='" + p_warehousecode + "' and  storagecode='" + storagecode + "' and invcode='" + invcode + "'";
                                            odbcEx.commandText = sql;
                                            odbcEx.ExecuteScalar();
                                        }
                                    }

                                }
                            }

                            //最后统计wh_stock_checkdifference_tmp计算出差异,再保存到wh_stock_checkdifference表
                            sql = "select areacode,storagecode,isnull(ypalletcode,'') as ypalletcode,isnull(palletcode,'') as palletcode,barcode,yinvcode,invcode, yproducedate,producedate,yexpirydate,expirydate,yproducenum,producenum,isnull(ynum,0) as ynum,isnull(num,0) as num,(isnull(num,0)-isnull(ynum,0)) as cynum,doman, (select top 1 storagetype from bd_storageinfo where bd_storageinfo.storagecode = wh_stock_checkdifference_tmp.storagecode) as storagetype,ownercode,yownercode,erp_warehouseid from wh_stock_checkdifference_tmp where ordercode ='" + p_ordercode + "' and warehousecode  ='" + p_warehousecode + "' order by areacode,storagecode";                    

                            // Reads staging back with null pallets turned into '' and null
                            // quantities into 0, with cynum computed as counted minus book, plus
                            // the first storage type found for each location. Example: ynum 10 and
                            // num 7 give cynum -3.
                            List<Hashtable> ids = odbcEx.QueryData(sql);
                            if (ids == null)
                            {
                                odbcEx.Rollback();
                                odbcConn.Close();
                                rst[0] = "-1";
                                rst[1] = "create_checkdifference.DoHZ,汇总出错,查询wh_stock_checkdifference_tmp信息失败，SQL语句" + sql;
                                return rst;
                            }

                            //当没有数据时
                            if (ids.Count == 0)
                            {
                                // With no staging rows at all the method returns success here,
                                // skipping the status updates and the staging cleanup further
                                // down.
                                odbcConn.Close();
                                rst[0] = "0";
                                rst[1] = "汇总成功";
                                return rst;
                            }

                            // Classifies each staging row in order: a pallet mismatch on type
                            // '02', then an item mismatch, then any quantity or batch mismatch.
                            // Rows equal on all compared fields write nothing, so matched stock
                            // leaves no difference row.
                            foreach (Hashtable htTmp in ids)
                            {
                                string areacode = SqlText(_pf.IfNull(htTmp["areacode"]));
                                string storagecode = SqlText(_pf.IfNull(htTmp["storagecode"]));

                                //原单物料的托盘
                                string yio_ypalletcode = SqlText(_pf.IfNull(htTmp["ypalletcode"]));
                                //盘点托盘
                                string io_palletcode = SqlText(_pf.IfNull(htTmp["palletcode"]));

                                //原单物料编码
                                string yio_invcode = SqlText(_pf.IfNull(htTmp["yinvcode"]));
                                //物料编码
                                string io_invcode = SqlText(_pf.IfNull(htTmp["invcode"]));

                                //原单物料的生产日期
                                string yio_producedate = SqlText(_pf.IfNull(htTmp["yproducedate"]));
                                string yio_expirydate = SqlText(_pf.IfNull(htTmp["yexpirydate"]));
                                string yio_producenum = SqlText(_pf.IfNull(htTmp["yproducenum"]));

                                string io_producedate = SqlText(_pf.IfNull(htTmp["producedate"]));
                                string io_expirydate = SqlText(_pf.IfNull(htTmp["expirydate"]));
                                string io_producenum = SqlText(_pf.IfNull(htTmp["producenum"]));

                                string yio_num = SqlText(_pf.IfNull(htTmp["ynum"]));
                                string io_num = SqlText(_pf.IfNull(htTmp["num"]));
                                string cy_num = SqlText(_pf.IfNull(htTmp["cynum"]));
                                string storagetype = _pf.IfNull(htTmp["storagetype"]);
                                
                                string ownercode = SqlText(_pf.IfNull(htTmp["ownercode"]));
                                string yownercode = SqlText(_pf.IfNull(htTmp["yownercode"]));
                                string erp_warehouseid = SqlText(_pf.IfNull(htTmp["erp_warehouseid"]));
                                
                                // A pallet mismatch on type '02' writes one row with cytype '0'
                                // and the computed cynum. Example: a pallet counted with 5 units
                                // but absent from stock keeps ypalletcode '' against its
                                // palletcode, giving ynum 0, num 5 and cynum 5.
                                if (storagetype == "02" && yio_ypalletcode != io_palletcode)
                                {
                                    sql = "insert into wh_stock_checkdifference (warehousecode   ,ownercode   ,purdate, areacode,  storagecode,  ypalletcode,  palletcode,  yinvcode,  invcode,  yproducedate, producedate,  yexpirydate,   expirydate,   yproducenum,producenum,   ynum,num,cynum,cytype,doman,ordercode,erp_corp,yownercode,erp_warehouseid)  values (" +
                                          "'" + p_warehousecode + "','" + ownercode + "',CONVERT(varchar(10),GETDATE(),120),'" + areacode + "','" + storagecode + "','" + yio_ypalletcode + "','" + io_palletcode + "','" + yio_invcode + "','" + io_invcode + "','" + yio_producedate + "','" + io_producedate + "','" + yio_expirydate + "','" + io_expirydate + "','" + yio_producenum + "','" + io_producenum + "'," + yio_num + "," + io_num + ", " + cy_num + ",  '0' ,'" + p_makercode + "','" + p_ordercode + "','" + ownercode + "','" + yownercode + "','" + erp_warehouseid + "')";
                                    odbcEx.commandText = sql;
                                    odbcEx.ExecuteScalar();
                                }
                                else if (yio_invcode != io_invcode)
                                {
                                    sql = "insert into wh_stock_checkdifference (warehousecode   ,ownercode   ,purdate, areacode,  storagecode,  ypalletcode,  palletcode,  yinvcode,  invcode,  yproducedate, producedate,  yexpirydate,   expirydate,   yproducenum,producenum,   ynum,num,cynum,cytype,doman,ordercode,erp_corp,yownercode,erp_warehouseid)  values (" +
                                          "'" + p_warehousecode + "','" + ownercode + "',CONVERT(varchar(10),GETDATE(),120),'" + areacode + "','" + storagecode + "','" + yio_ypalletcode + "','" + io_palletcode + "','" + yio_invcode + "','" + io_invcode + "','" + yio_producedate + "','" + io_producedate + "','" + yio_expirydate + "','" + io_expirydate + "','" + yio_producenum + "','" + io_producenum + "'," + yio_num + "," + io_num + ", " + cy_num + ",  '2' ,'" + p_makercode + "','" + p_ordercode + "','" + ownercode + "','" + yownercode + "','" + erp_warehouseid + "')";
                                    odbcEx.commandText = sql;
                                    odbcEx.ExecuteScalar();
                                }
                                else if (yio_num != io_num || yio_invcode != io_invcode || yio_producedate != io_producedate || yio_expirydate != io_expirydate || yio_producenum != io_producenum)
                                {
                                    // Reversal row: ynum is the book quantity, num 0 and cynum its
                                    // negation, cytype '2'. Example: book 10 and counted 8 give
                                    // 10, 0 and -10.
                                    sql = "insert into wh_stock_checkdifference (warehousecode   ,ownercode   ,purdate, areacode,  storagecode,  ypalletcode,  palletcode,  yinvcode,  invcode,  yproducedate, producedate,  yexpirydate,   expirydate,   yproducenum,producenum,   ynum,num,cynum,cytype,doman,ordercode,erp_corp,yownercode,erp_warehouseid)  values (" +
                                          "'" + p_warehousecode + "','" + ownercode + "',CONVERT(varchar(10),GETDATE(),120),'" + areacode + "','" + storagecode + "','" + yio_ypalletcode + "','" + io_palletcode + "','" + yio_invcode + "','" + io_invcode + "','" + yio_producedate + "','" + io_producedate + "','" + yio_expirydate + "','" + io_expirydate + "','" + yio_producenum + "','" + io_producenum + "'," + yio_num + ",0, 0-" + yio_num + ",  '2' ,'" + p_makercode + "','" + p_ordercode + "','" + ownercode + "','" + yownercode + "','" + erp_warehouseid + "')";
                                    odbcEx.commandText = sql;
                                    odbcEx.ExecuteScalar();

                                    // Addition row: ynum 0 while num and cynum both hold the
                                    // counted quantity, cytype '1'. Continuing the example it
                                    // writes 0, 8 and 8, so the two rows net to -2.
                                    sql = "insert into wh_stock_checkdifference (warehousecode   ,ownercode   ,purdate, areacode,  storagecode,  ypalletcode,  palletcode,  yinvcode,  invcode,  yproducedate, producedate,  yexpirydate,   expirydate,   yproducenum,producenum,   ynum,num,cynum,cytype,doman,ordercode,erp_corp,yownercode,erp_warehouseid)  values (" +
                                    "'" + p_warehousecode + "','" + ownercode + "',CONVERT(varchar(10),GETDATE(),120),'" + areacode + "','" + storagecode + "','" + yio_ypalletcode + "','" + io_palletcode + "','" + yio_invcode + "','" + io_invcode + "','" + yio_producedate + "','" + io_producedate + "','" + yio_expirydate + "','" + io_expirydate + "','" + yio_producenum + "','" + io_producenum + "',0,"+ io_num + ", " + io_num + ",  '1' ,'" + p_makercode + "','" + p_ordercode + "','" + ownercode + "','" + yownercode + "','" + erp_warehouseid + "')";
                                    odbcEx.commandText = sql;
                                    odbcEx.ExecuteScalar();
                                }
                            }

                            // 修改盘点任务单生成差异
                            sql = "update wh_stock_checkvouch_bom set status='2' where warehousecode ='" + p_warehousecode + "' and ordercode='" + p_ordercode + "' and status='1'";
                            // Marks the summarised detail rows as '2', so a later call of DoHZ
                            // finds no row at status '1' and stops at its first check.
                            odbcEx.commandText = sql;
                            odbcEx.ExecuteScalar();

                            //当根据订单生成了差异后,将任务的状态改为3和解冻状态和库位数据 为 0
                            //查询盘点差异表中是否有值
                            sql = " select ordercode from wh_stock_checkdifference where ordercode='" + p_ordercode + "' and warehousecode = '" + p_warehousecode + "' ";
                            // The lookup runs through odbcEx inside the open transaction, so it
                            // sees the rows inserted above. The block below runs on '1', the reply
                            // that earlier checks in this method treat as no rows found.
                            string[,] p_tmp = _WMSService._QueryData(sql, odbcEx);
                            if (p_tmp[0, 0] == "1")
                            {
                                //有库存则将相应的库存解冻
                                sql = "update bd_storageinfo set freezestatus='0',freezetype='' where warehousecode ='" + p_warehousecode + "' and  storagecode in (select storagecode from wh_stock_checktask_bom where ordercode='" + p_ordercode + "' and status<>'X' )";
                                // Clears the freeze flag and freeze type of every location that
                                // has a task of this order not set to 'X'.
                                odbcEx.commandText = sql;
                                odbcEx.ExecuteScalar();

                                //有库存则将相应的库存解冻
                                sql = "update wh_stock set freezestatus='0' where warehousecode ='" + p_warehousecode + "' and  storagecode in (select storagecode from wh_stock_checktask_bom where ordercode='" + p_ordercode + "' and status<>'X' )";
                                odbcEx.commandText = sql;
                                // Unfreezes the stock rows in the same set of locations, again
                                // chosen through the order's tasks that are not 'X'.
                                odbcEx.ExecuteScalar();

                                //将盘点任务单置为3
                                sql = "update wh_stock_checktask_bom set status='3' where warehousecode ='" + p_warehousecode + "' and  ordercode='" + p_ordercode + "'";
                                // Order matters: tasks and details move to '3' first, then tasks
                                // whose location has no detail row for this order are overwritten
                                // to 'X', so those locations end as 'X' instead of '3'.
                                odbcEx.commandText = sql;
                                odbcEx.ExecuteScalar();

                                sql = "update wh_stock_checkvouch_bom set status='3' where warehousecode ='" + p_warehousecode + "' and  ordercode='" + p_ordercode + "'";
                                odbcEx.commandText = sql;
                                odbcEx.ExecuteScalar();

                                //将剩余的库位状态置X--不清楚原来的库位数据是否有效
                                sql = "update wh_stock_checktask_bom set status='X' where warehousecode ='" + p_warehousecode + "' and  ordercode='" + p_ordercode + "' and storagecode not in(select storagecode from wh_stock_checkvouch_bom where ordercode='" + p_ordercode + "' )";
                                odbcEx.commandText = sql;
                                // The NOT IN subquery picks details by order code only, without a
                                // warehouse filter.
                                odbcEx.ExecuteScalar();
                            }
                            else if (p_tmp[0, 0] == "-1")
                            {
                                odbcEx.Rollback();
                                rst[0] = "-1";
                                rst[1] = "create_checkdifference.DoHZ,汇总盘点任务失败：" + p_tmp[0, 1] + " sql语句" + sql;
                                return rst;
                            }

                            sql = "delete from  wh_stock_checkdifference_tmp where ordercode ='" + p_ordercode + "' and warehousecode = '" + p_warehousecode + "'";
                            // Staging rows are removed inside the second transaction, so they
                            // disappear only if the whole difference pass commits; after a
                            // rollback they remain for the next run, which clears them first.
                            odbcEx.commandText = sql;
                            odbcEx.ExecuteScalar();

                            odbcEx.Commit();
                        }
                        catch (Exception e)
                        {
                            // Rollback undoes only the second transaction; the staging rows and
                            // the stock backup committed earlier stay in place.
                            odbcEx.Rollback();
                            odbcConn.Close();
                            rst[0] = "-1";
                            rst[1] = "汇总失败";
                            // The exception detail goes only to the log through InLog; the caller
                            // receives the generic failure text.
                            InLog("汇总失败,抛出异常", this.getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message, p_makercode, DBNo);
                            return rst;
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Catches exceptions raised outside the transactional block, such as in the
            // pre-checks, the status update or opening the connection.
            rst[0] = "-1";
            rst[1] = "汇总失败";
            InLog("汇总失败,抛出异常", this.getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message, p_makercode, DBNo);
            return rst;
        }

        rst[0] = "0";
        rst[1] = "汇总成功";
        return rst;
    }

    /// <summary>
    /// 处理盘点汇总业务的具体分支逻辑
    /// </summary>
    /// <param name="p_warehousecode">库存编码</param>
    /// <param name="p_ordercode">盘点单号</param>
    /// <param name="p_makercode">制单人编码</param>
    /// <param name="remark">备注说明</param>
    /// <param name="DBNo">库标志</param>
    /// <param name="Language">语言</param>
    /// <returns></returns>
    public string[] CyHZ_New(string p_warehousecode, string p_ordercode, string p_makercode, string remark, string DBNo, string Language)
    {
        // Reply pair with the same meaning as in DoHZ: "0" success, "1" a rejection the caller can
        // act on, "-1" an error that is also logged.
        string[] rst = new string[2];
        p_warehousecode = SqlText(p_warehousecode);
        p_ordercode = SqlText(p_ordercode);
        p_makercode = SqlText(p_makercode);
        // remark is escaped as well because it is spliced into the last update of the batch.
        remark = SqlText(remark);
        this.p_warehousecode = p_warehousecode.Trim();
        this.p_ordercode = p_ordercode.Trim();
        this.p_makercode = p_makercode.Trim();
        this._DBNo = DBNo;
        // Collects every write of this method as SQL text; nothing changes in the database until
        // ExecSQLS runs the whole list in one call near the end.
        List<string> arrayString = new List<string>();
        string sql = string.Empty;

        //将汇总盘点的业务分开,有的客户的对明细表数据的数据是按一个产品汇总的,有的客户的是按多个产品汇总的
        try
        {
            // Distinct task statuses of the order, sorted as text, so row 1 holds the smallest.
            // Example: statuses 2 and 3 put '2' in row 1 and the run continues; statuses 1 and 2
            // put '1' there and it stops.
            sql = "select distinct status from wh_stock_checktask_bom_bom where ordercode='" + p_ordercode + "' and warehousecode='" + p_warehousecode + "' order by status ";
            string[,] sS = _WMSService._QueryData(sql, DBNo);
            if (sS[0, 0] == "0")
            {
                // Only row 1 is inspected. A smallest status of '0' or '1' means unfinished work
                // and '3' means everything is already stocked; any other value, such as '2', falls
                // through to the next checks.
                if (sS[1, 0] == "1")
                {
                    rst[0] = "1";
                    rst[1] = "该盘点任务单任务中有尚未全部盘点完成，不能确认差异";
                    return rst;
                }
                else if (sS[1, 0] == "3")
                {
                    rst[0] = "1";
                    rst[1] = "该盘点任务已生全部成库存，无需确认差异";
                    return rst;
                }
                else  if (sS[1, 0] == "0")
                {
                    rst[0] = "1";
                    rst[1] = "该盘点任务单任务中有尚未盘点的明细，不能确认差异";
                    return rst;
                }                  
            }
            else
            {
                // '1' means the order has no task rows at all in this table.
                if (sS[0, 0] == "1")
                {
                    rst[0] = "1";
                    rst[1] = "该盘点单号无明细，请检查";
                    return rst;
                }
                else if (sS[0, 0] == "-1")
                {
                    rst[0] = "-1";
                    rst[1] = "create_checkdifference.CyHZ_New,查询盘点明细失败" + sS[0, 1] + " sql语句" + sql;
                    return rst;
                }
            }
            
            //检测是否有盘点明细还是待盘点
            sql = "select ordercode from wh_stock_checkvouch_bom_bom where warehousecode = '" + this.p_warehousecode + "' and ordercode='" + this.p_ordercode + "' and status not in ('2','3')";
            // Any detail row of this order in a status other than '2' or '3' blocks confirmation;
            // a '0' reply means at least one such row was found.
            string[,] p = _WMSService._QueryData(sql, DBNo);
            if (p[0,0] == "0")
            {
                rst[0] = "1";
                rst[1] = "盘点单" + p_ordercode + "的盘点明细状态异常，无法确认差异";
                return rst;
            }
            else if(p[0,0] == "-1")
            {
                rst[0] = "-1";
                rst[1] = "检测盘点明细状态失败，请重试";
                // The failure is logged through InLog. If logging itself fails, both the original
                // error and the logging error are appended to the reply so neither is lost.
                string[] tmp21 = this.InLog("create_checkdifference.CyHZ_New,查询盘点明细状态失败", "查询盘点明细状态失败" + p[0, 1] + " sql语句" + sql, p_makercode, DBNo);
                if (tmp21[0] != "0")
                {
                    rst[0] = "-1";
                    rst[1] = rst[1] + "  记录系统错误信息失败,本次错误信息为:" + p[0,1] + " 记录错误信息失败的错误为:" + tmp21[1];
                }
                return rst;
            }

            //检测产品是否齐套
            sql = "select distinct dbo.getinvname(invcode_f)+',' from getPDCY('" + p_ordercode + "') where mincynum<>0 and isnull(invcode_f,'')<>'' for xml path('')";
            // getPDCY is queried for items with a non-zero mincynum and a non-empty invcode_f; FOR
            // XML PATH('') joins their names, each followed by a comma, into one value in row 1.
            string[,] pP = _WMSService._QueryData(sql, DBNo);
            if (pP[0, 0] == "0")
            {
                rst[0] = "1";
                // Drops the trailing comma from the joined names. Example: 'A,B,' becomes 'A,B'.
                rst[1] = "盘点单" + p_ordercode + "中以下产品不齐套：" + pP[1, 0].Substring(0,pP[1, 0].Length-1);
                return rst;
            }
            else if (pP[0, 0] == "-1")
            {
                rst[0] = "-1";
                rst[1] = "检测产品齐套性失败";
                string[] tmp21 = this.InLog("create_checkdifference.CyHZ_New,检测产品齐套性失败", "检测产品齐套性失败" + pP[0, 1] + " sql语句" + sql, p_makercode, DBNo);
                if (tmp21[0] != "0")
                {
                    rst[0] = "-1";
                    rst[1] = rst[1] + "  记录系统错误信息失败,本次错误信息为:" + pP[0, 1] + " 记录错误信息失败的错误为:" + tmp21[1];
                }
                return rst;
            }

            // Holders for one row of the main query below; each loop pass overwrites all of them
            // before use, so no value carries over between rows.
            string ownercode = string.Empty;
            string areacode = string.Empty;
            string storagecode = string.Empty;
            string palletcode = string.Empty;
            string barcode = string.Empty;
            string invcode = string.Empty;
            string producedate = string.Empty;
            string expirydate = string.Empty;
            string producenum = string.Empty;
            string stocknum = string.Empty;
            string stockid = string.Empty;
            string cy_num = string.Empty;
            string doman = string.Empty;
            string producedate_old = string.Empty;
            string bomcode = string.Empty;
            string invcode_f = string.Empty;
            string dodate = string.Empty;
            string dotime = string.Empty;
            string erp_warehouseid = string.Empty;
            string expirydate_old= string.Empty;
            string producenum_old = string.Empty;
            string checktype = string.Empty;
            string deptcode = string.Empty;


            // Joins counted detail rows at status '2' to their stock row by stockid. A missing
            // link gives stockid -1, book quantity 0 and empty book date, expiry and batch. a.num
            // is the counted quantity. Columns are read by position, so this select order must
            // match the indexes in the loop.
            sql = "select a.ownercode,a.areacode,a.storagecode,a.palletcode,a.barcode,a.invcode,a.producedate,a.expirydate,a.producenum,isnull(b.num,0), isnull(a.stockid,-1),a.num,a.doman,isnull(b.producedate,''),bomcode,invcode_f,dodate,dotime,a.erp_warehouseid,isnull(b.expirydate,''),isnull(b.producenum,''),a.checktype,a.deptcode   from wh_stock_checkvouch_bom_bom a left join  wh_stock b on a.stockid=b.id where a.ordercode='" + p_ordercode + "' and a.warehousecode ='" + p_warehousecode + "'  and a.status='2'";
            string[,] pp = _WMSService._QueryData(sql, DBNo);
            if (pp[0, 0] == "0")
            {
                // The batch starts by deleting the order's old difference rows, so a rerun
                // replaces them. This delete is also why a list count of 1 below means that no
                // difference row was queued.
                sql = "delete from wh_stock_checkdifference_bom where ordercode='" + p_ordercode + "'";
                arrayString.Add(sql);
                // Row 0 holds the helper's status code, so data rows start at index 1.
                for (int i = 1; i < pp.GetLongLength(0); i++)
                {
                    ownercode = SqlText(pp[i, 0]);
                    areacode = SqlText(pp[i, 1]);
                    storagecode = SqlText(pp[i, 2]);
                    palletcode = SqlText(pp[i, 3]);
                    barcode = SqlText(pp[i, 4]);
                    invcode = SqlText(pp[i, 5]);
                    producedate = SqlText(pp[i, 6]);
                    expirydate = SqlText(pp[i, 7]);
                    producenum = SqlText(pp[i, 8]);
                    // stocknum receives the book quantity from wh_stock, and cy_num receives the
                    // counted quantity a.num.
                    stocknum = SqlText(pp[i, 9]);
                    stockid = SqlText(pp[i, 10]);
                    cy_num = SqlText(pp[i, 11]);
                    doman = SqlText(pp[i, 12]);
                    producedate_old = SqlText(pp[i, 13]);
                    bomcode = SqlText(pp[i, 14]);
                    invcode_f = SqlText(pp[i, 15]);
                    dodate = SqlText(pp[i, 16]);
                    dotime = SqlText(pp[i, 17]);
                    erp_warehouseid = SqlText(pp[i, 18]);
                    expirydate_old = SqlText(pp[i, 19]);
                    producenum_old = SqlText(pp[i, 20]);
                    checktype = SqlText(pp[i, 21]);
                    deptcode = SqlText(pp[i, 22]);

                    // The detail row is linked to an existing stock record.
                    if (stockid !="-1")
                    {
                        // Only the production date is compared with the stock record. A changed
                        // date turns the line into a full loss of the book quantity plus, if
                        // anything was counted, a full gain under the new date.
                        if (producedate != producedate_old)
                        {
                            //盘亏
                            sql = "insert into wh_stock_checkdifference_bom (warehousecode,ownercode,ordercode,areacode,storagecode,palletcode,barcode,invcode,producedate,expirydate,producenum,stocknum,stockid,N_num,cy_num,doman,dodate,dotime,bomcode,invcode_f,erp_warehouseid,hzman,hzdate,hztime,status,checktype,deptcode) values('"
                                                + p_warehousecode + "','"
                                                + ownercode + "','"
                                                + p_ordercode + "','"
                                                + areacode + "','"
                                                + storagecode + "','"
                                                + palletcode + "','"
                                                + barcode + "','"
                                                + invcode + "','"
                                                + producedate_old + "','"
                                                + expirydate_old + "','"
                                                + producenum_old + "',"
                                                + stocknum + ",'"
                                                + stockid + "',0,-"
                                                + stocknum + ",'"
                                                + doman + "','"
                                                + dodate + "','"
                                                + dotime + "','"
                                                + bomcode + "','"
                                                + invcode_f + "','"
                                                + erp_warehouseid + "','"
                                                + p_makercode + "',convert(varchar(10),getdate(),120),convert(varchar(8),getdate(),114),'0','"
                                                + checktype + "','"
                                                + deptcode + "')";
                            // Loss row: the stock's own date, expiry and batch, stocknum the book
                            // quantity, N_num 0 and cy_num its negation. Example: 10 in stock
                            // gives stocknum 10, N_num 0 and cy_num -10.
                            arrayString.Add(sql);

                            // Gain row only for a non-zero count. It carries the counted date and
                            // batch, stocknum 0, stockid -1, and both N_num and cy_num equal to
                            // the count. A non-numeric count makes decimal.Parse throw, which ends
                            // in the outer catch.
                            if (decimal.Parse(cy_num) != 0)
                            {
                                //盘盈
                                sql = "insert into wh_stock_checkdifference_bom (warehousecode,ownercode,ordercode,areacode,storagecode,palletcode,barcode,invcode,producedate,expirydate,producenum,stocknum,stockid,N_num,cy_num,doman,dodate,dotime,bomcode,invcode_f,erp_warehouseid,hzman,hzdate,hztime,status,checktype,deptcode) values('"
                                + p_warehousecode + "','"
                                + ownercode + "','"
                                + p_ordercode + "','"
                                + areacode + "','"
                                + storagecode + "','"
                                + palletcode + "','"
                                + barcode + "','"
                                + invcode + "','"
                                + producedate + "','"
                                + expirydate + "','"
                                + producenum + "',0,-1,"
                                + cy_num + ","
                                + cy_num + ",'"
                                + doman + "','"
                                + dodate + "','"
                                + dotime + "','"
                                + bomcode + "','"
                                + invcode_f + "','"
                                + erp_warehouseid + "','" +
                                  p_makercode + "',convert(varchar(10),getdate(),120),convert(varchar(8),getdate(),114),'0','"
                                + checktype + "','"
                                + deptcode + "')";
                                arrayString.Add(sql);
                            }

                        }
                        else
                        {
                            // Same production date: quantities are compared as text. A mismatch
                            // writes one row whose N_num is the count and whose cy_num is the SQL
                            // expression count minus book. Example: counted 7 with book 10 is
                            // written as 7-10 and stored as -3.
                            if (stocknum != cy_num)
                            {
                                sql = "insert into wh_stock_checkdifference_bom (warehousecode,ownercode,ordercode,areacode,storagecode,palletcode,barcode,invcode,producedate,expirydate,producenum,stocknum,stockid,N_num,cy_num,doman,dodate,dotime,bomcode,invcode_f,erp_warehouseid,hzman,hzdate,hztime,status,checktype,deptcode) values('"
                                                + p_warehousecode + "','"
                                                + ownercode + "','"
                                                + p_ordercode + "','"
                                                + areacode + "','"
                                                + storagecode + "','"
                                                + palletcode + "','"
                                                + barcode + "','"
                                                + invcode + "','"
                                                + producedate + "','"
                                                + expirydate + "','"
                                                + producenum + "',"
                                                + stocknum + ",'"
                                                + stockid + "',"
                                                + cy_num + ","
                                                + cy_num + "-"
                                                + stocknum + ",'"
                                                + doman + "','"
                                                + dodate + "','"
                                                + dotime + "','"
                                                + bomcode + "','"
                                                + invcode_f + "','"
                                                + erp_warehouseid + "','" +
                                                  p_makercode + "',convert(varchar(10),getdate(),120),convert(varchar(8),getdate(),114),'0','"
                                                + checktype + "','"
                                                + deptcode + "')";
                                arrayString.Add(sql);
                            }
                        }
                    }
                    else
                    {
                        // Detail row without a stock record: only a non-zero count produces a row,
                        // a gain with stocknum 0, the stockid value -1 and the count in both N_num
                        // and cy_num.
                        if (decimal.Parse(cy_num) != 0)
                        {
                            //盘盈
                            sql = "insert into wh_stock_checkdifference_bom (warehousecode,ownercode,ordercode,areacode,storagecode,palletcode,barcode,invcode,producedate,expirydate,producenum,stocknum,stockid,N_num,cy_num,doman,dodate,dotime,bomcode,invcode_f,erp_warehouseid,hzman,hzdate,hztime,status,checktype,deptcode) values('"
                            + p_warehousecode + "','"
                            + ownercode + "','"
                            + p_ordercode + "','"
                            + areacode + "','"
                            + storagecode + "','"
                            + palletcode + "','"
                            + barcode + "','"
                            + invcode + "','"
                            + producedate + "','"
                            + expirydate + "','"
                            + producenum + "',0,"
                            + stockid + ","
                            + cy_num + ","
                            + cy_num + ",'"
                            + doman + "','"
                            + dodate + "','"
                            + dotime + "','"
                            + bomcode + "','"
                            + invcode_f + "','"
                            + erp_warehouseid + "','"+
                              p_makercode + "',convert(varchar(10),getdate(),120),convert(varchar(8),getdate(),114),'0','"
                            + checktype + "','"
                            + deptcode + "')";
                            arrayString.Add(sql);
                        }
                    }

                }

                // flag '1' records that the order is being closed inside this batch rather than
                // through Confirm_CY.
                string flag = "";
                // A count of 1 means only the delete was queued, so nothing differs: tasks at '2'
                // move to '3' and the stock rows linked from the order's details are unfrozen in
                // the same batch.
                if (arrayString.Count ==1)
                {
                    sql = "update wh_stock_checktask_bom_bom set status='3' where ordercode='" + p_ordercode + "' and status='2' and warehousecode='" + p_warehousecode + "'";
                    arrayString.Add(sql);
                    //将差异确认的库存库位 解冻
                    sql = "update wh_stock set freezestatus ='0' where warehousecode = '" + p_warehousecode + "' and id in ( select stockid from wh_stock_checkvouch_bom_bom  where warehousecode = '" + p_warehousecode + "' and ordercode = '" + p_ordercode + "' and stockid is not null)";
                    arrayString.Add(sql);
                    flag = "1";
                }

                // Appended last so that it also reaches the difference rows inserted earlier in
                // the same batch; with no differences it matches no rows.
                arrayString.Add("update wh_stock_checkdifference_bom set remark='" + remark + "' where ordercode='" + p_ordercode + "'");

                // All queued statements go to ExecSQLS in one call; any reply other than '0' is
                // reported as a failure and logged together with the last SQL text built.
                string[] cc1c = _WMSService.ExecSQLS(arrayString.ToArray(), DBNo);
                if (cc1c[0] != "0")
                {
                    rst[0] = "-1";
                    rst[1] = "查询盘点任务失败，请重试";
                    string[] tmp21 = this.InLog("create_checkdifference.CyHZ_New,查询盘点任务失败", "原因:" + cc1c[1] + " sql语句" + sql, p_makercode, DBNo);
                    if (tmp21[0] != "0")
                    {
                        rst[0] = "-1";
                        rst[1] = rst[1] + "  记录系统错误信息失败,本次错误信息为:" + cc1c[1] + " 记录错误信息失败的错误为:" + tmp21[1];
                    }
                    return rst;
                }

                if (flag != "1")
                {
                    // With difference rows written, confirmation is passed to Confirm_CY and its
                    // reply is returned to the caller unchanged.
                    string[] cc = _WMSService.Confirm_CY(p_warehousecode, p_ordercode, p_makercode, DBNo);
                    return cc;
                }
            }
            else
            {
                // '1' means no detail row of the order is at status '2', so there is nothing
                // counted to compare.
                if(pp[0, 0] == "1")
                {
                    rst[0] = "1";
                    rst[1] = "未查询到已经盘点完成的明细，请重试";
                    return rst;
                }
                else
                {
                    rst[0] = "-1";
                    rst[1] = "查询盘点明细失败，请重试";
                    string[] tmp21 = this.InLog("create_checkdifference.CyHZ_New,查询盘点明细失败", "原因:" + pp[0, 1] + " sql语句" + sql, p_makercode, DBNo);
                    if (tmp21[0] != "0")
                    {
                        rst[0] = "-1";
                        rst[1] = rst[1] + "  记录系统错误信息失败,本次错误信息为:" + pp[0, 1] + " 记录错误信息失败的错误为:" + tmp21[1];
                    }
                    return rst;
                }    
            }
            

        }
        catch (Exception e)
        {
            // Any exception lands here. One thrown inside the loop happens before ExecSQLS runs,
            // so none of the queued statements has reached the database at that point.
            rst[0] = "-1";
            rst[1] = "生成盘点差异失败，请重试";
            this.InLog("生成盘点差异失败,抛出异常", this.getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message, p_makercode, DBNo);
            return rst;
        }

        // Reached only after the batch itself closed an order that had no differences; the other
        // successful path returns Confirm_CY's reply.
        rst[0] = "0";
        rst[1] = "汇总成功";
        return rst;
    }

    /// <summary>
    /// 整托差异重盘
    /// </summary>
    /// <param name="warehousecode">仓库编码</param>
    /// <param name="ordercode">盘点单号</param>
    /// <param name="vouchID">定位明细标识</param>
    /// <param name="p_makercode">制单人编码</param>
    /// <param name="DBNo">库标志</param>
    /// <returns></returns>
    public string[] ZTCY_ReCheck(string warehousecode,string ordercode, string vouchID, string p_makercode, string DBNo)
    {
        // Reply pair: "0" once both resets succeed, "1" when the state does not allow a recount,
        // "-1" on a query or execution error.
        string[] rst = new string[2];
        ordercode = SqlText(ordercode);
        // ordercode and vouchID are the only values spliced into SQL in this method, so they are
        // the only ones escaped.
        vouchID = SqlText(vouchID);

        string sql = string.Empty;
 
        // Finds tasks of this order at the detail's location whose status is not '2'; any such
        // row, reply '0', blocks the recount, so every task at that location has to be at '2'. The
        // = comparison needs the subquery to return at most one location.
        sql = "select id from wh_stock_checktask_bom_bom where ordercode='" + ordercode + "' and status<>'2' and storagecode =(select storagecode from wh_stock_checkvouch_bom_bom where id='" + vouchID +"')";
        string[,] p = _WMSService._QueryData(sql, DBNo);
        if (p[0, 0] == "0")
        {
            rst[0] = "1";
            rst[1] = "盘点单号" + ordercode + "状态不为【2-已盘】，无法重盘";
            return rst;
        }
        else if (p[0, 0] == "-1")
        {
            rst[0] = "-1";
            rst[1] = "检测盘点单状态失败，请重试";
            string[] tmp21 = this.InLog("create_checkdifference.ZTCY_ReCheck,检测盘点单状态失败", p[0, 1] + " SQL语句:" + sql, p_makercode, DBNo);
            if (tmp21[0] != "0")
            {
                rst[0] = "-1";
                rst[1] = rst[1] + "  记录系统错误信息失败,本次错误信息为:" + p[0, 1] + " 记录错误信息失败的错误为:" + tmp21[1];
            }
            return rst;
        }

        //检测盘点明细状态--2--已盘
        sql = "select status from wh_stock_checkvouch_bom_bom where id='"+ vouchID +"' ";
        // Reads the status of the detail row itself, which has to be exactly '2' before it may be
        // counted again.
        string[,] pB = _WMSService._QueryData(sql, DBNo);
        if (pB[0, 0] == "0")
        {
            // Row 1 holds the first returned status; any value other than '2' rejects the recount.
            if (pB[1,0] != "2")
            {
                rst[0] = "1";
                rst[1] = "该盘点明细状态不为【2-已盘】，无法重盘";
                return rst;
            }
        }
        else
        {
            if (pB[0, 0] == "1")
            {
                rst[0] = "1";
                rst[1] = "盘点明细不存在，无法重盘";
                return rst;
            }
            else
            {
                rst[0] = "-1";
                rst[1] = "检测盘点明细状态失败，请重试";
                string[] tmp21 = this.InLog("create_checkdifference.ZTCY_ReCheck,检测盘点明细状态失败", pB[0, 1] + " SQL语句:" + sql, p_makercode, DBNo);
                if (tmp21[0] != "0")
                {
                    rst[0] = "-1";
                    rst[1] = rst[1] + "  记录系统错误信息失败,本次错误信息为:" + pB[0, 1] + " 记录错误信息失败的错误为:" + tmp21[1];
                }
                return rst;
            }
        }

        List<string> arrayString = new List<string>();
        // sExect mirrors the batch as one semicolon-separated string, used only in the error log
        // if the batch fails.
        string sExect = string.Empty;

        // Every task row of the order at that location goes back to '1', but only the single
        // detail row is reset below, so other details at the same location keep their status.
        sql = "update wh_stock_checktask_bom_bom set status='1' where ordercode='" + ordercode + "' and storagecode =(select storagecode from wh_stock_checkvouch_bom_bom where id='" + vouchID + "')";
        arrayString.Add(sql);
        sExect += sql + ";";

        sql = "update wh_stock_checkvouch_bom_bom set status='1' where id='" + vouchID + "'";
        arrayString.Add(sql);
        sExect += sql + ";";

        // Both resets go out together in one ExecSQLS call; if it reports anything other than '0',
        // the failure is logged with sExect.
        string[] ccB = _WMSService.ExecSQLS(arrayString.ToArray(), DBNo);
        if (ccB[0] == "0")
        {
            rst[0] = "0";
            rst[1] = "操作成功";
        }
        else
        {
            rst[0] = "-1";
            rst[1] = "重盘失败，请重试";
            string[] tmp21 = this.InLog("create_checkdifference.ZTCY_ReCheck,重盘失败", ccB[1] + " SQL语句:" + sExect, p_makercode, DBNo);
            if (tmp21[0] != "0")
            {
                rst[0] = "-1";
                rst[1] = rst[1] + "  记录系统错误信息失败,本次错误信息为:" + ccB[1] + " 记录错误信息失败的错误为:" + tmp21[1];
            }
            return rst;
        }

        return rst;
    }

    /// <summary>
    /// 处理盘点汇总业务的具体分支逻辑
    /// </summary>
    /// <param name="p_warehousecode">仓库编码</param>
    /// <param name="p_ordercode">盘点单号</param>
    /// <param name="p_makercode">制单人编码</param>
    /// <param name="DBNo">库标志</param>
    /// <param name="Language">语言</param>
    /// <returns></returns>
    public string[] DoHZ_Standard(string p_warehousecode,string p_ordercode,string p_makercode,string DBNo, string Language)
    {
        string[] rst = new string[2];
        
        string sql = string.Empty;
        // cx receives the CheckType of the first returned task and decides which summary routine
        // runs.
        string cx = string.Empty;

        // Applies the same all-tasks-at-'2' rule as DoHZ to wh_stock_checktask. Escaping is
        // applied inline here because this method does not store the parameters in the instance
        // fields.
        sql = "select CheckType from wh_stock_checktask where ordercode = '" + SqlText(p_ordercode) + "' and warehousecode = '" + SqlText(p_warehousecode) + "' and status = '2' and ordercode not in(  select ordercode from wh_stock_checktask where ordercode = '" + SqlText(p_ordercode) + "' and status in('0','1','3') and warehousecode ='" + SqlText(p_warehousecode) + "')";
        string[,] p = _WMSService._QueryData(sql, DBNo);
        //盘点订单不存在的话
        if (p[0, 0] == "1")
        {
            rst[0] = "1";
            rst[1] = "该盘点任务尚未全部完成或者已经确认,请检查";
            return rst;
        }
        else if (p[0, 0] == "-1")
        {
            // A query error also returns '1' on this path, with the error text appended to the
            // message.
            rst[0] = "1";
            rst[1] = "查询盘点任务失败" + p[0, 1];
            return rst;
        }

        // Only the first row's CheckType is used. '0' selects DoHZ_Standard_0, and any other value
        // selects DoHZ_Standard_1.
        cx = p[1, 0];

        if (cx == "0")
        {
            // The chosen routine escapes the raw parameters itself, which is why they are passed
            // on unescaped.
            rst = this.DoHZ_Standard_0(p_warehousecode, p_ordercode, p_makercode, DBNo, Language);
        }
        else
        {
            rst = this.DoHZ_Standard_1(p_warehousecode, p_ordercode, p_makercode, DBNo, Language);
        }

        return rst;
    }

    /// <summary>
    /// 处理标准单品盘点汇总业务的具体分支逻辑
    /// </summary>
    /// <param name="p_warehousecode">仓库编码</param>
    /// <param name="p_ordercode">盘点单号</param>
    /// <param name="p_makercode">制单人编码</param>
    /// <param name="DBNo">库标志</param>
    /// <param name="Language">语言</param>
    /// <returns></returns>
    public string[] DoHZ_Standard_0(string p_warehousecode, string p_ordercode, string p_makercode, string DBNo, string Language)
    {
        // Reply pair: "0" success; on this path both rejections and errors mostly return "1", and
        // errors are also logged through InLog.
        string[] rst = new string[2];
        p_warehousecode = SqlText(p_warehousecode);
        p_ordercode = SqlText(p_ordercode);
        p_makercode = SqlText(p_makercode);
        this.p_warehousecode = p_warehousecode.Trim();
        this.p_ordercode = p_ordercode.Trim();
        this.p_makercode = p_makercode.Trim();
        this._DBNo = DBNo;
        string sql = string.Empty;

        //将汇总盘点的业务分开,有的客户的对明细表数据的数据是按一个产品汇总的,有的客户的是按多个产品汇总的
        try
        {
            // Same opening check as DoHZ, on wh_stock_checkvouch: only detail rows still at status
            // '1' are open for summarising.
            sql = "select ordercode from wh_stock_checkvouch where warehousecode = '" + this.p_warehousecode + "' and ordercode='" + this.p_ordercode + "' and status='1'";
            string[,] p = _WMSService._QueryData(sql, DBNo);
            //盘点订单不存在的话
            if (p[0, 0] == "1")
            {
                rst[0] = "1";
                rst[1] = "该单号无盘点明细或已生成差异,请检查";
                return rst;
            }
            else if (p[0, 0] == "-1")
            {
                rst[0] = "1";
                rst[1] = "生成盘点差异失败";
                this.InLog("查询盘点明细失败", "错误信息:" + p[0, 1] + "\r\nsql语句:" + sql, p_makercode, DBNo);
                return rst;
            }

            // Only this maker's billtype '1' tasks move from '1' to '2'. The update runs outside
            // the transaction, and any reply other than '0' stops the run.
            sql = "update wh_stock_checktask set status='2' where ordercode='" + p_ordercode + "' and billtype='1' and status = '1' and warehousecode = '" + p_warehousecode + "' and makercode='" + p_makercode + "'";
            string[] pp = _WMSService.ExecSQL(sql, DBNo);

            if (pp[0] != "0")
            {
                rst[0] = "-1";
                rst[1] = "生成盘点差异失败";
                this.InLog("修改盘点任务状态为2失败", "错误信息:" + pp[1] + "\r\nsql语句:" + sql, p_makercode, DBNo);
                return rst;
            }

            // Also returns billtype and CheckType; the billtype of row 1 chooses the label written
            // to the operation log at the end.
            sql = "select ordercode,billtype,CheckType from wh_stock_checktask where ordercode = '" + p_ordercode + "' and warehousecode = '" + p_warehousecode + "' and status = '2' and ordercode not in(  select ordercode from wh_stock_checktask where ordercode = '" + p_ordercode + "' and status in('0','1','3') and warehousecode ='" + p_warehousecode + "')";
            string[,] pN = _WMSService._QueryData(sql, DBNo);
            //盘点订单不存在的话
            if (pN[0, 0] == "1")
            {
                rst[0] = "1";
                rst[1] = "该盘点任务尚未全部完成或者已经确认,请检查";
                return rst;
            }
            else if(pN[0,0] == "-1")
            {
                rst[0] = "1";
                rst[1] = "查询盘点任务失败";
                this.InLog("查询盘点任务失败", "错误信息:" + pN[0, 1] + "\r\nsql语句:" + sql, p_makercode, DBNo);
                return rst;
            }

            // billtype '0' gives the first label and any other value the second; the label is used
            // only in the GetOrderOpationSQL call.
            string sBillType = pN[1, 1] == "0" ? "任务盘点" : "即时盘点";

            //获取盘点前库存备份语句
            WMSService.Tools.DBTools nn9D = new WMSService.Tools.DBTools();
            string s2s2s = string.Empty;
            List<WMSService.Tools.Copy_ColInfo> ss2ss = new List<WMSService.Tools.Copy_ColInfo>();
            ss2ss.Add(nn9D.GetCopy_ColInfo("ordercode", p_ordercode, "=", ""));
            // CopyData_Table replies 'A' with the text of a copy from wh_stock into
            // wh_stock_checkbak, setting ordercode to this order through the column rule passed as
            // JSON. The text is only built here. It runs later inside the transaction, after
            // staging is refilled, so its subquery sees this run's locations.
            string[] ss2s = _WMSService.CopyData_Table("wh_stock", "wh_stock_checkbak", "备份", " where  storagecode in (select storagecode from wh_stock_checkdifference_tmp where ordercode ='" + p_ordercode + "' and warehousecode ='" + p_warehousecode + "') ", p_makercode, DBNo, false, Newtonsoft.Json.JsonConvert.SerializeObject(ss2ss));
            if (ss2s[0] == "A") 
            {
                s2s2s = ss2s[1];
            }
            else
            {
                rst[0] = "-1";
                rst[1] = "操作失败";
                this.InLog("获取盘点前库存备份语句失败", "错误信息:" + ss2s[1] + "\r\n需要备份的表:wh_stock\r\n备份表:wh_stock_checkbak\r\n需备份表查询条件:where  storagecode in (select storagecode from wh_stock_checkdifference_tmp where ordercode ='" + p_ordercode + "' and warehousecode ='" + p_warehousecode + "')", p_makercode, DBNo);
                return rst;
            }

            // As in DoHZ, the first transaction rebuilds staging and the backup and is committed,
            // and the second derives the differences.
            using (OdbcConnection odbcConn = _WMSService.OpenConnection(_DBNo))
            {
                if(odbcConn != null)
                {
                    odbcConn.Open();
                    using (OdbcConnEx odbcEx = new OdbcConnEx(odbcConn))
                    {
                        try
                        {
                            //开启事务
                            odbcEx.BeginTraction();

                            //将盘点汇总临时表清空
                            sql = "delete from  wh_stock_checkdifference_tmp where ordercode ='" + p_ordercode + "' and warehousecode = '" + p_warehousecode + "'";
                            odbcEx.commandText = sql;
                            odbcEx.ExecuteScalar();

                            //将明细数据汇总到盘点差异临时表
                            sql = "insert into wh_stock_checkdifference_tmp (warehousecode,ownercode,ordercode,areacode,storagecode,ypalletcode,palletcode,barcode,yinvcode,invcode,producedate,expirydate,producenum,ynum,num,cynum,doman,cytype,producenum_in,producenum_Pro,producenum_supplier,erp_warehouseid) "
                                + "select warehousecode,ownercode,ordercode,areacode,storagecode,'',     palletcode,barcode,''     ,invcode,producedate,expirydate,producenum,0,   num,0,      doman,'',producenum_in,producenum_Pro,producenum_supplier,erp_warehouseid   from wh_stock_checkvouch" 
                                + " where ordercode='" + p_ordercode + "' and warehousecode ='" + p_warehousecode + "'  and status='1'";
                            // Staging also copies the three extra batch fields and
                            // erp_warehouseid; the book columns start empty and ynum 0, as in
                            // DoHZ.
                            odbcEx.commandText = sql;
                            odbcEx.ExecuteScalar();

                            sql = "DELETE FROM wh_stock_checkbak WHERE ordercode='" + p_ordercode + "' and warehousecode = '" + p_warehousecode + "'";
                            odbcEx.commandText = sql;
                            // Old backup rows of the order are removed before the prepared copy
                            // statement writes the new snapshot.
                            odbcEx.ExecuteScalar();

                            sql = s2s2s;
                            odbcEx.commandText = sql;
                            // Runs the copy statement prepared before the transaction, now against
                            // the freshly inserted staging rows.
                            odbcEx.ExecuteScalar();

                            odbcEx.Commit();

                            //开始临时执行事务
                            odbcEx.BeginTraction();

                            // Unlike DoHZ, stock is not filtered by erp_warehouseid here; the '02'
                            // and '05' matches below include it in their keys instead.
                            sql = "select b.areacode,b.storagetype,a.storagecode,a.palletcode,invcode,num,producedate,expirydate,producenum,a.ownercode,producenum_in,producenum_pro,producenum_supplier,erp_warehouseid  from wh_stock a, bd_storageinfo  b ";
                            sql += " where  a.storagecode=b.storagecode and a.storagecode in (select storagecode from wh_stock_checkdifference_tmp where ordercode ='" + p_ordercode + "') "; 
                            sql += " and a.warehousecode='" + p_warehousecode + "' order by b.areacode,a.storagecode";

                            List<Hashtable> ids1S = odbcEx.QueryData(sql);
                            if (ids1S == null)
                            {
                                odbcEx.Rollback();
                                odbcConn.Close();
                                rst[0] = "-1";
                                rst[1] = "操作失败";
                                this.InLog("根据盘点明细库位获取当前库存明细失败", "sql语句:" + sql, p_makercode, DBNo);
                                return rst;
                            }
                            else if (ids1S.Count == 0)
                            {

                            }
                            else
                            {
                                foreach (Hashtable htTmp1S in ids1S)
                                {
                                    string areacode = SqlText(_pf.IfNull(htTmp1S["areacode"]));
                                    string erp_warehouseid = SqlText(_pf.IfNull(htTmp1S["erp_warehouseid"]));  
                                    string storagetype = _pf.IfNull(htTmp1S["storagetype"]);
                                    string storagecode = SqlText(_pf.IfNull(htTmp1S["storagecode"]));
                                    string palletcode = SqlText(_pf.IfNull(htTmp1S["palletcode"]));
                                    string invcode = SqlText(_pf.IfNull(htTmp1S["invcode"]));
                                    string num = SqlText(_pf.IfNull(htTmp1S["num"]));
                                    string producedate = SqlText(_pf.IfNull(htTmp1S["producedate"]));
                                    string expirydate = SqlText(_pf.IfNull(htTmp1S["expirydate"]));
                                    string producenum = SqlText(_pf.IfNull(htTmp1S["producenum"]));
                                    string ownercode = SqlText(_pf.IfNull(htTmp1S["ownercode"]));
                                    string producenum_in = SqlText(_pf.IfNull(htTmp1S["producenum_in"]));
                                    string producenum_pro = SqlText(_pf.IfNull(htTmp1S["producenum_pro"]));
                                    string producenum_supplier = SqlText(_pf.IfNull(htTmp1S["producenum_supplier"]));

                                    // '02' keys: location, owner, ERP warehouse, item, pallet and
                                    // the three extra batch fields, with null batch fields in
                                    // staging compared as ''.
                                    if (storagetype == "02")
                                    {
                                        sql = "select warehousecode from wh_stock_checkdifference_tmp ";
                                        sql += " where ordercode ='" + p_ordercode + "' and ownercode='" + ownercode + "' and erp_warehouseid='" + erp_warehouseid + "' and warehousecode  ='" + p_warehousecode + "' and storagecode='" + storagecode + "' and invcode='" + invcode + "' and palletcode='" + palletcode + "' and isnull(producenum_in,'')='" + producenum_in + "' and isnull(producenum_Pro,'')='" + producenum_pro + "' and isnull(producenum_supplier,'')='" + producenum_supplier + "'";
                                        string[,] ds1S = _WMSService._QueryData(sql, odbcEx);
                                        if (ds1S[0, 0] == "1")
                                        {
                                            //判断盘点明细表的库存中是否存在此托盘的数据
                                            sql = "select warehousecode from wh_stock_checkdifference_tmp ";
                                            // Same keys without the item, to find the pallet
                                            // counted under another item.
                                            sql += " where ordercode ='" + p_ordercode + "' and ownercode='" + ownercode + "'  and erp_warehouseid='" + erp_warehouseid + "' and warehousecode  ='" + p_warehousecode + "' and  storagecode='" + storagecode + "' and palletcode='" + palletcode + "' and isnull(producenum_in,'')='" + producenum_in + "' and isnull(producenum_Pro,'')='" + producenum_pro + "' and isnull(producenum_supplier,'')='" + producenum_supplier + "'";
                                            ds1S = _WMSService._QueryData(sql, odbcEx);
                                            if (ds1S[0, 0] == "-1")
                                            {
                                                odbcEx.Rollback();
                                                rst[0] = "1";
                                                rst[1] = "操作失败";
                                                this.InLog("02类型库位，没有与库存相同托盘、产品的，检测是否有相同托盘不同产品的盘点明细失败", "错误信息:" + ds1S[0, 1] + "\r\nsql语句:" + sql, p_makercode, DBNo);
                                                return rst;
                                            }
                                            else if (ds1S[0, 0] == "0")
                                            {
                                                sql = "update wh_stock_checkdifference_tmp set ypalletcode='" + palletcode + "' ";
                                                sql += " where ordercode ='" + p_ordercode + "' and ownercode='" + ownercode + "' and storagecode='" + storagecode + "'  and erp_warehouseid='" + erp_warehouseid + "' and palletcode='" + palletcode + "' and warehousecode = '" + p_warehousecode + "' and isnull(producenum_in,'')='" + producenum_in + "' and isnull(producenum_Pro,'')='" + producenum_pro + "' and isnull(producenum_supplier,'')='" + producenum_supplier + "'";
                                                odbcEx.commandText = sql;
                                                odbcEx.ExecuteScalar();
                                            }

                                            // Loss row with cytype '1', num 0 and cynum the
                                            // negated quantity; the book batch fields go to the
                                            // y-prefixed columns and the ERP warehouse id into
                                            // both Y_erp_warehouseid and erp_warehouseid.
                                            sql = "insert into wh_stock_checkdifference (warehousecode   ,yownercode   ,purdate, areacode,  storagecode,  ypalletcode,  palletcode,  yinvcode,  invcode,  yproducedate, producedate,  yexpirydate,   expirydate,   yproducenum,producenum,   ynum,num,cynum,cytype,doman,ordercode,erp_corp,yproducenum_in,producenum_in,yproducenum_pro,producenum_pro,yproducenum_supplier,producenum_supplier,Y_erp_warehouseid,erp_warehouseid)  values ('" + p_warehousecode + "','" + ownercode + "',CONVERT(varchar(10),GETDATE(),120),'" + areacode + "','" + storagecode + "','" + palletcode + "','','" + invcode + "','','" + producedate + "','','" + expirydate + "','','" + producenum + "','',";
                                            sql += num + ",0, 0-" + num + ",  '1' ,'" + p_makercode + "','" + p_ordercode + "','" + ownercode + "','" + producenum_in + "','','" + producenum_pro + "','','" + producenum_supplier + "','','" + erp_warehouseid + "','" + erp_warehouseid + "')";        
                                            odbcEx.commandText = sql;
                                            odbcEx.ExecuteScalar();

                                        }
                                        else if (ds1S[0, 0] == "-1")  //判断查询语句是否出错
                                        {
                                            odbcEx.Rollback();
                                            rst[0] = "1";
                                            rst[1] = "操作失败";
                                            this.InLog("02类型库位，没有与库存相同托盘、产品的盘点明细失败", "错误信息:" + ds1S[0, 1] + "\r\nsql语句:" + sql, p_makercode, DBNo);
                                            return rst;
                                        }
                                        else
                                        {
                                            // A match writes all book values, including the extra
                                            // batch fields and y_erp_warehouseid, onto every
                                            // staging row with the same keys.
                                            sql = "update wh_stock_checkdifference_tmp set yownercode='" + ownercode + "',ypalletcode='" + palletcode + "',yinvcode='" + invcode + "',ynum=" + num + ",yproducedate='" + producedate + "',yexpirydate='" + expirydate + "',yproducenum='" + producenum + "',yproducenum_in='" + producenum_in + "',yproducenum_Pro='" + producenum_pro + "',yproducenum_supplier='" + producenum_supplier + "',y_erp_warehouseid='" + erp_warehouseid + "'  where ordercode ='" + p_ordercode + "'  and ownercode='" + ownercode + "' and storagecode='" + storagecode + "' and invcode='" + invcode + "' and palletcode='" + palletcode + "'  and erp_warehouseid='" + erp_warehouseid + "' and warehousecode = '" + p_warehousecode + "'";
                                            odbcEx.commandText = sql;
                                            odbcEx.ExecuteScalar();
                                        }
                                    }
                                    else if (storagetype == "05")
                                    {
                                        // '05' keys drop the pallet from the '02' set and add
                                        // batch number, production date and expiry date.
                                        sql = " select warehousecode from wh_stock_checkdifference_tmp ";
                                        sql += " where ordercode ='" + p_ordercode + "'  and ownercode='" + ownercode + "' and storagecode='" + storagecode + "' and invcode='" + invcode + "' and producenum = '" + producenum + "' and producedate = '" + producedate + "' and expirydate = '" + expirydate + "' and isnull(producenum_in,'')='" + producenum_in + "' and isnull(producenum_Pro,'')='" + producenum_pro + "' and isnull(producenum_supplier,'')='" + producenum_supplier + "'  and erp_warehouseid='" + erp_warehouseid + "' and warehousecode='" + p_warehousecode + "' ";
                                        string[,] ds1S = _WMSService._QueryData(sql, odbcEx);
                                        //如果查询出来的表中没有数据
                                        if (ds1S[0, 0] == "1")
                                        {
                                            sql = "insert into wh_stock_checkdifference (warehousecode   ,yownercode   ,purdate, areacode,  storagecode,  ypalletcode,  palletcode,  yinvcode,  invcode,  yproducedate, producedate,  yexpirydate,   expirydate,   yproducenum,producenum,   ynum,num,cynum,cytype,doman,ordercode,erp_corp,yproducenum_in,producenum_in,yproducenum_pro,producenum_pro,yproducenum_supplier,producenum_supplier,Y_erp_warehouseid,erp_warehouseid)  values ('" + p_warehousecode + "','" + ownercode + "',CONVERT(varchar(10),GETDATE(),120),'" + areacode + "','" + storagecode + "','" + palletcode + "','','" + invcode + "','','" + producedate + "','','" + expirydate + "','','" + producenum + "','',";
                                            sql += num + ",0, 0-" + num + ",  '2' ,'" + p_makercode + "','" + p_ordercode + "','" + ownercode + "','" + producenum_in + "','','" + producenum_pro + "','','" + producenum_supplier + "','','" + erp_warehouseid + "','" + erp_warehouseid + "')";
                                            odbcEx.commandText = sql;
                                            odbcEx.ExecuteScalar();
                                        }
                                        else if (ds1S[0, 0] == "-1")  //判断查询语句是否出错
                                        {
                                            odbcEx.Rollback();
                                            rst[0] = "1";
                                            rst[1] = "操作失败";
                                            this.InLog("05类型库位，检测是否有与库存相同商品的盘点明细失败", "错误信息:" + ds1S[0, 1] + "\r\nsql语句:" + sql, p_makercode, DBNo);
                                            return rst;
                                        }
                                        else
                                        {
                                            sql = "update wh_stock_checkdifference_tmp set yownercode='" + ownercode + "',yinvcode='" + invcode + "',ynum=" + num + ",yproducedate='" + producedate + "',yexpirydate='" + expirydate + "',yproducenum='" + producenum + "',yproducenum_in='" + producenum_in + "',yproducenum_Pro='" + producenum_pro + "',yproducenum_supplier='" + producenum_supplier + "',y_erp_warehouseid='" + erp_warehouseid + "'  where ordercode ='" + p_ordercode + "'  and ownercode='" + ownercode + "' and warehousecode = '" + p_warehousecode + "' and storagecode='" + storagecode + "' and invcode='" + invcode + "' and producedate='" + producedate + "'and expirydate='" + expirydate + "'and producenum='" + producenum + "' and isnull(producenum_in,'')='" + producenum_in + "' and isnull(producenum_Pro,'')='" + producenum_pro + "' and isnull(producenum_supplier,'')='" + producenum_supplier + "' and erp_warehouseid='" + erp_warehouseid + "' ";
                                            odbcEx.commandText = sql;
                                            odbcEx.ExecuteScalar();
                                        }
                                    }
                                    else
                                    {
                                        // Other storage types match on owner, location and item
                                        // only, so the ERP warehouse and the batch fields need not
                                        // agree for a match.
                                        sql = " select warehousecode from wh_stock_checkdifference_tmp where ordercode ='" + p_ordercode + "'  and ownercode='" + ownercode + "' and warehousecode='" + p_warehousecode + "'and  storagecode='" + storagecode + "' and invcode='" + invcode + "' ";
                                        string[,] ds = _WMSService._QueryData(sql, odbcEx);
                                        if (ds[0, 0] == "1")
                                        {                                   
                                            sql = "insert into wh_stock_checkdifference (warehousecode   ,yownercode   ,purdate, areacode,  storagecode,  ypalletcode,  palletcode,  yinvcode,  invcode,  yproducedate, producedate,  yexpirydate,   expirydate,   yproducenum,producenum,   ynum,num,cynum,cytype,doman,ordercode,erp_corp,yproducenum_in,producenum_in,yproducenum_pro,producenum_pro,yproducenum_supplier,producenum_supplier,Y_erp_warehouseid,erp_warehouseid) "
                                              + " values ('" + p_warehousecode + "','" + ownercode + "',CONVERT(varchar(10),GETDATE(),120),'" + areacode + "','" + storagecode + "','" + palletcode + "','','" + invcode + "','','" + producedate + "','','" + expirydate + "','','" + producenum + "','',";
                                            sql += num + ",0, 0-" + num + ",  '2' ,'" + p_makercode + "','" + p_ordercode + "','" + ownercode + "','" + producenum_in + "','','" + producenum_pro + "','','" + producenum_supplier + "','','" + erp_warehouseid + "','" + erp_warehouseid + "')";
                                            odbcEx.commandText = sql;
                                            odbcEx.ExecuteScalar();
                                        }
                                        else if (ds[0, 0] == "-1")
                                        {
                                            odbcEx.Rollback();
                                            rst[0] = "1";
                                            rst[1] = "汇总盘点差异失败：" + ds[0, 1];
                                            this.InLog("04、01类型库位，检测是否有与库存相同商品的盘点明细失败", "错误信息:" + ds[0, 1] + "\r\nsql语句:" + sql, p_makercode, DBNo);
                                            return rst;
                                        }
                                        else
                                        {
                                            // All staging rows of this owner, location and item
                                            // receive the book values, whatever their own batch
                                            // fields.
                                            sql = "update wh_stock_checkdifference_tmp set yownercode='" + ownercode + "',yinvcode='" + invcode + "',ynum=" + num + ",yproducedate='" + producedate + "',yexpirydate='" + expirydate + "',yproducenum='" + producenum + "',yproducenum_in='" + producenum_in + "',yproducenum_Pro='" + producenum_pro + "',yproducenum_supplier='" + producenum_supplier + "',y_erp_warehouseid='" + erp_warehouseid + "'  where ordercode ='" + p_ordercode + "' and ownercode='" + ownercode + "' and warehousecode ='" + p_warehousecode + "' and  storagecode='" + storagecode + "' and invcode='" + invcode + "'";
                                            odbcEx.commandText = sql;
                                            odbcEx.ExecuteScalar();
                                        }
                                    }

                                }
                            }

                            //最后统计wh_stock_checkdifference_tmp计算出差异,再保存到wh_stock_checkdifference表
                            sql = "select areacode,storagecode,isnull(ypalletcode,'') as ypalletcode,isnull(palletcode,'') as palletcode,barcode,yinvcode,invcode, yproducedate,producedate,yexpirydate,expirydate,yproducenum,producenum,cast(isnull(ynum,0) as float) as ynum,cast(isnull(num,0) as float) as num,cast(isnull(num,0)-isnull(ynum,0) as float) as cynum,doman, (select top 1 storagetype from bd_storageinfo where bd_storageinfo.storagecode = wh_stock_checkdifference_tmp.storagecode) as storagetype,ownercode,yownercode,producenum_in,yproducenum_in,producenum_Pro,yproducenum_Pro,producenum_supplier,yproducenum_supplier,erp_warehouseid,Y_erp_warehouseid from wh_stock_checkdifference_tmp where ordercode ='" + p_ordercode + "' and warehousecode  ='" + p_warehousecode + "' order by areacode,storagecode";

                            // Quantities come back cast to float, so the comparison below parses
                            // both sides with decimal.Parse and compares numbers rather than text.
                            List<Hashtable> ids = odbcEx.QueryData(sql);
                            if (ids == null)
                            {
                                odbcEx.Rollback();
                                odbcConn.Close();
                                rst[0] = "1";
                                rst[1] = "汇总出错,请查看日志文件";
                                this.InLog("盲盘盘点差异生成，盘点明细与当前库存检测完成，开始循盘点明细临时表，获取临时表数据失败", "sql语句:" + sql, p_makercode, DBNo);
                                return rst;
                            }

                            //当没有数据时
                            if (ids.Count == 0)
                            {
                                odbcConn.Close();
                                rst[0] = "0";
                                rst[1] = "汇总成功";
                                return rst;
                            }

                            foreach (Hashtable htTmp in ids)
                            {
                                string areacode = SqlText(_pf.IfNull(htTmp["areacode"]));
                                string storagecode = SqlText(_pf.IfNull(htTmp["storagecode"]));
                                //erp返回的仓库ID
                                string erp_warehouseid = SqlText(_pf.IfNull(htTmp["Y_erp_warehouseid"]));
                                string p_erp_warehouseid = SqlText(_pf.IfNull(htTmp["erp_warehouseid"]));
                             
                                string yio_ypalletcode = SqlText(_pf.IfNull(htTmp["ypalletcode"]));
                                string io_palletcode = SqlText(_pf.IfNull(htTmp["palletcode"]));
                                string yio_invcode = SqlText(_pf.IfNull(htTmp["yinvcode"]));
                                string io_invcode = SqlText(_pf.IfNull(htTmp["invcode"]));
                                string yio_producedate = SqlText(_pf.IfNull(htTmp["yproducedate"]));
                                string yio_expirydate = SqlText(_pf.IfNull(htTmp["yexpirydate"]));
                                string yio_producenum = SqlText(_pf.IfNull(htTmp["yproducenum"]));
                                string io_producedate = SqlText(_pf.IfNull(htTmp["producedate"]));
                                string io_expirydate = SqlText(_pf.IfNull(htTmp["expirydate"]));
                                string io_producenum = SqlText(_pf.IfNull(htTmp["producenum"]));
                                string yio_num = SqlText(_pf.IfNull(htTmp["ynum"]));
                                string io_num = SqlText(_pf.IfNull(htTmp["num"]));
                                string cy_num = SqlText(_pf.IfNull(htTmp["cynum"]));
                                string storagetype = _pf.IfNull(htTmp["storagetype"]);
                                
                                string ownercode = SqlText(_pf.IfNull(htTmp["ownercode"]));
                                string yownercode = SqlText(_pf.IfNull(htTmp["yownercode"]));

                                string producenum_in = SqlText(_pf.IfNull(htTmp["producenum_in"]));
                                string yproducenum_in = SqlText(_pf.IfNull(htTmp["yproducenum_in"]));
                                string producenum_Pro = SqlText(_pf.IfNull(htTmp["producenum_Pro"]));
                                string yproducenum_Pro = SqlText(_pf.IfNull(htTmp["yproducenum_Pro"]));
                                string producenum_supplier = SqlText(_pf.IfNull(htTmp["producenum_supplier"]));
                                string yproducenum_supplier = SqlText(_pf.IfNull(htTmp["yproducenum_supplier"]));

                                // Same three-step classification as in DoHZ; here the ERP
                                // warehouse id and the extra batch fields can also trigger the
                                // reversal pair.
                                if (storagetype == "02" && yio_ypalletcode != io_palletcode)
                                {
                                    sql = "insert into wh_stock_checkdifference (warehousecode   ,ownercode   ,purdate, areacode,  storagecode,  ypalletcode,  palletcode,  yinvcode,  invcode,  yproducedate, producedate,  yexpirydate,   expirydate,   yproducenum,producenum,   ynum,num,cynum,cytype,doman,ordercode,erp_corp,yownercode,yproducenum_in,producenum_in,yproducenum_pro,producenum_pro,yproducenum_supplier,producenum_supplier,Y_erp_warehouseid,erp_warehouseid)  values (" +
                                          "'" + p_warehousecode + "','" + ownercode + "',CONVERT(varchar(10),GETDATE(),120),'" + areacode + "','" + storagecode + "','" + yio_ypalletcode + "','" + io_palletcode + "','" + yio_invcode + "','" + io_invcode + "','" + yio_producedate + "','" + io_producedate + "','" + yio_expirydate + "','" + io_expirydate + "','" + yio_producenum + "','" + io_producenum + "'," + yio_num + "," + io_num + ", " + cy_num + ",  '0' ,'" + p_makercode + "','" + p_ordercode + "','" + ownercode + "','" + yownercode + "','" + yproducenum_in + "','" + producenum_in + "','" + yproducenum_Pro + "','" + producenum_Pro + "','" + yproducenum_supplier + "','" + producenum_supplier + "','" + erp_warehouseid + "','" + p_erp_warehouseid + "')";
                                    odbcEx.commandText = sql;
                                    odbcEx.ExecuteScalar();
                                }
                                else if (yio_invcode != io_invcode)
                                {
                                    sql = "insert into wh_stock_checkdifference (warehousecode   ,ownercode   ,purdate, areacode,  storagecode,  ypalletcode,  palletcode,  yinvcode,  invcode,  yproducedate, producedate,  yexpirydate,   expirydate,   yproducenum,producenum,   ynum,num,cynum,cytype,doman,ordercode,erp_corp,yownercode,yproducenum_in,producenum_in,yproducenum_pro,producenum_pro,yproducenum_supplier,producenum_supplier,Y_erp_warehouseid,erp_warehouseid)  values (" +
                                          "'" + p_warehousecode + "','" + ownercode + "',CONVERT(varchar(10),GETDATE(),120),'" + areacode + "','" + storagecode + "','" + yio_ypalletcode + "','" + io_palletcode + "','" + yio_invcode + "','" + io_invcode + "','" + yio_producedate + "','" + io_producedate + "','" + yio_expirydate + "','" + io_expirydate + "','" + yio_producenum + "','" + io_producenum + "'," + yio_num + "," + io_num + ", " + cy_num + ",  '2' ,'" + p_makercode + "','" + p_ordercode + "','" + ownercode + "','" + yownercode + "','" + yproducenum_in + "','" + producenum_in + "','" + yproducenum_Pro + "','" + producenum_Pro + "','" + yproducenum_supplier + "','" + producenum_supplier + "','" + erp_warehouseid + "','" + p_erp_warehouseid + "')";
                                    odbcEx.commandText = sql;
                                    odbcEx.ExecuteScalar();

                                }
                                else if (decimal.Parse(yio_num) != decimal.Parse(io_num) || yio_invcode != io_invcode || yio_producedate != io_producedate || yio_expirydate != io_expirydate || yio_producenum != io_producenum || erp_warehouseid != p_erp_warehouseid || yproducenum_in != producenum_in || yproducenum_Pro != producenum_Pro || yproducenum_supplier != producenum_supplier)
                                {
                                    // The reversal row writes the book ERP warehouse id into both
                                    // warehouse columns; the addition row below writes the book id
                                    // into Y_erp_warehouseid and the counted id into
                                    // erp_warehouseid. Example: book 10 in one warehouse and
                                    // counted 10 in another give -10 and +10.
                                    sql = "insert into wh_stock_checkdifference (warehousecode   ,ownercode   ,purdate, areacode,  storagecode,  ypalletcode,  palletcode,  yinvcode,  invcode,  yproducedate, producedate,  yexpirydate,   expirydate,   yproducenum,producenum,   ynum,num,cynum,cytype,doman,ordercode,erp_corp,yownercode,yproducenum_in,producenum_in,yproducenum_pro,producenum_pro,yproducenum_supplier,producenum_supplier,erp_warehouseid,Y_erp_warehouseid)  values (" +
                                          "'" + p_warehousecode + "','" + ownercode + "',CONVERT(varchar(10),GETDATE(),120),'" + areacode + "','" + storagecode + "','" + yio_ypalletcode + "','" + io_palletcode + "','" + yio_invcode + "','" + io_invcode + "','" + yio_producedate + "','" + io_producedate + "','" + yio_expirydate + "','" + io_expirydate + "','" + yio_producenum + "','" + io_producenum + "'," + yio_num + ",0, 0-" + yio_num + ",  '2' ,'" + p_makercode + "','" + p_ordercode + "','" + ownercode + "','" + yownercode + "','" + yproducenum_in + "','" + producenum_in + "','" + yproducenum_Pro + "','" + producenum_Pro + "','" + yproducenum_supplier + "','" + producenum_supplier + "','" + erp_warehouseid + "','" + erp_warehouseid + "')";
                                    odbcEx.commandText = sql;
                                    odbcEx.ExecuteScalar();

                                    sql = "insert into wh_stock_checkdifference (warehousecode   ,ownercode   ,purdate, areacode,  storagecode,  ypalletcode,  palletcode,  yinvcode,  invcode,  yproducedate, producedate,  yexpirydate,   expirydate,   yproducenum,producenum,   ynum,num,cynum,cytype,doman,ordercode,erp_corp,yownercode,yproducenum_in,producenum_in,yproducenum_pro,producenum_pro,yproducenum_supplier,producenum_supplier,Y_erp_warehouseid,erp_warehouseid)  values (" +
                                          "'" + p_warehousecode + "','" + ownercode + "',CONVERT(varchar(10),GETDATE(),120),'" + areacode + "','" + storagecode + "','" + yio_ypalletcode + "','" + io_palletcode + "','" + yio_invcode + "','" + io_invcode + "','" + yio_producedate + "','" + io_producedate + "','" + yio_expirydate + "','" + io_expirydate + "','" + yio_producenum + "','" + io_producenum + "',0," + io_num + ", " + io_num + ",  '1' ,'" + p_makercode + "','" + p_ordercode + "','" + ownercode + "','" + yownercode + "','" + yproducenum_in + "','" + producenum_in + "','" + yproducenum_Pro + "','" + producenum_Pro + "','" + yproducenum_supplier + "','" + producenum_supplier + "','" + erp_warehouseid + "','" + p_erp_warehouseid + "')";
                                    odbcEx.commandText = sql;
                                    odbcEx.ExecuteScalar();

                                }
                            }

                            // 修改盘点任务单生成差异
                            sql = "update wh_stock_checkvouch set status='2' where warehousecode ='" + p_warehousecode + "' and ordercode='" + p_ordercode + "' and status='1'";
                            // Detail rows of the order move from '1' to '2'.
                            odbcEx.commandText = sql;
                            odbcEx.ExecuteScalar();

                            //当根据订单生成了差异后,将任务的状态改为3和解冻状态和库位数据 为 0
                            //查询盘点差异表中是否有值
                            sql = " select ordercode from wh_stock_checkdifference where ordercode='" + p_ordercode + "' and warehousecode = '" + p_warehousecode + "' ";
                            string[,] p_tmp = _WMSService._QueryData(sql, odbcEx);
                            // Same closing sequence as DoHZ, on the plain task and detail tables,
                            // and it runs on a '1' reply from the lookup.
                            if (p_tmp[0, 0] == "1")
                            {
                                //有库存则将相应的库存解冻
                                sql = "update bd_storageinfo set freezestatus='0',freezetype='' where warehousecode ='" + p_warehousecode + "' and  storagecode in (select storagecode from wh_stock_checktask where ordercode='" + p_ordercode + "' and status<>'X' )";
                                odbcEx.commandText = sql;
                                odbcEx.ExecuteScalar();

                                //有库存则将相应的库存解冻
                                sql = "update wh_stock set freezestatus='0' where warehousecode ='" + p_warehousecode + "' and  storagecode in (select storagecode from wh_stock_checktask where ordercode='" + p_ordercode + "' and status<>'X' )";
                                odbcEx.commandText = sql;
                                odbcEx.ExecuteScalar();

                                //将盘点任务单置为3
                                sql = "update wh_stock_checktask set status='3' where warehousecode ='" + p_warehousecode + "' and  ordercode='" + p_ordercode + "'";
                                odbcEx.commandText = sql;
                                odbcEx.ExecuteScalar();

                                sql = "update wh_stock_checkvouch set status='3' where warehousecode ='" + p_warehousecode + "' and  ordercode='" + p_ordercode + "'";
                                odbcEx.commandText = sql;
                                odbcEx.ExecuteScalar();

                                //将剩余的库位状态置X--不清楚原来的库位数据是否有效
                                sql = "update wh_stock_checktask set status='X' where warehousecode ='" + p_warehousecode + "' and  ordercode='" + p_ordercode + "' and storagecode not in(select storagecode from wh_stock_checkvouch where ordercode='" + p_ordercode + "' )";
                                odbcEx.commandText = sql;
                                odbcEx.ExecuteScalar();
                            }
                            else if (p_tmp[0, 0] == "-1")
                            {
                                odbcEx.Rollback();
                                rst[0] = "1";
                                rst[1] = "操作失败";
                                this.InLog("盘点差异生成完成，处理盘点任务状态，查询盘点差异信息失败", "错误信息:" + p_tmp[0, 1] + "sql语句:" + sql, p_makercode, DBNo);
                                return rst;
                            }

                            //添加作业日志
                            sql = this.GetOrderOpationSQL(p_ordercode, sBillType, "生成盘点差异", p_makercode, p_warehousecode);
                            // The operation log entry is written in the second transaction, so it
                            // commits or rolls back together with the differences.
                            odbcEx.commandText = sql;
                            odbcEx.ExecuteScalar();

                            odbcEx.Commit();
                        }
                        catch (Exception e)
                        {
                            odbcEx.Rollback();
                            odbcConn.Close();
                            rst[0] = "1";
                            rst[1] = "汇总失败";
                            // The log entry also carries the last SQL text built, which points at
                            // the statement that was about to run when the exception was thrown.
                            this.InLog("生成盘点差异失败,抛出异常", this.getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message+"\r\nsql语句:"+sql, p_makercode, DBNo);
                            return rst;
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            rst[0] = "1";
            rst[1] = "汇总失败";
            this.InLog("生成盘点差异失败,抛出异常", this.getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message + "\r\nsql语句:" + sql, p_makercode, DBNo);
            return rst;
        }

        rst[0] = "0";
        rst[1] = "汇总成功";
        return rst;
    }

    /// <summary>
    /// 处理标准单品盘点汇总业务的具体分支逻辑
    /// </summary>
    /// <param name="p_warehousecode">仓库编码</param>
    /// <param name="p_ordercode">盘点单号</param>
    /// <param name="p_makercode">制单人编码</param>
    /// <param name="DBNo">库标志</param>
    /// <param name="Language">语言</param>
    /// <returns></returns>
    public string[] DoHZ_Standard_1(string p_warehousecode, string p_ordercode, string p_makercode, string DBNo, string Language)
    {
        // Reply pair as in DoHZ_Standard_0: "0" success, "1" for rejections and most errors, "-1"
        // for a failed status update or backup.
        string[] rst = new string[2];
        p_warehousecode = SqlText(p_warehousecode);
        p_ordercode = SqlText(p_ordercode);
        p_makercode = SqlText(p_makercode);
        this.p_warehousecode = p_warehousecode.Trim();
        this.p_ordercode = p_ordercode.Trim();
        this.p_makercode = p_makercode.Trim();
        this._DBNo = DBNo;
        string sql = string.Empty;

        //将汇总盘点的业务分开,有的客户的对明细表数据的数据是按一个产品汇总的,有的客户的是按多个产品汇总的
        try
        {
            sql = "select ordercode from wh_stock_checkvouch where warehousecode = '" + this.p_warehousecode + "' and ordercode='" + this.p_ordercode + "' and status='1'";
            string[,] p = _WMSService._QueryData(sql, DBNo);
            //盘点订单不存在的话
            if (p[0, 0] == "1")
            {
                rst[0] = "1";
                rst[1] = "该单号无盘点明细或已生成差异,请检查";
                return rst;
            }
            else if (p[0, 0] == "-1")
            {
                rst[0] = "1";
                rst[1] = "生成盘点差异失败";
                this.InLog("查询盘点明细失败", "错误信息:" + p[0, 1] + "\r\nsql语句:" + sql, p_makercode, DBNo);
                return rst;
            }

            sql = "update wh_stock_checktask set status='2' where ordercode='" + p_ordercode + "' and billtype='1' and status = '1' and warehousecode = '" + p_warehousecode + "' and makercode='" + p_makercode + "'";
            string[] pp = _WMSService.ExecSQL(sql, DBNo);

            // Unlike DoHZ_Standard_0, only a "-1" reply from the status update stops the run here.
            if (pp[0] == "-1")
            {
                rst[0] = "-1";
                rst[1] = "生成盘点差异失败";
                this.InLog("修改盘点任务状态为2失败", "错误信息:" + pp[1] + "\r\nsql语句:" + sql, p_makercode, DBNo);
                return rst;
            }

            sql = "select ordercode,billtype from wh_stock_checktask where ordercode = '" + p_ordercode + "' and warehousecode = '" + p_warehousecode + "' and status = '2' and ordercode not in(  select ordercode from wh_stock_checktask where ordercode = '" + p_ordercode + "' and status in('0','1','3') and warehousecode ='" + p_warehousecode + "')";
            string[,] pN = _WMSService._QueryData(sql, DBNo);
            //盘点订单不存在的话
            if (pN[0, 0] == "1")
            {
                rst[0] = "1";
                rst[1] = "该单品盘点任务尚未全部完成或者已经确认,请检查";
                return rst;
            }
            else if (pN[0, 0] == "-1")
            {
                rst[0] = "1";
                rst[1] = "查询盘点任务失败";
                this.InLog("查询盘点任务失败", "错误信息:" + pN[0, 1] + "\r\nsql语句:" + sql, p_makercode, DBNo);
                return rst;
            }

            string sBillType = pN[1, 1] == "0" ? "任务盘点" : "即时盘点";

            //备份库存
            WMSService.Tools.DBTools nn9D = new WMSService.Tools.DBTools();
            string s2s2s = string.Empty;
            List<WMSService.Tools.Copy_ColInfo> ss2ss = new List<WMSService.Tools.Copy_ColInfo>();
            ss2ss.Add(nn9D.GetCopy_ColInfo("ordercode", p_ordercode, "=", ""));
            // Backup locations come straight from wh_stock_checkvouch, since this path uses no
            // staging table.
            string[] ss2s = _WMSService.CopyData_Table("wh_stock", "wh_stock_checkbak", "备份", " where  storagecode in (select storagecode from wh_stock_checkvouch where ordercode ='" + p_ordercode + "' and warehousecode ='" + p_warehousecode + "') ", p_makercode, DBNo, false, Newtonsoft.Json.JsonConvert.SerializeObject(ss2ss));
            if (ss2s[0] == "A")
            {
                s2s2s = ss2s[1];
            }
            else
            {
                rst[0] = "-1";
                rst[1] = "操作失败";
                this.InLog("获取盘点前库存备份语句失败", "错误信息:" + ss2s[1] + "\r\n需要备份的表:wh_stock\r\n备份表:wh_stock_checkbak\r\n需备份表查询条件:where  storagecode in (select storagecode from wh_stock_checkvouch where ordercode ='" + p_ordercode + "' and warehousecode ='" + p_warehousecode + "')", p_makercode, DBNo);
                return rst;
            }

            //将明细数据汇总到盘点任务差异表
            using (OdbcConnection odbcConn = _WMSService.OpenConnection(_DBNo))
            {
                if (odbcConn != null)
                {
                    odbcConn.Open();
                    using (OdbcConnEx odbcEx = new OdbcConnEx(odbcConn))
                    {
                        try
                        {
                            //开启事务
                            odbcEx.BeginTraction();

                            // The first transaction only refreshes the backup: the order's old
                            // rows are deleted and the prepared copy statement is run.
                            sql = "DELETE FROM wh_stock_checkbak WHERE ordercode='" + p_ordercode + "' and warehousecode = '" + p_warehousecode + "'";
                            odbcEx.commandText = sql;
                            odbcEx.ExecuteScalar();

                            sql = s2s2s;
                            odbcEx.commandText = sql;
                            odbcEx.ExecuteScalar();

                            odbcEx.Commit();

                            //开始临时执行事务
                            odbcEx.BeginTraction();

                            // wh_stock_checkvouch
                            sql = "select ownercode,areacode,dbo.GetStorageType_StorageCode(storagecode) as storagetype,storagecode,palletcode,invcode,cast(num as float) as num,producedate,expirydate,producenum,producenum_in,producenum_pro,producenum_supplier,cast(YNum as float) as YNum,Y_producenum,Y_producedate,Y_expirydate,Y_producenum_in,Y_producenum_Pro,Y_producenum_supplier,StockID,Y_palletcode,erp_warehouseid,Y_erp_warehouseid from wh_stock_checkvouch ";
                            sql += "   where ordercode='" + p_ordercode + "' and warehousecode='" + p_warehousecode + "' order by areacode,storagecode";

                            // Each detail row already holds its book side (YNum, the Y_ columns,
                            // StockID and Y_palletcode), so differences are taken straight from it
                            // without a stock lookup.
                            List<Hashtable> ids1S = odbcEx.QueryData(sql);
                            if (ids1S == null)
                            {
                                odbcEx.Rollback();
                                odbcConn.Close();
                                rst[0] = "1";
                                rst[1] = "汇总出错,请查看日志文件";
                                this.InLog("明盘，获取盘点信息失败", "sql语句:" + sql, p_makercode, DBNo);
                                return rst;
                            }
                            else if (ids1S.Count == 0)
                            {

                            }
                            else
                            {
                                foreach (Hashtable htTmp in ids1S)
                                {
                                    // wh_stock_checkvouch
                                    string areacode = SqlText(_pf.IfNull(htTmp["areacode"]));
                                    string storagetype = _pf.IfNull(htTmp["storagetype"]);
                                    string storagecode = SqlText(_pf.IfNull(htTmp["storagecode"]));
                                    string palletcode = SqlText(_pf.IfNull(htTmp["palletcode"]));
                                    string invcode = SqlText(_pf.IfNull(htTmp["invcode"]));
                                    string num = SqlText(_pf.IfNull(htTmp["num"]));
                                    string producedate = SqlText(_pf.IfNull(htTmp["producedate"]));
                                    string expirydate = SqlText(_pf.IfNull(htTmp["expirydate"]));
                                    string producenum = SqlText(_pf.IfNull(htTmp["producenum"]));
                                    string ownercode = SqlText(_pf.IfNull(htTmp["ownercode"]));
                                    string producenum_in = SqlText(_pf.IfNull(htTmp["producenum_in"]));
                                    string producenum_pro = SqlText(_pf.IfNull(htTmp["producenum_pro"]));
                                    string producenum_supplier = SqlText(_pf.IfNull(htTmp["producenum_supplier"]));
                                    // An empty book quantity is taken as 0, so decimal.Parse below
                                    // always has a number on the book side.
                                    string ynum = SqlText(_pf.IfNull(htTmp["YNum"]) == "" ? "0" : _pf.IfNull(htTmp["YNum"]));
                                    string y_producedate = SqlText(_pf.IfNull(htTmp["Y_producedate"]));

                                    string y_expirydate = SqlText(_pf.IfNull(htTmp["Y_expirydate"]));
                                    string y_producenum = SqlText(_pf.IfNull(htTmp["Y_producenum"]));
                                    string y_producenum_in = SqlText(_pf.IfNull(htTmp["Y_producenum_in"]));
                                    string y_producenum_Pro = SqlText(_pf.IfNull(htTmp["Y_producenum_Pro"]));
                                    string y_producenum_supplier = SqlText(_pf.IfNull(htTmp["Y_producenum_supplier"]));
                                    string StockID = SqlText(_pf.IfNull(htTmp["StockID"]));
                                    string Y_palletcode = SqlText(_pf.IfNull(htTmp["Y_palletcode"]));
                                    string p_erp_warehouseid = SqlText(_pf.IfNull(htTmp["erp_warehouseid"]));//账面返回仓库
                                    string pd_erp_warehouseid = SqlText(_pf.IfNull(htTmp["Y_erp_warehouseid"]));//盘点仓库

                                    // StockID '-1' marks a counted row with no stock record: one
                                    // row with cytype '2', ynum as stored and cynum equal to the
                                    // count itself, not count minus book. Example: YNum 0 and num
                                    // 4 give 0, 4 and 4.
                                    if (StockID == "-1")
                                    {
                                        sql = "insert into wh_stock_checkdifference (warehousecode   ,ownercode   ,purdate, areacode,  storagecode,  ypalletcode,  palletcode,  yinvcode,  invcode,  yproducedate, producedate,  yexpirydate,   expirydate,   yproducenum,producenum,   ynum,num,cynum,cytype,doman,ordercode,erp_corp,yownercode,yproducenum_in,producenum_in,yproducenum_pro,producenum_pro,yproducenum_supplier,producenum_supplier,erp_warehouseid,StockID)  values (";
                                        sql += "'" + p_warehousecode + "','" + ownercode + "',CONVERT(varchar(10),GETDATE(),120),'" + areacode + "','" + storagecode + "','" + Y_palletcode + "','" + palletcode + "','" + invcode + "','" + invcode + "','" + y_producedate + "','" + producedate + "','" + y_expirydate + "','" + expirydate + "','" + y_producenum + "','" + producenum + "'," + ynum + "," + num + ", " + num + ",  '2' ,'" + p_makercode + "','" + p_ordercode + "','" + ownercode + "','" + ownercode + "','" + y_producenum_in + "','" + producenum_in + "','" + y_producenum_Pro + "','" + producenum_pro + "','" + y_producenum_supplier + "','" + producenum_supplier + "','" + p_erp_warehouseid + "','" + StockID + "')";
                                        odbcEx.commandText = sql;
                                        odbcEx.ExecuteScalar();
                                    }
                                    else
                                    {
                                        // Any change in a batch attribute, whatever the
                                        // quantities, reverses the book line and adds the counted
                                        // line as a new one.
                                        if (y_producedate != producedate || y_expirydate != expirydate || y_producenum != producenum || y_producenum_in != producenum_in || y_producenum_Pro != producenum_pro || y_producenum_supplier != producenum_supplier)
                                        {
                                            // Reversal row: book attributes, ynum the book
                                            // quantity, num 0, cynum its negation and cytype '2',
                                            // keeping the StockID.
                                            sql = " insert into wh_stock_checkdifference (warehousecode   ,ownercode   ,purdate, areacode,  storagecode,  ypalletcode,  palletcode,  yinvcode,  invcode,  yproducedate, producedate,  yexpirydate,   expirydate,   yproducenum,producenum,   ynum,num,cynum,cytype,doman,ordercode,erp_corp,yownercode,yproducenum_in,producenum_in,yproducenum_pro,producenum_pro,yproducenum_supplier,producenum_supplier,erp_warehouseid,StockID)  values (";
                                            sql += "'" + p_warehousecode + "','" + ownercode + "',CONVERT(varchar(10),GETDATE(),120),'" + areacode + "','" + storagecode + "','" + Y_palletcode + "','" + palletcode + "','" + invcode + "','" + invcode + "','" + y_producedate + "','','" + y_expirydate + "','','" + y_producenum + "',''," + ynum + ",0, 0-" + ynum + ",  '2' ,'" + p_makercode + "','" + p_ordercode + "','" + ownercode + "','" + ownercode + "','" + y_producenum_in + "','','" + y_producenum_Pro + "','','" + y_producenum_supplier + "','','" + p_erp_warehouseid + "','" + StockID + "')";
                                            odbcEx.commandText = sql;
                                            odbcEx.ExecuteScalar();

                                            sql = "insert into wh_stock_checkdifference (warehousecode   ,ownercode   ,purdate, areacode,  storagecode,  ypalletcode,  palletcode,  yinvcode,  invcode,  yproducedate, producedate,  yexpirydate,   expirydate,   yproducenum,producenum,   ynum,num,cynum,cytype,doman,ordercode,erp_corp,yownercode,yproducenum_in,producenum_in,yproducenum_pro,producenum_pro,yproducenum_supplier,producenum_supplier,erp_warehouseid,StockID)  values (";
                                            // Addition row: counted attributes, ynum 0, num and
                                            // cynum the count, cytype '1', with StockID '-1' since
                                            // it is not tied to the old stock record.
                                            sql += "'" + p_warehousecode + "','" + ownercode + "',CONVERT(varchar(10),GETDATE(),120),'" + areacode + "','" + storagecode + "','" + Y_palletcode + "','" + palletcode + "','" + invcode + "','" + invcode + "','','" + producedate + "','','" + expirydate + "','','" + producenum + "',0," + num + ", " + num + ",  '1' ,'" + p_makercode + "','" + p_ordercode + "','" + ownercode + "','" + ownercode + "','','" + producenum_in + "','','" + producenum_pro + "','','" + producenum_supplier + "','" + p_erp_warehouseid + "','-1')";
                                            odbcEx.commandText = sql;
                                            odbcEx.ExecuteScalar();
                                        }
                                        else
                                        {
                                            // Same attributes: a quantity change writes the
                                            // reversal and, for a non-zero count, an addition that
                                            // keeps the StockID. Example: YNum 10 and num 7 give
                                            // -10 and +7; num 0 gives only -10.
                                            if (decimal.Parse(ynum) != decimal.Parse(num))
                                            {
                                                sql = "insert into wh_stock_checkdifference (warehousecode   ,ownercode   ,purdate, areacode,  storagecode,  ypalletcode,  palletcode,  yinvcode,  invcode,  yproducedate, producedate,  yexpirydate,   expirydate,   yproducenum,producenum,   ynum,num,cynum,cytype,doman,ordercode,erp_corp,yownercode,yproducenum_in,producenum_in,yproducenum_pro,producenum_pro,yproducenum_supplier,producenum_supplier,erp_warehouseid,StockID)  values (";
                                                sql += "'" + p_warehousecode + "','" + ownercode + "',CONVERT(varchar(10),GETDATE(),120),'" + areacode + "','" + storagecode + "','" + Y_palletcode + "','" + palletcode + "','" + invcode + "','" + invcode + "','" + y_producedate + "','','" + y_expirydate + "','','" + y_producenum + "',''," + ynum + ",0, 0-" + ynum + ",  '2' ,'" + p_makercode + "','" + p_ordercode + "','" + ownercode + "','" + ownercode + "','" + y_producenum_in + "','','" + y_producenum_Pro + "','','" + y_producenum_supplier + "','','" + p_erp_warehouseid + "','" + StockID + "')";
                                                odbcEx.commandText = sql;
                                                odbcEx.ExecuteScalar();

                                                if (decimal.Parse(num) != 0)
                                                {
                                                    sql = "insert into wh_stock_checkdifference (warehousecode   ,ownercode   ,purdate, areacode,  storagecode,  ypalletcode,  palletcode,  yinvcode,  invcode,  yproducedate, producedate,  yexpirydate,   expirydate,   yproducenum,producenum,   ynum,num,cynum,cytype,doman,ordercode,erp_corp,yownercode,yproducenum_in,producenum_in,yproducenum_pro,producenum_pro,yproducenum_supplier,producenum_supplier,erp_warehouseid,StockID)  values (";
                                                    sql += "'" + p_warehousecode + "','" + ownercode + "',CONVERT(varchar(10),GETDATE(),120),'" + areacode + "','" + storagecode + "','" + Y_palletcode + "','" + palletcode + "','" + invcode + "','" + invcode + "','','" + producedate + "','','" + expirydate + "','','" + producenum + "',0," + num + ", " + num + ",  '1' ,'" + p_makercode + "','" + p_ordercode + "','" + ownercode + "','" + ownercode + "','','" + producenum_in + "','','" + producenum_pro + "','','" + producenum_supplier + "','" + p_erp_warehouseid + "','" + StockID + "')";
                                                    odbcEx.commandText = sql;
                                                    odbcEx.ExecuteScalar();
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // 修改盘点任务单生成差异
                            sql = "update wh_stock_checkvouch set status='2' where warehousecode ='" + p_warehousecode + "' and ordercode='" + p_ordercode + "' and status='1'";
                            odbcEx.commandText = sql;
                            odbcEx.ExecuteScalar();

                            //当根据订单生成了差异后,将任务的状态改为3和解冻状态和库位数据 为 0
                            //查询盘点差异表中是否有值
                            sql = " select ordercode from wh_stock_checkdifference where ordercode='" + p_ordercode + "' and warehousecode = '" + p_warehousecode + "' ";
                            string[,] p_tmp = _WMSService._QueryData(sql, odbcEx);
                            // Closing sequence as in DoHZ_Standard_0, except that only wh_stock is
                            // unfrozen here; bd_storageinfo is left unchanged.
                            if (p_tmp[0, 0] == "1")
                            {
                                //有库存则将相应的库存解冻
                                sql = "update wh_stock set freezestatus='0' where warehousecode ='" + p_warehousecode + "' and  storagecode in (select storagecode from wh_stock_checktask where ordercode='" + p_ordercode + "' and status<>'X' )";
                                odbcEx.commandText = sql;
                                odbcEx.ExecuteScalar();

                                //将盘点任务单置为3
                                sql = "update wh_stock_checktask set status='3' where warehousecode ='" + p_warehousecode + "' and  ordercode='" + p_ordercode + "'";
                                odbcEx.commandText = sql;
                                odbcEx.ExecuteScalar();

                                sql = "update wh_stock_checkvouch set status='3' where warehousecode ='" + p_warehousecode + "' and  ordercode='" + p_ordercode + "'";
                                odbcEx.commandText = sql;
                                odbcEx.ExecuteScalar();

                                //将剩余的库位状态置X--不清楚原来的库位数据是否有效
                                sql = "update wh_stock_checktask set status='X' where warehousecode ='" + p_warehousecode + "' and  ordercode='" + p_ordercode + "' and storagecode not in(select storagecode from wh_stock_checkvouch where ordercode='" + p_ordercode + "' )";
                                odbcEx.commandText = sql;
                                odbcEx.ExecuteScalar();
                            }
                            else if (p_tmp[0, 0] == "-1")
                            {
                                odbcEx.Rollback();
                                rst[0] = "1";
                                rst[1] = "生成盘点差异失败";
                                this.InLog("明盘，获取差异信息失败", "错误信息:" + p_tmp[0, 1] + "\r\nsql语句:" + sql, p_makercode, DBNo);
                                return rst;
                            }

                            //添加作业日志
                            odbcEx.commandText = this.GetOrderOpationSQL(p_ordercode, sBillType, "生成盘点差异", p_makercode, p_warehousecode);
                            odbcEx.ExecuteScalar();

                            // Commits the differences, the status changes and the log entry
                            // together.
                            odbcEx.Commit();
                        }
                        catch (Exception e)
                        {
                            odbcEx.Rollback();
                            odbcConn.Close();
                            rst[0] = "1";
                            rst[1] = "汇总失败";
                            this.InLog("生成盘点差异失败,抛出异常", this.getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message + "\r\nsql语句:" + sql, p_makercode, DBNo);
                            return rst;
                        }
                    }
                }
            }

        }
        catch (Exception e)
        {
            rst[0] = "1";
            rst[1] = "汇总失败";
            this.InLog("生成盘点差异失败,抛出异常", this.getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message + "\r\nsql语句:" + sql, p_makercode, DBNo);
            return rst;
        }

        rst[0] = "0";
        rst[1] = "汇总成功";
        return rst;
    }

    /// <summary>
    /// 将文本中的单引号转义后用于SQL语句
    /// </summary>
    private static string SqlText(string value)
    {
        // Doubles each single quote so the value can sit inside a quoted SQL literal, and leaves
        // null as null. Example: a'b becomes a''b.
        return value == null ? null : value.Replace("'", "''");
    }
 
    /// <summary>
    /// provider 仓库号
    /// </summary>
    private string p_warehousecode = string.Empty;
    /// <summary>
    /// 盘点单号
    /// </summary>
    private string p_ordercode = string.Empty;
    /// <summary>
    /// 操作员
    /// </summary>
    private string p_makercode = string.Empty;
  }
}
