/*
 * Interaction modes 0 to 5 with None at zero; the values do not line up with NPCInteractionId.
 */
namespace DarkQuestSilverlight
{
    public enum NpcInteractionId : int
    {
        None = 0,
        Buying = 1,
        Selling = 2,
        Repairing = 3,
        Talking = 4,
        Menu = 5,
    }
}
