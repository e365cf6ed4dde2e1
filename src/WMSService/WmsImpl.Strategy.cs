/*
 * Reads warehouse strategy settings, goods and location master data and a replenishment check
 * through QueryDataList. The first item of that list is the status item with errNO and errMsg, and
 * any rows follow from index 1. The methods here either return that list as it is or fold it into
 * a dictionary or a two-string array. The strategy lookups differ only in which sm_strategyinfo
 * rows they select, and QueryStrategy maps each strategy code to its value. Most of the two-string
 * results put "0" for success, "1" for nothing found or "-1" for an error in slot 0, with the
 * value or message in slot 1.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WMSService
{
    /// <summary>
    /// 策略、商品、物流属性、库位属性与补货数量
    /// </summary>
    public partial class WmsImpl
    {
        /// <summary>
        /// 查询策略行(strategycode, strategytype), 转为 策略编码->策略值 的字典, 并带 errNO/errMsg
        /// </summary>
        private Dictionary<string, object> QueryStrategy(string sql, string DBNo, params object[] values)
        {
            // list[0] is read without a count check because the status item is present even on
            // failure; on an unknown DBNo the data-access test shows it is the only item.
            List<Dictionary<string, object>> list = QueryDataList(sql, DBNo, values);
            Dictionary<string, object> strategy = new Dictionary<string, object>();
            strategy["errNO"] = list[0]["errNO"];
            strategy["errMsg"] = list[0]["errMsg"];
            // The loop starts at 1 to skip the status item. On an error or with no rows it does
            // nothing, and only errNO and errMsg come back.
            for (int i = 1; i < list.Count; i++)
            {
                // Assigning by indexer means that, for a repeated strategy code, the last row read
                // decides the value.
                strategy[pf.GetDictionaryValue(list[i], "strategycode")] = list[i]["strategytype"];
            }
            return strategy;
        }

        /// <summary>
        /// 仓库默认策略(不分货主): errNO "0" 有, "1" 没有, "-1" 出错
        /// </summary>
        public Dictionary<string, object> GetSm_StrategyInfo(string warehouseCode, string DBNo)
        {
            // isnull(ownercode,'')='' counts both NULL and empty owners as the warehouse default.
            string sql = "select strategycode,strategytype from sm_strategyinfo where warehousecode=? and isnull(ownercode,'')=''";
            return QueryStrategy(sql, DBNo, warehouseCode);
        }

        /// <summary>
        /// 货主专属策略: errNO "1" 时调用方改取仓库默认策略
        /// </summary>
        public Dictionary<string, object> GetSm_StrategyInfo_Owner(string warehouseCode, string ownercode, string DBNo)
        {
            string sql = "select strategycode,strategytype from sm_strategyinfo where warehousecode=? and ownercode=?";
            return QueryStrategy(sql, DBNo, warehouseCode, ownercode);
        }

        /// <summary>
        /// 仓库默认策略, 货主有专属策略的策略项以专属策略为准: errNO "1" 两者都没有
        /// </summary>
        public Dictionary<string, object> GetSm_StrategyInfoNew(string warehouseCode, string ownercode, string DBNo)
        {
            // The order by puts default rows (0) before owner rows (1), so the owner's value is
            // written last in QueryStrategy and wins. For example, a default 005=0 and an owner
            // 005=1 give 005 = "1".
            string sql = "select strategycode,strategytype from sm_strategyinfo where warehousecode=? and (isnull(ownercode,'')='' or ownercode=?) order by case when isnull(ownercode,'')='' then 0 else 1 end";
            return QueryStrategy(sql, DBNo, warehouseCode, ownercode);
        }

        /// <summary>
        /// 单个策略项(仓库默认): [0] "0" [1]为策略值; "1" 未设定该策略; "-1" 出错
        /// </summary>
        public string[] GetSm_StrategyInfoNew_Only(string warehouseCode, string clno, string DBNo, string Language)
        {
            string[] result = new string[2];
            string sql = "select top 1 strategytype from sm_strategyinfo where warehousecode=? and strategycode=? and isnull(ownercode,'')=''";
            List<Dictionary<string, object>> list = QueryDataList(sql, DBNo, warehouseCode, clno);
            string errNo = pf.GetDictionaryValue(list[0], "errNO");
            if (errNo == "0")
            {
                result[0] = "0";
                // A row at index 1 is read only in this branch, where errNO "0" means a row was
                // found.
                result[1] = pf.GetDictionaryValue(list[1], "strategytype");
            }
            else if (errNo == "1")
            {
                result[0] = "1";
                // The Public_clNotFound text is looked up for the given language, and the strategy
                // code is formatted into it.
                result[1] = string.Format(new HZ.HzTemplet().GetPointInfo("Public_clNotFound", Language, DBNo), clno);
            }
            else
            {
                result[0] = "-1";
                result[1] = pf.GetDictionaryValue(list[0], "errMsg");
            }
            return result;
        }

        /// <summary>
        /// 仓库默认策略一次取出: [0] "0" 时 [1] 为 JSON {"*":{策略编码:策略值}}; "1" 没有策略; "-1" 出错
        /// </summary>
        public string[] GetSm_StrategyInfo_Fast(string warehouseCode, string DBNo)
        {
            string[] result = new string[2];
            Dictionary<string, object> strategy = GetSm_StrategyInfo(warehouseCode, DBNo);
            result[0] = pf.GetDictionaryValue(strategy, "errNO");
            if (result[0] != "0")
            {
                // "1" gets a fixed message naming the warehouse; any other code passes on the
                // query's errMsg.
                result[1] = result[0] == "1" ? "仓库" + warehouseCode + "未设定策略,请检查" : pf.GetDictionaryValue(strategy, "errMsg");
                return result;
            }
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (KeyValuePair<string, object> item in strategy)
            {
                // The status keys are skipped so that the JSON holds only strategy codes, each
                // value read as a string through GetDictionaryValue.
                if (item.Key != "errNO" && item.Key != "errMsg")
                {
                    values[item.Key] = pf.GetDictionaryValue(strategy, item.Key);
                }
            }
            Dictionary<string, object> dynamicStrategy = new Dictionary<string, object>();
            // The single "*" key gives JSON such as {"*":{"005":"0","007":"0"}}.
            dynamicStrategy["*"] = values;
            result[1] = JsonConvert.SerializeObject(dynamicStrategy);
            return result;
        }

        /// <summary>
        /// 商品主档: 第0项 errNO/errMsg, 第1项为商品(invname, unitcode, package, smallcategory)
        /// </summary>
        public List<Dictionary<string, object>> GetInventoryInfo(string warehouseCode, string invCode, string DBNo)
        {
            // isnull(package,1) makes a missing pack size count as 1.
            string sql = "select invcode,invname,unitcode,isnull(package,1) package,smallcategory from bd_inventoryinfo where invcode=?";
            return QueryDataList(sql, DBNo, invCode);
        }

        /// <summary>
        /// 商品在仓库的物流属性: 第0项 errNO/errMsg, 第1项为物流属性
        /// </summary>
        public List<Dictionary<string, object>> GetInventoryProperty(string warehouseCode, string invCode, string DBNo)
        {
            // minfloor and maxfloor default to 1 and are cast to int. The two subqueries each take
            // the top 1 logistics class: one found through the goods' small category, one through
            // the goods code itself.
            string sql = "select invcode,storagetype_cc,cast(isnull(minfloor,1) as int) minfloor,cast(isnull(maxfloor,1) as int) maxfloor,ctrstatus,qualitydaynum,UnqualifiedRate," +
                " (select top 1 classcode from BD_INVENTORYINFO a1,BD_LOGICLASS_CATEGORY a2 where a2.warehouseCode = a.warehousecode and a1.smallcategory = a2.categorycode and a1.invCode = a.invCode) categorycode_classcode," +
                " (select top 1 classcode from bd_logiclass_invcode a1 where a1.warehouseCode = a.warehousecode and a1.invCode = a.invCode) invcode_classcode" +
                " from BD_INVENTORY_PROPERTY a where a.warehousecode=? and a.invcode=?";
            return QueryDataList(sql, DBNo, warehouseCode, invCode);
        }

        /// <summary>
        /// 库位属性: 第0项 errNO/errMsg, 第1项为库位
        /// </summary>
        public List<Dictionary<string, object>> GetStorageCodeProperty(string warehouseCode, string storageCode, string DBNo)
        {
            // palletnum and goodsnum default to 1 when NULL.
            string sql = "select storagecode,ownercode,areacode,storagetype,storagetype_cc,ispiece,bindtype,bindcode,freezestatus," +
                "cast(isnull(palletnum,1) as int) palletnum,cast(isnull(goodsnum,1) as int) goodsnum from BD_STORAGEINFO where warehousecode=? and storagecode=?";
            return QueryDataList(sql, DBNo, warehouseCode, storageCode);
        }

        /// <summary>
        /// 补货判断: 拣货位(replenishstatus='2')未冻结可用数量折成整件后小于最小库存时返回 "A" 和需补数量, 否则 "0"; 出错 "-1"
        /// </summary>
        public string[] GetReplenishQty(string warehouseCode, string invCode, decimal minQty, string DBNo)
        {
            string[] result = new string[2];
            // Sums free quantity (num - tasknum) on unfrozen stock at unfrozen locations with
            // replenishstatus '2', then divides by dbo.getpackage for the goods to get whole
            // packages. isnull turns no stock into 0 rather than NULL.
            string sql = "select isnull(sum(a.num-a.tasknum),0)/dbo.getpackage(?) qty from wh_stock a,bd_storageinfo b" +
                " where a.warehousecode=b.warehousecode and a.storagecode=b.storagecode and a.warehousecode=? and a.invcode=?" +
                " and b.replenishstatus='2' and a.freezestatus='0' and b.freezestatus='0'";
            // invCode is passed twice because the first placeholder belongs to dbo.getpackage,
            // before the warehouse and goods placeholders.
            List<Dictionary<string, object>> list = QueryDataList(sql, DBNo, invCode, warehouseCode, invCode);
            if (pf.GetDictionaryValue(list[0], "errNO") != "0")
            {
                result[0] = "-1";
                result[1] = pf.GetDictionaryValue(list[0], "errMsg");
                return result;
            }
            decimal qty = Convert.ToDecimal(list[1]["qty"]);
            // With minQty 5 and qty 3 the result is "A","2". With minQty 3 and qty 3 the quantity
            // is not short, so the result is "0","0".
            if (minQty > qty)
            {
                result[0] = "A";
                result[1] = Convert.ToString(minQty - qty);
            }
            else
            {
                result[0] = "0";
                result[1] = "0";
            }
            return result;
        }
    }
}
