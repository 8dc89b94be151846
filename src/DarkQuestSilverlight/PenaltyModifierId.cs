/*
 * Penalty modifier kinds; Damage is the only entry and the zero default.
 */
namespace DarkQuestSilverlight
{
    public enum PenaltyModifierId : int
    {
        Damage = 0,
    }
}
