// Stand-in for AvalonDock's LayoutRoot: the top of the layout tree, holding the root panel.
using System;
using System.Collections.Generic;

namespace AvalonDock.Layout;

public class LayoutRoot : LayoutElement, ILayoutContainer
{
    private LayoutPanel rootPanel;

    public LayoutRoot()
    {
        RootPanel = new LayoutPanel();
    }

    /// <summary>
    /// Raised when the tree below changes.
    /// </summary>
    internal event EventHandler Updated;

    public LayoutPanel RootPanel
    {
        get => rootPanel;
        set
        {
            if (rootPanel != null && rootPanel.Parent == this)
            {
                rootPanel.Parent = null;
            }
            rootPanel = value;
            if (rootPanel != null)
            {
                rootPanel.Parent = this;
            }
            OnUpdated();
        }
    }

    IEnumerable<ILayoutElement> ILayoutContainer.Children => rootPanel == null ? Array.Empty<ILayoutElement>() : new ILayoutElement[] { rootPanel };

    internal void OnUpdated()
    {
        Updated?.Invoke(this, EventArgs.Empty);
    }
}
