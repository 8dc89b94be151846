/*
 * Position changes, pushback or instant move, after None, with Count at 3.
 */
namespace DarkQuestSilverlight
{
    public enum PositionModifierId : int
    {
        None = 0,
        Pushback = 1,
        InstantMove = 2,
        Count = 3,
    }
}
