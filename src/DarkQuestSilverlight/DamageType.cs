/*
 * Damage categories 0 to 3, with Physical as the zero default.
 */
namespace DarkQuestSilverlight
{
    public enum DamageType : int
    {
        Physical = 0,
        Magical = 1,
        Chaotic = 2,
        Lethal = 3,
    }
}
