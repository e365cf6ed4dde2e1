/*
 * Answers dashboard requests over HTTP. ProcessRequest reads warehouseCode and flag, plus num,
 * year, month or jd for some flags, from the query string. It picks one branch by flag, builds a
 * SQL text and runs it through the WMSService.WmsImpl held in api. Each branch treats a result
 * grid whose [0,0] cell is "0" as success and reads data from row 1 onward. It then fills one of
 * the field-only classes declared here and writes it with Newtonsoft.Json as text/plain. A
 * warehouseCode of "*" drops the warehouse filter, and any other code is embedded in quotes with
 * its single quotes doubled.
 */
using FineUIPro;
using System;
using System.Linq;
using System.Web;
using System.Collections.Generic;

namespace FineUIPro.Examples.autocomplete
{
    /// <summary>
    /// One item of the flag "0" warehouse list; ProcessRequest sets only warehousecode and
    /// warehousename on it, so errNo and errMsg serialize as null inside each item.
    /// </summary>
    class warehouseList
    {
        /// <summary>
        /// 错误码.
        /// </summary>
        public string errNo;

        /// <summary>
        /// 错误信息.
        /// </summary>
        public string errMsg;

        /// <summary>
        ///仓别码
        /// </summary>
        public string warehousecode;

        /// <summary>
        ///  仓别名称
        /// </summary>
        public string warehousename;
    }

    /// <summary>
    /// Response for flag "0": errNo "0" with one item per data row, or errNo "1" with no items when
    /// the query fails. The list is created with the object, so a failed lookup still serializes
    /// lists as an empty array rather than null.
    /// </summary>
    class warehouseLists
    {
        /// <summary>
        /// 错误码.
        /// </summary>
        public string errNo;

        /// <summary>
        /// 错误信息.
        /// </summary>
        public string errMsg;

        /// <summary>
        ///仓别列表
        /// </summary>
        public List<warehouseList> lists = new List<warehouseList>();
    }

    /// <summary>
    /// Shared response for flags "1", "9", "11" and "12", each of which puts different data into
    /// info1 to info4. Flag 1 stores its first result row's four columns, flag 9 two percentages in
    /// info1 and info2, and flags 11 and 12 the first column of rows 1 to 4. info5 is set only in
    /// the zero-filled fallbacks.
    /// </summary>
    class warehouseInfo
    {
        /// <summary>
        /// 错误码.
        /// </summary>
        public string errNo;

        /// <summary>
        /// 错误信息.
        /// </summary>
        public string errMsg;

        /// <summary>
        ///当前SKU
        /// </summary>
        public string info1;

        /// <summary>
        ///总库容
        /// </summary>
        public string info2;

        /// <summary>
        ///在库总量
        /// </summary>
        public string info3;

        /// <summary>
        ///接口总量
        /// </summary>
        public string info4;

        /// <summary>
        ///包装标准
        /// </summary>
        public string info5;

        /// <summary>
        ///订单金额
        /// </summary>
        public string info6;

        /// <summary>
        ///订单SKU
        /// </summary>
        public string info7;

        /// <summary>
        ///订单总量
        /// </summary>
        public string info8;
    }

    
    /// <summary>
    /// Holds stockList items in a list created at construction, so an instance with no items
    /// serializes lists as an empty array.
    /// </summary>
    class stockLists
    {
        /// <summary>
        /// 错误码.
        /// </summary>
        public string errNo;

        /// <summary>
        /// 错误信息.
        /// </summary>
        public string errMsg;

        /// <summary>
        ///库存列表
        /// </summary>
        public List<stockList> lists = new List<stockList>();
    }

    /// <summary>
    /// Item type for stockLists; every value is kept as a string.
    /// </summary>
    class stockList
    {
        public string invname;
        public string num;
        public string pack;
    }


    /// <summary>
    /// Flag "6" response. lbname and lbzb already hold JSON text when the object is serialized, so
    /// the client receives them as quoted JSON strings inside the outer object and has to parse
    /// them a second time.
    /// </summary>
    class lbzbLists
    {
        public string errNo;
        public string errMsg;
        public string lbname;
        public string lbzb;
    }

