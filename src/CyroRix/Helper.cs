using System;


namespace CyroRix
{
    /// <summary>
    /// Math helpers for the animators and renderers; Lerp and Clamp are AppHelpers'.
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

        public static float Lerp(float x, float y, float weight)
        {
            return DarkQuestSilverlight.AppHelpers.Lerp(x, y, weight);
        }

        public static void Clamp(ref float value, float min, float max)
        {
            DarkQuestSilverlight.AppHelpers.Clamp(ref value, min, max);
        }
    }
}
