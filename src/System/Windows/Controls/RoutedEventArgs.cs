/*
 * Defines the event data passed to input handlers: a common base with the originating object, then
 * keyboard, mouse button and wheel variants.
 */
using System;

namespace System.Windows.Controls
{
	public class RoutedEventArgs : EventArgs
    {
        public RoutedEventArgs()
        {
        }

        /// <summary>
        /// The setter is internal, so only code inside this assembly can record where an event
        /// began.
        /// </summary>
        public object OriginalSource { get; internal set; }
	}

	public sealed class KeyEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
        /// <summary>
        /// Key uses the Unity key code type, while PlatformKeyCode keeps a separate raw integer
        /// code.
        /// </summary>
        public UnityEngine.KeyCode Key { get; set; }
        public int PlatformKeyCode { get; set; }
	}

	public class MouseEventArgs : RoutedEventArgs {
        /// <summary>
        /// X and Y are public fields that the event's creator fills before handlers read them.
        /// </summary>
        public float X;
        public float Y;

        /// <summary>
        /// Builds the point from the stored X and Y.
        /// </summary>
        public Point GetPosition(UIElement relativeTo)
        {
	        return new Point(X, Y);
        }
    }

    public sealed class MouseButtonEventArgs : MouseEventArgs
    {
        /// <summary>
        /// Handled exists only on the button, wheel and key arguments; plain MouseEventArgs has no
        /// such flag.
        /// </summary>
        public bool Handled { get; set; }
    }

    public sealed class MouseWheelEventArgs : MouseEventArgs
    {
        /// <summary>
        /// Integer wheel movement; sign and scale come from whoever raises the event.
        /// </summary>
        public int Delta { get; set; }
        public bool Handled { get; set; }
    }
}
