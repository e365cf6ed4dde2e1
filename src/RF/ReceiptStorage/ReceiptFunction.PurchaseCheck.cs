/*
 * Checks and records purchase-receipt work: whether an order can be received, grouping orders
 * under a merge code, sampling minimums, pallet mixing rules, sample results, and line details for
 * one item. Every method builds SQL text and runs it through the shared api helper against the
 * database picked by DBNo. It relies on that helper's convention that row 0 holds a status ("0"
 * rows found, "1" none, "-1" error) and data starts at row 1. Results go back as string arrays
 * whose element 0 is a status code, with a message or value in element 1. The methods share
 * tables: AddMergecode writes the WH_MERGEBILL rows that LoadMergecode and GetOrderInvInfo read,
 * and InsertCheckTask writes the WH_SAMPLE rows that CheckSamplingQty sums.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;

namespace RF.ReceiptStorage
{
    public partial class ReceiptFunction
    {
        /// <summary>
        /// Checks whether orderCode can be received in warehouseCode. When a first order
        /// (orderCode_first) is already chosen, it also checks that this order matches it. On
        /// success res holds [0]="0", [1] remaining quantity, [2] remaining packs, [3] ERP company,
        /// [4] ERP warehouse id, [5] customer code, [6] order type, [7] isbased flag, [8] bill
        /// type, [9] bill name, [10] customer or vendor name. A status of "1" or "-1" carries a
        /// message in [1], and "A" carries the merge lookup's value in [1].
        /// </summary>
        public string[] CheckPurcode(string warehouseCode, string orderCode_first, string orderCodes, string orderCode, string orderType, string DBNo)
        {
            string[] res = new string[11];
            string orderstatus = string.Empty, erp_corp= string.Empty, erp_warehouseid =string.Empty, custCode=string.Empty, ordersum = string.Empty, packnum = string.Empty, billtype = string.Empty;
            string erp_corp_first = string.Empty, erp_warehouseid_first = string.Empty, custCode_first = string.Empty, billtype_first = string.Empty, isbased_first = string.Empty, billname = string.Empty, vcustvendorname = string.Empty;
            string orderType_first = string.Empty;
            string vendtype = orderType == WmsTools.OrderStatus.ClsStatus.ReceiptOrderType.Po_Order ? "供应商" : "客户";
            orderCodes = orderCodes + "," + orderCode;
            List<string> sqllist = new List<string>();
            if (orderCodes != string.Empty && orderCodes != orderCode)
            {
            }
            // Selects only lines whose ordernum is still above storenum, with a null storenum
            // counted as 0. So status "1" (no rows) means every line is fully received. For
            // example, a line with ordernum 100 and storenum 100 is excluded, while one with
            // storenum 40 is kept.
            string sql = "select id from po_order_b where ordercode='"+ EscapeSql(orderCode) + "' and ordernum-isnull(storenum,0)>0 ";
            string[,] isfinishdata = api._QueryData(sql,DBNo);
            // "1" rejects the order and "-1" logs the failing SQL; a "0" status falls through to
            // the header query.
            if (isfinishdata[0,0] == "1")
            {
                res[0] = "1";
                res[1] = "该订单已全部收货完成，不能继续收货";
                return res;

            }
            else if(isfinishdata[0, 0] == "-1")
            {
                res[0] = "-1";
                res[1] = "查询订单信息失败";
                api.InLog("获取入库订单是否全部完成失败", "错误信息:\r\n" + isfinishdata[0, 1] + "\r\nsql语句:\r\n" + sql, "",DBNo);
                return res;
            }
            else
            {
                // Columns are read by position: 0 erp_corp, 1 orderstatus, 2 custCode, 3 remaining
                // quantity over all lines, 4 erp_warehouseid, 5 ordertype, 6 remaining packs, 7
                // billtype, 8 isbased ('N' when missing), 9 bill name, 10 customer name, 11 the
                // produce-number rule, which this method doesn't read. Packs example: a line with
                // 60 remaining and dbo.getpackage returning 12 adds 5.00 after rounding to two
                // decimals.
                sql = "select erp_corp,orderstatus,custCode,(select cast(sum(ordernum-isnull(storenum,0)) as float) from PO_ORDER_B Where ordercode = a.ordercode) ordersum,erp_warehouseid,ordertype,(select sum(cast( (round((ordernum-isnull(storenum,0))/dbo.getpackage(invcode),2)) as float)) AS orderpack from PO_ORDER_B Where ordercode = a.ordercode) packnum,billtype,(select isnull(isbased,'N') FROM bd_billtype_b where billtype=a.ordertype and billid=a.billtype) as isbased,dbo.GetbillName(billtype,ordertype) as billname,dbo.getcustomername_f(custcode),dbo.getProducenumCheckRule(a.ordertype,a.billtype) as ischeckproducenumrule  from PO_ORDER_H a Where a.warehouseCode = '" + EscapeSql(warehouseCode) + "' and a.orderCode = '" + EscapeSql(orderCode) + "'";
                string[,] dt = api._QueryData(sql,DBNo);
                if (dt[0, 0] == "0")
                {
                    // The orderType parameter is replaced here by the order's stored type, so the
                    // comparison with the first order uses database values on both sides.
                    erp_corp = dt[1, 0];orderstatus = dt[1, 1];custCode = dt[1, 2];ordersum= dt[1, 3];erp_warehouseid = dt[1, 4];orderType= dt[1, 5];packnum = dt[1, 6];billtype= dt[1, 7];
                    // Bill types A and C are refused, with a message naming the bill (column 9)
                    // and sending the user to the matching receiving function.
                    if (billtype == "A" || billtype == "C")
                    {
                        res[0] = "1";
                        res[1] = "单据类型为【" + dt[1, 9] + "】，请到对应的功能模块进行收货";
                        return res;
                    }
                    isbased_first = dt[1, 8];
                    billname = dt[1, 9];
                    vcustvendorname = dt[1, 10];
                    // The success layout is filled before the status and first-order checks, so a
                    // later rejection overwrites only [0] and [1] and the "A" path reuses the
                    // rest.
                    res[0] = "0";
                    res[1] = ordersum;
                    res[2] = packnum;
                    res[3] = erp_corp;
                    res[4] = erp_warehouseid;
                    res[5] = custCode;
                    res[6] = dt[1, 5];
                    res[7] = dt[1, 8];
                    res[8] = billtype;
                    res[9] = billname;
                    res[10] = vcustvendorname;

                    if (orderstatus == WmsTools.OrderStatus.ClsStatus.PoOrderStatus.Close)
                    {
                        res[0] = "1";
                        res[1] = "单据已关闭,请检查";
                        return res;
                    }
                    // The strategy set is looked up by warehouse and ERP company. Its "063" entry
                    // equal to "1" refuses any second order once orderCode_first is set.
                    Dictionary<string, object> dic = api.GetSm_StrategyInfoNew(warehouseCode, erp_corp,DBNo);
                    string ismix = pf.GetDictionaryValue(dic, "063");
                    if (orderCode_first != "")
                    {
                        if (ismix == "1")
                        {
                            res[0] = "1";
                            res[1] = "已有待收货订单，如果要更换单号请点击【重置】按钮后重新选择订单,请检查";
                            return res;
                        }

                        // The column order differs from the main query: billtype is at 5 and
                        // ordertype at 6, the reverse of positions 7 and 5 above.
                        sql = "select erp_corp,orderstatus,custCode,(select sum(ordernum) from PO_ORDER_B Where ordercode = a.ordercode) ordersum,erp_warehouseid,billtype,ordertype,(select isnull(isbased,'N') FROM bd_billtype_b where billtype=a.ordertype and billid=a.billtype) as isbased from PO_ORDER_H a Where a.warehouseCode = '" + EscapeSql(warehouseCode) + "' and a.orderCode = '" + EscapeSql(orderCode_first) + "'";
                        string[,] dt_first = api._QueryData(sql,DBNo);
                        // If the first order's header isn't found ("1"), the request is rejected;
                        // a query error returns "-1".
                        if (dt_first[0, 0] == "0")
                        {
                            erp_corp_first = dt_first[1, 0];
                            custCode_first = dt_first[1, 2];
                            erp_warehouseid_first = dt_first[1, 4];
                            billtype_first = dt_first[1, 5];
                            orderType_first = dt_first[1, 6];
                            isbased_first = dt_first[1, 7];
                        }
                        else if (dt_first[0, 0] == "1")
                        {
                            res[0] = "1";
                            res[1] = "上张单据未确认或已收货,请检查";
                            return res;
                        }
                        else if (dt_first[0, 0] == "-1")
                        {
                            res[0] = "-1";
                            res[1] = "上张单据查询出错,请重试";
                            return res;
                        }
                        // The checks run in a fixed order (customer, ERP company, ERP warehouse,
                        // order type, bill type), and only the first mismatch is reported. They
                        // use exact string comparison, so "C01" and "c01" count as different.
                        if (custCode != custCode_first)
                        {
                            res[0] = "1";
                            res[1] = "单据" + vendtype + "\"" + custCode + "\"与之前单据\"" + custCode_first + "\"不符,请检查";
                            return res;
                        }
                        else if (erp_corp != erp_corp_first)
                        {
                            res[0] = "1";
                            res[1] = "单据ERP公司账套\"" + erp_corp + "\"与之前单据ERP公司账套\"" + erp_corp_first + "\"不符,请检查";
                            return res;
                        }
                        else if (erp_warehouseid != erp_warehouseid_first)
                        {
                            res[0] = "1";
                            res[1] = "单据ERP仓库号\"" + erp_warehouseid + "\"与之前单据ERP仓库号\"" + erp_warehouseid_first + "\"不符,请检查";
                            return res;
                        }
                        else if (orderType != orderType_first)
                        {
                            res[0] = "1";
                            res[1] = "单据种类\"" + orderType + "\"与之前单据种类\"" + orderType_first + "\"不符,请检查";
                            return res;
                        }
                        else if (billtype != billtype_first)
                        {
                            res[0] = "1";
                            res[1] = "单据类型\"" + billtype + "\"与之前单据类型\"" + billtype_first + "\"不符,请检查";
                            return res;
                        }
                    }

                    
                    sql = "select mergecode from wh_mergebill Where ordercode = '" + orderCode + "'";
                    // Lookup status "0" returns "A" with the lookup's [1] value in res[1], keeping
                    // res[2], res[9] and res[10] from the earlier fill. "1" passes, and "-1" is
                    // reported as "1" with a retry message.
                    string[] iserr = GetMergecodeByOrdercode(warehouseCode, orderCode, DBNo);
                    if (iserr[0] == "0")
                    {
                        res[0] = "A";
                        res[1] = iserr[1];
                        res[3] = erp_corp;
                        res[4] = erp_warehouseid;
                        res[5] = custCode;
                        res[6] = dt[1, 5];
                        res[7] = dt[1, 8];
                        res[8] = billtype;
                        return res;
                    }
                    else if (iserr[0] == "1")
                    {
                        res[0] = "0";
                    }
                    else if (iserr[0] == "-1")
                    {
                        res[0] = "1";
                        res[1] = "校检合单信息出错,请重试";
                    }
                }
                else if (dt[0, 0] == "1")
                {
                    // No header for this warehouse and order code; a query error below is also
                    // reported as "1", unlike the "-1" returned for the first query's error.
                    res[0] = "1";
                    res[1] = "单据未找到,请检查";
                }
                else if (dt[0, 0] == "-1")
                {
                    res[0] = "1";
                    res[1] = "单据信息校检失败,请重试";
                }
                return res;
            }
        }

        /// <summary>
        /// A variant that accepts only bill type "8", with a nine-element result laid out like
        /// CheckPurcode's [0]–[8] (bill type in [8]). orderCode_first is accepted but never
        /// compared, so no first-order matching happens here.
        /// </summary>
        public string[] CheckPurcode_SimpleProduce(string warehouseCode, string orderCode_first, string orderCodes, string orderCode, string orderType, string DBNo)
        {
            string[] res = new string[9];
            string orderstatus = string.Empty, erp_corp = string.Empty, erp_warehouseid = string.Empty, custCode = string.Empty, ordersum = string.Empty;
            string erp_corp_first = string.Empty, erp_warehouseid_first = string.Empty, custCode_first = string.Empty, billtype_first = string.Empty, isbased_first = string.Empty, billname = string.Empty, vcustvendorname = string.Empty;
            string orderType_first = string.Empty; string isonereceipt = string.Empty; string packnum = string.Empty;
            string vendtype = orderType == WmsTools.OrderStatus.ClsStatus.ReceiptOrderType.Po_Order ? "供应商" : "客户";
            orderCodes = orderCodes + "," + orderCode;
            List<string> sqllist = new List<string>();
            if (orderCodes != string.Empty && orderCodes != orderCode)
            {
            }
            // Positions 0–9 match CheckPurcode's header query; column 10 is isOneReceipt, which
            // defaults to 'N'.
            string sql = "select erp_corp,orderstatus,custCode,(select cast(sum(ordernum-isnull(storenum,0)) as float) from PO_ORDER_B Where ordercode = a.ordercode) ordersum,erp_warehouseid,ordertype,(select sum(cast( (round((ordernum-isnull(storenum,0))/dbo.getpackage(invcode),2)) as float)) AS orderpack from PO_ORDER_B Where ordercode = a.ordercode) packnum,billtype,(select isnull(isbased,'N') FROM bd_billtype_b where billtype=a.ordertype and billid=a.billtype) as isbased,dbo.GetbillName(billtype,ordertype) as billname,(select isnull(isOneReceipt,'N') FROM bd_billtype_b where billtype=a.ordertype and billid=a.billtype) as isonereceipt from PO_ORDER_H a Where a.warehouseCode = '" + EscapeSql(warehouseCode) + "' and a.orderCode = '" + EscapeSql(orderCode) + "'";
            string[,] dt = api._QueryData(sql,DBNo);
            if (dt[0, 0] == "0")
            {
                // Here billtype_first holds this order's own bill type; it is not read from a
                // first order.
                erp_corp = dt[1, 0]; orderstatus = dt[1, 1]; custCode = dt[1, 2]; ordersum = dt[1, 3]; erp_warehouseid = dt[1, 4]; orderType = dt[1, 5]; packnum = dt[1, 6]; billtype_first = dt[1, 7];
                if (billtype_first != "8")
                {
                    res[0] = "1";
                    res[1] = "单据类型为【" + dt[1, 9] + "】，请到对应的功能模块进行收货";
                    return res;
                }
                isbased_first = dt[1, 8];
                // When column 10 is "Y", any order status other than "1" is rejected. Status "4"
                // is rejected for every order by the next check.
                if (dt[1, 10] == "Y" && orderstatus != "1")
                {
                    res[0] = "1";
                    res[1] = "该单据已收货完成,请检查";
                    return res;
                }
                if (orderstatus == "4")
                {
                    res[0] = "1";
                    res[1] = "单据未确认或已收货,请检查";
                    return res;
                }
                res[0] = "0";
                res[1] = ordersum;
                res[2] = packnum;
                res[3] = erp_corp;
                res[4] = erp_warehouseid;
                res[5] = custCode;
                res[6] = dt[1, 5];
                res[7] = dt[1, 8];
                res[8] = billtype_first;
                Dictionary<string, object> dic = api.GetSm_StrategyInfoNew(warehouseCode, erp_corp,DBNo);
                sql = "select mergecode from wh_mergebill Where ordercode = '" + orderCode + "'";
                // The merge lookup result maps the same way as in CheckPurcode: "0" gives "A", "1"
                // passes, and "-1" becomes "1".
                string[] iserr = GetMergecodeByOrdercode(warehouseCode, orderCode, DBNo);
                if (iserr[0] == "0")
                {
                    res[0] = "A";
                    res[1] = iserr[1];
                    res[3] = erp_corp;
                    res[4] = erp_warehouseid;
                    res[5] = custCode;
                    res[6] = dt[1, 5];
                    res[7] = dt[1, 8];
                    res[8] = billtype_first;
                    return res;
                }
                else if (iserr[0] == "1")
                {
                    res[0] = "0";
                }
                else if (iserr[0] == "-1")
                {
                    res[0] = "1";
                    res[1] = "校检合单信息出错,请重试";
                }
            }
            else if (dt[0, 0] == "1")
            {
                res[0] = "1";
                res[1] = "单据未找到,请检查";
            }
            else if (dt[0, 0] == "-1")
            {
                res[0] = "1";
                res[1] = "单据信息校检失败,请重试";
            }
            return res;
        }

        /// <summary>
        /// Checks that every line of an order has at least its minimum sample quantity recorded.
        /// The check is skipped ("0") when warehouse strategy "027" is "0" or the customer's sample
        /// flag is "0". It returns "S" when a line falls short, "1" when the flag is missing or its
        /// lookup fails, or the status passed through from QueryDataList.
        /// </summary>
        public string[] CheckSamplingQty(string warehouseCode, string orderCode, string customerCode, string customerType, string DBNo)
        {
            string[] res = new string[2];
            Dictionary<string, object> dic = api.GetSm_StrategyInfo(warehouseCode,DBNo);
            string issamplestrategy = pf.GetDictionaryValue(dic, "027");
            string isSample = string.Empty;
            if (issamplestrategy == "0")
            {
                res[0] = "0";
                return res;
            }
            else
            {
                // Reads the customer's sample flag for this warehouse. No row gives "1", with
                // customerType prefixed to the message.
                string sql = "select issample from bd_customer_property Where warehousecode='" + warehouseCode + "' and custcode ='" + customerCode + "'";
                string[,] iserr = api._QueryData(sql,DBNo);
                if (iserr[0, 0] == "0")
                {
                    isSample = iserr[1, 0];
                    if (isSample == "0")
                    {
                        res[0] = "0";
                        return res;
                    }
                    else
                    {
                        // Per line, the minimum comes from the item property: issample '1' gives
                        // ordernum × samplenum / 100 to two decimals, '2' gives samplenum as a
                        // fixed count, and '0' or no property row gives 0. The sampled amount is
                        // the WH_SAMPLE total for the order and item. Example: ordernum 200,
                        // property samplenum 5 with issample '1' gives a minimum of 10.00, so 8
                        // recorded returns "S".
                        sql = " select b.invcode,isnull(b.ordernum,0) ordernum,isnull((select issample from bd_inventory_property where invcode = b.invcode and warehousecode =a.warehousecode),0) issample, isnull((select sum(samplenum) from wh_sample where warehousecode = a.warehousecode and ordercode = a.ordercode and invcode = b.invcode),0) samplenum, isnull((select case when issample = '0' then '0' when issample = '1' then cast(b.ordernum * samplenum / 100 as decimal(15,2))  when issample = '2' then samplenum end samplenum from bd_inventory_property where warehousecode =a.warehousecode and invcode=b.invcode),0) minsamplenum   from PO_ORDER_H a, PO_ORDER_B b  Where a.ordercode = b.ordercode and a.warehousecode = '" + warehouseCode + "' and a.ordercode = '" + orderCode + "'";
                        List<Dictionary<string, object>> list = api.QueryDataList(sql,DBNo);
                        // QueryDataList puts a status entry at index 0. A count of 1 means no data
                        // rows or an error, and its errNO and errMsg are returned as they are.
                        if (list.Count == 1) { res[0] = pf.GetDictionaryValue(list[0], "errNO"); res[1] = pf.GetDictionaryValue(list[0], "errMsg"); return res; }
                        for (int i = 1; i < list.Count; i++)
                        {
                            Dictionary<string, object> row = list[i];
                            string invcode = pf.GetDictionaryValue(row, "invcode");
                            // decimal.Parse throws on non-numeric text, and nothing in this method
                            // catches it.
                            decimal ordernum = decimal.Parse(pf.GetDictionaryValue(row, "ordernum",0));
                            decimal samplenum = decimal.Parse(pf.GetDictionaryValue(row, "samplenum",0));
                            decimal minsamplenum = decimal.Parse(pf.GetDictionaryValue(row, "minsamplenum",0));
                            // The first short line ends the check. If every line meets its
                            // minimum, control reaches the final "0".
                            if (samplenum < minsamplenum)
                            {
                                res[0] = "S";
                                res[1] = "单据中存在不符合最低抽样数量的单品,请先抽样";
                                return res;
                            }
                        }
                    }
                }
                else if (iserr[0, 0] == "1")
                {
                    res[0] = "1";
                    res[1] = customerType + "未维护抽样标志,请检查";
                    return res;
                }
                else if (iserr[0, 0] == "-1")
                {
                    res[0] = "1";
                    res[1] = customerType + "校检抽样标志出错,请重试";
                    return res;
                }
            }
            res[0] = "0";
            return res;
        }

        /// <summary>
        /// Returns the raw query array: for each order in the merge group and warehouse, the
        /// remaining quantity and remaining packs, with the status in row 0.
        /// </summary>
        public string[,] LoadMergecode(string warehouseCode, string mergecode, string DBNo)
        {
            string sql = "select distinct a.ordercode,cast(sum(ordernum-isnull(storenum,0)) as float) ordernum,(select sum(cast( (round((ordernum-isnull(storenum,0))/dbo.getpackage(invcode),2)) as float))) AS orderpack from WH_MERGEBILL a ,PO_ORDER_B b Where a.ordercode = b.ordercode and a.warehousecode = '" + warehouseCode + "' and mergecode = '" + mergecode + "'"+ " group by a.ordercode ";
            string[,] dt = api._QueryData(sql,DBNo);
            return dt;
        }

        /// <summary>
        /// Registers one or more comma-separated order codes for receiving. Result: [0] status, [1]
        /// the original orderCode text, [2] strategy "073" value ("0" when empty), [3] the bill
        /// type's autoloadnum flag ('N' when null).
        /// </summary>
        public string[] AddMergecode(string warehouseCode, string orderCode, string orderType,string mergeCode, string operatorcode, string DBNo)
        {
            string[] res = new string[4];
            string sql = string.Empty;

            // The daily stock check and CheckZZCX run before any write, and any non-"0" result
            // from them is returned unchanged.
            string[] isStockEveryDay = api.CheckStockEveryDay(warehouseCode, operatorcode, DBNo);
            if (isStockEveryDay[0] != "0")
            {
                return isStockEveryDay;
            }

            if (pf.GetRealLength(mergeCode) == 0)
            {
            }
            string[] ckzzcx = api.CheckZZCX(orderCode, warehouseCode, operatorcode, DBNo);
            if (ckzzcx[0] != "0")
            { return ckzzcx; }
            // mergeCode takes the raw orderCode text before it is quoted below, so res[1] and the
            // bill-type lookup use that text.
            mergeCode = orderCode;
            // Turns the code list into an IN list: A1,B2 becomes 'A1','B2'. Quotes are doubled
            // first, so a quote inside a code stays literal.
            orderCode = "'" + orderCode.Replace("'", "''").Replace(",", "','") + "'";
            List<string> local_sqllist = new List<string>();
            // Each order gets its own row whose mergecode equals its ordercode. Orders already in
            // WH_MERGEBILL are skipped, so repeating the call adds nothing, and codes missing from
            // PO_ORDER_H add no row.
            sql = " insert into WH_MERGEBILL(mergecode,ordercode,warehousecode,ordertype,operatorcode) "
                + " select ordercode,ordercode,'" + warehouseCode + "','"+EscapeSql(orderType)+"','"+operatorcode+"' from PO_ORDER_H a where ordercode in ("+orderCode+") " 
                + " and not exists (select ordercode from WH_MERGEBILL where ordercode = a.ordercode)";
            local_sqllist.Add(sql);
            // Only orders in status '3' move to '1'; orders in other statuses are left as they
            // are.
            sql = "update po_order_h set orderstatus='1' where ordercode in (" + orderCode + ") "
                + " and  orderstatus='3'";
            local_sqllist.Add(sql);
            // Both statements go to ExecSQLS in one array. On "-1" the logged SQL is the last
            // statement built, which is the update.
            string[] dt = api.ExecSQLS(local_sqllist.ToArray(),DBNo);
            if (dt[0] == "0")
            {
                res[0] = "0";res[1] = mergeCode;
            }
            else if (dt[0] == "-1")
            {
                res[0] = "-1";res[1] = "生成合单信息失败,请重试";
                api.InLog("生成合单信息失败", dt[1] + " sql语句:" + sql, operatorcode, DBNo);
                return res;
            }
            string[] dt_strategy = api.GetSm_StrategyInfoNew_Only(warehouseCode, "073",DBNo, "zh_cn");
            // Only a "-1" status stops here; otherwise [1] of the strategy lookup is used, with
            // empty turned into "0".
            if (dt_strategy[0] == "-1") { res[0] = "-1"; res[1] = "获取收货策略失败,请重试"; api.InLog("获取收货策略073失败", dt_strategy[1], operatorcode, DBNo); return res; }
            res[2] = dt_strategy[1] == string.Empty ? "0" : dt_strategy[1];
            // The bill id comes from the header whose code equals mergeCode. No matching row gives
            // "1" ("bill type does not exist").
            sql = "select isnull(autoloadnum,'N') from bd_billtype_b where billtype='"+ EscapeSql(orderType) + "' and billid = (select billtype from po_order_h where ordercode = '" + EscapeSql(mergeCode) + "')";
            string[,] dt_autoloadnum = api._QueryData(sql, DBNo);
            if (dt_autoloadnum[0,0] == "0")
            {
                res[3] = dt_autoloadnum[1, 0];
            }
            else if (dt_autoloadnum[0,0] == "1")
            {
                res[0] = "1";
                res[1] = "单据类型不存在,请检查";
                return res;
            }
            else if (dt_autoloadnum[0, 0] == "-1")
            {
                res[0] = "-1";
                res[1] = "获取单据自动加载数量失败,请重试";
                api.InLog("获取单据自动加载数量失败",dt_autoloadnum[0, 1], operatorcode,DBNo);
                return res;
            }
            return res;
        }

        /// <summary>
        /// Checks whether the quantity already held in the final tables (backup plus live) for an
        /// item and production date covers number. It returns [0]="0" when covered, "A" when not,
        /// "1" when no rows come back, and "-1" with the error text.
        /// </summary>
        public string[] CheckDelHistory(string warehouseCode, string invCode, string produceDate, decimal number, string customerCode, string DBNo)
        {
            string[] res = new string[2];
            // Each branch aggregates without GROUP BY and wraps the sum in isnull, so each gives
            // one row even with no matches. UNION ALL keeps both rows even when the totals are
            // equal. Both are added, so their order does not matter.
            string sql = string.Format("select isnull(sum(num),0) from po_final_h_backup a,po_final_b_backup b where a.billcode=b.billcode " +
                " and a.warehousecode='{0}' " +
                " and b.invcode = '{1}' and b.producedate = '{2}' " +
                " union all " +
                " select isnull(sum(num),0) from po_final_h a,po_final_b b where a.billcode=b.billcode " +
                " and a.warehousecode='{0}' " +
                " and b.invcode = '{1}' and b.producedate = '{2}'", warehouseCode, invCode, produceDate);
            string[,] dt = api._QueryData(sql,DBNo);
            if (dt[0, 0] == "0")
            {
                decimal backupqty = decimal.Parse(dt[1, 0]);
                decimal qty = decimal.Parse(dt[2, 0]);
                // Example: backup 30 plus live 50 makes 80. A number of 100 gives "A", and a
                // number of 80 gives "0".
                if (backupqty + qty >= number)
                {
                    res[0] = "0";
                }
                else
                {
                    res[0] = "A";
                }
            }
            else if (dt[0, 0] == "1")
            {
                res[0] = "1";
            }
            if (dt[0, 0] == "-1")
            {
                res[0] = "-1";res[1] = dt[0, 1];
            }
            return res;
        }

        /// <summary>
        /// Checks whether a pallet may take a new receipt record. Active records are those with
        /// status 0 or 1. It first rejects pallets that hold another receiptType, then applies the
        /// rule chosen by strategy. It returns "0" to pass, "1" with a reason, or "-1" on error or
        /// exception.
        /// </summary>
        public string[] CheckPalletReceipt(string warehouseCode, string palletCode, string invCode, string produceDate, string expiryDate, string produceNum, string receiptType, string ordertype, string DBNo)
        {
            string[] res = new string[2];
            try
            {
                // Finds active records on this pallet with a receiptType different from the one
                // being added.
                string sql = string.Format("select id from wh_receipt where warehouseCode = '{0}' and palletCode = '{1}' and status in ('0','1') and receiptType != '{2}'", warehouseCode, palletCode, receiptType);
                string[,] dt = api._QueryData(sql,DBNo);
                if (dt[0, 0] == "0")
                {
                    // The method does not return here. Unless a later step returns or assigns its
                    // own result, this "1" is what it ends with.
                    res[0] = "1";
                    res[1] = "该托盘中存在其他组盘模式(整货/零货),请更换托盘";
                }
                else if (dt[0, 0] == "1") { res[0] = "0"; }
                if (dt[0, 0] == "-1")
                {
                    res[0] = "-1"; res[1] = dt[1, 0];
                }
                string configType = string.Empty;
                // The strategy key depends on ordertype and receiptType: D/0 uses 076, D/1 uses
                // 075, C/0 uses 077, and C/1 uses 078.
                if (ordertype == "D")
                {
                    if (receiptType == "0")
                    {
                        configType = "076";
                    }
                    else if (receiptType == "1")
                    {
                        configType = "075";
                    }
                }
                else if (ordertype == "C")
                {
                    if (receiptType == "0")
                    {
                        configType = "077";
                    }
                    else if (receiptType == "1")
                    {
                        configType = "078";
                    }
                }

                string ckType = string.Empty;
                string[] isStockEveryDay = api.GetSm_StrategyInfoNew_Only(warehouseCode, configType, DBNo, "zh_cn");
                // "-1" passes the lookup's error text through, and "1" means the strategy is not
                // configured.
                if (isStockEveryDay[0] == "-1")
                {
                    res[0] = "-1";
                    res[1] = isStockEveryDay[1];
                    return res;
                }
                else if (isStockEveryDay[0] == "1")
                {
                    res[0] = "1";
                    res[1] = "未配置系统策略"+ configType + "请联系管理员";
                    return res;
                }
                ckType = isStockEveryDay[1];
                // Value "0" requires that the pallet have no active record at all, of any item.
                if (ckType == "0")
                {
                    sql = string.Format("select id from wh_receipt where warehouseCode = '{0}' and palletCode = '{1}' and status in ('0','1')", warehouseCode, palletCode, receiptType);
                    dt = api._QueryData(sql,DBNo);
                    if (dt[0, 0] == "0")
                    {
                        res[0] = "1";
                        res[1] = "该托盘中存在组盘记录,请更换托盘";
                        return res;
                    }
                    else if (dt[0, 0] == "-1")
                    {
                        res[0] = "-1"; res[1] = dt[1, 0];
                        return res;
                    }
                }
                else if (ckType == "1")
                {
                    // Value "1" requires that every active record on the pallet be the same
                    // invCode. The loop starts at 1 to skip the status row.
                    sql = string.Format("select distinct invcode from wh_receipt where warehouseCode = '{0}' and palletCode = '{1}' and status in ('0','1')", warehouseCode, palletCode);
                    dt = api._QueryData(sql,DBNo);
                    if (dt[0, 0] == "0")
                    {
                        bool has = false;
                        for (int i = 1; i < dt.GetLongLength(0); i++)
                        {
                            if (dt[i, 0] != invCode) { has = true; break; }
                        }
                        if (has)
                        {
                            res[0] = "1";
                            res[1] = "该托盘中已存在其他产品,请更换托盘";
                            return res;
                        }
                    }
                    else if (dt[0, 0] == "-1")
                    {
                        res[0] = "-1"; res[1] = dt[1, 0];
                        return res;
                    }
                }
                else if (ckType == "2")
                {
                    // Value "2" requires that active records for this item match produceDate,
                    // expiryDate and produceNum as exact strings. Value "3" adds no check.
                    sql = string.Format("select distinct producedate,expirydate,producenum from wh_receipt where warehouseCode = '{0}' and palletCode = '{1}' and invcode='{2}' and status in ('0','1')", warehouseCode, palletCode,invCode);
                    dt = api._QueryData(sql,DBNo);
                    if (dt[0, 0] == "0")
                    {
                        bool has = false;
                        for (int i = 1; i < dt.GetLongLength(0); i++)
                        {
                            if (produceDate != dt[i, 0] || expiryDate != dt[i, 1] || produceNum!=dt[i,2]) { has = true; break; }
                        }
                        if (has)
                        {
                            res[0] = "1";
                            res[1] = "该托盘中已存在该产品的其他批次或效期,请更换托盘";
                            return res;
                        }
                    }
                    else if (dt[0, 0] == "-1")
                    {
                        res[0] = "-1"; res[1] = dt[1, 0];
                        return res;
                    }
                }
                else if (ckType == "3") { }

            }
            catch (Exception ex)
            {
                // Any exception in the checks becomes "-1" with a fixed message, and the stack
                // location and message are logged.
                res[0] = "-1";
                res[1] = "检测托盘信息失败";
                ht.InLog("检测托盘信息失败,抛出异常", ht.getErrorRowNow(ex.StackTrace, FileName) + "\r\n 错误信息:" + ex.Message,"",DBNo);
            }
            return res;
        }

        /// <summary>
        /// Records one sampling result for an order line. The row is stamped with the database
        /// server's current date (style 23, yyyy-mm-dd) and time (style 108, hh:mi:ss). The
        /// billtype argument is stored in the ordertype column. The ExecSQLS result is returned
        /// unchanged.
        /// </summary>
        public string[] InsertCheckTask(string warehouseCode, string orderCode, string vcustvendorcode, string billtype, string invcode, string ordernum, string samplenum, string unqualifiednum, string sampleresult, string remark, string operatorCode, string DBNo)
        {
            string[] res = new string[2];
            string[] sqlArr = new string[2];
            sqlArr[0] = "insert into WH_SAMPLE (warehouseCode,orderCode,custcode,ordertype,invcode,ordernum,samplenum,unqualifiednum,sampleresult,sampledate,sampletime,operatorCode,remark) Values (";
            sqlArr[0] += "'" + warehouseCode + "',";
            sqlArr[0] += "'" + orderCode + "',";
            sqlArr[0] += "'" + vcustvendorcode + "',";
            sqlArr[0] += "'" + billtype + "',";
            sqlArr[0] += "'" + invcode + "',";
            sqlArr[0] += "'" + ordernum + "',";
            sqlArr[0] += "'" + samplenum + "',";
            sqlArr[0] += "'" + unqualifiednum + "',";
            sqlArr[0] += "'" + sampleresult + "',";
            sqlArr[0] += "convert(varchar(10),getdate(),23),";
            sqlArr[0] += "convert(varchar(10),getdate(),108),";
            sqlArr[0] += "'" + operatorCode + "',";
            sqlArr[0] += "'" + EscapeSql(remark) + "'";
            sqlArr[0] += ")";
            // The insert text is logged before anything runs.
            api.addLog(sqlArr[0]);
            // Sets samplestatus to 'Y' on the order line for this item, the column GetOrderInvInfo
            // reads. It runs with the insert in the same ExecSQLS call.
            sqlArr[1] = "update PO_ORDER_B set samplestatus = 'Y' Where orderCode = '" + orderCode + "' and invcode = '" + invcode + "'";
            res = api.ExecSQLS(sqlArr, DBNo);
            return res;
        }

        /// <summary>
        /// Loads receiving details for one item across every order in the merge group, optionally
        /// narrowed to one order line by ID. On success [1] holds a JSON array with one row. It
        /// returns "A" when several lines match, "1" when sampling failed, or the query status when
        /// nothing is found.
        /// </summary>
        public string[] GetOrderInvInfo(string warehouseCode, string mergeCode, string invCode, string ID, string DBNo)
        {
            string[] res = new string[2];
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            string sql = string.Empty;
            // receiptnum adds the live and backup receipts for the merge code and this exact order
            // line (orderbid = b.id). overchargenum is a percent of the ordered quantity when
            // isovercharge is '1', a fixed amount when it is '2', and 0 otherwise. Example:
            // ordered 200 with overchargenum 5 gives 10 for '1' and 5 for '2'.
            sql = " select b.invcode,dbo.getinvname(b.invcode) AS invname,c.unitcode,b.invspec,producenum,expirydate,producedate,isreceiptrate,cast(receiptrate as float) as receiptrate ,isbackrate,cast(backrate as float) as backrate,d.qualitydaynum,cast(sum (ordernum) as float) ordernum,"
                + " ((select cast(isnull(sum(num),0) as float) from WH_RECEIPT Where warehousecode = a.warehouseCode and mergecode = '" + mergeCode + "' and invcode = b.invcode  and orderbid=b.id)+"
                + "(select cast(isnull(sum(num),0) as float) from WH_RECEIPT_backup Where warehousecode = a.warehouseCode and mergecode = '" + mergeCode + "' and invcode = b.invcode and orderbid=b.id)) receiptnum,"
                + " case when isovercharge = '0' then 0 when isovercharge = '1' then  cast(isnull(sum(ordernum),0) * overchargenum / 100 as float)  when  isovercharge = '2' then overchargenum else 0 end overchargenum, d.ctrstatus,ispiece,dbo.getunitname(c.unitcode) AS unitname,isnull(minproducedate,'') AS minproducedate,dbo.Getlogiclass(b.invcode) AS logiclass,dbo.GetInvReceipt(b.invcode) AS rerate,samplestatus,isnull(d.isUniqueCode,'N') AS isUniqueCode,isnull(d.invtype,'0') AS InvType,isnull(b.BomCode_B,'') AS BomCode" +
                ",b.id,dbo.GetInvZpNum(b.invcode) zpnum,d.ctrdate,d.IsProducenum_In,d.Isproducenum_Pro,d.Isproducenum_supplier,isnull(b.producenum_in,'') producenum_in,isnull(b.producenum_pro,'') producenum_pro,isnull(b.producenum_supplier,'') producenum_supplier," +
                " dbo.GetDefaultStoragecode(a.ownercode,a.erp_warehouseid,a.warehousecode) as DefaultStorageCode" +
                ",dbo.getpackage(b.invcode) as package" +
                " from PO_ORDER_H a,PO_ORDER_B b,BD_INVENTORYINFO c,BD_INVENTORY_PROPERTY d where a.ordercode = b.ordercode and b.invcode = c.invcode " +
                " and b.invcode = d.invcode and a.warehousecode = d.warehousecode and b.invcode = '" + invCode + "' and a.warehousecode = '" + warehouseCode + "' and a.ordercode in (select ordercode from WH_MERGEBILL Where mergecode = '" + mergeCode + "')";
            // An ID narrows the result to a single order line, with its quotes doubled.
            if (ID != string.Empty)
            {
                sql += " and b.id = '" + ID.Replace("'", "''") + "'";
            }
            // b.id is in the grouping, so each order line comes back as its own row.
            sql += " group by a.warehousecode,b.invcode,c.unitcode,b.invspec,producenum,b.expirydate,b.producedate,receiptrate,d.qualitydaynum,d.overchargenum,d.isovercharge,d.ctrstatus,d.ispiece,d.isreceiptrate,isnull(minproducedate,''),isbackrate,backrate,samplestatus,isnull(d.isUniqueCode,'N'),isnull(d.invtype,'0'),isnull(b.BomCode_B,''),b.id,d.ctrdate,d.IsProducenum_In,d.Isproducenum_Pro,d.Isproducenum_supplier,b.producenum_in,b.producenum_pro,b.producenum_supplier,a.erp_warehouseid,a.ownercode";


            list = api.QueryDataList(sql,DBNo);
                // Index 0 is the status entry, so a count of 1 means nothing was found or the
                // query failed.
                if (list.Count == 1) { res[0] = pf.GetDictionaryValue(list[0], "errNo"); res[1] = pf.GetDictionaryValue(list[0], "errMsg"); return res; }
                // More than one data row asks the user to pick a line, which a later call can do
                // by passing its ID.
                if (list.Count > 2) { res[0] = "A"; res[1] = "商品明细存在多条,请手动选择"; return res; }
                // Dropping the status entry leaves list[0] as the data row and keeps the JSON to
                // data only.
                list.RemoveAt(0);
                // Sample status "X" blocks receiving of this item.
                if (list[0]["samplestatus"].ToString() == "X") { res[0] = "1"; res[1] = "抽样不合格商品,不允许收货"; return res; }
            
            res[0] = "0";
            res[1] = JsonConvert.SerializeObject(list);
            return res;
        }
    }
}
