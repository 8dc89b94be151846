/*
 * Cutscene phases in order of value after None: appearing, playing, fading out.
 */
namespace DarkQuestSilverlight
{
    public enum CutscenePhaseId : int
    {
        None = 0,
        Appearing = 1,
        Playing = 2,
        Fadingout = 3,
    }
}
