/*
 * Ushort keys 0 to 2 for integer checkpoint data; Count follows implicitly at 3.
 */
namespace DarkQuestSilverlight
{
    public enum CheckpointDataIntId : ushort
    {
        LuckyStarReward = 0,
        AzkallorInterventions,
        LevelScore,
        Count,
    }
}
