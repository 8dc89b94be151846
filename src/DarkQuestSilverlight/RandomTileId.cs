/*
 * Random map tile kinds 0 to 7 that match the first eight RandomFamilyTileId entries by name and
 * value.
 */
namespace DarkQuestSilverlight
{
    public enum RandomTileId : int
    {
        Void = 0,
        Wall = 1,
        Floor = 2,
        Door = 3,
        StairsEntrance = 4,
        StairsExit = 5,
        Monster = 6,
        StartLocation = 7,
    }
}
