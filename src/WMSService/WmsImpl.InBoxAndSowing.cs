/*
 * Web methods for handheld scanners covering three jobs: packing serial-coded items into cartons,
 * undoing or deleting receipt scans and pallet receipts, and checking whether an order line can
 * still be received; a group of "_BZ" task calls is passed straight through to ExTaskFunction. The
 * methods share no in-memory state; they coordinate only through database rows. In the packing
 * flow, InBox_CheckScan vets a code, InBox_ScanSN adds a pending wh_InBox row (status '0') keyed
 * by operator and item, and InBox_Confirm or InBox_Confirm_L turns those pending rows into status
 * '1'; the cancel methods delete pending rows. Results come back as two strings, a code ("0"
 * success, "1" refused, "-1" error, "A" special case) and a message.
 */
using System.Collections.Generic;
using System.Web.Services;
using Newtonsoft.Json;
using WMSService.HZ;
using WMSService.RF;

namespace WMSService
{
    public partial class WmsImpl : System.Web.Services.WebService
    {
        /// <summary>
        /// Returns the item master row for one item code: name, unit code, unit name resolved by a
        /// database function, spec, and the shelf-life day count and package figure, both cast to
        /// float before QueryData turns the row into strings.
        /// </summary>
        [WebMethod]
        public string[][] InBox_GetInvInfo(string invcode, string DBNo)
        {
            string[][] arrInfo = null;
            string strSql = "select invname,unitcode,dbo.getunitname(unitcode),invspec,cast(qualitydaynum as float) as qualitydaynum,cast(package as float) as package from bd_inventoryinfo where invcode='" + EscapeSqlText(invcode) + "'";
            arrInfo = QueryData(strSql, DBNo);
            return arrInfo;
        }

        /// <summary>
        /// Counts the pending (status '0') carton rows this operator has scanned for this item. It
        /// is the same query InBox_ScanSN runs after each insert, so a device can show the running
        /// count before the first new scan.
        /// </summary>
        [WebMethod]
        public string[][] InBox_GetNoDoneList(string doman, string invcode, string DBNo)
        {
            string[][] arrInfo = null;
            string strSql = "select count(id) from  wh_InBox where  status='0' and scanman='" + EscapeSqlText(doman) + "' and invcode='" + EscapeSqlText(invcode) + "'";
            arrInfo = QueryData(strSql, DBNo);
            return arrInfo;
        }

        /// <summary>
        /// Records one scanned serial as a pending carton row and returns the operator's new
        /// pending count for the item in element 1. Empty item code, serial or operator are
        /// rejected before any SQL runs; warehousecode is not checked. No duplicate test happens
        /// here, because InBox_CheckScan with Sntype "6" is where a repeated serial is caught.
        /// </summary>
        [WebMethod]
        public string[] InBox_ScanSN(string warehousecode, string invcode, string InvSN, string doman, string DBNo)
        {
            string[] arrRst = new string[2];

            if (invcode == "")
            {
                arrRst[0] = "1"; arrRst[1] = "商品编码不能为空！";
                return arrRst;
            }
            if (InvSN == "")
            {
                arrRst[0] = "1"; arrRst[1] = "商品唯一码不能为空！";
                return arrRst;
            }
            if (doman == "")
            {
                arrRst[0] = "1"; arrRst[1] = "操作人不能为空！";
                return arrRst;
            }
            string strSql = "";
            // Style 120 gives 'yyyy-mm-dd hh:mi:ss', and varchar(10) keeps only the date part.
            // Style 114 gives 'hh:mi:ss:mmm', and varchar(8) keeps 'hh:mi:ss'. The production date
            // is derived from the serial by getSNproducedate and later compared with the carton
            // code in InBox_Confirm.
            strSql = "insert into wh_InBox(warehousecode,invcode,INVSN,status,scanman,scandate,scantime,producedate)"
                + "values('" + EscapeSqlText(warehousecode) + "','" + EscapeSqlText(invcode) + "','" + EscapeSqlText(InvSN) + "','0','" + EscapeSqlText(doman)
                + "',convert(varchar(10),getdate(),120),convert(varchar(8),getdate(),114),dbo.getSNproducedate('" + EscapeSqlText(InvSN) + "')) ";
            string[] arrSql = ExecSQL(strSql, DBNo);
            // ExecSQL reports success with "0" in element 0. The count is read only after a
            // successful insert, so the returned number includes the row just added.
            if (arrSql[0] == "0")
            {
                strSql = "select count(id) from  wh_InBox where  status='0' and scanman='" + EscapeSqlText(doman) + "' and invcode='" + EscapeSqlText(invcode) + "'";
                string[,] arrInfo = _QueryData(strSql, DBNo);
                // As the code reads _QueryData, cell [0,0] is a status ("0" rows found, "1" none,
                // "-1" error) and data starts at row 1, so [1,0] is the count. If this count query
                // fails, the inserted row is kept and "-1" is returned.
                if (arrInfo[0, 0] == "0")
                {
                    arrRst[0] = "0"; arrRst[1] = arrInfo[1, 0];
                }
                else
                {
                    arrRst[0] = "-1"; arrRst[1] = "查询装箱数量出错，请检查网络";
                }
            }
            else
            {
                arrRst[0] = "1"; arrRst[1] = "扫描失败";
            }
            return arrRst;
        }

