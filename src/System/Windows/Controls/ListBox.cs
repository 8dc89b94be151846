/*
 * Holds a list box's items and selected index as plain fields.
 */
using System.Collections.Generic;

namespace System.Windows.Controls
{
    public class ListBox : Control
    {
        public int SelectedIndex;

        public List<object> Items = new List<object>();
    }
}
