/*
 * A Silverlight user control that implements IUpdateVisuals and exposes handlers for key presses
 * and releases, left and right mouse buttons, double clicks, mouse movement, and a visual update
 * taking two elapsed-time values; none of these handlers, nor the constructor, acts on its input.
 */
namespace DarkQuestSilverlight.Controls
{
	public partial class EditorControl : System.Windows.Controls.UserControl, IUpdateVisuals
	{
		public EditorControl()
		{
		}

		public void OnAppKeyDown(UnityEngine.KeyCode key)
		{
		}

		public void OnAppKeyUp(UnityEngine.KeyCode key)
		{
		}

		public void OnLeftButtonDown(System.Windows.Controls.MouseButtonEventArgs e)
		{
		}

		public void OnLeftButtonUp(System.Windows.Controls.MouseButtonEventArgs e)
		{
		}

		public void OnDoubleLeftButtonUp(System.Windows.Controls.MouseButtonEventArgs e)
		{
		}

		public void OnMouseMove(System.Windows.Controls.MouseButtonEventArgs e)
		{
		}

		public void OnRightButtonDown(System.Windows.Controls.MouseButtonEventArgs e)
		{
		}

		public void OnRightButtonUp(System.Windows.Controls.MouseButtonEventArgs e)
		{
		}

		public void UpdateVisuals(float elapsed_time, float elapsed_time_start)
		{
		}
	}
}