        /// <summary>
        /// Closes the operator's pending rows for an item into one carton. It refuses when any
        /// pending row has a production date different from the one derived from the carton code.
        /// The query looks for mismatches, so "0" (a mismatch was found) means refuse. A "1" (none
        /// found) is the path that proceeds to the update.
        /// </summary>
        [WebMethod]
        public string[] InBox_Confirm(string invcode, string BoxSN, string doman, string DBNo)
        {
            string[] arrRst = new string[2];
            string strSql = string.Empty;
            // With SQL's <> comparison, a row whose producedate is NULL never counts as a
            // mismatch. If getSNproducedate yields NULL for the carton code, no row matches and
            // the check passes.
            strSql = "select id from wh_inbox where status='0' and ScanMan='" + EscapeSqlText(doman) + "' and invcode='" + EscapeSqlText(invcode) + "' and producedate<>dbo.getSNproducedate('" + EscapeSqlText(BoxSN) + "')";
            string[,] arrInfo = _QueryData(strSql, DBNo);
            if (arrInfo[0, 0] == "0")
            {
                arrRst[0] = "1";
                arrRst[1] = "已扫描商品中包含有与包装箱粘贴生产日期不同的商品，请检查！";
            }
            else if (arrInfo[0, 0] == "-1")
            {
                arrRst[0] = "-1";
                arrRst[1] = "校验包装箱生产日期出错，请检查！";
            }
            else
            {
                // Uses the same operator and item filter as the date check, so the rows stamped
                // with the carton code are the ones just validated. ZxType '0' marks rows closed
                // with a carton code; InBox_Confirm_L uses '1'.
                strSql = "update wh_InBox set status='1',boxSN='" + EscapeSqlText(BoxSN) + "',ZxType='0' where status='0' and ScanMan='" + EscapeSqlText(doman) + "' and invcode='" + EscapeSqlText(invcode) + "'";
                string[] arrsql = ExecSQL(strSql, DBNo);
                if (arrsql[0] == "0")
                {
                    arrRst[0] = "0";
                    arrRst[1] = "装箱完成";
                }
                else
                {
                    arrRst[0] = "-1";
                    arrRst[1] = "装箱失败，请检查";
                }
            }
            return arrRst;
        }

        /// <summary>
        /// Closes the operator's pending rows for an item without a carton code: BoxSN is cleared,
        /// ZxType is '1', and no production-date check is made. On failure, ExecSQL's own code and
        /// message are passed back unchanged.
        /// </summary>
        [WebMethod]
        public string[] InBox_Confirm_L(string invcode, string doman, string DBNo)
        {
            string[] arrRst = new string[2];

            string strSql = "update wh_InBox set status='1',ZxType='1',BoxSN=null where status='0' and ScanMan='" + EscapeSqlText(doman) + "' and invcode='" + EscapeSqlText(invcode) + "'";
            string[] arrsql = ExecSQL(strSql, DBNo);
            if (arrsql[0] == "0")
            {
                arrRst[0] = "0";
                arrRst[1] = "操作完成";
            }
            else
            {
                arrRst[0] = arrsql[0];
                arrRst[1] = arrsql[1];
            }
            return arrRst;
        }

        /// <summary>
        /// Removes one pending scan, found by serial and operator, by deleting the row id the
        /// lookup returned. Only the first returned id ([1,0]) is deleted, so if the same serial is
        /// pending twice, each call removes one row.
        /// </summary>
        [WebMethod]
        public string[] InBox_CancelScan(string warehousecode, string doman, string snno, string DBNo)
        {
            string[] arrRst = new string[2];

            string strSql = "select id from wh_InBox where INVSN='" + EscapeSqlText(snno) + "' and status='0' and scanman='" + EscapeSqlText(doman) + "'";
            string[,] arrInfo = _QueryData(strSql, DBNo);
            if (arrInfo[0, 0] == "0")
            {
                strSql = "delete from  wh_InBox where id=" + arrInfo[1, 0] + "";
                string[] arrSql = ExecSQL(strSql, DBNo);
                if (arrSql[0] != "0")
                {
                    arrRst[0] = "-1"; arrRst[1] = "撤销失败";
                }
                else
                {
                    arrRst[0] = "0"; arrRst[1] = "撤销成功";
                }
            }
            else if (arrInfo[0, 0] == "1")
            {
                arrRst[0] = "1"; arrRst[1] = "未找到该唯一码，无法撤销";
            }
            else
            {
                arrRst[0] = "-1"; arrRst[1] = "查询唯一码失败，请检查";
            }
            return arrRst;
        }

        /// <summary>
        /// Deletes every pending row of this operator across all items; unlike the count and
        /// confirm calls, no item filter is applied. The top 1 query only tests whether anything
        /// exists, so that "nothing to undo" can be told apart from a failed delete.
        /// </summary>
        [WebMethod]
        public string[] InBox_CancelAll(string warehousecode, string doman, string DBNo)
        {
            string[] arrRst = new string[2];
            string strSql = "select top 1 id from wh_InBox where  status='0' and scanman='" + EscapeSqlText(doman) + "'";
            string[,] arrInfo = _QueryData(strSql, DBNo);
            if (arrInfo[0, 0] == "0")
            {
                strSql = "delete from  wh_InBox where status='0' and scanman='" + EscapeSqlText(doman) + "'";
                string[] arrSql = ExecSQL(strSql, DBNo);
                if (arrSql[0] != "0")
                {
                    arrRst[0] = "-1"; arrRst[1] = "撤销失败";
                }
                else
                {
                    arrRst[0] = "0"; arrRst[1] = "撤销成功";
                }
            }
            else if (arrInfo[0, 0] == "1")
            {
                arrRst[0] = "1"; arrRst[1] = "没有可以撤销的记录，无法撤销";
            }
            else
            {
                arrRst[0] = "-1"; arrRst[1] = "查询唯一码扫描记录失败，请检查";
            }
            return arrRst;
        }

