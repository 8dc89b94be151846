/*
 * Holds one static presentation state shared across the program, starting at None.
 */
namespace DarkQuestSilverlight
{
    public static class PresentationData
    {
        public static PresentationStateId State = PresentationStateId.None;
    }
}
