/*
 * Describes a scrolling container around a single content object, exposing the scroll extent,
 * viewport size, offsets and scroll bar visibility.
 */
namespace System.Windows.Controls
{
	public sealed class ScrollViewer : ContentControl {
        /// <summary>
        /// Computed visibilities, sizes and offsets have internal setters, so only this assembly
        /// updates them and callers can only read them.
        /// </summary>
        public Visibility ComputedHorizontalScrollBarVisibility { get; internal set; }
        public Visibility ComputedVerticalScrollBarVisibility { get; internal set; }
        public double ExtentHeight { get; internal set; }
        public double ExtentWidth { get; internal set; }
        public double HorizontalOffset { get; internal set; }
        /// <summary>
        /// The requested visibility settings are public, unlike the computed values above, which
        /// are reported back separately.
        /// </summary>
        public System.Windows.Controls.ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        public double ScrollableHeight { get; internal set; }
        public double ScrollableWidth { get; internal set; }
        public double VerticalOffset { get; internal set; }
        public System.Windows.Controls.ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
        public double ViewportHeight { get; internal set; }
        public double ViewportWidth { get; internal set; }
        
        /// <summary>
        /// Offsets are passed in the same units as HorizontalOffset and VerticalOffset.
        /// </summary>
        public void ScrollToHorizontalOffset(double offset) { }
        public void ScrollToVerticalOffset(double offset) { }
    }
}
