/*
 * Response envelope for fee detail records. It uses the same "code", "msg" and "count" keys as the
 * other envelopes, but its "data" is a typed array of fee rows instead of dictionaries. Every fee
 * field is a string, including weights, quantities, prices, money totals and dates, so callers
 * must parse them themselves.
 */
using Newtonsoft.Json;

namespace WMSService.h5
{
    /// <summary>
    /// The typed counterpart of ResponseData for fee details.
    /// </summary>
    public class ResponseData_FeeDetail
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("msg")]
        public string Msg { get; set; }

        [JsonProperty("count")]
        public int Count { get; set; }

        /// <summary>
        /// Count is set separately and nothing checks it against this array's length; Data is null
        /// when the JSON has no "data" key.
        /// </summary>
        [JsonProperty("data")]
        public Datas_Fee[] Data { get; set; }
    }

    /// <summary>
    /// One fee row whose JSON key names match its property names.
    /// </summary>
    public class Datas_Fee
    {
        /// <summary>
        /// The JSON key must be spelled exactly "warehuosecode" to bind.
        /// </summary>
        [JsonProperty("warehuosecode")]
        public string warehuosecode { get; set; }

        [JsonProperty("ID")]
        public string ID { get; set; }

        [JsonProperty("AccountOrdercode")]
        public string AccountOrdercode { get; set; }

        [JsonProperty("JSType")]
        public string JSType { get; set; }

        [JsonProperty("FeeStatus")]
        public string FeeStatus { get; set; }

        [JsonProperty("ownercode")]
        public string ownercode { get; set; }

        [JsonProperty("ownername")]
        public string ownername { get; set; }

        [JsonProperty("ordercode")]
        public string ordercode { get; set; }

        [JsonProperty("BoxNo")]
        public string BoxNo { get; set; }

        [JsonProperty("FeeType")]
        public string FeeType { get; set; }

        [JsonProperty("FeeUnit")]
        public string FeeUnit { get; set; }

        [JsonProperty("invcode")]
        public string invcode { get; set; }

        [JsonProperty("InvName")]
        public string InvName { get; set; }

        [JsonProperty("InvCategoryCode")]
        public string InvCategoryCode { get; set; }

        [JsonProperty("Fee_bdate")]
        public string Fee_bdate { get; set; }

        [JsonProperty("Fee_edate")]
        public string Fee_edate { get; set; }

        [JsonProperty("Fee_SumDate")]
        public string Fee_SumDate { get; set; }

        /// <summary>
        /// These numeric values stay as text, so "12.5" remains a string until parsed.
        /// </summary>
        [JsonProperty("ave_weight")]
        public string ave_weight { get; set; }

        [JsonProperty("realnum")]
        public string realnum { get; set; }

        [JsonProperty("sumweight")]
        public string sumweight { get; set; }

        [JsonProperty("price")]
        public string price { get; set; }

        [JsonProperty("Fee_SumMoney")]
        public string Fee_SumMoney { get; set; }
    }

}
