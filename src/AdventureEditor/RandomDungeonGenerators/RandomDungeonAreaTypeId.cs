/*
 * Kinds of generated dungeon area, from corridor through boss and blocking rooms, numbered 0 to 6.
 */
namespace AdventureEditor.RandomDungeonGenerators
{
    public enum RandomDungeonAreaTypeId : int
    {
        /// <summary>
        /// Corridor is zero, so the default value of this type is Corridor.
        /// </summary>
        Corridor = 0,
        StartRoom = 1,
        ExitRoom = 2,
        Room = 3,
        BigBossRoom = 4,
        ManualRoom = 5,
        BlockingRoom = 6,
    }
}
