namespace System.Windows.Media.Animation
{
	public enum FillBehavior
	{
		HoldEnd,
		Stop
	}
}
