/*
 * Option keys for game settings: audio toggles, camera and path display, visited-link flags,
 * welcome splash, game mode and enemy status display.
 */
namespace DarkQuestSilverlight
{
    /// <summary>
    /// Byte-backed option keys 0 to 12, with no Count entry.
    /// </summary>
    public enum GameSettingsOptionId : byte
    {
        MusicEnabled = 0,
        SoundFxEnabled = 1,
        AutofollowEnabled = 2,
        VisitedTwitter = 3,
        VisitedFacebook = 4,
        VisitedSyrivio = 5,
        AutoCamera = 6,
        ShowPathBeforeMoving = 7,
        ShowPathRadius = 8,
        ShowWelcomeSplash = 9,
        ReignOfChaos = 10,
        ShowEnemyStatus = 11,
        PlayConfirmationSpeech = 12,
    }
}
