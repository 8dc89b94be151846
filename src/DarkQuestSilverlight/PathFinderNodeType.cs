/*
 * The values are distinct powers of two, so they can be combined as bit flags.
 */
namespace DarkQuestSilverlight
{
    public enum PathFinderNodeType : int
    {
        Start = 1,
        End = 2,
        Open = 4,
        Close = 8,
        Current = 16,
        Path = 32
    }
}
