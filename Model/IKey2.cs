/*
 * Like IKey, an integer value keyed by name, with an extra pname string alongside it.
 */
namespace Model
{
    public class IKey2
    {
        public string pname { get; set; }
        public string name { get; set; }
        public int value { get; set; }
    }
}
