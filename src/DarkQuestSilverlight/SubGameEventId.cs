namespace DarkQuestSilverlight
{
    /// <summary>
    /// The step of a game event that StartGameEvent plays.
    /// </summary>
    public enum SubGameEventId : int
    {
        AzkallorEnterDungeon = 0,
    }
}
