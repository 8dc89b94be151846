/*
 * ButtonBase carries click mode, command and state flags, and Button adds nothing. IsFocused and
 * IsMouseOver are settable only within the assembly, and IsPressed also from subclasses.
 */
using System.Windows.Input;

namespace System.Windows.Controls
{
    public abstract class ButtonBase : ContentControl
    {
        public ClickMode ClickMode { get; set; }
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public bool IsFocused { get; internal set; }
        public bool IsMouseOver { get; internal set; }
        public bool IsPressed { get; protected internal set; }
    }
    
    public class Button : ButtonBase
    {

    }
}
