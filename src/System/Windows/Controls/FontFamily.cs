/*
 * Names a font family through its Source string.
 */
namespace System.Windows.Controls
{
	public class FontFamily
    {
        public string Source { get; set; }
    }
}
