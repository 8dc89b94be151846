using System;


namespace CyroRix
{
    /// <summary>
    /// Math helpers for the animators and renderers. Angles are in degrees unless named radians.
    /// </summary>
    public static class Helper
    {
        public static float ToRadians(float degrees)
        {
            return degrees * (float)(Math.PI / 180.0);
        }

        public static float ToDegrees(float radians)
        {
            return radians * (float)(180.0 / Math.PI);
        }

        /// <summary>
        /// Lerps between x and y using weight (0-1.0f)
        /// </summary>
        public static float Lerp(float x, float y, float weight)
        {
            return x + weight * (y - x);
        }

        /// <summary>
        /// Clamp a value to the range.
        /// </summary>
        public static void Clamp(ref float value, float min, float max)
        {
            if (value < min)
                value = min;
            if (value > max)
                value = max;
        }
    }
}
