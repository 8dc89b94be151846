/*
 * Top-level application states 0 to 5, with None at zero and Count at 6.
 */
namespace DarkQuestSilverlight
{
    public enum AppState : int
    {
        None = 0,
        Splash = 1,
        MainMenu = 2,
        Game = 3,
        Editor = 4,
        Cutscene = 5,
        Count = 6,
    }
}
