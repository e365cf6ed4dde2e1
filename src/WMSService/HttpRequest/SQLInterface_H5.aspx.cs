/*
 * Runs a WmsImpl method named in the query string and writes its result as JSON. Page_Load takes
 * the method name only when the first query key is "method" and sends the other query values, in
 * order, as positional arguments to InvokeService. InvokeService resolves, converts and invokes in
 * the same way as RequestService. Three order-query methods skip the JSON wrapper: they write
 * their raw string result, or a ResponseData_StockProduceNum carrying the error. Other successes
 * are shaped by QueryDataJson_H5, which leaves the status row out of detail, while failures go
 * through QueryDataJson.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using WMSService.h5;

namespace WMSService.HttpRequest
{
    public class RequestService_H5 : System.Web.UI.Page
    {
        protected HtmlForm form1;
        ErrMsg em = new ErrMsg();
        WmsImpl api = new WmsImpl();
        Dictionary<string, object> param = new Dictionary<string, object>();
        List<object> paramList = new List<object>();
        protected void Page_Load(object sender, EventArgs e)
        {
            
            // Reads the current request through HttpContext; arguments come only from the query
            // string, not from posted form fields.
            System.Web.HttpRequest Request = HttpContext.Current.Request;
            string methodName = "";
            string msg = string.Empty;
            for (int i = 0; i < Request.QueryString.Count; i++)
            {
                string key = Request.QueryString.AllKeys[i];

                // Unless "method" is the first query key, methodName stays empty and the lookup in
                // InvokeService fails.
                if (i == 0 && key == "method")
                {
                    methodName= Request.QueryString[i];
                }
                else
                {
                    string value = Request.QueryString[i] != null ? Request.QueryString[i] : string.Empty;
                    value = HttpUtility.UrlDecode(value);
                    param.Add(key, value);
                    paramList.Add(value);
                    api.addLog(key);
                }
            }
            object[] result = InvokeService(methodName,paramList.ToArray());
            #region 14.6、备料助拣下单 HQ订单入口验证
            // For these three methods the response ends inside this block, because ShowError stops
            // the page, so the generic JSON path below is not reached for them.
            if (methodName== "QueryPoOrderList" || methodName == "QuerySoOrderList" || methodName == "QueryHQOrderList")
            {
                // Any status other than "-1" means success, and the method's return value is
                // written as text without further wrapping.
                if (result[0].ToString() != "-1")
                {

                    ShowError(result[1].ToString());
                }
                else
                {
                    // On failure the body is a ResponseData_StockProduceNum with Code 0 and the
                    // InvokeService message in Msg.
                    ResponseData_StockProduceNum resultStockRate = new ResponseData_StockProduceNum();
                    resultStockRate.Code = 0;
                    resultStockRate.Msg = result[1].ToString();
                    ShowError(JsonConvert.SerializeObject(resultStockRate));
                }
            }
            #endregion
            // Failures are shaped by QueryDataJson, so error bodies have the same code, msg and
            // detail layout as RequestService's.
            if (result[0].ToString() == "0")
            {
                msg = Newtonsoft.Json.JsonConvert.SerializeObject(new QueryDataJson_H5(result[1]));
            }
            else
            {
                msg = Newtonsoft.Json.JsonConvert.SerializeObject(new QueryDataJson(result));
            }
            ShowError(msg);
        }

        /// <summary>
        /// Returns true when sWord contains, anywhere and in any case, one of the listed words, or
        /// contains any symbol of the second pattern. That pattern is one bracketed character
        /// class, so each "|" inside it is itself a matched symbol. Matching is by substring:
        /// "order" matches through "or" and "a;b" through ";", while "abc" returns false.
        /// </summary>
        public static bool CheckKeyWord(string sWord)
        {
            string flag_keyWord = "select|insert|delete|from|count\\(|drop table|update|truncate|asc\\(|mid\\(|char\\(|xp_cmdshell|exec master|netlocalgroup administrators|:|net user|\"|or|and";
            string flag_keyWord2 = "[|;|/|\\(|\\)|\\[|\\]|}|{|%|\\@|*|!|']";
            if (Regex.IsMatch(sWord, flag_keyWord, RegexOptions.IgnoreCase) || Regex.IsMatch(sWord, flag_keyWord2))
                return true;
            return false;
        }


        /// <summary>
        /// Uses the same conversion rules as RequestService.ChangeType: null handling for generic
        /// types, enums by name or number, wrapped generic arguments, Guid and Version from text,
        /// and Convert.ChangeType for the rest, which throws on text such as "abc" for int.
        /// </summary>
        public static object ChangeType(object value, Type type)
        {
            if (value == null && type.IsGenericType)
                return Activator.CreateInstance(type);
            else if (value == null)
                return null;
            else if (type == value.GetType())
                return value;
            else if (type.IsEnum)
            {
                if (value is string)
                    return Enum.Parse(type, value as string);
                else
                    return Enum.ToObject(type, value);
            }
            else if (!type.IsInterface && type.IsGenericType)
            {
                Type innerType = type.GetGenericArguments()[0];
                object innerValue = ChangeType(value, innerType);
                return Activator.CreateInstance(type, new object[] { innerValue });
            }
            else if (value is string && type == typeof(Guid))
                return new Guid(value as string);
            else if (value is string && type == typeof(Version))
                return new Version(value as string);
            else if (!(value is IConvertible))
                return value;
            else
                return Convert.ChangeType(value, type);
        }
        /// <summary>
        /// Returns {"0", return value} or {"-1", message}; the method is found by exact public
        /// name, the argument count must match, and each value is converted in place before Invoke.
        /// </summary>
        public object[] InvokeService(string methodName, object[] para)
        {
            
            if (para == null || para.Length == 0)
            {
                para = new object[0];
            }
            string[] result = new string[2];
            try
            {
                Type type = api.GetType();


                if (type == null)
                {
                    result[0] = "-1"; result[1] = "方法调用发生异常:获取类type出错";
                    return result;
                }
                var obj = type.Assembly.CreateInstance(type.FullName);
                if (type == null)
                {
                    result[0] = "-1"; result[1] = "方法调用发生异常:获取类:" + type.FullName + "实例出错";
                    return result;
                }

                // An overloaded name makes GetMethod throw AmbiguousMatchException, which the
                // catch reports with the generic message.
                MethodInfo method = type.GetMethod(methodName);
                if (method == null)
                {
                    result[0] = "-1"; result[1] = "方法调用发生异常:获取方法:" + methodName + "出错,请检查方法名是否有效";
                    return result;
                }

                if (para.Length != method.GetParameters().Length)
                {
                    result[0] = "-1"; result[1] = "方法调用发生异常:参数与方法所需方法不匹配,请检查";
                    return result;
                }

                for (int i = 0; i < method.GetParameters().Length; i++)
                {
                    para[i] = ChangeType(para[i], method.GetParameters()[i].ParameterType);
                    api.addLog(method.GetParameters()[i].ParameterType.FullName);
                }

                // A void method yields null in the second slot.
                return new object[] { "0", method.Invoke(api, para) };

            }
            catch (Exception ex)
            {
                // Exceptions from the invoked method come wrapped in TargetInvocationException, so
                // the inner exception is the one logged.
                string exMsg = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                string stackTrace = ex.InnerException != null ? ex.InnerException.StackTrace : ex.StackTrace;
                api.addLog(exMsg); api.addLog(stackTrace);
                result[0] = "-1"; result[1] = "方法调用发生异常,请检查配置参数是否正确!";
                return result;
            }

        }

        /// <summary>
        /// Writes msg as the whole body; Response.End then stops the page, so statements after the
        /// call do not run.
        /// </summary>
        public void ShowError(string msg)
        {
            Response.Clear();
            Response.Write(msg);
            Response.End();
        }
    }

    /// <summary>
    /// 返回数据集组装json格式的实体类
    /// </summary>
    public class QueryDataJson_H5
    {
        public string code = string.Empty;
        public string msg = string.Empty;
        public List<Dictionary<string, string>> detail = new List<Dictionary<string, string>>();

        /// <summary>
        /// Dispatches on exact runtime type; null, a list of dictionaries or any other type leaves
        /// code, msg and detail empty.
        /// </summary>
        public QueryDataJson_H5(object result)
        {
            if (result == null)
                return;

            if (result.GetType() == typeof(string[,]))
            {
                QueryData_H5(result as string[,]);
            }
            else if (result.GetType() == typeof(string[][]))
            {
                QueryData_H5(result as string[][]);
            }
            else if (result.GetType() == typeof(string[]))
            {
                string[] results = result as string[];
                QueryData(results);
            }
        }
        public void QueryData_H5(string[,] result)
        {
            // Row 0 supplies code, and msg when the status is not "0", but unlike QueryDataJson it
            // is not copied into detail: {{"0",""},{"A","B"}} gives detail [{"0":"A","1":"B"}].
            code = result[0, 0];
            msg = result[0, 0] != "0" ? result[0, 1] : string.Empty;

            for (int i = 1; i < result.GetLength(0); i++)
            {
                Dictionary<string, string> dicRecord = new Dictionary<string, string>();
                for (int j = 0; j < result.GetLength(1); j++)
                {
                    dicRecord.Add((j).ToString(), result[i, j]);
                }
                detail.Add(dicRecord);
            }
        }
        public void QueryData_H5(string[][] result)
        {
            code = result[0][0];
            msg = result[0][0] != "0" ? result[0][1] : string.Empty;
            // Data rows start at index 1, and the column count is taken from row 0, so every data
            // row must be at least that long.
            for (int i = 1; i < result.Length; i++)
            {
                Dictionary<string, string> dicRecord = new Dictionary<string, string>();
                for (int j = 0; j < result[0].Length; j++)
                {
                    dicRecord.Add((j).ToString(), result[i][j]);
                }
                detail.Add(dicRecord);
            }
        }
        public void QueryData(string[] result)
        {
            // Only code is set here; msg stays empty even for a failure status, and detail gets
            // the status record followed by the remaining items keyed from "1".
            code = result[0];
            Dictionary<string, string> dicRecord = new Dictionary<string, string>();
            dicRecord.Add("0", result[0]);
            detail.Add(dicRecord);
            dicRecord = new Dictionary<string, string>();
            for (int j = 1; j < result.GetLength(0); j++)
            {
                dicRecord.Add((j).ToString(), result[j]);
            }
            detail.Add(dicRecord);
        }
    }
}
