/*
 * Provides a small Silverlight-style element hierarchy built on the PlayStation Mobile SDK types.
 * UIElement holds the drawing state every element shares: screen coordinates, scale, opacity,
 * restriction sizes, highlight, flip and cull flags, and a Parent link. It also exposes input
 * events through public Raise helpers, so outside code decides when a handler fires.
 * FrameworkElement adds layout properties, stores ActualWidth and ActualHeight in
 * ScreenCoordinates, and finds named elements by walking Panel, UserControl and Border containers.
 * Control adds styling properties, and UserControl wraps a single Content element.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.UI;
using System.Windows.Controls;
using System.Windows;

namespace System.Windows.Controls
{
	public abstract class UIElement
	{
		public bool IsHitTestVisible { get; set; }
		
		public float Opacity { get; set; }

		public ScreenCoordinates ScreenCoordinates;
		public float Scale = 1.0f;
		public string Name { get; set; }
		public UIElement Parent;
		
		public System.Windows.Visibility Visibility { get; set; }
		
		public float RestrictedWidth;
		
		public float RestrictedHeight;
		
		public bool IsHighlighted;
		
		public Color HighlightedColor;
		
		public bool IsDisabled;
		
		public bool Culled;
		
		public ScreenAlphaCoordinates AlphaCoordinates;

		public System.Windows.Media.Effects.Effect Effect { get; set; }

        public float Left { get; set; }
        public float Top { get; set; }

        public bool FlipX;

        public bool FlipY;

        public bool DisableRestrictedWidthHeight;

		/// <summary>
		/// Sets the defaults an element starts with: hit-testable, Visible and fully opaque. Scale
		/// is already 1 from its field initializer, and the other numeric fields and flags start at
		/// zero or false.
		/// </summary>
		public UIElement ()
		{
			IsHitTestVisible = true;
			this.Visibility = System.Windows.Visibility.Visible;
			Opacity = 1.0f;
		}
		
		/// <summary>
		/// Only Collapsed hides an element, and it is checked up the whole Parent chain. A Visible
		/// element whose parent's parent is Collapsed returns false, and any other Visibility value
		/// counts as visible. The recursion assumes the Parent links never form a cycle.
		/// </summary>
		public bool IsVisible ()
		{
			if (this.Visibility == System.Windows.Visibility.Collapsed)
				return false;
			else if (Parent != null)
				return Parent.IsVisible ();
			else
				return true;
		}

        #region events


        public event RoutedEventHandler GotFocus;

        public event KeyEventHandler KeyDown;

        public event KeyEventHandler KeyUp;

        public event RoutedEventHandler LostFocus;

        public event MouseEventHandler MouseEnter;

        public event MouseEventHandler MouseLeave;

        public event MouseButtonEventHandler MouseLeftButtonDown;

        /// <summary>
        /// The sender argument is ignored and handlers always receive this element as sender. The
        /// null check skips the call when nothing is subscribed, so there is no
        /// NullReferenceException.
        /// </summary>
        public void RaiseMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (MouseLeftButtonDown != null)
                MouseLeftButtonDown(this, args);
        }

        public event MouseButtonEventHandler MouseLeftButtonUp;

        public void RaiseMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (MouseLeftButtonUp != null)
                MouseLeftButtonUp(this, args);
        }

        public event MouseButtonEventHandler MouseDoubleLeftButtonUp;

        public void RaiseMouseDoubleLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (MouseDoubleLeftButtonUp != null)
                MouseDoubleLeftButtonUp(this, args);
        }

        public event MouseEventHandler MouseMove;

        /// <summary>
        /// Follows the same pattern as the other Raise helpers, but hands button event args to the
        /// plain mouse handler type.
        /// </summary>
        public void RaiseMouseMove(object sender, MouseButtonEventArgs args)
        {
            if (MouseMove != null)
                MouseMove(this, args);
        }

        public event MouseButtonEventHandler MouseRightButtonDown;

        public void RaiseMouseRightButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (MouseRightButtonDown != null)
                MouseRightButtonDown(this, args);
        }

        public event MouseButtonEventHandler MouseRightButtonUp;

        public void RaiseMouseRightButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (MouseRightButtonUp != null)
                MouseRightButtonUp(this, args);
        }

        public event MouseWheelEventHandler MouseWheel;

        #endregion

    }
	
	public abstract class FrameworkElement : UIElement
	{

        /// <summary>
        /// Reads and writes ScreenCoordinates.Height directly, so it stays separate from the Height
        /// layout property.
        /// </summary>
        public float ActualHeight
        {
            get
            {
                return this.ScreenCoordinates.Height;
            }
            set
            {
                this.ScreenCoordinates.Height = value;
            }
        }

        public float ActualWidth
        {
            get
            {
                return this.ScreenCoordinates.Width;
            }
            set
            {
                this.ScreenCoordinates.Width = value;
            }
        }

        public object SecondTag;

		public float Height { get; set; }

		public HorizontalAlignment HorizontalAlignment { get; set; }

		public Thickness Margin { get; set; }

		public float MaxHeight { get; set; }

		public float MaxWidth { get; set; }

		public float MinHeight { get; set; }

		public float MinWidth { get; set; }

		public object Tag { get; set; }

		public VerticalAlignment VerticalAlignment { get; set; }

		public float Width { get; set; }

		public float RotationAngle;
		
		public float RotationCenterX;
		
		public float RotationCenterY;
		
		/// <summary>
		/// Both start true. The code here never reads them.
		/// </summary>
		public bool AutoWidth = true;
		
		public bool AutoHeight = true;

		/// <summary>
		/// Runs a depth-first, pre-order search that returns the first match. It tests the
		/// element's own Name, then each Panel child in index order, then UserControl Content, then
		/// Border Child. Given a Panel with children A and B where a grandchild under A and B
		/// itself share the name, the grandchild is returned. Returns null when nothing matches.
		/// The element itself must be non-null.
		/// </summary>
		public object FindName (string name, UIElement element)
		{
			if (element.Name == name)
				return element;
            Panel panel = element as Panel;
            UserControl userControl = element as UserControl;
            Border border = element as Border;
            if (panel != null)
            {
                for (int i = 0; i < panel.Children.Count; ++i)
                {
						object result = FindName (name, panel.Children [i]);
						if (result != null)
							return result;
                }
            }
            if (userControl != null && userControl.Content != null)
            {
					object result = FindName (name, userControl.Content);
					if (result != null)
						return result;
            }
            if (border != null && border.Child != null)
            {
					object result = FindName (name, border.Child);
					if (result != null)
						return result;
            }
			return null;
		}

		/// <summary>
		/// Starts at this element, so a match on its own Name wins before any descendant is
		/// checked.
		/// </summary>
		public object FindName (string name)
		{
			return FindName (name, this);
		}
	}
	
	public class Control : FrameworkElement
	{

		public Brush Background { get; set; }

		public Brush BorderBrush { get; set; }

		public Thickness BorderThickness { get; set; }

		protected object DefaultStyleKey { get; set; }

		public FontFamily FontFamily { get; set; }

		public double FontSize { get; set; }

		public FontStretch FontStretch { get; set; }

		public FontStyle FontStyle { get; set; }

		public FontWeight FontWeight { get; set; }

		public Brush Foreground { get; set; }

		public HorizontalAlignment HorizontalContentAlignment { get; set; }

		public bool IsEnabled { get; set; }

		public bool IsTabStop { get; set; }

		public Thickness Padding { get; set; }

		public int TabIndex { get; set; }

		public VerticalAlignment VerticalContentAlignment { get; set; }

		/// <summary>
		/// Never moves focus and always reports failure by returning false.
		/// </summary>
		public bool Focus ()
		{
			return false;
		}
	}

    public class UserControl : Control
    {

        public UIElement Content { get; set; }

        /// <summary>
        /// Base constructors run first, so the UIElement defaults still apply. The element
        /// stretches to fill its slot on both axes, and its content is centered.
        /// </summary>
        public UserControl ()
        {
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.VerticalAlignment = VerticalAlignment.Stretch;

				HorizontalContentAlignment = HorizontalAlignment.Center;
				VerticalContentAlignment = VerticalAlignment.Center;


        }
    }

    

}
