/*
 * Command identifiers for game actions, with only None given an explicit value. Every later entry
 * takes the previous value plus one, so inserting a name shifts the numbers of all entries after
 * it.
 */
namespace DarkQuestSilverlight
{
    public enum GameCommandId : int
    {
        None = 0,
        /// <summary>
        /// FindAStarPathBetweenTiles is 1, and the implicit numbering runs on to PlayerLeftGame at
        /// 59.
        /// </summary>
        FindAStarPathBetweenTiles,

        ComputeHeroVisibility,

        ConnectOnline,

        LoadTemplates,
        LoadGame,
        LoadXmlGame,
        EnterDungeons,
        LoadEditor,
        LoadMainMenu,
        ReturnLastCheckpoint,
        TeleporterActivated,
        IncreaseSkill,
        DiceRoll,
        GainPartyExperience,
        LoadAndPlayEditorMap,
        GainPartyGold,
        LoadMatchmaker,
        LoadSplash,
        ComputeMonsterAI,
        CreateRandomMap,
        TransferHeroFromMapToAnother,
        CreateMapObjectFromTemplate,
        PerformActionOnTile,
        LeaveTavernAndStartAdventure,
        ContinueDialogue,
        RollSkull,
        MoveMonsterInMap,
        MoveCharacterInMap,
        PrepareToPlay,
        CompleteCharacterTurn,
        EndofTurn,
        CreateMonsterMovementFromAStarResult,
        InteractWithNpc,
        OnSpellEvent,
        LoadCutscene,
        PlayerTurnCompleted,
        AttackCharacter,
        LearnSkill,
        SellItem,
        PurchaseItem,
        StopInteracting,
        DiscoverTreasure,
        ChangeMap,
        ChangeCharacter,
        ClearTile,
        ManipulateInventoryItem,
        CraftItem,
        TrapActivated,
        KillUnit,
        DestroyMapObject,
        ActivateSkill,
        TavernRest,
        DeactivateSkill,
        CastSpell,
        UseBeltItem,
        DiscardEquipment,
        SkipDialogue,
        UseItem,
        PlayerLeftGame,
        /// <summary>
        /// Count is 60, the number of entries before it including None.
        /// </summary>
        Count,
        /// <summary>
        /// LoadExpansionPackGame comes after Count, at 61, so a loop or array sized by Count leaves
        /// it out.
        /// </summary>
        LoadExpansionPackGame,
    }
}
