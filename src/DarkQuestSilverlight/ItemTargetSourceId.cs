/*
 * Where an item's target comes from: automatic, user selection or the last attacker.
 */
namespace DarkQuestSilverlight
{
    public enum ItemTargetSourceId : int
    {
        AutoTarget = 0,
        UserSelection = 1,
        LastAttacker = 2,
    }
}
