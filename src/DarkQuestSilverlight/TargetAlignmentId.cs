namespace DarkQuestSilverlight
{
    /// <summary>
    /// Which side a power's character targets must be on; read from data by name, ignoring case.
    /// </summary>
    public enum TargetAlignmentId : int
    {
        Enemies = 0,
        Allies = 1,
    }
}
