/*
 * General modifier kinds, dodge and critical strike, with Count at 2.
 */
namespace DarkQuestSilverlight
{
    public enum GeneralModifierId : int
    {
        Dodge = 0,
        CriticalStrike = 1,
        Count = 2,
    }
}
