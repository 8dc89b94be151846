/*
 * Main menu button identifiers 0 to 8; Campgain, the first button, is also the zero default.
 */
namespace DarkQuestSilverlight
{
    public enum MainMenuButtonId : int
    {
        Campgain = 0,
        LocalMultiplayer = 1,
        Online = 2,
        Leaderboards = 3,
        Options = 4,
        Credits = 5,
        LoginService = 6,
        CancelLoginService = 7,
        ExitGame = 8,
    }
}
