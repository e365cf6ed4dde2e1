/*
 * Envelope with the same code, msg and count keys as the others, whose "data" key deserializes
 * into a Datas array.
 */
using Newtonsoft.Json;

namespace WMSService.h5
{
    public class ResponseData_StockProduceNum
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("msg")]
        public string Msg { get; set; }

        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("data")]
        public Datas[] Data { get; set; }
    }

}
