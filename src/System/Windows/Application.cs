/*
 * Turns XAML-style XML files into a live UIElement tree, then lays that tree out and routes mouse
 * and keyboard input to it. LoadXmlDataFromFileContents reads a file into a generic XmlData tree.
 * BuildXaml and LoadDataOnProperties turn that tree into real objects by reflection and set their
 * properties from the attribute strings. Transform runs two passes over the content of RootVisual:
 * CalculateAllSizes first, then CalculatePosition, which reads the sizes the first pass stored in
 * ScreenCoordinates. ProccessMouseInput hit-tests the tree with TraverseTopControl and raises
 * events on the element it finds and on the main page. Key presses go either into a text block
 * bound through InputTextTyper or to RootVisual.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Xml;
using System.IO;
using System.Globalization;

using System.Windows.Controls;
using System.Windows.Documents;
using XNAClient;
using Color = System.Windows.Controls.Color;

namespace System.Windows
{
	/// <summary>
	/// Layout values read from XAML (Width, Height, Margin, Left, Top) are in layout units. The
	/// sizing and positioning code multiplies them by ScaleFactor and by the product of the nested
	/// Scale values to get the pixel values stored in ScreenCoordinates and in the Restricted
	/// sizes.
	/// </summary>
	public class Application
	{
		/// <summary>
		/// Root of the UI tree. Transform casts it to UserControl and lays out only its Content.
		/// The key handlers forward to it when it implements IUpdateVisuals, and a full mouse hit
		/// test starts here.
		/// </summary>
		public UIElement RootVisual;

		public float ScreenWidth;
		/// <summary>
		/// ScreenHeight is read only as the fallback restricted height for an auto-height element
		/// that has no parent.
		/// </summary>
		public float ScreenHeight;
		/// <summary>
		/// Converts layout units to pixels. Every margin, explicit size and font scale below is
		/// multiplied by it. For example, with ScaleFactor 2 a Width of 100 becomes 200 pixels
		/// before any nested Scale is applied.
		/// </summary>
		public float ScaleFactor;
		public float ScaleFactorReverse;

		/// <summary>
		/// While its TextBind is non-null, key-down events edit that text block and are not
		/// forwarded to RootVisual. Key-up events are then dropped.
		/// </summary>
		public InputTextTyper InputTextTyper = new InputTextTyper();

        /// <summary>
        /// Static instance used by LoadComponent and AcquiteTextBoxInputClick. Both dereference it,
        /// so they throw NullReferenceException until it is assigned.
        /// </summary>
        public static Application Current;

		/// <summary>
		/// Overwritten at the start of every ProccessMouseInput call with the latest cursor
		/// position.
		/// </summary>
		public System.Windows.Controls.Point MousePosition;

        public Application()
        {
        }

        /// <summary>
        /// Splits on ';' and drops empty segments. With a single segment the input comes back
        /// unchanged. Otherwise the last segment loses its first ten characters (the length of
        /// "component/"), and the code does not check that those characters really are that prefix.
        /// Example: "/Game;component/Views/Main.xaml" becomes "Views/Main.xaml". An empty input
        /// leaves no segments and indexing the last one throws. A last segment shorter than ten
        /// characters makes Remove throw.
        /// </summary>
        public static string ConvertSilverlightToNormal(string uri)
        {
            string uriOriginalString = uri;
            string[] splitted = uriOriginalString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (splitted.Length == 1)
            {
                return uri;
            }
            else
            {
                string resultFileName = splitted[splitted.Length - 1].Remove(0, "component/".Length);

                return resultFileName;
            }
        }

        /// <summary>
        /// Resolves the resource path, reads the XML file under a fixed relative content folder and
        /// builds every child of the file's root element into the given component. Only then does
        /// it apply the root element's attributes to the component itself. The root element is
        /// never instantiated: the component stands in for it, so the component's runtime type must
        /// be a UserControl, Panel or Border for the children to be attached.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            
            string xaml = ConvertSilverlightToNormal(resourceLocator.OriginalString);
            string xaml2 = "\\Application\\Content\\Xaml\\";

            xaml2 = xaml2.Replace("/", "\\");
            // Forward slashes become backslashes so the path joins the backslash-separated folder
            // prefix.
            xaml = xaml.Replace("/", "\\");

            XmlData data = Current.LoadXmlDataFromFileContents(xaml2 + xaml);

            for (int i = 0; i < data.Children.Count; i++)
            {
                Current.BuildXaml((UIElement)component, data.Children[i]);
            }

            // The root element's own attributes are applied after the children exist, so a root
            // property such as Width is set only after its child elements have been built.
            Current.LoadDataOnProperties(data, component);
        }

        /// <summary>
        /// Returns false when the element, its parent or its grandparent has an Opacity other than
        /// exactly 1.0. Ancestors further up are not checked. Otherwise it does the same inclusive
        /// rectangle test as IsMouseInside.
        /// </summary>
        public static bool IsMouseInsideAndFullyOpaque(
            UIElement element
            , ScreenCoordinates coordinates
            , float x
            , float y)
        {
            if (element.Parent != null && element.Parent.Opacity != 1.0f)
            {
                return false;
            }

            if (element.Parent != null && element.Parent.Parent != null && element.Parent.Parent.Opacity != 1.0f) return false;

            if (element.Opacity != 1.0f) return false;

            if (x >= coordinates.X)
                if (y >= coordinates.Y)
                    if (x <= coordinates.X + coordinates.Width)
                        if (y <= coordinates.Y + coordinates.Height)
                            return true;
            return false;
        }

        /// <summary>
        /// The test includes all four edges. With X=10 and Width=20, both x=10 and x=30 count as
        /// inside, and x=30.5 does not.
        /// </summary>
        public static bool IsMouseInside(ScreenCoordinates coordinates, float x, float y)
        {
            if (x >= coordinates.X)
                if (y >= coordinates.Y)
                    if (x <= coordinates.X + coordinates.Width)
                        if (y <= coordinates.Y + coordinates.Height)
                            return true;
            return false;
        }

        public static bool IsTouchedAt(ScreenCoordinates coordinates)
        {
            return true;
        }

        /// <summary>
        /// Depth-first hit search. Each element that contains the point and qualifies overwrites
        /// currentTopControl. Children are visited after their parent, and later siblings after
        /// earlier ones, so the last qualifying element in that order wins: the deepest, most
        /// recently added element under the cursor. Collapsed, non-hit-testable or fully
        /// transparent elements end the search for their whole subtree.
        /// </summary>
        private void TraverseTopControl(UIElement element
                                    , float x
                                    , float y
                                    , ref UIElement currentTopControl, int currentDepth, ref int maxdepth, bool returnFirstHit)
        {
            if (element.Visibility == Visibility.Collapsed)
                return;

            if (element.IsHitTestVisible == false)
                return;

            if (element.Opacity == 0.0f)
                return;

            // If the point is outside an element, its children are never visited, even if their
            // own rectangles reach outside the parent's.
            if (IsMouseInside(element.ScreenCoordinates, x, y))
            {
                UserControl userControl = element as UserControl;
                Panel panel = element as Panel;
                Border border = element as Border;

                // A brush is picked up only when the container's Background is a SolidColorBrush.
                // Other brush types leave it null.
                SolidColorBrush brush = null;
                if (userControl != null) brush = userControl.Background as SolidColorBrush;
                else if (panel != null) brush = panel.Background as SolidColorBrush;
                else if (border != null) brush = border.Background as SolidColorBrush;

                // Stays true for anything that is not a UserControl, Panel or Border, and for
                // containers with a non-null Background of any kind.
                bool doesBaseElementHaveBrush = true;
                if (userControl != null && userControl.Background == null) doesBaseElementHaveBrush = false;
                else if (panel != null && panel.Background == null) doesBaseElementHaveBrush = false;
                else if (border != null && border.Background == null) doesBaseElementHaveBrush = false;

                // A solid background with alpha 0 stops the search here. Neither this element nor
                // anything inside it can become the hit, even a child that is opaque.
                if (brush != null && brush.Color.A == 0f)
                {
                    return;
                }

                // currentDepth is passed by value, so siblings all recurse with the same depth
                // value.
                currentDepth++;

                // In both branches an element becomes the candidate when it is not one of the
                // three container kinds, or when it is a container with a non-null Background. A
                // container without a background never becomes the hit itself, but its children
                // are still searched.
                if (returnFirstHit)
                {


                    if (userControl != null && userControl.Background != null)
                    {
                        currentTopControl = element;
                        maxdepth = currentDepth;
                    }
                    else if (panel != null && panel.Background != null)
                    {
                        currentTopControl = element;
                        maxdepth = currentDepth;
                    }
                    else if (border != null && border.Background != null)
                    {
                        currentTopControl = element;
                        maxdepth = currentDepth;
                    }
                    else if (userControl == null && panel == null && border == null)
                    {
                        currentTopControl = element;
                        maxdepth = currentDepth;
                    }



                }
                else
                {
                    if (doesBaseElementHaveBrush)
                    {
                        currentTopControl = element;
                        maxdepth = currentDepth;
                    }
                }



                // Children are searched in a fixed order: UserControl content, then Border child,
                // then Panel children by index. A later hit in that order replaces an earlier one.
                if (userControl != null && userControl.Content != null)
                {
                    TraverseTopControl(userControl.Content, x, y, ref currentTopControl, currentDepth, ref maxdepth, returnFirstHit);
                }

                if (border != null && border.Child != null)
                {
                    TraverseTopControl(border.Child, x, y, ref currentTopControl, currentDepth, ref maxdepth, returnFirstHit);
                }

                if (panel != null)
                {
                    for (int k = 0; k < panel.Children.Count; k++)
                    {
                        TraverseTopControl(panel.Children[k], x, y, ref currentTopControl, currentDepth, ref maxdepth, returnFirstHit);
                    }
                }
            }
        }

        /// <summary>
        /// While text input is active, Return ends input, Backspace removes the last character if
        /// there is one, and top-row digits are appended. Any other key is ignored and not
        /// forwarded. Without active text input, the key goes to RootVisual if it implements
        /// IUpdateVisuals.
        /// </summary>
        public void ProccessOnKeyDown(UnityEngine.KeyCode key)
        {
            if (InputTextTyper.TextBind != null)
            {
                if (key == UnityEngine.KeyCode.Return)
                {
                    InputTextTyper.End();
                }
                else if (key == UnityEngine.KeyCode.Backspace)
                {
                    if (InputTextTyper.TextBind.Text.Length > 0)
                    {
                        // Removes one character from the end, so "123" becomes "12". On empty text
                        // nothing happens.
                        InputTextTyper.TextBind.Text = InputTextTyper.TextBind.Text.Remove(InputTextTyper.TextBind.Text.Length - 1);
                    }
                }
                else if (IsValidInputCharacter(key))
                {
                    InputTextTyper.TextBind.Text += GetActualCharacter(key);
                }
            }
            else
            {
                DarkQuestSilverlight.IUpdateVisuals updateVisuals = RootVisual as DarkQuestSilverlight.IUpdateVisuals;
                if (updateVisuals != null)
                    updateVisuals.OnAppKeyDown(key);
            }
        }
        /// <summary>
        /// Releases are forwarded only when no text input is bound, so keys released while typing
        /// never reach RootVisual.
        /// </summary>
        public void ProccessOnKeyUp(UnityEngine.KeyCode key)
        {
            if (InputTextTyper.TextBind == null)
            {
                DarkQuestSilverlight.IUpdateVisuals updateVisuals = RootVisual as DarkQuestSilverlight.IUpdateVisuals;
                if (updateVisuals != null)
                    updateVisuals.OnAppKeyUp(key);
            }
        }

        /// <summary>
        /// For Alpha0 through Alpha9 the enum name loses its "Alpha" prefix, so Alpha7 gives "7".
        /// This relies on those members being contiguous in KeyCode. Any other key returns its enum
        /// name unchanged, for example "Space".
        /// </summary>
        public static string GetActualCharacter(UnityEngine.KeyCode key)
        {
            if (key >= UnityEngine.KeyCode.Alpha0 && key <= UnityEngine.KeyCode.Alpha9)
            {
                return key.ToString().Remove(0, "Alpha".Length);
            }
            return key.ToString();
        }

        /// <summary>
        /// Only the top-row digit keys count as text input. Letters, keypad digits and punctuation
        /// are rejected.
        /// </summary>
        public static bool IsValidInputCharacter(UnityEngine.KeyCode key)
        {
            if (key >= UnityEngine.KeyCode.Alpha0 && key <= UnityEngine.KeyCode.Alpha9)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Click handler for a text-box Border: it starts text input on the Border's child. A
        /// sender that is not a Border is ignored. A child that is not a TextBlock makes the cast
        /// throw InvalidCastException.
        /// </summary>
        public void AcquiteTextBoxInputClick(object sender, MouseButtonEventArgs e)
        {
            Border border = sender as Border;
            if (border != null)
            {
                Current.InputTextTyper.BeginTextInput((TextBlock)border.Child);
            }
        }

        /// <summary>
        /// Runs two separate hit tests. The hover target (topControl) is found on every call and
        /// falls back to RootVisual when nothing qualifies. The click target (topHitControl) is
        /// searched only when a button flag is set, always over the whole RootVisual, and stays
        /// null when nothing is hit. Events are raised in a fixed order: left down, left up, right
        /// down, right up, double left up, then move. Each one goes to the hit element first and
        /// then to the main page.
        /// </summary>
        public void ProccessMouseInput(float x, float y, float lastX, float lastY, bool leftButtonDown, bool leftButtonUp, bool rightDown, bool rightUp, bool doubleLeftUp)
		{
			MousePosition = new System.Windows.Controls.Point(x, y);

			UIElement topControl = RootVisual;
			UIElement topHitControl = null;

			int maxDepth = 0;
			// While the pause grid is hidden, a cursor over the main menu button makes that button
			// the hover target without any traversal. While the pause grid is visible, the hover
			// search is limited to the pause grid.
			if (App.Singleton.MainPage.pauseGrid.Visibility == Visibility.Collapsed && IsMouseInside(App.Singleton.MainPage.MainMenuButton.ScreenCoordinates, x, y))
			{
				topControl = App.Singleton.MainPage.MainMenuButton;
			}
			else if (App.Singleton.MainPage.pauseGrid.Visibility == Visibility.Visible)
			{
				maxDepth = 0;
				TraverseTopControl(App.Singleton.MainPage.pauseGrid, x, y, ref topControl, 0, ref maxDepth, false);
			}
			else
			{
				maxDepth = 0;
				TraverseTopControl(RootVisual, x, y, ref topControl, 0, ref maxDepth, false);
			}
			MouseButtonEventArgs args = new MouseButtonEventArgs();
			args.X = x;
			args.Y = y;

			// The click search ignores the pause-grid scoping above and always walks the full tree
			// from RootVisual.
			if (leftButtonDown || leftButtonUp || rightDown || rightUp || doubleLeftUp)
			{
				maxDepth = 0;
				TraverseTopControl(RootVisual, x, y, ref topHitControl, 0, ref maxDepth, true);
			}

			if (leftButtonDown)
			{
				if (topHitControl != null)
					topHitControl.RaiseMouseLeftButtonDown(topHitControl, args);
				App.Singleton.MainPage.OnLeftButtonDown(args);
			}

			if (leftButtonUp)
			{
				if (topHitControl != null)
					topHitControl.RaiseMouseLeftButtonUp(topHitControl, args);
				App.Singleton.MainPage.OnLeftButtonUp(args);
			}

			if (rightDown)
			{
				if (topHitControl != null)
					topHitControl.RaiseMouseRightButtonDown(topHitControl, args);
				App.Singleton.MainPage.OnRightButtonDown(args);
			}

			if (rightUp)
			{
				if (topHitControl != null)
					topHitControl.RaiseMouseRightButtonUp(topHitControl, args);
				App.Singleton.MainPage.OnRightButtonUp(args);
			}

			if (doubleLeftUp)
			{
				if (topHitControl != null)
					topHitControl.RaiseMouseDoubleLeftButtonUp(topHitControl, args);
				App.Singleton.MainPage.OnDoubleLeftButtonUp(args);
			}

			// Move is raised only when either coordinate differs exactly from the previous one. It
			// goes to the hover target, not the click target.
			if (lastX != x || lastY != y)
			{
				if (topControl != null)
					topControl.RaiseMouseMove(topControl, args);
				App.Singleton.MainPage.OnMouseMove(args);
			}
		}

        

        /// <summary>
        /// Creates an object of the type named in the child element, assigns it to the parent's
        /// property, then fills the new object's properties from that element's attributes. Nested
        /// elements of the child are not built. Type.GetType returns null for a name it cannot
        /// resolve, and CreateInstance then throws. The caller catches that.
        /// </summary>
        private void LoadXmlOnProperty(object propertyOwner, PropertyInfo property, XmlData xml)
        {
            object propertyValue = Activator.CreateInstance(Type.GetType(xml.Type), null);
            property.SetValue(propertyOwner, propertyValue, null);

            LoadDataOnProperties(xml, propertyValue);
        }
        /// <summary>
        /// TextEffect and OrangeFont each map to one fixed font. For the other types the checks run
        /// in order and later ones override earlier ones. Trace with shadow false, italic true,
        /// underline false: Font, then FontNoShadow, then FontItalic, then FontNoShadowItalic.
        /// Underline replaces every earlier choice, so shadow and italic are ignored when it is
        /// set.
        /// </summary>
        public static CustomFont GetFont(EngineFontType type, bool isShadow, bool isItalic, bool isUnderline)
        {
            if (type == EngineFontType.TextEffect)
                return Game1.TextEffect;
            else if (type == EngineFontType.OrangeFont)
                return Game1.FontOrange;
            else
            {
                CustomFont font = Game1.Font;

                if (!isShadow)
                    font = Game1.FontNoShadow;
                if (isItalic)
                    font = Game1.FontItalic;
                if (isItalic && !isShadow)
                    font = Game1.FontNoShadowItalic;
                if (isUnderline)
                    font = Game1.FontUnderline;
                return font;
            }
        }

        /// <summary>
        /// Measures the text with the font GetFont picks, then scales it to pixels. The scale is
        /// also returned through the out parameter. For OrangeFont the scale is fontSize/56 ×
        /// ScaleFactor × parentScale. Example: fontSize 28, ScaleFactor 1.5 and parentScale 1 give
        /// 0.75, so a 200×40 measurement becomes 150×30. Both dimensions are rounded to two
        /// decimals.
        /// </summary>
        public DarkQuestSilverlight.Vector2 GetTextSize(StringBuilder text, EngineFontType type, bool isShadow, bool isItalic, bool isUnderline, float fontSize, float parentScale, out float scale)
        {
            CustomFont font = GetFont(type, isShadow, isItalic, isUnderline);

            DarkQuestSilverlight.Vector2 result = font.MeasureString(text);
            float startScaleBriverel = 0;

            if (type == EngineFontType.OrangeFont)
            {
                startScaleBriverel = (float)fontSize / (float)56;
                scale = startScaleBriverel * ScaleFactor * parentScale;
            }
            else
            {
                // Math.Round to four places turns the constant into 1.0462, so other fonts scale
                // by fontSize/27.9 × 1.0462 × ScaleFactor × parentScale.
                startScaleBriverel = (float)Math.Round(1.04623691491738760000, 4);
                scale = fontSize / 27.9f * startScaleBriverel * ScaleFactor * parentScale;
            }


            result.X = (float)Math.Round((result.X * scale), 2);
            result.Y = (float)Math.Round(result.Y * scale, 2);

            return result;
        }

        /// <summary>
        /// Text starting with '#' is parsed by Color.FromHexString. Named colours match by prefix,
        /// so any text that begins with "Blue" gives opaque pure blue. Text that matches nothing
        /// gives opaque white. A null text throws NullReferenceException.
        /// </summary>
        private static System.Windows.Controls.Color GetColorFromText(string text)
        {
            if (text.StartsWith("#"))
            {
                return Color.FromHexString(text);
            }
            else if (text.StartsWith("White"))
            {
                return Color.FromArgb(255, 255, 255, 255);
            }
            else if (text.StartsWith("Black"))
            {
                return Color.FromArgb(255, 0, 0, 0);

            }
            else if (text.StartsWith("Lime"))
            {
                return Color.FromArgb(255, 0, 255, 0);
            }
            else if (text.StartsWith("Red"))
            {
                return Color.FromArgb(255, 255, 0, 0);
            }
            else if (text.StartsWith("Blue"))
            {
                return Color.FromArgb(255, 0, 0, 255);
            }
            else if (text.StartsWith("Gray"))
            {
                return Color.FromArgb(255, 128, 128, 128);
            }

            return Color.FromArgb(255, 255, 255, 255);
        }

        private static SolidColorBrush GetSolidColorBrushFromText(string text)
        {
            return new SolidColorBrush(GetColorFromText(text));
        }

        /// <summary>
        /// Parses with the invariant culture, so "12.5" means twelve and a half whatever the
        /// machine's locale is. TryParse leaves 0 on failure, so text such as "Auto" or an empty
        /// string becomes 0 instead of throwing.
        /// </summary>
        public static float ParseCultureFloat(string value)
        {
            float result = 0;

            float.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out result);

            return result;
        }

        /// <summary>
        /// For every public property of the instance, scans the attributes for one whose name
        /// matches and converts the string according to the property's type. The first matching
        /// attribute wins. Canvas.Left and Canvas.Top feed properties named Left and Top but do not
        /// end the scan, so a later attribute named exactly Left or Top overwrites them. An
        /// exception escaping any branch reaches the outer catch and abandons all remaining
        /// properties, while keeping the ones already set.
        /// </summary>
        private void LoadDataOnProperties(XmlData xml, object instance)
        {
            try
            {
                PropertyInfo[] properties = instance.GetType().GetProperties();

                foreach (PropertyInfo argument in properties)
                {
                    #region Process Each Argument
                    foreach (NameValuePair pair in xml.NameValues)
                    {
                        if (argument.Name == "Left" && pair.Name == "Canvas.Left")
                        {
                            argument.SetValue(instance, ParseCultureFloat(pair.Value), null); ;
                        }
                        else if (argument.Name == "Top" && pair.Name == "Canvas.Top")
                        {
                            argument.SetValue(instance, ParseCultureFloat(pair.Value), null); ;
                        }
                        else if (argument.Name == pair.Name)
                        {


                            // Enum names are parsed case-insensitively, and an unknown name leaves
                            // the property unchanged. The int, uint, byte and bool branches below
                            // use Parse, which throws on bad text. That exception reaches the
                            // outer catch and stops the whole method.
                            if (argument.PropertyType.IsEnum)
                            {
                                try
                                {
                                    argument.SetValue(instance, Enum.Parse(argument.PropertyType, pair.Value, true), null);
                                }
                                catch (Exception)
                                {
                                }

                            }
                            else if (argument.PropertyType == typeof(int)) argument.SetValue(instance, int.Parse(pair.Value), null);
                            else if (argument.PropertyType == typeof(uint)) argument.SetValue(instance, uint.Parse(pair.Value), null);
                            else if (argument.PropertyType == typeof(byte)) argument.SetValue(instance, byte.Parse(pair.Value), null);
                            else if (argument.PropertyType == typeof(double) || argument.PropertyType == typeof(float))
                            {
                                // Doubles and floats use invariant-culture TryParse, so unparsable
                                // text, including "Auto", stores 0 instead of failing.
                                if (argument.PropertyType == typeof(double))
                                {
                                    double resultDouble = 0;
                                    double.TryParse(pair.Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out resultDouble);
                                    argument.SetValue(instance, resultDouble, null);
                                }
                                else
                                {
                                    float resultFloat = 0;
                                    float.TryParse(pair.Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out resultFloat);
                                    argument.SetValue(instance, resultFloat, null);
                                }

                                // An explicit Width or Height other than "Auto" switches off the
                                // matching auto flag, so the sizing pass uses the number. "Auto"
                                // keeps the flag and stores 0. The cast throws for an instance
                                // that is not a FrameworkElement.
                                if (argument.Name == "Width") if (pair.Value != "Auto") ((FrameworkElement)instance).AutoWidth = false;
                                if (argument.Name == "Height") if (pair.Value != "Auto") ((FrameworkElement)instance).AutoHeight = false;
                            }
                            else if (argument.PropertyType == typeof(System.Windows.Controls.Point))
                            {
                                System.Windows.Controls.Point point = new System.Windows.Controls.Point();



                                // Expects "x,y". With fewer than two comma-separated parts, the
                                // second index throws and the outer catch ends processing.
                                string[] parts2 = pair.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                                point.X = ParseCultureFloat(parts2[0]);
                                point.Y = ParseCultureFloat(parts2[1]);

                                argument.SetValue(instance, point, null);

                            }
                            else if (argument.PropertyType == typeof(BitmapImage))
                            {
                                // The BitmapImage property itself is never assigned. The converted
                                // path, prefixed with "..\\", is loaded into the Image, or else
                                // into the instance cast as ImageBrush, which throws for any other
                                // type.
                                string uri = ConvertSilverlightToNormal(pair.Value);

                                Image imgInstance = instance as Image;
                                if (imgInstance != null)
                                    DarkQuestSilverlight.PresentatorHelpers.LoadImage(imgInstance, "..\\" + uri);                                    
                                else
                                    DarkQuestSilverlight.PresentatorHelpers.LoadImage((ImageBrush)instance, "..\\" + uri);
                            }
                            else if (argument.PropertyType == typeof(FontWeight))
                            {
                                // The attribute text is not read. The property always receives the
                                // default FontWeight.
                                argument.SetValue(instance, default(FontWeight), null);
                            }
                            else if (argument.PropertyType == typeof(bool)) argument.SetValue(instance, bool.Parse(pair.Value), null);
                            else if (argument.PropertyType == typeof(string)) argument.SetValue(instance, pair.Value, null);
                            else if (argument.PropertyType == typeof(Thickness))
                            {
                                // One value sets all four sides. Two values set left/right, then
                                // top/bottom, so "5,10" gives Left=Right=5 and Top=Bottom=10.
                                // Three values set left, top and right and leave Bottom at 0. Four
                                // values set left, top, right and bottom. An empty value leaves
                                // all sides 0.
                                Thickness margin = new Thickness();

                                string[] parts2 = pair.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                                if (parts2.Length == 1)
                                {
                                    margin = new Thickness(ParseCultureFloat(parts2[0]));
                                }
                                else if (parts2.Length == 2)
                                {
                                    margin.Right = margin.Left = ParseCultureFloat(parts2[0]);
                                    margin.Bottom = margin.Top = ParseCultureFloat(parts2[1]);
                                }
                                else
                                {
                                    if (parts2.Length > 0) margin.Left = ParseCultureFloat(parts2[0]);
                                    if (parts2.Length > 1) margin.Top = ParseCultureFloat(parts2[1]);
                                    if (parts2.Length > 2) margin.Right = ParseCultureFloat(parts2[2]);
                                    if (parts2.Length > 3) margin.Bottom = ParseCultureFloat(parts2[3]);
                                }

                                argument.SetValue(instance, margin, null);

                            }
                            else if (argument.PropertyType == typeof(CornerRadius))
                            {
                                CornerRadius margin = new CornerRadius();

                                string[] parts2 = pair.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                                // CornerRadius takes one value for all corners, or values in the
                                // order TopLeft, TopRight, BottomRight, BottomLeft.
                                if (parts2.Length == 1)
                                {
                                    margin.TopLeft = margin.TopRight = margin.BottomRight = margin.BottomLeft = ParseCultureFloat(parts2[0]);
                                }
                                else
                                {
                                    // With two or three values, the corners not given stay 0. An
                                    // empty value leaves every corner at 0.
                                    if (parts2.Length > 0) margin.TopLeft = ParseCultureFloat(parts2[0]);
                                    if (parts2.Length > 1) margin.TopRight = ParseCultureFloat(parts2[1]);
                                    if (parts2.Length > 2) margin.BottomRight = ParseCultureFloat(parts2[2]);
                                    if (parts2.Length > 3) margin.BottomLeft = ParseCultureFloat(parts2[3]);
                                }

                                argument.SetValue(instance, margin, null);

                            }
                            else if (argument.PropertyType == typeof(Color))
                            {
                                // Color and Brush properties both go through GetColorFromText. A
                                // Brush property therefore always receives a new SolidColorBrush,
                                // whatever brush type the XAML describes.
                                argument.SetValue(instance, GetColorFromText(pair.Value), null);
                            }
                            else if (argument.PropertyType == typeof(System.Windows.Controls.Brush))
                            {
                                argument.SetValue(instance, GetSolidColorBrushFromText(pair.Value), null);
                            }
                            else
                            {
                                // The raw string is assigned as is. For an incompatible property
                                // type, SetValue throws, the exception is swallowed here and the
                                // property keeps its old value.
                                try
                                {
                                    argument.SetValue(instance, pair.Value, null);
                                }
                                catch (Exception)
                                {
                                }
                            }

                            // Leaving the attribute scan here makes the first matching attribute
                            // win over any duplicates after it.
                            break;
                        }
                    }
                    #endregion
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Turns one XmlData node into part of the tree under the given parent. A property element
        /// sets the parent property named after it. Any other node is created by reflection, given
        /// its parent, filled with its attributes and attached. Its children are then built beneath
        /// it recursively. Any exception, including an unresolvable type, is swallowed, and that
        /// node and its subtree are skipped.
        /// </summary>
        private void BuildXaml(UIElement parent, XmlData xml)
        {
            UserControl userControlParent = parent as UserControl;
            Panel panelParent = parent as Panel;
            Border borderParent = parent as Border;

            string assemblyName = xml.Type;
            object instance = null;


            try
            {
                #region Process Value
                // Finds the parent's public property named like the element and fills it from the
                // element's first child only. A property element without children throws on
                // Children[0], and the inner catch swallows it.
                if (xml.IsProperty)
                {
                    #region Process Property Like Values
                    PropertyInfo[] properties = parent.GetType().GetProperties();

                    foreach (PropertyInfo argument in properties)
                    {
                        #region Process Each Argument
                        if (argument.Name == xml.Type)
                        {
                            try
                            {
                                LoadXmlOnProperty(parent, argument, xml.Children[0]);
                            }
                            catch (Exception)
                            {
                            }
                            break;
                        }

                        #endregion
                    }
                    #endregion
                }
                else
                {
                    // A null result (the name does not resolve) skips the node and all its
                    // children without any error.
                    Type t = Type.GetType(assemblyName);

                    if (t != null)
                    {
                        instance = Activator.CreateInstance(t);

                        UIElement element = instance as UIElement;
                        if (element != null)
                        {
                            // Parent is set before attributes are loaded and before the element is
                            // attached. The sizing pass later reads element.Parent to get the
                            // available space.
                            element.Parent = parent;
                        }

                        LoadDataOnProperties(xml, instance);



                        Inline iinstance = instance as Inline;
                        if (iinstance != null && parent.GetType() == typeof(TextBlock))
                        {

                            ((System.Windows.Controls.TextBlock)parent).Inlines.Add(iinstance);
                        }

                        TextBlock textBlock = instance as TextBlock;
                        // When FontFamily ends with the one family name checked here, the text
                        // block switches to the OrangeFont engine font. GetFont and GetTextSize
                        // size that font differently.
                        if (textBlock != null && textBlock.FontFamily != null)
                        {
                            if (textBlock.FontFamily.EndsWith("Kingthings Organica"))
                            {
                                textBlock.FontType = System.Windows.Controls.EngineFontType.OrangeFont;
                            }
                        }

                        // Inline objects join a TextBlock's Inlines only when the parent's exact
                        // type is TextBlock. They never enter the visual tree and their own
                        // children are not built. Everything else attaches by parent kind:
                        // UserControl Content, Panel Children or Border Child. Under any other
                        // parent kind, the object is created but left unattached, though its
                        // children are still built into it.
                        if (iinstance == null)
                        {
                            //Load Everything Else (Into the tree only)
                            if (userControlParent != null) userControlParent.Content = (UIElement)instance;
                            else if (panelParent != null) panelParent.Children.Add((UIElement)instance);
                            else if (borderParent != null) borderParent.Child = (UIElement)instance;

                            for (int i = 0; i < xml.Children.Count; i++)
                            {
                                BuildXaml((UIElement)instance, xml.Children[i]);
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Builds the XmlData tree by following reader.Depth. A deeper element moves currentXml
        /// into the last child added. An end tag at a shallower depth moves it back to the parent.
        /// Trace
        /// &lt;Grid&gt;&lt;Border&gt;&lt;TextBlock/&gt;&lt;/Border&gt;&lt;Button/&gt;&lt;/Grid&gt;:
        /// Grid becomes root. Border (depth 1) joins Grid. TextBlock (depth 2) descends into Border
        /// and joins it. &lt;/Border&gt; climbs back to Grid. Button joins Grid. Self-closing
        /// elements produce no EndElement from XmlReader, so they never move the cursor.
        /// </summary>
        public XmlData LoadXmlDataFromFileContents(string xaml)
        {
            using (Stream resourceFileStream = File.Open(xaml, FileMode.Open, FileAccess.Read))
            {
                XmlReader reader = XmlReader.Create(resourceFileStream);

                XmlData baseData = null;

                XmlData currentXml = null;

                int depth = 0;
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Depth > depth)
                        {
                            depth = reader.Depth;

                            // When the current node has no children yet, for example the root's
                            // first child, the cursor stays on the current node. That node is
                            // already the right parent.
                            if (currentXml.Children.Count > 0) currentXml = currentXml.Children[currentXml.Children.Count - 1];
                        }

                        XmlData xml = new XmlData();

                        try
                        {
                            // Prefixed element names such as "local:Foo" map to a fixed
                            // custom-controls namespace plus the local name. The prefix itself is
                            // discarded.
                            if (reader.Name.Contains(":"))
                            {
                                string[] sect = reader.Name.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

                                xml.Type = "DarkQuestSilverlight.Controls." + sect[1];
                            }
                            else
                            {
                                // Unprefixed names are tried in six namespaces in this order, and
                                // the first that Type.GetType resolves wins. That call without an
                                // assembly name only finds types in the executing assembly or the
                                // core library.
                                foreach (var item in new string[] { "System.Windows." + reader.Name, "System.Windows.Controls." + reader.Name, "System.Windows.Documents." + reader.Name, "System.Windows.Shapes." + reader.Name, "System.Windows.Media." + reader.Name, "System.Windows.Media.Effects." + reader.Name })
                                {
                                    Type testType = Type.GetType(item);
                                    if (testType != null)
                                    {
                                        xml.Type = item;
                                        break;
                                    }
                                }

                                // A name that resolves to no type is treated as a property
                                // element. Only the part after the last dot is kept, so
                                // "Border.Background" becomes property "Background" with
                                // IsProperty set.
                                if (xml.Type == null)
                                {
                                    string[] sect = reader.Name.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

                                    xml.IsProperty = true;

                                    xml.Type = sect[sect.Length - 1];
                                }
                            }

                            xml.Parent = currentXml;

                            // Attribute names lose surrounding braces and an "x:" or "d:" prefix,
                            // so "x:Name" is stored as "Name". Other prefixed names, such as
                            // namespace declarations, keep their full name. Values are stored as
                            // raw strings.
                            for (int i = 0; i < reader.AttributeCount; i++)
                            {
                                reader.MoveToNextAttribute();
                                string name = reader.Name;

                                if (name.StartsWith("{"))
                                {
                                    name = name.Remove(0, 1);
                                    name = name.Remove(name.Length - 1, 1);
                                }

                                if (name.StartsWith("x:"))
                                    name = name.Substring(2, name.Length - 2);
                                else if (name.StartsWith("d:"))
                                    name = name.Substring(2, name.Length - 2);

                                xml.NameValues.Add(new NameValuePair(name, reader.Value));
                            }
                        }
                        catch (Exception)
                        {
                        }

                        // The node is attached even if reading its name or attributes threw
                        // part-way, so it may carry a null Type or only some of its attributes.
                        if (currentXml != null) currentXml.Children.Add(xml);

                        // The first element becomes the root and the starting cursor. Every later
                        // node gets Root pointing at it. The root's Parent stays null.
                        if (baseData == null)
                        {
                            baseData = xml;
                            currentXml = baseData;
                        }
                        else
                        {
                            xml.Root = baseData;
                        }
                    }
                    else if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        // An end tag that rises in depth climbs exactly one level. End tags at the
                        // current depth leave the cursor where it is.
                        if (reader.Depth < depth)
                        {
                            depth = reader.Depth;
                            currentXml = currentXml.Parent;
                        }
                    }
                }

                reader.Close();

                // Returns null when the file contains no element.
                return baseData;
            }
        }

        /// <summary>
        /// Sizes must be computed before positions because CalculatePosition reads the widths and
        /// heights stored by the size pass. Only RootVisual's Content is laid out, at scale 1.
        /// RootVisual must be a UserControl, and its own ScreenCoordinates and Restricted sizes are
        /// read as the available space but not computed here.
        /// </summary>
        public void Transform(float backbufferWidth, float backbufferHeight)
        {
            CalculateAllSizes((FrameworkElement)((UserControl)RootVisual).Content, 1.0f);
            CalculatePosition((FrameworkElement)((UserControl)RootVisual).Content, null, 1.0f);
        }

        /// <summary>
        /// Computes the element's top-left corner, stores it, then recurses into visible children
        /// with the product of the container's Scale and the incoming scale. Parents are stored
        /// before children, so each child can offset from its parent's position. Collapsed or
        /// culled elements keep their old coordinates.
        /// </summary>
        public void CalculatePosition(FrameworkElement element, FrameworkElement parentElement, float parentScale)
        {
            if (element.Visibility == Visibility.Collapsed || element.Culled) return;

            Canvas parentPanel = element.Parent as Canvas;

            FrameworkElement frameElement = element;

            ScreenCoordinates coordinates = element.ScreenCoordinates;

            // Outside a Canvas the corner starts at the parent's origin, or at 0,0 without a
            // parent, and then moves according to the alignments and scaled margins. Stretch
            // offsets by the left or top margin only, the same as Left or Top.
            if (parentPanel == null)
            {
                if (parentElement != null)
                {
                    coordinates.X = parentElement.ScreenCoordinates.X;
                    coordinates.Y = parentElement.ScreenCoordinates.Y;
                }
                else
                {
                    coordinates.X = 0;
                    coordinates.Y = 0;
                }

                if (frameElement != null)
                {
                    switch (frameElement.HorizontalAlignment)
                    {
                        case HorizontalAlignment.Left:
                            coordinates.X += frameElement.Margin.Left * ScaleFactor *parentScale;
                            break;

                        // Centres in the parent's width and shifts by half the margin difference.
                        // Example: parent X=100 and Width=400, child Width=100, Margin.Left=20,
                        // Right=0, scales 1. That gives 100 + 150 + 10 = 260.
                        case HorizontalAlignment.Center:
                            float availableSpaceHC = parentElement.ScreenCoordinates.Width - element.ScreenCoordinates.Width;
                            coordinates.X = parentElement.ScreenCoordinates.X + availableSpaceHC / 2 + (((element.Margin.Left / 2) - (element.Margin.Right / 2)) * ScaleFactor * parentScale);
                            break;

                        // The right edge meets the parent's right edge minus the scaled right
                        // margin. Example: parent X=0 and Width=800, child Width=200,
                        // Margin.Right=10, ScaleFactor 2. That gives 600 − 20 = 580.
                        case HorizontalAlignment.Right:
                            coordinates.X = parentElement.ScreenCoordinates.X + parentElement.ScreenCoordinates.Width - coordinates.Width;
                            coordinates.X -= frameElement.Margin.Right * ScaleFactor * parentScale;
                            break;

                        case HorizontalAlignment.Stretch:
                            coordinates.X += frameElement.Margin.Left * ScaleFactor * parentScale;
                            break;
                    }

                    switch (frameElement.VerticalAlignment)
                    {
                        case VerticalAlignment.Top:
                            coordinates.Y += frameElement.Margin.Top * ScaleFactor * parentScale;
                            break;

                        case VerticalAlignment.Center:
                            float availableSpaceVC = parentElement.ScreenCoordinates.Height - element.ScreenCoordinates.Height;
                            coordinates.Y = parentElement.ScreenCoordinates.Y + availableSpaceVC / 2 + ((element.Margin.Top / 2) - (element.Margin.Bottom / 2)) * ScaleFactor * parentScale;
                            break;

                        case VerticalAlignment.Bottom:
                            coordinates.Y = parentElement.ScreenCoordinates.Y + parentElement.ScreenCoordinates.Height - coordinates.Height;
                            coordinates.Y -= frameElement.Margin.Bottom * ScaleFactor * parentScale;
                            break;

                        case VerticalAlignment.Stretch:
                            coordinates.Y += frameElement.Margin.Top * ScaleFactor * parentScale;
                            break;
                    }
                }
            }
            else
            {
                // Inside a Canvas, alignment and margins are ignored and Left and Top are scaled
                // offsets from the parent's origin.
                coordinates.X = parentElement.ScreenCoordinates.X + element.Left * ScaleFactor * parentScale;
                coordinates.Y = parentElement.ScreenCoordinates.Y + element.Top * ScaleFactor * parentScale;
            }

            #region Adjust If In Stack Panel
            // Inside a StackPanel, the corner is pushed along the stacking axis by the space that
            // visible earlier siblings take up: their margins plus their already-sized extent. The
            // element's own leading margin is left out because the Top or Left alignment already
            // added it. Example, vertical panel at scale 1: A has height 50 and margins Top 5,
            // Bottom 5. B has top margin 10. For B the running sum is 5+50+5+10 = 70, and B's Y
            // grows by 70 − 10 = 60.
            StackPanel stackPanel = parentElement as StackPanel;
            if (stackPanel != null)
            {
                if (stackPanel.Orientation == Orientation.Vertical)
                {
                    float accVertical = 0;

                    for (int i = 0; i < stackPanel.Children.Count; i++)
                    {
                        if (stackPanel.Children[i].Visibility == Visibility.Collapsed) continue;

                        accVertical += ((FrameworkElement)stackPanel.Children[i]).Margin.Top * ScaleFactor * parentScale;

                        if (stackPanel.Children[i] == frameElement)
                        {
                            coordinates.Y += accVertical - ((FrameworkElement)stackPanel.Children[i]).Margin.Top * ScaleFactor * parentScale;
                        }

                        accVertical += ((FrameworkElement)stackPanel.Children[i]).ScreenCoordinates.Height;
                        accVertical += ((FrameworkElement)stackPanel.Children[i]).Margin.Bottom * ScaleFactor * parentScale;
                    }
                }
                else if (stackPanel.Orientation == Orientation.Horizontal)
                {
                    float accHorizontal = 0;

                    for (int i = 0; i < stackPanel.Children.Count; i++)
                    {
                        if (stackPanel.Children[i].Visibility == Visibility.Collapsed) continue;

                        accHorizontal += ((FrameworkElement)stackPanel.Children[i]).Margin.Left * ScaleFactor * parentScale;

                        if (stackPanel.Children[i] == frameElement)
                        {
                            coordinates.X += accHorizontal - ((FrameworkElement)stackPanel.Children[i]).Margin.Left * ScaleFactor * parentScale;
                        }

                        accHorizontal += ((FrameworkElement)stackPanel.Children[i]).ScreenCoordinates.Width;
                        accHorizontal += ((FrameworkElement)stackPanel.Children[i]).Margin.Right * ScaleFactor * parentScale;
                    }
                }
            }
            #endregion

            // Stored before recursing, because each child reads this element's ScreenCoordinates
            // as its parentElement.
            element.ScreenCoordinates = coordinates;

            Panel panel = element as Panel;
            if (panel != null)
            {
                for (int i = 0; i < panel.Children.Count; i++)
                {
                    if (panel.Children[i].Visibility == Visibility.Collapsed) continue;

                    CalculatePosition((FrameworkElement)panel.Children[i], panel, panel.Scale * parentScale);
                }
            }

            UserControl control = element as UserControl;
            if (control != null)
            {
                CalculatePosition((FrameworkElement)control.Content, control, control.Scale * parentScale);
            }

            Border border = element as Border;
            if (border != null && border.Child != null)
            {
                CalculatePosition((FrameworkElement)border.Child, border, border.Scale * parentScale);
            }
        }

        /// <summary>
        /// Sets the element's pixel width and height in ScreenCoordinates and its RestrictedWidth
        /// and RestrictedHeight, which are the space its own children may use. Everything is
        /// derived from the parent's Restricted sizes and ScreenCoordinates, so the parent must
        /// already be sized. A TextBlock is also checked for a stale formatted buffer, measured and
        /// reformatted. When allowed, the outer size is pushed up into auto-sized ancestors.
        /// </summary>
        private void CalculateSizeOfElement(FrameworkElement element, bool allowParentResizing, float parentScale)
        {
            float unclippedWidth = 0;
            float unclippedHeight = 0;

            //detection for TextBlock
            TextBlock textBlock = element as TextBlock;
            if (textBlock != null)
            {
                // RequiresRebuild is set when Text is null but the formatted buffer is not empty,
                // when the lengths disagree once LineBreakCount is discounted, or when any
                // character differs.
                if (textBlock.Text == null)
                {
                    if (textBlock.StringBuilder.Length != 0) textBlock.RequiresRebuild = true;
                }
                else if (textBlock.Text.Length != textBlock.StringBuilder.Length - textBlock.LineBreakCount)
                {
                    textBlock.RequiresRebuild = true;
                }
                else
                {
                    int charVariance = 0;
                    for (int i = 0; i < textBlock.Text.Length; i++)
                    {
                        // A '\r' in the buffer moves the buffer index two places, skipping the
                        // '\r' and the character after it before the comparison.
                        if (textBlock.StringBuilder[charVariance] == '\r')
                        {
                            charVariance += 2;
                        }

                        if (textBlock.Text[i] != textBlock.StringBuilder[charVariance])
                        {
                            textBlock.RequiresRebuild = true;
                            break;
                        }

                        charVariance++;
                    }

                    if (textBlock.RequiresRebuild == false && textBlock.StringBuilder.Length != charVariance)
                    {
                        UnityEngine.Debug.Log("WARNING: SERIOUS ERROR MIGHT OCCUR, INVESTIGATE, RUSHED IMPLEMENTATION!!");
                    }
                }
            }

            Image imageElement = element as Image;
            StackPanel parentPanel = element.Parent as StackPanel;

            // Auto width. A TextBlock takes its measured width. Any other element starts at 0
            // under Left, Center or Right alignment and can widen later only when its children
            // push up through AutoGrowShrinkParent.
            if (element.AutoWidth)
            {
                float width = element.Parent.ScreenCoordinates.Width;

                if (textBlock != null)
                {
                    float actualW = 0, actualH = 0;

                    textBlock.MeasureSize(element.Parent.RestrictedWidth - (element.Margin.Left + element.Margin.Right) * ScaleFactor  *parentScale, element.Parent.RestrictedHeight - (element.Margin.Top + element.Margin.Bottom) * ScaleFactor * parentScale * element.Scale, out actualW, out actualH, parentScale);

                    unclippedWidth = actualW;
                }

                element.RestrictedWidth = element.Parent.RestrictedWidth;

                // When the content is wider than the parent's restricted width minus the scaled
                // margins, it is clamped, and that clamped width becomes the limit for its
                // children. Otherwise the children's limit is the parent's limit minus the
                // margins.
                if (element.HorizontalAlignment == HorizontalAlignment.Left
                    || element.HorizontalAlignment == HorizontalAlignment.Right)
                {
                    float maxWidthAvail = (element.Parent.RestrictedWidth - (element.Margin.Left + element.Margin.Right) * ScaleFactor * parentScale);

                    if (unclippedWidth > maxWidthAvail)
                    {
                        unclippedWidth = maxWidthAvail;
                        element.RestrictedWidth = unclippedWidth;
                    }
                    else
                    {
                        element.RestrictedWidth -= element.Margin.Right * ScaleFactor * parentScale;
                        element.RestrictedWidth -= element.Margin.Left * ScaleFactor * parentScale;
                    }
                }
                else if (element.HorizontalAlignment == HorizontalAlignment.Center)
                {
                    float maxWidthAvail = (element.Parent.RestrictedWidth - (element.Margin.Left + element.Margin.Right) * ScaleFactor * parentScale);

                    if (unclippedWidth > maxWidthAvail)
                    {
                        unclippedWidth = maxWidthAvail;
                        element.RestrictedWidth = unclippedWidth;
                    }
                    else
                    {
                        element.RestrictedWidth -= element.Margin.Right * ScaleFactor * parentScale;
                        element.RestrictedWidth -= element.Margin.Left * ScaleFactor * parentScale;
                    }
                }
                else if (element.HorizontalAlignment == HorizontalAlignment.Stretch)
                {
                    // Stretch fills the parent's current pixel width minus the scaled margins. In
                    // a horizontal StackPanel it starts at 0 instead, so the width comes only from
                    // the children growing it.
                    unclippedWidth = width;
                    element.RestrictedWidth = element.Parent.RestrictedWidth - (element.Margin.Left + element.Margin.Right) * ScaleFactor * parentScale;
                    unclippedWidth -= element.Margin.Right * ScaleFactor * parentScale;
                    unclippedWidth -= element.Margin.Left * ScaleFactor * parentScale;

                    if (parentPanel != null && parentPanel.Orientation == Orientation.Horizontal)
                    {
                        unclippedWidth = 0;
                    }
                }



                if (unclippedWidth < 0) unclippedWidth = 0;
            }
            else
            {
                // Explicit width: Width × ScaleFactor × scale, clamped to the parent's restricted
                // width minus margins, except inside a Canvas. Example: Width 300 at ScaleFactor 2
                // gives 600. A parent limit of 500 with margins 10 and 10 clamps it to 480.
                unclippedWidth = (float)element.Width * ScaleFactor * parentScale;
                if ((element.Parent as Canvas) != null)
                {
                    //Disable in canvas
                }
                else
                {
                    if (unclippedWidth > element.Parent.RestrictedWidth - (element.Margin.Left + element.Margin.Right) * ScaleFactor * parentScale)
                        unclippedWidth = element.Parent.RestrictedWidth - (element.Margin.Left + element.Margin.Right) * ScaleFactor * parentScale;
                }

                element.RestrictedWidth = unclippedWidth;
            }

            if (element.AutoHeight)
            {
                float height = element.Parent.ScreenCoordinates.Height;

                if (textBlock != null)
                {
                    float actualW = 0, actualH = 0;

                    // The height is measured at the width just found, so text wraps at the same
                    // width it will be drawn at.
                    textBlock.MeasureSize(unclippedWidth, element.Parent.RestrictedHeight - (element.Margin.Top + element.Margin.Bottom) * ScaleFactor * parentScale, out actualW, out actualH, parentScale * element.Scale);

                    unclippedHeight = actualH;
                }

                if (element.Parent != null)
                    element.RestrictedHeight = element.Parent.RestrictedHeight;
                else
                    element.RestrictedHeight = this.ScreenHeight;

                if (element.VerticalAlignment == VerticalAlignment.Top)
                {
                    float maxHeightAvail = element.Parent.RestrictedHeight - (element.Margin.Top + element.Margin.Bottom) * ScaleFactor * parentScale;

                    if (unclippedHeight > maxHeightAvail)
                    {
                        unclippedHeight = maxHeightAvail;
                        element.RestrictedHeight = maxHeightAvail;
                    }
                    else
                    {
                        element.RestrictedHeight -= element.Margin.Top * ScaleFactor * parentScale;
                        element.RestrictedHeight -= element.Margin.Bottom * ScaleFactor * parentScale;
                    }
                }
                else if (element.VerticalAlignment == VerticalAlignment.Center)
                {
                    float maxHeightAvail = element.Parent.RestrictedHeight - (element.Margin.Top + element.Margin.Bottom) * ScaleFactor * parentScale;

                    if (unclippedHeight > maxHeightAvail)
                    {
                        unclippedHeight = maxHeightAvail;
                        element.RestrictedHeight = maxHeightAvail;
                    }
                    else
                    {
                        element.RestrictedHeight -= element.Margin.Top * ScaleFactor * parentScale;
                        element.RestrictedHeight -= element.Margin.Bottom * ScaleFactor * parentScale;
                    }
                }
                else if (element.VerticalAlignment == VerticalAlignment.Stretch)
                {
                    unclippedHeight = height;




                    element.RestrictedHeight = element.Parent.RestrictedHeight - (element.Margin.Top + element.Margin.Bottom)* ScaleFactor * parentScale;
                    unclippedHeight -= element.Margin.Top * ScaleFactor * parentScale;
                    unclippedHeight -= element.Margin.Bottom * ScaleFactor * parentScale;

                    // Same rule as for width: a stretched element inside a vertical StackPanel
                    // starts at height 0 and grows from its children.
                    if (parentPanel != null && parentPanel.Orientation == Orientation.Vertical)
                    {
                        unclippedHeight = 0;
                    }
                }



                if (unclippedHeight < 0) unclippedHeight = 0;
            }
            else
            {
                unclippedHeight = (float)element.Height * ScaleFactor * parentScale;
                if ((element.Parent as Canvas) != null)
                {
                    //Disable in canvas
                }
                else
                {
                    if (unclippedHeight > element.Parent.RestrictedHeight - (element.Margin.Top + element.Margin.Bottom) * ScaleFactor* parentScale) unclippedHeight = element.Parent.RestrictedHeight - (element.Margin.Top + element.Margin.Bottom) * ScaleFactor * parentScale;
                }

                element.RestrictedHeight = unclippedHeight;
            }

            element.ScreenCoordinates.Width = unclippedWidth;
            element.ScreenCoordinates.Height = unclippedHeight;

            // MaxWidth and MaxHeight, when positive, cap only the space passed on to children. The
            // element's own width and height set above are not reduced.
            if (element.MaxWidth > 0)
                element.RestrictedWidth = Math.Min(element.MaxWidth, element.RestrictedWidth);

            if (element.MaxHeight > 0)
                element.RestrictedHeight = Math.Min(element.MaxHeight, element.RestrictedHeight);

            #region Correction For Aspect Ratio (Image)
            float checkWidth = unclippedWidth;
            float checkHeight = unclippedHeight;

            // For a Uniform image the smaller dimension is recomputed from the larger one using
            // the source's pixel aspect. The formula reduces to height = width × PixelHeight /
            // PixelWidth, or width = height × PixelWidth / PixelHeight. Example: a 200×100 box
            // with a 100×50 source keeps width 200 and gets height 100. Restricted sizes are not
            // changed.
            if (imageElement != null && imageElement.Stretch == System.Windows.Controls.Stretch.Uniform)
            {
                if (imageElement.Source.PixelWidth != checkWidth || imageElement.Source.PixelHeight != checkHeight)
                {
                    float ratioStuff;

                    if (checkWidth >= checkHeight)
                    {
                        ratioStuff = ((float)imageElement.Source.PixelHeight / (float)imageElement.Source.PixelWidth) * (checkWidth/checkHeight);
                        checkHeight = checkHeight * ratioStuff;
                    }
                    else
                    {
                        ratioStuff = ((float)imageElement.Source.PixelWidth / (float)imageElement.Source.PixelHeight) * (checkHeight/checkWidth);
                        checkWidth = checkWidth * ratioStuff;
                    }



                    element.ScreenCoordinates.Width = checkWidth;
                    element.ScreenCoordinates.Height = checkHeight;
                }
            }
            #endregion

            

            if (textBlock != null)
            {
                // Formatting runs after the final width is known, and it rebuilds the buffer that
                // the check at the top of this method compares against.
                textBlock.BuildFormatedText(parentScale);
            }

            // The outer size, content plus scaled margins, is pushed up only when the direct
            // parent auto-sizes in at least one direction.
            if (allowParentResizing && element.Parent != null && (((FrameworkElement)element.Parent).AutoWidth || ((FrameworkElement)element.Parent).AutoHeight))
            {
                AutoGrowShrinkParent(element.Parent, unclippedWidth + (element.Margin.Left + element.Margin.Right) * ScaleFactor * parentScale
                    , unclippedHeight + (element.Margin.Top + element.Margin.Bottom) * ScaleFactor*parentScale);
            }
        }

        /// <summary>
        /// Grows an auto-sized ancestor to fit a child's outer size. A StackPanel adds the child's
        /// extent along its stacking axis. Every other case takes the maximum. Example: a
        /// horizontal auto-width panel starting at 0, with children 100 and 50 wide and no margins,
        /// reaches 100 and then 150. The result is clamped to the element's Restricted sizes, then
        /// passed further up while ancestors are auto-sized.
        /// </summary>
        private void AutoGrowShrinkParent(UIElement element, float newChildWidth, float newChildHeight)
        {
            FrameworkElement frameworkElement = element as FrameworkElement;
            StackPanel stackPanelElement = element as StackPanel;
            StackPanel parentPanel = element.Parent as StackPanel;

			if (frameworkElement.AutoWidth)
			{
				if (stackPanelElement != null && stackPanelElement.Orientation == Orientation.Horizontal)

                    frameworkElement.ScreenCoordinates.Width += newChildWidth;
                else if(frameworkElement.ScreenCoordinates.Width < newChildWidth)
                {
                    frameworkElement.ScreenCoordinates.Width = newChildWidth;
                }
			}

			if (frameworkElement.AutoHeight)
			{
                if (stackPanelElement != null && stackPanelElement.Orientation == Orientation.Vertical)
                    frameworkElement.ScreenCoordinates.Height += newChildHeight;
                else if (frameworkElement.ScreenCoordinates.Height < newChildHeight)
                {
                    frameworkElement.ScreenCoordinates.Height = newChildHeight;
                }

            }

            if (frameworkElement.ScreenCoordinates.Width > frameworkElement.RestrictedWidth) frameworkElement.ScreenCoordinates.Width = frameworkElement.RestrictedWidth;
            if (frameworkElement.ScreenCoordinates.Height > frameworkElement.RestrictedHeight) frameworkElement.ScreenCoordinates.Height = frameworkElement.RestrictedHeight;

            // Margins here are scaled by ScaleFactor only, without any nested Scale.
            float passWidth = frameworkElement.ScreenCoordinates.Width + (frameworkElement.Margin.Left + frameworkElement.Margin.Right) * ScaleFactor;
            float passHeight = frameworkElement.ScreenCoordinates.Height + (frameworkElement.Margin.Top + frameworkElement.Margin.Bottom) * ScaleFactor;

            // A StackPanel nested directly in another StackPanel passes on the incoming child's
            // extent along its stacking axis instead of its own total. The outer stack's
            // accumulation then adds just that increment.
            if (stackPanelElement != null && (stackPanelElement.Orientation == Orientation.Vertical)
                && parentPanel != null)
            {
                passHeight = newChildHeight;
            }
            if (stackPanelElement != null && (stackPanelElement.Orientation == Orientation.Horizontal)
                && parentPanel != null)
            {
                passWidth = newChildWidth;
            }

            if(element.Parent != null && (((FrameworkElement)element.Parent).AutoWidth || ((FrameworkElement)element.Parent).AutoHeight))
    			AutoGrowShrinkParent(element.Parent, passWidth, passHeight); 
        }

        /// <summary>
        /// Re-sizes only the direct children of the element, at scale 1, without pushing sizes up
        /// to ancestors and without recursing or positioning.
        /// </summary>
        public void AutoGrowShrinkChildren(UIElement element)
        {
            Panel panelElement = element as Panel;
            UserControl userControlElement = element as UserControl;
            Border borderElement = element as Border;

            if (panelElement != null)
            {
                for (int i = 0; i < panelElement.Children.Count; i++)
                {
                    CalculateSizeOfElement((FrameworkElement)panelElement.Children[i], false, 1.0f);
                }
            }

            if (userControlElement != null)
            {
                CalculateSizeOfElement((FrameworkElement)userControlElement.Content, false, 1.0f);
            }

            if (borderElement != null && borderElement.Child != null)
            {
                CalculateSizeOfElement((FrameworkElement)borderElement.Child, false, 1.0f);
            }
        }

        /// <summary>
        /// Pre-order size pass: each element is sized before its children, because children read
        /// its Restricted sizes and ScreenCoordinates and then grow it if it auto-sizes. The
        /// element's own Scale applies both to its own size and, through the container's Scale, to
        /// its children. Collapsed or culled subtrees are skipped completely and add nothing to an
        /// auto-sized parent.
        /// </summary>
        public void CalculateAllSizes(FrameworkElement element, float parentScale)
        {
            if (element.Visibility == Visibility.Collapsed || element.Culled) return;

            Panel panelElement = element as Panel;
            UserControl userControlElement = element as UserControl;
            Border borderElement = element as Border;

            CalculateSizeOfElement(element, true, parentScale * element.Scale);

            if (panelElement != null)
            {
                for (int i = 0; i < panelElement.Children.Count; i++)
                {
                    CalculateAllSizes((FrameworkElement)panelElement.Children[i], panelElement.Scale * parentScale);
                }
            }

            if (userControlElement != null)
            {
                CalculateAllSizes((FrameworkElement)userControlElement.Content, userControlElement.Scale * parentScale);
            }

            if (borderElement != null && borderElement.Child != null)
            {
                CalculateAllSizes((FrameworkElement)borderElement.Child, borderElement.Scale * parentScale);
            }
        }
    }
}
