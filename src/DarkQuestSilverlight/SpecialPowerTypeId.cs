namespace DarkQuestSilverlight
{
    /// <summary>
    /// The type of a SpecialPowerComponent. Neither the code nor any data names a value yet.
    /// </summary>
    public enum SpecialPowerTypeId : int
    {
    }
}
