/*
 * Stands for a position in text, with a logical direction, an insertion-position flag and lookups
 * for nearby positions and character bounds.
 */
using System.Windows.Documents;

namespace System.Windows.Controls
{
	public class TextPointer
    {
        public bool IsAtInsertionPosition { get; set; }

		/// <summary>
		/// The offset counts from this position in the given direction.
		/// </summary>
		public TextPointer GetPositionAtOffset(int offset, LogicalDirection direction)
        {
	        return null;
        }

		public LogicalDirection LogicalDirection { get; set; }

		/// <summary>
		/// Builds a new Rect with every value left at zero.
		/// </summary>
		public Rect GetCharacterRect(LogicalDirection direction)
        {
	        return new Rect();
        }
    }
}
