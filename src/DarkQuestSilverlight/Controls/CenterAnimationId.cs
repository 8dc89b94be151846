namespace DarkQuestSilverlight.Controls
{
    /// <summary>
    /// How the map camera moves to a new centre: None jumps there, the others blend at their own
    /// speed.
    /// </summary>
    public enum CenterAnimationId : int
    {
        None = 0,
        Default = 1,
        DefaultSlower = 2,
        Slow = 3,
        MediumFast = 4,
        Fast = 5,
        VeryFast = 6,
        UltraFast = 7,
    }
}
