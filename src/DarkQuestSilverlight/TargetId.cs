namespace DarkQuestSilverlight
{
    /// <summary>
    /// How ResolveTargetFromSkill picks a skill's target.
    /// </summary>
    public enum TargetId : int
    {
        Self = 0,
        LastAttacker = 1,
        Enemy = 2,
        MultipleNeighborEnemies = 3,
        Friendly = 4,
        Trap = 5,
    }
}
