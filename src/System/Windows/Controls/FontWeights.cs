/*
 * Groups the standard font weight names as static fields of FontWeight.
 */
namespace System.Windows.Controls
{
	public static class FontWeights {
		/// <summary>
		/// None of these fields is given a value here, and all are public and writable, so any code
		/// can reassign them for every caller.
		/// </summary>
		public static FontWeight Black;
        public static FontWeight Bold;
        public static FontWeight ExtraBlack;
        public static FontWeight ExtraBold;
        public static FontWeight ExtraLight;
        public static FontWeight Light;
        public static FontWeight Medium;
        public static FontWeight Normal;
        public static FontWeight SemiBold;
        public static FontWeight Thin;
	}
}
