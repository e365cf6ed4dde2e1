/*
 * Turns finished outbound order pools into outbound bills for one warehouse, under the warehouse's
 * summary lock (code 03). DoHZ checks and sets that lock, then makes two passes over
 * so_orderpool_h on separate connections. The first pass sorts pool entries in status H or 1:
 * entries with open picks are left alone, entries whose picks are done with a recheck quantity
 * move to 2, and the rest close at 3 with their orders marked X (cancelled) or L. The second pass
 * takes each status-2 entry and, for each of its H orders, either cancels it or builds SO_FINAL_B
 * lines and a SO_FINAL_H header under a number from GetOrdercode, then closes the entry. The lock
 * is released on every exit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data.Odbc;

namespace WMSService.HZ.出库.生成出库单
{
    /// <summary>
    /// Builds outbound bills from outbound orders; DoHZ is the entry point and GetOrdercode
    /// allocates each bill number.
    /// </summary>
    public class create_So_Finish : HzTemplet//根据出库订单生成出库单
    {        
        private string p_warehousecode = string.Empty;
        /// <summary>
        /// Passed with the exception stack trace to getErrorRowNow, so every exception message
        /// names this source.
        /// </summary>
        private string FileName = "create_So_Finish.cs";
        /// <summary>
        /// 根据出库订单生成出库单
        /// </summary>
        /// <param name="p_warehousecode">仓库号</param>
        /// <param name="DBNo">数据库编号</param>
        /// <returns></returns>
        public string[] DoHZ(string p_warehousecode, string DBNo)
        {
            _DBNo = DBNo;
            // "03" is the same lock code that the sm_hzlock query below reads.
            lockNum = "03";
            this.p_warehousecode = p_warehousecode;
            string[] RetStr = new string[2];
            string sqlstr = string.Empty;//sql语句
            string isLocking = "N";//判断是否正在汇总中

            try
            {
                // Only the empty string is rejected here.
                if (p_warehousecode == string.Empty)//仓库号为空
                {
                    RetStr[0] = "1";
                    RetStr[1] = "仓库号不能为空";
                    return RetStr;
                }

                #region 判读当前是否可执行汇总
                // As this code reads _QueryData, [0,0] is "0" when rows came back, "1" when none
                // did and "-1" on error with the reason in [0,1]; data starts at row 1.
                sqlstr = "select status from sm_hzlock where lockcode ='03' and warehousecode ='" + SqlValue(p_warehousecode) + "' ";
                string[,] retStr = _WMSService._QueryData(sqlstr, DBNo);
                // No sm_hzlock row for this warehouse and code 03 means the run cannot be
                // controlled, so it stops before touching any data.
                if (retStr[0, 0] == "1")//查询失败
                {
                    RetStr[0] = "1";
                    RetStr[1] = "缺少生成出库单的汇总控制状态sm_hzlock--03,请检查";
                    return RetStr;
                }
                else if (retStr[0, 0] == "-1")//查询失败
                {
                    RetStr[0] = "-1";
                    RetStr[1] = "查询生成出库单的汇总控制状态出错,sql语句:" + sqlstr + "原因:" + retStr[0, 1];
                    return RetStr;
                }

                // Row 1, column 0 is the status of the first lock row; "Y" means another run holds
                // the lock.
                isLocking = retStr[1, 0];
                if (isLocking == "Y")//正在汇总中
                {
                    RetStr[0] = "2";
                    RetStr[1] = "后台正在汇总。。。。。。。。。";
                    return RetStr;
                }
                #endregion

                #region 锁定当前库区
                // Takes the lock before any data changes; any result other than "0" is handed back
                // to the caller unchanged.
                string[] ret = SetLock(p_warehousecode, true, DBNo);
                if (ret[0] != "0")
                {
                    return ret;
                }
                #endregion

                // If OpenConnection gives null, the whole first pass is skipped and the code goes
                // on to the second pass.
                OdbcConnection conn = _WMSService.OpenConnection(_DBNo);
                using (conn)
                {
                    if (conn != null)
                    {
                        conn.Open();
                        using (OdbcConnEx connEx = new OdbcConnEx(conn))
                        {
                            try
                            {
                                #region 将不需要处理的状态为H的信息处理为可用状态
                                //查询出库订单池中状态为H或1的信息
                                sqlstr = "select hdcode from so_orderpool_h   where warehousecode=dbo.trim('" + SqlValue(p_warehousecode) + "')  and ustatus  in ('H','1') and (exists (select ordercode from so_order_h where ordercode = so_orderpool_h.hdcode) or exists(select ordercode from so_order_h where hdcode = so_orderpool_h.hdcode))";
                                // QueryData gives null on failure and otherwise one Hashtable per
                                // row keyed by column name; an empty list means there is nothing
                                // to sort.
                                List<Hashtable> h_01 = connEx.QueryData(sqlstr);
                                if (h_01 == null)
                                {
                                    SetLock(p_warehousecode, false, DBNo);
                                    conn.Close();
                                    RetStr[0] = "-1";
                                    RetStr[1] = "过滤不符合生成出库单条件的信息,查询出库订单池中状态为H的信息失败,sql语句:" + sqlstr;
                                    return RetStr;
                                }
                                else if (h_01.Count > 0)//有需要处理化信息
                                {
                                    // Each pool entry is handled and committed on its own, so an
                                    // error on a later entry leaves earlier ones already changed.
                                    foreach (Hashtable h_02 in h_01)
                                    {
                                        string hdcode = _pf.IfNull(h_02["hdcode"]);
                                        #region 存在未完成的拣选信息时不处理
                                        sqlstr = "select pickcode  from WH_PICK aa  where aa.yordercode='"
                                                + SqlValue(hdcode)
                                                + "' and warehousecode ='" + SqlValue(p_warehousecode) + "' and aa.taskstatus<> '5' ";
                                        // Any pick for this pool code and warehouse whose
                                        // taskstatus is not 5 means picking is still open, so the
                                        // entry keeps its status and waits for a later run.
                                        string[,] retStr211 = _WMSService._QueryData(sqlstr, connEx);
                                        if (retStr211[0, 0] == "0")
                                        {
                                            continue;
                                        }
                                        else if (retStr211[0, 0] == "-1")//查询失败
                                        {
                                            SetLock(p_warehousecode, false, DBNo);//将锁关闭
                                            conn.Close();
                                            RetStr[0] = "-1";
                                            RetStr[1] = "过滤不符合生成出库单条件的信息,查询状态不为5的拣选信息失败,sql语句:" + sqlstr + " 原因:" + retStr211[0, 1];
                                            return RetStr;
                                        }
                                        #endregion

                                        #region 拣选完成且有复核数量时置为可生成出库单
                                        sqlstr = "select pickcode  from WH_PICK aa  where aa.yordercode='"
                                                + SqlValue(hdcode)
                                                + "' and warehousecode ='" + SqlValue(p_warehousecode) + "' and aa.taskstatus='5' and fhnum>0 ";
                                        // All picks are done here; if one of them has fhnum above
                                        // 0 the entry is moved to 2, which is the status the
                                        // second pass picks up.
                                        string[,] retStr212 = _WMSService._QueryData(sqlstr, connEx);
                                        if (retStr212[0, 0] == "0")
                                        {
                                            // Each of these single-update transactions is
                                            // committed before the loop moves on.
                                            connEx.BeginTraction();
                                            connEx.commandText = "update so_orderpool_h set ustatus='2'  where hdcode='" + SqlValue(hdcode) + "' and warehousecode ='" + SqlValue(p_warehousecode) + "' ";
                                            connEx.ExecuteScalar();
                                            connEx.Commit();
                                            continue;
                                        }
                                        else if (retStr212[0, 0] == "-1")
                                        {
                                            SetLock(p_warehousecode, false, DBNo);//将锁关闭
                                            conn.Close();
                                            RetStr[0] = "-1";
                                            RetStr[1] = "过滤不符合生成出库单条件的信息,查询状态等于5且复核数量大于0的拣选信息失败,sql语句:" + sqlstr + " 原因:" + retStr212[0, 1];
                                            return RetStr;
                                        }
                                        #endregion

                                        #region 出库订单池中的信息处理
                                        // Reaching this point means there is no pick with fhnum
                                        // above 0, so the entry is closed at 3 without making a
                                        // bill.
                                        connEx.BeginTraction();
                                        // connEx23 is the same object as connEx, so the command
                                        // text set through it is what connEx.ExecuteScalar runs.
                                        OdbcConnEx connEx23 = connEx;
                                        connEx23.commandText = "update so_orderpool_h set ustatus='3'  where hdcode='" 
                                                              + SqlValue(hdcode)
                                                              + "' and warehousecode ='" + SqlValue(p_warehousecode) + "'  ";
                                        connEx.ExecuteScalar();
                                        #endregion

                                        //判断订单是否已取消
                                        sqlstr = "select ordercode,doman from impl_so_order_cancle aa where aa.ordercode in(select ordercode from so_order_h where hdcode = '" + SqlValue(hdcode) + "')";
                                        // Looks for any cancellation record among the orders that
                                        // belong to this pool code.
                                        string[,] retStr25 = _WMSService._QueryData(sqlstr, connEx);
                                        if (retStr25[0, 0].Equals("0"))//订单已取消
                                        {
                                            // One cancellation row is enough to mark every order
                                            // of the pool code as X, and fqman takes the doman of
                                            // the first row returned.
                                            connEx.commandText = "update so_order_h set ustatus='X',fqman = '" + SqlValue(retStr25[1, 1]) + "',fqdate = convert(varchar(10),getdate(),120),fqtime = convert(varchar(10),getdate(),24) where hdcode='" + SqlValue(hdcode) + "' and warehousecode ='" + SqlValue(p_warehousecode) + "' ";
                                            connEx.ExecuteScalar();
                                        }
                                        else if (retStr25[0, 0].Equals("1"))//订单未取消
                                        {
                                            OdbcConnEx connEx26 = connEx;
                                            // No cancellation found: the orders of this pool code
                                            // are set to L.
                                            connEx26.commandText = "update so_order_h set ustatus='L'  where hdcode='"
                                                              + SqlValue(hdcode)
                                                              + "' and warehousecode ='" + SqlValue(p_warehousecode) + "'  ";
                                            connEx.ExecuteScalar();
                                        }
                                        else
                                        {
                                            SetLock(p_warehousecode, false, DBNo);//将锁关闭
                                            conn.Close();
                                            RetStr[0] = "-1";
                                            RetStr[1] = "过滤不符合生成出库单条件的信息,查询订单取消信息失败,sql语句:" + sqlstr + " 原因:" + retStr25[0, 1];
                                            return RetStr;
                                        }
                                        // Commits the pool update and the order update together;
                                        // on the error path above the transaction is left open
                                        // when the method returns.
                                        connEx.Commit();
                                    }
                                }
                                #endregion
                            }
                            catch (Exception ex)
                            {
                                // This catch closes the connection and releases the lock but does
                                // not return, so execution goes on to the second pass with RetStr
                                // already set to "-1".
                                conn.Close();
                                SetLock(p_warehousecode, false, DBNo);//将锁关闭
                                RetStr[0] = "-1";
                                RetStr[1] = "汇总失败，抛出异常:" + getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message;
                            }
                        }
                    }
                }
                // The second pass opens a fresh connection and picks up the status-2 entries,
                // including those the first pass just moved to 2.
                conn = _WMSService.OpenConnection(_DBNo);
                using (conn)
                {
                    if (conn != null)
                    {
                        conn.Open();
                        using (OdbcConnEx connEx = new OdbcConnEx(conn))
                        {
                            try
                            {
                                #region 是否有数据需要汇总的信息
                                // With the READPAST hint, SQL Server skips rows that other
                                // transactions have locked instead of waiting on them.
                                sqlstr = "select hdcode from so_orderpool_h  with (READPAST) where warehousecode  = dbo.trim('" + SqlValue(p_warehousecode) + "') and ustatus='2'  ";
                                List<Hashtable> h_011 = connEx.QueryData(sqlstr);
                                if (h_011 == null)
                                {
                                    conn.Close();                       
                                    SetLock(p_warehousecode, false, DBNo);//将锁关闭
                                    RetStr[0] = "-1";
                                    RetStr[1] = "生成出库单，查询订单池状中态为2的单据失败,Sql语句:" + sqlstr;
                                    return RetStr;
                                }
                                else if (h_011.Count == 0)//没有更新到数据
                                {
                                    SetLock(p_warehousecode, false, DBNo);//将锁关闭
                                    conn.Close();
                                    RetStr[0] = "0";
                                    RetStr[1] = "汇总成功";
                                    return RetStr;
                                }
                                #endregion

                                foreach (Hashtable h_012 in h_011)
                                {
                                    string hdcode = _pf.IfNull(h_012["hdcode"]);

                                    #region 过滤需要生成出库单的订单信息
                                    // Only orders still in status H are turned into bills; of the
                                    // selected columns, just ordercode, ispay and isgetself are
                                    // used below.
                                    sqlstr = "select distinct aa.custcode,aa.ordercode,aa.billType,aa.ispay,aa.isgetself,aa.mtype,aa.deliverycode   from so_order_h aa  with (READPAST)  where aa.hdcode = '" + SqlValue(hdcode) + "' and warehousecode ='" + SqlValue(p_warehousecode) + "'  and aa.ustatus ='H' ";
                                    List<Hashtable> h_022 = connEx.QueryData(sqlstr);
                                    if (h_022 == null)
                                    {
                                        conn.Close();
                                        SetLock(p_warehousecode, false, DBNo);//将锁关闭
                                        RetStr[0] = "-1";
                                        RetStr[1] = "生成出库单，查询出库订单中状态为【H-已汇总】的订单信息失败,sql语句:" + sqlstr;
                                        return RetStr;
                                    }
                                    else if (h_022.Count == 0)
                                    {
                                        // A pool entry with no H orders is skipped and keeps
                                        // status 2.
                                        continue;
                                    }
                                    #endregion

                                    // One transaction covers every order of this pool entry plus
                                    // the closing pool update, and it is committed only after all
                                    // of them.
                                    connEx.BeginTraction();
                                    foreach (Hashtable h_023 in h_022)
                                    {
                                        string orderCode = _pf.IfNull(h_023["ordercode"]);
                                        string ispay = _pf.IfNull(h_023["ispay"]);
                                        string isgetself = _pf.IfNull(h_023["isgetself"]);

                                        #region 出库单生成前状态的判断
                                        // so_order_preprocess_b holds the picked detail: "1" (no
                                        // rows) means nothing was picked for the order, "0" means
                                        // a bill can be built.
                                        sqlstr = "select ordercode from so_order_preprocess_b aa where aa.ordercode='" + SqlValue(orderCode) + "' and warehousecode ='" + SqlValue(p_warehousecode) + "'";
                                        string[,] retStr231 = _WMSService._QueryData(sqlstr, connEx);
                                        if (retStr231[0, 0] == "1")
                                        {
                                            //没有出库明细,判断订单是否已取消
                                            sqlstr = "select ordercode,doman from impl_so_order_cancle aa where aa.ordercode='" + SqlValue(orderCode) + "' ";
                                            string[,] retStr232 = _WMSService._QueryData(sqlstr, connEx);
                                            // A cancellation record marks the order and its
                                            // so_order_h_receive copy as X in both statuses,
                                            // stamps the canceller and time, and sets the
                                            // cancellation record's flag to Y.
                                            if (retStr232[0, 0].Equals("0"))
                                            {
                                                //取消订单
                                                connEx.commandText = "update so_order_h set hstatus ='X',ustatus='X',fqman = '" + SqlValue(retStr232[1, 1]) + "',fqdate = convert(varchar(10),getdate(),120),fqtime = convert(varchar(10),getdate(),24) where ordercode='" + SqlValue(orderCode) + "' and warehousecode ='" + SqlValue(p_warehousecode) + "' ";
                                                connEx.ExecuteScalar();
                                                connEx.commandText = "update so_order_h_receive set ustatus ='X',hstatus ='X',fqman = '" + SqlValue(retStr232[1, 1]) + "',fqdate=convert(varchar(10),getdate(),120),fqtime=convert(varchar(10),getdate(),24) where ordercode = '" + SqlValue(orderCode) + "'";
                                                connEx.ExecuteScalar();
                                                connEx.commandText = "update impl_so_order_cancle set flag ='Y',dodate=convert(varchar(10),getdate(),120),dotime=convert(varchar(10),getdate(),24) where ordercode = '" + SqlValue(orderCode) + "'";
                                                connEx.ExecuteScalar();
                                            }
                                            else if (retStr232[0, 0].Equals("1"))
                                            {
                                                // Without a cancellation the order just moves to L,
                                                // and no bill is created.
                                                connEx.commandText = "update so_order_h set ustatus='L' where ordercode='" + SqlValue(orderCode) + "' and warehousecode ='" + SqlValue(p_warehousecode) + "' ";
                                                connEx.ExecuteScalar();
                                            }
                                            else
                                            {
                                                SetLock(p_warehousecode, false, DBNo);//将锁关闭
                                                conn.Close();
                                                RetStr[0] = "-1";
                                                RetStr[1] = "没出库,查询订单取消信息失败,sql语句:" + sqlstr + " 原因:" + retStr232[0, 1];
                                                return RetStr;
                                            }
                                        }
                                        else if (retStr231[0, 0] == "0")
                                        {
                                            string fplistcode = string.Empty;
                                            // GetOrdercode goes through DBNo rather than connEx,
                                            // so the number is taken and recorded apart from this
                                            // transaction.
                                            string[] retStr31 = GetOrdercode(p_warehousecode, DBNo);
                                            if (retStr31[0] == "0")
                                            {
                                                fplistcode = retStr31[1];
                                            }
                                            else
                                            {
                                                SetLock(p_warehousecode, false, DBNo);//将锁关闭
                                                conn.Close();
                                                RetStr[0] = "-1";
                                                RetStr[1] = "获取最大出库单号失败,原因:" + retStr31[1];
                                                return RetStr;
                                            }

                                            #region 插入出库单明细
                                            // The order lines drive the bill lines: one insert
                                            // runs for each SO_ORDER_B row.
                                            sqlstr = "select aa.ID,aa.invcode,aa.invname,aa.unitcode,aa.rprice,ordernum,erp_corp,erp_warehouseid,producenum_in,producenum_Pro,producenum_supplier  from SO_ORDER_B aa  with (READPAST) where aa.ordercode=dbo.trim('" + SqlValue(orderCode) + "') ";
                                            List<Hashtable> h_024 = connEx.QueryData(sqlstr);
                                            if (h_024 == null)
                                            {
                                                conn.Close();
                                                SetLock(p_warehousecode, false, DBNo);//将锁关闭
                                                RetStr[0] = "-1";
                                                RetStr[1] = "查询订单明细信息失败，sql语句:" + sqlstr;
                                                return RetStr;
                                            }
                                            else if (h_024.Count == 0)
                                            {
                                                // An order with no lines gets no header, finish
                                                // record or status change and stays in H.
                                                continue;
                                            }
                                            foreach (Hashtable h_025 in h_024)
                                            {
                                                string orderbID = _pf.IfNull(h_025["ID"]);
                                                string invcode = _pf.IfNull(h_025["invcode"]);
                                                string invname = _pf.IfNull(h_025["invname"]);
                                                string unitcode = _pf.IfNull(h_025["unitcode"]);
                                                string rprice = _pf.IfNull(h_025["rprice"]);
                                                string ordernum = _pf.IfNull(h_025["ordernum"]);
                                                // Adds up the preprocess rows of one order line per
                                                // batch (invcode, producenum, expiry, produce date,
                                                // ERP fields, trace code); for example two rows of 3
                                                // and 2 units at rprice 1.5 give realnum 5 and
                                                // nmoney round(7.5,2) = 7.50, while rprice and
                                                // ordernum go into the SQL as bare numbers.
                                                connEx.commandText = "insert into SO_FINAL_B( billcode,invcode, invname, unitcode, producenum,  expirydate, rprice, ordernum, realnum, nmoney,  producedate,erp_corp,erp_warehouseid,erp_orderbID,ordercode,outtracecode,producenum_in,producenum_Pro,producenum_supplier)  select '"
                                                      + SqlValue(fplistcode) + "',aa.invcode,'" + SqlValue(invname) + "','" + SqlValue(unitcode) + "',isnull(aa.producenum,''), aa.expirydate,"
                                                      + rprice + "," + ordernum + ",sum(aa.realnum),round(sum(aa.realnum*rprice),2),aa.producedate ,aa.erp_corp,aa.erp_warehouseid,erp_orderbID,'"
                                                      + SqlValue(orderCode) + "',outtracecode,isnull(producenum_in,'') as producenum_in,isnull(producenum_Pro,'') as producenum_Pro,isnull(producenum_supplier,'') as producenum_supplier from so_order_preprocess_b aa where aa.ordercode='"
                                                      + SqlValue(orderCode) + "'  and aa.invcode='" + SqlValue(invcode) + "' and orderbID ='" + SqlValue(orderbID)
                                                      + "'  group by  aa.invcode,isnull(aa.producenum,''),aa.expirydate,aa.producedate,aa.erp_corp,aa.erp_warehouseid,erp_orderbID,outtracecode,isnull(producenum_in,''),isnull(producenum_Pro,''),isnull(producenum_supplier,'') ";
                                                connEx.ExecuteScalar();
                                            }
                                            #endregion

                                            #region 插入出库单表头
                                            // The header copies its fields from so_order_h, sets
                                            // the bill date and time from the server clock, and
                                            // fixes printstatus and dockstatus to N, status to 1
                                            // and isfromerp to Y.
                                            connEx.commandText = "insert into SO_FINAL_H(billcode, warehousecode, shopid, custcode,  ordercode, billtype, billdate, billtime,orderdate, ordertime,  isurgent, printstatus, dockstatus, status,applicantcode, applicantname,auditorcode, auditorname,makercode, makername,mtype,ispay,isgetself,isFromDS,remark,erp_orderID,ownercode,platcode,gather_waveno,hdcode,ordertype,o_ordercode,tmswaveno,E_PalletForm,isfromerp)  select '"
                                                    + SqlValue(fplistcode) + "',aa.warehousecode,aa.shopid,aa.custcode,  aa.ordercode,aa.billtype,CONVERT(varchar(10),  getdate() , 120 ),CONVERT(varchar(10),  getdate() ,108),aa.orderdate,aa.ordertime,  aa.isurgent,'N','N','1' ,applicantcode, applicantname,auditorcode, auditorname,makercode, makername,mtype,'"
                                                    + SqlValue(ispay) + "','" + SqlValue(isgetself) + "',isFromDS,remark,erp_orderID,ownercode,platcode,gather_waveno,hdcode,ordertype,o_ordercode,tmswaveno,E_PalletForm,'Y' from so_order_h aa where aa.ordercode='"
                                                    + SqlValue(orderCode) + "' and aa.warehousecode ='" + SqlValue(p_warehousecode) + "'";
                                            connEx.ExecuteScalar();
                                            #endregion

                                            #region 记录订单拣货完成
                                            // Writes a so_order_finish row with status 2 and the
                                            // fixed remark, and logs the operation through the SQL
                                            // text that GetOrderOpationSQL returns.
                                            connEx.commandText = "insert into so_order_finish(warehousecode,ordercode,status,remark,deliveryCode,deliveryName,AddDate) select warehousecode,ordercode,'2','您的订单拣货完成','','',getdate() from so_order_h where warehousecode = '"
                                                    + SqlValue(p_warehousecode) + "' and ordercode ='" + SqlValue(orderCode) + "'";
                                            connEx.ExecuteScalar();
                                            connEx.commandText = GetOrderOpationSQL(orderCode, "出库订单", "生成出库单", "", p_warehousecode);
                                            connEx.ExecuteScalar();
                                            #endregion

                                            #region 修改为已汇总
                                            // Outstanding quantity is sum(ordernum -
                                            // isnull(outnum,0)) over the order's lines: for
                                            // example ordered 10 with 6 out leaves 4, above 0, so
                                            // status 2; if it is exactly 0 the next update sets 3,
                                            // and a negative sum matches neither.
                                            sqlstr = "update so_order_h set ustatus='2' where ordercode='" + SqlValue(orderCode) + "' and warehousecode ='" + SqlValue(p_warehousecode) + "' and (select sum(ordernum-isnull(outnum,0)) from so_order_b where ordercode=so_order_h.ordercode )>0 ";
                                            connEx.commandText = sqlstr;
                                            connEx.ExecuteScalar();
                                            sqlstr = "update so_order_h set ustatus='3' where ordercode='" + SqlValue(orderCode) + "' and warehousecode ='" + SqlValue(p_warehousecode) + "' and (select sum(ordernum-isnull(outnum,0)) from so_order_b where ordercode=so_order_h.ordercode )=0 ";
                                            connEx.commandText = sqlstr;
                                            connEx.ExecuteScalar();
                                            // The "自动关闭" log entry is written whichever of the two
                                            // status updates matched.
                                            connEx.commandText = GetOrderOpationSQL(orderCode, "出库订单", "自动关闭", "", p_warehousecode);
                                            connEx.ExecuteScalar();
                                            #endregion
                                        }
                                        else
                                        {
                                            SetLock(p_warehousecode, false, DBNo);//将锁关闭
                                            conn.Close();
                                            RetStr[0] = "-1";
                                            RetStr[1] = "查询已出库明细出错,sql语句" + sqlstr + " 原因:" + retStr231[0, 1];
                                            return RetStr;
                                        }
                                        #endregion
                                    }
                                    #region 更改出库订单池记录的汇总状态
                                    // After all its orders, the pool entry moves to 3, so no later
                                    // run picks it up as status 2.
                                    OdbcConnEx connEx24 = connEx;
                                    connEx24.commandText = "update so_orderpool_h set ustatus='3' where hdcode='" 
                                                          + SqlValue(hdcode)
                                                          + "' and warehousecode ='" + SqlValue(p_warehousecode) + "'";
                                    connEx.ExecuteScalar();
                                    connEx.Commit();
                                    #endregion
                                }
                            }
                            catch (Exception ex)
                            {
                                // The rollback undoes only the current pool entry's open
                                // transaction; entries committed earlier in the loop stay.
                                connEx.Rollback();
                                SetLock(p_warehousecode, false, DBNo);//将锁关闭
                                conn.Close();
                                RetStr[0] = "-1";
                                RetStr[1] = "汇总失败,抛出异常:" + getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message;
                                return RetStr;
                            }
                        }
                    }
                }

                // On normal completion the lock is released here; if that fails the bills are kept
                // and the code is "2" with the lock error.
                string[] retStr331 = SetLock(p_warehousecode, false, DBNo);
                if (retStr331[0] == "0")
                {
                    RetStr[0] = "0";
                    RetStr[1] = "汇总成功";
                }
                else
                {
                    RetStr[0] = "2";
                    RetStr[1] = "汇总成功,但回改Lock信息发生错误:" + retStr331[1];
                }
            }
            catch (Exception ex)
            {
                // Outer catch: releases the lock, and since the connections were opened inside the
                // try, there is nothing more to close here.
                SetLock(p_warehousecode, false, DBNo);//将锁关闭
                RetStr[0] = "-1";
                RetStr[1] = "汇总失败,抛出异常:" + getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message;
            }

            return RetStr;
        }

        /// <summary>
        /// 获取出库单的单号
        /// </summary>
        /// <param name="p_warehousecode"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetOrdercode(string p_warehousecode, string DBNo)
        {
            // Returns "0" and the new bill number in [1], or "-1" and the reason.
            string[] RetStr = new string[2];

            #region 获取单号
            string dstr = string.Empty;
            // Style 112 gives the server date as eight digits (yyyymmdd), which become the date
            // part of the number.
            string sqlstr = "select  CONVERT(varchar(8), GETDATE(), 112)";
            string[,] retStr = _WMSService._QueryData(sqlstr, DBNo);
            if (retStr[0, 0] == "0")
            {
                dstr = retStr[1, 0];
            }
            else if (retStr[0, 0] == "-1")
            {
                RetStr[0] = "-1";
                RetStr[1] = "汇总失败,生成单号1出错,sql语句:" + sqlstr + " 原因:" + retStr[0, 1];
                return RetStr;
            }

            string numstr = string.Empty;
            // Reads the five characters from position 12 of today's highest recorded number; with
            // the "Z" prefix, a two-character warehouse code and the eight-digit date, position 12
            // is where the serial starts.
            sqlstr = "select top 1 isnull((substring(ordercode,12,5)) ,'0') from so_final_ordercode where warehousecode = '" + SqlValue(p_warehousecode) + "' and orderdate =convert(varchar(10),getdate(),120) order by ordercode desc";
            string[,] retstr1 = _WMSService._QueryData(sqlstr, DBNo);
            int numint;
            if (retstr1[0, 0] == "0")
            {
                numstr = retstr1[1, 0];
                numint = Convert.ToInt32(numstr);
                // Adding 100001 both increments the serial and keeps a leading digit to drop: last
                // serial "00041" gives 41 + 100001 = 100042, and Substring(1,5) gives "00042".
                numint = numint + 100001;
                numstr = Convert.ToString(numint).Substring(1, 5);
            }
            else if (retstr1[0, 0] == "1")
            {
                // No number recorded for this warehouse today, so the serial starts at 00001.
                numstr = "00001";
            }
            else if (retstr1[0, 0] == "-1")
            {
                RetStr[0] = "-1";
                RetStr[1] = "汇总失败,生成单号2出错,sql语句:" + sqlstr + " 原因:" + retstr1[0, 1];
                return RetStr;
            }

            // The number is "Z", the trimmed warehouse code, the eight-digit date and the
            // five-digit serial, e.g. Z + 01 + yyyymmdd + 00042.
            string fhorder = "Z" + p_warehousecode.Trim() + dstr.Trim() + numstr.Trim();
            // Recording the number in so_final_ordercode is what lets the next call read it as the
            // highest one and move on to the next serial.
            sqlstr = "insert into so_final_ordercode (warehousecode,ordercode,orderdate) values('" + SqlValue(p_warehousecode) + "','" + SqlValue(fhorder) + "',convert(varchar(10),getdate(),120))";
            string[] retstr2 = _WMSService.ExecSQL(sqlstr, DBNo);
            if (retstr2[0] == "0")//插入成功
            {
                //not do anything
            }
            else if (retstr2[0] == "-1")//发生错误
            {
                RetStr[0] = "-1";
                RetStr[1] = "汇总失败,生成单号3出错,sql语句:" + sqlstr + " 原因:" + retstr2[1];
                return RetStr;
            }
            #endregion
            RetStr[0] = "0";
            RetStr[1] = fhorder;
            return RetStr;
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SqlValue(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal; null
            // becomes an empty string.
            return value == null ? string.Empty : value.Replace("'", "''");
        }
    }
}
