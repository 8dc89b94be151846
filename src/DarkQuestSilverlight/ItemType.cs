/*
 * Item categories 0 to 2, with Equipment as the zero default.
 */
namespace DarkQuestSilverlight
{
    public enum ItemType : int
    {
        Equipment = 0,
        Determination = 1,
        Willpower = 2,
    }
}
