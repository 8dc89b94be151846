namespace DarkQuestSilverlight
{
    /// <summary>
    /// Additive is 0, so an unset modifier adds its value; Percentage is written "N%".
    /// </summary>
    public enum ValueModifierId : int
    {
        Additive = 0,
        Percentage = 1,
    }
}
