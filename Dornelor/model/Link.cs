namespace Dornelor
{
    /// <summary>
    /// 超链接实体类
    /// </summary>
    public class Link
    {
        /// <summary>
        /// 超链接的地址
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// 超链接显示的文字
        /// </summary>
        public string Text { get; set; }
    }
}
