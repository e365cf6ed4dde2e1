namespace WMSService
{
    /// <summary>
    /// 下拉选项: 键、值与扩展标记
    /// </summary>
    public class KeyValueItem
    {
        /// <summary>
        /// 键
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// 值
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// 扩展标记
        /// </summary>
        public string Tag { get; set; }
    }
}
