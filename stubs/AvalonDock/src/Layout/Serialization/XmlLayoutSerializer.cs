// Stand-in for AvalonDock's XmlLayoutSerializer: writes the layout tree as XML (the root panel as
// <RootPanel>, then panels, pane groups, panes and anchorables with ContentId and Title) and reads it
// back, giving each restored anchorable the content that now has its ContentId.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;

namespace AvalonDock.Layout.Serialization;

public class XmlLayoutSerializer
{
    private readonly DockingManager manager;

    public XmlLayoutSerializer(DockingManager manager)
    {
        this.manager = manager;
    }

    public void Serialize(TextWriter writer)
    {
        var rootPanel = ToXml(manager.Layout.RootPanel);
        if (rootPanel != null)
        {
            rootPanel.Name = "RootPanel";
        }
        new XElement(nameof(LayoutRoot), rootPanel).Save(writer);
    }

    /// <summary>
    /// Replaces the manager's layout with the one read. Saved anchorables whose ContentId no content
    /// has are dropped; contents with no saved anchorable are inserted as new ones by the manager.
    /// Elements the stand-in does not know (floating windows, side panels) are skipped.
    /// </summary>
    public void Deserialize(TextReader reader)
    {
        var contents = new Dictionary<string, object>();
        foreach (var anchorable in manager.Layout.Descendents().OfType<LayoutAnchorable>())
        {
            if (!string.IsNullOrEmpty(anchorable.ContentId))
            {
                contents.TryAdd(anchorable.ContentId, anchorable.Content);
            }
        }
        var root = new LayoutRoot();
        if (FromXml(XElement.Load(reader).Element("RootPanel"), contents) is LayoutPanel rootPanel)
        {
            root.RootPanel = rootPanel;
        }
        manager.Layout = root;
    }

    private static XElement ToXml(ILayoutElement element)
    {
        switch (element)
        {
            case LayoutPanel panel:
                return new XElement(nameof(LayoutPanel), new XAttribute(nameof(panel.Orientation), panel.Orientation),
                    panel.Children.Select(ToXml));
            case LayoutAnchorablePaneGroup group:
                return new XElement(nameof(LayoutAnchorablePaneGroup), new XAttribute(nameof(group.Orientation), group.Orientation),
                    group.Children.Select(ToXml));
            case LayoutAnchorablePane pane:
                return new XElement(nameof(LayoutAnchorablePane), pane.Children.Select(ToXml));
            case LayoutAnchorable anchorable:
                return new XElement(nameof(LayoutAnchorable), new XAttribute(nameof(anchorable.ContentId), anchorable.ContentId ?? ""),
                    new XAttribute(nameof(anchorable.Title), anchorable.Title ?? ""));
            default:
                return null;
        }
    }

    private static ILayoutElement FromXml(XElement element, Dictionary<string, object> contents)
    {
        if (element == null)
        {
            return null;
        }
        var children = element.Elements().Select(e => FromXml(e, contents)).Where(c => c != null).ToList();
        Enum.TryParse((string)element.Attribute("Orientation"), out Orientation orientation);
        switch (element.Name.LocalName)
        {
            case "RootPanel":
            case nameof(LayoutPanel):
                var panel = new LayoutPanel { Orientation = orientation };
                children.OfType<ILayoutPanelElement>().ToList().ForEach(panel.Children.Add);
                return panel;
            case nameof(LayoutAnchorablePaneGroup):
                var group = new LayoutAnchorablePaneGroup { Orientation = orientation };
                children.OfType<ILayoutAnchorablePane>().ToList().ForEach(group.Children.Add);
                return group;
            case nameof(LayoutAnchorablePane):
                var pane = new LayoutAnchorablePane();
                children.OfType<LayoutAnchorable>().ToList().ForEach(pane.Children.Add);
                return pane;
            case nameof(LayoutAnchorable):
                var contentId = (string)element.Attribute(nameof(LayoutAnchorable.ContentId)) ?? "";
                if (!contents.Remove(contentId, out var content))
                {
                    return null;
                }
                return new LayoutAnchorable { Content = content, ContentId = contentId, Title = (string)element.Attribute(nameof(LayoutAnchorable.Title)) };
            default:
                return null;
        }
    }
}