        /// <summary>
        /// Vets a scanned code before it is used. The code must first exist in wh_pool_UniqueCode;
        /// then Sntype "9" (carton) must not already appear as a BoxSN, and Sntype "6" (item) must
        /// not already be in wh_InBox. For any other Sntype, after the pool check passes, nothing
        /// assigns the result, so both returned elements are null.
        /// </summary>
        [WebMethod]
        public string[] InBox_CheckScan(string Sntype, string SNNo, string doman, string DBNo)
        {
            string[] arrRst = new string[2];
            string strSql = "";

            strSql = "select id from wh_pool_UniqueCode where UniqueCode='" + EscapeSqlText(SNNo) + "'";
            string[,] inf = _QueryData(strSql, DBNo);
            if (inf[0, 0] == "1")
            {
                arrRst[0] = "1"; arrRst[1] = "唯一码无效，请检查";
                return arrRst;
            }
            else if (inf[0, 0] == "-1")
            {
                arrRst[0] = "-1"; arrRst[1] = "查询唯一码失败，请重试";
                return arrRst;
            }
            else
            {
                if (Sntype == "9")//箱码
                {
                    // Any wh_InBox row carrying this carton code, pending or closed, makes the
                    // code unusable.
                    strSql = "select BoxSN from wh_InBox where BoxSN='" + EscapeSqlText(SNNo) + "' ";
                    string[,] arrInf = _QueryData(strSql, DBNo);
                    if (arrInf[0, 0] == "0")
                    {
                        arrRst[0] = "1"; arrRst[1] = "该箱号已被使用，请更换箱号。";
                        return arrRst;
                    }
                    else if (arrInf[0, 0] == "-1")
                    {
                        arrRst[0] = "-1"; arrRst[1] = "查询箱码占用失败，请检查网络。";
                        return arrRst;
                    }
                    else
                    {
                        arrRst[0] = "0"; arrRst[1] = "";
                    }
                }
                else if (Sntype == "6")//产品码
                {
                    strSql = "select status from wh_InBox where INVSN='" + EscapeSqlText(SNNo) + "'";
                    string[,] arrInf = _QueryData(strSql, DBNo);
                    if (arrInf[0, 0] == "0")
                    {
                        // Only the first matching row's status is read. Status "0" means the
                        // serial is still pending in the current scan, reported as "A" for a
                        // repeat. Any other status means it was already closed into a carton.
                        if (arrInf[1, 0] == "0")
                        {
                            arrRst[0] = "A"; arrRst[1] = "重复扫描。";
                            return arrRst;
                        }
                        else
                        {
                            arrRst[0] = "1"; arrRst[1] = "该商品已装入其他包装箱";
                            return arrRst;
                        }
                    }
                    else if (arrInf[0, 0] == "-1")
                    {
                        arrRst[0] = "-1"; arrRst[1] = "查询商品装箱记录失败，请检查网络。";
                        return arrRst;
                    }
                    else
                    {
                        arrRst[0] = "0"; arrRst[1] = "";
                    }
                }
            }
            return arrRst;
        }

        [WebMethod]
        public string[][] CheckTask_OwnerList(string areacode, string warehousecode, string DBNo)
        {
            // Each returned row is one string of the form "<trimmed owner code>--<owner name>" for
            // owners mapped to this area and warehouse, sorted by owner code.
            string strSql = "select dbo.trim(erp_corp)+'--'+dbo.getownername_f(erp_corp) from bd_erpstoretoarea  where areacode='" + EscapeSqlText(areacode) + "' and  warehousecode='" + EscapeSqlText(warehousecode) + "' order by erp_corp";
            string[][] arrInfo = QueryData(strSql, DBNo);
            return arrInfo;
        }

        /// <summary>
        /// Lists the operator's pending receipt serial scans for a merge code as JSON, optionally
        /// narrowed to one item when invcode is not empty. On success, element 1 is a JSON array of
        /// objects with keys invname, producedate, INVSN and BoxSN.
        /// </summary>
        [WebMethod]
        public string[] Receipt_SelSNDetial(string mergecode, string doman, string invcode, string DBNo)
        {
            string[] arrRst = new string[2];
            List<Dictionary<string, object>> listResult = new List<Dictionary<string, object>>();
            string strSql = string.Empty;
            strSql = "select dbo.getinvname(invcode) as invname,producedate,INVSN,BoxSN from wh_receipt_UniqueCode where mergecode='" + EscapeSqlText(mergecode) +
                     "' and scanman='" + EscapeSqlText(doman) + "' and status='0'";
            if (invcode != "")
            {
                strSql += " and invcode='" + EscapeSqlText(invcode) + "'";
            }
            listResult = QueryDataList(strSql, DBNo);
            // QueryDataList puts an errNo/errMsg entry first. A list with only that entry means no
            // data rows came back, so its code and message are returned as they are.
            if (listResult.Count == 1)
            {
                arrRst[0] = pf.GetDictionaryValue(listResult[0], "errNo");
                arrRst[1] = pf.GetDictionaryValue(listResult[0], "errMsg");
                return arrRst;
            }
            // Drops the leading status entry so that only data rows are serialized.
            listResult.RemoveAt(0);
            arrRst[0] = "0";
            arrRst[1] = JsonConvert.SerializeObject(listResult);
            return arrRst;
        }

