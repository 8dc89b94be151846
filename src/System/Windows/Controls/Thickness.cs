namespace System.Windows.Controls
{
    /// <summary>
    /// Stored in float. Field order differs from the constructor argument order, so use named or
    /// positional constructors carefully.
    /// </summary>
    public struct Thickness
    {
        public float Bottom;
        public float Left;
        public float Right;
        public float Top;

        // Summary:
        //     Initializes a new instance of the Thickness structure and
        //     specifies the thickness for all sides.
        //
        // Parameters:
        //   uniformLength:
        //     The thickness of each side of the rectangle.
        public Thickness(float uniformLength)
        {
            Bottom = uniformLength;
            Left = uniformLength;
            Right = uniformLength;
            Top = uniformLength; 
        }
        //
        // Summary:
        //     Initializes a new instance of the Thickness structure and
        //     specifies the thickness independently for the lower, upper, right, and left
        //     sides.
        //
        // Parameters:
        //   left:
        //     The thickness for the left side of the rectangle.
        //
        //   top:
        //     The thickness for the upper side of the rectangle.
        //
        //   right:
        //     The thickness for the right side of the rectangle.
        //
        //   bottom:
        //     The thickness for the lower side of the rectangle.
        public Thickness(float left, float top, float right, float bottom)
        {
            Bottom = bottom;
            Left = left;
            Right =right;
            Top = top;
        }


        /// <summary>
        /// Scales all four sides on a copy, because the struct is passed by value; new Thickness(2)
        /// * 1.5f gives 3 on every side.
        /// </summary>
        public static Thickness operator *(Thickness thickness, float factor)
        {
            thickness.Bottom *= factor;
            thickness.Left *= factor;
            thickness.Right *= factor;
            thickness.Top *= factor;
            return thickness;
        }

    }
}
