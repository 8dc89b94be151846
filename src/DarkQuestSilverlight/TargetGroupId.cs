namespace DarkQuestSilverlight
{
    /// <summary>
    /// Kinds of object a power may target; read from data by name, ignoring case.
    /// </summary>
    public enum TargetGroupId : int
    {
        Self = 0,
        Character = 1,
        Corpse = 2,
        Door = 3,
        EmptyFloor = 4,
        Trap = 5,
    }
}
