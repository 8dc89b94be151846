/*
 * Purchasable product identifiers: one product at zero, and Count at 1.
 */
namespace DarkQuestSilverlight
{
    public enum IAPProducts : int
    {
        RangerHero = 0,
        Count = 1,
    }
}
