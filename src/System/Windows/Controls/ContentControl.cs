/*
 * Adds an untyped Content object to Control, so any value, element or text can be assigned.
 */
namespace System.Windows.Controls
{
	public class ContentControl : Control {
        public object Content { get; set; }
	}
}
