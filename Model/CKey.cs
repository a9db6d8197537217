/*
 * Holds a name and value string pair plus an extra string slot, obj, for data a caller attaches.
 */
namespace Model
{
    public class CKey
    {
        public string name { get; set; }
        public string value { get; set; }

        /// <summary>
        /// 可扩展对象
        /// </summary>
        public string obj { get; set; }
    }
}
