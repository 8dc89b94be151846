namespace DarkQuestSilverlight.Controls
{
    /// <summary>
    /// What the village tutorial arrow points at. None is 0: the arrow is hidden.
    /// </summary>
    public enum VillageTutorialPointer : int
    {
        None = 0,
        Oldman = 1,
        Magician = 2,
        HeroDwarf = 3,
        SpellDisarmTraps = 4,
        BuyItem = 5,
        ActionButton = 6,
        AdviceButton = 7,
    }
}
