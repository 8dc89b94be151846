/*
 * Broad tile families for random dungeon layouts, numbered 0 to 22: terrain, entry and exit
 * points, monsters, props and traps.
 */
namespace AdventureEditor.RandomDungeonGenerators
{
    public enum RandomFamilyTileId : int
    {
        /// <summary>
        /// Void is zero, so unset entries in a default-filled array of this type read as Void.
        /// </summary>
        Void = 0,
        Wall = 1,
        Floor = 2,
        Door = 3,
        StairsEntrance = 4,
        StairsExit = 5,
        Monster = 6,
        StartLocation = 7,
        ExpansionPoint = 8,
        Debris = 9,
        Torch = 10,
        LuckyStar = 11,
        Chest = 12,
        Chair = 13,
        Barrel = 14,
        TortureChamber = 15,
        BigTable = 16,
        SmallTable = 17,
        SkeletonCorpse = 18,
        WoodenChair = 19,
        Bookshelf = 20,
        SpearTrap = 21,
        SecretDoor = 22,
    }
}
