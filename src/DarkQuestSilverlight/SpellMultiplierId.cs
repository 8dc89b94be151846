namespace DarkQuestSilverlight
{
    /// <summary>
    /// The kind of a SpellMultiplier. Neither the code nor any data names a value yet.
    /// </summary>
    public enum SpellMultiplierId : int
    {
    }
}
