/*
 * Gradient brush whose blend runs between a start point and an end point.
 */
using System.Windows;

namespace System.Windows.Controls
{
	public sealed class LinearGradientBrush : GradientBrush
    {
        public Point EndPoint { get; set; }
        public Point StartPoint { get; set; }
	}
}
