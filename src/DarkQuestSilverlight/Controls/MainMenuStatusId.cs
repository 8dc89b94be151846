namespace DarkQuestSilverlight.Controls
{
    /// <summary>
    /// The main menu's current panel. DefaultButtons is 0, so a fresh menu shows the default
    /// buttons.
    /// </summary>
    public enum MainMenuStatusId : int
    {
        DefaultButtons = 0,
        ContinueStartNewGame = 1,
        ConfirmDeleteSave = 2,
        SelectMultiplayerMode = 3,
        SelectMapType = 4,
        ConnectingToServer = 5,
        ConnectionAccepted = 6,
        ConnectionFailed = 7,
        LogingInToServer = 8,
        LoginAccepted = 9,
        LoginFailed = 10,
        LookingForGame = 11,
        DisconnectAndCloseNetwork = 12,
    }
}
