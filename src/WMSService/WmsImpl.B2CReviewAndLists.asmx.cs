/*
 * Runs the B2C outbound recheck at a packing station, along with small lookups for handheld
 * dropdown lists, a stock-location owner check, fee calculation and image encoding.
 * CommitReCheck_B2C first turns a courier number into its order and stops early if that order is
 * already rechecked or has been cancelled. Otherwise it uses one OdbcConnEx session to book picked
 * quantities against the open order lines, write the final outbound bill, set the order status and
 * record the recheck. Both that method and B2C_FHCY, which resends or applies 划零 to an order, then
 * check whether every order of the wave has a recheck record. If so, they turn leftover pick
 * quantities into difference and put-away rows and close the pick list and the wave. The remaining
 * methods run one query and return its rows, while getstorageowner and HZ_Fee_Standard pass their
 * arguments on to other classes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using System.Data.Odbc;
using System.Drawing;
using System.Security.Cryptography;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.Formula.Functions;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using WMSService.HZ;
using Newtonsoft.Json;
using WMSService.HZ.报表;

namespace WMSService
{
    public partial class WmsImpl : System.Web.Services.WebService
    {
        #region B2C复核检查
        /// <summary>
        /// B2C复核检查
        /// </summary>
        /// <param name="warehouseCode">登录仓库</param>
        /// <param name="pickcode">拣选单号</param>
        /// <param name="deliverycode">快递单号</param>
        /// <param name="userID">登陆人</param>
        /// <param name="DBNo">数据库编码</param>
        /// <returns>successflag[0]:0 成功,-1 失败;1 已复核或拦截,</returns>
        public string[] CommitReCheck_B2C(string warehouseCode, string pickcode, string deliverycode,
            string userID, string DBNo)
        {
            // successflag[0] is "1" for a business stop, with the reason code in [1] (1 unknown
            // courier, 2 already rechecked, 3 cancelled and intercepted, 4 nothing left to ship, 5
            // pick shortage), is "-1" with a message on error, and is "0" on full success.
            string[] successflag = new string[3];
            // The sql variable is reused for each statement in turn, so every InLog call below
            // logs whichever statement was built last before it.
            string sql = String.Empty;
            string ordercodetem = String.Empty;
            List<string> sqllist = new List<string>();
            string[,] QueryList;
            string[] extr;
            HzTemplet hz = new HzTemplet();

            // The pick code and user are kept as received for the recheck insert near the end,
            // which binds them to ? placeholders instead of splicing them into the SQL text; the
            // concatenated statements use the EscapeSqlLiteral results of these inputs.
            string rawPickcode = pickcode, rawUserID = userID;
            warehouseCode = EscapeSqlLiteral(warehouseCode);
            pickcode = EscapeSqlLiteral(pickcode);
            deliverycode = EscapeSqlLiteral(deliverycode);
            userID = EscapeSqlLiteral(userID);

            //根据快递单号获取订单号
            sql = "select ordercode from wh_deliveryExpress where LogisticCode='" + deliverycode + "' and  warehousecode='" + warehouseCode + "'";
            // As read throughout this file, the first cell from _QueryData is a status: "0" when
            // rows came back, with data starting at row 1, "1" when nothing matched, and "-1" on
            // error, with the message in [0,1].
            QueryList = _QueryData(sql, DBNo);
            // An unknown courier number stops with reason 1 before anything is read or written for
            // the order.
            if (QueryList[0, 0] == "1")
            {
                successflag[0] = "1";
                successflag[1] = "1";//检查的快递单号不存在
                return successflag;
            }
            else if (QueryList[0, 0] == "-1")
            {
                // A failed lookup is reported as -1 with a message and logged with the statement
                // that failed.
                successflag[0] = "-1";
                successflag[1] = "检查快递单号是否正确失败";
                InLog("B2C复核检查快递单号是否正确失败", "错误信息：" + QueryList[0, 1] + "\r\nsql语句:" + sql, userID, DBNo);
                return successflag;
            }
            // Only the first data row is used, so if a courier number maps to several orders, the
            // first one returned wins; the value as returned goes back to the caller in
            // successflag[2], and the EscapeSqlLiteral copy goes into later SQL.
            string returnedOrdercode = QueryList[1, 0];
            ordercodetem = EscapeSqlLiteral(returnedOrdercode);

            //校验订单是否已复核
            sql = "select id from WH_RECHECKTASK_B2C_Order where ordercode='" + ordercodetem + "'";
            QueryList = _QueryData(sql, DBNo);
            // Any row in the recheck table counts as already handled, including orders intercepted
            // as cancelled, because the branch below writes a recheck row with status X; scanning
            // the same parcel again therefore reports reason 2.
            if (QueryList[0, 0] == "0")
            {
                successflag[0] = "1";
                successflag[1] = "2";
                successflag[2] = returnedOrdercode;
                return successflag;
            }
            else if (QueryList[0, 0] == "-1")
            {
                successflag[0] = "-1";
                successflag[1] = "检查快递单号是否已复核失败";
                InLog("B2C复核检查快递单号是否已复核失败", "错误信息：" + QueryList[0, 1] + "\r\nsql语句:" + sql, userID, DBNo);
                return successflag;
            }

            //检查订单是否废弃
            sql = "select id from impl_so_order_cancle where ordercode='" + ordercodetem + "'";
            QueryList = _QueryData(sql, DBNo);
            // A cancel record turns the scan into an interception instead of a recheck: the
            // statements below mark the order X in the recheck table, set the cancel record to Y,
            // void both order headers with user, date and time, and add an operation log row. No
            // pick or stock quantity is touched on this path.
            if (QueryList[0, 0] == "0")
            {
                sql = "insert into WH_RECHECKTASK_B2C_Order(pickcode,ordercode,status,dodate,dotime," +
                     "doman) values('" + pickcode + "','" + ordercodetem + "','X',dbo.getdatetime('date'),dbo.getdatetime('time'),'" + userID + "')";
                sqllist.Add(sql);
                // The flag='N' condition leaves a cancel record that is already Y as it is.
                sql = "update impl_so_order_cancle set flag='Y' where ordercode='" + ordercodetem + "' and flag='N'";
                sqllist.Add(sql);

                sql = "update so_order_h set hstatus ='X',ustatus='X',fqman = '" + userID + "',fqdate = convert(varchar(10),getdate(),120),fqtime = convert(varchar(10),getdate(),24) where ordercode='" + ordercodetem + "'";
                sqllist.Add(sql);
                sql = "update so_order_h_receive set ustatus ='X',hstatus ='X',fqman = '" + userID + "',fqdate=convert(varchar(10),getdate(),120),fqtime=convert(varchar(10),getdate(),24) where ordercode = '" + ordercodetem + "'";
                sqllist.Add(sql);
                //生成订单操作日志
                sql = GetOrderOpationSQL(ordercodetem, "出库订单", "复核拦截", "", warehouseCode);
                sqllist.Add(sql);

                // The statements go through ExecSQLS as one batch; a first element of "0" is read
                // as success, and [1] holds the message otherwise.
                extr = ExecSQLS(sqllist.ToArray(), DBNo);
                if (extr[0] == "0")
                {
                    //复核成功,返回
                    successflag[0] = "1";
                    // Reason 3 tells the caller that the parcel was intercepted, with the order
                    // code in [2].
                    successflag[1] = "3";
                    successflag[2] = returnedOrdercode;
                    return successflag;
                }
                else
                {
                    successflag[0] = "-1";
                    successflag[1] = "该订单已废弃，拦截订单失败";
                    InLog("复核拦截废弃订单失败", "错误信息:" + extr[1] + "\r\nsql语句:" + sql, userID, DBNo);
                    return successflag;
                }
            }
            else if (QueryList[0, 0] == "-1")
            {
                successflag[0] = "-1";
                successflag[1] = "检测订单是否已废弃失败";
                InLog("B2C复核，查询订单是否有取消记录失败", "错误信息:" + QueryList[0, 1] + "\r\nsql语句:" + sql, userID, DBNo);
                return successflag;
            }

            // Everything from here runs through one OdbcConnEx on a single open connection. Commit
            // is reached only after every step has succeeded, and each early return after the
            // first write calls Rollback first; the two order-line checks return without it
            // because nothing has been written yet.
            using (OdbcConnection dc = OpenConnection(DBNo))
            {
                if (dc != null)
                {
                    dc.Open();
                    using (OdbcConnEx accessDB = new OdbcConnEx(dc))
                    {
                        try
                        {
                            List<Hashtable> dt,dt1;
                            string orderid,matId, matName,taskId, warehouseId, corpId, leftnum,  matnum;
                            //查找订单的明细  根据匹配标记已经完全匹配
                            sql = "select id,invcode,ordernum-isnull(outnum,0) as ordernum,erp_warehouseid,erp_corp,dbo.getinvname(invcode) invname from so_order_b where ordercode='" + ordercodetem + "' and ordernum-isnull(outnum,0)>0";
                            dt = accessDB.QueryData(sql);
                            if (dt == null)
                            {
                                dc.Close();
                                successflag[0] = "-1";
                                successflag[1] = "复核失败";
                                InLog("B2C出库复核，查询待复核的订单明细失败", "sql语句:" + sql, userID, DBNo);
                                return successflag;
                            }
                            if (dt.Count == 0)
                            {
                                //待复核的订单没有明细
                                dc.Close();
                                successflag[0] = "1";
                                successflag[1] = "4";
                                successflag[2] = returnedOrdercode;
                                InLog("B2C出库复核，订单没有明细", "sql语句:" + sql, userID, DBNo);
                                return successflag;
                            }
                            else
                            {
                                foreach (Hashtable ht in dt)
                                {
                                    // Item, ERP warehouse and ERP company go into the pick query
                                    // below, so they pass through EscapeSqlLiteral; the quantity
                                    // and line id are concatenated as read.
                                    matId = EscapeSqlLiteral(pf.IfNull(ht["invcode"]));
                                    matName = pf.IfNull(ht["invname"]);
                                    matnum = pf.IfNull(ht["ordernum"]);
                                    warehouseId = EscapeSqlLiteral(pf.IfNull(ht["erp_warehouseid"]));
                                    corpId = EscapeSqlLiteral(pf.IfNull(ht["erp_corp"]));
                                    orderid = pf.IfNull(ht["id"]);

                                    // Pick rows must match the pick code, item, ERP warehouse and
                                    // ERP company, and must still hold quantity that is not yet
                                    // reviewed (picknum minus fhnum above 0), so a row that is
                                    // fully reviewed is never drawn from again.
                                    sql = "select id,picknum-isnull(fhnum,0) as leftnum from wh_pick" +
                                        " where pickcode='" + pickcode + "' and invcode='" + matId + "' and erp_warehouseid='" + warehouseId + "' and erp_corp='" + corpId + "' and picknum-isnull(fhnum,0)>0";
                                    dt1 = accessDB.QueryData(sql);
                                    if (dt1 == null)
                                    {
                                        accessDB.Rollback();
                                        dc.Close();
                                        successflag[0] = "-1";
                                        successflag[1] = "复核失败";
                                        InLog("B2C出库复核，根据订单明细匹配拣选信息失败", "订单明细ID" + orderid + "\r\nsql语句:" + sql, userID, DBNo);
                                        return successflag;
                                    }
                                    // No matching pick row with quantity left means the picked
                                    // goods cannot cover this order line, so the method stops with
                                    // reason 5.
                                    if (dt1.Count == 0)
                                    {
                                        //待复核的订单没有明细
                                        accessDB.Rollback();
                                        dc.Close();
                                        successflag[0] = "1";
                                        successflag[1] = "5";
                                        InLog("B2C出库复核，订单没有明细", "sql语句:" + sql, userID, DBNo);
                                        return successflag;
                                    }
                                    else
                                    {
                                        // Each order line is filled greedily across its pick rows,
                                        // in the order the query returns them.
                                        foreach (Hashtable ht1 in dt1)
                                        {
                                            taskId = pf.IfNull(ht1["id"]);
                                            leftnum = pf.IfNull(ht1["leftnum"]);
                                            // Example: a line needs 10 and the pick rows have 4
                                            // and 8 left. The first row has 4 < 10, so fhnum and
                                            // outnum each grow by 4 and 6 remains. The second row
                                            // has 8 ≥ 6, so both grow by 6, the remainder becomes
                                            // 0 and the loop stops.
                                            if (decimal.Parse(leftnum) >= decimal.Parse(matnum))
                                            {
                                                // In both branches, fhnum on the pick row and outnum
                                                // on the order line grow by the same amount, which
                                                // keeps reviewed pick quantity and shipped order
                                                // quantity equal.
                                                sql = "update wh_pick set fhnum+=" + matnum + " where id=" + taskId;
                                                accessDB.commandText = sql;
                                                accessDB.ExecuteScalar();
                                                sql = "update so_order_b set outnum+=" + matnum + " where id=" + orderid;
                                                accessDB.commandText = sql;
                                                accessDB.ExecuteScalar();
                                                // Setting the remainder to 0 before the break lets
                                                // the shortage check after the loop pass.
                                                matnum = "0";
                                                break;
                                            }
                                            else
                                            {
                                                sql = "update wh_pick set fhnum+=" + leftnum + " where id=" + taskId;
                                                accessDB.commandText = sql;
                                                accessDB.ExecuteScalar();
                                                sql = "update so_order_b set outnum+=" + leftnum + " where id=" + orderid;
                                                accessDB.commandText = sql;
                                                accessDB.ExecuteScalar();
                                                // The remainder is kept as text and parsed again on
                                                // each pass, so each row works from the value the
                                                // previous row left.
                                                matnum = (decimal.Parse(matnum) - decimal.Parse(leftnum)).ToString();
                                            }
                                        }
                                        // A remainder above zero means the pick rows together held
                                        // less than the line needs. Example: a need of 10 with
                                        // rows of 4 and 3 leaves 3, so the increments already
                                        // issued are followed by Rollback and reason 5.
                                        if (decimal.Parse(matnum) > 0)
                                        {
                                            //待复核的订单没有明细
                                            accessDB.Rollback();
                                            dc.Close();
                                            successflag[0] = "1";
                                            successflag[1] = "5";
                                            successflag[2] = returnedOrdercode;
                                            InLog("B2C出库复核，订单没有明细", "sql语句:" + sql, userID, DBNo);
                                            return successflag;
                                        }
                                    }
                                }
                            }

                            string returnordercode = String.Empty;
                            // GetOrdercode supplies the new outbound bill number for this
                            // warehouse; a first element of "0" is read as success, with the
                            // number in [1].
                            string[] ordeCode = GetOrdercode(warehouseCode, DBNo);
                            if (ordeCode[0] == "0")
                            {
                                returnordercode = ordeCode[1];
                            }
                            else
                            {
                                accessDB.Rollback();
                                dc.Close();
                                successflag[0] = "-1";
                                successflag[1] = "复核失败";
                                InLog("B2C出库复核，获取最大出库单号失败", "sql语句:" + sql, userID, DBNo);
                                return successflag;
                            }
                            // The final outbound header copies the order header's fields under the
                            // new bill number, stamps the current date and time, and starts with
                            // print and dock status N and status 1.
                            sql = "insert into SO_FINAL_H(billcode, warehousecode, shopid, custcode," +
              " ordercode, billtype, billdate, billtime,orderdate, ordertime," +
              " isurgent, printstatus, dockstatus, status,applicantcode, applicantname,auditorcode, auditorname,makercode, makername,mtype,ispay,isgetself,isFromDS,remark,erp_orderID,ownercode,platcode,gather_waveno,hdcode,ordertype,o_ordercode,tmswaveno,E_PalletForm) " +
              " select '" + returnordercode + "',aa.warehousecode,aa.shopid,aa.custcode, " +
              " aa.ordercode,aa.billtype,CONVERT(varchar(10),  getdate() , 120 ),CONVERT(varchar(10),  getdate() ,108),aa.orderdate,aa.ordertime, " +
              " aa.isurgent,'N','N','1' ,applicantcode, applicantname,auditorcode, auditorname,makercode, makername,mtype,ispay,isgetself,isFromDS,remark,erp_orderID,ownercode,platcode,gather_waveno,hdcode,ordertype,o_ordercode,tmswaveno,E_PalletForm from so_order_h aa where aa.ordercode='" + ordercodetem + "' and aa.warehousecode ='" + warehouseCode + "'";
                            accessDB.commandText = sql;
                            accessDB.ExecuteScalar();

                            // Final bill lines are grouped by order, item, unit, price, ERP
                            // company, ERP warehouse and ERP line id, so lines that share these
                            // keys become one row. realnum is the total outnum, which includes the
                            // quantities booked in the loop above, and nmoney is outnum times
                            // price rounded to 2 places.
                            sql = "insert into SO_FINAL_B( billcode,invcode, invname, unitcode, producenum, " +
                           " expirydate, rprice, ordernum, realnum, nmoney, " +
                           " producedate,erp_corp,erp_warehouseid,erp_orderbID,ordercode,outtracecode,producenum_in,producenum_Pro,producenum_supplier) " +
                           " select '" + returnordercode + "',aa.invcode,dbo.getinvname(invcode),unitcode,'', '',rprice,sum(ordernum),sum(aa.outnum),round(sum(aa.outnum*rprice),2),'' ,aa.erp_corp,aa.erp_warehouseid,erp_orderbID,ordercode,'','','','' from so_order_b aa where aa.ordercode='" + ordercodetem + "'  group by  aa.ordercode,aa.invcode,aa.unitcode,aa.rprice,aa.erp_corp,aa.erp_warehouseid,erp_orderbID";
                            accessDB.commandText = sql;
                            accessDB.ExecuteScalar();

                            // A status 2 finish record is added for the order, with empty courier
                            // fields and the current time.
                            sql = "insert into so_order_finish(warehousecode,ordercode,status,remark,deliveryCode,deliveryName,AddDate) " +
                            "select warehousecode,ordercode,'2','您的订单拣货完成','','',getdate() from so_order_h where warehousecode = '" + warehouseCode + "' and ordercode ='" + ordercodetem + "'";

                            accessDB.commandText = sql;
                            accessDB.ExecuteScalar();

                            sql = GetOrderOpationSQL(ordercodetem, "出库订单", "生成出库单", "", warehouseCode);
                            accessDB.commandText = sql;
                            accessDB.ExecuteScalar();

                            // These two updates exclude each other on the order's total open
                            // quantity: a total above 0 gives ustatus 2, and a total of exactly 0
                            // gives 3. Example: ordered 5 and 3, shipped 5 and 3, open total 0, so
                            // only the second update matches.
                            sql = "update so_order_h set ustatus='2' where ordercode='" + ordercodetem + "' and warehousecode ='" + warehouseCode + "' and (select sum(ordernum-isnull(outnum,0)) from so_order_b where ordercode=so_order_h.ordercode )>0 ";
                            accessDB.commandText = sql;
                            accessDB.ExecuteScalar();
                            sql = "update so_order_h set ustatus='3' where ordercode='" + ordercodetem + "' and warehousecode ='" + warehouseCode + "' and (select sum(ordernum-isnull(outnum,0)) from so_order_b where ordercode=so_order_h.ordercode )=0 ";
                            accessDB.commandText = sql;
                            accessDB.ExecuteScalar();

                            //记录订单已复核
                            sql = "insert into WH_RECHECKTASK_B2C_Order(pickcode,ordercode,status,dodate,dotime,doman) values(?,?,'1',dbo.getdatetime('date'),dbo.getdatetime('time'),?)";
                            accessDB.ExecuteNonQuery(sql, rawPickcode, returnedOrdercode, rawUserID);

                            //检查该波次是否还有未复核的订单
                            sql = "select ordercode from so_order_h where hdcode='" + pickcode + "' and not exists (select ordercode from WH_RECHECKTASK_B2C_Order where ordercode=so_order_h.ordercode )";
                            dt = accessDB.QueryData(sql);
                            // A null result is treated as a failed query, and everything done for
                            // this order is rolled back.
                            if (dt == null)
                            {
                                accessDB.Rollback();
                                dc.Close();
                                successflag[0] = "-1";
                                successflag[1] = "复核失败";
                                InLog("B2C出库复核，检测是否有未复核订单失败", "sql语句:" + sql, userID, DBNo);
                                return successflag;
                            }
                            // With no orders left, the wave is closed in a fixed order. Pick rows
                            // still holding unreviewed quantity are flagged cyflag Y first,
                            // because the two inserts that follow read only flagged rows.
                            // taskstatus becomes 5 only afterwards, because the flagging matches
                            // taskstatus 3.
                            if (dt.Count == 0)
                            {
                                //找到拣选单
                                //把拣选单货主拣选的完成数量大于0未拣选完的更改标识
                                sql = "update wh_pick set cyflag='Y' where pickcode='" + pickcode + "' and taskstatus='3'  and picknum-isnull(fhnum,0)>0";
                                accessDB.commandText = sql;
                                accessDB.ExecuteScalar();
                                //将需要盘点的生成盘点单
                                sql = " insert into wh_diff (rwflwid,rwtype,storagecode,invcode ,num,producenum  ,producedate,expirydate ,DODATE ,DOTIME,STAT ,warehousecode,ownercode,zrman,producenum_in,producenum_Pro,producenum_supplier,erp_warehouseid) SELECT cast(ID as varchar(20) ),'2','',invcode,sum(picknum-isnull(fhnum,0)),'','','',dbo.getdatetime('date'),dbo.getdatetime('time'),'1',warehousecode,ownercode,'" + userID + "','','','',erp_warehouseid  FROM wh_pick where pickcode='" + pickcode + "' and cyflag = 'Y' and  warehousecode = '" + warehouseCode + "'  group by invcode,warehousecode,ownercode,erp_warehouseid,ID";
                                accessDB.commandText = sql;
                                accessDB.ExecuteScalar();
                                //添加入库任务派发
                                sql = "insert into WH_INSTOCK (wh_check_diff_flwid,warehouseCode,storagecode,storagetype,invCode,num,dodate, Status,producenum,producedate,expirydate,qualitydaynum,receipttype,ownerCode,palletcode,checkcyflag,erp_corp,erp_warehouseid, inbatch,producenum_in,producenum_Pro,producenum_supplier) " +
                                " SELECT cast(ID as varchar(20) ),warehousecode,'','',invcode,sum(picknum-isnull(fhnum,0)),dbo.getdatetime('date'), '0','','','',(select top 1 qualitydaynum from bd_inventoryinfo where invcode = wh_pick.invcode),'f',ownercode,(select top 1 palletcode from bd_diff_palletinfo " +
                                " where warehousecode = '" + warehouseCode + "'),'Y',ownercode,erp_warehouseid, dbo.getdatetime('date'),'','','' FROM wh_pick where pickcode='" + pickcode + "' and cyflag = 'Y' and  warehousecode = '" + warehouseCode + "'  group by invcode,warehousecode,ownercode,erp_warehouseid,ID";
                                accessDB.commandText = sql;
                                accessDB.ExecuteScalar();
                                //拣选单已完成
                                sql = "update wh_pick set taskstatus='5' where pickcode='" + pickcode + "'";
                                accessDB.commandText = sql;
                                accessDB.ExecuteScalar();
                                //波次表状态
                                sql = "update so_orderpool_h set ustatus='3' where hdcode='" + pickcode + "'";
                                accessDB.commandText = sql;
                                accessDB.ExecuteScalar();
                                accessDB.Commit();
                            }
                            else
                            {
                                // While orders are still waiting, the pick list and wave stay
                                // open, and only this order's work is committed.
                                accessDB.Commit();
                            }
                            // On full success, [1] and [2] are left null.
                            successflag[0] = "0";
                        }
                        catch (Exception ex)
                        {
                            // Any exception, including a decimal.Parse failure on a quantity text,
                            // rolls back and returns -1; the log entry is written with an empty
                            // user.
                            accessDB.Rollback();
                            successflag[0] = "-1";
                            successflag[1] = "汇总失败";
                            InLog("汇总失败", hz.getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, "", DBNo);
                            return successflag;
                        }
                    }
                }
                else
                {
                    // If OpenConnection gives null, the method reports failure without writing a
                    // log entry.
                    successflag[0] = "-1";
                    successflag[1] = "复核失败";
                }
            }
            return successflag;
        }
        #endregion

        #region B2C复核、重新发货
        /// <summary>
        ///  B2C复核
        /// </summary>
        /// <param name="warehouseCode">登录仓库</param>
        /// <param name="pickcode">拣选单号</param>
        /// <param name="ordercode">出库订单号</param>
        /// <param name="deliverycode">快递单号</param>
        /// <param name="IsRe">1:重新发货  0:划零</param>
        /// <param name="userID">登陆人</param>
        /// <param name="DBNo">数据库编码</param>
        /// <returns>0 成功,-1 失败</returns>
        public string[] B2C_FHCY(string warehouseCode, string pickcode, string ordercode, string deliverycode, string IsRe,
            string userID, string DBNo)
        {
            // On success, [0] is "0" and [1] echoes IsRe.
            string[] successflag = new string[2];
            HzTemplet hz = new HzTemplet();
            string sql = string.Empty;
            string oper = string.Empty;
            // Any IsRe other than "1" takes the 划零 path; oper only labels the log messages.
            if (IsRe == "1")
            {
                oper = "重新发货";
            }
            else
            {
                oper = "划零";
            }
            // The order code and courier number are not checked against each other, and
            // deliverycode is not used in any statement.
            warehouseCode = EscapeSqlLiteral(warehouseCode);
            pickcode = EscapeSqlLiteral(pickcode);
            ordercode = EscapeSqlLiteral(ordercode);
            userID = EscapeSqlLiteral(userID);
            using (OdbcConnection dc = OpenConnection(DBNo))
            {
                if (dc != null)
                {
                    dc.Open();
                    using (OdbcConnEx accessDB = new OdbcConnEx(dc))
                    {
                        try
                        {

                            if (IsRe == "1")//重新发货
                            {
                                //修改订单状态
                                sql = "update so_order_h set ustatus='1',hzstatus='N',hzdate=null,hztime=null,gather_waveno=null,hdcode=null,hzman=null where ordercode='" + ordercode + "'";
                                accessDB.commandText = sql;
                                accessDB.ExecuteScalar();
                            }
                            else//划零
                            {
                                //修改出库订单状态为划零
                                sql = "update so_order_h set ustatus='L' where ordercode='" + ordercode + "'";
                                accessDB.commandText = sql;
                                accessDB.ExecuteScalar();
                                //修改溯源核单状态为划零
                                sql = "update so_order_h_receive set ustatus='L' where ordercode='" + ordercode + "'";
                                accessDB.commandText = sql;
                                accessDB.ExecuteScalar();
                            }
                            //检查该波次是否还有未复核的订单
                            sql = "select ordercode from so_order_h where hdcode='" + pickcode + "' and not exists (select ordercode from WH_RECHECKTASK_B2C_Order where ordercode=so_order_h.ordercode )";
                            List<Hashtable> dt = accessDB.QueryData(sql);
                            if (dt == null)
                            {
                                accessDB.Rollback();
                                dc.Close();
                                successflag[0] = "-1";
                                successflag[1] = "复核失败";
                                InLog("B2C出库复核，" + oper + ",检测是否有未复核订单失败", "sql语句:" + sql, userID, DBNo);
                                return successflag;
                            }
                            // The closing steps match those in CommitReCheck_B2C and follow the
                            // same order: flag first, then the difference and put-away inserts,
                            // then the status updates.
                            if (dt.Count == 0)
                            {
                                //找到拣选单
                                //把拣选单货主拣选的完成数量大于0未拣选完的更改标识
                                sql = "update wh_pick set cyflag='Y' where pickcode='" + pickcode + "' and taskstatus='3'  and picknum-isnull(fhnum,0)>0";
                                accessDB.commandText = sql;
                                accessDB.ExecuteScalar();
                                //将需要盘点的生成盘点单
                                sql = " insert into wh_diff (rwflwid,rwtype,storagecode,invcode ,num,producenum  ,producedate,expirydate ,DODATE ,DOTIME,STAT ,warehousecode,ownercode,zrman,producenum_in,producenum_Pro,producenum_supplier,erp_warehouseid) SELECT cast(ID as varchar(20) ),'2','',invcode,sum(picknum-isnull(fhnum,0)),'','','',dbo.getdatetime('date'),dbo.getdatetime('time'),'1',warehousecode,ownercode,'" + userID + "','','','',erp_warehouseid  FROM wh_pick where pickcode='" + pickcode + "' and cyflag = 'Y' and  warehousecode = '" + warehouseCode + "'  group by invcode,warehousecode,ownercode,erp_warehouseid,ID";
                                accessDB.commandText = sql;
                                accessDB.ExecuteScalar();
                                //添加入库任务派发
                                sql = "insert into WH_INSTOCK (wh_check_diff_flwid,warehouseCode,storagecode,storagetype,invCode,num,dodate, Status,producenum,producedate,expirydate,qualitydaynum,receipttype,ownerCode,palletcode,checkcyflag,erp_corp,erp_warehouseid, inbatch,producenum_in,producenum_Pro,producenum_supplier) " +
                                " SELECT cast(ID as varchar(20) ),warehousecode,'','',invcode,sum(picknum-isnull(fhnum,0)),dbo.getdatetime('date'), '0','','','',(select top 1 qualitydaynum from bd_inventoryinfo where invcode = wh_pick.invcode),'f',ownercode,(select top 1 palletcode from bd_diff_palletinfo " +
                                " where warehousecode = '" + warehouseCode + "'),'Y',ownercode,erp_warehouseid, dbo.getdatetime('date'),'','','' FROM wh_pick where pickcode='" + pickcode + "' and cyflag = 'Y' and  warehousecode = '" + warehouseCode + "'  group by invcode,warehousecode,ownercode,erp_warehouseid,ID";
                                accessDB.commandText = sql;
                                accessDB.ExecuteScalar();
                                //拣选单已完成
                                sql = "update wh_pick set taskstatus='5' where pickcode='" + pickcode + "'";
                                accessDB.commandText = sql;
                                accessDB.ExecuteScalar();
                                //波次表状态
                                sql = "update so_orderpool_h set ustatus='3' where hdcode='" + pickcode + "'";
                                accessDB.commandText = sql;
                                accessDB.ExecuteScalar();
                            }
                            // Commit runs whether or not the wave was closed, so the order status
                            // change is kept either way.
                            accessDB.Commit();
                        }
                        catch (Exception ex)
                        {
                            accessDB.Rollback();
                            successflag[0] = "-1";
                            successflag[1] = "操作失败";
                            InLog("B2C出库复核" + oper + "失败", hz.getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message, "", DBNo);
                            return successflag;
                        }
                    }
                }
                else
                {
                    // When no connection can be opened, the method returns -1 before the success
                    // values are set.
                    successflag[0] = "-1";
                    successflag[1] = "操作失败";
                    return successflag;
                }
            }
            successflag[0] = "0";
            // Echoing IsRe lets the caller tell which action ran.
            successflag[1] = IsRe;
            return successflag;
        }
        #endregion
        #region 新的盘点处理方式

        /// <summary>
        /// 根据仓库编码获取绑定到库位上的货主列表
        /// </summary>
        /// <param name="areacode">分区编码</param>
        /// <param name="DBNo">数据库号</param>
        /// <returns>返回value为“”：错误  返回[0][1]：错误信息，返回其他正常信息：[0][0]：第1个列值，列名为：username，[0][1]：第2个列值，列名为：usercode...</returns>
        [WebMethod]
        public string[][] CheckTask_OwnerList_KeyValue(string areacode, string warehousecode, string DBNo)
        {
            areacode = EscapeSqlLiteral(areacode);
            warehousecode = EscapeSqlLiteral(warehousecode);
            // Three columns come back: the owner name from dbo.getownername_f, then the trimmed
            // ERP company code twice. distinct removes repeats from several bindings of the same
            // owner, and rows are sorted by the trimmed code.
            string sql = "select distinct dbo.getownername_f(erp_corp),dbo.trim(erp_corp),dbo.trim(erp_corp) from bd_erpstoretoarea " +
                " where areacode='" + areacode + "' and  warehousecode='" + warehousecode + "' order by dbo.trim(erp_corp)";
            // No log entry is written here; an error comes back in the array as QueryData produced
            // it.
            string[][] result = QueryData(sql, DBNo);
            return result;
        }


        /// <summary>
        /// 检查库位是否已被其他货主占用
        /// </summary>
        public string[] GetStorageCodeStock_New(string warehouseCode, string OwnerCode, string storageCode, string DBNo)
        {
            string[] ReturnStr = new string[2];
            //0：库位已被其他货主占用 1：没有其他货主 -1：程序异常
            warehouseCode = EscapeSqlLiteral(warehouseCode);
            OwnerCode = EscapeSqlLiteral(OwnerCode);
            storageCode = EscapeSqlLiteral(storageCode);
            // Any stock row at this location in this warehouse under a different owner counts;
            // distinct only shortens the result, since the check looks at the status cell alone.
            string sql = " select distinct ownercode from wh_stock  Where storagecode = '" + storageCode + "' and OwnerCode<>'" + OwnerCode + "' and warehousecode = '" + warehouseCode + "' ";
            string[,] wsCheckOwner = _QueryData(sql, DBNo);
            // A status of "0" (rows found) means another owner occupies the location, and "1" (no
            // rows) means it is free; any other status is treated as an error.
            if (wsCheckOwner[0, 0] == "0")
            {
                ReturnStr[0] = "0";
                ReturnStr[1] = "该库位已被其他货主占用，请更换货主";
            }
            else if (wsCheckOwner[0, 0] == "1")//否则返回正常情况的结果
            {
                ReturnStr[0] = "1";
                ReturnStr[1] = "";
            }
            else
            {
                ReturnStr[0] = "-1";
                ReturnStr[1] = "操作失败";
                InLog("检测库位上是否有多个货主失败", "错误信息:" + wsCheckOwner[0, 1] + "\r\nsql语句:" + sql, "", DBNo);
            }
            return ReturnStr;
        }


        /// <summary>
        ///  盘点刷新获取货主
        /// </summary>
        /// <param name="warehouseCode">登录仓库</param>
        /// <param name="ordercode">盘点批次</param>
        /// <param name="storagecode">库位编码</param>
        /// <param name="userID">登陆人</param>
        /// <param name="DBNo">数据库编码</param>
        /// <returns>0 成功,-1 失败</returns>
        [WebMethod]
        public string[] getstorageowner(string warehouseCode, string ordercode, string storagecode, string userID, string DBNo)
        {
            // The call is passed to CheckTaskFunction.refreshstorageowner, and its array is
            // returned unchanged.
            global::RF.ReceiptStorage.CheckTaskFunction check = new global::RF.ReceiptStorage.CheckTaskFunction();
            return check.refreshstorageowner(warehouseCode, ordercode, storagecode, userID, DBNo);

        }
        #endregion


        /// <summary>
        ///  计算规则式费用
        /// </summary>
        /// <param name="p_warehousecode">仓库编码</param>
        /// <param name="p_ownercode">供应商编码</param>
        /// <param name="p_contractcode">合同编码</param>
        /// <param name="p_yr">年度</param>
        /// <param name="p_mth">月度</param>
        /// <param name="BDate">开始日期</param>
        /// <param name="EDate">结束日期</param>
        /// <param name="userID">登陆人</param>
        /// <param name="DBNo">数据库编码</param>
        /// <returns>0 成功,-1 失败</returns>
        [WebMethod]
        public string[] HZ_Fee_Standard(string p_warehousecode, string p_ownercode, string p_contractcode,
         string p_yr, string p_mth, string BDate, string EDate, string userID, string DBNo)
        {
            string[] StrArray = new string[2];
            HZ.计费.hz_fee hzfee = new HZ.计费.hz_fee();
            // The two-element array created above is replaced by the array DoHZ_Standard returns.
            StrArray = hzfee.DoHZ_Standard(p_warehousecode, p_ownercode, p_contractcode, p_yr, p_mth, BDate, EDate, userID, DBNo);
            return StrArray;
        }

        /// <summary>
        /// 获取货主列表
        /// </summary>
        /// <param name="warehousecode">登录仓库</param>
        /// <param name="userID">登陆人</param>
        /// <param name="DBNo">数据库编码</param>
        /// <returns>array[0][0],array[1][0]返回错误信息;array[0][0]返回货主名称列表;array[1][0]返回货主编码列表</returns>
        public string[][] GetOwnerList_PDA_Spinner(string warehousecode, string userID, string DBNo)
        {
            string[][] array = null;
            warehousecode = EscapeSqlLiteral(warehousecode);
            // Owners are limited to those whose code appears as an ERP company bound to this
            // warehouse. The name, code, name column order is shared by most spinner methods here.
            string sql = "select ownername,ownercode,ownername from bd_ownerinfo where ownercode in " +
                   "(select erp_corp from bd_erpstoretoarea where warehousecode='" + warehousecode + "')";
            array = QueryData(sql, DBNo);
            // A "-1" in the first cell is logged with the message from [0][1], and the array is
            // still returned to the caller.
            if (array[0][0] == "-1")
            {
                InLog("获取PDA货主下拉列表信息失败", "错误信息:\r\n" + array[0][1] + "\r\nsql语句：\r\n" + sql, userID, DBNo);
            }
            return array;
        }

        /// <summary>
        /// 获取往来单位(客户)列表
        /// </summary>
        /// <param name="userID">登陆人</param>
        /// <param name="DBNo">数据库编码</param>
        /// <returns>array[0][0],array[1][0]返回错误信息;array[0][0]返回客户名称列表;array[1][0]返回客户编码列表</returns>
        public string[][] GetCustList_PDA_Spinner(string userID, string DBNo)
        {
            string[][] array = null;
            // Only customers of type 0 are listed, with no owner or warehouse filter.
            string sql = "select custname,custcode,custname from bd_customerinfo where type in ('0')";
            array = QueryData(sql, DBNo);
            if (array[0][0] == "-1")
            {
                InLog("获取PDA客户下拉列表信息失败", "错误信息:\r\n" + array[0][1] + "\r\nsql语句：\r\n" + sql, userID, DBNo);
            }
            return array;
        }

        /// <summary>
        /// 获取责任中心列表
        /// </summary>
        /// <param name="ownercode">货主编码</param>
        /// <param name="userID">登陆人</param>
        /// <param name="DBNo">数据库编码</param>
        /// <returns>array[0][0],array[1][0]返回错误信息;array[0][0]返回责任中心名称列表;array[1][0]返回责任中心编码列表</returns>
        public string[][] GetZRZXList_PDA_Spinner(string ownercode, string userID, string DBNo)
        {
            string[][] array = null;
            ownercode = EscapeSqlLiteral(ownercode);
            // distinct collapses repeated name and code pairs of the owner into one entry.
            string sql = "select distinct name,code,name from bd_zrzx where ownercode='" + ownercode + "'";
            array = QueryData(sql, DBNo);
            if (array[0][0] == "-1")
            {
                InLog("获取PDA责任中心下拉列表信息失败", "错误信息:\r\n" + array[0][1] + "\r\nsql语句：\r\n" + sql, userID, DBNo);
            }
            return array;
        }

        /// <summary>
        /// 获取生产车间列表
        /// </summary>
        /// <param name="ownercode">货主编码</param>
        /// <param name="userID">登陆人</param>
        /// <param name="DBNo">数据库编码</param>
        /// <returns>array[0][0],array[1][0]返回错误信息;array[0][0]返回生产车间名称列表;array[1][0]返回生产车间编码列表</returns>
        public string[][] GetSCCJist_PDA_Spinner(string ownercode, string userID, string DBNo)
        {
            string[][] array = null;
            ownercode = EscapeSqlLiteral(ownercode);
            // Workshops are customer rows of type 3 for the owner whose department property is
            // DP01_SYS.
            string sql = "select distinct custname,custcode,custname from bd_customerinfo where type='3' and ownercode='" + ownercode + "' and FDeptProperty='DP01_SYS'";
            array = QueryData(sql, DBNo);
            if (array[0][0] == "-1")
            {
                InLog("获取PDA生产车间下拉列表信息失败", "错误信息:\r\n" + array[0][1] + "\r\nsql语句：\r\n" + sql, userID, DBNo);
            }
            return array;
        }

        /// <summary>
        /// 获取ERP仓库列表
        /// </summary>
        /// <param name="warehousecode">登陆仓库</param>
        /// <param name="ownercode">货主编码</param>
        /// <param name="userID">登陆人</param>
        /// <param name="DBNo">数据库编码</param>
        /// <returns>array[0][0],array[1][0]返回错误信息;array[0][0]返回ERP仓库名称列表;array[1][0]返回ERP仓库编码列表</returns>
        public string[][] GetErpWarehouseist_PDA_Spinner(string warehousecode, string ownercode, string userID, string DBNo)
        {
            string[][] array = null;
            warehousecode = EscapeSqlLiteral(warehousecode);
            ownercode = EscapeSqlLiteral(ownercode);
            // The display name comes from dbo.GetErpWarehouseIDName_new, and the ERP warehouse id
            // fills both remaining columns instead of a name.
            string sql = "select distinct dbo.GetErpWarehouseIDName_new(erp_warehouseid,warehousecode,erp_corp),erp_warehouseid,erp_warehouseid from bd_erpstoretoarea where erp_corp='" + ownercode + "' and warehousecode='" + warehousecode + "'";
            array = QueryData(sql, DBNo);
            if (array[0][0] == "-1")
            {
                InLog("获取PDAERP仓库下拉列表信息失败", "错误信息:\r\n" + array[0][1] + "\r\nsql语句：\r\n" + sql, userID, DBNo);
            }
            return array;
        }

        #region 图片与二进制结转换
        /// <summary>
        /// 图片转换为Base64字符串
        /// </summary>
        /// <param name="Imagefilename"></param>
        protected string[] ImgToBase64String(string Imagefilename)
        {
            string[] str = new string[2];
            try
            {
                // The image is decoded from the file and encoded again as JPEG whatever its source
                // format, so on success the Base64 text is JPEG data.
                Bitmap bmp = new Bitmap(Imagefilename);

                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                // The buffer is sized from the stream length after Save, when the stream holds the
                // whole encoded image.
                byte[] arr = new byte[ms.Length];
                // Save leaves the position at the end of the stream, so it is reset to 0 before
                // the bytes are read back.
                ms.Position = 0;
                ms.Read(arr, 0, (int)ms.Length);
                ms.Close();
                str[0] = "0";
                str[1] = Convert.ToBase64String(arr);
            }
            catch (Exception ex)
            {
                // Load or encode failures are logged with empty user and database codes and
                // reported as -1 with a fixed message in [1].
                InLog("图片转换为Base64失败", ex.Message, "","");
                str[0] = "-1";
                str[1] = "图片格式转换失败";
            }
            return str;
        }

        #endregion

    }
}
