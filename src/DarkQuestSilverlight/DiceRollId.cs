/*
 * Dice roll kinds: one real entry after None, with Count at 2.
 */
namespace DarkQuestSilverlight
{
    public enum DiceRollId : int
    {
        None = 0,
        Jumb = 1,
        Count = 2,
    }
}
