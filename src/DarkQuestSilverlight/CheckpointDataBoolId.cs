/*
 * Ushort keys for boolean checkpoint data; entries after zero follow on implicitly, so Count is 2.
 */
namespace DarkQuestSilverlight
{
    public enum CheckpointDataBoolId : ushort
    {
        TutorialHasSelectedWizard = 0,
        TutorialHasSelectedThief,
        Count,
    }
}
