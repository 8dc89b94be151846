/*
 * Marks a forced break; TextBlock appends a carriage return and newline.
 */
namespace System.Windows.Documents
{
    public sealed class LineBreak : Inline { }
}
