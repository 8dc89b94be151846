/*
 * Byte-backed result codes 0 to 15. The first ten match NetFunctionResultId name for name and
 * value for value, and this type adds pathfinding, restriction, gold, belt and slot outcomes.
 */
namespace DarkQuestSilverlight
{
    public enum FunctionResultId : byte
    {
        Unknown = 0,
        Succesfull = 1,
        AccountDoesNotExist = 2,
        AccountSuspended = 3,
        AlreadyExists = 4,
        SavingNotRequired = 5,
        SectorsAlreadyCreated = 6,
        Exception = 7,
        AlreadyLoggedIn = 8,
        InventoryIsFull = 9,
        PathfinderSearchLimitReached = 10,
        PathBetweenPointsIsNotWalkable = 11,
        IsRestricted = 12,
        NotEnoughGold = 13,
        NotEnoughSpaceInBelt = 14,
        YouCantEquipInThisSlot = 15,
        Count = 16,
    }
}
