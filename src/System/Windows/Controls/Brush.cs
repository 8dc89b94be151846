/*
 * Empty abstract base that lets gradient and tile brushes be stored in the same Brush-typed
 * properties.
 */
namespace System.Windows.Controls
{
	public abstract class Brush {
	}
}
