/*
 * Command run modes: each frame, manual, at intervals or as a countdown timer; Count is 4.
 */
namespace DarkQuestSilverlight
{
    public enum CommandType : int
    {
        Frame = 0,
        Manual = 1,
        RunAtIntervals = 2,
        CountdownTimer = 3,
        Count = 4,
    }
}
