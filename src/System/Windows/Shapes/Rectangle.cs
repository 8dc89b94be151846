/*
 * A shape with a stroke brush and separate X and Y corner radii.
 */
using System.Windows.Controls;

namespace System.Windows.Shapes
{
    public class Rectangle : Shape
    {
        public Brush Stroke;
        
        public float RadiusX { get; set; }
        public float RadiusY { get; set; }

    }
}
