/*
 * A text run, which TextBlock lays out only when Text is non-empty.
 */
using System.Windows.Controls;

namespace System.Windows.Documents
{
    public sealed class Run : Inline
    {
        public FlowDirection FlowDirection { get; set; }
        public string Text { get; set; }
    }
}