    /// <summary>
    /// One entry of the flag "6" series: name comes from the first query column and value from the
    /// second.
    /// </summary>
    class lbzb
    {
        public string value;
        public string name;
    }

    /// <summary>
    /// Flag "2" response. Each *all and *use field holds a summed column as text from the query.
    /// Each *rate is use*100/all rounded to two decimals, or "0" for a zero total. rate applies the
    /// same ratio to the three pairs pooled together.
    /// </summary>
    class storageRate
    {
        
        public string errNo;
        public string errMsg;

        public string hlall;
        public string hluse;
        public string hlrate;
        public string gball;
        public string gbuse;
        public string gbrate;
        public string ddall;
        public string dduse;
        public string ddrate;

        public string rate;
        public string kcrate;
    }

    class AreaRate
    {

        public string errNo;
        public string errMsg;

        public string aRate;
        public string bRate;
        public string cRate;
        public string dRate;
    }

    /// <summary>
    /// One row of the flag "3" result. The query selects MaxNum before MinNum, which is why
    /// ProcessRequest fills min from column 4 and max from column 3.
    /// </summary>
    class HumituryInfo
    {
        public string warehousename;
        public string areaname;
        public string value;
        public string min;
        public string max;
        public string addtime;
    }

    /// <summary>
    /// Flag "3" response. The flag "4A" and "4B" branches also write this type, with errNo "1" and
    /// an empty list, when their query fails.
    /// </summary>
    class HumituryInfos
    {
        public string errNo;
        public string errMsg;
        public List<HumituryInfo> lists = new List<HumituryInfo>();
    }

    /// <summary>
    /// Row shape for flags "4A" and "4B": daycnt is the summed difference count, dayall the summed
    /// total, and dayrate the percentage without difference. Both flags use the day fields for
    /// their monthly and quarterly figures; ProcessRequest sets no month field.
    /// </summary>
    class HumituryYcInfo
    {
        public string daycnt;
        public string dayall;
        public string dayrate;
        public string monthcnt;
        public string monthall;
        public string monthrate;
    }

    /// <summary>
    /// Success response for flags "4A" and "4B". Their query has only aggregates and no group by,
    /// so it yields one row and the list gets one item.
    /// </summary>
    class HumituryYcInfos
    {
        public string errNo;
        public string errMsg;
        public List<HumituryYcInfo> lists = new List<HumituryYcInfo>();
    }

    /// <summary>
    /// One row of the flag "5" list, copied column by column from board_dzstocklist in select
    /// order.
    /// </summary>
    class DzInfo
    {
        
        public string warehousename;
        public string invname;
        public string num;
        public string dzday;
    }

    /// <summary>
    /// Flag "5" response: errNo "0" with one item per data row, or "1" with an empty list on
    /// failure.
    /// </summary>
    class DzInfos
    {
        public string errNo;
        public string errMsg;

        public List<DzInfo> lists = new List<DzInfo>();
    }
    
    /// <summary>
    /// Flag "7" response with four summed columns kept as text. Flag "8" also writes this type,
    /// with errNo "1" and zeros, when its own query fails.
    /// </summary>
    class DzStock
    {
        public string errNo;
        public string errMsg;
        public string qssku;
        public string qsqty;
        public string ybsku;
        public string ybqty;
    }

    /// <summary>
    /// Flag "8" success response: per-warehouse sums added up across all rows, and rate as
    /// finishcnt*100/ordercnt rounded to two decimals.
    /// </summary>
    class OutStockRate
    {
        public string errNo;
        public string errMsg;
        public string ordercnt;
        public string finishcnt;
        public string rate;
       
    }

    /// <summary>
    /// Flag "10" response with six summed columns copied as returned. On failure the six values are
    /// "0" and errNo is left unassigned, so it serializes as null.
    /// </summary>
    class stockInfo
    {
        public string errNo;
        public string errMsg;
        public string todaynum;
        public string monthnum;
        public string lastweeknum;
        public string todaysku;
        public string monthsku;
        public string lastweeksku;
    }

