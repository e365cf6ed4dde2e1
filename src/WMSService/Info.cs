namespace WMSService
{
    public class Info
    {

        #region 提示信息
        /// <summary>
        /// 错误编码
        /// </summary>
        public string AlertNo;
        /// <summary>
        /// 错误信息名称
        /// </summary>
        public string AlertName;
        /// <summary>
        /// 错误信息
        /// </summary>
        public string AlertInfo;
        /// <summary>
        /// 单据提示信息正常使用
        /// </summary>
        public string AlertInfoSingle;
        #endregion
    }
    
    /// <summary>
    /// 年限
    /// </summary>
    public class ReservoirAge_class
    {
        /// <summary>
        /// The Operator and Value fields are kept as raw strings. The comparison symbols and their
        /// values are applied elsewhere against the age, whose unit comes from ReservoirAgeType.
        /// </summary>
        public string Name = string.Empty;
        /// <summary>
        /// 年限时间类型:1-天,2-月,3-年
        /// </summary>
        public string ReservoirAgeType= "1";
        /// <summary>
        /// 低判断符号
        /// </summary>
        public string Operator_Min = string.Empty;
        /// <summary>
        /// 低值
        /// </summary>
        public string Value_Min = string.Empty;
        /// <summary>
        /// 高判断符号
        /// </summary>
        public string Operator_Max = string.Empty;
        /// <summary>
        /// 高值
        /// </summary>
        public string Value_Max=string.Empty;
    }
    
}
