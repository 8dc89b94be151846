// Stand-in for the PlayStation Mobile SDK (Sce.PlayStation.Core.Input): a touch screen whose
// hardware side is Touch.Queue, called by whoever drives the game (tests, scripted runs).
using System.Collections.Generic;

namespace Sce.PlayStation.Core.Input
{
    /// <summary>
    /// Up comes first so that default(TouchData), the game's "no touch yet", counts as a lifted
    /// finger and the first press registers.
    /// </summary>
    public enum TouchStatus { Up, Down }

    public struct TouchData
    {
        /// <summary>From -0.5 (left) to 0.5 (right).</summary>
        public float X;
        /// <summary>From -0.5 (top) to 0.5 (bottom).</summary>
        public float Y;
        public TouchStatus Status;
    }

    public static class Touch
    {
        static List<TouchData> queued = new List<TouchData>();

        /// <summary>
        /// Queues touches for the next GetData call (several calls add up to one frame).
        /// </summary>
        public static void Queue(params TouchData[] touches)
        {
            lock (queued)
            {
                queued.AddRange(touches);
            }
        }

        /// <summary>
        /// Returns the touches queued since the last call and clears the queue; none gives an
        /// empty list.
        /// </summary>
        public static List<TouchData> GetData(int deviceIndex)
        {
            lock (queued)
            {
                List<TouchData> result = new List<TouchData>(queued);
                queued.Clear();
                return result;
            }
        }
    }
}
