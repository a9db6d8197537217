using System;

namespace Model
{
    /// <summary>
    /// Index defaults to 0 when unset, so an unset piece reads as index 0.
    /// </summary>
    public class PieceFile
    {
        /// <summary>
        /// 文件片段索引
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName { get; set; }
    }
}
