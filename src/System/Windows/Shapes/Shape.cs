using System.Windows.Controls;

namespace System.Windows.Shapes
{
    /// <summary>
    /// Base for shapes; stretches in both directions by default, so an unsized shape fills its
    /// layout slot.
    /// </summary>
    public class Shape : FrameworkElement
    {
        // Summary:
        //     Gets or sets a Brush that specifies how the shape's interior is painted.
        //
        // Returns:
        //     A Brush that describes how the interior is painted.
        public Brush Fill { get; set; }
        //
        // Summary:
        //     Gets or sets a value indicating how the outline uses the allocated layout
        //     space.
        //
        // Returns:
        //     A Stretch value that describes how the outline of the
        //     element extends into its allocated layout space.
        public Stretch Stretch { get; set; }

        public Shape()
        {
            this.VerticalAlignment = VerticalAlignment.Stretch;
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
        }
    }
}
