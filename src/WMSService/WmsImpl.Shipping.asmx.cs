/*
 * Generates replenishment tasks on demand and supports the recheck step for picked orders. It does
 * this by building SQL text and running it through _QueryData, ExecSQL and ExecSQLS against the
 * database chosen by DBNo. Each method returns a string array whose first element is "0" for
 * success, "1" for a handled refusal or partial result, or "-1" for a failure that is also written
 * with InLog; the second element holds a message or a JSON list of ErrorMessage. Create_BHTask
 * narrows a list of item codes through several checks, rewrites pending rows in
 * wh_replenish_incode, then hands off to create_replenish_order.DoHZ and optionally
 * Start_MoveTask. The recheck methods read task or order rows and then reset, close or report
 * them, and text values placed inside quoted SQL literals pass through QuoteSqlText.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.Security;
using NPOI.HSSF.UserModel;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Diagnostics;
using System.Management;
using System.Net.NetworkInformation;
using WMSService.HZ;
using System.Linq;
using Newtonsoft.Json;

namespace WMSService
{
    /// <summary>
    /// PDA服务
    /// </summary>
    public partial class WmsImpl : System.Web.Services.WebService
    {
        /// <summary>
        /// 手工生成补货任务
        /// </summary>
        /// <param name="warehousecode"></param>
        /// <param name="ownercode"></param>
        /// <param name="erp_warehouseid"></param>
        /// <param name="areacode"></param>
        /// <param name="invcode"></param>
        /// <param name="groupcnt"></param>
        /// <param name="ctrtype"></param>
        /// <param name="rate"></param>
        /// <param name="IsStart"></param>
        /// <param name="userID"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        [WebMethod]
        public string[] Create_BHTask(string warehousecode, string ownercode, 
            string erp_warehouseid, string areacode, string invcode, int groupcnt, string ctrtype, 
            decimal rate, string IsStart, string userID,string DBNo)
        {
            // returnstr[0] carries the status code and returnstr[1] carries a plain message or the
            // JSON form of el; every exit path of this method fills both slots.
            string[] returnstr = new string[2];
            string sqlstr = string.Empty;
            string sqlwhere = string.Empty;
            // excuteMes is not changed anywhere here and is passed as the third argument to DoHZ.
            string excuteMes = "1";
            List<string> invcodelist = new List<string>();
            // IsAwe becomes true whenever a check below drops at least one item; it is read only
            // when the mapping query finds no rows, to choose the closing message.
            bool IsAwe = false;//标记是否有不正常的商品
            WMSService.HZ.HzTemplet hzct = new HzTemplet();
            WMSService.HZ.出库.任务汇总.create_picktask_new 补货 = new WMSService.HZ.出库.任务汇总.create_picktask_new();
            // el collects every per-item rejection and every downstream error; a non-empty list at
            // the end turns an otherwise successful run into a "1" partial result.
            List<ErrorMessage> el = new List<ErrorMessage>();
            try
            {
                // Each non-empty filter appends an AND clause used by the stock query below. A
                // null argument is not equal to string.Empty, so it still adds a clause:
                // QuoteSqlText returns null and string concatenation renders it as empty, giving a
                // comparison with ''.
                if (erp_warehouseid != string.Empty)
                {
                    sqlwhere = sqlwhere + " and a.erp_warehouseid='" + QuoteSqlText(erp_warehouseid) + "'";
                }
                if (areacode != string.Empty)
                {
                    sqlwhere = sqlwhere + " and a.areacode='" + QuoteSqlText(areacode) + "'";
                }
                if (invcode != string.Empty)
                {
                    sqlwhere = sqlwhere + " and a.invcode='" + QuoteSqlText(invcode) + "'";
                }
                if (ownercode != string.Empty)
                {
                    sqlwhere = sqlwhere + " and a.ownercode='" + QuoteSqlText(ownercode) + "'";
                }

                //查询有库存商品编码
                sqlstr = "select distinct a.invcode from wh_stock a,bd_storageinfo b where a.storagecode=b.storagecode and a.warehousecode=b.warehousecode and " +
                    " a.freezestatus='0' and b.freezestatus='0' and  num-isnull(a.tasknum,0)>0 " + sqlwhere;
                // Candidates are distinct item codes with unfrozen stock in an unfrozen location
                // where num exceeds tasknum (a null tasknum counts as 0), narrowed by the filters
                // above.
                string[,] str = _QueryData(sqlstr, DBNo);
                // The code reads _QueryData results as [0,0] "0" with data rows from index 1, "1"
                // for no rows, and "-1" for failure with the error text in [0,1]; every query
                // below is read the same way.
                if (str[0, 0] == "0"/*查询成功*/)//有货
                {
                    // Row 0 holds the status, so GetLongLength(0) counts it too; with three items
                    // the length is 4 and the loop reads rows 1 to 3.
                    decimal strcount = (decimal)str.GetLongLength(0);
                    for (int i = 1; i < strcount; i++)
                        invcodelist.Add(str[i, 0]);
                }
                else if (str[0, 0] == "-1")
                {
                    // The caller gets a generic message while the real error text and the SQL go
                    // to the log.
                    el.Add(GetErrorMessage("生成补货任务失败", "获取补货源库存失败"));
                    returnstr[0] = "-1";
                    returnstr[1] = hzct.ToJsonConvert(el);
                    InLog("手工生成补货任务,检测是否有商品主档失败", "错误信息:" + str[0, 1] + "\r\nsql语句：" + sqlstr, userID, DBNo);
                    return returnstr;
                }
                else
                {
                    // No stocked item matches the filters; this is reported as "1", not as an
                    // error.
                    el.Add(GetErrorMessage("没有可用与补货的库存", "没有可用与补货的库存"));
                    returnstr[0] = "1";
                    returnstr[1] = hzct.ToJsonConvert(el);
                    return returnstr;
                }


                //检测是否有库存商品是否已删除
                sqlstr = "select *,dbo.getinvname(a) from dbo.split('" + QuoteSqlText(ArrayToString_R(invcodelist, ",")) + "',',') aa  where not exists (select invcode from bd_inventoryinfo where invcode=aa.a)";
                // The codes are joined with commas and split back into rows by dbo.split (column
                // a). Each code with no bd_inventoryinfo row comes back together with its name
                // from dbo.getinvname.
                str = _QueryData(sqlstr, DBNo);
                // Each returned code is removed from invcodelist and reported, so the later checks
                // and the insert only see items that have a master record; any other result except
                // "-1" leaves the list as it is.
                if (str[0, 0] == "0"/*查询成功*/)//有商品已删除
                {
                    decimal strcount = (decimal)str.GetLongLength(0);
                    IsAwe = true;
                    for (int i = 1; i < strcount; i++)
                    {
                        invcodelist.Remove(str[i, 0]);
                        el.Add(GetErrorMessage("无法生成补货任务", "商品主档不存在；【编码：" + str[i, 0] + "】【名称：" + str[i, 1] + "】"));
                    }
                }
                else if (str[0, 0] == "-1")
                {
                    el.Add(GetErrorMessage("生成补货任务失败", "检测是否有商品主档失败"));
                    returnstr[0] = "-1";
                    returnstr[1] = hzct.ToJsonConvert(el);
                    InLog("手工生成补货任务,检测是否有商品主档失败", "错误信息:" + str[0, 1] + "\r\nsql语句：" + sqlstr, userID, DBNo); return returnstr;
                }
                // If every candidate was dropped, the gathered rejections are returned as "1" and
                // wh_replenish_incode is never touched.
                if (invcodelist.Count <= 0)
                {
                    returnstr[0] = "1";
                    returnstr[1] = hzct.ToJsonConvert(el);
                    return returnstr;
                }

                //检测是否有库存商品未配置物流属性
                sqlstr = "select *,dbo.getinvname(a) from dbo.split('" + QuoteSqlText(ArrayToString_R(invcodelist, ",")) + "',',') aa  where not exists (select invcode from bd_inventory_property where invcode=aa.a and warehousecode='" + QuoteSqlText(warehousecode) + "')";
                // Same split technique, but here the item needs a bd_inventory_property row for
                // this warehousecode; warehousecode is applied unconditionally, unlike the
                // optional filters.
                str = _QueryData(sqlstr, DBNo);
                if (str[0, 0] == "0"/*查询成功*/)//有商品未维护物流属性
                {
                    decimal strcount = (decimal)str.GetLongLength(0);
                    IsAwe = true;
                    for (int i = 1; i < strcount; i++)
                    {
                        invcodelist.Remove(str[i, 0]);
                        el.Add(GetErrorMessage("无法生成补货任务", "未维护物流属性；【编码：" + str[i, 0] + "】【名称：" + str[i, 1] + "】"));
                    }
                }
                else if (str[0, 0] == "-1")
                {
                    el.Add(GetErrorMessage("生成补货任务失败", "检测是否有商品未维护物流属性失败"));
                    returnstr[0] = "-1";
                    returnstr[1] = hzct.ToJsonConvert(el);
                    InLog("手工生成补货任务,检测是否有商品未维护物流属性失败", "错误信息:" + str[0, 1] + "\r\nsql语句：" + sqlstr, userID, DBNo);
                    return returnstr;
                }

                // Checked again because the property check can empty the list just as the
                // master-record check can.
                if (invcodelist.Count <= 0)
                {
                    returnstr[0] = "1";
                    returnstr[1] = hzct.ToJsonConvert(el);
                    return returnstr;
                }


                //检测是否有库存商品存在补货任务
                sqlstr = "select distinct invcode,dbo.getinvname(invcode),dbo.GetErpWarehouseIDName_new(n_erp_warehouseid,warehousecode,n_erp_corp) from wh_task_movegoods where  invcode in ('" + QuoteSqlText(ArrayToString_R(invcodelist, ",")).Replace(",", "','") + "') and  status not in ('3','X') ";
                // Open tasks are wh_task_movegoods rows whose status is neither '3' nor 'X'. The
                // IN list quotes the comma-joined codes first and then replaces each comma with
                // ','. Codes A and B give A','B, which the surrounding quotes turn into 'A','B'.
                // The filters below use this table's own column names.
                if (erp_warehouseid != string.Empty)
                {
                    sqlstr = sqlstr + " and n_erp_warehouseid='" + QuoteSqlText(erp_warehouseid) + "'";
                }
                if (ownercode != string.Empty)
                {
                    sqlstr = sqlstr + " and ownercode='" + QuoteSqlText(ownercode) + "'";
                }
                if (areacode != string.Empty)
                {
                    sqlstr = sqlstr + " and nareacode='" + QuoteSqlText(areacode) + "'";
                }
                str = _QueryData(sqlstr, DBNo);
                if (str[0, 0] == "0"/*查询成功*/)//有商品存在未完成任务
                {
                    decimal strcount = (decimal)str.GetLongLength(0);
                    IsAwe = true;
                    for (int i = 1; i < str.GetLongLength(0); i++)
                    {
                        // A code can come back in several rows, one per ERP warehouse name; Remove
                        // finds nothing on the repeated rows, but each row still adds its own
                        // message.
                        invcodelist.Remove(str[i, 0]);
                        el.Add(GetErrorMessage("无法生成补货任务", "存在未完成的移库或补货任务；【编码：" + str[i, 0] + "】【名称：" + str[i, 1] + "】【ERP库区：" + str[i, 2] + "】"));
                    }
                }
                else if (str[0, 0] == "-1")
                {
                    el.Add(GetErrorMessage("生成补货任务失败", "检测是否有商品存在未完成的移库或补货任务失败"));
                    returnstr[0] = "-1";
                    returnstr[1] = hzct.ToJsonConvert(el);
                    InLog("手工生成补货任务,检测是否有商品存在未完成的移库或补货任务失败", "错误信息:" + str[0, 1] + "\r\nsql语句：" + sqlstr, userID, DBNo);
                    return returnstr;
                }

                if (invcodelist.Count <= 0)
                {
                    returnstr[0] = "1";
                    returnstr[1] = hzct.ToJsonConvert(el);
                    return returnstr;
                }




                //检测是否有库存商品存在入库未完成的任务
                sqlstr = "select distinct invcode,dbo.getinvname(invcode),dbo.GetErpWarehouseIDName_new(erp_warehouseid,warehousecode,ownercode) from wh_instock where invcode in ('" + QuoteSqlText(ArrayToString_R(invcodelist, ",")).Replace(",", "','") + "') and  status='0' ";
                // Pending inbound rows are wh_instock rows with status '0'. The area filter works
                // through bd_storageinfo and matches storagecode values that belong to the area.
                if (erp_warehouseid != string.Empty)
                {
                    sqlstr = sqlstr + " and erp_warehouseid='" + QuoteSqlText(erp_warehouseid) + "'";
                }
                if (ownercode != string.Empty)
                {
                    sqlstr = sqlstr + " and ownercode='" + QuoteSqlText(ownercode) + "'";
                }
                if (areacode != string.Empty)
                {
                    sqlstr = sqlstr + " and storagecode  in (select storagecode from bd_storageinfo where areacode ='" + QuoteSqlText(areacode) + "')";
                }
                str = _QueryData(sqlstr, DBNo);
                if (str[0, 0] == "0"/*查询成功*/)//有商品存在未完成上架任务
                {
                    decimal strcount = (decimal)str.GetLongLength(0);
                    IsAwe = true;
                    for (int i = 1; i < strcount; i++)
                    {
                        invcodelist.Remove(str[i, 0]);
                        el.Add(GetErrorMessage("无法生成补货任务", "存在未完成上架任务；【编码：" + str[i, 0] + "】【名称：" + str[i, 1] + "】【ERP库区：" + str[i, 2] + "】"));
                    }
                }
                else if (str[0, 0] == "-1")
                {
                    el.Add(GetErrorMessage("生成补货任务失败", "检测是否有商品存在未完成的上架任务失败"));
                    returnstr[0] = "-1";
                    returnstr[1] = hzct.ToJsonConvert(el);
                    InLog("手工生成补货任务,检测是否有商品存在未完成的上架任务失败", "错误信息:" + str[0, 1] + "\r\nsql语句：" + sqlstr, userID, DBNo);
                    return returnstr;
                }

                //迁移编码
                List<string> InCodelists = new List<string>();
                // Each distinct erp_corp, erp_warehouseid and areacode row mapped to the warehouse
                // becomes one insert below; the ownercode filter is matched against erp_corp, and
                // the ORDER BY fixes the order of the inserts in the batch.
                sqlstr = "select distinct erp_corp,erp_warehouseid,areacode from  bd_erpstoretoarea where warehousecode='" + QuoteSqlText(warehousecode) + "'";
                if (erp_warehouseid != string.Empty)
                {
                    sqlstr = sqlstr + " and erp_warehouseid='" + QuoteSqlText(erp_warehouseid) + "'";
                }
                if (ownercode != string.Empty)
                {
                    sqlstr = sqlstr + " and erp_corp='" + QuoteSqlText(ownercode) + "'";
                }
                if (areacode != string.Empty)
                {
                    sqlstr = sqlstr + " and areacode='" + QuoteSqlText(areacode) + "'";
                }

                sqlstr = sqlstr + " order by erp_corp,erp_warehouseid";
                str = _QueryData(sqlstr, DBNo);
                if (str[0, 0] == "0"/*查询成功*/)
                {
                    // strexcel accumulates every statement of the batch so a failed run logs the
                    // whole batch.
                    string strexcel = string.Empty;//错误日志使用

                    string ownerstr_h = string.Empty;
                    string erp_warehouseid_h = string.Empty;
                    string areacode_h = string.Empty;


                    // Pending rows (status '0') matching the same filters are deleted first, and
                    // this delete is the first statement in the batch, so rows left from an
                    // earlier run are replaced by the inserts that follow rather than kept
                    // alongside them.
                    sqlstr = @" delete from wh_replenish_incode where   warehouseCode='" + QuoteSqlText(warehousecode) + "' and status='0' ";
                    if (ownercode != string.Empty)
                    {
                        sqlstr = sqlstr + " and ownerCode='" + QuoteSqlText(ownercode) + "'";
                    }
                    if (erp_warehouseid != string.Empty)
                    {
                        sqlstr = sqlstr + " and erp_warehouseid='" + QuoteSqlText(erp_warehouseid) + "'";
                    }
                    if (areacode != string.Empty)
                    {
                        sqlstr = sqlstr + " and areacode='" + QuoteSqlText(areacode) + "'";
                    }
                    if (invcode != string.Empty)
                    {
                        sqlstr = sqlstr + " and  invcode='" + QuoteSqlText(invcode) + "'";
                    }

                    InCodelists.Add(sqlstr);
                    strexcel = strexcel + sqlstr + "\r\n";
                    // One insert per mapping row; row 0 is the status row, so the loop starts at
                    // 1.
                    for (int i = 1; i < str.GetLongLength(0); i++)
                    {
                        ownerstr_h = str[i, 0];
                        erp_warehouseid_h = str[i, 1];
                        areacode_h = str[i, 2];
                        // Picks bd_inventory_property rows whose item is still in invcodelist and
                        // has unfrozen stock at an unfrozen location with replenishstatus '1'. A
                        // row qualifies when minnum exceeds the available quantity divided by
                        // dbo.getpackage, where the available quantity is num minus tasknum summed
                        // over unfrozen replenishstatus '2' locations of this owner, ERP warehouse
                        // and area. With 240 available and getpackage 60 the ratio is 4, so minnum
                        // 5 inserts a row and minnum 4 does not. isnull turns a missing sum into
                        // 0, and rate is stored only when ctrstatus is 'Y', otherwise 0.
                        sqlstr = " insert into wh_replenish_incode(warehouseCode,ownerCode,invCode,producenum,storagecode,hztime,status,bproducedate,eproducedate,rate,ctrtype,producenum_in,producenum_Pro,producenum_supplier,leftnum,erp_warehouseid,areacode) " +
                            " select a.warehousecode,'" + QuoteSqlText(ownerstr_h) + "',a.invcode,'','',dbo.getdatetime('datetime'),'0','','',case when a.ctrstatus='Y' then " + rate + " else 0 end ,'" + QuoteSqlText(ctrtype) + "','','','',0,'" + QuoteSqlText(erp_warehouseid_h) + "','" + QuoteSqlText(areacode_h) + "' from bd_inventory_property a" +
                            " left join " +
                            " (select a.warehousecode,a.ownercode,a.erp_warehouseid,a.areacode,a.invcode,sum(num-tasknum) num from wh_stock a,bd_storageinfo b where a.storagecode=b.storagecode" +
                            " and a.warehousecode=b.warehousecode and a.freezestatus='0' and b.freezestatus='0'   and b.replenishstatus='2'" +
                            " and a.ownercode='" + QuoteSqlText(ownerstr_h) + "' and a.erp_warehouseid='" + QuoteSqlText(erp_warehouseid_h) + "' and a.areacode='" + QuoteSqlText(areacode_h) + "' group by a.invcode,a.warehousecode,a.ownercode,a.erp_warehouseid,a.areacode) b on a.warehousecode=b.warehousecode and a.invcode=b.invcode where a.invcode in" +
                            " (select distinct a.invcode from wh_stock a,bd_storageinfo b  where a.storagecode=b.storagecode and a.warehousecode=b.warehousecode and b.replenishstatus='1'" +
                            " and a.freezestatus='0' and b.freezestatus='0' and invcode in( '" + QuoteSqlText(ArrayToString_R(invcodelist, ",")).Replace(",", "','") + "')) " +
                            " and a.minnum>isnull(b.num,0)/dbo.getpackage(b.invcode) ";
                        InCodelists.Add(sqlstr);
                        strexcel = strexcel + sqlstr + "\r\n";
                    }


                    // The delete and all inserts go in a single ExecSQLS call, and task creation
                    // runs only if that call reports "0".
                    string[] rs = ExecSQLS(InCodelists.ToArray(), DBNo);
                    if (rs[0] == "0")
                    {
                        bool IsGC = true;
                        bool IsAutoStart = true;

                        //迁移过后 生成任务
                        WMSService.HZ.订单补货.create_replenish_order bh = new WMSService.HZ.订单补货.create_replenish_order();
                        // Task creation is handed to DoHZ after the rows are written. An "X"
                        // result carries a JSON list of ErrorMessage that is merged into el as is
                        // and still allows the automatic start. Any other non-"0" result is
                        // wrapped with its text and blocks the start.
                        string[] ResultStr = bh.DoHZ(warehousecode, ownercode, excuteMes, userID, DBNo, "zh_cn");
                        if (ResultStr[0] == "X")
                        {
                            List<ErrorMessage> List = JsonConvert.DeserializeObject<List<ErrorMessage>>(ResultStr[1]);
                            foreach (ErrorMessage E in List)
                            {
                                el.Add(E);
                            }
                        }
                        else if (ResultStr[0] != "0")
                        {
                            el.Add(GetErrorMessage("生成补货任务失败", ResultStr[1]));
                            IsGC = false;
                        }
                        // Start_MoveTask runs only when the caller passed IsStart "Y" and DoHZ did
                        // not fail; groupcnt is passed through to it.
                        if (IsGC && IsStart == "Y")
                        {
                            string[] Startrs = Start_MoveTask(warehousecode, "", userID, groupcnt, "0", "1", DBNo, "zh_cn");
                            if (Startrs[0] != "0")
                            {
                                el.Add(GetErrorMessage("自动启动补货任务失败请尝试手动启动", Startrs[1]));
                                IsAutoStart = false;
                            }
                        }
                        // IsAutoStart is false only when a requested start failed; in that case el
                        // already explains the failure and is returned as "1" without the
                        // partial-success note. Otherwise any collected message, including
                        // rejections from the checks, makes the result "1" with the note appended.
                        // Only an empty el yields "0".
                        if (IsAutoStart)
                        {
                            if (el.Count > 0)
                            {
                                el.Add(GetErrorMessage("部分补货任务生成成功", "以上错误信息中包含的商品未生成补货任务"));
                                returnstr[0] = "1";
                                returnstr[1] = hzct.ToJsonConvert(el);
                            }
                            else
                            {
                                returnstr[0] = "0";
                                returnstr[1] = "操作成功";
                            }
                        }
                        else
                        {
                            returnstr[0] = "1";
                            returnstr[1] = hzct.ToJsonConvert(el);
                        }

                    }
                    else
                    {
                        // The batch failed, so DoHZ was never called; the log holds the error from
                        // ExecSQLS and every statement of the batch.
                        el.Add(GetErrorMessage("生成补货任务失败", ""));
                        returnstr[0] = "-1";
                        returnstr[1] = hzct.ToJsonConvert(el);
                        InLog("生成补货任务失败", "错误信息:" + rs[1] + "\r\nsql语句:" + strexcel, userID, DBNo);
                    }



                }
                else if (str[0, 0] == "1")
                {
                    // No mapping row exists for the filters; the message depends on whether
                    // earlier checks dropped any items.
                    if (IsAwe)
                    {
                        el.Add(GetErrorMessage("部分货品未能生成补货任务", "除以上异常商品外，没有需要补货的商品"));
                        returnstr[0] = "1";
                        returnstr[1] = hzct.ToJsonConvert(el);
                    }
                    else
                    {
                        el.Add(GetErrorMessage("没有需要补货商品", "没有需要补货商品"));
                        returnstr[0] = "1";
                        returnstr[1] = hzct.ToJsonConvert(el);
                    }
                    return returnstr;
                }
                else
                {
                    // The mapping query itself failed; its error text and SQL are logged.
                    el.Add(GetErrorMessage("生成补货任务失败", "获取需要补货的商品失败"));
                    returnstr[0] = "-1";
                    returnstr[1] = hzct.ToJsonConvert(el);
                    InLog("手工生成补货任务,获取待补货商品列表失败", "错误信息:" + str[0, 1] + "\r\nsql语句：" + sqlstr, userID, DBNo);
                    return returnstr;
                }


            }
            catch (Exception p)
            {
                // Any exception ends here. The log gets the error row from the stack trace, the
                // message, and the last statement assigned to sqlstr.
                el.Add(GetErrorMessage("生成补货任务失败", ""));
                returnstr[0] = "-1";
                returnstr[1] = hzct.ToJsonConvert(el);
                InLog("生成补货任务失败", hzct.getErrorRowNow(p.StackTrace, FileName) + "\r\n 错误信息:" + p.Message + "\r\nsql语句:" + sqlstr, userID, DBNo);
            }

            return returnstr;
        }


        /// <summary>
        /// 撤销复核任务
        /// </summary>
        /// <param name="id"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public string[] CancelFH(string id,string userID,string DBNo)
        {
            // Reverts one submitted recheck row. Only the status of the first returned row is
            // examined; it must be 'p' in either case, otherwise the method refuses with "1"
            // before anything is written.
            string[] returnStr = new string[2];
            string sqlstr = string.Empty;
            sqlstr = "select status from WH_RECHECKTASK where id='" + QuoteSqlText(id) + "'";
            string[,] str = _QueryData(sqlstr, DBNo);
            if (str[0, 0] == "0")
            {
                if (str[1, 0].ToLower() != "p")
                {
                    returnStr[0] = "1";
                    returnStr[1] = "该复核明细状态不为【p-已提交】不能删除";
                    return returnStr;
                }
               // Resetting fhnum to 0, clearing fhman, fhdate, fhtime and fhtcode and setting
               // status back to '1' makes the row pending again, the same status
               // CheckFHOrderStatus searches for.
               sqlstr = "update WH_RECHECKTASK set fhnum=0,fhman=null,fhdate=null,fhtime=null,fhtcode=null,status='1' where id ='" + QuoteSqlText(id) + "'"; 
                string[] rs=ExecSQL(sqlstr, DBNo);
                if (rs[0] == "0")
                {
                    returnStr[0] = "0";
                    returnStr[1] = "删除成功";

                }
                else
                {
                    returnStr[0] = "-1";
                    returnStr[1] = "删除失败";
                    InLog("删除复核明细失败", "错误信息:" + rs[1] + "\r\nsql语句:" + sqlstr, userID, DBNo);
                    return returnStr;
                }

            }
            else if (str[0, 0] == "1")
            {
                // No recheck row has this id.
                returnStr[0] = "1";
                returnStr[1] = "复核明细不存在，请重试";
                return returnStr;
            }
            else
            {
                returnStr[0] = "-1";
                returnStr[1] = "删除复核信息失败";
                InLog("撤销PDA复核失败", "错误信息:" + str[0, 1] + "\r\nsql语句:" + sqlstr, userID, DBNo);
                return returnStr;
            }
            // Reached only after a successful update, with "0" already set.
            return returnStr;
        }


        /// <summary>
        /// 检测复核容器上的订单是否可以正常复核
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="palletcode"></param>
        /// <param name="userID"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] CheckFHOrderStatus(string warehouseCode, string palletcode, string userID, string DBNo)
        {
            // Finds the pick code of a pending (status '1') recheck task on this pallet in this
            // warehouse; top 1 without ORDER BY takes whichever matching row the database returns
            // first.
            string[] returnstr = new string[2]; string sqlstr = string.Empty;
            string pickcode = string.Empty;
            List<string> sqls = new List<string>();
            sqlstr = "select top 1 pickcode from wh_rechecktask where status='1' and palletcode='" + QuoteSqlText(palletcode) + "' and  warehousecode='" + QuoteSqlText(warehouseCode) + "' ";
            string[,] str = _QueryData(sqlstr, DBNo);
            if (str[0, 0] == "0")
            {
                pickcode = str[1, 0];
            }
            else if (str[0, 0] == "1")
            {
                returnstr[0] = "1";
                returnstr[1] = "该容器没有待复核任务";
                return returnstr;
            }
            else
            {
                returnstr[0] = "1";
                returnstr[1] = "查询该容器的待复核任务失败";
                InLog("查询容器" + palletcode + "待复核任务失败", "错误信息：" + str[0,1] + "\r\nsql语句:" + sqlstr, userID, DBNo);
                return returnstr;
            }

            // The pick code is looked up as an order code in so_order_h. The cancellation table is
            // consulted only when an order row exists; otherwise the method returns "0" with the
            // pick code.
            sqlstr = "select id from so_order_h where ordercode='" + QuoteSqlText(pickcode) + "'";
            str = _QueryData(sqlstr,DBNo);
            if (str[0, 0] == "0")
            {
               sqlstr = "select id from impl_so_order_cancle where ordercode='" + QuoteSqlText(pickcode) + "' and flag='N'";
               str = _QueryData(sqlstr, DBNo);
               // An unprocessed cancellation (flag 'N') exists. Every status '1' task on the
               // pallet is closed as status '2' with fhnum 0, the caller, 'RF', and the current
               // date (style 23, yyyy-mm-dd) and time (style 108, hh:mi:ss). The cancellation is
               // then flagged 'Y' so it is not acted on again.
               if (str[0, 0] == "0")
               {
                   sqlstr = "update wh_rechecktask set fhnum = 0,status = '2',fhman = '" + QuoteSqlText(userID) + "',fhtcode = 'RF',fhdate = convert(varchar(10),getdate(),23),fhtime = convert(varchar(10),getdate(),108)  where warehousecode = '" + QuoteSqlText(warehouseCode) + "' and palletcode = '" + QuoteSqlText(palletcode) + "' and status = '1'";
                   sqls.Add(sqlstr);
                    sqlstr = "update impl_so_order_cancle set flag='Y' where ordercode='" + QuoteSqlText(pickcode) + "' and flag='N'";
                    sqls.Add(sqlstr);
                    // Both updates go in one ExecSQLS call. Success still returns "1", so the
                    // caller does not continue the recheck and is told to put the picked goods
                    // back.
                    string[] rs = ExecSQLS(sqls.ToArray(), DBNo);
                    if (rs[0] == "0")
                    {
                        returnstr[0] = "1";
                        returnstr[1] = "该订单已废弃，系统自动复核为0，请将已拣选的商品还架";
                        return returnstr;
                    }
                    else
                    {
                        returnstr[0] = "-1";
                        returnstr[1] = "该订单已废弃，拦截订单失败";
                        InLog("复核拦截废弃订单失败", "错误信息:" + rs[1] + "\r\nsql语句:" + sqlstr, userID,DBNo);
                        return returnstr;
                    }

               }
               else  if (str[0, 0] == "1")
               {
               }
               else
               {
                   returnstr[0] = "-1";
                   returnstr[1] = "检测订单是否已废弃失败";
                   InLog("复核，查询订单是否有取消记录失败", "错误信息:" + str[0, 1] + "\r\nsql语句:" + sqlstr, userID,DBNo);
                   return returnstr;
               }

                // With no open cancellation the result is "0" and returnstr[1] carries the pick
                // code for the recheck that follows.
                returnstr[0] = "0";
                returnstr[1] = pickcode;

            }
            else if (str[0, 0] == "1")
            {
                // No order row matches this code, so the pick code is returned as is.
                returnstr[0] = "0";
                returnstr[1] = pickcode;
            }
            else
            {
                returnstr[0] = "-1";
                returnstr[1] = "获取待复核信息失败";
                InLog("复核，查询托盘对应的拣选任务是按单拣选还是合单拣选失败", "错误信息:" + str[0, 1] + "\r\nsql语句:" + sqlstr, userID,DBNo);
                return returnstr;
            }

            return returnstr;
        }



        /// <summary>
        /// 校验单号是否可以进行B2C复核
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <param name="pickcode"></param>
        /// <param name="userID"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] CheckFHOrderStatus_B2C(string warehouseCode,string pickcode, string userID, string DBNo)
        {
            // A pick code is accepted only if wh_pick has a row for it in this warehouse with
            // taskstatus '3' and mtype '2'; on success only returnstr[0] is set and returnstr[1]
            // stays null.
            string[] returnstr = new string[2];
            List<string> sqls = new List<string>();
            string sqlstr = string.Empty;

            sqlstr = "select top 1 pickcode from wh_pick where taskstatus='3' and pickcode='" + QuoteSqlText(pickcode) + "' and mtype='2' and "+
                " warehousecode='" + QuoteSqlText(warehouseCode) + "' ";
            string[,] str = _QueryData(sqlstr, DBNo);
            // Any result other than "1" or "-1" counts as found, so a "0" result reaches the last
            // branch.
            if (str[0, 0] == "1")
            {
                returnstr[0] = "1";
                returnstr[1] = "该单号没有待复核任务";
                return returnstr;
            }
            else if (str[0, 0] == "-1")
            {
                returnstr[0] = "-1";
                returnstr[1] = "查询该单号的待复核任务失败";
                InLog("B2C复核查询单号待复核任务失败", "错误信息：" + str[0, 1] + "\r\nsql语句:" + sqlstr, userID,DBNo);
                return returnstr;
            }
            else
            {
                returnstr[0] = "0";
            }
            return returnstr;
        }

        /// <summary>
        /// 获取对应的快递信息
        /// </summary>
        /// <param name="pickcode"></param>
        /// <param name="userID"></param>
        /// <param name="DBNo"></param>
        /// <returns></returns>
        public string[] GetFHInfo_B2C(string warehouseCode, string pickcode, string userID, string DBNo)
        {
            // Four slots on success: status, the dbo.getEPalletName value of E_PalletForm, the
            // delivery name and the customer name from so_orderpool_h where hdcode equals
            // pickcode. The error paths fill only the first two slots.
            string[] returnstr = new string[4];
            string sqlstr = string.Empty;
            sqlstr = "select dbo.getEPalletName(E_PalletForm) AS E_PalletForm,dbo.getdeliveryname(Express) AS deliveryname,dbo.getcustomername_f(custcode) from so_orderpool_h where hdcode='" + QuoteSqlText(pickcode) + "'";
            string[,] str=_QueryData(sqlstr,DBNo);
            // Only the first row is read if several rows share the hdcode.
            if (str[0,0]=="0")
            {
                returnstr[0] = "0";
             returnstr[1]=str[1,0];
                returnstr[2]=str[1,1];
                returnstr[3]=str[1,2];
            }
            else if (str[0, 0] == "1")
            {
                returnstr[0] = "1";
                returnstr[1] = "拣选单号【" + pickcode + "】不存在";
                return returnstr;
            }
            else
            {
                returnstr[0] = "-1";
                returnstr[1] = "复核失败";
                InLog("B2C复核查询单号对应的快递失败", "错误信息：" + str[0, 1] + "\r\nsql语句:" + sqlstr, userID,DBNo);
                return returnstr;
            }
            return returnstr;
        }

        /// <summary>
        /// 转义SQL字符串常量中的单引号
        /// </summary>
        private static string QuoteSqlText(string value)
        {
            // Doubling each single quote keeps the value inside a '...' literal, so a'b becomes
            // a''b; null comes back as null, which string concatenation then renders as an empty
            // string.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
