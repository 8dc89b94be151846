/*
 * Int-backed list of map object kinds numbered 0 to 25, with no gaps and no Count entry.
 */
namespace AdventureEditor.RandomDungeonGenerators
{
    public enum MapObjectType : int
    {
        Floor = 0,
        FallingFloor = 1,
        Door = 2,
        Wall = 3,
        Stairs = 4,
        StairsVillage = 5,
        Decoration = 6,
        Trap = 7,
        Chest = 8,
        Character = 9,
        HiddenTreasure = 10,
        Teleporter = 11,
        BreakableTreasure = 12,
        Sign = 13,
        Pickup = 14,
        Special = 15,
        ActivatePickup = 16,
        PointofIntrestWalk = 17,
        PointofIntrestInteract = 18,
        ChangeArea = 19,
        Searchable = 20,
        Trigger = 21,
        ItemTrigger = 22,
        Spell = 23,
        /// <summary>
        /// Unknown sits at 24 rather than 0, so a default-initialised value of this type reads as
        /// Floor.
        /// </summary>
        Unknown = 24,
        Enviroment = 25,
    }
}
