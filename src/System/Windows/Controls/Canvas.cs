/*
 * Positions elements on a canvas by reading and writing the Left and Top values stored on each
 * UIElement itself, with no separate per-canvas store.
 */
namespace System.Windows.Controls
{
	public class Canvas : Panel
    {
		/// <summary>
		/// The position lives on the element, so moving it to another panel keeps the value; a null
		/// element throws NullReferenceException here and in the other three accessors.
		/// </summary>
		public static void SetLeft(UIElement element, float value)
        {
	        element.Left = value;
        }

        public static void SetTop(UIElement element, float value)
        {
            element.Top = value;
        }

        public static float GetLeft(UIElement element)
        {
            return element.Left;
        }

        public static float GetTop(UIElement element)
        {
            return element.Top;
        }
    }
}
