/*
 * A brush of one Color; the parameterless constructor leaves Color at its default.
 */
namespace System.Windows.Controls
{
    public sealed class SolidColorBrush : Brush
    {
        public Color Color;

        public SolidColorBrush() { }

        public SolidColorBrush(Color color)
        {
            this.Color = color;
        }
    }
}
