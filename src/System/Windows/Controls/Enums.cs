namespace System.Windows.Controls
{
	/// <summary>
	/// Vertical is 0, so a StackPanel stacks its children downwards unless told otherwise.
	/// </summary>
	public enum Orientation
	{
		Vertical,
		Horizontal
	}

	/// <summary>
	/// Fill is 0: an ImageBrush that names no Stretch spreads its whole texture over the element,
	/// as Silverlight's does; Image sets Uniform itself.
	/// </summary>
	public enum Stretch
	{
		Fill,
		None,
		Uniform,
		UniformToFill
	}

	/// <summary>
	/// Normal (0) picks the regular font set by style; the others name a font sheet of their own.
	/// </summary>
	public enum EngineFontType
	{
		Normal,
		TextEffect,
		OrangeFont
	}

	public enum ScrollBarVisibility
	{
		Disabled,
		Auto,
		Hidden,
		Visible
	}

	public enum ClickMode
	{
		Release,
		Press,
		Hover
	}

	public enum GradientSpreadMethod
	{
		Pad,
		Reflect,
		Repeat
	}

	public enum ColorInterpolationMode
	{
		ScRgbLinearInterpolation,
		SRgbLinearInterpolation
	}

	public enum BrushMappingMode
	{
		Absolute,
		RelativeToBoundingBox
	}

	public enum AlignmentX
	{
		Left,
		Center,
		Right
	}

	public enum AlignmentY
	{
		Top,
		Center,
		Bottom
	}

	public enum BitmapCreateOptions
	{
		None,
		DelayCreation,
		IgnoreImageCache,
		BackgroundCreation
	}

	public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

	public delegate void KeyEventHandler(object sender, KeyEventArgs e);

	public delegate void MouseEventHandler(object sender, MouseEventArgs e);

	public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

	public delegate void MouseWheelEventHandler(object sender, MouseWheelEventArgs e);
}
