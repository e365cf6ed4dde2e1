/*
 * Runs a WmsImpl method chosen by name from an HTTP request and answers with its result as JSON.
 * Page_Load reads the method name and turns the other posted form values, in form order, into
 * positional string arguments for InvokeService. InvokeService finds the public method by name on
 * WmsImpl, checks the argument count, converts each value with ChangeType and invokes the method.
 * The outcome is a two-slot array whose first slot is "0" on success or "-1" with a message.
 * QueryDataJson shapes either the return value or that error into code, msg and detail, and
 * ShowError writes the result and ends the response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace WMSService.HttpRequest
{
    public class RequestService : System.Web.UI.Page
    {
        protected HtmlForm form1;
        ErrMsg em = new ErrMsg();
        WmsImpl api = new WmsImpl();
        Dictionary<string, object> param = new Dictionary<string, object>();
        List<object> paramList = new List<object>();
        protected void Page_Load(object sender, EventArgs e)
        {
            // The Request indexer searches the query string, form, cookies and server variables,
            // so the name may come from the URL even though the arguments come only from the form.
            string methodName = Request["method"] != null ? Request["method"].ToString() : string.Empty;
            string msg = string.Empty;
            api.addLog(methodName);
            // Arguments are positional: the i-th kept form field becomes the i-th parameter, so
            // clients must post fields in the target method's parameter order.
            for (int i = 0; i < Request.Form.Count; i++)
            {
                string key = Request.Form.AllKeys[i];
                // Only a "method" key in the first position is skipped; anywhere else it is passed
                // on as an extra argument, which makes the argument count one larger.
                if (i == 0 && key == "method")
                {
                }
                else
                {
                    string value = Request.Form[i] != null ? Request.Form[i] : string.Empty;
                    // Form values arrive already decoded, so this is a second decode: a posted
                    // "a+b" ends up as "a b".
                    value = HttpUtility.UrlDecode(value);
                    // AllKeys lists each field name once and joins repeated fields with commas, so
                    // Add does not meet duplicate keys.
                    param.Add(key, value);
                    paramList.Add(value);
                    api.addLog(key);
                }
            }
            
            object[] result = InvokeService(methodName, paramList.ToArray());

            // On success the method's own return value is shaped. On failure the whole {"-1",
            // message} array goes to the string[] branch of QueryDataJson, which gives code "-1"
            // and that message.
            if (result[0].ToString() == "0")
            {
                msg = Newtonsoft.Json.JsonConvert.SerializeObject(new QueryDataJson(result[1]));
            }
            else
            {
                msg = Newtonsoft.Json.JsonConvert.SerializeObject(new QueryDataJson(result));
            }
            ShowError(msg);
        }
        
        /// <summary>
        /// Converts a request value to a parameter type. A null becomes Activator's default for
        /// generic types (an empty List&lt;T&gt;, or null for Nullable&lt;T&gt;) and stays null
        /// otherwise. Enums parse by name or numeric text, and generic types such as int? wrap the
        /// converted first type argument, so "5" becomes 5. Guid and Version use their string
        /// constructors, and other IConvertible values go through Convert.ChangeType: "12" to int
        /// gives 12, while "abc" throws.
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
        /// Returns {"0", return value} when the call succeeds and {"-1", message} otherwise; every
        /// exception from lookup, conversion or the invoked method is logged and replaced by one
        /// generic message.
        /// </summary>
        public object[] InvokeService(string methodName,object[] para)
        {
            // A missing or empty argument list becomes an empty array, so a parameterless method
            // passes the count check.
            if (para == null || para.Length == 0)
            {
                para = new object[0];
            }
            string[] result = new string[2];
            try {
                Type type = api.GetType();
                

                if (type==null)
                {
                    result[0] = "-1"; result[1] = "方法调用发生异常:获取类type出错";
                    return result;
                }
                var obj = type.Assembly.CreateInstance(type.FullName);
                if (type==null)
                {
                    result[0] = "-1"; result[1] = "方法调用发生异常:获取类:" + type.FullName + "实例出错";
                    return result;
                }

                // GetMethod(string) matches public members by exact, case-sensitive name; an
                // overloaded name throws AmbiguousMatchException, which ends in the generic catch
                // message.
                MethodInfo method = type.GetMethod(methodName);
                if (method == null)
                {
                    result[0] = "-1"; result[1] = "方法调用发生异常:获取方法:" + methodName + "出错,请检查方法名是否有效";
                    return result;
                }

                // Optional and params parameters get no special handling: a method with two
                // parameters needs exactly two kept fields.
                if (para.Length != method.GetParameters().Length)
                {
                    result[0] = "-1"; result[1] = "方法调用发生异常:参数与方法所需方法不匹配,请检查";
                    return result;
                }

                // Each value is replaced in place by its converted form before the call; a failed
                // conversion throws into the catch below.
                for (int i = 0; i < method.GetParameters().Length; i++)
                {
                    para[i] = ChangeType(para[i], method.GetParameters()[i].ParameterType);
                    api.addLog(method.GetParameters()[i].ParameterType.FullName);
                }

                // A void method or a null return gives a null second slot, which QueryDataJson
                // turns into empty code, msg and detail.
                return new object[]{"0", method.Invoke(api, para) };

            }
            catch (Exception ex)
            {
                // Exceptions thrown inside the invoked method arrive wrapped in
                // TargetInvocationException, so the inner exception holds the real message and
                // stack trace.
                string exMsg = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                string stackTrace = ex.InnerException != null ? ex.InnerException.StackTrace : ex.StackTrace;
                api.addLog(exMsg); api.addLog(stackTrace);
                result[0] = "-1"; result[1] = "方法调用发生异常,请检查配置参数是否正确!";
                return result;
            }
            
        }

        /// <summary>
        /// Response.End raises ThreadAbortException to stop the page, so code after a ShowError
        /// call does not run.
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
    public class QueryDataJson
    {
        public string code=string.Empty;
        public string msg=string.Empty;
        public List<Dictionary<string, string>> detail = new List<Dictionary<string, string>>();

        /// <summary>
        /// Picks a branch by exact runtime type, so null or any other type leaves every field
        /// empty. For the array shapes, row 0, column 0 is the status, and column 1 is the message
        /// when that status is not "0".
        /// </summary>
        public QueryDataJson(object result)
        {
            if (result == null)
                return;
            if (result.GetType()==typeof(string[][]))
            {
                string[][] resultData = result as string[][];
                code = resultData[0][0];
                msg = resultData[0][0] != "0"? resultData[0][1]:string.Empty;
                QueryData(result as string[][]);
            }
            else if (result.GetType()==typeof(string[,]))
            {
                string[,] resultData = result as string[,];
                // Detail keeps row 0 as well: {{"0",""},{"A","B"}} gives code "0", msg "" and
                // detail [{"0":"0","1":""},{"0":"A","1":"B"}].
                code = resultData[0,0];
                msg = resultData[0, 0]!="0" ? resultData[0, 1]:string.Empty;
                QueryData(result as string[,]);
            }
            else if (result.GetType()==typeof(string[]))
            {
                string[] resultData = result as string[];
                code = resultData[0];
                // An error array such as {"-1", text} gives code "-1", msg text and detail
                // [{"0":"-1"},{"1":text}].
                msg = code != "0" ? resultData[1] : string.Empty;

                string[] results = result as string[];
                QueryData(results);
            }
            else if(result.GetType()==typeof(List<Dictionary<string,string>>))
            {
                detail = (List<Dictionary<string, string>>)result;
                // The first dictionary is a header holding the errNO and errMsg keys; it is read
                // and then removed, so detail holds only data rows, and the caller's list object
                // itself becomes detail.
                code = detail[0]["errNO"];
                msg = detail[0]["errMsg"];
                detail.RemoveAt(0);
            }
        }
        public void QueryData(string[][] result)
        {
            for (int i = 0; i < result.GetLength(0); i++)
            {
                Dictionary<string, string> dicRecord = new Dictionary<string, string>();
                // The column count comes from row 0, so every later row must be at least that
                // long; keys are column indices as text.
                for (int j = 0; j < result[0].Length; j++)
                {
                    dicRecord.Add(j.ToString(), result[i][j]);
                }
                detail.Add(dicRecord);
            }
        }

        public void QueryData(string[,] result)
        {
            for (int i = 0; i < result.GetLength(0); i++)
            {
                Dictionary<string, string> dicRecord = new Dictionary<string, string>();
                for (int j = 0; j < result.GetLength(1); j++)
                {
                    dicRecord.Add(j.ToString(),result[i,j]);
                }
                detail.Add(dicRecord);
            }
        }

        /// <summary>
        /// Splits a flat array into two records: one with the status under key "0", and one with
        /// the remaining items keyed by their original index from "1" on.
        /// </summary>
        public void QueryData(string[] result)
        {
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
