/*
 * Game event kinds; Azkalor is the only entry and the zero default.
 */
namespace DarkQuestSilverlight
{
    public enum GameEventId : int
    {
        Azkalor = 0,
    }
}
