/*
 * Defines brushes that tile content: alignment, integer tile offsets and stretch, plus an image
 * brush that uses a BitmapImage as its tile.
 */
using System.Windows;

namespace System.Windows.Controls
{
	public abstract class TileBrush : Brush {
        public AlignmentX AlignmentX { get; set; }
        public AlignmentY AlignmentY { get; set; }
        /// <summary>
        /// Offsets are public integer fields, while the other settings are properties.
        /// </summary>
        public int TileOffsetX;
        public int TileOffsetY;
        public Stretch Stretch { get; set; }
	}

	public sealed class ImageBrush : TileBrush
    {
        public BitmapImage ImageSource { get; set; }
	}
}
