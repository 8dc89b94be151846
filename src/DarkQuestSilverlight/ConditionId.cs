/*
 * Value kind of a condition: boolean, integer or incremental string, numbered 0 to 2.
 */
namespace DarkQuestSilverlight
{
    public enum ConditionId : int
    {
        Boolean = 0,
        Integer = 1,
        IncrementalString = 2,
    }
}
