/*
 * Panel whose children follow one orientation.
 */
namespace System.Windows.Controls
{
	public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }
}
