/*
 * What follows a finished cutscene: the splash screen, the game or another cutscene, with None at
 * zero.
 */
namespace DarkQuestSilverlight
{
    public enum CutsceneCompletedNextStepId : int
    {
        None = 0,
        GoToSplashScreen = 1,
        GoToGame = 2,
        PlayAnotherCutscene = 3,
    }
}
