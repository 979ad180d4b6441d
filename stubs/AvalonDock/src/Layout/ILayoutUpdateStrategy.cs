// Stand-in for AvalonDock's ILayoutUpdateStrategy: lets the program place each new anchorable. A
// Before* method returns true when it has placed the content itself.
namespace AvalonDock.Layout;

public interface ILayoutUpdateStrategy
{
    bool BeforeInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableToShow, ILayoutContainer destinationContainer);

    void AfterInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableShown);

    bool BeforeInsertDocument(LayoutRoot layout, LayoutDocument anchorableToShow, ILayoutContainer destinationContainer);

    void AfterInsertDocument(LayoutRoot layout, LayoutDocument anchorableShown);
}
