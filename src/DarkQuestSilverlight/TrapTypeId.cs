namespace DarkQuestSilverlight
{
    /// <summary>
    /// None is 0, so an object that sets no trap type is not a falling-rocks trap.
    /// </summary>
    public enum TrapTypeId : int
    {
        None = 0,
        FallingRocks = 1,
    }
}
