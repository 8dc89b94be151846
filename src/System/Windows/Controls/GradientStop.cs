/*
 * Pairs a color with its offset along a gradient.
 */
namespace System.Windows.Controls
{
	public sealed class GradientStop {
		public Color Color { get; set; }
		public double Offset { get; set; }
	}
}
