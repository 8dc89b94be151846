/*
 * Concrete tile choices numbered 0 to 27: floors, ten numbered debris variants, individual monster
 * types, and a few door and floor variants.
 */
namespace AdventureEditor.RandomDungeonGenerators
{
    public enum RandomSpecificTileId : int
    {
        /// <summary>
        /// None is zero, so default-initialised values of this type read as None.
        /// </summary>
        None = 0,
        DungeonFloor = 1,
        DoorFloor = 2,
        /// <summary>
        /// Debris1 to Debris10 run contiguously from 3 to 12.
        /// </summary>
        Debris1 = 3,
        Debris2 = 4,
        Debris3 = 5,
        Debris4 = 6,
        Debris5 = 7,
        Debris6 = 8,
        Debris7 = 9,
        Debris8 = 10,
        Debris9 = 11,
        Debris10 = 12,
        Orc = 13,
        OrcElite = 14,
        OrcMage = 15,
        Goblin = 16,
        GoblinElite = 17,
        OrcWarlord = 18,
        SkeletonBoss = 19,
        Warlock = 20,
        Mummy = 21,
        Zombie = 22,
        Skeleton = 23,
        Licha = 24,
        AzkallorHimself = 25,
        DoorJammed = 26,
        FloorPush1 = 27,
    }
}
