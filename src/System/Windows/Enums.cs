using System.Windows.Controls;

namespace System.Windows
{
	/// <summary>
	/// Visible is 0, so an element is shown until it is collapsed.
	/// </summary>
	public enum Visibility
	{
		Visible,
		Collapsed
	}

	/// <summary>
	/// Left is 0: an element whose alignment is never set sits at its parent's left edge.
	/// </summary>
	public enum HorizontalAlignment
	{
		Left,
		Center,
		Right,
		Stretch
	}

	/// <summary>
	/// Top is 0: an element whose alignment is never set sits at its parent's top edge.
	/// </summary>
	public enum VerticalAlignment
	{
		Top,
		Center,
		Bottom,
		Stretch
	}

	public enum TextAlignment
	{
		Left,
		Center,
		Right,
		Justify
	}

	public enum TextWrapping
	{
		NoWrap,
		Wrap
	}

	public enum FlowDirection
	{
		LeftToRight,
		RightToLeft
	}

	/// <summary>
	/// The font descriptions are kept only as values to assign; the renderer picks its font from
	/// TextBlock.FontType, FontStyle and the effect instead.
	/// </summary>
	public struct FontWeight
	{
	}

	public struct FontStyle
	{
	}

	public struct FontStretch
	{
	}

	public delegate void OnBeginTextInput(TextBlock textBlock);

	public delegate void OnEndTextInput(TextBlock textBlock);
}
