/*
 * Intervention outcomes numbered 1 to 10 after None, with Custom last and Count at 11.
 */
namespace DarkQuestSilverlight
{
    public enum AzkallorInterventionId : int
    {
        /// <summary>
        /// None is zero, so a default value of this type means no intervention.
        /// </summary>
        None = 0,
        NothingHappens = 1,
        Lose1Health = 2,
        Lose2Health = 3,
        Gain1HealthPoint = 4,
        LoseGold = 5,
        LoseTurn = 6,
        GainExtraAction = 7,
        LoseTurnActions = 8,
        RiseDead = 9,
        Custom = 10,
        Count = 11,
    }
}
