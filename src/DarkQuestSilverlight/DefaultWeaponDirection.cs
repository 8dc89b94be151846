/*
 * Weapon facing 0 to 3 in the order right, left, top, bottom, which differs from RoomSideId, so a
 * direct cast between them swaps sides.
 */
namespace DarkQuestSilverlight
{
    public enum DefaultWeaponDirection : int
    {
        Right = 0,
        Left = 1,
        Top = 2,
        Bottom = 3,
    }
}