    /// <summary>
    /// 看板数据查询
    /// </summary>
    public class search_board : System.Web.IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        /// <summary>
        /// Created with each handler instance. Every branch passes its SQL text and the
        /// warehouseCode through this one object's _QueryData.
        /// </summary>
        WMSService.WmsImpl api = new WMSService.WmsImpl();
        /// <summary>
        /// Requires a non-empty warehouseCode, then dispatches on flag. Every branch follows one
        /// pattern: build SQL, call api._QueryData with the text and the warehouse code, test
        /// ss[0,0], then serialize the filled object or a fallback. Row 0 of ss is used only for
        /// the status cell, so loops start at 1 and single-row branches read row 1. When
        /// warehouseCode is null or empty, or flag matches no branch, nothing is written.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            // The QueryString indexer returns null for an absent key, and the as string casts
            // leave existing string values unchanged.
            string warehouseCode = context.Request.QueryString["warehouseCode"] as string;
            string flag = context.Request.QueryString["flag"] as string;
            string num = context.Request.QueryString["num"] as string;
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                string[,] ss;
                if (flag == "0")
                {
                    // This query has no warehouse filter, so "*" and any specific code return the
                    // same list; warehouseCode is only handed to _QueryData here.
                    ss = api._QueryData("select warehousecode,warehousename from bd_warehouseinfo", warehouseCode);
                    // The ss indexing below relies on [0,0] being a status cell, with "0" meaning
                    // success.
                    if(ss[0,0] == "0")
                    {
                        warehouseLists wList = new warehouseLists();
                        wList.errNo = "0";

                        // GetLength(0) also counts the status row, so three warehouses give a
                        // length of 4 and i runs from 1 to 3.
                        for (int i = 1; i < ss.GetLength(0); i++)
                        {
                            warehouseList aW = new warehouseList();
                            aW.warehousecode = ss[i, 0];
                            aW.warehousename = ss[i, 1];
                            wList.lists.Add(aW);
                        }
                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(wList));
                    }
                    else
                    {
                        // The failure response carries errNo "1" and the empty list created with
                        // the object.
                        warehouseLists wList = new warehouseLists();
                        wList.errNo = "1";

                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(wList));
                    }
                }
                else if (flag == "1")//今日数据
                {
                    warehouseInfo aW = new warehouseInfo();
                    // The where 1=1 lets each optional filter be appended with a leading and,
                    // whether or not a warehouse code is added.
                    string s = "select sum(storecnt),sum(areacnt),invcnt,sum(allpack) from board_warehouseinfo where 1=1 ";
                    if (warehouseCode != "*")
                    {
                        // Doubling single quotes keeps a code such as O'K inside the string
                        // literal as O''K.
                        s = s + " and warehousecode='" + warehouseCode.Replace("'", "''") + "'";
                    }
                    // Grouping by invcnt lets the non-aggregated invcnt appear in the select. If
                    // several invcnt values exist, only the first returned group is read below.
                    s = s + " group by invcnt";
                    ss = api._QueryData(s, warehouseCode);
                    if(ss[0,0]=="0")
                    {
                        aW.errNo = "0";

                         // Columns map in select order: info1 gets sum(storecnt), info2
                         // sum(areacnt), info3 invcnt and info4 sum(allpack).
                         aW.info1= ss[1, 0];
                        aW.info2= ss[1, 1];
                        aW.info3= ss[1, 2];
                        aW.info4= ss[1, 3];
                        
                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(aW));
                    }
                    else
                    {
                        // The failure fallback still reports errNo "0" with zero values, so the
                        // client receives zeros rather than an error code.
                        aW.errNo = "0";

                        aW.info1 = "0";
                        aW.info2 = "0";
                        aW.info3 = "0";
                        aW.info4 = "0";
                        aW.info5 = "0";
                       
                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(aW));
                    }
                 }
                else if (flag == "2")//库位利用率
                {
                    storageRate aW = new storageRate();
                    // No group by here, so the query yields a single row of six sums whatever the
                    // filter.
                    string s = "select sum(hlall),sum(hluse),sum(gball),sum(gbuse),sum(ddall),sum(dduse) from board_storerate where 1=1 ";
                    if (warehouseCode != "*")
                    {
                        s = s + " and warehousecode='" + warehouseCode.Replace("'", "''") + "'";
                    }
                    ss = api._QueryData(s, warehouseCode);
                    if (ss[0, 0] == "0")
                    {
                        aW.errNo = "0";

                       aW.hlall= ss[1, 0];
                        aW.hluse = ss[1, 1];
                        // Each rate checks for a zero total before dividing. For example, hlall
                        // 200 and hluse 150 give 150*100/200 = 75, and 1 of 3 gives 33.33 after
                        // rounding to two places.
                        if (Convert.ToDecimal(aW.hlall) != 0)
                        {
                            aW.hlrate = (Math.Round(Convert.ToDecimal(aW.hluse) * 100 / Convert.ToDecimal(aW.hlall), 2)).ToString();
                        }
                        else
                        {
                            aW.hlrate = "0";
                        }

                    aW.gball = ss[1, 2];
                    aW.gbuse= ss[1, 3];
                        if (Convert.ToDecimal(aW.gball) != 0)
                        {
                            aW.gbrate = (Math.Round(Convert.ToDecimal(aW.gbuse) * 100 / Convert.ToDecimal(aW.gball), 2)).ToString();
                        }
                        else
                        {
                            aW.gbrate = "0";
                        }

                        aW.ddall= ss[1, 4];
                        aW.dduse= ss[1, 5];
                        if (Convert.ToDecimal(aW.ddall) != 0)
                        {
                            aW.ddrate = (Math.Round(Convert.ToDecimal(aW.dduse) * 100 / Convert.ToDecimal(aW.ddall), 2)).ToString();
                        }
                        else
                        {
                            aW.ddrate = "0";
                        }

                        // The overall rate pools the three pairs instead of averaging the three
                        // rates. For example, 150 of 200 and 10 of 100 give 160*100/300 = 53.33,
                        // not the mean of 75 and 10.
                        if (Convert.ToDecimal(aW.hlall) + Convert.ToDecimal(aW.gball) + Convert.ToDecimal(aW.ddall) != 0)
                        {
                            aW.rate = (Math.Round((Convert.ToDecimal(aW.hluse) + Convert.ToDecimal(aW.gbuse) + Convert.ToDecimal(aW.dduse)) * 100 / (Convert.ToDecimal(aW.hlall) + Convert.ToDecimal(aW.gball) + Convert.ToDecimal(aW.ddall)), 2)).ToString();
                        }
                        else
                        {
                            aW.rate = "0";
                        }

                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(aW));
                    }
                    else
                    {
                        // Fallback: errNo stays "0" and every count and rate is "0".
                        aW.errNo = "0";
                        
                        aW.hlall= "0";
                        aW.hluse= "0";
                        aW.hlrate = "0";
                        aW.gball = "0";
                        aW.gbuse= "0";
                        aW.gbrate = "0";
                        aW.ddall = "0";
                        aW.dduse= "0";
                        aW.ddrate = "0";
                        aW.rate = "0";
                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(aW));
                    }
                }
                else if (flag == "3") //预警数据
                {
                    int topNum;
                    // TryParse leaves topNum at 0 when num is missing or not a number, so the
                    // query then asks for top 0 rows.
                    int.TryParse(num, out topNum);
                    // topNum is an int, so only its digits enter the SQL text. Rows missing MaxNum
                    // or MinNum are excluded.
                    string s = "select top " + topNum + " warehousename,areaname,value,MaxNum,MinNum,addtime from board_stocklist where MaxNum is not null and MinNum is not null ";
                    if (warehouseCode != "*")
                    {
                        s = s + " and warehousecode='" + warehouseCode.Replace("'", "''") + "'";
                    }
                    ss = api._QueryData(s, warehouseCode);
                   
                    if (ss[0, 0] == "0")
                    {
                        HumituryInfos lW = new HumituryInfos();
                        lW.errNo = "0";
                        for (int i = 1; i < ss.GetLength(0); i++)
                        {
                            HumituryInfo aW = new HumituryInfo();
                            aW.warehousename = ss[i, 0];
                            aW.areaname = ss[i, 1];
                            aW.value = ss[i, 2];
                            // MaxNum is column 3 and MinNum column 4 in the select, hence min from
                            // index 4 and max from index 3.
                            aW.min = ss[i, 4];
                            aW.max = ss[i, 3];
                            aW.addtime = ss[i, 5];
                            lW.lists.Add(aW);
                        }
                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(lW));
                    }
                    else
                    {
                        HumituryInfos lW = new HumituryInfos();
                        lW.errNo = "1";
                       
                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(lW));
                    }
                }
                else if (flag == "4A") //库存盘点 月度盘点
                {
                    string year = context.Request.QueryString["year"] as string;
                    string month = context.Request.QueryString["month"] as string;
                    int yearNum;
                    // Unparsable year or month values become 0 through TryParse, and as ints they
                    // enter the function call only as digits.
                    int.TryParse(year, out yearNum);
                    int monthNum;
                    int.TryParse(month, out monthNum);
                    // isnull(sum(...),0) returns 0 instead of NULL when nothing matches. The where
                    // clause filters the rows returned by the table function.
                    string s = "select isnull(sum(monthdiff_invcode),0),isnull(sum(monthall_invcode),0) from dbo.board_checkstock_month('',"+yearNum+"," + monthNum + ")where 1=1 ";
                    if (warehouseCode != "*")
                    {
                        s = s + " and warehousecode='" + warehouseCode.Replace("'", "''") + "'";
                    }
                    ss = api._QueryData(s, warehouseCode);
                   
                    if (ss[0, 0] == "0")
                    {
                        HumituryYcInfos lW = new HumituryYcInfos();
                        lW.errNo = "0";
                        for (int i = 1; i < ss.GetLength(0); i++)
                        {
                            HumituryYcInfo aW = new HumituryYcInfo();

                            aW.daycnt = ss[i, 0];
                            aW.dayall = ss[i, 1];

                            // dayrate is the share without difference: dayall 50 and daycnt 5 give
                            // (50-5)*100/50 = 90. When both are 0, or dayall is the text "0", the
                            // rate is "100" and no division happens.
                            if(Convert.ToInt32(aW.daycnt)==0&&Convert.ToInt32(ss[i, 1]) == 0)
                            {
                                aW.dayrate = "100";
                            }
                            else if (aW.dayall == "0")
                            {
                                aW.dayrate = "100";
                            }
                            else
                            {
                                aW.dayrate = (Math.Round((Convert.ToDecimal(aW.dayall) - Convert.ToDecimal(aW.daycnt)) * 100 / Convert.ToDecimal(aW.dayall), 2)).ToString(); 
                            }
                            lW.lists.Add(aW);
                        }
                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(lW));
                    }
                    else
                    {
                        // The failure object has the same errNo, errMsg and lists members as the
                        // success type, so the client sees errNo "1" and an empty list.
                        HumituryInfos lW = new HumituryInfos();
                        lW.errNo = "1";
                      
                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(lW));
                    }
                }
                else if (flag == "4B") //库存盘点 季度盘点  
                {
                    string year = context.Request.QueryString["year"] as string;
                    string Jd = context.Request.QueryString["jd"] as string;
                    int yearNum;
                    int.TryParse(year, out yearNum);
                    string month = "";
                    // Quarter jd 1 to 4 maps to its first month: 1, 4, 7 or 10, e.g. jd 3 gives 7.
                    // That month goes into the same table function as the monthly query, and the
                    // quarterly columns jddiff_invcode and jdall_invcode are summed instead.
                    if (Jd == "1") 
                    {
                        month = "1";
                    }
                    if(Jd == "2")
                    {
                        month = "4";
                    }
                    if (Jd == "3")
                    {
                        month = "7";
                    }
                    if (Jd == "4")
                    {
                        month = "10";
                    }
                    string s = "select isnull(sum(jddiff_invcode),0),isnull(sum(jdall_invcode),0) from dbo.board_checkstock_month('',"+yearNum+"," + month + ")where 1=1 ";
                    if (warehouseCode != "*")
                    {
                        s = s + " and warehousecode='" + warehouseCode.Replace("'", "''") + "'";
                    }
                    ss = api._QueryData(s, warehouseCode);
                    
                    if (ss[0, 0] == "0")
                    {
                        HumituryYcInfos lW = new HumituryYcInfos();
                        lW.errNo = "0";
                        for (int i = 1; i < ss.GetLength(0); i++)
                        {
                            HumituryYcInfo aW = new HumituryYcInfo();

                            aW.daycnt = ss[i, 0];
                            aW.dayall = ss[i, 1];

                            // Same rule as the monthly branch: a total of 40 with 10 differences
                            // gives (40-10)*100/40 = 75, and a zero total gives "100".
                            if (Convert.ToInt32(aW.daycnt) == 0 && Convert.ToInt32(ss[i, 1]) == 0)
                            {
                                aW.dayrate = "100";
                            }
                            else if (aW.dayall == "0")
                            {
                                aW.dayrate = "100";
                            }
                            else
                            {
                                aW.dayrate = (Math.Round((Convert.ToDecimal(aW.dayall) - Convert.ToDecimal(aW.daycnt)) * 100 / Convert.ToDecimal(aW.dayall), 2)).ToString(); 
                            }
                            lW.lists.Add(aW);
                        }
                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(lW));
                    }
                    else
                    {
                        HumituryInfos lW = new HumituryInfos();
                        lW.errNo = "1";
                      
                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(lW));
                    }
                }
                else if(flag == "5")//动碰库存
                {
                    // Returns every matching row; there is no top or order by, so the list length
                    // follows the table contents.
                    string s = "select warehousename,invname,num,dzday from board_dzstocklist where 1=1 ";
                    if (warehouseCode != "*")
                    {
                        s = s + " and warehousecode='" + warehouseCode.Replace("'", "''") + "'";
                    }
                    ss = api._QueryData(s, warehouseCode);
                    
                    if (ss[0, 0] == "0")
                    {
                        DzInfos lW = new DzInfos();
                        lW.errNo = "0";
                        for (int i = 1; i < ss.GetLength(0); i++)
                        {
                            DzInfo aW = new DzInfo();
                            aW.warehousename = ss[i, 0];
                            aW.invname = ss[i, 1];
                            aW.num = ss[i, 2];
                            aW.dzday = ss[i, 3];
                            lW.lists.Add(aW);
                        }
                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(lW));
                    }
                    else
                    {
                        DzInfos lW = new DzInfos();
                        lW.errNo = "1";

                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(lW));
                    }
                }
                else if (flag == "6")//第零级包装
                {
                    // Each row yields a name and a rate, which feed both series below.
                    string s = "select warehouename,rate from board_dzinfo where 1=1 ";
                    if (warehouseCode != "*")
                    {
                        s = s + " and warehousecode='" + warehouseCode.Replace("'", "''") + "'";
                    }
                    ss = api._QueryData(s, warehouseCode);
                    // This branch has no else, so when the query does not report success, no body
                    // is written for flag "6".
                    if(ss[0,0]=="0")
                    {
                        lbzbLists lW = new lbzbLists();
                        lW.errNo = "0";

                        // ll collects names only and aa the name/value pairs. Both follow query
                        // row order, so position i in lbname matches entry i in lbzb.
                        List<string> ll = new List<string>();
                        List<lbzb> aa = new List<lbzb>();
                        for (int i = 1; i < ss.GetLength(0); i++)
                        {
                            ll.Add(ss[i,0]);

                            lbzb aw = new lbzb();

                            aw.value = ss[i, 1];
                           
                            aw.name= ss[i, 0];

                            aa.Add(aw);
                        }
                        // Serializing here and again for lW turns both lists into JSON text nested
                        // as string values.
                        lW.lbname = Newtonsoft.Json.JsonConvert.SerializeObject(ll.ToArray());
                        lW.lbzb = Newtonsoft.Json.JsonConvert.SerializeObject(aa);

                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(lW));

                    }


                }
                else if (flag == "7")//动碰库存 零级包装
                {
                    // Aggregates with no group by, so a single row of four sums is read from row
                    // 1.
                    string s = "select sum(qssku),sum(qsqty),sum(ybsku),sum(ybqty) from board_dzlist where 1=1 ";
                    if (warehouseCode != "*")
                    {
                        s = s + " and warehousecode='" + warehouseCode.Replace("'", "''") + "'";
                    }
                    ss = api._QueryData(s, warehouseCode);
                    
                    if (ss[0, 0] == "0")
                    {
                        DzStock aW = new DzStock();
                        aW.errNo = "0";

                        aW.qssku = ss[1, 0];
                        aW.qsqty = ss[1, 1];
                        aW.ybsku = ss[1, 2];
                        aW.ybqty = ss[1, 3];
                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(aW));
                    }
                    else
                    {
                        // This fallback sets errNo "1" with zeros, unlike flags 1, 2 and 9, whose
                        // fallbacks keep errNo "0".
                        DzStock aW = new DzStock();
                        aW.errNo = "1";

                        aW.qssku = "0";
                        aW.qsqty = "0";
                        aW.ybsku = "0";
                        aW.ybqty = "0";

                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(aW));
                    }
                }
                else if (flag == "8")//出库及时率
                {
                    // Results are grouped per warehouse, and the loop below adds the groups back
                    // together. With "*" the totals therefore span every warehouse.
                    string s = "select warehousename,sum(finishcnt),sum(ordercnt) from board_outstockrate where 1=1 ";
                    if (warehouseCode != "*")
                    {
                        s = s + " and warehousecode='" + warehouseCode.Replace("'", "''") + "'";
                    }
                    s = s + " group by warehousename";
                    ss = api._QueryData(s, warehouseCode);
                    if (ss[0, 0] == "0")
                    {
                        OutStockRate aW = new OutStockRate();
                        aW.errNo = "0";

                        decimal finishcnt = 0, ordercnt = 0;
                        // Rows (A, 8, 10) and (B, 2, 10) give finishcnt 10 and ordercnt 20, so
                        // rate becomes 10*100/20 = 50.
                        for (int i = 1; i < ss.GetLength(0); i++)
                        {
                            finishcnt += Convert.ToDecimal(ss[i, 1]);
                            ordercnt += Convert.ToDecimal(ss[i, 2]);
                        }
                        aW.ordercnt = ordercnt.ToString();
                        aW.finishcnt = finishcnt.ToString();
                        // ordercnt is converted back from its own ToString text; a zero total
                        // gives rate "0" without dividing.
                        if (Convert.ToDecimal(aW.ordercnt) != 0)
                        {
                            aW.rate = (Math.Round(Convert.ToDecimal(aW.finishcnt) * 100 / Convert.ToDecimal(aW.ordercnt), 2)).ToString();
                        }
                        else
                        {
                            aW.rate = "0";
                        }
                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(aW));
                    }
                    else
                    {
                        // The failure response uses DzStock, so its members are qssku, qsqty,
                        // ybsku and ybqty rather than ordercnt, finishcnt and rate.
                        DzStock aW = new DzStock();
                        aW.errNo = "1";

                        aW.qssku = "0";
                        aW.qsqty = "0";
                        aW.ybsku = "0";
                        aW.ybqty = "0";

                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(aW));
                    }
                }
                else if (flag == "9")//出入完成率
                {
                    warehouseInfo aW = new warehouseInfo();
                    // A single aggregate row: columns 0 and 1 are outbound finished and ordered
                    // counts, and columns 2 and 3 are inbound.
                    string s = "select sum(outfinishcnt),sum(outordercnt),sum(infinishcnt),sum(inordercnt) from board_inoutrate where 1=1 ";
                    if (warehouseCode != "*")
                    {
                        s = s + " and warehousecode='" + warehouseCode.Replace("'", "''") + "'";
                    }
                    ss = api._QueryData(s, warehouseCode);
                   
                    if (ss[0, 0] == "0")
                    {
                        aW.errNo = "0";

                        // info1 is outfinishcnt*100/outordercnt and info2 is
                        // infinishcnt*100/inordercnt, each rounded to two places; 45 of 60 gives
                        // 75. The test is on the finished count, so zero finished yields "0"
                        // without dividing.
                        if (Convert.ToDecimal(ss[1, 0]) != 0)
                        {
                            aW.info1 = (Math.Round(Convert.ToDecimal(ss[1, 0]) * 100 / Convert.ToDecimal(ss[1, 1]), 2)).ToString();
                        }
                        else
                        {
                            aW.info1 = "0";
                        }
                        if (Convert.ToDecimal(ss[1, 2]) != 0)
                        {
                            aW.info2 = (Math.Round(Convert.ToDecimal(ss[1, 2]) * 100 / Convert.ToDecimal(ss[1, 3]), 2)).ToString();
                        }
                        else
                        {
                            aW.info2 = "0";
                        }

                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(aW));
                    }
                    else
                    {
                        // Fallback with errNo "0" and info1 to info5 set to "0".
                        aW.errNo = "0";

                        aW.info1 = "0";
                        aW.info2 = "0";
                        aW.info3 = "0";
                        aW.info4 = "0";
                        aW.info5 = "0";

                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(aW));
                    }
                }
                else if (flag == "10")//库存动态
                {
                    stockInfo aW = new stockInfo();
                    // A single row of six sums, copied into stockInfo as returned, in select
                    // order.
                    string s = "select sum(todaynum),sum(monthnum),sum(lastweeknum),sum(todaysku),sum(monthsku),sum(lastweeksku) from board_stockreport where 1=1 ";
                    if (warehouseCode != "*")
                    {
                        s = s + " and warehousecode='" + warehouseCode.Replace("'", "''") + "'";
                    }
                    ss = api._QueryData(s, warehouseCode);
                   
                    if (ss[0, 0] == "0")
                    {
                        aW.errNo = "0";
                        aW.todaynum = ss[1, 0];
                        aW.monthnum = ss[1, 1];
                        aW.lastweeknum = ss[1, 2];
                        aW.todaysku = ss[1, 3];
                        aW.monthsku = ss[1, 4];
                        aW.lastweeksku = ss[1, 5];

                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(aW));
                    }
                    else
                    {
                        // errNo is not assigned on this path.
                        aW.todaynum = "0"; ;
                        aW.monthnum = "0";
                        aW.lastweeknum = "0";
                        aW.todaysku = "0";
                        aW.monthsku = "0";
                        aW.lastweeksku = "0";

                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(aW));
                    }
                }
                else if (flag == "11")//周拣货量
                {
                    warehouseInfo aW = new warehouseInfo();
                    // The table function takes the code as an argument, so "*" is replaced with an
                    // empty string before quoting, and _QueryData receives the replaced value as
                    // well.
                    if(warehouseCode=="*")
                    {
                        warehouseCode = "";
                    }
                    // The result is read down the first column: rows 1 to 4 become info1 to info4.
                    ss = api._QueryData("select * from dbo.getTask_week('" + warehouseCode.Replace("'", "''") + "')", warehouseCode);
                    if (ss[0, 0] == "0")
                    {
                        aW.errNo = "0";
                        aW.info1 = ss[1, 0];
                        aW.info2 = ss[2, 0];
                        aW.info3 = ss[3, 0];
                        aW.info4 = ss[4, 0];
                       

                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(aW));
                    }
                    else
                    {
                        // The fallback puts JSON-shaped text in info1 and info2, an empty array
                        // and an array of three empty arrays. Because the fields are strings, the
                        // serializer emits that text as quoted strings.
                        aW.errNo = "0";
                        aW.info1 = "[]";
                        aW.info2 = "[[],[],[]]";

                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(aW));
                    }
                }
                else if (flag == "12")//月总量总结
                {
                    warehouseInfo aW = new warehouseInfo();
                    // Same handling as flag "11": "*" becomes an empty string for the function
                    // argument and for _QueryData.
                    if (warehouseCode == "*")
                    {
                        warehouseCode = "";
                    }
                    // Rows 1 to 4 of the first column become info1 to info4, as in the weekly
                    // branch.
                    ss = api._QueryData("select * from dbo.getTask_month('" + warehouseCode.Replace("'", "''") + "')", warehouseCode);
                    if (ss[0, 0] == "0")
                    {
                        aW.errNo = "0";
                        aW.info1 = ss[1, 0];
                        aW.info2 = ss[2, 0];
                        aW.info3 = ss[3, 0];
                        aW.info4 = ss[4, 0];


                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(aW));
                    }
                    else
                    {
                        // Same fallback text as the weekly branch, with errNo "0".
                        aW.errNo = "0";
                        aW.info1 = "[]";
                        aW.info2 = "[[],[],[]]";

                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(aW));
                    }
                }

            }
        }

        /// <summary>
        /// Turns null into an empty string and anything else into its trimmed ToString text, e.g. "
        /// A01 " becomes "A01".
        /// </summary>
        public string IfNull(object value)
        {
            return value != null ? value.ToString().Trim() : string.Empty;
        }

        /// <summary>
        /// Returning false tells ASP.NET not to reuse this instance for another request, so each
        /// request gets its own handler and its own api object.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
