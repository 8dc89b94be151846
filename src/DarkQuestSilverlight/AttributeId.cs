/*
 * Character attribute indices 0 to 8, with Count at 9 as the number of attributes.
 */
namespace DarkQuestSilverlight
{
    public enum AttributeId : int
    {
        /// <summary>
        /// Starting at zero with no gaps lets these values index arrays of length Count.
        /// </summary>
        Attack = 0,
        MinimumAttack = 1,
        Defense = 2,
        MinimumDefense = 3,
        Life = 4,
        Movement = 5,
        SaveVsDeath = 6,
        SaveVsTraps = 7,
        Mind = 8,
        Count = 9,
    }
}
