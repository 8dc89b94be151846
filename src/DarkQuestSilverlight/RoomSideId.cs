/*
 * Room sides 0 to 3; each value is one less than the same name in DungeonGeneratorDirectionId.
 */
namespace DarkQuestSilverlight
{
    public enum RoomSideId : int
    {
        Top = 0,
        Right = 1,
        Left = 2,
        Bottom = 3,
    }
}
