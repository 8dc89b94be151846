/*
 * Network connection states 0 to 4, with NotConnected as the zero default.
 */
namespace DarkQuestSilverlight
{
    public enum NetworkStatusId : int
    {
        NotConnected = 0,
        Connecting = 1,
        ConnectionFailed = 2,
        Reconnecting = 3,
        Connected = 4,
    }
}
