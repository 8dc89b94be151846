/*
 * Describes an image element that shows a BitmapImage and, by default, stretches to fill its space
 * while scaling the picture uniformly.
 */
namespace System.Windows.Controls
{
	public sealed class Image : FrameworkElement {
        public BitmapImage Source { get; set; }
        public Stretch Stretch { get; set; }
        
        public Image()
        {
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.VerticalAlignment = VerticalAlignment.Stretch;
            // Uniform is chosen here; a caller wanting another mode must set Stretch after
            // construction.
            this.Stretch = Stretch.Uniform;
        }
	}
}
