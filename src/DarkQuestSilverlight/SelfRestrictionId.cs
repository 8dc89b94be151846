namespace DarkQuestSilverlight
{
    /// <summary>
    /// All 5 is its own value, not a combination of the others; Count is 6.
    /// </summary>
    public enum SelfRestrictionId : int
    {
        Movement = 0,
        Attacking = 1,
        Defending = 2,
        Resistance = 3,
        CastSpells = 4,
        All = 5,
        Count = 6,
        // Other names for the same slots, used by the ability checks.
        Stop = All,
        Immobilized = Movement,
        Disarmed = Attacking,
        Silenced = CastSpells,
    }
}
