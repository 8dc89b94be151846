/// <summary>
/// Int-backed chat scope: area-wide, to one person, or to a guild.
/// </summary>
public enum ChatMessageId : int
{
    Area = 0,
    SpecificPerson = 1,
    Guild = 2,
}
