namespace DarkQuestSilverlight.Controls
{
    /// <summary>
    /// The village character being talked to. None is 0: no conversation is open.
    /// </summary>
    public enum VillageNpcConversationId : int
    {
        None = 0,
        Oldman = 1,
        OldmanNextMission = 2,
        Tavern = 3,
        Blacksmith = 4,
        Magician = 5,
        Alchemist = 6,
    }
}
