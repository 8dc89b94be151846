/*
 * Audio channel indices 0 to 2; Count gives the number of channels.
 */
namespace DarkQuestSilverlight
{
    public enum AudioStreamId : int
    {
        PrimaryMusic = 0,
        SecondaryAmbient = 1,
        SoundEffects = 2,
        Count = 3,
    }
}
