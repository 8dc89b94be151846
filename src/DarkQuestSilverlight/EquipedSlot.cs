/*
 * Equipment and storage slot indices 0 to 16, with None at zero and Count at 17.
 */
namespace DarkQuestSilverlight
{
    public enum EquipedSlot : int
    {
        None = 0,
        Head = 1,
        Neck = 2,
        Torso = 3,
        Legs = 4,
        Feet = 5,
        LeftHand = 6,
        LeftFinger = 7,
        RightHand = 8,
        RightFinger = 9,
        Inventory = 10,
        Belt = 11,
        Storage = 12,
        Blacksmith = 13,
        /// <summary>
        /// Equipment, Determination and Willpower share names with ItemType but have different
        /// values here, 14 to 16 against 0 to 2.
        /// </summary>
        Equipment = 14,
        Determination = 15,
        Willpower = 16,
        Count = 17,
    }
}
