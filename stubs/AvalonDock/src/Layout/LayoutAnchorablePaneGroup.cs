// Stand-in for AvalonDock's LayoutAnchorablePaneGroup: anchorable panes side by side or one above the
// other.
using System.Windows;
using System.Windows.Controls;

namespace AvalonDock.Layout;

public class LayoutAnchorablePaneGroup : LayoutGroup<ILayoutAnchorablePane>, ILayoutAnchorablePane
{
    public Orientation Orientation { get; set; }

    /// <summary>
    /// Kept for the callers; the stand-in gives every part of a split the same share.
    /// </summary>
    public GridLength DockWidth { get; set; } = new GridLength(1, GridUnitType.Star);
}
