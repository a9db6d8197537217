using System.Collections;

namespace Fdb.Common
{
    /// <summary>
    /// SQL参数表：键为参数名（SQL中写作 @键）
    /// </summary>
    public class NHashtable : Hashtable
    {
    }
}
