/*
 * String checkpoint key for the expansion pack; a single entry makes Count 1.
 */
namespace DarkQuestSilverlight
{
    public enum CheckpointExpansionPackDataStringId : ushort
    {
        TutorialHasSelectedWizard = 0,
        Count,
    }

}
