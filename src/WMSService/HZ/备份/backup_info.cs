/*
 * Runs a nightly archive of warehouse data. A time-window query acts as a gate, then an optional
 * daily stock snapshot is written. After that, finished, aged records are moved from working
 * tables into matching *_backup tables by copying them and then deleting them. The statements are
 * sent in groups, one ExecSQLS call per group. The first group that reports a non-"0" code throws,
 * which skips all later groups. The caller gets a two-element string array holding a status code
 * and a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using WMSService.HZ;


namespace WMSService.HZ.备份
{
    public class backup_info : HzTemplet
    {
        //客户端调用的方法
        private string FileName = "backup_info.cs";
        /// <summary>
        /// Returns r, where r[0] is "0" with "汇总成功" when the gate skips the run or every group
        /// succeeds, and "1" with "汇总失败" only when the catch block runs.
        /// </summary>
        public string[] DoHZ(string p_warehousecode, string DBNo)
        {
            string[] r = new string[2];
            string[,] ls_re = null;
            // Stores the database number in the inherited field. Every query below is still given
            // DBNo directly.
            _DBNo = DBNo;
            string msg = string.Empty;
            string[] ts = new string[2];

            // The result starts as success before the try block, so the early return and a full
            // run report the same thing. Only an exception changes r.
            r[0] = "0";
            r[1] = "汇总成功";

            try
            {
              
                #region 判断是否符合执行备份条件
                // Style 108 gives a fixed-width hh:mi:ss string, so the BETWEEN works as a plain
                // text comparison. For example, 23:05:30 falls inside the range and 23:10:01 does
                // not. The table is queried only so that the time test has a row to return.
                msg = "select top 1 invcode from bd_inventoryinfo where  CONVERT(varchar(8),GETDATE(),108 ) between '23:00:01' and '23:10:00' ";//限定执行时间
                ls_re = _WMSService._QueryData(msg, DBNo);
                // If the first cell of the gate query is anything other than "0", the method
                // returns the default success pair at once. No snapshot or backup statement runs.
                if (ls_re[0, 0] != "0")
                {
                    return r;   
                }
                #endregion

               

                #region 备份执行

                //大表做每天数据汇总

                List<string> lstr = new List<string>();

                string strsql = string.Empty;

                // The date is converted with varchar(10) and style 121, which keeps only
                // yyyy-mm-dd. This lets hzdate be matched against today's date with no time part.
                msg = "select  top 1  hzdate  from wh_stock_everyday where hzdate=convert(varchar(10),getdate(),121) ";
                string[,] dtTr = _WMSService._QueryData(msg, DBNo);
                // The snapshot insert runs only when the first result cell equals "1". Any other
                // value skips straight to the backup groups.
                if (dtTr[0,0]=="1")
                {
                    // Copies every current wh_stock row, stamped with today's yyyy-mm-dd date
                    // (style 120, truncated to 10 characters). The insert and select column lists
                    // line up by position, so a column added to one list must be added to the
                    // other in the same place.
                    strsql = "insert into wh_stock_everyday (hzdate,id,ownercode,warehousecode,storagecode,palletcode,storagetype,inbatch,invcode,num,tasknum,package,qualitydaynum,producedate,expirydate,producenum,freezestatus,areacode,custcode)select convert(varchar(10),GETDATE(),120),id,ownercode,warehousecode,storagecode,palletcode,storagetype,inbatch,invcode,num,tasknum,package,qualitydaynum,producedate,expirydate,producenum,freezestatus,areacode,custcode from wh_stock ";
                    lstr.Add(strsql);
                    ts = _WMSService.ExecSQLS(lstr.ToArray(), DBNo);
                    // Each group follows the same rule: a non-"0" code in ts[0] becomes an
                    // exception carrying ts[1]. Control jumps to the catch, and groups already
                    // executed by earlier calls are left as they are.
                    if (ts[0] != "0") throw new Exception(ts[1]);
                }


                //备份wh_pick表超过一周的拣货数据，只保留已经完成的拣货数据
                lstr = new List<string>();

                strsql = string.Empty;

                // The cutoff is midnight seven days back, compared as a yyyy-mm-dd string. If
                // today is day D, a pick dated D-8 is moved and one dated D-7 stays. The insert is
                // listed before the delete so rows are copied before they are removed.
                strsql = "insert into wh_pick_backup select * from wh_pick where pickdate<convert(varchar(10),GETDATE()-7,121) and taskstatus ='5'";
                lstr.Add(strsql);
                strsql = "delete from wh_pick where pickdate<convert(varchar(10),GETDATE()-7,121) and taskstatus ='5'";
                lstr.Add(strsql);

                ts = _WMSService.ExecSQLS(lstr.ToArray(), DBNo);
                if (ts[0] != "0") throw new Exception(ts[1]);

                //wh_pick_short表超过一周的数据备份
                lstr = new List<string>();

                strsql = string.Empty;

                // Short-pick rows are aged by hzdate alone, with no status filter, so every row
                // older than seven days moves.
                strsql = "insert into wh_pick_short_backup select * from wh_pick_short where hzdate<convert(varchar(10),GETDATE()-7,121)";
                lstr.Add(strsql);
                strsql = "delete from wh_pick_short where hzdate<convert(varchar(10),GETDATE()-7,121)";
                lstr.Add(strsql);

                ts = _WMSService.ExecSQLS(lstr.ToArray(), DBNo);
                if (ts[0] != "0") throw new Exception(ts[1]);


                //备份so_orderpool_b表超过半个月的数据
                lstr = new List<string>();

                strsql = string.Empty;

                // Detail rows are found through their header's cdate, so they must be copied and
                // deleted while the headers still exist. Deleting so_orderpool_h first would leave
                // the subquery empty and strand the detail rows. The cutoff here is 15 days.
                strsql = "insert into so_orderpool_b_backup select * from so_orderpool_b where hdcode in(select hdcode from so_orderpool_h where cdate<convert(varchar(10),GETDATE()-15,121))";
                lstr.Add(strsql);
                strsql = "delete from so_orderpool_b where hdcode in(select hdcode from so_orderpool_h where cdate<convert(varchar(10),GETDATE()-15,121))";
                lstr.Add(strsql);

                strsql = "insert into so_orderpool_h_backup select * from so_orderpool_h where cdate<convert(varchar(10),GETDATE()-15,121)";
                lstr.Add(strsql);
                strsql = "delete from so_orderpool_h where cdate<convert(varchar(10),GETDATE()-15,121)";
                lstr.Add(strsql);

                ts = _WMSService.ExecSQLS(lstr.ToArray(), DBNo);
                if (ts[0] != "0") throw new Exception(ts[1]);

                //备份wh_pickbz拣货数据表备货数据 

                lstr = new List<string>();

                strsql = string.Empty;

                // Here the detail rows are chosen by their own hzdate and orderstatus rather than
                // through wh_pickbz_h. The detail and header tables are therefore aged separately,
                // on different columns and statuses.
                strsql = "insert into wh_pickbz_b_backup select * from wh_pickbz_b where hzdate<convert(varchar(10),GETDATE()-15,121) and orderstatus in('L','6')  ";
                lstr.Add(strsql);
                strsql = "delete from wh_pickbz_b where hzdate<convert(varchar(10),GETDATE()-15,121) and orderstatus in('L','6')";
                lstr.Add(strsql);

                strsql = "insert into wh_pickbz_h_backup select * from wh_pickbz_h where pickdate <convert(varchar(10),GETDATE()-15,121) and taskstatus ='5'";
                lstr.Add(strsql);
                strsql = "delete from wh_pickbz_h where pickdate <convert(varchar(10),GETDATE()-15,121) and taskstatus ='5'";
                lstr.Add(strsql);

                ts = _WMSService.ExecSQLS(lstr.ToArray(), DBNo);
                if (ts[0] != "0") throw new Exception(ts[1]);

               
                //备份wh_pickbz_short缺货备货表数据

                lstr = new List<string>();

                strsql = string.Empty;

                strsql = "insert into wh_pickbz_short_backup select * from wh_pickbz_short where hzdate<convert(varchar(10),GETDATE()-15,121)";
                lstr.Add(strsql);
                strsql = "delete from wh_pickbz_short where hzdate<convert(varchar(10),GETDATE()-15,121)";
                lstr.Add(strsql);

                ts = _WMSService.ExecSQLS(lstr.ToArray(), DBNo);
                if (ts[0] != "0") throw new Exception(ts[1]);

                //备份so_orderpoolbz表数据

                lstr = new List<string>();

                strsql = string.Empty;

                // The ustatus filter is applied to the header. Detail rows follow their header's
                // status through the hdcode subquery, which is why the same condition appears in
                // all four statements.
                strsql = "insert into so_orderpoolbz_b_backup select * from so_orderpoolbz_b where hdcode in(select hdcode from so_orderpoolbz_h where cdate<convert(varchar(10),GETDATE()-15,121) and ustatus in('H','2'))";
                lstr.Add(strsql);
                strsql = "delete from so_orderpoolbz_b where hdcode in(select hdcode from so_orderpoolbz_h where cdate<convert(varchar(10),GETDATE()-15,121) and ustatus in('H','2'))";
                lstr.Add(strsql);
                strsql = "insert into so_orderpoolbz_h_backup select * from so_orderpoolbz_h where cdate<convert(varchar(10),GETDATE()-15,121) and ustatus in('H','2')";
                lstr.Add(strsql);
                strsql = "delete from so_orderpoolbz_h where cdate<convert(varchar(10),GETDATE()-15,121) and ustatus in('H','2')";
                lstr.Add(strsql);

                ts = _WMSService.ExecSQLS(lstr.ToArray(), DBNo);
                if (ts[0] != "0") throw new Exception(ts[1]);

                //备份订单表数据

                lstr = new List<string>();

                strsql = string.Empty;

                // This group and the next both look up orders in so_order_h. They must run before
                // so_order_h rows are deleted at the end of the following group, otherwise the
                // lookups would no longer match the aged orders. The cutoff is 31 days.
                strsql = "insert into so_order_preprocess_b_backup select * from so_order_preprocess_b where ordercode in(select ordercode from so_order_h where orderdate <convert(varchar(10),GETDATE()-31,121) and ustatus in('2','L')) ";
                lstr.Add(strsql);
                strsql = "delete from so_order_preprocess_b where ordercode in(select ordercode from so_order_h where orderdate <convert(varchar(10),GETDATE()-31,121) and ustatus in('2','L')) ";
                lstr.Add(strsql);

                ts = _WMSService.ExecSQLS(lstr.ToArray(), DBNo);
                if (ts[0] != "0") throw new Exception(ts[1]);


                lstr = new List<string>();

                strsql = string.Empty;

                // Delivery and detail rows are moved before the header delete that closes this
                // group, because all of them select by ordercode from so_order_h.
                strsql = "insert into so_order_delivery_backup select * from so_order_delivery where ordercode in (select ordercode from so_order_h where orderdate <convert(varchar(10),GETDATE()-31,121) and ustatus in('2','L'))";
                lstr.Add(strsql);
                strsql = "delete from so_order_delivery where ordercode in (select ordercode from so_order_h where orderdate <convert(varchar(10),GETDATE()-31,121) and ustatus in('2','L'))";
                lstr.Add(strsql);

                strsql = "insert into so_order_b_backup  select * from so_order_b where ordercode in(select ordercode from so_order_h where orderdate <convert(varchar(10),GETDATE()-31,121) and ustatus in('2','L'))";
                lstr.Add(strsql);
                strsql = "delete from so_order_b where ordercode in(select ordercode from so_order_h where orderdate <convert(varchar(10),GETDATE()-31,121) and ustatus in('2','L'))";
                lstr.Add(strsql);

                strsql = "insert into so_order_h_backup select * from so_order_h where orderdate <convert(varchar(10),GETDATE()-31,121) and ustatus in('2','L')";
                lstr.Add(strsql);
                strsql = "delete from so_order_h where orderdate <convert(varchar(10),GETDATE()-31,121) and ustatus in('2','L')";
                lstr.Add(strsql);

                ts = _WMSService.ExecSQLS(lstr.ToArray(), DBNo);
                if (ts[0] != "0") throw new Exception(ts[1]);


                //备份so_final数据表
                lstr = new List<string>();

                strsql = string.Empty;

                // Final bills use a 31-day cutoff on the header billdate with no status filter. As
                // with the other pairs, the details are moved before the header rows.
                strsql = "insert into so_final_b_backup select * from so_final_b where billcode in(select billcode from so_final_h where billdate <convert(varchar(10),GETDATE()-31,121) )";
                lstr.Add(strsql);
                strsql = "delete from so_final_b where billcode in(select billcode from so_final_h where billdate <convert(varchar(10),GETDATE()-31,121) )";
                lstr.Add(strsql);

                strsql = "insert into so_final_h_backup select * from so_final_h where billdate <convert(varchar(10),GETDATE()-31,121) ";
                lstr.Add(strsql);
                strsql = "delete from so_final_h where billdate <convert(varchar(10),GETDATE()-31,121) ";
                lstr.Add(strsql);

                ts = _WMSService.ExecSQLS(lstr.ToArray(), DBNo);
                if (ts[0] != "0") throw new Exception(ts[1]);

                //备份WH_TASK_MOVEGOODS,超过一周的移库任务

                lstr = new List<string>();

                strsql = string.Empty;

                // Only move tasks with status '3' that are older than seven days are archived.
                // Tasks in any other status stay regardless of age.
                strsql = "insert into wh_task_movegoods_backup select * from wh_task_movegoods where taskdate <convert(varchar(10),GETDATE()-7,121) and status ='3'";
                lstr.Add(strsql);
                strsql = "delete from wh_task_movegoods where taskdate <convert(varchar(10),GETDATE()-7,121) and status ='3' ";
                lstr.Add(strsql);

                ts = _WMSService.ExecSQLS(lstr.ToArray(), DBNo);
                if (ts[0] != "0") throw new Exception(ts[1]);

                //备份盘点数据
                lstr = new List<string>();
                strsql = string.Empty;
                // Every check table is keyed by ordercode on wh_stock_checktask, so the task rows
                // are copied and deleted last in this group. Moving them earlier would empty the
                // subqueries for the remaining tables.
                strsql = "insert into wh_stock_checkvouch_backup select * from wh_stock_checkvouch where ordercode in(select ordercode from wh_stock_checktask where orderdate <convert(varchar(10),GETDATE()-7,121) and status ='3')";
                lstr.Add(strsql);
                strsql = "delete from wh_stock_checkvouch where ordercode in(select ordercode from wh_stock_checktask where orderdate <convert(varchar(10),GETDATE()-7,121) and status ='3')";
                lstr.Add(strsql);

                strsql = "insert into wh_stock_checkdifference_backup select * from wh_stock_checkdifference where ordercode in(select ordercode from wh_stock_checktask where orderdate <convert(varchar(10),GETDATE()-7,121) and status ='3')";
                lstr.Add(strsql);
                strsql = "delete from wh_stock_checkdifference where ordercode in(select ordercode from wh_stock_checktask where orderdate <convert(varchar(10),GETDATE()-7,121) and status ='3')";
                lstr.Add(strsql);

                strsql = "insert into wh_stock_checkbill_b_backup select * from wh_stock_checkbill_b where ordercode in(select ordercode from wh_stock_checktask where orderdate <convert(varchar(10),GETDATE()-7,121) and status ='3')";
                lstr.Add(strsql);
                strsql = "delete from wh_stock_checkbill_b where ordercode in(select ordercode from wh_stock_checktask where orderdate <convert(varchar(10),GETDATE()-7,121) and status ='3')";
                lstr.Add(strsql);

                strsql = "insert into wh_stock_checkbill_h_backup select * from wh_stock_checkbill_h where ordercode in(select ordercode from wh_stock_checktask where orderdate <convert(varchar(10),GETDATE()-7,121) and status ='3')";
                lstr.Add(strsql);
                strsql = "delete from wh_stock_checkbill_h where ordercode in(select ordercode from wh_stock_checktask where orderdate <convert(varchar(10),GETDATE()-7,121) and status ='3')";
                lstr.Add(strsql);

                // Dock detail rows are reached through two levels: the dock header, then the check
                // task. The dock header must still be present, so it is moved only after its
                // details. Both levels also require DsSendflag = 'Y'.
                strsql = "insert into wh_stock_checkdock_b_backup select * from wh_stock_checkdock_b where billcode in(select billcode from wh_stock_checkdock_h where ordercode in(select ordercode from wh_stock_checktask where orderdate <convert(varchar(10),GETDATE()-7,121) and status ='3') and DsSendflag = 'Y')";
                lstr.Add(strsql);
                strsql = "delete from wh_stock_checkdock_b where billcode in(select billcode from wh_stock_checkdock_h where ordercode in(select ordercode from wh_stock_checktask where orderdate <convert(varchar(10),GETDATE()-7,121) and status ='3') and DsSendflag = 'Y')";
                lstr.Add(strsql);

                strsql = "insert into wh_stock_checkdock_h_backup select * from wh_stock_checkdock_h where ordercode in(select ordercode from wh_stock_checktask where orderdate <convert(varchar(10),GETDATE()-7,121) and status ='3') and DsSendflag = 'Y'";
                lstr.Add(strsql);
                strsql = "delete from wh_stock_checkdock_h where ordercode in(select ordercode from wh_stock_checktask where orderdate <convert(varchar(10),GETDATE()-7,121) and status ='3') and DsSendflag = 'Y'";
                lstr.Add(strsql);

                // Runs after all dependent check tables have been handled, since their filters
                // read this table.
                strsql = "insert into wh_stock_checktask_backup select * from wh_stock_checktask where orderdate <convert(varchar(10),GETDATE()-7,121) and status ='3'";
                lstr.Add(strsql);
                strsql = "delete from wh_stock_checktask where orderdate <convert(varchar(10),GETDATE()-7,121) and status ='3'";
                lstr.Add(strsql);

                ts = _WMSService.ExecSQLS(lstr.ToArray(), DBNo);
                if (ts[0] != "0") throw new Exception(ts[1]);



                //备份一周之前的收货记录
                lstr = new List<string>();
                strsql = string.Empty;

                // Receiving records older than seven days are moved only when Status is '1'.
                strsql = "insert into wh_instock_backup select * from wh_instock where dodate  <convert(varchar(10),GETDATE()-7,121)  and Status ='1'";
                lstr.Add(strsql);
                strsql = "delete from wh_instock where dodate  <convert(varchar(10),GETDATE()-7,121)  and Status ='1'";
                lstr.Add(strsql);

                ts = _WMSService.ExecSQLS(lstr.ToArray(), DBNo);
                if (ts[0] != "0") throw new Exception(ts[1]);


                lstr = new List<string>();
                strsql = string.Empty;
                // Receipts need both status = '2' and warestatus = '2'. A receipt that meets only
                // one of them stays in wh_receipt however old it is.
                strsql = "insert into wh_receipt_backup select * from wh_receipt where dodate  <convert(varchar(10),GETDATE()-7,121)  and  status ='2' and warestatus = '2'";
                lstr.Add(strsql);
                strsql = "delete from wh_receipt where dodate  <convert(varchar(10),GETDATE()-7,121)  and  status ='2' and warestatus = '2'";
                lstr.Add(strsql);

                ts = _WMSService.ExecSQLS(lstr.ToArray(), DBNo);
                if (ts[0] != "0") throw new Exception(ts[1]);

                #endregion

            }
            catch (Exception ex)
            {
                // SetLock is called with false for this warehouse only on the failure path. The
                // success path makes no SetLock call in this method.
                SetLock(p_warehousecode, false, DBNo);
                r[0] = "1";
                r[1] = "汇总失败";
                // The log entry combines the location taken from the stack trace by
                // getErrorRowNow, using FileName as the file tag, with the exception message. For
                // a failed group, that message is the ts[1] text from ExecSQLS.
                InLog("汇总失败", getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, "", DBNo);

            }

            return r;
        }
    }

}
