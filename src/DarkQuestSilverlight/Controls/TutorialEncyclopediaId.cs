namespace DarkQuestSilverlight.Controls
{
    /// <summary>
    /// Encyclopedia entries, 0 to 10, by their slot in GameControl's advice table. Slots 0, 1 and
    /// 8 hold no advice.
    /// </summary>
    public enum TutorialEncyclopediaId : int
    {
        Attack = 2,
        Defending = 3,
        ResistingMagic = 4,
        Health = 5,
        EndofTurn = 6,
        SkullofFate = 7,
        Strategy = 9,
        SkipTurn = 10,
    }
}
