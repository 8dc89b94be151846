/*
 * A path node holding F, G and H scores, its X and Y position, and its parent's PX and PY.
 */
namespace DarkQuestSilverlight
{
    public struct PathFinderNode
    {
        public int F;
        public int G;
        public int H;  // f = gone + heuristic
        public int X;
        public int Y;
        public int PX; // Parent
        public int PY;
    }
}
