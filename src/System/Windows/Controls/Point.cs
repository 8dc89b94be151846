namespace System.Windows.Controls
{
    
    /// <summary>
    /// Uses float coordinates, not double, to match the engine's float math.
    /// </summary>
    public struct Point
    {
        public float X;
        public float Y;

        // Summary:
        //     Initializes a new instance of the Point structure.
        //
        // Parameters:
        //   x:
        //     The x coordinate of the new point.
        //
        //   y:
        //     The y coordinate of the new point.
        public Point(float x, float y)
        {
            X = x;
            Y = y;
        }

    }
}
