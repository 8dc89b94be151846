namespace DarkQuestSilverlight.Controls
{
    /// <summary>
    /// Map layers that own a canvas or an atlas texture. Each value equals the MapLayerId of the
    /// same layer, since both index the same 20-slot layer arrays.
    /// </summary>
    public enum LayerAtlasId : int
    {
        Floors_Atlas = 1,
        Floors = 2,
        Enviroment = 6,
        Walls = 7,
        SpecialBehind = 8,
        Loot = 9,
        LootGold = 10,
        Units = 11,
        SpecialAfter = 12,
        Special = 13,
        Fog = 14,
        Effects = 17,
        Edit = 19,
    }
}
