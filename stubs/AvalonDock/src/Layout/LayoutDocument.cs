// Stand-in for AvalonDock's LayoutDocument: named by ILayoutUpdateStrategy only; the stand-in shows no
// documents.
namespace AvalonDock.Layout;

public class LayoutDocument : LayoutElement
{
}
