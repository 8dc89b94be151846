namespace DarkQuestSilverlight
{
    /// <summary>
    /// Instant is 0, so a power that names no method casts at once; AcquireTarget waits for the
    /// player to tap its targets.
    /// </summary>
    public enum SpellCastMethod : int
    {
        Instant = 0,
        AcquireTarget = 1,
    }
}
