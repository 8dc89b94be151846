/*
 * Holds the appearance of a single-child bordered box: its brushes, border thickness, corner
 * radius, padding and child. The constructor makes it stretch in both directions by default.
 */
namespace System.Windows.Controls
{
    public class Border : FrameworkElement
    {
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public UIElement Child { get; set; }
        public CornerRadius CornerRadius { get; set; }
        public Thickness Padding { get; set; }

        public Border()
        {
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.VerticalAlignment = VerticalAlignment.Stretch;
        }
    }
}
