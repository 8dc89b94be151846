/*
 * Map layer indices 0 to 19, with None at zero and Count at 20; the values are contiguous, so they
 * can index per-layer arrays of length Count.
 */
namespace DarkQuestSilverlight
{
    public enum MapLayerId : int
    {
        None = 0,
        FloorAtlas = 1,
        Floor = 2,

        /// <summary>
        /// Overlay layers take values 3 to 5, between Floor and GroundDebris.
        /// </summary>
        MovementOverlayCanvas = 3,
        SpellOverlayCanvas = 4,
        MovementOverlayDots = 5,
        
        GroundDebris = 6,
        Wall = 7,
        SpecialBeforeUnits = 8,
        Loot = 9,
        LootGold = 10,
        Units = 11,
        SpecialAfterUnits = 12,
        Special = 13,
        Fog = 14,
        Shields = 15,
        Weapons = 16,
        Effects = 17,
        Healthbars = 18,
        Edit = 19,

        Count = 20,
    }
}
