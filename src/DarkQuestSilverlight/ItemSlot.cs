/*
 * Item slot kinds 0 to 9 with None at zero; values from 6 on differ from EquipedSlot, which has
 * OneHand and TwoHand here in place of left and right hands.
 */
namespace DarkQuestSilverlight
{
    public enum ItemSlot : int
    {
        None = 0,
        Head = 1,
        Neck = 2,
        Torso = 3,
        Legs = 4,
        Feet = 5,
        OneHand = 6,
        TwoHand = 7,
        Finger = 8,
        Unknown = 9,
        Count = 10,
    }
}
