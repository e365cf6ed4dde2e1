/*
 * Response envelope whose status code, message, total count and rows of string-to-string
 * dictionaries map to lowercase JSON keys through Newtonsoft attributes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WMSService.h5
{
    public class ResponseData
    {
        /// <summary>
        /// Serialized as "code"; a missing key leaves it at 0 on deserialization.
        /// </summary>
        [JsonProperty("code")]
        public int Code { get; set; }
        //描述字段(可选)
        [JsonProperty("msg")]
        public string Msg { get; set; }
        // 数据总数
        [JsonProperty("count")]
        public int Count { get; set; }
        //字典列表
        [JsonProperty("data")]
        public List<Dictionary<string, string>> Data { get; set; }
    }
}
