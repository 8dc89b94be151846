/*
 * Presentation transition states 0 to 14 with None at zero and no Count; most names pair a fade
 * with what loads after it.
 */
namespace DarkQuestSilverlight
{
    public enum PresentationStateId : int
    {
        None = 0,
        BeginFadeToLoadMissionBrief = 1,
        LoadMissionBrief = 2,
        FadeoutBlack = 3,
        FadeoutLoadExpansionPackVillage = 4,
        FadeoutLoadIntro = 5,
        FadeoutLoadGameFromAfterVillage = 6,
        FadeoutLoadGame = 7,
        FadeoutLoadXmlGame = 8,
        FadeoutLoadXmlGameMultiplayer = 9,
        FadeOutLoadGameReplay = 10,
        FadeoutLoadMenu = 11,
        FadeOutExit = 12,
        /// <summary>
        /// LoadGameFromMenu and LoadMissionBrief are the only load states without a fade in their
        /// name.
        /// </summary>
        LoadGameFromMenu = 13,
        FadeAndCenter = 14,
    }
}
