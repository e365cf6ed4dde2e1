/*
 * Serves the handheld screens that move stock between locations and change the owner of stock.
 * Most public methods return a two-element string array: [0] is a status code the callers test
 * ('0' success, '1' rejected, '-1' error, 'A' ambiguous or needing confirmation) and [1] holds a
 * message, a value or a JSON row list built by ListResult. Task moves run in stages:
 * GetOccupyTaskInfo claims a task group, ConfirmMoveDown takes the goods onto a transfer pallet
 * and ConfirmMoveUp puts them away. Owner transfers reserve stock per scan in ConfirmTransOwnerOne
 * and move it all in ConfirmTransOwnerTaskOne. The writes of each confirm run in one transaction
 * through ExecTrans.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Globalization;
using Newtonsoft.Json;
using WMSService;
using WmsTools.OrderStatus;

namespace RF.ReceiptStorage
{
    /// <summary>
    /// RF 库内作业: 任务移库(领取、下架、上架)、直接移库(拆分)与转货主(so_transowner_h/b)。
    /// 移库任务状态(wh_task_movegoods.status): m 待启动, 0 已启动(有组号), 1 已领取, 2 已下架(在移库托盘 tpalletcode 上), 3 已完成, X 已取消。
    /// 转货主单状态(so_transowner_h.status): 0 未开始, 1 扫描中(wh_transowner_detail 有已扫未确认明细, 库存已预占 tasknum), 2 已确认。
    /// </summary>
    public class StockFunction
    {
        /// <summary>
        /// Passed to getErrorRowNow together with a caught exception's stack trace, so ExecTrans
        /// can report where in this file a transactional step failed.
        /// </summary>
        private string FileName = "StockFunction.cs";
        private PrivateFunc pf = new PrivateFunc();
        private WMSService.RF.PubFunction pb = new WMSService.RF.PubFunction();
        /// <summary>
        /// Runs the non-transactional queries and the logging. Its _QueryData results are read the
        /// same way throughout: [0,0] '0' means rows were found (data from row 1), '1' means no
        /// rows, and '-1' means failure with the message in [0,1].
        /// </summary>
        private WmsImpl api = new WmsImpl();
        private WMSService.HZ.HzTemplet ht = new WMSService.HZ.HzTemplet();

        /// <summary>
        /// 移库任务明细的查询(a: wh_task_movegoods), 第一个 ? 为仓库
        /// </summary>
        private const string MoveTaskSql = "select a.id,a.groupno,a.orderno,a.billtype,a.status,a.invcode,b.invname,b.invspec,dbo.getunitname(b.unitcode) unitname,"
            + "cast(dbo.getpackage(a.invcode) as float) package,a.yareacode,a.ystoragecode,isnull(a.ypalletcode,'') ypalletcode,a.nareacode,a.nstoragecode,"
            + "isnull(a.npalletcode,'') npalletcode,isnull(a.tpalletcode,'') tpalletcode,a.stockID,cast(a.tasknum as float) tasknum,"
            + "cast(cast(a.tasknum / dbo.getpackage(a.invcode) as decimal(15,2)) as float) tasknumber,cast(isnull(a.realnum,0) as float) realnum,"
            + "cast(isnull(a.realnum,0) - isnull(a.uprealnum,0) as float) leftnum,"
            + "cast(cast((isnull(a.realnum,0) - isnull(a.uprealnum,0)) / dbo.getpackage(a.invcode) as decimal(15,2)) as float) leftnumber,"
            + "isnull(a.producedate,'') producedate,isnull(a.expirydate,'') expirydate,isnull(a.producenum,'') producenum,isnull(a.producenum_in,'') producenum_in,"
            + "isnull(a.producenum_pro,'') producenum_pro,isnull(a.producenum_supplier,'') producenum_supplier,a.y_erp_corp,a.y_erp_warehouseid,"
            + "a.n_erp_corp,a.n_erp_warehouseid,c.ctrstatus,cast(c.qualitydaynum as int) qualitydaynum"
            + " from wh_task_movegoods a,BD_INVENTORYINFO b,BD_INVENTORY_PROPERTY c"
            + " where a.invcode = b.invcode and a.invcode = c.invcode and a.warehousecode = c.warehousecode and a.warehousecode = ?";

        /// <summary>
        /// 库位上商品的可用库存(a: wh_stock), ? 依次为仓库、库位、商品
        /// </summary>
        private const string StockSql = "select a.id,a.invcode,b.invname,b.invspec,dbo.getunitname(b.unitcode) unitname,cast(dbo.getpackage(a.invcode) as float) package,"
            + "a.storagecode,isnull(a.palletcode,'') palletcode,a.storagetype,a.ownercode,a.erp_warehouseid,cast(a.num as float) num,"
            + "cast(a.num - a.tasknum as float) kynum,cast(cast((a.num - a.tasknum) / dbo.getpackage(a.invcode) as decimal(15,2)) as float) kynumber,"
            + "isnull(a.producedate,'') producedate,isnull(a.expirydate,'') expirydate,isnull(a.producenum,'') producenum,isnull(a.producenum_in,'') producenum_in,"
            + "isnull(a.producenum_pro,'') producenum_pro,isnull(a.producenum_supplier,'') producenum_supplier,cast(a.qualitydaynum as int) qualitydaynum,"
            + "isnull(a.freezestatus,'0') freezestatus"
            + " from wh_stock a,BD_INVENTORYINFO b where a.invcode = b.invcode and a.warehousecode = ? and a.storagecode = ? and a.invcode = ? and a.num - a.tasknum > 0";

        /// <summary>
        /// 转货主单明细(a: so_transowner_b), ? 依次为仓库、单号; ninvcode 为转入后的商品编码, 为空时同 invcode
        /// </summary>
        private const string TransOwnerLineSql = "select a.id,a.ordercode,a.invcode,isnull(nullif(a.ninvcode,''),a.invcode) ninvcode,b.invname,b.invspec,"
            + "dbo.getunitname(b.unitcode) unitname,cast(dbo.getpackage(a.invcode) as float) package,cast(a.ordernum as float) ordernum,cast(a.realnum as float) realnum,"
            + "cast(a.ordernum - a.realnum as float) leftnum,cast(cast((a.ordernum - a.realnum) / dbo.getpackage(a.invcode) as decimal(15,2)) as float) leftnumber,"
            + "a.erp_corp,a.erp_warehouseid,a.erp_corp_in,a.erp_warehouseid_in,isnull(a.producenum,'') producenum,isnull(a.producedate,'') producedate,"
            + "isnull(a.expirydate,'') expirydate,c.ctrstatus,cast(c.qualitydaynum as int) qualitydaynum,isnull(c.Isproducenum_in,'N') Isproducenum_in,"
            + "isnull(c.Isproducenum_Pro,'N') Isproducenum_Pro,isnull(c.Isproducenum_supplier,'N') Isproducenum_supplier,isnull(c.ctrdate,'N') ctrdate"
            + " from so_transowner_b a,BD_INVENTORYINFO b,BD_INVENTORY_PROPERTY c"
            + " where a.invcode = b.invcode and a.invcode = c.invcode and c.warehousecode = ? and a.ordercode = ?";

        #region 任务移库

        /// <summary>
        /// 获取移库(下架)任务: 先取本人已领取未下架的任务组, 没有则领取一个已启动的任务组; 返回该组本人的任务明细(JSON)
        /// </summary>
        public string[] GetOccupyTaskInfo(string warehouseCode, string areaCode, string groupno, string billType, string operatorCode, string DBNo)
        {
            string[] result = new string[2];
            string sqlWhere = string.Empty;
            // Parameter values follow the order of the '?' marks: warehouse and bill type first,
            // then the optional area and group filters in the same order that sqlWhere grows. Both
            // group queries below reuse this order.
            List<object> values = new List<object>();
            values.Add(warehouseCode);
            values.Add(billType);
            if (areaCode != string.Empty)
            {
                sqlWhere += " and yareacode = ?";
                values.Add(areaCode);
            }
            if (groupno != string.Empty)
            {
                sqlWhere += " and groupno = ?";
                values.Add(groupno);
            }

            //本人已领取的任务组
            List<object> heldValues = new List<object>(values);
            // Copied so that the operator value can follow the shared filters in the held-group
            // query, while values stays unchanged for the unclaimed-group query.
            heldValues.Add(operatorCode);
            // Looks first for a group this operator has already claimed (status '1'), so reopening
            // the screen resumes that group instead of claiming another one. The lowest group
            // number wins.
            string sql = "select top 1 groupno from wh_task_movegoods where warehousecode = ? and billtype = ?" + sqlWhere + " and status = '1' and downman = ? order by groupno";
            string[,] retArray = api._QueryData(sql, DBNo, heldValues.ToArray());
            if (retArray[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "查询移库任务失败,请重试";
                api.InLog("获取移库任务,查询已领取的任务失败", "错误信息:" + retArray[0, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                return result;
            }

            string taskGroup = string.Empty;
            // A result of '1' (nothing held) falls through to claiming a new group.
            if (retArray[0, 0] == "0")
            {
                taskGroup = retArray[1, 0];
            }
            else
            {
                // Takes the lowest-numbered group still at status '0' that matches the same area
                // and group filters.
                sql = "select top 1 groupno from wh_task_movegoods where warehousecode = ? and billtype = ?" + sqlWhere + " and status = '0' order by groupno";
                retArray = api._QueryData(sql, DBNo, values.ToArray());
                // A '1' here means no group is waiting, and it is reported as a rejection rather
                // than an error.
                if (retArray[0, 0] == "1")
                {
                    result[0] = "1";
                    result[1] = "未找到待下架的移库任务,请检查";
                    return result;
                }
                else if (retArray[0, 0] == "-1")
                {
                    result[0] = "-1";
                    result[1] = "查询移库任务失败,请重试";
                    api.InLog("获取移库任务,查询待领取的任务失败", "错误信息:" + retArray[0, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                    return result;
                }
                taskGroup = retArray[1, 0];

                //领取任务组: 只领取仍为已启动的任务
                sql = "update wh_task_movegoods set status = '1',downman = ? where warehousecode = ? and groupno = ? and billtype = ? and status = '0'";
                // The claim covers every status '0' row of the group for this bill type in the
                // warehouse, whatever areaCode was. The status '0' condition leaves rows that
                // others have already taken unchanged.
                string[] execResult = api.ExecSQL(sql, DBNo, operatorCode, warehouseCode, taskGroup, billType);
                if (execResult[0] != "0")
                {
                    result[0] = "-1";
                    result[1] = "领取移库任务失败,请重试";
                    api.InLog("领取移库任务失败", "错误信息:" + execResult[1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                    return result;
                }
            }

            // Lists only this operator's status '1' rows of the group. MoveTaskSql's first '?' is
            // the warehouse, followed here by the group and the operator. Its tasknumber is
            // tasknum divided by the package size: for example, 30 units with a package of 12 show
            // 2.5.
            sql = MoveTaskSql + " and a.groupno = ? and a.status = '1' and a.downman = ? order by a.orderno";
            return ListResult(api.QueryDataList(sql, DBNo, warehouseCode, taskGroup, operatorCode), "未找到待下架的移库任务,请检查", "获取移库任务明细失败", sql, operatorCode, DBNo);
        }

        /// <summary>
        /// 下架扫描条码: 条码须对应已领取任务的商品, 返回商品编码
        /// </summary>
        public string[] GetMoveInvcodeInfo(string warehouseCode, string id, string barCode, string DBNo)
        {
            // Limits the barcode's item codes to the item of the given task row, and only while
            // that row is claimed (status '1').
            return GetInvcodeInScope(barCode, "select invcode from wh_task_movegoods where warehousecode = ? and id = ? and status = '1'", DBNo, warehouseCode, id);
        }

        /// <summary>
        /// 检查移库托盘: 托盘须存在, 已占用时只能是本任务组已下架到该托盘的
        /// </summary>
        public string[] CheckMoveDownPalletCode(string warehouseCode, string groupno, string palletCode, string DBNo)
        {
            string[] result = new string[2];
            string sql = "select usestatus from BD_PALLETINFO where palletcode = ?";
            string[,] retArray = api._QueryData(sql, DBNo, palletCode);
            // An unknown pallet is rejected before its use status is looked at.
            if (retArray[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "未找到该托盘信息,请检查";
                return result;
            }
            else if (retArray[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "校检托盘信息出错,请重试";
                api.InLog("检查移库托盘失败", "错误信息:" + retArray[0, 1] + "\r\nsql语句:" + sql, "", DBNo);
                return result;
            }

            // A pallet not marked unused can still serve this group: it passes when some row of
            // the same group was already taken down onto it (status '2'). This lets one group load
            // several tasks onto one transfer pallet.
            if (retArray[1, 0].Trim() != ClsStatus.UseStatus.unUsed)
            {
                sql = "select top 1 id from wh_task_movegoods where warehousecode = ? and groupno = ? and tpalletcode = ? and status = '2'";
                retArray = api._QueryData(sql, DBNo, warehouseCode, groupno, palletCode);
                // No such row means the pallet is held by something other than this group.
                if (retArray[0, 0] == "1")
                {
                    result[0] = "1";
                    result[1] = "该托盘已被其他任务占用,请更换托盘";
                    return result;
                }
                else if (retArray[0, 0] == "-1")
                {
                    result[0] = "-1";
                    result[1] = "校检托盘任务占用出错,请重试";
                    api.InLog("检查移库托盘任务占用失败", "错误信息:" + retArray[0, 1] + "\r\nsql语句:" + sql, "", DBNo);
                    return result;
                }
            }

            result[0] = "0";
            return result;
        }

        /// <summary>
        /// 确认移库下架: 源库存减少实下数量并释放任务预占数量, 任务记实下数量与移库托盘, 状态改为 2
        /// </summary>
        public string[] ConfirmMoveDown(string warehouseCode, string id, string palletCode, string palletCodeCheck, string stockId, decimal taskNum, decimal num, string operatorCode, string DBNo)
        {
            string[] result = new string[2];
            // num is the quantity actually taken down, and taskNum is the task quantity shown on
            // the handheld. For example, taskNum 10 accepts any num from just above 0 up to 10.
            if (num <= 0 || num > taskNum)
            {
                result[0] = "1";
                result[1] = "下架数量必须大于0且不能大于任务数量,请检查";
                return result;
            }
            if (palletCode == string.Empty)
            {
                result[0] = "1";
                result[1] = "请扫描移库托盘";
                return result;
            }

            // Reads the task again, so the checks below compare the handheld's values with the
            // current row.
            string sql = "select status,stockID,cast(tasknum as float),isnull(ypalletcode,''),groupno,billtype from wh_task_movegoods where warehousecode = ? and id = ?";
            string[,] retArray = api._QueryData(sql, DBNo, warehouseCode, id);
            if (retArray[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "移库任务不存在,请检查";
                return result;
            }
            else if (retArray[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "校检移库任务失败,请重试";
                api.InLog("确认移库下架,查询任务失败", "错误信息:" + retArray[0, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                return result;
            }
            // Only claimed tasks (status '1') can be taken down. A task already at '2' or later is
            // refused here, and again by the guarded update inside the transaction.
            if (retArray[1, 0] != "1")
            {
                result[0] = "1";
                result[1] = "该移库任务不是待下架状态,请刷新后重试";
                return result;
            }
            // The stockId and taskNum sent by the handheld must still match the row. A change
            // since the list was loaded rejects the call. The float text is parsed with the
            // invariant culture, so a decimal point reads the same under any server locale.
            if (retArray[1, 1] != stockId || decimal.Parse(retArray[1, 2], NumberStyles.Float, CultureInfo.InvariantCulture) != taskNum)
            {
                result[0] = "1";
                result[1] = "移库任务信息已变化,请刷新后重试";
                return result;
            }
            // The source pallet is checked only when the task has one. palletCodeCheck is the
            // pallet the operator scanned at the source location.
            if (retArray[1, 3] != string.Empty && retArray[1, 3] != palletCodeCheck)
            {
                result[0] = "1";
                result[1] = "下架托盘与任务托盘不符,请检查";
                return result;
            }
            string groupno = retArray[1, 4];
            // Decides the stock change type written by GetStockChangeSQL in the transaction below.
            string changeType = GetStockChangeType(retArray[1, 5]);

            // Applies the same transfer-pallet rules as the separate pallet check, so a stale scan
            // cannot skip them. result is replaced here and rebuilt on success.
            result = CheckMoveDownPalletCode(warehouseCode, groupno, palletCode, DBNo);
            if (result[0] != "0")
            {
                return result;
            }

            sql = "select cast(num as float) from wh_stock where id = ?";
            retArray = api._QueryData(sql, DBNo, stockId);
            // A missing stock row counts as insufficient stock, as does a row holding less than
            // num.
            if (retArray[0, 0] == "1" || (retArray[0, 0] == "0" && decimal.Parse(retArray[1, 0], NumberStyles.Float, CultureInfo.InvariantCulture) < num))
            {
                result[0] = "1";
                result[1] = "库存数量不足,请检查";
                return result;
            }
            else if (retArray[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "校检库存信息失败,请重试";
                api.InLog("确认移库下架,查询库存失败", "错误信息:" + retArray[0, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                return result;
            }

            string[] execResult = ExecTrans(DBNo, trans =>
            {
                // The stock loses the quantity taken but releases the whole task reservation. For
                // example, taskNum 10 and num 8 lower num by 8 and tasknum by 10, and the task
                // records realnum 8.
                Exec(trans, "update wh_stock set num = num - ?,tasknum = tasknum - ? where id = ?", num, taskNum, stockId);
                // Logs a negative stock change against the task id. The final '0' is the flag used
                // for existing stock rows; '1' follows inserts of new rows.
                Exec(trans, pf.GetStockChangeSQL(-num, id, stockId, changeType, "0"));
                // Guarded by status '1'. If another session moved the task on first, no row
                // changes, and the exception rolls back the stock update above.
                if (Exec(trans, "update wh_task_movegoods set realnum = ?,tpalletcode = ?,downman = ?,downdate = convert(varchar(10),getdate(),120),downtime = convert(varchar(8),getdate(),108),status = '2' where id = ? and status = '1'",
                    num, palletCode, operatorCode, id) == 0)
                {
                    throw new Exception("移库任务" + id + "不是待下架状态");
                }
                // The transfer pallet is marked in use ('1'). ConfirmMoveUp frees it once no
                // taken-down row remains on it.
                Exec(trans, "update BD_PALLETINFO set usestatus = '1' where palletcode = ?", palletCode);
            });
            if (execResult[0] != "0")
            {
                result[0] = "-1";
                result[1] = "确认移库下架失败,请重试";
                api.InLog("确认移库下架失败", "错误信息:" + execResult[1] + "\r\n任务ID:" + id, operatorCode, DBNo);
                return result;
            }

            result[0] = "0";
            result[1] = "下架成功";
            return result;
        }

        /// <summary>
        /// 获取移库上架任务: 已下架(状态 2)的任务, 指定组号时取该组, 否则取本人下架的
        /// </summary>
        public string[] GetOccupyTaskInfo_tj(string warehouseCode, string areaCode, string billType, string groupno, string operatorCode, string DBNo)
        {
            List<object> values = new List<object>();
            values.Add(warehouseCode);
            values.Add(billType);
            string sql = MoveTaskSql + " and a.billtype = ? and a.status = '2'";
            // When a group is given, every taken-down row of that group is shown, whoever took it
            // down. Without a group, only the operator's own rows are listed.
            if (groupno != string.Empty)
            {
                sql += " and a.groupno = ?";
                values.Add(groupno);
            }
            else
            {
                sql += " and a.downman = ?";
                values.Add(operatorCode);
            }
            // The area filter here is the destination area (nareacode), unlike the source area
            // (yareacode) used when claiming.
            if (areaCode != string.Empty)
            {
                sql += " and a.nareacode = ?";
                values.Add(areaCode);
            }
            // Sorted by transfer pallet, so the rows on the same pallet come together.
            sql += " order by a.tpalletcode,a.orderno";
            return ListResult(api.QueryDataList(sql, DBNo, values.ToArray()), "未找到待上架的移库任务,请检查", "获取移库上架任务失败", sql, operatorCode, DBNo);
        }

        /// <summary>
        /// 获取移库托盘上待上架的任务明细
        /// </summary>
        public string[] GetMoveTaskUpInfo(string warehouseCode, string tpalletcode, string billType, string operatorCode, string DBNo)
        {
            // Lists only taken-down rows (status '2') on that transfer pallet, including rows that
            // are already partly put away.
            string sql = MoveTaskSql + " and a.tpalletcode = ? and a.billtype = ? and a.status = '2' order by a.orderno";
            return ListResult(api.QueryDataList(sql, DBNo, warehouseCode, tpalletcode, billType), "该托盘没有待上架的移库任务,请检查", "获取移库托盘上架明细失败", sql, operatorCode, DBNo);
        }

        /// <summary>
        /// 上架扫描条码: 条码须对应移库托盘上待上架任务的商品, 返回商品编码
        /// </summary>
        public string[] GetMoveUpInvcodeInfo(string warehouseCode, string palletCode, string barCode, string DBNo)
        {
            // The scope is every item on the transfer pallet still at status '2', so the code is
            // accepted whoever took the goods down.
            return GetInvcodeInScope(barCode, "select invcode from wh_task_movegoods where warehousecode = ? and tpalletcode = ? and status = '2'", DBNo, warehouseCode, palletCode);
        }

        /// <summary>
        /// 获取移库托盘上某商品的各批次上架任务; isOnly 时只取本人下架的任务
        /// </summary>
        public string[] getMoveTaskUp(string warehouseCode, string palletCode, string invCode, string billType, string operatorCode, bool isOnly, string DBNo)
        {
            List<object> values = new List<object>();
            values.Add(warehouseCode);
            values.Add(palletCode);
            values.Add(invCode);
            values.Add(billType);
            // Keeps only rows with something left to put away. leftnum is realnum minus uprealnum:
            // for example, realnum 30 and uprealnum 12 leave 18, which with a package of 12 shows
            // 1.5 as leftnumber.
            string sql = MoveTaskSql + " and a.tpalletcode = ? and a.invcode = ? and a.billtype = ? and a.status = '2' and isnull(a.realnum,0) - isnull(a.uprealnum,0) > 0";
            if (isOnly)
            {
                sql += " and a.downman = ?";
                values.Add(operatorCode);
            }
            sql += " order by a.orderno";
            return ListResult(api.QueryDataList(sql, DBNo, values.ToArray()), "托盘中没有该商品的待上架任务,请检查", "获取批次上架任务失败", sql, operatorCode, DBNo);
        }

        /// <summary>
        /// 确认移库上架: 校验上架库位, 目标库存增加(无则新建), 任务累加上架数量, 全部上架后状态改为 3, 移库托盘空了即释放
        /// </summary>
        public string[] ConfirmMoveUp(string warehouseCode, string palletCode, string storageCode, string id, string produceDate, string expiryDate, string produceNum, string storageType, string invCode, string package, string qualityDayNum, decimal taskNum, decimal num, string operatorCode, string DBNo, string producenum_in, string producenum_pro, string producenum_supplier, string erp_warehouseid, string palletCode_tmp)
        {
            string[] result = new string[2];
            // taskNum here is the quantity still to be put away for the row, not the original task
            // quantity, so partial put-aways are allowed.
            if (num <= 0 || num > taskNum)
            {
                result[0] = "1";
                result[1] = "上架数量必须大于0且不能大于待上架数量,请检查";
                return result;
            }

            // The owner falls back to the task's ownercode when n_erp_corp is null. ystoragecode
            // is passed to CheckInStock as the source location.
            string sql = "select status,cast(isnull(realnum,0) - isnull(uprealnum,0) as float),isnull(tpalletcode,''),isnull(n_erp_corp,ownercode),ystoragecode,billtype,invcode from wh_task_movegoods where warehousecode = ? and id = ?";
            string[,] retArray = api._QueryData(sql, DBNo, warehouseCode, id);
            if (retArray[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "移库任务不存在,请检查";
                return result;
            }
            else if (retArray[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "校检移库任务失败,请重试";
                api.InLog("确认移库上架,查询任务失败", "错误信息:" + retArray[0, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                return result;
            }
            if (retArray[1, 0] != "2")
            {
                result[0] = "1";
                result[1] = "该移库任务不是待上架状态,请刷新后重试";
                return result;
            }
            // palletCode_tmp is the transfer pallet the goods were taken down onto. palletCode is
            // the pallet at the destination, and it may be empty.
            if (retArray[1, 2] != palletCode_tmp || retArray[1, 6] != invCode)
            {
                result[0] = "1";
                result[1] = "移库托盘或商品与任务不符,请检查";
                return result;
            }
            // The remaining quantity must be unchanged since the handheld loaded it, so two
            // put-aways of the same row cannot both pass on stale figures.
            if (decimal.Parse(retArray[1, 1], NumberStyles.Float, CultureInfo.InvariantCulture) != taskNum)
            {
                result[0] = "1";
                result[1] = "待上架数量已变化,请刷新后重试";
                return result;
            }
            string ownerCode = retArray[1, 3];
            string changeType = GetStockChangeType(retArray[1, 5]);

            // The destination checks are delegated to CheckInStock with the task's owner and the
            // caller's ERP warehouse. Any result other than '0' is returned unchanged.
            string[] checkResult = api.CheckInStock(warehouseCode, ownerCode, erp_warehouseid, retArray[1, 4], storageCode, palletCode, invCode, taskNum, num, produceNum, expiryDate, "moveStock", DBNo, "zh_cn", producenum_in, producenum_pro, producenum_supplier, "");
            if (checkResult[0] != "0")
            {
                return checkResult;
            }
            // A destination pallet is allowed only when the caller's storage type is type02.
            if (palletCode != string.Empty && storageType != ClsStatus.StorageType.type02)
            {
                result[0] = "1";
                result[1] = "该库位无法放置托盘,请检查";
                return result;
            }
            // An empty shelf life becomes '0' because it is written into a new stock row.
            if (qualityDayNum == string.Empty)
            {
                qualityDayNum = "0";
            }

            string[] execResult = ExecTrans(DBNo, trans =>
            {
                // Looks for an existing stock row with the same owner, item, location, pallet,
                // batch fields and ERP warehouse. An empty string matches a null column through
                // isnull.
                string stockId = GetFirstValue(trans, "select top 1 id from WH_STOCK where warehousecode = ? and ownercode = ? and invcode = ? and storagecode = ? and isnull(palletcode,'') = ?"
                    + " and isnull(producedate,'') = ? and isnull(expirydate,'') = ? and isnull(producenum,'') = ? and erp_warehouseid = ?"
                    + " and isnull(producenum_in,'') = ? and isnull(producenum_pro,'') = ? and isnull(producenum_supplier,'') = ?",
                    warehouseCode, ownerCode, invCode, storageCode, palletCode, produceDate, expiryDate, produceNum, erp_warehouseid, producenum_in, producenum_pro, producenum_supplier);
                if (stockId != string.Empty)
                {
                    // Merges into the found row. Only num changes, so that row's tasknum stays as
                    // it was.
                    Exec(trans, "update WH_STOCK set num = isnull(num,0) + ? where id = ?", num, stockId);
                    Exec(trans, pf.GetStockChangeSQL(num, id, stockId, changeType, "0"));
                }
                else
                {
                    //批次号(inbatch)与容器信息沿用源库存
                    Exec(trans, "insert into WH_STOCK(ownercode,warehousecode,storagecode,palletcode,storagetype,inbatch,invcode,num,tasknum,package,qualitydaynum,"
                        + "producedate,expirydate,producenum,freezestatus,areacode,erp_warehouseid,producenum_in,producenum_pro,producenum_supplier,ContainerType,ContainerCnt,ripeness)"
                        + " select ?,warehousecode,?,?,?,(select inbatch from wh_stock where id = a.stockID),invcode,?,0,?,?,?,?,?,'0',"
                        + "(select areacode from bd_storageinfo where warehousecode = a.warehousecode and storagecode = ?),?,?,?,?,ContainerType,ContainerCnt,ripeness"
                        + " from wh_task_movegoods a where id = ?",
                        ownerCode, storageCode, palletCode, storageType, num, package, qualityDayNum, produceDate, expiryDate, produceNum, storageCode, erp_warehouseid,
                        producenum_in, producenum_pro, producenum_supplier, id);
                    // The new row's id is taken as the largest id in wh_stock, read inside the
                    // same transaction right after the insert above. That insert copies inbatch
                    // from the source stock and the container fields from the task.
                    stockId = GetFirstValue(trans, "select max(ID) from wh_stock");
                    // The flag '1' marks the stock change as belonging to a newly created row.
                    Exec(trans, pf.GetStockChangeSQL(num, id, stockId, changeType, "1"));
                }

                // Adds num to uprealnum and records the destination. The update is guarded by
                // status '2', so a task completed in the meantime throws and rolls back the stock
                // change.
                if (Exec(trans, "update wh_task_movegoods set nstoragecode = ?,npalletcode = ?,nareacode = (select areacode from bd_storageinfo where warehousecode = wh_task_movegoods.warehousecode and storagecode = ?),"
                    + "n_erp_warehouseid = ?,uprealnum = isnull(uprealnum,0) + ?,upman = ?,up_date = convert(varchar(10),getdate(),120),uptime = convert(varchar(8),getdate(),108) where id = ? and status = '2'",
                    storageCode, palletCode, storageCode, erp_warehouseid, num, operatorCode, id) == 0)
                {
                    throw new Exception("移库任务" + id + "不是待上架状态");
                }
                // Completes the task once everything taken down has been put away. For example,
                // realnum 10 put away as 4 and then 6 reaches uprealnum 10, and status becomes '3'
                // on the second call.
                Exec(trans, "update wh_task_movegoods set status = '3' where id = ? and isnull(uprealnum,0) >= isnull(realnum,0)", id);

                // A destination pallet becomes in use.
                if (palletCode != string.Empty)
                {
                    Exec(trans, "update BD_PALLETINFO set usestatus = '1' where palletcode = ?", palletCode);
                }
                // The transfer pallet is released only when it differs from the destination pallet
                // and no status '2' row remains on it. This check runs after the status '3'
                // update, so the row just finished no longer holds the pallet.
                if (palletCode_tmp != string.Empty && palletCode_tmp != palletCode)
                {
                    Exec(trans, "update BD_PALLETINFO set usestatus = '0' where palletcode = ? and not exists (select id from wh_task_movegoods where tpalletcode = ? and status = '2')", palletCode_tmp, palletCode_tmp);
                }
            });
            if (execResult[0] != "0")
            {
                result[0] = "-1";
                result[1] = "确认移库上架失败,请重试";
                api.InLog("确认移库上架失败", "错误信息:" + execResult[1] + "\r\n任务ID:" + id, operatorCode, DBNo);
                return result;
            }

            result[0] = "0";
            result[1] = "上架成功";
            return result;
        }

        #endregion

        #region 直接移库(拆分)

        /// <summary>
        /// 移库-拆分扫描条码: 条码须对应库位(托盘)上有可用库存的商品, 返回该商品在库位(托盘)上的各批次库存(JSON)
        /// </summary>
        public string[] GetMoveOneInvcodeInfo(string warehouseCode, string palletCode, string storageCode, string barCode, string DBNo)
        {
            // The scope is items with available stock (num minus tasknum above zero) at the
            // location and pallet. An empty palletCode matches stock that has no pallet.
            string[] result = GetInvcodeInScope(barCode, "select invcode from wh_stock where warehousecode = ? and storagecode = ? and isnull(palletcode,'') = ? and num - tasknum > 0", DBNo, warehouseCode, storageCode, palletCode);
            // An 'A' result (several items share the barcode) is returned as it is, with the first
            // item code, instead of the stock list.
            if (result[0] != "0")
            {
                return result;
            }
            // Parameters follow StockSql's warehouse, location and item, then the pallet. Batches
            // are listed with the oldest production date first.
            string sql = StockSql + " and isnull(a.palletcode,'') = ? order by a.producedate,a.producenum";
            return ListResult(api.QueryDataList(sql, DBNo, warehouseCode, storageCode, result[1], palletCode), "该库位没有该商品的可用库存,请检查", "移库-拆分获取库存信息失败", sql, "", DBNo);
        }

        /// <summary>
        /// 根据存储单元(库位、商品、批次、ERP仓库)获取未冻结的可用库存量及其箱数
        /// </summary>
        public string[,] GetKyNum_erpwarehouseid(string warehouseCode, string storageCode, string invCode, string produceDate, string expiryDate, string produceNum, string erp_warehouseid, string DBNo)
        {
            // The first '?' is the item for the package lookup in the select list, so invCode is
            // passed twice. A sum over no rows is null, and isnull turns it into 0, so one row
            // comes back even without stock. For example, 25 available with a package of 12 gives
            // kynumber 2.08.
            string sql = "select cast(isnull(sum(num - tasknum),0) as float) kynum,cast(cast(isnull(sum(num - tasknum),0) / dbo.getpackage(?) as decimal(15,2)) as float) kynumber"
                + " from wh_stock where warehousecode = ? and storagecode = ? and invcode = ? and isnull(producedate,'') = ? and isnull(expirydate,'') = ? and isnull(producenum,'') = ?"
                + " and erp_warehouseid = ? and isnull(freezestatus,'0') = '0'";
            // The '$@$' mark in a batch field becomes an empty string, so it matches null or empty
            // columns.
            string[,] retArray = api._QueryData(sql, DBNo, invCode, warehouseCode, storageCode, invCode, EmptyMark(produceDate), EmptyMark(expiryDate), EmptyMark(produceNum), erp_warehouseid);
            if (retArray[0, 0] == "-1")
            {
                api.InLog("根据存储单元获取库存量失败", "错误信息:" + retArray[0, 1] + "\r\nsql语句:" + sql, "", DBNo);
                // The technical message is logged and replaced with a user message, while [0,0]
                // stays '-1'.
                retArray[0, 1] = "查询库存数量失败,请重试";
            }
            return retArray;
        }

        /// <summary>
        /// 移库-拆分确认: 校验上架库位后立即移库(create_movetask.CreateMoveTask_ErpwarehouseID)
        /// </summary>
        public string[] ConfirmMoveOne(string warehouseCode, string storageCodeSour, string palletCodeSour, string storageCodeDesc, string palletCodeDesc, string storageTypeDesc, string package, string qualityDayNum, string erp_corpDesc, string invCode, string produceDate, string produceNum, string expiryDate, decimal num, string operatorCode, string DBNo, string Language, string erp_warehouseid, string producenum_in, string producenum_Pro, string producenum_supplier, string erp_warehouseid_up)
        {
            // num is passed as both the task quantity and the actual quantity. The batch values go
            // through EmptyMark for this check. erp_warehouseid_up is the destination's ERP
            // warehouse.
            string[] result = api.CheckInStock(warehouseCode, erp_corpDesc, erp_warehouseid_up, storageCodeSour, storageCodeDesc, palletCodeDesc, invCode, num, num,
                EmptyMark(produceNum), EmptyMark(expiryDate), "moveStock", DBNo, Language, EmptyMark(producenum_in), EmptyMark(producenum_Pro), EmptyMark(producenum_supplier), "");
            if (result[0] != "0")
            {
                return result;
            }

            // The move itself is done by CreateMoveTask_ErpwarehouseID, which receives the batch
            // values unconverted. Its result is returned as it is.
            return api.CreateMoveTask_ErpwarehouseID(warehouseCode, erp_corpDesc, invCode, storageCodeSour, palletCodeSour, storageCodeDesc, palletCodeDesc, num, num,
                operatorCode, produceDate, expiryDate, produceNum, storageTypeDesc, package, qualityDayNum, DBNo, erp_warehouseid, producenum_in, producenum_Pro, producenum_supplier, erp_warehouseid_up);
        }

        #endregion

        #region 转货主

        /// <summary>
        /// 检查转货主单: 单据须存在且未确认(状态 0/1), 返回单据表头(JSON)
        /// </summary>
        public string[] checkOrder(string warehouseCode, string orderCode, string DBNo)
        {
            string[] result = new string[2];
            string sql = "select ordercode,ownercode,erp_warehouseid,ownercode_in,erp_warehouseid_in,status,dbo.getdefaultdesc(status,'00000074','zh_cn') statusname"
                + " from so_transowner_h where warehousecode = ? and ordercode = ?";
            List<Dictionary<string, object>> list = api.QueryDataList(sql, DBNo, warehouseCode, orderCode);
            // A list with a single entry holds only the status entry (no rows, or an error), which
            // ListResult turns into the message. Otherwise list[1] is the header row.
            if (list.Count == 1)
            {
                return ListResult(list, "单据【" + orderCode + "】不存在,请检查", "检查转货主单失败", sql, "", DBNo);
            }
            string status = pf.GetDictionaryValue(list[1], "status");
            // Status '0' (not started) and '1' (scanning) may continue. Any other status is
            // refused with its description.
            if (status != "0" && status != "1")
            {
                result[0] = "1";
                result[1] = "该单据状态为【" + pf.GetDictionaryValue(list[1], "statusname") + "】,不能转货主";
                return result;
            }
            // The empty messages are never shown here, because the list has rows.
            return ListResult(list, string.Empty, string.Empty, sql, "", DBNo);
        }

        /// <summary>
        /// 扫描条码获取单据中该商品的待转移明细(JSON)
        /// </summary>
        public string[] GetTransOwnerTaskInfo(string warehouseCode, string orderCode, string barCode, string DBNo)
        {
            // The same lookup, without restricting it to one line.
            return GetTransOwnerTaskInfo_New(warehouseCode, orderCode, barCode, string.Empty, DBNo);
        }

        /// <summary>
        /// 扫描条码获取单据中该商品的待转移明细(JSON), id 不为空时只取该明细
        /// </summary>
        public string[] GetTransOwnerTaskInfo_New(string warehouseCode, string orderCode, string barCode, string id, string DBNo)
        {
            // The scope is every item of the order, including fully transferred lines. Those lines
            // are filtered out by the left-quantity condition below.
            string[] result = GetInvcodeInScope(barCode, "select invcode from so_transowner_b where ordercode = ?", DBNo, orderCode);
            if (result[0] != "0")
            {
                return result;
            }
            List<object> values = new List<object>();
            values.Add(warehouseCode);
            values.Add(orderCode);
            values.Add(result[1]);
            // Keeps only lines with something left (ordernum minus realnum above zero). realnum
            // already includes scanned quantities that are not yet confirmed.
            string sql = TransOwnerLineSql + " and a.invcode = ? and a.ordernum - a.realnum > 0";
            if (id != string.Empty)
            {
                sql += " and a.id = ?";
                values.Add(id);
            }
            sql += " order by a.id";
            return ListResult(api.QueryDataList(sql, DBNo, values.ToArray()), "该商品在单据中没有待转移的明细,请检查", "获取转货主明细失败", sql, "", DBNo);
        }

        /// <summary>
        /// 检查源库位: 库位须存在且未冻结, 并有该明细转出货主、ERP仓库的可用库存(批次项非空时按批次); 返回可用数量
        /// </summary>
        public string[] checkStorageCode(string warehouseCode, string storageCode, string orderCode, string invCode, string produceDate, string expiryDate, string produceNum, string producenum_in, string producenum_pro, string producenum_supplier, string bproducedate, string eproducedate, string id, string DBNo)
        {
            string[] result = new string[2];
            string sql = "select isnull(freezestatus,'0') from bd_storageinfo where warehousecode = ? and storagecode = ?";
            string[,] retArray = api._QueryData(sql, DBNo, warehouseCode, storageCode);
            if (retArray[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "库位信息不存在,请检查";
                return result;
            }
            else if (retArray[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "校检库位信息失败,请重试";
                api.InLog("转货主检查库位失败", "错误信息:" + retArray[0, 1] + "\r\nsql语句:" + sql, "", DBNo);
                return result;
            }
            // A frozen location rejects the scan before any stock is looked at. A null freeze
            // status counts as '0'.
            if (retArray[1, 0] == ClsStatus.FreezeStatus.Freezed)
            {
                result[0] = "1";
                result[1] = "该库位已被冻结,请检查";
                return result;
            }

            // The line supplies the outgoing owner (erp_corp) and the ERP warehouse that the
            // source stock must belong to.
            sql = "select erp_corp,erp_warehouseid from so_transowner_b where ordercode = ? and id = ? and invcode = ?";
            retArray = api._QueryData(sql, DBNo, orderCode, id, invCode);
            if (retArray[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "单据中不存在该商品明细,请检查";
                return result;
            }
            else if (retArray[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "校检单据明细失败,请重试";
                api.InLog("转货主检查库位,查询单据明细失败", "错误信息:" + retArray[0, 1] + "\r\nsql语句:" + sql, "", DBNo);
                return result;
            }

            // The values must follow the order of the '?' marks: warehouse, location, item, owner
            // and ERP warehouse, then whatever GetBatchFilter appends.
            List<object> values = new List<object>();
            values.Add(warehouseCode);
            values.Add(storageCode);
            values.Add(invCode);
            values.Add(retArray[1, 0]);
            values.Add(retArray[1, 1]);
            // Sums only unfrozen available stock. The total covers all pallets at the location.
            sql = "select cast(isnull(sum(a.num - a.tasknum),0) as float) from wh_stock a where a.warehousecode = ? and a.storagecode = ? and a.invcode = ? and a.ownercode = ? and a.erp_warehouseid = ?"
                + " and a.num - a.tasknum > 0 and isnull(a.freezestatus,'0') = '0'"
                + GetBatchFilter(values, produceDate, expiryDate, produceNum, producenum_in, producenum_pro, producenum_supplier, bproducedate, eproducedate);
            retArray = api._QueryData(sql, DBNo, values.ToArray());
            if (retArray[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "校检库存信息失败,请重试";
                api.InLog("转货主检查库位,查询库存失败", "错误信息:" + retArray[0, 1] + "\r\nsql语句:" + sql, "", DBNo);
                return result;
            }
            // A zero total rejects the location, even when the location itself is valid.
            if (decimal.Parse(retArray[1, 0], NumberStyles.Float, CultureInfo.InvariantCulture) <= 0)
            {
                result[0] = "1";
                result[1] = "该库位没有可转移的库存,请检查";
                return result;
            }

            result[0] = "0";
            // The available quantity is returned as text in [1].
            result[1] = retArray[1, 0];
            return result;
        }

        /// <summary>
        /// 扫描条码获取源库位上可转移的库存(JSON): 库存货主、ERP仓库须与单据中该商品的待转移明细一致, 批次项非空时按批次
        /// </summary>
        public string[] GetTransOwnerInvcodeInfoByBarcode(string warehouseCode, string orderCode, string barCode, string storageCode, string produceDate, string expiryDate, string produceNum, string producenum_in, string producenum_pro, string producenum_supplier, string bproducedate, string eproducedate, string DBNo)
        {
            // The scope is the items of the order that still have an open line.
            string[] result = GetInvcodeInScope(barCode, "select invcode from so_transowner_b where ordercode = ? and ordernum - realnum > 0", DBNo, orderCode);
            if (result[0] != "0")
            {
                return result;
            }
            // The values follow StockSql's three marks, then the order code for the exists
            // subquery, then the batch values.
            List<object> values = new List<object>();
            values.Add(warehouseCode);
            values.Add(storageCode);
            values.Add(result[1]);
            values.Add(orderCode);
            // The exists clause keeps only stock whose owner and ERP warehouse equal the outgoing
            // ones of an open line for the same item.
            string sql = StockSql + " and isnull(a.freezestatus,'0') = '0' and exists (select id from so_transowner_b where ordercode = ? and invcode = a.invcode"
                + " and erp_corp = a.ownercode and erp_warehouseid = a.erp_warehouseid and ordernum - realnum > 0)"
                + GetBatchFilter(values, produceDate, expiryDate, produceNum, producenum_in, producenum_pro, producenum_supplier, bproducedate, eproducedate)
                + " order by a.producedate,a.producenum";
            return ListResult(api.QueryDataList(sql, DBNo, values.ToArray()), "该库位没有可转移的库存,请检查", "转货主获取库存信息失败", sql, "", DBNo);
        }

        /// <summary>
        /// 检查目标库位: 数量不超过明细待转移数量, 再按转入货主、ERP仓库校验上架(CheckInStock)
        /// </summary>
        public string[] checkNewStorageCode(string warehouseCode, string erp_Corp, string erp_warehouseId, string palletCode, string oldStorageCode, string storageCode, string orderCode, string invCode, string orderNum, string num, string produceNum, string expiryDate, string producedate, string producenum_in, string producenum_pro, string producenum_supplier, string id, string DBNo, string Language)
        {
            string[] result = new string[2];
            // num arrives as text. pf.IsNumber runs first, so decimal.Parse never receives a value
            // it has rejected.
            if (!pf.IsNumber(num) || decimal.Parse(num) <= 0)
            {
                result[0] = "1";
                result[1] = "转移数量必须大于0,请检查";
                return result;
            }

            // On success, [1] holds the incoming item code, which is used for the destination
            // check.
            result = GetTransOwnerLineLeft(orderCode, id, invCode, decimal.Parse(num), DBNo);
            if (result[0] != "0")
            {
                return result;
            }

            // The destination is checked for the incoming owner, ERP warehouse and item code.
            return api.CheckInStock(warehouseCode, erp_Corp, erp_warehouseId, oldStorageCode, storageCode, palletCode, result[1], decimal.Parse(orderNum), decimal.Parse(num),
                produceNum, expiryDate, "moveStock", DBNo, Language, producenum_in, producenum_pro, producenum_supplier, "");
        }

        /// <summary>
        /// 提交一条转货主扫描: 校验后预占源库存(tasknum), 累加明细已扫数量(realnum), 记已扫未确认明细(wh_transowner_detail), 单据改为扫描中
        /// </summary>
        public string[] ConfirmTransOwnerOne(string warehouseCode, string orderCode, string StorageCode, string ypalletcode, string NewStorageCode, string npalletcode, string invCode, string qualitydaynum, string produceDate, string expiryDate, string produceNum, decimal ordernum, decimal num, string erp_corp, string erp_corp_in, string erp_warehouseid, string erp_warehouseid_in, string id, string operatorCode, string DBNo, string Language, string producenum_in, string producenum_Pro, string producenum_supplier, string StockID)
        {
            string[] result = new string[2];
            if (num <= 0)
            {
                result[0] = "1";
                result[1] = "转移数量必须大于0,请检查";
                return result;
            }

            // Reads the order's status first, so scans against an order that is missing or already
            // closed fail before any stock lookup.
            string sql = "select status from so_transowner_h where warehousecode = ? and ordercode = ?";
            string[,] retArray = api._QueryData(sql, DBNo, warehouseCode, orderCode);
            if (retArray[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "单据【" + orderCode + "】不存在,请检查";
                return result;
            }
            else if (retArray[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "提交失败";
                api.InLog("转货主提交,查询单据状态失败", "错误信息:" + retArray[0, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                return result;
            }
            // Only orders not started or in scanning accept scans.
            if (retArray[1, 0] != "0" && retArray[1, 0] != "1")
            {
                result[0] = "1";
                result[1] = "该单据已确认或不可操作,不能转货主";
                return result;
            }

            // Prevents over-scanning. For example, ordernum 20 and realnum 13 leave 7, so num 8 is
            // refused.
            result = GetTransOwnerLineLeft(orderCode, id, invCode, num, DBNo);
            if (result[0] != "0")
            {
                return result;
            }
            string nInvCode = result[1];
            // A fresh array, so nothing from the line check carries into the later results.
            result = new string[2];

            // The stock row must match the caller's location, pallet and item, and the outgoing
            // owner and ERP warehouse, exactly. A row belonging to another owner cannot be used.
            sql = "select cast(num - tasknum as float),isnull(freezestatus,'0') from wh_stock where warehousecode = ? and id = ? and storagecode = ? and isnull(palletcode,'') = ?"
                + " and invcode = ? and ownercode = ? and erp_warehouseid = ?";
            retArray = api._QueryData(sql, DBNo, warehouseCode, StockID, StorageCode, ypalletcode, invCode, erp_corp, erp_warehouseid);
            if (retArray[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "库存信息与转移信息不符,请检查";
                return result;
            }
            else if (retArray[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "提交失败";
                api.InLog("转货主提交,查询库存失败", "错误信息:" + retArray[0, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                return result;
            }
            if (retArray[1, 1] == ClsStatus.FreezeStatus.Freezed)
            {
                result[0] = "1";
                result[1] = "该库存已被冻结,不能转货主";
                return result;
            }
            // Available means num minus tasknum, so quantities reserved by earlier scans are
            // excluded.
            if (decimal.Parse(retArray[1, 0], NumberStyles.Float, CultureInfo.InvariantCulture) < num)
            {
                result[0] = "1";
                result[1] = "库存可用数量不足,请检查";
                return result;
            }

            // ordernum and num are passed to CheckInStock together with the incoming item code and
            // owner.
            string[] checkResult = api.CheckInStock(warehouseCode, erp_corp_in, erp_warehouseid_in, StorageCode, NewStorageCode, npalletcode, nInvCode, ordernum, num,
                produceNum, expiryDate, "moveStock", DBNo, Language, producenum_in, producenum_Pro, producenum_supplier, "");
            if (checkResult[0] != "0")
            {
                return checkResult;
            }

            string[] execResult = ExecTrans(DBNo, trans =>
            {
                // Reserves the quantity on the source stock. num itself is reduced only when the
                // whole order is confirmed.
                Exec(trans, "update wh_stock set tasknum = tasknum + ? where id = ?", num, StockID);
                // The line counts the scan at once. For example, realnum 5 plus a scan of 8
                // becomes 13, leaving 7.
                Exec(trans, "update so_transowner_b set realnum = realnum + ? where id = ?", num, id);
                // The detail row reuses the line id as its own id. ConfirmTransOwnerTaskOne joins
                // it back to so_transowner_b through that id to find the incoming item code.
                Exec(trans, "insert into wh_transowner_detail(id,ordercode,warehousecode,stockid,invcode,num,nstoragecode,npalletcode,erp_corp_in,erp_warehouseid_in,operatorcode,dodate,dotime)"
                    + " values(?,?,?,?,?,?,?,?,?,?,?,convert(varchar(10),getdate(),120),convert(varchar(8),getdate(),108))",
                    id, orderCode, warehouseCode, StockID, invCode, num, NewStorageCode, npalletcode, erp_corp_in, erp_warehouseid_in, operatorCode);
                // Moves the header from '0' to '1' on the first scan. Later scans match no row and
                // leave it at '1'.
                Exec(trans, "update so_transowner_h set status = '1' where ordercode = ? and status = '0'", orderCode);
            });
            if (execResult[0] != "0")
            {
                result[0] = "-1";
                result[1] = "提交失败";
                api.InLog("转货主提交失败", "错误信息:" + execResult[1] + "\r\n单号:" + orderCode + " 明细ID:" + id, operatorCode, DBNo);
                return result;
            }

            result[0] = "0";
            result[1] = "操作成功";
            return result;
        }

        /// <summary>
        /// 整单确认前检查: 还有待转移数量时返回 A 让操作员确认
        /// </summary>
        public string[] CheckTask_TransOwner(string warehouseCode, string orderCode, string operatorCode, string DBNo)
        {
            string[] result = new string[2];
            string sql = "select top 1 id from so_transowner_b where ordercode = ? and ordernum - realnum > 0";
            string[,] retArray = api._QueryData(sql, DBNo, orderCode);
            // An 'A' result means some line still has a quantity left. It asks the operator for
            // confirmation and is not an error.
            if (retArray[0, 0] == "0")
            {
                result[0] = "A";
                result[1] = "有未转移的商品，继续整单确认?";
                return result;
            }
            else if (retArray[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "校验任务信息失败,请重试";
                api.InLog("转货主整单确认检查失败", "错误信息:" + retArray[0, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                return result;
            }
            result[0] = "0";
            return result;
        }

        /// <summary>
        /// 转货主整单确认: 每条已扫未确认明细从源库存扣减(释放预占), 按转入货主、ERP仓库加到目标库位库存(无则新建), 记库存变化; 删除已扫明细, 单据改为已确认。
        /// IsCy 不为 Y 时单据须已全部扫描
        /// </summary>
        public string[] ConfirmTransOwnerTaskOne(string warehouseCode, string orderCode, string operatorCode, string IsCy, string DBNo)
        {
            string[] result = new string[2];
            // The subquery counts the order's scanned detail rows that are not yet confirmed.
            string sql = "select status,(select count(*) from wh_transowner_detail where ordercode = so_transowner_h.ordercode) from so_transowner_h where warehousecode = ? and ordercode = ?";
            string[,] retArray = api._QueryData(sql, DBNo, warehouseCode, orderCode);
            if (retArray[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "单据【" + orderCode + "】不存在,请检查";
                return result;
            }
            else if (retArray[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "确认失败";
                api.InLog("转货主整单确认,查询单据失败", "错误信息:" + retArray[0, 1] + "\r\nsql语句:" + sql, operatorCode, DBNo);
                return result;
            }
            // Requires status '1' (scanning) and at least one scanned row.
            if (retArray[1, 0] != "1" || retArray[1, 1] == "0")
            {
                result[0] = "1";
                result[1] = "没有待确认的转移记录！";
                return result;
            }

            // Unless IsCy is 'Y', every line must be fully scanned, and an 'A' from
            // CheckTask_TransOwner becomes a refusal here.
            if (IsCy != "Y")
            {
                result = CheckTask_TransOwner(warehouseCode, orderCode, operatorCode, DBNo);
                if (result[0] == "A")
                {
                    result[0] = "1";
                    result[1] = "存在尚未转移完成的商品,请检查";
                    return result;
                }
                else if (result[0] != "0")
                {
                    return result;
                }
            }

            // All stock changes of an owner transfer are logged as a task move.
            string changeType = ClsStatus.TaskBillType.taskMoveGoods;
            string[] execResult = ExecTrans(DBNo, trans =>
            {
                // All detail rows are read into memory before any write, so the reader is closed
                // before the updates run on the same transaction. detail[6] is the incoming item
                // code.
                List<string[]> details = QueryRows(trans, "select a.stockid,a.num,a.nstoragecode,isnull(a.npalletcode,''),a.erp_corp_in,a.erp_warehouseid_in,isnull(nullif(b.ninvcode,''),b.invcode)"
                    + " from wh_transowner_detail a,so_transowner_b b where a.id = b.id and a.ordercode = ?", orderCode);
                foreach (string[] detail in details)
                {
                    string stockId = detail[0];
                    decimal num = decimal.Parse(detail[1], NumberStyles.Float, CultureInfo.InvariantCulture);
                    string nStorageCode = detail[2];
                    string nPalletCode = detail[3];

                    //源库存
                    Exec(trans, "update wh_stock set num = num - ?,tasknum = tasknum - ? where id = ?", num, num, stockId);
                    // Just before this, the source row lost num from both num and tasknum, which
                    // removes the goods and releases the scan's reservation. The change log is
                    // keyed by the order code.
                    Exec(trans, pf.GetStockChangeSQL(-num, orderCode, stockId, changeType, "0"));

                    //目标库存: 同库位托盘、商品、转入货主与ERP仓库、批次
                    string newStockId = GetFirstValue(trans, "select top 1 b.id from wh_stock a,wh_stock b where a.id = ? and b.warehousecode = a.warehousecode and b.storagecode = ?"
                        + " and isnull(b.palletcode,'') = ? and b.invcode = ? and b.ownercode = ? and b.erp_warehouseid = ?"
                        + " and isnull(b.producedate,'') = isnull(a.producedate,'') and isnull(b.expirydate,'') = isnull(a.expirydate,'') and isnull(b.producenum,'') = isnull(a.producenum,'')"
                        + " and isnull(b.producenum_in,'') = isnull(a.producenum_in,'') and isnull(b.producenum_pro,'') = isnull(a.producenum_pro,'') and isnull(b.producenum_supplier,'') = isnull(a.producenum_supplier,'')",
                        stockId, nStorageCode, nPalletCode, detail[6], detail[4], detail[5]);
                    // The target row is found by joining the source row (a) to candidate rows (b).
                    // A candidate must have the same batch fields, sit at the destination location
                    // and pallet, and carry the incoming item, owner and ERP warehouse.
                    if (newStockId != string.Empty)
                    {
                        Exec(trans, "update wh_stock set num = isnull(num,0) + ? where id = ?", num, newStockId);
                        Exec(trans, pf.GetStockChangeSQL(num, orderCode, newStockId, changeType, "0"));
                    }
                    else
                    {
                        // A new row copies the batch, package, shelf life and container fields
                        // from the source stock. It takes the storage type and area of the
                        // destination location and starts with tasknum 0.
                        Exec(trans, "insert into WH_STOCK(ownercode,warehousecode,storagecode,palletcode,storagetype,inbatch,invcode,num,tasknum,package,qualitydaynum,"
                            + "producedate,expirydate,producenum,freezestatus,areacode,erp_warehouseid,producenum_in,producenum_pro,producenum_supplier,ContainerType,ContainerCnt,ripeness)"
                            + " select ?,warehousecode,?,?,(select storagetype from bd_storageinfo where warehousecode = a.warehousecode and storagecode = ?),inbatch,?,?,0,package,qualitydaynum,"
                            + "producedate,expirydate,producenum,'0',(select areacode from bd_storageinfo where warehousecode = a.warehousecode and storagecode = ?),?,"
                            + "producenum_in,producenum_pro,producenum_supplier,ContainerType,ContainerCnt,ripeness from wh_stock a where id = ?",
                            detail[4], nStorageCode, nPalletCode, nStorageCode, detail[6], num, nStorageCode, detail[5], stockId);
                        // As in ConfirmMoveUp, the new id is the largest id read right after the
                        // insert.
                        newStockId = GetFirstValue(trans, "select max(ID) from wh_stock");
                        Exec(trans, pf.GetStockChangeSQL(num, orderCode, newStockId, changeType, "1"));
                    }

                    if (nPalletCode != string.Empty)
                    {
                        // The destination pallet is marked in use.
                        Exec(trans, "update BD_PALLETINFO set usestatus = '1' where palletcode = ?", nPalletCode);
                    }
                }

                // The detail rows are removed once their stock moves have been written.
                Exec(trans, "delete from wh_transowner_detail where ordercode = ?", orderCode);
                // Guarded by status '1'. Zero rows means the order changed in the meantime, and
                // the throw rolls back every stock change made in the loop.
                if (Exec(trans, "update so_transowner_h set status = '2' where ordercode = ? and status = '1'", orderCode) == 0)
                {
                    throw new Exception("单据" + orderCode + "不是扫描中状态");
                }
            });
            if (execResult[0] != "0")
            {
                result[0] = "-1";
                result[1] = "确认失败";
                api.InLog("转货主整单确认失败", "错误信息:" + execResult[1] + "\r\n单号:" + orderCode, operatorCode, DBNo);
                return result;
            }

            result[0] = "0";
            result[1] = "确认成功";
            return result;
        }

        /// <summary>
        /// 删除一条明细的已扫未确认记录: 按明细ID找到单号后交给 Delete_Detail_Trans_BriviDor
        /// </summary>
        public string[] DeleteTransOwner_TaskOne(string warehouseCode, string id, string userID, string DBNo)
        {
            string[] result = new string[2];
            string sql = "select ordercode from so_transowner_b where id = ?";
            string[,] retArray = api._QueryData(sql, DBNo, id);
            if (retArray[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "未找到需要删除的调拨明细，请刷新页面后重试";
                return result;
            }
            else if (retArray[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "删除失败";
                api.InLog("转货主删除已扫明细,查询明细失败", "错误信息:" + retArray[0, 1] + "\r\nsql语句:" + sql, userID, DBNo);
                return result;
            }
            // The order code, the line id and an empty string are passed to
            // Delete_Detail_Trans_BriviDor, and its result is returned unchanged.
            return api.Delete_Detail_Trans_BriviDor(warehouseCode, retArray[1, 0], id, string.Empty, userID, DBNo);
        }

        /// <summary>
        /// 明细待转移数量须不小于 num; 成功时 [1] 为转入后的商品编码
        /// </summary>
        private string[] GetTransOwnerLineLeft(string orderCode, string id, string invCode, decimal num, string DBNo)
        {
            string[] result = new string[2];
            // The line must match the order, the id and the source item together. ninvcode falls
            // back to invcode when it is null or empty.
            string sql = "select cast(ordernum - realnum as float),isnull(nullif(ninvcode,''),invcode) from so_transowner_b where ordercode = ? and id = ? and invcode = ?";
            string[,] retArray = api._QueryData(sql, DBNo, orderCode, id, invCode);
            if (retArray[0, 0] == "1")
            {
                result[0] = "1";
                result[1] = "单据中不存在该商品明细,请检查";
                return result;
            }
            else if (retArray[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = "校检单据明细失败,请重试";
                api.InLog("转货主查询单据明细失败", "错误信息:" + retArray[0, 1] + "\r\nsql语句:" + sql, "", DBNo);
                return result;
            }
            // A num equal to the left quantity passes. For example, a left quantity of 7 accepts 7
            // and refuses 7.5.
            if (num > decimal.Parse(retArray[1, 0], NumberStyles.Float, CultureInfo.InvariantCulture))
            {
                result[0] = "1";
                result[1] = "转移数量不能大于待转移数量,请检查";
                return result;
            }
            result[0] = "0";
            result[1] = retArray[1, 1];
            return result;
        }

        #endregion

        #region 公共

        /// <summary>
        /// 条码转商品编码(PubFunction.GetInvcodeByBarcode), 只认 sqlScope 查出的商品(sqlScope 只查 invcode 一列, 值用 ? 参数)。
        /// 一个商品返回 0, 多个返回 A 和第一个
        /// </summary>
        private string[] GetInvcodeInScope(string barCode, string sqlScope, string DBNo, params object[] values)
        {
            string[] result = new string[2];
            // The barcode lookup returns item codes from row 1 onward, with its status in [0,0].
            string[,] invArray = pb.GetInvcodeByBarcode(barCode, string.Empty, DBNo);
            // The scope query runs only when the barcode resolved. Otherwise the barcode result is
            // reused, so a '-1' error passes through and a '1' leaves the list empty.
            string[,] scopeArray = invArray[0, 0] == "0" ? api._QueryData(sqlScope, DBNo, values) : invArray;
            if (scopeArray[0, 0] == "-1")
            {
                result[0] = "-1";
                result[1] = scopeArray[0, 1];
                return result;
            }

            List<string> invCodes = new List<string>();
            if (scopeArray[0, 0] == "0")
            {
                // Both loops start at 1 to skip the status rows. The order of invArray decides
                // which code comes first.
                for (int i = 1; i < invArray.GetLength(0); i++)
                {
                    for (int j = 1; j < scopeArray.GetLength(0); j++)
                    {
                        // Contains keeps each code only once, even when the scope query returns it
                        // in several rows.
                        if (invArray[i, 0] == scopeArray[j, 0] && !invCodes.Contains(invArray[i, 0]))
                        {
                            invCodes.Add(invArray[i, 0]);
                        }
                    }
                }
            }

            if (invCodes.Count == 0)
            {
                result[0] = "1";
                result[1] = "条码无对应商品编码或在单据中不存在,请检查";
            }
            else
            {
                // For example, if the barcode gives I01 and I02 and the scope holds both, the
                // result is 'A' with I01. With only I02 in scope, the result is '0' with I02.
                result[0] = invCodes.Count == 1 ? "0" : "A";
                result[1] = invCodes[0];
            }
            return result;
        }

        /// <summary>
        /// 批次条件(a 为 wh_stock): 非空的批次项按值过滤, 生产日期可按起止过滤; 参数值依次加入 values
        /// </summary>
        private string GetBatchFilter(List<object> values, string produceDate, string expiryDate, string produceNum, string producenum_in, string producenum_pro, string producenum_supplier, string bproducedate, string eproducedate)
        {
            // Each non-empty value adds its condition and its parameter together, so the marks and
            // the values stay in step. Callers must append the returned SQL right after the marks
            // whose values are already in the list.
            string sqlWhere = string.Empty;
            if (produceDate != string.Empty)
            {
                sqlWhere += " and isnull(a.producedate,'') = ?";
                values.Add(produceDate);
            }
            if (expiryDate != string.Empty)
            {
                sqlWhere += " and isnull(a.expirydate,'') = ?";
                values.Add(expiryDate);
            }
            if (produceNum != string.Empty)
            {
                sqlWhere += " and isnull(a.producenum,'') = ?";
                values.Add(produceNum);
            }
            if (producenum_in != string.Empty)
            {
                sqlWhere += " and isnull(a.producenum_in,'') = ?";
                values.Add(producenum_in);
            }
            if (producenum_pro != string.Empty)
            {
                sqlWhere += " and isnull(a.producenum_pro,'') = ?";
                values.Add(producenum_pro);
            }
            if (producenum_supplier != string.Empty)
            {
                sqlWhere += " and isnull(a.producenum_supplier,'') = ?";
                values.Add(producenum_supplier);
            }
            // The date range compares the raw column, so rows with a null producedate drop out
            // when a bound is given. Empty bounds add nothing.
            if (bproducedate != string.Empty)
            {
                sqlWhere += " and a.producedate >= ?";
                values.Add(bproducedate);
            }
            if (eproducedate != string.Empty)
            {
                sqlWhere += " and a.producedate <= ?";
                values.Add(eproducedate);
            }
            return sqlWhere;
        }

        /// <summary>
        /// QueryDataList 的结果转 [0] 状态, [1] 数据(JSON) 或提示; 出错时记日志
        /// </summary>
        private string[] ListResult(List<Dictionary<string, object>> list, string emptyMsg, string logTitle, string sql, string operatorCode, string DBNo)
        {
            string[] result = new string[2];
            // QueryDataList puts a status entry first. A list with only that entry means either no
            // rows (errNO '1') or an error (any other value), which is logged with errMsg.
            if (list.Count == 1)
            {
                result[0] = pf.GetDictionaryValue(list[0], "errNO");
                if (result[0] == "1")
                {
                    result[1] = emptyMsg;
                }
                else
                {
                    result[1] = "查询失败,请重试";
                    api.InLog(logTitle, "错误信息:" + pf.GetDictionaryValue(list[0], "errMsg") + "\r\nsql语句:" + sql, operatorCode, DBNo);
                }
                return result;
            }
            // The status entry is removed, so the JSON array holds only the data rows.
            list.RemoveAt(0);
            result[0] = "0";
            result[1] = JsonConvert.SerializeObject(list);
            return result;
        }

        /// <summary>
        /// 库存变化类型: 补货移库(billtype 1)记补货任务, 其他记任务移库
        /// </summary>
        private string GetStockChangeType(string billType)
        {
            // For example, a bill type equal to MoveGoodsBillType.rePlenish logs as
            // TaskBillType.rePlenish. Any other value, including an empty one, logs as
            // taskMoveGoods.
            return billType == ClsStatus.MoveGoodsBillType.rePlenish ? ClsStatus.TaskBillType.rePlenish : ClsStatus.TaskBillType.taskMoveGoods;
        }

        /// <summary>
        /// 手持在移库界面用 "$@$" 表示空值(同 create_movetask.CreateMoveTask_ErpwarehouseID)
        /// </summary>
        private static string EmptyMark(string value)
        {
            // Only the exact text '$@$' is converted. Null and all other values pass through
            // unchanged.
            return value == "$@$" ? string.Empty : value;
        }

        /// <summary>
        /// 在一个事务中执行 work: 全部成功提交返回 "0", 任一失败回滚返回 "-1" 和原因
        /// </summary>
        private string[] ExecTrans(string DBNo, Action<OdbcConnEx> work)
        {
            try
            {
                using (OdbcConnection objConn = api.OpenConnection(DBNo))
                {
                    // A null connection means DBNo names no known connection, and nothing is
                    // opened.
                    if (objConn == null)
                    {
                        return new string[] { "-1", "数据库连接" + DBNo + "不存在" };
                    }
                    objConn.Open();
                    using (OdbcConnEx trans = new OdbcConnEx(objConn))
                    {
                        try
                        {
                            // work signals failure by throwing, either from a failed statement or
                            // on purpose when a guarded update changes no row. The commit runs
                            // only when work returns normally.
                            work(trans);
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            // The message is prefixed with the location taken from the stack
                            // trace, for the caller's log entry.
                            return new string[] { "-1", ht.getErrorRowNow(ex.StackTrace, FileName) + "\r\n" + ex.Message };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures before the transaction exists, such as while opening the connection,
                // end here without a rollback.
                return new string[] { "-1", ex.Message };
            }
            // [1] is null on success, and callers read it only on failure.
            return new string[] { "0", null };
        }

        /// <summary>
        /// 在事务中执行带 ? 参数的语句, 返回影响行数
        /// </summary>
        private int Exec(OdbcConnEx trans, string sql, params object[] values)
        {
            using (OdbcCommand cmd = CreateCommand(trans, sql, values))
            {
                // The affected-row count lets callers detect guarded updates that matched nothing.
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 在事务中查询第一行第一列, 无数据时为空串
        /// </summary>
        private string GetFirstValue(OdbcConnEx trans, string sql, params object[] values)
        {
            using (OdbcCommand cmd = CreateCommand(trans, sql, values))
            {
                // Convert.ToString turns both a missing row (null) and a database null into an
                // empty string, which callers test to mean "not found".
                return Convert.ToString(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// 在事务中查询全部行
        /// </summary>
        private List<string[]> QueryRows(OdbcConnEx trans, string sql, params object[] values)
        {
            List<string[]> rows = new List<string[]>();
            using (OdbcCommand cmd = CreateCommand(trans, sql, values))
            {
                using (OdbcDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string[] row = new string[reader.FieldCount];
                        for (int j = 0; j < reader.FieldCount; j++)
                        {
                            // Values become trimmed text, and database nulls become empty strings.
                            row[j] = Convert.ToString(reader.GetValue(j)).Trim();
                        }
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// Builds a command on the transaction's connection. ODBC binds '?' marks by position, so
        /// values must be in the order the marks appear in the SQL.
        /// </summary>
        private OdbcCommand CreateCommand(OdbcConnEx trans, string sql, object[] values)
        {
            OdbcCommand cmd = trans.odbcConnection.CreateCommand();
            // Enlisting the command keeps its statement inside the transaction that ExecTrans
            // commits or rolls back.
            cmd.Transaction = trans.odbcTrainsaction;
            cmd.CommandText = sql;
            foreach (object value in values)
            {
                // null is sent as DBNull.Value. Every parameter is named '?' because only its
                // position counts.
                cmd.Parameters.AddWithValue("?", value ?? DBNull.Value);
            }
            return cmd;
        }

        #endregion
    }
}
