/*
 * Screen rectangle stored as float position and size.
 */
namespace System.Windows
{
	public struct ScreenCoordinates {
        public float X;
        public float Y;
        public float Width;
        public float Height;

        /// <summary>
        /// Assigns all four fields; a default-constructed value has every field at zero.
        /// </summary>
        public ScreenCoordinates(float x, float y, float width, float height)
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }
    }
}
