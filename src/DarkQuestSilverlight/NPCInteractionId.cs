/*
 * NPC service identifiers 0 to 7 with Count at 8; this is a separate type from NpcInteractionId,
 * whose name differs only in letter case.
 */
namespace DarkQuestSilverlight
{
    public enum NPCInteractionId : int
    {
        None = 0,
        LearnSkills = 1,
        StorageRoom = 2,
        CraftItem = 3,
        RepairItem = 4,
        BuyGoods = 5,
        SellGoods = 6,
        RegistarChangeCharacter = 7,
        Count = 8,
    }
}
