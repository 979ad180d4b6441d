// Stand-in for AvalonDock's LayoutAnchorable: one tab, holding a content (a view model).
namespace AvalonDock.Layout;

public class LayoutAnchorable : LayoutElement
{
    public object Content { get; set; }

    /// <summary>
    /// Names the content in a saved layout; empty for an anchorable just created for a new content.
    /// </summary>
    public string ContentId { get; set; }

    public string Title { get; set; }
}
