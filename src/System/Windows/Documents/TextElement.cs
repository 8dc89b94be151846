/*
 * Base for text content elements: font settings, foreground brush, a name, and pointers to the
 * start and end of the element and of its content.
 */
using System.Windows.Controls;

namespace System.Windows.Documents
{
	public abstract class TextElement
    {
		/// <summary>
		/// Content pointers bound the inner text; element pointers bound the whole element.
		/// </summary>
		public TextPointer ContentEnd { get; set; }
		public TextPointer ContentStart { get; set; }
		public TextPointer ElementEnd { get; set; }
		public TextPointer ElementStart { get; set; }
		/// <summary>
		/// The font family is kept as a plain string name here, not as a FontFamily object.
		/// </summary>
		public string FontFamily { get; set; }
		public float FontSize { get; set; }
		public FontStretch FontStretch { get; set; }
		public FontStyle FontStyle { get; set; }
		public FontWeight FontWeight { get; set; }
		public Brush Foreground { get; set; }
		public string Name { get; set; }
	}
}
