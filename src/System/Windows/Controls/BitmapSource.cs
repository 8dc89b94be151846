/*
 * Holds the pixel width and height of a bitmap as plain settable floats, shared by every bitmap
 * type deriving from it.
 */
namespace System.Windows.Controls
{
	public abstract class BitmapSource {
        public float PixelHeight { get; set; }
        public float PixelWidth { get; set; }
	}
}
