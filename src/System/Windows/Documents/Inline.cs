/*
 * Base for inline text content, carrying an optional decorations list.
 */
using System.Collections.Generic;

namespace System.Windows.Documents
{
    public abstract class Inline : TextElement
    {

        public List<object> TextDecorations { get; set; }
    }
}
