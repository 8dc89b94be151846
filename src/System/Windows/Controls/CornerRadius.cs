namespace System.Windows.Controls
{
    
    /// <summary>
    /// A default CornerRadius has every radius at 0, which means square corners.
    /// </summary>
    public struct CornerRadius
    {
        //
        // Summary:
        //     Gets or sets the bottom-left corner radius of the border.
        //
        // Returns:
        //     The radius of the lower-left corner. The default is 0.
        public float BottomLeft;
        //
        // Summary:
        //     Gets or sets the bottom-right corner radius of the border.
        //
        // Returns:
        //     The radius of the lower-right corner. The default is 0.
        public float BottomRight;
        //
        // Summary:
        //     Gets or sets the top-left corner radius of the border.
        //
        // Returns:
        //     The radius of the upper-left corner. The default is 0.
        public float TopLeft;
        //
        // Summary:
        //     Gets or sets the top-right corner radius of the border.
        //
        // Returns:
        //     The radius of the upper-right corner. The default is 0.
        public float TopRight;

        // Summary:
        //     Initializes a new instance of the CornerRadius structure, using
        //     a specified uniform radius.
        //
        // Parameters:
        //   uniformRadius:
        //     The radius to apply to all corners.
        public CornerRadius(float uniformRadius)
        {
            BottomLeft = uniformRadius;
            BottomRight = uniformRadius;
            TopLeft = uniformRadius;
            TopRight = uniformRadius;
        }
        //
        // Summary:
        //     Initializes a new instance of the CornerRadius structure, using
        //     the specified radii values for each corner.
        //
        // Parameters:
        //   topLeft:
        //     The radius value to apply to the upper-left corner.
        //
        //   topRight:
        //     The radius value to apply to the upper-right corner.
        //
        //   bottomRight:
        //     The radius value to apply to the lower-right corner.
        //
        //   bottomLeft:
        //     The radius value to apply to the lower-left corner.
        public CornerRadius(float topLeft, float topRight, float bottomRight, float bottomLeft)
        {
            BottomLeft = bottomLeft;
            BottomRight = bottomRight;
            TopLeft = topLeft;
            TopRight = topRight;
        }
    }
}
