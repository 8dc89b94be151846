/*
 * Base for brushes that blend colors along a set of gradient stops, with settings for
 * interpolation, mapping and spread beyond the ends.
 */
namespace System.Windows.Controls
{
	public abstract class GradientBrush : Brush {
        public ColorInterpolationMode ColorInterpolationMode { get; set; }
        /// <summary>
        /// No list is created here, so GradientStops stays null until a caller assigns one.
        /// </summary>
        public System.Collections.Generic.List<GradientStop> GradientStops { get; set; }
        public BrushMappingMode MappingMode { get; set; }
        public GradientSpreadMethod SpreadMethod { get; set; }
	}
}