        /// <summary>
        /// Undoes pending receipt scans for one code on one pallet and takes the removed quantity
        /// off the owning receipt. A carton code removes every serial scanned under that carton; an
        /// item code removes that serial only.
        /// </summary>
        [WebMethod]
        public string[] Receipt_CancelScan(string warehousecode, string doman, string snno, string palletcode, string DBNo)
        {
            string[] arrRst = new string[2];
            if (snno == "")
            {
                arrRst[0] = "1"; arrRst[1] = "请扫描唯一码";
                return arrRst;
            }
            string strSql = "";
            // The empty check above guarantees at least one character here. A leading '9' selects
            // the BoxSN column; every other first character selects INVSN.
            string strOp = snno.Substring(0, 1);//产品码为0，箱码为9
            string sntype = "";
            if (strOp == "9")
                sntype = "BoxSN";
            else
                sntype = "INVSN";

            List<string> arrSqls = new List<string>();
            // sntype is one of two fixed column names picked above. The grouping returns
            // (receiptid, serial count) per receipt touched by this code.
            strSql = "select receiptid,COUNT(InvSN) from wh_receipt_UniqueCode where " + sntype + "='" + EscapeSqlText(snno) + "' and status='0' and scanman='" + EscapeSqlText(doman) + "' and palletcode='" + EscapeSqlText(palletcode) + "' group by ReceiptID";
            string[,] arrInfo = _QueryData(strSql, DBNo);
            if (arrInfo[0, 0] == "0")
            {
                // The delete, the quantity decrement and the zero-quantity cleanup go to ExecSQLS
                // as one list, queued in this order. Example: a carton holding 12 pending serials
                // on receipt 57 gives the row (57, 12), so the 12 rows are deleted, receipt 57
                // gets num=num-12, and it is removed if that leaves 0.
                strSql = "delete from  wh_receipt_UniqueCode where " + sntype + "='" + EscapeSqlText(snno) + "' and status='0' and scanman='" + EscapeSqlText(doman) + "' and palletcode='" + EscapeSqlText(palletcode) + "'";
                arrSqls.Add(strSql);
                // Only the first grouped row is used, with [1,0] as the receipt id and [1,1] as
                // the count.
                strSql = "update wh_receipt set num=num-" + arrInfo[1, 1] + " where id=" + arrInfo[1, 0] + "";
                arrSqls.Add(strSql);
                // This cleanup has no id filter: it deletes every wh_receipt row whose num is 0,
                // not only the receipt adjusted above.
                strSql = "delete from  wh_receipt where num=0";
                arrSqls.Add(strSql);
                string[] arrSql = ExecSQLS(arrSqls.ToArray(), DBNo);
                if (arrSql[0] != "0")
                {
                    arrRst[0] = "-1"; arrRst[1] = "撤销失败";
                }
                else
                {
                    arrRst[0] = "0"; arrRst[1] = "撤销成功";
                }
            }
            else if (arrInfo[0, 0] == "1")
            {
                arrRst[0] = "1"; arrRst[1] = "未找到该唯一码，无法撤销";
            }
            else
            {
                arrRst[0] = "-1"; arrRst[1] = "查询唯一码失败，请检查";
            }
            return arrRst;
        }

        /// <summary>
        /// Undoes all of the operator's pending receipt scans, narrowed by item and/or pallet when
        /// those arguments are not empty. Each affected receipt is reduced by its own count.
        /// </summary>
        [WebMethod]
        public string[] Receipt_CancelAll(string warehousecode, string doman, string invcode, string palletcode, string DBNo)
        {
            string[] arrRst = new string[2];
            string strOther = "";

            // strOther starts empty and gains one " and ..." clause per non-empty filter. It is
            // appended unchanged to both the lookup and the delete, so the two always cover the
            // same rows.
            if (invcode != "")
            {
                strOther = strOther + " and invcode='" + EscapeSqlText(invcode) + "'";
            }
            if (palletcode != "")
            {
                strOther = strOther + " and palletcode='" + EscapeSqlText(palletcode) + "'";
            }

            List<string> arrSqls = new List<string>();
            string strSql = "select  receiptid,count(InvSN) from wh_receipt_UniqueCode where  status='0' and scanman='" + EscapeSqlText(doman) + "'" + strOther + " group by receiptid";
            string[,] arrInfo = _QueryData(strSql, DBNo);
            if (arrInfo[0, 0] == "0")
            {
                strSql = "delete from  wh_receipt_UniqueCode where status='0' and scanman='" + EscapeSqlText(doman) + "'" + strOther;
                arrSqls.Add(strSql);
                // Starts at 1 because row 0 of the result is the status row. Example: grouped rows
                // (57,3) and (58,5) yield num=num-3 for receipt 57 and num=num-5 for receipt 58.
                for (int i = 1; i < arrInfo.GetLongLength(0); i++)
                {
                    strSql = "update wh_receipt set num=num-" + arrInfo[i, 1] + " where id=" + arrInfo[i, 0] + "";
                    arrSqls.Add(strSql);
                }
                strSql = "delete from wh_receipt where num=0";
                arrSqls.Add(strSql);
                string[] arrSql = ExecSQLS(arrSqls.ToArray(), DBNo);
                if (arrSql[0] != "0")
                {
                    arrRst[0] = "-1"; arrRst[1] = "撤销失败";
                }
                else
                {
                    arrRst[0] = "0"; arrRst[1] = "撤销成功";
                }
            }
            else if (arrInfo[0, 0] == "1")
            {
                arrRst[0] = "1"; arrRst[1] = "没有可以撤销的记录，无法撤销";
            }
            else
            {
                arrRst[0] = "-1"; arrRst[1] = "查询唯一码扫描记录失败，请检查";
            }
            return arrRst;
        }

