/*
 * Turns finished receipts for one warehouse and owner into final inbound bills, guarded by a
 * per-warehouse busy flag in sm_hzlock. DoHZ sets that flag in its own short transaction. It then
 * runs the whole summary in a second transaction: it regroups receipts per merge group, allocates
 * quantities onto purchase-order lines, stages bill lines and headers in temp tables, copies them
 * into po_final_h and po_final_b, and advances statuses. Results are a two-element array of status
 * code and message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using WMSService.HZ;
namespace WMSService.HZ.入库单生成
{
    /// <summary>
    /// Members used here but not declared in this class, such as SetLock, SqlEscape,
    /// GetOrderOpationSQL_Where, getErrorRowNow, lockNum and _DBNo, are reached through the
    /// HzTemplet base.
    /// </summary>
    public class generation_po_final : HzTemplet
    {
     /// <summary>
     /// Passed with an exception's stack trace to getErrorRowNow, so error messages can name a
     /// position in this file.
     /// </summary>
     private string FileName = "generation_po_final.cs";   
     /// <summary>
     /// Codes in [0]: "0" for success, "1" for bad input or missing setup data, "2" when a summary
     /// is already running or the flag could not be cleared, and "-1" for query or exception
     /// failures. DBNo selects the database for every query and connection below.
     /// </summary>
     public String[] DoHZ(string warehouseCode, string ownerCode,string DBNo)
       {
           // Stored because the OpenConnection calls further down read the field rather than the
           // parameter.
           _DBNo = DBNo;
           // Slot 0 holds the status code and slot 1 the message text.
           String[] outResult = new String[2];
           string Strsql = String.Empty;
            // Set to the same lock code '04' that the sm_hzlock queries below use literally.
            lockNum = "04";
            // Defaults to 'N' and is replaced by the status read from the lock row.
            string status = "N";
            // Becomes true only after 'Y' has been committed to the lock row, so the outermost
            // catch clears the flag only when this call set it.
            bool locked = false;
            // _QueryData returns a string grid. [0,0] is "0" when rows came back, "1" when none
            // matched, and "-1" on error with the reason in [0,1]. Data rows begin at row 1.
            string[,] pk, b, result;
           // The outer try catches failures outside the two transaction handlers, such as in the
           // unlocked pre-check query.
           try
           {
               #region 判断参数是否合法
               // Only the empty string is tested here, before any database work.
               if (warehouseCode == String.Empty)
               {
                   outResult[0] = "1";
                   outResult[1] = "仓库号不能为空";
                   return outResult;
               }
               if (ownerCode == String.Empty)
               {
                   outResult[0] = "1";
                   outResult[1] = "货主号不能为空";
                   return outResult;
               }
               #endregion
               //修改sm_hzlock表的某字段值
                Strsql="select status from sm_hzlock where lockcode ='04' and warehousecode =? ";
                pk = _WMSService._QueryData(Strsql, DBNo, warehouseCode);
                // A missing lock row is a setup problem and is reported with code 1.
                if (pk[0, 0] == "1")
                {
                    outResult[0] = "1";
                    outResult[1] = "缺少入库单生成的汇总控制状态sm_hzlock--04,请检查";
                    return outResult;
                }
                // A query failure returns -1 with the reason from pk[0,1] and the SQL.
                if (pk[0, 0] == "-1")
                {
                    outResult[0] = "-1";
                    outResult[1] = "查询入库单生成汇总控制状态出错,原因:" + pk[0, 1] + " sql语句:" + Strsql;
                    return outResult;
                }
                else
                {
                    // Reads the status of the first matching lock row.
                    status = pk[1, 0];
                }
                // 'Y' means another summary currently holds this warehouse.
                if (status == "Y")
                {
                    outResult[0] = "2";
                    outResult[1] = "后台正在汇总。。。。。。。。。";
                    return outResult;

                }
                // The first transaction only claims the flag. If OpenConnection returns null, this
                // block is skipped and locked stays false.
                using (System.Data.Odbc.OdbcConnection conn = _WMSService.OpenConnection(_DBNo))
                {
                    if (conn != null)
                    {
                        conn.Open();
                        // OdbcConnEx wraps the open connection and carries the transaction. The
                        // using block disposes it on all paths, including the early returns.
                        using (OdbcConnEx cmd = new OdbcConnEx(conn))
                        {
                            try
                            {
                                
                                cmd.BeginTraction();
                                // The SQL Server updlock hint holds the row until commit or
                                // rollback. Two callers that both passed the pre-check are
                                // therefore serialised here, and the second one reads 'Y'.
                                pk = _WMSService._QueryData("select status from sm_hzlock with (updlock) where lockcode ='04' and warehousecode ='" + warehouseCode + "' ", cmd);
                                // Re-checks under the row lock, because the flag may have changed
                                // since the unlocked pre-check.
                                if (pk[0, 0] == "0" && pk[1, 0] == "Y")
                                {
                                    // Nothing has been changed yet; rolling back ends the
                                    // transaction and releases the row lock.
                                    cmd.Rollback();
                                    conn.Close();
                                    outResult[0] = "2";
                                    outResult[1] = "后台正在汇总。。。。。。。。。";
                                    return outResult;
                                }
                                cmd.commandText = "update sm_hzlock set status ='Y' where warehouseCode = '" + warehouseCode + "' and lockcode ='04'";
                                cmd.ExecuteScalar();
                                // Committing at once makes the 'Y' visible to other callers while
                                // the long summary runs in the separate second transaction.
                                cmd.Commit();
                                locked = true;
                                conn.Close();
                            }
                            catch (Exception ex)
                            {
                                // Undoes the flag update; locked stays false, so the outer catch
                                // will not clear a flag this call never set.
                                cmd.Rollback();
                                conn.Close();
                                outResult[0] = "-1";
                                outResult[1] = "汇总失败,抛出异常:" + getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message;
                            }
                        }
                    }
                }
                // The second transaction does all the summary work: everything from marking
                // receipts '-' to writing final bills commits or rolls back as one unit.
                using (System.Data.Odbc.OdbcConnection conn = _WMSService.OpenConnection(_DBNo))
                {
                    if (conn != null)
                    {
                        conn.Open();
                        using (OdbcConnEx cmd = new OdbcConnEx(conn))
                        {
                            try
                            {
                                #region 开始进行汇总处理
                                // Every statement up to the Commit near the end runs inside this
                                // transaction; early returns roll it back.
                                cmd.BeginTraction();
                                
                                //3.查询生成入库单的信息--按照wh_mergebill查询对应的收货明细
                                cmd.commandText = "update WH_RECEIPT set status='-' where warehouseCode='" + warehouseCode + "' and ownerCode='" + SqlEscape(ownerCode) + "' and status='1' and  "
                                   + "mergecode in (  select mergecode from wh_mergebill where warehouseCode = '" + warehouseCode + "' and  ordercode in (select  ordercode  from po_order_h where orderstatus='2' )   ) ";
                                // Receipts in status '1' are marked '-' when their mergecode
                                // belongs to a merge with at least one order in orderstatus '2'.
                                // Later queries in this run select receipts by that '-' marker.
                                // ExecuteScalar runs statements whose result is not used.
                                cmd.ExecuteScalar();
                                // Distinct over mergecode, ordertype and IsCross, so a merge whose
                                // receipts carry two order types is visited twice.
                                Strsql = "select distinct mergecode,ordertype,IsCross from wh_receipt where warehouseCode='" + warehouseCode + "' and ownerCode='" + SqlEscape(ownerCode) + "' and status='-' order by mergecode";
                                List<Hashtable> lstmergecode = cmd.QueryData(Strsql);
                                // QueryData returns null when the query fails. The busy flag is
                                // cleared before rolling back and returning.
                                if (lstmergecode == null)
                                {
                                    SetLock(warehouseCode, false, DBNo);
                                    cmd.Rollback();
                                    conn.Close();
                                    outResult[0] = "-1";
                                    outResult[1] = "汇总出错,查询收货状态为【-】状态的信息失败，Sql语句:" + Strsql;
                                    return outResult;
                                }
                                // Nothing marked '-' means there is nothing to summarise, and this
                                // is reported as success with code 0.
                                if (lstmergecode.Count == 0)
                                {
                                    SetLock(warehouseCode, false, DBNo);
                                    cmd.Rollback();
                                    conn.Close();
                                    outResult[0] = "0";
                                    outResult[1] = "汇总成功";
                                    return outResult;
                                }
                                // Each merge group is checked, allocated and turned into final
                                // bills in turn, all within the one transaction.
                                foreach (Hashtable ht in lstmergecode)
                                {
                                    #region 获取汇总单号的信息 mergecode、对应的订单信息单号固定是'F'
                                    string mergecode = _pf.IfNull(ht["mergecode"]);
                                    string ordertype = _pf.IfNull(ht["ordertype"]);
                                    string IsCross = _pf.IfNull(ht["IsCross"]);//是否跨库
                                    //校验是否存在未收货完成的单据，若存在为收货完成的单据，则退出复合单
                                    Strsql = "select ordercode from wh_mergebill where warehouseCode = '" + warehouseCode + "' and mergecode='" + mergecode + "' and ordercode not in (select ordercode from po_order_h where orderstatus='2')  ";
                                    b = _WMSService._QueryData(Strsql, cmd);
                                    // Rows found ("0") mean a merge order is still open, so the
                                    // whole merge is skipped and its receipts keep status '-'. No
                                    // rows ("1") lets the merge proceed.
                                    if (b[0, 0] == "0")
                                    { continue; }
                                    else if (b[0, 0] == "-1")
                                    {
                                        // Clears the busy flag before rolling back. SetLock is
                                        // given DBNo rather than this transaction.
                                        SetLock(warehouseCode, false, DBNo);
                                        cmd.Rollback();
                                        conn.Close();
                                        outResult[0] = "-1";
                                        outResult[1] = "汇总出错,【检查收货明细是否有未收货完成的订单】查询失败,Sql语句:" + Strsql+" 错误原因:" +b[0,1];
                                        return outResult;
                                    }
                                    //修改订单状态为生成入库单  order_type wh_mergebill
                                    cmd.commandText = "update  po_order_h set orderstatus='P' where ordercode in (select cc.ordercode from wh_mergebill cc  where cc.mergecode= '" + mergecode + "'  ) and warehouseCode='" + warehouseCode + "' and ownerCode='" + SqlEscape(ownerCode) + "' ";
                                    // Orders of the merge move to 'P'. The allocation queries
                                    // below only pick order lines whose header is in 'P'.
                                    cmd.ExecuteScalar();
                                    #region 根据订单、仓库，ERP分组查询出订单信息
                                    //订单、仓库，ERP分组查询出订单信息扩展插入 增加活动生产商代码+1+1
                                    // 增加 erp_warehouseid 区分退货仓库
                                    Strsql = "select distinct ordercode,erp_warehouseid,ordertype,billtype,dbo.GetFinal_IsProduceNum(ordertype,billtype) as final_isproducenum from wh_receipt "
                                    +" where  mergecode='" + mergecode + "'"
                                    + "and warehouseCode='" + warehouseCode + "' and ownerCode='" + SqlEscape(ownerCode)
                                    + "'  and  status='-'"
                                    + " order by ordercode,erp_warehouseid";
                                    // One row per distinct ordercode and erp_warehouseid among the
                                    // merge's '-' receipts. Each row also carries order type, bill
                                    // type and the flag computed by dbo.GetFinal_IsProduceNum.
                                    List<Hashtable> lstOrderCode = cmd.QueryData(Strsql);
                                    if (lstOrderCode == null)
                                    {
                                        SetLock(warehouseCode, false, DBNo);
                                        cmd.Rollback();
                                        conn.Close();
                                        outResult[0] = "-1";
                                        outResult[1] = "汇总出错,【开始处理收货明细，按照ordercode，erp_warehouseid分组】查询失败,Sql语句:" + Strsql;
                                        return outResult;
                                    }
                                    // An empty result rolls back the transaction and returns code
                                    // 0.
                                    if (lstOrderCode.Count == 0)
                                    {
                                        SetLock(warehouseCode, false, DBNo);
                                        cmd.Rollback();
                                        conn.Close();
                                        outResult[0] = "0";
                                        outResult[1] = "汇总成功";
                                        return outResult;
                                    }
                                    // For each order and ERP store: check the ERP area mapping,
                                    // regroup receipts, allocate quantities, stage and write final
                                    // bills, then advance statuses.
                                    foreach (Hashtable htOrderCode in lstOrderCode)
                                    {
                                        string ordercode = _pf.IfNull(htOrderCode["ordercode"]);
                                        string erp_warehouseid = _pf.IfNull(htOrderCode["erp_warehouseid"]);
                                        string pertype = _pf.IfNull(htOrderCode["ordertype"]);
                                        string billtype = _pf.IfNull(htOrderCode["billtype"]);
                                        // Decides below whether bills are split per batch ('Y') or
                                        // one bill is written per staged header.
                                        string final_IsProduceNum = _pf.IfNull(htOrderCode["final_isproducenum"]);

                                        #region 按照批次 lot 生成入库单
                                        #region 校验是否存在相应的ERP库区对应关系
                                        // Stays empty when no merge order is found; the mapping
                                        // check below then runs with an empty erp_corp.
                                        string erp_corp = string.Empty;
                                        Strsql = @"select top 1  erp_corp "
                                        + " from po_order_h where ordercode in (  select  ordercode from  wh_mergebill where warehouseCode='" + warehouseCode + "' and mergecode ='" + mergecode + "' ) ";
                                        // Takes erp_corp from a single order of the merge, via top
                                        // 1 with no ordering.
                                        pk = _WMSService._QueryData(Strsql, cmd);
                                        if (pk[0, 0] == "0")
                                        {
                                            erp_corp = pk[1, 0];
                                        }
                                        else if (pk[0, 0] == "-1")
                                        {
                                            SetLock(warehouseCode, false, DBNo);
                                            cmd.Rollback();
                                            conn.Close();
                                            outResult[0] = "-1";
                                            outResult[1] = "汇总出错,【校验ERP库区对应】查询失败,Sql语句:" + Strsql + " 原因:"+pk[0,1];
                                            return outResult;
                                        }
                                        // The ERP store must map to a non-empty areacode for this
                                        // warehouse and erp_corp.
                                        Strsql = "select areacode from  bd_erpstoretoarea   where warehouseCode='" + warehouseCode + "' and  erp_corp='" + erp_corp + "' and erp_warehouseid='" + erp_warehouseid + "'  and  isnull(areacode,'')<>'' ";
                                        b = _WMSService._QueryData(Strsql, cmd);
                                        // A missing mapping stops the run with code 1, and the
                                        // message names the warehouse, erp_corp and
                                        // erp_warehouseid.
                                        if (b[0, 0] == "1")
                                        {
                                            SetLock(warehouseCode, false, DBNo);
                                            cmd.Rollback();
                                            conn.Close();
                                            outResult[0] = "1";
                                            outResult[1] = "无ERP库区的对应关系:" + warehouseCode + " - " + erp_corp + " - " + erp_warehouseid;
                                            return outResult;
                                        }
                                        else if (b[0, 0] == "-1")
                                        {
                                            SetLock(warehouseCode, false, DBNo);
                                            cmd.Rollback();
                                            conn.Close();
                                            outResult[0] = "-1";
                                            outResult[1] = "检查ERP库区对应关系失败，Sql语句:" + Strsql + " 原因:" + b[0, 1];
                                            return outResult;
                                        }
                                        #endregion
                                        #region 清空wh_receipt_group对应此合单的数据
                                        // wh_receipt_group is rebuilt for the whole merge on each
                                        // pass of this loop. The rebuild is scoped by
                                        // erp_warehouseid but not by ordercode.
                                        cmd.commandText = "delete from wh_receipt_group where warehouseCode = '" + warehouseCode + "' and  mergecode='" + mergecode + "'";
                                        cmd.ExecuteScalar();
                                        // Each group row sums num over receipts that share item,
                                        // batch fields, order, order type, ERP store, BOM code and
                                        // order line. surnum starts equal to num and drops as
                                        // quantity is allocated. isnull stores missing batch
                                        // fields as '' so the equality tests in the surnum updates
                                        // below can match them.
                                        cmd.commandText = "insert into wh_receipt_group (warehouseCode,ownerCode,mergecode,invCode,num,surnum,producenum,expirydate,producedate,ordercode,ordertype, erp_warehouseid,BomCode_group,orderbID,producenum_in,producenum_Pro,producenum_supplier) "
                                         + "select warehouseCode,ownerCode,mergecode,invCode,sum(num),sum(num),isnull(producenum,''),isnull(expirydate,''),isnull(producedate,''),ordercode,ordertype,erp_warehouseid,BomCode_receipt,orderbID,isnull(producenum_in,''),isnull(producenum_Pro,''),isnull(producenum_supplier,'')  from wh_receipt where mergecode='" + mergecode + "' and warehouseCode='" + warehouseCode + "'"
                                         + " and ownerCode='" + SqlEscape(ownerCode) + "' and status='-' and erp_warehouseid = '" + erp_warehouseid + "'"
                                         + " group by warehouseCode,ownerCode,mergecode,invCode,producenum,expirydate,producedate,ordercode,ordertype,erp_warehouseid,BomCode_receipt,orderbID,producenum_in,producenum_Pro,producenum_supplier";
                                        cmd.ExecuteScalar();
                                        #endregion
                                        #region 开始更新
                                        // Ordered by order line, item and batch fields, so
                                        // allocation runs in a fixed sequence. The filter uses the
                                        // outer merge's ordertype.
                                        Strsql="select invCode,producenum,producedate,expirydate,num,BomCode_group,orderbID,producenum_in,producenum_Pro,"
                                       + "producenum_supplier from wh_receipt_group  " +
                "where mergecode='" + mergecode + "' and warehouseCode='" + warehouseCode + "' and ownerCode='" + SqlEscape(ownerCode) + "'   and ordertype ='" + ordertype +
                "' and erp_warehouseid='" + erp_warehouseid + "' order by orderbID,invCode,producenum,expirydate,producedate";
                                            // Null means the group query failed.
                                            List<Hashtable> ht_b = cmd.QueryData(Strsql);
                                            if (ht_b == null)
                                            {
                                                SetLock(warehouseCode, false, DBNo);
                                                cmd.Rollback();
                                                conn.Close();
                                                outResult[0] = "-1";
                                                outResult[1] = "汇总出错,查询wh_receipt_group信息失败,sql语句:" + Strsql;
                                                return outResult;
                                            }
                                            // No group rows rolls back the transaction and returns
                                            // code 0.
                                            if (ht_b.Count == 0)
                                            {
                                                SetLock(warehouseCode, false, DBNo);
                                                cmd.Rollback();
                                                conn.Close();
                                                outResult[0] = "0";
                                                outResult[1] = "汇总成功";
                                                return outResult;
                                            }
                                            // Each group row is allocated on its own; num_b
                                            // carries over only within one row.
                                            foreach(Hashtable tmp_Ht in ht_b)
                                            {       
                                            
                                                string final_invCode = _pf.IfNull(tmp_Ht["invCode"]);
                                                string final_producenum = _pf.IfNull(tmp_Ht["producenum"]);
                                                string final_producedate = _pf.IfNull(tmp_Ht["producedate"]);
                                                string final_expirydate = _pf.IfNull(tmp_Ht["expirydate"]);
                                                // Parsed directly from the cell text; a null cell
                                                // would throw and land in this transaction's catch.
                                                decimal final_num = decimal.Parse(tmp_Ht["num"].ToString());
                                                string final_BomCode_group = _pf.IfNull(tmp_Ht["BomCode_group"]);
                                                string final_orderbID = _pf.IfNull(tmp_Ht["orderbID"]);
                                                string final_producenum_in = _pf.IfNull(tmp_Ht["producenum_in"]);
                                                string final_producenum_Pro = _pf.IfNull(tmp_Ht["producenum_Pro"]);
                                                string final_producenum_supplier = _pf.IfNull(tmp_Ht["producenum_supplier"]);

                                                // num_b is the part of this group's quantity not yet
                                                // placed on an order line.
                                                decimal num_b = final_num;
                                                #region 当单据信息大于汇总单中的信息时，修改订单信息
                                                // Selects only open lines: same item and order line
                                                // id as the group, header in 'P', and ordernum above
                                                // storenum. cnum is the quantity still to receive.
                                                Strsql = "select aa.ordercode,aa.unitcode,(aa.ordernum-aa.storenum) as cnum,aa.inprice,aa.id,invname,invshortname,invspec,aa.erp_order_bid,isnull(aa.BomCode_B,'') as BomCode,aa.id from  po_order_b aa,po_order_h bb"
                                                + " where aa.ordercode=bb.ordercode and aa.ordercode in (select ordercode from wh_mergebill Where  warehouseCode = '" + warehouseCode + "' and mergecode = '" + mergecode + "')"
                                                + " and aa.invCode='" + final_invCode + "' and aa.id = "+final_orderbID
                                                + " and bb.orderstatus='P'  and aa.ordernum>aa.storenum and warehouseCode='" + warehouseCode + "' and ownerCode='" + SqlEscape(ownerCode) + "' order by aa.ordercode,aa.id";
                                                List<Hashtable> lstbCode = cmd.QueryData(Strsql);
                                                if (lstbCode == null)
                                                {
                                                    SetLock(warehouseCode, false, DBNo);
                                                    cmd.Rollback();
                                                    conn.Close();
                                                    outResult[0] = "-1";
                                                    outResult[1] = "汇总出错,生成临时入库单明细失败,sql语句:" + Strsql;
                                                    return outResult;
                                                }
                                                // Fills lines in ordercode, id order. Example: a
                                                // group quantity of 10 against a line missing 6 uses
                                                // 6 and leaves num_b at 4. Against a line missing 15
                                                // it uses all 10 and num_b becomes 0.
                                                foreach (Hashtable ht_1 in lstbCode)
                                                {
                                                    string b_ordercode = _pf.IfNull(ht_1["ordercode"]);
                                                    string invname = _pf.IfNull(ht_1["invname"]);
                                                    decimal b_cnum = decimal.Parse(ht_1["cnum"].ToString());//订单还缺少的数量
                                                    string unitcode = _pf.IfNull(ht_1["unitcode"]);
                                                    string inprice = _pf.IfNull(ht_1["inprice"]);
                                                    string id = _pf.IfNull(ht_1["id"]);
                                                    string erp_order_bid = _pf.IfNull(ht_1["erp_order_bid"]);
                                                    string invspec = _pf.IfNull(ht_1["invspec"]);
                                                    string invshortname = _pf.IfNull(ht_1["invshortname"]);
                                                    string BomCode = _pf.IfNull(ht_1["BomCode"]);
                                                    decimal cnum_num = b_cnum;
                                                    decimal use_num = new decimal(0);
                                                    if (num_b > cnum_num)//1.剩余的收货数量大于订单还缺少的数量
                                                    {
                                                        num_b = num_b - cnum_num;
                                                        use_num = cnum_num;
                                                    }
                                                    else//2.剩余的收货数量小于等于订单上还缺少的数量
                                                    {
                                                        use_num = num_b;
                                                        num_b = new decimal(0);
                                                    }
                                                    // storenum grows by the allocated amount, so the
                                                    // line leaves the open filter once it is full.
                                                    cmd.commandText = "update po_order_b set storenum = storenum+" + use_num + " where ordercode = '" + b_ordercode + "' and invCode = '" + final_invCode +"' and id =" + id;
                                                    cmd.ExecuteScalar();
                                                    // Reduces surnum on the matching group row by the
                                                    // same amount. Batch fields are compared as stored,
                                                    // and 'surnum > 0' limits the update to rows that
                                                    // still have quantity left.
                                                    cmd.commandText = "update wh_receipt_group set surnum = surnum-" + use_num + " where mergecode = '" + mergecode + "' and warehouseCode = '" + warehouseCode + "' and ownerCode ='" + SqlEscape(ownerCode)  
                                                    + "'  and invCode = '" + final_invCode + "' and producenum = '" + final_producenum + "' and producedate = '" + final_producedate + "' and expirydate = '" + final_expirydate
                                                    + "' and ordercode = '" + ordercode + "' and surnum > 0 and ordertype= '" + ordertype + "' and erp_warehouseid = '" + erp_warehouseid
                                                    + "' and BomCode_Group='" + BomCode + "' and orderbID = " + final_orderbID +"  and producenum_in='"+final_producenum_in+"' and producenum_Pro='"+final_producenum_Pro+"'"
                                                    + " and producenum_supplier='"+final_producenum_supplier+"'";
                                                        cmd.ExecuteScalar();
                                                    // Stages one bill line per allocation. nmoney is
                                                    // use_num times inprice rounded to 2 places; for
                                                    // example, 4 at 2.345 gives 9.38.
                                                    cmd.commandText = "insert into po_final_b_tmp( mergecode,ordercode, invCode, invname, unitcode, num, inprice, nmoney,"
                                                        + "producenum, producedate, expirydate,invshortname,invspec,erp_order_bid,mxid,BomCode_Final,producenum_in,producenum_Pro,producenum_supplier,orderbID) "
                                                        + " values ('" + mergecode + "','" + b_ordercode + "','" + final_invCode + "','" + invname + "','" + unitcode + "'," + use_num + "," + inprice
                                                        + ",round(" + use_num + " * " + inprice + ",2),'" + final_producenum
                                                        + "','" + final_producedate + "','" + final_expirydate + "','" + invshortname + "','" + invspec + "','" + erp_order_bid
                                                        + "','" + id + "','" + BomCode + "','"+final_producenum_in+"','"+final_producenum_Pro+"','"+final_producenum_supplier+"','"+final_orderbID+"')";
                                                    cmd.ExecuteScalar();
                                                    // Stops once the group quantity is used up.
                                                    if (num_b <= new decimal(0))
                                                    {
                                                        break;
                                                    }
                                                }
                                                #endregion
                                                #region 开始进行超收处理
                                                // Whatever remains after all open lines are full is
                                                // the over-receipt.
                                                if (num_b != new decimal(0))//如果货主单被处理完，则处理超收数量
                                                {
                                                    // Selects the same item and order line without the
                                                    // open-quantity filter, ordered by remaining
                                                    // quantity descending. The first row is the line
                                                    // with the most left, which may be zero or negative.
                                                    Strsql = "select aa.ordercode,aa.invname,aa.unitcode,(isnull(aa.ordernum,0)-isnull(aa.storenum,0)) as cnum,aa.inprice ,aa.id,aa.erp_order_bid,isnull(aa.BomCode_B,'') as BomCode from po_order_b aa,po_order_h bb"
                                                    + " where aa.ordercode=bb.ordercode  and aa.ordercode in (select ordercode from wh_mergebill Where  warehouseCode = '" + warehouseCode + "' and mergecode = '" + mergecode + "')"
                                                    + " and aa.invCode='" + final_invCode + "' and aa.id=" + final_orderbID + " and bb.orderstatus='P'  and warehouseCode='" + warehouseCode + "' and ownerCode='" + SqlEscape(ownerCode) + "'  order by (isnull(ordernum,0)-isnull(storenum,0)) desc,aa.ordercode  ";
                                                    List<Hashtable> lstbCode1 = cmd.QueryData(Strsql);
                                                    if (lstbCode1 == null)
                                                    {
                                                        SetLock(warehouseCode, false, DBNo);
                                                        cmd.Rollback();
                                                        conn.Close();
                                                        outResult[0] = "-1";
                                                        outResult[1] = "汇总出错,开始处理超收数量，查询单据信息失败，Sql语句" + Strsql;
                                                        return outResult;
                                                    }
                                                    // Over-received goods with no matching order line
                                                    // end the run with code -1.
                                                    if (lstbCode1.Count == 0)
                                                    {
                                                        SetLock(warehouseCode, false, DBNo);
                                                        cmd.Rollback();
                                                        conn.Close();
                                                        outResult[0] = "-1";
                                                        outResult[1] = "汇总出错,开始处理超收数量，未找到对应的订单明细，Sql语句" + Strsql;
                                                        return outResult;
                                                    }
                                                    foreach (Hashtable ht_1 in lstbCode1)
                                                    {
                                                        string b_ordercode = _pf.IfNull(ht_1["ordercode"]);
                                                        string invname = _pf.IfNull(ht_1["invname"]);
                                                        decimal b_cnum = decimal.Parse(ht_1["cnum"].ToString());//订单还缺少的数量
                                                        string unitcode = _pf.IfNull(ht_1["unitcode"]);
                                                        string inprice = _pf.IfNull(ht_1["inprice"]);
                                                        string id = _pf.IfNull(ht_1["id"]);
                                                        string BomCode = _pf.IfNull(ht_1["BomCode"]);
                                                        string erp_order_bid = _pf.IfNull(ht_1["erp_order_bid"]);
                                                        string invspec = _pf.IfNull(ht_1["invspec"]);
                                                        string invshortname = _pf.IfNull(ht_1["invshortname"]);                                                      
                                                        decimal cnum_num = b_cnum;
                                                        decimal use_num = new decimal(0);
                                                        // The entire remainder goes to the first row and
                                                        // num_b drops to 0, so the break below ends this
                                                        // loop after one pass. For example, a remainder of 4
                                                        // raises that line's storenum by 4.
                                                        use_num = num_b;
                                                        num_b = new decimal(0);
                                                        // isnull lets storenum count from 0 when it is null.
                                                        cmd.commandText = "update po_order_b set storenum = isnull(storenum,0)+" + use_num +
                                                            " where ordercode = '" + b_ordercode + "' and invCode = '" + final_invCode + "' and id =" + id;
                                                        cmd.ExecuteScalar();
                                                        cmd.commandText = "update wh_receipt_group set surnum = surnum-" + use_num + " where mergecode = '" + mergecode + "' and warehouseCode = '" + warehouseCode + "' and ownerCode ='" + SqlEscape(ownerCode)
                                                        + "'  and invCode = '" + final_invCode + "' and producenum = '" + final_producenum + "' and producedate = '" + final_producedate + "' and expirydate = '" + final_expirydate
                                                        + "' and ordercode = '" + ordercode + "' and surnum > 0 and ordertype= '" + ordertype + "' and erp_warehouseid = '" + erp_warehouseid
                                                        + "' and BomCode_Group='" + BomCode + "' and orderbID="+final_orderbID+"  and producenum_in='"+final_producenum_in+"' and producenum_Pro='"+final_producenum_Pro+"'"
                                                        + " and producenum_supplier='"+final_producenum_supplier+"'";
                                                        cmd.ExecuteScalar();
                                                    // Stages the over-receipt as a bill line, priced the
                                                    // same way as the regular allocation.
                                                    cmd.commandText = "insert into po_final_b_tmp( mergecode,ordercode, invCode, invname, unitcode, num, inprice, nmoney,"
                                                        + "producenum, producedate, expirydate,invshortname,invspec,mxid,erp_order_bid,BomCode_Final,orderbID,producenum_in,producenum_pro,producenum_supplier) "
                                                        + " values ('" + mergecode + "','" + b_ordercode + "','" + final_invCode + "','" + invname + "','" + unitcode + "'," + use_num + "," + inprice
                                                        + ",round(" + use_num + " * " + inprice + ",2),'" + final_producenum
                                                        + "','" + final_producedate + "','" + final_expirydate + "','" + invshortname + "','" + invspec + "','" + id + "','" + erp_order_bid
                                                        + "','" + BomCode + "','"+final_orderbID+"','"+final_producenum_in+"','"+final_producenum_Pro+"','"+final_producenum_supplier+"')";
                                                    cmd.ExecuteScalar();
                                                    List<Hashtable> testlist = cmd.QueryData("select * from po_final_b_tmp");
                                                    if (num_b <= new decimal(0))
                                                    {
                                                        break;
                                                    }
                                                }
                                                #endregion
                                            }
                                        }

                                        #endregion
                                        #region 插入表头信息
                                        // Values for staged headers: status '1', printstatus 'N'
                                        // and print count 0.
                                        string tempStatus = "1";
                                        string useWMS = "N";//默认不使用WMS号段
                                        int printcount = 0;
                                        // Creates one staged header per order that received staged
                                        // lines in this merge. billcode is the trimmed ordercode
                                        // followed by fordercount+1, treating null as 0, so
                                        // fordercount 2 gives suffix 3. billdate is today's date
                                        // in style 120 cut to 10 characters.
                                        cmd.commandText = "insert into po_final_h_tmp(ownerCode, warehouseCode, mergecode, billcode, ordercode, billdate,  prearrivaldate, orderdate, custCode, status, printstatus, iprintcount, billtype,erp_orderID,isFromDS,makercode,makername,auditorcode,auditorname,ordertype,isback) "
                                    + " select aa.ownerCode,aa.warehouseCode,'" + mergecode + "',dbo.trim(aa.ordercode)+cast(isnull(fordercount,0)+1 as char),aa.ordercode,CONVERT(varchar(10),getdate(),120), aa.prearrivaldate,aa.orderdate,aa.custCode,'" + tempStatus + "'" +
                                    ",'" + useWMS + "'," + printcount + ",billtype,erp_orderID,isFromDS,makercode,makername,auditorcode,auditorname,ordertype,isback from po_order_h aa "
                                    + " where  aa.ordercode in (select cc.ordercode from po_final_b_tmp cc where cc.mergecode='" + mergecode + "') and aa.ordercode in (select bb.ordercode from wh_mergebill bb"
                                    + "\twhere bb.mergecode='" + mergecode + "')  and warehouseCode='" + warehouseCode + "' and ownerCode='" + SqlEscape(ownerCode) + "'";
                                        cmd.ExecuteScalar();
                                        // Batch mode: each staged order is split into one final
                                        // bill per distinct producenum, each bill with a fresh
                                        // code.
                                        if (final_IsProduceNum == "Y")
                                        {
                                            Strsql = "select ordercode from  po_final_h_tmp where  mergecode='" + mergecode + "' and warehouseCode = '" + warehouseCode + "'";
                                            // Orders that have a staged header for this merge.
                                            string[,] ordercodes = _WMSService._QueryData(Strsql, cmd);
                                            if (ordercodes[0, 0] == "0")
                                            {
                                                // Starts at row 1 because row 0 holds the query
                                                // status.
                                                for (long j = 1; j < ordercodes.GetLongLength(0); j++)
                                                {
                                                    Strsql = "select distinct producenum from po_final_b_tmp where ordercode='" + ordercodes[j, 0] + "'";

                                                    // Distinct batches among this order's staged lines.
                                                    string[,] producenums = _WMSService._QueryData(Strsql, cmd);
                                                    if (producenums[0, 0] == "0")
                                                    {
                                                        for (long i = 1; i < producenums.GetLongLength(0); i++)
                                                        {
                                                            string final_billcode = string.Empty;
                                                            // A code is requested for each batch. If the
                                                            // returned status is not "0", that array itself
                                                            // becomes the result, after the flag is cleared and
                                                            // the transaction rolled back.
                                                            string[] final = _WMSService.GetFinalBillCode(warehouseCode, "FRK", "", DBNo);
                                                            if (final[0] != "0")
                                                            {
                                                                SetLock(warehouseCode, false, DBNo);
                                                                cmd.Rollback();
                                                                conn.Close();
                                                                return final;
                                                            }
                                                            final_billcode = final[1];
                                                            // Copies the order's staged header under the new
                                                            // code. It adds erp_corp, erp_warehouseid, the
                                                            // current time in style 108, dockstatus 'N' and
                                                            // isfromerp 'Y'.
                                                            cmd.commandText = "insert into po_final_h(billcode,  ordercode, warehouseCode,  orderdate, billdate, billtime,custCode,  billtype,  status, printstatus, iprintcount,ownerCode,erp_corp,erp_warehouseid,dockstatus,erp_orderID,isFromDS,makercode,makername,auditorcode,auditorname,ordertype,isback,isfromerp) select  '" + final_billcode + "', ordercode,warehouseCode,   orderdate,   billdate,convert(varchar(10),getdate(),108), custCode, billtype, status, printstatus, iprintcount,ownerCode,'" + erp_corp + "','" + erp_warehouseid + "','N',erp_orderID,isFromDS,makercode,makername,auditorcode,auditorname,ordertype,isback,'Y'" +
                                                                    " from po_final_h_tmp  where  ordercode='" + ordercodes[j, 0] + "' and warehousecode='" + warehouseCode + "'";
                                                            cmd.ExecuteScalar();
                                                            // Lines for this order and batch are summed by num
                                                            // across identical line attributes, so staged rows
                                                            // of 3 and 2 with the same keys become one line of
                                                            // 5.
                                                            cmd.commandText = "insert into po_final_b (billcode,  invCode,  invname,  invspec, unitcode, producenum,  expirydate,producedate, inprice, num,erp_order_bid,mxid,BomCode_Final,orderbID,producenum_in,producenum_pro,producenum_supplier) "
                                                                + " select  '" + final_billcode + "', invCode, invname,  invspec, unitcode,isnull(producenum,''),   a.expirydate,a.producedate,  inprice,  sum(num) ,erp_order_bid,mxid,a.BomCode_Final,orderbID,producenum_in,producenum_pro,producenum_supplier"
                                                                + " from po_final_b_tmp a,po_final_h_tmp b  where a.ordercode=b.ordercode and  warehouseCode = '" + warehouseCode + "'" 
                                                                + " and a.ordercode='" + ordercodes[j, 0] + "' and a.producenum='" + producenums[i, 0] + "'"
                                                                + "  group by b.billcode,invCode,invname,invspec,unitcode,isnull(producenum,''),a.expirydate,a.producedate,inprice,erp_order_bid,mxid,a.BomCode_Final,orderbID,producenum_in,producenum_pro,producenum_supplier";
                                                            cmd.ExecuteScalar();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (ordercodes[0, 0] == "1")
                                                            continue;
                                                        else
                                                        {
                                                            // A failed batch lookup rolls back and reports the
                                                            // query's error text with its SQL.
                                                            SetLock(warehouseCode, false, DBNo);
                                                            cmd.Rollback();
                                                            conn.Close();
                                                            outResult[0] = "-1";
                                                            outResult[1] = "按批次生成入库单失败,根据单号、批次获取po_final_b_tmp数据失败,错误信息:\r\n" + producenums[0, 1] +"\r\nsql语句:"+Strsql;
                                                            return outResult;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // continue here moves on to the next row of
                                                // lstOrderCode, which also skips the temp-table
                                                // cleanup and status updates below for this row.
                                                if (ordercodes[0, 0] == "1")
                                                    continue;
                                                else
                                                {
                                                    // Any other failure of the header query rolls back
                                                    // and reports its error and SQL.
                                                    SetLock(warehouseCode, false, DBNo);
                                                    cmd.Rollback();
                                                    conn.Close();
                                                    outResult[0] = "-1";
                                                    outResult[1] = "按批次生成入库单失败,获取po_final_h_tmp数据失败,错误信息:\r\n"  + ordercodes[0, 1] + "\r\nsql语句:" + Strsql;
                                                    return outResult;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            #region 生成入库单表头、表尾信息
                                            // Non-batch mode: every staged header of the merge
                                            // becomes a final bill under its staged billcode, with
                                            // the same added fields as batch mode.
                                            cmd.commandText = "insert into po_final_h(billcode,  ordercode, warehouseCode,  orderdate, billdate, billtime,custCode,  billtype,  status, printstatus, iprintcount,ownerCode,erp_corp,erp_warehouseid,dockstatus,erp_orderID,isFromDS,makercode,makername,auditorcode,auditorname,ordertype,isback,isfromerp) "
                                                + "select  billcode, ordercode,warehouseCode,   orderdate,   billdate,convert(varchar(10),getdate(),108), custCode, billtype, status, printstatus, iprintcount,ownerCode,'" + erp_corp + "','" + erp_warehouseid + "'" +
                                                ",'N',erp_orderID,isFromDS,makercode,makername,auditorcode,auditorname,ordertype,isback,'Y' from po_final_h_tmp  where  warehouseCode = '" + warehouseCode + "' and mergecode='" + mergecode + "'";
                                            cmd.ExecuteScalar();
                                            // Lines join their header by ordercode to take its
                                            // billcode, then num is summed per bill and line
                                            // attributes.
                                            cmd.commandText = "insert into po_final_b (billcode,  invCode,  invname,  invspec, unitcode, producenum,  expirydate,producedate, inprice, num,erp_order_bid,mxid,BomCode_Final,orderbID,producenum_in,producenum_pro,producenum_supplier) "
                                                + " select  b.billcode, invCode, invname,  invspec, unitcode,isnull(producenum,''),   a.expirydate,a.producedate,  inprice,  sum(num) ,erp_order_bid,mxid,a.BomCode_Final,orderbID,producenum_in,producenum_pro,producenum_supplier"
                                                + " from po_final_b_tmp a,po_final_h_tmp b  where a.ordercode=b.ordercode and  warehouseCode = '" + warehouseCode + "'" + " and a.mergecode='" + mergecode + "' "
                                                + " group by b.billcode,invCode,invname,invspec,unitcode,isnull(producenum,''),a.expirydate,a.producedate,inprice,erp_order_bid,mxid,a.BomCode_Final,orderbID,producenum_in,producenum_pro,producenum_supplier";
                                            cmd.ExecuteScalar();
                                            #endregion                                     
                                        }
                                        // Staging tables are cleared per pass, so the next pass's
                                        // header insert only sees lines staged in that pass.
                                        cmd.commandText = "delete from po_final_b_tmp where  mergecode='" + mergecode + "'";
                                        cmd.ExecuteScalar();
                                        //到此应该把 临时表里此 【合单号】 的单据都生成完毕！！
                                        cmd.commandText = "delete from po_final_h_tmp where  warehouseCode = '" + warehouseCode + "' and mergecode='" + mergecode + "'";
                                        cmd.ExecuteScalar();
                                        #endregion

                                        #endregion
                                        #region 开始修改相关状态
                                        // Receipts summarised in this pass move from '-' to '2',
                                        // so later runs do not pick them up again.
                                        cmd.commandText = "update wh_receipt set status='2' where mergecode='" + mergecode + "' and ISNULL(erp_warehouseid,'')='" + erp_warehouseid + "'" +
                                                            "  and status='-' and warehouseCode='" + warehouseCode + "' and ownerCode='" + SqlEscape(ownerCode) + "'";
                                        cmd.ExecuteScalar();
                                        // fordercount grows for each 'P' order of the merge, so
                                        // the next staged header for the same order gets the next
                                        // billcode suffix.
                                        cmd.commandText = "update po_order_h  set orderstatus='P',fordercount=(fordercount+1) where ordercode in (select ordercode from wh_mergebill where mergecode='" + mergecode + "' )"
                                         + " and orderstatus='P' and warehouseCode='" + warehouseCode + "' and ownerCode='" + SqlEscape(ownerCode) + "'";
                                        cmd.ExecuteScalar();
                                        // Removes this merge's group rows for the outer order type
                                        // once they have been turned into bills.
                                        cmd.commandText = "delete from wh_receipt_group  where  warehouseCode = '" + warehouseCode + "' and mergecode='" + mergecode + "'  and ordertype= '" + ordertype +
                                        "'  ; ";
                                        cmd.ExecuteScalar();
                                        #endregion
                                    }
                                    #endregion

                                    #region 修改订单状态
                                    // Builds an operation SQL for orders that dbo.CheckPoOrderDone
                                    // reports as done. Its condition requires orderstatus 'P', so
                                    // it must run before the update below moves those orders to
                                    // '3'.
                                    cmd.commandText = GetOrderOpationSQL_Where("po_order_h", "ordercode", " and ordercode in (select ordercode from wh_mergebill where "
                                            + " warehouseCode = '" + warehouseCode + "' and mergecode='" + mergecode + "') and orderstatus='P' and warehouseCode='" + warehouseCode + "' and ownerCode='" + SqlEscape(ownerCode) + "' and dbo.CheckPoOrderDone(ordercode)='1'", "入库订单", "生成入库单", "", warehouseCode); ;
                                    cmd.ExecuteScalar();
                                    // Orders reported done move to '3'.
                                    cmd.commandText = "update po_order_h  set orderstatus='3' where ordercode in (select ordercode from wh_mergebill where "
                                       + " warehouseCode = '" + warehouseCode + "' and mergecode='" + mergecode + "') " +
                                        " and orderstatus='P' and warehouseCode='" + warehouseCode + "' and ownerCode='" + SqlEscape(ownerCode) + "' and dbo.CheckPoOrderDone(ordercode)='1' ";
                                    cmd.ExecuteScalar();
                                    // Does the same for orders reported not done, labelled as
                                    // automatic closing, before they move to '4'.
                                    cmd.commandText = GetOrderOpationSQL_Where("po_order_h", "ordercode", " and ordercode in (select ordercode from wh_mergebill where "
                                            + " warehouseCode = '" + warehouseCode + "' and mergecode='" + mergecode + "') and orderstatus='P' and warehouseCode='" + warehouseCode + "' and ownerCode='" + SqlEscape(ownerCode) + "' and dbo.CheckPoOrderDone(ordercode)='0' ", "入库订单", "自动关闭", "", warehouseCode); ;
                                    cmd.ExecuteScalar();
                                    // Orders reported not done move to '4'.
                                    cmd.commandText = "update po_order_h  set orderstatus='4' where ordercode in (select ordercode from wh_mergebill where "
                                      + " warehouseCode = '" + warehouseCode + "' and mergecode='" + mergecode + "') " +
                                       " and orderstatus='P' and warehouseCode='" + warehouseCode + "' and ownerCode='" + SqlEscape(ownerCode) + "' and dbo.CheckPoOrderDone(ordercode)='0' ";
                                    cmd.ExecuteScalar();
                                    #endregion
                                  }
                                #endregion
                                #endregion
                                // One commit covers every merge processed in this run.
                                cmd.Commit();
                                conn.Close();
                                
                                // The flag is cleared only after commit, so no other caller starts
                                // while this run's results are still uncommitted.
                                string[] lockResult = SetLock(warehouseCode, false, DBNo);
                                if (lockResult[0] != "0")
                                {
                                    // The work is already committed here; code 2 reports the
                                    // failure to clear the flag, with its message appended.
                                    outResult[0] = "2";
                                    outResult[1] += " \r\n" + lockResult[1];
                                }
                                else
                                {
                                    outResult[0] = "0";
                                    outResult[1] = "汇总成功";
                                }
                            }
                            catch (Exception ex)
                            {
                                // Keeps the last command text set on cmd before rollback, so the
                                // message can show it.
                                Strsql = cmd.commandText;
                                cmd.Rollback();
                                conn.Close();
                                outResult[0] = "-1";
                                outResult[1] = "汇总失败,抛出异常:"+getErrorRowNow(ex.StackTrace,FileName)+"\r\n 错误信息:\r\n" + ex.Message+"\r\nsql语句:"+Strsql;
                                //解锁
                                string[] lockResult = SetLock(warehouseCode, false, DBNo);
                                if (lockResult[0] != "0")
                                {
                                    outResult[1] += " \r\n" + lockResult[1];
                                }
                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                outResult[0] = "-1";
                outResult[1] = "汇总失败,抛出异常:" + getErrorRowNow(ex.StackTrace,FileName) + "\r\n 错误信息:" + ex.Message;
                // Only clears the flag if this call set it, so a summary held by another caller is
                // left alone.
                if (locked)
                {
                    SetLock(warehouseCode, false, DBNo);
                }
            }
            // Reached when the second block finishes without an early return, or after the outer
            // catch.
            return outResult;
        }
    }
}
