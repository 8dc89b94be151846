/*
 * Declares a check box type with no members beyond those inherited from FrameworkElement.
 */
namespace System.Windows.Controls
{
	public class CheckBox : FrameworkElement {
	}
}
