namespace Model
{
    /// <summary>
    /// id is a plain int while Affix.ID is Int64, so a copied id must fit in Int32. isimg is an int
    /// flag rather than a bool.
    /// </summary>
    public class FileURL
    {
        /// <summary>
        /// 附件ID
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// 当前名字
        /// </summary>
        public string currname { get; set; }
        /// <summary>
        /// 原始名字
        /// </summary>
        public string origname { get; set; }
        /// <summary>
        /// 扩展名
        /// </summary>
        public string thuname { get; set; }
        /// <summary>
        /// 文件URL
        /// </summary>
        public string url { get; set; }
        /// <summary>
        /// 文件宽度
        /// </summary>
        public int width { get; set; }
        public int isimg { get; set; }
        public string ext { get; set; }
        
    }
}
