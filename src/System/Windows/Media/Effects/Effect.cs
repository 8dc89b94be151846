/*
 * Base for visual effects; TextBlock treats any non-null effect as shadowed.
 */
namespace System.Windows.Media.Effects
{
    public abstract class Effect { }
}
