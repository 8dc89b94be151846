/*
 * Declares an image source that carries a source URI and creation options on top of the pixel size
 * from BitmapSource.
 */
namespace System.Windows.Controls
{
	public sealed class BitmapImage : BitmapSource {
        public BitmapCreateOptions CreateOptions { get; set; }
        public Uri UriSource { get; set; }
	}
}
