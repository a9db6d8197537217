/*
 * Adds nothing to ResponseBase, so its JSON form consists of just the Result flag and ErrorString.
 */
namespace Model
{
    public class ResponseAddHabbit : ResponseBase
    {
    }
}
