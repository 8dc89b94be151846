namespace DarkQuestSilverlight.Controls
{
    /// <summary>
    /// Indexes into a belt icon's Tag array, laid out { Slot, Index, ItemHolder }.
    /// </summary>
    public enum ListDeployment : int
    {
        ItemHolder = 2,
    }
}
