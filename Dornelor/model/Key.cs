/*
 * A plain pair of a name and a code, with no behavior.
 */
namespace Dornelor
{
    public class Key
    {
        public string Name { get; set; }
        public string Code { get; set; }
    }
}
