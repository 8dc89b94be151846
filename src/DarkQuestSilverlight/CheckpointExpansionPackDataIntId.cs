namespace DarkQuestSilverlight
{
    /// <summary>
    /// Matches CheckpointDataIntId for 0 to 2 and adds Gold 3, so Count is 4.
    /// </summary>
    public enum CheckpointExpansionPackDataIntId : ushort
    {
        LuckyStarReward = 0,
        AzkallorInterventions,
        LevelScore,
        Gold,
        Count,
        // The names SaveLiveDataToVariables stores under; the loader reads them back as above.
        ChallengesCompleted = AzkallorInterventions,
        LuckyStarsFound = LuckyStarReward,
        Score = LevelScore,
        PartyGold = Gold,
    }

}
