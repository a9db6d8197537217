/*
 * Carries one search hit: the row's id and GUID, its module name, its content, and its add and
 * edit times kept as strings.
 */
namespace Model
{
    /// <summary>
    /// SearchItem
    /// </summary>
    public class SearchItem
    {
        public int ID { get; set; }
        public string GUID { get; set; }
        public string Module { get; set; }
        public string Content { get; set; }
        public string AddTime { get; set; }
        public string EditTime { get; set; }
    }
}
