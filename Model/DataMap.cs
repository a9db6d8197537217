/*
 * Pairs a date label string with a count, and is the element type of
 * ResponseFetchDataMap.DataMapList.
 */
namespace Model
{
    public class DataMap 
    {
        public string MapDate { get; set; }
        public int MapCount { get; set; }
    }
}
