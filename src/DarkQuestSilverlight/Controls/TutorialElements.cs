namespace DarkQuestSilverlight.Controls
{
    /// <summary>
    /// Child indexes of GameControl's ArrowHelper grid, in the order the view declares them.
    /// </summary>
    public enum TutorialElements : int
    {
        ArrowTileSelection = 0,
        ArrowScroll = 1,
        ScrollTutorialContainer = 2,
        TutorialBoxContainer = 3,
    }
}
