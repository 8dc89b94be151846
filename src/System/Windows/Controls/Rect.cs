/*
 * Plain rectangle value whose edges, position and size are independent settable doubles.
 */
using System.Windows;

namespace System.Windows.Controls
{
	public struct Rect
    {
        /// <summary>
        /// No property derives from another: setting Left or Width leaves X and Right unchanged, so
        /// callers must keep them consistent themselves.
        /// </summary>
        public double Bottom { get; set; }

        /// <summary>
        /// Until assigned, Empty is default(Rect), with every value zero, and since it is settable,
        /// assigning it changes it for all callers.
        /// </summary>
        public static Rect Empty { get; set; }

        public double Height { get; set; }

        public double Left { get; set; }

        public double Right { get; set; }

        public double Top { get; set; }

        public double Width { get; set; }

        public double X { get; set; }

        public double Y { get; set; }
    }
}