        /// <summary>
        /// Deletes an unconfirmed pallet receipt, but only for the user who created it. It frees
        /// the pallet when no other unfinished receipt uses it, and queues backup copies of the
        /// receipt and its serial rows before the deletes. The batch also clears uploaded files and
        /// the production-number rows for the receipt.
        /// </summary>
        [WebMethod]
        public string[] Receipt_Delete(string id, string palletcode, string operatorCode, string DBNo)
        {
            string[] arrFunRst = new string[2];
            List<string> arrSqls = new List<string>();
            string strProduceNum = string.Empty;

            string strSql = "select operatorcode,dbo.getusername(operatorcode),producenum from wh_receipt where id='" + EscapeSqlText(id) + "'";
            string[,] arrInfo = _QueryData(strSql, DBNo);
            if (arrInfo[0, 0] == "0")
            {
                // Exact string comparison of the stored operator code with the caller's code. Any
                // difference refuses the delete and names the owner taken from [1,1].
                if (arrInfo[1, 0] != operatorCode)
                {
                    arrFunRst[0] = "1";
                    arrFunRst[1] = "组盘人为:【" + arrInfo[1, 1] + "】,您无法删除,请检查";
                    return arrFunRst;
                }
                // Captured here for the final wh_ProduceNumInfo_2096 delete. Only the found path
                // continues past this block, so it is set whenever that delete runs.
                strProduceNum = arrInfo[1, 2];

            }
            else
            {
                if (arrInfo[0, 0] == "1")
                {
                    arrFunRst[0] = "1";
                    arrFunRst[1] = "组盘信息不存在,请检查";
                    return arrFunRst;
                }
                if (arrInfo[0, 0] == "-1")
                {
                    arrFunRst[0] = "1";
                    arrFunRst[1] = "删除失败";
                    InLog("Receipt_Delete,PDA端未确认组盘信息删除，查询组盘人是否为自己失败", arrInfo[0, 1] + " sql语句：" + strSql, operatorCode, DBNo);
                    return arrFunRst;
                }
            }

            if (palletcode != string.Empty)
            {
                // Looks for other receipts on the same pallet where status and warestatus are not
                // both '2'. Only when none exist ("1") is the pallet's usestatus reset to '0'; if
                // some exist, the pallet is left as it is.
                strSql = "select id from wh_receipt where id<>'" + EscapeSqlText(id) + "' and palletcode='" + EscapeSqlText(palletcode) + "' and (status<>'2' or warestatus<>'2')";
                arrInfo = _QueryData(strSql, DBNo);
                if (arrInfo[0, 0] == "1")
                {
                    strSql = "update bd_palletinfo set usestatus='0' where palletcode='" + EscapeSqlText(palletcode) + "'";
                    arrSqls.Add(strSql);
                }
                else if (arrInfo[0, 0] == "-1")
                {

                    arrFunRst[0] = "-1";
                    arrFunRst[1] = "删除失败";
                    InLog("Receipt_Delete,PDA端未确认组盘信息删除，查询托盘是否有收货任务占用失败", arrInfo[0, 1] + " sql语句：" + strSql, operatorCode, DBNo);
                    return arrFunRst;
                }
            }
            // As used here, CopyData_Table returns "A" with a backup SQL statement in element 1
            // and does not execute it. The statement is queued so the copy sits ahead of the
            // deletes in the same batch. Any other code stops the delete before anything runs.
            string[] arrFun = CopyData_Table("wh_receipt", "wh_receipt_delbak", "删除", "where id='" + EscapeSqlText(id) + "'", operatorCode, DBNo, false, "");
            if (arrFun[0] == "A")
            {
                strSql = arrFun[1];
                arrSqls.Add(strSql);
            }
            else
            {
                arrFunRst[0] = "-1"; arrFunRst[1] = "操作失败";
                InLog("获取收货信息删除备份语句失败", "错误信息:" + arrFun[1] + "\r\n需要备份的表:wh_receipt\r\n备份表:wh_receipt_delbak\r\n需备份表查询条件:where id=" + id, operatorCode, DBNo);
                return arrFunRst;
            }

            arrFun = CopyData_Table("wh_receipt_UniqueCode", "wh_receipt_UniqueCode_delbak", "删除", "where receiptid='" + EscapeSqlText(id) + "'", operatorCode, DBNo, false, "");
            if (arrFun[0] == "A")
            {
                strSql = arrFun[1];
                arrSqls.Add(strSql);
            }
            else
            {
                arrFunRst[0] = "-1"; arrFunRst[1] = "操作失败";
                InLog("获取收货唯一码信息删除备份语句失败", "错误信息:" + arrFun[1] + "\r\n需要备份的表:wh_receipt_UniqueCode\r\n备份表:wh_receipt_UniqueCode_delbak\r\n需备份表查询条件:where receiptid=" + id, operatorCode, DBNo);
                return arrFunRst;
            }
            strSql = "delete from wh_receipt where id='" + EscapeSqlText(id) + "'";
            arrSqls.Add(strSql);
            strSql = "delete from  wh_receipt_UniqueCode where receiptid='" + EscapeSqlText(id) + "'";
            arrSqls.Add(strSql);
            strSql = "delete from sys_uploadfile where receiptid='" + EscapeSqlText(id) + "'";
            arrSqls.Add(strSql);
            strSql = "delete from wh_ProduceNumInfo_2096 where producenum='" + strProduceNum + "'";
            arrSqls.Add(strSql);
            // Every queued statement is executed in one ExecSQLS call; any non-"0" result is
            // reported as "1".
            string[] arrSql = ExecSQLS(arrSqls.ToArray(), DBNo);
            if (arrSql[0] == "0")
            {
                arrFunRst[0] = "0"; arrFunRst[1] = "删除成功！";
            }
            else
            {
                arrFunRst[0] = "1"; arrFunRst[1] = "删除失败！";
            }
            return arrFunRst;
        }

