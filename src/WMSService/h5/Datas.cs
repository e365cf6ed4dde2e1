/*
 * Describes one goods record for JSON exchange: seventeen string properties, each a plain get/set
 * over a private field of the same lowercase name. The JsonProperty attributes fix the JSON keys
 * to those lowercase names. As a result, the property names can differ in case without changing
 * the keys in the JSON text.
 */
using Newtonsoft.Json;  

namespace WMSService.h5
{
    public class Datas
    {
        /// <summary>
        /// Every field, the numeric-looking ones included, is a string, so values are carried as
        /// text and no number or date parsing happens in this class.
        /// </summary>
        private string warehousecode;
        private string ownercode;
        private string invcode_hg;
        private string invcode;
        private string invname;
        private string invspec;
        private string unitcode;
        private string num;
        private string netweight;
        private string producedate;
        private string producenum;
        private string erp_coopordercode;
        private string erp_approvaordercode;
        private string categorycode;       
        private string brandcode;
        private string countrycode;
        private string leftdays;

        /// <summary>
        /// Without this attribute the JSON key would be the property name, Warehousecode; the
        /// attribute keeps it warehousecode.
        /// </summary>
        [JsonProperty("warehousecode")]
        public string Warehousecode
        {
            get { return warehousecode; }
            set { warehousecode = value; }
        }

      
        [JsonProperty("ownercode")]
        public string Ownercode
        {
            get { return ownercode; }
            set { ownercode = value; }
        }

       
        [JsonProperty("invcode_hg")]
        public string Invcode_hg
        {
            get { return invcode_hg; }
            set { invcode_hg = value; }
        }

   
        [JsonProperty("invcode")]
        public string Invcode
        {
            get { return invcode; }
            set { invcode = value; }
        }

       
        [JsonProperty("invname")]
        public string Invname
        {
            get { return invname; }
            set { invname = value; }
        }

  
        [JsonProperty("invspec")]
        public string Invspec
        {
            get { return invspec; }
            set { invspec = value; }
        }

     
        [JsonProperty("unitcode")]
        public string Unitcode
        {
            get { return unitcode; }
            set { unitcode = value; }
        }

      
        /// <summary>
        /// num is kept as text, so no numeric format or range is checked here.
        /// </summary>
        [JsonProperty("num")]
        public string Num
        {
            get { return num; }
            set { num = value; }
        }

        [JsonProperty("netweight")]  
        public string Netweight
        {
            get { return netweight; }
            set { netweight = value; }
        }

       
        /// <summary>
        /// producedate is a string, so its date format is whatever the sender supplied.
        /// </summary>
        [JsonProperty("producedate")]
        public string Producedate
        {
            get { return producedate; }
            set { producedate = value; }
        }

     
        [JsonProperty("producenum")]
        public string Producenum
        {
            get { return producenum; }
            set { producenum = value; }
        }

      
        [JsonProperty("erp_coopordercode")]
        public string Erp_coopordercode
        {
            get { return erp_coopordercode; }
            set { erp_coopordercode = value; }
        }

      
        [JsonProperty("erp_approvaordercode")]
        public string Erp_approvaordercode
        {
            get { return erp_approvaordercode; }
            set { erp_approvaordercode = value; }
        }

    
        [JsonProperty("categorycode")]
        public string Categorycode
        {
            get { return categorycode; }
            set { categorycode = value; }
        }

    
        [JsonProperty("brandcode")]
        public string Brandcode
        {
            get { return brandcode; }
            set { brandcode = value; }
        }

     
        [JsonProperty("countrycode")]
        public string Countrycode
        {
            get { return countrycode; }
            set { countrycode = value; }
        }

        /// <summary>
        /// leftdays, like every other field, defaults to null and is written as a JSON null unless
        /// it is set.
        /// </summary>
        [JsonProperty("leftdays")]
        public string Leftdays
        {
            get { return leftdays; }
            set { leftdays = value; }
        }
    }
}
