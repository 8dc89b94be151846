/*
 * Message box identifiers: one confirmation box after None, with Count at 2.
 */
namespace DarkQuestSilverlight
{
    public enum MessageBoxId:int
    {
        None = 0,
        ConfirmExitWindows = 1,
        Count = 2,
    }
}
