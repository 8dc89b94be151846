/*
 * Kinds of advanced script step numbered 0 to 28, covering events, targeting, modifiers, damage,
 * spawning and text, with None at zero.
 */
namespace DarkQuestSilverlight
{
    public enum AdvancedScriptId : int
    {
        None = 0,
        Event = 1,
        Projectile = 2,
        FindTarget = 3,
        AttributeModifier = 4,
        Modifier = 5,
        Damage = 6,
        TargetSelfRestriction = 7,
        TargetOthersRestriction = 8,
        Action = 9,
        DropItem = 10,
        Disarm = 11,
        Search = 12,
        Cutscene = 13,
        ActivateTrigger = 14,
        PositionModifier = 15,
        CreateMapObject = 16,
        SetCondition = 17,
        PenaltyModifier = 18,
        Destroy = 19,
        Create = 20,
        Text = 21,
        Experience = 22,
        Gold = 23,
        Check = 24,
        Heal = 25,
        Autogenerate = 26,
        ConditionalSpawn = 27,
        InterfaceInteract = 28,
        /// <summary>
        /// Count is 29, one past InterfaceInteract, and is set by hand rather than following on.
        /// </summary>
        Count = 29,
    }
}
