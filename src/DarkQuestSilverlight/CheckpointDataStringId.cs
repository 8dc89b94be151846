/*
 * Ushort key for string checkpoint data; with a single entry, Count is 1.
 */
namespace DarkQuestSilverlight
{
    public enum CheckpointDataStringId : ushort
    {
        TutorialHasSelectedWizard = 0,
        Count,
    }
}
