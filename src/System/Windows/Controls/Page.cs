/*
 * Page adds nothing to UserControl; it serves as a distinct type for top-level content.
 */
namespace System.Windows.Controls
{
	public class Page : UserControl { }
}
