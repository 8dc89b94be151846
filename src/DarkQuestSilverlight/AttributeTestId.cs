/*
 * Three attribute tests, luck, fear and balance, numbered 0 to 2.
 */
namespace DarkQuestSilverlight
{
    public enum AttributeTestId : int
    {
        Luck = 0,
        Fear = 1,
        Balance = 2,
    }
}
