/*
 * Restrictions on others, hostile actions and hostile spells, with Count at 2.
 */
namespace DarkQuestSilverlight
{
    public enum OthersRestrictionsId : int
    {
        HostileActions = 0,
        HostileSpells = 1,
        Count = 2,
    }
}
