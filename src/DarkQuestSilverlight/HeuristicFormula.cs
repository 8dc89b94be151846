/*
 * Heuristic choices start at 1, so a default-initialised value of zero matches no named formula.
 */
namespace DarkQuestSilverlight
{
    public enum HeuristicFormula : int
    {
        Manhattan = 1,
        MaxDXDY = 2,
        DiagonalShortCut = 3,
        Euclidean = 4,
        EuclideanNoSQR = 5,
        Custom1 = 6,
    }
}