        /// <summary>
        /// Deletes a receipt that has already been confirmed. It is refused once the receipt has
        /// status '2' or any linked wh_instock row has a positive realnum. The method also removes
        /// the receipt's wh_instock rows, with backups. Unlike Receipt_Delete, there is no owner
        /// check, and no uploaded-file or production-number rows are deleted.
        /// </summary>
        [WebMethod]
        public string[] Receipt_Delete_NoIn(string id, string palletcode, string userID, string DBNo)
        {
            HzTemplet hzObj = new HzTemplet();
            string[] arrFunRst = new string[2];
            List<string> arrSqls = new List<string>();

            string strSql = string.Empty;
            strSql = "select id from wh_receipt where id='" + EscapeSqlText(id) + "' and status='2'";
            string[,] arrInfo = _QueryData(strSql, DBNo);
            if (arrInfo[0, 0] == "0")
            {
                arrFunRst[0] = "1"; arrFunRst[1] = "该组盘明细已生成入库单，不能删除";
                return arrFunRst;
            }
            else if (arrInfo[0, 0] == "-1")
            {
                arrFunRst[0] = "-1"; arrFunRst[1] = "删除失败";
                hzObj.InLog("Receipt_Delete_NoIn,PDA端已确认组盘信息删除，查询收货信息是否已生成入库单失败", arrInfo[0, 1] + " sql语句：" + strSql, userID, DBNo);
                return arrFunRst;
            }
            // isnull treats a missing realnum as 0, so only rows with a real positive put-away
            // quantity block the delete.
            strSql = "select id from wh_instock where receiptid='" + EscapeSqlText(id) + "' and isnull(realnum,0)>0";
            arrInfo = _QueryData(strSql, DBNo);
            if (arrInfo[0, 0] == "0")
            {
                arrFunRst[0] = "1"; arrFunRst[1] = "该组盘明细有部分商品或已全部上架，不能删除";
                return arrFunRst;
            }
            else if (arrInfo[0, 0] == "-1")
            {
                arrFunRst[0] = "-1"; arrFunRst[1] = "删除失败";
                hzObj.InLog("Receipt_Delete_NoIn,PDA端已确认组盘信息删除，查询是否已上架失败", arrInfo[0, 1] + " sql语句：" + strSql, userID, DBNo);
                return arrFunRst;
            }

            if (palletcode != string.Empty)
            {
                // The pallet is freed only when both checks come back empty: no other unfinished
                // receipt on it, and then no wh_instock row with status '0' on it. A found row in
                // either check leaves usestatus untouched.
                strSql = "select id from wh_receipt where id<>'" + EscapeSqlText(id) + "' and palletcode='" + EscapeSqlText(palletcode) + "' and (status<>'2' or warestatus<>'2')";
                arrInfo = _QueryData(strSql, DBNo);
                if (arrInfo[0, 0] == "1")
                {
                    strSql = "select id from wh_instock where status='0' and palletcode='" + EscapeSqlText(palletcode) + "'";
                    arrInfo = _QueryData(strSql, DBNo);
                    if (arrInfo[0, 0] == "1")
                    {
                        strSql = "update bd_palletinfo set usestatus='0' where palletcode='" + EscapeSqlText(palletcode) + "'";
                        arrSqls.Add(strSql);
                    }
                    else if (arrInfo[0, 0] == "-1")
                    {
                        arrFunRst[0] = "-1";
                        arrFunRst[1] = "删除失败";
                        hzObj.InLog("Receipt_Delete_NoIn,PDA端已确认组盘信息删除，查询托盘是否有上架任务占用失败", arrInfo[0, 1] + " sql语句：" + strSql, userID, DBNo);
                        return arrFunRst;
                    }
                }
                else if (arrInfo[0, 0] == "-1")
                {
                    arrFunRst[0] = "-1";
                    arrFunRst[1] = "删除失败";
                    hzObj.InLog("Receipt_Delete_NoIn,PDA端已确认组盘信息删除，查询托盘是否有收货任务占用失败", arrInfo[0, 1] + " sql语句：" + strSql, userID, DBNo);
                    return arrFunRst;
                }
            }

            // Three backup statements are queued in the order receipt, put-away rows, serial rows.
            // A failure to build any of them returns before anything is executed.
            string[] arrFun = CopyData_Table("wh_receipt", "wh_receipt_delbak", "删除", "where id='" + EscapeSqlText(id) + "'", userID, DBNo, false, "");
            if (arrFun[0] == "A")
            {
                strSql = arrFun[1];
                arrSqls.Add(strSql);
            }
            else
            {
                arrFunRst[0] = "-1"; arrFunRst[1] = "操作失败";
                InLog("获取收货信息删除备份语句失败", "错误信息:" + arrFun[1] + "\r\n需要备份的表:wh_receipt\r\n备份表:wh_receipt_delbak\r\n需备份表查询条件:where id=" + id, userID, DBNo);
                return arrFunRst;
            }

            arrFun = CopyData_Table("wh_instock", "wh_instock_delbak", "删除", "where receiptid='" + EscapeSqlText(id) + "'", userID, DBNo, false, "");
            if (arrFun[0] == "A")
            {
                strSql = arrFun[1];
                arrSqls.Add(strSql);
            }
            else
            {
                arrFunRst[0] = "-1"; arrFunRst[1] = "操作失败";
                InLog("获取上架信息删除备份语句失败", "错误信息:" + arrFun[1] + "\r\n需要备份的表:wh_instock\r\n备份表:wh_instockbak\r\n需备份表查询条件:where receiptid=" + id, userID, DBNo);
                return arrFunRst;
            }

            arrFun = CopyData_Table("wh_receipt_UniqueCode", "wh_receipt_UniqueCode_delbak", "删除", "where receiptid='" + EscapeSqlText(id) + "'", userID, DBNo, false, "");
            if (arrFun[0] == "A")
            {
                strSql = arrFun[1];
                arrSqls.Add(strSql);
            }
            else
            {
                arrFunRst[0] = "-1"; arrFunRst[1] = "操作失败";
                InLog("获取收货唯一码信息删除备份语句失败", "错误信息:" + arrFun[1] + "\r\n需要备份的表:wh_receipt_UniqueCode\r\n备份表:wh_receipt_UniqueCode_delbak\r\n需备份表查询条件:where receiptid=" + id, userID, DBNo);
                return arrFunRst;
            }

            // The deletes follow the backup statements in the same list, so each table is copied
            // before it is emptied of this receipt's rows.
            strSql = "delete from wh_receipt where id='" + EscapeSqlText(id) + "'";
            arrSqls.Add(strSql);
            strSql = "delete from wh_instock where receiptid='" + EscapeSqlText(id) + "'";
            arrSqls.Add(strSql);
            strSql = "delete from  wh_receipt_UniqueCode where receiptid='" + EscapeSqlText(id) + "'";
            arrSqls.Add(strSql);
            string[] arrSql = ExecSQLS(arrSqls.ToArray(), DBNo);
            if (arrSql[0] == "0")
            {
                arrFunRst[0] = "0"; arrFunRst[1] = "删除成功！";
            }
            else
            {
                arrFunRst[0] = "1"; arrFunRst[1] = "删除失败！";
                hzObj.InLog("Receipt_Delete_NoIn,PDA端已确认组盘信息删除，执行删除语句失败", arrInfo[0, 1], userID, DBNo);
            }
            return arrFunRst;
        }

