namespace DarkQuestSilverlight
{
    /// <summary>
    /// Count 7 covers None through RandomDungeonAmbient, values 0 to 6.
    /// </summary>
    public enum AmbientMusicId : int
    {
        None = 0,
        Theme = 1,
        Town = 2,
        DungeonAmbient1 = 3,
        DungeonAmbient2 = 4,
        DungeonAmbient3 = 5,
        RandomDungeonAmbient = 6,
        Count = 7,
        // The title music takes the Town slot, the one table slot that nothing else fills.
        Title = Town,
    }
}
