/// <summary>
/// Byte-backed item storage places, inventory, belt and craft box, numbered 0 to 2.
/// </summary>
public enum ItemStorageId : byte
{
    Inventory = 0,
    Belt = 1,
    CraftBox = 2,
}
