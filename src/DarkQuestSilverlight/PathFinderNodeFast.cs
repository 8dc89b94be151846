/*
 * Compact node with Int32 scores, UInt16 parent coordinates limited to 0 to 65535, and a byte
 * status.
 */
using System;

namespace DarkQuestSilverlight
{
    public struct PathFinderNodeFast
    {
        public Int32 F;
        public Int32 G;

        public UInt16 PX;
        public UInt16 PY;

        public Byte Status;
    }
}
