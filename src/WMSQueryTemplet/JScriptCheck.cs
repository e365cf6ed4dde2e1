using System.Text.RegularExpressions;
namespace WMSQueryTemplet
{
    /// <summary>
    /// 计算颜色筛选条件拼成的JScript比较式(由Jint执行)
    /// </summary>
    public class JScriptCheck
    {
        private Jint.Engine engine = new Jint.Engine();

        /// <summary>
        /// 执行表达式,返回结果文本(布尔值为 true/false)
        /// </summary>
        /// <param name="text">表达式</param>
        /// <returns></returns>
        public string Eval(string text)
        {
            return engine.Evaluate(text).ToString();
        }

        /// <summary>
        /// 按SQL的like规则(% 任意串, _ 单个字符, 不区分大小写)比较值,返回可执行的表达式 true/false
        /// </summary>
        /// <param name="value">单元格值</param>
        /// <param name="pattern">筛选值</param>
        /// <returns></returns>
        public string IsLike(string value, string pattern)
        {
            string regex = "^" + Regex.Escape(pattern ?? string.Empty).Replace("%", ".*").Replace("_", ".") + "$";
            return Regex.IsMatch(value ?? string.Empty, regex, RegexOptions.IgnoreCase | RegexOptions.Singleline) ? "true" : "false";
        }
    }
}
