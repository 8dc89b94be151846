/*
 * Character allegiance and kind, numbered 0 to 5, with Monster as the zero default.
 */
namespace DarkQuestSilverlight
{
    public enum CharacterTypeId : int
    {
        Monster = 0,
        Hero = 1,
        FriendlyHero = 2,
        Neutral = 3,
        Normal = 4,
        Goblin = 5,
    }
}
