/*
 * In-game interface screens, NPC interaction or character sheet, with None at zero.
 */
namespace DarkQuestSilverlight
{
    public enum GameInterfaceId : int
    {
        None = 0,
        NpcInteraction = 1,
        CharacterSheet = 2,
    }
}
