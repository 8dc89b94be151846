/*
 * Models block-level text content: a Block adds text alignment to TextElement, and a Paragraph
 * holds an ordered list of inline elements.
 */
using System.Collections.Generic;
using System.Windows.Documents;

namespace System.Windows.Controls
{
	public abstract class Block : TextElement {
        public TextAlignment TextAlignment { get; set; }
	}

	public sealed class Paragraph : Block {
        /// <summary>
        /// Each Paragraph creates its own empty list, so Inlines is non-null until a caller
        /// replaces the public field.
        /// </summary>
        public List<Inline> Inlines = new List<Inline>();
	}
}
