/*
 * Base for layout containers: holds an optional background brush and an ordered list of child
 * elements, and stretches on both axes by default.
 */
using System.Collections.Generic;

namespace System.Windows.Controls
{
	public class Panel : FrameworkElement {
        public Brush Background { get; set; }
        /// <summary>
        /// Every panel gets its own list; child order is list order, and nothing here stops the
        /// same element from being added twice.
        /// </summary>
        public List<UIElement> Children = new List<UIElement>();
        
        public Panel()
        {
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.VerticalAlignment = VerticalAlignment.Stretch;
        }
    }
}