        /// <summary>
        /// Checks whether an item can still be received against a merge order. It first resolves
        /// the order-line ID when none is given, then tests the over-receipt limit. Last comes the
        /// sampling rule, applied only when warehouse strategy "027" is on. A "0" with an empty
        /// message means receiving may go on.
        /// </summary>
        [WebMethod]
        public string[] Receipt_CheckInvcode(string warehousecode, string mergecode, string invcode, string ID, string userID, string DBNo)
        {
            string[] arrRst = new string[2];
            string sType = "";
            string sProNum = "";
            string sIsAbout = "";
            string sStrategy = "";
            string strSql = "";
            string[,] arrInfo;
            string[,] arr;
            if (pf.IfNull(ID) == "")
            {
                strSql = "select ID from po_order_b where ordercode='" + EscapeSqlText(mergecode) + "' and invcode='" + EscapeSqlText(invcode) + "'";
                arrInfo = _QueryData(strSql, DBNo);
                if (arrInfo[0, 0] == "0")
                {
                    // GetLongLength(0) counts the status row too, so a value above 2 means at
                    // least two matching order lines. The caller must then pick one and call again
                    // with its ID.
                    if (arrInfo.GetLongLength(0) > 2L)
                    {
                        arrRst[0] = "A";
                        arrRst[1] = "订单中存在多条该产品明细，请选择";
                        return arrRst;
                    }
                    ID = arrInfo[1, 0];
                }
                else if (arrInfo[0, 0] == "1")
                {
                    arrRst[0] = "1"; arrRst[1] = "该订单中不存在商品编码【" + invcode + "】的待收货信息"; return arrRst;
                }
                else
                {
                    arrRst[0] = "-1"; arrRst[1] = "获取商品信息失败"; InLog("获取产品信息失败", "错误信息：" + arrInfo[0, 1] + "\r\nsql语句:" + strSql, userID, DBNo); return arrRst;
                }
            }
            // Reads the item's over-receipt type and amount, its sample flag, and, through the
            // subquery, the customer's sampling setting for the order. Missing flags default to
            // '0' through isnull.
            strSql = "select isnull(isovercharge,'0'),overchargenum,isnull(Issample,'0'),samplenum,(select dbo.getCustIssample(custcode,warehousecode) from po_order_h where ordercode='" + EscapeSqlText(mergecode) + "') from bd_inventory_property where invcode='" + EscapeSqlText(invcode) + "' and warehousecode='" + EscapeSqlText(warehousecode) + "'";
            arr = _QueryData(strSql, DBNo);
            if (arr[0, 0] == "0")
            {
                sType = arr[1, 0];
                sProNum = arr[1, 1];
                sIsAbout = arr[1, 2];
                sStrategy = arr[1, 4];
            }
            else if (arr[0, 0] == "1")
            {
                arrRst[0] = "1"; arrRst[1] = "该商品未维护物流属性，请检查"; return arrRst;
            }
            else
            {
                arrRst[0] = "-1"; arrRst[1] = "查询商品物流属性失败，请重试"; return arrRst;
            }

            string strBuilNum;
            // The allowance is spliced into the HAVING clause as SQL text: type '1' becomes
            // ordernum times the amount over 100, type '2' is the amount itself, and anything else
            // allows nothing extra.
            if (sType == "1")//百分比
            {
                strBuilNum = " (b.ordernum*(" + sProNum + "/100))";
            }
            else if (sType == "2")//数量（数值）
            {
                strBuilNum = sProNum;
            }
            else//不允许超收
            {
                strBuilNum = "0";
            }
            // A row comes back only while ordered minus stored plus allowance exceeds the quantity
            // already on receipts whose status is not '2'. Example with type '2' and amount 5:
            // ordernum 100 and storenum 20 give 85, so open receipts of 80 pass and 85 return "1".
            strSql = "select b.invcode,b.ID  " +
                        "  from  PO_ORDER_H a,  PO_ORDER_B b " +
                        "Where  a.ordercode = b.ordercode " +
                        "and a.warehousecode = '" + EscapeSqlText(warehousecode) + "' " +
                        "and a.ordercode in (select ordercode from WH_MERGEBILL Where warehousecode = '" + EscapeSqlText(warehousecode) + "' and mergecode = '" + EscapeSqlText(mergecode) + "') and b.ID='" + EscapeSqlText(ID) + "' Group by b.invcode,b.ID " +
                        "having sum(b.ordernum-isnull(b.storenum,0)+" + strBuilNum + ")>(select isnull(SUM(num),0) from  wh_receipt where orderbid=b.id and status<>'2') ";
            arr = _QueryData(strSql, DBNo);
            if (arr[0, 0] == "0")
            {
                arrRst[0] = "0"; arrRst[1] = "";
            }
            else if (arr[0, 0] == "1")
            {
                arrRst[0] = "1"; arrRst[1] = "该商品已经收货完成，请更换商品"; InLog("是否收货完成判断", strSql, userID, DBNo);
                return arrRst;
            }
            else
            {
                arrRst[0] = "-1"; arrRst[1] = "检测商品收货状态失败！请重试！"; InLog("检测商品收货状态失败", "错误信息:" + arr[0, 1] + "\r\nsql语句:" + strSql, userID, DBNo);
                return arrRst;
            }
            // Sampling is enforced only when all of these hold: strategy "027" is "1", the
            // customer setting is "Y", and the item's sample flag is not '0'. Then a samplestatus
            // of 'N' (also the default for NULL) blocks receiving.
            Dictionary<string, object> dicStrategy = GetSm_StrategyInfo(warehousecode, DBNo);
            string sIfAbout = pf.GetDictionaryValue(dicStrategy, "027");
            if (sIfAbout == "1")
            {
                if (sStrategy == "Y")//启用商品抽样策略
                {
                    if (sIsAbout != "0")
                    {
                        strSql = "select isnull(samplestatus,'N') from po_order_b where ID='" + EscapeSqlText(ID) + "'";
                        arr = _QueryData(strSql, DBNo);
                        if (arr[0, 0] == "1")
                        {
                            arrRst[0] = "1"; arrRst[1] = "该订单中不存在商品编码【" + invcode + "】的待收货信息"; return arrRst;
                        }
                        else if (arr[0, 0] == "-1")
                        {
                            arrRst[0] = "-1"; arrRst[1] = "获取商品信息失败"; InLog("收货入库，产品扫描，获取商品是否已抽样完成失败", "错误信息:" + arr[0, 1] + "\r\nsql语句:" + strSql, userID, DBNo); return arrRst;
                        }
                        else
                        {
                            if (arr[1, 0] == "N")
                            {
                                arrRst[0] = "1"; arrRst[1] = "该产品尚未抽检完成，不能收货";
                                return arrRst;
                            }
                        }
                    }
                }
            }
            // Also reached when any sampling condition is off, since passing the quantity check is
            // then enough.
            arrRst[0] = "0"; arrRst[1] = "";
            return arrRst;
        }

