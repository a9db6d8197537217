/*
 * Pairs a string name with an integer value, the integer counterpart of the string-valued CKey.
 */
namespace Model
{
    public class IKey
    {
        public string name { get; set; }
        public int value { get; set; }
    }
}
