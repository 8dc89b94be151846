/*
 * Boolean checkpoint keys for the expansion pack, implicitly 0 and 1, with Count at 2.
 */
namespace DarkQuestSilverlight
{
    public enum CheckpointExpansionPackDataBoolId : ushort
    {
        TutorialHasSelectedWizard = 0,
        TutorialHasSelectedThief,
        Count,
    }

}
