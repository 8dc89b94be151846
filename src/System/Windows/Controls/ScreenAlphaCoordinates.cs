/*
 * Stores start and end alpha values with start and end coordinates for a top band and a bottom
 * band of the screen.
 */
namespace System.Windows.Controls
{
	public class ScreenAlphaCoordinates {
		public float TopStartAlphaValue;
		public float TopEndAlphaValue;
		public float TopStartCoordinate;
		public float TopEndCoordinate;
		public float BottomStartAlphaValue;
		public float BottomEndAlphaValue;
		public float BottomStartCoordinate;
		public float BottomEndCoordinate;
	}
}
