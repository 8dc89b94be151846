/*
 * Describes a rich text box as an ordered list of text blocks, plus a shared underline decoration
 * list.
 */
using System.Collections.Generic;

namespace System.Windows.Controls
{
	public class RichTextBox : FrameworkElement {
        public List<Block> Blocks = new List<Block>();
	}

	public class TextDecorations {
		/// <summary>
		/// One static list is shared by every caller, so anything added is seen through every
		/// reference to Underline.
		/// </summary>
		public static List<object> Underline = new List<object>();
	}
}
