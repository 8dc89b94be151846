namespace DarkQuestSilverlight
{
    /// <summary>
    /// What a unit does with a tile it is sent to. None is 0: the tile offers nothing.
    /// </summary>
    public enum TileInteractionId : int
    {
        None = 0,
        DoNothing = 1,
        ChangeCharacter = 2,
        Attack = 3,
        CastSpell = 4,
        Pickup = 5,
        ActivatePickup = 6,
        Search = 7,
        OpenDoor = 8,
        OpenChest = 9,
        ActivateTeleporter = 10,
        BreakTreasure = 11,
        Interact = 12,
        InteractWithInventory = 13,
        InteractWithNpc = 14,
        EnterStairs = 15,
        ReturnVillage = 16,
        DisarmTrap = 17,
        Jumb = 18,
    }
}
