/// <summary>
/// Int-backed packet identifiers; Count is 16, but ChangeCharacter through LoadGameCompleted follow
/// at 17 to 20, so anything sized or bounded by Count leaves them out.
/// </summary>
public enum PacketId : int
{
    None = 0,
    Echo = 1,
    HelloWorld = 2,
    LoginDetails = 3,
    LoginReply = 4,
    Error = 5,
    Chat = 6,
    FindGame = 7,
    StartGame = 8,
    OnPlayerIssuedCommand = 9,
    ConnectedAccepted = 10,
    PlayerLeftGame = 11,
    PlayerEndTurn = 12,
    RollSkull = 13,
    CastSpell = 14,
    StartGameIOS = 15,
    Count = 16,
    ChangeCharacter = 17,
    AliveBeep = 18,
    SelectHero = 19,
    LoadGameCompleted = 20,
}
