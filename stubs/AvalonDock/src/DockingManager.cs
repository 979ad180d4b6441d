// Stand-in for AvalonDock's DockingManager: keeps one anchorable per AnchorablesSource item, lets the
// LayoutUpdateStrategy place new ones, and shows the layout tree plainly: panels and pane groups as
// splits in their orientation, each pane as a TabControl of its visible anchorables. No drag-and-drop
// docking, floating or auto-hide.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AvalonDock.Controls;
using AvalonDock.Layout;

namespace AvalonDock;

public class DockingManager : Control
{
    public static readonly DependencyProperty AnchorablesSourceProperty =
        DependencyProperty.Register(nameof(AnchorablesSource), typeof(IEnumerable), typeof(DockingManager),
            new PropertyMetadata(null, (d, e) => ((DockingManager)d).OnAnchorablesSourceChanged(e)));

    public static readonly DependencyProperty ActiveContentProperty =
        DependencyProperty.Register(nameof(ActiveContent), typeof(object), typeof(DockingManager),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((DockingManager)d).OnActiveContentChanged()));

    public static readonly DependencyProperty LayoutItemContainerStyleProperty =
        DependencyProperty.Register(nameof(LayoutItemContainerStyle), typeof(Style), typeof(DockingManager),
            new PropertyMetadata(null, (d, e) =>
            {
                foreach (var item in ((DockingManager)d).items.Values)
                {
                    item.Style = (Style)e.NewValue;
                }
            }));

    /// <summary>
    /// One item per content, kept while the content stays in AnchorablesSource, so its view survives
    /// rebuilding the tabs.
    /// </summary>
    private readonly Dictionary<object, LayoutAnchorableItem> items = new Dictionary<object, LayoutAnchorableItem>();
    private readonly List<TabControl> tabControls = new List<TabControl>();
    private LayoutRoot layout;
    private UIElement shown;
    private bool rendering;
    private bool renderPending;

    static DockingManager()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(DockingManager), new FrameworkPropertyMetadata(typeof(DockingManager)));
    }

    public DockingManager()
    {
        Layout = new LayoutRoot();
    }

    /// <summary>
    /// The layout tree shown. A new tree keeps the contents its anchorables hold; items of
    /// AnchorablesSource that it lacks are inserted as new anchorables.
    /// </summary>
    public LayoutRoot Layout
    {
        get => layout;
        set
        {
            if (layout != null)
            {
                layout.Updated -= OnLayoutUpdated;
            }
            layout = value;
            layout.Updated += OnLayoutUpdated;
            foreach (var anchorable in layout.Descendents().OfType<LayoutAnchorable>())
            {
                if (anchorable.Content != null && items.TryGetValue(anchorable.Content, out var item))
                {
                    item.Attach(anchorable);
                }
            }
            SyncAnchorables();
            RequestRender();
        }
    }

    public IEnumerable AnchorablesSource
    {
        get => (IEnumerable)GetValue(AnchorablesSourceProperty);
        set => SetValue(AnchorablesSourceProperty, value);
    }

    public object ActiveContent
    {
        get => GetValue(ActiveContentProperty);
        set => SetValue(ActiveContentProperty, value);
    }

    /// <summary>
    /// Applied to each LayoutAnchorableItem, whose DataContext is the content.
    /// </summary>
    public Style LayoutItemContainerStyle
    {
        get => (Style)GetValue(LayoutItemContainerStyleProperty);
        set => SetValue(LayoutItemContainerStyleProperty, value);
    }

    public ILayoutUpdateStrategy LayoutUpdateStrategy { get; set; }

    /// <summary>
    /// This stub shows the built split tree as its one visual child, while AvalonDock draws its
    /// layout through the DockingManager's control template.
    /// </summary>
    protected override int VisualChildrenCount => shown == null ? 0 : 1;

    protected override Visual GetVisualChild(int index)
    {
        return shown;
    }

    internal void Activate(object content)
    {
        SetCurrentValue(ActiveContentProperty, content);
    }

    internal void RequestRender()
    {
        if (!renderPending)
        {
            renderPending = true;
            Dispatcher.BeginInvoke(new Action(Render));
        }
    }

    private void OnAnchorablesSourceChanged(DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue is INotifyCollectionChanged oldSource)
        {
            oldSource.CollectionChanged -= OnAnchorablesSourceCollectionChanged;
        }
        if (e.NewValue is INotifyCollectionChanged newSource)
        {
            newSource.CollectionChanged += OnAnchorablesSourceCollectionChanged;
        }
        SyncAnchorables();
    }

    private void OnAnchorablesSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        SyncAnchorables();
    }

    /// <summary>
    /// Drops the anchorables whose content left AnchorablesSource and inserts one for each item that
    /// has none in the tree.
    /// </summary>
    private void SyncAnchorables()
    {
        var source = AnchorablesSource?.Cast<object>().ToList() ?? new List<object>();
        foreach (var anchorable in layout.Descendents().OfType<LayoutAnchorable>().ToList())
        {
            if (anchorable.Content == null || !source.Contains(anchorable.Content))
            {
                ((LayoutAnchorablePane)anchorable.Parent).Children.Remove(anchorable);
            }
        }
        foreach (var content in items.Keys.Where(c => !source.Contains(c)).ToList())
        {
            items.Remove(content);
            if (Equals(ActiveContent, content))
            {
                Activate(null);
            }
        }
        var placed = layout.Descendents().OfType<LayoutAnchorable>().Select(a => a.Content).ToList();
        foreach (var content in source.Where(c => !placed.Contains(c)))
        {
            Insert(content);
        }
    }

    private void Insert(object content)
    {
        var anchorable = new LayoutAnchorable { Content = content };
        var pane = layout.Descendents().OfType<LayoutAnchorablePane>().FirstOrDefault();
        if (LayoutUpdateStrategy == null || !LayoutUpdateStrategy.BeforeInsertAnchorable(layout, anchorable, pane))
        {
            pane = layout.Descendents().OfType<LayoutAnchorablePane>().FirstOrDefault();
            if (pane == null)
            {
                pane = new LayoutAnchorablePane();
                layout.RootPanel.Children.Add(pane);
            }
            pane.Children.Add(anchorable);
        }
        // The item is made after placing, so the strategy sees the empty ContentId of a new content.
        if (items.TryGetValue(content, out var item))
        {
            item.Attach(anchorable);
        }
        else
        {
            items[content] = new LayoutAnchorableItem(this, anchorable);
        }
        LayoutUpdateStrategy?.AfterInsertAnchorable(layout, anchorable);
    }

    private void OnActiveContentChanged()
    {
        if (ActiveContent != null && items.TryGetValue(ActiveContent, out var item))
        {
            item.Tab.IsSelected = true;
        }
    }

    private void OnLayoutUpdated(object sender, EventArgs e)
    {
        RequestRender();
    }

    /// <summary>
    /// Rebuilds the splits and tab controls from the tree; the tabs themselves are reused.
    /// </summary>
    private void Render()
    {
        renderPending = false;
        rendering = true;
        foreach (var tabControl in tabControls)
        {
            tabControl.Items.Clear();
        }
        tabControls.Clear();
        RemoveVisualChild(shown);
        shown = Build(layout.RootPanel);
        AddVisualChild(shown);
        InvalidateMeasure();
        rendering = false;
    }

    private UIElement Build(ILayoutElement element)
    {
        if (element is LayoutAnchorablePane pane)
        {
            return BuildPane(pane);
        }
        if (element is not ILayoutContainer container)
        {
            return null;
        }
        var horizontal = ((element as LayoutPanel)?.Orientation ?? ((LayoutAnchorablePaneGroup)element).Orientation) == Orientation.Horizontal;
        var parts = container.Children.Select(Build).Where(p => p != null).ToList();
        if (parts.Count < 2)
        {
            return parts.FirstOrDefault();
        }
        var grid = new Grid();
        for (var i = 0; i < parts.Count; i++)
        {
            if (i > 0)
            {
                var splitter = new GridSplitter
                {
                    ResizeDirection = horizontal ? GridResizeDirection.Columns : GridResizeDirection.Rows,
                    ResizeBehavior = GridResizeBehavior.PreviousAndNext,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch
                };
                if (horizontal)
                {
                    splitter.Width = 4;
                }
                else
                {
                    splitter.Height = 4;
                }
                AddCell(grid, splitter, horizontal, GridLength.Auto);
            }
            // Every part of a split gets an equal star share, so DockWidth and DockHeight are
            // ignored, unlike AvalonDock, which sizes panes by them.
            AddCell(grid, parts[i], horizontal, new GridLength(1, GridUnitType.Star));
        }
        return grid;
    }

    private static void AddCell(Grid grid, UIElement part, bool horizontal, GridLength size)
    {
        if (horizontal)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = size });
            Grid.SetColumn(part, grid.ColumnDefinitions.Count - 1);
        }
        else
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = size });
            Grid.SetRow(part, grid.RowDefinitions.Count - 1);
        }
        grid.Children.Add(part);
    }

    private UIElement BuildPane(LayoutAnchorablePane pane)
    {
        // In this stub a hidden item stays in its pane and is only left out of the tabs, while
        // AvalonDock moves a hidden anchorable out of its pane into the LayoutRoot's Hidden
        // collection.
        var paneItems = pane.Children
            .Select(a => a.Content != null && items.TryGetValue(a.Content, out var item) ? item : null)
            .Where(item => item != null && item.Visibility == Visibility.Visible).ToList();
        if (paneItems.Count == 0)
        {
            return null;
        }
        var tabControl = new TabControl();
        foreach (var item in paneItems)
        {
            tabControl.Items.Add(item.Tab);
        }
        var selected = paneItems.FirstOrDefault(i => Equals(i.Anchorable.Content, ActiveContent))
            ?? paneItems.FirstOrDefault(i => i.WasSelected) ?? paneItems[0];
        tabControl.SelectedItem = selected.Tab;
        paneItems.ForEach(i => i.WasSelected = i == selected);
        tabControl.SelectionChanged += (s, e) =>
        {
            // Selectors inside the views raise SelectionChanged too; only this pane's own counts.
            if (rendering || e.OriginalSource != tabControl)
            {
                return;
            }
            paneItems.ForEach(i => i.WasSelected = i.Tab == tabControl.SelectedItem);
            var chosen = paneItems.FirstOrDefault(i => i.WasSelected);
            if (chosen != null)
            {
                Activate(chosen.Anchorable.Content);
            }
        };
        tabControls.Add(tabControl);
        return tabControl;
    }
}
