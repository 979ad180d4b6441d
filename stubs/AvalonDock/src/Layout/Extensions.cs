// Stand-in for AvalonDock's layout extension methods.
using System.Collections.Generic;

namespace AvalonDock.Layout;

public static class Extensions
{
    /// <summary>
    /// All elements below this one, depth-first, not including itself.
    /// </summary>
    public static IEnumerable<ILayoutElement> Descendents(this ILayoutElement element)
    {
        if (element is ILayoutContainer container)
        {
            foreach (var child in container.Children)
            {
                yield return child;
                foreach (var descendent in child.Descendents())
                {
                    yield return descendent;
                }
            }
        }
    }

    /// <summary>
    /// The nearest element of type T above this one, or null.
    /// </summary>
    public static T FindParent<T>(this ILayoutElement element)
    {
        for (ILayoutElement parent = element.Parent; parent != null; parent = parent.Parent)
        {
            if (parent is T found)
            {
                return found;
            }
        }
        return default;
    }
}