        /// <summary>
        /// This and the following "_BZ" methods each create a new ExTaskFunction and return its
        /// answer. This class adds no checks of its own.
        /// </summary>
        [WebMethod]
        public string[] GetUnConfirmTask_BZ(string warehouseCode, string operatorCode, string DBNo)
        {
            ExTaskFunction exObj = new ExTaskFunction();
            return exObj.GetUnConfirmTask_BZ(warehouseCode, operatorCode, DBNo);
        }

        /// <summary>
        /// StringArrayToArray converts the helper's result into the string[][] this web method
        /// returns; GetExNewTask_BZ below does the same.
        /// </summary>
        [WebMethod]
        public string[][] GetOccupyTask_BZ(string warehouseCode, string orderCode, string cl054, string cl034, string areaCode, string toolCode, string operatorCode, string DBNo)
        {
            ExTaskFunction exObj = new ExTaskFunction();
            return StringArrayToArray(exObj.GetOccupyTask_BZ(warehouseCode, orderCode, cl054, cl034, areaCode, toolCode, operatorCode, DBNo));
        }

        [WebMethod]
        public string[][] GetExNewTask_BZ(string warehouseCode, string orderCode, string cl054, string cl034, string areaCode, string toolCode, string operatorCode, string DBNo)
        {
            ExTaskFunction exObj = new ExTaskFunction();
            return StringArrayToArray(exObj.GetExNewTask_BZ(warehouseCode, orderCode, cl054, cl034, areaCode, toolCode, operatorCode, DBNo));
        }

        [WebMethod]
        public string[] ReleaseTask_BZ(string warehouseCode, string groupNo, string operatorCode, string DBNo)
        {
            ExTaskFunction exObj = new ExTaskFunction();
            return exObj.ReleaseTask_BZ(warehouseCode, groupNo, operatorCode, DBNo);
        }

        [WebMethod]
        public string[] DoTask_BZ(string warehouseCode, string groupNo, string operatorCode, string DBNo)
        {
            ExTaskFunction exObj = new ExTaskFunction();
            return exObj.DoTask_BZ(warehouseCode, groupNo, operatorCode, DBNo);
        }

        [WebMethod]
        public string[] OccupyTask_BZ(string warehouseCode, string groupNo, string operatorCode, string DBNo)
        {
            ExTaskFunction exObj = new ExTaskFunction();
            return exObj.OccupyTask_BZ(warehouseCode, groupNo, operatorCode, DBNo);
        }

        [WebMethod]
        public string[] Check_WH_PICK_BZ(string warehouseCode, string groupNo, string operatorCode, string DBNo)
        {
            ExTaskFunction exObj = new ExTaskFunction();
            return exObj.Check_WH_PICK_BZ(warehouseCode, groupNo, operatorCode, DBNo);
        }

        [WebMethod]
        public string[] Insert_WH_PICK_OCCUPY_BZ(string warehouseCode, string groupNo, string operatorCode, string DBNo)
        {
            ExTaskFunction exObj = new ExTaskFunction();
            return exObj.Insert_WH_PICK_OCCUPY_BZ(warehouseCode, groupNo, operatorCode, DBNo);
        }

        [WebMethod]
        public string[] GetTaskInfo_BZ(string warehouseCode, string groupNo, string DBNo)
        {
            ExTaskFunction exObj = new ExTaskFunction();
            return exObj.GetTaskInfo_BZ(warehouseCode, groupNo, DBNo);
        }

        /// <summary>
        /// taskNum and num arrive as decimals and are passed on unchanged with the pallet code and
        /// type.
        /// </summary>
        [WebMethod]
        public string[] ConfirmPick_BZ(string warehouseCode, string id, decimal taskNum, decimal num, string palletcode, string type, string operatorCode, string DBNo)
        {
            ExTaskFunction exObj = new ExTaskFunction();
            return exObj.ConfirmPick_BZ(warehouseCode, id, taskNum, num, palletcode, type, operatorCode, DBNo);
        }

    }
}
