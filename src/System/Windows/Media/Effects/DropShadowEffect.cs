using System.Windows.Controls;

namespace System.Windows.Media.Effects
{
    /// <summary>
    /// Only whether it is present matters to text layout; these values are stored for other uses.
    /// </summary>
    public sealed class DropShadowEffect : Effect
    {
        // Summary:
        //     Gets or sets the blur radius of the shadow.
        public double BlurRadius { get; set; }
        //
        // Summary:
        //     Gets or sets the color of the drop shadow.
        public Color Color { get; set; }
        //
        // Summary:
        //     Gets or sets the direction in which the drop shadow is cast, in degrees.
        public double Direction { get; set; }
        //
        // Summary:
        //     Gets or sets how transparent or opaque the shadow appears to be.
        public double Opacity { get; set; }
        //
        // Summary:
        //     Gets or sets the distance between the selected UI element and the shadow it
        //     casts.
        public double ShadowDepth { get; set; }
    }
}
