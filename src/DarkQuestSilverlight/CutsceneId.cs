/*
 * Cutscene identifiers 0 to 14 with None at zero and no Count entry, covering intro, tutorial,
 * death, score, rest and completion scenes.
 */
namespace DarkQuestSilverlight
{
    public enum CutsceneId : int
    {
        None = 0,
        GameIntro = 1,
        HeroIntro = 2,
        ChooseWhoToBe = 3,
        AzkallorDead = 4,
        ScoreScreen = 5,
        DeathScreen = 6,
        TavernRest = 7,
        StartTutorial = 8,
        AfterTutorial = 9,
        GameCompleted = 10,
        MissionBriefing = 11,
        AfterLongDayInDungeons = 12,
        Village = 13,
        FreeVersionCompleted = 14,
    }
}
