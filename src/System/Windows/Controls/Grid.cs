/*
 * Sets up a panel that stretches to fill its container on both axes.
 */
namespace System.Windows.Controls
{
    public class Grid : Panel
    {
        /// <summary>
        /// Panel's constructor runs first, so these assignments repeat what the base class has
        /// already set.
        /// </summary>
        public Grid()
        {
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.VerticalAlignment = VerticalAlignment.Stretch;
        }
    }
}
