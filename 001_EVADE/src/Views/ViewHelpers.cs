/*
 * Walks the visual tree below depObj depth first and lazily, yielding each descendant of type T in
 * pre-order, but never depObj itself; a null depObj yields nothing.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace EVADE.Views
{
    public class ViewHelpers
    {
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    // The walk continues beneath a match too, so T elements nested inside other T
                    // elements are yielded as well.
                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
    }
}
