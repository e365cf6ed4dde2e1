/*
 * Loads query template configuration from the system database through WMSService.WmsImpl and
 * exposes it as arrays of row objects. The configuration covers a master query row plus its de,
 * detail, add, filter, button, print, delete-check and print-info rows and a language list.
 * GetAllQuery is a BackgroundWorker DoWork handler that loads every template in one batched call
 * and groups the child rows by MenuID and TempletID into the static SysQuery cache, keyed by the
 * comma-joined primary key values. The parameterized constructor joins its argument values the
 * same way; on a cache hit it rebuilds the arrays from cached dictionaries and reads delete
 * checks, print info and languages live, otherwise GetSysQueryNew queries each table separately.
 * Failures are reported through result_err rather than exceptions, and the lookup methods at the
 * end search the arrays after one of these paths has filled them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Data;

namespace WMSQueryTemplet
{
    /// <summary>
    /// Holds one template's loaded configuration in instance fields, alongside a static cache
    /// shared by every instance.
    /// </summary>
    public class GetSysQuery
    {
        /// <summary>
        /// Data access gateway. Every query here goes through its QueryDataArrayNew, QueryDataNew
        /// and QueryDataNew_Column calls, whose results are string grids with a status in cell
        /// [0,0]: "0" for success, "-1" for failure with the reason in cell [0,1].
        /// </summary>
        private WMSService.WmsImpl api = new WMSService.WmsImpl();        
        
        /// <summary>
        /// Error slot written by the loaders. Index 0 takes the failing status and index 1 a
        /// message. It starts as {"0", ""} and is not reset between loads, so callers check index 0
        /// after construction to tell success from failure.
        /// </summary>
        public string[] result_err = new string[] { "0", string.Empty };

        /// <summary>
        /// Returns the projected dictionaries of every row whose MenuID and TempletID values equal
        /// the given pair, in array order, using exact string equality. Returns null when the array
        /// itself is null, which happens when that section was never built, and returns an empty
        /// list when nothing matches.
        /// </summary>
        public List<Dictionary<string, string>> getByPrimaryKey(Sys_Query_Templet[] sys_Query_Templets, string MenuID, string TempletID)
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            if (sys_Query_Templets == null)
            {
                return null;
            }
            foreach (Sys_Query_Templet sys_Query_Templet in sys_Query_Templets)
            {
                if (sys_Query_Templet.GetValue("MenuID") == MenuID && sys_Query_Templet.GetValue("TempletID") == TempletID)
                {
                    // GetHashtableStr turns the row into a name-to-value dictionary, which is the
                    // form stored in the SysQuery cache and read back by the constructor.
                    list.Add(sys_Query_Templet.GetHashtableStr());
                }
            }
            return list;
        }

        public List<Dictionary<string, string>> setByPrimaryKey(Sys_Query_Templet[] sys_Query_Templets, List<Dictionary<string, string>> data)
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            sys_Query_Templets = new Sys_Query_Templet[data.Count];
            for (int i = 0; i < sys_Query_Templets.Length; i++)
            {
                sys_Query_Templets[i] = new Sys_Query_Templet();
                sys_Query_Templets[i].SetValue(data[i]);
            }
            return list;
        }

        /// <summary>
        /// Per-table helper instances for GetAllQuery. Their excludeList is filled there, and they
        /// build both the unfiltered bulk SELECT text and the comma-separated column lists used to
        /// name grid columns.
        /// </summary>
        private Sys_Query Sys_Query = new Sys_Query();
        private Sys_QueryDe Sys_QueryDe = new Sys_QueryDe();
        private Sys_QueryDe_Print Sys_QueryDe_Print = new Sys_QueryDe_Print();
        private Sys_QueryDe_Filter Sys_QueryDe_Filter = new Sys_QueryDe_Filter();
        private Sys_QueryDetail_Filter Sys_QueryDetail_Filter = new Sys_QueryDetail_Filter();
        private Sys_QueryDetail Sys_QueryDetail = new Sys_QueryDetail();
        private Sys_QueryAdd Sys_QueryAdd = new Sys_QueryAdd();
        private Sys_QueryAdd_Detail Sys_QueryAdd_Detail = new Sys_QueryAdd_Detail();
        private Sys_QueryDe_Button Sys_QueryDe_Button = new Sys_QueryDe_Button();

        /// <summary>
        /// Rows for all templates returned by the bulk load. getByPrimaryKey filters them per
        /// template before they go into the cache, and they stay null for any section that was not
        /// built.
        /// </summary>
        private Sys_QueryDe[] Sys_QueryDe_0 = null;
        private Sys_QueryDe_Print[] Sys_QueryDe_Print_0 = null;
        private Sys_QueryDe_Filter[] Sys_QueryDe_Filter_0 = null;
        private Sys_QueryDetail_Filter[] Sys_QueryDetail_Filter_0 = null;
        private Sys_QueryDetail[] Sys_QueryDetail_0 = null;
        private Sys_QueryAdd[] Sys_QueryAdd_0 = null;
        private Sys_QueryAdd_Detail[] Sys_QueryAdd_Detail_0 = null;
        private Sys_QueryDe_Button[] Sys_QueryDe_Button_0 = null;
        /// <summary>
        /// Print-info rows for the current template. Both the cache path and GetSysQueryNew fill
        /// this array from a live query.
        /// </summary>
        public Sys_QueryDe_PrintInfo[] Sys_QueryDe_PrintInfo = null;
        /// <summary>
        /// Empty template whose GetQuerySQL builds the print-info query from the caller's criteria.
        /// </summary>
        private Sys_QueryDe_PrintInfo Sys_QueryDe_PrintInfo_0 = new Sys_QueryDe_PrintInfo();

        /// <summary>
        /// Public results for the template chosen by the constructor. Each is null until a load
        /// path sets it, and stays null for a section whose status is neither "0" nor "-1".
        /// </summary>
        public Sys_Query sys_Query = null;
        public Sys_QueryDe[] sys_QueryDe = null;
        public Sys_QueryDe_Button[] sys_QueryDe_Button = null;
        public Sys_QueryDe_Filter[] sys_QueryDe_Filter = null;
        public Sys_QueryDe_Print[] sys_QueryDe_Print = null;
        public Sys_QueryDetail[] sys_QueryDetail = null;
        public Sys_QueryDetail_Filter[] sys_QueryDetail_Filter = null;
        public Sys_QueryAdd[] sys_QueryAdd = null;
        public Sys_QueryAdd_Detail[] sys_QueryAdd_Detail = null;

        /// <summary>
        /// Empty row objects in GetSysQueryNew. They build SQL from htList and supply the default
        /// exclude lists, and they hold no loaded data.
        /// </summary>
        private Sys_QueryDe sys_QueryDe_0 = new Sys_QueryDe();
        private Sys_QueryDe_Button sys_QueryDe_Button_0 = new Sys_QueryDe_Button();
        private Sys_QueryDe_Print sys_QueryDe_Print_0 = new Sys_QueryDe_Print();
        private Sys_QueryDetail sys_QueryDetail_0 = new Sys_QueryDetail();
        private Sys_QueryDe_Filter sys_QueryDe_Filter_0 = new Sys_QueryDe_Filter();
        private Sys_QueryDetail_Filter sys_QueryDetail_Filter_0 = new Sys_QueryDetail_Filter();

        private Sys_QueryAdd sys_QueryAdd_0 = new Sys_QueryAdd();
        private Sys_QueryAdd_Detail sys_QueryAdd_Detail_0 = new Sys_QueryAdd_Detail();

        /// <summary>
        /// Provides the Split and GetColName string helpers used to build column lists and to match
        /// column names.
        /// </summary>
        private WMSService.PrivateFunc pf = new WMSService.PrivateFunc();

        /// <summary>
        /// Leaves every array null. This constructor is used when GetAllQuery will be run as a
        /// background job on the instance.
        /// </summary>
        public GetSysQuery()
        {

        }
        /// <summary>
        /// Set to true only when GetAllQuery reaches its end. An early return on a "-1" section
        /// status leaves both unchanged.
        /// </summary>
        public static bool isFinish = false;
        public static bool isLoad = false;

        private Sys_QueryDe_DelCheck Sys_QueryDe_DelCheck = new Sys_QueryDe_DelCheck();

        private Sys_QueryDe_DelCheck sys_QueryDe_DelCheck_0 = new Sys_QueryDe_DelCheck();
        /// <summary>
        /// Delete-check rows. The constructor's cache path and GetSysQueryNew fill them; the bulk
        /// load never does.
        /// </summary>
        Sys_QueryDe_DelCheck[] Sys_QueryDe_DelCheck_0 = null;
        public Sys_QueryDe_DelCheck[] sys_QueryDe_DelCheck = null;

        /// <summary>
        /// Object text mapping language IDs to names, built from sys_language. It becomes "{}" when
        /// that query reports status "1", and stays null if an earlier section returns first.
        /// </summary>
        public string LanguageList;
        /// <summary>
        /// Optional column exclude lists for GetSysQueryNew. A null list is replaced on first use
        /// by the matching helper's excludeList. That one ArrayList instance is then assigned to
        /// every row object built for the section, so changing it affects all of them.
        /// </summary>
        public ArrayList excludeList = null;
        public ArrayList excludeListDe_DelCheck;
        public ArrayList excludeListDe;
        public ArrayList excludeListDetail;
        public ArrayList excludeListAdd;
        public ArrayList excludeListAdd_Detail;
        public ArrayList excludeListDe_Filter;
        public ArrayList excludeListDetail_Filter;
        public ArrayList excludeListDe_Button;
        public ArrayList excludeListDe_Print;
        public ArrayList excludeListDe_PrintInfo;
        /// <summary>
        /// Static grids from the last bulk load, one per statement in the order the SQL was added
        /// to dataCheckRow. They are also handed back to the BackgroundWorker as e.Result.
        /// </summary>
        public static List<string[,]> result = null;

        /// <summary>
        /// Loads every template at once and fills SysQuery. It builds nine unfiltered SELECT
        /// statements, sends them in one QueryDataArrayNew call and turns the child grids into row
        /// objects. It then walks the master rows and stores, for each template, the master row and
        /// its eight child lists. Any section reporting "-1" records the error and returns before
        /// the cache is filled.
        /// </summary>
        public void GetAllQuery(object sender, DoWorkEventArgs e)
        {
            // Maps each SQL text to the parameter "0". Its Keys and Values arrays are passed
            // together, and result[k] is read as the answer to the k-th statement added, so the
            // Add order below fixes every result index. Two identical SQL texts would make Add
            // throw ArgumentException.
            Dictionary<string, string> dataCheckRow = new Dictionary<string, string>();
            // Empty criteria, so each GetQuerySQL call below yields a query over the whole table.
            Dictionary<string, string> htGet = new Dictionary<string, string>();
            this.Sys_Query = new Sys_Query();
            // These names are class members rather than table columns, so they are kept out of the
            // generated column list. The same five names are excluded for every table below.
            Sys_Query.excludeList.Add("tabName");
            Sys_Query.excludeList.Add("primaryKey");
            Sys_Query.excludeList.Add("colCount");
            Sys_Query.excludeList.Add("endString");
            Sys_Query.excludeList.Add("excludeList");
            // Index 0: master rows.
            dataCheckRow.Add(Sys_Query.GetQuerySQL(Sys_Query.excludeList, htGet), "0");
            this.Sys_QueryDe = new Sys_QueryDe();
            this.Sys_QueryDe.excludeList.Add("tabName");
            this.Sys_QueryDe.excludeList.Add("primaryKey");
            this.Sys_QueryDe.excludeList.Add("colCount");
            this.Sys_QueryDe.excludeList.Add("endString");
            this.Sys_QueryDe.excludeList.Add("excludeList");
            // Index 1: de rows. They are ordered by displayorders so each template's list keeps
            // display order after grouping.
            dataCheckRow.Add(Sys_QueryDe.GetQuerySQL(Sys_QueryDe.excludeList, htGet) + " order by displayorders ", "0");
            this.Sys_QueryDe_Print = new Sys_QueryDe_Print();
            this.Sys_QueryDe_Print.excludeList.Add("tabName");
            this.Sys_QueryDe_Print.excludeList.Add("primaryKey");
            this.Sys_QueryDe_Print.excludeList.Add("colCount");
            this.Sys_QueryDe_Print.excludeList.Add("endString");
            this.Sys_QueryDe_Print.excludeList.Add("excludeList");
            // Index 2: print rows.
            dataCheckRow.Add(Sys_QueryDe_Print.GetQuerySQL(Sys_QueryDe_Print.excludeList, htGet), "0");
            this.Sys_QueryDe_Filter = new Sys_QueryDe_Filter();
            this.Sys_QueryDe_Filter.excludeList.Add("tabName");
            this.Sys_QueryDe_Filter.excludeList.Add("primaryKey");
            this.Sys_QueryDe_Filter.excludeList.Add("colCount");
            this.Sys_QueryDe_Filter.excludeList.Add("endString");
            this.Sys_QueryDe_Filter.excludeList.Add("excludeList");
            // Index 3: de filter rows.
            dataCheckRow.Add(Sys_QueryDe_Filter.GetQuerySQL(Sys_QueryDe_Filter.excludeList, htGet), "0");
            this.Sys_QueryDetail_Filter = new Sys_QueryDetail_Filter();
            this.Sys_QueryDetail_Filter.excludeList.Add("tabName");
            this.Sys_QueryDetail_Filter.excludeList.Add("primaryKey");
            this.Sys_QueryDetail_Filter.excludeList.Add("colCount");
            this.Sys_QueryDetail_Filter.excludeList.Add("endString");
            this.Sys_QueryDetail_Filter.excludeList.Add("excludeList");
            // Index 4: detail filter rows.
            dataCheckRow.Add(Sys_QueryDetail_Filter.GetQuerySQL(Sys_QueryDetail_Filter.excludeList, htGet), "0");
            this.Sys_QueryDetail = new Sys_QueryDetail();
            this.Sys_QueryDetail.excludeList.Add("tabName");
            this.Sys_QueryDetail.excludeList.Add("primaryKey");
            this.Sys_QueryDetail.excludeList.Add("colCount");
            this.Sys_QueryDetail.excludeList.Add("endString");
            this.Sys_QueryDetail.excludeList.Add("excludeList");
            // Index 5: detail rows, ordered by displayorders.
            dataCheckRow.Add(Sys_QueryDetail.GetQuerySQL(Sys_QueryDetail.excludeList, htGet) + " order by displayorders ", "0");
            this.Sys_QueryAdd = new Sys_QueryAdd();
            this.Sys_QueryAdd.excludeList.Add("tabName");
            this.Sys_QueryAdd.excludeList.Add("primaryKey");
            this.Sys_QueryAdd.excludeList.Add("colCount");
            this.Sys_QueryAdd.excludeList.Add("endString");
            this.Sys_QueryAdd.excludeList.Add("excludeList");
            // Index 6: add rows, ordered by displayorders.
            dataCheckRow.Add(Sys_QueryAdd.GetQuerySQL(Sys_QueryAdd.excludeList, htGet)+ " order by displayorders ", "0");
            this.Sys_QueryAdd_Detail = new Sys_QueryAdd_Detail();
            this.Sys_QueryAdd_Detail.excludeList.Add("tabName");
            this.Sys_QueryAdd_Detail.excludeList.Add("primaryKey");
            this.Sys_QueryAdd_Detail.excludeList.Add("colCount");
            this.Sys_QueryAdd_Detail.excludeList.Add("endString");
            this.Sys_QueryAdd_Detail.excludeList.Add("excludeList");
            // Index 7: add-detail rows, ordered by displayorders.
            dataCheckRow.Add(Sys_QueryAdd_Detail.GetQuerySQL(Sys_QueryAdd_Detail.excludeList, htGet)+ " order by displayorders ", "0");
            this.Sys_QueryDe_Button = new Sys_QueryDe_Button();
            this.Sys_QueryDe_Button.excludeList.Add("tabName");
            this.Sys_QueryDe_Button.excludeList.Add("primaryKey");
            this.Sys_QueryDe_Button.excludeList.Add("colCount");
            this.Sys_QueryDe_Button.excludeList.Add("endString");
            this.Sys_QueryDe_Button.excludeList.Add("excludeList");
            // Index 8: button rows, ordered by flwid.
            dataCheckRow.Add(Sys_QueryDe_Button.GetQuerySQL(Sys_QueryDe_Button.excludeList, htGet) + " order by flwid ", "0");
            // One round trip returns a list of grids. Each grid's cell [0,0] is the status of its
            // own statement.
            result = api.QueryDataArrayNew(dataCheckRow.Keys.ToArray(), dataCheckRow.Values.ToArray());
            e.Result = result;
            // An empty list skips all grouping, yet isLoad and isFinish are still set below.
            if (result.Count > 0)
            {
                string[] strCol;
                // For de rows the column names come from a separate QueryDataNew_Column call on
                // the same SQL. Each row object then reads grid row i by those names. The array
                // has one entry per grid row.
                if (result[1][0, 0] == "0")
                {
                    string[,] tempCol = api.QueryDataNew_Column(dataCheckRow.Keys.ElementAt(1), "0");
                    Sys_QueryDe_0 = new Sys_QueryDe[result[1].GetLength(0)];
                    for (int i = 0; i < result[1].GetLength(0); i++)
                    {
                        Sys_QueryDe_0[i] = new Sys_QueryDe();
                        Sys_QueryDe_0[i].excludeList = Sys_QueryDe.excludeList;
                        Sys_QueryDe_0[i].SetValue(result[1], tempCol, i);
                    }
                }
                else if (result[1][0, 0] == "-1")
                {
                    // A "-1" on any section stops the whole load. Later sections stay unbuilt and
                    // SysQuery gets no entries from this run.
                    result_err[0] = result[1][0, 0];
                    result_err[1] = "获取Sys_QueryDe查询配置失败,原因:" + result[1][0, 1];
                    return;

                }
                // Print rows take their column names by splitting GetSQL's comma-separated list,
                // so the grid's column order must match that list. For example, a list "a,b,c"
                // names grid columns 0, 1 and 2 as a, b and c.
                if (result[2][0, 0] == "0")
                {
                    strCol = pf.Split(Sys_QueryDe_Print.GetSQL(Sys_QueryDe_Print.excludeList), ",", false);
                    Sys_QueryDe_Print_0 = new Sys_QueryDe_Print[result[2].GetLength(0)];
                    for (int i = 0; i < result[2].GetLength(0); i++)
                    {
                        Sys_QueryDe_Print_0[i] = new Sys_QueryDe_Print();
                        Sys_QueryDe_Print_0[i].excludeList = Sys_QueryDe_Print.excludeList ;
                        Sys_QueryDe_Print_0[i].SetValue(result[2], strCol, i);
                    }
                }
                else if (result[2][0, 0] == "-1")
                {
                    result_err[0] = result[2][0, 0];
                    result_err[1] = "获取Sys_QueryDe_Print查询配置失败,原因:" + result[2][0, 1];
                    return;

                }
                // De filter rows use the same split column list as the print rows.
                if (result[3][0, 0] == "0")
                {
                    strCol = pf.Split(Sys_QueryDe_Filter.GetSQL(Sys_QueryDe_Filter.excludeList), ",", false);
                    Sys_QueryDe_Filter_0 = new Sys_QueryDe_Filter[result[3].GetLength(0)];
                    for (int i = 0; i < result[3].GetLength(0); i++)
                    {
                        Sys_QueryDe_Filter_0[i] = new Sys_QueryDe_Filter();
                        Sys_QueryDe_Filter_0[i].excludeList=Sys_QueryDe_Filter.excludeList ;
                        Sys_QueryDe_Filter_0[i].SetValue(result[3], strCol, i);
                    }
                }
                else if (result[3][0, 0] == "-1")
                {
                    result_err[0] = result[3][0, 0];
                    result_err[1] = "获取Sys_QueryDe_Filter查询配置失败,原因:" + result[3][0, 1];
                    return;

                }
                // Detail filter rows use the same split column list.
                if (result[4][0, 0] == "0")
                {
                    strCol = pf.Split(Sys_QueryDetail_Filter.GetSQL(Sys_QueryDetail_Filter.excludeList), ",", false);
                    Sys_QueryDetail_Filter_0 = new Sys_QueryDetail_Filter[result[4].GetLength(0)];
                    for (int i = 0; i < result[4].GetLength(0); i++)
                    {
                        Sys_QueryDetail_Filter_0[i] = new Sys_QueryDetail_Filter();
                        Sys_QueryDetail_Filter_0[i].excludeList = Sys_QueryDetail_Filter.excludeList;
                        Sys_QueryDetail_Filter_0[i].SetValue(result[4], strCol, i);
                    }
                }
                else if (result[4][0, 0] == "-1")
                {
                    result_err[0] = result[4][0, 0];
                    result_err[1] = "获取Sys_QueryDetail_Filter查询配置失败,原因:" + result[4][0, 1];
                    return;

                }
                // Detail rows, like de rows, read their column names from the database instead of
                // splitting the SELECT list.
                if (result[5][0, 0] == "0")
                {
                    string[,] tempCol = api.QueryDataNew_Column(dataCheckRow.Keys.ElementAt(5), "0");
                    Sys_QueryDetail_0 = new Sys_QueryDetail[result[5].GetLength(0)];
                    for (int i = 0; i < result[5].GetLength(0); i++)
                    {
                        Sys_QueryDetail_0[i] = new Sys_QueryDetail();
                        Sys_QueryDetail_0[i].excludeList = Sys_QueryDetail.excludeList;
                        Sys_QueryDetail_0[i].SetValue(result[5], tempCol, i);
                    }
                }
                else if (result[5][0, 0] == "-1")
                {
                    result_err[0] = result[5][0, 0];
                    result_err[1] = "获取Sys_QueryDetail查询配置失败,原因:" + result[5][0, 1];
                    return;

                }
                // Add rows use the split column list.
                if (result[6][0, 0] == "0")
                {
                    strCol = pf.Split(Sys_QueryAdd.GetSQL(Sys_QueryAdd.excludeList), ",", false);
                    Sys_QueryAdd_0 = new Sys_QueryAdd[result[6].GetLength(0)];
                    for (int i = 0; i < result[6].GetLength(0); i++)
                    {
                        Sys_QueryAdd_0[i] = new Sys_QueryAdd();
                        Sys_QueryAdd_0[i].excludeList = Sys_QueryAdd.excludeList;
                        Sys_QueryAdd_0[i].SetValue(result[6], strCol, i);
                    }
                }
                else if (result[6][0, 0] == "-1")
                {
                    result_err[0] = result[6][0, 0];
                    result_err[1] = "获取Sys_QueryAdd查询配置失败,原因:" + result[6][0, 1];
                    return;

                }
                // Add-detail rows use the split column list.
                if (result[7][0, 0] == "0")
                {
                    strCol = pf.Split(Sys_QueryAdd_Detail.GetSQL(Sys_QueryAdd_Detail.excludeList), ",", false);
                    Sys_QueryAdd_Detail_0 = new Sys_QueryAdd_Detail[result[7].GetLength(0)];
                    for (int i = 0; i < result[7].GetLength(0); i++)
                    {
                        Sys_QueryAdd_Detail_0[i] = new Sys_QueryAdd_Detail();
                        Sys_QueryAdd_Detail_0[i].excludeList = Sys_QueryAdd_Detail.excludeList;
                        Sys_QueryAdd_Detail_0[i].SetValue(result[7], strCol, i);
                    }
                }
                else if (result[7][0, 0] == "-1")
                {
                    result_err[0] = result[7][0, 0];
                    result_err[1] = "获取Sys_QueryAdd_Detail查询配置失败,原因:" + result[7][0, 1];
                    return;
                }
                // Button rows use the split column list.
                if (result[8][0, 0] == "0")
                {
                    strCol = pf.Split(Sys_QueryDe_Button.GetSQL(Sys_QueryDe_Button.excludeList), ",", false);
                    Sys_QueryDe_Button_0 = new Sys_QueryDe_Button[result[8].GetLength(0)];
                    for (int i = 0; i < result[8].GetLength(0); i++)
                    {
                        Sys_QueryDe_Button_0[i] = new Sys_QueryDe_Button();
                        Sys_QueryDe_Button_0[i].excludeList = Sys_QueryDe_Button.excludeList;
                        Sys_QueryDe_Button_0[i].SetValue(result[8], strCol, i);
                    }
                }
                else if (result[8][0, 0] == "-1")
                {
                    result_err[0] = result[8][0, 0];
                    result_err[1] = "获取Sys_QueryDe_Button查询配置失败,原因:" + result[8][0, 1];
                    return;

                }
                // Reused for each master row to hold its primary key name-to-value pairs. It must
                // contain MenuID and TempletID, or the lookups below throw KeyNotFoundException.
                Dictionary<string, string> primaryKeyList = new Dictionary<string, string>();
                // Master rows are handled last because grouping them needs every child array built
                // above.
                if (result[0][0, 0] == "0")
                {
                    // Starts at row 1, skipping grid row 0.
                    for(int i=1;i<result[0].GetLength(0);i++){
                        // The single Sys_Query object is overwritten for each row. Only its
                        // GetHashtableStr snapshot is kept in the cache.
                        this.Sys_Query.SetValue(result[0], i);
                        string primaryKeyValue = string.Empty;
                        primaryKeyList.Clear();
                        // Builds the cache key by joining the primaryKey values with commas, in
                        // primaryKey order. For example, values M1 and T1 give "M1,T1," and then
                        // "M1,T1" once the trailing comma is removed. The constructor must produce
                        // the same string from its htList values.
                        foreach (string primaryKeyFlag in this.Sys_Query.primaryKey)
                        {
                            primaryKeyList.Add(primaryKeyFlag, this.Sys_Query.GetValue(primaryKeyFlag));
                            primaryKeyValue += this.Sys_Query.GetValue(primaryKeyFlag) + ",";
                        }
                        if (primaryKeyValue.EndsWith(","))
                        {
                            primaryKeyValue = primaryKeyValue.Remove(primaryKeyValue.Length-1, 1); 
                        }
                        //主表添加查询配置
                        string MenuID = primaryKeyList["MenuID"];
                        string TempletID = primaryKeyList["TempletID"];
                        // Maps section names to row dictionaries for one template. It is added to
                        // SysQuery before its child lists are added, which works because the cache
                        // holds a reference to this same dictionary.
                        Dictionary<string, List<Dictionary<string, string>>> sysQueryAll = new Dictionary<string, List<Dictionary<string, string>>>();
                        List<Dictionary<string, string>> Sys_Query_List = new List<Dictionary<string, string>>();
                        Sys_Query_List.Add(this.Sys_Query.GetHashtableStr());
                        sysQueryAll.Add("Sys_Query", Sys_Query_List);
                        // Dictionary.Add throws ArgumentException if two master rows give the same
                        // key, and the exception ends the worker.
                        GetSysQuery.SysQuery.Add(primaryKeyValue, sysQueryAll);
                        List<Dictionary<string, string>> Sys_QueryDe_List = new List<Dictionary<string, string>>();
                        // getByPrimaryKey returns null for a section that was never built.
                        // Replacing null with an empty list keeps every section name present,
                        // which the constructor relies on when it indexes sysQueryAll by name.
                        Sys_QueryDe_List = getByPrimaryKey(Sys_QueryDe_0,MenuID, TempletID);
                        if (Sys_QueryDe_List == null)
                        {
                            Sys_QueryDe_List = new List<Dictionary<string, string>>();
                        }
                        sysQueryAll.Add("Sys_QueryDe", Sys_QueryDe_List);
                        List<Dictionary<string, string>> Sys_QueryDe_Print_List = new List<Dictionary<string, string>>();
                        Sys_QueryDe_Print_List = getByPrimaryKey(Sys_QueryDe_Print_0, MenuID, TempletID);
                        if (Sys_QueryDe_Print_List == null)
                        {
                            Sys_QueryDe_Print_List = new List<Dictionary<string, string>>();
                        }
                        sysQueryAll.Add("Sys_QueryDe_Print", Sys_QueryDe_Print_List);
                        List<Dictionary<string, string>> Sys_QueryDe_Filter_List = new List<Dictionary<string, string>>();
                        Sys_QueryDe_Filter_List = getByPrimaryKey(Sys_QueryDe_Filter_0, MenuID, TempletID);
                        if (Sys_QueryDe_Filter_List == null)
                        {
                            Sys_QueryDe_Filter_List = new List<Dictionary<string, string>>();
                        }
                        sysQueryAll.Add("Sys_QueryDe_Filter", Sys_QueryDe_Filter_List);
                        List<Dictionary<string, string>> Sys_QueryDetail_Filter_List = new List<Dictionary<string, string>>();
                        Sys_QueryDetail_Filter_List = getByPrimaryKey(Sys_QueryDetail_Filter_0, MenuID, TempletID);
                        if (Sys_QueryDetail_Filter_List == null)
                        {
                            Sys_QueryDetail_Filter_List = new List<Dictionary<string, string>>();
                        }
                        sysQueryAll.Add("Sys_QueryDetail_Filter", Sys_QueryDetail_Filter_List);
                        List<Dictionary<string, string>> Sys_QueryDetail_List = new List<Dictionary<string, string>>();
                        Sys_QueryDetail_List = getByPrimaryKey(Sys_QueryDetail_0, MenuID, TempletID);
                        if (Sys_QueryDetail_List == null)
                        {
                            Sys_QueryDetail_List = new List<Dictionary<string, string>>();
                        }
                        sysQueryAll.Add("Sys_QueryDetail", Sys_QueryDetail_List);
                        List<Dictionary<string, string>> Sys_QueryAdd_List = new List<Dictionary<string, string>>();
                        Sys_QueryAdd_List = getByPrimaryKey(Sys_QueryAdd_0, MenuID, TempletID);
                        if (Sys_QueryAdd_List == null)
                        {
                            Sys_QueryAdd_List = new List<Dictionary<string, string>>();
                        }
                        sysQueryAll.Add("Sys_QueryAdd", Sys_QueryAdd_List);
                        List<Dictionary<string, string>> Sys_QueryAdd_Detail_List = new List<Dictionary<string, string>>();
                        Sys_QueryAdd_Detail_List = getByPrimaryKey(Sys_QueryAdd_Detail_0, MenuID, TempletID);
                        if (Sys_QueryAdd_Detail_List == null)
                        {
                            Sys_QueryAdd_Detail_List = new List<Dictionary<string, string>>();
                        }
                        sysQueryAll.Add("Sys_QueryAdd_Detail", Sys_QueryAdd_Detail_List);
                        List<Dictionary<string, string>> Sys_QueryDe_Button_List = new List<Dictionary<string, string>>();
                        Sys_QueryDe_Button_List = getByPrimaryKey(Sys_QueryDe_Button_0, MenuID, TempletID);
                        if (Sys_QueryDe_Button_List == null)
                        {
                            Sys_QueryDe_Button_List = new List<Dictionary<string, string>>();
                        }
                        // After this, each template entry holds exactly nine named lists.
                        sysQueryAll.Add("Sys_QueryDe_Button", Sys_QueryDe_Button_List);                        
                    }
                }
            }
            // Reached only when no section reported "-1".
            isLoad = true;
            isFinish = true;
        }

        public void SetAllQuery(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Process-wide cache. The key is the comma-joined primary key values, and the value maps
        /// each section name to its row dictionaries. GetAllQuery writes it and the parameterized
        /// constructor reads it.
        /// </summary>
        public static Dictionary<string, Dictionary<string, List<Dictionary<string, string>>>> SysQuery = new Dictionary<string, Dictionary<string, List<Dictionary<string, string>>>>();

        /// <summary>
        /// Loads one template chosen by htList. The values of htList, in enumeration order, are
        /// joined with commas to form the cache key. A cached template is rebuilt from SysQuery,
        /// and anything else goes to GetSysQueryNew. htList is also passed to every GetQuerySQL
        /// call as the query criteria.
        /// </summary>
        public GetSysQuery(Dictionary<string, string> htList)
        {
            string param = string.Empty;
            // For example, {"MenuID":"M1","TempletID":"T1"} gives "M1,T1". This matches a cache
            // key only if the values come in the same order as the primary key values joined in
            // GetAllQuery.
            foreach (KeyValuePair<string, string> pairValue in htList)
            {
                param += pairValue.Value + ",";
            }
            if (param.EndsWith(","))
            {
                param = param.Remove(param.Length-1, 1);
            }
            // An empty key never triggers a database load and falls into the cache branch.
            if (!SysQuery.ContainsKey(param) && param != string.Empty)
            {
                GetSysQueryNew(htList);
            }
            else
            {
                // The dictionary indexer throws KeyNotFoundException when SysQuery has no entry
                // for param.
                Dictionary<string, List<Dictionary<string, string>>> sysQueryAll = SysQuery[param];
                if (sysQueryAll != null)
                {
                    sys_Query = new Sys_Query();
                    // The master section holds a single dictionary, at index 0.
                    sys_Query.SetValue(sysQueryAll["Sys_Query"][0]);
                    List<Dictionary<string, string>> Sys_QueryDe_List = sysQueryAll["Sys_QueryDe"];
                    // The array is one longer than the cached list, and slot 0 holds an empty
                    // object. Data therefore sits at indexes 1 to n, the same positions as arrays
                    // built from query grids, whose row 0 is the status row. For example, 3 cached
                    // rows give length 4 with data at 1 to 3.
                    sys_QueryDe = new Sys_QueryDe[Sys_QueryDe_List.Count + 1];
                    sys_QueryDe[0] = new Sys_QueryDe();
                    for (int i = 1; i < sys_QueryDe.Length; i++)
                    {
                        sys_QueryDe[i] = new Sys_QueryDe();
                        sys_QueryDe[i].SetValue(Sys_QueryDe_List[i - 1]);
                    }
                    // Print rows use the same one-slot offset.
                    List<Dictionary<string, string>> Sys_QueryDe_Print_List = sysQueryAll["Sys_QueryDe_Print"];
                    sys_QueryDe_Print = new Sys_QueryDe_Print[Sys_QueryDe_Print_List.Count + 1];
                    sys_QueryDe_Print[0] = new Sys_QueryDe_Print();
                    for (int i = 1; i < sys_QueryDe_Print.Length; i++)
                    {
                        sys_QueryDe_Print[i] = new Sys_QueryDe_Print();
                        sys_QueryDe_Print[i].SetValue(Sys_QueryDe_Print_List[i - 1]);
                    }
                    // De filter rows use the same offset.
                    List<Dictionary<string, string>> Sys_QueryDe_Filter_List = sysQueryAll["Sys_QueryDe_Filter"];
                    sys_QueryDe_Filter = new Sys_QueryDe_Filter[Sys_QueryDe_Filter_List.Count + 1];
                    sys_QueryDe_Filter[0] = new Sys_QueryDe_Filter();
                    for (int i = 1; i < sys_QueryDe_Filter.Length; i++)
                    {
                        sys_QueryDe_Filter[i] = new Sys_QueryDe_Filter();
                        sys_QueryDe_Filter[i].SetValue(Sys_QueryDe_Filter_List[i - 1]);
                    }
                    // Detail filter rows use the same offset.
                    List<Dictionary<string, string>> Sys_QueryDetail_Filter_List = sysQueryAll["Sys_QueryDetail_Filter"];
                    sys_QueryDetail_Filter = new Sys_QueryDetail_Filter[Sys_QueryDetail_Filter_List.Count + 1];
                    sys_QueryDetail_Filter[0] = new Sys_QueryDetail_Filter();
                    for (int i = 1; i < sys_QueryDetail_Filter.Length; i++)
                    {
                        sys_QueryDetail_Filter[i] = new Sys_QueryDetail_Filter();
                        sys_QueryDetail_Filter[i].SetValue(Sys_QueryDetail_Filter_List[i - 1]);
                    }
                    // Detail rows use the same offset. They keep the displayorders order they had
                    // when cached.
                    List<Dictionary<string, string>> Sys_QueryDetail_List = sysQueryAll["Sys_QueryDetail"];
                    sys_QueryDetail = new Sys_QueryDetail[Sys_QueryDetail_List.Count + 1];
                    sys_QueryDetail[0] = new Sys_QueryDetail();
                    for (int i = 1; i < sys_QueryDetail.Length; i++)
                    {
                        sys_QueryDetail[i] = new Sys_QueryDetail();
                        sys_QueryDetail[i].SetValue(Sys_QueryDetail_List[i - 1]);
                    }
                    // Add rows use the same offset.
                    List<Dictionary<string, string>> Sys_QueryAdd_List = sysQueryAll["Sys_QueryAdd"];
                    sys_QueryAdd = new Sys_QueryAdd[Sys_QueryAdd_List.Count + 1];
                    sys_QueryAdd[0] = new Sys_QueryAdd();
                    for (int i = 1; i < sys_QueryAdd.Length; i++)
                    {
                        sys_QueryAdd[i] = new Sys_QueryAdd();
                        sys_QueryAdd[i].SetValue(Sys_QueryAdd_List[i - 1]);
                    }
                    // Add-detail rows use the same offset.
                    List<Dictionary<string, string>> Sys_QueryAdd_Detail_List = sysQueryAll["Sys_QueryAdd_Detail"];
                    sys_QueryAdd_Detail = new Sys_QueryAdd_Detail[Sys_QueryAdd_Detail_List.Count + 1];
                    sys_QueryAdd_Detail[0] = new Sys_QueryAdd_Detail();
                    for (int i = 1; i < sys_QueryAdd_Detail.Length; i++)
                    {
                        sys_QueryAdd_Detail[i] = new Sys_QueryAdd_Detail();
                        sys_QueryAdd_Detail[i].SetValue(Sys_QueryAdd_Detail_List[i - 1]);
                    }
                    // Button rows use the same offset, in the flwid order of the bulk load.
                    List<Dictionary<string, string>> Sys_QueryDe_Button_List = sysQueryAll["Sys_QueryDe_Button"];
                    sys_QueryDe_Button = new Sys_QueryDe_Button[Sys_QueryDe_Button_List.Count + 1];
                    sys_QueryDe_Button[0] = new Sys_QueryDe_Button();
                    for (int i = 1; i < sys_QueryDe_Button.Length; i++)
                    {
                        sys_QueryDe_Button[i] = new Sys_QueryDe_Button();
                        sys_QueryDe_Button[i].SetValue(Sys_QueryDe_Button_List[i - 1]);
                    }
                    //删除校验、打印列表和多语言列表不在缓存中, 从数据库读取
                    string strSql = sys_QueryDe_DelCheck_0.GetQuerySQL(sys_QueryDe_DelCheck_0.excludeList, htList);
                    // Runs with the caller's criteria on every construction, even on a cache hit.
                    string[,] tempRet = api.QueryDataNew(strSql, api.g_System);
                    // "0" builds the rows and "-1" records the error and returns. Any other status
                    // leaves sys_QueryDe_DelCheck as it was.
                    if (tempRet[0, 0] == "0")
                    {
                        string[,] tempCol = api.QueryDataNew_Column(strSql, api.g_System);
                        // This array is built straight from the grid, so grid row 0 stays at index
                        // 0 with no padding object.
                        sys_QueryDe_DelCheck = new Sys_QueryDe_DelCheck[tempRet.GetLength(0)];
                        for (int i = 0; i < tempRet.GetLength(0); i++)
                        {
                            sys_QueryDe_DelCheck[i] = new Sys_QueryDe_DelCheck();
                            sys_QueryDe_DelCheck[i].SetValue(tempRet, tempCol, i);
                            // Double quotes in the stored check SQL become single quotes, so name
                            // = "A" turns into name = 'A'. A null CheckSQL is left untouched.
                            if (sys_QueryDe_DelCheck[i].CheckSQL != null)
                            {
                                sys_QueryDe_DelCheck[i].CheckSQL = sys_QueryDe_DelCheck[i].CheckSQL.Replace("\"", "'");
                            }
                        }
                    }
                    else if (tempRet[0, 0] == "-1")
                    {
                        // Returning here skips print info and the language list, so LanguageList
                        // stays null.
                        result_err[0] = tempRet[0, 0];
                        result_err[1] = "获取删除校验配置失败,原因:" + tempRet[0, 1];
                        return;
                    }
                    // Print-info query, also run with the caller's criteria.
                    strSql = Sys_QueryDe_PrintInfo_0.GetQuerySQL(Sys_QueryDe_PrintInfo_0.excludeList, htList);
                    tempRet = api.QueryDataNew(strSql, api.g_System);
                    if (tempRet[0, 0] == "0")
                    {
                        string[,] tempCol = api.QueryDataNew_Column(strSql, api.g_System);
                        this.Sys_QueryDe_PrintInfo = new Sys_QueryDe_PrintInfo[tempRet.GetLength(0)];
                        for (int i = 0; i < tempRet.GetLength(0); i++)
                        {
                            this.Sys_QueryDe_PrintInfo[i] = new Sys_QueryDe_PrintInfo();
                            this.Sys_QueryDe_PrintInfo[i].SetValue(tempRet, tempCol, i);
                        }
                    }
                    else if (tempRet[0, 0] == "-1")
                    {
                        result_err[0] = tempRet[0, 0];
                        result_err[1] = "获取主表打印列表失败,原因:" + tempRet[0, 1];
                        return;
                    }
                    // SQL Server's FOR XML PATH('') concatenates one "id":"name", fragment per
                    // distinct language into a single string, which is returned in cell [1,0].
                    tempRet = api.QueryDataNew("select distinct '\"' + lanauageID + '\":\"' + lanauageName + '\",' from sys_language for xml path('')", api.g_System);
                    if (tempRet[0, 0] == "0")
                    {
                        // Drops the final comma and wraps the text in braces. For example,
                        // "en":"English","fr":"French", becomes {"en":"English","fr":"French"}. An
                        // empty string is left empty rather than becoming "{}".
                        LanguageList = tempRet[1, 0];
                        if (LanguageList != string.Empty)
                        {
                            LanguageList = "{" + LanguageList.Substring(0, LanguageList.Length - 1) + "}";
                        }
                    }
                    else if (tempRet[0, 0] == "1")
                    {
                        // Status "1" gives an empty object.
                        LanguageList = "{}";
                    }
                    else if (tempRet[0, 0] == "-1")
                    {
                        result_err[0] = tempRet[0, 0];
                        result_err[1] = "获取多语言列表失败,原因:" + tempRet[0, 1];
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Loads one template directly from the database with the caller's criteria, one query per
        /// section in this order: master, de, detail, add, add detail, de filter, detail filter,
        /// buttons, delete checks, print, print info, then languages. A master status other than
        /// "0" clears sys_Query and copies the status and message into result_err. A later "-1"
        /// records its message and returns, leaving the following sections unloaded.
        /// </summary>
        public void GetSysQueryNew(Dictionary<string, string> htList)
        {
            sys_Query = new Sys_Query();
            #region 主表
            if (excludeList == null)
            {
                excludeList = sys_Query.excludeList; 
            }

            // Doubles single quotes so the value can sit inside a SQL string literal: ab'c becomes
            // ab''c. A missing or null entry gives an empty string. The result replaces the
            // $operatorCode$ placeholder only in the de and detail statements.
            string operatorCode = htList.ContainsKey("operatorCode") && htList["operatorCode"] != null ? htList["operatorCode"].Replace("'", "''") : string.Empty;
            string strSql = sys_Query.GetQuerySQL(excludeList, htList);

            // Status "0" means the master query succeeded. Any other status leads to the else
            // branch at the end, and no child section is read.
            string[,] tempRet = api.QueryDataNew(strSql, api.g_System);
            if (tempRet[0, 0] == "0")
            {
                // Row 1 is the first data row, because row 0 carries the status.
                sys_Query.SetValue(tempRet, 1);
                if (excludeListDe == null)
                {
                    excludeListDe = sys_QueryDetail_0.excludeList;
                }
                // The statement is ordered by displayorders in SQL and sorted again in memory
                // below.
                strSql = sys_QueryDe_0.GetQuerySQL(excludeListDe, htList)+ " order by displayorders";
                // The placeholder is replaced after GetQuerySQL has built the full statement text.
                strSql = strSql.Replace("$operatorCode$", operatorCode);
                tempRet = api.QueryDataNew(strSql, api.g_System);
                if (tempRet[0, 0] == "0")
                {
                    // Reads the column names with a separate call on the same statement, so
                    // SetValue can map grid columns to fields.
                    string[,] tempCol = api.QueryDataNew_Column(strSql, api.g_System);
                    // The array has one entry per grid row, row 0 included.
                    sys_QueryDe = new Sys_QueryDe[tempRet.GetLength(0)];
                    for (int i = 0; i < tempRet.GetLength(0);i++ )
                    {                        
                        sys_QueryDe[i] = new Sys_QueryDe();
                        sys_QueryDe[i].excludeList = excludeListDe;
                        sys_QueryDe[i].SetValue(tempRet, tempCol, i);
                    }

                    //排序
                    List<KeyValuePair<int, Sys_QueryDe>> Sys_QueryDe1 = new List<KeyValuePair<int, Sys_QueryDe>>();
                    // Each row is paired with its DisplayOrders as an integer, or with -1 when
                    // ColName is null, and then ordered by that key. LINQ orderby is stable, so
                    // equal keys keep query order: keys 2, -1, 1, 2 come out as -1, 1, 2, 2. A
                    // value Convert.ToInt32 cannot convert throws.
                    List<Sys_QueryDe> Sys_QueryDe2 = new List<Sys_QueryDe>();
                    foreach (Sys_QueryDe item in sys_QueryDe)
                    {
                         Sys_QueryDe tempItem = item as Sys_QueryDe;
                        if (tempItem.ColName != null)
                        {
                            Sys_QueryDe1.Add(new KeyValuePair<int, Sys_QueryDe>(Convert.ToInt32(tempItem.DisplayOrders), tempItem)); 
                        }
                        else
                        {
                            Sys_QueryDe1.Add(new KeyValuePair<int, Sys_QueryDe>(-1, tempItem));
                        }
                    }
                    var items = from pair in Sys_QueryDe1 orderby pair.Key ascending select pair;//按键升序
                    List<Sys_QueryDe> dictOrdered = items.Select(p => p.Value).ToList();

                    //可以foreach遍历，查看排序后的结果
                    foreach (Sys_QueryDe pair in dictOrdered)
                    {
                        Sys_QueryDe tempItem = pair as Sys_QueryDe;
                        Sys_QueryDe2.Add(tempItem);                        
                    }
                    // Replaces the array with the sorted copy; the length does not change.
                    sys_QueryDe = Sys_QueryDe2.ToArray();
                }
                else if (tempRet[0, 0] == "-1")
                {
                    result_err[0] = tempRet[0, 0];
                    result_err[1] = "获取主表查询配置失败,原因:" + tempRet[0, 1];
                    return;
                }
                if (excludeListDetail == null)
                {
                    excludeListDetail = sys_QueryDetail_0.excludeList; 
                }
                // Detail rows get the same placeholder substitution and the same in-memory sort as
                // the de rows.
                strSql = sys_QueryDetail_0.GetQuerySQL(excludeListDetail, htList)+ " order by displayorders";
                strSql = strSql.Replace("$operatorCode$", operatorCode);
                tempRet = api.QueryDataNew(strSql, api.g_System);
                if (tempRet[0, 0] == "0")
                {
                    string[,] tempCol = api.QueryDataNew_Column(strSql, api.g_System);
                    // One entry per grid row, row 0 included.
                    sys_QueryDetail = new Sys_QueryDetail[tempRet.GetLength(0)];
                    for (int i = 0; i < tempRet.GetLength(0); i++)
                    {
                        sys_QueryDetail[i] = new Sys_QueryDetail();
                        sys_QueryDetail[i].excludeList = excludeListDetail;
                        sys_QueryDetail[i].SetValue(tempRet, tempCol, i);
                    }
                    //排序
                    List<KeyValuePair<int, Sys_QueryDetail>> Sys_QueryDe1 = new List<KeyValuePair<int, Sys_QueryDetail>>();
                    List<Sys_QueryDetail> Sys_QueryDe2 = new List<Sys_QueryDetail>();
                    foreach (Sys_QueryDetail item in sys_QueryDetail)
                    {
                        Sys_QueryDetail tempItem = item as Sys_QueryDetail;
                        if (tempItem.ColName != null)
                        {
                            Sys_QueryDe1.Add(new KeyValuePair<int, Sys_QueryDetail>(Convert.ToInt32(tempItem.DisplayOrders), tempItem));
                        }
                        else
                        {
                            Sys_QueryDe1.Add(new KeyValuePair<int, Sys_QueryDetail>(-1, tempItem));
                        }
                    }
                    var items = from pair in Sys_QueryDe1 orderby pair.Key ascending select pair;//按键升序
                    List<Sys_QueryDetail> dictOrdered = items.Select(p => p.Value).ToList();

                    //可以foreach遍历，查看排序后的结果
                    foreach (Sys_QueryDetail pair in dictOrdered)
                    {
                        Sys_QueryDetail tempItem = pair as Sys_QueryDetail;
                        Sys_QueryDe2.Add(tempItem);
                    }
                    // Replaces the array with the sorted copy.
                    sys_QueryDetail = Sys_QueryDe2.ToArray();

                }
                else if (tempRet[0, 0] == "-1")
                {
                    result_err[0] = tempRet[0, 0];
                    result_err[1] = "获取子表查询配置失败,原因:" + tempRet[0, 1];
                    return;

                }

                if (excludeListAdd == null)
                {
                    excludeListAdd = sys_QueryAdd_0.excludeList;
                }
                // The ORDER BY is appended only to the data query; the column-name call below uses
                // the plain statement.
                strSql = sys_QueryAdd_0.GetQuerySQL(excludeListAdd, htList);
                tempRet = api.QueryDataNew(strSql+ " order by displayorders", api.g_System);
                if (tempRet[0, 0] == "0")
                {
                    string[,] tempCol = api.QueryDataNew_Column(strSql, api.g_System);
                    // One entry per grid row; add rows keep query order and get no in-memory sort.
                    sys_QueryAdd = new Sys_QueryAdd[tempRet.GetLength(0)];
                    for (int i = 0; i < tempRet.GetLength(0); i++)
                    {
                        sys_QueryAdd[i] = new Sys_QueryAdd();
                        sys_QueryAdd[i].excludeList = excludeListAdd;
                        sys_QueryAdd[i].SetValue(tempRet, tempCol, i);
                    }
                }
                else if (tempRet[0, 0] == "-1")
                {
                    result_err[0] = tempRet[0, 0];
                    result_err[1] = "获取主表添加配置失败,原因:" + tempRet[0, 1];
                    return;
                }
                if (excludeListAdd_Detail == null)
                {
                    excludeListAdd_Detail = sys_QueryAdd_0.excludeList; 
                }
                // Add-detail rows are ordered by displayorders in SQL only.
                strSql = sys_QueryAdd_Detail_0.GetQuerySQL(excludeListAdd_Detail, htList);
                tempRet = api.QueryDataNew(strSql + " order by displayorders", api.g_System);
                if (tempRet[0, 0] == "0")
                {
                    string[,] tempCol = api.QueryDataNew_Column(strSql + " order by displayorders", api.g_System);
                    sys_QueryAdd_Detail = new Sys_QueryAdd_Detail[tempRet.GetLength(0)];
                    for (int i = 0; i < tempRet.GetLength(0); i++)
                    {
                        sys_QueryAdd_Detail[i] = new Sys_QueryAdd_Detail();
                        sys_QueryAdd_Detail[i].excludeList = excludeListAdd_Detail;
                        sys_QueryAdd_Detail[i].SetValue(tempRet, tempCol, i);
                    }
                }
                else if (tempRet[0, 0] == "-1")
                {
                    result_err[0] = tempRet[0, 0];
                    result_err[1] = "获取子表添加配置失败,原因:" + tempRet[0, 1];
                    return;
                }
                if (excludeListDe_Filter == null)
                {
                    excludeListDe_Filter = sys_QueryDe_Filter_0.excludeList; 
                }
                strSql = sys_QueryDe_Filter_0.GetQuerySQL(excludeList, htList);
                // Filter rows keep query order, because no ORDER BY is added.
                tempRet = api.QueryDataNew(strSql, api.g_System);
                if (tempRet[0, 0] == "0")
                {
                    string[,] tempCol = api.QueryDataNew_Column(strSql, api.g_System);
                    // One entry per grid row.
                    sys_QueryDe_Filter = new Sys_QueryDe_Filter[tempRet.GetLength(0)];
                    for (int i = 0; i < tempRet.GetLength(0); i++)
                    {
                        sys_QueryDe_Filter[i] = new Sys_QueryDe_Filter();
                        sys_QueryDe_Filter[i].excludeList = excludeListDe_Filter;
                        sys_QueryDe_Filter[i].SetValue(tempRet, tempCol, i);
                    }
                }
                else if (tempRet[0, 0] == "-1")
                {
                    result_err[0] = tempRet[0, 0];
                    result_err[1] = "获取主表颜色筛选配置失败,原因:" + tempRet[0, 1];
                    return;

                }
                if (excludeListDetail_Filter == null)
                {
                    excludeListDetail_Filter = sys_QueryDetail_Filter_0.excludeList; 
                }
                strSql = sys_QueryDetail_Filter_0.GetQuerySQL(excludeList, htList);
                // Detail filter rows also keep query order.
                tempRet = api.QueryDataNew(strSql, api.g_System);
                if (tempRet[0, 0] == "0")
                {
                    string[,] tempCol = api.QueryDataNew_Column(strSql, api.g_System);
                    sys_QueryDetail_Filter = new Sys_QueryDetail_Filter[tempRet.GetLength(0)];
                    for (int i = 0; i < tempRet.GetLength(0); i++)
                    {
                        sys_QueryDetail_Filter[i] = new Sys_QueryDetail_Filter();
                        sys_QueryDetail_Filter[i].excludeList = excludeListDetail_Filter;
                        sys_QueryDetail_Filter[i].SetValue(tempRet, tempCol, i);
                    }
                }
                else if (tempRet[0, 0] == "-1")
                {
                    result_err[0] = tempRet[0, 0];
                    result_err[1] = "获取子表颜色筛选配置失败,原因:" + tempRet[0, 1];
                    return;
                }
                if (excludeListDe_Button == null)
                {
                    excludeListDe_Button = sys_QueryDe_Button_0.excludeList; 
                }
                // Button rows are ordered by serial.
                strSql = sys_QueryDe_Button_0.GetQuerySQL(excludeListDe_Button, htList)+ " order by serial";
                tempRet = api.QueryDataNew(strSql, api.g_System);
                if (tempRet[0, 0] == "0")
                {
                    string[,] tempCol = api.QueryDataNew_Column(strSql, api.g_System);
                    sys_QueryDe_Button = new Sys_QueryDe_Button[tempRet.GetLength(0)];
                    for (int i = 0; i < tempRet.GetLength(0); i++)
                    {
                        sys_QueryDe_Button[i] = new Sys_QueryDe_Button();
                        sys_QueryDe_Button[i].excludeList = excludeListDe_Button;
                        sys_QueryDe_Button[i].SetValue(tempRet, tempCol, i);
                        if (sys_QueryDe_Button[i].ButtonParm != null)
                        {
                            // Double quotes in button parameters become single quotes. A null
                            // ButtonParm is left as is.
                            sys_QueryDe_Button[i].ButtonParm = sys_QueryDe_Button[i].ButtonParm.Replace("\"", "'");
                        }
                    }
                }
                else if (tempRet[0, 0] == "-1")
                {
                    result_err[0] = tempRet[0, 0];
                    result_err[1] = "获取功能注册配置失败,原因:" + tempRet[0, 1];
                    return;
                }
                if (excludeListDe_DelCheck == null)
                {
                    excludeListDe_DelCheck = sys_QueryDe_DelCheck_0.excludeList; 
                }
                // Same delete-check query that the constructor's cache path runs.
                strSql = sys_QueryDe_DelCheck_0.GetQuerySQL(excludeListDe_DelCheck, htList);
                tempRet = api.QueryDataNew(strSql, api.g_System);
                if (tempRet[0, 0] == "0")
                {
                    string[,] tempCol = api.QueryDataNew_Column(strSql, api.g_System);
                    // One entry per grid row, with the same quote replacement on CheckSQL.
                    sys_QueryDe_DelCheck = new Sys_QueryDe_DelCheck[tempRet.GetLength(0)];
                    for (int i = 0; i < tempRet.GetLength(0); i++)
                    {
                        sys_QueryDe_DelCheck[i] = new Sys_QueryDe_DelCheck();
                        sys_QueryDe_DelCheck[i].excludeList = excludeListDe_DelCheck;
                        sys_QueryDe_DelCheck[i].SetValue(tempRet, tempCol, i);
                        if (sys_QueryDe_DelCheck[i].CheckSQL != null)
                        {
                            sys_QueryDe_DelCheck[i].CheckSQL = sys_QueryDe_DelCheck[i].CheckSQL.Replace("\"", "'"); 
                        }
                    }
                }
                else if (tempRet[0, 0] == "-1")
                {
                    result_err[0] = tempRet[0, 0];
                    result_err[1] = "获取删除校验配置失败,原因:" + tempRet[0, 1];
                    return;
                }
                if (excludeListDe_Print == null)
                {
                    excludeListDe_Print = sys_QueryDe_Print_0.excludeList; 
                }
                // Print rows keep query order.
                strSql = sys_QueryDe_Print_0.GetQuerySQL(excludeListDe_Print, htList);
                tempRet = api.QueryDataNew(strSql, api.g_System);
                if (tempRet[0, 0] == "0")
                {
                    string[,] tempCol = api.QueryDataNew_Column(strSql, api.g_System);
                    sys_QueryDe_Print = new Sys_QueryDe_Print[tempRet.GetLength(0)];
                    for (int i = 0; i < tempRet.GetLength(0); i++)
                    {
                        sys_QueryDe_Print[i] = new Sys_QueryDe_Print();
                        sys_QueryDe_Print[i].excludeList = excludeListDe_Print;
                        sys_QueryDe_Print[i].SetValue(tempRet, tempCol, i);
                    }
                }
                else if (tempRet[0, 0] == "-1")
                {
                    result_err[0] = tempRet[0, 0];
                    result_err[1] = "获取打印配置失败,原因:" + tempRet[0, 1];
                    return;
                }
                if (excludeListDe_PrintInfo == null)
                {
                    excludeListDe_PrintInfo = Sys_QueryDe_PrintInfo_0.excludeList;
                }
                strSql = Sys_QueryDe_PrintInfo_0.GetQuerySQL(excludeList, htList);
                // Print-info rows keep query order.
                tempRet = api.QueryDataNew(strSql, api.g_System);
                if (tempRet[0, 0] == "0")
                {
                    string[,] tempCol = api.QueryDataNew_Column(strSql, api.g_System);
                    this.Sys_QueryDe_PrintInfo = new Sys_QueryDe_PrintInfo[tempRet.GetLength(0)];
                    for (int i = 0; i < tempRet.GetLength(0); i++)
                    {
                        this.Sys_QueryDe_PrintInfo[i] = new Sys_QueryDe_PrintInfo();
                        this.Sys_QueryDe_PrintInfo[i].excludeList = excludeListDe_Filter;
                        this.Sys_QueryDe_PrintInfo[i].SetValue(tempRet, tempCol, i);
                    }
                }
                else if (tempRet[0, 0] == "-1")
                {
                    result_err[0] = tempRet[0, 0];
                    result_err[1] = "获取主表打印列表失败,原因:" + tempRet[0, 1];
                    return;

                }
                // Same language query as the cache path; the braces are added the same way.
                strSql = "select distinct '\"' + lanauageID + '\":\"' + lanauageName + '\",' from sys_language for xml path('')";
                tempRet = api.QueryDataNew(strSql, api.g_System);
                if (tempRet[0, 0] == "0")
                {
                    LanguageList = tempRet[1, 0];
                    if (LanguageList != string.Empty)
                    {
                        LanguageList = "{" + LanguageList.Substring(0, LanguageList.Length - 1) + "}"; 
                    }

                }
                else if (tempRet[0, 0] == "1")
                {
                    LanguageList = "{}";
                }
                else if (tempRet[0, 0] == "-1")
                {
                    result_err[0] = tempRet[0, 0];
                    result_err[1] = "获取多语言列表失败,原因:" + tempRet[0, 1];
                    return;

                }
            }
            else
            {
                // Clears sys_Query so callers can tell that no master row loaded. The other arrays
                // keep whatever they held before.
                sys_Query = null;
                result_err[0] = tempRet[0, 0];
                result_err[1] = tempRet[0, 1];
                return;
            }
            #endregion
        }
        /// <summary>
        /// Returns the first add-detail row whose ColName equals name after both pass through
        /// pf.GetColName, or null if none does. Rows with a null ColName are skipped.
        /// sys_QueryAdd_Detail must be loaded first, because foreach over a null array throws
        /// NullReferenceException.
        /// </summary>
        public Sys_QueryAdd_Detail getSys_QueryAdd_DetailByColName(string name)
        {
            foreach (Sys_QueryAdd_Detail item in sys_QueryAdd_Detail)
            {
                if (item.ColName != null)
                {
                    if (pf.GetColName(name) == pf.GetColName(item.ColName))
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns every de filter row whose ColNameFilter matches name after pf.GetColName on both
        /// sides, in array order. Returns null if the filters were never loaded and an empty array
        /// if none match.
        /// </summary>
        public Sys_QueryDe_Filter[] getSys_QueryDe_FilterByColName(string name)
        {
            if (sys_QueryDe_Filter == null)
            {
                return null; 
            }
            List<Sys_QueryDe_Filter> list = new List<Sys_QueryDe_Filter>();
            foreach (Sys_QueryDe_Filter item in sys_QueryDe_Filter)
            {
                if (item.ColNameFilter != null)
                {
                    if (pf.GetColName(name) == pf.GetColName(item.ColNameFilter))
                    {
                        list.Add(item);
                    }
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Same matching rule for detail filter rows: null when they are not loaded, otherwise
        /// every match in array order.
        /// </summary>
        public Sys_QueryDetail_Filter[] getSys_QueryDetail_FilterByColName(string name)
        {
            if (sys_QueryDetail_Filter == null)
            {
                return null; 
            }
            List<Sys_QueryDetail_Filter> list = new List<Sys_QueryDetail_Filter>();
            foreach (Sys_QueryDetail_Filter item in sys_QueryDetail_Filter)
            {
                if (item.ColNameFilter != null)
                {
                    if (pf.GetColName(name) == pf.GetColName(item.ColNameFilter))
                    {
                        list.Add(item); 
                    }
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Returns the first add row whose ColRemark equals remark exactly, using case-sensitive ==
        /// comparison, or null. sys_QueryAdd must already be loaded.
        /// </summary>
        public Sys_QueryAdd getSys_QueryAddByColRemark(string remark)
        {
            foreach (Sys_QueryAdd item in sys_QueryAdd)
            {
                if (item.ColRemark != null)
                {
                    if (remark == item.ColRemark)
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same rule for add-detail rows. sys_QueryAdd_Detail must already be loaded, and the first
        /// exact ColRemark match wins.
        /// </summary>
        public Sys_QueryAdd_Detail getSys_QueryAdd_DetailByColRemark(string remark)
        {
            foreach (Sys_QueryAdd_Detail item in sys_QueryAdd_Detail)
            {
                if (item.ColRemark != null)
                {
                    if (remark == item.ColRemark)
                    {
                        return item;
                    }
                }
            }
            return null;
        }

    }
}
