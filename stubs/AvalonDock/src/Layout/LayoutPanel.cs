// Stand-in for AvalonDock's LayoutPanel: its children side by side or one above the other.
using System.Windows.Controls;

namespace AvalonDock.Layout;

public class LayoutPanel : LayoutGroup<ILayoutPanelElement>, ILayoutPanelElement
{
    public Orientation Orientation { get; set; }
}
