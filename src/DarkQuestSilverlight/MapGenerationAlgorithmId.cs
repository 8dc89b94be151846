/*
 * Map generation choice: Manual, the zero default, or InterconnectedRooms.
 */
namespace DarkQuestSilverlight
{
    public enum MapGenerationAlgorithmId : int
    {
        Manual = 0,
        InterconnectedRooms = 1,
    }
}
