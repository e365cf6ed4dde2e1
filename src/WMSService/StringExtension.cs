/*
 * Extension helpers that build SQL IN lists and comma-separated text, and look up dictionary
 * values by key.
 */
using System;
using System.Collections.Generic;

namespace WMSService
{
    /// <summary>
    /// 字符串扩展方法
    /// </summary>
    public static class StringExtension
    {
        /// <summary>
        /// 删除最后一个字符串
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string RemoveLast(this string str)
        {
            if (str.Length > 0)
            {
                return str.Remove(str.Length - 1);
            }
            return str;
        }

        /// <summary>
        /// 获取in数据格式
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string GetInFormat(this string str)
        {
            // Quotes are doubled before commas become separators, so "a,b'c" gives ('a','b''c'),
            // and an empty string gives ('').
            return "('"+str.Replace("'", "''").Replace(",", "','")+"')";
        }
        /// <summary>
        /// 获取in数据格式(指定分隔符)
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string GetInFormat(this string str,string splitStr)
        {
            // Works the same way with splitStr as the separator, so "a|b" with "|" gives
            // ('a','b').
            return "('" + str.Replace("'", "''").Replace(splitStr, "','") + "')";
        }
        /// <summary>
        /// 获取list列非用逗号隔开
        /// </summary>
        /// <param name="result"></param>
        /// <param name="index">列号</param>
        /// <returns></returns>
        public static string GetDataList(this string[,] result,int index)
        {
            string str = string.Empty;
            if (index > result.GetLength(1) - 1)
            {
                return str;
            }
            // As in PrivateFunc.DyadicArrayToString, row 0 is skipped and an out-of-range index
            // gives an empty string.
            for (int i = 1; i < result.GetLength(0); i++)
            {
                str = str + result[i, index] + ",";
            }
            // Removes the last character, which is the trailing comma when at least one row was
            // added.
            str = str.RemoveLast();
            return str;
        }
        /// <summary>
        /// 判断是否是数字
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool IsNumber(this string str)
        {
            // Follows the same rules as PrivateFunc.IsNumber, including the whitespace check.
            return new PrivateFunc().IsNumber(str);
        }
    }
    public static class DictionaryExtension
    {
        public static string GetValue(this Dictionary<string, string> value,string name)
        {
            // Scans every entry, comparing keys with ==. A missing name or a null value gives an
            // empty string.
            foreach (var item in value)
            {
                if (item.Key.ToString() == name)
                {
                    return item.Value != null ? item.Value.ToString() : string.Empty;
                }
            }
            return string.Empty;
        }
    }
}
