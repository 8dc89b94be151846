/*
 * In-game state identifiers with None explicitly zero and all later entries numbered implicitly in
 * declaration order, so reordering or inserting entries changes their values.
 */
namespace DarkQuestSilverlight
{
    public enum InGameStateId : int
    {
        None = 0,

        /// <summary>
        /// PlayersPlaying is 1, and each following name is one more than the one before it; the
        /// blank lines do not affect numbering.
        /// </summary>
        PlayersPlaying,
        BeginMonstersTurn,
        CalculateNextMonsterAI,
        MoveAIHero,
        MoveMonster,

        ScrollToPointofIntrest,

        MoveHero,
        MoveHeroAsGroup,
        MoveHeroAsGroupAnimation,
        MoveHeroBacktrackBegin,
        MoveHeroBacktrack,
        MoveObjectAnimationBacktrack,
        MoveObjectAnimation,

        GameEvent,

        FadingIn,
        Dialogue,

        AzkallorInterventionFadeIn,
        AzkallorIntervention,
        AzkallorInterventionRollSkull,
        AzkallorInterventionRollSkullProccessingResults,

        TimeIsUp,
        RestartArea, 


        ShowNewArea,
        ShowNewAreaCompleted,

        BattleAttack,
        BeginSpellSession,
        EndSpellSession,
        Roll,
        BeginMinions,
        EndMinions,
        Projectiles,
        UseWeapon,
        BattleDefend,
        BattleResult,
        BattleShowHurt,

        ChangeCharacterTurn,
        RotateHourglassAndBeginNewTurn,

        BeginDeathGameOver,
        DeathGameOver,

        

        LoadCheckpoint,
        CompletedSuccesfully,
        RollSkullEvent,
        RollSkullEventCompleted,

        VictoryScreen,

        BeginCompanions,

        FinalBossDefeated,
        /// <summary>
        /// Nothing is the last entry, at 47, and there is no Count; Nothing is a different value
        /// from None, which is zero.
        /// </summary>
        Nothing,
    }
}
