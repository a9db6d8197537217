namespace Dornelor
{
    /// <summary>
    /// 字典表模型
    /// </summary>
    public class DictionaryItem
    {
        /// <summary>
        /// 字典Code
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 字典名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 父Code
        /// </summary>
        public string PCode { get; set; }
    }
}
