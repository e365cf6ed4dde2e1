/*
 * Stores named values in one process-wide dictionary and answers a few reserved names with the
 * current local time. getAttribute returns values as strings, getObjectAttribute returns them
 * unchanged, and setAttribute adds or overwrites an entry. A value set through one Session
 * instance is therefore visible through every other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace WMSService
{
    /// <summary>
    /// session
    /// </summary>
    public class Session
    {
        /// <summary>
        /// This static dictionary is shared by all Session instances in the process, and access to
        /// it is locked on the dictionary itself.
        /// </summary>
        private static Dictionary<string, Object> attribute = new Dictionary<string, Object>();
        /// <summary>
        /// 获取字符串型属性
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string getAttribute(string name)
        {
            string LocationTime="";
            // LocationTime is always empty at this point, so the current time is used. The
            // reserved names "datetime", "date" and "time" shadow any stored entry with the same
            // name.
            LocationTime = LocationTime != string.Empty ? LocationTime : System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            if (name == "datetime")
                return LocationTime;
            else if (name == "date")
                return Convert.ToDateTime(LocationTime).ToString("yyyy-MM-dd");
            else if (name == "time")
                return Convert.ToDateTime(LocationTime).ToString("HH:mm:ss");
            else
            {
                string result = string.Empty;
                lock (attribute)
                {
                    if (attribute.Keys.Contains(name))
                    {
                        // A missing name and a null value both give an empty string.
                        result = attribute[name] != null ? attribute[name].ToString() : string.Empty;
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// 获取Object属性
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Object getObjectAttribute(string name)
        {
            Object result = null;
            string LocationTime = "";
            LocationTime = LocationTime != string.Empty ? LocationTime : System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // The object getter reserves "#datetime", "#date" and "#time" instead, so "date" here
            // is an ordinary stored entry.
            if (name == "#datetime")
                return LocationTime;
            else if (name == "#date")
                return Convert.ToDateTime(LocationTime).ToString("yyyy-MM-dd");
            else if (name == "#time")
                return Convert.ToDateTime(LocationTime).ToString("HH:mm:ss");
            else
            {
                lock (attribute)
                {
                    if (attribute.Keys.Contains(name))
                    {
                        result = attribute[name] != null ? attribute[name] : null;
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// 设置属性
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void setAttribute(string name,Object value)
        {
            lock (attribute)
            {
                if (attribute.Keys.Contains(name))
                {
                    // A null value is allowed; it is stored and read back as null, or as an empty
                    // string through getAttribute.
                    attribute[name] = value;
                }
                else
                {
                    attribute.Add(name, value);
                }
            }
        }
    }
}
