// Stand-in for AvalonDock's LayoutAnchorablePane: a tab group of anchorables.
namespace AvalonDock.Layout;

public class LayoutAnchorablePane : LayoutGroup<LayoutAnchorable>, ILayoutAnchorablePane
{
}
