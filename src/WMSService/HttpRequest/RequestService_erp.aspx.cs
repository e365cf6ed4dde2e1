/*
 * Serves an HTTP request by calling the public WmsImpl method named in the "method" value and
 * writing the outcome as the response body. Page_Load collects the remaining form values,
 * URL-decoded and in form order, as positional arguments. InvokeService looks the method up by
 * reflection, checks the argument count, converts each string with ChangeType and invokes it. A
 * "0" result is serialized from the return value alone and any other from the whole status array;
 * ShowError then writes it and ends the response.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Reflection;
using WMSService;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace WMSService.HttpRequest
{
    /// <summary>
    /// erp服务过滤器
    /// </summary>
    public class RequestService_erp : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        ErrMsg em = new ErrMsg();

        /// <summary>
        /// 服务对象
        /// </summary>
        WmsImpl api = new WmsImpl();
        /// <summary>
        /// Filled by Page_Load. The order of paramList is the form's field order, and it becomes
        /// the argument order of the invoked method.
        /// </summary>
        Dictionary<string, object> param = new Dictionary<string, object>();
        List<object> paramList = new List<object>();

        #region 私有方法
        /// <summary>
        /// 页面加载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Request[...] also searches the query string, cookies and server variables, so the
            // method name may arrive outside the form.
            string methodName = Request["method"] != null ? Request["method"].ToString() : string.Empty;
            string aa = string.Empty;
            api.addLog(methodName);
            for (int i = 0; i < Request.Form.Count; i++)
            {
                string aaa = Request.Form.AllKeys[i];
                // "method" is skipped only as the first form field. Anywhere else it is passed on
                // as an argument and counted against the method's parameters.
                if (i == 0 && aaa == "method")
                {
                    continue;
                }
                string tmpValue = Request.Form[i] != null ? Request.Form[i] : string.Empty;
                // This decodes on top of the decoding the framework already applied to form
                // values. For example, a posted a%2Bb arrives as a+b and leaves here as a b.
                tmpValue = System.Web.HttpUtility.UrlDecode(tmpValue);

                param.Add(aaa, tmpValue);
                paramList.Add(tmpValue);

                api.addLog(aaa);
            }

            object[] result = this.InvokeService(methodName, paramList.ToArray());
            // For these two methods the return value is written as is. ShowError ends the
            // response, so the JSON wrapping below is not reached.
            if(methodName=="QueryStock" ||methodName == "QueryStock_Detail") {
                this.ShowError(result[1].ToString());
            }
            if (result[0].ToString() == "0")
            {
                 aa= Newtonsoft.Json.JsonConvert.SerializeObject(new QueryDataJson(result[1]));
           
               
            }
            else {              
                aa= Newtonsoft.Json.JsonConvert.SerializeObject(new QueryDataJson(result));
 
            }

            this.ShowError(aa);
        }

        /// <summary>
        /// 类型转换
        /// </summary>
        /// <param name="value"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static object ChangeType(object value, Type type)
        {
            // A null for a generic type such as int? yields Activator's default instance, which
            // for Nullable is null.
            if (value == null && type.IsGenericType) return Activator.CreateInstance(type);
            if (value == null) return null;
            if (type == value.GetType()) return value;
            if (type.IsEnum)
            {
                if (value is string)
                    return Enum.Parse(type, value as string);
                else
                    return Enum.ToObject(type, value);
            }
            // Other generic types are built from their first type argument. For example, "3" for
            // int? becomes 3 and then new Nullable<int>(3).
            if (!type.IsInterface && type.IsGenericType)
            {
                Type innerType = type.GetGenericArguments()[0];
                object innerValue = ChangeType(value, innerType);
                return Activator.CreateInstance(type, new object[] { innerValue });
            }
            if (value is string && type == typeof(Guid)) return new Guid(value as string);
            if (value is string && type == typeof(Version)) return new Version(value as string);
            // Values not handled above and not IConvertible are returned unchanged, so a type
            // mismatch surfaces when Invoke runs. A case like "5" for int reaches
            // Convert.ChangeType and becomes 5.
            if (!(value is IConvertible)) return value;
            return Convert.ChangeType(value, type);
        }

        /// <summary>
        /// 服务调用器
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="para"></param>
        /// <returns></returns>
        public object[] InvokeService(string methodName, object[] para)
        {
            // A null or empty argument list is treated as zero arguments, so the count check below
            // still works.
            if (para == null || para.Length == 0)
            {
                para = new object[0];
            }

            string[] results = new string[2];

            try
            {
                Type type = api.GetType();
                if (type == null)
                {
                    results[0] = "-1";
                    results[1] = "方法调用发生异常:获取类type出错";
                    return results;
                }

                object obj = type.Assembly.CreateInstance(type.FullName);
                if (type == null)
                {
                    results[0] = "-1";
                    results[1] = "方法调用发生异常:获取类:" + type.FullName + "实例出错";
                    return results;
                }

                // GetMethod looks only at public members by name. An overloaded name throws
                // AmbiguousMatchException, which the catch reports as the generic failure.
                var methodInfo = type.GetMethod(methodName);
                if (methodInfo == null)
                {
                    results[0] = "-1";
                    results[1] = "方法调用发生异常:获取方法:" + methodName + "出错,请检查方法名是否有效";
                    return results;
                }

                // Counts must match exactly, so parameters with defaults still need one form value
                // each.
                if (para.Length != methodInfo.GetParameters().Length)
                {
                    results[0] = "-1";
                    results[1] = "方法调用发生异常:参数与方法所需方法不匹配,请检查";
                    return results;
                }
                for (int i = 0; i < methodInfo.GetParameters().Length; i++)
                {
                    // A string that cannot convert, such as "abc" for an int, throws here and ends
                    // in the catch.
                    para[i] = ChangeType(para[i], methodInfo.GetParameters()[i].ParameterType);
                    api.addLog(methodInfo.GetParameters()[i].ParameterType.FullName);
                }

                // Exceptions thrown inside the called method come wrapped in
                // TargetInvocationException, which is why the catch reads InnerException first.
                return new object[] { "0", methodInfo.Invoke(api, para) };
            }
            catch (Exception exx)
            {
                // The detail goes only to the log; the caller gets a fixed message in slot 1.
                string cm = exx.InnerException != null ? exx.InnerException.Message : exx.Message;
                string cmm = exx.InnerException != null ? exx.InnerException.StackTrace : exx.StackTrace;
                api.addLog(cm);
                api.addLog(cmm);

                results[0] = "-1";
                results[1] = "方法调用发生异常,请检查配置参数是否正确!";
                return results;
            }
        }

        /// <summary>
        /// 输出错误信息
        /// </summary>
        /// <param name="msg"></param>
        public void ShowError(string msg)
        {

            // Clear drops buffered output and End stops the page, so nothing after the first call
            // in Page_Load runs.
            Response.Clear();
            Response.Write(msg);
            Response.End();
        }
        #endregion
    }
}
