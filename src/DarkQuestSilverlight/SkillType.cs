/*
 * Skill kinds: support spell, the zero default, or ability.
 */
namespace DarkQuestSilverlight
{
    public enum SkillType : int
    {
        SupportSpell = 0,
        Ability = 1,
    }
}
