/*
 * Session mode: single player, the zero default, or multiplayer.
 */
namespace DarkQuestSilverlight
{
    public enum GameSessionModeId : int
    {
        Singleplayer = 0,
        Multiplayer = 1,
    }
}
