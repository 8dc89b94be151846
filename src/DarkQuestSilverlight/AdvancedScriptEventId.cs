/*
 * Script event kinds numbered 0 to 33 with None at zero; Count at 34 is one past the last event,
 * SkullRollCompleted.
 */
namespace DarkQuestSilverlight
{
    public enum AdvancedScriptEventId : int
    {
        None = 0,
        Casted = 1,
        OnRollCompleted = 2,
        OnAfterAttacked = 3,
        OnChanged = 4,
        OnBeforeAttacked = 5,
        OnImpact = 6,
        OnAfterMyAttack = 7,
        OnBeforeMyAttack = 8,
        OnKill = 9,
        OnDeath = 10,
        OnMove = 11,
        OnMeet = 12,
        OnCompareSuccess = 13,
        OnCompareFailed = 14,
        OnMoveFailed = 15,
        OnEnterVoid = 16,
        OnConditionsSuccess = 17,
        OnConditionsFail = 18,
        Opened = 19,
        OnHeroEnter = 20,
        OnHeroInteract = 21,
        OnSearch = 22,
        OnStart = 23,
        OnEnd = 24,
        OnTileEnter = 25,
        OnTileLeave = 26,
        OnCreate = 27,
        OnInterfaceInteract = 28,
        OnInteract = 29,
        OnExplored = 30,
        OnTrigger = 31,
        OnEndDialogue = 32,
        SkullRollCompleted = 33,
        /// <summary>
        /// Count is set explicitly, so a new event inserted before it needs Count raised to stay
        /// one past the last entry.
        /// </summary>
        Count = 34,
    }
}
