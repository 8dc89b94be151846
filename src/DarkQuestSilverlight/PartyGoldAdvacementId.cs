/*
 * Whether gold goes to the party, the zero default, or to each character individually.
 */
namespace DarkQuestSilverlight
{
    public enum PartyGoldAdvacementId : int
    {
        Party = 0,
        Indivintual = 1,
    }
}
