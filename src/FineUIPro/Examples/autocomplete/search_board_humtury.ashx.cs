/*
 * Serves warehouse board data as JSON, chosen by the request's warehouseCode, flag and num query
 * values. When warehouseCode is present, each flag from "0" to "4" picks one SQL query that runs
 * through WmsImpl._QueryData. The returned string[,] is read with row 0, column 0 as a status,
 * where "0" means success, and with data rows from index 1 on. Those rows are copied by column
 * position into small result objects, which Json.NET writes as the body with content type
 * text/plain. A warehouseCode of "*" drops the warehouse filter, and any other code is quoted
 * through SqlEscape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using WMSService;

namespace FineUIPro.Examples.autocomplete
{
    /// <summary>
    /// Summary description for search_board_humtury
    /// </summary>
    public class search_board_humtury : IHttpHandler, IRequiresSessionState
    {
        WmsImpl api = new WmsImpl();
        public void ProcessRequest(HttpContext context)
        {
            WmsImpl api = new WmsImpl();
            string WarehouseCode = context.Request.QueryString["warehouseCode"];
            string flag = context.Request.QueryString["flag"];
            string num = context.Request.QueryString["num"];

            // Without a warehouse code no branch runs and the body stays empty, even for flags "0"
            // and "2", whose SQL does not use the code; an unrecognised flag also writes nothing.
            if (!string.IsNullOrEmpty(WarehouseCode))
            {
                if (flag== "0")
                {
                    // Lists every warehouse whatever code was requested, with column 0 as the code
                    // and column 1 as the name, in select order.
                    string sql = "select warehousecode,warehousename from bd_warehouseinfo";
                    string[,] results = api._QueryData(sql, WarehouseCode);
                    if (results[0, 0] == "0")
                    {
                        warehouseLists w = new warehouseLists();
                        w.errNo = "0";
                        // Starts at 1 because row 0 carries the status, so a result holding only
                        // the status row gives errNo "0" and an empty list.
                        for (int i = 1; i < results.GetLength(0); i++)
                        {
                            warehouseList wd = new warehouseList();
                            wd.warehousecode = results[i, 0];
                            wd.warehousename = results[i, 1];
                            w.lists.Add(wd);
                        }
                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(w));
                    }
                    else
                    {
                        warehouseLists w = new warehouseLists();
                        // Any status other than "0" is reported as errNo "1" with an empty list.
                        w.errNo = "1";
                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(w));
                    }
                    

                }
                else if (flag == "1")
                {
                    warehouseInfo warehouseInfo = new warehouseInfo();
                    // The three sums come back as one data row at index 1 and map in select order
                    // to info1..info3; "where 1=1" lets the optional warehouse condition be
                    // appended with a plain " and".
                    string sql = "select sum(allcnt),sum(onlinecnt),sum(offlinecnt) from board_humturyinfo where 1=1 ";
                    // A code of "*" means all warehouses, so the sums cover every row of the
                    // table.
                    if (WarehouseCode!="*")
                    {
                        sql += " and warehousecode='" + SqlEscape(WarehouseCode) + "'";
                    }
                    string[,] results = api._QueryData(sql, WarehouseCode);
                    if (results[0, 0] == "0")
                    {
                        warehouseInfo.errNo = "0";
                        warehouseInfo.info1 = results[1, 0];
                        warehouseInfo.info2 = results[1, 1];
                        warehouseInfo.info3 = results[1, 2];
                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(warehouseInfo));
                    }
                    else
                    {
                        // On a failed query all five info fields are set to "0", including info4
                        // and info5, which the success path leaves unset, and errNo is still "0".
                        warehouseInfo.errNo = "0";
                        warehouseInfo.info1 = "0";
                        warehouseInfo.info2 = "0";
                        warehouseInfo.info3 = "0";
                        warehouseInfo.info4 = "0";
                        warehouseInfo.info5 = "0";
                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(warehouseInfo));
                    }
                }
                else if (flag == "2")
                {
                    // select * is mapped by position, so columns 0 to 6 must stay in the order
                    // title, wdinfo, sdinfo, maxtemp, mintemp, maxhumi, minhumi; the whole table
                    // is read, ordered by warehouse code, whatever code was requested.
                    string sql = "select * from board_humturyinfo_detail order by warehousecode";
                    Humitures humitures = new Humitures();
                    string[,] results = api._QueryData(sql, WarehouseCode);
                    if (results[0, 0] == "0")
                    {
                        humitures.errNo = "0";
                        for (int i = 1; i < results.GetLength(0); i++)
                        {
                            Humiture hu = new Humiture();
                            hu.title = results[i, 0];
                            hu.wdinfo = results[i, 1];
                            hu.sdinfo = results[i, 2];
                            hu.maxtemp = results[i, 3];
                            hu.mintemp = results[i, 4];
                            hu.maxhumi = results[i, 5];
                            hu.minhumi = results[i, 6];
                            humitures.datas.Add(hu);
                        }
                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(humitures));

                    }
                    else
                    {
                        // A failed query still reports errNo "0", with datas left as an empty
                        // list.
                        humitures.errNo = "0";
                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(humitures));
                    }
                }
                else if (flag == "3")
                {
                    int topNum;
                    // Only the parsed integer text reaches the SQL: num "5" gives "select top 5
                    // ...", and a non-integer such as "abc" gives "select top 0 ...", which
                    // returns no data rows.
                    string top = int.TryParse(num, out topNum) ? topNum.ToString() : "0";
                    string sql = "select top " + top + " warehousename,areaname,value,MaxNum,MinNum,addtime from board_stocklist where MaxNum is not null and MinNum is not null ";
                    if (WarehouseCode != "*")
                    {
                        sql += " and warehousecode='" + SqlEscape(WarehouseCode) + "'";
                    }
                    string[,] results = api._QueryData(sql, WarehouseCode);
                    if (results[0, 0] == "0")
                    {
                        HumituryInfos humitures = new HumituryInfos();
                        humitures.errNo = "0";
                        for (int i = 1; i < results.GetLength(0); i++)
                        {
                            HumituryInfo hu = new HumituryInfo();
                            hu.warehousename = results[i, 0];
                            hu.areaname = results[i, 1];
                            hu.value = results[i, 2];
                            // The select lists MaxNum before MinNum, so column 4 is the minimum
                            // and column 3 the maximum.
                            hu.min = results[i, 4];
                            hu.max = results[i, 3];
                            hu.addtime = results[i, 5];
                            humitures.lists.Add(hu);
                        }
                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(humitures));

                    }
                    else
                    {
                        HumituryInfos humitures = new HumituryInfos();
                        humitures.errNo = "1";
                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(humitures));
                    }
                }
                else if (flag == "4")
                {
                    // Sums the day and month counts and totals; an aggregate without GROUP BY
                    // gives one data row, so lists is expected to hold a single entry.
                    string sql = "select sum(daycnt),sum(dayall),sum(monthcnt),sum(monthall) from board_humitureRate where 1=1 ";
                    if (WarehouseCode != "*")
                    {
                        sql += " and warehousecode='" + SqlEscape(WarehouseCode) + "'";
                    }
                    string[,] results = api._QueryData(sql, WarehouseCode);
                    if (results[0, 0] == "0")
                    {
                        HumituryYcInfos humitures = new HumituryYcInfos();
                        humitures.errNo = "0";
                        for (int i = 1; i < results.GetLength(0); i++)
                        {
                            HumituryYcInfo hu = new HumituryYcInfo();
                            hu.daycnt = results[i, 0];
                            // A zero total is replaced by "1" so the rate division below cannot
                            // divide by zero; with daycnt 0 the rate then comes out as "0".
                            hu.dayall = Convert.ToDecimal(results[i, 1]) == 0 ? "1" : results[i, 1];
                            // The rate is a percentage rounded to two decimals and formatted with
                            // the current culture: daycnt 1 and dayall 3 give 100/3 = 33.333...,
                            // which becomes "33.33".
                            hu.dayrate =Math.Round(Convert.ToDecimal(hu.daycnt) * 100 / Convert.ToDecimal(hu.dayall),2).ToString();
                            hu.monthcnt = results[i, 2];
                            hu.monthall = Convert.ToDecimal(results[i, 3]) == 0 ? "1" : results[i, 3]; 
                            hu.monthrate = Math.Round(Convert.ToDecimal(hu.monthcnt) * 100 / Convert.ToDecimal(hu.monthall), 2).ToString();
                            humitures.lists.Add(hu);
                        }
                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(humitures));

                    }
                    else
                    {
                        // A failure here uses the flag "3" envelope, with errNo "1" and an empty
                        // lists.
                        HumituryInfos humitures = new HumituryInfos();
                        humitures.errNo = "1";
                        context.Response.ContentType = "text/plain";
                        context.Response.Write(Newtonsoft.Json.JsonConvert.SerializeObject(humitures));
                    }
                }
                
            }




        }

        /// <summary>
        /// Doubles each single quote so the code stays inside its quoted SQL literal, e.g. a'b
        /// becomes a''b. Its callers run only after the empty check, so value is not null here.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Turns null into an empty string and anything else into its trimmed text, e.g. " A1 "
        /// gives "A1".
        /// </summary>
        public string IfNull(object value)
        {
            return value!=null?value.ToString().Trim():string.Empty;
        }

        /// <summary>
        /// False makes ASP.NET use a fresh handler instance for each request, so instance fields
        /// are not shared between requests.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
    /// <summary>
    /// Envelope for flag "2". datas starts as an empty list, so a response without rows still
    /// serializes it as [], and errMsg, never set here, is written as null.
    /// </summary>
    class Humitures
    {
        public string errNo;
        public string errMsg;
        public List<Humiture> datas = new List<Humiture>();
    }

    /// <summary>
    /// One row of board_humturyinfo_detail, filled from columns 0 to 6 by position.
    /// </summary>
    class Humiture
    {
        public string title;
        public string wdinfo;
        public string sdinfo;
        public string maxtemp;
        public string mintemp;
        public string maxhumi;
        public string minhumi;
    }
}
