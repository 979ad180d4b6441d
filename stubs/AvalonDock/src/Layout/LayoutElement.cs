// Stand-in for AvalonDock's layout element base types: each element knows its parent, and a change to
// any Children collection tells the LayoutRoot above it, so the DockingManager shows the new tree.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace AvalonDock.Layout;

/// <summary>
/// AvalonDock's layout elements raise PropertyChanged, but these stub elements raise nothing when a
/// property changes. Only a change to a Children collection reaches the LayoutRoot.
/// </summary>
public interface ILayoutElement
{
    ILayoutContainer Parent { get; }
}

public interface ILayoutContainer : ILayoutElement
{
    IEnumerable<ILayoutElement> Children { get; }
}

public interface ILayoutPanelElement : ILayoutElement
{
}

public interface ILayoutAnchorablePane : ILayoutPanelElement
{
}

public abstract class LayoutElement : ILayoutElement
{
    public ILayoutContainer Parent { get; internal set; }

    internal LayoutRoot Root
    {
        get
        {
            ILayoutElement element = this;
            while (element.Parent != null)
            {
                element = element.Parent;
            }
            return element as LayoutRoot;
        }
    }
}

public abstract class LayoutGroup<T> : LayoutElement, ILayoutContainer where T : class, ILayoutElement
{
    protected LayoutGroup()
    {
        Children.CollectionChanged += (s, e) =>
        {
            foreach (LayoutElement child in e.OldItems ?? Array.Empty<object>())
            {
                if (child.Parent == this)
                {
                    child.Parent = null;
                }
            }
            foreach (LayoutElement child in e.NewItems ?? Array.Empty<object>())
            {
                child.Parent = this;
            }
            Root?.OnUpdated();
        };
    }

    public ObservableCollection<T> Children { get; } = new ObservableCollection<T>();

    IEnumerable<ILayoutElement> ILayoutContainer.Children => Children;
}
