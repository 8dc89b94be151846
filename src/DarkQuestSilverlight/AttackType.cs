/*
 * Whether an attack is melee, the zero default, or ranged.
 */
namespace DarkQuestSilverlight
{
    public enum AttackType : int
    {
        Melee = 0,
        Ranged = 1,
    }
}
